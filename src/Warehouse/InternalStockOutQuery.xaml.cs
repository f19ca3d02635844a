/*
 * Lists internal stock-out vouchers from MySQL with filters, client-side paging and per-row
 * rights, and opens or deletes them through the main window. LoadDataFromDB runs one filtered
 * query into the shared mDataSet. ShowDataOfCurPage then slices the current page out of it into a
 * fresh table for the grid and fills in edit and delete rights for each row. Filter controls,
 * Enter in the keyword box and the search button all call RefreshGrid. Paging buttons and deletes
 * only re-slice the cached rows. The dataset and paging fields are static, so every instance of
 * this control shares them.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Data;
using MySql.Data.MySqlClient;

using System.Windows.Automation;
using System.Windows.Automation.Peers;

namespace seltalor.Warehouse
{
    /// <summary>
    /// InternalStockOutQuery.xaml 的交互逻辑
    /// </summary>
    public partial class InternalStockOutQuery : UserControl
    {
        /// <summary>
        /// Full query result; the grid never binds to it directly. ShowDataOfCurPage copies one
        /// page out of it, and RemoveData edits it after a delete so no new query is needed.
        /// </summary>
        private static DataSet mDataSet = null;
        /// <summary>
        /// Current page number, kept in range by ShowDataOfCurPage, which writes the clamped value
        /// back here.
        /// </summary>
        private static int mintCurPageNo = 1;
        /// <summary>
        /// Page count computed by ShowDataOfCurPage; the last-page and next-page buttons rely on it
        /// being current.
        /// </summary>
        private static int mintTotalPageNo = 0;
        /// <summary>
        /// Page size last used by ShowDataOfCurPage, read by grd_LoadingRow to number rows across
        /// pages.
        /// </summary>
        private static int mintRowsOfEachPage = 10;
        /// <summary>
        /// row_id of the selected grid row, or null when nothing is selected; set in
        /// grd_SelectionChanged and used by the double-click handler.
        /// </summary>
        private string mstrRowID = null;
        /// <summary>
        /// Stays true while the constructor fills the combos and dates, so their change handlers do
        /// not start a search for each value set.
        /// </summary>
        private bool mblnFirstTimeLoad = true;

        public InternalStockOutQuery()
        {
            try
            {
                InitializeComponent();
                mblnFirstTimeLoad = true;
                // Cleared here because the constructor already loads fresh data; uc_Loaded only
                // reloads when this flag is set.
                MyClass.Var.NeedRefreshInternalStockoutQuery = false;

                MyClass.MysqlClass.CloseCnn();
                // Must run before RefreshGrid: the query reads the date range, category, handler
                // and warehouse values that InitCtrls sets.
                InitCtrls();
                // false keeps LoadDataFromDB from closing the connection itself; the constructor
                // closes it before this point and again in finally.
                RefreshGrid(false);
                Permission();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // Reset in finally so later filter changes trigger searches even if loading threw.
                mblnFirstTimeLoad = false;
                MyClass.MysqlClass.CloseCnn();
            }
        }

        private void Permission()
        {
            // Admins and users with the add right see the add button. Collapsed, unlike Hidden,
            // also frees its layout space.
            if (MyClass.Var.gUser.InternalStockOutAdd == 1 || MyClass.Var.gUser.IsAdmin == 1)
            {
                this.btnAddNew.Visibility = Visibility.Visible;
            }
            else
            {
                this.btnAddNew.Visibility = Visibility.Collapsed;
            }
        }

        private void InitCtrls()
        {
            try
            {
                MyClass.UserClass.cboLoadEmployers(cboHandledBy, true);
                MyClass.GoodsClass.cboLoadGoodsCategory(cboGoodsCategory, 1, true);
                // Shifts today by the configured month count, then steps back by the day of the
                // month minus one; on the 17th, for example, AddDays(-16) is applied.
                dateVoucherFrom.SelectedDate = DateTime.Now.AddMonths(MyClass.Var.gSysParas.DefaultShowRecentMonthsForQuery).AddDays(1 - DateTime.Now.Day); 
                dateVoucherTo.SelectedDate = DateTime.Now;
                // Loading this combo can raise cboRowsOfEachPage_SelectionChanged, which does
                // nothing while mDataSet is still null.
                MyClass.SysFunction.cboLoadPaging(cboRowsOfEachPage, 0);
                MyClass.WarehouseClass.cboLoadWarehouse(cboWarehouse, true);
            }

            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// Reloads from the database and redraws the current page number, which ShowDataOfCurPage
        /// clamps if the new result has fewer pages. The refresh flag is cleared only if nothing
        /// threw first.
        /// </summary>
        public void RefreshGrid(bool blnNeedCloseCnn = true)
        {
            try
            {
                LoadDataFromDB(blnNeedCloseCnn);
                ShowDataOfCurPage(mintCurPageNo);
                MyClass.Var.NeedRefreshInternalStockoutQuery = false;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Builds one SQL string from the filter controls and fills mDataSet's "query" table. Each
        /// filter is added only when its control has a value, and all filters are joined with and.
        /// </summary>
        private void LoadDataFromDB(bool blnNeedCloseCnn = true)
        {
            string strSQL;
            string strWhere = "";

            try
            {
                if (blnNeedCloseCnn)
                {
                    MyClass.MysqlClass.CloseCnn();
                }

                if (mDataSet != null)
                {
                    mDataSet = null;
                }
                // A new DataSet for every load, so Fill never adds rows to a previous result.
                mDataSet = new DataSet();

                // The stock_io, goods and brand joins exist only for filtering and yield one row
                // per stock line. Because no column from them is selected, distinct folds those
                // rows back to one per voucher. has_right_edit and has_right_delete start as 0 and
                // are set per page in ShowDataOfCurPage. Because the where clause tests a stock_io
                // column, vouchers with no matching stock_io row are left out.
                strSQL = "select distinct internal_stockout.*, DATE_FORMAT(internal_stockout.voucher_date,'%Y-%m-%d') as voucher_date_new, DATE_FORMAT(internal_stockout.modified_datetime,'%Y-%m-%d %H:%i') as modified_datetime_new, 0 as has_right_edit,0 as has_right_delete, tbl_handled_by.fullname as handled_by_name, prepare_person.fullname as prepared_by_name,modify_person.fullname as modified_by_name, FORMAT(internal_stockout.total_qty," + MyClass.Var.gSysParas.QtyDecimalPlaces.ToString() + ") as total_qty_new " +
                            " from internal_stockout " +
                            " left join user as tbl_handled_by on tbl_handled_by.user_id=internal_stockout.handled_by " +
                            " left join user as prepare_person on prepare_person.user_id=internal_stockout.created_by " +
                            " left join user as modify_person on modify_person.user_id=internal_stockout.modified_by " +
                            " left join stock_io on stock_io.voucher_id=internal_stockout.row_id " +
                            " left join goods on goods.goods_id=stock_io.goods_id " +
                            " left join brand on brand.brand_id=goods.brand_id " +
                            " where internal_stockout.owner_id=" + MyClass.Var.gstrOwnerID + " and stock_io.voucher_type_id=15";

                //where 
                string strKeyword = txtKeywords.Text.Trim();
                // One keyword is matched against goods, brand, line remark, voucher number and
                // description. The or terms are wrapped in parentheses so they do not escape the
                // and conditions.
                if (strKeyword.Length > 0)
                {

                    strWhere += " and (goods.goods_name like " + MyClass.PblFunction.SqlLike(strKeyword) + " " +
                                " or brand.brand_name like " + MyClass.PblFunction.SqlLike(strKeyword) + " " +
                                " or goods.goods_code like " + MyClass.PblFunction.SqlLike(strKeyword) + " " +
                                " or goods.barcode like " + MyClass.PblFunction.SqlLike(strKeyword) + " " +
                                " or goods.model like " + MyClass.PblFunction.SqlLike(strKeyword) + " " +
                                " or goods.spec like " + MyClass.PblFunction.SqlLike(strKeyword) + " " +
                                " or stock_io.remark like " + MyClass.PblFunction.SqlLike(strKeyword) + " " +
                                " or internal_stockout.voucher_no like " + MyClass.PblFunction.SqlLike(strKeyword) + " " +
                                " or internal_stockout.description like " + MyClass.PblFunction.SqlLike(strKeyword) + ")";
                }

                if (cboGoodsCategory.SelectedValue != null && cboGoodsCategory.SelectedValue.ToString().Length > 0)
                {
                    // The returned string follows "in" directly, so it is used as a ready-made
                    // list; when it comes back empty, no category filter is added.
                    string strGoodsCategoryID = MyClass.GoodsClass.GetAllCategoryID(cboGoodsCategory.SelectedValue.ToString(), 1);
                    if (strGoodsCategoryID.Length > 0)
                    {
                        strWhere += " and goods.category_id in " + strGoodsCategoryID;
                    }
                }

                if (dateVoucherFrom.SelectedDate != null)
                {
                    strWhere += " and internal_stockout.voucher_date>=" + MyClass.PblFunction.SngQuote(MyClass.PblFunction.FormatDate(dateVoucherFrom.SelectedDate.Value));
                }

                if (dateVoucherTo.SelectedDate != null)
                {
                    // Time 23:59:59 is added so vouchers on the end date itself are included even
                    // if voucher_date carries a time.
                    strWhere += " and internal_stockout.voucher_date<=" + MyClass.PblFunction.SngQuote(MyClass.PblFunction.FormatDate(dateVoucherTo.SelectedDate.Value) + " 23:59:59");
                }

                if (cboHandledBy.SelectedValue != null && cboHandledBy.SelectedValue.ToString().Length > 0)
                {
                    strWhere += " and internal_stockout.handled_by=" + cboHandledBy.SelectedValue.ToString();
                }

                if (cboWarehouse.SelectedValue != null && cboWarehouse.SelectedValue.ToString().Length > 0)
                {
                    strWhere += " and stock_io.warehouse_id=" + cboWarehouse.SelectedValue.ToString();
                }

                if (strWhere.Length > 0)
                {
                    strSQL += strWhere;
                }

                //order by
                strSQL += " order by internal_stockout.voucher_date desc, internal_stockout.row_id desc ";

                MySqlDataAdapter apt = new MySqlDataAdapter(new MySqlCommand(strSQL, MyClass.MysqlClass.Connection));
                apt.Fill(mDataSet, "query");

                // The total uses the full result, not just the visible page.
                MyClass.SysFunction.SummaryAmount(mDataSet, "total_qty_new", txtTotalQty, false);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // Closes only when the caller asked; the constructor passes false and handles the
                // connection itself.
                if (blnNeedCloseCnn)
                {
                    MyClass.MysqlClass.CloseCnn();
                }
            }
        }

        /// <summary>
        /// Resets only the keyword and both dates. The combos keep their values and no search runs;
        /// nulling the dates fires dateVoucherFrom_SelectedDateChanged, which needs both dates set
        /// before it searches.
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

        #region --"Grid"--
        private void grd_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            // Numbers rows across pages. With 10 rows per page on page 2, the first row is index 0
            // + 1 + 10 = 11.
            e.Row.Header = e.Row.GetIndex() + 1 + ((mintCurPageNo - 1) * mintRowsOfEachPage);
        }
       
        private void imgView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The voucher's row_id is carried in the clicked Image's Tag.
                string strRowID = (sender as Image).Tag.ToString();

                // The host window is cast to MainWindow, which opens the voucher in a tab; view
                // mode here, modify mode in imgEdit.
                seltalor.MainWindow mw = (seltalor.MainWindow)Window.GetWindow(this);
                mw.OpenTab(sender, e, Mode.HandlerMsgID.MSG_OPEN_TAB_STOCKOUTINTERNAL, Mode.OPType.VIEW, strRowID);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void imgEdit_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            //use form ID and OperationID to replace the chinese words inside tab
            try
            {
                string strRowID = (sender as Image).Tag.ToString();
                seltalor.MainWindow mw = (seltalor.MainWindow)Window.GetWindow(this);
                mw.OpenTab(sender, e, Mode.HandlerMsgID.MSG_OPEN_TAB_STOCKOUTINTERNAL, Mode.OPType.MODIFY, strRowID);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Removes the first cached row whose row_id text equals strID; later duplicates, if any,
        /// stay. The caller redraws the page afterwards.
        /// </summary>
        private void RemoveData(string strID)
        {
            int i = 0;
            try
            {
                for (i = 0; i < mDataSet.Tables[0].Rows.Count; i++)
                {
                    if (mDataSet.Tables[0].Rows[i]["row_id"].ToString().Equals(strID))
                    {
                        mDataSet.Tables[0].Rows.RemoveAt(i);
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
            string strVoucherNo = null;

            try
            {
                MyClass.MysqlClass.CloseCnn();

                string strRowID = (sender as Image).Tag.ToString();
                // The voucher number is read first so the confirmation message can name it.
                strVoucherNo = MyClass.MysqlClass.GetOneFieldValue("select voucher_no from internal_stockout where row_id=" + strRowID);

                if (MessageBox.Show(MyClass.PblFunction.ReadTextFromLanguage("30293") + "\n"
                        + MyClass.PblFunction.ReadTextFromLanguage("10405") + strVoucherNo, MyClass.PblFunction.ReadTextFromLanguage("30021"),
                        MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    // The cached row is removed only when the user confirms and the delete reports
                    // success. RemoveData plus ShowDataOfCurPage re-slices the page, so with 21
                    // rows, 10 per page, deleting the only row on page 3 leaves 20 rows and moves
                    // the view to page 2.
                    if (MyClass.DeleteClass.DeleteInternalStockOut(strRowID))
                    {
                        RemoveData(strRowID);
                        ShowDataOfCurPage(mintCurPageNo);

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
                MyClass.MysqlClass.CloseCnn();
            }
        }
        #endregion
        #region --"button click"--
        private void btnFirstPage_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Page 1 is set directly; with zero records ShowDataOfCurPage still clamps it.
                mintCurPageNo = 1;
                ShowDataOfCurPage(mintCurPageNo);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        private void btnLastPage_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Jumps to the stored page count, so it relies on ShowDataOfCurPage having run
                // since the last change to mDataSet.
                mintCurPageNo = mintTotalPageNo;

                ShowDataOfCurPage(mintCurPageNo);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        private void btnPrevPage_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Redraws only when a previous page exists. An out-of-range value below 1 is reset
                // without a redraw.
                if (mintCurPageNo > 1)
                {
                    mintCurPageNo--;
                    ShowDataOfCurPage(mintCurPageNo);
                }
                else if (mintCurPageNo < 1)
                {
                    mintCurPageNo = 1;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        private void btnNextPage_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Already on or past the last page: snap to it and return without redrawing.
                if (mintCurPageNo >= mintTotalPageNo)
                {
                    mintCurPageNo = mintTotalPageNo;
                    return;
                }

                mintCurPageNo++;
                ShowDataOfCurPage(mintCurPageNo);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            // Uses the default argument, so the connection is closed before and after the query.
            RefreshGrid();
        }

        private void txtKeywords_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Enter raises the search button's Click event, so it runs exactly the same path
                // as clicking.
                btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
        }
        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            ClearCtrls();
        }

        private void btnAddNew_Click(object sender, RoutedEventArgs e)
        {
            //use form ID and OperationID to replace the chinese words inside tab
            try
            {
                seltalor.MainWindow mw = (seltalor.MainWindow)Window.GetWindow(this);
                mw.OpenTab(sender, e, Mode.HandlerMsgID.MSG_OPEN_TAB_STOCKOUTINTERNAL, Mode.OPType.ADD, null);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Returns true for admins, for users with the edit right who may edit others' vouchers,
        /// and for users with the edit right who created this voucher. That last check reads
        /// created_by from the database. Users without the edit right get false with no message. A
        /// lookup or parse failure shows the error and also returns false.
        /// </summary>
        private bool HasRightModifyVoucher(string strID,bool blnShowMsg=true)
        {
            bool blnReturn = false;
            try
            {
                if (MyClass.Var.gUser.IsAdmin == 1)
                {
                    blnReturn = true;
                }
                else if (MyClass.Var.gUser.InternalStockOutEdit == 1)
                {
                    if (MyClass.Var.gUser.EditOtherVoucher == 1)
                    {
                        blnReturn = true;
                    }
                    else
                    {
                        // int.Parse throws if created_by comes back empty or non-numeric; the
                        // catch below turns that into false.
                        if (int.Parse(MyClass.MysqlClass.GetOneFieldValue("select created_by from internal_stockout where row_id=" + strID)) != MyClass.Var.gUser.UserID)
                        {
                            if (blnShowMsg)
                            {
                                MessageBox.Show(MyClass.PblFunction.ReadTextFromLanguage("30032"));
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
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnReturn;
        }
        private void grd_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                seltalor.MainWindow mw = (seltalor.MainWindow)Window.GetWindow(this);
                // Nothing selected, for example after the grid reloads, so there is nothing to
                // open.
                if (mstrRowID == null)
                {
                    return;
                }

                // blnShowMsg is false, so a user without rights gets the voucher in view mode
                // silently instead of a refusal.
                if (HasRightModifyVoucher(mstrRowID,false))
                {
                    mw.OpenTab(sender, e, Mode.HandlerMsgID.MSG_OPEN_TAB_STOCKOUTINTERNAL, Mode.OPType.MODIFY, mstrRowID);
                }
                else
                {
                    mw.OpenTab(sender, e, Mode.HandlerMsgID.MSG_OPEN_TAB_STOCKOUTINTERNAL, Mode.OPType.VIEW, mstrRowID);

                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        #endregion
        private void grd_MouseLeave(object sender, MouseEventArgs e)
        {
            MyClass.Var.SmallTooltip.IsOpen = false;
        }

        private void cboGoodsCategory_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Same guard in each filter handler below: no search while the constructor is still
            // setting values.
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
            // Searches only when both dates are set and the range is not reversed; otherwise it
            // waits for the other date to change.
            if (dateVoucherFrom.SelectedDate != null && dateVoucherTo.SelectedDate != null && dateVoucherTo.SelectedDate >= dateVoucherFrom.SelectedDate)
            {
                btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
        }

        private void cboWarehouse_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (mblnFirstTimeLoad)
            {
                return;
            }
            btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }

        private void uc_Loaded(object sender, RoutedEventArgs e)
        {
            // Reloads only when the shared flag is set; RefreshGrid clears it again.
            if (MyClass.Var.NeedRefreshInternalStockoutQuery)
            {
                RefreshGrid();
            }
        }

        private void cboHandledBy_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (mblnFirstTimeLoad)
            {
                return;
            }
            btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }

        private void grd_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                MyClass.Var.SmallTooltip.IsOpen = false;
                if (grd.SelectedItem != null)
                {
                    // Items are DataRowView because the grid is bound to a DataTable's DefaultView
                    // in ShowDataOfCurPage.
                    DataRowView dRow = (DataRowView)grd.SelectedItem;
                    mstrRowID = dRow.Row["row_id"].ToString();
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
                e.Handled = true;
                MyClass.Var.SmallTooltip.IsOpen = false;
                DataGridCellInfo cellInfo = grd.CurrentCell;
                // No current cell, so nothing to copy.
                if (cellInfo.Column == null)
                {
                    return;
                }

                DependencyObject cellContent = cellInfo.Column.GetCellContent(cellInfo.Item);
                // The first displayed column is skipped. Every other column's content is cast to
                // TextBlock, so a column with other content throws and the error is shown.
                if (cellInfo.Column.DisplayIndex != 0)
                {
                    string strCellText = ((TextBlock)cellContent).Text;
                    if (strCellText.Length > 0)
                    {
                        MyClass.SysFunction.CopyAndShowTooltip(strCellText);
                    }
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        #region paging

        private void cboRowsOfEachPage_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Nothing loaded yet, for example while InitCtrls fills this combo; there are no rows
            // to page.
            if (mDataSet == null)
            {
                return;
            }
            // A new page size changes where pages start, so the view goes back to page 1.
            mintCurPageNo = 1;
            ShowDataOfCurPage(mintCurPageNo);
        }

        /// <summary>
        /// Derives the page count from the cached rows and the chosen page size, clamps the
        /// requested page, sets the paging buttons, then binds a copy of that page's rows with
        /// rights filled in. Example: 23 rows at 10 per page gives 2 pages plus 1 for the
        /// remainder, 3 in all; page 3 covers rows 20 to 29, cut to 20 to 22.
        /// </summary>
        private void ShowDataOfCurPage(int intCurPageNo)
        {
            try
            {
                int intRowsOfEachPage;
                int intStartPos;
                int intEndPos;

                //---Check Rows of Each Page
                if (cboRowsOfEachPage.SelectedItem == null)
                {
                    // Fallback page size of 12 when the combo has no selection.
                    intRowsOfEachPage = 12;
                }
                else
                {
                    // The page size is read from the selected item's rows_of_show column; a
                    // non-numeric value throws and is reported by the catch.
                    intRowsOfEachPage = int.Parse((cboRowsOfEachPage.SelectedItem as DataRowView)["rows_of_show"].ToString());
                }
                mintRowsOfEachPage = intRowsOfEachPage;

                int intTotalRecords = mDataSet.Tables[0].Rows.Count;
                txtTotalRecords.Text = Convert.ToString(intTotalRecords);

                mintTotalPageNo = intTotalRecords / intRowsOfEachPage;
                if (intTotalRecords % intRowsOfEachPage > 0)
                {
                    mintTotalPageNo++;
                }

                // The clamped page is stored back in mintCurPageNo. With zero records the page is
                // clamped to 0.
                if (intCurPageNo < 1)
                {
                    intCurPageNo = 1;
                }
                else if (intCurPageNo > mintTotalPageNo)
                {
                    intCurPageNo = mintTotalPageNo;
                }

                mintCurPageNo = intCurPageNo;

                //---Show current Page at Text
                txtCurPageNo.Text = intCurPageNo.ToString() + " / " + mintTotalPageNo.ToString();

                //---Show page button or hide it
                if (mintTotalPageNo <= 1)
                {
                    btnFirstPage.Visibility = Visibility.Hidden;
                    btnNextPage.Visibility = Visibility.Hidden;
                    btnPrevPage.Visibility = Visibility.Hidden;
                    btnLastPage.Visibility = Visibility.Hidden;
                }
                else if (intCurPageNo == 1)//---No PrevPage
                {
                    btnFirstPage.Visibility = Visibility.Hidden;
                    btnPrevPage.Visibility = Visibility.Hidden;
                    btnNextPage.Visibility = Visibility.Visible;
                    btnLastPage.Visibility = Visibility.Visible;
                }
                else if (intCurPageNo > 1 && intCurPageNo < mintTotalPageNo)//---Both Prev and Next Page
                {
                    btnFirstPage.Visibility = Visibility.Visible;
                    btnPrevPage.Visibility = Visibility.Visible;
                    btnNextPage.Visibility = Visibility.Visible;
                    btnLastPage.Visibility = Visibility.Visible;
                }
                else//---No NextPage
                {
                    btnFirstPage.Visibility = Visibility.Visible;
                    btnPrevPage.Visibility = Visibility.Visible;
                    btnNextPage.Visibility = Visibility.Hidden;
                    btnLastPage.Visibility = Visibility.Hidden;
                }

                DataTable dtForGrid = new DataTable();
                // Clone copies the schema only. ImportRow then copies the page's rows, so the
                // rights columns set below change the copy and never the cache.
                dtForGrid = mDataSet.Tables[0].Clone();

                intStartPos = intRowsOfEachPage * (intCurPageNo - 1);
                // With zero records the page is 0, which gives a negative start. Start becomes 0,
                // end becomes -1, the loop does not run and the grid is empty.
                if (intStartPos < 0)
                {
                    intStartPos = 0;
                }
                intEndPos = intStartPos + intRowsOfEachPage - 1;
                if (intEndPos > intTotalRecords - 1)
                {
                    intEndPos = intTotalRecords - 1;
                }
                for (int i = intStartPos; i <= intEndPos; i++)
                {
                    dtForGrid.ImportRow(mDataSet.Tables[0].Rows[i]);
                }

                int intTmpEdit = 0;
                int intTmpDelete = 0;
                for (int i = 0; i < dtForGrid.Rows.Count; i++)
                {
                    intTmpEdit = 0;
                    intTmpDelete = 0;
                    // Throws if created_by is null or non-numeric, which aborts drawing the whole
                    // page through the catch.
                    int intTmpUser = int.Parse(dtForGrid.Rows[i]["created_by"].ToString());
                    // Admins get both rights. The creator gets each right that their flags grant.
                    // Other users get the same flags only when they may handle others' vouchers.
                    // Everyone else keeps 0 and 0.
                    if (MyClass.Var.gUser.IsAdmin == 1)
                    {
                        intTmpEdit = 1;
                        intTmpDelete = 1;
                    }
                    else if (intTmpUser == MyClass.Var.gUser.UserID)
                    {
                        if (MyClass.Var.gUser.InternalStockOutEdit == 1)
                        {
                            intTmpEdit = 1;
                        }
                        if (MyClass.Var.gUser.InternalStockOutDelete == 1)
                        {
                            intTmpDelete = 1;
                        }

                    }
                    else if (MyClass.Var.gUser.EditOtherVoucher == 1)
                    {
                        if (MyClass.Var.gUser.InternalStockOutEdit == 1)
                        {
                            intTmpEdit = 1;
                        }
                        if (MyClass.Var.gUser.InternalStockOutDelete == 1)
                        {
                            intTmpDelete = 1;
                        }
                    }

                    dtForGrid.Rows[i]["has_right_edit"] = intTmpEdit;
                    dtForGrid.Rows[i]["has_right_delete"] = intTmpDelete;
                }

                // The grid binds to the page copy's view, so the selection handler gets
                // DataRowView items from this table.
                grd.ItemsSource = dtForGrid.DefaultView;

                dtForGrid.Dispose();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        #endregion

    }
}
