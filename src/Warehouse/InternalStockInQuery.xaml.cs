/*
 * Lists internal stock-in vouchers in a WPF grid. LoadDataFromDB runs one MySQL query, built from
 * the filter controls, into the static mDataSet. ShowDataOfCurPage copies one page of that result
 * into a new table, sets per-row edit and delete flags for the current user, and binds it to grd.
 * Filter changes go back through RefreshGrid and the database, while the paging buttons and
 * page-size combo call ShowDataOfCurPage directly. Because mDataSet and the page counters are
 * static, every instance of this control shares them. Row icons, double-click and the add button
 * pass an operation type, and for existing rows a row_id, to MainWindow.OpenTab.
 */
using System;
using System.Linq;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using MySql.Data.MySqlClient;
using seltalor.MyClass;

namespace seltalor.Warehouse
{
    /// <summary>
    /// Interaction logic for InternalStockInQuery.xaml
    /// </summary>
    public partial class InternalStockInQuery : UserControl
    {
        /// <summary>
        /// Static query result that every page view is cut from. RemoveData edits it in place, so a
        /// delete shows without a new query.
        /// </summary>
        private static DataSet mDataSet = null;
        /// <summary>
        /// One-based page shown in the grid. ShowDataOfCurPage clamps it to the page count, which
        /// can leave it at 0 when there are no rows.
        /// </summary>
        private static int mintCurPageNo = 1;
        /// <summary>
        /// Page count worked out in ShowDataOfCurPage: rows divided by page size, rounded up.
        /// </summary>
        private static int mintTotalPageNo = 0;
        /// <summary>
        /// Page size last used by ShowDataOfCurPage. grd_LoadingRow uses it to number rows across
        /// pages.
        /// </summary>
        private static int mintRowsOfEachPage = 10;
        /// <summary>
        /// True while the constructor runs, so the combo and date handlers don't start a search
        /// while InitCtrls fills the controls.
        /// </summary>
        private bool mblnFirstTimeLoad = true;
        /// <summary>
        /// row_id of the selected grid row, or null when nothing is selected. Set by
        /// grd_SelectionChanged and read on double-click.
        /// </summary>
        private string mstrRowID;

        public InternalStockInQuery()
        {
            try
            {
                InitializeComponent();
                // Set before InitCtrls, because filling the combos and dates raises the
                // SelectionChanged handlers, and they return early while this is true.
                mblnFirstTimeLoad = true;
                Var.NeedRefreshInternalStockinQuery = false;
                MysqlClass.CloseCnn();
                InitCtrls();
                // Passes false so LoadDataFromDB neither closes the connection before nor after
                // the query. The finally block below closes it after Permission.
                RefreshGrid(false);
                Permission();
            }
            catch (Exception Err)
            {
                MessageBox.Show(Err.Message);
            }
            finally
            {
                // Cleared in finally so the filter handlers work even if set-up threw.
                mblnFirstTimeLoad = false;
                MysqlClass.CloseCnn();
            }
        }

        private void Permission()
        {
            // Administrators, and users with InternalStockInAdd, see the add button. Every other
            // user has it collapsed.
            if (Var.gUser.InternalStockInAdd == 1 || Var.gUser.IsAdmin == 1)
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
                UserClass.cboLoadEmployers(cboHandledBy, true);
                GoodsClass.cboLoadGoodsCategory(cboGoodsCategory, 1, true);
                // Moves the month by DefaultShowRecentMonthsForQuery, then AddDays(1 - Day) steps
                // back to day 1. For example, with the parameter at -2 and today being day 15, the
                // result is day 15 two months back, minus 14 days, which is the first of that
                // month.
                dateVoucherFrom.SelectedDate = DateTime.Now.AddMonths(Var.gSysParas.DefaultShowRecentMonthsForQuery).AddDays(1 - DateTime.Now.Day);
                dateVoucherTo.SelectedDate = DateTime.Now;
                SysFunction.cboLoadPaging(cboRowsOfEachPage, 0);
                WarehouseClass.cboLoadWarehouse(cboWarehouse, true);
            }
            catch (Exception Err)
            {
                MessageBox.Show(Err.Message);
            }
        }

        /// <summary>
        /// Reloads mDataSet from the database and redraws the page held in mintCurPageNo. That page
        /// is clamped if the new result is shorter. The flag is cleared so uc_Loaded won't reload
        /// again.
        /// </summary>
        public void RefreshGrid(bool blnNeedCloseCnn = true)
        {
            try
            {
                LoadDataFromDB(blnNeedCloseCnn);
                ShowDataOfCurPage(mintCurPageNo);
                Var.NeedRefreshInternalStockinQuery = false;
            }
            catch (Exception Err)
            {
                MessageBox.Show(Err.Message);
            }
        }

        /// <summary>
        /// Builds the voucher query from the filters and fills mDataSet table "query". Errors are
        /// shown as a message box and leave mDataSet empty.
        /// </summary>
        private void LoadDataFromDB(bool blnNeedCloseCnn = true)
        {
            string strSql;
            string strCondition = "";

            try
            {
                if (blnNeedCloseCnn)
                {
                    MysqlClass.CloseCnn();
                }

                // A new DataSet is created on each load, so rows removed by RemoveData or left
                // from an earlier query never carry over.
                if (mDataSet != null)
                {
                    mDataSet = null;
                }
                mDataSet = new DataSet();

                // DISTINCT collapses the repeats from joining one voucher to many stock_io lines,
                // since only internal_stockin and user columns are selected. The zero has_right
                // columns are placeholders that ShowDataOfCurPage fills per row. Because the
                // stock_io conditions sit in WHERE, a voucher with no matching stock_io line is
                // not returned.
                strSql = " select distinct internal_stockin.*, " +
                        " DATE_FORMAT(internal_stockin.voucher_date,'%Y-%m-%d') as voucher_date_new, " +
                        " DATE_FORMAT(internal_stockin.modified_datetime,'%Y-%m-%d %H:%i') as modified_datetime_new, " +
                        " 0 as has_right_edit,0 as has_right_delete, " +
                        " tbl_handled_by.fullname as handled_by_name, " +
                        " prepare_person.fullname as prepared_by_name,modify_person.fullname as modified_by_name, " +
                        " FORMAT(internal_stockin.total_qty," + Var.gSysParas.QtyDecimalPlaces + ") as total_qty_new " +
                        " from internal_stockin " + 
                        " left join user as tbl_handled_by on tbl_handled_by.user_id=internal_stockin.handled_by " +
                        " left join user as prepare_person on prepare_person.user_id=internal_stockin.created_by " +
                        " left join user as modify_person on modify_person.user_id=internal_stockin.modified_by " +
                        " left join stock_io on stock_io.voucher_id=internal_stockin.row_id " +
                        " left join goods on goods.goods_id=stock_io.goods_id " +
                        " left join brand on brand.brand_id=goods.brand_id " +
                        " where internal_stockin.owner_id=" + Var.gstrOwnerID + " and stock_io.voucher_type_id=" + 14.ToString();

                string strKeywords = txtKeywords.Text.Trim();
                if (strKeywords.Length > 0)
                {
                    // One parameter, @keywords, is matched against goods, brand, stock line and
                    // voucher text. Any single match keeps the voucher.
                    strCondition = " and (goods.goods_name like @keywords" +
                                " or brand.brand_name like @keywords" +
                                " or goods.goods_code like @keywords" +
                                " or goods.barcode like @keywords" +
                                " or goods.model like @keywords" +
                                " or goods.spec like @keywords" +
                                " or stock_io.remark like @keywords" +
                                " or internal_stockin.voucher_no like @keywords" +
                                " or internal_stockin.description like @keywords" +
                                ")";
                }

                if (cboGoodsCategory.SelectedValue != null && cboGoodsCategory.SelectedValue.ToString().Length > 0)
                {
                    // The returned string is appended right after "in", so it has to be a SQL
                    // list. An empty result leaves out the category filter.
                    string strCategoryIDAry = GoodsClass.GetAllCategoryID(cboGoodsCategory.SelectedValue.ToString(), 1);
                    if (strCategoryIDAry.Length > 0)
                    {
                        strCondition = strCondition + " and goods.category_id in " + strCategoryIDAry;
                    }
                }
                if (dateVoucherFrom.SelectedDate.HasValue)
                {
                    strCondition = strCondition + " and internal_stockin.voucher_date>=" + PblFunction.SngQuote(PblFunction.FormatDate(dateVoucherFrom.SelectedDate.Value));
                }
                if (dateVoucherTo.SelectedDate.HasValue)
                {
                    // Appends 23:59:59 to the end day, so vouchers timed later on that day still
                    // pass the upper bound.
                    strCondition = strCondition + " and internal_stockin.voucher_date<=" + PblFunction.SngQuote(PblFunction.FormatDate(dateVoucherTo.SelectedDate.Value) + " 23:59:59");
                }

                if (cboHandledBy.SelectedValue != null && cboHandledBy.SelectedValue.ToString().Length > 0)
                {
                    strCondition = strCondition + " and internal_stockin.handled_by=" + cboHandledBy.SelectedValue.ToString();
                }              

                if (cboWarehouse.SelectedValue != null && cboWarehouse.SelectedValue.ToString().Length > 0)
                {
                    strCondition = strCondition + " and stock_io.warehouse_id=" + cboWarehouse.SelectedValue.ToString();
                }              
               
                if (strCondition.Length > 0)
                {
                    strSql  = strSql + strCondition;
                }
                // Newest voucher date first. row_id breaks ties between vouchers of the same day.
                strSql  = strSql+ " order by internal_stockin.voucher_date desc, internal_stockin.row_id desc ";
                
                MySqlCommand cmd = new MySqlCommand(strSql, MysqlClass.Connection);
                if (strKeywords.Length > 0)
                {
                    // Wrapping the text in % makes each LIKE a substring match. For example,
                    // "bolt" matches "hex bolt M8".
                    cmd.Parameters.AddWithValue("@keywords", "%" + strKeywords + "%");
                }
                MySqlDataAdapter Adap = new MySql.Data.MySqlClient.MySqlDataAdapter(cmd);
                Adap.Fill(mDataSet, "query");
                SysFunction.SummaryAmount(mDataSet, "total_qty_new", txtTotalQty, false);
            }
            catch (Exception Err)
            {
                MessageBox.Show(Err.Message);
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
        /// Clears only the keyword and both dates, and does not search. Clearing the From date
        /// raises its handler, but with no dates set that handler doesn't search. The combos keep
        /// their values.
        /// </summary>
        private void ClearCtrls()
        {
            try
            {
                txtKeywords.Text = "";
                dateVoucherFrom.SelectedDate = null;
                dateVoucherTo.SelectedDate = null;
            }
            catch (Exception Err)
            {
                MessageBox.Show(Err.Message);
            }
        }

        private void grd_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            // Numbers rows across pages. For example, the first row of page 3 at 10 rows per page
            // gets 0 + 1 + 2 * 10 = 21.
            e.Row.Header = (e.Row.GetIndex() + 1 + (mintCurPageNo - 1) * mintRowsOfEachPage);
        }

        private void imgView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The icon's Tag holds the voucher row_id, which OpenTab receives as the record to
                // open.
                string strID = ((Image)(sender)).Tag.ToString();
                MainWindow mwd = (MainWindow)Window.GetWindow(this);
                mwd.OpenTab(sender, e, Mode.HandlerMsgID.MSG_OPEN_TAB_STOCKINTERNAL, Mode.OPType.VIEW, strID);
            }
            catch (Exception Err)
            {
                MessageBox.Show(Err.Message);
            }
        }

        private void imgEdit_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                string strID = ((Image)(sender)).Tag.ToString();
                MainWindow mwd = (MainWindow)Window.GetWindow(this);
                mwd.OpenTab(sender, e, Mode.HandlerMsgID.MSG_OPEN_TAB_STOCKINTERNAL, Mode.OPType.MODIFY, strID);
            }
            catch (Exception Err)
            {
                MessageBox.Show(Err.Message);
            }
        }

        /// <summary>
        /// Removes the first row in mDataSet whose row_id matches, so the list matches a successful
        /// delete without running the query again. An unknown id changes nothing.
        /// </summary>
        private void RemoveData(string strID)
        {
            try
            {
                for (int i = 0; i < mDataSet.Tables[0].Rows.Count; i++)
                {
                    if (mDataSet.Tables[0].Rows[i]["row_id"].ToString().Equals(strID) == true)
                    {
                        mDataSet.Tables[0].Rows.RemoveAt(i);
                        break;
                    }
                }
            }
            catch (Exception Err)
            {
                MessageBox.Show(Err.Message);
            }
        }

        private void imgDelete_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            string strVoucherNo = null;

            try
            {
                // Calls CloseCnn before the voucher-number lookup. The finally block calls it
                // again whatever the outcome.
                MysqlClass.CloseCnn();
                string strID = ((Image)(sender)).Tag.ToString();
                // The voucher number is read only to show in the confirmation prompt.
                strVoucherNo = MysqlClass.GetOneFieldValue("select voucher_no from internal_stockin where row_id=" + strID);
                if (MessageBox.Show(PblFunction.ReadTextFromLanguage("30293") + "\n" +
                        PblFunction.ReadTextFromLanguage("10405") + strVoucherNo, PblFunction.ReadTextFromLanguage("30021"), MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    // The local row is removed only when DeleteClass returns true. A failed or
                    // cancelled delete leaves the grid as it is.
                    if (DeleteClass.DeleteInternalStockIn(strID))
                    {
                        RemoveData(strID);
                        // Redraws the current page, which is clamped if it has emptied. For
                        // example, deleting the only row on page 3 of 21 rows at 10 per page
                        // leaves 2 pages, so page 2 is shown.
                        ShowDataOfCurPage(mintCurPageNo);
                        MessageBox.Show(PblFunction.ReadTextFromLanguage("30018"));
                    }
                }
            }
            catch (Exception Err)
            {
                MessageBox.Show(Err.Message);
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
            // When there are no rows, mintTotalPageNo is 0, and ShowDataOfCurPage raises the page
            // below 1 to 1.
            mintCurPageNo = mintTotalPageNo;
            ShowDataOfCurPage(mintCurPageNo);
        }

        private void btnPrevPage_Click(object sender, RoutedEventArgs e)
        {
            // Moves back one page only from page 2 or later. A page number below 1 (0 after an
            // empty result) is reset to 1 without redrawing.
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

        private void btnNextPage_Click(object sender, RoutedEventArgs e)
        {
            // On or past the last page, the number is pinned to the page count and nothing is
            // redrawn. Otherwise the next page is shown.
            if (mintCurPageNo >= mintTotalPageNo)
            {
                mintCurPageNo = mintTotalPageNo;
            }
            else
            {
                mintCurPageNo++;
                ShowDataOfCurPage(mintCurPageNo);
            }
        }

        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            RefreshGrid(true);
        }

        private void txtKeywords_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Enter raises the search button's Click event, so it runs the same
                // RefreshGrid(true) path as clicking.
                btnSearch.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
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
                MainWindow mwd = (MainWindow)Window.GetWindow(this);
                mwd.OpenTab(sender, e, Mode.HandlerMsgID.MSG_OPEN_TAB_STOCKINTERNAL, Mode.OPType.ADD);
            }
            catch (Exception Err)
            {
                MessageBox.Show(Err.Message);
            }
        }

        /// <summary>
        /// Returns true for administrators, or for users with InternalStockInEdit who either have
        /// EditOtherVoucher or created the voucher. Any other case, and any exception, returns
        /// false. The "not creator" message appears only when blnShowMsg is true.
        /// </summary>
        private bool HasRightModifyVoucher(string strID, bool blnShowMsg=true)
        {
            bool blnResult = false;
            try
            {
                if (Var.gUser.IsAdmin == 1)
                {
                    blnResult = true;
                }
                else if (Var.gUser.InternalStockInEdit == 1)
                {
                    if (Var.gUser.EditOtherVoucher == 1)
                    {
                        blnResult = true;
                    }
                    else
                    {
                        // Reads the creator from the database, not from the grid row. int.Parse
                        // throws if the value is not a number, and the catch then returns false.
                        if (int.Parse(MysqlClass.GetOneFieldValue("select created_by from internal_stockin where row_id=" + strID)) != Var.gUser.UserID)
                        {
                            if (blnShowMsg)
                            {
                                MessageBox.Show(PblFunction.ReadTextFromLanguage("30032"));
                            }
                            blnResult = false;
                        }
                        else
                        {
                            blnResult = true;
                        }
                    }
                }
            }
            catch (Exception Err)
            {
                MessageBox.Show(Err.Message);
            }
            return blnResult;
        }
        
        private void grd_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // A double-click with no selected row does nothing. mstrRowID comes from
                // grd_SelectionChanged.
                if (mstrRowID == null) { return; }
                MainWindow mwd = (MainWindow)Window.GetWindow(this);
                // Opens the voucher for editing when the user may modify it, and read-only
                // otherwise. Passing false means a denied user gets the view with no message.
                if (HasRightModifyVoucher(mstrRowID,false))
                {
                    mwd.OpenTab(sender, e, Mode.HandlerMsgID.MSG_OPEN_TAB_STOCKINTERNAL, Mode.OPType.MODIFY, mstrRowID);
                }
                else
                {
                    mwd.OpenTab(sender, e, Mode.HandlerMsgID.MSG_OPEN_TAB_STOCKINTERNAL, Mode.OPType.VIEW, mstrRowID);
                }

            }
            catch (Exception Err)
            {
                MessageBox.Show(Err.Message);
            }
        }

        private void grd_MouseLeave(object sender, MouseEventArgs e)
        {
            Var.SmallTooltip.IsOpen = false;
        }

        private void cboGoodsCategory_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (mblnFirstTimeLoad) { return; }
            // Selection changes re-run the search through the button's Click event, except during
            // the constructor.
            btnSearch.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
        }

        private void dateVoucherFrom_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            if (mblnFirstTimeLoad) { return; }
            // Searches only when both dates are set and To is not before From. Any other change,
            // including clearing a date, waits for an explicit search.
            if (dateVoucherFrom.SelectedDate.HasValue && dateVoucherTo.SelectedDate.HasValue && dateVoucherTo.SelectedDate >= dateVoucherFrom.SelectedDate)
            {
                btnSearch.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
            }
        }   

        private void cboWarehouse_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (mblnFirstTimeLoad) { return; }
            btnSearch.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
        }

        private void uc_Loaded(object sender, RoutedEventArgs e)
        {
            // Reloads on each Loaded event only when NeedRefreshInternalStockinQuery is true.
            // RefreshGrid and the constructor set it to false.
            if (Var.NeedRefreshInternalStockinQuery)
            {
                RefreshGrid(true);
            }
        }

        private void cboHandledBy_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (mblnFirstTimeLoad) { return; }
            btnSearch.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
        }        

        private void grd_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                Var.SmallTooltip.IsOpen = false;
                if (grd.SelectedItem != null)
                {
                    // grd is bound to a DataView, so each item is a DataRowView and row_id is read
                    // from its underlying row.
                    DataRowView drv = (DataRowView)grd.SelectedItem;
                    mstrRowID = drv.Row["row_id"].ToString();
                }
                else
                {
                    mstrRowID = null;
                }          
            }
            catch (Exception Err)
            {
                MessageBox.Show(Err.Message);
            }
        }

        private void mnuitemCopyCell_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                e.Handled = true;
                Var.SmallTooltip.IsOpen = false;
                DataGridCellInfo c = grd.CurrentCell;

                // Does nothing when no current cell is set. The column at display index 0 is
                // skipped. Other cells are read as TextBlock text, and empty text is not copied.
                if (c.Column == null) { return; }
                FrameworkElement element = c.Column.GetCellContent(c.Item);
                if (c.Column.DisplayIndex != 0)
                {
                    string s = ((TextBlock)element).Text;
                    if (s.Length > 0)
                    {
                        SysFunction.CopyAndShowTooltip(s);
                    }
                }
            }
            catch (Exception Err)
            {
                MessageBox.Show(Err.Message);
            }
        }

        private void cboRowsOfEachPage_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Skips the redraw when no query has filled mDataSet yet. Otherwise a new page size
            // restarts at page 1.
            if (mDataSet == null) { return; }
            mintCurPageNo = 1;
            ShowDataOfCurPage(mintCurPageNo);
        }

        /// <summary>
        /// Recomputes the page count, clamps the requested page, sets the paging buttons, then
        /// copies that slice of mDataSet into a new table with permission flags. Only this copy is
        /// bound to the grid, so the flags never reach mDataSet.
        /// </summary>
        private void ShowDataOfCurPage(int intCurPageNo)
        {
            try
            {
                int intRecordCount;
                int intStart;
                int intEnd;
                int intRowsOfEachPage;
                int i;

                if (cboRowsOfEachPage.SelectedItem == null)
                {
                    // With no page-size selection, 12 rows per page are used. Otherwise the value
                    // comes from the selected item's rows_of_show column.
                    intRowsOfEachPage = 12;
                }
                else
                {
                    intRowsOfEachPage = int.Parse(((DataRowView)cboRowsOfEachPage.SelectedItem)["rows_of_show"].ToString());
                }
                mintRowsOfEachPage = intRowsOfEachPage;

                intRecordCount = mDataSet.Tables[0].Rows.Count;
                txtTotalRecords.Text = Convert.ToString(intRecordCount);
                // Integer division plus one more page for any remainder. For example, 23 rows at
                // 10 per page gives 2 + 1 = 3 pages.
                mintTotalPageNo = intRecordCount / intRowsOfEachPage;
                if (intRecordCount % intRowsOfEachPage > 0) { mintTotalPageNo++; }

                // A page below 1 becomes 1, and a page above the count becomes the count. With no
                // rows the count is 0, so a request for page 1 or more ends as page 0 and the
                // label reads "0 / 0".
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

                //disable button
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
                else if (intCurPageNo > 1 && intCurPageNo < mintTotalPageNo)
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

                System.Data.DataTable dt = new DataTable();
                // Clone copies only the schema. ImportRow then copies the page's rows, so later
                // changes to dt leave mDataSet untouched.
                dt = mDataSet.Tables[0].Clone();
                // For page 3 of 23 rows at 10 per page, start is 20 and end 29 is cut to 22,
                // giving 3 rows. Page 0 gives start -10, which becomes 0, and with no rows the end
                // is -1, so nothing is copied.
                intStart = intRowsOfEachPage * (intCurPageNo - 1);
                if (intStart < 0) { intStart = 0; }
                intEnd = intStart + intRowsOfEachPage - 1;
                if (intEnd > intRecordCount - 1) { intEnd = intRecordCount - 1; }
                for (i = intStart; i <= intEnd; i++)
                {
                    dt.ImportRow(mDataSet.Tables[0].Rows[i]);
                }

                for (i = 0; i < dt.Rows.Count; i++)
                {
                    int intRightEdit = 0;
                    int intRightDelete = 0;
                    // created_by is parsed with int.Parse, so a value that is not a number throws
                    // and aborts the whole redraw.
                    int intCreatedBy = int.Parse(dt.Rows[i]["created_by"].ToString());
                    // Administrators get both rights. The creator, or any user with
                    // EditOtherVoucher, gets edit and delete only from InternalStockInEdit and
                    // InternalStockInDelete. Everyone else keeps 0 for both.
                    if (Var.gUser.IsAdmin == 1)
                    {
                        intRightEdit = 1;
                        intRightDelete = 1;
                    }
                    else if (intCreatedBy == Var.gUser.UserID)
                    {
                        if (Var.gUser.InternalStockInEdit == 1) { intRightEdit = 1; }
                        if (Var.gUser.InternalStockInDelete == 1) { intRightDelete = 1; }
                    }
                    else if (Var.gUser.EditOtherVoucher == 1)
                    {
                        if (Var.gUser.InternalStockInEdit == 1) { intRightEdit = 1; }
                        if (Var.gUser.InternalStockInDelete == 1) { intRightDelete = 1; }
                    }
                    dt.Rows[i]["has_right_edit"] = intRightEdit;
                    dt.Rows[i]["has_right_delete"] = intRightDelete;
                }

                grd.ItemsSource = dt.DefaultView;
                dt.Dispose();
            }
            catch (Exception Err)
            {
                MessageBox.Show(Err.Message);
            }
        }
    }
}
