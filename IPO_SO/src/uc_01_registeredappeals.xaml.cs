/*
 * Holds a WPF user control and its view model for a list of registered incoming appeals. The
 * control takes its view model from DataContext, sets the owner back-reference, and forwards
 * visibility, refresh and leave checks to it. The view model loads SourceDataList from
 * InAppealsRepo under a Busy flag and copies the rows matching a '+'-separated DocsFilter into
 * MainDocsList. It then reports the count to the menu and refreshes its title counters. Its
 * OnPropertyChanged override ties SelectedDoc to the titles and DocsFilter to refiltering.
 * Commands view a packet or the raw request JSON, export request bodies to a temp folder, clear
 * the registered flag and verify a file signature.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using EdExtensions;
using IPO_SO_Loggers;
using IPO_SO_Persistent;
using IPO_SO_Shared;

namespace IPO_SO
{
    public partial class Uc_01_RegisteredAppeals: UserControl, ICanLeave, IRefreshableUserControl
    {
        Vm_01_RegisteredAppeals _mdl;

        public Uc_01_RegisteredAppeals()
        {
            InitializeComponent();
            // The cast needs DataContext set to a Vm_01_RegisteredAppeals by InitializeComponent;
            // the owner must be set before any Filtrate runs.
            _mdl = (Vm_01_RegisteredAppeals)DataContext;
            _mdl.owner = this;
        }

        public async Task RefreshDataInViewModelAsync()
        {
            await _mdl.RefreshDataAsync();
        }

        void VisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                _mdl.OnShow();
            }
            else
            {
                _mdl.Clear_Mode();
                Memori.ForceClean();
            }
        }

        /// <summary>
        /// The deny reason comes straight from the view model, so the leave rule lives there.
        /// </summary>
        public bool CanLeaveMode(out string denyReason)
        {
            return _mdl.CanLeaveMode(out denyReason);
        }

        private async void ListViewItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var lvi = sender as ListViewItem;
            if (lvi?.Content is InAppealVM selectedItem)
            {
                // A null Isn means the appeal has no SED record, so a warning is shown instead of
                // opening one.
                if (selectedItem.Isn.HasValue)
                {
                    Notificator.ShowNotify(NotificationType.Info, "Ждите открытия РК");
                    await RcViewer.ViewAsync(selectedItem.Isn.Value);
                }
                else Notificator.ShowNotify(NotificationType.Warning, "Обращение не было зарегистрировано в СЭД");
            }
        }


        private void ObrFilesListView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var lvi = sender as ListViewItem;
            // Unlike the to-send list, files here are opened by their Id alone.
            if (lvi?.Content is IFileViewModel fvm)
            {
                FileViewer.ViewFileFromIpo(fvm.Id);
            }
        }

        private void clearDocFilter_Click(object sender, RoutedEventArgs e)
        {
            _mdl.DocsFilter = null;
        }

        private void SoprImage_MouseUp(object sender, MouseButtonEventArgs e)
        {
            var wnd = new SoprLettersListWindow(_mdl.SelectedDoc);
            wnd.ShowDialog();
        }

        private void deleteAplButton_Click(object sender, RoutedEventArgs e)
        {
        }

        private void IsControlImage_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Passes the selected appeal's Id and IdentificationNumber to a modal dialog.
            var wnd = new ControlOrgsListWindow(_mdl.SelectedDoc.Id, _mdl.SelectedDoc.IdentificationNumber);
            wnd.ShowDialog();
        }
    }




    internal sealed class Vm_01_RegisteredAppeals : BaseDataMode<InAppealVM>, IOnShow, IRefreshableViewModel
    {
        /// <summary>
        /// Set by the control's constructor; Filtrate dereferences it to reselect a row in the
        /// list.
        /// </summary>
        public Uc_01_RegisteredAppeals owner;

        #region Initias

        public Vm_01_RegisteredAppeals()
        {
            // Verification is enabled only when a file is selected and its Signer is non-empty.
            VerifyFileEdsCommand = new EdWpfPack.EdRelayCommand((x) => VerifyFileEds(), (x) => SelectedDoc?.SelectedFile != null && !string.IsNullOrEmpty(SelectedDoc?.SelectedFile?.Signer));
        }


        /// <summary>
        /// Puts a zero-count title in place when none is set, then reloads on every show.
        /// </summary>
        public async void OnShow()
        {
            if (string.IsNullOrEmpty(DocTitle))
            {
                DocTitle = "ЗАРЕГИСТРИРОВАННЫЕ [0]";
            }
            await RefreshDataAsync();
        }

        #endregion

        #region Команды

        private ICommand _RefreshDataCommand;
        /// <summary>
        /// Created lazily on first read; disabled while Busy, matching the guard in
        /// RefreshDataAsync.
        /// </summary>
        public ICommand RefreshDataCommand => _RefreshDataCommand ?? (_RefreshDataCommand = new EdWpfPack.EdRelayCommand(async (x) => await RefreshDataAsync(), (x) => !Busy));

        public async Task RefreshDataAsync()
        {
            // An early return on Busy prevents overlapping loads. The glockD and glockL flags also
            // skip the load, and so does a DCC that is not ready, all without a message.
            if (Busy) return;
            FooChecher.CheckFoo();
            if (DatabaseLogic.glockD || DatabaseLogic.glockL) return;

            Busy = true;
            try
            {
                if (DCC.IsReady())
                {
                    using (DCC.Get())
                    {
                        SourceDataList = await InAppealsRepo.GetFor_01_RegisteredAppealsAsync();
                        Filtrate();
                    }
                }
            }
            catch (Exception ex)
            {
                LoggerBase<Trace__Logger>.Instance.Write(ex, nameof(RefreshDataAsync));
                ex.ShowError();
            }
            // Cleared after the try/catch, so a failed load still re-enables refresh.
            Busy = false;
        }

        
        /// <summary>
        /// An empty filter keeps every row. Otherwise each '+'-separated part must appear, ignoring
        /// case, in at least one of sender name, identification number, SED number or user full
        /// name. For example, "ivan+15" keeps a row only if some field contains "ivan" and some
        /// field contains "15".
        /// </summary>
        protected override void Filtrate()
        {
            LoggerBase<Trace__Logger>.Instance.Write(">>>Filtrate - Зарегистрированные", nameof(Filtrate));
            MainDocsList.Clear();
            for (int i = 0; i < SourceDataList.Length; i++)
            {
                var dvm = SourceDataList[i];
                if (string.IsNullOrEmpty(DocsFilter)) MainDocsList.Add(dvm);
                else
                {
                    var subFilters = DocsFilter.Split('+');
                    var j = default(byte);
                    foreach (var sf in subFilters)
                    {
                        // j grows once per matching part, however many fields match it, so j
                        // equals the part count only when every part matched.
                        if (dvm.SenderName.ContainsIgnoreCase(sf) || dvm.IdentificationNumber.ContainsIgnoreCase(sf) || dvm.SedRegNum.ContainsIgnoreCase(sf) || dvm.User.FullName.ContainsIgnoreCase(sf)) j++;
                    }
                    if (j == subFilters.Length) MainDocsList.Add(dvm);
                }
            }
            // Reports the filtered count, not the loaded count.
            Locals.NotifyOnAppealsCountChanged(new CountArg(MainMenuItemKind.ВХОДЯЩИЕ_01_ЗарСЭД, MainDocsList.Count));
            ProcessTitles();
            LoggerBase<Trace__Logger>.Instance.Write("<<<Filtrate - Зарегистрированные", nameof(Filtrate));
            owner.mainListView.Cus_SelectItemInList();
        }

        #endregion

        private ICommand _ViewPacketCommand;
        public ICommand ViewPacketCommand => _ViewPacketCommand ?? (_ViewPacketCommand = new EdWpfPack.EdRelayCommand((x) => PacketViewerWindow.ShowFor(SelectedDoc), (x) => SelectedDoc != null));

        #region ShowJson

        private ICommand _ViewAppealJsonCommand;
        public ICommand ViewAppealJsonCommand => _ViewAppealJsonCommand ?? (_ViewAppealJsonCommand = new EdWpfPack.EdRelayCommand(async (x) => 
            { 
                var p = TempStorageManager.GetTempFileName("json"); 
                // Writes the raw response bytes for the appeal's UserRequestId to a temp .json
                // file and opens it.
                File.WriteAllBytes(p, await UsersRequestsRepo.GetResponseContentAsync(SelectedDoc.UserRequestId)); 
                Process.Start(p); 
            }, 
            (x) => SelectedDoc != null)
        );

        #endregion


        #region ExportAllPacketsOnDiskCommand

        private ICommand _ExportAllPacketsOnDiskCommand;
        public ICommand ExportAllPacketsOnDiskCommand => _ExportAllPacketsOnDiskCommand ?? (_ExportAllPacketsOnDiskCommand = new EdWpfPack.EdRelayCommand((x) => UnloadPackets(), (x) => MainDocsList.Any()));

        /// <summary>
        /// Creates a new GUID-named folder under the temp path. For each listed container it finds
        /// the user request by UserRequestId, then a request whose ParentTag equals that request's
        /// ServiceTag. That request's data is decoded as UTF-8 and written to
        /// IdentificationNumber.json. Rows without a match are skipped, a repeated
        /// IdentificationNumber overwrites the earlier file, and the folder is opened at the end.
        /// </summary>
        private void UnloadPackets()
        {
            string newFolderCard = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            "Процесс может занять некоторе время".ShowInfo();
            Directory.CreateDirectory(newFolderCard);
            foreach (var item in MainDocsList)
            {
                if (item is IUserRequestContainer urc)
                {
                    // A new context is created for each row rather than once for the whole export.
                    using (var ctx = DCC.Get())
                    {
                        var requestUR = ctx.Table_User_Requests.Include("REQUEST_DATA").FirstOrDefault(x => x.Id == item.UserRequestId);
                        if (requestUR != null)
                        {
                            var requestUR_head = ctx.Table_User_Requests.Include("REQUEST_DATA").FirstOrDefault(x => x.ParentTag == requestUR.ServiceTag);
                            if (requestUR_head != null)
                            {
                                var requestUR_body = ctx.Table_User_Requests.Include("REQUEST_DATA").FirstOrDefault(x => x.ParentTag == requestUR.ServiceTag);
                                var requestUR_body_str = System.Text.Encoding.UTF8.GetString(requestUR_body.REQUEST_DATA.DATA);
                                var filepath = Path.Combine(newFolderCard, item.IdentificationNumber + ".json");
                                File.WriteAllText(filepath, requestUR_body_str);
                            }
                        }
                    }
                }
            }
            Process.Start(newFolderCard);
        }

        private ICommand _DropRegisteredFlagCommand;
        public ICommand DropRegisteredFlagCommand => _DropRegisteredFlagCommand ?? (_DropRegisteredFlagCommand = new EdWpfPack.EdRelayCommand((x) => DropRegisteredFlag(), (x) => SelectedDoc != null));

        void DropRegisteredFlag()
        {
            // Declining the prompt leaves the record untouched.
            if(!"Drop IsRegistered?".IsAgree("Запрос", System.Windows.Forms.MessageBoxIcon.Question)) return;

            using (var ctx = DCC.Get())
            {
                // Clears IsRegistered and RegisteredBy on the stored row and saves; the displayed
                // list is not reloaded here.
                var io = ctx.Table_In_Appeals.FirstOrDefault(x => x.Id == SelectedDoc.Id);
                if (io != null)
                {
                    io.IsRegistered = false;
                    io.RegisteredBy = null;
                    ctx.SaveChanges();
                }
                else "not found".ShowInfo();
            }
        }
        #endregion

        #region Для выделения и фильтрации в 00-ом Wrapper'е

        private InAppealApplicantVM _SelectedApplicant;
        public InAppealApplicantVM SelectedApplicant { get => _SelectedApplicant; set => SetPropertyCustom(ref _SelectedApplicant, value); }

        /// <summary>
        /// The base notification runs first. A SelectedDoc change recomputes titles, and a
        /// DocsFilter change refilters, which is how the control's clear button restores the full
        /// list.
        /// </summary>
        public override void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string callerProperty = "")
        {
            base.OnPropertyChanged(callerProperty);
            switch (callerProperty)
            {
                case nameof(SelectedDoc):
                    ProcessTitles();
                    break;
                case nameof(DocsFilter):
                    Filtrate();
                    break;
            }
        }

        #endregion


        #region Кол-во
        
        private string _ApplicantsTitle = "ЗАЯВИТЕЛИ [0]";
        public string ApplicantsTitle { get => _ApplicantsTitle; set => SetPropertyCustom(ref _ApplicantsTitle, value); }

        private string _FilTitle = "ФАЙЛЫ [0]";
        public string FilTitle { get => _FilTitle; set => SetPropertyCustom(ref _FilTitle, value); }

        /// <summary>
        /// Example: five shown rows, a selection with two filtered applicants and no files give
        /// ЗАРЕГИСТРИРОВАННЫЕ [5], ЗАЯВИТЕЛИ [2], ФАЙЛЫ [0]. With no selection both lower counts
        /// are 0.
        /// </summary>
        public void ProcessTitles()
        {
            DocTitle = $"ЗАРЕГИСТРИРОВАННЫЕ [{MainDocsList.Count}]";
            if (SelectedDoc?.FilteredApplicants?.FirstOrDefault() == null) ApplicantsTitle = $"ЗАЯВИТЕЛИ [{0}]";
            else ApplicantsTitle = $"ЗАЯВИТЕЛИ [{SelectedDoc.FilteredApplicants.Count}]";
            if (SelectedDoc?.Files?.FirstOrDefault() == null) FilTitle = $"ФАЙЛЫ [{0}]";
            else FilTitle = $"ФАЙЛЫ [{SelectedDoc.Files.Count}]";
        }

        #endregion


        /// <summary>
        /// Called by the control when it becomes hidden; delegates to the base class reset.
        /// </summary>
        public void Clear_Mode()
        {
            Clear_BDM();
        }



        protected override void VerifyFileEds()
        {
            // The command's can-execute guarantees a selected file with a signer before this runs.
            InEdsVerifier.VerifyByUserClick(SelectedDoc.SelectedFile);
        }
    }
}
