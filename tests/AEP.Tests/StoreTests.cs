/*
 * Tests of the Outlook (O) and Redemption (RDO) code over a file-based mail store of .eml files.
 * Each test builds a fresh store with NewStore, writes mails through TestFolder.Mail and AddMail,
 * and, where a processor reads the profile list, first saves a profile made by NewProfile. The
 * internal processor and post-processor classes are then run by reflection, and the test checks
 * the files in the out folder, the processing records and the store itself. Theories run most
 * cases once per path, so both paths must give the same result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AEPShared;
using AEPShared.Classes;
using MimeKit;
using MimeKit.Cryptography;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using Redemption;
using Xunit;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace AEP.Tests
{
    /// <summary>
    /// The Outlook (O) and Redemption (RDO) paths over the .eml mail store: folder lists, saving
    /// attachments, read state and moves, the catch-up date window, encrypted mail.
    /// </summary>
    public class StoreTests
    {
        /// <summary>
        /// Both APIs address the store folder Mailbox/Inbox by this path; subfolders are appended
        /// with a backslash, as in Inbox + @"\Bills".
        /// </summary>
        private const string Inbox = @"\\Mailbox\Inbox";
        /// <summary>
        /// Attachment content; saved files are compared with it byte for byte.
        /// </summary>
        private static readonly byte[] Pdf = { 0x25, 0x50, 0x44, 0x46, 0x2D, 0x31, 0x2E, 0x34, 0x0A, 0x00, 0xFF };

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void FolderPaths_OutlookAndRedemptionGiveTheSameList(bool includingSubFolders)
        {
            using (var t = NewStore())
            {
                // Bills holds no mail of its own but must still be listed as the parent of 2026;
                // Shared/Inbox is checked by no profile and must never appear.
                foreach (var folder in new[] { "Mailbox/Inbox/Bills/2026", "Mailbox/Inbox/Offers", "Mailbox/Archive", "Shared/Inbox" })
                {
                    Directory.CreateDirectory(Path.Combine(t.Store, folder));
                }
                var profile = NewProfile(t);
                profile.FolderManager.IncludingSubFolders = includingSubFolders;
                // A later profile's folder with subfolders leaves the inbox's setting as it is.
                var archive = NewProfile(t);
                // NewProfile puts the inbox in the list, so replacing entry 0 leaves this profile
                // with the archive alone, subfolders on.
                archive.FolderManager.CheckedFoldersList[0] = @"\\Mailbox\Archive";
                var profiles = new List<Profile> { profile, archive };
                var (app, session) = Sessions();

                var pathsO = SubFolderHelper.GetFolderPathsO(app.GetNamespace("MAPI"), profiles);
                var pathsRDO = SubFolderHelper.GetFolderPathsRDO(session, profiles);

                var expected = includingSubFolders
                    ? new[] { @"\\Mailbox\Archive", Inbox, Inbox + @"\Bills", Inbox + @"\Bills\2026", Inbox + @"\Offers" }
                    : new[] { @"\\Mailbox\Archive", Inbox };
                // The order of the returned paths is not checked, so both lists are sorted
                // ordinally: Archive before Inbox, and Inbox before Inbox\Bills because a prefix
                // sorts first.
                Assert.Equal(expected, pathsO.OrderBy(p => p, StringComparer.Ordinal));
                Assert.Equal(expected, pathsRDO.OrderBy(p => p, StringComparer.Ordinal));
                // No error log file in the app-data folder means neither walk left an error
                // behind.
                Assert.False(File.Exists(AppData.GetAppDataPath(ErrorLog.cFileName)));
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void SaveAttachments_SavesMatchingMailAndSkipsFilteredOne(bool rdo)
        {
            using (var t = NewStore())
            {
                var profile = NewProfile(t);
                profile.Filter.Subject = "Invoice";
                // The profile is in Profiles.json before the ProcessData is created below.
                TestFolder.SaveProfile(profile);
                t.AddMail("Mailbox/Inbox", TestFolder.Mail("Invoice 7", new DateTime(2026, 3, 5, 12, 0, 0), ("invoice.pdf", Pdf)));
                t.AddMail("Mailbox/Inbox", TestFolder.Mail("Newsletter", new DateTime(2026, 3, 6, 12, 0, 0), ("news.pdf", Pdf)));

                var processData = new AEPProcessor.Classes.ProcessData(new Outlook.Application(), new IPCData(), false);
                // Both calls share one ProcessData, so its ProcessedItems collects the results of
                // both runs.
                RunProcessorTask(processData, rdo, "Invoice 7");
                RunProcessorTask(processData, rdo, "Newsletter");

                // The filtered mail ends in NoMatch, which leaves neither a file nor an entry.
                Assert.Equal(new[] { "invoice.pdf" }, Directory.GetFiles(OutDir(t)).Select(Path.GetFileName));
                Assert.Equal(Pdf, File.ReadAllBytes(Path.Combine(OutDir(t), "invoice.pdf")));
                var item = Assert.Single(processData.ProcessedItems.Items);
                Assert.Equal("Invoice 7", item.Subject);
                Assert.Equal(TaskData.TaskProcessStatus.Success, Assert.Single(item.DataListSaveAttachments).ProcessStatus);
            }
        }

        [Theory]
        [InlineData(false, @"\\Mailbox\Done", "Mailbox/Done")]
        [InlineData(true, @"\\Mailbox\Done", "Mailbox/Done")]
        [InlineData(false, @"\\Mailbox\Missing", "Mailbox/Inbox")]
        [InlineData(true, @"\\Mailbox\Missing", "Mailbox/Inbox")]
        public void EmailManager_MarksReadAndMoves(bool rdo, string destination, string expectedFolder)
        {
            using (var t = NewStore())
            {
                Directory.CreateDirectory(Path.Combine(t.Store, "Mailbox", "Done"));
                string file = t.AddMail("Mailbox/Inbox", TestFolder.Mail("Move me", new DateTime(2026, 3, 5, 12, 0, 0)));
                // One manager marks the mail read and moves it; in the last two rows the
                // destination folder does not exist, and the mail is expected to stay in the
                // inbox.
                var managers = new List<EmailManager> { new EmailManager { ReadStateOption = EmailManager.ReadStateOptions.MarkAsRead, MoveEmail = true, MoveDestination = destination } };
                var (app, session) = Sessions();

                if (rdo)
                {
                    // COM item collections are 1-based: Items[1] is the only mail in the inbox.
                    EmailManager.Process((RDOMail)session.GetFolderFromPath(Inbox).Items[1], managers);
                }
                else
                {
                    EmailManager.Process((Outlook.MailItem)OutlookHelper.GetFolderFromPath(app.GetNamespace("MAPI"), Inbox).Items[1], managers);
                }

                // The move keeps the file name; expectedFolder uses '/' and is turned into the
                // platform separator.
                string moved = Path.Combine(t.Store, expectedFolder.Replace('/', Path.DirectorySeparatorChar), Path.GetFileName(file));
                Assert.True(File.Exists(moved), "mail not in " + expectedFolder);
                // Exactly one .eml anywhere in the store shows the mail was moved, not copied.
                Assert.Single(Directory.GetFiles(t.Store, "*.eml", SearchOption.AllDirectories));
                // The test reads the read state from the X-Unread header, where "0" means read.
                Assert.Equal("0", MimeMessage.Load(moved).Headers["X-Unread"]);
            }
        }

        /// <summary>
        /// 5 March and 3 May swap when day and month are swapped: only the March mail lies in the
        /// window, and both paths must take it and nothing else.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void CatchUp_DateWindowSelectsTheSameMailsOnBothPaths(bool rdo)
        {
            using (var t = NewStore())
            {
                var profile = NewProfile(t);
                TestFolder.SaveProfile(profile);
                // From and To are the same day, yet the 23:30 mail is expected, so the window runs
                // to the end of 5 March.
                new CatchUpSettings { ProfileIDs = { profile.Id }, LimitPeriod = true, DateFrom = new DateTime(2026, 3, 5), DateTo = new DateTime(2026, 3, 5) }.Save();
                t.AddMail("Mailbox/Inbox", TestFolder.Mail("March", new DateTime(2026, 3, 5, 12, 0, 0), ("march.pdf", Pdf)));
                t.AddMail("Mailbox/Inbox", TestFolder.Mail("May", new DateTime(2026, 5, 3, 12, 0, 0), ("may.pdf", Pdf)));
                // This mail lies in a subfolder and only counts because NewProfile turns
                // subfolders on.
                t.AddMail("Mailbox/Inbox/Sub", TestFolder.Mail("March late", new DateTime(2026, 3, 5, 23, 30, 0), ("late.pdf", Pdf)));
                t.AddMail("Mailbox/Inbox", TestFolder.Mail("Day after", new DateTime(2026, 3, 6, 12, 0, 0), ("after.pdf", Pdf)));

                var ipcData = new IPCData();
                var processData = new AEPPostProcessor.Classes.ProcessData(new Outlook.Application(), ipcData);
                // RunCatchUp copies these catch-up settings onto the profile before calling the
                // post-processor.
                TestFolder.RunCatchUp(processData, rdo);

                // Two of the four mails: 5 March at 12:00 and at 23:30; 3 May and 6 March fall
                // outside.
                Assert.Equal(2, ipcData.PostProcessTotalCount);
                Assert.Equal(new[] { "March", "March late" }, processData.ProcessedItems.Items.Select(i => i.Subject).OrderBy(s => s));
                Assert.Equal(new[] { "late.pdf", "march.pdf" }, Directory.GetFiles(OutDir(t)).Select(Path.GetFileName).OrderBy(s => s));
            }
        }

        [Fact]
        public void EncryptedMail_AttachmentIsSavedDecrypted()
        {
            using (var t = NewStore())
            {
                var profile = NewProfile(t);
                TestFolder.SaveProfile(profile);
                var message = TestFolder.Mail("Secret", new DateTime(2026, 3, 5, 12, 0, 0), ("secret.pdf", Pdf));
                // An embedded mail in an encrypted one goes through a temporary file, which must not stay.
                ((Multipart)message.Body).Add(new MessagePart { Message = TestFolder.Mail("Inner", new DateTime(2026, 3, 4, 12, 0, 0), ("inner.pdf", Pdf)) });
                // Only files are listed, not folders, so this test's own folder under the temp
                // path does not disturb the comparison at the end.
                string[] tempFiles = Directory.GetFiles(Path.GetTempPath());
                // The private key goes to smime.pfx in the store folder; the returned certificate
                // carries only the public key used to encrypt.
                var certificate = WriteSmimeKey(Path.Combine(t.Store, "smime.pfx"));
                using (var context = new TemporarySecureMimeContext())
                {
                    // The whole body, embedded mail included, becomes one application/pkcs7-mime
                    // part, so the attachments are stored only in encrypted form.
                    message.Body = ApplicationPkcs7Mime.Encrypt(context, new CmsRecipientCollection { new CmsRecipient(certificate) }, message.Body);
                }
                t.AddMail("Mailbox/Inbox", message);

                var processData = new AEPProcessor.Classes.ProcessData(new Outlook.Application(), new IPCData(), false);
                // Redemption is expected to see the stored mail as an RDOEncryptedMessage,
                // confirming the encryption took effect before the task runs.
                Assert.IsType<RDOEncryptedMessage>(processData.Session.GetFolderFromPath(Inbox).Items[1]);
                RunProcessorTask(processData, true, "Secret");

                Assert.Equal(Pdf, File.ReadAllBytes(Path.Combine(OutDir(t), "secret.pdf")));
                Assert.Equal(Pdf, File.ReadAllBytes(Path.Combine(OutDir(t), "inner.pdf")));
                // Equal compares the arrays entry by entry, so any added or removed temp file
                // fails the test.
                Assert.Equal(tempFiles, Directory.GetFiles(Path.GetTempPath()));
            }
        }

        private static TestFolder NewStore()
        {
            var t = new TestFolder();
            // Only ShowMessages is set; WriteOptions reloads the file at once.
            t.WriteOptions("{\"Processing\":{\"ShowMessages\":false}}");
            // The inbox folder exists even in tests that add no mail to it, since every profile
            // from NewProfile checks it.
            Directory.CreateDirectory(Path.Combine(t.Store, "Mailbox", "Inbox"));
            return t;
        }

        /// <summary>
        /// The output folder lies beside the store, not inside it, so saved attachments never turn
        /// up as store folders or mails.
        /// </summary>
        private static string OutDir(TestFolder t) => Path.Combine(t.Root, "out");

        private static Profile NewProfile(TestFolder t)
        {
            // Not saved here: tests that run a processor call TestFolder.SaveProfile, while the
            // folder-path test hands the profiles over directly.
            var profile = new Profile { Name = "Test", TaskType = AEPShared.Task.Types.SaveAttachments };
            profile.FolderManager.CheckedFoldersList.Add(Inbox);
            profile.FolderManager.IncludingSubFolders = true;
            profile.TaskSaveAttachments.StorageManager.StoragePath = OutDir(t);
            return profile;
        }

        private static (Outlook.Application, RDOSession) Sessions()
        {
            var app = new Outlook.Application();
            var session = RedemptionLoader.new_RDOSession();
            // Giving the RDO session Outlook's MAPI object makes both objects work on the same
            // session, so both paths see the same store.
            session.MAPIOBJECT = app.Session.MAPIOBJECT;
            return (app, session);
        }

        /// <summary>
        /// AEPProcessor's TaskSaveAttachmentsO/RDO are internal: they are created and called
        /// by name, as ProcessorO/ProcessorRDO.ProcessItemById call them for a received item.
        /// </summary>
        private static void RunProcessorTask(AEPProcessor.Classes.ProcessData processData, bool rdo, string subject)
        {
            var folder = processData.Session.GetFolderFromPath(Inbox);
            // The EntryID is looked up through Redemption on either path; Single needs the subject
            // to be unique in the inbox.
            string id = folder.Items.Cast<RDOMail>().Single(m => m.Subject == subject).EntryID;
            var receivedItem = new ReceivedItem { Id = id, FolderPath = Inbox, Subject = subject };
            // The second argument makes GetType throw if the class is missing rather than return
            // null.
            var type = typeof(AEPProcessor.Classes.ProcessData).Assembly.GetType("AEPProcessor.Classes.TaskSaveAttachments" + (rdo ? "RDO" : "O"), true);
            object task = Activator.CreateInstance(type, processData);
            // The RDO task takes the RDO message and the received item; the O task takes the
            // Outlook application, the Outlook item and the received item.
            object[] args = rdo
                ? new object[] { processData.Session.GetMessageFromID(id), receivedItem }
                : new object[] { processData.OutlookApplication, processData.OutlookNameSpace.GetItemFromID(id), receivedItem };
            // Exceptions thrown inside ProcessItem arrive wrapped in a TargetInvocationException.
            type.GetMethod("ProcessItem").Invoke(task, args);
        }

        /// <summary>
        /// A self-signed certificate for ben@example.com; its key goes password-less into the
        /// store's smime.pfx. Made with BouncyCastle: Mono's CertificateRequest throws
        /// PlatformNotSupportedException.
        /// </summary>
        private static X509Certificate WriteSmimeKey(string pfxPath)
        {
            var generator = new RsaKeyPairGenerator();
            generator.Init(new KeyGenerationParameters(new SecureRandom(), 2048));
            AsymmetricCipherKeyPair keys = generator.GenerateKeyPair();
            var name = new X509Name("CN=Ben Receiver, E=ben@example.com");
            var builder = new X509V3CertificateGenerator();
            // The serial comes from the current ticks, so each run gets a new one.
            builder.SetSerialNumber(BigInteger.ValueOf(DateTime.Now.Ticks));
            // Issuer and subject are the same name, and the certificate is signed with its own
            // private key.
            builder.SetIssuerDN(name);
            builder.SetSubjectDN(name);
            // Starting a day back makes the certificate valid as soon as it is created.
            builder.SetNotBefore(DateTime.UtcNow.AddDays(-1));
            builder.SetNotAfter(DateTime.UtcNow.AddYears(1));
            builder.SetPublicKey(keys.Public);
            X509Certificate certificate = builder.Generate(new Asn1SignatureFactory("SHA256WITHRSA", keys.Private));

            Pkcs12Store store = new Pkcs12StoreBuilder().Build();
            store.SetKeyEntry("ben", new AsymmetricKeyEntry(keys.Private), new[] { new X509CertificateEntry(certificate) });
            using (var stream = File.Create(pfxPath))
            {
                store.Save(stream, new char[0], new SecureRandom());
            }
            return certificate;
        }
    }
}
