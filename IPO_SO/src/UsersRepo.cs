/*
 * Counts user rows to answer two questions: whether the current user exists, undeleted, with the
 * R50_InboxAccessCanReceive flag set, and how many undeleted users belong to an organisation.
 */
using System;
using System.Linq;
using IPO_SO_Persistent;
using IPO_SO_Shared;

namespace IPO_SO
{
    sealed class UsersRepo
    {
        //--------------------------------------------------------------------------------------------------
        public static bool IsMyUserHasReceiveRight()
        {
            if (DatabaseLogic.CurrentUser == null) return false;
            if (string.IsNullOrEmpty(AppVariables.ActiveIpoConnectionString)) return false;

            
            using (var cx = DCC.Get())
            {
                var cnt = cx.DB_IpoUsers.Count(x => x.Id == DatabaseLogic.CurrentUser.Id && x.IsDeleted == false && x.R50_InboxAccessCanReceive == true);
                // Exactly one match means the right holds. No current user, no connection or zero
                // matches all give false.
                return cnt == 1;
            }
        }

        public static int GetActiveUsersCount(int orgId)
        {
            using (var cx = DCC.Get())
            {
                var res = cx.DB_IpoUsers.Count(x => x.OwnerOrg.Id == orgId && x.IsDeleted == false);
                return res;
            }
        }

        //--------------------------------------------------------------------------------------------------

    }
}
