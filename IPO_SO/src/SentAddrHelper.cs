/*
 * Adds a blank send-addressee record to a registration card, taking the organization code and
 * delivery kind from the organization's stored settings. With the direct API it calls a stored
 * procedure; otherwise it builds a createRefSend GraphQL mutation, runs it and checks the response
 * for errors.
 */
using System;
using System.Threading.Tasks;

namespace IPO_SO
{
    /// <summary>
    /// Помощник с пустыми адресатами отправки.
    /// </summary>
    static class SentAddrHelper
    {
        /// <summary>
        /// Проставляет пустых адресатов авторегистрации входящего в документ.
        /// </summary>
        public static async Task AddBlankSoAddrToRcAsync(int rcIsn, string aCardDue)
        {
            var ss = await OrgSettingsInDB.GetMyOrgStoredSettingsAsync();
            if (Hatiko.ApiKind == EdDelo.DeloApiKind.Direct)
                await Hatiko.CurrentProvider.StoredProcedures.AddSentAsync(
                    refDocIsn: rcIsn,
                    regNumPlusClassif: aCardDue,
                    isnOrgstructKind: Hatiko.CurrentProvider.IsnOfMainCabinetOfMainCardOfCurrentUser,
                    classifKind: 0,
                    dueOrganiz: ss.SoAddrDue,
                    isnDelivery: ss.DeliveryKindIsn.ToString()
                );
            else
            {
                // The string field is escaped and quoted; the numeric fields go in unquoted.
                var query = "mutation{createRefSend(input:{clientMutationId:\"foo4\",data:{"
                    + "isnRefDoc:" + rcIsn.ToString()
                    + ",dueOrganiz:\"" + EscapeGraphQlString(ss.SoAddrDue) + "\""
                    + ",isnDelivery:" + ss.DeliveryKindIsn
                    + "}}){success,clientMutationId,message,messageCode,systemMessage}}";

                var resp = await Hatiko.CurrentProvider.ExecuteDynamicAsync(query);

                // Request-level errors are checked first, then the errors reported by the
                // createRefSend result itself.
                EdDelo.ErrorsProcessor.ProcessRequestErrors(resp);
                EdDelo.ErrorsProcessor.ProcessObjErrors(resp.data.createRefSend);
            }
        }

        private static string EscapeGraphQlString(string value)
        {
            // Backslashes are doubled before quotes are escaped, so the backslash added for a
            // quote is not doubled again: a"b becomes a\"b. A null value gives null.
            return value?.Replace("\\", "\\\\").Replace("\"", "\\\"");
        }
    }
}
