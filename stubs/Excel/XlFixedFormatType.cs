// Stand-in for Microsoft Excel's interop library: the export formats, with Excel's values.
#pragma warning disable 1591

namespace Microsoft.Office.Interop.Excel
{
    using System.Runtime.InteropServices;
    
    
    /// <summary>
    /// Values are passed to Excel as-is: 0 is PDF, 1 is XPS.
    /// </summary>
    public enum XlFixedFormatType
    {
        
        xlTypePDF = 0,
        
        xlTypeXPS = 1,
    }
}
