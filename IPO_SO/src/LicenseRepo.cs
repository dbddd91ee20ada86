/*
 * Stores the application license and applies it to the organization table. GetLicenseKey decrypts
 * the first stored key and data pair. SetLicense writes the new key and data into one license row
 * inside a transaction, first locking every organization. It then unlocks organizations the
 * license lists, creates unknown ones, and flags user limits. Organizations the license omits lose
 * their users. Only after commit is the in-memory license replaced; any error rolls back, is shown
 * and logged, and yields false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EdExtensions;
using IPO_SO_Loggers;
using IPO_SO_Persistent;

namespace IPO_SO
{
	internal static class LicenseRepo
	{
		public static AppLicense GetLicenseKey()
		{
			AppLicense outItem = null;
			using (IpoContext db = DCC.Get())
			{
				var enc = db.Table_IPO_Licenses.Take(1).Select(x => new { Key = x.Key, Data = x.Data }).FirstOrDefault();

				// With no license row, enc is null, so both arguments are null.
				outItem = LicManager.Decrypt(enc?.Key, enc?.Data);
			}
			return outItem;
		}

		public static bool SetLicense(AppLicense newLicense)
		{
			bool outItem = false;

			try
			{
				using (IpoContext db = DCC.Get())
				using (var transaction = db.Database.BeginTransaction())
				{
					try
					{
						// Only one license row is kept: the first existing row is overwritten,
						// otherwise a new one is created.
						var licObj = db.Table_IPO_Licenses.FirstOrDefault() ?? db.CreateInContext<DB_IpoLicense>();
						licObj.Key = newLicense.Key;
						licObj.Data = newLicense.Data;

						List<DB_Organization> lstDbOrg = db.DB_Organizations.Include("Users").ToList();
						// Every organization starts locked, so any organization not matched below
						// stays locked.
						lstDbOrg.ForEach(x => x.LockFlag = true);
						lstDbOrg.ForEach(x => x.LockFlagUser = true);

						foreach (IPO_SO_Picks.LicOrgInfo orgInLic in newLicense.Pelf.Items)
						{
							// A match needs both the name, ignoring case, and the same client id;
							// otherwise AddNewOrg creates a new organization.
							DB_Organization orgInDb = lstDbOrg.FirstOrDefault(x => x.OrgName.EqualsIgnoreCase(orgInLic.orgName) && x.SoClientId == orgInLic.clientId);

							if (orgInDb == null)
							{
								AddNewOrg(db, orgInLic);
							}
							else
							{
								orgInDb.LockFlag = false;

								int licUsers = 0;
								if (orgInLic.IsSameOrg())
									licUsers = orgInLic.usersCount; // Свои пользователи по родительской организации		
								else
									licUsers = newLicense.Pelf.GetUsersCount(orgInLic.clientId);  // Пользователи по головному ИПО                            

								var dbUsers = DB_Organization_Repo.GetActiveUsersWithParentsCount(orgInLic.clientId);
								// For example, 12 active users against 10 licensed locks this
								// organization and every one sharing its ParentClientId,
								// deactivating their users.
								if (dbUsers > licUsers)
								{
									orgInDb.LockFlagUser = true;
									orgInDb.Users.ForEach(x => x.IsDeleted = true); // Делаем не активными импортированных пользователей                                    

									// Для головных - все экземпляры ПО
									var lstCorrespond = db.DB_Organizations.Include("Users").Where(x => x.ParentClientId == orgInDb.ParentClientId).ToList();
									foreach (DB_Organization d in lstCorrespond)
									{
										d.LockFlagUser = true;
										d.Users.ForEach(x => x.IsDeleted = true);
									}
								}
								else
									orgInDb.LockFlagUser = false;
							}
							// Saving per item stays inside the transaction, so a later failure
							// still undoes it.
							db.SaveChanges();
						}

						foreach (DB_Organization org in lstDbOrg)
						{
							// These organizations are already locked above; here their users are
							// also deactivated.
							if (!newLicense.Pelf.Items.Any(x => x.clientId == org.SoClientId && x.orgName.EqualsIgnoreCase(org.OrgName)))
							{
								org.LockFlag = true;
								org.Users.ForEach(x => x.IsDeleted = true); // Делаем не активными всех пользователей
							}
						}
						db.SaveChanges();

						// Добавляем запись в лог активации новой лицензии
						DB_UserLog_Repo_Wrapper.Add(db, "Активирована лицензия [" + newLicense.Key + "]", UserLogKind.Info);

						transaction.Commit();

						// Проверка совпадения настроек clientId. Если нет, то приводим к стандартизации
						SettingsChecker.FindAndGetClientId(db, DatabaseLogic.CurrentUserId);

						LicManager.AL = newLicense;
						outItem = true;
					}
					catch
					{
						// Rethrowing lets the outer handler report the error and return false.
						transaction.Rollback();
						throw;
					}
				}
			}
			catch (Exception ex)
			{
				ex.GetRootMessage().ShowError("Ошибка при сохранении лицензии");
				Trace__Logger.Instance.Write(ex, "Ошибка при сохранении лицензии");
			}

			return outItem;
		}

		private static void AddNewOrg(IpoContext db, IPO_SO_Picks.LicOrgInfo loi)
		{
			// The new organization is not in lstDbOrg, so the later loop over lstDbOrg does not
			// lock it.
			var d = db.CreateInContext<DB_Organization>();
			d.OrgName = loi.orgName;
			d.SoClientId = loi.clientId;
			d.ParentClientId = loi.parentClientId;
			d.LockFlag = false;
			d.LockFlagUser = false;
		}
	}
}
