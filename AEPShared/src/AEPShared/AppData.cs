using System;
using System.IO;

namespace AEPShared
{
    /// <summary>
    /// The application data folder that holds the JSON files of all AEP programs.
    /// </summary>
    public static class AppData
    {
        /// <summary>
        /// Folder name under ApplicationData, the same one the programs hand to the licence code.
        /// </summary>
        public const string cFolderName = "Automatic Email Processor";

        public static string GetAppDataDirectory()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), cFolderName);
        }

        public static string GetAppDataPath(string fileName)
        {
            return Path.Combine(GetAppDataDirectory(), fileName);
        }

        /// <summary>
        /// Pause in milliseconds between steps of Word and the other Office programs.
        /// </summary>
        public static int GetWordPause()
        {
            return Options.Instance.Processing.PauseInMs;
        }
    }
}
