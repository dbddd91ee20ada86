namespace VeldeLin 
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    	
    /// <summary>Типы обращений (возможные значения = 1, 2, 3, 4, 5) (таблица VV_RE_APPEAL_TYPES)</summary>
    public sealed class ReAppealTypes_SPR : BaseSoDictionary<ReAppealTypes_SPR, ReAppealTypes_ITEM>
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        public ReAppealTypes_SPR() : base(DictionaryKind.ReAppealTypes)
        {
        }
    }
}
