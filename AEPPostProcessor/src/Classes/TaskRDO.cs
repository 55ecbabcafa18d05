/*
 * Builds a task that runs a PostProcessorRDO's ProcessData for one profile, storing the processor
 * and profile in fields.
 */
using System.Threading.Tasks;
using AEPShared;

namespace AEPPostProcessor.Classes
{
    class TaskRDO : Task
    {
        protected PostProcessorRDO _processor;
        public TaskRDO(PostProcessorRDO processor, Profile profile) : base(processor.ProcessData, profile)
        {
            _processor = processor;
            _profile = profile;
        }
    }
}
