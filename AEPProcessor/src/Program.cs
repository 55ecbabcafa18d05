using AEPShared;
using System;
using System.Threading;
using System.Windows.Forms;

namespace AEPProcessor
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // The handlers are set before any form exists, because SetUnhandledExceptionMode must
            // run before the first window is created.
            Application.ThreadException += new ThreadExceptionEventHandler(UIThreadException);

            // Global exception handling
            // The default setting for SetUnhandledExceptionMode is CatchException.
            // But for clarity it's good to declare this anyway.
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
            AppDomain.CurrentDomain.UnhandledException +=
                new UnhandledExceptionEventHandler(CurrentDomainUnhandledException);

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            // Only one instance can be running at any time
            bool createdNew;
            // Owning the mutex from creation means a second launch in the same session finds it
            // already existing and returns at once.
            Mutex mutex = new Mutex(true, "Local\\IxvidexSoftware.AEPProcessor.exe", out createdNew);
            if (!createdNew)
            {
                mutex.Close();
                return;
            }

            try
            {
                ErrorLog.Instance.ApplicationName = ErrorLog.ApplicationNames.AEPProcessor;
                Application.Run(new frmMain());
            }
            catch (Exception ex)
            {
                ErrorLog.Instance.Add(new ErrorLogItem(ex, ""));
            }

            // Closing the mutex after Run keeps it reachable, so it is not collected and released
            // while the form runs.
            mutex.Close();
        }

        static void CurrentDomainUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            ErrorLog.WriteErrorReport(e.ExceptionObject as Exception);

            Application.Exit();
        }

        static void UIThreadException(object sender, ThreadExceptionEventArgs t)
        {
            ErrorLog.WriteErrorReport(t.Exception);

            Application.Exit();
        }
    }
}
