// Stand-in for Microsoft Excel's interop library: the application interface (Application implements it).
#pragma warning disable 1591

namespace Microsoft.Office.Interop.Excel
{
    using System.Runtime.InteropServices;
    using System.Runtime.CompilerServices;
    using System.Reflection;
    
    
    /// <summary>
    /// Partial view of the Excel application, the members this program uses.
    /// </summary>
    [DefaultMemberAttribute("_Default")]
    public interface _Application
    {
        
        /// <summary>
        /// This stub declares six members, while Excel's _Application has many more, such as
        /// ActiveWorkbook and Version.
        /// </summary>
        [DispIdAttribute(572)]
        Microsoft.Office.Interop.Excel.Workbooks Workbooks
        {
            [DispIdAttribute(572)]
            [return: MarshalAsAttribute(UnmanagedType.Interface)]
            get;
        }
        
        [DispIdAttribute(0)]
        string _Default
        {
            [DispIdAttribute(0)]
            [return: MarshalAsAttribute(UnmanagedType.BStr)]
            get;
        }
        
        [DispIdAttribute(343)]
        bool DisplayAlerts
        {
            [LCIDConversionAttribute(0)]
            [DispIdAttribute(343)]
            get;
            [LCIDConversionAttribute(0)]
            [DispIdAttribute(343)]
            [param: In()]
            set;
        }
        
        [DispIdAttribute(302)]
        void Quit();
        
        [DispIdAttribute(382)]
        bool ScreenUpdating
        {
            [LCIDConversionAttribute(0)]
            [DispIdAttribute(382)]
            get;
            [LCIDConversionAttribute(0)]
            [DispIdAttribute(382)]
            [param: In()]
            set;
        }
        
        [DispIdAttribute(2251)]
        bool DisplayDocumentActionTaskPane
        {
            [DispIdAttribute(2251)]
            get;
            [DispIdAttribute(2251)]
            [param: In()]
            set;
        }
    }
}
