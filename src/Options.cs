/*
 * Keeps the program's settings in an XML file through XmlSerializer, and tracks whether any
 * property was set since the last load or save so that Save(false) writes only then. Load rebuilds
 * an object from the file and gives it the file name, and Save writes back to that name. The
 * window helpers copy the main window's bounds into the stored values and back.
 */
using System;
using System.IO;
using System.Windows;
using System.Xml.Serialization;

namespace MailFormatConverter {
	/// <summary>
	/// Настройки программы, options.xml
	/// </summary>
	public class Options {
		// Файл настроек.
		string fileName;
		// Set by every setter; only a changed options file is saved.
		[XmlIgnore]
		public bool isModified;

		bool _isRegistered;
		string _sign;
		string _registrationCode;
		string _buyUrl = "https://symevik.ru/";
		string _homeUrl = "https://symevik.ru/";
		double _windowLeft, _windowTop, _windowWidth, _windowHeight;
		bool _windowMaximized;

		public Options() {
		}

		public Options(string file) {
			fileName = file;
		}

		public bool isRegistered { get { return _isRegistered; } set { Set(ref _isRegistered, value); } }
		// Подпись сервера регистрации.
		public string sign { get { return _sign; } set { Set(ref _sign, value); } }
		public string registrationCode { get { return _registrationCode; } set { Set(ref _registrationCode, value); } }
		public string buyUrl { get { return _buyUrl; } set { Set(ref _buyUrl, value); } }
		public string homeUrl { get { return _homeUrl; } set { Set(ref _homeUrl, value); } }
		// Положение и размер главного окна.
		public double windowLeft { get { return _windowLeft; } set { Set(ref _windowLeft, value); } }
		public double windowTop { get { return _windowTop; } set { Set(ref _windowTop, value); } }
		public double windowWidth { get { return _windowWidth; } set { Set(ref _windowWidth, value); } }
		public double windowHeight { get { return _windowHeight; } set { Set(ref _windowHeight, value); } }
		public bool windowMaximized { get { return _windowMaximized; } set { Set(ref _windowMaximized, value); } }

		/// <summary>
		/// Marks the object modified even when the new value equals the old one. XmlSerializer
		/// fills these same setters, so an object returned by Load starts with isModified set.
		/// </summary>
		void Set<T>(ref T field, T value) {
			field = value;
			isModified = true;
		}

		// Null when the file is missing or can't be read.
		public static Options Load(string file) {
			try {
				using (var stream = File.OpenRead(file)) {
					var options = (Options)new XmlSerializer(typeof(Options)).Deserialize(stream);
					// fileName is private, so XmlSerializer neither writes nor reads it; it comes
					// from the path just loaded.
					options.fileName = file;
					return options;
				}
			} catch {
				return null;
			}
		}

		public void Save(bool force) {
			if (!isModified && !force)
				return;
			using (var stream = File.Create(fileName))
				new XmlSerializer(typeof(Options)).Serialize(stream, this);
			isModified = false;
		}

		// No size saved yet: the XAML size stays.
		public void LoadWindowSize(Window window) {
			// Stored sizes default to 0, so new options, or a file without a size, leave the
			// window as it was built.
			if (windowWidth <= 0 || windowHeight <= 0)
				return;
			window.Left = windowLeft;
			window.Top = windowTop;
			window.Width = windowWidth;
			window.Height = windowHeight;
			if (windowMaximized)
				window.WindowState = WindowState.Maximized;
		}

		// While maximized or minimized the restore bounds are kept.
		public void SaveWindowSize(Window window) {
			// Example: a window maximized from normal bounds 100,100,800,600 stores those
			// RestoreBounds and windowMaximized true, so LoadWindowSize sets the normal bounds
			// first and then maximizes.
			Rect r = window.WindowState == WindowState.Normal ?
				new Rect(window.Left, window.Top, window.Width, window.Height) :
				window.RestoreBounds;
			windowLeft = r.Left;
			windowTop = r.Top;
			windowWidth = r.Width;
			windowHeight = r.Height;
			windowMaximized = window.WindowState == WindowState.Maximized;
		}
	}
}
