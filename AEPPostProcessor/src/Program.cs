/*
 * Entry point that sends unhandled exceptions to an error report and then exits, allows only one
 * running instance per session through a named mutex, and runs the hidden main form until it
 * closes.
 */
using System;
using System.Windows.Forms;
using AEPShared;

namespace AEPPostProcessor
{
  static class Program
  {
    /// <summary>
    /// The main entry point for the application.
    /// </summary>
    [STAThread]
    static void Main()
    {
      Application.ThreadException += UIThreadException;
      // Makes exceptions on the UI thread reach the ThreadException handler above instead of the
      // default dialog; this must be set before any form is created.
      Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
      AppDomain.CurrentDomain.UnhandledException += CurrentDomainUnhandledException;
      Application.EnableVisualStyles();
      Application.SetCompatibleTextRenderingDefault(false);

      // user allows for single instance only
      var isFirstProcessInstance = false;
      bool createdNew;
      // The mutex is owned from creation and kept until Run returns, so a second start in the same
      // session finds it already existing and exits at once.
      var mutex = new System.Threading.Mutex(true, "Local\\IxvidexSoftware.AEPPostProcessor.exe", out createdNew);
      if (createdNew) // no active process with AEPPostProcessor
        isFirstProcessInstance = true;

      if (!isFirstProcessInstance)
      {
        mutex.Close();
        return;
      }

      try
      {
        ErrorLog.Instance.ApplicationName = ErrorLog.ApplicationNames.AEPPostProcessor;
        Application.Run(new frmMain());
      }
      catch (Exception exception)
      {
        ErrorLog.Instance.Add(new ErrorLogItem(exception));
      }

      mutex.Close();
    }

    /// <summary>
    /// Covers exceptions on any thread; ExceptionObject is cast with "as", so an object that is not
    /// an Exception reaches WriteErrorReport as null.
    /// </summary>
    static void CurrentDomainUnhandledException(object sender, UnhandledExceptionEventArgs e)
    {
      ErrorLog.WriteErrorReport(e.ExceptionObject as Exception);
      Application.Exit();
    }

    static void UIThreadException(object sender, System.Threading.ThreadExceptionEventArgs t)
    {
      ErrorLog.WriteErrorReport(t.Exception);
      Application.Exit();
    }
  }
}
