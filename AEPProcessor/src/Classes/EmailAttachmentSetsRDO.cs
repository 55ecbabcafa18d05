/*
 * Flattens a Redemption mail and the mails embedded in it into Items, one EmailAttachmentSetRDO
 * per mail, and derives a folder path from them. Embedded mails are normally read by recursion as
 * they are found. After an encrypted message has been met, embedded mails are instead saved to
 * uniquely named temp files, which the constructor reopens and reads afterwards, repeating until
 * none remain. Errors are logged rather than thrown, so a failed read keeps whatever entries were
 * already added.
 */
using AEPShared;
using Redemption;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace AEPProcessor.Classes
{
    public class EmailAttachmentSetsRDO
    {
        public string EmailFolderPath { get; set; }
        public List<EmailAttachmentSetRDO> Items { get; set; } = new List<EmailAttachmentSetRDO>();
        /// <summary>
        /// Set once any encrypted message is read and never reset for this instance, so later
        /// embedded mails, even under unencrypted parents, go to temp files.
        /// </summary>
        private bool isEncrypted = false;
        /// <summary>
        /// Temp file paths written by ReadFromEmail and read, then deleted, by the constructor.
        /// </summary>
        private List<string> _embeddedMailPaths = new List<string>();

        public EmailAttachmentSetsRDO(RDOMail email, string emailFolderPath)
        {
            try
            {
                this.EmailFolderPath = emailFolderPath;
                ReadFromEmail(email, EmailAttachmentSetRDO.EmbeddingTypes.NotEmbedded);

                while (_embeddedMailPaths.Any())
                {
                    // Walking backward keeps index i valid while ReadFromEmail appends new paths
                    // at the end; those lie above i, so RemoveAt(i) still drops the path just
                    // read, and the outer while picks the new ones up in a later pass.
                    for (int i = _embeddedMailPaths.Count - 1; i >= 0; i--)
                    {
                        OutlookHelper.Collect();
                        string path = _embeddedMailPaths[i];

                        try
                        {
                            RDOMail embeddedEmail = email.Session.GetMessageFromMsgFile(path, false);
                            ReadFromEmail(embeddedEmail, EmailAttachmentSetRDO.EmbeddingTypes.Embedded);
                            File.Delete(path);
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.Instance.Add(new ErrorLogItem(ex, ""));
                            try { File.Delete(path); } catch { }
                        }

                        // The path is removed even when reading failed, so a bad file cannot loop
                        // forever. A failed read is logged, and its file deleted as well.
                        _embeddedMailPaths.RemoveAt(i);
                    }
                }

            }
            catch (Exception ex)
            {
                ErrorLog.Instance.Add(new ErrorLogItem(ex, ""));
            }
        }

        private void ReadFromEmail(RDOMail email, EmailAttachmentSetRDO.EmbeddingTypes embeddingType)
        {
            try
            {
                // The decrypted message replaces the encrypted one only if it has attachments;
                // otherwise the encrypted message stays as Email.
                if (email is RDOEncryptedMessage)
                {
                    isEncrypted = true;
                    RDOMail decrypted = (email as RDOEncryptedMessage).GetDecryptedMessage();
                    if (decrypted.Attachments.Count > 0) email = decrypted;
                }

                var result = new EmailAttachmentSetRDO()
                {
                    Email = email,
                    EmbeddingType = embeddingType
                };
                // The entry joins Items before its attachments are filled in, so a parent precedes
                // its embedded mails, and an exception partway leaves it with the attachments
                // gathered so far.
                Items.Add(result);

                var attachments = email.Attachments;
                if (attachments != null)
                {
                    // Redemption collections are indexed from 1.
                    for (int i = 1; i <= attachments.Count; i++)
                    {
                        RDOAttachment attachment = attachments[i];
                        if (attachment != null)
                        {
                            // Embedded mails never enter result.Attachments; they become entries
                            // of their own. Hidden attachments are skipped.
                            if (attachment.Type == rdoAttachmentType.olEmbeddedItem)
                            {
                                // The attachment is an embedded email
                                RDOMail embeddedMail = attachment.EmbeddedMsg;
                                if (embeddedMail != null)
                                {
                                    if (isEncrypted)
                                    {
                                        // Changed devrelopment concept: Embedded files are read with reader, which causes exceptions in encrypted emails
                                        // So we need to save embedded files and process them in a later step

                                        string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + Path.GetExtension(attachment.FileName));
                                        // A fresh GUID name keeps each saved file apart from the
                                        // others; the extension is copied from the attachment's
                                        // file name.
                                        embeddedMail.SaveAs(path);
                                        _embeddedMailPaths.Add(path);
                                    }
                                    else
                                    {
                                        ReadFromEmail(embeddedMail,
                                            EmailAttachmentSetRDO.EmbeddingTypes.Embedded);
                                    }
                                }
                            }
                            else if (!attachment.Hidden)
                            {
                                // On an encrypted message, an attachment named "Untitled
                                // Attachment" whose text contains filename="smime.p7s" is left out
                                // as the S/MIME signature.
                                if (email is RDOEncryptedMessage && attachment.FileName == "Untitled Attachment" && attachment.AsText.Contains("filename=\"smime.p7s\""))
                                {
                                    continue;
                                }
                                else result.Attachments.Add(attachment);
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                ErrorLog.Instance.Add(new ErrorLogItem(ex, ""));
            }
        }

        public string GetCommonFolderPath(Profile profile)
        {
            // Default value
            string path = "";

            foreach (var emailEntry in this.Items)
            {
                foreach (RDOAttachment attachment in emailEntry.Attachments)
                {
                    if (profile.Filter.IsValidMail(emailEntry.Email) && profile.Filter.IsValidAttachment(attachment, false))
                    {
                        // Returns at the first attachment passing both profile filters; here
                        // IsValidAttachment takes no mail argument.
                        return Directory.GetParent(profile.TaskSaveAttachments.StorageManager.GetStoragePathCombined(emailEntry.Email, attachment)).FullName;
                    }
                }
            }

            return path;
        }
    }
}
