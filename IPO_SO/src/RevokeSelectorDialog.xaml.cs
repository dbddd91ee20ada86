/*
 * Lets the user pick one revocation card from a list that can be filtered by text. FillList
 * refills the list on load and on every filter change and selects the first match. Closing stores
 * the selection in SelectedItem, which the caller reads after the dialog returns. Double-clicking
 * an item opens the card viewer without closing the dialog.
 */
using EdExtensions;
using IPO_SO_Loggers;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace IPO_SO
{
    /// <summary>
    /// Логика взаимодействия для RevokeSelectorDialog.xaml
    /// </summary>
    public partial class RevokeSelectorDialog : Window
    {
        /// <summary>
        /// РК на отзывы
        /// </summary>
        RevokeInAppeal[] _items;
        /// <summary>
        /// Выбранная РК
        /// </summary>
        internal RevokeInAppeal SelectedItem { get; private set; }
        /// <summary>
        /// Окно со списком РК
        /// </summary>
        /// <param name="items">РК объекта</param>
        internal RevokeSelectorDialog(RevokeInAppeal[] items)
        {
            InitializeComponent();
            _items = items;
        }
        // --------------------------------------------------------------------------------
        void FillList()
        {
            if (string.IsNullOrEmpty(filterTextBox.Text))
            {
                mainListBox.ItemsSource = _items;
            }
            else
            {
                // Keeps items whose IdNumber or Content contains the filter text, ignoring case;
                // an empty filter shows all items.
                var filtered = _items.Where(x => 
                    x.IdNumber.ContainsIgnoreCase(filterTextBox.Text) ||
                    x.Content.ContainsIgnoreCase(filterTextBox.Text)
                );
                mainListBox.ItemsSource = filtered;
            }
            // The first item is selected after each refill so the accept button can be used at
            // once; with no match, nothing is selected.
            if(mainListBox.Items.Count > 0) mainListBox.SelectedItem = mainListBox.Items[0];
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            FillList();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void FilterTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            FillList();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Closing after acceptance with nothing selected is refused; any other close copies
            // the selection, so SelectedItem may be null when the dialog was cancelled.
            if (DialogResult == true && mainListBox.SelectedItem == null) e.Cancel = true;
            else SelectedItem = (RevokeInAppeal)mainListBox.SelectedItem;
        }

        private void MainListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            acceptButton.IsEnabled = mainListBox.SelectedItem != null;
        }

        private async void mainListBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var item = mainListBox.SelectedItem;
            // Only items with an Isn value can be opened; the notice is shown before the viewer is
            // awaited.
            if (item is RevokeInAppeal ri && ri.Isn.HasValue)
            {
                Notificator.ShowNotify(NotificationType.Info, "Ждите открытия РК");
                await RcViewer.ViewAsync(ri.Isn.Value);
            }
        }
    }
}
