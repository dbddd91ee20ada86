/*
 * Appeal details as received in JSON: codes as integers, dates and signatures as strings, plus
 * lists of transmittal letters, resolutions, previous registration numbers, and response and
 * withdrawal files.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace VeldeLin
{
  public sealed class SO_AppealData
  {
    public string PersonalReviewMark { get; set; }
    public int TopicCode { get; set; }
    /// <summary>
    /// Nullable, unlike TopicCode, so a missing subtopic stays null while a missing topic reads as
    /// 0.
    /// </summary>
    public int? SubTopicCode { get; set; }
    public int AppealStatusCode { get; set; }
    /// <summary>
    /// Dates here stay as received text; no parsing happens in this class.
    /// </summary>
    public string AppealDate { get; set; }
    public string AppealRegistrationDateTime { get; set; }
    public string AppealWithdrawalDate { get; set; }
    public string RegistrationNumberSED { get; set; }

    /// <summary>
    /// Регистрационный номер Обращения в РК
    /// </summary>
    public string IdentificationNumber { get; set; }

    public int AppealKind { get; set; }
    /// <summary>
    /// SO_Appeal reads this value to choose the sender category when no legal entity is present.
    /// </summary>
    public int AppealType { get; set; }
    public int AppealFormOfFeed { get; set; }
    /// <summary>
    /// Collections start empty, so an appeal without these JSON fields still yields non-null lists.
    /// </summary>
    public List<string> ReReasonTypes { get; set; } = new List<string>();
    public List<int> AppealResponseForm { get; set; } = new List<int>();
    public SO_ComplaintObject ComplaintObject { get; set; }
    public bool ReAppealIndex { get; set; }
    public bool IdenticalReAppealIndex { get; set; }
    public bool MoreThan30Applicants { get; set; }
    public string AppealContent { get; set; }
    public string ApplicantSignature { get; set; }
    public string ExecutionPeriod { get; set; }
    public string ExecutionDate { get; set; }
    public string AppealConsiderationCourse { get; set; }
    public string AppealConsiderationResult { get; set; }
    public string ResponseSendDate { get; set; }
    public string ResponseRegistrationNumber { get; set; }
    public string ResponseSignature { get; set; }
    public string CaseNumber { get; set; }
    public string AppealOrgDate { get; set; }
    public bool IsCreatedByOrg { get; set; }
    public string TakeIntoAccountDate { get; set; }
    public bool EmailAnswer { get; set; }
    public bool WrittenAnswer { get; set; }

    /// <summary>
    /// The JSON key is singular while the property holds a list; the same applies to Resolution
    /// below.
    /// </summary>
    [JsonProperty("TransmittalLetter")]
    public List<SO_TransmittalLetterData> TransmittalLetters { get; set; } = new List<SO_TransmittalLetterData>();
    [JsonProperty("Resolution")]
    public List<SO_Resolution> Resolutions { get; set; } = new List<SO_Resolution>();

    /// <summary>
    /// Файлы ответа
    /// </summary>
    public List<SO_In_File> ResponseFiles { get; set; } = new List<SO_In_File>();

    /// <summary>
    /// Registration numbers of earlier appeals, kept as strings.
    /// </summary>
    public List<string> PreviousAppealRegNum { get; set; } = new List<string>();


    /// <summary>
    /// Файлы для снятия обращения с рассмотрения
    /// </summary>
    public List<SO_In_File> WithdrawFiles { get; set; } = new List<SO_In_File>();

    public string BriefSummary { get; set; }

  }
}
