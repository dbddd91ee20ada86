/*
 * Administrative control whose button handlers run maintenance and diagnostic actions. They clear
 * the current user's record locks, fetch appeals, requests and responses from the remote service
 * and open the JSON in the shell, collect, clear and upload log files, call reception-person
 * endpoints, and drive a database-cleanup tab. Most network handlers first load the organisation's
 * stored settings with OrgSettingsInDB.GetMyOrgStoredSettingsAsync and pass that object to the
 * downloader or SoCore call. Most handlers wrap their work in try/catch and report failures in a
 * message box. The cleanup handlers keep no state of their own: they read and write the
 * Vm_999_Adminka found in DataContext and do nothing when it is absent or of another type.
 */
using DocumentFormat.OpenXml.Math;
using EdCloud;
using EdExtensions;
using IPO_SO_Loggers;
using IPO_SO_Persistent;
using IPO_SO_Shared;
using VeldeLin;
using System;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Windows;
using System.Windows.Controls;
using System.Data.Entity;

namespace IPO_SO
{
    /// <summary>
    /// Логика взаимодействия для UC_999_Adminka.xaml
    /// </summary>
    public partial class Uc_999_Adminka : UserControl
    {
        public Uc_999_Adminka()
        {
            InitializeComponent();
            // Both pickers start two days before today; their SelectedDate is passed unchanged as
            // the date argument of the request and response queries.
            this.getRequestsCreateDateDatePicker.SelectedDate = DateTime.Today.AddDays(-2);
            this.getResponsesCreateDateDatePicker.SelectedDate = DateTime.Today.AddDays(-2);
        }

        /// <summary>
        /// Spins the indeterminate bar and disables the whole control while a query runs; the
        /// request and response handlers call it with true before their try and with false after
        /// the catch, so the control comes back after success, an error status or an exception.
        /// </summary>
        private void SetBusy(bool state)
        {
            pb1.IsIndeterminate = state;
            this.IsEnabled = !state;
        }

        private async void dropCheckinsButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The null check comes first because both the confirmation text and the locks
                // being cleared belong to the current user; without one the handler only warns and
                // returns.
                if (DatabaseLogic.CurrentUser == null)
                {
                    Notificator.ShowNotify(NotificationType.Warning, "Пользователь не активирован");
                    return;
                }

                if (EdMessa.IsAgree($"Будут удалены все блокировки записей для {DatabaseLogic.CurrentUser?.Login}", "Запрос", System.Windows.Forms.MessageBoxIcon.Question))
                {
                    // Reached only when the user agrees in the dialog; declining leaves the locks
                    // untouched and shows nothing.
                    await CheckinRepo.ClearCurrentCheckinsAsync();
                    Notificator.ShowNotify(NotificationType.Info, "Операция выполнена успешно");
                }
            }
            catch (Exception ex)
            {
                Trace__Logger.Instance.Write(ex, nameof(dropCheckinsButton_Click));
                EdMessa.ShowError(ex, "Ошибка");
            }
        }
        

        private void mergeAplStatusesBtn_Click(object sender, RoutedEventArgs e)
        {
            // Runs the merge synchronously on the UI thread, so the window waits until it
            // finishes.
            AppealsStatusesRepo.Merge();
        }

        private async void getExactObrButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A failure in settings, download, file read or parsing is caught below and shown,
                // so it does not escape the async void handler.
                var ss = await OrgSettingsInDB.GetMyOrgStoredSettingsAsync();

                // An empty service URL stops the handler before any request is built, giving a
                // clear message instead of a failed download.
                if (String.IsNullOrEmpty(ss.SO_URL))
                {
                    EdMessa.ShowError("Не задан URL для подключения к системе обращений.", "Ошибка");
                    return;
                }

                // The text box value goes into the request as the appeal identifier, together with
                // the organisation's SO_KEY; the status handler reads the same text box.
                string requestJson = ParamGenerator.Dev_GetReceiveSingleAgainParams(ss.SO_KEY, exactObrTextBox.Text);
                var responseInfo = await AppealsDownloader.GetAppealsToFileAsync(ss, requestJson,true);

                string txt = System.IO.File.ReadAllText(responseInfo.FilePath);

                // Parsing the saved file into SO_Appeal[] means a body that is not a valid appeal
                // array throws here and reaches the catch, so the file is then not opened.
                var result = Newtonsoft.Json.JsonConvert.DeserializeObject<SO_Appeal[]>(txt);

                // Process.Start on a file path opens it with the program the shell associates with
                // its extension.
                System.Diagnostics.Process.Start(responseInfo.FilePath);
            }
            catch (Exception ex)
            {
                Trace__Logger.Instance.Write(ex, nameof(getExactObrButton_Click));
                EdMessa.ShowError(ex, "Ошибка");
            }
        }

        /// <summary>
        /// Each of these four handlers raises one notification of a different NotificationType,
        /// with the type name as its text, so every style can be shown on demand.
        /// </summary>
        private void Button_Click1(object sender, RoutedEventArgs e)
        {
            Notificator.ShowNotify(NotificationType.Error, "Error");
        }

        private void Button_Click2(object sender, RoutedEventArgs e)
        {
            Notificator.ShowNotify(NotificationType.Info, "Info");
        }

        private void Button_Click3(object sender, RoutedEventArgs e)
        {
            Notificator.ShowNotify(NotificationType.Success, "Success");
        }

        private void Button_Click4(object sender, RoutedEventArgs e)
        {
            Notificator.ShowNotify(NotificationType.Warning, "Warning");
        }

        private async void getRequestsBtn_Click(object sender, RoutedEventArgs e)
        {
            SetBusy(true);
            try
            {
                var ss = await OrgSettingsInDB.GetMyOrgStoredSettingsAsync();

                // A ticked receiver checkbox narrows the search to the current organisation's UNP;
                // unticked, or an indeterminate state, passes null.
                string unp = this.getRequestsReceiverSearchCheckBox.IsChecked == true ? ss.CurrentOrgUnp : null;

                bool? onlyApproved = null;
                // The same checkbox drives isAnswered: ticked passes false, otherwise null;
                // isFromOrg is passed as null.
                onlyApproved = this.getRequestsReceiverSearchCheckBox.IsChecked == true ? (bool?)false : null;

                // SelectedDate is a nullable DateTime, so a cleared picker sends null.
                var res = await SoCore.GetZaprosesAsync(Trace__Logger.Instance, ss, 1, 100, getRequestsCreateDateDatePicker.SelectedDate, unp, isAnswered: onlyApproved, isFromOrg: null);

                // A non-OK status shows the response body as the error text and writes no file.
                if (res.StatusCode != System.Net.HttpStatusCode.OK)
                {
                    EdMessa.ShowError(res.ResponseContent, "Ошибка");
                }
                else
                {
                    // The body is passed through JContentRemover.RemoveFileContent before saving,
                    // so the viewer shows that processed text rather than the raw response.
                    string fv = JContentRemover.RemoveFileContent(res.ResponseContent, false);
                    // GetTempFileName creates an empty file and returns its path; appending .json
                    // gives a separate path whose extension lets Process.Start open it in a
                    // JSON-capable program.
                    var tempFile = System.IO.Path.GetTempFileName() + ".json";
                    System.IO.File.WriteAllText(tempFile, fv);

                    System.Diagnostics.Process.Start(tempFile);
                }
            }
            catch (Exception ex)
            {
                Trace__Logger.Instance.Write(ex, nameof(getRequestsBtn_Click));
                EdMessa.ShowError(ex, "Ошибка");
            }
            SetBusy(false);
        }

        private async void getResponsesBtn_Click(object sender, RoutedEventArgs e)
        {
            SetBusy(true);
            try
            {
                var ss = await OrgSettingsInDB.GetMyOrgStoredSettingsAsync();

                // Unlike the request query, the receiver filter falls back to the organisation
                // name: an empty CurrentOrgUnp with a set CurrentOrgName sends the name, and an
                // unticked box sends null.
                string unp = this.getResponsesReceiverSearchCheckBox.IsChecked == true ?
                    (String.IsNullOrEmpty(ss.CurrentOrgUnp) ? ss.CurrentOrgName : ss.CurrentOrgUnp) : null;

                // No answered or origin filter is passed here, only the date and the receiver.
                var res = await SoCore.GetOtvetesAsync(Trace__Logger.Instance, ss, 1, 100, this.getResponsesCreateDateDatePicker.SelectedDate, unp);

                if (res.StatusCode != System.Net.HttpStatusCode.OK)
                {
                    EdMessa.ShowError(res.ResponseContent, "Ошибка");
                }
                else
                {
                    // Same processing, save-to-temp and open steps as the request handler.
                    string fv = JContentRemover.RemoveFileContent(res.ResponseContent, false);
                    var tempFile = System.IO.Path.GetTempFileName() + ".json";
                    System.IO.File.WriteAllText(tempFile, fv);

                    System.Diagnostics.Process.Start(tempFile);
                }
            }
            catch (Exception ex)
            {
                Trace__Logger.Instance.Write(ex, nameof(getResponsesBtn_Click));
                EdMessa.ShowError(ex, "Ошибка");
            }
            SetBusy(false);
        }



        private async void getStatusObrButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var ss = await OrgSettingsInDB.GetMyOrgStoredSettingsAsync();

                // Uses the identifier from the same text box as the exact-appeal download;
                // failures show only the exception message and are not traced.
                var status = await AppealsDownloader.GetAppealStatusCodeAsync(ss, exactObrTextBox.Text);

                EdMessa.ShowInfo(status.ToString(), "Информация");
            }
            catch (Exception ex)
            {
                EdExtensions.EdMessa.ShowError(ex.Message, "Ошибка");
            }
        }

        private async void getNewObrButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var ss = await OrgSettingsInDB.GetMyOrgStoredSettingsAsync();

                if (String.IsNullOrEmpty(ss.SO_URL))
                {
                    EdMessa.ShowError("Не задан URL для подключения к системе обращений.", "Ошибка");
                    return;
                }

                // GenerateForMainTask receives a one-element code array; the downloaded file is
                // opened directly, without the parse step of the exact-appeal handler.
                string requestJson = ParamGenerator.GenerateForMainTask(ss.SO_KEY, new[] { "9" });
                var responseInfo = await AppealsDownloader.GetAppealsToFileAsync(ss, requestJson, true);

                System.Diagnostics.Process.Start(responseInfo.FilePath);
            }
            catch (Exception ex)
            {
                Trace__Logger.Instance.Write(ex, nameof(getNewObrButton_Click));
                EdMessa.ShowError(ex, "Ошибка");
            }
        }

        private void collectLogsButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The logs folder is the source and the temp folder the destination; success shows
                // no message.
                EdLogFilesManager.CollectCurrentAndPreviousMonthLogs(AppFolders.PathToLogs, AppFolders.PathToTemp);
            }
            catch (Exception ex)
            {
                Trace__Logger.Instance.Write(ex, nameof(collectLogsButton_Click));
                EdMessa.ShowError(ex, "Ошибка");
            }
        }

        private void clearLogsButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Success is recorded three ways, as a message box, a UserLog row through
                // DB_UserLog_Repo_Wrapper and a trace line, and none of them happen if
                // ClearOldLogs throws.
                EdLogFilesManager.ClearOldLogs(AppFolders.PathToLogs);
                EdMessa.ShowInfo("Удаление логов выполнено успешно. Логи за текущий и предыдущий месяцы не обрабатывались.","Информация");

                DB_UserLog_Repo_Wrapper.Add("Удаление логов выполнено успешно",UserLogKind.UserLog);
                Trace__Logger.Instance.Write("Удаление логов выполнено успешно", nameof(clearLogsButton_Click));
            }
            catch (Exception ex)
            {
                Trace__Logger.Instance.Write(ex, nameof(clearLogsButton_Click));
                EdMessa.ShowError(ex, "Ошибка");
            }
        }

        private async void uploadLogsButton_Click(object sender, RoutedEventArgs e)
        {
            string zipPath;
            // Disabling the control directly, not through SetBusy, blocks further clicks without
            // starting the progress bar; it is re-enabled after the catch whatever the outcome.
            this.IsEnabled = false;
            try
            {
                // Collection runs inside the try, so a failure here (a locked log file, a missing
                // folder) is shown by the error handler below like an upload error.
                EdLogFilesManager.CollectCurrentAndPreviousMonthLogsV2(AppFolders.PathToLogs, AppFolders.PathToTemp, removeMestoraboti: true, out zipPath);

                // The organisation client id is passed as a string, with the "zip" extension, to
                // the upload; without an id nothing is sent, although the archive has already been
                // built.
                if (AppVariables.CurrentUserOrgClientId != null)
                {
                    await LogUploader.UploadAsync(AppOnFtp._2_SOBR, zipPath, AppVariables.CurrentUserOrgClientId.Value.ToString(), "zip");
                    EdMessa.ShowInfo("Отправка завершена успешно.", "Информация");
                }
                else
                {
                    EdMessa.ShowInfo("Требуется идентификатор текущей организации.", "Информация");
                }
            }
            catch (Exception ex)
            {
                // Upload and collection errors show the root message under a send-specific caption
                // and are not traced.
                EdMessa.ShowError(ex.GetRootMessage(), "Ошибка при отправке");
            }
            this.IsEnabled = true;
        }

        private async void unloadOrgIds_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var ss = await OrgSettingsInDB.GetMyOrgStoredSettingsAsync();
                // The reception-person calls log through ReceiveLogger and show the response body
                // whatever its status code.
                var response = await SoCore.GetReOrgReceptionPersonsListAsync(ReceiveLogger.Instance, ss);
                EdMessa.ShowInfo(response.ResponseContent, "Информация");
            }
            catch (Exception ex)
            {
                Trace__Logger.Instance.Write(ex, nameof(unloadOrgIds_Click));
                EdMessa.ShowError(ex, "Ошибка");
            }
        }

        private async void createComradeBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var ss = await OrgSettingsInDB.GetMyOrgStoredSettingsAsync();
                // Creates a reception person with the same fixed placeholder text in all four
                // fields and shows the service's reply.
                var response = await SoCore.CreateReOrgReceptionPersonAsync(ReceiveLogger.Instance, ss, "test", "test", "test", "test");
                EdMessa.ShowInfo(response.ResponseContent, "Информация");
            }
            catch (Exception ex)
            {
                Trace__Logger.Instance.Write(ex, nameof(createComradeBtn_Click));
                EdMessa.ShowError(ex, "Ошибка");
            }
        }

        private async void getAplMissBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var ss = await OrgSettingsInDB.GetMyOrgStoredSettingsAsync();
                // Shows the returned count as text; failures show only the root message and are
                // not traced.
                var cnt = await SoCore.GetReOrgAppealMissionsActiveCountAsync(ReceiveLogger.Instance, ss);
                
                EdMessa.ShowInfo(cnt.ToString(), "Информация");
            }
            catch (Exception ex)
            {
                EdMessa.ShowError(ex.GetRootMessage(),"Ошибка");
            }
        }

        private async void cleanDbTabControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Acts only when the tab becomes visible; hiding it does nothing, so each showing
            // reloads the organisations and resets the cleanup inputs.
            if (e.NewValue is Boolean b && b)
            {
                var vm = this.DataContext as Vm_999_Adminka;

                if (vm != null)
                {
                    // The minimal start date is filled before the organisation list is awaited;
                    // the UI stays responsive while FillOrgsToDeleteAsync runs.
                    vm.FillMinimalStartCleanDate();
                    await vm.FillOrgsToDeleteAsync();

                    var actual = vm.OrgsToClear.Where(x=>!x.Deleted).ToArray();

                    // With exactly one organisation not marked Deleted it is preselected and
                    // select-all is disabled, since there is nothing else to choose; with zero or
                    // several nothing is checked automatically.
                    if (actual.Length == 1)
                    {
                        actual[0].IsChecked = true;
                        this.selectAllToCleanButton.IsEnabled = false;
                    }

                    // Each showing sets the second clean date to one month before today and the
                    // kind to WithoutAnswers, and empties the history and item lists from any
                    // earlier visit.
                    vm.CleanDbDate2 = DateTime.Today.AddMonths(-1);
                    vm.SelectedCleanKind = (int)CleanKind.WithoutAnswers;
                    vm.CleanHistoryItems.Clear();
                    vm.ItemsToClean.Clear();
                }
            }
        }

        private void orgsToCleanCB_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged is a bubbling routed event, so marking it handled keeps it from
            // reaching an enclosing TabControl, which would treat it as its own tab change.
            e.Handled = true;

            var vm = this.DataContext as Vm_999_Adminka;
            
            if (vm != null)
            {
                // Recounts checked organisations from scratch and hands the number to the view
                // model to rebuild its summary text; the checkbox and select-all handlers do the
                // same.
                var cnt = vm.OrgsToClear.Count(x => x.IsChecked);
                vm.SetOrgsToClearStr(cnt);
            }
        }

        private void orgToDelCheckBox_Click(object sender, RoutedEventArgs e)
        {
            var vm = this.DataContext as Vm_999_Adminka;
            if (vm != null)
            {
                var cnt = vm.OrgsToClear.Count(x => x.IsChecked);
                vm.SetOrgsToClearStr(cnt);
            }
        }

        private void selectAllToCleanButton_Click(object sender, RoutedEventArgs e)
        {
            var vm = this.DataContext as Vm_999_Adminka;
            if (vm != null)
            {
                // Checks every organisation in the list, including ones marked Deleted, unlike the
                // single-organisation preselect on tab show.
                foreach (var item in vm.OrgsToClear)
                    item.IsChecked = true;

                var cnt = vm.OrgsToClear.Count(x => x.IsChecked);
                vm.SetOrgsToClearStr(cnt);
            }
        }

        private void refreshCleanHistoryButton_Click(object sender, RoutedEventArgs e)
        {
            var vm = this.DataContext as Vm_999_Adminka;

            if (vm != null)
            {
                try
                {
                    // The list is cleared before the query, so a failed read does not mix old and
                    // new rows, though a failure during enumeration can leave some rows added.
                    vm.CleanHistoryItems.Clear();

                    // The query runs lazily as the foreach enumerates it, which happens inside the
                    // using block, before the context is disposed.
                    using (IpoContext context = DCC.Get())
                    {
                        // Only rows of kind ClearHistory are read, in the order the database
                        // returns them, since no ordering is applied.
                        var tmp = context.Table_UserLogs.Where(x => x.Kind == UserLogKind.ClearHistory);

                        foreach (var item in tmp)
                        {
                            var im = new CleanHistoryItem();
                            im.DateTs = item.DateAndTime;
                            im.Action = item.Message;
                            im.UserIpo = item.Login;
                            im.Host = item.Host;
                            im.UserIpoOrgName = item.OrgName;

                            vm.CleanHistoryItems.Add(im);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Trace__Logger.Instance.Write(ex, nameof(refreshCleanHistoryButton_Click));
                    EdExtensions.EdMessa.ShowError(Exts_General.GetRootMessage(ex), "Ошибка");
                }
            }
        }

        private void unloadCleanHistoryButton_Click(object sender, RoutedEventArgs e)
        {
            var vm = this.DataContext as Vm_999_Adminka;
            
            if (vm != null)
            {
                // Exports what is currently in the list, so the history has to be refreshed first;
                // an empty list stops before the folder dialog opens.
                if (vm.CleanHistoryItems.Count == 0)
                {
                    EdMessa.ShowInfo("Нечего выгружать.", "Информация");
                    return;
                }

                Ookii.Dialogs.Wpf.VistaFolderBrowserDialog vfbd = new Ookii.Dialogs.Wpf.VistaFolderBrowserDialog();

                if (vfbd.ShowDialog() == true)
                {
                    try
                    {
                        // Output goes to a ListOfDeletions subfolder of the chosen folder;
                        // CreateDirectory does nothing if it already exists.
                        string outDir = System.IO.Path.Combine(vfbd.SelectedPath, "ListOfDeletions");
                        System.IO.Directory.CreateDirectory(outDir);

                        // The second-resolution timestamp keeps successive exports apart unless
                        // two are made within the same second.
                        string outFile = System.IO.Path.Combine(outDir, "ListOfDeletions_" + DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") + ".txt");

                        var fbuilder = new System.Text.StringBuilder();

                        foreach (var item in vm.CleanHistoryItems)
                        {
                            // One line per item, fields separated by two tabs in the order date,
                            // action, login, host, organisation name; the date uses the current
                            // culture's default format.
                            fbuilder.AppendLine(item.DateTs.ToString() + "\t\t" + item.Action + "\t\t" + item.UserIpo + "\t\t" + item.Host + "\t\t" + item.UserIpoOrgName);
                        }
                        System.IO.File.WriteAllText(outFile, fbuilder.ToString(), System.Text.Encoding.UTF8);

                        // Opens the output folder, not the file, in the shell.
                        Process.Start(outDir);
                    }
                    catch (Exception ex)
                    {
                        Trace__Logger.Instance.Write(ex, nameof(unloadCleanHistoryButton_Click));
                        EdExtensions.EdMessa.ShowError(Exts_General.GetRootMessage(ex), "Ошибка");
                    }
                }
            }
        }

        
    }
}
