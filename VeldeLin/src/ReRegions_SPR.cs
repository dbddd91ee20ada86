namespace VeldeLin 
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    	
    /// <summary>Области (таблица VV_RE_REGIONS)</summary>
    public sealed class ReRegions_SPR : BaseSoDictionary<ReRegions_SPR, ReRegions_ITEM>
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        public ReRegions_SPR() : base(DictionaryKind.ReRegions)
        {
        }
    }
}
