/*
 * Drives a WPF user control whose view model, a Vm_01_AppealsToSent, is taken from the DataContext
 * that InitializeComponent sets up, and gives that view model a back-reference to the control.
 * Showing the control asks the view model to load. Hiding it clears the view model's mode and
 * calls Memori.ForceClean. The other handlers act on the view model's SelectedDoc: they open a
 * record or one of its files on double-click. They can also build an address, a 210 or a 310
 * parameter object, write it as indented JSON to a temp file and open that file through the shell.
 */
using EdExtensions;
using EdWpfPack;
using IPO_SO_Persistent;
using IPO_SO_Shared;
using VeldeLin;
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using IPO_SO_Loggers;

namespace IPO_SO
{
    public partial class Uc_01_AppealsToSent : UserControl, IRefreshableUserControl
    {
        /// <summary>
        /// Read once from DataContext in the constructor; every handler below goes through it.
        /// </summary>
        Vm_01_AppealsToSent _mdl;

        public Uc_01_AppealsToSent()
        {
            InitializeComponent();
            mainListView.SelectionMode = System.Windows.Controls.SelectionMode.Single;
            mainListView.SelectionMode = System.Windows.Controls.SelectionMode.Extended;
            // A direct cast: a DataContext of another type throws here, and a null DataContext
            // makes the next line throw.
            _mdl = (Vm_01_AppealsToSent)DataContext;
            _mdl.owner = this;
            // -showAllDocs: "Показать все" отмечено с запуска
            devShowAllCB.IsChecked = AppVariables.ShowAllDocs;
        }

        /// <summary>
        /// Implements IRefreshableUserControl by awaiting the view model's reload, so callers can
        /// refresh without knowing the view model type.
        /// </summary>
        public async Task RefreshDataInViewModelAsync()
        {
            await _mdl.RefreshDataAsync();
        }

        /// <summary>
        /// NewValue is the new visibility as a boxed bool: true triggers OnShow, false clears the
        /// view model's mode and then calls Memori.ForceClean.
        /// </summary>
        void VisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool) e.NewValue)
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
        /// Only rows whose Content is an OutRcViewModel react; the notice appears before the
        /// awaited open starts.
        /// </summary>
        private async void ListViewItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var lvi = sender as ListViewItem;
            if (lvi?.Content is OutRcViewModel selectedItem)
            {
                Notificator.ShowNotify(NotificationType.Info, "Ждите открытия РК");
                await RcViewer.ViewAsync(selectedItem.Isn);
            }
        }


        private async void ObrFilesListView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var lvi = sender as ListViewItem;
            // File rows carry both the record Isn and the file Isn, and the viewer needs both.
            if (lvi?.Content is SedRcFile_BVM fvm)
            {
                await FileViewer.ViewFileFromSedAsync(fvm.RcIsn, fvm.FileIsn);
            }
        }

        private void devShowAllCB_Checked(object sender, RoutedEventArgs e)
        {
            // The constructor sets IsChecked after InitializeComponent, so a true
            // AppVariables.ShowAllDocs can raise this handler at startup and copy the flag into
            // Statiko.ShowAllToSend.
            Statiko.ShowAllToSend = true;
        }

        private void devShowAllCB_Unchecked(object sender, RoutedEventArgs e)
        {
            Statiko.ShowAllToSend = false;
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

        private async void adrTestButton_Click(object sender, RoutedEventArgs e)
        {
            // The address source depends on RcKind: ВнСправка and ВнПисьмо use the first
            // correspondent's organisation, Заявление uses the first author. Any other kind leaves
            // soadr null, so nothing is opened.
            if (_mdl.SelectedDoc != null)
            {
                SO_Address soadr = null;
                try
                {
                    if (_mdl.SelectedDoc.RcKind == EdDelo.RcType.ВнСправка || _mdl.SelectedDoc.RcKind == EdDelo.RcType.ВнПисьмо)
                    {
                        var corrs = await Hatiko.CurrentProvider.GetRcCorrespsAsync(_mdl.SelectedDoc.Isn);
                        var corr = corrs.FirstOrDefault();
                        // FirstOrDefault plus ?. hand a null organisation to the helper when the
                        // record has no correspondents.
                        var org = corr?.Organiz;
                        soadr = AddressHelper.GenerateAddressFoSoByOrg(org);
                    }
                    if (_mdl.SelectedDoc.RcKind == EdDelo.RcType.Заявление)
                    {
                        var authors = await Hatiko.CurrentProvider.GetRcAuthorsAsync(_mdl.SelectedDoc.Isn);
                        soadr = AddressHelper.GenerateAddressFoSoByCitizen(authors.FirstOrDefault());
                    }

                }
                catch (Exception ex)
                {
                    // After an error soadr usually stays null, so the JSON step below is skipped.
                    ex.ShowError();
                }

                if (soadr != null)
                {
                    var soadrJson = JsonConvert.SerializeObject(soadr, Formatting.Indented);
                    // Appending .json to the temp name lets Process.Start open the file with the
                    // program associated with that extension.
                    var f = Path.GetTempFileName() + ".json";
                    File.WriteAllText(f, soadrJson);
                    Process.Start(f);
                }
            }
            else "Выберите РК".ShowStop();
        }

        private async void getCaseNumButton_Click(object sender, RoutedEventArgs e)
        {
            var obrs = await DataExtractorToSend.GetCaseNumAsync(23724);
        }

        private async void create210paramsButton_Click(object sender, RoutedEventArgs e)
        {
            if (_mdl.SelectedDoc == null)
            {
                "Выберите РК".ShowStop();
                return;
            }
            try
            {
                // The sender is built from the organisation settings stored in the database; using
                // disposes it once the JSON has been written and opened.
                var storedSettings = await OrgSettingsInDB.GetMyOrgStoredSettingsAsync();
                using (var aps = new AppealSender(storedSettings))
                {
                    var p210obj = await aps.Create_210_ParamAsync(_mdl.SelectedDoc);
                    var tempFile = Path.GetTempFileName() + ".json";
                    var p210str = JsonConvert.SerializeObject(p210obj, Formatting.Indented);
                    File.WriteAllText(tempFile, p210str);
                    Process.Start(tempFile);
                }
            }
            catch (Exception ex)
            {
                ex.ShowError();
            }
        }

        private async void create310paramsButton_Click(object sender, RoutedEventArgs e)
        {
            if (_mdl.SelectedDoc == null)
            {
                "Выберите РК".ShowStop();
                return;
            }
            try
            {
                var storedSettings = await OrgSettingsInDB.GetMyOrgStoredSettingsAsync();
                using (var aps = new AppealSender(storedSettings))
                {
                    // The 310 parameters need the flat record fetched by Isn in addition to the
                    // selected document.
                    var flatRc = await Hatiko.CurrentProvider.GetFlatRcSqlAsync(_mdl.SelectedDoc.Isn);
                    var p310obj = await aps.Create_310_ParamAsync(_mdl.SelectedDoc, flatRc);
                    var tempFile = Path.GetTempFileName() + ".json";
                    var p310str = JsonConvert.SerializeObject(p310obj, Formatting.Indented);
                    File.WriteAllText(tempFile, p310str);
                    Process.Start(tempFile);
                }
            }
            catch (Exception ex)
            {
                ex.ShowError();
            }
        }
    }
}
