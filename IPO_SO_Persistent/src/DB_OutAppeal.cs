/*
 * Entity Framework maps an outgoing document to OUT_APPEALS. Its columns hold the date, content,
 * IPO status, sender, kind and type codes, RC kind, operation, SED registration, error flag,
 * sending details, and a report text with its signature. Virtual references reach the owning
 * organization, the user request, a reason file and the sent-file records.
 */
using EdDelo;
using IPO_SO_Shared;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace IPO_SO_Persistent
{
    /// <summary>
    /// Исходящий документ, отправленный в СО (ответ, операция)
    /// </summary>
    [Table("OUT_APPEALS")]
    public class DB_OutAppeal : TrackedPersistent, IOrgOwner
    {
        public DateTime OUT_APPEAL_DATE { get; set; }
        public string APPEAL_CONTENT { get; set; }
        public SoStatusInIpo StatusIpo { get; set; }
        public string Sender { get; set; }
        public int AppealKind { get; set; }
        public int AppealType { get; set; }
        public string IdentificationNumber { get; set; }
        public RcType RkKind { get; set; }
        public SoOperationKind SoOperation { get; set; }
        /// <summary>
        /// Unlike the nullable SED columns of DB_InAppeal, SedIsn and SedRegDate are non-nullable,
        /// so when they are not set they hold 0 and DateTime.MinValue rather than NULL.
        /// </summary>
        public int SedIsn { get; set; }
        public DateTime SedRegDate { get; set; }
        public string SedRegNumber { get; set; }
        public bool IsError { get; set; }
        public int IsControl { get; set; }
        public string SentDetails { get; set; }
        public DateTime? SentDate { get; set; }
        public string ReportText { get; set; }
        public string ReportSig { get; set; }

        public virtual DB_Organization OwnerOrg { get; set; }
        public virtual DB_UserRequest UserRequest { get; set; }
        /// <summary>
        /// REASON_FILE is a single DB_AppealFile reference, kept apart from Files, whose DB_OutFile
        /// entries hold only names, sizes and ids, not file content.
        /// </summary>
        public virtual DB_AppealFile REASON_FILE { get; set; }
        /// <summary>
        /// Сведения об отправленных файлах; список создан сразу, чтобы в него можно было добавлять до сохранения.
        /// </summary>
        public virtual List<DB_OutFile> Files { get; set; } = new List<DB_OutFile>();
    }
}
