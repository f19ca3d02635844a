/*
 * Lists sales bills and sales returns for the current owner, filtered by keyword and voucher date,
 * with open, edit, delete and Excel export per bill. ReceiveData lets another screen drill in with
 * a keyword and dates; the keyword is kept in mstrKey, and while the text box still equals it the
 * load matches exactly instead of by LIKE. LoadDataFromDB fills mDataSetBills and writes edit and
 * delete rights into each row, which GetBillRow and HasRight read for the image, double-click and
 * delete handlers. mstrSBID follows the grid selection, and Var.NeedRefreshSaleBillQuery triggers
 * a reload when the control is loaded again.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MySql.Data.MySqlClient;
using seltalor.MyClass;

namespace seltalor.Sale
{
    /// <summary>
    /// SaleBillQuery.xaml 的交互逻辑
    /// </summary>
    public partial class SaleBillQuery : UserControl
    {
        /// <summary>
        /// Replaced on every load; GetBillRow, HasRight and the export all read its first table.
        /// </summary>
        private DataSet mDataSetBills = null;
        private string mstrSBID = null;//销售单id
        private string mstrKey = null;//钻取传来的关键词，未改动时按整词匹配

        public SaleBillQuery()
        {
            try
            {
                InitializeComponent();
                InitCtrls();
                // Loads once with the default dates; a later ReceiveData call replaces the filters
                // and loads again.
                RefreshGrid();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void InitCtrls()
        {
            try
            {
                // The start date is the first day of the month DefaultShowRecentMonthsForQuery
                // months from now. For example, on the 20th, AddDays(1 - 20) = AddDays(-19)
                // reaches the 1st.
                dateVoucherFrom.SelectedDate = DateTime.Now.AddMonths(Var.gSysParas.DefaultShowRecentMonthsForQuery).AddDays(1 - DateTime.Now.Day);
                dateVoucherTo.SelectedDate = DateTime.Now;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// 接收钻取传来的参数：关键词(单据编号、商品编码或业务员ID)、开始日期、结束日期
        /// </summary>
        public void ReceiveData(string strKeywords, string strDateFrom, string strDateTo)
        {
            try
            {
                // If all three arguments are null there is no drill-in data, so the current
                // filters and rows are kept.
                if (strKeywords == null && strDateFrom == null && strDateTo == null)
                {
                    return;
                }
                // mstrKey is set before the text box, so the load below finds the two equal and
                // takes the exact-match branch.
                mstrKey = strKeywords;
                txtKeywords.Text = strKeywords;
                // Both dates are cleared first, so a null date argument means no bound on that
                // side. For example, ReceiveData("S001", null, null) searches all dates for an
                // exact match on S001.
                dateVoucherFrom.SelectedDate = null;
                dateVoucherTo.SelectedDate = null;
                if (strDateFrom != null)
                {
                    // DateTime.Parse throws on text it cannot read. The catch then shows the
                    // message and skips the reload, although the keyword and the cleared dates
                    // already appear in the controls.
                    dateVoucherFrom.SelectedDate = DateTime.Parse(strDateFrom);
                }
                if (strDateTo != null)
                {
                    dateVoucherTo.SelectedDate = DateTime.Parse(strDateTo);
                }
                RefreshGrid();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void RefreshGrid()
        {
            try
            {
                LoadDataFromDB();
                // The flag is cleared even when the load reported an error, because LoadDataFromDB
                // catches its own exceptions.
                Var.NeedRefreshSaleBillQuery = false;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void LoadDataFromDB()
        {
            string strSQL;
            try
            {
                // CloseCnn runs here and again in finally, on both the success path and the
                // failure path.
                MysqlClass.CloseCnn();
                mDataSetBills = new DataSet();

                // stock_io rows are joined only when they are valid and of voucher type 3 or 4,
                // and DISTINCT folds the rows multiplied by the stock_io, goods and brand joins
                // back to one per bill. FORMAT returns grouped strings rounded to the configured
                // places, e.g. FORMAT(2500, 2) gives '2,500.00'. A stored discount rate of 95
                // shows as '95%'. The right columns start as constant 0 and are overwritten below.
                strSQL = "select distinct sb.*,"
                    + " DATE_FORMAT(sb.voucher_date,'%Y-%m-%d') as voucher_date_new,"
                    + " (CASE sb.is_return when 1 then @type_return else @type_sale end) as voucher_type_name,"
                    + " FORMAT(sb.total_qty," + Var.gSysParas.QtyDecimalPlaces.ToString() + ") as total_qty_new,"
                    + " FORMAT(sb.total_amount," + Var.gSysParas.AmountDecimalPlaces.ToString() + ") as total_amount_new,"
                    + " concat(sb.discount_rate_for_whole,'%') as discount_rate_with_percent,"
                    + " FORMAT(sb.total_amount_after_discount," + Var.gSysParas.AmountDecimalPlaces.ToString() + ") as total_amount_after_discount_new,"
                    + " FORMAT(sb.this_collection," + Var.gSysParas.AmountDecimalPlaces.ToString() + ") as this_collection_new,"
                    + " customer_supplier.cs_name as customer_name, so.voucher_no as order_voucher_no,"
                    + " sales.fullname as sales_name,prepare_person.fullname as prepared_by_name,modify_person.fullname as modified_by_name,"
                    + " 0 as has_right_edit, 0 as has_right_delete "
                    + " from sb "
                    + " left join stock_io on stock_io.voucher_id=sb.sbid and (stock_io.voucher_type_id=3 or stock_io.voucher_type_id=4) and stock_io.is_valid=1 "
                    + " left join goods on goods.goods_id=stock_io.goods_id "
                    + " left join brand on brand.brand_id=goods.brand_id "
                    + " left join customer_supplier on customer_supplier.row_id=sb.customer_id "
                    + " left join so on so.soid=sb.soid "
                    + " left join user as sales on sales.user_id=sb.sales_id "
                    + " left join user as prepare_person on prepare_person.user_id=sb.created_by "
                    + " left join user as modify_person on modify_person.user_id=sb.modified_by "
                    + " where sb.owner_id=@owner_id and sb.is_valid=1 ";

                // Parameters are added as each condition is appended, and CommandText is assigned
                // only once the SQL is complete.
                MySqlCommand cmd = new MySqlCommand();
                cmd.Connection = MysqlClass.Connection;
                cmd.Parameters.AddWithValue("@owner_id", Var.gstrOwnerID);
                cmd.Parameters.AddWithValue("@type_sale", PblFunction.ReadTextFromLanguage("20414"));
                cmd.Parameters.AddWithValue("@type_return", PblFunction.ReadTextFromLanguage("20416"));

                string strKeywords = txtKeywords.Text.Trim();
                // The exact branch runs only when the trimmed text equals the drill-in key under
                // C#'s ordinal comparison, and it matches the bill number, a goods code or the
                // salesperson id. Any other non-empty text uses the broad LIKE search over twelve
                // fields, including stock line remarks and the salesperson's name, so typing the
                // key back in exactly restores exact matching.
                if (strKeywords.Length > 0 && strKeywords.Equals(mstrKey))
                {
                    strSQL += " and (sb.voucher_no=@keywords or goods.goods_code=@keywords or sb.sales_id=@keywords)";
                    cmd.Parameters.AddWithValue("@keywords", strKeywords);
                }
                else if (strKeywords.Length > 0)
                {
                    strSQL += " and (sb.voucher_no like @keywords or so.voucher_no like @keywords"
                        + " or goods.goods_code like @keywords or goods.goods_name like @keywords or goods.barcode like @keywords"
                        + " or goods.model like @keywords or goods.spec like @keywords or brand.brand_name like @keywords"
                        + " or stock_io.remark like @keywords or sb.description like @keywords"
                        + " or customer_supplier.cs_name like @keywords or sales.fullname like @keywords)";
                    cmd.Parameters.AddWithValue("@keywords", "%" + strKeywords + "%");
                }
                // Each date bound is optional, so with both dates cleared every valid bill of the
                // owner is listed.
                if (dateVoucherFrom.SelectedDate != null)
                {
                    strSQL += " and sb.voucher_date>=@date_from";
                    cmd.Parameters.AddWithValue("@date_from", PblFunction.FormatDate(dateVoucherFrom.SelectedDate.Value));
                }
                if (dateVoucherTo.SelectedDate != null)
                {
                    strSQL += " and sb.voucher_date<=@date_to";
                    cmd.Parameters.AddWithValue("@date_to", PblFunction.FormatDate(dateVoucherTo.SelectedDate.Value));
                }
                // Sorts the newest voucher date first; sbid desc orders bills that share the same
                // date.
                strSQL += " order by sb.voucher_date desc,sb.sbid desc ";
                cmd.CommandText = strSQL;

                MySqlDataAdapter mydata = new MySqlDataAdapter(cmd);
                // Filled into a table named Bills, which is Tables[0] because the DataSet was
                // created fresh above.
                mydata.Fill(mDataSetBills, "Bills");

                //修改、删除权限
                DataTable dtbl = mDataSetBills.Tables[0];
                // Example: a non-admin user with SbDelete 1 and EditOtherVoucher 0 gets
                // has_right_delete 1 only on bills whose created_by equals their UserID. An empty
                // created_by makes int.Parse throw, and the catch shows the message before the
                // grid is rebound.
                for (int intI = 0; intI < dtbl.Rows.Count; intI++)
                {
                    int intCreatedByUser = int.Parse(dtbl.Rows[intI]["created_by"].ToString());
                    bool blnOwnOrOthers = Var.gUser.IsAdmin == 1 || intCreatedByUser == Var.gUser.UserID || Var.gUser.EditOtherVoucher == 1;
                    dtbl.Rows[intI]["has_right_edit"] = (blnOwnOrOthers && (Var.gUser.SbEdit == 1 || Var.gUser.IsAdmin == 1)) ? 1 : 0;
                    dtbl.Rows[intI]["has_right_delete"] = (blnOwnOrOthers && (Var.gUser.SbDelete == 1 || Var.gUser.IsAdmin == 1)) ? 1 : 0;
                }

                txtTotalRecords.Text = dtbl.Rows.Count.ToString();
                // Only the discounted amount is totalled here, and it is filled for every user,
                // with no cost-right check.
                SysFunction.SummaryAmount(mDataSetBills, "total_amount_after_discount_new", txtTotalAmount, true);
                // The grid is bound last, after the right columns are written.
                grd.ItemsSource = dtbl.DefaultView;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                MysqlClass.CloseCnn();
            }
        }

        /// <summary>
        /// 打开销售单或销售退货单
        /// </summary>
        private void OpenBill(object sender, RoutedEventArgs e, string strBillID, int intOPType)
        {
            try
            {
                DataRow dr = GetBillRow(strBillID);
                if (dr == null)
                {
                    return;
                }
                int intMsgID = Mode.HandlerMsgID.MSG_OPEN_TAB_SB;
                // A value of 1 in is_return opens the return tab, and any other value, DBNull
                // included, opens the sales bill tab; intOPType is passed to OpenTab unchanged.
                if (dr["is_return"].ToString().Equals("1"))
                {
                    intMsgID = Mode.HandlerMsgID.MSG_OPEN_TAB_SBR;
                }
                // The cast expects a MainWindow host; any other host throws, and the catch shows
                // the message.
                MainWindow wnd = (MainWindow)Window.GetWindow(this);
                wnd.OpenTab(sender, e, intMsgID, intOPType, strBillID);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private DataRow GetBillRow(string strBillID)
        {
            // Scans linearly and compares sbid as text; it returns null when the bill is not among
            // the rows of the last load.
            foreach (DataRow dr in mDataSetBills.Tables[0].Rows)
            {
                if (dr["sbid"].ToString().Equals(strBillID))
                {
                    return dr;
                }
            }
            return null;
        }

        private bool HasRight(string strBillID, string strFieldName)
        {
            DataRow dr = GetBillRow(strBillID);
            // A missing row counts as no right, so the result is true only when the row is loaded
            // and the named column reads "1".
            return dr != null && dr[strFieldName].ToString().Equals("1");
        }

        private void imgView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The image's Tag is read as the bill's sbid.
            OpenBill(sender, e, (sender as Image).Tag.ToString(), Mode.OPType.VIEW);
        }

        private void imgEdit_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            OpenBill(sender, e, (sender as Image).Tag.ToString(), Mode.OPType.MODIFY);
        }

        private void imgDelete_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                string strBillID = (sender as Image).Tag.ToString();
                // Without delete right the click is ignored and no message is shown.
                if (!HasRight(strBillID, "has_right_delete"))
                {
                    return;
                }
                // GetBillRow cannot return null here, because HasRight has just found the same row
                // in the same data set.
                string strVoucherNo = GetBillRow(strBillID)["voucher_no"].ToString();
                if (MessageBox.Show(PblFunction.ReadTextFromLanguage("30020") + "\n" + PblFunction.ReadTextFromLanguage("10405") + strVoucherNo, PblFunction.ReadTextFromLanguage("30021"), MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    // After a successful delete, the sales order query and customer dues are
                    // flagged on every delete, whether or not the bill came from an order; this
                    // grid reloads before the success message.
                    if (DeleteClass.DeleteSalesBill(strBillID))
                    {
                        Var.NeedRefreshSaleOrderQuery = true;
                        Var.NeedRefreshData_CustomerDue = true;
                        RefreshGrid();
                        MessageBox.Show(PblFunction.ReadTextFromLanguage("30018"));
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                MysqlClass.CloseCnn();
            }
        }

        private void grd_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Does nothing when no row is selected. OpenBill catches its own errors, which is why
            // this handler has no try block.
            if (mstrSBID == null)
            {
                return;
            }
            // Opens the bill for editing when has_right_edit is 1, and read-only otherwise.
            if (HasRight(mstrSBID, "has_right_edit"))
            {
                OpenBill(sender, e, mstrSBID, Mode.OPType.MODIFY);
            }
            else
            {
                OpenBill(sender, e, mstrSBID, Mode.OPType.VIEW);
            }
        }

        private void grd_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (grd.SelectedItem != null)
                {
                    // Each grid item is a DataRowView over mDataSetBills' table, so its sbid is
                    // the same key that GetBillRow searches for.
                    mstrSBID = ((DataRowView)grd.SelectedItem).Row["sbid"].ToString();
                }
                else
                {
                    mstrSBID = null;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void grd_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            // GetIndex is zero-based, so the first row is labelled 1.
            e.Row.Header = e.Row.GetIndex() + 1;
        }

        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The check runs only when both dates are set, so an open-ended range is allowed.
                if (dateVoucherFrom.SelectedDate != null && dateVoucherTo.SelectedDate != null && dateVoucherFrom.SelectedDate > dateVoucherTo.SelectedDate)
                {
                    MessageBox.Show(PblFunction.ReadTextFromLanguage("30023"));
                    return;
                }
                // finally restores the button and the cursor, even after the early return above or
                // a failed load.
                btnSearch.IsEnabled = false;
                Mouse.OverrideCursor = Cursors.Wait;
                RefreshGrid();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                btnSearch.IsEnabled = true;
                Mouse.OverrideCursor = null;
            }
        }

        private void txtKeywords_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Enter goes through the same Click handler, so the date check and busy cursor
                // also apply to keyboard searches.
                btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
        }

        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Refuses to export before the first load or when the last load returned no rows.
                if (mDataSetBills == null || mDataSetBills.Tables[0].Rows.Count <= 0)
                {
                    MessageBox.Show(PblFunction.ReadTextFromLanguage("30022"));
                    return;
                }
                btnExport.IsEnabled = false;
                Mouse.OverrideCursor = Cursors.Wait;
                // An unset date bound is passed as an empty string, and the total is passed
                // exactly as the text shown on screen.
                string strDateFrom = "";
                string strDateTo = "";
                if (dateVoucherFrom.SelectedDate != null)
                {
                    strDateFrom = PblFunction.FormatDate(dateVoucherFrom.SelectedDate.Value);
                }
                if (dateVoucherTo.SelectedDate != null)
                {
                    strDateTo = PblFunction.FormatDate(dateVoucherTo.SelectedDate.Value);
                }
                ExcelHelper.ExportSalesBillQuery(mDataSetBills, strDateFrom, strDateTo, txtTotalAmount.Text);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                btnExport.IsEnabled = true;
                Mouse.OverrideCursor = null;
            }
        }

        private void uc_Loaded(object sender, RoutedEventArgs e)
        {
            // Reloads only when another screen has raised the flag, so otherwise switching back
            // keeps the current rows and filters.
            if (Var.NeedRefreshSaleBillQuery)
            {
                RefreshGrid();
            }
        }
    }
}
