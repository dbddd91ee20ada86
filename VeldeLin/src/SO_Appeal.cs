/*
 * Incoming appeal with an individual or legal-entity applicant, appeal details, control
 * organisations, collective applicants and files; SenderCategory derives the sender kind once and
 * caches it.
 */
using IPO_SO_Shared;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace VeldeLin
{
  public sealed class SO_Appeal
  {

    [DisplayName("Реквизиты физ. лица"), Description("Реквизиты заявителя – физического лица")]
    public SO_IndividualDetailsData IndividualDetails { get; set; }

    public SO_LegalEntityDetailsData LegalEntityDetails { get; set; }

    public SO_AppealData AppealDetails { get; set; }

    public SO_ControlReOrgsData[] ControlReOrgs { get; set; }

    /// <summary>
    /// Excluded from JSON serialization, as is CustomCitizenIsn below.
    /// </summary>
    [JsonIgnore]
    public string SourceJson { get; set; }


    [JsonIgnore]
    public int? CustomCitizenIsn { get; set; }


    /// <summary>
    /// Cache for SenderCategory; null until the first read.
    /// </summary>
    private AppealSenderCategoryKind? _SenderCategory;

    [JsonIgnore]
    public AppealSenderCategoryKind SenderCategory
    {
      get
      {
        // Computed on first read only, so later changes to LegalEntityDetails or AppealType do not
        // change the cached value; if computing throws, nothing is cached and the next read tries
        // again.
        if (!_SenderCategory.HasValue)
        {
          _SenderCategory = GetSenderCategoryKind();
        }
        return _SenderCategory.Value;
      }
    }

    /// <summary>
    /// A legal entity always wins. Otherwise AppealType 1 (personal), 2 (collective) or 3 (anonymous)
    /// chooses the kind, as the sending side writes them, and any other value throws. AppealDetails
    /// must not be null when there is no legal entity.
    /// </summary>
    private AppealSenderCategoryKind GetSenderCategoryKind()
    {
      AppealSenderCategoryKind res;

      if (this.LegalEntityDetails != null)
      {
        res = AppealSenderCategoryKind.Организация;
      }
      else
      {
        switch (this.AppealDetails.AppealType)
        {
          case 1:
            res = AppealSenderCategoryKind.Физическое_или_должностное_лицо;
            break;
          case 2:
            res = AppealSenderCategoryKind.Коллективное_обращение;
            break;
          case 3:
            res = AppealSenderCategoryKind.Анонимное;
            break;
          default:
            throw new Exception("Нет данных для определения вида отправителя");
        }
      }

      return res;
    }

    /// <summary>
    /// Both lists start empty rather than null, so callers can add or enumerate without null checks
    /// unless deserialized input assigns null explicitly.
    /// </summary>
    public List<SO_IndividualDetailsData> CollectiveDetails { get; set; } = new List<SO_IndividualDetailsData>();

    public List<SO_In_File> Files { get; set; } = new List<SO_In_File>();

  }
}
