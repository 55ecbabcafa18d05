using AEPShared;
using Microsoft.Office.Interop.Outlook;
using System.Collections.Generic;

namespace AEPPostProcessor.Classes
{
    /// <summary>
    /// One message and the attachments of it that count as files, without any nested messages.
    /// </summary>
    internal class EmailAttachmentSetO
    {
        public enum EmbeddingTypes { NotEmbedded, Embedded }

        public EmbeddingTypes EmbeddingType { get; set; }

        public MailItem Email { get; set; }

        public List<Attachment> Attachments { get; set; } = new List<Attachment>();

        public static EmailAttachmentSetO FromEmail(MailItem email, EmbeddingTypes embeddingType)
        {
            EmailAttachmentSetO emailSet = new EmailAttachmentSetO() { Email = email, EmbeddingType = embeddingType };
            if (email.Attachments != null)
            {
                // Outlook attachment collections are 1-based, so the index runs from 1 to Count
                // inclusive.
                for (int attachmentIndex = 1; attachmentIndex <= email.Attachments.Count; attachmentIndex++)
                {
                    Attachment attachment = email.Attachments[attachmentIndex];
                    // Only non-empty attachments stored by value are kept; embedded items and
                    // links are left to the caller. An attachment whose content ID appears as a
                    // cid: reference in the HTML body is shown inline and is not collected.
                    if (Filter.IsVisibleAttachment(email, attachment))
                        emailSet.Attachments.Add(attachment);
                }
            }
            return emailSet;
        }
    }
}
