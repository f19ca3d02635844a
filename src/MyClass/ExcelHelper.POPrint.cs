/*
 * Fills an Excel purchase-order template through COM Interop with data read from MySQL. PrintPO
 * copies the template, or uses the chosen file when opening. It finds the marker row of the goods
 * grid, and for each detail row inserts a copy of that marker row above it and swaps the markers
 * in visible columns for values; the marker row is removed afterwards. Owner, order header and
 * supplier address readers then run one at a time on the shared MysqlClass.Connection, each
 * replacing single markers anywhere on the sheet. The saved workbook is then printed, previewed or
 * shown, and the finally block closes any open reader and, unless Excel was left visible, releases
 * the sheet and ends Excel.
 */
using System.Net.NetworkInformation;
using System;
using System.IO.Ports;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Web.Script.Serialization;
using MySql.Data.MySqlClient;
using Excel = Microsoft.Office.Interop.Excel;

namespace seltalor.MyClass
{
    partial class ExcelHelper
    {
        /// <summary>
        /// Fills a copy of the purchase-order template for one order (for 3, the file chosen to save
        /// as) and then acts on intPrintType:
        /// 1 prints, 2 shows the print preview and 3 opens the workbook in Excel. Any other value
        /// only saves the filled copy. Returns false only when no template copy could be made. An
        /// exception is shown in a message box and the method still returns true.
        /// </summary>
        public static bool PrintPO(string strPOID, int intPrintType, bool blnMargeSameItem, string strSaveFilePath = null)
        {

            // These COM references are declared outside the try so the finally block can release
            // the sheet and end Excel even after an exception.
            Excel.Application objApp = null;
            Excel.Workbook objBook = null;
            Excel.Worksheet objSheet = null;

            // Missing.Value stands in for optional COM arguments that are left at Excel's
            // defaults.
            object oMissing = System.Reflection.Missing.Value;

            // A single reader variable is reused for four queries; each one is closed and set to
            // null before the next, so the finally block only sees a reader left open by an
            // exception.
            MySqlDataReader objRs = null;
            MySqlCommand objCmd;
            // Count of detail rows written so far, which is the 1-based serial number shown in the
            // grid and the counter used for page breaks.
            int intCurRow = 0;
            int intCurCol;
            int intDataRowStart;
            int intUsedRowCount;
            int intUsedColumnCount;
            string strFieldName;

            string tmpStr;
            string tmpColLetter;
            // Set once any detail row has been inserted; it decides whether the marker row has to
            // be deleted at the end.
            bool blnFistRow = false;
            // True when the goods rows need horizontal page breaks, that is, when there are more
            // rows than fit on one page.
            bool blnNeedAddExludeRow = false;
            string strTableName;
            string strCustomerID;
            string strPrinterName = "";

            try
            {
                // For open-in-Excel the caller's save path is filled directly, so the filled
                // workbook ends up in that file; every other mode works on a fresh template copy.
                // A null path stops here with false before Excel is started, and the finally block
                // then has nothing to release.
                string strTmpFile = intPrintType == 3 ? strSaveFilePath : GetNewTempalteFile("purchase_order.xlsx");
                if (strTmpFile == null)
                {
                    return false;
                }

                objApp = new Excel.Application();
                objBook = objApp.Workbooks.Open(strTmpFile, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);  //Open workbook
                objSheet = objBook.Sheets[1];    //Set sheet

                // UsedRange can start below row 1, so its first row minus one plus its row count
                // gives the last used row: a range that starts at row 3 and has 20 rows ends at
                // row 22.
                intUsedRowCount = objSheet.UsedRange.Row - 1 + objSheet.UsedRange.Rows.Count;
                // Same calculation for columns; the cell loop below scans columns 1 up to this
                // number.
                intUsedColumnCount = objSheet.UsedRange.Column - 1 + objSheet.UsedRange.Columns.Count;

                // The row found here is where detail rows are inserted and is advanced by one for
                // each record, so the marker row always sits at this index.
                intDataRowStart = GetStartRowNoOfDataGrid(objSheet, intUsedRowCount, intUsedColumnCount, FIELD_GOODS_NAME);  //找data row的起始行,全文件只有一个Table
                intCurRow = 0;

                UpdateUDFTitle(objSheet); //Update UDFtitle

                // The shared connection is closed before the queries below, which run against
                // MysqlClass.Connection.
                MysqlClass.CloseCnn(); //原来有数据时，台式显示不完整

                // Merged mode reads the same columns from po_detail_merge instead of po_detail;
                // both queries below use the chosen table.
                if (blnMargeSameItem == false)
                {
                    strTableName = "po_detail";
                }
                else
                {
                    strTableName = "po_detail_merge";
                }


                // long.Parse requires a numeric POID; a value that is not numeric throws, and the
                // catch shows the message. This count is taken only to decide whether page breaks
                // are needed.
                int intTotalRows = int.Parse(MysqlClass.GetOneFieldValue("select count(*) as total from " + strTableName + " where poid=" + long.Parse(strPOID).ToString()));
                // Goods rows per printed page, read from the "po" section of the local config with
                // a default of 9.
                int intRowsOfGoods = Var.giniLocalConfig.ReadInt("print_rows_of_goods_each_page", "po", 9);
                if (intTotalRows > intRowsOfGoods) //如果大于设定值就要分页打印
                {
                    blnNeedAddExludeRow = true;
                }
                else
                {
                    blnNeedAddExludeRow = false;
                }

                // Quantity, price and amount come back as absolute values rounded to the system
                // decimal places, so negative lines print as positive figures. Goods is an inner
                // join, so a detail row whose goods record is missing is left out of the grid;
                // rows are ordered by row_id.
                objCmd = new MySqlCommand("select " + strTableName + ".*, " +
                    "ROUND(abs(" + strTableName + ".qty)," + Var.gSysParas.QtyDecimalPlaces + ") as qty_abs, " +
                    "ROUND(abs(" + strTableName + ".unit_price)," + Var.gSysParas.PriceDecimalPlaces + ") as price_new, " +
                    "ROUND(abs(" + strTableName + ".amount)," + Var.gSysParas.AmountDecimalPlaces + ") as amount_new, " +
                    "unit.unit_name, goods.goods_code,goods.spec,brand.brand_name,goods.model,goods.goods_name, " +
                    "goods.udf1 as goods_udf1,goods.udf2 as goods_udf2,goods.udf3 as goods_udf3,goods.udf4 as goods_udf4,goods.udf5 as goods_udf5, " +
                    "goods.barcode,goods.spec,goods_category.category_name " +
                    " from " + strTableName + " " +
                    "inner join goods on goods.goods_id=" + strTableName + ".goods_id " +
                    "left join unit on unit.unit_id=" + strTableName + ".unit_id " +
                    "left join brand on brand.brand_id=goods.brand_id " +
                    "left join goods_category on goods_category.category_id=goods.category_id " +
                    " where " + strTableName + ".poid=@poid order by row_id asc ", MysqlClass.Connection);
                // The POID is bound as a parameter here, while the table name and decimal places
                // are part of the command text.
                objCmd.Parameters.AddWithValue("@poid", strPOID);
                objRs = objCmd.ExecuteReader();

                blnFistRow = false;
                while (objRs.Read())
                {
                    intCurRow = intCurRow + 1;//当前排位

                    // The whole marker row is copied and inserted above itself, so the copy takes
                    // this index and the marker row moves down one. Trace with a start of 8: the
                    // first record fills row 8 and the marker row moves to 9; after three records
                    // rows 8 to 10 are filled and the marker row is at 11.
                    Excel.Range objRng = objSheet.get_Range("A" + intDataRowStart.ToString()).EntireRow;
                    objRng.Insert(Excel.XlInsertShiftDirection.xlShiftDown, objRng.Copy(Type.Missing));
                    //把intCurRow代入行中
                    if (blnFistRow == false)
                    {
                        blnFistRow = true;
                    }

                    //整行插入，插入模板定义字符

                    for (intCurCol = 1; intCurCol <= intUsedColumnCount; intCurCol++)
                    {
                        tmpColLetter = NumberToExcelColLetter(intCurCol);

                        // Columns hidden in the template are neither read nor filled, so a marker
                        // in a hidden column stays as it is.
                        if (objSheet.get_Range(tmpColLetter + ":" + tmpColLetter, oMissing).EntireColumn.Hidden == false)//未被隐藏才赋值
                        {
                            // Empty cells return a null Value2, and those cells are skipped.
                            if (objSheet.Cells[intDataRowStart, intCurCol].Value2 != null) //may have error system cell
                            {
                                strFieldName = objSheet.Cells[intDataRowStart, intCurCol].Value2.ToString().Trim();
                            }
                            else
                            {
                                strFieldName = null;
                            }

                            // The trimmed cell text must match a field marker exactly; text that
                            // matches no marker is left unchanged as fixed template content.
                            if (strFieldName != null && strFieldName.Length > 0) // cell is html defination fields
                            {
                                if (strFieldName.Equals(FIELD_SN))
                                {
                                    // The serial number restarts at 1 for each order and counts
                                    // rows in the order they were read.
                                    objSheet.Cells[intDataRowStart, intCurCol].Value2 = intCurRow.ToString();//序列号
                                }
                                else if (strFieldName.Equals(FIELD_GOODS_CODE))
                                {
                                    objSheet.Cells[intDataRowStart, intCurCol].Value2 = objRs["goods_code"].ToString();
                                }
                                else if (strFieldName.Equals(FIELD_BARCODE))
                                {
                                    objSheet.Cells[intDataRowStart, intCurCol].Value2 = objRs["barcode"].ToString();
                                }
                                else if (strFieldName.Equals(FIELD_BRAND))
                                {
                                    objSheet.Cells[intDataRowStart, intCurCol].Value2 = objRs["brand_name"].ToString();
                                }
                                else if (strFieldName.Equals(FIELD_GOODS_NAME))
                                {
                                    objSheet.Cells[intDataRowStart, intCurCol].Value2 = objRs["goods_name"].ToString();
                                }


                                else if (strFieldName.Equals(FIELD_MODEL))
                                {
                                    objSheet.Cells[intDataRowStart, intCurCol].Value2 = objRs["model"].ToString();
                                }
                                else if (strFieldName.Equals(FIELD_SPEC))
                                {
                                    objSheet.Cells[intDataRowStart, intCurCol].Value2 = objRs["spec"].ToString();
                                }
                                else if (strFieldName.Equals(FIELD_CATEGORY))
                                {
                                    objSheet.Cells[intDataRowStart, intCurCol].Value2 = objRs["category_name"].ToString();
                                }
                                else if (strFieldName.Equals(FIELD_UNIT))
                                {
                                    objSheet.Cells[intDataRowStart, intCurCol].Value2 = objRs["unit_name"].ToString();
                                }

                                else if (strFieldName.Equals(FIELD_QTY))
                                {
                                    tmpStr = objRs["qty_abs"].ToString();
                                    // qty_abs is already rounded by the query, so it is written as
                                    // returned.
                                    objSheet.Cells[intDataRowStart, intCurCol].Value2 = tmpStr; //负数要取绝对值
                                }

                                else if (strFieldName.Equals(FIELD_UNIT_PRICE))
                                {
                                    // The unit price is shown only when the user has ViewCost or
                                    // IsAdmin equal to 1; anyone else gets an empty cell instead
                                    // of the marker text.
                                    if (Var.gUser.ViewCost == 1 || Var.gUser.IsAdmin == 1)
                                    {
                                        objSheet.Cells[intDataRowStart, intCurCol].Value2 = objRs["price_new"].ToString();
                                    }
                                    else
                                    {
                                        objSheet.Cells[intDataRowStart, intCurCol].Value2 = "";
                                    }
                                }
                                else if (strFieldName.Equals(FIELD_AMOUNT))
                                {
                                    // The line amount follows the same cost rule as the unit
                                    // price.
                                    if (Var.gUser.ViewCost == 1 || Var.gUser.IsAdmin == 1)
                                    {
                                        tmpStr = objRs["amount_new"].ToString();
                                    }
                                    else
                                    {
                                        tmpStr = "";
                                    }
                                    objSheet.Cells[intDataRowStart, intCurCol].Value2 = tmpStr;
                                }
                                else if (strFieldName.Equals(FIELD_REMARK))
                                {
                                    objSheet.Cells[intDataRowStart, intCurCol].Value2 = objRs["remark"].ToString();
                                }

                                else if (strFieldName.Equals(FIELD_LENGTH))
                                {
                                    objSheet.Cells[intDataRowStart, intCurCol].Value2 = objRs["length"].ToString();
                                }
                                else if (strFieldName.Equals(FIELD_WIDTH))
                                {
                                    objSheet.Cells[intDataRowStart, intCurCol].Value2 = objRs["width"].ToString();
                                }
                                else if (strFieldName.Equals(FIELD_HEIGHT))
                                {
                                    objSheet.Cells[intDataRowStart, intCurCol].Value2 = objRs["height"].ToString();
                                }
                                else if (strFieldName.Equals(FIELD_UDF1))
                                {
                                    objSheet.Cells[intDataRowStart, intCurCol].Value2 = objRs["goods_udf1"].ToString();
                                }
                                else if (strFieldName.Equals(FIELD_UDF2))
                                {
                                    objSheet.Cells[intDataRowStart, intCurCol].Value2 = objRs["goods_udf2"].ToString();
                                }
                                else if (strFieldName.Equals(FIELD_UDF3))
                                {
                                    objSheet.Cells[intDataRowStart, intCurCol].Value2 = objRs["goods_udf3"].ToString();
                                }
                                else if (strFieldName.Equals(FIELD_UDF4))
                                {
                                    objSheet.Cells[intDataRowStart, intCurCol].Value2 = objRs["goods_udf4"].ToString();
                                }
                                else if (strFieldName.Equals(FIELD_UDF5))
                                {
                                    objSheet.Cells[intDataRowStart, intCurCol].Value2 = objRs["goods_udf5"].ToString();
                                }

                            } //end get data for this cell
                        } //end if not hidden column
                    } // loop next col

                    // Row height is set after all cells of the row are written, so it is based on
                    // the final content of the row.
                    SetAutoRowHeight(objSheet, intDataRowStart); //set auto height

                    if (blnNeedAddExludeRow)
                    {
                        // A break is added after every full page of goods. With 9 per page and 20
                        // rows, breaks fall after rows 9 and 18, and the last 2 rows go on a third
                        // page.
                        if (intCurRow % intRowsOfGoods == 0)
                        {
                            // The break is placed above the row below the one just filled, which
                            // at this point is the marker row, so it falls between this goods row
                            // and the next one.
                            objSheet.HPageBreaks.Add(objSheet.get_Range("A" + (intDataRowStart + 1).ToString(), Type.Missing));
                        }
                    }

                    // Moving the index down keeps it on the marker row, which the next insert
                    // copies again.
                    intDataRowStart++; //next row

                } //end while

                //Release the connection
                if (objRs != null)
                {
                    // MySqlConnection allows only one open reader at a time, so this reader has to
                    // be closed before the owner query runs on the same connection.
                    if (!objRs.IsClosed)
                    {
                        objRs.Close();
                    }

                    objRs = null;
                }



                if (blnFistRow == true) //如果数据行被新增
                {
                    // After the loop the index points at the marker row, which is deleted so no
                    // marker text is printed. With no detail rows nothing was inserted and the
                    // marker row stays on the sheet.
                    objSheet.Rows[intDataRowStart, oMissing].Delete(Excel.XlDeleteShiftDirection.xlShiftUp);
                }

                //using company profile to update all values
                objCmd = new MySqlCommand("select * from owner where owner_id=@owner_id", MysqlClass.Connection);
                // Var.gstrOwnerID picks the company profile whose name, address, mobile and tel
                // replace the company markers.
                objCmd.Parameters.AddWithValue("@owner_id", Var.gstrOwnerID);
                objRs = objCmd.ExecuteReader();

                if (objRs.Read())
                {
                    // Each call replaces one marker across the whole sheet. If there is no owner
                    // row, the company markers stay as they are.
                    RepalceAllStrOnExcel(objSheet, FIELD_COMPANY_NAME, objRs["owner_name"].ToString(), true);
                    RepalceAllStrOnExcel(objSheet, FIELD_COMPANY_ADDRESS, objRs["address"].ToString(), true);
                    RepalceAllStrOnExcel(objSheet, FIELD_COMPANY_MOBILE, objRs["mobile"].ToString(), true);
                    RepalceAllStrOnExcel(objSheet, FIELD_COMPANY_TEL, objRs["tel"].ToString(), true);

                }

                //Release the connection
                if (objRs != null)
                {
                    if (!objRs.IsClosed)
                    {
                        objRs.Close();
                    }

                    objRs = null;
                }


                // Stays null if the order header is not found, and is then bound as the supplier
                // id of the address query.
                strCustomerID = null;

                //Display po header information
                objCmd = new MySqlCommand(@"select po.*, customer_supplier.cs_name as supplier_name, DATE_FORMAT(po.voucher_date,'%Y-%m-%d') as voucher_date_new , DATE_FORMAT(po.ship_date,'%Y-%m-%d') as ship_date_new , ROUND(po.total_qty," + Var.gSysParas.QtyDecimalPlaces + @") as total_qty_new, 
	ROUND(po.total_amount," + Var.gSysParas.AmountDecimalPlaces + @") as total_amount_new, 
	ROUND(po.total_amount_after_discount," + Var.gSysParas.AmountDecimalPlaces + @") as total_amount_after_discount_new, 
	ROUND(po.deposit," + Var.gSysParas.AmountDecimalPlaces + @") as deposit_new, 
	table_created_by.fullname as name_created_by, buyer_table.fullname as buyer_name 
	 from po 
	  left join customer_supplier on customer_supplier.row_id=po.supplier_id 
	  left join user as table_created_by on table_created_by.user_id=po.created_by 
	left join user as buyer_table on buyer_table.user_id=po.buyer_id 
	where po.poid=@poid", MysqlClass.Connection);
                objCmd.Parameters.AddWithValue("@poid", strPOID);
                objRs = objCmd.ExecuteReader();

                if (objRs.Read())
                {
                    // The supplier id of the order is kept for the address lookup that runs after
                    // this reader is closed.
                    strCustomerID = objRs["supplier_id"].ToString();
                    RepalceAllStrOnExcel(objSheet, FIELD_SUPPLIER_NAME, objRs["supplier_name"].ToString(), false);
                    RepalceAllStrOnExcel(objSheet, FIELD_VOUCHER_NO, objRs["voucher_no"].ToString(), false);
                    RepalceAllStrOnExcel(objSheet, FIELD_VOUCHER_DATE, objRs["voucher_date_new"].ToString(), false);
                    RepalceAllStrOnExcel(objSheet, FIELD_SHIP_DATE, objRs["ship_date_new"].ToString(), false);
                    RepalceAllStrOnExcel(objSheet, FIELD_BUYER, objRs["buyer_name"].ToString(), true);


                    RepalceAllStrOnExcel(objSheet, FIELD_TOTAL_QTY, objRs["total_qty_new"].ToString(), false);
                    // Users without cost rights get "0" for both totals and a blank deposit.
                    if (Var.gUser.ViewCost == 1 || Var.gUser.IsAdmin == 1)
                    {
                        RepalceAllStrOnExcel(objSheet, FIELD_TOTAL_AMOUNT_DIS, objRs["total_amount_after_discount_new"].ToString(), false);
                        RepalceAllStrOnExcel(objSheet, FIELD_TOTAL_AMOUNT, objRs["total_amount_new"].ToString(), false);
                        RepalceAllStrOnExcel(objSheet, FIELD_DEPOSIT, objRs["deposit_new"].ToString(), false);
                    }
                    else
                    {
                        RepalceAllStrOnExcel(objSheet, FIELD_TOTAL_AMOUNT_DIS, "0", false);
                        RepalceAllStrOnExcel(objSheet, FIELD_TOTAL_AMOUNT, "0", false);
                        RepalceAllStrOnExcel(objSheet, FIELD_DEPOSIT, "", false);
                    }

                    // The value is rounded again to the amount precision before it is turned into
                    // words. Users without cost rights get a blank.
                    if (Var.gUser.ViewCost == 1 || Var.gUser.IsAdmin == 1)
                    {
                        // The total comes back from the query as text and is parsed with
                        // decimal.Parse. An empty total would throw, and then the catch shows the
                        // message before the workbook is saved.
                        decimal decAmountIW = Math.Round(decimal.Parse(objRs["total_amount_new"].ToString()), Var.gSysParas.AmountDecimalPlaces);

                        RepalceAllStrOnExcel(objSheet, FIELD_AMOUNT_IN_WORDS, PblFunction.AmountInWords(decAmountIW), false);
                    }
                    else
                    {
                        RepalceAllStrOnExcel(objSheet, FIELD_AMOUNT_IN_WORDS, "", false);
                    }
                    // The creator name and description are trimmed before they replace their
                    // markers.
                    RepalceAllStrOnExcel(objSheet, FIELD_CREATED_BY, objRs["name_created_by"].ToString().Trim(), false);
                    RepalceAllStrOnExcel(objSheet, FIELD_DESC, objRs["description"].ToString().Trim(), false);
                }


                //Release the connection
                if (objRs != null)
                {
                    // The header reader is closed before the address query runs on the same
                    // connection.
                    if (!objRs.IsClosed)
                    {
                        objRs.Close();
                    }

                    objRs = null;
                }


                // Sorting by is_default descending and keeping one row picks the default address
                // when there is one, and otherwise an arbitrary address of that supplier.
                objCmd = new MySqlCommand("select * from customer_supplier_addr " +
                    " where customer_supplier_id=@customer_supplier_id order by is_default desc limit 0,1", MysqlClass.Connection);
                objCmd.Parameters.AddWithValue("@customer_supplier_id", strCustomerID);
                objRs = objCmd.ExecuteReader();
                if (objRs.Read())
                {
                    RepalceAllStrOnExcel(objSheet, FIELD_SUPPLIER_CONTACT, objRs["contact"].ToString(), false);
                    RepalceAllStrOnExcel(objSheet, FIELD_SUPPLIER_MOBILE, objRs["mobile"].ToString(), false);
                    RepalceAllStrOnExcel(objSheet, FIELD_SUPPLIER_TEL, objRs["tel"].ToString(), false);
                }
                else
                {
                    // With no address row, the contact markers are replaced with blanks so no
                    // marker text is printed.
                    RepalceAllStrOnExcel(objSheet, FIELD_SUPPLIER_CONTACT, "", false);
                    RepalceAllStrOnExcel(objSheet, FIELD_SUPPLIER_MOBILE, "", false);
                    RepalceAllStrOnExcel(objSheet, FIELD_SUPPLIER_TEL, "", false);
                }
                //Release the connection
                if (objRs != null)
                {
                    if (!objRs.IsClosed)
                    {
                        objRs.Close();
                    }

                    objRs = null;
                }


                // The workbook is saved before printing or showing, so the temp copy or the chosen
                // file holds the filled order even though print type values other than 1 to 3 do
                // nothing more.
                objBook.Save();    //Save temp workbook
                switch (intPrintType)
                {
                    case 2:
                        // Excel has to be visible for its built-in print preview dialog to appear
                        // to the user.
                        objApp.Visible = true;
                        objApp.Dialogs[Excel.XlBuiltInDialog.xlDialogPrintPreview].Show(Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);  //Invoke build in print preview dialog in excel
                        break;
                    case 1://Print
                        // The printer name is read from the "po" section; an empty value prints to
                        // Excel's current printer.
                        strPrinterName = Var.giniLocalConfig.ReadString("active_printer", "po", "");
                        if (strPrinterName.Length > 0)
                        {
                            // The fifth PrintOut argument is ActivePrinter, so only the target
                            // printer is chosen here and the other options stay at Excel's
                            // defaults.
                            objBook.PrintOut(Type.Missing, Type.Missing, Type.Missing, Type.Missing, strPrinterName, Type.Missing, Type.Missing, Type.Missing);
                        }
                        else
                        {
                            objBook.PrintOut(Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
                        }
                        break;
                    case 3://Open excel
                        // Only visibility changes; the finally block then leaves this instance
                        // running for the user.
                        objApp.Visible = true;  //show up excel 
                        break;
                }
            }
            catch (System.Exception e)
            {

                // The error is only shown to the user; control then goes through the finally block
                // and the method still returns true.
                MessageBox.Show(e.Message);
            }
            finally
            {
                // Closes a reader left open when an exception stopped one of the queries part way.
                if (objRs != null)
                {
                    if (!objRs.IsClosed)
                    {
                        objRs.Close();
                    }
                    objRs = null;
                }


                // For preview and open, a visible Excel stays running, and the user closes it.
                // In every other case the sheet is released and the Excel process ends.
                if ((intPrintType == 3 || intPrintType == 2) && objApp != null && objApp.Visible)
                {

                }
                else
                {

                    if (objSheet != null)
                    {
                        // Releasing the sheet's COM reference first lets the Excel instance be
                        // shut down below.
                        Marshal.ReleaseComObject(objSheet);
                        objSheet = null;
                    }

                    if (objApp != null)
                    {
                        // Runs on every path where Excel was not left visible for preview or open,
                        // including an exception before preview or open made it visible.
                        KillProcess(objApp);
                    }


                }
            }



            // Reached after success and after a caught exception alike; only a missing template
            // copy returns false.
            return true;
        }
    }
}
