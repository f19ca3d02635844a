/*
 * Lists purchase receipts and purchase returns for the current owner, filtered by keywords and a
 * voucher date range, and opens, edits or deletes a voucher from its grid row. The constructor
 * sets the default dates, applies cost visibility and then loads. LoadDataFromDB builds a
 * parameterised query, fills mDataSetPI and writes edit and delete rights into each row. GetPIRow
 * scans mDataSetPI by piid for the image, double-click and delete handlers, while
 * grd_SelectionChanged keeps mstrPIID in step with the grid. Var.NeedRefreshPIQuery lets other
 * screens request a reload the next time the control is loaded.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MySql.Data.MySqlClient;
using seltalor.MyClass;

namespace seltalor.Purchase
{
    /// <summary>
    /// PIQuery.xaml 的交互逻辑：采购入库单与采购退货单查询
    /// </summary>
    public partial class PIQuery : UserControl
    {
        /// <summary>
        /// Holds the result of the last load and is replaced with a fresh DataSet on every
        /// LoadDataFromDB call, so GetPIRow always searches the latest query result; it is null
        /// until the first load starts.
        /// </summary>
        private DataSet mDataSetPI = null;

        /// <summary>
        /// The piid of the selected grid row as text, or null when nothing is selected; only the
        /// double-click handler reads it.
        /// </summary>
        private string mstrPIID;

        public PIQuery()
        {
            try
            {
                InitializeComponent();

                // The flag is cleared before the first load and cleared again by RefreshGrid, so
                // the Loaded event that follows construction finds it false and does not load a
                // second time.
                Var.NeedRefreshPIQuery = false;

                // The dates must be set before RefreshGrid, because LoadDataFromDB reads them to
                // build its date filter; Permission relies on the grid columns that
                // InitializeComponent has created.
                InitCtrls();

                Permission();

                RefreshGrid();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Called from the constructor, so a change to the user's rights shows only when the
        /// control is created again. ViewCost and IsAdmin are compared with 1, and any other value
        /// counts as having no right.
        /// </summary>
        private void Permission()
        {
            // Without cost rights the amount columns (7 Amount, 8 Paid) and the total are hidden.
            if (Var.gUser.ViewCost == 1
                || Var.gUser.IsAdmin == 1)
            {
                txtTotalAmount.Visibility = Visibility.Visible;
                txtTotalAmountTitle.Visibility = Visibility.Visible;
                grd.Columns[7].Visibility = Visibility.Visible;
                grd.Columns[8].Visibility = Visibility.Visible;
            }
            else
            {
                txtTotalAmount.Visibility = Visibility.Collapsed;
                txtTotalAmountTitle.Visibility = Visibility.Collapsed;
                grd.Columns[7].Visibility = Visibility.Collapsed;
                grd.Columns[8].Visibility = Visibility.Collapsed;
            }
        }

        private void InitCtrls()
        {
            try
            {
                // The start date is the first day of the month reached by adding
                // DefaultShowRecentMonthsForQuery months. For example, on the 15th with a value of
                // -2, AddMonths moves back two months and AddDays(1 - 15) = AddDays(-14) lands on
                // the 1st of that month.
                dateVoucherFrom.SelectedDate = DateTime.Now.AddMonths(Var.gSysParas.DefaultShowRecentMonthsForQuery).AddDays(1 - DateTime.Now.Day);
                dateVoucherTo.SelectedDate = DateTime.Now;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// LoadDataFromDB catches its own exceptions, so the flag below is cleared even when the
        /// load reported an error.
        /// </summary>
        private void RefreshGrid()
        {
            try
            {
                LoadDataFromDB();

                Var.NeedRefreshPIQuery = false;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Rebuilds mDataSetPI. The base query takes the owner and the two voucher-type texts as
        /// parameters, and keyword and date conditions are added only when their controls are
        /// filled, each with its own parameter. The only values concatenated into the SQL text are
        /// the decimal-place counts from the system parameters.
        /// </summary>
        private void LoadDataFromDB()
        {
            string strSql;
            string strWhere = "";
            List<MySqlParameter> lstParas = new List<MySqlParameter>();

            try
            {
                // CloseCnn is called here and again in finally, so it runs on both the success
                // path and the failure path.
                MysqlClass.CloseCnn();

                mDataSetPI = new DataSet();

                // The stock_io, goods and brand joins serve only the keyword search; DISTINCT folds
                // the rows they multiply back to one row per voucher.
                strSql = "select distinct pi.*, DATE_FORMAT(pi.voucher_date,'%Y-%m-%d') as voucher_date_new, "
                                + " (CASE pi.is_return when 1 then @type_return else @type_receipt end) as voucher_type_name, "
                                + " FORMAT(pi.total_qty," + Var.gSysParas.QtyDecimalPlaces.ToString() + ") as total_qty_new, "
                                + " FORMAT(pi.total_amount_after_discount," + Var.gSysParas.AmountDecimalPlaces.ToString() + ") as total_amount_after_discount_new, "
                                + " FORMAT(pi.this_payment," + Var.gSysParas.AmountDecimalPlaces.ToString() + ") as this_payment_new, "
                                + " customer_supplier.cs_name as supplier_name, po.voucher_no as order_voucher_no, buyer_table.fullname as buyer_name, "
                                + " prepare_person.fullname as prepared_by_name, modify_person.fullname as modified_by_name, "
                                + " 0 as has_right_edit, 0 as has_right_delete "
                                + " from pi "
                                + " left join stock_io on stock_io.voucher_id=pi.piid and (stock_io.voucher_type_id=12 or stock_io.voucher_type_id=13) "
                                + " left join goods on goods.goods_id=stock_io.goods_id "
                                + " left join brand on brand.brand_id=goods.brand_id "
                                + " left join customer_supplier on customer_supplier.row_id=pi.supplier_id "
                                + " left join po on po.poid=pi.poid "
                                + " left join user as buyer_table on buyer_table.user_id=pi.buyer_id "
                                + " left join user as prepare_person on prepare_person.user_id=pi.created_by "
                                + " left join user as modify_person on modify_person.user_id=pi.modified_by "
                                + " where pi.owner_id=@owner_id and pi.is_valid=1";
                // @type_receipt and @type_return feed the CASE in the select list, so
                // voucher_type_name becomes the return text when is_return is 1 and the receipt
                // text for any other value. The FORMAT columns are grouped strings, e.g.
                // FORMAT(1234.5, 2) gives '1,234.50'. has_right_edit and has_right_delete are
                // selected as constant 0 so that the columns exist for the loop below to
                // overwrite.
                lstParas.Add(new MySqlParameter("@owner_id", Var.gstrOwnerID));
                lstParas.Add(new MySqlParameter("@type_receipt", PblFunction.ReadTextFromLanguage("20506")));
                lstParas.Add(new MySqlParameter("@type_return", PblFunction.ReadTextFromLanguage("20508")));

                // The text is trimmed, so whitespace-only input adds no filter. One @keywords
                // parameter wrapped in % on both sides serves all ten LIKE tests, so typing A1
                // matches any listed field that contains A1.
                string strKeywords = txtKeywords.Text.Trim();
                if (strKeywords.Length > 0)
                {
                    strWhere = " and (goods.goods_name like @keywords"
                               + " or brand.brand_name like @keywords"
                               + " or goods.goods_code like @keywords"
                               + " or goods.barcode like @keywords"
                               + " or goods.model like @keywords"
                               + " or goods.spec like @keywords"
                               + " or pi.voucher_no like @keywords"
                               + " or po.voucher_no like @keywords"
                               + " or pi.description like @keywords"
                               + " or customer_supplier.cs_name like @keywords)";
                    lstParas.Add(new MySqlParameter("@keywords", "%" + strKeywords + "%"));
                }

                // Each bound is optional, so with both dates cleared every valid voucher of the
                // owner is returned. A start date later than the end date is rejected in
                // btnSearch_Click before this method runs.
                if (dateVoucherFrom.SelectedDate != null)
                {
                    strWhere += " and pi.voucher_date>=@voucher_date_from";
                    lstParas.Add(new MySqlParameter("@voucher_date_from", PblFunction.FormatDate(dateVoucherFrom.SelectedDate.Value)));
                }
                if (dateVoucherTo.SelectedDate != null)
                {
                    strWhere += " and pi.voucher_date<=@voucher_date_to";
                    lstParas.Add(new MySqlParameter("@voucher_date_to", PblFunction.FormatDate(dateVoucherTo.SelectedDate.Value)));
                }

                // Sorts the newest voucher date first; piid desc orders vouchers that share the
                // same date.
                strSql = strSql + strWhere + " order by pi.voucher_date desc,pi.piid desc ";

                MySqlCommand cmdQuery = new MySqlCommand(strSql, MysqlClass.Connection);
                cmdQuery.Parameters.AddRange(lstParas.ToArray());
                MySqlDataAdapter adapPI = new MySqlDataAdapter(cmdQuery);
                // The table is named query, and the code below reads it as Tables[0] because it is
                // the only table in this fresh DataSet.
                adapPI.Fill(mDataSetPI, "query");

                // Admins may edit and delete every voucher. Other users need PiEdit or PiDelete on
                // their own vouchers, and EditOtherVoucher as well on vouchers made by others.
                DataTable dtblPI = mDataSetPI.Tables[0];
                // Example: a non-admin user with PiEdit 1, PiDelete 0 and EditOtherVoucher 0 gets
                // edit 1 and delete 0 on vouchers they created, and 0 for both on other users'
                // vouchers. created_by goes through int.Parse, so an empty value throws, and the
                // catch shows the message before the grid is rebound.
                for (int intLoop = 0; intLoop < dtblPI.Rows.Count; intLoop++)
                {
                    int intRecordCreatedBy = int.Parse(dtblPI.Rows[intLoop]["created_by"].ToString());
                    bool blnOwnOrOthers = Var.gUser.IsAdmin == 1 || intRecordCreatedBy == Var.gUser.UserID || Var.gUser.EditOtherVoucher == 1;
                    dtblPI.Rows[intLoop]["has_right_edit"] = (blnOwnOrOthers && (Var.gUser.PiEdit == 1 || Var.gUser.IsAdmin == 1)) ? 1 : 0;
                    dtblPI.Rows[intLoop]["has_right_delete"] = (blnOwnOrOthers && (Var.gUser.PiDelete == 1 || Var.gUser.IsAdmin == 1)) ? 1 : 0;
                }

                txtTotalRecords.Text = dtblPI.Rows.Count.ToString();
                // The quantity total is always filled. The amount total is filled only with cost
                // rights; otherwise txtTotalAmount keeps its earlier text while Permission keeps
                // it collapsed.
                SysFunction.SummaryAmount(mDataSetPI, "total_qty_new", txtTotalQty, false);
                if (Var.gUser.ViewCost == 1
                    || Var.gUser.IsAdmin == 1)
                {
                    SysFunction.SummaryAmount(mDataSetPI, "total_amount_after_discount_new", txtTotalAmount, true);
                }

                // The grid is bound last, so it never shows rows before their right flags are set.
                grd.ItemsSource = dtblPI.DefaultView;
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
        /// Scans the loaded rows linearly and compares piid as text; it returns null when the id is
        /// not among them, for example after a reload whose filters left that voucher out.
        /// </summary>
        private DataRow GetPIRow(string strPIID)
        {
            foreach (DataRow dr in mDataSetPI.Tables[0].Rows)
            {
                if (dr["piid"].ToString().Equals(strPIID))
                {
                    return dr;
                }
            }
            return null;
        }

        /// <summary>
        /// Opens the voucher in the receipt or the return tab, as its is_return says.
        /// </summary>
        private void OpenPI(object sender, RoutedEventArgs e, string strPIID, int intOPType)
        {
            try
            {
                // If the row is missing, nothing opens and no message is shown.
                DataRow dr = GetPIRow(strPIID);
                if (dr == null)
                {
                    return;
                }

                // The tab kind depends only on is_return, and intOPType is passed through
                // unchanged; a value of 1 picks the return tab, and any other value, DBNull
                // included, picks the receipt tab.
                int intMsgID = Mode.HandlerMsgID.MSG_OPEN_TAB_PI;
                if (dr["is_return"].ToString().Equals("1"))
                {
                    intMsgID = Mode.HandlerMsgID.MSG_OPEN_TAB_PIRETURN;
                }

                // The cast expects the control to sit in a MainWindow; under any other host it
                // throws and the catch shows the message.
                MainWindow OpenNewTab = (MainWindow)Window.GetWindow(this);
                OpenNewTab.OpenTab(sender, e, intMsgID, intOPType, strPIID);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void imgView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The image's Tag is read as the voucher's piid, which OpenPI matches against the
            // loaded rows.
            OpenPI(sender, e, (sender as Image).Tag.ToString(), Mode.OPType.VIEW);
        }

        private void imgEdit_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Uses the same lookup as the view image, with MODIFY as the operation type.
            OpenPI(sender, e, (sender as Image).Tag.ToString(), Mode.OPType.MODIFY);
        }

        /// <summary>
        /// Asks for confirmation showing the voucher number, deletes through DeleteClass.DeletePI,
        /// then raises refresh flags for other screens and reloads this grid. Cancelling, or a
        /// false result from DeletePI, leaves the flags and the grid unchanged.
        /// </summary>
        private void imgDelete_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                string strPIID = (sender as Image).Tag.ToString();
                DataRow dr = GetPIRow(strPIID);
                if (dr == null)
                {
                    return;
                }

                if (MessageBox.Show(PblFunction.ReadTextFromLanguage("30020") + "\n" + PblFunction.ReadTextFromLanguage("10405") + dr["voucher_no"].ToString(),
                                    PblFunction.ReadTextFromLanguage("30021"),
                                    MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    // The order's received quantities are recounted when the voucher came from one.
                    string strPOID = dr["poid"].ToString();

                    // A DBNull poid becomes an empty string, so a Length of 0 below means the
                    // voucher has no order, and the order query is not flagged.
                    if (DeleteClass.DeletePI(strPIID, strPOID))
                    {
                        // The goods list is flagged on every successful delete, whether or not an
                        // order was involved.
                        Var.NeedRefreshGoods_Goods = true;
                        if (strPOID.Length > 0)
                        {
                            Var.NeedRefreshPOQuery = true;
                        }

                        // The grid reloads before the success message is shown, and the reload
                        // also clears NeedRefreshPIQuery.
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
                // This runs even when the confirmation was cancelled or the row was not found.
                MysqlClass.CloseCnn();
            }
        }

        private void grd_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // With no selection, the double-click does nothing.
                if (mstrPIID == null)
                {
                    return;
                }

                DataRow dr = GetPIRow(mstrPIID);
                // The column holds the int written by the permission loop, so a granted right
                // reads as "1". A missing row falls through to VIEW, and OpenPI then returns
                // without opening anything.
                if (dr != null && dr["has_right_edit"].ToString().Equals("1"))
                {
                    OpenPI(sender, e, mstrPIID, Mode.OPType.MODIFY);
                }
                else
                {
                    OpenPI(sender, e, mstrPIID, Mode.OPType.VIEW);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void grd_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (grd.SelectedItem != null)
                {
                    // Each grid item is a DataRowView over mDataSetPI's table, so its piid is the
                    // same key that GetPIRow searches for.
                    mstrPIID = ((DataRowView)grd.SelectedItem).Row["piid"].ToString();
                }
                else
                {
                    // Null makes the double-click handler return early.
                    mstrPIID = null;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void grd_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            // GetIndex is zero-based, so the first row is labelled 1; the label follows the
            // display position, not the piid.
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
                    // The early return still passes through finally, which re-enables the button
                    // and resets the cursor.
                    return;
                }

                // The button and the global wait cursor are restored in finally, even when the
                // load reports an error.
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

        /// <summary>
        /// A receipt or return saved elsewhere sets NeedRefreshPIQuery; the list reloads when the
        /// tab is shown again.
        /// </summary>
        private void uc_Loaded(object sender, RoutedEventArgs e)
        {
            if (Var.NeedRefreshPIQuery)
            {
                RefreshGrid();
            }
        }
    }
}
