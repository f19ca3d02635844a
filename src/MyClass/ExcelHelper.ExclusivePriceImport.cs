/*
 * Reads customer-specific prices from the first worksheet of an Excel workbook and writes them
 * into customer_exclusive_price inside one MySQL transaction. Each non-blank row from row 4 on
 * gives a customer name, goods code, unit name and price in its first four columns. Each value is
 * turned into an id through the single-value lookups in GetOneFieldValueWithParameter. The first
 * invalid row shows a message and returns false, and the finally block then rolls back every row
 * already written, so only a full pass commits. Progress goes to an open import window when there
 * is one, and Excel COM objects are released whatever the outcome.
 */
using System;
using System.Linq;
using System.Data.OleDb;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Resources;
using Excel = Microsoft.Office.Interop.Excel;
using MySql.Data.MySqlClient;
using System.Windows;

namespace seltalor.MyClass
{
    partial class ExcelHelper
    {
        /// <summary>
        /// Returns true only when every non-blank row was validated and written and the transaction
        /// was committed. A bad row, a cancel request, a write that touches no rows, or an
        /// exception all return false.
        /// </summary>
        public static Boolean ImportExclusivePrice(string strExcelFilePath)
        {
            Excel.Application app = null;
            Excel.Workbook book = null;
            Excel.Worksheet baseSheet = null;
            Excel.Range range = null;
            Object Missing = Type.Missing;
            // Set true only after the loop completes; the finally block uses it to choose between
            // commit and rollback.
            bool blnResult = false;
            // Becomes true only once BeginTransaction has run, so a failure while opening Excel
            // never reaches Commit or Rollback on a null Trans.
            bool blnActiveTrans = false;
            bool blnOK = false;

            string strSQL;
            int iTotalRecord;
            int iFinished = 0;
            int iMaxColumn;
            String TmpResult = null;
            String strCustomer;
            String strGoodsName;
            String strGoodsID;
            String strSmallUnit;
            String strUnitID;
            String strPrice;

            seltalor.Sale.ExclusivePriceImportWindow importWin = null;
            MySqlTransaction Trans = null;
            MySqlDataReader reader = null;
            // True means the price goes into the small-unit columns, false into the big-unit
            // columns; it is reset for each row.
            bool needsmallunitprice = true;
            try
            {
                MysqlClass.CloseCnn();

                // The first open ExclusivePriceImportWindow gets progress updates; if none is
                // open, importWin stays null and progress is skipped.
                foreach (System.Windows.Window win in Application.Current.Windows)
                {
                    if (win.GetType() == typeof(seltalor.Sale.ExclusivePriceImportWindow))
                    {
                        importWin = (seltalor.Sale.ExclusivePriceImportWindow)win;
                        break;
                    }
                }

                app = new Excel.Application();
                book = app.Workbooks.Open(strExcelFilePath, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
                // Sheets is 1-based, so this is the first worksheet.
                baseSheet = book.Sheets[1];
                range = baseSheet.UsedRange;
                // Rows.Count counts the rows of UsedRange, and range.Cells below is indexed from
                // the used range's top-left cell.
                iTotalRecord = range.Rows.Count;
                // Only these four columns are read, both for the blank-row test and for the data.
                iMaxColumn = 4;

                Trans = MysqlClass.Connection.BeginTransaction();
                blnActiveTrans = true;
                iFinished = 0;

                // Data starts at row 4, so rows 1 to 3 are never read.
                for (int i = 4; i <= iTotalRecord; i++)
                {
                    blnOK = false;
                    // A row is skipped only when all four cells are null or empty; one filled cell
                    // makes all four required.
                    for (int j = 1; j <= iMaxColumn; j++)
                    {
                        if (range.Cells[i, j].Value2 != null && range.Cells[i, j].Value2.ToString().Length > 0)
                        {
                            blnOK = true;
                            break;
                        }
                    }
                    if (blnOK)
                    {
                        needsmallunitprice = true;

                        // The customer's row_id is kept in TmpResult and used as customer_id in
                        // the existence check and the insert or update.
                        if (range.Cells[i, 1].Value2 != null && range.Cells[i, 1].Value2.ToString().Length > 0)
                        {
                            strCustomer = range.Cells[i, 1].Value2.ToString().Trim();
                            strSQL = "select row_id from customer_supplier  where cs_name=@customer and (type=" + 1.ToString() + " or type=" + 3.ToString() + ") and owner_id=" + Var.gstrOwnerID ;
                            TmpResult = GetOneFieldValueWithParameter(strSQL, "@customer", strCustomer);
                            if (TmpResult == null || TmpResult.Length <= 0)
                            {
                                System.Windows.MessageBox.Show(PblFunction.ReadTextFromLanguage("30114") + "\n" + PblFunction.ReadTextFromLanguage("30106") + i.ToString());
                                return false;
                            }
                        }
                        else
                        {
                            System.Windows.MessageBox.Show(PblFunction.ReadTextFromLanguage("30110") + "\n" + PblFunction.ReadTextFromLanguage("30106") + i.ToString());
                            return false;
                        }
                        

                        // Column 2 is matched against goods_code, and the goods_id found is used
                        // in every later query for this row.
                        if (range.Cells[i, 2].Value2 != null && range.Cells[i, 2].Value2.ToString().Length > 0)
                        {
                            strGoodsName = range.Cells[i, 2].Value2.ToString().Trim();
                            strSQL = "select goods_id from goods  where goods_code=@goodscode and owner_id = " + Var.gstrOwnerID;
                            strGoodsID = GetOneFieldValueWithParameter(strSQL, "@goodscode", strGoodsName);
                            if (strGoodsID == null || strGoodsID.Length <= 0)
                            {
                                System.Windows.MessageBox.Show(PblFunction.ReadTextFromLanguage("30115") + "\n" + PblFunction.ReadTextFromLanguage("30106") + i.ToString());
                                return false;
                            }
                        }
                        else
                        {
                            System.Windows.MessageBox.Show(PblFunction.ReadTextFromLanguage("30090") + "\n" + PblFunction.ReadTextFromLanguage("30106") + i.ToString());
                            return false;
                        }

                        // The unit name is resolved to unit_id, then checked against this goods'
                        // small and big units.
                        if (range.Cells[i, 3].Value2 != null && range.Cells[i, 3].Value2.ToString().Length > 0)
                        {
                            strSmallUnit = range.Cells[i, 3].Value2.ToString().Trim();
                            strSQL = "select unit_id from unit where unit_name=@unitname and owner_id=" + Var.gstrOwnerID;
                            strUnitID = GetOneFieldValueWithParameter(strSQL, "@unitname", strSmallUnit);
                            if (strUnitID == null || strUnitID.Length <= 0)
                            {
                                System.Windows.MessageBox.Show(PblFunction.ReadTextFromLanguage("30116") + "\n" + PblFunction.ReadTextFromLanguage("30106") + i.ToString());
                                return false;
                            }
                            // No row here means the unit is neither unit of this goods, and the
                            // import stops at this row.
                            strSQL = "select * from goods  where (small_unit_id=" + strUnitID + " or big_unit_id=" + strUnitID + ") and goods_id=" + strGoodsID + " and owner_id=" + Var.gstrOwnerID;
                            reader = new MySqlCommand(strSQL, MysqlClass.Connection).ExecuteReader();
                            if (reader.Read())
                            {
                                // When enabled_double_units is 0 the small-unit price is always
                                // used; otherwise the unit's position decides. Example:
                                // small_unit_id 3, big_unit_id 7, double units on, unit id 7: the
                                // big-unit columns are written.
                                if (Int32.Parse(reader["enabled_double_units"].ToString()) == 0)
                                    needsmallunitprice = true;
                                else if (Int32.Parse(strUnitID) == Int32.Parse(reader["small_unit_id"].ToString()))
                                    needsmallunitprice = true;
                                else
                                    needsmallunitprice = false;
                            }
                            else
                            {
                                System.Windows.MessageBox.Show(PblFunction.ReadTextFromLanguage("30117") + "\n" + PblFunction.ReadTextFromLanguage("30106") + i.ToString());
                                return false;
                            }

                            // The reader is closed before the next command runs on the same
                            // connection, because MySqlConnection allows only one open reader at a
                            // time.
                            if (reader != null)
                            {
                                if (!reader.IsClosed)
                                {
                                    reader.Close();
                                }
                                reader = null;
                            }
                        }
                        else
                        {
                            System.Windows.MessageBox.Show(PblFunction.ReadTextFromLanguage("30116") + "\n" + PblFunction.ReadTextFromLanguage("30106") + i.ToString());
                            return false;
                        }

                        // The price stays a trimmed string; it must pass IsDecimal and is then
                        // bound as the @price parameter.
                        if (range.Cells[i, 4].Value2 != null && range.Cells[i, 4].Value2.ToString().Length > 0)
                        {
                            strPrice = range.Cells[i, 4].Value2.ToString().Trim();
                            if(!PblFunction.IsDecimal(strPrice))
                            {
                                System.Windows.MessageBox.Show(PblFunction.ReadTextFromLanguage("30119") + "\n" + PblFunction.ReadTextFromLanguage("30106") + i.ToString());
                                return false;
                            }
                        }
                        else
                        {
                            System.Windows.MessageBox.Show(PblFunction.ReadTextFromLanguage("30118") + "\n" + PblFunction.ReadTextFromLanguage("30106") + i.ToString());
                            return false;
                        }

                        // The cancel flag is polled after the row is validated but before it is
                        // written; returning here rolls back all earlier rows too.
                        if (Var.gblnNeedToCancelImportEP)
                        {
                            return false;
                        }

                        // An existing price is found by owner, customer and goods, so a second row
                        // for the same pair updates the first one's record.
                        strSQL = "select goods_id from customer_exclusive_price  where owner_id = " + Var.gstrOwnerID + " and customer_id=" + TmpResult + " and goods_id=" + strGoodsID ;
                        if (!MysqlClass.ExistedData(strSQL))
                        {
                            // The insert fills only the unit-id and price columns that match
                            // needsmallunitprice.
                            if (needsmallunitprice)
                            {
                                strSQL = "INSERT INTO customer_exclusive_price(owner_id, customer_id, goods_id, small_unit_id, exclusive_price_small_unit, created_by) VALUES (";
                            }
                            else
                            {
                                strSQL = "INSERT INTO customer_exclusive_price(owner_id, customer_id, goods_id, big_unit_id, exclusive_price_big_unit,  created_by) VALUES (";
                            }
                            strSQL = strSQL + Var.gstrOwnerID + "," + TmpResult + "," + strGoodsID + "," + strUnitID + ",@price," + Var.gUser.UserID.ToString() + ")";
                        }
                        else
                        {
                            // The update sets only the chosen unit's id and price, so a price
                            // already stored for the other unit is kept.
                            strSQL = "update customer_exclusive_price set ";
                            if (needsmallunitprice)
                            {
                                strSQL = strSQL + " small_unit_id=" + strUnitID + ",exclusive_price_small_unit=@price";
                            }
                            else
                            {
                                strSQL = strSQL + " big_unit_id=" + strUnitID + ",exclusive_price_big_unit=@price";
                            }
                            strSQL = strSQL + ",modified_by=" + Var.gUser.UserID.ToString() + ",modified_datetime=" + PblFunction.SngQuote(PblFunction.FormatDateTime(System.DateTime.Now)) + " where owner_id = " + Var.gstrOwnerID + " and customer_id=" + TmpResult + " and goods_id=" + strGoodsID;
                        }

                        int iAffected;
                        using (MySqlCommand priceCmd = new MySqlCommand(strSQL, MysqlClass.Connection))
                        {
                            priceCmd.Parameters.AddWithValue("@price", strPrice);
                            iAffected = priceCmd.ExecuteNonQuery();
                        }
                        // A statement that reports no affected rows aborts the import, and
                        // everything is rolled back.
                        if (iAffected <= 0)
                        {
                            return false;
                        }

                        iFinished++;
                        if (importWin != null)
                        {
                            int percent;
                            // The percent is measured over the rows from 4 to the last. Example:
                            // 14 rows, i = 9 gives (5 / 10) * 100 = 50. A sheet whose last row is
                            // 4 reports 100.
                            if (iTotalRecord > 4)
                                percent = (int)(((decimal)(i - 4) / (decimal)(iTotalRecord - 4)) * 100);
                            else
                                percent = 100;
                            importWin.ShowProgressBar(percent);
                        }
                    }
                }

                // Reached only when no row returned early and no exception was thrown.
                blnResult = true;
            }
            catch (Exception ex)
            {
                // The exception is shown and blnResult stays false, so the finally block rolls
                // back.
                System.Windows.MessageBox.Show(ex.Message);
            }
            finally
            {
                // Closes a reader left open when a return or exception came between ExecuteReader
                // and its close in the loop.
                if (reader != null)
                {
                    if (!reader.IsClosed)
                    {
                        reader.Close();
                    }
                    reader = null;
                }
                // The success message appears only after Commit; on failure the row-level message
                // shown earlier is the only notice.
                if (blnActiveTrans)
                {
                    if (blnResult)
                    {
                        Trans.Commit();
                        System.Windows.MessageBox.Show(PblFunction.ReadTextFromLanguage("30314"));
                    }
                    else
                    {
                        Trans.Rollback();
                    }
                }
                // COM references are released range first, then sheet, then workbook, before the
                // application is handed to KillProcess.
                if (range != null)
                {
                    Marshal.ReleaseComObject(range);
                    range = null;
                }
                if (baseSheet != null)
                {
                    Marshal.ReleaseComObject(baseSheet);
                    baseSheet = null;
                }
                if (book != null)
                {
                    // The workbook is closed with default arguments before its COM reference is
                    // released.
                    book.Close(Missing, Missing, Missing);
                    Marshal.ReleaseComObject(book);
                }
                if (app != null)
                {
                    KillProcess(app);
                }
            }

            return blnResult;
        }

        /// <summary>
        /// Runs a query with one named parameter and returns the first column of the first row as a
        /// string.
        /// </summary>
        private static string GetOneFieldValueWithParameter(string strSQL, string strParamName, string strParamValue)
        {
            using (MySqlCommand cmd = new MySqlCommand(strSQL, MysqlClass.Connection))
            {
                cmd.Parameters.AddWithValue(strParamName, strParamValue);
                object value = cmd.ExecuteScalar();
                // Both "no row" and a database NULL become null, which callers treat the same as
                // an empty result.
                return (value == null || value == DBNull.Value) ? null : value.ToString();
            }
        }


    }
}
