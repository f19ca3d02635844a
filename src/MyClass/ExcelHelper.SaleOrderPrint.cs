/*
 * Fills a sales order print template in Excel with data from the database, then previews or prints
 * it. PrintSaleOrder opens a fresh copy of the template and finds the detail row that holds field
 * placeholders. For each detail record of the order, it inserts a copy of that row, replaces the
 * copy's placeholders with the record's values, and adds page breaks after every configured number
 * of rows. It then replaces company, customer and order-total placeholders anywhere on the sheet
 * through RepalceAllStrOnExcel. Finally it saves the copy and hands it to Excel's print preview or
 * to a printer.
 */
using MySql.Data.MySqlClient;
using System;
using System.Linq;
using System.Windows;
using Microsoft.Office.Interop.Excel;

using System.Runtime.InteropServices; //fro excel marshal
using System.Printing;
using System.Windows.Interop;

using System.Reflection;

namespace seltalor.MyClass
{
    partial class ExcelHelper
    {
        public static bool PrintSaleOrder(string strOrderID, bool blnIsPreview)
        {

            Microsoft.Office.Interop.Excel.Application excel = null;
            Workbook wordBook = null;
            Worksheet wordSheet = null;
            Microsoft.Office.Interop.Excel.Range wordCellRange;
            // Passed for optional COM arguments that are left unset.
            object Nothing = Missing.Value;

            MySqlDataReader readerSoDetail = null;

            // Counts the detail records read so far, starting at 1 for the first record. It
            // supplies the serial number for FIELD_SN and decides where page breaks go.
            int intRowCount = 0;
            // t and t2 hold the last used row and column of the sheet; g walks the columns of each
            // inserted row.
            int t, t2, g;

            // The sheet row being filled. It starts at the detail template row and moves down one
            // row per record.
            int intRowIndex;
            int intDetailTopRowIndex = 0;

            
            // Set once a row has been inserted, so the leftover template row is deleted only when
            // at least one copy of it exists.
            bool blnHasDelRow = false;
            
            string strFieldName;

            bool blnNeedShowPageSplit = false;

            string strActivePrinterName = "";

            try  //捕获异常
            {
                // The workbook is opened and saved from this copy, so the filled values never
                // reach the template itself.
                string strActiveTemplateFile = ExcelHelper.GetNewTempalteFile("sales_order.xlsx");
                if (strActiveTemplateFile == null)
                {
                    return false;
                }

                excel = new Microsoft.Office.Interop.Excel.Application();
                //打开一个现有的工作簿
                wordBook = excel.Workbooks.Open(strActiveTemplateFile,
                                      Type.Missing,
                                      Type.Missing,
                                      Type.Missing,
                                      Type.Missing,
                                      Type.Missing,
                                      Type.Missing,
                                      Type.Missing,
                                      Type.Missing,
                                      Type.Missing,
                                      Type.Missing,
                                      Type.Missing,
                                      Type.Missing,
                                      Type.Missing,
                                      Type.Missing);

                //选择活动表Sheet1，准备为其赋值。
                wordSheet = excel.Sheets[1];

                // UsedRange may not start at row 1, so its first row is added to its row count.
                // Example: a used range starting at row 2 with 30 rows gives t = 2 - 1 + 30 = 31,
                // the last used row.
                t = wordSheet.UsedRange.Row-1 + wordSheet.UsedRange.Rows.Count;
                t2 = wordSheet.UsedRange.Column - 1 + wordSheet.UsedRange.Columns.Count;
                
                // The search is limited to the used area t by t2, with FIELD_GOODS_NAME as the
                // marker passed in. The row returned is the one that gets copied for each detail
                // record.
                intDetailTopRowIndex = GetStartRowNoOfDataGrid(wordSheet, t, t2, FIELD_GOODS_NAME);
                
                intRowIndex = intDetailTopRowIndex;

                //page information initial
                intRowCount = 0;

                //1. REPLACE VALUE

                MysqlClass.CloseCnn();


                UpdateUDFTitle(wordSheet);

                int intGoodsRowOfEachPage = 0;

                long lngOrderID;
                // When parsing fails, lngOrderID stays 0, so the count query below then counts the
                // rows with soid=0.
                long.TryParse(strOrderID, out lngOrderID);

                // This count only decides whether page breaks are wanted; the detail query below
                // fetches the rows themselves.
                int intRowCountNeedShowPageSplit = Int32.Parse(MysqlClass.GetOneFieldValue("select count(*) as total from so_detail  where soid=" + lngOrderID.ToString()));

                // Rows per printed page, read from the "so" section of the local configuration,
                // defaulting to 9.
                intGoodsRowOfEachPage = Var.giniLocalConfig.ReadInt("print_rows_of_goods_each_page", "so", 9);


                // Example: with 9 rows per page, an order with 9 lines gets no breaks, while one
                // with 10 lines gets breaks.
                if (intRowCountNeedShowPageSplit > intGoodsRowOfEachPage)
                {
                    blnNeedShowPageSplit = true;
                }
                else
                {
                    blnNeedShowPageSplit = false;
                }


                //1.1 DETAIL
                MySqlCommand cmdSoDetail = new MySqlCommand("select so_detail.*, " +
                    "ROUND(so_detail.order_qty," + Var.gSysParas.QtyDecimalPlaces.ToString() +") as order_qty_new, " +
                    "ROUND(abs(so_detail.price_after_discount)," + Var.gSysParas.PriceDecimalPlaces.ToString() +") as price_after_discount_new, " +
                    "ROUND(abs(so_detail.amount)," + Var.gSysParas.AmountDecimalPlaces.ToString() + ") as amount_new, " +
                    "unit.unit_name,   goods.goods_code,goods.spec,brand.brand_name,goods.model,goods.goods_name, goods.udf1 as goods_udf1,goods.udf2 as goods_udf2,goods.udf3 as goods_udf3,goods.udf4 as goods_udf4,goods.udf5 as goods_udf5, goods.barcode,goods.spec,goods_category.category_name, warehouse.warehouse_name," +
                    "goods_initial.location " +
                    "from so_detail  " +
                    "inner join goods on goods.goods_id=so_detail.goods_id " +
                    "left join unit on unit.unit_id=so_detail.unit_id  " +
                    "left join brand on brand.brand_id=goods.brand_id " +
                    "left join goods_category on goods_category.category_id=goods.category_id  " +
                    "left join warehouse on warehouse.warehouse_id=so_detail.warehouse_id " +

                    "left join goods_initial on goods_initial.goods_id=so_detail.goods_id and goods_initial.warehouse_id=so_detail.warehouse_id " +

                    " where so_detail.soid=@soid" +
                    " order by so_detail.row_id asc " ,
                     MysqlClass.Connection);
                // The order id is bound as a parameter here, unlike the count query, which
                // concatenates the parsed number into the SQL text.
                cmdSoDetail.Parameters.AddWithValue("@soid", strOrderID);
                readerSoDetail = cmdSoDetail.ExecuteReader();

     
                
                blnHasDelRow = false;
                                
                // Rows arrive in so_detail.row_id order, so the printed serial numbers follow that
                // order.
                while (readerSoDetail.Read())
                {
                   
                    intRowCount = intRowCount+ 1;

                    // The whole row at intRowIndex is taken, so every column of the template line
                    // is copied, including formatting.
                    wordCellRange = (wordSheet.get_Range("A" + intRowIndex.ToString(), Type.Missing)).EntireRow;
                    // Copy puts the row on the clipboard, and Insert places that copy at
                    // intRowIndex, pushing the original template row down by one. The new copy
                    // still holds the placeholder texts that the column loop replaces.
                    wordCellRange.Insert(Microsoft.Office.Interop.Excel.XlInsertShiftDirection.xlShiftDown, wordCellRange.Copy(Type.Missing));

                    if (blnHasDelRow == false)
                    {
                        blnHasDelRow = true;
                    }


                    // Only columns up to t2 are scanned, so placeholders beyond the used range are
                    // never filled.
                    for (g = 1; g <= t2; g++)
                    {
                        string strExcelColLetter = NumberToExcelColLetter(g);
                        // Placeholders in hidden columns are skipped and keep their text.
                        if (wordSheet.get_Range(strExcelColLetter + ":" + strExcelColLetter, Nothing).EntireColumn.Hidden == false)
                        {
                            
                            
                            // Value2 is null for empty cells; such cells get a null field name and
                            // are skipped below.
                            if (wordSheet.Cells[intRowIndex, g].Value2 != null)
                            {
                                strFieldName = wordSheet.Cells[intRowIndex, g].Value2.ToString().Trim();
                            }
                            else
                            {
                                strFieldName = null;
                            }


                            // Text that matches none of the field constants, such as a fixed
                            // label, is left in the cell unchanged.
                            if (strFieldName != null && strFieldName.Length > 0)
                            {
                                if (strFieldName.Equals(FIELD_SN))
                                {
                                    // Writes the 1-based position of the record in the result, not
                                    // a database value.
                                    wordSheet.Cells[intRowIndex, g].Value2 = intRowCount.ToString();
                                }
                                else if (strFieldName.Equals(FIELD_GOODS_CODE))
                                {
                                    wordSheet.Cells[intRowIndex, g].Value2 = readerSoDetail["goods_code"].ToString();
                                }
                                else if (strFieldName.Equals(FIELD_BARCODE))
                                {
                                    wordSheet.Cells[intRowIndex, g].Value2 = readerSoDetail["barcode"].ToString();
                                }
                                else if (strFieldName.Equals(FIELD_BRAND))
                                {
                                    wordSheet.Cells[intRowIndex, g].Value2 = readerSoDetail["brand_name"].ToString();
                                }
                                else if (strFieldName.Equals(FIELD_GOODS_NAME))
                                {
                                    wordSheet.Cells[intRowIndex, g].Value2 = readerSoDetail["goods_name"].ToString();
                                }
                                else if (strFieldName.Equals(FIELD_MODEL))
                                {
                                    wordSheet.Cells[intRowIndex, g].Value2 = readerSoDetail["model"].ToString();
                                }
                                else if (strFieldName.Equals(FIELD_SPEC))
                                {
                                    wordSheet.Cells[intRowIndex, g].Value2 = readerSoDetail["spec"].ToString();
                                }
                                else if (strFieldName.Equals(FIELD_CATEGORY))
                                {
                                    wordSheet.Cells[intRowIndex, g].Value2 = readerSoDetail["category_name"].ToString();
                                }
                                else if (strFieldName.Equals(FIELD_WAREHOUSE))
                                {
                                    wordSheet.Cells[intRowIndex, g].Value2 = readerSoDetail["warehouse_name"].ToString();
                                }
                                else if (strFieldName.Equals(FIELD_UNIT))
                                {
                                    wordSheet.Cells[intRowIndex, g].Value2 = readerSoDetail["unit_name"].ToString();
                                }
                                else if (strFieldName.Equals(FIELD_QTY))
                                {
                                    // The quantity is already rounded by the query to
                                    // QtyDecimalPlaces.
                                    wordSheet.Cells[intRowIndex, g].Value2 =  readerSoDetail["order_qty_new"].ToString();
                                }
                                else if (strFieldName.Equals(FIELD_UNIT_PRICE))
                                {
                                    // The query takes the absolute value before rounding, so a
                                    // negative price prints without its sign.
                                    wordSheet.Cells[intRowIndex, g].Value2 = readerSoDetail["price_after_discount_new"].ToString();
                                }
                                else if (strFieldName.Equals(FIELD_AMOUNT))
                                {
                                    // As with the price, the amount is printed as an absolute
                                    // value rounded to AmountDecimalPlaces.
                                    wordSheet.Cells[intRowIndex, g].Value2 = readerSoDetail["amount_new"].ToString();
                                }
                                else if (strFieldName.Equals(FIELD_GOODS_LOCATION))
                                {
                                    wordSheet.Cells[intRowIndex, g].Value2 = readerSoDetail["location"].ToString();
                                }
                                else if (strFieldName.Equals(FIELD_REMARK))
                                {
                                    wordSheet.Cells[intRowIndex, g].Value2 = readerSoDetail["remark"].ToString();
                                }
                                else if (strFieldName.Equals(FIELD_LENGTH))
                                {
                                    wordSheet.Cells[intRowIndex, g].Value2 = readerSoDetail["length"].ToString();
                                }
                                else if (strFieldName.Equals(FIELD_WIDTH))
                                {
                                    wordSheet.Cells[intRowIndex, g].Value2 = readerSoDetail["width"].ToString();
                                }
                                else if (strFieldName.Equals(FIELD_HEIGHT))
                                {
                                    wordSheet.Cells[intRowIndex, g].Value2 = readerSoDetail["height"].ToString();
                                }
                                else if (strFieldName.Equals(FIELD_UDF1))
                                {
                                    wordSheet.Cells[intRowIndex, g].Value2 = readerSoDetail["goods_udf1"].ToString();
                                }
                                else if (strFieldName.Equals(FIELD_UDF2))
                                {
                                    wordSheet.Cells[intRowIndex, g].Value2 = readerSoDetail["goods_udf2"].ToString();
                                }
                                else if (strFieldName.Equals(FIELD_UDF3))
                                {
                                    wordSheet.Cells[intRowIndex, g].Value2 = readerSoDetail["goods_udf3"].ToString();
                                }
                                else if (strFieldName.Equals(FIELD_UDF4))
                                {
                                    wordSheet.Cells[intRowIndex, g].Value2 = readerSoDetail["goods_udf4"].ToString();
                                }
                                else if (strFieldName.Equals(FIELD_UDF5))
                                {
                                    wordSheet.Cells[intRowIndex, g].Value2 = readerSoDetail["goods_udf5"].ToString();
                                }
                                
                            }

                        }
                    }

                    // Row height is adjusted after the values are written, so it reflects the
                    // filled text rather than the placeholders.
                    SetAutoRowHeight(wordSheet, intRowIndex);


                   

                    //INSERT PAGE SPLIT
                    if (blnNeedShowPageSplit == true)
                    {
                        // Example: with 9 rows per page and 20 records, breaks are added after the
                        // 9th and 18th records, each placed above the row that follows.
                        if (intRowCount % intGoodsRowOfEachPage == 0)
                        {
                            wordSheet.HPageBreaks.Add(wordSheet.get_Range("A" + (intRowIndex + 1).ToString(), Type.Missing));
                        }
                    }

                    // After this step intRowIndex points at the pushed-down template row, which is
                    // where the next copy is inserted.
                    intRowIndex = intRowIndex + 1;

                }


                // The MySQL connection allows only one open reader, so this reader must be closed
                // before the owner query runs on the same connection.
                if (readerSoDetail != null)
                {
                    if (!readerSoDetail.IsClosed)
                    {
                        readerSoDetail.Close();
                    }
                    readerSoDetail = null;
                }

                if (blnHasDelRow == true)
                {
                    // intRowIndex now points at the original template row, and deleting it leaves
                    // only the filled copies. With no detail records, nothing was inserted and the
                    // placeholder row remains on the sheet.
                    wordSheet.Rows[intRowIndex, Nothing].Delete(Microsoft.Office.Interop.Excel.XlDeleteShiftDirection.xlShiftUp);
                }

               
                
                //owner information
                MySqlCommand cmdOwner = new MySqlCommand("select * from owner where owner_id=@owner_id", MysqlClass.Connection);
                cmdOwner.Parameters.AddWithValue("@owner_id", Var.gstrOwnerID);
                // The same reader variable is reused for each query, and each reader is closed
                // before the next command.
                readerSoDetail = cmdOwner.ExecuteReader();
                // When no owner row matches, the company placeholders keep their text.
                if (readerSoDetail.Read())
                {
                    RepalceAllStrOnExcel(wordSheet, FIELD_COMPANY_NAME, readerSoDetail["owner_name"].ToString(), false);
                    RepalceAllStrOnExcel(wordSheet, FIELD_COMPANY_ADDRESS, readerSoDetail["address"].ToString(), false);
                    RepalceAllStrOnExcel(wordSheet, FIELD_COMPANY_MOBILE, readerSoDetail["mobile"].ToString(), false);
                    RepalceAllStrOnExcel(wordSheet, FIELD_COMPANY_TEL, readerSoDetail["tel"].ToString(), false);
                }

                if (readerSoDetail != null)
                {
                    if (!readerSoDetail.IsClosed)
                    {
                        readerSoDetail.Close();
                    }
                    readerSoDetail = null;
                }

                


                // The left joins keep the order row even when no customer, user or address
                // matches; missing values then print as empty text. Dates are formatted as
                // year-month-day, and totals are rounded with the same decimal settings as the
                // detail lines.
                MySqlCommand cmdSo = new MySqlCommand("select so.*,customer_supplier.cs_name as customer_name,user.fullname as salesman, " +
                    "DATE_FORMAT(so.voucher_date,'%Y-%m-%d') as voucher_date_new , " +
                    "DATE_FORMAT(so.ship_date,'%Y-%m-%d') as ship_date_new , " +
                    "ROUND(so.total_order_qty," + Var.gSysParas.QtyDecimalPlaces.ToString() + ") as total_order_qty_new, " +
                     "ROUND(so.total_amount," + Var.gSysParas.AmountDecimalPlaces.ToString() + ") as total_amount_new, " +
                    "ROUND(so.total_amount_after_discount," + Var.gSysParas.AmountDecimalPlaces.ToString() + ") as total_amount_after_discount_new, " +
                    "ROUND(so.deposit," + Var.gSysParas.AmountDecimalPlaces.ToString() + ") as deposit_new, " +
                    "table_created_by.fullname as name_created_by, " +
                    "customer_supplier_addr.address as addr_new, " +
                    "customer_supplier_addr.contact as contact_new, " +
                    "customer_supplier_addr.mobile as mobile_new, " +
                    "customer_supplier_addr.tel as tel_new " +
                    " from so " +
                    " left join customer_supplier on customer_supplier.row_id=so.customer_id " +
                    " left join user on user.user_id=so.sales_id " +
                    " left join user as table_created_by on table_created_by.user_id=so.created_by " +
                    " left join customer_supplier_addr on customer_supplier_addr.address_id=so.customer_address_id " +
                    " where so.soid=@soid", MysqlClass.Connection);
                cmdSo.Parameters.AddWithValue("@soid", strOrderID);
                readerSoDetail = cmdSo.ExecuteReader();

                // When no order row matches, none of the header or total placeholders are
                // replaced.
                if (readerSoDetail.Read())
                {

                    RepalceAllStrOnExcel(wordSheet, FIELD_CUSTOMER_NAME, readerSoDetail["customer_name"].ToString(), false);
                    RepalceAllStrOnExcel(wordSheet, FIELD_CUSTOMER_ADDRESS, readerSoDetail["addr_new"].ToString(), false);
                    RepalceAllStrOnExcel(wordSheet, FIELD_CUSTOMER_CONTACT, readerSoDetail["contact_new"].ToString(), false);
                    RepalceAllStrOnExcel(wordSheet, FIELD_CUSTOMER_MOBILE, readerSoDetail["mobile_new"].ToString(), false);
                    RepalceAllStrOnExcel(wordSheet, FIELD_CUSTOMER_TEL, readerSoDetail["tel_new"].ToString(), false);

                    RepalceAllStrOnExcel(wordSheet, FIELD_VOUCHER_NO, readerSoDetail["voucher_no"].ToString(), false);
                    RepalceAllStrOnExcel(wordSheet, FIELD_VOUCHER_DATE, readerSoDetail["voucher_date_new"].ToString(), false);
                    RepalceAllStrOnExcel(wordSheet, FIELD_SALESMAN, readerSoDetail["salesman"].ToString(), false);
                    RepalceAllStrOnExcel(wordSheet, FIELD_DELIVERY_DATE, readerSoDetail["ship_date_new"].ToString(), false);

                    RepalceAllStrOnExcel(wordSheet, FIELD_TOTAL_QTY, readerSoDetail["total_order_qty_new"].ToString(), false);

                    RepalceAllStrOnExcel(wordSheet, FIELD_TOTAL_AMOUNT_DIS, readerSoDetail["total_amount_after_discount_new"].ToString(), false);
                    RepalceAllStrOnExcel(wordSheet, FIELD_TOTAL_AMOUNT, readerSoDetail["total_amount_new"].ToString(), false);

                    // The rounded text is parsed back to a decimal and rounded again to
                    // AmountDecimalPlaces. PblFunction.AmountInWords then converts that value to
                    // words, so the words match the printed discounted total.
                    decimal dTotalAmount = Math.Round(Decimal.Parse(readerSoDetail["total_amount_after_discount_new"].ToString()), Var.gSysParas.AmountDecimalPlaces);
                    RepalceAllStrOnExcel(wordSheet, FIELD_AMOUNT_IN_WORDS, PblFunction.AmountInWords(dTotalAmount), false);

                    RepalceAllStrOnExcel(wordSheet, FIELD_DEPOSIT, readerSoDetail["deposit_new"].ToString(), false);

                    readerSoDetail["customer_id"].ToString();

                    RepalceAllStrOnExcel(wordSheet, FIELD_CREATED_BY, readerSoDetail["name_created_by"].ToString().Trim(), false);
                    RepalceAllStrOnExcel(wordSheet, FIELD_DESC, readerSoDetail["description"].ToString().Trim(), false);

                }

                if (readerSoDetail != null)
                {
                    if (!readerSoDetail.IsClosed)
                    {
                        readerSoDetail.Close();
                    }
                    readerSoDetail = null;
                }

                // Writes the filled sheet to the template copy before the preview or printing
                // starts.
                wordBook.Save();

                
                if (blnIsPreview == true)
                {
                    // Excel is made visible before the preview dialog is shown. Because Visible
                    // stays true, the finally block then leaves this Excel instance running.
                    excel.Visible = true;
                    excel.Dialogs[XlBuiltInDialog.xlDialogPrintPreview].Show();
                }
                else
                {
                   
                    // The printer name comes from the "so" section of the local configuration; an
                    // empty name means no printer was chosen.
                    strActivePrinterName = Var.giniLocalConfig.ReadString("active_printer", "so", "");
                    if (strActivePrinterName.Length > 0)
                    {
                        // The fifth PrintOut argument is the printer name; the other arguments are
                        // left at Excel's defaults.
                        wordBook.PrintOut(Type.Missing, Type.Missing, Type.Missing, Type.Missing, strActivePrinterName, Type.Missing, Type.Missing, Type.Missing);
                    }
                    else
                    { 
                        // With no printer configured, the workbook goes to Excel's current default
                        // printer.
                        wordBook.PrintOut(Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);

                    }
                    
                   
                }

            }
            catch (Exception E)
            {
                // After the message, execution continues through the finally block and reaches the
                // return true below.
                MessageBox.Show(E.Message);//显示异常的提示信息
            }
            finally //释放对象资源，结束进程
            {
                // Covers an exception thrown while one of the readers was still open.
                if (readerSoDetail != null)
                {
                    if (!readerSoDetail.IsClosed)
                    {
                        readerSoDetail.Close();
                    }
                    readerSoDetail = null;
                }

                // The Excel process is ended after printing, or when it was never made visible. In
                // preview mode a visible Excel belongs to the user.
                if (blnIsPreview == false || (excel != null && !excel.Visible))
                {
                    if (wordSheet != null)
                    {
                        // Releases the worksheet's COM reference before KillProcess is called on
                        // the Application.
                        Marshal.ReleaseComObject(wordSheet);
                        wordSheet = null;
                    }

                    if (excel != null)
                    {
                        // The Application object is passed to KillProcess, which ends the Excel
                        // instance.
                        KillProcess(excel);
                    }
                   
                }

            }
            // Reached on success and after a caught exception alike.
            return true;

        }

    }
}
