namespace VeldeLin
{
    using System.Collections.Generic;
    using IPO_SO_Shared;

    /// <summary>Параметры редактирования электронного обращения (132)</summary>
    public sealed class EditElectronicOrgParams : BaseLoginParams
    {
        /// <summary>Конструктор параметра редактирования обращения</summary>
        /// <param name="ss"></param>
        public EditElectronicOrgParams(MyOrgStoredSettings ss)
            : base(ss.SO_KEY)
        {
        }

        /// <summary>Регистрационный номер обращения</summary>
        public string regNumber { get; set; }

        /// <summary>Краткое содержание</summary>
        public string briefSummary { get; set; }

        /// <summary>Регистрационный номер СЭД (для СЭД) записывается в формате "yyyy number", например "2022 241" </summary>
        public string registrationNumberSED { get; set; }

        /// <summary>Основная тематика обращения</summary>
        public string topicCode { get; set; }

        /// <summary>подтематика внутренее обращение</summary>
        public string SubTopicCode { get; set; }

        /// <summary>Признак повторности</summary>
        public bool identicalReAppealIndex { get; set; }

        /// <summary>Признак дубликата</summary>
        public bool reAppealIndex { get; set; }

        /// <summary>Номера обращений, которые обновлены с появлением нового обращения</summary>
        public List<string> previousAppealRegNum { get; set; }

        /// <summary>Коды причин поступления обращения (для нового сервиса)</summary>
        public List<int> reReasonTypes { get; set; }

        /// <summary>Тип обращения (для нового сервиса)</summary>
        public int? appealType { get; set; }
    }
}
