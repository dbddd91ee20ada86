/*
 * Shows outgoing appeals in one of three states (sent, accepted, or not accepted), chosen by
 * _sentKind, which must be set before OnShow runs. OnShow sets a placeholder title and calls
 * RefreshDataAsync. That loads the matching list into SourceDataList, and Filtrate then copies the
 * matching rows into MainDocsList, reports the count and rebuilds the titles. Changes to
 * SelectedDoc or DocsFilter re-enter this path through OnPropertyChanged. Refresh and signature
 * verification share the Busy flag, and each returns at once when it is already set.
 */
using EdCryptoW.CryptAPI.Avest;
using EdDelo;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using static EdExtensions.Exts_General;
using EdCryptoW;
using EdExtensions;
using System.Data.Entity;
using IPO_SO_Persistent;
using EdWpfPack;
using IPO_SO_Shared;
using IPO_SO_Loggers;

namespace IPO_SO
{
    //Отправленные + Принятые в СО + Непринятые в СО +
    internal sealed class Vm_02_AppealsAllSent : BaseDataMode<OutAppealVM>, IOnShow, IRefreshableViewModel
    {
        /// <summary>
        /// Filtrate reaches owner.mainListView, so this must be assigned before the first refresh
        /// or filter change.
        /// </summary>
        public Uc_02_AppealsAllSent owner;
        /// <summary>
        /// Selects the repository query, the title text and the menu item kind. A value outside the
        /// three handled cases leaves the title unset and SourceDataList unchanged.
        /// </summary>
        internal SentKind _sentKind;

        /// <summary>
        /// The bracketed number is recomputed by ProcessTitles from the selected document's address
        /// list, and FilTitle's from its file list.
        /// </summary>
        private string _AdrTitle = "АДРЕСАТЫ [0]";
        public string AdrTitle
        {
            get => _AdrTitle;
            set => this.SetPropertyCustom(ref _AdrTitle, value);
        }
        private string _FilTitle = "ФАЙЛЫ [0]";
        public string FilTitle
        {
            get => _FilTitle;
            set => this.SetPropertyCustom(ref _FilTitle, value);
        }
        public Vm_02_AppealsAllSent() : base()
        {
            // Enabled only when the selected document has a selected file whose GotEds is true.
            // Awaiting inside the lambda keeps errors within VerifyFileEdsAsync's own catch.
            VerifyFileEdsCommand = new EdRelayCommand(async (object x) => await VerifyFileEdsAsync(),
                (object x) => SelectedDoc?.SelectedFile != null && SelectedDoc.SelectedFile.GotEds);
        }

        public async void OnShow()
        {
            // The placeholder is set only on the first show. After that, ProcessTitles replaces
            // the title with the real count.
            if (string.IsNullOrEmpty(DocTitle))
                switch (_sentKind)
                {
                    case SentKind._0_Sended: DocTitle = "ОТПРАВЛЕННЫЕ [0]"; break;
                    case SentKind._1_Passed: DocTitle = "ПРИНЯТО В СО [0]"; break;
                    case SentKind._2_Failed: DocTitle = "НЕ ПРИНЯТО В СО [0]"; break;
                }
            await RefreshDataAsync();
        }

        public override void OnPropertyChanged([CallerMemberName] string callerProperty = "")
        {
            base.OnPropertyChanged(callerProperty);
            switch (callerProperty)
            {
                case nameof(SelectedDoc):
                    // Address and file counts depend on the selected document, so the titles are
                    // rebuilt on every selection change.
                    ProcessTitles();
                    // With no document selected, files stay enabled. Otherwise CalcFileVisibility
                    // decides from the document's SoOperation.
                    FilesIsEnabled = SelectedDoc != null ? CalcFileVisibility(SelectedDoc.SoOperation) : true;
                    break;
                case nameof(DocsFilter):
                    // A filter change rebuilds MainDocsList from the rows already loaded, without
                    // querying again.
                    Filtrate();
                    break;
            }
        }

        #region RefreshDataCommand
        private ICommand _RefreshDataCommand;
        public ICommand RefreshDataCommand
        {
            // The command is created on first access and cannot execute while Busy is set.
            get => _RefreshDataCommand ?? (_RefreshDataCommand = new EdRelayCommand(async (object x) => await RefreshDataAsync(), (object x) => { return !Busy; }));
        }
        public async Task RefreshDataAsync()
        {
            if (Busy) return;
            FooChecher.CheckFoo();
            // When either lock flag is set, the method returns before touching Busy, and the list
            // keeps its previous contents.
            if (DatabaseLogic.glockD || DatabaseLogic.glockL) return;
            Busy = true; //==============================================>
            try
            {
                // When IsReady is false, SourceDataList keeps its previous rows, but Filtrate
                // still runs over them.
                if (DCC.IsReady())
                    switch (_sentKind)
                    {
                        case SentKind._0_Sended: SourceDataList = await OutAppealRepo.GetAllSendedAsync(); break;
                        case SentKind._1_Passed: SourceDataList = await OutAppealRepo.GetAllPassedAsync(); break;
                        case SentKind._2_Failed: SourceDataList = await OutAppealRepo.GetAllRejectedAsync(); break;
                    }
                Filtrate();
            }
            catch (Exception ex)
            {
                // The error is logged and shown, then swallowed, so execution continues to the
                // line that clears Busy.
                Trace__Logger.Instance.Write(ex, $"{nameof(RefreshDataAsync)}");
                ex.ShowError();
            }
            // Reached after both success and a caught exception, because the catch does not
            // rethrow.
            Busy = false; //<===============================================
        }
        #endregion

        #region VerifyFileEdsCommand
        public ICommand VerifyFileEdsCommand { get; set; }
        private async Task VerifyFileEdsAsync()
        {
            if (Busy) return;
            Busy = true; //==============================================>
            try
            {
                // The file list is fetched again by document Isn. The entry whose Isn equals the
                // selected FileIsn supplies the size, signatures and description.
                var files = await Hatiko.CurrentProvider.GetFileListAsync(SelectedDoc.Isn, true);
                var file = files.FirstOrDefault(x => x.Isn == SelectedDoc.SelectedFile.FileIsn);
                // A new GUID-named folder under the temp path is used for each verification, so
                // repeated unloads of the same file do not collide.
                string dir = System.IO.Path.Combine(AppFolders.PathToTemp, Guid.NewGuid().ToString());

                Trace__Logger.Instance.Write($"UnloadFileAsync rcIsn:{SelectedDoc.Isn} fileIsn:{SelectedDoc.SelectedFile.FileIsn} size:{file.Size}", "VerifyFileEdsAsync");
                var fPath = await Hatiko.CurrentProvider.UnloadFileV2Async(SelectedDoc.Isn, SelectedDoc.SelectedFile.FileIsn, dir);
                // Each signature's base64 Content is decoded and written to its own .p7s file.
                // sigs keeps the paths in the same order as file.Sigs, so two signatures give two
                // paths.
                var sigs = new string[file.Sigs.Length];
                for (int i = 0; i < file.Sigs.Length; i++)
                {
                    var sigBytesPath = System.IO.Path.Combine(TempStorageManager.TEMP_PATH, $"{Guid.NewGuid()}.p7s");
                    sigs[i] = sigBytesPath;
                    System.IO.File.WriteAllBytes(sigBytesPath, Convert.FromBase64String(file.Sigs[i].Content));
                }
                WindowHelper.ShowPkcsMessageInfo(MyMainWindow.Instance, fPath, file.DescriptFull, sigs, default(AvCmVerifySignFlag));
            }
            catch (Exception ex) { ex.GetRootMessage().ShowError(); }
            finally { Busy = false; }
        }
        #endregion

        #region ViewPacketCommand
        private ICommand _ViewPacketCommand;
        /// <summary>
        /// Enabled whenever any document is selected.
        /// </summary>
        public ICommand ViewPacketCommand => _ViewPacketCommand ?? (_ViewPacketCommand = new EdRelayCommand((object x) => PacketViewerWindow.ShowFor(SelectedDoc), (object x) => SelectedDoc != null));
        #endregion

        #region ViewNoticesInPacketCommand
        private ICommand _ViewNoticesInPacketCommand;
        public ICommand ViewNoticesInPacketCommand
        {
            // The allowed operations match the cases handled in ViewNoticesInPacket (the redirects and
            // the change of the execution period). For any other operation, only the heading would be shown.
            get => _ViewNoticesInPacketCommand ?? (_ViewNoticesInPacketCommand = new EdRelayCommand((object x) => ViewNoticesInPacket(),
                (object x) => SelectedDoc != null && NoticeOperations.Contains(SelectedDoc.SoOperation)));
        }
        /// <summary>
        /// Read only by the can-execute check of ViewNoticesInPacketCommand.
        /// </summary>
        static readonly SoOperationKind[] NoticeOperations = { SoOperationKind.Переадресовать_обращение_полностью, SoOperationKind.Переадресовать_часть_вопросов_по_обращению,
            SoOperationKind.Перенаправить_повторное_обращение, SoOperationKind.Запрос_дополнительных_сведений_у_заявителя_и_продление_срока_рассмотрения_обращения,
            SoOperationKind._200_Изменить_срок_исполнения_обращения };
        private void ViewNoticesInPacket()
        {
            using (var c = DCC.Get())
            {
                // With lazy loading off, REQUEST_DATA is filled only because of the Include on the
                // next line.
                c.DisableProxiesAndLazyLoading();
                var rq = c.Table_User_Requests.Include("REQUEST_DATA").FirstOrDefault(x => x.Id == SelectedDoc.UserRequestId);
                // No message is shown when no user request matches the document's UserRequestId.
                if (rq != null)
                {
                    // The stored bytes are decoded as UTF-8 and parsed into a dynamic object, so
                    // each section below reads its member by name.
                    var json = Encoding.UTF8.GetString(rq.REQUEST_DATA.DATA);
                    dynamic data = JsonConvert.DeserializeObject(json);
                    StringBuilder sb = new StringBuilder("Передано в пакете:");

                    switch (SelectedDoc.SoOperation)
                    {
                        case SoOperationKind.Переадресовать_обращение_полностью:
                        case SoOperationKind.Переадресовать_часть_вопросов_по_обращению:
                        case SoOperationKind.Перенаправить_повторное_обращение:
                            if (data.TransmittalLetter != null)
                            {
                                var text = Convert.ToString(data.TransmittalLetter.TransmittalLetterText);
                                if (!string.IsNullOrEmpty(text))
                                {
                                    sb.AppendLine();
                                    sb.AppendLine("Текст сопроводительного письма:");
                                    sb.AppendLine($"\"{text}\"");
                                }
                            }

                            {
                                // Read for all three redirect operations, whether or not a
                                // transmittal letter was present.
                                var text = Convert.ToString(data.notifyToApplicant);
                                if (!string.IsNullOrEmpty(text))
                                {
                                    sb.AppendLine();
                                    sb.AppendLine("Уведомление для заявителя:");
                                    sb.AppendLine($"\"{text}\"");
                                }
                            }
                            {
                                // Only the report text and signature of the current appeal are
                                // queried. The section is added only when both are non-empty.
                                var report = c.Table_Out_Appeals.Where(e => e.Id == SelectedDoc.Id).Select(e => new { e.ReportText, e.ReportSig }).FirstOrDefault();
                                if (report != null)
                                {
                                    if (!string.IsNullOrEmpty(report.ReportText) && !string.IsNullOrEmpty(report.ReportSig))
                                    {
                                        sb.AppendLine();
                                        sb.AppendLine("Текст отчёта:");
                                        sb.AppendLine($"\"{report.ReportText}\"");
                                        sb.AppendLine("Подписант:");
                                        try
                                        {
                                            // If building the certificate from the decoded
                                            // signature throws, the empty catch leaves the signer
                                            // heading with no name under it.
                                            var cert = new EdCryptoW.StdCert(Convert.FromBase64String(report.ReportSig), IntPtr.Zero);
                                            if (cert != null)
                                                sb.AppendLine($"\"{cert.HolderName}\"");
                                        }
                                        catch { }
                                    }
                                }
                            }

                            break;

                        case SoOperationKind.Запрос_дополнительных_сведений_у_заявителя_и_продление_срока_рассмотрения_обращения:
                        case SoOperationKind._200_Изменить_срок_исполнения_обращения:

                            sb.AppendLine();
                            sb.AppendLine("Причина переноса срока исполнения:");
                            // The reason is inserted as is, so a missing value shows as empty
                            // quotes.
                            sb.AppendLine($"\"{data.EditExecutionPeriodReason}\"");
                            break;

                    }

                    // Shown even when no section was appended, in which case only the heading line
                    // appears.
                    EdMessa.ShowInfo(sb.ToString(), "Информация");
                }
            }
        }
        #endregion

        protected override void Filtrate()
        {
            // Cleared first so that each call rebuilds the list from the full SourceDataList.
            MainDocsList.Clear();
            var returnVal = false;
            // The filter splits on '+', and every term must match one of the three fields. For
            // example, "123+Ivan" gives two terms, and a row is kept only when matchCount reaches 2.
            for (int i = 0; i < SourceDataList.Length; i++)
            {
                var x = SourceDataList[i];
                returnVal = false;
                // A null or empty filter keeps every row.
                if (string.IsNullOrEmpty(DocsFilter)) returnVal = true;
                else
                {
                    string[] terms = DocsFilter.Split('+');
                    // Counts terms, not fields: a term that matches two fields still adds one.
                    byte matchCount = 0;
                    foreach (var term in terms)
                    {
                        if (x.IdentificationNumber.ContainsIgnoreCase(term) ||
                            x.SedRegNum.ContainsIgnoreCase(term) ||
                            x.User.FullName.ContainsIgnoreCase(term))
                            matchCount++;
                    }
                    if (matchCount == terms.Length) returnVal = true;
                }
                if (returnVal) MainDocsList.Add(x);
            }

            // This default applies only when _sentKind is outside the three cases below.
            MainMenuItemKind itemKind = MainMenuItemKind.ИСХОДЯЩИЕ_00_ДляОтпр;
            switch (_sentKind)
            {
                case SentKind._0_Sended: itemKind = MainMenuItemKind.ИСХОДЯЩИЕ_01_Отправл; break;
                case SentKind._1_Passed: itemKind = MainMenuItemKind.ИСХОДЯЩИЕ_02_Принято; break;
                case SentKind._2_Failed: itemKind = MainMenuItemKind.ИСХОДЯЩИЕ_03_НеПринт; break;
            }
            // The count reported is the filtered count, not the number of rows loaded.
            Locals.NotifyOnAppealsCountChanged(new CountArg(itemKind, MainDocsList.Count));
            ProcessTitles();
            // Runs after the list is rebuilt, so the selection is applied to the new items.
            owner.mainListView.Cus_SelectItemInList();
        }

        public void ProcessTitles()
        {
            switch (_sentKind)
            {
                case SentKind._0_Sended: DocTitle = $"ОТПРАВЛЕННЫЕ [{MainDocsList.Count}]"; break;
                case SentKind._1_Passed: DocTitle = $"ПРИНЯТО В СО [{MainDocsList.Count}]"; break;
                case SentKind._2_Failed: DocTitle = $"НЕ ПРИНЯТО В СО [{MainDocsList.Count}]"; break;
            }

            // The count shows 0 when no document is selected, the list is null or empty, or its
            // first element is null.
            if (SelectedDoc?.Addresses?.FirstOrDefault() == null) AdrTitle = $"АДРЕСАТЫ [{0}]";
            else AdrTitle = $"АДРЕСАТЫ [{SelectedDoc.Addresses.Count}]";

            if (SelectedDoc?.Files?.FirstOrDefault() == null) FilTitle = $"ФАЙЛЫ [{0}]";
            else FilTitle = $"ФАЙЛЫ [{SelectedDoc.Files.Count}]";
        }
        /// <summary>
        /// Resets the mode by delegating entirely to the base class's Clear_BDM.
        /// </summary>
        public void Clear_Mode() => Clear_BDM();
    }
}
