namespace VeldeLin 
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    	
    /// <summary>Виды документов(обращений) (таблица VV_RE_DOC_TYPES)</summary>
    public sealed class ReDocTypes_SPR : BaseSoDictionary<ReDocTypes_SPR, ReDocTypes_ITEM>
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        public ReDocTypes_SPR() : base(DictionaryKind.ReDocTypes)
        {
        }
    }
}
