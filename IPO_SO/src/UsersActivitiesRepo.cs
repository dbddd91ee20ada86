/*
 * Tracks user presence in Table_IPO_Users_Activities, with one row per user, Windows login and
 * machine, each holding a LastActivity time. UpdateActivity creates or refreshes the row for the
 * current login and machine. IsUserOnline treats a user as online while their newest row is less
 * than 20 seconds old, and ClearActivity deletes all of a user's rows. Database errors are logged
 * through the trace logger instead of being thrown.
 */
using EdExtensions;
using IPO_SO_Persistent;
using IPO_SO_Shared;
using System;
using System.Linq;
using System.Runtime.Remoting.Lifetime;
using System.Runtime.Remoting.Messaging;

namespace IPO_SO
{
    internal static class UsersActivitiesRepo
    {
        //----------------------------------------------------------------------
        public static bool IsUserOnline(string conStr, int userId, out string host)
        {
            // The host stays null when the user has no row or the query fails.
            host = null;


            try
            {
                // An explicit connection string wins; null falls back to the active one.
                using (var cx = new IpoContext(conStr ?? AppVariables.ActiveIpoConnectionString))
                {
                    // With several rows for one user (hosts, Windows logins) the freshest one is
                    // checked, and its host is reported.
                    var cachedActivity = cx.Table_IPO_Users_Activities.Where(e => e.UserId == userId).OrderByDescending(e => e.LastActivity)
                        .Select(e => new { e.Host, e.LastActivity }).FirstOrDefault();
                    if (cachedActivity != null)
                    {
                        host = cachedActivity.Host;
                        var notExpired = IsLastActivityNotExpired(cachedActivity.LastActivity);
                        return notExpired;
                    }
                }
            }
            catch (Exception ex)
            {
                IPO_SO_Loggers.Trace__Logger.Instance.Write(ex.GetRootMessage(), "IsUserOnline");
            }
            // Reached when no row exists or after a logged error, so both cases read as offline.
            return false;
        }
        //----------------------------------------------------------------------
        public static void UpdateActivity(int userId)
        {
            if (string.IsNullOrEmpty(AppVariables.ActiveIpoConnectionString)) return;
            try
            {
                using (var cx = DCC.Get())
                {
                    // Matching on user, Windows login and machine, ignoring case, gives each
                    // combination its own row, so one user on two machines has two rows.
                    var tsRow = cx.Table_IPO_Users_Activities.FirstOrDefault(x =>
                        x.UserId == userId && x.WindowsLogin.Equals(Environment.UserName, StringComparison.OrdinalIgnoreCase) &&
                        x.Host.Equals(Environment.MachineName, StringComparison.OrdinalIgnoreCase));
                    if (tsRow == null)
                    {
                        //делаем вставку в таблицу запись с текущими данными
                        tsRow = new DB_IpoUserActivity();
                        tsRow.UserId = userId;
                        tsRow.WindowsLogin = Environment.UserName;
                        tsRow.Host = Environment.MachineName;
                        cx.Table_IPO_Users_Activities.Add(tsRow);
                    }
                        

                    //ставим таймер в текущее значение
                    tsRow.LastActivity = DateTime.Now;

                    // Saves either the new row or the refreshed timestamp. To stay online, this
                    // must be called again within 20 seconds.
                    cx.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                IPO_SO_Loggers.Trace__Logger.Instance.Write(ex.GetRootMessage(), "UpdateActivity");
            }
        }
        //----------------------------------------------------------------------
        public static void ClearActivity(int userId)
        {
            // User id 0 is treated as no user and nothing is deleted.
            if (userId == 0) return;
            if (string.IsNullOrEmpty(AppVariables.ActiveIpoConnectionString)) return;
            try
            {
                using (var cx = DCC.Get())
                {
                    var cmdText = "delete from ipo_users_activities where userId={0}";
                    // Removes the user's rows for every machine and login at once; {0} is sent as
                    // a parameter.
                    cx.Database.ExecuteSqlCommand(cmdText, userId);
                }
            }
            catch (Exception ex)
            {
                IPO_SO_Loggers.Trace__Logger.Instance.Write(ex.GetRootMessage(), "ClearActivity");
            }
        }
        //----------------------------------------------------------------------
        static bool IsLastActivityNotExpired(DateTime lastActivityTs)
        {
            // Local time is used both when writing and when comparing. A last activity at 12:00:05
            // is fresh at 12:00:24 (19 s) and expired at 12:00:25 (20 s).
            var delta = (DateTime.Now - lastActivityTs);
            var res = delta.TotalSeconds < 20;
            
            return res;

        }
        //----------------------------------------------------------------------
    }
}
