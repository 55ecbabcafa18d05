/*
 * Saves the content of a mail read through Redemption's RDO objects for each matching
 * save-email-content profile. Profiles must be active, of this task type, created no later than
 * the mail's detection and have the mail's folder in their filter, resolved through the RDO
 * session. For each such profile, ProcessEmailRDO saves every attachment set either whole or
 * attachment by attachment until one save succeeds, each through RunTask. Kept task data causes
 * the shared ProcessedItem to be stored and saved with the processed items.
 */
using System;
using System.Linq;
using Microsoft.Office.Interop.Outlook;
using Redemption;
using AEPShared;
using Exception = System.Exception;

namespace AEPProcessor.Classes
{
    /// <summary>
    /// Holds no fields; everything it reads or updates belongs to the ProcessData held by the base
    /// Task.
    /// </summary>
    internal class TaskSaveEmailContentRDO : Task
    {
        public TaskSaveEmailContentRDO(ProcessData processData) : base(processData) { }

        /// <summary>
        /// A thrown exception is logged, not passed on to the caller.
        /// </summary>
        public void ProcessItem(RDOMail email, ReceivedItem receivedItem)
        {
            try
            {
                ProcessEmailRDO(receivedItem, email);
            }
            catch (Exception error)
            {
                ErrorLog.Instance.Add(new ErrorLogItem(error));
            }
        }

        private void ProcessEmailRDO(ReceivedItem receivedItem, RDOMail email)
        {
            // Besides the Word instance, which may be null if starting Word failed, the item keeps
            // the RDO session and the original mail, since EMailRDO is switched per set and
            // cleared afterwards.
            ProcessedItem processedItem = new ProcessedItem(email)
            {
                EmailFolderPath = receivedItem.FolderPath,
                OutlookApplication = _processData.OutlookApplication,
                WordApplication = ProcessMonitor.GetWordApplication(),
                Session = _processData.Session,
                OriginalEMailRDO = email
            };

            for (int i = 0; i < _processData.Profiles.List.Count; i++)
            {
                // save the attachment for each profile in the list
                Profile profile = _processData.Profiles.List[i];
                if (profile.Active && profile.TaskType == AEPShared.Task.Types.SaveEmailContent)
                {
                    if (profile.CreationTime <= receivedItem.DetectedDate)
                    {
                        // first check the filter for the folder
                        var folderPaths = SubFolderHelper.GetFolderPathsRDO(_processData.Session, new System.Collections.Generic.List<Profile>() { profile });
                        if (folderPaths.Any(f => f.Equals(receivedItem.FolderPath, StringComparison.CurrentCultureIgnoreCase)))
                        {
                            // Needs no file name properties and neither filename filter. With
                            // Filename empty but FilenameDNC set, this is false while the next
                            // flag is true.
                            bool saveWholeWithAttachments = profile.TaskSaveEmails.StorageManager.GetUsesFileNameProperties() == false && String.IsNullOrEmpty(profile.Filter.Filename) && String.IsNullOrEmpty(profile.Filter.FilenameDNC);
                            // Leaves out FilenameDNC, so a mail without attachments is saved whole
                            // unless a Filename filter is set.
                            bool saveWholeWithoutAttachments = profile.TaskSaveEmails.StorageManager.GetUsesFileNameProperties() == false && String.IsNullOrEmpty(profile.Filter.Filename);
                            processedItem.Profile = profile;
                            // Built again for each matching profile.
                            EmailAttachmentSetsRDO emailAttachmentSets = new EmailAttachmentSetsRDO(email, receivedItem.FolderPath);

                            foreach (EmailAttachmentSetRDO attachmentSet in emailAttachmentSets.Items)
                            {
                                processedItem.EMailRDO = attachmentSet.Email;
                                // A set is saved whole when it has attachments and the first flag
                                // holds, or has none and the second holds; otherwise each
                                // attachment is tried in turn.
                                if ((attachmentSet.Attachments.Count > 0 && saveWholeWithAttachments) || (attachmentSet.Attachments.Count == 0 && saveWholeWithoutAttachments))
                                {
                                    // Passes true because the item's attachment is null at this
                                    // point.
                                    RunTask(profile, processedItem, true);
                                }
                                else
                                {
                                    foreach (RDOAttachment attachment in attachmentSet.Attachments)
                                    {
                                        processedItem.AttachmentRDO = attachment;
                                        // The first successful save ends the loop for this set;
                                        // false results, including logged exceptions, move on to
                                        // the next attachment.
                                        if (RunTask(profile, processedItem, false))
                                        {
                                            break;
                                        }
                                    }
                                }
                                // Reset so the next set or profile never sees a stale mail or
                                // attachment, in particular in a whole-save call that allows a
                                // null attachment.
                                processedItem.EMailRDO = null;
                                processedItem.AttachmentRDO = null;
                            }
                        }
                    }
                }
            }

            // Without kept task data the mail is neither stored nor timestamped.
            if (processedItem.GetTaskDataList().Any())
            {
                // clean up COM object references
                processedItem.CleanUpComObjects();

                // save the ProcessedItem
                _processData.ProcessedItems.Add(processedItem);

                // save the processed item so it might be recovered ass an AEPProcess issue is encountered while doing end-user interaction
                _processData.ProcessedItems.Save(ProcessedItem.ItemProcessType.Regular);

                if (!_processData.TestMode)
                {
                    _processData.IPCData.LastProcessedRegularly = DateTime.Now.Ticks;
                }
            }
        }

        /// <summary>
        /// Makes one save attempt and returns FileWriter.Save's result, or false when an exception
        /// was logged.
        /// </summary>
        private bool RunTask(Profile profile, ProcessedItem processedItem, bool allowNullAttachment)
        {
            bool result = false;
            try
            {
                // Each attempt gets new task data with the profile's file type.
                TaskDataSaveEmails taskData = new TaskDataSaveEmails()
                {
                    Profile = profile,
                    FileType = profile.TaskSaveEmails.FileType
                };

                result = FileWriter.Save(processedItem, taskData, allowNullAttachment);
                // NoMatch means no try is counted and nothing is reported.
                if (taskData.ProcessStatus != TaskData.TaskProcessStatus.NoMatch)
                {
                    taskData.Tries++;
                    _processData.EMailProcessingHasErrors |= taskData.ProcessStatus == TaskData.TaskProcessStatus.Error;
                    if (result)
                    {
                        // only play sound once per processed email
                        if (_processData.EMailProcessingHasErrors)
                        {
                            _processData.EmailManagers.Clear();
                        }
                        else if (taskData.ProcessStatus != TaskData.TaskProcessStatus.Error)
                        {
                            _processData.EmailManagers.Add(profile.EmailManager);
                            profile.Notification.ExecutePlaySound();
                        }

                        // The mail notification follows every successful save, with or without the
                        // sound.
                        profile.Notification.SendMail(processedItem, taskData);
                        _processData.ProfileStatusses.AddOrUpdateRegularlyProcessed(profile.Id);
                    }
                }

                // Task data is attached only when its status is persistable.
                if (TaskData.GetIsTaskDataPersistable(taskData.ProcessStatus))
                {
                    processedItem.AddTaskData(taskData);
                }
            }
            catch (Exception error)
            {
                ErrorLog.Instance.Add(new ErrorLogItem(error));
            }

            return result;
        }
    }
}
