/*
 * Extracts the text of an HTML title element and falls back to the input unchanged.
 */
using IPO_SO_Loggers;
using IPO_SO_Shared;
using System;

namespace VeldeLin
{
    class HtmlHelper
    {
        [Obsolete("use regex")]
        public static string ExtractTitle(string source)
        {
            // Takes the text between the first <title> and the next </title>, case-sensitively, so
            // "<title>Not Found</title>" gives "Not Found". A missing tag returns the input. Any
            // exception, such as one on null input, is logged and the input is returned.
            try
            {
                string st = "<title>";
                int i = source.IndexOf(st);
                if (i == -1)
                    return source;

                string source2 = source.Remove(0, i + st.Length);

                string st2 = "</title>";
                int i2 = source2.IndexOf(st2);
                if (i2 == -1)
                    return source;

                source2 = source2.Substring(0, i2);
                return source2;
            }
            catch (Exception ex)
            {
                Trace__Logger.Instance.Write("Ошибка при извлечении текста ошибки из: " + source, ex, nameof(ExtractTitle));
                return source;
            }
        }
    }
}
