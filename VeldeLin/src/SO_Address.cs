/*
 * Address with a coded country and street; Decode and GetFullDecodedAddress turn the codes into
 * text through cached reference lookups, and Notice stores empty input as null.
 */
using IPO_SO_Shared;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Collections.Generic;
using EdDelo;
using EdExtensions;

namespace VeldeLin
{
  [Serializable]
  public sealed class SO_Address
  {
    public int? CountryCode { get; set; }
    /// <summary>
    /// Filled only by Decode and never serialized, like StreetStr below.
    /// </summary>
    [JsonIgnore]
    public string CountryStr { get; private set; }

    public string AdministrativeTerritoryCode { get; set; }

    public int? StreetCode { get; set; }
    [JsonIgnore]
    public string StreetStr { get; private set; }


    public string House { get; set; }
    public string Office { get; set; }
    public string PostIndex { get; set; }
    /// <summary>
    /// The setter turns an empty string into null, so Notice is either null or non-empty.
    /// </summary>
    private string _Notice;
    public string Notice
    {
      get => _Notice;
      set
      {
        _Notice= string.IsNullOrEmpty(value) ? null : value;
      }
    }

    /// <summary>
    /// With CountryCode set, joins Notice, house and office; otherwise joins the decoded street
    /// (prefixed by its short type name), house and office. Empty parts are skipped, so all-empty
    /// input gives an empty string. Example: street named Lenina with short type st., House 5,
    /// Office 12 gives "st. Lenina, д. 5, кв. 12".
    /// </summary>
    public string GetFullDecodedAddress()
    {
      ReAddresses_ITEM x = null;
      if (this.StreetCode.HasValue) x = ReAddresses_SPR.Instance.FindByCodeUsingCache(this.StreetCode.Value);

      string res;

      if (this.CountryCode.HasValue)
      {
        var q = new List<string>();
        if (!string.IsNullOrEmpty(this.Notice)) q.Add(this.Notice);
        if (!string.IsNullOrEmpty(this.House)) q.Add("д. " + this.House);
        if (!string.IsNullOrEmpty(this.Office)) q.Add("кв. " + this.Office);
        res = string.Join(", ", q);
      }
      else
      {
        var q = new List<string>();
        if (!string.IsNullOrEmpty(x?.name))
        {
          q.Add(x.GetReAddressType()?.nameShort + " " + x.name);
        }
        if (!string.IsNullOrEmpty(this.House)) q.Add("д. " + this.House);
        if (!string.IsNullOrEmpty(this.Office)) q.Add("кв. " + this.Office);
        res = string.Join(", ", q);
      }

      return res;
    }

    /// <summary>
    /// Декодирует коды величин
    /// </summary>
    public void Decode()
    {
      if (this.CountryCode.HasValue)
      {
        var rr = ReCountries_SPR.Instance.FindByCodeUsingCache(this.CountryCode.Value);
        CountryStr = rr?.name;
      }

      if (this.StreetCode.HasValue)
      {
        var rr = ReAddresses_SPR.Instance.FindByCodeUsingCache(this.StreetCode.Value);
        StreetStr = rr?.name;
      }
    }
  }
}
