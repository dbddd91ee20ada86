using Newtonsoft.Json.Linq;
using System;
using System.Net;

namespace VeldeLin
{
    /// <summary>
    /// Чтобы не дублировать код & кошмары с этим в SoCore, сделаем новый класс ответа.
    /// </summary>
    public sealed class RequestResult
    {
        // В SO_Text кладем не только числовой код, но и текст ошибки, если она есть. Чтобы управлять этим полем,
        // очей удобно сделать его только для чтения и реализовать через методы.

        private string _SoText;
        /// <summary>
        /// Read-only outside so every write goes through SetSoText, which holds either a numeric
        /// code, error text or a status name.
        /// </summary>
        public string SoText => _SoText;
        public void SetSoText(string source)
        {
            _SoText = source;
        }
        public void SetSoText(HttpStatusCode hss)
        {
            // Stores the enum name, e.g. HttpStatusCode.NotFound gives "NotFound", not "404".
            _SoText = hss.ToString();
        }
        /// <summary>
        /// URL запроса. Отладка
        /// </summary>
        public string RequestUrl { get; internal set; }
        /// <summary>
        /// Содержимое запроса. Отладка.
        /// </summary>
        public string RequestContent { get; internal set; }
        /// <summary>
        /// true - запрос отправлен нормально.
        /// false - проблемы с отправкой (сервер недоступен и т.п.)
        /// </summary>
        public bool Delivered { get; internal set; }
        /// <summary>
        /// Часовой пояс 0 . Отладка
        /// </summary>
        public DateTime RequestDate { get; internal set; }
        /// <summary>
        /// Часовой пояс 0 . Отладка
        /// </summary>
        public DateTime ResponseDate { get; internal set; }
        /// <summary>
        /// Код ответа от сервера. Например OK.
        /// </summary>
        public HttpStatusCode StatusCode { get; internal set; }
        /// <summary>
        /// Текст ответа с сервера (server outcome)
        /// </summary>
        public string ResponseContent { get; internal set; }
        /// <summary>
        /// Регистрационный номер в формате IPOYYYYMMDD#####. Не равен Null только если она
        /// из запроса, который достижения указанного результата.
        /// </summary>
        public string NewRegnum { get; internal set; }
        /// <summary>
        /// Числовой код состояния обращения, он может отличаться от HTTP-кода (StatusCode)!
        /// </summary>
        public int SoCode { get; internal set; }

        /// <summary>
        /// Expects ResponseContent to be a JSON object with reOrgReceptionPersonId; null content or
        /// non-object JSON throws from Parse.
        /// </summary>
        public long GetNewPersonId()
        {
            var jsonObj = JObject.Parse(ResponseContent);
            var newPersIdToken = jsonObj.SelectToken("reOrgReceptionPersonId");
            if (newPersIdToken != null)
                return newPersIdToken.Value<long>();
            else
            {
                string s = "Не удалось определить ID созданного ЛПУП";
                // SoText is appended so the thrown message carries the server's code or error
                // text.
                throw new Exception(s + ": " + SoText);
            }
        }
    }

    /// <summary>
    /// Filled by GetAppealsToFileAsync; FilePath, URL and StatusCode stay at defaults if the
    /// download throws.
    /// </summary>
    public sealed class ResponseInfo
    {
        /// <summary>
        /// DateTime, когда закончили выгрузку обращений.
        /// </summary>
        public DateTime? ResponseTimeStamp { get; internal set; } = null;
        /// <summary>
        /// Сообщить начального объекту аутентификации
        /// записи регистрации запроса. Необходим при создании XML
        /// и работы с локальными данными.
        /// </summary>
        /// <param name="requestJson">JSON строка объекта аутентификации</param>
        public ResponseInfo(string requestJson)
        {
            // Kept unchanged for building XML and matching local data to this request.
            RequestJson = requestJson;
        }

        /// <summary>
        /// JSON строка объекта аутентификации
        /// </summary>
        public string RequestJson { get; }
        /// <summary>
        /// DateTime, kогда следили в запросе выгрузки.
        /// </summary>
        public DateTime RequestTimeStamp { get; set; }
        /// <summary>
        /// Путь до экземпляра ответа на диске.
        /// </summary>
        public String FilePath { get; set; }
        /// <summary>
        /// URL Location пришел в ответ на запрос.
        /// </summary>
        public String URL { get; internal set; }
        /// <summary>
        /// HTTP код ответа на запрос.
        /// </summary>
        public HttpStatusCode StatusCode { get; set; }
    }
}
