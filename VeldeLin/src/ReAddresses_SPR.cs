namespace VeldeLin 
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    	
    /// <summary>Адреса (таблица VV_RE_ORG_ADDRESSES)</summary>
    public sealed class ReAddresses_SPR : BaseSoDictionary<ReAddresses_SPR, ReAddresses_ITEM>
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        public ReAddresses_SPR() : base(DictionaryKind.ReAddresses)
        {
        }
    }
}
