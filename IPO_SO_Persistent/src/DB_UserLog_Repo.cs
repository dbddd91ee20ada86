/*
 * Writes one user-log row stamped with local time, this machine's name and the current user's
 * organisation name.
 */
using System;
using System.Data.Entity;

namespace IPO_SO_Persistent
{
    public sealed class DB_UserLog_Repo
    {
        /// <summary>
        /// Convenience overload that opens and disposes its own context around the write.
        /// </summary>
        public static void AddRecord(string login,string msg, UserLogKind kind)
        {
            using (var db = DCC_UNSAFE.Get()) 
            {
                AddRecord(db, login, msg, kind);
                db.SaveChanges();
            }
        }
        /// <summary>
        /// Saves the passed context at once, so any other pending changes the caller made in that
        /// context are committed along with the log row.
        /// </summary>
        public static void AddRecord(IpoContext db,string login, string msg, UserLogKind kind)
        {
            var rec = db.CreateInContext<DB_UserLog>();
            rec.DateAndTime = DateTime.Now;           
            rec.Login = login;
            rec.Host = Environment.MachineName;
            rec.Message = msg;
            rec.OrgName = IPO_SO_Shared.AppVariables.CurrentUserOrgName;
            rec.Kind = kind;
            db.SaveChanges();
        }
    }
}
