/*
 * Builds a task that runs a PostProcessorO's ProcessData for one profile, keeping the processor
 * and profile in fields.
 */
using System.Threading.Tasks;
using AEPPostProcessor.Classes;
using AEPShared;

namespace AEPPostProcessor.Classes
{
    class TaskO : Task
    {
        protected PostProcessorO _processor;

        public TaskO(PostProcessorO processor, Profile profile) : base(processor.ProcessData, profile)
        {
            _processor = processor;
            _profile = profile;
        }
    }
}
