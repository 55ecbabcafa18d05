// Stand-in for Microsoft PowerPoint's interop library: the enumerations the code passes, with PowerPoint's values.
namespace Microsoft.Office.Interop.PowerPoint
{
    public enum PpAlertLevel
    {
        ppAlertsNone = 1,
    }

    public enum PpFixedFormatType
    {
        ppFixedFormatTypeXPS = 1,
        ppFixedFormatTypePDF = 2,
    }

    public enum PpFixedFormatIntent
    {
        ppFixedFormatIntentScreen = 1,
    }

    public enum PpPrintHandoutOrder
    {
        ppPrintHandoutVerticalFirst = 1,
    }

    public enum PpPrintOutputType
    {
        ppPrintOutputSlides = 1,
    }

    public enum PpPrintRangeType
    {
        ppPrintAll = 1,
    }
}
