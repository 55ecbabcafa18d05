// Stand-in for the Patagames Pdfium renderer's WinForms print document: prints one sheet per PDF page, drawing the text the page shows.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;

namespace Patagames.Pdf.Net.Controls.WinForms
{
    public class PdfPrintDocument : PrintDocument
    {
        private readonly PdfDocument _document;
        private Queue<int> _pages = new Queue<int>();

        public PdfPrintDocument(PdfDocument Document)
        {
            _document = Document;
        }

        /// <summary>
        /// Picks the pages to print: all of them, or FromPage to ToPage when PrintRange is
        /// SomePages (the document applies the range itself, as Mono does not pass it on).
        /// </summary>
        protected override void OnBeginPrint(PrintEventArgs e)
        {
            base.OnBeginPrint(e);
            int from = 1, to = _document.Pages.Count;
            if (PrinterSettings.PrintRange == PrintRange.SomePages) {
                from = Math.Max(1, PrinterSettings.FromPage);
                to = Math.Min(to, PrinterSettings.ToPage);
            }
            _pages = new Queue<int>(Enumerable.Range(from, Math.Max(0, to - from + 1)));
        }

        protected override void OnPrintPage(PrintPageEventArgs e)
        {
            base.OnPrintPage(e);
            if (_pages.Count > 0) {
                DrawPage(e.Graphics, e.PageBounds, _pages.Dequeue());
            }
            e.HasMorePages = _pages.Count > 0;
        }

        /// <summary>
        /// Draws the page's lines where the PDF puts them, scaled from the PDF page to the sheet's
        /// width; a page without readable text shows its number.
        /// </summary>
        private void DrawPage(Graphics graphics, Rectangle bounds, int number)
        {
            PdfPageInfo page = _document.Pages[number - 1];
            graphics.PageUnit = GraphicsUnit.Point;
            float scale = bounds.Width * 0.72f / page.Width;
            if (page.Lines.Count == 0) {
                using (var font = new Font(FontFamily.GenericSansSerif, 14f, GraphicsUnit.Point)) {
                    graphics.DrawString("Page " + number + " / " + _document.Pages.Count, font, Brushes.Black, 36f, 36f);
                }
                return;
            }
            float size = (page.FontSize > 0 ? page.FontSize : 11f) * scale;
            FontFamily family = _document.Monospace ? FontFamily.GenericMonospace : FontFamily.GenericSansSerif;
            // The sheet's font runs wider than the PDF's standard font: the size shrinks until the
            // widest line fits between the page's left margin and the same margin on the right.
            using (var nominal = new Font(family, size, GraphicsUnit.Point)) {
                float widest = page.Lines.Max(line => graphics.MeasureString(line, nominal).Width);
                float room = (page.Width - 2 * page.X) * scale;
                if (widest > room && room > 0) size *= room / widest;
            }
            using (var font = new Font(family, size, GraphicsUnit.Point)) {
                float y = (page.Height - page.Y) * scale - size;
                foreach (string line in page.Lines) {
                    graphics.DrawString(line, font, Brushes.Black, page.X * scale, y);
                    y += size * 1.2f;
                }
            }
        }
    }
}
