using System;
using IPO_SO_Picks;
using Xunit;

namespace IPO_SO.Tests.IPOSO_Main {
  // LicManager, DatabaseLogic and SettingsChecker keep their state in statics: these tests run alone.
  [CollectionDefinition(nameof(StartGateTests), DisableParallelization = true)]
  public class StartGateCollection { }

  [Collection(nameof(StartGateTests))]
  public class StartGateTests {
    [Fact]
    public void LicenceCheckAtStartTakesAValidLicenceAndSendsToTheLicenceScreenWithoutOne() {
      // начинаем за воротами лицензии: лицензию собирает сам тест
      var lic = new AppLicense("key", "data", new ExcellLicFile { Expired = DateTime.Now.AddDays(30) });
      DatabaseLogic.glockL = true;
      Assert.True(SettingsChecker.CheckLic(lic));
      Assert.Same(lic, LicManager.AL);
      Assert.False(DatabaseLogic.glockL);
      Assert.False(SettingsChecker.NeedShutdown);

      Assert.Throws<Exception>(() => SettingsChecker.CheckLic(null));
      Assert.Equal(MainMenuItemKind.ЛИЦЕНЗИЯ______________, SettingsChecker.NextMode);
    }
  }
}
