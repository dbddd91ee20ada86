/*
 * Covers shared helpers: turning a host into the service's /openapi URL, creating working folders
 * under a data folder and clearing TEMP, falling back to default settings when the settings file
 * is empty, enum captions and parsing them back, and licence user counts. Each test that moves
 * AppFolders gets a fresh GUID-named temp folder and deletes it in finally.
 */
using System;
using System.IO;
using IPO_SO_Picks;
using IPO_SO_Shared;
using Xunit;

namespace IPO_SO.Tests.Base {
  public class SharedTests {
    [Fact]
    public void ServiceAddressIsMadeFromHost() {
      Assert.Equal("https://so.example/openapi", "so.example".Urlfy());
      // кириллический адрес сервиса идёт в пуникоде
      Assert.Equal("https://xn--80abnmycp7evc.xn--90ais/openapi", "обращения.бел".Urlfy());
      // адрес из настроек с пробелом или переводом строки по краям
      Assert.Equal("https://xn--80abnmycp7evc.xn--90ais/openapi", " обращения.бел\n".Urlfy());
      Assert.Equal("https://so.example/openapi", "so.example ".Urlfy());
      // An empty host gives null rather than a URL with no host.
      Assert.Null("".Urlfy());
    }

    [Fact]
    public void WorkingFoldersAreMadeUnderDataDirAndTempIsCleared() {
      var dataDir = Path.Combine(Path.GetTempPath(), "ipo_so_" + Guid.NewGuid().ToString("N"));
      try {
        AppFolders.SetExecutableFolder(dataDir);   // как App.ProcessArgs для -dataDir=
        // The folder is new, so all four subfolders must have been created by SetExecutableFolder
        // itself.
        foreach (var sub in new[] { "DICTIONARIES", "EXPORT", "TEMP", "LOGS" })
          Assert.True(Directory.Exists(Path.Combine(dataDir, sub)), sub);
        Directory.CreateDirectory(Path.Combine(AppFolders.PathToTemp, "a"));
        File.WriteAllText(Path.Combine(AppFolders.PathToTemp, "a", "f.txt"), "x");
        // ClearTemp must remove nested folders as well as files but keep TEMP, since
        // GetFileSystemEntries below would throw on a missing folder.
        AppFolders.ClearTemp();
        Assert.Empty(Directory.GetFileSystemEntries(AppFolders.PathToTemp));
      }
      finally { Directory.Delete(dataDir, true); }
    }

    [Fact]
    public void EmptySettingsFileGivesDefaultSettings() {
      var dataDir = Path.Combine(Path.GetTempPath(), "ipo_so_" + Guid.NewGuid().ToString("N"));
      try {
        AppFolders.SetExecutableFolder(dataDir);
        File.WriteAllText(Path.Combine(dataDir, "Settings.json"), "");
        // An empty Settings.json must neither throw nor give null; a default settings object comes
        // back.
        Assert.NotNull(AppSettingsHelper.GetFromFile());
      }
      finally { Directory.Delete(dataDir, true); }
    }

    [Fact]
    public void EnumCaptionsAndSynonyms() {
      Assert.Equal("(210) Создать резолюцию", SoOperationKind._210_Создать_резолюцию.GetCaption());
      // синоним берёт значение и подпись кода, и подпись разбирается обратно
      Assert.Equal(SoOperationKind._016_Перенаправить_обращение, SoOperationKindExtensions.Parse(SoOperationKind.Переадресовать_обращение_полностью.GetCaption()));
      Assert.Equal(SoStatusCode.Denied, SoStatusCodeExtensions.Parse("Отказано в удовлетворении"));
      // Parse ignores spaces around the caption.
      Assert.Equal(SoStatusCode.Denied, SoStatusCodeExtensions.Parse(" Отказано в удовлетворении "));
      // подписи с общим началом "К-во" различаются
      Assert.Equal(SoOperationKind.operation_kod2_example, SoOperationKindExtensions.Parse("К-во новых обращений от ЮЛ"));
    }

    [Fact]
    public void LicenceUsersCountComesFromTheHeadOrg() {
      Guid head = Guid.NewGuid(), child = Guid.NewGuid(), gone = Guid.NewGuid();
      var lic = new ExcellLicFile();
      lic.Items.Add(new LicOrgInfo { clientId = head, parentClientId = head, usersCount = 5 });
      lic.Items.Add(new LicOrgInfo { clientId = child, parentClientId = head, usersCount = 2 });
      lic.Items.Add(new LicOrgInfo { clientId = gone, parentClientId = gone, usersCount = 9, RemoveFlag = true });
      // Worked: child's parent is head, so child gets head's 5, not its own 2; gone is marked
      // RemoveFlag and gets 0; the total 7 is head's 5 plus child's 2, without the removed entry's
      // 9.
      Assert.Equal(5, lic.GetUsersCount(child));
      Assert.Equal(0, lic.GetUsersCount(gone));
      Assert.Equal(7, lic.UsersCount);
    }
  }
}
