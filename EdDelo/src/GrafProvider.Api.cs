/*
 * Runs the Graf mode of the provider, where every call goes as a GraphQL request through one
 * GrafClient. LoginAsync creates that client, so it must run before any other method here.
 * RowsAsync fills a named template from Queries and returns the rows under the alias r. CallAsync
 * turns an object's properties into a mutation and returns its messageData. Every response is
 * passed to ErrorsProcessor first, so a server error becomes an EosException rather than a partly
 * read result.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace EdDelo
{
    /// <summary>
    /// Режим Graf: вход, запросы GraphQL и мутации к серверу СЭД.
    /// </summary>
    public sealed partial class GrafProvider
    {
        protected override string MinVersion => "1.0";

        public override async Task LoginAsync(string useOfficeIni, string server, string owner, string user, string password)
        {
            // The trailing slashes are trimmed so that appending "/files" gives one separator: a
            // server value ending in "/" still yields "<server>/files".
            CoreHost.BaseUrl = server.TrimEnd('/');
            baseUrl = CoreHost.BaseUrl + "/files";
            _grClient = new GrafClient(CoreHost.BaseUrl, user, password);
            // This first request also checks the credentials. If the server reports errors,
            // ProcessRequestErrors throws before ActiveUser and the DB_ fields are set.
            var resp = await _grClient.PostQueryAsync("{info:getSystemInfo{dbOwner,dbVersion}}");
            ErrorsProcessor.ProcessRequestErrors(resp);
            var r = (JObject)resp["data"];
            ActiveUser = new DeloUser { Login = user };
            DB_SERVER = CoreHost.BaseUrl;
            DB_OWNER = S(r, "info.dbOwner");
            DB_VERSION = S(r, "info.dbVersion");
            await GetIsnOfMainCabinetOfMainCardOfCurrentUserAsync();
        }

        public override async Task<dynamic> ExecuteDynamicAsync(string query) => await _grClient.PostQueryAsync(query);

        /// <summary>
        /// Walks down from data by taking the first property of each object, or the first element
        /// of each array, until it reaches a token with no children. For
        /// {"data":{"info":{"dbOwner":"X"}}} it goes data, then info, then dbOwner and converts "X"
        /// to T. JSON null gives default(T). So does an empty object or array, because it is not a
        /// JValue.
        /// </summary>
        public override async Task<T> ExecuteScalarAsync<T>(string query)
        {
            var resp = await _grClient.PostQueryAsync(query);
            ErrorsProcessor.ProcessRequestErrors(resp);
            var t = resp["data"];
            while (t != null && t.HasValues) t = t is JObject o ? o.Properties().First().Value : t.First;
            return t is JValue v && v.Type != JTokenType.Null ? v.ToObject<T>() : default(T);
        }

        public async Task<string> UnloadFileV2Async(int rcIsn, int fileIsn, string targetFolder)
        {
            _needDownloadFile = true;
            var res = await DownloadFile(rcIsn, fileIsn, targetFolder, false);
            // If the download reports Success but left no content, the error text is
            // Msgs.ErrorOnDownload. Otherwise the message returned by DownloadFile is used.
            if (res != Msgs.Success || DownloadedContent == null) throw new Exception(res == Msgs.Success ? Msgs.ErrorOnDownload : res);
            // The file goes into _deloTargets under the downloaded name. File.WriteAllBytes
            // replaces a file that is already there.
            var path = Path.Combine(_deloTargets, DownloadedFileName);
            File.WriteAllBytes(path, DownloadedContent);
            return path;
        }

        public Task ViewRcAsync(int isn) => ViewPrjAsync(isn);

        /// <summary>
        /// Each "&lt;pN&gt;" placeholder is replaced by GrafClient.Lit of args[N], at every place
        /// it occurs. In OrganizNameOrAcr, for example, both copies of &lt;p0&gt; get the same
        /// value. A name missing from Queries throws KeyNotFoundException. Placeholders that get no
        /// argument stay in the text as they are.
        /// </summary>
        protected internal override async Task<JObject[]> RowsAsync(string name, params object[] args)
        {
            var q = Queries[name];
            for (int i = 0; i < args.Length; i++) q = q.Replace("<p" + i + ">", GrafClient.Lit(args[i]));
            var resp = await _grClient.PostQueryAsync(q);
            ErrorsProcessor.ProcessRequestErrors(resp);
            var r = resp["data"]?["r"];
            // Paged queries give {items:[...]} and return all their items. Single-record queries
            // such as getDocRc give one object, which becomes a one-element array. Null or
            // anything else gives an empty array.
            if (r is JObject o && o["items"] is JArray items) return items.Cast<JObject>().ToArray();
            return r is JObject one ? new[] { one } : new JObject[0];
        }

        /// <summary>
        /// Each public property of args becomes "name:literal" inside data. For new { dgDCode,
        /// orderNum } the data part is {dgDCode:...,orderNum:...}, so the property names must match
        /// the server's input fields. A null args throws NullReferenceException.
        /// </summary>
        protected internal override async Task<JObject> CallAsync(string op, object args)
        {
            var data = string.Join(",", args.GetType().GetProperties().Select(p => p.Name + ":" + GrafClient.Lit(p.GetValue(args))));
            var resp = await _grClient.PostQueryAsync("mutation{" + op + "(input:{clientMutationId:\"" + op + "\",data:{" + data + "}})"
                + "{success,clientMutationId,message,messageCode,messageData,systemMessage}}");
            ErrorsProcessor.ProcessRequestErrors(resp);
            var payload = resp["data"]?[op];
            // ProcessObjErrors throws when the payload is missing or success is not true, so
            // payload is non-null on the next line.
            ErrorsProcessor.ProcessObjErrors(payload);
            var md = payload["messageData"];
            // messageData may come as an object or as a JSON string, and a string is parsed. Any
            // other value, null included, gives an empty JObject, so callers must handle fields
            // that are absent.
            return md is JObject mo ? mo : md?.Type == JTokenType.String ? JObject.Parse((string)md) : new JObject();
        }

        /// <summary>
        /// The region field set shared by the correspondent, author and citizen queries, so they
        /// all read it in one shape.
        /// </summary>
        const string Region = "region{isnNode,due,classifName,codOkato}";
        /// <summary>
        /// Builds a paged query aliased as r that filters one field for equality with &lt;p0&gt;.
        /// ByIsn("contactsPg","isnOrganiz","phone") gives
        /// "{r:contactsPg(first:1000,filter:{isnOrganiz:{equal:{value:&lt;p0&gt;}}}){items{phone}}}".
        /// At most 1000 rows come back.
        /// </summary>
        static string ByIsn(string pg, string field, string items) => "{r:" + pg + "(first:1000,filter:{" + field + ":{equal:{value:<p0>}}}){items{" + items + "}}}";

        /// <summary>
        /// Templates looked up by RowsAsync. Each aliases its root field as r, which is the only
        /// name RowsAsync reads. GetClassifItemsAsync builds keys as "Vocabulary" plus a kind name,
        /// so VocabularyCategory must keep that prefix.
        /// </summary>
        static readonly Dictionary<string, string> Queries = new Dictionary<string, string>
        {
            ["FlatRc"] = "{r:getDocRc(isnDoc:<p0>){isnDoc,freeNum,docDate,kindDoc,planDate,factDate,annotat,note,collective,anonim,cardReg{due}}}",
            ["RefLinks"] = ByIsn("refLinksPg", "isnDoc", "isnLinkedDoc,linkCl{classifName,linkCategory}"),
            ["Rubrics"] = ByIsn("refRubricsPg", "isnRefDoc", "rubricCl{isnNode,due,rubricCode,classifName}"),
            ["Whos"] = ByIsn("refWhosPg", "isnRefDoc", "department{isnNode,surname,lastName,firstName,middleName,duty}"),
            ["DepartmentByDue"] = ByIsn("departmentsPg", "due", "isnNode,surname,lastName,firstName,middleName,duty"),
            ["RefSend"] = "{r:getRefSend(isnRefSend:<p0>){isnRefSend,isnRefDoc,isnContact,sendPerson,isnDelivery,note,isnAddrCategory}}",
            ["Corresps"] = ByIsn("refCorrespsPg", "isnDoc", "korrespSign,organizCl{isnNode,classifName,inn,zipcode,address,eMail,note," + Region + "}"),
            ["Contacts"] = ByIsn("contactsPg", "isnOrganiz", "phone"),
            ["Authors"] = ByIsn("refLettersPg", "isnDoc", "citizen{isnCitizen,citizenSurname,zipcode,citizenAddr,inn,eMail,phone,note,addrCategoryCl{classifName}," + Region + "}"),
            ["CitizenStatuses"] = ByIsn("citizenStatusesPg", "isnCitizen", "citstatusCl{note}"),
            ["Resolutions"] = ByIsn("resolutionsPg", "isnRefDoc", "isnResolution,note,weight,factDate"),
            ["Replies"] = ByIsn("repliesPg", "isnResolution", "isnReply,factDate,mainFlag,orderExec,stationK{classifName},executor{surname}"),
            ["ReplyFiles"] = ByIsn("replyFilesPg", "isnReply", "description,sigCount"),
            ["Signs"] = ByIsn("docSignsPg", "isnDoc", "person{surname}"),
            ["DocGroupAr"] = "{r:docgroupArsPg(first:1,filter:{and:[{isnDocgroup:{equal:{value:<p0>}}},{apiName:{equal:{value:<p1>}}}]}){items{apiName}}}",
            ["OrganizUnp"] = "{r:organizClsPg(first:1000,filter:{and:[{inn:{equal:{value:<p0>}}},{deleted:{lessOrEqual:{value:<p1>}}}]}){items{due,classifName,inn,deleted}}}",
            ["OrganizNameOrAcr"] = "{r:organizClsPg(first:1000,filter:{and:[{or:[{classifName:{contains:{value:<p0>}}},{acronym:{contains:{value:<p0>}}}]},{deleted:{lessOrEqual:{value:<p1>}}}]}){items{due,classifName,inn,deleted}}}",
            ["Organizполное_название"] = "{r:organizClsPg(first:1000,filter:{and:[{fullname:{equal:{value:<p0>}}},{deleted:{lessOrEqual:{value:<p1>}}}]}){items{due,classifName,inn,deleted}}}",
            ["OrganizTree"] = "{r:organizClsPg(first:5000,filter:{deleted:{equal:{value:0}}}){items{isnNode,due,classifName,inn,isNode}}}",
            ["Nomencl"] = "{r:nomenclClsPg(first:1000){items{isnLclassif,classifName}}}",
            ["VocabularyCategory"] = "{r:addrCategoryClsPg(first:1000){items{isnLclassif,classifName}}}",
            ["Delivery"] = "{r:deliveryClsPg(first:1000){items{isnLclassif,classifName}}}",
            ["Links"] = "{r:linkClsPg(first:1000){items{isnLclassif,classifName,backLink}}}",
            ["CitizensBySurname"] = "{r:citizensPg(first:1000,filter:{citizenSurname:{contains:{value:<p0>}}}){items{isnCitizen,citizenSurname,note," + Region + "}}}",
            ["CitizensByFioOrNote"] = "{r:citizensPg(first:1000,filter:{or:[{citizenSurname:{contains:{value:<p0>}}},{note:{contains:{value:<p0>}}}]}){items{isnCitizen,citizenSurname,note," + Region + "}}}",
        };
    }
}
