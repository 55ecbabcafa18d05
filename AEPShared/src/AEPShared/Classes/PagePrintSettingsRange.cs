using System;
using Newtonsoft.Json;

namespace AEPShared.Classes
{
    /// <summary>
    /// Which pages of a document are printed.
    /// </summary>
    public class PagePrintSettingsRange
    {
        public enum PageRanges
        {
            AllPages,
            FromTo,
        }

        public PageRanges Range { get; set; }
        public int FromPage { get; set; }
        /// <summary>
        /// 0 means up to the last page.
        /// </summary>
        public int ToPage { get; set; }
        /// <summary>
        /// The older form of the range, a text like "2-3", "2" or "2-"; empty means all pages.
        /// UpdateFromPreviousSettings converts it, after which it is no longer written.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Pages { get; set; }

        public PagePrintSettingsRange()
        {
            Range = PageRanges.AllPages;
            FromPage = 1;
            ToPage = 0;
            Pages = null;
        }

        /// <summary>
        /// Converts an older range text into Range, FromPage and ToPage. A text that cannot be
        /// read leaves the range as it is.
        /// </summary>
        public void UpdateFromPreviousSettings()
        {
            if (Pages == null)
            {
                return;
            }
            string pages = Pages.Trim();
            Pages = null;
            if (pages.Length == 0)
            {
                Range = PageRanges.AllPages;
                return;
            }
            string[] parts = pages.Split('-');
            int fromPage;
            int toPage = 0;
            if (parts.Length > 2 || !int.TryParse(parts[0].Trim(), out fromPage))
            {
                return;
            }
            if (parts.Length == 1)
            {
                toPage = fromPage;
            }
            else if (parts[1].Trim().Length > 0 && !int.TryParse(parts[1].Trim(), out toPage))
            {
                return;
            }
            Range = PageRanges.FromTo;
            FromPage = fromPage;
            ToPage = toPage;
        }

        /// <summary>
        /// The pages to print of a document with pageCount pages. A range ending beyond the
        /// document is cut at its last page; false when no page of the range is in the document.
        /// </summary>
        public bool GetPageRange(int pageCount, out int fromPage, out int toPage)
        {
            if (Range == PageRanges.AllPages)
            {
                fromPage = 1;
                toPage = pageCount;
            }
            else
            {
                fromPage = Math.Max(FromPage, 1);
                toPage = ToPage <= 0 ? pageCount : Math.Min(ToPage, pageCount);
            }
            return fromPage <= toPage;
        }

        /// <summary>
        /// The range as a page list "from-to"; empty when it lies outside the document.
        /// </summary>
        public string GetPages(int pageCount)
        {
            int fromPage, toPage;
            if (GetPageRange(pageCount, out fromPage, out toPage))
            {
                return fromPage + "-" + toPage;
            }
            return "";
        }
    }
}
