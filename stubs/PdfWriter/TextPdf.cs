// Stand-in helper for the Office stand-ins' PDF export: writes text pages as a PDF with the standard Helvetica or Courier fonts (WinAnsi).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace PdfWriter
{
    /// <summary>
    /// Page size, margins (all in points) and font of the pages written.
    /// </summary>
    public class PageLayout
    {
        public float Width = 595f;
        public float Height = 842f;
        public float LeftMargin = 72f;
        public float RightMargin = 72f;
        public float TopMargin = 72f;
        public float BottomMargin = 72f;
        public float FontSize = 11f;
        public bool Bold;
        public bool Italic;
        public bool Monospace;

        internal string FontName
        {
            get
            {
                string family = Monospace ? "Courier" : "Helvetica";
                if (Bold && Italic) return family + "-BoldOblique";
                if (Bold) return family + "-Bold";
                if (Italic) return family + "-Oblique";
                return family;
            }
        }
    }

    /// <summary>
    /// One page ready to write: its layout, the font size used and its lines.
    /// </summary>
    public class TextPage
    {
        public PageLayout Layout;
        public float FontSize;
        public List<string> Lines = new List<string>();
    }

    public static class TextPdf
    {
        // Helvetica advance widths (1/1000 em) for the characters 32..126.
        private static readonly int[] HelveticaWidths = {
            278, 278, 355, 556, 556, 889, 667, 191, 333, 333, 389, 584, 278, 333, 278, 278,
            556, 556, 556, 556, 556, 556, 556, 556, 556, 556, 278, 278, 584, 584, 584, 556,
            1015, 667, 667, 722, 722, 667, 611, 778, 722, 278, 500, 667, 556, 833, 722, 778,
            667, 778, 722, 667, 611, 722, 667, 944, 667, 667, 611, 278, 278, 278, 469, 556,
            333, 556, 556, 500, 556, 556, 278, 556, 556, 222, 222, 500, 222, 833, 556, 556,
            556, 556, 333, 500, 278, 556, 500, 722, 500, 500, 500, 334, 260, 334, 584 };

        /// <summary>
        /// Wraps the text to the layout's width and breaks it into as many pages as it needs.
        /// </summary>
        public static List<TextPage> Flow(string text, PageLayout layout)
        {
            var pages = new List<TextPage>();
            float leading = layout.FontSize * 1.2f;
            int perPage = Math.Max(1, (int)((layout.Height - layout.TopMargin - layout.BottomMargin) / leading));
            List<string> lines = Wrap(text, layout, layout.FontSize);
            for (int i = 0; i < lines.Count || pages.Count == 0; i += perPage) {
                var page = new TextPage { Layout = layout, FontSize = layout.FontSize };
                page.Lines.AddRange(lines.GetRange(i, Math.Min(perPage, Math.Max(0, lines.Count - i))));
                pages.Add(page);
            }
            return pages;
        }

        /// <summary>
        /// Puts the text on exactly one page: the font shrinks (down to 4 pt) until the wrapped
        /// lines fit, and what still does not fit is cut off.
        /// </summary>
        public static TextPage Fit(string text, PageLayout layout)
        {
            float size = layout.FontSize;
            float height = layout.Height - layout.TopMargin - layout.BottomMargin;
            List<string> lines = Wrap(text, layout, size);
            while (lines.Count * size * 1.2f > height && size > 4f) {
                size = Math.Max(4f, size * 0.85f);
                lines = Wrap(text, layout, size);
            }
            int max = Math.Max(1, (int)(height / (size * 1.2f)));
            if (lines.Count > max) lines.RemoveRange(max, lines.Count - max);
            var page = new TextPage { Layout = layout, FontSize = size };
            page.Lines.AddRange(lines);
            return page;
        }

        public static void Write(string path, IList<TextPage> pages)
        {
            var objects = new List<string>();
            var fonts = new List<string>();
            foreach (TextPage page in pages) {
                if (!fonts.Contains(page.Layout.FontName)) fonts.Add(page.Layout.FontName);
            }
            // 1 catalog, 2 page tree, then the fonts, then page and content objects in pairs.
            int firstPage = 3 + fonts.Count;
            var kids = new StringBuilder();
            for (int i = 0; i < pages.Count; i++) kids.Append(firstPage + 2 * i).Append(" 0 R ");
            objects.Add("<< /Type /Catalog /Pages 2 0 R >>");
            objects.Add("<< /Type /Pages /Kids [" + kids.ToString().TrimEnd() + "] /Count " + pages.Count + " >>");
            var fontResources = new StringBuilder();
            for (int i = 0; i < fonts.Count; i++) {
                objects.Add("<< /Type /Font /Subtype /Type1 /BaseFont /" + fonts[i] + " /Encoding /WinAnsiEncoding >>");
                fontResources.Append("/F").Append(i + 1).Append(' ').Append(3 + i).Append(" 0 R ");
            }
            for (int i = 0; i < pages.Count; i++) {
                TextPage page = pages[i];
                PageLayout l = page.Layout;
                objects.Add("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 " + Num(l.Width) + " " + Num(l.Height) + "] /Resources << /Font << " + fontResources + ">> >> /Contents " + (firstPage + 2 * i + 1) + " 0 R >>");
                var content = new StringBuilder();
                content.Append("BT\n/F").Append(fonts.IndexOf(l.FontName) + 1).Append(' ').Append(Num(page.FontSize)).Append(" Tf\n");
                content.Append(Num(page.FontSize * 1.2f)).Append(" TL\n");
                content.Append(Num(l.LeftMargin)).Append(' ').Append(Num(l.Height - l.TopMargin - page.FontSize)).Append(" Td\n");
                foreach (string line in page.Lines) {
                    content.Append('(').Append(Escape(line)).Append(") Tj T*\n");
                }
                content.Append("ET\n");
                string stream = content.ToString();
                objects.Add("<< /Length " + stream.Length + " >>\nstream\n" + stream + "endstream");
            }

            Encoding latin1 = Encoding.GetEncoding(28591);
            using (var output = new MemoryStream()) {
                var offsets = new List<long>();
                byte[] header = latin1.GetBytes("%PDF-1.4\n%\u00e2\u00e3\u00cf\u00d3\n");
                output.Write(header, 0, header.Length);
                for (int i = 0; i < objects.Count; i++) {
                    offsets.Add(output.Position);
                    byte[] obj = latin1.GetBytes((i + 1) + " 0 obj\n" + objects[i] + "\nendobj\n");
                    output.Write(obj, 0, obj.Length);
                }
                long xref = output.Position;
                var trailer = new StringBuilder();
                trailer.Append("xref\n0 ").Append(objects.Count + 1).Append("\n0000000000 65535 f \n");
                foreach (long offset in offsets) trailer.Append(offset.ToString("D10")).Append(" 00000 n \n");
                trailer.Append("trailer\n<< /Size ").Append(objects.Count + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
                byte[] tail = latin1.GetBytes(trailer.ToString());
                output.Write(tail, 0, tail.Length);
                File.WriteAllBytes(path, output.ToArray());
            }
        }

        private static List<string> Wrap(string text, PageLayout layout, float size)
        {
            float width = layout.Width - layout.LeftMargin - layout.RightMargin;
            var lines = new List<string>();
            foreach (string raw in (text ?? "").Replace("\r\n", "\n").Replace('\r', '\n').Split('\n')) {
                string paragraph = raw.Replace("\t", "    ").TrimEnd();
                var line = new StringBuilder();
                float lineWidth = 0;
                foreach (string word in SplitKeepingSpaces(paragraph)) {
                    float wordWidth = Measure(word, layout, size);
                    if (lineWidth + wordWidth > width && line.Length > 0) {
                        lines.Add(line.ToString().TrimEnd());
                        line.Clear();
                        lineWidth = 0;
                        if (word.Trim().Length == 0) continue;
                    }
                    // A word wider than the whole line is broken by characters.
                    foreach (char c in word) {
                        float w = CharWidth(c, layout) * size / 1000f;
                        if (lineWidth + w > width && line.Length > 0) {
                            lines.Add(line.ToString());
                            line.Clear();
                            lineWidth = 0;
                        }
                        line.Append(c);
                        lineWidth += w;
                    }
                }
                lines.Add(line.ToString().TrimEnd());
            }
            while (lines.Count > 0 && lines[lines.Count - 1].Length == 0) lines.RemoveAt(lines.Count - 1);
            return lines;
        }

        private static IEnumerable<string> SplitKeepingSpaces(string s)
        {
            int start = 0;
            for (int i = 1; i <= s.Length; i++) {
                if (i == s.Length || (s[i] == ' ') != (s[i - 1] == ' ')) {
                    yield return s.Substring(start, i - start);
                    start = i;
                }
            }
        }

        private static float Measure(string s, PageLayout layout, float size)
        {
            float w = 0;
            foreach (char c in s) w += CharWidth(c, layout);
            return w * size / 1000f;
        }

        private static float CharWidth(char c, PageLayout layout)
        {
            if (layout.Monospace) return 600;
            // Characters outside 32..126 are measured at a flat 556, and bold at 1.08 times the
            // regular width, whereas the standard Helvetica-Bold font has its own width table, so
            // a viewer may draw a line somewhat longer or shorter than the wrapping here assumed.
            int w = c >= 32 && c <= 126 ? HelveticaWidths[c - 32] : 556;
            // Helvetica-Bold runs a little wider than the regular cut.
            return layout.Bold ? w * 1.08f : w;
        }

        private static string Escape(string line)
        {
            var sb = new StringBuilder();
            foreach (char c in line) {
                byte b = WinAnsi.ToByte(c);
                if (b == '(' || b == ')' || b == '\\') sb.Append('\\').Append((char)b);
                else if (b < 32 || b > 126) sb.Append('\\').Append(Convert.ToString(b, 8).PadLeft(3, '0'));
                else sb.Append((char)b);
            }
            return sb.ToString();
        }

        private static string Num(float f)
        {
            return Math.Round(f, 2).ToString(CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// The Windows-1252 (PDF WinAnsiEncoding) code page, without relying on the runtime's code
    /// page tables.
    /// </summary>
    public static class WinAnsi
    {
        // Characters at 0x80..0x9F; '\0' marks the unassigned positions.
        private const string High = "\u20ac\0\u201a\u0192\u201e\u2026\u2020\u2021\u02c6\u2030\u0160\u2039\u0152\0\u017d\0\0\u2018\u2019\u201c\u201d\u2022\u2013\u2014\u02dc\u2122\u0161\u203a\u0153\0\u017e\u0178";

        public static byte ToByte(char c)
        {
            if (c < 0x80 || (c >= 0xA0 && c <= 0xFF)) return (byte)c;
            int i = High.IndexOf(c);
            if (i >= 0 && c != '\0') return (byte)(0x80 + i);
            if (c == '\u00a0' || char.IsWhiteSpace(c)) return (byte)' ';
            return (byte)'?';
        }

        public static char ToChar(byte b)
        {
            if (b >= 0x80 && b < 0xA0) return High[b - 0x80] == '\0' ? '?' : High[b - 0x80];
            return (char)b;
        }

        public static string GetString(byte[] bytes, int index, int count)
        {
            var chars = new char[count];
            for (int i = 0; i < count; i++) chars[i] = ToChar(bytes[index + i]);
            return new string(chars);
        }
    }
}
