/*
 * Builds a supplier statement workbook from an Excel template and opens it in Excel. It gets the
 * target path from SaveAsExcel, copies the template there and opens the copy through Excel
 * interop. It then replaces placeholder text with owner details, supplier details and the period.
 * Each statement entry is written into a copy of the template's data row, using the placeholder in
 * each visible column to pick the entry's property. The leftover template row is deleted, totals
 * are summed into their placeholders, and the file is saved and shown. Any exception shows a
 * message box, and the finally block releases the reader and worksheet and passes Excel to
 * KillProcess unless the workbook was already saved and shown.
 */
using Microsoft.Office.Interop.Excel;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace seltalor.MyClass
{
    partial class ExcelHelper
    {
        /// <summary>
        /// Returns true only after the workbook is saved and Excel is made visible. It returns
        /// false when SaveAsExcel gives null or when any step throws. The date strings have "/"
        /// replaced by "-" in both the file name and the period text.
        /// </summary>
        public static bool ExportSupplierStatement(ObservableCollection<StatementClass> colStatement,string strSupplierID,string strSupplierName,string strDateFrom,string strDateTo)
        {           
            Microsoft.Office.Interop.Excel.Application xApp = null;
            Microsoft.Office.Interop.Excel.Workbook xWorkbook = null;
            Microsoft.Office.Interop.Excel.Worksheet xWorksheet = null;
            object missing = System.Reflection.Missing.Value;
            MySql.Data.MySqlClient.MySqlDataReader rdr = null;
            int i;
            int iCol = 0;
            int iRow, iCol_AllDataGrid;
            string strCellFieldName;
            bool blnIsSaveAndOpen = false;
            bool blnIsInsertRow = false;
            string strCellValue;
          
            try
            {
                #region 保存并打开
                string strNewExcelFileName;
                string strExcelFileName;
                // The file name is the language text 20514, then "(", the supplier name, the
                // period and ").xlsx". For example, dates "a/b/c" and "d/e/f" with supplier S give
                // "…(Sa-b-c ~ d-e-f).xlsx"; there is no separator between the name and the period.
                string strStatementFileName = PblFunction.ReadTextFromLanguage("20514") + "("+strSupplierName;
                string strPeriod = strDateFrom.Replace("/", "-") + " ~ " + strDateTo.Replace("/", "-");
                strNewExcelFileName = SaveAsExcel(strStatementFileName+strPeriod+")"+".xlsx", null);
                // A null path ends the export before any file is copied or any Excel object is
                // created, so the finally block has nothing to release.
                if (strNewExcelFileName == null)
                {
                    return false;
                }
                //Check the machine if supplier statement template exist? If not, then copy it from the source folder
                strExcelFileName = AppDomain.CurrentDomain.BaseDirectory.ToString() + "Local\\" + GetPrintTemplateFolderName() + "\\supplier_statement.xlsx";
                // The local template is copied from Resources only when it is missing. Once a
                // local copy exists it is always used, and any edits made to it carry into later
                // exports.
                if (System.IO.File.Exists(strExcelFileName) == false)
                {
                    System.IO.File.Copy(AppDomain.CurrentDomain.BaseDirectory.ToString() + "Resources\\Template\\" + GetPrintTemplateFolderName() + "\\supplier_statement.xlsx", strExcelFileName);
                }
                // Overwrite is true, so a file already at the chosen path is replaced. All filling
                // happens on this copy, and the local template is never opened.
                System.IO.File.Copy(strExcelFileName, strNewExcelFileName, true);


                xApp = new Microsoft.Office.Interop.Excel.Application();
                xWorkbook = xApp.Workbooks.Open(strNewExcelFileName);
                // Interop sheet indexes are 1-based, so this is the workbook's first sheet; every
                // placeholder search below runs only on it.
                xWorksheet = xWorkbook.Sheets[1];
                UpdateUDFTitle(xWorksheet);
                #endregion
                #region 填充数据
                #region 门店信息
                MysqlClass.CloseCnn();
                MySql.Data.MySqlClient.MySqlCommand cmd = new MySql.Data.MySqlClient.MySqlCommand("select * from owner where owner_id=@owner_id", MysqlClass.Connection);
                cmd.Parameters.AddWithValue("@owner_id", Var.gstrOwnerID);
                // Only the first owner row is used. If no row matches, the company placeholders
                // are left as template text.
                rdr = cmd.ExecuteReader();               

                if (rdr.Read() == true)
                {                   
                    RepalceAllStrOnExcel(xWorksheet, FIELD_COMPANY_NAME, rdr["owner_name"].ToString(), true);
                    RepalceAllStrOnExcel(xWorksheet, FIELD_COMPANY_ADDRESS, rdr["address"].ToString(), false);
                    RepalceAllStrOnExcel(xWorksheet, FIELD_COMPANY_MOBILE, rdr["mobile"].ToString(), false);
                    RepalceAllStrOnExcel(xWorksheet, FIELD_COMPANY_TEL, rdr["tel"].ToString(), false);                    
                }

                //Close reader
                if (rdr != null)
                {
                    // The reader is closed before the next ExecuteReader on the same connection,
                    // because MySQL Connector/NET allows only one open reader per connection.
                    if (!rdr.IsClosed)
                    {
                        rdr.Close();
                    }
                    rdr = null;
                }
                #endregion

                #region 时间段
                RepalceAllStrOnExcel(xWorksheet, FIELD_STATEMENT_DATE, strPeriod, false);
                #endregion

                #region 供应商信息
                // The left join with is_default descending and limit 0,1 returns at most one row,
                // preferring the default address. A supplier with no address still matches; its
                // DBNull address columns turn into empty strings through ToString.
                cmd = new MySql.Data.MySqlClient.MySqlCommand("select customer_supplier.*,customer_supplier_addr.* from customer_supplier  left join customer_supplier_addr on customer_supplier_addr.customer_supplier_id=customer_supplier.row_id  where customer_supplier.row_id=@supplier_id order by customer_supplier_addr.is_default desc   limit 0,1", MysqlClass.Connection);
                cmd.Parameters.AddWithValue("@supplier_id", strSupplierID);
                rdr = cmd.ExecuteReader();

                if (rdr.Read() == true)
                {
                    RepalceAllStrOnExcel(xWorksheet, FIELD_SUPPLIER_NAME, rdr["cs_name"].ToString(), true);
                    RepalceAllStrOnExcel(xWorksheet, FIELD_SUPPLIER_ADDRESS, rdr["address"].ToString(), false);
                    RepalceAllStrOnExcel(xWorksheet, FIELD_SUPPLIER_CONTACT, rdr["contact"].ToString(), false);
                    RepalceAllStrOnExcel(xWorksheet, FIELD_SUPPLIER_MOBILE, rdr["mobile"].ToString(), false);
                    RepalceAllStrOnExcel(xWorksheet, FIELD_SUPPLIER_TEL, rdr["tel"].ToString(), false);
                }

                //Close reader
                if (rdr != null)
                {
                    if (!rdr.IsClosed)
                    {
                        rdr.Close();
                    }
                    rdr = null;
                }
                #endregion

                #region Statement数据
                // Finds the last used row and column. For example, a UsedRange starting at row 3
                // with 10 rows gives row 12. The column bound limits the per-row column scan
                // below.
                iRow = xWorksheet.UsedRange.Row + xWorksheet.UsedRange.Rows.Count - 1;
                iCol_AllDataGrid = xWorksheet.UsedRange.Column + xWorksheet.UsedRange.Columns.Count - 1;
                // The returned row number, found by searching with FIELD_GOODS_NAME, is treated as
                // the template data row whose cells hold the column placeholders.
                int iStartRowNoOfDataGrid= GetStartRowNoOfDataGrid(xWorksheet, iRow, iCol_AllDataGrid, FIELD_GOODS_NAME);
                blnIsInsertRow = false;

                for (i = 0; i < colStatement.Count; i++)
                {
                    #region 增加一行
                    //Copy a row

                    Range currentRow = xWorksheet.Range["A" + iStartRowNoOfDataGrid.ToString()].EntireRow;
                    // Copy puts the template row on the clipboard, and Insert pastes it at the
                    // same row, pushing the original template down by one. The row at
                    // iStartRowNoOfDataGrid then holds a fresh copy of the placeholders to
                    // overwrite, and the template stays directly below it.
                    currentRow.Insert(XlInsertShiftDirection.xlShiftDown, currentRow.Copy());
                    // The flag is only read after the loop, so it ends up true exactly when
                    // colStatement has at least one entry.
                    if (blnIsInsertRow == false)
                    {
                        blnIsInsertRow = true;
                    }

                    

                    for (iCol = 1; iCol <= iCol_AllDataGrid; iCol++)
                    {
                        #region
                        strCellFieldName = NumberToExcelColLetter(iCol);
                        // Hidden columns are skipped, so their placeholder text stays in the
                        // filled rows unchanged.
                        if (xWorksheet.Range[strCellFieldName + ":" + strCellFieldName, missing].EntireColumn.Hidden == false)
                        {
                            // The trimmed cell text from the copied row is the placeholder to
                            // match. Empty cells and text matching none of the fields below are
                            // left as they are.
                            if (xWorksheet.Cells[iStartRowNoOfDataGrid, iCol].Value2 != null)
                            {
                                strCellValue = xWorksheet.Cells[iStartRowNoOfDataGrid, iCol].Value2.ToString().Trim();
                            }
                            else
                            {
                                strCellValue = null;
                            }
                            if (strCellValue != null && strCellValue.Length > 0)
                            {
                                if (strCellValue.Equals(FIELD_SN))
                                {
                                    // Each branch matches one exact placeholder and writes the
                                    // current entry's property into that cell, replacing the
                                    // placeholder text.
                                    xWorksheet.Cells[iStartRowNoOfDataGrid, iCol].Value2 = colStatement[i].SN;
                                }
                                else if (strCellValue.Equals(FIELD_VOUCHER_DATE))
                                {
                                    xWorksheet.Cells[iStartRowNoOfDataGrid, iCol].Value2 = colStatement[i].VoucherDate;
                                }
                                else if (strCellValue.Equals(FIELD_VOUCHER_TYPE))
                                {
                                    xWorksheet.Cells[iStartRowNoOfDataGrid, iCol].Value2 = colStatement[i].VoucherTypeName;
                                }
                                else if (strCellValue.Equals(FIELD_VOUCHER_NO))
                                {
                                    xWorksheet.Cells[iStartRowNoOfDataGrid, iCol].Value2 = colStatement[i].VoucherNo;
                                }
                                else if (strCellValue.Equals(FIELD_GOODS_CODE))
                                {
                                    xWorksheet.Cells[iStartRowNoOfDataGrid, iCol].Value2 = colStatement[i].GoodsCode;
                                }
                                else if (strCellValue.Equals(FIELD_BRAND))
                                {
                                    xWorksheet.Cells[iStartRowNoOfDataGrid, iCol].Value2 = colStatement[i].BrandName;
                                }
                                else if (strCellValue.Equals(FIELD_GOODS_NAME))
                                {
                                    xWorksheet.Cells[iStartRowNoOfDataGrid, iCol].Value2 = colStatement[i].GoodsName;
                                }
                                else if (strCellValue.Equals(FIELD_MODEL))
                                {
                                    xWorksheet.Cells[iStartRowNoOfDataGrid, iCol].Value2 = colStatement[i].Model;
                                }
                                else if (strCellValue.Equals(FIELD_SPEC))
                                {
                                    xWorksheet.Cells[iStartRowNoOfDataGrid, iCol].Value2 = colStatement[i].Spec; 
                                }
                                else if (strCellValue.Equals(FIELD_REMARK))
                                {
                                    xWorksheet.Cells[iStartRowNoOfDataGrid, iCol].Value2 = colStatement[i].Remark;
                                }
                                else if (strCellValue.Equals(FIELD_UDF1))
                                {
                                    xWorksheet.Cells[iStartRowNoOfDataGrid, iCol].Value2 = colStatement[i].UDF1;
                                }
                                else if (strCellValue.Equals(FIELD_UDF2))
                                {
                                    xWorksheet.Cells[iStartRowNoOfDataGrid, iCol].Value2 = colStatement[i].UDF2;
                                }
                                else if (strCellValue.Equals(FIELD_UDF3))
                                {
                                    xWorksheet.Cells[iStartRowNoOfDataGrid, iCol].Value2 = colStatement[i].UDF3;
                                }
                                else if (strCellValue.Equals(FIELD_UDF4))
                                {
                                    xWorksheet.Cells[iStartRowNoOfDataGrid, iCol].Value2 = colStatement[i].UDF4;
                                }
                                else if (strCellValue.Equals(FIELD_UDF5))
                                {
                                    xWorksheet.Cells[iStartRowNoOfDataGrid, iCol].Value2 = colStatement[i].UDF5;
                                }
                                else if (strCellValue.Equals(FIELD_CATEGORY))
                                {
                                    xWorksheet.Cells[iStartRowNoOfDataGrid, iCol].Value2 = colStatement[i].Category;
                                }
                                else if (strCellValue.Equals(FIELD_UNIT))
                                {
                                    xWorksheet.Cells[iStartRowNoOfDataGrid, iCol].Value2 = colStatement[i].UnitName;
                                }
                                else if (strCellValue.Equals(FIELD_QTY))
                                {
                                    xWorksheet.Cells[iStartRowNoOfDataGrid, iCol].Value2 = colStatement[i].Qty;
                                }
                                else if (strCellValue.Equals(FIELD_UNIT_PRICE))
                                {
                                    xWorksheet.Cells[iStartRowNoOfDataGrid, iCol].Value2 = colStatement[i].UnitPrice;
                                }
                                else if (strCellValue.Equals(FIELD_AMOUNT))
                                {
                                    xWorksheet.Cells[iStartRowNoOfDataGrid, iCol].Value2 = colStatement[i].Amount;
                                }
                                else if (strCellValue.Equals(FIELD_THIS_PAYMENT))
                                {
                                    xWorksheet.Cells[iStartRowNoOfDataGrid, iCol].Value2 = colStatement[i].ThisPayment;
                                }
                                else if (strCellValue.Equals(FIELD_DUE_ADDED))
                                {
                                    xWorksheet.Cells[iStartRowNoOfDataGrid, iCol].Value2 = colStatement[i].DueAdded;
                                }


                            }
                        }
                        #endregion
                    }
                    // Incrementing moves the index back onto the template row, which the insert
                    // shifted down. The next insert therefore goes below the rows already filled,
                    // so entries keep their collection order.
                    SetAutoRowHeight(xWorksheet, iStartRowNoOfDataGrid);
                    iStartRowNoOfDataGrid++;
                    #endregion
                }



                //Close reader
                if (rdr != null)
                {
                    if (!rdr.IsClosed)
                    {
                        rdr.Close();
                    }
                    rdr = null;
                }

                // Removes the template row left below the last entry. For example, with the
                // template at row 8 and three entries, rows 8–10 are filled, the template ends at
                // row 11, and row 11 is deleted. With no entries, the placeholder row stays in the
                // file.
                if (blnIsInsertRow)
                { xWorksheet.Rows[iStartRowNoOfDataGrid, missing].Delete(XlDeleteShiftDirection.xlShiftUp); }

                //Calculate totals
                decimal decTotalAmount=0,decTotalDueAdded=0;
                
                for (i = 0; i < colStatement.Count; i++)
                {
                    #region
                    // An Amount counts toward the total only when VoucherDate is also non-null,
                    // while DueAdded counts whenever it is non-null. Each value is rounded before
                    // it is added: with 2 places, "1.234" and "2.346" add 1.23 and 2.35, for a
                    // total of 3.58.
                    if (colStatement[i].Amount != null && colStatement[i].VoucherDate != null)
                    {
                        // Decimal.Parse throws on empty or non-numeric text; the catch block shows
                        // the message and the export returns false after the file has already been
                        // partly written.
                        decTotalAmount = decTotalAmount + Math.Round(Decimal.Parse(colStatement[i].Amount), Var.gSysParas.AmountDecimalPlaces);
                    }
                    if (colStatement[i].DueAdded != null )
                    {
                        decTotalDueAdded = decTotalDueAdded + Math.Round(Decimal.Parse(colStatement[i].DueAdded), Var.gSysParas.AmountDecimalPlaces);
                    }
                    #endregion
                }
                // The totals are formatted with decimal.ToString, so the current culture decides
                // the decimal separator.
                RepalceAllStrOnExcel(xWorksheet, FIELD_TOTAL_DUE, decTotalDueAdded.ToString(), false);
                RepalceAllStrOnExcel(xWorksheet, FIELD_TOTAL_AMOUNT, decTotalAmount.ToString(), false);
                #endregion
                xWorkbook.Save();                
                xApp.Visible = true;
                // Setting this flag stops the finally block from passing the visible Excel
                // instance to KillProcess, so the user keeps the opened workbook.
                blnIsSaveAndOpen = true;
                #endregion
                // The finally block still runs after this return, closing the reader and releasing
                // the worksheet.
                return true;

            }
            catch (Exception ex)
            {
                // After the message, control falls through the finally block to the final return
                // false.
                System.Windows.MessageBox.Show(ex.Message);
            }
            finally
            {
                #region 释放资源
                if (rdr != null)
                {
                    if (!rdr.IsClosed)
                    {
                        rdr.Close();
                    }
                    rdr = null;
                }

                if (xWorksheet != null)
                {
                    // Only the worksheet COM reference is released here; the workbook and
                    // application references are not released.
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(xWorksheet);
                    xWorksheet = null;
                }

                // Runs on any failure after Excel was created. The copied file at the chosen path
                // remains on disk in whatever state it had reached.
                if (blnIsSaveAndOpen==false && xApp != null)
                {
                    KillProcess(xApp);
                }
                #endregion
            }

            // Reached only after the catch block has handled an exception.
            return false;
        }
       
    }
}
