/*
 * Exports a customer's receivable or a supplier's payable detail list into an Excel workbook made
 * from a template. ExportDueDetail builds the output file name and gets the output path from
 * SaveAsExcel. It copies the template to that path and opens it through Excel interop. Company
 * placeholders are filled from the owner row in MySQL, and one template data row is cloned and
 * filled for each item in colDue. The leftover template row is then removed and the header and
 * footer placeholders are replaced. On success the workbook is saved and Excel is left visible; on
 * any failure the Excel instance is handed to KillProcess and false is returned.
 */
using Excel = Microsoft.Office.Interop.Excel;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using MySql.Data.MySqlClient;
using MaterialDesignThemes.Wpf;
using System.Management;
using System.Printing;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Windows.Threading;

namespace seltalor.MyClass
{
    partial class ExcelHelper
    {
        /// <summary>
        /// Returns true only after the workbook is saved and shown. strDateFrom and strDateTo must
        /// not be null, because Replace is called on both.
        /// </summary>
        public static bool ExportDueDetail(bool blnIsCustomer, ObservableCollection<MoneyIOClass> colDue,
        string strCustomerSupplierName, string strDateFrom, string strDateTo, string strTotalDue)
        {
            Excel.Application oXL = null;
            Excel.Workbook oWB = null;
            Excel.Worksheet oSheet = null;
            object missing = Type.Missing;
            MySqlDataReader rdr = null;

            int i, j = 0;
            int iStartRowNo;
            int iLastRow;
            int iLastCol;

            bool blnDeleteShiftRows = false;
            string strCellValue;
            string strTemplateFile;
            string strTemplateFileName;
            bool blnSuccess = false;

            try
            {
                MysqlClass.CloseCnn();

                #region 檔名

                if (blnIsCustomer)
                {
                    //應收帳款明細
                    strTemplateFileName = PblFunction.ReadTextFromLanguage("10480");
                    strTemplateFile = "account_receivable_detail.xlsx";
                }
                else
                {
                    //應付帳款明細
                    strTemplateFileName = PblFunction.ReadTextFromLanguage("10481");
                    strTemplateFile = "accounts_payable_detail.xlsx";

                }

                // The name runs straight into the date range with no separator, and slashes in the
                // dates become hyphens. For example, "A" with "x/y" and "z/w" gives "(Ax-y ~
                // z-w)".
                strTemplateFileName = strTemplateFileName + "(" + strCustomerSupplierName;
                string strDateRange = strDateFrom.Replace("/", "-") + " ~ " + strDateTo.Replace("/", "-");
                strTemplateFileName = strTemplateFileName + strDateRange;
                strTemplateFileName = strTemplateFileName + ")";

                strTemplateFileName = strTemplateFileName + ".xlsx";
                // A null path from SaveAsExcel ends the export with false before any file,
                // database or Excel work happens.
                string strOutputFile = SaveAsExcel(strTemplateFileName, null);
                if (strOutputFile == null)
                {
                    return false;
                }

                // The copy under Local is the working template. It is seeded from
                // Resources\Template only when it is missing, so an existing local copy takes
                // precedence over the shipped one.
                string _strTemplateFile = AppDomain.CurrentDomain.BaseDirectory.ToString() + @"Local\" +
                GetPrintTemplateFolderName() + @"\" + strTemplateFile;
                if (!File.Exists(_strTemplateFile))
                {
                    File.Copy(AppDomain.CurrentDomain.BaseDirectory.ToString() + @"Resources\Template\" +
                    GetPrintTemplateFolderName() + @"\" + strTemplateFile, _strTemplateFile);
                }

                // The overwrite flag replaces any existing output file. Excel then edits only this
                // copy and never the template.
                File.Copy(_strTemplateFile, strOutputFile, true);
                oXL = new Excel.Application();
                oWB = oXL.Workbooks.Open(strOutputFile, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value,
                Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value);

                #endregion

                #region 來源檔格式

                // COM sheet indexes are 1-based, so this is the first sheet.
                oSheet = oWB.Sheets[1];

                MySqlCommand cmdOwner = new MySqlCommand("select * from owner where owner_id=@owner_id", MysqlClass.Connection);
                cmdOwner.Parameters.AddWithValue("@owner_id", Var.gstrOwnerID);
                rdr = cmdOwner.ExecuteReader();
                // When no owner row matches, the company placeholders stay in the sheet as their
                // raw tokens.
                if (rdr.Read())
                {
                    RepalceAllStrOnExcel(oSheet, FIELD_COMPANY_NAME, rdr["owner_name"].ToString(), false);
                    RepalceAllStrOnExcel(oSheet, FIELD_COMPANY_ADDRESS, rdr["address"].ToString(), false);
                    RepalceAllStrOnExcel(oSheet, FIELD_COMPANY_MOBILE, rdr["mobile"].ToString(), false);
                    RepalceAllStrOnExcel(oSheet, FIELD_COMPANY_TEL, rdr["tel"].ToString(), false);
                }

                // The reader is closed here because only the single owner row is needed, which
                // frees the connection early.
                if (rdr != null)
                {
                    if (!rdr.IsClosed)
                    {
                        rdr.Close();
                    }
                    rdr = null;
                }

                #endregion

                #region 取後端最後欄列

                // UsedRange need not start at A1, so the last row is its first row plus its row
                // count minus one. A range starting at row 3 with 10 rows ends at row 12.
                iLastRow = oSheet.UsedRange.Row - 1 + oSheet.UsedRange.Rows.Count;
                iLastCol = oSheet.UsedRange.Column - 1 + oSheet.UsedRange.Columns.Count;
                // The row holding the FIELD_SN token is taken as the template data row.
                iStartRowNo = GetStartRowNoOfDataGrid(oSheet, iLastRow, iLastCol, FIELD_SN);

                #endregion

                #region 資料列

                blnDeleteShiftRows = false;
                for (i = 0; i < colDue.Count; i++)
                {
                    // Copying the row and inserting at it puts a duplicate of the token row at
                    // iStartRowNo and pushes the original down one row. This keeps the template
                    // intact for the next item.
                    Excel.Range oCurrRow = oSheet.Range["A" + iStartRowNo.ToString(), Missing.Value].EntireRow;
                    oCurrRow.Insert(Excel.XlInsertShiftDirection.xlShiftDown, oCurrRow.Copy());
                    if (!blnDeleteShiftRows)
                    {
                        blnDeleteShiftRows = true;
                    }

                    // Only visible columns are filled. Tokens in hidden columns are left as they
                    // are.
                    for (j = 1; j <= iLastCol; j++)
                    {
                        string strColumnLetter;
                        strColumnLetter = NumberToExcelColLetter(j);
                        if (oSheet.Range[strColumnLetter + ":" + strColumnLetter, missing].EntireColumn.Hidden == false)
                        {
                            if (oSheet.Cells[iStartRowNo, j].Value2 != null)
                            {
                                strCellValue = oSheet.Cells[iStartRowNo, j].Value2.ToString().Trim();
                            }
                            else
                            {
                                strCellValue = null;
                            }

                            // A cell is replaced only when its trimmed text equals a token
                            // exactly. Cells with any other text keep it.
                            if (strCellValue != null && strCellValue.Length > 0)
                            {
                                if (strCellValue.Equals(FIELD_SN))
                                {
                                    oSheet.Cells[iStartRowNo, j].Value2 = colDue[i].SN;
                                }
                                else if (strCellValue.Equals(FIELD_VOUCHER_DATE))
                                {
                                    oSheet.Cells[iStartRowNo, j].Value2 = colDue[i].VoucherDate;
                                }
                                else if (strCellValue.Equals(FIELD_VOUCHER_TYPE))
                                {
                                    oSheet.Cells[iStartRowNo, j].Value2 = colDue[i].VoucherTypeName;
                                }
                                else if (strCellValue.Equals(FIELD_VOUCHER_NO))
                                {
                                    oSheet.Cells[iStartRowNo, j].Value2 = colDue[i].VoucherNo;
                                }
                                else if (strCellValue.Equals(FIELD_DUE_ADDED))
                                {
                                    oSheet.Cells[iStartRowNo, j].Value2 = colDue[i].DueAdded;
                                }
                                else if (strCellValue.Equals(FIELD_DUE_END))
                                {
                                    oSheet.Cells[iStartRowNo, j].Value2 = colDue[i].DueEnd;
                                }
                                else if (strCellValue.Equals(FIELD_DESC))
                                {
                                    oSheet.Cells[iStartRowNo, j].Value2 = colDue[i].Desc;
                                }
                            }
                        }
                    }
                    // After filling, the index moves to the original template row, which now sits
                    // one row lower. With the template at row 5 and three items, rows 5 to 7 are
                    // filled and the template ends at row 8.
                    SetAutoRowHeight(oSheet, iStartRowNo);
                    iStartRowNo = iStartRowNo + 1;
                }
                if (rdr != null)
                {
                    if (!rdr.IsClosed)
                    {
                        rdr.Close();
                    }
                    rdr = null;
                }

                #endregion

                #region 刪除樣本列
                // The flag is set only when at least one row was inserted. With an empty colDue
                // the template row stays in the sheet with its tokens.
                if (blnDeleteShiftRows)
                {
                    // iStartRowNo now points at the pushed-down template row, so deleting it
                    // leaves only the filled rows.
                    oSheet.Rows[iStartRowNo, missing].Delete(Excel.XlDeleteShiftDirection.xlShiftUp);
                }
                #endregion

                // Both the customer and supplier tokens get the same name, so either template's
                // placeholder is covered.
                RepalceAllStrOnExcel(oSheet, FIELD_CUSTOMER_NAME, strCustomerSupplierName, false);
                RepalceAllStrOnExcel(oSheet, FIELD_SUPPLIER_NAME, strCustomerSupplierName, false);
                RepalceAllStrOnExcel(oSheet, FIELD_VOUCHER_DATE_RANGE, strDateRange, false);
                RepalceAllStrOnExcel(oSheet, FIELD_TOTAL_DUE, strTotalDue, false);

                #region 存檔

                // The workbook was opened from strOutputFile, so Save writes the result to the
                // chosen output path.
                oWB.Save();

                #endregion

                // Excel is left running and visible for the user, which is why KillProcess is
                // called only on failure.
                oXL.Visible = true;

                blnSuccess = true;

            }
            catch (System.Exception ex)
            {
                // The error is shown here and swallowed, so the caller receives false after a
                // failure.
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // This covers an exception thrown while the owner reader was still open.
                if (rdr != null)
                {
                    if (!rdr.IsClosed)
                    {
                        rdr.Close();
                    }
                    rdr = null;
                }

                // Releases this method's COM reference to the worksheet.
                if (oSheet != null)
                {
                    Marshal.ReleaseComObject(oSheet);
                    oSheet = null;
                }

                // After a failure, the Excel instance that was started here is passed to
                // KillProcess so that it does not stay running.
                if (!blnSuccess)
                {
                    if (oXL != null)
                    {
                        KillProcess(oXL);
                    }
                }
            }
            return blnSuccess;
        }
    }
}
