/*
 * Adds a settable full path to the task status members.
 */
namespace AEPShared
{
    public interface IGetTaskDataFullname : IGetTaskDataStatus
    {
        string FullPath { get; set; }
    }
}
