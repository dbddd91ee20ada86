/*
 * Builds the signed request that closes an appeal without consideration, giving its registration
 * number and reason; the report text, signature and report files are set later by code in this
 * assembly.
 */
using IPO_SO_Shared;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace VeldeLin
{
    public sealed class WithoutConsiderationParams : ParamsWithReportFiles
    {
        public WithoutConsiderationParams(MyOrgStoredSettings ss, string regNumber, string reason) : base(ss.SO_KEY)
        {
            RegNumber = regNumber;
            Reason = reason;
        }

        [JsonProperty("regNumber")]
        public string RegNumber { get; set; }

        [JsonProperty("reason")]
        public string Reason { get; set; }

        public string ReportText { get; internal set; }

        public string ReportSignature { get; internal set; }

        public List<OutReportFile> Files { get; internal set; }
    }
}
