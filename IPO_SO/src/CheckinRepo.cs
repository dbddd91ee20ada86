/*
 * Manages lock records that mark an appeal or RC as busy with an operation. Add stores a lock for
 * the current user and returns its service Guid, which the caller later passes to
 * DeleteByServiceUid to release it. GetLockerInfo builds a message naming who holds a lock.
 * DeleteInactive drops locks of users UsersActivitiesRepo reports offline, and
 * ClearCurrentCheckinsAsync drops every lock of the current user.
 */
using System;
using System.Windows;
using EdWpfPack;
using IPO_SO_Persistent;
using IPO_SO_Shared;
using IPO_SO_Loggers;
using System.Collections.Generic;
using System.Linq;
using EdExtensions;

namespace IPO_SO
{
    /// <summary>
    /// БЛОКИРОВКА ОТПРАВЛЯЕМОГО НА РЕГИСТРАЦИЮ ОБРАЩЕНИЯ ИЛИ РК.
    /// </summary>
    static class CheckinRepo
    {
        /// <summary>
        /// The time stamp is local time and the owner is AppVariables.CurrentUserId; ServiceUid is
        /// read after SaveChanges and is not assigned here, so it is whatever the saved entity
        /// holds.
        /// </summary>
        public static Guid Add(CheckinTypeKind kind, ObjKind objKind, int objectId)
        {
            using (IpoContext db = DCC.Get())
            {
                var dbInsItem = db.CreateInContext<DB_Checkins>();
                dbInsItem.Kind = kind;
                dbInsItem.AppealKind = objKind;
                dbInsItem.ObjectId = objectId;
                dbInsItem.TimeStamp = DateTime.Now;
                dbInsItem.UserId = AppVariables.CurrentUserId;
                db.SaveChanges();
                Trace__Logger.Instance.Write(string.Format("Добавлен чек на {0} (uid:{1})", kind, dbInsItem.ServiceUid));
                return dbInsItem.ServiceUid;
            }
        }

        /// <summary>
        /// Throws when no lock matches kind, object kind and object id; when one matches, the user
        /// name may still be null if no user row has its UserId.
        /// </summary>
        public static string GetLockerInfo(CheckinTypeKind kind, ObjKind objKind, int objectId)
        {
            using (var db = DCC.Get())
            {
                db.DisableProxiesAndLazyLoading();
                var userBlocked = db.Table_Checkins.FirstOrDefault(x => x.Kind == kind && x.AppealKind == objKind && x.ObjectId == objectId);
                if (userBlocked != null)
                {
                    // A missing user gives null, which string.Format renders as an empty name in
                    // the quotes.
                    var uName = db.DB_IpoUsers.FirstOrDefault(x => x.Id == userBlocked.UserId)?.FIO;
                    switch (kind)
                    {
                        case CheckinTypeKind.Control:
                        case CheckinTypeKind.Edit:
                        case CheckinTypeKind.Register:
                            // Control, Edit and Register messages mention the appeal, the RC kinds
                            // do not, and any other kind gets a not-handled text instead of an
                            // exception.
                            return string.Format("Пользователь '{0}' выполняет с обращением операцию '{1}' с {2}.", uName, userBlocked.Kind.GetDescription(), userBlocked.TimeStamp);
                        case CheckinTypeKind.CreateRC:
                        case CheckinTypeKind.EditRC:
                            return string.Format("Пользователь '{0}' выполняет операцию '{1}' с {2}.", uName, userBlocked.Kind.GetDescription(), userBlocked.TimeStamp);
                        default:
                            return "'" + userBlocked.Kind.GetDescription() + "' не обработан.";
                    }
                }
                else throw new Exception("Запись о блокировке не найдена.");
            }
        }

        public static void DeleteByServiceUid(Guid serviceUid)
        {
            using (IpoContext db = DCC.Get())
            {
                // Raw SQL deletes without loading the entity first; a Guid that matches no row
                // deletes nothing and raises no error.
                var sql = "delete from checkins where serviceUid=@p0";
                db.Database.ExecuteSqlCommand(sql, serviceUid);
                Trace__Logger.Instance.Write(string.Format("Удалён чек по uid = {0}", serviceUid));
            }
        }
        
        public static void DeleteInactive()
        {
            using (IpoContext db = DCC.Get())
            {
                // Every lock is loaded and its owner checked; the out user name is not used here.
                var checkins = db.Table_Checkins.ToArray();
                if (checkins.Length == 0) return;
                int deleted = 0;
                for (int i = 0; i < checkins.Length; i++)
                {
                    var checkin = checkins[i];
                    string lastActivityUserName;
                    if (!UsersActivitiesRepo.IsUserOnline(null, checkin.UserId, out lastActivityUserName))
                    {
                        db.Table_Checkins.Remove(checkin);
                        deleted++;
                    }
                }
                // All removals are committed together, and SaveChanges is skipped when nothing was
                // removed.
                if (deleted > 0) db.SaveChanges();
            }
        }
        public static async System.Threading.Tasks.Task ClearCurrentCheckinsAsync()
        {
            // Returns without doing anything when DCC.IsReady is false.
            if (DCC.IsReady())
            {
                using (IpoContext db = DCC.Get())
                {
                    var sql = "delete from checkins where userid=@p0";
                    await db.Database.ExecuteSqlCommandAsync(sql, IPO_SO_Shared.AppVariables.CurrentUserId);
                }
            }
        }
    }
}
