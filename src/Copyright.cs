using System;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;

namespace MailFormatConverter {
	/// <summary>
	/// Регистрация программы
	/// </summary>
	public static class Copyright {
		// Название программы из App.
		public static string productName {
			get { return App.productName; }
		}
		public static bool isRegistered = false;

		// Registered only when the options say so, the server's signature is saved and the saved
		// code passes the check.
		public static void Init() {
			isRegistered = Globals.options.isRegistered &&
				!string.IsNullOrEmpty(Globals.options.sign) &&
				CheckRegisterCode(Globals.options.registrationCode);
		}

		// Серийный номер этой машины и пользователя.
		public static string GetSerialNumber() {
			return Hash(Environment.MachineName + "\\" + Environment.UserName);
		}

		// The code of this serial, derived from it one way.
		public static bool CheckRegisterCode(string code) {
			return !string.IsNullOrEmpty(code) && code == Hash("code " + GetSerialNumber());
		}

		public static void Save(string code) {
			Globals.options.registrationCode = code;
		}

		// Copyright of the assembly that holds the type.
		public static string ToString(Type type) {
			var attr = type.Assembly.GetCustomAttribute<AssemblyCopyrightAttribute>();
			return attr == null ? "" : attr.Copyright;
		}

		// Hex of a SHA-256 hash, in groups such as "1A2B-3C4D-5E6F-7A8B".
		static string Hash(string text) {
			byte[] hash;
			using (var sha = SHA256.Create())
				hash = sha.ComputeHash(Encoding.UTF8.GetBytes(text));
			var sb = new StringBuilder();
			for (int i = 0; i < 8; i++) {
				if (i > 0 && i % 2 == 0)
					sb.Append('-');
				sb.Append(hash[i].ToString("X2"));
			}
			return sb.ToString();
		}
	}
}
