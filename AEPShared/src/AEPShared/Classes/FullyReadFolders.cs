/*
 * Persists a set of strings in FullyReadFolders.json under the app data path. Load falls back to
 * an empty set when the serializer yields null, and Save writes the current Items back to the same
 * file.
 */
using System.Collections.Generic;

namespace AEPShared.Classes
{
    public class FullyReadFolders
    {
        private const string cFileName = "FullyReadFolders.json";

        public HashSet<string> Items { get; set; } = new HashSet<string>();

        public static FullyReadFolders Load()
        {
            Serializer serializer = new Serializer(AppData.GetAppDataPath(cFileName));
            serializer.Load(out FullyReadFolders folders);

            return folders ?? new FullyReadFolders();
        }

        public void Save()
        {
            Serializer serializer = new Serializer(AppData.GetAppDataPath(cFileName));
            serializer.Save(this);
        }
    }
}
