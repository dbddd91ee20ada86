namespace VeldeLin 
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    	
    /// <summary>Страны (таблица VV_RE_COUNTRIES)</summary>
    public sealed class ReCountries_SPR : BaseSoDictionary<ReCountries_SPR, ReCountries_ITEM>
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        public ReCountries_SPR() : base(DictionaryKind.ReCountries)
        {
        }
    }
}
