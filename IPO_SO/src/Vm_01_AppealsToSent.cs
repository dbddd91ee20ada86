/*
 * Holds the outgoing records prepared for sending. RefreshDataAsync loads them through
 * AppealsUploaderTask using the stored organisation settings, and Filtrate rebuilds MainDocsList
 * from SourceDataList, reports the count and updates the titles. Sending opens a modal progress
 * window, asks four outgoing modes to refresh, resets the records and reloads. The Busy flag makes
 * refresh and signature checks return early while another one runs. The property-change override
 * re-filters when DocsFilter changes and recomputes the titles and file enablement when
 * SelectedDoc changes.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using EdCryptoW.CryptAPI.Avest;
using EdDelo;
using EdExtensions;
using EdWpfPack;
using IPO_SO_Loggers;
using IPO_SO_Persistent;
using IPO_SO_Shared;

namespace IPO_SO
{
  internal sealed class Vm_01_AppealsToSent : BaseDataMode<OutRcViewModel>, IOnShow, IRefreshableViewModel
  {
    #region Fields

    public Uc_01_AppealsToSent owner;

    #endregion

    #region Ctor

    public Vm_01_AppealsToSent()
    {
      // Enabled only when the selected record's chosen file reports a signature (GotEds).
      VerifyFileEdsCommand
        = new EdRelayCommand(async x => await VerifyFileEdsAsync(), x => SelectedDoc?.SelectedFile != null && SelectedDoc.SelectedFile.GotEds);

      EditTextCommand 
        = new EdRelayCommand(async x => await EditTextAsync(), x => SelectedDoc?.SelectedNotifyText != null);
    }

    #endregion

    #region Commands

    #region Обновить данные

    private ICommand _RefreshDataCommand;
    public ICommand RefreshDataCommand
    { get { return _RefreshDataCommand ?? (_RefreshDataCommand = new EdRelayCommand(async (x) => await RefreshDataAsync(), x => !Busy)); } }

    public async Task RefreshDataAsync()
    {
      // A second refresh started while one runs returns at once instead of waiting.
      if (Busy)
        return;

      FooChecher.CheckFoo();
      // If either flag is set after CheckFoo, the refresh is skipped without touching Busy.
      if (DatabaseLogic.glockD || DatabaseLogic.glockL)
        return;

      Busy = true;

      try
      {
        Trace__Logger.Instance.Write("get stored settings 35");

        // When DCC is not ready, SourceDataList keeps its previous contents and is still filtered
        // below.
        if (DCC.IsReady())
        {
          MyOrgStoredSettings ss = await OrgSettingsInDB.GetMyOrgStoredSettingsAsync();
          try
          {
            SourceDataList = await BaseSingleTask<AppealsUploaderTask>.Instance.GetAppealsToSentAsync(ss);
          }
          catch (Exception ex)
          {
            // The load error is logged and shown but not rethrown, so filtering continues on the
            // old data.
            string errStr = "Ошибка при получении РК для отправки: " + ex.GetRootMessage();

            Sender_Logger.Instance.Write(errStr);
            errStr.ShowError();
          }
        }

        Trace__Logger.Instance.Write("filtrate 45");
        Filtrate();
        Trace__Logger.Instance.Write("process titles 48");
        ProcessTitles();
      }
      finally
      {
        // Busy is reset even if Filtrate or ProcessTitles throws.
        Busy = false;
      }
    }

    #endregion

    #region SendSelectedCommand

    private ICommand _SendSelectedCommand; 
    public ICommand SendSelectedCommand
    {
      get { return _SendSelectedCommand ?? (_SendSelectedCommand = new EdRelayCommand(async (x) => await SendSelectedAsync(), x => CanSendSelected())); }
    }
    
    private bool CanSendSelected()
    {
      // Enablement depends on SelectedDoc alone, whereas SendSelectedAsync sends every checked row
      // without verification errors.
      bool c = SelectedDoc != null 
                && !AppVariables.Offline
                && string.IsNullOrEmpty(SelectedDoc.VerifyErrors) 
                && SelectedDoc.SentProgress == SendProgressKind.Подготовка_к_отправке;
      return c;
    }

    private async Task SendSelectedAsync()
    {
      FooChecher.CheckFoo();
      if (DatabaseLogic.glockD || DatabaseLogic.glockL)
        return;

      bool needRefresh = false;
      // The snapshot taken here is reused after the window closes, so the reset loop sees exactly
      // the records that were offered for sending.
      OutRcViewModel[] rcsToSend = MainDocsList.Where(x => x.IsSelected && string.IsNullOrEmpty(x.VerifyErrors)).ToArray();

      Busy = true;

      try
      {
        SendProgressWindow w = new SendProgressWindow(rcsToSend);
        w.ShowDialog();

        // Any successful send refreshes all four outgoing modes, including this one.
        if (w.SentCount > 0)
        {
          needRefresh = true;

          IPO_SO.Locals.RaiseOnModeRefreshRequired(MainMenuItemKind.ИСХОДЯЩИЕ_00_ДляОтпр);          // Refresh ForSend
          IPO_SO.Locals.RaiseOnModeRefreshRequired(MainMenuItemKind.ИСХОДЯЩИЕ_01_Отправл);          // Refresh SendToday
          IPO_SO.Locals.RaiseOnModeRefreshRequired(MainMenuItemKind.ИСХОДЯЩИЕ_02_Принято);
          IPO_SO.Locals.RaiseOnModeRefreshRequired(MainMenuItemKind.ИСХОДЯЩИЕ_03_НеПринт);
        }

        CommandManager.InvalidateRequerySuggested();
      }
      catch (Exception ex)
      {
        Trace__Logger.Instance.Write(ex);
        ex.ShowError();
      }

      // Runs even when the window threw: each record in the snapshot is unlocked and put back into
      // the preparation state, whether it was sent or not.
      foreach (OutRcViewModel rc in rcsToSend)
      {
        rc.ProgressLocked = false;
        rc.SentProgress = SendProgressKind.Подготовка_к_отправке;
      }

      // Cleared before the reload because RefreshDataAsync returns immediately while Busy is true.
      Busy = false;

      if (needRefresh)
        await RefreshDataAsync();

      CommandManager.InvalidateRequerySuggested();
    }

    #endregion

    #region VerifyFileEdsCommand

    public ICommand VerifyFileEdsCommand { get; set; }

    private async Task VerifyFileEdsAsync()
    {
      if (Busy)
        return;

      Busy = true;

      try
      {
        // If no file matches the selected FileIsn, file is null and reading its Size throws, which
        // ends in the error message below.
        RcFileInfo[] files = await Hatiko.CurrentProvider.GetFileListAsync(SelectedDoc.Isn, true);
        RcFileInfo file = files.FirstOrDefault(x => x.Isn == SelectedDoc.SelectedFile.FileIsn);

        // Each check unloads into its own GUID-named folder under the temp path.
        string dir = Path.Combine(AppFolders.PathToTemp, Guid.NewGuid().ToString());
        Trace__Logger.Instance.Write(String.Format("UnloadFileAsync rcIsn:{0} fileIsn:{1} size:{2}", 
                                 SelectedDoc.Isn, SelectedDoc.SelectedFile.FileIsn, file.Size));

        string fPath = await Hatiko.CurrentProvider.UnloadFileV2Async(SelectedDoc.Isn, SelectedDoc.SelectedFile.FileIsn, dir);

        string[] sigs = new string[file.Sigs.Length];

        for (int i = 0; i < file.Sigs.Length; i++)
        {
          // Each signature's base64 content goes to its own .p7s file, and these paths are passed
          // to the info window with the unloaded file.
          string sigBytesPath = Path.Combine(TempStorageManager.TEMP_PATH, string.Format("{0}.p7s", Guid.NewGuid()));
          sigs[i] = sigBytesPath;

          File.WriteAllBytes(sigBytesPath, Convert.FromBase64String(file.Sigs[i].Content));
        }

        WindowHelper.ShowPkcsMessageInfo(MyMainWindow.Instance, fPath, file.DescriptFull, sigs);
      }
      catch (Exception ex)
      {
        ex.GetRootMessage().ShowError();
      }
      finally
      {
        Busy = false;
      }
    }

    #endregion

    #region EditTextCommand

    public ICommand EditTextCommand { get; set; }

    private async Task EditTextAsync()
    {
      TextsEditorDialog w = new TextsEditorDialog(SelectedDoc.Isn, SelectedDoc.SelectedNotifyText.TK);
      w.ShowDialog();

      // After the dialog closes, every notify text is reloaded from the repository, and then the
      // record is verified again.
      foreach (NotifyTextVM item in SelectedDoc.NotifiesTexts)
      {
        item.Text = OutAppealTextLinkRepo.GetText(SelectedDoc.Isn, item.TK);
      }

      MyOrgStoredSettings ss = await OrgSettingsInDB.GetMyOrgStoredSettingsAsync();

      await RcVerifierWrapper.StartVerifyAsync(ss, SelectedDoc);

      // Raising SelectedDoc also runs the override's SelectedDoc branch, which recomputes titles
      // and FilesIsEnabled.
      OnPropertyChanged("SelectedDoc");
      OnPropertyChanged("NotifiesTexts");
    }

    #endregion

    #endregion

    #region Titles

    private string _AdrTitle = "АДРЕСАТЫ [0]";
    public string AdrTitle
    {
      get { return _AdrTitle; }
      set { SetPropertyCustom(ref _AdrTitle, value); }
    }

    private string _FilTitle = "ФАЙЛЫ [0]";
    public string FilTitle
    {
      get { return _FilTitle; }
      set { SetPropertyCustom(ref _FilTitle, value); }
    }

    public void ProcessTitles()
    {
      DocTitle = String.Format("ДЛЯ ОТПРАВКИ [{0}]", MainDocsList.Count);

      // A null list, an empty list or a null first element all show a count of 0.
      if (SelectedDoc?.Addresses?.FirstOrDefault() == null)
        AdrTitle = String.Format("АДРЕСАТЫ [{0}]", 0);
      else
        AdrTitle = String.Format("АДРЕСАТЫ [{0}]", SelectedDoc.Addresses.Count);

      if (SelectedDoc?.Files?.FirstOrDefault() == null)
        FilTitle = String.Format("ФАЙЛЫ [{0}]", 0);
      else
        FilTitle = String.Format("ФАЙЛЫ [{0}]", SelectedDoc.Files.Count);
    }

    #endregion

    #region Filtrate

    protected override void Filtrate()
    {
      MainDocsList.Clear();
      for (int i = 0; i < SourceDataList.Length; i++)
      {
        OutRcViewModel rowItem = SourceDataList[i];

        if (String.IsNullOrEmpty(DocsFilter))
          MainDocsList.Add(rowItem);
        else
        {
          // Parts split on '+' must all match. Example: filter "12+road", number "A-12" and an
          // annotation containing "road" give cnt 2, equal to two parts, so the row is kept; if
          // only "12" matches, cnt is 1 and the row is dropped.
          string[] elems = DocsFilter.Split('+');
          byte cnt = 0;

          foreach (string _filterItem in elems)
          {
            if (rowItem.Number.ContainsIgnoreCase(_filterItem)
                || rowItem.AppealIdNumber.ContainsIgnoreCase(_filterItem)
                || rowItem.SenderName.ContainsIgnoreCase(_filterItem)
                || rowItem.Annotat.ContainsIgnoreCase(_filterItem))
              cnt++;
          }


          if (cnt == elems.Length)
            MainDocsList.Add(rowItem);
        }
      }

      // Publishes the new row count under the ИСХОДЯЩИЕ_00_ДляОтпр mode.
      CountArg arg = new CountArg(MainMenuItemKind.ИСХОДЯЩИЕ_00_ДляОтпр, MainDocsList.Count);
      IPO_SO.Locals.NotifyOnAppealsCountChanged(arg);
      ProcessTitles();
      // owner must be set before any filtering, or this throws.
      owner.mainListView.Cus_SelectItemInList();
    }

    #endregion

    #region On Changed Property

    public override void OnPropertyChanged([CallerMemberName] string callerProperty = "")
    {
      // The base is notified first, so bindings update before the reactions below.
      base.OnPropertyChanged(callerProperty);

      switch (callerProperty)
      {

        case "SelectedDoc":
          ProcessTitles();
          if (SelectedDoc == null)
            FilesIsEnabled = false;
          else
            FilesIsEnabled = CalcFileVisibility(SelectedDoc.SoOperation);
          break;

        case "DocsFilter":
          Filtrate();
          break;

      }
    }

    #endregion

    #region Clear

    public void Clear_Mode()
    {
      Clear_BDM();
    }

    #endregion

    #region On Show

    public async void OnShow()
    {
      // Set only when empty, so a previous count stays visible until the reload finishes.
      if (String.IsNullOrEmpty(DocTitle))
        DocTitle = "ДЛЯ ОТПРАВКИ [0]";
      // OnShow is async void, so its caller does not wait for this reload.
      await RefreshDataAsync();
    }

    #endregion

  }
}
