using System;
using System.Collections;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.VisualBasic.CompilerServices;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// Open workbooks of the application.
    /// </summary>
    [ComImport()]
    [Guid("000208DB-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeIdentifier()]
    public interface Workbooks : IEnumerable
    {
        /// <summary>
        /// Only Filename is required; the other fourteen arguments are optional variants.
        /// </summary>
        [return: MarshalAs(UnmanagedType.Interface)]
        [DispId(1923)]
        Workbook Open([In, MarshalAs(UnmanagedType.BStr)] string Filename,
        [Optional, In, MarshalAs(UnmanagedType.Struct)] object UpdateLinks,
        [Optional, In, MarshalAs(UnmanagedType.Struct)] object ReadOnly,
        [Optional, In, MarshalAs(UnmanagedType.Struct)] object Format,
        [Optional, In, MarshalAs(UnmanagedType.Struct)] object Password,
        [Optional, In, MarshalAs(UnmanagedType.Struct)] object WriteResPassword,
        [Optional, In, MarshalAs(UnmanagedType.Struct)] object IgnoreReadOnlyRecommended,
        [Optional, In, MarshalAs(UnmanagedType.Struct)] object Origin,
        [Optional, In, MarshalAs(UnmanagedType.Struct)] object Delimiter,
        [Optional, In, MarshalAs(UnmanagedType.Struct)] object Editable,
        [Optional, In, MarshalAs(UnmanagedType.Struct)] object Notify,
        [Optional, In, MarshalAs(UnmanagedType.Struct)] object Converter,
        [Optional, In, MarshalAs(UnmanagedType.Struct)] object AddToMru,
        [Optional, In, MarshalAs(UnmanagedType.Struct)] object Local,
        [Optional, In, MarshalAs(UnmanagedType.Struct)] object CorruptLoad);
    }

}
