using System;
using System.Diagnostics;

namespace AEPShared
{
    /// <summary>
    /// Runs a program on a file once it has been saved.
    /// </summary>
    public class ExecutionManager
    {
        public bool RunProgram { get; set; }
        public string ProgramPath { get; set; }
        /// <summary>
        /// Passed before the quoted path of the saved file.
        /// </summary>
        public string Arguments { get; set; }

        public ExecutionManager()
        {
            RunProgram = false;
            ProgramPath = "";
            Arguments = "";
        }

        /// <summary>
        /// Success once the program was started; the program is not waited for.
        /// </summary>
        public TaskData.TaskExecutionStatus ExecuteRunProgram(string fullPath)
        {
            try
            {
                string arguments = (Arguments + " \"" + fullPath + "\"").Trim();
                Process.Start(new ProcessStartInfo(ProgramPath, arguments));
                return TaskData.TaskExecutionStatus.Success;
            }
            catch (Exception ex)
            {
                ErrorLog.Instance.Add(new ErrorLogItem(ex));
                return TaskData.TaskExecutionStatus.Error;
            }
        }
    }
}
