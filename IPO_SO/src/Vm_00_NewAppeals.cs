/*
 * Backs the list of incoming documents awaiting registration. RefreshDataAsync reloads the source
 * list unless busy or locked, records its ids for monitoring and calls Filtrate. Filtrate rebuilds
 * the visible list, publishes its count and refreshes the titles. Commands act on SelectedDoc and
 * reload the list afterwards. OnPropertyChanged routes changes of SelectedDoc to the titles and
 * changes of DocsFilter to the filter.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using EdExtensions;
using EdWpfPack;
using IPO_SO_Loggers;
using IPO_SO_Persistent;

namespace IPO_SO
{
    /// <summary>
    /// Обращения, запросы и ответы на запросы "Для регистрации": регистрация в СЭД, регистрация отзыва,
    /// оставление без регистрации, просмотр пакета.
    /// </summary>
    internal sealed class Vm_00_NewAppeals : BaseDataMode<InAppealVM>, IOnShow, IRefreshableViewModel
    {
        public Uc_00_NewAppeals owner;

        public Vm_00_NewAppeals()
        {
            // Signature verification is offered only when the selected file has a signer.
            VerifyFileEdsCommand = new EdRelayCommand(x => VerifyFileEds(), x => !string.IsNullOrEmpty(SelectedDoc?.SelectedFile?.Signer));
        }

        public async void OnShow() => await RefreshDataAsync();

        #region Команды

        ICommand _RefreshDataCommand;
        /// <summary>
        /// Each command is created on first read and then reused; Busy disables it while a refresh
        /// runs.
        /// </summary>
        public ICommand RefreshDataCommand => _RefreshDataCommand ?? (_RefreshDataCommand = new EdRelayCommand(async x => await RefreshDataAsync(), x => !Busy));

        ICommand _ProcessAppealCommand;
        /// <summary>Регистрация в СЭД: обращения, запроса или ответа на запрос</summary>
        public ICommand ProcessAppealCommand => _ProcessAppealCommand ?? (_ProcessAppealCommand = new EdRelayCommand(async x =>
        {
            var doc = SelectedDoc;
            // Requests and answers to requests have their own registration; every other kind goes
            // through appeal registration.
            var rc = doc.EntityKind == InEntityKind.ЗО_Запрос ? await Registrator.RegisterZaprosAsync(doc)
                : doc.EntityKind == InEntityKind.ЗО_Ответ ? await Registrator.RegisterOtvetAsync(doc)
                : await Registrator.RegisterAppealAsync(doc, true, null, true);
            // The list is reloaded only when registration returned a result.
            if (rc != null) await RefreshDataAsync();
        }, x => SelectedDoc != null && !Busy));

        ICommand _RegisterRevokeCommand;
        /// <summary>Регистрация обращения, которым заявитель отзывает своё прежнее</summary>
        public ICommand RegisterRevokeCommand => _RegisterRevokeCommand ?? (_RegisterRevokeCommand = new EdRelayCommand(async x =>
        {
            await Registrator.RegisterRevoke(SelectedDoc);
            // The list is reloaded whatever the revoke registration returned.
            await RefreshDataAsync();
        }, x => SelectedDoc?.EntityKind == InEntityKind.Обращение && !Busy));

        ICommand _LeaveNonRegCommand;
        public ICommand LeaveNonRegCommand => _LeaveNonRegCommand ?? (_LeaveNonRegCommand = new EdRelayCommand(async x =>
        {
            // Nothing happens unless the user agrees to the confirmation question.
            if (!$"Оставить обращение № {SelectedDoc.IdentificationNumber} без регистрации в СЭД?".IsAgree()) return;
            await InAppealsRepo.LeaveNonRegAsync(SelectedDoc.Id);
            await RefreshDataAsync();
        }, x => SelectedDoc != null && !Busy));

        ICommand _ViewPacketCommand;
        public ICommand ViewPacketCommand => _ViewPacketCommand ?? (_ViewPacketCommand = new EdRelayCommand(x => PacketViewerWindow.ShowFor(SelectedDoc), x => SelectedDoc != null));

        #endregion

        public async Task RefreshDataAsync()
        {
            // While a refresh is running, later calls return at once instead of overlapping it.
            if (Busy) return;
            FooChecher.CheckFoo();
            // While either global lock is set, the list is not loaded. The licence view clears
            // glockL after a successful activation.
            if (DatabaseLogic.glockD || DatabaseLogic.glockL) return;
            Busy = true;
            try
            {
                if (DCC.IsReady())
                {
                    SourceDataList = await InAppealsRepo.GetFor_00_NewAppealsAsync();
                    // Новыми для мониторинга считаются обращения, которых не было при этом обновлении
                    InAppealsRepo.LAST_IDS_BY_REFRESH = SourceDataList.Select(x => x.Id).ToArray();
                    InAppealsRepo.ReadyToMonitor = true;
                    AppealsDownloaderTask.Instance.FireAOR(0);
                    Filtrate();
                }
            }
            catch (Exception ex)
            {
                Trace__Logger.Instance.Write(ex, nameof(RefreshDataAsync));
                ex.ShowError();
            }
            // Busy is reset after both success and error, and also when the connection is not
            // ready.
            Busy = false;
        }

        /// <summary>
        /// Части фильтра через '+' должны найтись каждая: в отправителе, номере или содержании.
        /// </summary>
        protected override void Filtrate()
        {
            MainDocsList.Clear();
            // A null filter keeps every document. With "abc+12", a document stays only if "abc" is
            // found in one of the three fields and "12" is also found in one of them, case
            // ignored.
            var parts = DocsFilter?.Split('+');
            foreach (var d in SourceDataList)
                if (parts == null || parts.All(p => d.SenderName.ContainsIgnoreCase(p) || d.IdentificationNumber.ContainsIgnoreCase(p) || d.Content.ContainsIgnoreCase(p)))
                    MainDocsList.Add(d);
            // The menu counter shows the filtered count, not the number loaded.
            Locals.NotifyOnAppealsCountChanged(new CountArg(MainMenuItemKind.ВХОДЯЩИЕ_00_ДляРег, MainDocsList.Count));
            ProcessTitles();
            owner?.mainListView.Cus_SelectItemInList();
        }

        InAppealApplicantVM _SelectedApplicant;
        public InAppealApplicantVM SelectedApplicant { get => _SelectedApplicant; set => SetPropertyCustom(ref _SelectedApplicant, value); }

        string _ApplicantsTitle = "ЗАЯВИТЕЛИ [0]";
        public string ApplicantsTitle { get => _ApplicantsTitle; set => SetPropertyCustom(ref _ApplicantsTitle, value); }

        string _FilTitle = "ФАЙЛЫ [0]";
        public string FilTitle { get => _FilTitle; set => SetPropertyCustom(ref _FilTitle, value); }

        void ProcessTitles()
        {
            DocTitle = $"ДЛЯ РЕГИСТРАЦИИ [{MainDocsList.Count}]";
            // With no selection, both counters show 0.
            ApplicantsTitle = $"ЗАЯВИТЕЛИ [{SelectedDoc?.FilteredApplicants.Count ?? 0}]";
            FilTitle = $"ФАЙЛЫ [{SelectedDoc?.Files.Count ?? 0}]";
        }

        public override void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string callerProperty = "")
        {
            base.OnPropertyChanged(callerProperty);
            // ProcessTitles sets other properties, so these branches do not trigger themselves
            // again.
            if (callerProperty == nameof(SelectedDoc)) ProcessTitles();
            else if (callerProperty == nameof(DocsFilter)) Filtrate();
        }

        public void Clear_Mode() => Clear_BDM();

        /// <summary>
        /// Verification runs on the selected document's selected file, the same file the command
        /// requires to have a signer.
        /// </summary>
        protected override void VerifyFileEds() => InEdsVerifier.VerifyByUserClick(SelectedDoc.SelectedFile);
    }
}
