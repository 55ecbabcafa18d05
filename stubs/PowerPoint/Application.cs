// Stand-in for Microsoft PowerPoint's interop library: a PowerPoint application that opens presentations as text and exports them as PDF.
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.PowerPoint
{
    public class Application
    {
        private readonly Presentations _presentations;

        public Application()
        {
            _presentations = new Presentations(this);
        }

        public Presentations Presentations
        {
            get { return _presentations; }
        }

        public MsoTriState Visible { get; set; } = MsoTriState.msoFalse;

        public bool DisplayDocumentInformationPanel { get; set; }

        public PpAlertLevel DisplayAlerts { get; set; }

        /// <summary>
        /// Nothing to end: the stand-in holds no process, and its presentations keep no file open.
        /// </summary>
        public void Quit()
        {
        }
    }
}
