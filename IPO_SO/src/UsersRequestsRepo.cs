/*
 * Fetches the data blob that answers a user request. The row with the given id is joined to rows
 * whose ParentTag equals its ServiceTag, then to those rows' request data.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using IPO_SO_Persistent;
using IPO_SO_Shared;
using System.Data.Entity;

namespace IPO_SO
{
    sealed class UsersRequestsRepo
    {
        //-----------------------------------------------------------------
        public static async Task<byte[]> GetResponseContentAsync(int requestId)
        {
            using (var cx = DCC.Get())
            {
                var arch = await (from ur1 in cx.Table_User_Requests.Where(ur1 => ur1.Id == requestId)
                    join ur2 in cx.Table_User_Requests on ur1.ServiceTag equals ur2.ParentTag
                    join urd in cx.Table_Users_Requests_Datas on ur2.REQUEST_DATA.Id equals urd.Id
                    select urd.DATA).FirstOrDefaultAsync();

                // Null when no linked row with data exists. When there are several, this is the
                // first one the database returns, since no order is set.
                return arch;
            }
        }
        //-----------------------------------------------------------------
    }
}
