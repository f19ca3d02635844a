using System;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Excel;

/// <summary>
/// Gives the interop interfaces the forms that callers use for properties with arguments
/// (sheet.Range["A1"], sheet.get_Range("A1", missing), sheets.get_Item(1)); each goes to the
/// interface's own property, so the call reaches the application as a property get. Declared
/// outside any namespace so that every file finds it, whatever using lines it has.
/// </summary>
public static class ExcelMembers
{
    extension(Worksheet objSheet)
    {
        public WorksheetRange Range => new WorksheetRange(objSheet);

        public Microsoft.Office.Interop.Excel.Range get_Range(object Cell1, [Optional] object Cell2)
        {
            return objSheet[Cell1, Cell2];
        }
    }

    extension(Sheets objSheets)
    {
        public dynamic get_Item(object Index)
        {
            return objSheets[Index];
        }
    }
}

/// <summary>
/// The value of sheet.Range: indexing it reads the sheet's Range property.
/// </summary>
public struct WorksheetRange
{
    private readonly Worksheet mobjSheet;

    public WorksheetRange(Worksheet objSheet)
    {
        mobjSheet = objSheet;
    }

    public Microsoft.Office.Interop.Excel.Range this[object Cell1, [Optional] object Cell2]
    {
        get { return mobjSheet[Cell1, Cell2]; }
    }
}
