/*
 * Prints the message and the attachments of one Outlook mail for a profile after the fact, using
 * the Word instance from ProcessMonitor. ProcessItem wraps ProcessEmail, which splits the mail
 * into attachment sets and builds a print task for each message or attachment. Each task goes to
 * RunTask, which calls Printer.Print, optionally on an STA thread with a time limit, counts tries
 * and stores the task data on the ProcessedItem. Afterwards the mail goes to the profile's email
 * manager only if no stored task ended in error, and it is recorded as known and counted toward
 * progress.
 */
using AEPShared.Classes;
using System;
using System.Linq;
using System.Threading;
using Microsoft.Office.Interop.Outlook;
using AEPShared;
using Exception = System.Exception;

namespace AEPPostProcessor.Classes
{
  class TaskPrintO : Task, IProcessItemsO
  {
    public TaskPrintO(ProcessData processData, Profile profile) :
      base(processData, profile)
    { }

    /// <summary>
    /// Entry point for each mail. Any exception escaping ProcessEmail is logged, so the caller can
    /// go on to the next item.
    /// </summary>
    public void ProcessItem(MailItem email, string folderPath)
    {
      try
      {
        ProcessEmail(email, folderPath);
      }
      catch (Exception ex)
      {
        ErrorLog.Instance.Add(new ErrorLogItem(ex));
      }
    }

    private void ProcessEmail(MailItem email, string folderPath)
    {
      // One ProcessedItem collects the task data of every print for this mail. It later decides
      // whether the email manager runs and is what enters the processed list.
      var processedItem = new ProcessedItem(email)
      {
        ProcessType = ProcessedItem.ItemProcessType.Subsequent,
        ProcessedDate = _processData.ProcessedDate,
        EmailFolderPath = folderPath,
        OutlookApplication = _processData.OutlookApplication,
        WordApplication = ProcessMonitor.GetWordApplication(),
      };
      var anyAttachmentProcessed = true;
      try
      {
        // True only when neither filename filter is set; it selects below how the message print is
        // tied to attachments.
        var attachmentFilenameFilterIsEmpty = string.IsNullOrEmpty(_profile.Filter.Filename) && string.IsNullOrEmpty(_profile.Filter.FilenameDNC);
        var attachmentFilenameIsEmpty = string.IsNullOrEmpty(_profile.Filter.Filename);

        processedItem.Profile = _profile;

        var emailAttachmentSetsO = new EmailAttachmentSetsO(email, folderPath, this._processData.OutlookApplication);

        if (_profile.TaskPrint.PrintMessage)
        {
          foreach (var emailAttachmentSetO in emailAttachmentSetsO.Items)
          {
            var taskDataMessage = new TaskDataPrint()
            {
              Profile = _profile,
              Type = TaskDataPrint.Types.Message,
              PrinterName = _profile.TaskPrint.MessagePrintSettings.PrinterName,
              PrintSettings = _profile.TaskPrint.MessagePrintSettings,
            };

            processedItem.EMail = emailAttachmentSetO.Email;

            // The message is printed once with no attachment when the mail has attachments and a
            // filename filter is set, or has none and Filename is empty. Otherwise it is tried
            // once per attachment and stops at the first successful print. A mail with no
            // attachments but Filename set reaches the loop with nothing to iterate and is not
            // printed.
            if ((emailAttachmentSetO.Attachments.Count > 0 && !attachmentFilenameFilterIsEmpty) ||
                (emailAttachmentSetO.Attachments.Count == 0 && attachmentFilenameIsEmpty))
            {
              RunTask(processedItem, taskDataMessage, true);
            }
            else
            {
              foreach (Attachment attachment in emailAttachmentSetO.Attachments)
              {
                processedItem.Attachment = attachment;
                if (RunTask(processedItem, taskDataMessage, false))
                {
                  break;
                }
              }
            }
          }
          // The references are reset, so the attachment pass below starts with no mail and no
          // attachment set on the item.
          processedItem.Attachment = null;
          processedItem.EMail = null;
          OutlookHelper.Collect();
        }

        if (_profile.TaskPrint.PrintAttachments)
        {
          foreach (var emailAttachmentSetO in emailAttachmentSetsO.Items)
          {
            processedItem.EMail = emailAttachmentSetO.Email;

            foreach (Attachment attachment in emailAttachmentSetO.Attachments)
            {
              // Each attachment gets its own task data carrying its file name and the plain-text
              // font settings, so its status is stored separately.
              var taskDataAttachment = new TaskDataPrint()
              {
                Profile = _profile,
                Type = TaskDataPrint.Types.Attachment,
                AttachmentFileName = attachment.FileName,
                PrinterName = _profile.TaskPrint.AttachmentPrintSettings.PrinterName,
                PrintSettings = _profile.TaskPrint.AttachmentPrintSettings,
                PlainTextFontSettings = _profile.TaskPrint.PlainTextFontSettings,
              };

              processedItem.Attachment = attachment;

              RunTask(processedItem, taskDataAttachment, false);
            }
          }
        }

        // Mails for which no task data was stored skip the email manager and the processed list,
        // but they are still recorded as known below.
        if (processedItem.GetTaskDataList().Any())
        {
          // The email manager runs only when no stored task ended in error, so a single failed
          // print leaves the mail untouched.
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

        _processData.KnownItems.Add(folderPath, processedItem.EmailId, KnownItems.ProcessStates.SubsequentlyProcessed);
        // ProgressValue++ reports the value before incrementing, capped at TotalCount. For
        // example, ProgressValue 9 with TotalCount 10 reports 9 and leaves ProgressValue at 10.
        _processData.IPCData.PostProcessCurrentCount = Math.Min(_processData.ProgressValue++, _processData.TotalCount);
      }
      catch (Exception ex)
      {
        ErrorLog.Instance.Add(new ErrorLogItem(ex));
      }

      if (!anyAttachmentProcessed)
      {
        _processData.IPCData.PostProcessCurrentCount = Math.Min(_processData.ProgressValue++, _processData.TotalCount);
      }
    }

    /// <summary>
    /// Runs one print and returns whether Printer.Print reported success. An exception in either
    /// path leaves the result false.
    /// </summary>
    private bool RunTask(ProcessedItem processedItem, TaskDataPrint taskData, bool allowNullAttachment)
    {
      var result = false;
      try
      {
        if (Options.Instance.Outlook.UseExtraThread)
        {
          // The extra thread runs in STA for the COM calls; after 60 seconds it is aborted and the
          // caller uses the result as it is at that point, false by default.
          var thread = new Thread(() =>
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
          // Waits up to 60000 ms. On timeout, Abort is requested and the second Join waits for the
          // thread to end before result is read.
          if (!thread.Join(60000))
          {
            thread.Abort();
            thread.Join();
          }
        }
        else
        {
          result = Printer.Print(processedItem, taskData, allowNullAttachment);
        }

        // Tries counts only attempts whose status is not NoMatch. Only a successful matched print
        // marks the profile as subsequently processed.
        if (taskData.ProcessStatus != TaskData.TaskProcessStatus.NoMatch)
        {
          taskData.Tries++;

          if (result)
          {
            _processData.AddOrUpdateSubsequentlyProcessed(_profile.Id);
          }
        }
        // Task data is kept on the item only for statuses GetIsTaskDataPersistable accepts. That
        // also decides what the error check in ProcessEmail sees.
        if (TaskData.GetIsTaskDataPersistable(taskData.ProcessStatus))
        {
          processedItem.AddTaskData(taskData);
        }
      }
      catch (Exception ex)
      {
        ErrorLog.Instance.Add(new ErrorLogItem(ex));
      }

      return result;
    }
  }
}
