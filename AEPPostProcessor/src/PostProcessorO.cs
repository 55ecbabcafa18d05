/*
 * Runs one profile's post-processing over Outlook mail. It first picks a matching pair of task
 * handlers for the profile's task type. It then counts the eligible items in every folder the
 * profile resolves to, and walks each folder again, passing every mail item to a handler. An item
 * goes to the Redemption handler when a Redemption session is present and the message opens as an
 * encrypted message; otherwise it goes to the Outlook object model handler. Errors are logged per
 * item, per folder and per run rather than thrown, and the processed and known item lists are
 * saved only when the count was above zero.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.Office.Interop.Outlook;
using AEPPostProcessor.Classes;
using AEPShared;
using Exception = System.Exception;

namespace AEPPostProcessor
{
  internal class PostProcessorO
  {
    /// <summary>
    /// Handler for items reached through the Outlook object model; SetupTaskType sets it together
    /// with _taskRDO, so both serve the same profile.
    /// </summary>
    private IProcessItemsO _taskO;
    /// <summary>
    /// Handler for encrypted messages that were opened through the Redemption session.
    /// </summary>
    private IProcessItemsRDO _taskRDO;
    private readonly ProcessData _processData;

    internal ProcessData ProcessData => _processData;

    public PostProcessorO(ProcessData processData)
    {
      _processData = processData;
    }

    #region process items

    /// <summary>
    /// Replaces both handlers together for the given profile; a task type other than the three
    /// listed leaves them as they were.
    /// </summary>
    private void SetupTaskType(Profile profile)
    {
      if (profile.TaskType == AEPShared.Task.Types.SaveAttachments)
      {
        _taskO = new TaskSaveAttachmentsO(_processData, profile);
        _taskRDO = new TaskSaveAttachmentsRDO(_processData, profile);
      }
      else if (profile.TaskType == AEPShared.Task.Types.SaveEmailContent)
      {
        _taskO = new TaskSaveEmailContentO(_processData, profile);
        _taskRDO = new TaskSaveEmailContentRDO(_processData, profile);
      }
      else if (profile.TaskType == AEPShared.Task.Types.Print)
      {
        _taskO = new TaskPrintO(_processData, profile);
        _taskRDO = new TaskPrintRDO(_processData, profile);
      }
    }

    public void ProcessItems(Profile profile)
    {
      // The handlers must be in place before any folder is walked, because ProcessEmail calls them
      // without a check.
      SetupTaskType(profile);

      try
      {
        // The total is kept locally and also written to the IPC object, so the other process sees
        // the same number; a zero total skips the folder walk and both saves.
        _processData.TotalCount = _processData.IPCData.PostProcessTotalCount = GetTotalEmailCount(profile);
        OutlookHelper.Collect();
        if (_processData.TotalCount > 0)
        {
          var folderPaths = SubFolderHelper.GetFolderPathsO(_processData.OutlookNameSpace, new List<Profile> { profile });
          foreach (var folderPath in folderPaths)
          {
            // Folder paths are resolved again here in the same way as in GetTotalEmailCount, so
            // both passes cover the same folders.
            ProcessFolder(profile, folderPath);
            OutlookHelper.Collect();
          }

          // save processed items and known items lists
          _processData.ProcessedItems.Save(ProcessedItem.ItemProcessType.Subsequent);
          _processData.KnownItems.Save();
        }
      }
      catch (Exception ex)
      {
        ErrorLog.Instance.Add(new ErrorLogItem(ex));
      }
    }

    private void ProcessFolder(Profile profile, string folderPath)
    {
      try
      {
        var folder = OutlookHelper.GetFolderFromPath(_processData.OutlookNameSpace, folderPath);
        if (folder != null)
        {
          var folderItems = folder.Items;
          if (folderItems != null)
          {
            // perform table filtering first
            const string sqlFilter = "@SQL=\"http://schemas.microsoft.com/mapi/proptag/0x001a001e\" = 'IPM' or " +
                                     "\"http://schemas.microsoft.com/mapi/proptag/0x001a001e\" Like 'IPM.Note%' or " +
                                     "\"http://schemas.microsoft.com/mapi/proptag/0x001a001e\" Like 'IPM.Mail%'";
            // Keeps only items whose filtered property is 'IPM' or begins with 'IPM.Note' or
            // 'IPM.Mail', so the store does this filtering in one DASL query.
            folderItems = folderItems.Restrict(sqlFilter);
            if (profile.PostProcessing.LimitTimeSpan)
            {
              // The upper bound is midnight at the start of the day after DateTo, so with "<="
              // every item received on DateTo is kept; for example, DateTo on day D gives D+1 at
              // 0:00.
              folderItems = folderItems.Restrict(string.Format("[ReceivedTime] >= '{0}' And [ReceivedTime] <= '{1}'", profile.PostProcessing.DateFrom.ToString("yyyy-MM-dd 0:00"), profile.PostProcessing.DateTo.AddDays(1).ToString("yyyy-MM-dd 0:00")));
            }

            // sort items by received time (descending)
            folderItems.Sort("[ReceivedTime]", true);

            // process remaining items
            for (var i = folderItems.Count; i >= 1; i--)
            {
              // Cancellation is checked before each item and ends only this folder; ProcessItems
              // still visits the remaining folders, each of which stops at its first item, and
              // then saves the lists.
              if (_processData.IPCData.CancelPostProcessing)
                return;
              
              try
              {
                // Items is 1-based and sorted newest first, so counting down from Count handles
                // the oldest item first; with 3 items the order is index 3, then 2, then 1.
                ProcessEmail(folderItems, i, folderPath);
                // With 25 items, collection runs after indexes 20 and 10.
                if (i % 10 == 0) // free memory every 10 items
                {
                  OutlookHelper.Collect();
                }
              }
              catch (Exception ex)
              {
                // A failure on one item is logged, and the loop moves on to the next index.
                ErrorLog.Instance.Add(new ErrorLogItem(ex));
              }
            }
          }
        }
      }
      catch (Exception ex)
      {
        ErrorLog.Instance.Add(new ErrorLogItem(ex));
      }
    }

    /// <summary>
    /// Only MailItem entries are handled; any other item type at that index is skipped without
    /// logging.
    /// </summary>
    public void ProcessEmail(Items emails, int index, string folderPath)
    {
      try
      {
        var item = emails[index];
        if (item is MailItem)
        {
          var emailO = item as MailItem;

          // if a Redemption session is available, encrypted items are processed via RDO
          if (_processData.Session != null && _processData.Session.MAPIOBJECT != null)
          {
            Redemption.RDOMail emailRDO;
            // An encrypted message goes to the RDO handler; a failed lookup or an ordinary message
            // falls through to the object model handler.
            if (TryGetEncryptedEmail(emailO.EntryID, out emailRDO))
            {
              _taskRDO.ProcessItem(emailRDO, folderPath);
            }
            else
            {
              _taskO.ProcessItem(emailO, folderPath);
            }
            // Returning here keeps the item from being handled a second time by the line below,
            // which serves only when no Redemption session is available.
            return;
          }

          _taskO.ProcessItem(emailO, folderPath);
        }
      }
      catch (Exception ex)
      {
        ErrorLog.Instance.Add(new ErrorLogItem(ex));
      }
   }

    /// <summary>
    /// Sums GetFolderEmailCount over all resolved folders; a folder that fails to open or filter
    /// adds zero.
    /// </summary>
    protected int GetTotalEmailCount(Profile profile)
    {
      var result = 0;
      var folderPaths = SubFolderHelper.GetFolderPathsO(_processData.OutlookNameSpace, new List<Profile> { profile });
      foreach (var folderPath in folderPaths)
      {
        result += GetFolderEmailCount(profile, folderPath);
        OutlookHelper.Collect();
      }

      return result;
    }

    private int GetFolderEmailCount(Profile profile, string folderPath)
    {
      var result = 0;

      try
      {
        var folder = OutlookHelper.GetFolderFromPath(_processData.OutlookNameSpace, folderPath);
        if (folder != null)
        {
          var folderItems = folder.Items;
          if (folderItems != null)
          {
            // perform table filtering first
            const string sqlFilter = "@SQL=\"http://schemas.microsoft.com/mapi/proptag/0x001a001e\" = 'IPM' or " +
                                     "\"http://schemas.microsoft.com/mapi/proptag/0x001a001e\" Like 'IPM.Note%' or " +
                                     "\"http://schemas.microsoft.com/mapi/proptag/0x001a001e\" Like 'IPM.Mail%'";
            folderItems = folderItems.Restrict(sqlFilter);
            if (profile.PostProcessing.LimitTimeSpan)
            {
              folderItems = folderItems.Restrict(string.Format("[ReceivedTime] >= '{0}' And [ReceivedTime] <= '{1}'", profile.PostProcessing.DateFrom.ToString("yyyy-MM-dd 0:00"), profile.PostProcessing.DateTo.AddDays(1).ToString("yyyy-MM-dd 0:00")));
            }

            // Counts after both restrictions, so non-MailItem entries that pass the filter are
            // included even though ProcessEmail skips them.
            result += folderItems.Count;
          }
        }
      }
      catch (Exception ex)
      {
        ErrorLog.Instance.Add(new ErrorLogItem(ex));
      }

      return result;
    }

    #endregion

    #region Redemption - encrypted emails
    
    /// <summary>
    /// Returns true only when the entry ID opens through the session as an RDOEncryptedMessage; on
    /// a failed lookup the error is logged, emailRDO stays null and the result is false.
    /// </summary>
    private bool TryGetEncryptedEmail(string entryId, out Redemption.RDOMail emailRDO)
    {
      emailRDO = null;

      if (_processData.Session == null || _processData.Session.MAPIOBJECT == null)
        return false;

      try
      {
        emailRDO = _processData.Session.GetMessageFromID(entryId);
      }
      catch (Exception ex)
      {
        ErrorLog.Instance.Add(new ErrorLogItem(ex));
      }

      return emailRDO is Redemption.RDOEncryptedMessage;
    }

    #endregion
  }
}
