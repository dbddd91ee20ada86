/*
 * Finds incoming and outgoing appeals created in a date range for chosen organisations, sums the
 * file content they still store, then wipes or deletes them. FindDataToCleanAsync fills
 * ItemsToClean and SizeToClean. CleanByMonthAsync then reads those items by Kind and runs all work
 * in one transaction through Annihilate_InAppeal, Annihilate_OutAppeal and RemoveFiles. With
 * CleanKind.All, rows and their dependents are removed; with other kinds only FILE_CONTENT is set
 * to NULL and the rows stay.
 */
namespace IPO_SO_Persistent
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Threading.Tasks;
	using System.Data.Entity;
	using System.Security.Principal;
	using System.Text;
	using IPO_SO_Loggers;
	using EdExtensions;
	using IPO_SO_Shared;

	public sealed class Cleaner: IDisposable
	{
		/// <summary>
		/// Journal of the current CleanByMonthAsync run. It is cleared at the start of that run,
		/// filled there and in RemoveFiles, and logged only after commit, so a rolled-back run's
		/// text is never logged.
		/// </summary>
		StringBuilder _sb;

		/// <summary>
		/// Result of the last FindDataToCleanAsync; a successful CleanByMonthAsync consumes it and
		/// then clears it.
		/// </summary>
		public List<ItemToClean> ItemsToClean { get; private set; }
		/// <summary>
		/// Total bytes of non-null file content found by the last search, including items the
		/// CleanKind filter kept out of the list.
		/// </summary>
		public long SizeToClean { get; private set; }


		public Cleaner()
		{
			ItemsToClean = new List<ItemToClean>();
			_sb = new StringBuilder(); 
		}

		public void Dispose()
		{
			_sb.Clear();
		}



		#region FindDataToCleanAsync
		/// <summary>
		/// Both date bounds are inclusive. SizeToClean is assigned only after both loops finish, so
		/// an exception leaves it 0 with ItemsToClean partly filled.
		/// </summary>
		public async Task  FindDataToCleanAsync(DateTime dt1, DateTime dt2, int[] orgIds, CleanKind cleanKind  )
		{
			ItemsToClean.Clear();
			SizeToClean = 0;
			long s_in = 0;
			long s_out = 0;
			using (IpoContext db = DCC_UNSAFE.Get())
			{
				long subSize = 0;
				// Incoming appeals must be registered or marked NonReg and owned by an
				// organisation in orgIds. Files is loaded eagerly for the size sum.
				var insArr = await db.Table_In_Appeals.Include(nameof(DB_InAppeal.Files)).Where(x => (x.IsRegistered || x.NonReg) && x.CREATE_DATE >= dt1 && x.CREATE_DATE <= dt2 && x.OwnerOrg != null && orgIds.Contains(x.OwnerOrg.Id)).ToArrayAsync();
				foreach (DB_InAppeal item in insArr)
				{
					subSize = 0;
					// RcInfo is "-" only when both the number and the date are missing; number 15
					// dated 3 Feb 2020 gives "№ 15 от 03.02.2020".
					ItemToClean rcv = new ItemToClean(item.Id, ObjToDeleteKind.InAppeal, item.CREATE_DATE, item.OwnerOrg?.OrgName, (string.IsNullOrEmpty(item.SED_REG_NUMBER) && item.SED_REG_DATE == null) ? "-" : $"№ {item.SED_REG_NUMBER} от {(item.SED_REG_DATE?.ToString("dd.MM.yyyy"))}");
					rcv.IdNumber = item.IdentificationNumber;
					// Only the first cover letter linked to the appeal is counted; when there is
					// none, an empty list adds nothing.
					List<DB_AppealFile> coverLettersFiles = db.Table_CoverLetters.FirstOrDefault(x => x.IN_APPEAL != null && x.IN_APPEAL.Id == item.Id)?.FILES ?? new List<DB_AppealFile>();
					// Sizes come from SIZE, and only files whose content is still present count,
					// so already wiped files add 0.
					subSize += coverLettersFiles.Where(x => x.FILE_DATA.FILE_CONTENT != null).Sum(x => x.SIZE);
					List<DB_AppealFile> wdFiles = item.APPEAL_WD?.Files ?? new List<DB_AppealFile>();
					subSize += wdFiles.Where(x => x.FILE_DATA.FILE_CONTENT != null).Sum(x => x.SIZE);
					subSize += item.Files.Where(x => x.FILE_DATA.FILE_CONTENT != null).Sum(x => x.SIZE);

					// All lists every appeal, NotEmpty lists only those with content left, and any
					// other kind lists none. The size is added to the total in every case.
					if (cleanKind == CleanKind.All || (cleanKind == CleanKind.NotEmpty && subSize > 0))
					{
						ItemsToClean.Add(rcv);
					}

					s_in += subSize;
				}

				var outsArr = await db.Table_Out_Appeals.Where(x => x.CREATE_DATE >= dt1 && x.CREATE_DATE <= dt2&& x.OwnerOrg != null && orgIds.Contains(x.OwnerOrg.Id)).ToArrayAsync();
				for (int i = 0; i < outsArr.Length; i++)
				{
					var item = outsArr[i];
					subSize = 0;
					// Here only an empty number gives "-"; the date is formatted unchecked.
					ItemToClean rcv = new ItemToClean(item.Id, ObjToDeleteKind.OutAppeal, item.CREATE_DATE, item.OwnerOrg?.OrgName, string.IsNullOrEmpty(item.SedRegNumber)? "-": $"№ {item.SedRegNumber} от {(item.SedRegDate.ToString("dd.MM.yyyy"))}");
					rcv.IdNumber = item.IdentificationNumber;
					rcv.SentOperation = item.SoOperation.GetCaption();

					List<DB_AppealFile> coverLettersFiles = db.Table_CoverLetters.FirstOrDefault(x => x.OUT_APPEAL != null && x.OUT_APPEAL.Id == item.Id)?.FILES ?? new List<DB_AppealFile>();
					subSize += coverLettersFiles.Where(x => x.FILE_DATA?.FILE_CONTENT != null).Sum(x => x.SIZE);

					if (item.REASON_FILE?.FILE_DATA?.FILE_CONTENT!= null) 
						subSize += item.REASON_FILE.SIZE;
					if (cleanKind == CleanKind.All || (cleanKind == CleanKind.NotEmpty && subSize > 0))
					{
						ItemsToClean.Add(rcv);
					}
					s_out += subSize;
				}
				SizeToClean = s_in + s_out;
			}
		}
		#endregion FindDataToCleanAsync



		#region CleanByMonthAsync
		/// <summary>
		/// Needs a prior FindDataToCleanAsync. Returns how many appeals and lost files were
		/// processed: 3 incoming, 2 outgoing and 1 lost file give 6. Ids no longer found are
		/// skipped and not counted. Any failure rolls back every change of the run and throws.
		/// </summary>
		public async Task<int> CleanByMonthAsync(CleanKind cleanKind)
		{
			// Ids are split by Kind before the database is opened. MisFile items, which
			// FindDataToCleanAsync never creates, are always removed with CleanKind.All.
			int[] insIds = ItemsToClean.Where(x => x.Kind == ObjToDeleteKind.InAppeal).Select(x => x.Id).ToArray();
			int[] outsIds = ItemsToClean.Where(x => x.Kind == ObjToDeleteKind.OutAppeal).Select(x => x.Id).ToArray();
			int[] misFilesIds = ItemsToClean.Where(x => x.Kind == ObjToDeleteKind.MisFile).Select(x => x.Id).ToArray();

			int result = 0;

			_sb.Clear();
			using (IpoContext db = DCC_UNSAFE.Get())
			{
				// The direct SQL in RemoveFiles and in the user-request cleanup also runs inside
				// this transaction, because Entity Framework uses the transaction begun on
				// Database for those commands.
				using (var tr = db.Database.BeginTransaction())
				{
					// These includes let Annihilate_InAppeal reach the files, applicants, linked
					// APPEAL_WD appeal, signature and user request.
					foreach (DB_InAppeal inAppeal in await db.Table_In_Appeals.Include(nameof(DB_InAppeal.Files)).Include(nameof(DB_InAppeal.Applicants)).Include(nameof(DB_InAppeal.APPEAL_WD)).Include(nameof(DB_InAppeal.Signature)).Include(nameof(DB_InAppeal.UserRequest))
						.Where(x => insIds.Contains(x.Id)).ToArrayAsync())
					{
						try
						{
							_sb.AppendLine($"Вх. обр. id:{inAppeal.Id}, СО:{inAppeal.IdentificationNumber}, получено:{inAppeal.CREATE_DATE}");
							Annihilate_InAppeal(db, inAppeal, cleanKind);
							await db.SaveChangesAsync();
							_sb.AppendLine($"Обработка документа завершена успешно");
							result++;
						}
						catch (Exception ex)
						{
							// This undoes all appeals done so far, not just this one. The new
							// exception carries only the root message, without the original as
							// inner exception.
							tr.Rollback();
							throw new Exception($"Ошибка при удалении данных входящего обращения (id {inAppeal.Id}). Изменения не произведены. {ex.GetRootMessage()}");
						}
					}
					foreach (DB_OutAppeal outAppeal in await db.Table_Out_Appeals.Include(nameof(DB_OutAppeal.Files)).Include(nameof(DB_OutAppeal.REASON_FILE)).Include(nameof(DB_OutAppeal.UserRequest)).Where(x => outsIds.Contains(x.Id)).ToArrayAsync())
					{
						try
						{
							_sb.AppendLine($"Исх. документ id:{outAppeal.Id}, №{outAppeal.SedRegNumber} от{outAppeal.SedRegDate:dd.MM.yyyy}, СО:{outAppeal.IdentificationNumber}, отправлено:{outAppeal.SentDate}");
							Annihilate_OutAppeal(db, outAppeal, cleanKind);
							await db.SaveChangesAsync();
							_sb.AppendLine($"Обработка документа завершена успешно");
							result++;
						}
						catch (Exception ex)
						{
							tr.Rollback();
							throw new Exception($"Ошибка при удалении данных исходящего обращения (id {outAppeal.Id}). Изменения не произведены. {ex.GetRootMessage()}");
						}
					}
					var misFiles = await db.Table_Appeals_Files.Where(x => misFilesIds.Contains(x.Id)).ToListAsync();
					try
					{
						foreach (var mf in misFiles)
							_sb.AppendLine($"Удалён потерянный файл id:{mf.Id}");
						RemoveFiles(db, misFiles, CleanKind.All);
						await db.SaveChangesAsync();
						result += misFiles.Count;
					}
					catch (Exception ex)
					{
						tr.Rollback();
						throw new Exception($"Ошибка при удалении потерянных файлов. Изменения не произведены. " + ex.GetRootMessage());
					}
					tr.Commit();
					CleanerLogger.Instance.Write(_sb.ToString(),"CleanByMonthAsync");
				}
			}
			// Reached only on success, so after a failure the same items can be retried.
			ItemsToClean.Clear();
			return result;
		}
		#endregion CleanByMonthAsync



		#region Annihilate_InAppeal
		/// <summary>
		/// Under All, dependents are removed before the appeal itself. With other kinds, only the
		/// file contents of the cover letters, the appeal's own files and the linked appeal are
		/// wiped.
		/// </summary>
		private void Annihilate_InAppeal(IpoContext db, DB_InAppeal inAppeal, CleanKind cleanKind)
		{
			#region Вычистить AppealStatuses
			if (cleanKind == CleanKind.All)
			{
				// Matching is by IdentificationNumber, so every status row sharing that number
				// goes.
				var statuses = db.Table_AppealsStatuses.Where(x => x.IdentificationNumber == inAppeal.IdentificationNumber).ToArray();
				db.Table_AppealsStatuses.RemoveRange(statuses);
			}
			#endregion Вычистить AppealStatuses
			#region Вычистить ControlOrg
			if (cleanKind == CleanKind.All)
			{
				var controlOrgs = db.Table_ControlOrgs.Where(x => x.InAppealId == inAppeal.Id).ToArray();
				db.Table_ControlOrgs.RemoveRange(controlOrgs);
			}
			#endregion Вычистить ControlOrg
			#region Вычистить ViewedRcs
			if (cleanKind == CleanKind.All)
			{
				var rcsViewed = db.Table_ViewedDocs.Where(x => x.DocId == inAppeal.Id).ToArray();
				db.Table_ViewedDocs.RemoveRange(rcsViewed);
			}
			#endregion Вычистить ViewedDocs
			#region Вычистить CoverLetters
			var coverLetters = db.Table_CoverLetters.Where(x => x.IN_APPEAL != null && x.IN_APPEAL.Id == inAppeal.Id).ToArray();
			foreach (var cl in coverLetters)
			{
				// RemoveFiles wipes content under any kind; the cover letter rows themselves are
				// removed only under All.
				RemoveFiles(db, cl.FILES, cleanKind);
			}
			if (cleanKind == CleanKind.All) db.Table_CoverLetters.RemoveRange(coverLetters);
			#endregion Вычистить CoverLetters
			#region Вычистить сопроводительные файлы
			RemoveFiles(db, inAppeal.Files, cleanKind);
			#endregion Вычистить сопроводительные файлы
			#region Вычистить Signature
			if (cleanKind == CleanKind.All)
			{
				if (inAppeal.Signature != null) db.Table_Signatures.Remove(inAppeal.Signature);
			}
			#endregion Вычистить Signature
			#region Вычистить AppealWD
			// APPEAL_WD is another incoming appeal handled by this same method, so under All it is
			// deleted too.
			if (inAppeal.APPEAL_WD!=null)
			{
				Annihilate_InAppeal(db, inAppeal.APPEAL_WD, cleanKind);
			}
			#endregion Вычистить AppealWD
			#region Вычистить Applicants
			if (cleanKind == CleanKind.All)
			{
				var apls = db.Table_Applicants.Where(x => x.InAppeal!= null && x.InAppeal.Id == inAppeal.Id).ToArray();
				db.Table_Applicants.RemoveRange(apls);
			}
			#endregion Вычистить Applicants
			#region Вычистить UserRequest
			if (cleanKind == CleanKind.All)
			{
				if (inAppeal.UserRequest != null)
				{
					// The data id is read straight from USER_REQUEST and DATA is nulled by SQL.
					// The tracked data row, if found, is then marked for removal, followed by the
					// request.
					int[] dataIds = db.Database.SqlQuery<int>("select REQUEST_DATA_Id from USER_REQUEST where id={0}", inAppeal.UserRequest.Id).ToArray() ?? new int[0];
					foreach (int dataId in dataIds)
					{
						db.Database.ExecuteSqlCommand("update USER_REQUEST_DATA set DATA=NULL where Id={0}", dataId);
						var rd = db.Table_Users_Requests_Datas.FirstOrDefault(x => x.Id == dataId);
						if (rd != null) db.Table_Users_Requests_Datas.Remove(rd);
					}
					db.Table_User_Requests.Remove(inAppeal.UserRequest);
				}
			}
			#endregion Вычистить UserRequest
			#region Вычистить InAppeal
			if (cleanKind == CleanKind.All)
			{
				db.Table_In_Appeals.Remove(inAppeal);
			}
			#endregion Вычистить InAppeal
		}
		#endregion Annihilate_InAppeal


		/// <summary>
		/// Outgoing counterpart of Annihilate_InAppeal. Under other kinds than All, only the stored
		/// content of cover letters and the reason file is wiped.
		/// </summary>
		private void Annihilate_OutAppeal(IpoContext db, DB_OutAppeal outAppeal, CleanKind cleanKind)
		{
			#region Вычистить Adresats
			if (cleanKind == CleanKind.All)
			{
				var adrs = db.Table_OutAdresats.Where(x => x.OutAppeal!=null && x.OutAppeal.Id == outAppeal.Id).ToArray();
				db.Table_OutAdresats.RemoveRange(adrs);
			}
			#endregion Вычистить Adresats
			#region Вычистить ViewedRcs
			if (cleanKind == CleanKind.All)
			{
				var rcsViewed = db.Table_ViewedDocs.Where(x => x.DocId == outAppeal.Id).ToArray();
				db.Table_ViewedDocs.RemoveRange(rcsViewed);
			}
			#endregion Вычистить ViewedRcs
			#region Вычистить CoverLetters
			var coverLetters = db.Table_CoverLetters.Where(x => x.OUT_APPEAL != null && x.OUT_APPEAL.Id == outAppeal.Id).ToArray();
			foreach (var cl in coverLetters)
			{
				// Cover letters with nothing left to wipe are skipped, except with All, where the
				// letters are deleted and so their file rows must go too.
				if (cleanKind == CleanKind.All || cl.FILES.Any(x=> x.FILE_DATA?.FILE_CONTENT!=null))
					RemoveFiles(db, cl.FILES, cleanKind);
			}
			if (cleanKind == CleanKind.All) db.Table_CoverLetters.RemoveRange(coverLetters);
			#endregion Вычистить CoverLetters
			#region Вычистить Reason file
			if (outAppeal.REASON_FILE != null)
			{
				// Under other kinds, a reason file with no content left is skipped, which avoids
				// an extra update and journal line.
				if (cleanKind == CleanKind.All || outAppeal.REASON_FILE?.FILE_DATA?.FILE_CONTENT != null)
					RemoveFiles(db, new List<DB_AppealFile>(1) { outAppeal.REASON_FILE }, cleanKind);
			}
			#endregion Вычистить Reason file
			#region Вычистить DB_AppealExtFile
			if (cleanKind == CleanKind.All)
			{
				// These rows are removed directly, without RemoveFiles, so no content update or
				// journal line is made for them.
				if (outAppeal.Files != null)
					db.Table_Out_Files.RemoveRange(outAppeal.Files);
			}
			#endregion Вычистить DB_AppealExtFile
			#region Вычистить Applicants
			if (cleanKind == CleanKind.All)
			{
				var apls = db.Table_Applicants.Where(x => x.InAppeal != null && x.InAppeal.Id == outAppeal.Id).ToArray();
				db.Table_Applicants.RemoveRange(apls);
			}
			#endregion Вычистить Applicants
			#region Вычистить UserRequest
			if (cleanKind == CleanKind.All)
			{
				if (outAppeal.UserRequest != null)
				{
					int[] dataIds = db.Database.SqlQuery<int>("select REQUEST_DATA_Id from USER_REQUEST where id={0}", outAppeal.UserRequest.Id).ToArray() ?? new int[0];
					foreach (int dataId in dataIds)
					{
						db.Database.ExecuteSqlCommand("update USER_REQUEST_DATA set DATA=NULL where Id={0}", dataId);
						var rd = db.Table_Users_Requests_Datas.FirstOrDefault(x => x.Id == dataId);
						if (rd != null) db.Table_Users_Requests_Datas.Remove(rd);
					}
					db.Table_User_Requests.Remove(outAppeal.UserRequest);
				}
			}
			#endregion Вычистить UserRequest
			#region Вычистить OutAppeal
			if (cleanKind == CleanKind.All)
			{
				db.Table_Out_Appeals.Remove(outAppeal);
			}
			#endregion Вычистить OutAppeal
		}




		#region RemoveFiles
		/// <summary>
		/// A null list is ignored. Under any kind, each file's content is set to NULL by direct
		/// SQL, with one journal line per data row. Only under All are the signatures, data rows
		/// and file rows removed as well.
		/// </summary>
		private void RemoveFiles(IpoContext db, List<DB_AppealFile> inFiles, CleanKind cleanKind)
		{
			if (inFiles != null)
			{
				foreach (var file in inFiles)
				{
					#region Подписи файлов
					if (cleanKind == CleanKind.All)
					{
						if (file.SIGNATURE != null)
							db.Table_Signatures.Remove(file.SIGNATURE);
					}
					#endregion Подписи файлов
					#region Данные файлов
					int[] fileDatasIds = db.Database.SqlQuery<int>("select FILE_DATA_Id from APPEALS_FILES where id={0}", file.Id).ToArray() ?? new int[0];

					foreach (int dataId in fileDatasIds)
					{
						db.Database.ExecuteSqlCommand("update APPEAL_FILE_DATA set FILE_CONTENT=NULL where Id={0}", dataId);
						_sb.AppendLine("Файл " + file.NAME + ", удалено содержимое файла");
					}
					#endregion Данные файлов
				}
				if (cleanKind == CleanKind.All)
				{
					db.Table_Appeals_Files_Datas.RemoveRange(inFiles.Select(x => x.FILE_DATA).ToArray());
					db.Table_Appeals_Files.RemoveRange(inFiles);
				}
			}
		}
		#endregion RemoveFiles
	}
}
