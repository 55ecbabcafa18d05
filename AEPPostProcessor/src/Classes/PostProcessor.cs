/*
 * Runs catch-up processing for a single profile, chooses the Redemption path or the Outlook
 * object-model path, then reports completion over IPC and ends the process. Shared state comes
 * from one ProcessData, which is built in the constructor and passed to whichever processor is
 * chosen.
 */
using Microsoft.Office.Interop.Outlook;
using Outlook = Microsoft.Office.Interop.Outlook;
using System;
using AEPShared;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Linq;

namespace AEPPostProcessor.Classes
{
    public class PostProcessor
    {
        private ProcessData _processData;
        public EventHandler OnBeforeExiting { get; set; }

        public PostProcessor(Outlook.Application outlookApplication, IPCData ipcData)
        {
            _processData = new ProcessData(outlookApplication, ipcData);
        }

        public void ProcessItems()
        {
            var profiles = Profiles.Load().List;
            foreach (Profile profile in profiles)
            {
                // Only the first loaded profile whose id is in the catch-up list gets processed.
                // The break ends the search after it. Its post-processing settings are overwritten
                // in memory with the catch-up period.
                if (_processData.CatchUpSettings.ProfileIDs.Contains(profile.Id))
                {
                    profile.PostProcessing.Active = true;
                    profile.PostProcessing.LimitTimeSpan = _processData.CatchUpSettings.LimitPeriod;
                    profile.PostProcessing.DateFrom = _processData.CatchUpSettings.DateFrom;
                    profile.PostProcessing.DateTo = _processData.CatchUpSettings.DateTo;

                    // Redemption is used only when ProcessData managed to attach a session and the
                    // option is on. Otherwise processing falls back to the Outlook object model.
                    if (_processData.Session != null && Options.Instance.Outlook.UseRedemption)
                    {
                        PostProcessorRDO postProcessor = new PostProcessorRDO(_processData);
                        postProcessor.ProcessItems(profile);
                    }
                    else
                    {
                        PostProcessorO postProcessor = new PostProcessorO(_processData);
                        postProcessor.ProcessItems(profile);
                    }
                    break;
                }
            }

            // The IPC flags are set before exiting, so whatever reads IPCData can see that the run
            // finished. After Environment.Exit, ProcessItems never returns to its caller.
            _processData.IPCData.PostProcessingFinished = true;
            _processData.IPCData.ExecutionStatus = IPCData.ExecutionStates.PostProcessorFinished;

            ProcessMonitor.ExitWord();
            OnBeforeExiting?.Invoke(this, EventArgs.Empty);
            System.Windows.Forms.Application.ExitThread();
            System.Environment.Exit(0);
        }

        public void AddOrUpdateSubsequentlyProcessed(int profileId)
        {
            // With no period limit, the fixed unlimited bounds from ProfileStatus are recorded in
            // place of the catch-up dates.
            DateTime dateFrom = _processData.CatchUpSettings.LimitPeriod ? _processData.CatchUpSettings.DateFrom : ProfileStatus.cUnlimitedCaughtUpFrom;
            DateTime dateTo = _processData.CatchUpSettings.LimitPeriod ? _processData.CatchUpSettings.DateTo : ProfileStatus.cUnlimitedCaughtUpTo;
            _processData.ProfileStatusses.AddOrUpdateSubsequentlyProcessed(profileId, dateFrom, dateTo);
        }
    }
}
