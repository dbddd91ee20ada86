/*
 * Registers an incoming appeal in the document system in a fixed order: a document group is picked
 * and a registration card resolved, a card is created by the organization or citizen registrator,
 * the local appeal row gets the card's ISN, number and date, and, when asked and the status is
 * SoStatusCode._09_Подано, the appeal is also registered with the external service. Data reads go
 * through RowsAsync, which sends SQL or GraphQL depending on the active API kind and turns either
 * answer into JSON rows. A null result at any step means cancellation or no card, and the later
 * steps are skipped.
 */
using System;
using System.Data;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows;
using EdDelo;
using EdExtensions;
using IPO_SO_Loggers;
using IPO_SO_Shared;
using Newtonsoft.Json.Linq;
using VeldeLin;

namespace IPO_SO
{
    /// <summary>
    /// Регистрация входящего обращения (запроса, ответа на запрос) в СЭД: группа документов и картотека
    /// регистрации, РК от организации (AppealRegistrator_Org) или от гражданина (AppealRegistrator_Gra),
    /// реквизиты РК в БД ИПО_СО и, по флагу, регистрация поданного обращения в СО.
    /// </summary>
    internal sealed class AppealRegistrator
    {
        /// <summary>
        /// One shared instance; its two registrators are created once and reused for every
        /// registration.
        /// </summary>
        public static AppealRegistrator Instance { get; } = new AppealRegistrator();

        readonly AppealRegistrator_Org _org = new AppealRegistrator_Org();
        readonly AppealRegistrator_Gra _gra = new AppealRegistrator_Gra();

        /// <param name="regInSo">зарегистрировать поданное обращение и в СО (запрос Orgzayav)</param>
        public async Task<AddedRc> RegisterInSedAsync(SO_Appeal ap, InAppealVM incomeAppeal, bool regInSo, bool addSoAddr)
        {
            // The group and card are resolved before anything is created, so a cancelled picker
            // leaves the document system and the repository untouched.
            var figa = await FillGroupAndCardAsync();
            if (figa == null) return null;
            var cat = ap.SenderCategory;
            // The flags are passed as 0 or 1, e.g. a collective appeal gives isCol = 1, isAnon =
            // 0. Only the Организация category goes to the organization registrator; every other
            // category, collective and anonymous included, goes to the citizen one.
            int isCol = cat == AppealSenderCategoryKind.Коллективное ? 1 : 0, isAnon = cat == AppealSenderCategoryKind.Анонимное ? 1 : 0;
            var rc = cat == AppealSenderCategoryKind.Организация
                ? await _org.RegisterAsync(ap, incomeAppeal, isCol, isAnon, true, addSoAddr, figa)
                : await _gra.RegisterAsync(ap, incomeAppeal, isCol, isAnon, true, addSoAddr, figa);
            // The local appeal row is updated only once a card exists.
            if (rc == null) return null;
            await InAppealsRepo.UpdateInAppealAfterRegAsync(incomeAppeal.Id, rc.Isn, rc.NUM, rc.DAT);
            if (regInSo && ap.AppealDetails.AppealStatusCode == (int)SoStatusCode._09_Подано) await RegisterInSoAsync(ap.AppealDetails, rc);
            return rc;
        }

        /// <summary>
        /// Запрос (isZapros) или ответ на запрос (isResp) другой организации; addLink - связать РК ответа с РК запроса.
        /// РК запроса получает адресата СО, через которого уйдёт ответ.
        /// </summary>
        public async Task<AddedRc> RegisterInSedAsync(bool isResp, InZoModel inzo, InAppealVM incomeAppeal, bool addLink, bool isZapros)
        {
            var figa = await FillGroupAndCardAsync();
            if (figa == null) return null;
            // Both flags are fixed at 0 here, and the same local row update follows only a
            // non-null card.
            var rc = await _org.RegisterAsIncomeAsync(isResp, inzo, figa, 0, 0, isZapros, addLink, isZapros);
            if (rc != null) await InAppealsRepo.UpdateInAppealAfterRegAsync(incomeAppeal.Id, rc.Isn, rc.NUM, rc.DAT);
            return rc;
        }

        /// <summary>
        /// Регистрация в СО с номером РК; неудача не отменяет регистрацию в СЭД, о ней сообщается.
        /// </summary>
        static async Task RegisterInSoAsync(SO_AppealData ad, AddedRc rc)
        {
            try
            {
                var ss = await OrgSettingsInDB.GetMyOrgStoredSettingsAsync();
                // Reason types arrive as strings and are parsed here; a non-numeric entry throws
                // inside the try and ends in the warning below.
                var rr = await SoCore.RegistrationAsync(Sender_Logger.Instance, ss, ad.IdentificationNumber, rc.NUM, ad.ReAppealIndex,
                    ad.ReReasonTypes.Select(int.Parse).ToList(), ad.PreviousAppealRegNum);
                // A non-OK status becomes an exception so it takes the same reporting path as a
                // network failure; statuses are set only after success.
                if (rr.StatusCode != HttpStatusCode.OK) throw new Exception(rr.SoText);
                AppealsStatusesRepo.SetStatuses(ad.IdentificationNumber, SoStatusCode._07_Зарегистрировано, SoStatusInIpo.Зарегистрировано);
            }
            catch (Exception ex)
            {
                // The card in the document system is kept; the failure is traced and shown to the
                // user, not rethrown.
                var m = $"Обращение {ad.IdentificationNumber} зарегистрировано в СЭД, но не зарегистрировано в СО: {ex.GetRootMessage()}";
                Trace__Logger.Instance.Write(m, nameof(RegisterInSoAsync));
                m.ShowWarning("Регистрация в СО");
            }
        }

        /// <summary>
        /// Группа документов (РК входящих или писем граждан) и картотека регистрации текущего пользователя
        /// СЭД: основная, либо выбранная, если так задано в параметрах организации. Отказ - null.
        /// </summary>
        static async Task<FillGroupAndCardResult> FillGroupAndCardAsync()
        {
            // Only non-deleted leaf groups are read, at most 5000 in the GraphQL form. Both
            // queries alias columns to the same names so one mapping serves either mode; a null
            // template becomes "" and a null eDocument counts as false. Groups of value 3,
            // whatever synonym names them, are dropped and the rest sorted by name.
            var groups = (await RowsAsync("select ISN_NODE isnNode, DUE due, CLASSIF_NAME classifName, SHABLON shablon, E_DOCUMENT eDocument, RC_TYPE rcType from DOCGROUP_CL where IS_NODE = 0 and DELETED = 0",
                "{r:docgroupClsPg(first:5000,filter:{and:[{isNode:{equal:{value:0}}},{deleted:{equal:{value:0}}}]}){items{isnNode,due,classifName,shablon,eDocument,rcType}}}"))
                .Select(r => new EdDocGroupModel { Isn = (int)r["isnNode"], DCode = (string)r["due"], Name = (string)r["classifName"], Pattern = (string)r["shablon"] ?? "", EDocument = (bool?)r["eDocument"] == true, RcKind = (RcType)(int)r["rcType"] })
                .Where(g => g.RcKind != RcType.Исходящие).OrderBy(g => g.Name).ToArray();
            var dg = Pick("Группа документов", groups, g => g.Name);
            if (dg == null) return null;

            // The SQL form matches the user by SUSER_SNAME(), the login of the database
            // connection; the GraphQL form asks for the current user's cards, at most 100.
            var cards = await RowsAsync("select d.DUE due, d.CLASSIF_NAME classifName, k.HOME_CARD homeCard from USER_CL u join USER_CARD k on k.ISN_LCLASSIF = u.ISN_LCLASSIF join DEPARTMENT d on d.DUE = k.DUE where u.ORACLE_ID = SUSER_SNAME()",
                "{r:getCurrentUserCl{userCardsPg(first:100){items{due,homeCard,department{classifName}}}}}");
            var ss = await OrgSettingsInDB.GetMyOrgStoredSettingsAsync();
            // The picker appears only when settings ask for it and there are two or more cards.
            // Otherwise the home card wins, else the first: with two cards where only the second
            // has homeCard true, the second is taken. The name comes from classifName in SQL rows
            // or department.classifName in GraphQL rows.
            var card = ss.SelectMainCard && cards.Length > 1 ? Pick("Картотека регистрации", cards, c => (string)(c["classifName"] ?? c["department"]?["classifName"]))
                : cards.FirstOrDefault(c => (bool?)c["homeCard"] == true) ?? cards.FirstOrDefault();
            if (card == null)
            {
                // A message is shown only when the user has no cards; a cancelled picker returns
                // null silently.
                if (cards.Length == 0) "Не найдена картотека регистрации пользователя СЭД.".ShowStop("Регистрация невозможна");
                return null;
            }
            return new FillGroupAndCardResult(dg, (string)card["due"], null);
        }

        static async Task<JToken[]> RowsAsync(string sql, string gql)
        {
            // A DataTable from Direct mode becomes an array of row objects. Any other result is
            // taken as a GraphQL root: errors throw EosException, then every element of any items
            // array under data is returned.
            var res = await Hatiko.CurrentProvider.ExecuteDynamicAsync(Hatiko.ApiKind == DeloApiKind.Direct ? sql : gql);
            if (res is DataTable dt) return JArray.FromObject(dt).ToArray();
            ErrorsProcessor.ProcessRequestErrors(res);
            return ((JToken)res).SelectTokens("data..items[*]").ToArray();
        }

        /// <summary>Выбор одного элемента в списке; отказ - null</summary>
        static T Pick<T>(string title, T[] items, Func<T, string> text) where T : class
        {
            // SelectedIndex indexes the same array the texts were built from, so both keep one
            // order; the main window owns the dialog when one exists.
            var w = new PickerDialog(title, items.Select(text).ToArray());
            w.Owner = Application.Current?.MainWindow;
            return w.ShowDialog() == true ? items[w.SelectedIndex] : null;
        }
    }
}
