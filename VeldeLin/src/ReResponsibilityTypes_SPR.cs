namespace VeldeLin 
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    	
    /// <summary>Виды ответственности (таблица VV_RE_RESPONSIBILITY_TYPES)</summary>
    public sealed class ReResponsibilityTypes_SPR : BaseSoDictionary<ReResponsibilityTypes_SPR, ReResponsibilityTypes_ITEM>
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        public ReResponsibilityTypes_SPR() : base(DictionaryKind.ReResponsibilityTypes)
        {
        }
    }
}
