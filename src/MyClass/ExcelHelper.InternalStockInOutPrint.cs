/*
 * Builds a printed internal stock-in or stock-out voucher by filling an Excel template and then
 * previewing or printing it. The flag picks the template file, the voucher type id that filters
 * stock_io rows and the ini section that holds page and printer settings. The method then reads
 * the voucher lines and copies the template row once per line, filling each cell from the marker
 * text it holds. After that it replaces header placeholders with owner and voucher data, saves the
 * workbook and sends it to preview or to a printer. All queries share MysqlClass.Connection, so
 * each reader is closed before the next command runs on it.
 */
using Microsoft.Win32;
using MySql.Data.MySqlClient;
using System;
using Excel = Microsoft.Office.Interop.Excel;
using System.Linq;
using System.Management;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using seltalor.MyClass;

namespace seltalor.MyClass
{
    partial class ExcelHelper
    {
        #region InternalStockInOut
        /// <summary>
        /// Returns false only when no template copy is obtained; every other path, including one
        /// that ends in the catch block, reaches the final return true.
        /// </summary>
        public static bool PrintInternalStockInOut(string strID, bool blnIsPreview,bool blnIsStockIn)
        {
            // Excel objects and the reader start as null so the finally block can tell which of
            // them were created before an exception.
            Excel.Application excelApp = null;
            Excel.Workbook workBook = null;
            Excel.Worksheet workSheet = null;
            // Passed for each optional COM argument that should keep its Excel default.
            object misValue = System.Reflection.Missing.Value;
            string SQL;
            MySqlDataReader rsData = null;
            MySqlCommand cmdData;
            int intI, i, intStartRowOfDataGrid;
            int lngUsedRowsCount, lngUsedColumnsCount;
            string strFieldName;
            bool blnNeedDeleteRow = false;
            bool blnIsNeedPageBreak;
            string strColumnLetter;

            try
            {
                string strTemplateFileName = "";
                int lngVoucherTypeID;
                string strIniRptSection;

                // Stock-in uses the employee returns template with voucher type 14 and the
                // internal_stockin ini section; stock-out uses the requisition template with type
                // 15 and internal_stockout.
                if(blnIsStockIn)
                {
                    strTemplateFileName = "employee_returns_goods.xlsx";
                    lngVoucherTypeID = 14;
                    strIniRptSection = "internal_stockin";
                }
                else
                {
                    strTemplateFileName = "goods_requisition.xlsx";
                    lngVoucherTypeID = 15;
                    strIniRptSection = "internal_stockout";
                }

                // The workbook is opened and saved from this returned path, not from the template
                // itself; a null result ends the method before Excel is started.
                string newFile = GetNewTempalteFile(strTemplateFileName);
                if (newFile == null)
                {
                    return false;
                }

                excelApp = new Excel.Application();

                workBook = excelApp.Workbooks.Open(newFile, misValue, misValue, misValue, misValue, misValue, misValue, misValue, misValue, misValue, misValue, misValue, misValue, misValue, misValue);

                // Only the first worksheet is filled; any other sheets in the template are left as
                // they are.
                workSheet = (Excel.Worksheet)workBook.Sheets[1];

                // UsedRange may not start at row 1, so its first row is added to get the last used
                // row number. For example, a used range that starts at row 3 and has 20 rows gives
                // 3 - 1 + 20 = 22; the column count below is derived the same way.
                lngUsedRowsCount = (int)workSheet.UsedRange.Row - 1 + workSheet.UsedRange.Rows.Count;
                lngUsedColumnsCount = (int)workSheet.UsedRange.Column - 1 + workSheet.UsedRange.Columns.Count;
                // The returned row is the template row of the goods grid: its cells hold field
                // markers that choose what each column shows.
                intStartRowOfDataGrid = GetStartRowNoOfDataGrid(workSheet, lngUsedRowsCount, lngUsedColumnsCount, FIELD_GOODS_NAME);

                // i counts the lines written so far; it becomes the serial number and drives the
                // page breaks.
                i = 0;

                UpdateUDFTitle(workSheet);

                //================================1/3: all data begin=================================
                MysqlClass.CloseCnn();
                // Only the number of lines is needed here, to decide whether page breaks are added
                // at all.
                SQL = "select count(*) as total from stock_io  where voucher_id='" + MySqlHelper.EscapeString(strID) + "' and voucher_type_id=" + lngVoucherTypeID.ToString()+ " and owner_id='" + MySqlHelper.EscapeString(Var.gstrOwnerID) + "'";
                // A result that is not a number makes Parse throw, which the catch block turns
                // into a message box.
                Int32 intTotalSize = Int32.Parse(MysqlClass.GetOneFieldValue(SQL));

                // Number of goods lines per printed page, 9 when the ini section does not set it.
                int iRows = Var.giniLocalConfig.ReadInt("print_rows_of_goods_each_page", strIniRptSection, 9);

                // When every line fits on one page, no manual page break is added.
                if (intTotalSize > iRows)
                {
                    blnIsNeedPageBreak = true;
                }
                else
                {
                    blnIsNeedPageBreak = false;
                }

                // abs removes the sign from stock_io.qty so the printed quantity is positive,
                // rounded to the configured quantity decimals. Ordering by row_id prints the lines
                // in the order they were stored.
                SQL = "select stock_io.*, ROUND(abs(stock_io.qty),"+ Var.gSysParas.QtyDecimalPlaces.ToString() + ") as qty_abs,  unit.unit_name, goods.goods_code,goods.spec,brand.brand_name,goods.model,goods.goods_name, goods.udf1 as goods_udf1,goods.udf2 as goods_udf2,goods.udf3 as goods_udf3,goods.udf4 as goods_udf4,goods.udf5 as goods_udf5, goods.barcode,goods.spec,goods_category.category_name, warehouse.warehouse_name  from stock_io  inner join goods on goods.goods_id=stock_io.goods_id  left join unit on unit.unit_id=stock_io.unit_id  left join brand on brand.brand_id=goods.brand_id  left join goods_category on goods_category.category_id=goods.category_id  left join warehouse on warehouse.warehouse_id=stock_io.warehouse_id where stock_io.voucher_id=@voucher_id and stock_io.voucher_type_id=" + lngVoucherTypeID.ToString() + " and stock_io.owner_id=@owner_id order by row_id asc ";
                cmdData = new MySqlCommand(SQL, MysqlClass.Connection);
                cmdData.Parameters.AddWithValue("@voucher_id", strID);
                cmdData.Parameters.AddWithValue("@owner_id", Var.gstrOwnerID);
                rsData = cmdData.ExecuteReader();

                blnNeedDeleteRow = false;

                while (rsData.Read())
                {
                    i += 1;

                    // The template row is copied and inserted at its own position, so the copy
                    // with the markers and formatting takes this row number and the original moves
                    // one row down. For example, with the template at row 8 and three lines, rows
                    // 8, 9 and 10 are filled and the template ends at row 11.
                    Excel.Range aRange = workSheet.get_Range("A" + intStartRowOfDataGrid.ToString()).EntireRow;
                    aRange.Insert(Excel.XlInsertShiftDirection.xlShiftDown, aRange.Copy());

                    // Set as soon as one row has been inserted; with no lines the template row is
                    // never copied and is kept as it is.
                    if (!blnNeedDeleteRow)
                    {
                        blnNeedDeleteRow = true;
                    }

                    // Every column up to the last used one is checked, so markers can sit in any
                    // column of the row.
                    for (intI = 1; intI <= lngUsedColumnsCount; intI++)
                    {
                        strColumnLetter = NumberToExcelColLetter(intI);

                        // Hidden columns are skipped, and any marker in them stays unchanged.
                        if (workSheet.get_Range(strColumnLetter + ":" + strColumnLetter).EntireColumn.Hidden == true)
                        {
                            continue;
                        }

                        // The marker is read from the freshly inserted copy, and writing a value
                        // into a cell replaces the marker in that copy only, so the original
                        // template row below keeps its markers for the next line.
                        if (workSheet.Cells[intStartRowOfDataGrid, intI].Value2 != null)
                        {
                            strFieldName = workSheet.Cells[intStartRowOfDataGrid, intI].Value2.ToString().Trim();
                        }
                        else
                        {
                            strFieldName = null;
                        }

                        if (strFieldName != null && strFieldName.Length > 0)
                        {
                            // Markers are compared exactly after trimming; text that matches no
                            // field is left in the cell as it is.
                            if (strFieldName.Equals(FIELD_SN))
                            {
                                // Serial numbers start at 1 and follow the read order.
                                workSheet.Cells[intStartRowOfDataGrid, intI].Value2 = i.ToString();
                            }
                            else if (strFieldName.Equals(FIELD_GOODS_CODE))
                            {
                                workSheet.Cells[intStartRowOfDataGrid, intI].Value2 = rsData["goods_code"].ToString();
                            }
                            else if (strFieldName.Equals(FIELD_BARCODE))
                            {
                                workSheet.Cells[intStartRowOfDataGrid, intI].Value2 = rsData["barcode"].ToString();
                            }

                            else if (strFieldName.Equals(FIELD_BRAND))
                            {
                                workSheet.Cells[intStartRowOfDataGrid, intI].Value2 = rsData["brand_name"].ToString();
                            }

                            else if (strFieldName.Equals(FIELD_GOODS_NAME))
                            {
                                workSheet.Cells[intStartRowOfDataGrid, intI].Value2 = rsData["goods_name"].ToString();
                            }
                            else if (strFieldName.Equals(FIELD_MODEL))
                            {
                                workSheet.Cells[intStartRowOfDataGrid, intI].Value2 = rsData["model"].ToString();
                            }
                            else if (strFieldName.Equals(FIELD_SPEC))
                            {
                                workSheet.Cells[intStartRowOfDataGrid, intI].Value2 = rsData["spec"].ToString();
                            }

                            else if (strFieldName.Equals(FIELD_CATEGORY))
                            {
                                workSheet.Cells[intStartRowOfDataGrid, intI].Value2 = rsData["category_name"].ToString();
                            }
                            else if (strFieldName.Equals(FIELD_WAREHOUSE))
                            {
                                workSheet.Cells[intStartRowOfDataGrid, intI].Value2 = rsData["warehouse_name"].ToString();
                            }

                            else if (strFieldName.Equals(FIELD_UNIT))
                            {
                                workSheet.Cells[intStartRowOfDataGrid, intI].Value2 = rsData["unit_name"].ToString();
                            }
                            else if (strFieldName.Equals(FIELD_QTY))
                            {
                                // The unsigned, rounded quantity from the query is written as
                                // text.
                                string strValue = rsData["qty_abs"].ToString();
                                workSheet.Cells[intStartRowOfDataGrid, intI].Value2 = strValue;
                            }
                            else if (strFieldName.Equals(FIELD_GOODS_LOCATION))
                            {
                                // Location, remark, length, width and height come straight from
                                // the stock_io.* columns of the line.
                                workSheet.Cells[intStartRowOfDataGrid, intI].Value2 = rsData["location"].ToString();
                            }
                            else if (strFieldName.Equals(FIELD_REMARK))
                            {
                                workSheet.Cells[intStartRowOfDataGrid, intI].Value2 = rsData["remark"].ToString();
                            }

                            else if (strFieldName.Equals(FIELD_LENGTH))
                            {
                                workSheet.Cells[intStartRowOfDataGrid, intI].Value2 = rsData["length"].ToString();
                            }
                            else if (strFieldName.Equals(FIELD_WIDTH))
                            {
                                workSheet.Cells[intStartRowOfDataGrid, intI].Value2 = rsData["width"].ToString();
                            }
                            else if (strFieldName.Equals(FIELD_HEIGHT))
                            {
                                workSheet.Cells[intStartRowOfDataGrid, intI].Value2 = rsData["height"].ToString();
                            }

                            else if (strFieldName.Equals(FIELD_UDF1))
                            {
                                // The five user-defined fields are taken from the goods record,
                                // through the goods_udf aliases in the query.
                                workSheet.Cells[intStartRowOfDataGrid, intI].Value2 = rsData["goods_udf1"].ToString();
                            }
                            else if (strFieldName.Equals(FIELD_UDF2))
                            {
                                workSheet.Cells[intStartRowOfDataGrid, intI].Value2 = rsData["goods_udf2"].ToString();
                            }
                            else if (strFieldName.Equals(FIELD_UDF3))
                            {
                                workSheet.Cells[intStartRowOfDataGrid, intI].Value2 = rsData["goods_udf3"].ToString();
                            }
                            else if (strFieldName.Equals(FIELD_UDF4))
                            {
                                workSheet.Cells[intStartRowOfDataGrid, intI].Value2 = rsData["goods_udf4"].ToString();
                            }
                            else if (strFieldName.Equals(FIELD_UDF5))
                            {
                                workSheet.Cells[intStartRowOfDataGrid, intI].Value2 = rsData["goods_udf5"].ToString();
                            }
                        }
                    }

                    SetAutoRowHeight(workSheet, intStartRowOfDataGrid);


                    if (blnIsNeedPageBreak && i > 0 && i % iRows == 0)
                    {
                        // The break is set at the next row, which at this point is still the
                        // template row that will hold the following line.
                        workSheet.HPageBreaks.Add(workSheet.get_Range("A" + (intStartRowOfDataGrid + 1).ToString()));
                    }

                    // After the last line, this row number points at the original template row.
                    intStartRowOfDataGrid += 1;
                }

                // The connection can hold only one open reader, so the detail reader has to be
                // closed before the owner query runs.
                if (rsData != null)
                {
                    if (!rsData.IsClosed)
                    {
                        rsData.Close();
                    }
                    rsData = null;
                }

                if (blnNeedDeleteRow == true)
                {
                    // Deletes the original template row so that no marker text is printed below
                    // the last line.
                    workSheet.Rows[intStartRowOfDataGrid, misValue].Delete(Excel.XlDeleteShiftDirection.xlShiftUp);
                }

                //================================1/3: all data finished =================================

                //================================2/3: all replacement begin =================================
                SQL = "select * from owner where owner_id=@owner_id";
                // The owner row fills the company placeholders anywhere on the sheet. If no owner
                // row is found, those placeholders stay in the printout.
                cmdData = new MySqlCommand(SQL, MysqlClass.Connection);
                cmdData.Parameters.AddWithValue("@owner_id", Var.gstrOwnerID);
                rsData = cmdData.ExecuteReader();
                if (rsData.Read())
                {
                    RepalceAllStrOnExcel(workSheet, FIELD_COMPANY_NAME, rsData["owner_name"].ToString(), false);
                    RepalceAllStrOnExcel(workSheet, FIELD_COMPANY_ADDRESS, rsData["address"].ToString(), false);
                    RepalceAllStrOnExcel(workSheet, FIELD_COMPANY_MOBILE, rsData["mobile"].ToString(), false);
                    RepalceAllStrOnExcel(workSheet, FIELD_COMPANY_TEL, rsData["tel"].ToString(), false);
                }
                if (rsData != null)
                {
                    if (!rsData.IsClosed)
                    {
                        rsData.Close();
                    }
                    rsData = null;
                }

                // The voucher header is looked up by row_id equal to strID, the same value that
                // stock_io.voucher_id was matched against.
                if(blnIsStockIn)
                {
                    // The date is formatted as year-month-day, and the total quantity is rounded
                    // like the line quantities, so both print the same way.
                    SQL = "select internal_stockin.*, DATE_FORMAT(voucher_date,'%Y-%m-%d') as voucher_date_new , ROUND(total_qty,"+ Var.gSysParas.QtyDecimalPlaces.ToString() + ") as total_qty_new,  table_created_by.fullname as name_created_by, table_handled_by.fullname as handled_by_name  from internal_stockin  left join user as table_created_by on table_created_by.user_id=internal_stockin.created_by  left join user as table_handled_by on table_handled_by.user_id=internal_stockin.handled_by  where internal_stockin.row_id=@voucher_id";
                }
                else
                {
                    SQL = "select internal_stockout.*, DATE_FORMAT(voucher_date,'%Y-%m-%d') as voucher_date_new , ROUND(total_qty,"+ Var.gSysParas.QtyDecimalPlaces.ToString() + ") as total_qty_new,  table_created_by.fullname as name_created_by, table_handled_by.fullname as handled_by_name  from internal_stockout  left join user as table_created_by on table_created_by.user_id=internal_stockout.created_by  left join user as table_handled_by on table_handled_by.user_id=internal_stockout.handled_by  where internal_stockout.row_id=@voucher_id";
                }

                // Only @voucher_id is bound here; this query does not filter by owner.
                cmdData = new MySqlCommand(SQL, MysqlClass.Connection);
                cmdData.Parameters.AddWithValue("@voucher_id", strID);
                rsData = cmdData.ExecuteReader();

                if (rsData.Read())
                {
                    RepalceAllStrOnExcel(workSheet, FIELD_VOUCHER_NO, rsData["voucher_no"].ToString(), false);
                    RepalceAllStrOnExcel(workSheet, FIELD_VOUCHER_DATE, rsData["voucher_date_new"].ToString(), false);
                    RepalceAllStrOnExcel(workSheet, FIELD_TOTAL_QTY, rsData["total_qty_new"].ToString(), false);
                    // Names and description are trimmed before they replace their placeholders; a
                    // missing user gives an empty string from the left join.
                    RepalceAllStrOnExcel(workSheet, FIELD_HANDLED_BY, rsData["handled_by_name"].ToString().Trim(), false);
                    RepalceAllStrOnExcel(workSheet, FIELD_CREATED_BY, rsData["name_created_by"].ToString().Trim(), false);
                    RepalceAllStrOnExcel(workSheet, FIELD_DESC, rsData["description"].ToString().Trim(), false);
                }
                if (rsData != null)
                {
                    if (!rsData.IsClosed)
                    {
                        rsData.Close();
                    }
                    rsData = null;
                }
                //================================2/3: all replacement finished =================================

                

                //================================3/3: output printer=================================
                workBook.Save();

                // Preview leaves Excel visible, and the finally block then keeps that instance
                // running for the user.
                if(blnIsPreview)
                {
                    excelApp.Visible = true;    //???必须是打开状态
                    excelApp.Dialogs[Excel.XlBuiltInDialog.xlDialogPrintPreview].Show();
                }
                else
                {
                    // An empty setting sends the job to Excel's default printer.
                    string active_printer = Var.giniLocalConfig.ReadString("active_printer", strIniRptSection, "");
                    if (active_printer.Length > 0)
                    {
                        // The fifth PrintOut argument is the printer name; all other arguments
                        // keep their defaults.
                        workBook.PrintOut(Type.Missing, Type.Missing, Type.Missing, Type.Missing, active_printer, Type.Missing, Type.Missing, Type.Missing);
                    }
                    else
                    {
                        workBook.PrintOut(Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing);
                    }
                }      
            }

            catch (Exception Excep)
            {
                // Any failure while filling or printing is shown as a message box; the method does
                // not pass it on to the caller.
                MessageBox.Show(Excep.Message);
            }

            finally
            {
                // Closes a reader left open when an exception skipped the normal close above.
                if (rsData != null)
                {
                    if (!rsData.IsClosed)
                    {
                        rsData.Close();
                    }
                    rsData = null;
                }
                // In preview a visible Excel is left running and open for the user. Otherwise the
                // sheet is released and the Excel process is ended, even after an error.
                if (blnIsPreview == false || (excelApp != null && !excelApp.Visible))
                {
                    // The worksheet COM reference is released before the Excel process is ended.
                    if (workSheet != null)
                    {
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(workSheet);
                        workSheet = null;
                    }
                    if (excelApp != null)
                    {
                        KillProcess(excelApp);
                    }
                }
            }
            // Reached after both success and a caught exception.
            return (true);
        }


        #endregion InternalStockInOut
    }
}
