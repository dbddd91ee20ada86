/*
 * Loads registered incoming appeals for the current user's organisation within a configurable
 * recent-days window and turns them into InAppealVM view models with their cover letters,
 * applicants and files. The main query joins appeals to their status rows and projects only the
 * columns it needs, and an optional per-user restriction is then applied in memory. The ids of the
 * remaining appeals drive three further queries, one per child table, each fetched in a single
 * round trip. While each view model is built, child rows are matched back to their appeal by
 * parent id, and reference lookups turn stored codes into display names.
 */
using IPO_SO_Persistent;
using IPO_SO_Shared;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Threading.Tasks;
using System.Linq;
using IPO_SO_Loggers;
using VeldeLin;
using EdExtensions;

namespace IPO_SO
{
    sealed partial class InAppealsRepo
    {

        /// <summary>
        /// Returns appeals ordered newest first; the result is never null and is empty when nothing
        /// matches.
        /// </summary>
        public static async Task<InAppealVM[]> GetFor_01_RegisteredAppealsAsync()
        {
            // Entry and exit markers share one source name; if a query throws, only the entry
            // marker is written.
            Trace__Logger.Instance.Write(">>>GetFor_01_RegisteredAppealsAsync", "GetFor_01_RegisteredAppealsAsync");
            InAppealVM[] DataOut = null;
            // The window starts at midnight today minus InsDaysPeriod days, so with InsDaysPeriod
            // = 7 on the 10th, appeals dated from the 3rd onward are kept.
            var docDateFilter = System.DateTime.Today.AddDays(-1 * AppSettingsHelper.Main.InsDaysPeriod);

            // Every query below is materialised with ToArrayAsync before the context is disposed
            // at the end of this block, so the finished view models are built only from in-memory
            // data.
            using (var dcc = DCC.Get())
            {
                // Nothing is loaded through navigation properties later, so every field the view
                // models need must appear in one of the explicit projections below.
                dcc.DisableProxiesAndLazyLoading();

                // This is an inner join, so an appeal with no row in Table_AppealsStatuses for its
                // IdentificationNumber is left out entirely. The ordering placed before Where
                // still gives newest-first results, because both become part of one translated
                // query.
                var Docs = await dcc.Table_In_Appeals.Join(
                            dcc.Table_AppealsStatuses,
                            e => e.IdentificationNumber,
                            s => s.IdentificationNumber,
                            (e, s) => new { e, s })
                            .OrderByDescending(h => h.e.IN_APPEAL_DATE)

                            // Фильтруем ДО
                            .Where(h => h.e.IsRegistered == true
                                    && h.e.IN_APPEAL_DATE >= docDateFilter
                                    && h.e.OwnerOrg.Id == AppVariables.CurrentUserOrgId)

                            .Select(h => new
                            {
                                Id = h.e.Id,
                                h.e.IdentificationNumber,
                                h.e.IN_APPEAL_DATE,
                                h.e.APPEAL_TYPE,
                                h.e.APPEAL_KIND,
                                h.e.APPEAL_CONTENT,
                                h.s.StatusSO,
                                h.s.StatusIPO,
                                h.e.SED_REG_DATE,
                                h.e.CREATE_DATE,
                                h.e.TOPIC_CODE,
                                h.e.SUBTOPIC_CODE,
                                h.e.SED_REG_NUMBER,
                                h.e.SenderCategory,
                                h.e.SenderName,
                                RequestDataId = h.e.UserRequest.Id,
                                h.e.SED_ISN,
                                h.e.NonReg,
                                h.e.IsRepeat,
                                h.e.CREATE_WHO,
                                h.e.RegisteredBy,
                                h.e.ZO_Zapros_ID,
                                h.e.ZO_Otvet_ID,
                                h.e.EntityKind,
                                h.e.IsControl

                            }).ToArrayAsync();

                //Фильтруем ПОСЛЕ
                if (DatabaseLogic.CurrentUser.R40_InboxAccessDocsByUser)
                    Docs = Docs.Where(x => x.RegisteredBy.Id == DatabaseLogic.CurrentUser.Id).ToArray();

                // There is one slot per appeal left after the optional per-user filter, and slot i
                // is filled from Docs[i], so the newest-first order is kept.
                DataOut = new InAppealVM[Docs.Length];


                // The id array becomes a Contains filter, which Entity Framework translates into
                // an IN list, so each child table is read once for all appeals rather than once
                // per appeal.
                var docIDs = Docs.Select(x => x.Id).ToArray();
                var docLetters = await dcc.Table_CoverLetters.Where(f => docIDs.Contains(f.IN_APPEAL.Id))
                    .Select(f => new
                    {
                        parId = f.IN_APPEAL.Id,
                        f.Id,
                        f.Date,
                        f.OrgFromFullName,
                        f.OrgToFullName,
                        f.Person,
                        f.LetterId,
                        f.Text,
                        f.FilesCnt
                    })
                    .ToArrayAsync();

                var docAppls = await dcc.Table_Applicants.Where(f => docIDs.Contains(f.InAppeal.Id))
                    .Select(f => new
                    {
                        parId = f.InAppeal.Id,
                        f.Id,
                        f.COUNTRY_CODE,
                        f.EMAIL,
                        f.HOUSE,
                        f.ID_NUMBER,
                        f.INDEX,
                        f.IND_STATUS,
                        f.IS_SENDER_NAME,
                        f.NAME,
                        f.NOTICE,
                        f.OFFICE,
                        f.PHONE,
                        f.SignAppealPerson,
                        f.SOC_CATEGORY,
                        f.STREET_CODE,
                        f.TER_CODE,
                        f.UNP,
                        f.OrderNo,
                    })
                    .ToArrayAsync();

                var docFiles = await dcc.Table_Appeals_Files.Where(f => docIDs.Contains(f.IN_APPEAL.Id))
                    .Select(f => new
                    {
                        parId = f.IN_APPEAL.Id,
                        f.Id,
                        f.NAME,
                        f.EXTENSION,
                        f.SIZE,
                        f.SIGNATURE,
                        f.Kind
                    })
                    .ToArrayAsync();



                // For each appeal, every child array is scanned for rows whose parId equals the
                // appeal id, and the matching rows become nested view models.
                for (int i = 0; i < Docs.Length; i++)
                {
                    var doc = Docs[i];

                    var item = new InAppealVM(doc.Id);
                    item.IdentificationNumber = doc.IdentificationNumber;
                    item.InDate = doc.IN_APPEAL_DATE;
                    item.SenderCategory = doc.SenderCategory;
                    item.SenderName = doc.SenderName;
                    item.UserRequestId = doc.RequestDataId;
                    item.Content = doc.APPEAL_CONTENT.Trim();
                    item.AppealType = ReAppealTypes_SPR.Instance.FindByCodeUsingCache(doc.APPEAL_TYPE);
                    item.AppealKind = ReAppealViewTypes_SPR.Instance.FindByCodeUsingCache(doc.APPEAL_KIND);
                    item.StatusSo = doc.StatusSO;
                    item.StatusIpo = doc.StatusIPO;
                    item.DATE_IN = doc.CREATE_DATE;
                    // Topic 12 with subtopic 3 gives "12.3"; topic 12 with no subtopic gives "12".
                    item.EKOG = doc.SUBTOPIC_CODE.HasValue ? $"{doc.TOPIC_CODE}.{doc.SUBTOPIC_CODE}" : doc.TOPIC_CODE.ToString();
                    item.IsRepeat = doc.IsRepeat;
                    item.Isn = doc.SED_ISN;
                    item.SedRegNum = doc.SED_REG_NUMBER;
                    item.SedRegDat = doc.SED_REG_DATE;
                    item.NonReg = doc.NonReg;
                    item.User = new BaseUserModel(doc.RegisteredBy);
                    item.EntityKind = doc.EntityKind;
                    item.ZaprosID = doc.ZO_Zapros_ID;
                    item.OtvetID = doc.ZO_Otvet_ID;
                    item.IsControl = doc.IsControl;

                    var _docLetters = docLetters.Where(x => x.parId == doc.Id);

                    foreach (var docLetter in _docLetters)
                    {
                        var posLetter = new InAppealTransmittalLetterVM(docLetter.Id);
                        posLetter.Date = docLetter.Date;
                        posLetter.OrgFromFullName = docLetter.OrgFromFullName;
                        posLetter.OrgToFullName = docLetter.OrgToFullName;
                        posLetter.Person = docLetter.Person;
                        posLetter.LetterId = docLetter.LetterId;
                        posLetter.Text = docLetter.Text;
                        posLetter.FilesCnt = docLetter.FilesCnt;

                        item.TransmittalLetters.Add(posLetter);
                    }
                    // IsSopr is true only when at least one cover letter was attached above.
                    item.IsSopr = item.TransmittalLetters.Any();

                    // Only this appeal's applicants are sorted by name, and the sorting happens in
                    // memory.
                    var _docAppls = docAppls.Where(x => x.parId == doc.Id).ToArray().OrderBy(x => x.NAME);
                    foreach (var docAppl in _docAppls)
                    {
                        var appl = new InAppealApplicantVM(docAppl.Id);
                        appl.IsMain = docAppl.IS_SENDER_NAME;
                        appl.Name = docAppl.NAME;

                        // The settlement name comes from the territory code; if no territory
                        // matches, NP stays null.
                        appl.NP = ReAdministrativeTerritories_SPR.Instance.FindBy_SOATO(docAppl.TER_CODE)?.name;
                        // Street, country and social-category lookups run only when the code is
                        // present, so a missing code leaves the related field null.
                        var street = (docAppl.STREET_CODE != null) ? ReAddresses_SPR.Instance.FindByCodeUsingCache(docAppl.STREET_CODE.Value) : null;
                        var country = (docAppl.COUNTRY_CODE != null) ? ReCountries_SPR.Instance.FindByCodeUsingCache(docAppl.COUNTRY_CODE.Value) : null;
                        var socCategory = (docAppl.SOC_CATEGORY != null) ? ReSocialGroupTypes_SPR.Instance.FindByCodeUsingCache(docAppl.SOC_CATEGORY.Value) : null;

                        // The address is built only from the parts that are present, joined with
                        // ", ": street type short name plus street name, then the house with its
                        // "д. " prefix, then the office with its "кв. " prefix. With none of
                        // these, Address is an empty string.
                        var adrList = new List<string>();
                        if (!string.IsNullOrEmpty(street?.name)) adrList.Add(street.GetReAddressType()?.nameShort + " " + street.name);
                        if (!string.IsNullOrEmpty(docAppl.HOUSE)) adrList.Add("д. " + docAppl.HOUSE);
                        if (!string.IsNullOrEmpty(docAppl.OFFICE)) adrList.Add("кв. " + docAppl.OFFICE);
                        appl.Address = string.Join(", ", adrList);
                        appl.PostIndex = docAppl.INDEX;
                        appl.Email = docAppl.EMAIL;
                        appl.Notice = docAppl.NOTICE;
                        appl.SocKat = socCategory?.name;
                        // Status is the GetDescription text of the status value, or null when the
                        // applicant has none.
                        appl.Status = docAppl.IND_STATUS?.GetDescription();
                        appl.TelNo = docAppl.PHONE;
                        appl.UNP = docAppl.UNP;
                        appl.Signer = docAppl.SignAppealPerson;
                        appl.Country = country?.name;
                        appl.OrderNo = docAppl.OrderNo;

                        // The same applicant instance goes into both lists, so a change made
                        // through one list also shows in the other.
                        item.SourceApplicants.Add(appl);
                        item.FilteredApplicants.Add(appl);
                    }

                    var _docFiles = docFiles.Where(x => x.parId == doc.Id);
                    foreach (var docFile in _docFiles)
                    {
                        var appl = new InAppealFileVM(docFile.Id, docFile.Kind);
                        // The stored name and extension are joined as they are, and the icon is
                        // chosen from this combined name.
                        appl.Name = docFile.NAME + docFile.EXTENSION;
                        // Sizes below 1024 are kept as they are, and larger ones are divided by
                        // 1024, so 2048 becomes 2.
                        appl.Length = docFile.SIZE < 1024 ? docFile.SIZE : docFile.SIZE / 1024;
                        // For a file without a signature, both the signer and the check details
                        // stay null.
                        appl.Signer = docFile.SIGNATURE?.CERTIFICATE_OWNER;
                        appl.EdsStatus = docFile.SIGNATURE?.CheckDetails;
                        appl.AssociatedIcon = IconManager.GetIcon(appl.Name);

                        item.Files.Add(appl);
                    }


                    DataOut[i] = item;
                }
            }

            Trace__Logger.Instance.Write("<<<GetFor_01_RegisteredAppealsAsync", "GetFor_01_RegisteredAppealsAsync");
            // The fallback makes sure callers get an empty array rather than null.
            return DataOut ?? Array.Empty<InAppealVM>();
        }
    }
}
