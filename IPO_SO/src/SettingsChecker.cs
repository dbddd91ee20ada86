/*
 * Runs the startup check of settings, database connections, the licence and the connection to the
 * appeals service, recording the results in static flags that other code reads. CheckSettings
 * wraps the check in a progress window and turns failures into false: a GhostException is only
 * logged, while other errors are also shown to the user. The internal check runs in a fixed order.
 * First it confirms the connection data is present and the application database is reachable. It
 * then applies the schema update, loads the current user's organisation and checks the version on
 * that connection, and then logs in to the document system. Finally it checks the licence and, for
 * users who are not the database owner, the service settings, the service connection and the user
 * count. Document system and service connection errors are collected and thrown together at the
 * end, while other failures stop the check at once.
 */
using EdDelo;
using EdExtensions;
using IPO_SO_Loggers;
using IPO_SO_Persistent;
using IPO_SO_Shared;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using VeldeLin;

namespace IPO_SO
{
    internal sealed class SettingsChecker
    {
        /// <summary>
        /// The check steps set this to the settings or licence screen before throwing; a completed
        /// check sets it back to the about screen.
        /// </summary>
        public static MainMenuItemKind NextMode { get; set; } = MainMenuItemKind.О_ПРОГРАММЕ___;
        public static bool IsSOIsFilled { get; set; }
        public static bool IsLicenceValid { get; set; }
        public static bool IsUsersCountValid { get; set; }

        /// <summary>
        /// Set by CheckLic when the user declines to enter a new licence for an expired one. The
        /// internal check then returns early without throwing.
        /// </summary>
        public static bool NeedShutdown { get; private set; }
        /// <summary>
        /// Returns true whenever the internal check finishes without throwing. This includes its
        /// early returns after NeedShutdown is set or after the application has been told to shut
        /// down.
        /// </summary>
        public static async Task<bool> CheckSettings()
        {
            var pw = new ProgressWindow("Проверка настроек", false);
            pw.Show();

            try
            {
                await CheckSettingsInternalAsync();
                NextMode = MainMenuItemKind.О_ПРОГРАММЕ___;
                return true;
            }
            catch (GhostException ge)
            {
                Trace__Logger.Instance.Write("Проверка настроек: " + ge.Message, "CheckSettings");
                return false;
            }
            catch (Exception ex)
            {
                Trace__Logger.Instance.Write(ex, "CheckSettings");
                EdMessa.ShowError(ex, "Ошибка");
                Trace__Logger.Instance.Write("Проверка настроек: " + ex.Message, "CheckSettings");
                return false;
            }
            finally
            {
                // The window is closed on every outcome, and a full garbage collection follows.
                pw.Close();
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
        }
        internal static async Task CheckSettingsInternalAsync()
        {
            // Both flags are cleared first, so a failure partway through leaves them false.
            IsLicenceValid = false;
            IsUsersCountValid = false;
            AppSettingsHelper.Main.Blank();
            CheckConnInfoToDatabases();
            await CheckIpoConnectionAsync();

            // The active connection string is set only after the database has answered; the schema
            // update, the user's organisation and the version check need that connection.
            AppVariables.ActiveIpoConnectionString = AppSettingsHelper.Main.Connections.GetIpoConnectionString(DatabaseLogic.SrvLogin);
            using (var du = new DbUpdater(AppVariables.ActiveIpoConnectionString)) du.UpdateIfRequired();
            using (var db = DCC.Get()) FindAndGetClientId(db, DatabaseLogic.CurrentUserId);
            DatabaseLogic.CheckDbVersionToAppVersion();

            List<string> exs = new List<string>();

            // A document system login failure does not stop the check. It is collected in exs and
            // thrown with any others at the end, after the licence has been checked.
            try
            {
                await CheckSedConnectionAsync();
            }
            catch (Exception ex)
            {
                exs.Add("Не удалось подключиться к СЭД: " + ex.GetRootMessage());
            }

            var lic = LicenseRepo.GetLicenseKey();
            // A missing or blank key fails at once, before CheckLic runs.
            if (string.IsNullOrWhiteSpace(lic?.Key))
            {
                throw new Exception("Данная копия программы не лицензирована.");
            }

            // CheckLic may set NeedShutdown instead of throwing. That case returns without error
            // and leaves IsLicenceValid and IsUsersCountValid false.
            var isLicIsChecked = CheckLic(lic);
            if (NeedShutdown) return;
            if (!isLicIsChecked) throw new Exception("Лицензия не прошла проверку");


            IsLicenceValid = true;


            // Service settings and the user count are checked only for users who are not the
            // database owner; the owner goes straight to the collected-errors check.
            if (!DatabaseLogic.CurrentUserIsDbOwner)
            {
                MyOrgStoredSettings ss = await OrgSettingsInDB.GetMyOrgStoredSettingsAsync();
                

                // A missing client id, key or URL sets glockL, refreshes the menu modes by user
                // rights and stops the check.
                if (ss.ClientId == Guid.Empty || string.IsNullOrWhiteSpace(ss.SO_KEY) || string.IsNullOrWhiteSpace(ss.SO_URL))
                {
                    DatabaseLogic.glockL = true;
                    MyMainWindow.Instance._vm.UpdateModesByUserRights();
                    throw new Exception("Работа с ИПО_СО невозможна: не заполнены настройки подключения к СО. Обратитесь к системному технологу организации.");
                }


                // An exception from the connection test is collected rather than thrown, so the
                // user count check still runs.
                try
                {
                    // ConnectedToSo is cleared only when not offline. With an empty
                    // SoCore.ClientID no test runs and it stays false.
                    if (!AppVariables.Offline)
                    {
                        AppVariables.ConnectedToSo = false;
                        if (!String.IsNullOrEmpty(SoCore.ClientID))
                        {
                            bool success = await SoTester.TestConnectionOrShutdownAsync(ss.SO_URL, SoCore.ClientID, ss.SO_KEY);
                            // A failed test shuts the application down and returns without
                            // throwing, so IsUsersCountValid stays false.
                            if (!success)
                            {
                                System.Windows.Application.Current.Shutdown();
                                return;
                            }

                            AppVariables.ConnectedToSo = true;
                            IsSOIsFilled = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    exs.Add("Не удалось подключиться к ИПО_СО: " + ex.GetRootMessage());
                }

                if (!AppVariables.ConnectedToSo) Notificator.ShowNotify(NotificationType.Warning, "Приложение работает без доступа к сервисам системы обращений");

                var activeUsersCountInDb = UsersRepo.GetActiveUsersCount(ss.Id);

                // For example, a licence for 10 users with 11 active users throws, while exactly
                // 10 passes.
                if(activeUsersCountInDb > LicManager.AL.Pelf.UsersCount)
                {
                    DatabaseLogic.glockL = true;
                    throw new Exception($"Количество пользователей в лицензии ({LicManager.AL.Pelf.UsersCount}) меньше чем активное кол-во пользователей ({activeUsersCountInDb}).");
                }

                IsUsersCountValid = true;
            }

            // Collected errors are joined by line breaks into one exception.
            if (exs.Any()) throw new Exception(string.Join("\r\n", exs));
        }


        /// <summary>
        /// The application database data is checked before the document system data. The flag
        /// passed says whether the graphical API is in use, and either gap points NextMode to the
        /// user settings screen.
        /// </summary>
        private static void CheckConnInfoToDatabases()
        {
            var isIpoConnInfoCorrect = AppSettingsHelper.Main.Connections.ConnIpoDataComplete();

            if (!isIpoConnInfoCorrect)
            {
                NextMode = MainMenuItemKind.НАСТРОЙКИ_ПОЛЬЗОВАТЕЛЯ;
                throw new Exception("Не заполнены настройки подключения к БД ИПО_СО.");
            }

            var isDeloConnInfoCorrect = AppSettingsHelper.Main.Connections.ConnSedDataComplete( Hatiko.ApiKind==DeloApiKind.Graf);

            if (!isDeloConnInfoCorrect)
            {
                NextMode = MainMenuItemKind.НАСТРОЙКИ_ПОЛЬЗОВАТЕЛЯ;
                throw new Exception("Не заполнены настройки подключения к СЭД ДЕЛО.");
            }
        }

        /// <summary>
        /// Both failure forms point NextMode to the user settings screen. An exception from the
        /// reconnect adds its root message to the error, while a false result yields a message with
        /// only the server, database and login.
        /// </summary>
        private static async Task CheckIpoConnectionAsync()
        {
            var result = false;
            try
            {
                result =
                        await DatabaseLogic.ReconnectIpoAsync(
                        true,
                        IPO_SO_Shared.AppSettingsHelper.Main.Connections.IpoServer,
                        IPO_SO_Shared.AppSettingsHelper.Main.Connections.IpoDatabase,
                        AppSettingsHelper.Main.Connections.IpoUsername,
                        AppSettingsHelper.Main.Connections.IpoPassword,
                        false
                        );


            }
            catch (Exception ex)
            {
                NextMode = MainMenuItemKind.НАСТРОЙКИ_ПОЛЬЗОВАТЕЛЯ;
                throw new Exception("Не удалось подключиться к базе данных ИПО_СО. "+ ex.GetRootMessage() + "\r\n'"
                    + IPO_SO_Shared.AppSettingsHelper.Main.Connections.IpoServer + "\\" + IPO_SO_Shared.AppSettingsHelper.Main.Connections.IpoDatabase + "' с логином '" + AppSettingsHelper.Main.Connections.IpoUsername +"'. Проверьте настройки.");
            }

            if (!result)
            {
                NextMode = MainMenuItemKind.НАСТРОЙКИ_ПОЛЬЗОВАТЕЛЯ;
                throw new Exception("Не удалось подключиться к базе данных ИПО_СО '"
                    + IPO_SO_Shared.AppSettingsHelper.Main.Connections.IpoServer +"\\"+ IPO_SO_Shared.AppSettingsHelper.Main.Connections.IpoDatabase + "' с логином '" + AppSettingsHelper.Main.Connections.IpoUsername + "'. Проверьте настройки.");
            }

            Trace__Logger.Instance.Write("Успешное подключение к БД ИПО_СО " + IPO_SO_Shared.AppSettingsHelper.Main.Connections.IpoServer + "\\" + IPO_SO_Shared.AppSettingsHelper.Main.Connections.IpoDatabase + ", логин: " + AppSettingsHelper.Main.Connections.IpoUsername,
                "CheckIpoConnectionAsync");
        }

        /// <summary>
        /// For a known user id, copies the organisation's id, client id and name into AppVariables,
        /// gives the licence manager that client id and shows the user and organisation names on
        /// the main window. An unknown id resets these to -1, null, empty strings and an empty
        /// client id.
        /// </summary>
        public static void FindAndGetClientId(IpoContext db, int userId)
        {
            var orgUser = db.DB_IpoUsers.FirstOrDefault(x => x.Id == userId);
            if (orgUser != null)
            {

                var cliId = orgUser == null ? Guid.Empty : orgUser.OwnerOrg.SoClientId;


                LicManager.SetClientId(orgUser.OwnerOrg.SoClientId);

                AppVariables.CurrentUserOrgId = orgUser.OwnerOrg.Id;
                AppVariables.CurrentUserOrgClientId = orgUser.OwnerOrg.SoClientId;
                MyMainWindow.Instance.activeUsrLabel.Text = orgUser.FIO;
                MyMainWindow.Instance.activeOrgLabel.Text = orgUser.OwnerOrg.OrgName;
                AppVariables.CurrentUserOrgName = orgUser.OwnerOrg.OrgName;
            }
            else
            {
                LicManager.SetClientId(Guid.Empty);
                AppVariables.CurrentUserOrgId = -1;
                AppVariables.CurrentUserOrgClientId = null;
                MyMainWindow.Instance.activeUsrLabel.Text = string.Empty;
                MyMainWindow.Instance.activeOrgLabel.Text = string.Empty;
                AppVariables.CurrentUserOrgName = string.Empty;
            }
        }

        private static async Task CheckSedConnectionAsync()
        {
            // The office ini flag is passed as text and used only for the direct login below.
            string uof = AppSettingsHelper.Main.Connections.UseOfficeIni.ToString();

            string srv = AppSettingsHelper.Main.Connections.DeloServer;
            string own = AppSettingsHelper.Main.Connections.DeloDatabase;
            string usr = AppSettingsHelper.Main.Connections.DeloUsername;
            string pwd = AppSettingsHelper.Main.Connections.DeloPassword;


            try
            {
                // Direct mode logs in with the office ini flag and the database
                // owner. The other API takes only server, user and password.
                if (Hatiko.ApiKind == DeloApiKind.Direct)
                    await Hatiko.CurrentProvider.LoginAsync(uof, srv, own, usr, pwd);
                else
                    await Hatiko.CurrentProvider.LoginAsync(srv, usr, pwd);


                Trace__Logger.Instance.Write("Успешное подключение к БД СЭД " + Hatiko.CurrentProvider.DB_SERVER + "\\" + Hatiko.CurrentProvider.DB_OWNER + ", логин: " + usr
                    + ", версия " + Hatiko.CurrentProvider.DB_VERSION, "CheckSedConnectionAsync");

                // A version mismatch that throws here is wrapped like a login failure.
                Hatiko.CheckVers();
            }
            catch (Exception ex)
            {
                // Any login or version failure becomes one exception with the root message and
                // points NextMode to the user settings screen.
                NextMode = MainMenuItemKind.НАСТРОЙКИ_ПОЛЬЗОВАТЕЛЯ;
                throw new Exception("Подключение к СЭД: " + ex.GetRootMessage());
            }

            // The protocol entry is written only after a successful login and version check.
            DatabaseLogic.AddProt("Успешное подключение к СЭД под пользователем " + Hatiko.CurrentProvider.ActiveUser.Login);
        }

        /// <summary>
        /// A null licence throws and points NextMode to the licence screen. Otherwise the licence
        /// is stored, glockL is cleared and expiry is checked. A licence that has not expired
        /// returns true.
        /// </summary>
        public static bool CheckLic(AppLicense appLicense)
        {
            if (appLicense == null)
            {
                NextMode = MainMenuItemKind.ЛИЦЕНЗИЯ______________;
                throw new Exception("Произошла ошибка при чтении лицензии. Проверьте корректность лицензионного ключа");
            }

            LicManager.AL = appLicense;

            DatabaseLogic.glockL = false;

            // For an expired licence, declining the prompt sets NeedShutdown and still returns
            // true. Agreeing sets glockL and throws a GhostException, which CheckSettings only
            // logs.
            if (appLicense.Pelf.Expired < DateTime.Now)
            {
                NextMode = MainMenuItemKind.ЛИЦЕНЗИЯ______________;
                //      если лицензия просрочена выведем соответствующее сообщение
                if (!EdMessa.IsAgree("Срок действия лицензии истек. Ввести новую лицензию? \"Да\" — ввод лицензии, \"Нет\" — выход из программы.", "Запрос", System.Windows.Forms.MessageBoxIcon.Question))
                    NeedShutdown = true;
                else
                {
                    DatabaseLogic.glockL = true;
                    throw new GhostException("Срок действия лицензии истек - пользователь выбрал ввод лицензии");
                }
            }

            return true;

        }





    }
}
