using IPO_SO_Shared;
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace IPO_SO_Persistent
{
    /// <summary>
    /// параметры и результат работы сторонних сервисов
    /// </summary>
    [Table("USER_REQUEST_DATA")]
    public class DB_UserRequestData: TrackedPersistent
    {
        /// <summary>
        /// Raw bytes; their format is left to the calling service.
        /// </summary>
        public Byte[] DATA { get; set; }        
    }
}
