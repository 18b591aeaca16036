/*
 * Builds a three-mail mboxrd file in a new temp folder and opens it with ConvertMBOX, with demo
 * mode following the registration state. Kept gives what the demo leaves of a text, and Save runs
 * a conversion with the fields MainWindow sets. Dispose releases the converter before deleting the
 * folder that holds the file it reads.
 */
using System;
using System.IO;
using System.Text;
using MailFormatConverter;

// A small mboxrd mailbox written for each test, opened as MainWindow opens it, in demo mode as
// MainWindow sets it while the program is not registered.
public class Mailbox : IDisposable {
	public const string plainSubject = "Re: a/b plain mail subject";
	public const string htmlSubject = "Привет мир";
	public readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
	public readonly string file;
	public readonly ConvertMBOX converter;

	public Mailbox() {
		Directory.CreateDirectory(folder);
		file = Path.Combine(folder, "in.mbox");
		// The plain mail has a body line quoted once and one quoted twice, and a long last line
		// for the demo cut to drop.
		string plain = "From alice@example.com Mon Jan  5 10:00:00 2026\n" +
			"From: Alice <alice@example.com>\nTo: Bob <bob@example.com>\n" +
			"Subject: " + plainSubject + "\nDate: Mon, 05 Jan 2026 10:00:00 +0000\n" +
			"Content-Type: text/plain; charset=utf-8\n\n" +
			"Tom & Jerry <3\n>From the start\n>>From a quote\nthe tail that the demo cuts away, long enough to be cut\n\n";
		// The subject is sent base64-encoded in UTF-8, and the HTML body points at the inline
		// image by its Content-ID.
		string html = "From carol@example.com Mon Jan  5 11:00:00 2026\n" +
			"From: Carol <carol@example.com>\nTo: Bob <bob@example.com>\n" +
			"Subject: =?UTF-8?B?" + Convert.ToBase64String(Encoding.UTF8.GetBytes(htmlSubject)) + "?=\n" +
			"Date: Mon, 05 Jan 2026 11:00:00 +0000\n" +
			"Content-Type: multipart/related; boundary=\"b1\"\n\n" +
			"--b1\nContent-Type: text/html; charset=utf-8\n\n" +
			"<html><body><p>Look at this picture</p><img src=\"cid:img1\"></body></html>\n" +
			"--b1\nContent-Type: image/png\nContent-ID: <img1>\nContent-Transfer-Encoding: base64\n\niVBORw0KGgo=\n--b1--\n\n";
		// The third mail repeats the first with another sender, so two mails share one subject.
		File.WriteAllText(file, plain + html + plain.Replace("Alice", "Dave"), new UTF8Encoding(false));

		Globals.Demo.flagDemo = !Copyright.isRegistered;
		converter = new ConvertMBOX(file);
	}

	// The part of a text that the demo keeps.
	public static string Kept(string text) {
		return text.Substring(0, text.Length / 2);
	}

	// Saves as MainWindow's Convert does; returns the progress reported.
	public int Save(MailConverter.FlagTypeConvert flag, string output, bool cancel = false) {
		// With cancel true the token is already cancelled when Convert starts.
		int last = 0;
		converter.fileNameInput = file;
		converter.fileNameOutput = output;
		converter.folderNameInput = folder;
		converter.folderNameOutput = output;
		converter.flagConvert = flag;
		converter.Convert(p => last = p, new System.Threading.CancellationToken(cancel));
		return last;
	}

	public void Dispose() {
		converter.Dispose();
		Directory.Delete(folder, true);
	}
}
