/*
 * Exports a list of due amounts to an Excel workbook built from a template, then leaves that
 * workbook open in a visible Excel window. ExportDue picks the receivable or payable template and
 * copies it to the path returned by SaveAsExcel. It fills the company details from the owner table
 * and repeats a placeholder row once per due item, then substitutes the date range and the total.
 * Placeholders are located by the FIELD_ constants and written through RepalceAllStrOnExcel. On
 * failure the error is shown in a message box, the Excel instance is killed and false is returned.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using Excel = Microsoft.Office.Interop.Excel;

namespace seltalor.MyClass
{
    partial class ExcelHelper
    {
        /// <summary>
        /// Returns true only after the workbook was saved and made visible. blnIsCustomer selects
        /// the receivable template and title text, otherwise the payable ones are used. strTotalDue
        /// is written exactly as passed, with no formatting applied here.
        /// </summary>
        public static bool ExportDue(bool blnIsCustomer, ObservableCollection<DueClass> colDue, string strDateFrom, string strDateTo, string strTotalDue)
        {
            Excel.Application objXLApp = null;
            Excel.Workbook objXLWorkBook = null;
            Excel.Worksheet objXLWorkSheet = null;
            object objOpt = System.Reflection.Missing.Value;
            MySql.Data.MySqlClient.MySqlDataReader rdr = null;
            int i, j;
            int intRow, intColumn;
            string strSearch;
            bool blnHaveTarget = false;
            string strFileName, strTemplateFolder, strTemplateExcelFilePath, strDateRange;
            bool blnIsReleaseExcelIns = false;

            try
            {
                MysqlClass.CloseCnn();

                if (blnIsCustomer)
                {
                    strFileName = PblFunction.ReadTextFromLanguage("20429");
                    strTemplateFolder = "account_receivable.xlsx";
                }
                else
                {
                    strFileName = PblFunction.ReadTextFromLanguage("20516");
                    strTemplateFolder = "accounts_payable.xlsx";
                }

                // Slashes in both dates become dashes, so "a/b" turns into "a-b". The joined range
                // becomes part of the file name, giving title(from ~ to).xlsx, and later fills the
                // range placeholder.
                strDateRange = strDateFrom.Replace("/", "-") + " ~ " + strDateTo.Replace("/", "-");

                strFileName += "(" + strDateRange;
                strFileName += ")";
                strFileName += ".xlsx";

                // A null path ends the export with false before any file is copied or Excel is
                // started.
                string strFilePath = SaveAsExcel(strFileName);

                if(strFilePath == null)
                {
                    return false;
                }

                // The working template sits under Local in the folder named by
                // GetPrintTemplateFolderName. When it is missing, it is first seeded from the
                // matching Resources\Template folder.
                strTemplateExcelFilePath = AppDomain.CurrentDomain.BaseDirectory.ToString() + @"Local\" + GetPrintTemplateFolderName() + @"\" + strTemplateFolder;

                //If not exist copy file from Resources/Template folder to Local folder
                if (!File.Exists(strTemplateExcelFilePath))
                {
                    string strLocalFilePath = AppDomain.CurrentDomain.BaseDirectory.ToString() + @"Resources\Template\" + GetPrintTemplateFolderName() + @"\" + strTemplateFolder;

                    File.Copy(strLocalFilePath, strTemplateExcelFilePath);
                }

                // The output path is overwritten with a fresh copy of the template, so Excel edits
                // only the copy and the template itself is left unchanged.
                File.Copy(strTemplateExcelFilePath, strFilePath, true);

                // From here on an exception must pass through the finally block, which kills this
                // Excel instance.
                objXLApp = (Excel.Application)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("00024500-0000-0000-C000-000000000046")));
                objXLWorkBook = objXLApp.Workbooks.Open(strFilePath);

                objXLWorkSheet = objXLWorkBook.Sheets[1];

                MySql.Data.MySqlClient.MySqlCommand comm = new MySql.Data.MySqlClient.MySqlCommand("select * from owner where owner_id=@owner_id", MysqlClass.Connection);
                comm.Parameters.AddWithValue("@owner_id", Var.gstrOwnerID);

                // Name, address, mobile and tel placeholders are filled from the first owner row
                // matching Var.gstrOwnerID. If no row matches, those placeholders stay in the
                // sheet as text.
                rdr = comm.ExecuteReader();
                if (rdr.Read())
                {
                    RepalceAllStrOnExcel(objXLWorkSheet, FIELD_COMPANY_NAME, rdr["owner_name"].ToString());
                    RepalceAllStrOnExcel(objXLWorkSheet, FIELD_COMPANY_ADDRESS, rdr["address"].ToString());
                    RepalceAllStrOnExcel(objXLWorkSheet, FIELD_COMPANY_MOBILE, rdr["mobile"].ToString());
                    RepalceAllStrOnExcel(objXLWorkSheet, FIELD_COMPANY_TEL, rdr["tel"].ToString());
                }

                if (rdr != null)
                {
                    if (!rdr.IsClosed) rdr.Close();
                    rdr = null;
                }
                
                // The last used row and column are the used range's origin plus its size minus
                // one. For example, a range starting at row 3 with 20 rows ends at row 22. These
                // bounds limit the search for the row holding the serial-number placeholder.
                intRow = objXLWorkSheet.UsedRange.Row - 1 + objXLWorkSheet.UsedRange.Rows.Count;
                intColumn = objXLWorkSheet.UsedRange.Column - 1 + objXLWorkSheet.UsedRange.Columns.Count;

                int intStartRow = GetStartRowNoOfDataGrid(objXLWorkSheet, intRow, intColumn, FIELD_SN);

                blnHaveTarget = false;
                
                for (i = 0; i < colDue.Count; i++)
                {
                    // Each pass inserts a copy of the template row at intStartRow, which pushes
                    // the template one row down, and then fills the copy. With the template at row
                    // 5 and two items, rows 5 and 6 receive data and the template ends up at row
                    // 7.
                    Excel.Range line = objXLWorkSheet.get_Range("A" + intStartRow.ToString()).EntireRow;
                    line.Insert(Excel.XlInsertShiftDirection.xlShiftDown, line.Copy());

                    if (!blnHaveTarget)
                    {
                        blnHaveTarget = true;
                    }

                    for (j = 1; j <= intColumn; j++)
                    {
                        string colLetter = NumberToExcelColLetter(j);

                        // Hidden columns are skipped, so any placeholder placed in them is left as
                        // plain text.
                        if (objXLWorkSheet.get_Range(colLetter + ":" + colLetter, objOpt).EntireColumn.Hidden == false)
                        {
                            if (objXLWorkSheet.Cells[intStartRow, j].Value2 != null)
                            {
                                strSearch = objXLWorkSheet.Cells[intStartRow, j].Value2.ToString().Trim();
                            }
                            else
                            {
                                strSearch = null;
                            }

                            // Empty cells and unrecognised text pass through unchanged. Customer
                            // and supplier name placeholders both take CustomerSupplierName, so
                            // one item class serves both templates.
                            if (strSearch != null && strSearch.Length > 0)
                            {
                                if (strSearch.Equals(FIELD_SN))
                                {
                                    objXLWorkSheet.Cells[intStartRow, j].Value2 = colDue[i].SN;
                                }
                                else if(strSearch.Equals(FIELD_CUSTOMER_NAME))
                                {
                                    objXLWorkSheet.Cells[intStartRow, j].Value2 = colDue[i].CustomerSupplierName;
                                }
                                else if (strSearch.Equals(FIELD_SUPPLIER_NAME))
                                {
                                    objXLWorkSheet.Cells[intStartRow, j].Value2 = colDue[i].CustomerSupplierName;
                                }
                                else if (strSearch.Equals(FIELD_DUE_INITIAL))
                                {
                                    objXLWorkSheet.Cells[intStartRow, j].Value2 = colDue[i].DueInitial;
                                }
                                else if (strSearch.Equals(FIELD_DUE_ADDED))
                                {
                                    objXLWorkSheet.Cells[intStartRow, j].Value2 = colDue[i].DueAdded;
                                }
                                else if (strSearch.Equals(FIELD_DUE_END))
                                {
                                    objXLWorkSheet.Cells[intStartRow, j].Value2 = colDue[i].DueEnd;
                                }
                            }
                        }
                    }

                    SetAutoRowHeight(objXLWorkSheet, intStartRow);

                    // After the increment, intStartRow points at the template row again.
                    intStartRow++;
                }

                if (rdr != null)
                {
                    if (!rdr.IsClosed) rdr.Close();
                    rdr = null;
                }

                // The leftover template row is deleted only when at least one item was written.
                // With an empty list the template row stays in place with its placeholders.
                if (blnHaveTarget == true) objXLWorkSheet.Rows[intStartRow, objOpt].Delete(Excel.XlDeleteShiftDirection.xlShiftUp);

                // The range and total are replaced after rows are inserted, so placeholders below
                // the grid are found at their shifted positions.
                RepalceAllStrOnExcel(objXLWorkSheet, FIELD_VOUCHER_DATE_RANGE, strDateRange);
                RepalceAllStrOnExcel(objXLWorkSheet, FIELD_TOTAL_DUE, strTotalDue);

                objXLWorkBook.Save();

                // Once visible, the Excel instance belongs to the user. The flag stops the finally
                // block from killing it.
                objXLApp.Visible = true;
                blnIsReleaseExcelIns = true;
                
            }
            catch (Exception e)
            {
                // The finally block runs before false is returned, so on an error the reader is
                // closed and Excel is killed.
                System.Windows.MessageBox.Show(e.Message);
                return false;
            }
            finally
            {
                if (rdr != null)
                {
                    if (!rdr.IsClosed) rdr.Close();
                    rdr = null;
                }

                if (objXLWorkSheet != null)
                {
                    // The worksheet reference is released in both outcomes. The application is
                    // killed only when the export did not reach the end.
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(objXLWorkSheet);
                    objXLWorkSheet = null;
                }

                //释放excel
                if (blnIsReleaseExcelIns == false)
                {
                    if (objXLApp != null) KillProcess(objXLApp);
                }
            }

            return true;
        }
    }
}
