using System;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.VisualBasic.CompilerServices;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// Members of a workbook; Workbook derives from it and shares its interface id.
    /// </summary>
    [ComImport()]
    [Guid("000208DA-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeIdentifier()]
    public interface _Workbook
    {
        [DispId(485)]
        Sheets Sheets { [return: MarshalAs(UnmanagedType.Interface)]
            [DispId(485)]
            get; }

        [DispId(494)]
        Sheets Worksheets { [return: MarshalAs(UnmanagedType.Interface)]
            [DispId(494)]
            get; }

        [DispId(283)]
        void Save();

        /// <summary>
        /// Saves the workbook, with its changes, to another file; the open workbook keeps its own
        /// file, which is left as it is.
        /// </summary>
        [DispId(175)]
        void SaveCopyAs([Optional, In, MarshalAs(UnmanagedType.Struct)] object Filename);

        /// <summary>
        /// SaveChanges false closes without saving; missing arguments leave the choice to the
        /// application, which may prompt unless alerts are off.
        /// </summary>
        [DispId(277)]
        void Close([Optional, In, MarshalAs(UnmanagedType.Struct)] object SaveChanges,
        [Optional, In, MarshalAs(UnmanagedType.Struct)] object Filename,
        [Optional, In, MarshalAs(UnmanagedType.Struct)] object RouteWorkbook);

        /// <summary>
        /// ActivePrinter names the printer to use; if missing, the current printer prints.
        /// </summary>
        [DispId(1772)]
        void PrintOut([Optional, In, MarshalAs(UnmanagedType.Struct)] object From,
        [Optional, In, MarshalAs(UnmanagedType.Struct)] object To,
        [Optional, In, MarshalAs(UnmanagedType.Struct)] object Copies,
        [Optional, In, MarshalAs(UnmanagedType.Struct)] object Preview,
        [Optional, In, MarshalAs(UnmanagedType.Struct)] object ActivePrinter,
        [Optional, In, MarshalAs(UnmanagedType.Struct)] object PrintToFile,
        [Optional, In, MarshalAs(UnmanagedType.Struct)] object Collate,
        [Optional, In, MarshalAs(UnmanagedType.Struct)] object PrToFileName);
    }

}
