/*
 * Builds the signed request that redirects an appeal to other organizations. It carries a
 * transmittal letter, a notice for the applicant, applicant files and flags for partial redirect
 * and control. The report text and signature are left for code in this assembly to set.
 */
using IPO_SO_Shared;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace VeldeLin
{
    public sealed class RedirectParams : ParamsWithReportFiles
    {
        public RedirectParams(MyOrgStoredSettings ss, string regNumber,
            List<string> orgsTo, TransmittalLetter transmittalLetter, string notifyToApplicant,
            UploadFile[] applicantFiles, bool isPartlyRedirect, bool IsControl) : base(ss.SO_KEY)
        {
            this.regNumber = regNumber;
            this.orgsTo = orgsTo;
            this.TransmittalLetter = transmittalLetter;
            this.notifyToApplicant = notifyToApplicant;
            this.isPartlyRedirect = isPartlyRedirect;
            this.IsControl = IsControl;

            // Expects a non-null array. One file goes to applicantFile, while zero or several go
            // to applicantFiles, and the other property stays null.
            if (applicantFiles.Length == 1)
                applicantFile = applicantFiles[0];
            else
                this.applicantFiles = applicantFiles;
        }

        public string regNumber { get; }

        public List<string> orgsTo { get; }

        public TransmittalLetter TransmittalLetter { get; }

        public string notifyToApplicant { get; }

        public UploadFile applicantFile { get; }

        public UploadFile[] applicantFiles { get; }

        public bool isPartlyRedirect { get; }

        public bool IsControl { get; }

        public string ReportText { get; internal set; }

        public string ReportSignature { get; internal set; }
    }
}
