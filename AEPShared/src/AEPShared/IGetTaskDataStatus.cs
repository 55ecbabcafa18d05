/*
 * Gives read and write access to a task's process and execution status.
 */
namespace AEPShared
{
    public interface IGetTaskDataStatus
    {
        TaskData.TaskProcessStatus ProcessStatus { get; set; }
        TaskData.TaskExecutionStatus ExecutionStatus { get; set; }
    }
}
