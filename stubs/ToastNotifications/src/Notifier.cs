// Заглушка библиотек ToastNotifications и ToastNotifications.Messages, написанная по вызовам из
// Notificator.cs (IPO_SO): уведомления - маленькие окна WPF в правом нижнем углу основного экрана.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using ToastNotifications.Core;
using ToastNotifications.Lifetime;
using ToastNotifications.Position;

namespace ToastNotifications
{
    public class Notifier
    {
        private readonly NotifierConfiguration _cfg = new NotifierConfiguration();
        private readonly List<Window> _shown = new List<Window>();

        public Notifier(Action<NotifierConfiguration> configureAction) { configureAction(_cfg); }

        internal void Show(string message, Color color) => _cfg.Dispatcher.BeginInvoke(new Action(() =>
        {
            if (_shown.Count >= _cfg.LifetimeSupervisor.MaxCount) _shown[0].Close();
            var w = new Window
            {
                WindowStyle = WindowStyle.None, ResizeMode = ResizeMode.NoResize, ShowInTaskbar = false, Topmost = true, ShowActivated = false,
                Width = _cfg.DisplayOptions.Width, SizeToContent = SizeToContent.Height, Background = new SolidColorBrush(color),
                Content = new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap, Foreground = Brushes.White, Margin = new Thickness(8) }
            };
            var timer = new DispatcherTimer(_cfg.LifetimeSupervisor.Lifetime, DispatcherPriority.Normal, (s, e) => w.Close(), _cfg.Dispatcher);
            w.MouseLeftButtonUp += (s, e) => w.Close();
            w.Closed += (s, e) => { timer.Stop(); _shown.Remove(w); _cfg.PositionProvider.Place(_shown); };
            _shown.Add(w);
            w.Show();
            _cfg.PositionProvider.Place(_shown);
        }));
    }
}

namespace ToastNotifications.Core
{
    public class NotifierConfiguration
    {
        public PrimaryScreenPositionProvider PositionProvider { get; set; }
        public TimeAndCountBasedLifetimeSupervisor LifetimeSupervisor { get; set; }
        public DisplayOptions DisplayOptions { get; } = new DisplayOptions();
        public Dispatcher Dispatcher { get; set; }
    }

    public class DisplayOptions
    {
        public double Width { get; set; }
    }
}

namespace ToastNotifications.Position
{
    /// <summary>
    /// Only BottomRight exists here, and the provider ignores its corner argument;
    /// ToastNotifications offers several corners and places notifications at the chosen one.
    /// </summary>
    public enum Corner { BottomRight }

    public class PrimaryScreenPositionProvider
    {
        private readonly double _offsetX, _offsetY;

        /// <param name="corner">Вызывающий код задаёт только правый нижний угол.</param>
        public PrimaryScreenPositionProvider(Corner corner, double offsetX, double offsetY) { _offsetX = offsetX; _offsetY = offsetY; }

        /// <summary>Складывает окна стопкой вверх от угла: новое - внизу.</summary>
        internal void Place(List<Window> windows)
        {
            var area = SystemParameters.WorkArea;
            double bottom = area.Bottom - _offsetY;
            for (int i = windows.Count - 1; i >= 0; i--)
            {
                bottom -= windows[i].ActualHeight;
                windows[i].Left = area.Right - _offsetX - windows[i].ActualWidth;
                windows[i].Top = bottom;
            }
        }
    }
}

namespace ToastNotifications.Lifetime
{
    public class MaximumNotificationCount
    {
        internal int Count;
        public static MaximumNotificationCount FromCount(int count) => new MaximumNotificationCount { Count = count };
    }

    public class TimeAndCountBasedLifetimeSupervisor
    {
        internal readonly TimeSpan Lifetime;
        internal readonly int MaxCount;

        public TimeAndCountBasedLifetimeSupervisor(TimeSpan notificationLifeTime, MaximumNotificationCount maximumNotificationCount)
        {
            Lifetime = notificationLifeTime;
            MaxCount = maximumNotificationCount.Count;
        }
    }
}

namespace ToastNotifications.Messages
{
    public static class NotifierExtensions
    {
        public static void ShowError(this Notifier notifier, string message) => notifier.Show(message, Color.FromRgb(0xC0, 0x39, 0x2B));
        public static void ShowInformation(this Notifier notifier, string message) => notifier.Show(message, Color.FromRgb(0x29, 0x80, 0xB9));
        public static void ShowSuccess(this Notifier notifier, string message) => notifier.Show(message, Color.FromRgb(0x27, 0xAE, 0x60));
        public static void ShowWarning(this Notifier notifier, string message) => notifier.Show(message, Color.FromRgb(0xD3, 0x54, 0x00));
    }
}
