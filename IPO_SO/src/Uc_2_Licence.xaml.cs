/*
 * Drives a licence screen whose view model is taken from the DataContext set in markup, and calls
 * that model from control events. When the control becomes visible it refreshes the model and
 * resets its change flags; when hidden it clears the model and forces a memory clean. The leave
 * check and the button and label handlers pass straight to the model or show its text fields in an
 * info message.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using EdExtensions;

namespace IPO_SO
{
    /// <inheritdoc cref="UserControl" />
    /// <summary>
    ///     Interaction logic for Uc_2_Licence.xaml
    /// </summary>
    public partial class Uc_2_Licence : ICanLeave
    {
        #region *** PRO ***

        /// <summary>Модель данных.</summary>
        Vm_2_Licence _mdl;

        #endregion *** PRO ***

        #region *** CTOR ***

        /// <summary>Конструктор.</summary>
        public Uc_2_Licence()
        {
            InitializeComponent();
            // After InitializeComponent the DataContext must already be a Vm_2_Licence; any other
            // type makes this cast throw.
            _mdl = (Vm_2_Licence)DataContext;
        }

        #endregion *** CTOR ***

        #region *** EVENT ***

        /// <summary>Изменение видимости контрола.</summary>
        void VisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Only a boolean true counts as shown; false or any non-bool value takes the hide
            // branch.
            if (e.NewValue is bool b && b)
            {
                _mdl.OnShow();
                _mdl.Loaded = true;
                // Cleared after OnShow, so the freshly shown state starts as unchanged.
                _mdl.GotChanges = false;
            }
            else
            {
                _mdl.Clear_Mode();
                Memori.ForceClean();
            }
        }

        /// <summary>[ICanLeave] Разрешение на покидание.</summary>
        public bool CanLeaveMode(out string denyReason)
        {
            return _mdl.CanLeaveMode(out denyReason);
        }

        private void refreshLicButton_Click(object sender, RoutedEventArgs e)
        {
            _mdl.OnShow();
            // OnShow runs before ReactivateLicense, so the model is refreshed first.
            _mdl.ReactivateLicense();
        }

        private void bugLabel_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (!string.IsNullOrEmpty(_mdl.Field_LicenseBugs))
                _mdl.Field_LicenseBugs.ShowInfo("Информация");
        }

        private void bugFixLabel2_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (!string.IsNullOrEmpty(_mdl.Field_WarningText))
                _mdl.Field_WarningText.ShowInfo("Информация");
        }

        private void bugFixButton_Click(object sender, RoutedEventArgs e)
        {
            // An empty or null fix text shows a fixed "no action required" message instead.
            if (!string.IsNullOrEmpty(_mdl.Field_LicenseBugsFix))
                _mdl.Field_LicenseBugsFix.ShowInfo("Информация");
            else
                "Действий не требуется.".ShowInfo("Информация");
        }

        private void clearFilterButton_Click(object sender, RoutedEventArgs e)
        {
            _mdl.Field_OrgsFilter = string.Empty;
            // Notifies explicitly so bindings on the filter pick up the empty value.
            _mdl.OnPropertyChanged(nameof(_mdl.Field_OrgsFilter));
        }

        #endregion *** EVENT ***
    }
}
