/*
 * Fills a copy of a profit-and-loss Excel template with the given rows and shows the result in
 * Excel. It asks the user for a target file name, then copies the template there. It writes the
 * shop details from the owner table into the sheet. Next it repeats the template data row once per
 * item, fills each copy and removes the leftover template row. Last it fills the date range and
 * total placeholders. On success the workbook is saved and Excel stays open and visible; on
 * failure the error is shown and the Excel process is killed.
 */
using Microsoft.Office.Interop.Excel;
using seltalor;
using Microsoft.Win32;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;

namespace seltalor.MyClass {
    internal partial class ExcelHelper {
        #region //// Public Function ////

        #region //// ExportNetProfit ////
        /// <summary>
        /// Export กำไร - ขาดทุน
        /// </summary>
        /// <param name="colNetProfit">ข้อมูลรายการ</param>
        /// <param name="strDateFrom">วันที่จาก</param>
        /// <param name="strDateTo">วันที่ถึง</param>
        /// <param name="strTotalNetProfit">ยอดกำไรรวมสุดท้าย</param>
        /// <returns>True = ทำรายการสำเร็จ, False = ทำรายการไม่สำเร็จ</returns>
        public static bool ExportNetProfit(ObservableCollection<NetProfitClass> colNetProfit, string strDateFrom, string strDateTo, string strTotalNetProfit) {
            Microsoft.Office.Interop.Excel.Application excel = null;
            Microsoft.Office.Interop.Excel.Workbook wb = null;
            Microsoft.Office.Interop.Excel.Worksheet ws = null;
            object missValue = System.Reflection.Missing.Value;
            MySql.Data.MySqlClient.MySqlDataReader reader = null;
            int row;
            int col = 0;
            int startRow = 0;
            string fieldName;
            bool isHaveData = false;
            // Set true only after the save succeeds; the finally block uses it to choose between
            // leaving Excel open and killing it.
            bool successS = false;
            try {
                MysqlClass.CloseCnn();
                string strFileNameOmittingExtension = PblFunction.ReadTextFromLanguage("20719"); // กำไร - ขาดทุน
                // Slashes cannot appear in Windows file names, so they become dashes before the
                // range is used in the suggested file name.
                string strDateRange = strDateFrom.Replace("/", "-") + " ~ " + strDateTo.Replace("/", "-");
                string strNewFileName = ExcelHelper.SaveAsExcel(strFileNameOmittingExtension + "(" + strDateRange + ")" + ".xlsx");
                // A null name means no target file was chosen; returning here happens before Excel
                // is started, so there is nothing to release.
                if (strNewFileName == null) return false;

                // Each template folder keeps a local copy of the template, seeded from Resources
                // only when missing; later exports reuse that local file, so changes made to it
                // persist.
                string pathTemplate = System.AppDomain.CurrentDomain.BaseDirectory.ToString() + "Local\\" + GetPrintTemplateFolderName() + "\\net_profit.xlsx";
                if (File.Exists(pathTemplate) == false) {
                    File.Copy(System.AppDomain.CurrentDomain.BaseDirectory.ToString() + "Resources\\Template\\" + GetPrintTemplateFolderName() + "\\net_profit.xlsx", pathTemplate);
                }


                // Overwrite is true, so an existing file at the chosen path is replaced by a fresh
                // template copy.
                File.Copy(pathTemplate, strNewFileName, true);

                excel = new Microsoft.Office.Interop.Excel.Application();

                wb = excel.Workbooks.Open(strNewFileName, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing);
                ws = wb.Sheets[1];

                #region //// ข้อมูลร้าน ////
                MySql.Data.MySqlClient.MySqlCommand cmdOwner = new MySql.Data.MySqlClient.MySqlCommand("select * from owner where owner_id=@owner_id", MysqlClass.Connection);
                cmdOwner.Parameters.AddWithValue("@owner_id", Var.gstrOwnerID);
                reader = cmdOwner.ExecuteReader();
                // If no owner row matches, the company placeholders are left as written in the
                // template.
                if (reader.Read()) {
                    RepalceAllStrOnExcel(ws, FIELD_COMPANY_NAME, reader["owner_name"].ToString());
                    RepalceAllStrOnExcel(ws, FIELD_COMPANY_ADDRESS, reader["address"].ToString());
                    RepalceAllStrOnExcel(ws, FIELD_COMPANY_MOBILE, reader["mobile"].ToString());
                    RepalceAllStrOnExcel(ws, FIELD_COMPANY_TEL, reader["tel"].ToString());
                }
                // The reader is closed here so the connection is free for any later command.
                if (reader != null) {
                    if (!reader.IsClosed) {
                        reader.Close();
                    }
                    reader = null;
                }
                #endregion
                #region //// ประกาศตัวแปลที่จำเป็นก่อนวนลูป ////
                int numUsedCell_Row, numUsedCell_Col;
                // Last used row = first used row - 1 + used row count; a used range starting at
                // row 2 with 10 rows gives row 11. Columns are counted the same way.
                numUsedCell_Row = ws.UsedRange.Row - 1 + ws.UsedRange.Rows.Count;
                numUsedCell_Col = ws.UsedRange.Column - 1 + ws.UsedRange.Columns.Count;
                // The row found here is the template data row holding the field-name placeholders,
                // and the loop treats it as the first data row.
                startRow = GetStartRowNoOfDataGrid(ws, numUsedCell_Row, numUsedCell_Col, FIELD_SN);
                isHaveData = false;
                #endregion
                for (row = 0; row < colNetProfit.Count; row++) { // วนลูปตามจำนวนข้อมูลที่แสดงในแต่ละหน้า ////
                    // Copies the template row and inserts the copy at startRow, pushing the
                    // original down one row. With the template at row 8 and three items, rows 8, 9
                    // and 10 are filled and the untouched template ends at row 11.
                    ws.Range["A" + startRow, System.Type.Missing].EntireRow.Insert(Microsoft.Office.Interop.Excel.XlInsertShiftDirection.xlShiftDown, ws.Range["A" + startRow, System.Type.Missing].EntireRow.Copy(System.Type.Missing));
                    #region //// กำหนดค่าของ field ////
                    if (isHaveData == false) {
                        isHaveData = true;
                    }
                    for (col = 1; col <= numUsedCell_Col; col++) {
                        string columnName = ExcelHelper.NumberToExcelColLetter(col);
                        // Hidden columns are skipped, so their cells keep their template content.
                        if (ws.Range["" + columnName + ":" + columnName, missValue].EntireColumn.Hidden == false) {
                            if (ws.Cells[startRow, col].Value2 != null) {
                                fieldName = ws.Cells[startRow, col].Value2.ToString().Trim(); // Column ที่ถูกกำหนดค่า                                
                            }  else {
                                fieldName = null;
                            }

                            // Cells whose text matches none of the three field names keep their
                            // template content.
                            if (fieldName != null && fieldName.Length > 0) { // กำหนดค่าของ field ที่มีชื่อตรงกับที่ระบุใน Template
                                              #region //// กำหนดค่าของ field ตามประเภทของชื่อ field ////
                                if (fieldName.Equals(FIELD_SN)) { // ลำดับที่
                                    ws.Cells[startRow, col].Value2 = colNetProfit[row].SN;
                                } else if (fieldName.Equals(FIELD_DESC)) { // รายละเอียด
                                    ws.Cells[startRow, col].Value2 = colNetProfit[row].Desc;
                                } else if (fieldName.Equals(FIELD_AMOUNT)) { // จำนวนเงิน
                                    ws.Cells[startRow, col].Value2 = colNetProfit[row].Amount;
                                }
                                #endregion
                            }
                        }
                    }
                    #endregion  
                    // Adjusts the row height to the text just written, since long descriptions may
                    // wrap.
                    SetAutoRowHeight(ws, startRow);
                    // After the increment, startRow again points at the pushed-down template row,
                    // ready for the next copy.
                    startRow = startRow + 1;
                }

                #region //// ลบแถวที่ไม่มีข้อมูล ////
                if (reader != null) {
                    if (!reader.IsClosed) {
                        reader.Close();
                    }
                    reader = null;
                }
                // Removes the leftover template row; with an empty collection nothing was inserted
                // and the placeholder row stays in the sheet.
                if (isHaveData == true) {
                    ws.Rows[startRow, missValue].Delete(Microsoft.Office.Interop.Excel.XlDeleteShiftDirection.xlShiftUp);
                }
                #endregion

                // The date range uses the dash form built above, not the raw input strings.
                RepalceAllStrOnExcel(ws, FIELD_VOUCHER_DATE_RANGE, strDateRange); // วันที่จากและถึง
                RepalceAllStrOnExcel(ws, FIELD_TOTAL_NET_PROFIT, strTotalNetProfit); // ยอดกำไรรวมสุดท้าย

                wb.Save();
                // Excel is left open and visible for the user, which is why the finally block does
                // not kill it on success.
                excel.Visible = true;
                successS = true;
            } catch (Exception ex) {
                // Any failure, including a file copy or COM error, is reported here and leaves
                // successS false.
                System.Windows.MessageBox.Show(ex.Message);
            } finally {
                #region //// Release and Clear ////
                if (reader != null) {
                    if (!reader.IsClosed) {
                        reader.Close();
                    }
                    reader = null;
                }
                if (ws != null) {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(ws);
                    ws = null;
                }
                // On failure the Excel process is killed so no hidden instance is left running
                // behind a half-filled file.
                if (successS == false && excel != null) {
                    ExcelHelper.KillProcess(excel);
                }
                #endregion
            }
            // This returns false when an exception was caught and shown.
            return successS;
        }
        #endregion
        #endregion
    }
}
