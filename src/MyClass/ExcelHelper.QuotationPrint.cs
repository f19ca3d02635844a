/*
 * Fills an Excel quotation template with one quotation's data, then prints it, shows a print
 * preview, or leaves it open in Excel. The detail rows come first: a placeholder row in the
 * template is copied once per goods line and the copy's placeholder cells are replaced by values.
 * The owner's company details and the quotation header are then written over matching placeholder
 * text anywhere on the sheet. Each query's reader is closed before the next command runs on the
 * same connection. The workbook is saved before the print step, and Excel is shut down only after
 * direct printing or when it was never shown.
 */
using System;
using System.Linq;
using seltalor;
using Excel = Microsoft.Office.Interop.Excel;
using System.Runtime.InteropServices;
using System.Windows;
using MySql.Data.MySqlClient;
using System.Windows.Controls;
using System.Reflection;


namespace seltalor.MyClass
{
    partial class ExcelHelper
    {
        /// <summary>
        /// Print type 1 prints, 2 previews, and any other value makes Excel visible; only type 3
        /// opens strSaveFilePath, while others open a fresh template copy. The method returns false
        /// only when no file path is available; after a caught exception it shows the message and
        /// still returns true.
        /// </summary>
        public static bool PrintQuotation(string strID,int intPrintType,string strSaveFilePath=null)
        {
            Excel.Application myExcel = null;
            Excel.Workbook workbook = null;
            Excel.Worksheet sheet = null;
            object missing = Missing.Value;
            MySqlDataReader mySqlDataReader = null;
            bool blnRepeatRow = false;
            int i1, i2,flow,recordset;
            int icolumn;
            string strPrintColHeader = "";
            bool worksheet_MoreRows = false;
            string strVal;
            string strColLetter;
            try
            {

                string strFilePathName;
                if (intPrintType == 3)
                { strFilePathName = strSaveFilePath; }
                else {strFilePathName = GetNewTempalteFile("price_quote.xlsx");}
               // A null path (no template copy, or type 3 without strSaveFilePath) ends the method
               // before Excel is started, so nothing needs releasing.
               if(strFilePathName==null){return false;}
                myExcel = new Excel.Application();
                workbook = myExcel.Workbooks.Open(strFilePathName,
                missing, missing, missing, missing, missing, missing, missing, missing, missing,
                missing, missing, missing, missing, missing);
                sheet=workbook.Sheets[1];
                // UsedRange may not start at A1, so the last used row is its first row plus its
                // row count minus one; for example, a range starting at row 3 with 10 rows ends at
                // row 12. The last used column is derived the same way and bounds the column scan
                // below.
                i1 = sheet.UsedRange.Row-1+sheet.UsedRange.Rows.Count;
                i2 = sheet.UsedRange.Column-1 + sheet.UsedRange.Columns.Count;                

        
                // recordset is the sheet row holding the detail placeholders; it moves down one
                // row per record, and flow counts records from 1 for the sequence-number column.
                recordset = GetStartRowNoOfDataGrid(sheet, i1, i2, FIELD_GOODS_NAME);
                flow = 0;

                MysqlClass.CloseCnn();
                
                UpdateUDFTitle(sheet);

                // The row count is taken before the detail reader opens, because page breaks are
                // needed only when the lines do not fit on one page.
                int dbTotalRows = int.Parse(MysqlClass.GetOneFieldValue("select count(*) as total from sq_detail  where sqid='" + MySqlHelper.EscapeString(strID) + "'"));
                // With the default of 9 lines per page, a quotation with 9 or fewer lines gets no
                // manual page breaks.
                int rowsPerPage = Var.giniLocalConfig.ReadInt("print_rows_of_goods_each_page", "sq", 9);
                if (dbTotalRows > rowsPerPage)//more than one page
                { blnRepeatRow = true; }
                else { blnRepeatRow = false; }
                // Quantity, price and amount are rounded in SQL to the configured decimal places,
                // and price and amount are made positive with abs; for example, a price of -12.346
                // with 2 places prints as 12.35. Lines are read in row_id order, so the sheet
                // keeps the entry order.
                MySqlCommand cmdDetail = new MySqlCommand("select sq_detail.*, ROUND(sq_detail.qty," + Var.gSysParas.QtyDecimalPlaces.ToString() + ") as qty_new,  ROUND(abs(sq_detail.price_after_discount)," + Var.gSysParas.PriceDecimalPlaces.ToString() + ") as price_after_discount_new,  ROUND(abs(sq_detail.amount)," + Var.gSysParas.AmountDecimalPlaces.ToString() + ") as amount_new,  unit.unit_name,  goods.goods_code,goods.spec,brand.brand_name,goods.model,goods.goods_name, goods.udf1 as goods_udf1,goods.udf2 as goods_udf2,goods.udf3 as goods_udf3,goods.udf4 as goods_udf4,goods.udf5 as goods_udf5, goods.barcode,goods.spec,goods_category.category_name  from sq_detail  inner join goods on goods.goods_id=sq_detail.goods_id  left join unit on unit.unit_id=sq_detail.unit_id  left join brand on brand.brand_id=goods.brand_id  left join goods_category on goods_category.category_id=goods.category_id  where sq_detail.sqid=@sqid order by sq_detail.row_id asc ", MysqlClass.Connection);
                cmdDetail.Parameters.AddWithValue("@sqid", strID);
                mySqlDataReader = cmdDetail.ExecuteReader();
                worksheet_MoreRows = false;
                while (mySqlDataReader.Read())
                {
                    flow += 1;
                    // The row copied to the clipboard is inserted at recordset, which pushes the
                    // template row down one. The filled row therefore always sits at recordset,
                    // with the untouched template directly below it; for a template at row 8, two
                    // records fill rows 8 and 9 and leave the template at row 10.
                    Excel.Range oRng = sheet.Range["A" + recordset.ToString()].EntireRow;
                    oRng.Insert(Excel.XlInsertShiftDirection.xlShiftDown, oRng.Copy());

                    // This marks that at least one row was inserted, so the leftover template row
                    // can be deleted after the loop; with no detail lines the template row stays
                    // unchanged.
                    if (worksheet_MoreRows == false) { worksheet_MoreRows = true; }
                    icolumn = 1;
                    
                    for (; icolumn <= i2; icolumn++)
                    {
                        strColLetter = NumberToExcelColLetter(icolumn);
                        // Hidden columns are skipped, so placeholders in them are never filled.
                        if ((sheet.Range[strColLetter + ":" + strColLetter].EntireColumn.Hidden) == false)
                        {
                            // The copied row still carries the template's placeholder text, and
                            // the trimmed cell text decides which field goes into that column; an
                            // empty cell is skipped.
                            if (sheet.Cells[recordset, icolumn].Value2 != null) { strPrintColHeader = (sheet.Cells[recordset, icolumn].Value2).ToString().Trim(); }
                            else { strPrintColHeader = null; }

                            if (strPrintColHeader != null && strPrintColHeader.Length>0)
                            {
                                // Placeholders are matched exactly and case-sensitively against
                                // the field constants; text that matches none is left in the cell
                                // as it is.
                                if (strPrintColHeader.Equals (FIELD_SN)){ sheet.Cells[recordset, icolumn].Value2 =flow.ToString(); }
                                else if (strPrintColHeader.Equals(FIELD_GOODS_CODE)){sheet.Cells[recordset, icolumn].Value2=mySqlDataReader["goods_code"].ToString();}else if (strPrintColHeader.Equals(FIELD_BARCODE)) { sheet.Cells[recordset, icolumn].Value2 = mySqlDataReader["barcode"].ToString(); } else if (strPrintColHeader.Equals(FIELD_BRAND)) { sheet.Cells[recordset, icolumn].Value2 = mySqlDataReader["brand_name"].ToString(); } else if (strPrintColHeader.Equals(FIELD_GOODS_NAME)) { sheet.Cells[recordset, icolumn].Value2 = mySqlDataReader["goods_name"].ToString(); } else if (strPrintColHeader.Equals(FIELD_MODEL)) { sheet.Cells[recordset, icolumn].Value2 = mySqlDataReader["model"].ToString(); } else if (strPrintColHeader.Equals(FIELD_SPEC)) { sheet.Cells[recordset, icolumn].Value2 = mySqlDataReader["spec"].ToString(); } else if (strPrintColHeader.Equals(FIELD_CATEGORY)) { sheet.Cells[recordset, icolumn].Value2 = mySqlDataReader["category_name"].ToString(); } else if (strPrintColHeader.Equals(FIELD_UNIT)) { sheet.Cells[recordset, icolumn].Value2 = mySqlDataReader["unit_name"].ToString(); } else if (strPrintColHeader.Equals(FIELD_QTY)) { sheet.Cells[recordset, icolumn].Value2 = mySqlDataReader["qty_new"].ToString(); } else if (strPrintColHeader.Equals(FIELD_UNIT_PRICE)) { sheet.Cells[recordset, icolumn].Value2 = mySqlDataReader["price_after_discount_new"].ToString(); } else if (strPrintColHeader.Equals(FIELD_AMOUNT)) { sheet.Cells[recordset, icolumn].Value2 = mySqlDataReader["amount_new"].ToString(); } else if (strPrintColHeader.Equals(FIELD_REMARK)) { sheet.Cells[recordset, icolumn].Value2 = mySqlDataReader["remark"].ToString(); } else if (strPrintColHeader.Equals(FIELD_UDF1)) { sheet.Cells[recordset, icolumn].Value2 = mySqlDataReader["goods_udf1"].ToString(); } else if (strPrintColHeader.Equals(FIELD_UDF2)) { sheet.Cells[recordset, icolumn].Value2 = mySqlDataReader["goods_udf2"].ToString(); } else if (strPrintColHeader.Equals(FIELD_UDF3)) { sheet.Cells[recordset, icolumn].Value2 = mySqlDataReader["goods_udf3"].ToString(); } else if (strPrintColHeader.Equals(FIELD_UDF4)) { sheet.Cells[recordset, icolumn].Value2 = mySqlDataReader["goods_udf4"].ToString(); } else if (strPrintColHeader.Equals(FIELD_UDF5)) { sheet.Cells[recordset, icolumn].Value2 = mySqlDataReader["goods_udf5"].ToString(); } 
                            }
                        }
                    }//end of for icolumn


                    
                    // Row height is set only after every cell in the row has been written.
                    SetAutoRowHeight(sheet, recordset);

                    if (blnRepeatRow)
                    {
                        if (flow % rowsPerPage == 0)
                        {
                            sheet.HPageBreaks.Add(sheet.Range["A" + (recordset + 1).ToString()]);
                        };
                    }//end of if (blnRepeatRow)

                    recordset++;
                }//end of while new record

                // The reader must be closed before the next command can run on the same
                // connection.
                if (mySqlDataReader != null) { if (!mySqlDataReader.IsClosed) { mySqlDataReader.Close(); } mySqlDataReader = null; }
                if (worksheet_MoreRows)//delete the last row
                {
                    // After the loop recordset points at the template row that was pushed down by
                    // the last insert, so deleting it removes the placeholders from the output.
                    sheet.Rows[recordset, missing].Delete(Excel.XlDeleteShiftDirection.xlShiftUp);
                }

                MySqlCommand cmdOwner = new MySqlCommand("select * from owner where owner_id=@owner_id", MysqlClass.Connection);
                cmdOwner.Parameters.AddWithValue("@owner_id", Var.gstrOwnerID);
                mySqlDataReader = cmdOwner.ExecuteReader();
                // Company name and address replace their placeholders wherever they appear on the
                // sheet; if no owner row is found, those placeholders remain.
                if (mySqlDataReader.Read())
                {
                    RepalceAllStrOnExcel(sheet, FIELD_COMPANY_NAME, mySqlDataReader["owner_name"].ToString(),false);
                    RepalceAllStrOnExcel(sheet, FIELD_COMPANY_ADDRESS, mySqlDataReader["address"].ToString(), false);
                }
                if (mySqlDataReader != null) { if (!mySqlDataReader.IsClosed) { mySqlDataReader.Close(); } mySqlDataReader = null; } 

                
                // Every join is a left join, so a quotation with no customer, address, salesman,
                // delivery type or invoice type still returns a row, and those fields print as
                // empty strings. The date is formatted in SQL as year-month-day, and the totals
                // are rounded to the configured places.
                MySqlCommand cmdHeader = new MySqlCommand("select sq.*,customer_supplier.cs_name as customer_name, sales.user_id as sales_id,sales.fullname as salesman, sales.mobile as sales_mobile,sales.email as sales_email, DATE_FORMAT(sq.voucher_date,'%Y-%m-%d') as voucher_date_new , ROUND(sq.total_qty," + Var.gSysParas.QtyDecimalPlaces.ToString() + ") as total_qty_new,  ROUND(sq.subtotal," + Var.gSysParas.AmountDecimalPlaces.ToString() + ") as subtotal_new,  ROUND(sq.other_fees," + Var.gSysParas.AmountDecimalPlaces.ToString() + ") as other_fees_new,  ROUND(sq.tax," + Var.gSysParas.AmountDecimalPlaces.ToString() + ") as tax_new,  ROUND(sq.total_amount," + Var.gSysParas.AmountDecimalPlaces.ToString() + ") as total_amount_new,  ROUND(sq.total_amount_after_discount," + Var.gSysParas.AmountDecimalPlaces.ToString() + ") as total_amount_after_discount_new,  table_created_by.fullname as name_created_by, customer_supplier_addr.address as customer_addr, customer_supplier_addr.contact as customer_contact, customer_supplier_addr.mobile as customer_mobile, customer_supplier_addr.tel as customer_tel, customer_supplier_addr.email as customer_email, delivery_type.note as delivery_type_note, invoice_type.note as invoice_type_note   from sq  left join customer_supplier on customer_supplier.row_id=sq.customer_id  left join user as sales on sales.user_id=sq.sales_id left join user as table_created_by on table_created_by.user_id=sq.created_by  left join customer_supplier_addr on customer_supplier_addr.address_id=sq.customer_address_id  left join delivery_type on delivery_type.id= sq.delivery_type_id  left join invoice_type on invoice_type.id=sq.invoice_type  where sq.sqid=@sqid", MysqlClass.Connection);
                cmdHeader.Parameters.AddWithValue("@sqid", strID);
                mySqlDataReader = cmdHeader.ExecuteReader();
                if (mySqlDataReader.Read())
                {
                    strVal = mySqlDataReader["sales_id"].ToString();
                    RepalceAllStrOnExcel(sheet, FIELD_CUSTOMER_NAME, mySqlDataReader["customer_name"].ToString(), false);
                    RepalceAllStrOnExcel(sheet, FIELD_CUSTOMER_ADDRESS, mySqlDataReader["customer_addr"].ToString(), false);
                    RepalceAllStrOnExcel(sheet, FIELD_CUSTOMER_CONTACT, mySqlDataReader["customer_contact"].ToString(), false);
                    RepalceAllStrOnExcel(sheet, FIELD_CUSTOMER_MOBILE, mySqlDataReader["customer_mobile"].ToString(), false);
                    RepalceAllStrOnExcel(sheet, FIELD_CUSTOMER_TEL, mySqlDataReader["customer_tel"].ToString(), false);
                    RepalceAllStrOnExcel(sheet, FIELD_CUSTOMER_EMAIL, mySqlDataReader["customer_email"].ToString(), false);
                    RepalceAllStrOnExcel(sheet,FIELD_DELIVERY_TYPE,mySqlDataReader["delivery_type_note"].ToString(),false);
                    RepalceAllStrOnExcel(sheet, FIELD_VOUCHER_NO, mySqlDataReader["voucher_no"].ToString(), false);
                    RepalceAllStrOnExcel(sheet, FIELD_VOUCHER_DATE, mySqlDataReader["voucher_date_new"].ToString(), false);
                    RepalceAllStrOnExcel(sheet, FIELD_SALESMAN, mySqlDataReader["salesman"].ToString(), false);
                    RepalceAllStrOnExcel(sheet, FIELD_SALES_MOBILE, mySqlDataReader["sales_mobile"].ToString(), false);
                    RepalceAllStrOnExcel(sheet, FIELD_SALES_EMAIL, mySqlDataReader["sales_email"].ToString(), false);
                    RepalceAllStrOnExcel(sheet, FIELD_TOTAL_QTY, mySqlDataReader["total_qty_new"].ToString(), false);
                    RepalceAllStrOnExcel(sheet, FIELD_SUBTOTAL, mySqlDataReader["subtotal_new"].ToString(), false);
                    // included_tax must parse as an integer, or the exception goes to the catch
                    // below and the rest of the header is not filled. When it is 1, a tax_rate of
                    // 13 prints as "13%"; any other value prints "0%".
                    if (int.Parse(mySqlDataReader["included_tax"].ToString()) == 1)
                    {
                        RepalceAllStrOnExcel(sheet, FIELD_TAX_RATE, mySqlDataReader["tax_rate"].ToString() + "%", false);
                    }
                    else { RepalceAllStrOnExcel(sheet, FIELD_TAX_RATE, "0%", false); }
                    RepalceAllStrOnExcel(sheet, FIELD_TAX, mySqlDataReader["tax_new"].ToString(), false);
                    RepalceAllStrOnExcel(sheet, FIELD_OTHER_FEES, mySqlDataReader["other_fees_new"].ToString(), false);
                    RepalceAllStrOnExcel(sheet, FIELD_TOTAL_AMOUNT, mySqlDataReader["total_amount_new"].ToString(), false);
                    RepalceAllStrOnExcel(sheet, FIELD_TOTAL_AMOUNT_DIS, mySqlDataReader["total_amount_after_discount_new"].ToString(), false);
                    // The amount in words comes from the rounded total string, parsed again and
                    // rounded to the same places; for example, "1234.50" with 2 places gives
                    // 1234.50.
                    Decimal XdecAmount = Math.Round(decimal.Parse(mySqlDataReader["total_amount_after_discount_new"].ToString()), Var.gSysParas.AmountDecimalPlaces);
                    RepalceAllStrOnExcel(sheet, FIELD_AMOUNT_IN_WORDS, PblFunction.AmountInWords(XdecAmount), false);
                    strVal = mySqlDataReader["customer_id"].ToString();
                    RepalceAllStrOnExcel(sheet, FIELD_CREATED_BY, mySqlDataReader["name_created_by"].ToString().Trim(), false);
                    RepalceAllStrOnExcel(sheet, FIELD_DESC, mySqlDataReader["description"].ToString().Trim(), false);
                }
                if (mySqlDataReader != null) { if (!mySqlDataReader.IsClosed) { mySqlDataReader.Close(); } mySqlDataReader = null; }                


                
                // Saving writes the filled quotation back to the opened file before it is printed,
                // previewed or shown.
                workbook.Save();
                switch (intPrintType)
                {
                    case 1://print directly
                        string strActivePrinter;
                        // The printer name is read from the "so" section; an empty name falls
                        // through to printing on the default printer.
                        strActivePrinter = Var.giniLocalConfig.ReadString("active_printer","so" ,"");
                        if (strActivePrinter.Length >0)
                        {
                            // The fifth PrintOut argument is the active printer, which selects the
                            // configured printer for this print job.
                            workbook.PrintOut(Type.Missing, Type.Missing, Type.Missing, Type.Missing, strActivePrinter, Type.Missing, Type.Missing, Type.Missing);
                        }
                        else
                        {
                            workbook.PrintOut(Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
                        }

                        break;
                    case 2://preview
                        // Excel must be visible for the preview dialog to be shown to the user.
                        myExcel.Visible = true;
                        myExcel.Dialogs[Microsoft.Office.Interop.Excel.XlBuiltInDialog.xlDialogPrintPreview].Show(missing, missing, missing, missing, missing, missing, missing, missing, missing, missing, missing, missing, missing, missing, missing, missing, missing, missing, missing, missing, missing, missing, missing, missing, missing, missing, missing, missing, missing, missing);
                        break;

                    default:
                        // For type 3 and any other value, the filled workbook is just left open in
                        // a visible Excel.
                        myExcel.Visible = true;
                        break;
                }
                    
                
               
            }
            catch (System.Exception ex)
            {
               MessageBox.Show(ex.Message);

            }

            finally
            {
                // This closes a reader that was left open when an exception was thrown between
                // opening and closing it.
                if (mySqlDataReader != null) { if (!mySqlDataReader.IsClosed) { mySqlDataReader.Close(); } mySqlDataReader = null; } 
                // Excel is shut down after a direct print, or when it was never made visible.
                // Preview and open leave a visible Excel running because the user is still working in it.
                if (intPrintType == 1 || (myExcel != null && !myExcel.Visible))//direct print
                {
                    if (sheet != null)
                    {
                        // The worksheet COM reference is released before the Excel process is
                        // ended.
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(sheet);
                        sheet = null;
                    }
                    if (myExcel != null) { KillProcess(myExcel); }
                }
            }
            
            
            return true;

        }
       

      
  
    }
}
