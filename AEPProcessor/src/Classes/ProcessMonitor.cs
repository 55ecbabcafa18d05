using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Interop.Word;
using AEPShared;
using Exception = System.Exception;

namespace AEPProcessor.Classes
{
    /// <summary>
    /// Holds one hidden Word instance shared by the whole process and remembers its process ID so a
    /// Word that has exited can be noticed.
    /// </summary>
    public class ProcessMonitor
    {
        public static readonly ProcessMonitor Instance = new ProcessMonitor();

        private static Microsoft.Office.Interop.Word.Application _word = null;
        /// <summary>
        /// -1 means no process ID is known; after that an exited Word cannot be noticed, and a dead
        /// _word is kept.
        /// </summary>
        private static int _pid = -1;

        private static void EnsureWordApplicationIsRunning()
        {
            // make sure Word isn't first removed by a Word instance that has exited (must do otherwise l ater errors will occur)
            if (_pid != -1)
            {
                try
                {
                    // GetProcessById throws when no process has that ID; the catch treats this the
                    // same as an exited process.
                    Process process = Process.GetProcessById(_pid);
                    if (process == null || process.HasExited)
                    {
                        _word = null;
                    }
                }
                catch (Exception)
                {
                    _word = null;
                }
            }

            // A new Word is created only when none is held or the one held has exited.
            if (_word == null)
            {
                try
                {
                    // first check if there are any instances of Word currently running
                    bool alreadyRunning = false;
                    Microsoft.Office.Interop.Word.Application currentWord = null;
                    try
                    {
                        currentWord = Marshal.GetActiveObject("Word.Application") as Microsoft.Office.Interop.Word.Application;
                    }
                    catch (Exception)
                    {
                        // das okay: no running Word instance
                    }
                    try
                    {                                                
                        alreadyRunning = currentWord != null;
                        // When no Word is running, one is started before the snapshot below, so
                        // that instance is already among previousProcessIds and is not taken for
                        // the new one.
                        if (currentWord == null)
                        {
                            // start new, hidden instance of Word
                            currentWord = new Microsoft.Office.Interop.Word.Application();
                        }
                    }
                    catch (Exception)
                    {
                    }
                    List<int> previousProcessIds = new List<int>();
                    try
                    {
                        // The IDs taken before the instance is created let the new winword process
                        // be found by difference.
                        previousProcessIds = Process.GetProcessesByName("winword").Select(p => p.Id).ToList();
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.Instance.Add(new ErrorLogItem(ex));
                    }
                    Microsoft.Office.Interop.Word.Application word = new Microsoft.Office.Interop.Word.Application();
                    word.Visible = false;
                    word.DisplayAlerts = WdAlertLevel.wdAlertsNone;
                    _word = word;

                    // save the process ID of the Word instance started by AEP so it can be killed cleanly if an exception was generated
                    try
                    {
                        List<int> currentProcessIds = Process.GetProcessesByName("winword").Select(p => p.Id).Where(p => !previousProcessIds.Contains(p)).ToList();
                        // The ID is stored only when exactly one new winword process appeared; if
                        // none or several appeared, no ID is kept.
                        _pid = currentProcessIds.Count == 1 ? currentProcessIds.First() : -1;
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.Instance.Add(new ErrorLogItem(ex));
                    }

                    // The instance started only for the snapshot is shut down here. One the user
                    // had already opened is left running.
                    if (!alreadyRunning)
                    {
                        currentWord.Quit(); // get rid of the instance of Word that wasn't used by AEP
                    }
                }
                catch (Exception error)
                {
                    ErrorLog.Instance.Add(new ErrorLogItem(error));
                }
           }
        }

        /// <summary>
        /// Returns the shared instance, started if none is running. It is null if starting
        /// Word failed.
        /// </summary>
        public static Microsoft.Office.Interop.Word.Application GetWordApplication()
        {
            EnsureWordApplicationIsRunning();
            return _word;
        }

        /// <summary>
        /// Afterwards GetWordApplication starts a fresh instance. _pid is not reset.
        /// </summary>
        public static void ExitWord()
        {
            try
            {
                if (_word != null)
                {
                    _word.Quit();
                    _word = null;
                }
            }
            catch (Exception error)
            {
                ErrorLog.Instance.Add(new ErrorLogItem(error));
            }
        }
    }
}
