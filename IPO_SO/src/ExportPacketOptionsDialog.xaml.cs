using System.Windows;

namespace IPO_SO
{
    /// <summary>
    /// Что выгружать из пакета: запрос и ответ в исходном виде, файлы.
    /// </summary>
    public partial class ExportPacketOptionsDialog : Window
    {
        public ExportPacketOptionsDialog()
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e) => DialogResult = true;
    }
}
