/*
 * Holds the dictionary entries that JSON classifier responses are deserialized into. Most entries
 * add fields to BaseSoDictionaryItem. The territory entry keeps only link objects holding codes
 * and resolves them to full entries through the cached lookups of the matching dictionary
 * singletons. Territory and index entries also carry a start date and an optional end date.
 */
using Newtonsoft.Json;
using System;

namespace VeldeLin
{
    /// <summary>
    /// Territory record whose locality type, district and region arrive as code links; the Get
    /// methods turn those codes into dictionary entries.
    /// </summary>
    public sealed class ReAdministrativeTerritories_ITEM : ISoDictionaryItem, ILimitedLifetime
    {
        public string soato { get; set; }

        public string name { get; set; }

        public string nameBel { get; set; }

        public string parentSOATO { get; set; }

        public int level { get; set; }

        public DateTime startDate { get; set; }

        public DateTime? endDate { get; set; }

        public ReLocalityTypeLink reLocalityType { get; set; }

        /// <summary>
        /// Получение типа населённого пункта
        /// </summary>
        public ReLocalityTypes_ITEM GetReLocalityType()
        {
            // Returns null when the response had no link; otherwise the code is looked up through
            // the singleton's cache. The two Get methods below follow the same pattern.
            if (this.reLocalityType == null)
                return null;
            else
                return ReLocalityTypes_SPR.Instance.FindByCodeUsingCache(reLocalityType.code);
        }

        public ReDistrictLink reDistrict { get; set; }

        /// <summary>
        /// Получение административного района территории
        /// </summary>
        public ReDistricts_ITEM GetReDistrict()
        {
            if (this.reDistrict == null)
                return null;
            else
                return ReDistricts_SPR.Instance.FindByCodeUsingCache(reDistrict.code);
        }

        public ReRegionLink reRegion { get; set; }

        /// <summary>
        /// Получение области
        /// </summary>
        public ReRegions_ITEM GetReRegion()
        {
            if (this.reRegion == null)
                return null;
            else
                return ReRegions_SPR.Instance.FindByCodeUsingCache(reRegion.code);
        }

        public ReATerNumber reATerNumber { get; set; }

        /// <summary>
        /// These three names are excluded from JSON, so deserialization leaves them null until
        /// other code assigns them.
        /// </summary>
        [JsonIgnore]
        public string RegionName { get; set; }

        [JsonIgnore]
        public string DistrictName { get; set; }

        [JsonIgnore]
        public string LocalityName { get; set; }

        public override string ToString()
        {
            // A name equal to the one literal gets a prefix; every other name, whatever its level,
            // gets the suffix.
            if (this.name == "Минск")
                return "г. " + this.name;
            else
                return name + " обл.";
        }
    }

    public sealed class ReAnswerForms_ITEM : BaseSoDictionaryItem, ISoDictionaryItem
    {
    }

    public sealed class ReAppealTypes_ITEM : BaseSoDictionaryItem, ISoDictionaryItem
    {
    }

    public sealed class ReAppealViewTypes_ITEM : BaseSoDictionaryItem, ISoDictionaryItem
    {
    }

    public sealed class ReATerNumber
{
    public int objNumber { get; set; }
}

public sealed class ReCountries_ITEM : BaseSoDictionaryItem, ISoDictionaryItem
{
    public string nameShort { get; set; }

    public string codeIso { get; set; }
}

public sealed class ReDistricts_ITEM : BaseSoDictionaryItem, ISoDictionaryItem
{
    public int regionCode { get; set; }
}

public sealed class ReDocTypes_ITEM : BaseSoDictionaryItem, ISoDictionaryItem
{
}

public sealed class ReFormTypes_ITEM : BaseSoDictionaryItem, ISoDictionaryItem
{
}


    /// <summary>
    /// Postal index entry that links a street and a territory; buildings stays the raw string as
    /// received.
    /// </summary>
    public sealed class ReIndecies_ITEM : ISoDictionaryItem, ILimitedLifetime
{
    public int index { get; set; }

    public ReAddress_Link street { get; set; }

    public ReAdmTerLink administrativeTerritory { get; set; }

    public string buildings { get; set; }

    public DateTime startDate { get; set; }

    public DateTime? endDate { get; set; }
}

public sealed class ReLocalityTypes_ITEM : BaseSoDictionaryItem, ISoDictionaryItem
{
    public string nameShort { get; set; }

    public string nameShortBel { get; set; }
}
}
