using System;
using System.Windows;

namespace MailFormatConverter {
	/// <summary>
	/// Логика взаимодействия для WindowDemo.xaml
	/// </summary>
	public partial class WindowDemo : Window {
		// 1 - продолжить в демо, 2 - отмена, 0 - выход. Closed any other way, it cancels.
		public int retState = 2;

		public WindowDemo() {
			InitializeComponent();
		}

		private void Window_Loaded(object sender, RoutedEventArgs e) {
			textInfo.Text = string.Format("The demo version saves at most {0} mails, with their text cut. Register to save them all.", Globals.Demo.maxMails);
		}

		private void ButtonContinue_Click(object sender, RoutedEventArgs e) {
			retState = 1;
			Close();
		}

		private void ButtonCancel_Click(object sender, RoutedEventArgs e) {
			retState = 2;
			Close();
		}

		private void ButtonExit_Click(object sender, RoutedEventArgs e) {
			retState = 0;
			Close();
		}
	}
}
