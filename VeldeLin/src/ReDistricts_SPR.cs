namespace VeldeLin 
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    	
    /// <summary>Районы (таблица VV_RE_DISTRICTS)</summary>
    public sealed class ReDistricts_SPR : BaseSoDictionary<ReDistricts_SPR, ReDistricts_ITEM>
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        public ReDistricts_SPR() : base(DictionaryKind.ReDistricts)
        {
        }
    }
}
