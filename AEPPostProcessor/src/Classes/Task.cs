/*
 * Base for the tasks: stores the run's process data and the profile that subclasses read.
 */
using AEPShared;

namespace AEPPostProcessor.Classes
{
 class Task
  {
    protected Profile _profile;
    protected ProcessData _processData;
    public Task(ProcessData processData, Profile profile)
    {
      this._processData = processData;
      this._profile = profile;
    }
  }
}
