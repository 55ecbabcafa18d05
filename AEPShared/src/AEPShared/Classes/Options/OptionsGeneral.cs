/*
 * General application settings with their defaults. The language is derived from the installed UI
 * culture, and UpdateRegistry adds or removes this program's per-user Windows Run entry for
 * autostart according to StartWithWindows.
 */
using Microsoft.Win32;
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

namespace AEPShared.Classes.Options
{
    public class OptionsGeneral
    {
        public string Language { get; set; }

        public bool StartWithWindows { get; set; }

        public bool StartToTray { get; set; }

        public bool MinimizeToTray { get; set; }

        public bool CloseToTray { get; set; }


        public string CentrallyManagedProfileFile { get; set; }

        public OptionsGeneral()
        {
            StartWithWindows = true;
            StartToTray = false;
            MinimizeToTray = true;
            CloseToTray = true;

            Language = GetSystemLanguage();

            CentrallyManagedProfileFile = "";
        }

        /// <summary>
        /// Returns "Deutsch" when the installed UI culture is German and "English" for any other
        /// language. If reading the culture throws, the initial "Deutsch" is kept.
        /// </summary>
        public static string GetSystemLanguage()
        {
            string language = "Deutsch";

            try
            {
                if(CultureInfo.InstalledUICulture.TwoLetterISOLanguageName.Equals("de", StringComparison.CurrentCultureIgnoreCase))
                {
                    language = "Deutsch";
                }
                else
                {
                    language = "English";
                }
            }
            catch(Exception ex)
            {
                ErrorLog.Instance.Add(new ErrorLogItem(ex, ""));
            }

            return language;
        }

        public void UpdateRegistry()
        {
            try
            {
                // Opened writable under HKCU. If the key does not exist the result is null and
                // nothing changes.
                RegistryKey rk = Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Run", true);
                if(rk != null)
                {
                    if(StartWithWindows)
                    {
                        // The path is quoted so that an install path containing spaces launches as
                        // a single command.
                        rk.SetValue("Automatic Email Processor", "\"" + Application.ExecutablePath + "\"");
                    }
                    else
                    {
                        // The value is deleted only when present, because
                        // RegistryKey.DeleteValue(string) throws when the value is missing.
                        if(rk.GetValueNames().Contains("Automatic Email Processor"))
                        {
                            rk.DeleteValue("Automatic Email Processor");
                        }
                    }
                    rk.Close();
                }
            }
            catch(Exception ex)
            {
                ErrorLog.Instance.Add(new ErrorLogItem(ex, ""));
                // Unlike the other handlers in these option classes, this one also shows the error
                // to the user in a message box.
                MessageBox.Show(SharedGlobalStrings.FehlerBeimZugriffAufDieRegistry + ": " + ex.Message);
            }
        }
    }
}
