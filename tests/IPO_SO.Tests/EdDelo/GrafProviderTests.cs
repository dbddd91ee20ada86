/*
 * Starts the Python DeloServer script as a child process and drives the Graf provider against it
 * over HTTP. DeloServer is a class fixture, so one process serves every test in GrafProviderTests
 * and is killed on Dispose; tests that need a session log in through its LoginAsync. The tests
 * cover provider choice, login with version and cabinet, GraphQL reads, file listing and download,
 * and errors surfacing as exceptions with the server's codes.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using EdDelo;
using Xunit;

namespace IPO_SO.Tests.EdDelo {
  /// <summary>
  /// Заглушка сервера СЭД (stubs/DeloServer) на свободном порту 127.0.0.1.
  /// </summary>
  public sealed class DeloServer : IDisposable {
    readonly Process _p;
    public string Url { get; }

    static string Script([CallerFilePath] string here = "") =>
      Path.Combine(Path.GetDirectoryName(here), "..", "..", "..", "stubs", "DeloServer", "delo_server.py");

    public DeloServer() : this(null) { }

    /// <param name="data">файл данных сервера; null - его собственный data.json</param>
    internal DeloServer(string data) {
      // Port argument 0 lets the script choose a free port; standard output is redirected so its
      // first line can be read.
      _p = Process.Start(new ProcessStartInfo("python3", $"\"{Script()}\" 0" + (data == null ? "" : $" \"{data}\"")) { UseShellExecute = false, RedirectStandardOutput = true });
      // ReadLine blocks until the script prints its first line; the second space-separated word of
      // it is taken as the port.
      Url = "http://127.0.0.1:" + _p.StandardOutput.ReadLine().Split(' ')[1];
    }

    /// <summary>
    /// The default password matches the server's data; any other one fails with code 401, as
    /// LoginReadsVersionAndCabinet checks.
    /// </summary>
    public async Task<IDeloProvider> LoginAsync(string pwd = "delo-pass") {
      var p = DeloProviderMgr.GetProvider(DeloApiKind.Graf, AppTag.СПОДД);
      await p.LoginAsync(Url, "delo", pwd);
      return p;
    }

    public void Dispose() => _p.Kill();
  }

  public class GrafProviderTests : IClassFixture<DeloServer> {
    readonly DeloServer _srv;
    public GrafProviderTests(DeloServer srv) { _srv = srv; }

    [Fact]
    public void ProviderMgrGivesProviderOfEachMode() {
      Assert.IsType<DirectProvider>(DeloProviderMgr.GetProvider(DeloApiKind.Direct, AppTag.СПОДД));
      Assert.IsType<GrafProvider>(DeloProviderMgr.GetProvider(DeloApiKind.Graf, AppTag.СПОДД));
    }

    [Fact]
    public async Task LoginReadsVersionAndCabinet() {
      var p = await _srv.LoginAsync();
      Assert.Equal("1.4", p.DB_VERSION);
      Assert.Equal(42, p.IsnOfMainCabinetOfMainCardOfCurrentUser);
      p.CheckVersions();
      var ex = await Assert.ThrowsAsync<EosException>(() => _srv.LoginAsync("wrong"));
      Assert.Equal(401, ex.ErrCode);
    }

    [Fact]
    public async Task GraphQlScalarAndCardLinks() {
      var p = await _srv.LoginAsync();
      Assert.Equal("<01.03.2024 Подано>", await p.GetRcArValueAsync(100, "soappealstatushistory"));
      var links = await p.GetRefLinksAsync(100);
      Assert.Equal("7-ОГ", links[0].RcLink.RegNumber);
      Assert.Equal(LinkCategory.Повторное_обращение, links[0].BackLinkCategory);
    }

    [Fact]
    public async Task FileListAndDownloadAndErrorAttribute() {
      var p = await _srv.LoginAsync();
      var files = await p.GetFileListAsync(100, true);
      Assert.Equal(new[] { "обращение.txt", "кms" }, new[] { files[0].Filename, files[1].Filename });
      var path = await p.UnloadFileAsync(100, files[0].Isn, Path.GetTempPath(), true);
      Assert.Equal("Прошу отремонтировать дорогу", File.ReadAllText(path));
      var ex = await Assert.ThrowsAsync<Exception>(() => p.GetFileListAsync(9, false));
      Assert.Equal("Грешка: РК 9 не найдена", ex.Message);
      await Assert.ThrowsAsync<Exception>(() => p.UnloadFileAsync(100, 77, Path.GetTempPath()));
      // папка на сетевом ресурсе сохраняет ведущие "\\"
      var share = @"\\srv\out";
      // The folder is given with a trailing backslash; the returned path must still begin with the
      // two leading backslashes of the share.
      var onShare = await p.UnloadFileAsync(100, files[0].Isn, share + @"\", false);
      Assert.StartsWith(share, onShare);
      Directory.Delete(share, true);
    }

    [Fact]
    public async Task MutationErrorReachesErrorsProcessor() {
      var p = await _srv.LoginAsync();
      // The server answers this link mutation with an error, and its code -7 must come through as
      // ErrCode.
      var ex = await Assert.ThrowsAsync<EosException>(() => p.StoredProcedures.AddRefLinkAsync(100, 101, 5));
      Assert.Equal(-7, ex.ErrCode);
    }
  }
}
