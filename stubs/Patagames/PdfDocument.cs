// Stand-in for the Patagames Pdfium renderer: a PDF file read for its pages (count, size and the text they show).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Text.RegularExpressions;
using PdfWriter;

namespace Patagames.Pdf.Net
{
    public class PdfDocument : IDisposable
    {
        private static readonly Regex PageType = new Regex(@"/Type\s*/Page(?![A-Za-z])");

        private PdfDocument(PdfPageCollection pages)
        {
            Pages = pages;
        }

        public PdfPageCollection Pages { get; private set; }

        /// <summary>Holds nothing open: Load reads the file whole.</summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// True when the file's only standard font is Courier (plain text printed monospaced).
        /// </summary>
        internal bool Monospace { get; private set; }

        /// <summary>
        /// Reads the file: its pages are the objects of type /Page, in the file itself or in
        /// compressed object streams; a file that is no PDF throws.
        /// </summary>
        public static PdfDocument Load(string path, string password = null)
        {
            byte[] bytes = File.ReadAllBytes(path);
            string s = Encoding.GetEncoding(28591).GetString(bytes);
            if (!s.StartsWith("%PDF", StringComparison.Ordinal)) {
                throw new InvalidDataException("Not a PDF file: " + path);
            }
            // An object defined again by a later update replaces the earlier one, so each page
            // counts once.
            var pageObjects = new Dictionary<string, PdfPageInfo>();
            var order = new List<string>();
            foreach (string chunk in s.Split(new[] { "endobj" }, StringSplitOptions.None)) {
                int stream = chunk.IndexOf("stream", StringComparison.Ordinal);
                string head = stream >= 0 ? chunk.Substring(0, stream) : chunk;
                Match obj = Regex.Match(head, @"(\d+)\s+\d+\s+obj\b");
                if (!obj.Success || !PageType.IsMatch(head, obj.Index)) continue;
                if (!pageObjects.ContainsKey(obj.Groups[1].Value)) order.Add(obj.Groups[1].Value);
                pageObjects[obj.Groups[1].Value] = ReadPage(s, head.Substring(obj.Index));
            }
            var pages = order.ConvertAll(number => pageObjects[number]);
            int count = pages.Count;
            foreach (Match stream in Regex.Matches(s, @"<<([^<>]*/ObjStm[^<>]*)>>\s*stream\r?\n")) {
                count += PageType.Matches(Inflate(s, stream)).Count;
            }
            while (pages.Count < count) pages.Add(new PdfPageInfo());
            return new PdfDocument(new PdfPageCollection(pages)) {
                Monospace = s.Contains("/BaseFont /Courier") && !Regex.IsMatch(s, @"/BaseFont\s*/(?!Courier)"),
            };
        }

        private static PdfPageInfo ReadPage(string s, string dict)
        {
            var page = new PdfPageInfo();
            Match box = Regex.Match(dict, @"/MediaBox\s*\[\s*(\S+)\s+(\S+)\s+(\S+)\s+(\S+)\s*\]");
            if (box.Success) {
                page.Width = Number(box.Groups[3].Value) - Number(box.Groups[1].Value);
                page.Height = Number(box.Groups[4].Value) - Number(box.Groups[2].Value);
            }
            Match contents = Regex.Match(dict, @"/Contents\s+(\d+)\s+0\s+R");
            if (contents.Success) {
                Match stream = Regex.Match(s, @"(?<!\d)" + contents.Groups[1].Value + @"\s+0\s+obj\s*<<([^<>]*)>>\s*stream\r?\n");
                if (stream.Success) {
                    try {
                        ReadText(Inflate(s, stream), page);
                    } catch (FormatException) {
                        // A malformed hex string: the page keeps the text read so far.
                    }
                }
            }
            return page;
        }

        /// <summary>
        /// The data of the stream whose dictionary the match holds (group 1), inflated when it is
        /// FlateDecode.
        /// </summary>
        private static string Inflate(string s, Match stream)
        {
            int start = stream.Index + stream.Length;
            int end = s.IndexOf("endstream", start, StringComparison.Ordinal);
            if (end < 0) return "";
            string data = s.Substring(start, end - start);
            if (!stream.Groups[1].Value.Contains("/FlateDecode")) return data;
            try {
                byte[] raw = Encoding.GetEncoding(28591).GetBytes(data);
                // Skips the two-byte zlib header that DeflateStream does not read.
                using (var inflater = new DeflateStream(new MemoryStream(raw, 2, raw.Length - 2), CompressionMode.Decompress))
                using (var result = new MemoryStream()) {
                    inflater.CopyTo(result);
                    return Encoding.GetEncoding(28591).GetString(result.ToArray());
                }
            } catch (Exception) {
                return "";
            }
        }

        /// <summary>
        /// The text a content stream shows: strings of Tj, TJ, ' and ", a new line on T*, Td, TD;
        /// the first Tf gives the font size and the first Td the position of the first line.
        /// </summary>
        private static void ReadText(string content, PdfPageInfo page)
        {
            var operands = new List<string>();
            var line = new StringBuilder();
            bool positioned = false;
            int i = 0;
            while (i < content.Length) {
                char c = content[i];
                if (c == '(') {
                    operands.Add(ReadString(content, ref i));
                } else if (c == '<' && i + 1 < content.Length && content[i + 1] != '<') {
                    int end = content.IndexOf('>', i);
                    if (end < 0) break;
                    string hex = Regex.Replace(content.Substring(i + 1, end - i - 1), @"\s", "");
                    var sb = new StringBuilder();
                    sb.Append('(');
                    for (int h = 0; h + 1 < hex.Length; h += 2) sb.Append((char)Convert.ToByte(hex.Substring(h, 2), 16));
                    operands.Add(sb.ToString());
                    i = end + 1;
                } else if (char.IsWhiteSpace(c) || c == '[' || c == ']') {
                    i++;
                } else {
                    int start = i;
                    while (i < content.Length && !char.IsWhiteSpace(content[i]) && "()<>[]".IndexOf(content[i]) < 0) i++;
                    if (i == start) { i++; continue; }
                    string token = content.Substring(start, i - start);
                    if (char.IsDigit(token[0]) || token[0] == '-' || token[0] == '.' || token[0] == '/') {
                        operands.Add(token);
                        continue;
                    }
                    switch (token) {
                        case "Tf":
                            if (page.FontSize == 0 && operands.Count > 0) page.FontSize = Number(operands[operands.Count - 1]);
                            break;
                        case "Td": case "TD":
                            if (!positioned && operands.Count >= 2) {
                                page.X = Number(operands[operands.Count - 2]);
                                page.Y = Number(operands[operands.Count - 1]);
                                positioned = true;
                            } else {
                                NewLine(page, line);
                            }
                            break;
                        case "T*":
                            NewLine(page, line);
                            break;
                        case "Tj": case "TJ":
                            foreach (string operand in operands) if (operand.StartsWith("(", StringComparison.Ordinal)) line.Append(operand, 1, operand.Length - 1);
                            break;
                        case "'": case "\"":
                            NewLine(page, line);
                            if (operands.Count > 0 && operands[operands.Count - 1].StartsWith("(", StringComparison.Ordinal)) line.Append(operands[operands.Count - 1], 1, operands[operands.Count - 1].Length - 1);
                            break;
                        case "ET":
                            if (line.Length > 0) NewLine(page, line);
                            break;
                    }
                    operands.Clear();
                }
            }
            while (page.Lines.Count > 0 && page.Lines[page.Lines.Count - 1].Length == 0) page.Lines.RemoveAt(page.Lines.Count - 1);
        }

        private static void NewLine(PdfPageInfo page, StringBuilder line)
        {
            page.Lines.Add(line.ToString());
            line.Clear();
        }

        /// <summary>
        /// A literal string from its '(' on, returned with a leading '(' to tell it from other
        /// operands; escapes are resolved and the bytes read as WinAnsi.
        /// </summary>
        private static string ReadString(string content, ref int i)
        {
            var sb = new StringBuilder("(");
            int depth = 0;
            for (i++; i < content.Length; i++) {
                char c = content[i];
                if (c == '\\' && i + 1 < content.Length) {
                    char n = content[++i];
                    if (n >= '0' && n <= '7') {
                        int len = 1;
                        while (len < 3 && i + len < content.Length && content[i + len] >= '0' && content[i + len] <= '7') len++;
                        c = (char)Convert.ToInt32(content.Substring(i, len), 8);
                        i += len - 1;
                    } else {
                        c = n == 'n' ? '\n' : n == 'r' ? '\r' : n == 't' ? '\t' : n;
                        if (n == '\r' || n == '\n') continue;
                    }
                } else if (c == '(') {
                    depth++;
                } else if (c == ')') {
                    if (depth-- == 0) { i++; break; }
                }
                sb.Append(c <= 0xFF ? WinAnsi.ToChar((byte)c) : c);
            }
            return sb.ToString();
        }

        private static float Number(string s)
        {
            float f;
            return float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out f) ? f : 0f;
        }
    }

    public class PdfPageCollection
    {
        private readonly List<PdfPageInfo> _pages;

        internal PdfPageCollection(List<PdfPageInfo> pages)
        {
            _pages = pages;
        }

        public int Count
        {
            get { return _pages.Count; }
        }

        internal PdfPageInfo this[int index]
        {
            get { return _pages[index]; }
        }
    }

    /// <summary>
    /// What the stand-in knows of a page: its size (points), the font size and position of its
    /// first line, and its lines of text.
    /// </summary>
    internal class PdfPageInfo
    {
        public float Width = 595f;
        public float Height = 842f;
        public float FontSize;
        public float X = 72f;
        public float Y = 770f;
        public List<string> Lines = new List<string>();
    }
}
