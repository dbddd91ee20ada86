/*
 * Shows a list of dictionaries through a WPF user control whose view model comes from the XAML
 * DataContext. Becoming visible calls the model's OnShow; becoming hidden calls Clear_Mode and
 * Memori.ForceClean, and CanLeaveMode is forwarded. Double-clicking a list item resolves a file
 * path for that item's dictionary kind and passes it to Process.Start. The SOATO administrative
 * tab empties and drops the model's AdmItems and AdmSource when hidden, while its list view awaits
 * RefreshAdmSoatosAsync when shown.
 */
using EdCloud;
using EdExtensions;
using EdModels;
using EdWpfPack;
using VeldeLin;
using Ookii.Dialogs.Wpf;
using System;
using System.Data.Entity;
using System.Diagnostics;
using System.IO.Compression;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace IPO_SO
{
    /// <summary>
    /// Логика взаимодействия для Uc_70_DictionariesSO.xaml
    /// </summary>
    public partial class Uc_70_DictionariesSO : UserControl, ICanLeave
    {
        Vm_70_DictionariesSO _mdl;

        public Uc_70_DictionariesSO()
        {
            InitializeComponent();
            // When Statiko.IsRunning is false the constructor returns before reading DataContext,
            // so _mdl stays null; the two SOATO handlers test for that.
            if (false == Statiko.IsRunning) return;
            _mdl = (Vm_70_DictionariesSO)this.DataContext;
        }

        private void VisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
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

        public bool CanLeaveMode(out string denyReason)
        {
            return _mdl.CanLeaveMode(out denyReason);
        }

        private void ListViewItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The sender is the clicked ListViewItem; any other sender, or an item whose content
            // is not a DictionaryVM, is ignored.
            var item = sender as ListViewItem;
            if (item == null) return;

            var dictionaryVM = item.Content as DictionaryVM;
            if (dictionaryVM == null) return;

            bool go = false;

            // The large classifiers (SOATO territories and streets) open only after the user
            // agrees to a slow-opening warning; every other kind opens at once.
            if ((dictionaryVM.Kind == DictionaryKind.ReAdministrativeTerritories)
                || (dictionaryVM.Kind == DictionaryKind.ReAddresses))
            {
                if (EdMessa.IsAgree($"Открытие справочника '{dictionaryVM.Caption}' может занять много времени. Продолжить?", "Запрос", System.Windows.Forms.MessageBoxIcon.Question))
                    go = true;
            }
            else
            {
                go = true;
            }

            if (go)
            {
                // The container is indexed by the item's Kind, so the opened path depends on the
                // kind alone.
                var path = DictionariesContainer.Current[dictionaryVM.Kind].GetPath();
                Process.Start(path);
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (_mdl.SelectedDictionary != null && _mdl.SelectedDictionary.Kind == DictionaryKind.ReRequestStatuses)
            {
                // Builds one line per request status as _code_name=code, with spaces in the name
                // turned to underscores and parentheses removed; e.g. code 3 with name "A (b)"
                // gives _3_A_b=3.
                var s = ReRequestsStatus_SPR.Instance.GetAll().Select(x => $"_{x.code}_{x.name?.Replace(' ', '_')?.Replace("(", "")?.Replace(")", "")}={x.code}").ToArray();
                string ss = string.Join("\r\n", s);
            }
        }

        private void admSoatoTab_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue is bool b)
                if (b == false)
                {
                    if(_mdl != null)
                    {
                        _mdl.AdmItems?.Clear();
                        _mdl.AdmSource?.Clear();

                        // Clearing first empties the collection instances themselves, which
                        // affects any other reference still holding them.
                        _mdl.AdmItems = null;
                        _mdl.AdmSource = null;
                    }
                }
        }

        private async void admListView_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue is bool b)
                if (b == true)
                {
                    if (_mdl != null)
                    {
                        await _mdl.RefreshAdmSoatosAsync();
                    }
                }
        }
    }
}
