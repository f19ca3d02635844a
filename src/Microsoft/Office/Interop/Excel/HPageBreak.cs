using System;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.VisualBasic.CompilerServices;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// One horizontal page break, as HPageBreaks.Add returns it; the program uses none of its
    /// members.
    /// </summary>
    [ComImport()]
    [Guid("00024401-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeIdentifier()]
    public interface HPageBreak
    {
    }

}
