namespace VeldeLin
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Net;
    using System.Net.Http;
    using System.Threading.Tasks;
    using IPO_SO_Loggers;
    using IPO_SO_Shared;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// Класс получения файла с Обращениями
    /// </summary>
    public sealed class AppealsDownloader
    {

        /// <summary>
        /// Простой метод, который возвращает JSON одного обращения (несмотря на имя).
        /// </summary>
        /// <param name="ss"></param>
        /// <param name="regNumber">Регистрационный номер Обращения</param>
        /// <returns>Object, код состояния возвращается в его поле AppealDetails.AppealStatusCode.</returns>
        public async static Task<Object> GetShortAppealAsync(MyOrgStoredSettings ss, string regNumber)
        {
            // One timestamp value feeds both Auth_TimeStamp and the signature, so the server can
            // recompute the signature from the sent fields.
            string tsStr = ParamGenerator.GetUtcNowStr();
            
            var shortUnloadParams = new ShortUnloadJsonParams(ss.SO_KEY, regNumber)
            {
                Auth_TimeStamp = tsStr,
                Auth_ClientId = SoCore.ClientID,
                Auth_Signature = ParamGenerator.CreateSignature(ss.SO_KEY, tsStr, SoCore.ClientID),
            };

            var request = new HttpRequestMessage(HttpMethod.Post, ss.SO_URL + "/Appeal/ShortUnloadJSON");
            var paramsJson = JsonConvert.SerializeObject(shortUnloadParams);
            request.Content = new StringContent(paramsJson, AppVariables.DefaultEncoding, "application/json");
            string content = string.Empty;
            using (var response = await SoCore.Client.SendAsync(request))
            {
                content = await response.Content.ReadAsStringAsync();
                // Content is read before the status check so the error message carries the
                // server's response body.
                if(response.StatusCode != HttpStatusCode.OK)
                {
                    var s = string.Format("Получение статуса обращения - Код ответа: {0}; ответ: {1}", response.StatusCode, content);
                    response.Dispose();
                    throw new Exception(s);
                }
                if(content != null)
                {
                    // The response must be a JSON array; a JSON object or invalid text throws
                    // here.
                    var jAppeals = JArray.Parse(content);
                    if (jAppeals.Count > 0)
                    {
                        // Одним-единственным запросом в 1 день только одно Обращение можно получить, поэтому получаем лишь 1-й элемент массива.
                        // Если массив пуст, то обращение на СО не найдено.
                        return jAppeals[0];
                    }
                }
            }
            // Null means an empty array was returned, i.e. the appeal is not found on the server.
            return null;
        }

        /// <summary>
        /// Загружает статус обращения с Удаленного Оператора в асинхронном режиме.
        /// </summary>
        /// <param name="ss">API-ключ пользователя</param>
        /// <param name="regNumber">Регистрационный номер Обращения</param>
        /// <returns>Код статуса или Nullable, если код не найден</returns>
        public async static Task<SoStatusCode?> GetAppealStatusCodeAsync(MyOrgStoredSettings ss, string regNumber)
        {
            // Offline mode and empty numbers return null without any network call, the same result
            // as "not found".
            if (string.IsNullOrEmpty(regNumber) || AppVariables.Offline) return null;

            dynamic jAppeal = await GetShortAppealAsync(ss, regNumber);
            if (jAppeal != null)
            {
                // The dynamic cast throws at run time if AppealDetails or AppealStatusCode is
                // missing from the JSON.
                return (SoStatusCode)jAppeal.AppealDetails.AppealStatusCode;
            }
            return null;
        }

        /// <summary>
        /// Загружает дату и время назначения обращения с Удаленного Оператора в асинхронном режиме.
        /// </summary>
        /// <param name="ss">API-ключ пользователя</param>
        /// <param name="regNumber">Регистрационный номер Обращения</param>
        /// <returns>Дата или Nullable</returns>
        public async static Task<DateTime?> GetAppealExecutionPeriodAsync(MyOrgStoredSettings ss, string regNumber)
        {
            if (string.IsNullOrEmpty(regNumber) || AppVariables.Offline) return null;

            dynamic jAppeal = await GetShortAppealAsync(ss, regNumber);
            if (jAppeal != null)
            {
                string d = Convert.ToString(jAppeal.AppealDetails.ExecutionPeriod);
                // Parsing uses the current culture; an unparsable or missing date gives null
                // rather than an exception.
                if(DateTime.TryParse(d, out var d2))
                    return d2;
            }
            return null;
        }

        [SuppressMessage("ReSharper", "SuggestVarOrType_BuiltInTypes")]
        /// <summary>
        /// Загружает файл с Обращениями с Удаленного Оператора в асинхронном режиме.
        /// </summary>
        /// <param name="ss">API-ключ</param>
        /// <param name="authJson">Строка с объектом аутентификации</param>
        /// <param name="isManual">Ручной ввод (true) - случайноинициализированное имя файла, автоматический ввод (false) - auto.json</param>
        /// <returns>Информация о выполенном запросе</returns>
        public async static Task<ResponseInfo> GetAppealsToFileAsync(MyOrgStoredSettings ss, string authJson, bool isManual)
        {
            // Настройка для ResponceInfo
            ResponseInfo result = new ResponseInfo(authJson);
            // Local time, not UTC, unlike the signature timestamp in GetShortAppealAsync.
            result.RequestTimeStamp = DateTime.Now;

            WebRequest request = CreateRequest(ss, authJson);
            // Если выбрать один и тот же файл для всех запросов, то даже если запрос вернул ошибку, будет показан файл предыдущего удачного сохранения
            // Следовательно, каждый получается файл должен иметь характерное только ему имя
            result.FilePath = isManual ? Path.Combine(AppFolders.PathToTemp, $"{Guid.NewGuid()}.json") : Path.Combine(AppFolders.PathToTemp, $"auto.json");
            // File.Delete does nothing if the file is missing; removing a stale auto.json is
            // needed because FileMode.CreateNew below throws if the file exists.
            File.Delete(result.FilePath);
            // GetResponseAsync throws WebException on non-success HTTP codes, so StatusCode is
            // only recorded for successful responses and no file is written on failure.
            using (WebResponse wrs = await request.GetResponseAsync())
            {
                var wr = (HttpWebResponse)wrs;
                using (var rs = wr.GetResponseStream())
                {
                    result.URL = wr.ResponseUri.ToString();
                    result.StatusCode = wr.StatusCode;
                    // CreateNew fails rather than overwriting, so two concurrent automatic
                    // downloads to auto.json cannot share the file; the second throws.
                    using (var fs = File.Open(result.FilePath, FileMode.CreateNew))
                    {
                        // Copies in 64 KB chunks so large appeal lists are never held whole in
                        // memory.
                        await rs.CopyToAsync(fs, 65536);
                        await rs.FlushAsync();
                    }
                }
            }

            // Настройка для ResponceInfo
            result.ResponseTimeStamp = DateTime.Now;

            return result;
        }

        /// <summary>
        /// Метод применяется для копирования всего потока в файл на диске компьютера (отладка).
        /// Приложения файл возвращает в виде строки
        /// </summary>
        /// <param name="ss">API-ключ</param>
        /// <param name="authJson">Строка объекта аутентификации</param>
        /// <returns>Строка скопированного потока или null</returns>
        [SuppressMessage("ReSharper", "SuggestVarOrType_BuiltInTypes")]
        public async static Task<string> DEV_GetAppealsToFileAsync(MyOrgStoredSettings ss, string authJson)
        {
            WebRequest request = CreateRequest(ss, authJson);
            // Appends "json" straight to the temp name with no dot, and the empty file made by
            // GetTempFileName is left behind, so CreateNew works on a different, fresh path.
            string tempFilePath = Path.GetTempFileName() + "json";
            using (WebResponse wrs = await request.GetResponseAsync())
            {
                var wr = (HttpWebResponse)wrs;
                using (var rs = wr.GetResponseStream())
                {
                    using (var fs = File.Open(tempFilePath, FileMode.CreateNew))
                    {
                        await rs.CopyToAsync(fs, 65536);
                        await rs.FlushAsync();
                    }
                }
            }
            // Reads the whole file into memory; null only if the file vanished after writing.
            return File.Exists(tempFilePath) ? File.ReadAllText(tempFilePath) : null;
        }

        /// <summary>
        /// Создает объект WebRequest для запроса к серверу СО 
        /// </summary>
        /// <param name="ss">API-ключ</param>
        /// <param name="authJson">Строка с объектом аутентификации</param>
        /// <returns>Объект размещения запроса</returns>
        private static WebRequest CreateRequest(MyOrgStoredSettings ss, string authJson)
        {
            var soUrl = ss.SO_URL + "/Appeal/UnloadJSON";
            var request = WebRequest.Create(soUrl);
            request.ContentType = "application/json";
            request.Method = "POST";
            Type type = request.GetType();
            // WebRequest refuses a request body on some methods; reflection clears the internal
            // ContentBodyNotAllowed flag so the JSON body can be written. If the runtime renames
            // CurrentMethod or the field, GetProperty or GetField returns null and this line
            // throws.
            object currentMethod = type.GetProperty("CurrentMethod", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(request);
            Type methodType = currentMethod.GetType();
            methodType.GetField("ContentBodyNotAllowed", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(currentMethod, false);
            // Writing the body here means the request is already sent in part when returned, so
            // callers must only call GetResponseAsync on it and must not change headers.
            using (var sw = new StreamWriter(request.GetRequestStream()))
            {
                sw.Write(authJson);
            }
            return request;
        }

    }


}
