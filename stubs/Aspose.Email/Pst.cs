// A plain stand-in for Aspose.Email.Storage.Pst (a paid library). No served package writes PST,
// and a PST writer would outgrow all its callers: this writes a plain text file instead, a line for
// each folder added and, for each message added, a line naming its folder and then its MIME text.
using System;
using System.IO;
using System.Text;
using Aspose.Email.Mapi;

namespace Aspose.Email.Storage.Pst {
	public enum FileFormatVersion { Unicode }

	public class PersonalStorage : IDisposable {
		StreamWriter writer;

		public FolderInfo RootFolder { get; private set; }

		public static PersonalStorage Create(string fileName, FileFormatVersion version) {
			var storage = new PersonalStorage();
			storage.writer = new StreamWriter(fileName, false, new UTF8Encoding(false));
			storage.RootFolder = new FolderInfo(storage.writer, "");
			return storage;
		}

		public void Dispose() {
			writer.Dispose();
		}
	}

	public class FolderInfo {
		StreamWriter writer;
		string path;

		internal FolderInfo(StreamWriter writer, string path) {
			this.writer = writer;
			this.path = path;
		}

		public FolderInfo AddSubFolder(string name) {
			var folder = new FolderInfo(writer, path + "/" + name);
			writer.WriteLine("Folder " + folder.path);
			return folder;
		}

		public void AddMessage(MapiMessage message) {
			writer.WriteLine("Message in " + path);
			writer.WriteLine(message.mime.ToString());
		}
	}
}
