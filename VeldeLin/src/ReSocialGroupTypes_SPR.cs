namespace VeldeLin 
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    	
    /// <summary>Виды социальных групп (таблица VV_SOCIAL_GROUP_TYPES)</summary>
    public sealed class ReSocialGroupTypes_SPR : BaseSoDictionary<ReSocialGroupTypes_SPR, ReSocialGroupTypes_ITEM>
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        public ReSocialGroupTypes_SPR() : base(DictionaryKind.ReSocialGroupTypes)
        {
        }
    }
}
