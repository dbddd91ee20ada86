using IPO_SO_Picks;
using Newtonsoft.Json;
using Xunit;

namespace IPO_SO.Tests.IPOSO_Licence {
  public class LicenceTests {
    // Загрузка файла лицензии (Vm_2_Licence): ключ и данные файла .ipo_so_lic не принимаются, активировать нечего.
    [Fact]
    public void TheKeyOfALicenceFileIsRefused() {
      var file = JsonConvert.DeserializeObject<IpoSoLicenseFile>("{\"Key\":\"IPO-SO-0001\",\"Data\":\"eyJJdGVtcyI6W119\"}");
      Assert.Null(LicManager.Decrypt(file.Key, file.Data));
    }
  }
}
