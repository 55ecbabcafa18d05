#pragma warning disable 1591

namespace Microsoft.Office.Interop.Excel
{
    using System.Runtime.InteropServices;
    
    
    /// <summary>
    /// Values are passed to Excel as-is: 0 is PDF, 1 is XPS.
    /// </summary>
    [TypeIdentifierAttribute("00020813-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Excel.XlFixedFormatType")]
    public enum XlFixedFormatType
    {
        
        xlTypePDF = 0,
        
        xlTypeXPS = 1,
    }
}
