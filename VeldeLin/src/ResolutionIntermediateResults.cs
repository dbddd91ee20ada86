/*
 * Carries one intermediate result of a resolution with its author, date and signature details as
 * strings, plus one file and a separate file list.
 */
using System.Collections.Generic;

namespace VeldeLin
{
    public sealed class ResolutionIntermediateResults
    {
        public string intermediateResult { get; set; }
        public string authorFullName { get; set; }
        public string date { get; set; }
        public string signature { get; set; }
        public string signerInfo { get; set; }
        public string signDate { get; set; }
        public UploadFile IntermediateResultFile { get; set; }
        public List<UploadFile> IntermediateResultFiles { get; set; }
    }
}
