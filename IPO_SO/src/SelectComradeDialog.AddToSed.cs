using EdDelo;
using EdExtensions;
using IPO_SO_Loggers;
using IPO_SO_Persistent;
using IPO_SO_Shared;
using VeldeLin;
using Ookii.Dialogs.Wpf;
using System;
using System.Windows;
using System.Windows.Controls;

namespace IPO_SO
{
    /// <summary>
    /// Логика взаимодействия для SelectComradeDialog.xaml
    /// </summary>
    public partial class SelectComradeDialog : Window
    {
        /// <summary>
        /// Runs while the form is disabled, and only a successful add closes the dialog with a true
        /// result.
        /// </summary>
        private async void addToSedBtn_Click(object sender, RoutedEventArgs e)
        {
            var dr = false;

            _vm.IsFormEnabled = false;
            _vm.pbii = true;

            try
            {
                SelectedIsn = await CitizenHelper.AddCitizenAsync(_idd, _led, _sedRegionBySOATO);
                dr = true;

            }
            catch (Exception ex)
            {
                // Failure keeps the dialog open with false, after logging and showing the root
                // message.
                var msg = $"Ошибка при добавлении гражданина в СЭД:\r\n\r\n{ex.GetRootMessage()}";
                Trace__Logger.Instance.Write(msg, nameof(addToSedBtn_Click));
                msg.ShowError("Ошибка");
                
            }

            _vm.IsFormEnabled = true;
            _vm.pbii = false;

            // Setting DialogResult closes the window, so it comes after re-enabling the form;
            // otherwise Window_Closing would see IsFormEnabled false and cancel the close.
            // Only a successful add sets it; after a failure the dialog stays open for a retry.
            if (dr) DialogResult = true;
        }

        private void clearFilterButton_Click(object sender, RoutedEventArgs e)
        {
            _vm.Filter = string.Empty;
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Blocks closing while an add is in progress.
            if (!_vm.IsFormEnabled)
            {
                e.Cancel = true;

            }

        }
    }
}
