// Stand-in for Microsoft Word's interop library: a span of a document's text and its font.
namespace Microsoft.Office.Interop.Word
{
    public class Range
    {
        private readonly Document _document;

        internal Range(Document document, int start, int end)
        {
            _document = document;
            Start = start;
            End = end;
        }

        public int Start { get; set; }

        public int End { get; set; }

        /// <summary>
        /// The document's font: the stand-in formats the whole text alike, which is what the code
        /// asks for (its ranges run from Content.Start to Content.End).
        /// </summary>
        public Font Font
        {
            get { return _document.Font; }
        }

        public void Select()
        {
        }
    }

    public class Font
    {
        public float Size { get; set; } = 11f;

        public string Name { get; set; } = "Helvetica";

        public int Bold { get; set; }

        public int Italic { get; set; }

        public int StrikeThrough { get; set; }

        public WdUnderline Underline { get; set; }
    }
}
