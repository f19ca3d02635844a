/*
 * Defines a plain record of a goods ID, shipped quantity and unit ID, all kept as strings.
 */
using Excel = Microsoft.Office.Interop.Excel;
using System.Windows;

namespace seltalor.MyClass
{
    #region

    partial class ExcelHelper
    {
    }

    #endregion

    internal class ShippedQtyClass
    {
        public string GoodsID { get; set; }
        /// <summary>
        /// Quantity is stored as text, with no parsing or range check here.
        /// </summary>
        public string ShippedQty { get; set; }
        public string UnitID { get; set; }
    }
}
