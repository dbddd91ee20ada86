/*
 * Backs an admin screen with three tasks: fetching a single appeal by its number (to open it,
 * register it or export it), and cleaning old data from the database. Cleaning runs in two steps
 * through one shared Cleaner. FindDataToCleanAsync checks the period and the chosen organisations
 * and fills ItemsToClean and SizeToClean. ClearDatabaseAsync then takes a cleaner check-in, asks
 * for confirmation, deletes, and logs both the start and the outcome. Commands are created lazily
 * and cached, and each long operation sets Busy while it runs.
 */
using EdExtensions;
using EdWpfPack;
using IPO_SO_Loggers;
using IPO_SO_Persistent;
using IPO_SO_Shared;
using VeldeLin;
using System;
using System.Collections.ObjectModel;
using System.Data.Entity;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Windows.Input;

namespace IPO_SO
{
	internal sealed class Vm_999_Adminka : BaseModeVm
	{
		/// <summary>
		/// Holds the results of the last search, which CleanByMonthAsync later acts on, so a search
		/// must run before cleaning.
		/// </summary>
		private Cleaner _cleaner;
		private string _AppealIdNum;
		private ICommand _GetAndShowCommand;
		private ICommand _SendToRegistrationCommand;
		private string _OrgsToClearStr;
		private DateTime _CleanDbDate1;
		private DateTime _CleanDbDate2;
		private int _SelectedCleanKind;
		private ICommand _FindDataToCleanCommand;
		private ICommand _ClearDatabaseCommand;
		private ICommand _ExportAppealCommand;
		private string _SizeToClean = "0";
		public Vm_999_Adminka()
		{
			this._cleaner = new Cleaner();
			this.SetOrgsToClearStr(0);
			// Default period runs from two months back to one month back, which is the latest end
			// the search accepts; if today is the 15th, the period runs from the 15th two months
			// ago to the 15th last month.
			this.CleanDbDate1 = DateTime.Today.AddMonths(-2).Date;
			this.CleanDbDate2 = DateTime.Today.AddMonths(-1);
			this.ItemsToClean = new ObservableCollection<ItemToClean>();
			this.OrgsToClear = new ObservableCollection<OrgToClear>();
			this.CleanHistoryItems = new ObservableCollection<CleanHistoryItem>();
		}
		public string AppealIdNum
		{
			get
			{
				return this._AppealIdNum;
			}
			set
			{
				this.SetPropertyCustom<string>(ref this._AppealIdNum, value, "AppealIdNum");
			}
		}
		public ICommand GetAndShowCommand
		{
			get
			{
				ICommand command;
				// The command is created on first access and cached; it can execute only while an
				// appeal number is entered.
				if ((command = this._GetAndShowCommand) == null)
				{
					command = (this._GetAndShowCommand = new EdRelayCommand(new Action<object>(async delegate(object x)
					{
						await this.GetAndShowAsync();
					}), (object x) => this.IsAppealIdNumEntered()));
				}
				return command;
			}
		}
		public ICommand SendToRegistrationCommand
		{
			get
			{
				ICommand command;
				if ((command = this._SendToRegistrationCommand) == null)
				{
					command = (this._SendToRegistrationCommand = new EdRelayCommand(new Action<object>(async delegate(object x)
					{
						await this.SendToRegistration();
					}), (object x) => this.IsAppealIdNumEntered()));
				}
				return command;
			}
		}
		/// <summary>
		/// Sets the start date to the earliest creation date among registered incoming appeals,
		/// outgoing appeals and outgoing files.
		/// </summary>
		public void FillMinimalStartCleanDate()
		{
			using (IpoContext ipoContext = DCC.Get())
			{
				DateTime?[] dates = new DateTime?[3];
				// Casting to DateTime? makes Min return null on an empty set instead of throwing.
				dates[0] = ipoContext.Table_In_Appeals.Where((DB_InAppeal x) => x.IsRegistered).Min((DB_InAppeal x) => (DateTime?)x.CREATE_DATE);
				dates[1] = ipoContext.Table_Out_Appeals.Min((DB_OutAppeal x) => (DateTime?)x.CREATE_DATE);
				dates[2] = ipoContext.Table_Out_Files.Min((DB_OutFile x) => (DateTime?)x.CREATE_DATE);
				// Min over the array skips nulls, and if all three are null the current start date
				// is kept.
				this.CleanDbDate1 = dates.Min() ?? this.CleanDbDate1;
			}
		}
		/// <summary>
		/// Reloads the organisation list and resets the selection text to zero.
		/// </summary>
		public async Task FillOrgsToDeleteAsync()
		{
			this.OrgsToClear.Clear();
			this.SetOrgsToClearStr(0);
			using (IpoContext db = DCC.Get())
			{
				// Ordering by LockFlag puts organisations with a false flag first, and each group
				// is then sorted by name.
				DB_Organization[] orgs = await db.DB_Organizations.OrderBy((DB_Organization x) => x.LockFlag).ThenBy((DB_Organization x) => x.OrgName).ToArrayAsync<DB_Organization>();
				foreach (DB_Organization o in orgs)
				{
					OrgToClear item = new OrgToClear
					{
						Id = o.Id,
						OrgName = o.OrgName,
						Deleted = o.LockFlag
					};
					this.OrgsToClear.Add(item);
				}
			}
		}
		public void SetOrgsToClearStr(int c)
		{
			this.OrgsToClearStr = string.Format("Организаций выбрано: {0}", c);
		}
		public ObservableCollection<OrgToClear> OrgsToClear
		{
			get;
			set;
		}
		public string OrgsToClearStr
		{
			get
			{
				return this._OrgsToClearStr;
			}
			set
			{
				this.SetPropertyCustom<string>(ref this._OrgsToClearStr, value, "OrgsToClearStr");
			}
		}
		public DateTime CleanDbDate1
		{
			get
			{
				return this._CleanDbDate1;
			}
			set
			{
				this.SetPropertyCustom<DateTime>(ref this._CleanDbDate1, value, "CleanDbDate1");
			}
		}
		public DateTime CleanDbDate2
		{
			get
			{
				return this._CleanDbDate2;
			}
			set
			{
				this.SetPropertyCustom<DateTime>(ref this._CleanDbDate2, value, "CleanDbDate2");
			}
		}
		public int SelectedCleanKind
		{
			get
			{
				return this._SelectedCleanKind;
			}
			set
			{
				this.SetPropertyCustom<int>(ref this._SelectedCleanKind, value, "SelectedCleanKind");
			}
		}
		public string SizeToClean
		{
			get
			{
				return this._SizeToClean;
			}
			set
			{
				this.SetPropertyCustom<string>(ref this._SizeToClean, value, "SizeToClean");
			}
		}
		public ICommand FindDataToCleanCommand
		{
			get
			{
				ICommand command;
				if ((command = this._FindDataToCleanCommand) == null)
				{
					command = (this._FindDataToCleanCommand = new EdRelayCommand(new Action<object>(async delegate(object x)
					{
						await this.FindDataToCleanAsync();
					})));
				}
				return command;
			}
		}
		/// <summary>
		/// Searches for data to clean, but only after validation: at least one organisation must be
		/// checked, the end date (taken at 23:59:59) must not be later than the same time one month
		/// before today, and the start date (taken at midnight) must not be after the end.
		/// </summary>
		private async Task FindDataToCleanAsync()
		{
			if (!this.OrgsToClear.Any((OrgToClear x) => x.IsChecked))
			{
				EdMessa.ShowStop("Необходимо выбрать организации.", "Стоп");
			}
			else
			{
				DateTime dateTime = DateTime.Today.AddMonths(-1);
				// If today is the 15th, the latest end allowed is the 15th of last month at
				// 23:59:59.
				DateTime lastMonTS = new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, 23, 59, 59);
				DateTime dt = this.CleanDbDate1.Date;
				dateTime = this.CleanDbDate2;
				DateTime dt2 = new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, 23, 59, 59);
				if (dt2 > lastMonTS)
				{
					EdMessa.ShowStop("Дата окончания не может быть позднее " + lastMonTS.ToShortDateString() + ".", "Стоп");
				}
				else if (dt > dt2)
				{
					EdMessa.ShowStop("Дата начала не может быть позднее даты окончания.", "Стоп");
				}
				else
				{
					int[] orgIds = (from x in this.OrgsToClear
					where x.IsChecked
					select x.Id).ToArray<int>();
					// Results are cleared before the search, so a failed search leaves SizeToClean
					// empty.
					this.Busy = true;
					this.ItemsToClean.Clear();
					this.SizeToClean = string.Empty;
					try
					{
						string txt = string.Format("Поиск данных для очистки за период с {0} по {1}", dt, dt2);
						CleanerLogger.Instance.Write(txt, "FindDataToCleanAsync");
						// Only the value equal to AllAppealData selects that kind; any other value
						// searches with JustInFilesContents.
						await this._cleaner.FindDataToCleanAsync(dt, dt2, orgIds, (this.SelectedCleanKind == (int)CleanKind.AllAppealData) ? CleanKind.AllAppealData : CleanKind.JustInFilesContents);
						// Converts bytes to megabytes with two decimals; for example, 5,242,880
						// bytes shows as about 5 МБ.
						this.SizeToClean = "~" + ((this._cleaner.SizeToClean / 1024m / 1024m).ToString("N2") + " МБ");
					}
					catch (Exception ex)
					{
						string errStr = "Ошибка при поиске данных для очистки: " + ex.GetRootMessage();
						CleanerLogger.Instance.Write(errStr, "FindDataToCleanAsync");
						EdMessa.ShowError(errStr, "Ошибка");
					}
					// Copies whatever the cleaner holds even after an error, and then drops Busy.
					foreach (ItemToClean itc in this._cleaner.ItemsToClean)
					{
						this.ItemsToClean.Add(itc);
					}
					this.Busy = false;
				}
			}
		}
		public ObservableCollection<ItemToClean> ItemsToClean
		{
			get;
			set;
		}
		public ICommand ClearDatabaseCommand
		{
			get
			{
				ICommand command;
				if ((command = this._ClearDatabaseCommand) == null)
				{
					command = (this._ClearDatabaseCommand = new EdRelayCommand(new Action<object>(async delegate(object x)
					{
						await this.ClearDatabaseAsync();
					}), (object x) => this.ItemsToClean.Count > 0));
				}
				return command;
			}
		}
		/// <summary>
		/// Runs the deletion found by the last search. It takes a Cleaner check-in first, asks the
		/// user to confirm, and writes the start and the result to both the user log and the
		/// cleaner log.
		/// </summary>
		private async Task ClearDatabaseAsync()
		{
			this.Busy = true;
			try
			{
				using (Checkiner ckn = new Checkiner(CheckinTypeKind.Cleaner, ObjKind.Ipoess, -1))
				{
					try
					{
						// If the check-in fails, its message is shown as information and nothing
						// is deleted.
						ckn.Check();
					}
					catch (Exception ex)
					{
						EdMessa.ShowInfo(ex.GetRootMessage(), "Информация");
						this.Busy = false;
						// The early returns skip the Busy reset at the end of the method, so Busy
						// is cleared here before each return.
						return;
					}
					if (!EdMessa.IsAgree("Выполнить безвозвратное удаление данных за указанный период?\r\nОперация может занять некоторое время.", "Запрос", MessageBoxIcon.Question))
					{
						this.Busy = false;
						return;
					}
					string tu = (this.SelectedCleanKind == (int)CleanKind.AllAppealData) ? "Удалить всё" : "Только содержимое файлов";
					string[] orgsToCleanStr = (from x in this.OrgsToClear
					where x.IsChecked
					select x.OrgName).ToArray<string>();
					string startTxt = string.Concat(new string[]
					{
						"Начало очистки БД за период c ",
						this.CleanDbDate1.ToShortDateString(),
						" по ",
						this.CleanDbDate2.ToShortDateString(),
						". Выбраны организации: ",
						string.Join(", ", orgsToCleanStr),
						". ",
						string.Format("Тип удаления: {0}. Всего пакетов для удаления: {1}. Объем: {2}", new object[]
						{
							tu,
							this.ItemsToClean.Count,
							this.SizeToClean
						})
					});
					DB_UserLog_Repo_Wrapper.Add(startTxt, UserLogKind.RcDeleting);
					CleanerLogger.Instance.Write(startTxt, "ClearDatabaseAsync");
					// Here SelectedCleanKind is cast straight to CleanKind, without the mapping
					// used in the search.
					int deletedCnt = await this._cleaner.CleanByMonthAsync((CleanKind)this.SelectedCleanKind);
					// Reports the number of packages found next to the number processed, and the
					// two can differ.
					string triesTxt = string.Format("Очистка данных  завершена. Всего пакетов для удаления: {0}. Обработано пакетов: {1}.", this.ItemsToClean.Count, deletedCnt);
					DB_UserLog_Repo_Wrapper.Add(triesTxt, UserLogKind.RcDeleting);
					CleanerLogger.Instance.Write(triesTxt, "ClearDatabaseAsync");
					EdMessa.ShowInfo(triesTxt, "Информация");
					// Emptying ItemsToClean disables the clear command until a new search is run.
					this.ItemsToClean.Clear();
					this.SizeToClean = "0";
				}
			}
			catch (Exception ex2)
			{
				string errStr = "Удаление данных завершено с ошибкой: " + ex2.GetRootMessage();
				DB_UserLog_Repo_Wrapper.Add(errStr, UserLogKind.RcDeleting);
				CleanerLogger.Instance.Write(errStr, "ClearDatabaseAsync");
				EdMessa.ShowError(errStr, "Ошибка");
			}
			this.Busy = false;
		}
		public ObservableCollection<CleanHistoryItem> CleanHistoryItems
		{
			get;
			set;
		}
		public ICommand ExportAppealCommand
		{
			get
			{
				ICommand command;
				if ((command = this._ExportAppealCommand) == null)
				{
					command = (this._ExportAppealCommand = new EdRelayCommand(new Action<object>(async delegate(object x)
					{
						await this.ExportAppealAsync();
					}), (object x) => !string.IsNullOrEmpty(this.AppealIdNum)));
				}
				return command;
			}
		}
		/// <summary>
		/// Exports an appeal by number: the JSON response carries FileName, FileExtension and
		/// base64 Content, which are written to a new GUID-named folder under the temp path and
		/// opened with the default program.
		/// </summary>
		private async Task ExportAppealAsync()
		{
			try
			{
				MyOrgStoredSettings ss = await OrgSettingsInDB.GetMyOrgStoredSettingsAsync();
				RequestResult response = await SoCore.ExportAppealAsync(Sender_Logger.Instance, ss, this.AppealIdNum);
				string newFolder = Path.Combine(AppFolders.PathToTemp, Guid.NewGuid().ToString());
				Directory.CreateDirectory(newFolder);
				object jo = Newtonsoft.Json.Linq.JObject.Parse(response.ResponseContent);
				// Path.GetFileName drops any directory part of the name; for example, FileName "a"
				// with FileExtension ".pdf" gives "a.pdf".
				string fname = Path.GetFileName(string.Format("{0}{1}", ((dynamic)jo).FileName, ((dynamic)jo).FileExtension));
				string fullPath = Path.GetFullPath(Path.Combine(newFolder, fname));
				// The resolved path must sit directly in the new folder and the name must be
				// non-empty, or the export stops with an error.
				if (string.IsNullOrEmpty(fname) || !string.Equals(Path.GetDirectoryName(fullPath), Path.GetFullPath(newFolder).TrimEnd(Path.DirectorySeparatorChar), StringComparison.OrdinalIgnoreCase))
				{
					throw new InvalidDataException("Недопустимое имя файла в ответе системы обращений.");
				}
				string base64 = (string)((dynamic)jo).Content;
				// Content that is not valid base64 throws here and ends in the error message
				// below.
				byte[] arr = Convert.FromBase64String(base64);
				File.WriteAllBytes(fullPath, arr);
				Process.Start(fullPath);
			}
			catch (Exception ex)
			{
				EdMessa.ShowError(ex.GetRootMessage(), "Ошибка");
			}
		}
		private bool IsAppealIdNumEntered()
		{
			return !string.IsNullOrEmpty(this.AppealIdNum);
		}
		private bool HasReceiveRight()
		{
			return UsersRepo.IsMyUserHasReceiveRight();
		}
		private async Task GetAndShowAsync()
		{
			this.Busy = true;
			try
			{
				// DevMode lets an appeal be fetched and opened without the receive right, while
				// SendToRegistration requires the right.
				if (this.HasReceiveRight() || AppVariables.DevMode)
				{
					MyOrgStoredSettings ss = await OrgSettingsInDB.GetMyOrgStoredSettingsAsync();
					ResponseInfo ri = await this.GetObrAsync(ss, this.AppealIdNum);
					if (ri != null)
					{
						// A null result means no service URL is configured, and that error has
						// already been shown.
						Process.Start(ri.FilePath);
					}
				}
				else
				{
					EdMessa.ShowStop("Нет права получения пакетов.", "Стоп");
				}
			}
			catch (Exception ex)
			{
				EdMessa.ShowError(ex.GetRootMessage(), "Ошибка");
			}
			this.Busy = false;
		}
		private async Task SendToRegistration()
		{
			this.Busy = true;
			try
			{
				if (this.HasReceiveRight())
				{
					MyOrgStoredSettings ss = await OrgSettingsInDB.GetMyOrgStoredSettingsAsync();
					ResponseInfo ri = await this.GetObrAsync(ss, this.AppealIdNum);
					if (ri != null)
					{
						// Hands the fetched response and its request JSON to the shared
						// AppealsDownloaderTask instance for parsing.
						await BaseSingleTask<AppealsDownloaderTask>.Instance.ParseResponseV3Async(ss, ri.RequestJson, ri);
					}
				}
				else
				{
					EdMessa.ShowStop("Нет права получения пакетов.", "Стоп");
				}
			}
			catch (Exception ex)
			{
				EdMessa.ShowError(ex.GetRootMessage(), "Ошибка");
			}
			this.Busy = false;
		}
		/// <summary>
		/// Downloads one appeal by number to a file. It returns null after showing an error when
		/// SO_URL is empty, so callers only need a null check.
		/// </summary>
		private async Task<ResponseInfo> GetObrAsync(MyOrgStoredSettings ss, string aplIdNum)
		{
			if (string.IsNullOrEmpty(ss.SO_URL))
			{
				EdMessa.ShowError("Не задан URL для подключения к системе обращений.", "Ошибка");
				return null;
			}
			string requestJson = ParamGenerator.Dev_GetReceiveSingleAgainParams(ss.SO_KEY, aplIdNum);
			ResponseInfo responseInfo = await AppealsDownloader.GetAppealsToFileAsync(ss, requestJson, true);
			return responseInfo;
		}
	}
}
