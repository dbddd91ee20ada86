using System;
using System.Linq;
using System.Threading.Tasks;
using System.Data.Entity;
using System.Linq.Expressions;
using IPO_SO_Shared;


namespace IPO_SO
{
    internal sealed partial class InAppealsRepo
    {
        /// <summary>
        /// Returns the Ids of appeals owned by the current user's organisation that are not
        /// removed, not registered and not flagged NonReg, or an empty array when none match.
        /// </summary>
        public static async Task<int[]> GetFor_00_NewAppealsCountAsync()
        {
            int[] result = new int[0];

            {
                // The await sits inside the using block, so the context is disposed only after the
                // query has finished.
                using (var DB = DCC.Get())
                {
                    DB.DisableProxiesAndLazyLoading();

                    // This is an inner join on IdentificationNumber, so appeals without a status
                    // row are left out, and an appeal with two status rows yields its Id twice.
                    result = await DB.Table_In_Appeals.Join(DB.Table_AppealsStatuses,
                        e => e.IdentificationNumber,
                        s => s.IdentificationNumber,
                        (e, s) => new
                        {
                            e,
                            s
                        })
                        .Where(h => h.e.APPEAL_VISIBILITY != IPO_SO_Persistent.AppealVisibilityKind.Removed &&
                                    h.e.IsRegistered == false &&
                                    h.e.NonReg == false &&
                                    (h.e.OwnerOrg.Id == AppVariables.CurrentUserOrgId))
                        .Select(h => h.e.Id)
                        .ToArrayAsync();
                }
            }

            return result;
        }
    }
}
