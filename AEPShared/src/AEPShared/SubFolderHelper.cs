/*
 * Collects the distinct Outlook folder paths selected across profiles, optionally with all
 * descendant folders, either through Outlook interop (GetFolderPathsO) or through Redemption RDO
 * objects (GetFolderPathsRDO). Both paths keep a dictionary from path to check state and walk
 * breadth-first. Each pass marks the NotCheckedYet entries Checked and adds their children as
 * NotCheckedYet, and passes repeat until none remain. Paths are "\\" followed by folder names
 * joined with "\", with slashes inside names written as %2F and %5C. OutlookHelper.Collect is
 * called periodically between steps.
 */
using Microsoft.Office.Interop.Outlook;
using Newtonsoft.Json;
using Redemption;
using System;
using System.Collections.Generic;
using System.Linq;
using NameSpace = Microsoft.Office.Interop.Outlook.NameSpace;

namespace AEPShared
{
    public static class SubFolderHelper
    {
        /// <summary>
        /// NotCheckedYet marks a folder whose direct subfolders still have to be read; Checked
        /// marks one already read or taken without subfolders.
        /// </summary>
        public enum SubfolderCheckStates
        {
            Checked,
            NotCheckedYet,
        }

        /// <summary>
        /// Each selected path is added once across all profiles. When two profiles share a path,
        /// the first profile's IncludingSubFolders setting decides, and a path already found as a
        /// subfolder is not added again.
        /// </summary>
        public static List<string> GetFolderPathsO(NameSpace nameSpace, List<Profile> profiles)
        {
            Dictionary<string, SubfolderCheckStates> folderPathDict = new Dictionary<string, SubfolderCheckStates>();

            foreach (Profile profile in profiles)
            {
                foreach (string folderPath in profile.FolderManager.CheckedFoldersList)
                {
                    int count = 0;

                    if (!folderPathDict.ContainsKey(folderPath))
                    {
                        bool readSubfolders = profile.FolderManager.IncludingSubFolders;
                        // A folder taken without subfolders counts as checked, so a later
                        // folder's expansion pass does not read its subfolders.
                        var checkState = readSubfolders ? SubfolderCheckStates.NotCheckedYet : SubfolderCheckStates.Checked;

                        AddFolder(nameSpace, folderPathDict, folderPath, readSubfolders, checkState);
                        if (count++ % 10 == 0)
                        {
                            OutlookHelper.Collect();
                        }
                    }
                    OutlookHelper.Collect();
                }
            }

            return folderPathDict.Keys.ToList();
        }

        private static void AddFolder(NameSpace nameSpace, Dictionary<string, SubfolderCheckStates> folderPathDict, string folderPath, bool readSubfolders, SubfolderCheckStates checkState)
        {
            // Dictionary.Add throws on a duplicate key, so callers check ContainsKey first.
            folderPathDict.Add(folderPath, checkState);

            if (readSubfolders)
            {
                // Each pass reads the current NotCheckedYet set and may add new NotCheckedYet
                // children. The loop ends after a pass that adds none.
                do
                {
                    // The snapshot from ToList is needed because AddSubfoldersFromFolder changes
                    // the dictionary, and enumerating it directly would throw.
                    List<string> folderPathsToProcess = folderPathDict.Where(p => p.Value == SubfolderCheckStates.NotCheckedYet).Select(p => p.Key).ToList();
                    int count = 0;
                    foreach (var folderPathToProcess in folderPathsToProcess)
                    {
                        AddSubfoldersFromFolder(nameSpace, folderPathToProcess, folderPathDict);
                        if (count++ % 10 == 0)
                        {
                            OutlookHelper.Collect();
                        }
                    }

                } while (folderPathDict.Values.Any(v => v == SubfolderCheckStates.NotCheckedYet));
            }
        }

        private static void AddSubfoldersFromFolder(NameSpace nameSpace, string folderPath, Dictionary<string, SubfolderCheckStates> folderPathDict)
        {
            try
            {
                // The folder is marked Checked before any lookup, so a folder that cannot be found
                // or read still leaves the NotCheckedYet set and the outer loop can end.
                folderPathDict[folderPath] = SubfolderCheckStates.Checked;
                var folder = OutlookHelper.GetFolderFromPath(nameSpace, folderPath);
                if (folder == null)
                {
                    return;
                }
                Microsoft.Office.Interop.Outlook.Folders subFolders = folder.Folders;
                // Outlook collections are 1-based, and Collect runs after every fifth subfolder.
                for (int i = 1; i <= subFolders.Count; i++)
                {
                    AddSubfolder(subFolders, i, folderPathDict);

                    if (i % 5 == 0)
                    {
                        OutlookHelper.Collect();
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.Instance.Add(new ErrorLogItem(ex));
            }
        }

        /// <summary>
        /// Example: "A/B" becomes "A%2FB", so a slash inside a folder name is not read as the path
        /// separator.
        /// </summary>
        public static string ReplaceSlashesWithEntities(string s)
        {
            // eigentlich nur für einfache Slashes verwenden; nicht für doppelte,
            // wie sie in \\Ebene1\Ebene2 vorkommen

            return s.Replace("/", "%2F").Replace("\\", "%5C");
        }

        /// <summary>
        /// Reverses ReplaceSlashesWithEntities: "A%2FB" becomes "A/B".
        /// </summary>
        public static string ReplaceEntitiesWithSlashes(string s)
        {
            return s.Replace("%2F", "/").Replace("%5C", "\\");
        }

        /// <summary>
        /// Builds the full path by prepending each ancestor's escaped name until Parent is no
        /// longer a Folder. Example: subfolder "Q1/Q2" under "Inbox" under "Mailbox" gives
        /// \\Mailbox\Inbox\Q1%2FQ2.
        /// </summary>
        private static void AddSubfolder(Microsoft.Office.Interop.Outlook.Folders folders, int index, Dictionary<string, SubfolderCheckStates> folderPathDict)
        {
            try
            {
                if (folders[index] is Microsoft.Office.Interop.Outlook.Folder subFolder)
                {
                    var folderPath = ReplaceSlashesWithEntities(subFolder.Name);

                    Microsoft.Office.Interop.Outlook.Folder parentFolder = subFolder.Parent;
                    while (parentFolder is Microsoft.Office.Interop.Outlook.Folder pFolder)
                    {
                        folderPath = ReplaceSlashesWithEntities(pFolder.Name) + "\\" + folderPath;
                        parentFolder = pFolder.Parent as Microsoft.Office.Interop.Outlook.Folder;
                    }

                    folderPath = @"\\" + folderPath;

                    // A path already present keeps its state, so a folder reached twice is read
                    // only once.
                    if (!folderPathDict.ContainsKey(folderPath))
                    {
                        folderPathDict.Add(folderPath, SubfolderCheckStates.NotCheckedYet);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.Instance.Add(new ErrorLogItem(ex));
            }
        }


        public static List<string> GetFolderPathsRDO(RDOSession session, List<Profile> profiles)
        {
            // ein RDOSession-Objekt für alle Profile, die ausgeführt werden

            Dictionary<string, SubfolderCheckStates> folderPathDict = new Dictionary<string, SubfolderCheckStates>();
            // Hiermit werden die nicht korrekten Separatoren, die bei subfolder.FolderPath auftreten, 
            // aufgelöst.
            Dictionary<string, string> folderPathWithEntitiesDict = new Dictionary<string, string>();

            // folderPathWithEntitiesDict maps each FolderPath as RDO reports it to the escaped
            // path built here. AddSubfolderRDO looks up a child's parent in it, and both
            // dictionaries are shared by all profiles in this call.
            foreach (Profile profile in profiles)
            {
                int count = 0;

                foreach (string folderPath in profile.FolderManager.CheckedFoldersList)
                {
                    if (!folderPathDict.ContainsKey(folderPath))
                    {
                        bool readSubfolders = profile.FolderManager.IncludingSubFolders;
                        // A folder taken without subfolders counts as checked, so a later
                        // folder's expansion pass does not read its subfolders.
                        var checkState = readSubfolders ? SubfolderCheckStates.NotCheckedYet : SubfolderCheckStates.Checked;

                        AddFolderRDO(session, folderPathDict, folderPathWithEntitiesDict, folderPath, readSubfolders, checkState);
                        // The counter restarts for each profile, so Collect runs on the first,
                        // eleventh, twenty-first… newly added folder of each profile.
                        if (count++ % 10 == 0)
                        {
                            OutlookHelper.Collect();
                        }
                    }
                }
                OutlookHelper.Collect();
            }

            return folderPathDict.Keys.ToList();
        }

        private static void AddFolderRDO(RDOSession session, Dictionary<string, SubfolderCheckStates> folderPathDict, Dictionary<string, string> folderPathWithEntitiesDict, string folderPath, bool readSubfolders, SubfolderCheckStates checkState)
        {
            folderPathDict.Add(folderPath, checkState);
            if (readSubfolders)
            {
                // Only the start folder is registered here; its descendants are registered by
                // AddSubfolderRDO as they are found, so each child can find its parent's escaped
                // path. If the path cannot be resolved, nothing is registered.
                if (session.GetFolderFromPath(folderPath) is RDOFolder2 rdoFolder)
                {
                    // Beim Aufruf von RDOFolder2.FolderPath kommt es bei Konvertierungsproblemen zu Exceptions.
                    folderPathWithEntitiesDict.Add(rdoFolder.FolderPath, folderPath);
                }
                do
                {
                    List<string> folderPathsToProcess = folderPathDict.Where(p => p.Value == SubfolderCheckStates.NotCheckedYet).Select(p => p.Key).ToList();
                    int count = 0;
                    foreach (var folderPathToProcess in folderPathsToProcess)
                    {
                        AddSubfoldersFromFolderRDO(session, folderPathToProcess, folderPathDict, folderPathWithEntitiesDict);
                        if (count++ % 10 == 0)
                        {
                            OutlookHelper.Collect();
                        }
                    }

                } while (folderPathDict.Values.Any(v => v == SubfolderCheckStates.NotCheckedYet));
            }
        }

        private static void AddSubfoldersFromFolderRDO(RDOSession session, string folderPath, Dictionary<string, SubfolderCheckStates> folderPathDict, Dictionary<string, string> folderPathWithEntitiesDict)
        {
            try
            {
                // As in AddSubfoldersFromFolder, marking the folder first keeps the outer loop
                // from repeating a folder that fails.
                folderPathDict[folderPath] = SubfolderCheckStates.Checked;
                var folder = session.GetFolderFromPath(folderPath);
                if (folder == null)
                {
                    return;
                }
                RDOFolders subFolders = folder.Folders;
                for (int i = 1; i <= subFolders.Count; i++)
                {
                    AddSubfolderRDO(subFolders, i, folderPathDict, folderPathWithEntitiesDict);
                    if (i % 10 == 0)
                    {
                        OutlookHelper.Collect();
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.Instance.Add(new ErrorLogItem(ex));
            }
        }

        /// <summary>
        /// Unlike AddSubfolder, this method takes the path from the parent's entry in
        /// folderPathWithEntitiesDict. For example, parent \\Mailbox\Inbox plus child "Q1/Q2" gives
        /// \\Mailbox\Inbox\Q1%2FQ2. A parent missing from that map throws with a dump of the map,
        /// which the catch below logs, so that child is skipped. A Parent that is not an RDOFolder2
        /// leaves the bare escaped name.
        /// </summary>
        private static void AddSubfolderRDO(RDOFolders folders, int i, Dictionary<string, SubfolderCheckStates> folderPathDict, Dictionary<string, string> folderPathWithEntitiesDict)
        {
            try
            {
                if (folders[i] is RDOFolder2 subFolder)
                {
                    var folderPath = ReplaceSlashesWithEntities(subFolder.Name);

                    if (subFolder.Parent is RDOFolder2 parentFolder)
                    {
                        if (!folderPathWithEntitiesDict.ContainsKey(parentFolder.FolderPath))
                        {
                            var debugInformation = $"parentFolder.FolderPath: {parentFolder.FolderPath} ----- " + JsonConvert.SerializeObject(folderPathWithEntitiesDict, Formatting.Indented);
                            throw new Exception($"Error: {debugInformation}");
                        }
                        folderPath = $"{folderPathWithEntitiesDict[parentFolder.FolderPath]}\\{folderPath}";
                        // Registering the child lets its own subfolders resolve their path in the
                        // next pass.
                        folderPathWithEntitiesDict.Add(subFolder.FolderPath, folderPath);
                    }

                    if (!folderPathDict.ContainsKey(folderPath))
                    {
                        folderPathDict.Add(folderPath, SubfolderCheckStates.NotCheckedYet);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.Instance.Add(new ErrorLogItem(ex));
            }
        }

    }
}
