using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace IPO_SO_Persistent
{
    /// <summary>
    /// Файл обращения или сопроводительного письма; содержимое хранится отдельно (FILE_DATA_Id),
    /// чтобы очистка могла обнулить его, не загружая.
    /// </summary>
    [Table("APPEALS_FILES")]
    public class DB_AppealFile : TrackedPersistent
    {
        public string NAME { get; set; }
        public string EXTENSION { get; set; }
        public long SIZE { get; set; }
        public int Kind { get; set; }

        public virtual DB_InAppeal IN_APPEAL { get; set; }
        public virtual DB_CoverLetter DB_CoverLetter { get; set; }
        public virtual DB_AppealFileData FILE_DATA { get; set; }
        public virtual DB_Signature SIGNATURE { get; set; }
    }

    /// <summary>
    /// Содержимое файла
    /// </summary>
    [Table("APPEAL_FILE_DATA")]
    public class DB_AppealFileData : TrackedPersistent
    {
        public byte[] FILE_CONTENT { get; set; }
    }

    /// <summary>
    /// ЭЦП (base64) файла или обращения и результат её проверки
    /// </summary>
    [Table("SIGNATURES")]
    public class DB_Signature : TrackedPersistent
    {
        public string CONTENT { get; set; }
        public string CERTIFICATE_OWNER { get; set; }
        public string CheckDetails { get; set; }
    }
}
