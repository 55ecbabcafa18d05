using System.Collections.Generic;

namespace AEPShared
{
    /// <summary>
    /// The mail folders a profile watches, as paths like \\Store\Inbox\Sub.
    /// </summary>
    public class FolderManager
    {
        public List<string> CheckedFoldersList { get; set; }
        public bool IncludingSubFolders { get; set; }

        public FolderManager()
        {
            CheckedFoldersList = new List<string>();
            IncludingSubFolders = false;
        }
    }
}
