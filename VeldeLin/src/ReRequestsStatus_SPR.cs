namespace VeldeLin 
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    	
    /// <summary>Статусы обращений (таблица VV_RE_REQUEST_STATUSES)</summary>
    public sealed class ReRequestsStatus_SPR : BaseSoDictionary<ReRequestsStatus_SPR, ReRequestsStatus_ITEM>
    {
        /// <summary>
        /// Статусы от коллектива,если все обращениея по коллективное имеют подобный статус.
        /// </summary>
        public const int podanoAndOtozvanoCodes = -999;

        /// <summary>
        /// Конструктор
        /// </summary>
        public ReRequestsStatus_SPR() : base(DictionaryKind.ReRequestStatuses)
        {
        }
    }
}
