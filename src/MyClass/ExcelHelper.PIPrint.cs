/*
 * Fills a purchase voucher from an Excel template and prints it or shows a print preview. PrintPI
 * copies the template, opens it through Excel interop and finds the detail row whose cells hold
 * placeholder field names. For each stock_io line of the voucher it inserts a copy of that row
 * above the template row and overwrites the copy's placeholders with the line's values; the
 * template row is pushed down each time and deleted at the end. Header and footer placeholders
 * anywhere on the sheet are then replaced with owner, voucher and supplier-address data from three
 * more queries, one reader at a time on the shared MysqlClass.Connection. Amount and price values
 * are filled only for users whose ViewCost or IsAdmin equals 1; other users get blanks or zeros.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;

using System.Runtime.InteropServices;
using Excel = Microsoft.Office.Interop.Excel;

using MySql.Data.MySqlClient;


namespace seltalor.MyClass
{
    partial class ExcelHelper
    {


        /// <summary>
        /// strPIID must be integer text because it is parsed as a long; anything else throws and
        /// ends up in the catch block. blnIsPreview chooses the preview dialog over direct
        /// printing. blnIsReturn puts a minus sign on quantities and amounts and can retitle the
        /// sheet. The method returns false only when the template copy cannot be made.
        /// </summary>
        public static bool PrintPI(string strPIID, bool blnIsPreview, bool blnIsReturn)
        {
            Excel.Application app = null;
            Excel.Workbook wb = null;
            Excel.Worksheet sheet = null;
            object objMissing = System.Reflection.Missing.Value;
            MySqlDataReader reader = null;
            MySqlCommand cmd;

            int i, j;
            int nDataStartRow = 0;
            int nEndRow, nEndCol;
            // Its starting value is not used. It is overwritten later with the row number of the
            // title cell, and only when blnIsReturn is set.
            int nDetailRows = 3;
            // Becomes true once at least one detail row has been inserted. Only then is the
            // leftover template row deleted below the filled rows.
            bool blnChanged = false;
            bool blnMultiPage = false;
            string strColLetter;
            string strTemp = "";
            string strValue;

            // Stays null when no pi row is found, so the supplier-address query then binds a null
            // id and fills blanks.
            string strSupplierID = null;

            try
            {

                // A null result ends the method with false before any Excel instance or reader is
                // created. Nothing needs cleanup on that path.
                string strTemplate = GetNewTempalteFile("warehouse_receipt.xlsx");

                if (strTemplate == null)
                {
                    return false;

                }

                app = new Excel.Application();
                wb = app.Workbooks.Open(strTemplate);
                sheet = (Excel.Worksheet)wb.Sheets[1];


                // UsedRange need not start at row 1 or column A, so the last index is the first
                // index minus one plus the count. For example, a used range starting at row 2 with
                // 10 rows gives nEndRow 11.
                nEndRow = sheet.UsedRange.Row - 1 + sheet.UsedRange.Rows.Count;
                nEndCol = sheet.UsedRange.Column - 1 + sheet.UsedRange.Columns.Count;


                // 寻找表头行
                nDataStartRow = GetStartRowNoOfDataGrid(sheet, nEndRow, nEndCol, FIELD_GOODS_NAME);

                // j counts the detail lines written so far, starting at 1 for the first one. It
                // supplies the serial number and drives the page breaks.
                j = 0;
                UpdateUDFTitle(sheet);

                MysqlClass.CloseCnn();
                // Parsing to long and formatting back keeps only plain digits with an optional
                // sign, so "007" becomes "7". Only that numeric text is concatenated into the
                // count query, while the later queries bind the values as parameters instead.
                string strPIIDNum = long.Parse(strPIID, NumberStyles.Integer, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
                string strOwnerIDNum = long.Parse(Var.gstrOwnerID, NumberStyles.Integer, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
                // Uses the same voucher, voucher-type (12 or 13) and owner filter as the detail
                // query below, so the count matches the number of lines that will be written.
                int nRows = int.Parse(MysqlClass.GetOneFieldValue("select count(*) as total from stock_io " +
                                                                    " where voucher_id=" + strPIIDNum + " and " +
                                                                    " (voucher_type_id=12" +
                                                                    " or voucher_type_id=13)" +
                                                                    " and owner_id=" + strOwnerIDNum));

                // The default of 9 applies when the local config has no such key in the "pi"
                // section.
                int nRowsPerPage = Var.giniLocalConfig.ReadInt("print_rows_of_goods_each_page", "pi", 9);

                if (nRows > nRowsPerPage)
                {
                    blnMultiPage = true;
                }
                else
                {
                    blnMultiPage = false;
                }


                // read data
                cmd = new MySqlCommand("select stock_io.*, ROUND(abs(stock_io.qty)," + Var.gSysParas.QtyDecimalPlaces + ") as qty_abs,  " +
                            " ROUND(abs(stock_io.price_after_discount)," + Var.gSysParas.PriceDecimalPlaces + ") as price_after_discount_new,  " +
                            " ROUND(abs(stock_io.amount)," + Var.gSysParas.AmountDecimalPlaces + ") as amount_new,  " +
                            " unit.unit_name, " +
                            " goods.goods_code,goods.spec,brand.brand_name,goods.model,goods.goods_name, " +
                            " goods.udf1 as goods_udf1,goods.udf2 as goods_udf2,goods.udf3 as goods_udf3,goods.udf4 as goods_udf4,goods.udf5 as goods_udf5, " +
                            " goods.barcode,goods.spec,goods_category.category_name, warehouse.warehouse_name,goods_initial.location " +
                            " from stock_io " +
                            " inner join goods on goods.goods_id=stock_io.goods_id " +
                            " left join unit on unit.unit_id=stock_io.unit_id " +
                            " left join brand on brand.brand_id=goods.brand_id " +
                            " left join goods_category on goods_category.category_id=goods.category_id " +
                            " left join warehouse on warehouse.warehouse_id=stock_io.warehouse_id " +
                            " left join goods_initial on goods_initial.goods_id=stock_io.goods_id and goods_initial.warehouse_id=stock_io.warehouse_id " +
                            " where stock_io.voucher_id=@voucher_id" +
                            " and (stock_io.voucher_type_id=12" +
                            " or stock_io.voucher_type_id=13)" +
                            " and stock_io.owner_id=@owner_id" +
                            " order by row_id asc ",
                            MysqlClass.Connection);
                // Binds the original strPIID string rather than the normalised strPIIDNum used in
                // the count query.
                cmd.Parameters.AddWithValue("@voucher_id", strPIID);
                cmd.Parameters.AddWithValue("@owner_id", Var.gstrOwnerID);
                reader = cmd.ExecuteReader();

                blnChanged = false;
                while (reader.Read())
                {
                    j++;

                    // The row at nDataStartRow is the template row. Copy followed by Insert places
                    // a duplicate at nDataStartRow and shifts the template down by one. The loop
                    // then fills the duplicate, which keeps the template row's formatting.
                    Excel.Range targetRange = sheet.Range["A" + nDataStartRow.ToString(), Type.Missing].EntireRow;
                    targetRange.Insert(Excel.XlInsertShiftDirection.xlShiftDown, targetRange.Copy());
                    if (!blnChanged)
                    {
                        blnChanged = true;
                    }

                    // Scans every column up to the template's last used column. Placeholders
                    // beyond nEndCol are never seen.
                    for (i = 1; i <= nEndCol; i++)
                    {

                        strColLetter = NumberToExcelColLetter(i);


                        // Hidden columns are skipped, so any placeholder text in them stays in the
                        // inserted row.
                        if (sheet.Range[strColLetter + ":" + strColLetter, objMissing].EntireColumn.Hidden == true)
                        {
                            continue;
                        }

                        // Value2 is null for empty cells. Reading it only when it is non-null
                        // avoids calling ToString on null.
                        if (sheet.Cells[nDataStartRow, i].Value2 != null)
                        {
                            strValue = sheet.Cells[nDataStartRow, i].Value2.ToString().Trim();
                        }
                        else
                        {
                            strValue = null;
                        }

                        // Cell text is compared exactly with each FIELD_ constant after trimming.
                        // Text that matches none of them is left as copied from the template.
                        if (strValue != null && strValue.Length > 0)
                        {

                            // replace the values of columns

                            // No.
                            if (strValue.Equals(FIELD_SN))
                            {
                                // Writes the 1-based position of the line within the voucher, not
                                // the stored row_id.
                                sheet.Cells[nDataStartRow, i].Value2 = j.ToString();

                            }
                            else if (strValue.Equals(FIELD_GOODS_CODE))
                            {
                                sheet.Cells[nDataStartRow, i].Value2 = reader["goods_code"].ToString();
                            }
                            else if (strValue.Equals(FIELD_BARCODE))
                            {
                                sheet.Cells[nDataStartRow, i].Value2 = reader["barcode"].ToString();
                            }
                            else if (strValue.Equals(FIELD_BRAND))
                            {
                                sheet.Cells[nDataStartRow, i].Value2 = reader["brand_name"].ToString();
                            }
                            else if (strValue.Equals(FIELD_GOODS_NAME))
                            {
                                sheet.Cells[nDataStartRow, i].Value2 = reader["goods_name"].ToString();
                            }
                            else if (strValue.Equals(FIELD_MODEL))
                            {
                                sheet.Cells[nDataStartRow, i].Value2 = reader["model"].ToString();
                            }
                            else if (strValue.Equals(FIELD_SPEC))
                            {
                                sheet.Cells[nDataStartRow, i].Value2 = reader["spec"].ToString();
                            }
                            else if (strValue.Equals(FIELD_CATEGORY))
                            {
                                sheet.Cells[nDataStartRow, i].Value2 = reader["category_name"].ToString();
                            }
                            else if (strValue.Equals(FIELD_WAREHOUSE))
                            {
                                sheet.Cells[nDataStartRow, i].Value2 = reader["warehouse_name"].ToString();
                            }
                            else if (strValue.Equals(FIELD_UNIT))
                            {
                                sheet.Cells[nDataStartRow, i].Value2 = reader["unit_name"].ToString();
                            }
                            else if (strValue.Equals(FIELD_QTY))
                            {
                                // qty_abs is the absolute quantity rounded in SQL. The sign shown
                                // on paper therefore depends only on blnIsReturn, whatever sign is
                                // stored in stock_io.
                                strTemp = reader["qty_abs"].ToString();
                                if(blnIsReturn)
                                {
                                    strTemp = "-" + strTemp;
                                }
                                sheet.Cells[nDataStartRow, i].Value2 = strTemp;
                            }
                            else if (strValue.Equals(FIELD_UNIT_PRICE))
                            {
                                // Users without cost rights get an empty cell instead of the
                                // price, so no price appears on their printout.
                                if(Var.gUser.ViewCost==1 || Var.gUser.IsAdmin == 1)
                                {
                                    strTemp = reader["price_after_discount_new"].ToString();
                                }
                                else
                                {
                                    strTemp = "";
                                }
                                sheet.Cells[nDataStartRow, i].Value2 = strTemp;
                            }
                            else if (strValue.Equals(FIELD_AMOUNT))
                            {

                                // The amount is taken as an absolute value in SQL and gets a minus
                                // sign only for returns, in the same way as the quantity.
                                if (Var.gUser.ViewCost == 1 || Var.gUser.IsAdmin == 1)
                                {
                                    strTemp = reader["amount_new"].ToString();
                                    if (blnIsReturn)
                                    {
                                        
                                        strTemp = "-" + strTemp;
                                    }
                                }
                                else
                                {
                                    strTemp = "";
                                }
                                sheet.Cells[nDataStartRow, i].Value2 = strTemp;
                            }
                            else if (strValue.Equals(FIELD_GOODS_LOCATION))
                            {
                                sheet.Cells[nDataStartRow, i].Value2 = reader["location"].ToString();
                            }
                            else if (strValue.Equals(FIELD_REMARK))
                            {
                                sheet.Cells[nDataStartRow, i].Value2 = reader["remark"].ToString();
                            }

                            else if (strValue.Equals(FIELD_LENGTH))
                            {
                                sheet.Cells[nDataStartRow, i].Value2 = reader["length"].ToString();
                            }

                            else if (strValue.Equals(FIELD_WIDTH))
                            {
                                sheet.Cells[nDataStartRow, i].Value2 = reader["width"].ToString();
                            }

                            else if (strValue.Equals(FIELD_HEIGHT))
                            {
                                sheet.Cells[nDataStartRow, i].Value2 = reader["height"].ToString();
                            }

                            else if (strValue.Equals(FIELD_UDF1))
                            {
                                sheet.Cells[nDataStartRow, i].Value2 = reader["goods_udf1"].ToString();
                            }
                            else if (strValue.Equals(FIELD_UDF2))
                            {
                                sheet.Cells[nDataStartRow, i].Value2 = reader["goods_udf2"].ToString();
                            }
                            else if (strValue.Equals(FIELD_UDF3))
                            {
                                sheet.Cells[nDataStartRow, i].Value2 = reader["goods_udf3"].ToString();
                            }
                            else if (strValue.Equals(FIELD_UDF4))
                            {
                                sheet.Cells[nDataStartRow, i].Value2 = reader["goods_udf4"].ToString();
                            }
                            else if (strValue.Equals(FIELD_UDF5))
                            {
                                sheet.Cells[nDataStartRow, i].Value2 = reader["goods_udf5"].ToString();
                            }


                        }

                    }

                    // Adjusts the height of the row just filled, after all of its cells have their
                    // final text.
                    SetAutoRowHeight(sheet, nDataStartRow);

                    // The break is added above the row after the current line. For example, with 9
                    // per page, j = 9 puts the break right under the ninth filled line.
                    if (blnMultiPage && j % nRowsPerPage == 0)
                    {
                        sheet.HPageBreaks.Add(sheet.Range["A" + (nDataStartRow + 1).ToString(), objMissing]);
                    }


                    // Moves the index back onto the template row, which the insert pushed one row
                    // down. The next iteration copies it again from there.
                    nDataStartRow++;

                }

                if (reader != null)
                {
                    if (!reader.IsClosed)
                    {
                        reader.Close();
                    }

                    reader = null;
                }



                if (blnChanged)
                {
                    // Removes the template row, which now sits right under the last filled line.
                    // With zero lines, blnChanged stays false and the template row keeps its
                    // placeholders.
                    sheet.Rows[nDataStartRow, objMissing].Delete(Excel.XlDeleteShiftDirection.xlShiftUp);
                }


                // replace String in the last of the worksheet
                cmd = new MySqlCommand("select * from owner where " +
                                            " owner_id=@owner_id",
                                            MysqlClass.Connection);
                cmd.Parameters.AddWithValue("@owner_id", Var.gstrOwnerID);
                reader = cmd.ExecuteReader();
                // Replaces company placeholders anywhere on the sheet. If no owner row matches,
                // those placeholders stay as they are.
                if (reader.Read())
                {
                    RepalceAllStrOnExcel(sheet, FIELD_COMPANY_NAME, reader["owner_name"].ToString(), false);
                    RepalceAllStrOnExcel(sheet, FIELD_COMPANY_ADDRESS, reader["address"].ToString(), false);
                    RepalceAllStrOnExcel(sheet, FIELD_COMPANY_MOBILE, reader["mobile"].ToString(), false);
                    RepalceAllStrOnExcel(sheet, FIELD_COMPANY_TEL, reader["tel"].ToString(), false);
                }

                if (reader != null)
                {
                    if (!reader.IsClosed)
                    {
                        reader.Close();
                    }

                    reader = null;
                }


                // this_debt is worked out in SQL as the discounted total minus this payment,
                // rounded to the amount decimal places. For example, 500.00 − 200.00 gives 300.00.
                cmd = new MySqlCommand("select pi.*,customer_supplier.cs_name as supplier_name, " +
                                            " DATE_FORMAT(pi.voucher_date,'%Y-%m-%d') as voucher_date_new ," +
                                            " ROUND(pi.total_qty," + Var.gSysParas.QtyDecimalPlaces + ") as total_qty_new,  " +
                                            " ROUND(pi.total_amount," + Var.gSysParas.AmountDecimalPlaces + ") as total_amount_new,  " +
                                            " ROUND(pi.total_amount_after_discount," + Var.gSysParas.AmountDecimalPlaces + ") as total_amount_after_discount_new,  " +
                                            " ROUND(pi.this_payment," + Var.gSysParas.AmountDecimalPlaces + ") as this_payment_new,  " +
                                            " ROUND(total_amount_after_discount-this_payment," + Var.gSysParas.AmountDecimalPlaces + ") as this_debt,  " +
                                            " table_created_by.fullname as name_created_by " +
                                            " from pi " +
                                            " left join customer_supplier on customer_supplier.row_id=pi.supplier_id " +
                                            " left join user as table_created_by on table_created_by.user_id=pi.created_by " +
                                            " where pi.piid=@piid",
                                            MysqlClass.Connection);
                cmd.Parameters.AddWithValue("@piid", strPIID);
                reader = cmd.ExecuteReader();
                if (reader.Read())
                {
                    // supplier(seller)
                    strSupplierID = reader["supplier_id"].ToString();
                    // The supplier id is kept for the address query further down, which runs after
                    // this reader is closed.
                    RepalceAllStrOnExcel(sheet, FIELD_SUPPLIER_NAME, reader["supplier_name"].ToString(), false);

                    // order no
                    RepalceAllStrOnExcel(sheet, FIELD_VOUCHER_NO, reader["voucher_no"].ToString(), false);

                    // date
                    RepalceAllStrOnExcel(sheet, FIELD_VOUCHER_DATE, reader["voucher_date_new"].ToString(), false);

                    // total qty
                    RepalceAllStrOnExcel(sheet, FIELD_TOTAL_QTY, reader["total_qty_new"].ToString(), false);

                    // Users with cost rights see the real totals. Other users get "0" for both
                    // totals and blanks for payment and debt.
                    if (Var.gUser.ViewCost == 1 || Var.gUser.IsAdmin == 1)
                    {
                        // total amount
                        RepalceAllStrOnExcel(sheet, FIELD_TOTAL_AMOUNT_DIS, reader["total_amount_after_discount_new"].ToString(), false);
                        RepalceAllStrOnExcel(sheet, FIELD_TOTAL_AMOUNT, reader["total_amount_new"].ToString(), false);

                        //total payment amount
                        RepalceAllStrOnExcel(sheet, FIELD_THIS_PAYMENT, reader["this_payment_new"].ToString(), false);

                        // this debt
                        RepalceAllStrOnExcel(sheet, FIELD_THIS_DEBT, reader["this_debt"].ToString(), false);
                    }
                    else
                    {

                        RepalceAllStrOnExcel(sheet, FIELD_TOTAL_AMOUNT_DIS, "0", false);
                        RepalceAllStrOnExcel(sheet, FIELD_TOTAL_AMOUNT, "0", false);
                        RepalceAllStrOnExcel(sheet, FIELD_THIS_PAYMENT, "", false);

                        // this debt
                        RepalceAllStrOnExcel(sheet, FIELD_THIS_DEBT, "", false);
                    }



                    // For users with cost rights the amount in words is built from total_amount,
                    // even though the printed amount may be the discounted one; other users get a
                    // blank. decimal.Parse uses the current culture.
                    if (Var.gUser.ViewCost == 1 || Var.gUser.IsAdmin == 1)
                    {
                        // The total is rounded again to AmountDecimalPlaces before being turned
                        // into words, so the words match the printed precision.
                        decimal dInWords = Math.Round(decimal.Parse(reader["total_amount_new"].ToString()), Var.gSysParas.AmountDecimalPlaces);
                        RepalceAllStrOnExcel(sheet, FIELD_AMOUNT_IN_WORDS, PblFunction.AmountInWords(dInWords), false);
                    }
                    else
                    {
                        RepalceAllStrOnExcel(sheet, FIELD_AMOUNT_IN_WORDS, "", false);
                    }

                    // created by
                    RepalceAllStrOnExcel(sheet, FIELD_CREATED_BY, reader["name_created_by"].ToString().Trim(), false);

                    // remark/description
                    RepalceAllStrOnExcel(sheet, FIELD_DESC, reader["description"].ToString().Trim(), false);
                    
                }

                // close reader and replace txt
                if (reader != null)
                {
                    if (!reader.IsClosed)
                    {
                        reader.Close();
                    }

                    reader = null;
                }

                // Only returns are retitled. Otherwise the template's own title stays as it is.
                if (blnIsReturn)
                {
                    // retitle as purchase return
                    nDetailRows = Var.giniLocalConfig.ReadInt("print_template_title_row_no", "pi", 3);
                    // A configured value of -1 turns retitling off. The default is row 3.
                    if (nDetailRows != -1)
                    {
                        // The title is overwritten only when column A of that row has content and
                        // column K of that row is empty.
                        if (sheet.Cells[nDetailRows, 1].Value2 != null && sheet.Cells[nDetailRows, 11].Value2 == null)
                        {
                            sheet.Cells[nDetailRows, 1].Value2 = "采购退货单";

                        }
                    }
                }

                    // supplier detail
                    cmd = new MySqlCommand("select * from customer_supplier_addr " +
                                            " where customer_supplier_id=@supplier_id" +
                                            " order by is_default desc limit 0,1",
                                            MysqlClass.Connection);
                // Orders by is_default descending and takes one row, so the default address wins
                // and otherwise any single address is used.
                cmd.Parameters.AddWithValue("@supplier_id", strSupplierID);
                reader = cmd.ExecuteReader();
                // When the supplier has no address row, the three supplier placeholders are
                // cleared rather than left showing.
                if (reader.Read())
                {
                    RepalceAllStrOnExcel(sheet, FIELD_SUPPLIER_CONTACT, reader["contact"].ToString(), false);
                    RepalceAllStrOnExcel(sheet, FIELD_SUPPLIER_MOBILE, reader["mobile"].ToString(), false);
                    RepalceAllStrOnExcel(sheet, FIELD_SUPPLIER_TEL, reader["tel"].ToString(), false);

                }
                else
                {
                    RepalceAllStrOnExcel(sheet, FIELD_SUPPLIER_CONTACT, "", false);
                    RepalceAllStrOnExcel(sheet, FIELD_SUPPLIER_MOBILE, "", false);
                    RepalceAllStrOnExcel(sheet, FIELD_SUPPLIER_TEL, "", false);
                }

                // close reader and replace txt
                if (reader != null)
                {
                    if (!reader.IsClosed)
                    {
                        reader.Close();
                    }

                    reader = null;
                }

                // save end
                wb.Save();

                // print
                if (blnIsPreview)
                {
                    // The Excel window must be visible before the modal print-preview dialog can
                    // be shown to the user.
                    app.Visible = true;


                    // Dialog.Show takes thirty optional arguments. All of them are passed as
                    // Missing, so the dialog opens with its defaults.
                    app.Dialogs[Excel.XlBuiltInDialog.xlDialogPrintPreview].Show(
                                      Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                                      Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                                      Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                                      Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                                      Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                                      Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                                      Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                                      Type.Missing, Type.Missing
                                  );
                }
                else
                {
                    // Reads the printer name from the "pi" section of the local config. An empty
                    // value falls through to Excel's default printer.
                    strTemp = Var.giniLocalConfig.ReadString("active_printer", "pi", "");

                    if (strTemp.Length > 0)
                    {
                        // The fifth PrintOut argument is the active printer, so only that position
                        // carries the configured name.
                        wb.PrintOut(Type.Missing,
                                 Type.Missing, Type.Missing, Type.Missing,
                                 strTemp,
                                 Type.Missing, Type.Missing, Type.Missing);
                    }
                    else
                    {
                        wb.PrintOut(Type.Missing,
                                 Type.Missing, Type.Missing, Type.Missing,
                                 Type.Missing,
                                 Type.Missing, Type.Missing, Type.Missing);
                    }

                }

            }
            catch (Exception ex)
            {
                // Any failure, including a non-numeric voucher id or a database error, is shown to
                // the user. Execution then goes through finally and reaches the final return.
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // Closes a reader left open when an exception interrupted the queries above.
                if (reader != null)
                {
                    if (!reader.IsClosed)
                    {
                        reader.Close();
                    }

                    reader = null;
                }


                // Preview keeps a visible Excel instance alive. Otherwise the sheet's COM reference
                // is released before the Excel process is ended.
                if (!blnIsPreview || (app != null && !app.Visible))
                {
                    // kill this process of excel
                    if (sheet != null)
                    {
                        // The sheet's COM reference is released before KillProcess is given the
                        // application object.
                        Marshal.ReleaseComObject(sheet);
                        sheet = null;
                    }

                    if (app != null)
                    {
                        KillProcess(app);
                    }

                }



            }


            // Reached both after success and after a caught exception, so true does not by itself
            // mean the voucher was printed.
            return true;
        }


    }
}
