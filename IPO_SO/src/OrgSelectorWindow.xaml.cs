/*
 * Modal list for picking an organization, owned by the main window, with the current organization
 * preselected; OK closes it only when an item is selected.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace IPO_SO
{
    /// <summary>
    /// Выбор организации из списка
    /// </summary>
    public partial class OrgSelectorWindow : Window
    {
        internal OrgSelectorWindow(IEnumerable<IpoOrgVm> orgs, int? selectedId)
        {
            InitializeComponent();
            Owner = MyMainWindow.Instance;
            orgsListView.ItemsSource = orgs;
            // With a null selectedId, or an id not in the list, no item is preselected.
            orgsListView.SelectedItem = orgs.FirstOrDefault(x => x.Id == selectedId);
            orgsListView.Cus_SelectItemInList();
        }

        /// <summary>Выбранная организация (после DialogResult = true)</summary>
        internal IpoOrgVm SelectedOrg => orgsListView.SelectedItem as IpoOrgVm;

        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            if (SelectedOrg != null) DialogResult = true;
        }
    }
}
