// Stand-in for Microsoft Word's interop library: a document holding the text of the file opened, exported as PDF pages.
using System;
using System.IO;
using PdfWriter;

namespace Microsoft.Office.Interop.Word
{
    public class Document
    {
        private readonly PageSetup _pageSetup = new PageSetup();
        private readonly Font _font = new Font();

        internal Document(string path)
        {
            Text = TextExtract.ReadDocument(path);
        }

        internal string Text { get; private set; }

        /// <summary>
        /// The whole document's formatting; the stand-in keeps one font for all of its text.
        /// </summary>
        internal Font Font
        {
            get { return _font; }
        }

        public PageSetup PageSetup
        {
            get { return _pageSetup; }
        }

        public Range Content
        {
            get { return new Range(this, 0, Text.Length); }
        }

        public Range Range(ref object Start, ref object End)
        {
            int start = Start == null || Start == Type.Missing ? 0 : Convert.ToInt32(Start);
            int end = End == null || End == Type.Missing ? Text.Length : Convert.ToInt32(End);
            return new Range(this, start, end);
        }

        /// <summary>
        /// Writes the document's text as a PDF with the page setup and font set on it.
        /// </summary>
        public void ExportAsFixedFormat(string OutputFileName, WdExportFormat ExportFormat, bool OpenAfterExport = false,
            WdExportOptimizeFor OptimizeFor = WdExportOptimizeFor.wdExportOptimizeForPrint, WdExportRange Range = WdExportRange.wdExportAllDocument,
            int From = 1, int To = 1, WdExportItem Item = WdExportItem.wdExportDocumentContent, bool IncludeDocProps = false, bool KeepIRM = true,
            WdExportCreateBookmarks CreateBookmarks = WdExportCreateBookmarks.wdExportCreateNoBookmarks, bool DocStructureTags = true,
            bool BitmapMissingFonts = true, bool UseISO19005_1 = false, object FixedFormatExtClassPtr = null)
        {
            if (ExportFormat != WdExportFormat.wdExportFormatPDF) {
                throw new NotSupportedException("The Word stand-in exports PDF only.");
            }
            PageLayout layout = _pageSetup.ToLayout();
            layout.FontSize = _font.Size;
            layout.Bold = _font.Bold != 0;
            layout.Italic = _font.Italic != 0;
            string name = (_font.Name ?? "").ToLowerInvariant();
            layout.Monospace = name.Contains("courier") || name.Contains("consol") || name.Contains("mono");
            TextPdf.Write(Path.GetFullPath(OutputFileName), TextPdf.Flow(Text, layout));
        }

        public void Close(object SaveChanges = null, object OriginalFormat = null, object RouteDocument = null)
        {
        }
    }
}
