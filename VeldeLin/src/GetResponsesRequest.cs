namespace VeldeLin
{
    using IPO_SO_Shared;

    /// <summary>Получить список ответных писем для СЭД</summary>
    public sealed class GetResponsesRequest : BaseLoginParams
    {
        /// <summary>Страница выборки</summary>
        public int page { get; set; } = 1;

        /// <summary>Размер страницы</summary>
        public int pageSize { get; set; } = 100;

        /// <summary>Получить список ответных писем для СЭД</summary>
        public GetResponsesRequest(MyOrgStoredSettings ss)
                   : base(ss.SO_KEY)
        {
        }

        /// <summary>Дата создания</summary>
        public string createDate { get; set; }

        /// <summary>Адресат перешедший по токену. Метод POST /api/requests/takeToken ВАЖНО - состоит из Фамилии И.О., а не ФИО целиком! </summary>
        public string receiverSearch { get; set; }
    }
}
