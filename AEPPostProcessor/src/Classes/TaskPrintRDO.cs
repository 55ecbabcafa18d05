/*
 * Prints the message and the attachments of one mail read through Redemption RDO objects, using
 * the Word instance from ProcessMonitor. ProcessItem wraps ProcessEmailRDO, which splits the mail
 * into attachment sets and builds a print task for each message or attachment. Each task goes to
 * RunTask, which calls Printer.Print, optionally on an STA thread that first opens its own RDO
 * session on the shared MAPI object. RunTask then counts tries and stores the task data. After all
 * sets, the email manager runs only if no stored task ended in error, and the mail is recorded as
 * known and counted toward progress.
 */
using AEPShared;
using AEPShared.Classes;
using Redemption;
using System;
using System.Linq;
using System.Threading;

namespace AEPPostProcessor.Classes
{
  class TaskPrintRDO : Task, IProcessItemsRDO
  {
    /// <summary>
    /// This task exposes no execution manager. The notification is taken straight from the profile.
    /// </summary>
    public ExecutionManager ExecutionManager => null;
    public Notification Notification => _profile.Notification;

    public TaskPrintRDO(ProcessData processData, Profile profile) :
      base(processData, profile)
    { }

    /// <summary>
    /// Entry point for each mail. Any exception escaping ProcessEmailRDO is logged, so the caller
    /// can go on to the next item.
    /// </summary>
    public void ProcessItem(RDOMail email, string folderPath)
    {
      try
      {
        ProcessEmailRDO(email, folderPath);
      }
      catch (Exception ex)
      {
        ErrorLog.Instance.Add(new ErrorLogItem(ex));
      }
    }

    private void ProcessEmailRDO(RDOMail email, string folderPath)
    {
      // One ProcessedItem collects the task data of every print for this mail and decides later
      // whether the email manager runs.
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

        // The sets are built from the RDO mail and the folder path alone, without the Outlook
        // application.
        var emailAttachmentSetsRDO = new EmailAttachmentSetsRDO(email, folderPath);

        if (_profile.TaskPrint.PrintMessage)
        {
          foreach (var emailAttachmentSetRDO in emailAttachmentSetsRDO.Items)
          {
            var taskDataMessage = new TaskDataPrint()
            {
              Profile = _profile,
              Type = TaskDataPrint.Types.Message,
              PrinterName = _profile.TaskPrint.MessagePrintSettings.PrinterName,
              PrintSettings = _profile.TaskPrint.MessagePrintSettings,
            };

            processedItem.EMailRDO = emailAttachmentSetRDO.Email;

            // The message is printed once with no attachment when the mail has attachments and a
            // filename filter is set, or has none and Filename is empty. Otherwise it is tried
            // once per attachment, stopping at the first successful print. A mail with no
            // attachments but Filename set iterates nothing and is not printed.
            if ((emailAttachmentSetRDO.Attachments.Count > 0 && !attachmentFilenameFilterIsEmpty) ||
                (emailAttachmentSetRDO.Attachments.Count == 0 && attachmentFilenameIsEmpty))
            {
              RunTask(processedItem, taskDataMessage, true);
            }
            else
            {
              foreach (RDOAttachment attachment in emailAttachmentSetRDO.Attachments)
              {
                processedItem.AttachmentRDO = attachment;
                if (RunTask(processedItem, taskDataMessage, false))
                {
                  break;
                }
              }
            }
          }
          // The references are reset, so the attachment pass below starts with no mail and no
          // attachment set on the item.
          processedItem.AttachmentRDO = null;
          processedItem.EMailRDO = null;

          OutlookHelper.Collect();
        }

        if (_profile.TaskPrint.PrintAttachments)
        {
          foreach (var emailAttachmentSetRDO in emailAttachmentSetsRDO.Items)
          {
            processedItem.EMailRDO = emailAttachmentSetRDO.Email;

            foreach (RDOAttachment attachment in emailAttachmentSetRDO.Attachments)
            {
              // Each attachment gets its own task data with its file name and the plain-text font
              // settings, so its status is stored separately.
              var taskDataAttachment = new TaskDataPrint()
              {
                Profile = _profile,
                Type = TaskDataPrint.Types.Attachment,
                AttachmentFileName = attachment.FileName,
                PrinterName = _profile.TaskPrint.AttachmentPrintSettings.PrinterName,
                PrintSettings = _profile.TaskPrint.AttachmentPrintSettings,
                PlainTextFontSettings = _profile.TaskPrint.PlainTextFontSettings,
              };

              processedItem.AttachmentRDO = attachment;

              RunTask(processedItem, taskDataAttachment, false);
            }
          }
        }

        // Mails with no stored task data skip the email manager and the processed list, but they
        // are still recorded as known below.
        if (processedItem.GetTaskDataList().Any())
        {
          // The email manager runs only when no stored task ended in error.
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
        // Reports ProgressValue before its increment, capped at TotalCount. For example,
        // ProgressValue 4 with TotalCount 10 reports 4 and leaves it at 5.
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
          // The worker thread opens its own Redemption session on the shared MAPI object before
          // printing; after 60 seconds it is aborted and the caller uses the result as it is at
          // that point.
          var thread = new Thread(() =>
          {
            try
            {
              var session = Redemption.RedemptionLoader.new_RDOSession();
              session.MAPIOBJECT = _processData.Session.MAPIOBJECT;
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
        // Only statuses accepted by GetIsTaskDataPersistable are stored, and only those count in
        // the error check before the email manager runs.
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
