using EdExtensions;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace EdDelo
{
    /// <summary>
    /// Журнал библиотеки: пишет в журнал приложения, если он задан.
    /// </summary>
    public static class ExternalLogger
    {
        static IEdLogger _logger;
        public static void SetLogger(IEdLogger logger) => _logger = logger;
        public static void Write(string message, string caller) => _logger?.Write(message, caller);
    }

    public static class CustomStorageFlags
    {
        /// <summary>
        /// Не сообщать о несовместимости версии СЭД (CheckVersions не бросает исключение).
        /// </summary>
        public static bool HideSedVersionIncompatibility { get; set; }
    }

    public static class StoredFilesHelper
    {
        /// <summary>
        /// Как называть файлы, выгружаемые для диалога регистрации.
        /// </summary>
        public static FilenameKind RegDialogFilterFileName { get; private set; } = FilenameKind.Name;
        public static void SetRegDialogFilterFileName(FilenameKind kind) => RegDialogFilterFileName = kind;
    }

    /// <summary>
    /// Ошибка, которую вернула СЭД (код и текст).
    /// </summary>
    public class EosException : Exception
    {
        public EosException(int errCode, string message, Exception inner = null) : base(message, inner) { ErrCode = errCode; }
        public int ErrCode { get; }
    }

    /// <summary>
    /// Разбор ошибок ответа GraphQL: ошибки запроса (errors) и ошибки объекта мутации (success = false).
    /// </summary>
    public static class ErrorsProcessor
    {
        public static void ProcessRequestErrors(object response)
        {
            if ((response as JObject)?["errors"] is JArray errs && errs.Count > 0)
                throw new EosException(0, string.Join("; ", errs.Select(e => (string)e["message"] ?? e.ToString())));
        }

        public static void ProcessObjErrors(object payload)
        {
            var p = payload as JObject;
            if (p == null) throw new EosException(0, "СЭД не вернула результат операции");
            if (p.Value<bool?>("success") != true)
                throw new EosException(p.Value<int?>("messageCode") ?? 0, p.Value<string>("message") ?? p.Value<string>("systemMessage") ?? "Операция в СЭД не выполнена");
        }
    }

    /// <summary>
    /// РК с корреспондентами, авторами и подписавшим, как её читает классический интерфейс.
    /// </summary>
    public class EosRc
    {
        public DpCorresp[] Corresp { get; set; }
        public int CorrespCnt => Corresp.Length;
        public EosAuthor[] Author { get; set; }
        public int AuthorCnt => Author.Length;
        public NamedItem PersonSign { get; set; }
    }

    public class EosAuthor
    {
        public NamedItem Citizen { get; set; }
    }

    public static class EosLogic
    {
        /// <summary>
        /// Читает РК через текущий провайдер (синхронно).
        /// </summary>
        public static EosRc GetRc(int isn) => Task.Run(() => DeloProviderMgr.Current.GetEosRcAsync(isn)).Result;
    }

    /// <summary>
    /// Выполнение изменяющего SQL в БД СЭД под пользователем текущего подключения.
    /// </summary>
    public static class WebUserSqlExecutor
    {
        public static async Task UpdateHWAsync(string sql, string caller)
        {
            ExternalLogger.Write(sql, caller);
            await ((DirectProvider)DeloProviderMgr.Current).ExecuteNonQueryAsync(sql);
        }
    }

    public static class DeloProviderMgr
    {
        /// <summary>
        /// Последний выданный провайдер.
        /// </summary>
        public static BaseProvider Current { get; private set; }

        public static IDeloProvider GetProvider(DeloApiKind kind, AppTag tag)
        {
            Current = kind == DeloApiKind.Graf ? new GrafProvider() : new DirectProvider();
            return (IDeloProvider)Current;
        }
    }
}
