using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// Way Range.Delete moves the remaining cells to fill the gap; only the value the program
    /// passes is listed.
    /// </summary>
    [TypeIdentifier("00020813-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Excel.XlDeleteShiftDirection")]
    public enum XlDeleteShiftDirection
    {
        xlShiftUp = -4162
    }

}
