using System.ComponentModel.DataAnnotations.Schema;

namespace IPO_SO_Persistent
{
    /// <summary>
    /// Системная запись БД (одна): версия, с которой создана БД, и адрес СО
    /// </summary>
    [Table("APP_SYSTEM_ITEMS")]
    public class DB_AppSystemItem : BasePersistent
    {
        public int MajorVer { get; set; }
        public int MinorVer { get; set; }
        public string SoUrl { get; set; }
    }

    /// <summary>
    /// Лицензия (одна запись): ключ и данные, расшифровываемые LicManager
    /// </summary>
    [Table("IPO_LICENSES")]
    public class DB_IpoLicense : BasePersistent
    {
        public string Key { get; set; }
        public string Data { get; set; }
    }
}
