/*
 * Builds the signed request for completing an appeal. It carries the response registration number,
 * consideration result, response forms, case number, response files and response signature. Values
 * are fixed at construction except the signature, the status id and the two report fields, which
 * stay writable.
 */
using IPO_SO_Shared;
using Newtonsoft.Json;
using System.Linq;

namespace VeldeLin
{
    public sealed class CompleteParams : ParamsWithReportFiles
    {
        public CompleteParams(MyOrgStoredSettings ss, string idn, string responseRegNumber,
            string appealConsResult, int[] appealResponseForm,
            string caseNum, UploadFile[] uFiles, string responseSignature,
            long completeStatusId) : base(ss.SO_KEY)
        {
            IDN = idn;
            ResponseRegistrationNumber = responseRegNumber;
            AppealConsiderationResult = appealConsResult;
            AppealResponseForm = appealResponseForm;
            CaseNumber = caseNum;
            ResponseSignature = responseSignature;

            // Splits the files: the first goes to file and the rest to responseFiles. Three files
            // give one plus two, and one file gives an empty responseFiles. Null or empty input
            // leaves both properties null.
            if (uFiles != null && uFiles.Length > 0)
            {
                UFile = uFiles.First();
                UFiles = uFiles.Skip(1).ToArray();
            }

            CompleteStatusId = completeStatusId;
        }

        [JsonProperty("regNumber")]
        public string IDN { get; }

        [JsonProperty("responseRegistrationNumber")]
        public string ResponseRegistrationNumber { get; }

        [JsonProperty("AppealConsiderationResult")]
        public string AppealConsiderationResult { get; }

        [JsonProperty("AppealResponseForm")]
        public int[] AppealResponseForm { get; }

        [JsonProperty("caseNumber")]
        public string CaseNumber { get; }

        [JsonProperty("file")]
        public UploadFile UFile { get; }

        [JsonProperty("responseFiles")]
        public UploadFile[] UFiles { get; }

        [JsonProperty("responseSignature")]
        public string ResponseSignature { get; set; }

        /// <summary>
        /// ReportText and ReportSignature can be assigned only from inside this assembly.
        /// </summary>
        public string ReportText { get; internal set; }

        public string ReportSignature { get; internal set; }

        public long CompleteStatusId { get; set; }
    }
}
