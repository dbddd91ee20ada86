/*
 * Outgoing appeal data for unloading an appeal, with a status code and an optional completion
 * status id alongside the usual appeal fields and date setters.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace VeldeLin
{
  public sealed class SO_Out_AppealData_UnloadAppeal
  {
    public SO_Out_AppealData_UnloadAppeal()
    {
    }

    /// <summary>
    /// String-typed and PascalCase, unlike the integer codes and camelCase names around it.
    /// </summary>
    public string AppealStatusCode { get; set; }
    public string appealDate { get; set; }

    public string topicCode { get; set; }

    public string subTopicCode { get; set; }

    public int appealKind { get; set; }

    public int appealType { get; set; }

    public int appealFormOfFeed { get; set; }

    public string appealContent { get; set; }

    public string appealRegistrationDateTime { get; set; }
    public string registrationNumberSED { get; set; }
    public List<int> appealResponseForm { get; set; }
    public string caseNumber { get; set; }
    public string executionPeriod { get; set; }
    public string executionDate { get; set; }
    /// <summary>
    /// Nullable, so it can be left unset.
    /// </summary>
    public long? CompleteStatusId { get; set; }

    /// <summary>
    /// Reference lookups by appealKind and appealType.
    /// </summary>
    public ReAppealViewTypes_ITEM AppealKindDecoded()
    {
      return ReAppealViewTypes_SPR.Instance.FindByCodeUsingCache(this.appealKind);
    }


    public ReAppealTypes_ITEM AppealTypeDecoded()
    {
      return ReAppealTypes_SPR.Instance.FindByCodeUsingCache(this.appealType);
    }



    /// <summary>
    /// Formats as year-month-day and 24-hour time with seconds.
    /// </summary>
    public void SetAppealDate(DateTime dt)
    {
      this.appealDate = dt.ToString("yyyy-MM-dd HH:mm:ss");
    }

    public void SetAppealRegistrationDateTime(DateTime dt)
    {
      this.appealRegistrationDateTime = dt.ToString("yyyy-MM-dd HH:mm:ss");
    }

    /// <summary>
    /// Any time on dt's day becomes that day at 23:59:59 before formatting.
    /// </summary>
    public void SetExecutionPeriod(DateTime dt)
    {
      var d = new DateTime(dt.Year, dt.Month, dt.Day, 23, 59, 59);
      this.executionPeriod = d.ToString("yyyy-MM-dd HH:mm:ss");
    }
  }
}
