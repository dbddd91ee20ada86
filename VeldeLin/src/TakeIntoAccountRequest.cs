/*
 * Signed request that carries one appeal's registration number as regNumber, fixed at
 * construction.
 */
using IPO_SO_Shared;
using Newtonsoft.Json;

namespace VeldeLin
{
    public sealed class TakeIntoAccountRequest : BaseLoginParams
    {
        public TakeIntoAccountRequest(MyOrgStoredSettings ss, string regNumber) : base(ss.SO_KEY)
        {
            RegNumber = regNumber;
        }

        [JsonProperty("regNumber")]
        public string RegNumber { get; }
    }
}
