namespace VeldeLin
{
    using System;
    using System.Collections.Generic;
    using Newtonsoft.Json;

    /// <summary>
    /// Запрос на создание формы ответа на жалобу
    /// </summary>
    public sealed class CreateAppealResponseFormRequest : BaseLoginParams
    {
        /// <summary>Поиск по идентификатору запроса</summary>
        [JsonProperty("requestId")]
        public Guid RequestId
        {
            // Get-only, so the id is fixed by the constructor. It is written as "requestId", while
            // the lower-case members below keep their own names as JSON keys.
            get;
        }

        /// <summary>Создать запрос на создание формы ответа на жалобу</summary>
        public CreateAppealResponseFormRequest(IPO_SO_Shared.MyOrgStoredSettings ss, Guid requestId)
            : base(ss.SO_KEY) =>
            this.RequestId = requestId;

        /// <summary>Прочий ответ (Анонимное обращение)</summary>
        public string answer { get; set; }

        /// <summary>Файлы, прилагаемы к ответу</summary>
        public List<UploadFile> answerFiles { get; set; }

        /// <summary>Электронная подпись ответа</summary>
        public string answerSignature { get; set; }

        /// <summary>Данные о подписавшем</summary>
        public string answerSignerInfo { get; set; }
    }
}
