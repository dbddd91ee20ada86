/*
 * Records one outgoing service request with its type, payload row, timestamps, URL, response code,
 * user and grouping tags. FillRequestedData sets the outcome fields after a reply.
 */
using IPO_SO_Shared;
using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.Net;

namespace IPO_SO_Persistent
{
    /// <summary>
    /// логирование запросов, ответов
    /// </summary>
    [Table("USER_REQUEST")]    
    public class DB_UserRequest: TrackedPersistent
    {
        /// <summary>
        /// Set when the object is constructed, so a new record names the machine that created it.
        /// </summary>
        public string HOST { get; set; } = Environment.MachineName;

        public DB_UserRequest():base()
        {
        }

        public RequestTypeKind REQUEST_TYPE { get; set; }
        public DB_UserRequestData REQUEST_DATA { get; set; }
        public DateTime? REQUEST_DATE { get; set; }
        public DateTime? REPLY_DATE { get; set; }
        public bool IS_ERROR { get; set; }
        public HttpStatusCode? ResponseCode { get; set; }


        public string RequestUrl { get; set; }

        public string ERROR_TEXT { get; set; }

        public string UserLogin { get; set; }

        /// <summary>
        /// для группировки на уровне всех подчиненных сервисов
        /// </summary>
        public Guid ServiceTag { get; set; }
        /// <summary>
        /// для группировки операций внутри сервиса( перетаскиваем файлы, потом трекинг)
        /// </summary>
        public Guid ParentTag { get; set; }

        public void FillRequestedData(string user,string url,HttpStatusCode? responseCode)
        {
            UserLogin = user;
            RequestUrl = url;
            ResponseCode = responseCode;            
            // Only 200 OK counts as success. 404 or 201 give IS_ERROR true, and so does a missing
            // code (null).
            IS_ERROR = responseCode.HasValue && responseCode.Value == HttpStatusCode.OK ? false : true;
        }
    }
}
