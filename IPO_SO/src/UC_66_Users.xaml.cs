/*
 * Users screen code-behind that relays to its view model: becoming visible calls OnShow, becoming
 * hidden clears the list and calls Memori.ForceClean, and leave checks are delegated.
 */
using System.Windows;
using System.Windows.Controls;

namespace IPO_SO
{
    /// <summary>
    /// Interaction logic for UC_66_Users.xaml
    /// </summary>
    public partial class Uc_66_Users : UserControl, ICanLeave
    {
        Vm_66_Users _mdl;
        public Uc_66_Users()
        {
            InitializeComponent();
            // DataContext is read only after InitializeComponent; the cast throws if it holds
            // another type.
            _mdl = (Vm_66_Users)DataContext;
        }

        private void VisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue is bool isVisible && isVisible)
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
    }
}
