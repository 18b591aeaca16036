/*
 * Appends lines to a log file. The file is opened lazily on the first Append with FileMode.Create,
 * so each run overwrites the previous log. A lock serializes writers, every line is flushed at
 * once, and ReadWrite sharing lets others read the file meanwhile.
 */
using System;
using System.Collections.Concurrent;
using System.IO;

namespace MailFormatConverter {
	// Logger.
	public class Logger : IDisposable {
		string fileName;
		StreamWriter stream;
		public Logger() : this("log.txt") {
		}
		
		void CreateStream() {
			if (stream == null)
				stream = new StreamWriter(File.Open(fileName, FileMode.Create, FileAccess.Write, FileShare.ReadWrite));
		}

		object sync = new object();
		public Logger(String fname) {
			fileName = fname;
		}
		/// <summary>
		/// Запись в файл строки(дополняется \r\n).
		/// </summary>
		public void Append(string txt) {
			lock (sync) {
				CreateStream();
				stream.WriteLine(txt);
				stream.Flush();
			}
		}

		public void Dispose() {
			try {
				stream.Close();
				stream.Dispose();
			} catch { }
		}
	}
}
