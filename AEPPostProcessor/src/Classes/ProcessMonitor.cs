/*
 * Keeps one hidden Word instance with alerts switched off for the print tasks. It also tracks the
 * winword process behind that instance, so a Word that has closed or crashed is replaced on the
 * next request. GetWordApplication is the entry point: it checks the ProgID registration through
 * GetIsWordInstalled and only then lets EnsureWordApplicationIsRunning reuse or recreate the
 * instance held in the static fields. ExitWord quits that instance and clears it, so the next
 * request builds a new one. Failures are written to the error log and not thrown, so callers can
 * receive null.
 */
using AEPShared;
using Microsoft.Office.Interop.Word;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AEPPostProcessor.Classes
{
  public class ProcessMonitor
  {
    public static readonly ProcessMonitor Instance = new ProcessMonitor();

    /// <summary>
    /// The Word instance handed to every caller. Null means none was created yet, it was quit, or
    /// its process was found gone.
    /// </summary>
    private static Application _word = null;
    /// <summary>
    /// Id of the winword process started for _word, or -1 when it could not be pinned down. With -1
    /// the liveness check below is skipped and _word is reused as it is.
    /// </summary>
    private static int _pid = -1;

    private static void EnsureWordApplicationIsRunning()
    {
      // A tracked PID lets a dead Word be detected. If the process has exited, or GetProcessById
      // throws because no such process exists, the COM reference is dropped so the block below
      // creates a new instance.
      if (_pid != -1)
      {
        try
        {
          var proc = System.Diagnostics.Process.GetProcessById(_pid);
          if (proc == null || proc.HasExited)
          {
            _word = null;
          }
        }
        catch (Exception)
        {
          _word = null;
        }
      }

      if (_word == null)
      {
        try
        {
          bool isWordRunning = false;
          Application currentWord = null;
          try
          {
            // Attaches to a Word that is already running. GetActiveObject throws when none is
            // registered, and that is treated as not running.
            currentWord = System.Runtime.InteropServices.Marshal.GetActiveObject("Word.Application") as Application;
          }
          catch (Exception)
          {
          }
          try
          {
            isWordRunning = (currentWord != null);
            // When no Word was running, one is started here so a winword process exists before the
            // PID snapshot below. isWordRunning records whether this instance must be quit
            // afterwards.
            if (currentWord == null)
            {
              currentWord = new Application();
            }
          }
          catch (Exception)
          {
          }

          // Winword PIDs are listed before the dedicated instance starts, so the new process can
          // be found by difference. If this listing fails the list stays empty and every winword
          // process counts as new.
          var previousProcessIds = new List<int> { };
          try
          {
            previousProcessIds = System.Diagnostics.Process.GetProcessesByName("winword").Select(p => p.Id).ToList();
          }
          catch (Exception ex)
          {
            ErrorLog.Instance.Add(new ErrorLogItem(ex));
          }

          // The dedicated instance used by the tasks is hidden and shows no alert dialogs.
          var newWord = new Application();
          newWord.Visible = false;
          newWord.DisplayAlerts = WdAlertLevel.wdAlertsNone;

          _word = newWord;

          try
          {
            var currentProcessIds = System.Diagnostics.Process.GetProcessesByName("winword").Select(p => p.Id).Where(p => !previousProcessIds.Contains(p)).ToList();
            // Only a single new PID is accepted. Before {100} and after {100, 200} gives _pid 200.
            // After {100, 200, 300} gives -1, because the new process cannot be told apart.
            _pid = (currentProcessIds.Count == 1) ? currentProcessIds.First() : -1;
          }
          catch (Exception ex)
          {
            ErrorLog.Instance.Add(new ErrorLogItem(ex));
          }

          // A Word started only for the snapshot is quit again. A Word the user already had open
          // is left running.
          if (!isWordRunning)
          {
            (currentWord as _Application).Quit();
          }
        }
        catch (Exception ex)
        {
          ErrorLog.Instance.Add(new ErrorLogItem(ex));
        }
      }
    }

    /// <summary>
    /// Creates or replaces the instance only when the ProgID is registered. Otherwise it returns
    /// whatever _word holds, which is null if no instance was ever created.
    /// </summary>
    public static Application GetWordApplication()
    {
      if (GetIsWordInstalled())  // sonst gibt es bei word nicht installiert eien word application Fehler
      {
        EnsureWordApplicationIsRunning();
      }
      return _word;
    }

    /// <summary>
    /// Quits the shared instance and drops the reference, so a later call starts a new one.
    /// </summary>
    public static void ExitWord()
    {
      try
      {
        if (_word != null)
        {
          (_word as _Application).Quit();
          // Cleared only after Quit returns; if Quit throws, the reference is kept and the error
          // is logged. _pid is left as it is, but with _word null the next request creates a fresh
          // instance anyway.
          _word = null;
        }
      }
      catch (Exception ex)
      {
        ErrorLog.Instance.Add(new ErrorLogItem(ex));
      }
    }



    /// <summary>
    /// Reports whether the Word ProgID is registered; any other lookup error counts as not installed.
    /// </summary>
    public static bool GetIsWordInstalled()
    {
      bool isInstalled = false;

      try
      {
        if (Type.GetTypeFromProgID("Word.Application") != null)
        {
          isInstalled = true;
        }
      }
      catch (NotImplementedException)
      {
        // A platform without ProgID lookup counts Word as installed.
        isInstalled = true;
      }
      catch (Exception ex)
      {
        ErrorLog.Instance.Add(new ErrorLogItem(ex));
      }

      return isInstalled;
    }





  }
}
