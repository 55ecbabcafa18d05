/*
 * Saves the content of an Outlook mail for each matching save-email-content profile. For each
 * profile that is active, created no later than the mail's detection and whose folder filter
 * covers the mail's folder, ProcessEmail walks the mail's attachment sets. Each set is either
 * saved once as a whole or tried attachment by attachment until one save succeeds. RunTask makes
 * one FileWriter.Save call and updates the shared error flag, notifications and profile status.
 * Kept task data causes the ProcessedItem to be stored and saved.
 */
using System;
using System.Linq;
using Microsoft.Office.Interop.Outlook;
using AEPShared;
using Microsoft.Office.Interop.Word;
using Application = Microsoft.Office.Interop.Outlook.Application;
using Exception = System.Exception;

namespace AEPProcessor.Classes
{
    /// <summary>
    /// All state it touches belongs to the ProcessData held by the base Task.
    /// </summary>
    internal class TaskSaveEmailContentO : Task
    {
        public TaskSaveEmailContentO(ProcessData processData) : base(processData) { }

        /// <summary>
        /// Exceptions from ProcessEmail, which has no catch of its own, are logged here.
        /// </summary>
        public void ProcessItem(Application outlookApplication, MailItem email, ReceivedItem receivedItem)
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
            // WordApplication comes from ProcessMonitor and is null when Word could not be
            // started; the same item is reused for every profile and set.
            ProcessedItem processedItem = new ProcessedItem(email)
            {
                EmailFolderPath = receivedItem.FolderPath,
                OutlookApplication = _processData.OutlookApplication,
                WordApplication = ProcessMonitor.GetWordApplication()
            };

            // Profiles are walked by index, and each one that passes the checks below gets its own
            // attachment sets.
            for (int i = 0; i < _processData.Profiles.List.Count; i++)
            {
                // save the attachment for each profile in the list
                Profile profile = _processData.Profiles.List[i];
                if (profile.Active && profile.TaskType == AEPShared.Task.Types.SaveEmailContent)
                {
                    if (profile.CreationTime <= receivedItem.DetectedDate)
                    {
                        // first check the filter for the folder
                        var folderPaths = SubFolderHelper.GetFolderPathsO(_processData.OutlookNameSpace, new System.Collections.Generic.List<Profile>() { profile });
                        // The mail's folder must equal one of this profile's resolved folders,
                        // ignoring case under the current culture.
                        if (folderPaths.Any(f => f.Equals(receivedItem.FolderPath, StringComparison.CurrentCultureIgnoreCase)))
                        {
                            // True when file names come neither from the storage properties nor from
                            // either filename filter. A mail with attachments is then saved once as a
                            // whole.
                            bool saveWholeWithAttachments = profile.TaskSaveEmails.StorageManager.GetUsesFileNameProperties() == false && String.IsNullOrEmpty(profile.Filter.Filename) && String.IsNullOrEmpty(profile.Filter.FilenameDNC);
                            // Ignores FilenameDNC, so a mail without attachments is saved whole even
                            // when only that filter is set.
                            bool saveWholeWithoutAttachments = profile.TaskSaveEmails.StorageManager.GetUsesFileNameProperties() == false && String.IsNullOrEmpty(profile.Filter.Filename);
                            processedItem.Profile = profile;
                            // Rebuilt for each matching profile, so each profile sees a freshly
                            // built set list.
                            EmailAttachmentSetsO emailAttachmentSets = new EmailAttachmentSetsO(email, receivedItem.FolderPath, _processData.OutlookApplication);

                            foreach (EmailAttachmentSetO attachmentSet in emailAttachmentSets.Items)
                            {
                                processedItem.EMail = attachmentSet.Email;
                                // Chooses whole versus per-attachment saving. If only FilenameDNC
                                // is set, a set with 2 attachments goes through the per-attachment
                                // loop, while a set with none is saved whole; a set with no
                                // attachments and a Filename filter is skipped entirely.
                                if ((attachmentSet.Attachments.Count > 0 && saveWholeWithAttachments) || (attachmentSet.Attachments.Count == 0 && saveWholeWithoutAttachments))
                                {
                                    // allowNullAttachment is true because the item may carry no
                                    // attachment here.
                                    RunTask(profile, processedItem, true);
                                }
                                else
                                {
                                    foreach (Attachment attachment in attachmentSet.Attachments)
                                    {
                                        processedItem.Attachment = attachment;
                                        // The loop stops at the first attachment whose save
                                        // succeeds, so each set yields at most one successful
                                        // per-attachment save; a failing or throwing attempt moves
                                        // on to the next attachment.
                                        if (RunTask(profile, processedItem, false))
                                        {
                                            break;
                                        }
                                    }
                                }
                                // Clearing both fields keeps the previous set's mail and
                                // attachment from reaching the next whole-save call, which allows
                                // a null attachment.
                                processedItem.EMail = null;
                                processedItem.Attachment = null;
                            }
                        }
                    }
                }
            }

            // The item is stored only when a RunTask call kept task data.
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
        /// Returns true only when FileWriter.Save reported success without throwing; any exception
        /// is logged and yields false.
        /// </summary>
        private bool RunTask(Profile profile, ProcessedItem processedItem, bool allowNullAttachment)
        {
            bool result = false;
            try
            {
                // A fresh TaskData for each attempt, carrying the profile's configured file type.
                TaskDataSaveEmails taskData = new TaskDataSaveEmails()
                {
                    Profile = profile,
                    FileType = profile.TaskSaveEmails.FileType
                };

                result = FileWriter.Save(processedItem, taskData, allowNullAttachment);
                // A NoMatch status counts as no attempt, so no try, error or notification follows.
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

                        // Sent on every successful save, also after errors have been flagged.
                        profile.Notification.SendMail(processedItem, taskData);
                        _processData.ProfileStatusses.AddOrUpdateRegularlyProcessed(profile.Id);
                    }
                }

                // Only task data with a persistable status is attached to the item.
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
