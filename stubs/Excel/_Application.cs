#pragma warning disable 1591

namespace Microsoft.Office.Interop.Excel
{
    using System.Runtime.InteropServices;
    using System.Runtime.CompilerServices;
    using System.Reflection;
    
    
    /// <summary>
    /// Partial embedded view of the Excel application; the GUID must match Excel's _Application
    /// interface.
    /// </summary>
    [TypeIdentifierAttribute()]
    [GuidAttribute("000208D5-0000-0000-C000-000000000046")]
    [DefaultMemberAttribute("_Default")]
    [ComImport()]
    public interface _Application
    {
        
        [DispIdAttribute(572)]
        Microsoft.Office.Interop.Excel.Workbooks Workbooks
        {
            [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [DispIdAttribute(572)]
            [return: MarshalAsAttribute(UnmanagedType.Interface)]
            get;
        }
        
        [DispIdAttribute(0)]
        string _Default
        {
            [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [DispIdAttribute(0)]
            [return: MarshalAsAttribute(UnmanagedType.BStr)]
            get;
        }
        
        /// <summary>
        /// Set false to keep Excel from blocking automation with dialogs.
        /// </summary>
        [DispIdAttribute(343)]
        bool DisplayAlerts
        {
            [LCIDConversionAttribute(0)]
            [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [DispIdAttribute(343)]
            get;
            [LCIDConversionAttribute(0)]
            [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [DispIdAttribute(343)]
            [param: In()]
            set;
        }
        
        /// <summary>
        /// Releases the Excel process.
        /// </summary>
        [DispIdAttribute(302)]
        [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void Quit();
        
        /// <summary>
        /// Turning this off speeds automation; nothing is restored automatically.
        /// </summary>
        [DispIdAttribute(382)]
        bool ScreenUpdating
        {
            [LCIDConversionAttribute(0)]
            [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [DispIdAttribute(382)]
            get;
            [LCIDConversionAttribute(0)]
            [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [DispIdAttribute(382)]
            [param: In()]
            set;
        }
        
        /// <summary>
        /// Set false to keep the task pane from opening during automation.
        /// </summary>
        [DispIdAttribute(2251)]
        bool DisplayDocumentActionTaskPane
        {
            [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [DispIdAttribute(2251)]
            get;
            [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [DispIdAttribute(2251)]
            [param: In()]
            set;
        }
    }
}
