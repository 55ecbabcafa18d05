/*
 * Runs one profile's task over the mails of its folders through Redemption. ProcessItems first
 * chooses the task from the profile's type. It then counts matching mails in all of the profile's
 * folders, and stores the total in ProcessData and IPCData. Only if that total is above zero does
 * it walk the same folders, apply the same message-class and date restrictions, and hand each mail
 * to the task. After that it saves the processed and known items. Errors are logged at folder,
 * email and whole-run level, so one failure does not end the others.
 */
using AEPShared;
using Redemption;
using System;
using System.Collections.Generic;

namespace AEPPostProcessor.Classes
{
    internal class PostProcessorRDO
    {
        private IProcessItemsRDO _task;
        private ProcessData _processData;

        internal ProcessData ProcessData => _processData;

        public PostProcessorRDO(ProcessData processData)
        {
            _processData = processData;
        }

        /// <summary>
        /// For any task type other than these three, _task is not assigned.
        /// </summary>
        private void SetupTaskType(Profile profile)
        {
            if (profile.TaskType == AEPShared.Task.Types.SaveAttachments)
                _task = new TaskSaveAttachmentsRDO(_processData, profile);
            else if (profile.TaskType == AEPShared.Task.Types.SaveEmailContent)
                _task = new TaskSaveEmailContentRDO(_processData, profile);
            else if (profile.TaskType == AEPShared.Task.Types.Print)
                _task = new TaskPrintRDO(_processData, profile);
        }

        public void ProcessItems(Profile profile) 
        {
            SetupTaskType(profile);

            try
            {
                // The total uses the same folder list and filters as the processing loop, so it
                // matches the number of mails that will be visited, apart from folders that throw.
                _processData.TotalCount = _processData.IPCData.PostProcessTotalCount = GetTotalEmailCount(profile);
                OutlookHelper.Collect();

                if (_processData.TotalCount > 0)
                {
                    RDOSession session = _processData.Session;
                    List<Profile> profiles = new List<Profile>();
                    profiles.Add(profile);
                    List<string> folderPaths = SubFolderHelper.GetFolderPathsRDO(session, profiles);

                    foreach (string folderPath in folderPaths)
                    {
                        ProcessFolder(profile, folderPath);

                        OutlookHelper.Collect();
                    }

                    _processData.ProcessedItems.Save(ProcessedItem.ItemProcessType.Subsequent);
                    _processData.KnownItems.Save();
                }
            }
            catch (Exception ex) { ErrorLog.Instance.Add(new ErrorLogItem(ex)); }
        }

        private void ProcessFolder(Profile profile, string folderPath)
        {
            try
            {
                RDOFolder folder = _processData.Session.GetFolderFromPath(folderPath);
                if (folder != null)
                {
                    RDOItems emails = folder.Items;

                    if (emails != null)
                    {
                        // Keeps items whose property under this tag equals 'IPM' or starts with
                        // 'IPM.Note' or 'IPM.Mail'.
                        string restriction = "\"http://schemas.microsoft.com/mapi/proptag/0x001a001e\" = 'IPM' or " +
                                             "\"http://schemas.microsoft.com/mapi/proptag/0x001a001e\" Like 'IPM.Note%' or " +
                                             "\"http://schemas.microsoft.com/mapi/proptag/0x001a001e\" Like 'IPM.Mail%'";

                        emails = emails.Restrict(restriction);

                        if (profile.PostProcessing.LimitTimeSpan)
                        {
                            // The upper bound is midnight after DateTo, so all of DateTo's day is
                            // included. A DateTo of day D gives a bound of D+1 00:00:00, and the
                            // lower bound is 00:00:00 on DateFrom.
                            emails = emails.Restrict(string.Format("[ReceivedTime] >= '{0}' And [ReceivedTime] <= '{1}'", profile.PostProcessing.DateFrom.ToString("yyyy-MM-dd 00:00:00"), profile.PostProcessing.DateTo.AddDays(1.0).ToString("yyyy-MM-dd 00:00:00")));
                        }

                        // Sorted newest first. The loop runs from the last index down to 1, so the
                        // oldest mail is handled first.
                        emails.Sort("ReceivedTime", true);

                        for (int emailIndex = emails.Count; emailIndex >= 1; emailIndex--)
                        {
                            // Cancelling returns from this folder only. Each remaining folder then
                            // stops at its first check, and ProcessItems still saves the processed
                            // and known items.
                            if (_processData.IPCData.CancelPostProcessing)
                                return;

                            ProcessEmail(emails, emailIndex, folderPath);

                            if (emailIndex % 10 == 0)
                                OutlookHelper.Collect();
                        }
                    }
                }
            }
            catch (Exception ex) { ErrorLog.Instance.Add(new ErrorLogItem(ex)); }
        }

        /// <summary>
        /// Items that are not mails are skipped. An exception is logged for this email only, so the
        /// folder loop carries on.
        /// </summary>
        public void ProcessEmail(RDOItems emails, int index, string folderPath)
        {
            try
            {
                RDOMail email = emails[index] as RDOMail;
                if (email != null)
                {
                    _task.ProcessItem(email, folderPath);
                }
            }
            catch (Exception ex) { ErrorLog.Instance.Add(new ErrorLogItem(ex)); }
        }

        private int GetTotalEmailCount(Profile profile)
        {
            int totalCount = 0;

            RDOSession session = _processData.Session;
            List<Profile> profiles = new List<Profile>();
            profiles.Add(profile);
            List<string> folderPaths = SubFolderHelper.GetFolderPathsRDO(session, profiles);

            foreach (string folderPath in folderPaths)
            {
                totalCount += GetFolderEmailCount(profile, folderPath);

                OutlookHelper.Collect();
            }

            return totalCount;
        }

        /// <summary>
        /// Applies the same restrictions as ProcessFolder. A folder that is missing or that throws
        /// counts as 0.
        /// </summary>
        private int GetFolderEmailCount(Profile profile, string folderPath)
        {
            int count = 0;
            try
            {
                RDOFolder folder = _processData.Session.GetFolderFromPath(folderPath);
                if (folder != null)
                {
                    RDOItems emails = folder.Items;
                    if (emails != null)
                    {
                        string restriction = "\"http://schemas.microsoft.com/mapi/proptag/0x001a001e\" = 'IPM' or " +
                                             "\"http://schemas.microsoft.com/mapi/proptag/0x001a001e\" Like 'IPM.Note%' or " +
                                             "\"http://schemas.microsoft.com/mapi/proptag/0x001a001e\" Like 'IPM.Mail%'";

                        emails = emails.Restrict(restriction);

                        if (profile.PostProcessing.LimitTimeSpan)
                        {
                            emails = emails.Restrict(string.Format("[ReceivedTime] >= '{0}' And [ReceivedTime] <= '{1}'", profile.PostProcessing.DateFrom.ToString("yyyy-MM-dd 00:00:00"), profile.PostProcessing.DateTo.AddDays(1.0).ToString("yyyy-MM-dd 00:00:00")));
                        }

                        count += emails.Count;
                    }
                }
            }
            catch (Exception ex) { ErrorLog.Instance.Add(new ErrorLogItem(ex)); }
            return count;
        }
    }
}
