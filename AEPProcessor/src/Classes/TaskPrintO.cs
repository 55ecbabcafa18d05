/*
 * Prints the message and/or its attachments for every active print profile that watches the folder
 * the item arrived in, using the Outlook object model. One ProcessedItem is shared by all matching
 * profiles and collects the task data of every print attempt. It is saved only if some task data
 * was kept. RunTask performs each print, optionally on a separate STA thread, and feeds the
 * outcome into the shared error flag, the email managers, the notifications and the profile
 * statuses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using AEPShared;

using Outlook = Microsoft.Office.Interop.Outlook;

namespace AEPProcessor.Classes
{
    internal class TaskPrintO : Task
    {
        public TaskPrintO(ProcessData processData) : base(processData)
        {
        }

        public void ProcessItem(Outlook.Application outlookApplication, Outlook.MailItem email, ReceivedItem receivedItem)
        {
            try
            {
                ProcessEmail(receivedItem, email);
            }
            catch (Exception exception)
            {
                ErrorLog.Instance.Add(new ErrorLogItem(exception));
            }
        }

        private void ProcessEmail(ReceivedItem receivedItem, Outlook.MailItem email)
        {
            // WordApplication is obtained once per mail and reused for every profile's print
            // tasks.
            ProcessedItem processedItem = new ProcessedItem(email)
            {
                EmailFolderPath = receivedItem.FolderPath,
                OutlookApplication = _processData.OutlookApplication,
                WordApplication = ProcessMonitor.GetWordApplication()
            };

            for (int index = 0; index < _processData.Profiles.List.Count; index++)
            {
                Profile profile = _processData.Profiles.List[index];
                if (!profile.Active)
                    continue;
                if (profile.TaskType != AEPShared.Task.Types.Print)
                    continue;
                // Profiles created after the item was detected are skipped, so a new profile does
                // not act on older mail.
                if (profile.CreationTime > receivedItem.DetectedDate)
                    continue;
                // The folder list is resolved for each profile, and the match ignores case, so
                // "Inbox" equals "inbox".
                List<string> folderPaths = SubFolderHelper.GetFolderPathsO(_processData.OutlookNameSpace, new List<Profile> { profile });
                if (!folderPaths.Any(f => f.Equals(receivedItem.FolderPath, StringComparison.CurrentCultureIgnoreCase)))
                    continue;

                processedItem.Profile = profile;

                EmailAttachmentSetsO emailAttachmentSetsO = new EmailAttachmentSetsO(email, receivedItem.FolderPath, _processData.OutlookApplication);

                bool attachmentFilenameFilterIsEmpty = string.IsNullOrEmpty(profile.Filter.Filename) && string.IsNullOrEmpty(profile.Filter.FilenameDNC);
                bool attachmentFilenameIsEmpty = string.IsNullOrEmpty(profile.Filter.Filename);
                if (profile.TaskPrint.PrintMessage)
                {
                    foreach (EmailAttachmentSetO emailAttachmentSetO in emailAttachmentSetsO.Items)
                    {
                        TaskDataPrint taskDataMessage = new TaskDataPrint()
                        {
                            Profile = profile,
                            Type = TaskDataPrint.Types.Message,
                            PrinterName = profile.TaskPrint.MessagePrintSettings.PrinterName,
                            PrintSettings = profile.TaskPrint.MessagePrintSettings
                        };
                        processedItem.EMail = emailAttachmentSetO.Email;
                        // For example, a set with two attachments and an include filter "*.pdf"
                        // fails both tests, so each attachment is tried in turn as the print
                        // context. With no attachments and an empty include filter, the message is
                        // printed once with no attachment. With no attachments but an include
                        // filter set, nothing runs for that set.
                        if ((emailAttachmentSetO.Attachments.Count > 0 && attachmentFilenameFilterIsEmpty) || (emailAttachmentSetO.Attachments.Count == 0 && attachmentFilenameIsEmpty))
                        {
                            RunTask(profile, processedItem, taskDataMessage, true);
                            continue;
                        }
                        // The same taskDataMessage object is passed on each attempt, so its Tries
                        // count accumulates. The loop stops at the first attachment for which
                        // RunTask returns true.
                        foreach (Outlook.Attachment attachment in emailAttachmentSetO.Attachments)
                        {
                            processedItem.Attachment = attachment;
                            if (RunTask(profile, processedItem, taskDataMessage, false))
                                break;
                        }
                    }
                    // Cleared before collecting, so the ProcessedItem no longer refers to the last
                    // set's mail and attachment.
                    processedItem.Attachment = null;
                    processedItem.EMail = null;
                    OutlookHelper.Collect();
                }

                if (!profile.TaskPrint.PrintAttachments)
                {
                    continue;
                }

                foreach (EmailAttachmentSetO emailAttachmentSet in emailAttachmentSetsO.Items)
                {
                    processedItem.EMail = emailAttachmentSet.Email;
                    foreach (Outlook.Attachment attachment in emailAttachmentSet.Attachments)
                    {
                        // Each attachment gets its own task data, carrying its file name and the
                        // plain-text font settings.
                        TaskDataPrint taskDataAttachment = new TaskDataPrint()
                        {
                            Profile = profile,
                            Type = TaskDataPrint.Types.Attachment,
                            AttachmentFileName = attachment.FileName,
                            PrinterName = profile.TaskPrint.AttachmentPrintSettings.PrinterName,
                            PrintSettings = profile.TaskPrint.AttachmentPrintSettings,
                            PlainTextFontSettings = profile.TaskPrint.PlainTextFontSettings
                        };
                        processedItem.Attachment = attachment;
                        RunTask(profile, processedItem, taskDataAttachment, false);
                    }
                }
            }

            // Saved only when at least one attempt kept task data; otherwise ProcessorO adds a
            // bare entry. Outside test mode, the IPC timestamp records when regular processing
            // last produced output.
            if (processedItem.GetTaskDataList().Any())
            {
                processedItem.CleanUpComObjects();

                _processData.ProcessedItems.Add(processedItem);
                _processData.ProcessedItems.Save(ProcessedItem.ItemProcessType.Regular);

                if (!_processData.TestMode)
                    _processData.IPCData.LastProcessedRegularly = DateTime.Now.Ticks;
            }
        }

        private bool RunTask(Profile profile, ProcessedItem processedItem, TaskDataPrint taskData, bool allowNullAttachment)
        {
            bool result = false;
            try
            {
                if (Options.Instance.Outlook.UseExtraThread)
                {
                    // Runs Printer.Print on its own single-threaded-apartment thread. The closure
                    // writes result, and it is read only after Join returns.
                    Thread thread = new Thread(delegate()
                    {
                        try
                        {
                            result = Printer.Print(processedItem, taskData, allowNullAttachment);
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.Instance.Add(new ErrorLogItem(ex));
                        }
                    });
                    thread.SetApartmentState(ApartmentState.STA);
                    thread.Start();
                    // Waits at most 60 seconds (60000 ms). After that the thread is aborted and
                    // the result stays false.
                    if (!thread.Join(60000))
                    {
                        thread.Abort();
                        thread.Join();
                    }
                }
                else
                    result = Printer.Print(processedItem, taskData, allowNullAttachment);

                // A NoMatch status leaves the tries, the error flag and the notifications
                // untouched. Any error is OR-ed into the flag, which then stays set for the rest
                // of this mail because only ProcessorO resets it.
                if (taskData.ProcessStatus != TaskData.TaskProcessStatus.NoMatch)
                {
                    taskData.Tries++;
                    _processData.EMailProcessingHasErrors |= taskData.ProcessStatus == TaskData.TaskProcessStatus.Error;
                    if (result)
                    {
                        // Once an error is recorded, the collected managers are dropped. Otherwise
                        // the profile's manager is added once, and the sound plays only on that
                        // first add. The notification mail and the profile status update happen on
                        // every success.
                        if (_processData.EMailProcessingHasErrors)
                            _processData.EmailManagers.Clear();
                        else if (!_processData.EmailManagers.Contains(profile.EmailManager))
                        {
                            _processData.EmailManagers.Add(profile.EmailManager);
                            profile.Notification.ExecutePlaySound();
                        }
                        profile.Notification.SendMail(processedItem, taskData);
                        _processData.ProfileStatusses.AddOrUpdateRegularlyProcessed(profile.Id);
                    }
                }
                // Task data is attached only for statuses that GetIsTaskDataPersistable accepts,
                // and these are what the final Any() check in ProcessEmail counts.
                if (TaskData.GetIsTaskDataPersistable(taskData.ProcessStatus))
                    processedItem.AddTaskData(taskData);
            }
            catch (Exception exception)
            {
                // An exception returns the result as it stood, which is false unless the print
                // call had already succeeded.
                ErrorLog.Instance.Add(new ErrorLogItem(exception));
            }
            return result;
        }
    }
}
