/*
 * Produces the JSON strings sent as request bodies: appeal queries for the main task, a
 * single-appeal reload and tests, plus a bare authentication body for dictionaries. Each one takes
 * a fresh UTC timestamp and signs it with CreateSignature. Object initializers run after the
 * BaseLoginParams constructor, so the values set there replace the timestamp, client id and
 * signature that the constructor computed.
 */
using IPO_SO_Shared;
using Newtonsoft.Json;
using System;
using System.Linq;
using static IPO_SO_Shared.AppVariables;

namespace VeldeLin
{
    public sealed class ParamGenerator
    {
        /// <summary>
        /// Used for the date filters; DateTime.Today has a zero time, so these values end in
        /// 00:00:00.
        /// </summary>
        public const string DateTimeFormat = "yyyy-MM-dd HH:mm:ss";

        /// <summary>
        /// Главная задача загрузка обращений
        /// </summary>
        public static string GenerateForMainTask(string key, string[] statusCodes)
        {
            var ts = GetUtcNowStr();
            // Covers one month before today up to the start of tomorrow in local time, so today is
            // included; only new appeals are requested.
            var pars = new GetAppealsParams(key)
            {
                Auth_TimeStamp = ts,
                Auth_ClientId = SoCore.ClientID,
                Auth_Signature = CreateSignature(key, ts, SoCore.ClientID),
                StatusCodes = statusCodes,
                OrgDateStart = DateTime.Today.AddMonths(-1).ToString(DateTimeFormat),
                OrgDateEnd = DateTime.Today.AddDays(1).ToString(DateTimeFormat),
                OnlyNew = true,
            };
            return Newtonsoft.Json.JsonConvert.SerializeObject(pars);
        }

        /// <summary>
        /// Закачка одного обращения
        /// </summary>
        public static string Dev_GetReceiveSingleAgainParams(string key, string regNum)
        {
            // The range runs from twelve months back to tomorrow with OnlyNew false, so an appeal
            // already received can be fetched again by its number.
            DateTime dtStart = System.DateTime.Today.AddMonths(-12);
            DateTime dtEnd = System.DateTime.Today.AddDays(1);
            string ts = ParamGenerator.GetUtcNowStr();
            var pars = new GetAppealsParams(key)
            {
                Auth_TimeStamp = ts,
                Auth_ClientId = SoCore.ClientID,
                Auth_Signature = ParamGenerator.CreateSignature(key, ts, SoCore.ClientID),
                RegNumber = regNum,
                OnlyNew = false,
                OrgDateStart = dtStart.ToString(ParamGenerator.DateTimeFormat),
                OrgDateEnd = dtEnd.ToString(ParamGenerator.DateTimeFormat),
            };
            return Newtonsoft.Json.JsonConvert.SerializeObject(pars);
        }

        public static string GenerateForTestAndDictionariesStr(string key, string clientId, string[] statusCodes, DateTime tsFrom, DateTime tsTo)
        {
            var ts = GetUtcNowStr();
            // Status codes are sent only when the array exists and its first element is non-null.
            // An empty array, or one starting with null, leaves StatusCodes null.
            var pars = new GetAppealsParams(key)
            {
                Auth_TimeStamp = ts,
                Auth_ClientId = clientId,
                Auth_Signature = CreateSignature(key, ts, clientId),
                StatusCodes = statusCodes != null && statusCodes.FirstOrDefault() != null ? statusCodes : null,

                OrgDateStart = tsFrom.ToString(DateTimeFormat),
                OrgDateEnd = tsTo.ToString(DateTimeFormat),


                OnlyNew = false
            };
            return Newtonsoft.Json.JsonConvert.SerializeObject(pars);
        }

        public static string GenerateForDictionariesStr(string key, string clientId)
        {
            var ts = GetUtcNowStr();
            var pars = new BaseLoginParams(key)
            {
                Auth_TimeStamp = ts,
                Auth_ClientId = clientId,
                Auth_Signature = CreateSignature(key, ts, clientId)
            };
            return Newtonsoft.Json.JsonConvert.SerializeObject(pars);
        }

        public static string GetUtcNowStr()
        {
            // T and Z are literal characters, so 14:05:09 UTC ends in T14:05:09Z. The ':' follows
            // the current culture's time separator.
            return DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ");
        }

        /// <summary>
        /// Создание данных для подписи 
        /// </summary>
        public static string CreateSignature(string key, string tsStr, string clientId)
        {
            // Computes HMAC-SHA1 keyed with the key's bytes over the timestamp followed by the
            // client id, both encoded with AppVariables.DefaultEncoding. The 20-byte hash becomes
            // a 28-character Base64 string.
            string toSign = tsStr + clientId;
            var enc = AppVariables.DefaultEncoding;
            System.Security.Cryptography.HMACSHA1 hmac = new System.Security.Cryptography.HMACSHA1(enc.GetBytes(key));
            hmac.Initialize();
            byte[] hash = hmac.ComputeHash(enc.GetBytes(toSign));
            hmac.Dispose();
            return Convert.ToBase64String(hash);
        }
    }
}
