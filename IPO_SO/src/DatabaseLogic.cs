using System;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;
using IPO_SO_Persistent;
using IPO_SO_Shared;

namespace IPO_SO
{
    /// <summary>
    /// Подключение к БД ИПО: текущий пользователь, его права, версия БД, протокол
    /// </summary>
    internal static class DatabaseLogic
    {
        /// <summary>Блокировка работы с документами: glockD - данные, glockL - лицензия/настройки</summary>
        public static bool glockD;
        public static bool glockL;
        /// <summary>Работа с обращениями закрыта: блокировка, нет лицензии или её срок истёк</summary>
        public static bool ExchangeLocked => glockD || glockL || LicManager.AL == null || LicManager.AL.Pelf.Expired < DateTime.Now;

        public static bool IpoConnected { get; private set; }
        /// <summary>Имя входа SQL Server, под которым выполнено подключение</summary>
        public static string SrvLogin { get; private set; }
        /// <summary>null для владельца БД (у него нет записи в пользователях ИПО)</summary>
        public static IpoUserModel CurrentUser { get; private set; }
        public static int CurrentUserId => AppVariables.CurrentUserId;
        public static bool CurrentUserIsDbOwner { get; private set; }
        public static VersionCompareResult AppVersionIs { get; private set; }

        /// <summary>
        /// Connects with the login as given; the user is the IPO user with that login (deleted ones too, FooChecher
        /// reports them); a login without such a user is accepted only as a member of db_owner.
        /// </summary>
        public static async Task<bool> ReconnectIpoAsync(bool reconnect, string server, string database, string login, string password, bool silent)
        {
            IpoConnected = false;
            var cs = $"Data Source={server};Initial Catalog={database};User ID={login};Password={password};";
            if (!IsCorrectConnection(cs, out var error)) throw new Exception(error);
            using (var db = DCC.Get(cs))
            {
                var user = await db.DB_IpoUsers.Include(x => x.OwnerOrg).FirstOrDefaultAsync(x => x.ServerLogin == login || x.Login == login);
                var isOwner = user == null && (await db.Database.SqlQuery<int?>("select IS_MEMBER('db_owner')").FirstOrDefaultAsync()) == 1;
                if (user == null && !isOwner) return false;
                CurrentUser = user == null ? null : new IpoUserModel(user);
                CurrentUserIsDbOwner = isOwner;
                AppVariables.CurrentUserId = user?.Id ?? 0;
            }
            SrvLogin = login;
            IpoConnected = true;
            return true;
        }

        public static bool IsCorrectConnection(string connStr, out string errorMessage)
        {
            errorMessage = null;
            try
            {
                using (var cn = new SqlConnection(connStr)) cn.Open();
                return true;
            }
            catch (Exception ex)
            {
                errorMessage = ex.Message;
                return false;
            }
        }

        public static bool IsDataBaseExists(string connStr, bool throwOnError)
        {
            try
            {
                using (var ctx = new DbContext(connStr)) return ctx.Database.Exists();
            }
            catch
            {
                if (throwOnError) throw;
                return false;
            }
        }

        /// <summary>Вход "[БД]_user", который создаёт DatabaseCreationWindow</summary>
        public static string GetSystemLogin(string database) => database + "_user";

        public static string GetCurrentConnectionAsAdmin()
        {
            var c = AppSettingsHelper.Main.Connections;
            return $"Data Source={c.IpoServer};Initial Catalog={c.IpoDatabase};User ID={GetSystemLogin(c.IpoDatabase)};Password=SYSTEM_PASSWORD_PLACEHOLDER;";
        }

        /// <summary>
        /// Reads the version the database was made with (APP_SYSTEM_ITEMS) into AppVariables.DatVersion and compares
        /// the client's version with it.
        /// </summary>
        public static void CheckDbVersionToAppVersion()
        {
            using (var db = DCC.Get())
            {
                var sys = db.Table_AppSystemItems.FirstOrDefault();
                AppVariables.DatVersion = sys == null ? AppVariables.SysVersion : sys.MajorVer + "." + sys.MinorVer;
            }
            AppVersionIs = VersionComparer.TargetVersionIs(new VersionModel(AppVariables.SysVersion), new VersionModel(AppVariables.DatVersion));
        }

        /// <summary>Запись в протокол работы пользователей (USER_LOGS)</summary>
        public static void AddProt(string message)
        {
            if (IpoConnected) DB_UserLog_Repo_Wrapper.Add(message, UserLogKind.общий);
        }

        internal static string CurrentLogin => CurrentUser?.Login ?? SrvLogin;
    }
}
