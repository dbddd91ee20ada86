/*
 * Shows progress while a batch of outgoing records is sent. The constructor copies the records
 * into the view model that XAML sets as DataContext, sending starts once the window loads, and the
 * button closes the window with a true dialog result.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace IPO_SO
{
	public partial class SendProgressWindow : Window
	{
		private readonly SendProgressWindowViewModel _vm;

		/// <summary>
		/// Adds only successes and failures, so records blocked by another user or ending in an
		/// error are not counted.
		/// </summary>
		public int SentCount { get { return _vm.SuccessSentCount + _vm.FailedSentCount; } }

		internal SendProgressWindow(OutRcViewModel[] rcsToSend)
		{
			InitializeComponent();
			_vm = (SendProgressWindowViewModel)this.DataContext;
			foreach (var rc in rcsToSend) _vm.Docs.Add(rc);
		}

		private async void Window_Loaded(object sender, RoutedEventArgs e)
		{
			await _vm.StartSendAsync();
		}

		private void Button_Click(object sender, RoutedEventArgs e)
		{
			this.DialogResult = true;
			this.Close();
		}
	}
}
