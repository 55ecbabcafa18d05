/*
 * Holds all profiles. It loads them either from the centrally managed file named in the options or
 * from Profiles.json in the app-data folder, while the parameterless Save always writes the local
 * file. Load sorts by name and updates print page ranges. Add assigns the next id and the creation
 * time. AddCopy clones a profile through JSON and gives it the next free copy number.
 * ImportLastApplicationTime merges the obsolete per-profile application time with the stored
 * ProfileStatus records.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using AEPShared.Classes;

namespace AEPShared
{
    public class Profiles
    {
        public const string cFileName = "Profiles.json";
        public List<Profile> List { get; set; }

        public Profiles()
        {
            List = new List<Profile>();
        }

        public int GetNewId()
        {
            // The next id is one more than the largest. For example, ids 1 and 4 give 5, and an
            // empty list starts at 1. Deleting the highest profile lets its id be issued again.
            return List.Any() ? List.Max(p => p.Id) + 1 : 1;
        }

        public void Add(Profile profile)
        {
            profile.Id = GetNewId();
            profile.CreationTime = DateTime.Now;
            List.Add(profile);
        }

        public void Delete(Profile profile)
        {
            // Removes only the first matching entry.
            List.Remove(profile);
        }

        public static Profiles Load()
        {
            string fileName = GetUsesCentrallyManagedProfileFile() ? Options.Instance.General.CentrallyManagedProfileFile : AppData.GetAppDataPath(cFileName);
            // A missing central file is only logged. Loading still goes on with that path, and the
            // empty fallback at the end applies if nothing comes back.
            if (GetUsesCentrallyManagedProfileFile() && !File.Exists(fileName))
            {
                try
                {
                    throw new System.Exception("Centrally managed profile file does not exist.");
                }
                catch (Exception ex)
                {
                    ErrorLog.Instance.Add(new ErrorLogItem(ex, ""));
                }
            }
            Profiles obj;
            if (new Serializer(fileName).Load(out obj))
            {
                // Sorts with culture-sensitive string comparison.
                obj.List.Sort((x, y) => x.Name.CompareTo(y.Name));
                foreach (Profile profile in obj.List)
                {
                    if (profile.TaskType == Task.Types.Print)
                    {
                        // Only print profiles get their page range updated from the previous
                        // settings.
                        profile.TaskPrint.AttachmentPrintSettings.PageRange.UpdateFromPreviousSettings();
                    }
                }
            }

            return obj ?? new Profiles();
        }

        public void Save()
        {
            // Writes the local app-data file even when the profiles were loaded from the central
            // file.
            Save(AppData.GetAppDataPath(cFileName));
        }

        public void Save(string fileName)
        {
            new Serializer(fileName).Save(this);
        }

        public Profile AddCopy(Profile profileToCopy)
        {
            Profile profile = null;
            try
            {
                // A JSON round trip gives an independent copy. Its Id and Status are replaced
                // below.
                profile = JsonConvert.DeserializeObject<Profile>(JsonConvert.SerializeObject(profileToCopy, Formatting.Indented));
                // Strips any existing copy suffix, so copying a copy counts from the base name.
                // For example, "A - K (2)" becomes "A", where K is SharedGlobalStrings.Kopie.
                Regex regexToBeRemoved = new Regex(" - " + SharedGlobalStrings.Kopie + " " + @"\(\d+\)");
                profile.Name = regexToBeRemoved.Replace(profile.Name, "");
                // The base name is escaped so characters with a special regex meaning match
                // literally. The group captures the copy number.
                Regex regex = new Regex(Regex.Escape(profile.Name) + " - " + SharedGlobalStrings.Kopie + " " + @"\((\d+)\)");
                int count = 0;
                foreach (Profile prof in List)
                {
                    Match match = regex.Match(prof.Name);
                    Int32 number;
                    // The last group is the captured number.
                    if (match.Success && Int32.TryParse(match.Groups[match.Groups.Count - 1].Value, out number))
                    {
                        count = Math.Max(number, count);
                    }
                }
                // Appends the highest existing number plus one. For example, if copies (1) and (3)
                // exist, the new one is (4).
                profile.Name += string.Format(" - {0} ({1})", SharedGlobalStrings.Kopie, count + 1);
                profile.LastApplicationTime = DateTime.MinValue;
                profile.Status = new ProfileStatus();
                // Add gives the copy a new id and creation time, and Save writes it to the local
                // file straight away.
                Add(profile);
                Save();
            }
            catch (Exception ex)
            {
                ErrorLog.Instance.Add(new ErrorLogItem(ex, ""));
                // The returned profile is null only if the failure came before the copy was
                // created. Otherwise the copy is returned, possibly already added.
                MessageBox.Show(SharedGlobalStrings.FehlerBeimDuplizierenDesProfils + ": " + ex.Message);
            }
            return profile;
        }

        public static bool GetUsesCentrallyManagedProfileFile()
        {
            // A path that is only whitespace counts as not set.
            return !string.IsNullOrWhiteSpace(Options.Instance.General.CentrallyManagedProfileFile);
        }

        public static DateTime GetLastWriteTimeOfCentrallyManagedProfileFile()
        {
            // MinValue is returned when the file does not exist or its time cannot be read.
            DateTime fileLastWriteTime = DateTime.MinValue;
            try
            {
                if (File.Exists(Options.Instance.General.CentrallyManagedProfileFile))
                {
                    fileLastWriteTime = File.GetLastWriteTime(Options.Instance.General.CentrallyManagedProfileFile);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.Instance.Add(new ErrorLogItem(ex, ""));
            }
            return fileLastWriteTime;
        }

        public void ImportLastApplicationTime()
        {
            try
            {
                // add new ProfileStatusses if old Profiles have newer information
                ProfileStatusses profileStatusses = ProfileStatusses.Load();
                profileStatusses.RemoveNonExistingProfiles();
                Dictionary<int, Profile> dictProfiles = new Dictionary<int, Profile>();
                // If an id occurs twice, the first profile with that id is kept.
                foreach (Profile profile in List)
                {
                    if (!dictProfiles.ContainsKey(profile.Id))
                    {
                        dictProfiles.Add(profile.Id, profile);
                    }
                }
                foreach (Profile profile in List)
                {
                    // First raises each profile's current Status time to the obsolete field's
                    // value when that value is newer.
                    if (profile.LastApplicationTime > profile.Status.LastApplicationTime)
                    {
                        profile.Status.LastApplicationTime = profile.LastApplicationTime;
                    }
                }
                // For each stored status whose profile exists, the status takes the newer of the
                // two times and then replaces the profile's Status object.
                foreach (ProfileStatus profileStatus in profileStatusses.Dict.Values)
                {
                    if (dictProfiles.ContainsKey(profileStatus.ProfileId))
                    {
                        var profile = dictProfiles[profileStatus.ProfileId];
                        if (profile.LastApplicationTime > profileStatus.LastApplicationTime)
                        {
                            profileStatus.LastApplicationTime = profile.LastApplicationTime;
                        }
                        profile.Status = profileStatus;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged, and changes made before it stay in place.
                ErrorLog.Instance.Add(new ErrorLogItem(ex, ""));
            }
        }
    }
}
