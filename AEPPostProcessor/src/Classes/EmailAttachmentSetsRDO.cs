/*
 * Collects the attachments of a Redemption mail and of all mails embedded in it, even when some of
 * them are encrypted. Encrypted messages are replaced by their decrypted form when it has
 * attachments. Once any encrypted message has been seen, later embedded mails are not read in
 * place: they are saved as temp files and queued. The constructor keeps loading and deleting
 * queued files until none are left. Failures are logged and not rethrown, so the object can end up
 * with only the sets read before the error.
 */
using AEPShared;
using Decryption;
using Redemption;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace AEPPostProcessor.Classes
{
    public class EmailAttachmentSetsRDO
    {
        public List<EmailAttachmentSetRDO> Items { get; set; } = new List<EmailAttachmentSetRDO>();

        public string EmailFolderPath { get; set; }

        /// <summary>
        /// Temp files of embedded mails that are waiting to be read. ReadFromEmail adds to this
        /// list, and the constructor loop empties it.
        /// </summary>
        private List<string> _embeddedMailPaths = new List<string>();

        /// <summary>
        /// Stays true once any encrypted message is met, so every embedded mail read after that
        /// goes through a temp file.
        /// </summary>
        private bool  isEncrypted = false;

        public EmailAttachmentSetsRDO(RDOMail email, string emailFolderPath)
        {
            try
            {
                this.EmailFolderPath = emailFolderPath;

                ReadFromEmail(email, EmailAttachmentSetRDO.EmbeddingTypes.NotEmbedded);

                // Reading a queued file can queue new files. New entries go to the end of the
                // list, so the backward pass and RemoveAt(index) still remove the entry just
                // handled, and the while loop picks up the new ones in a later pass.
                while(_embeddedMailPaths.Any())
                {
                    for(int index = _embeddedMailPaths.Count - 1; index >= 0; index--)
                    {
                        OutlookHelper.Collect();
                        string path = _embeddedMailPaths[index];
                        // A path that fails to load is logged, its file deleted, and still removed
                        // below, so a bad file cannot make the loop run forever.
                        try
                        {
                            RDOMail embeddedEmail = email.Session.GetMessageFromMsgFile(path);
                            ReadFromEmail(embeddedEmail, EmailAttachmentSetRDO.EmbeddingTypes.Embedded);
                            File.Delete(path);
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.Instance.Add(new ErrorLogItem(ex));
                            try { File.Delete(path); } catch { }
                        }
                        _embeddedMailPaths.RemoveAt(index);
                    }
                }
            }
            catch (Exception ex) { ErrorLog.Instance.Add(new ErrorLogItem(ex)); }
        }

        private void ReadFromEmail(RDOMail email, EmailAttachmentSetRDO.EmbeddingTypes embeddingType)
        {
            try
            {
                // The decrypted message is used only if it has attachments. Otherwise the
                // encrypted message itself is recorded and its attachments are scanned.
                if (email is RDOEncryptedMessage)
                {
                    this.isEncrypted = true;
                    RDOEncryptedMessage encryptedEmail = email as RDOEncryptedMessage;
                    RDOMail decryptedEmail = encryptedEmail.GetDecryptedMessage();
                    if (decryptedEmail.Attachments.Count > 0)
                        email = decryptedEmail;
                }

                EmailAttachmentSetRDO emailSet = new EmailAttachmentSetRDO() { Email = email, EmbeddingType = embeddingType };
                Items.Add(emailSet);

                if (email.Attachments != null)
                {
                    for (int attachmentIndex = 1; attachmentIndex <= email.Attachments.Count; attachmentIndex++)
                    {
                        RDOAttachment attachment = email.Attachments[attachmentIndex];
                        if (attachment != null)
                        {
                            if (attachment.Type == rdoAttachmentType.olEmbeddedItem)
                            {
                                RDOMail attachedEmail = attachment.EmbeddedMsg;
                                if(attachedEmail != null)
                                {
                                    // In the encrypted case the embedded mail is written to a temp
                                    // file and queued for the constructor instead of being read
                                    // recursively here.
                                    if(this.isEncrypted)
                                    {
                                        // A unique name in the temp folder, with the attachment's
                                        // extension added.
                                        string filePath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + Path.GetExtension(attachment.FileName));
                                        attachedEmail.SaveAs(filePath);
                                        _embeddedMailPaths.Add(filePath);
                                    }
                                    else
                                        ReadFromEmail(attachedEmail, EmailAttachmentSetRDO.EmbeddingTypes.Embedded);
                                }
                            }
                            else if(!attachment.Hidden)
                            {
                                // Hidden attachments are already skipped. On a message still in
                                // encrypted form, this also drops the "Untitled Attachment" whose
                                // text names smime.p7s, which is the S/MIME signature part.
                                if(!(email is RDOEncryptedMessage && attachment.FileName == "Untitled Attachment" && attachment.AsText.Contains("filename=\"smime.p7s\"")))
                                    emailSet.Attachments.Add(attachment);
                            }
                        }
                    }
                }
            }
            catch(Exception ex) { ErrorLog.Instance.Add(new ErrorLogItem(ex)); }
        }

        /// <summary>
        /// Same search as the Outlook version, but the attachment filter is called without the
        /// mail.
        /// </summary>
        public string GetCommonFolderPath(Profile profile)
        {
            string folderPath = "";
            foreach(EmailAttachmentSetRDO item  in this.Items)
            {
                foreach(RDOAttachment attachment in item.Attachments)
                {
                    if(profile.Filter.IsValidMail(item.Email) && profile.Filter.IsValidAttachment(attachment, false))
                    {
                        return Directory.GetParent(profile.TaskSaveAttachments.StorageManager.GetStoragePathCombined(item.Email, attachment)).FullName;
                    }
                }
            }
            return folderPath;
        }
    }
}
