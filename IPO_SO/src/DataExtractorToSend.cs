using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EdDelo;
using Newtonsoft.Json.Linq;

namespace IPO_SO
{
    /// <summary>
    /// Сведения РК СЭД для отправки в СО. Коды СО записаны в кодах рубрик РК: "Т.тема" или "Т.тема.подтема",
    /// "ФП.форма подачи", "ВО.вид обращения", "ФО.форма ответа" (их может быть несколько),
    /// "РО.решение по обращению", "ПП.причина повторного обращения".
    /// </summary>
    internal static class DataExtractorToSend
    {
        public static void GetTopicAndSubTopic(Rubric_CL[] rubrics, out string tema, out string podtema)
        {
            var t = Codes(rubrics, "Т").OrderByDescending(x => x.Length).FirstOrDefault();
            tema = t?[1];
            podtema = t?.Length > 2 ? t[2] : null;
        }

        /// <summary>
        /// Форма подачи; без рубрики - исключение или 0 (throwIfNotFound = false).
        /// </summary>
        public static int Get_FormaPodachiObraschenia(Rubric_CL[] rubrics, bool throwIfNotFound = true)
        {
            var c = Codes(rubrics, "ФП").FirstOrDefault();
            if (c == null && throwIfNotFound) throw new Exception("В РК не найдена рубрика \"Форма подачи обращения\"");
            return c == null ? 0 : int.Parse(c[1]);
        }

        public static int GetAppealKindByRubric(Rubric_CL[] rubrics)
        {
            var c = Codes(rubrics, "ВО").FirstOrDefault() ?? throw new Exception("В РК не найдена рубрика \"Вид обращения\"");
            return int.Parse(c[1]);
        }

        public static int[] GetFormOfAnswerToCheck(Rubric_CL[] rubrics) => Codes(rubrics, "ФО").Select(x => int.Parse(x[1])).Distinct().ToArray();

        public static long? GetCompleteStatusToCheck(Rubric_CL[] rubrics)
        {
            var c = Codes(rubrics, "РО").FirstOrDefault();
            return c == null ? (long?)null : long.Parse(c[1]);
        }

        public static bool IsExistsRepeatAppealReason(Rubric_CL[] rubrics) => Codes(rubrics, "ПП").Any();

        /// <summary>
        /// Индекс дела номенклатуры, в которое списана РК; null - не списана.
        /// </summary>
        public static async Task<string> GetCaseNumAsync(int rcIsn)
        {
            var rows = await RowsAsync("select r.ISN_DOC isnDoc, n.NOM_INDEX [nomenclCl.nomIndex] from DOC_RC r join NOMENKL_CL n on n.ISN_LCLASSIF = r.ISN_NOMENC "
                    + "join AR_RC_VALUE a on a.ISN_DOC = r.ISN_DOC and a.API_NAME = 'sooperation' where r.ISN_DOC = @p0",
                "{r:getDocRc(isnDoc:" + rcIsn + "){isnDoc,nomenclCl{nomIndex}}}", rcIsn);
            return Str(rows.FirstOrDefault(x => Int(x, "isnDoc") == rcIsn), "nomenclCl.nomIndex");
        }

        /// <summary>
        /// Строки запроса к СЭД: в режиме Direct - SQL с параметрами @p0, @p1, ... (имена столбцов - пути полей, как в GraphQL),
        /// иначе - GraphQL с корнем "r" (объект или список items).
        /// </summary>
        internal static async Task<JObject[]> RowsAsync(string sql, string graf, params object[] args)
        {
            if (Hatiko.ApiKind == DeloApiKind.Direct)
                return JArray.FromObject(await ((DirectProvider)Hatiko.CurrentProvider).QueryAsync(sql, args)).Cast<JObject>().ToArray();
            JObject resp = await Hatiko.CurrentProvider.ExecuteDynamicAsync(graf);
            ErrorsProcessor.ProcessRequestErrors(resp);
            var r = resp["data"]?["r"];
            if (r is JObject o && o["items"] is JArray items) return items.Cast<JObject>().ToArray();
            return r is JObject one ? new[] { one } : new JObject[0];
        }

        internal static string Str(JObject row, string path) => (string)Val(row, path);

        internal static int? Int(JObject row, string path) => (int?)Val(row, path);

        internal static DateTime? Dat(JObject row, string path) => (DateTime?)Val(row, path);

        static JToken Val(JObject row, string path)
        {
            var t = row?.SelectToken(path) ?? row?[path];
            return t == null || t.Type == JTokenType.Null ? null : t;
        }

        static IEnumerable<string[]> Codes(Rubric_CL[] rubrics, string group) => rubrics
            .Select(x => (x.Code ?? "").Trim().Split('.'))
            .Where(x => x.Length > 1 && x[0] == group && x.Skip(1).All(y => y.Length > 0 && y.All(char.IsDigit)));
    }
}
