using System;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using IPO_SO_Persistent;
using IPO_SO_Shared;
using VeldeLin;

namespace IPO_SO
{
    /// <summary>
    /// Настройки организации текущего пользователя, хранимые в БД ИПО: строка организации и адрес СО
    /// из системной записи.
    /// </summary>
    static class OrgSettingsInDB
    {
        public static int? LinkForOtoz_Isn => GetMyOrg().LINK_FOR_OTOZ_ISN;
        public static int? LinkForZo_Isn => GetMyOrg().LINK_FOR_ZO_ISN;
        public static bool AddNameBeforeOrgName => GetMyOrg().AddNameBeforeOrgName;
        public static string NewOrgVertexDCode => GetMyOrg().NewOrgVertexDCode;

        /// <summary>
        /// Регистрировать ли анонимного заявителя в СЭД и под каким ФИО.
        /// </summary>
        public static Tuple<bool, string> GetAnonimActions()
        {
            var org = GetMyOrg();
            return Tuple.Create(org.AddAnonimComradeToSed, org.AnonimComradeFio);
        }

        /// <summary>
        /// Загружает настройки подключения к СО и регистрации; идентификатор клиента становится
        /// идентификатором всех запросов к СО.
        /// </summary>
        public static async Task<MyOrgStoredSettings> GetMyOrgStoredSettingsAsync()
        {
            using (var db = DCC.Get())
            {
                var org = await db.DB_Organizations.FirstAsync(x => x.Id == AppVariables.CurrentUserOrgId);
                var sys = await db.Table_AppSystemItems.FirstOrDefaultAsync();
                SoCore.ClientID = org.SoClientId.ToString();
                return new MyOrgStoredSettings(org.Id, org.SoClientId, sys?.SoUrl, org.SoToken,
                    org.NewOrgVertexDCode, org.NewOrgVertexName,
                    org.CurrentOrgName, org.CurrentOrgUnp, org.SO_ADDR_DUE,
                    org.DELIVERY_KIND_ISN, org.LINK_FOR_OTOZ_ISN,
                    org.DoAutoCompleteAfterRegistration, org.CheckNewAppealsPauseSec,
                    org.UnloadAppealWithQuery, org.KeepAnonimFlagToRc,
                    org.OrgName, org.GetAppealAsPdf, org.SelectMainCard);
            }
        }

        static DB_Organization GetMyOrg()
        {
            using (var db = DCC.Get())
                return db.DB_Organizations.First(x => x.Id == AppVariables.CurrentUserOrgId);
        }
    }
}
