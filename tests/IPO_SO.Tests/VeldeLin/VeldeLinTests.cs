/*
 * Writes a small administrative-territories dictionary into a temporary data folder and checks
 * that a search by soato skips entries with no soato or a null one and returns the entry that
 * matches.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using IPO_SO_Shared;
using VeldeLin;
using Xunit;

namespace IPO_SO.Tests.VeldeLin {
  public class VeldeLinTests {
    [Fact]
    public async Task DictionarySearchSkipsEntriesWithoutTheField() {
      var dataDir = Path.Combine(Path.GetTempPath(), "ipo_so_" + Guid.NewGuid().ToString("N"));
      try {
        AppFolders.SetExecutableFolder(dataDir);
        var soato = new ReAdministrativeTerritories_SPR();
        File.WriteAllText(soato.GetPath(), "[{\"name\":\"Беларусь\"},{\"soato\":null,\"name\":\"Минская\"},{\"soato\":\"5000000000\",\"name\":\"Минск\"}]");
        Assert.Equal("Минск", (await soato.FindByAsync(FindByFieldKind.soato, "5000000000")).name);
      }
      finally { Directory.Delete(dataDir, true); }
    }
  }
}
