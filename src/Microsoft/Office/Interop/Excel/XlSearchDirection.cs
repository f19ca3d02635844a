using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// Direction in which Range.Find and FindNext move through the cells; only the value the
    /// program passes is listed.
    /// </summary>
    [TypeIdentifier("00020813-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Excel.XlSearchDirection")]
    public enum XlSearchDirection
    {
        xlNext = 1
    }

}
