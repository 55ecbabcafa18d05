// Stand-in for Microsoft Excel's interop library: a worksheet's print settings (interface; SheetPageSetup holds them).
#pragma warning disable 1591

namespace Microsoft.Office.Interop.Excel
{
    using System.Runtime.InteropServices;
    using System.Runtime.CompilerServices;
    
    
    /// <summary>
    /// Declared as Excel's interop interface; the dispatch IDs stay for reference only.
    /// </summary>
    [InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIDispatch)]
    public interface PageSetup
    {
        
        /// <summary>
        /// This stub declares only four page setup properties, while Excel's PageSetup interface
        /// has many more, such as margins and print area.
        /// </summary>
        [DispIdAttribute(1013)]
        object FitToPagesTall
        {
            [DispIdAttribute(1013)]
            [return: MarshalAs(UnmanagedType.Struct)]
            get;
            [DispIdAttribute(1013)]
            [param: In()]
            [param: MarshalAs(UnmanagedType.Struct)]
            set;
        }
        
        [DispIdAttribute(1014)]
        object FitToPagesWide
        {
            [DispIdAttribute(1014)]
            [return: MarshalAs(UnmanagedType.Struct)]
            get;
            [DispIdAttribute(1014)]
            [param: In()]
            [param: MarshalAs(UnmanagedType.Struct)]
            set;
        }
        
        [DispIdAttribute(134)]
        Microsoft.Office.Interop.Excel.XlPageOrientation Orientation
        {
            [DispIdAttribute(134)]
            get;
            [DispIdAttribute(134)]
            set;
        }
        
        [DispIdAttribute(663)]
        object Zoom
        {
            [DispIdAttribute(663)]
            [return: MarshalAs(UnmanagedType.Struct)]
            get;
            [DispIdAttribute(663)]
            [param: In()]
            [param: MarshalAs(UnmanagedType.Struct)]
            set;
        }
    }
}
