/*
 * Fills an Excel print template for a goods transfer bill, then either shows Excel's print preview
 * or prints it. PrintGoodsTransfer copies the template's placeholder row once for each stock_io
 * record of the bill in the receiving warehouse. In each copy it replaces every placeholder cell
 * with a column of that record, adds a manual page break every configured number of rows, and
 * finally deletes the leftover placeholder row. It then replaces header placeholders with owner
 * details, the two warehouse names and fields of the goods_transfer record. All three readers
 * share one MySQL connection, so each is closed before the next command runs, and the Excel
 * process is released in finally unless a preview window was left open.
 */
using System;
using Excel = Microsoft.Office.Interop.Excel;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using AutoUpdaterDotNET;
using System.Windows.Controls;
using System.Printing;

namespace seltalor.MyClass
{
    partial class ExcelHelper
    {
		        /// <summary>
		        /// Builds and outputs the transfer printout. strBillID selects both the stock_io
		        /// lines and the goods_transfer row, strWarehouseIDTo filters the lines, and the
		        /// two warehouse names are printed exactly as passed. blnIsPreview chooses between
		        /// a visible print preview and direct printing. The method returns false only when
		        /// no template path is obtained; otherwise it reaches the final return after the
		        /// try block, including after an error has been shown.
		        /// </summary>
		        public static bool PrintGoodsTransfer(string strBillID, string strWarehouseIDFrom, string strWarehouseNameFrom, string strWarehouseIDTo, string strWarehouseNameTo, bool blnIsPreview)
        {
            Excel.Application objApp = null;
            Excel.Workbook objWorkbook = null;
            Excel.Worksheet objWorksheet = null;
            // Passed for every optional COM argument that should keep Excel's default.
            object objMissing = Missing.Value;
            MySql.Data.MySqlClient.MySqlDataReader objReader = null;
            MySql.Data.MySqlClient.MySqlCommand objCommand;

            int intRowCount = 0;
            // Holds the last used column index and bounds the placeholder scan for every record.
            int intColCount = 0;
            int intColCountIndex = 0;
            int intPageNo = 1;
            bool blnNeedPageBreak = false;
            // Only a starting value; it is replaced by the configured setting before it is used.
            int numRowsOfGoodsEachPage = 10;
            string strFieldContent;
            // Becomes true once any record has copied the placeholder row, so the placeholder row
            // is deleted only when at least one data row was written.
            bool blnNeedDeleteReferenceRow = false;

            string strActivePrinter = "";

            string strPrintTemplatePathAndFilename = "";
            string strValue;
            string strExcelFieldName;
            // Row that currently holds the placeholders; it moves down one row per record.
            int intStartRowNo = 1;
            decimal tmpConversionRate;

            int tmpIntPart = 0;
            decimal tmpRequiredQty;
            
            try
            {             
                // When no template path is returned, Excel has not been started yet, so returning
                // here leaves nothing to release in finally.
                strPrintTemplatePathAndFilename = GetNewTempalteFile("inventory_transfer.xlsx");
                if (strPrintTemplatePathAndFilename == null)
                {
                    return false;
                }

                objApp = new Excel.Application();

                objWorkbook = objApp.Workbooks.Open(
                        strPrintTemplatePathAndFilename,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing
                    );
                // Sheets is 1-based, so this is the first worksheet of the template.
                objWorksheet = objWorkbook.Sheets[1];

                UpdateUDFTitle(objWorksheet);

                // Despite its name, this counter counts goods rows written. It supplies the serial
                // number and decides where page breaks go.
                intPageNo = 0;
                // UsedRange may not start at row 1, so its first row is added back. For example, a
                // used range starting at row 3 and spanning 10 rows ends at row 3 - 1 + 10 = 12.
                // The column count is computed the same way.
                intRowCount = objWorksheet.UsedRange.Row - 1 + objWorksheet.UsedRange.Rows.Count;
                intColCount = objWorksheet.UsedRange.Column - 1 + objWorksheet.UsedRange.Columns.Count;

                // The row returned here for FIELD_GOODS_NAME is treated below as the placeholder
                // row that is copied for each record.
                intStartRowNo = GetStartRowNoOfDataGrid(objWorksheet, intRowCount, intColCount, FIELD_GOODS_NAME);

                MysqlClass.CloseCnn();
                int totalGoodsRows = 0;

                // Uses the same four filters as the main query below, so the page-break decision
                // matches the number of rows actually printed. int.Parse throws if the result is
                // not numeric, and the catch block below reports it.
                totalGoodsRows = int.Parse(MysqlClass.GetOneFieldValue("select count(*) as total from stock_io " +
                    " where voucher_id='" + MySql.Data.MySqlClient.MySqlHelper.EscapeString(strBillID) + "' and voucher_type_id=30" + 
                    " and warehouse_id='" + MySql.Data.MySqlClient.MySqlHelper.EscapeString(strWarehouseIDTo) + "' and owner_id='" + MySql.Data.MySqlClient.MySqlHelper.EscapeString(Var.gstrOwnerID) + "'"));
                      

				// The config section is spelled "goods_tranfer", as it is stored; if the key is
				// absent, the value is 9.
				numRowsOfGoodsEachPage = Var.giniLocalConfig.ReadInt("print_rows_of_goods_each_page", "goods_tranfer", 9);

                // With 9 rows per page, a bill of 9 lines gets no manual breaks, and a bill of 10
                // lines gets them.
                if (totalGoodsRows > numRowsOfGoodsEachPage)
                {
                    blnNeedPageBreak = true;
                }
                else
                {
                    blnNeedPageBreak = false;
                }

                // The decimal-place settings are concatenated into ROUND as numbers. abs makes
                // signed quantities and amounts print as positive. The inner join on goods keeps
                // only lines whose goods row exists, while the left joins keep lines whose unit,
                // brand, category, warehouse or location is missing, and those cells print empty.
                // Ordering by row_id keeps the order in which lines were entered.
                objCommand = new MySql.Data.MySqlClient.MySqlCommand(
                        "select stock_io.*, ROUND(abs(stock_io.qty)," + Var.gSysParas.QtyDecimalPlaces + ") as qty_abs, "
                        + " ROUND(abs(stock_io.price_after_discount)," + Var.gSysParas.PriceDecimalPlaces + ") as price_after_discount_new, "
                        + " ROUND(abs(stock_io.amount)," + Var.gSysParas.AmountDecimalPlaces + ") as amount_new, "
                        + " unit.unit_name, "
                        + " goods.goods_code,goods.spec,brand.brand_name,goods.model,goods.goods_name, goods.barcode,goods.spec,goods_category.category_name, "
                        + " goods.udf1 as goods_udf1,goods.udf2 as goods_udf2,goods.udf3 as goods_udf3,goods.udf4 as goods_udf4,goods.udf5 as goods_udf5, "
                        + " warehouse.warehouse_name,goods_initial.location, goods.unit_conversion_rate,goods.enabled_double_units,tbl_big_unit.unit_name as big_unit_name "
                        + " from goods inner join stock_io on goods.goods_id=stock_io.goods_id "
                        + " left join unit on unit.unit_id=stock_io.unit_id "
                        + " left join unit as tbl_big_unit on tbl_big_unit.unit_id=goods.big_unit_id "
                        + " left join brand on brand.brand_id=goods.brand_id "
                        + " left join goods_category on goods_category.category_id=goods.category_id "
                        + " left join warehouse on warehouse.warehouse_id=stock_io.warehouse_id "
                        + " left join goods_initial on goods_initial.goods_id=stock_io.goods_id and goods_initial.warehouse_id=stock_io.warehouse_id "
                        + " where stock_io.voucher_id=@bill_id and stock_io.voucher_type_id=30"
                        + " and stock_io.warehouse_id=@warehouse_id and stock_io.owner_id=@owner_id order by stock_io.row_id asc ", MysqlClass.Connection);
                objCommand.Parameters.AddWithValue("@bill_id", strBillID);
                objCommand.Parameters.AddWithValue("@warehouse_id", strWarehouseIDTo);
                objCommand.Parameters.AddWithValue("@owner_id", Var.gstrOwnerID);
                objReader = objCommand.ExecuteReader();

                blnNeedDeleteReferenceRow = false;

                while (objReader.Read())
                {
                    intPageNo = intPageNo + 1;

                    // Inserts a copy of the placeholder row at intStartRowNo and pushes the
                    // original down one row. The new row is filled in below, and the original sits
                    // at intStartRowNo + 1, ready for the next record once the index is advanced.
                    objWorksheet.Range["A" + intStartRowNo.ToString()].EntireRow.Insert(Excel.XlInsertShiftDirection.xlShiftDown,
                        objWorksheet.Range["A" + intStartRowNo.ToString()].EntireRow.Copy());

                    if (!blnNeedDeleteReferenceRow)
                    {
                        blnNeedDeleteReferenceRow = true;
                    }

                    // Every used column is checked, because placeholders may sit in any column of
                    // the row.
                    for (intColCountIndex = 1; intColCountIndex <= intColCount; intColCountIndex++)
                    {

                        strExcelFieldName = NumberToExcelColLetter(intColCountIndex);
                        // Placeholders in hidden columns are never replaced and are kept as
                        // copied.
                        if (objWorksheet.Range[strExcelFieldName + ":" + strExcelFieldName].EntireColumn.Hidden == false)
                        {
                            if (objWorksheet.Cells[intStartRowNo, intColCountIndex].Value2 != null)
                            {
                                // strExcelFieldName first held the column letter and now holds the
                                // cell's placeholder text. The two unit branches below overwrite
                                // it again, which is harmless because it is reset for the next
                                // column.
                                strExcelFieldName = objWorksheet.Cells[intStartRowNo, intColCountIndex].Value2.ToString().Trim();
                            }
                            else
                            {
                                strExcelFieldName = null;
                            }


                            // Cell text that matches none of the field constants stays as copied,
                            // so fixed labels in the row are kept.
                            if (strExcelFieldName != null && strExcelFieldName.Length > 0)
                            {
                                if (strExcelFieldName.Equals(FIELD_SN))
                                {
                                    // Serial numbers run 1, 2, 3... in row_id order.
                                    objWorksheet.Cells[intStartRowNo, intColCountIndex].Value2 = intPageNo.ToString();
                                }
                                else if (strExcelFieldName.Equals(FIELD_GOODS_CODE))
                                {
                                    objWorksheet.Cells[intStartRowNo, intColCountIndex].Value2 = objReader["goods_code"].ToString();
                                }
                                else if (strExcelFieldName.Equals(FIELD_BARCODE))
                                {
                                    objWorksheet.Cells[intStartRowNo, intColCountIndex].Value2 = objReader["barcode"].ToString();
                                }
                                else if (strExcelFieldName.Equals(FIELD_BRAND))
                                {
                                    objWorksheet.Cells[intStartRowNo, intColCountIndex].Value2 = objReader["brand_name"].ToString();
                                }
                                else if (strExcelFieldName.Equals(FIELD_GOODS_NAME))
                                {
                                    objWorksheet.Cells[intStartRowNo, intColCountIndex].Value2 = objReader["goods_name"].ToString();
                                }
                                else if (strExcelFieldName.Equals(FIELD_MODEL))
                                {
                                    objWorksheet.Cells[intStartRowNo, intColCountIndex].Value2 = objReader["model"].ToString();
                                }
                                else if (strExcelFieldName.Equals(FIELD_SPEC))
                                {
                                    objWorksheet.Cells[intStartRowNo, intColCountIndex].Value2 = objReader["spec"].ToString();
                                }
                                else if (strExcelFieldName.Equals(FIELD_CATEGORY))
                                {
                                    objWorksheet.Cells[intStartRowNo, intColCountIndex].Value2 = objReader["category_name"].ToString();
                                }
                                else if (strExcelFieldName.Equals(FIELD_UNIT))
                                {
                                    objWorksheet.Cells[intStartRowNo, intColCountIndex].Value2 = objReader["unit_name"].ToString();
                                }
                                else if (strExcelFieldName.Equals(FIELD_QTY))
                                {
                                    // qty_abs is already absolute and rounded by the query.
                                    strValue = objReader["qty_abs"].ToString();
                                    objWorksheet.Cells[intStartRowNo, intColCountIndex].Value2 = strValue;
                                }
                                else if (strExcelFieldName.Equals(FIELD_UNIT_PRICE))
                                {
                                    objWorksheet.Cells[intStartRowNo, intColCountIndex].Value2 = objReader["price_after_discount_new"].ToString();
                                }
                                else if (strExcelFieldName.Equals(FIELD_AMOUNT))
                                {
                                    strValue = objReader["amount_new"].ToString();
                                    objWorksheet.Cells[intStartRowNo, intColCountIndex].Value2 = strValue;
                                }
                                else if (strExcelFieldName.Equals(FIELD_GOODS_LOCATION))
                                {
                                    objWorksheet.Cells[intStartRowNo, intColCountIndex].Value2 = objReader["location"].ToString();
                                }
                                else if (strExcelFieldName.Equals(FIELD_QTY_FOR_BIG_UNIT))
                                {
                                    strFieldContent = "";
                                    // is_small_unit comes from stock_io.*. The cell is filled only
                                    // when the line was entered in the small unit and the goods
                                    // has double units enabled; otherwise it is written blank.
                                    if (int.Parse(objReader["is_small_unit"].ToString()) == 1 && int.Parse(objReader["enabled_double_units"].ToString()) == 1)
                                    {
                                        tmpRequiredQty = Math.Abs(Math.Round(decimal.Parse(objReader["qty_small_unit"].ToString()), Var.gSysParas.QtyDecimalPlaces));
                                        tmpConversionRate = Math.Round(decimal.Parse(objReader["unit_conversion_rate"].ToString()), Var.gSysParas.ConversationRateDecimalPlaces);
                                        strValue = objReader["unit_name"].ToString();
                                        strExcelFieldName = objReader["big_unit_name"].ToString();
                                        // A zero conversion rate leaves the cell blank instead of
                                        // dividing by zero.
                                        if (tmpConversionRate != 0)
                                        {
                                            // Worked example: 25 small units at a rate of 12 gives
                                            // an integer part of 2 and a remainder of 1, which
                                            // prints as "2" + big unit name + "1" + small unit
                                            // name. With 24 units only "2" + big unit name is
                                            // printed. The quantity is already non-negative, so
                                            // the cast truncates down.
                                            tmpIntPart = (int)(tmpRequiredQty / tmpConversionRate);
                                            strFieldContent = tmpIntPart.ToString() + strExcelFieldName;
                                            if (tmpRequiredQty % tmpConversionRate != 0)
                                            {
                                                strFieldContent = strFieldContent + Math.Round(tmpRequiredQty % tmpConversionRate, Var.gSysParas.QtyDecimalPlaces).ToString() + strValue;
                                            }
                                        }
                                    }

                                    objWorksheet.Cells[intStartRowNo, intColCountIndex].Value2 = strFieldContent;
                                }
                                else if (strExcelFieldName.Equals(FIELD_CONVERSION_RATE))
                                {
                                    strFieldContent = "";
                                    if (int.Parse(objReader["enabled_double_units"].ToString()) == 1)
                                    {
                                        tmpConversionRate = Math.Round(decimal.Parse(objReader["unit_conversion_rate"].ToString()), Var.gSysParas.ConversationRateDecimalPlaces);
                                        strValue = objReader["unit_name"].ToString();
                                        strExcelFieldName = objReader["big_unit_name"].ToString();
                                        // With a rate of 12, this prints "1" + big unit name +
                                        // "=12" + unit name, using the rate as rounded to
                                        // ConversationRateDecimalPlaces.
                                        strFieldContent = "1" + strExcelFieldName + "=" + tmpConversionRate.ToString() + strValue;
                                    }
                                    objWorksheet.Cells[intStartRowNo, intColCountIndex].Value2 = strFieldContent;
                                }
                                else if (strExcelFieldName.Equals(FIELD_REMARK))
                                {
                                    objWorksheet.Cells[intStartRowNo, intColCountIndex].Value2 = objReader["remark"].ToString();
                                }
                                else if (strExcelFieldName.Equals(FIELD_LENGTH))
                                {
                                    objWorksheet.Cells[intStartRowNo, intColCountIndex].Value2 = objReader["length"].ToString();
                                }
                                else if (strExcelFieldName.Equals(FIELD_WIDTH))
                                {
                                    objWorksheet.Cells[intStartRowNo, intColCountIndex].Value2 = objReader["width"].ToString();
                                }
                                else if (strExcelFieldName.Equals(FIELD_HEIGHT))
                                {
                                    objWorksheet.Cells[intStartRowNo, intColCountIndex].Value2 = objReader["height"].ToString();
                                }
                                else if (strExcelFieldName.Equals(FIELD_UDF1))
                                {
                                    objWorksheet.Cells[intStartRowNo, intColCountIndex].Value2 = objReader["goods_udf1"].ToString();
                                }
                                else if (strExcelFieldName.Equals(FIELD_UDF2))
                                {
                                    objWorksheet.Cells[intStartRowNo, intColCountIndex].Value2 = objReader["goods_udf2"].ToString();
                                }
                                else if (strExcelFieldName.Equals(FIELD_UDF3))
                                {
                                    objWorksheet.Cells[intStartRowNo, intColCountIndex].Value2 = objReader["goods_udf3"].ToString();
                                }
                                else if (strExcelFieldName.Equals(FIELD_UDF4))
                                {
                                    objWorksheet.Cells[intStartRowNo, intColCountIndex].Value2 = objReader["goods_udf4"].ToString();
                                }
                                else if (strExcelFieldName.Equals(FIELD_UDF5))
                                {
                                    objWorksheet.Cells[intStartRowNo, intColCountIndex].Value2 = objReader["goods_udf5"].ToString();
                                }
                            }
                        }
                    }


                    SetAutoRowHeight(objWorksheet, intStartRowNo);

                    //换页处理
                    if (blnNeedPageBreak && intPageNo % numRowsOfGoodsEachPage == 0)
                    {
                        // The break is placed above the row after every numRowsOfGoodsEachPage-th
                        // record. For example, with 9 per page and 20 records, breaks go after
                        // records 9 and 18.
                        objWorksheet.HPageBreaks.Add(objWorksheet.Range["A" + (intStartRowNo + 1).ToString()]);
                    }

                    // Moves to the placeholder row that the insert pushed down.
                    intStartRowNo = intStartRowNo + 1;
                }

                // The reader must be closed before the next command executes on the same
                // connection, because the MySQL connector allows only one open reader per
                // connection.
                if (objReader != null)
                {
                    if (!objReader.IsClosed)
                    {
                        objReader.Close();
                    }
                    objReader = null;
                }

                if (blnNeedDeleteReferenceRow)
                {
                    // After the loop, intStartRowNo points at the unused placeholder row, and
                    // deleting it removes the leftover markers. With no records, the flag stays
                    // false and that row remains.
                    objWorksheet.Rows[intStartRowNo, objMissing].Delete(Excel.XlDeleteShiftDirection.xlShiftUp);
                }

                //公司信息
                objCommand = new MySql.Data.MySqlClient.MySqlCommand("select * from owner where owner_id=@owner_id", MysqlClass.Connection);
                // If no owner row is found, the company placeholders stay unreplaced.
                objCommand.Parameters.AddWithValue("@owner_id", Var.gstrOwnerID);
                objReader = objCommand.ExecuteReader();
                if (objReader.Read())
                {
                    RepalceAllStrOnExcel(objWorksheet, FIELD_COMPANY_NAME, objReader["owner_name"].ToString(), false);
                    RepalceAllStrOnExcel(objWorksheet, FIELD_COMPANY_ADDRESS, objReader["address"].ToString(), false);
                    RepalceAllStrOnExcel(objWorksheet, FIELD_COMPANY_MOBILE, objReader["mobile"].ToString(), false);
                    RepalceAllStrOnExcel(objWorksheet, FIELD_COMPANY_TEL, objReader["tel"].ToString(), false);
                }

                if (objReader != null)
                {
                    if (!objReader.IsClosed)
                    {
                        objReader.Close();
                    }
                    objReader = null;
                }


                // These names come from the caller and are not read from the database.
                RepalceAllStrOnExcel(objWorksheet, FIELD_WAREHOUSE_FROM, strWarehouseNameFrom, false);
                RepalceAllStrOnExcel(objWorksheet, FIELD_WAREHOUSE_TO, strWarehouseNameTo, false);


                // strBillID is matched against goods_transfer.row_id, the same value used above as
                // stock_io.voucher_id. DATE_FORMAT returns the date as year-month-day text, and
                // total_qty is rounded like the line quantities.
                objCommand = new MySql.Data.MySqlClient.MySqlCommand("select goods_transfer.*, DATE_FORMAT(voucher_date,'%Y-%m-%d') as voucher_date_new , "
                + " ROUND(total_qty," + Var.gSysParas.QtyDecimalPlaces + ") as total_qty_new, "
                + " table_created_by.fullname as name_created_by "
                + " from goods_transfer "
                + " left join user as table_created_by on table_created_by.user_id=goods_transfer.created_by "
                + " where goods_transfer.row_id=@bill_id", MysqlClass.Connection);
                objCommand.Parameters.AddWithValue("@bill_id", strBillID);
                objReader = objCommand.ExecuteReader();
                if (objReader.Read())
                {
                    RepalceAllStrOnExcel(objWorksheet, FIELD_VOUCHER_NO, objReader["voucher_no"].ToString(), false);
                    RepalceAllStrOnExcel(objWorksheet, FIELD_VOUCHER_DATE, objReader["voucher_date_new"].ToString(), false);
                    RepalceAllStrOnExcel(objWorksheet, FIELD_TOTAL_QTY, objReader["total_qty_new"].ToString(), false);
                    RepalceAllStrOnExcel(objWorksheet, FIELD_CREATED_BY, objReader["name_created_by"].ToString().Trim(), false);
                    RepalceAllStrOnExcel(objWorksheet, FIELD_DESC, objReader["description"].ToString().Trim(), false);                  
                }
                if (objReader != null)
                {
                    if (!objReader.IsClosed)
                    {
                        objReader.Close();
                    }
                    objReader = null;
                }

                // Writes the filled workbook back to the template copy opened above before it is
                // previewed or printed.
                objWorkbook.Save();

                if (blnIsPreview)
                {
                    // Excel must be visible for the preview dialog to show. The finally block also
                    // reads Visible to decide whether to leave this instance running.
                    objApp.Visible = true;
					objApp.Dialogs[Excel.XlBuiltInDialog.xlDialogPrintPreview].Show(objMissing, objMissing, objMissing, objMissing, objMissing, objMissing, objMissing, objMissing, objMissing, objMissing, objMissing, objMissing, objMissing, objMissing, objMissing, objMissing, objMissing, objMissing, objMissing, objMissing, objMissing, objMissing, objMissing, objMissing, objMissing, objMissing, objMissing, objMissing, objMissing, objMissing);
				}
                else
                {
                    // An empty setting means printing goes to Excel's current printer.
                    strActivePrinter = Var.giniLocalConfig.ReadString("active_printer", "goods_tranfer", "");
                    if(strActivePrinter.Length > 0)
                    {
                        // The fifth PrintOut argument is ActivePrinter; the others keep their
                        // defaults.
                        objWorkbook.PrintOut(objMissing, objMissing, objMissing, objMissing, strActivePrinter, objMissing, objMissing, objMissing);
                    }
                    else
                    {
                        objWorkbook.PrintOut(objMissing, objMissing, objMissing, objMissing, objMissing, objMissing, objMissing, objMissing);
                    }               
                }
            }
            catch (Exception e)
            {
                // Errors from Excel, the database or value parsing are shown in a message box, and
                // cleanup in finally still runs.
                System.Windows.MessageBox.Show(e.Message);
            }
            finally
            {
                // A reader can still be open here if an exception interrupted reading.
                if (objReader != null)
                {
                    if (!objReader.IsClosed)
                    {
                        objReader.Close();
                    }
                    objReader = null;
                }



                // In preview mode a visible Excel is not released or closed, so the preview window
                // stays open for the user; one never made visible is closed.
                if (!blnIsPreview || (objApp != null && !objApp.Visible))
                {
                    if (objWorksheet != null)
                    {
                        // Releases the worksheet's COM reference before the Excel process is ended
                        // below.
                        Marshal.ReleaseComObject(objWorksheet);
                        objWorksheet = null;
                    }

                    if (objApp != null)
                    {
                        KillProcess(objApp);
                    }
                }
            }

            return true;
        }
    }
}
