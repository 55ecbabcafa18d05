using System.Collections.Generic;

namespace AEPShared
{
    /// <summary>
    /// Mails already handled by a processor or post-processor run, by folder path and entry id,
    /// stored as "KnownItems.json" in the application data folder.
    /// </summary>
    public class KnownItems
    {
        public enum ProcessStates
        {
            ProcessedRegularly,
            SubsequentlyProcessed
        }

        private const string cFileName = "KnownItems.json";

        /// <summary>
        /// Folder path -> entry id -> how the mail was handled.
        /// </summary>
        public Dictionary<string, Dictionary<string, ProcessStates>> Folders { get; set; } = new Dictionary<string, Dictionary<string, ProcessStates>>();

        /// <summary>
        /// A missing or unreadable file yields an empty list, never null.
        /// </summary>
        public static KnownItems Load()
        {
            new Serializer(AppData.GetAppDataPath(cFileName)).Load(out KnownItems value);
            return value ?? new KnownItems();
        }

        public void Save()
        {
            new Serializer(AppData.GetAppDataPath(cFileName)).Save(this);
        }

        /// <summary>
        /// A mail added again keeps the latest state.
        /// </summary>
        public void Add(string folderPath, string entryId, ProcessStates state)
        {
            if (!Folders.TryGetValue(folderPath, out var items))
            {
                items = new Dictionary<string, ProcessStates>();
                Folders.Add(folderPath, items);
            }
            items[entryId] = state;
        }

        public bool Contains(string folderPath, string entryId)
        {
            return Folders.TryGetValue(folderPath, out var items) && items.ContainsKey(entryId);
        }
    }
}
