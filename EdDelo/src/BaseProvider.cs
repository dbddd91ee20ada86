/*
 * Defines the shared half of the document-system providers and the HTTP client used in Graf mode.
 * A derived class logs in, fills the DB_* properties and implements RowsAsync and CallAsync. The
 * card-reading methods here ask RowsAsync for rows of a named query and map them to models through
 * the V/N/S/I/NI/D path helpers. Rows can come nested (GraphQL) or flat with dotted column names
 * (SQL), and the same code reads both. Several readers start another RowsAsync call for each row
 * they get, so the number of queries grows with the data. GrafClient sends Basic-authenticated
 * requests under "/api/" of the server, and Lit formats values for GraphQL query text.
 */
using EdDelo.HttpModels;
using EdExtensions;
using EdModels;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace EdDelo
{
    /// <summary>
    /// Общая часть провайдеров СЭД: вход, версии, чтение РК по именованным запросам режима
    /// (строки с одинаковыми именами полей в обоих режимах), вызов процедур/мутаций.
    /// </summary>
    public abstract class BaseProvider
    {
        /// <summary>
        /// All three helpers are built once per provider and receive this instance. The properties
        /// that hold them are get-only, so they cannot be swapped after construction.
        /// </summary>
        protected BaseProvider()
        {
            StoredProcedures = new StoredProcedures(this);
            Vocabularies = new Vocabularies(this);
            MutationsCL = new MutationsCL(this);
        }

        /// <summary>
        /// These are set by the derived LoginAsync and stay null until then. CheckVersions reads
        /// DB_VERSION, so it is meaningful only after login.
        /// </summary>
        public string DB_SERVER { get; protected set; }
        public string DB_OWNER { get; protected set; }
        public string DB_VERSION { get; protected set; }
        public DeloUser ActiveUser { get; protected set; }
        /// <summary>
        /// In DirectProvider this stays 0 when the user has no home cabinet row, because
        /// FirstOrDefault over ints yields 0.
        /// </summary>
        public int IsnOfMainCabinetOfMainCardOfCurrentUser { get; protected set; }
        public StoredProcedures StoredProcedures { get; }
        public Vocabularies Vocabularies { get; }
        public MutationsCL MutationsCL { get; }

        /// <summary>
        /// Наименьшая поддерживаемая версия СЭД (DB_VERSION).
        /// </summary>
        protected abstract string MinVersion { get; }

        public abstract Task LoginAsync(string useOfficeIni, string server, string owner, string user, string password);
        /// <summary>
        /// The short overload passes null for both the ini option and the owner. In DirectProvider
        /// a null owner becomes a connection string with no initial catalog.
        /// </summary>
        public Task LoginAsync(string server, string user, string password) => LoginAsync(null, server, null, user, password);

        public void CheckVersions()
        {
            // The flag skips the check entirely. Otherwise a DB_VERSION that compares lower than
            // MinVersion stops the caller with an exception.
            if (!CustomStorageFlags.HideSedVersionIncompatibility && new AppVersionInfo(DB_VERSION).CompareTo(new AppVersionInfo(MinVersion)) < 0)
                throw new Exception($"Версия СЭД {DB_VERSION} ниже поддерживаемой {MinVersion}");
        }

        public abstract Task<dynamic> ExecuteDynamicAsync(string query);
        public abstract Task<T> ExecuteScalarAsync<T>(string query);

        /// <summary>
        /// Строки именованного запроса режима; args - значения параметров p0, p1...
        /// </summary>
        protected internal abstract Task<JObject[]> RowsAsync(string name, params object[] args);

        /// <summary>
        /// Процедура (Direct) или мутация (Graf) СЭД; возвращает её результат.
        /// </summary>
        protected internal abstract Task<JObject> CallAsync(string op, object args);

        #region Graf: адреса, клиенты, выгрузка файлов
        /// <summary>
        /// BaseUrl of this host object is never assigned here, so it starts as null.
        /// </summary>
        protected DeloHost CoreHost { get; } = new DeloHost();
        /// <summary>
        /// Адрес файловой службы (список файлов РК и выгрузка файла, ответы XML).
        /// </summary>
        protected string baseUrl;
        /// <summary>
        /// Null until a derived class creates it. GetClient and API_GraphDocLoadFile dereference it
        /// without a check.
        /// </summary>
        protected GrafClient _grClient;
        /// <summary>
        /// GetClient appends one '/' on every call, and nothing here clears it.
        /// </summary>
        protected StringBuilder _deloPathNav = new StringBuilder();
        protected string _deloTargets;
        protected bool _needDownloadFile;
        public byte[] DownloadedContent { get; protected set; }
        public string DownloadedFileName { get; protected set; }

        /// <summary>
        /// Returns the one shared HttpClient as an already completed task. The only other effect is
        /// the extra '/' in _deloPathNav.
        /// </summary>
        protected Task<HttpClient> GetClient()
        {
            _deloPathNav.Append('/');
            return Task.FromResult(_grClient.Http);
        }

        protected Task<(string result, string targetDownloadFolder)> GetTargetFolder(string targetFolder, bool addGuidFolder, ParamsTargetFolder p)
        {
            // A null or empty target falls back to the temp storage path. With addGuidFolder, each
            // call gets a fresh subfolder, so repeated downloads never collide.
            var folder = string.IsNullOrEmpty(targetFolder) ? TempStorageManager.TEMP_PATH : targetFolder;
            if (addGuidFolder) folder = Path.Combine(folder, Guid.NewGuid().ToString());
            // CreateDirectory does nothing if the folder already exists. The method therefore
            // always reports Msgs.Success unless an IO exception is thrown.
            Directory.CreateDirectory(folder);
            ExternalLogger.Write($"Файл {p.fileIsn} -> {folder}", nameof(GetTargetFolder));
            return Task.FromResult((Msgs.Success, folder));
        }

        /// <summary>
        /// Содержимое файла по его идентификатору в хранилище -> DownloadedContent.
        /// </summary>
        protected async Task API_GraphDocLoadFile(int storageId)
        {
            // Cleared first, so a failed request leaves null rather than the bytes of the
            // previously downloaded file.
            DownloadedContent = null;
            // The relative address is resolved against the client's ".../api/" base address. A
            // non-success status is not an error here; it just leaves DownloadedContent null.
            var resp = await _grClient.Http.GetAsync("Файлы/Содержимое?ИД=" + storageId);
            if (resp.IsSuccessStatusCode) DownloadedContent = await resp.Content.ReadAsByteArrayAsync();
        }
        #endregion

        #region Чтение РК
        /// <summary>
        /// SelectToken walks dotted paths through nested GraphQL objects. SQL rows instead carry
        /// flat properties whose names contain dots, such as "cardReg.due". For those, SelectToken
        /// finds nothing and the direct indexer r[path] is the fallback.
        /// </summary>
        internal static JToken V(JObject r, string path) => r.SelectToken(path) ?? r[path];
        /// <summary>
        /// Turns both a missing token and a JSON null into C# null. A database NULL serialized from
        /// a DataTable arrives as a JSON null, so the typed readers below see one case for both.
        /// </summary>
        static JToken N(JObject r, string path) { var t = V(r, path); return t == null || t.Type == JTokenType.Null ? null : t; }
        internal static string S(JObject r, string path) => (string)N(r, path);
        /// <summary>
        /// Missing or null becomes 0. Callers cannot tell "absent" from a real 0; NI keeps that
        /// distinction.
        /// </summary>
        internal static int I(JObject r, string path) => (int?)N(r, path) ?? 0;
        internal static int? NI(JObject r, string path) => (int?)N(r, path);
        internal static DateTime? D(JObject r, string path) => (DateTime?)N(r, path);

        /// <summary>
        /// A null node id means the left-joined region is absent, so the result is null rather than
        /// an empty region. For example, p = "organizCl.region" reads "organizCl.region.isnNode",
        /// ".due", ".classifName" and ".codOkato".
        /// </summary>
        internal static DpRegion Region(JObject r, string p) =>
            NI(r, p + ".isnNode") == null ? null : new DpRegion(I(r, p + ".isnNode"), S(r, p + ".due"), S(r, p + ".classifName"), S(r, p + ".codOkato"));

        /// <summary>
        /// These are the additional-property names fetched for each card when fillAddProps is true.
        /// </summary>
        static readonly string[] ArNames = { "sooperation", "soappealstatusipo" };

        public async Task<DpFlatRc> GetFlatRcAsync(int isn, bool fillAddProps)
        {
            // Only the first row counts, and no row means null. Callers such as GetRefLinksAsync
            // can therefore get a link whose RcLink is null.
            var r = (await RowsAsync("FlatRc", isn)).FirstOrDefault();
            if (r == null) return null;
            var rc = new DpFlatRc
            {
                Isn = I(r, "isnDoc"), RegNumber = S(r, "freeNum"), RegDate = D(r, "docDate") ?? DateTime.MinValue, Kind = (RcType)I(r, "kindDoc"),
                PlanDate = D(r, "planDate"), FactDate = D(r, "factDate"), Contents = S(r, "annotat"), Note = S(r, "note"),
                IsCollective = I(r, "collective") == 1, IsAnonim = I(r, "anonim") == 1, CardRegDue = S(r, "cardReg.due")
            };
            if (fillAddProps)
                foreach (var ar in ArNames)
                {
                    // The cast works only when the concrete provider also implements
                    // IDeloProvider, as DirectProvider does. Each name costs one more query, run
                    // one after another.
                    var v = await ((IDeloProvider)this).GetRcArValueAsync(isn, ar);
                    // Empty or null values are skipped, so AddProps holds only the properties that
                    // actually have a value.
                    if (!string.IsNullOrEmpty(v)) rc.AddProps[ar] = v;
                }
            return rc;
        }

        public Task<DpFlatRc> GetFlatRcSqlAsync(int isn) => GetFlatRcAsync(isn, false);

        /// <summary>
        /// This reads the same full FlatRc row as GetFlatRcAsync and only checks whether the result
        /// set is empty.
        /// </summary>
        public async Task<bool> IsRcExistsAsync(int isn) => (await RowsAsync("FlatRc", isn)).Length > 0;

        /// <summary>
        /// Every linked card is loaded with its additional properties. In DirectProvider, 3 links
        /// cost 1 RefLinks query plus 3 × (1 FlatRc + 2 ArValue) = 10 queries, all sequential.
        /// </summary>
        public async Task<DpRefLink[]> GetRefLinksAsync(int isn)
        {
            var res = new List<DpRefLink>();
            foreach (var r in await RowsAsync("RefLinks", isn))
                res.Add(new DpRefLink
                {
                    RcLink = await GetFlatRcAsync(I(r, "isnLinkedDoc"), true),
                    BackLinkName = S(r, "linkCl.classifName"),
                    BackLinkCategory = (LinkCategory)I(r, "linkCl.linkCategory")
                });
            return res.ToArray();
        }

        public async Task<Rubric_CL[]> GetRubricsAsync(int isn) => (await RowsAsync("Rubrics", isn)).Select(r => new Rubric_CL
        {
            Isn = I(r, "rubricCl.isnNode"), Due = S(r, "rubricCl.due"), Code = S(r, "rubricCl.rubricCode"), Name = S(r, "rubricCl.classifName")
        }).ToArray();

        /// <summary>
        /// The prefix must include its trailing dot. For example, "department." reads
        /// "department.isnNode", and "" reads the bare "isnNode" used by DepartmentByDue rows.
        /// </summary>
        static DpWho Who(JObject r, string p) => new DpWho
        {
            Isn = I(r, p + "isnNode"), Surname = S(r, p + "surname"), LastName = S(r, p + "lastName"),
            FirstName = S(r, p + "firstName"), MiddleName = S(r, p + "middleName"), Position = S(r, p + "duty")
        };

        public async Task<DpWho[]> GetWhosAsync(int isn) => (await RowsAsync("Whos", isn)).Select(r => Who(r, "department.")).ToArray();

        /// <summary>
        /// Returns null when no department has that due.
        /// </summary>
        public async Task<DpWho> GetDepartmentByDueAsync(string due) => (await RowsAsync("DepartmentByDue", due)).Select(r => Who(r, "")).FirstOrDefault();

        /// <summary>
        /// Returns null when no send record matches.
        /// </summary>
        public async Task<RcAddr> GetRefSendByIsnAsync(int isnRefSend) => (await RowsAsync("RefSend", isnRefSend)).Select(r => new RcAddr
        {
            IsnRefSend = I(r, "isnRefSend"), IsnRefDoc = I(r, "isnRefDoc"), IsnContact = NI(r, "isnContact"), SendPerson = S(r, "sendPerson"),
            IsnDelivery = NI(r, "isnDelivery"), Note = S(r, "note"), CategoryIsn = NI(r, "isnAddrCategory")
        }).FirstOrDefault();

        public async Task<DpCorresp[]> GetRcCorrespsAsync(int isn)
        {
            var res = new List<DpCorresp>();
            foreach (var r in await RowsAsync("Corresps", isn))
            {
                var c = new DpCorresp { SignerFaml = S(r, "korrespSign") };
                // The organization is a left join. A correspondent with no organization keeps
                // Organiz null and still gets its signer added.
                if (NI(r, "organizCl.isnNode") != null)
                    c.Organiz = new Organiz_CL
                    {
                        Isn = I(r, "organizCl.isnNode"), Name = S(r, "organizCl.classifName"), UNP = S(r, "organizCl.inn"),
                        PIndex = S(r, "organizCl.zipcode"), Address = S(r, "organizCl.address"), Email = S(r, "organizCl.eMail"),
                        Note = S(r, "organizCl.note"), Region = Region(r, "organizCl.region"),
                        Representatives = (await RowsAsync("Contacts", I(r, "organizCl.isnNode"))).Select(x => new DpContact { Phone = S(x, "phone") }).ToArray()
                    };
                res.Add(c);
            }
            return res.ToArray();
        }

        public async Task<DpAuthor[]> GetRcAuthorsAsync(int isn)
        {
            var res = new List<DpAuthor>();
            foreach (var r in await RowsAsync("Authors", isn))
            {
                var a = new DpAuthor
                {
                    Isn = I(r, "citizen.isnCitizen"), SignerName = S(r, "citizen.citizenSurname"), PIndex = S(r, "citizen.zipcode"),
                    Address = S(r, "citizen.citizenAddr"), UNP = S(r, "citizen.inn"), Email = S(r, "citizen.eMail"), Phone = S(r, "citizen.phone"),
                    Note = S(r, "citizen.note"), Category = S(r, "citizen.addrCategoryCl.classifName"), Region = Region(r, "citizen.region")
                };
                // One statuses query runs per author. If the citizen id is missing, it queries
                // with 0.
                a.Statuses = (await RowsAsync("CitizenStatuses", a.Isn)).Select(s => new DpStatus { Note = S(s, "citstatusCl.note") }).ToArray();
                res.Add(a);
            }
            return res.ToArray();
        }

        public async Task<EdResolution[]> GetRcResolutionsAsync(int isn)
        {
            var res = new List<EdResolution>();
            foreach (var r in await RowsAsync("Resolutions", isn))
            {
                var rs = new EdResolution { Isn = I(r, "isnResolution"), Note = S(r, "note"), Weight = I(r, "weight"), FactDate = D(r, "factDate") };
                var replies = new List<EdReply>();
                // Replies are read per resolution, and reply files per reply. For 2 resolutions
                // with 3 replies each, that is 1 + 2 + 6 = 9 queries.
                foreach (var p in await RowsAsync("Replies", rs.Isn))
                    replies.Add(new EdReply
                    {
                        FactDate = D(p, "factDate"), Main = I(p, "mainFlag") == 1, OrderExec = I(p, "orderExec"),
                        StationK = new NamedItem { Name = S(p, "stationK.classifName") },
                        Executor = new NamedItem { Surname = S(p, "executor.surname") },
                        Files = (await RowsAsync("ReplyFiles", I(p, "isnReply"))).Select(f => new ReplyFile { Description = S(f, "description"), SigCount = I(f, "sigCount") }).ToArray()
                    });
                rs.Replies = replies.ToArray();
                res.Add(rs);
            }
            return res.ToArray();
        }

        /// <summary>
        /// The two values become p0 and p1 of the DocGroupAr query. Any matching row means true.
        /// </summary>
        public async Task<bool> IsDocGroupContainsArAsync(int dgIsn, string arApiName) => (await RowsAsync("DocGroupAr", dgIsn, arApiName)).Length > 0;

        public async Task<List<OrganizModel>> GetOrganizationListV2Async(IEdLogger logger, SearchCondition condition, string value, bool withDeleted, string caller)
        {
            logger?.Write($"Поиск организаций ({condition}): {value}", caller);
            // The query name is "Organiz" plus the enum member name; for example,
            // SearchCondition.Unp gives "OrganizUnp", so a provider must define a query for each
            // member. withDeleted is sent as 1 or 0. DirectProvider filters with "DELETED <= @p1",
            // so 0 keeps only rows with DELETED at most 0.
            return (await RowsAsync("Organiz" + condition, value, withDeleted ? 1 : 0))
                .Select(r => new OrganizModel { DCode = S(r, "due"), Name = S(r, "classifName"), Inn = S(r, "inn"), Deleted = I(r, "deleted") == 1 }).ToList();
        }

        public async Task<NomenclModel> SelectNomenclAsync()
        {
            var items = (await RowsAsync("Nomencl")).Select(r => new ClassifItem { Isn = I(r, "isnLclassif"), Name = S(r, "classifName") }).ToArray();
            // The picker's result may hold several items; only the first is used. An empty pick
            // returns null.
            var sel = ClassifPicker.Pick("Номенклатура", items).FirstOrDefault();
            return sel == null ? null : new NomenclModel { ISN_LCLASSIF = sel.Isn };
        }

        /// <summary>
        /// The three reads run one after another. PersonSign is the first signer's surname, or null
        /// when the card has no signs.
        /// </summary>
        internal async Task<EosRc> GetEosRcAsync(int isn) => new EosRc
        {
            Corresp = await GetRcCorrespsAsync(isn),
            Author = (await GetRcAuthorsAsync(isn)).Select(a => new EosAuthor { Citizen = new NamedItem { Name = a.SignerName } }).ToArray(),
            PersonSign = (await RowsAsync("Signs", isn)).Select(r => new NamedItem { Name = S(r, "person.surname") }).FirstOrDefault()
        };
        #endregion
    }

    public class DeloHost
    {
        public string BaseUrl { get; set; }
    }

    /// <summary>
    /// Тексты результатов выгрузки и сообщения пользователю.
    /// </summary>
    internal static class Msgs
    {
        /// <summary>
        /// Returned as the status by GetTargetFolder and by GetResponseResult whenever a response
        /// arrives.
        /// </summary>
        public const string Success = "OK";
        public const string OperationCanceled = "Операция отменена";
        public const string ErrorOnDownload = "Ошибка при получении файла";
        public static void ShowError(string text) => text.ShowError();
        public static void ShowInfo(string text) => text.ShowInfo();
    }

    /// <summary>
    /// HTTP-клиент сервера СЭД (режим Graf): GraphQL и адреса /api/.
    /// </summary>
    public class GrafClient
    {
        public GrafClient(string serverUrl, string user, string password)
        {
            Http = new HttpClient { BaseAddress = new Uri(serverUrl.TrimEnd('/') + "/api/") };
            // Each request carries Basic credentials: "user:password" encoded as UTF-8 and then
            // Base64.
            Http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic",
                Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + password)));
        }

        public HttpClient Http { get; }

        public async Task<JObject> PostQueryAsync(string query)
        {
            // The query text is sent as a JSON object with a single "query" property.
            var body = new StringContent(JsonConvert.SerializeObject(new { query }), Encoding.UTF8, "application/json");
            var resp = await Http.PostAsync("graphql", body);
            // Only 401 gets a dedicated credentials message.
            if (resp.StatusCode == HttpStatusCode.Unauthorized) throw new EosException((int)HttpStatusCode.Unauthorized, "Неверный логин или пароль СЭД");
            var text = await resp.Content.ReadAsStringAsync();
            // An error status whose body starts with "{" is still parsed and returned, so GraphQL
            // error JSON reaches the caller. Other error bodies throw with the status code.
            if (!resp.IsSuccessStatusCode && !text.StartsWith("{")) throw new EosException((int)resp.StatusCode, "Ошибка сервера СЭД: " + resp.StatusCode);
            return JObject.Parse(text);
        }

        /// <summary>
        /// GET адреса /api/: текст ответа, код HTTP и Msgs.Success, Msgs.OperationCanceled или текст ошибки.
        /// </summary>
        public async Task<(string, HttpStatusCode, string)> GetResponseResult(string relativeUrl, string caller)
        {
            try
            {
                var resp = await Http.GetAsync(relativeUrl);
                // Any received response, including 4xx or 5xx, is reported as Msgs.Success.
                // Callers must check the returned status code.
                return (await resp.Content.ReadAsStringAsync(), resp.StatusCode, Msgs.Success);
            }
            catch (TaskCanceledException)
            {
                // A timeout or cancellation surfaces as TaskCanceledException and is mapped to
                // RequestTimeout with a null body.
                return (null, HttpStatusCode.RequestTimeout, Msgs.OperationCanceled);
            }
            catch (Exception ex)
            {
                ExternalLogger.Write(ex.GetRootMessage(), caller);
                // Any other failure is logged and reported as 503, with the root exception message
                // as the status text.
                return (null, HttpStatusCode.ServiceUnavailable, ex.GetRootMessage());
            }
        }

        /// <summary>
        /// Значение для текста запроса GraphQL.
        /// </summary>
        public static string Lit(object v)
        {
            // Case order matters. A string and a byte[] are both IEnumerable, so they must be
            // matched before the collection case or they would become arrays. For example,
            // Lit(new[] { 1, 2 }) gives "[1,2]", and the default case formats 1.5 as "1.5" in
            // every culture.
            switch (v)
            {
                case null: return "null";
                case bool b: return b ? "true" : "false";
                case string s: return JsonConvert.SerializeObject(s);
                case DateTime d: return JsonConvert.SerializeObject(d.ToString("s"));
                case byte[] bytes: return JsonConvert.SerializeObject(Convert.ToBase64String(bytes));
                case System.Collections.IEnumerable e: return "[" + string.Join(",", e.Cast<object>().Select(Lit)) + "]";
                default: return Convert.ToString(v, CultureInfo.InvariantCulture);
            }
        }
    }
}
