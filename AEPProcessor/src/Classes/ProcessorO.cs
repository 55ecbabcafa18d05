/*
 * Processes one received item through the Outlook object model. It opens the mail by entry ID,
 * runs the save-attachments, save-content and print tasks in that order, and then lets the email
 * managers act on the mail. The tasks share ProcessData, so this method reads back the error flag
 * and processed-items count that they change.
 */
using System;

using AEPShared;

using Outlook = Microsoft.Office.Interop.Outlook;

namespace AEPProcessor.Classes
{
    internal class ProcessorO
    {
        private TaskSaveAttachmentsO _taskSaveAttachments;
        private TaskSaveEmailContentO _taskSaveEmailContent;
        private TaskPrintO _taskPrint;
        private ProcessData _processData;

        internal ProcessData ProcessData => _processData;
        internal Profiles Profiles => _processData.Profiles;
        internal ProcessedItems ProcessedItems => _processData.ProcessedItems;

        public ProcessorO(ProcessData processData)
        {
            _processData = processData;
            _taskSaveAttachments = new TaskSaveAttachmentsO(_processData);
            _taskSaveEmailContent = new TaskSaveEmailContentO(_processData);
            _taskPrint = new TaskPrintO(_processData);
        }

        public void ProcessItemById(ReceivedItem receivedItem)
        {
            try
            {
                Outlook.MailItem item = null;
                // A lookup failure is ignored and the item is dropped for this pass. Processor
                // then sees no new processed entry and does not mark the item known.
                try { item = _processData.OutlookApplication.Session.GetItemFromID(receivedItem.Id); }
                catch { }

                if (item == null)
                    return;

                int countBeforeRun = _processData.ProcessedItems.Items.Count;
                // Reset for each mail. Any task that reports an error sets it, and it then blocks
                // EmailManager.Process below.
                _processData.EMailProcessingHasErrors = false;

                _taskSaveAttachments.ProcessItem(_processData.OutlookApplication, item, receivedItem);
                _taskSaveEmailContent.ProcessItem(_processData.OutlookApplication, item, receivedItem);
                _taskPrint.ProcessItem(_processData.OutlookApplication, item, receivedItem);

                // When no task recorded anything, a plain entry is still added, so Processor sees
                // the count change and marks the mail known.
                if (_processData.ProcessedItems.Items.Count == countBeforeRun)
                {
                    ProcessedItem processedItem = new ProcessedItem(item)
                    {
                        EmailFolderPath = receivedItem.FolderPath
                    };
                    processedItem.CleanUpComObjects();

                    _processData.ProcessedItems.Add(processedItem);
                    _processData.ProcessedItems.Save(ProcessedItem.ItemProcessType.Regular);
                }

                if (!_processData.EMailProcessingHasErrors)
                {
                    AEPShared.Classes.EmailManager.Process(item, _processData.EmailManagers);
                }
            }
            catch (Exception exception)
            {
                ErrorLog.Instance.Add(new ErrorLogItem(exception));
            }
        }
    }
}
