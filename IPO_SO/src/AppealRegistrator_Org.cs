/*
 * Registers an appeal or an inter-agency request from an organisation as a card. RegisterAsync
 * chooses the path by the document group's card kind. Incoming-document groups go through
 * RegisterAsIncomeAsync, which finds the organisation by full name in the document system
 * directory (creating it when absent) and passes its code as the correspondent. Letter groups go
 * through RegisterAsLetterAsync, which resolves a citizen record instead. A second
 * RegisterAsIncomeAsync overload does the same organisation lookup for an InZoModel and creates
 * the card through AddZoRcAsync. Each path can end by adding a blank address entry to the new
 * card.
 */
using System;
using System.Security.Cryptography;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using VeldeLin;
using IPO_SO_Shared;
using EdDelo;
using IPO_SO_Loggers;
using System.Threading.Tasks;
using IPO_SO_Persistent;
using System.Data.Entity;
using EdExtensions;
using IPO_SO_Picks;

namespace IPO_SO
{
	internal sealed class AppealRegistrator_Org : AppealRegistratorBase
	{




		public async Task<AddedRc> RegisterAsync(SO_Appeal ap, InAppealVM incomeAppeal, 
			int aIsCollective, int aIsAnonim, bool manual, bool addSoAddr, FillGroupAndCardResult figa)
		{
			Trace__Logger.Instance.Write("Регистрация обращения " + ap.AppealDetails.IdentificationNumber + " от организации...", "RegisterAsync");
			// Any card kind other than incoming documents or letters is logged and thrown, so the
			// document group must be configured as one of those two.
			switch (figa.DocGroup.RcKind)
			{
				case RcType.доки_под_запись:
					return await RegisterAsIncomeAsync(ap, incomeAppeal, 
						aIsCollective, aIsAnonim, manual, addSoAddr, figa);
				case RcType.письма:
					return await RegisterAsLetterAsync(ap, incomeAppeal, 
						aIsCollective, aIsAnonim, manual, addSoAddr, figa);
				default:
					string ermma = "Тип РК у группы документов " + figa.DocGroup.Name + " должен быть 'Письмо' или 'Входящие'.";
					Trace__Logger.Instance.Write(ermma, "RegisterAsync");
					throw new Exception(ermma);
			}
		}

		public async Task<AddedRc> RegisterAsIncomeAsync(SO_Appeal ap, InAppealVM incomeAppeal, 
			int aIsCollective, int aIsAnonim, bool manual, bool addSoAddr, FillGroupAndCardResult figa)
		{
			var led = ap.LegalEntityDetails;
			var orgs = await Hatiko.CurrentProvider.GetOrganizationListV2Async(Trace__Logger.Instance,
				SearchCondition.полное_название, led.OrgFullName, false, "RegisterAsIncomeAsync");
			#region CreateOrgIfNeed
			// The name lookup must yield exactly one organisation. Zero triggers creation and
			// falls through to case 1, which throws if creation still returned none. Two or more
			// throw, listing the duplicate names separated by a semicolon and a line break.
			switch (orgs.Count)
			{
				case 0:
					orgs = await CreateOrganizationOrContactAsync(led.OrgFullName, led.UNP, led.Email, led.Address?.PostIndex ?? string.Empty, led.Address);
					goto case 1;
				case 1:
					if (orgs.Count == 0)
						throw new Exception("Регистрация не может быть выполнена. Не удалось добавить организацию '" + led.OrgFullName + "' в справочник организаций в СЭД.");
					break;
				default:
					throw new Exception("Регистрация не может быть выполнена. Устраните дублирование представителей СМДО в справочнике организаций СЭД. Следующие организации имеют одинаковый код СМДО (" + led.OrgFullName + "):" + Environment.NewLine + Environment.NewLine + string.Join(";\r\n", orgs.Select(x => x.Name)));
			}
			#endregion
			var org_corr = orgs.Count > 0 ? orgs[0] : null;
			int? citizenIsn = null;
			// The organisation's code becomes the correspondent and the signing person's full
			// name, when present, is passed along; no citizen is attached.
			var addedRc = await AddAppealRcAsync(ap, incomeAppeal, SoOperationKind.Раскладка, org_corr.DCode, ap.LegalEntityDetails.SignAppealPerson?.GetFio(), citizenIsn, 
							aIsCollective, aIsAnonim, manual, figa);


			// A null card is only logged; the caller receives null.
			if (addedRc != null)
			{
				if (org_corr != null)
					if (addSoAddr)

						// указывает куда надо 
						await SentAddrHelper.AddBlankSoAddrToRcAsync(addedRc.Isn, figa.CardDue);
			}
			else
				Trace__Logger.Instance.Write("РК не создана", "RegisterAsIncomeAsync");

			return addedRc;
		}






		// 2  (для InZoModel)
		public async Task<AddedRc> RegisterAsIncomeAsync(bool isResp, InZoModel ap, FillGroupAndCardResult figa, int aIsCollective, int aIsAnonim, bool addSoAddr, bool addLink, bool isZapros)
		{
			// Sender fields come from the InZoModel rather than from the appeal's legal entity
			// details.
			var sender = ap.sender;
			var orgs = await Hatiko.CurrentProvider.GetOrganizationListV2Async(Trace__Logger.Instance,
				SearchCondition.полное_название, sender.fullNameRus, false, "RegisterAsIncomeAsync");

			#region CreateOrgIfNeed
			// The same one-organisation rule applies as in the overload above, but a newly created
			// organisation gets an empty email, an empty post index and no address.
			switch (orgs.Count)
			{
				case 0:
					orgs = await CreateOrganizationOrContactAsync(sender.fullNameRus, sender.unp, string.Empty, string.Empty, null);
					goto case 1;
				case 1:
					if (orgs.Count == 0)
						throw new Exception("Регистрация не может быть выполнена. Не удалось добавить организацию '" + sender.fullNameRus + "' в справочник организаций в СЭД.");
					break;
				default:
					throw new Exception("Регистрация не может быть выполнена. Устраните дублирование представителей СМДО в справочнике организаций СЭД. Следующие организации имеют одинаковый код СМДО (" + sender.fullNameRus + "):" + Environment.NewLine + Environment.NewLine + string.Join(";\r\n", orgs.Select(x => x.Name)));
			}
			#endregion
			var org_corr = orgs.Count > 0 ? orgs[0] : null;
			int? citizenIsn = null;

			// The registration number and id apply to request cards and requestId to response
			// cards. isResp and isZapros tell AddZoRcAsync which of them to use.
			var addedRc = await AddZoRcAsync(
				isResp,
				ap.appealRegNumber.ToString(), // for ZAP
				ap.id.ToString(), // for ZAP
				ap.requestId?.ToString(), // for RESP
				ap.content, // cont
				figa,
				org_corr.DCode,
				ap.signerInfo,
				citizenIsn, aIsCollective,
				aIsAnonim, addLink, isZapros
				);


			if (addedRc != null)
			{
				if (org_corr != null)
					if (addSoAddr)

						// указывает куда надо 
						await SentAddrHelper.AddBlankSoAddrToRcAsync(addedRc.Isn, figa.CardDue);
			}
			else
				Trace__Logger.Instance.Write("РК не создана", "RegisterAsIncomeAsync");

			return addedRc;
		}




		private async Task<AddedRc> RegisterAsLetterAsync(SO_Appeal ap, InAppealVM incomeAppeal, 
			int aIsCollective, int aIsAnonim, bool manual, bool addSoAddr, FillGroupAndCardResult figa)
		{
			AddedRc addedRc = null;

			// These are reset before the lookup so stale link ids from a previous registration are
			// not added; AddLinksAsync reads them once the card exists.
			CitizenHelper.IsnsForPovtLink = new int[0];
			CitizenHelper.PovtLinkIsn = -1;
			
			var citIsn = await CitizenHelper.GetCitizen(ap.LegalEntityDetails);
			// When no citizen is found, no card is created and null is returned without a log
			// entry.
			if (citIsn != null)
			{
				addedRc = await AddAppealRcAsync(ap, incomeAppeal, SoOperationKind.Раскладка, null, null, citIsn, 
					aIsCollective, aIsAnonim, manual, figa);

				if (addedRc != null)
				{
					//Добавление связанных ссылок
					await AddLinksAsync(addedRc.Isn, CitizenHelper.IsnsForPovtLink, CitizenHelper.PovtLinkIsn, true);

					if (addSoAddr)
						//указывает куда надо
						await SentAddrHelper.AddBlankSoAddrToRcAsync(addedRc.Isn, figa.CardDue);
				}
				else
					Trace__Logger.Instance.Write("РК не создана", "RegisterAsLetterAsync");
			}
			
			return addedRc;
		}

		/// <summary>
		/// Returns the directory entries matching the full name after making sure one exists. When
		/// none is found, it builds the city, note and address from adr, inserts the organisation
		/// under the configured vertex code and searches again by name. When a match exists and is
		/// not marked deleted, it simply searches again. A deleted match throws so the user
		/// restores it first.
		/// </summary>
		private async Task<List<OrganizModel>> CreateOrganizationOrContactAsync(
			string orgFullName,
			string unp,
			string email, string postIndex, SO_Address adr)
		{

			List<OrganizModel> result = new List<OrganizModel>();

			// создадим организацию
			var organizList = await Hatiko.CurrentProvider.GetOrganizationListV2Async(Trace__Logger.Instance,
				SearchCondition.полное_название, orgFullName, false, "CreateOrganizationOrContactAsync");
			if (organizList.Count == 0)
			{
				string vertexCode = OrgSettingsInDB.NewOrgVertexDCode;

				string fullAddr = adr?.GetFullDecodedAddress();
				string city = null;
				string note = null;
				if (adr != null)
				{
					// An unknown country code is an error, not a skip; a found country is written
					// into the note as [КОД:value].
					if (adr.CountryCode != null)
					{
						var cou= ReCountries_SPR.Instance.FindByCodeUsingCache((int)adr.CountryCode);
						if (cou == null) throw new Exception(string.Format("Страна с кодом {0} не найдена в справочнике.", adr.CountryCode));
						note = string.Format("[КОД:{0}]",cou);
					}

					// The city is built from the locality type's short name and the territory
					// name, looked up by SOATO code. An unmatched code leaves city null.
					if (!string.IsNullOrEmpty(adr.AdministrativeTerritoryCode))
					{
						var adm = ReAdministrativeTerritories_SPR.Instance.FindBy_SOATO(adr.AdministrativeTerritoryCode);
						if (adm != null)
							city = adm.GetReLocalityType()?.nameShort + " " + adm.name;
					}

					fullAddr = string.Join(", ", new[] { adr.GetFullDecodedAddress() });
				}

				// сохранение в БД
				var insertedOrgData = await Hatiko.CurrentProvider.StoredProcedures.SaveOrganizWebAsync
					(
						"I", 0, null, vertexCode, orgFullName, orgFullName, city, postIndex, fullAddr,
						note, unp, null,
						email
					);


				// An Item1 of zero from the save procedure is treated as failure and stops the
				// registration.
				if (insertedOrgData.Item1 == 0) throw new Exception("Регистрация не добавилась, обратитесь к разработчику.");
				var orgsF = await Hatiko.CurrentProvider.GetOrganizationListV2Async(Trace__Logger.Instance,
					SearchCondition.полное_название, orgFullName, false, "CreateOrganizationOrContactAsync");
				result.AddRange(orgsF);
			}
			else
			{
				// Only the first match's Deleted flag is checked.
				if (organizList[0].Deleted)
				{
					throw new Exception("Регистрация не может быть выполнена. \"" + organizList[0].Name + "\" логически удалена в справочнике организаций СЭД. Восстановите организацию и повторите регистрацию документа.");
				}
				else
				{
					var orgsF = await Hatiko.CurrentProvider.GetOrganizationListV2Async(Trace__Logger.Instance,
						SearchCondition.полное_название, orgFullName, false, "CreateOrganizationOrContactAsync");
					result.AddRange(orgsF);
				}
			}

			Trace__Logger.Instance.Write("Добавление организации в СЭД...OK", "CreateOrganizationOrContactAsync");

			return result;
		}

	}
}
