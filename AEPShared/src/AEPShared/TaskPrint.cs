namespace AEPShared
{
    /// <summary>
    /// Settings of a profile that prints the message and/or its attachments.
    /// </summary>
    public class TaskPrint
    {
        public bool PrintMessage { get; set; }
        public bool PrintAttachments { get; set; }
        public PagePrintSettings MessagePrintSettings { get; set; }
        public PagePrintSettings AttachmentPrintSettings { get; set; }
        /// <summary>
        /// Font used when a plain text attachment is printed.
        /// </summary>
        public BasicFontSettings PlainTextFontSettings { get; set; }

        public TaskPrint()
        {
            PrintMessage = true;
            PrintAttachments = true;
            MessagePrintSettings = new PagePrintSettings();
            AttachmentPrintSettings = new PagePrintSettings();
            PlainTextFontSettings = new BasicFontSettings();
        }
    }
}
