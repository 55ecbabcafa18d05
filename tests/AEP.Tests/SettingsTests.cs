/*
 * Tests for the settings layer: each file-backed settings class is saved inside a TestFolder and
 * read back with its static Load or with Reload, the SMTP password is encrypted and decrypted in
 * memory, profile copies get numbered names and ids, and a licence file is parsed. The tests share
 * Options.Instance and the environment variables TestFolder sets, which is why parallel runs are
 * turned off for the assembly.
 */
using System;
using System.IO;
using System.Linq;
using AEPShared;
using AEPShared.Classes.Options;
using Xunit;

namespace AEP.Tests
{
    /// <summary>
    /// The settings files in the app-data folder, the stored SMTP password, profile copies and the
    /// licence check.
    /// </summary>
    public class SettingsTests
    {
        [Fact]
        public void SettingsFilesRoundTripThroughTheAppDataFolder()
        {
            // The TestFolder lives for the whole test, so every save and load below uses its
            // folder, which is deleted at the end.
            using (var t = new TestFolder())
            {
                var profiles = new Profiles();
                profiles.Add(new Profile() { Name = "Beta", TaskType = AEPShared.Task.Types.Print });
                profiles.Add(new Profile() { Name = "Alpha" });
                profiles.List[0].TaskPrint.AttachmentPrintSettings.PageRange.Pages = "2-3";
                // Save without an argument writes to the app-data folder; that copy is what
                // Profiles.Load reads further down.
                profiles.Save();
                // Saved to a chosen file, e.g. the centrally managed one, the profiles land there.
                string chosenFile = Path.Combine(t.Root, "central.json");
                profiles.Save(chosenFile);
                Assert.Contains("\"Alpha\"", File.ReadAllText(chosenFile));

                Options.Instance.Processing.PauseInMs = 4321;
                new Serializer(AppData.GetAppDataPath(Options.cFileName)).Save(Options.Instance);
                // Setting the pause back to 1 after saving means the later check for 4321 can only
                // pass if Reload really read the file.
                Options.Instance.Processing.PauseInMs = 1;

                var knownItems = new KnownItems();
                knownItems.Add("\\\\Mailbox\\Inbox", "ID-1", KnownItems.ProcessStates.SubsequentlyProcessed);
                knownItems.Save();

                var receivedItems = new ReceivedItems();
                receivedItems.Items.Add(new ReceivedItem() { Id = "ID-2", FolderPath = "\\\\Mailbox\\Inbox", ReceivedDate = new DateTime(2024, 5, 31, 10, 20, 30) });
                receivedItems.Save();

                // The collection initializer adds 3 and 5 to the existing ProfileIDs collection
                // rather than assigning a new one.
                new CatchUpSettings() { ProfileIDs = { 3, 5 }, LimitPeriod = true, DateFrom = new DateTime(2024, 5, 1) }.Save();

                Profiles loaded = Profiles.Load();
                // Loaded sorted by name; a print profile's older page text is converted on load.
                Assert.Equal(new[] { "Alpha", "Beta" }, loaded.List.Select(p => p.Name));
                // Beta, second after the sort by name, carries the "2-3" page text, read back as
                // FromPage 2 and ToPage 3.
                Assert.Equal((2, 3), (loaded.List[1].TaskPrint.AttachmentPrintSettings.PageRange.FromPage, loaded.List[1].TaskPrint.AttachmentPrintSettings.PageRange.ToPage));
                Options.Instance.Reload();
                Assert.Equal(4321, Options.Instance.Processing.PauseInMs);
                // The loaded table is indexed twice: by folder path first, then by item id, giving
                // the stored state.
                Assert.Equal(KnownItems.ProcessStates.SubsequentlyProcessed, KnownItems.Load().Folders["\\\\Mailbox\\Inbox"]["ID-1"]);
                ReceivedItem received = ReceivedItems.Load(false).Items.Single();
                Assert.Equal(("ID-2", new DateTime(2024, 5, 31, 10, 20, 30)), (received.Id, received.ReceivedDate));
                CatchUpSettings catchUp = CatchUpSettings.Load();
                Assert.Equal(new[] { 3, 5 }, catchUp.ProfileIDs);
                Assert.Equal((true, new DateTime(2024, 5, 1)), (catchUp.LimitPeriod, catchUp.DateFrom));
            }
        }

        [Fact]
        public void SmtpPasswordIsStoredEncrypted()
        {
            // The static GetPasswordEncrypted gives the text kept in Password;
            // GetPasswordDecrypted turns it back, the non-ASCII character included.
            string stored = OptionsNotifications.GetPasswordEncrypted("s3cret pässword");
            var notifications = new OptionsNotifications() { Password = stored };

            Assert.DoesNotContain("s3cret", stored);
            Assert.Equal("s3cret pässword", notifications.GetPasswordDecrypted());
            // A notifications object with no password set decrypts to an empty string, not null.
            Assert.Equal("", new OptionsNotifications().GetPasswordDecrypted());
        }

        [Fact]
        public void ProfileCopiesAreNumbered()
        {
            using (var t = new TestFolder())
            {
                var profiles = new Profiles();
                var original = new Profile() { Name = "Invoices (A)" };
                profiles.Add(original);

                Profile first = profiles.AddCopy(original);
                Profile second = profiles.AddCopy(original);
                Profile copyOfCopy = profiles.AddCopy(first);

                // A copy of a copy takes the next number after the highest rather than getting a
                // second suffix.
                Assert.Equal(new[] { "Invoices (A) - Kopie (1)", "Invoices (A) - Kopie (2)", "Invoices (A) - Kopie (3)" }, new[] { first.Name, second.Name, copyOfCopy.Name });
                // Ids count up from 1 in the order profiles are added, copies included.
                Assert.Equal(new[] { 1, 2, 3, 4 }, profiles.List.Select(p => p.Id));
                // No Save is called in this test, yet loading is expected to find all four, so Add
                // or AddCopy must write Profiles.json.
                Assert.Equal(4, Profiles.Load().List.Count);

                // Copy numbers past 9 go on counting from the highest.
                profiles.Add(new Profile() { Name = "Invoices (A) - Kopie (10)" });
                Assert.Equal("Invoices (A) - Kopie (11)", profiles.AddCopy(original).Name);
            }
        }

        [Fact]
        public void LicenceFileIsNotAccepted()
        {
            using (var t = new TestFolder())
            {
                // Plain key/value lines are written as License.lic in the app-data folder;
                // ParseFileContent is given the directory, not the file path.
                File.WriteAllText(Path.Combine(AppData.GetAppDataDirectory(), "License.lic"), "Name=Test User\r\nKey=0123-4567-89AB-CDEF\r\n");
                var manager = new AEPLManager();

                manager.ParseFileContent(AppData.GetAppDataDirectory());

                Assert.False(manager.Valid);
            }
        }
    }
}
