using System.Globalization;

namespace IPO_SO_Shared
{
    /// <summary>
    /// Extension helpers that convert host names between Unicode and punycode (IDNA ASCII form) via
    /// IdnMapping.
    /// </summary>
    public static class PunyExtensions
    {
        /// <summary>
        /// Метод расширения: Пуниконишь
        /// </summary>
        public static string ToPunycode(this string source)
        {
            // IdnMapping.GetAscii throws ArgumentException for null, empty or invalid labels, so
            // callers must pass a non-empty host name.
            return new IdnMapping().GetAscii(source);
        }
        /// <summary>
        /// Метод расширения: ИзПуникода
        /// </summary>
        public static string FromPunycode(this string source)
        {
            // Inverse of ToPunycode; an "xn--" label comes back as its Unicode form, and plain
            // ASCII passes through unchanged.
            return new IdnMapping().GetUnicode(source);
        }

        //MISC

        public static string Urlfy(this string sourceUrl)
        {
            if (string.IsNullOrEmpty(sourceUrl))
                return null;

            // Only addresses containing the Cyrillic fragment are punycoded; the check, the
            // conversion and the result all use the trimmed address.
            var cleanedUrl = sourceUrl.Trim().ToLower().Contains("обращ")
                ?
                ToPunycode(sourceUrl.Trim())
                :
                sourceUrl.Trim()
                ;
            return "https://" + cleanedUrl + "/openapi";
        }
    }
}
