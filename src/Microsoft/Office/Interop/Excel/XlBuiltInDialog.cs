using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// Built-in dialogs reachable through Application.Dialogs; only the one the program shows is listed.
    /// </summary>
    [TypeIdentifier("00020813-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Excel.XlBuiltInDialog")]
    public enum XlBuiltInDialog
    {
        xlDialogPrintPreview = 222
    }

}
