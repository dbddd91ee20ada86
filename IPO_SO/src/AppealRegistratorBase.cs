/*
 * Registers an incoming appeal, or a request/response message, as a registration card in the
 * document system, and returns the created card read back from the store. Each step branches on
 * Hatiko.ApiKind: the Direct kind uses SQL text and stored procedures, and the other kind uses
 * GraphQL queries. The order is fixed: check the group's additional requisites, resolve
 * nomenclature and settings, check the delivery kind, reserve a number, create the card and read
 * it back. Attachments, links and requisite values are added only after that. If creation fails,
 * any reserved order number is handed back. Statiko.RAK is shared state that one appeal
 * registration reads and then clears.
 */
using EdCryptoW;
using EdDelo;
using EdExtensions;
using IPO_SO_Loggers;
using IPO_SO_Persistent;
using IPO_SO_Shared;
using VeldeLin;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace IPO_SO
{
    /// <summary>
    /// Shared registration logic for derived registrators. It has no fields, so every call gets its
    /// state from its arguments, the static providers and the stored organization settings.
    /// </summary>
    abstract class AppealRegistratorBase
    {
        #region Добавление РК 

        /// <summary>
        /// Creates a card for an appeal. It returns null if the user declines to re-register, the
        /// group lacks a requisite, nomenclature selection is cancelled, or creation throws;
        /// otherwise it returns the card read back by GetAddedRcAsync. Steps after creation (cover
        /// letters, links, requisites) report their own failures, and the card is still returned.
        /// Files and signatures are the one exception: that step has no try here, so its exceptions
        /// leave this method.
        /// </summary>
        protected async Task<AddedRc> AddAppealRcAsync(SO_Appeal ap, InAppealVM incomeAppeal, SoOperationKind sok, string aDueOrganiz, string aCorrespSign, int? aIsnCitizen, int aIsCollective, int aIsAnonim, bool manual,
            FillGroupAndCardResult figa)
        {
            Trace__Logger.Instance.Write("Создание РК...", nameof(AddAppealRcAsync));
            AddedRc addedRc = null;

            // These stay false and an empty array unless earlier cards are found. The link loop
            // and AddLinksAsync then do nothing.
            bool addOtozLink = false;
            var otozIsns = new int[0];

            // This becomes RubricatorCreatedRO only together with addOtozLink. In practice the
            // non-link branch at the end always writes InProgress.
            SoStatusInIpo rkStatusSed = SoStatusInIpo.InProgress;

            // The search for an already registered card runs only when the shared flag requests an
            // automatic recount. In every other case the card is created without asking.
            if (Statiko.RAK == AppealActionKind.RecountAutomatic)
            {
                Trace__Logger.Instance.Write("Проверка существования РК для обр " + ap.AppealDetails.IdentificationNumber + "...", nameof(AddAppealRcAsync));
                if (Hatiko.ApiKind == DeloApiKind.Direct)
                {
                    // Single quotes in the identification number are doubled for the SQL literal.
                    // The like '%…%' pattern matches any note that contains the number as a
                    // substring.
                    string msql = "select isn_doc, free_num, doc_date from doc_rc where note like '%" + ap.AppealDetails.IdentificationNumber?.Replace("'", "''") + "%'";
                    DataTable dt = await Hatiko.CurrentProvider.ExecuteDynamicAsync(msql);
                    if (dt.Rows.Count > 0)
                    {
                        string[] arr = new string[dt.Rows.Count];
                        otozIsns = new int[dt.Rows.Count];
                        for (int i = 0; i < dt.Rows.Count; i++)
                        {
                            // The isn of every matching card is kept, so the new card can later be
                            // linked to each of them and each one can be re-marked.
                            otozIsns[i] = Convert.ToInt32(dt.Rows[i]["isn_doc"]);
                            arr[i] = $"{dt.Rows[i]["free_num"]} от {Convert.ToDateTime(dt.Rows[i]["doc_date"]).ToShortDateString()}";
                        }
                    }
                }
                else
                {
                    // This is the GraphQL form of the same search. The contains filter gets the
                    // number escaped by EscapeGraphQlString, and at most the first 1000 matching
                    // cards are returned.
                    string msql = @"{result:docRcsPg(first:1000,filter:{note:{contains:{value:""" + EscapeGraphQlString(ap.AppealDetails.IdentificationNumber) + @"""}}}){items{isnDoc,freeNum,docDate}}}";
                    dynamic dt = await Hatiko.CurrentProvider.ExecuteDynamicAsync(msql);
                    // The result is dynamic, so a missing data.result path fails at run time
                    // rather than at compile time.
                    int itemsCnt = dt.data.result.items.Count;
                    if (itemsCnt > 0)
                    {
                        string[] arr = new string[itemsCnt];
                        otozIsns = new int[itemsCnt];
                        for (int i = 0; i < itemsCnt; i++)
                        {
                            var item = dt.data.result.items[i];
                            otozIsns[i] = Convert.ToInt32(item.isnDoc);
                            arr[i] = $"{item.freeNum} от {Convert.ToDateTime(item.docDate).ToShortDateString()}";
                        }
                    }

                }

                // Matches were found. If the user declines, the method returns null before any
                // number is reserved or any card is created, so there is nothing to undo.
                if (otozIsns.Length != 0)
                {
                    if (!EdMessa.IsAgree("Обращение " + ap.AppealDetails.IdentificationNumber + " уже зарегистрировано в СЭД. Продолжить регистрацию?", "Запрос", MessageBoxIcon.Question))
                    {
                        return null;
                    }
                    addOtozLink = true;
                    rkStatusSed = SoStatusInIpo.RubricatorCreatedRO;
                }
            }
            // The flag is cleared whatever the branch above did, so a recount request applies to
            // exactly one registration.
            Statiko.RAK = null;

            // CheckAddPropsAsync shows its own message, so a false result just ends the call. It
            // runs before reservation so a misconfigured group consumes no number.
            if (!await CheckAddPropsAsync(figa.DocGroup)) return null;

            Trace__Logger.Instance.Write("line 131", nameof(AddAppealRcAsync));
            ReservedNum rn = null;
            int rcIsn = 0;

            try
            {
                Trace__Logger.Instance.Write("line 138", nameof(AddAppealRcAsync));
                // The note always starts with the identification number. Further parts are
                // appended with "; " separators.
                string note = NoteHelper.SetIdnNote(ap.AppealDetails.IdentificationNumber);
                // A withdrawn appeal gets its withdrawal date appended to the note.
                if (incomeAppeal.StatusSo == SoStatusCode.Withdrawn) note += "; Дата отзыва: " + ap.AppealDetails.AppealWithdrawalDate;

                Trace__Logger.Instance.Write("line 144 +", nameof(AddAppealRcAsync));
                // A single non-null first entry in ControlReOrgs is enough to add the on-control
                // mark. A null or empty list adds nothing.
                if (ap.ControlReOrgs?.FirstOrDefault() != null) note += "; На контроле в СО";

                Trace__Logger.Instance.Write("line 149", nameof(AddAppealRcAsync));
                int? aIsnNomenc = null;
                // A group pattern containing {3} needs a nomenclature, which the user picks.
                // Cancelling returns null, and no number has been reserved yet at this point.
                if (figa.DocGroup.Pattern.Contains("{3}"))
                {
                    NomenclModel nom = await Hatiko.CurrentProvider.SelectNomenclAsync();
                    if (nom != null) aIsnNomenc = nom.ISN_LCLASSIF;
                    else return null;
                }

                Trace__Logger.Instance.Write("line 161", nameof(AddAppealRcAsync));
                MyOrgStoredSettings ss = await OrgSettingsInDB.GetMyOrgStoredSettingsAsync();
                // When the settings do not keep the anonymous flag, the flag is forced to 0. Both
                // API paths below then see a non-anonymous card.
                if (!ss.KeepAnonimFlagToRc) aIsAnonim = 0;

                if (Hatiko.ApiKind == DeloApiKind.Direct)
                {

                    // The delivery kind from the settings must exist before a number is reserved.
                    // If the throw happens here, rn is still null and the catch returns no number.
                    int dc = await Hatiko.CurrentProvider.ExecuteScalarAsync<int>($"select count(isn_lclassif) from delivery_cl where isn_lclassif={ss.DeliveryKindIsn}");
                    if (dc == 0) throw new Exception($"Вид доставки с isn {ss.DeliveryKindIsn} не найден в БД СЭД, проверьте настройки");

                    // A number is reserved only after all the checks, because any later exception
                    // makes the catch hand the order number back.
                    rn = await ReserveNumbersAsync(figa.DocGroup, figa.CardDue);

                    Trace__Logger.Instance.Write("line 166", nameof(AddAppealRcAsync));
                    // Direct creation takes the card due, the group code and both reserved
                    // numbers. It also takes the appeal content, the built note, the correspondent
                    // and the citizen flags as 0/1 integers, and leaves every other field null.
                    rcIsn = await Hatiko.CurrentProvider.StoredProcedures.CreateDocRcInEapiAsync(figa.CardDue, figa.DocGroup.DCode, rn.aOrderNum, rn.aFreeNum, DateTime.Now, 1, "1",
                        refIsnSed: null,
                        aDueDate: null,
                        aAnsDate: null,
                        aNum: null,
                        aContent: ap.AppealDetails.AppealContent,
                        aNote: note,
                        aWhos: figa.Whos,
                        aIsnDelivKind: ss.DeliveryKindIsn,
                        aIsnCoresp: aDueOrganiz,
                        aPages: null,
                        aTaken: null,
                        aTakenDate: DateTime.Now,
                        aCorrespSign: aCorrespSign,
                        aIsnCitizen: aIsnCitizen,
                        aIsCollective: aIsCollective,
                        aIsAnonim: aIsAnonim,
                        aPIndex: null,
                        aAdress: null,
                        aNomenclature: aIsnNomenc,
                        aQnExecControl: null,
                        aQnTasskindApprove: null,
                        aQnTasskindExec: null,
                        aQnTasskindControl: null,
                        aQnTasskindCommon: null,
                        aIsnPriority: null,
                        aEsignSign: null,
                        aSig: null,
                        aDocyearNum: null,
                        aRegnumByCorresp: null,
                        aRegdateByCorresp: null,
                        aIsnLang: null,
                        aIsDispatch: null,
                        aIsResponse: null);
                    Trace__Logger.Instance.Write("line 172", nameof(AddAppealRcAsync));
                }
                else
                {

                    // This is the GraphQL delivery-kind check. A null getDeliveryCl means the
                    // classifier entry is absent, and this raises the same exception as the Direct
                    // check.
                    if ((await Hatiko.CurrentProvider.ExecuteDynamicAsync($"{{getDeliveryCl(isnLclassif:{ss.DeliveryKindIsn}){{isnLclassif}}}}")).data.getDeliveryCl == null)
                        throw new Exception($"Вид доставки с isn {ss.DeliveryKindIsn} не найден в БД СЭД, проверьте настройки");

                    rn = await ReserveNumbersAsync(figa.DocGroup, figa.CardDue);

                    Trace__Logger.Instance.Write("line 166", nameof(AddAppealRcAsync));
                    // The GraphQL creation call needs the department isn rather than the due
                    // string, so the card due is looked up first.
                    var card = await Hatiko.CurrentProvider.GetDepartmentByDueAsync(figa.CardDue);

                    // The flags are passed here as booleans derived from the 0/1 integers. A null
                    // citizen isn becomes 0 through GetValueOrDefault, and DeliveryKindIsn.Value
                    // throws if the setting is null.
                    rcIsn = await Hatiko.CurrentProvider.StoredProcedures.CreateDocRcInGrafAsync(figa.DocGroup, card.Isn, DateTime.Now, 1, "1",
                        refIsnSed: null,
                        aContent: ap.AppealDetails.AppealContent,
                        aNote: note,
                        aWhos: figa.WhosArr,
                        aIsnCitizen: aIsnCitizen.GetValueOrDefault(),
                        aIsnCoresp: aDueOrganiz,
                        aPries: null,
                        aTakenDate: null,
                        aCorrespSign: aCorrespSign,
                        aIsnDelivKind: ss.DeliveryKindIsn.Value,
                        aIsnNomenclature: aIsnNomenc,
                        isEdoc: figa.DocGroup.EDocument,
                        IsAnonim: aIsAnonim == 1,
                        IsCollective: aIsCollective == 1);
                    Trace__Logger.Instance.Write("line 172", nameof(AddAppealRcAsync));
                }



                Trace__Logger.Instance.Write("line 182", nameof(AddAppealRcAsync));
                // The new card is read back by its isn to get its registration number, date and
                // card due. Later steps use these when writing requisite values.
                addedRc = await GetAddedRcAsync(rcIsn);

                Trace__Logger.Instance.Write("line 184", nameof(AddAppealRcAsync));
                if (addedRc != null) Trace__Logger.Instance.Write("РК создана, isn:" + addedRc.Isn, nameof(AddAppealRcAsync));
            }
            catch (Exception ex)
            {
                // Any failure after reservation returns the order number to the group's counter,
                // so the number can be used again. Failures before reservation skip this because
                // rn is still null.
                if (rn != null && rn.aOrderNum != null)
                {
                    Trace__Logger.Instance.Write("line 192", nameof(AddAppealRcAsync));
                    Hatiko.CurrentProvider.StoredProcedures.ReturnNum(figa.DocGroup.DCode, rn.aOrderNum);
                    Trace__Logger.Instance.Write("line 194", nameof(AddAppealRcAsync));
                }

                // Only the root message of the exception is shown. The method then returns null so
                // the caller treats the registration as not done.
                string err = "Ошибка при добавлении РК:\r\n\r\n" + ex.GetRootMessage() + ".";
                Trace__Logger.Instance.Write(err, nameof(AddAppealRcAsync));
                EdMessa.ShowStop(err, "Регистрация невозможна [181]");
                return null;
            }

            // Cover letters are added after creation. That method catches and logs its own errors,
            // so registration continues without them.
            await AddTrLettersAsCoverDocsAsync(ap, rcIsn, aIsnCitizen.GetValueOrDefault());

            // The returned bool is ignored. This call is outside any try here, so a file or
            // signature failure propagates to the caller after the card already exists.
            await AddSoprFilesAndSignsAsync(incomeAppeal, rcIsn);


            if (addOtozLink)
            {
                try
                {
                    Trace__Logger.Instance.Write("line 213", nameof(AddAppealRcAsync));
                    // Links go from the new card to each earlier card found by the duplicate
                    // search, using the configured link type. A failure is shown, but the earlier
                    // cards are still re-marked below.
                    await AddLinksAsync(rcIsn, otozIsns, OrgSettingsInDB.LinkForOtoz_Isn.Value, false);
                    Trace__Logger.Instance.Write("line 215", nameof(AddAppealRcAsync));
                }
                catch (Exception ex)
                {
                    string err = "Ошибка при добавлении связок:\r\n\r\n" + ex.GetRootMessage() + ".";
                    Trace__Logger.Instance.Write(err, nameof(AddAppealRcAsync));
                    EdMessa.ShowStop(err, "Регистрация");
                }

                Trace__Logger.Instance.Write("line 224", nameof(AddAppealRcAsync));
                // Each earlier card is re-marked as recounted automatically with status
                // RubricatorCreatedRA. The new card gets RubricatorCreatedRO below, which
                // distinguishes the two sides.
                foreach (int otozIsn in otozIsns)
                {
                    var flat = await Hatiko.CurrentProvider.GetFlatRcAsync(otozIsn, false);
                    await ArHelper.SetValueAsync(flat.Isn, flat.RegNumber, flat.RegDate, "sooperation", SoOperationKind.RecountAutomatic);
                    await ArHelper.SetValueAsync(flat.Isn, flat.RegNumber, flat.RegDate, "soappealstatusipo", SoStatusInIpo.RubricatorCreatedRA);
                }
                Trace__Logger.Instance.Write("line 232", nameof(AddAppealRcAsync));
            }

            // A failure while writing requisite values is shown as an error, but the created card
            // is still returned.
            try
            {
                if (addOtozLink)
                {
                    // In the re-registration case, the operation kind is fixed to RecountAutomatic
                    // and the sok argument is ignored.
                    await ArHelper.SetValueAsync(addedRc.Isn, addedRc.NUM, addedRc.DAT, "sooperation", SoOperationKind.RecountAutomatic);
                    await ArHelper.SetValueAsync(addedRc.Isn, addedRc.NUM, addedRc.DAT, "soappealstatusipo", SoStatusInIpo.RubricatorCreatedRO);
                    Trace__Logger.Instance.Write("line 242", nameof(AddAppealRcAsync));
                }
                else
                {
                    // The normal case writes the status first and then the operation kind supplied
                    // by the caller.
                    await ArHelper.SetValueAsync(addedRc.Isn, addedRc.NUM, addedRc.DAT, "soappealstatusipo", rkStatusSed);
                    await ArHelper.SetValueAsync(addedRc.Isn, addedRc.NUM, addedRc.DAT, "sooperation", sok);
                    Trace__Logger.Instance.Write("line 249", nameof(AddAppealRcAsync));
                }
            }
            catch (Exception ex)
            {
                Trace__Logger.Instance.Write(ex, nameof(AddAppealRcAsync));
                EdMessa.ShowError(ex, "Обновление доп. реквизитов РК");
            }

            return addedRc;
        }

        /// <summary>
        /// Creates a card for a request or response exchange. Unlike AddAppealRcAsync it has no
        /// duplicate search, cover letters or files, and it sets only the status requisite. With
        /// addLink it links the new card to existing cards whose notes carry the related message
        /// id.
        /// </summary>
        protected async Task<AddedRc> AddZoRcAsync(bool isResp, string idn, string aplRespId, string aplReqId, string content, FillGroupAndCardResult figa,
            string aDueOrganiz, string aCorrespSign, int? aIsnCitizen, int aIsCollective, int aIsAnonim, bool addLink, bool isZapros)
        {
            Trace__Logger.Instance.Write("Создание РК...", nameof(AddZoRcAsync));
            AddedRc addedRc = null;
            SoStatusInIpo rkStatusSed = SoStatusInIpo.InProgress;

            ReservedNum rn = null;

            Trace__Logger.Instance.Write("CheckAddPropsAsync 269", nameof(AddZoRcAsync));
            bool r = await CheckAddPropsAsync(figa.DocGroup);
            if (!r) return null;

            try
            {
                Trace__Logger.Instance.Write("sett note 278", nameof(AddZoRcAsync));
                // For a response, the note holds the identification number, a response part built
                // from aplRespId and a request part built from aplReqId. Otherwise both ids go
                // through the request-note helper.
                string note = isResp ?
                    NoteHelper.SetIdnNote(idn) + "; " + NoteHelper.SetZoOtvetNote(aplRespId) + "; " + NoteHelper.SetZoZaprosNote(aplReqId) :
                    NoteHelper.SetIdnNote(idn) + "; " + NoteHelper.SetZoZaprosNote(aplRespId) + "; " + NoteHelper.SetZoZaprosNote(aplReqId);

                int? aIsnNomenc = null;
                // Same nomenclature rule as for appeals: a {3} pattern requires a user choice, and
                // cancelling returns null before any reservation.
                if (figa.DocGroup.Pattern.Contains("{3}"))
                {
                    Trace__Logger.Instance.Write("select nom 286", nameof(AddZoRcAsync));
                    var nom = await Hatiko.CurrentProvider.SelectNomenclAsync();
                    if (nom != null) aIsnNomenc = nom.ISN_LCLASSIF;
                    else return null;
                }

                MyOrgStoredSettings ss = await OrgSettingsInDB.GetMyOrgStoredSettingsAsync();
                // Settings decide whether the anonymous flag survives, exactly as in appeal
                // registration.
                if (!ss.KeepAnonimFlagToRc) aIsAnonim = 0;


                int rcIsn = 0;
                if (Hatiko.ApiKind == DeloApiKind.Direct)
                {
                    // The delivery kind is checked before reservation, so this exception leaves no
                    // number to return.
                    int dc = await Hatiko.CurrentProvider.ExecuteScalarAsync<int>($"select count(isn_lclassif) from delivery_cl where isn_lclassif={ss.DeliveryKindIsn}");
                    if (dc == 0) throw new Exception($"Вид доставки с isn {ss.DeliveryKindIsn} не найден в БД СЭД, проверьте настройки");

                    Trace__Logger.Instance.Write("reserve num 296", nameof(AddZoRcAsync));
                    rn = await ReserveNumbersAsync(figa.DocGroup, figa.CardDue);

                    Trace__Logger.Instance.Write("add rc 298", nameof(AddZoRcAsync));
                    // Direct creation uses the same argument layout as the appeal path, with the
                    // caller's content instead of the appeal text.
                    rcIsn = await Hatiko.CurrentProvider.StoredProcedures.CreateDocRcInEapiAsync(figa.CardDue, figa.DocGroup.DCode, rn.aOrderNum, rn.aFreeNum, DateTime.Now, 1, "1",
                     refIsnSed: null,
                     aDueDate: null,
                     aAnsDate: null,
                     aNum: null,
                     aContent: content,
                     aNote: note,
                     aWhos: figa.Whos,
                     aIsnDelivKind: ss.DeliveryKindIsn,
                     aIsnCoresp: aDueOrganiz,
                     aPages: null,
                     aTaken: null,
                     aTakenDate: DateTime.Now,
                     aCorrespSign: aCorrespSign,
                     aIsnCitizen: aIsnCitizen,
                     aIsCollective: aIsCollective,
                     aIsAnonim: aIsAnonim,
                     aPIndex: null,
                     aAdress: null,
                     aNomenclature: aIsnNomenc,
                     aQnExecControl: null,
                     aQnTasskindApprove: null,
                     aQnTasskindExec: null,
                     aQnTasskindControl: null,
                     aQnTasskindCommon: null,
                     aIsnPriority: null,
                     aEsignSign: null,
                     aSig: null,
                     aDocyearNum: null,
                     aRegnumByCorresp: null,
                     aRegdateByCorresp: null,
                     aIsnLang: null,
                     aIsDispatch: null,
                     aIsResponse: null);
                }
                else
                {

                    if ((await Hatiko.CurrentProvider.ExecuteDynamicAsync($"{{getDeliveryCl(isnLclassif:{ss.DeliveryKindIsn}){{isnLclassif}}}}")).data.getDeliveryCl == null)
                        throw new Exception($"Вид доставки с isn {ss.DeliveryKindIsn} не найден в БД СЭД, проверьте настройки");

                    Trace__Logger.Instance.Write("reserve num 296", nameof(AddZoRcAsync));
                    rn = await ReserveNumbersAsync(figa.DocGroup, figa.CardDue);

                    Trace__Logger.Instance.Write("add rc 298", nameof(AddZoRcAsync));
                    var card = await Hatiko.CurrentProvider.GetDepartmentByDueAsync(figa.CardDue);
                    // GraphQL creation. The department isn comes from the card due, and the
                    // integer flags are converted to booleans.
                    rcIsn = await Hatiko.CurrentProvider.StoredProcedures.CreateDocRcInGrafAsync(figa.DocGroup, card.Isn, DateTime.Now, 1, "1",
                        refIsnSed: null,
                        aContent: content,
                        aNote: note,
                        aWhos: figa.WhosArr,
                        aIsnCitizen: aIsnCitizen.GetValueOrDefault(),
                        aIsnCoresp: aDueOrganiz,
                        aPries: null,
                        aTakenDate: null,
                        aCorrespSign: aCorrespSign,
                        aIsnDelivKind: ss.DeliveryKindIsn.Value,
                        aIsnNomenclature: aIsnNomenc,
                        isEdoc: figa.DocGroup.EDocument,
                        IsAnonim: aIsAnonim == 1,
                        IsCollective: aIsCollective == 1);
                    Trace__Logger.Instance.Write("line 320", nameof(AddZoRcAsync));
                }


                addedRc = await GetAddedRcAsync(rcIsn);
                if (addedRc != null) Trace__Logger.Instance.Write("РК создана, isn:" + addedRc.Isn, nameof(AddZoRcAsync));

                // Linking runs only when a card was read back and the caller asked for it.
                if (addedRc != null && addLink)
                {
                    // The key searched in notes depends on isZapros. False gives the request word
                    // and true gives the response word, so the new card finds its counterpart's
                    // note. For example, isZapros true with aplReqId "AB12" searches for "со
                    // ответ:ab12".
                    string zapOrOtv = !isZapros ? "запрос" : "ответ";
                    string link = "со " + zapOrOtv + ":" + aplReqId.ToLower();

                    if (Hatiko.ApiKind == DeloApiKind.Direct)
                    {
                        Trace__Logger.Instance.Write("line 327", nameof(AddZoRcAsync));
                        // The note is lowered in SQL and the key is lowered in C#, so the match
                        // ignores case. Quotes are doubled for the literal.
                        string msql = "select isn_doc from doc_rc where lower(note) like '%" + link.Replace("'", "''") + "%'";
                        Trace__Logger.Instance.Write("line 330", nameof(AddZoRcAsync));
                        DataTable dt = await Hatiko.CurrentProvider.ExecuteDynamicAsync(msql);
                        foreach (DataRow dr in dt.Rows)
                        {
                            // The new card's own note may contain the same key, so it is skipped
                            // to avoid linking the card to itself.
                            if (Convert.ToInt32(dr[0]) == addedRc.Isn) continue;
                            // Each remaining match is linked from the new card using the
                            // configured link type. Any exception here aborts the loop and goes to
                            // the catch below.
                            await Hatiko.CurrentProvider.StoredProcedures.AddRefLinkAsync(addedRc.Isn, Convert.ToInt32(dr[0]), OrgSettingsInDB.LinkForZo_Isn.Value);
                        }
                        Trace__Logger.Instance.Write("line 336", nameof(AddZoRcAsync));
                    }
                    else
                    {
                        Trace__Logger.Instance.Write("line 354", nameof(AddZoRcAsync));

                        // The GraphQL search returns up to 2000 matching cards. The key is escaped
                        // for the string literal.
                        string msql = @"{result:docRcsPg(first:2000,filter:{note:{contains:{value:""" + EscapeGraphQlString(link) + @"""}}}){items{isnDoc}}}";
                        var dt = await Hatiko.CurrentProvider.ExecuteDynamicAsync(msql);

                        int itemsCnt = dt.data.result.items.Count;
                        for (int i = 0; i < itemsCnt; i++)
                        {
                            var item = dt.data.result.items[i];
                            int isn = Convert.ToInt32(item.isnDoc);
                            // The self-skip is the same as in the Direct branch: the freshly
                            // created card is never its own link target.
                            if (isn == addedRc.Isn) continue;

                            await Hatiko.CurrentProvider.StoredProcedures.AddRefLinkAsync(addedRc.Isn, Convert.ToInt32(item.isnDoc), OrgSettingsInDB.LinkForZo_Isn.Value);
                        }
                        Trace__Logger.Instance.Write("line 362", nameof(AddZoRcAsync));
                    }
                }
            }
            catch (Exception ex)
            {
                // The linking step is inside this try, so a link failure also returns the reserved
                // number and makes the method return null, even though the card was created.
                if (rn != null && rn.aOrderNum != null)
                {
                    Trace__Logger.Instance.Write("return num 349", nameof(AddZoRcAsync));
                    Hatiko.CurrentProvider.StoredProcedures.ReturnNum(figa.DocGroup.DCode, rn.aOrderNum);
                }

                string err = "Ошибка при добавлении РК [316]:\r\n\r\n" + ex.GetRootMessage() + ".";
                Trace__Logger.Instance.Write(err, nameof(AddZoRcAsync));
                EdMessa.ShowStop(err, "Регистрация невозможна");
                return null;
            }


            try
            {
                Trace__Logger.Instance.Write("ser ar value 360", nameof(AddZoRcAsync));
                // Only the status requisite is written. It is always InProgress here because
                // nothing in this method changes rkStatusSed.
                await ArHelper.SetValueAsync(addedRc.Isn, addedRc.NUM, addedRc.DAT, "soappealstatusipo", rkStatusSed);
            }
            catch (Exception ex)
            {
                Trace__Logger.Instance.Write(ex, nameof(AddZoRcAsync));
                EdMessa.ShowError(ex, "Обновление доп. реквизитов РК");
            }

            return addedRc;
        }
        /// <summary>
        /// Looks up a card by isn and returns its number, date and registering card's due, or null
        /// when no card exists.
        /// </summary>
        public static async Task<AddedRc> GetAddedRcAsync(int isnToFind)
        {
            AddedRc addedRc = null;

            if (Hatiko.ApiKind == DeloApiKind.Direct)
            {
                // The join on ISN_CARD_REG supplies the registering department's DUE. Columns are
                // read by position, so the select order must match the indexes used below.
                string msql = "select isn_doc, free_num, doc_date, DUE from doc_rc " +
                        $" join DEPARTMENT on DEPARTMENT.ISN_NODE = DOC_RC.ISN_CARD_REG where isn_doc ={isnToFind}";
                DataTable dt = await Hatiko.CurrentProvider.ExecuteDynamicAsync(msql);
                if (dt.Rows.Count > 0)
                {
                    int isn = Convert.ToInt32(dt.Rows[0][0]);
                    string num = Convert.ToString(dt.Rows[0][1]);
                    DateTime dat = Convert.ToDateTime(dt.Rows[0][2]);
                    string cardDue = Convert.ToString(dt.Rows[0][3]);
                    addedRc = new AddedRc(isn, num, dat, cardDue);
                }
            }
            else
            {
                // GraphQL form. A null result means the isn is unknown; cardReg.due gives the same
                // card due as the SQL join.
                string msql = @"{result:getDocRc(isnDoc:" + isnToFind + "){isnDoc,freeNum,docDate,cardReg{due}}}";
                dynamic dt = await Hatiko.CurrentProvider.ExecuteDynamicAsync(msql);

                if (dt.data.result != null)
                {
                    int isn = Convert.ToInt32(dt.data.result.isnDoc);
                    string num = Convert.ToString(dt.data.result.freeNum);
                    DateTime dat = Convert.ToDateTime(dt.data.result.docDate);
                    string cardDue = Convert.ToString(dt.data.result.cardReg.due);
                    addedRc = new AddedRc(isn, num, dat, cardDue);
                }
            }
            return addedRc;


        }
        #endregion


        private static string EscapeGraphQlString(string value)
        {
            if (value == null) return null;
            var sb = new StringBuilder(value.Length);
            foreach (char c in value)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    case '\b': sb.Append("\\b"); break;
                    case '\f': sb.Append("\\f"); break;
                    default:
                        if (c < 0x20) sb.Append("\\u").Append(((int)c).ToString("x4"));
                        else sb.Append(c);
                        break;
                }
            }
            return sb.ToString();
        }

        private async Task<bool> CheckAddPropsAsync(EdDocGroupModel dg)
        {
            // Both the sooperation and soappealstatusipo requisites must be defined in the group,
            // because registration later writes both. The || skips the second query when the first
            // already failed.
            if (await Hatiko.CurrentProvider.IsDocGroupContainsArAsync(dg.Isn, "sooperation") == false ||
                await Hatiko.CurrentProvider.IsDocGroupContainsArAsync(dg.Isn, "soappealstatusipo") == false)
            {
                EdMessa.ShowStop($"Проверьте наличие доп. реквизитов sooperation, soappealstatusipo в группе '{dg.Name}'.", "Регистрация невозможна [355]");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Links the card to each isn in otozIsns. When back is false the link goes card→other;
        /// when true it goes other→card. Each link is tried separately, so one failure does not
        /// stop the rest. An EosException with ErrCode -7 is ignored without a message, while any
        /// other error is logged and shown.
        /// </summary>
        public async Task AddLinksAsync(int rcIsn, int[] otozIsns, int linkIsn, bool back)
        {
            if (otozIsns.Length == 0) return;
            Trace__Logger.Instance.Write($"Добавление связок в РК (isn:{rcIsn})...", nameof(AddLinksAsync));
            for (int j = 0; j < otozIsns.Length; j++)
            {
                try
                {
                    if (back) await Hatiko.CurrentProvider.StoredProcedures.AddRefLinkAsync(otozIsns[j], rcIsn, linkIsn); //вт.обр<-РК
                    else await Hatiko.CurrentProvider.StoredProcedures.AddRefLinkAsync(rcIsn, otozIsns[j], linkIsn); //РК->вт.обр.

                }
                catch (EosException eosEx)
                {
                    if (eosEx.ErrCode != -7)
                    {
                        Trace__Logger.Instance.Write(eosEx, nameof(AddLinksAsync));
                        EdMessa.ShowError(eosEx, "Добавление связки");
                    }
                }
                catch (Exception ex)
                {
                    Trace__Logger.Instance.Write(ex, nameof(AddLinksAsync));
                    EdMessa.ShowError(ex, "Добавление связки");
                }
            }
        }
        /// <summary>
        /// Adds a cover document for each transmittal letter addressed to the current organization,
        /// matched by full name or UNP ignoring case. The sender organization is resolved or
        /// created first. Any exception, including an unparsable letter date, stops the loop and is
        /// only logged, so later letters are skipped.
        /// </summary>
        private async Task AddTrLettersAsCoverDocsAsync(SO_Appeal soApl, int rcIsn, int cisn)
        {
            try
            {
                MyOrgStoredSettings ss = await OrgSettingsInDB.GetMyOrgStoredSettingsAsync();

                for (int i = 0; i < soApl.AppealDetails.TransmittalLetters.Count; i++)
                {
                    var let = soApl.AppealDetails.TransmittalLetters[i];

                    if (ss.CurrentOrgName.EqualsIgnoreCase(let.OrgToFullName) || ss.CurrentOrgUnp.EqualsIgnoreCase(let.OrgTo))
                    {
                        string orgUnp = let.OrgFrom;
                        string orgNam = let.OrgFromFullName;

                        string orgDue;
                        // A sender with a UNP is resolved by UNP, which itself falls back to a
                        // name search when nothing matches. A sender without one is resolved by
                        // name only.
                        if (!string.IsNullOrEmpty(orgUnp))
                            orgDue = await CreateOrgBy_UNP_Async(ss, orgUnp, orgNam, null, null);
                        else
                            orgDue = await CreateOrgBy_NAME_Async(ss, orgUnp, orgNam, null, null);


                        string letId = let.TransmittalLetterId;
                        DateTime letDate = DateTime.Parse(let.TransmittalLetterDate);
                        string letPers = let.TransmittalLetterPerson;
                        string letText = let.TransmittalLetterText;

                        // Every argument is logged before the call, so a failing cover document
                        // can be traced from the log.
                        string soLogData = $"cover doc args: {rcIsn}, {orgDue}, {letId}, {letDate}, {cisn}, {letPers}, {letText}, {null}";
                        Trace__Logger.Instance.Write(soLogData, nameof(AddTrLettersAsCoverDocsAsync));

                        // Direct mode gets -1 for the citizen, the GraphQL API gets the citizen
                        // isn.
                        if (Hatiko.ApiKind == DeloApiKind.Direct)
                            await Hatiko.CurrentProvider.StoredProcedures.AddCoverDocAsync(rcIsn, orgDue, letId, letDate, -1, letPers, letText, null);
                        else
                            await Hatiko.CurrentProvider.StoredProcedures.AddCoverDocAsync(rcIsn, orgDue, letId, letDate, cisn, letPers, letText, null);
                    }
                }
            }
            catch (Exception ex)
            {
                Trace__Logger.Instance.Write("cover doc not added: " + ex.GetRootMessage(), nameof(AddTrLettersAsCoverDocsAsync));
            }
        }

        //ДОБАВЛЕНИЕ ФАЙЛОВ И ЭЦП К НИМ
        private async Task<bool> AddSoprFilesAndSignsAsync(InAppealVM incomeAppeal, int rcIsn)
        {
            // The context is disposed at the end of the block. Lazy loading is off, so file
            // content is loaded only through the explicit Include below.
            using (IpoContext db = DCC.Get())
            {
                db.DisableProxiesAndLazyLoading();

                var t_appeal_files = db.Table_Appeals_Files;

                // Only files attached to this appeal's cover letters are uploaded. For each letter
                // the file ids are fetched first, and then each file is loaded with its content
                // one at a time.
                DB_CoverLetter[] dbCoverLetters = await db.Table_CoverLetters.Where(x => x.IN_APPEAL.Id == incomeAppeal.Id).ToArrayAsync();
                for (int i = 0; i < dbCoverLetters.Length; i++)
                {
                    var cl = dbCoverLetters[i];
                    int[] fileIds = await t_appeal_files.Where(x => x.DB_CoverLetter != null).Where(x => x.DB_CoverLetter.Id == cl.Id).Select(x => x.Id).ToArrayAsync();
                    for (int j = 0; j < fileIds.Length; j++)
                    {
                        int fileId = fileIds[j];
                        DB_AppealFile file = await t_appeal_files.Include("FILE_DATA").FirstOrDefaultAsync(x => x.Id == fileId);
                        if (file != null)
                        {
                            // The stored bytes are written to a temp file on a worker thread
                            // because the upload takes a file path. The file is uploaded under its
                            // name plus extension.
                            string tempFilePath = TempStorageManager.GetTempFileName(file.EXTENSION);
                            await Task.Run(() => File.WriteAllBytes(tempFilePath, file.FILE_DATA.FILE_CONTENT));
                            Trace__Logger.Instance.Write($"Регистрация: РК (isn:{rcIsn}), добавление файла {file.NAME}...", nameof(AddSoprFilesAndSignsAsync));
                            int fileIsn = await Hatiko.CurrentProvider.StoredProcedures.UploadFileAsync(rcIsn, tempFilePath, file.NAME + file.EXTENSION);

                            // The matching view-model file is flagged as added to the card, so the
                            // caller can tell which files went in.
                            foreach (var f in incomeAppeal.Files)
                            {
                                if (f.Id == fileId)
                                {
                                    f.AddedToRc = true;
                                    break;
                                }
                            }

                            // For a signed file, the Base64 signature content is decoded into a
                            // certificate to get the signer's subject. The signing time is read
                            // from the same content, and the signature is uploaded to the file
                            // just created with the configured signature kind.
                            if (!string.IsNullOrEmpty(file.SIGNATURE?.CONTENT))
                            {
                                File.Delete(tempFilePath);
                                System.Security.Cryptography.X509Certificates.X509Certificate2 x2 = new System.Security.Cryptography.X509Certificates.X509Certificate2(Convert.FromBase64String(file.SIGNATURE?.CONTENT));
                                DateTime? st = SignDateTimeExtractor.GetSignDateTime(file.SIGNATURE?.CONTENT);
                                Trace__Logger.Instance.Write($"Регистрация: РК (isn:{rcIsn}), файл (isn:{fileIsn}), добавление ЭЦП...", nameof(AddSoprFilesAndSignsAsync));
                                await Hatiko.CurrentProvider.StoredProcedures.UploadSigAsync(fileIsn, file.SIGNATURE?.CONTENT, AppSettingsHelper.Main.EDS_SignKindToSedIsn, x2.Subject, st);
                            }
                        }
                    }
                }
            }
            // This always returns true when it returns at all; errors surface as exceptions.
            return true;
        }

        /// <summary>
        /// Resolves an organization by UNP to its DCode. No match falls back to
        /// CreateOrgBy_NAME_Async, and exactly one match is used directly. With several matches, a
        /// single exact name match (ignoring case) wins; otherwise a new organization is saved
        /// under the configured parent and its DCode, Item2, is returned.
        /// </summary>
        internal async Task<string> CreateOrgBy_UNP_Async(MyOrgStoredSettings ss, string orgUnp, string orgName, string email, SO_Address adr)
        {
            var orgsByUnp = await Hatiko.CurrentProvider.GetOrganizationListV2Async(Trace__Logger.Instance, SearchCondition.Unp, orgUnp, false, nameof(CreateOrgBy_UNP_Async));
            switch (orgsByUnp.Count)
            {
                case 0:
                    return await CreateOrgBy_NAME_Async(ss, orgUnp, orgName, email, adr);
                case 1:
                    return orgsByUnp[0].DCode;
                default:
                    var orgsByName = orgsByUnp.Where(x => x.Name.EqualsIgnoreCase(orgName)).ToList();
                    if (orgsByName.Count == 1)
                    {
                        return orgsByName[0].DCode;
                    }

                    string city = null;
                    // The city is built from the SOATO code as the locality type's short name, a
                    // space and the name. If no locality type is found, it becomes " name" with a
                    // leading space.
                    if (!string.IsNullOrEmpty(adr?.AdministrativeTerritoryCode))
                    {
                        var adm = ReAdministrativeTerritories_SPR.Instance.FindBy_SOATO(adr.AdministrativeTerritoryCode);
                        if (adm != null) city = adm.GetReLocalityType()?.nameShort + " " + adm.name;
                    }

                    Trace__Logger.Instance.Write($"Создание организации в СЭД по УНП '{orgUnp}' '{orgName}'...", nameof(CreateOrgBy_UNP_Async));
                    var r2 = await Hatiko.CurrentProvider.StoredProcedures.SaveOrganizWebAsync("GI", 0, null, ss.NewOrgVertexDCode, orgName, null, city, null, null, null, orgUnp, null, email);
                    Trace__Logger.Instance.Write($"Создание организации в СЭД по УНП OK", nameof(CreateOrgBy_UNP_Async));
                    return r2.Item2;
            }
        }

        internal async Task<string> CreateOrgBy_NAME_Async(MyOrgStoredSettings ss, string orgUnp, string orgName, string email, SO_Address adr)
        {
            // Name lookup also matches acronyms. No match creates the organization, one match is
            // used directly, and several matches prefer the first whose Inn equals the UNP
            // exactly, else the first in the list.
            var orgsByName = await Hatiko.CurrentProvider.GetOrganizationListV2Async(Trace__Logger.Instance, SearchCondition.NameOrAcr, orgName, false, nameof(CreateOrgBy_NAME_Async));
            switch (orgsByName.Count)
            {
                case 0:
                    string city = null;
                    if (!string.IsNullOrEmpty(adr?.AdministrativeTerritoryCode))
                    {
                        var adm = ReAdministrativeTerritories_SPR.Instance.FindBy_SOATO(adr.AdministrativeTerritoryCode);
                        if (adm != null) city = adm.GetReLocalityType()?.nameShort + " " + adm.name;
                    }
                    var r2 = await Hatiko.CurrentProvider.StoredProcedures.SaveOrganizWebAsync("I", 0, null, ss.NewOrgVertexDCode, orgName, null, city, null, null, null, orgUnp, null, email);
                    return r2.Item2;
                case 1:
                    return orgsByName[0].DCode;
                default:
                    var orgg = orgsByName.FirstOrDefault(x => x.Inn == orgUnp) ?? orgsByName.First();
                    return orgg.DCode;
            }
        }

        public static async Task<ReservedNum> ReserveNumbersAsync(EdDocGroupModel docg, string cardDue)
        {
            Trace__Logger.Instance.Write($"ReserveNumbersAsync  565", nameof(ReserveNumbersAsync));
            var rn = (docg.Pattern.Contains("{2}") || docg.Pattern.Contains("{@2}"))
                ? await Hatiko.CurrentProvider.StoredProcedures.ReserveNumAsync(docg.DCode, cardDue)
                : new ReservedNum(0, docg.Pattern.Equals("{@}") ? $"б/н {DateTime.Now:HHmmssFFF}" : null);
            Trace__Logger.Instance.Write($"ReserveNumbersAsync  569", nameof(ReserveNumbersAsync));
            return rn;
        }
    }
}
