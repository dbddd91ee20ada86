namespace VeldeLin 
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    	
    /// <summary>Итоги основаниий для продления срока обращения (таблица VV_RE_CONTROL_COMPLETE_STATUSES)</summary>
    public sealed class ReControlCompleteStatuses_SPR : BaseSoDictionary<ReControlCompleteStatuses_SPR, ReControlCompleteStatuses_ITEM>
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        public ReControlCompleteStatuses_SPR() : base(DictionaryKind.ControlCompleteStatuses_GACCS)
        {
        }
    }
}
