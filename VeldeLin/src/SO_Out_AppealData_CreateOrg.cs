/*
 * Outgoing appeal data for creating an appeal; codes are decoded through cached reference lookups,
 * and dates are written as strings by the setter methods.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace VeldeLin
{
  public class SO_Out_AppealData_CreateOrg
  {
    public SO_Out_AppealData_CreateOrg()
    {
    }

    public string appealDate { get; set; }

    public string topicCode { get; set; }

    public string subTopicCode { get; set; }

    public int appealKind { get; set; }

    public int appealType { get; set; }

    public int appealFormOfFeed { get; set; }

    public string appealContent { get; set; }

    public bool emailAnswer { get; set; }
    public bool writtenAnswer { get; set; }
    public string appealRegistrationDateTime { get; set; }
    public string registrationNumberSED { get; set; }
    public List<int> appealResponseForm { get; set; }
    public string caseNumber { get; set; }
    public string executionDate { get; set; }
    public string executionPeriod { get; set; }


    public long reOrgReceptionPersonId { get; set; }
    public string eventDate { get; set; }




    /// <summary>
    /// Looks up the reference item for appealKind; appealType is decoded the same way below.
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
    /// Writes dt as year-month-day and 24-hour time with seconds, dropping any fraction of a
    /// second.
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
    /// Keeps only the date of dt and sets the time to 23:59:59, so any moment on a day becomes the
    /// end of that day.
    /// </summary>
    public void SetExecutionPeriod(DateTime dt)
    {
      var d = new DateTime(dt.Year, dt.Month, dt.Day, 23, 59, 59);
      this.executionPeriod = d.ToString("yyyy-MM-dd HH:mm:ss");
    }
  }
}
