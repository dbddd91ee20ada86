/*
 * Signed filter for appeal queries. ParamGenerator fills the status codes, registration number,
 * date ranges and new-only flag through object initializers.
 */
using IPO_SO_Shared;
using Newtonsoft.Json;

namespace VeldeLin
{
    public sealed class GetAppealsParams : BaseLoginParams
    {
        public GetAppealsParams(string key) : base(key) { }

        public string[] StatusCodes { get; set; }

        public string RegNumber { get; set; }

        [JsonProperty("dateStart")]
        public string DateStart { get; set; }

        [JsonProperty("dateEnd")]
        public string DateEnd { get; set; }

        [JsonProperty("orgDateStart")]
        public string OrgDateStart { get; set; }

        [JsonProperty("orgDateEnd")]
        public string OrgDateEnd { get; set; }

        /// <summary>
        /// Nullable, so leaving it unset stays distinct from false.
        /// </summary>
        public bool? OnlyNew { get; set; }
    }
}
