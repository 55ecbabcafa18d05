/*
 * Pairs one Outlook mail with the attachments on it that AEPShared.Filter.IsVisibleAttachment
 * accepts, plus a flag marking the mail as embedded or not; FromEmail builds such a set in one
 * pass.
 */
using Microsoft.Office.Interop.Outlook;
using System.Collections.Generic;

namespace AEPProcessor.Classes
{
    class EmailAttachmentSetO
    {
        public enum EmbeddingTypes
        {
            NotEmbedded,
            Embedded
        }

        public EmbeddingTypes EmbeddingType { get; set; }
        public MailItem Email { get; set; }
        public List<Attachment> Attachments { get; set; } = new List<Attachment>();

        public static EmailAttachmentSetO FromEmail(MailItem email, EmbeddingTypes embeddingType)
        {
            var result = new EmailAttachmentSetO()
            {
                Email = email,
                EmbeddingType = embeddingType
            };

            if (email.Attachments != null)
            {
                // Outlook interop collections are indexed from 1, so the loop runs from 1 to Count
                // inclusive.
                for (int i = 1; i <= email.Attachments.Count; i++)
                {
                    var attachment = email.Attachments[i];
                    if (AEPShared.Filter.IsVisibleAttachment(email, attachment))
                    {
                        result.Attachments.Add(attachment);
                    }
                }
            }

            return result;
        }
    }
}
