/*
 * Main window that hosts every mode control in one container and lets the view model switch
 * between them. The constructor either shows the database creation dialog and shuts down, in DB
 * master mode, or binds the view model and subscribes to mode-change and semaphore events. Loading
 * adds the controls and runs the asynchronous view-model initialization before the menu is
 * enabled. Closing asks the current mode and the dictionary updater whether it may proceed, then
 * performs shutdown bookkeeping. Ctrl plus mouse wheel changes and saves the application font
 * size.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows.Input;
using IPO_SO;
using IPO_SO_Loggers;
using IPO_SO_Shared;
using IPO_SO_Persistent;
using EdCryptoW;
using EdExtensions;

namespace IPO_SO
{
    /// <summary>
    /// Логика взаимодействия для MyMainWindow.xaml
    /// </summary>
    public partial class MyMainWindow : Window
    {
        /// <summary>
        /// Set only after a normal-mode constructor completes; stays null in DB master mode.
        /// </summary>
        public static MyMainWindow Instance;

        /// <summary>
        /// Taken from the DataContext set in XAML; null in DB master mode, which Window_Closing
        /// checks.
        /// </summary>
        internal MyMainWindowViewModel _vm;

        /// <summary>
        /// конструктор окна
        /// </summary>
        public MyMainWindow()
        {
            // Subscribed before the early returns, so mode requests reach this window even before
            // setup completes.
            Statiko.OnModeNeedChanged += Statiko_OnModeNeedChanged;
            InitializeComponent();

            // IsRunning is false when startup ended early, so no further setup happens.
            if (!Statiko.IsRunning) return;//Это случается при входе в режим "обновления" и отказа от продолжения

            mainGrid.ColumnDefinitions[0].Width = new GridLength(320, GridUnitType.Pixel);

            if (AppVariables.IsInDbMasterMode)
            {
                Statiko.HideWaitWindow();
                var dbWindow = new DatabaseCreationWindow();
                dbWindow.ShowDialog();
                // The main window never becomes usable in this mode; the dialog is the whole
                // session.
                Application.Current.Shutdown();
            }
            else
            {
                _vm = (MyMainWindowViewModel)this.DataContext; 
                _vm.AssociateModesAndControls();

                Instance = this;
                Statiko.HideWaitWindow();
                SemaforRepo.OnChanged += SemaforRepo_OnChanged;
            }
        }

        void SemaforRepo_OnChanged(object sender, bool e)
        {
            _vm.SemaIsStopped = e;
        }

        void Statiko_OnModeNeedChanged(object sender, MainMenuItemKind e)
        {
            _vm.TryShowMode(e, true);
        }

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Optional check for expired CRLs, controlled by a setting.
            if (AppSettingsHelper.Main.EDS_CheckSosOnStart) CrlHelper.CheckForExpiredCrlsUI();

            // Every associated control is added hidden, so switching modes changes visibility
            // rather than creating controls.
            foreach (var item in _vm.ModesAndControlsAssociation)
            {
                item.Value.Visibility = Visibility.Collapsed;
                ModeContainer.Children.Add(item.Value);
            }

            await _vm.InitAsync();

            // Menu and controls stay hidden or disabled until InitAsync finishes.
            MenuTreeView.Visibility = Visibility.Visible;
            pb1.IsIndeterminate = false;
            pb1.Visibility = Visibility.Collapsed;
            _vm.TotalIsEnabled = true;
        }

        /// <summary>
        /// Пытаемся закрыть окно приложения, когда это разрешено текущим режимом и нет экспорта
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Set before any check, so it stays true even when closing is cancelled below.
            AppVariables.ShutingDown = true;

            if (_vm != null)
            {
                UserControl currControl;
                if (_vm.ModesAndControlsAssociation.TryGetValue(_vm.CurrentMode, out currControl))
                {
                    var vm = currControl as ICanLeave;
                    if (vm != null)
                    {
                        string message;
                        // A refusing mode cancels the close with its message, except in DevMode,
                        // where the refusal is ignored.
                        if (!vm.CanLeaveMode(out message))
                        {
                            if (!AppVariables.DevMode)
                            {
                                EdMessa.ShowWarning(message, "Внимание");
                                e.Cancel = true;
                                return;
                            }
                        }
                    }
                }
            }

            // Closing while dictionaries are updating needs explicit agreement; declining cancels
            // the close.
            if (BaseSingleTask<DictionariesUpdaterTask>.Instance.IsWorking)
            {
                if (!EdMessa.IsAgree("Процесс обновления справочников не завершён. Прервать?", "Запрос", System.Windows.Forms.MessageBoxIcon.Question))
                {
                    e.Cancel = true;
                    return;
                }
            }

            // Modal progress window runs before the database cleanup and logging steps below.
            new ProgressWindow("Завершение работы", true).ShowDialog();

            // StreamOwner.Id-запись о данном Действующем лице в БД теперь не нужна
            StreamOwnersRepo.DeleteMyActualStreamOwner();

            SaveWindowPositionAndSize();
            DatabaseLogic.AddProt("Закрытие приложения");

			Trace__Logger.Instance.Write("------------------- Завершение работы", "Window_Closing");
			ReceiveLogger.Instance.Write("------------------- Завершение работы", "Window_Closing");
			Sender_Logger.Instance.Write("------------------- Завершение работы", "Window_Closing");
			// Set after the final log lines so they are still written.
			LogStatiko.StopLog = true;

			Application.Current.Shutdown();
		}

		private void MenuTreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            var sel = FindSelected(_vm.MainMenuItems);
            if (sel != null) _vm.TryShowMode(sel.Kind, false);
        }

        /// <summary>
        /// Depth-first search: returns the first selected item in pre-order, or null when none is
        /// selected or the collection is empty.
        /// </summary>
        MainMenuItem FindSelected(System.Collections.ObjectModel.ObservableCollection<MainMenuItem> childs)
        {
            MainMenuItem result = null;
            foreach (var child in childs)
            {
                if (child.Selected) return child;
                result = FindSelected(child.Childs);
                if (result != null) break;
            }
            return result;
        }

        public void ShowMode(MainMenuItemKind modeKind)
        {
            _vm.TryShowMode(modeKind, true);
        }

        private void SaveWindowPositionAndSize()
        {
        }

        bool ctrlPressed = false;
        private void Window_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            try
            {
                if (ctrlPressed)
                {
                    // One wheel event changes the size by 0.5 in the direction of Delta: 12
                    // becomes 11.5 on a downward scroll.
                    double fontSize = (e.Delta < 0) ?
                        AppSettingsHelper.Main.AppFontSize - 0.5 : AppSettingsHelper.Main.AppFontSize + 0.5;

                        Application.Current.Resources["MyFontSize"] = fontSize;
						AppSettingsHelper.Main.AppFontSize = fontSize;
                        // Settings file is rewritten on every wheel step; any exception in this
                        // handler is swallowed.
                        AppSettingsHelper.SaveToFile(AppSettingsHelper.Main);
                }
            }
            catch
            {

            }
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // Any key other than Ctrl resets the flag to false.
            ctrlPressed = (e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl);
        }

        private void Window_KeyUp(object sender, KeyEventArgs e)
        {
                // Releasing any key clears the flag.
                ctrlPressed = false;
        }
    }
}
