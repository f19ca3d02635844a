/*
 * Builds a customer statement workbook for one customer and date range and leaves it open in
 * Excel. It asks for a save path, copies a workbook template there and opens it through Excel
 * interop. It then fills placeholder text with the owner's company data and the customer's data,
 * read one after the other from MySQL on the shared MysqlClass.Connection. Next it finds the
 * template's data row and inserts one filled copy of that row per statement line, then writes the
 * totals. On success the workbook is saved and Excel stays open and visible; on any exception the
 * message is shown, the Excel process is killed and false is returned.
 */
using Microsoft.Office.Interop.Excel;
using MySql.Data.MySqlClient;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;

namespace seltalor.MyClass
{
    partial class ExcelHelper
    {
        //---------- 匯出客戶對帳表 ----------
        public static bool ExportCustomerStatement(ObservableCollection<StatementClass> colStatement, string strCustomerID, string strCustomerName, string strDateFrom, string strDateTo)
        {
            //Declare excel apps connection
            Microsoft.Office.Interop.Excel.Application excelApp = null;
            Microsoft.Office.Interop.Excel.Workbook ExcelWorkbook = null;
            Microsoft.Office.Interop.Excel.Worksheet ExcelWorkSheet = null;
            Object missingValue = Missing.Value;

            MySqlDataReader rsData = null;

            // iRow and iCol hold the last used row and column of the sheet; strFieldValue is
            // reused first as a column letter and then as that column's cell text.
            int i, j, iRow, iCol = 0;
            int iDataStartRow;
            string strFieldValue;
            bool blHasUsedColumn = false;

            string strDefaultFileName;
            string strPath;
            // Set only after the workbook has been saved and shown, so the finally block knows not
            // to kill the Excel process the user is now looking at.
            bool blExcelObjNoNeedRealse = false;

            try
            {
                MysqlClass.CloseCnn();

                strDefaultFileName = PblFunction.ReadTextFromLanguage("20428") + "(" + strCustomerName;

                // Slashes cannot appear in a Windows file name, so a/b/c becomes a-b-c; the
                // hyphenated form is also what goes into the statement date placeholder further
                // down.
                strDateFrom = strDateFrom.Replace("/", "-");
                strDateTo = strDateTo.Replace("/", "-");

                // The default name is the text for language key 20428, then "(", the customer
                // name, the start date, " ~ ", the end date and ")", with no separator between the
                // name and the start date.
                strDefaultFileName = strDefaultFileName + strDateFrom + " ~ " + strDateTo + ")";

                strPath = SaveAsExcel(strDefaultFileName + ".xlsx", null);
                // A null path ends the export with false before any file is copied or Excel is
                // started.
                if (strPath == null)
                {
                    return false;
                }

                var path = AppDomain.CurrentDomain.BaseDirectory.ToString() + @"Local\" + GetPrintTemplateFolderName() + @"\customer_statement.xlsx";
                // The per-folder working copy under Local is seeded from Resources\Template only
                // when it is missing, so a Local copy that already exists is used as it is;
                // File.Copy throws if the Local subfolder itself does not exist.
                if (!File.Exists(path))
                {
                    File.Copy(AppDomain.CurrentDomain.BaseDirectory.ToString() + @"Resources\Template\" + GetPrintTemplateFolderName() + @"\customer_statement.xlsx", path);
                }
                
                // Overwrites any existing file at the chosen path, so every export starts from an
                // unfilled template.
                File.Copy(path, strPath, true);

                excelApp = new Microsoft.Office.Interop.Excel.Application();
                ExcelWorkbook = excelApp.Workbooks.Open(strPath);
                // Only the first sheet is filled; placeholders on other sheets are left as they
                // are.
                ExcelWorkSheet = ExcelWorkbook.Sheets[1];
                UpdateUDFTitle(ExcelWorkSheet);


                //---------- 填入公司資料 begin----------
                MySqlCommand cmdOwner = new MySqlCommand("select * from owner where owner_id=@owner_id", MysqlClass.Connection);
                cmdOwner.Parameters.AddWithValue("@owner_id", Var.gstrOwnerID);
                rsData = cmdOwner.ExecuteReader();
                // If no owner row matches, the company placeholders stay in the sheet unreplaced.
                if (rsData.Read())
                {
                    RepalceAllStrOnExcel(ExcelWorkSheet, FIELD_COMPANY_NAME, rsData["owner_name"].ToString(), true);
                    RepalceAllStrOnExcel(ExcelWorkSheet, FIELD_COMPANY_ADDRESS, rsData["address"].ToString(), false);
                    RepalceAllStrOnExcel(ExcelWorkSheet, FIELD_COMPANY_MOBILE, rsData["mobile"].ToString(), false);
                    RepalceAllStrOnExcel(ExcelWorkSheet, FIELD_COMPANY_TEL, rsData["tel"].ToString(), false);
                }
                // The reader has to be closed before the next command runs on the same connection,
                // because a MySQL connection allows only one open data reader at a time.
                if (rsData != null)
                {
                    if (!rsData.IsClosed)
                    {
                        rsData.Close();
                    }
                    rsData = null;
                }
                RepalceAllStrOnExcel(ExcelWorkSheet, FIELD_STATEMENT_DATE, strDateFrom + " ~ " + strDateTo, false);
                //---------- 填入公司資料 end----------


                //---------- 填入客戶資料 begin----------
                MySqlCommand cmdCustomer = new MySqlCommand("select customer_supplier.*,customer_supplier_addr.* from customer_supplier " +
                    " left join customer_supplier_addr on customer_supplier_addr.customer_supplier_id=customer_supplier.row_id " +
                    " where customer_supplier.row_id=@customer_id order by customer_supplier_addr.is_default desc " +
                    "  limit 0,1", MysqlClass.Connection);
                cmdCustomer.Parameters.AddWithValue("@customer_id", strCustomerID);
                rsData = cmdCustomer.ExecuteReader();

                if (rsData.Read())
                {
                    RepalceAllStrOnExcel(ExcelWorkSheet, FIELD_CUSTOMER_NAME, rsData["cs_name"].ToString(), true);
                    RepalceAllStrOnExcel(ExcelWorkSheet, FIELD_CUSTOMER_ADDRESS, rsData["address"].ToString(), false);
                    RepalceAllStrOnExcel(ExcelWorkSheet, FIELD_CUSTOMER_CONTACT, rsData["contact"].ToString(), false);
                    RepalceAllStrOnExcel(ExcelWorkSheet, FIELD_CUSTOMER_MOBILE, rsData["mobile"].ToString(), false);
                    RepalceAllStrOnExcel(ExcelWorkSheet, FIELD_CUSTOMER_TEL, rsData["tel"].ToString(), false);
                }
                if (rsData != null)
                {
                    if (!rsData.IsClosed)
                    {
                        rsData.Close();
                    }
                    rsData = null;
                }

                //---------- 填入客戶資料 end----------


                iRow = ExcelWorkSheet.UsedRange.Row - 1 + ExcelWorkSheet.UsedRange.Rows.Count;
                iCol = ExcelWorkSheet.UsedRange.Column - 1 + ExcelWorkSheet.UsedRange.Columns.Count;
                // The data grid's template row is the row that holds the goods-name placeholder,
                // searched within the used rows and columns.
                iDataStartRow = GetStartRowNoOfDataGrid(ExcelWorkSheet, iRow, iCol, FIELD_GOODS_NAME);


                blHasUsedColumn = false;
                for (i = 0; i < colStatement.Count; i++)
                {
                    // Copies the current template row and inserts the copy at the same row number,
                    // pushing the template down by one. E.g. with the template at row 8: the copy
                    // lands in row 8 and is filled, the index moves to 9 where the untouched
                    // template now sits, and after n lines the template ends up at row 8 + n.
                    ExcelWorkSheet.Range["A"+ iDataStartRow.ToString()].EntireRow.Insert(XlInsertShiftDirection.xlShiftDown, ExcelWorkSheet.Range["A" + iDataStartRow.ToString()].EntireRow.Copy(Type.Missing));
                    // Marks that at least one row was inserted, which is the same as colStatement
                    // being non-empty.
                    if (!blHasUsedColumn)
                    {
                        blHasUsedColumn = true;
                    }
                    //---------- 填入數值 begin ----------
                    for (j = 1; j <= iCol; j++)
                    {
                        strFieldValue = NumberToExcelColLetter(j);
                        // Columns hidden in the template are skipped, so any placeholders in them
                        // stay as placeholder text.
                        if (ExcelWorkSheet.Range[strFieldValue + ":" + strFieldValue, missingValue].EntireColumn.Hidden == false)
                        {
                            if (ExcelWorkSheet.Cells[iDataStartRow, j].Value2 != null)
                            {
                                strFieldValue = ExcelWorkSheet.Cells[iDataStartRow, j].Value2.ToString().Trim();
                            }
                            else
                            {
                                strFieldValue = null;
                            }
                            // A cell is replaced only when its whole trimmed text equals a
                            // placeholder name; cells with other text or blanks keep what they had
                            // in the template.
                            if (strFieldValue != null && strFieldValue.Length > 0)
                            {
                                if (strFieldValue.Equals(FIELD_SN))
                                {
                                    ExcelWorkSheet.Cells[iDataStartRow, j].Value2 = colStatement[i].SN;
                                }
                                else if (strFieldValue.Equals(FIELD_VOUCHER_DATE))
                                {
                                    ExcelWorkSheet.Cells[iDataStartRow, j].Value2 = colStatement[i].VoucherDate;
                                }
                                else if (strFieldValue.Equals(FIELD_VOUCHER_TYPE))
                                {
                                    ExcelWorkSheet.Cells[iDataStartRow, j].Value2 = colStatement[i].VoucherTypeName;
                                }
                                else if (strFieldValue.Equals(FIELD_VOUCHER_NO))
                                {
                                    ExcelWorkSheet.Cells[iDataStartRow, j].Value2 = colStatement[i].VoucherNo;
                                }
                                else if (strFieldValue.Equals(FIELD_GOODS_CODE))
                                {
                                    ExcelWorkSheet.Cells[iDataStartRow, j].Value2 = colStatement[i].GoodsCode;
                                }
                                else if (strFieldValue.Equals(FIELD_BRAND))
                                {
                                    ExcelWorkSheet.Cells[iDataStartRow, j].Value2 = colStatement[i].BrandName;
                                }
                                else if (strFieldValue.Equals(FIELD_GOODS_NAME))
                                {
                                    ExcelWorkSheet.Cells[iDataStartRow, j].Value2 = colStatement[i].GoodsName;
                                }
                                else if (strFieldValue.Equals(FIELD_MODEL))
                                {
                                    ExcelWorkSheet.Cells[iDataStartRow, j].Value2 = colStatement[i].Model;
                                }
                                else if (strFieldValue.Equals(FIELD_SPEC))
                                {
                                    ExcelWorkSheet.Cells[iDataStartRow, j].Value2 = colStatement[i].Spec;
                                }
                                else if (strFieldValue.Equals(FIELD_REMARK))
                                {
                                    ExcelWorkSheet.Cells[iDataStartRow, j].Value2 = colStatement[i].Remark;
                                }
                                else if (strFieldValue.Equals(FIELD_UDF1))
                                {
                                    ExcelWorkSheet.Cells[iDataStartRow, j].Value2 = colStatement[i].UDF1;
                                }
                                else if (strFieldValue.Equals(FIELD_UDF2))
                                {
                                    ExcelWorkSheet.Cells[iDataStartRow, j].Value2 = colStatement[i].UDF2;
                                }
                                else if (strFieldValue.Equals(FIELD_UDF3))
                                {
                                    ExcelWorkSheet.Cells[iDataStartRow, j].Value2 = colStatement[i].UDF3;
                                }
                                else if (strFieldValue.Equals(FIELD_UDF4))
                                {
                                    ExcelWorkSheet.Cells[iDataStartRow, j].Value2 = colStatement[i].UDF4;
                                }
                                else if (strFieldValue.Equals(FIELD_UDF5))
                                {
                                    ExcelWorkSheet.Cells[iDataStartRow, j].Value2 = colStatement[i].UDF5;
                                }
                                else if (strFieldValue.Equals(FIELD_CATEGORY))
                                {
                                    ExcelWorkSheet.Cells[iDataStartRow, j].Value2 = colStatement[i].Category;
                                }
                                else if (strFieldValue.Equals(FIELD_UNIT))
                                {
                                    ExcelWorkSheet.Cells[iDataStartRow, j].Value2 = colStatement[i].UnitName;
                                }
                                else if (strFieldValue.Equals(FIELD_QTY))
                                {
                                    ExcelWorkSheet.Cells[iDataStartRow, j].Value2 = colStatement[i].Qty;
                                }
                                else if (strFieldValue.Equals(FIELD_UNIT_PRICE))
                                {
                                    ExcelWorkSheet.Cells[iDataStartRow, j].Value2 = colStatement[i].UnitPrice;
                                }
                                else if (strFieldValue.Equals(FIELD_AMOUNT))
                                {
                                    ExcelWorkSheet.Cells[iDataStartRow, j].Value2 = colStatement[i].Amount;
                                }
                                else if (strFieldValue.Equals(FIELD_THIS_COLLECTION))
                                {
                                    ExcelWorkSheet.Cells[iDataStartRow, j].Value2 = colStatement[i].ThisCollection;
                                }
                                else if (strFieldValue.Equals(FIELD_DUE_ADDED))
                                {
                                    ExcelWorkSheet.Cells[iDataStartRow, j].Value2 = colStatement[i].DueAdded;
                                }
                            }                            
                        }
                    }

                    // Row height is adjusted after filling, so it follows the inserted values
                    // rather than the placeholder text.
                    SetAutoRowHeight(ExcelWorkSheet,iDataStartRow);
                    iDataStartRow++;
                }
                if (rsData != null)
                {
                    if (!rsData.IsClosed)
                    {
                        rsData.Close();
                    }
                    rsData = null;
                }
                // With at least one line, the leftover template row now sits at iDataStartRow and
                // is deleted; with an empty collection nothing was inserted and the template row
                // with its placeholders stays in the sheet.
                if (blHasUsedColumn)
                {
                    ExcelWorkSheet.Rows[iDataStartRow].Delete(XlDeleteShiftDirection.xlShiftUp);
                }

                decimal decAmount = 0;
                decimal decDue = 0; ;

                // The totals loop rounds each value to the system's amount decimal places before
                // adding it, using Math.Round's default banker's rounding: with 2 places, "10.005"
                // becomes 10.00 and "3.1" becomes 3.10, for a total of 13.10.
                for (i = 0; i < colStatement.Count; i++)
                { 

                    // Amounts count toward the total only on lines that also carry a voucher date,
                    // while due amounts count whenever they are present; text that decimal.Parse
                    // cannot read throws and ends the export in the catch block.
                    if (colStatement[i].Amount != null && colStatement[i].VoucherDate != null)
                    {
                        decAmount = decAmount + Math.Round(decimal.Parse(colStatement[i].Amount), Var.gSysParas.AmountDecimalPlaces);
                    }
                    if (colStatement[i].DueAdded != null)
                    {
                        decDue = decDue + Math.Round(decimal.Parse(colStatement[i].DueAdded), Var.gSysParas.AmountDecimalPlaces);
                    }
                }

                // Totals are written with decimal.ToString in the current culture, with as many
                // decimals as the rounded values produced.
                RepalceAllStrOnExcel(ExcelWorkSheet, FIELD_TOTAL_DUE, decDue.ToString(), false);
                RepalceAllStrOnExcel(ExcelWorkSheet, FIELD_TOTAL_AMOUNT, decAmount.ToString(), false);

                // Saves to the path chosen earlier and then shows Excel, handing the open workbook
                // to the user.
                ExcelWorkbook.Save();
                excelApp.Visible = true;
                blExcelObjNoNeedRealse = true;


            }
            catch (Exception ex)
            {
                // Any failure, whether in file copying, the database or Excel interop, is reported
                // only as a message box and turned into a false result.
                MessageBox.Show(ex.Message);
                return false;
            }
            finally
            {
                // Closes a reader that an exception left open partway through a query, so the
                // shared connection is free for later commands.
                if (rsData != null)
                {
                    if (!rsData.IsClosed)
                    {
                        rsData.Close();
                    }
                    rsData = null;
                }

                if (ExcelWorkSheet != null)
                {
                    // The worksheet's COM reference is released in every case, while the
                    // application and workbook references are not released here.
                    Marshal.ReleaseComObject(ExcelWorkSheet);
                    ExcelWorkSheet = null;
                }
                // Excel is killed only when the export did not reach the point of showing it, so a
                // failed run does not leave a hidden Excel process behind.
                if (!blExcelObjNoNeedRealse)
                {
                    if (excelApp != null)
                    {
                        KillProcess(excelApp);
                    }
                }
                //执行完后不关闭Excel对象
            }
            // Reached only when the try block finished, since the catch block returns false
            // itself.
            return true;
        }

    }
}
