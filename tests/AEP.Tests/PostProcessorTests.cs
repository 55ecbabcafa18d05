/*
 * Tests the catch-up of one attachment-saving profile over a temporary .eml mail store. NewStore
 * writes dated invoice mails, SaveProfile stores a profile on the Inbox, and CatchUpSettings picks
 * the window. Each test then either runs the whole AEPPostProcessor executable against an IPCData
 * object served over .NET remoting (RunProgram), or calls the catch-up step in this process
 * through TestFolder.RunCatchUp. Results are read back from the output folder and from the shared
 * JSON stores: ProcessedItems, KnownItems and ProfileStatusses. CancelAt plays the main program's
 * side by cancelling at a given progress count, and the last test hands the same store to
 * AEPProcessor.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using AEPShared;
using Redemption;
using Xunit;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace AEP.Tests
{
    /// <summary>
    /// AEPPostProcessor's catch-up of one profile: the whole program against IPC data served here
    /// as the main program serves it, and its internal steps where the program would end the
    /// process (Environment.Exit) before anything can be checked.
    /// </summary>
    public class PostProcessorTests
    {
        /// <summary>
        /// Folder path in the "\\Store\Folder" form that GetFolderFromPath takes; it is also the
        /// profile's checked folder and the key of the folder's entry in KnownItems.
        /// </summary>
        private const string Inbox = @"\\Mailbox\Inbox";
        /// <summary>
        /// Content of every invoice attachment; the assertions look only at file names and counts,
        /// never at this content.
        /// </summary>
        private static readonly byte[] Pdf = { 0x25, 0x50, 0x44, 0x46, 0x2D, 0x31, 0x2E, 0x34, 0x0A };

        /// <summary>
        /// Each case writes the UseRedemption option differently through NewStore, so both mail
        /// access paths of the post-processor are run.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void Program_CatchesUpTheWindowAndReportsTheEnd(bool useRedemption)
        {
            // Mails of 10 to 13 March at 12:00. The mail of the 12th lies after Day(12)'s
            // midnight, yet it is expected among the results, so the window's end is expected to
            // cover that whole day.
            using (var t = NewStore(useRedemption, 10, 11, 12, 13))
            {
                Profile profile = SaveProfile(t);
                new CatchUpSettings { ProfileIDs = { profile.Id }, LimitPeriod = true, DateFrom = Day(11), DateTo = Day(12) }.Save();
                // The test expects this state to be replaced by PostProcessorFinished once the
                // process has ended.
                var ipcData = new IPCData { ExecutionStatus = IPCData.ExecutionStates.StartPostProcessor };

                // ipcData is the very object served to the child process, so after RunProgram
                // returns its properties show what that process set over remoting.
                RunProgram(ipcData);

                Assert.Equal(new[] { "invoice-11.pdf", "invoice-12.pdf" }, SavedFiles(t));
                // Total and current are both 2: only the mails inside the window are counted, not
                // all four in the store.
                Assert.Equal(2, ipcData.PostProcessTotalCount);
                Assert.Equal(2, ipcData.PostProcessCurrentCount);
                Assert.True(ipcData.PostProcessingFinished);
                Assert.Equal(IPCData.ExecutionStates.PostProcessorFinished, ipcData.ExecutionStatus);
                Assert.Equal(new[] { "Invoice 11", "Invoice 12" }, ProcessedSubjects());
                // Both window mails are recorded under the Inbox path as SubsequentlyProcessed,
                // which is what the last test relies on.
                Assert.Equal(new[] { KnownItems.ProcessStates.SubsequentlyProcessed, KnownItems.ProcessStates.SubsequentlyProcessed }, KnownItems.Load().Folders[Inbox].Values.ToArray());
                ProfileStatus status = ProfileStatusses.Load().Dict[profile.Id];
                // With LimitPeriod set, the profile's caught-up range is stored as the window's
                // two dates, unchanged.
                Assert.Equal((Day(11), Day(12)), (status.CaughtUpFrom, status.CaughtUpTo));
            }
        }

        /// <summary>A catch-up cancelled before it starts still tells the main program it ended.</summary>
        [Fact]
        public void Program_ReportsTheEndAfterACancel()
        {
            using (var t = NewStore(false, 10, 11))
            {
                Profile profile = SaveProfile(t);
                // Without LimitPeriod every mail of the folder is in scope, which is why the total
                // below is 2.
                new CatchUpSettings { ProfileIDs = { profile.Id } }.Save();
                // The cancel flag is already set before the process starts.
                var ipcData = new IPCData { ExecutionStatus = IPCData.ExecutionStates.StartPostProcessor, CancelPostProcessing = true };

                RunProgram(ipcData);

                // Nothing is saved, yet the total is still reported as 2, so the counting is
                // expected to happen before the first cancel check.
                Assert.Empty(SavedFiles(t));
                Assert.Equal(2, ipcData.PostProcessTotalCount);
                Assert.True(ipcData.PostProcessingFinished);
                Assert.Equal(IPCData.ExecutionStates.PostProcessorFinished, ipcData.ExecutionStatus);
            }
        }

        /// <summary>
        /// The main program cancels when the progress reaches 2 of 4: the two oldest mails are
        /// done, and the lists and the unlimited caught-up range are still written.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void CatchUp_StopsAtTheCancelAndKeepsWhatWasDone(bool rdo)
        {
            // The days are stored out of order; the expected files 10 and 11 show that the
            // catch-up takes the oldest mails first, not the store's order.
            using (var t = NewStore(rdo, 13, 11, 10, 12))
            {
                Profile profile = SaveProfile(t);
                new CatchUpSettings { ProfileIDs = { profile.Id } }.Save();
                var ipcData = new IPCData();
                // ProcessData gets the proxy, not ipcData itself, so every property set goes
                // through CancelAt.Invoke. With count 2, the flag is set as progress 2 is
                // reported.
                var processData = new AEPPostProcessor.Classes.ProcessData(new Outlook.Application(), CancelAt.Proxy(ipcData, 2));

                // Run in this process, since the program itself would end through Environment.Exit
                // before anything could be checked.
                TestFolder.RunCatchUp(processData, rdo);

                Assert.True(ipcData.CancelPostProcessing);
                Assert.Equal(new[] { "invoice-10.pdf", "invoice-11.pdf" }, SavedFiles(t));
                Assert.Equal(new[] { "Invoice 10", "Invoice 11" }, ProcessedSubjects());
                // Only the two mails that were done are known; the two left after the cancel are
                // not.
                Assert.Equal(2, KnownItems.Load().Folders[Inbox].Count);
                ProfileStatus status = ProfileStatusses.Load().Dict[profile.Id];
                // Even after a cancel, a catch-up without LimitPeriod stores the unlimited range
                // constants as its caught-up range.
                Assert.Equal((ProfileStatus.cUnlimitedCaughtUpFrom, ProfileStatus.cUnlimitedCaughtUpTo), (status.CaughtUpFrom, status.CaughtUpTo));
            }
        }

        /// <summary>
        /// Mails the catch-up has done are known: AEPProcessor's next run over the received
        /// items skips them and processes only the others.
        /// </summary>
        [Fact]
        public void CaughtUpMailsAreSkippedByTheProcessor()
        {
            using (var t = NewStore(false, 10, 11, 12))
            {
                Profile profile = SaveProfile(t);
                // The window covers only the 11th, so exactly one of the three mails is caught up.
                new CatchUpSettings { ProfileIDs = { profile.Id }, LimitPeriod = true, DateFrom = Day(11), DateTo = Day(11) }.Save();
                var app = new Outlook.Application();
                // app is kept, so the processor below works on the same Outlook instance and the
                // same store.
                TestFolder.RunCatchUp(new AEPPostProcessor.Classes.ProcessData(app, new IPCData()), false);

                var received = ReceivedItems.Load(false);
                var session = RedemptionLoader.new_RDOSession();
                // Handing over Outlook's MAPIOBJECT makes the RDO session see the same store as
                // app.
                session.MAPIOBJECT = app.Session.MAPIOBJECT;
                // Every Inbox mail, including the one already caught up, is listed as received, so
                // the processor has to skip that one by what the catch-up recorded.
                received.Items = session.GetFolderFromPath(Inbox).Items.Cast<RDOMail>()
                    .Select(m => new ReceivedItem { Id = m.EntryID, FolderPath = Inbox, Subject = m.Subject, ReceivedDate = m.ReceivedTime, DetectedDate = DateTime.Now }).ToList();
                received.Save();
                // The processor class is internal and is reached by reflection; passing true makes
                // GetType throw if the name is wrong, instead of returning null.
                var processorType = typeof(AEPProcessor.Classes.ProcessData).Assembly.GetType("AEPProcessor.Classes.Processor", true);
                object processor = Activator.CreateInstance(processorType, app, new IPCData(), false);
                processorType.GetMethod("ProcessItems").Invoke(processor, null);

                // Only regular processing is counted: 10 and 12 appear, while 11, handled by the
                // catch-up, is skipped.
                var regular = ProcessedItems.Load(true, ProcessedItem.ItemProcessType.Regular).Items.Select(i => i.Subject).OrderBy(s => s);
                Assert.Equal(new[] { "Invoice 10", "Invoice 12" }, regular);
            }
        }

        /// <summary>
        /// Midnight of the given day in March 2025; the mails themselves are placed at 12:00 of
        /// that day.
        /// </summary>
        private static DateTime Day(int day) => new DateTime(2025, 3, day);

        private static TestFolder NewStore(bool useRedemption, params int[] days)
        {
            var t = new TestFolder();
            // Options JSON for the run; UseRedemption picks the mail access path under test.
            t.WriteOptions("{\"Outlook\":{\"UseOwnOutlookInstance\":true,\"UseRedemption\":" + (useRedemption ? "true" : "false") + "},\"Processing\":{\"ShowMessages\":false}}");
            foreach (int day in days)
            {
                // The store-relative folder "Mailbox/Inbox" is what the "\\Mailbox\Inbox" path
                // resolves to; each mail carries one attachment named after its day.
                t.AddMail("Mailbox/Inbox", TestFolder.Mail("Invoice " + day, Day(day).AddHours(12), ("invoice-" + day + ".pdf", Pdf)));
            }
            return t;
        }

        private static Profile SaveProfile(TestFolder t)
        {
            var profile = new Profile { Name = "Catch-up", TaskType = AEPShared.Task.Types.SaveAttachments };
            profile.FolderManager.CheckedFoldersList.Add(Inbox);
            // The output folder under the temporary root is the folder that SavedFiles reads.
            profile.TaskSaveAttachments.StorageManager.StoragePath = Path.Combine(t.Root, "out");
            // TestFolder.SaveProfile gives back the stored profile, whose Id the catch-up settings
            // and ProfileStatusses use.
            return TestFolder.SaveProfile(profile);
        }

        private static IEnumerable<string> SavedFiles(TestFolder t)
        {
            string dir = Path.Combine(t.Root, "out");
            // A folder that was never created means nothing was saved; names are sorted so
            // comparisons do not depend on write order.
            return Directory.Exists(dir) ? Directory.GetFiles(dir).Select(Path.GetFileName).OrderBy(s => s).ToArray() : new string[0];
        }

        /// <summary>What ProcessedItemsS.json holds.</summary>
        private static IEnumerable<string> ProcessedSubjects() =>
            ProcessedItems.Load(true, ProcessedItem.ItemProcessType.Subsequent).Items.Select(i => i.Subject).OrderBy(s => s).ToArray();

        /// <summary>
        /// Serves ipcData at the address the program connects to, as the main program does, and
        /// runs AEPPostProcessor.exe in its own process until it exits.
        /// </summary>
        private static void RunProgram(IPCData ipcData)
        {
            // IpcServerChannel by name: the test project has no reference to System.Runtime.Remoting.
            var channelType = Type.GetType("System.Runtime.Remoting.Channels.Ipc.IpcServerChannel, System.Runtime.Remoting, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089", true);
            // The channel name and the object URI below must be the ones the post-processor
            // connects to, or it finds no IPCData.
            var channel = (IChannel)Activator.CreateInstance(channelType, "AEPServerChannel");
            // The second argument is ensureSecurity; false registers the channel without security.
            ChannelServices.RegisterChannel(channel, false);
            // Publishes this instance itself, so the child process's property sets change the
            // object the test asserts on.
            RemotingServices.Marshal(ipcData, "AEPServerMethods", typeof(IPCData));
            try
            {
                // CodeBase, not Location: the runner may shadow-copy the assembly without its neighbours.
                string exe = new Uri(typeof(AEPPostProcessor.Classes.PostProcessor).Assembly.CodeBase).LocalPath;
                // The executable is started through mono with its path in quotes, so a path
                // containing spaces stays a single argument.
                using (var process = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\"") { UseShellExecute = false }))
                {
                    // After 60 s the process is killed and the test fails, rather than the run
                    // hanging.
                    if (!process.WaitForExit(60000))
                    {
                        process.Kill();
                        Assert.Fail("AEPPostProcessor did not end within 60 s");
                    }
                }
            }
            finally
            {
                // Runs even when the test fails, so a later test can register a channel of the
                // same name again; a second registration of a name that is still registered
                // throws.
                RemotingServices.Disconnect(ipcData);
                ChannelServices.UnregisterChannel(channel);
            }
        }

        /// <summary>
        /// The main program's part: sets CancelPostProcessing once the reported progress reaches
        /// the given count (a proxy, since the program reports by plain property sets).
        /// </summary>
        private class CancelAt : RealProxy
        {
            /// <summary>
            /// The real IPCData that every intercepted call is forwarded to.
            /// </summary>
            private readonly IPCData _target;
            private readonly int _count;

            private CancelAt(IPCData target, int count) : base(typeof(IPCData))
            {
                _target = target;
                _count = count;
            }

            /// <summary>
            /// RealProxy accepts IPCData because it derives from MarshalByRefObject, as
            /// RemotingServices.Marshal above also requires.
            /// </summary>
            public static IPCData Proxy(IPCData target, int count) => (IPCData)new CancelAt(target, count).GetTransparentProxy();

            public override IMessage Invoke(IMessage msg)
            {
                // Every member access arrives as a method call message, property sets as "set_"
                // plus the property name.
                var call = (IMethodCallMessage)msg;
                // The call is forwarded first, so the reported value is stored before the cancel
                // check.
                object result = call.MethodBase.Invoke(_target, call.Args);
                // With count 2: setting 1 passes through unchanged, while setting 2 also sets
                // CancelPostProcessing, which the catch-up then sees before the next mail.
                if (call.MethodName == "set_PostProcessCurrentCount" && (int)call.Args[0] >= _count)
                {
                    _target.CancelPostProcessing = true;
                }
                // Returns the forwarded result with no out arguments, in the caller's call
                // context.
                return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
            }
        }
    }
}
