/*
 * Checks that the appeals service accepts the given client credentials by posting generated auth
 * parameters to its Appeal/UnloadJSON endpoint through the shared SoCore client. A 200 response
 * returns true; a server error saying the timestamp is later than the server date is shown to the
 * user and returns false, and any other outcome throws with the status code, the server's error
 * text or the raw body.
 */
using EdExtensions;
using IPO_SO_Shared;
using Newtonsoft.Json.Linq;
using System;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Threading.Tasks;

namespace VeldeLin
{
    public static class SoTester
    {
        private static bool _certValidationFixed;

        public static async Task<bool> TestConnectionOrShutdownAsync(
            string url,
            string clientId,
            string secretId)
        {
            try
            {
                // Builds the JSON body from the secret and client id with timestamps one and two
                // days after local time.
                var authParams = ParamGenerator.GenerateForTestAndDictionariesStr(
                    secretId, clientId, null, DateTime.Now.AddDays(1), DateTime.Now.AddDays(2));
                var request = new HttpRequestMessage //<https://stackoverflow.com/questions/10679214/how-do-you-set-the-content-type-header-for-an-httpclient-request/29014161>
                {
                    Method = HttpMethod.Post,
                    RequestUri = new Uri($"{url}/Appeal/UnloadJSON"),
                    Content = new StringContent(authParams, AppVariables.DefaultEncoding, "application/json")
                };
                string content = string.Empty;
                HttpStatusCode sc;
                // The status is copied to sc and the body read inside the using block because the
                // response is disposed after it.
                using (var response = await SoCore.Client.SendAsync(request))
                {
                    sc = response.StatusCode;
                    if (response.StatusCode == HttpStatusCode.OK)
                        return true;
                    content = await response.Content.ReadAsStringAsync();
                }
                if (string.IsNullOrEmpty(content))
                    throw new Exception(sc.ToString());
                // An HTML page instead of JSON would make JToken.Parse fail, so only the status
                // code is reported.
                if (content.Trim().StartsWith("<!DOCTYPE", StringComparison.OrdinalIgnoreCase))
                {
                    throw new Exception(sc.ToString());
                }
                var jt = JToken.Parse(content);
                var err = jt["errors"];
                if (err != null)
                {
                    var errValue = err.Value<string>();
                    if (!string.IsNullOrEmpty(errValue))
                    {
                        // Case-insensitive match on the server's timestamp message; this is the
                        // only path that returns false.
                        if (errValue.ContainsIgnoreCase(@"Значение timestamp превышает нынешнюю дату сервера"))
                        {
                            /////Также сообщить юзеру, что придётся синхронизировать компьютерное время с эталоном.
                            EdExtensions.EdMessa.ShowError(
                                $"Взаимодействие с СО невозможно:\r\n{errValue}\r\n\r\nПриложение будет закрыто. Для продолжения работы обратитесь к вашему системному администратору для синхронизации текущего времени компьютера.",
                                "Ошибка");
                            return false; //Приложение закроется из DeloContext.cs
                        }
                        throw new Exception($"Ответ от сервера СО:\r\n{errValue}");
                    }
                }
                // Reached when the JSON has no errors field or an empty one, so the whole body is
                // shown.
                throw new Exception($"Ответ от сервера СО:\r\n{content}");
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
