/*
 * Shows one stored request/response packet in its own window, one window per user request id. The
 * static ShowFor overloads look the id up in Locals.ViewedPackets. They either activate the window
 * already registered there or create, register and show a new one, and Window_Closing removes the
 * entry again. On load, the window hands the incoming or outgoing appeal it was built for to its
 * PacketViewerWindowVM data context, which reads the packet from the database.
 */
using EdExtensions;
using IPO_SO_Loggers;
using IPO_SO_Persistent;
using IPO_SO_Shared;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

namespace IPO_SO
{
    /// <summary>
    /// Просмотр PACKET
    /// </summary>
    public partial class PacketViewerWindow : Window
    {
        /// <summary>
        /// Both appeal constructors chain to this one, so _urId, the key under which ShowFor
        /// registers the window, is set even when they return early.
        /// </summary>
        PacketViewerWindow(int urId)
        {
            _urId = urId;
        }
        readonly int _urId;
        /// <summary>
        /// Обращения по ДАК
        /// </summary>
        internal PacketViewerWindow(InAppealVM apl) : this(apl.UserRequestId)
        {
            InitializeComponent();
            // When Statiko.IsRunning is false the constructor stops here, so no Escape handler is
            // attached and _objKind keeps its default, which matches neither branch of
            // Window_Loaded.
            if (!Statiko.IsRunning) return;
            PreviewKeyDown += PacketViewerWindow_PreviewKeyDown;
            /* ------------------------------ */
            _objKind = ObjKind.InAppeal;
            _incAppeal = apl;
        }
        /// <summary>
        /// Запросы
        /// </summary>
        internal PacketViewerWindow(OutAppealVM apl) : this(apl.UserRequestId)
        {
            InitializeComponent();
            if (!Statiko.IsRunning) return;
            PreviewKeyDown += PacketViewerWindow_PreviewKeyDown;
            /* ------------------------------ */
            _objKind = ObjKind.OutAppeal;
            _outAppeal = apl;
        }

        /// <summary>
        /// Opens the packet of an incoming appeal, or brings its already open window forward.
        /// </summary>
        internal static void ShowFor(InAppealVM apl) => ShowFor(apl.UserRequestId, () => new PacketViewerWindow(apl));

        /// <summary>
        /// Opens the packet of an outgoing exchange, or brings its already open window forward.
        /// </summary>
        internal static void ShowFor(OutAppealVM apl) => ShowFor(apl.UserRequestId, () => new PacketViewerWindow(apl));

        static void ShowFor(int urId, Func<PacketViewerWindow> create)
        {
            // A window already registered for this id is brought forward instead of opening a
            // second one; create is only called when no entry exists.
            if (Locals.ViewedPackets.TryGetValue(urId, out var opened)) { opened.Activate(); return; }
            var w = create();
            Locals.ViewedPackets.Add(urId, w);
            w.Show();
        }

        private void PacketViewerWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape) Close();
        }

        #region Main

        PacketViewerWindowVM _vm = null;
        /// <summary>
        /// Вх.обращения по ДАК
        /// </summary>
        readonly InAppealVM _incAppeal;
        /// <summary>
        /// Запросы
        /// </summary>
        readonly OutAppealVM _outAppeal;
        /// <summary>
        /// Объект, с которым работаем
        /// </summary>
        readonly IPO_SO_Shared.ObjKind _objKind;

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The view model is taken from DataContext rather than created here; the stored appeal
            // matching _objKind is then loaded into it, and any loading error is logged and shown
            // while the window stays open.
            _vm = (PacketViewerWindowVM)DataContext;
            try
            {
                if (_objKind == ObjKind.InAppeal) await _vm.InitAsync(_incAppeal);
                if (_objKind == ObjKind.OutAppeal) await _vm.InitAsync(_outAppeal);
            }
            catch (Exception ex)
            {
                Trace__Logger.Instance.Write(ex);
                EdMessa.ShowError(ex);
            }
        }
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            PreviewKeyDown -= PacketViewerWindow_PreviewKeyDown;
            // Removing the entry lets the next ShowFor for the same id create a fresh window
            // instead of activating this closed one.
            if (Locals.ViewedPackets.ContainsKey(_urId))
                Locals.ViewedPackets.Remove(_urId);
        }
        #endregion

    }
}
