namespace VeldeLin 
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    	
    /// <summary>Виды причин обращений (таблица VV_RE_REASON_TYPES)</summary>
    public sealed class ReReasonTypes_SPR : BaseSoDictionary<ReReasonTypes_SPR, ReReasonTypes_ITEM>
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        public ReReasonTypes_SPR() : base(DictionaryKind.ReReasonTypes)
        {
        }
    }
}
