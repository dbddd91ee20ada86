/*
 * Legal-entity applicant details: UNP, full name and the person who signed the appeal.
 */
using System;

namespace VeldeLin
{
  [System.Serializable]
  public sealed class SO_LegalEntityDetailsData : BaseDetailsData
  {
    public string UNP { get; set; }
    public string OrgFullName { get; set; }
    public SO_SignAppealPersonData SignAppealPerson { get; set; }
  }
}
