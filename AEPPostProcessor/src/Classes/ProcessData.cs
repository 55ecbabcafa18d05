/*
 * Gathers the shared state for one post-processing run: the Outlook application and its MAPI
 * namespace, a Redemption session tied to the same MAPI session, the IPC channel, the license
 * result, and the persisted profile statuses, processed items, catch-up settings and known items,
 * all loaded in the constructor.
 */
using AEPShared;
using Redemption;
using System;

namespace AEPPostProcessor.Classes
{
    public class ProcessData
    {
        protected bool _valid;

        public ProcessedItems ProcessedItems { get; set; }

        public DateTime ProcessedDate { get; set; } = DateTime.Now;

        public int ProgressValue { get; set; } = 1;

        public int TotalCount { get; set; }

        public Microsoft.Office.Interop.Outlook.Application OutlookApplication { get; set; }

        public Microsoft.Office.Interop.Outlook.NameSpace OutlookNameSpace { get; set; }

        public RDOSession Session { get; set; }

        public IPCData IPCData { get; set; }

        public ProfileStatusses ProfileStatusses { get; set; }

        public CatchUpSettings CatchUpSettings { get; set; }

        public KnownItems KnownItems { get; set; }

        public ProcessData(Microsoft.Office.Interop.Outlook.Application outlookApplication, IPCData ipcData)
        {
            OutlookApplication = outlookApplication;
            if (outlookApplication != null)
            {
                try
                {
                    OutlookNameSpace = outlookApplication.GetNamespace("MAPI");
                    // The Redemption session reuses Outlook's MAPI session. If this fails, Session
                    // stays null and PostProcessor uses the Outlook object-model path.
                    Session = RedemptionLoader.new_RDOSession();
                    Session.MAPIOBJECT = outlookApplication.Session.MAPIOBJECT;
                }
                catch (Exception ex)
                {
                    Session = null;
                    ErrorLog.Instance.Add(new ErrorLogItem(ex));
                }
            }

            IPCData = ipcData;

            Decryption.LManager license = new AEPLManager();
            // The license is read from the application's folder under the user's roaming
            // application data, and only its Valid result is kept.
            license.ParseFileContent(System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Automatic Email Processor"));
            _valid = license.Valid;

            ProfileStatusses = ProfileStatusses.Load();
            // Statuses of profiles that no longer exist are dropped right after loading.
            ProfileStatusses.RemoveNonExistingProfiles();

            ProcessedItems = ProcessedItems.Load(true, ProcessedItem.ItemProcessType.Subsequent);
            CatchUpSettings = CatchUpSettings.Load();

            KnownItems = KnownItems.Load();
        }

        /// <summary>
        /// Records the catch-up range for the profile. It uses the fixed unlimited bounds when no
        /// period limit is set.
        /// </summary>
        public void AddOrUpdateSubsequentlyProcessed(int profileId)
        {
            DateTime dateFrom = CatchUpSettings.LimitPeriod ? CatchUpSettings.DateFrom : ProfileStatus.cUnlimitedCaughtUpFrom;
            DateTime dateTo = CatchUpSettings.LimitPeriod ? CatchUpSettings.DateTo : ProfileStatus.cUnlimitedCaughtUpTo;
            ProfileStatusses.AddOrUpdateSubsequentlyProcessed(profileId, dateFrom, dateTo);
        }
    }
}
