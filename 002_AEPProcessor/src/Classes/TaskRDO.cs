namespace AEPProcessor.Classes
{
    class TaskRDO : Task
    {
        protected ProcessorRDO _processor;

        public TaskRDO(ProcessorRDO processor)
        {
            this._processor = processor;
            // Profiles and the processed-item record come from the owning processor.
            this._profiles = processor.Profiles;
            this._processedItems = processor.ProcessedItems;
        }
    }
}
