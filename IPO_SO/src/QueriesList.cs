/*
 * Reads and rewrites the notes of resolutions linked to a card whose note contains a marker text.
 * It uses either direct SQL or a GraphQL query, chosen by Hatiko.ApiKind. GetResolNoteAndAuthor
 * returns the note and author surname of a matching resolution. ReplaceResolNoteForSoControl
 * overwrites the note of every matching resolution with a status text built from the card's send
 * progress and the reply date. The two methods filter on similar note patterns, so changes to the
 * marker text should be made in both.
 */
using EdDelo;
using IPO_SO_Loggers;
using IPO_SO_Shared;
using System;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

namespace IPO_SO
{
  internal static class QueriesList
  {
    /// <summary>
    /// Returns null when no resolution matches, otherwise a tuple of the note and the author's
    /// surname.
    /// </summary>
    public async static Task<Tuple<string, string>> GetResolNoteAndAuthor(int rcIsn)
    {
      string auth = null;
      string note;
      // In direct mode a duplicate match throws, while API mode takes the first item returned
      // without counting matches.
      if (Hatiko.ApiKind == DeloApiKind.Direct)
      {
        var sourceQuery = @"
select RESOLUTION.NOTE, DEPARTMENT.SURNAME, RESOLUTION.ISN_RESOLUTION 
from resolution 
join DEPARTMENT on DEPARTMENT.DUE = RESOLUTION.DUE
where isn_ref_doc =<p1> and (lower(RESOLUTION.note) like '%со:%' or lower(RESOLUTION.note) like '%со:контроль%')";
        var dt = (DataTable)await Hatiko.CurrentProvider.ExecuteDynamicAsync(sourceQuery.Replace("<p1>", rcIsn.ToString()));
        // Two or more matching rows throw instead of picking one, so one row gives a tuple and
        // zero rows gives null.
        if (dt.Rows.Count >= 2) throw new Exception("В документе более одной резолюции для перенаправления");
        else if (dt.Rows.Count > 0)
        {
          var row = dt.Rows[0];
          note = Convert.ToString(row[0]);
          auth = Convert.ToString(row[1]);
          return new Tuple<string, string>(note, auth);
        }
        return null;
      }
      else
      {
        string sourceQuery = @"{resolutionsPg(first:1000,filter:{and:[{isnRefDoc:{equal:{value: <p1>}}}{or:[{note:{contains:{value:""со:контроль""}}},{note:{contains:{value:""со:""}}}]}]}){items{isnResolution,note,authorDepartment{surname}}}}";
        var data = await Hatiko.CurrentProvider.ExecuteDynamicAsync(sourceQuery.Replace("<p1>", rcIsn.ToString()));
        if (data.data.resolutionsPg.items.Count > 0)
        {
          var item = data.data.resolutionsPg.items[0];
          note = Convert.ToString(item.note);
          // The author stays null when the resolution has no author department, so callers must
          // handle a null surname.
          if (item.authorDepartment != null) auth = Convert.ToString(item.authorDepartment.surname);
          return new Tuple<string, string>(note, auth);
        }
        return null;
      }
    }

    public async static Task ReplaceResolNoteForSoControl(OutRcViewModel rc, DateTime replyDate)
    {
      try
      {
        Trace__Logger.Instance.Write($"Изменение примечания для резолюций РК isn:{rc.Isn}");
        // Only Accepted yields the redirected text; every other progress value yields the
        // not-accepted text, with replyDate formatted by its default ToString.
        var newNote = rc.SentProgress == SendProgressKind.Accepted
          ? $"<Перенаправлено в СО {replyDate}>"
          : $"<Не принято в СО {replyDate}>";
        Trace__Logger.Instance.Write("Новое примечание: " + newNote);

        if (Hatiko.ApiKind == DeloApiKind.Direct)
        {
          var resolQuery = $"select isn_resolution from resolution where isn_ref_doc={rc.Isn} and (lower(note) like '%со:%' or lower(note) like '%со:контроль%' or lower(note) like '%со:со:контроль%')";
          var isns = (DataTable)await Hatiko.CurrentProvider.ExecuteDynamicAsync(resolQuery);
          // Each matching resolution is updated separately through
          // WebUserSqlExecutor.UpdateHWAsync rather than in one statement.
          foreach (DataRow dr in isns.Rows)
          {
            var resol_isn = Convert.ToInt32(dr[0]);
            var sourceQuery = $"update resolution set note='{newNote}' where isn_resolution={resol_isn}";
            await WebUserSqlExecutor.UpdateHWAsync(sourceQuery, "ReplaceResolNoteForSoControl");
            Trace__Logger.Instance.Write("Запрос на изменение выполнен для резолюции isn:" + resol_isn);
          }
        }
        else
        {
          var query = @"{resolutionsPg(first:1000,filter:{and:[{isnRefDoc:{equal:{value:<p1>}}}{or:[{note:{contains:{value:""со:со:контроль""}}},{note:{contains:{value:""со:контроль""}}},{note:{contains:{value:""со:""}}}]}]}){items{isnResolution}}}";
          query = query.Replace("<p1>", rc.Isn.ToString());
          var data = await Hatiko.CurrentProvider.ExecuteDynamicAsync(query);
          // At most the first 1000 matching resolutions are returned and updated.
          foreach (var item in data.data.resolutionsPg.items)
          {
            var sourceQuery = "mutation{updateResolution(input:{clientMutationId:\"updateResolution\" data:{isnResolution:<p1>note:\"<p2>\"}}){clientMutationId success message messageCode messageData systemMessage}}";
            var risn = Convert.ToString(item.isnResolution);
            sourceQuery = sourceQuery.Replace("<p1>", risn).Replace("<p2>", newNote);
            var updateNoteResponse = await Hatiko.CurrentProvider.ExecuteDynamicAsync(sourceQuery);
            // Request-level errors are checked first, then the mutation's own result object.
            ErrorsProcessor.ProcessRequestErrors(updateNoteResponse);
            ErrorsProcessor.ProcessObjErrors(updateNoteResponse.data.updateResolution);
            Trace__Logger.Instance.Write("Запрос на изменение выполнен");
          }
        }
      }
      catch (Exception ex)
      {
        // The failure is logged and then rethrown, so the caller still sees it.
        Sender_Logger.Instance.Write(ex);
        throw;
      }
    }
  }
}
