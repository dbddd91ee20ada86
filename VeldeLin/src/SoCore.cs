/*
 * Posts appeal operations to the appeals service and turns each HTTP answer into a RequestResult.
 * Each public method joins ss.SO_URL with an endpoint path, builds or receives a parameter object,
 * and hands it to one of two private executors. ExecuteOperationAsync serializes the object, sends
 * it through the shared Client, and reads the body into Delivered, SoCode and SoText.
 * ExecuteV2Async only records the exchange, and its two callers parse the body themselves. Create,
 * registration and upload calls also copy a regnum from the JSON answer into NewRegnum. Both
 * executors throw before sending when AppVariables.Offline is set.
 */
using IPO_SO_Shared;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Xml;
using EdExtensions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net;
using static System.String;

namespace VeldeLin
{
    public static class SoCore
    {
        /// <summary>
        /// Shared by every request in this class. It is created on the first read of Client and is
        /// only assigned there, while still null.
        /// </summary>
        private static HttpClient _Client;

        public static string ClientID { get; set; }

        /// <summary>
        /// Creates the client lazily with a 30-minute timeout, set before the instance is handed
        /// out, because HttpClient rejects Timeout changes once it has started a request. A request
        /// is therefore cancelled only after 30 minutes, not after the default 100 seconds.
        /// </summary>
        public static HttpClient Client
        {
            get
            {
                if (_Client == null)
                {
                    _Client = new HttpClient();
                    _Client.Timeout = TimeSpan.FromMinutes(30);
                }
                return _Client;
            }
        }

        #region Приватные методы

        /// <summary>
        /// Sends iParams as JSON and classifies the answer in a fixed order: empty body, HTML page,
        /// single-Guid mode, HTTP 400, a body containing a DOCTYPE, then the service's JSON answer.
        /// The first matching case fills the result, so moving a check changes which answers count
        /// as delivered. Transport errors and timeouts from SendAsync are not caught and reach the
        /// caller as exceptions.
        /// </summary>
        private static async Task<RequestResult> ExecuteOperationAsync(IEdLogger logger, string apiUrl, IParams iParams, bool waitForSingleGuid = false, bool rawResponse = false)
        {
            RequestResult result = new RequestResult();

            // Checked before serializing or sending, so in offline mode no request is made and no
            // RequestResult is returned.
            if (AppVariables.Offline)
                throw new Exception("Приложение работает без доступа к сервисам системы обращений");

            // The same indented text is stored in RequestContent and sent, so the recorded request
            // matches the body on the wire.
            string jParams = JsonConvert.SerializeObject(iParams, Newtonsoft.Json.Formatting.Indented);

            result.RequestUrl = apiUrl;
            result.RequestContent = jParams;

            var request = new HttpRequestMessage(HttpMethod.Post, apiUrl);
            // The body encoding comes from AppVariables.DefaultEncoding, and the media type is
            // fixed to application/json.
            request.Content = new StringContent(jParams, AppVariables.DefaultEncoding, "application/json");

            // Taken just before sending. ResponseDate is taken after the body has been read, so
            // the span covers the whole transfer.
            result.RequestDate = DateTime.Now;

            var responseText = String.Empty;
            using (var response = await Client.SendAsync(request))
            {
                responseText = await response.Content.ReadAsStringAsync();
                result.ResponseDate = DateTime.Now;

                result.StatusCode = response.StatusCode;
                result.ResponseContent = responseText;

                // Only the URL and the status are logged here; the bodies stay in the result for
                // the caller.
                logger.Write($@"{apiUrl}: code: {response.StatusCode}");

                // An empty body returns with only the URL, contents, dates and status filled in.
                // Delivered, SoCode and SoText are left as new RequestResult() left them.
                if (String.IsNullOrEmpty(responseText)) { return result; }

                // Recognises an HTML page by its trimmed start, case ignored. Such an answer gets
                // SoCode -1 and the page title as text, and never reaches the Guid or JSON parsing
                // below.
                if (responseText.Trim().StartsWithIgnoreCase("<html"))
                {
                    result.SoCode = -1; //Не удалось обработать запрос
                    result.SetSoText(HtmlHelper.ExtractTitle(responseText));
                    return result;
                }

                // Single-Guid mode ignores the HTTP status. A body that parses as a Guid after
                // DeleteQuotesOnly gives SoCode 200; anything else gives -1, and the cleaned body
                // becomes SoText. Delivered comes out true, because empty bodies have already
                // returned above. Example: a quoted Guid string gives SoCode 200 and the bare Guid
                // as text.
                if (waitForSingleGuid)
                {
                    result.Delivered = !String.IsNullOrEmpty(responseText);

                    responseText = responseText.DeleteQuotesOnly();
                    if (Guid.TryParse(responseText, out var _))
                        result.SoCode = 200;
                    else
                        result.SoCode = -1;

                    result.SetSoText(responseText);
                    return result;
                }

                //Ошибка в данных запроса или внутренняя ошибка -- высылается рез-тат обработки запроса. Парсим результат...
                //Неверный запрос значит что запрос пришёл
                if (result.StatusCode == HttpStatusCode.BadRequest)
                {
                    result.Delivered = true;
                    try
                    {
                        // Example: a 400 body {"code":12,"message":"bad idn"} gives SoCode 12 and
                        // the text bad idn; a JSON object with no code key gives SoCode 0.
                        var jt = JToken.Parse(result.ResponseContent);
                        result.SoCode = jt["code"]?.Value<int>() ?? 0;
                        // The text falls back from message to errors to the raw body, so the text
                        // passed on is not null for a parsed answer.
                        result.SetSoText((jt["message"]?.ToString()) ?? (jt["errors"]?.ToString() ?? result.ResponseContent));
                    }
                    catch //Если возникла ошибка, ответ не есть сгенерированный СО
                    {
                        // A 400 body that is not JSON keeps SoCode unchanged and passes the raw
                        // body on as text, while Delivered stays true.
                        result.SetSoText(result.ResponseContent);
                    }
                }

                else
                {
                    // Any non-400 body with a DOCTYPE marker anywhere in the text, case ignored,
                    // is treated as not delivered. SoCode takes the numeric HTTP status, for
                    // example 502 for Bad Gateway, and the text comes from the status value.
                    if (responseText.ContainsIgnoreCase("<!DOCTYPE"))
                    {
                        result.Delivered = false;
                        result.SoCode = (int)response.StatusCode;
                        result.SetSoText(response.StatusCode);
                    }
                    else
                    {
                        // With rawResponse the body is left unparsed: Delivered, SoCode and SoText
                        // are not set here, and callers read ResponseContent themselves.
                        if (!rawResponse)
                        {
                            // Example: {"code":0,"message":"ok"} gives Delivered true, SoCode 0
                            // and the text ok. A non-empty errors field makes Delivered false and
                            // becomes the text. A body that is not valid JSON makes
                            // DeserializeObject throw out of this method.
                            var soAnswer = JsonConvert.DeserializeObject<SoAnswer>(responseText);

                            result.Delivered = String.IsNullOrEmpty(soAnswer.errors);
                            result.SoCode = soAnswer.code;
                            result.SetSoText(String.IsNullOrEmpty(soAnswer.errors) ? soAnswer.message : soAnswer.errors);
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Runs the same offline check, serialization, send, timing and logging as
        /// ExecuteOperationAsync, but does not interpret the body. Delivered, SoCode and SoText are
        /// left for the caller to set from ResponseContent, and empty or HTML bodies come back
        /// unparsed.
        /// </summary>
        private static async Task<RequestResult> ExecuteV2Async(IEdLogger logger, string apiUrl, IParams iParams, bool waitForSingleGuid = false)
        {
            RequestResult result = new RequestResult();

            if (AppVariables.Offline)
                throw new Exception("Приложение работает без доступа к сервисам системы обращений");

            string jParams = JsonConvert.SerializeObject(iParams, Newtonsoft.Json.Formatting.Indented);

            result.RequestUrl = apiUrl;
            result.RequestContent = jParams;

            var request = new HttpRequestMessage(HttpMethod.Post, apiUrl);
            request.Content = new StringContent(jParams, AppVariables.DefaultEncoding, "application/json");

            result.RequestDate = DateTime.Now;

            using (var response = await Client.SendAsync(request))
            {
                string responseText = await response.Content.ReadAsStringAsync();
                result.ResponseDate = DateTime.Now;

                result.StatusCode = response.StatusCode;
                result.ResponseContent = responseText;

                logger.Write($@"{apiUrl}: code: {response.StatusCode}");
            }

            return result;
        }

        /// <summary>
        /// Shared tail of the three create calls: runs the standard executor, then copies regnum
        /// when it is present. A JSON answer without regnum leaves NewRegnum null, and a body that
        /// JObject.Parse cannot read as an object throws to the caller.
        /// </summary>
        private static async Task<RequestResult> CreateOrgAsyncInternal(IEdLogger logger, string subUrl, CreateOrgParams paramObj)
        {
            RequestResult result = await ExecuteOperationAsync(logger, subUrl, paramObj);

            // The registration number is read only for delivered answers other than a 400, so a
            // rejected create never tries to parse an error body for regnum.
            if (result.Delivered && result.StatusCode != HttpStatusCode.BadRequest)
                result.NewRegnum = JObject.Parse(result.ResponseContent).SelectToken("regnum")?.Value<string>();

            return result;
        }

        #endregion 

        #region Методы для обращений организаций

        /// <summary>
        /// 001. Создание обращения организации
        /// </summary>
        /// <param name="logger"></param>
        /// <param name="ss"></param>
        /// <param name="appealData"></param>
        /// <param name="data"></param>
        /// <param name="filesToSend"></param>
        /// <returns></returns>
        public static async Task<RequestResult> CreateObrByOrgAsync(IEdLogger logger, MyOrgStoredSettings ss, SO_Out_AppealData_CreateOrg appealData, SO_Out_LegalEntityDetailsData data, SO_Out_File[] filesToSend)
        {
            logger.Write("Создание обращения организации в Системе обращений...");

            string subUrl = ss.SO_URL + "/Appeal/CreateOrg";
            // The three create calls share the CreateOrg endpoint and differ only in which
            // applicant slot of CreateOrgParams is filled. The legal entity goes in the third
            // argument here, with the other two applicant slots null.
            CreateOrgParams paramObj = new CreateOrgParams(ss.SO_KEY, appealData, data, null, null, filesToSend);

            return await CreateOrgAsyncInternal(logger, subUrl, paramObj);
        }

        /// <summary>
        /// 001. Создание обращения гражданина
        /// </summary>
        /// <param name="logger"></param>
        /// <param name="ss"></param>
        /// <param name="appealData"></param>
        /// <param name="data"></param>
        /// <param name="filesToSend"></param>
        /// <returns></returns>
        public static async Task<RequestResult> CreateObrByFizAsync(IEdLogger logger, MyOrgStoredSettings ss, SO_Out_AppealData_CreateOrg appealData, SO_Out_IndividualDetailsData data, SO_Out_File[] filesToSend)
        {
            logger.Write("Создание обращения гражданина в Системе обращений...");

            string subUrl = ss.SO_URL + "/Appeal/CreateOrg";
            // The individual's details go in the fourth argument; the legal-entity and collective
            // slots stay null.
            CreateOrgParams paramObj = new CreateOrgParams(ss.SO_KEY, appealData, null, data, null, filesToSend);

            return await CreateOrgAsyncInternal(logger, subUrl, paramObj);
        }

        /// <summary>
        /// 001. Создание коллективного обращения
        /// </summary>
        /// <param name="logger"></param>
        /// <param name="ss"></param>
        /// <param name="appealData"></param>
        /// <param name="data"></param>
        /// <param name="filesToSend"></param>
        /// <returns></returns>
        public static async Task<RequestResult> CreateObrByColAsync(IEdLogger logger, MyOrgStoredSettings ss, SO_Out_AppealData_CreateOrg appealData, List<SO_Out_CollectiveAppealUser> data, SO_Out_File[] filesToSend)
        {
            logger.Write("Создание обращения коллективного в Системе обращений...");

            string subUrl = ss.SO_URL + "/Appeal/CreateOrg";
            // The collective applicant list goes in the fifth argument, with both single-applicant
            // slots null.
            CreateOrgParams paramObj = new CreateOrgParams(ss.SO_KEY, appealData, null, null, data, filesToSend);

            return await CreateOrgAsyncInternal(logger, subUrl, paramObj);
        }

        /// <summary>
        /// 010. Отзыв обращения заявителем без рассмотрения по существу
        /// </summary>
        /// <param name="logger"></param>
        /// <param name="ss"></param>
        /// <param name="idn"></param>
        /// <returns></returns>
        public static async Task<RequestResult> _010_WithdrawAsync(IEdLogger logger, MyOrgStoredSettings ss, string idn, UploadFile[] wdFiles, List<OutReportFile> reportFiles, string reportTxt, string reportSig)
        {
            logger.Write("Отзыв обращения " + idn + " заявителем...");

            string subUrl = ss.SO_URL + "/v2/Appeal/Withdraw";
            // Withdrawal uses the v2 route. The report text, signature and files are assigned
            // after construction and serialized along with the rest of WithdrawParam.
            WithdrawParam paramObj = new WithdrawParam(ss, idn, wdFiles);

            paramObj.ReportText = reportTxt;
            paramObj.ReportSignature = reportSig;
            paramObj.ReportFiles = reportFiles;

            return await ExecuteOperationAsync(logger, subUrl, paramObj);
        }

        /// <summary>
        /// 011. Оставление обращения без рассмотрения по существу
        /// </summary>
        /// <param name="logger"></param>
        /// <param name="ss"></param>
        /// <param name="idn"></param>
        /// <param name="reason"></param>
        /// <returns></returns>
        public static async Task<RequestResult> _011_WithoutConsiderationAsync(IEdLogger logger, MyOrgStoredSettings ss, string idn, string reason, List<OutReportFile> woFiles, List<OutReportFile> woReportFiles, string reportTxt, string reportSig)
        {
            logger.Write("Оставление обращения " + idn + " без рассмотрения по существу...");

            string subUrl = ss.SO_URL + "/v2/Appeal/WithoutConsideration";

            WithoutConsiderationParams paramObj = new WithoutConsiderationParams(ss, idn, reason);
            // Only the first of woFiles is sent: three files give a one-element list. An empty
            // list leaves Files as the constructor set it. woFiles must not be null, because Count
            // is read directly.
            if (woFiles.Count > 0)
                paramObj.Files = new List<OutReportFile>(1) { woFiles.First() };

            paramObj.ReportText = reportTxt;
            paramObj.ReportSignature = reportSig;
            paramObj.ReportFiles = woReportFiles;

            return await ExecuteOperationAsync(logger, subUrl, paramObj);
        }

        /// <summary>
        /// 013. Завершение
        /// </summary>
        /// <param name="logger"></param>
        /// <param name="ss"></param>
        /// <param name="idn"></param>
        /// <returns></returns>
        public static async Task<RequestResult> _013_CompleteAsync(IEdLogger logger, MyOrgStoredSettings ss, string idn, string respRegNum, string aplConsResult, int[] rafs, string caseNum, UploadFile[] ufiles, string responseSignature,
            long completeStatusId,
            List<OutReportFile> reportFiles, string reportTxt, string reportSig)
        {
            logger.Write("Завершение рассмотрения обращения " + idn + "...");

            string subUrl = ss.SO_URL + "/v2/Appeal/Complete";

            // Every completion field, including responseSignature and completeStatusId, goes
            // through the CompleteParams constructor; only the three report fields are assigned
            // afterwards.
            CompleteParams paramObj = new CompleteParams(ss, idn, respRegNum, aplConsResult, rafs, caseNum, ufiles, responseSignature, completeStatusId);

            paramObj.ReportText = reportTxt;
            paramObj.ReportSignature = reportSig;
            paramObj.ReportFiles = reportFiles;

            return await ExecuteOperationAsync(logger, subUrl, paramObj);
        }

        /// <summary>
        /// 14. Перенаправление обращения в другую организацию
        /// </summary>
        /// <param name="logger"></param>
        /// <param name="ss"></param>
        /// <param name="idn"></param>
        /// <param name="orgsTo"></param>
        /// <param name="transLetter"></param>
        /// <param name="notifyToApplicant"></param>
        /// <param name="applicantFiles"></param>
        /// <param name="isPartlyRedirect"></param>
        /// <returns></returns>
        public async static Task<RequestResult> RedirectionAsync(IEdLogger logger, MyOrgStoredSettings ss, string idn, List<string> orgsTo, TransmittalLetter transLetter, string notifyToApplicant, UploadFile[] applicantFiles, bool isPartlyRedirect,
            bool IsControl, List<OutReportFile> reportFiles, string reportTxt, string reportSig)
        {
            logger.Write($"Перенаправление обращения {idn} в системе...");

            var subUrl = ss.SO_URL + $"/v2/Appeal/Redirection";
            // RedirectionAsync and RedirectionToSubOrgAsync build identical RedirectParams and
            // differ only in the endpoint path.
            var paramObj = new RedirectParams(ss, idn, orgsTo, transLetter, notifyToApplicant, applicantFiles, isPartlyRedirect, IsControl);

            paramObj.ReportText = reportTxt;
            paramObj.ReportSignature = reportSig;
            paramObj.ReportFiles = reportFiles;

            return await ExecuteOperationAsync(logger, subUrl, paramObj);
        }

        /// <summary>
        /// 15. Перенаправление обращения в обособленное подразделение
        /// </summary>
        /// <param name="logger"></param>
        /// <param name="ss"></param>
        /// <param name="idn"></param>
        /// <param name="orgsTo"></param>
        /// <param name="transLetter"></param>
        /// <param name="notifyToApplicant"></param>
        /// <param name="applicantFiles"></param>
        /// <param name="isPartlyRedirect"></param>
        /// <returns></returns>
        public async static Task<RequestResult> RedirectionToSubOrgAsync(IEdLogger logger, MyOrgStoredSettings ss, string idn, List<string> orgsTo, TransmittalLetter transLetter, string notifyToApplicant, UploadFile[] applicantFiles, bool isPartlyRedirect,
            bool IsControl, List<OutReportFile> reportFiles, string reportTxt, string reportSig)
        {
            logger.Write($"Перенаправление обращения {idn} в обособленное подразделение...");

            var subUrl = ss.SO_URL + $"/v2/Appeal/RedirectionToSubOrg";
            // Same payload as RedirectionAsync; only the RedirectionToSubOrg path differs.
            var paramObj = new RedirectParams(ss, idn, orgsTo, transLetter, notifyToApplicant, applicantFiles, isPartlyRedirect, IsControl);

            paramObj.ReportText = reportTxt;
            paramObj.ReportSignature = reportSig;
            paramObj.ReportFiles = reportFiles;

            return await ExecuteOperationAsync(logger, subUrl, paramObj);
        }

        /// <summary>
        /// 016Регистрация поступившего обращения в системе. // При регистрации обращения в Системе обращений подтверждается его выгрузка (071 - ConfirmUnloadAppeals).
        /// </summary>
        /// <param name="logger"></param>
        /// <param name="ss"></param>
        /// <param name="idn"></param>
        /// <param name="sedNum"></param>
        /// <returns></returns>
        public async static Task<RequestResult> RegistrationAsync(IEdLogger logger, MyOrgStoredSettings ss, string idn, string sedNum, bool reAppealIndex, List<int> reReasonTypes, List<string> previousAppealRegNum)
        {
            logger.Write($"Registration: Регистрация поданного обращения {idn} в системе...");

            var subUrl = ss.SO_URL + $"/Appeal/Registration";
            // The reappeal flag, reason type ids and previous registration numbers go into
            // RegistrationParams together with idn and sedNum.
            var paramObj = new RegistrationParams(ss, idn, sedNum, reAppealIndex, reReasonTypes, previousAppealRegNum);

            RequestResult result = await ExecuteOperationAsync(logger, subUrl, paramObj);
            logger.Write($@"Registration: Статус ответа: {result.StatusCode}; Ответ: {result.ResponseContent}");

            #region Извлечение regnum
            // Unlike the create calls, regnum is looked for whatever the status or Delivered
            // value. An empty or non-JSON body makes the parse throw. That exception is caught and
            // only logged with its root message, so NewRegnum is not assigned.
            try
            {
                logger.Write($@"Registration: Извлечение regnum...");
                // A JSON object without regnum yields null here rather than an exception.
                var jp = JObject.Parse(result.ResponseContent).SelectToken("regnum");
                result.NewRegnum = jp?.Value<string>();
                logger.Write($@"Registration: regnum: " + result.NewRegnum);

            }
            catch (Exception ex)
            {
                logger.Write($@"Registration: Извлечение regnum: " + ex.GetRootMessage());
            }
            #endregion

            return result;
        }

        /// <summary>
        /// 071 Подтверждение выгрузки обращения
        /// </summary>
        /// <param name="logger"></param>
        /// <param name="ss"></param>
        /// <param name="idn"></param>
        /// <returns></returns>
        public static async Task<RequestResult> ConfirmUnloadAppealsAsync(IEdLogger logger, MyOrgStoredSettings ss, string idn)
        {
            logger.Write("Подтверждение выгрузки обращения " + idn + "...");

            string subUrl = ss.SO_URL + "/Appeal/ConfirmUnloadAppeals";

            // Built only from ss and the appeal idn. The answer is classified by the standard
            // executor rules.
            ConfirmUnloadAppealsParams paramObj = new ConfirmUnloadAppealsParams(ss, idn);

            return await ExecuteOperationAsync(logger, subUrl, paramObj);
        }

        /// <summary>
        /// 072 Изменение срока исполнения обращения
        /// </summary>
        /// <param name="logger"></param>
        /// <param name="ss"></param>
        /// <param name="idn"></param>
        /// <returns></returns>
        public static async Task<RequestResult> EditExecutionPeriodAsync(IEdLogger logger, MyOrgStoredSettings ss, string idn, DateTime date, string reason)
        {
            logger.Write("Изменение срока исполнения обращения " + idn + "...");

            string subUrl = ss.SO_URL + "/Appeal/EditExecutionPeriod";

            // The new date and the reason go into the request object. How the date is written to
            // JSON is left to EditExecutionPeriodRequest and the serializer.
            EditExecutionPeriodRequest paramObj = new EditExecutionPeriodRequest(ss, idn, date, reason);

            return await ExecuteOperationAsync(logger, subUrl, paramObj);
        }

        /// <summary>
        /// 073 Принятие обращения к сведению
        /// </summary>
        /// <param name="logger"></param>
        /// <param name="ss"></param>
        /// <param name="idn"></param>
        /// <returns></returns>
        public static async Task<RequestResult> TakeIntoAccountAsync(IEdLogger logger, MyOrgStoredSettings ss, string idn)
        {
            logger.Write("Принятие обращения " + idn + " к сведению...");

            string subUrl = ss.SO_URL + "/Appeal/TakeIntoAccount";

            // Nothing beyond ss and idn is sent. A successful answer is read through the standard
            // SoAnswer path.
            TakeIntoAccountRequest paramObj = new TakeIntoAccountRequest(ss, idn);

            return await ExecuteOperationAsync(logger, subUrl, paramObj);
        }

        /// <summary>
        /// Создание запроса в организацию.
        /// </summary>
        /// <param name="logger"></param>
        /// <param name="ss"></param>
        /// <param name="idn"></param>
        /// <param name="receivers"></param>
        /// <param name="content"></param>
        /// <param name="uploadFiles"></param>
        /// <returns></returns>
        public static async Task<RequestResult> CreateAppealRequestFormAsync(IEdLogger logger, MyOrgStoredSettings ss, string idn, List<OrgInfo> receivers, string content, UploadFile[] uploadFiles)
        {
            logger.Write("Создание запроса в организацию...");

            string subUrl = ss.SO_URL + "/AppealRequests/CreateAppealRequestForm";

            // receivers and content are passed as given. uploadFiles is copied into a list, so a
            // null array throws ArgumentNullException before anything is sent.
            var paramObj = new CreateAppealRequestFormRequest(ss, idn);
            paramObj.receivers = receivers;
            paramObj.content = content;
            paramObj.uploadFiles = uploadFiles.ToList();
            // Single-Guid mode decides success: SoCode 200 when the body is a Guid, -1 otherwise.
            return await ExecuteOperationAsync(logger, subUrl, paramObj, waitForSingleGuid: true);
        }

        /// <summary>
        /// Создание ответа на запрос.
        /// </summary>
        /// <param name="logger"></param>
        /// <param name="ss"></param>
        /// <param name="requestId"></param>
        /// <param name="answer"></param>
        /// <param name="answerFiles"></param>
        /// <returns></returns>
        public static async Task<RequestResult> CreateAppealResponseFormAsync(IEdLogger logger, MyOrgStoredSettings ss, Guid requestId, string answer, UploadFile[] answerFiles)
        {
            logger.Write("Создание запроса в организацию...");

            string subUrl = ss.SO_URL + "/AppealRequests/CreateAppealResponseForm";

            // The answer is tied to the earlier request by its Guid. answerFiles must not be null,
            // for the same ToList reason as above.
            var paramObj = new CreateAppealResponseFormRequest(ss, requestId);
            paramObj.answer = answer;
            paramObj.answerFiles = answerFiles.ToList();
            // Success again means the body parses as a Guid, whatever the HTTP status.
            return await ExecuteOperationAsync(logger, subUrl, paramObj, waitForSingleGuid: true);
        }

        public static async Task<RequestResult> GetZaprosesAsync(IEdLogger logger, MyOrgStoredSettings ss, int page, int pageSize, DateTime? createDate, string receiverSearch, bool? isAnswered, bool? isFromOrg)
        {
            string subUrl = ss.SO_URL + "/AppealRequests/GetRequests";

            // Paging values and filters are copied as given, including null filters.
            var paramObj = new GetRequestsRequest(ss);
            paramObj.page = page;
            paramObj.pageSize = pageSize;
            paramObj.receiverSearch = receiverSearch;
            paramObj.isAnswered = isAnswered;
            paramObj.isFromOrg = isFromOrg;
            // createDate is sent as text in a 24-hour yyyy-MM-dd HH:mm:ss pattern. When it is
            // absent, the property keeps whatever GetRequestsRequest gave it.
            if (createDate.HasValue)
                paramObj.createDate = createDate.Value.ToString("yyyy-MM-dd HH:mm:ss");

            return await ExecuteOperationAsync(logger, subUrl, paramObj);
        }

        public static async Task<RequestResult> GetOtvetesAsync(IEdLogger logger, MyOrgStoredSettings ss, int page, int pageSize, DateTime? createDate, string receiverSearch)
        {
            string subUrl = ss.SO_URL + "/AppealRequests/GetResponses";

            // Same paging and date handling as GetZaprosesAsync, without the answered and from-org
            // filters.
            var paramObj = new GetResponsesRequest(ss);
            paramObj.page = page;
            paramObj.pageSize = pageSize;
            paramObj.receiverSearch = receiverSearch;
            if (createDate.HasValue)
                paramObj.createDate = createDate.Value.ToString("yyyy-MM-dd HH:mm:ss");

            return await ExecuteOperationAsync(logger, subUrl, paramObj);
        }

        /// <summary>
        /// 094. Редактирование обращения. Метод предназначен для редактирования обращений электронной формы подачи.
        /// </summary>
        /// <param name="logger"></param>
        /// <param name="ss"></param>
        /// <param name="paramObj"></param>
        /// <returns></returns>
        public static async Task<RequestResult> EditElectronicOrgAsync(IEdLogger logger, MyOrgStoredSettings ss, EditElectronicOrgParams paramObj)
        {
            logger.Write("Редактирование обращения ФП...");

            string subUrl = ss.SO_URL + "/Appeal/EditElectronicOrg";
            // Uses ExecuteV2Async and parses the body unconditionally. An empty or non-JSON body
            // throws from JToken.Parse, and a missing or null code makes the int cast throw; both
            // reach the caller.
            RequestResult rr = await ExecuteV2Async(logger, subUrl, paramObj);
            var jt = JToken.Parse(rr.ResponseContent);
            rr.SoCode = (int)jt["code"];
            // The text is message when present, else errors, else null. Delivered is not set in
            // this method.
            rr.SetSoText((jt["message"])?.ToString() ?? (jt["errors"])?.ToString());
            return rr;
        }

        /// <summary>
        /// 096. Создание резолюции для определенного обращения.
        /// </summary>
        /// <param name="logger"></param>
        /// <param name="ss"></param>
        /// <param name="paramObj"></param>
        /// <returns></returns>
        public static async Task<RequestResult> CreateResolutionAsync(IEdLogger logger, MyOrgStoredSettings ss, CreateResolutionParams paramObj)
        {
            logger.Write("Создание резолюции...");

            string subUrl = ss.SO_URL + "/Resolution/CreateResolution";
            // The caller builds the full CreateResolutionParams; only the endpoint is added here.
            return await ExecuteOperationAsync(logger, subUrl, paramObj);
        }

        /// <summary>
        /// 095. Редактирование обращения. Метод предназначен для редактирования обращений РБ.
        /// </summary>
        /// <param name="logger"></param>
        /// <param name="ss"></param>
        /// <param name="paramObj"></param>
        /// <returns></returns>
        public static async Task<RequestResult> EditOrgAsync(IEdLogger logger, MyOrgStoredSettings ss, EditOrgParams paramObj)
        {
            logger.Write("Редактирование обращения РКК...");

            string subUrl = ss.SO_URL + "/Appeal/EditOrg";
            // Unlike EditElectronicOrgAsync, this edit goes through the standard executor, so its
            // answer is classified like other operations.
            return await ExecuteOperationAsync(logger, subUrl, paramObj);
        }

        #region Фаза 104 Загрузка обращений (UploadAppeal)

        /// <summary>
        /// Фаза 104 Загрузка обращений (UploadAppeal)
        /// </summary>
        /// <param name="logger"></param>
        /// <param name="ss"></param>
        /// <param name="paramObj"></param>
        /// <returns></returns>
        public static async Task<RequestResult> UploadAppealAsync(IEdLogger logger, MyOrgStoredSettings ss, UploadAppealParams paramObj)
        {
            logger.Write("UploadAppeal...");

            string subUrl = ss.SO_URL + "/Appeal/UploadAppeal";
            // The raw exchange is classified below by HTTP status rather than by
            // ExecuteOperationAsync's rules.
            RequestResult rr = await ExecuteV2Async(logger, subUrl, paramObj);
            if (rr.StatusCode == HttpStatusCode.OK)  // метод возвращает свои json-ответы только при fatal- и предупреждающих кодах.
            {
                // On 200 the body must be JSON with a code, or the cast throws. Example:
                // {"code":0,"message":"ok","regnum":"R-1"} gives SoCode 0, the text ok, Delivered
                // true and NewRegnum R-1. Without regnum, NewRegnum is null.
                var jt = JToken.Parse(rr.ResponseContent);
                rr.SoCode = (int)jt["code"];
                rr.SetSoText((jt["message"])?.ToString());
                rr.Delivered = true;
                rr.NewRegnum = (jt["regnum"])?.ToString();
            }
            else
            {
                // On other statuses the errors text decides delivery: with no errors text,
                // including an empty body, Delivered becomes true. A body that is not the
                // service's JSON (an error page) becomes the errors text; a missing code gives 0.
                if (!String.IsNullOrEmpty(rr.ResponseContent))
                {
                    try
                    {
                        var jt = JToken.Parse(rr.ResponseContent);
                        rr.SoCode = jt["code"]?.Value<int>() ?? 0;
                        rr.SetSoText((jt["errors"])?.ToString());
                    }
                    catch //ответ не от СО
                    {
                        rr.SetSoText(rr.ResponseContent);
                    }
                }
                // Delivered is computed after SetSoText, so it reflects the text chosen just
                // above. Example: a 409 body {"code":5,"errors":"dup"} sets SoCode 5 and passes
                // dup as text, so Delivered comes out false.
                rr.Delivered = String.IsNullOrEmpty(rr.SoText);
            }
            return rr;
        }
        #endregion

        /// <summary>
        /// 107 Экспорт обращения
        /// </summary>
        /// <param name="ss"></param>
        /// <param name="appealIdNum"></param>
        /// <returns></returns>
        public async static Task<RequestResult> ExportAppealAsync(IEdLogger logger, MyOrgStoredSettings ss, string appealIdNum)
        {
            logger.Write("Экспорт обращения...");

            var subUrl = ss.SO_URL + $"/Appeal/ExportAppeal";
            // Export passes only ss.SO_KEY and the appeal number, not the whole settings object.
            var paramObj = new ExportAppealParams(ss.SO_KEY, appealIdNum);

            return await ExecuteOperationAsync(logger, subUrl, paramObj);
        }

        public static async Task<RequestResult> GetReOrgReceptionPersonsListAsync(IEdLogger logger, MyOrgStoredSettings ss)
        {
            logger.Write("GetReOrgReceptionPersonsListAsync...");

            string subUrl = ss.SO_URL + "/ReOrgReceptionPerson/GetReOrgReceptionPersonsList";

            var paramObj = new BaseLoginParams(ss.SO_KEY);
            // rawResponse keeps the list body unparsed, and callers read ResponseContent.
            return await ExecuteOperationAsync(logger, subUrl, paramObj, rawResponse: true);
        }

        public static async Task<RequestResult> CreateReOrgReceptionPersonAsync(IEdLogger logger, MyOrgStoredSettings ss, string faml, string ima, string otch, string position)
        {
            logger.Write("GetReOrgReceptionPersonsListAsync...");

            string subUrl = ss.SO_URL + "/ReOrgReceptionPerson/CreateReOrgReceptionPerson";

            // faml, ima and otch fill LastName, FirstName and MiddleName. The answer is classified
            // by the standard JSON rules.
            var paramObj = new CreateComradeParams(ss);
            paramObj.LastName = faml;
            paramObj.FirstName = ima;
            paramObj.MiddleName = otch;
            paramObj.Position = position;

            return await ExecuteOperationAsync(logger, subUrl, paramObj);
        }

        public static async Task<RequestResult> GetReOrgAppealMissionsAsync(IEdLogger logger, MyOrgStoredSettings ss)
        {
            logger.Write("GetReOrgAppealMissionsAsync...");

            string subUrl = ss.SO_URL + "/AppealMissions/GetReOrgAppealMissions";

            var paramObj = new GetReOrgAppealMissionsParams(ss);
            // The window runs from midnight one month before today to the midnight that starts
            // tomorrow, so all of today is covered, and both bounds carry a 00:00:00 time. On the
            // 31st the start falls on the last day of a shorter previous month, because AddMonths
            // clamps the day.
            paramObj.DateStart = DateTime.Today.AddMonths(-1).ToString("yyyy-MM-dd HH:mm:ss");
            paramObj.DateEnd = DateTime.Today.AddDays(1).ToString("yyyy-MM-dd HH:mm:ss");

            return await ExecuteOperationAsync(logger, subUrl, paramObj, rawResponse: true);
        }

        public static async Task<int> GetReOrgAppealMissionsActiveCountAsync(IEdLogger logger, MyOrgStoredSettings ss)
        {
            logger.Write("GetReOrgAppealMissionsAsync...");

            string subUrl = ss.SO_URL + "/AppealMissions/GetReOrgAppealMissions";

            var paramObj = new GetReOrgAppealMissionsParams(ss);
            paramObj.DateStart = DateTime.Today.AddMonths(-1).ToString("yyyy-MM-dd HH:mm:ss");
            paramObj.DateEnd = DateTime.Today.AddDays(1).ToString("yyyy-MM-dd HH:mm:ss");

            // Same window as GetReOrgAppealMissionsAsync, fetched raw so the body can be
            // deserialized here.
            var response = await ExecuteOperationAsync(logger, subUrl, paramObj, rawResponse: true);

            // The body must be a JSON array of missions. An HTML body makes DeserializeObject
            // throw, and an empty body deserializes to null, which then makes Count throw.
            var allItems = JsonConvert.DeserializeObject<GetReOrgAppealMissionsResponse[]>(response.ResponseContent);
            // Counts missions with at least one per-org entry whose StatusCode equals the string
            // "1"; missions with a null list are skipped. Example: entry lists ["1","2"], ["2"]
            // and null give 1.
            return allItems.Count(x => x.ReOrgAppealMissionForReOrgs != null && x.ReOrgAppealMissionForReOrgs.Any(y => y.StatusCode == "1"));
        }

        #endregion
    }

}
