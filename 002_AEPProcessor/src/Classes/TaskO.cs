namespace AEPProcessor.Classes
{
    class TaskO : Task
    {
        protected ProcessorO _processor;

        public TaskO(ProcessorO processor)
        {
            this._processor = processor;
            // Profiles and the processed-item record come from the owning processor.
            this._profiles = processor.Profiles;
            this._processedItems = processor.ProcessedItems;
        }
    }
}
