using System;
using System.Threading;

namespace MailFormatConverter {
	/// <summary>
	/// Одна копия программы
	/// </summary>
	public class SingleInstance {
		// Held until the process ends.
		static Mutex mutex;

		// Waits up to that many seconds for a running copy to end; false when it doesn't.
		public bool IsSingle(int seconds) {
			var m = new Mutex(false, "MailFormatConverter.SingleInstance");
			try {
				if (!m.WaitOne(TimeSpan.FromSeconds(seconds))) {
					m.Dispose();
					return false;
				}
			} catch (AbandonedMutexException) {
				// The copy that held it ended without letting it go.
			}
			mutex = m;
			return true;
		}
	}
}
