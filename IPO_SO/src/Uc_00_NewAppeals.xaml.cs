/*
 * Code-behind for a WPF user control. It gets its view model from the DataContext that the XAML
 * sets and hands visibility changes, leave checks and refreshes to that model. Its mouse and
 * button handlers act on the model's SelectedDoc: a double-click on an attached file opens it and
 * marks the document viewed, and a double-click on the main list runs ProcessAppealCommand. Image
 * clicks open modal windows for the selected document. A test button rebuilds a service file from
 * the stored request response and opens it as a temporary text file.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using EdExtensions;
using EdWpfPack;

using IPO_SO_Persistent;
using VeldeLin;

using Newtonsoft.Json;

namespace IPO_SO
{
    public partial class Uc_00_NewAppeals : UserControl, ICanLeave, IRefreshableUserControl
    {
        public Uc_00_NewAppeals()
        {
            this.InitializeComponent();
            // The cast only works if the XAML declares a Vm_00_NewAppeals as DataContext, and
            // InitializeComponent must run first to create it; setting owner gives the model a
            // reference back to this control.
            this._mdl = (Vm_00_NewAppeals)this.DataContext;
            this._mdl.owner = this;
        }


        private Vm_00_NewAppeals _mdl;
        public async Task RefreshDataInViewModelAsync()
        {
            await this._mdl.RefreshDataAsync();
        }

        private void VisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // NewValue arrives boxed, so it is type-checked before unboxing; any value other than
            // true counts as hidden.
            if (e.NewValue is bool && (bool)e.NewValue)
                this._mdl.OnShow();
            else
            {
                this._mdl.Clear_Mode();
                Memori.ForceClean();
            }
        }

        public bool CanLeaveMode(out string denyReason) => this._mdl.CanLeaveMode(out denyReason);

        private void ObrFilesListView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Only items whose content implements IFileViewModel are handled; other double-clicks
            // are ignored.
            if (sender is ListViewItem lvItm
                && lvItm.Content is IFileViewModel fi)
            {
                FileViewer.ViewFileFromIpo(fi.Id);
                // The viewed state is stored twice, in ViewedDocsRepo by document id and on the
                // selected document object.
                if (_mdl.SelectedDoc != null) {
                    ViewedDocsRepo.Add(_mdl.SelectedDoc.Id);
                    _mdl.SelectedDoc.Viewed = true;
                }
            }
        }

        private void mainLVMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Checking CanExecute first makes the double-click do nothing while the command is
            // disabled.
            if (this._mdl.ProcessAppealCommand.CanExecute(null)) this._mdl.ProcessAppealCommand.Execute(this);
        }

        private void SoprImage_MouseUp(object sender, MouseButtonEventArgs e)
        {
            SoprLettersListWindow slw = new SoprLettersListWindow(this._mdl.SelectedDoc);
            slw.ShowDialog();
        }
    
        private async void testServiceFileButton_Click(object sender, RoutedEventArgs e)
        {
            if (this._mdl.SelectedDoc == null)
            {
                EdMessa.ShowStop("Выберите документ", "Стоп");
                return;
            }

            // The stored response bytes are read as UTF-8 JSON and rebuilt into an SO_Appeal,
            // which is then formatted together with the document's DATE_IN.
            var responseContentBytes = await UsersRequestsRepo.GetResponseContentAsync(this._mdl.SelectedDoc.UserRequestId);
            string responseContentJson = System.Text.Encoding.UTF8.GetString(responseContentBytes);
            var rCont = JsonConvert.DeserializeObject<SO_Appeal>(responseContentJson);
            var result = ServiceFileCreator.GenerateServiceFileContent(rCont, this._mdl.SelectedDoc.DATE_IN);

            var fullStrBytes = result.GetAsUtf8BomByteArray();
            // Appending ".txt" to the temp name gives a new path, so Process.Start opens the file
            // with the program registered for text files.
            var tmpFilePath = Path.GetTempFileName()+".txt";
            File.WriteAllBytes(tmpFilePath, fullStrBytes);
            Process.Start(tmpFilePath);
        }

        private void clearDocFilter_Click(object sender, RoutedEventArgs e)
        {
            _mdl.DocsFilter = null;
        }

        private void deleteAplButton_Click(object sender, RoutedEventArgs e)
        {

        }

        private void testparDocButton_Click(object sender, RoutedEventArgs e)
        {
            // The window is opened with both constructor arguments null.
            ParentDocsWindow w = new ParentDocsWindow(null, null);
            w.ShowDialog();
        }

        private void IsControlImage_MouseUp(object sender, MouseButtonEventArgs e)
        {
            ControlOrgsListWindow w = new ControlOrgsListWindow(_mdl.SelectedDoc.Id, _mdl.SelectedDoc.IdentificationNumber);
            w.ShowDialog();
        }
    }
}
