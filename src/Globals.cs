using System;

namespace MailFormatConverter {
	/// <summary>
	/// Global values in application
	/// </summary>
	public static class Globals {
		// Logger
		public static Logger logger;
		// Opitons
		public static Options options;
		// Наше событие: требуем записи в журнал
		public static Action<string> _report;
		// Метод записи в журнал.
		public static void Report(string txt) {
			// Without a subscriber, reports are dropped; App subscribes the logger at startup.
			_report?.Invoke(txt);
		}

		// Значения демо.
		public struct Demo {
			public static bool flagDemo = false;			// Режим демонстрации
			/// <summary>
			/// Converters stop after this many messages while flagDemo is set.
			/// </summary>
			public static int maxMails = 20;				// Максимальное количество писем в демо
			// Название окна режим демонстрации/ режим полной версии
			public static string titleMainWindowsDemo = "Demo version NorreTo For MBOX to PST, EML, MBOX, MSG 1.0";
			public static string titleMainWindowsFull = "Full version NorreTo For MBOX to PST, EML, MBOX, MSG 1.0";
		}
	}
}
