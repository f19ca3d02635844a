/*
 * Imports customers from the first worksheet of an Excel workbook into the database through Excel
 * automation, treating row 5 onward as data. Each non-blank row is validated and then saved as a
 * customer, with an optional address, inside one MySQL transaction. The transaction is committed
 * only if every row gets through, and any failure, cancel or exception rolls back all rows saved
 * so far. Progress goes to an open CustomerImportWindow if one exists, and the finally block
 * always releases the Excel COM objects and closes the workbook.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using Excel = Microsoft.Office.Interop.Excel;

namespace seltalor.MyClass
{
    partial class ExcelHelper
    {
        public static bool ImportCustomer(string strExcelFilePath)
        {
            Excel.Application objExcel = null;
            Excel.Workbook objWorkBook = null;
            Excel.Worksheet objWorkSheet = null;
            Excel.Range objRange = null;

            // Passed to Workbook.Close in the finally block to leave its save, file name and
            // routing arguments unspecified.
            object objMissing = System.Reflection.Missing.Value;

            // Set only after the loop finishes. Every early return false inside the try leaves it
            // false, so the finally block rolls back rather than commits.
            bool blnSaved = false;
            // Guards the finally block so Commit or Rollback is not called when failure came
            // before BeginTransaction, for example when the workbook fails to open.
            bool blnBeginTransferred = false;
            bool blnRecordExisted = false;

            // Counts only rows actually saved. Rows skipped as blank or as existing names are not
            // included, and the count is shown in the final message.
            int intRecordCount = 0;

            int intLastRow;
            int intLastColumn;

            int intCol;
            int intRow;

            #region (部份)输入参数清单
            string strCustomerName;     // 客户名
            string strCategory;         // 类别
            string strPriceLevel;       // 价格等级
            string strDiscount;         // 折扣
            string strCreditLimit;      // 信用额度
            string strReceiver;         // 收件人
            string strContactPerson;    // 联系人
            string strAddress;          // 地址
            string strCity;             // 城市
            string strState;            // 州
            string strPostalCode;       // 邮政编码
            string strCountry;          // 国家
            #endregion

            decimal id;
            string strCustomerID;
            string strCategoryID;
            string strPriceLevelID;

            // Stays null when no import window is open, and progress reporting is then skipped.
            Sale.CustomerImportWindow objProgressWindow = null;

            MySql.Data.MySqlClient.MySqlTransaction objTrans = null;

            try
            {
                MysqlClass.CloseCnn();
                
                // Finds the first open window of exactly this type to report progress. A subclass
                // of it would not match.
                foreach (Window objWin  in Application.Current.Windows)
                {
                    if (objWin.GetType() == typeof(Sale.CustomerImportWindow))
                    {
                        objProgressWindow = (Sale.CustomerImportWindow)objWin;
                        break;
                    }
                }
                #region 设置excel参数

                objExcel = new Excel.Application();
                objWorkBook = objExcel.Workbooks.Open(strExcelFilePath, Type.Missing,
                Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);

                objWorkSheet = (Excel.Worksheet)objWorkBook.Sheets[1];

                // The row count comes from the used range, so it includes rows with only
                // formatting.
                objRange = objWorkSheet.UsedRange;

                intLastRow = objRange.Rows.Count;          //总行数
                // Only the first 16 columns are scanned to decide whether a row is blank.
                intLastColumn = 16;                         //总列数

                objTrans = MysqlClass.Connection.BeginTransaction();
                blnBeginTransferred = true;

                intRecordCount = 0;

                // Rows 1 to 4 are never read, so data starts at row 5. If the used range has 4
                // rows or fewer, the loop body never runs and the import commits zero records.
                for (intRow = 5; intRow <= intLastRow; intRow++)
                {
                    blnRecordExisted = false;
                    // A row counts as present if any of its first 16 cells has non-empty text.
                    // Fully blank rows are passed over silently.
                    for (intCol = 1; intCol <= intLastColumn; intCol++)
                    {
                        if (objRange.Cells[intRow, intCol].Value2 != null && objRange.Cells[intRow, intCol].Value2.ToString().Length > 0)
                        {
                            blnRecordExisted = true;
                            break;
                        }
                    }
                    if (blnRecordExisted)
                    {
                        #region 验证必输项
                        // Column 1, the customer name, is required. A missing name shows the
                        // message with the row number and aborts the whole import, which rolls
                        // back.
                        if (objRange.Cells[intRow, 1].Value2 == null || objRange.Cells[intRow, 1].Value2.ToString().Length <= 0)
                        {
                            MessageBox.Show(PblFunction.ReadTextFromLanguage("30110") + "\n" + PblFunction.ReadTextFromLanguage("30106") + intRow.ToString());
                            return false;
                        }
                        else
                        {
                            strCustomerName = objRange.Cells[intRow, 1].Value2.ToString();

                            #region 跳过已存在的客户名
                            // A name that already exists skips the whole row without error or
                            // count, and its other columns are not validated.
                            if (CustomerClass.ExistedCustomerName(strCustomerName))
                            {
                                continue;
                            }
                            #endregion
                        }

                        // Column 3, the price level, is required. Its text is turned into an ID
                        // through the lookup and is not checked here for a match.
                        if (objRange.Cells[intRow, 3].Value2 == null || objRange.Cells[intRow, 3].Value2.ToString().Length <= 0)
                        {
                            MessageBox.Show(PblFunction.ReadTextFromLanguage("30111") + "\n" + PblFunction.ReadTextFromLanguage("30106") + intRow.ToString());
                            return false;
                        }
                        else
                        {
                            strPriceLevel = objRange.Cells[intRow, 3].Value2.ToString();
                            strPriceLevelID = CustomerClass.GetPriceLevelID(strPriceLevel);
                        }
                        #endregion
                        #region (有则更新，无则插入) 取得 客户分类ID
                        // Column 2, the category, is optional. A name not found is inserted for
                        // the current owner and then looked up again to get its new ID.
                        if (objRange.Cells[intRow, 2].Value2 != null && objRange.Cells[intRow, 2].Value2.ToString().Length > 0)
                        {
                            strCategory = objRange.Cells[intRow, 2].Value2.ToString();
                            strCategoryID = CustomerClass.GetCustomerCategoryID(strCategory);
                            if (strCategoryID == null)
                            {
                                if (MysqlClass.ExecuteSQL("INSERT INTO customer_category(category_name, owner_id) VALUES (" +
                                    PblFunction.SngQuote(strCategory) + "," +
                                    Var.gstrOwnerID + ")") <= 0)
                                {
                                    // An insert that affects no rows aborts the import.
                                    return false;
                                }
                                else
                                {
                                    strCategoryID = CustomerClass.GetCustomerCategoryID(strCategory);
                                }
                            }
                        }
                        else
                        {
                            strCategoryID = null;
                        }
                        #endregion
                        #region 验证(若没有输入discount, 默认为100) discount 为数字
                        // An empty cell defaults to "100", full price, as for a new customer. A cell holding an
                        // empty string is not null, so it is still checked by IsDecimal below.
                        if (objRange.Cells[intRow, 4].Value2 != null)
                        {
                            strDiscount = objRange.Cells[intRow, 4].Value2.ToString();
                        }
                        else
                        {
                            strDiscount = "100";
                        }

                        // Excel numbers come back as doubles, so a cell holding 85 gives "85" and
                        // passes. Text such as "ten" aborts the import with the row number.
                        if (!PblFunction.IsDecimal(strDiscount))
                        {
                            MessageBox.Show(PblFunction.ReadTextFromLanguage("30112") + "\n" + PblFunction.ReadTextFromLanguage("30106") + intRow.ToString());
                            return false;
                        }
                        #endregion
                        #region 取得 信用额度
                        // The credit limit is read but is not passed to SaveCustomer below.
                        if (objRange.Cells[intRow, 5].Value2 != null)
                        {
                            strCreditLimit = objRange.Cells[intRow, 5].Value2.ToString();
                        }
                        else
                        {
                            strCreditLimit = null;
                        }
                        #endregion
                        #region 取得可选项 Receiver, ContactPerson, Address, City, State, Postalcode, Countery
                        if (objRange.Cells[intRow, 6].Value2 != null)
                        {
                            strReceiver = objRange.Cells[intRow, 6].Value2.ToString();
                        }
                        else
                        {
                            strReceiver = null;
                        }
                        if (objRange.Cells[intRow, 7].Value2 != null)
                        {
                            strContactPerson = objRange.Cells[intRow, 7].Value2.ToString();
                        }
                        else
                        {
                            strContactPerson = null;
                        }
                        if (objRange.Cells[intRow, 8].Value2 != null)
                        {
                            strAddress = objRange.Cells[intRow, 8].Value2.ToString();
                        }
                        else
                        {
                            strAddress = null;
                        }
                        // The columns are not read in order: postal code comes from column 9,
                        // state from 10 and city from 11. Changing the sheet layout means changing
                        // these indexes.
                        if (objRange.Cells[intRow, 11].Value2 != null)
                        {
                            strCity = objRange.Cells[intRow, 11].Value2.ToString();
                        }
                        else
                        {
                            strCity = null;
                        }
                        if (objRange.Cells[intRow, 10].Value2 != null)
                        {
                            strState = objRange.Cells[intRow, 10].Value2.ToString();
                        }
                        else
                        {
                            strState = null;
                        }
                        if (objRange.Cells[intRow, 9].Value2 != null)
                        {
                            strPostalCode = objRange.Cells[intRow, 9].Value2.ToString();
                        }
                        else
                        {
                            strPostalCode = null;
                        }
                        if (objRange.Cells[intRow, 12].Value2 != null)
                        {
                            strCountry = objRange.Cells[intRow, 12].Value2.ToString();
                        }
                        else
                        {
                            strCountry = null;
                        }
                        #endregion

                        #region 向客户列表中插入客户信息
                        #region 用户是否取消该次操作
                        // The cancel flag is checked once per row before saving. Returning here
                        // rolls back every customer saved earlier in this run.
                        if (Var.gblnNeedToCancelImportCustomer) return false;
                        #endregion
                        // The price level used where no exclusive price is set ("2") and the
                        // initial due ("0") are fixed for every imported customer. Only the name,
                        // category, price level and discount come from the sheet.
                        if(CustomerClass.SaveCustomer(
                            objTrans, 
                            1,                  //新增
                            strCustomerName, 
                            strCategoryID, 
                            strPriceLevelID, 
                            2.ToString(),       //批发价
                            strDiscount, 
                            null, 
                            "0",
                            null,
                            null,
                            null,
                            null,
                            null) <= 0)
                        {
                            return false;
                        }
                        // The new ID is fetched again by name, so it depends on the name being
                        // unique, which the check for an existing name above supports.
                        strCustomerID = CustomerClass.GetCustomerID(strCustomerName);
                        if (strCustomerID.Length <= 0)
                        {
                            MessageBox.Show(PblFunction.ReadTextFromLanguage("30113") + "\n" + PblFunction.ReadTextFromLanguage("30106") + intRow.ToString());
                            return false;
                        }
                        #endregion
                        #region 向客户地址表中插入客户地址
                        // No address row is written unless at least one of these fields is
                        // present. A postal code on its own does not count as present.
                        if (strReceiver != null || strContactPerson != null || strAddress != null || strCity != null
                            || strState != null || strCountry != null)
                        {
                            // The contact person wins over the receiver when both are given. The
                            // address parts are joined with spaces, skipping nulls, so "1 Main
                            // St", null, "CA", "90001", null becomes "1 Main St CA 90001".
                            if (SaveCustomerSupplierAddr(objTrans, strCustomerID, strContactPerson ?? strReceiver, null, null,
                                null, null, string.Join(" ", new string[] { strAddress, strCity, strState, strPostalCode, strCountry }.Where(s => s != null)), null) <= 0)
                            {
                                return false;
                            }
                        }
                        #endregion

                        intRecordCount += 1;

                        if (objProgressWindow != null)
                        {
                            // The fraction is taken over data rows after row 4. With 104 used
                            // rows, row 54 gives 50/100 = 0.5, shown as 50. The loop only reaches
                            // this when intLastRow is at least 5, so the divisor is never zero.
                            id = (decimal)(intRow - 4) / (intLastRow - 4);
                            objProgressWindow.ShowProgressBar((int)(id * 100));
                        }
                    }
                }
                #endregion

                // Reached only when every non-blank row was saved or skipped without error.
                blnSaved = true;
            }
            catch (Exception err)
            {
                // Any exception is only shown to the user. blnSaved stays false, so the finally
                // block rolls back and the method returns false.
                MessageBox.Show(err.Message);
            }
            finally
            {
                if (blnBeginTransferred)
                {
                    if (blnSaved)
                    {
                        // "?" in the language text is replaced by the number of saved customers.
                        // The message appears only when the transaction is committed.
                        objTrans.Commit();
                        MessageBox.Show(PblFunction.ReadTextFromLanguage("30313").Replace("?", intRecordCount.ToString()));
                    }
                    else
                    {
                        objTrans.Rollback();
                    }
                }
                #region //close excel app
                // The COM objects are released from narrowest to widest, and the workbook is
                // closed before the Excel application is handed to KillProcess.
                if (objRange != null)
                {
                    Marshal.ReleaseComObject(objRange);
                    objRange = null;
                }
                if (objWorkSheet != null)
                {
                    Marshal.ReleaseComObject(objWorkSheet);
                    objWorkSheet = null;
                }
                if (objWorkBook != null)
                {
                    objWorkBook.Close(objMissing, objMissing, objMissing);
                    Marshal.ReleaseComObject(objWorkBook);
                }
                if (objExcel != null)
                {
                    KillProcess(objExcel);
                }
                #endregion
            }
            // Returns true only after a commit. Early returns inside the try have already returned
            // false.
            return blnSaved;
        }

    }
}
