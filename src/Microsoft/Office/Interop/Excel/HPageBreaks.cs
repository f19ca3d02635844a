/*
 * Declares Excel's collection of horizontal page breaks as an embedded IDispatch interface that
 * can be enumerated; only Add is bound here.
 */
using System;
using System.Collections;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.VisualBasic.CompilerServices;

namespace Microsoft.Office.Interop.Excel
{
    [ComImport()]
    [Guid("00024404-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeIdentifier()]
    [DefaultMember("_Default")]
    public interface HPageBreaks : IEnumerable
    {
        /// <summary>
        /// Before is marshalled as an IDispatch pointer, so it must be a COM object such as a
        /// Range, not a plain number.
        /// </summary>
        [return: MarshalAs(UnmanagedType.Interface)]
        [DispId(181)]
        HPageBreak Add([In, MarshalAs(UnmanagedType.IDispatch)] object Before);
    }

}
