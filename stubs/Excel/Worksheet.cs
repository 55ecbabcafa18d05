// Stand-in for Microsoft Excel's interop library: one sheet's text (cells separated by tabs, rows by lines) and print settings.
using PdfWriter;

namespace Microsoft.Office.Interop.Excel
{
    public class Worksheet
    {
        private readonly SheetPageSetup _pageSetup = new SheetPageSetup();

        internal Worksheet(string text)
        {
            Text = text;
        }

        internal string Text { get; private set; }

        public PageSetup PageSetup
        {
            get { return _pageSetup; }
        }

        /// <summary>
        /// A4 with Excel's default margins (0.7 in left and right, 0.75 in top and bottom).
        /// </summary>
        internal PageLayout Layout()
        {
            bool landscape = _pageSetup.Orientation == XlPageOrientation.xlLandscape;
            return new PageLayout {
                Width = landscape ? 842f : 595f,
                Height = landscape ? 595f : 842f,
                LeftMargin = 50.4f,
                RightMargin = 50.4f,
                TopMargin = 54f,
                BottomMargin = 54f,
                FontSize = 10f,
            };
        }
    }

    internal class SheetPageSetup : PageSetup
    {
        public object FitToPagesTall { get; set; } = 1;

        public object FitToPagesWide { get; set; } = 1;

        public XlPageOrientation Orientation { get; set; } = XlPageOrientation.xlPortrait;

        public object Zoom { get; set; } = 100;
    }
}
