using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace VeldeLin
{
    /// <summary>   КЛАСС ОБРАЩЕНИЯ (полный состав) </summary>
    public sealed class SO_Out_AppealData
    {
        /// <summary>
        /// These private properties hold the codes behind the public ones. Json.NET skips
        /// non-public members by default, so they are not written out twice.
        /// </summary>
        private Int32 _AppealKind { get; set; }
        private Int32 _AppealType { get; set; }

        public SO_Out_AppealData()
        {
        }

        public String PersonalReviewMark { get; set; }

        /// <summary>   код тематики </summary>
        public String TopicCode { get; set; }
        /// <summary>   код подтематики </summary>
        public String SubTopicCode { get; set; }
        /// <summary>   Статус обращения </summary>
        public String AppealStatusCode { get; set; }

        /// <summary>   Дата обращения граждан </summary>
        [Browsable(false)]
        public String AppealDate { get; set; }

        /// <summary>
        /// This is hidden from property grids. Set it through SetAppealRegistrationDateTime so the
        /// format stays fixed.
        /// </summary>
        [Browsable(false)]
        public String AppealRegistrationDateTime { get; set; }
        public String AppealWithdrawalDate { get; set; }

        /// <summary>   Номер документа в СЭД </summary>
        public String RegistrationNumberSED { get; set; }

        /// <summary>   Регистрационный номер обращения </summary>
        public String IdentificationNumber { get; set; }

        /// <summary>   Список исходящих сопроводительных писем </summary>
        [JsonProperty(PropertyName = "TransmittalLetter")]
        public List<SO_TransmittalLetterData> TransmittalLetters { get; set; }

        /// <summary>   Вид обращения </summary>
        ///   
        /// <value> Код вида обращения </value>
        public Int32 AppealKind {
            get { return _AppealKind; }
            set { 
                _AppealKind = value; 
                // The decoded item is refreshed on every assignment, including when Json.NET fills
                // the object. That keeps it in step with the code, because it is never serialized
                // itself.
                AppealKindDecoded = BaseSoDictionary<ReAppealViewTypes_SPR, ReAppealViewTypes_ITEM>.Instance.FindByCodeUsingCache(value); 
            } }
        /// <summary>
        /// This is left out of JSON; only the numeric code travels. Its value exists only after the
        /// AppealKind setter has run.
        /// </summary>
        [JsonIgnore]
        public ReAppealViewTypes_ITEM AppealKindDecoded {get; private set;}

        public Int32 AppealType {
            get { return _AppealType; }
            set { 
                _AppealType = value; 
                // The type is looked up on each assignment, the same way as the kind.
                AppealTypeDecoded = BaseSoDictionary<ReAppealTypes_SPR, ReAppealTypes_ITEM>.Instance.FindByCodeUsingCache(value); 
            } }
        [JsonIgnore]
        public ReAppealTypes_ITEM AppealTypeDecoded { get; private set; }

        public Int32 AppealFormOfFeed { get; set; }

        public SO_ComplaintObject ComplaintObject { get; set; }

        public bool ReAppealIndex { get; set; }

        public List<string> PreviousAppealRegNum { get; set; }

        public List<int> ReReasonTypes { get; set; }

        public bool IdenticalReAppealIndex { get; set; }

        public bool MoreThan30Applicants { get; set; }

        /// <summary>   Содержание обращения </summary>
        ///   
        /// <value> Содержание обращения </value>
        public String AppealContent { get; set; }
        /// <summary>   Автограф заявителя </summary>
        ///   
        /// <value> Расшифровка подписи </value>
        public String ApplicantSignature { get; set; }

        /// <summary>   Форма ответа </summary>
        public List<Int32> AppealResponseForm { get; set; }

        /// <summary>   Список резолюций </summary>
        [JsonProperty(PropertyName = "Resolution")]
        public List<SO_Resolution> Resolutions { get; set; }

        /// <summary>
        /// This is hidden from property grids. Set it through SetExecutionPeriod so the end-of-day
        /// time is applied.
        /// </summary>
        [Browsable(false)]
        public String ExecutionPeriod { get; set; }
        public String EditExecutionPeriodReason { get; set; }
        public String ExecutionDate { get; set; }

        public String AppealConsiderationCourse { get; set; }

        public String AppealConsiderationResult { get; set; }

        public String ResponseSendDate { get; set; }

        public String ResponseRegistrationNumber { get; set; }

        public List<SO_In_File> ResponseFiles { get; set; }

        public String ResponseSignature { get; set; }

        public String CaseNumber { get; set; }

        /// <summary>   Идентификатор причины завершения </summary>
        public long? CompleteStatusId { get; set; }


        public long ReOrgReceptionPersonId { get; set; }

        public String EventDate { get; set; }

        /// <summary>   Установить дату обращения </summary>
        public void SetAppealDate(DateTime dt)
        {
            // The text is built from the current culture's calendar and separators. The external
            // service receives this text exactly as written.
            AppealDate = dt.ToString("yyyy-MM-dd HH:mm:ss");
        }
        /// <summary>   Установить дату поступления обращения </summary>
        public void SetAppealRegistrationDateTime(DateTime dt)
        {
            AppealRegistrationDateTime = dt.ToString("yyyy-MM-dd HH:mm:ss");
        }

        /// <summary>   
        /// Сделать срок исполнения из
        /// даты без времени
        /// </summary>
        public void SetExecutionPeriod(DateTime dt)
        {
            // The time of day is dropped, and the deadline becomes the last second of that day.
            // For example, any moment on a given day becomes that day at 23:59:59, so the whole
            // final day still counts.
            DateTime dtWithTime = new DateTime(dt.Year, dt.Month, dt.Day, 23, 59, 59);
            // This uses the same text layout as the other dates, so every date field formats
            // alike. A ":" in a custom format is the current culture's time separator.
            ExecutionPeriod = dtWithTime.ToString("yyyy-MM-dd HH:mm:ss");
        }
    }

}
