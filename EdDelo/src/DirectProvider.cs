/*
 * Implements the provider over direct SQL Server access. LoginAsync stores a connection string and
 * then fills the version, user and cabinet through queries. Every database call goes through Use,
 * which opens a fresh connection, binds positional @p0, @p1… parameters and disposes everything
 * afterwards. RowsAsync looks up a SQL text in Queries by name and serializes the resulting
 * DataTable to JObjects. Bracketed column aliases such as [organizCl.isnNode] give each row the
 * dotted names that BaseProvider's readers look up. CallAsync runs a stored procedure instead,
 * binding the properties of an argument object by name and turning failures and negative return
 * codes into EosException.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace EdDelo
{
    /// <summary>
    /// Режим Direct: SQL к БД СЭД (SQL Server); изменения - хранимыми процедурами СЭД.
    /// Столбцы запросов названы как поля GraphQL, чтобы строки читались общим кодом BaseProvider.
    /// </summary>
    public sealed class DirectProvider : BaseProvider, IDeloProvider
    {
        /// <summary>
        /// Set only by LoginAsync; every call through Use needs it.
        /// </summary>
        string _connStr;

        protected override string MinVersion => "10.0";

        public override async Task LoginAsync(string useOfficeIni, string server, string owner, string user, string password)
        {
            // Uses SQL Server authentication. The owner is the database name, and useOfficeIni is
            // ignored. This line must come first, because the queries below depend on it.
            _connStr = new SqlConnectionStringBuilder { DataSource = server, InitialCatalog = owner, UserID = user, Password = password }.ConnectionString;
            DB_SERVER = server;
            DB_OWNER = owner;
            // DB_VERSION here is the SQL Server ProductVersion string.
            DB_VERSION = await ExecuteScalarAsync<string>("select cast(SERVERPROPERTY('ProductVersion') as varchar(32))");
            // The login name comes from SUSER_SNAME, which is then matched against
            // USER_CL.ORACLE_ID in the MainCabinet query.
            ActiveUser = new DeloUser { Login = await ExecuteScalarAsync<string>("select SUSER_SNAME()") };
            IsnOfMainCabinetOfMainCardOfCurrentUser = (await RowsAsync("MainCabinet", ActiveUser.Login)).Select(r => I(r, "isnCabinet")).FirstOrDefault();
        }

        async Task<T> Use<T>(string sql, Func<SqlCommand, Task<T>> run, params object[] args)
        {
            using (var cn = new SqlConnection(_connStr))
            using (var cmd = new SqlCommand(sql, cn))
            {
                for (int i = 0; i < args.Length; i++) cmd.Parameters.AddWithValue("@p" + i, args[i] ?? DBNull.Value);
                await cn.OpenAsync();
                return await run(cmd);
            }
        }

        static async Task<DataTable> Table(SqlCommand cmd)
        {
            var dt = new DataTable();
            // The whole result set is loaded into memory, and the reader is closed before
            // returning. That lets CallAsync read the return value afterwards.
            using (var rd = await cmd.ExecuteReaderAsync()) dt.Load(rd);
            return dt;
        }

        /// <summary>
        /// Null or DBNull gives default(T). For a nullable T, the conversion targets the underlying
        /// type; for example, Conv&lt;int?&gt; of a boxed long 5 gives 5.
        /// </summary>
        static T Conv<T>(object v) => v == null || v is DBNull ? default(T) : (T)Convert.ChangeType(v, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T));

        /// <summary>
        /// The returned dynamic is the loaded DataTable.
        /// </summary>
        public override async Task<dynamic> ExecuteDynamicAsync(string query) => await Use(query, Table);

        /// <summary>
        /// ExecuteScalar yields null when there is no row, which Conv turns into default(T).
        /// </summary>
        public override async Task<T> ExecuteScalarAsync<T>(string query) => Conv<T>(await Use(query, c => c.ExecuteScalarAsync()));

        public Task<int> ExecuteNonQueryAsync(string sql) => Use(sql, c => c.ExecuteNonQueryAsync());

        /// <summary>
        /// Запрос с параметрами @p0, @p1, ...
        /// </summary>
        public Task<DataTable> QueryAsync(string sql, params object[] args) => Use(sql, Table, args);

        protected internal override async Task<JObject[]> RowsAsync(string name, params object[] args)
            => JArray.FromObject(await Use(Queries[name], Table, args)).Cast<JObject>().ToArray();

        protected internal override Task<JObject> CallAsync(string op, object args) => Use(op, async cmd =>
        {
            cmd.CommandType = CommandType.StoredProcedure;
            foreach (var p in args.GetType().GetProperties())
            {
                var v = p.GetValue(args);
                cmd.Parameters.AddWithValue("@" + p.Name, v is string[] a ? string.Join("|", a) : v ?? DBNull.Value);
            }
            // The return value is filled only after the reader closes, which Table ensures before
            // the code check below.
            var ret = cmd.Parameters.Add("@RETURN_VALUE", SqlDbType.Int);
            ret.Direction = ParameterDirection.ReturnValue;
            DataTable dt;
            try { dt = await Table(cmd); }
            catch (SqlException ex) { throw new EosException(ex.Number, ex.Message, ex); }
            // A negative return code counts as failure, even though no SqlException was raised.
            if (ret.Value is int code && code < 0) throw new EosException(code, $"Процедура СЭД {op} вернула ошибку {code}");
            // Only the first result row is returned. A procedure that returns no rows yields an
            // empty JObject, not null.
            return dt.Rows.Count > 0 ? (JObject)JArray.FromObject(dt)[0] : new JObject();
        });

        public async Task<string> GetRcArValueAsync(int rcIsn, string arName)
            => Conv<string>(await Use(Queries["ArValue"], c => c.ExecuteScalarAsync(), rcIsn, arName));

        public async Task<RcFileInfo[]> GetFileListAsync(int rcIsn, bool fillSigContent)
        {
            var res = new List<RcFileInfo>();
            foreach (var r in await RowsAsync("Files", rcIsn))
            {
                var f = new RcFileInfo { Isn = I(r, "isnRefFile"), Filename = S(r, "description"), Filetype = S(r, "fileType"), Filecomm = S(r, "note"), Size = I(r, "fileSize") };
                // One signature query runs per file. The signature text is fetched in the query
                // but kept only when fillSigContent is true.
                f.Sigs = (await RowsAsync("FileSigns", f.Isn)).Select(s => new RkFileSign
                {
                    Isn = I(s, "isnFileSign"), SignKindIsn = I(s, "isnSignKind"), FullSignerStr = S(s, "signer"), Content = fillSigContent ? S(s, "signText") : null
                }).ToArray();
                res.Add(f);
            }
            return res.ToArray();
        }

        public async Task<string> UnloadFileAsync(int rcIsn, int fileIsn, string targetFolder, bool addGuidFolder = true)
        {
            var r = (await RowsAsync("FileContent", rcIsn, fileIsn)).FirstOrDefault();
            // Returns null when the file does not belong to that card.
            if (r == null) return null;
            var folder = addGuidFolder ? Path.Combine(targetFolder, Guid.NewGuid().ToString()) : targetFolder;
            Directory.CreateDirectory(folder);
            // GetFileName drops any directory part of the stored description, so the file always
            // lands directly in folder. An existing file with the same name is overwritten.
            var path = Path.Combine(folder, Path.GetFileName(S(r, "description")));
            // The binary column reaches the JObject as a base64 string, and the byte[] conversion
            // of the token decodes it.
            File.WriteAllBytes(path, (byte[])V(r, "contents"));
            return path;
        }

        /// <summary>
        /// Writes straight into targetFolder with no unique subfolder, so two files with the same
        /// name overwrite each other.
        /// </summary>
        public Task<string> UnloadFileV2Async(int rcIsn, int fileIsn, string targetFolder) => UnloadFileAsync(rcIsn, fileIsn, targetFolder, false);

        /// <summary>
        /// Заглушка настольного клиента СЭД: в режиме Direct РК открывает сам клиент СЭД, которого здесь нет,
        /// поэтому пользователю сообщается, что РК открывается в СЭД.
        /// </summary>
        public Task ViewRcAsync(int isn)
        {
            Msgs.ShowInfo("РК открывается в СЭД (в его настольном клиенте)");
            return Task.CompletedTask;
        }

        /// <summary>
        /// Format template for region columns. For example, prefix "organizCl." gives aliases like
        /// [organizCl.region.isnNode], which BaseProvider.Region reads with the path
        /// "organizCl.region".
        /// </summary>
        const string Region = "g.ISN_NODE [{0}region.isnNode], g.DUE [{0}region.due], g.CLASSIF_NAME [{0}region.classifName], g.COD_OKATO [{0}region.codOkato]";
        /// <summary>
        /// Format template for department columns. The prefix is "department." for REF_WHO rows and
        /// "" for a bare department lookup, matching the prefixes that Who reads.
        /// </summary>
        const string Dep = "d.ISN_NODE [{0}isnNode], d.SURNAME [{0}surname], d.LAST_NAME [{0}lastName], d.FIRST_NAME [{0}firstName], d.MIDDLE_NAME [{0}middleName], d.DUTY [{0}duty]";
        const string Org = "select DUE due, CLASSIF_NAME classifName, INN inn, DELETED deleted from ORGANIZ_CL where DELETED <= @p1 and ";

        /// <summary>
        /// Keys are the names that RowsAsync and its callers look up. The "Organiz…" keys must
        /// equal "Organiz" plus a SearchCondition member name. Search values are concatenated with
        /// '%' inside SQL as parameters, not as literal text.
        /// </summary>
        static readonly Dictionary<string, string> Queries = new Dictionary<string, string>
        {
            ["MainCabinet"] = "select top 1 c.ISN_CABINET isnCabinet from USER_CL u join USER_CARD k on k.ISN_LCLASSIF = u.ISN_LCLASSIF and k.HOME_CARD = 1 "
                + "join USER_CABINET c on c.ISN_LCLASSIF = u.ISN_LCLASSIF and c.DUE = k.DUE and c.HOME_CABINET = 1 where u.ORACLE_ID = @p0",
            ["ArValue"] = "select VALUE from AR_RC_VALUE where ISN_DOC = @p0 and API_NAME = @p1",
            ["Files"] = "select ISN_REF_FILE isnRefFile, DESCRIPTION description, FILE_TYPE fileType, NOTE note, FILE_SIZE fileSize from REF_FILE where ISN_REF_DOC = @p0 order by ORDERNUM",
            ["FileSigns"] = "select ISN_FILE_SIGN isnFileSign, ISN_SIGN_KIND isnSignKind, SIGNER signer, SIGN_TEXT signText from FILE_SIGN where ISN_REF_FILE = @p0",
            ["FileContent"] = "select DESCRIPTION description, CONTENTS contents from REF_FILE where ISN_REF_DOC = @p0 and ISN_REF_FILE = @p1",
            ["FlatRc"] = "select r.ISN_DOC isnDoc, r.FREE_NUM freeNum, r.DOC_DATE docDate, r.KIND_DOC kindDoc, r.PLAN_DATE planDate, r.FACT_DATE factDate, r.ANNOTAT annotat, "
                + "r.NOTE note, r.COLLECTIVE collective, r.ANONIM anonim, d.DUE [cardReg.due] from DOC_RC r left join DEPARTMENT d on d.ISN_NODE = r.ISN_CARD_REG where r.ISN_DOC = @p0",
            ["RefLinks"] = "select r.ISN_LINKED_DOC isnLinkedDoc, l.CLASSIF_NAME [linkCl.classifName], l.LINK_CATEGORY [linkCl.linkCategory] "
                + "from REF_LINK r join LINK_CL l on l.ISN_LCLASSIF = r.ISN_CLLINK where r.ISN_DOC = @p0 order by r.ISN_REF_LINK",
            ["Rubrics"] = "select c.ISN_NODE [rubricCl.isnNode], c.DUE [rubricCl.due], c.RUBRIC_CODE [rubricCl.rubricCode], c.CLASSIF_NAME [rubricCl.classifName] "
                + "from REF_RUBRIC r join RUBRIC_CL c on c.DUE = r.DUE_RUBRIC where r.ISN_REF_DOC = @p0",
            ["Whos"] = "select " + string.Format(Dep, "department.") + " from REF_WHO w join DEPARTMENT d on d.DUE = w.DUE_PERSON where w.ISN_REF_DOC = @p0",
            ["DepartmentByDue"] = "select " + string.Format(Dep, "") + " from DEPARTMENT d where d.DUE = @p0",
            ["RefSend"] = "select ISN_REF_SEND isnRefSend, ISN_REF_DOC isnRefDoc, ISN_CONTACT isnContact, SEND_PERSON sendPerson, ISN_DELIVERY isnDelivery, NOTE note, "
                + "ISN_ADDR_CATEGORY isnAddrCategory from REF_SEND where ISN_REF_SEND = @p0",
            ["Corresps"] = "select r.KORRESP_SIGN korrespSign, o.ISN_NODE [organizCl.isnNode], o.CLASSIF_NAME [organizCl.classifName], o.INN [organizCl.inn], "
                + "o.ZIPCODE [organizCl.zipcode], o.ADDRESS [organizCl.address], o.E_MAIL [organizCl.eMail], o.NOTE [organizCl.note], " + string.Format(Region, "organizCl.")
                + " from REF_CORRESP r left join ORGANIZ_CL o on o.DUE = r.DUE_ORGANIZ left join REGION_CL g on g.ISN_NODE = o.ISN_REGION where r.ISN_DOC = @p0",
            ["Contacts"] = "select PHONE phone from CONTACT where ISN_ORGANIZ = @p0",
            ["Authors"] = "select c.ISN_CITIZEN [citizen.isnCitizen], c.CITIZEN_SURNAME [citizen.citizenSurname], c.ZIPCODE [citizen.zipcode], c.CITIZEN_ADDR [citizen.citizenAddr], "
                + "c.INN [citizen.inn], c.E_MAIL [citizen.eMail], c.PHONE [citizen.phone], c.NOTE [citizen.note], a.CLASSIF_NAME [citizen.addrCategoryCl.classifName], "
                + string.Format(Region, "citizen.") + " from REF_LETTER r join CITIZEN c on c.ISN_CITIZEN = r.ISN_CITIZEN left join ADDR_CATEGORY_CL a on a.ISN_LCLASSIF = c.ISN_ADDR_CATEGORY "
                + "left join REGION_CL g on g.ISN_NODE = c.ISN_REGION where r.ISN_DOC = @p0",
            ["CitizenStatuses"] = "select s.NOTE [citstatusCl.note] from CITIZEN_STATUS c join CITSTATUS_CL s on s.ISN_NODE = c.ISN_STATUS where c.ISN_CITIZEN = @p0",
            ["Resolutions"] = "select ISN_RESOLUTION isnResolution, NOTE note, WEIGHT weight, FACT_DATE factDate from RESOLUTION where ISN_REF_DOC = @p0",
            ["Replies"] = "select r.ISN_REPLY isnReply, r.FACT_DATE factDate, r.MAIN_FLAG mainFlag, r.ORDER_EXEC orderExec, s.CLASSIF_NAME [stationK.classifName], "
                + "d.SURNAME [executor.surname] from REPLY r left join STATION_K_CL s on s.ISN_LCLASSIF = r.ISN_STATION_K "
                + "left join DEPARTMENT d on d.DUE = r.DUE_EXECUTOR where r.ISN_RESOLUTION = @p0",
            ["ReplyFiles"] = "select f.DESCRIPTION description, (select count(*) from FILE_SIGN s where s.ISN_REF_FILE = f.ISN_REF_FILE) sigCount from REF_FILE f where f.ISN_REF_DOC = @p0",
            ["Signs"] = "select d.SURNAME [person.surname] from DOC_SIGN s join DEPARTMENT d on d.DUE = s.DUE_PERSON where s.ISN_DOC = @p0",
            ["DocGroupAr"] = "select a.API_NAME apiName from AR_DOCGROUP a join DOCGROUP_CL g on g.DUE = a.DUE_DOCGROUP where g.ISN_NODE = @p0 and a.API_NAME = @p1",
            ["OrganizUnp"] = Org + "INN = @p0",
            ["OrganizNameOrAcr"] = Org + "(CLASSIF_NAME like '%' + @p0 + '%' or ACRONYM like '%' + @p0 + '%')",
            ["Organizполное_название"] = Org + "FULLNAME = @p0",
            ["OrganizTree"] = "select ISN_NODE isnNode, DUE due, CLASSIF_NAME classifName, INN inn, IS_NODE isNode from ORGANIZ_CL where DELETED = 0 order by DUE",
            ["Nomencl"] = "select ISN_LCLASSIF isnLclassif, CLASSIF_NAME classifName from NOMENKL_CL where DELETED = 0",
            ["VocabularyCategory"] = "select ISN_LCLASSIF isnLclassif, CLASSIF_NAME classifName from ADDR_CATEGORY_CL",
            ["Delivery"] = "select ISN_LCLASSIF isnLclassif, CLASSIF_NAME classifName from DELIVERY_CL where DELETED = 0",
            ["Links"] = "select l.ISN_LCLASSIF isnLclassif, l.CLASSIF_NAME classifName, b.CLASSIF_NAME backLink from LINK_CL l left join LINK_CL b on b.ISN_LCLASSIF = l.ISN_PARE_LINK",
            ["CitizensBySurname"] = "select c.ISN_CITIZEN isnCitizen, c.CITIZEN_SURNAME citizenSurname, c.NOTE note, " + string.Format(Region, "")
                + " from CITIZEN c left join REGION_CL g on g.ISN_NODE = c.ISN_REGION where c.CITIZEN_SURNAME like '%' + @p0 + '%'",
            ["CitizensByFioOrNote"] = "select c.ISN_CITIZEN isnCitizen, c.CITIZEN_SURNAME citizenSurname, c.NOTE note, " + string.Format(Region, "")
                + " from CITIZEN c left join REGION_CL g on g.ISN_NODE = c.ISN_REGION where c.CITIZEN_SURNAME like '%' + @p0 + '%' or c.NOTE like '%' + @p0 + '%'",
        };
    }
}
