using Newtonsoft.Json;

namespace VeldeLin
{
  /// <summary>
  /// Member of a collective appeal. Deserialisation fails when a field marked JsonRequired is
  /// missing.
  /// </summary>
  public sealed class SO_Out_CollectiveAppealUser
  {
    /// <summary>
    /// Имя коллективного решения
    /// </summary>
    [JsonRequired]
    public string applicantFirstName { get; set; }

    /// <summary>
    /// Фамилия коллективного решения
    /// </summary>
    [JsonRequired]
    public string applicantLastName { get; set; }

    /// <summary>
    /// Email для коллективного решения
    /// </summary>
    public string ApplicantEmail { get; set; }

    /// <summary>
    /// Отчество коллективного решения
    /// </summary>
    public string applicantMiddleName { get; set; }

    [JsonRequired]
    public SO_Address address { get; set; }
  }

}
