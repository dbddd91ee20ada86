/*
 * Shows a text while the application waits. With waitThreads set, it cancels the four background
 * single tasks on load, polls every 500 ms until none reports IsWorking, and then closes itself.
 */
using System;
using System.Threading.Tasks;
using System.Windows;

namespace IPO_SO {
    /// <summary>
    /// Логика взаимодействия для ProgressWindow.xaml
    /// </summary>
    public partial class ProgressWindow : Window {
        readonly bool _waitThreads;
        /// <summary>
        /// If waitThreads is false, the window only shows its text until the caller closes it.
        /// </summary>
        public ProgressWindow(string text, bool waitThreads) {
            InitializeComponent();
            // When Statiko.IsRunning is false nothing else is set, so _waitThreads stays false and
            // the window does not close by itself.
            if(!Statiko.IsRunning) return;
            _waitThreads = waitThreads;
            textLabel.Content = text;
        }
        // --------------------------------------------------------------------------------
        private async void Window_Loaded(object sender, RoutedEventArgs e) {
            if(_waitThreads) {
                BaseSingleTask<ActivityUpdaterTask>.Instance.CancelTask();
                BaseSingleTask<AppealsDownloaderTask>.Instance.CancelTask();
                BaseSingleTask<AppealsUploaderTask>.Instance.CancelTask();
                BaseSingleTask<DictionariesUpdaterTask>.Instance.CancelTask();
                // The loop continues while any one task is still working, so the window closes
                // only after all four have stopped, with no time limit.
                while(
                  BaseSingleTask<ActivityUpdaterTask>.Instance.IsWorking ||
                  BaseSingleTask<AppealsDownloaderTask>.Instance.IsWorking ||
                  BaseSingleTask<AppealsUploaderTask>.Instance.IsWorking ||
                  BaseSingleTask<DictionariesUpdaterTask>.Instance.IsWorking
                ) await Task.Delay(500);
                Close();
            }
        }
    }
}
