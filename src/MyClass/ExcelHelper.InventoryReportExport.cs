/*
 * Builds an inventory report workbook by copying an Excel template to a file the user picks, then
 * filling it through Excel COM interop. The company header comes from the owner table in MySQL.
 * Optional columns are shown or hidden from system settings, and one column is added per warehouse
 * when there are several. Each item then gets a row cloned from the template's placeholder row,
 * with cells filled from the item's dynamic properties or from GoodsClass.GetInventory. On success
 * Excel is left open and visible; on failure its process is killed.
 */
using System;
using System.Collections.ObjectModel;
using System.Dynamic;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using Excel = Microsoft.Office.Interop.Excel;
using MySql.Data.MySqlClient;
using System.Reflection;

namespace seltalor.MyClass
{
    partial class ExcelHelper
    {

        /// <summary>
        /// Fills a copy of the inventory_report template with one row per item and opens it in
        /// Excel. Returns false when the save dialog yields no file or when an exception was shown
        /// to the user.
        /// </summary>
        public static bool ExportInventoryReport(ObservableCollection<ExpandoObject> mExpandoItems, string strDate, ObservableCollection<WarehouseClass> mcolWarehouses)
        {
            Excel.Application appMain = null;
            Excel.Workbook excelBook = null;
            Excel.Worksheet worksheet = null;
            // Passed as the second argument to Range[...] so that only the first address is used.
            object missValue = System.Reflection.Missing.Value;
            MySqlDataReader MyDataReader = null;
            // i indexes items and warehouses, and j indexes sheet columns (1-based).
            int DataStartRow, i, j;
            int RowCnt = 0;
            int TotalColumns;
            string objColName;
            string columnValue = null;
            // Despite its name, this flag only records that at least one item row was written,
            // which decides whether the leftover template row is deleted at the end.
            bool AutoChangeLanguage = false;
            string GoodsID, WarehouseID, ResultStr, SaveFile, TemplateFile;
            // Becomes true only once the workbook is saved and shown; it is both the return value
            // and the switch that keeps the finally block from killing Excel.
            bool excelScreen = false;

            try
            {
                // Closes the shared MysqlClass connection before anything else; the owner query
                // below then runs on MysqlClass.Connection.
                MysqlClass.CloseCnn();

                #region ----------------------檔案準備--------------------
                // The suggested file name is the language text for key "20617" followed by strDate
                // and ".xlsx". A null result means no file was chosen, and the method returns
                // false before Excel is started.
                SaveFile = SaveAsExcel(PblFunction.ReadTextFromLanguage("20617") + strDate + ".xlsx", null);
                if (SaveFile == null)
                {
                    return false;
                }

                // The working template lives under Local\<print template folder>. It is seeded
                // from Resources\Template only when missing, so an existing Local copy is never
                // overwritten.
                TemplateFile = AppDomain.CurrentDomain.BaseDirectory.ToString() + @"Local\" + GetPrintTemplateFolderName() + @"\inventory_report.xlsx";
                if (!File.Exists(TemplateFile))
                {
                    File.Copy(AppDomain.CurrentDomain.BaseDirectory.ToString() + @"Resources\Template\" + GetPrintTemplateFolderName() + @"\inventory_report.xlsx", TemplateFile);
                }

                // The output starts as a byte copy of the template, with overwrite on, so choosing
                // an existing file replaces it.
                File.Copy(TemplateFile, SaveFile, true);
                #endregion

                #region ----------------------初始檔案--------------------
                appMain = new Excel.Application();
                excelBook = appMain.Workbooks.Open(SaveFile);

                // Sheets is 1-based, so this is the first sheet of the copied workbook.
                worksheet = excelBook.Sheets[1];
                #endregion

                #region ----------------------填入表頭--------------------
                string sql = "select * from owner where owner_id=@owner_id";
                MySqlCommand sqlcmd = new MySqlCommand(sql, MysqlClass.Connection);
                // Parameter binding keeps Var.gstrOwnerID out of the SQL text.
                sqlcmd.Parameters.AddWithValue("@owner_id", Var.gstrOwnerID);
                MyDataReader = sqlcmd.ExecuteReader();

                // Only the first owner row is read. If none matches, the company placeholders stay
                // in the sheet as written in the template.
                if (MyDataReader.Read())
                {
                    RepalceAllStrOnExcel(worksheet, FIELD_COMPANY_NAME, MyDataReader["owner_name"].ToString(), false);
                    RepalceAllStrOnExcel(worksheet, FIELD_COMPANY_ADDRESS, MyDataReader["address"].ToString(), false);
                    RepalceAllStrOnExcel(worksheet, FIELD_COMPANY_MOBILE, MyDataReader["mobile"].ToString(), false);
                    RepalceAllStrOnExcel(worksheet, FIELD_COMPANY_TEL, MyDataReader["tel"].ToString(), false);

                }
                #endregion

                #region ----------------------關閉不需要的欄位--------------------

                // The reader is closed before any further work, so GetInventory calls in the loop
                // do not meet an open reader on the shared connection.
                if (MyDataReader != null)
                {
                    if (!MyDataReader.IsClosed)
                    {
                        MyDataReader.Close();
                    }
                    MyDataReader = null;
                }

                // Converts UsedRange into absolute last row and last column. Example: a used range
                // starting at row 2 with 10 rows gives RowCnt 11.
                RowCnt = worksheet.UsedRange.Row - 1 + worksheet.UsedRange.Rows.Count;
                TotalColumns = worksheet.UsedRange.Column - 1 + worksheet.UsedRange.Columns.Count;
                // DataStartRow is the row holding the FIELD_SN placeholder, which is the template
                // data row. Header labels are written one row above it (DataStartRow - 1).
                DataStartRow = GetStartRowNoOfDataGrid(worksheet, RowCnt, TotalColumns, FIELD_SN);

                // Columns H to L carry the five goods UDFs. An enabled UDF is shown and its header
                // set to the configured name. A disabled one is hidden, which also means the fill
                // loop at 195 skips its placeholder.
                if (Var.gSysParas.EnabledGoodsUDF1 == true)
                {
                    worksheet.Range[COLUMN_MULTI_SPEC1_RANGE_GOODS_IMPORT, missValue].EntireColumn.Hidden = false;
                    worksheet.Cells[DataStartRow - 1, "H"].Value = Var.gSysParas.GoodsUDFName1;
                }
                else
                {
                    worksheet.Range[COLUMN_MULTI_SPEC1_RANGE_GOODS_IMPORT, missValue].EntireColumn.Hidden = true;
                }

                if (Var.gSysParas.EnabledGoodsUDF2 == true)
                {
                    worksheet.Range[COLUMN_MULTI_SPEC2_RANGE_GOODS_IMPORT, missValue].EntireColumn.Hidden = false;
                    worksheet.Cells[DataStartRow - 1, "I"].Value = Var.gSysParas.GoodsUDFName2;
                }
                else
                {
                    worksheet.Range[COLUMN_MULTI_SPEC2_RANGE_GOODS_IMPORT, missValue].EntireColumn.Hidden = true;
                }


                if (Var.gSysParas.EnabledGoodsUDF3 == true)
                {
                    worksheet.Range[COLUMN_MULTI_SPEC3_RANGE_GOODS_IMPORT, missValue].EntireColumn.Hidden = false;
                    worksheet.Cells[DataStartRow - 1, "J"].Value = Var.gSysParas.GoodsUDFName3;
                }
                else
                {
                    worksheet.Range[COLUMN_MULTI_SPEC3_RANGE_GOODS_IMPORT, missValue].EntireColumn.Hidden = true;
                }

                if (Var.gSysParas.EnabledGoodsUDF4 == true)
                {
                    worksheet.Range["K:K", missValue].EntireColumn.Hidden = false;
                    worksheet.Cells[DataStartRow - 1, "K"].Value = Var.gSysParas.GoodsUDFName4;
                }
                else
                {
                    worksheet.Range["K:K", missValue].EntireColumn.Hidden = true;
                }

                if (Var.gSysParas.EnabledGoodsUDF5 == true)
                {
                    worksheet.Range["L:L", missValue].EntireColumn.Hidden = false;
                    worksheet.Cells[DataStartRow - 1, "L"].Value = Var.gSysParas.GoodsUDFName5;
                }
                else
                {
                    worksheet.Range["L:L", missValue].EntireColumn.Hidden = true;
                }

                
                // O:Q are the double-unit columns: big unit, conversion rate and big-unit total.
                // They are visible only when the system enables double units.
                if (Var.gSysParas.EnabledDoubleUnits == true)
                {
                    worksheet.Range["O:Q", missValue].EntireColumn.Hidden = false;
                }
                else
                {
                    worksheet.Range["O:Q", missValue].EntireColumn.Hidden = true;
                }

                // R:V (columns 18 to 22) are reserved for per-warehouse stock and are hidden first
                // in both branches. With one warehouse or none, no per-warehouse column is shown.
                if (mcolWarehouses.Count <= 1)
                {
                    worksheet.Range["R:V", missValue].EntireColumn.Hidden = true;
                }
                else
                {
                    worksheet.Range["R:V", missValue].EntireColumn.Hidden = true;

                    for (i = 0; i < mcolWarehouses.Count; i++)
                    {
                        // Warehouse i maps to column i + 18: i = 0 gives R, and i = 4 gives V.
                        // Beyond five warehouses, later columns are written without ever having
                        // been hidden.
                        objColName = NumberToExcelColLetter(i + 18);
                        worksheet.Range[objColName + ":" + objColName, missValue].EntireColumn.Hidden = false;
                        worksheet.Cells[DataStartRow - 1, objColName].Value = mcolWarehouses[i].WarehouseName;
                        // Writes a placeholder such as "[warehouse_id7]" into the template data
                        // row, so each cloned row carries it and the branch at 304 can resolve it.
                        worksheet.Cells[DataStartRow, objColName].Value = "[warehouse_id" + mcolWarehouses[i].WarehouseID + "]";
                    }
                    // Widens the column scan to the last warehouse column. Example: 3 warehouses
                    // give at least 20, which is column T.
                    TotalColumns = Math.Max(TotalColumns, mcolWarehouses.Count + 17);
                }
                #endregion 

                int row = DataStartRow;

                AutoChangeLanguage = false;

                for (i = 0; i < mExpandoItems.Count; i++)
                {
                    // The template row is always at index row. Copying it and inserting above
                    // pushes the template down one row, so the new row at row holds fresh
                    // placeholders while the template stays intact below for the next item.
                    Excel.Range objRange = worksheet.Range["A" + row.ToString()].EntireRow;
                    objRange.Insert(Excel.XlInsertShiftDirection.xlShiftDown, objRange.Copy());

                    if (AutoChangeLanguage == false)
                    {
                        AutoChangeLanguage = true;
                    }

                    // Scans every column up to TotalColumns. Hidden columns are skipped, so their
                    // placeholders are neither read nor replaced.
                    for (j = 1; j <= TotalColumns; j++)
                    {
                        objColName = NumberToExcelColLetter(j);

                        if (worksheet.Range[objColName + ":" + objColName, missValue].EntireColumn.Hidden == false)
                        {
                            // Cells read as null or whitespace are left untouched. Any other text
                            // is compared against the known placeholders.
                            if (worksheet.Cells[row, j].Value2 != null)
                            {
                                columnValue = worksheet.Cells[row, j].Value2.ToString().Trim();
                            }
                            else
                            {
                                columnValue = null;
                            }

                            if (columnValue != null && columnValue.Length > 0)
                            {
                                if (columnValue.Equals(FIELD_SN) == true)
                                {
                                    // Serial number is 1-based: the first item gets "1".
                                    worksheet.Cells[row, j].Value2 = (i + 1).ToString();
                                }
                                else if (columnValue.Equals(FIELD_GOODS_CODE) == true)
                                {
                                    worksheet.Cells[row, j].Value2 = ((dynamic)mExpandoItems[i]).GoodsCode;
                                }
                                else if (columnValue.Equals(FIELD_BARCODE) == true)
                                {
                                    worksheet.Cells[row, j].Value2 = ((dynamic)mExpandoItems[i]).Barcode;
                                }
                                else if (columnValue.Equals(FIELD_BRAND) == true)
                                {
                                    worksheet.Cells[row, j].Value2 = ((dynamic)mExpandoItems[i]).BrandName;
                                }
                                else if (columnValue.Equals(FIELD_GOODS_NAME) == true)
                                {
                                    worksheet.Cells[row, j].Value2 = ((dynamic)mExpandoItems[i]).GoodsName;
                                }
                                else if (columnValue.Equals(FIELD_MODEL) == true)
                                {
                                    worksheet.Cells[row, j].Value2 = ((dynamic)mExpandoItems[i]).Model;
                                }
                                else if (columnValue.Equals(FIELD_SPEC) == true)
                                {
                                    worksheet.Cells[row, j].Value2 = ((dynamic)mExpandoItems[i]).Spec;
                                }
                                else if (columnValue.Equals(FIELD_UDF1) == true)
                                {
                                    worksheet.Cells[row, j].Value2 = ((dynamic)mExpandoItems[i]).UDF1;
                                }
                                else if (columnValue.Equals(FIELD_UDF2) == true)
                                {
                                    worksheet.Cells[row, j].Value2 = ((dynamic)mExpandoItems[i]).UDF2;
                                }
                                else if (columnValue.Equals(FIELD_UDF3) == true)
                                {
                                    worksheet.Cells[row, j].Value2 = ((dynamic)mExpandoItems[i]).UDF3;
                                }
                                else if (columnValue.Equals(FIELD_UDF4) == true)
                                {
                                    worksheet.Cells[row, j].Value2 = ((dynamic)mExpandoItems[i]).UDF4;
                                }
                                else if (columnValue.Equals(FIELD_UDF5) == true)
                                {
                                    worksheet.Cells[row, j].Value2 = ((dynamic)mExpandoItems[i]).UDF5;
                                }
                                else if (columnValue.Equals(FIELD_UNIT) == true)
                                {
                                    worksheet.Cells[row, j].Value2 = ((dynamic)mExpandoItems[i]).SmallUnitName;
                                }
                                else if (columnValue.Equals(FIELD_TOTAL_INVENTORY) == true)
                                {
                                    // A non-empty TotalInventorySmallUnit on the item is used as
                                    // it stands. An empty or null one is replaced by a
                                    // GetInventory lookup for the goods as of strDate.
                                    WarehouseID = ((dynamic)mExpandoItems[i]).TotalInventorySmallUnit;
                                    if (WarehouseID == null || WarehouseID.Length <= 0)
                                    {
                                        GoodsID = ((dynamic)mExpandoItems[i]).GoodsID;
                                        ResultStr = GoodsClass.GetInventory(GoodsID, true, false, false, null, true, strDate);
                                        worksheet.Cells[row, j].Value2 = ResultStr;
                                    }
                                    else
                                    {
                                        worksheet.Cells[row, j].Value2 = ((dynamic)mExpandoItems[i]).TotalInventorySmallUnit;
                                    }

                                }
                                else if (columnValue.Equals(FIELD_BIG_UNIT) == true)
                                {
                                    worksheet.Cells[row, j].Value2 = ((dynamic)mExpandoItems[i]).BigUnitName;
                                }
                                else if (columnValue.Equals(FIELD_CONVERSION_RATE) == true)
                                {
                                    worksheet.Cells[row, j].Value2 = ((dynamic)mExpandoItems[i]).UnitConversionRate;
                                }
                                else if (columnValue.Equals(FIELD_TOTAL_INVENTORY_OF_BIG_UNIT) == true)
                                {
                                    // The big-unit total is filled only when double units are
                                    // enabled both system-wide and on the item; otherwise the cell
                                    // is cleared. As with the small-unit total, a precomputed
                                    // value wins over a lookup.
                                    if (Var.gSysParas.EnabledDoubleUnits == true && ((dynamic)mExpandoItems[i]).EnabledDoubleUnits == true)
                                    {
                                        WarehouseID = ((dynamic)mExpandoItems[i]).TotalInventoryBigUnit;
                                        if (WarehouseID == null || WarehouseID.Length <= 0)
                                        {
                                            GoodsID = ((dynamic)mExpandoItems[i]).GoodsID;
                                            ResultStr = GoodsClass.GetInventory(GoodsID, false, false, false, null, true, strDate);
                                            worksheet.Cells[row, j].Value2 = ResultStr;
                                        }
                                        else
                                        {
                                            worksheet.Cells[row, j].Value2 = ((dynamic)mExpandoItems[i]).TotalInventoryBigUnit;
                                        }
                                    }
                                    else
                                    {
                                        worksheet.Cells[row, j].Value2 = null;
                                    }
                                }
                                else if (columnValue.Substring(1, 12).Equals("warehouse_id"))
                                {
                                    WarehouseID = columnValue.Substring(13, columnValue.Length - 14);
                                    GoodsID = ((dynamic)mExpandoItems[i]).GoodsID;

                                    // The warehouse figure uses a different GetInventory flag set
                                    // depending on whether double units apply to both the system
                                    // and the item. Both sets query by this warehouse and strDate.
                                    if (Var.gSysParas.EnabledDoubleUnits == true && ((dynamic)mExpandoItems[i]).EnabledDoubleUnits == true)
                                    {
                                        ResultStr = GoodsClass.GetInventory(GoodsID, false, true, true, WarehouseID, true, strDate);

                                    }
                                    else
                                    {
                                        ResultStr = GoodsClass.GetInventory(GoodsID, true, false, true, WarehouseID, true, strDate);
                                    }

                                    worksheet.Cells[row, j].Value2 = ResultStr;
                                }
                            }

                        }
                    }


                    // Row height is set after the row is filled, so it follows the inserted
                    // values.
                    SetAutoRowHeight(worksheet, row);
                    // Advancing row puts it back on the shifted template row, which is the source
                    // for the next insert.
                    row++;
                }


                if (MyDataReader != null)
                {
                    if (!MyDataReader.IsClosed)
                    {
                        MyDataReader.Close();
                    }
                    MyDataReader = null;
                }

                // After the loop the unfilled template row sits at row. It is deleted only if at
                // least one item was written; with an empty item list the placeholder row stays in
                // the sheet.
                if (AutoChangeLanguage == true)
                {
                    worksheet.Rows[row, missValue].Delete(Excel.XlDeleteShiftDirection.xlShiftUp);
                }

                // These placeholders are replaced after the row loop so the total reflects
                // mExpandoItems.Count, which is also the number of rows inserted.
                RepalceAllStrOnExcel(worksheet, FIELD_VOUCHER_DATE, strDate, false);
                RepalceAllStrOnExcel(worksheet, FIELD_TOTAL_RECORDS, mExpandoItems.Count.ToString(), false);

                // Saves to SaveFile, then shows Excel to the user. The workbook and application
                // stay open from here.
                excelBook.Save();
                appMain.Visible = true;
                excelScreen = true;

            }
            catch (Exception ex)
            {
                // Any failure, whether file copy, COM, SQL or a dynamic member lookup, is shown as
                // a message box, and the method returns false.
                MessageBox.Show(ex.Message);

            }
            finally
            {
                // Runs on every path and repeats the reader cleanup, so a reader left open by an
                // exception is closed.
                if (MyDataReader != null)
                {
                    if (!MyDataReader.IsClosed)
                    {
                        MyDataReader.Close();
                    }
                    MyDataReader = null;
                }
                if (worksheet != null)
                {
                    // Releases the worksheet's COM reference. The workbook and application
                    // references are not released here.
                    Marshal.ReleaseComObject(worksheet);
                    worksheet = null;
                }

                // Excel is killed only when the export did not reach the visible state. On success
                // the visible instance is left running for the user.
                if (excelScreen == false && appMain != null)
                {
                    KillProcess(appMain);
                }


            }

            // True only when the workbook was saved and Excel was made visible.
            return excelScreen;
        }
    }
}
