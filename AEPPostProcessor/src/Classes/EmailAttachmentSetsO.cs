/*
 * Collects the attachments of an Outlook mail and of every mail embedded in it, at any depth, as a
 * flat list of per-message sets. The constructor starts a recursive read: each message adds its
 * own set first, then each embedded mail is saved to a temp file, reopened through Outlook and
 * read the same way. Items therefore come in depth-first order, starting with the outer mail.
 * GetCommonFolderPath then looks through these sets to find where a profile would store the first
 * matching attachment.
 */
using AEPShared;
using Microsoft.Office.Interop.Outlook;
using System;
using System.Collections.Generic;
using System.IO;

namespace AEPPostProcessor.Classes
{
    internal class EmailAttachmentSetsO
    {
        public List<EmailAttachmentSetO> Items { get; set; } = new List<EmailAttachmentSetO>();

        public string EmailFolderPath { get; set; }

        public EmailAttachmentSetsO(MailItem email, string emailFolderPath, Application outlookApplication)
        {
            EmailFolderPath = emailFolderPath;
            ReadFromEmail(outlookApplication, email, EmailAttachmentSetO.EmbeddingTypes.NotEmbedded);
        }

        private void ReadFromEmail(Application outlookApplication, MailItem email, EmailAttachmentSetO.EmbeddingTypes embeddingType)
        {
            Items.Add(EmailAttachmentSetO.FromEmail(email, embeddingType));
            if (email.Attachments != null)
            {
                for (int attachmentIndex = 1; attachmentIndex <= email.Attachments.Count; attachmentIndex++)
                {
                    Attachment attachment = email.Attachments[attachmentIndex];
                    if (attachment != null && attachment.Type == OlAttachmentType.olEmbeddeditem)
                    {
                        // The same temp file name is reused for every embedded mail. Each save
                        // overwrites it, but the mail is already loaded from it before any deeper
                        // recursion saves a new one.
                        string path = Path.Combine(Path.GetTempPath(), "AEPPostProcessor_Temp.msg");
                        attachment.SaveAsFile(path);
                        MailItem attachedEmail = outlookApplication.CreateItemFromTemplate(path, Type.Missing) as MailItem;
                        if (attachedEmail != null)
                        {
                            ReadFromEmail(outlookApplication, attachedEmail, EmailAttachmentSetO.EmbeddingTypes.Embedded);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the parent folder of the storage path for the first attachment, in Items order,
        /// whose mail and attachment both pass the profile's filter.
        /// </summary>
        public string GetCommonFolderPath(Profile profile)
        {
            string folderPath = "";
            foreach (EmailAttachmentSetO item in this.Items)
            {
                foreach (Attachment attachment in item.Attachments)
                {
                    if (profile.Filter.IsValidMail(item.Email) && profile.Filter.IsValidAttachment(item.Email, attachment, false))
                    {
                        return Directory.GetParent(profile.TaskSaveAttachments.StorageManager.GetStoragePathCombined(item.Email, attachment)).FullName;
                    }
                }
            }
            // Empty string when no attachment passes the filters, including when Items holds no
            // attachments.
            return folderPath;
        }
    }
}
