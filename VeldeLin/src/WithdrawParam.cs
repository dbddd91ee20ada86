/*
 * Builds the signed request that withdraws an appeal and carries its registration number and
 * files, and also exposes a fixed .docx file name.
 */
using IPO_SO_Shared;
using Newtonsoft.Json;

namespace VeldeLin
{
    public sealed class WithdrawParam : ParamsWithReportFiles
    {
        /// <summary>
        /// Регистрационный номер обращения
        /// </summary>
        [JsonProperty("regNumber")]
        public string RegNumber { get; set; }

        [JsonProperty("withdrawFile")]
        public UploadFile WdFile { get; set; }
        [JsonProperty("withdrawFiles")]
        public UploadFile[] WdFiles { get; set; }
        /// <summary>
        /// Joins the two constants below into the fixed name with its .docx extension.
        /// </summary>
        public static string wfileNameFull => wfileNamePure + wfileNameExt;
        public const string wfileNamePure = "Обоснование отзыва СозданоИПО";
        public const string wfileNameExt = ".docx";

        public WithdrawParam(MyOrgStoredSettings ss, string regNumber, UploadFile[] wdFiles)
            : base(ss.SO_KEY)
        {
            RegNumber = regNumber;

            // Null or empty input leaves WdFiles null. Otherwise every file, even a single one,
            // goes into WdFiles, and the constructor never assigns WdFile.
            if (wdFiles != null && wdFiles.Length > 0)
            {
                WdFiles = wdFiles;
            }
        }

        public string ReportText { get; internal set; }

        public string ReportSignature { get; internal set; }
    }
}
