/*
 * Runs AppealsDownloader, SoCore, SoTester and dictionary code against a local Python service
 * process that the fixture starts once for the test class and kills at the end. The fixture finds
 * the solution root, runs the certificate script, and picks a free loopback port. It then starts
 * the service, waits for its first output line, points AppFolders at a fresh temporary folder, and
 * sets SoCore.ClientID and the settings of organisation 1. FrameworkLikeRequest is registered for
 * the UnloadJSON address, so appeal downloads pass through a real HttpWebRequest. The service
 * keeps state between calls, as the rejected repeat registration shows.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using IPO_SO_Loggers;
using IPO_SO_Shared;
using Newtonsoft.Json;
using VeldeLin;
using Xunit;

namespace IPO_SO.Tests.VeldeLin {
  /// <summary>
  /// Starts stubs/AppealsService on a free port of 127.0.0.1 and gives the settings of the seeded organisation 1.
  /// </summary>
  public sealed class AppealsServiceFixture : IDisposable {
    /// <summary>
    /// ClientId and Key must match what the service holds for organisation 1; a different key makes
    /// it reject the signature.
    /// </summary>
    public const string ClientId = "6f1c2d3e-0a4b-4c5d-8e9f-112233445566", Key = "org-101-secret";
    readonly Process _service;
    public MyOrgStoredSettings Ss { get; }

    public AppealsServiceFixture() {
      var root = AppDomain.CurrentDomain.BaseDirectory;
      while (!File.Exists(Path.Combine(root, "IPO_SO.sln"))) root = Path.GetDirectoryName(root);
      var dir = Path.Combine(root, "stubs", "AppealsService");
      // Every time: the user store may trust another checkout's certificate; the script makes ours only once.
      Process.Start("bash", $"\"{Path.Combine(dir, "make-cert.sh")}\"").WaitForExit();
      // Binding to port 0 lets the system choose a free port, and stopping the listener at once
      // frees that port for the service to bind.
      var free = new TcpListener(IPAddress.Loopback, 0);
      free.Start();
      var port = ((IPEndPoint)free.LocalEndpoint).Port;
      free.Stop();
      // Output is redirected so its first line can be awaited, and stderr is read asynchronously
      // so a full error pipe cannot block the service.
      _service = Process.Start(new ProcessStartInfo("python3", $"\"{Path.Combine(dir, "service.py")}\" --port {port}") {
        UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
      _service.BeginErrorReadLine();
      _service.StandardOutput.ReadLine(); // "listening on ..."
      // A fresh folder per fixture keeps downloaded files and dictionaries apart from other runs,
      // and Dispose deletes it.
      AppFolders.SetExecutableFolder(Path.Combine(Path.GetTempPath(), "ipo_so_tests_" + Guid.NewGuid().ToString("N")));
      // Как программа при загрузке настроек организации: ClientID = SoClientId организации.
      SoCore.ClientID = new Guid(ClientId).ToString();
      Ss = new MyOrgStoredSettings(1, new Guid(ClientId), $"127.0.0.1:{port}", Key, null, null, "Организация 1", "100000001",
        null, null, null, false, 60, false, false, "Организация 1", false, false);
      // RegisterPrefix makes WebRequest.Create use FrameworkLikeRequest for any URL beginning with
      // this prefix, so only the UnloadJSON download is rerouted.
      WebRequest.RegisterPrefix(Ss.SO_URL + "/Appeal/UnloadJSON", new FrameworkLikeRequest());
    }

    public void Dispose() {
      // The kill is followed by a wait for exit, and only then is the temporary data folder
      // removed with everything written under it.
      _service.Kill();
      _service.WaitForExit();
      Directory.Delete(AppFolders.ExecutableFolder, true);
    }
  }

  /// <summary>
  /// Mono-only workaround, registered for the stand-in's UnloadJSON URL: Mono's HttpWebRequest lacks the
  /// .NET Framework internals (CurrentMethod.ContentBodyNotAllowed) that AppealsDownloader sets by reflection.
  /// This request has just those two and passes what AppealsDownloader calls to a real HttpWebRequest.
  /// </summary>
  sealed class FrameworkLikeRequest : WebRequest, IWebRequestCreate {
    /// <summary>
    /// This is the real request that every call is passed on to; it is null in the instance that
    /// only serves as the registered factory.
    /// </summary>
    readonly WebRequest _http;
    /// <summary>
    /// ContentBodyNotAllowed and CurrentMethod exist only to be found by reflection, and
    /// CurrentMethod returns the request itself, so the field is looked up on this object.
    /// </summary>
    bool ContentBodyNotAllowed;
    object CurrentMethod => this;
    internal FrameworkLikeRequest(Uri uri = null) { if (uri != null) _http = CreateHttp(uri); }
    public WebRequest Create(Uri uri) => new FrameworkLikeRequest(uri);
    /// <summary>
    /// Only the setters are forwarded to the real request.
    /// </summary>
    public override string ContentType { set => _http.ContentType = value; }
    public override string Method { set => _http.Method = value; }
    public override Stream GetRequestStream() => _http.GetRequestStream();
    public override Task<WebResponse> GetResponseAsync() => _http.GetResponseAsync();
  }

  // AppFolders is static and Base/SharedTests sets it too: these tests run alone.
  [CollectionDefinition(nameof(AppealsServiceTests), DisableParallelization = true)]
  public class AppealsServiceCollection { }

  [Collection(nameof(AppealsServiceTests))]
  public class AppealsServiceTests : IClassFixture<AppealsServiceFixture> {
    readonly MyOrgStoredSettings _ss;
    public AppealsServiceTests(AppealsServiceFixture f) { _ss = f.Ss; }

    [Fact]
    public async Task NewAppealsOfTheOrganisationAreDownloadedToAFile() {
      // The service holds exactly one new appeal for organisation 1, which must be written to the
      // file and read back with its number and applicant surname.
      var info = await AppealsDownloader.GetAppealsToFileAsync(_ss, ParamGenerator.GenerateForMainTask(_ss.SO_KEY, null), false);
      Assert.Equal(HttpStatusCode.OK, info.StatusCode);
      var appeals = JsonConvert.DeserializeObject<SO_Appeal[]>(File.ReadAllText(info.FilePath));
      Assert.Equal("IPO2024010100001", Assert.Single(appeals).AppealDetails.IdentificationNumber);
      Assert.Equal("Иванов", appeals[0].IndividualDetails.LastName);
    }

    [Fact]
    public async Task ShortAppealGivesTheStatusOrNothingForAnUnknownNumber() {
      // Appeal 00002 yields status code 7, while an unknown number yields null instead of an
      // error.
      Assert.Equal(7, (int)await AppealsDownloader.GetAppealStatusCodeAsync(_ss, "IPO2024010100002"));
      Assert.Null(await AppealsDownloader.GetShortAppealAsync(_ss, "IPO2099010100099"));
    }

    [Fact]
    public async Task ConnectionTestPassesWithTheKeyAndFailsWithAnother() {
      // With the right key the call returns true; with a wrong key it throws, and the message
      // carries the service's text about the signature.
      Assert.True(await SoTester.TestConnectionOrShutdownAsync(_ss.SO_URL, SoCore.ClientID, _ss.SO_KEY));
      var ex = await Assert.ThrowsAsync<Exception>(() => SoTester.TestConnectionOrShutdownAsync(_ss.SO_URL, SoCore.ClientID, "wrong-key"));
      Assert.Contains("Неверная подпись", ex.Message);
    }

    [Fact]
    public async Task RegistrationChangesTheStatusAndARepeatIsRejectedWithCodeAndMessage() {
      // The first registration of 00001 returns OK with the same number as the new registration
      // number, after which the service reports code 7 for it.
      var rr = await SoCore.RegistrationAsync(Sender_Logger.Instance, _ss, "IPO2024010100001", "01-15/9", false, new List<int>(), null);
      Assert.Equal(HttpStatusCode.OK, rr.StatusCode);
      Assert.Equal("IPO2024010100001", rr.NewRegnum);
      Assert.Equal(7, (int)await AppealsDownloader.GetAppealStatusCodeAsync(_ss, "IPO2024010100001"));

      // The repeat is rejected with BadRequest, yet Delivered stays true, because the service's
      // own code 409 and its message about the appeal status arrive in SoCode and SoText.
      rr = await SoCore.RegistrationAsync(Sender_Logger.Instance, _ss, "IPO2024010100001", "01-15/9", false, new List<int>(), null);
      Assert.Equal(HttpStatusCode.BadRequest, rr.StatusCode);
      Assert.True(rr.Delivered);
      Assert.Equal(409, rr.SoCode);
      Assert.Contains("не в статусе «Подано»", rr.SoText);
    }

    [Fact]
    public async Task UploadAnsweredWithAnErrorPageFails() {
      // неверный адрес сервиса в настройках: сервер отвечает страницей 404
      var ss = new MyOrgStoredSettings(1, _ss.ClientId, new Uri(_ss.SO_URL).Authority + "/nowhere", AppealsServiceFixture.Key, null, null, "Организация 1", "100000001",
        null, null, null, false, 60, false, false, "Организация 1", false, false);
      var rr = await SoCore.UploadAppealAsync(Sender_Logger.Instance, ss, new UploadAppealParams(ss));
      Assert.Equal(HttpStatusCode.NotFound, rr.StatusCode);
      Assert.False(rr.Delivered);
    }

    [Fact]
    public async Task RequestToAnotherOrganisationIsAnsweredWithABareGuid() {
      // A receiver with a different UNP sends the request to another organisation, and the service
      // answers with a bare GUID in SoText.
      var receivers = new List<OrgInfo> { new OrgInfo { unp = "100000002" } };
      var rr = await SoCore.CreateAppealRequestFormAsync(Sender_Logger.Instance, _ss, "IPO2024010100002", receivers, "Просим сведения", new UploadFile[0]);
      Assert.Equal(200, rr.SoCode);
      // The sent requests are listed afterwards, and one of them must carry that GUID as its id.
      var sent = await SoCore.GetZaprosesAsync(Sender_Logger.Instance, _ss, 1, 100, null, null, null, true);
      Assert.Contains(JsonConvert.DeserializeObject<InZoModelsResponse>(sent.ResponseContent).items, x => x.id == Guid.Parse(rr.SoText));
    }

    [Fact]
    public async Task DictionaryIsReadFromTheDownloadedFile() {
      var statuses = ReRequestsStatus_SPR.Instance;
      // Only the web API path of the status dictionary is used; the test posts to it directly and
      // writes the response bytes to the dictionary's own file.
      statuses.Kind.GetWebApi(out var path, out _);
      using (var wc = new WebClient()) {
        wc.Headers[HttpRequestHeader.ContentType] = "application/json";
        var body = AppVariables.DefaultEncoding.GetBytes(ParamGenerator.GenerateForDictionariesStr(_ss.SO_KEY, SoCore.ClientID));
        File.WriteAllBytes(statuses.GetPath(), await wc.UploadDataTaskAsync(_ss.SO_URL + "/" + path, body));
      }
      // Lookups then read that file through the cache: code 9 gives its name, and an absent code
      // gives null.
      Assert.Equal("Подано", statuses.FindByCodeUsingCache(9).name);
      Assert.Null(statuses.FindByCodeUsingCache(99));
    }
  }
}
