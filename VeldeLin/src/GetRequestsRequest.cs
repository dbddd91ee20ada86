/*
 * Signed, paged query for requests that starts at page 1 with 100 items per page; the optional
 * filters stay null unless set.
 */
using IPO_SO_Shared;
using Newtonsoft.Json;

namespace VeldeLin
{
    public sealed class GetRequestsRequest : BaseLoginParams
    {
        public int page { get; set; } = 1;

        public int pageSize { get; set; } = 100;

        public GetRequestsRequest(MyOrgStoredSettings ss)
            : base(ss.SO_KEY)
        {
        }

        public string createDate { get; set; }

        public string receiverSearch { get; set; }

        public bool? isFromOrg { get; set; }

        public bool? isAnswered { get; set; }
    }
}
