using IPO_SO_Shared;
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace IPO_SO_Persistent
{
    /// <summary>
    /// Блокировка объекта пользователем на время операции; снимается по ServiceUid.
    /// Один объект - одна блокировка (уникальный индекс IX_Checkin): вставка второй не проходит.
    /// </summary>
    [Table("checkins")]
    public class DB_Checkins : BasePersistent
    {
        [Index("IX_Checkin", 1, IsUnique = true)]
        public CheckinTypeKind Kind { get; set; }
        [Index("IX_Checkin", 2, IsUnique = true)]
        public ObjKind AppealKind { get; set; }
        [Index("IX_Checkin", 3, IsUnique = true)]
        public int ObjectId { get; set; }
        public DateTime TimeStamp { get; set; }
        public int UserId { get; set; }
        public Guid ServiceUid { get; set; } = Guid.NewGuid();
    }
}
