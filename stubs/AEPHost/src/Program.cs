// Stand-in for the main AEP program: holds its mutex, serves IPCData and runs one helper (AEPProcessor or AEPPostProcessor).
using AEPShared;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Threading;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace AEPHost
{
    /// <summary>
    /// Usage: AEPHost processor
    ///        AEPHost postprocessor PROFILE_ID [FROM TO] [--cancel-after N]   (dates yyyy-MM-dd)
    /// </summary>
    static class Program
    {
        /// <summary>
        /// The helpers end as soon as they can take this mutex (frmMain.tmrMutex_Tick of both).
        /// </summary>
        private const string cMutexName = "Local\\IxvidexSoftware.AutomaticEmailProcessor.exe";
        private const int cTimeoutSeconds = 300;

        private static Mutex _mutex;
        private static IPCData _ipcData;
        private static StatePrinter _printer;

        static int Main(string[] args)
        {
            string mode = args.Length > 0 ? args[0] : "";
            if (mode != "processor" && mode != "postprocessor")
            {
                Console.WriteLine("Usage: AEPHost processor | AEPHost postprocessor PROFILE_ID [FROM TO] [--cancel-after N]");
                return 2;
            }

            // Held by this thread for the whole run; the helper ends when it is released.
            _mutex = new Mutex(true, cMutexName);

            var channel = new IpcServerChannel("AEPServerChannel");
            ChannelServices.RegisterChannel(channel, false);
            _ipcData = new IPCData();
            RemotingServices.Marshal(_ipcData, "AEPServerMethods", typeof(IPCData));

            // AEPPostProcessor ends the whole process with Environment.Exit: show its last state.
            // Mono runs this handler in the helper's AppDomain, where this class's static fields
            // are unset, so it reaches the printer only through the captured local.
            var printer = _printer = new StatePrinter(_ipcData);
            AppDomain.CurrentDomain.ProcessExit += (s, e) => printer.PrintChanges();

            int result = mode == "processor" ? RunProcessor() : RunPostProcessor(args);

            _printer.PrintChanges();
            ChannelServices.UnregisterChannel(channel);
            _mutex.Close();
            return result;
        }

        private static int RunProcessor()
        {
            var receivedItems = new ReceivedItems { Items = GetReceivedItems() };
            receivedItems.Save();
            Console.WriteLine($"{receivedItems.Items.Count} mail(s) saved as received items");

            _ipcData.LastReceived = DateTime.Now.Ticks;
            _ipcData.ExecutionStatus = IPCData.ExecutionStates.StartProcessor;
            Thread helper = StartHelper("AEPProcessor.exe");

            bool finished = WaitFor(() => _ipcData.ExecutionStatus == IPCData.ExecutionStates.ProcessorFinished, helper, 0);
            StopHelper(helper);
            return finished ? 0 : 1;
        }

        private static int RunPostProcessor(string[] args)
        {
            int cancelAfter = 0;
            var positional = new List<string>();
            for (int i = 1; i < args.Length; i++)
            {
                if (args[i] == "--cancel-after" && i + 1 < args.Length)
                {
                    cancelAfter = int.Parse(args[++i]);
                }
                else
                {
                    positional.Add(args[i]);
                }
            }

            var settings = CatchUpSettings.Load();
            settings.ProfileIDs = new List<int> { int.Parse(positional[0]) };
            settings.LimitPeriod = positional.Count >= 3;
            if (settings.LimitPeriod)
            {
                settings.DateFrom = DateTime.ParseExact(positional[1], "yyyy-MM-dd", CultureInfo.InvariantCulture);
                settings.DateTo = DateTime.ParseExact(positional[2], "yyyy-MM-dd", CultureInfo.InvariantCulture);
            }
            settings.Save();

            _ipcData.ExecutionStatus = IPCData.ExecutionStates.StartPostProcessor;
            Thread helper = StartHelper("AEPPostProcessor.exe");

            bool finished = WaitFor(() => _ipcData.PostProcessingFinished, helper, cancelAfter);
            StopHelper(helper);
            return finished ? 0 : 1;
        }

        /// <summary>
        /// The mails of the active profiles' folders, read through Outlook as the main program does.
        /// </summary>
        private static List<ReceivedItem> GetReceivedItems()
        {
            var items = new List<ReceivedItem>();
            List<Profile> profiles = Profiles.Load().List.Where(p => p.Active).ToList();
            var nameSpace = new Outlook.Application().GetNamespace("MAPI");
            DateTime now = DateTime.Now;

            foreach (string folderPath in SubFolderHelper.GetFolderPathsO(nameSpace, profiles))
            {
                try
                {
                    Outlook.Folder folder = OutlookHelper.GetFolderFromPath(nameSpace, folderPath);
                    if (folder == null)
                    {
                        Console.WriteLine($"Folder not found: {folderPath}");
                        continue;
                    }
                    Outlook.Items folderItems = folder.Items;
                    for (int i = 1; i <= folderItems.Count; i++)
                    {
                        if (folderItems[i] is Outlook.MailItem mail)
                        {
                            items.Add(new ReceivedItem
                            {
                                Id = mail.EntryID,
                                FolderPath = folderPath,
                                ReceivedDate = mail.ReceivedTime,
                                Subject = mail.Subject,
                                DetectedDate = now,
                            });
                        }
                    }
                }
                catch (Exception ex)
                {
                    ErrorLog.Instance.Add(new ErrorLogItem(ex));
                    Console.WriteLine($"Folder {folderPath}: {ex.Message}");
                }
            }
            return items;
        }

        /// <summary>
        /// Runs the helper's exe in its own AppDomain on an STA thread, as its own process would.
        /// </summary>
        private static Thread StartHelper(string exeName)
        {
            string exePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, exeName);
            var setup = new AppDomainSetup
            {
                ApplicationBase = Path.GetDirectoryName(exePath),
                ConfigurationFile = exePath + ".config",
            };
            AppDomain domain = AppDomain.CreateDomain(Path.GetFileNameWithoutExtension(exeName), null, setup);

            var thread = new Thread(() =>
            {
                try
                {
                    domain.ExecuteAssembly(exePath);
                }
                catch (Exception ex)
                {
                    ErrorLog.Instance.Add(new ErrorLogItem(ex));
                    Console.WriteLine($"{exeName}: {ex}");
                }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            Console.WriteLine($"{exeName} started");
            return thread;
        }

        /// <summary>
        /// Polls the IPC data every 200 ms until done() holds, the helper has ended or the time is
        /// up. With cancelAfter > 0 the catch-up is cancelled once that many items are processed.
        /// </summary>
        private static bool WaitFor(Func<bool> done, Thread helper, int cancelAfter)
        {
            DateTime end = DateTime.Now.AddSeconds(cTimeoutSeconds);
            while (DateTime.Now < end && helper.IsAlive)
            {
                _printer.PrintChanges();
                if (done()) return true;
                if (cancelAfter > 0 && !_ipcData.CancelPostProcessing && _ipcData.PostProcessCurrentCount >= cancelAfter)
                {
                    _ipcData.CancelPostProcessing = true;
                    Console.WriteLine($"{DateTime.Now:HH:mm:ss.fff} CancelPostProcessing set");
                }
                // Finer steps when cancelling, so it stops close to the asked count.
                Thread.Sleep(cancelAfter > 0 ? 20 : 200);
            }
            _printer.PrintChanges();
            if (!done()) Console.WriteLine(helper.IsAlive ? "Timed out" : "Helper ended before finishing");
            return done();
        }

        /// <summary>
        /// Releases the main program's mutex, which tells the helper to end, and waits for it.
        /// </summary>
        private static void StopHelper(Thread helper)
        {
            _mutex.ReleaseMutex();
            Console.WriteLine(helper.Join(TimeSpan.FromSeconds(30)) ? "Helper ended" : "Helper did not end within 30 s");
        }

        /// <summary>
        /// Prints the IPC data whenever it differs from what was printed last.
        /// </summary>
        private class StatePrinter
        {
            private readonly IPCData _ipcData;
            private string _lastState = "";

            public StatePrinter(IPCData ipcData)
            {
                _ipcData = ipcData;
            }

            public void PrintChanges()
            {
                lock (this)
                {
                    string state = $"ExecutionStatus={_ipcData.ExecutionStatus}"
                        + $" LastProcessedRegularly={_ipcData.LastProcessedRegularly}"
                        + $" LastProcessedSubsequently={_ipcData.LastProcessedSubsequently}"
                        + $" PostProcess={_ipcData.PostProcessCurrentCount}/{_ipcData.PostProcessTotalCount}"
                        + $" PostProcessingFinished={_ipcData.PostProcessingFinished}";
                    if (state != _lastState)
                    {
                        _lastState = state;
                        Console.WriteLine($"{DateTime.Now:HH:mm:ss.fff} {state}");
                        Console.Out.Flush();
                    }
                }
            }
        }
    }
}
