namespace VeldeLin 
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    	
    /// <summary>Индексы (таблица VV_RE_INDEXES)</summary>
    public sealed class ReIndecies_SPR : BaseSoDictionary<ReIndecies_SPR, ReIndecies_ITEM>
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        public ReIndecies_SPR() : base(DictionaryKind.ReIndecies)
        {
        }
    }
}
