// Stand-in for Microsoft Excel's interop library: page orientation, with Excel's values.
#pragma warning disable 1591

namespace Microsoft.Office.Interop.Excel
{
    using System.Runtime.InteropServices;
    
    
    public enum XlPageOrientation
    {
        
        /// <summary>
        /// Excel's own values: landscape is 2, portrait 1.
        /// </summary>
        xlLandscape = 2,
        
        xlPortrait = 1,
    }
}
