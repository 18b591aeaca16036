/*
 * Checks what App's start rests on: the options file round trip, the single-instance mutex and a
 * refused registration code.
 */
using System;
using System.IO;
using System.Threading;
using MailFormatConverter;
using Xunit;

// What App.Main and the registration rest on.
public class StartTests {
	[Fact]
	public void SettingsLoadAndSaveOnlyWhatChanged() {
		string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xml");
		try {
			// First start: no file, so App makes new options.
			Assert.Null(Options.Load(file));
			var options = new Options(file);
			// With nothing modified and no force, Save returns before the file is created.
			options.isModified = false;
			options.Save(false);
			Assert.False(File.Exists(file));
			options.windowWidth = 800;
			options.Save(false);
			var loaded = Options.Load(file);
			Assert.Equal(800, loaded.windowWidth);
			Assert.Equal(options.buyUrl, loaded.buyUrl);
			// A file that XmlSerializer can't parse makes Load return null, as a missing file
			// does.
			File.WriteAllText(file, "not xml");
			Assert.Null(Options.Load(file));
		} finally {
			File.Delete(file);
		}
	}

	[Fact]
	public void SecondCopyIsRefused() {
		bool first = false;
		var taken = new ManualResetEvent(false);
		var done = new ManualResetEvent(false);
		var running = new Thread(() => {
			// A mutex is owned by the thread that took it, so the first copy runs on a thread that
			// keeps holding it while the test asks again without waiting.
			first = new SingleInstance().IsSingle(0);
			taken.Set();
			done.WaitOne();
		});
		running.Start();
		taken.WaitOne();
		try {
			Assert.True(first);
			Assert.False(new SingleInstance().IsSingle(0));
		} finally {
			done.Set();
			running.Join();
		}
	}

	[Fact]
	public void WrongRegistrationCodeKeepsTheStartInDemoMode() {
		string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xml");
		// The registered flag and a signature are set, so only the code check can stop Init from
		// registering.
		Globals.options = new Options(file) { isRegistered = true, sign = new string('s', 100) };
		string code = "0000-0000-0000-0000";
		Assert.False(Copyright.CheckRegisterCode(code));
		Copyright.Save(code);
		Copyright.Init();
		Assert.False(Copyright.isRegistered);
	}
}
