using System;

namespace AEPShared
{
    /// <summary>
    /// items in all subscribed folders and its subfolders
    /// </summary>
    public class ReceivedItem
    {
        public DateTime ReceivedDate { get; set; }
        public string Id { get; set; }
        public string FolderPath { get; set; }
        public string Subject { get; set; }
        /// <summary>
        /// MaxValue means not yet detected.
        /// </summary>
        public DateTime DetectedDate { get; set; } = DateTime.MaxValue;
    }
}
