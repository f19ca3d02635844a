using System;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.VisualBasic.CompilerServices;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// The spreadsheet application itself. CoClass lets <c>new Application()</c> start an instance
    /// of ApplicationClass, whose CLSID is the application's registered class.
    /// </summary>
    [ComImport()]
    [Guid("000208D5-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [CoClass(typeof(ApplicationClass))]
    [TypeIdentifier()]
    public interface Application
    {
        [DispId(148)]
        Application Application { [return: MarshalAs(UnmanagedType.Interface)]
            [DispId(148)]
            get; }

        [DispId(572)]
        Workbooks Workbooks { [return: MarshalAs(UnmanagedType.Interface)]
            [DispId(572)]
            get; }

        /// <summary>
        /// Sheets of the active workbook.
        /// </summary>
        [DispId(485)]
        Sheets Sheets { [return: MarshalAs(UnmanagedType.Interface)]
            [DispId(485)]
            get; }

        [DispId(761)]
        Dialogs Dialogs { [return: MarshalAs(UnmanagedType.Interface)]
            [DispId(761)]
            get; }

        [DispId(558)]
        bool Visible { [DispId(558)]
            get;
            [param: In]
            [DispId(558)]
            set; }

        /// <summary>
        /// False suppresses the application's prompts and alerts and takes their default answer.
        /// </summary>
        [DispId(343)]
        bool DisplayAlerts { [DispId(343)]
            get;
            [param: In]
            [DispId(343)]
            set; }

        /// <summary>
        /// Handle of the application's main window, from which its process can be found.
        /// </summary>
        [DispId(1950)]
        int Hwnd { [DispId(1950)]
            get; }
    }

}
