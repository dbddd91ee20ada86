/*
 * Builds SO_Address records for correspondence from a citizen author or an organization. It takes
 * a territory code from the record's region, or from a bracketed tag in its note, and looks it up
 * first among administrative territories and then as a country code. The match fills
 * AdministrativeTerritoryCode or CountryCode, House and Office are cleared, and the index and
 * free-text address are copied. GenerateAddressFoSoByCitizen accepts a missing code, while the
 * organization builder and GenerateAddressFoSoByCit throw when nothing resolves.
 */
using EdDelo;
using EdExtensions;
using IPO_SO_Loggers;
using VeldeLin;
using System;
using System.Linq;
using System.Text;

namespace IPO_SO
{
    internal static class AddressHelper
    {
        /// <summary>
        /// генерирует адрес для получения корреспонденции
        /// </summary>
        /// <param name="author"></param>
        /// <returns></returns>
        public static SO_Address GenerateAddressFoSoByCitizen(DpAuthor author)
        {
            // A null author yields a null address rather than an exception.
            if (author == null) return null;
            Sender_Logger.Instance.Write("Генерация адреса для СО '" + author.Note + "'...", nameof(GenerateAddressFoSoByCitizen));

            SO_Address soadr = new SO_Address();
            soadr.House = null;
            soadr.Office = null;
            soadr.PostIndex = author.PIndex;
            soadr.Notice = author.Address;

            DpRegion region = author.Region;

            // A region without OKATO falls back to the '[СОАТО:...]' tag in the note; if neither
            // exists, the else branch below runs.
            var soato = region?.OKATO ?? GetSoatoFromNote(author.Note);
            var region_okato = soato?.Trim();
            if (!string.IsNullOrEmpty(region_okato)) //если мы не нашли регион, то мы привязываемся к стане, hardcode
            {
                ReAdministrativeTerritories_ITEM regItem = ReAdministrativeTerritories_SPR.Instance.FindBy_SOATO(region_okato);
                if (regItem != null)
                {
                    // This stores the trimmed input code itself, whereas ProcessAdmOrAndCountry
                    // stores the directory item's soato value.
                    soadr.AdministrativeTerritoryCode = region_okato?.Trim(); //регион найден
                }
                else  //региона нет, пробуем найти страну 
                {
                    // Only codes of at most three characters are taken as a country code, with no
                    // check against the country directory; for example '45' sets CountryCode to
                    // 45, while an unmatched '1234' leaves both codes unset.
                    if (region_okato.Length <= 3)
                        if (int.TryParse(region_okato, out int okato)) soadr.CountryCode = okato;
                }
            }
            else  //ниче не задано
            {
                // A second try looks for a '[код:...]' tag and keeps it only if the country
                // directory knows that number; otherwise the address is returned with neither code
                // set.
                region_okato = GetSoatoFromNote(author.Note, "код"); 
                if (int.TryParse(region_okato, out int countryOkato))
                {
                    var con = ReCountries_SPR.Instance.FindByCodeUsingCache(countryOkato);
                    if (con != null) soadr.CountryCode = con.code;
                }
            }

            Sender_Logger.Instance.Write("Генерация адреса для СО '" + author.Note + "' OK", nameof(GenerateAddressFoSoByCitizen));
            return soadr;
        }

        /// <summary>
        /// генерирует адрес для получения корреспонденции
        /// </summary>
        /// <param name="org"></param>
        /// <returns></returns>
        public static SO_Address GenerateAddressFoSoByOrg(Organiz_CL org)
        {

            DpRegion region = org.Region;
            var address = org.Address;
            var index = org.PIndex;
            var name = org.Name;

            Sender_Logger.Instance.Write("Генерация адреса для СО '" + address + "'...", nameof(GenerateAddressFoSoByOrg));

            var region_okato = region?.OKATO ?? GetSoatoFromNote(org.Note);

            // Unlike the citizen builder, a missing code is an error here.
            if (string.IsNullOrEmpty(region_okato))
                throw new Exception("У адресата " + name + " не задан регион/код страны");

            SO_Address soadr = new SO_Address();

            ProcessAdmOrAndCountry(region_okato, ref soadr, out var adm);

            soadr.House = null;
            soadr.Office = null;
            soadr.PostIndex = index;
            soadr.Notice = address;

            // Fails when neither a territory nor a country matched, so a returned address always
            // carries at least one of the two codes.
            if (string.IsNullOrEmpty(soadr.AdministrativeTerritoryCode) && !soadr.CountryCode.HasValue)
                throw new Exception("Не удалось определить страну и населённый пункт");

            Sender_Logger.Instance.Write("Генерация адреса для СО '" + address + "' OK", nameof(GenerateAddressFoSoByOrg));
            return soadr;
        }

        /// <summary>
        /// Same steps as GenerateAddressFoSoByOrg, applied to an author and naming the signer in
        /// the error; unlike GenerateAddressFoSoByCitizen it throws instead of returning a partial
        /// address.
        /// </summary>
        public static SO_Address GenerateAddressFoSoByCit(DpAuthor author)
        {

            DpRegion region = author.Region;
            var address = author.Address;
            var index = author.PIndex;
            var name = author.SignerFIO;

            Sender_Logger.Instance.Write("Генерация адреса для СО '" + address + "'...", nameof(GenerateAddressFoSoByCit));

            var region_okato = region?.OKATO ?? GetSoatoFromNote(author.Note);

            if (string.IsNullOrEmpty(region_okato))
                throw new Exception("У адресата " + name + " не задан регион/код страны");

            SO_Address soadr = new SO_Address();

            ProcessAdmOrAndCountry(region_okato, ref soadr, out var adm);

            soadr.House = null;
            soadr.Office = null;
            soadr.PostIndex = index;
            soadr.Notice = address;

            if (string.IsNullOrEmpty(soadr.AdministrativeTerritoryCode) && !soadr.CountryCode.HasValue)
                throw new Exception("Не удалось определить страну и населённый пункт");

            Sender_Logger.Instance.Write("Генерация адреса для СО '" + address + "' OK", nameof(GenerateAddressFoSoByCit));
            return soadr;
        }

        /// <summary>
        /// Tries the code as an administrative territory first and, only on a miss, as a numeric
        /// country code; adm is null when no territory matched, and if both lookups fail soadr is
        /// left unchanged.
        /// </summary>
        private static void ProcessAdmOrAndCountry(string region_okato, ref SO_Address soadr, out ReAdministrativeTerritories_ITEM adm)
        {
            Sender_Logger.Instance.Write("ProcessAdmOrAndCountry...", nameof(ProcessAdmOrAndCountry));

            //регион организации, пробуем найти адм. регион и к нему привязаться
            adm = ReAdministrativeTerritories_SPR.Instance.FindBy_SOATO(region_okato);
            if (adm != null)
            {
                soadr.AdministrativeTerritoryCode = adm.soato?.Trim(); //регион найден
                Sender_Logger.Instance.Write("ProcessAdmOrAndCountry, найдена админ. территория soato:" + adm.soato + " OK", nameof(ProcessAdmOrAndCountry));
            }
            else  //региона нет, пробуем найти страну и к ней привязаться
            {
                if (int.TryParse(region_okato, out int okato))
                {
                    var country = ReCountries_SPR.Instance.FindByCodeUsingCache(okato);
                    if (country != null)
                    {
                        soadr.CountryCode = country.code;
                        Sender_Logger.Instance.Write($"ProcessAdmOrAndCountry, найдена страна okato:{okato} OK", nameof(ProcessAdmOrAndCountry));
                    }
                }
                Sender_Logger.Instance.Write("ProcessAdmOrAndCountry OK", nameof(ProcessAdmOrAndCountry));
            }
        }

        //откусывание СОАТО от примечания(только после одиночной регистрации)

        [Obsolete("use regex")]
        public static string GetSoatoFromNote(this string note, string pref = "СОАТО")
        {
            // Spaces are removed, the '[pref:' tag is found case-insensitively, and digits are
            // collected after the colon up to the next ']' or the end of the text; for example 'x
            // [СОАТО: 12 34]' gives '1234'. A note without the tag gives null, and a tag with no
            // digits gives an empty string.
            if (string.IsNullOrEmpty(note)) return null;
            string tmp = note.Substring(0);
            while (tmp.Contains(" "))
                tmp = tmp.Replace(" ", "");

            string toFind = $"[{pref}:";
            if (!tmp.ContainsIgnoreCase(toFind))
                return null;
            string part = tmp.Substring(tmp.IndexOf(toFind, StringComparison.OrdinalIgnoreCase));
            StringBuilder sb = new StringBuilder();
            bool digits = false;
            foreach (char cr in part)
            {
                if (cr == ']')
                {
                    break;
                }
                if (cr == ':') digits = true;
                if (digits && cr.IsDigit()) sb.Append(cr);
            }

            return sb.ToString();
        }
    }
}
