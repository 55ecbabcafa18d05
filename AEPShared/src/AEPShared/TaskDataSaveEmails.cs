/*
 * Builds a saved e-mail's status as two matching texts: GetStatusCaption gives the labels and
 * GetStatusValues the values, line for line. A NoMatch process status blanks both; otherwise the
 * storage location shows, with an execution-status line added only on Error.
 */
using System;

namespace AEPShared
{
    /// <summary>
    /// Outcome of saving the e-mail to FullPath.
    /// </summary>
    public class TaskDataSaveEmails : TaskData, IGetTaskDataFullname
    {
        public TaskSaveEmails.FileTypes FileType { get; set; }
        public string FullPath { get; set; }

        public TaskDataSaveEmails()
        {
            // Starts empty rather than null, so a status read before a path is set shows an empty
            // location.
            this.FullPath = "";
        }

        /// <summary>
        /// As for attachments, a second line appears only when execution failed, matched by
        /// GetStatusValues.
        /// </summary>
        public override string GetStatusCaption()
        {
            if (this.ProcessStatus == TaskProcessStatus.NoMatch)
            {
                return "";
            }
            else
            {
                var result = SharedGlobalStrings.Speicherort + ":";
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
                var result = FullPath;
                // Keep this condition equal to the one in GetStatusCaption, or labels and values
                // fall out of line.
                if (this.ExecutionStatus == TaskExecutionStatus.Error)
                {
                    result = result + Environment.NewLine + GetExecutionStatusText(this.ExecutionStatus);
                }
                return ReplaceWhiteSpace(result);
            }
        }
    }
}
