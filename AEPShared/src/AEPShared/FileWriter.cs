/*
 * Saves an Outlook mail item or one of its attachments to disk after checking it against a
 * profile's filters. Save checks the mail, the attachment and the received date, then DoSave
 * builds the target path and resolves clashes with existing files. SaveFile retries the write up
 * to 20 times and starts a configured program once the file exists. Mail content goes through
 * SaveEmail, which picks a native save, a body-format conversion, or an HTML-to-PDF export through
 * Word that can embed the mail and its attachments. Each step reads and updates the same task data
 * object's FullPath and ProcessStatus.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Web;
using System.Windows.Forms;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Interop.Word;
using RDOAttachments = Redemption.RDOAttachments;
using RDOEncryptedMessage = Redemption.RDOEncryptedMessage;
using rdoSaveAsType = Redemption.rdoSaveAsType;
using Exception = System.Exception;
using FileTypes = AEPShared.TaskSaveEmails.FileTypes;

namespace AEPShared {
	public class FileWriter {
		/// <summary>
		/// Speichert den Anhang, die Email, oder die gesamte Mail im Dateisystem.
		/// </summary>
		/// <param name="processedItem">Ein ProcessedItem Objekt, welches die Daten enthält.</param>
		/// <param name="taskData">Die Taskdaten die bei Erfolg aktualisiert werden.</param>
		/// <param name="allowNullAttachment">Optional. Wenn TRUE werden auch Anhänge mit der Länge 0 bearbeitet.</param>
		/// <returns>Gibt TRUE wenn die Datei erfolgreich gespeichert wurde, ansonsten FALSE.</returns>
		public static bool Save(ProcessedItem processedItem, IGetTaskDataFullname taskData, bool allowNullAttachment = false) {
			// When a Redemption message is present, it and its attachment are checked; otherwise
			// the Outlook MailItem pair is used. Each check runs only if the previous one passed.
			bool valid = false;
			// Attachments bound for a common folder skip the attachment filter. The first branch
			// ORs this flag in, so IsValidAttachment is not even called then.
			bool useCommonFolder = processedItem.Profile.TaskType == Task.Types.SaveAttachments && !string.IsNullOrEmpty(processedItem.CommonFolderPath);

			if (processedItem.EMailRDO != null) {
				valid = processedItem.Profile.Filter.IsValidMail(processedItem.EMailRDO);
				if (valid) {
					valid &= useCommonFolder || processedItem.Profile.Filter.IsValidAttachment(processedItem.AttachmentRDO, allowNullAttachment);
					if (valid && processedItem.Profile.PostProcessing.Active) {
						valid &= processedItem.Profile.PostProcessing.IsValidDate(processedItem.EMailRDO.ReceivedTime);
					}
				}
			} else {
				valid = processedItem.Profile.Filter.IsValidMail(processedItem.EMail);
				if (valid) {
					valid &= useCommonFolder || processedItem.Profile.Filter.IsValidAttachment(processedItem.EMail, processedItem.Attachment, allowNullAttachment);
					if (valid && processedItem.Profile.PostProcessing.Active) {
						valid &= processedItem.Profile.PostProcessing.IsValidDate(processedItem.EMail.ReceivedTime);
					}
				}
			}

			if (valid) {
				DoSave(processedItem, taskData);
			} else {
				// A filtered-out item is reported as NoMatch, not Error, and nothing is written.
				taskData.ProcessStatus = TaskData.TaskProcessStatus.NoMatch;
			}
			// Runs on both the valid and the invalid path before the result is read.
			OutlookHelper.Collect();
			// The result comes from the status that DoSave left behind. Any other status, such as
			// NotOverwritten or Error, returns false.
			return taskData.ProcessStatus == TaskData.TaskProcessStatus.Success;
		}

		/// <returns>with the correct file extension.</returns>
		private static string GetFinalFileName(ProcessedItem processedItem, string path) {
			// Only mail-content tasks get an extension appended. Attachment paths already carry
			// the attachment's own file name.
			if (processedItem.Profile.TaskType != Task.Types.SaveEmailContent) {
				return path;
			}

			FileTypes fileType = processedItem.Profile.TaskSaveEmails.FileType;
			string fileExtension = TaskSaveEmails.GetFileTypeAsFileExtension(fileType);
			var mailFormat = OlBodyFormat.olFormatUnspecified;
			if (processedItem.EMailRDO != null) {
				mailFormat = (OlBodyFormat)processedItem.EMailRDO.BodyFormat;
			} else {
				mailFormat = processedItem.EMail.BodyFormat;
			}

			// FileTypes.Original has no specific file extension
			if (fileType == FileTypes.olOriginal) {
				switch (mailFormat) {
				case OlBodyFormat.olFormatPlain: fileType = FileTypes.olTXT; break;
				case OlBodyFormat.olFormatRichText: fileType = FileTypes.olRTF; break;
				case OlBodyFormat.olFormatHTML: fileType = FileTypes.olHTML; break;
				case OlBodyFormat.olFormatUnspecified: fileType = FileTypes.olTXT; break;
				}
				fileExtension = TaskSaveEmails.GetFileTypeAsFileExtension(fileType);
			}

			// The extension is appended without checking whether the path already ends with one.
			return path + fileExtension;
		}

		private static void DoSave(ProcessedItem processedItem, IGetTaskDataFullname taskData) {
			// Starts as Error, so an exception, an early return or an unhandled ExistsOption
			// leaves the item reported as failed.
			taskData.ProcessStatus = TaskData.TaskProcessStatus.Error;
			try {
				StorageManager storageManager;
				if (processedItem.Profile.TaskType == Task.Types.SaveAttachments) {
					storageManager = processedItem.Profile.TaskSaveAttachments.StorageManager;
				} else {
					storageManager = processedItem.Profile.TaskSaveEmails.StorageManager;
				}

				// Same condition as useCommonFolder in Save. Attachments for a common folder are
				// placed under CommonFolderPath instead of the storage manager's own layout.
				if (processedItem.Profile.TaskType == Task.Types.SaveAttachments && !string.IsNullOrEmpty(processedItem.CommonFolderPath)) {
					if (processedItem.EMailRDO != null) {
						taskData.FullPath = storageManager.GetStoragePathCombined(processedItem.EMailRDO, processedItem.AttachmentRDO, processedItem.CommonFolderPath);
					} else {
						taskData.FullPath = storageManager.GetStoragePathCombined(processedItem.EMail, processedItem.Attachment, processedItem.CommonFolderPath);
					}
				} else {
					if (processedItem.EMailRDO != null) {
						taskData.FullPath = storageManager.GetStoragePathCombined(processedItem.EMailRDO, processedItem.AttachmentRDO);
					} else {
						taskData.FullPath = storageManager.GetStoragePathCombined(processedItem.EMail, processedItem.Attachment);
					}
				}

				// The extension must be added before the existence check; otherwise an existing
				// "name.pdf" would not be seen for the path "name".
				taskData.FullPath = GetFinalFileName(processedItem, taskData.FullPath);

				if (File.Exists(taskData.FullPath)) {
					switch (storageManager.ExistsOption) {
					case StorageManager.FileExistsOption.Overwrite:
						// The old file is deleted before the new one is written. If SaveFile then
						// fails, the old file is already gone.
						try {
							File.Delete(taskData.FullPath);
							if (SaveFile(processedItem, taskData)) {
								taskData.ProcessStatus = TaskData.TaskProcessStatus.Success;
							}
						} catch (Exception ex) {
							ErrorLog.Instance.Add(new ErrorLogItem(ex));
							if (Options.Instance.Processing.ShowMessages) {
								MessageBox.Show(SharedGlobalStrings.FehlerBeimLöschenDerZuÜberschreibendenDatei + ": \"" + taskData.FullPath + "\" - " + ex.Message);
							}
							// Returns with the status still Error, after the failure has been
							// logged and optionally shown.
							return;
						}
						break;

					case StorageManager.FileExistsOption.AddNumbering:
						// The numbered name returned by the storage manager becomes the new
						// target. Its own existence is not rechecked here.
						taskData.FullPath = StorageManager.GetFilenameWithNumber(taskData.FullPath);
						if (!SaveFile(processedItem, taskData)) {
							return;
						}
						taskData.ProcessStatus = TaskData.TaskProcessStatus.Success;
						break;

					case StorageManager.FileExistsOption.AddDateProcessed:
						// Both date and time options call the same helper and pass ExistsOption,
						// which decides whether only the date or also the time is added.
						taskData.FullPath = StorageManager.GetFilenameWithDateProcessed(taskData.FullPath, storageManager.ExistsOption);
						if (!SaveFile(processedItem, taskData)) {
							return;
						}
						taskData.ProcessStatus = TaskData.TaskProcessStatus.Success;
						break;

					case StorageManager.FileExistsOption.AddTimeProcessed:
						taskData.FullPath = StorageManager.GetFilenameWithDateProcessed(taskData.FullPath, storageManager.ExistsOption);
						if (!SaveFile(processedItem, taskData)) {
							return;
						}
						taskData.ProcessStatus = TaskData.TaskProcessStatus.Success;
						break;

					case StorageManager.FileExistsOption.Cancel:
						// The existing file is kept and nothing is written. Save therefore returns
						// false for this item.
						taskData.ProcessStatus = TaskData.TaskProcessStatus.NotOverwritten;
						break;

					default:
						break;
					}
				} else {
					if (SaveFile(processedItem, taskData)) {
						taskData.ProcessStatus = TaskData.TaskProcessStatus.Success;
					}
				}
			} catch (Exception ex) {
				ErrorLog.Instance.Add(new ErrorLogItem(ex));
			}
		}

		private static bool SaveFile(ProcessedItem processedItem, IGetTaskDataFullname taskData) {
			bool fileExists = false;
			// This default text names an attachment. For mail-content tasks it is replaced inside
			// the loop, and each failed attempt appends its exception message.
			string errorMessage = string.Format(SharedGlobalStrings.FehlerBeimSpeichernDesAnhangs + ": \"{0}\" - ", taskData.FullPath);
			string fullPathOrg;

			try {
				// Creates any missing folders of the target path. If that fails, the save is
				// abandoned before any attempt.
				Directory.CreateDirectory(Path.GetDirectoryName(taskData.FullPath));
			} catch (Exception ex) {
				ErrorLog.Instance.Add(new ErrorLogItem(ex));
				return false;
			}

			fullPathOrg = taskData.FullPath;
			// Every attempt resets FullPath first, because the PDF path in SaveEmail may rewrite
			// it, even to an empty string when embedding fails.
			for (int iteration = 1; iteration <= 20; iteration++) {
				taskData.FullPath = fullPathOrg;
				try {
					// SaveEmail catches its own exceptions, so mail-content failures usually show
					// up only as a missing file. The loop then tries again without the pause
					// below.
					if (processedItem.Profile.TaskType == Task.Types.SaveEmailContent) {
						errorMessage = SharedGlobalStrings.FehlerBeimSpeichernDerEmail + ": \"" + taskData.FullPath + "\"";
						SaveEmail(processedItem, taskData);
					} else if (processedItem.Profile.TaskType == Task.Types.SaveAttachments) {
						// The attachment is first written to a temp file and then copied to the
						// target with FileMode.Create. An existing target is therefore truncated,
						// not appended to.
						string tempFile = Path.GetTempFileName();
						try {
							if (processedItem.EMailRDO != null) {
								processedItem.AttachmentRDO.SaveAsFile(tempFile);
							} else {
								processedItem.Attachment.SaveAsFile(tempFile);
							}
							byte[] data = File.ReadAllBytes(tempFile);
							using (var stream = new FileStream(taskData.FullPath, FileMode.Create)) {
								stream.Write(data, 0, data.Length);
								// Flush(true) forces the data to disk before File.Exists and the
								// optional program run look at the file.
								stream.Flush(true);
							}
						} finally {
							try { File.Delete(tempFile); } catch {/**/}
						}
					}

					// Success is judged only by the file existing on the restored path, not by the
					// status the save routines set.
					fileExists = File.Exists(taskData.FullPath);
					if (fileExists) {
						ExecutionManager executionManager;
						if (processedItem.Profile.TaskType == Task.Types.SaveAttachments) {
							executionManager = processedItem.Profile.TaskSaveAttachments.ExecutionManager;
						} else {
							executionManager = processedItem.Profile.TaskSaveEmails.ExecutionManager;
						}

						// Run Program
						if (executionManager.RunProgram) {
							// Runs only after a successful write, on the final path, and the break
							// below ends the retry loop.
							taskData.ExecutionStatus = executionManager.ExecuteRunProgram(taskData.FullPath);
						}

						break;
					}
				} catch (System.Runtime.InteropServices.COMException ex) {
					ErrorLog.Instance.Add(new ErrorLogItem(ex));
					errorMessage += ex.Message;
					// COM errors get a two-second pause before the next attempt; other exceptions
					// are retried at once.
					System.Threading.Thread.Sleep(2000);
				} catch (Exception ex) {
					ErrorLog.Instance.Add(new ErrorLogItem(ex));
					errorMessage += ex.Message;
				}
			}

			// The message appears only once, after all 20 attempts have failed, and holds every
			// exception message collected.
			if (!fileExists && Options.Instance.Processing.ShowMessages) {
				MessageBox.Show(errorMessage);
			}

			return fileExists;
		}

		/// <summary>
		/// Holds per-call counts of names already used for files embedded in one PDF.
		/// </summary>
		private struct ContextBag {
			public Dictionary<string, List<int>> names;
		}

		internal static string GetTempDirectory() {
			// Fixed subfolder under the user's temp path, used for files that are embedded into a
			// PDF. It is created before embedding starts.
			return Path.Combine(Path.GetTempPath(), @"-AEP-");
		}

		/// <summary>
		/// Counts how often a name has been seen in this context and returns the name unchanged the
		/// first time. Later uses get a number before the extension. The key is upper-cased, so for
		/// example "a.pdf" then "A.PDF" yields "a.pdf" then "A (1).PDF".
		/// </summary>
		private static string GetUniqueName(string fileName, ref ContextBag context) {
			// Make the file name uppercase for the key
			string name = fileName.ToUpper();

			// Handle that multiple attachments can have the same name
			foreach (char invalidChar in Path.GetInvalidFileNameChars()) {
				name = name.Replace(invalidChar, '-');
			}
			if (!context.names.ContainsKey(name)) {
				context.names.Add(name, new List<int>());
			}
			// Only the list length matters. Each call adds one entry, so Count is the number of
			// times this key has been seen.
			context.names[name].Add(1);
			string uniqueName = context.names[name].Count == 1 ? fileName : string.Format("{0} ({1}){2}", Path.GetFileNameWithoutExtension(fileName), context.names[name].Count - 1, Path.GetExtension(fileName));
			// Cleans the returned name as well, because the key above was cleaned separately and
			// the original fileName may still hold invalid characters.
			foreach (char invalidChar in Path.GetInvalidFileNameChars()) {
				uniqueName = uniqueName.Replace(invalidChar, '-');
			}

			return uniqueName;
		}

		/// <summary>
		/// Turns a subject into a .msg file name. Example: "Report: Q1?" becomes "Report- Q1-", the
		/// trailing "-" is stripped, and the result is "Report- Q1.msg". An empty subject yields
		/// ".msg". A null subject throws at Trim.
		/// </summary>
		internal static string GetEmailFileName(string subject) {
			string extension = "";

			// Remove leading and trailing white space
			subject = subject.Trim();

			// Shorten to ensure we don't reach the 260 character limit on file names
			if (subject.Length > 121 + "... ".Length) {
				subject = subject.Substring(0, 121);
				extension = char.IsWhiteSpace(subject.Last<char>()) ? " ... " : "... ";
				subject = subject.Trim();
			}

			foreach (char invalidChar in Path.GetInvalidFileNameChars()) {
				subject = subject.Replace(invalidChar, '-');
			}

			// Trim trailing characters that are not letters or digits
			while (subject.Length > 0 && !char.IsLetterOrDigit(subject.Last<char>())) {
				subject = subject.Substring(0, subject.Length - 1);
			}

			return subject + extension + ".msg";
		}

		private static void SaveEmail(ProcessedItem processedItem, IGetTaskDataFullname taskData) {
			try {
				OlBodyFormat emailBodyFormat = OlBodyFormat.olFormatUnspecified;
				var fileType = processedItem.Profile.TaskSaveEmails.FileType;

				if (processedItem.EMailRDO != null) {
					emailBodyFormat = (OlBodyFormat)processedItem.EMailRDO.BodyFormat;
				} else {
					emailBodyFormat = processedItem.EMail.BodyFormat;
				}

				// olOriginal is saved in the mail's own body format, using the same mapping as
				// GetFinalFileName, so no conversion is needed.
				if (fileType == FileTypes.olOriginal) {
					switch (emailBodyFormat) {
					case OlBodyFormat.olFormatPlain: fileType = FileTypes.olTXT; break;
					case OlBodyFormat.olFormatRichText: fileType = FileTypes.olRTF; break;
					case OlBodyFormat.olFormatHTML: fileType = FileTypes.olHTML; break;
					case OlBodyFormat.olFormatUnspecified: fileType = FileTypes.olTXT; break;
					}
					SaveEmailAsFileType(processedItem, taskData, fileType);
				} else if (new List<FileTypes>() { FileTypes.olMSG, FileTypes.olMSGEncryptionRetained, FileTypes.olMSGUnicode, FileTypes.olMSGUnicodeEncryptionRetained, FileTypes.olTemplate }.Contains(fileType)) {
					SaveEmailAsFileType(processedItem, taskData, fileType);
				} else if (new List<FileTypes>() { FileTypes.olTXT }.Contains(fileType)) {
					// Text, RTF/DOC and HTML/MHTML targets are saved directly only when the body
					// already has the matching format. Otherwise a copy with the body switched to
					// that format is saved.
					if (emailBodyFormat != OlBodyFormat.olFormatPlain) {
						ConvertAndSaveEmail(processedItem, taskData, OlBodyFormat.olFormatPlain);
					} else {
						SaveEmailAsFileType(processedItem, taskData, fileType);
					}
				} else if (new List<FileTypes>() { FileTypes.olRTF, FileTypes.olDoc }.Contains(fileType)) {
					if (emailBodyFormat != OlBodyFormat.olFormatRichText) {
						ConvertAndSaveEmail(processedItem, taskData, OlBodyFormat.olFormatRichText);
					} else {
						SaveEmailAsFileType(processedItem, taskData, fileType);
					}
				} else if (new List<FileTypes>() { FileTypes.olHTML, FileTypes.olMHTML }.Contains(fileType)) {
					if (emailBodyFormat != OlBodyFormat.olFormatHTML) {
						ConvertAndSaveEmail(processedItem, taskData, OlBodyFormat.olFormatHTML);
					} else {
						SaveEmailAsFileType(processedItem, taskData, fileType);
					}
				} else if (fileType == FileTypes.olPdf) {
					string origFileName = taskData.FullPath;
					try {
						// The HTML rendering goes to a temp file whose name includes a timestamp.
						// origFileName keeps the real target, which will receive the PDF.
						taskData.FullPath = Path.Combine(Path.GetTempPath(), @"AEPFileWriter_" + Stopwatch.GetTimestamp() + "_Temp.htm");
						if (emailBodyFormat != OlBodyFormat.olFormatHTML) {
							ConvertAndSaveEmail(processedItem, taskData, OlBodyFormat.olFormatHTML);
						} else {
							SaveEmailAsFileType(processedItem, taskData, FileTypes.olHTML);
						}
						// Clears any Success set by the HTML save. The PDF is judged later by
						// SaveFile through File.Exists on the restored path.
						taskData.ProcessStatus = TaskData.TaskProcessStatus.Error;
						if (File.Exists(taskData.FullPath)) {
							try {
								var wordApplication = processedItem.WordApplication;
								// convert
								System.Threading.Thread.Sleep(AppData.GetWordPause());
								var document = wordApplication.Documents.Open(taskData.FullPath, Visible: false);
								try {
									// Any value other than 40 is applied as the Word paper size;
									// with 40 the page size of the opened document stays as it is.
									if (processedItem.Profile.TaskSaveEmails.PDFOptions.PaperSize != 40) {
										document.PageSetup.PaperSize = (WdPaperSize)processedItem.Profile.TaskSaveEmails.PDFOptions.PaperSize;
									}
									document.PageSetup.Orientation = (WdOrientation)processedItem.Profile.TaskSaveEmails.PDFOptions.Orientation;
									System.Threading.Thread.Sleep(AppData.GetWordPause());

									// Exports the whole document straight to the PDF target. The
									// Close in finally discards changes, so the temp HTML is never
									// modified.
									document.ExportAsFixedFormat(origFileName, WdExportFormat.wdExportFormatPDF, false, WdExportOptimizeFor.wdExportOptimizeForPrint, WdExportRange.wdExportAllDocument, 1, 1, WdExportItem.wdExportDocumentContent, false, true, WdExportCreateBookmarks.wdExportCreateNoBookmarks, true, true, false, Type.Missing);
									System.Threading.Thread.Sleep(AppData.GetWordPause());
								} finally {
									document.Close(WdSaveOptions.wdDoNotSaveChanges, Type.Missing, Type.Missing);
								}

								var pdfOptions = processedItem.Profile.TaskSaveEmails.PDFOptions;
								// Embedding reopens the exported PDF and writes it back under the
								// same name after each embedded file.
								if (pdfOptions.EmbedEmail || pdfOptions.EmbedEmbeddedEmails || pdfOptions.EmbedAttachments) {
									bool embedError = false;
									try {
										DebenuPDFLibraryDLL1212.PDFLibrary pdfLib = null;
										if (Environment.Is64BitProcess) {
											pdfLib = new DebenuPDFLibraryDLL1212.PDFLibrary(@"DebenuPDFLibrary64DLL1212.dll");
										} else {
											pdfLib = new DebenuPDFLibraryDLL1212.PDFLibrary(@"DebenuPDFLibraryDLL1212.dll");
										}
										// The library only loads and embeds if UnlockKey returns
										// 1. Otherwise a message is shown and the item counts as
										// an embedding error.
										if (pdfLib.UnlockKey(Decryption.Cryptography.DecryptFromByteArray(
											Decryption.Cryptography.GetBytesFromHexString("ENCRYPTED_LICENSE_KEY_HEX"), "DebenuPDFLibraryDLL1212.dll")) == 1) {
											Directory.CreateDirectory(GetTempDirectory());
											pdfLib.LoadFromFile(origFileName, "");

											var context = new ContextBag {names = new Dictionary<string, List<int>>()};
											try {
												if (processedItem.EMailRDO != null) {
													if (pdfOptions.EmbedEmail) {
														string fileName = GetUniqueName(GetEmailFileName(processedItem.EMailRDO.Subject), ref context);
														string fullPath = Path.Combine(GetTempDirectory(), fileName);
														// An encrypted original is embedded as it is only
														// when the options ask for encryption. Otherwise it
														// is saved, reopened through the session, decrypted,
														// and the decrypted copy is embedded.
														if (!(processedItem.OriginalEMailRDO is RDOEncryptedMessage) || pdfOptions.EmailEncryption == PDFOptions.Encryptions.WithEncryption) {
															processedItem.OriginalEMailRDO.SaveAs(fullPath);
														} else {
															processedItem.OriginalEMailRDO.SaveAs(fullPath, rdoSaveAsType.olMSGUnicode);
															var encryptedMessage = processedItem.Session.GetMessageFromMsgFile(fullPath) as RDOEncryptedMessage;
															var message = encryptedMessage.GetDecryptedMessage();
															// The reopened encrypted copy and its temp file are
															// discarded before the decrypted message takes the
															// same path.
															encryptedMessage.Delete(Type.Missing);
															try {
																File.Delete(fullPath);
															} catch {/**/}
															message.SaveAs(fullPath, rdoSaveAsType.olMSGUnicode);
															message.Delete();
														}

														pdfLib.EmbedFile(fileName, fullPath, MimeMapping.GetMimeMapping("x.msg"));
														// Saved after each embed, so files embedded before a
														// later failure are still in the PDF until the error
														// handling below deletes it.
														pdfLib.SaveToFile(origFileName);

														// delete temporary files
														try {
															if (File.Exists(fullPath)) {
																File.Delete(fullPath);
															}
														} catch {/**/}
													}

													if (pdfOptions.EmbedEmbeddedEmails || pdfOptions.EmbedAttachments) {
														RDOAttachments attachments = processedItem.EMailRDO.Attachments;
														if (processedItem.OriginalEMailRDO is RDOEncryptedMessage) {
															// For encrypted mail the attachments are taken from
															// the decrypted message. If decryption gives null,
															// the null-conditional comparison in the loop is
															// false and nothing is embedded.
															attachments = (processedItem.OriginalEMailRDO as RDOEncryptedMessage)?.GetDecryptedMessage()?.Attachments;
														}
														// COM attachment collections are 1-based, hence the
														// loop from 1 up to and including Count.
														for (int i = 1; i <= attachments?.Count; i++) {
															var attachment = attachments[i];
															if (attachment != null) {
																if (pdfOptions.EmbedEmbeddedEmails && attachment.Type == Redemption.rdoAttachmentType.olEmbeddedItem) {
																	var embeddedEmail = attachment.EmbeddedMsg;
																	if (embeddedEmail is RDOEncryptedMessage && pdfOptions.EmbeddedEmailEncryption == PDFOptions.Encryptions.WithoutEncryption) {
																		embeddedEmail = (embeddedEmail as RDOEncryptedMessage).GetDecryptedMessage();
																		// A failed decryption marks the whole PDF as failed,
																		// although the loop goes on with the remaining
																		// attachments.
																		embedError |= embeddedEmail == null;
																	}
																	if (embeddedEmail != null) {
																		string fileName = GetUniqueName(attachment.FileName, ref context);
																		string fullPath = Path.Combine(GetTempDirectory(), fileName);
																		embeddedEmail.SaveAs(fullPath);

																		pdfLib.EmbedFile(fileName, fullPath, MimeMapping.GetMimeMapping("x.msg"));
																		pdfLib.SaveToFile(origFileName);

																		// delete temporary files
																		try {
																			if (File.Exists(fullPath)) {
																				File.Delete(fullPath);
																			}
																		} catch {/**/}
																	}
																} else if (pdfOptions.EmbedAttachments && !attachment.Hidden) {
																	string fileName = GetUniqueName(attachment.FileName, ref context);
																	string fullPath = Path.Combine(GetTempDirectory(), fileName);
																	attachment.SaveAsFile(fullPath);

																	pdfLib.EmbedFile(fileName, fullPath, MimeMapping.GetMimeMapping(fileName));
																	pdfLib.SaveToFile(origFileName);

																	// delete temporary files
																	try {
																		if (File.Exists(fullPath)) {
																			File.Delete(fullPath);
																		}
																	} catch {/**/}
																}
															}
														}
													}
												} else if (processedItem.EMail != null) {
													if (pdfOptions.EmbedEmail) {
														string fileName = GetUniqueName(GetEmailFileName(processedItem.EMail.Subject), ref context);
														string fullPath = Path.Combine(GetTempDirectory(), fileName);
														processedItem.EMail.SaveAs(fullPath);

														pdfLib.EmbedFile(fileName, fullPath, MimeMapping.GetMimeMapping("x.msg"));
														pdfLib.SaveToFile(origFileName);

														// delete temporary files
														try {
															if (File.Exists(fullPath)) {
																File.Delete(fullPath);
															}
														} catch {/**/}
													}

													if (pdfOptions.EmbedEmbeddedEmails || pdfOptions.EmbedAttachments) {
														var mailItemAttachments = processedItem.EMail.Attachments;
														if (mailItemAttachments != null) {
															for (int i = 1; i <= mailItemAttachments.Count; i++) {
																var attachment = mailItemAttachments[i];
																if (attachment != null) {
																	if (pdfOptions.EmbedEmbeddedEmails && attachment.Type == OlAttachmentType.olEmbeddeditem) {
																		// Each embedded item is saved to the same fixed temp
																		// name and reopened as a template to get a MailItem
																		// that can be saved as .msg.
																		string tempPath = Path.Combine(GetTempDirectory(), "AEPProcessor_Temp.msg");
																		attachment.SaveAsFile(tempPath);
																		if ((processedItem.OutlookApplication.CreateItemFromTemplate(tempPath) is MailItem mailItem)) {
																			string fileName = GetUniqueName(attachment.FileName, ref context);
																			string fullPath = Path.Combine(GetTempDirectory(), fileName);
																			mailItem.SaveAs(fullPath);

																			pdfLib.EmbedFile(fileName, fullPath, MimeMapping.GetMimeMapping("x.msg"));
																			pdfLib.SaveToFile(origFileName);

																			// delete temporary files
																			try {
																				if (File.Exists(fullPath)) {
																					File.Delete(fullPath);
																				}
																			} catch {/**/}
																		} else {
																			// An embedded item that does not reopen as a
																			// MailItem fails the whole PDF.
																			embedError = true;
																		}
																	} else if (pdfOptions.EmbedAttachments && attachment.Size > 0 && attachment.Type == OlAttachmentType.olByValue) {
																		if (Filter.IsVisibleAttachment(processedItem.EMail, attachment)) {
																			string fileName = GetUniqueName(attachment.FileName, ref context);
																			string fullPath = Path.Combine(Path.GetTempPath(), fileName);
																			attachment.SaveAsFile(fullPath);

																			pdfLib.EmbedFile(fileName, fullPath, MimeMapping.GetMimeMapping(fileName));
																			pdfLib.SaveToFile(origFileName);

																			// delete temporary files
																			try {
																				if (File.Exists(fullPath)) {
																					File.Delete(fullPath);
																				}
																			} catch {/**/}
																		}
																	}
																}
															}
														}
													}
												}
											} catch (Exception ex) {
												ErrorLog.Instance.Add(new ErrorLogItem(ex));
												embedError = true;
											}
										} else {
											MessageBox.Show(SharedGlobalStrings.ProblemBeimInitialisierenenDerPpfDLL);
											embedError = true;
										}
									} catch (Exception ex) {
										ErrorLog.Instance.Add(new ErrorLogItem(ex));
										MessageBox.Show(SharedGlobalStrings.FehlerBeimLadenDerPpfDLL);
										embedError = true;
									}
									// Any embedding problem deletes the PDF and empties
									// origFileName. The finally block then sets FullPath to "",
									// File.Exists fails in SaveFile, and SaveFile tries again.
									if (embedError) {
										try {
											if (File.Exists(origFileName)) {
												File.Delete(origFileName);
											}
										} catch {/**/ }
										origFileName = "";
									}
								}
							} catch (Exception ex) {
								ErrorLog.Instance.Add(new ErrorLogItem(ex));
							}
						}
					} catch (Exception ex) {
						ErrorLog.Instance.Add(new ErrorLogItem(ex));
					} finally {
						// The temporary HTML file goes; the PDF stays.
						try {
							// Deletes the temp HTML but never the PDF target. With an empty
							// origFileName the HTML is still removed.
							if (taskData.FullPath != origFileName) {
								File.Delete(taskData.FullPath);
							}
						} catch {/**/}
						// needed to determine if save was successful
						// and for what to do with it
						taskData.FullPath = origFileName;
					}
				}
			} catch (Exception ex) {
				ErrorLog.Instance.Add(new ErrorLogItem(ex));
			}
		}

		private static void SaveEmailAsFileType(ProcessedItem processedItem, IGetTaskDataFullname taskData, FileTypes fileType) {
			try {
				// Every branch writes to a temp path first. Only at the end is the result moved to
				// the real target, so a failed save leaves the target untouched.
				string tempPath = Path.GetTempFileName() + ".msg";

				// For an encrypted original, the "EncryptionRetained" MSG types keep the encrypted
				// form. Plain MSG types decrypt it by saving, reopening through the session and
				// saving the decrypted message.
				if (processedItem.OriginalEMailRDO is RDOEncryptedMessage && (fileType == FileTypes.olMSG || fileType == FileTypes.olMSGEncryptionRetained || fileType == FileTypes.olMSGUnicode || fileType == FileTypes.olMSGUnicodeEncryptionRetained)) {
					// User wants to save mail as MSG
					if (fileType == FileTypes.olMSGEncryptionRetained) {
						processedItem.OriginalEMailRDO.SaveAs(tempPath, rdoSaveAsType.olMSG);
					} else if (fileType == FileTypes.olMSGUnicodeEncryptionRetained) {
						processedItem.OriginalEMailRDO.SaveAs(tempPath, rdoSaveAsType.olMSGUnicode);
					} else {
						processedItem.OriginalEMailRDO.SaveAs(tempPath, rdoSaveAsType.olMSGUnicode);
						var encryptedMessage = processedItem.Session.GetMessageFromMsgFile(tempPath) as RDOEncryptedMessage;
						var message = encryptedMessage.GetDecryptedMessage();
						encryptedMessage.Delete(Type.Missing);
						try {
							File.Delete(tempPath);
						} catch {/**/}
						tempPath = Path.GetTempFileName() + ".msg";
						// The cast reinterprets the FileTypes number as a Redemption save type, so
						// the two enums' values must line up for this to pick the intended format.
						message.SaveAs(tempPath, (rdoSaveAsType)fileType);
						message.Delete(Type.Missing);
					}
				} else if (processedItem.OriginalEMailRDO != null) {
					if (fileType == FileTypes.olHTML || fileType == FileTypes.olMHTML) {
						// HTML and MHTML are written to a .tmp file next to the target instead of
						// the system temp folder. The message is first saved as Unicode MSG there
						// and reopened in Outlook.
						tempPath = Path.Combine(Path.GetDirectoryName(taskData.FullPath), Path.GetFileNameWithoutExtension(taskData.FullPath) + ".tmp");
						processedItem.OriginalEMailRDO.SaveAs(tempPath, rdoSaveAsType.olMSGUnicode);
						var item = (MailItem)processedItem.OutlookApplication.CreateItemFromTemplate(tempPath);
						try {
							// Sets this MAPI property to 0 before saving. Any failure is ignored,
							// so the save still goes ahead.
							item.PropertyAccessor.SetProperty("http://schemas.microsoft.com/mapi/proptag/0x6E010003", 0);
						} catch {/**/}
						// The same path is reused: the HTML or MHTML output overwrites the
						// intermediate MSG before the move below.
						item.SaveAs(tempPath, (OlSaveAsType)fileType);
						item.Delete();
					} else if (fileType == FileTypes.olMSGEncryptionRetained) {
						processedItem.OriginalEMailRDO.SaveAs(tempPath, rdoSaveAsType.olMSG);
					} else if (fileType == FileTypes.olMSGUnicodeEncryptionRetained) {
						processedItem.OriginalEMailRDO.SaveAs(tempPath, rdoSaveAsType.olMSGUnicode);
					} else {
						processedItem.OriginalEMailRDO.SaveAs(tempPath, (rdoSaveAsType)fileType);
					}
				} else if (fileType == FileTypes.olMSG) {
					processedItem.EMail.SaveAs(tempPath, OlSaveAsType.olMSG);
				} else if (fileType == FileTypes.olMSGUnicode) {
					processedItem.EMail.SaveAs(tempPath, OlSaveAsType.olMSGUnicode);
				} else if (fileType == FileTypes.olMSGEncryptionRetained) {
					processedItem.EMail.SaveAs(tempPath, OlSaveAsType.olMSG);
				} else if (fileType == FileTypes.olMSGUnicodeEncryptionRetained) {
					processedItem.EMail.SaveAs(tempPath, OlSaveAsType.olMSGUnicode);
				} else {
					// Other formats are rendered from a reopened Unicode MSG copy of the mail, and
					// the intermediate MSG is deleted before the final format is written.
					processedItem.EMail.SaveAs(tempPath, OlSaveAsType.olMSGUnicode);
					var item = (MailItem)processedItem.OutlookApplication.CreateItemFromTemplate(tempPath);
					try { File.Delete(tempPath); } catch {/**/}
					if (fileType == FileTypes.olHTML || fileType == FileTypes.olMHTML) {
						tempPath = Path.Combine(Path.GetDirectoryName(taskData.FullPath), Path.GetFileNameWithoutExtension(taskData.FullPath) + ".tmp");
					} else {
						tempPath = Path.GetTempFileName();
					}
					try {
						item.PropertyAccessor.SetProperty("http://schemas.microsoft.com/mapi/proptag/0x6E010003", 0);
					} catch {/**/}
					item.SaveAs(tempPath, (OlSaveAsType)fileType);
					item.Delete();
				}

				Classes.FileHelper.MoveTempFile(tempPath, taskData.FullPath);
				// Success is set only if the move does not throw. Any failure is logged and leaves
				// the status unchanged.
				taskData.ProcessStatus = TaskData.TaskProcessStatus.Success;
			} catch (Exception ex) {
				ErrorLog.Instance.Add(new ErrorLogItem(ex));
			}
		}

		/// <summary>
		/// Saves a copy of the mail with its body switched to bodyFormat and writes it in the
		/// profile's file type, HTML when the target is PDF. It does not set a status; SaveFile
		/// judges success by the file existing.
		/// </summary>
		private static void ConvertAndSaveEmail(ProcessedItem processedItem, IGetTaskDataFullname taskData, OlBodyFormat bodyFormat) {
			// The intermediate copy lives next to the target, named after it with a .tmp
			// extension.
			string tempPath = Path.Combine(Path.GetDirectoryName(taskData.FullPath), Path.GetFileNameWithoutExtension(taskData.FullPath) + ".tmp");
			try {
				var fileType = processedItem.Profile.TaskSaveEmails.FileType;
				if (fileType == FileTypes.olPdf) {
					fileType = FileTypes.olHTML;
				}
				if (processedItem.OriginalEMailRDO != null) {
					// Type.Missing leaves the save format to the default of the Redemption or
					// Outlook SaveAs method.
					processedItem.OriginalEMailRDO.SaveAs(tempPath, System.Type.Missing);
				} else {
					processedItem.EMail.SaveAs(tempPath, System.Type.Missing);
				}
				var item = (MailItem)processedItem.OutlookApplication.CreateItemFromTemplate(tempPath);
				// The body format is changed only on the reopened copy, never on the mail in the
				// store.
				item.BodyFormat = bodyFormat;

				try { File.Delete(tempPath); } catch {/**/}
				tempPath = Path.GetTempFileName();
				try {
					item.PropertyAccessor.SetProperty("http://schemas.microsoft.com/mapi/proptag/0x6E010003", 0);
				} catch {/**/}
				// Deleting the reopened copy after the save removes the temporary Outlook item.
				// Only the file moved below remains.
				item.SaveAs(tempPath, (OlSaveAsType)fileType);
				item.Delete();

				Classes.FileHelper.MoveTempFile(tempPath, taskData.FullPath);
			} catch (Exception ex) {
				ErrorLog.Instance.Add(new ErrorLogItem(ex));
			}
		}
	}
}
