using EdExtensions;

namespace IPO_SO_Shared.Enums
{
    /// <summary>
    /// Maps each SendProgressKind to its Description caption, filled once when the type is first
    /// used.
    /// </summary>
    public static class SendProgressKindExtensions
    {
        private static readonly System.Collections.Generic.Dictionary<SendProgressKind, string> _descriptions;

        static SendProgressKindExtensions()
        {
            EdEnumExtensions.FillPairs(ref _descriptions);
        }

        /// <summary>
        /// Indexer throws KeyNotFoundException for a value missing from the dictionary, such as a
        /// cast integer outside the enum.
        /// </summary>
        public static string GetСaption(this SendProgressKind source) => _descriptions[source];
    }
}
