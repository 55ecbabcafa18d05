/*
 * Base class that hands the shared ProcessData to each task subclass through a protected field.
 */
using AEPShared;

using Outlook = Microsoft.Office.Interop.Outlook;

namespace AEPProcessor.Classes
{
    public class Task
    {
        protected ProcessData _processData;

        public Task(ProcessData processData)
        {
            _processData = processData;
        }
    }
}
