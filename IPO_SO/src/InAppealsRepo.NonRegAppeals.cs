/*
 * Returns view models for the current organisation's non-registered inbound appeals created within
 * the configured days period, narrowed to the current user's own appeals when that user's
 * inbox-access flag is set. It loads the appeal rows first, then fetches cover letters and files
 * for all matching appeal ids in one query each. In memory it joins these to each appeal by parent
 * id, adds statuses per appeal, and fills a result array in appeal order.
 */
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
        public static async Task<InAppealVM[]> GetFor_06_NonRegAppealsAsync()
        {
            // The cutoff is today's midnight minus the setting, e.g. a period of 30 gives 30 days
            // before today, and appeals created on or after it are kept.
            var docDateFilter = DateTime.Today.AddDays(-1 * AppSettingsHelper.Main.InsDaysPeriod);
			using (var db = DCC.Get())
			{
				db.DisableProxiesAndLazyLoading();

				// All users are read once so each appeal's creator is resolved in memory instead
				// of by a query per appeal.
				var users = await db.DB_IpoUsers.ToArrayAsync();

				var inAppealIds = await db.Table_In_Appeals
					.Where(e => e.NonReg && e.CREATE_DATE >= docDateFilter && e.OwnerOrg.Id == AppVariables.CurrentUserOrgId)
					.Select(e => new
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
						e.IsRepeat,
						e.CREATE_WHO,
					})
					.ToArrayAsync();
					
				// This filter runs in memory after the query, so all of the organisation's
				// matching rows are fetched first.
				if (DatabaseLogic.CurrentUser.R40_InboxAccessDocsByUser)
					inAppealIds = inAppealIds.Where(x => x.CREATE_WHO == DatabaseLogic.CurrentUser.Id).ToArray();

				// With no matching appeals this stays a zero-length array.
				var res = new InAppealVM[inAppealIds.Length];

				var inAppealIdsL = inAppealIds.Select(x => x.Id).ToArray();
				// Contains over the id array becomes a single IN filter, so letters for every
				// appeal come back in one round trip.
				var transmittalLetters = await db.Table_CoverLetters
					.Where(f => inAppealIdsL.Contains(f.IN_APPEAL.Id))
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
						f.FilesCnt,
					})
					.ToArrayAsync();

				var files = await db.Table_Appeals_Files
					.Where(f => inAppealIdsL.Contains(f.IN_APPEAL.Id))
					.Select(f => new
					{
						parId = f.IN_APPEAL.Id,
						f.Id,
						f.NAME,
						f.EXTENSION,
						f.SIZE,
						f.SIGNATURE,
						f.Kind,
					})
					.ToArrayAsync();

				int index = 0;
				foreach (var item in inAppealIds)
				{
					var obj = new InAppealVM(item.Id)
					{
						IdentificationNumber = item.IdentificationNumber,
						InDate = item.IN_APPEAL_DATE,
						SenderCategory = item.SenderCategory,
						SenderName = item.SenderName,
						UserRequestId = item.RequestDataId,
						Content = item.APPEAL_CONTENT.Trim(),
						AppealType = ReAppealTypes_SPR.Instance.FindByCodeUsingCache(item.APPEAL_TYPE),
						AppealKind = ReAppealViewTypes_SPR.Instance.FindByCodeUsingCache(item.APPEAL_KIND),
						IsRepeat = item.IsRepeat,
						Isn = item.SED_ISN,
						SedRegNum = item.SED_REG_NUMBER,
						SedRegDat = item.SED_REG_DATE,
						NonReg = item.NonReg,
						User = new BaseUserModel(item.CREATE_WHO, users.FirstOrDefault(y => y.Id == item.CREATE_WHO))
					};

					// Status lookup is keyed by the identification number and runs once per
					// appeal.
					AppealsStatusesRepo.GetStatuses(item.IdentificationNumber, out SoStatusCode status, out SoStatusInIpo statusIpo);
					obj.StatusSo = status;
					obj.StatusIpo = statusIpo;

					var tls = transmittalLetters.Where(x => x.parId == item.Id);
					foreach (var tl in tls)
					{
						var tlvm = new InAppealTransmittalLetterVM(tl.Id)
						{
							Date = tl.Date,
							OrgFromFullName = tl.OrgFromFullName,
							OrgToFullName = tl.OrgToFullName,
							Person = tl.Person,
							LetterId = tl.LetterId,
							Text = tl.Text,
							FilesCnt = tl.FilesCnt,
						};
						obj.TransmittalLetters.Add(tlvm);
					}
					// An appeal counts as accompanied as soon as it has at least one cover letter.
					obj.IsSopr = obj.TransmittalLetters.Any();

					var fls = files.Where(x => x.parId == item.Id);
					foreach (var fl in fls)
					{
						var flVm = new InAppealFileVM(fl.Id, fl.Kind)
						{
							Name = fl.NAME + fl.EXTENSION,
							Length = fl.SIZE < 1024 ? fl.SIZE : fl.SIZE / 1024,
							Signer = fl.SIGNATURE?.CERTIFICATE_OWNER,
							EdsStatus = fl.SIGNATURE?.CheckDetails,
						};
						flVm.AssociatedIcon = IconManager.GetIcon(flVm.Name);
						obj.Files.Add(flVm);
					}

					res[index++] = obj;
				}

				return res ?? new InAppealVM[0];
			}
        }
    }
}
