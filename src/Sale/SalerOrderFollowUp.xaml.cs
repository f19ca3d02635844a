/*
 * Lists the unfinished lines of the current owner's sales orders: lines whose shipped quantity is
 * still below the ordered quantity, on orders whose status is not 3, each with ordered, shipped
 * and remaining quantities. LoadDataFromDB builds one parameterised query from the keyword box and
 * the two ship-date pickers, fills mDataSetLines and binds the grid to its table. It runs when the
 * control is constructed, on search (the button or Enter in the keyword box), and on Loaded when
 * Var.NeedRefreshSaleOrderQuery is set. The ship icon and a row double-click pass the order's soid
 * to the main window's OpenTab.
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
    /// SalerOrderFollowUp.xaml 的交互逻辑：未发完货的销售订单明细，含已发货和未发货数量
    /// </summary>
    public partial class SalerOrderFollowUp : UserControl
    {
        /// <summary>
        /// Replaced on every load; its table "Lines" is the grid's source and the basis of the
        /// record count and the quantity summary.
        /// </summary>
        private DataSet mDataSetLines = null;

        public SalerOrderFollowUp()
        {
            try
            {
                InitializeComponent();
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
                // CloseCnn is called here and again in finally, around the adapter's use of the
                // shared MysqlClass.Connection.
                MysqlClass.CloseCnn();
                mDataSetLines = new DataSet();

                // The quantity columns come back as text from MySQL FORMAT, with QtyDecimalPlaces
                // decimals and thousands separators. For example, ordered 1500 and shipped 400
                // with 2 places give left_qty_new '1,100.00'. Inner joins drop lines with no
                // matching order or goods row; left joins keep lines whose unit, brand, customer
                // or salesperson is missing, with nulls in those columns.
                strSQL = "select so.soid, so.voucher_no, DATE_FORMAT(so.voucher_date,'%Y-%m-%d') as voucher_date_new,"
                    + " DATE_FORMAT(so_detail.ship_date,'%Y-%m-%d') as ship_date_new,"
                    + " customer_supplier.cs_name as customer_name, sales.fullname as sales_name,"
                    + " goods.goods_code, goods.goods_name, brand.brand_name, goods.model, goods.spec, unit.unit_name, so_detail.remark,"
                    + " FORMAT(so_detail.order_qty," + Var.gSysParas.QtyDecimalPlaces.ToString() + ") as order_qty_new,"
                    + " FORMAT(so_detail.shipped_qty," + Var.gSysParas.QtyDecimalPlaces.ToString() + ") as shipped_qty_new,"
                    + " FORMAT(so_detail.order_qty-so_detail.shipped_qty," + Var.gSysParas.QtyDecimalPlaces.ToString() + ") as left_qty_new "
                    + " from so_detail "
                    + " inner join so on so.soid=so_detail.soid "
                    + " inner join goods on goods.goods_id=so_detail.goods_id "
                    + " left join unit on unit.unit_id=so_detail.unit_id "
                    + " left join brand on brand.brand_id=goods.brand_id "
                    + " left join customer_supplier on customer_supplier.row_id=so.customer_id "
                    + " left join user as sales on sales.user_id=so.sales_id "
                    + " where so.owner_id=@owner_id and so.status_id<>@status_closed and so_detail.shipped_qty<so_detail.order_qty ";

                MySqlCommand cmd = new MySqlCommand();
                cmd.Connection = MysqlClass.Connection;
                cmd.Parameters.AddWithValue("@owner_id", Var.gstrOwnerID);
                cmd.Parameters.AddWithValue("@status_closed", 3);

                string strKeywords = txtKeywords.Text.Trim();
                // One parameter serves all ten LIKE tests. It is wrapped in % so it matches
                // anywhere: "abc" becomes "%abc%". An empty or all-blank box adds no filter.
                if (strKeywords.Length > 0)
                {
                    strSQL += " and (so.voucher_no like @keywords or goods.goods_code like @keywords or goods.goods_name like @keywords"
                        + " or goods.barcode like @keywords or goods.model like @keywords or goods.spec like @keywords"
                        + " or brand.brand_name like @keywords or so_detail.remark like @keywords"
                        + " or customer_supplier.cs_name like @keywords or sales.fullname like @keywords)";
                    cmd.Parameters.AddWithValue("@keywords", "%" + strKeywords + "%");
                }
                // Each bound is inclusive and optional on its own, so setting only the from date
                // gives an open-ended range.
                if (dateShipFrom.SelectedDate != null)
                {
                    strSQL += " and so_detail.ship_date>=@date_from";
                    cmd.Parameters.AddWithValue("@date_from", PblFunction.FormatDate(dateShipFrom.SelectedDate.Value));
                }
                if (dateShipTo.SelectedDate != null)
                {
                    strSQL += " and so_detail.ship_date<=@date_to";
                    cmd.Parameters.AddWithValue("@date_to", PblFunction.FormatDate(dateShipTo.SelectedDate.Value));
                }
                // Earliest ship date first; ties go by soid and then by the line's row_id, which
                // keeps one order's lines together.
                strSQL += " order by so_detail.ship_date asc,so.soid asc,so_detail.row_id asc";
                cmd.CommandText = strSQL;

                MySqlDataAdapter mydata = new MySqlDataAdapter(cmd);
                mydata.Fill(mDataSetLines, "Lines");

                // Rows.Count of the single filled table; 0 when nothing matches, and the grid then
                // shows an empty view.
                txtTotalRecords.Text = mDataSetLines.Tables[0].Rows.Count.ToString();
                SysFunction.SummaryAmount(mDataSetLines, "left_qty_new", txtTotalQty, false);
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
                // A from date after the to date stops the search before any query. When only one
                // date is set, the search goes ahead.
                if (dateShipFrom.SelectedDate != null && dateShipTo.SelectedDate != null && dateShipFrom.SelectedDate > dateShipTo.SelectedDate)
                {
                    MessageBox.Show(PblFunction.ReadTextFromLanguage("30023"));
                    return;
                }
                // The load runs synchronously on the UI thread, so the button and the wait cursor
                // mark it busy. The finally block restores both, also after the early return
                // above.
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
                // Going through the button's Click keeps Enter on the same date check and cursor
                // handling as a mouse click.
                btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
        }

        private void grd_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            // GetIndex is zero-based, so the first row is headed 1. The header is set each time a
            // row container is loaded or reused.
            e.Row.Header = e.Row.GetIndex() + 1;
        }

        /// <summary>
        /// 按订单发货：打开从订单生成的销售单
        /// </summary>
        private void imgShip_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Users with neither SbAdd nor IsAdmin equal to 1 get no response to the click.
                if (Var.gUser.SbAdd != 1 && Var.gUser.IsAdmin != 1)
                {
                    return;
                }
                // The order id is read from the clicked Image's Tag. A sender that is not an
                // Image, or a null Tag, throws here and ends in the message box below.
                string strOrderID = (sender as Image).Tag.ToString();
                MainWindow wnd = (MainWindow)Window.GetWindow(this);
                // FROM_ORDER with the soid asks the main window for a sales-bill tab built from
                // this order.
                wnd.OpenTab(sender, e, Mode.HandlerMsgID.MSG_OPEN_TAB_SB, Mode.OPType.FROM_ORDER, strOrderID);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// 双击行查看该订单
        /// </summary>
        private void grd_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // A double-click with no selected row, for example on an empty area, does nothing.
                if (grd.SelectedItem == null)
                {
                    return;
                }
                // soid is a column of the query, so every row carries the id of its order; the tab
                // opens that order in VIEW mode.
                string strOrderID = ((DataRowView)grd.SelectedItem)["soid"].ToString();
                MainWindow wnd = (MainWindow)Window.GetWindow(this);
                wnd.OpenTab(sender, e, Mode.HandlerMsgID.MSG_OPEN_TAB_SO, Mode.OPType.VIEW, strOrderID);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void uc_Loaded(object sender, RoutedEventArgs e)
        {
            // Reloads only when the flag is set, and the flag is not cleared here; otherwise the
            // grid keeps its last result.
            if (Var.NeedRefreshSaleOrderQuery)
            {
                LoadDataFromDB();
            }
        }
    }
}
