using System;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.VisualBasic.CompilerServices;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// A worksheet; only the members the program uses are declared, each bound by its DispId.
    /// </summary>
    [ComImport()]
    [Guid("000208D8-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeIdentifier()]
    public interface Worksheet
    {
        /// <summary>
        /// The sheet's Range property, which takes arguments: Cell1 is an address such as "A1",
        /// "A:A" or "A1:C3" (or a range), Cell2 the opposite corner if given. Callers write
        /// sheet.Range[...] or sheet.get_Range(...), both of which ExcelMembers maps here.
        /// </summary>
        [IndexerName("_Range")]
        [DispId(197)]
        Range this[[In, MarshalAs(UnmanagedType.Struct)] object Cell1, [Optional, In, MarshalAs(UnmanagedType.Struct)] object Cell2] { [return: MarshalAs(UnmanagedType.Interface)]
            [DispId(197)]
            get; }

        [DispId(238)]
        Range Cells { [return: MarshalAs(UnmanagedType.Interface)]
            [DispId(238)]
            get; }

        [DispId(258)]
        Range Rows { [return: MarshalAs(UnmanagedType.Interface)]
            [DispId(258)]
            get; }

        /// <summary>
        /// The rectangle from the first to the last used cell; it need not start at A1.
        /// </summary>
        [DispId(412)]
        Range UsedRange { [return: MarshalAs(UnmanagedType.Interface)]
            [DispId(412)]
            get; }

        [DispId(1418)]
        HPageBreaks HPageBreaks { [return: MarshalAs(UnmanagedType.Interface)]
            [DispId(1418)]
            get; }
    }

}
