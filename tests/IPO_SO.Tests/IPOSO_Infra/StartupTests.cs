using IPO_SO;
using Xunit;

namespace IPO_SO.Tests.IPOSO_Infra {
  public class StartupTests {
    // The database version check (DatabaseLogic.CheckDbVersionToAppVersion): client version against the database's.
    [Theory]
    [InlineData("1.2", "1.10", VersionCompareResult.Ниже)]
    [InlineData("2.0", "1.9", VersionCompareResult.Выше)]
    [InlineData("1.3", "1.3", VersionCompareResult.Равна)]
    public void ClientVersionIsComparedNumericallyWithTheDatabases(string app, string db, VersionCompareResult expected) {
      Assert.Equal(expected, VersionComparer.TargetVersionIs(new VersionModel(app), new VersionModel(db)));
    }

    // Statiko.ReadBuildDate: the text before the first comma of the resource the build writes.
    [Fact]
    public void TheBuildDateShipsWithTheProgram() {
      Assert.Matches(@"^\d\d\.\d\d\.\d{4} \d\d:\d\d$", Statiko.ReadBuildDate());
    }
  }
}
