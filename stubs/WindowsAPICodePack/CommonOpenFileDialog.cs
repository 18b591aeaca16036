// Stand-in for Microsoft.WindowsAPICodePack (not served): the open dialog that src calls, handed on
// to the dialogs of Windows Forms.
using System.Windows.Forms;

namespace Microsoft.WindowsAPICodePack.Dialogs {
	public enum CommonFileDialogResult { Ok, Cancel }

	public class CommonOpenFileDialog {
		public bool IsFolderPicker { get; set; }
		public string FileName { get; private set; }

		public CommonFileDialogResult ShowDialog() {
			if (IsFolderPicker) {
				using (var dlg = new FolderBrowserDialog()) {
					if (dlg.ShowDialog() != DialogResult.OK)
						return CommonFileDialogResult.Cancel;
					FileName = dlg.SelectedPath;
				}
			} else {
				using (var dlg = new OpenFileDialog()) {
					if (dlg.ShowDialog() != DialogResult.OK)
						return CommonFileDialogResult.Cancel;
					FileName = dlg.FileName;
				}
			}
			return CommonFileDialogResult.Ok;
		}
	}
}
