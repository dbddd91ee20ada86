/*
 * Writes a text value into an additional attribute of a registration card through the EditArAsync
 * stored procedure, then logs it. Both methods follow the same path: build a card label from
 * number and date, call the procedure, and log the result. On failure they look up the card's
 * document group, write an error text that includes a hint, and throw it. SetValueAsync takes an
 * enum and stores the text that GetDescription returns for it, while EditArAsync stores a given
 * string.
 */
using EdDelo;
using EdExtensions;
using IPO_SO;
using IPO_SO_Loggers;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace IPO_SO
{
  internal static class ArHelper
  {

    public static async Task SetValueAsync<T>(int isn, string num, DateTime? dat, string apiName, T value) where T : Enum
    {
      // When dat is null the label still contains "от" followed by an empty date.
      var rci = $"РК №{num} от {dat?.ToShortDateString()}";
      var arValue = value.GetDescription();

      var msg1 = $"Изменён доп. реквизита для РК isn:{isn} ({rci}) доп.рек:'{apiName}' значение:'{arValue}'";
      try
      {
        await Hatiko.CurrentProvider.StoredProcedures.EditArAsync(isn, apiName, arValue, DataTypeKind.String, false);
        Sender_Logger.Instance.Write(msg1);
      }
      catch (Exception ex)
      {
        // The group name is fetched only for the error text, by SQL in Direct mode and by a
        // graph query otherwise; if this lookup throws too, its exception replaces the original
        // one.
        var dgName = Hatiko.ApiKind == DeloApiKind.Direct ? await Hatiko.CurrentProvider.ExecuteScalarAsync<string>($@"select DOCGROUP_CL.CLASSIF_NAME from DOC_RC join DOCGROUP_CL on DOCGROUP_CL.DUE = DOC_RC.DUE_DOCGROUP where DOC_RC.ISN_DOC = {isn}") :
          await Hatiko.CurrentProvider.ExecuteScalarAsync<string>($@"{{getDocRc(isnDoc:{isn}){{docgroupCl{{classifName}}}}}}");
        // The message adds the root cause text and a hint naming the attribute and group; each
        // CRLF pair leaves a blank line between the parts.
        var msg = msg1 + $"\r\n\r\nРезультат: {ex.GetRootMessage()}" +
          $"\r\n\r\nПроверьте наличие доп. реквизита \"{apiName}\" в группе документов \"{dgName}\".";
        Sender_Logger.Instance.Write(msg);
        // A plain Exception with only this text is thrown, so callers get the combined message
        // without the caught exception attached as inner exception.
        throw new Exception(msg);
      }

    }

    /// <summary>
    /// Same flow as SetValueAsync, but the date is required and the value is passed through
    /// unchanged.
    /// </summary>
    public static async Task EditArAsync(int isn, string num, DateTime dat, string apiName, string value)
    {
      var rci = $"РК №{num} от {dat.ToShortDateString()}";

      var msg1 = $"Изменение доп. реквизита для РК isn:{isn} ({rci}) доп.рек:'{apiName}' значение:'{value}'";
      try
      {
        await Hatiko.CurrentProvider.StoredProcedures.EditArAsync(isn, apiName, value, DataTypeKind.String, false);
        // Success goes to the trace log here, while SetValueAsync writes success to the sender
        // log.
        Trace__Logger.Instance.Write(msg1);
      }
      catch (Exception ex)
      {
        var dgName = Hatiko.ApiKind == DeloApiKind.Direct ? await Hatiko.CurrentProvider.ExecuteScalarAsync<string>($@"select DOCGROUP_CL.CLASSIF_NAME from DOC_RC join DOCGROUP_CL on DOCGROUP_CL.DUE = DOC_RC.DUE_DOCGROUP where DOC_RC.ISN_DOC = {isn}") :
          await Hatiko.CurrentProvider.ExecuteScalarAsync<string>($@"{{getDocRc(isnDoc:{isn}){{docgroupCl{{classifName}}}}}}");
        var msg = msg1 + $"\r\n\r\nРезультат: {ex.GetRootMessage()}" +
          $"\r\n\r\nПроверьте наличие доп. реквизита \"{apiName}\" в группе документов \"{dgName}\".";
        Sender_Logger.Instance.Write(msg);
        throw new Exception(msg);
      }

    }

  }
}
