/*
 * Keeps the processed items of one process type and persists them through Serializer. Regular and
 * Subsequent items go to two separate files in the app-data folder. Load drops items older than
 * the safekeeping period and falls back to an empty collection. Save sorts the items newest first
 * before writing. Clear hides the items of both files without deleting them.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace AEPShared
{
    /// <summary>
    /// Items already processed
    /// </summary>
    [Serializable]
    public class ProcessedItems
    {
        public List<ProcessedItem> Items { get; set; }
        private HashSet<string> _regularlyProcessedIds;
        private const string cFileNameR = "ProcessedItemsR.json";
        private const string cFileNameS = "ProcessedItemsS.json";

        /// <summary>
        /// Every type other than Regular maps to the S file.
        /// </summary>
        private static string GetStoragePath(ProcessedItem.ItemProcessType processType)
        {
            return AppData.GetAppDataPath(processType == ProcessedItem.ItemProcessType.Regular ? cFileNameR : cFileNameS);
        }

        /// <summary>
        /// processType is not used here; the type only matters for the path given to Load and Save.
        /// </summary>
        public ProcessedItems(ProcessedItem.ItemProcessType processType)
        {
            Items = new List<ProcessedItem>();
            _regularlyProcessedIds = new HashSet<string>();
        }

        /// <summary>
        /// Add a processed item
        /// </summary>
        public bool Add(ProcessedItem processedItem)
        {
            if (processedItem.ProcessType == ProcessedItem.ItemProcessType.Regular)
            {
                Items.Add(processedItem);
                _regularlyProcessedIds.Add(processedItem.EmailId);
            }
            else
            {
                Items.Add(processedItem);
            }
            return true;
        }

        /// <summary>
        /// Load the processed items from disk
        /// </summary>
        public static ProcessedItems Load(bool showErrorMsg, ProcessedItem.ItemProcessType processType)
        {
            ProcessedItems obj;
            if (new Serializer(GetStoragePath(processType)).Load(out obj))
            {
                // Keeps only items processed within the last SafekeepingPeriod days. For example,
                // with a period of 30, an item processed 31 days ago is dropped on load and is
                // gone from the file after the next Save.
                obj.Items = obj.Items.Where(i => i.ProcessedDate > DateTime.Now.AddDays(-Options.Instance.Log.SafekeepingPeriod)).ToList();
            }
            // If no object came back, a new empty collection is returned instead.
            return obj ?? new ProcessedItems(processType);
        }

        /// <summary>
        /// Save the processed items to disk
        /// </summary>
        public void Save(ProcessedItem.ItemProcessType processType)
        {
            // Sorts by processed date descending, and items with the same processed date by
            // received date descending.
            Items = Items.OrderByDescending(p => p.ProcessedDate).ThenByDescending(p => p.ReceivedDate).ToList();
            new Serializer(GetStoragePath(processType)).Save(this);
        }

        /// <summary>
        /// Clear the processed items
        /// </summary>
        public static void Clear()
        {
            // Loads each file, marks every item as not Visible and saves it back. Because this
            // goes through Load and Save, the retention filter and the sorting are applied as
            // well.
            var obj = Load(false, ProcessedItem.ItemProcessType.Regular);
            obj.Items.ForEach(i => i.Visible = false);
            obj.Save(ProcessedItem.ItemProcessType.Regular);
            obj = Load(false, ProcessedItem.ItemProcessType.Subsequent);
            obj.Items.ForEach(i => i.Visible = false);
            obj.Save(ProcessedItem.ItemProcessType.Subsequent);
        }
    }
}
