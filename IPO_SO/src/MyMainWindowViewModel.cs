/*
 * Main window view model: builds a two-level menu tree, maps each menu kind to a UserControl, and
 * switches which control is visible when a mode is chosen. InitAsync drives startup: it blocks
 * mode switching, sets the title, builds the menu, checks settings and the client version, starts
 * three singleton background tasks, applies user rights to menu availability, then opens the first
 * mode. AssociateModesAndControls must run before TryShowMode, ShowMode or OnModeRefreshRequired,
 * because they read ModesAndControlsAssociation without a null check. UpdateModesByUserRights
 * recomputes availability, which removes or restores a parent's child items.
 */
using EdDelo;
using EdExtensions;
using EdWpfPack;
using IPO_SO_Loggers;
using IPO_SO_Persistent;
using IPO_SO_Shared;
using LinqKit;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace IPO_SO
{
    sealed class MyMainWindowViewModel : BaseSoViewModel
    {
        /// <summary>
        /// Root menu items, filled by BuildMainMenu; each item's Childs hold its submenu.
        /// </summary>
        public ObservableCollection<MainMenuItem> MainMenuItems { get; set; } = new ObservableCollection<MainMenuItem>();
        /// <summary>
        /// NULL has no control in the association, so the first TryShowMode call finds no control
        /// to ask about leaving and never matches as a repeat.
        /// </summary>
        public MainMenuItemKind CurrentMode { get; set; } = MainMenuItemKind.NULL;
        /// <summary>
        /// Public field that stays null until AssociateModesAndControls runs.
        /// </summary>
        public Dictionary<MainMenuItemKind, UserControl> ModesAndControlsAssociation;

        public ICommand ShowQueryMasterCommand { get; }

        private double _colw = 300;
        public double Colw
        {
            get => _colw;
            set => SetPropertyCustom(ref _colw, value);
        }
        private string _Title = "ИПО СО";
        public string Title
        {
            get => _Title;
            set => SetPropertyCustom(ref _Title, value);
        }

        private bool _TotalIsEnabled = true;
        public bool TotalIsEnabled
        {
            get => _TotalIsEnabled;
            set => SetPropertyCustom(ref _TotalIsEnabled, value);
        }

        private string _AppealReceiver = "";
        public string AppealReceiver
        {
            get => _AppealReceiver;
            set => SetPropertyCustom(ref _AppealReceiver, value);
        }

        private string _MainFailText;
        public string MainFailText
        {
            get => _MainFailText;
            set => SetPropertyCustom(ref _MainFailText, value);
        }

        private bool _SemaIsStopped = true;
        public bool SemaIsStopped
        {
            get => _SemaIsStopped;
            set => SetPropertyCustom(ref _SemaIsStopped, value);
        }

        /// <summary>
        /// While true, TryShowMode returns at once; InitAsync sets it for the startup steps and
        /// clears it just before opening the first mode.
        /// </summary>
        bool skipModeSelection = false;


        public MyMainWindowViewModel()
        {
            // The command parameter is ignored.
            ShowQueryMasterCommand = new EdRelayCommand(x => ShowQueryMaster());
        }

        void ShowQueryMaster()
        {
            // Opens the query form non-modally with the IPO server, database and credentials from
            // the main connection settings, passing the credentials as SecureString values; the
            // leading 0 is passed as is.
            var queryMasterForm = new QueryMasterForm(0,
                                                      AppSettingsHelper.Main.Connections.IpoServer,
                                                      AppSettingsHelper.Main.Connections.IpoDatabase,
                                                      AppSettingsHelper.Main.Connections.IpoUsername.ToSecureString(),
                                                      AppSettingsHelper.Main.Connections.IpoPassword.ToSecureString()
                                                      );
            queryMasterForm.Show();
        }

        /// <summary>
        /// Поиск пункта меню в дереве пунктов
        /// </summary>
        MainMenuItem FindChild(ObservableCollection<MainMenuItem> childs, MainMenuItemKind kind)
        {
            // Depth-first search: each item is checked, then its children are searched before the
            // next sibling; returns the first match, or null when nothing matches.
            MainMenuItem result = null;

            foreach (var mi in childs)
            {
                if (mi.Kind == kind)
                {
                    result = mi;
                    break;
                }

                result = FindChild(mi.Childs, kind);
                if (result != null)
                    break;
            }

            return result;
        }

        /// <summary>
        /// Prefers the first outbox submode, then the first inbox submode, and falls back to About;
        /// for example, with the outbox unavailable and the inbox available it returns
        /// ВХОДЯЩИЕ_00_ДляРег. Both roots are found because BuildMainMenu always adds them.
        /// </summary>
        MainMenuItemKind FindFirstAvailMode()
        {
            MainMenuItem mi = FindMainMenuItem(MainMenuItems, MainMenuItemKind.ИСХОДЯЩИЕ);
            if (mi.IsAvailable)
                return MainMenuItemKind.ИСХОДЯЩИЕ_00_ДляОтпр;
            mi = FindMainMenuItem(MainMenuItems, MainMenuItemKind.ВХОДЯЩИЕ);
            if (mi.IsAvailable)
                return MainMenuItemKind.ВХОДЯЩИЕ_00_ДляРег;
            return MainMenuItemKind.О_ПРОГРАММЕ___;
        }

        /// <summary>
        /// Переключение окна UserControl на выбранный из меню пункт
        /// </summary>
        /// <param name="expandParrent">развернуть родительский пункт меню</param>
        public void TryShowMode(MainMenuItemKind nextMode, bool expandParrent)
        {
            if (skipModeSelection)
                return;

            if (CurrentMode == nextMode)
                return; // повторного переключения на тот же режим не реагировать (сюда попадает по выбору в меню)

            // A null result, for a kind not present in the tree, skips both the availability check
            // and the parent expansion.
            var nms = FindMainMenuItem(MainMenuItems, nextMode);
            if (nms != null && !nms.IsAvailable)
                return; // пункт запрещен к выбору

            if (expandParrent && nms?.Parent != null)
                nms.Parent.Expanded = true;

            // The current mode's control takes part only if it implements ICanLeave. If it
            // refuses, its reason is shown, Selected is cleared on every menu item, and the
            // current mode stays.
            if (ModesAndControlsAssociation.TryGetValue(CurrentMode, out UserControl control))
            {
                if (control is ICanLeave al)
                {
                    if (!al.CanLeaveMode(out var reason))
                    {
                        EdMessa.ShowWarning(reason, "Внимание");
                        DropSelected(MainMenuItems);
                        return; // пользователь не смог выйти из текущего рабочего пространства
                    }
                }
            }

            ShowMode(nextMode);
        }

        void ShowMode(MainMenuItemKind nextModeNum)
        {
            try
            {
                // Every control is hidden first so that only the new mode's control ends up
                // visible.
                foreach (var he in ModesAndControlsAssociation)
                    he.Value.Visibility = Visibility.Hidden;

                // The mode becomes current even when it has no control, in which case all controls
                // stay hidden.
                CurrentMode = nextModeNum;

                if (ModesAndControlsAssociation.TryGetValue(CurrentMode, out UserControl control))
                {
                    control.Visibility = Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
                Trace__Logger.Instance.Write(ex, nameof(ShowMode));
                EdMessa.ShowError(ex, "Ошибка");
            }

            // Outside the try, so the menu selection follows the requested mode even when
            // switching threw.
            UpdateModeSelection(nextModeNum);
        }

        public void AssociateModesAndControls()
        {
            // Each call creates new control instances and replaces the whole map. The three
            // sent-appeal kinds share the Uc_02_AppealsAllSent type and differ only by the
            // SentKind argument. NULL has no entry.
            ModesAndControlsAssociation = new Dictionary<MainMenuItemKind, UserControl>
            {
                { MainMenuItemKind.ИСХОДЯЩИЕ,                new Uc_00_AllOutbox() },
                { MainMenuItemKind.ИСХОДЯЩИЕ_00_ДляОтпр,      new Uc_01_AppealsToSent() },
                { MainMenuItemKind.ИСХОДЯЩИЕ_01_Отправл,      new Uc_02_AppealsAllSent(SentKind._0_Sended) },
                { MainMenuItemKind.ИСХОДЯЩИЕ_02_Принято,      new Uc_02_AppealsAllSent(SentKind._1_Passed) },
                { MainMenuItemKind.ИСХОДЯЩИЕ_03_НеПринт,      new Uc_02_AppealsAllSent(SentKind._2_Failed) },

                { MainMenuItemKind.ВХОДЯЩИЕ,                 new Uc_00_AllInbox() },
                { MainMenuItemKind.ВХОДЯЩИЕ_00_ДляРег,        new Uc_00_NewAppeals() },
                { MainMenuItemKind.ВХОДЯЩИЕ_01_ЗарСЭД,        new Uc_01_RegisteredAppeals() },
                { MainMenuItemKind.ВХОДЯЩИЕ_02_Оставл,        new Uc_02_NonRegisteredAppeals() },

                { MainMenuItemKind.ОБРАЩЕНИЯ_все,             new Uc_16_All_Appeals() },

                { MainMenuItemKind.Управление_уведомлениями,  new Uc_50_ManageNotify() },

                { MainMenuItemKind.НАСТРОЙКИ_ПОЛЬЗОВАТЕЛЯ,    new Uc_1_SettingsForUser() },
                { MainMenuItemKind.ЛИЦЕНЗИЯ______________,    new Uc_2_Licence() },
                { MainMenuItemKind.НАСТРОЙКИ_ОРГАНИЗАЦИЙ_,    new Uc_3_SettingsForOrg() },

                { MainMenuItemKind.ПОЛЬЗОВАТЕЛИ__,            new Uc_66_Users()},

                { MainMenuItemKind.СПРАВОЧНИКИ_СО,            new Uc_70_DictionariesSO()},

                { MainMenuItemKind.АДМИНКА_______,            new Uc_999_Adminka()},

                { MainMenuItemKind.О_ПРОГРАММЕ___,            new Uc_80_About()},
            };
        }

        /// <summary>
        /// обработка входа в приложение
        /// </summary>
        public async Task InitAsync()
        {
            // Mode switching stays blocked while the menu is rebuilt and before rights are
            // applied.
            skipModeSelection = true;

            Trace__Logger.Instance.Write("Инициализация главного окна...", nameof(InitAsync));
            TotalIsEnabled = false;

            SetWindowTitleWithInfo(); // informational title

            // The menu must exist before UpdateModesByUserRights and FindFirstAvailMode, which
            // look items up in it.
            BuildMainMenu();

            // CheckSettings reports whether a connection was made; if it asks for shutdown, the
            // main window closes and initialization stops here with switching still blocked.
            bool connected = await SettingsChecker.CheckSettings();
            if (SettingsChecker.NeedShutdown)
            {
                MyMainWindow.Instance.Close();
                return;
            }

            Trace__Logger.Instance.Write("Проверка подключений...OK", nameof(InitAsync));

            // A client older than the database version shows an error and shuts the whole
            // application down.
            if (DatabaseLogic.AppVersionIs == VersionCompareResult.Ниже)
            {
                EdMessa.ShowError($"Версия клиента ИПО_СО {AppVariables.SysVersion} ниже версии базы данных ИПО СО {AppVariables.DatVersion}.\r\nВыполните обновление клиента ИПО_СО.", "Ошибка");
                Application.Current.Shutdown();
                return;
            }

            // Current checkins are cleared only when the settings check connected.
            if (connected) // очищаем текущие обращения
            {
                await CheckinRepo.ClearCurrentCheckinsAsync();
            }

            // Stream-owner changes update AppealReceiver from now on; then the three background
            // tasks are initialized.
            AppVariables.StreamOwnerChanged += AppVariables_StreamOwnerChanged;
            BaseSingleTask<ActivityUpdaterTask>.Instance.Initialize();
            BaseSingleTask<AppealsDownloaderTask>.Instance.Initialize();
            BaseSingleTask<AppealsUploaderTask>.Instance.Initialize();

            // Rights are applied before the first mode is chosen, so TryShowMode's availability
            // check sees the final menu state.
            UpdateModesByUserRights();

            skipModeSelection = false;
            // When the settings check requests About, the first available work mode is opened
            // instead, which is still About if neither exchange section is available.
            if (SettingsChecker.NextMode == MainMenuItemKind.О_ПРОГРАММЕ___)
            {
                var mk = FindFirstAvailMode();
                TryShowMode(mk, true);
            }
            else
            {
                TryShowMode(SettingsChecker.NextMode, true);
            }

            // Refresh requests are handled only once startup is complete.
            Locals.OnModeRefreshRequired += OnModeRefreshRequired;

            Trace__Logger.Instance.Write("Инициализация главного окна...OK", nameof(InitAsync));
        }

        /// <summary>
        /// Повторная проверка настроек после их сохранения пользователем
        /// </summary>
        public async Task RecheckSettingsAsync()
        {
            // Repeats the settings check and shutdown handling of InitAsync, without the version
            // check or task startup, then re-applies rights.
            await SettingsChecker.CheckSettings();
            if (SettingsChecker.NeedShutdown)
            {
                MyMainWindow.Instance.Close();
                return;
            }
            UpdateModesByUserRights();
        }

        private async void OnModeRefreshRequired(object sender, MainMenuItemKind e)
        {
            // The indexer throws KeyNotFoundException for a kind with no control, such as NULL;
            // only controls that implement IRefreshableUserControl are refreshed.
            UserControl mode = ModesAndControlsAssociation[e];
            if (mode is IRefreshableUserControl rmode)
                await rmode.RefreshDataInViewModelAsync();
        }

        private void AppVariables_StreamOwnerChanged(object sender, string e)
        {
            // A null or empty owner means nobody receives appeals: the receiver text says so and
            // the semaphore is switched to stop; otherwise the text names the user.
            if (string.IsNullOrEmpty(e))
            {
                AppealReceiver = "Никто не получает обращения";
                SemaforRepo.SwitchTo_STOP();
            }
            else
            {
                AppealReceiver = "Обращения получает пользователь: " + e;
            }
        }


        /// <summary>
        /// подготовка пунктов в основном меню
        /// </summary>
        private void BuildMainMenu()
        {
            // Cleared first so that repeated calls do not duplicate the roots.
            MainMenuItems.Clear();

            // The outbox root gets four children and the inbox root three; the other seven roots
            // are leaves, giving nine roots in all.
            var mimOut = new MainMenuItem(MainMenuItemKind.ИСХОДЯЩИЕ, "AllOut16.png", true);
            var mimOutApForSend = new MainMenuItem(MainMenuItemKind.ИСХОДЯЩИЕ_00_ДляОтпр, "ForSend16.png", true);
            var mimOutSended = new MainMenuItem(MainMenuItemKind.ИСХОДЯЩИЕ_01_Отправл, "AllSent16.png", true);
            var mimOutAppeals = new MainMenuItem(MainMenuItemKind.ИСХОДЯЩИЕ_02_Принято, "MailGreen16.png", true);
            var mimOutNonReg = new MainMenuItem(MainMenuItemKind.ИСХОДЯЩИЕ_03_НеПринт, "MailRed16.png", true);

            mimOut.AddChild(mimOutApForSend);
            mimOut.AddChild(mimOutSended);
            mimOut.AddChild(mimOutAppeals);
            mimOut.AddChild(mimOutNonReg);

            var mimIn = new MainMenuItem(MainMenuItemKind.ВХОДЯЩИЕ, "AllIn16.png", true);
            var mimInNew = new MainMenuItem(MainMenuItemKind.ВХОДЯЩИЕ_00_ДляРег, "ForReg16.png", true);
            var mimInReg = new MainMenuItem(MainMenuItemKind.ВХОДЯЩИЕ_01_ЗарСЭД, "Finish16.png", true);
            var mimInNonReg = new MainMenuItem(MainMenuItemKind.ВХОДЯЩИЕ_02_Оставл, "NonReg16.png", true);

            mimIn.AddChild(mimInNew);
            mimIn.AddChild(mimInReg);
            mimIn.AddChild(mimInNonReg);

            // The new-items area is collapsed only on the inbox "for registration" item.
            mimInNew.NewItemsAreaVisibility = Visibility.Collapsed;

            MainMenuItem mimSet = new MainMenuItem(MainMenuItemKind.НАСТРОЙКИ_ПОЛЬЗОВАТЕЛЯ, "Settings16.png", true);
            MainMenuItem mimAL = new MainMenuItem(MainMenuItemKind.ЛИЦЕНЗИЯ______________, "License16.png", true);
            MainMenuItem mimParams = new MainMenuItem(MainMenuItemKind.НАСТРОЙКИ_ОРГАНИЗАЦИЙ_, "SysParams16.png", true);
            MainMenuItem mimUsers = new MainMenuItem(MainMenuItemKind.ПОЛЬЗОВАТЕЛИ__, "Users16.png", true);
            MainMenuItem mimDicts = new MainMenuItem(MainMenuItemKind.СПРАВОЧНИКИ_СО, "Dictionaries16.png", true);
            MainMenuItem mimAdminka = new MainMenuItem(MainMenuItemKind.АДМИНКА_______, "Admin16.png", true);
            MainMenuItem mimAbout = new MainMenuItem(MainMenuItemKind.О_ПРОГРАММЕ___, "About16.png", true);

            MainMenuItems.Add(mimOut);
            MainMenuItems.Add(mimIn);

            MainMenuItems.Add(mimSet);
            MainMenuItems.Add(mimAL);
            MainMenuItems.Add(mimParams);
            MainMenuItems.Add(mimUsers);
            MainMenuItems.Add(mimDicts);
            MainMenuItems.Add(mimAdminka);
            MainMenuItems.Add(mimAbout);
        }

        /// <summary>
        /// Включение нужного пункта в меню
        /// </summary>
        private void UpdateModeSelection(MainMenuItemKind modeKind)
        {
            // Only the found item is marked; other items' Selected flags are left as they are.
            var tt = FindMainMenuItem(MainMenuItems, modeKind);
            if (tt != null)
                tt.Selected = true;
        }

        /// <summary>
        /// Поиск пункта меню по ее типу
        /// </summary>
        MainMenuItem FindMainMenuItem(ObservableCollection<MainMenuItem> menuItems, MainMenuItemKind modeKind)
        {
            // Depth-first search that returns the first item with the given kind, descending only
            // into non-empty child lists; null when none matches.
            MainMenuItem result = null;
            foreach (var x in menuItems)
            {
                if (x.Kind == modeKind)
                {
                    return x;
                }
                else
                {
                    if (x.Childs.Count > 0)
                    {
                        result = FindMainMenuItem(x.Childs, modeKind);
                        if (result != null)
                            return result;
                    }
                }
            }
            return result;
        }

        void SetWindowTitleWithInfo()
        {
            var assembly = Assembly.GetExecutingAssembly();
            var attributeProduct = (AssemblyProductAttribute)assembly.GetCustomAttribute(typeof(AssemblyProductAttribute));
            var version = assembly.GetName().Version;
            var devMode = AppVariables.DevMode ? " - Режим разработчика" : string.Empty;
            Title = $"{attributeProduct?.Product} v{version.Major}.{version.Minor}{devMode}";
        }

        public void UpdateModesByUserRights()
        {
            // Dictionaries are checked first because the ordinary-user branch reads
            // Statiko.DictionariesLoaded.
            Statiko.CheckDictionaries(false, true);

            bool dbowner = DatabaseLogic.CurrentUserIsDbOwner;
            // Without a current user, both the technologist flag and the access flags below are
            // false.
            bool tehn = DatabaseLogic.CurrentUser != null && DatabaseLogic.CurrentUser.R60_IsTechnolog;

            // A locked exchange overrides every role: both exchange sections are off, and licence,
            // organisation settings and users are open only to the database owner or a
            // technologist.
            if (DatabaseLogic.ExchangeLocked)
            {
                SetModeAvailability(MainMenuItemKind.ИСХОДЯЩИЕ, false);
                SetModeAvailability(MainMenuItemKind.ВХОДЯЩИЕ, false);
                SetModeAvailability(MainMenuItemKind.НАСТРОЙКИ_ПОЛЬЗОВАТЕЛЯ, true);
                SetModeAvailability(MainMenuItemKind.ЛИЦЕНЗИЯ______________, dbowner || tehn);
                SetModeAvailability(MainMenuItemKind.НАСТРОЙКИ_ОРГАНИЗАЦИЙ_, dbowner || tehn);
                SetModeAvailability(MainMenuItemKind.ПОЛЬЗОВАТЕЛИ__, dbowner || tehn);
                SetModeAvailability(MainMenuItemKind.СПРАВОЧНИКИ_СО, false);
                SetModeAvailability(MainMenuItemKind.АДМИНКА_______, false);
                SetModeAvailability(MainMenuItemKind.О_ПРОГРАММЕ___, true);
            }
            else if (dbowner)
            {
                // A database owner gets the administrative pages but neither exchange section,
                // dictionaries nor the admin page.
                SetModeAvailability(MainMenuItemKind.ИСХОДЯЩИЕ, false);
                SetModeAvailability(MainMenuItemKind.ВХОДЯЩИЕ, false);
                SetModeAvailability(MainMenuItemKind.НАСТРОЙКИ_ПОЛЬЗОВАТЕЛЯ, true);
                SetModeAvailability(MainMenuItemKind.ЛИЦЕНЗИЯ______________, true);
                SetModeAvailability(MainMenuItemKind.НАСТРОЙКИ_ОРГАНИЗАЦИЙ_, true);
                SetModeAvailability(MainMenuItemKind.ПОЛЬЗОВАТЕЛИ__, true);
                SetModeAvailability(MainMenuItemKind.СПРАВОЧНИКИ_СО, false);
                SetModeAvailability(MainMenuItemKind.АДМИНКА_______, false);
                SetModeAvailability(MainMenuItemKind.О_ПРОГРАММЕ___, true);
            }
            else
            {
                bool ac1 = DatabaseLogic.CurrentUser != null && DatabaseLogic.CurrentUser.R10_OutboxAccess; // доступ в исходящие
                bool ac2 = DatabaseLogic.CurrentUser != null && DatabaseLogic.CurrentUser.R30_InboxAccess; // доступ к входящим

                // A technologist gets every page, with the exchange sections still gated by the
                // user's own access rights.
                if (tehn)
                {
                    SetModeAvailability(MainMenuItemKind.ИСХОДЯЩИЕ, ac1);
                    SetModeAvailability(MainMenuItemKind.ВХОДЯЩИЕ, ac2);
                    SetModeAvailability(MainMenuItemKind.НАСТРОЙКИ_ПОЛЬЗОВАТЕЛЯ, true);
                    SetModeAvailability(MainMenuItemKind.ЛИЦЕНЗИЯ______________, true);
                    SetModeAvailability(MainMenuItemKind.НАСТРОЙКИ_ОРГАНИЗАЦИЙ_, true);
                    SetModeAvailability(MainMenuItemKind.ПОЛЬЗОВАТЕЛИ__, true);
                    SetModeAvailability(MainMenuItemKind.СПРАВОЧНИКИ_СО, true);
                    SetModeAvailability(MainMenuItemKind.АДМИНКА_______, true);
                    SetModeAvailability(MainMenuItemKind.О_ПРОГРАММЕ___, true);
                }
                else
                {
                    // An ordinary user needs both the access right and loaded dictionaries; for
                    // example, outbox rights with dictionaries not loaded leave the outbox
                    // unavailable.
                    SetModeAvailability(MainMenuItemKind.ИСХОДЯЩИЕ, ac1 && Statiko.DictionariesLoaded);
                    SetModeAvailability(MainMenuItemKind.ВХОДЯЩИЕ, ac2 && Statiko.DictionariesLoaded);
                    SetModeAvailability(MainMenuItemKind.НАСТРОЙКИ_ПОЛЬЗОВАТЕЛЯ, true);
                    SetModeAvailability(MainMenuItemKind.ЛИЦЕНЗИЯ______________, false);
                    SetModeAvailability(MainMenuItemKind.НАСТРОЙКИ_ОРГАНИЗАЦИЙ_, false);
                    SetModeAvailability(MainMenuItemKind.ПОЛЬЗОВАТЕЛИ__, false);
                    SetModeAvailability(MainMenuItemKind.СПРАВОЧНИКИ_СО, true);
                    SetModeAvailability(MainMenuItemKind.АДМИНКА_______, true);
                    SetModeAvailability(MainMenuItemKind.О_ПРОГРАММЕ___, true);
                }
            }
        }


        /// <summary>
        /// Установка доступности пункта меню в дереве
        /// </summary>
        void SetModeAvailability(MainMenuItemKind tm, bool isAvailable)
        {
            // Making a parent unavailable clears its children so its submodes disappear from the
            // tree; making it available restores them. A kind not in the tree is ignored.
            var um = FindMainMenuItem(MainMenuItems, tm);
            if (um != null)
            {
                if (isAvailable)
                   um.RestoreChilds();
                else
                   um.Childs.Clear();
                um.IsAvailable = isAvailable;
            }
        }

        /// <summary>
        /// сворачиваем все разделы меню рекурсивно
        /// </summary>
        void SetModesUnavailable(ObservableCollection<MainMenuItem> childs)
        {
            // Recursively collapses and disables every node in the given list and its descendants.
            foreach (var ch in childs)
            {
                ch.Expanded = false;
                ch.IsAvailable = false;
                if (ch.Childs != null)
                    SetModesUnavailable(ch.Childs);
            }
        }

        /// <summary>
        /// удаляем флаг подвеженного пункта меню
        /// </summary>
        void DropSelected(ObservableCollection<MainMenuItem> nodes)
        {
            // Recursively clears Selected on every node; used after the current mode refuses to be
            // left.
            foreach (var ch in nodes)
            {
                ch.Selected = false;
                if (ch.Childs != null)
                    DropSelected(ch.Childs);
            }
        }
    }
}
