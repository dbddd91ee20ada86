/*
 * Tests the incoming side: appeals fetched from the appeals-service fixture become in-appeal
 * records by sender kind, a citizen without an address still gets a service summary, and packet
 * JSON is written out as files by JContentExtractor. Both the service fixture and the SED fixture
 * with cards are requested, and the class sits in the AppealsServiceTests collection. Dictionary
 * singletons are reset by reflection around the summary test.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using IPO_SO.Tests.IPOSO_Outgoing;
using IPO_SO.Tests.VeldeLin;
using IPO_SO_Shared;
using Newtonsoft.Json;
using VeldeLin;
using Xunit;

namespace IPO_SO.Tests.IPOSO_Incoming {
  [Collection(nameof(AppealsServiceTests))]
  public class IncomingTests : IClassFixture<AppealsServiceFixture>, IClassFixture<SedWithCardsFixture> {
    readonly MyOrgStoredSettings _ss;
    /// <summary>
    /// The SED fixture is taken only so that the shared provider is logged in; its value is not
    /// used.
    /// </summary>
    public IncomingTests(AppealsServiceFixture f, SedWithCardsFixture _) { _ss = f.Ss; }

    [Fact]
    public async Task DownloadedAppealsBecomeRecordsOfTheirSenderKind() {
      // The period runs from a month ago to tomorrow, so appeals dated today are included.
      var json = ParamGenerator.GenerateForTestAndDictionariesStr(_ss.SO_KEY, SoCore.ClientID, null, DateTime.Today.AddMonths(-1), DateTime.Today.AddDays(1));
      var ri = await AppealsDownloader.GetAppealsToFileAsync(_ss, json, true);
      // Appeals are keyed by identification number; a duplicate number would make ToDictionary
      // throw.
      var appeals = JsonConvert.DeserializeObject<SO_Appeal[]>(File.ReadAllText(ri.FilePath)).ToDictionary(x => x.AppealDetails.IdentificationNumber);

      // The citizen appeal gives no extra letters and a single applicant flagged as the sender
      // name.
      var person = AppealsDownloaderTask.ToInAppeal(appeals["IPO2024010100001"], out var letters);
      Assert.Equal(AppealSenderCategoryKind.Физическое_или_должностное_лицо, person.SenderCategory);
      Assert.Equal("Иванов Иван Иванович", person.SenderName);
      Assert.Equal("Прошу отремонтировать крышу.", Encoding.UTF8.GetString(Assert.Single(person.Files).FILE_DATA.FILE_CONTENT));
      var a = Assert.Single(person.Applicants);
      Assert.True(a.IS_SENDER_NAME);
      Assert.Equal(("5000000000", 1, "220030"), (a.TER_CODE, a.STREET_CODE, a.INDEX));
      Assert.Empty(letters);

      // The organisation appeal's first applicant carries the organisation's name, UNP and signer.
      var org = AppealsDownloaderTask.ToInAppeal(appeals["IPO2024010100002"], out _);
      Assert.Equal(AppealSenderCategoryKind.Организация, org.SenderCategory);
      Assert.Equal(("ООО «Заявитель»", "190000003", "Петров Пётр Петрович"), (org.Applicants[0].NAME, org.Applicants[0].UNP, org.Applicants[0].SignAppealPerson));
    }

    [Fact]
    public async Task AnApplicantWithoutAnAddressIsSummarisedAndSavedLikeAnyOther() {
      // Справочники СО пусты: статус обращения 0 в них не найден.
      foreach (var d in new[] { DictionaryKind.ReThemesOgul, DictionaryKind.ReRequestStatuses, DictionaryKind.ReFormTypes, DictionaryKind.ReAppealViewTypes, DictionaryKind.ReAppealTypes })
        File.WriteAllText(Path.Combine(AppFolders.PathToDictionaries, d + ".json"), "[]");
      var idd = new SO_IndividualDetailsData { LastName = "Иванов", IndividualStatus = IndividualStatusKind._1_Гражданин, Address = null }; // "Address": null
      // Reset before, so the summary reads the empty files just written, and again in finally.
      DropDictionaries();
      try { Assert.Contains("Содержание: Прошу.", ServiceFileCreator.GenerateServiceFileContent(new SO_Appeal { IndividualDetails = idd, AppealDetails = new SO_AppealData { AppealContent = "Прошу." } }, DateTime.Now)); }
      finally { DropDictionaries(); }

      // Сохранение гражданина в СЭД доходит до настроек организации - в БД программы, которой здесь нет.
      var e = await Assert.ThrowsAsync<InvalidOperationException>(() => CitizenHelper.AddCitizenAsync(idd, null, null));
      Assert.Contains("БД ИПО_СО", e.Message);
    }

    // Справочник СО - одиночка с папкой на момент создания: создаётся в папке этого теста и не остаётся другим.
    static void DropDictionaries() {
      // Takes each type whose direct base is a closed BaseSoDictionary<,> and nulls that base's
      // private static instance field; every closed generic base has its own copy of the field.
      foreach (var t in typeof(ReAppealTypes_SPR).Assembly.GetTypes().Where(t => t.BaseType?.IsGenericType == true && t.BaseType.GetGenericTypeDefinition() == typeof(BaseSoDictionary<,>)))
        t.BaseType.GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
    }

    [Fact]
    public void PacketFilesAreExtractedWhateverTheCaseOfTheirFields() {
      var dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
      Directory.CreateDirectory(dir);
      try {
        string b64(string s) => Convert.ToBase64String(Encoding.UTF8.GetBytes(s));
        // Field names differ in case, such as fileName and FileName or filesignature and
        // FileSignature, and all must be read; entry e has null content.
        JContentExtractor.ExtractTo($"{{\"regNumber\":\"1\",\"files\":[{{\"fileName\":\"a/b\",\"fileExtension\":\".txt\",\"fileContent\":\"{b64("x")}\",\"filesignature\":\"{b64("s")}\"}}],"
          + $"\"ReportFiles\":[{{\"FileName\":\"r\",\"FileExtension\":\".pdf\",\"FileContent\":\"{b64("y")}\",\"FileSignature\":null}},{{\"FileName\":\"e\",\"FileContent\":null}}]}}", dir);
        // Worked: the prefixes 1 and 2 follow the files' order across both lists, the slash in a/b
        // becomes _, a signature adds a .p7s file, and entry e with null content gives none.
        Assert.Equal(new[] { "1_a_b.txt", "1_a_b.txt.p7s", "2_r.pdf" }, Directory.GetFiles(dir).Select(Path.GetFileName).OrderBy(x => x));
        Assert.Equal("s", File.ReadAllText(Path.Combine(dir, "1_a_b.txt.p7s")));
      }
      finally { Directory.Delete(dir, true); }
    }
  }
}
