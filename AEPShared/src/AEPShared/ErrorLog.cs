using System;
using System.IO;
using System.Text;

namespace AEPShared
{
    /// <summary>
    /// Appends errors to "ErrorLog.txt" in the application data folder when
    /// Options.Processing.LogErrors is set. Never throws, because it is called from catch blocks.
    /// </summary>
    public class ErrorLog
    {
        public enum ApplicationNames
        {
            AEPProcessor,
            AEPPostProcessor
        }

        public const string cFileName = "ErrorLog.txt";

        private static readonly object _lock = new object();

        public static ErrorLog Instance { get; } = new ErrorLog();

        public ApplicationNames ApplicationName { get; set; }

        private ErrorLog()
        {
        }

        public void Add(ErrorLogItem item)
        {
            try
            {
                if (item == null || !Options.Instance.Processing.LogErrors)
                {
                    return;
                }
                Write(item.Time, item.Exception, item.AdditionalText);
            }
            catch
            { }
        }

        /// <summary>
        /// Writes the report of an unhandled exception; ex may be null.
        /// </summary>
        public static void WriteErrorReport(Exception ex)
        {
            Instance.Add(new ErrorLogItem(ex ?? new Exception("Unhandled exception without exception object."), "Unhandled exception"));
        }

        private void Write(DateTime time, Exception ex, string additionalText)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine($"{time:yyyy-MM-dd HH:mm:ss} {ApplicationName}");
            if (!string.IsNullOrEmpty(additionalText))
            {
                sb.AppendLine(additionalText);
            }
            // Inner exceptions follow their outer one, each with its own type, message and stack.
            for (Exception e = ex; e != null; e = e.InnerException)
            {
                sb.AppendLine($"{e.GetType().FullName}: {e.Message}");
                if (!string.IsNullOrEmpty(e.StackTrace))
                {
                    sb.AppendLine(e.StackTrace);
                }
            }
            sb.AppendLine();

            // One process may log from several threads at once.
            lock (_lock)
            {
                Directory.CreateDirectory(AppData.GetAppDataDirectory());
                File.AppendAllText(AppData.GetAppDataPath(cFileName), sb.ToString(), Encoding.UTF8);
            }
        }
    }
}
