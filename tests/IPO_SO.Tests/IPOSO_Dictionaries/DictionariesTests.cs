/*
 * Tests dictionary handling: one selected dictionary is downloaded from the appeals-service
 * fixture into the data folder's DICTIONARIES and read back, and SOATO rows are written into the
 * REGION sheet of the Region.xlsx template with a defined name spanning them. The class is in the
 * AppealsServiceTests collection, so it never runs in parallel with the other tests using that
 * service.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using IPO_SO.Logic;
using IPO_SO.Tests.VeldeLin;
using IPO_SO_Shared;
using VeldeLin;
using Xunit;

namespace IPO_SO.Tests.IPOSO_Dictionaries {
  [Collection(nameof(AppealsServiceTests))]
  public class DictionariesTests : IClassFixture<AppealsServiceFixture> {
    readonly MyOrgStoredSettings _ss;
    public DictionariesTests(AppealsServiceFixture f) { _ss = f.Ss; }

    [Fact]
    public async Task SelectedDictionaryIsDownloadedIntoTheDataFolderAndReadBack() {
      // Requests under this URL prefix are created by FrameworkLikeRequest instead of the default
      // HTTP handler.
      WebRequest.RegisterPrefix(_ss.SO_URL + "/nsi/v2/ReAppealTypes/GetAll", new FrameworkLikeRequest());
      DictionariesContainer.Current[DictionaryKind.ReAppealTypes] = ReAppealTypes_SPR.Instance;
      var dic = new DictionaryVM { Kind = DictionaryKind.ReAppealTypes, Checked = true };

      // On success the dictionary is marked Updated and its check mark is cleared; only the final
      // JSON file may remain, with no .tmp beside it.
      Assert.True(await DictionariesUpdaterTask.Instance.UpdateSelectedAsync(new[] { dic }, DictionaryUpdateSource._0_SoSite, _ss));
      Assert.Equal(DictionaryStatusKind.Updated, dic.Status);
      Assert.False(dic.Checked);
      Assert.True(File.Exists(Path.Combine(AppFolders.PathToDictionaries, "ReAppealTypes.json")));
      Assert.False(File.Exists(Path.Combine(AppFolders.PathToDictionaries, "ReAppealTypes.json.tmp")));
      Assert.Equal(new[] { "Индивидуальное", "Коллективное" }, ReAppealTypes_SPR.Instance.GetAll().Select(x => x.name));
    }

    [Fact]
    public void SoatoRowsGoToTheRegionSheetOfTheTemplateAndTheNamedRangeCoversThem() {
      Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory); // шаблон Reports/Region.xlsx лежит рядом с программой
      var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xlsx");
      using (var x = new ExcelOpenXML(path, "REGION")) {
        x.AddRecordForDictionary(2U, "Минская обл.", 1, 0, false, 0, "101", "6", "6000000000");
        x.AddRecordForDictionary(3U, "Минский р-н", 2, 1, false, 1, "102", "20", "6220000000");
        // Row 1 comes from the template; with data in rows 2 and 3 and 3U passed here, the defined
        // name covers REGION!$A$1:$J$3.
        x.AddDocumentNames(3U);
      }
      using (var doc = SpreadsheetDocument.Open(path, false)) {
        Assert.Equal("REGION!$A$1:$J$3", doc.WorkbookPart.Workbook.GetFirstChild<DefinedNames>().GetFirstChild<DefinedName>().Text);
        var rows = doc.WorkbookPart.WorksheetParts.Single().Worksheet.GetFirstChild<SheetData>().Elements<Row>().ToArray();
        Assert.Equal(3, rows.Length);
        // Ten cells, A to J: the name, 2, 1, false written as 0, 1, two 0 cells that the call does
        // not pass, then the three codes.
        Assert.Equal(new[] { "Минский р-н", "2", "1", "0", "1", "0", "0", "102", "20", "6220000000" }, rows[2].Elements<Cell>().Select(c => c.CellValue.Text));
      }
      File.Delete(path);
    }
  }
}
