namespace VeldeLin 
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    	
    /// <summary>Таблица содержит ведомственные подразделения. (таблицы VV_RE_SUB_ORGS)</summary>
    public sealed class ReSubOrgs_SPR : BaseSoDictionary<ReSubOrgs_SPR, ReSubOrgs_ITEM>
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        public ReSubOrgs_SPR() : base(DictionaryKind.ReSubOrgs)
        {
        }
    }
}
