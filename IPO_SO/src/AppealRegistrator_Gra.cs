/*
 * Registers a citizen's appeal as a card. It picks the sender's personal details and resolves a
 * citizen record. It then creates the card through the base class and adds links and, optionally,
 * a blank address entry. The static link fields on CitizenHelper are reset before the citizen
 * lookup and read after the card is created, so the lookup must run between those two points.
 */
using System;
using System.Security.Cryptography;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using VeldeLin;
using IPO_SO_Shared;
using EdDelo;
using IPO_SO_Loggers;
using System.Threading.Tasks;
using IPO_SO_Persistent;
using System.Data.Entity;
using IPO_SO_Picks;

namespace IPO_SO
{
	internal sealed class AppealRegistrator_Gra : AppealRegistratorBase
	{


		public async Task<AddedRc> RegisterAsync(SO_Appeal ap, InAppealVM incomeAppeal, 
			int aIsCollective, int aIsAnonim, bool regByUser, bool addSoAddr, FillGroupAndCardResult figa)
		{
			Trace__Logger.Instance.Write("Регистрация обращения " + ap.AppealDetails.IdentificationNumber + " от гражданина...", "RegisterAsync");

			SO_IndividualDetailsData detailsData = null;
			// For an individual sender the details come straight from the appeal. For a collective
			// appeal, the main applicant's OrderNo indexes CollectiveDetails. Any other category,
			// or a collective appeal with no main applicant, leaves detailsData null.
			switch (ap.SenderCategory)
			{
				case AppealSenderCategoryKind.Физическое_или_должностное_лицо:
					detailsData = ap.IndividualDetails;
					break;
				case AppealSenderCategoryKind.Коллективное:
					var mainZay = incomeAppeal.FilteredApplicants.FirstOrDefault(x => x.IsMain);
					if (mainZay != null)
					{
						detailsData = ap.CollectiveDetails[mainZay.OrderNo];
					}

					break;
			}

			// These are reset before the lookup so that link ids from an earlier registration are
			// not attached to this card; AddLinksAsync reads them after the card exists.
			CitizenHelper.IsnsForPovtLink = new int[0];
			CitizenHelper.PovtLinkIsn = -1;

			

			// A citizen id already set on the appeal skips the lookup entirely.
			int? citizenIsn = ap.CustomCitizenIsn;
			if(citizenIsn == null) citizenIsn = await CitizenHelper.GetCitizen(detailsData, ap.AppealDetails.AppealType == (int)AppealTypeKind.Anonymous);

			// Only anonymous appeals may go on without a citizen. Any other category returns null
			// here and no card is created.
			if(ap.SenderCategory != AppealSenderCategoryKind.Анонимное && citizenIsn == null) return null;
			
			var addedRc = await AddAppealRcAsync(ap, incomeAppeal, SoOperationKind.Раскладка, "",
				null, citizenIsn, 
				aIsCollective, aIsAnonim, regByUser, figa);

			if (addedRc != null)
			{
				//Добавление связанных ссылок
				await AddLinksAsync(addedRc.Isn, CitizenHelper.IsnsForPovtLink, CitizenHelper.PovtLinkIsn, true);
				Trace__Logger.Instance.Write("ОК, isn:" + addedRc.Isn, "RegisterAsync");

				if (addSoAddr)
					//указывает куда надо 
					await SentAddrHelper.AddBlankSoAddrToRcAsync(addedRc.Isn, figa.CardDue);
			}

			return addedRc;
		}
	}
}
