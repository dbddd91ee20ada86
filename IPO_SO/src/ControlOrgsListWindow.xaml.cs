using System.Linq;
using System.Windows;

namespace IPO_SO
{
    /// <summary>
    /// Организации, на контроле у которых обращение (CONTROL_ORGS); 1 - снято с контроля.
    /// </summary>
    public partial class ControlOrgsListWindow : Window
    {
        internal ControlOrgsListWindow(int inAppealId, string idn)
        {
            InitializeComponent();
            Owner = Application.Current?.MainWindow;
            Title = "Контроль обращения " + idn;
            using (var db = DCC.Get())
                orgsListView.ItemsSource = db.Table_ControlOrgs.Where(x => x.InAppealId == inAppealId).ToArray();
        }
    }
}
