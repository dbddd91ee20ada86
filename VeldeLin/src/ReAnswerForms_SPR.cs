namespace VeldeLin 
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    	
    /// <summary>Формы ответа (таблица VV_RE_CITIZEN_ANSWER_FORMS)</summary>
    public sealed class ReAnswerForms_SPR : BaseSoDictionary<ReAnswerForms_SPR, ReAnswerForms_ITEM>
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        public ReAnswerForms_SPR() : base(DictionaryKind.ReAnswerForms)
        {
        }
    }
}
