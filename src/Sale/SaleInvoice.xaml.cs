/*
 * Lists the goods lines of valid sales bills and sales returns, one grid row per stock line,
 * filtered by keyword and voucher date, with quantity and amount totals. The constructor sets the
 * default dates and loads. Search and the Enter key reload through LoadDataFromDB, and a
 * double-click opens the line's bill read-only in the sales tab or the return tab. No refresh flag
 * is read or cleared, and mDataSetLines holds the only result state.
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
    /// SaleInvoice.xaml 的交互逻辑：销售单和销售退货单的开票清单(商品明细)
    /// </summary>
    public partial class SaleInvoice : UserControl
    {
        /// <summary>
        /// Replaced on each load; the grid is bound to the default view of its first table.
        /// </summary>
        private DataSet mDataSetLines = null;

        public SaleInvoice()
        {
            try
            {
                InitializeComponent();
                // The start date is the first day of the month DefaultShowRecentMonthsForQuery
                // months away, via AddDays(1 - day), e.g. AddDays(-9) on the 10th.
                dateFrom.SelectedDate = DateTime.Now.AddMonths(Var.gSysParas.DefaultShowRecentMonthsForQuery).AddDays(1 - DateTime.Now.Day);
                dateTo.SelectedDate = DateTime.Now;
                LoadDataFromDB();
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
                // CloseCnn is called here and again in finally, so it runs whether the query
                // succeeds or fails.
                MysqlClass.CloseCnn();
                mDataSetLines = new DataSet();

                // Inner joins drop stock lines that have no matching bill or goods row. There is
                // no DISTINCT, so every valid line of type 3 or 4 is its own row. The quantity is
                // shown with its sign flipped, so a stored -2 with two quantity places formats as
                // '2.00', while price and amount keep their stored sign.
                strSQL = "select sb.sbid, sb.is_return, sb.voucher_no, DATE_FORMAT(sb.voucher_date,'%Y-%m-%d') as voucher_date_new,"
                    + " (CASE sb.is_return when 1 then @type_return else @type_sale end) as voucher_type_name,"
                    + " customer_supplier.cs_name as customer_name, sales.fullname as sales_name,"
                    + " goods.goods_code, goods.goods_name, brand.brand_name, goods.model, goods.spec, unit.unit_name, stock_io.remark,"
                    + " FORMAT(-stock_io.qty," + Var.gSysParas.QtyDecimalPlaces.ToString() + ") as qty_new,"
                    + " FORMAT(stock_io.price_after_discount," + Var.gSysParas.PriceDecimalPlaces.ToString() + ") as price_after_discount_new,"
                    + " FORMAT(stock_io.amount," + Var.gSysParas.AmountDecimalPlaces.ToString() + ") as amount_new "
                    + " from stock_io "
                    + " inner join sb on sb.sbid=stock_io.voucher_id "
                    + " inner join goods on goods.goods_id=stock_io.goods_id "
                    + " left join unit on unit.unit_id=stock_io.unit_id "
                    + " left join brand on brand.brand_id=goods.brand_id "
                    + " left join customer_supplier on customer_supplier.row_id=sb.customer_id "
                    + " left join user as sales on sales.user_id=sb.sales_id "
                    + " where stock_io.owner_id=@owner_id and (stock_io.voucher_type_id=3 or stock_io.voucher_type_id=4)"
                    + " and stock_io.is_valid=1 and sb.is_valid=1 ";

                MySqlCommand cmd = new MySqlCommand();
                cmd.Connection = MysqlClass.Connection;
                cmd.Parameters.AddWithValue("@owner_id", Var.gstrOwnerID);
                cmd.Parameters.AddWithValue("@type_sale", PblFunction.ReadTextFromLanguage("20414"));
                cmd.Parameters.AddWithValue("@type_return", PblFunction.ReadTextFromLanguage("20416"));

                string strKeywords = txtKeywords.Text.Trim();
                // Any non-empty trimmed text adds one LIKE condition across ten fields, wrapped in
                // % on both sides; unlike the bill query, there is no exact-match mode here.
                if (strKeywords.Length > 0)
                {
                    strSQL += " and (sb.voucher_no like @keywords or goods.goods_code like @keywords or goods.goods_name like @keywords"
                        + " or goods.barcode like @keywords or goods.model like @keywords or goods.spec like @keywords"
                        + " or brand.brand_name like @keywords or stock_io.remark like @keywords"
                        + " or customer_supplier.cs_name like @keywords or sales.fullname like @keywords)";
                    cmd.Parameters.AddWithValue("@keywords", "%" + strKeywords + "%");
                }
                // Each date bound is optional and compares the bill's voucher date, not a line
                // date.
                if (dateFrom.SelectedDate != null)
                {
                    strSQL += " and sb.voucher_date>=@date_from";
                    cmd.Parameters.AddWithValue("@date_from", PblFunction.FormatDate(dateFrom.SelectedDate.Value));
                }
                if (dateTo.SelectedDate != null)
                {
                    strSQL += " and sb.voucher_date<=@date_to";
                    cmd.Parameters.AddWithValue("@date_to", PblFunction.FormatDate(dateTo.SelectedDate.Value));
                }
                // Keeps the lines of one bill together and in ascending row_id order, with the
                // newest date and highest sbid first.
                strSQL += " order by sb.voucher_date desc,sb.sbid desc,stock_io.row_id asc";
                cmd.CommandText = strSQL;

                MySqlDataAdapter mydata = new MySqlDataAdapter(cmd);
                mydata.Fill(mDataSetLines, "Lines");

                txtTotalRecords.Text = mDataSetLines.Tables[0].Rows.Count.ToString();
                // Both totals are taken from the formatted string columns over every loaded line,
                // so the quantity total uses the sign-flipped values.
                SysFunction.SummaryAmount(mDataSetLines, "qty_new", txtTotalQty, false);
                SysFunction.SummaryAmount(mDataSetLines, "amount_new", txtTotalAmount, true);
                // The grid is bound after the totals are written.
                grd.ItemsSource = mDataSetLines.Tables[0].DefaultView;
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

        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The check runs only when both dates are set, so an open-ended range is allowed.
                if (dateFrom.SelectedDate != null && dateTo.SelectedDate != null && dateFrom.SelectedDate > dateTo.SelectedDate)
                {
                    MessageBox.Show(PblFunction.ReadTextFromLanguage("30023"));
                    return;
                }
                // finally restores the button and the cursor, even after the early return above.
                btnSearch.IsEnabled = false;
                Mouse.OverrideCursor = Cursors.Wait;
                LoadDataFromDB();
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
                // Enter goes through the same Click handler, so the date check also applies to
                // keyboard searches.
                btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
        }

        private void grd_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            // GetIndex is zero-based, so the first row is labelled 1.
            e.Row.Header = e.Row.GetIndex() + 1;
        }

        /// <summary>
        /// 双击行查看该销售单
        /// </summary>
        private void grd_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Reads the grid's current selection directly, because this control keeps no
                // selected-id field; with nothing selected the double-click is ignored.
                if (grd.SelectedItem == null)
                {
                    return;
                }
                DataRowView dr = (DataRowView)grd.SelectedItem;
                int intMsgID = Mode.HandlerMsgID.MSG_OPEN_TAB_SB;
                // A value of 1 in is_return picks the return tab, and the bill always opens in
                // VIEW mode, whatever rights the user has.
                if (dr["is_return"].ToString().Equals("1"))
                {
                    intMsgID = Mode.HandlerMsgID.MSG_OPEN_TAB_SBR;
                }
                MainWindow wnd = (MainWindow)Window.GetWindow(this);
                wnd.OpenTab(sender, e, intMsgID, Mode.OPType.VIEW, dr["sbid"].ToString());
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
