namespace AEPShared
{
    /// <summary>
    /// Settings of a profile that saves attachments.
    /// </summary>
    public class TaskSaveAttachments
    {
        public StorageManager StorageManager { get; set; }
        public ExecutionManager ExecutionManager { get; set; }

        public TaskSaveAttachments()
        {
            // The attachment keeps its own name unless the profile asks for another.
            StorageManager = new StorageManager() { FileName = "<" + PropertyReader.EmailProperty.FileName + ">" };
            ExecutionManager = new ExecutionManager();
        }
    }
}
