/*
 * Runs ConvertMBOX over the three-mail mailbox that Mailbox writes, in demo mode, and checks the
 * count, the list, the preview, each output format, the demo limit and cancellation. Every test
 * builds its own Mailbox in a temp folder and removes it on Dispose.
 */
using System.IO;
using System.Linq;
using System.Threading;
using MailFormatConverter;
using MimeKit;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The jobs, through ConvertMBOX as MainWindow drives it.
public class ConvertMBOXTests {
	[Fact]
	public void OpenCountsTheMails() {
		using (var box = new Mailbox())
			Assert.Equal(3, box.converter.mailCount);
	}

	[Fact]
	public void MailListHoldsEachMailWithItsCutSubject() {
		using (var box = new Mailbox()) {
			box.converter.FillDictionaryMails(CancellationToken.None, null);
			var list = box.converter.GetMails(box.file);
			Assert.Equal(3, list.Count);
			// Ids are offsets of the mails in the file, so the first mail, at the very start, is
			// "0".
			Assert.Equal("0", list[0].id);
			// The second subject has 10 characters; the demo keeps the first 5, so its last word
			// is gone and the demo mark follows, hence StartsWith.
			Assert.StartsWith(Mailbox.Kept(Mailbox.htmlSubject), list[1].subject);
			Assert.DoesNotContain("мир", list[1].subject);
			Assert.Contains("carol@example.com", list[1].from);
			Assert.Contains("bob@example.com", list[1].to);
		}
	}

	[Fact]
	public void PreviewEncodesPlainTextAndEmbedsInlineImages() {
		using (var box = new Mailbox()) {
			box.converter.FillDictionaryMails(CancellationToken.None, null);
			var list = box.converter.GetMails(box.file);
			string plain = box.converter.GetBody(list[0]);
			// The plain-text body is shown as HTML, so & and < come out as entities.
			Assert.Contains("Tom &amp; Jerry &lt;3", plain);
			Assert.DoesNotContain("tail", plain);
			// Found by its saved offset; the demo cuts the text between tags, not the tags.
			string html = box.converter.GetBody(list[1]);
			// The img tag's cid: reference is replaced by a data: URI built from the part with
			// that Content-ID.
			Assert.Contains("<img src=\"data:image/png;base64,iVBORw0KGgo=\">", html);
			Assert.Contains("<p>Look at ", html);
			Assert.DoesNotContain("picture", html);
		}
	}

	[Fact]
	public void SaveAsEmlWritesAFileForEachMailWithItsTextCut() {
		using (var box = new Mailbox()) {
			string output = Path.Combine(box.folder, "eml");
			Assert.Equal(100, box.Save(MailConverter.FlagTypeConvert.EML, output));
			// Two mails with one subject are two files; ':' and '/' are not in the names.
			var files = Directory.GetFiles(output, "*.eml").OrderBy(f => f).ToArray();
			Assert.Equal(3, files.Length);
			Assert.DoesNotContain(files, f => Path.GetFileName(f).Contains(":"));
			var plain = MimeMessage.Load(files[0]);
			Assert.StartsWith(Mailbox.Kept(Mailbox.plainSubject), plain.Subject);
			Assert.Contains("From the start", plain.TextBody);
			Assert.DoesNotContain("tail", plain.TextBody);
			var html = MimeMessage.Load(files[1]);
			// EML keeps the cid: reference as written; only the preview embeds the image.
			Assert.Contains("<img src=\"cid:img1\">", html.HtmlBody);
			Assert.DoesNotContain("picture", html.HtmlBody);
		}
	}

	[Fact]
	public void SaveAsMsgWritesOutlookMessages() {
		using (var box = new Mailbox()) {
			string output = Path.Combine(box.folder, "msg");
			box.Save(MailConverter.FlagTypeConvert.MSG, output);
			var files = Directory.GetFiles(output, "*.msg").OrderBy(f => f).ToArray();
			Assert.Equal(3, files.Length);
			using (var msg = File.OpenRead(files[0]))
			using (var eml = new MemoryStream()) {
				// MsgKit turns the .msg back into MIME so that its subject and body can be read.
				MsgKit.Converter.ConvertMsgToEml(msg, eml);
				eml.Position = 0;
				var m = MimeMessage.Load(eml);
				Assert.StartsWith(Mailbox.Kept(Mailbox.plainSubject), m.Subject);
				Assert.NotEqual(Mailbox.plainSubject, m.Subject);
				// The mboxrd quoting is undone: one '>' less.
				Assert.Contains("\nFrom the start", m.TextBody.Replace("\r", ""));
				Assert.Contains("\n>From a quote", m.TextBody.Replace("\r", ""));
			}
		}
	}

	[Fact]
	public void SaveAsPstAddsEachMailToTheConvertedFolder() {
		using (var box = new Mailbox()) {
			string output = Path.Combine(box.folder, "out.pst");
			box.Save(MailConverter.FlagTypeConvert.PST, output);
			var lines = File.ReadAllLines(output);
			// This PST output is a text file: a Folder line for each folder added, then a Message
			// in line before each mail's MIME text.
			Assert.Equal("Folder /Converted", lines[0]);
			Assert.Equal(3, lines.Count(l => l == "Message in /Converted"));
			Assert.Contains(lines, l => l.StartsWith("Subject: " + Mailbox.Kept(Mailbox.plainSubject)));
		}
	}

	[Fact]
	public void SaveAsMboxIsReadBackWithTheSameMails() {
		using (var box = new Mailbox()) {
			string output = Path.Combine(box.folder, "out.mbox");
			box.Save(MailConverter.FlagTypeConvert.MBOX, output);
			// Writing quotes each From line once more, so the body line that read "From the start"
			// after reading is quoted again in the file.
			Assert.Contains("\n>From the start\n", File.ReadAllText(output));
			using (var back = new ConvertMBOX(output)) {
				Assert.Equal(3, back.mailCount);
				back.FillDictionaryMails(CancellationToken.None, null);
				var list = back.GetMails(output);
				// Cut once when saved, and once more in the list.
				Assert.StartsWith(Mailbox.Kept(Mailbox.Kept(Mailbox.htmlSubject)), list[1].subject);
				Assert.StartsWith(Mailbox.Kept(Mailbox.Kept(Mailbox.plainSubject)), list[2].subject);
			}
		}
	}

	[Fact]
	public void DemoSavesAtMostMaxMails() {
		using (var box = new Mailbox()) {
			// Globals.Demo is static and shared by all tests, which is why the assembly turns off
			// parallel runs; the finally puts the limit back to 20.
			Globals.Demo.maxMails = 2;
			try {
				string output = Path.Combine(box.folder, "eml");
				// Two of the 3 mails saved end the progress at 66, that is 2 * 100 / 3 in integer
				// division.
				Assert.Equal(66, box.Save(MailConverter.FlagTypeConvert.EML, output));
				Assert.Equal(2, Directory.GetFiles(output).Length);
			} finally {
				Globals.Demo.maxMails = 20;
			}
		}
	}

	[Fact]
	public void CancelStopsReadingAndSaving() {
		using (var box = new Mailbox()) {
			string output = Path.Combine(box.folder, "eml");
			// A token cancelled from the start lets no file be written and no mail be listed.
			box.Save(MailConverter.FlagTypeConvert.EML, output, true);
			Assert.Empty(Directory.GetFiles(output));
			box.converter.FillDictionaryMails(new CancellationToken(true), null);
			Assert.Empty(box.converter.GetMails(box.file));
		}
	}
}
