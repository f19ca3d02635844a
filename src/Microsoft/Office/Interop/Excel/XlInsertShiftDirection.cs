using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// Way Range.Insert moves the existing cells to make room; only the value the program
    /// passes is listed.
    /// </summary>
    [TypeIdentifier("00020813-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Excel.XlInsertShiftDirection")]
    public enum XlInsertShiftDirection
    {
        xlShiftDown = -4121
    }

}
