/*
 * Dialog for editing a given text: the box gets focus on load, accept is enabled only while the
 * text is non-empty, and accepting sets a true dialog result.
 */
using System.Windows;
using System.Windows.Controls;


namespace IPO_SO
{
	public partial class TextEditorDialog : Window
	{
		public TextEditorDialog(string txt)
		{
			this.InitializeComponent();
			this.mainTextBox.Text = txt;
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			this.mainTextBox.Focus();
		}

		private void mainTextBox_TextChanged(object sender, TextChangedEventArgs e)
		{
			// acceptButton can still be null if the event fires while InitializeComponent is
			// building the window.
			if (this.acceptButton != null) this.acceptButton.IsEnabled = !string.IsNullOrEmpty(this.mainTextBox.Text);
		}

		private void acceptButton_Click(object sender, RoutedEventArgs e)
		{
			base.DialogResult = true;
		}
	}
}
