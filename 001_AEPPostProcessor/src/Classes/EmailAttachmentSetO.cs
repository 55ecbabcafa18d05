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
                    // links are left to the caller.
                    if (attachment != null && attachment.Size > 0 && attachment.Type == OlAttachmentType.olByValue)
                    {
                        // Reads the attachment's content ID, the value an HTML body uses to
                        // reference an inline image; an attachment without one throws on the read.
                        object attachmentID = "";
                        try { attachmentID = attachment.PropertyAccessor.GetProperty("http://schemas.microsoft.com/mapi/proptag/0x3712001E"); } catch (System.Exception) { }
                        if (!string.IsNullOrWhiteSpace(attachmentID.ToString()))
                        {
                            // An attachment whose content ID appears as a cid: reference in the
                            // HTML body is shown inline and is not collected.
                            if (!email.HTMLBody.Contains("cid:" + attachmentID))
                                emailSet.Attachments.Add(attachment);
                        }
                        else
                            emailSet.Attachments.Add(attachment);
                    }
                }
            }
            return emailSet;
        }
    }
}
