/*
 * Loads one incoming appeal by id and builds an InAppealVM with its cover letters and attached
 * files. One data context runs three awaited queries in turn: the appeal row first, then the cover
 * letters and the file rows that point to that appeal's Id. Type and kind codes are resolved
 * through cached reference lists, and the two statuses come from AppealsStatusesRepo by
 * identification number.
 */
using IPO_SO_Persistent;
using System;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using IPO_SO_Shared;
using VeldeLin;

namespace IPO_SO
{
    internal sealed partial class InAppealsRepo
    {
        /// <summary>
        /// Each query projects only the columns it needs into anonymous types, and the view model
        /// is filled from those values.
        /// </summary>
        public static async Task<InAppealVM> GetByIdAsync(int id)
        {
            // The context is disposed when the using block ends, after all three queries have
            // completed.
            using (var dcc = DCC.Get())
            { 
                // Called before any query runs, so all three queries run under this setting.
                dcc.DisableProxiesAndLazyLoading();

                var appeal =  await
                    dcc.Table_In_Appeals
                        .OrderByDescending(e => e.IN_APPEAL_DATE)
                        .Where(e => e.Id == id).
                        Select(e => new 
                        {
                            e.Id,
                            e.IdentificationNumber,
                            e.IN_APPEAL_DATE,
                            e.APPEAL_TYPE,
                            e.APPEAL_KIND,
                            e.APPEAL_CONTENT,
                            e.SED_REG_DATE,
                            e.SED_REG_NUMBER,
                            e.SenderCategory,
                            e.SenderName,
                            RequestDataId = e.UserRequest.Id,
                            e.SED_ISN,
                            e.NonReg,
                            e.IsRepeat
                        })
                       .FirstOrDefaultAsync();


               // Each row carries its parent id as parId so the loops below can match it to the
               // appeal.
               var letters =  await dcc.Table_CoverLetters
                    .Where(f => f.IN_APPEAL.Id == appeal.Id).
                    Select(f => new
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

                var files = await dcc.Table_Appeals_Files
                    .Where(f => f.IN_APPEAL.Id == appeal.Id).
                    Select(f => new
                    {
                        parId = f.IN_APPEAL.Id,
                        f.Id,
                        f.NAME,
                        f.EXTENSION,
                        f.SIZE,
                        SIGNATURE = f.SIGNATURE,
                        f.Kind
                    })
                    .ToArrayAsync();
                var result = new InAppealVM(appeal.Id);
                result.IdentificationNumber = appeal.IdentificationNumber;
                result.InDate = appeal.IN_APPEAL_DATE;
                result.SenderCategory = appeal.SenderCategory;
                result.SenderName = appeal.SenderName;
                result.UserRequestId = appeal.RequestDataId;

                // A null APPEAL_CONTENT stays null; Trim drops leading and trailing whitespace
                // before display.
                result.Content = appeal.APPEAL_CONTENT?.Trim();
                // The stored codes go through cached lookups on the reference singletons, so
                // repeated calls reuse the cached lists.
                result.AppealType = ReAppealTypes_SPR.Instance.FindByCodeUsingCache(appeal.APPEAL_TYPE);
                result.AppealKind = ReAppealViewTypes_SPR.Instance.FindByCodeUsingCache(appeal.APPEAL_KIND);

                // Both statuses are keyed by IdentificationNumber, not by the row Id, and are
                // returned through out parameters.
                AppealsStatusesRepo.GetStatuses(appeal.IdentificationNumber,out var soStatus, out var ipoStatus);

                result.StatusSo = soStatus;
                result.StatusIpo = ipoStatus;

                result.IsRepeat = appeal.IsRepeat;

                result.Isn = appeal.SED_ISN;
                result.SedRegNum = appeal.SED_REG_NUMBER;
                result.SedRegDat = appeal.SED_REG_DATE;
                result.NonReg = appeal.NonReg;

                // Only letters whose parId equals the appeal's Id are added to the view model.
                foreach (var f in letters.Where(l => l.parId == appeal.Id))
                {
                    var letter = new InAppealTransmittalLetterVM(f.Id);
                    letter.Date = f.Date;
                    letter.OrgFromFullName = f.OrgFromFullName;
                    letter.OrgToFullName = f.OrgToFullName;
                    letter.Person = f.Person;
                    letter.LetterId = f.LetterId;
                    letter.Text = f.Text;
                    letter.FilesCnt = f.FilesCnt;

                    result.TransmittalLetters.Add(letter);
                }
                // IsSopr is true when at least one transmittal letter was added and false when
                // none were.
                result.IsSopr = result.TransmittalLetters.Any();

                foreach (var f in files.Where(f => f.parId == appeal.Id))
                {
                    var file = new InAppealFileVM(f.Id, f.Kind);
                    // NAME and EXTENSION are joined as they are, with no separator added between
                    // them.
                    file.Name = f.NAME + f.EXTENSION;
                    // Sizes under 1024 are kept unchanged and larger sizes are divided by 1024, so
                    // SIZE 500 stays 500 and SIZE 3072 becomes 3.
                    file.Length = f.SIZE < 1024 ? f.SIZE : f.SIZE / 1024;
                    // When a file has no SIGNATURE, both Signer and EdsStatus stay null.
                    file.Signer = f.SIGNATURE?.CERTIFICATE_OWNER;
                    file.EdsStatus = f.SIGNATURE?.CheckDetails;
                    // The icon is chosen from the combined name, so this line must run after Name
                    // is set.
                    file.AssociatedIcon = IconManager.GetIcon(file.Name);

                    result.Files.Add(file);
                }

                return result;
            }
        }
    }
}
