using System.Windows;
using System.Windows.Input;

namespace IPO_SO
{
    /// <summary>
    /// Выбор одного элемента в списке (группа документов, картотека регистрации)
    /// </summary>
    public partial class PickerDialog : Window
    {
        /// <summary>
        /// Окно со списком
        /// </summary>
        /// <param name="title">заголовок окна</param>
        /// <param name="items">тексты элементов</param>
        internal PickerDialog(string title, string[] items)
        {
            InitializeComponent();
            Title = title;
            mainListBox.ItemsSource = items;
            mainListBox.SelectedIndex = items.Length > 0 ? 0 : -1;
        }

        /// <summary>
        /// Номер выбранного элемента; -1 - ничего не выбрано
        /// </summary>
        internal int SelectedIndex => mainListBox.SelectedIndex;

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = mainListBox.SelectedIndex >= 0;
        }

        private void mainListBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            DialogResult = mainListBox.SelectedIndex >= 0;
        }
    }
}
