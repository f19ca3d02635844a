/*
 * Lists stock count vouchers in a paged grid, filtered by keywords, goods category, voucher date
 * range and warehouse. LoadDataFromDB builds a MySQL query from the filter controls and fills a
 * DataSet kept in a static field. ShowDataOfCurPage then copies one page of that table into a new
 * DataTable, sets per-row edit and delete flags from the current user's rights, and binds it to
 * the grid. RefreshGrid runs those two steps in that order, and the search button, the Enter key
 * and the filter controls all reach it through the search button's click event. View, edit, add
 * and delete open tabs on the MainWindow or call DeleteClass, and a delete removes the row from
 * the cached table instead of querying again.
 */
using MySql.Data.MySqlClient;
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using seltalor.MyClass;

namespace seltalor.Warehouse
{
    public partial class StockCountQuery : UserControl
    {
        /// <summary>
        /// Row id of the grid's selected item, set in grd_SelectionChanged and null when nothing is
        /// selected; grd_MouseDoubleClick does nothing while it is null.
        /// </summary>
        private string mstrRowID;
        /// <summary>
        /// True while the constructor runs, so the selection-change handlers fired when InitCtrls
        /// fills the combos and date pickers return without starting a search; the constructor's
        /// finally block clears it.
        /// </summary>
        private bool mblnFirstTimeLoad = true;

        /// <summary>
        /// Static, so every instance of this control shares one result set; its first table, read
        /// as Tables[0], is the unfiltered source that ShowDataOfCurPage pages through and
        /// RemoveData edits.
        /// </summary>
        private static DataSet mDataSet = null;
        /// <summary>
        /// Current page (1-based), total pages and page size are also static; ShowDataOfCurPage
        /// recomputes and clamps them on every call, and grd_LoadingRow reads them to number rows.
        /// </summary>
        private static int mintCurPageNo = 1;
        private static int mintTotalPageNo = 0;
        private static int mintRowsOfEachPage = 10;

        /// <summary>
        /// Steps run in order: the refresh flag is cleared, the shared connection closed, filter
        /// controls filled with defaults, then the grid loaded with RefreshGrid(false) so
        /// LoadDataFromDB leaves the connection alone and the finally block closes it instead.
        /// Exceptions are shown in a message box and not thrown out of the constructor.
        /// </summary>
        public StockCountQuery()
        {
            try
            {
                InitializeComponent();
                mblnFirstTimeLoad = true;
                Var.NeedRefreshStockCountQuery = false;
                MysqlClass.CloseCnn();
                InitCtrls();
                RefreshGrid(false);
                Permission();
            }
            catch (System.Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
            finally
            {
                mblnFirstTimeLoad = false;
                MysqlClass.CloseCnn();
            }
        }

        /// <summary>
        /// The add button is shown only to admins or users with the stock count add right; grid
        /// column 5 is chosen by position and shown only to admins or users with the cost right, so
        /// reordering the grid's columns changes which column this hides.
        /// </summary>
        private void Permission()
        {
            if (Var.gUser.StockCountAdd == 1 || Var.gUser.IsAdmin == 1)
            {
                btnAddNew.Visibility = Visibility.Visible;
            }
            else
            {
                btnAddNew.Visibility = Visibility.Collapsed;
            }

            if (Var.gUser.ViewCost == 1 || Var.gUser.IsAdmin == 1)
            {
                grd.Columns[5].Visibility = Visibility.Visible;
            }
            else
            {
                grd.Columns[5].Visibility = Visibility.Collapsed;
            }

        }

        /// <summary>
        /// Fills the filter controls with their starting choices; the selection events this raises
        /// are ignored because mblnFirstTimeLoad is still true.
        /// </summary>
        private void InitCtrls()
        {
            try
            {
                //可以录入商品的类别
                GoodsClass.cboLoadGoodsCategory(cboGoodsCategory, 1, true);
                // AddMonths shifts by the system parameter, then AddDays(1 - Day) moves to the
                // first of that month; for example, on day 15 with a parameter of -2 this gives
                // day 15 two months back, then AddDays(-14) lands on the 1st.
                this.dateVoucherFrom.SelectedDate = DateTime.Now.AddMonths(Var.gSysParas.DefaultShowRecentMonthsForQuery).AddDays(1 - DateTime.Now.Day); ;
                this.dateVoucherTo.SelectedDate = DateTime.Now;
                // ShowDataOfCurPage reads the page size from the "rows_of_show" column of the item
                // selected in this combo.
                SysFunction.cboLoadPaging(this.cboRowsOfEachPage, 0);
                WarehouseClass.cboLoadWarehouse(cboWarehouse, true);
            }
            catch (System.Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }

        /// <summary>
        /// Reloads from the database and then redraws the page held in mintCurPageNo, which
        /// ShowDataOfCurPage clamps to the new page count. blnNeedCloseCnn is passed on to
        /// LoadDataFromDB; false leaves closing the connection to the caller.
        /// </summary>
        public void RefreshGrid(bool blnNeedCloseCnn = true)
        {
            try
            {
                LoadDataFromDB(blnNeedCloseCnn);
                ShowDataOfCurPage(mintCurPageNo);
                Var.NeedRefreshStockCountQuery = false;
            }
            catch (System.Exception exp)
            {
                MessageBox.Show(exp.Message);
            }

        }

        //給UI提供資訊：有多少筆數，每一筆的記錄等，所以是被動的動作
        private void LoadDataFromDB(bool blnNeedCloseCnn = true)
        {
            string strCommandText;
            string strWhere = "";
            try
            {
                if (blnNeedCloseCnn)
                {
                    MysqlClass.CloseCnn();
                }
                if (mDataSet != null)
                {
                    mDataSet = null;
                }
                // A new DataSet on every call means Fill creates a fresh "query" table instead of
                // adding rows to the previous result.
                mDataSet = new DataSet();

                // stock_io, goods and brand are joined so the keyword and category filters can
                // match goods inside a voucher, and distinct keeps a voucher with several matching
                // lines as one row. has_right_edit and has_right_delete are placeholder columns
                // set to 0 here and filled per page by ShowDataOfCurPage. The decimal places from
                // the system parameters go into MySQL FORMAT, so total_qty_new and
                // total_amount_new come back as formatted strings. The where clause limits rows to
                // the current owner and to stock_io rows with voucher type id 31.
                strCommandText = "select distinct stock_count.*, " +
                        " warehouse.warehouse_name, " +
                        " DATE_FORMAT(stock_count.voucher_date,'%Y-%m-%d %H:%i') as voucher_date_new,DATE_FORMAT(stock_count.modified_datetime,'%Y-%m-%d %H:%i') as modified_datetime_new, " +
                        " 0 as has_right_edit,0 as has_right_delete, " +
                        " prepare_person.fullname as prepared_by_name," +
                        " modify_person.fullname as modified_by_name, " +
                        " FORMAT(stock_count.total_qty," + Var.gSysParas.QtyDecimalPlaces + ") as total_qty_new, " +
                        " FORMAT(stock_count.total_amount," + Var.gSysParas.AmountDecimalPlaces + ") as total_amount_new " +
                        " from stock_count " +
                        " left join user as prepare_person on prepare_person.user_id=stock_count.created_by " +
                        " left join user as modify_person on modify_person.user_id=stock_count.modified_by " +
                        " left join stock_io on stock_io.voucher_id=stock_count.row_id " +
                        " left join goods on goods.goods_id=stock_io.goods_id " +
                        " left join brand on brand.brand_id=goods.brand_id " +
                        " left join warehouse on warehouse.warehouse_id=stock_count.warehouse_id " +
                        " where stock_count.owner_id=" + Var.gstrOwnerID + " and stock_io.voucher_type_id=" + "31";


                // A single keyword is matched against nine columns joined by "or"; the surrounding
                // parentheses keep those "or" terms from overriding the "and" conditions before
                // and after them.
                string strKeywords = txtKeywords.Text.Trim();
                if (strKeywords.Length > 0)
                {
                    strWhere = " and (goods.goods_name like " + PblFunction.SqlLike(strKeywords) +
                        " or brand.brand_name like " + PblFunction.SqlLike(strKeywords) +
                        " or goods.goods_code like " + PblFunction.SqlLike(strKeywords) +
                        " or goods.barcode like " + PblFunction.SqlLike(strKeywords) +
                        " or goods.model like " + PblFunction.SqlLike(strKeywords) +
                        " or goods.spec like " + PblFunction.SqlLike(strKeywords) +
                        " or stock_io.remark like " + PblFunction.SqlLike(strKeywords) +
                        " or stock_count.voucher_no like " + PblFunction.SqlLike(strKeywords) +
                        " or stock_count.description like " + PblFunction.SqlLike(strKeywords) +
                        ")";
                }

                // The string from GetAllCategoryID is appended right after "in", so it has to be a
                // SQL value list; when it is empty no category filter is added.
                if (cboGoodsCategory.SelectedValue != null && cboGoodsCategory.SelectedValue.ToString().Length > 0)
                {
                    string allGoodCategory = GoodsClass.GetAllCategoryID(cboGoodsCategory.SelectedValue.ToString(), 1);
                    if (allGoodCategory.Length > 0)
                    {
                        strWhere += " and goods.category_id in " + allGoodCategory;
                    }
                }

                if (this.dateVoucherFrom.SelectedDate != null)
                {
                    strWhere += " and stock_count.voucher_date>=" + PblFunction.SngQuote(PblFunction.FormatDate(dateVoucherFrom.SelectedDate.Value));
                }

                if (this.dateVoucherTo.SelectedDate != null)
                {
                    // Appending 23:59:59 makes the end date inclusive for the whole day, so a
                    // voucher dated 18:30 on the To date still matches.
                    strWhere += " and stock_count.voucher_date<=" + PblFunction.SngQuote(PblFunction.FormatDate(dateVoucherTo.SelectedDate.Value) + " 23:59:59");
                }

                if (cboWarehouse.SelectedValue != null && cboWarehouse.SelectedValue.ToString().Length > 0)
                {
                    // Only applied when a warehouse is selected; an empty selected value adds no
                    // condition.
                    strWhere += " and stock_count.warehouse_id=" + cboWarehouse.SelectedValue.ToString();
                }

                if (strWhere.Length > 0)
                {
                    strCommandText = strCommandText + strWhere;
                }

                // Newest voucher date first, with row_id descending to order vouchers that share a
                // date, so the same filter gives the same row order and pages stay consistent
                // across reloads.
                strCommandText = strCommandText + " order by stock_count.voucher_date desc, stock_count.row_id desc ";

                // Runs on the shared MysqlClass.Connection; whether it is closed afterwards
                // depends on blnNeedCloseCnn in the finally block.
                MySqlDataAdapter da = new MySqlDataAdapter(
                    new MySqlCommand(
                        strCommandText,
                        MysqlClass.Connection
                    )
                );

                // Other methods reach this table as Tables[0], not by the "query" name.
                da.Fill(mDataSet, "query");

                // The whole result set is passed, not just the current page, so these text boxes
                // cover every matching voucher.
                SysFunction.SummaryAmount(mDataSet, "total_amount_new", txtTotalAmount, true);
                SysFunction.SummaryAmount(mDataSet, "total_qty_new", txtTotalQty, true);

            }
            catch (System.Exception exp)
            {
                // Errors are shown here and not rethrown, so RefreshGrid still goes on to
                // ShowDataOfCurPage.
                MessageBox.Show(exp.Message);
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
        /// Only the keyword and both dates are cleared; category and warehouse keep their
        /// selection, and no search runs until the user starts one.
        /// </summary>
        private void ClearCtrls()
        {
            try
            {
                this.txtKeywords.Text = "";
                this.dateVoucherFrom.SelectedDate = null;
                this.dateVoucherTo.SelectedDate = null;
            }
            catch (System.Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }


        /// <summary>
        /// Row headers continue across pages: on page 3 with 10 rows per page, the first row (index
        /// 0) shows 0 + 1 + 2 * 10 = 21.
        /// </summary>
        private void grd_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            //set row header number to line up with each row, because of the paging
            e.Row.Header = e.Row.GetIndex() + 1 + (mintCurPageNo - 1) * mintRowsOfEachPage;
        }


        /// <summary>
        /// The clicked image's Tag is read as the voucher id and passed to the tab opened in VIEW
        /// mode.
        /// </summary>
        private void imgView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                string strVoucherID = ((Image)sender).Tag.ToString();
                MainWindow childWindow = (MainWindow)Window.GetWindow(this);
                childWindow.OpenTab(sender, e,
                    Mode.HandlerMsgID.MSG_OPEN_TAB_STOCKCOUNT, Mode.OPType.VIEW, strVoucherID);
            }
            catch (System.Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }

        /// <summary>
        /// Opens the voucher in MODIFY mode; unlike the double-click path, this handler does not
        /// call HasRightModifyVoucher.
        /// </summary>
        private void imgEdit_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                string strVoucherID = ((Image)sender).Tag.ToString();
                MainWindow childWindow = (MainWindow)Window.GetWindow(this);
                childWindow.OpenTab(sender, e,
                    Mode.HandlerMsgID.MSG_OPEN_TAB_STOCKCOUNT, Mode.OPType.MODIFY, strVoucherID);
            }
            catch (System.Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }

        /// <summary>
        /// Searches the cached table linearly by row_id and removes the first match, then stops,
        /// because removing a row shifts the indices of every later row.
        /// </summary>
        private void RemoveData(string strID)
        {
            try
            {
                //从mDataSet刪除一行
                for (int i = 0; i < mDataSet.Tables[0].Rows.Count; i++)
                {
                    if (mDataSet.Tables[0].Rows[i]["row_id"].ToString().Equals(strID))
                    {
                        mDataSet.Tables[0].Rows.RemoveAt(i);
                        break;
                    }
                }
            }
            catch (System.Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }
        /// <summary>
        /// The voucher number is fetched only to show it in the confirmation message, whose texts
        /// come from the language file. After a successful delete, the row is dropped from the
        /// cached table and the current page is redrawn without querying again. ShowDataOfCurPage
        /// clamps the page, so with 11 rows and 10 per page, deleting the only row on page 2 leaves
        /// 10 rows and shows page 1.
        /// </summary>
        private void imgDelete_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            string strVoucherNo = null;
            try
            {
                MysqlClass.CloseCnn();
                string strVoucherID = ((Image)sender).Tag.ToString();
                strVoucherNo = MysqlClass.GetOneFieldValue("select voucher_no from stock_count where row_id=" + strVoucherID);
                string s = PblFunction.ReadTextFromLanguage("30021");
                if (MessageBox.Show(
                    PblFunction.ReadTextFromLanguage("30293") +
                    "\n" +
                    PblFunction.ReadTextFromLanguage("10405") +
                    strVoucherNo, s,
                    MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    if (DeleteClass.DeleteStockCount(strVoucherID))
                    {
                        // Flags the goods view for reloading the next time it checks
                        // Var.NeedRefreshGoods_Goods.
                        Var.NeedRefreshGoods_Goods = true;
                        RemoveData(strVoucherID);
                        ShowDataOfCurPage(mintCurPageNo);
                        string strRefID = PblFunction.ReadTextFromLanguage("30018");
                        MessageBox.Show(strRefID);
                    }
                }

            }
            catch (System.Exception exp)
            {
                MessageBox.Show(exp.Message);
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
            // When the result is empty, mintTotalPageNo is 0; ShowDataOfCurPage raises a page
            // below 1 back to 1 and then clamps it to the page count.
            mintCurPageNo = mintTotalPageNo;
            ShowDataOfCurPage(mintCurPageNo);
        }

        /// <summary>
        /// Only steps back from pages above 1; a stray value below 1 is reset to 1 without
        /// redrawing.
        /// </summary>
        private void btnPrevPage_Click(object sender, RoutedEventArgs e)
        {
            if (mintCurPageNo > 1)
            {
                mintCurPageNo = mintCurPageNo - 1;
                ShowDataOfCurPage(mintCurPageNo);
            }
            else
            {
                if (mintCurPageNo < 1)
                {
                    mintCurPageNo = 1;
                }
            }
        }

        /// <summary>
        /// At or past the last page, the page number is pinned to the last page and nothing is
        /// redrawn.
        /// </summary>
        private void btnNextPage_Click(object sender, RoutedEventArgs e)
        {
            if (mintCurPageNo >= mintTotalPageNo)
            {
                mintCurPageNo = mintTotalPageNo;
                return;
            }
            ++mintCurPageNo;
            ShowDataOfCurPage(mintCurPageNo);
        }

        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            RefreshGrid();
        }

        private void imgShip_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

        }

        /// <summary>
        /// Enter raises the search button's click, so it goes through the same btnSearch_Click path
        /// as a mouse click.
        /// </summary>
        private void txtKeywords_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
        }

        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            ClearCtrls();
        }

        /// <summary>
        /// ADD mode is opened without a voucher id.
        /// </summary>
        private void btnAddNew_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MainWindow childWindow = (MainWindow)Window.GetWindow(this);
                childWindow.OpenTab(sender, e,
                    Mode.HandlerMsgID.MSG_OPEN_TAB_STOCKCOUNT, Mode.OPType.ADD);
            }
            catch (System.Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }

        /// <summary>
        /// Admins may always modify. Other users need the stock count edit right; with the
        /// edit-others right they may change any voucher, otherwise only vouchers whose created_by
        /// matches their user id. A user without the edit right gets false with no message. If the
        /// created_by lookup does not parse as an int, int.Parse throws, the message is shown even
        /// when blnShowMsg is false, and false is returned.
        /// </summary>
        private bool HasRightModifyVoucher(string strID, bool blnShowMsg = true)
        {
            bool result = false;
            try
            {
                if (Var.gUser.IsAdmin == 1)
                {
                    result = true;
                }
                else
                {
                    if (Var.gUser.StockCountEdit == 1)
                    {
                        if (Var.gUser.EditOtherVoucher == 1)
                        {
                            result = true;
                        }
                        else
                        {
                            if (int.Parse(MysqlClass.GetOneFieldValue("select created_by from stock_count where row_id=" + strID)) != Var.gUser.UserID)
                            {
                                if (blnShowMsg)
                                {
                                    MessageBox.Show(PblFunction.ReadTextFromLanguage("30032"));
                                }
                                result = false;
                            }
                            else
                            {
                                result = true;
                            }
                        }
                    }
                }
            }
            catch (System.Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
            return result;
        }

        /// <summary>
        /// The rights check runs silently (blnShowMsg false), so a user without rights gets the
        /// read-only VIEW tab and no refusal message.
        /// </summary>
        private void grd_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (mstrRowID == null)
                {
                    return;
                }

                MainWindow childWindow = (MainWindow)Window.GetWindow(this);
                if (HasRightModifyVoucher(mstrRowID, false))
                {
                    childWindow.OpenTab(sender, e, Mode.HandlerMsgID.MSG_OPEN_TAB_STOCKCOUNT, Mode.OPType.MODIFY, mstrRowID);
                }
                else
                {
                    childWindow.OpenTab(sender, e, Mode.HandlerMsgID.MSG_OPEN_TAB_STOCKCOUNT, Mode.OPType.VIEW, mstrRowID);
                }
            }
            catch (System.Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }

        private void grd_MouseLeave(object sender, MouseEventArgs e)
        {
            Var.SmallTooltip.IsOpen = false;
        }

        /// <summary>
        /// Ignored during construction; afterwards any category change re-runs the search at once.
        /// </summary>
        private void cboGoodsCategory_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (mblnFirstTimeLoad)
            {
                return;
            }
            btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }

        /// <summary>
        /// Searches only when both dates are set and the range is not reversed, so clearing a date
        /// or picking a From date later than To does not reload.
        /// </summary>
        private void dateVoucherFrom_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            if (mblnFirstTimeLoad)
            {
                return;
            }
            if (dateVoucherFrom.SelectedDate != null
                                        && dateVoucherTo.SelectedDate != null
                        && dateVoucherTo.SelectedDate >= dateVoucherFrom.SelectedDate)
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

        /// <summary>
        /// Reloads only when Var.NeedRefreshStockCountQuery has been set since the last refresh;
        /// RefreshGrid clears it again.
        /// </summary>
        private void uc_Loaded(object sender, RoutedEventArgs e)
        {
            if (Var.NeedRefreshStockCountQuery)
            {
                RefreshGrid();
            }
        }

        /// <summary>
        /// The tooltip is closed first so a copy tooltip from an earlier row does not stay open
        /// over the new selection.
        /// </summary>
        private void grd_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                Var.SmallTooltip.IsOpen = false;
                if (grd.SelectedItem != null)
                {
                    DataRowView iteSelected = (DataRowView)grd.SelectedItem;
                    mstrRowID = iteSelected.Row["row_id"].ToString();
                }
                else
                {
                    mstrRowID = null;
                }

            }
            catch (System.Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }

        /// <summary>
        /// Copies the text of the current cell, not the whole row. The row-number column at display
        /// index 0 is skipped, and the content is cast to TextBlock, so a column whose content is
        /// not a TextBlock throws and ends in the message box. Handled is set so the click does not
        /// bubble further.
        /// </summary>
        private void mnuitemCopyCell_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                e.Handled = true;
                Var.SmallTooltip.IsOpen = false;

                DataGridCellInfo dataGridCellInfo = grd.CurrentCell;
                if (dataGridCellInfo.Column == null)
                {
                    return;
                }
                var cont = dataGridCellInfo.Column.GetCellContent(dataGridCellInfo.Item);
                if (dataGridCellInfo.Column.DisplayIndex == 0)
                {
                    return;
                }
                string info = ((TextBlock)dataGridCellInfo.Column.GetCellContent(dataGridCellInfo.Item)).Text;
                if (info.Length > 0)
                {
                    SysFunction.CopyAndShowTooltip(info);
                }

            }
            catch (System.Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }

        /// <summary>
        /// mDataSet is null only before any instance has loaded data; after that, a new page size
        /// always restarts at page 1.
        /// </summary>
        private void cboRowsOfEachPage_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (mDataSet == null)
            {
                return;
            }
            mintCurPageNo = 1;
            ShowDataOfCurPage(mintCurPageNo);
        }

        /// <summary>
        /// Falls back to 12 rows per page when no page size is selected. The page count is the
        /// ceiling of records divided by page size: 25 records at 10 per page gives 25 / 10 = 2,
        /// and the remainder 5 adds one page, making 3.
        /// </summary>
        private void ShowDataOfCurPage(int intCurPageNo)
        {
            try
            {
                int intStart;
                int intEnd;
                int intRecordCount;

                int intRowsOfEachPage;
                if (cboRowsOfEachPage.SelectedItem == null)
                {
                    intRowsOfEachPage = 12;
                }
                else
                {
                    intRowsOfEachPage = int.Parse(((DataRowView)cboRowsOfEachPage.SelectedItem)["rows_of_show"].ToString());
                }
                mintRowsOfEachPage = intRowsOfEachPage;
                intRecordCount = mDataSet.Tables[0].Rows.Count;
                txtTotalRecords.Text = Convert.ToString(intRecordCount);
                mintTotalPageNo = intRecordCount / intRowsOfEachPage;

                if ((intRecordCount % intRowsOfEachPage) > 0)
                {
                    mintTotalPageNo++;
                }

                // With no records the page count is 0, so page 1 is clamped to 0 and "0 / 0" is
                // shown; intStart then becomes negative and is reset to 0, intEnd is clamped to
                // -1, and the copy loop adds no rows.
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

                // Hidden, not Collapsed, keeps the space of the paging buttons so the layout does
                // not shift between pages.
                if (mintTotalPageNo <= 1)
                {
                    btnFirstPage.Visibility = Visibility.Hidden;
                    btnNextPage.Visibility = Visibility.Hidden;
                    btnPrevPage.Visibility = Visibility.Hidden;
                    btnLastPage.Visibility = Visibility.Hidden;
                }
                else if (intCurPageNo == 1)
                {
                    btnFirstPage.Visibility = Visibility.Hidden;
                    btnPrevPage.Visibility = Visibility.Hidden;
                    btnNextPage.Visibility = Visibility.Visible;
                    btnLastPage.Visibility = Visibility.Visible;
                }
                else if ((intCurPageNo > 1) && (intCurPageNo < mintTotalPageNo))
                {
                    btnFirstPage.Visibility = Visibility.Visible;
                    btnPrevPage.Visibility = Visibility.Visible;
                    btnNextPage.Visibility = Visibility.Visible;
                    btnLastPage.Visibility = Visibility.Visible;
                }
                else
                {
                    btnFirstPage.Visibility = Visibility.Visible;
                    btnPrevPage.Visibility = Visibility.Visible;
                    btnNextPage.Visibility = Visibility.Hidden;
                    btnLastPage.Visibility = Visibility.Hidden;
                }

                // Clone copies only the schema; the rows are copied in with ImportRow, so the
                // rights flags written below change this page copy and not the cached table.
                DataTable dtUse = new DataTable();
                dtUse = mDataSet.Tables[0].Clone();
                // For page 3 at 10 rows per page with 25 records, intStart is 20 and intEnd is 29,
                // clamped to 24, so five rows are copied.
                intStart = intRowsOfEachPage * (intCurPageNo - 1);

                if (intStart < 0)
                {
                    intStart = 0;
                }
                intEnd = intStart + intRowsOfEachPage - 1;

                if (intEnd > intRecordCount - 1)
                {
                    intEnd = intRecordCount - 1;
                }

                for (int i = intStart; i <= intEnd; i++)
                {
                    dtUse.ImportRow(mDataSet.Tables[0].Rows[i]);
                }

                //has_right
                for (int i = 0; i < dtUse.Rows.Count; i++)
                {
                    int intRightEdit = 0;
                    int intRightDelete = 0;
                    int intVoucherUserID = int.Parse(dtUse.Rows[i]["created_by"].ToString());
                    if (Var.gUser.IsAdmin == 1)
                    {
                        intRightEdit = 1;
                        intRightDelete = 1;
                    }
                    else
                    {
                        if (intVoucherUserID == Var.gUser.UserID)
                        {
                            if (Var.gUser.StockCountEdit == 1)
                            {
                                intRightEdit = 1;
                            }
                            if (Var.gUser.StockCountDelete == 1)
                            {
                                intRightDelete = 1;
                            }
                        }
                        else
                        {
                            if (Var.gUser.EditOtherVoucher == 1)
                            {
                                if (Var.gUser.StockCountEdit == 1)
                                {
                                    intRightEdit = 1;
                                }
                                if (Var.gUser.StockCountDelete == 1)
                                {
                                    intRightDelete = 1;
                                }
                            }
                        }
                    }
                    dtUse.Rows[i]["has_right_edit"] = intRightEdit;
                    dtUse.Rows[i]["has_right_delete"] = intRightDelete;
                }

                // The grid shows only the current page; paging and row numbers are handled here
                // and in grd_LoadingRow, not by the grid.
                grd.ItemsSource = dtUse.DefaultView;
                dtUse.Dispose();
            }
            catch (System.Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }
    }
}
