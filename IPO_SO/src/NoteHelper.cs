using System;
using System.Text.RegularExpressions;

namespace IPO_SO
{
    /// <summary>
    /// Метки в примечании РК: "СО:номер" - идентификационный номер обращения в СО,
    /// "СО запрос:ид" и "СО ответ:ид" - запрос и ответ между организациями (по ним находят связанные РК).
    /// </summary>
    internal static class NoteHelper
    {
        public static string SetIdnNote(string idn) => "СО:" + idn;

        public static string SetZoZaprosNote(string id) => "СО запрос:" + id;

        public static string SetZoOtvetNote(string id) => "СО ответ:" + id;

        /// <summary>
        /// Номер после первой метки "СО:" (до пробела, ";" или "]"), null - метки нет.
        /// </summary>
        public static string GetSoIdnFromNote(this string note) => Find(note, "СО:");

        /// <summary>
        /// Ид запроса после метки "СО запрос:"; Guid.Empty - метки нет, неверный ид - исключение.
        /// </summary>
        public static Guid GetZoZaprosGuidFromNote(this string note)
        {
            var id = Find(note, "СО запрос:");
            return id == null ? Guid.Empty : Guid.Parse(id);
        }

        static string Find(string note, string tag)
        {
            var m = Regex.Match(note ?? "", Regex.Escape(tag) + @"\s*([^\s;\]]+)", RegexOptions.IgnoreCase);
            return m.Success ? m.Groups[1].Value : null;
        }
    }
}
