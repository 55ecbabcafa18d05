/*
 * Saves each attachment of an email through Redemption as its own file-writing task, recording
 * every outcome on one ProcessedItem. ProcessItem wraps ProcessEmail so failures are logged rather
 * than thrown. Each attachment goes to FileWriter.Save, optionally on a separate STA thread.
 * Afterwards the profile's EmailManager runs unless a kept task ended in error, the email is
 * marked known for its folder, and progress advances.
 */
using AEPShared;
using Redemption;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AEPShared.Classes;
using System.Runtime.Remoting;
using System.Security.Cryptography;
using System.Threading;

namespace AEPPostProcessor.Classes
{
	class TaskSaveAttachmentsRDO : Task, IProcessItemsRDO
	{
		public ExecutionManager ExecutionManager
		{
			get
			{
				return _profile.TaskSaveAttachments.ExecutionManager;
			}
		}

		public Notification Notification
		{
			get { return _profile.Notification; }
		}

		public TaskSaveAttachmentsRDO(ProcessData processData, Profile profile)
			: base(processData, profile)
		{
		}

		public void ProcessItem(RDOMail email, string folderPath)
		{
			try
			{
				ProcessEmail(email, folderPath);
			}
			catch (Exception e)
			{
				ErrorLog.Instance.Add(new ErrorLogItem(e));
			}
		}

		private void ProcessEmail(RDOMail email, string folderPath)
		{			
			var processedItem = new ProcessedItem(email)
			{
				ProcessType = ProcessedItem.ItemProcessType.Subsequent,
				ProcessedDate = _processData.ProcessedDate,
				EmailFolderPath = folderPath
			};

			var emailAttachmentSets = new EmailAttachmentSetsRDO(email, folderPath);

			bool anyAttachmentProcessed = false;

			try
			{			
				// The common folder path is computed only when the storage manager saves all
				// attachments; otherwise it is an empty string.
				processedItem.CommonFolderPath = _profile.TaskSaveAttachments.StorageManager.SaveAllAttachments ? emailAttachmentSets.GetCommonFolderPath(_profile) : "";

				foreach (EmailAttachmentSetRDO attachmentSet in emailAttachmentSets.Items)
				{								
					// processedItem is reused for every attachment, so its email and attachment
					// fields are overwritten before each save.
					processedItem.EMailRDO = attachmentSet.Email;

					foreach (RDOAttachment attachment in attachmentSet.Attachments)
					{
						anyAttachmentProcessed = true;

						processedItem.Profile = _profile;
						processedItem.AttachmentRDO = attachment;

						var taskData = new TaskDataSaveAttachments
						{
							Profile = _profile,
							OriginalAttachmentName = attachment.FileName
						};

				
						try
						{
							bool saveResult = false;
							if (Options.Instance.Outlook.UseExtraThread)
							{
								var thread = new Thread(delegate ()
								{
									try
									{
										// The new thread gets its own RDO session, given the
										// MAPIOBJECT of the shared session, before saving.
										RedemptionLoader.new_RDOSession().MAPIOBJECT = _processData.Session.MAPIOBJECT;
										saveResult = FileWriter.Save(processedItem, taskData, false);
									}
									catch (Exception ex)
									{
										ErrorLog.Instance.Add(new ErrorLogItem(ex));
									}
								});
								thread.SetApartmentState(ApartmentState.STA);
								thread.Start();
								// Waits at most 120000 ms, two minutes; a thread still running
								// then is aborted, and saveResult stays false.
								if (!thread.Join(120000))
								{
									thread.Abort();
									thread.Join();
								}
							}
							else
							{
								saveResult = FileWriter.Save(processedItem, taskData, false);
							}
								

							// Tries counts only attempts where the filter matched; a NoMatch
							// status leaves it and the subsequently-processed tally untouched.
							if (taskData.ProcessStatus != TaskData.TaskProcessStatus.NoMatch)
							{
								taskData.Tries++;

								if (saveResult)
									_processData.AddOrUpdateSubsequentlyProcessed(_profile.Id);
							}							

							if (TaskData.GetIsTaskDataPersistable(taskData.ProcessStatus))
								processedItem.AddTaskData(taskData);
						}
						catch (Exception e)
						{
							ErrorLog.Instance.Add(new ErrorLogItem(e));
						}

						// The value reported is ProgressValue before the post-increment, capped at
						// TotalCount: with ProgressValue 4 and TotalCount 3, 3 is reported and
						// ProgressValue becomes 5.
						_processData.IPCData.PostProcessCurrentCount = Math.Min(_processData.ProgressValue++, _processData.TotalCount);
					}
				}					
				

				// A single task in Error status skips the EmailManager, but the item is still
				// added to ProcessedItems.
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

				// Runs even when no task data was kept, so the email counts as subsequently
				// processed either way.
				_processData.KnownItems.Add(folderPath, processedItem.EmailId, KnownItems.ProcessStates.SubsequentlyProcessed);
			}
			catch (Exception e)
			{
				ErrorLog.Instance.Add(new ErrorLogItem(e));
			}

			// Emails whose sets held no attachment advance progress once here; the others already
			// advanced once per attachment.
			if (!anyAttachmentProcessed)
			{
				_processData.IPCData.PostProcessCurrentCount = Math.Min(_processData.ProgressValue++, _processData.TotalCount);
			}
		}
	}
}
