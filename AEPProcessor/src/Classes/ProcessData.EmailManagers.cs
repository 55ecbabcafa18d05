using System.Collections.Generic;
using AEPShared.Classes;

namespace AEPProcessor.Classes
{
    public partial class ProcessData
    {
        /// <summary>
        /// The EmailManager rules of the profiles whose tasks succeeded on the current item; they
        /// are applied once the item is done and the list is cleared for the next one.
        /// </summary>
        public List<EmailManager> EmailManagers { get; set; }
    }
}
