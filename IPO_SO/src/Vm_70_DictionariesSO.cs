/*
 * Backs a dictionaries screen that shows the state of each reference dictionary held in
 * DictionariesContainer. From it the user can download the selected dictionaries through
 * DictionariesUpdaterTask, store every dictionary file zipped into the database in one
 * transaction, browse and filter administrative-territory records streamed from a JSON file, and
 * export a region tree to an Excel workbook on a worker thread. The Busy and ControlEnabled flags
 * are shared by all operations: LockInterface and UnlockInterface set and clear them, and the
 * download and upload commands are disabled while Busy is true. AdmSource holds the loaded
 * territories, and AdmItems is rebuilt from it whenever the filter text or match mode changes.
 * RefreshAdmSoatosAsync must run first, otherwise filtering does nothing.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.Entity;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using EdExtensions;
using EdWpfPack;
using IPO_SO_Loggers;
using IPO_SO_Persistent;
using IPO_SO_Shared;
using VeldeLin;
using IPO_SO.Logic;
using IPO_SO.Views;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Ookii.Dialogs.Wpf;

namespace IPO_SO
{
    /// <summary>
    /// A mode view model. RefreshData runs on each OnShow, and CanLeaveMode refuses to switch away
    /// while an operation has Busy set.
    /// </summary>
    internal sealed class Vm_70_DictionariesSO : BaseModeVm, IOnShow
    {
        private ICommand _DownloadFromWebCommand;
        /// <summary>
        /// Each command is created on first access and cached in its field. The canExecute check
        /// reads Busy, so downloading and uploading cannot start while another operation is
        /// running.
        /// </summary>
        public ICommand DownloadFromWebCommand => _DownloadFromWebCommand ?? (_DownloadFromWebCommand = new EdRelayCommand(async x => await DownloadFromWebAsync(), x => !Busy));

        private ICommand _UploadToDatabaseCommand;
        public ICommand UploadToDatabaseCommand => _UploadToDatabaseCommand ?? (_UploadToDatabaseCommand = new EdRelayCommand(async x => await UploadToDatabaseAsync(), x => !Busy));

        private ICommand _StopDownloadFromWebCommand;
        /// <summary>
        /// Enabled only while StopDownloadAvail is true, which DownloadFromWebInternalAsync sets
        /// just before the updater starts and clears when it returns.
        /// </summary>
        public ICommand StopDownloadFromWebCommand => _StopDownloadFromWebCommand ?? (_StopDownloadFromWebCommand = new EdRelayCommand(x => StopDownloadFromWeb(), x => StopDownloadAvail));

        private ICommand _OpenDictFolderCommand;
        public ICommand OpenDictFolderCommand => _OpenDictFolderCommand ?? (_OpenDictFolderCommand = new EdRelayCommand(x => OpenDictFolder(), x => true));

        private ICommand _UnloadAddrDictToExcellCommand;
        /// <summary>
        /// The export itself runs on a separate thread started by UnloadAddrDictToExcell, so the
        /// command returns at once.
        /// </summary>
        public ICommand UnloadAddrDictToExcellCommand => _UnloadAddrDictToExcellCommand ?? (_UnloadAddrDictToExcellCommand = new EdRelayCommand(x => UnloadAddrDictToExcell()));

        /// <summary>
        /// Holds one entry per dictionary Kind. RefreshData updates matching entries in place and
        /// appends new kinds, but never removes an entry, so user selections in Checked survive a
        /// refresh.
        /// </summary>
        public ObservableCollection<DictionaryVM> Dictionaries { get; set; } = new ObservableCollection<DictionaryVM>();

        private DictionaryVM _SelectedDictionary;
        public DictionaryVM SelectedDictionary { get => _SelectedDictionary; set => SetPropertyCustom(ref _SelectedDictionary, value); }

        private bool _StopDownloadAvail;
        public bool StopDownloadAvail { get => _StopDownloadAvail; set => SetPropertyCustom(ref _StopDownloadAvail, value); }

        /// <summary>
        /// While true, RefreshData copies the container's current info without calling UpdateInfo
        /// first. It is cleared after the first RefreshData finishes.
        /// </summary>
        private bool _FirstRefresh = true;
        private bool _ControlEnabled = true;
        public bool ControlEnabled { get => _ControlEnabled; set => SetPropertyCustom(ref _ControlEnabled, value); }

        /// <summary>
        /// The full list read from the territories file, or null until RefreshAdmSoatosAsync has
        /// run with an existing file. AdmItems below is a new list built from it on every filter
        /// pass.
        /// </summary>
        public List<ReAdministrativeTerritories_ITEM> AdmSource { get; set; }
        public List<ReAdministrativeTerritories_ITEM> AdmItems { get; set; }  // для грида

        private ReAdministrativeTerritories_ITEM _SelectedAdm;
        public ReAdministrativeTerritories_ITEM SelectedAdm { get => _SelectedAdm; set => SetPropertyCustom(ref _SelectedAdm, value); }

        /// <summary>
        /// 0 selects substring matching and 1 selects whole-field equality. With a non-empty
        /// filter, any other value matches nothing, because neither branch in FilterAdmSoatos adds
        /// an item.
        /// </summary>
        private int _AdmFilterMatchKind;
        public int AdmFilterMatchKind { get => _AdmFilterMatchKind; set => SetPropertyCustom(ref _AdmFilterMatchKind, value); }

        private string _AdmFilter;
        public string AdmFilter { get => _AdmFilter; set => SetPropertyCustom(ref _AdmFilter, value); }

        private ICommand _ClearAdmFilterCommand;
        /// <summary>
        /// Enabled only while some filter text is set. Clearing it to an empty string makes
        /// FilterAdmSoatos pass every loaded item.
        /// </summary>
        public ICommand ClearAdmFilterCommand => _ClearAdmFilterCommand ?? (_ClearAdmFilterCommand = new EdRelayCommand(x => ClearAdmFilter(), x => !string.IsNullOrEmpty(AdmFilter)));

        void ClearAdmFilter()
        {
            AdmFilter = string.Empty;
        }

        private ICommand _CopyAdmSoatoCommand;
        public ICommand CopyAdmSoatoCommand => _CopyAdmSoatoCommand ?? (_CopyAdmSoatoCommand = new EdRelayCommand(x => CopyClsSoato(), x => SelectedAdm != null));
        void CopyClsSoato()
        {
            try
            {
                Clipboard.Clear();
                // Wraps the selected code in a bracketed tag before putting it on the clipboard.
                // Clipboard calls can throw when another process holds the clipboard, so the error
                // is shown to the user instead of being propagated.
                Clipboard.SetDataObject($"[СОАТО:{SelectedAdm.soato}]");
            }
            catch (Exception ex)
            {
                EdMessa.ShowError($"Ошибка при копировании в буфер: {ex}", "Ошибка");
            }
        }


        public void OnShow()
        {
            // Rebuilds the dictionary list each time the mode is shown. RefreshData returns
            // immediately if an operation is still Busy.
            RefreshData();
        }

        /// <summary>
        /// Streams the territories JSON file and keeps only the items that pass IsValid, then fills
        /// in readable region, district and locality names. If the file does not exist, AdmSource
        /// and the grid keep whatever they held before.
        /// </summary>
        public async Task RefreshAdmSoatosAsync()
        {
            Busy = true;

            try
            {
                if (File.Exists(ReAdministrativeTerritories_SPR.Instance.DictionaryFilePath))
                {
                    // A new list replaces the previous source. If reading fails part-way, the
                    // items read so far stay in AdmSource, but the grid is not re-filtered because
                    // that step comes after the loop.
                    AdmSource = new List<ReAdministrativeTerritories_ITEM>();

                    // The three lookup lists are loaded once, before the read loop, and reused for
                    // the name resolution below.
                    List<ReRegions_ITEM> reg = ReRegions_SPR.Instance.GetAll();
                    List<ReDistricts_ITEM> dis = ReDistricts_SPR.Instance.GetAll();
                    List<ReLocalityTypes_ITEM> loc = ReLocalityTypes_SPR.Instance.GetAll();

                    using (var sr = new StreamReader(ReAdministrativeTerritories_SPR.Instance.DictionaryFilePath))
                    using (var jtr = new JsonTextReader(sr))
                    {
                        while (await jtr.ReadAsync())
                        {
                            // deserialize only when there's "{" character in the stream
                            if (jtr.TokenType == JsonToken.StartObject)
                            {
                                // ReadFrom consumes the whole object, nested objects included, so
                                // the reader then continues after its closing brace and inner
                                // objects are never visited as separate items.
                                JToken jt = JToken.ReadFrom(jtr);
                                // The token is turned back into text and deserialized into the
                                // typed item. Items that fail IsValid are dropped silently.
                                var o = JsonConvert.DeserializeObject<ReAdministrativeTerritories_ITEM>(jt.ToString());
                                if (o.IsValid()) AdmSource.Add(o);
                            }
                        }
                    }
                    foreach (var item in AdmSource)
                    {
                        // Each name is resolved by a linear search on code. A missing reference,
                        // or a code with no match, leaves the name null.
                        item.RegionName = reg.FirstOrDefault(x => item.reRegion != null && x.code == item.reRegion.code)?.name;
                        item.DistrictName = dis.FirstOrDefault(x => item.reDistrict != null && x.code == item.reDistrict.code)?.name;
                        item.LocalityName = loc.FirstOrDefault(x => item.reLocalityType != null && x.code == item.reLocalityType.code)?.name;
                    }
                    // Raising AdmFilter triggers FilterAdmSoatos through the OnPropertyChanged
                    // override, rebuilding the grid list from the new source.
                    OnPropertyChanged(nameof(AdmFilter));
                }
            }
            catch (Exception ex)
            {
                // Any read or parse error is reported with its root message. Busy is still cleared
                // on the next line.
                EdMessa.ShowError(ex.GetRootMessage(), "Ошибка");
            }

            Busy = false;
        }

        /// <summary>
        /// Rebuilds the grid list from AdmSource. The filter is split on single spaces and every
        /// word must match at least one field (AND of words, OR of fields). Mode 0 is substring
        /// match and mode 1 is whole-field equality, both ignoring case. Does nothing while
        /// AdmSource is not loaded.
        /// </summary>
        public void FilterAdmSoatos()
        {
            // A null source means nothing has been loaded yet, so AdmItems and the grid are left
            // untouched.
            if (AdmSource == null) return;
            AdmItems = new List<ReAdministrativeTerritories_ITEM>();
            foreach (var item in AdmSource)
            {
                if (string.IsNullOrEmpty(AdmFilter))
                {
                    AdmItems.Add(item);
                }
                else
                {
                    // The filter is re-split for every item. For example, the filter "Minsk 5"
                    // keeps an item only if some field matches "Minsk" and some field (possibly a
                    // different one) matches "5".
                    List<string> fs = AdmFilter.Split(' ').ToList();
                    // Region and district names fall back to empty strings, so an item without a
                    // region or district can still match on its own fields.
                    var reRegion = item.GetReRegion();
                    string itemRegionName = reRegion?.name ?? string.Empty;
                    string itemRegionNameBel = reRegion?.nameBel ?? string.Empty;
                    var reDistrict = item.GetReDistrict();
                    string itemDistrictName = reDistrict?.name ?? string.Empty;
                    string itemDistrictNameBel = reDistrict?.nameBel ?? string.Empty;

                    if (AdmFilterMatchKind == 0)
                    {
                        // For example, the word "min" matches an item whose name is "Minsk" in
                        // this mode, whatever the letter case.
                        bool ok = fs.All(x => item.soato.ContainsIgnoreCase(x)
                                           || item.name.ContainsIgnoreCase(x)
                                           || item.nameBel.ContainsIgnoreCase(x)
                                           || itemRegionName.ContainsIgnoreCase(x)
                                           || itemRegionNameBel.ContainsIgnoreCase(x)
                                           || itemDistrictName.ContainsIgnoreCase(x)
                                           || itemDistrictNameBel.ContainsIgnoreCase(x)
                                          );
                        if (ok)
                        {
                            AdmItems.Add(item);
                        }
                    }
                    if (AdmFilterMatchKind == 1)
                    {
                        // Each word must equal an entire field. For example, "Minsk" matches a
                        // name of exactly "minsk", but not "Minsk district".
                        bool ok = fs.All(x => item.soato.EqualsIgnoreCase(x)
                                           || item.name.EqualsIgnoreCase(x)
                                           || item.nameBel.EqualsIgnoreCase(x)
                                           || itemRegionName.EqualsIgnoreCase(x)
                                           || itemRegionNameBel.EqualsIgnoreCase(x)
                                           || itemDistrictName.EqualsIgnoreCase(x)
                                           || itemDistrictNameBel.EqualsIgnoreCase(x)
                                          );
                        if (ok)
                        {
                            AdmItems.Add(item);
                        }
                    }
                }
            }
            // AdmItems is a new list instance after every pass, so the grid is told to rebind to
            // it.
            OnPropertyChanged(nameof(AdmItems));
        }



        /// <summary>
        /// Sends changes of the filter text or match mode into re-filtering. The base notification
        /// goes out first, and every other property only gets the base behaviour.
        /// </summary>
        public override void OnPropertyChanged([CallerMemberName] string callerMemberName = "")
        {
            base.OnPropertyChanged(callerMemberName);

            switch (callerMemberName)
            {
                case nameof(AdmFilter):
                case nameof(AdmFilterMatchKind):
                    FilterAdmSoatos();
                    break;

                default: return;
            }
        }





        /// <summary>
        /// LockInterface and UnlockInterface always set both flags together. Upload and the
        /// territory load set only Busy, which leaves ControlEnabled untouched.
        /// </summary>
        private void LockInterface()
        {
            ControlEnabled = false;
            Busy = true;
        }

        private void UnlockInterface()
        {
            ControlEnabled = true;
            Busy = false;
        }

        private void RefreshData()
        {
            // The Busy guard keeps a refresh from overwriting entries while a download or upload
            // is changing them.
            if (Busy) return;

            try
            {
                LockInterface();

                // Entries are visited in order of the key's description text, so newly added
                // entries are appended in that order.
                var items = DictionariesContainer.Current.OrderBy(x => x.Key.GetDescription());

                foreach (var item in items)
                {
                    // создать элемент для нового справочника
                    var vmItem = Dictionaries.FirstOrDefault(x => x.Kind == item.Value.Kind);
                    // No entry exists yet for this kind, so a new one is created and appended.
                    if (vmItem == null)
                    {
                        vmItem = new DictionaryVM();
                        Dictionaries.Add(vmItem);
                    }

                    // After the first refresh, each dictionary recomputes its size, date and
                    // status before they are copied into the entry.
                    if (!_FirstRefresh) item.Value.UpdateInfo();

                    vmItem.Kind = item.Value.Kind;
                    vmItem.Name = item.Value.Kind.ToString();
                    vmItem.Caption = item.Value.Kind.GetDescription();
                    vmItem.Size = item.Value.Size;
                    vmItem.Updated = item.Value.Updated;
                    vmItem.Status = item.Value.Status;
                    vmItem.StatusStr = item.Value.Status.GetDescription();
                }
            }
            catch (Exception ex)
            {
                Trace__Logger.Instance.Write(ex, nameof(RefreshData));
                EdMessa.ShowError(ex, "Ошибка");
            }

            // Runs after both success and a handled error, so the interface is never left locked
            // by a failed refresh.
            UnlockInterface();
            if (_FirstRefresh) _FirstRefresh = false;
        }



        /// <summary>
        /// True only when the database is ready and its dictionary table has exactly as many rows
        /// as there are entries listed here. For example, 12 rows against 12 entries gives true.
        /// Only the counts are compared, not the kinds or the content.
        /// </summary>
        private bool IsGotInDB()
        {
            var result = false;

            if (DCC.IsReady())
            {
                using (var db = DCC.Get())
                {
                    var dbRecCount = db.Table_Dictionaries_SO.Count();
                    var gotRecCount = Dictionaries.Count;

                    result = dbRecCount == gotRecCount;
                }
            }

            return result;
        }

        private async Task DownloadFromWebAsync()
        {
            // The Checkiner stays alive for the whole download and is disposed when it ends. If
            // Check throws, the reason is only written to the trace log and the download does not
            // start.
            using (var ch = new Checkiner(CheckinTypeKind.DOWN_SPR, ObjKind.Dictionary))
            {
                try
                {
                    ch.Check();
                }
                catch (Exception ex)
                {
                    Trace__Logger.Instance.Write($"Проверка монопольного скачивание справочников: {ex.GetRootMessage()}", nameof(DownloadFromWebAsync));
                    return;
                }

                await DownloadFromWebInternalAsync();
            }
        }

        private async Task DownloadFromWebInternalAsync()
        {
            // By default the download comes from the SO site. It switches to the database source
            // only when the database already has a full set and the user answers Yes.
            DictionaryUpdateSource dus = DictionaryUpdateSource._0_SoSite;

            if (IsGotInDB())
            {
                var dr = EdMessa.AskYesNoCancel("В базе данных ИПО_СО присутствуют необходимые справочники. Обновить из базы данных ИПО_СО?", "Запрос");
                // Cancel aborts the whole operation, while No keeps the site as the source.
                if (dr == System.Windows.Forms.DialogResult.Cancel) return;
                if (dr == System.Windows.Forms.DialogResult.Yes) dus = DictionaryUpdateSource._1_IpoDb;
            }

            MyOrgStoredSettings moss;
            try
            {
                moss = await OrgSettingsInDB.GetMyOrgStoredSettingsAsync();
                // The client ID, key and URL must all be non-blank before any connection is
                // attempted.
                if (string.IsNullOrWhiteSpace(SoCore.ClientID) || string.IsNullOrWhiteSpace(moss.SO_KEY) || string.IsNullOrWhiteSpace(moss.SO_URL))
                {
                    EdMessa.ShowError("Не заполнены настройки подключения к СО.", "Ошибка");
                    return;
                }

                // When the connection test returns false, the method returns without a message of
                // its own.
                if (!await SoTester.TestConnectionOrShutdownAsync(moss.SO_URL, SoCore.ClientID, moss.SO_KEY))
                    return;
            }
            catch (Exception ex)
            {
                EdMessa.ShowError(ex.GetRootMessage(), "Ошибка");
                return;
            }

            // With nothing checked, the user can choose to mark every dictionary, or cancel.
            if (!Dictionaries.Any(x => x.Checked))
            {
                if (EdMessa.IsAgree("Не выбраны справочники для скачивания с сайта СО, скачать все?", "Запрос",
                        System.Windows.Forms.MessageBoxIcon.Question))
                {
                    foreach (var d in Dictionaries) d.Checked = true;
                }
                else return;
            }

            LockInterface();

            Notificator.ShowNotify(NotificationType.Info, "Справочники загружаются в фоновом режиме");
            StopDownloadAvail = true;

            // The checked entries are taken as a snapshot, so entries checked during the download
            // are not part of it.
            var dics = Dictionaries.Where(x => x.Checked).ToArray();
            // Entries are refreshed from the container only when the updater reports success. On a
            // failed or cancelled run they keep their old size, date and status.
            if (await DictionariesUpdaterTask.Instance.UpdateSelectedAsync(dics, dus, moss))
            {
                foreach (var d in dics)
                {
                    var isd = DictionariesContainer.GetSoDictionary(d.Kind);
                    isd.UpdateInfo();

                    d.Size = isd.Size;
                    d.Updated = isd.Updated;
                    d.Status = isd.Status;
                    d.StatusStr = isd.Status.GetDescription();
                }

                Notificator.ShowNotify(NotificationType.Success, "Справочники успешно обновлены");
            }

            // The stop button is hidden and the interface unlocked whatever the updater returned.
            StopDownloadAvail = false;
            UnlockInterface();

            // The global dictionary check runs after unlocking. Only when it reports the
            // dictionaries as loaded does the main window recompute which modes the user's rights
            // allow.
            Statiko.CheckDictionaries(false, false);

            if (Statiko.DictionariesLoaded)
                MyMainWindow.Instance._vm.UpdateModesByUserRights();
        }

        private async Task UploadToDatabaseAsync()
        {
            // The upload needs a configured database connection and every listed dictionary in Ok
            // status. Otherwise it stops before touching the database.
            if (!DCC.IsReady())
            {
                EdMessa.ShowStop("Не настроено подключение к БД ИПО СО", "Стоп");
                return;
            }


            if (Dictionaries.Any(x => x.Status != DictionaryStatusKind._0_Ok))
            {
                EdMessa.ShowStop("Ошибка при загрузке справочников: обнаружены неактуальные справочники. Скачайте необходимые справочники с сайта СО и повторите загрузку справочников в базу данных ИПО_СО.", "Стоп");

                return;
            }

            // Only Busy is set here, which is enough to disable the download and upload commands
            // and to block leaving the mode.
            Busy = true;

            // The clearing statement and every per-dictionary save share one transaction, so the
            // stored archives are all replaced together or all left as they were.
            using (var db = DCC.Get())
            using (var tr = db.Database.BeginTransaction())
            {
                try
                {
                    // очистить все справочники
                    db.Exec("update SO_Dictionaries set ZipContent=null");
                    db.SaveChanges();

                    foreach (var d in Dictionaries)
                    {
                        // The row is matched by Kind compared as an integer. A row is created only
                        // for a kind that is not yet in the table.
                        var ddb = db.Table_Dictionaries_SO.FirstOrDefault(
                            x => (int)x.Kind == (int)d.Kind);

                        if (ddb == null)
                        {
                            ddb = db.CreateInContext<DB_DictionarySO>();
                            ddb.Caption = d.Caption;

                            ddb.DownloadTs = d.Updated.Value;
                            ddb.Kind = d.Kind;
                        }

                        // архировать справочник
                        string sourceFile = Path.Combine(AppFolders.PathToDictionaries, $"{d.Name}.json");

                        // A fresh name in the temp folder; only the .zip is created and deleted below.
                        var tempZipFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".zip");
                        // Each archive holds one entry, named after the dictionary's JSON file,
                        // and is written under a fresh temporary name.
                        using (var archive = ZipFile.Open(tempZipFile, ZipArchiveMode.Create))
                        {
                            archive.CreateEntryFromFile(sourceFile, Path.GetFileName(sourceFile));
                        }

                        // сохранить в БД
                        ddb.DownloadTs = d.Updated.Value;       // проставляем дату последней загрузки с СО
                        // The archive bytes are read back into the row and saved at once. The save
                        // becomes permanent only at the commit below.
                        ddb.ZipContent = File.ReadAllBytes(tempZipFile);
                        await db.SaveChangesAsync();

                        // The temporary archive is deleted once its bytes are saved to the row.
                        File.Delete(tempZipFile);
                    }

                    // The commit comes only after every dictionary has been saved. Any exception
                    // before it goes to the catch and rolls everything back, including the cleared
                    // archives.
                    tr.Commit();
                    Notificator.ShowNotify(NotificationType.Success, "Справочники успешно загружены в БД ИПО_СО");
                }
                catch (Exception ex)
                {
                    tr.Rollback();
                    EdMessa.ShowError(ex.GetRootMessage(), "Ошибка");
                }
            }

            // Busy is cleared after both commit and rollback, which re-enables the commands.
            Busy = false;
        }

        /// <summary>
        /// Hides the stop button and asks the updater to cancel. The awaiting download method then
        /// continues with its own unlocking.
        /// </summary>
        private void StopDownloadFromWeb()
        {
            StopDownloadAvail = false;
            DictionariesUpdaterTask.Instance.CancelTask();
        }

        private void OpenDictFolder()
        {
            // Opens the dictionaries folder through the shell.
            Process.Start(AppFolders.PathToDictionaries);
        }

        private void UnloadAddrDictToExcell()
        {
            // A plain thread keeps the UI responsive during the export. Its dialogs and interface
            // locking are sent back to the UI thread through Dispatcher.Invoke.
            var exportAddrTask = new Thread(UnloadAddrDictToExcellThread);
            exportAddrTask.Start();
        }

        void UnloadAddrDictToExcellThread()
        {
            // Both the address and the territory dictionaries must be present before the export
            // starts.
            if (!DictionariesContainer.Current.ContainsKey(DictionaryKind.ReAddresses))
            {
                EdMessa.ShowWarning("На найден справочник ReAddresses. Дальнейшее выполнение операции невозможно.", "Внимание");
                return;
            }
            else if (!DictionariesContainer.Current.ContainsKey(DictionaryKind.ReAdministrativeTerritories))
            {
                EdMessa.ShowWarning("На найден справочник ReAdministrativeTerritories. Дальнейшее выполнение операции невозможно.", "Внимание");
                return;
            }

            try
            {
                // The interface is locked on the UI thread. Every return inside this try, such as
                // a cancelled dialog, still reaches the finally block that unlocks it.
                Application.Current.Dispatcher.Invoke(new Action(() => { LockInterface(); }));

                List<ReAdministrativeTerritories_ITEM> sourceJson = ReAdministrativeTerritories_SPR.Instance.GetAll();
                var unloadingAddr = new List<AddresToUnload>();

                // Items whose parent code equals the literal in this line are offered as the
                // top-level regions to choose from.
                var regions = sourceJson.Where(x => x.parentSOATO == "0000000000").ToList();
                var selectedRegions = new List<ReAdministrativeTerritories_ITEM>();

                bool isAddMainRegion = false;
                bool nameWithNumbers = false;
                bool cont = true;

                // Invoke waits for the dialog to close, so the selections copied into the captured
                // locals are set before the next line reads them.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    var uw = new DictUnloadParamsWindow(Application.Current.MainWindow, regions);
                    uw.ShowDialog();
                    if (uw.DialogResult.GetValueOrDefault())
                    {
                        selectedRegions.AddRange(uw.result);
                        isAddMainRegion = uw.IsAddMainRegion;
                        nameWithNumbers = uw.NameWithNumbers;
                    }
                    else cont = false;

                }));

                if (!cont) return;

                // For example, one selected region with numbers on gives its name followed by
                // "_objNumber", while several regions give the fixed plural name, with the same
                // suffix when numbers are on.
                string defFileName = (selectedRegions.Count == 1)
                                    ? nameWithNumbers ? selectedRegions.First().name + "_objNumber" :  selectedRegions.First().name
                                    : nameWithNumbers ? "Регионы_objNumber" : "Регионы";
                // Like the parameter window, this dialog is shown on the UI thread.
                var vistaSFD = new VistaSaveFileDialog() { AddExtension = true, Filter = "Файлы Excel | *.xlsx", FileName = defFileName, DefaultExt = ".xlsx" };
                bool? sfdResult = null;
                Application.Current.Dispatcher.Invoke(new Action(() => { sfdResult = vistaSFD.ShowDialog(); }));
                if (!sfdResult.GetValueOrDefault()) return;

                string path = vistaSFD.FileName;
                int weightCounter;
                int isnCounter;
                // An optional root row with Isn 1 and ParentIsn 0 comes before all selected
                // regions.
                if (isAddMainRegion)
                {
                    AddresToUnload rep = new AddresToUnload()
                    {
						Name = "Республика Беларусь",
                        Isn = 1,
                        ParentIsn = 0,
                        IsNode = false,
                        Weight = 0,
                        Code = "10",
                        Notes = "",
                        CodOkato = "0000000000"
                    };
                    unloadingAddr.Add(rep);
                }
                // With the root row, the first region gets Isn 2, ParentIsn 1 and Weight 1.
                // Without it, the first region gets Isn 1, ParentIsn 0 and Weight 0.
                weightCounter = isAddMainRegion ? 1 : 0;
                isnCounter = isAddMainRegion ? 2 : 1;
                foreach (var region in selectedRegions)
                {                    
                    AddItemToList(unloadingAddr, sourceJson, isAddMainRegion ? 1 : 0, ref isnCounter, ref weightCounter, region, nameWithNumbers);
                    // Isn keeps rising across regions, so it stays unique. Weight restarts at 1
                    // for each later region, so weights are counted within one region's tree.
                    weightCounter = 1;
                }
                // Data rows start at row 2 and follow the list in order, which is a depth-first
                // order.
                DocumentFormat.OpenXml.UInt32Value rowCounter = 2U; // начало вывода данных после получения количества

                using (var eoxml = new ExcelOpenXML(path, "REGION"))
                {
                    foreach (var addr in unloadingAddr)
                    {                        
                        eoxml.AddRecordForDictionary(rowCounter, addr.Name, addr.Isn, addr.ParentIsn,
                            addr.IsNode, addr.Weight, addr.Code, addr.Notes, addr.CodOkato);
                        rowCounter++;
                    }
                    // The last data row is passed on. For example, 3 entries occupy rows 2 to 4,
                    // so 4 is passed.
                    eoxml.AddDocumentNames(rowCounter - 1U);
                }
                Application.Current.Dispatcher.Invoke(
                    new Action(() => { EdMessa.ShowInfo("Выгрузка данных в Excel завершена.", "Информация"); }));
            }
            catch (Exception ex)
            {
                EdMessa.ShowError("Возникла ошибка при выгрузке справочника в Excell: " + ex.GetRootMessage(),
                    "Ошибка");
            }
            finally
            {
                // Unlocks on the UI thread after success, error and early return alike.
                Application.Current.Dispatcher.Invoke(new Action(() => { UnlockInterface(); }));
            }
        }



        /// <summary>
        /// Adds the region, then recurses into each of its children in source order, producing a
        /// depth-first listing. isnCounter and weightCounter are shared by reference across the
        /// whole subtree. For example, region R with children A and B, where A has a child C,
        /// starting at Isn 1 and Weight 0, gives R(Isn 1, parent 0, weight 0), A(2, 1, 1), C(3, 2,
        /// 2), B(4, 1, 3).
        /// </summary>
        void AddItemToList(List<AddresToUnload> result, List<ReAdministrativeTerritories_ITEM> sourceJson, int parentIsn, ref int isnCounter, ref int weightCounter, ReAdministrativeTerritories_ITEM region, bool addObjNum)
        {
            var itemForUnload = new AddresToUnload();
            itemForUnload.Name = GetRegionName(region, addObjNum);
            itemForUnload.Isn = isnCounter;
            itemForUnload.ParentIsn = parentIsn;
            itemForUnload.IsNode = false;
            itemForUnload.Weight = weightCounter;
            // Code comes from the locality type code and Notes from the object number, so each
            // item needs both references set.
            itemForUnload.Code = region.reLocalityType.code.ToString();
            itemForUnload.Notes = region.reATerNumber.objNumber.ToString();
            itemForUnload.CodOkato = region.soato;

            result.Add(itemForUnload);
            isnCounter++;
            weightCounter++;

            // A child is any item whose parent code equals this region's code. The whole source
            // list is scanned once per node.
            var children = sourceJson.Where(x => x.parentSOATO == region.soato).ToList();

            foreach (var item in children)
            {
                AddItemToList(result, sourceJson, itemForUnload.Isn, ref isnCounter, ref weightCounter, item, addObjNum);
            }


        }

        /// <summary>
        /// Builds the display name from the locality type code: a type word or abbreviation is
        /// added to the name, with an optional "(objNumber) " prefix. For example, code 102 with
        /// name "X", number 5 and numbers on gives "(5) X р-н".
        /// </summary>
        string GetRegionName(ReAdministrativeTerritories_ITEM region, bool addObjNum)
        {
            var locType = ReLocalityTypes_SPR.Instance.FindByCodeUsingCache(region.reLocalityType.code);
            //----------------------
            string type = null;
            switch (region.reLocalityType.code)
            {

                //=========== блок регионов "Области" =============
                case 101: //область
                    type = (addObjNum ? $"({region.reATerNumber.objNumber}) " : "") +
                           $"{region.name}" + " обл.";
                    break;
                case 102: //район
                    type = (addObjNum ? $"({region.reATerNumber.objNumber}) " : "") +
                           $"{region.name}" + " р-н";
                    break;
                case 103: //сельсовет
                    type = (addObjNum ? $"({region.reATerNumber.objNumber}) " : "") +
                           $"{region.name}" + " с/с";
                    break;
                //------------------
                case 111: //мгЕ/Ц
                    type = (addObjNum ? $"({region.reATerNumber.objNumber}) " : "") +
                           $"г.(столица) {region.name}";
                    break;
                case 112: //мгЕ/О
                    type = (addObjNum ? $"({region.reATerNumber.objNumber}) " : "") +
                           $"г. {region.name}";
                    break;
                case 113: //мгн
                    type = (addObjNum ? $"({region.reATerNumber.objNumber}) " : "") +
                           $"г. {region.name}";
                    break;
                //------------------
                case 121: //городской поселок
                    type = (addObjNum ? $"({region.reATerNumber.objNumber}) " : "") +
                           $"гп {region.name}";
                    break;
                case 122: //кп
                    type = (addObjNum ? $"({region.reATerNumber.objNumber}) " : "") +
                           $"кп {region.name}";
                    break;
                case 123: //рабочий поселок
                    type = (addObjNum ? $"({region.reATerNumber.objNumber}) " : "") +
                           $"рп {region.name}";
                    break;
                //=========== блок регионов "Области" конец =============

                case 202: //район в городе
                    type = (addObjNum ? $"({region.reATerNumber.objNumber}) " : "") +
                           $"{region.name}" + " р-н (внутригородской)";
                    break;

                //=========== блок регионов "Районы" =============
                //------------------
                case 212: //город областного подчинения
                    type = (addObjNum ? $"({region.reATerNumber.objNumber}) " : "") +
                           $"г. {region.name}";
                    break;
                case 213: //город районного подчинения//город ЗАТО
                    type = (addObjNum ? $"({region.reATerNumber.objNumber}) " : "") +
                           $"г. {region.name}";
                    break;
                //------------------
                case 221: //гп
                    type = (addObjNum ? $"({region.reATerNumber.objNumber}) " : "") +
                           $"гп {region.name}";
                    break;
                case 222: //кп
                    type = (addObjNum ? $"({region.reATerNumber.objNumber}) " : "") +
                           $"кп {region.name}";
                    break;
                case 223: //рп
                    type = (addObjNum ? $"({region.reATerNumber.objNumber}) " : "") +
                           $"рп {region.name}";
                    break;
                //------------------
                case 231: //д
                    type = (addObjNum ? $"({region.reATerNumber.objNumber}) " : "") +
                           $"д. {region.name}";
                    break;
                case 232: //п
                    type = (addObjNum ? $"({region.reATerNumber.objNumber}) " : "") +
                           $"п. {region.name}";
                    break;
                case 233: //с
                    type = (addObjNum ? $"({region.reATerNumber.objNumber}) " : "") +
                           $"с. {region.name}";
                    break;
                case 234: //х
                    type = (addObjNum ? $"({region.reATerNumber.objNumber}) " : "") +
                           $"х. {region.name}";
                    break;
                case 235: //аг
                    type = (addObjNum ? $"({region.reATerNumber.objNumber}) " : "") +
                           $"аг. {region.name}";
                    break;
                case 239: //снп
                    type = (addObjNum ? $"({region.reATerNumber.objNumber}) " : "") +
                           $"снп {region.name}";
                    break;
                //=========== блок регионов "Районы" конец =============

                case 281: //СЭЗ
                    type = (addObjNum ? $"({region.reATerNumber.objNumber}) " : "") +
                           $"СЭЗ {region.name}";
                    break;

                default: //нет сопоставления с буквенным обозначением
                    // Codes not listed above return the plain name, without the number prefix even
                    // when numbers are requested.
                    type = region.name;
                    break;

            }

            //=======================
            string shortName = locType.nameShort;
            return type;
        }




        /// <summary>
        /// Refuses to leave the mode while Busy is set, and gives the reason through denyReason.
        /// </summary>
        public override bool CanLeaveMode(out string denyReason)
        {
            denyReason = null;

            if (Busy)
            {
                denyReason = "Дождитесь окончания операции";
                return false;
            }

            return true;
        }





        /// <summary>
        /// Empties the collections but keeps their instances. The null checks cover AdmSource and
        /// AdmItems, which stay null until the first territory load.
        /// </summary>
        public void Clear_Mode()
        {
            Dictionaries?.Clear();
            AdmItems?.Clear();
            AdmSource?.Clear();
        }
    }
}
