/*
 * Flattens an Outlook mail and every mail embedded in it, at any depth, into Items, one
 * EmailAttachmentSetO per mail. Each embedded item is saved to a temp file and reopened through
 * CreateItemFromTemplate, then read the same way. GetCommonFolderPath searches the gathered
 * attachments for a folder to report.
 */
using AEPShared;
using Microsoft.Office.Interop.Outlook;
using Outlook = Microsoft.Office.Interop.Outlook;
using System.Collections.Generic;
using System.IO;

namespace AEPProcessor.Classes
{
    class EmailAttachmentSetsO
    {
        public string EmailFolderPath { get; set; }
        public List<EmailAttachmentSetO> Items { get; set; } = new List<EmailAttachmentSetO>();

        public EmailAttachmentSetsO(Outlook.MailItem email, string emailFolderPath, Outlook.Application outlookApplication)
        {
            this.EmailFolderPath = emailFolderPath;
            ReadFromEmail(outlookApplication, email, EmailAttachmentSetO.EmbeddingTypes.NotEmbedded);
        }

        private void ReadFromEmail(Outlook.Application outlookApplication, Outlook.MailItem email,
            EmailAttachmentSetO.EmbeddingTypes embeddingType)
        {
            // The parent is added before its embedded mails are read, so Items comes out in
            // depth-first order with the top mail first.
            Items.Add(EmailAttachmentSetO.FromEmail(email, embeddingType));

            var attachments = email.Attachments;
            if (attachments != null)
            {
                for (int i = 1; i <= attachments.Count; i++)
                {
                    var attachment = attachments[i];
                    if (attachment != null && attachment.Type == Outlook.OlAttachmentType.olEmbeddeditem)
                    {
                        // All embedded items share this one file name, so each save overwrites the
                        // previous one.
                        string tempPath = Path.Combine(Path.GetTempPath(), "AEPProcessor_Temp.msg");
                        attachment.SaveAsFile(tempPath);
                        // The as cast gives null for embedded items that are not mail items; those
                        // are skipped.
                        var embeddedMail = outlookApplication.CreateItemFromTemplate(tempPath) as Outlook.MailItem;
                        if (embeddedMail != null)
                        {
                            ReadFromEmail(outlookApplication, embeddedMail,
                                EmailAttachmentSetO.EmbeddingTypes.Embedded);
                        }
                    }
                }
            }
        }

        public string GetCommonFolderPath(Profile profile)
        {
            // Default value
            string path = "";

            foreach (var emailEntry in this.Items)
            {
                foreach (Attachment attachment in emailEntry.Attachments)
                {
                    if (profile.Filter.IsValidMail(emailEntry.Email) && profile.Filter.IsValidAttachment(emailEntry.Email, attachment, false))
                    {
                        // Returns at the first attachment whose mail and attachment both pass the
                        // profile's filter; for a storage path of C:\Out\Invoices\a.pdf the result
                        // is C:\Out\Invoices.
                        return Directory.GetParent(profile.TaskSaveAttachments.StorageManager.GetStoragePathCombined(emailEntry.Email, attachment)).FullName;
                    }
                }
            }

            // Stays empty when no attachment passes, including when no mail has attachments.
            return path;
        }
    }
}
