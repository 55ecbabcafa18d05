/*
 * Redemption counterpart of the Outlook content saver: it stores an email's content per attachment
 * set and records results on one ProcessedItem, which here also holds the original RDOMail and the
 * shared RDO session. Each set gets one attachment-free save when allowed, otherwise saves per
 * attachment until one succeeds. Then the EmailManager runs if no kept task is in error, the email
 * is marked known, and progress moves by one.
 */
using AEPShared;
using AEPShared.Classes;
using Redemption;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace AEPPostProcessor.Classes
{
	class TaskSaveEmailContentRDO : Task, IProcessItemsRDO
	{
		public ExecutionManager ExecutionManager
		{
			get
			{
				return _profile.TaskSaveEmails.ExecutionManager;
			}
		}

		public Notification Notification
		{
			get { return _profile.Notification; }
		}

		public TaskSaveEmailContentRDO(ProcessData processData, Profile profile)
			: base(processData, profile)
		{
		}	

		public void ProcessItem(RDOMail email, string folderPath)
		{
			try
			{
				ProcessEmailRDO(email, folderPath);
			}
			catch (Exception e)
			{
				ErrorLog.Instance.Add(new ErrorLogItem(e));
			}
		}

		private void ProcessEmailRDO(RDOMail email, string folderPath)
		{			
			var processedItem = new ProcessedItem(email)
			{
				ProcessType = ProcessedItem.ItemProcessType.Subsequent,
				ProcessedDate = _processData.ProcessedDate,
				EmailFolderPath = folderPath,
				OutlookApplication = _processData.OutlookApplication,
				WordApplication = ProcessMonitor.GetWordApplication(),
				Profile = _profile,
				OriginalEMailRDO = email,
				Session = _processData.Session
			};

			// True only if the storage manager uses no file name properties and neither file name
			// filter is set.
			bool	allowNullAttachment = !_profile.TaskSaveEmails.StorageManager.GetUsesFileNameProperties() && string.IsNullOrEmpty(_profile.Filter.Filename) && string.IsNullOrEmpty(_profile.Filter.FilenameDNC);

			var emailAttachmentSets = new EmailAttachmentSetsRDO(email, folderPath);

			try
			{							
				foreach (EmailAttachmentSetRDO attachmentSet in emailAttachmentSets.Items)
				{
					processedItem.EMailRDO = attachmentSet.Email;

					// A set without attachments is saved once, with no attachment placed on the
					// item, only when allowNullAttachment holds.
					if (allowNullAttachment && !attachmentSet.Attachments.Any())
					{
						RunTask(processedItem, allowNullAttachment);
					}
					else
					{
						foreach (RDOAttachment attachment in attachmentSet.Attachments)
						{
							processedItem.AttachmentRDO = attachment;

							// Stops at the first attachment whose save succeeds; later attachments
							// of the set are skipped.
							if (RunTask(processedItem, allowNullAttachment ))
								break;
						}
					}
					
					// Reset so the following set does not inherit this set's email or attachment.
					processedItem.EMailRDO = null;
					processedItem.AttachmentRDO = null;
				}

				if (processedItem.GetTaskDataList().Any())
				{
					if (processedItem.GetTaskDataList().All(t => t.ExecutionStatus != TaskData.TaskExecutionStatus.Error))
					{
						// The EmailManager receives the original email passed in, not the per-set
						// emails.
						EmailManager.Process(email, new List<EmailManager>() { _profile.EmailManager });
					}
				
					processedItem.CleanUpComObjects();
					_processData.ProcessedItems.Add(processedItem);

					_processData.IPCData.LastProcessedSubsequently = DateTime.Now.Ticks;
				}

				_processData.KnownItems.Add(folderPath, processedItem.EmailId, KnownItems.ProcessStates.SubsequentlyProcessed);

				// Post-increment means the old value is reported, capped at TotalCount:
				// ProgressValue 2 and TotalCount 5 reports 2, then ProgressValue is 3.
				_processData.IPCData.PostProcessCurrentCount = Math.Min(_processData.ProgressValue++, _processData.TotalCount);
			}
			catch(Exception e)
			{
				ErrorLog.Instance.Add(new ErrorLogItem(e));
			}
		}

		/// <summary>
		/// Same flow as the Outlook variant: success of FileWriter.Save is returned, exceptions are
		/// logged as false, and only persistable task data is kept.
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
			catch (Exception e)
			{
				ErrorLog.Instance.Add(new ErrorLogItem(e));
			}

			return saved;
		}
	}
}
