using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Controls;
using Aspose.Email;
using Aspose.Email.Mapi;

namespace MailFormatConverter {
	/// <summary>
	/// Базовый конвертер писем
	/// </summary>
	public abstract class MailConverter : IDisposable {
		// Формат сохранения.
		public enum FlagTypeConvert { PST, MBOX, EML, MSG }

		public string fileNameInput;
		public string fileNameOutput;
		public string folderNameInput;
		public string folderNameOutput;
		public FlagTypeConvert flagConvert;
		// Количество писем во входном файле.
		public int mailCount;

		// Письма по id папки.
		protected Dictionary<string, List<MailViewItem>> mails = new Dictionary<string, List<MailViewItem>>();
		// Ход конвертирования в процентах.
		protected Action<int> progress;
		protected CancellationToken ctoken;

		// Mark that ends a text cut in demo mode.
		const string demoMark = "... (demo)";
		// Longest part of a subject that goes into a file name.
		const int maxNameLength = 100;

		public abstract void Convert(Action<int> progress, CancellationToken ctoken);
		public abstract void FillTreeFolders(TreeView tree);
		public abstract void FillDictionaryMails(CancellationToken ctoken, Action<int> callback);
		public abstract List<MailViewItem> GetMails(string folderId);
		public abstract string GetBody(MailViewItem item);
		public abstract void Dispose();

		// File name of mail i, without the extension: its number keeps two equal subjects apart.
		protected string GenerateFileName(int i, MailMessage m) {
			return GenerateFileName(i, m.Subject);
		}

		protected string GenerateFileName(int i, MapiMessage m) {
			return GenerateFileName(i, m.Subject);
		}

		string GenerateFileName(int i, string subject) {
			// Characters that a Windows file name cannot hold.
			string name = Regex.Replace(subject ?? "", "[\\x00-\\x1f\\\\/:*?\"<>|]", "_").Trim();
			if (name.Length > maxNameLength)
				name = name.Substring(0, maxNameLength);
			return string.Format("{0:D5} {1}.", i + 1, name);
		}

		// Demo: the first half of the text and a mark.
		protected string RemoveFromString(string text) {
			if (string.IsNullOrEmpty(text))
				return text;
			return text.Substring(0, text.Length / 2) + demoMark;
		}

		protected string RemoveFromSubject(string subject) {
			return RemoveFromString(subject);
		}

		// Demo: each text between tags is cut, the tags stay whole.
		protected string RemoveFromHtml(string html) {
			if (string.IsNullOrEmpty(html))
				return html;
			return Regex.Replace(html, "(?<=>)\\s*[^<\\s][^<]*(?=<)", t => RemoveFromString(t.Value));
		}

		protected void RemoveFromMime(MailMessage m) {
			m.Subject = RemoveFromSubject(m.Subject);
			m.Body = RemoveFromString(m.Body);
			m.HtmlBody = RemoveFromHtml(m.HtmlBody);
		}
	}
}
