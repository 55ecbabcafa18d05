/*
 * Saves the attachments of a mail read through Redemption's RDO objects for each matching
 * save-attachments profile. ProcessItem guards ProcessEmailRDO, which walks the mail's attachment
 * sets and, for each attachment, every active profile of this task type created no later than the
 * mail's detection and whose folder filter, resolved through the RDO session, contains the mail's
 * folder. One ProcessedItem carries the current mail, profile, attachment and common folder path
 * into FileWriter.Save. Results raise the shared error flag, drive sound and mail notifications
 * and profile statuses, and any kept task data leads to the processed item being stored and saved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Interop.Outlook;
using Redemption;
using AEPShared;
using System.Threading;
using Exception = System.Exception;

namespace AEPProcessor.Classes
{
    /// <summary>
    /// Works only on the ProcessData held by the base Task; it has no fields of its own.
    /// </summary>
    internal class TaskSaveAttachmentsRDO : Task
    {
        public TaskSaveAttachmentsRDO(ProcessData processData) : base(processData) { }

        /// <summary>
        /// Any exception from ProcessEmailRDO is logged here instead of being passed to the caller.
        /// </summary>
        public void ProcessItem(RDOMail email, ReceivedItem receivedItem)
        {
            try
            {
                // Receives the received item first and the mail second, the reverse of this
                // method's own parameters.
                ProcessEmailRDO(receivedItem, email);
            }
            catch (Exception error)
            {
                ErrorLog.Instance.Add(new ErrorLogItem(error));
            }
        }

        private void ProcessEmailRDO(ReceivedItem receivedItem, RDOMail email)
        {
            try
            {
                // Built once per mail; every loop below overwrites its EMailRDO, Profile,
                // AttachmentRDO and CommonFolderPath, so the values at each Save call are those of
                // the current set, attachment and profile.
                ProcessedItem processedItem = new ProcessedItem(email)
                {
                    EmailFolderPath = receivedItem.FolderPath,                    
                    OutlookApplication = _processData.OutlookApplication
                };
                // Unlike the Outlook variant, the sets are built from the RDO mail and folder path
                // alone.
                EmailAttachmentSetsRDO emailAttachmentSets = new EmailAttachmentSetsRDO(email, receivedItem.FolderPath);

                foreach (EmailAttachmentSetRDO attachmentSet in emailAttachmentSets.Items)
                {
                    // The mail object of the current set replaces that of the previous set before
                    // its attachments are handled.
                    processedItem.EMailRDO = attachmentSet.Email;
                    foreach (RDOAttachment attachment in attachmentSet.Attachments)
                    {
                        // save the attachment for each profile in the list
                        foreach (Profile profile in _processData.Profiles.List)
                        {
                            // Profiles that are inactive or meant for another task type are passed
                            // over.
                            if (profile.Active && profile.TaskType == AEPShared.Task.Types.SaveAttachments)
                            {
                                // Mails detected before the profile was created are ignored by it;
                                // an equal time still matches.
                                if (profile.CreationTime <= receivedItem.DetectedDate)
                                {
                                    // first check the filter for the folder
                                    List<string> folderPaths = SubFolderHelper.GetFolderPathsRDO(_processData.Session, new List<Profile>() { profile });
                                    // The folder filter is resolved for this profile only; a match
                                    // needs case-insensitive equality, so "Inbox" matches "INBOX".
                                    if (folderPaths.Any(f => f.Equals(receivedItem.FolderPath, StringComparison.CurrentCultureIgnoreCase)))
                                    {
                                        // An empty string replaces any path left from an earlier
                                        // profile when SaveAllAttachments is off.
                                        processedItem.CommonFolderPath = profile.TaskSaveAttachments.StorageManager.SaveAllAttachments ? emailAttachmentSets.GetCommonFolderPath(profile) : "";
                                        processedItem.Profile = profile;
                                        processedItem.AttachmentRDO = attachment;
                                        // A new TaskData for each attachment and profile, holding
                                        // the attachment's file name as it was before the save.
                                        TaskDataSaveAttachments taskData = new TaskDataSaveAttachments()
                                        {
                                            Profile = profile,
                                            OriginalAttachmentName = attachment.FileName
                                        };

                                        // A failure for one attachment and profile is logged, and
                                        // the next profile is still tried.
                                        try
                                        {
                                            bool result = false;

                                            if (Options.Instance.Outlook.UseExtraThread)
                                            {
                                                // The inner catch keeps an exception on the worker
                                                // thread from escaping, since the surrounding catch
                                                // only covers the calling thread.
                                                Thread thread = new Thread(() =>
                                                {
                                                    try
                                                    {
                                                        // Attaches a new RDOSession created on the worker
                                                        // thread to the MAPI session of
                                                        // _processData.Session, so the save on this thread
                                                        // uses the same logged-on session.
                                                        RedemptionLoader.new_RDOSession().MAPIOBJECT = _processData.Session.MAPIOBJECT;
                                                        result = FileWriter.Save(processedItem, taskData, false);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        ErrorLog.Instance.Add(new ErrorLogItem(ex));
                                                    }
                                                });
                                                // Set before Start so the worker runs in a
                                                // single-threaded COM apartment.
                                                thread.SetApartmentState(ApartmentState.STA);
                                                thread.Start();
                                                // The save is given at most 120000 ms (two minutes).
                                                // On timeout result stays false and the worker
                                                // thread is aborted.
                                                if (!thread.Join(2 * 60 * 1000))
                                                {
                                                    // Joining after Abort blocks until the worker has
                                                    // stopped, so result and taskData are read only once
                                                    // it can no longer change them.
                                                    thread.Abort();
                                                    thread.Join();
                                                }
                                            }
                                            else
                                            {
                                                // Without the extra thread the save runs inline with
                                                // no time limit.
                                                result = FileWriter.Save(processedItem, taskData, false);
                                            }
                                            // NoMatch leaves Tries, the error flag and all
                                            // notifications untouched.
                                            if (taskData.ProcessStatus != TaskData.TaskProcessStatus.NoMatch)
                                            {
                                                taskData.Tries++;
                                                // Once any save reports Error the flag stays set,
                                                // because |= never clears it.
                                                _processData.EMailProcessingHasErrors |= taskData.ProcessStatus == TaskData.TaskProcessStatus.Error;
                                                if (result)
                                                {
                                                    // only play sound once per processed email
                                                    if (_processData.EMailProcessingHasErrors)
                                                    {
                                                        // With errors flagged the notified-manager list is
                                                        // emptied, which suppresses the sound but not the
                                                        // mail below.
                                                        _processData.EmailManagers.Clear();
                                                    }
                                                    else if (!_processData.EmailManagers.Contains(profile.EmailManager))
                                                    {
                                                        // The sound plays once per email manager: a second
                                                        // successful profile with the same manager finds it
                                                        // already listed.
                                                        _processData.EmailManagers.Add(profile.EmailManager);
                                                        profile.Notification.ExecutePlaySound();
                                                    }
                                                    profile.Notification.SendMail(processedItem, taskData);
                                                    // Marks the profile as regularly processed after
                                                    // each successful save.
                                                    _processData.ProfileStatusses.AddOrUpdateRegularlyProcessed(profile.Id);
                                                }
                                            }
                                            if (TaskData.GetIsTaskDataPersistable(taskData.ProcessStatus))
                                            {
                                                // Only task data whose status
                                                // GetIsTaskDataPersistable accepts is attached to
                                                // the item.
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

                // Storage and the IPC timestamp depend on at least one kept task data; otherwise
                // the mail leaves no record here.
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
                        // The time of the last regular processing is not updated in test mode.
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
