/*
 * Finds an installed system font family whose source matches the name, ignoring case; if none
 * matches it falls back to Tahoma, and it returns null when Tahoma is also missing.
 */
using EdExtensions;
using System.Windows.Media;

namespace IPO_SO {
	static class FontHelper {
		public static FontFamily GetFontFamily(string name) {
			var systemFfs = Fonts.SystemFontFamilies;
			foreach (var ff in systemFfs) {
				if (ff.Source.EqualsIgnoreCase(name)) {
					return ff;
				}
			}
			foreach (var ff in systemFfs) {
				if (ff.Source.EqualsIgnoreCase("Tahoma")) {
					return ff;
				}
			}
			return null;
		}
	}
}
