/*
 * Mirrors the Outlook-model processor using Redemption. The mail is opened from the shared
 * RDOSession, and the same three tasks run against the RDOMail. Processor chooses this path for
 * encrypted messages.
 */
using System;

using AEPShared;

using Redemption;

namespace AEPProcessor.Classes
{
    internal class ProcessorRDO
    {
        private TaskSaveAttachmentsRDO _taskSaveAttachments;
        private TaskSaveEmailContentRDO _taskSaveEmailContent;
        private TaskPrintRDO _taskPrint;
        private ProcessData _processData;

        internal ProcessData ProcessData => _processData;
        internal Profiles Profiles => _processData.Profiles;
        internal ProcessedItems ProcessedItems => _processData.ProcessedItems;

        public ProcessorRDO(ProcessData processData)
        {
            _processData = processData;
            _taskSaveAttachments = new TaskSaveAttachmentsRDO(_processData);
            _taskSaveEmailContent = new TaskSaveEmailContentRDO(_processData);
            _taskPrint = new TaskPrintRDO(_processData);
        }

        public void ProcessItemById(ReceivedItem receivedItem)
        {
            try
            {
                RDOMail item = null;
                // Needs a non-null Session, which Processor ensures by choosing this path only
                // when Session is set. Lookup errors end processing quietly.
                try { item = _processData.Session.GetMessageFromID(receivedItem.Id); }
                catch { }

                if (item == null)
                    return;

                // The count snapshot and the error reset work as in ProcessorO. If the tasks add
                // no new entry, a bare record is saved here, and an error from any task skips the
                // email managers.
                int countBeforeRun = _processData.ProcessedItems.Items.Count;
                _processData.EMailProcessingHasErrors = false;

                _taskSaveAttachments.ProcessItem(item, receivedItem);
                _taskSaveEmailContent.ProcessItem(item, receivedItem);
                _taskPrint.ProcessItem(item, receivedItem);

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
                    // Only the managers that the tasks collected for this mail are applied.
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
