/*
 * Prints an Outlook mail item or one of its attachments to the printer and settings held in a
 * TaskDataPrint, after checking the item against the profile's filters. A message is saved as
 * HTML, reformatted by Word to A4 and exported to PDF. An attachment is saved into the temp folder
 * and routed by file extension to a PDF export in Word, PowerPoint or Excel, to a direct image
 * print, or to Word's plain-text handling. PDFs from every route except images go to PrintPdfFile.
 * Results are reported through taskData.ProcessStatus, not through thrown exceptions, and Office
 * calls are spaced by Thread.Sleep pauses taken from AppData.GetWordPause.
 */
using DebenuPDFLibraryDLL1212;
using Decryption;
using Microsoft.Office.Interop.Excel;
using Microsoft.Office.Interop.PowerPoint;
using Microsoft.Office.Interop.Word;
using Patagames.Pdf.Net;
using Patagames.Pdf.Net.Controls.WinForms;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Excel = Microsoft.Office.Interop.Excel;
using Outlook = Microsoft.Office.Interop.Outlook;
using PowerPoint = Microsoft.Office.Interop.PowerPoint;
using Word = Microsoft.Office.Interop.Word;

namespace AEPShared
{
    /// <summary>
    /// Static helpers with no fields of their own; Word and Outlook instances come from the
    /// ProcessedItem, while PowerPoint and Excel are started and quit per attachment.
    /// </summary>
    public class Printer
    {
        /// <summary>
        /// Returns true only when every filter check passes and the chosen print path ends in
        /// Success. allowNullAttachment is passed to the attachment filter, so a message-only item
        /// can still pass it when the caller allows that.
        /// </summary>
        public static bool Print(ProcessedItem processedItem, TaskDataPrint taskData, Boolean allowNullAttachment)
        {
            //set default values
            Boolean DoFilteredDataProcessing = false;

            //Check filter values
            if (processedItem.EMailRDO != null)
            {
                // When EMailRDO is set, both the mail and the attachment checks use the RDO
                // objects; otherwise the plain EMail/Attachment overloads are used. Because of &=,
                // a single failing check leaves the result false.
                DoFilteredDataProcessing = processedItem.Profile.Filter.IsValidMail(processedItem.EMailRDO);
                DoFilteredDataProcessing &= processedItem.Profile.Filter.IsValidAttachment(processedItem.AttachmentRDO, allowNullAttachment);
            }
            else
            {
                DoFilteredDataProcessing = processedItem.Profile.Filter.IsValidMail(processedItem.EMail);
                DoFilteredDataProcessing &= processedItem.Profile.Filter.IsValidAttachment(processedItem.EMail, processedItem.Attachment, allowNullAttachment);
            }

            // The received-date check only applies while post-processing is active, and it reads
            // ReceivedTime from the same object the filters above used.
            if (processedItem.Profile.PostProcessing.Active == true)
            {
                if (processedItem.EMailRDO != null)
                {
                    DoFilteredDataProcessing &= processedItem.Profile.PostProcessing.IsValidDate(processedItem.EMailRDO.ReceivedTime);
                }
                else
                {
                    DoFilteredDataProcessing &= processedItem.Profile.PostProcessing.IsValidDate(processedItem.EMail.ReceivedTime);
                }
            }

            //print
            if (DoFilteredDataProcessing)
            {
                // A Type other than Message or Attachment prints nothing and leaves ProcessStatus
                // as it was, so the return value then depends on the status it already held.
                if (taskData.Type == TaskDataPrint.Types.Message)
                {
                    PrintMessage(processedItem, taskData);
                }
                else if (taskData.Type == TaskDataPrint.Types.Attachment)
                {
                    PrintAttachment(processedItem, taskData);
                }
            }
            else
            {
                // NoMatch makes Print return false without being logged as an error.
                taskData.ProcessStatus = TaskData.TaskProcessStatus.NoMatch;
            }

            // Runs on every path, whether or not anything was printed.
            OutlookHelper.Collect();
            // True only if the chosen print path set Success; an exception caught inside
            // PrintMessage or PrintAttachment sets Error.
            return taskData.ProcessStatus == TaskData.TaskProcessStatus.Success;
        }

        /// <summary>
        /// Flow: save the mail as an HTML temp file, check the target printer, let Word set up the
        /// page and export a PDF, print that PDF, then delete the HTML file. All failures end in
        /// Error and are logged; none are rethrown.
        /// </summary>
        public static void PrintMessage(ProcessedItem processedItem, TaskDataPrint taskData)
        {
            // Placeholder {1} is the Stopwatch timestamp and {0} is the process type, so a
            // timestamp of 123456 and a type X give "AEPFilePrinter_123456_Temp_X.htm" in the temp
            // folder.
            string htmFileName = Path.Combine(Path.GetTempPath(), string.Format("AEPFilePrinter_{1}_Temp_{0}.htm", processedItem.ProcessType.ToString(), Stopwatch.GetTimestamp()));

            try
            {
                SaveAsHtmlFile(processedItem, htmFileName, taskData);

                //1. setze die presets als übers taskData
                //2. alte werte in alten PageSettings sichern
                PagePrintSettings oldprintSettings = new PagePrintSettings();
                // A new PrinterSettings starts out on the system default printer. Its values are
                // copied into oldprintSettings before the task's settings overwrite them, so they
                // can be put back on both the failure and the success path.
                System.Drawing.Printing.PrinterSettings printerSettings = new System.Drawing.Printing.PrinterSettings();
                oldprintSettings.AssignFromPageSettings(printerSettings);
                //3. hole die printer settings
                //4. mappe die settings
                taskData.PrintSettings.AssignToPageSettings(printerSettings);
                //5. prüfen ob die PrintSettings gültig sind
                if (printerSettings.IsValid == false)
                {
                    // The name is read before the restore so the message names the requested
                    // printer, not the restored one.
                    string printerName = printerSettings.PrinterName;

                    //6. restore old settings
                    oldprintSettings.AssignToPageSettings(printerSettings);

                    // This return leaves the try block directly, so the HTML cleanup after the
                    // catch does not run on this path.
                    taskData.ProcessStatus = TaskData.TaskProcessStatus.Error;

                    if (Options.Instance.Processing.ShowMessages == true)
                    {
                        MessageBox.Show(string.Format(SharedGlobalStrings.XIstKeinGültigerDrucker, printerName));
                    }
                    return;
                }

                // The PDF name is the full HTML name with ".pdf" added, for example
                // "AEPFilePrinter_123456_Temp_X.htm.pdf".
                string PDFFile = htmFileName + ".pdf";

                Word.Document wordDoc = null;
                // The Word application belongs to the ProcessedItem and is only borrowed here;
                // only the document opened below is closed.
                Word.Application app = processedItem.WordApplication;
                try
                {
                    Thread.Sleep(AppData.GetWordPause());
                    wordDoc = app.Documents.Open(htmFileName, Visible: false);
                    Thread.Sleep(AppData.GetWordPause()); //Fix for weird behavious, see: https://stackoverflow.com/questions/31397694/word-interop-wait-until-the-document-is-fully-loaded
                    // Forces A4 paper and 0.4-inch margins, which InchesToPoints turns into 28.8
                    // points per side. Header and footer distances are set to zero.
                    wordDoc.PageSetup.PaperSize = WdPaperSize.wdPaperA4;
                    wordDoc.PageSetup.TopMargin = app.InchesToPoints(0.4f);
                    wordDoc.PageSetup.LeftMargin = app.InchesToPoints(0.4f);
                    wordDoc.PageSetup.BottomMargin = app.InchesToPoints(0.4f);
                    wordDoc.PageSetup.RightMargin = app.InchesToPoints(0.4f);
                    wordDoc.PageSetup.HeaderDistance = app.InchesToPoints(0.0f);
                    wordDoc.PageSetup.FooterDistance = app.InchesToPoints(0.0f);
                    Thread.Sleep(AppData.GetWordPause());
                    // Exports the whole document, optimised for print and without bookmarks. The
                    // From/To values of 1 only matter for a from-to range, which is not used here.
                    wordDoc.ExportAsFixedFormat(PDFFile, WdExportFormat.wdExportFormatPDF, false, WdExportOptimizeFor.wdExportOptimizeForPrint, WdExportRange.wdExportAllDocument, 1, 1, WdExportItem.wdExportDocumentContent, false, true, WdExportCreateBookmarks.wdExportCreateNoBookmarks, true, true, false);
                    Thread.Sleep(AppData.GetWordPause());
                }
                finally
                {
                    // The document is closed without saving, even when opening or exporting threw;
                    // that exception still reaches the outer catch and sets Error.
                    if (wordDoc != null)
                    {
                        wordDoc.Close(WdSaveOptions.wdDoNotSaveChanges);
                    }
                }

                PrintPdfFile(processedItem, PDFFile, taskData);

                //9. restore old settings
                oldprintSettings.AssignToPageSettings(printerSettings);

                // Success is only set after printing returned without throwing; an exception is
                // logged and ends in Error.
                taskData.ProcessStatus = TaskData.TaskProcessStatus.Success;
            }
            catch (Exception ex)
            {
                // Catches failures from the HTML save, from Word and from PDF printing alike; the
                // exception is logged but no message box is shown.
                taskData.ProcessStatus = TaskData.TaskProcessStatus.Error;
                ErrorLog.Instance.Add(new ErrorLogItem(ex));
            }

            //8. Aufräumen
            try
            {
                // Only the HTML file is removed here. A failed delete is logged and does not
                // change the status already set.
                File.Delete(htmFileName);
            }
            catch (Exception ex)
            {
                ErrorLog.Instance.Add(new ErrorLogItem(ex));
            }
        }

        /// <summary>
        /// Saves the attachment under its own name in the temp folder, checks the printer and sends
        /// the file to the handler for its extension. The early returns below leave ProcessStatus
        /// unchanged.
        /// </summary>
        public static void PrintAttachment(ProcessedItem processedItem, TaskDataPrint taskData)
        {
            string tempPath = Path.GetFullPath(Path.GetTempPath());
            // The trailing separator makes the prefix test below compare whole folder names, so a
            // sibling folder such as "Temp2" cannot match the "Temp" prefix.
            if (tempPath.EndsWith(Path.DirectorySeparatorChar.ToString()) == false) { tempPath += Path.DirectorySeparatorChar; }
            string attPath = Path.GetFullPath(Path.Combine(tempPath, taskData.AttachmentFileName));
            // GetFullPath resolves ".." parts before this check, so a name like "..\a.pdf" under
            // "C:\Temp\" becomes "C:\a.pdf" and is rejected.
            if (attPath.StartsWith(tempPath, StringComparison.OrdinalIgnoreCase) == false) { return; }
            // Without an extension the switch below has nothing to route on, so such attachments
            // are skipped.
            if (Path.HasExtension(attPath) == false) { return; }

            PagePrintSettings oldprintSettings = new PagePrintSettings();
            System.Drawing.Printing.PrinterSettings printerSettings = new System.Drawing.Printing.PrinterSettings();

            try
            {
                if (processedItem.AttachmentRDO != null)
                {
                    // The file is written before the printer is validated, so it already exists in
                    // the temp folder when the printer check fails.
                    processedItem.AttachmentRDO.SaveAsFile(attPath);
                }
                else
                {
                    processedItem.Attachment.SaveAsFile(attPath);
                }
                // The current values are captured here so the restore at the end of the method can
                // apply them again, whatever the outcome.
                oldprintSettings.AssignFromPageSettings(printerSettings);

                taskData.PrintSettings.AssignToPageSettings(printerSettings);
                if (printerSettings.IsValid == false)
                {
                    string printerName = printerSettings.PrinterName;

                    oldprintSettings.AssignToPageSettings(printerSettings);

                    taskData.ProcessStatus = TaskData.TaskProcessStatus.Error;

                    if (Options.Instance.Processing.ShowMessages == true)
                    {
                        MessageBox.Show(string.Format(SharedGlobalStrings.XIstKeinGültigerDrucker, printerName));
                    }

                    return;
                }

                // Routing ignores case, so ".PDF" and ".pdf" take the same branch.
                switch (Path.GetExtension(attPath).ToLower())
                {
                    case ".pdf":
                        {
                            PrintPdfFile(processedItem, attPath, taskData);
                            break;
                        }
                    case ".htm":
                    case ".html":
                    case ".doc":
                    case ".docx":
                    case ".odt":
                    case ".rtf":
                        {
                            PrintWithWord(processedItem, attPath, taskData);
                            break;
                        }
                    case ".odp":
                    case ".ppt":
                    case ".pptx":
                        {
                            PrintWithPowerPoint(processedItem, attPath, taskData);
                            break;
                        }
                    case ".ods":
                    case ".xls":
                    case ".xlsx":
                        {
                            PrintWithExcel(processedItem, attPath, taskData);
                            break;
                        }
                    case ".bmp":
                    case ".gif":
                    case ".jpg":
                    case ".jpeg":
                    case ".png":
                    case ".tif":
                    case ".tiff":
                        {
                            // The default printer is changed only when it differs from the target.
                            // changePrinter stays true only if SetDefaultPrinter found the named
                            // printer, so a restore happens only after an actual switch. If no
                            // default is found, oldPrinter is null and always differs.
                            string oldPrinter = GetDefaultPrinterName();
                            Boolean changePrinter = oldPrinter != taskData.PrinterName;
                            if (changePrinter)
                            {
                                changePrinter = SetDefaultPrinter(taskData.PrinterName);
                            }

                            try
                            {
                                PrintImageFile(processedItem, attPath, taskData);
                                // Waits three seconds after the print call while the target is
                                // still the default printer.
                                System.Threading.Thread.Sleep(3000);
                            }
                            catch (Exception)
                            {
                                // Puts the previous default back before rethrowing, so the outer
                                // catch records Error without leaving the default printer
                                // switched.
                                if (changePrinter)
                                {
                                    SetDefaultPrinter(oldPrinter);
                                }

                                throw;
                            }

                            if (changePrinter)
                            {
                                SetDefaultPrinter(oldPrinter);
                            }
                            break;
                        }
                    default:
                        {
                            // Any other extension, such as .txt, .csv or an unknown type, is
                            // opened by Word as text.
                            PrintTextFile(processedItem, attPath, taskData);
                            break;
                        }
                }

                // Success is only reached when the chosen handler returned without throwing.
                taskData.ProcessStatus = TaskData.TaskProcessStatus.Success;
            }
            catch (Exception ex)
            {
                // Unlike PrintMessage, a failure here also shows the exception text when messages
                // are enabled.
                ErrorLog.Instance.Add(new ErrorLogItem(ex));

                if (Options.Instance.Processing.ShowMessages == true)
                {
                    MessageBox.Show(ex.Message);
                }

                taskData.ProcessStatus = TaskData.TaskProcessStatus.Error;
            }

            // Runs after both success and failure, but not after the early returns above.
            oldprintSettings.AssignToPageSettings(printerSettings);
        }

        /// <summary>
        /// Writes the mail body to htmFileName as HTML. Mail that is not already HTML goes through
        /// a temp copy re-created from a template, while HTML mail is saved directly.
        /// </summary>
        private static void SaveAsHtmlFile(ProcessedItem processedItem, string htmFileName, TaskDataPrint taskData)
        {
            // The format is only read from EMailRDO. A plain EMail therefore stays Unspecified and
            // always takes the template route below.
            Outlook.OlBodyFormat bodyFormat = Outlook.OlBodyFormat.olFormatUnspecified;
            if (processedItem.EMailRDO != null)
            {
                bodyFormat = (Outlook.OlBodyFormat)processedItem.EMailRDO.BodyFormat;
            }
            if (bodyFormat != Outlook.OlBodyFormat.olFormatHTML)
            {
                //Writing HTML body properties is broken in Outlook 2016 (it seems)
                //http://www.slipstick.com/outlook/email/emails-sent-from-new-outlook-2016-wont-display-arial-font/
                //the hack is to create a new mail from a (html) template

                string tempMessagePath = Path.Combine(Path.GetTempPath(), string.Format("AEPFilePrinter_{1}_Temp_{0}.msg", processedItem.ProcessType.ToString(), Stopwatch.GetTimestamp()));

                // The mail is first saved to a temp file with a .msg name, and
                // CreateItemFromTemplate then builds a new item from it.
                if (processedItem.EMailRDO != null)
                {
                    processedItem.EMailRDO.SaveAs(tempMessagePath);
                }
                else
                {
                    processedItem.EMail.SaveAs(tempMessagePath);
                }

                Outlook.MailItem newMail = (Outlook.MailItem)processedItem.OutlookApplication.CreateItemFromTemplate(tempMessagePath);
                // A failure to set the property is ignored, so the conversion still goes on to the
                // HTML save.
                try
                {
                    newMail.PropertyAccessor.SetProperty(@"http://schemas.microsoft.com/mapi/proptag/0x6E010003", 0); //PR_NATIVE_BODY_INFO -> https://msdn.microsoft.com/EN-US/library/microsoft.exchange.webservices.data.propertydefinitionbase._fields.aspx -> Key is PR_NATIVE_BODY_INFO
                }
                catch { }
                // The new item is switched to HTML before it is saved as HTML to the requested
                // name; the temp message file is deleted afterwards.
                newMail.BodyFormat = Outlook.OlBodyFormat.olFormatHTML;
                newMail.SaveAs(htmFileName, Outlook.OlSaveAsType.olHTML);

                try
                {
                    File.Delete(tempMessagePath);
                }
                catch (Exception ex)
                {
                    ErrorLog.Instance.Add(new ErrorLogItem(ex));
                }
            }
            else
            {
                // HTML mail is saved directly from whichever mail object is present.
                if (processedItem.EMailRDO != null)
                {
                    processedItem.EMailRDO.SaveAs(htmFileName, Outlook.OlSaveAsType.olHTML);
                }
                else
                {
                    processedItem.EMail.SaveAs(htmFileName, Outlook.OlSaveAsType.olHTML);
                }
            }
        }

        /// <summary>
        /// Queries WMI's Win32_Printer class and calls SetDefaultPrinter on the first printer whose
        /// name matches, ignoring case. It returns true as soon as a match has been invoked,
        /// without checking the method's return value, and false when no printer matches.
        /// </summary>
        public static bool SetDefaultPrinter(string defaultPrinterName)
        {
            using (ManagementObjectSearcher objectSearcher = new ManagementObjectSearcher("SELECT * FROM Win32_Printer"))
            {
                using (ManagementObjectCollection moc = objectSearcher.Get())
                {
                    foreach (ManagementObject mo in moc)
                    {
                        if (string.Compare(mo["Name"].ToString(), defaultPrinterName, true) == 0)
                        {
                            mo.InvokeMethod("SetDefaultPrinter", null, null);
                            return true;
                        }
                    }
                }
            }


            return false;
        }
        /// <summary>
        /// Returns the Name of the first Win32_Printer whose Default property is true, or null when
        /// none is. The "as bool?" cast turns a missing or non-boolean value into null, and null
        /// never equals true.
        /// </summary>
        public static string GetDefaultPrinterName()
        {
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(new System.Management.ObjectQuery("SELECT * FROM Win32_Printer")))
            using (ManagementObjectCollection printers = searcher.Get())
            {
                foreach (System.Management.ManagementObject printer in printers)
                {
                    if (printer["Default"] as bool? == true)
                        return printer["Name"] as string;
                }
            }
            return null;
        }

        /// <summary>
        /// Opens the file hidden in the shared Word instance, exports it to the file path with
        /// ".pdf" added, closes it without saving and prints the PDF. Unlike message printing, no
        /// page setup is changed.
        /// </summary>
        private static void PrintWithWord(ProcessedItem processedItem, string path, TaskDataPrint taskData)
        {
            string PDFFile = path + ".pdf";

            Word.Application app = processedItem.WordApplication;
            Word.Document wordDoc = null;
            try
            {
                Thread.Sleep(AppData.GetWordPause());
                wordDoc = app.Documents.Open(path, Visible: false);
                Thread.Sleep(AppData.GetWordPause()); //Fix for weird behavious, see: https://stackoverflow.com/questions/31397694/word-interop-wait-until-the-document-is-fully-loaded
                wordDoc.ExportAsFixedFormat(PDFFile, WdExportFormat.wdExportFormatPDF, false, WdExportOptimizeFor.wdExportOptimizeForPrint, WdExportRange.wdExportAllDocument, 1, 1, WdExportItem.wdExportDocumentContent, false, true, WdExportCreateBookmarks.wdExportCreateNoBookmarks, true, true, false);
                Thread.Sleep(AppData.GetWordPause());
            }
            finally
            {
                if (wordDoc != null)
                {
                    wordDoc.Close(WdSaveOptions.wdDoNotSaveChanges);
                }
            }

            PrintPdfFile(processedItem, PDFFile, taskData);
        }
        /// <summary>
        /// Returns without printing when the PowerPoint.Application ProgID is not registered. If
        /// the lookup itself throws, the error is logged and the method still tries to start
        /// PowerPoint.
        /// </summary>
        private static void PrintWithPowerPoint(ProcessedItem processedItem, string path, TaskDataPrint taskData)
        {
            string PDFFile = path + ".pdf";

            try
            {
                if (Type.GetTypeFromProgID("PowerPoint.Application") == null)
                {
                    return;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.Instance.Add(new ErrorLogItem(ex));
            }

            // A new PowerPoint instance is started for each call and quit in the finally block,
            // even when opening or exporting fails.
            PowerPoint.Application app = new PowerPoint.Application();
            PowerPoint.Presentation presentation = null;
            try
            {
                Thread.Sleep(AppData.GetWordPause());
                // The three tri-state flags open the file as not read-only, not untitled and
                // without a window.
                presentation = app.Presentations.Open(path, Microsoft.Office.Core.MsoTriState.msoFalse, Microsoft.Office.Core.MsoTriState.msoFalse, Microsoft.Office.Core.MsoTriState.msoFalse);
                presentation.Application.Visible = Microsoft.Office.Core.MsoTriState.msoFalse;
                try
                {
                    // Each UI setting is applied on its own, and a failure is ignored so the
                    // export still runs.
                    presentation.Application.DisplayDocumentInformationPanel = false;
                }
                catch { }
                try
                {
                    presentation.Application.DisplayAlerts = PpAlertLevel.ppAlertsNone;
                }
                catch { }
                Thread.Sleep(AppData.GetWordPause());
                // Exports all slides as slides to PDF, using the screen quality setting.
                presentation.ExportAsFixedFormat(PDFFile, PowerPoint.PpFixedFormatType.ppFixedFormatTypePDF, PowerPoint.PpFixedFormatIntent.ppFixedFormatIntentScreen, Microsoft.Office.Core.MsoTriState.msoFalse, PpPrintHandoutOrder.ppPrintHandoutVerticalFirst, PowerPoint.PpPrintOutputType.ppPrintOutputSlides, Microsoft.Office.Core.MsoTriState.msoFalse, null, PowerPoint.PpPrintRangeType.ppPrintAll, "", false, true, true, true, false, Type.Missing);
                Thread.Sleep(AppData.GetWordPause());
            }
            finally
            {
                if (presentation != null)
                {
                    presentation.Close();
                }
                app.Quit();
            }

            PrintPdfFile(processedItem, PDFFile, taskData);
        }
        /// <summary>
        /// Same pattern as PowerPoint, with a private Excel instance. Each worksheet's page setup
        /// is adjusted before export, and the COM object is released after Quit.
        /// </summary>
        private static void PrintWithExcel(ProcessedItem processedItem, string path, TaskDataPrint taskData)
        {
            string PDFFile = path + ".pdf";

            try
            {
                if (Type.GetTypeFromProgID("Excel.Application") == null)
                {
                    return;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.Instance.Add(new ErrorLogItem(ex));
            }

            Excel.Application app = new Excel.Application();
            Excel.Workbook workBook = null;
            try
            {
                Thread.Sleep(AppData.GetWordPause());
                workBook = app.Workbooks.Open(path);
                try
                {
                    // Each application setting is wrapped in its own try so an unsupported one
                    // does not stop the export.
                    workBook.Application.ScreenUpdating = false;
                }
                catch { }
                try
                {
                    workBook.Application.DisplayAlerts = false;
                }
                catch { }
                try
                {
                    workBook.Application.DisplayDocumentActionTaskPane = false;
                }
                catch { }
                Thread.Sleep(AppData.GetWordPause());
                // OfType skips any item of the collection that is not a Worksheet.
                foreach (Excel.Worksheet sheet in workBook.Worksheets.OfType<Excel.Worksheet>())
                {
                    // Orientation follows the task's Landscape flag. Zoom = false turns on
                    // fit-to-pages, so each sheet is scaled to one page wide, and FitToPagesTall =
                    // false places no limit on the page count in height.
                    sheet.PageSetup.Orientation = taskData.PrintSettings.Landscape ? Excel.XlPageOrientation.xlLandscape : Excel.XlPageOrientation.xlPortrait;
                    sheet.PageSetup.Zoom = false;
                    sheet.PageSetup.FitToPagesWide = 1;
                    sheet.PageSetup.FitToPagesTall = false;
                }
                Thread.Sleep(AppData.GetWordPause());
                workBook.ExportAsFixedFormat(Excel.XlFixedFormatType.xlTypePDF, PDFFile);
                Thread.Sleep(AppData.GetWordPause());
            }
            finally
            {
                if (workBook != null)
                {
                    workBook.Close();
                }
                app.Quit();
                // After Quit, FinalReleaseComObject drops this process's references to the Excel
                // instance.
                if (app != null && Marshal.IsComObject(app))
                {
                    Marshal.FinalReleaseComObject(app);
                }
            }

            PrintPdfFile(processedItem, PDFFile, taskData);
        }

        /// <summary>
        /// Prints a PDF through the Pdfium-based PdfPrintDocument using the task's printer
        /// settings. The library is initialised on every call with a licence value decrypted at
        /// runtime. Callers handle exceptions, including the one for an invalid page range.
        /// </summary>
        private static void PrintPdfFile(ProcessedItem processedItem, string path, TaskDataPrint taskData)
        {
            PdfCommon.Initialize(Cryptography.DecryptFromByteArray(Cryptography.GetBytesFromHexString("<ENCRYPTED_PDF_LICENSE_KEY_HEX>"), "PdfCommon.Patagames"), null, null);
            using (var doc = PdfDocument.Load(path))
            using (PdfPrintDocument printDocument = new PdfPrintDocument(doc))
            {
                // StandardPrintController prints without the print-progress dialog that the
                // default controller shows.
                printDocument.PrintController = new System.Drawing.Printing.StandardPrintController();
                // The file name, not the full path, is the job name shown in the print queue.
                printDocument.DocumentName = Path.GetFileName(path);
                taskData.PrintSettings.AssignToPageSettings(printDocument.PrinterSettings);

                //Page Range
                if (taskData.PrintSettings.PageRange.Range != global::AEPShared.Classes.PagePrintSettingsRange.PageRanges.AllPages)
                {
                    int fromPage, toPage;
                    // GetPageRange receives the document's page count; false means the requested
                    // pages cannot be printed from this document, which raises a localised
                    // exception that the calling method turns into Error.
                    if (taskData.PrintSettings.PageRange.GetPageRange(doc.Pages.Count, out fromPage, out toPage))
                    {
                        printDocument.PrinterSettings.PrintRange = System.Drawing.Printing.PrintRange.SomePages;
                        printDocument.PrinterSettings.FromPage = fromPage;
                        printDocument.PrinterSettings.ToPage = toPage;
                    }
                    else
                    {
                        throw new Exception(SharedGlobalStrings.ZuDruckendeSeitenAußerhalb);
                    }
                }

                printDocument.Print();
            }
        }

        /// <summary>
        /// Prints a PDF through the Debenu library instead, loading the 64- or 32-bit DLL to match
        /// the process. Here every failure is logged and shown in a message box, whatever
        /// ShowMessages says, and nothing is rethrown.
        /// </summary>
        private static void PrintPdfFile_old(ProcessedItem processedItem, string path, TaskDataPrint taskData)
        {
            try
            {
                PDFLibrary libPDF = null;
                if (Environment.Is64BitProcess)
                {
                    libPDF = new PDFLibrary("DebenuPDFLibrary64DLL1212.dll");
                }
                else
                {
                    libPDF = new PDFLibrary("DebenuPDFLibraryDLL1212.dll");
                }

                // An extra renderer DLL, also chosen by bitness, is loaded only when the AGG
                // renderer is selected in the options.
                if (Options.Instance.Processing.PDFRenderer == global::AEPShared.Classes.Options.OptionsProcessing.PDFRenderers.AGG)
                {
                    if (Environment.Is64BitProcess)
                    {
                        libPDF.SetDPLRFileName("DebenuPDFRenderer64DLL1212.dll");
                    }
                    else
                    {
                        libPDF.SetDPLRFileName("DebenuPDFRendererDLL1212.dll");
                    }

                    // When the renderer selection does not return the requested value, a message
                    // is shown but printing continues.
                    if (libPDF.SelectRenderer(3) != 3)
                    {
                        MessageBox.Show(SharedGlobalStrings.FehlerBeimLadenDesPDFRenderers);
                    }
                }

                // The file is loaded and printed only when UnlockKey returns 1; any other result
                // shows a message and nothing is printed.
                if (libPDF.UnlockKey(Cryptography.DecryptFromByteArray(Cryptography.GetBytesFromHexString("<ENCRYPTED_PDF_LIBRARY_KEY_HEX>"), "DebenuPDFLibraryDLL1212.dll")) == 1)
                {
                    libPDF.LoadFromFile(path, "");
                    string newPrinter = libPDF.NewCustomPrinter(taskData.PrinterName);
                    libPDF.SetupCustomPrinter(newPrinter, 4, taskData.PrintSettings.Copies);
                    // Custom resolution uses the larger axis, so 300x600 gives 600. For a preset,
                    // the enum value plus 5 is sent: High (-4) gives 1 and Draft (-1) gives 4.
                    libPDF.SetupCustomPrinter(newPrinter, 5, taskData.PrintSettings.PrinterResolution.Kind == System.Drawing.Printing.PrinterResolutionKind.Custom ? Math.Max(taskData.PrintSettings.PrinterResolution.X, taskData.PrintSettings.PrinterResolution.Y) : (int)taskData.PrintSettings.PrinterResolution.Kind + 5);
                    libPDF.SetupCustomPrinter(newPrinter, 6, taskData.PrintSettings.Color == true ? 2 : 1);
                    // Math.Abs maps Duplex.Default (-1) to 1, the same value as Simplex;
                    // Horizontal (2) and Vertical (3) pass through unchanged.
                    libPDF.SetupCustomPrinter(newPrinter, 7, Math.Abs((int)taskData.PrintSettings.Duplex));
                    libPDF.SetupCustomPrinter(newPrinter, 8, taskData.PrintSettings.Collate == true ? 1 : 0);
                    libPDF.SetupCustomPrinter(newPrinter, 11, taskData.PrintSettings.Landscape == true ? 2 : 1);

                    // All pages are printed from 0 to the library's page count. Any other range is
                    // sent as the page list that GetPages builds for that count.
                    if (taskData.PrintSettings.PageRange.Range == global::AEPShared.Classes.PagePrintSettingsRange.PageRanges.AllPages)
                    {
                        libPDF.PrintDocument(newPrinter, 0, libPDF.PageCount(), (libPDF.PrintOptions(1, 1, Path.GetFileName(path))));
                    }
                    else
                    {
                        libPDF.PrintPages(newPrinter, taskData.PrintSettings.PageRange.GetPages(libPDF.PageCount()), (libPDF.PrintOptions(1, 1, Path.GetFileName(path))));
                    }

                    // Waits three Word pauses after submitting the job.
                    System.Threading.Thread.Sleep(AppData.GetWordPause() * 3);
                }
                else
                {
                    MessageBox.Show(SharedGlobalStrings.ProblemBeimInitialisierenenDerPpfDLL);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.Instance.Add(new ErrorLogItem(ex));

                MessageBox.Show(SharedGlobalStrings.FehlerBeimLadenDerPpfDLL);
            }
        }

        /// <summary>
        /// Prints one image on a single page with System.Drawing. The task settings are applied to
        /// both the printer settings and the default page settings, and the page margins are set to
        /// zero.
        /// </summary>
        private static void PrintImageFile(ProcessedItem processedItem, string path, TaskDataPrint taskData)
        {
            System.Drawing.Printing.PrintDocument pd = new System.Drawing.Printing.PrintDocument();

            taskData.PrintSettings.AssignToPageSettings(pd.PrinterSettings);
            taskData.PrintSettings.AssignToPageSettings(pd.DefaultPageSettings);

            pd.DefaultPageSettings.Margins = new System.Drawing.Printing.Margins(0, 0, 0, 0);
            pd.OriginAtMargins = false;
            pd.DocumentName = taskData.AttachmentFileName;

            pd.PrintPage += new System.Drawing.Printing.PrintPageEventHandler((sender, args) =>
            {
                // The image is reloaded and disposed in each PrintPage call. HasMorePages is never
                // set, so only one page is printed.
                using (System.Drawing.Image i = System.Drawing.Image.FromFile(path))
                {
                    // The limit is the paper size minus four times the hard margin. For example, a
                    // width of 827 with a hard margin of 25 gives 727.
                    int maxWidth = args.PageSettings.PaperSize.Width - (int)(args.PageSettings.HardMarginX * 2 * 2);
                    int maxHeight = args.PageSettings.PaperSize.Height - (int)(args.PageSettings.HardMarginY * 2 * 2);
                    // An image that fits both limits is drawn at its own size, offset by the hard
                    // margin.
                    if ((i.Width <= maxWidth) && (i.Height <= maxHeight))
                    {
                        args.Graphics.DrawImage(i, new System.Drawing.Rectangle((int)args.PageSettings.HardMarginX, (int)args.PageSettings.HardMarginY, i.Width, i.Height));
                    }
                    else
                    {
                        // A larger image is stretched into the whole limit rectangle, and the page
                        // orientation is set from the image's shape.
                        args.PageSettings.Landscape = i.Width > i.Height;
                        System.Drawing.Rectangle m = new System.Drawing.Rectangle((int)args.PageSettings.HardMarginX, (int)args.PageSettings.HardMarginY, args.PageSettings.PaperSize.Width - (int)(args.PageSettings.HardMarginX * 2 * 2), args.PageSettings.PaperSize.Height - (int)(args.PageSettings.HardMarginY * 2 * 2));
                        args.Graphics.DrawImage(i, m);
                    }
                }
            });
            pd.Print();
        }
        /// <summary>
        /// Opens any other file type in Word and applies the task's plain-text font to the whole
        /// content, so text files print in a chosen font. It then exports to the file path with
        /// ".pdf" added, closes without saving and prints the PDF.
        /// </summary>
        private static void PrintTextFile(ProcessedItem processedItem, string path, TaskDataPrint taskData)
        {
            string PDFFile = path + ".pdf";

            Word.Application app = processedItem.WordApplication;
            Thread.Sleep(AppData.GetWordPause());
            Word.Documents docs = app.Documents;

            // oDoc is dynamic, so the Range, Close and ExportAsFixedFormat calls on it are bound
            // at run time.
            dynamic oDoc = null;
            object endOfDoc;
            object startOfDoc;
            try
            {
                oDoc = docs.Open(path, Visible: false);
                Thread.Sleep(AppData.GetWordPause()); //Fix for weird behavious, see: https://stackoverflow.com/questions/31397694/word-interop-wait-until-the-document-is-fully-loaded
                startOfDoc = oDoc.Content.Start;
                endOfDoc = oDoc.Content.End;

                // The range spans the whole content, from Content.Start to Content.End, so the
                // font changes below cover every character.
                Word.Range range = oDoc.Range(ref startOfDoc, ref endOfDoc);
                range.Select();
                range.Font.Size = taskData.PlainTextFontSettings.Size;
                range.Font.Name = taskData.PlainTextFontSettings.Name;
                // Word takes 1 and 0 for these font flags. Each flag is read separately from the
                // FontStyle bits, so Bold | Italic turns on both.
                range.Font.Bold = taskData.PlainTextFontSettings.Style.HasFlag(System.Drawing.FontStyle.Bold) ? 1 : 0;
                range.Font.Italic = taskData.PlainTextFontSettings.Style.HasFlag(System.Drawing.FontStyle.Italic) ? 1 : 0;
                range.Font.StrikeThrough = taskData.PlainTextFontSettings.Style.HasFlag(System.Drawing.FontStyle.Strikeout) ? 1 : 0;
                // Underline can only be single or none, because FontStyle holds just an on/off
                // underline bit.
                range.Font.Underline = taskData.PlainTextFontSettings.Style.HasFlag(System.Drawing.FontStyle.Underline) ? WdUnderline.wdUnderlineSingle : WdUnderline.wdUnderlineNone;

                oDoc.ExportAsFixedFormat(PDFFile, WdExportFormat.wdExportFormatPDF, false, WdExportOptimizeFor.wdExportOptimizeForPrint, WdExportRange.wdExportAllDocument, 1, 1, WdExportItem.wdExportDocumentContent, false, true, WdExportCreateBookmarks.wdExportCreateNoBookmarks, true, true, false);
                Thread.Sleep(AppData.GetWordPause());
            }
            finally
            {
                if (oDoc != null)
                {
                    // The document is closed without saving, so the font changes never reach the
                    // saved attachment.
                    oDoc.Close(WdSaveOptions.wdDoNotSaveChanges);
                }
            }

            PrintPdfFile(processedItem, PDFFile, taskData);
        }
    }
}
