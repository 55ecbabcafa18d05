/*
 * Drives one pass over the pending received items and hands each one to either the
 * Redemption-based processor or the Outlook object model processor. An item is saved to KnownItems
 * only when its processing grew the processed-items list, so skipped or failed items are tried
 * again on a later pass. Between items, the shared email manager list is cleared and COM objects
 * are collected.
 */
using System;
using System.Linq;

using AEPShared;

using Outlook = Microsoft.Office.Interop.Outlook;
using Redemption;

namespace AEPProcessor.Classes
{
    internal class Processor
    {
        private ProcessData _processData;

        public Processor(Outlook.Application outlookApplication, IPCData ipcData, bool testMode)
        {
            _processData = new ProcessData(outlookApplication, ipcData, testMode);
        }

        public void ProcessItems()
        {
            try
            {
                ProcessorO processorO = new ProcessorO(_processData);
                ProcessorRDO processorRDO = new ProcessorRDO(_processData);

                foreach (ReceivedItem item in _processData.ItemsToProcess)
                {
                    // Checked before each item, so a shutdown stops the pass between items, not in
                    // the middle of one.
                    if (_processData.IsShuttingDown)
                        break;
                    try
                    {
                        if (_processData.KnownItems.Contains(item.FolderPath, item.Id))
                            continue;

                        // Taken for each item, so only an item that adds a processed entry is
                        // marked as known.
                        int count = _processData.ProcessedItems.Items.Count;

                        if (_processData.Session != null)
                        {
                            // Redemption is used when the option is on or when the message is
                            // encrypted. Without a Session, only the Outlook path is possible.
                            if (Options.Instance.Outlook.UseRedemption || GetEmailIsEncrypted(item))
                                processorRDO.ProcessItemById(item);
                            else
                                processorO.ProcessItemById(item);
                        }
                        else
                            processorO.ProcessItemById(item);

                        if (count != _processData.ProcessedItems.Items.Count)
                        {
                            _processData.KnownItems.Add(item.FolderPath, item.Id, KnownItems.ProcessStates.ProcessedRegularly);
                            _processData.KnownItems.Save();
                        }
                        _processData.EmailManagers.Clear();
                        OutlookHelper.Collect();
                    }
                    catch (Exception exception)
                    {
                        // A failure on one item is logged and the loop moves on to the next.
                        ErrorLog.Instance.Add(new ErrorLogItem(exception));
                    }
                }
            }
            catch (Exception exception)
            {
                ErrorLog.Instance.Add(new ErrorLogItem(exception));
            }
        }

        private bool GetEmailIsEncrypted(ReceivedItem receivedItem)
        {
            // Returns false when there is no session, when the message cannot be opened (the error
            // is logged with the subject), or when the message is not an RDOEncryptedMessage.
            if (_processData.Session?.MAPIOBJECT == null)
                return false;
            try
            {
                RDOMail item = _processData.Session?.GetMessageFromID(receivedItem.Id);
                return item is RDOEncryptedMessage;
            }
            catch (Exception exception)
            {
                ErrorLog.Instance.Add(new ErrorLogItem(exception, receivedItem.Subject));
            }
            return false;
        }
    }
}
