// Stand-in for the Patagames Pdfium renderer: library start-up, which needs no native library here.
namespace Patagames.Pdf.Net
{
    public static class PdfCommon
    {
        /// <summary>
        /// Takes the licence key and paths the real library wants; the stand-in reads PDFs with
        /// managed code only, so any key (also an empty one) is accepted.
        /// </summary>
        public static void Initialize(string licenseKey = null, string specificPath = null, string iccPath = null)
        {
        }
    }
}
