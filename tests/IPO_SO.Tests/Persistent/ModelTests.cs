/*
 * Builds the Entity Framework model of IpoContext for SQL Server without reaching a server, then
 * checks three things: that the storage model maps every table and column named by raw SQL, that
 * the checkins unique index spans the expected columns in order, and that a filtered Include query
 * is translated to SQL over APPEALS_FILES. NoServerDbConfiguration fixes the provider manifest
 * token and turns off the database initializer, so the metadata and SQL text come from the model
 * alone. Each test class that builds IpoContext calls Use() from its static constructor before any
 * context is created. A second test checks how DB_UserRequest sets IS_ERROR from the HTTP status.
 */
using System;
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Infrastructure.Annotations;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml;
using IPO_SO_Persistent;
using Xunit;

namespace IPO_SO.Tests.Persistent {
  // Модель SQL Server без сервера: токен версии задан, инициализатор БД выключен.
  public class NoServerDbConfiguration : DbConfiguration {
    /// <summary>
    /// Answering the manifest token directly means EF never opens the connection to ask the server
    /// its version, and the null initializer keeps the context from creating or checking the
    /// database on first use.
    /// </summary>
    public NoServerDbConfiguration() {
      SetManifestTokenResolver(new Token2008());
      SetDatabaseInitializer<IpoContext>(null);
    }
    static bool used;
    // конфигурацию EF задают один раз на процесс: все тесты запросов зовут Use()
    public static void Use() {
      // The flag stops a later test class from setting the configuration a second time once EF
      // already holds one.
      if (!used) DbConfiguration.SetConfiguration(new NoServerDbConfiguration());
      used = true;
    }
    class Token2008 : IManifestTokenResolver {
      /// <summary>
      /// The token "2008" selects the SQL Server 2008 provider manifest, which fixes the store
      /// types and the SQL the model is built with.
      /// </summary>
      public string ResolveManifestToken(DbConnection connection) => "2008";
    }
  }

  public class ModelTests {
    static ModelTests() { NoServerDbConfiguration.Use(); }

    // Таблицы и колонки, которые называет SQL в исходниках (Cleaner, репозитории IPO_SO, DbUpdater)
    static readonly (string table, string[] columns)[] RawSql = {
      ("USER_REQUEST", new[] { "id", "REQUEST_DATA_Id" }),
      ("USER_REQUEST_DATA", new[] { "Id", "DATA" }),
      ("APPEALS_FILES", new[] { "id", "FILE_DATA_Id" }),
      ("APPEAL_FILE_DATA", new[] { "Id", "FILE_CONTENT" }),
      ("checkins", new[] { "serviceUid", "userid" }),
      ("ipo_users_activities", new[] { "userId" }),
      ("ipo_users", new[] { "id", "IsDeleted" }),
      ("owner_stream_actual", new[] { "UserId" }),
      ("SO_Dictionaries", new[] { "ZipContent" }),
      ("IN_APPEALS", new[] { "IsControl" }),
      ("OUT_APPEALS", new[] { "IsControl", "ReportText", "ReportSig" }),
      ("CONTROL_ORGS", new[] { "Id", "ControlOrgFullName", "ControlOrgId", "CompleteControlStatus", "InAppealId", "CREATE_DATE", "CREATE_WHO", "CHANGE_DATE", "CHANGE_WHO" }),
      ("IPO_SO_ORGANIZATIONS", new[] { "SelectMainCard" }),
      ("USER_LOGS", new[] { "Kind" }),
    };

    [Fact]
    public void ModelValidatesForSqlServerAndMapsTheTablesOfRawSql() {
      using (var db = new IpoContext("Data Source=localhost;Initial Catalog=IPO_SO;Integrated Security=True")) {
        // Writing the EDMX forces the model to be built and validated, so a mapping error throws
        // here before any table is checked.
        EdmxWriter.WriteEdmx(db, XmlWriter.Create(new StringWriter()));
        // Keys are the mapped table name, falling back to the entity set name when Table is null,
        // and they are compared case-insensitively; two sets mapped to one table name would make
        // ToDictionary throw.
        var sets = ((IObjectContextAdapter)db).ObjectContext.MetadataWorkspace
          .GetItems<EntityContainer>(DataSpace.SSpace).Single().BaseEntitySets.OfType<EntitySet>()
          .ToDictionary(s => s.Table ?? s.Name, s => s.ElementType.Properties.Select(p => p.Name).ToArray(), StringComparer.OrdinalIgnoreCase);
        foreach (var (table, columns) in RawSql) {
          // The table name is the assertion message, so a failure shows which raw SQL table has no
          // mapping.
          Assert.True(sets.ContainsKey(table), table);
          foreach (var c in columns) Assert.Contains(c, sets[table], StringComparer.OrdinalIgnoreCase);
        }
        // блокировка (Checkiner, OutRcLocker) отказывает второму держателю через уникальный индекс
        var checkins = ((IObjectContextAdapter)db).ObjectContext.MetadataWorkspace.GetItems<EntityType>(DataSpace.SSpace).Single(t => t.Name == nameof(DB_Checkins));
        // Picks the store properties, in model order, whose annotations hold a unique index named
        // IX_Checkin; the result is then compared as an ordered sequence.
        var lockIndex = checkins.Properties.Where(p => p.MetadataProperties.Select(m => m.Value).OfType<IndexAnnotation>().Any(a => a.Indexes.Any(i => i.IsUnique && i.Name == "IX_Checkin")));
        Assert.Equal(new[] { "Kind", "AppealKind", "ObjectId" }, lockIndex.Select(p => p.Name));
        // ToString returns the generated SQL without running it, and the test checks that the
        // Include of Files still reaches APPEALS_FILES under the OwnerOrg filter with the array
        // Contains.
        var sql = db.Table_In_Appeals.Include(nameof(DB_InAppeal.Files)).Where(x => x.OwnerOrg != null && new[] { 1 }.Contains(x.OwnerOrg.Id)).ToString();
        Assert.Contains("[dbo].[APPEALS_FILES]", sql);
      }
    }

    [Fact]
    public void RequestIsAnErrorUnlessAnswered200() {
      var r = new DB_UserRequest();
      // The same object is refilled three times, so each call must overwrite IS_ERROR: only OK
      // clears it, while BadRequest and a null status both set it.
      r.FillRequestedData("u", "https://h/openapi/x", HttpStatusCode.OK);
      Assert.False(r.IS_ERROR);
      r.FillRequestedData("u", "https://h/openapi/x", HttpStatusCode.BadRequest);
      Assert.True(r.IS_ERROR);
      r.FillRequestedData("u", "https://h/openapi/x", null);
      Assert.True(r.IS_ERROR);
    }
  }
}
