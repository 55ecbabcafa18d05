/*
 * A disposable per-test environment: the constructor makes a unique folder under the temp path,
 * points XDG_CONFIG_HOME and AEP_MAILSTORE at it and reloads the Options singleton, and Dispose
 * deletes the folder. Since the variables and Options.Instance are shared by the whole process,
 * test parallelization is disabled for the assembly. The static helpers build test mails, add
 * profiles to Profiles.json and drive the catch-up post-processor by reflection.
 */
using System;
using System.IO;
using System.Linq;
using AEPShared;
using MimeKit;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AEP.Tests
{
    /// <summary>
    /// A temporary app-data folder and mail store for one test: the real ones are never touched.
    /// </summary>
    public sealed class TestFolder : IDisposable
    {
        public string Root { get; }
        /// <summary>
        /// The mail store, also handed to the code under test through AEP_MAILSTORE.
        /// </summary>
        public string Store => Path.Combine(Root, "store");

        public TestFolder()
        {
            // "N" gives the GUID as 32 hex digits without hyphens, so each test gets its own root.
            Root = Path.Combine(Path.GetTempPath(), "aep-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Store);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Root, "config"));
            Environment.SetEnvironmentVariable("AEP_MAILSTORE", Store);
            // The variables are set first, so the app-data directory created here and the Options
            // reload reflect this test's folder rather than the previous one's.
            Directory.CreateDirectory(AppData.GetAppDataDirectory());
            Options.Instance.Reload();
        }

        /// <summary>Writes Options.json and reloads it.</summary>
        public void WriteOptions(string json)
        {
            File.WriteAllText(AppData.GetAppDataPath("Options.json"), json);
            Options.Instance.Reload();
        }

        /// <summary>Puts a mail into a store folder such as "Mailbox/Inbox" and returns its file.</summary>
        public string AddMail(string folder, MimeMessage message)
        {
            var dir = Path.Combine(Store, folder.Replace('/', Path.DirectorySeparatorChar));
            Directory.CreateDirectory(dir);
            var file = Path.Combine(dir, Guid.NewGuid().ToString("N") + ".eml");
            message.WriteTo(file);
            return file;
        }

        /// <summary>Adds the profile to Profiles.json as the main program does.</summary>
        public static Profile SaveProfile(Profile profile)
        {
            // Loads what is already stored and appends to it, so profiles saved earlier in the
            // same test stay.
            Profiles profiles = Profiles.Load();
            profiles.Add(profile);
            profiles.Save();
            return profile;
        }

        /// <summary>
        /// PostProcessor.ProcessItems ends the process (Environment.Exit), so this does its
        /// steps up to that point and runs the internal PostProcessorO/PostProcessorRDO by name.
        /// </summary>
        public static void RunCatchUp(AEPPostProcessor.Classes.ProcessData processData, bool rdo)
        {
            // First throws if no stored profile has one of the catch-up ids.
            Profile profile = Profiles.Load().List.First(p => processData.CatchUpSettings.ProfileIDs.Contains(p.Id));
            profile.PostProcessing.Active = true;
            profile.PostProcessing.LimitTimeSpan = processData.CatchUpSettings.LimitPeriod;
            profile.PostProcessing.DateFrom = processData.CatchUpSettings.DateFrom;
            profile.PostProcessing.DateTo = processData.CatchUpSettings.DateTo;
            // The two class names differ in namespace as well and are used as they stand.
            var type = typeof(AEPPostProcessor.Classes.ProcessData).Assembly.GetType(rdo ? "AEPPostProcessor.Classes.PostProcessorRDO" : "AEPPostProcessor.PostProcessorO", true);
            type.GetMethod("ProcessItems").Invoke(Activator.CreateInstance(type, processData), new object[] { profile });
        }

        public static MimeMessage Mail(string subject, DateTime date, params (string name, byte[] data)[] attachments)
        {
            var message = new MimeMessage();
            message.From.Add(new MailboxAddress("Anna Sender", "anna@example.org"));
            message.To.Add(new MailboxAddress("Ben Receiver", "ben@example.com"));
            message.Subject = subject;
            message.Date = date;
            // Every mail gets a fresh Message-Id.
            message.MessageId = MimeKit.Utils.MimeUtils.GenerateMessageId();
            var builder = new BodyBuilder { TextBody = "Body of " + subject };
            foreach (var (name, data) in attachments)
            {
                builder.Attachments.Add(name, data);
            }
            // With no attachments the body is a single text part; with any, a multipart, which the
            // encrypted-mail test relies on.
            message.Body = builder.ToMessageBody();
            return message;
        }

        public void Dispose()
        {
            // Only IO and access errors are swallowed, so a file still in use does not fail the
            // test; other exceptions still propagate.
            try { Directory.Delete(Root, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
        }
    }
}
