/*
 * Queries goods transfer vouchers from MySQL with the filters on screen, keeps every matching row
 * in a static DataSet, and shows one page of it at a time in the grid. The constructor loads the
 * filter controls while mblnFirstTimeLoad is true, so their change handlers don't start searches,
 * then runs RefreshGrid, which calls LoadDataFromDB and then ShowDataOfCurPage. Paging fields and
 * the cached DataSet are static, so every instance of this control shares them. Row actions open a
 * voucher tab in the MainWindow by row_id, and a delete removes the row from the cache and redraws
 * without querying again.
 */
using seltalor.MyClass;
using System;
using System.Windows.Controls;
using System.Windows.Input;
using MySql.Data.MySqlClient;
using System.Windows;
using System.Data;

namespace seltalor.Warehouse
{
    /// <summary>
    /// Interaction logic for GoodsTransferQuery.xaml
    /// </summary>
    public partial class GoodsTransferQuery : UserControl
    {
        /// <summary>
        /// Full result of the last query; Fill puts it in a table named "query", which every other
        /// method reads as Tables[0]. Being static, it outlives the control and is shared by all
        /// instances.
        /// </summary>
        static DataSet mDataSet = null;
        /// <summary>
        /// row_id of the selected grid row as a string, or null when nothing is selected;
        /// grd_SelectionChanged writes it and grd_MouseDoubleClick reads it.
        /// </summary>
        private string mstrRowID;
        /// <summary>
        /// Current page, 1-based; ShowDataOfCurPage clamps it into 1..mintTotalPageNo whenever it
        /// draws.
        /// </summary>
        static private int mintCurPageNo = 1;
        /// <summary>
        /// Page count of the cached rows, recomputed on every draw; 0 when there are no rows.
        /// </summary>
        static private int mintTotalPageNo = 0;
        /// <summary>
        /// Rows per page as last used by ShowDataOfCurPage, which overwrites this value;
        /// grd_LoadingRow uses it to number rows.
        /// </summary>
        static private int mintRowsOfEachPage = 10;
        
        public GoodsTransferQuery()
        {
            try
            {
                InitializeComponent();
                // Must be set before InitCtrls, because filling combos and setting dates fires the
                // SelectionChanged handlers during construction.
                mblnFirstTimeLoad = true;//跳过第一次加载时，cbo的SelectionChanged
                // The shared flag is cleared here and again by a successful RefreshGrid; uc_Loaded
                // reloads only when it is true.
                Var.NeedRefreshGoodsTransferQuery = false;
                MysqlClass.CloseCnn();

                InitCtrls();
                // false keeps LoadDataFromDB from closing the connection before and after the
                // query; the constructor closes it itself in finally.
                RefreshGrid(false);
                Permission();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return;
            }
            finally
            {
                // Cleared even when construction fails, so that later user changes to the filters
                // trigger searches.
                mblnFirstTimeLoad = false;
                MysqlClass.CloseCnn();
            }
            

        }


        /// <summary>
        /// The Add button shows only for admins or users with GoodsTransferAdd equal to 1.
        /// Collapsed also removes its layout space.
        /// </summary>
        private void Permission()
        {

            if (Var.gUser.GoodsTransferAdd == 1 || Var.gUser.IsAdmin == 1)
            {
                btnAddNew.Visibility = Visibility.Visible;
            }
            else
            {
                btnAddNew.Visibility = Visibility.Collapsed;
            }

        }

        private void InitCtrls()
        {

            try
            {
                GoodsClass.cboLoadGoodsCategory(cboGoodsCategory, 1, true);
                // AddMonths with the configured parameter, then AddDays(1 - Day), gives day 1 of
                // the resulting month. For example, with today as day 15 and a parameter of -3,
                // the result is day 1 of the month three months back.
                this.dateVoucherFrom.SelectedDate = DateTime.Now.AddMonths(Var.gSysParas.DefaultShowRecentMonthsForQuery).AddDays(1 - DateTime.Now.Day);
                this.dateVoucherTo.SelectedDate = DateTime.Now;
                // Fills the page-size combo; ShowDataOfCurPage reads the "rows_of_show" column of
                // its selected DataRowView.
                SysFunction.cboLoadPaging(cboRowsOfEachPage);

                WarehouseClass.cboLoadWarehouse(cboWarehouseFrom, true);
                WarehouseClass.cboLoadWarehouse(cboWarehouseTo, true);
               
                UserClass.cboLoadEmployers(cboHandleBy, true);

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }





        /// <summary>
        /// 刷新表格，通常于新增、修改、删除后调用
        /// </summary>
        /// <param name="blnNeedCloseCnn"></param>
        public void RefreshGrid(bool blnNeedCloseCnn = true)
        {
            try
            {
                // The current page number is kept across the reload, and ShowDataOfCurPage clamps
                // it if the new result has fewer pages.
                LoadDataFromDB(blnNeedCloseCnn);
                //加载完数据后，再显示
                ShowDataOfCurPage(mintCurPageNo);
                // Reached only when no exception was thrown by the calls above.
                Var.NeedRefreshGoodsTransferQuery = false;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return;
            }
            
        }

        /// <summary>
        /// 加载记录集，搜索条件在此方法中设置，通常于新增、修改单据后调用.若需刷新，通常用 RefreshGrid()
        /// </summary>
        /// <param name="blnNeedCloseCnn"></param>
        private void LoadDataFromDB(bool blnNeedCloseCnn = true)
        {
            string sqlSel;
            string strWhere = "";

            try
            {
                // true means this method closes the connection both before and after the query;
                // the constructor passes false and closes it itself.
                if (blnNeedCloseCnn)
                {
                    MysqlClass.CloseCnn();
                }
                if (mDataSet != null)
                {
                    mDataSet = null;
                }

                // A fresh DataSet ensures that Fill creates a new "query" table as Tables[0] and
                // does not merge into old rows.
                mDataSet = new DataSet();
                // stock_io, goods and brand are joined only so that the keyword and category
                // filters can match line-level fields. A voucher with several lines yields several
                // joined rows, and distinct over the voucher-level columns collapses them back to
                // one row per voucher. has_right_edit and has_right_delete are 0 placeholders that
                // ShowDataOfCurPage fills per page. Because the where clause tests
                // stock_io.voucher_type_id, only vouchers that have at least one stock_io row of
                // that type are returned.
                sqlSel = "select distinct goods_transfer.*, tblHandlerByFrom.fullname as handled_by_name_from, tblHandlerByTo.fullname as handled_by_name_to, warehouse_from.warehouse_name as warehouse_name_from, warehouse_to.warehouse_name as warehouse_name_to, DATE_FORMAT(goods_transfer.voucher_date,'%Y-%m-%d') as voucher_date_new,DATE_FORMAT(goods_transfer.modified_datetime,'%Y-%m-%d %H:%i') as modified_datetime_new, 0 as has_right_edit,0 as has_right_delete, prepare_person.fullname as prepared_by_name,modify_person.fullname as modified_by_name, FORMAT(goods_transfer.total_qty," + Var.gSysParas.QtyDecimalPlaces.ToString() + ") as total_qty_new  " +
                         " from goods_transfer " +
                         " left join user as prepare_person on prepare_person.user_id=goods_transfer.created_by " +
                         " left join user as modify_person on modify_person.user_id=goods_transfer.modified_by " +
                         " left join user as tblHandlerByFrom on tblHandlerByFrom.user_id=goods_transfer.handled_by_id_from " +
                         " left join user as tblHandlerByTo on tblHandlerByTo.user_id=goods_transfer.handled_by_id_to " +
                         " left join stock_io on stock_io.voucher_id=goods_transfer.row_id " +
                         " left join goods on goods.goods_id=stock_io.goods_id " +
                         " left join brand on brand.brand_id=goods.brand_id " +
                        " left join warehouse as warehouse_from on warehouse_from.warehouse_id=goods_transfer.warehouse_id_from " +
                        " left join warehouse as warehouse_to on warehouse_to.warehouse_id=goods_transfer.warehouse_id_to " +
                        
                         "  where goods_transfer.owner_id=" + Var.gstrOwnerID + " and stock_io.voucher_type_id=" + 30.ToString();
                 

                //搜寻关键词
                string strKeywords = txtKeywords.Text.Trim();
                // Builds one OR group over goods, brand, line remark, voucher number and
                // description. The parentheses make the whole group a single AND term alongside
                // the other filters.
                if (strKeywords.Length > 0)
                {
                    strWhere = " and (goods.goods_name like " + PblFunction.SqlLike(strKeywords) +
                         " or brand.brand_name like " + PblFunction.SqlLike(strKeywords) +
                         " or goods.goods_code like " + PblFunction.SqlLike(strKeywords) +
                         " or goods.barcode like " + PblFunction.SqlLike(strKeywords) +
                         " or goods.model like " + PblFunction.SqlLike(strKeywords) +
                         " or goods.spec like " + PblFunction.SqlLike(strKeywords) +
                         " or stock_io.remark like " + PblFunction.SqlLike(strKeywords) +
                         " or goods_transfer.voucher_no like " + PblFunction.SqlLike(strKeywords) +
                        " or goods_transfer.description like " + PblFunction.SqlLike(strKeywords) + ")";

                }

               

                // A null or empty selected value means no category filter. An empty list from
                // GetAllCategoryID also skips the filter.
                if (cboGoodsCategory.SelectedValue != null && cboGoodsCategory.SelectedValue.ToString().Length > 0)
                {
                    string strCateIDList = GoodsClass.GetAllCategoryID(cboGoodsCategory.SelectedValue.ToString(), 1);
                    if (strCateIDList.Length > 0)
                    {
                        strWhere = strWhere + " and goods.category_id in " + strCateIDList;
                    }

                }
 

                // Both date bounds are inclusive and compare voucher_date with a quoted string
                // from FormatDate.
                if (dateVoucherFrom.SelectedDate != null)
                {
                    strWhere = strWhere + " and goods_transfer.voucher_date>=" + PblFunction.SngQuote(PblFunction.FormatDate((DateTime)dateVoucherFrom.SelectedDate));
                }

                if (dateVoucherTo.SelectedDate != null)
                {
                    strWhere = strWhere + " and goods_transfer.voucher_date<=" + PblFunction.SngQuote(PblFunction.FormatDate((DateTime)dateVoucherTo.SelectedDate));
                }

                // An empty selected value means all source warehouses; the id is appended
                // unquoted.
                if (cboWarehouseFrom.SelectedValue != null && cboWarehouseFrom.SelectedValue.ToString().Length > 0)
                {
                    strWhere = strWhere + " and goods_transfer.warehouse_id_from=" + cboWarehouseFrom.SelectedValue.ToString();
                }

                if (cboWarehouseTo.SelectedValue != null && cboWarehouseTo.SelectedValue.ToString().Length > 0)
                {
                    strWhere = strWhere + " and goods_transfer.warehouse_id_to=" + cboWarehouseTo.SelectedValue.ToString();
                }


                // One handler filter matches vouchers where that person handled either the sending
                // side or the receiving side.
                if (cboHandleBy.SelectedValue != null && cboHandleBy.SelectedValue.ToString().Length > 0)
                {
                    strWhere = strWhere + " and (goods_transfer.handled_by_id_from=" + cboHandleBy.SelectedValue.ToString() + " or goods_transfer.handled_by_id_to=" + cboHandleBy.SelectedValue.ToString() + ")";
                }

                // Each fragment starts with " and ", so the fragments chain directly after the
                // fixed where clause.
                if (strWhere.Length > 0)
                {
                    sqlSel += strWhere;
                }

                // Newest voucher date first; row_id descending orders vouchers that share a date.
                sqlSel = sqlSel + " order by goods_transfer.voucher_date desc, goods_transfer.row_id desc ";

                MySqlCommand objCommand = new MySqlCommand(sqlSel, MysqlClass.Connection);
                MySqlDataAdapter objAdapter = new MySqlDataAdapter(objCommand);

                objAdapter.Fill(mDataSet, "query");

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return;
            }
            finally
            {
                if (blnNeedCloseCnn)
                {
                    MysqlClass.CloseCnn();
                }
            }
        }


        /// <summary>
        /// Resets only the keyword and both dates; the combos keep their values. Clearing the dates
        /// fires dateVoucherFrom_SelectedDateChanged, but that handler needs both dates set, so no
        /// search runs until the user searches.
        /// </summary>
        private void ClearCtrls()
        {
            try
            {
                txtKeywords.Text = "";
                dateVoucherFrom.SelectedDate = null;
                dateVoucherTo.SelectedDate = null;

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }


        private void grd_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            // Shows the row's number across all pages rather than within the page. For example, on
            // page 3 with 10 rows per page, index 2 gets 2 + 1 + 20 = 23.
            e.Row.Header = e.Row.GetIndex() + 1 + (mintCurPageNo - 1) * mintRowsOfEachPage;
        }




        private void imgView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

            try
            {
                string strID;
                

                // The image's Tag carries the voucher row_id; the host window must be a
                // MainWindow, otherwise the cast throws and the catch shows the message.
                strID = ((Image)sender).Tag.ToString();

                ((MainWindow)Window.GetWindow(this)).OpenTab(sender, e, Mode.HandlerMsgID.MSG_OPEN_TAB_GOODSTRANS,
                    Mode.OPType.VIEW, strID);

            }

            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }

        private void imgEdit_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

            try
            {
                string strID;


                // Opens in MODIFY mode directly, without calling HasRightModifyVoucher.
                strID = ((Image)sender).Tag.ToString();

                ((MainWindow)Window.GetWindow(this)).OpenTab(sender, e, Mode.HandlerMsgID.MSG_OPEN_TAB_GOODSTRANS,
                    Mode.OPType.MODIFY, strID);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }

      
        /// <summary>
        /// Linear search of the cached table by string comparison of row_id. It removes only the
        /// first match and stops; if no row matches, nothing changes.
        /// </summary>
        private void RemoveData(string strID)
        {
            int intLoop;

            try
            {
                intLoop = 0;
                for (intLoop = 0; intLoop < mDataSet.Tables[0].Rows.Count; intLoop++)
                {
                    if (mDataSet.Tables[0].Rows[intLoop]["row_id"].ToString().Equals(strID))
                    {
                        mDataSet.Tables[0].Rows.RemoveAt(intLoop);
                        break;
                    }
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        

        private void imgDelete_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            string strID = "";
            string strVoucherNo = null;

            try
            {
                MysqlClass.CloseCnn();
                strID = ((Image)sender).Tag.ToString();
                // The voucher number is read only to show it in the confirmation text.
                strVoucherNo = MysqlClass.GetOneFieldValue("select voucher_no from goods_transfer where row_id=" + strID);

                if (MessageBox.Show(PblFunction.ReadTextFromLanguage("30293") + "\n" + PblFunction.ReadTextFromLanguage("10405") + strVoucherNo, PblFunction.ReadTextFromLanguage("30021"),
                    MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                        // On success the row is removed from the cache and the same page is
                        // redrawn without a new query. For example, with 11 rows at 10 per page on
                        // page 2, deleting its single row leaves 1 page, and the page is clamped
                        // back to 1.
                        if (DeleteClass.DeleteGoodsTransfer(strID))
                        {
                            RemoveData(strID);
                            ShowDataOfCurPage(mintCurPageNo);
                            MessageBox.Show(PblFunction.ReadTextFromLanguage("30018"));
                        }
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return;
            }
            finally
            {
               
                MysqlClass.CloseCnn();
            }
        }
     

        private void btnFirstPage_Click(object sender, RoutedEventArgs e)
        {
            mintCurPageNo = 1;
            ShowDataOfCurPage(mintCurPageNo);

        }

        private void btnLastPage_Click(object sender, RoutedEventArgs e)
        {
            // With no rows mintTotalPageNo is 0, and ShowDataOfCurPage raises the page to 1.
            mintCurPageNo = mintTotalPageNo;
            ShowDataOfCurPage(mintCurPageNo);
        }

        private void btnPrevPage_Click(object sender, RoutedEventArgs e)
        {
            // Only a move from page 2 or higher redraws; a value below 1 is reset without
            // redrawing.
            if (mintCurPageNo > 1)
            {
                mintCurPageNo = mintCurPageNo - 1;
                ShowDataOfCurPage(mintCurPageNo);
            }
            else if (mintCurPageNo < 1)
            {
                mintCurPageNo = 1;
            }
        }

        private void btnNextPage_Click(object sender, RoutedEventArgs e)
        {
            // On or past the last page, the value is pinned to the total and nothing is redrawn.
            if (mintCurPageNo < mintTotalPageNo)
            {
                mintCurPageNo = mintCurPageNo + 1;
                ShowDataOfCurPage(mintCurPageNo);
            }
            else
            {
                mintCurPageNo = mintTotalPageNo;
            }
        }

        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            // Uses the default, so the connection is closed before and after the query.
            RefreshGrid();
        }

       
        private void imgShip_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

          
        }

        private void txtKeywords_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Enter in the keyword box takes the same path as clicking Search.
                this.btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
        }

        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            ClearCtrls();
        }

        private void btnAddNew_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ((MainWindow)Window.GetWindow(this)).OpenTab(sender, e, Mode.HandlerMsgID.MSG_OPEN_TAB_GOODSTRANS, 
                    Mode.OPType.ADD);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Admins always pass. Other users need GoodsTransferEdit equal to 1, and then either
        /// EditOtherVoucher or being the voucher's creator, which is checked with a query. Lacking
        /// GoodsTransferEdit returns false with no message; blnShowMsg only controls the message
        /// for the not-creator case. Any exception, such as created_by failing int.Parse, shows the
        /// error and returns false.
        /// </summary>
        private bool HasRightModifyVoucher(string strID,bool blnShowMsg = true)
        {
            bool blnReturn = false;
            try
            {
                if (Var.gUser.IsAdmin == 1)
                {
                    blnReturn = true;
                }
                else
                {

                    if (Var.gUser.GoodsTransferEdit == 1)
                    {
                        if (Var.gUser.EditOtherVoucher == 1)
                        {
                            blnReturn = true;
                        }
                        else
                        {
                            if (int.Parse(MysqlClass.GetOneFieldValue("select created_by from goods_transfer where row_id=" + strID)) != Var.gUser.UserID)
                            {
                                if (blnShowMsg)
                                {
                                    MessageBox.Show(PblFunction.ReadTextFromLanguage("30032"));
                                }
                                blnReturn = false;
                            }
                            else
                            {
                                blnReturn = true;
                            }
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnReturn;
        }

        private void grd_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            MainWindow mWindow;
            try
            {
                // With no selected row a double-click does nothing.
                if (mstrRowID == null)
                {
                    return;
                }
                mWindow = (MainWindow)Window.GetWindow(this);

                // Permission is checked quietly; without edit rights the voucher opens read-only
                // in VIEW mode instead.
                if (HasRightModifyVoucher(mstrRowID,false) )
                {
                    mWindow.OpenTab(sender, e, Mode.HandlerMsgID.MSG_OPEN_TAB_GOODSTRANS,
                        Mode.OPType.MODIFY, mstrRowID);
                }
                else
                {
                    mWindow.OpenTab(sender, e, Mode.HandlerMsgID.MSG_OPEN_TAB_GOODSTRANS,
                        Mode.OPType.VIEW, mstrRowID);
                }
               
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }

        private void grd_MouseLeave(object sender, MouseEventArgs e)
        {
            // Hides the shared small tooltip that the copy-cell command shows.
            Var.SmallTooltip.IsOpen = false;
        }


        private void cboGoodsCategory_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // During construction, filling this combo must not start a search.
            if (mblnFirstTimeLoad)
            {
                return;
            }
            btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }

        /// <summary>
        /// Same pattern as the category combo: every change after construction runs a search.
        /// </summary>
        private void cboBuyer_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (mblnFirstTimeLoad)
            {
                return;
            }
            btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }

        /// <summary>
        /// The field initializer runs before the constructor body, so the flag is true from the
        /// start and the constructor's finally clears it.
        /// </summary>
        private bool mblnFirstTimeLoad = true;

        private void dateVoucherFrom_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {

            if (mblnFirstTimeLoad)
            {
                return;
            }

            // Searches only when both dates are set and To is not before From; an inverted range
            // or a cleared date leaves the grid as it is.
            if (dateVoucherFrom.SelectedDate != null && dateVoucherTo.SelectedDate != null)
            {
                if (dateVoucherTo.SelectedDate >= dateVoucherFrom.SelectedDate)
                {
                    btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                }
            }
        }
        /// <summary>
        /// 交易经手人
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cboHandleBy_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Every change after construction re-runs the search with the chosen handler.
            if (mblnFirstTimeLoad)
            {
                return;
            }
            btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }

        /// <summary>
        /// Same guard as the other filters, then a search.
        /// </summary>
        private void cboWarehouseFrom_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (mblnFirstTimeLoad)
            {
                return;
            }
            btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }


        private void uc_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire again each time the control re-enters the visual tree. A reload
            // happens only if the shared flag was set since the last refresh.
            if (Var.NeedRefreshGoodsTransferQuery)
            {
                RefreshGrid();
            }
        }

        private void grd_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                Var.SmallTooltip.IsOpen = false;
                if (grd.SelectedItem != null)
                {
                    // Grid items are DataRowViews of the current page table built in
                    // ShowDataOfCurPage.
                    DataRowView v = (DataRowView)(grd.SelectedItem);
                    mstrRowID = v.Row["row_id"].ToString();
                }
                else
                {
                    mstrRowID = null;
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
                // Marks the routed event handled so that it does not travel further up the tree.
                e.Handled = true;

                Var.SmallTooltip.IsOpen = false;
                DataGridCellInfo cellInfo = grd.CurrentCell;
                // With no current cell there is nothing to copy.
                if (cellInfo.Column == null)
                {
                    return;
                }

                FrameworkElement element = cellInfo.Column.GetCellContent(cellInfo.Item) as FrameworkElement;
                // The first display column is never copied. Other cells must render as a
                // TextBlock; any other content makes the cast throw, and the catch shows it.
                if (cellInfo.Column.DisplayIndex != 0)
                {
                    string strValue =  ((TextBlock)cellInfo.Column.GetCellContent(cellInfo.Item)).Text;                   
                    if (strValue.Length > 0)
                    {
                        SysFunction.CopyAndShowTooltip(strValue); 
                    }
                }


            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        //用于改变列表页数
        private void cboRowsOfEachPage_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // No data has been loaded yet, so there is nothing to page.
            if (mDataSet == null)
            {
                return;
            }

            // Returns to page 1, because the old page number may not exist at the new page size.
            mintCurPageNo = 1;
            ShowDataOfCurPage(mintCurPageNo);
        }


        /// <summary>
        /// 显示指定页数的数据
        /// </summary>
        /// <param name="intCurPageNo"></param>
        private void ShowDataOfCurPage(int intCurPageNo)
        {
            try
            {
                int intRowsForEachCurPage;
                int intRowsOfFullData;

                int intFromIndexOfCurPage;
                int intToIndexOfCurPage;
                int intLoop;
                DataTable objTable = new DataTable();


                if (cboRowsOfEachPage.SelectedItem == null)
                {
                    // 12 rows per page when the size combo has no selection.
                    intRowsForEachCurPage = 12;
                }
                else
                {
                    // Must be positive; a value of 0 makes the division below throw
                    // DivideByZeroException, which the catch shows.
                    intRowsForEachCurPage = int.Parse(((DataRowView)(cboRowsOfEachPage.SelectedItem))["rows_of_show"].ToString());
                }
                mintRowsOfEachPage = intRowsForEachCurPage;

                intRowsOfFullData = mDataSet.Tables[0].Rows.Count;
                this.txtTotalRecords.Text =  Convert.ToString(intRowsOfFullData);

                //总页数
                mintTotalPageNo = intRowsOfFullData / intRowsForEachCurPage;
                if (intRowsOfFullData % intRowsForEachCurPage > 0)
                {
                    mintTotalPageNo++;
                }

                //调整当前页数为有效页数
                if (intCurPageNo < 1)
                {
                    // With 0 pages the page becomes 1 and the else-if is skipped, so the label
                    // reads "1 / 0".
                    intCurPageNo = 1;
                }
                else if (intCurPageNo > mintTotalPageNo)
                {
                    intCurPageNo = mintTotalPageNo;
                }

                mintCurPageNo = intCurPageNo;

                this.txtCurPageNo.Text = intCurPageNo.ToString() + " / " + mintTotalPageNo.ToString();

                //[首页][上页][下页][末页]
                if (mintTotalPageNo <= 1)
                {
                    // Hidden, unlike Collapsed, keeps the buttons' layout space, so the pager does
                    // not shift.
                    btnFirstPage.Visibility = Visibility.Hidden;
                    btnNextPage.Visibility = Visibility.Hidden;
                    btnPrevPage.Visibility = Visibility.Hidden;
                    btnLastPage.Visibility = Visibility.Hidden;

                }
                else
                {
                    // First page shows only Next and Last, a middle page shows all four, and the
                    // last page shows only First and Prev.
                    if (intCurPageNo == 1)   //首页
                    {
                        btnFirstPage.Visibility = Visibility.Hidden; 
                        btnPrevPage.Visibility = Visibility.Hidden;
                        btnNextPage.Visibility = Visibility.Visible;
                        btnLastPage.Visibility = Visibility.Visible;
                    }
                    else if (intCurPageNo > 1 && intCurPageNo < mintTotalPageNo)
                    {
                        btnFirstPage.Visibility = Visibility.Visible;
                        btnPrevPage.Visibility = Visibility.Visible;
                        btnNextPage.Visibility = Visibility.Visible;
                        btnLastPage.Visibility = Visibility.Visible;
                    }
                    else  //尾页
                    {
                        btnFirstPage.Visibility = Visibility.Visible;
                        btnPrevPage.Visibility = Visibility.Visible;
                        btnNextPage.Visibility = Visibility.Hidden;
                        btnLastPage.Visibility = Visibility.Hidden;
                    }
                }



                // Clone copies the schema only. ImportRow then copies values, so setting the
                // permission columns below leaves the cached rows unchanged.
                objTable = mDataSet.Tables[0].Clone();   //克隆表格结构
                // For example, page 3 at 10 per page with 23 rows gives from 20 and to min(29, 22)
                // = 22, which is 3 rows. With 0 rows, to becomes -1 and the loop adds nothing.
                intFromIndexOfCurPage = intRowsForEachCurPage * (intCurPageNo - 1);
                if (intFromIndexOfCurPage < 0)
                {
                    intFromIndexOfCurPage = 0;
                }

                intToIndexOfCurPage = intFromIndexOfCurPage + intRowsForEachCurPage - 1;
                if (intToIndexOfCurPage > intRowsOfFullData - 1)
                {
                    intToIndexOfCurPage = intRowsOfFullData - 1;
                }

                for (intLoop = intFromIndexOfCurPage; intLoop <= intToIndexOfCurPage; intLoop++)
                {
                    objTable.ImportRow(mDataSet.Tables[0].Rows[intLoop]);
                }

                for (intLoop = 0; intLoop < objTable.Rows.Count; intLoop++)
                {
                    int intHasRightEdit = 0;
                    int intHasRightDelete = 0;

                    // created_by must parse as an int; a null or non-numeric value throws, and the
                    // catch shows the error.
                    int intCreatedBy = int.Parse(objTable.Rows[intLoop]["created_by"].ToString());

                    // Admins get both rights. Otherwise, rights on the user's own voucher follow
                    // GoodsTransferEdit and GoodsTransferDelete; on other users' vouchers they
                    // need EditOtherVoucher as well.
                    if (Var.gUser.IsAdmin == 1)
                    {
                        intHasRightEdit = 1;
                        intHasRightDelete = 1;
                    }
                    else
                    {
                        if (intCreatedBy == Var.gUser.UserID)
                        {
                            if (Var.gUser.GoodsTransferEdit == 1)
                            {
                                intHasRightEdit = 1;
                            }

                            if (Var.gUser.GoodsTransferDelete == 1)
                            {
                                intHasRightDelete = 1;
                            }
                        }
                        else
                        {
                            if (Var.gUser.EditOtherVoucher == 1)
                            {
                                if (Var.gUser.GoodsTransferEdit == 1)
                                {
                                    intHasRightEdit = 1;
                                }

                                if (Var.gUser.GoodsTransferDelete == 1)
                                {
                                    intHasRightDelete = 1;
                                }
                            }
                        }
                    }

                    // Fills the 0 placeholder columns returned by the query, for this page only.
                    objTable.Rows[intLoop]["has_right_edit"] = intHasRightEdit;
                    objTable.Rows[intLoop]["has_right_delete"] = intHasRightDelete;
                }

                // The grid binds to the page table's DefaultView, so selection and row handlers
                // see page rows rather than the cached DataSet.
                grd.ItemsSource = objTable.DefaultView;
                objTable.Dispose();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

    }
}
