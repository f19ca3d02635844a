/*
 * Exports running-account entries to a new Excel workbook built from a template sheet, then leaves
 * the workbook open for the user. A save path is obtained first, and the template is copied to it.
 * The owner's company details then replace the company placeholders on the first sheet. Each entry
 * gets its own copy of the template's placeholder row, and each copy is filled column by column.
 * Finally, the placeholder row is removed, the date range and totals are written, the file is
 * saved and Excel is shown; on failure, the Excel process is killed in finally.
 */
using Excel = Microsoft.Office.Interop.Excel;
using System;
using System.Linq;
using MySql.Data.MySqlClient;
using System.Windows;
using System.Printing;
using System.Windows.Xps;
using System.IO;
using seltalor.MyClass;
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;

namespace seltalor.MyClass
{
    partial class ExcelHelper
    {
        /// <summary>
        /// Takes the totals as preformatted strings and writes them unchanged. Returns true only
        /// after the workbook is saved and made visible.
        /// </summary>
        public static bool ExportRunningAccount(ObservableCollection<RunningAccountClass> col, string strDateFrom, string strDateTo, string strTotalIncome, string strTotalExpense, string strTotalBalance)
        {
            Excel.Application objExcelApp = null;
            Excel.Workbook objWkBook = null;
            Excel.Worksheet objWkSheet = null;
            Excel.Range rg = null;
            object misValue = System.Reflection.Missing.Value;
            MySqlDataReader reader = null;

            int i;
            int nCol = 0;
            int nAvaRow, nAvaCol, nStartRow;

            string sTemp;
            bool bNeedDeleteRow = false;
            string strValue, strFile, strFileExcelTemplate, strRange;
            string filePath;
            bool blnSuccess = false;

            try
            {
                MysqlClass.CloseCnn();

                // The file name is a language-table text plus the current time string, so repeated
                // exports get distinct default names.
                strFile = PblFunction.ReadTextFromLanguage("20717") + PblFunction.GetCurTimeStr(true) + ".xlsx";
                strFileExcelTemplate = "journal_account.xlsx";
                // Slashes in both dates become dashes, and the two are joined with " ~ " to fill
                // the date-range placeholder.
                strRange = strDateFrom.Replace("/", "-") + " ~ " + strDateTo.Replace("/", "-");
                // A null path ends the export before any file or Excel work happens.
                filePath = SaveAsExcel(strFile, null);
                if (filePath == null)
                {
                    return false;
                }

                string strTemplatePath, strExistTemplatePath;
                strTemplatePath = AppDomain.CurrentDomain.BaseDirectory.ToString() + @"Resources\Template\" + GetPrintTemplateFolderName() + @"\" + strFileExcelTemplate;
                strExistTemplatePath = AppDomain.CurrentDomain.BaseDirectory.ToString() + @"Local\" + GetPrintTemplateFolderName() + @"\" + strFileExcelTemplate;

                // The shipped template is copied into the Local folder only once; later exports
                // read the Local copy, so changes made to it persist and are never overwritten
                // from Resources.
                if(!File.Exists(strExistTemplatePath))
                {
                    File.Copy(strTemplatePath, strExistTemplatePath);
                }
                
                // Overwrite is true, so a file already at the chosen path is replaced by the
                // template copy.
                File.Copy(strExistTemplatePath, filePath, true);

                objExcelApp = new Excel.Application();
                objWkBook = objExcelApp.Workbooks.Open(filePath,
                    Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                    Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                    Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                    Type.Missing, Type.Missing);

                // Excel sheet indexes are 1-based, so this is the first sheet.
                objWkSheet = objWkBook.Sheets[1];

                #region update user defined title on excel
                UpdateUDFTitle(objWkSheet);
                #endregion

                #region update company profile
                string strCompanyName = "";
                string strCompanyAddress = "";
                string strCompanyMobile = "";
                string strCompanyTel = "";
                MySqlCommand cmdOwner = new MySqlCommand("select * from owner where owner_id=@owner_id", MysqlClass.Connection);
                cmdOwner.Parameters.AddWithValue("@owner_id", Var.gstrOwnerID);
                reader = cmdOwner.ExecuteReader();
                // If no owner row matches, the company placeholders are left in the sheet as they
                // are.
                if (reader.Read())
                {
                    strCompanyName = reader["owner_name"].ToString();
                    strCompanyAddress = reader["address"].ToString();
                    strCompanyMobile = reader["mobile"].ToString();
                    strCompanyTel = reader["tel"].ToString();

                    RepalceAllStrOnExcel(objWkSheet, FIELD_COMPANY_NAME, strCompanyName, false);
                    RepalceAllStrOnExcel(objWkSheet, FIELD_COMPANY_ADDRESS, strCompanyAddress, false);
                    RepalceAllStrOnExcel(objWkSheet, FIELD_COMPANY_MOBILE, strCompanyMobile, false);
                    RepalceAllStrOnExcel(objWkSheet, FIELD_COMPANY_TEL, strCompanyTel, false);
                }

                if (reader != null)
                {
                    if (!reader.IsClosed)
                    {
                        reader.Close();
                    }
                    reader = null;
                }
                #endregion

                // UsedRange may not start at row 1, so its start offset is added to its row count.
                // For example, a used range starting at row 3 with 10 rows gives a last row of 12;
                // columns are handled the same way.
                nAvaRow = (objWkSheet.UsedRange.Row - 1) + objWkSheet.UsedRange.Rows.Count;
                nAvaCol = (objWkSheet.UsedRange.Column - 1) + objWkSheet.UsedRange.Columns.Count;
                // The bounds and the voucher-date marker are passed in to find the template's data
                // row. Entries are inserted at that row.
                nStartRow = ExcelHelper.GetStartRowNoOfDataGrid(objWkSheet, nAvaRow, nAvaCol, FIELD_VOUCHER_DATE);

                bNeedDeleteRow = false;

                for (i = 0; i < col.Count; i++)
                {
                    // Each pass copies the row at nStartRow, which is always the template row, and
                    // inserts the copy above it. The template moves down one row, and the copy at
                    // nStartRow, still holding placeholders, is the row filled below.
                    rg = objWkSheet.get_Range("A" + nStartRow.ToString(), misValue).EntireRow;
                    rg.Insert(Excel.XlInsertShiftDirection.xlShiftDown, rg.Copy());
                    // The flag records that at least one copy was inserted. With an empty
                    // collection, the template row stays in the sheet with its placeholders.
                    if (!bNeedDeleteRow)
                    {
                        bNeedDeleteRow = true;
                    }

                    for (nCol = 1; nCol <= nAvaCol; nCol++)
                    {
                        strValue = ExcelHelper.NumberToExcelColLetter(nCol);

                        // Hidden columns are skipped, so any placeholders in them stay as copied
                        // from the template.
                        if ((bool)(objWkSheet.get_Range(strValue + ":" + strValue, misValue).EntireColumn.Hidden == false))
                        {
                            if (objWkSheet.Cells[nStartRow, nCol].Value2 != null)
                            {
                                sTemp = objWkSheet.Cells[nStartRow, nCol].Value2.ToString().Trim();
                            }
                            else
                            {
                                sTemp = null;
                            }

                            // A cell's trimmed text must equal a field marker exactly; cells
                            // matching no marker keep the template content.
                            if (sTemp != null && sTemp.Length > 0)
                            {
                                if (sTemp.Equals(FIELD_SN))
                                {
                                    // The serial number is 1-based, so the first entry gets "1".
                                    objWkSheet.Cells[nStartRow, nCol].Value2 = (i + 1).ToString();
                                }
                                else if (sTemp.Equals(FIELD_VOUCHER_DATE))
                                {
                                    objWkSheet.Cells[nStartRow, nCol].Value2 = col[i].VoucherDate;
                                }
                                else if (sTemp.Equals(FIELD_BRIEF))
                                {
                                    objWkSheet.Cells[nStartRow, nCol].Value2 = col[i].Brief;
                                }
                                else if (sTemp.Equals(FIELD_VOUCHER_NO))
                                {
                                    objWkSheet.Cells[nStartRow, nCol].Value2 = col[i].VoucherNo;
                                }
                                else if (sTemp.Equals(FIELD_RELATED_UNIT))
                                {
                                    objWkSheet.Cells[nStartRow, nCol].Value2 = col[i].RelatedUnit;
                                }
                                else if (sTemp.Equals(FIELD_ACCOUNT))
                                {
                                    objWkSheet.Cells[nStartRow, nCol].Value2 = col[i].AccountName;
                                }
                                else if (sTemp.Equals(FIELD_INCOME))
                                {
                                    objWkSheet.Cells[nStartRow, nCol].Value2 = col[i].IncomeShow;
                                }
                                else if (sTemp.Equals(FIELD_EXPENSE))
                                {
                                    objWkSheet.Cells[nStartRow, nCol].Value2 = col[i].ExpenseShow;
                                }
                            }
                        }
                    }

                    // set every line autofit row height
                    ExcelHelper.SetAutoRowHeight(objWkSheet, nStartRow);

                    // After the increment, nStartRow points at the template row again, which was
                    // pushed down by the insert.
                    nStartRow = nStartRow + 1;
                }

                if (reader != null)
                {
                    if (!reader.IsClosed)
                    {
                        reader.Close();
                    }
                    reader = null;
                }

                // Once the loop ends, nStartRow is the template row, so deleting it leaves only
                // the filled rows.
                if (bNeedDeleteRow)
                {
                    objWkSheet.Rows[nStartRow, misValue].Delete(Excel.XlDeleteShiftDirection.xlShiftUp);
                }

                // The date range and totals are written after the rows are inserted, so the
                // inserts do not disturb them.
                ExcelHelper.RepalceAllStrOnExcel(objWkSheet, FIELD_VOUCHER_DATE_RANGE, strRange, false);
                ExcelHelper.RepalceAllStrOnExcel(objWkSheet, FIELD_TOTAL_INCOME, strTotalIncome, false);
                ExcelHelper.RepalceAllStrOnExcel(objWkSheet, FIELD_TOTAL_EXPENSE, strTotalExpense, false);
                ExcelHelper.RepalceAllStrOnExcel(objWkSheet, FIELD_TOTAL_BALANCE, strTotalBalance, false);

                objWkBook.Save();

                // Excel is left running and visible for the user. Because success is set, finally
                // does not kill the process.
                objExcelApp.Visible = true;
                blnSuccess = true;
            }

            catch (Exception e)
            {
                // Any failure, including a missing template or a database error, is shown to the
                // user, and false is returned.
                MessageBox.Show(e.Message);
            }

            finally
            {
                #region finally
                if (reader != null)
                {
                    if (!reader.IsClosed)
                    {
                        reader.Close();
                    }
                    reader = null;
                }

                // Only the worksheet reference is released here; the workbook and application
                // references are not.
                if (objWkSheet != null)
                {
                    Marshal.ReleaseComObject(objWkSheet);
                    objWkSheet = null;
                }

                // The process is killed only when the export did not finish, so a partly built
                // workbook is not left open.
                if (blnSuccess == false && objExcelApp != null)
                {
                    ExcelHelper.KillProcess(objExcelApp);
                }
                #endregion
            }

            // False is returned when an exception was caught and shown, or the save dialog was
            // cancelled.
            return blnSuccess;
        }
    }
}
