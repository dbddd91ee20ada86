/*
 * A WPF user control that builds a fresh view model each time it becomes visible and drops it when
 * hidden. It forwards leave checks to that model and blocks typed characters other than digits,
 * dots and minus signs.
 */
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Data.Entity;
using EdWpfPack;
using IPO_SO_Shared;


namespace IPO_SO {
    /// <summary>
    /// Interaction logic for Uc_3_SettingsForOrg.xaml
    /// </summary>
    public partial class Uc_3_SettingsForOrg : UserControl, ICanLeave {
        private Vm_3_SettingsForOrg _mdl;
        private readonly Regex _regex = new Regex("[^0-9.-]+"); //regex that matches disallowed text

        public Uc_3_SettingsForOrg() {
            InitializeComponent();
            // Takes whatever view model the XAML set; the cast throws if the DataContext is some
            // other type.
            _mdl = (Vm_3_SettingsForOrg) DataContext;
        }

        private void VisibilityChanged(object sender, DependencyPropertyChangedEventArgs e) {
            var state = (bool)e.NewValue;

            if (state) {
                _mdl = new Vm_3_SettingsForOrg();
                DataContext = _mdl;
                _mdl.OnShow();

                // Set after OnShow, so GotChanges ends false whatever OnShow did.
                _mdl.Loaded = true;
                _mdl.GotChanges = false;
            }
            else {
                _mdl.Clear_Mode();
                DataContext = null;
                _mdl = null;
                Memori.ForceClean();
            }
        }

        public bool CanLeaveMode(out string denyReason) {
            // Valid only while visible, since hiding sets _mdl to null.
            return _mdl.CanLeaveMode(out denyReason);
        }

        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e) {
            // Marking the event handled drops the input: "a" matches and is rejected, while "5" or
            // "-" passes through.
            e.Handled = _regex.IsMatch(e.Text);
        }
    }
}
