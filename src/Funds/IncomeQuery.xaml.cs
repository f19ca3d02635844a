/*
 * Runs a filtered search over income vouchers, shows the results one page at a time in a grid, and
 * opens the add, view, edit or delete action for a chosen voucher. LoadDataFromDB builds the query
 * from the keyword, category and date filters, and fills the whole result into mDataSet.
 * ShowDataOfCurPage then copies one page of those rows into a new table, works out per-row edit
 * and delete rights for the current user, and binds that table to the grid. The paging buttons and
 * the rows-per-page box only move through mDataSet again without querying the database.
 * RefreshGrid runs both steps and is called on construction, on search and after a delete.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using seltalor.MyClass;
using MySql.Data.MySqlClient;
using System.Data;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;

namespace seltalor.Funds
{
    /// <summary>
    /// IncomeQuery.xaml 的交互逻辑
    /// </summary>
    public partial class IncomeQuery : UserControl
    {
        /// <summary>
        /// Static, so every IncomeQuery instance shares this result set and the paging state below;
        /// it holds all matched rows, not just the visible page.
        /// </summary>
        private static DataSet mDataSet = null;
        private static int mintCurPageNo = 1;//当前页码编号，首页为1
        private static int mintTotalPageNo = 0;//总页码数
        /// <summary>
        /// Overwritten by ShowDataOfCurPage on every call; grd_LoadingRow reads it to number rows
        /// across pages.
        /// </summary>
        private static int mintRowsOfEachPage = 10;

        public IncomeQuery()
        {
            try
            {
                // The connection is closed before the first load, and false is passed to
                // RefreshGrid so the load does not close it again; the finally block closes it
                // once afterwards.
                InitializeComponent();
                // Cleared here so uc_Loaded does not run a second search straight after the
                // constructor's own load.
                Var.NeedRefreshOtherIncomeQuery = false;
                MysqlClass.CloseCnn();
                this.InitCtrls();
                this.RefreshGrid(false);
                this.Permission();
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

        private void Permission()
        {
            // The add button shows for users with the income-add flag or admins; other users get
            // it collapsed, taking no layout space.
            if (Var.gUser.IncomeAdd == 1 || Var.gUser.IsAdmin == 1)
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
                // AddDays(1 - Day) moves to the first of the current month, then the configured
                // month offset is applied. For example, on the 15th with an offset of -2, the
                // start date becomes the 1st of the month two months earlier.
                dateVoucherFrom.SelectedDate = (DateTime.Now.AddDays(1 - DateTime.Now.Day)).AddMonths(Var.gSysParas.DefaultShowRecentMonthsForQuery);
                dateVoucherTo.SelectedDate = DateTime.Now;

                string strSql = "select category_id,category_name from income_category where owner_id=" + Var.gstrOwnerID + " order by category_name ";
                // The category box is filled only with categories of the current owner, sorted by
                // name; the two flags are passed through to the shared loader as they stand.
                SysFunction.cboLoadFromDB(cboCategory, strSql, true, false);

                SysFunction.cboLoadPaging(cboRowsOfEachPage);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        public void RefreshGrid(bool blnNeedCloseCnn = true)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                // Loading must come before paging, since ShowDataOfCurPage reads
                // mDataSet.Tables[0] and recomputes the page count from it. The page number is
                // kept, so after a search the old page is clamped to the new page count.
                this.LoadDataFromDB(blnNeedCloseCnn);
                this.ShowDataOfCurPage(mintCurPageNo);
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
        /// 从数据库加载数据到DataSet
        /// </summary>
        private void LoadDataFromDB(bool blnNeedCloseCnn = true)
        {
            string strSql;
         
            string strWhere = "";

            try
            {
                // When true, the connection is closed both before and after the query; the
                // constructor passes false and closes it itself.
                if (blnNeedCloseCnn) { MysqlClass.CloseCnn(); }
                if (mDataSet != null) { mDataSet = null; }
                mDataSet = new System.Data.DataSet();

                string strKeywords = txtKeywords.Text.Trim();
               
                // has_right_edit and has_right_delete are selected as 0 placeholders so the
                // columns exist; ShowDataOfCurPage fills them per visible row. DISTINCT collapses
                // the repeated rows that the money_io join yields when several money_io rows match
                // one income. Because the WHERE tests money_io.voucher_type_id, only incomes with
                // a matching money_io row are returned.
                strSql = "select distinct income.*,DATE_FORMAT(income.voucher_date,'%Y-%m-%d') as voucher_date_new, FORMAT(total_amount," + Var.gSysParas.AmountDecimalPlaces.ToString() + ") as total_amount_new, " +
                    " 0 as has_right_edit,0 as has_right_delete, " +
                    " prepare_person.fullname as prepared_by_name,modify_person.fullname as modified_by_name " +
                        " from income " +
                        " left join user as prepare_person on prepare_person.user_id=income.created_by " +
                        " left join user as modify_person on modify_person.user_id=income.modified_by " +
                        " left join money_io on money_io.voucher_id=income.income_id " +
                        " where income.owner_id=" + Var.gstrOwnerID + " and money_io.voucher_type_id=" + 25;

                if (strKeywords.Length > 0)
                {
                    // The keyword filter is assigned first, so each later filter is appended with
                    // its own leading " and ".
                    strWhere = " and (income.voucher_no like @keywords or " +
                                " income.description like @keywords)";
                }

                if (cboCategory.SelectedValue != null && cboCategory.SelectedValue.ToString().Length > 0)
                {
                    strWhere = strWhere + " and money_io.income_expense_category_id=@category_id";
                }

                if (dateVoucherFrom.SelectedDate.HasValue)
                {
                    // Both date bounds are inclusive. A cleared picker (see ClearCtrls) leaves
                    // that side of the range open.
                    strWhere = strWhere + " and income.voucher_date>=" + PblFunction.SngQuote(PblFunction.FormatDate(dateVoucherFrom.SelectedDate.Value));
                }
                if (dateVoucherTo.SelectedDate.HasValue)
                {
                    strWhere = strWhere + " and income.voucher_date<=" + PblFunction.SngQuote(PblFunction.FormatDate(dateVoucherTo.SelectedDate.Value));
                }
               
                if (strWhere.Length > 0)
                {
                    strSql += strWhere;
                }

                // Newest vouchers come first; income_id desc orders vouchers that share a date.
                strSql += " order by income.voucher_date desc,income.income_id desc ";

                MySqlCommand cmd = new MySqlCommand(strSql, MysqlClass.Connection);
                // The % wrapping makes LIKE match the keyword anywhere in the voucher number or
                // description.
                if (strKeywords.Length > 0) { cmd.Parameters.AddWithValue("@keywords", "%" + strKeywords + "%"); }
                if (cboCategory.SelectedValue != null && cboCategory.SelectedValue.ToString().Length > 0) { cmd.Parameters.AddWithValue("@category_id", cboCategory.SelectedValue.ToString()); }

                MySqlDataAdapter dap = new MySqlDataAdapter(cmd);
                // The table is named "Query", but the rest of the class reaches it as Tables[0].
                dap.Fill(mDataSet, "Query");

                // The total box sums the formatted amount column over all matched rows, not just
                // the visible page.
                SysFunction.SummaryAmount(mDataSet, "total_amount_new", txtTotalAmount);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
            finally
            {
                if (blnNeedCloseCnn) { MysqlClass.CloseCnn(); }
            }
        }

        /// <summary>
        /// Only the keyword and the two dates are cleared; the category stays selected and no
        /// search is run until the user searches again.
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

        /// <summary>
        /// Example: on page 2 with 10 rows per page, the first row (index 0) gets header 0 + 1 + 10
        /// = 11.
        /// </summary>
        private void grd_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            //设置序号(行头显示)：因为序号与ID无关，显示的是当前的行索引，因此需要在绑定时设置，相关属性为Header
            e.Row.Header = e.Row.GetIndex() + 1 + ((mintCurPageNo - 1) * mintRowsOfEachPage);
        }

        private void imgView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The image's Tag holds the row's income id, which is passed as the voucher to
                // open.
                string strID = (sender as Image).Tag.ToString();
                MainWindow win = (MainWindow)Window.GetWindow(this);
                win.OpenTab(sender, e, 260, Mode.OPType.VIEW, strID);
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
                string strID = (sender as Image).Tag.ToString();
                MainWindow win = (MainWindow)Window.GetWindow(this);
                win.OpenTab(sender, e, 260, Mode.OPType.MODIFY, strID);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void imgDelete_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                string strID = (sender as Image).Tag.ToString();
                // The voucher number is fetched only so the confirmation text can name it.
                string strVoucherNo = MysqlClass.GetOneFieldValue("select voucher_no from income where income_id=" + strID);

                if (MessageBox.Show(PblFunction.ReadTextFromLanguage("30020") + PblFunction.ReadTextFromLanguage("10405") + strVoucherNo, PblFunction.ReadTextFromLanguage("30021"), MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    if (DeleteClass.DeleteIncome(strID) == true)
                    {
                        // The grid is reloaded only when DeleteIncome reports success, and it is
                        // reloaded before the success message is shown.
                        this.RefreshGrid();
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
            this.ShowDataOfCurPage(mintCurPageNo);
        }

        private void btnLastPage_Click(object sender, RoutedEventArgs e)
        {
            // When there are no records, mintTotalPageNo is 0, and ShowDataOfCurPage copes with
            // page 0.
            mintCurPageNo = mintTotalPageNo;
            this.ShowDataOfCurPage(mintCurPageNo);
        }

        private void btnPrevPage_Click(object sender, RoutedEventArgs e)
        {
            if (mintCurPageNo > 1)
            {
                mintCurPageNo--;
                this.ShowDataOfCurPage(mintCurPageNo);
            }
            else
            {
                // At page 1 nothing is redrawn; a page below 1 is only pulled back to 1.
                if (mintCurPageNo < 1) { mintCurPageNo = 1; }
            }
        }

        private void btnNextPage_Click(object sender, RoutedEventArgs e)
        {
            if (mintCurPageNo < mintTotalPageNo)
            {
                mintCurPageNo++;
                this.ShowDataOfCurPage(mintCurPageNo);
            }
            else
            {
                // At or past the last page nothing is redrawn; the page number is only pulled back
                // to the total.
                if (mintCurPageNo >= mintTotalPageNo) { mintCurPageNo = mintTotalPageNo; }
            }
        }

        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            this.RefreshGrid();
        }

        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            this.ClearCtrls();
        }

        private void btnAddNew_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MainWindow win = (MainWindow)Window.GetWindow(this);
                win.OpenTab(sender, e, 260, Mode.OPType.ADD);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void txtKeywords_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Enter in the keyword box raises the search button's Click event, so it runs the
                // same path as clicking Search.
                this.btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
        }

        /// <summary>
        /// Returns true for admins, or for users with the income-edit flag who may edit others'
        /// vouchers or created this one. A user without the edit flag gets false with no message. A
        /// database or parse error is shown and also yields false.
        /// </summary>
        private bool HasRightModifyVoucher(string strID, bool blnShowMsg = true)
        {
            bool blnRet = false;

            try
            {
                if (Var.gUser.IsAdmin == 1)//administrators have all rights.
                {
                    blnRet = true;
                }
                else
                {
                    if (Var.gUser.IncomeEdit == 1)
                    {
                        if (Var.gUser.EditOtherVoucher == 1)//can edit all vouchers
                        {
                            blnRet = true;
                        }
                        else
                        {
                            // Only this branch queries the database, reading created_by for the
                            // voucher and comparing it with the current user's id.
                            if (Int32.Parse(MysqlClass.GetOneFieldValue("select created_by from income where income_id=" + strID)) != Var.gUser.UserID)//this voucher create by other. 
                            {
                                if (blnShowMsg) { MessageBox.Show(PblFunction.ReadTextFromLanguage("30032")); }
                                blnRet = false;
                            }
                            else
                            {
                                blnRet = true;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }

            return blnRet;
        }

        private void grd_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // mstrRowID is set by grd_SelectionChanged; with no selected row a double-click
                // does nothing.
                if (mstrRowID == null) { return; }

                MainWindow win = (MainWindow)Window.GetWindow(this);
                // false suppresses the refusal message, so a user without edit rights is quietly
                // given the view mode instead.
                if (this.HasRightModifyVoucher(mstrRowID, false))
                {
                    win.OpenTab(sender, e, 260, Mode.OPType.MODIFY, mstrRowID);
                }
                else
                {
                    win.OpenTab(sender, e, 260, Mode.OPType.VIEW, mstrRowID);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void grd_MouseLeave(object sender, MouseEventArgs e)
        {
            Var.SmallTooltip.IsOpen = false;
        }

        private void cboExpenceCategory_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        private void uc_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The flag is cleared by the constructor and by ShowDataOfCurPage; only a true
                // value set elsewhere triggers a fresh search when the control is loaded again.
                if (Var.NeedRefreshOtherIncomeQuery)
                {
                    btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Income id of the currently selected grid row, or null when nothing is selected.
        /// </summary>
        string mstrRowID;
        private void grd_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                Var.SmallTooltip.IsOpen = false;

                if (grd.SelectedItem != null)
                {
                    DataRowView dv = (DataRowView)this.grd.SelectedItem;
                    mstrRowID = dv.Row["income_id"].ToString();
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
                Var.SmallTooltip.IsOpen = false;
                DataGridCellInfo currentcellinfo = grd.CurrentCell;
                if (currentcellinfo.Column == null) { return; }
                DataGridColumn thecolumn = currentcellinfo.Column;
                // The column at display position 0 is skipped, and empty text is not copied.
                if (thecolumn.DisplayIndex != 0)
                {
                    string strTextContent = (thecolumn.GetCellContent(currentcellinfo.Item) as TextBlock).Text;
                    if (strTextContent.Length > 0)
                    {
                        SysFunction.CopyAndShowTooltip(strTextContent);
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
            // Before the first load there is nothing to page. Otherwise the new page size restarts
            // at page 1 and re-pages the rows already loaded, without a new query.
            if (mDataSet == null) { return; }

            mintCurPageNo = 1;
            this.ShowDataOfCurPage(mintCurPageNo);
        }

        /// <summary>
        /// 显示当前页数据
        /// </summary>
        private void ShowDataOfCurPage(int intCurPageNo)
        {
            try
            {
                int intStartIndex;
                int intEndIndex;
                int intRowsOfEachPage;

                if (cboRowsOfEachPage.SelectedItem == null)
                {
                    // With no page size chosen, 12 rows per page are used.
                    intRowsOfEachPage = 12;
                }
                else
                {
                    intRowsOfEachPage = Int32.Parse(((DataRowView)cboRowsOfEachPage.SelectedItem)["rows_of_show"].ToString());
                }

                mintRowsOfEachPage = intRowsOfEachPage;

                int intTotalRecords = mDataSet.Tables[0].Rows.Count;

                txtTotalRecords.Text = Convert.ToString(intTotalRecords);
                
                // Ceiling division. Example: 25 records at 10 per page gives 25 / 10 = 2, and the
                // remainder 5 adds a third page.
                mintTotalPageNo = intTotalRecords / intRowsOfEachPage;

                if (intTotalRecords % intRowsOfEachPage > 0) { mintTotalPageNo++; }

                // With no records the total is 0, so page 1 is clamped down to 0 and the label
                // reads "0 / 0".
                if (intCurPageNo < 1)
                {
                    intCurPageNo = 1;
                }
                else if (intCurPageNo > mintTotalPageNo)
                {
                    intCurPageNo = mintTotalPageNo;
                }

                mintCurPageNo = intCurPageNo;

                txtCurPageNo.Text = Convert.ToString(intCurPageNo) + " / " + Convert.ToString(mintTotalPageNo);

                // One page or none hides all four buttons. Page 1 shows only next and last, a
                // middle page shows all four, and the last page shows only first and previous.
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

                //Copy Data SRows[]：
                int intRowIndex;
                System.Data.DataTable dtTemp = new System.Data.DataTable();
                // Clone copies the columns but no rows, so the page table has the same schema and
                // ImportRow can copy rows into it.
                dtTemp = mDataSet.Tables[0].Clone();

                // Example: page 3 at 10 per page gives start 20 and end 29, and the end is clamped
                // to 24 when there are 25 records. With no records, the page is 0 and start is
                // negative, so it is clamped to 0. End becomes -1 and no rows are copied.
                intStartIndex = intRowsOfEachPage * (intCurPageNo - 1);
                if (intStartIndex < 0) { intStartIndex = 0; }

                intEndIndex = intStartIndex + intRowsOfEachPage - 1;
                if (intEndIndex > intTotalRecords - 1) { intEndIndex = intTotalRecords - 1; }

                for (intRowIndex = intStartIndex; intRowIndex <= intEndIndex; intRowIndex++)
                {
                    dtTemp.ImportRow(mDataSet.Tables[0].Rows[intRowIndex]);
                }

                for (intRowIndex = 0; intRowIndex < dtTemp.Rows.Count; intRowIndex++)
                {
                    int intHasRigthEditBill = 0;
                    int intHasRigthDeleteBill = 0;

                    // created_by must parse as an integer for every row on the page; it decides
                    // whose voucher this is.
                    int CreatedBy = int.Parse(dtTemp.Rows[intRowIndex]["created_by"].ToString());

                    // Admins get both rights. A creator gets edit and delete according to their
                    // own income flags. For someone else's voucher, those same flags apply only if
                    // the user may edit others' vouchers; otherwise both stay 0.
                    if (Var.gUser.IsAdmin == 1)
                    {
                        intHasRigthEditBill = 1;
                        intHasRigthDeleteBill = 1;
                    }
                    else
                    {
                        if (CreatedBy == Var.gUser.UserID)
                        {
                            if (Var.gUser.IncomeEdit == 1)
                            {
                                intHasRigthEditBill = 1;
                            }
                            if (Var.gUser.IncomeDelete == 1)
                            {
                                intHasRigthDeleteBill = 1;
                            }
                        }
                        else
                        {
                            if (Var.gUser.EditOtherVoucher == 1)//can edit all vouchers
                            {
                                if (Var.gUser.IncomeEdit == 1)
                                {
                                    intHasRigthEditBill = 1;
                                }
                                if (Var.gUser.IncomeDelete == 1)
                                {
                                    intHasRigthDeleteBill = 1;
                                }
                            }
                        }
                    }

                    // The rights are written only into the page copy, and the grid reads them from
                    // there; the rows in mDataSet keep the 0 placeholders.
                    dtTemp.Rows[intRowIndex]["has_right_edit"] = intHasRigthEditBill;
                    dtTemp.Rows[intRowIndex]["has_right_delete"] = intHasRigthDeleteBill;
                }

                grd.ItemsSource = dtTemp.DefaultView;
                dtTemp.Dispose();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
            finally
            {
                // Cleared even when paging fails, so uc_Loaded does not repeat the search for the
                // same request.
                Var.NeedRefreshOtherIncomeQuery = false;
            }
            
        }
    }
}
