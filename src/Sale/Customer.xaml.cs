/*
 * Shows a paged, filterable grid of the current owner's customer records, from which the user can
 * add, view, edit, import and delete customers or open their exclusive-price tab. RefreshGrid
 * reruns the query in LoadDataFromDB into mDataSet. ShowDataOfCurPage then copies one page of rows
 * into a separate table, fills per-row due totals, addresses, price level names and permission
 * flags, and binds that table to the grid. The filter boxes and Enter in the keyword box raise the
 * search button's click, which refreshes; the paging buttons only redraw from the cached mDataSet.
 * Child dialogs report changes through the static Feedback flag, which the handlers test after
 * each dialog closes to decide whether to refresh.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MySql.Data.MySqlClient;

namespace seltalor.Sale
{
    /// <summary>
    /// Interaction logic for Customer.xaml
    /// </summary>
    public partial class Customer : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Holds the last query result as a single table, so page changes are redrawn from it
        /// without a database trip. It is null until the first load.
        /// </summary>
        DataSet mDataSet = null;

        /// <summary>
        /// One-based page being shown; ShowDataOfCurPage clamps it to the valid range and writes
        /// back the value it used.
        /// </summary>
        private int mintCurPageNo = 1;
        /// <summary>
        /// Page count from the last ShowDataOfCurPage call; it is 0 when the result is empty.
        /// </summary>
        private int mintTotalPageNo;
        /// <summary>
        /// Page size used for row-header numbering; ShowDataOfCurPage overwrites it with the size
        /// it actually used, which is 12 when no page size is selected.
        /// </summary>
        private int mintRowsOfEachPage = 10;
        /// <summary>
        /// Static, so it is shared by every Customer instance; child windows set it through
        /// Feedback and each redraw clears it.
        /// </summary>
        private static bool mblnNeedRefreshData = false;
        /// <summary>
        /// Row id and edit right of the selected grid row, cached by grd_SelectionChanged for the
        /// double-click handler; they are null and 0 when nothing is selected.
        /// </summary>
        private string mstrCustomerID = null;
        private int mintHasRightEdit = 0;

        public Customer()
        {
            try
            {
                InitializeComponent();
                // The lookups are loaded before the first query because LoadDataFromDB reads the
                // filter boxes' selections.
                InitCtrls();
                RefreshGrid();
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
                string strSQL;

                strSQL = "select category_id,category_name from customer_category"
                            + " where owner_id=" + MyClass.Var.gstrOwnerID
                            + " order by category_name ";

                // Fills the category box from this owner's categories, ordered by name.
                seltalor.MyClass.SysFunction.cboLoadFromDB(cboCustomerCategory, strSQL, true, false, 0);

                cboPriceLevel.ItemsSource = MyClass.Var.glstPriceLevel;

                seltalor.MyClass.SysFunction.cboLoadPaging(cboRowsOfEachPage, 0);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        //-------------------- Data Source start ----------------------------------------------------------
        public void RefreshGrid()
        {
            try
            {
                // Always requeries before redrawing, so the current page number is kept and is
                // only clamped if the new result has fewer pages.
                LoadDataFromDB();
                ShowDataOfCurPage(mintCurPageNo);
                if (mblnNeedRefreshData)
                {
                    mblnNeedRefreshData = false;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Builds the customer query from the keyword, category and price-level filters and
        /// replaces mDataSet with its result, stored in a table named Search. The connection is
        /// closed before the query and again in finally, whatever the outcome. If the fill fails,
        /// the error is shown and mDataSet stays an empty DataSet, so the following
        /// ShowDataOfCurPage fails on Tables[0] and shows its own message.
        /// </summary>
        private void LoadDataFromDB()
        {
            string strSQL;
            string strFilterSourceSQL="";
            MySqlCommand objCMD;
            MySqlDataAdapter objDataAdapter;

            try
            {
                MyClass.MysqlClass.CloseCnn();
                if (mDataSet != null)
                {
                    mDataSet.Clear();
                    mDataSet = null;
                }

                mDataSet = new DataSet();

                // The empty and zero literal columns are placeholders that ShowDataOfCurPage fills
                // for each displayed row, so they must exist in the schema it clones. Only rows
                // whose type is 1 or 3 are listed, and distinct drops duplicate result rows.
                strSQL = "select distinct customer_supplier.row_id,customer_supplier.cs_name,customer_supplier.status_id,customer_supplier.type,customer_supplier.price_level_id,customer_supplier.is_reserved"
                       + ", customer_supplier.category_id,customer_supplier.description,'' as due_new,'' as addr_new, '' as status_name, customer_category.category_name, '' as price_level_name, 0 as has_right_edit,0 as has_right_ep,0 as has_right_delete "
                       + " from customer_supplier "
                       + " left join customer_category on customer_category.category_id=customer_supplier.category_id   "
                       + " where customer_supplier.owner_id=@owner_id  and (type=" + 1.ToString()
                        + " or type=" + 3.ToString() + ")";

                // check keywords
                string strKeywords = txtKeywords.Text.Trim();
                if (strKeywords.Length > 0)
                {
                    // The text after like comes from SqlLike; a blank or whitespace-only keyword
                    // adds no condition.
                    strFilterSourceSQL = strFilterSourceSQL +" and customer_supplier.cs_name like "+ MyClass.PblFunction.SqlLike(strKeywords);
                }

                // Check Customer Type
                if (cboCustomerCategory.SelectedValue != null && cboCustomerCategory.SelectedValue.ToString().Length > 0)
                {
                    // An empty selected value counts as no filter.
                    strFilterSourceSQL = strFilterSourceSQL + " and customer_supplier.category_id=@category_id";
                }

                // Check Price Level
                if (cboPriceLevel.SelectedValue != null && cboPriceLevel.SelectedValue.ToString().Length > 0)
                {
                    strFilterSourceSQL = strFilterSourceSQL + " and customer_supplier.price_level_id=@price_level_id";
                }


                // With no filter the base query runs unchanged.
                if (strFilterSourceSQL.Length > 0)
                {
                    strSQL += strFilterSourceSQL;
                }

                // order by
                strSQL += " order by customer_supplier.is_reserved desc,customer_supplier.cs_name asc ";

                objCMD = new MySqlCommand(strSQL, MyClass.MysqlClass.Connection);
                objCMD.Parameters.AddWithValue("@owner_id", MyClass.Var.gstrOwnerID);
                // Each parameter is added under the same test that added its placeholder, so
                // the SQL and parameter list always match.
                if (cboCustomerCategory.SelectedValue != null && cboCustomerCategory.SelectedValue.ToString().Length > 0)
                {
                    objCMD.Parameters.AddWithValue("@category_id", cboCustomerCategory.SelectedValue.ToString());
                }
                if (cboPriceLevel.SelectedValue != null && cboPriceLevel.SelectedValue.ToString().Length > 0)
                {
                    objCMD.Parameters.AddWithValue("@price_level_id", cboPriceLevel.SelectedValue.ToString());
                }
                objDataAdapter = new MySqlDataAdapter(objCMD);
                // Fill adds exactly one table here, so Tables[0] in ShowDataOfCurPage refers to
                // this result.
                objDataAdapter.Fill(mDataSet, "Search");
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
        //-------------------- Data Source end ----------------------------------------------------------

        private void cboCustomerCategory_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selecting a category reruns the search through the button's click handler, so every
            // refresh follows one path.
            btnSearch.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
        }

        private void btnFirstPage_Click(object sender, RoutedEventArgs e)
        {
            mintCurPageNo = 1;
            ShowDataOfCurPage(mintCurPageNo);
        }

        private void btnLastPage_Click(object sender, RoutedEventArgs e)
        {
            // With an empty result mintTotalPageNo is 0, and ShowDataOfCurPage then shows page 0
            // with no rows.
            mintCurPageNo = mintTotalPageNo;
            ShowDataOfCurPage(mintCurPageNo);
        }

        private void btnPrevPage_Click(object sender, RoutedEventArgs e)
        {
            // On the first page nothing is redrawn; the value is only held at 1.
            if (mintCurPageNo <= 1)
            {
                mintCurPageNo = 1;
            }
            else
            {
                mintCurPageNo--;
                ShowDataOfCurPage(mintCurPageNo);
            }
        }

        private void btnNextPage_Click(object sender, RoutedEventArgs e)
        {
            // On the last page nothing is redrawn; the value is only held at the page count.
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

        /// <summary>
        /// This handler is also reached from Enter in the keyword box and from both filter boxes'
        /// selection changes.
        /// </summary>
        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            RefreshGrid();
        }

        private void txtKeywords_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                btnSearch.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
            }
        }

        private void cboRowsOfEachPage_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // If the page-size box changes before the first load, for example during InitCtrls,
            // this return keeps ShowDataOfCurPage from reading a null mDataSet.
            if (mDataSet == null)
            {
                return;
            }

            // A new page size restarts at page 1, because the old page number may not exist under
            // the new size.
            mintCurPageNo = 1;
            ShowDataOfCurPage(mintCurPageNo);
        }

        private void imgDelete_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            bool blnRefreshGrid = false;

            try
            {
                // The clicked image's Tag carries the customer's row id.
                string intCustomerID = (sender as System.Windows.Controls.Image).Tag.ToString();
                // Stops when IsUsingCustomer reports that the customer is in use.
                if (MyClass.CustomerClass.IsUsingCustomer(intCustomerID, true)) return;

                MyClass.MysqlClass.CloseCnn();
                string strSQL = "select cs_name from customer_supplier where row_id=" + intCustomerID;
                // The name is fetched only to show it in the confirmation text.
                string strCSName = MyClass.MysqlClass.GetOneFieldValue(strSQL);

                if (MessageBox.Show(MyClass.PblFunction.ReadTextFromLanguage("30020") + "(" + strCSName + ")"
                    , MyClass.PblFunction.ReadTextFromLanguage("30021"), System.Windows.MessageBoxButton.OKCancel) == System.Windows.MessageBoxResult.OK)
                {
                    // Only a true result from DeleteCustomer triggers the refresh below; Cancel or
                    // an exception leaves blnRefreshGrid false.
                    blnRefreshGrid = MyClass.DeleteClass.DeleteCustomer(intCustomerID);
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (blnRefreshGrid)
                {
                    RefreshGrid();
                    MyClass.SysFunction.SetFlagOfCustomer(true);
                    MessageBox.Show(MyClass.PblFunction.ReadTextFromLanguage("30018"));
                }
            }
        }
        private void grd_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            // Numbers rows across pages. With 10 rows per page, the first row on page 2 has index
            // 0 and gets header 0 + 1 + (2 - 1) * 10 = 11. This relies on mintRowsOfEachPage
            // holding the size ShowDataOfCurPage used.
            e.Row.Header = e.Row.GetIndex() + 1+((mintCurPageNo-1)*mintRowsOfEachPage);
        }

        private void btnAddNew_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Cleared before the dialog opens, so only a Feedback call made while the dialog
                // is open can trigger the refresh below.
                mblnNeedRefreshData = false;

                seltalor.Sale.CustomerSetupWindow w = new CustomerSetupWindow();
                w.Owner = Window.GetWindow(this);

                // ADD passes no customer id, while MODIFY and VIEW pass the row id.
                w.ReceiveData(Mode.OPType.ADD, null);
                w.ShowDialog();
                if (mblnNeedRefreshData)
                {
                    RefreshGrid();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Opens the setup dialog in modify mode for the given row id and refreshes afterwards if
        /// the dialog reported a change. The flag is not cleared first; this depends on the last
        /// redraw having left it false.
        /// </summary>
        private void ShowCustomerEdit(string strCustomerID)
        {
            try
            {
                CustomerSetupWindow w = new CustomerSetupWindow();
                w.Owner = Window.GetWindow(this);

                w.ReceiveData(Mode.OPType.MODIFY, strCustomerID);
                w.ShowDialog();
                if (mblnNeedRefreshData)
                {
                    RefreshGrid();
                }
            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void imgEdit_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                string intCustomerID = (sender as System.Windows.Controls.Image).Tag.ToString();
                // An empty Tag means there is no row id, so nothing opens.
                if (intCustomerID.Length <= 0) return;

                ShowCustomerEdit(intCustomerID);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void btnImport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Import is refused with a message when the user is on an expired online trial.
                if (MyClass.Var.gblnIsUsingOnlineTrial && MyClass.Var.gblnHasExpired)
                {
                    System.Windows.MessageBox.Show(MyClass.PblFunction.ReadTextFromLanguage("30227"));
                    return;
                }

                mblnNeedRefreshData = false;
                CustomerImportWindow w=new CustomerImportWindow();
                w.Owner = Window.GetWindow(this);
                w.ShowDialog();
                if (mblnNeedRefreshData)
                {
                    RefreshGrid();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Even in view mode the grid is refreshed if the dialog set the flag through Feedback.
        /// </summary>
        private void imgView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                string intCustomerID = (sender as System.Windows.Controls.Image).Tag.ToString();
                if (intCustomerID.Length <= 0) return;

                CustomerSetupWindow w = new CustomerSetupWindow();
                w.Owner = Window.GetWindow(this);
                w.ReceiveData(Mode.OPType.VIEW, intCustomerID);
                w.ShowDialog();

                if (mblnNeedRefreshData)
                {
                    RefreshGrid();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void imgExclusivePriceSettings_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                string strCustomerID = (sender as System.Windows.Controls.Image).Tag.ToString();

                // The cast expects the control to be hosted in MainWindow; with any other host the
                // cast throws and the exception is shown.
                MainWindow w = (MainWindow)Window.GetWindow(this);
                w.OpenTab(sender, e, Mode.HandlerMsgID.MSG_OPEN_TAB_EXCLUSIVEPRICE, -1, strCustomerID, null, null);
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
                // Uses the row cached by grd_SelectionChanged, so nothing happens when no row is
                // selected.
                if (mstrCustomerID == null) return;

                // Editing needs both the user's CustomerEdit right and the row's computed edit
                // right, which is 0 on reserved rows.
                if (MyClass.Var.gUser.CustomerEdit==1 && mintHasRightEdit == 1)
                {
                    ShowCustomerEdit(mstrCustomerID);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void grd_MouseLeave(object sender, MouseEventArgs e)
        {
            // Closes the shared copy tooltip so it does not stay open after the pointer leaves the
            // grid.
            MyClass.Var.SmallTooltip.IsOpen = false;
        }

        private void cboPriceLevel_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            btnSearch.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
        }

        private void grd_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                MyClass.Var.SmallTooltip.IsOpen = false;

                if (grd.SelectedItem != null)
                {
                    DataRowView dr;
                    dr = (DataRowView)grd.SelectedItem;

                    mstrCustomerID = dr.Row["row_id"].ToString();
                    // has_right_edit is filled by ShowDataOfCurPage, so it reflects the current
                    // user's rights for this row.
                    mintHasRightEdit = int.Parse(dr.Row["has_right_edit"].ToString());
                }
                else
                {
                    mstrCustomerID = null;
                    mintHasRightEdit = 0;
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
                DataGridCellInfo currentCell = grd.CurrentCell;
                if (currentCell.Column == null) return;

                currentCell.Column.GetCellContent(currentCell.Item);

                // Columns at display index 0 and 4 are not copied. Any other cell must render as a
                // TextBlock, or the cast throws and the error is shown.
                if (currentCell.Column.DisplayIndex > 0 && currentCell.Column.DisplayIndex !=4)
                {
                    System.Windows.Controls.TextBlock depObj = (System.Windows.Controls.TextBlock)currentCell.Column.GetCellContent(currentCell.Item);
                    string strValue = depObj.Text;
                    if (strValue.Length > 0)
                    {
                        // Empty cells are not copied.
                        MyClass.SysFunction.CopyAndShowTooltip(strValue);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        
        //-------------------------- static methods start-------------------------------

        /// <summary>
        /// 从子窗口通知主窗口是否需要刷新数据
        /// </summary>
        /// <param name="blnNeedRefershData">参数，true=需要刷新数据；false=不需要刷新数据</param>
        public static void Feedback(bool blnNeedRefershData)
        {
            // Static so that a child window can signal without a reference to this control. The
            // flag is shared by every instance, and each handler that opens a dialog checks it
            // after the dialog closes.
            mblnNeedRefreshData = blnNeedRefershData;
        }
        //--------------------- Static methods end----------------------------------------------

        //----------------Display data of current page /start --------------------------------
        private void ShowDataOfCurPage(int intCurPageNo)
        {
            // Builds the requested page from mDataSet. It computes the page count, clamps the page
            // number, sets the paging buttons, copies the page's rows into a new table, fills the
            // placeholder columns for each row and binds that table to the grid.
            try
            {
                string strRowID;
                string strDue;
                int intRowsOfEachPage;
                int intDataIndexStart;
                int intDataIndexEnd;
                int intTotalRecords;
                int i;
                int intPriceLevelID;
                int intHasRightEdit;
                int intHasRightEP;
                int intHasRightDelete;

                if (cboRowsOfEachPage.SelectedItem == null)
                {
                    // With no page size selected, 12 rows per page are used.
                    intRowsOfEachPage = 12;
                }
                else
                {
                    // Each row of the page-size box carries its size in rows_of_show.
                    intRowsOfEachPage = int.Parse((cboRowsOfEachPage.SelectedItem as DataRowView)["rows_of_show"].ToString());
                }

                // Stored so that grd_LoadingRow numbers rows with the size used here.
                mintRowsOfEachPage = intRowsOfEachPage;

                intTotalRecords = mDataSet.Tables[0].Rows.Count;
                txtTotalRecords.Text = System.Convert.ToString(intTotalRecords);

                // Ceiling division: 23 records at 10 per page give 2 full pages plus 1 for the
                // remaining 3, so 3 pages.
                mintTotalPageNo = intTotalRecords / intRowsOfEachPage;
                if ((intTotalRecords % intRowsOfEachPage) > 0) mintTotalPageNo += 1;

                // With no records mintTotalPageNo is 0, so page 1 is clamped down to 0 and the
                // label reads 0 / 0.
                if (intCurPageNo < 1)
                {
                    intCurPageNo = 1;
                }
                else
                {
                    if (intCurPageNo > mintTotalPageNo) intCurPageNo = mintTotalPageNo;
                }
                mintCurPageNo = intCurPageNo;
                txtCurPageNo.Text = intCurPageNo.ToString() + " / " + mintTotalPageNo.ToString();

                // The paging buttons are hidden when there is at most one page. Otherwise first
                // and previous are hidden on page 1, and next and last are hidden on the last
                // page.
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
                    else
                    {
                        if (intCurPageNo > 1 && intCurPageNo < mintTotalPageNo)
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
                }

                // Get Data
                DataTable objDataTable = new DataTable();
                // Clone copies only the schema, so the page table starts empty with the same
                // columns, placeholders included.
                objDataTable = mDataSet.Tables[0].Clone();

                // Page 3 at 10 rows starts at index 20, and the end index 29 is clamped to 22 when
                // there are 23 records, so 3 rows are imported. For page 0 of an empty result, the
                // start -10 becomes 0 and the end becomes -1, so no row is copied.
                intDataIndexStart = intRowsOfEachPage * (intCurPageNo - 1);
                if (intDataIndexStart < 0) intDataIndexStart = 0;

                intDataIndexEnd = intDataIndexStart + intRowsOfEachPage - 1;
                if (intDataIndexEnd > (intTotalRecords - 1)) intDataIndexEnd = intTotalRecords - 1;

                for (i = intDataIndexStart; i <= intDataIndexEnd; i++)
                {
                    // ImportRow copies the row, so filling the placeholders below leaves mDataSet
                    // unchanged.
                    objDataTable.ImportRow(mDataSet.Tables[0].Rows[i]);
                }

                for (i = 0; i < objDataTable.Rows.Count; i++)
                {
                    strRowID = objDataTable.Rows[i]["row_id"].ToString();
                    // The due and address lookups run once per displayed row, not for the whole
                    // result.
                    strDue = MyClass.CustomerClass.GetTotalDue(strRowID,null,null);

                    objDataTable.Rows[i]["due_new"] = strDue;
                    objDataTable.Rows[i]["addr_new"] = MyClass.CustomerClass.GetAllAddress(strRowID,true);

                    intHasRightEdit = 0;
                    intHasRightDelete = 0;
                    intHasRightEP = 0;

                    intPriceLevelID = int.Parse(objDataTable.Rows[i]["price_level_id"].ToString());
                    // Reserved rows keep all three rights at 0, whatever the user's own rights
                    // are.
                    if (int.Parse(objDataTable.Rows[i]["is_reserved"].ToString()) == 0)
                    {
                        // Admins get edit and delete on unreserved rows; other users get each
                        // right only if their own flag for it is 1.
                        if (MyClass.Var.gUser.IsAdmin == 1)
                        {
                            intHasRightEdit = 1;
                            intHasRightDelete = 1;
                        }
                        else
                        {
                            if (MyClass.Var.gUser.CustomerEdit == 1) intHasRightEdit = 1;
                            if (MyClass.Var.gUser.CustomerDelete == 1) intHasRightDelete = 1;
                        }

                        // The exclusive-price right is only given on unreserved rows whose price
                        // level id is 3, and only to admins or users with EPView.
                        if (intPriceLevelID == 3)
                        {
                            if (MyClass.Var.gUser.IsAdmin == 1 || MyClass.Var.gUser.EPView == 1)
                            {
                                intHasRightEP = 1;
                            }
                        }
                    }

                    objDataTable.Rows[i]["has_right_edit"] = intHasRightEdit;
                    objDataTable.Rows[i]["has_right_ep"] = intHasRightEP;
                    objDataTable.Rows[i]["has_right_delete"] = intHasRightDelete;

                    string strPriceLevelID = objDataTable.Rows[i]["price_level_id"].ToString();
                    if (strPriceLevelID != null && strPriceLevelID.Length > 0)
                    {
                        intPriceLevelID = int.Parse(strPriceLevelID);
                        // Ids other than 1, 2 and 3 keep the empty price_level_name from the
                        // query.
                        switch (intPriceLevelID)
                        {
                            case 1:
                                {
                                    objDataTable.Rows[i]["price_level_name"] = MyClass.PblFunction.ReadTextFromLanguage("10017");
                                    break;
                                }
                            case 2:
                                {
                                    objDataTable.Rows[i]["price_level_name"] = MyClass.PblFunction.ReadTextFromLanguage("10018");
                                    break;
                                }
                            case 3:
                                {
                                    objDataTable.Rows[i]["price_level_name"] = MyClass.PblFunction.ReadTextFromLanguage("20418");
                                    break;
                                }
                        }
                    }
                }

                grd.ItemsSource = objDataTable.DefaultView;
                objDataTable.Dispose();

                // Any redraw, including a paging click, clears a pending Feedback flag.
                if (mblnNeedRefreshData)
                {
                    mblnNeedRefreshData = false;
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return;
            }
        }
        //----------------Display data of current page /end --------------------------------
    }
}
