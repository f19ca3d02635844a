/*
 * Builds a sales-by-goods Excel report by copying a template workbook to a new path, filling its
 * placeholders, and leaving Excel open on the result. Company details come from the owner row in
 * MySQL. The data row is found by locating the amount placeholder; that row is copied once per
 * item and each copy's placeholder cells are overwritten with the item's values. The leftover
 * template row is then removed, and the date-range and total placeholders are filled. On any error
 * a message box is shown and the Excel process is killed; on success the workbook is saved and
 * Excel is made visible.
 */
using Microsoft.Office.Interop.Excel;
using MySql.Data.MySqlClient;
using System;
using System.Collections.ObjectModel;
using System.Windows;

#pragma warning disable 1591

namespace seltalor.MyClass
{
    partial class ExcelHelper
    {
        /// <summary>
        /// Returns true only after the workbook is saved and shown. It returns false if SaveAsExcel
        /// gives no path, or if any step throws, including a strTotalAmount that decimal.Parse
        /// cannot read.
        /// </summary>
        public static bool ExportSSByGoods(ObservableCollection<SSByGoodsClass> col, string strDateFrom, string strDateTo, string strTotalQty, string strTotalAmount)
        {
            Microsoft.Office.Interop.Excel.Application excel = null;
            Workbook workbook = null;
            Worksheet worksheet = null;

            object missing = Type.Missing;
            MySqlDataReader ldr = null;
            int i;
            int j;
            int iStartRowNo;

            int iUsedRowCount;
            int iUsedColCount;

            String str =null;
            String strFileName = null;
            String strPath = null;
            String strTemplateFilePath = null;
            String strNewFilePath = null;
            String strDateRange = null;

            bool hidedRowCountFlag = false;

            bool successflag = false;

            try
            {
                MysqlClass.CloseCnn();

                // The file name is the localized text with id 20426 followed by the current time
                // string.
                strFileName = PblFunction.ReadTextFromLanguage("20426") + PblFunction.GetCurTimeStr(true) + ".xlsx";
                strPath = "sales_statistics_by_goods.xlsx";

                // Each slash in both dates becomes a dash, and the two dates are joined with " ~ "
                // to fill the date-range placeholder.
                strDateRange = strDateFrom.Replace("/", "-") + " ~ " + strDateTo.Replace("/", "-");

                strNewFilePath = SaveAsExcel(strFileName, null);
                // No path means nothing is exported, and the method returns before Excel is
                // started, so there is nothing to clean up.
                if (strNewFilePath == null)
                {
                    return false;
                }

                // The template is read from a local folder that is seeded once from
                // Resources\Template when the file is missing there.
                strTemplateFilePath = AppDomain.CurrentDomain.BaseDirectory.ToString() + "Local\\" + GetPrintTemplateFolderName() + "\\" + strPath;
                if (System.IO.File.Exists(strTemplateFilePath) == false)
                {
                    System.IO.File.Copy(AppDomain.CurrentDomain.BaseDirectory.ToString() + "Resources\\Template\\" + GetPrintTemplateFolderName() + "\\" + strPath, strTemplateFilePath);
                }

                // Overwrite is true, so exporting to an existing path replaces that file.
                System.IO.File.Copy(strTemplateFilePath, strNewFilePath, true);

                excel = new Microsoft.Office.Interop.Excel.Application();
                workbook = excel.Workbooks.Open(strNewFilePath, missing, missing, missing, missing, missing, missing, missing, missing, missing, missing, missing, missing, missing, missing);
                worksheet = excel.Sheets[1];

                UpdateUDFTitle(worksheet);

                MySqlCommand ownerCmd = new MySqlCommand("select * from owner where owner_id=@owner_id", MysqlClass.Connection);
                ownerCmd.Parameters.AddWithValue("@owner_id", Var.gstrOwnerID);
                ldr = ownerCmd.ExecuteReader();
                // If no owner row is found, the company placeholders stay in the sheet as literal
                // text.
                if (ldr.Read())
                {
                    RepalceAllStrOnExcel(worksheet, FIELD_COMPANY_NAME, ldr["owner_name"].ToString(), false);
                    RepalceAllStrOnExcel(worksheet, FIELD_COMPANY_ADDRESS, ldr["address"].ToString(), false);
                    RepalceAllStrOnExcel(worksheet, FIELD_COMPANY_MOBILE, ldr["mobile"].ToString(), false);
                    RepalceAllStrOnExcel(worksheet, FIELD_COMPANY_TEL, ldr["tel"].ToString(), false);
                }

                // The reader is closed here so it does not stay open on the shared connection
                // during the long Excel work.
                if (ldr != null)
                {
                    if (ldr.IsClosed == false)
                    {
                        ldr.Close();
                    }
                    ldr = null;
                }

                // UsedRange can start below row 1, so its start offset is added to get the last
                // used row. For example, a range starting at row 3 with 10 rows gives 3 - 1 + 10 =
                // 12. Columns are counted the same way.
                iUsedRowCount = worksheet.UsedRange.Row - 1 + worksheet.UsedRange.Rows.Count;
                iUsedColCount = worksheet.UsedRange.Column - 1 + worksheet.UsedRange.Columns.Count;

                // The row that holds the amount placeholder is treated as the template data row.
                iStartRowNo = GetStartRowNoOfDataGrid(worksheet, iUsedRowCount, iUsedColCount, FIELD_AMOUNT);

                hidedRowCountFlag = false;
                for (i = 0; i < col.Count; i++)
                {
                    // Inserting a copy of the template row above it pushes the template down by
                    // one. iStartRowNo then points at the new copy, which still holds the
                    // placeholders, and the template sits just below it.
                    Range worksheetRow = worksheet.get_Range("A" + iStartRowNo, System.Reflection.Missing.Value).EntireRow;
                    worksheetRow.Insert(XlInsertShiftDirection.xlShiftDown, worksheetRow.Copy(Type.Missing));

                    // This flag becomes true once any row is inserted. With an empty collection it
                    // stays false, and the template row is left in place.
                    if (hidedRowCountFlag == false)
                    {
                        hidedRowCountFlag = true;
                    }

                    for (j = 1; j <= iUsedColCount; j++)
                    {
                        String strColName = NumberToExcelColLetter(j);

                        // Hidden columns are skipped, so any placeholders in them stay in the
                        // copied rows.
                        if (worksheet.get_Range(strColName + ":" + strColName, missing).EntireColumn.Hidden == false)
                        {
                            // The copied cell's trimmed text is read to decide which field, if
                            // any, goes into it.
                            if (worksheet.Cells[iStartRowNo, j].Value2 != null) { str = worksheet.Cells[iStartRowNo, j].Value2.ToString().Trim(); } else { str = null; }
                            if (str != null && str.Length > 0)
                            {
                                // A cell whose text matches none of these fields keeps whatever
                                // was copied from the template.
                                if (str.Equals(FIELD_SN))            //No
                                {
                                    worksheet.Cells[iStartRowNo, j].Value2 = col[i].SN;
                                }
                                else if (str.Equals(FIELD_GOODS_CODE))       //货号
                                {
                                    worksheet.Cells[iStartRowNo, j].Value2 = col[i].GoodsCode;
                                }
                                else if (str.Equals(FIELD_BARCODE))       //条码
                                {
                                    worksheet.Cells[iStartRowNo, j].Value2 = col[i].Barcode;
                                }
                                else if (str.Equals(FIELD_BRAND))       //品牌
                                {
                                    worksheet.Cells[iStartRowNo, j].Value2 = col[i].BrandName;

                                }
                                else if (str.Equals(FIELD_GOODS_NAME))       //产品名称
                                {
                                    worksheet.Cells[iStartRowNo, j].Value2 = col[i].GoodsName;
                                }
                                else if (str.Equals(FIELD_MODEL))       //型号
                                {
                                    worksheet.Cells[iStartRowNo, j].Value2 = col[i].Model;
                                }
                                else if (str.Equals(FIELD_SPEC))       //规格
                                {
                                    worksheet.Cells[iStartRowNo, j].Value2 = col[i].Spec;
                                }
                                else if (str.Equals(FIELD_REMARK))       //Remark
                                {
                                    worksheet.Cells[iStartRowNo, j].Value2 = col[i].Remark;
                                }
                                else if (str.Equals(FIELD_UDF1))       //UDF1
                                {
                                    worksheet.Cells[iStartRowNo, j].Value2 = col[i].UDF1;
                                }
                                else if (str.Equals(FIELD_UDF2))       //UDF2
                                {
                                    worksheet.Cells[iStartRowNo, j].Value2 = col[i].UDF2;
                                }
                                else if (str.Equals(FIELD_UDF3))       //UDF3
                                {
                                    worksheet.Cells[iStartRowNo, j].Value2 = col[i].UDF3;
                                }
                                else if (str.Equals(FIELD_UDF4))       //UDF4
                                {
                                    worksheet.Cells[iStartRowNo, j].Value2 = col[i].UDF4;
                                }
                                else if (str.Equals(FIELD_UDF5))         //UDF5
                                {
                                    worksheet.Cells[iStartRowNo, j].Value2 = col[i].UDF5;
                                }
                                else if (str.Equals(FIELD_CATEGORY))  //分类
                                {
                                    worksheet.Cells[iStartRowNo, j].Value2 = col[i].Category;
                                }
                                else if (str.Equals(FIELD_UNIT))       //订货小单位
                                {
                                    worksheet.Cells[iStartRowNo, j].Value2 = col[i].UnitName;
                                }
                                else if (str.Equals(FIELD_QTY))       //数量
                                {
                                    worksheet.Cells[iStartRowNo, j].Value2 = col[i].Qty;
                                }
                                else if (str.Equals(FIELD_AMOUNT))       //金額
                                {
                                    worksheet.Cells[iStartRowNo, j].Value2 = col[i].Amount;
                                }

                            }
                        }
                    }

                    // Row height is adjusted after the values are written, so it fits the filled
                    // text.
                    SetAutoRowHeight(worksheet, iStartRowNo);

                    // This moves the target back onto the template row, which is where the next
                    // copy gets inserted. For example, with the template at row 5 and three items,
                    // the copies land in rows 5, 6 and 7, and the template ends at row 8.
                    iStartRowNo = iStartRowNo + 1;
                }

                if (ldr != null)
                {
                    if (ldr.IsClosed == false)
                    {
                        ldr.Close();
                    }
                    ldr = null;
                }

                // After the loop, iStartRowNo points at the template row, so deleting it leaves
                // only the filled rows.
                if (hidedRowCountFlag == true)
                {
                    worksheet.Rows[iStartRowNo, missing].Delete(XlDeleteShiftDirection.xlShiftUp);
                }

                // These replacements run after the rows are inserted, so they search the final
                // layout of the sheet.
                RepalceAllStrOnExcel(worksheet, FIELD_VOUCHER_DATE_RANGE, strDateRange, false);
                RepalceAllStrOnExcel(worksheet, FIELD_TOTAL_QTY, strTotalQty, false);
                RepalceAllStrOnExcel(worksheet, FIELD_TOTAL_AMOUNT, strTotalAmount, false);
                // The total is parsed as a decimal before it is written in words. Text that cannot
                // be parsed throws, the error is caught below, and the export fails.
                RepalceAllStrOnExcel(worksheet, FIELD_AMOUNT_IN_WORDS, PblFunction.AmountInWords(decimal.Parse(strTotalAmount)), false);

                // Excel is made visible only after a successful save, and on this path the
                // application is left running for the user.
                workbook.Save();
                excel.Visible = true;
                successflag = true;
            }
            catch (Exception eTmp)
            {
                // After any error a message is shown and successflag stays false, which makes the
                // finally block kill Excel.
                MessageBox.Show(eTmp.Message);
            }
            finally
            {
                // This closes the reader if an exception was thrown while the owner row was being
                // read.
                if (ldr != null)
                {
                    if (ldr.IsClosed == false)
                    {
                        ldr.Close();
                    }
                    ldr = null;
                }

                if (worksheet != null)
                {
                    // Only the worksheet reference is released here.
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(worksheet);
                    worksheet = null;
                }

                // Excel is killed only on failure and only if it was started. On success the
                // instance stays open for the user.
                if (successflag == false && excel != null)
                {
                    KillProcess(excel);
                }
            }

            return successflag;
        }
    }
}
