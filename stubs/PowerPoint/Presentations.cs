// Stand-in for Microsoft PowerPoint's interop library: the open presentations of one PowerPoint application.
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.PowerPoint
{
    public class Presentations
    {
        private readonly Application _application;

        internal Presentations(Application application)
        {
            _application = application;
        }

        /// <summary>
        /// Reads the file's slides at once (see Presentation); a missing file throws
        /// FileNotFoundException.
        /// </summary>
        public Presentation Open(string FileName, MsoTriState ReadOnly = MsoTriState.msoFalse, MsoTriState Untitled = MsoTriState.msoFalse, MsoTriState WithWindow = MsoTriState.msoTrue)
        {
            return new Presentation(_application, FileName);
        }
    }
}
