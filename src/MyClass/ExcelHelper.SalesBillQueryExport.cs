/*
 * Fills an Excel sales-bill history report from a template with the rows of a query result and
 * leaves it open in Excel. The user picks a save path, the template is copied there and opened
 * through Excel interop, and placeholder text in the sheet is replaced with company details from
 * the owner table and with the date range. For each data row the template row is duplicated and
 * its placeholder cells are filled. The leftover template row is then deleted, the totals are
 * filled in and the workbook is saved. On failure the Excel process is ended; on success it stays
 * open for the user.
 */
using Microsoft.Office.Interop.Excel;
using MySql.Data.MySqlClient;
using System;
using System.Data;
using System.IO;
using System.Runtime.InteropServices;

namespace seltalor.MyClass
{
    partial class ExcelHelper
    {
        /// <summary>
        /// Returns false when the save dialog is cancelled or after an error that has been shown
        /// in a message box. Otherwise it returns true.
        /// </summary>
        public static bool ExportSalesBillQuery(DataSet ds, String strDateFrom, String strDateTo, String strTotalAmount)
        {
            // These are declared outside the try block so that the finally block can release the
            // sheet and end Excel after an error.
            Microsoft.Office.Interop.Excel.Application app = null;
            Microsoft.Office.Interop.Excel.Workbook xlsWorkBook = null;
            Microsoft.Office.Interop.Excel.Worksheet xlsWorkSheet = null;
            // This is passed as the column argument of Rows[...] when the leftover template row is
            // deleted.
            object misValue = System.Reflection.Missing.Value;
            MySqlDataReader reader = null;
            // startRowNo always points at the row about to be filled and moves down one row per
            // data row.
            int row = 0, startRowNo = 0;
            int colNo = 0;
            String fieldName;
            // This is set after the first insert and guards the deletion of the template row, so
            // an empty table leaves the template row in place.
            bool hasInsertRow = false;
            String colLetterSt;
            String strSubTitleString, strReportName, strSaveToPath;
            // The finally block kills the Excel process only while this is false, which is every
            // path except full success.
            bool isOpenExcel = false;

            try
            {
                MysqlClass.CloseCnn();

                //弹出存档路径
                strReportName = PblFunction.ReadTextFromLanguage("20424") + PblFunction.GetCurTimeStr(true) + ".xlsx"; //"销售单历史_日期时间.xlsx"
                // The same file name is used for the local template copy and for its seed copy
                // under Resources\Template.
                strSaveToPath = "bill_of_sale_history.xlsx";
                // Slashes in both dates become dashes and the two dates are joined with " ~ " for
                // the date-range placeholder.
                strSubTitleString = strDateFrom.Replace("/", "-") + " ~ " + strDateTo.Replace("/", "-");
                // A null result means the dialog was cancelled, so the method returns before Excel
                // is started and finally has nothing to end.
                String saveToPath = SaveAsExcel(strReportName, null);
                if (saveToPath == null) { return false; }

                //获取模板工作表文件
                String templatePath;
                templatePath = System.AppDomain.CurrentDomain.BaseDirectory.ToString() + @"Local\" + GetPrintTemplateFolderName() + @"\" + strSaveToPath;
                // When no local template exists yet, it is first seeded from the
                // Resources\Template folder.
                if (File.Exists(templatePath) == false)
                {
                    System.IO.File.Copy(System.AppDomain.CurrentDomain.BaseDirectory.ToString() + @"Resources\Template\" + GetPrintTemplateFolderName() + @"\" + strSaveToPath, templatePath);
                }

                //将模版文件保存到在用户选择的路径
                File.Copy(templatePath, saveToPath, true);

                //打开excel
                app = new Microsoft.Office.Interop.Excel.Application();
                // The copy at the chosen path is opened, not the template, so Save later writes
                // the report there and the template stays unchanged.
                xlsWorkBook = app.Workbooks.Open(saveToPath, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
                // Excel sheet indexes are 1-based, so this is the first sheet.
                xlsWorkSheet = xlsWorkBook.Sheets[1];

                //获取公司资料
                MySqlCommand ownerCmd = new MySqlCommand("select * from owner where owner_id=@owner_id", MysqlClass.Connection);
                ownerCmd.Parameters.AddWithValue("@owner_id", Var.gstrOwnerID);
                reader = ownerCmd.ExecuteReader();
                // Only the first owner row is used, and if none matches, the company placeholders
                // stay in the sheet as text.
                if (reader.Read())
                {
                    RepalceAllStrOnExcel(xlsWorkSheet, FIELD_COMPANY_NAME, reader["owner_name"].ToString(), false);
                    RepalceAllStrOnExcel(xlsWorkSheet, FIELD_COMPANY_ADDRESS, reader["address"].ToString(), false);
                    RepalceAllStrOnExcel(xlsWorkSheet, FIELD_COMPANY_MOBILE, reader["mobile"].ToString(), false);
                    RepalceAllStrOnExcel(xlsWorkSheet, FIELD_COMPANY_TEL, reader["tel"].ToString(), false);
                }
                // The reader is closed before the connection is used again.
                if (reader != null)
                {
                    if (!reader.IsClosed) { reader.Close(); }
                    reader = null;
                }

                //设置副标题
                RepalceAllStrOnExcel(xlsWorkSheet, FIELD_VOUCHER_DATE_RANGE, strSubTitleString, false);

                //判断是否需要插入新行(数据列)
                int maxRowNo = xlsWorkSheet.UsedRange.Row - 1 + xlsWorkSheet.UsedRange.Rows.Count;
                int maxColNo = xlsWorkSheet.UsedRange.Column - 1 + xlsWorkSheet.UsedRange.Columns.Count;
                // This is the template data row, located by searching the used range for the
                // amount placeholder.
                startRowNo = GetStartRowNoOfDataGrid(xlsWorkSheet, maxRowNo, maxColNo, FIELD_AMOUNT);
                hasInsertRow = false;

                for (row = 0; row < ds.Tables[0].Rows.Count; row++)
                {
                    // The row at startRowNo is copied and inserted at the same place, pushing the
                    // template down one row, so the row at startRowNo now holds a fresh copy of
                    // the placeholders to fill.
                    Range oRow = (Range)xlsWorkSheet.Range[("A" + startRowNo.ToString())].EntireRow;
                    oRow.Insert(XlInsertShiftDirection.xlShiftDown, oRow.Copy());

                    if (hasInsertRow == false) { hasInsertRow = true; }

                    //循环扫描列，查找特殊字段 
                    for (colNo = 1; colNo <= maxColNo; colNo++)
                    {
                        colLetterSt = NumberToExcelColLetter(colNo);
                        // Hidden columns are skipped, so their placeholders are left unfilled.
                        if ((Boolean)(xlsWorkSheet.Range[(colLetterSt + ":" + colLetterSt)].EntireColumn.Hidden) == false)
                        {
                            // Empty cells return a null Value2, which becomes a null field name
                            // and is ignored.
                            if (xlsWorkSheet.Cells[startRowNo, colNo].Value2 != null)
                            {
                                fieldName = xlsWorkSheet.Cells[startRowNo, colNo].Value2.ToString().Trim();
                            }
                            else
                            {
                                fieldName = null;
                            }
                            // A cell whose text matches none of the known placeholders is left as
                            // it is.
                            if (fieldName != null && fieldName.Length > 0)
                            {
                                if (fieldName.Equals(ExcelHelper.FIELD_SN))
                                {
                                    // This is the 1-based serial number, so the first data row
                                    // (row 0) gets "1".
                                    xlsWorkSheet.Cells[startRowNo, colNo].Value2 = (row + 1).ToString();
                                }
                                else if (fieldName.Equals(ExcelHelper.FIELD_VOUCHER_DATE))
                                {
                                    // Each placeholder is mapped to a fixed dataset column, and a
                                    // missing column throws and ends the export through the catch
                                    // block.
                                    xlsWorkSheet.Cells[startRowNo, colNo].Value2 = ds.Tables[0].Rows[row]["voucher_date_new"].ToString();
                                }
                                else if (fieldName.Equals(ExcelHelper.FIELD_VOUCHER_NO))
                                {
                                    xlsWorkSheet.Cells[startRowNo, colNo].Value2 = ds.Tables[0].Rows[row]["voucher_no"].ToString();
                                }
                                else if (fieldName.Equals(ExcelHelper.FIELD_CUSTOMER_NAME))
                                {
                                    xlsWorkSheet.Cells[startRowNo, colNo].Value2 = ds.Tables[0].Rows[row]["customer_name"].ToString();
                                }
                                else if (fieldName.Equals(ExcelHelper.FIELD_TOTAL_QTY))
                                {
                                    xlsWorkSheet.Cells[startRowNo, colNo].Value2 = ds.Tables[0].Rows[row]["total_qty_new"].ToString();
                                }
                                else if (fieldName.Equals(ExcelHelper.FIELD_AMOUNT))
                                {
                                    xlsWorkSheet.Cells[startRowNo, colNo].Value2 = ds.Tables[0].Rows[row]["total_amount_new"].ToString();
                                }
                                else if (fieldName.Equals(ExcelHelper.FIELD_DISCOUNT_RATE))
                                {
                                    xlsWorkSheet.Cells[startRowNo, colNo].Value2 = ds.Tables[0].Rows[row]["discount_rate_with_percent"].ToString();
                                }
                                else if (fieldName.Equals(ExcelHelper.FIELD_AMOUNT_DIS))
                                {
                                    xlsWorkSheet.Cells[startRowNo, colNo].Value2 = ds.Tables[0].Rows[row]["total_amount_after_discount_new"].ToString();
                                }
                                else if (fieldName.Equals(ExcelHelper.FIELD_THIS_COLLECTION))
                                {
                                    xlsWorkSheet.Cells[startRowNo, colNo].Value2 = ds.Tables[0].Rows[row]["this_collection_new"].ToString();
                                }
                                else if (fieldName.Equals(ExcelHelper.FIELD_SALESMAN))
                                {
                                    xlsWorkSheet.Cells[startRowNo, colNo].Value2 = ds.Tables[0].Rows[row]["sales_name"].ToString();
                                }
                                else if (fieldName.Equals(ExcelHelper.FIELD_CREATED_BY))
                                {
                                    xlsWorkSheet.Cells[startRowNo, colNo].Value2 = ds.Tables[0].Rows[row]["prepared_by_name"].ToString();
                                }
                                else if (fieldName.Equals(ExcelHelper.FIELD_MODIFIED_BY))
                                {
                                    xlsWorkSheet.Cells[startRowNo, colNo].Value2 = ds.Tables[0].Rows[row]["modified_by_name"].ToString();
                                }
                                else if (fieldName.Equals(ExcelHelper.FIELD_DESC))
                                {
                                    xlsWorkSheet.Cells[startRowNo, colNo].Value2 = ds.Tables[0].Rows[row]["description"].ToString();
                                }
                                else if (fieldName.Equals(ExcelHelper.FIELD_VOUCHER_NO_OF_SALES_ORDER))
                                {
                                    xlsWorkSheet.Cells[startRowNo, colNo].Value2 = ds.Tables[0].Rows[row]["order_voucher_no"].ToString();
                                }
                            }
                        }
                    }

                    //设置自动行高
                    SetAutoRowHeight(xlsWorkSheet, startRowNo);
                    // After the increment, startRowNo points at the template row again, which the
                    // next insert copies.
                    startRowNo++;
                }

                if (reader != null)
                {
                    if (!reader.IsClosed) { reader.Close(); }
                    reader = null;
                }

                //清除模板要资料行
                if (hasInsertRow) { ((Microsoft.Office.Interop.Excel.Range)xlsWorkSheet.Rows[startRowNo, misValue]).Delete(XlDeleteShiftDirection.xlShiftUp); }

                //替换定义字段值
                RepalceAllStrOnExcel(xlsWorkSheet, FIELD_VOUCHER_DATE_RANGE, strSubTitleString, false);          //副标题-单据日期范围
                // The totals are passed in by the caller and not computed from the data rows.
                RepalceAllStrOnExcel(xlsWorkSheet, FIELD_TOTAL_AMOUNT_DIS, strTotalAmount, false);                     //副标题-合计
                // If strTotalAmount does not parse as a decimal, this throws, the error is shown
                // and Excel is ended, but the copied file stays at the chosen path.
                RepalceAllStrOnExcel(xlsWorkSheet, FIELD_AMOUNT_IN_WORDS, PblFunction.AmountInWords(Decimal.Parse(strTotalAmount)), false);      //副标题-合计
                // The voucher count is the number of rows in the first table.
                RepalceAllStrOnExcel(xlsWorkSheet, FIELD_TOTAL_VOUCHER, ds.Tables[0].Rows.Count.ToString(), false);                     //副标题-合计

                //保存工作表
                xlsWorkBook.Save();
                // Excel is made visible and handed to the user, and the flag stops finally from
                // killing it.
                app.Visible = true;
                isOpenExcel = true;
                return true;
            }
            catch (Exception ex)
            {
                // After the message, control falls through finally to the return false at the end.
                System.Windows.MessageBox.Show(ex.Message);
            }
            finally
            {
                if (reader != null)
                {
                    if (!reader.IsClosed) { reader.Close(); }
                    reader = null;
                }
                if (xlsWorkSheet != null)
                {
                    // The worksheet COM reference is released on every path, while the application
                    // is left running when it was shown to the user.
                    Marshal.ReleaseComObject(xlsWorkSheet);
                    xlsWorkSheet = null;
                }
                // On any early exit or error the Excel instance created here is ended, so no
                // hidden Excel process is left running.
                if (isOpenExcel == false)
                {
                    if (app != null)
                    {
                        //退出，要不EXCEL沿残留在进程中
                        KillProcess(app);
                    }
                }
            }
            // This is reached only after an exception has been caught and shown.
            return false;
        }
    }
}
