/*
 * Prints mail read through Redemption for every matching print profile. ProcessItem passes an
 * RDOMail and its ReceivedItem to ProcessEmailRDO. That method picks the active print profiles
 * whose folders contain the item's folder. It splits the mail into attachment sets and sends each
 * message or attachment print through RunTask. RunTask calls Printer.Print, optionally on a
 * time-limited STA thread, and updates the shared ProcessData: the error flag, the EmailManagers
 * list and the profile statuses. Persistable task data collects on one ProcessedItem, which is
 * saved to ProcessedItems at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using AEPShared;

using Redemption;

namespace AEPProcessor.Classes
{
    /// <summary>
    /// Print task on Redemption objects; the logic matches the Outlook version.
    /// </summary>
    internal class TaskPrintRDO : Task
    {
        /// <summary>
        /// Only hands the shared ProcessData to the base Task; the methods below read it as
        /// _processData.
        /// </summary>
        public TaskPrintRDO(ProcessData processData) : base(processData)
        {
        }

        /// <summary>
        /// Any exception escaping ProcessEmailRDO is logged and swallowed, so the caller carries on
        /// with the next steps for the item.
        /// </summary>
        public void ProcessItem(RDOMail email, ReceivedItem receivedItem)
        {
            try
            {
                ProcessEmailRDO(receivedItem, email);
            }
            catch (Exception exception)
            {
                ErrorLog.Instance.Add(new ErrorLogItem(exception));
            }
        }

        /// <summary>
        /// One ProcessedItem collects the task data of every matching profile and is saved only if
        /// at least one entry was recorded.
        /// </summary>
        private void ProcessEmailRDO(ReceivedItem receivedItem, RDOMail email)
        {
            // The Word instance is fetched once per item from ProcessMonitor, which may start a
            // hidden Word first; it is null if Word could not be started.
            ProcessedItem processedItem = new ProcessedItem(email)
            {
                EmailFolderPath = receivedItem.FolderPath,
                OutlookApplication = _processData.OutlookApplication,
                WordApplication = ProcessMonitor.GetWordApplication()
            };

            // Profiles are visited in list order, and all of them share this one processedItem.
            for (int index = 0; index < _processData.Profiles.List.Count; index++)
            {
                Profile profile = _processData.Profiles.List[index];
                if (!profile.Active)
                    continue;
                if (profile.TaskType != AEPShared.Task.Types.Print)
                    continue;
                // Profiles created after the item was detected are skipped.
                if (profile.CreationTime > receivedItem.DetectedDate)
                    continue;
                // The folder list comes from the Redemption session and is built from this profile
                // alone.
                List<string> folderPaths = SubFolderHelper.GetFolderPathsRDO(_processData.Session, new List<Profile> { profile });
                // The comparison uses the current culture and ignores case, so "Inbox\Orders"
                // matches "inbox\orders".
                if (!folderPaths.Any(f => f.Equals(receivedItem.FolderPath, StringComparison.CurrentCultureIgnoreCase)))
                    continue;

                // Set before any RunTask call for this profile, so every print task below carries
                // it.
                processedItem.Profile = profile;

                // The same sets feed both the message pass and the attachment pass below.
                EmailAttachmentSetsRDO emailAttachmentSetsRDO = new EmailAttachmentSetsRDO(email, receivedItem.FolderPath);

                // Example: Filename empty and FilenameDNC "*.tmp" give false here and true on the
                // next line, so a set without attachments prints directly, while a set with two
                // attachments goes through the attachment loop.
                bool attachmentFilenameFilterIsEmpty = string.IsNullOrEmpty(profile.Filter.Filename) && string.IsNullOrEmpty(profile.Filter.FilenameDNC);
                bool attachmentFilenameIsEmpty = string.IsNullOrEmpty(profile.Filter.Filename);
                if (profile.TaskPrint.PrintMessage)
                {
                    foreach (EmailAttachmentSetRDO emailAttachmentSetRDO in emailAttachmentSetsRDO.Items)
                    {
                        // A new TaskDataPrint for each set; inside the attachment loop this same
                        // object is reused, so its Tries grows with every counted attempt.
                        TaskDataPrint taskDataMessage = new TaskDataPrint()
                        {
                            Profile = profile,
                            Type = TaskDataPrint.Types.Message,
                            PrinterName = profile.TaskPrint.MessagePrintSettings.PrinterName,
                            PrintSettings = profile.TaskPrint.MessagePrintSettings
                        };
                        // RunTask receives processedItem, so the set's mail is assigned before any
                        // print of this set.
                        processedItem.EMailRDO = emailAttachmentSetRDO.Email;
                        // The message is printed once directly when there is no filename filter,
                        // or when it has no attachments and no include filter.
                        if ((emailAttachmentSetRDO.Attachments.Count > 0 && attachmentFilenameFilterIsEmpty) || (emailAttachmentSetRDO.Attachments.Count == 0 && attachmentFilenameIsEmpty))
                        {
                            // This is the only call in this file that passes allowNullAttachment
                            // as true; every attachment-driven call passes false.
                            RunTask(profile, processedItem, taskDataMessage, true);
                            continue;
                        }
                        foreach (RDOAttachment attachment in emailAttachmentSetRDO.Attachments)
                        {
                            // Each candidate attachment is assigned before the attempt, and the
                            // message task data stays the same across attempts.
                            processedItem.AttachmentRDO = attachment;
                            // Otherwise each attachment is tried until one print succeeds, so the
                            // message prints at most once for each set.
                            if (RunTask(profile, processedItem, taskDataMessage, false))
                                break;
                        }
                    }
                    // Both references are cleared after the message pass, and the attachment pass
                    // assigns them again for each set.
                    processedItem.AttachmentRDO = null;
                    processedItem.EMailRDO = null;
                    OutlookHelper.Collect();
                }

                // Message printing for this profile has already happened at this point; only the
                // attachment pass is skipped.
                if (!profile.TaskPrint.PrintAttachments)
                {
                    continue;
                }

                // Every attachment of every set reaches RunTask; which ones actually print depends
                // on the status Printer.Print sets.
                foreach (EmailAttachmentSetRDO emailAttachmentSetRDO in emailAttachmentSetsRDO.Items)
                {
                    processedItem.EMailRDO = emailAttachmentSetRDO.Email;
                    foreach (RDOAttachment attachment in emailAttachmentSetRDO.Attachments)
                    {
                        // Each attachment gets its own task data, carrying its filename and the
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
                        processedItem.AttachmentRDO = attachment;
                        // The result is ignored here, so a failed attachment does not stop the
                        // following ones.
                        RunTask(profile, processedItem, taskDataAttachment, false);
                    }
                }
            }

            // Saved only when at least one task data entry was kept.
            if (processedItem.GetTaskDataList().Any())
            {
                // COM references are cleaned up before the item is added and saved.
                processedItem.CleanUpComObjects();

                _processData.ProcessedItems.Add(processedItem);
                // The whole regular processed-item list is written after each item that recorded
                // task data.
                _processData.ProcessedItems.Save(ProcessedItem.ItemProcessType.Regular);

                // Stores the current time as ticks for other processes.
                if (!_processData.TestMode)
                    _processData.IPCData.LastProcessedRegularly = DateTime.Now.Ticks;
            }
        }

        /// <summary>
        /// Returns true only when Printer.Print returned true within the time limit.
        /// </summary>
        private bool RunTask(Profile profile, ProcessedItem processedItem, TaskDataPrint taskData, bool allowNullAttachment)
        {
            // Stays false when Print throws or the worker thread is aborted.
            bool result = false;
            try
            {
                // The option chooses between printing on a separate thread and printing on the
                // calling thread.
                if (Options.Instance.Outlook.UseExtraThread)
                {
                    Thread thread = new Thread(delegate()
                    {
                        try
                        {
                            // The worker STA thread opens its own RDO session on the shared MAPI
                            // object before printing.
                            RedemptionLoader.new_RDOSession().MAPIOBJECT = _processData.Session.MAPIOBJECT;
                            result = Printer.Print(processedItem, taskData, allowNullAttachment);
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.Instance.Add(new ErrorLogItem(ex));
                        }
                    });
                    // The apartment state must be set before Start, and COM interop expects an STA
                    // thread.
                    thread.SetApartmentState(ApartmentState.STA);
                    thread.Start();
                    // Waits at most 60 seconds (60000 ms). After that the thread is aborted and
                    // the result stays false.
                    if (!thread.Join(60000))
                    {
                        thread.Abort();
                        // The second Join waits until the aborted thread has actually ended before
                        // result is read.
                        thread.Join();
                    }
                }
                else
                    result = Printer.Print(processedItem, taskData, allowNullAttachment);

                // A NoMatch status means this print did not apply, so nothing is counted, flagged
                // or notified.
                if (taskData.ProcessStatus != TaskData.TaskProcessStatus.NoMatch)
                {
                    taskData.Tries++;
                    // An Error status turns the shared flag on, and |= keeps it on once it is set.
                    _processData.EMailProcessingHasErrors |= taskData.ProcessStatus == TaskData.TaskProcessStatus.Error;
                    if (result)
                    {
                        // After an error, no email manager runs for this item.
                        if (_processData.EMailProcessingHasErrors)
                            _processData.EmailManagers.Clear();
                        else if (!_processData.EmailManagers.Contains(profile.EmailManager))
                        {
                            // Contains stops the same email manager from being added twice for one
                            // item.
                            _processData.EmailManagers.Add(profile.EmailManager);
                            // The sound plays once for each email manager on an item, not once for
                            // each print.
                            profile.Notification.ExecutePlaySound();
                        }
                        // The notification mail is sent for each successful print, unlike the
                        // sound.
                        profile.Notification.SendMail(processedItem, taskData);
                        // Each successful print records the profile as regularly processed.
                        _processData.ProfileStatusses.AddOrUpdateRegularlyProcessed(profile.Id);
                    }
                }
                // Only persistable statuses are recorded, and these decide whether the item is
                // saved.
                if (TaskData.GetIsTaskDataPersistable(taskData.ProcessStatus))
                    processedItem.AddTaskData(taskData);
            }
            catch (Exception exception)
            {
                ErrorLog.Instance.Add(new ErrorLogItem(exception));
            }
            return result;
        }
    }
}
