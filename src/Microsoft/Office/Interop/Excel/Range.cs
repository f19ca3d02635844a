/*
 * Declares the subset of Excel's Range COM interface that this program uses, bound late through
 * IDispatch by DispId. Its members cover reading and writing cell values, copying, inserting,
 * deleting, finding, hiding and formatting. Properties such as EntireRow, Rows, Columns and Cells
 * return further Range objects, so calls can be chained, for example range.EntireRow.Delete(). An
 * optional VARIANT parameter the caller leaves out reaches Excel as missing.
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
    [Guid("00020846-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeIdentifier()]
    public interface Range : IEnumerable
    {
        [return: MarshalAs(UnmanagedType.Struct)]
        [DispId(237)]
        object AutoFit();

        /// <summary>
        /// The number of cells in the range.
        /// </summary>
        [DispId(118)]
        int Count { [DispId(118)]
            get; }

        /// <summary>
        /// The default member. RowIndex and ColumnIndex count from the range's top-left cell,
        /// starting at 1, and the result comes back as dynamic.
        /// </summary>
        [IndexerName("_Default")]
        [DispId(0)]
        dynamic this[[Optional, In, MarshalAs(UnmanagedType.Struct)] object RowIndex, [Optional, In, MarshalAs(UnmanagedType.Struct)] object ColumnIndex] { [return: MarshalAs(UnmanagedType.Struct)]
            [DispId(0)]
            get;
            [param: MarshalAs(UnmanagedType.Struct)]
            [param: Optional]
            [param: In]
            [DispId(0)]
            set; }

        [return: MarshalAs(UnmanagedType.Struct)]
        [DispId(551)]
        object Copy([Optional, In, MarshalAs(UnmanagedType.Struct)] object Destination);

        /// <summary>
        /// Shift takes an XlDeleteShiftDirection value; if omitted, the application picks the
        /// direction from the range's shape.
        /// </summary>
        [return: MarshalAs(UnmanagedType.Struct)]
        [DispId(117)]
        object Delete([Optional, In, MarshalAs(UnmanagedType.Struct)] object Shift);

        [DispId(246)]
        Range EntireColumn { [return: MarshalAs(UnmanagedType.Interface)]
            [DispId(246)]
            get; }

        [DispId(247)]
        Range EntireRow { [return: MarshalAs(UnmanagedType.Interface)]
            [DispId(247)]
            get; }
        /// <summary>
        /// Only What is required. SearchDirection is a typed enum that defaults to xlNext, while
        /// the other options are VARIANTs. When nothing matches, the call returns null.
        /// </summary>
        [return: MarshalAs(UnmanagedType.Interface)]
        [DispId(398)]
        Range Find([In, MarshalAs(UnmanagedType.Struct)] object What, [Optional, In, MarshalAs(UnmanagedType.Struct)] object After, [Optional, In, MarshalAs(UnmanagedType.Struct)] object LookIn, [Optional, In, MarshalAs(UnmanagedType.Struct)] object LookAt, [Optional, In, MarshalAs(UnmanagedType.Struct)] object SearchOrder, [Optional, In, DefaultParameterValue(XlSearchDirection.xlNext)] XlSearchDirection SearchDirection, [Optional, In, MarshalAs(UnmanagedType.Struct)] object MatchCase, [Optional, In, MarshalAs(UnmanagedType.Struct)] object MatchByte, [Optional, In, MarshalAs(UnmanagedType.Struct)] object SearchFormat);

        /// <summary>
        /// Continues the search last started by Find. The search wraps around the range, so a loop
        /// must stop once it comes back to the first cell it found.
        /// </summary>
        [return: MarshalAs(UnmanagedType.Interface)]
        [DispId(399)]
        Range FindNext([Optional, In, MarshalAs(UnmanagedType.Struct)] object After);

        /// <summary>
        /// Typed as dynamic; it applies to entire rows or entire columns, such as those from
        /// EntireRow or EntireColumn.
        /// </summary>
        [DispId(268)]
        dynamic Hidden { [return: MarshalAs(UnmanagedType.Struct)]
            [DispId(268)]
            get;
            [param: MarshalAs(UnmanagedType.Struct)]
            [param: In]
            [DispId(268)]
            set; }

        [DispId(136)]
        object HorizontalAlignment { [return: MarshalAs(UnmanagedType.Struct)]
            [DispId(136)]
            get;
            [param: MarshalAs(UnmanagedType.Struct)]
            [param: In]
            [DispId(136)]
            set; }

        /// <summary>
        /// Shift takes an XlInsertShiftDirection value, and CopyOrigin chooses which neighbouring
        /// cells the new cells take their formatting from.
        /// </summary>
        [return: MarshalAs(UnmanagedType.Struct)]
        [DispId(252)]
        object Insert([Optional, In, MarshalAs(UnmanagedType.Struct)] object Shift, [Optional, In, MarshalAs(UnmanagedType.Struct)] object CopyOrigin);

        [DispId(129)]
        Interior Interior { [return: MarshalAs(UnmanagedType.Interface)]
            [DispId(129)]
            get; }

        [DispId(208)]
        object MergeCells { [return: MarshalAs(UnmanagedType.Struct)]
            [DispId(208)]
            get;
            [param: MarshalAs(UnmanagedType.Struct)]
            [param: In]
            [DispId(208)]
            set; }
        /// <summary>
        /// The number of the range's first column, counting from 1.
        /// </summary>
        [DispId(240)]
        int Column { [DispId(240)]
            get; }
        [DispId(241)]
        Range Columns { [return: MarshalAs(UnmanagedType.Interface)]
            [DispId(241)]
            get; }

        /// <summary>
        /// The number of the range's first row, counting from 1.
        /// </summary>
        [DispId(257)]
        int Row { [DispId(257)]
            get; }
        [DispId(272)]
        dynamic RowHeight { [return: MarshalAs(UnmanagedType.Struct)]
            [DispId(272)]
            get;
            [param: MarshalAs(UnmanagedType.Struct)]
            [param: In]
            [DispId(272)]
            set; }

        [DispId(258)]
        Range Rows { [return: MarshalAs(UnmanagedType.Interface)]
            [DispId(258)]
            get; }

        [DispId(238)]
        Range Cells { [return: MarshalAs(UnmanagedType.Interface)]
            [DispId(238)]
            get; }

        [DispId(148)]
        Application Application { [return: MarshalAs(UnmanagedType.Interface)]
            [DispId(148)]
            get; }

        /// <summary>
        /// Reads values without turning them into Currency or Date types. For a range of several
        /// cells, the value is a two-dimensional array whose indices start at 1.
        /// </summary>
        [DispId(1388)]
        object Value2 { [return: MarshalAs(UnmanagedType.Struct)]
            [DispId(1388)]
            get;
            [param: MarshalAs(UnmanagedType.Struct)]
            [param: In]
            [DispId(1388)]
            set; }
    }

}
