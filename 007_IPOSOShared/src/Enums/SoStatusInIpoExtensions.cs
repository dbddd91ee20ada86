using System.Collections.Generic;
using EdExtensions;

namespace IPO_SO_Shared.Enums
{
    /// <summary>
    /// Caption lookup for SoStatusInIpo, filled once from the Description attributes.
    /// </summary>
    public static class SoStatusInIpoExtensions
    {
        private static Dictionary<SoStatusInIpo, string> _descriptions;

        static SoStatusInIpoExtensions()
        {
            EdEnumExtensions.FillPairs(ref _descriptions);
        }

        /// <summary>
        /// Throws KeyNotFoundException for values not declared in the enum.
        /// </summary>
        public static string GetСaption(this SoStatusInIpo source) => _descriptions[source];
    }
}
