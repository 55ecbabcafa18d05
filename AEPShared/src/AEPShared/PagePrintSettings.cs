using System.Drawing.Printing;
using AEPShared.Classes;

namespace AEPShared
{
    /// <summary>
    /// Printer and page settings of a print task, copied to and from System.Drawing's settings.
    /// </summary>
    public class PagePrintSettings
    {
        /// <summary>
        /// Empty means the system's default printer.
        /// </summary>
        public string PrinterName { get; set; }
        public bool Landscape { get; set; }
        public PagePrintSettingsRange PageRange { get; set; }
        public short Copies { get; set; }
        /// <summary>
        /// Null leaves the printer's own resolution.
        /// </summary>
        public PrinterResolution PrinterResolution { get; set; }
        public bool Color { get; set; }
        public Duplex Duplex { get; set; }
        public bool Collate { get; set; }

        public PagePrintSettings()
        {
            PrinterName = "";
            Landscape = false;
            PageRange = new PagePrintSettingsRange();
            Copies = 1;
            PrinterResolution = null;
            Color = true;
            Duplex = Duplex.Default;
            Collate = false;
        }

        public void AssignFromPageSettings(PrinterSettings printerSettings)
        {
            PrinterName = printerSettings.PrinterName;
            Copies = printerSettings.Copies;
            Collate = printerSettings.Collate;
            Duplex = printerSettings.Duplex;
            PageSettings pageSettings = printerSettings.DefaultPageSettings;
            Landscape = pageSettings.Landscape;
            Color = pageSettings.Color;
            PrinterResolution = pageSettings.PrinterResolution;
        }

        /// <summary>
        /// The page range is not set here: it needs the document's page count (see
        /// PagePrintSettingsRange.GetPageRange).
        /// </summary>
        public void AssignToPageSettings(PrinterSettings printerSettings)
        {
            if (!string.IsNullOrEmpty(PrinterName))
            {
                try
                {
                    printerSettings.PrinterName = PrinterName;
                }
                catch (System.NullReferenceException)
                {
                    // Mono throws for a printer it does not know, after taking the name; IsValid
                    // then reports it, as on Windows.
                }
            }
            printerSettings.Copies = Copies;
            printerSettings.Collate = Collate;
            printerSettings.Duplex = Duplex;
            AssignToPageSettings(printerSettings.DefaultPageSettings);
        }

        public void AssignToPageSettings(PageSettings pageSettings)
        {
            pageSettings.Landscape = Landscape;
            pageSettings.Color = Color;
            if (PrinterResolution != null)
            {
                pageSettings.PrinterResolution = PrinterResolution;
            }
        }
    }
}
