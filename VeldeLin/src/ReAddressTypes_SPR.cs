namespace VeldeLin 
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    	
    /// <summary>Типы адресов (таблица VV_RE_ORG_ADDRESS_TYPES)</summary>
    public sealed class ReAddressTypes_SPR : BaseSoDictionary<ReAddressTypes_SPR, ReAddressTypes_ITEM>
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        public ReAddressTypes_SPR() : base(DictionaryKind.ReAddressTypes)
        {
        }
    }
}
