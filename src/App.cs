/*
 * Starts the application: it returns at once when sm.IsSingle(2) is false. Otherwise it reads
 * company and product names from the executable's version info and creates the
 * ApplicationData\company\product folder. It routes Globals.Report into log.txt there, loads
 * options.xml or makes fresh Options when loading gives null, runs the WPF app, and saves options
 * after Run returns.
 */
using System;
using System.Windows;



namespace MailFormatConverter {
	/// <summary>
	/// Interaction logic for App.xaml
	/// </summary>
	public partial class App : Application {
		public static string companyName;
		public static string productName;
		[STAThread]
		public static void Main() {
			App app = new App();
			SingleInstance sm = new SingleInstance();
			if (!sm.IsSingle(2))
				return;

			var vi = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location);
			companyName = vi.CompanyName;
			productName = vi.ProductName;
			// Create settings directory
			var path = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), companyName, productName);
			System.IO.Directory.CreateDirectory(path);

			// Logger
			Globals.logger = new Logger(System.IO.Path.Combine(path, "log.txt"));
			// From here on every Globals.Report call is written to log.txt through Logger.Append.
			Globals._report += Globals.logger.Append;
			// Global options
			string fileOpts = System.IO.Path.Combine(path, "options.xml");
			Globals.options = Options.Load(fileOpts);
			// First start
			if (Globals.options == null)
				Globals.options = new Options(fileOpts);
			Globals.options.isModified = false;
			// Copyright
			Copyright.Init();

			app.InitializeComponent();
			// Run blocks until the application shuts down, so the options Save below happens only
			// after the last window has closed.
			app.Run();

			// Save global options if need it.
			Globals.options.Save(false);

		}


	}
}
