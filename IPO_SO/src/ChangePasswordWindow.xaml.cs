/*
 * A modal dialog that collects a new password for a given login. Each password box copies its text
 * into the view model on every change. The view model then works out whether both entries are
 * non-empty and equal. The OK button closes the dialog with a true result only after the same
 * checks pass, and callers then read the value through Password.
 */
using EdExtensions;
using System;
using System.Windows;
using System.Windows.Controls;

namespace IPO_SO
{
    /// <summary>
    /// Логика взаимодействия для ChangePasswordWindow.xaml
    /// </summary>
    public partial class ChangePasswordWindow : Window
    {
        readonly ChangePasswordWindow_ViewModel _instance;

        internal ChangePasswordWindow(string targetLogin)
        {
            InitializeComponent();
            // The view model is wired up only when Statiko.IsRunning is true; otherwise _instance
            // stays null.
            if (!Statiko.IsRunning) return;
            // The view model comes from the DataContext set in the markup, and any other type
            // there is treated as an error.
            if ((DataContext as ChangePasswordWindow_ViewModel) is { } instance)
            {
                _instance = instance;
                _instance.TargetLogin = targetLogin;
            }
            else
                throw new Exception();
        }
        internal string Password => _instance.NewPassword;

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Mismatch is checked before emptiness, so two empty boxes pass the first test and are
            // then rejected as empty.
            if (edPassword.Password != edRepeatPassword.Password)
                EdMessa.ShowWarning("Введенные пароли не совпадают.", "Внимание");
            else if (string.IsNullOrEmpty(edPassword.Password))
                EdMessa.ShowWarning("Пароль не может быть пустым.", "Внимание");
            else
                DialogResult = true;
        }

        private void edPassword_PasswordChanged(object sender, RoutedEventArgs e)
        {
            if (sender as PasswordBox is { } pb)
                _instance.NewPassword = pb.Password;
        }

        private void edRepeatPassword_PasswordChanged(object sender, RoutedEventArgs e)
        {
            if (sender as PasswordBox is { } pb)
                _instance.NewPasswordConfirm = pb.Password;
        }
    }
    internal sealed class ChangePasswordWindow_ViewModel : IPO_SO_Shared.BaseSoViewModel
    {
        private string _targetLogin;
        public string TargetLogin { get => _targetLogin; set => SetPropertyCustom(ref _targetLogin, value); }

        private string _newPassword;
        public string NewPassword { get => _newPassword; set { SetPropertyCustom(ref _newPassword, value); CheckPasswords(); } }

        private string _newPasswordConfirm;
        public string NewPasswordConfirm { get => _newPasswordConfirm; set { SetPropertyCustom(ref _newPasswordConfirm, value); CheckPasswords(); } }

        private bool _isPasswordsValidated;
        public bool IsPasswordsValidated { get => _isPasswordsValidated; set => SetPropertyCustom(ref _isPasswordsValidated, value); }

        private void CheckPasswords()
        {
            // Example: "abc" and "abc" give true, while "abc" and "" give false; a null in either
            // is caught by IsNullOrEmpty before Equals is reached.
            IsPasswordsValidated = !string.IsNullOrEmpty(NewPassword) && !string.IsNullOrEmpty(NewPasswordConfirm) && NewPassword.Equals(NewPasswordConfirm);
        }
    }
}
