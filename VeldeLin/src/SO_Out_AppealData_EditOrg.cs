/*
 * Outgoing appeal data for editing an appeal, with repeat-appeal fields and a reason for changing
 * the execution period; it sends no appealDate or appealType.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace VeldeLin
{
  public class SO_Out_AppealData_EditOrg
  {
    public string topicCode { get; set; }

    public string subTopicCode { get; set; }

    public int appealKind { get; set; }


    /// <summary>
    /// Not serialized; only AppealTypeDecoded uses it for the reference lookup.
    /// </summary>
    [JsonIgnore]
    public int appealType_KOSTYL { get; set; }

    /// <summary>
    /// Форма подачи
    /// </summary>
    public int appealFormOfFeed { get; set; }

    public string appealContent { get; set; }

    public string appealRegistrationDateTime { get; set; }
    public string registrationNumberSED { get; set; }

    /// <summary>
    /// Признак повторности
    /// </summary>
    public bool reAppealIndex { get; set; }

    /// <summary>
    /// Основания повторности
    /// </summary>
    public List<int> reReasonTypes { get; set; }

    /// <summary>
    /// Регистрационные номера обращений предыдущих
    /// </summary>
    public List<string> previousAppealRegNum { get; set; }


    public List<int> appealResponseForm { get; set; }
    public string caseNumber { get; set; }
    public string responseSendDate { get; set; }
    public string executionDate { get; set; }
    public string executionPeriod { get; set; }
    /// <summary>
    /// Основания изменения срока исполнения
    /// </summary>
    public string editExecutionPeriodReason { get; set; }

    /// <summary>
    /// Both decoders look up cached reference items by code.
    /// </summary>
    public ReAppealViewTypes_ITEM AppealKindDecoded()
    {
      return ReAppealViewTypes_SPR.Instance.FindByCodeUsingCache(this.appealKind);
    }


    public ReAppealTypes_ITEM AppealTypeDecoded()
    {
      return ReAppealTypes_SPR.Instance.FindByCodeUsingCache(this.appealType_KOSTYL);
    }


    /// <summary>
    /// Same text format as the create and unload classes.
    /// </summary>
    public void SetAppealRegistrationDateTime(DateTime dt)
    {
      this.appealRegistrationDateTime = dt.ToString("yyyy-MM-dd HH:mm:ss");
    }

    /// <summary>
    /// Truncates to the date and sets 23:59:59, matching SetExecutionPeriod in the create and
    /// unload classes.
    /// </summary>
    public void SetExecutionPeriod(DateTime dt)
    {
      var d = new DateTime(dt.Year, dt.Month, dt.Day, 23, 59, 59);
      this.executionPeriod = d.ToString("yyyy-MM-dd HH:mm:ss");
    }
  }
}
