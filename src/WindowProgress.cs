using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace MailFormatConverter {
	/// <summary>
	/// Логика взаимодействия для WindowProgress.xaml
	/// </summary>
	public partial class WindowProgress : Window {
		// Конвертер писем.
		public MailConverter mailConverter;
		// Использовать отмену
		CancellationTokenSource cCancel = new CancellationTokenSource();
		// Разрешить закрытие окна?
		bool flagClose = true;

		public WindowProgress() {
			InitializeComponent();
		}

		// Обновить состояние.
		private void ChangeProgress(int i) {
			Dispatcher.Invoke(() => {
				progressBar.Value = i;
			});
		}
		// Стартовать.
		private async void Start() {
			try {
				await new TaskFactory().StartNew(() => {
					// Основной цикл конвертирования
					mailConverter.Convert(ChangeProgress, cCancel.Token);
				});
			} catch(Exception e) {
				Globals.Report("Exception in WindowProgress: " + e.ToString());
				MessageBox.Show("Error. Send the report to developer");
				// Saving failed: the result is false.
				cCancel.Cancel();
			}
			// Cleared before DialogResult, which closes the dialog, so the Closing handler lets
			// this close through.
			flagClose = false;
			DialogResult = !cCancel.Token.IsCancellationRequested;
			Close();
		}
		// Процесс конвертирования.
		private void windowsProgress_Loaded(object sender, RoutedEventArgs e) {
			Start();
		}
		// Нажата кнопка "Отмена".
		private void ButtonCancel_Click(object sender, RoutedEventArgs e) {
			cCancel.Cancel();
		}
		// Закрытие окна отменяет работу.
		private void windowsProgress_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
			if (flagClose) {
				cCancel.Cancel();
				e.Cancel = true;
			}
		}

	}
}
