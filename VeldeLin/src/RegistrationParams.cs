/*
 * Builds the signed request that registers an appeal under registrationNumberSED. The
 * repeat-appeal flag, reason type codes and previous appeal numbers are passed through as given.
 */
using IPO_SO_Shared;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace VeldeLin
{
    public sealed class RegistrationParams : BaseLoginParams
    {
        public RegistrationParams(MyOrgStoredSettings ss, string regNumber, string registrationNumberSED,
            bool reAppealIndex, List<int> reReasonTypes, List<string> previousAppealRegNum)
            : base(ss.SO_KEY)
        {
            this.regNumber = regNumber;
            this.RegistrationNumberSED = registrationNumberSED;
            this.reAppealIndex = reAppealIndex;
            this.reReasonTypes = reReasonTypes;
            this.previousAppealRegNum = previousAppealRegNum;
        }

        public string regNumber { get; }

        public string RegistrationNumberSED { get; }

        public bool reAppealIndex { get; }

        [JsonIgnore]
        public bool identicalReAppealIndex { get; }

        /// <summary>
        /// Both lists keep the caller's references, so later changes by the caller show up here.
        /// </summary>
        public List<int> reReasonTypes { get; }

        public List<string> previousAppealRegNum { get; }
    }
}
