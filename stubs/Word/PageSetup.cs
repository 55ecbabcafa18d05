// Stand-in for Microsoft Word's interop library: a document's paper size, orientation and margins (points).
using PdfWriter;

namespace Microsoft.Office.Interop.Word
{
    public class PageSetup
    {
        private WdPaperSize _paperSize = WdPaperSize.wdPaperA4;
        private float _width = 595f;
        private float _height = 842f;

        public PageSetup()
        {
            TopMargin = BottomMargin = LeftMargin = RightMargin = 72f;
            HeaderDistance = FooterDistance = 36f;
        }

        /// <summary>
        /// Sets the page size (portrait, points) of the sizes Word names; wdPaperCustom and
        /// unknown values keep the current size.
        /// </summary>
        public WdPaperSize PaperSize
        {
            get { return _paperSize; }
            set
            {
                _paperSize = value;
                float[] size = SizeOf(value);
                if (size != null) {
                    _width = size[0];
                    _height = size[1];
                }
            }
        }

        public WdOrientation Orientation { get; set; }

        public float TopMargin { get; set; }

        public float BottomMargin { get; set; }

        public float LeftMargin { get; set; }

        public float RightMargin { get; set; }

        public float HeaderDistance { get; set; }

        public float FooterDistance { get; set; }

        internal PageLayout ToLayout()
        {
            // Orientation takes effect only here, by swapping the stored portrait size (A4 in
            // landscape gives 842 x 595 pt); Word instead swaps PageWidth and PageHeight as soon
            // as Orientation is set.
            bool landscape = Orientation == WdOrientation.wdOrientLandscape;
            return new PageLayout {
                Width = landscape ? _height : _width,
                Height = landscape ? _width : _height,
                TopMargin = TopMargin,
                BottomMargin = BottomMargin,
                LeftMargin = LeftMargin,
                RightMargin = RightMargin,
            };
        }

        private static float[] SizeOf(WdPaperSize size)
        {
            switch (size) {
                case WdPaperSize.wdPaper10x14: return new[] { 720f, 1008f };
                case WdPaperSize.wdPaper11x17: case WdPaperSize.wdPaperTabloid: return new[] { 792f, 1224f };
                case WdPaperSize.wdPaperLetter: case WdPaperSize.wdPaperLetterSmall: case WdPaperSize.wdPaperNote: return new[] { 612f, 792f };
                case WdPaperSize.wdPaperLegal: return new[] { 612f, 1008f };
                case WdPaperSize.wdPaperExecutive: return new[] { 522f, 756f };
                case WdPaperSize.wdPaperA3: return new[] { 842f, 1191f };
                case WdPaperSize.wdPaperA4: case WdPaperSize.wdPaperA4Small: return new[] { 595f, 842f };
                case WdPaperSize.wdPaperA5: return new[] { 420f, 595f };
                case WdPaperSize.wdPaperB4: return new[] { 729f, 1032f };
                case WdPaperSize.wdPaperB5: return new[] { 516f, 729f };
                case WdPaperSize.wdPaperFolio: return new[] { 612f, 936f };
                case WdPaperSize.wdPaperLedger: return new[] { 1224f, 792f };
                case WdPaperSize.wdPaperQuarto: return new[] { 609f, 780f };
                case WdPaperSize.wdPaperStatement: return new[] { 396f, 612f };
                default: return null;
            }
        }
    }
}
