// Stand-in for Microsoft PowerPoint's interop library: the open presentations of one PowerPoint application.
using System.Collections.Generic;
using System.IO;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.PowerPoint
{
    public class Presentations
    {
        private readonly Application _application;
        private readonly List<Presentation> _open = new List<Presentation>();

        internal Presentations(Application application)
        {
            _application = application;
        }

        /// <summary>
        /// Reads the file's slides at once (see Presentation); a missing file throws as PowerPoint
        /// does.
        /// </summary>
        public Presentation Open(string FileName, MsoTriState ReadOnly = MsoTriState.msoFalse, MsoTriState Untitled = MsoTriState.msoFalse, MsoTriState WithWindow = MsoTriState.msoTrue)
        {
            string path = Path.GetFullPath(FileName);
            if (!File.Exists(path)) {
                throw new FileNotFoundException("PowerPoint could not find the file.", path);
            }
            var presentation = new Presentation(_application, this, path);
            _open.Add(presentation);
            return presentation;
        }

        internal void Remove(Presentation presentation)
        {
            _open.Remove(presentation);
        }

        internal void CloseAll()
        {
            _open.Clear();
        }
    }
}
