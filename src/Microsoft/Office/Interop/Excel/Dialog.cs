/*
 * Declares the part of Excel's built-in dialog object that this program uses, as an embedded COM
 * interop type that is called late-bound through IDispatch. Its only member, Show, opens the
 * dialog; it takes up to thirty optional arguments, and each one is passed to Excel as a VARIANT.
 * The TypeIdentifier and Guid attributes let the runtime treat this interface as the same type as
 * Excel's own Dialog interface.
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
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeIdentifier()]
    [Guid("0002087A-0000-0000-C000-000000000046")]
    public interface Dialog
    {
        /// <summary>
        /// Called through DispId 496. Each object argument is marshalled as a VARIANT, and an
        /// argument the caller leaves out is sent as missing, so Excel uses its default for that
        /// argument. What each position means depends on which built-in dialog was fetched. The
        /// bool return is the result Excel reports for the dialog.
        /// </summary>
        [DispId(496)]
        bool Show([Optional, In, MarshalAs(UnmanagedType.Struct)] object Arg1,
        [Optional, In, MarshalAs(UnmanagedType.Struct)] object Arg2,
        [Optional, In, MarshalAs(UnmanagedType.Struct)] object Arg3,
        [Optional, In, MarshalAs(UnmanagedType.Struct)] object Arg4,
        [Optional, In, MarshalAs(UnmanagedType.Struct)] object Arg5,
        [Optional, In, MarshalAs(UnmanagedType.Struct)] object Arg6,
        [Optional, In, MarshalAs(UnmanagedType.Struct)] object Arg7,
        [Optional, In, MarshalAs(UnmanagedType.Struct)] object Arg8,
        [Optional, In, MarshalAs(UnmanagedType.Struct)] object Arg9,
        [Optional, In, MarshalAs(UnmanagedType.Struct)] object Arg10,
        [Optional, In, MarshalAs(UnmanagedType.Struct)] object Arg11,
        [Optional, In, MarshalAs(UnmanagedType.Struct)] object Arg12,
        [Optional, In, MarshalAs(UnmanagedType.Struct)] object Arg13,
        [Optional, In, MarshalAs(UnmanagedType.Struct)] object Arg14,
        [Optional, In, MarshalAs(UnmanagedType.Struct)] object Arg15,
        [Optional, In, MarshalAs(UnmanagedType.Struct)] object Arg16,
        [Optional, In, MarshalAs(UnmanagedType.Struct)] object Arg17,
        [Optional, In, MarshalAs(UnmanagedType.Struct)] object Arg18,
        [Optional, In, MarshalAs(UnmanagedType.Struct)] object Arg19,
        [Optional, In, MarshalAs(UnmanagedType.Struct)] object Arg20,
        [Optional, In, MarshalAs(UnmanagedType.Struct)] object Arg21,
        [Optional, In, MarshalAs(UnmanagedType.Struct)] object Arg22,
        [Optional, In, MarshalAs(UnmanagedType.Struct)] object Arg23,
        [Optional, In, MarshalAs(UnmanagedType.Struct)] object Arg24,
        [Optional, In, MarshalAs(UnmanagedType.Struct)] object Arg25,
        [Optional, In, MarshalAs(UnmanagedType.Struct)] object Arg26,
        [Optional, In, MarshalAs(UnmanagedType.Struct)] object Arg27,
        [Optional, In, MarshalAs(UnmanagedType.Struct)] object Arg28,
        [Optional, In, MarshalAs(UnmanagedType.Struct)] object Arg29,
        [Optional, In, MarshalAs(UnmanagedType.Struct)] object Arg30);
    }

}
