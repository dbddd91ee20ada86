namespace VeldeLin
{
    using System.Collections.Generic;
    using EdExtensions;

    /// <summary>Виды словарей СО</summary>
    public static class DictionaryKindExtensions
    {
        /// <summary>
        /// Maps each DictionaryKind to its caption and is filled once in the static constructor.
        /// </summary>
        private static Dictionary<DictionaryKind, string> _descriptions;

        /// <summary>
        /// A kind missing from the filled map makes GetCaption throw KeyNotFoundException, and so
        /// does any dictionary constructor using it.
        /// </summary>
        static DictionaryKindExtensions() =>
            EdEnumExtensions.FillPairs<DictionaryKind>(ref _descriptions);

        /// <summary>получить описание</summary>
        /// <param name="source"></param>
        /// <returns>описание типа</returns>
        public static string GetCaption(this DictionaryKind source) =>
            _descriptions[source];
    }
}
