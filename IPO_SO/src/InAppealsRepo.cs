using EdExtensions;
using EdModels;
using EdWpfPack;
using IPO_SO_Loggers;
using IPO_SO_Persistent;
using IPO_SO_Shared;
using VeldeLin;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace IPO_SO
{
    sealed partial class InAppealsRepo
    {
        /// <summary>Последние ИД запросов при последнем обновлении из БД</summary>
        public static int[] LAST_IDS_BY_REFRESH { get; set; } = new int[] { };

        public static bool ReadyToMonitor { get; set; }

        /// <summary>Регистрация входящего обращения: обновление записи в БД</summary>
        /// <param name="id">ИД записи базы (PK)</param>
        /// <param name="rcIsn">isn РК</param>
        /// <param name="rcRegNum">№ РК</param>
        /// <param name="rcRegDat">Дата РК</param>
        /// <returns>Task</returns>
        public async static Task UpdateInAppealAfterRegAsync(int id, int rcIsn, string rcRegNum, DateTime rcRegDat)
        {
            // Logged before the update, so an entry appears even if the record is not found or the
            // save fails.
            Trace__Logger.Instance.Write($"Регистрация: РК (isn:{rcIsn}), обновление записи ИПО_СО (id:{id}) isn:{rcIsn} №{rcRegNum} от {rcRegDat}...", "UpdateInAppealAfterRegAsync");

            using (IpoContext db = DCC.Get())
            {
                // Throws a NullReferenceException on the next line when the ID does not exist; the
                // status is set before any field changes are saved.
                DB_InAppeal appFromDb = await db.Table_In_Appeals.FirstOrDefaultAsync(c => c.Id == id);
                // The status is written through another repository before the record is saved
                // here, so a failed save can leave the status updated while the registration
                // fields are not. A request or an answer carries the number of its appeal, whose
                // status stays as it is.
                if (appFromDb.EntityKind == InEntityKind.Обращение)
                    AppealsStatusesRepo.SetStatuses(appFromDb.IdentificationNumber, null, SoStatusInIpo.ZAREGISTR_V_SED_RK);
                appFromDb.SED_ISN = rcIsn;
                appFromDb.SED_REG_NUMBER = rcRegNum;
                appFromDb.SED_REG_DATE = rcRegDat;

                await db.SaveChangesCustomAsync(Trace__Logger.Instance);
            }
        }

        public async static Task MarkAsRegistered(int id)
        {
            // With this setting on, appeals are never marked registered, so they remain in the
            // lists that look for unregistered ones.
            if (AppVariables.KeepUnRegistered) return;

            using (IpoContext db = DCC.Get())
            {
                var item = await db.Table_In_Appeals.FirstOrDefaultAsync(x => x.Id == id);
                // A missing ID is ignored without an error.
                if (item != null)
                {
                    item.IsRegistered = true;
                    // The user is loaded through this same context so the saved reference points
                    // to a tracked row; null if the current user has no row in the users table.
                    item.RegisteredBy = db.DB_IpoUsers.FirstOrDefault(x => x.Id == DatabaseLogic.CurrentUser.Id);
                    await db.SaveChangesCustomAsync(Trace__Logger.Instance);
                }
            }
        }

        /// <summary>
        /// Marks the appeal as left without registration, with the time and user; a missing ID is
        /// ignored and nothing is logged.
        /// </summary>
        public async static Task LeaveNonRegAsync(int id)
        {
            using (IpoContext db = DCC.Get())
            {
                var item = await db.Table_In_Appeals.FirstOrDefaultAsync(x => x.Id == id);
                if (item != null)
                {
                    item.NonReg = true;
                    item.WITHOUT_REG_DATE = DateTime.Now;
                    // The user ID comes from AppVariables here, while the log message below uses
                    // DatabaseLogic.CurrentUser.
                    item.WITHOUT_REG_USER = AppVariables.CurrentUserId;
                    await db.SaveChangesCustomAsync(Trace__Logger.Instance);

                    string logMessage = $"Пользователь {DatabaseLogic.CurrentUser?.Login} оставил без регистрации в СЭД обр: {item.IdentificationNumber}";
                    
                    Trace__Logger.Instance.Write(logMessage, "LeaveNonRegAsync");
                    // Runs after SaveChangesCustomAsync and is given the same context, so whether
                    // the log entry is saved depends on that method.
                    DB_UserLog_Repo_Wrapper.Add(db, logMessage, UserLogKind.InAppealLeavedNonReg);
                }
            }
        }
    }
}
