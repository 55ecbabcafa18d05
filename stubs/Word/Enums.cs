// Stand-in for Microsoft Word's interop library: the enumerations the code passes, with Word's values.
namespace Microsoft.Office.Interop.Word
{
    public enum WdAlertLevel
    {
        wdAlertsNone = 0,
    }

    public enum WdOrientation
    {
        wdOrientPortrait = 0,
        wdOrientLandscape = 1,
    }

    /// <summary>
    /// Word's own WdPaperSize also names the values from 12 to 17 and others; this stub names only
    /// these, each with Word's number.
    /// </summary>
    public enum WdPaperSize
    {
        wdPaper10x14 = 0,
        wdPaper11x17 = 1,
        wdPaperLetter = 2,
        wdPaperLetterSmall = 3,
        wdPaperLegal = 4,
        wdPaperExecutive = 5,
        wdPaperA3 = 6,
        wdPaperA4 = 7,
        wdPaperA4Small = 8,
        wdPaperA5 = 9,
        wdPaperB4 = 10,
        wdPaperB5 = 11,
        wdPaperFolio = 18,
        wdPaperLedger = 19,
        wdPaperNote = 20,
        wdPaperQuarto = 21,
        wdPaperStatement = 22,
        wdPaperTabloid = 23,
        wdPaperCustom = 41,
    }

    public enum WdExportFormat
    {
        wdExportFormatPDF = 17,
        wdExportFormatXPS = 18,
    }

    public enum WdExportOptimizeFor
    {
        wdExportOptimizeForPrint = 0,
    }

    public enum WdExportRange
    {
        wdExportAllDocument = 0,
    }

    public enum WdExportItem
    {
        wdExportDocumentContent = 0,
    }

    public enum WdExportCreateBookmarks
    {
        wdExportCreateNoBookmarks = 0,
    }

    public enum WdSaveOptions
    {
        wdDoNotSaveChanges = 0,
    }

    public enum WdUnderline
    {
        wdUnderlineNone = 0,
        wdUnderlineSingle = 1,
    }
}
