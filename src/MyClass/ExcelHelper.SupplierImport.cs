/*
 * Imports supplier accounts from the first worksheet of an Excel file into the database, all
 * inside one MySQL transaction. ImportSupplier opens the workbook through Excel interop and reads
 * every used row from row 5 down. For each non-blank row whose company name is not already stored,
 * it may create the supplier category, then saves the supplier and one combined address record.
 * Any validation failure, save failure, cancel flag or exception rolls the whole transaction back,
 * so either every imported row is kept or none is. The finally block then commits or rolls back,
 * reports the count, releases the Excel COM objects and ends the Excel process.
 */
using Microsoft.Office.Interop.Excel;
using Microsoft.Win32;
using MySql.Data.MySqlClient;
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Ink;

namespace seltalor.MyClass
{
    partial class ExcelHelper
    {
        
        #region [функция импорта учетных записей поставщиков]
        /// <summary>
        /// Returns true only when every non-blank row was processed and the transaction was
        /// committed. Each early return false inside the try still passes through finally, where
        /// the transaction is rolled back.
        /// </summary>
        public static bool ImportSupplier(string strExcelFilePath)
        {
            Microsoft.Office.Interop.Excel.Application xlApp = null;
            Microsoft.Office.Interop.Excel.Workbook xlWorkBook = null;
            Microsoft.Office.Interop.Excel.Worksheet xlWorkSheet = null;
            Microsoft.Office.Interop.Excel.Range range = null;
            object missing = System.Reflection.Missing.Value;
            bool blnSucceed = false;
            bool blnTran = false;
            bool blnNeedToCancel = false;
            int intReturnVal;
            int intRow = 0;
            int intCounter = 0;
            int intTotal;
            string strID;
            // Rows are read across columns 1 to 11: company, category, phone, contact, address 1,
            // address 2, city, country, other address, state and postcode.
            int intCols = 11;
            string strCompanyName;
            string strCategoryName;
            string strCategoryID;
            string strPhone;
            string strContact;
            string str1Add;
            string str2Add;
            string strCountry;
            string strState;
            string strCity;
            string strPostcode;
            string strOtherAdd;
            MySqlTransaction objTran = null;
            Purchase.SupplierImportWindow frmSupplierImportWindow = null;

            try
            {
                #region [判断输入文件是否打开，是否有效]
                MysqlClass.CloseCnn();
                // Looks for an already open supplier import window. When none is open, progress
                // updates are skipped and only message boxes report the result.
                foreach (var window in System.Windows.Application.Current.Windows)
                {
                    if (window.GetType() == typeof(Purchase.SupplierImportWindow))
                    {
                        frmSupplierImportWindow = (Purchase.SupplierImportWindow)window;
                        break;
                    }
                }
                #endregion

                #region [读取XLS文件]

                xlApp = new Microsoft.Office.Interop.Excel.Application();
                xlWorkBook = xlApp.Workbooks.Open(strExcelFilePath, missing, missing, missing, missing,
                                             missing, missing, missing, missing, missing, missing, missing,
                                             missing, missing, missing);
                xlWorkSheet = (Microsoft.Office.Interop.Excel.Worksheet)xlWorkBook.Sheets[1];
                // UsedRange row count is taken as the last row to scan. Rows 1 to 4 are never read
                // as data.
                range = xlWorkSheet.UsedRange;
                intTotal = range.Rows.Count;
                intCols = 11;
                #endregion

                #region [开始导入]
                //启动事务
                objTran = MysqlClass.Connection.BeginTransaction();
                // Marks that a transaction exists, so finally only commits or rolls back when
                // BeginTransaction succeeded.
                blnTran = true;

                // Data starts at row 5. If the used range has 4 rows or fewer, the loop body never
                // runs and the import commits with a count of 0.
                for (int r = 5; r <= intTotal; r++)
                {
                    // Despite its name, this flag is set when the row has at least one non-empty
                    // cell among the 11 columns. Completely blank rows are passed over silently.
                    blnNeedToCancel = false;
                    for (int c = 1; c <= intCols; c++)
                    {
                        if (range.Cells[r, c].Value2 != null && range.Cells[r, c].Value2.ToString().Length > 0)
                        {
                            blnNeedToCancel = true;
                            break;
                        }
                    }
                    if (blnNeedToCancel)
                    {
                        #region [检查数据合法性]
                        //检查公司名字是否有重复
                        if (range.Cells[r, 1].Value2 == null || range.Cells[r, 1].Value2.ToString().Length <= 0)
                        {
                            // A row with data but no company name aborts the whole import and
                            // names the row number in the message.
                            System.Windows.MessageBox.Show(PblFunction.ReadTextFromLanguage("30105") + "\n" + PblFunction.ReadTextFromLanguage("30106") + r.ToString());
                            return false;
                        }
                        strCompanyName = (string)range.Cells[r, 1].Value2.ToString();
                        // Company names already stored are skipped without error and are not
                        // counted as imported.
                        if (PurchaseClass.ExistedSupplierName(strCompanyName))
                        {
                            //已经存在
                            continue;
                        }

                        //获取各个地址
                        if (range.Cells[r, 5].Value2 != null)
                            str1Add = (string)range.Cells[r, 5].Value2.ToString();
                        else
                            str1Add = null;
                        if (range.Cells[r, 6].Value2 != null)
                            str2Add = (string)range.Cells[r, 6].Value2.ToString();
                        else
                            str2Add = null;
                        if (range.Cells[r, 7].Value2 != null)
                            strCity = (string)range.Cells[r, 7].Value2.ToString();
                        else
                            strCity = null;
                        if (range.Cells[r, 8].Value2 != null)
                            strCountry = (string)range.Cells[r, 8].Value2.ToString();
                        else
                            strCountry = null;

                        //检查分类是否有效
                        if (range.Cells[r, 2].Value2 != null)
                            strCategoryName = (string)range.Cells[r, 2].Value2.ToString();
                        else
                            strCategoryName = null;
                        if (strCategoryName != null && strCategoryName.Length > 0)
                        {
                            strCategoryID = PurchaseClass.GetSupplierCategoryID(strCategoryName);
                            if (strCategoryID == null)
                            {
                                // A category name not yet present is inserted inside the same
                                // transaction and then looked up again to get its ID. A rollback
                                // removes these new categories too.
                                using (MySqlCommand cmdCategory = new MySqlCommand("INSERT INTO supplier_category(category_name, owner_id) VALUES (@category_name," + Var.gstrOwnerID + ")", MysqlClass.Connection, objTran))
                                {
                                    cmdCategory.Parameters.AddWithValue("@category_name", strCategoryName);
                                    if (cmdCategory.ExecuteNonQuery() <= 0)
                                        return false;
                                }
                                strCategoryID = PurchaseClass.GetSupplierCategoryID(strCategoryName);
                            }
                        }
                        else
                            strCategoryID = null;

                        //检查电话是否有效
                        if (range.Cells[r, 3].Value2 != null)
                            strPhone = (string)range.Cells[r, 3].Value2.ToString();
                        else
                            strPhone = null;
                        // An empty phone cell is skipped by this numeric check. Only a non-numeric
                        // phone value aborts the import.
                        if (strPhone != null && !PblFunction.IsDecimal(strPhone))
                        {
                            System.Windows.MessageBox.Show(PblFunction.ReadTextFromLanguage("30107") + "\n" + PblFunction.ReadTextFromLanguage("30106") + r.ToString() + ")");
                            return false;
                        }

                        if (range.Cells[r, 4].Value2 != null)
                            strContact = (string)range.Cells[r, 4].Value2.ToString();
                        else
                            strContact = null;
                        if (range.Cells[r, 9].Value2 != null)
                            strOtherAdd = (string)range.Cells[r, 9].Value2.ToString();
                        else
                            strOtherAdd = null;
                        if (range.Cells[r, 10].Value2 != null)
                            strState = (string)range.Cells[r, 10].Value2.ToString();
                        else
                            strState = null;
                        if (range.Cells[r, 11].Value2 != null)
                            strPostcode = (string)range.Cells[r, 11].Value2.ToString();
                        else
                            strPostcode = null;

                        #endregion



                        //保存到customer_supplier表
                        if (Var.gblnNeedToCancelImportSupplier)
                            return false;
                        // The supplier is saved before its address because the address record
                        // needs the ID that is read back by company name.
                        intReturnVal = PurchaseClass.SaveSupplier(objTran, 1, strCompanyName, strCategoryID, null, "0", null);
                        if (intReturnVal <= 0)
                            return false;

                        //获取刚才保存的ID
                        strID = PurchaseClass.GetSupplierID(strCompanyName);
                        // If no ID is found for the name just saved, the import stops and
                        // everything is rolled back.
                        if (strID.Length <= 0)
                        {
                            System.Windows.MessageBox.Show(PblFunction.ReadTextFromLanguage("30108") + "\n" + PblFunction.ReadTextFromLanguage("30106") + r.ToString());
                            return false;
                        }

                        #region [保存到customer_supplier_address表]
                        // Country is not part of this test. A row whose only address data is a
                        // country gets no address record.
                        if (strContact != null || strPhone != null || str1Add != null || str2Add != null || strCity != null || strState != null || strOtherAdd != null || strPostcode != null)
                        {
                            // The address parts are joined with single spaces in the order address
                            // 1, address 2, city, state, postcode, country, and null parts are
                            // dropped. For example, "12 High St", null, "Leeds", null, "LS1", "UK"
                            // becomes "12 High St Leeds LS1 UK". Contact, phone and the
                            // other-address column are passed separately.
                            intReturnVal = SaveCustomerSupplierAddr(objTran, strID, strContact, null, strPhone, null, null,
                                string.Join(" ", new string[] { str1Add, str2Add, strCity, strState, strPostcode, strCountry }.Where(s => s != null)), strOtherAdd);
                            if (intReturnVal <= 0)
                                return false;
                        }
                        #endregion

                        // Only rows that were actually saved are counted. Skipped duplicates and
                        // blank rows are not.
                        intCounter += 1;

                        #region [控制进度条]
                        if (frmSupplierImportWindow != null)
                        {
                            // Progress is the share of data rows passed so far, truncated to an
                            // integer. With intTotal 14 and r 9, (9-4)/(14-4) is 0.5, giving 50.
                            // Progress moves only on saved rows, so it can stay unchanged across
                            // skipped ones. intTotal - 4 is at least 1 here because the loop only
                            // runs when intTotal is 5 or more.
                            int cur_rate = (int)(decimal.Divide(r - 4, intTotal - 4) * 100);
                            frmSupplierImportWindow.ShowProgressBar(cur_rate);
                        }
                        #endregion

                    }
                }


                // Reached only when the loop finishes without an early return or exception. This
                // is the single point that lets finally commit.
                blnSucceed = true;
                #endregion
            }
            catch (System.Exception ex)
            {
                // Any exception, including COM errors from Excel, is shown to the user. blnSucceed
                // stays false, so the transaction is rolled back.
                System.Windows.MessageBox.Show(ex.Message);
            }
            finally
            {
                //完成想尽快出错处理
                if (blnTran)
                {
                    if (blnSucceed)
                    {
                        objTran.Commit();
                        // frmSupplierImportWindow stays null if no import window is open, so it
                        // is checked for null here as in the loop above.
                        if (frmSupplierImportWindow != null)
                            frmSupplierImportWindow.ShowProgressBar(100);
                        // The "?" in the language text is replaced by the number of suppliers
                        // imported.
                        System.Windows.MessageBox.Show(PblFunction.ReadTextFromLanguage("30109").Replace("?", intCounter.ToString()));
                    }
                    else
                        objTran.Rollback();
                }
                
                //释放各种buffer
                if (range != null)
                {
                    // COM references are released from the innermost object outward: range, then
                    // worksheet, then workbook, then the application.
                    Marshal.ReleaseComObject(range);
                    range = null;
                }
                if (xlWorkSheet != null)
                {
                    Marshal.ReleaseComObject(xlWorkSheet);
                    xlWorkSheet = null;
                }
                if (xlWorkBook != null)
                {
                    // The workbook is closed before its reference is released. The missing
                    // arguments leave the save choice to Excel's defaults.
                    xlWorkBook.Close(missing, missing, missing);
                    Marshal.ReleaseComObject(xlWorkBook);
                }

                // The Excel application is passed to KillProcess rather than released here, so its
                // process is ended even after an early return or an exception.
                if (xlApp != null)
                    KillProcess(xlApp);
            }

            // False covers every failure path as well as a cancel request. In each of those cases
            // nothing from the file has been committed.
            return blnSucceed;
        }
        #endregion
    }
}
