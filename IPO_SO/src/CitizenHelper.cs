using EdDelo;
using EdExtensions;
using EdModels;
using IPO_SO;
using IPO_SO_Loggers;
using VeldeLin;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace IPO_SO
{
  internal static class CitizenHelper
  {
    public const string soato_pref = "СОАТО";

    public static int[] IsnsForPovtLink { get; set; }
    public static int PovtLinkIsn { get; set; }

    public static async Task<int?> GetCitizen(SO_IndividualDetailsData idd, bool isAnon)
    {
      if (isAnon)
      {
        var aAction = OrgSettingsInDB.GetAnonimActions();

        if (aAction.Item1)
        {
          if (idd == null) { idd = new SO_IndividualDetailsData { LastName = aAction.Item2 }; return await GetCitizenInternalAsync(idd, null); }
          idd.LastName = aAction.Item2;
          return await GetCitizenInternalAsync(idd, null);
        }
      }

      return await GetCitizenInternalAsync(idd, null);
    }

    public static async Task<int?> GetCitizen(SO_LegalEntityDetailsData led)
    {
      var idd = new SO_IndividualDetailsData
      {
        Address = led.Address,
        Email = led.Email,
        FirstName = led.SignAppealPerson.FirstName,
        LastName = led.SignAppealPerson.LastName,
        MiddleName = led.SignAppealPerson.MiddleName,
        Phone = led.Phone,

        OrgFullName = led.OrgFullName,
        ForSED = led.OrgFullName.TakeFirst(64),
        AsOrg = true

      };

      return await GetCitizenInternalAsync(idd, led);
    }


    private static async Task<int?> GetCitizenInternalAsync(SO_IndividualDetailsData idd, SO_LegalEntityDetailsData led)
    {
      if (idd == null) { return null; }
      Trace__Logger.Instance.Write($"Получение гражданина из СЭД ({idd.GetFio()})...");

      int? res = null;

      var sedRegionBySOATO = led == null ? await RegionHelper.GetRegionBySoatoAsync(idd.Address) : await RegionHelper.GetRegionBySoatoAsync(led.Address);
      var comrades0 = await Hatiko.CurrentProvider.MutationsCL.SearchCitizensByContainsSurnameAsync(idd.LastName);
      var comrades1 = comrades0.ToList();
      if (led != null)
      {
        var comrades2 = await Hatiko.CurrentProvider.MutationsCL.SearchCitizensByValueInFioOrNoteAsync(led.OrgFullName);
        foreach (var item in comrades2)
        {
          if (!comrades1.Any(x => x.Isn == item.Isn)) { comrades1.Add(item); }
        }
      }
      var iddArr = idd.GetFioArrFull();
      foreach (var com in comrades1)
      {
        com.Ves = 100;

        var comArr = com.GetFioArr();
        if (iddArr.Count == comArr.Count)
        {
          var dubles = iddArr.Intersect(comArr).ToList();
          if (dubles.Count == iddArr.Count)
            com.Ves += 9;
          else
            com.Ves -= 9;
        }
        else
          com.Ves -= 9;

        if (com.Addresses.Length > 0 && sedRegionBySOATO != null)
        {
          if (com.Addresses.Any(x => x.Region != null && x.Region.ISN == sedRegionBySOATO.ISN))
            com.Ves += 8;
        }
        else
        {
          com.Ves -= 8;
        }

        if (led != null)
        {
          if (com.Fio.ContainsIgnoreCase(led.OrgFullName) || com.Note.ContainsIgnoreCase(led.OrgFullName))
            com.Ves += 7;
          else
            com.Ves -= 7;
        }

      }

      var comrades_100 = comrades1.Where(x => x.Ves >= 100);
      var comrades_n = comrades1.Where(x => x.Ves < 100);
      var comrades = new List<CitizenViewModel>();
      comrades.AddRange(comrades_100);
      comrades.AddRange(comrades_n.OrderBy(x => x.Fio));

      idd.Address?.Decode();
      var w = new SelectComradeDialog(idd, led, sedRegionBySOATO, comrades.ToArray());
      if (w.ShowDialog() == true) { res = w.SelectedIsn; }
      return res;
    }

    public static async Task<int> AddCitizenAsync(SO_IndividualDetailsData idd, SO_LegalEntityDetailsData led, DpRegion sedRegionBySOATO)
    {
      var fl_status = string.Format($"so_stat_zay:{(int)idd.IndividualStatus}");
      string CITIZEN_STATE = null;
      if (Hatiko.ApiKind == DeloApiKind.Direct)
      {
        if (led == null)
          CITIZEN_STATE = await Hatiko.CurrentProvider.ExecuteScalarAsync<string>($"select due from CITSTATUS_CL where lower(note) like '%{fl_status}%'");
        else
          CITIZEN_STATE = await Hatiko.CurrentProvider.ExecuteScalarAsync<string>($"select due from CITSTATUS_CL where lower(note) like '%so_stat_zay:4%'");
      }
      else
      {
        if (led == null)
          CITIZEN_STATE = await Hatiko.CurrentProvider.ExecuteScalarAsync<string>($"{{citstatusClsPg(filter:{{note:{{contains:{{value:\"{fl_status}\"}}}}}}){{items{{due}}}}}}");
        else
          CITIZEN_STATE = await Hatiko.CurrentProvider.ExecuteScalarAsync<string>(@"{citstatusClsPg(filter:{note:{contains:{value:""so_stat_zay:4""}}}){items{due}}}");
      }
      if (String.IsNullOrEmpty(CITIZEN_STATE))
      {
        if (led != null)
        {
          var msgText = @"В справочнике ""Статус заявителя"" отсутствует значение для заявителя-юридического лица. Обратитесь к технологу для настройки справочника.";
          EdMessa.ShowWarning(msgText, "Внимание");
          Trace__Logger.Instance.Write(msgText);
        }
      }

      Trace__Logger.Instance.Write($"Сохранение гражданина {idd.GetFio()} в СЭД...");
      var ADRHOUSE = idd.Address?.GetFullDecodedAddress();
      var ADDRINDEX = string.Empty;
      if (idd.Address?.CountryCode == null || idd.Address.CountryCode == 112)
      {
        if (sedRegionBySOATO == null && !string.IsNullOrEmpty(idd.Address?.AdministrativeTerritoryCode))
          ADDRINDEX += GetSoatoStrWithPrefixQube(idd.Address?.AdministrativeTerritoryCode);
      }
      else
      {
        if (sedRegionBySOATO == null && !string.IsNullOrEmpty(idd.Address?.AdministrativeTerritoryCode))
          ADDRINDEX += GetSoatoStrWithPrefixQube(idd.Address?.AdministrativeTerritoryCode);
      }

      if (sedRegionBySOATO == null && idd.Address?.CountryCode != null)
      {
        var esp = ReCountries_SPR.Instance.FindByCodeUsingCache(idd.Address.CountryCode.Value);
        if (esp != null)
        {
          ADDRINDEX += $@" [{esp.name} [КОД:{esp.code}]]";
        }
        else
          ADDRINDEX += $@" [КОД:{idd.Address.CountryCode}]";
      }

      var ADD_NAME_BEFORE_ORG_NAME = OrgSettingsInDB.AddNameBeforeOrgName;
      var FIO = idd.GetFio(ADD_NAME_BEFORE_ORG_NAME);
      var POST = idd.Address?.PostIndex ?? "";
      var ADDR_GROUP = sedRegionBySOATO?.ClassifName ?? "";
      var DUE_ADDR_GROUP = sedRegionBySOATO?.DUE ?? "";
      if (string.IsNullOrEmpty(ADDR_GROUP))
      {
        var lt = ReAdministrativeTerritories_SPR.Instance.FindBy_SOATO(idd.Address?.AdministrativeTerritoryCode);
        if (lt != null)
        {
          ADDR_GROUP = lt.GetReLocalityType()?.nameShort + " " + lt.name;
        }
      }
      if (idd.Address?.CountryCode != null && idd.Address.CountryCode != 112)
        ADDR_GROUP = string.Empty;
      if (!string.IsNullOrEmpty(idd.OrgFullName))
        ADDRINDEX = $"[{idd.OrgFullName}]" + ADDRINDEX;
      var ADDR_CATEGORY = (string)null;
      if (led != null && string.IsNullOrEmpty(led.UNP))
      {
        ADDR_CATEGORY = Hatiko.ApiKind == DeloApiKind.Direct ? await Hatiko.CurrentProvider.ExecuteScalarAsync<string>($@"select ISN_LCLASSIF from ADDR_CATEGORY_CL where lower(classif_name) = 'обособленное подразделение'") :
           await Hatiko.CurrentProvider.ExecuteScalarAsync<string>($@"{{addrCategoryClsPg(filter:{{classifName:{{equal:{{value:""обособленное подразделение""}}}}}}){{items{{isnLclassif}}}}}}");
      }

      var int_cit_id_sed = await Hatiko.CurrentProvider.StoredProcedures.SaveCitizenWebAsync(
                "F",
                0,
          FIO,
          POST,
          ADDR_GROUP,
          ADRHOUSE,
          DUE_ADDR_GROUP,
          ADDR_CATEGORY,
          CITIZEN_STATE,
          idd.Email,
          idd.Phone,
          ADDRINDEX,
          led?.UNP);
      Trace__Logger.Instance.Write($"ОК, isn:{int_cit_id_sed}");
      return int_cit_id_sed;
    }


    private static string GetSoatoStrWithPrefixQube(string code)
    {
      return $"[СОАТО:{code}]";
    }

  }
}
