/*
 * Base record for the outcome of one task on one profile: how the item was processed, whether
 * execution succeeded, which profile ran it, and how many tries it took. It supplies localized
 * status texts and two caption/value string pairs whose lines correspond one to one. Subclasses
 * override GetTaskType, GetStatusCaption and GetStatusValues to supply their own type and lines.
 */
using System;



namespace AEPShared
{
    public class TaskData : IGetTaskDataStatus
    {
        #region public Properties

        public TaskProcessStatus ProcessStatus { get; set; }

        public TaskExecutionStatus ExecutionStatus { get; set; }

        public int ProfileId { get; set; }
        public string ProfileName { get; set; }
        /// <summary>
        /// The setter is write-only: it copies Id and Name and keeps no reference to the Profile.
        /// Assigning null throws a NullReferenceException.
        /// </summary>
        public Profile Profile
        {
            set
            {
                this.ProfileId = value.Id;
                this.ProfileName = value.Name;
            }
        }

        public int Tries { get; set; }
        #endregion

        #region public enums

        public enum TaskProcessStatus
        {
            None,
            Success,
            Error,
            NoMatch,
            NotOverwritten,
            SubfolderDeactivated,
        }
        public enum TaskExecutionStatus
        {
            None,
            Success,
            Error,
        }

        #endregion

        #region Constructors

        /// <summary>
        /// ProfileId starts at -1 and ProfileName is empty until a Profile is assigned.
        /// </summary>
        public TaskData()
        {
            this.ProcessStatus = TaskProcessStatus.None;
            this.ExecutionStatus = TaskExecutionStatus.None;
            this.ProfileId = -1;
            this.ProfileName = "";
            this.Tries = 0;
        }
        #endregion

        #region public Methods

        public string GetProcessStatusText()
        {
            return GetProcessStatusText(this.ProcessStatus);
        }
        /// <summary>
        /// Only Success, Error and NotOverwritten are persistable; None, NoMatch and
        /// SubfolderDeactivated are not.
        /// </summary>
        public static bool GetIsTaskDataPersistable(TaskProcessStatus processStatus)
        {
            return (processStatus == TaskProcessStatus.Success ||
                    processStatus == TaskProcessStatus.Error ||
                    processStatus == TaskProcessStatus.NotOverwritten);
        }
        /// <summary>
        /// SubfolderDeactivated has no case and, like any value outside the enum, returns an empty
        /// string.
        /// </summary>
        public static string GetProcessStatusText(TaskProcessStatus processStatus)
        {
            switch (processStatus)
            {
                case TaskProcessStatus.None:
                    return SharedGlobalStrings.Unbearbeitet;
                case TaskProcessStatus.Success:
                    return SharedGlobalStrings.Erfolg;
                case TaskProcessStatus.Error:
                    return SharedGlobalStrings.Fehler;
                case TaskProcessStatus.NoMatch:
                    return SharedGlobalStrings.KeinTreffer;
                case TaskProcessStatus.NotOverwritten:
                    return SharedGlobalStrings.NichtÜberschrieben;
                default:
                    return "";
            }
        }
        public string GetExecutionStatusText()
        {
            return GetExecutionStatusText(this.ExecutionStatus);
        }

        public static string GetExecutionStatusText(TaskExecutionStatus executionStatus)
        {
            switch (executionStatus)
            {
                case TaskExecutionStatus.None:
                    return SharedGlobalStrings.NichtGestartet;
                case TaskExecutionStatus.Success:
                    return SharedGlobalStrings.Erfolg;
                case TaskExecutionStatus.Error:
                    return SharedGlobalStrings.Fehler;
                default:
                    return "";
            }
        }

        /// <summary>
        /// U+00A0 does not allow a line break, so each caption or value line stays whole when the
        /// text is wrapped. A null text throws.
        /// </summary>
        public static string ReplaceWhiteSpace(string text)
        {
            const char cNonBreakingWhiteSpace = '\u00A0';
            return text.Replace(' ', cNonBreakingWhiteSpace);
        }


        #region virtual Methods

        /// <summary>
        /// The base reports SaveEmailContent, and subclasses return their own type.
        /// </summary>
        public virtual Task.Types GetTaskType()
        {
            return Task.Types.SaveEmailContent;
        }

        public virtual string GetStatusCaption()
        {
            return "";
        }

        public virtual string GetStatusValues()
        {
            return "";
        }

        #endregion



        /// <summary>
        /// For NoMatch the caption is a single Status line. Otherwise it has two lines, Name and
        /// Aufgabe, which line up with the profile name and task type from GetProfileValues.
        /// </summary>
        public string GetProfileCaption()
        {
            if (this.ProcessStatus == TaskProcessStatus.NoMatch)
            {
                return SharedGlobalStrings.Status + ":";
            }
            else
            {
                return ReplaceWhiteSpace(SharedGlobalStrings.Name + ":" + Environment.NewLine + SharedGlobalStrings.Aufgabe + ":");
            }
        }

        public string GetProfileValues()
        {
            if (this.ProcessStatus == TaskProcessStatus.NoMatch)
            {
                return SharedGlobalStrings.KeinTreffer;
            }
            else
            {
                // The task type comes from the virtual GetTaskType, so a subclass's own type is
                // shown here.
                return ReplaceWhiteSpace(ProfileName + Environment.NewLine + Task.GetTaskTypeAsString(this.GetTaskType()));
            }
        }
        #endregion
    }
}
