/*
 * Shows WPF toast messages through one lazily created Notifier that is shared by both overloads.
 * It sits in the bottom-right corner of the primary screen, is 300 wide, and runs on the
 * application dispatcher. Each message is framed by a fixed title, and its style is chosen by
 * NotificationType. Whichever overload runs first fixes the lifetime and count limits for every
 * later toast: either 15 seconds and 7 toasts, or the given number of minutes and 50 toasts. The
 * first overload swallows every exception, while the timeout overload lets exceptions reach the
 * caller.
 */
using System;

using ToastNotifications;
using ToastNotifications.Messages;
using ToastNotifications.Lifetime;
using ToastNotifications.Position;
using System.Windows;

namespace IPO_SO
{
    internal static class Notificator
    {
        /// <summary>
        /// Null until the first ShowNotify call creates it. After that it is reused and never
        /// rebuilt.
        /// </summary>
        private static Notifier _notifier;
        private static readonly string _notifyTitle;
        static Notificator()
        {
            // The line breaks before and after put the title on its own lines above the message
            // text.
            _notifyTitle = "\r\nИПО СО\r\n\r\n";
        }
        public static void ShowNotify(NotificationType type, string message)
        {
            try
            {
                // A notifier that already exists keeps the settings it was built with. This
                // includes settings made by the timeout overload.
                if (_notifier == null)
                {
                    _notifier = new Notifier(cfg =>
                    {
                        cfg.PositionProvider = new PrimaryScreenPositionProvider(
                            corner: Corner.BottomRight,
                            offsetX: 10,
                            offsetY: 10);


                        cfg.LifetimeSupervisor = new TimeAndCountBasedLifetimeSupervisor(
                            notificationLifeTime: TimeSpan.FromSeconds(15),
                            maximumNotificationCount: MaximumNotificationCount.FromCount(7));

                        cfg.DisplayOptions.Width = 300;
                        // The notifier is bound to the WPF application's dispatcher, so
                        // Application.Current must exist when it is first created.
                        cfg.Dispatcher = Application.Current.Dispatcher;

                    });
                }

                switch (type)
                {
                    case NotificationType.Error:
                        _notifier.ShowError(_notifyTitle + message + "\r\n");
                        break;
                    case NotificationType.Info:
                        _notifier.ShowInformation(_notifyTitle + message + "\r\n");
                        break;
                    case NotificationType.Success:
                        _notifier.ShowSuccess(_notifyTitle + message + "\r\n");
                        break;
                    case NotificationType.Warning:
                        _notifier.ShowWarning(_notifyTitle + message + "\r\n");
                        break;
                    // Any other NotificationType value shows nothing.
                    default:
                        break;
                }

            }
            catch
            {

            }
        }
        public static void ShowNotify(NotificationType type, string message, int timeout)
        {
            // A timeout of 0 shows nothing and creates no notifier.
            if (timeout == 0)
                return;
            if (_notifier == null)
            {
                _notifier = new Notifier(cfg =>
                {
                    cfg.PositionProvider = new PrimaryScreenPositionProvider(
                        corner: Corner.BottomRight,
                        offsetX: 10,
                        offsetY: 10);

                    cfg.LifetimeSupervisor = new TimeAndCountBasedLifetimeSupervisor(
                        notificationLifeTime: TimeSpan.FromMinutes(timeout),
                        maximumNotificationCount: MaximumNotificationCount.FromCount(50));

                    cfg.DisplayOptions.Width = 300;
                    cfg.Dispatcher = Application.Current.Dispatcher;

                });
            }
            switch (type)
            {

                case NotificationType.Error:
                    _notifier.ShowError(_notifyTitle + message + "\r\n");
                    break;
                case NotificationType.Info:
                    _notifier.ShowInformation(_notifyTitle + message + "\r\n");
                    break;
                case NotificationType.Success:
                    _notifier.ShowSuccess(_notifyTitle + message + "\r\n");
                    break;
                case NotificationType.Warning:
                    _notifier.ShowWarning(_notifyTitle + message + "\r\n");
                    break;
                default:
                    break;
            }
        }
    }
}
