using System;

namespace MailFormatConverter {
	/// <summary>
	/// Строка списка писем: DataGrid строит столбцы по свойствам.
	/// </summary>
	public class MailViewItem {
		// Смещение письма в файле.
		public string id { get; set; }
		public string subject { get; set; }
		public string to { get; set; }
		public string from { get; set; }
		public DateTime date { get; set; }
	}
}
