/*
 * Stamps a selected citizen with the incoming document's administrative-territory code when none
 * of the citizen's addresses has a region. UpdateCitizenSoatoAsync first records the selected key
 * and runs parent-document processing. It then reads the citizen's stored fields, either by SQL or
 * by a field-selection query, depending on Hatiko.ApiKind. Next it resolves the region and status
 * codes and fills an empty city from the territory directory. Finally it prepends a "[СОАТО:code]"
 * marker to the note and writes every field back through SaveCitizenWebAsync in "U" mode.
 */
using EdDelo;
using EdExtensions;
using System;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using VeldeLin;

namespace IPO_SO
{
     ///<summary>
     /// Диалог выбора комрада 
     ///</summary>    
    public partial class SelectComradeDialog
    {
        /// <summary>
        /// Returns false only when ProcessParentDocsAsync returns true. Every other path returns
        /// true, including a missing citizen and a note that already carries the marker.
        /// </summary>
        private async Task<bool> UpdateCitizenSoatoAsync()
        {
            // SelectedIsn is set before any exit, so callers see the chosen key even when no
            // update happens.
            SelectedIsn = _vm.SelectedSedCitizen.Isn;
            if (await ProcessParentDocsAsync(SelectedIsn)) return false;

            // если регион указан или код СОАТО не задан, то проверка не нужна
            if (_vm.SelectedSedCitizen.Addresses.Any(x => x.Region != null) || string.IsNullOrEmpty(_idd?.Address?.AdministrativeTerritoryCode))
                return true;

            // Both branches do the same work. The Direct branch uses SQL, and the other sends
            // brace-delimited field-selection text and reads the dynamic dt.data.result.
            if (Hatiko.ApiKind == DeloApiKind.Direct)
            {
                DataTable dt = await Hatiko.CurrentProvider.ExecuteDynamicAsync($"select * from citizen where isn_citizen = {SelectedIsn}");

                // Zero rows or more than one row skip the update, and the method still returns
                // true.
                if (dt.Rows.Count == 1)
                {
                    var row = dt.Rows[0];
                    var note = Convert.ToString(row["NOTE"]);

                    // The case-insensitive marker check stops a repeated selection from prepending
                    // the tag a second time.
                    if (note.ContainsIgnoreCase("[СОАТО:")) return true;

                    var fam = Convert.ToString(row["CITIZEN_SURNAME"]);
                    var zip = Convert.ToString(row["ZIPCODE"]);
                    var city = Convert.ToString(row["CITIZEN_CITY"]);                        
                    // When the city is empty, it is built from the directory entry for the code. A
                    // nameShort "X" and name "Y" give "X Y", and a missing locality type gives "
                    // Y". An unknown code leaves the city empty.
                    if (string.IsNullOrEmpty(city))
                    {
                        var soato = ReAdministrativeTerritories_SPR.Instance.FindBy_SOATO(_idd.Address.AdministrativeTerritoryCode);
                        if (soato != null) city = soato.GetReLocalityType()?.nameShort + " " + soato.name;
                    }
                    var isnRegion = Convert.ToString(row["ISN_REGION"]);
                    string due = null;
                    // The region's due value is queried only when the row has a region key;
                    // otherwise null is passed to the save.
                    if (!string.IsNullOrEmpty(isnRegion))
                        due = await Hatiko.CurrentProvider.ExecuteScalarAsync<string>($"select due from region_cl where isn_node = {isnRegion}");
                    var isnAddrCategory = Convert.ToString(row["ISN_ADDR_CATEGORY"]);
                    // This lookup is keyed by the citizen's key. If no status is found, dueCitStat
                    // stays null.
                    var isnCitStat = await Hatiko.CurrentProvider.ExecuteScalarAsync<string>($"select isn_status from citizen_status where isn_citizen = {SelectedIsn}");
                    string dueCitStat = null;
                    if (!string.IsNullOrEmpty(isnCitStat)) dueCitStat = await Hatiko.CurrentProvider.ExecuteScalarAsync<string>($"select due from citstatus_cl where isn_node = {isnCitStat}");
                    var mail = Convert.ToString(row["E_MAIL"]);
                    var phone = Convert.ToString(row["PHONE"]);
                    var citAddr = Convert.ToString(row["CITIZEN_ADDR"]);
                    var inn = Convert.ToString(row["INN"]);
                    var snils = Convert.ToString(row["SNILS"]);
                    // "1" maps to 1 and "0" maps to 0. Any other text, including empty, leaves sex
                    // null.
                    int? sex = null;
                    var sex_st = Convert.ToString(row["SEX"]);
                    if (sex_st == "1") sex = 1;
                    if (sex_st == "0") sex = 0;
                    var series = Convert.ToString(row["SERIES"]);
                    var numb = Convert.ToString(row["N_PASPORT"]);
                    var given = Convert.ToString(row["GIVEN"]);
                    // With an empty note the result is "[СОАТО:code] ", and the Trim in the save
                    // call removes the trailing space.
                    note = $"[СОАТО:{_idd.Address.AdministrativeTerritoryCode}] " + note;
                    // Every field just read is passed back. Only city and note can differ from
                    // what was stored.
                    await Hatiko.CurrentProvider.StoredProcedures.SaveCitizenWebAsync("U", SelectedIsn, fam, zip, city, citAddr, due, isnAddrCategory, dueCitStat, mail, phone, note.Trim(), inn, snils, sex, series,
                      numb, given);
                }
            }
            else
            {
                // The request lists the same fields as the SQL branch, named in camel case.
                var dt = await Hatiko.CurrentProvider.ExecuteDynamicAsync($"{{result:getCitizen(isnCitizen:{SelectedIsn}){{note,citizenSurname,zipcode,citizenCity,isnRegion,isnAddrCategory,eMail,phone,citizenAddr,inn,snils,sex,series,nPasport,given}}}}");
                // A null result skips the update, as a missing row does in the Direct branch.
                if (dt.data.result != null)
                {
                    var row = dt.data.result;
                    string note = Convert.ToString(row.note);
                    if (note.ContainsIgnoreCase("[СОАТО:")) return true;

                    string fam = Convert.ToString(row.citizenSurname);
                    string zip = Convert.ToString(row.zipcode);
                    string city = Convert.ToString(row.citizenCity);
                    if (string.IsNullOrEmpty(city))
                    {
                        var soato = ReAdministrativeTerritories_SPR.Instance.FindBy_SOATO(_idd.Address.AdministrativeTerritoryCode);
                        if (soato != null) city = soato.GetReLocalityType()?.nameShort + " " + soato.name;
                    }

                    string isnRegion = Convert.ToString(row.isnRegion);
                    string due = null;
                    if (!string.IsNullOrEmpty(isnRegion))
                        due = await Hatiko.CurrentProvider.ExecuteScalarAsync<string>($"{{regionClsPg(filter:{{isnNode:{{equal:{{value:{isnRegion}}}}}}}){{items{{due}}}}}}");
                    string isnAddrCategory = Convert.ToString(row.isnAddrCategory);
                    // The citizen key is passed as the isnCitStat argument of getCitizenStatus.
                    var isnCitStat = await Hatiko.CurrentProvider.ExecuteScalarAsync<string>($"{{getCitizenStatus(isnCitStat:{SelectedIsn}){{isnStatus}}}}");
                    string dueCitStat = null;
                    // The status due value is fetched only when a status key came back.
                    if (!string.IsNullOrEmpty(isnCitStat)) dueCitStat = await Hatiko.CurrentProvider.ExecuteScalarAsync<string>($"{{citstatusClsPg(filter:{{isnNode:{{equal:{{value:{isnCitStat}}}}}}}){{items{{due}}}}}}");
                    string mail = Convert.ToString(row.eMail);
                    string phone = Convert.ToString(row.phone);
                    string citAddr = Convert.ToString(row.citizenAddr);
                    string inn = Convert.ToString(row.inn);
                    string snils = Convert.ToString(row.snils);
                    int? sex = null;
                    string sex_st = Convert.ToString(row.sex);
                    if (sex_st == "1") sex = 1;
                    if (sex_st == "0") sex = 0;
                    string series = Convert.ToString(row.series);
                    string numb = Convert.ToString(row.nPasport);
                    string given = Convert.ToString(row.given);
                    note = $"[СОАТО:{_idd.Address.AdministrativeTerritoryCode}] " + note;
                    await Hatiko.CurrentProvider.StoredProcedures.SaveCitizenWebAsync("U", SelectedIsn, fam, zip, city, citAddr, due, isnAddrCategory, dueCitStat, mail, phone, note.Trim(), inn, snils, sex, series,
                      numb, given);
                }
            }
            // This is reached after a save, and also when the lookup found nothing to update.
            return true;
        }
    }
}
