// Stand-in for Microsoft Excel's interop library: the workbooks collection (interface; WorkbookCollection opens files).
#pragma warning disable 1591

namespace Microsoft.Office.Interop.Excel
{
    using System;
    using System.ComponentModel;
    using System.Runtime.InteropServices;
    using System.Runtime.CompilerServices;
    using System.Collections;
    using System.Reflection;
    
    
    /// <summary>
    /// Only Open is declared here, while Excel's Workbooks interface also has members such as Add,
    /// Close, Count and Item. The stub also lacks the ComImport and Guid attributes that the
    /// interop library places on it.
    /// </summary>
    [DefaultMemberAttribute("_Default")]
    public interface Workbooks : IEnumerable
    {
        
        [DispIdAttribute(1923)]
        [LCIDConversionAttribute(15)]
        [return: MarshalAsAttribute(UnmanagedType.Interface)]
        Microsoft.Office.Interop.Excel.Workbook Open(
                        [In()]
                        [MarshalAsAttribute(UnmanagedType.BStr)]
                        string Filename, 
                        [OptionalAttribute()]
                        [In()]
                        [MarshalAsAttribute(UnmanagedType.Struct)]
                        object UpdateLinks, 
                        [OptionalAttribute()]
                        [In()]
                        [MarshalAsAttribute(UnmanagedType.Struct)]
                        object ReadOnly, 
                        [OptionalAttribute()]
                        [In()]
                        [MarshalAsAttribute(UnmanagedType.Struct)]
                        object Format, 
                        [OptionalAttribute()]
                        [In()]
                        [MarshalAsAttribute(UnmanagedType.Struct)]
                        object Password, 
                        [OptionalAttribute()]
                        [In()]
                        [MarshalAsAttribute(UnmanagedType.Struct)]
                        object WriteResPassword, 
                        [OptionalAttribute()]
                        [In()]
                        [MarshalAsAttribute(UnmanagedType.Struct)]
                        object IgnoreReadOnlyRecommended, 
                        [OptionalAttribute()]
                        [In()]
                        [MarshalAsAttribute(UnmanagedType.Struct)]
                        object Origin, 
                        [OptionalAttribute()]
                        [In()]
                        [MarshalAsAttribute(UnmanagedType.Struct)]
                        object Delimiter, 
                        [OptionalAttribute()]
                        [In()]
                        [MarshalAsAttribute(UnmanagedType.Struct)]
                        object Editable, 
                        [OptionalAttribute()]
                        [In()]
                        [MarshalAsAttribute(UnmanagedType.Struct)]
                        object Notify, 
                        [OptionalAttribute()]
                        [In()]
                        [MarshalAsAttribute(UnmanagedType.Struct)]
                        object Converter, 
                        [OptionalAttribute()]
                        [In()]
                        [MarshalAsAttribute(UnmanagedType.Struct)]
                        object AddToMru, 
                        [OptionalAttribute()]
                        [In()]
                        [MarshalAsAttribute(UnmanagedType.Struct)]
                        object Local, 
                        [OptionalAttribute()]
                        [In()]
                        [MarshalAsAttribute(UnmanagedType.Struct)]
                        object CorruptLoad);
    }
}
