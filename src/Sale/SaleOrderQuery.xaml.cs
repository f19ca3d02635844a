/*
 * Shows a filtered, paged list of sales orders and the actions on each order row. The constructor
 * fills the filter controls and then calls RefreshGrid. RefreshGrid runs LoadDataFromDB, which
 * builds one MySQL query from the filters and fills mDataSetOrders, and then ShowDataOfCurPage,
 * which copies one page of rows into a new table, sets per-row right flags and binds it to grd.
 * Filter handlers and the Enter key raise the Search button's click, so every reload goes through
 * btnSearch_Click. Row images and double-click open tabs in MainWindow for viewing, editing,
 * shipping or adding, and delete works in place. Paging fields, the loaded dataset and the
 * selected order id are shared by these handlers.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace seltalor.Sale
{
    /// <summary>
    /// SaleOrderQuery.xaml 的交互逻辑
    /// </summary>
    public partial class SaleOrderQuery : UserControl
    {

        /// <summary>
        /// Grid column whose header InitCtrls replaces. mnuitemCopyCell_Click uses this value plus
        /// one as a column whose cells are not copied, so reordering the grid's columns means
        /// changing this constant too.
        /// </summary>
        private const int GRID_INDEX_SHIP_DATE = 4;

        /// <summary>
        /// Holds every order row from the last query. It stays null until the first load, and
        /// cboRowsOfEachPage_SelectionChanged checks that null to tell whether anything has been
        /// loaded yet. Paging only reads from this set and never queries again.
        /// </summary>
        private System.Data.DataSet mDataSetOrders = null;
        /// <summary>
        /// One-based page shown in the grid. ShowDataOfCurPage clamps it and writes it back; it can
        /// become 0 when the result is empty.
        /// </summary>
        private int mintCurPageNo = 1;
        /// <summary>
        /// Set by ShowDataOfCurPage as the ceiling of row count over page size. It is 0 when no
        /// rows match.
        /// </summary>
        private int mintTotalPageNo;
        /// <summary>
        /// Overwritten from the page-size combo on every ShowDataOfCurPage call. grd_LoadingRow
        /// needs it to number rows across pages.
        /// </summary>
        private int mintRowsOfEachPage = 10;

        /// <summary>
        /// Stays true while the constructor runs, so the SelectionChanged handlers return early
        /// while InitCtrls sets default filter values, and no search fires before the first
        /// RefreshGrid.
        /// </summary>
        private bool mblnFirstTimeLoad = true;
        /// <summary>
        /// soid of the selected grid row, or null when nothing is selected. It is kept by
        /// grd_SelectionChanged and read by grd_MouseDoubleClick.
        /// </summary>
        private string mstrSOID;

        public SaleOrderQuery()
        {
            try
            {
                // Controls must exist before InitCtrls and RefreshGrid touch them.
                InitializeComponent();

                mblnFirstTimeLoad = true;

                // uc_Loaded reloads only when this flag is set, so clearing it here keeps the
                // first Loaded event from running the query a second time.
                seltalor.MyClass.Var.NeedRefreshSaleOrderQuery = false;

                // InitCtrls has to run before RefreshGrid because the query reads the default
                // dates and combos it sets. RefreshGrid(false) leaves the connection open, and the
                // finally block closes it once at the end. Permission then shows or hides the add
                // button.
                seltalor.MyClass.MysqlClass.CloseCnn();
                InitCtrls();
                RefreshGrid(false);
                Permission();
                
            }
            catch (Exception ex)
            {
                // A failure here still reaches the finally block, so the filter handlers become
                // active even if loading failed.
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // From now on, any change to a filter control starts a search.
                mblnFirstTimeLoad = false;
                MyClass.MysqlClass.CloseCnn();
            }
        }

        /// <summary>
        /// The add-order button appears for an admin or for a user whose SoAdd is 1. Hidden, rather
        /// than collapsed, keeps its place in the layout.
        /// </summary>
        private void Permission()
        {
            if (MyClass.Var.gUser.SoAdd == 1||MyClass.Var.gUser.IsAdmin==1)
            {
                btnAddNewOrder.Visibility = Visibility.Visible;
            }
            else
            {
                btnAddNewOrder.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Loads the sales, goods-category, page-size and status lists, sets the default voucher
        /// date range, and chooses the ship-date column header from a system parameter.
        /// </summary>
        private void InitCtrls()
        {
            try
            {
                seltalor.MyClass.MysqlClass.CloseCnn();
                seltalor.MyClass.UserClass.cboLoadEmployers(cboSales, true);
                seltalor.MyClass.GoodsClass.cboLoadGoodsCategory(cboGoodsCategory, 1, true);
                // The start date is moved by DefaultShowRecentMonthsForQuery months and then back
                // to day 1 of that month, with the time of day kept. For example, a value of -2
                // run on the 20th gives the 1st of the month two months earlier. The end date is
                // the current moment.
                dateVoucherFrom.SelectedDate = DateTime.Now.AddMonths(MyClass.Var.gSysParas.DefaultShowRecentMonthsForQuery).AddDays(1 - DateTime.Now.Day);
                dateVoucherTo.SelectedDate = DateTime.Now;

                MyClass.SysFunction.cboLoadPaging(cboRowsOfEachPage, 0);
                cboOrderStatus.ItemsSource = MyClass.Var.glstSalesOrderStatus;

                // Only the header text of the column changes between the two language entries; the
                // column itself stays at GRID_INDEX_SHIP_DATE.
                if (MyClass.Var.gSysParas.SeparateShipDateSO)
                {
                    grd.Columns[GRID_INDEX_SHIP_DATE].Header = seltalor.MyClass.PblFunction.ReadTextFromLanguage("10550");
                }
                else
                {
                    grd.Columns[GRID_INDEX_SHIP_DATE].Header = seltalor.MyClass.PblFunction.ReadTextFromLanguage("10149");
                }
                
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                seltalor.MyClass.MysqlClass.CloseCnn();
            }
        }

        /// <summary>
        /// refresh dataset of data from MySql dataset
        /// </summary>
        public void RefreshGrid(bool blnNeedCloseCnn = true)
        {
            
            try
            {

                LoadDataFromDB(blnNeedCloseCnn);
                ShowDataOfCurPage(mintCurPageNo);
                seltalor.MyClass.Var.NeedRefreshSaleOrderQuery = false;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Builds a single SELECT, appends WHERE conditions for each filter that is set, fills
        /// table "Orders" in a new DataSet, and writes the amount total.
        /// </summary>
        private void LoadDataFromDB(bool blnNeedCloseCnn = true)
        {
            string strSql;
            string strCondition = "";

            try
            {
                // Only closes the connection when the caller asks. The constructor passes false
                // and closes it in its own finally block.
                if (blnNeedCloseCnn)
                {
                    MyClass.MysqlClass.CloseCnn();
                }
                if (mDataSetOrders != null)
                {
                    mDataSetOrders = null;
                }
                // A new DataSet is made on each call, so earlier results are dropped even if the
                // query below fails.
                mDataSetOrders = new System.Data.DataSet();
                // The inner joins to so_detail and goods give one row per order line. DISTINCT
                // folds these back to one row per order, since every other selected column is per
                // order. The two CASE expressions give status text and colour for status 3, status
                // 1 and any other status. not_shipped_qty_new is set to 0 when more was shipped
                // than ordered. For progress, ordered 8 and shipped 3 gives progress_value 37.5
                // and progress '37%'. The three has_right columns start at 0 so ShowDataOfCurPage
                // can overwrite them for each page.
                strSql = "select distinct so.*,"
                    + " DATE_FORMAT(so.created_datetime,'%Y-%m-%d %H:%i:%s') as created_datetime_new,"
                    + " DATE_FORMAT(voucher_date,'%Y-%m-%d') as voucher_date_new,"
                    + " ( CASE so.status_id  when " + 3.ToString()
                    + " then " + MyClass.PblFunction.SngQuote(MyClass.PblFunction.ReadTextFromLanguage("10555"))
                    + " when " + 1.ToString()
                    + " then " + MyClass.PblFunction.SngQuote(MyClass.PblFunction.ReadTextFromLanguage("10553"))
                    + " else " + MyClass.PblFunction.SngQuote(MyClass.PblFunction.ReadTextFromLanguage("10552"))
                    + " end) as status_name,"
                    + "DATE_FORMAT(so.ship_date,'%Y-%m-%d') as ship_date_new,"
                    + " FORMAT(total_order_qty," + MyClass.Var.gSysParas.QtyDecimalPlaces.ToString() + ") as total_order_qty_new, "
                    + " FORMAT(total_shiped_qty," + MyClass.Var.gSysParas.QtyDecimalPlaces.ToString() + ") as total_shiped_qty_new, "
                    + " if ((total_order_qty-total_shiped_qty)>=0,FORMAT(total_order_qty-total_shiped_qty," + MyClass.Var.gSysParas.QtyDecimalPlaces.ToString() + "),0)  as not_shipped_qty_new, "
                    + " FORMAT(total_amount_after_discount," + MyClass.Var.gSysParas.AmountDecimalPlaces.ToString() + ") as total_amount_after_discount_new, "
                    + " FORMAT(deposit," + MyClass.Var.gSysParas.AmountDecimalPlaces.ToString() + ") as deposit_new, "
                    + "customer_supplier.cs_name as customer_name,concat_ws('',truncate(total_shiped_qty/total_order_qty*100,0),'%') as progress, total_shiped_qty/total_order_qty*100 as progress_value,"
                    + " sales.fullname as sales_name,prepare_person.fullname as prepared_by_name,modify_person.fullname as modified_by_name,"
                    + " ( CASE so.status_id  when " + 3.ToString()
                    + " then 'Green' "
                    + " when " + 1.ToString()
                    + " then 'Blue' "
                    + " else 'Red' end) as StatusColor,"
                    + " ( CASE so.status_id  when " + 3.ToString()
                    + " then 0 "
                    + " else 1 end) as is_visible_of_ship_btn ,"
                    + " 0 as has_right_ship, 0 as has_right_edit, 0 as has_right_delete "
                    + " from so "
                    + " inner join so_detail on so_detail.soid =so.soid  "
                    + " inner join goods on goods.goods_id=so_detail.goods_id "
                    + " left join customer_supplier on customer_supplier.row_id=so.customer_id "
                    + " left join brand on brand.brand_id=goods.brand_id "
                    + " left join user as sales on sales.user_id=so.sales_id "
                    + " left join user as prepare_person on prepare_person.user_id=so.created_by "
                    + " left join user as modify_person on modify_person.user_id=so.modified_by ";


                // The owner condition always opens the WHERE clause, so every filter below can
                // simply append " and ...".
                strCondition = "  where so.owner_id = " + MyClass.Var.gstrOwnerID;


                // The keyword is matched at order-line level against goods fields, line and order
                // remarks, voucher number and description, and against the customer name only for
                // customer_supplier types 1 and 3. An order is listed if any one of its lines
                // matches.
                string searchText = txtKeywords.Text.Trim();
                if (searchText.Length > 0)
                {
                    strCondition = strCondition
                        + " and (goods.goods_name like " + MyClass.PblFunction.SqlLike(searchText) + " or brand.brand_name like " + MyClass.PblFunction.SqlLike(searchText) + " or goods.goods_code like " + MyClass.PblFunction.SqlLike(searchText)
                        + " or goods.barcode like " + MyClass.PblFunction.SqlLike(searchText)
                        + " or goods.model like " + MyClass.PblFunction.SqlLike(searchText)
                        + " or goods.spec like " + MyClass.PblFunction.SqlLike(searchText)
                        + " or goods.remark like " + MyClass.PblFunction.SqlLike(searchText)
                        + " or so_detail.remark like " + MyClass.PblFunction.SqlLike(searchText)
                        + " or so.voucher_no like " + MyClass.PblFunction.SqlLike(searchText)
                        + " or so.description like " + MyClass.PblFunction.SqlLike(searchText)
                        + " or (customer_supplier.cs_name like " + MyClass.PblFunction.SqlLike(searchText) + " and (customer_supplier.type=" + 1.ToString() + " or customer_supplier.type=" + 3.ToString() + "))"
                        + ")";
                }


                // GetAllCategoryID's result is placed straight after "in", so it must be a
                // parenthesised list. When it is empty, no category filter is added.
                if (cboGoodsCategory.SelectedValue != null && cboGoodsCategory.SelectedValue.ToString().Length > 0)
                {
                    string strCategories = MyClass.GoodsClass.GetAllCategoryID(cboGoodsCategory.SelectedValue.ToString(), 1);
                    if (strCategories.Length > 0)
                    {
                        strCondition = strCondition + " and goods.category_id in " + strCategories;
                    }
                }

                if (cboSales.SelectedValue != null && cboSales.SelectedValue.ToString().Length > 0)
                {
                    string strID = cboSales.SelectedValue.ToString();
                    strCondition = strCondition + " and so.sales_id=" + strID;
                }

                // The status combo value 2 is not compared to so.status_id; it expands to statuses
                // 0 and 1. Any other value is compared directly. A value that is not numeric makes
                // int.Parse throw, which the catch below reports.
                if (cboOrderStatus.SelectedValue != null && cboOrderStatus.SelectedValue.ToString().Length > 0)
                {
                    string state = cboOrderStatus.SelectedValue.ToString();
                    if (int.Parse(state) == 2)// not shipped
                    {
                        strCondition = strCondition + " and (so.status_id=" + 0.ToString() + " or so.status_id=" + 1.ToString() + ")";
                    }
                    else
                    {
                        strCondition = strCondition + " and so.status_id=" + state;
                    }
                }

                // Each date bound is applied only when set, and both ends are inclusive.
                if (dateVoucherFrom.SelectedDate != null)
                {
                    strCondition = strCondition + " and so.voucher_date>=" + MyClass.PblFunction.SngQuote(MyClass.PblFunction.FormatDate((DateTime)dateVoucherFrom.SelectedDate));
                }

                if (dateVoucherTo.SelectedDate != null)
                {
                    strCondition = strCondition + " and so.voucher_date<=" + MyClass.PblFunction.SngQuote(MyClass.PblFunction.FormatDate((DateTime)dateVoucherTo.SelectedDate));
                }

                if (dateShipFrom.SelectedDate != null)
                {
                    strCondition = strCondition + " and so.ship_date>=" + MyClass.PblFunction.SngQuote(MyClass.PblFunction.FormatDate((DateTime)dateShipFrom.SelectedDate));
                }

                if (dateShipTo.SelectedDate != null)
                {
                    strCondition = strCondition + " and so.ship_date<=" + MyClass.PblFunction.SngQuote(MyClass.PblFunction.FormatDate((DateTime)dateShipTo.SelectedDate));
                }
                if (strCondition.Length > 0)
                {
                    strSql = strSql + strCondition;
                }

                // Newest voucher date first. soid descending orders orders that share a date, so
                // page contents keep the same order between loads.
                strSql = strSql + " order by so.voucher_date desc,so.soid desc ";

                // The command uses the shared MysqlClass connection. DataAdapter.Fill opens a
                // closed connection itself and closes it again when it opened it.
                MySql.Data.MySqlClient.MySqlDataAdapter mydata = new MySql.Data.MySqlClient.MySqlDataAdapter(new MySql.Data.MySqlClient.MySqlCommand(strSql, seltalor.MyClass.MysqlClass.Connection));
                mydata.Fill(mDataSetOrders, "Orders");

                // The total covers every loaded row, not just the page on screen.
                MyClass.SysFunction.SummaryAmount(mDataSetOrders, "total_amount_after_discount_new", txtTotalAmount, true);

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (blnNeedCloseCnn)
                {
                    MyClass.MysqlClass.CloseCnn();
                }
            }
        }

        /// <summary>
        /// Resets the keyword, sales, status and all four dates. The goods category is left as it
        /// is. Setting a combo to null can raise its SelectionChanged handler, which searches once
        /// the first load is over.
        /// </summary>
        private void ClearCtrls()
        {
            try
            {
                txtKeywords.Text = "";

                cboSales.SelectedItem = null;
                cboOrderStatus.SelectedItem = null;
                dateVoucherFrom.SelectedDate = null;
                dateVoucherTo.SelectedDate = null;
                dateShipFrom.SelectedDate = null;
                dateShipTo.SelectedDate = null;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void grd_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            // Numbering continues across pages. For example, on page 3 with 10 rows per page, the
            // first row shows 1 + 2 × 10 = 21.
            e.Row.Header = e.Row.GetIndex() + 1 + (mintCurPageNo - 1) * mintRowsOfEachPage;
        }

        private void imgView_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                // The order id comes from the clicked image's Tag, which the grid row template
                // sets.
                string strOrderID = (sender as Image).Tag.ToString();

                // The control must be hosted inside MainWindow, which opens the tabs.
                MainWindow wnd = (MainWindow)Window.GetWindow(this);
                wnd.OpenTab(sender, e, Mode.HandlerMsgID.MSG_OPEN_TAB_SO, Mode.OPType.VIEW, strOrderID);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Check if current user has the right to modify this voucher:
        /// 1.Admin : all
        /// 2.not admin
        ///    a.no edit permission: can not
        ///    b.has edit permission
        ///          b1.can modify others' vouchers: can
        ///          b2.otherwise: only the vouchers created by the current user
        /// </summary>
        /// <param name="strOrderID"></param>
        /// <param name="blnShowMsg">whether to display warning messages or not</param>
        private bool HasRightModifyVoucher(string strOrderID, bool blnShowMsg = true)
        {
            // Stays false unless a branch grants the right. It is also false after an exception.
            bool blnResult = false;
            try
            {


                if (MyClass.Var.gUser.IsAdmin == 1)
                {
                    blnResult = true;
                }
                else
                {
                    // A non-admin user without SoEdit gets false with no message, even when
                    // blnShowMsg is true.
                    if (MyClass.Var.gUser.SoEdit == 1)
                    {
                        if (MyClass.Var.gUser.EditOtherVoucher == 1)
                        {
                            blnResult = true;
                        }
                        else
                        {
                            // Only this branch queries the database. created_by is read live from
                            // so instead of from the grid row, so it reflects the stored order.
                            int intCreatedByUser = int.Parse(seltalor.MyClass.MysqlClass.GetOneFieldValue("select created_by from so where soid=" + strOrderID));
                            if (intCreatedByUser != MyClass.Var.gUser.UserID)
                            {
                                if (blnShowMsg)
                                {
                                    MessageBox.Show(MyClass.PblFunction.ReadTextFromLanguage("30032"));//no permission to modify other's vouchers
                                }
                                blnResult = false;
                            }
                            else
                            {
                                blnResult = true;
                            }
                        }
                    }//no modify permission
                }

                
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnResult;
        }

        private void imgEdit_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                string strOrderID = (sender as Image).Tag.ToString();

                if (!HasRightModifyVoucher(strOrderID,true))
                {
                    return;
                }

                MainWindow wnd = (MainWindow)Window.GetWindow(this);
                wnd.OpenTab(sender, e, Mode.HandlerMsgID.MSG_OPEN_TAB_SO, Mode.OPType.MODIFY, strOrderID);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Checks the edit right, then requires status 0, then asks for confirmation with the
        /// voucher number, deletes, and reloads the grid.
        /// </summary>
        private void imgDelete_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                string strOrderID = (sender as Image).Tag.ToString();

                if (!HasRightModifyVoucher(strOrderID, true))
                {
                    return;
                }

                string strStatus = GetOrderStatus(strOrderID);

                // GetOrderStatus returns null after its own error message; int.Parse then throws,
                // and the catch below reports it.
                if (int.Parse(strStatus) != 0)
                {
                    MessageBox.Show(seltalor.MyClass.PblFunction.ReadTextFromLanguage("30248")); //verified voucher can not be deleted
                    return ;
                }

                seltalor.MyClass.MysqlClass.CloseCnn();
                string strVoucherNo = seltalor.MyClass.MysqlClass.GetOneFieldValue("select voucher_no from so where soid=" + strOrderID);
                // Only OK deletes the order; Cancel or closing the box leaves the order unchanged.
                if (MessageBox.Show(MyClass.PblFunction.ReadTextFromLanguage("30020") + "\n" + MyClass.PblFunction.ReadTextFromLanguage("10405") + strVoucherNo, MyClass.PblFunction.ReadTextFromLanguage("30021"), MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    // The grid is reloaded and the success message shown only when
                    // DeleteSalesOrder reports success.
                    if (seltalor.MyClass.DeleteClass.DeleteSalesOrder(strOrderID))
                    {
                        RefreshGrid(true);
                        seltalor.MyClass.SysFunction.SummaryAmount(mDataSetOrders, "total_amount_after_discount_new", txtTotalAmount, true);
                        MessageBox.Show(MyClass.PblFunction.ReadTextFromLanguage("30018"));
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // Closes the connection on every exit path, including the early returns above.
                seltalor.MyClass.MysqlClass.CloseCnn();
            }
        }

        /// <summary>
        /// 首页
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnFirstPage_Click(object sender, RoutedEventArgs e)
        {
            // Goes to page 1 with no new query.
            mintCurPageNo = 1;
            ShowDataOfCurPage(mintCurPageNo);
        }

        /// <summary>
        /// 尾页
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnLastPage_Click(object sender, RoutedEventArgs e)
        {
            // With an empty result mintTotalPageNo is 0. ShowDataOfCurPage then shows page "0 / 0"
            // and no rows.
            mintCurPageNo = mintTotalPageNo;
            ShowDataOfCurPage(mintCurPageNo);
        }

        /// <summary>
        /// 上一页
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnPrevPage_Click(object sender, RoutedEventArgs e)
        {
            if (mintCurPageNo > 1)
            {
                mintCurPageNo--;
                ShowDataOfCurPage(mintCurPageNo);
            }
            else
            {
                // Already at page 1: the page is not redrawn, and a value below 1 is only
                // corrected.
                if (mintCurPageNo < 1)
                {
                    mintCurPageNo = 1;
                }
            }
        }

        /// <summary>
        /// 下一页
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnNextPage_Click(object sender, RoutedEventArgs e)
        {
            // At or past the last page the number is pinned to the last page and nothing is
            // redrawn.
            if (mintCurPageNo >= mintTotalPageNo)
            {
                mintCurPageNo = mintTotalPageNo;
                return;
            }
            mintCurPageNo++;
            ShowDataOfCurPage(mintCurPageNo);
        }

        /// <summary>
        /// according the button to search data
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            // The current page number is kept, not reset to 1. If the new result has fewer pages,
            // ShowDataOfCurPage clamps it: being on page 5 when only 2 pages remain shows page 2.
            RefreshGrid(true);
        }

        /// <summary>
        /// Reads the stored status of one order as text. It returns null after showing a message if
        /// the lookup throws.
        /// </summary>
        private string GetOrderStatus(string strOrderID)
        {
            string strStatus = null;
            try
            {
                strStatus = seltalor.MyClass.MysqlClass.GetOneFieldValue("select status_id from  so where soid=" + strOrderID);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return strStatus;
        }

        /// <summary>
        /// ship
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void imgShip_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                string strOrderID = (sender as Image).Tag.ToString();

                
                string strStatus = GetOrderStatus(strOrderID);
                // Only closed orders are refused here. Drafts and confirmed orders go on to a
                // new sales bill made from this order.
                if (int.Parse(strStatus) == 3)
                {
                    MessageBox.Show(seltalor.MyClass.PblFunction.ReadTextFromLanguage("30249"));
                    return;
                }

                // Opens a sales-bill tab in FROM_ORDER mode for this order. Shipping rights are
                // not checked in this handler.
                MainWindow wnd = (MainWindow)Window.GetWindow(this);
                wnd.OpenTab(sender, e, Mode.HandlerMsgID.MSG_OPEN_TAB_SB, Mode.OPType.FROM_ORDER, strOrderID);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// press enter to do search
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txtKeywords_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Enter starts the same path as clicking Search.
            if (e.Key == System.Windows.Input.Key.Return)
            {
                btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
        }

        /// <summary>
        /// clear conditions
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            // Only resets the filters; any reload comes from the SelectionChanged handlers the
            // reset raises.
            ClearCtrls();
        }

        private void btnAddNewOrder_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MainWindow wnd = (MainWindow)Window.GetWindow(this);
                // ADD mode passes no order id.
                wnd.OpenTab(sender, e, Mode.HandlerMsgID.MSG_OPEN_TAB_SO, Mode.OPType.ADD);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void grd_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Nothing is selected, so there is no order to open.
                if (mstrSOID == null)
                {
                    return;
                }

                MainWindow wnd = (MainWindow)Window.GetWindow(this);
                // blnShowMsg is false here, so a user without the edit right gets the read-only
                // view and no warning.
                if (HasRightModifyVoucher(mstrSOID, false))
                {
                    wnd.OpenTab(sender, e, Mode.HandlerMsgID.MSG_OPEN_TAB_SO, Mode.OPType.MODIFY, mstrSOID);
                }
                else
                {
                    wnd.OpenTab(sender, e, Mode.HandlerMsgID.MSG_OPEN_TAB_SO, Mode.OPType.VIEW, mstrSOID);
                 }


            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void grd_MouseLeave(object sender, MouseEventArgs e)
        {
            // Hides the copy tooltip when the pointer leaves the grid.
            seltalor.MyClass.Var.SmallTooltip.IsOpen = false;
        }

        /// <summary>
        /// Unlike the other filter handlers, these two do not check mblnFirstTimeLoad.
        /// </summary>
        private void cboCustomer_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }

        private void cboCustomer_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
            {
                btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
        }

        private void cboOrderStatus_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Skips the changes InitCtrls makes while the constructor runs.
            if (mblnFirstTimeLoad)
            {
                return;
            }
            btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }

        private void cboSales_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (mblnFirstTimeLoad)
            {
                return;
            }
            btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }

        private void dateVoucherFrom_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {

            if (mblnFirstTimeLoad)
            {
                return;
            }

            // Searches only when both voucher dates are set and the end is not before the start.
            // Clearing either date does not search from this handler.
            if (dateVoucherFrom.SelectedDate != null && dateVoucherTo.SelectedDate != null
                && dateVoucherTo.SelectedDate >= dateVoucherFrom.SelectedDate)
            {
                btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }

        }

        private void dateShipFrom_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (mblnFirstTimeLoad)
                {
                    return;
                }

                // Unlike the voucher-date handler, this one searches when either ship date is
                // empty and holds back only when both are set and reversed.
                bool blnQuery = true;
                if (dateShipFrom.SelectedDate != null && dateShipTo.SelectedDate != null
                    && dateShipTo.SelectedDate < dateShipFrom.SelectedDate)
                {
                    blnQuery = false;
                }

                if (blnQuery)
                {
                    btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void cboGoodsCategory_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (mblnFirstTimeLoad)
            {
                return;
            }

            btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }

        /// <summary>
        /// WPF raises Loaded each time the control re-enters the visual tree. The reload only
        /// happens when other code has set NeedRefreshSaleOrderQuery.
        /// </summary>
        private void uc_Loaded(object sender, RoutedEventArgs e)
        {
            if (MyClass.Var.NeedRefreshSaleOrderQuery)
            {
                RefreshGrid(true);
            }
        }

        private void grd_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                seltalor.MyClass.Var.SmallTooltip.IsOpen = false;
                if (grd.SelectedItem != null)
                {
                    System.Data.DataRowView dr = (System.Data.DataRowView)grd.SelectedItem;
                    // soid is among the so.* columns of the query.
                    mstrSOID = dr.Row["soid"].ToString();
                }
                else
                {
                    mstrSOID = null;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void mnuitemCopyCell_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Marks the click handled so it does not route further up the tree.
                e.Handled = true;
                seltalor.MyClass.Var.SmallTooltip.IsOpen = false;
                var cellInfo = grd.CurrentCell;
                // No current cell means there is nothing to copy.
                if (cellInfo.Column == null)
                {
                    return;
                }
                var cellContent = cellInfo.Column.GetCellContent(cellInfo.Item);
                //skip copy for status column and operating column
                if (cellInfo.Column.DisplayIndex != 0 && cellInfo.Column.DisplayIndex != GRID_INDEX_SHIP_DATE+1)
                {
                    // The cell content is read as a TextBlock. Only non-empty text is passed to
                    // CopyAndShowTooltip.
                    string text = ((System.Windows.Controls.TextBlock)cellInfo.Column.GetCellContent(cellInfo.Item)).Text;
                    if (text.Length  > 0)
                    {
                        MyClass.SysFunction.CopyAndShowTooltip(text);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }


        private void cboRowsOfEachPage_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The page-size combo can change before any data exists. Once data is loaded, a new
            // page size goes back to page 1 without querying again.
            if (mDataSetOrders == null)
            {
                return;
            }
            mintCurPageNo = 1;
            ShowDataOfCurPage(mintCurPageNo);
        }

        /// <summary>
        /// Copies one page of mDataSetOrders into a new table, works out edit, delete and ship
        /// flags for each copied row, sets the page text and navigation buttons, and binds the
        /// table to grd.
        /// </summary>
        private void ShowDataOfCurPage(int intCurPageNo)
        {
            try
            {
                int intI;
                int intStart, intEnd;
                int intRowsForCurGrid;

                if (cboRowsOfEachPage.SelectedItem == null)
                {
                    // With no page size chosen, 12 rows per page is used, not the field's starting
                    // 10.
                    intRowsForCurGrid = 12;
                }
                else
                {
                    // Items in the page-size combo are DataRowViews with a rows_of_show column.
                    intRowsForCurGrid = int.Parse((cboRowsOfEachPage.SelectedItem as System.Data.DataRowView)["rows_of_show"].ToString());
                }

                mintRowsOfEachPage = intRowsForCurGrid;

                var totalRows = mDataSetOrders.Tables[0].Rows.Count;

                txtTotalRecords.Text = Convert.ToString(totalRows);

                // Ceiling division. For example, 25 rows at 10 per page gives 2 pages plus 1 for
                // the remainder, so 3 pages.
                mintTotalPageNo = totalRows / intRowsForCurGrid;
                if (totalRows % intRowsForCurGrid > 0)
                {
                    mintTotalPageNo = mintTotalPageNo + 1;
                }

                // The clamped page number is stored back in mintCurPageNo.
                if (intCurPageNo < 1)
                {
                    intCurPageNo = 1;
                }
                else if (intCurPageNo > mintTotalPageNo)
                {
                    intCurPageNo = mintTotalPageNo;
                }
                mintCurPageNo = intCurPageNo;

                txtCurPageNo.Text = intCurPageNo.ToString() + " / " + mintTotalPageNo.ToString();

                // With one page or none all four buttons are hidden. Otherwise first and previous
                // are hidden on page 1, and next and last are hidden on the last page.
                if (mintTotalPageNo <= 1)
                {
                    btnFirstPage.Visibility = Visibility.Hidden;
                    btnNextPage.Visibility = Visibility.Hidden;
                    btnPrevPage.Visibility = Visibility.Hidden;
                    btnLastPage.Visibility = Visibility.Hidden;
                }
                else
                {
                    if (intCurPageNo == 1) //第一页
                    {
                        btnFirstPage.Visibility = Visibility.Hidden;
                        btnPrevPage.Visibility = Visibility.Hidden;
                        btnNextPage.Visibility = Visibility.Visible;
                        btnLastPage.Visibility = Visibility.Visible;
                    }
                    else if (intCurPageNo > 1 && intCurPageNo < mintTotalPageNo)//中间页
                    {
                        btnFirstPage.Visibility = Visibility.Visible;
                        btnPrevPage.Visibility = Visibility.Visible;
                        btnNextPage.Visibility = Visibility.Visible;
                        btnLastPage.Visibility = Visibility.Visible;
                    }
                    else //last page
                    {
                        btnFirstPage.Visibility = Visibility.Visible;
                        btnPrevPage.Visibility = Visibility.Visible;
                        btnNextPage.Visibility = Visibility.Hidden;
                        btnLastPage.Visibility = Visibility.Hidden;
                    }
                }

                System.Data.DataTable dtbl = new System.Data.DataTable();


                // Clone copies the schema only, so the rows for this page are imported one by one
                // below.
                dtbl = mDataSetOrders.Tables[0].Clone();



                // Page 3 at 10 rows gives rows 20 to 29; with 25 rows in total the end is clamped
                // to 24. With an empty result the end is -1, so the loop copies nothing.
                intStart = intRowsForCurGrid * (intCurPageNo - 1);
                if (intStart < 0)
                {
                    intStart = 0;
                }
                intEnd = intStart + intRowsForCurGrid - 1;
                if (intEnd > totalRows - 1)
                {
                    intEnd = totalRows - 1;
                }

                for (intI = intStart; intI <= intEnd; intI++)
                {
                    dtbl.ImportRow(mDataSetOrders.Tables[0].Rows[intI]);
                }


                // Edit and delete flags: an admin gets both. The creator gets them from SoEdit and
                // SoDelete. For anyone else, EditOtherVoucher must also be 1. The ship flag needs
                // admin or SbAdd, and the order must not have status 3.
                for (intI=0;intI<dtbl.Rows.Count;intI++)
                {
                    int intHasRightEdit = 0;
                    int intHasRightDelete = 0;
                    int intHasRightShip = 0;
                    int intStatus = int.Parse(dtbl.Rows[intI]["status_id"].ToString());
                    int intCreatedByUser = int.Parse(dtbl.Rows[intI]["created_by"].ToString());
                    

                    //modify rights
                    if (MyClass.Var.gUser.IsAdmin == 1)
                    {
                        intHasRightEdit = 1;
                        intHasRightDelete = 1;
                    }
                    else if (intCreatedByUser == MyClass.Var.gUser.UserID)
                    {
                        if (MyClass.Var.gUser.SoEdit == 1)
                        {
                            intHasRightEdit = 1;
                        }
                        if (MyClass.Var.gUser.SoDelete == 1)
                        {
                            intHasRightDelete = 1;
                        }
                    }
                    else
                    {
                        if (MyClass.Var.gUser.EditOtherVoucher == 1)
                        {
                            if (MyClass.Var.gUser.SoEdit == 1)
                            {
                                intHasRightEdit = 1;
                            }

                            if (MyClass.Var.gUser.SoDelete == 1)
                            {
                                intHasRightDelete = 1;
                            }
                        }
                    }

                    //ship right
                    if (MyClass.Var.gUser.IsAdmin == 1 || MyClass.Var.gUser.SbAdd == 1)
                    {
                        if (intStatus != 3) 
                        {
                            intHasRightShip = 1;
                        }
                    }

                    // Flags are written into the page copy only; the rows in mDataSetOrders keep
                    // their 0 values.
                    dtbl.Rows[intI]["has_right_ship"] = intHasRightShip;
                    dtbl.Rows[intI]["has_right_edit"] = intHasRightEdit;
                    dtbl.Rows[intI]["has_right_delete"] = intHasRightDelete;
                }

                // The grid is bound to the page table's view, so the row headers are renumbered by
                // grd_LoadingRow for this page.
                grd.ItemsSource = dtbl.DefaultView;
                dtbl.Dispose();

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }
    }
}
