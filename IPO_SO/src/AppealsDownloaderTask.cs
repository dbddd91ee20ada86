/*
 * Background loop that, on each pass, checks readiness, license, locks, receive rights and stream
 * ownership. It then downloads new appeals from СО into a file and pages through requests and
 * answers to requests, converts each item into DB_InAppeal records, and stores it once per
 * organization. Initialize starts the loop once. DoWorkAsync waits the organization's period, or
 * 180 seconds, between passes and ends when the inherited cancellation source is cancelled.
 * StoreAsync checks for duplicates and writes each entity with its logged request/response pair
 * and status. FireAOR publishes the count of new items.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using EdCryptoW;
using IPO_SO_Loggers;
using IPO_SO_Persistent;
using IPO_SO_Shared;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using VeldeLin;

namespace IPO_SO
{
    /// <summary>
    /// Получение новых обращений, запросов и ответов на запросы из СО раз в GetAppealsPeriodSec секунд
    /// (настройки организации): только на рабочем месте, получающем поток организации, пользователем с
    /// правом получения. Каждое обращение сохраняется с файлами, подписями, сопроводительными письмами,
    /// заявителями, парой запрос/ответ и статусом; получение подтверждается СО.
    /// </summary>
    internal sealed class AppealsDownloaderTask : BaseCycleTask<AppealsDownloaderTask>
    {
        /// <summary>Идёт получение из СО</summary>
        public bool IsReceiving { get; private set; }

        /// <summary>Количество новых обращений для пункта меню "Для регистрации"</summary>
        public int APPEALS_TOTAL_COUNT { get; private set; }

        /// <summary>
        /// When the loop raises this event, it runs on a thread-pool thread, not on the UI thread.
        /// </summary>
        public event EventHandler OnAppealsReceived;

        /// <summary>Сообщает о новых обращениях (Appeals On Receive)</summary>
        public void FireAOR(int count)
        {
            // The count of the current pass replaces the previous value and is set before the
            // event, so handlers read the new value.
            APPEALS_TOTAL_COUNT = count;
            OnAppealsReceived?.Invoke(this, EventArgs.Empty);
        }

        public override void Initialize()
        {
            // IsInitialized keeps a second call from starting another loop. The loop task is not
            // awaited, and its failures are caught within each pass.
            if (IsInitialized) return;
            IsInitialized = true;
            Task.Run(() => DoWorkAsync());
        }

        async Task DoWorkAsync()
        {
            IsWorking = true;
            while (!CancellationTokenSource.IsCancellationRequested)
            {
                // The pause is 180 seconds when the checks fail, or when something throws before
                // the settings are read. Once the settings are read, their period applies, even if
                // a later step throws.
                var pauseSec = 180;
                try
                {
                    // без действующей лицензии (проверки при запуске, блокировки, срок) обращения не получаются
                    if (DCC.IsReady() && !AppVariables.Offline && !DatabaseLogic.CurrentUserIsDbOwner
                        && SettingsChecker.IsLicenceValid && SettingsChecker.IsUsersCountValid && !DatabaseLogic.ExchangeLocked
                        && UsersRepo.IsMyUserHasReceiveRight() && StreamOwnersRepo.TryMarkMeAsActual())
                    {
                        SemaforRepo.SwitchTo_OK();
                        var ss = await OrgSettingsInDB.GetMyOrgStoredSettingsAsync();
                        pauseSec = ss.GetAppealsPeriodSec;
                        IsReceiving = true;
                        // ri carries the path of the downloaded file along with the request JSON,
                        // URL, status code and request time, which are stored with each appeal.
                        var ri = await AppealsDownloader.GetAppealsToFileAsync(ss, ParamGenerator.GenerateForMainTask(ss.SO_KEY, null), false);
                        // Appeals and requests/answers are added together. Only a positive total
                        // raises the event, so a pass with nothing new leaves APPEALS_TOTAL_COUNT
                        // unchanged.
                        var cnt = await ParseResponseV3Async(ss, ri.RequestJson, ri) + await ReceiveZoAsync(ss);
                        if (cnt > 0) FireAOR(cnt);
                    }
                }
                catch (Exception ex)
                {
                    // A failure ends only the current pass; the loop waits and tries again.
                    ReceiveLogger.Instance.Write(ex, nameof(DoWorkAsync));
                }
                // Reset after every pass, whether it succeeded or failed.
                IsReceiving = false;
                try
                {
                    // Cancelling the token ends the wait early. The caught TaskCanceledException
                    // lets the while condition end the loop.
                    await Task.Delay(TimeSpan.FromSeconds(pauseSec), CancellationTokenSource.Token);
                }
                catch (TaskCanceledException) { }
            }
            IsWorking = false;
        }

        /// <summary>
        /// Разбирает полученный файл обращений (массив SO_Appeal) и сохраняет обращения, которых у
        /// организации ещё нет; возвращает количество сохранённых.
        /// </summary>
        public async Task<int> ParseResponseV3Async(MyOrgStoredSettings ss, string requestJson, ResponseInfo ri)
        {
            var cnt = 0;
            // The file must hold a JSON array of objects. Anything else throws out to the loop's
            // handler.
            foreach (JObject jo in JArray.Parse(File.ReadAllText(ri.FilePath)))
            {
                var ap = jo.ToObject<SO_Appeal>();
                // The number is read before the try so the log can name the appeal. A failure in
                // these two lines is not caught here and ends the processing of the whole file.
                var idn = ap.AppealDetails.IdentificationNumber;
                try
                {
                    var e = ToInAppeal(ap, out var letters);
                    // The compact JSON of this single appeal is stored as its response text.
                    if (await StoreAsync(ss, e, letters, ap.ControlReOrgs, ap.AppealDetails.AppealStatusCode, requestJson, jo.ToString(Formatting.None), ri.URL, ri.StatusCode, ri.RequestTimeStamp)) cnt++;
                    // Confirmation is sent even when StoreAsync returned false for an appeal
                    // already stored. If conversion or saving throws, the appeal is not confirmed,
                    // only logged, and the loop moves on.
                    await SoCore.ConfirmUnloadAppealsAsync(ReceiveLogger.Instance, ss, idn);
                }
                catch (Exception ex)
                {
                    ReceiveLogger.Instance.Write("Обращение " + idn + " не сохранено", ex, nameof(ParseResponseV3Async));
                }
            }
            return cnt;
        }

        /// <summary>
        /// Запросы (isFromOrg = false) и ответы на запросы, адресованные организации за последний месяц.
        /// </summary>
        async Task<int> ReceiveZoAsync(MyOrgStoredSettings ss)
        {
            var cnt = 0;
            // Requests are fetched first, then answers. Each is paged 100 items at a time, and
            // pageCount is updated from every response.
            foreach (var isAnswer in new[] { false, true })
                for (int page = 1, pageCount = 1; page <= pageCount; page++)
                {
                    // The window starts at midnight one calendar month before today; for example,
                    // a fetch on the 15th gets items since the 15th of the previous month.
                    var since = DateTime.Today.AddMonths(-1);
                    var rr = isAnswer ? await SoCore.GetOtvetesAsync(ReceiveLogger.Instance, ss, page, 100, since, null)
                        : await SoCore.GetZaprosesAsync(ReceiveLogger.Instance, ss, page, 100, since, null, null, false);
                    // A non-OK status stops paging for the current kind only; the other kind is
                    // still fetched.
                    if (rr.StatusCode != HttpStatusCode.OK) break;
                    var resp = JsonConvert.DeserializeObject<InZoModelsResponse>(rr.ResponseContent);
                    pageCount = resp.pageCount;
                    // Null items are treated as an empty page. No cover letters, control
                    // organizations or СО status are stored for requests and answers.
                    foreach (var z in resp.items ?? new InZoModel[0])
                        if (await StoreAsync(ss, ToInAppeal(z, isAnswer), new DB_CoverLetter[0], null, null, rr.RequestContent, JsonConvert.SerializeObject(z), rr.RequestUrl, rr.StatusCode, rr.RequestDate)) cnt++;
                }
            return cnt;
        }

        /// <summary>
        /// Сохраняет обращение (запрос, ответ) с парой запрос/ответ к СО и статусом, если у организации
        /// его ещё нет (обращение - по номеру, запрос и ответ - по своему идентификатору), и организации,
        /// контролирующие обращение.
        /// </summary>
        async Task<bool> StoreAsync(MyOrgStoredSettings ss, DB_InAppeal e, DB_CoverLetter[] letters, SO_ControlReOrgsData[] ctrl, int? soStatus,
            string requestJson, string responseJson, string url, HttpStatusCode code, DateTime requestDate)
        {
            var idn = e.IdentificationNumber;
            using (var db = DCC.Get())
            {
                // Duplicates are looked up within the owning organization and entity kind: appeals
                // by number, requests by ZO_Zapros_ID, answers by ZO_Otvet_ID. For example, an
                // answer that carries the number of an already stored appeal is still stored.
                if (await db.Table_In_Appeals.AnyAsync(x => x.OwnerOrg.Id == ss.Id && x.EntityKind == e.EntityKind
                    && (e.EntityKind == InEntityKind.Обращение ? x.IdentificationNumber == idn : e.EntityKind == InEntityKind.ЗО_Запрос ? x.ZO_Zapros_ID == e.ZO_Zapros_ID : x.ZO_Otvet_ID == e.ZO_Otvet_ID)))
                    return false;
                // For a request or answer, this records whether an appeal with the same number is
                // already stored. The lookup has no owner filter.
                if (e.EntityKind != InEntityKind.Обращение)
                    e.RequestLinkedAppealDownloaded = await db.Table_In_Appeals.AnyAsync(x => x.IdentificationNumber == idn && x.EntityKind == InEntityKind.Обращение);
                // FirstAsync throws if the organization row is missing, and then nothing is saved.
                e.OwnerOrg = await db.DB_Organizations.FirstAsync(x => x.Id == ss.Id);
                // The PDF export is fetched before saving. If it fails, the failure is logged and
                // the appeal is stored without the PDF.
                if (ss.GetAppealAsPdf && e.EntityKind == InEntityKind.Обращение)
                    await AddAppealAsPdfAsync(ss, e);

                var login = DatabaseLogic.CurrentUser?.Login;
                // Request and response become two linked log rows: the response's ParentTag equals
                // the request's new ServiceTag. The request body is encoded with
                // AppVariables.DefaultEncoding and the response body with UTF-8.
                var request = new DB_UserRequest
                {
                    REQUEST_TYPE = RequestTypeKind._100_Получение_обр_со_статусом_Запрос, REQUEST_DATE = requestDate, ServiceTag = Guid.NewGuid(),
                    REQUEST_DATA = new DB_UserRequestData { DATA = AppVariables.DefaultEncoding.GetBytes(requestJson) }
                };
                request.FillRequestedData(login, url, code);
                var response = new DB_UserRequest
                {
                    REQUEST_TYPE = RequestTypeKind._110_Получение_обр_со_статусом_Ответ, REPLY_DATE = DateTime.Now, ParentTag = request.ServiceTag,
                    REQUEST_DATA = new DB_UserRequestData { DATA = System.Text.Encoding.UTF8.GetBytes(responseJson) }
                };
                response.FillRequestedData(login, url, code);
                // The request row is saved through the appeal's UserRequest reference, and the
                // response row is added to its table directly.
                e.UserRequest = request;
                db.Table_User_Requests.Add(response);
                db.Table_In_Appeals.Add(e);
                db.Table_CoverLetters.AddRange(letters);

                // There is one status row per appeal number, reused if one exists. The СO status
                // is written only when it is given, so requests and answers leave an existing
                // status unchanged.
                var st = await db.Table_AppealsStatuses.FirstOrDefaultAsync(x => x.IdentificationNumber == idn) ?? db.CreateInContext<DB_AppealStatus>();
                st.IdentificationNumber = idn;
                if (soStatus.HasValue) st.StatusSO = (SoStatusCode)soStatus.Value;

                // The first save assigns e.Id, which the control organization rows below need, so
                // those rows go in a second save.
                await db.SaveChangesCustomAsync(ReceiveLogger.Instance, nameof(StoreAsync));
                foreach (var c in ctrl ?? new SO_ControlReOrgsData[0])
                {
                    var co = db.CreateInContext<DB_ControlOrg>();
                    co.InAppealId = e.Id;
                    co.ControlOrgId = c.Id.ToString();
                    co.ControlOrgFullName = c.FullName;
                    // The completion flag is stored as 1 or 0.
                    co.CompleteControlStatus = c.ReOrgControlCompleteStatus ? 1 : 0;
                }
                await db.SaveChangesCustomAsync(ReceiveLogger.Instance, nameof(StoreAsync));
                return true;
            }
        }

        /// <summary>
        /// Настройка организации "Получать обращение в формате PDF": экспорт обращения из СО
        /// сохраняется ещё одним файлом обращения ("Обращение в PDF").
        /// </summary>
        static async Task AddAppealAsPdfAsync(MyOrgStoredSettings ss, DB_InAppeal e)
        {
            var rr = await SoCore.ExportAppealAsync(ReceiveLogger.Instance, ss, e.IdentificationNumber);
            // A non-OK answer leaves the appeal without the PDF and is only logged.
            if (rr.StatusCode != HttpStatusCode.OK)
            {
                ReceiveLogger.Instance.Write("Обращение " + e.IdentificationNumber + " не получено в PDF: " + rr.SoText, nameof(AddAppealAsPdfAsync));
                return;
            }
            var f = JsonConvert.DeserializeObject<SO_In_File>(rr.ResponseContent);
            // The PDF file is attached before the first save, so it is stored together with the
            // appeal.
            e.Files.Add(ToFile(f.FileName, f.FileExtension, f.Content, f.FileSignature, FileKind._5_Обращение_в_PDF));
        }

        /// <summary>
        /// Записи БД ИПО_СО для полученного обращения: обращение с файлами, подписью и заявителями;
        /// сопроводительные письма с их файлами - отдельно.
        /// </summary>
        internal static DB_InAppeal ToInAppeal(SO_Appeal ap, out DB_CoverLetter[] letters)
        {
            var ad = ap.AppealDetails;
            // The date is the organization date if present, otherwise the appeal date; if it is
            // missing or unparsable, the current time is used. The sender name tries the
            // organization, then the individual, then the first collective member, then the sender
            // category. ReReasonTypes [1, 3] give "1,3". IsControl is 1 only when at least one
            // controlling organization came. Appeal files and withdrawal files share one list and
            // differ by FileKind.
            var e = new DB_InAppeal
            {
                IdentificationNumber = ad.IdentificationNumber,
                IN_APPEAL_DATE = ToDate(ad.AppealOrgDate ?? ad.AppealDate) ?? DateTime.Now,
                APPEAL_TYPE = ad.AppealType,
                APPEAL_KIND = ad.AppealKind,
                APPEAL_CONTENT = ad.AppealContent,
                TOPIC_CODE = ad.TopicCode,
                SUBTOPIC_CODE = ad.SubTopicCode,
                SenderCategory = ap.SenderCategory,
                SenderName = ap.LegalEntityDetails?.OrgFullName ?? ap.IndividualDetails?.GetFio() ?? ap.CollectiveDetails.FirstOrDefault()?.GetFio() ?? ap.SenderCategory.ToString(),
                IsRepeat = ad.ReAppealIndex,
                RE_APPEAL_INDEX = ad.ReAppealIndex,
                RE_REASON_TYPES = string.Join(",", ad.ReReasonTypes),
                Identical_ReAppealIndex = ad.IdenticalReAppealIndex,
                EntityKind = InEntityKind.Обращение,
                IsControl = ap.ControlReOrgs?.Length > 0 ? 1 : 0,
                Signature = ToSignature(ad.ApplicantSignature),
                Files = ap.Files.Select(f => ToFile(f.FileName, f.FileExtension, f.Content, f.FileSignature, FileKind._4_Файлы_Обращения))
                    .Concat(ad.WithdrawFiles.Select(f => ToFile(f.FileName, f.FileExtension, f.Content, f.FileSignature, FileKind._1_Обоснование))).ToList(),
                Applicants = new List<DB_Applicant>()
            };
            // Applicants are the individual alone, or else every collective member, numbered from
            // 0.
            var persons = ap.IndividualDetails != null ? new[] { ap.IndividualDetails } : ap.CollectiveDetails.ToArray();
            for (int i = 0; i < persons.Length; i++)
            {
                var a = ToApplicant(e, persons[i], i);
                a.IND_STATUS = persons[i].IndividualStatus;
                a.SOC_CATEGORY = persons[i].SocialCategory;
                e.Applicants.Add(a);
            }
            var led = ap.LegalEntityDetails;
            if (led != null)
            {
                // The organization also gets number 0 and is therefore flagged as sender name.
                // NAME is set here because ToApplicant fills it only for individuals.
                var a = ToApplicant(e, led, 0);
                a.NAME = led.OrgFullName;
                a.UNP = led.UNP;
                a.SignAppealPerson = led.SignAppealPerson?.GetFio();
                e.Applicants.Add(a);
            }
            // Each letter references the appeal entity, so saving the letters links them to it.
            // FilesCnt is the number of files the letter came with.
            letters = ad.TransmittalLetters.Select(l => new DB_CoverLetter
            {
                IN_APPEAL = e, Date = ToDate(l.TransmittalLetterDate), OrgFromFullName = l.OrgFromFullName, OrgToFullName = l.OrgToFullName,
                Person = l.TransmittalLetterPerson, LetterId = l.TransmittalLetterId, Text = l.TransmittalLetterText, FilesCnt = l.TransmittalFiles.Count,
                FILES = l.TransmittalFiles.Select(f => ToFile(f.FileName, f.FileExtension, f.Content, f.FileSignature, FileKind._3_Сопроводительное_письмо)).ToList()
            }).ToArray();
            return e;
        }

        /// <summary>
        /// Запись БД ИПО_СО для полученного запроса (ответа на запрос) другой организации по обращению.
        /// </summary>
        internal static DB_InAppeal ToInAppeal(InZoModel z, bool isAnswer) => new DB_InAppeal
        {
            IdentificationNumber = z.appealRegNumber,
            IN_APPEAL_DATE = z.createDate,
            APPEAL_CONTENT = z.content,
            SenderCategory = isAnswer ? AppealSenderCategoryKind.Ответ_На_Запрос : AppealSenderCategoryKind.Запрос,
            SenderName = z.sender?.fullNameRus,
            EntityKind = isAnswer ? InEntityKind.ЗО_Ответ : InEntityKind.ЗО_Запрос,
            ZO_Zapros_ID = isAnswer ? z.requestId : z.id,
            ZO_Otvet_ID = isAnswer ? z.id : (Guid?)null,
            Signature = ToSignature(z.signature),
            Files = (z.contentFiles ?? new InRequestToFile[0]).Select(f => ToFile(f.fileName, f.fileExtension, f.fileContent, f.fileSignature, FileKind._0_Вложение)).ToList(),
            Applicants = new List<DB_Applicant>()
        };

        /// <summary>
        /// Maps the shared contact and address fields. Only order number 0 is flagged as sender
        /// name, and NAME is filled only for individual details.
        /// </summary>
        static DB_Applicant ToApplicant(DB_InAppeal e, BaseDetailsData d, int orderNo) => new DB_Applicant
        {
            InAppeal = e, OrderNo = orderNo, IS_SENDER_NAME = orderNo == 0, NAME = (d as SO_IndividualDetailsData)?.GetFio(),
            PHONE = d.Phone, EMAIL = d.Email, COUNTRY_CODE = d.Address?.CountryCode, TER_CODE = d.Address?.AdministrativeTerritoryCode,
            STREET_CODE = d.Address?.StreetCode, HOUSE = d.Address?.House, OFFICE = d.Address?.Office, INDEX = d.Address?.PostIndex, NOTICE = d.Address?.Notice
        };

        static DB_AppealFile ToFile(string name, string ext, string base64, string sig, FileKind kind)
        {
            // An empty or missing base64 string gives an empty file of size 0. Invalid base64
            // throws FormatException, which fails the whole item.
            var content = string.IsNullOrEmpty(base64) ? new byte[0] : Convert.FromBase64String(base64);
            return new DB_AppealFile
            {
                NAME = name, EXTENSION = ext, SIZE = content.Length, Kind = (int)kind,
                FILE_DATA = new DB_AppealFileData { FILE_CONTENT = content }, SIGNATURE = ToSignature(sig)
            };
        }

        /// <summary>Подпись (base64 PKCS#7) с её владельцем; пустая - null</summary>
        static DB_Signature ToSignature(string sig)
        {
            // A signature is stored even when its certificate cannot be read. The owner is then
            // null, and only the error is logged.
            if (string.IsNullOrEmpty(sig)) return null;
            string owner = null;
            try { owner = new StdCert(Convert.FromBase64String(sig)).HolderName; }
            catch (Exception ex) { ReceiveLogger.Instance.Write("Подпись не прочитана: " + ex.Message, nameof(ToSignature)); }
            return new DB_Signature { CONTENT = sig, CERTIFICATE_OWNER = owner };
        }

        /// <summary>
        /// Parsed with the current culture; unparsable or null text gives null instead of throwing.
        /// </summary>
        static DateTime? ToDate(string s) => DateTime.TryParse(s, out var d) ? d : (DateTime?)null;
    }
}
