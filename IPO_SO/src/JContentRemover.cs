using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace IPO_SO
{
    /// <summary>
    /// Удаление содержимого файлов (base64) из ответа СО, чтобы его можно было просмотреть
    /// </summary>
    internal static class JContentRemover
    {
        /// <summary>Значения свойств fileContent (без учёта регистра) заменяются отметкой о длине</summary>
        public static string RemoveFileContent(string json, bool indented)
        {
            var root = (JContainer)JToken.Parse(json);
            foreach (var p in root.Descendants().OfType<JProperty>().Where(x => x.Name.Equals("fileContent", StringComparison.OrdinalIgnoreCase) && x.Value.Type == JTokenType.String).ToArray())
                p.Value = $"[удалено: {((string)p.Value).Length} символов]";
            return root.ToString(indented ? Formatting.Indented : Formatting.None);
        }
    }
}
