/*
 * Builds a task from a ProcessorO, handing its ProcessData to the base Task and keeping its
 * Profiles and ProcessedItems in protected fields for derived types.
 */
namespace AEPProcessor.Classes
{
    class TaskO : Task
    {
        protected ProcessorO _processor;
        protected AEPShared.Profiles _profiles;
        protected AEPShared.ProcessedItems _processedItems;

        public TaskO(ProcessorO processor) : base(processor.ProcessData)
        {
            this._processor = processor;
            this._profiles = processor.Profiles;
            this._processedItems = processor.ProcessedItems;
        }
    }
}
