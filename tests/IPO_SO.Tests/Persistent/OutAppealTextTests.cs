/*
 * Checks, under the server-free EF configuration, that an out-appeal text with no organisation
 * passes entity validation, and that reading a text through OutAppealTextLinkRepo yields null
 * instead of throwing when the database cannot be reached.
 */
using IPO_SO_Persistent;
using IPO_SO_Shared;
using Xunit;

namespace IPO_SO.Tests.Persistent {
  public class OutAppealTextTests {
    static OutAppealTextTests() { NoServerDbConfiguration.Use(); }

    [Fact]
    public void TextWithNoOrganisationIsValid() {
      using (var db = new IpoContext("Data Source=localhost;Initial Catalog=IPO_SO;Integrated Security=True")) {
        db.Table_OutAppealsTexts.Add(new DB_OutAppealText { TextKind = TextKind.TransferText, Value = "Направляем", IsDefault = true });
        // GetValidationErrors checks the added entity against the model rules without saving
        // anything.
        Assert.Empty(db.GetValidationErrors());
      }
    }

    [Fact]
    public void DatabaseErrorGivesNoText() {
      // подключение к БД не настроено: чтение текста падает
      Assert.Null(OutAppealTextLinkRepo.GetText(1, TextKind.TransferText));
    }
  }
}
