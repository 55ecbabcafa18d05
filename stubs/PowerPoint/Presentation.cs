// Stand-in for Microsoft PowerPoint's interop library: a presentation holding the text of each slide of the file opened.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Core;
using PdfWriter;

namespace Microsoft.Office.Interop.PowerPoint
{
    public class Presentation
    {
        private readonly List<string> _slides;
        private readonly float[] _slideSize;

        internal Presentation(Application application, string path)
        {
            Application = application;
            _slides = TextExtract.ReadSlides(path, out _slideSize);
        }

        public Application Application { get; private set; }

        /// <summary>
        /// Writes one PDF page per slide, at the file's slide size (16:9, 960 x 540 pt, when the
        /// file names none); a slide's text shrinks to fit its page.
        /// </summary>
        public void ExportAsFixedFormat(string Path, PpFixedFormatType FixedFormatType, PpFixedFormatIntent Intent = PpFixedFormatIntent.ppFixedFormatIntentScreen,
            MsoTriState FrameSlides = MsoTriState.msoFalse, PpPrintHandoutOrder HandoutOrder = PpPrintHandoutOrder.ppPrintHandoutVerticalFirst,
            PpPrintOutputType OutputType = PpPrintOutputType.ppPrintOutputSlides, MsoTriState PrintHiddenSlides = MsoTriState.msoFalse,
            PrintRange PrintRange = null, PpPrintRangeType RangeType = PpPrintRangeType.ppPrintAll, string SlideShowName = "",
            bool IncludeDocProperties = false, bool KeepIRMSettings = true, bool DocStructureTags = true, bool BitmapMissingFonts = true,
            bool UseISO19005_1 = false, object ExternalExporter = null)
        {
            if (FixedFormatType != PpFixedFormatType.ppFixedFormatTypePDF) {
                throw new NotSupportedException("The PowerPoint stand-in exports PDF only.");
            }
            var layout = new PageLayout {
                Width = _slideSize?[0] ?? 960f,
                Height = _slideSize?[1] ?? 540f,
                LeftMargin = 36f,
                RightMargin = 36f,
                TopMargin = 36f,
                BottomMargin = 36f,
                FontSize = 20f,
            };
            TextPdf.Write(System.IO.Path.GetFullPath(Path), _slides.Select(slide => TextPdf.Fit(slide, layout)).ToList());
        }

        public void Close()
        {
        }
    }

    /// <summary>
    /// A range of slides to export; the code passes none (null), so it has no members here.
    /// </summary>
    public class PrintRange
    {
    }
}
