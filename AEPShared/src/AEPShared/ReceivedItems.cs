using System.Collections.Generic;

namespace AEPShared
{
    /// <summary>
    /// Mails the main program found in the subscribed folders and hands to the processor, stored as
    /// "ReceivedItems.json" in the application data folder.
    /// </summary>
    public class ReceivedItems
    {
        private const string cFileName = "ReceivedItems.json";

        public List<ReceivedItem> Items { get; set; } = new List<ReceivedItem>();

        /// <summary>
        /// A missing or unreadable file yields an empty list, never null.
        /// </summary>
        public static ReceivedItems Load(bool showErrorMsg)
        {
            new Serializer(AppData.GetAppDataPath(cFileName)).Load(out ReceivedItems value);
            return value ?? new ReceivedItems();
        }

        public void Save()
        {
            new Serializer(AppData.GetAppDataPath(cFileName)).Save(this);
        }
    }
}
