/*
 * Modal dialog that asks for a date, set to today on load, and a non-empty reason; confirming
 * closes it, but Closing keeps it open with a warning until both are filled, so Period and Reason
 * hold input after a true result.
 */
using System;
using System.Windows;
using static EdExtensions.EdMessa;

namespace IPO_SO
{
    public partial class EditExecutionPeriodDialog : Window
    {
        /// <summary>
        /// Nullable Value throws while no date is selected.
        /// </summary>
        internal DateTime Period => datePicker.SelectedDate.Value;

        internal string Reason => reasonTextBox.Text;

        internal EditExecutionPeriodDialog()
        {
            InitializeComponent();
        }


        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            datePicker.SelectedDate = DateTime.Today;
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Only confirmed closes are checked; closing any other way skips validation.
            if (DialogResult == true && (datePicker.SelectedDate == null || string.IsNullOrEmpty(reasonTextBox.Text)))
            {
                "Заполните данные".ShowWarning("Внимание");
                e.Cancel = true;
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the dialog and raises Closing, which can cancel it.
            DialogResult = true;
        }
    }
}
