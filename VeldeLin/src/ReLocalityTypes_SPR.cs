namespace VeldeLin 
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    	
    /// <summary>Типы населенных пунктов (таблица VV_RE_LOCALITY_TYPES)</summary>
    public sealed class ReLocalityTypes_SPR : BaseSoDictionary<ReLocalityTypes_SPR, ReLocalityTypes_ITEM>
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        public ReLocalityTypes_SPR() : base(DictionaryKind.ReLocalityTypes)
        {
        }
    }
}
