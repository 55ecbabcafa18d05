/*
 * Reads and writes one JSON document with Newtonsoft.Json, keeping two kinds of backup and
 * retrying around short-lived file access failures. Save first copies the current file to an
 * underscore-prefixed temporary backup and to a per-weekday copy in a Backup subfolder, then
 * writes and rereads the file until the reread succeeds. Load retries quietly, then tries once
 * more with error logging, and finally falls back to the temporary backup. A write that was cut
 * off therefore still leaves the previous content readable.
 */
using AEPShared;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace AEPShared
{
    public class Serializer
    {
        string _fullPath;

        public Serializer(string fullPath)
        {
            _fullPath = fullPath;

            try
            {
                // Only the app data directory is created here, and any failure is swallowed, so a
                // path elsewhere needs its directory to exist already.
                Directory.CreateDirectory(AppData.GetAppDataDirectory());
            }
            catch
            { }
        }
        public bool Load<T>(out T jsonObject) where T : class
        {
            jsonObject = null;
            bool isLoaded = false;
            int count = 0;

            // While the file exists, Load makes up to 101 silent attempts, sleeping 12, 14, … ms
            // after each failure (10 + 2 × attempt). That adds up to about 11.3 s before it gives
            // up.
            if (File.Exists(_fullPath))
            {
                do
                {
                    count++;
                    isLoaded = Load(_fullPath, false, out jsonObject);
                    if (!isLoaded)
                    {
                        Thread.Sleep(10 + (count * 2));
                    }
                } while (!isLoaded && count <= 100);
            }

            // A missing file skips the loop and lands here. This attempt logs exceptions, and the
            // step after it reads the temporary backup written by Save.
            if (!isLoaded)
            {
                isLoaded = Load(_fullPath, true, out jsonObject);
            }
            if (!isLoaded)
            {
                Load(GetFileNameForTemporaryBackup(), true, out jsonObject);
            }

            return jsonObject != null;
        }

        private bool Load<T>(string fileName, bool logError, out T jsonObject) where T : class
        {
            jsonObject = null;

            try
            {
                if (File.Exists(fileName))
                {
                    string json = File.ReadAllText(fileName, Encoding.UTF8);
                    // Text that does not start with { and end with } counts as not loaded without
                    // any exception, so a truncated file is rejected, and so is a top-level array.
                    if (!string.IsNullOrWhiteSpace(json) && json.StartsWith("{") && json.EndsWith("}"))
                    {
                        jsonObject = JsonConvert.DeserializeObject<T>(json);
                    }
                }
            }
            catch (Exception ex)
            {
                jsonObject = null;
                if (logError)
                {
                    ErrorLog.Instance.Add(new ErrorLogItem(ex));
                }
            }

            return jsonObject != null;
        }

        public void Save<T>(T objectToSerialize) where T : class
        {
            string fileLinkText = Environment.NewLine + Environment.NewLine +
                $"\"{_fullPath}\"{Environment.NewLine}{Environment.NewLine}";

            var fileNameForTemporaryBackup = GetFileNameForTemporaryBackup();
            try
            {
                if (File.Exists(_fullPath))
                {
                    // The copy is taken before the file is overwritten, so it holds the previous
                    // content for Load's last fallback. A failure here is shown to the user but
                    // does not stop the save.
                    File.Copy(_fullPath, fileNameForTemporaryBackup, true);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(SharedGlobalStrings.FehlerBeimKopierenDerDatei + fileLinkText + ex.Message);
            }

            CreatePermanentBackup();

            bool isLoaded = false;
            // Serialization runs outside the try blocks, so an exception here propagates to the
            // caller before anything is written.
            string output = JsonConvert.SerializeObject(objectToSerialize, Formatting.Indented);
            byte[] fileData = Encoding.UTF8.GetBytes(output);

            try
            {
                int count = 0;
                do
                {
                    try
                    {
                        count++;
                        // FileMode.Create truncates an existing file, so shorter content leaves no
                        // old tail. Flush(true) pushes the data to disk before the reread checks
                        // it.
                        using (FileStream fs = new FileStream(_fullPath, FileMode.Create))
                        {
                            fs.Write(fileData, 0, fileData.Length);
                            fs.Flush(true);
                        }

                        // Nachsehen, ob der Wiedereinlese-Test erfolgreich ist.
                        isLoaded = Load(_fullPath, false, out T _);
                    }
                    catch (Exception ex)
                    {
                        // A failed attempt is retried after 10 ms. The 101st exception is logged
                        // and shown, and it ends the loop; a failed read-back ends it after 101
                        // writes as well.
                        if (count <= 100)
                        {
                            Thread.Sleep(10);
                        }
                        else
                        {
                            ErrorLog.Instance.Add(new ErrorLogItem(ex));
                            MessageBox.Show(SharedGlobalStrings.FehlerBeimSpeichernDerDatei + fileLinkText + ex.Message);
                            break;
                        }
                    }
                } while (!isLoaded && count <= 100);
            }
            catch (Exception ex)
            {
                ErrorLog.Instance.Add(new ErrorLogItem(ex));
                MessageBox.Show(SharedGlobalStrings.FehlerBeimSpeichernDerDatei + fileLinkText + ex.Message);
            }

        }

        private string GetFileNameForTemporaryBackup()
        {
            var dirName = Path.GetDirectoryName(_fullPath);
            var fileName = Path.GetFileName(_fullPath);
            // Example: dir\ProfileStatus.json gives dir\_ProfileStatus.json.
            return Path.Combine(dirName, "_" + fileName);
        }

        private void CreatePermanentBackup()
        {
            try
            {
                var parentDirName = Path.GetDirectoryName(_fullPath);
                var fileNameWithoutExt = Path.GetFileNameWithoutExtension(_fullPath);
                var fileExt = Path.GetExtension(_fullPath);
                // DayOfWeek gives one file per weekday, e.g. Backup\ProfileStatus (Monday).json.
                // At most seven copies exist, and each is overwritten a week later with the
                // content from before that save.
                var backupFileName = Path.Combine(parentDirName, "Backup", $"{fileNameWithoutExt} ({DateTime.Today.DayOfWeek}){fileExt}");
                var backupDirName = Path.GetDirectoryName(backupFileName);
                Directory.CreateDirectory(backupDirName);
                if (File.Exists(_fullPath))
                {
                    File.Copy(_fullPath, backupFileName, true);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.Instance.Add(new ErrorLogItem(ex));
            }
        }
    }
}
