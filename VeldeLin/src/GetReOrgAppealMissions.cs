namespace VeldeLin
{
    using IPO_SO_Shared;

    /// <summary>Получить список ReOrgAppealMission, которые не были отдизелированы</summary>
    public sealed class GetReOrgAppealMissionsParams : BaseLoginParams
    {
        /// <summary>Конструктор</summary>
        /// <param name="ss"></param>
            public GetReOrgAppealMissionsParams(MyOrgStoredSettings ss)
            : base(ss.SO_KEY)
        {
        }

        /// <summary>Дата "с" yyyy-MM-dd HH:mm:ss</summary>
        public string DateStart { get; set; }

        /// <summary>Дата "по" yyyy-MM-dd HH:mm:ss</summary>
        public string DateEnd { get; set; }
    }

    /// <summary>Параметры</summary>
    public sealed class GetReOrgAppealMissionsResponse
    {
        /// <summary>массив обращений, если их не оказалось, то вернулся пустой массив</summary>
        public ReOrgAppealMissionForReOrg[] ReOrgAppealMissionForReOrgs { get; set; }
    }

    /// <summary>Параметры</summary>
    public sealed class ReOrgAppealMissionForReOrg
    {
        /// <summary>Код статуса</summary>
        public string StatusCode { get; set; }
    }
}
