/*
 * Maps the BaseOwnerStream columns to table OWNER_STREAM_ACTUAL and adds nothing beyond the base
 * constructor.
 */
using IPO_SO_Shared;
using System.ComponentModel.DataAnnotations.Schema;

namespace IPO_SO_Persistent
{
    [Table("OWNER_STREAM_ACTUAL")]
    public class DB_OwnerStreamActual : BaseOwnerStream
    {
        public DB_OwnerStreamActual()
            : base()
        { }
    }

}
