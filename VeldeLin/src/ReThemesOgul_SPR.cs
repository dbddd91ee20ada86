namespace VeldeLin 
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    	
    /// <summary>Тематика ОГУЛ (таблица VV_RE_THEMES_OGUL)</summary>
    public sealed class ReThemesOgul_SPR : BaseSoDictionary<ReThemesOgul_SPR, ReThemesOgul_ITEM>
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        public ReThemesOgul_SPR() : base(DictionaryKind.ReThemesOgul)
        {
        }
    }
}
