using System;
using System.IO;
using System.Linq;
using EdExtensions;
using Newtonsoft.Json.Linq;

namespace IPO_SO
{
    /// <summary>
    /// Файлы из JSON пакета: каждый объект с непустым FileContent (имя поля в любом регистре) выгружается
    /// в папку с порядковым номером в имени, его FileSignature - рядом как .p7s.
    /// </summary>
    static class JContentExtractor
    {
        public static void ExtractTo(string json, string folder)
        {
            if (string.IsNullOrEmpty(json)) return;
            var serial = 1;
            foreach (var o in JToken.Parse(json).SelectTokens("$..*").OfType<JObject>())
            {
                string V(string name) => (string)o.Properties().FirstOrDefault(p => p.Name.Equals(name, StringComparison.OrdinalIgnoreCase))?.Value;
                var content = V("FileContent");
                if (string.IsNullOrEmpty(content)) continue;
                var name = $"{serial++}_{V("FileName")}{V("FileExtension")}".ReplaceInvalidFileNameChars("_");
                var path = Path.Combine(folder, name);
                File.WriteAllBytes(path, Convert.FromBase64String(content));
                var sig = V("FileSignature");
                if (!string.IsNullOrEmpty(sig)) File.WriteAllBytes(path + ".p7s", Convert.FromBase64String(sig));
            }
        }
    }
}
