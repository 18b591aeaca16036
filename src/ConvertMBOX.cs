/*
 * Converts one mbox file with Aspose.Email's MboxrdStorageReader into a PST, a new mbox, or one
 * EML or MSG file per message, chosen by flagConvert in Convert. Convert stores the progress
 * callback and cancellation token in fields that the four loops read. Each loop stops on a null
 * message, on cancel, or at the demo cap, and reports i * 100 / mailCount as a percentage.
 * FillDictionaryMails lists messages under the file path and keeps each message's stream offset as
 * its id. GetBody reopens the file, seeks to that id, and renders that one message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Controls;
using Aspose.Email;
using Aspose.Email.Mapi;
using Aspose.Email.Storage.Mbox;
using Aspose.Email.Storage.Pst;

namespace MailFormatConverter {
	/// <summary>
	/// Конвертер MBOX
	/// </summary>
	public class ConvertMBOX : MailConverter {
		// Настройки конвертирования EML
		LoadOptions emlLoadOptions = new EmlLoadOptions() {
			PreserveTnefAttachments = true
		};

		// Настройки конвертирования MSG
		LoadOptions msgLoadOptions = new MsgLoadOptions() {
			PreserveTnefAttachments = true
		};

		/// <summary>
		/// The file is opened here only to count messages; mailCount is the divisor of every
		/// progress percentage below.
		/// </summary>
		public ConvertMBOX(string fileName) {
			fileNameInput = fileName;
			folderNameInput = Path.GetDirectoryName(fileName);
			using (var cMbox = new MboxrdStorageReader(fileName, false)) {
				mailCount = cMbox.GetTotalItemsCount();
			}
		}

		// Pst: основной цикл конвертирования.
		private void ConvertToPST() {
			var cOptions = new Aspose.Email.Mapi.MapiConversionOptions(OutlookMessageFormat.Unicode);
			using (PersonalStorage oFile = Aspose.Email.Storage.Pst.PersonalStorage.Create(fileNameOutput, FileFormatVersion.Unicode)) {
				// All messages go into one subfolder named "Converted" under the PST root; the
				// mbox has no folders of its own to copy.
				FolderInfo oFolder = oFile.RootFolder.AddSubFolder("Converted");
				int i = 0;

				using (MboxrdStorageReader mBox = new MboxrdStorageReader(fileNameInput, false)) {
					do {
						using (MailMessage m = mBox.ReadNextMessage()) {
							// поймали null в итераторе.
							if (m == null) break;
							// В процессе конвертирования нажата отмена.
							if (ctoken.IsCancellationRequested) break;

							using (MapiMessage mapiMsg = MapiMessage.FromMailMessage(m, cOptions)) {
								// Only the MAPI copy gets the demo subject, built from the
								// original m.Subject.
								if (Globals.Demo.flagDemo)
									mapiMsg.Subject = RemoveFromSubject(m.Subject);
								oFolder.AddMessage(mapiMsg);
								i++;
								// Integer percentage, for example the 7th of 40 messages gives 700
								// / 40 = 17.
								progress(i * 100 / mailCount);
								if (Globals.Demo.flagDemo) {
									// The cap is checked after counting, so exactly maxMails
									// messages (20 by default) are written before the loop stops.
									if (i >= Globals.Demo.maxMails)
										break;
								}
							}
						}
					} while (true);			// Цикл конвертирования
				}
			}
		}

		// Mbox: основной цикл конвертирования.
		private void ConvertToMBOX() {
			int i = 0;
			using (MboxrdStorageReader mBox = new MboxrdStorageReader(fileNameInput, false))
			using (MboxrdStorageWriter oFile = new MboxrdStorageWriter(fileNameOutput, false)) {
				do {
					using (MailMessage m = mBox.ReadNextMessage()) {
						// поймали null в итераторе.
						if (m == null) break;
						// В процессе конвертирования нажата отмена.
						if (ctoken.IsCancellationRequested) break;

						if (Globals.Demo.flagDemo) {
							// Here the MailMessage itself is changed by RemoveFromMime before
							// writing, whereas the PST and MSG paths alter only the subject of the
							// MAPI copy.
							RemoveFromMime(m);
						}
						oFile.WriteMessage(m);
						i++;
						progress(i * 100 / mailCount);
						if (Globals.Demo.flagDemo) {
							if (i >= Globals.Demo.maxMails)
								break;
						}
					}
				} while (true);			// Цикл конвертирования
			}
		}

		// Eml: основной цикл конвертирования.
		private void ConvertToEml() {
			DirectoryInfo directory = Directory.CreateDirectory(folderNameOutput);
			int i = 0;
			using (MboxrdStorageReader mBox = new MboxrdStorageReader(fileNameInput, false)) {
				do {
					using (MailMessage m = mBox.ReadNextMessage()) {
						// поймали null в итераторе.
						if (m == null) break;
						// В процессе конвертирования нажата отмена.
						if (ctoken.IsCancellationRequested) break;

						if (Globals.Demo.flagDemo) {
							RemoveFromMime(m);
						}
						// The "eml" extension is appended straight to GenerateFileName's result;
						// no separator is added here.
						var fName = Path.Combine(directory.FullName, GenerateFileName(i, m) + "eml");
						m.Save(fName, new EmlSaveOptions(Aspose.Email.MailMessageSaveType.EmlFormat));
						i++;
						progress(i * 100 / mailCount);
						if (Globals.Demo.flagDemo) {
							if (i >= Globals.Demo.maxMails)
								break;
						}
					}
				} while (true);			// Цикл конвертирования
			}
		}

		// Msg: основной цикл конвертирования.
		private void ConvertToMsg() {
			DirectoryInfo directory = Directory.CreateDirectory(folderNameOutput);
			int i = 0;
			var cOptions = new Aspose.Email.Mapi.MapiConversionOptions(OutlookMessageFormat.Unicode);
			using (MboxrdStorageReader mBox = new MboxrdStorageReader(fileNameInput, false)) {
				do {
					using (MailMessage m = mBox.ReadNextMessage()) {
						// поймали null в итераторе.
						if (m == null) break;
						// В процессе конвертирования нажата отмена.
						if (ctoken.IsCancellationRequested) break;

						using (var mapiMsg = MapiMessage.FromMailMessage(m, cOptions)) {
							if (Globals.Demo.flagDemo)
								mapiMsg.Subject = RemoveFromSubject(m.Subject);
							// GenerateFileName receives mapiMsg after its demo subject change, not
							// the original MailMessage.
							var fName = Path.Combine(directory.FullName, GenerateFileName(i, mapiMsg) + "msg");
							mapiMsg.Save(fName, new MsgSaveOptions(MailMessageSaveType.OutlookMessageFormatUnicode));
							i++;
							progress(i * 100 / mailCount);
							if (Globals.Demo.flagDemo) {
								if (i >= Globals.Demo.maxMails)
									break;
							}
						}
					}
				} while (true);			// Цикл конвертирования
			}
		}

		// Инструменты конвертирования.
		public override void Convert(Action<int> progress, CancellationToken ctoken) {
			// These fields must be set before dispatch, because the conversion loops read progress
			// and ctoken from them, not from parameters.
			this.progress = progress;
			this.ctoken = ctoken;
			// A flagConvert value outside these four cases makes Convert return without writing
			// anything.
			switch( flagConvert ) {
				case FlagTypeConvert.PST:
					ConvertToPST();
					break;
				case FlagTypeConvert.MBOX:
					ConvertToMBOX();
					break;
				case FlagTypeConvert.EML:
					ConvertToEml();
					break;
				case FlagTypeConvert.MSG:
					ConvertToMsg();
					break;
			}
		}

		// Заполнить дерево папками.
		public override void FillTreeFolders(TreeView tree) {
			// The tree gets a single node whose Tag is the input path, the same key
			// FillDictionaryMails stores the list under, so GetMails(tag) finds it.
			TreeViewItem root = new TreeViewItem();
			root.Tag = fileNameInput;
			root.Header = new FileInfo(fileNameInput).Name;
			tree.Items.Clear();
			tree.Items.Add(root);
			root.ExpandSubtree();
		}

		// Заполнить словарь сообщениями.
		public override void FillDictionaryMails(CancellationToken ctoken, Action<int> callback) {
			// Clearing first lets a repeated call replace the entry instead of adding the same key
			// twice.
			mails.Clear();
			List<MailViewItem> Mails = new List<MailViewItem>();

			//получаем письма
			int i = 0;
			string fromLine;
			using (var mBox = new MboxrdStorageReader(fileNameInput, false)) {
				long position = 0;
				// Cancel breaks this loop, but the messages read so far are still stored under the
				// file name after it.
				do {
					using (var m = mBox.ReadNextMessage(out fromLine)) {
						// поймали null в итераторе.
						if (m == null) break;
						// В процессе чтения нажата отмена.
						if (ctoken.IsCancellationRequested) break;

						MailViewItem item = new MailViewItem();
						// The id is the stream position taken after the previous read, "0" for the
						// first message, so GetBody can seek back to the start of this message.
						item.id = position.ToString();
						position = mBox.BaseStream.Position;
						item.subject = Globals.Demo.flagDemo ? RemoveFromSubject(m.Subject) : m.Subject;
						item.to = m.To.ToString();
						item.from = m.From.ToString();
						item.date = m.Date;
						Mails.Add(item);
						
						i++;
						// The callback gets a running count, not a percentage; the progress window
						// sets its bar maximum to mailCount to match.
						callback?.Invoke(i);
					}
				} while (true);
			} // using(...

			// Добавить в словарь 
			mails.Add(fileNameInput, Mails);
		}
		
		// Get mails
		public override List<MailViewItem> GetMails(string folderId) {
			return mails[folderId];
		}
		// Get body
		public override string GetBody(MailViewItem item) {
			string strBody = "";

			MailMessage m;
			using (var mBox = new MboxrdStorageReader(fileNameInput, false)) {
				// Each call opens the file anew and seeks to the offset kept in item.id.
				mBox.BaseStream.Position = Int64.Parse(item.id);
				m = mBox.ReadNextMessage();
			}
			// Plain-text fallback: the body is HTML-encoded and wrapped in one paragraph, so angle
			// brackets show as text.
			if (string.IsNullOrEmpty(m.HtmlBody)) {
				string strText = Globals.Demo.flagDemo ? RemoveFromString(m.Body) : m.Body;
				strBody = string.Format("<html><body><p>{0}</p></body></html>", System.Net.WebUtility.HtmlEncode(strText));
			} else {
				try {
					using (System.IO.MemoryStream ms = new System.IO.MemoryStream()) {
						// Сохраняем
						m.Save(ms, new Aspose.Email.HtmlSaveOptions { EmbedResources = true });
						strBody = Encoding.UTF8.GetString(ms.ToArray());
						if( Globals.Demo.flagDemo)
							strBody = RemoveFromHtml(strBody);
					}
				} catch(Exception e) {
					// On failure the exception is logged and the empty strBody is returned.
					Globals.Report("Exception in GetBody, class ConvertMBOX");
					Globals.Report(e.ToString());
				}
			}
			// Disposal waits until here because m is still used after the reader is closed.
			m?.Dispose();
			return strBody;
		}


		// Очистить ресурсы.
		public override void Dispose() {
		}
	}
}
