/*
 * Outgoing individual applicant details, defaulting to status _1_Гражданин and a fresh address,
 * with the social category decoded when set.
 */
using Newtonsoft.Json;
using System;

namespace VeldeLin
{
  public sealed class SO_Out_IndividualDetailsData
  {
    public IndividualStatusKind IndividualStatus { get; set; } = IndividualStatusKind._1_Гражданин;
    public SO_Out_IndividualDetailsData()
    {
      this.Address = new SO_Address();
    }

    public string IndividualLastName { get; set; }

    public string IndividualFirstName { get; set; }

    public string IndividualMiddleName { get; set; }

    public SO_Address Address { get; set; }

    public string Phone { get; set; }

    public string Email { get; set; }

    //Заявители2021 - 25 апр 2023 - больше не нужен (10147185)
    [Obsolete("НЕ ИСПОЛЬЗУЕМ", true)]
    public string IdentificationNumber { get; set; }

    private int? socialCategory;

    public int? SocialCategory
    {
      // Setting a value also looks up SocialCategoryData; a failed lookup is ignored, and null
      // leaves the previous SocialCategoryData in place.
      get => socialCategory; set
      {
        socialCategory = value;
        try
        {
          if (socialCategory.HasValue) SocialCategoryData = ReSocialGroupTypes_SPR.Instance.FindByCodeUsingCache(this.socialCategory.Value);
        }
        catch { }
      }
    }

    [JsonIgnore]
    public ReSocialGroupTypes_ITEM SocialCategoryData { get; set; }

    /// <summary>
    /// No trimming: missing parts leave extra spaces, e.g. A, B and an empty middle name give "A B
    /// " with a trailing space.
    /// </summary>
    public string GetFio()
    {
      return IndividualLastName + " " + IndividualFirstName + " " + IndividualMiddleName;
    }
  }
}
