/*
 * Builds a sales performance Excel report from a template workbook and a collection of salesperson
 * rows, then leaves the finished file open in Excel. The user first picks a destination through
 * SaveAsExcel. The template is seeded into the Local folder if needed and copied to that
 * destination. The workbook is then opened through Excel interop, owner details from MySQL fill
 * header placeholders, and one grid row is cloned from a template row per record. Date-range and
 * total placeholders are replaced and the book is saved. On any exception the message is shown and
 * the Excel process is killed, while success leaves Excel visible.
 */
using seltalor.MyClass;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Drawing.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.TextFormatting;
using MySql.Data.MySqlClient;
using System.Data.Sql;
using System.IO;
using Microsoft.Win32;
using Microsoft.Office.Interop.Excel;
using System.Reflection;
using System.Windows.Xps.Packaging;
using System.Windows.Xps;
using System.Windows.Xps.Serialization;

namespace seltalor.MyClass
{
    partial class ExcelHelper
    {
        #region "ExportSalesPerformance"

        /// <param name="strDateFrom">Order from this date.</param>
        /// <param name="strDateTo">Order to this date.</param>
        public static bool ExportSalesPerformance(ObservableCollection<SalesPerformanceClass> col, string strDateFrom, string strDateTo, string strTotalAmount)
        {
            // Declared outside the try so the finally block can close the reader, release the
            // sheet and kill Excel whatever step failed.
            Microsoft.Office.Interop.Excel.Application objApp = null;
            Microsoft.Office.Interop.Excel.Workbook objBooks = null;
            Microsoft.Office.Interop.Excel.Worksheet objSheets = null;
            Object missing = System.Reflection.Missing.Value;
            MySqlDataReader myReader = null;
            int l;
            int j = 0;
            int intStartDataPoint = 0;
            string strFieldName;
            bool bolIsNextAdd = false;
            string strCellRange;
            // Doubles as the return value and as the switch that stops the finally block from
            // killing a successfully opened, visible Excel.
            bool blnIsProceeded = false;
            try
            {
                MysqlClass.CloseCnn();

                // Copy file template from local to save file
                string strSaveName = PblFunction.ReadTextFromLanguage("20427") + PblFunction.GetCurTimeStr(true) + ".xlsx";
                string strFileNameTemp = "sales_performance" + ".xlsx";
                // Slashes become hyphens and the two dates are joined with " ~ ", so "a/b" and
                // "c/d" give "a-b ~ c-d".
                string strDateRange = strDateFrom.Replace("/", "-") + " ~ " + strDateTo.Replace("/", "-");

                // Nothing has been copied or opened yet, so returning here needs no cleanup.
                string strDest = SaveAsExcel(strSaveName, null);

                if (strDest == null)
                { // User cancelled the SaveAs
                    return false;
                }

                // The Local copy is what actually gets copied to the destination, so edits there
                // change every later export.
                string strExcelNameTemp = AppDomain.CurrentDomain.BaseDirectory.ToString() + "Local" + "\\"
                                              + GetPrintTemplateFolderName() + "\\" + strFileNameTemp;

                // Seeds Local from Resources/Template only when absent; an existing Local file is
                // never refreshed.
                if (!System.IO.File.Exists(strExcelNameTemp))
                {
                    File.Copy(AppDomain.CurrentDomain.BaseDirectory.ToString() +
                                                 "Resources/Template" + "\\" +
                                                 GetPrintTemplateFolderName() + "\\" +
                                                 strFileNameTemp, strExcelNameTemp);
                }

                // The destination may already exist because the user chose it in a save dialog.
                System.IO.File.Copy(strExcelNameTemp, strDest, true); // true = overwrite

                // Open Excel Application 
                objApp = new Microsoft.Office.Interop.Excel.Application();
                objBooks = objApp.Workbooks.Open(strDest, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                                         Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                                         Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
                // Interop sheet indexes are 1-based, so this is the first worksheet.
                objSheets = objBooks.Sheets[1];


                // Insert customer and shop information.
                MySqlCommand cmdOwner = new MySqlCommand("select * from owner where owner_id=@owner_id", MysqlClass.Connection);
                cmdOwner.Parameters.AddWithValue("@owner_id", Var.gstrOwnerID);
                myReader = cmdOwner.ExecuteReader();
                // Only the first owner row is used; if none matches, the company placeholders stay
                // in the sheet.
                if (myReader.Read())
                {
                    ExcelHelper.RepalceAllStrOnExcel(objSheets, ExcelHelper.FIELD_COMPANY_NAME, myReader["owner_name"].ToString(), false);
                    ExcelHelper.RepalceAllStrOnExcel(objSheets, ExcelHelper.FIELD_COMPANY_ADDRESS, myReader["address"].ToString(), false);
                    ExcelHelper.RepalceAllStrOnExcel(objSheets, ExcelHelper.FIELD_COMPANY_MOBILE, myReader["mobile"].ToString(), false);
                    ExcelHelper.RepalceAllStrOnExcel(objSheets, ExcelHelper.FIELD_COMPANY_TEL, myReader["tel"].ToString(), false);
                }

                // The reader is closed before the grid is written.
                if ((object)myReader != null)
                {
                    // Close DataReader 
                    if (!myReader.IsClosed)
                    { myReader.Close(); }
                    myReader = null;
                }

                // Get position for data grid
                int intGridRow = objSheets.UsedRange.Row - 1 + objSheets.UsedRange.Rows.Count;
                int intGridColumn = objSheets.UsedRange.Column - 1 + objSheets.UsedRange.Columns.Count;

                // Locates the template row by searching the used range for the amount placeholder.
                intStartDataPoint = ExcelHelper.GetStartRowNoOfDataGrid(objSheets, intGridRow, intGridColumn, FIELD_AMOUNT);

                // Add sales performance rows one by one.
                bolIsNextAdd = false;
                // Each pass inserts a copy of the template row at intStartDataPoint, pushing the
                // template down one row, then fills the copy. For two records at row 5: rows 5 and
                // 6 get data and the template ends at row 7.
                for (l = 0; l < col.Count; l++)
                {
                    // Insert a copy of the template row.
                    objSheets.Range["A" + intStartDataPoint.ToString()].EntireRow.Insert(
                        XlInsertShiftDirection.xlShiftDown,
                        objSheets.Range["A" + intStartDataPoint.ToString()].EntireRow.Copy()
                    );

                    // Records that at least one copy was inserted, so the leftover template row
                    // must be removed afterwards.
                    if (bolIsNextAdd == false)
                    {
                        bolIsNextAdd = true;
                    }

                    // Repeat the process for each columns.
                    for (j = 1; j <= intGridColumn; j++)
                    {
                        strCellRange = ExcelHelper.NumberToExcelColLetter(j);

                        // Hidden columns are skipped even if they hold a placeholder.
                        if (objSheets.Range[strCellRange + ":" + strCellRange].EntireColumn.Hidden == false)
                        {
                            if (objSheets.Cells[intStartDataPoint, j].Value2 != null)
                                strFieldName = objSheets.Cells[intStartDataPoint, j].Value2.Trim().ToString();
                            else
                                strFieldName = null;

                            if (strFieldName != null && strFieldName.Length > 0)
                            {
                                // Only cells holding one of these three placeholders are
                                // overwritten; other cells keep what was copied from the template.
                                if (strFieldName.Equals(FIELD_SN))
                                    objSheets.Cells[intStartDataPoint, j].Value2 = col[l].SN;
                                else if (strFieldName.Equals(FIELD_SALESMAN))  // Salesman
                                    objSheets.Cells[intStartDataPoint, j].Value2 = col[l].EmployeeName;
                                else if (strFieldName.Equals(FIELD_AMOUNT)) // Sales
                                    objSheets.Cells[intStartDataPoint, j].Value2 = col[l].SalesAmount;
                            }
                        }
                    }
                    // Auto fit height for each row.
                    ExcelHelper.SetAutoRowHeight(objSheets, intStartDataPoint);
                    // Now points at the template row again, which was shifted down by the insert.
                    intStartDataPoint++;
                }

                // Close DataReader 
                if ((object)myReader != null)
                {
                    if (!myReader.IsClosed)
                    { myReader.Close(); }
                    myReader = null;
                }

                // Removes the template row left below the data; with an empty collection it stays,
                // placeholders included.
                if (bolIsNextAdd == true)
                {
                    objSheets.Rows[intStartDataPoint, missing].Delete(XlDeleteShiftDirection.xlShiftUp);
                }

                // Replace date range.
                ExcelHelper.RepalceAllStrOnExcel(objSheets, ExcelHelper.FIELD_VOUCHER_DATE_RANGE, strDateRange, false);

                // Replace SUM information.
                ExcelHelper.RepalceAllStrOnExcel(objSheets, ExcelHelper.FIELD_TOTAL_AMOUNT, strTotalAmount, false);

                // Saves to strDest, the path the workbook was opened from.
                objBooks.Save();
                // Excel is left running for the user on success, so it is not killed below.
                objApp.Visible = true;
                blnIsProceeded = true;
            }
            catch (Exception ee)
            {
                // Any failure from copying, interop or the query ends here and the method returns
                // false.
                MessageBox.Show(ee.Message);
            }
            finally
            {
                // Close DataReader 
                if ((object)myReader != null)
                {
                    if (!myReader.IsClosed)
                    { myReader.Close(); }
                    myReader = null;
                }
                // Releases the worksheet COM reference.
                if (objSheets != null)
                {
                    // Release and Kill Process 
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(objSheets);
                    objSheets = null;
                }
                // Kills Excel only after a failure, so no hidden instance lingers.
                if (blnIsProceeded == false && objApp != null)
                {
                    KillProcess(objApp);
                }
            }
            return blnIsProceeded;
        }
        #endregion

    }
}
