using EdExtensions;
using EdModels;
using EdUpdater;
using EdWpfPack;
using IPO_SO.SrvRefs;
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
    sealed class InAppealsRepo
    {
        /// <summary>Последние ИД запросов при последнем обновлении из БД</summary>
        public static int[] LAST_IDS_BY_REFRESH { get; set; } = new int[] { };

        public static bool ReadyToMonitor { get; set; }

        /// <summary>Получает COUNT "(5)" Новых обращений </summary>
        public static async Task<int[]> GetFor_00_NewAppealsCountAsync()
        {
            // Holds a reference to the shared collection rather than a copy, so the Clear call
            // below empties the shared data as well.
            var APPEALS_AWAITING_CREATION_CONTEXT = APPEALS_AWAITING_CREATION_CONTEXT__DATA.CONTEXT;

            using (IpoContext db = DCC.Get())
            {

                //получим для основного экрана ИД тех, что прождали 5 секунд для любого приложения
                var nowISCurrent5Sec_Ids = db.Table_In_Appeals
                    .AsNoTracking()
                        .Where(x => DbFunctions.DiffSeconds(x.CREATE_DATE, DateTime.Now) >= 5 && x.SENT_BY_USER == false
                        && x.CREATE_WHO != DatabaseLogic.CurrentUser.Id)//не указано Я подал (мои собственные там, где я направлял другому)
                        .Select(x => x.Id)
                        .ToArray();

                // Same filter as the query above without the age limit; the two sets differ only
                // by rows younger than 5 seconds.
                var nowISAll_Ids = db.Table_In_Appeals
                    .AsNoTracking()
                        .Where(x => x.SENT_BY_USER == false
                        && x.CREATE_WHO != DatabaseLogic.CurrentUser.Id)//не указано Я подал (мои собственные там, где я направлял другому)
                        .Select(x => x.Id)
                    .ToArray();


                // member of
                var nowISCurrent5Sec_IdsToInt = nowISCurrent5Sec_Ids.Select(x => x).ToArray();
                var nowISAll_IdsToInt = nowISAll_Ids.Select(x => x).ToArray();

                // Lazy projections: these are enumerated again for every ID tested below, so they
                // see the collections as they are at that moment, before the Clear.
                var APPEALS_AWAITING_CREATION_CONTEXT_IDsToInt = APPEALS_AWAITING_CREATION_CONTEXT.Select(p => p);
                var K_LAST_IDS_BY_REFRESH_IDsToInt = InAppealsRepo.LAST_IDS_BY_REFRESH.Select(p => p);

                // для нотификации о новом входящем обращении "высокий иерархический уровень"
                var news = nowISCurrent5Sec_IdsToInt.Where(p => p.MemberOf(K_LAST_IDS_BY_REFRESH_IDsToInt)).Count();

                // для табуляции "Новые" и нотификации "о новом входящем обращении "низкий иерархический уровень"
                var all = nowISAll_IdsToInt.Where(p => (!(p.MemberOf(K_LAST_IDS_BY_REFRESH_IDsToInt)) && (!(p.MemberOf(APPEALS_AWAITING_CREATION_CONTEXT_IDsToInt))))).Count();

                // The awaiting-creation context is emptied after each count, so its IDs are
                // excluded from the "all" figure only once; calling this twice in a row gives
                // different results.
                APPEALS_AWAITING_CREATION_CONTEXT.Clear();

                // Order matters to callers: index 0 is the notification count, index 1 is the tab
                // count.
                return new int[] { news, all };
            }
        }

        /// <summary>Получает ToArray IPO_SO.InAppealVM для "Новые"</summary>
        /// <returns>IPO_SO.InAppealVM[]</returns>
        public static async Task<InAppealVM[]> GetFor_00_NewAppealsAsync()
        {
            // Null when no user is signed in; both null and false mean the category filter below
            // applies.
            var isKrome = DatabaseLogic.CurrentUser?.GetActionIsAllowed("kromeCiIPO");

            using (IpoContext db = DCC.Get())
            {
                var nowISAll_Ids = db.Table_In_Appeals
                    .AsNoTracking()
                        .Where(x => x.SENT_BY_USER == false
                        && x.CREATE_WHO != DatabaseLogic.CurrentUser.Id)//не указано Я подал (мои собственные там, где я направлял другому)
                        .OrderByDescending(x => x.Id)
                        .Select(x => x.Id)
                        .ToArray();

                List<InAppealVM> all_appeals = new List<InAppealVM>();

                foreach (var id in nowISAll_Ids)
                {
                    // One extra round trip per appeal, loading each record in full; the cost grows
                    // with the number of new appeals.
                    var dbi = await DB_InAppealRepo_Wrapper.GetByIdAsync(id);

                    var ui = InAppealVM.FromLocalRepo(dbi);

                    // Without the "kromeCiIPO" permission the user is shown only the four sender
                    // categories listed below; every other category is skipped.
                    if (!isKrome.HasValue || !isKrome.Value)
                    {
                        if (!(ui.SenderTypeId == AppealSenderCategoryKind.Predpr
                            || ui.SenderTypeId == AppealSenderCategoryKind.UL
                            || ui.SenderTypeId == AppealSenderCategoryKind.IP
                            || ui.SenderTypeId == AppealSenderCategoryKind.GSU)
                            )
                        {
                            continue;//не давай
                        }
                    }

                    all_appeals.Add(ui);
                }

                // Keeps the descending ID order of the query, less the skipped appeals.
                return all_appeals.ToArray();
            }
        }

        /// <summary>Получает ToArray IPO_SO.InAppealVM для "Ожидает регистрации"/контекст 06</summary>
        /// <returns>IPO_SO.InAppealVM[]</returns>
        public static async Task<InAppealVM[]> GetFor_06_NonRegAppealsAsync()
        {
            using (IpoContext db = DCC.Get())
            {
                // Lists appeals marked as left unregistered, other than those this user created,
                // newest first; no paging, so every such row is returned.
                return await db.Table_In_Appeals.AsNoTracking()
                    .Where(p => p.CREATE_WHO != DatabaseLogic.CurrentUser.Id &&//не указано Я подал (мои собственные там, где я направлял другому)
                    p.NonReg == true
                    ).OrderByDescending(p => p.Id).Select(p => new InAppealVM()
                    {
                        Id = p.Id,
                        IdentificationNumber = p.IdentificationNumber,
                       AppealDate = p.APPEAL_DATE,
                       Sender_orderNumber = p.Sender_orderNumber,
                       Sender_orderYear = p.Sender_orderYear,
                       Sender_number = p.Sender_number,
                       Sender_registrationDate = p.Sender_registrationDate,
                       Sender_individualStatus = p.Sender_individualStatus,
                       Sender_inRegistry = p.Sender_inRegistry,
                       Sender_legalName = p.Sender_legalName,
                       Sender_surname = p.Sender_surname,
                       Sender_name = p.Sender_name,
                       Sender_patronymic = p.Sender_patronymic,
                       Sender_ipn = p.Sender_ipn,
                       Sender_inn = p.Sender_inn,
                       Applicant_surname = p.Applicant_surname,
                       Applicant_name = p.Applicant_name,
                       Applicant_patronymic = p.Applicant_patronymic,
                       Applicant_ipn = p.Applicant_ipn,
                       Applicant_inn = p.Applicant_inn,
                       SED_ISN = p.SED_ISN,
                       SED_REG_NUMBER = p.SED_REG_NUMBER,
                       SED_REG_DATE = p.SED_REG_DATE,
                       CREATE_WHO = p.CREATE_WHO,
                       CREATE_DATE = p.CREATE_DATE,
                       SenderTypeId = p.SenderTypeId,
                       SenderTitle = p.SenderTitle,
                       LetterTypeId = p.LetterTypeId,
                       RegisteredBy = p.RegisteredBy,

                       PIPO_APPEAL_ISN = p.PIPO_APPEAL_ISN,
                       PRED_GUID = p.PRED_GUID,
                       PIPO_GUID = p.PIPO_GUID,
                       InOrganKindId = p.InOrganKindId,
                       Sent2Sed = p.Sent2Sed,
                       Visibility = p.Visibility
                    }
                    ).ToArrayAsync();
            }
        }

        /// <summary>
        /// Returns null when no row has this ID; the cover letter and files are filled only when
        /// the appeal exists.
        /// </summary>
        public static async Task<InAppealVM> GetByIdAsync(int id)
        {
            using (IpoContext db = DCC.Get())
            {
                // This read is tracked, unlike the queries below; the projection into a view model
                // means no entity is attached.
                var d = await db.Table_In_Appeals
                        .Where(x => x.Id == id
                        ).Select(p => new InAppealVM()
                        {
                            Id = p.Id,
                            IdentificationNumber = p.IdentificationNumber,
                            AppealDate = p.APPEAL_DATE,
                            Sender_orderNumber = p.Sender_orderNumber,
                            Sender_orderYear = p.Sender_orderYear,
                            Sender_number = p.Sender_number,
                            Sender_registrationDate = p.Sender_registrationDate,
                            Sender_individualStatus = p.Sender_individualStatus,
                            Sender_inRegistry = p.Sender_inRegistry,
                            Sender_legalName = p.Sender_legalName,
                            Sender_surname = p.Sender_surname,
                            Sender_name = p.Sender_name,
                            Sender_patronymic = p.Sender_patronymic,
                            Sender_ipn = p.Sender_ipn,
                            Sender_inn = p.Sender_inn,
                            Applicant_surname = p.Applicant_surname,
                            Applicant_name = p.Applicant_name,
                            Applicant_patronymic = p.Applicant_patronymic,
                            Applicant_ipn = p.Applicant_ipn,
                            Applicant_inn = p.Applicant_inn,
                            SED_ISN = p.SED_ISN,
                            SED_REG_NUMBER = p.SED_REG_NUMBER,
                            SED_REG_DATE = p.SED_REG_DATE,
                            CREATE_WHO = p.CREATE_WHO,
                            CREATE_DATE = p.CREATE_DATE,
                            SenderTypeId = p.SenderTypeId,
                            SenderTitle = p.SenderTitle,
                            LetterTypeId = p.LetterTypeId,
                            RegisteredBy = p.RegisteredBy,
                            PIPO_APPEAL_ISN = p.PIPO_APPEAL_ISN,
                            PRED_GUID = p.PRED_GUID,
                            PIPO_GUID = p.PIPO_GUID,
                            InOrganKindId = p.InOrganKindId,
                            Sent2Sed = p.Sent2Sed,
                            Visibility = p.Visibility
                        }).FirstOrDefaultAsync();

                if (d != null)
                {
                    //fill transmittalLetter
                    var trl = await db.Table_In_AppealTransmittalLetters.AsNoTracking()
                        .FirstOrDefaultAsync(x=> x.parId == d.Id);

                    if (trl != null)
                    {
                        var _trl = new InAppealTransmittalLetterVM() {
                        Id = trl.Id,
                        LetterDate = trl.LetterDate,
                        Type = trl.Type,
                        Number = trl.Number,
                        Content = trl.Content,
                        ContentCaption = trl.ContentCaption,
                        Sender_surname = trl.Sender_surname,
                        Sender_name = trl.Sender_name,
                        Sender_patronymic = trl.Sender_patronymic,
                        SignedBy = trl.SignedBy};

                        d.TransmittalLetter = _trl;
                    }
                    

                    //fill files
                    var fl = await db.Table_In_AppealFiles.AsNoTracking()
                        .Where(x => x.parId == d.Id).ToArrayAsync();

                    // When there are no files, Files keeps whatever InAppealVM sets by default
                    // rather than an empty array.
                    if (fl != null && fl.Length > 0)
                    {
                        // File contents are copied into memory together with the metadata, so a
                        // large attachment is loaded in full here.
                        d.Files = fl.Select(x => new InAppealFileVM()
                        {
                            Id = x.Id,
                            parId = x.parId,
                            dateLoaded = x.dateLoaded,
                            Ext = x.Ext,
                            FileName = x.FileName,
                            HashCode = x.HashCode,
                            FileLength = x.FileLength,
                            FileContent = x.FileContent,
                            Type = x.Type
                        }).ToArray();
                    }
                }

                return d;
            }
        }

        /// <summary>Получает массив отзываемых обращений из истории обращений для <i>this</i> отправителя</summary>
        /// <param name="excludId">ИД текущего обращения, его нельзя отзывать</param>
        /// <param name="sender">Отправитель</param>
        /// <returns>Массив отзываемых обращений из истории обращений для <i>this</i> отправителя</returns>
        public static async Task<RevokeInAppeal[]> GetForRevokeAsync(int excludId, string sender)
        {
            using (IpoContext db = DCC.Get())
            {
                // Only appeals already given a registration number qualify, and the current appeal
                // is excluded; a null sender gives an empty result, not all appeals whose INN is
                // null.
                return await db.Table_In_Appeals
                     .AsNoTracking()
                     .Where(p => p.Id != excludId && p.SED_REG_NUMBER != null && sender != null && p.Sender_inn == sender)
                     .OrderByDescending(p => p.Id).Select(p => new RevokeInAppeal()
                     {
                         Id = p.Id,
                         IdentificationNumber = p.IdentificationNumber,
                         AppealDate = p.APPEAL_DATE,
                         Sender_legalName = p.Sender_legalName,
                         Sender_surname = p.Sender_surname,
                         Sender_name = p.Sender_name,
                         Sender_patronymic = p.Sender_patronymic,
                         Sender_registrationDate = p.Sender_registrationDate,
                         SED_REG_NUMBER = p.SED_REG_NUMBER,
                         SED_REG_DATE = p.SED_REG_DATE,
                         SenderTitle = p.SenderTitle
                     })
                     .ToArrayAsync();
            }
        }

        public static async Task<InAppealVM[]> GetFor_01_RegisteredAppealsAsync()
        {
            using (IpoContext db = DCC.Get())
            {
                // Lists appeals this user registered, newest first; rows with no RegisteredBy drop
                // out because the comparison through the navigation is false for them.
                return await db.Table_In_Appeals.AsNoTracking()
                    .Where(p => p.RegisteredBy.Id == DatabaseLogic.CurrentUser.Id)
                    .OrderByDescending(p => p.Id).Select(p => new InAppealVM()
                    {
                        Id = p.Id,
                        IdentificationNumber = p.IdentificationNumber,
                        AppealDate = p.APPEAL_DATE,
                        Sender_orderNumber = p.Sender_orderNumber,
                        Sender_orderYear = p.Sender_orderYear,
                        Sender_number = p.Sender_number,
                        Sender_registrationDate = p.Sender_registrationDate,
                        Sender_individualStatus = p.Sender_individualStatus,
                        Sender_inRegistry = p.Sender_inRegistry,
                        Sender_legalName = p.Sender_legalName,
                        Sender_surname = p.Sender_surname,
                        Sender_name = p.Sender_name,
                        Sender_patronymic = p.Sender_patronymic,
                        Sender_ipn = p.Sender_ipn,
                        Sender_inn = p.Sender_inn,
                        Applicant_surname = p.Applicant_surname,
                        Applicant_name = p.Applicant_name,
                        Applicant_patronymic = p.Applicant_patronymic,
                        Applicant_ipn = p.Applicant_ipn,
                        Applicant_inn = p.Applicant_inn,
                        SED_ISN = p.SED_ISN,
                        SED_REG_NUMBER = p.SED_REG_NUMBER,
                        SED_REG_DATE = p.SED_REG_DATE,
                        CREATE_WHO = p.CREATE_WHO,
                        CREATE_DATE = p.CREATE_DATE,
                        SenderTypeId = p.SenderTypeId,
                        SenderTitle = p.SenderTitle,
                        LetterTypeId = p.LetterTypeId,
                        RegisteredBy = p.RegisteredBy,
                        PIPO_APPEAL_ISN = p.PIPO_APPEAL_ISN,
                        PRED_GUID = p.PRED_GUID,
                        PIPO_GUID = p.PIPO_GUID,
                        InOrganKindId = p.InOrganKindId,
                        Sent2Sed = p.Sent2Sed,
                        Visibility = p.Visibility
                    }
                    ).ToArrayAsync();
            }
        }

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
            IPO_SO_Loggers.LoggerBase<Trace__Logger>.Instance.Write($"Регистрация: РК (isn:{rcIsn}), обновление записи ИПО_СО (id:{id}) isn:{rcIsn} №{rcRegNum} от {rcRegDat}...", "UpdateInAppealAfterRegAsync");

            using (IpoContext db = DCC.Get())
            {
                // Throws a NullReferenceException on the next line when the ID does not exist; the
                // status is set before any field changes are saved.
                DB_InAppeal appFromDb = await db.Table_In_Appeals.FirstOrDefaultAsync(c => c.Id == id);
                // The status is written through another repository before the record is saved
                // here, so a failed save can leave the status updated while the registration
                // fields are not.
                AppealsStatusesRepo.SetStatutes(appFromDb.IdentificationNumber, statusCode: null, statusInIpo: SoStatusInIpo.ZAREGISTR_V_SED_RK);
                appFromDb.SED_ISN = rcIsn;
                appFromDb.SED_REG_NUMBER = rcRegNum;
                appFromDb.SED_REG_DATE = rcRegDat;

                await db.SaveChangesCustomAsync(IPO_SO_Loggers.LoggerBase<Trace__Logger>.Instance);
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
                    await db.SaveChangesCustomAsync(IPO_SO_Loggers.LoggerBase<Trace__Logger>.Instance);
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
                    await db.SaveChangesCustomAsync(IPO_SO_Loggers.LoggerBase<Trace__Logger>.Instance);

                    string logMessage = $"Пользователь {DatabaseLogic.CurrentUser?.Login} оставил без регистрации в СЭД обр: {item.IdentificationNumber}";
                    
                    IPO_SO_Loggers.LoggerBase<Trace__Logger>.Instance.Write(logMessage, "LeaveNonRegAsync");
                    // Runs after SaveChangesCustomAsync and is given the same context, so whether
                    // the log entry is saved depends on that method.
                    DB_UserLog_Repo_Wrapper.Add(db, logMessage, UserLogKind.InAppealLeavedNonReg);
                }
            }
        }
    }
}
