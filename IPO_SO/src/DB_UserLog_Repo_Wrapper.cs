/*
 * Writes user log records under DatabaseLogic.CurrentLogin, so callers pass only the message and
 * kind. The overload with an IpoContext writes through that context.
 */
using IPO_SO_Persistent;

namespace IPO_SO
{
    /// <summary>
    /// Протокол пользователей от имени текущего пользователя
    /// </summary>
    internal static class DB_UserLog_Repo_Wrapper
    {
        public static void Add(string msg, UserLogKind kind) => DB_UserLog_Repo.AddRecord(DatabaseLogic.CurrentLogin, msg, kind);

        public static void Add(IpoContext db, string msg, UserLogKind kind) => DB_UserLog_Repo.AddRecord(db, DatabaseLogic.CurrentLogin, msg, kind);
    }
}
