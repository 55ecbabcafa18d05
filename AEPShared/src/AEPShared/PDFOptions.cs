namespace AEPShared
{
    /// <summary>
    /// How an e-mail saved as PDF is laid out and what is embedded in the PDF.
    /// </summary>
    public class PDFOptions
    {
        public enum Encryptions
        {
            WithoutEncryption,
            WithEncryption,
        }

        /// <summary>
        /// A Word WdPaperSize value; 40 leaves Word's page size unchanged.
        /// </summary>
        public int PaperSize { get; set; }
        /// <summary>
        /// A Word WdOrientation value: 0 portrait, 1 landscape.
        /// </summary>
        public int Orientation { get; set; }
        public bool EmbedEmail { get; set; }
        public bool EmbedEmbeddedEmails { get; set; }
        public bool EmbedAttachments { get; set; }
        /// <summary>
        /// WithoutEncryption embeds the decrypted message; WithEncryption keeps it encrypted.
        /// </summary>
        public Encryptions EmailEncryption { get; set; }
        public Encryptions EmbeddedEmailEncryption { get; set; }

        public PDFOptions()
        {
            PaperSize = 40;
            Orientation = 0;
            EmbedEmail = false;
            EmbedEmbeddedEmails = false;
            EmbedAttachments = false;
            EmailEncryption = Encryptions.WithoutEncryption;
            EmbeddedEmailEncryption = Encryptions.WithoutEncryption;
        }
    }
}
