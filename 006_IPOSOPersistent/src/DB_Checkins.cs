using IPO_SO_Shared;
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace IPO_SO_Persistent
{
    /// <summary>
    /// Блокировка объекта пользователем на время операции; снимается по ServiceUid
    /// </summary>
    [Table("checkins")]
    public class DB_Checkins : BasePersistent
    {
        public CheckinTypeKind Kind { get; set; }
        public ObjKind AppealKind { get; set; }
        public int ObjectId { get; set; }
        public DateTime TimeStamp { get; set; }
        public int UserId { get; set; }
        public Guid ServiceUid { get; set; } = Guid.NewGuid();
    }
}
