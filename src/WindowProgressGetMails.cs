using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace MailFormatConverter {
	/// <summary>
	/// Логика взаимодействия для WindowProgressGetMails.xaml
	/// </summary>
	public partial class WindowProgressGetMails : Window {
		// Конвертер писем.
		public MailConverter mailConverter;
		// action after moment close
		public Action afterWork;
		// Использовать отмену
		CancellationTokenSource cCancel = new CancellationTokenSource();
		// Разрешить закрытие окна?
		bool flagClose = true;

		public WindowProgressGetMails() {
			InitializeComponent();
		}

		// Обновить состояние.
		private void ChangeProgress(int i) {
			// Invoke is needed because this callback runs on the worker task, not the UI thread.
			Dispatcher.Invoke(() => {
				progressBar.Value = i;
			});
		}
		// Стартовать.
		private async void Start() {
			try {
				progressBar.IsIndeterminate = false;
				progressBar.Maximum = mailConverter.mailCount;
				await new TaskFactory().StartNew(() => {
					// Основной цикл чтения писем
					mailConverter.FillDictionaryMails(cCancel.Token, ChangeProgress);
				});
			} catch(Exception e) {
				Globals.Report("Exception in WindowProgressGetMails: " + e.ToString());
				MessageBox.Show("Error. Send the report to developer");
				// Reading failed: the result is false and nothing goes on with the mails.
				cCancel.Cancel();
				afterWork = null;
			}
			progressBar.IsIndeterminate = true;
			// Cleared before DialogResult, which closes the dialog, so the Closing handler lets
			// this close through instead of cancelling it and resetting the result.
			flagClose = false;
			// True only if reading ended with no cancel and no error.
			DialogResult = !cCancel.Token.IsCancellationRequested;
			Close();
			if (afterWork!=null)
				afterWork.Invoke();
		}
		// Процесс чтения писем.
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
				// While reading runs, closing is refused and only turned into a cancel request;
				// Start closes the window itself once the task has ended.
				e.Cancel = true;
			}
		}

	}
}
