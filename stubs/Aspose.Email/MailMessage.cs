// Stand-in for Aspose.Email (a paid library): a mail message kept by MimeKit, with the save and
// load options that src names.
using System;
using System.IO;
using System.Linq;
using System.Text;
using MimeKit;

namespace Aspose.Email {
	public class MailMessage : IDisposable {
		internal MimeMessage mime;

		internal MailMessage(MimeMessage mime) {
			this.mime = mime;
		}

		public string Subject {
			get { return mime.Subject; }
			set { mime.Subject = value; }
		}

		// Plain text body.
		public string Body {
			get { return Part(false)?.Text; }
			set { Part(false)?.SetText(Encoding.UTF8, value); }
		}

		public string HtmlBody {
			get { return Part(true)?.Text; }
			set { Part(true)?.SetText(Encoding.UTF8, value); }
		}

		public InternetAddressList From {
			get { return mime.From; }
		}

		public InternetAddressList To {
			get { return mime.To; }
		}

		public DateTime Date {
			get { return mime.Date.DateTime; }
		}

		// The first body part of that kind that is not an attachment.
		TextPart Part(bool html) {
			return mime.BodyParts.OfType<TextPart>().FirstOrDefault(p => !p.IsAttachment && (html ? p.IsHtml : p.IsPlain));
		}

		public void Save(string fileName, SaveOptions options) {
			using (var stream = File.Create(fileName))
				Save(stream, options);
		}

		public void Save(Stream stream, SaveOptions options) {
			var htmlOptions = options as HtmlSaveOptions;
			if (htmlOptions == null) {
				mime.WriteTo(stream);
				return;
			}
			string html = HtmlBody ?? "";
			// Inline images go into the page as data: URIs.
			if (htmlOptions.EmbedResources) {
				foreach (var part in mime.BodyParts.OfType<MimePart>().Where(p => !string.IsNullOrEmpty(p.ContentId))) {
					using (var data = new MemoryStream()) {
						part.Content.DecodeTo(data);
						html = html.Replace("cid:" + part.ContentId, "data:" + part.ContentType.MimeType + ";base64," + Convert.ToBase64String(data.ToArray()));
					}
				}
			}
			var bytes = Encoding.UTF8.GetBytes(html);
			stream.Write(bytes, 0, bytes.Length);
		}

		public void Dispose() {
			mime.Dispose();
		}
	}

	public enum MailMessageSaveType { EmlFormat, OutlookMessageFormatUnicode }

	// Each options class here stands for one format, so the save type is not kept.
	public abstract class SaveOptions {
	}

	public class EmlSaveOptions : SaveOptions {
		public EmlSaveOptions(MailMessageSaveType saveType) {
		}
	}

	public class MsgSaveOptions : SaveOptions {
		public MsgSaveOptions(MailMessageSaveType saveType) {
		}
	}

	public class HtmlSaveOptions : SaveOptions {
		public bool EmbedResources { get; set; }
	}

	// Messages are only read from mbox here, so load options change nothing.
	public class LoadOptions {
		public bool PreserveTnefAttachments { get; set; }
	}

	public class EmlLoadOptions : LoadOptions {
	}

	public class MsgLoadOptions : LoadOptions {
	}

	public class TimeoutException : Exception {
	}
}
