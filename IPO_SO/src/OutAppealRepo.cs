/*
 * Loads outgoing appeals created within the last OutsDaysPeriod days by any user of the current
 * user's organization, newest first. Each row is wrapped in an OutAppealVM with its creator and
 * addressee captions. The public methods differ only in the IsError filter they pass.
 */
using System;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using IPO_SO_Persistent;
using IPO_SO_Shared;

namespace IPO_SO
{
    /// <summary>
    /// Отправленные в СО РК организации текущего пользователя за период "Исходящие" (Main.OutsDaysPeriod):
    /// все, принятые в СО и не принятые (ответ СО не 200).
    /// </summary>
    internal static class OutAppealRepo
    {
        public static Task<OutAppealVM[]> GetAllSendedAsync() => GetAsync(x => true);

        public static Task<OutAppealVM[]> GetAllPassedAsync() => GetAsync(x => !x.IsError);

        public static Task<OutAppealVM[]> GetAllRejectedAsync() => GetAsync(x => x.IsError);

        static async Task<OutAppealVM[]> GetAsync(Expression<Func<DB_OutAppeal, bool>> filter)
        {
            // Example: with a period of 7, rows created from midnight seven days before today
            // onward are included.
            var from = DateTime.Today.AddDays(-AppSettingsHelper.Main.OutsDaysPeriod);
            var orgId = AppVariables.CurrentUserOrgId;
            using (var db = DCC.Get())
            {
                // This is an unexecuted query: it serves as a subquery in the row filter and is
                // then run separately to build the creator dictionary.
                var users = db.DB_IpoUsers.Where(u => u.OwnerOrg.Id == orgId);
                var rows = await db.Table_Out_Appeals.Include(x => x.Files).Include(x => x.UserRequest).Where(filter)
                    .Where(a => a.CREATE_DATE >= from && users.Any(u => u.Id == a.CREATE_WHO))
                    .OrderByDescending(a => a.Id).ToArrayAsync();
                var creators = await users.ToDictionaryAsync(u => u.Id);
                var ids = rows.Select(x => x.Id).ToArray();
                // Addressee captions for all rows come in one query, grouped by appeal id; an
                // appeal with no addressees gets an empty sequence from the lookup.
                var adrs = (await db.Table_OutAdresats.Where(x => ids.Contains(x.OutAppeal.Id))
                    .Select(x => new { x.OutAppeal.Id, x.AdrCaption }).ToArrayAsync()).ToLookup(x => x.Id, x => x.AdrCaption);
                return rows.Select(x => new OutAppealVM(x, creators[x.CREATE_WHO], adrs[x.Id])).ToArray();
            }
        }
    }
}
