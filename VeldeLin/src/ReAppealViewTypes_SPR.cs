namespace VeldeLin 
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    	
    /// <summary>Виды обращений (возможные значения = 1, 2, 4, 5, 6, 7, 8, 9) (таблица VV_RE_APPEAL_VIEW_TYPES)</summary>
    public sealed class ReAppealViewTypes_SPR : BaseSoDictionary<ReAppealViewTypes_SPR, ReAppealViewTypes_ITEM>
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        public ReAppealViewTypes_SPR() : base(DictionaryKind.ReAppealViewTypes)
        {
        }
    }
}
