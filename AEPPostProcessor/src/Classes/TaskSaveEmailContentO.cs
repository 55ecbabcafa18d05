/*
 * Saves an email's content through Outlook interop, recording results on a shared ProcessedItem
 * that also carries the Outlook and Word application objects. For each attachment set, RunTask
 * runs once without an attachment when that is allowed, or for each attachment until one save
 * succeeds. Afterwards the profile's EmailManager runs unless a kept task ended in error, the
 * email is marked known for its folder, and progress advances once.
 */
using Redemption;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Interop.Word;
using AEPShared.Classes;
using AEPShared;

namespace AEPPostProcessor.Classes
{
	class TaskSaveEmailContentO : Task, IProcessItemsO
	{
		public TaskSaveEmailContentO(ProcessData processData, Profile profile)
			: base(processData, profile)
		{	
		}

		public void ProcessItem(MailItem email, string folderPath)
		{
			try
			{
				ProcessEmail(email, folderPath);
			}
			catch (System.Exception e)
			{
				ErrorLog.Instance.Add(new ErrorLogItem(e));
			}
		}

		private void ProcessEmail(MailItem email, string folderPath)
		{			
			var processedItem = new ProcessedItem(email)
			{
				ProcessType = ProcessedItem.ItemProcessType.Subsequent,
				ProcessedDate = _processData.ProcessedDate,
				EmailFolderPath = folderPath,
				OutlookApplication = _processData.OutlookApplication,
				WordApplication = ProcessMonitor.GetWordApplication(),
				Profile = _profile
			};
			

			// Holds only when file names play no part: the storage manager uses no file name
			// properties and both file name filters are empty.
			bool allowNullAttachment = !_profile.TaskSaveEmails.StorageManager.GetUsesFileNameProperties() && string.IsNullOrEmpty(_profile.Filter.Filename) && string.IsNullOrEmpty(_profile.Filter.FilenameDNC);

			var emailAttachmentSets = new EmailAttachmentSetsO(email, folderPath, _processData.OutlookApplication);

			try
			{
				foreach (EmailAttachmentSetO attachmentSet in emailAttachmentSets.Items)
				{
					processedItem.EMail = attachmentSet.Email;

					if(allowNullAttachment && !attachmentSet.Attachments.Any())
					{
						RunTask(processedItem, allowNullAttachment);
					}
					else
					{
						foreach (Microsoft.Office.Interop.Outlook.Attachment attachment in attachmentSet.Attachments)
						{
							processedItem.Attachment = attachment;

							// The first successful save ends work on this set; with three
							// attachments where the second saves, the third is never tried.
							if (RunTask(processedItem, allowNullAttachment))
								break;
						}
					}
					// Cleared so the next set starts without this set's email or attachment on the
					// item.
					processedItem.EMail = null;
					processedItem.Attachment = null;
				}

				if (processedItem.GetTaskDataList().Any())
				{
					if (processedItem.GetTaskDataList().All(t => t.ExecutionStatus != TaskData.TaskExecutionStatus.Error))
					{
						EmailManager.Process(email, new List<EmailManager>() { _profile.EmailManager });
					}				
					processedItem.CleanUpComObjects();
					_processData.ProcessedItems.Add(processedItem);

					_processData.IPCData.LastProcessedSubsequently = DateTime.Now.Ticks;
				}

				_processData.KnownItems.Add(folderPath, processedItem.EmailId, KnownItems.ProcessStates.SubsequentlyProcessed);
			
				// Reports ProgressValue before its increment, capped at TotalCount; ProgressValue
				// 7 with TotalCount 10 reports 7 and leaves 8.
				_processData.IPCData.PostProcessCurrentCount = Math.Min(_processData.ProgressValue++, _processData.TotalCount);
			}
			catch (System.Exception e)
			{
				ErrorLog.Instance.Add(new ErrorLogItem(e));
			}
		}

		/// <summary>
		/// Returns whether FileWriter.Save reported success; an exception is logged and yields
		/// false, and the task data is kept only when its status is persistable.
		/// </summary>
		private bool RunTask(ProcessedItem processedItem, bool allowNullAttachment)
		{
			bool saved = false;
			try
			{				
				var taskData = new TaskDataSaveEmails
				{
					Profile = _profile,
					FileType = _profile.TaskSaveEmails.FileType				
				};

				saved = FileWriter.Save(processedItem, taskData, allowNullAttachment);

				if (taskData.ProcessStatus != TaskData.TaskProcessStatus.NoMatch)
				{					
					taskData.Tries++;
					
					if (saved)
						_processData.AddOrUpdateSubsequentlyProcessed(_profile.Id);
				}				

				if (TaskData.GetIsTaskDataPersistable(taskData.ProcessStatus))
					processedItem.AddTaskData(taskData);
			}
			catch (System.Exception e)
			{
				ErrorLog.Instance.Add(new ErrorLogItem(e));
			}

			return saved;
		}
	}
}
