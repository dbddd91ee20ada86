/*
 * Entity Framework maps this cover letter to COVER_LETTERS. The inherited constructor stamps the
 * creation date and user. Virtual navigation properties link it to an incoming appeal, an outgoing
 * document and its file records, and DB_AppealFile points back through its DB_CoverLetter
 * property.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace IPO_SO_Persistent
{
    /// <summary>
    /// Сопроводительное письмо входящего обращения или исходящего документа
    /// </summary>
    [Table("COVER_LETTERS")]
    public class DB_CoverLetter : TrackedPersistent
    {
        public DateTime? Date { get; set; }
        public string OrgFromFullName { get; set; }
        public string OrgToFullName { get; set; }
        public string Person { get; set; }
        public string LetterId { get; set; }
        public string Text { get; set; }
        /// <summary>
        /// FilesCnt is stored in its own column, and nothing in this class keeps it equal to the
        /// number of entries in FILES.
        /// </summary>
        public int FilesCnt { get; set; }

        public virtual DB_InAppeal IN_APPEAL { get; set; }
        public virtual DB_OutAppeal OUT_APPEAL { get; set; }
        public virtual List<DB_AppealFile> FILES { get; set; }
    }
}
