/*
 * Declares Excel's collection of built-in dialogs as an embedded IDispatch interface; the default
 * indexer is the only way it gives out a single Dialog.
 */
using System;
using System.Collections;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.VisualBasic.CompilerServices;

namespace Microsoft.Office.Interop.Excel
{
    [ComImport()]
    [Guid("00020879-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeIdentifier()]
    public interface Dialogs : IEnumerable
    {
        /// <summary>
        /// The index is an XlBuiltInDialog value rather than a number; DispId 0 makes this the
        /// default member.
        /// </summary>
        [IndexerName("_Default")]
        [DispId(0)]
        Dialog this[[In] XlBuiltInDialog Index] { [return: MarshalAs(UnmanagedType.Interface)]
            [DispId(0)]
            get; }
    }

}
