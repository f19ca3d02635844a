 /*
  * Builds a gross-profit report in Excel from a template workbook and leaves it open for the user.
  * The template is copied to a file the user picks. Company details from the owner table and the
  * caller's totals replace placeholder text. A placeholder row is duplicated once per item in
  * colGP, and each copy's placeholders are overwritten with that item's values. Any exception is
  * shown in a message box and gives false. On failure the Excel process is killed; on success
  * Excel is made visible and left running.
  */
 using System;
using System.IO;
using System.Windows;
using Microsoft.Office.Interop.Excel;
using MySql.Data.MySqlClient;
using MessageBox = System.Windows.MessageBox;
using Var = seltalor.MyClass.Var;
using System.Reflection;
using System.Collections.ObjectModel;

namespace seltalor.MyClass
{
    partial class ExcelHelper
    {
        public static bool ExportGrossProfit(ObservableCollection<GrossProfitClass> colGP, string strDateFrom, string strDateTo, string strTotalAmount, string strTotalCost, string strTotalGrossProfit, string strTotalGrossProfitRate)
        {
            // Kept outside the try block so the finally block can release the sheet and end Excel
            // whatever step failed.
            Microsoft.Office.Interop.Excel.Application excel = null;
            Workbook wBook = null;
            Worksheet wSheet = null;
            // Passed as the omitted second index when the leftover placeholder row is deleted.
            Object oMissing = Missing.Value;
            MySqlDataReader mySqlDataReader = null;
            bool bSucceeded = false;

            try
            {
                MysqlClass.CloseCnn();

                //Export to Excel
                string strDefFile = PblFunction.ReadTextFromLanguage("20430"); //Default file name:
                // Slashes become dashes so the range can sit inside a default file name; the same
                // string later fills the date-range placeholder.
                string strDateRange = strDateFrom.Replace("/","-") + " ~ " + strDateTo.Replace("/", "-");
                string strFilename = SaveAsExcel(strDefFile + "(" + strDateRange + ")" + ".xlsx", null);
                // A null name ends the export with false before any file or Excel work is done.
                if (strFilename == null)
                    return false;

                // On first use, a local copy of the bundled template is made from Resources. Later
                // exports reuse that local copy.
                string strSourceFile = AppDomain.CurrentDomain.BaseDirectory + "Local\\" + GetPrintTemplateFolderName() + "\\gross_profit.xlsx";
                if (!File.Exists(strSourceFile))
                    File.Copy(AppDomain.CurrentDomain.BaseDirectory + "Resources\\Template\\" + GetPrintTemplateFolderName() + "\\gross_profit.xlsx", strSourceFile);

                // The template is copied over the chosen file, replacing any existing file. All
                // later edits touch only the copy.
                File.Copy(strSourceFile, strFilename, true);
                excel = new Microsoft.Office.Interop.Excel.Application();

                wBook = excel.Workbooks.Open(strFilename);
                // Interop sheet indexes are 1-based, so this is the first sheet.
                wSheet = wBook.Sheets[1];

                UpdateUDFTitle(wSheet);
                
                MySqlCommand cmdOwner = new MySqlCommand("select * from owner where owner_id=@owner_id", MysqlClass.Connection);
                cmdOwner.Parameters.AddWithValue("@owner_id", Var.gstrOwnerID);
                mySqlDataReader = cmdOwner.ExecuteReader();
                // Only the first owner row is used. If no row matches, the company placeholders
                // keep their text.
                if (mySqlDataReader.Read())
                {
                    RepalceAllStrOnExcel(wSheet, FIELD_COMPANY_NAME, mySqlDataReader["owner_name"].ToString(), false);
                    RepalceAllStrOnExcel(wSheet, FIELD_COMPANY_ADDRESS, mySqlDataReader["address"].ToString(), false);
                    RepalceAllStrOnExcel(wSheet, FIELD_COMPANY_MOBILE, mySqlDataReader["mobile"].ToString(), false);
                    RepalceAllStrOnExcel(wSheet, FIELD_COMPANY_TEL, mySqlDataReader["tel"].ToString(), false);
                }
                if (mySqlDataReader != null)
                {
                    if (!mySqlDataReader.IsClosed)
                        mySqlDataReader.Close();
                    mySqlDataReader = null;
                }

                // Converts the used range to its last row and column numbers. For example, a range
                // that starts at row 3 and spans 10 rows ends at row 12.
                int rows = wSheet.UsedRange.Row - 1 + wSheet.UsedRange.Rows.Count;
                int cols = wSheet.UsedRange.Column - 1 + wSheet.UsedRange.Columns.Count;

                //Find the blank row for loop
                int iFirstColIndex = GetStartRowNoOfDataGrid(wSheet, rows, cols, FIELD_VOUCHER_NO);

                // Set once at least one item row has been written, so the leftover template row is
                // deleted only then. With an empty colGP, the placeholder row stays in the sheet
                // unchanged.
                bool bNeedDeleteFillerLine = false;
                for (int i = 0; i < colGP.Count; i++)
                {
                    //Copy the line
                    Microsoft.Office.Interop.Excel.Range rngToInsert = wSheet.Range["A" + iFirstColIndex.ToString()].EntireRow;
                    // Copies the placeholder row and inserts the copy at the same position,
                    // pushing the original down one row. The copy at iFirstColIndex is then
                    // filled, and the untouched original stays below for the next item.
                    rngToInsert.Insert(XlInsertShiftDirection.xlShiftDown, rngToInsert.Copy());

                    if (!bNeedDeleteFillerLine)
                        bNeedDeleteFillerLine = true;

                    // Columns are 1-based and run up to the last used column, so every placeholder
                    // cell in the row is checked.
                    for (int j = 1; j <= cols; j++)
                    {
                        string strColExcelLetter = NumberToExcelColLetter(j);

                        // Hidden columns are skipped, so any placeholder in them keeps its text.
                        if (wSheet.Range[strColExcelLetter + ":" + strColExcelLetter].EntireColumn.Hidden == false)
                        {
                            string strField;

                            // Empty cells give a null Value2, which is treated as having no
                            // placeholder.
                            if (wSheet.Cells[iFirstColIndex, j].Value2 != null)
                                strField = wSheet.Cells[iFirstColIndex, j].Value2.ToString().Trim();
                            else
                                strField = null;

                            // The trimmed cell text must equal a field constant exactly. Text that
                            // matches none is left as it is.
                            if (strField != null && strField.Length > 0)
                            {
                                if (strField.Equals(FIELD_SN))
                                    wSheet.Cells[iFirstColIndex, j].Value2 = colGP[i].SN;
                                else if (strField.Equals(FIELD_VOUCHER_DATE))
                                    wSheet.Cells[iFirstColIndex, j].Value2 = colGP[i].VoucherDate;
                                else if (strField.Equals(FIELD_VOUCHER_NO))
                                    wSheet.Cells[iFirstColIndex, j].Value2 = colGP[i].VoucherNo;
                                else if (strField.Equals(FIELD_CUSTOMER_NAME))
                                    wSheet.Cells[iFirstColIndex, j].Value2 = colGP[i].Customer;
                                else if (strField.Equals(FIELD_SALESMAN))
                                    wSheet.Cells[iFirstColIndex, j].Value2 = colGP[i].Sales;
                                else if (strField.Equals(FIELD_CREATED_BY))
                                    wSheet.Cells[iFirstColIndex, j].Value2 = colGP[i].CreatedBy;
                                else if (strField.Equals(FIELD_GOODS_CODE))
                                    wSheet.Cells[iFirstColIndex, j].Value2 = colGP[i].GoodsCode;
                                else if (strField.Equals(FIELD_BRAND))
                                    wSheet.Cells[iFirstColIndex, j].Value2 = colGP[i].BrandName;
                                else if (strField.Equals(FIELD_GOODS_NAME))
                                    wSheet.Cells[iFirstColIndex, j].Value2 = colGP[i].GoodsName;
                                else if (strField.Equals(FIELD_MODEL))
                                    wSheet.Cells[iFirstColIndex, j].Value2 = colGP[i].Model;
                                else if (strField.Equals(FIELD_SPEC))
                                    wSheet.Cells[iFirstColIndex, j].Value2 = colGP[i].Spec;
                                //UDF
                                else if (strField.Equals(FIELD_UDF1))
                                    wSheet.Cells[iFirstColIndex, j].Value2 = colGP[i].UDF1;
                                else if (strField.Equals(FIELD_UDF2))
                                    wSheet.Cells[iFirstColIndex, j].Value2 = colGP[i].UDF2;
                                else if (strField.Equals(FIELD_UDF3))
                                    wSheet.Cells[iFirstColIndex, j].Value2 = colGP[i].UDF3;
                                else if (strField.Equals(FIELD_UDF4))
                                    wSheet.Cells[iFirstColIndex, j].Value2 = colGP[i].UDF4;
                                else if (strField.Equals(FIELD_UDF5))
                                    wSheet.Cells[iFirstColIndex, j].Value2 = colGP[i].UDF5;
                                //Category
                                else if (strField.Equals(FIELD_CATEGORY))
                                    wSheet.Cells[iFirstColIndex, j].Value2 = colGP[i].Category;
                                else if (strField.Equals(FIELD_UNIT))
                                    wSheet.Cells[iFirstColIndex, j].Value2 = colGP[i].UnitName;
                                else if (strField.Equals(FIELD_QTY))
                                    wSheet.Cells[iFirstColIndex, j].Value2 = colGP[i].Qty;
                                else if (strField.Equals(FIELD_UNIT_PRICE))
                                    wSheet.Cells[iFirstColIndex, j].Value2 = colGP[i].UnitPrice;
                                else if (strField.Equals(FIELD_AMOUNT))
                                    wSheet.Cells[iFirstColIndex, j].Value2 = colGP[i].Amount;
                                else if (strField.Equals(FIELD_UNIT_COST))
                                    wSheet.Cells[iFirstColIndex, j].Value2 = colGP[i].UnitCost;
                                else if (strField.Equals(FIELD_COST_AMOUNT))
                                    wSheet.Cells[iFirstColIndex, j].Value2 = colGP[i].CostAmount;
                                else if (strField.Equals(FIELD_GROSS_PROFIT))
                                    wSheet.Cells[iFirstColIndex, j].Value2 = colGP[i].GrossProfit;
                                else if (strField.Equals(FIELD_GROSS_PROFIT_RATE))
                                    wSheet.Cells[iFirstColIndex, j].Value2 = colGP[i].GrossProfitRate;
                            }
                        }
                    }

                    //自動調節行高
                    SetAutoRowHeight(wSheet, iFirstColIndex);

                    // Moves to the row that now holds the original placeholder row. For a template
                    // row at 8 and three items, rows 8 to 10 get data and the template ends at row
                    // 11.
                    iFirstColIndex += 1;
                }

                if (mySqlDataReader != null)
                {
                    if (!mySqlDataReader.IsClosed)
                        mySqlDataReader.Close();
                    mySqlDataReader = null;
                }

                // Removes the placeholder row that is left below the last filled row, so no
                // placeholder text shows in the report.
                if (bNeedDeleteFillerLine)
                    wSheet.Rows[iFirstColIndex, oMissing].Delete(XlDeleteShiftDirection.xlShiftUp);

                // The date range and totals are written as the strings passed in, so any
                // formatting is the caller's.
                RepalceAllStrOnExcel(wSheet, FIELD_VOUCHER_DATE_RANGE, strDateRange, false);
                
                RepalceAllStrOnExcel(wSheet, FIELD_TOTAL_AMOUNT, strTotalAmount, false);
                RepalceAllStrOnExcel(wSheet, FIELD_TOTAL_COST, strTotalCost, false);
                RepalceAllStrOnExcel(wSheet, FIELD_TOTAL_GROSS_PROFIT, strTotalGrossProfit, false);
                RepalceAllStrOnExcel(wSheet, FIELD_TOTAL_GROSS_PROFIT_RATE, strTotalGrossProfitRate, false);

                // Saves to the chosen file name, because the workbook was opened from that copy.
                wBook.Save();

                // Hands the finished workbook to the user. Success is flagged only after this
                // point, so a failure at any earlier step returns false.
                excel.Visible = true;
                bSucceeded = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // Runs after both success and failure, so a reader left open by an exception is
                // closed here.
                if (mySqlDataReader != null)
                {
                    if (!mySqlDataReader.IsClosed)
                        mySqlDataReader.Close();
                    mySqlDataReader = null;
                }
                if (wSheet != null)
                {
                    // Only the sheet's COM reference is released here. The workbook and Excel stay
                    // open on success for the user.
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(wSheet);
                    wSheet = null;
                }

                // After a failure, the Excel instance is ended so that no hidden copy keeps
                // running.
                if (!bSucceeded && excel != null)
                    KillProcess(excel);
            }

            return bSucceeded;
        }
    }
}
