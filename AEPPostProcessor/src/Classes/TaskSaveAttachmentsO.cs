/*
 * Saves every attachment of one Outlook mail to storage for a profile after the fact. ProcessEmail
 * walks each attachment set and attachment, builds a save task for each and calls FileWriter.Save,
 * optionally on an STA thread limited to 120 seconds. It then counts tries and stores the task
 * data on one ProcessedItem. Progress advances once per attachment, or once per mail when there
 * are none. Afterwards the email manager runs only if no stored task ended in error, and the mail
 * is recorded as known.
 */
using AEPShared;
using AEPShared.Classes;
using System;
using System.Linq;
using System.Threading;
using Microsoft.Office.Interop.Outlook;
using Exception = System.Exception;

namespace AEPPostProcessor.Classes
{
  class TaskSaveAttachmentsO : Task, IProcessItemsO
  {
    public TaskSaveAttachmentsO(ProcessData processData, Profile profile) :
      base(processData, profile)
    { }

    public void ProcessItem(MailItem email, string folderPath)
    {
      try
      {
        // Any exception escaping ProcessEmail is logged, so the caller can go on to the next item.
        ProcessEmail(email, folderPath);
      }
      catch (Exception ex)
      {
        ErrorLog.Instance.Add(new ErrorLogItem(ex));
      }
    }

    private void ProcessEmail(MailItem email, string folderPath)
    {
      var processedItem = new ProcessedItem(email)
      {
        ProcessType = ProcessedItem.ItemProcessType.Subsequent,
        ProcessedDate = _processData.ProcessedDate,
        EmailFolderPath = folderPath,
      };
      // Built outside the try, so a failure here reaches the catch in ProcessItem and skips this
      // mail's progress step.
      var emailAttachmentSetsO = new EmailAttachmentSetsO(email, folderPath, this._processData.OutlookApplication);
      var anyAttachmentProcessed = false;

      try
      {
        // With SaveAllAttachments set, one folder path common to the mail's sets is computed from
        // the profile; otherwise the path is empty.
        processedItem.CommonFolderPath = _profile.TaskSaveAttachments.StorageManager.SaveAllAttachments ? emailAttachmentSetsO.GetCommonFolderPath(_profile) : "";

        foreach (var emailAttachmentSetO in emailAttachmentSetsO.Items)
        {
          processedItem.EMail = emailAttachmentSetO.Email;

          foreach (Attachment attachment in emailAttachmentSetO.Attachments)
          {
            // Records that progress advances per attachment, so the single step for mails without
            // attachments at the end is skipped.
            anyAttachmentProcessed = true;

            processedItem.Profile = _profile;
            processedItem.Attachment = attachment;

            // The attachment's file name is kept as OriginalAttachmentName, read before the save
            // runs.
            var taskData = new TaskDataSaveAttachments
            {
              Profile = _profile,
              OriginalAttachmentName = attachment.FileName,
            };

            try
            {
              var result = false;
              if (Options.Instance.Outlook.UseExtraThread)
              {
                // Saving runs in an STA thread; after 120 seconds it is aborted and the caller
                // uses the result as it is at that point, false by default.
                var thread = new Thread(() =>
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

                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
                // Waits up to 120000 ms. On timeout, Abort is requested and the second Join waits
                // for the thread to finish before result is read.
                if (!thread.Join(120000))
                {
                  thread.Abort();
                  thread.Join();
                }
              }
              else
              {
                result = FileWriter.Save(processedItem, taskData, false);
              }

              // Tries counts only attempts whose status is not NoMatch. Only a successful matched
              // save marks the profile as subsequently processed.
              if (taskData.ProcessStatus != TaskData.TaskProcessStatus.NoMatch)
              {
                taskData.Tries++;

                if (result)
                {
                  _processData.AddOrUpdateSubsequentlyProcessed(_profile.Id);
                }
              }
              // Only statuses accepted by GetIsTaskDataPersistable are stored, and only those
              // count in the error check below.
              if (TaskData.GetIsTaskDataPersistable(taskData.ProcessStatus))
              {
                processedItem.AddTaskData(taskData);
              }
            }
            catch (Exception ex)
            {
              ErrorLog.Instance.Add(new ErrorLogItem(ex));
            }

            // Progress moves once per attachment, even after a failed save. With three
            // attachments, ProgressValue 4 and TotalCount of at least 6, it reports 4, 5 and 6 and
            // leaves ProgressValue at 7.
            _processData.IPCData.PostProcessCurrentCount = Math.Min(_processData.ProgressValue++, _processData.TotalCount);
          }
        }

        if (processedItem.GetTaskDataList().Any())
        {
          // The email manager runs only when no stored save ended in error.
          if (processedItem.GetTaskDataList().All(t => t.ExecutionStatus != TaskData.TaskExecutionStatus.Error))
          {
            AEPShared.Classes.EmailManager.Process(email, new System.Collections.Generic.List<EmailManager>() { _profile.EmailManager });
          }

          // COM references are released before the item is kept in the list that outlives this
          // call.
          processedItem.CleanUpComObjects();
          _processData.ProcessedItems.Add(processedItem); //For processed table in GUI
          _processData.IPCData.LastProcessedSubsequently = DateTime.Now.Ticks;
        }

        // The mail is recorded as known whether or not any attachment was saved.
        _processData.KnownItems.Add(folderPath, processedItem.EmailId, KnownItems.ProcessStates.SubsequentlyProcessed);
      }
      catch (Exception ex)
      {
        ErrorLog.Instance.Add(new ErrorLogItem(ex));
      }

      // A mail without attachments still advances progress once here.
      if (!anyAttachmentProcessed)
      {
        _processData.IPCData.PostProcessCurrentCount = Math.Min(_processData.ProgressValue++, _processData.TotalCount);
      }
    }
  }
}
