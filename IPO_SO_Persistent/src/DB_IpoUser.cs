/*
 * Two Entity Framework entities are defined here. DB_IpoUser, in ipo_users, holds login names,
 * FIO, a deletion flag and boolean rights, and is tied to its organization. DB_IpoUserActivity, in
 * ipo_users_activities, is a plain Id-keyed row with a user id, host, Windows login and last
 * activity time.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace IPO_SO_Persistent
{
    /// <summary>
    /// Пользователь ИПО_СО в организации; удаление логическое (IsDeleted)
    /// </summary>
    [Table("ipo_users")]
    public class DB_IpoUser : TrackedPersistent, IOrgOwner
    {
        public string Login { get; set; }
        public string ServerLogin { get; set; }
        public string FIO { get; set; }
        /// <summary>
        /// Deleting a user only sets this flag and keeps the row, so references such as
        /// DB_InAppeal.RegisteredBy still point at an existing record.
        /// </summary>
        public bool IsDeleted { get; set; }

        //права
        public bool R10_OutboxAccess { get; set; }
        /// <summary>
        /// The R-prefixed rights, including R10 above, are plain bool columns, so each is false on
        /// a new user until it is set.
        /// </summary>
        public bool R20_OutboxAccessDocsByUser { get; set; }
        public bool R30_InboxAccess { get; set; }
        public bool R40_InboxAccessDocsByUser { get; set; }
        public bool R50_InboxAccessCanReceive { get; set; }
        public bool R60_IsTechnolog { get; set; }

        public virtual DB_Organization OwnerOrg { get; set; }
    }

    /// <summary>
    /// Последняя активность пользователя на рабочей станции (признак "в сети")
    /// </summary>
    [Table("ipo_users_activities")]
    public class DB_IpoUserActivity : BasePersistent
    {
        /// <summary>
        /// UserId is a plain int rather than a DB_IpoUser navigation, so no relationship is mapped
        /// from it.
        /// </summary>
        public int UserId { get; set; }
        public string Host { get; set; }
        public string WindowsLogin { get; set; }
        public DateTime LastActivity { get; set; }
    }
}
