/*
 * Builds the signed request for an appeal request form. The appeal's registration number is fixed
 * at construction, while the receivers, text, files and request signature are set afterwards.
 */
using IPO_SO_Shared;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace VeldeLin
{
    public sealed class CreateAppealRequestFormRequest : BaseLoginParams
    {
        public CreateAppealRequestFormRequest(MyOrgStoredSettings ss, string regNumber) : base(ss.SO_KEY)
        {
            RegNumber = regNumber;
        }

        [JsonProperty("regNumber")]
        public string RegNumber { get; }

        public List<OrgInfo> receivers { get; set; }

        public string content { get; set; }

        public List<UploadFile> uploadFiles { get; set; }

        public string requestSignature { get; set; }

        public string requestSignerInfo { get; set; }
    }

    /// <summary>
    /// Identifies a receiving organization by its unp and two full-name variants.
    /// </summary>
    public sealed class OrgInfo
    {
        public string unp { get; set; }

        public string fullNameBy { get; set; }

        public string fullNameRus { get; set; }
    }
}
