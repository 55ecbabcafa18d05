/*
 * Pairs one Redemption mail with a list of its attachments and a flag marking whether that mail
 * was embedded in another.
 */
using Redemption;
using System.Collections.Generic;

namespace AEPProcessor.Classes
{
    public class EmailAttachmentSetRDO
    {
        public enum EmbeddingTypes
        {
            NotEmbedded,
            Embedded
        }

        public EmbeddingTypes EmbeddingType { get; set; }
        public RDOMail Email { get; set; }
        public List<RDOAttachment> Attachments { get; set; } = new List<RDOAttachment>();
    }
}
