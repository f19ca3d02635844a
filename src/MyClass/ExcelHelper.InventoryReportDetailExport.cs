/*
 * Builds an inventory in/out detail report for one item by filling an Excel template, then leaves
 * it open in Excel. The method asks for a save path and copies the template there, first seeding a
 * local template from the bundled resources if none exists. It opens the copy through COM Interop
 * and replaces placeholder tokens with owner details read from MySQL and with the header values
 * passed in. It then finds the row holding the SN token and clones it once per entry of colIO,
 * filling each clone's tokens from that entry. On success the workbook is saved and shown; on
 * failure KillProcess is called on the Excel instance.
 */
using Microsoft.Office.Interop.Excel;
using MySql.Data.MySqlClient;
using System;
using System.Windows;
using System.Linq;
using System.Collections.ObjectModel;
using System.IO;
using Excel = Microsoft.Office.Interop.Excel;
using System.Windows.Controls;

namespace seltalor.MyClass
{
    partial class ExcelHelper
    {
        /// <summary>
        /// 导出库存明细表为Excel
        /// </summary>
        /// <param name="strGoodsCode">商品编码</param>
        /// <param name="strGoodsInfo">商品信息</param>
        /// <param name="strCurWarehouse">当前仓库</param>
        /// <param name="strInventory">当前库存</param>
        /// <param name="strDateFrom">从日期</param>
        /// <param name="strDateTo">到日期</param>
        /// <returns></returns>
        public static bool ExportInventoryReportDetail(ObservableCollection<InventoryIOClass> colIO,
            string strGoodsCode,
            string strGoodsInfo,
            string strCurWarehouse,
            string strDateFrom,
            string strDateTo,
            string strInventory,
            string strSmallUnit)
        {
            // Declared outside the try so the finally block can release the sheet or call
            // KillProcess on the Excel instance after a partial failure.
            Excel.Application excelApp = null;
            Excel.Workbook workBook = null;
            Excel.Worksheet wkSheet = null;

            // Passed wherever a COM call takes an optional argument that is left unset.
            object missiong = System.Reflection.Missing.Value;

            MySqlDataReader mdr = null;
            int i;
            int j = 0;
            int nFieldCols, nStartRow;
            string strField;
            // Becomes true once at least one data row has been inserted; with an empty colIO it
            // stays false, so the template row and its tokens are not deleted.
            bool bAddFormular = false;

            string strDateRange;

            string strExcelFileName;
            string strTemplatefileName;
            string strTemplateFile;
            string strSaveAsFilename;

            bool blnSuccess = false;

            try
            {
                MysqlClass.CloseCnn();


                // Slashes in both dates become hyphens, and the two dates are joined with " ~ ".
                strDateRange = strDateFrom.Replace("/","-") + " ~ " + strDateTo.Replace("/", "-");

                //获取打印文件名
                //======START==========
                strExcelFileName = PblFunction.ReadTextFromLanguage("10515") + PblFunction.GetCurTimeStr(true) + ".xlsx";

                strTemplatefileName = "inventory_report_detail.xlsx";

                // A null path ends the method with false before any file is copied or Excel is
                // started, so the finally block has nothing to clean up.
                strSaveAsFilename = SaveAsExcel(strExcelFileName, null);
                if (strSaveAsFilename == null)
                {
                    return false;
                }

                //如果用户将Document_Template目录下当前报表cLocalTemplateFolder复制到Local文件夹，则报表中的自定义设定优先于Document_Template文件夹下的设定。
                strTemplateFile = AppDomain.CurrentDomain.BaseDirectory.ToString() + "Local" + "\\" + GetPrintTemplateFolderName() + "\\" + strTemplatefileName;
                //打印模板文件如果不存在，就进行复制新文件
                if (!File.Exists(strTemplateFile))
                {
                    // Copies without overwrite and only when the local template is missing, so an
                    // edited local template is kept; a missing resource template throws and is
                    // reported by the catch.
                    File.Copy(AppDomain.CurrentDomain.BaseDirectory.ToString() + "Resources" + "\\" + "Template" + "\\" + GetPrintTemplateFolderName() + "\\" + strTemplatefileName, strTemplateFile);
                }

                //复制新的报表文件
                File.Copy(strTemplateFile, strSaveAsFilename, true);
                //=====END============
                //获取打印文件名

                excelApp = new Excel.Application();
                // Only the copy at the chosen path is opened and changed; the template file is
                // left untouched.
                workBook = excelApp.Workbooks.Open(strSaveAsFilename);

                // Only the first worksheet is filled.
                wkSheet = workBook.Sheets[1] as Excel.Worksheet;

                //先读取公司名称，地址，手机，电话
                MySqlCommand cmdOwner = new MySqlCommand("select * from owner where owner_id=@owner_id", MysqlClass.Connection);
                cmdOwner.Parameters.AddWithValue("@owner_id", Var.gstrOwnerID);
                mdr = cmdOwner.ExecuteReader();
                // Only the first matching owner row is used; if none exists, the company tokens
                // stay in the sheet.
                if (mdr.Read())
                {
                    RepalceAllStrOnExcel(wkSheet, FIELD_COMPANY_NAME, mdr["owner_name"].ToString(), false);
                    RepalceAllStrOnExcel(wkSheet, FIELD_COMPANY_ADDRESS, mdr["address"].ToString(), false);
                    RepalceAllStrOnExcel(wkSheet, FIELD_COMPANY_MOBILE, mdr["mobile"].ToString(), false);
                    RepalceAllStrOnExcel(wkSheet, FIELD_COMPANY_TEL, mdr["tel"].ToString(), false);
                }

                // Closes the reader right after the owner query so it is not left open on the
                // connection.
                if (mdr != null)
                {
                    if (!mdr.IsClosed)
                        mdr.Close();
                    mdr = null;
                }

                RepalceAllStrOnExcel(wkSheet, FIELD_VOUCHER_DATE_RANGE, strDateRange, false);

                // The last used row is the first used row plus the row count minus one, e.g. a
                // used range starting at row 3 with 10 rows gives 12; columns are worked out the
                // same way.
                int maxRowNums=wkSheet.UsedRange.Row-1+wkSheet.UsedRange.Rows.Count;
                int maxColNums=wkSheet.UsedRange.Column-1+wkSheet.UsedRange.Columns.Count;

                //取得SN排序的起始行号
                nStartRow = GetStartRowNoOfDataGrid(wkSheet, maxRowNums, maxColNums, FIELD_SN);

                bAddFormular = false;
                for (i = 0; i < colIO.Count; i++)
                {

                    // Copies the whole template row and inserts the copy at the same place, so the
                    // original shifts down one row and the copy at nStartRow is the one filled
                    // with this entry's values.
                    Range range = wkSheet.get_Range("A" + nStartRow.ToString(), Type.Missing).EntireRow;
                    range.Insert(Excel.XlInsertShiftDirection.xlShiftDown, range.Copy());

                    if (!bAddFormular)
                    {
                        bAddFormular = true;
                    }

                    for (j = 1; j <= maxColNums; j++)
                    {
                        // Hidden columns are skipped, so any tokens in them are left unfilled.
                        if (wkSheet.get_Range(NumberToExcelColLetter(j)+":"+NumberToExcelColLetter(j), missiong).EntireColumn.Hidden == false)
                        {
                            // Empty cells give a null field and are skipped; cells with content
                            // are trimmed before being compared with the tokens.
                            if (wkSheet.Cells[nStartRow, j].Value2 != null)
                            {
                                strField = wkSheet.Cells[nStartRow, j].Value2.ToString().Trim().ToString();
                            }
                            else
                            {
                                strField = null;
                            }

                            //如果单元格有值
                            if (strField != null && strField.Length > 0 )
                            {
                                // Only exact matches to the known tokens are replaced; any other
                                // text in the row is kept as copied.
                                if (strField.Equals(FIELD_SN))
                                {
                                    // The serial number is the 1-based position in colIO: the
                                    // first entry gets 1.
                                    wkSheet.Cells[nStartRow, j].Value2 = (i + 1).ToString();
                                }
                                else if (strField.Equals(FIELD_VOUCHER_DATE))
                                {
                                    wkSheet.Cells[nStartRow, j].Value2 = colIO[i].VoucherDate;
                                }
                                else if (strField.Equals(FIELD_VOUCHER_NO))
                                {
                                    wkSheet.Cells[nStartRow, j].Value2 = colIO[i].VoucherNo;
                                }
                                else if (strField.Equals(FIELD_VOUCHER_TYPE))
                                {
                                    wkSheet.Cells[nStartRow, j].Value2 = colIO[i].VoucherTypeName;
                                }
                                else if (strField.Equals(FIELD_CORRESPONDING_UNIT))
                                {
                                    wkSheet.Cells[nStartRow, j].Value2 = colIO[i].CustomerOrSupplier;
                                }
                                else if (strField.Equals(FIELD_WAREHOUSE))
                                {
                                    wkSheet.Cells[nStartRow, j].Value2 = colIO[i].WarehouseName;
                                }
                                else if (strField.Equals(FIELD_UNIT))
                                {
                                    // Filling this token in the data rows means the later header
                                    // replacement of FIELD_UNIT with strSmallUnit only reaches
                                    // occurrences outside those rows.
                                    wkSheet.Cells[nStartRow, j].Value2 = colIO[i].SmallUnitName;
                                }
                                else if (strField.Equals(FIELD_INCREASED_QTY))
                                {
                                    wkSheet.Cells[nStartRow, j].Value2 = colIO[i].AddedQtySmallUnit;
                                }
                                else if (strField.Equals(FIELD_BALANCE))
                                {
                                    wkSheet.Cells[nStartRow, j].Value2 = colIO[i].BalanceSmallUnit;
                                }
                            }
                        }
                    } //for (j = 1; j <= maxColNums; j++)

                    //Excel行高自动调整
                    SetAutoRowHeight(wkSheet, nStartRow);

                    // Moves to the row the template was pushed down into, so the next copy is
                    // inserted there and the entries stay in colIO order.
                    nStartRow++;
                }

                if (mdr != null)
                {
                    if (!mdr.IsClosed)
                        mdr.Close();
                    mdr = null;
                }


                //如果还有剩余的行，则删除之
                if (bAddFormular == true)
                {
                    // After the loop, nStartRow points at the template row itself, which now sits
                    // below the data and is removed.
                    wkSheet.Rows[nStartRow, missiong].Delete(Excel.XlDeleteShiftDirection.xlShiftUp);
                }

                // Header tokens are replaced after the loop, so the cloned data rows have already
                // been filled and do not take these values.
                RepalceAllStrOnExcel(wkSheet, FIELD_GOODS_CODE, strGoodsCode, false);
                RepalceAllStrOnExcel(wkSheet, FIELD_GOODS_INFO, strGoodsInfo, false);
                RepalceAllStrOnExcel(wkSheet, FIELD_CURRENT_WAREHOUSE, strCurWarehouse, false);
                RepalceAllStrOnExcel(wkSheet, FIELD_VOUCHER_DATE_RANGE, strDateRange, false);
                RepalceAllStrOnExcel(wkSheet, FIELD_TOTAL_INVENTORY, strInventory, false);
                RepalceAllStrOnExcel(wkSheet, FIELD_UNIT, strSmallUnit, false);

                // Saves to the path chosen in the dialog, since the workbook was opened from
                // there.
                workBook.Save();

                // Excel is left running and visible so the user can review or print the report.
                excelApp.Visible = true;

                blnSuccess = true;
            }
            catch (System.Exception ex)
            {
                // Errors are shown to the user instead of being rethrown; the method returns
                // false.
                MessageBox.Show(ex.Message);

            }
            finally
            {
                if (mdr != null)
                {
                    if (!mdr.IsClosed)
                        mdr.Close();
                    mdr = null;
                }


                // Only the worksheet reference is released here; the workbook and application stay
                // with the visible Excel window.
                if (wkSheet != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(wkSheet);
                    wkSheet = null;
                }

                // After a failure Excel may already have been started but never shown, so
                // KillProcess is called on it rather than leaving it hidden in the background.
                if (blnSuccess == false)
                {
                    if (excelApp != null)
                    {
                        KillProcess(excelApp);
                    }
                }
            }
            // Returns false after a failure as well as after the cancelled save dialog.
            return blnSuccess;
        }
    }
}
