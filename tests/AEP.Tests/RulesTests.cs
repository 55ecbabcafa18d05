/*
 * Unit tests for the rules the save and print jobs rely on, each checked against a single stored
 * mail or a bare settings object. StoreMail puts one mail with a fixed subject, date and one
 * attachment into a temporary store and opens it through OutlookHelper. The storage-path,
 * file-writer, filter and size tests call the shared classes directly on that mail, with no
 * processor pass. The date-window and page-range tests need no mail and exercise PostProcessing
 * and PagePrintSettingsRange alone.
 */
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using AEPShared;
using AEPShared.Classes;
using Xunit;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace AEP.Tests
{
    /// <summary>
    /// The rules the save and print jobs rest on: storage paths, file-exists options, filters,
    /// the date window and page ranges.
    /// </summary>
    public class RulesTests
    {
        /// <summary>
        /// The subject contains '/' and ':', which the storage-path cases expect to become '-' in
        /// file and folder names.
        /// </summary>
        private const string cSubject = "Invoice 2024/117: ACME";
        private static readonly DateTime cDate = new DateTime(2024, 5, 31, 10, 20, 30);

        /// <summary>Stores one mail with a 1024-byte "report.pdf" and opens it as the programs do.</summary>
        private static Outlook.MailItem StoreMail(TestFolder t, string attachmentText = null)
        {
            // By default the attachment is 1024 zero bytes, which the size-filter bounds are built
            // around. Given text makes its content checkable after a save.
            byte[] data = attachmentText != null ? Encoding.UTF8.GetBytes(attachmentText) : new byte[1024];
            t.AddMail("Mailbox/Inbox", TestFolder.Mail(cSubject, cDate, ("report.pdf", data)));
            Outlook.NameSpace ns = new Outlook.Application().GetNamespace("MAPI");
            // The new mail is the inbox's only item, and Outlook items are 1-based.
            return (Outlook.MailItem)OutlookHelper.GetFolderFromPath(ns, "\\\\Mailbox\\Inbox").Items[1];
        }

        [Theory]
        [InlineData("<SubjectPartL{8,8}> <FileName>", true, "2024-117 report.pdf")]
        [InlineData("<EmailYear2><EmailMonth><EmailDay> <SubjectPartR{4}>", false, "240531 ACME")]
        [InlineData("<RecipientName> <SenderAddress>", false, "Ben Receiver anna@example.org")]
        [InlineData("<EmailYear4><PathSeparatorLocal><FileName>", true, "2024/report.pdf")]
        [InlineData("", true, "report.pdf")]
        [InlineData("", false, "Invoice 2024-117- ACME")]
        [InlineData("<FileNamePartL{0,3}>", true, "rep")]
        [InlineData("<FileNamePartL{2,4}>", true, "port")]
        [InlineData("<FileNamePartL{7}>", true, "pdf")]
        [InlineData("<FileNamePartL{,6}>", true, "report")]
        [InlineData("<FileNamePartL{6,10}>", true, ".pdf")]
        [InlineData("<FileNamePartL{20}>.pdf", true, ".pdf")]
        [InlineData("<FileNamePartL>", true, "report.pdf")]
        [InlineData("<FileNamePartR{4}>", true, ".pdf")]
        [InlineData("<FileNamePartR{,3}>", true, "pdf")]
        [InlineData("<FileNamePartR{4,2}>", true, ".p")]
        [InlineData("<FileNamePartR{20}>", true, "report.pdf")]
        public void StoragePathReplacesPlaceholders(string fileName, bool withAttachment, string expected)
        {
            using (var t = new TestFolder())
            {
                Outlook.MailItem mail = StoreMail(t);
                // A save-email task's path has no extension: FileWriter adds it later.
                StorageManager storageManager = withAttachment ? new TaskSaveAttachments().StorageManager : new TaskSaveEmails().StorageManager;
                // The folder levels come from the sender's domain and the mail's year and month,
                // so every expected path shares this prefix.
                storageManager.StoragePath = Path.Combine(t.Root, "out", "<SenderDomain>", "<EmailYear4>-<EmailMonth>");
                storageManager.FileName = fileName;

                string path = storageManager.GetStoragePathCombined(mail, withAttachment ? mail.Attachments[1] : null);

                Assert.Equal(Path.Combine(t.Root, "out", "example.org", "2024-05", expected.Replace('/', Path.DirectorySeparatorChar)), path);
            }
        }

        [Theory]
        [InlineData(StorageManager.FileExistsOption.Overwrite, @"^report\.pdf$", TaskData.TaskProcessStatus.Success)]
        [InlineData(StorageManager.FileExistsOption.AddNumbering, @"^report \(2\)\.pdf$", TaskData.TaskProcessStatus.Success)]
        [InlineData(StorageManager.FileExistsOption.AddDateProcessed, @"^report \d{4}-\d{2}-\d{2}\.pdf$", TaskData.TaskProcessStatus.Success)]
        [InlineData(StorageManager.FileExistsOption.AddTimeProcessed, @"^report \d{4}-\d{2}-\d{2} \d{2}-\d{2}-\d{2}\.pdf$", TaskData.TaskProcessStatus.Success)]
        [InlineData(StorageManager.FileExistsOption.Cancel, @"^report\.pdf$", TaskData.TaskProcessStatus.NotOverwritten)]
        public void FileWriterAppliesTheFileExistsOption(StorageManager.FileExistsOption option, string expectedName, TaskData.TaskProcessStatus expectedStatus)
        {
            using (var t = new TestFolder())
            {
                t.WriteOptions("{\"Processing\":{\"ShowMessages\":false}}");
                Outlook.MailItem mail = StoreMail(t, "new");
                string folder = Path.Combine(t.Root, "out");
                Directory.CreateDirectory(folder);
                File.WriteAllText(Path.Combine(folder, "report.pdf"), "old");
                // Both "report.pdf" and "report (1).pdf" exist, so numbering must skip (1) and use
                // (2).
                File.WriteAllText(Path.Combine(folder, "report (1).pdf"), "old");

                // Built and called as TaskSaveAttachmentsO does.
                var profile = new Profile() { TaskType = AEPShared.Task.Types.SaveAttachments };
                profile.TaskSaveAttachments.StorageManager.StoragePath = folder;
                profile.TaskSaveAttachments.StorageManager.ExistsOption = option;
                Outlook.Attachment attachment = mail.Attachments[1];
                var processedItem = new ProcessedItem(mail)
                {
                    EmailFolderPath = "\\\\Mailbox\\Inbox",
                    OutlookApplication = mail.Application,
                    CommonFolderPath = "",
                    Profile = profile,
                    Attachment = attachment,
                };
                var taskData = new TaskDataSaveAttachments() { Profile = profile, OriginalAttachmentName = attachment.FileName };

                bool result = FileWriter.Save(processedItem, taskData, false);

                Assert.Equal(expectedStatus, taskData.ProcessStatus);
                Assert.Equal(expectedStatus == TaskData.TaskProcessStatus.Success, result);
                // With Cancel, FullPath still names the existing file, which keeps "old".
                Assert.Matches(expectedName, Path.GetFileName(taskData.FullPath));
                bool written = expectedStatus == TaskData.TaskProcessStatus.Success;
                Assert.Equal(written ? "new" : "old", File.ReadAllText(taskData.FullPath));
                // Only Overwrite replaces the original report.pdf. Every other option leaves it as
                // "old".
                Assert.Equal(option == StorageManager.FileExistsOption.Overwrite ? "new" : "old", File.ReadAllText(Path.Combine(folder, "report.pdf")));
            }
        }

        /// <summary>
        /// Lower-case terms match the capitalised subject, so matching ignores case. Terms may be
        /// joined by &lt;AND&gt;/&lt;OR&gt; or &lt;UND&gt;/&lt;ODER&gt;, with spaces around them.
        /// </summary>
        [Theory]
        [InlineData("Subject", "invoice<AND>acme", true)]
        [InlineData("Subject", "invoice<AND>beta", false)]
        [InlineData("Subject", "beta<OR>acme", true)]
        [InlineData("Subject", "beta<OR>gamma", false)]
        [InlineData("Subject", "invoice<AND>beta<OR>acme", true)]
        [InlineData("Subject", " invoice <UND> beta <ODER> acme ", true)]
        [InlineData("SubjectDNC", "beta<OR>gamma", true)]
        [InlineData("SubjectDNC", "beta<OR>acme", false)]
        [InlineData("SubjectDNC", "beta<AND>acme", false)]
        [InlineData("Sender", "anna<AND>sender", true)]
        [InlineData("SenderNameDNC", "anna", false)]
        [InlineData("SenderAddressDNC", "example.com", true)]
        [InlineData("RecipientAddress", "example.com", true)]
        [InlineData("RecipientAddressDNC", "example.com", false)]
        [InlineData("MessageHeaderDNC", "X-Never-There", true)]
        public void FilterCombinesAndOrAndDoNotContain(string property, string filterText, bool expected)
        {
            using (var t = new TestFolder())
            {
                Outlook.MailItem mail = StoreMail(t);
                // A null filter text places no restriction, beside a set one as well.
                var filter = new Filter { Sender = null };
                // The property named in the test row is set by reflection, so one test covers
                // every filter text property.
                typeof(Filter).GetProperty(property).SetValue(filter, filterText);

                Assert.Equal(expected, filter.IsValidMail(mail));
            }
        }

        [Theory]
        [InlineData(FileSizeFilter.ComparisonOperators.None, 0, 0, true)]
        [InlineData(FileSizeFilter.ComparisonOperators.LowerThan, 1024, 0, false)]
        [InlineData(FileSizeFilter.ComparisonOperators.LowerThan, 1025, 0, true)]
        [InlineData(FileSizeFilter.ComparisonOperators.GreaterThan, 1024, 0, false)]
        [InlineData(FileSizeFilter.ComparisonOperators.GreaterThan, 1023, 0, true)]
        [InlineData(FileSizeFilter.ComparisonOperators.Between, 1023, 1025, true)]
        [InlineData(FileSizeFilter.ComparisonOperators.Between, 1024, 2048, false)]
        [InlineData(FileSizeFilter.ComparisonOperators.Between, 0, 1024, false)]
        public void FileSizeBoundsAreExclusive(FileSizeFilter.ComparisonOperators op, double value1, double value2, bool expected)
        {
            using (var t = new TestFolder())
            {
                Outlook.MailItem mail = StoreMail(t);
                var filter = new Filter();
                filter.FileSize.Operator = op;
                filter.FileSize.Value1 = new FileSizeValue() { Value = value1, Unit = FileSizeValue.Units.Byte };
                filter.FileSize.Value2 = new FileSizeValue() { Value = value2, Unit = FileSizeValue.Units.Byte };

                Assert.Equal(expected, filter.IsValidAttachment(mail, mail.Attachments[1]));
            }
        }

        [Theory]
        [InlineData("2024-05-10 00:00:00", true, true)]
        [InlineData("2024-05-09 23:59:59", true, false)]
        [InlineData("2024-05-12 23:59:59.999", true, true)]
        [InlineData("2024-05-13 00:00:00", true, false)]
        [InlineData("2020-01-01 00:00:00", false, true)]
        public void PostProcessingWindowCoversWholeDays(string date, bool limitTimeSpan, bool expected)
        {
            var postProcessing = new PostProcessing()
            {
                LimitTimeSpan = limitTimeSpan,
                DateFrom = new DateTime(2024, 5, 10, 15, 30, 12, 345),
                DateTo = new DateTime(2024, 5, 12, 8, 5, 6, 7),
            };

            Assert.Equal(expected, postProcessing.IsValidDate(DateTime.Parse(date)));
        }

        [Theory]
        [InlineData(PagePrintSettingsRange.PageRanges.AllPages, 3, 4, 5, true, 1, 5)]
        [InlineData(PagePrintSettingsRange.PageRanges.FromTo, 2, 3, 5, true, 2, 3)]
        [InlineData(PagePrintSettingsRange.PageRanges.FromTo, 2, 0, 5, true, 2, 5)]
        [InlineData(PagePrintSettingsRange.PageRanges.FromTo, 4, 9, 5, true, 4, 5)]
        [InlineData(PagePrintSettingsRange.PageRanges.FromTo, 0, 2, 5, true, 1, 2)]
        [InlineData(PagePrintSettingsRange.PageRanges.FromTo, 6, 8, 5, false, 6, 5)]
        public void PageRangeIsCutToTheDocument(PagePrintSettingsRange.PageRanges range, int from, int to, int pageCount, bool expected, int expectedFrom, int expectedTo)
        {
            var pageRange = new PagePrintSettingsRange() { Range = range, FromPage = from, ToPage = to };

            Assert.Equal(expected, pageRange.GetPageRange(pageCount, out int fromPage, out int toPage));
            Assert.Equal((expectedFrom, expectedTo), (fromPage, toPage));
        }

        [Theory]
        [InlineData("2-3", PagePrintSettingsRange.PageRanges.FromTo, 2, 3)]
        [InlineData(" 4 ", PagePrintSettingsRange.PageRanges.FromTo, 4, 4)]
        [InlineData("2-", PagePrintSettingsRange.PageRanges.FromTo, 2, 0)]
        [InlineData("", PagePrintSettingsRange.PageRanges.AllPages, 7, 8)]
        [InlineData("a-3", PagePrintSettingsRange.PageRanges.FromTo, 7, 8)]
        [InlineData("1-2-3", PagePrintSettingsRange.PageRanges.FromTo, 7, 8)]
        public void OlderPageRangeTextIsConverted(string pages, PagePrintSettingsRange.PageRanges expectedRange, int expectedFrom, int expectedTo)
        {
            var pageRange = new PagePrintSettingsRange() { Range = PagePrintSettingsRange.PageRanges.FromTo, FromPage = 7, ToPage = 8, Pages = pages };

            pageRange.UpdateFromPreviousSettings();

            Assert.Equal((expectedRange, expectedFrom, expectedTo), (pageRange.Range, pageRange.FromPage, pageRange.ToPage));
            Assert.Null(pageRange.Pages);
        }
    }
}
