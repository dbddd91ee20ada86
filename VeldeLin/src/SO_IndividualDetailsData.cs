/*
 * Individual applicant details with name parts mapped to prefixed JSON keys, a status kept in sync
 * with its caption, and helpers that format the full name.
 */
using IPO_SO_Shared;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace VeldeLin
{
  [System.Serializable]
  public sealed class SO_IndividualDetailsData : BaseDetailsData, IFIO
  {
    [JsonProperty("IndividualLastName")]
    public string LastName { get; set; }

    [JsonProperty("IndividualFirstName")]
    public string FirstName { get; set; }

    [JsonProperty("IndividualMiddleName")]
    public string MiddleName { get; set; }



    private IndividualStatusKind _IndividualStatus;

    public IndividualStatusKind IndividualStatus
    {
      get => _IndividualStatus;
      // Setting the status also refreshes IndividualStatusStr, the only place that property is
      // written.
      set
      {
        _IndividualStatus = value;
        IndividualStatusStr = _IndividualStatus.GetCaption();
      }
    }


    public string IndividualStatusStr { get; private set; }
    //Заявители2021 - 25 апр 2023 - больше не нужен (10147185)
    [System.Obsolete("НЕ ИСПОЛЬЗУЕМ", true)]
    public string IdentificationNumber { get; set; }

    /// <summary>
    /// These three are excluded from JSON.
    /// </summary>
    [JsonIgnore]
    public string OrgFullName { get; set; }

    [JsonIgnore]
    public string ForSED { get; set; }
    [JsonIgnore]
    public bool AsOrg { get; set; }


    public int? SocialCategory { get; set; }

    /// <summary>
    /// Without AsOrg, returns the end-trimmed name, e.g. "A B C". With AsOrg, joins with a slash
    /// the name (only when addNameForOrg is true and the name is non-empty) and ForSED, e.g. "A B
    /// C/X"; if both are left out, the result is an empty string.
    /// </summary>
    public string GetFio(bool addNameForOrg = false)
    {
      if (!AsOrg)
      {
        return (LastName + " " + FirstName + " " + MiddleName).Trim();
      }
      else
      {
        var disp = new List<string>();
        if (addNameForOrg)
        {
          var n = (LastName + " " + FirstName + " " + MiddleName).Trim();
          if (!string.IsNullOrEmpty(n)) disp.Add(n);
        }
        if (!string.IsNullOrEmpty(ForSED)) disp.Add(ForSED);

        return string.Join("/", disp);
      }
    }

    /// <summary>
    /// Upper-cased, trimmed name parts, skipping null or blank ones.
    /// </summary>
    public List<string> GetFioArrFull()
    {
      var r = new List<string>();
      if (!string.IsNullOrEmpty(LastName?.Trim())) r.Add(LastName.ToUpper()?.Trim());
      if (!string.IsNullOrEmpty(FirstName?.Trim())) r.Add(FirstName.ToUpper()?.Trim());
      if (!string.IsNullOrEmpty(MiddleName?.Trim())) r.Add(MiddleName.ToUpper()?.Trim());
      return r;
    }
  }
}
