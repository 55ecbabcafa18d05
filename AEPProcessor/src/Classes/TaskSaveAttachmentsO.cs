/*
 * Saves the attachments of one Outlook mail for each matching save-attachments profile and records
 * the results for later handling. ProcessItem guards ProcessEmail, which works through the mail's
 * attachment sets. Each attachment is tried against every active profile of that task type that
 * existed when the mail was detected and whose folder filter covers the mail's folder. One
 * ProcessedItem is reused throughout: its EMail, Profile, Attachment and CommonFolderPath are set
 * before each FileWriter.Save call, which reads them. Outcomes update the shared ProcessData: the
 * error flag, the notified email managers, profile statuses and, when any task data was kept, the
 * saved list of processed items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Interop.Outlook;
using AEPShared;
using System.Threading;
using Exception = System.Exception;

namespace AEPProcessor.Classes
{
    /// <summary>
    /// Keeps no state of its own; everything it reads or changes lives in the ProcessData held by
    /// the base Task.
    /// </summary>
    internal class TaskSaveAttachmentsO : Task
    {
        public TaskSaveAttachmentsO(ProcessData processData) : base(processData) { }

        /// <summary>
        /// Logs rather than rethrows any exception from ProcessEmail, so a failing mail does not
        /// reach the caller.
        /// </summary>
        public void ProcessItem(Microsoft.Office.Interop.Outlook.Application outlookApplication, MailItem email, ReceivedItem receivedItem)
        {
            try
            {
                ProcessEmail(receivedItem, email);
            }
            catch (Exception error)
            {
                ErrorLog.Instance.Add(new ErrorLogItem(error));
            }
        }

        private void ProcessEmail(ReceivedItem receivedItem, MailItem email)
        {
            try
            {
                // Created once per mail and shared by every set, attachment and profile below.
                // Loop fields overwrite the previous iteration's values, so each one must be
                // assigned before its Save call.
                ProcessedItem processedItem = new ProcessedItem(email)
                {
                    EmailFolderPath = receivedItem.FolderPath,                    
                    OutlookApplication = _processData.OutlookApplication
                };
                // Each set pairs a mail object with its attachments; processedItem.EMail follows
                // the set currently being handled.
                EmailAttachmentSetsO emailAttachmentSets = new EmailAttachmentSetsO(email, receivedItem.FolderPath, _processData.OutlookApplication);

                foreach (EmailAttachmentSetO attachmentSet in emailAttachmentSets.Items)
                {
                    processedItem.EMail = attachmentSet.Email;
                    foreach (Attachment attachment in attachmentSet.Attachments)
                    {
                        // save the attachment for each profile in the list
                        foreach (Profile profile in _processData.Profiles.List)
                        {
                            // Only active profiles of the save-attachments type take part; all
                            // others are skipped for every attachment.
                            if (profile.Active && profile.TaskType == AEPShared.Task.Types.SaveAttachments)
                            {
                                // A profile created after the mail was detected does not act on
                                // it; an equal time still counts.
                                if (profile.CreationTime <= receivedItem.DetectedDate)
                                {
                                    // first check the filter for the folder
                                    List<string> folderPaths = SubFolderHelper.GetFolderPathsO(_processData.OutlookNameSpace, new List<Profile>() { profile });
                                    // The folder list is resolved for this single profile, and the
                                    // mail's folder must equal one entry, ignoring case under the
                                    // current culture: "Inbox" matches "inbox".
                                    if (folderPaths.Any(f => f.Equals(receivedItem.FolderPath, StringComparison.CurrentCultureIgnoreCase)))
                                    {
                                        // Without SaveAllAttachments the field is reset to the
                                        // empty string, so a path computed for an earlier profile
                                        // does not carry over.
                                        processedItem.CommonFolderPath = profile.TaskSaveAttachments.StorageManager.SaveAllAttachments ? emailAttachmentSets.GetCommonFolderPath(profile) : "";
                                        processedItem.Profile = profile;
                                        processedItem.Attachment = attachment;
                                        // A fresh TaskData for each attachment and profile pair,
                                        // keeping the attachment's file name as read before
                                        // saving.
                                        TaskDataSaveAttachments taskData = new TaskDataSaveAttachments()
                                        {
                                            Profile = profile,
                                            OriginalAttachmentName = attachment.FileName
                                        };

                                        // An exception in one save is logged and the loop goes on
                                        // with the next profile.
                                        try
                                        {
                                            bool result = false;

                                            // On the extra STA thread the save is given at most
                                            // two minutes (2 * 60 * 1000 = 120000 ms). If it runs
                                            // past that, result stays false and the thread is
                                            // aborted before this loop goes on.
                                            if (Options.Instance.Outlook.UseExtraThread)
                                            {
                                                // The lambda captures result, processedItem and
                                                // taskData. The inner catch is needed because an
                                                // exception on this worker thread would not reach
                                                // the catch around it.
                                                Thread thread = new Thread(() =>
                                                {
                                                    try
                                                    {
                                                        result = FileWriter.Save(processedItem, taskData, false);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        ErrorLog.Instance.Add(new ErrorLogItem(ex));
                                                    }
                                                });
                                                // Must be set before Start; the save then runs in a
                                                // single-threaded COM apartment.
                                                thread.SetApartmentState(ApartmentState.STA);
                                                thread.Start();
                                                if (!thread.Join(2 * 60 * 1000))
                                                {
                                                    // The Join after Abort waits until the thread has
                                                    // actually ended, so result and taskData are not
                                                    // read while the save might still write them.
                                                    thread.Abort();
                                                    thread.Join();
                                                }
                                            }
                                            else
                                            {
                                                // Without the option the save runs on the calling
                                                // thread with no time limit.
                                                result = FileWriter.Save(processedItem, taskData, false);
                                            }
                                            // A NoMatch status counts as no attempt: Tries, the
                                            // error flag and the notifications are left alone.
                                            if (taskData.ProcessStatus != TaskData.TaskProcessStatus.NoMatch)
                                            {
                                                taskData.Tries++;
                                                // The |= operator can only raise the flag, so one
                                                // Error keeps it set for every later profile and
                                                // attachment handled with this ProcessData.
                                                _processData.EMailProcessingHasErrors |= taskData.ProcessStatus == TaskData.TaskProcessStatus.Error;
                                                if (result)
                                                {
                                                    // only play sound once per processed email
                                                    if (_processData.EMailProcessingHasErrors)
                                                    {
                                                        // While errors are flagged the list is emptied, so
                                                        // no manager counts as already notified; the
                                                        // notification mail below is still sent.
                                                        _processData.EmailManagers.Clear();
                                                    }
                                                    else if (!_processData.EmailManagers.Contains(profile.EmailManager))
                                                    {
                                                        // The sound plays once per email manager. If two
                                                        // profiles with the same manager both save
                                                        // successfully, the second finds the manager in the
                                                        // list and stays silent.
                                                        _processData.EmailManagers.Add(profile.EmailManager);
                                                        profile.Notification.ExecutePlaySound();
                                                    }
                                                    // Sent after every successful save, whether or not
                                                    // the sound played.
                                                    profile.Notification.SendMail(processedItem, taskData);
                                                    _processData.ProfileStatusses.AddOrUpdateRegularlyProcessed(profile.Id);
                                                }
                                            }
                                            // Only statuses accepted by GetIsTaskDataPersistable
                                            // are kept, and the item below is stored only when at
                                            // least one was.
                                            if (TaskData.GetIsTaskDataPersistable(taskData.ProcessStatus))
                                            {
                                                processedItem.AddTaskData(taskData);
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            ErrorLog.Instance.Add(new ErrorLogItem(ex));
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // When no task data was kept, nothing is stored and the IPC timestamp stays
                // unchanged.
                if (processedItem.GetTaskDataList().Any())
                {
                    // clean up COM object references
                    processedItem.CleanUpComObjects();

                    // save ProcesseItem in the list that will be processes when back into the AEPProcess class
                    _processData.ProcessedItems.Add(processedItem);

                    // save the processed item so it might be recovered ass an AEPProcess issue is encountered while doing end-user interaction
                    _processData.ProcessedItems.Save(ProcessedItem.ItemProcessType.Regular);

                    if (!_processData.TestMode)
                    {
                        // Test runs leave the time of the last regular processing untouched.
                        _processData.IPCData.LastProcessedRegularly = DateTime.Now.Ticks;
                    }
                }
            }
            catch (Exception error)
            {
                ErrorLog.Instance.Add(new ErrorLogItem(error));
            }
        }
    }
}
