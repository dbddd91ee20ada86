/*
 * Builds the list of registration cards to send for the "To send" mode. One query reads each card
 * that has a non-empty "sooperation" additional value. Cards whose operation is not sent from
 * here, or that are dated before the period start, are dropped. Addressees and cover documents
 * come through ByRcAsync as lookups keyed by card ISN. Files, the sender name and the pre-send
 * check are then added card by card. RowsAsync uses the SQL text in Direct mode and the GraphQL
 * text otherwise, so both texts must return the same field paths.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EdDelo;
using EdExtensions;
using IPO_SO_Shared;
using Newtonsoft.Json.Linq;
using static IPO_SO.DataExtractorToSend;

namespace IPO_SO
{
    /// <summary>
    /// РК для отправки в СО: РК СЭД с операцией в доп. реквизите "sooperation" (снимается после отправки),
    /// зарегистрированные за период "Исходящие" (все - при "Показать все"), с файлами, адресатами и
    /// сопроводительными документами, проверенные перед отправкой.
    /// </summary>
    internal sealed partial class AppealsUploaderTask
    {
        /// <summary>
        /// Своего цикла у задачи нет: РК собирает и отправляет режим "Для отправки".
        /// </summary>
        public override void Initialize()
        {
            IsInitialized = true;
        }

        /// <summary>
        /// ss is only passed on to RcVerifierWrapper. IsWorking stays true for the whole run and is
        /// reset in finally, even when a query or check throws.
        /// </summary>
        public async Task<OutRcViewModel[]> GetAppealsToSentAsync(MyOrgStoredSettings ss)
        {
            IsWorking = true;
            try
            {
                // With ShowAllToSend the start is DateTime.MinValue, so the date test below never
                // drops a card. Otherwise, with OutsDaysPeriod 7, from is midnight seven days ago:
                // a card dated seven days ago at any hour is kept, and one dated eight days ago is
                // skipped.
                var from = Statiko.ShowAllToSend ? DateTime.MinValue : DateTime.Today.AddDays(-AppSettingsHelper.Main.OutsDaysPeriod);
                var result = new List<OutRcViewModel>();
                // Column aliases are the field paths that Str, Int and Dat read. A flat key such
                // as "arRcValue.sooperation" is not found by SelectToken, so Val falls back to the
                // literal key. A nested GraphQL object is found by the path.
                var rcsSql = "select r.ISN_DOC isnDoc, r.FREE_NUM freeNum, r.DOC_DATE docDate, r.KIND_DOC kindDoc, r.PLAN_DATE planDate, "
                    + "r.ANNOTAT annotat, r.NOTE note, r.ANONIM anonim, a.VALUE [arRcValue.sooperation] from DOC_RC r " + ArJoin("r.ISN_DOC");
                // The GraphQL query has no operation filter, so cards without an operation also
                // come back and are dropped by the operation test below.
                var rcsGraf = "{r:docRcsPg(first:100000){items{isnDoc,freeNum,docDate,kindDoc,planDate,annotat,note,anonim,arRcValue{sooperation}}}}";
                foreach (var r in await RowsAsync(rcsSql, rcsGraf))
                {
                    var op = SoOperationKindExtensions.Parse(Str(r, "arRcValue.sooperation"));
                    // A card with no date gets MinValue. It is skipped when a period applies and
                    // kept under ShowAllToSend, because MinValue < MinValue is false.
                    var date = Dat(r, "docDate") ?? DateTime.MinValue;
                    // регистрацию в СО (007) выполняет регистрация в СЭД, принятие отзыва к сведению (790) - регистрация отзыва
                    if (op == null || op == SoOperationKind.none || op == SoOperationKind.Раскладка || op == SoOperationKind.RecountAutomatic
                        || op == SoOperationKind._007_Зарегистрировать_обращение || op == SoOperationKind.ZapisatqOOtzyveObrashheniya_Zayaviteley
                        || op >= SoOperationKind.operation_kod_example || date < from) continue;
                    var note = Str(r, "note");
                    result.Add(new OutRcViewModel
                    {
                        Isn = Int(r, "isnDoc") ?? 0,
                        Number = Str(r, "freeNum"),
                        DocDat = date,
                        RcKind = (RcType)(Int(r, "kindDoc") ?? 0),
                        PlanDate = Dat(r, "planDate"),
                        Annotat = Str(r, "annotat"),
                        Note = note,
                        IsAnonim = Int(r, "anonim") == 1,
                        IsControl = note.ContainsIgnoreCase("На контроле в СО") ? 1 : 0,
                        AppealIdNumber = note.GetSoIdnFromNote(),
                        SoOperation = op.Value
                    });
                }
                // In Direct mode ByRcAsync ignores these ISNs and reads rows for every card with
                // an operation. The lookups may therefore hold rows of skipped cards, which are
                // never read.
                var isns = result.Select(x => x.Isn).ToArray();
                // Left joins keep addressees that have no organization or no citizen record; those
                // fields then read as null.
                var sendsSql = "select s.ISN_REF_DOC isnRefDoc, s.ISN_REF_SEND isnRefSend, s.ISN_CONTACT isnContact, s.SEND_PERSON sendPerson, "
                    + "s.ISN_DELIVERY isnDelivery, s.NOTE note, s.ISN_ADDR_CATEGORY isnAddrCategory, o.CLASSIF_NAME [organizCl.classifName], o.INN [organizCl.inn], "
                    + "c.CITIZEN_SURNAME [citizen.citizenSurname] from REF_SEND s " + ArJoin("s.ISN_REF_DOC")
                    + " left join ORGANIZ_CL o on o.DUE = s.DUE_ORGANIZ left join CITIZEN c on c.ISN_CITIZEN = s.ISN_CITIZEN";
                // ByRcAsync replaces <p0> with each card's ISN and sends one query per card,
                // taking at most 1000 addressees.
                var sendsGraf = "{r:refSendsPg(first:1000,filter:{isnRefDoc:{equal:{value:<p0>}}}){items{isnRefDoc,isnRefSend,isnContact,sendPerson,isnDelivery,note,isnAddrCategory,"
                    + "organizCl{classifName,inn},citizen{citizenSurname}}}}";
                var sends = await ByRcAsync(isns, "isnRefDoc", sendsSql, sendsGraf);
                var corrsSql = "select r.ISN_DOC isnDoc, r.ISN_REF_CORRESP isnRefCorresp, r.OUTNUM outnum, r.OUTDATE outdate, "
                    + "r.KORRESP_SIGN korrespSign, r.NOTE note, r.ANNOTAT annotat, o.CLASSIF_NAME [organizCl.classifName] from REF_CORRESP r " + ArJoin("r.ISN_DOC")
                    + " left join ORGANIZ_CL o on o.DUE = r.DUE_ORGANIZ";
                var corrsGraf = "{r:refCorrespsPg(first:1000,filter:{isnDoc:{equal:{value:<p0>}}}){items{isnDoc,isnRefCorresp,outnum,outdate,korrespSign,note,annotat,organizCl{classifName}}}}";
                var corrs = await ByRcAsync(isns, "isnDoc", corrsSql, corrsGraf);
                foreach (var rc in result)
                {
                    // Indexing an ILookup with an absent key gives an empty sequence, so a card
                    // without addressees simply gets none.
                    foreach (var s in sends[rc.Isn])
                    {
                        var org = Str(s, "organizCl.classifName");
                        var addr = new RcAddr
                        {
                            IsnRefSend = Int(s, "isnRefSend") ?? 0,
                            IsnRefDoc = rc.Isn,
                            IsnContact = Int(s, "isnContact"),
                            SendPerson = Str(s, "sendPerson"),
                            IsnDelivery = Int(s, "isnDelivery"),
                            Note = Str(s, "note"),
                            CategoryIsn = Int(s, "isnAddrCategory")
                        };
                        // An addressee counts as an organization only when an organization name
                        // was joined. Otherwise the caption falls back to the citizen surname and
                        // may be null. Every addressee starts marked for sending.
                        rc.Addresses.Add(new OutRcAddresse(rc, addr)
                        {
                            Isn = Int(s, "isnRefSend") ?? 0,
                            IsOrg = org != null,
                            Caption = org ?? Str(s, "citizen.citizenSurname"),
                            UNP = Str(s, "organizCl.inn"),
                            MarkToSend = true
                        });
                    }
                    foreach (var c in corrs[rc.Isn])
                        rc.CoverDocs.Add(new OutRcCoverDoc
                        {
                            Isn = Int(c, "isnRefCorresp") ?? 0,
                            OutDate = Dat(c, "outdate"),
                            OutNum = Str(c, "outnum"),
                            Signer = Str(c, "korrespSign"),
                            Note = Str(c, "note"),
                            Annotat = Str(c, "annotat"),
                            Corresp = Str(c, "organizCl.classifName"),
                            NULL_CORR_NAME_SO = string.IsNullOrEmpty(Str(c, "organizCl.classifName"))
                        });
                    // Files are requested one card at a time, with an await per card.
                    foreach (var f in await Hatiko.CurrentProvider.GetFileListAsync(rc.Isn, true))
                        rc.Files.Add(new SedRcFile_BVM(rc, f));
                    rc.SenderName = await GetSenderNameAsync(rc);
                    // The check runs last, after addressees, cover documents, files and sender
                    // name are attached to the card.
                    await RcVerifierWrapper.StartVerifyAsync(ss, rc);
                }
                return result.ToArray();
            }
            finally
            {
                IsWorking = false;
            }
        }

        // Direct: строки всех РК с операцией одним запросом, без значений в тексте SQL
        static string ArJoin(string isnDoc) => $"join AR_RC_VALUE a on a.ISN_DOC = {isnDoc} and a.API_NAME = 'sooperation' and a.VALUE <> ''";

        /// <summary>
        /// Строки по РК: в режиме Direct - одним запросом по всем РК с операцией, иначе - запросом на каждую РК.
        /// </summary>
        static async Task<ILookup<int, JObject>> ByRcAsync(int[] isns, string isnField, string sql, string graf)
        {
            // In Direct mode there is one query with no parameters, because ArJoin embeds no
            // values. Otherwise there is one GraphQL query per ISN, and an empty isns array gives
            // an empty lookup without any query.
            var rows = new List<JObject>();
            if (Hatiko.ApiKind == DeloApiKind.Direct) rows.AddRange(await RowsAsync(sql, null));
            else foreach (var isn in isns) rows.AddRange(await RowsAsync(null, graf.Replace("<p0>", isn.ToString())));
            // Rows are grouped by isnField, and a row lacking that field falls under key 0.
            return rows.ToLookup(x => Int(x, isnField) ?? 0);
        }
    }
}
