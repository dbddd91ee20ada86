namespace VeldeLin 
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    	
    /// <summary>Формы подачи обращения (таблица VV_RE_FORM_TYPES)</summary>
    public sealed class ReFormTypes_SPR : BaseSoDictionary<ReFormTypes_SPR, ReFormTypes_ITEM>
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        public ReFormTypes_SPR() : base(DictionaryKind.ReFormTypes)
        {
        }
    }
}
