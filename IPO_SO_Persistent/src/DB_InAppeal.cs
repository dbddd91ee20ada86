/*
 * Entity Framework maps an incoming appeal to IN_APPEALS. Scalar columns hold the identification
 * number, dates, type and topic codes, sender data, repeat flags, SED registration state and
 * visibility. Virtual navigation properties reach the owning organization, the user request, the
 * signature, a linked appeal, the files and the applicants. The creation date and user come from
 * the TrackedPersistent constructor, which runs whenever the object is built.
 */
using IPO_SO_Shared;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace IPO_SO_Persistent
{
    /// <summary>
    /// Входящее обращение (запрос, ответ на запрос) из СО
    /// </summary>
    [Table("IN_APPEALS")]
    public class DB_InAppeal : TrackedPersistent, IOrgOwner
    {
        public string IdentificationNumber { get; set; }
        public DateTime IN_APPEAL_DATE { get; set; }
        public int APPEAL_TYPE { get; set; }
        public int APPEAL_KIND { get; set; }
        public string APPEAL_CONTENT { get; set; }
        public int TOPIC_CODE { get; set; }
        /// <summary>
        /// TOPIC_CODE is a non-nullable int and always holds a value, whereas a missing subtopic is
        /// stored as NULL.
        /// </summary>
        public int? SUBTOPIC_CODE { get; set; }
        public AppealSenderCategoryKind SenderCategory { get; set; }
        public string SenderName { get; set; }
        public bool IsRepeat { get; set; }
        public bool RE_APPEAL_INDEX { get; set; }
        public string RE_REASON_TYPES { get; set; }
        public bool Identical_ReAppealIndex { get; set; }
        public InEntityKind EntityKind { get; set; }
        /// <summary>
        /// Both Guid ids are nullable, so either one may be absent in a row.
        /// </summary>
        public Guid? ZO_Zapros_ID { get; set; }
        public Guid? ZO_Otvet_ID { get; set; }
        public bool RequestLinkedAppealDownloaded { get; set; }
        public AppealVisibilityKind APPEAL_VISIBILITY { get; set; }
        /// <summary>
        /// Колонка INT, добавляемая DbUpdater (1 - контрольное).
        /// </summary>
        public int IsControl { get; set; }

        //регистрация в СЭД
        public int? SED_ISN { get; set; }
        /// <summary>
        /// The SED number and date are nullable, so a row can exist before registration;
        /// IsRegistered and NonReg are separate flags that this class does not tie to these values.
        /// </summary>
        public string SED_REG_NUMBER { get; set; }
        public DateTime? SED_REG_DATE { get; set; }
        public bool IsRegistered { get; set; }
        /// <summary>
        /// RegisteredBy references a DB_IpoUser row, while WITHOUT_REG_USER below stores only an
        /// int? id with no mapped relationship.
        /// </summary>
        public virtual DB_IpoUser RegisteredBy { get; set; }
        public bool NonReg { get; set; }
        public DateTime? WITHOUT_REG_DATE { get; set; }
        public int? WITHOUT_REG_USER { get; set; }

        public virtual DB_Organization OwnerOrg { get; set; }
        public virtual DB_UserRequest UserRequest { get; set; }
        public virtual DB_Signature Signature { get; set; }
        /// <summary>
        /// Связанное обращение (отзыв); Cleaner чистит его вместе с этим.
        /// </summary>
        public virtual DB_InAppeal APPEAL_WD { get; set; }
        /// <summary>
        /// Files and Applicants are null on a newly constructed object, unlike DB_OutAppeal.Files,
        /// so code that adds to them before assignment or loading must create the list first.
        /// </summary>
        public virtual List<DB_AppealFile> Files { get; set; }
        public virtual List<DB_Applicant> Applicants { get; set; }
    }
}
