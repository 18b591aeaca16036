// Stand-in for Aspose.Email.Mapi (a paid library): an Outlook message that MsgKit writes from the
// MIME text of the mail it was made from.
using System;
using System.IO;
using MimeKit;

namespace Aspose.Email.Mapi {
	public enum OutlookMessageFormat { Unicode }

	// Only Unicode .msg files are written here.
	public class MapiConversionOptions {
		public MapiConversionOptions(OutlookMessageFormat format) {
		}
	}

	public class MapiMessage : IDisposable {
		internal MimeMessage mime;

		public static MapiMessage FromMailMessage(MailMessage message, MapiConversionOptions options) {
			return new MapiMessage { mime = message.mime };
		}

		public string Subject {
			get { return mime.Subject; }
			set { mime.Subject = value; }
		}

		public void Save(string fileName, SaveOptions options) {
			using (var eml = new MemoryStream())
			using (var msg = File.Create(fileName)) {
				mime.WriteTo(eml);
				eml.Position = 0;
				MsgKit.Converter.ConvertEmlToMsg(eml, msg);
			}
		}

		// The MIME message belongs to the MailMessage it was made from.
		public void Dispose() {
		}
	}
}
