/*
 * Signer of a legal entity's appeal, with name parts under prefixed JSON keys.
 */
using Newtonsoft.Json;
using System;

namespace VeldeLin
{
  [System.Serializable]
  public sealed class SO_SignAppealPersonData:IFIO
  {
    [JsonProperty("SignAppealPersonLastName")]
    public string LastName { get; set; }

    [JsonProperty("SignAppealPersonFirstName")]
    public string FirstName { get; set; }

    [JsonProperty("SignAppealPersonMiddleName")]
    public string MiddleName { get; set; }

    /// <summary>
    /// Trims only the ends, e.g. A, empty and C give "A  C" with two spaces.
    /// </summary>
    public string GetFio()
    {
      return (LastName + " " + FirstName + " " + MiddleName).Trim();
    }
  }
}
