using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MailFormatConverter {
	/// <summary>
	/// Логика взаимодействия для RegistrationWindow.xaml
	/// </summary>
	public partial class RegistrationWindow : Window {

		public RegistrationWindow() {
			InitializeComponent();
		}

		private void Window_Loaded(object sender, RoutedEventArgs e) {
			textBoxSerial.Text = Copyright.GetSerialNumber();
		}

		private void ButtonCancel_Click(object sender, RoutedEventArgs e) {
			Close();
		}

		private async void ButtonOk_Click(object sender, RoutedEventArgs e) {
			Cursor oldCursor = Cursor;
			Cursor = Cursors.Wait;

			string strRegistrationCode = textBoxResgistrationCode.Text.Trim().ToUpper();
			bool bClientValid = Copyright.CheckRegisterCode(strRegistrationCode);

			// isRegistered comes from the local check alone, set before the server answers, so it
			// stays true even if the server step then fails.
			Globals.options.isRegistered = bClientValid;

			if (bClientValid) {
				try {
					Copyright.Save(strRegistrationCode);

					System.Net.WebClient wc = new System.Net.WebClient();
					System.Collections.Specialized.NameValueCollection data = new System.Collections.Specialized.NameValueCollection()
					{
						{"app", Copyright.productName},
						{"serial", Copyright.GetSerialNumber()},
						{"code", strRegistrationCode}
					};
					var b = await wc.UploadValuesTaskAsync("https://symevik.ru/keygen/index.php", "POST", data);
					string s = Encoding.ASCII.GetString(b);

					if (string.IsNullOrWhiteSpace(s) || s.Length < 100 ) {
						textBoxInfo.Text = "Invalid registration code";
					} else {
						Globals.options.sign = s;
						DialogResult = true;
						Close();
					}
				} catch (System.Net.WebException ex) {
					textBoxInfo.Text = "Can't connect to server";
					Globals.Report(ex.ToString());
				}
			} else {
				textBoxInfo.Text = "Invalid registration code";
			}
			// The saved cursor is restored after every handled outcome, including a caught
			// WebException.
			Cursor = oldCursor;
		}

		// Выделить весь серийник
		private void TextBoxSerial_MouseDoubleClick(object sender, MouseButtonEventArgs e) {
			TextBox textBox = sender as TextBox;
			if (textBox != null)
				textBox.SelectAll(); // Выделить серийник
		}

		// Открыть страницу покупки
		private void ButtonLink_Click(object sender, RoutedEventArgs e) {
			try {
				System.Diagnostics.Process.Start(Globals.options.buyUrl);
			} catch { }
		}

	}
}
