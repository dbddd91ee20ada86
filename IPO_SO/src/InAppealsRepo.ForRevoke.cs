/*
 * Finds the incoming appeals that share a sender name with a given appeal, for revoking, and
 * returns them newest first. The query is limited to the current user's organisation and to three
 * registration or execution statuses. It projects the needed columns, materialises them
 * asynchronously, and then copies them into RevokeInAppeal objects before the context is disposed.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Data.Entity;
using LinqKit;

namespace IPO_SO
{
    using System.Data.Entity;

    using IPO_SO_Persistent;
    using IPO_SO_Shared;

    internal sealed partial class InAppealsRepo
    {
        #region appeals

        /// <summary>
        /// excludId drops the one appeal with that Id, and sender must equal SenderName as the
        /// database compares it.
        /// </summary>
        internal static async Task<RevokeInAppeal[]> GetForRevokeAsync(int excludId, string sender)
        {
            using (var context = DCC.Get())
            {
                // DisableProxiesAndLazyLoading is a call on the context that runs before any query is built.
                context.DisableProxiesAndLazyLoading();

                // The inner join drops appeals with no status row, and an appeal with several
                // matching status rows appears once per row.
                var q = from e in context.Table_In_Appeals

                        join s in context.Table_AppealsStatuses on e.IdentificationNumber equals s.IdentificationNumber

                        where e.Id != excludId && e.SED_ISN != null

                        && e.OwnerOrg.Id == AppVariables.CurrentUserOrgId
                        && e.SenderName == sender

                        && (s.StatusIPO == SoStatusInIpo._040_Зарегистрировано_в_СО
                            || s.StatusIPO == SoStatusInIpo._050_Зарегистрировано_в_СО_с_нарушением_сроков
                            || s.StatusIPO == SoStatusInIpo._180_На_исполнении_в_СО)
                        orderby e.IN_APPEAL_DATE descending
                        select new
                        {
                            // The projection fetches only these columns, and construction happens
                            // after materialisation because LINQ to Entities cannot translate a
                            // parameterised constructor.
                            e.Id,
                            e.IdentificationNumber,
                            e.IN_APPEAL_DATE,
                            e.SenderCategory,
                            e.SenderName,
                            e.APPEAL_CONTENT,
                            e.SED_ISN,
                            s.StatusIPO,
                            e.SED_REG_NUMBER,
                            e.SED_REG_DATE
                        };

                var rows = await q.ToArrayAsync();

                var idsArray = new RevokeInAppeal[rows.Length];
                for (int i = 0; i < rows.Length; i++)
                {
                    var r = rows[i];
                    idsArray[i] = new RevokeInAppeal(r.Id, r.IdentificationNumber, r.IN_APPEAL_DATE, r.SenderCategory, r.SenderName, r.APPEAL_CONTENT, r.SED_ISN, r.StatusIPO, r.SED_REG_NUMBER, r.SED_REG_DATE);
                }

                // When nothing matches, the caller gets a zero-length array.
                return idsArray ?? new RevokeInAppeal[]{};
            }
        }

        #endregion
    }
}
