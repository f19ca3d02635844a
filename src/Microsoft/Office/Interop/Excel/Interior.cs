/*
 * Declares the single member of Excel's cell interior interface that this program uses:
 * ColorIndex, read and written late-bound as a VARIANT.
 */
using System;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.VisualBasic.CompilerServices;

namespace Microsoft.Office.Interop.Excel
{
    [ComImport()]
    [Guid("00020870-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeIdentifier()]
    public interface Interior
    {
        /// <summary>
        /// The value is an object in both directions, so a number or an Excel constant can be set.
        /// </summary>
        [DispId(97)]
        object ColorIndex { [return: MarshalAs(UnmanagedType.Struct)]
            [DispId(97)]
            get;
            [param: MarshalAs(UnmanagedType.Struct)]
            [param: In]
            [DispId(97)]
            set; }
    }

}
