/*
 * Loads the cover letters linked to a set of incoming or outgoing appeal ids. Each query opens its
 * own context and eagerly includes the matched appeal, so the results stay usable after the
 * context is disposed.
 */
namespace IPO_SO {
    using System;
    using System.Data.Entity;
    using System.Linq;
    using System.Threading.Tasks;
    using IPO_SO_Persistent;
    using IPO_SO_Shared;
    using SD = System.Diagnostics;


    internal  static class InLetterRepo {

        public static async Task<DB_CoverLetter[]> GetLettersByInAppealsAsync(int[] ids) {
            using (var db = DCC.Get()) {
                db.DisableProxiesAndLazyLoading();
                // Awaiting inside the using block keeps the context alive until ToArrayAsync
                // finishes. An empty ids array matches no rows.
                return await db.Table_CoverLetters.Where(x => ids.Contains(x.IN_APPEAL.Id)).Include(nameof(DB_CoverLetter.IN_APPEAL)).ToArrayAsync();
            }
        }

        public static async Task<DB_CoverLetter[]> GetLettersByOutAppealsAsync(int[] ids) {
            using (var db = DCC.Get()) {
                db.DisableProxiesAndLazyLoading();
                // Mirrors the incoming query, but matches and loads OUT_APPEAL instead.
                return await db.Table_CoverLetters.Where(x => ids.Contains(x.OUT_APPEAL.Id)).Include(nameof(DB_CoverLetter.OUT_APPEAL)).ToArrayAsync();
            }
        }


    }
}
