using System.Collections.Generic;

namespace VeldeLin
{
    /// <summary>
    /// Display captions for the individual status kinds.
    /// </summary>
    public static class IndividualStatusKindExtensions
    {
        static Dictionary<IndividualStatusKind, string> _captions;
        public static string GetCaption(this IndividualStatusKind source)
        {
            // The dictionary is filled once on first use and published only when full. A kind
            // that is not listed throws KeyNotFoundException.
            if (_captions == null)
            {
                var captions = new Dictionary<IndividualStatusKind, string>();
                captions.Add(IndividualStatusKind._1_Гражданин, "Гражданин РБ");
                captions.Add(IndividualStatusKind._2_Иностранец, "Иностранный гражданин");
                captions.Add(IndividualStatusKind._3_ЛицоБезГражданства, "Лицо без гражданства");
                _captions = captions;
            }


            return _captions[source];
        }
    }
}
