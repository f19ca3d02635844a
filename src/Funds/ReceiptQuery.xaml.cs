/*
 * Lists receipt vouchers for the current owner in a paged WPF grid, filtered by keywords, payee
 * and voucher date. A search runs LoadDataFromDB, which builds one MySQL select from the filter
 * controls and fills the static DataSet with every matching row. ShowDataOfCurPage then copies one
 * page of those rows into a new table, stamps edit and delete rights on each row, and binds that
 * table to the grid. The paging buttons and the rows-per-page combo only re-slice the cached
 * DataSet and never query the database. Row icons, double-click and the add button pass receipt
 * ids to MainWindow.OpenTab or DeleteClass, and filter changes re-run the search once construction
 * has finished.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Data;
using MySql.Data;
using MySql.Data.MySqlClient;
using seltalor.MyClass;

namespace seltalor.Funds
{
    /// <summary>
    /// Interaction logic for ReceiptQuery.xaml
    /// </summary>
    public partial class ReceiptQuery : UserControl
    {
        // Declares
        String mstrRowID = null;
        /// <summary>
        /// Stays true for the whole constructor, so SelectionChanged and SelectedDateChanged events
        /// raised while InitCtrls fills the combos and sets the default dates return early instead
        /// of starting a search.
        /// </summary>
        private bool mblnFirstTimeLoad = true;

        /// <summary>
        /// These paging fields are static, so every ReceiptQuery instance shares one result set and
        /// one page position. Each search replaces mDataSet with a new DataSet whose first table
        /// holds all matching rows.
        /// </summary>
        private static DataSet mDataSet = null;
        /// <summary>
        /// This is 1-based (0 only when there are no records). ShowDataOfCurPage pulls the page
        /// passed to it back into the range 1..mintTotalPageNo and writes that value back here.
        /// </summary>
        private static int mintCurPageNo = 1;
        /// <summary>
        /// Record count divided by rows per page, rounded up, and recomputed by each
        /// ShowDataOfCurPage; it is 0 when there are no records.
        /// </summary>
        private static int mintTotalPageNo = 0;
        /// <summary>
        /// Overwritten with the combo's page size on each ShowDataOfCurPage and read by
        /// grd_LoadingRow to number rows across pages.
        /// </summary>
        private static int mintRowsOfEachPage = 10;

        public ReceiptQuery()
        {
            // The connection is closed before loading, and RefreshGrid gets false so
            // LoadDataFromDB leaves it open; the finally block closes it once, whether or not a
            // step threw. Errors appear in a message box, so a failed load still leaves a
            // constructed control.
            try
            {
                //Load Controls
                InitializeComponent();

                mblnFirstTimeLoad = true;

                //Close DB Connection
                MysqlClass.CloseCnn();

                //Initiate Controls
                InitCtrls();

                //Query DB and Show results of query
                RefreshGrid(false);

                //Permission Control
                Permission();   
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {

                // Cleared only here, after the defaults are in place, so filter changes the user
                // makes later do trigger searches.
                mblnFirstTimeLoad = false;

                //Close DB Connection
                MysqlClass.CloseCnn();
            }
            
        }

        private void Permission()
        {
            // Add is shown when either ReceiptAdd or IsAdmin equals 1. Any other value collapses
            // the button, so it takes no layout space.
            if (Var.gUser.ReceiptAdd == Convert.ToInt32(1) || Var.gUser.IsAdmin == Convert.ToInt32(1))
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
            // The From date adds the configured month offset to today, then steps back by today's
            // day-of-month minus one. For example, on day 17 with an offset of -3 it goes three
            // months back and then 16 days back, landing on day 1. The To date is today.
            try
            {
                //Employee ComboBox
                UserClass.cboLoadEmployers(cboPayee, true);

                //Default "Query From Date" is the first day of a month some months away (system setting)
                dateVoucherFrom.SelectedDate = DateTime.Now.AddMonths(Var.gSysParas.DefaultShowRecentMonthsForQuery).AddDays(1 - DateTime.Now.Day);

                //Default "Query To Date" is Today
                dateVoucherTo.SelectedDate = DateTime.Now;

                // Fills the rows-per-page combo. ShowDataOfCurPage reads the selected item's
                // rows_of_show column as the page size and falls back to 12 when nothing is
                // selected.
                SysFunction.cboLoadPaging(cboRowsOfEachPage, 0);

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {

            }
        }

        /// <summary>
        /// Refresh grid
        /// </summary>
        public void RefreshGrid(bool blnNeedCloseCnn=true)
        {
            // Reloads every matching row, then redisplays the page kept in mintCurPageNo. A
            // refresh after a search or delete therefore stays on the same page, unless the new
            // result has fewer pages and ShowDataOfCurPage pulls it back to the last one.
            try
            {
                LoadDataFromDB(blnNeedCloseCnn);
                ShowDataOfCurPage(mintCurPageNo);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void LoadDataFromDB(bool blnNeedCloseCnn=true)
        {
            // Holds the full select: all receipt columns, date and amount strings formatted in SQL
            // with the configured decimal places, and customer and user names from left joins,
            // which are null when nothing matches. It also returns has_right_edit and
            // has_right_delete as constant 0 columns for ShowDataOfCurPage to fill per row.
            String strCmd;
            // Starts empty. Each filter below appends a clause that begins with " and", so any
            // combination of filters chains onto the owner_id condition.
            String strWhere = "";

            try
            {
                if (blnNeedCloseCnn)
                {
                    MysqlClass.CloseCnn();
                }

                // The old DataSet is dropped and a new empty one is created before the query, so
                // if the command fails mDataSet holds no table rather than stale rows.
                if (mDataSet != null)
                {
                    mDataSet = null;
                }

                mDataSet = new DataSet();

                //Prepare "key words" String
                String strQuery = txtKeywords.Text.Trim();

                //Prepare SQL
                strCmd = "select receipt.*,DATE_FORMAT(voucher_date,'%Y-%m-%d') as voucher_date_new, DATE_FORMAT(account_period, '%Y-%m-%d') as account_period_new, " +
                        "FORMAT(total_amount," + Var.gSysParas.AmountDecimalPlaces.ToString() + ") as total_amount_new,  customer_supplier.cs_name as customer_name, " +
                        "0 as has_right_edit,0 as has_right_delete,  " +
                        "payee.fullname as payee_name,prepare_person.fullname as prepared_by_name,modify_person.fullname as modified_by_name  " +
                        "from receipt  " +
                        "left join customer_supplier on customer_supplier.row_id=receipt.customer_id  " +
                        "left join user as payee on payee.user_id=receipt.payee_id  " +
                        "left join user as prepare_person on prepare_person.user_id=receipt.created_by  " +
                        "left join user as modify_person on modify_person.user_id=receipt.modified_by   " +
                        "where receipt.owner_id=" + Var.gstrOwnerID;

                //If user input any key words
                if (strQuery.Length > 0)
                {
                    // One keyword string is matched against voucher number, customer name and
                    // description. The three tests are joined with or inside parentheses so they
                    // stay a single and-condition.
                    strWhere = " and (receipt.voucher_no like " + PblFunction.SqlLike(strQuery) +
                                   " or  " + "customer_supplier.cs_name like " + PblFunction.SqlLike(strQuery) +
                                   " or  " + "receipt.description like " + PblFunction.SqlLike(strQuery) +

                         ")";
                }

                //Employee ID
                if (cboPayee.SelectedValue != null && cboPayee.SelectedValue.ToString().Length > 0)
                {
                    // The selected payee value becomes a payee_id condition; a null or empty
                    // selection means no payee filter.
                    string strEmployeeID = cboPayee.SelectedValue.ToString();
                    strWhere = strWhere + " and receipt.payee_id=" + strEmployeeID;
                }

                //From voucher date
                if (dateVoucherFrom.SelectedDate.HasValue)
                {
                    // Inclusive lower bound, compared against a date string formatted and quoted
                    // by PblFunction.
                    strWhere = strWhere + " and receipt.voucher_date>=" + PblFunction.SngQuote(PblFunction.FormatDate(dateVoucherFrom.SelectedDate.Value));
                }

                //To voucher date
                if (dateVoucherTo.SelectedDate.HasValue)
                {
                    // Inclusive upper bound, built the same way as the lower one.
                    strWhere = strWhere + " and receipt.voucher_date<=" + PblFunction.SngQuote(PblFunction.FormatDate(dateVoucherTo.SelectedDate.Value));
                }

                if (strWhere.Length > 0)
                {
                    strCmd = strCmd + strWhere;
                }


                // Newest voucher date comes first, and receipt_id descending breaks ties, so rows
                // keep a fixed order and each page slice repeats between refreshes.
                strCmd = strCmd + " order by receipt.voucher_date desc,receipt.receipt_id desc ";

                // SQL command
                MySqlCommand command = new MySqlCommand(strCmd, MysqlClass.Connection);
                MySqlDataAdapter adapter = new MySqlDataAdapter(command);

                // The whole result lands in the table "Query", which ShowDataOfCurPage reads back
                // as Tables[0].
                adapter.Fill(mDataSet, "Query");

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // Matches the close at the start; when false is passed, the caller is responsible
                // for closing the connection.
                if (blnNeedCloseCnn)
                {
                    MysqlClass.CloseCnn();
                }
            }

        }

        private void ClearCtrls()
        {
            // Resets the keywords and both dates but leaves the payee choice and the grid as they
            // are, and nothing reloads until the next search. Clearing the From date raises its
            // change handler, which does not search because it needs both dates set.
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
            finally
            {
            }
        }

        private void grd_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            // Numbers rows across pages. For example, on page 3 with 10 rows per page, the row at
            // index 4 gets 4 + 1 + 20 = 25.
            e.Row.Header = e.Row.GetIndex() + 1 + (mintCurPageNo - 1) * mintRowsOfEachPage;
        }

        private void imgView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The icon's Tag carries the receipt id of its row, which OpenTab opens in view
                // mode.
                string strID = ((Image)sender).Tag.ToString();

                MainWindow mw = (MainWindow)Window.GetWindow(this);

                mw.OpenTab(sender, e, 250, Mode.OPType.VIEW, strID);

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
            }
        }

        private void imgEdit_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

            try
            {
                // Same Tag lookup as the view icon, but the tab opens in modify mode.
                string strID = ((Image)sender).Tag.ToString();

                MainWindow mw = (MainWindow)Window.GetWindow(this);

                mw.OpenTab(sender, e, 250, Mode.OPType.MODIFY, strID);

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
            }
        }

        private void imgDelete_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

            try
            {
                string strID = ((Image)sender).Tag.ToString();

                // The voucher number is fetched only to show it in the confirmation text.
                string strVoucherNo = MysqlClass.GetOneFieldValue("select voucher_no from receipt where receipt_id=" + strID);

                if (MessageBox.Show(PblFunction.ReadTextFromLanguage("30053") + "\n" + PblFunction.ReadTextFromLanguage("10405") + strVoucherNo, PblFunction.ReadTextFromLanguage("30021"), MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    // The grid reloads and the success message shows only on true; a false result
                    // leaves the grid unchanged. RefreshGrid() uses its default and closes the
                    // connection around the reload.
                    bool blnResult = DeleteClass.DeleteReceipt(strID);
                    if (blnResult)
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
            finally
            {
            }

        }

        private void btnFirstPage_Click(object sender, RoutedEventArgs e)
        {
            // Jumps straight to page 1; ShowDataOfCurPage adjusts the button visibility.
            mintCurPageNo = 1;
            ShowDataOfCurPage(mintCurPageNo);
        }

        private void btnLastPage_Click(object sender, RoutedEventArgs e)
        {
            // With no records mintTotalPageNo is 0, and ShowDataOfCurPage pulls this up to page 1.
            mintCurPageNo = mintTotalPageNo;
            ShowDataOfCurPage(mintCurPageNo);
        }

        private void btnPrevPage_Click(object sender, RoutedEventArgs e)
        {
            // Moves back only from page 2 or later. Otherwise the page is clamped to at least 1
            // without redrawing.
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

        private void btnNextPage_Click(object sender, RoutedEventArgs e)
        {
            // At or past the last page, the page is pinned to the total without redrawing; with no
            // records that sets it to 0.
            if (mintCurPageNo >= mintTotalPageNo)
            {
                mintCurPageNo = mintTotalPageNo;
            }
            else
            {
                mintCurPageNo = mintCurPageNo + 1;
                ShowDataOfCurPage(mintCurPageNo);
            }
        }

        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            // Uses the default true, so the connection is closed before and after the reload,
            // unlike the constructor's load.
            RefreshGrid();
        }

        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            // Only clears the filters; the user must search again to see the effect.
            ClearCtrls();
        }

        private void btnAddNew_Click(object sender, RoutedEventArgs e)
        {

            try
            {
                MainWindow mw = (MainWindow)Window.GetWindow(this);

                // Opens the add tab with no receipt id.
                mw.OpenTab(sender, e, 250, Mode.OPType.ADD);

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
            }
        }

        private void txtKeywords_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter raises the search button's Click, so typing and clicking take the same path.
            if (e.Key == Key.Enter)
            {
                //Query 
                btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
        }

        /// <summary>
        /// Admins always pass. Other users need ReceiptEdit equal to 1, and then either
        /// EditOtherVoucher equal to 1 or to be the receipt's creator. If created_by cannot be
        /// parsed, Int32.Parse throws, the catch shows the message, and the result stays false.
        /// </summary>
        private bool HasRightModifyVoucher(string strID, bool blnShowMsg = true)
        {
            bool blnResult = false;

            try
            {
                if (Var.gUser.IsAdmin == Convert.ToInt32(1))
                {
                    blnResult = true;
                }
                else
                {
                    // Without ReceiptEdit the result is false with no message, even when
                    // blnShowMsg is true.
                    if (Var.gUser.ReceiptEdit == Convert.ToInt32(1))
                    {
                        if (Var.gUser.EditOtherVoucher == Convert.ToInt32(1))
                        {
                            blnResult = true;
                        }
                        else
                        {
                            //Need to know if this person is the creator of this voucher for deterimation of his/her rights to view/edit/del
                            Int32 intCreatorID = Int32.Parse(MysqlClass.GetOneFieldValue("select created_by from receipt where receipt_id=" + strID));

                            //If yes, he/she can view or can edit
                            if (intCreatorID == Var.gUser.UserID)
                            {
                                blnResult = true;
                            }
                            else
                            {
                                //The person is not the creator of this voucher
                                if (blnShowMsg)
                                {
                                    MessageBox.Show(PblFunction.ReadTextFromLanguage("30032"));
                                }
                                blnResult = false;
                            }
                        }
                    }

                }   
            }

            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
            }

            return blnResult;
        }

        private void grd_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // mstrRowID is null when no row is selected, so a double-click with no selection
                // does nothing.
                if (mstrRowID == null)
                {
                    return;
                }

                MainWindow mw = (MainWindow)Window.GetWindow(this);
                // blnShowMsg is false, so a user without edit rights gets the view tab with no
                // popup.
                if (HasRightModifyVoucher(mstrRowID, false))
                {
                    mw.OpenTab(sender, e, 250, Mode.OPType.MODIFY, mstrRowID);
                }
                else
                {
                    mw.OpenTab(sender, e, 250, Mode.OPType.VIEW, mstrRowID);
                }


            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
            }
        }

        private void grd_MouseLeave(object sender, MouseEventArgs e)
        {
            // Var.SmallTooltip is shared, so it is closed whenever the pointer leaves the grid.
            Var.SmallTooltip.IsOpen = false;
        }

        private void cboPayee_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Ignored during construction, when loading the payee list can raise this event.
            if (mblnFirstTimeLoad)
            {
                return;
            }

            //Query 
            btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }

        private void dateVoucherFrom_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {

            if (mblnFirstTimeLoad)
            {
                return;
            }

            // Searches only when both dates are set and To is not before From; a reversed range
            // waits until the user corrects it.
            if (dateVoucherFrom.SelectedDate != null && dateVoucherTo.SelectedDate != null 
                && dateVoucherTo.SelectedDate >= dateVoucherFrom.SelectedDate)
            {
                //Query 
                btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
        }

        private void uc_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The flag is cleared in ShowDataOfCurPage's finally block, so a pending refresh
                // runs once for each time it is set. Loaded can fire again whenever the control
                // re-enters the visual tree.
                if (Var.NeedRefreshReceiptQuery)
                {
                    btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                }
            }

            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
            }

        }

        private void grd_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                Var.SmallTooltip.IsOpen = false;

                // Remembers the selected row's receipt_id for the double-click handler, or null
                // when the selection is empty.
                if (grd.SelectedItem != null)
                {
                    DataRowView rowCurrent = (DataRowView)grd.SelectedItem;
                    mstrRowID = rowCurrent.Row["receipt_id"].ToString();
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
            finally
            {
            }

        }

        private void mnuitemCopyCell_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Marks the routed event handled so it does not continue to parent elements.
                e.Handled = true;

                Var.SmallTooltip.IsOpen = false;

                DataGridCellInfo currCell = grd.CurrentCell;

                // With no current cell there is nothing to copy.
                if (currCell.Column == null)
                {
                    return;
                }

                currCell.Column.GetCellContent(currCell.Item);

                //Get the column_index of current cell
                if (currCell.Column.DisplayIndex != 0)
                {
                    string strValue = ((TextBlock)currCell.Column.GetCellContent(currCell.Item)).Text;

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
            finally
            {
            }

        }

        /// <summary>
        /// Change rows of each page
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cboRowsOfEachPage_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Before the first load there is no data to re-slice.
            if (mDataSet == null) { return; }
           
            // Returns to page 1, because the old page number may not exist under the new page
            // size.
            mintCurPageNo = 1;
            ShowDataOfCurPage(mintCurPageNo);


        }

        /// <summary>
        /// Show data of current page
        /// </summary>
        /// <param name="intCurPageNo"></param>
        private void ShowDataOfCurPage(int intCurPageNo)
        {
            // Reads the page size, works out the page count, clamps the requested page, sets the
            // navigation buttons, and then binds a copy of that page's rows with rights stamped on
            // each one.
            try
            {
                int intStartIndex;
                int intEndIndex;

                Int32 intRows;

                if (cboRowsOfEachPage.SelectedItem == null)
                {
                    intRows = 12;
                }
                else
                {
                    // The page size comes from the selected combo row's rows_of_show column.
                    intRows = Int32.Parse((cboRowsOfEachPage.SelectedItem as DataRowView)["rows_of_show"].ToString());
                }

                mintRowsOfEachPage = intRows;

                //Get how many records
                Int32 intTotalRecords = mDataSet.Tables[0].Rows.Count;

                txtTotalRecords.Text = Convert.ToString(intTotalRecords);

                //Get how many pages
                mintTotalPageNo = intTotalRecords / intRows;

                // Rounds up: 25 records at 10 per page gives 2 with a remainder of 5, so 3 pages.
                if (intTotalRecords % intRows > 0)
                {
                    mintTotalPageNo += 1;
                }

                //Check current page number
                if (intCurPageNo < 1)
                {
                    intCurPageNo = 1;
                }
                else if (intCurPageNo > mintTotalPageNo)
                {
                    // With no records the total is 0, so a requested page 1 becomes 0 and the
                    // label reads "0 / 0".
                    intCurPageNo = mintTotalPageNo;
                }

                mintCurPageNo = intCurPageNo;

                //Show current page number
                txtCurPageNo.Text = intCurPageNo.ToString() + " / " + mintTotalPageNo.ToString();

                // With one page or none, every navigation button is hidden. Otherwise the first
                // page hides First and Prev, a middle page shows all four, and the last page hides
                // Next and Last.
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

                //Get data of selected range
                Int32 i;
                DataTable dtTemp = new DataTable();
                // Clone copies only the schema. ImportRow copies each row's values, so the rights
                // written below change this page copy and not mDataSet.
                dtTemp = mDataSet.Tables[0].Clone();


                //Start record id
                intStartIndex = intRows * (intCurPageNo - 1);

                // Page 0 would give a negative start index, so it is raised to 0.
                if (intStartIndex < 0)
                {
                    intStartIndex = 0;
                }

                //End record id
                intEndIndex = intStartIndex + intRows - 1;

                // For example, page 3 of 25 records at 10 per page spans 20 to 29, clamped to 24,
                // so 5 rows. With no records the end becomes -1 and the loop adds nothing.
                if (intEndIndex > (intTotalRecords - 1))
                {
                    intEndIndex = intTotalRecords - 1;
                }

                for (i = intStartIndex; i <= intEndIndex; i++)
                {
                    dtTemp.ImportRow(mDataSet.Tables[0].Rows[i]);
                }

                //Get "Custom Edit/Delete buttion Visibility"
                // has_right_edit: 0 no, 1 yes
                // has_right_delete: 0 no, 1 yes
                for (i = 0; i < dtTemp.Rows.Count; i++)
                {
                    Int32 intHasRightEdit = 0;
                    Int32 intHasRightDelete = 0;

                    // A null or non-numeric created_by makes Int32.Parse throw; the catch shows
                    // the message and the grid is not rebound.
                    Int32 intCreatorID = Int32.Parse(dtTemp.Rows[i]["created_by"].ToString());

                    //If he/she is admin, he/she can both edit and delete
                    if (Var.gUser.IsAdmin == Convert.ToInt32(1))
                    {
                        intHasRightEdit = 1;
                        intHasRightDelete = 1;
                    }
                    //If he is not admin but he/she is the creator, his/her edit/delete rights apply
                    else if (intCreatorID == Var.gUser.UserID)
                    {
                        if (Var.gUser.ReceiptEdit == Convert.ToInt32(1))
                        {
                            intHasRightEdit = 1;
                        }
                        if (Var.gUser.ReceiptDelete == Convert.ToInt32(1))
                        {
                            intHasRightDelete = 1;
                        }
                        
                    }
                    //If he is not admin but has right to edit/delete other's voucher, his/her edit/delete rights apply
                    else if (Var.gUser.EditOtherVoucher == Convert.ToInt32(1))
                    {
                        if (Var.gUser.ReceiptEdit == Convert.ToInt32(1))
                        {
                            intHasRightEdit = 1;
                        }
                        if (Var.gUser.ReceiptDelete == Convert.ToInt32(1))
                        {
                            intHasRightDelete = 1;
                        }
                    }

                    dtTemp.Rows[i]["has_right_edit"] = intHasRightEdit;
                    dtTemp.Rows[i]["has_right_delete"] = intHasRightDelete;
                }

                // The grid binds to the page copy's view, so rows outside the current page are
                // never shown.
                grd.ItemsSource = dtTemp.DefaultView;
                dtTemp.Dispose();

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // Clears the pending-refresh flag even when showing the page failed.
                Var.NeedRefreshReceiptQuery = false;
            }
        }

    }
}
