// Stand-in for Aspose.Email.Storage.Mbox (a paid library): mboxrd files read and written line by
// line, each message parsed by MimeKit. After each message read, BaseStream.Position stands where
// the next "From " line begins.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using MimeKit;

namespace Aspose.Email.Storage.Mbox {
	public class MboxrdStorageReader : IDisposable {
		FileStream stream;

		// The file is only read, whatever the second argument.
		public MboxrdStorageReader(string fileName, bool readOnly) {
			stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read);
		}

		public Stream BaseStream {
			get { return stream; }
		}

		public int GetTotalItemsCount() {
			long position = stream.Position;
			stream.Position = 0;
			int count = 0;
			byte[] line;
			while ((line = ReadLine(stream)) != null)
				if (IsFrom(line, 0))
					count++;
			stream.Position = position;
			return count;
		}

		public MailMessage ReadNextMessage() {
			string fromLine;
			return ReadNextMessage(out fromLine);
		}

		// Null at the end of the file.
		public MailMessage ReadNextMessage(out string fromLine) {
			fromLine = null;
			byte[] line;
			while ((line = ReadLine(stream)) != null && !IsFrom(line, 0)) {
			}
			if (line == null)
				return null;
			fromLine = Encoding.UTF8.GetString(line).TrimEnd('\r', '\n');

			using (var text = new MemoryStream()) {
				long next = stream.Position;
				while ((line = ReadLine(stream)) != null && !IsFrom(line, 0)) {
					// ">From " loses one '>', ">>From " becomes ">From ", and so on.
					int skip = line[0] == '>' && IsFrom(line, Quotes(line)) ? 1 : 0;
					text.Write(line, skip, line.Length - skip);
					next = stream.Position;
				}
				stream.Position = next;
				text.Position = 0;
				return new MailMessage(MimeMessage.Load(text));
			}
		}

		// A line with its end, or null at the end of the stream.
		internal static byte[] ReadLine(Stream stream) {
			var line = new MemoryStream();
			int b;
			while ((b = stream.ReadByte()) != -1) {
				line.WriteByte((byte)b);
				if (b == '\n')
					break;
			}
			return line.Length == 0 ? null : line.ToArray();
		}

		// Does "From " stand in the line at that index?
		internal static bool IsFrom(byte[] line, int at) {
			const string from = "From ";
			if (line.Length - at < from.Length)
				return false;
			for (int i = 0; i < from.Length; i++)
				if (line[at + i] != from[i])
					return false;
			return true;
		}

		// The count of '>' that open the line.
		internal static int Quotes(byte[] line) {
			int n = 0;
			while (n < line.Length && line[n] == '>')
				n++;
			return n;
		}

		public void Dispose() {
			stream.Dispose();
		}
	}

	public class MboxrdStorageWriter : IDisposable {
		FileStream stream;

		public MboxrdStorageWriter(string fileName, bool append) {
			stream = new FileStream(fileName, append ? FileMode.Append : FileMode.Create, FileAccess.Write);
		}

		// A "From " line, the MIME text with its "From " lines quoted once more, and a blank line.
		public void WriteMessage(MailMessage message) {
			var sender = message.mime.From.Mailboxes.FirstOrDefault();
			Write(string.Format(CultureInfo.InvariantCulture, "From {0} {1:ddd MMM dd HH:mm:ss yyyy}\n",
				sender == null ? "MAILER-DAEMON" : sender.Address, message.mime.Date.UtcDateTime));
			using (var text = new MemoryStream()) {
				message.mime.WriteTo(text);
				text.Position = 0;
				byte[] line;
				while ((line = MboxrdStorageReader.ReadLine(text)) != null) {
					if (MboxrdStorageReader.IsFrom(line, MboxrdStorageReader.Quotes(line)))
						stream.WriteByte((byte)'>');
					stream.Write(line, 0, line.Length);
				}
			}
			Write("\n");
		}

		void Write(string text) {
			var bytes = Encoding.UTF8.GetBytes(text);
			stream.Write(bytes, 0, bytes.Length);
		}

		public void Dispose() {
			stream.Dispose();
		}
	}
}
