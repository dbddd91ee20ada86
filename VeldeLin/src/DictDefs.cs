/*
 * Maps each reference dictionary kind to a relative web API path and HTTP verb through a field
 * attribute whose text is split at the first colon. GetWebApi reads that attribute back by
 * reflection from the enum field named by the value, so a new dictionary needs only a new enum
 * member carrying the attribute. Also declares a search-field enum and the members that dictionary
 * and signed-file objects must provide.
 */
using EdDelo;
using IPO_SO_Shared;
using System;
using System.ComponentModel;
using System.Reflection;

namespace VeldeLin
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class WebApiMethod : Attribute
    {
        /// <summary>
        /// Expects "path:VERB", so "nsi/v2/ReCountries/GetAll:POST" gives API
        /// "nsi/v2/ReCountries/GetAll" and Method "POST"; a value without a colon makes p[1] throw
        /// IndexOutOfRangeException, and text after a second colon is dropped.
        /// </summary>
        public WebApiMethod(string value)
        {
            var p = value.Split(new[] {':'});
            API = p[0];
            Method = p[1];
        }

        public string API { get; }
        public string Method { get; }
    }

    public static class VeldeLin_Extensions
    {
        /// <summary>
        /// Finds the enum field whose name equals value.ToString() and reads its WebApiMethod
        /// attribute, so ReSubOrgs yields url "nsi/v2/ReSubOrgs/GetAll" and method "POST". An
        /// unassigned number such as 9 prints as "9", GetField returns null, and both outputs fall
        /// back to "9"; a member without the attribute gets its own name in both.
        /// </summary>
        public static void GetWebApi(
            this DictionaryKind value,
            out string url,
            out string method)
        {
            var fi = value.GetType().GetField(value.ToString());
            var attribute = fi?.GetCustomAttribute<WebApiMethod>(false);

            url = attribute?.API ?? value.ToString();
            method = attribute?.Method ?? value.ToString();
        }
    }

    /// <summary>
    /// Values are fixed explicitly and 9 is unassigned, so members must not be renumbered by
    /// position. Not every endpoint follows the nsi/v2 POST pattern: ReResponsibilityTypes uses a
    /// GET path without that prefix.
    /// </summary>
    public enum DictionaryKind
    {
        [Description(@"Единый классификатор обращений граждан и юр. лиц")]
        [WebApiMethod("nsi/v2/ReThemesOgul/GetAll:POST")]
        ReThemesOgul = 0,

        [Description(@"Улицы")]
        [WebApiMethod("nsi/v2/ReAddresses/GetAll:POST")]
        ReAddresses = 1,

        [Description(@"Классификатор СОАТО")]
        [WebApiMethod("nsi/v2/ReAdministrativeTerritories/GetAll:POST")]
        ReAdministrativeTerritories = 2,

        [Description(@"Коды форм ответа")]
        [WebApiMethod("nsi/v2/ReAnswerForms/GetAll:POST")]
        ReAnswerForms = 3,

        [Description(@"Типы обращений")]
        [WebApiMethod("nsi/v2/ReAppealTypes/GetAll:POST")]
        ReAppealTypes = 4,

        [Description(@"Виды обращений")]
        [WebApiMethod("nsi/v2/ReAppealViewTypes/GetAll:POST")]
        ReAppealViewTypes = 5,

        [Description(@"Районы")]
        [WebApiMethod("nsi/v2/ReDistricts/GetAll:POST")]
        ReDistricts = 6,

        [Description(@"Виды документов")]
        [WebApiMethod("nsi/v2/ReDocTypes/GetAll:POST")]
        ReDocTypes = 7,

        [Description(@"Формы подачи обращений")]
        [WebApiMethod("nsi/v2/ReFormTypes/GetAll:POST")]
        ReFormTypes = 8,

        [Description(@"Почтовые индексы")]
        [WebApiMethod("nsi/v2/ReIndecies/GetAll:POST")]
        ReIndecies = 10,

        [Description(@"Типы населенных пунктов")]
        [WebApiMethod("nsi/v2/ReLocalityTypes/GetAll:POST")]
        ReLocalityTypes = 11,

        [Description(@"Причины повторного обращения")]
        [WebApiMethod("nsi/v2/ReReasonTypes/GetAll:POST")]
        ReReasonTypes = 12,

        [Description(@"Области")]
        [WebApiMethod("nsi/v2/ReRegions/GetAll:POST")]
        ReRegions = 13,

        [Description(@"Статусы обращений")]
        [WebApiMethod("nsi/v2/ReRequestStatuses/GetAll:POST")]
        ReRequestStatuses = 14,

        [Description(@"Виды ответственности")]
        [WebApiMethod("ReResponsibilityTypes/GetAll:GET")]
        ReResponsibilityTypes = 15,

        [Description(@"Соц. положения авторов обращений")]
        [WebApiMethod("nsi/v2/ReSocialGroupTypes/GetAll:POST")]
        ReSocialGroupTypes = 16,

        [Description(@"Страны")]
        [WebApiMethod("nsi/v2/ReCountries/GetAll:POST")]
        ReCountries = 17,

        [Description(@"Обособленные подразделения")]
        [WebApiMethod("nsi/v2/ReSubOrgs/GetAll:POST")]
        ReSubOrgs = 18,

        [Description(@"Классификатор СОАТО районы")]
        [WebApiMethod("nsi/v2/ReAdministrativeTerritories/GetPotentialOrgAppealTerritories:POST")]
        ReAdministrativeTerritories_GPOAT = 19,

        [Description(@"Статусы контроля обращений")]
        [WebApiMethod("nsi/v2/ControlCompleteStatuses/getAllControlCompleteStatuses:POST")]
        ControlCompleteStatuses_GACCS = 20,

        [Description(@"Типы улиц")]
        [WebApiMethod("nsi/v2/ReAddressTypes/GetReAddressTypes:POST")]
        ReAddressTypes = 21
    }

    public enum FindByFieldKind
    {
        code,
        soato
    }

    public interface ISoDictionary
    {
        DictionaryKind Kind { get; }
        void UpdateInfo();
        long Size { get; set; }
        DateTime? Updated { get; set; }
        string GetPath();
        bool FileExists { get; set; }
        DictionaryStatusKind Status { get; set; }
    }

    public interface ISoFile
    {
        void FillBy(string fName, string fExt, string pathToFile, bool applyEds, RkFileSign[] sigs);
        string Signer { get; set; }
    }
}
