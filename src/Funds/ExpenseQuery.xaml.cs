/*
 * Lists the current owner's expense vouchers in a paged WPF grid and lets the user view, edit, add
 * or delete them. LoadDataFromDB runs one MySQL query, built from the keyword, category and date
 * filters, into mDataSet. ShowDataOfCurPage then copies one page of that result into a new table,
 * sets each row's edit and delete flags from the logged-in user's rights, and binds the table to
 * grd. The paging buttons and the page-size combo only re-page the loaded rows, while Search and
 * delete reload them. The data set and page counters are static, so every instance of this control
 * shares them.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MySql.Data.MySqlClient;
using seltalor.MyClass;

namespace seltalor.Funds
{
    /// <summary>
    /// ExpenseQuery.xaml 的交互逻辑
    /// </summary>
    public partial class ExpenseQuery : UserControl
    {
        /// <summary>
        /// Full query result, with a single table. LoadDataFromDB rebuilds it and ShowDataOfCurPage
        /// slices it into pages.
        /// </summary>
        static DataSet mDataSet = null;
        /// <summary>
        /// One-based page shown in grd. ShowDataOfCurPage clamps it to the range
        /// 1..mintTotalPageNo, or to 0 when there are no rows.
        /// </summary>
        static int mintCurPageNo = 1;
        /// <summary>
        /// Recomputed by ShowDataOfCurPage as the row count divided by the page size, rounded up.
        /// </summary>
        static int mintTotalPageNo = 0;
        /// <summary>
        /// Overwritten by ShowDataOfCurPage from the combo, or with 12 if nothing is selected.
        /// grd_LoadingRow uses it to number rows across pages.
        /// </summary>
        static int mintRowsOfEachPage = 10;//默认每页显示10行数据
        /// <summary>
        /// expense_id of the selected grid row, or null when nothing is selected.
        /// grd_SelectionChanged sets it and grd_MouseDoubleClick reads it.
        /// </summary>
        private string mstrRowID;

        public ExpenseQuery()
        {
            try
            {
                InitializeComponent();

                // Cleared here because this instance loads fresh data below, so uc_Loaded has no
                // need to search again.
                Var.NeedRefreshOtherExpenseQuery = false;

                MysqlClass.CloseCnn();//多线程时，只有关闭cnn后再打开，才能真正读取新数据
                InitCtrls();
                // Passes false so LoadDataFromDB leaves the connection alone. The constructor
                // closes it once in its finally block.
                RefreshGrid(false);
                Permission();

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
        /// Shows the Add button when the user has the expense-add flag or is an admin. The
        /// non-short-circuit | still gives a plain OR.
        /// </summary>
        private void Permission()
        {
            if(Var.gUser.ExpenseAdd == 1 | Var.gUser.IsAdmin == 1)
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
                // Start date is the first day of the current month, shifted by the configured
                // month count. For example, on the 17th AddDays(-16) gives the 1st, and a
                // parameter of -2 then moves it two months back.
                dateVoucherFrom.SelectedDate = DateTime.Now.AddDays(-DateTime.Now.Day + 1).AddMonths(Var.gSysParas.DefaultShowRecentMonthsForQuery);
                dateVoucherTo.SelectedDate = DateTime.Now;

                //初始化 费用类型 cbo
                string strSQL;
                // Category list is limited to this owner and fed to cboExpenceCategory. The extra
                // flags passed to cboLoadFromDB control how the list is filled.
                strSQL = "select category_id,category_name from expense_category where owner_id=" + Var.gstrOwnerID + " order by category_name ";
                SysFunction.cboLoadFromDB(cboExpenceCategory, strSQL, true, false, 0);

                //初始化 每页行数 cbo
                SysFunction.cboLoadPaging(cboRowsOfEachPage, 0);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Reloads from the database and redraws the page held in mintCurPageNo. The wait cursor is
        /// reset in finally even if loading fails.
        /// </summary>
        public void RefreshGrid(bool blnNeedCloseCnn = true)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                // Load must run before ShowDataOfCurPage, which reads mDataSet.Tables[0].
                LoadDataFromDB(blnNeedCloseCnn);
                ShowDataOfCurPage(mintCurPageNo);

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Rebuilds mDataSet from the filter controls. Errors are shown in a message box, not
        /// rethrown, so the caller still goes on to draw a page.
        /// </summary>
        private void LoadDataFromDB(bool blnNeedCloseCnn = true)
        {
            string strSQL, strWhere = "";
            try
            {
                //多线程时，只有关闭 connection 后再打开，才能真正读取新数据
                if (blnNeedCloseCnn == true)
                {
                    MysqlClass.CloseCnn();
                }
                if (mDataSet != null)
                {
                    mDataSet = null;
                }

                // A new DataSet each time makes the "Query" table filled below Tables[0], which
                // ShowDataOfCurPage relies on.
                mDataSet = new DataSet();

                // The base query joins the creator and modifier names and keeps only money_io rows
                // of voucher type 24. DISTINCT collapses repeated rows when several money_io rows
                // match one expense. has_right_edit and has_right_delete start as 0 and are filled
                // per page later.
                string strKeyWords = txtKeywords.Text.Trim();

                //has_right_edit, has_right_delete
                strSQL = " select distinct expense.*, "
                    + " DATE_FORMAT(expense.voucher_date,'%Y-%m-%d') as voucher_date_new, "
                    + " FORMAT(total_amount," + Var.gSysParas.AmountDecimalPlaces.ToString() + ") as total_amount_new, "
                    + " 0 as has_right_edit, 0 as has_right_delete, "
                    + " prepare_person.fullname as prepared_by_name,modify_person.fullname as modified_by_name "
                    + "  from expense "
                    + " left join user as prepare_person on prepare_person.user_id=expense.created_by "
                    + " left join user as modify_person on modify_person.user_id=expense.modified_by "
                    + "  left join money_io on money_io.voucher_id=expense.expense_id "
                    + "  where expense.owner_id=" + Var.gstrOwnerID + "  and money_io.voucher_type_id=" + 24.ToString() + "";

                // Keywords go in as the @keywords parameter, which is matched against both the
                // voucher number and the description.
                if (strKeyWords.Length > 0)
                {
                    strWhere = " and (expense.voucher_no like @keywords or  expense.description like @keywords)";
                }

                // An empty or null category selection adds no category filter.
                if (cboExpenceCategory.SelectedValue != null && cboExpenceCategory.SelectedValue.ToString().Length > 0)
                {
                    strWhere = strWhere + " and money_io.income_expense_category_id=" + cboExpenceCategory.SelectedValue.ToString();
                }

                // The date bounds use >= and <=, so both ends are inclusive, and a cleared picker
                // removes that bound.
                if (dateVoucherFrom.SelectedDate != null)
                {
                    strWhere = strWhere + " and expense.voucher_date>=" + PblFunction.SngQuote(PblFunction.FormatDate(dateVoucherFrom.SelectedDate.Value));
                }

                if (dateVoucherTo.SelectedDate != null)
                {
                    strWhere = strWhere + " and expense.voucher_date<=" + PblFunction.SngQuote(PblFunction.FormatDate(dateVoucherTo.SelectedDate.Value));
                }

                if (strWhere.Length > 0)
                {
                    strSQL = strSQL + strWhere;
                }

                // Newest voucher date first; expense_id descending orders vouchers that share a
                // date.
                strSQL = strSQL + " order by expense.voucher_date desc,expense.expense_id desc ";


                MySqlCommand cmd = new MySqlCommand(strSQL, MysqlClass.Connection);
                if (strKeyWords.Length > 0)
                {
                    // Wrapping the text in % turns the LIKE into a "contains" match. For example,
                    // "taxi" becomes "%taxi%".
                    cmd.Parameters.AddWithValue("@keywords", "%" + strKeyWords + "%");
                }
                MySqlDataAdapter dapg = new MySqlDataAdapter(cmd);
                dapg.Fill(mDataSet, "Query");

                // Totals the total_amount_new column of the loaded rows into txtTotalAmount, so
                // the total covers every page, not only the one shown.
                SysFunction.SummaryAmount(mDataSet, "total_amount_new", txtTotalAmount, true);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (blnNeedCloseCnn == true)
                {
                    //多线程时，只有关闭 connection 后再打开，才能真正读取新数据
                    MysqlClass.CloseCnn();
                }
            }

        }

        /// <summary>
        /// Only clears the keyword and date filters. The category and the grid stay as they are
        /// until the user searches again.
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
            // Row numbers continue across pages. For example, the fifth row (index 4) on page 3
            // with 10 rows per page gets 5 + 20 = 25.
            e.Row.Header = e.Row.GetIndex() + 1 + (mintCurPageNo - 1) * mintRowsOfEachPage;		 
        }

        private void imgView_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                // Each row's image Tag holds its expense_id, which is passed to the main window to
                // open the voucher tab.
                string strID = (sender as Image).Tag.ToString();
                ((MainWindow)Window.GetWindow(this)).OpenTab(sender, e, Mode.HandlerMsgID.MSG_OPEN_TAB_EXPENSE, Mode.OPType.VIEW, strID);

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void imgEdit_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                string strID = (sender as Image).Tag.ToString();
                ((MainWindow)Window.GetWindow(this)).OpenTab(sender, e, Mode.HandlerMsgID.MSG_OPEN_TAB_EXPENSE, Mode.OPType.MODIFY, strID);

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void imgDelete_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                string strID, strVoucherID;
                strID = (sender as Image).Tag.ToString();
                // The voucher number is fetched only to name the voucher in the confirmation text.
                strVoucherID = MysqlClass.GetOneFieldValue("select voucher_no from expense where expense_id=" + strID);
                if (MessageBox.Show(PblFunction.ReadTextFromLanguage("30020") + PblFunction.ReadTextFromLanguage("10405") + strVoucherID, PblFunction.ReadTextFromLanguage("30021"), MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    // On success, RefreshGrid reloads with the connection closed first, so the
                    // deleted row disappears before the message is shown.
                    if (DeleteClass.DeleteExpense(strID) == true)
                    {
                        RefreshGrid();
                        MessageBox.Show(PblFunction.ReadTextFromLanguage("30018"));
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void btnFirstPage_Click(object sender, RoutedEventArgs e)
        {
            mintCurPageNo = 1;
            ShowDataOfCurPage(mintCurPageNo);
        }

        private void btnLastPage_Click(object sender, RoutedEventArgs e)
        {
            // On an empty result this sets page 0, and ShowDataOfCurPage then shows no rows.
            mintCurPageNo = mintTotalPageNo;
            ShowDataOfCurPage(mintCurPageNo);
        }

        private void btnPrevPage_Click(object sender, RoutedEventArgs e)
        {
            // Below 1 the page is only reset, without a redraw.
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
            // Past or on the last page, the page is pinned to the last one and nothing is redrawn.
            if (mintCurPageNo >= mintTotalPageNo)
            {
                mintCurPageNo = mintTotalPageNo;
                return;
            }

            mintCurPageNo++;
            ShowDataOfCurPage(mintCurPageNo);
        }

        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            RefreshGrid();
        }

        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            // Clearing does not re-query. Results change only when Search is pressed.
            ClearCtrls();

        }

        private void btnAddNew_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ((MainWindow)Window.GetWindow(this)).OpenTab(sender, e, Mode.HandlerMsgID.MSG_OPEN_TAB_EXPENSE, Mode.OPType.ADD);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Enter in the keyword box triggers the same path as clicking Search.
        /// </summary>
        private void txtKeywords_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
        }

        /// <summary>
        /// Admins always pass. Otherwise the expense-edit flag is required, plus either the right
        /// to edit others' vouchers or being the voucher's creator. If an exception occurs, the
        /// message is shown and false is returned.
        /// </summary>
        private bool HasRightModifyVoucher(string strID, bool blnShowMsg = true)
        {
            bool rtnVal = false;
            try
            {
                if (Var.gUser.IsAdmin == 1)
                {
                    rtnVal = true;
                }
                else if (Var.gUser.ExpenseEdit == 1)
                {
                    if (Var.gUser.EditOtherVoucher == 1)
                    {
                        rtnVal = true;
                    }
                    else
                    {
                        // The creator is read from the database by ID. The "not yours" message
                        // appears only when blnShowMsg is true.
                        if (int.Parse(MysqlClass.GetOneFieldValue("select created_by from expense where expense_id=" + strID)) != Var.gUser.UserID)
                        {
                            if (blnShowMsg == true)
                            {
                                MessageBox.Show(PblFunction.ReadTextFromLanguage("30032"));
                            }
                            rtnVal = false;
                        }
                        else
                        {
                            rtnVal = true;
                        }
                    }
                }



            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return rtnVal;
        }

        private void grd_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // A double-click with no selected row does nothing.
                if (mstrRowID == null)
                {
                    return;
                }

                MainWindow wd = (MainWindow)Window.GetWindow(this);
                // The rights check is silent here. A user without edit rights gets the voucher in
                // view mode instead of an error.
                if (HasRightModifyVoucher(mstrRowID, false) == true)
                {


                    wd.OpenTab(sender, e, Mode.HandlerMsgID.MSG_OPEN_TAB_EXPENSE, Mode.OPType.MODIFY, mstrRowID);
                }
                else
                {
                    wd.OpenTab(sender, e, Mode.HandlerMsgID.MSG_OPEN_TAB_EXPENSE, Mode.OPType.VIEW, mstrRowID);
                }


            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Leaving the grid closes the shared tooltip, for example the one shown by the copy-cell
        /// menu.
        /// </summary>
        private void grd_MouseLeave(object sender, MouseEventArgs e)
        {
            //隐藏 Tooltip
            Var.SmallTooltip.IsOpen = false;
        }

        private void cboExpenceCategory_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        private void uc_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The flag is set elsewhere to ask for a reload when the control is shown again.
                // ShowDataOfCurPage clears it afterwards, so one request causes one search.
                if (Var.NeedRefreshOtherExpenseQuery == true)
                {
                    btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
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
                Var.SmallTooltip.IsOpen = false;//隐藏 Tooltip
                if (grd.SelectedItem != null)
                {
                    DataRowView drv;
                    drv = (DataRowView)grd.SelectedItem;
                    // The ID is read from the underlying DataRow, since grd is bound to a
                    // DataView.
                    mstrRowID = drv.Row["expense_id"].ToString();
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

                Var.SmallTooltip.IsOpen = false;//隐藏 Tooltip

                //以纯文本方式复制 datagrid 的单元格内容
                DataGridCellInfo cell = grd.CurrentCell;
                // With no current cell there is nothing to copy.
                if (cell.Column == null)
                {
                    return;
                }

                cell.Column.GetCellContent(cell.Item);
                // Column 0 is skipped. The other columns' content is read as a TextBlock, and
                // empty text is not copied.
                if (cell.Column.DisplayIndex != 0)
                {
                    string strText = ((TextBlock)cell.Column.GetCellContent(cell.Item)).Text;
                    if (strText.Length > 0)
                    {
                        SysFunction.CopyAndShowTooltip(strText);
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
            // Skips re-paging before any query has loaded, for example while InitCtrls fills this
            // combo before the first RefreshGrid.
            if (mDataSet == null)
            {
                return;
            }

            mintCurPageNo = 1;
            ShowDataOfCurPage(mintCurPageNo);
        }

        /// <summary>
        /// Slices one page from mDataSet.Tables[0], updates the page counters, the page label and
        /// the navigation buttons, and sets the edit and delete flags on each row of that page.
        /// </summary>
        private void ShowDataOfCurPage(int intCurPageNo)
        {
            try
            {
                //取出一页资料
                int intRowsPerPage;
                int intStartRow;
                int intEndRow;
                int intTotalRows;
                int i;

                if (cboRowsOfEachPage.SelectedItem == null)
                {
                    intRowsPerPage = 12;
                }
                else
                {
                    // The page size comes from the rows_of_show column of the selected combo row.
                    intRowsPerPage = int.Parse((cboRowsOfEachPage.SelectedItem as DataRowView)["rows_of_show"].ToString());
                }
                mintRowsOfEachPage = intRowsPerPage;

                intTotalRows = mDataSet.Tables[0].Rows.Count;
                txtTotalRecords.Text = Convert.ToString(intTotalRows);
                // Integer division plus one for any remainder. For example, 23 rows at 10 per page
                // gives 2 + 1 = 3 pages.
                mintTotalPageNo = intTotalRows / intRowsPerPage;
                if (intTotalRows % intRowsPerPage > 0)
                {
                    mintTotalPageNo = mintTotalPageNo + 1;
                }

                // With 0 rows the upper clamp turns page 1 into 0, and the label then reads "0 /
                // 0".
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

                //控制 1st, prev, next ,last 的显示与否
                //只有一页的时候：1st, prev, next ,last 都不显示
                //第一页时：next ,last 都显示；1st, prev 都不显示
                //中间页时：1st, prev, next ,last 都显示
                //最后一页时：1st, prev 都显示；next ,last 都不显示
                if (mintTotalPageNo <= 1)
                {
                    btnFirstPage.Visibility = Visibility.Hidden;
                    btnNextPage.Visibility = Visibility.Hidden;
                    btnPrevPage.Visibility = Visibility.Hidden;
                    btnLastPage.Visibility = Visibility.Hidden;
                }
                else
                {
                    if (intCurPageNo == 1)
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

                }

                DataTable dt = new DataTable();
                // Clone copies only the schema, so dt receives just this page's rows and changes
                // to it leave mDataSet unchanged.
                dt = mDataSet.Tables[0].Clone();
                // Page 3 of 23 rows at 10 per page starts at row 20. The end, 29, is clamped to
                // 22. For an empty table the start of -10 becomes 0 and the end becomes -1, so no
                // rows are imported.
                intStartRow = intRowsPerPage * (intCurPageNo - 1);
                if (intStartRow < 0)
                {
                    intStartRow = 0;
                }
                intEndRow = intStartRow + intRowsPerPage - 1;
                if (intEndRow > intTotalRows - 1)
                {
                    intEndRow = intTotalRows - 1;
                }

                for (i = intStartRow; i <= intEndRow; i++)
                {
                    dt.ImportRow(mDataSet.Tables[0].Rows[i]);
                }

                // Rights are computed for the shown page only, from the row's creator and the
                // user's flags.
                for (i = 0; i < dt.Rows.Count; i++)
                {
                    int intHasRightEdit = 0, intHasRightDelete = 0;
                    int intCreatedBy;
                    intCreatedBy = int.Parse(dt.Rows[i]["created_by"].ToString());

                    // Admins may edit and delete every row.
                    if (Var.gUser.IsAdmin == 1)
                    {
                        intHasRightEdit = 1;
                        intHasRightDelete = 1;
                    }
                    else
                    {
                        // For their own vouchers, users need only the matching edit or delete
                        // flag.
                        if (intCreatedBy == Var.gUser.UserID)
                        {
                            if (Var.gUser.ExpenseEdit == 1)
                            {
                                intHasRightEdit = 1;
                            }
                            if (Var.gUser.ExpenseDelete == 1)
                            {
                                intHasRightDelete = 1;
                            }
                        }
                        else
                        {
                            // Other users' vouchers also require the edit-others flag, which
                            // covers both edit and delete.
                            if (Var.gUser.EditOtherVoucher == 1)
                            {
                                if (Var.gUser.ExpenseEdit == 1)
                                {
                                    intHasRightEdit = 1;
                                }
                                if (Var.gUser.ExpenseDelete == 1)
                                {
                                    intHasRightDelete = 1;
                                }
                            }
                        }
                    }

                    dt.Rows[i]["has_right_edit"] = intHasRightEdit;
                    dt.Rows[i]["has_right_delete"] = intHasRightDelete;

                }


                // The grid binds to the page table's view, not to mDataSet.
                grd.ItemsSource = dt.DefaultView;
                dt.Dispose();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // Runs even after an error, so a pending reload request is consumed by any page
                // draw.
                Var.NeedRefreshOtherExpenseQuery = false;
            }
        }
    }
}
