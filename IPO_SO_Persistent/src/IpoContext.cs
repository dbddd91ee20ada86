/*
 * Entity Framework 6 context for the IPO_SO SQL Server database, plus static factories that build
 * it from the active connection string. The static constructor registers the migration initializer
 * once, before any context exists; each instance can route its SQL to the trace log.
 * CreateInContext, Exec and SaveChangesCustomAsync wrap common EF calls. DCC.Get refuses to build
 * a context until IsReady sees a connection string, whereas DCC_UNSAFE.Get and DCC.Get(string)
 * build one without that check.
 */
using EdExtensions;
using IPO_SO_Loggers;
using IPO_SO_Shared;
using System;
using System.Data.Entity;
using System.Threading.Tasks;

namespace IPO_SO_Persistent
{
    /// <summary>
    /// Контекст БД ИПО_СО (SQL Server). Схема следует модели через автоматические миграции (Migrations.Configuration).
    /// </summary>
    public class IpoContext : DbContext
    {
        static IpoContext()
        {
            // The initializer runs on the first use of a context in the process; passing true
            // makes it migrate the database of that context's own connection string rather than a
            // configured default.
            Database.SetInitializer(new MigrateDatabaseToLatestVersion<IpoContext, Migrations.Configuration>(true));
        }

        public IpoContext(string connectionString)
            : base(connectionString)
        {
            // -logsql: запросы EF пишутся в журнал трассировки
            if (AppVariables.LogSqlEnabled) Database.Log = s => Trace__Logger.Instance.WriteDevLine(s, "SQL");
        }

        /// <summary>
        /// Table names come from the [Table] attributes on the entity classes, not from these
        /// property names; for example, Table_Appeals_Files maps to APPEALS_FILES.
        /// </summary>
        public DbSet<DB_InAppeal> Table_In_Appeals { get; set; }
        public DbSet<DB_AppealStatus> Table_AppealsStatuses { get; set; }
        public DbSet<DB_Applicant> Table_Applicants { get; set; }
        public DbSet<DB_CoverLetter> Table_CoverLetters { get; set; }
        public DbSet<DB_AppealFile> Table_Appeals_Files { get; set; }
        public DbSet<DB_AppealFileData> Table_Appeals_Files_Datas { get; set; }
        public DbSet<DB_Signature> Table_Signatures { get; set; }
        public DbSet<DB_ControlOrg> Table_ControlOrgs { get; set; }
        public DbSet<DB_ViewedDoc> Table_ViewedDocs { get; set; }
        public DbSet<DB_OutAppeal> Table_Out_Appeals { get; set; }
        public DbSet<DB_OutFile> Table_Out_Files { get; set; }
        public DbSet<DB_Adresat> Table_OutAdresats { get; set; }
        public DbSet<DB_OutAppealText> Table_OutAppealsTexts { get; set; }
        public DbSet<DB_OutAppealTextLink> Table_OutAppealsTextsLinks { get; set; }
        public DbSet<DB_Organization> DB_Organizations { get; set; }
        public DbSet<DB_IpoUser> DB_IpoUsers { get; set; }
        public DbSet<DB_IpoUserActivity> Table_IPO_Users_Activities { get; set; }
        public DbSet<DB_Checkins> Table_Checkins { get; set; }
        public DbSet<DB_IpoLicense> Table_IPO_Licenses { get; set; }
        public DbSet<DB_AppSystemItem> Table_AppSystemItems { get; set; }
        public DbSet<DB_DictionarySO> Table_Dictionaries_SO { get; set; }
        public DbSet<DB_OrgReceptionPerson> Table_OrgReceptionPersons { get; set; }
        public DbSet<DB_OwnerStreamActual> Table_Owners_Stream_Actual { get; set; }
        public DbSet<DB_Semafor> Table_Semafors { get; set; }
        public DbSet<DB_UserLog> Table_UserLogs { get; set; }
        public DbSet<DB_UserRequest> Table_User_Requests { get; set; }
        public DbSet<DB_UserRequestData> Table_Users_Requests_Datas { get; set; }

        /// <summary>
        /// Создаёт запись и сразу добавляет её в контекст (сохраняется при SaveChanges);
        /// запись организации (IOrgOwner) получает организацию текущего пользователя.
        /// </summary>
        public T CreateInContext<T>() where T : class
        {
            // Create rather than new T() returns a change-tracking proxy when proxy creation is
            // enabled, so lazy loading works on the new record.
            var item = Set<T>().Create();
            Set<T>().Add(item);
            if (item is IOrgOwner owned)
                owned.OwnerOrg = DB_Organizations.Find(AppVariables.CurrentUserOrgId);
            return item;
        }

        /// <summary>
        /// Режим чтения: без прокси и ленивой загрузки; связи загружаются Include или подбираются из уже загруженного.
        /// </summary>
        public void DisableProxiesAndLazyLoading()
        {
            // Set these before the first query: entities loaded earlier on this context keep their
            // proxies and lazy loading.
            Configuration.LazyLoadingEnabled = false;
            Configuration.ProxyCreationEnabled = false;
        }

        public int Exec(string sql, TransactionalBehavior transactionalBehavior = TransactionalBehavior.EnsureTransaction)
        {
            // EnsureTransaction wraps the command in a transaction when none is open; the result
            // is the affected row count reported by the server.
            return Database.ExecuteSqlCommand(transactionalBehavior, sql);
        }

        /// <summary>
        /// SaveChangesAsync, ошибка которого пишется в журнал вызывающего и передаётся дальше.
        /// </summary>
        public async Task<int> SaveChangesCustomAsync(IEdLogger logger, string callerName = "")
        {
            try
            {
                return await SaveChangesAsync();
            }
            catch (Exception ex)
            {
                logger.Write(ex, callerName);
                // A bare throw rethrows with the original stack trace, so the caller sees the same
                // exception that was logged.
                throw;
            }
        }
    }

    /// <summary>
    /// Контекст по текущей строке подключения без проверки готовности.
    /// </summary>
    public static class DCC_UNSAFE
    {
        public static IpoContext Get()
        {
            return new IpoContext(AppVariables.ActiveIpoConnectionString);
        }
    }
}

namespace IPO_SO
{
    using IPO_SO_Persistent;
    using IPO_SO_Shared;
    using System;

    /// <summary>
    /// Контекст по текущей строке подключения; Get() без настроенного подключения даёт ошибку (проверять IsReady()).
    /// </summary>
    public static class DCC
    {
        public static bool IsReady()
        {
            // Only a non-empty string is checked; whether the database is reachable is found out
            // on first use.
            return !string.IsNullOrEmpty(AppVariables.ActiveIpoConnectionString);
        }

        public static IpoContext Get()
        {
            if (!IsReady()) throw new InvalidOperationException("Не настроено подключение к БД ИПО_СО.");
            return new IpoContext(AppVariables.ActiveIpoConnectionString);
        }

        public static IpoContext Get(string connectionString)
        {
            // The given string is used as is, with no readiness check and regardless of the active
            // connection.
            return new IpoContext(connectionString);
        }
    }
}
