/*
 * Builds the signed request that changes an appeal's execution period and gives the reason.
 * EditExecutionPeriodResponse receives the reply's registration number, message and code.
 */
using IPO_SO_Shared;
using Newtonsoft.Json;
using System;

namespace VeldeLin
{
    public sealed class EditExecutionPeriodRequest : BaseLoginParams
    {
        public EditExecutionPeriodRequest(MyOrgStoredSettings ss, string regNumber, DateTime exPeriod, string exReason) : base(ss.SO_KEY)
        {
            RegNumber = regNumber;
            // Keeps only the date, so a value at 15:30 on any day becomes that day's yyyy-MM-dd
            // string.
            EditExecutionPeriod = exPeriod.ToString("yyyy-MM-dd");
            EditExecutionPeriodReason = exReason;
        }

        [JsonProperty("regNumber")]
        public string RegNumber { get; }

        public string EditExecutionPeriod { get; }

        public string EditExecutionPeriodReason { get; }
    }

    public sealed class EditExecutionPeriodResponse
    {
        public string regnum { get; set; }

        public string message { get; set; }

        public int code { get; set; }
    }
}
