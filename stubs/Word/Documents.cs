// Stand-in for Microsoft Word's interop library: the open documents of one Word application.
namespace Microsoft.Office.Interop.Word
{
    public class Documents
    {
        /// <summary>
        /// Reads the file's text at once (see Document); a missing file throws FileNotFoundException.
        /// </summary>
        public Document Open(object FileName, object Visible = null)
        {
            return new Document((string)FileName);
        }
    }
}
