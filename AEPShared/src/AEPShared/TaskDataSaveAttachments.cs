/*
 * Outcome of saving one attachment: its original name and the full path it was saved to. These are
 * shown as aligned caption and value lines, with a third line when execution failed.
 */
using System;
using System.Threading.Tasks;


namespace AEPShared
{
    public class TaskDataSaveAttachments : TaskData, IGetTaskDataFullname, IGetTaskDataStatus
    {
        public string OriginalAttachmentName { get; set; }
        public string FullPath { get; set; }

        public override Task.Types GetTaskType()
        {
            return Task.Types.SaveAttachments;
        }

        public override string GetStatusCaption()
        {
            if (this.ProcessStatus == TaskProcessStatus.NoMatch)
            {
                return "";
            }
            else
            {
                var result = SharedGlobalStrings.Anhang + ":" + Environment.NewLine + SharedGlobalStrings.Speicherort + ":";
                // The third caption line appears only on an execution error, matching the extra
                // value line added in GetStatusValues.
                if (this.ExecutionStatus == TaskExecutionStatus.Error)
                {
                    result += Environment.NewLine + SharedGlobalStrings.Weiterverarbeitung + ":";
                }
                return ReplaceWhiteSpace(result);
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
                var result = this.OriginalAttachmentName + Environment.NewLine + FullPath;
                if (this.ExecutionStatus == TaskExecutionStatus.Error)
                {
                    // On Error this adds the SharedGlobalStrings.Fehler text from
                    // GetExecutionStatusText, giving three lines: the attachment name, the saved
                    // path, then that text.
                    result = result + Environment.NewLine + GetExecutionStatusText(this.ExecutionStatus);
                }

                return ReplaceWhiteSpace(result);
            }
        }
    }
}
