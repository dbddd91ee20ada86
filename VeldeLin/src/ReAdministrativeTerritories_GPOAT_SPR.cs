namespace VeldeLin 
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    	
    /// <summary>Типы адресов (таблица VV_RE_ORG_ADDRESS_TYPES)</summary>
    public sealed class ReAdministrativeTerritories_GPOAT_SPR : BaseSoDictionary<ReAdministrativeTerritories_GPOAT_SPR, ReAdministrativeTerritories_GPOAT_ITEM>
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        public ReAdministrativeTerritories_GPOAT_SPR() : base(DictionaryKind.ReAdministrativeTerritories_GPOAT)
        {
        }
    }
}
