/*
 * Code-behind of the user settings view. It copies password boxes, which cannot be bound, into the
 * view model's password properties and resets the change flag on each show.
 */
using System.Windows;
using System.Windows.Controls;

namespace IPO_SO
{
    /// <summary>
    /// Interaction logic for Uc_1_SettingsForUser.xaml
    /// </summary>
    public partial class Uc_1_SettingsForUser : UserControl, ICanLeave
    {
        readonly Vm_1_SettingsForUser _mdl;

        public Uc_1_SettingsForUser()
        {
            InitializeComponent();
            _mdl = (Vm_1_SettingsForUser)DataContext;
            _mdl.OnSettingsRolledBack += (o, e) => ClearPasswords();
        }

        // PasswordBox не привязывается: поля паролей очищаются, пустое поле - пароль не меняется
        void ClearPasswords()
        {
            ipoPasswordBox.Clear();
            deloPasswordBox.Clear();
        }

        private void VisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(bool)e.NewValue) return;
            // Clearing comes before OnShow because clearing raises PasswordChanged. OnShow then
            // sets the passwords back to null, and GotChanges is reset last so the clearing is not
            // counted as an edit.
            ClearPasswords();
            _mdl.OnShow();
            _mdl.Loaded = true;
            _mdl.GotChanges = false;
        }

        public bool CanLeaveMode(out string denyReason) => _mdl.CanLeaveMode(out denyReason);

        private void ipoPasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            _mdl.IpoPassword = ipoPasswordBox.Password;
            // Typing counts as a change only after a show has set Loaded.
            if (_mdl.Loaded) _mdl.GotChanges = true;
        }

        private void deloPasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            _mdl.DeloPassword = deloPasswordBox.Password;
            if (_mdl.Loaded) _mdl.GotChanges = true;
        }
    }
}
