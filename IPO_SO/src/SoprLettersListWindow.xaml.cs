using System.Windows;
using System.Windows.Controls;

namespace IPO_SO
{
    /// <summary>
    /// Сопроводительные письма документа: входящего обращения (TransmittalLetters) или исходящего (CoverDocs).
    /// </summary>
    public partial class SoprLettersListWindow : Window
    {
        internal SoprLettersListWindow(object doc)
        {
            InitializeComponent();
            Owner = Application.Current?.MainWindow;
            if (doc is InAppealVM ia) lettersGrid.ItemsSource = ia.TransmittalLetters;
            else if (doc != null) lettersGrid.ItemsSource = ((dynamic)doc).CoverDocs;
        }

        /// <summary>Без служебных свойств моделей и списков файлов</summary>
        private void LettersGrid_AutoGeneratingColumn(object sender, DataGridAutoGeneratingColumnEventArgs e)
        {
            e.Cancel = e.PropertyName == "VisForDevMode" || e.PropertyName == "Files" || e.PropertyName == "Id";
        }
    }
}
