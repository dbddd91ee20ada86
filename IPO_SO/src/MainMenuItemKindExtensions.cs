/*
 * Supplies display captions for MainMenuItemKind values from a dictionary filled once in the
 * static constructor; a value missing from it makes GetCaption throw KeyNotFoundException.
 */
using EdExtensions;
using System.Collections.Generic;

namespace IPO_SO
{
    public static class MainMenuItemKindExtensions
    {
        static Dictionary<MainMenuItemKind, string> _descriptions;

        static MainMenuItemKindExtensions()
        {
            EdEnumExtensions.FillPairs(ref _descriptions);
        }

        public static string GetCaption(this MainMenuItemKind source)
        {
            return _descriptions[source];
        }
    }
}
