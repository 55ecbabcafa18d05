/*
 * Processing settings. By default errors are logged, messages are shown, steps pause 1500 ms and
 * PDFs use the AGG renderer.
 */
using Patagames.Pdf.Net;

namespace AEPShared.Classes.Options
{
    public class OptionsProcessing
    {
        public enum PDFRenderers
        {
            GDI,
            AGG
        }

        public bool LogErrors { get; set; } = true;
        public bool ShowMessages { get; set; } = true;
        public int PauseInMs { get; set; } = 1500;
        public PDFRenderers PDFRenderer { get; set; } = PDFRenderers.AGG;
    }
}
