using System;
using System.Collections.Generic;

namespace AEPShared
{
    /// <summary>
    /// What the main program asks the post-processor to catch up: the profiles and, when
    /// LimitPeriod is set, the days from DateFrom to DateTo. Stored as "CatchUpSettings.json" in the
    /// application data folder.
    /// </summary>
    public class CatchUpSettings
    {
        private const string cFileName = "CatchUpSettings.json";

        public List<int> ProfileIDs { get; set; } = new List<int>();
        public bool LimitPeriod { get; set; }
        public DateTime DateFrom { get; set; } = DateTime.Today;
        public DateTime DateTo { get; set; } = DateTime.Today;

        /// <summary>
        /// A missing or unreadable file yields settings with no profile, never null.
        /// </summary>
        public static CatchUpSettings Load()
        {
            new Serializer(AppData.GetAppDataPath(cFileName)).Load(out CatchUpSettings value);
            return value ?? new CatchUpSettings();
        }

        public void Save()
        {
            new Serializer(AppData.GetAppDataPath(cFileName)).Save(this);
        }
    }
}
