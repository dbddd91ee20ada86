/*
 * Tests the outgoing side against a SED server with prepared cards. SedWithCardsFixture writes a
 * JSON data file of five cards, one send, one resolution and one reply, starts DeloServer on it
 * and logs the program-wide Hatiko provider in. OutgoingTests collects the cards to send, sends
 * them through AppealSender to the appeals-service fixture and checks the effect on the service
 * and on card 300's additional fields. Sending throws InvalidOperationException when it reaches
 * the program's database, which is absent here, so the tests check the state reached before that.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using EdDelo;
using IPO_SO.Tests.EdDelo;
using IPO_SO.Tests.VeldeLin;
using IPO_SO_Shared;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using VeldeLin;
using Xunit;

namespace IPO_SO.Tests.IPOSO_Outgoing {
  /// <summary>
  /// Сервер СЭД (stubs/DeloServer) с РК для отправки по обращению IPO2024010100002 стенда СО; провайдер программы входит в него.
  /// </summary>
  public sealed class SedWithCardsFixture : IDisposable {
    readonly DeloServer _delo;
    /// <summary>
    /// GetTempFileName creates an empty file at once; the constructor overwrites it and Dispose
    /// deletes it.
    /// </summary>
    readonly string _data = Path.GetTempFileName();

    /// <summary>
    /// Builds one card: number isn plus -ОГ, the appeal number in the note as [СО:…], the operation
    /// in sooperation, and one PDF, or none when files is 0.
    /// </summary>
    static object Card(int isn, string op, int daysAgo, string idn = "IPO2024010100002", int files = 1) => new {
      isnDoc = isn, freeNum = isn + "-ОГ", docDate = DateTime.Today.AddDays(-daysAgo), kindDoc = 2, annotat = "Ответ заявителю", note = "[СО:" + idn + "]",
      anonim = 0, arRcValue = new { sooperation = op }, refLetters = new[] { new { citizen = new { citizenSurname = "Иванов" } } },
      files = new[] { new { isn = isn * 10, filename = "ответ.pdf", type = "pdf", fcomm = "", content = "JVBERg==" } }.Take(files)
    };

    public SedWithCardsFixture() {
      File.WriteAllText(_data, JsonConvert.SerializeObject(new {
        users = new { delo = "delo-pass" }, systemInfo = new { dbOwner = "delo", dbVersion = "1.4" },
        currentUserCl = new { userCards = new[] { new { homeCard = 1, userCabinets = new[] { new { homeCabinet = 1, isnCabinet = 1 } } } } },
        docRcs = new[] { Card(300, "(019) Принять обращение к сведению", 1), Card(301, "(700) Раскладка", 1), Card(302, "(019) Принять обращение к сведению", 90),
          Card(303, "(780) Признать утратившим и разъяснено", 90, "IPO2024010100001", 0), Card(304, "(790) Записать об отзыве обращения заявителем", 1) },
        refSends = new[] { new { isnRefDoc = 300, isnRefSend = 3001, organizCl = new { classifName = "Система обращений", inn = "100000001" } } },
        resolutions = new[] { new { isnResolution = 5, isnRefDoc = 300, note = "СО: исполнить", weight = 1, authorDepartment = new { surname = "Сидоров" } } },
        replies = new[] { new { isnReply = 7, isnResolution = 5, factDate = DateTime.Today, mainFlag = 1, orderExec = 1,
          stationK = new { classifName = "окончательный" }, executor = new { surname = "Петров" } } }
      }));
      _delo = new DeloServer(_data);
      // Init runs only if no provider exists yet; the existing or new provider is then logged into
      // this server, and Wait blocks the constructor until login ends.
      if (Hatiko.CurrentProvider == null) Hatiko.Init(DeloApiKind.Graf);
      Hatiko.CurrentProvider.LoginAsync(_delo.Url, "delo", "delo-pass").Wait();
    }

    public void Dispose() {
      _delo.Dispose();
      File.Delete(_data);
    }
  }

  [Collection(nameof(AppealsServiceTests))]
  public class OutgoingTests : IClassFixture<AppealsServiceFixture>, IClassFixture<SedWithCardsFixture> {
    readonly MyOrgStoredSettings _ss;
    public OutgoingTests(AppealsServiceFixture f, SedWithCardsFixture _) { _ss = f.Ss; }

    [Fact]
    public async Task CardsWithAnOperationToSendOfThePeriodAreCollectedWithFilesAndAddresseesAndVerified() {
      // Without ShowAllToSend only 300 qualifies; 302 and 303 come back once it is on, so the
      // period drops them, while 301 and 304 stay out either way.
      var rcs = await AppealsUploaderTask.Instance.GetAppealsToSentAsync(_ss);
      var rc = Assert.Single(rcs);
      Assert.Equal(300, rc.Isn);
      Assert.Equal(SoOperationKind._019_Принять_обращение_к_сведению, rc.SoOperation);
      Assert.Equal("IPO2024010100002", rc.AppealIdNumber);
      Assert.Equal("Иванов", rc.SenderName);
      Assert.Equal("100000001", Assert.Single(rc.Addresses).UNP);
      Assert.True(Assert.Single(rc.Files).MarkToSend);
      Assert.True(rc.ReadyToSent);

      // ShowAllToSend is a static flag, reset in finally so later tests get the default list.
      Statiko.ShowAllToSend = true;
      try { Assert.Equal(new[] { 300, 302, 303 }, (await AppealsUploaderTask.Instance.GetAppealsToSentAsync(_ss)).Select(x => x.Isn)); }
      finally { Statiko.ShowAllToSend = false; }
    }

    [Fact]
    public async Task AnAcceptedOperationChangesTheAppealAndARejectedOneGoesIntoTheCardsHistory() {
      var rc = Assert.Single(await AppealsUploaderTask.Instance.GetAppealsToSentAsync(_ss));
      using (var sender = new AppealSender(_ss)) {
        // Принято (019): обращение принято к сведению; запись обмена в БД программы здесь невозможна - без БД отправка на ней и останавливается.
        await Assert.ThrowsAsync<InvalidOperationException>(() => sender.SendAsync(rc));
        // The first send has moved the appeal to status 19, and nothing was written to card 300's
        // fields before the database step threw.
        Assert.Equal(19, (int)await AppealsDownloader.GetAppealStatusCodeAsync(_ss, "IPO2024010100002"));
        Assert.Empty(await ArWritesAsync());

        // Не принято: статус уже конечный; ответ СО ложится в историю статусов РК.
        await Assert.ThrowsAsync<InvalidOperationException>(() => sender.SendAsync(rc));
        Assert.Contains(await ArWritesAsync(), x => x.Item1 == "soappealstatushistory" && x.Item2.Contains("имеет конечный статус 19"));
      }
    }

    [Fact]
    public async Task ResolutionParametersComeFromTheCardsResolutionAndTheServiceTakesThem() {
      var rc = Assert.Single(await AppealsUploaderTask.Instance.GetAppealsToSentAsync(_ss));
      using (var sender = new AppealSender(_ss)) {
        // The author comes from resolution 5's department surname and the executor from reply 7,
        // both linked to card 300 in the fixture data.
        var p = await sender.Create_210_ParamAsync(rc);
        Assert.Equal("Сидоров", p.Resolution.AuthorFullNameAndPosition);
        Assert.Equal("Петров", Assert.Single(p.Resolution.ExecutionResults).FullNameAndPosition);
        Assert.Equal(200, (await SoCore.CreateResolutionAsync(IPO_SO_Loggers.Sender_Logger.Instance, _ss, p)).SoCode);
      }
    }

    [Fact]
    public async Task TheEarlierCardOfAWithdrawalIsSentAsAWithdrawal() {
      Statiko.ShowAllToSend = true;
      try {
        // Card 303 is listed only with ShowAllToSend on, since it is 90 days old.
        var rc = (await AppealsUploaderTask.Instance.GetAppealsToSentAsync(_ss)).Single(x => x.Isn == 303);
        using (var sender = new AppealSender(_ss))
          await Assert.ThrowsAsync<InvalidOperationException>(() => sender.SendAsync(rc)); // без БД программы - на записи обмена
        // Status 10 on the other appeal is set by the service before the send stops at the
        // database.
        Assert.Equal(10, (int)await AppealsDownloader.GetAppealStatusCodeAsync(_ss, "IPO2024010100001"));
      }
      finally { Statiko.ShowAllToSend = false; }
    }

    static async Task<Tuple<string, string>[]> ArWritesAsync() {
      // Reads up to 100 additional-field writes of card 300 over GraphQL and reduces each item to
      // an (apiName, value) pair.
      JObject resp = await Hatiko.CurrentProvider.ExecuteDynamicAsync("{r:editArsPg(first:100,filter:{isnDoc:{equal:{value:300}}}){items{apiName,value}}}");
      return resp["data"]["r"]["items"].Select(x => Tuple.Create((string)x["apiName"], (string)x["value"])).ToArray();
    }
  }
}
