namespace VeldeLin 
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    	
    /// <summary>Административно-территориальные единицы - классификатор СОАТО</summary>
    public sealed class ReAdministrativeTerritories_SPR : BaseSoDictionary<ReAdministrativeTerritories_SPR, ReAdministrativeTerritories_ITEM>
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        public ReAdministrativeTerritories_SPR() : base(DictionaryKind.ReAdministrativeTerritories)
        {
        }
    }
}
