/*
 * Builds the shared state for one processing run. It attaches a Redemption session to the running
 * Outlook session, loads the profiles, the pending received items, the processed items, the
 * profile statuses and the known items, and records the Valid flag from parsing content under the
 * user's application data folder. The processors and tasks all read and write this one instance,
 * so counts and error flags set by one task are seen by the next.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using AEPShared;
using AEPShared.Classes;

using Decryption;

using Outlook = Microsoft.Office.Interop.Outlook;
using Redemption;

namespace AEPProcessor.Classes
{
    public partial class ProcessData
    {
        #region Properties

        public Profiles Profiles { get; set; }
        public ProcessedItems ProcessedItems { get; set; }

        public List<ReceivedItem> ItemsToProcess { get; set; }
        public KnownItems KnownItems { get; set; }
        public Outlook.Application OutlookApplication { get; set; }
        public Outlook.NameSpace OutlookNameSpace { get; set; }
        public RDOSession Session { get; set; }
        public IPCData IPCData { get; set; }
        public ProfileStatusses ProfileStatusses { get; set; }
        public bool IsShuttingDown => ShutdownWatcher.Instance.IsShuttingDown;
        public bool TestMode { get; set; }
        public bool Valid { get; private set; }
        public bool EMailProcessingHasErrors { get; set; }

        #endregion

        #region Constructor

        public ProcessData(Outlook.Application outlookApplication, IPCData ipcData, bool testMode)
        {
            // Created before the try so the list exists even when loading below fails. Tasks add
            // email managers to it and Processor clears it after every item.
            EmailManagers = new List<EmailManager>();

            try
            {
                OutlookApplication = outlookApplication;
                if (outlookApplication != null)
                {
                    try
                    {
                        OutlookNameSpace = outlookApplication.GetNamespace("MAPI");

                        // The Redemption session reuses Outlook's own MAPI object, so both APIs
                        // work on the same logged-on profile. If either step fails, Session stays
                        // null and Processor uses only the Outlook object model path.
                        Session = RedemptionLoader.new_RDOSession();
                        Session.MAPIOBJECT = outlookApplication.Session.MAPIOBJECT;
                    }
                    catch (Exception exception)
                    {
                        Session = null;
                        ErrorLog.Instance.Add(new ErrorLogItem(exception));
                    }
                }

                IPCData = ipcData;
                TestMode = testMode;
                Profiles = Profiles.Load();
                AEPLManager manager = new AEPLManager();
                string source = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Automatic Email Processor");
                manager.ParseFileContent(source);
                Valid = manager.Valid;

                // Oldest received first, so items are handled in arrival order.
                ItemsToProcess = ReceivedItems.Load(false).Items.OrderBy(i => i.ReceivedDate).ToList();

                ProcessedItems = ProcessedItems.Load(true, ProcessedItem.ItemProcessType.Regular);
                ProfileStatusses = ProfileStatusses.Load();
                ProfileStatusses.RemoveNonExistingProfiles();
                KnownItems = KnownItems.Load();
            }
            catch (Exception exception)
            {
                // A failure here leaves every property after the failing step unset (null or
                // false) rather than throwing to the caller.
                ErrorLog.Instance.Add(new ErrorLogItem(exception));
            }
        }

        #endregion
    }
}
