/*
 * Connects a WPF user control to its view model from the XAML DataContext. Becoming visible calls
 * the model's OnShow; becoming hidden calls Clear_Mode, then Memori.ForceClean. CanLeaveMode is
 * forwarded to the model.
 */
using VeldeLin;
using System.Windows;
using System.Windows.Controls;

namespace IPO_SO
{
    /// <summary>
    /// Логика взаимодействия для Uc_50_ManageNotify.xaml
    /// </summary>
    public partial class Uc_50_ManageNotify : UserControl, ICanLeave
    {
        Vm_50_ManageNotify _mdl;

        public Uc_50_ManageNotify()
        {
            InitializeComponent();
            // Must follow InitializeComponent, which assigns the DataContext; the cast throws if
            // it holds another type.
            _mdl = (Vm_50_ManageNotify)this.DataContext;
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
    }

    internal sealed class Vm_50_ManageNotify : BaseModeVm, IOnShow
    {
        public void OnShow()
        {

        }

        public void Clear_Mode()
        {

        }
    }



}
