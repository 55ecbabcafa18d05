#pragma warning disable 1591

namespace Microsoft.Office.Interop.Excel
{
    using System.Runtime.InteropServices;
    
    
    [TypeIdentifierAttribute("00020813-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Excel.XlPageOrientation")]
    public enum XlPageOrientation
    {
        
        /// <summary>
        /// Excel's own values: landscape is 2, portrait 1.
        /// </summary>
        xlLandscape = 2,
        
        xlPortrait = 1,
    }
}
