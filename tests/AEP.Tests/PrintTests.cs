/*
 * Tests the processor's save-as-PDF and print tasks end to end on real command-line tools. Each
 * test makes a temporary store with an empty Inbox (NewStore) and a profile on that folder
 * (NewProfile). Run then stores one generated mail and calls ProcessItem of the task class by
 * reflection, in its Outlook (O) or Redemption (RDO) variant. Printed jobs arrive as PDF files in
 * the cups-pdf folder: Jobs lists that folder before a run, and NewJobs waits for the new files.
 * Pages and text are read with pdfinfo and pdftotext through Tool, and Attachment builds small
 * files with known page counts.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading;
using AEPShared;
using AEPShared.Classes;
using Redemption;
using Xunit;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace AEP.Tests
{
    /// <summary>
    /// Saving a mail as PDF and the print jobs (message, each attachment kind, page ranges, error
    /// paths), run through the processor's own task classes onto the cups-pdf queue.
    /// </summary>
    public class PrintTests
    {
        private const string Inbox = @"\\Mailbox\Inbox";
        /// <summary>
        /// Folder in which the cups-pdf queue leaves each printed job as a PDF file; the tests
        /// count jobs by its files.
        /// </summary>
        private static readonly string Spool = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "PDF");

        /// <summary>
        /// Paper sizes follow Word's numbers: 7 is A4 and 2 is Letter, and orientation 1 is
        /// landscape. So A4 landscape gives 842 x 595 points and Letter portrait 612 x 792.
        /// </summary>
        [Theory]
        [InlineData(7, 1, "842 x 595")]
        [InlineData(2, 0, "612 x 792")]
        public void SaveEmailContent_AsPdf_PageHoldsMailTextInPaperSizeAndOrientation(int paperSize, int orientation, string pageSize)
        {
            using (var t = NewStore())
            {
                var profile = NewProfile(AEPShared.Task.Types.SaveEmailContent);
                profile.TaskSaveEmails.FileType = TaskSaveEmails.FileTypes.olPdf;
                profile.TaskSaveEmails.PDFOptions.PaperSize = paperSize;
                profile.TaskSaveEmails.PDFOptions.Orientation = orientation;
                profile.TaskSaveEmails.StorageManager.StoragePath = Path.Combine(t.Root, "out");
                // "<Subject>" in the file name gives "Quarterly report.pdf", the name checked
                // below.
                profile.TaskSaveEmails.StorageManager.FileName = "<Subject>";
                // Temp files of this name pattern that exist before the run, for the comparison at
                // the end.
                string[] tempFiles = Directory.GetFiles(Path.GetTempPath(), "AEPFileWriter_*");
                // rdo false: the Outlook object model variant of the task.
                var processData = Run(t, profile, "TaskSaveEmailContent", false, TestFolder.Mail("Quarterly report", DateTime.Now));

                // One received item was processed, with exactly one save-emails result.
                Assert.Equal(TaskData.TaskProcessStatus.Success, processData.ProcessedItems.Items.Single().DataListSaveEmails.Single().ProcessStatus);
                string pdf = Path.Combine(t.Root, "out", "Quarterly report.pdf");
                Assert.Contains("Body of Quarterly report", Tool("pdftotext", pdf, "-"));
                // pdfinfo's "Page size" line gives width x height in points, for example " 842 x
                // 595 pts" for A4 landscape.
                Assert.Contains(" " + pageSize + " pts", Tool("pdfinfo", pdf));
                // The HTML file that Word converts does not stay in the temp folder.
                Assert.Equal(tempFiles, Directory.GetFiles(Path.GetTempPath(), "AEPFileWriter_*"));
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void PrintMessage_PrintsOnePageWithTheMail(bool rdo)
        {
            // Mail without an attachment, so the message itself is the only possible job.
            using (var t = NewStore())
            {
                var profile = NewProfile(AEPShared.Task.Types.Print);
                // With attachments off, exactly one job is expected.
                profile.TaskPrint.PrintAttachments = false;
                var before = Jobs();
                var processData = Run(t, profile, "TaskPrint", rdo, TestFolder.Mail("Delivery note", DateTime.Now));

                Assert.Equal(TaskData.TaskProcessStatus.Success, processData.ProcessedItems.Items.Single().DataListPrint.Single().ProcessStatus);
                // NewJobs waits for at least one job; Assert.Single then fails if more than one
                // appeared.
                string job = Assert.Single(NewJobs(before, 1));
                // The mail's short body fits on a single page.
                Assert.Equal(1, Pages(job));
                Assert.Contains("Body of Delivery note", Tool("pdftotext", job, "-"));
            }
        }

        /// <summary>
        /// Each kind takes its own branch: PDF directly, the Word, Excel and PowerPoint kinds
        /// through their application, images through a PrintDocument, anything else as plain text
        /// through Word.
        /// </summary>
        [Theory]
        [InlineData(".pdf", 3)]
        [InlineData(".html", 1)]
        [InlineData(".doc", 1)]
        [InlineData(".docx", 1)]
        [InlineData(".odt", 1)]
        [InlineData(".rtf", 1)]
        [InlineData(".xls", 1)]
        [InlineData(".xlsx", 2)]
        [InlineData(".ods", 2)]
        [InlineData(".ppt", 1)]
        [InlineData(".pptx", 3)]
        [InlineData(".odp", 3)]
        [InlineData(".txt", 1)]
        [InlineData(".png", 1)]
        public void PrintAttachment_EachKindPrintsItsPages(string extension, int pages)
        {
            // Each case mails one attachment named "kind" plus the extension, built by Attachment.
            using (var t = NewStore())
            {
                var profile = NewProfile(AEPShared.Task.Types.Print);
                // Message printing is off, so the only job is the attachment's.
                profile.TaskPrint.PrintMessage = false;
                var before = Jobs();
                var processData = Run(t, profile, "TaskPrint", false, TestFolder.Mail("Files", DateTime.Now, ("kind" + extension, Attachment(extension))));

                Assert.Equal(TaskData.TaskProcessStatus.Success, processData.ProcessedItems.Items.Single().DataListPrint.Single().ProcessStatus);
                // Exactly one new job is expected, with the case's page count: three pages for the
                // PDF, two sheets for .xlsx and .ods, three slides for .pptx and .odp, and one
                // page for the others.
                Assert.Equal(new[] { pages }, NewJobs(before, 1).Select(Pages));
            }
        }

        /// <summary>
        /// With the three-page PDF: pages 2 to 3 give 2 pages. From 3 with ToPage 0 is expected to
        /// give one page, and 2 to 9 is expected to stop at the last page, giving two.
        /// </summary>
        [Theory]
        [InlineData(2, 3, 2)]
        [InlineData(3, 0, 1)]
        [InlineData(2, 9, 2)]
        public void PrintAttachment_PageRangePrintsOnlyThosePages(int fromPage, int toPage, int pages)
        {
            using (var t = NewStore())
            {
                var profile = NewProfile(AEPShared.Task.Types.Print);
                profile.TaskPrint.PrintMessage = false;
                profile.TaskPrint.AttachmentPrintSettings.PageRange = new PagePrintSettingsRange { Range = PagePrintSettingsRange.PageRanges.FromTo, FromPage = fromPage, ToPage = toPage };
                var before = Jobs();
                // rdo true: the range is tested on the Redemption variant only.
                var processData = Run(t, profile, "TaskPrint", true, TestFolder.Mail("Range", DateTime.Now, ("range.pdf", Attachment(".pdf"))));

                Assert.Equal(TaskData.TaskProcessStatus.Success, processData.ProcessedItems.Items.Single().DataListPrint.Single().ProcessStatus);
                Assert.Equal(new[] { pages }, NewJobs(before, 1).Select(Pages));
            }
        }

        /// <summary>
        /// Cases: an unknown printer for the message, an unknown printer for the attachment, and
        /// the real "PDF" queue asked for pages from 4 of a three-page PDF.
        /// </summary>
        [Theory]
        [InlineData(true, "No such printer", 1)]
        [InlineData(false, "No such printer", 1)]
        [InlineData(false, "PDF", 4)]
        public void Print_InvalidPrinterOrPagesOutsideDocument_EndsInErrorWithoutJob(bool message, string printer, int fromPage)
        {
            using (var t = NewStore())
            {
                var profile = NewProfile(AEPShared.Task.Types.Print);
                profile.TaskPrint.PrintMessage = message;
                profile.TaskPrint.PrintAttachments = !message;
                // The settings of whichever part this case prints, the message or the attachments.
                var settings = message ? profile.TaskPrint.MessagePrintSettings : profile.TaskPrint.AttachmentPrintSettings;
                settings.PrinterName = printer;
                // Only FromPage is set; ToPage keeps its default.
                settings.PageRange = new PagePrintSettingsRange { Range = PagePrintSettingsRange.PageRanges.FromTo, FromPage = fromPage };
                var before = Jobs();
                var processData = Run(t, profile, "TaskPrint", false, TestFolder.Mail("Broken", DateTime.Now, ("broken.pdf", Attachment(".pdf"))));

                Assert.Equal(TaskData.TaskProcessStatus.Error, processData.ProcessedItems.Items.Single().DataListPrint.Single().ProcessStatus);
                // With 0 expected, NewJobs polls only while lpstat still lists jobs, at least once
                // after 250 ms, so a late job would still be seen here.
                Assert.Empty(NewJobs(before, 0));
                // Only the page-range case is checked for its log text; for an unknown printer
                // just the status and the missing job are asserted.
                if (fromPage > 3)
                {
                    Assert.Contains(SharedGlobalStrings.ZuDruckendeSeitenAußerhalb, File.ReadAllText(AppData.GetAppDataPath("ErrorLog.txt")));
                }
            }
        }

        private static TestFolder NewStore()
        {
            var t = new TestFolder();
            // Options for these runs; the store starts with an empty Inbox folder that Run fills
            // with exactly one mail.
            t.WriteOptions("{\"Processing\":{\"ShowMessages\":false,\"PauseInMs\":10}}");
            Directory.CreateDirectory(Path.Combine(t.Store, "Mailbox", "Inbox"));
            return t;
        }

        private static Profile NewProfile(AEPShared.Task.Types taskType)
        {
            var profile = new Profile { Name = "Test", TaskType = taskType };
            profile.FolderManager.CheckedFoldersList.Add(Inbox);
            return profile;
        }

        /// <summary>
        /// Stores the profile and the mail and hands the mail to the processor's internal task
        /// class (O or RDO), as the processor does for a received item.
        /// </summary>
        private static AEPProcessor.Classes.ProcessData Run(TestFolder t, Profile profile, string task, bool rdo, MimeKit.MimeMessage mail)
        {
            // The profile and the mail are stored before ProcessData is created over them.
            TestFolder.SaveProfile(profile);
            t.AddMail("Mailbox/Inbox", mail);
            var processData = new AEPProcessor.Classes.ProcessData(new Outlook.Application(), new IPCData(), false);
            var folder = processData.Session.GetFolderFromPath(Inbox);
            // Single also asserts that the store holds only this mail; its EntryID then finds the
            // same mail through both access paths.
            string id = folder.Items.Cast<RDOMail>().Single().EntryID;
            var receivedItem = new ReceivedItem { Id = id, FolderPath = Inbox, Subject = mail.Subject };
            // The class name joins the task and the variant, for example "TaskPrintRDO"; passing
            // true makes a wrong name throw here.
            var type = typeof(AEPProcessor.Classes.ProcessData).Assembly.GetType("AEPProcessor.Classes." + task + (rdo ? "RDO" : "O"), true);
            // The RDO variant takes the RDOMail and the received item; the O variant takes the
            // Outlook application, the item fetched from its namespace, and the received item.
            object[] args = rdo
                ? new object[] { processData.Session.GetMessageFromID(id), receivedItem }
                : new object[] { processData.OutlookApplication, processData.OutlookNameSpace.GetItemFromID(id), receivedItem };
            // Results are read afterwards from processData.ProcessedItems, which the task instance
            // fills.
            type.GetMethod("ProcessItem").Invoke(Activator.CreateInstance(type, processData), args);
            return processData;
        }

        private static string[] Jobs()
        {
            // No spool folder yet means no jobs so far.
            return Directory.Exists(Spool) ? Directory.GetFiles(Spool, "*.pdf") : new string[0];
        }

        /// <summary>
        /// The files cups-pdf wrote since before, once the queue is empty and at least expected
        /// files arrived (or 20 s passed).
        /// </summary>
        private static string[] NewJobs(string[] before, int expected)
        {
            var watch = Stopwatch.StartNew();
            string[] jobs;
            do
            {
                // Sleeps before each look, so a job submitted just before has time to appear.
                Thread.Sleep(250);
                jobs = Jobs().Except(before).ToArray();
            } while ((jobs.Length < expected || Tool("lpstat", "-o").Trim().Length > 0) && watch.Elapsed.TotalSeconds < 20);
            return jobs;
        }

        private static int Pages(string pdf)
        {
            // pdfinfo prints a line such as "Pages: 3"; First throws if there is none.
            string line = Tool("pdfinfo", pdf).Split('\n').First(l => l.StartsWith("Pages:"));
            return int.Parse(line.Substring("Pages:".Length).Trim());
        }

        private static string Tool(string tool, params string[] arguments)
        {
            // Every argument is wrapped in double quotes so a path with spaces stays one argument;
            // "-" as pdftotext's output file means standard output.
            var info = new ProcessStartInfo(tool, string.Join(" ", arguments.Select(argument => "\"" + argument + "\"")))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            using (var process = Process.Start(info))
            {
                // Standard output is read to the end before WaitForExit, so a full pipe cannot
                // block the child while the test waits on it.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        /// <summary>
        /// A small file of the kind: three pages (PDF), two sheets (.xlsx/.ods), three slides
        /// (.pptx/.odp), an image (.png), one text for the others.
        /// </summary>
        private static byte[] Attachment(string extension)
        {
            // Namespace declarations pasted into the XML of the Office Open XML and OpenDocument
            // files below.
            const string w = "xmlns:w=\"http://schemas.openxmlformats.org/wordprocessingml/2006/main\"";
            const string a = "xmlns:a=\"http://schemas.openxmlformats.org/drawingml/2006/main\"";
            const string odf = "xmlns:office=\"urn:oasis:names:tc:opendocument:xmlns:office:1.0\" xmlns:text=\"urn:oasis:names:tc:opendocument:xmlns:text:1.0\" " +
                "xmlns:table=\"urn:oasis:names:tc:opendocument:xmlns:table:1.0\" xmlns:draw=\"urn:oasis:names:tc:opendocument:xmlns:drawing:1.0\"";
            switch (extension)
            {
                case ".pdf":
                    // Object 1 is the catalog and object 2 the page tree, whose three kids are
                    // objects 3 to 5; each page N is object N+2, with its content in object N+5.
                    // For example, page 1 is object 3 with contents 6.
                    var pdf = new StringBuilder("%PDF-1.4\n1 0 obj << /Type /Catalog /Pages 2 0 R >> endobj\n2 0 obj << /Type /Pages /Kids [3 0 R 4 0 R 5 0 R] /Count 3 >> endobj\n");
                    for (int page = 1; page <= 3; page++)
                    {
                        // Draws the text "Page N"; Length is the string's length, which equals its
                        // byte count since the file is ASCII.
                        string content = "BT /F1 12 Tf 72 770 Td (Page " + page + ") Tj ET";
                        // Every page has an A4 portrait MediaBox, 595 x 842 points.
                        pdf.Append($"{page + 2} 0 obj << /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Contents {page + 5} 0 R >> endobj\n");
                        pdf.Append($"{page + 5} 0 obj << /Length {content.Length} >>\nstream\n{content}\nendstream\nendobj\n");
                    }
                    return Encoding.ASCII.GetBytes(pdf + "trailer << /Root 1 0 R >>\n%%EOF\n");
                case ".html":
                    return Encoding.UTF8.GetBytes("<html><body><p>Printed through Word</p></body></html>");
                case ".rtf":
                    return Encoding.ASCII.GetBytes(@"{\rtf1\ansi Printed through Word\par}");
                case ".doc":
                case ".xls":
                case ".ppt":
                    // The three legacy binary kinds share one short byte content and are expected
                    // to print one page each.
                    return new byte[] { 0xD0, 0xCF, 0x11, 0xE0, 0xA1, 0xB1, 0x1A, 0xE1, 0, 0 }.Concat(Encoding.ASCII.GetBytes("Binary Office text")).ToArray();
                case ".docx":
                    // A minimal zip with only the main document part and one paragraph of text.
                    return Zip(("word/document.xml", $"<w:document {w}><w:body><w:p><w:r><w:t>Printed through Word</w:t></w:r></w:p></w:body></w:document>"));
                case ".odt":
                    return Zip(("content.xml", $"<office:document-content {odf}><office:body><office:text><text:p>Printed through Word</text:p></office:text></office:body></office:document-content>"));
                case ".xlsx":
                    // Two worksheet parts with one cell each, which the print test expects as two
                    // pages.
                    return Zip(("xl/worksheets/sheet1.xml", Sheet("A")), ("xl/worksheets/sheet2.xml", Sheet("B")));
                case ".ods":
                    // One table per letter of "AB", so two sheets, as for .xlsx.
                    string tables = string.Concat("AB".Select(s => $"<table:table><table:table-row><table:table-cell><text:p>Sheet {s}</text:p></table:table-cell></table:table-row></table:table>"));
                    return Zip(("content.xml", $"<office:document-content {odf}><office:body><office:spreadsheet>{tables}</office:spreadsheet></office:body></office:document-content>"));
                case ".pptx":
                    // Three slide parts, slide1 to slide3, one text each.
                    return Zip(Enumerable.Range(1, 3).Select(i => ($"ppt/slides/slide{i}.xml", $"<p:sld xmlns:p=\"http://schemas.openxmlformats.org/presentationml/2006/main\" {a}><a:t>Slide {i}</a:t></p:sld>")).ToArray());
                case ".odp":
                    string slides = string.Concat(Enumerable.Range(1, 3).Select(i => $"<draw:page><text:p>Slide {i}</text:p></draw:page>"));
                    return Zip(("content.xml", $"<office:document-content {odf}><office:body><office:presentation>{slides}</office:presentation></office:body></office:document-content>"));
                case ".png":
                    // A blank 200 x 100 bitmap, saved as PNG into memory.
                    using (var image = new System.Drawing.Bitmap(200, 100))
                    using (var stream = new MemoryStream())
                    {
                        image.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                        return stream.ToArray();
                    }
                default:
                    // Covers .txt and any extension not listed above: two lines of UTF-8 text.
                    return Encoding.UTF8.GetBytes("Printed as plain text\nsecond line\n");
            }
        }

        private static string Sheet(string name)
        {
            // One inline-string cell in A1 whose text names the sheet.
            return "<worksheet xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\"><sheetData><row r=\"1\"><c r=\"A1\" t=\"inlineStr\"><is><t>Sheet " + name + "</t></is></c></row></sheetData></worksheet>";
        }

        private static byte[] Zip(params (string name, string xml)[] entries)
        {
            using (var stream = new MemoryStream())
            {
                // leaveOpen true keeps the stream usable after the archive is disposed. Disposing
                // the archive writes the zip's central directory, so ToArray runs only after this
                // block.
                using (var zip = new ZipArchive(stream, ZipArchiveMode.Create, true))
                {
                    foreach (var (name, xml) in entries)
                    {
                        // Disposing the writer flushes and closes the entry before the next is
                        // created, since an archive in Create mode allows only one open entry at a
                        // time.
                        using (var writer = new StreamWriter(zip.CreateEntry(name).Open()))
                        {
                            writer.Write(xml);
                        }
                    }
                }
                return stream.ToArray();
            }
        }
    }
}
