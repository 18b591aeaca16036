/*
 * Main window that opens a mailbox, browses its folders and messages, and converts it to another
 * mail format. A file chosen with Open or dropped on the window goes through OpenFile, which
 * disposes any previous converter and, for an .mbox or extensionless file, creates a ConvertMBOX.
 * Show mails fills the folder tree and selects its first folder, which loads that folder's mails
 * into DataContext; picking a mail renders its body in the browser. The Save as menu sets
 * flagConvert, asks for an output folder or file, and Convert copies the paths and format into the
 * shared converter before handing it to a modal progress window.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Navigation;
using Aspose.Email;
using Microsoft.Win32;
using Microsoft.WindowsAPICodePack.Dialogs;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace MailFormatConverter
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Target format picked in Convert_Click; Convert copies it into the converter, so it must
        /// be set before Convert runs.
        /// </summary>
        MailConverter.FlagTypeConvert flagConvert;

        #region Convert Types
        /// <summary>
        /// One mail format the Open dialog may offer; only entries with canRead are put in its
        /// filter.
        /// </summary>
        public class ConvertType
        {
            public string extension;
            public string description;
            public bool canRead;
            public bool canWrite;

            public ConvertType(string desc, string ext, bool canRead, bool canWrite)
            {
                description = desc;
                extension = ext;
                this.canRead = canRead;
                this.canWrite = canWrite;
            }

            /// <summary>
            /// Gives the glob used in file dialog filters, e.g. "mbox" becomes "*.mbox".
            /// </summary>
            public string GetExtension()
            {
                return "*." + extension;
            }
        }

        List<ConvertType> convertTypes = new List<ConvertType>();

        /// <summary>
        /// MBOX is the only entry, so the Open filter lists MBOX and All files.
        /// </summary>
        private void FillConvertTypes()
        {
            ConvertType type;

            type = new ConvertType("MBOX", "mbox", true, true);
            convertTypes.Add(type);
        }
        #endregion

        /// <summary>
        /// Input and output locations are set by OpenFile and the save pickers and passed to the
        /// converter in Convert.
        /// </summary>
        string fileNameInput = "";
        string fileNameOutput = "";
        string folderNameInput = "";
        string folderNameOutput = "";

        /// <summary>
        /// Stays null until OpenFile sees a supported extension; Convert, Show mails and the Save
        /// menu all return early while it is null.
        /// </summary>
        MailConverter converter = null;

        public MainWindow()
        {
            InitializeComponent();

            FillConvertTypes();

            Globals.Demo.flagDemo = !Copyright.isRegistered;
            Globals.Demo.titleMainWindowsDemo = "Demo version";
            Globals.Demo.titleMainWindowsFull = "Full version";
            Title = "NorreTo For MBOX to PST, MBOX, EML 1.0";
            // In demo mode the title becomes "Demo version " followed by the base title; otherwise
            // the prefix is "Full version ".
            Title = Globals.Demo.flagDemo ?
                Globals.Demo.titleMainWindowsDemo + " " + Title :
                Globals.Demo.titleMainWindowsFull + " " + Title;

            // Runs after InitializeComponent so the stored size is applied to the window that was
            // just built.
            Globals.options.LoadWindowSize(this);
        }

        

        private async void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            await new TaskFactory().StartNew(() =>
            {
                return Copyright.ToString(typeof(Aspose.Email.TimeoutException));
            });
        }

        private void Convert_Click(object sender, RoutedEventArgs e)
        {
            MenuItem item = sender as MenuItem;
            if (item == null || converter == null)
            {
                return;
            }
            // In demo mode the user must answer the demo dialog before any conversion: only
            // retState 1 goes on to the format switch.
            if (Globals.Demo.flagDemo)
            {
                WindowDemo windowDemo = new WindowDemo
                {
                    Left = this.Left + 10,
                    Top = this.Top + this.Height / 3
                };
                windowDemo.ShowDialog();

                switch (windowDemo.retState)
                {
                    //demo
                    case 1:
                        break;
                    case 2:
                        return;
                    //close app
                    case 0:
                        Close();
                        return;
                    default:
                        return;
                }
            }
            // The menu item's name picks the format; MSG and EML write into a folder, MBOX and PST
            // into a single file.
            switch (item.Name)
            {
                case "menuSaveMSG":
                    flagConvert = MailConverter.FlagTypeConvert.MSG;
                    SelectFolderAndConvert();
                    break;

                case "menuSaveMBOX":
                    flagConvert = MailConverter.FlagTypeConvert.MBOX;
                    SelectMBOXFileAndConvert();
                    break;

                case "menuSaveEML":
                    flagConvert = MailConverter.FlagTypeConvert.EML;
                    SelectFolderAndConvert();
                    break;

                case "menuSavePST":
                    flagConvert = MailConverter.FlagTypeConvert.PST;
                    SelectPSTFileAndConvert();
                    break;
            }
        }

        private void SelectFolderAndConvert()
        {
            var dlg = new CommonOpenFileDialog();
            dlg.IsFolderPicker = true;
            // Only a confirmed, non-empty folder starts a conversion; Cancel leaves
            // folderNameOutput unchanged.
            if (dlg.ShowDialog() == CommonFileDialogResult.Ok)
            {
                string folderName = dlg.FileName;
                if (!String.IsNullOrEmpty(folderName))
                {
                    folderNameOutput = folderName;
                    Convert();
                }
            }
        }

        private void SelectMBOXFileAndConvert()
        {
            var dlg = new SaveFileDialog();
            dlg.Filter = "MBOX file (*.mbox)|*.mbox";
            dlg.AddExtension = true;
            dlg.FileName = Path.GetFileName(folderNameInput);
            bool? res = dlg.ShowDialog();
            if (res == true)
            {
                fileNameOutput = dlg.FileName;
                // The open mailbox is read while the new one is written, so it is not deleted and
                // saved over.
                if (String.Equals(fileNameOutput, fileNameInput, StringComparison.OrdinalIgnoreCase))
                {
                    MessageBox.Show("The open file can't be saved over.");
                    return;
                }
                // The target folder is derived from the chosen file so the converter gets both
                // values.
                folderNameOutput = Path.GetDirectoryName(fileNameOutput);
                try
                {
                    // Any existing file at the target is removed so the converter starts a new
                    // one; an error from the delete is ignored and the conversion still starts.
                    File.Delete(fileNameOutput);
                }
                catch
                { }
                Convert();
            }
        }

        private void SelectPSTFileAndConvert()
        {
            var dlg = new SaveFileDialog();
            dlg.Filter = "PST file (*.pst)|*.pst";
            dlg.AddExtension = true;
            bool? res = dlg.ShowDialog();
            if (res == true)
            {
                fileNameOutput = dlg.FileName;
                // Same steps as the MBOX save, but without the check against the open file.
                folderNameOutput = Path.GetDirectoryName(fileNameOutput);
                try
                {
                    File.Delete(fileNameOutput);
                }
                catch
                { }
                Convert();
            }
        }

        private void ButtonOpenUrl_Click(object sender, RoutedEventArgs e)
        {
            Control but = (sender as Control);
            string url = "";
            // The clicked control's name selects the URL; a control with any other name leaves url
            // empty.
            switch (but.Name)
            {
                case "buttonBasket":
                    url = Globals.options.buyUrl;
                    break;
                case "buttonHome":
                    url = Globals.options.homeUrl;
                    break;

            }
            try
            {
                Process.Start(url);
            }
            catch
            { }
        }

        private void Convert()
        {
            if (converter == null)
            {
                return;
            }
            // The progress bar runs from 0 to 100, so progress is reported as a percentage.
            WindowProgress window = new WindowProgress()
            {
                progressBar =
                {
                    Minimum = 0,
                    Maximum = 100
                }
            };
            // All four paths are copied every time, so values left over from an earlier save are
            // passed too.
            converter.fileNameInput = fileNameInput;
            converter.fileNameOutput = fileNameOutput;
            converter.folderNameInput = folderNameInput;
            converter.folderNameOutput = folderNameOutput;
            converter.flagConvert = flagConvert;
            window.mailConverter = converter;
            // ShowDialog blocks until the progress window closes, so the menu cannot start a
            // second run meanwhile.
            window.ShowDialog();
        }


        private void mainWindow_Drop(object sender, DragEventArgs e)
        {
            // A dropped file opens as if chosen with Open.
            string[] files = e.Data.GetData(DataFormats.FileDrop) as string[];
            // Only the first of several dropped files is opened.
            if (files != null && files.Length > 0)
            {
                OpenFile(files[0]);
            }
        }

        #region Buttons Event Handlers
        private void ButtonOpenFile_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            StringBuilder sb = new StringBuilder();
            foreach (ConvertType type in convertTypes)
            {
                if (type.canRead)
                {
                    // For MBOX this appends "MBOX (*.mbox)|*.mbox|", and the trailing bar joins it
                    // to the All files entry added next.
                    sb.AppendFormat("{0} ({1})|{1}|", type.description, type.GetExtension());
                }
            }

            dlg.Filter = sb.ToString() + "All files (*.*)|*.*";

            bool? res = dlg.ShowDialog();
            if (res == true)
            {
                OpenFile(dlg.FileName);
            }
        }
        private void OpenFile(string fileName)
        {
            // delete all data and set converter to null
            ClearData();
            // now we have new file to work with
            fileNameInput = fileName;
            statusFileName.Content = fileNameInput;
            // get file extension
            string ext = new FileInfo(fileNameInput).Extension;
            switch(ext)
            {
                case ".mbox":
                case "":
                    converter = new ConvertMBOX(fileNameInput);
                    break;
            }
        }
        private void buttonConvert_Click(object sender, RoutedEventArgs e)
        {
            // The format is chosen in the "Save as" menu.
            (menuSave.Items[0] as MenuItem).IsSubmenuOpen = true;
        }
        private void ButtonSendReport_Click(object sender, RoutedEventArgs e)
        {
            // log.txt in the settings folder, as App.Main builds it; the logger keeps it open.
            string file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), App.companyName, App.productName, "log.txt");
            string log = "";
            if (File.Exists(file))
            {
                // FileShare.ReadWrite lets the file be opened while another handle still writes to
                // it.
                using (StreamReader reader = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                {
                    log = reader.ReadToEnd();
                }
            }
            try
            {
                // Subject and body are percent-escaped so spaces, ampersands and line breaks in
                // the log survive in the mailto URI; with no log the body is empty.
                Process.Start("mailto:?subject=" + Uri.EscapeDataString(App.productName + " report") + "&body=" + Uri.EscapeDataString(log));
            }
            catch
            { }
        }
        private void ClearData()
        {
            // The old converter is disposed before the reference is dropped, so a newly opened
            // file does not keep the previous one's resources.
            converter?.Dispose();
            converter = null;
            // Blanks the preview and folder tree, and setting DataContext to null drops the mail
            // list loaded from the tree.
            webMessage.NavigateToString("<html></html>");
            treeMessages.Items.Clear();
            DataContext = null;
        }
        #endregion

        #region Mails List Operation

        private void treeMessages_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            TreeViewItem item = treeMessages.SelectedItem as TreeViewItem;
            if (item == null)
            {
                return;
            }
            // Each tree item's Tag holds the folder path passed to GetMails; items without a
            // string Tag load nothing.
            string path = item.Tag as string;
            if (path == null)
            {
                return;
            }
            // The list is scrolled to the top before new mails are bound, so a new folder does not
            // open at the old scroll position.
            ScrollViewer scrollViewer = GetVisualChild<ScrollViewer>(listMails);
            scrollViewer.ScrollToTop();
            DataContext = converter.GetMails(path);
        }

        private void ClickOnMailFolder()
        {
            try
            {
                (treeMessages.Items.GetItemAt(0) as TreeViewItem).IsSelected = true;
            }
            catch { }
        }


        private void ButtonShowMails_Click(object sender, RoutedEventArgs e)
        {
            if (converter == null)
            {
                return;
            }
            // The tree is filled before the progress window opens, and afterWork selects its first
            // folder when the window's work ends.
            converter.FillTreeFolders(treeMessages);
            WindowProgressGetMails window = new WindowProgressGetMails {Left = Left};
            // Places the progress window so its bottom edge sits at the main window's vertical
            // middle.
            window.Top = Top + this.Height / 2 - window.Height;
            window.mailConverter = converter;
            window.afterWork += ClickOnMailFolder;
            window.ShowDialog();
        }

        private void listMails_Selected(object sender, SelectionChangedEventArgs e)
        {
            MailViewItem item = listMails.SelectedItem as MailViewItem;
            if (item == null)
            {
                return;
            }
            string body = converter.GetBody(item);

            MemoryStream ms = new MemoryStream();
            // The UTF-8 byte order mark goes first so the browser decodes the UTF-8 body that
            // follows correctly.
            byte[] buffer = new byte[] { 0xEF, 0xBB, 0xBF };
            ms.Write(buffer, 0, buffer.Length);
            buffer = Encoding.UTF8.GetBytes(body);
            ms.Write(buffer, 0, buffer.Length);
            // The stream is rewound so the browser reads it from the byte order mark.
            ms.Seek(0, SeekOrigin.Begin);
            webMessage.NavigateToStream(ms);
        }

        private void WebMessage_Navigating(object sender, NavigatingCancelEventArgs e)
        {
            // Navigations without a URI go ahead; any other link is cancelled in the preview, and
            // only absolute http, https and mailto URIs are opened in the default handler.
            if (e.Uri != null)
            {
                e.Cancel = true;
                if (!e.Uri.IsAbsoluteUri ||
                    (e.Uri.Scheme != Uri.UriSchemeHttp &&
                     e.Uri.Scheme != Uri.UriSchemeHttps &&
                     e.Uri.Scheme != Uri.UriSchemeMailto))
                {
                    return;
                }
                try
                {
                    Process.Start(e.Uri.AbsoluteUri);
                }
                catch
                {}
            }
        }
        #endregion

        #region Registration
        private void MenuRegister_Click(object sender, RoutedEventArgs e)
        {
            RegistrationWindow window = new RegistrationWindow();
            bool? result = window.ShowDialog();
            if (result == true)
            {
                // to reset windows to non-demo
                try
                {
                    Task.Factory.StartNew(() =>
                        Process.Start(Assembly.GetExecutingAssembly().Location)
                        );
                }
                catch
                { }
                Close();
            }
        }
        #endregion

        #region Save and load application settings
        private void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            // Stores the size on Closing, while the window still has its final bounds, so the
            // constructor can restore it.
            Globals.options.SaveWindowSize(this);
        }
        #endregion

        /// <summary>
        /// Depth-first search: each child is checked, then its subtree, before its next sibling,
        /// and the first match is returned; with no match the result is null.
        /// </summary>
        private static T GetVisualChild<T>(DependencyObject parent) where T : Visual
        {
            T child = default(T);

            int numVisuals = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < numVisuals; i++)
            {
                Visual v = (Visual)VisualTreeHelper.GetChild(parent, i);
                child = v as T;
                if (child == null)
                {
                    child = GetVisualChild<T>(v);
                }
                if (child != null)
                {
                    break;
                }
            }
            return child;
        }

        private void mainWindow_Closed(object sender, EventArgs e)
        {
            // Releases the converter left open when the window closes, as ClearData does when
            // another file is opened.
            if (converter != null)
            {
                converter.Dispose();
            }
        }
    }
}
