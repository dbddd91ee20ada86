using System.Windows;

namespace IPO_SO
{
    /// <summary>
    /// Окно ожидания при запуске (Statiko.ShowWaitWindow / HideWaitWindow)
    /// </summary>
    public partial class WaitWindow : Window
    {
        public WaitWindow()
        {
            InitializeComponent();
        }
    }
}
