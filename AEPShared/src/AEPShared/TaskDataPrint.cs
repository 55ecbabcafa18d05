/*
 * Outcome of a print task: whether the message itself or an attachment was printed, on which
 * printer, plus page and font settings. The two settings objects are excluded from JSON, so an
 * instance read back holds the fresh defaults from the constructor.
 */
using System;


namespace AEPShared
{
    public class TaskDataPrint : TaskData
    {
        #region public enums

        public enum Types
        {
            None,
            Message,
            Attachment,
        }
        #endregion

        #region Properties

        public Types Type { get; set; }
        public string PrinterName { get; set; }
        public string AttachmentFileName { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public PagePrintSettings PrintSettings { get; set; } // nur während Verarbeitung
        [Newtonsoft.Json.JsonIgnore]
        public BasicFontSettings PlainTextFontSettings { get; set; } // nur während Verarbeitung

        #endregion

        #region constructors

        public TaskDataPrint()
        {
            this.Type = Types.None;
            this.PrinterName = "";
            this.AttachmentFileName = "";
            this.PrintSettings = new PagePrintSettings();
            this.PlainTextFontSettings = new BasicFontSettings();
        }
        #endregion

        #region public methods

        public override Task.Types GetTaskType()
        {
            return Task.Types.Print;
        }

        public override string GetStatusCaption()
        {
            if (this.ProcessStatus == TaskProcessStatus.NoMatch)
            {
                return "";
            }
            else
            {
                // These two caption lines match the two value lines of GetStatusValues.
                return ReplaceWhiteSpace(SharedGlobalStrings.Gedruckt + ":" + Environment.NewLine + SharedGlobalStrings.Drucker + ":");
            }
        }

        public override string GetStatusValues()
        {
            if (this.ProcessStatus == TaskProcessStatus.NoMatch)
            {
                return "";
            }
            else
            {
                // Type Message gives the Nachricht text; any other Type, including None, gives
                // AttachmentFileName. Example: an attachment named a.pdf printed on printer P
                // gives "a.pdf" and "P" on two lines.
                return ReplaceWhiteSpace((this.Type == Types.Message ? SharedGlobalStrings.Nachricht : this.AttachmentFileName) + Environment.NewLine + this.PrinterName);
            }
        }
        #endregion
    }
}
