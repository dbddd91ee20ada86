/*
 * Reports whether a server login or a database user with a given name exists. It runs a COUNT
 * query through an Entity Framework DbContext opened on a connection string.
 */
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using IPO_SO_Shared;

namespace IPO_SO
{
    internal static class SqlUtils
    {
        /// <summary>
        /// Fills in the server from the app settings and the system login from DatabaseLogic for
        /// the configured IPO database.
        /// </summary>
        public static bool IsServerLoginExists(string name)
        {
            return IsServerLoginExists(
                AppSettingsHelper.Main.Connections.IpoServer,
                name,
                DatabaseLogic.GetSystemLogin(AppSettingsHelper.Main.Connections.IpoDatabase),
                "SYSTEM_PASSWORD_PLACEHOLDER");
        }
        public static bool IsServerLoginExists(string server, string name, string sysLogin, string sysPassword)
        {
            // Logins are looked up in the master database, whatever database the application uses.
            var connStr = "data source =" + server + ";Initial Catalog=master;User id=" + sysLogin + ";Password=" + sysPassword;
            using (var ctx = new DbContext(connStr))
            {
                // A null name is searched as an empty string. FirstOrDefault gives 0 if no row
                // comes back, so the method returns false in that case.
                var cnt = ctx.Database.SqlQuery<int>("Select count (0) from master.dbo.syslogins where name = @name ", new SqlParameter("@name", name ?? string.Empty)).FirstOrDefault();
                return cnt > 0;
            }
        }
        public static bool IsDBUserExists(string name)
        {
            // Database users are looked up in the current IPO database, opened with the admin
            // connection.
            var conn = DatabaseLogic.GetCurrentConnectionAsAdmin();
            using (var ctx = new DbContext(conn))
            {
                var cnt = ctx.Database.SqlQuery<int>("select count(0) from sys.database_principals where name = @name ", new SqlParameter("@name", name ?? string.Empty)).FirstOrDefault();
                return cnt > 0;
            }
        }


    }
}
