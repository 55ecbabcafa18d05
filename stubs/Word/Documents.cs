// Stand-in for Microsoft Word's interop library: the open documents of one Word application.
using System.Collections.Generic;
using System.IO;

namespace Microsoft.Office.Interop.Word
{
    public class Documents
    {
        private readonly List<Document> _open = new List<Document>();

        /// <summary>
        /// Reads the file's text at once (see Document); a missing file throws as Word does.
        /// </summary>
        public Document Open(object FileName, object Visible = null)
        {
            string path = Path.GetFullPath((string)FileName);
            if (!File.Exists(path)) {
                throw new FileNotFoundException("Word could not find the file.", path);
            }
            var document = new Document(this, path);
            _open.Add(document);
            return document;
        }

        internal void Remove(Document document)
        {
            _open.Remove(document);
        }

        internal void CloseAll()
        {
            _open.Clear();
        }
    }
}
