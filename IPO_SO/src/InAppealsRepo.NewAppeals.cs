/*
 * Builds the view models for the list of new incoming appeals. It first loads the document ids the
 * current user has viewed, then all users, then the current organization's appeals that are not
 * restricted, not registered and not NonReg, joined with their status rows. Cover letters,
 * applicants and files for those appeal ids come from three bulk queries and are matched to each
 * appeal in memory by parent id. Codes are turned into display names through the *_SPR reference
 * lookups. All queries share one context, which is disposed when the method returns.
 */
using EdDelo;
using EdExtensions;
using IPO_SO_Loggers;
using IPO_SO_Persistent;
using IPO_SO_Shared;
using VeldeLin;
using System;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace IPO_SO
{
	/// <summary>
	/// Методы для работы с вх. обращениями в локальной базе.
	/// </summary>
	internal sealed partial class InAppealsRepo
	{
		/// <summary>
		/// Returns one model per matched appeal row, in the order the query returns them, since no
		/// ordering is applied.
		/// </summary>
		public static async Task<InAppealVM[]> GetFor_00_NewAppealsAsync()
		{
			using (var db = DCC.Get())
			{
				// Related data is read only through the explicit projections below, so nothing is
				// loaded later when a property is accessed.
				db.DisableProxiesAndLazyLoading();
				// The empty default means a failed viewed-docs query marks every appeal as not
				// viewed instead of failing the whole load.
				var inAppealIds = new int[0];
				try
				{
					var uid = DatabaseLogic.CurrentUserId;
					inAppealIds = await db.Table_ViewedDocs.Where(e => e.UserId == uid).Select(e => e.DocId).ToArrayAsync();
				}
				catch (Exception x)
				{
					// The error is only logged, and loading goes on with the empty id list.
					Trace__Logger.Instance.Write("Получение списка просмотренных документов: " + x.GetRootMessage(), nameof(GetFor_00_NewAppealsAsync));
				}
				// All users are loaded once, and each appeal's creator is then found in memory by
				// CREATE_WHO.
				var users = await db.DB_IpoUsers.ToArrayAsync();
				// This is an inner join on IdentificationNumber, so an appeal with no status row
				// is left out, and one with several status rows appears once per row.
				var persistents = await db.Table_In_Appeals
					.Join(db.Table_AppealsStatuses, e => e.IdentificationNumber, s => s.IdentificationNumber, (e, s) => new { e, s })
					.Where(e => e.e.APPEAL_VISIBILITY != AppealVisibilityKind.Restricted && e.e.IsRegistered == false && !e.e.NonReg && e.e.OwnerOrg.Id == AppVariables.CurrentUserOrgId)
					.Select(e => new
					{
						e.e.Id,
						e.e.IdentificationNumber,
						e.e.IN_APPEAL_DATE,
						e.e.APPEAL_TYPE,
						e.e.APPEAL_KIND,
						e.e.APPEAL_CONTENT,
						e.s.StatusSO,
						e.s.StatusIPO,
						e.e.SED_REG_DATE,
						e.e.SED_REG_NUMBER,
						e.e.SenderCategory,
						SenderName = e.e.SenderName,
						RequestDataId = e.e.UserRequest.Id,
						e.e.SED_ISN,
						e.e.NonReg,
						e.e.IsRepeat,
						e.e.CREATE_DATE,
						e.e.TOPIC_CODE,
						e.e.SUBTOPIC_CODE,
						e.e.CREATE_WHO,
						e.e.RE_APPEAL_INDEX,
						e.e.RE_REASON_TYPES,
						e.e.Identical_ReAppealIndex,
						e.e.ZO_Zapros_ID,
						e.e.ZO_Otvet_ID,
						e.e.EntityKind,
						e.e.RequestLinkedAppealDownloaded,
						e.e.APPEAL_VISIBILITY,
						e.e.IsControl,
					}).ToArrayAsync();

				var models = new InAppealVM[persistents.Length];

				// These ids feed the three child queries through Contains, so each child table is
				// read in one round trip instead of once per appeal.
				var Id_s = persistents.Select(x => x.Id).ToArray();

				// FILES is projected with each letter, so files attached to letters are available
				// in the merge loop without further queries.
				var letters = await db.Table_CoverLetters.Where(f => Id_s.Contains(f.IN_APPEAL.Id)).Select(f => new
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
					f.FILES,
				}).ToArrayAsync();

				var applicants = await db.Table_Applicants.Where(f => Id_s.Contains(f.InAppeal.Id)).Select(f => new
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
				}).ToArrayAsync();

				var files = await db.Table_Appeals_Files.Where(f => Id_s.Contains(f.IN_APPEAL.Id)).
					Select(f => new
					{
						parId = f.IN_APPEAL.Id,
						f.Id,
						NAME = f.NAME,
						f.EXTENSION,
						f.SIZE,
						f.SIGNATURE,
						f.Kind,
					}).ToArrayAsync();

				// Both arrays have the same length, so this index fills every slot of models.
				var index = 0;
				foreach (var ap in persistents)
				{
					var model = new InAppealVM(ap.Id);
					model.AVK = ap.APPEAL_VISIBILITY;
					model.IdentificationNumber = ap.IdentificationNumber;
					model.InDate = ap.IN_APPEAL_DATE;
					model.SenderCategory = ap.SenderCategory;
					model.SenderName = ap.SenderName;
					model.UserRequestId = ap.RequestDataId;
					// Surrounding whitespace is trimmed, and a null content stays null.
					model.Content = ap.APPEAL_CONTENT?.Trim();
					model.AppealType = ReAppealTypes_SPR.Instance.FindByCodeUsingCache(ap.APPEAL_TYPE);
					model.AppealKind = ReAppealViewTypes_SPR.Instance.FindByCodeUsingCache(ap.APPEAL_KIND);
					model.StatusSo = ap.StatusSO;
					model.StatusIpo = ap.StatusIPO;
					model.IsRepeat = ap.IsRepeat;
					model.Isn = ap.SED_ISN;
					model.SedRegNum = ap.SED_REG_NUMBER;
					model.SedRegDat = ap.SED_REG_DATE;
					model.NonReg = ap.NonReg;
					model.DATE_IN = ap.CREATE_DATE;
					// A topic of 12 with subtopic 3 gives "12.3", and a topic of 12 with no
					// subtopic gives "12".
					model.EKOG = ap.SUBTOPIC_CODE == null ? ap.TOPIC_CODE.ToString() : $"{ap.TOPIC_CODE}.{ap.SUBTOPIC_CODE}";
					model.RE_APPEAL_INDEX = ap.RE_APPEAL_INDEX;
					model.RE_REASON_TYPES = ap.RE_REASON_TYPES;
					model.Identical_ReAppealIndex = ap.Identical_ReAppealIndex;
					model.IsControl = ap.IsControl;
					model.EntityKind = ap.EntityKind;
					model.ZaprosID = ap.ZO_Zapros_ID;
					model.OtvetID = ap.ZO_Otvet_ID;
					model.RequestLinkedAppealDownloaded = ap.RequestLinkedAppealDownloaded;

					// If no loaded user has the CREATE_WHO id, BaseUserModel receives null along
					// with the id.
					model.User = new BaseUserModel(ap.CREATE_WHO, users.FirstOrDefault(x => x.Id == ap.CREATE_WHO));
					// An appeal counts as viewed when its Id appears among the DocId values
					// recorded for the current user.
					model.Viewed = inAppealIds.Contains(model.Id);

					var applicantList = applicants.Where(f => f.parId == model.Id).ToArray();
					// Applicants are ordered by name, and the same instance goes into both the
					// source and the filtered lists.
					foreach (var applicant in applicantList.OrderBy(x => x.NAME))
					{
						var appl = new InAppealApplicantVM(applicant.Id);
						appl.IsMain = applicant.IS_SENDER_NAME;
						appl.Name = applicant.NAME;
						appl.NP = ReAdministrativeTerritories_SPR.Instance.FindBy_SOATO(applicant.TER_CODE)?.name;
						// Each code is cast and looked up only when it is present, and a lookup
						// that finds nothing leaves null, which the ?. accesses below handle.
						var street = applicant.STREET_CODE == null ? null : ReAddresses_SPR.Instance.FindByCodeUsingCache((Int32)applicant.STREET_CODE);
						var country = applicant.COUNTRY_CODE == null ? null : ReCountries_SPR.Instance.FindByCodeUsingCache((Int32)applicant.COUNTRY_CODE);
						var socCat = applicant.SOC_CATEGORY == null ? null : ReSocialGroupTypes_SPR.Instance.FindByCodeUsingCache((Int32)applicant.SOC_CATEGORY);
						var strcts = new System.Collections.Generic.List<string>();
						// With street "Main" of short type "st.", house "5" and no office, the
						// address becomes "st. Main, д. 5". Parts that are empty are skipped, so
						// no stray commas appear.
						if (!String.IsNullOrEmpty(street?.name)) strcts.Add($"{street.GetReAddressType()?.nameShort} {street.name}");
						if (!String.IsNullOrEmpty(applicant.HOUSE)) strcts.Add($"д. {applicant.HOUSE}");
						if (!String.IsNullOrEmpty(applicant.OFFICE)) strcts.Add($"кв. {applicant.OFFICE}");
						appl.Address = String.Join(", ", strcts);
						appl.PostIndex = applicant.INDEX;
						appl.Email = applicant.EMAIL;
						appl.Notice = applicant.NOTICE;
						appl.SocKat = socCat?.name;
						appl.Status = applicant.IND_STATUS?.GetDescription();
						appl.TelNo = applicant.PHONE;
						appl.UNP = applicant.UNP;
						appl.Signer = applicant.SignAppealPerson;
						appl.Country = country?.name;
						appl.OrderNo = applicant.OrderNo;

						model.SourceApplicants.Add(appl);
						model.FilteredApplicants.Add(appl);
					}

					var letterList = letters.Where(f => f.parId == model.Id).ToArray();
					foreach (var letter in letterList)
					{
						var fileModel = new InAppealTransmittalLetterVM(letter.Id);
						fileModel.Date = letter.Date;
						fileModel.OrgFromFullName = letter.OrgFromFullName;
						fileModel.OrgToFullName = letter.OrgToFullName;
						fileModel.Person = letter.Person;
						fileModel.LetterId = letter.LetterId;
						fileModel.Text = letter.Text;
						fileModel.FilesCnt = letter.FilesCnt;

						model.TransmittalLetters.Add(fileModel);
					}
					// IsSopr is set when the appeal has at least one cover letter.
					model.IsSopr = model.TransmittalLetters.Any();

					var fls = files.Where(f => f.parId == model.Id);
					foreach (var file in fls)
					{
						var fileModel = new InAppealFileVM(file.Id, file.Kind);
						fileModel.Name = file.NAME + file.EXTENSION;
						// Sizes under 1024 are kept as they are, and larger ones are divided by
						// 1024 with integer division, so 500 stays 500 and 5000 becomes 4.
						fileModel.Length = file.SIZE < 1024 ? file.SIZE : (file.SIZE / 1024);
						fileModel.Signer = file.SIGNATURE?.CERTIFICATE_OWNER;
						fileModel.EdsStatus = file.SIGNATURE?.CheckDetails;
						fileModel.AssociatedIcon = IconManager.GetIcon(fileModel.Name);

						model.Files.Add(fileModel);
					}

					// Files from cover letters are added after the appeal's own files, in the same
					// Files list.
					foreach (var letter in letterList)
					{
						foreach (var file in letter.FILES)
						{
							var fileModel = new InAppealFileVM(file.Id, file.Kind);
							fileModel.Name = file.NAME + file.EXTENSION;
							fileModel.Length = file.SIZE < 1024 ? file.SIZE : (file.SIZE / 1024);
							fileModel.Signer = file.SIGNATURE?.CERTIFICATE_OWNER;
							fileModel.EdsStatus = file.SIGNATURE?.CheckDetails;
							fileModel.AssociatedIcon = IconManager.GetIcon(fileModel.Name);

							model.Files.Add(fileModel);
						}
					}

					models[index] = model;
					++index;
				}

				// The returned array has one entry per matched appeal and is empty when none
				// match.
				return models ?? new InAppealVM[0];
			}
		}
	}
}
