/*
 * End-to-end tests that drive the processor the way the main program does. Each test builds a
 * temporary TestFolder, writes options, puts MIME mails into the store and saves a profile. It
 * then records the inbox's mails as received items and invokes the internal Processor's
 * ProcessItems by reflection. Results are read back from the output folder, the store's files, the
 * error log and the records the processor keeps. Most cases run twice, with UseRedemption off and
 * on, so each expectation is checked under both settings. Mails and profiles must exist before
 * Run, because Receive reads the inbox at the moment it is called.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using AEPProcessor.Classes;
using AEPShared;
using AEPShared.Classes;
using MimeKit;
using Xunit;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace AEP.Tests
{
    /// <summary>
    /// AEPProcessor's jobs run as frmMain runs them: profiles, options and received items on disk,
    /// then one Processor pass over the mail store.
    /// </summary>
    public class ProcessorTests
    {
        /// <summary>
        /// Store path of the inbox as the shared classes take it. The same string goes into the
        /// profile's checked folders and each ReceivedItem.FolderPath, and the test reads it back
        /// as the KnownItems folder key.
        /// </summary>
        private const string Inbox = @"\\Mailbox\Inbox";

        /// <summary>
        /// Writes a fresh options file for one test. The notifications text is spliced in just
        /// before the final brace of the top-level object, so a caller that passes it must start it
        /// with a comma, as the SMTP test does. ShowMessages is off and PauseInMs is 10.
        /// </summary>
        private static TestFolder NewRun(bool useRedemption, string notifications = "")
        {
            var t = new TestFolder();
            t.WriteOptions("{\"Outlook\":{\"UseOwnOutlookInstance\":true,\"UseRedemption\":" + (useRedemption ? "true" : "false")
                + "},\"Processing\":{\"ShowMessages\":false,\"PauseInMs\":10,\"LogErrors\":true}" + notifications + "}");
            return t;
        }

        /// <summary>
        /// Builds a path below &lt;root&gt;/out. Tests use it both to set storage paths and to look
        /// for results, so the two always agree. With no parts it gives the output folder itself.
        /// </summary>
        private static string Out(TestFolder t, params string[] parts)
        {
            return Path.Combine(new[] { t.Root, "out" }.Concat(parts).ToArray());
        }

        /// <summary>A saving profile on the inbox, stored with Profiles as the main program does.</summary>
        private static Profile AddProfile(TestFolder t, AEPShared.Task.Types type, Action<Profile> setup = null)
        {
            // The name is "P" plus the task type, for example "PSaveAttachments".
            var profile = new Profile { Name = "P" + type, TaskType = type };
            profile.FolderManager.CheckedFoldersList.Add(Inbox);
            // Both task storage paths point at the output folder, so either task type writes there
            // unless setup changes it.
            profile.TaskSaveAttachments.StorageManager.StoragePath = Out(t);
            profile.TaskSaveEmails.StorageManager.StoragePath = Out(t);
            // Setup runs before SaveProfile, so its changes are the ones stored.
            setup?.Invoke(profile);
            return TestFolder.SaveProfile(profile);
        }

        /// <summary>The inbox's mails as the main program hands them over (Id = EntryID).</summary>
        private static void Receive(DateTime detected)
        {
            // Reads the inbox at call time, so only mails added before this call become received
            // items.
            var nameSpace = new Outlook.Application().GetNamespace("MAPI");
            Outlook.Items items = OutlookHelper.GetFolderFromPath(nameSpace, Inbox).Items;
            var receivedItems = ReceivedItems.Load(false);
            // Replaces the loaded list instead of appending to it. A second Receive therefore
            // drops anything added by hand earlier, which the records test relies on.
            receivedItems.Items = new List<ReceivedItem>();
            // Outlook item collections are 1-based, so the loop runs from 1 to Count inclusive.
            for (int i = 1; i <= items.Count; i++)
            {
                var mail = (Outlook.MailItem)items[i];
                // DetectedDate comes from the caller, so a test can place the detection before or
                // after a profile was created.
                receivedItems.Items.Add(new ReceivedItem { Id = mail.EntryID, FolderPath = Inbox, ReceivedDate = mail.ReceivedTime, Subject = mail.Subject, DetectedDate = detected });
            }
            receivedItems.Save();
        }

        /// <summary>One pass as frmMain.CheckForNewEmails makes it (Processor is internal).</summary>
        private static void Run()
        {
            Receive(DateTime.Now);
            RunReceived();
        }

        private static void RunReceived()
        {
            // Reload makes the processor see the options file that NewRun wrote for this test.
            Options.Instance.Reload();
            // The Processor type is looked up by name in the assembly that holds ProcessData and
            // created through Activator, because it cannot be named from here.
            Type type = typeof(ProcessData).Assembly.GetType("AEPProcessor.Classes.Processor");
            object processor = Activator.CreateInstance(type, new Outlook.Application(), new IPCData(), false);
            type.GetMethod("ProcessItems").Invoke(processor, null);
        }

        private static string ErrorLogText()
        {
            string file = AppData.GetAppDataPath(ErrorLog.cFileName);
            // Returns "" when no log file exists, so Assert.Equal("", ErrorLogText()) means that
            // nothing was logged. As an assertion message it shows whatever errors the pass
            // logged.
            return File.Exists(file) ? File.ReadAllText(file) : "";
        }

        private static MimeMessage MailWithEmbedded(string subject)
        {
            // The outer mail carries a PDF and a text file. The ".pdf" filter in the test below
            // selects only the PDF.
            MimeMessage message = TestFolder.Mail(subject, DateTime.Now.AddMinutes(-5),
                ("invoice.pdf", Encoding.ASCII.GetBytes("%PDF-1.4 invoice")), ("notes.txt", Encoding.ASCII.GetBytes("notes")));
            // The inner mail has its own subject, date and PDF. That lets the test tell apart
            // placeholders filled from the outer mail and from the inner one.
            MimeMessage inner = TestFolder.Mail("Inner mail", DateTime.Now.AddDays(-1), ("inner.pdf", Encoding.ASCII.GetBytes("%PDF-1.4 inner")));
            // The cast expects TestFolder.Mail to build a multipart body when attachments are
            // given. Any other body would throw InvalidCastException here.
            var mixed = (Multipart)message.Body;
            // The inner mail is appended as a message/rfc822 part marked as an attachment, so it
            // arrives in the store as an embedded mail.
            mixed.Add(new MessagePart { Message = inner, ContentDisposition = new ContentDisposition(ContentDisposition.Attachment) });
            return message;
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void SaveAttachments_MatchingAndEmbeddedAttachmentsLandWhereTheStorageManagerSays(bool useRedemption)
        {
            using (var t = NewRun(useRedemption))
            {
                t.AddMail("Mailbox/Inbox", MailWithEmbedded("Order 17"));
                AddProfile(t, AEPShared.Task.Types.SaveAttachments, p =>
                {
                    p.Filter.Filename = ".pdf";
                    // <Subject> in the storage path decides which folder each PDF lands in.
                    p.TaskSaveAttachments.StorageManager.StoragePath = Out(t, "<Subject>");
                });

                Run();

                Assert.Equal("%PDF-1.4 invoice", File.ReadAllText(Out(t, "Order 17", "invoice.pdf")));
                // The embedded mail's placeholders take its own values.
                Assert.Equal("%PDF-1.4 inner", File.ReadAllText(Out(t, "Inner mail", "inner.pdf")));
                // Exactly two files are expected: the outer and inner PDFs. notes.txt fails the
                // ".pdf" filter and the inner mail itself is not saved.
                Assert.Equal(2, Directory.GetFiles(Out(t), "*", SearchOption.AllDirectories).Length);
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void SaveAllAttachments_PutsEveryAttachmentIntoTheFolderOfTheFirstMatch(bool useRedemption)
        {
            using (var t = NewRun(useRedemption))
            {
                t.AddMail("Mailbox/Inbox", TestFolder.Mail("Order 18", DateTime.Now.AddMinutes(-5),
                    ("invoice.pdf", new byte[] { 1, 2, 3 }), ("notes.txt", new byte[] { 4, 5 })));
                AddProfile(t, AEPShared.Task.Types.SaveAttachments, p =>
                {
                    p.Filter.Filename = ".pdf";
                    // <FileNamePartL{0,3}> takes three characters from index 0 of "invoice.pdf",
                    // which gives the folder "inv".
                    p.TaskSaveAttachments.StorageManager.StoragePath = Out(t, "<FileNamePartL{0,3}>");
                    // With SaveAllAttachments, notes.txt is saved too, although only invoice.pdf
                    // matches the filter. It goes to the folder resolved for that first match.
                    p.TaskSaveAttachments.StorageManager.SaveAllAttachments = true;
                });

                Run();

                Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Out(t, "inv", "invoice.pdf")));
                Assert.Equal(new byte[] { 4, 5 }, File.ReadAllBytes(Out(t, "inv", "notes.txt")));
                // A single subfolder proves that notes.txt did not get a folder resolved from its
                // own name ("not").
                Assert.Single(Directory.GetDirectories(Out(t)));
            }
        }

        /// <summary>
        /// Each row gives a save format, the file extension the test expects and the UseRedemption
        /// value. olOriginal is expected to produce a ".txt" file.
        /// </summary>
        [Theory]
        [InlineData(TaskSaveEmails.FileTypes.olMSG, ".msg", false)]
        [InlineData(TaskSaveEmails.FileTypes.olMSGUnicode, ".msg", true)]
        [InlineData(TaskSaveEmails.FileTypes.olMSGEncryptionRetained, ".msg", false)]
        [InlineData(TaskSaveEmails.FileTypes.olMSGUnicodeEncryptionRetained, ".msg", true)]
        [InlineData(TaskSaveEmails.FileTypes.olTXT, ".txt", false)]
        [InlineData(TaskSaveEmails.FileTypes.olTXT, ".txt", true)]
        [InlineData(TaskSaveEmails.FileTypes.olRTF, ".rtf", false)]
        [InlineData(TaskSaveEmails.FileTypes.olRTF, ".rtf", true)]
        [InlineData(TaskSaveEmails.FileTypes.olDoc, ".doc", false)]
        [InlineData(TaskSaveEmails.FileTypes.olDoc, ".doc", true)]
        [InlineData(TaskSaveEmails.FileTypes.olHTML, ".html", false)]
        [InlineData(TaskSaveEmails.FileTypes.olHTML, ".html", true)]
        [InlineData(TaskSaveEmails.FileTypes.olMHTML, ".mht", false)]
        [InlineData(TaskSaveEmails.FileTypes.olMHTML, ".mht", true)]
        [InlineData(TaskSaveEmails.FileTypes.olTemplate, ".oft", false)]
        [InlineData(TaskSaveEmails.FileTypes.olTemplate, ".oft", true)]
        [InlineData(TaskSaveEmails.FileTypes.olOriginal, ".txt", false)]
        [InlineData(TaskSaveEmails.FileTypes.olOriginal, ".txt", true)]
        public void SaveEmailContent_WritesTheFileTypeAsked(TaskSaveEmails.FileTypes fileType, string extension, bool useRedemption)
        {
            using (var t = NewRun(useRedemption))
            {
                t.AddMail("Mailbox/Inbox", TestFolder.Mail("Quarterly report", DateTime.Now.AddMinutes(-5)));
                AddProfile(t, AEPShared.Task.Types.SaveEmailContent, p => p.TaskSaveEmails.FileType = fileType);

                Run();

                string file = Out(t, "Quarterly report" + extension);
                // The error log is the failure message, so a failed save shows its logged cause.
                Assert.True(File.Exists(file), ErrorLogText());
                // The test mail's body text is expected in every format, including the MSG
                // variants, which are read here as text.
                Assert.Contains("Body of Quarterly report", File.ReadAllText(file));
            }
        }

        /// <summary>
        /// Only the NoChange rows also move the mail, so move and read-state changes are each
        /// checked on their own.
        /// </summary>
        [Theory]
        [InlineData(EmailManager.ReadStateOptions.MarkAsRead, false, false)]
        [InlineData(EmailManager.ReadStateOptions.MarkAsRead, false, true)]
        [InlineData(EmailManager.ReadStateOptions.MarkAsReadSuppressReceipt, false, false)]
        [InlineData(EmailManager.ReadStateOptions.MarkAsReadSuppressReceipt, false, true)]
        [InlineData(EmailManager.ReadStateOptions.NoChange, true, false)]
        [InlineData(EmailManager.ReadStateOptions.NoChange, true, true)]
        public void EmailActions_RunAfterACleanSave(EmailManager.ReadStateOptions readState, bool move, bool useRedemption)
        {
            using (var t = NewRun(useRedemption))
            {
                string file = t.AddMail("Mailbox/Inbox", TestFolder.Mail("Order 19", DateTime.Now.AddMinutes(-5), ("a.pdf", new byte[] { 1 })));
                // The move destination must exist in the store before the pass.
                Directory.CreateDirectory(Path.Combine(t.Store, "Mailbox", "Done"));
                AddProfile(t, AEPShared.Task.Types.SaveAttachments, p =>
                {
                    p.EmailManager.ReadStateOption = readState;
                    p.EmailManager.MoveEmail = move;
                    p.EmailManager.MoveDestination = @"\\Mailbox\Done";
                });

                Run();

                // A moved mail is expected to keep its file name in the destination folder.
                string moved = Path.Combine(t.Store, "Mailbox", "Done", Path.GetFileName(file));
                Assert.Equal(move, File.Exists(moved));
                Assert.Equal(!move, File.Exists(file));
                // The store keeps read state in an X-Unread header. A mail left in place is
                // expected to carry "0" after either mark-as-read option. The moved mail, whose
                // read state was left unchanged, is expected to have no such header.
                Assert.Equal(move ? null : "0", MimeMessage.Load(move ? moved : file).Headers["X-Unread"]);
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void EmailActions_AreHeldBackWhenASaveFails(bool useRedemption)
        {
            using (var t = NewRun(useRedemption))
            {
                string file = t.AddMail("Mailbox/Inbox", TestFolder.Mail("Order 20", DateTime.Now.AddMinutes(-5), ("a.pdf", new byte[] { 1 })));
                Directory.CreateDirectory(Path.Combine(t.Store, "Mailbox", "Done"));
                // A plain file named "blocker" makes any folder path below it impossible to
                // create, so the attachment save fails.
                File.WriteAllText(Path.Combine(t.Root, "blocker"), "");
                AddProfile(t, AEPShared.Task.Types.SaveAttachments, p =>
                {
                    // A folder below a plain file can't be created.
                    p.TaskSaveAttachments.StorageManager.StoragePath = Path.Combine(t.Root, "blocker", "sub");
                    p.EmailManager.ReadStateOption = EmailManager.ReadStateOptions.MarkAsRead;
                    p.EmailManager.MoveEmail = true;
                    p.EmailManager.MoveDestination = @"\\Mailbox\Done";
                });

                Run();

                // After the failed save, the mail stays in the inbox and gets no X-Unread header,
                // so neither the move nor the mark-as-read ran.
                Assert.True(File.Exists(file));
                Assert.Null(MimeMessage.Load(file).Headers["X-Unread"]);
            }
        }

        [Fact]
        public void Notification_PlaysTheSoundOfTheProfile()
        {
            using (var t = NewRun(false))
            {
                // 0.8 s of silence, 8 kHz mono 8 bit.
                string wav = Path.Combine(t.Root, "done.wav");
                // 0.8 s at 8000 samples per second is 6400 one-byte samples.
                int samples = 6400;
                using (var writer = new BinaryWriter(File.Create(wav)))
                {
                    // This is a standard RIFF/WAVE header. The RIFF size is 36 + samples: the
                    // 4-byte "WAVE" tag, the 24-byte fmt chunk and the 8-byte data chunk header
                    // come before the samples.
                    writer.Write(Encoding.ASCII.GetBytes("RIFF")); writer.Write(36 + samples); writer.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
                    // Fmt chunk size 16, format 1 (PCM), 1 channel, 8000 Hz, byte rate 8000 (8000
                    // × 1 channel × 1 byte), block align 1, 8 bits per sample.
                    writer.Write(16); writer.Write((short)1); writer.Write((short)1); writer.Write(8000); writer.Write(8000); writer.Write((short)1); writer.Write((short)8);
                    // Unsigned 8-bit PCM centres on 128, so every sample is silence.
                    writer.Write(Encoding.ASCII.GetBytes("data")); writer.Write(samples); writer.Write(Enumerable.Repeat((byte)128, samples).ToArray());
                }
                t.AddMail("Mailbox/Inbox", TestFolder.Mail("Order 21", DateTime.Now.AddMinutes(-5), ("a.pdf", new byte[] { 1 })));
                AddProfile(t, AEPShared.Task.Types.SaveAttachments, p =>
                {
                    p.Notification.PlaySound = true;
                    p.Notification.SoundFilename = wav;
                });

                // ALSA's default device writes what it plays into a file for this test.
                string played = Path.Combine(t.Root, "played.raw");
                string alsaConfig = Path.Combine(t.Root, "asound.conf");
                // The default PCM becomes a file plugin that writes raw audio to played.raw and
                // passes it on to a null device. Playback leaves a file and makes no sound.
                File.WriteAllText(alsaConfig, "pcm.!default { type file slave.pcm \"quiet\" file \"" + played + "\" format \"raw\" }\npcm.quiet { type null }\n");
                // The previous value is saved so that the finally block can restore it, even if
                // Run throws, and later tests see the usual ALSA setup.
                string oldConfig = Environment.GetEnvironmentVariable("ALSA_CONFIG_PATH");
                Environment.SetEnvironmentVariable("ALSA_CONFIG_PATH", alsaConfig);
                try
                {
                    Run();
                }
                finally
                {
                    Environment.SetEnvironmentVariable("ALSA_CONFIG_PATH", oldConfig);
                }

                Assert.True(File.Exists(Out(t, "a.pdf")));
                Assert.Equal("", ErrorLogText());
                // More than samples / 2 (3200) bytes must have reached the file. Playback needs to
                // have got well into the sound but need not be complete.
                Assert.True(File.Exists(played) && new FileInfo(played).Length > samples / 2, ErrorLogText());
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void Notification_MailGoesOutThroughOutlook(bool useRedemption)
        {
            using (var t = NewRun(useRedemption))
            {
                t.AddMail("Mailbox/Inbox", TestFolder.Mail("Order 22", DateTime.Now.AddMinutes(-5), ("a.pdf", new byte[] { 1 })));
                AddProfile(t, AEPShared.Task.Types.SaveAttachments, p =>
                {
                    p.Notification.NotifyOnSuccess = true;
                    // The comma-separated list is expected to become two To addresses, in the same
                    // order.
                    p.Notification.Recipients = "boss@example.com,office@example.com";
                });

                Run();

                // Single() expects exactly one mail in the store's Sent Items folder.
                MimeMessage sent = MimeMessage.Load(Directory.GetFiles(Path.Combine(t.Store, "Mailbox", "Sent Items")).Single());
                Assert.Equal(new[] { "boss@example.com", "office@example.com" }, sent.To.Mailboxes.Select(m => m.Address));
                Assert.StartsWith("AEP-Status: ", sent.Subject);
                Assert.Contains("Order 22", sent.TextBody);
            }
        }

        [Fact]
        public void Notification_MailGoesOutThroughSmtpForACustomAccount()
        {
            // Port 0 lets the system choose a free loopback port. The chosen port is read back and
            // written into the notification options.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            string received = null;
            // The server thread is a background thread, so a session that never ends does not keep
            // the test process alive. Its result is only read after Join.
            var server = new Thread(() => received = ServeOneSmtpSession(listener)) { IsBackground = true };
            server.Start();
            try
            {
                // The notifications JSON starts with a comma because NewRun splices it into the
                // options object. The custom account points at the local test server, and UserName
                // is expected to appear as the envelope sender.
                using (var t = NewRun(false, ",\"Notifications\":{\"AccountType\":\"Custom\",\"Host\":\"127.0.0.1\",\"Port\":" + port + ",\"UserName\":\"aep@example.org\"}"))
                {
                    t.AddMail("Mailbox/Inbox", TestFolder.Mail("Order 23", DateTime.Now.AddMinutes(-5), ("a.pdf", new byte[] { 1 })));
                    AddProfile(t, AEPShared.Task.Types.SaveAttachments, p =>
                    {
                        p.Notification.NotifyOnSuccess = true;
                        p.Notification.Recipients = "boss@example.com";
                    });

                    Run();

                    // This waits up to 10 s for the server to finish one session.
                    Assert.True(server.Join(10000), "no SMTP session");
                    Assert.Contains("MAIL FROM:<aep@example.org>", received);
                    Assert.Contains("RCPT TO:<boss@example.com>", received);
                    Assert.Contains("Subject: AEP-Status: ", received);
                    // With a custom account the notification is expected to go out only through
                    // SMTP, so no Sent Items folder is created in the store.
                    Assert.False(Directory.Exists(Path.Combine(t.Store, "Mailbox", "Sent Items")));
                }
            }
            finally
            {
                // Stop releases the port and also ends an AcceptTcpClient that never got a client.
                listener.Stop();
            }
        }

        /// <summary>Minimal SMTP: accepts one mail and gives the whole dialogue.</summary>
        private static string ServeOneSmtpSession(TcpListener listener)
        {
            // The log records each client line in its original case, including the message lines
            // after DATA but not the lone "." that ends them.
            var log = new StringBuilder();
            using (TcpClient client = listener.AcceptTcpClient())
            using (NetworkStream stream = client.GetStream())
            using (var reader = new StreamReader(stream, Encoding.ASCII))
            using (var writer = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true })
            {
                writer.WriteLine("220 localhost ESMTP");
                string line;
                // The loop also ends when the client closes the connection, because ReadLine then
                // returns null.
                while ((line = reader.ReadLine()) != null)
                {
                    log.AppendLine(line);
                    // Commands are upper-cased only for matching, so "data" or "quit" are
                    // recognised. The log keeps the text as sent.
                    string command = line.ToUpperInvariant();
                    if (command.StartsWith("DATA"))
                    {
                        writer.WriteLine("354 go ahead");
                        // The message body ends at a line holding only ".". The reply 250 follows
                        // that line.
                        while ((line = reader.ReadLine()) != null && line != ".")
                        {
                            log.AppendLine(line);
                        }
                        writer.WriteLine("250 queued");
                    }
                    else if (command.StartsWith("QUIT"))
                    {
                        writer.WriteLine("221 bye");
                        break;
                    }
                    else
                    {
                        // The EHLO reply is a single 250 line that lists no extensions. Every
                        // other command gets a plain "250 ok".
                        writer.WriteLine(command.StartsWith("EHLO") ? "250 localhost" : "250 ok");
                    }
                }
            }
            return log.ToString();
        }

        [Fact]
        public void ExecutionManager_RunsTheProgramOnTheSavedFile()
        {
            using (var t = NewRun(false))
            {
                string marker = Path.Combine(t.Root, "marker");
                string script = Path.Combine(t.Root, "run.sh");
                // The script writes its first argument to the marker with printf, adding no
                // newline. The marker then holds exactly the argument the program received.
                File.WriteAllText(script, "printf '%s' \"$1\" > '" + marker + "'\n");
                t.AddMail("Mailbox/Inbox", TestFolder.Mail("Order 24", DateTime.Now.AddMinutes(-5), ("a.pdf", new byte[] { 1 })));
                AddProfile(t, AEPShared.Task.Types.SaveAttachments, p =>
                {
                    p.TaskSaveAttachments.ExecutionManager.RunProgram = true;
                    p.TaskSaveAttachments.ExecutionManager.ProgramPath = "/bin/sh";
                    // Only the quoted script path is configured. The assertion expects the saved
                    // file's path to reach the script as its first argument.
                    p.TaskSaveAttachments.ExecutionManager.Arguments = "\"" + script + "\"";
                });

                Run();

                // This polls for up to 100 × 100 ms = 10 s, since the pass may return before the
                // started program has written the marker.
                for (int i = 0; i < 100 && !File.Exists(marker); i++)
                {
                    Thread.Sleep(100);
                }
                // The shell's redirection creates the marker before printf writes to it. The extra
                // pause lets the content arrive after the file appears.
                Thread.Sleep(100);
                Assert.Equal(Out(t, "a.pdf"), File.ReadAllText(marker));
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void Records_AreWrittenAndAKnownMailIsNotProcessedTwice(bool useRedemption)
        {
            using (var t = NewRun(useRedemption))
            {
                DateTime start = DateTime.Now;
                string file = t.AddMail("Mailbox/Inbox", TestFolder.Mail("Order 25", DateTime.Now.AddMinutes(-5), ("a.pdf", new byte[] { 1 })));
                Profile profile = AddProfile(t, AEPShared.Task.Types.SaveAttachments);
                // The real mail is made a received item first, then a fake entry is appended after
                // it.
                Receive(DateTime.Now);
                // Handled after the order and not found in this pass: it must not be marked as known.
                var receivedItems = ReceivedItems.Load(false);
                // This ID matches no mail in the store, so the pass cannot find it.
                receivedItems.Items.Add(new ReceivedItem { Id = "0000MISSING", FolderPath = Inbox, ReceivedDate = DateTime.Now, DetectedDate = DateTime.Now });
                receivedItems.Save();

                // The first pass handles the real mail and the unknown entry.
                RunReceived();
                // Run rebuilds the received list with only the real mail and processes again. The
                // single saved file then shows the already-known mail was not saved a second time.
                Run();

                Assert.Single(Directory.GetFiles(Out(t)));
                string entryId = ReceivedItems.Load(false).Items.Single().Id;
                // KnownItems is expected to hold only the real mail's EntryID for the inbox,
                // marked ProcessedRegularly; the missing ID is not added.
                var known = Assert.Single(KnownItems.Load().Folders[Inbox]);
                Assert.Equal(entryId, known.Key);
                Assert.Equal(KnownItems.ProcessStates.ProcessedRegularly, known.Value);
                ProcessedItem processed = ProcessedItems.Load(false, ProcessedItem.ItemProcessType.Regular).Items.Single();
                Assert.Equal("Order 25", processed.Subject);
                // start was taken before any setup, so the profile status must have been updated
                // during the test.
                Assert.True(ProfileStatusses.Load().Dict[profile.Id].LastApplicationTime >= start);
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void AProfileCreatedAfterTheMailWasDetected_IsSkipped(bool useRedemption)
        {
            using (var t = NewRun(useRedemption))
            {
                t.AddMail("Mailbox/Inbox", TestFolder.Mail("Order 26", DateTime.Now.AddMinutes(-5), ("a.pdf", new byte[] { 1 })));
                // The detection time is set one second before the profile exists.
                Receive(DateTime.Now.AddSeconds(-1));
                AddProfile(t, AEPShared.Task.Types.SaveAttachments);

                RunReceived();

                // The profile is newer than the detection, so nothing is saved and the output
                // folder is never created.
                Assert.False(Directory.Exists(Out(t)));
            }
        }
    }
}
