using System;
using Microsoft.Office.Interop.Outlook;

namespace AEPShared
{
    public static class OutlookHelper
    {
        /// <summary>
        /// Frees the COM references that are no longer used.
        /// </summary>
        public static void Collect()
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        /// <summary>
        /// Finds a folder by its path "\\Store\Folder\Sub", in which "/" and "\" inside a folder name
        /// are written "%2F" and "%5C". Null for an empty or unknown path.
        /// </summary>
        public static Folder GetFolderFromPath(NameSpace nameSpace, string path)
        {
            if (nameSpace == null || string.IsNullOrWhiteSpace(path))
            {
                return null;
            }

            string[] names = path.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
            Folders folders = nameSpace.Folders;
            Folder folder = null;
            foreach (string escapedName in names)
            {
                if (folders == null)
                {
                    return null;
                }
                string name = SubFolderHelper.ReplaceEntitiesWithSlashes(escapedName);
                Folder found = null;
                // Outlook collections are indexed from 1.
                for (int i = 1; i <= folders.Count; i++)
                {
                    if (folders[i] is Folder candidate && string.Equals(candidate.Name, name, StringComparison.OrdinalIgnoreCase))
                    {
                        found = candidate;
                        break;
                    }
                }
                if (found == null)
                {
                    return null;
                }
                folder = found;
                folders = folder.Folders;
            }
            return folder;
        }
    }
}
