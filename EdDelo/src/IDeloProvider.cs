/*
 * Declares the operations that both access modes of the document-management system must offer, so
 * callers work through one reference obtained from DeloProviderMgr.GetProvider, which also stores
 * it as DeloProviderMgr.Current. Callers that need raw rows send a query in the dialect of the
 * active mode and then branch on the runtime type of the returned object, as the registration code
 * does with DataTable versus a GraphQL root.
 */
using EdExtensions;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace EdDelo
{
    /// <summary>
    /// Провайдер СЭД: одно лицо для режимов Graf (GraphQL + HTTP) и Direct (SQL к БД СЭД).
    /// </summary>
    public interface IDeloProvider
    {
        Task LoginAsync(string useOfficeIni, string server, string owner, string user, string password);
        Task LoginAsync(string server, string user, string password);
        string DB_SERVER { get; }
        string DB_OWNER { get; }
        string DB_VERSION { get; }
        DeloUser ActiveUser { get; }
        void CheckVersions();
        int IsnOfMainCabinetOfMainCardOfCurrentUser { get; }

        /// <summary>
        /// Direct: DataTable; Graf: корень ответа GraphQL (data, errors).
        /// </summary>
        Task<dynamic> ExecuteDynamicAsync(string query);
        /// <summary>
        /// Первое скалярное значение результата.
        /// </summary>
        Task<T> ExecuteScalarAsync<T>(string query);

        /// <summary>
        /// In GrafProvider an empty server reply gives an empty array rather than an error, and an
        /// entry without a file name is still returned under a placeholder name. The result's
        /// length can therefore include entries that are not real files. A server error flag throws
        /// instead.
        /// </summary>
        Task<RcFileInfo[]> GetFileListAsync(int rcIsn, bool fillSigContent);
        /// <summary>
        /// Выгружает файл РК в папку и возвращает путь к файлу.
        /// </summary>
        Task<string> UnloadFileAsync(int rcIsn, int fileIsn, string targetFolder, bool addGuidFolder = true);
        Task<string> UnloadFileV2Async(int rcIsn, int fileIsn, string targetFolder);
        Task<string> GetRcArValueAsync(int rcIsn, string arName);
        Task<DpFlatRc> GetFlatRcAsync(int isn, bool fillAddProps);
        Task<DpFlatRc> GetFlatRcSqlAsync(int isn);
        Task<bool> IsRcExistsAsync(int isn);
        Task<DpRefLink[]> GetRefLinksAsync(int isn);
        Task<Rubric_CL[]> GetRubricsAsync(int isn);
        Task<DpWho[]> GetWhosAsync(int isn);
        Task<RcAddr> GetRefSendByIsnAsync(int isnRefSend);
        Task<DpCorresp[]> GetRcCorrespsAsync(int isn);
        Task<DpAuthor[]> GetRcAuthorsAsync(int isn);
        Task<EdResolution[]> GetRcResolutionsAsync(int isn);
        Task<bool> IsDocGroupContainsArAsync(int dgIsn, string arApiName);
        Task<DpWho> GetDepartmentByDueAsync(string due);
        Task<NomenclModel> SelectNomenclAsync();
        Task<List<OrganizModel>> GetOrganizationListV2Async(IEdLogger logger, SearchCondition condition, string value, bool withDeleted, string caller);
        Task ViewRcAsync(int isn);

        Vocabularies Vocabularies { get; }
        MutationsCL MutationsCL { get; }
        StoredProcedures StoredProcedures { get; }
    }
}
