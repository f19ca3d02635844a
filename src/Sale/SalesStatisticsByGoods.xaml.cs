/*
 * Shows per-goods sales statistics: a MySQL query over stock_io rows of two voucher types,
 * filtered by date range, goods category and keywords and grouped by goods, yielding a summed
 * quantity and amount for each item. The constructor sets column visibility, default dates and the
 * category list, applies the export right, then runs the first load. The search button, Enter in
 * the keyword box and category changes all rerun LoadDataFromDB through the search button's Click
 * handler. Results land in mcol, which is both the grid's source and what export writes out
 * together with the total texts.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using MySql.Data.MySqlClient;
using seltalor.MyClass;

namespace seltalor.Sale
{
    /// <summary>
    /// SalesStatisticsByGoods.xaml 的交互逻辑
    /// </summary>
    public partial class SalesStatisticsByGoods : UserControl
    {
        #region 属性
        /// <summary>
        /// Filled only by LoadDataFromDB and cleared at the start of each load; the grid binds to
        /// it and btnExport_Click exports it, so the export always reflects the last search.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<SSByGoodsClass> mcol = new System.Collections.ObjectModel.ObservableCollection<SSByGoodsClass>();
        /// <summary>
        /// Column positions in the grid's Columns collection; InitCtrls toggles them by index, so
        /// reordering grid columns shifts what these hide or show.
        /// </summary>
        private const int GRID_INDEX_OP = 0;
        private const int GRID_INDEX_BARCODE = 2;
        #endregion 属性

        #region 初始化
        public SalesStatisticsByGoods()
        {
            try
            {
                InitializeComponent();

                // InitCtrls must run before LoadDataFromDB because the default dates and category
                // list it sets are read as query filters.
                InitCtrls();

                Permission();

                LoadDataFromDB();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void Permission()
        {
            try
            {
                // Export is allowed for users with the sales-by-goods export right or for
                // administrators; Hidden keeps the button's space in the bottom bar.
                if (Var.gUser.SSByGoodsExport == 1 || Var.gUser.IsAdmin == 1)
                { btnExport.Visibility = Visibility.Visible; }
                else
                { btnExport.Visibility = Visibility.Hidden; }//无权导出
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
                // The operation column is always hidden; the barcode column follows the system
                // barcode setting.
                grd.Columns[GRID_INDEX_OP].Visibility = Visibility.Hidden;
                if (Var.gSysParas.EnabledBarcode)
                {
                    grd.Columns[GRID_INDEX_BARCODE].Visibility = Visibility.Visible;
                }
                else
                {
                    grd.Columns[GRID_INDEX_BARCODE].Visibility = Visibility.Hidden;
                }

                // Default start date: in the first half of a month it is the 1st of the previous
                // month, otherwise the 1st of the current month. On the 10th, AddDays(1 - 10)
                // gives the 1st and AddMonths(-1) steps back a month; on the 20th it stays on the
                // 1st. Time of day is kept from DateTime.Now.
                if (DateTime.Now.Day <= 15)
                {
                    dateFrom.SelectedDate = DateTime.Now.AddDays(1 - DateTime.Now.Day).AddMonths(-1);
                }
                else
                {
                    dateFrom.SelectedDate = DateTime.Now.AddDays(1 - DateTime.Now.Day);
                }
                dateTo.SelectedDate = DateTime.Now;

                GoodsClass.cboLoadGoodsCategory(cboGoodsCategory, 1, true);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        #endregion 初始化

        #region 控件事件
        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The button is disabled and the wait cursor shown for the query; finally restores
                // both even if the load throws.
                btnSearch.IsEnabled = false;
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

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

        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            string strDateFrom = null;
            string strDateTo = null;

            try
            {
                // Nothing to export when the last search returned no rows; the message text comes
                // from the language table.
                if (mcol.Count <= 0) { MessageBox.Show(PblFunction.ReadTextFromLanguage("30022")); return; }

                btnExport.IsEnabled = false;
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;// 鼠标禁用时显示等待光标

                if (dateFrom.SelectedDate.HasValue) { strDateFrom = PblFunction.FormatDate(dateFrom.SelectedDate.Value); }
                if (dateTo.SelectedDate.HasValue) { strDateTo = PblFunction.FormatDate(dateTo.SelectedDate.Value); }

                // Dates are passed as formatted strings, or null when no date is selected; totals
                // are passed as the already formatted texts shown on screen.
                ExcelHelper.ExportSSByGoods(mcol, strDateFrom, strDateTo, txtTotalQty.Text, txtTotalAmount.Text);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                btnExport.IsEnabled = true;
                Mouse.OverrideCursor = null;// 设置鼠标无效可以恢复正常光标
            }
        }

        private void OpenTab(object sender, RoutedEventArgs e, int intMsgID)
        {
            MainWindow mw = (MainWindow)Window.GetWindow(this);//取得MainWindow实例
            mw.OpenTab(sender, e, intMsgID, -1, null, null, null);
        }

        private void grd_MouseLeave(object sender, MouseEventArgs e)
        {
            Var.SmallTooltip.IsOpen = false;
        }

        private void grd_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
        }
        #endregion 控件事件

        #region 自定义函数
        /// <summary>
        /// Rebuilds mcol from the database with the current filters and refreshes the totals. When
        /// blnNeedCloseCnn is true (the default) the shared MysqlClass connection is closed both
        /// before the query and in finally.
        /// </summary>
        private void LoadDataFromDB(bool blnNeedCloseCnn = true)//加载数据
        {
            string strSQL;
            string strSql_Subquery = "";
            string strKeywords;
            MySqlDataReader myDataReader = null;
            int i;
            decimal decSum;
            decSum = 0;
            decimal decAmount;
            decimal decTotalQty = 0;
            decimal decTotalAmount = 0;
            try
            {
                if (blnNeedCloseCnn) { MysqlClass.CloseCnn(); }

                mcol.Clear();

                // Sums quantity in small units and amount per goods over stock_io rows of the two
                // voucher types the trailing comment marks as sale and sale return, restricted to
                // the current owner.
                strSQL = "SELECT distinct stock_io.goods_id,sum(stock_io.qty_small_unit) as total_qty_small_unit, sum(stock_io.amount) as total_amount, goods.goods_code,goods.barcode,brand.brand_name,goods.goods_name, goods.model,goods.spec,goods.udf1,goods.udf2,goods.udf3,goods.udf4,goods.udf5, tblsmallunit.unit_name as small_unit_name  from goods  inner join stock_io on goods.goods_id=stock_io.goods_id  left join brand on brand.brand_id=goods.brand_id  left join unit as tblsmallunit on tblsmallunit.unit_id=goods.small_unit_id" + "  where stock_io.owner_id=" + Var.gstrOwnerID + " and " + " (stock_io.voucher_type_id=" + 3.ToString() + " or stock_io.voucher_type_id=" + 4.ToString() + ")";//销售,销售退货
                if (dateFrom.SelectedDate.HasValue) { strSql_Subquery = strSql_Subquery + " and stock_io.voucher_date>=" + PblFunction.SngQuote(PblFunction.FormatDate(dateFrom.SelectedDate.Value)); }
                if (dateTo.SelectedDate.HasValue) { strSql_Subquery = strSql_Subquery + " and stock_io.voucher_date<=" + PblFunction.SngQuote(PblFunction.FormatDate(dateTo.SelectedDate.Value)); }
                // A category filter covers the selected category together with the IDs
                // GetAllCategoryID returns for it; if that call returns an empty string, no
                // category condition is added.
                if (cboGoodsCategory.SelectedValue != null && cboGoodsCategory.SelectedValue.ToString().Length > 0)
                {
                    string strCategoryID = GoodsClass.GetAllCategoryID(cboGoodsCategory.SelectedValue.ToString(), 1);
                    if (strCategoryID.Length > 0) { strSql_Subquery = strSql_Subquery + " and goods.category_id in " + strCategoryID; }
                }

                strKeywords = txtKeywords.Text.Trim();
                // The same @keywords parameter is reused across all seven columns, so one binding
                // matches the text as a substring in any of them.
                if (strKeywords.Length > 0) { strSql_Subquery = strSql_Subquery + " and (goods.goods_name like @keywords or brand.brand_name like @keywords or goods.goods_code like @keywords or goods.barcode like @keywords or goods.model like @keywords or goods.spec like @keywords or goods.remark like @keywords)"; }
                if (strSql_Subquery.Length > 0) { strSQL = strSQL + strSql_Subquery; }

                // Ordering by the signed sum ascending puts the largest net sales first: sums of
                // -10 and -3 appear in that order and are shown as 10 and 3 after the sign flip
                // below.
                strSQL = strSQL + " group by stock_io.goods_id order by total_qty_small_unit asc,goods.goods_code asc";

                MySqlCommand cmd = new MySqlCommand(strSQL, MysqlClass.Connection);
                // The keyword is wrapped in % for LIKE, so "abc" is bound as "%abc%".
                if (strKeywords.Length > 0) { cmd.Parameters.AddWithValue("@keywords", "%" + strKeywords + "%"); }
                myDataReader = cmd.ExecuteReader();

                // SN is a 1-based running number in query order.
                i = 1;
                while (myDataReader.Read())
                {
                    SSByGoodsClass bc = new SSByGoodsClass();
                    bc.SN = i.ToString();
                    bc.GoodsID = myDataReader["goods_id"].ToString();
                    bc.GoodsCode = myDataReader["goods_code"].ToString();
                    bc.Barcode = myDataReader["barcode"].ToString();
                    bc.BrandName = myDataReader["brand_name"].ToString();
                    bc.GoodsName = myDataReader["goods_name"].ToString();
                    bc.Model = myDataReader["model"].ToString();
                    bc.Spec = myDataReader["spec"].ToString();
                    bc.UDF1 = myDataReader["udf1"].ToString();
                    bc.UDF2 = myDataReader["udf2"].ToString();
                    bc.UDF3 = myDataReader["udf3"].ToString();
                    bc.UDF4 = myDataReader["udf4"].ToString();
                    bc.UDF5 = myDataReader["udf5"].ToString();
                    bc.UnitName = myDataReader["small_unit_name"].ToString();

                    // The summed quantity is rounded first, then its sign is flipped for display:
                    // a sum of -5 becomes 5 and a net-return sum of 3 becomes -3. A zero sum stays
                    // 0.
                    decSum = Math.Round(decimal.Parse(myDataReader["total_qty_small_unit"].ToString()), Var.gSysParas.QtyDecimalPlaces);
                    if (decSum <= 0) { decSum = Math.Abs(decSum); }//数量<=0，转正数
                    else { decSum = -decSum; }
                    bc.Qty = decSum;

                    // The amount is rounded but keeps its stored sign, unlike the quantity.
                    decAmount = Math.Round(decimal.Parse(myDataReader["total_amount"].ToString()), Var.gSysParas.AmountDecimalPlaces);

                    bc.Amount = decAmount;

                    // Totals add the already rounded per-row values, so they match the sum of what
                    // the grid shows.
                    decTotalQty = decTotalQty + decSum;
                    decTotalAmount = decTotalAmount + decAmount;

                    mcol.Add(bc);

                    i = i + 1;
                }
                // Reassigning the same collection each load keeps the grid bound to mcol after
                // Clear and refill.
                grd.ItemsSource = mcol;

                txtTotalRecords.Text = mcol.Count.ToString();

                // Totals are formatted with the configured decimal places through DieTausendstel.
                txtTotalAmount.Text = PblFunction.DieTausendstel(decTotalAmount, Var.gSysParas.AmountDecimalPlaces);
                txtTotalQty.Text = PblFunction.DieTausendstel(decTotalQty, Var.gSysParas.QtyDecimalPlaces);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // The reader is closed before the connection so the connection can be released
                // even when reading failed partway.
                if (myDataReader != null)
                {
                    if (!myDataReader.IsClosed) { myDataReader.Close(); } myDataReader = null;
                }

                if (blnNeedCloseCnn) { MysqlClass.CloseCnn(); }
            }
        }
        #endregion 自定义函数

        #region 节点
        private void imgView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            string strDateFrom = null;
            string strDateTo = null;

            try
            {
                // The clicked image's Tag holds the row's goods code, which is passed with the
                // current date range to the opened tab; a date with no selection is passed as
                // null.
                string strGoodsCode = (sender as System.Windows.Controls.Image).Tag.ToString();

                if (dateFrom.SelectedDate.HasValue) { strDateFrom = PblFunction.FormatDate(dateFrom.SelectedDate.Value); }
                if (dateTo.SelectedDate.HasValue) { strDateTo = PblFunction.FormatDate(dateTo.SelectedDate.Value); }

                MainWindow mw = (MainWindow)Window.GetWindow(this);//取得MainWindow实例
                mw.OpenTab(sender, e, 12, -1, strGoodsCode, strDateFrom, strDateTo);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        #endregion 节点

        private void cboGoodsCategory_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Any change of the selected category, including one made from code, triggers a full
            // reload through the search button's handler.
            btnSearch.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
        }

        private void txtKeywords_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            { btnSearch.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent)); }
        }

        private void grd_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            // Row headers show a 1-based index from the row's position in the grid.
            e.Row.Header = e.Row.GetIndex() + 1;
        }

        private void mnuitemCopyCell_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                e.Handled = true;
                // Closes a tooltip left open by an earlier copy before copying again.
                Var.SmallTooltip.IsOpen = false;

                DataGridCellInfo cell = grd.CurrentCell;
                if (cell.Column == null) { return; }
                FrameworkElement element = cell.Column.GetCellContent(cell.Item);

                // Cells in the first displayed column are not copied; other cells are cast to
                // TextBlock, and empty text is not copied.
                if (cell.Column.DisplayIndex > 0)
                {
                    string strText = (((TextBlock)(cell.Column.GetCellContent(cell.Item))).Text);
                    if (strText.Length > 0) { SysFunction.CopyAndShowTooltip(strText); }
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
                // Moving the selection dismisses the copy tooltip, as leaving the grid does in
                // grd_MouseLeave.
                Var.SmallTooltip.IsOpen = false;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
