/*
 * Holds one message as a Redemption mail, whether it was embedded, and the attachments chosen from
 * it.
 */
using Redemption;
using System.Collections.Generic;

namespace AEPPostProcessor.Classes
{
    public class EmailAttachmentSetRDO
    {
        public enum EmbeddingTypes { NotEmbedded, Embedded }

        public EmbeddingTypes EmbeddingType { get; set; }

        public RDOMail Email { get; set; }

        public List<RDOAttachment> Attachments { get; set; } = new List<RDOAttachment>();
    }
}
