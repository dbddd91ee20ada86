/*
 * Decides whether a user is online from the newest LastActivity timestamp in the users' activity
 * table. A user counts as online when that timestamp is less than UserInactiveTimeInSeconds before
 * the local clock. Some overloads query a context the caller passes in, which the caller still
 * owns; the other opens and disposes its own context through DCC.Get. ClearActivity deletes a
 * user's activity rows and reports failures in the log and a dialog instead of throwing.
 */
using IPO_SO_Persistent;
using System;
using System.Linq;
using System.Windows.Controls;
using System.Data.SqlClient;
using System.Net.NetworkInformation;
using IPO_SO_Loggers;
using EdExtensions;
using IPO_SO_Shared;

namespace IPO_SO
{
    internal static class UserActivitySpy
    {
        public const int UserInactiveTimeInSeconds = 15;

        public static bool IsUserOnline(IpoContext db, int userId)
        {
            if (db == null) throw new ArgumentNullException("db", "Параметр не должен быть null");
            bool result = false;

            // Only the newest row counts. A user with no rows is reported offline.
            var activity = db.Table_IPO_Users_Activities.Where(x => x.UserId == userId).OrderByDescending(x => x.LastActivity).FirstOrDefault();
            if (activity != null)
                result = IsOnlineInternal(activity.LastActivity);


            return result;
        }

        public static bool IsUserOnlineOnAnotherHost(IpoContext db, int userId)
        {
            if (db == null) throw new ArgumentNullException("db", "Параметр не должен быть null");
            bool result = false;

            // The freshest matching row is checked.
            var activity = db.Table_IPO_Users_Activities.Where(x => x.UserId == userId && x.Host != Environment.MachineName).OrderByDescending(x => x.LastActivity).FirstOrDefault();
            if (activity != null)
                result = IsOnlineInternal(activity.LastActivity);

            return result;
        }



        public static bool IsUserOnline(int userId)
        {
            bool result = false;

            using (var db = DCC.Get())
            {
                var activity = db.Table_IPO_Users_Activities.Where(x => x.UserId == userId).OrderByDescending(x => x.LastActivity).FirstOrDefault();
                if (activity != null) result = IsOnlineInternal(activity.LastActivity);
            }

            return result;
        }


        private static bool IsOnlineInternal(DateTime lastActivityTs)
        {

            // Compared with DateTime.Now, so LastActivity must be in local time. For example, a
            // timestamp 12 seconds old gives 12 < 15, which is online, while one 15 seconds old is
            // offline. A timestamp in the future gives a negative difference and counts as online.
            var diff = DateTime.Now - lastActivityTs;
            var result = diff.TotalSeconds < UserInactiveTimeInSeconds;
            return result;
        }


        public static void ClearActivity(int userId)
        {
            try
            {
                // Without an active connection string nothing is deleted and no error is shown.
                if (string.IsNullOrEmpty(AppVariables.ActiveIpoConnectionString)) return;

                using (var DB = DCC.Get())
                {
                    // Removes every row for the user, from any host. userId is an int, so only a
                    // number is formatted into the SQL.
                    var sql = string.Format("delete from ipo_users_activities where userid={0}", userId);
                    DB.Database.ExecuteSqlCommand(sql);
                }
            }
            catch (Exception ex)
            {
                Trace__Logger.Instance.Write(ex, nameof(ClearActivity));
                EdMessa.ShowError(ex, "Ошибка");
            }
        }


    }
}
