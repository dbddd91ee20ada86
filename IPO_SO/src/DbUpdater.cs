/*
 * Brings an existing database schema up to what the entity classes expect by adding missing
 * columns and tables. UpdateIfRequired runs a fixed list of steps in order. Each step resolves the
 * table name from the entity's TableAttribute, checks INFORMATION_SCHEMA in the dbo schema, and
 * issues ALTER TABLE or CREATE TABLE only when the object is absent, so a repeated run skips steps
 * already applied. The context comes from the given connection string and is released by Dispose.
 */
using EdExtensions;
using IPO_SO_Loggers;
using IPO_SO_Persistent;
using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;

namespace IPO_SO
{
    /// <summary>
    /// Функционал обновления БД приложения.
    /// </summary>
    sealed class DbUpdater : IDisposable
    {
        /// <summary>
        /// Owned by this instance for its whole lifetime and disposed only in Dispose.
        /// </summary>
        readonly IpoContext _db;

        public DbUpdater(string conStr) { _db = DCC.Get(conStr); }

        public void Dispose() { _db.Dispose(); }

        /// <summary>
        /// A step whose entity lacks a TableAttribute throws, and the steps after it do not run.
        /// </summary>
        public void UpdateIfRequired()
        {
            CreateColumnIfNoExists<DB_InAppeal>("IsControl", "INT", false, "0");

            CreateColumnIfNoExists<DB_OutAppeal>("IsControl", "INT", false, "0");

            // The column text is placed verbatim between the parentheses of CREATE TABLE.
            CreateTableIfNoExists<DB_ControlOrg>("Id INT IDENTITY(1, 1) NOT NULL," +
                "ControlOrgFullName VARCHAR (MAX) NOT NULL, " +
                "ControlOrgId VARCHAR (MAX) NOT NULL, " +
                "CompleteControlStatus INT NOT NULL DEFAULT(0)," +
                "InAppealId INT NOT NULL DEFAULT(0)," +
                "CREATE_DATE datetime NOT NULL," +
                "CREATE_WHO int NOT NULL," +
                "CHANGE_DATE datetime NULL," +
                "CHANGE_WHO int NULL," +
                "PRIMARY KEY (Id)");

            // An empty default produces no DEFAULT clause, so existing rows get NULL in this
            // nullable column.
            CreateColumnIfNoExists<DB_OutAppeal>("ReportText", "VARCHAR (MAX)", true, "");

            CreateColumnIfNoExists<DB_OutAppeal>("ReportSig", "VARCHAR (MAX)", true, "");

            CreateColumnIfNoExists<DB_Organization>("SelectMainCard", "BIT", false, "0");

            CreateColumnIfNoExists<DB_UserLog>("Kind", "INT", false, "0");
        }

        /// <summary>
        /// Reads only a TableAttribute declared on the type itself (inherit is false), and throws
        /// on a null type or a missing attribute.
        /// </summary>
        string GetTableName(Type entityType)
        {
            if (entityType == null) throw new Exception("Не указан обязательный параметр 'entityType'.");
            var searchResult = entityType.GetCustomAttributes(typeof(TableAttribute), false).FirstOrDefault();
            var att = searchResult as TableAttribute;
            if (att != null)
            {
                return att.Name;
            }
            else throw new Exception("Для '" + entityType.Name + "' не указан 'TableAttribute'.");
        }

        bool IsColumnExists<T>(string columnName)
        {
            var tableName = GetTableName(typeof(T));
            var query = "SELECT COUNT(*) FROM INFORMATION_SCHEMA.COLUMNS " + "WHERE TABLE_SCHEMA = 'dbo' " + "AND TABLE_NAME = @p0 " + "AND COLUMN_NAME=@p1";
            var result = _db.Database.SqlQuery<int>(query, tableName, columnName).FirstOrDefault();
            // A count of 0 means the column is absent; only exactly 1 counts as present.
            return result == 1;
        }

        bool IsTableExists<T>()
        {
            var tableName = GetTableName(typeof(T));
            var query = "SELECT COUNT(*) FROM INFORMATION_SCHEMA.TABLES " + "WHERE TABLE_SCHEMA = 'dbo' " + "AND TABLE_NAME = @p0";
            var result = _db.Database.SqlQuery<int>(query, tableName).FirstOrDefault();
            return result == 1;
        }

        void CreateColumnIfNoExists<T>(string columnName, string dataType, bool isNull, string defaultValue = "")
        {
            if (IsColumnExists<T>(columnName)) return;
            Trace__Logger.Instance.Write(">>> Добавление '" + columnName + "'...", "CreateColumnIfNoExists");

            var tableName = GetTableName(typeof(T));
            var nullOrNot = isNull ? "NULL" : "NOT NULL";
            // For ("IsControl", "INT", false, "0") the statement becomes "ALTER TABLE <table> ADD
            // IsControl INT NOT NULL DEFAULT(0)", where the default gives existing rows a value
            // for the NOT NULL column.
            var dDefaultValue = string.IsNullOrEmpty(defaultValue) ? "" : "DEFAULT(" + defaultValue + ")";
            var sql = "ALTER TABLE " + tableName + " ADD " + columnName + " " + dataType + " " + nullOrNot + " " + dDefaultValue;
            _db.Database.ExecuteSqlCommand(sql);

            Trace__Logger.Instance.Write(">>> Добавление '" + columnName + "' OK", "CreateColumnIfNoExists");
        }


        void CreateTableIfNoExists<T>(string cols)
        {
            if (IsTableExists<T>()) return;

            var tableName = GetTableName(typeof(T));
            // Nothing is done when the table already exists, even if its columns differ from the
            // given text.
            var sql = "CREATE TABLE " + tableName + " (" + cols + ")";
            _db.Database.ExecuteSqlCommand(sql);
        }

    }
}
