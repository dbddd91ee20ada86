/*
 * Code-behind of the all-appeals view: takes its view model from the DataContext set in XAML, asks
 * it to reload each time the control becomes visible, and hands it the leave check.
 */
using System.Windows;
using System.Windows.Controls;

namespace IPO_SO
{
    /// <summary>
    /// Логика взаимодействия для Uc_16_All_Appeals.xaml
    /// </summary>
    public partial class Uc_16_All_Appeals : UserControl, ICanLeave
    {
        readonly Vm_16_All_Appeals _mdl;

        public Uc_16_All_Appeals()
        {
            InitializeComponent();
            _mdl = (Vm_16_All_Appeals)DataContext;
        }

        private void VisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue) _mdl.OnShow();
        }

        public bool CanLeaveMode(out string denyReason) => _mdl.CanLeaveMode(out denyReason);
    }
}
