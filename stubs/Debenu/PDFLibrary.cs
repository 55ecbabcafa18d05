// Stand-in for the Debenu PDF library: its licence key is not in the source, so UnlockKey always refuses.
namespace DebenuPDFLibraryDLL1212
{
    public class PDFLibrary
    {
        public PDFLibrary(string DLLFileName)
        {
        }

        /// <summary>
        /// Returns 0 (refused) for every key; the real library returns 1 for a valid one.
        /// </summary>
        public int UnlockKey(string LicenseKey)
        {
            return 0;
        }

        // The members below stay unreachable behind the refused UnlockKey: declared for the
        // compiler only, they do nothing.
        public int LoadFromFile(string FileName, string Password)
        {
            return 0;
        }

        public int EmbedFile(string Title, string FileName, string MIMEType)
        {
            return 0;
        }

        public int SaveToFile(string FileName)
        {
            return 0;
        }

        public int SetDPLRFileName(string FileName)
        {
            return 0;
        }

        public int SelectRenderer(int RendererID)
        {
            return 0;
        }

        public string NewCustomPrinter(string OriginalPrinterName)
        {
            return "";
        }

        public int SetupCustomPrinter(string CustomPrinterName, int Setting, int NewValue)
        {
            return 0;
        }

        public int PageCount()
        {
            return 0;
        }

        public int PrintOptions(int PageScaling, int AutoRotateCenter, string Title)
        {
            return 0;
        }

        public int PrintDocument(string PrinterName, int StartPage, int EndPage, int Options)
        {
            return 0;
        }

        public int PrintPages(string PrinterName, string PageRanges, int Options)
        {
            return 0;
        }
    }
}
