/*
 * Builds the signed request that confirms unloading of one appeal by wrapping its registration
 * number in a single-element regNumbers array.
 */
using IPO_SO_Shared;
using Newtonsoft.Json;

namespace VeldeLin
{
    public sealed class ConfirmUnloadAppealsParams : BaseLoginParams
    {
        internal ConfirmUnloadAppealsParams(MyOrgStoredSettings ss, string regNumber) : base(ss.SO_KEY)
        {
            RegNumbers = new[] { regNumber };
            // This is always true; no constructor argument changes it.
            ConfirmForAllSystems = true;
        }

        [JsonProperty("regNumbers")]
        public string[] RegNumbers { get; }

        [JsonProperty("сonfirmForAllSystems")]
        public bool ConfirmForAllSystems { get; }
    }
}
