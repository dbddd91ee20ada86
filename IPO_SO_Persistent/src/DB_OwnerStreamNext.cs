/*
 * Maps the BaseOwnerStream columns to table OWNER_STREAM_NEXT. Because it is marked Obsolete,
 * every reference to the type draws a warning.
 */
using IPO_SO_Shared;
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace IPO_SO_Persistent
{

    [Table("OWNER_STREAM_NEXT")]
    [Obsolete("Переход на признак в таблице пользователей")]
    public class DB_OwnerStreamNext : BaseOwnerStream
    {
        public DB_OwnerStreamNext()
            : base()
        { }
    }

}
