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
    /// Sheets of a workbook, indexed from 1 or by name. An item is a worksheet or a chart sheet,
    /// so items come back as variants.
    /// </summary>
    [ComImport()]
    [Guid("000208D7-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeIdentifier()]
    public interface Sheets : IEnumerable
    {
        [IndexerName("_Default")]
        [DispId(0)]
        dynamic this[[In, MarshalAs(UnmanagedType.Struct)] object Index] { [return: MarshalAs(UnmanagedType.IDispatch)]
            [DispId(0)]
            get; }
    }

}
