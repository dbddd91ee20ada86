/*
 * Outgoing legal-entity details with camelCase JSON keys for contact, address and signer fields.
 */
using Newtonsoft.Json;

namespace VeldeLin
{
  public sealed class SO_Out_LegalEntityDetailsData
  {
    public SO_Out_LegalEntityDetailsData()
    {
      // SignAppealPerson starts non-null; Address is not created and stays null until set.
      this.SignAppealPerson = new SO_SignAppealPersonData();
    }
    [JsonProperty("email")]
    public string Email { get; set; }
    [JsonProperty("phone")]
    public string Phone { get; set; }
    [JsonProperty("address")]
    public SO_Address Address { get; set; }
    public string UNP { get; set; }
    public string OrgFullName { get; set; }
    [JsonProperty("signAppealPerson")]
    public SO_SignAppealPersonData SignAppealPerson { get; set; }
  }

}
