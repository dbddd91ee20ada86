/*
 * Startup sequence for the application: it takes a per-directory named mutex so only one copy runs
 * from a given working directory, then reads command-line switches that set AppVariables flags and
 * can move the data folder, and optionally checks for or forces an update. Next it initializes
 * logging, the CAPI components, Russian culture, version data and the font resources, and picks
 * the EdDelo API kind. Each fatal step calls Current.Shutdown and returns, because Shutdown does
 * not end this method by itself. In DB master mode the settings, API and log-header steps are
 * skipped.
 */
using System;
using System.Windows;
using IPO_SO_Shared;
using EdCryptoW;
using System.Threading;
using IPO_SO_Loggers;
using System.IO;
using System.Reflection;
using System.Diagnostics;
using System.Globalization;
using IPO_SO_Persistent;
using System.Windows.Markup;
using ToastNotifications;
using ToastNotifications.Messages;
using ToastNotifications.Lifetime;
using ToastNotifications.Position;
using ToastNotifications.Core;
using EdCloud;
using System.Windows.Threading;
using EdCryptoW.CryptAPI;
using EdCryptoW.CryptAPI.Avest;
using EdDelo;
using EdExtensions;

namespace IPO_SO
{
    /// <summary>
    /// Логика взаимодействия для App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Kept in a field so the mutex stays owned for the whole process lifetime.
        /// </summary>
        Mutex _mutex;

        void Application_Startup(object sender, StartupEventArgs e)
        {
            this.DispatcherUnhandledException += App_DispatcherUnhandledException;

            // -- запрет нескольких запусков одного экземпляра -------------------
            // Взято с
            // https://stackoverflow.com/questions/800970/prevent-multiple-instances-of-application-with-per-folder-logic
            bool createdNew = CheckSingleInstanceApp();
            if (!createdNew)
            {
                EdMessa.ShowWarning("ИПО_СО уже запущено. Повторный запуск приложения невозможен.", "Внимание");
                Current.Shutdown();
                return;
            }
            // -----------------------------------------------------------------

            // Для разделения рабочих папок
			// определяется в ProcessArgs перед которым нельзя инициализировать ничего что к ним имеет отношения

            Statiko.IsRunning = true;
            AppFolders.SetExecutableFolder(AppDomain.CurrentDomain.BaseDirectory);

            // Must run after the default executable folder is set and before anything touches the
            // work folders, because a -dataDir switch replaces that folder.
            ProcessArgs(e.Args);
            AppFolders.ClearTemp();
            AppVariables.OnActiveIpoConnectionStringChanged += AppVariables_OnActiveIpoConnectionStringChanged;
			// обновление
			if (!AppVariables.IsInDbMasterMode)
			{
				if (AppSettingsHelper.Main.CheckForUpdates || AppVariables.ForceUpdate)
				{
					try
					{
						// An empty corporate update path turns on the backup (FTP) update source.
						var updMan = new UpdateManagerV2(AppOnFtp._2_SOBR, Assembly.GetExecutingAssembly(), AppSettingsHelper.Main.CorporateUpdatePath);
						// Forced update ends the session when no update exists or the download
						// succeeds. If DownloadUpdate returns false, startup simply continues.
						if (AppVariables.ForceUpdate)
						{
							if (!updMan.IsUpdateAvail)
							{
								EdMessa.ShowInfo("У вас актуальная версия ИПО СО.", "Информация");
								Current.Shutdown();
								return;
							}
							if (updMan.DownloadUpdate())
							{
								EdMessa.ShowInfo("Обновление успешно завершено. Перезапустите модуль.", "Информация");
								Current.Shutdown();
								return;
							}
						}
						else
						{
							updMan.InformIfUpdateAvailable(true);
						}
					}
					catch (Exception ex)
					{
						EdMessa.ShowError(ex.Message, "Ошибка");
						// A failed forced update ends the session; a failed routine check only
						// shows the error and startup goes on.
						if (AppVariables.ForceUpdate)
						{
							Current.Shutdown();
							return;
						}
					}
				}
			}

            // новое связанное с включением DB_MASTER
			// Если есть настройка - то используем её, если нет - предложим создать
			if (!AppVariables.IsInDbMasterMode && !AppSettingsHelper.IsFileExists())
			{
				// Agreeing switches to DB master mode, so the main window later shows only the
				// database creation dialog. Declining continues normal startup.
				if (EdMessa.IsAgree("Настройки приложения отсутствуют. Открыть диалог создания БД?", "Запрос", System.Windows.Forms.MessageBoxIcon.Question))
					AppVariables.IsInDbMasterMode = true;
			}
            // ----------------------------------------------------------------------------------


            Statiko.ShowWaitWindow();

            LogManager.SetEnableTraceLog(true);

            // assign TEMP manager path (typical child of Execute dir)
            TempStorageManager.SetTempPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TEMP"));

            // Check CAPI components
            try
            {
                Trace__Logger.Instance.Write("Инициализация компонентов CAPI...", "Application_Startup");
                // Any failure here is logged, shown and ends the application.
                AvConnector.Connect(false);
            }
            catch (Exception ex)
            {
                Trace__Logger.Instance.Write(ex, "Application_Startup");
                EdMessa.ShowError(ex, "Ошибка");
                Current.Shutdown();
                return;
            }
            Trace__Logger.Instance.Write("Инициализация компонентов CAPI...OK", "Application_Startup");

            // Runs once per process, since WPF rejects a second OverrideMetadata call on
            // LanguageProperty.
            SetRus();

            // Must precede the log header below, which reads Statiko.BuildDate set here.
            SetVersion();

			// Stored as application resources so views can bind them dynamically. The main
			// window's Ctrl+wheel handler changes MyFontSize at run time.
			Resources["MyFontSize"] = AppSettingsHelper.Main.AppFontSize;
            Resources["MyFontName"] = FontHelper.GetFontFamily(AppSettingsHelper.Main.AppFontName);

			// новое связанное с включением DB_MASTER
			if (!AppVariables.IsInDbMasterMode)
			{
				// Any exception from AskToGraf ends the application without a message.
				try {
					AppSettingsHelper.Main.AskToGraf();
				}
				catch {
					Current.Shutdown();
					return;
				}
				// SedIsGrafApi chooses whether Hatiko uses the Graf API or direct access.
				if(AppSettingsHelper.Main.SedIsGrafApi == DbApi.Graf) Hatiko.Init(EdDelo.DeloApiKind.Graf);
				else Hatiko.Init(EdDelo.DeloApiKind.Direct);
			
				var asm = Assembly.GetExecutingAssembly();
				var ver = asm.GetName().Version;
				// Same header line goes to four logs, marking where each run begins.
				string info = $"------------------- Запуск ИПО_СО [{ver.Major}.{ver.Minor}.{ver.Build}.{ver.Revision}] от {Statiko.BuildDate} [host:{Environment.MachineName}]";
				CleanerLogger.Instance.Write(info, "Application_Startup");
				Trace__Logger.Instance.Write(info, "Application_Startup");
				ReceiveLogger.Instance.Write(info, "Application_Startup");
				Sender_Logger.Instance.Write(info, "Application_Startup");
				EdDelo.ExternalLogger.SetLogger(Trace__Logger.Instance);
			}
			// Runs in both normal and DB master modes.
			StoredFilesHelper.SetRegDialogFilterFileName(EdDelo.FilenameKind.Id);
        }

        /// <summary>
        /// e.Handled is left false, so after logging and the message the exception continues
        /// through WPF's default handling.
        /// </summary>
        void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            Trace__Logger.Instance.Write(e.Exception, "App_DispatcherUnhandledException");
            EdMessa.ShowError(e.Exception, "Ошибка");
        }

        private void AppVariables_OnActiveIpoConnectionStringChanged(object sender, EventArgs e)
        {
            // An empty or null connection string is ignored.
            if (!string.IsNullOrEmpty(AppVariables.ActiveIpoConnectionString))
            {
                try
                {
                    // Удаляются документы, которые по состоянию сращнения информации img имеют состояние "удалено"
                    CheckinRepo.DeleteInactive(); // no need await
                }
                catch (Exception ex)
                {
                    // Only exceptions raised synchronously by DeleteInactive reach this catch,
                    // because the call is not awaited.
                    Trace__Logger.Instance.Write(ex, "AppVariables_OnActiveIpoConnectionStringChanged");

                }
            }
        }

        private void SetVersion()
        {
			// FriendlyName of the default domain is the executable's file name, so this builds the
			// full path of the running exe.
			string appExePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, AppDomain.CurrentDomain.FriendlyName);
            FileVersionInfo fi = System.Diagnostics.FileVersionInfo.GetVersionInfo(appExePath);

			string version = fi.ProductMajorPart + "." + fi.ProductMinorPart;

            AppVariables.SysVersion = version;

            Statiko.BuildDate = Statiko.ReadBuildDate(); 
        }

        static void SetRus()
        {
            // Sets the culture for the current thread and as the default for new threads, so dates
            // and numbers format the same everywhere.
            var culture = new CultureInfo("ru-RU");

            Thread.CurrentThread.CurrentCulture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;
            CultureInfo.DefaultThreadCurrentCulture = culture;
            CultureInfo.DefaultThreadCurrentUICulture = culture;

            // Makes WPF elements use ru-RU for bindings and formatting instead of their built-in
            // en-US default.
            FrameworkElement.LanguageProperty.OverrideMetadata(
                  typeof(FrameworkElement),
                  new FrameworkPropertyMetadata(XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.IetfLanguageTag)));
        }

        private void ProcessArgs(string[] args)
        {
            // DevMode is reset first; the other flags are only ever set to true here.
            AppVariables.DevMode = false;
            foreach (var arg in args)
            {
                if (arg.EqualsIgnoreCase("-devmode"))
                {
                    AppVariables.DevMode = true;
                }
                else if (arg.EqualsIgnoreCase("-showAllDocs"))
                {
                    AppVariables.ShowAllDocs = true;
                }
                else if (arg.EqualsIgnoreCase("-keepur"))
                {
                    AppVariables.KeepUnRegistered = true;
                }
                else if (arg.EqualsIgnoreCase("-dsr"))
                {
                    AppVariables.DenyShowRc = true;
                }
                else if (arg.StartsWith("-dataDir="))
                {
                    // Takes the text after the first '=' up to any next '='; "-dataDir=D:\data"
                    // gives "D:\data". A later -dataDir overrides an earlier one.
                    AppFolders.SetExecutableFolder(arg.Split('=')[1]);

                }
                else if (arg.StartsWith("-update"))
                {
                    // -update and -logsql match by a case-sensitive prefix, unlike the switches
                    // compared case-insensitively above.
                    AppVariables.ForceUpdate = true;
                }
				else if (arg.StartsWith("-logsql"))
				{
					AppVariables.LogSqlEnabled = true;
				}
                else if (arg.Equals("-dbmaster", StringComparison.OrdinalIgnoreCase))
                {
                    AppVariables.IsInDbMasterMode = true;
                }
				else if (arg.Equals("-offline", StringComparison.OrdinalIgnoreCase))
				{
					AppVariables.Offline = true;
				}
                else
                {

                }
            }
        }

		private bool CheckSingleInstanceApp()
		{
			// Name is derived from the current directory, so copies started from different
			// directories do not block each other: "c:\ipo" becomes "c:0ipo", then "C:0ipo".
			string mName = Environment.CurrentDirectory.Replace("\\", "0");
			mName = mName.Substring(0, 1).ToUpper() + mName.Substring(1, mName.Length - 1);

			bool createdNew;
			// createdNew is false when a mutex with this name already exists.
			_mutex = new Mutex(true, mName, out createdNew);

			return createdNew;
		}

    }

}
