/*
 * Lets a user view and edit one customer's exclusive prices for goods: picking a customer loads
 * that customer's rows from customer_exclusive_price into mcolGoodsChose, and ShowGoodsForPaging
 * copies one page of that list into mcolGoodsOfCurPage, the grid's item source. Price edits only
 * mark rows with NeedToSave, and Save writes every marked row back in a single transaction,
 * clearing the flags after commit. Adding a product inserts its database row at once, and deleting
 * removes its row at once; the local lists are then updated to match. Because a reload clears
 * mcolGoodsChose, CanBeContinued offers to save pending edits before a customer switch or a
 * search. The shared fields mstrCustomerID, mintCurPageNo and mintRowsOfEachPage carry state
 * between these steps.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections.ObjectModel;

using seltalor.MyClass;

namespace seltalor.Sale
{
    /// <summary>
    /// ExclusivePrice.xaml 的交互逻辑
    /// </summary>
    public partial class ExclusivePrice : UserControl
    {
        /// <summary>
        /// Master list of every exclusive-price row loaded for the current customer. Save,
        /// NeedToSave, the LostFocus handlers and AddToCart all work on this list, never on the
        /// page slice.
        /// </summary>
        private ObservableCollection<GoodsChoseClass> mcolGoodsChose = new ObservableCollection<GoodsChoseClass>();
        /// <summary>
        /// Slice of mcolGoodsChose for the page on screen, and the grid's ItemsSource.
        /// ShowGoodsForPaging clears and refills it, so changes meant to persist must also be made
        /// in mcolGoodsChose.
        /// </summary>
        private ObservableCollection<GoodsChoseClass> mcolGoodsOfCurPage = new ObservableCollection<GoodsChoseClass>();
        /// <summary>
        /// Full customer list kept unfiltered so cboCustomer_KeyUp can build filtered views from it
        /// and restore it when the search text is cleared.
        /// </summary>
        private ObservableCollection<CustomerClass> mcolCustomers = new ObservableCollection<CustomerClass>();
        /// <summary>
        /// Column position of the barcode column in grdGoods; InitCtrls shows or hides it from the
        /// system barcode setting.
        /// </summary>
        private const int GRID_INDEX_BARCODE = 2;
  
        /// <summary>
        /// Page count computed by ShowGoodsForPaging from the record count; the next and last page
        /// buttons read it.
        /// </summary>
        private int mintTotalPageNo;
        /// <summary>
        /// One-based page number; ShowGoodsForPaging clamps it to the valid range and writes back
        /// the clamped value.
        /// </summary>
        private int mintCurPageNo = 1;
        /// <summary>
        /// Rows per page from the last ShowGoodsForPaging call, cached so grdGoods_LoadingRow can
        /// number rows across pages.
        /// </summary>
        private int mintRowsOfEachPage = 10;  
        
        /// <summary>
        /// Customer whose rows are in mcolGoodsChose. Save, delete and AddToCart use this field
        /// rather than the combo box, so it must be set before any of them runs.
        /// </summary>
        private string mstrCustomerID;

        /// <summary>
        /// Sets up the control in order: the grid must exist (InitializeComponent) before InitCtrls
        /// touches its columns, then the customer list is loaded, then buttons are shown or hidden
        /// by permission.
        /// </summary>
        public ExclusivePrice()
        {
            // The helper methods catch their own errors, so this outer handler mainly reports a
            // failure in InitializeComponent; any step after a throw is skipped.
            try
            {
                InitializeComponent();
                InitCtrls();
                LoadCustomers();
                
                Permission();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Shows the add, import and save buttons only to users with exclusive-price edit rights or
        /// admin rights; everyone else gets them collapsed, so the page becomes read-only for them.
        /// </summary>
        private void Permission()
        {
            try
            {
                if (Var.gUser.EPEdit == 1 || Var.gUser.IsAdmin == 1)
                {
                    btnAddGoods.Visibility = Visibility.Visible;
                    btnImport.Visibility = Visibility.Visible;
                    btnSave.Visibility = Visibility.Visible;
                }
                else
                {
                    btnAddGoods.Visibility = Visibility.Collapsed;
                    btnImport.Visibility = Visibility.Collapsed;
                    btnSave.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Filters the customer combo as the user types, searching the names in mcolCustomers and
        /// opening the drop-down with the matches.
        /// </summary>
        private void cboCustomer_KeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                string strKeywords = cboCustomer.Text.Trim();

                // Empty text brings back the full list, but only when the combo is showing a
                // filtered subset; reassigning the source on every key would lose the current
                // selection for no gain.
                if (strKeywords == null || strKeywords.Length <= 0)
                {
                    if (cboCustomer.Items.Count != mcolCustomers.Count)
                    {
                        //为了多次输入还是显示原来selectedValue
                        cboCustomer.ItemsSource = null;
                        cboCustomer.ItemsSource = mcolCustomers;
                    }
                    return;
                }


                //模糊搜索
                ObservableCollection<CustomerClass> col = new ObservableCollection<CustomerClass>();
                col.Clear();
                // Contains is case-sensitive, so a name matches when it contains the keyword as
                // typed, fully lowercased or fully uppercased. For keyword "Ab", the names "xAb",
                // "abc" and "ABC" match, while "aB" does not.
                foreach (var item in mcolCustomers)
                {
                    if (item != null && item.customer_name != null)
                    {
                        if (item.customer_name.Contains(strKeywords) || item.customer_name.Contains(strKeywords.ToLower())
                            || item.customer_name.Contains(strKeywords.ToUpper()))
                        {
                            col.Add(item);   
                        }
                    } 
                }
                // Clearing ItemsSource first makes the combo rebind to the new collection.
                // SelectedIndex -1 leaves nothing picked, so no customer is loaded until the user
                // chooses one; cboCustomer_SelectionChanged ignores the resulting null selection.
                cboCustomer.ItemsSource = null;
                cboCustomer.ItemsSource = col;
                cboCustomer.SelectedIndex = -1;
                cboCustomer.IsDropDownOpen = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Fills mcolCustomers and the combo through the shared helper, then clears the reload flag
        /// so uc_Loaded won't fetch customers again until something sets it.
        /// </summary>
        private void LoadCustomers()
        {
            try
            {
                SysFunction.LoadCustomerToCol(mcolCustomers, cboCustomer, false, true, true);
                Var.NeedRefreshCustomer_ExclusivePrice = false; 
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Entry point for other screens to open this view on a given customer. A null ID leaves
        /// the current state alone.
        /// </summary>
        public void ReceiveData(string strCustomerID)
        {
            try
            {
                if (strCustomerID == null)
                {
                    return;
                }
                // The field is set before the combo is changed. Setting SelectedValue can raise
                // cboCustomer_SelectionChanged, which also stores the ID and reloads, so both
                // paths see the same customer.
                mstrCustomerID = strCustomerID;
                cboCustomer.SelectedValue = strCustomerID; 

                RefreshDatagrid(strCustomerID);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Applies the barcode setting to the grid, fills the rows-per-page combo and binds the
        /// grid to the page collection once. Later code only refills mcolGoodsOfCurPage and never
        /// replaces it.
        /// </summary>
        private void InitCtrls()
        {
            try
            {
                if (Var.gSysParas.EnabledBarcode)
                {
                    grdGoods.Columns[GRID_INDEX_BARCODE].Visibility = Visibility.Visible;
                }
                else
                {
                    grdGoods.Columns[GRID_INDEX_BARCODE].Visibility = Visibility.Collapsed;
                }

                // Fills the rows-per-page selector that ShowGoodsForPaging reads; its selection
                // change also resets paging to page 1.
                SysFunction.cboLoadPaging(cboRowsOfEachPage, 2);

                mcolGoodsChose.Clear();
                mcolGoodsOfCurPage.Clear();
                grdGoods.ItemsSource = null;
                grdGoods.ItemsSource = mcolGoodsOfCurPage;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Reloads the customer's rows from the database, redraws the page held in mintCurPageNo,
        /// and then decides whether the big-unit columns show. ShowGoodsForPaging clamps the page
        /// number, so a reload that shrinks the list still lands on a valid page.
        /// </summary>
        public void RefreshDatagrid(string strCustomerID)
        {
            // Wait cursor for the database round trip; the finally block always restores it.
            Mouse.OverrideCursor = Cursors.Wait;
            
            try
            {
                LoadDataFromDB(strCustomerID);

                ShowGoodsForPaging(mintCurPageNo);

                SetVisibleForBigUnit();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // The refresh flag is cleared even when loading fails, so btnImport_Click will not
                // trigger another reload for the same import.
                Var.NeedRefreshData_ExclusivePrice = false;
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Runs the keyword search for the selected customer. It first offers to save pending
        /// edits, since the reload replaces mcolGoodsChose and would drop them; Cancel aborts the
        /// search.
        /// </summary>
        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (CanBeContinued(true) == false)
                {
                    return;
                }
                if (cboCustomer.SelectedValue == null || cboCustomer.SelectedValue.ToString().Length <= 0)
                {
                    MessageBox.Show(PblFunction.ReadTextFromLanguage("30034"));
                    return;
                }

                // A new search always starts from the first page.
                mintCurPageNo = 1;
                // Uses the stored customer ID, not the combo's value; the two match once
                // cboCustomer_SelectionChanged or ReceiveData has run.
                RefreshDatagrid(mstrCustomerID);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }


        /// <summary>
        /// Shows grid columns 11 to 15 only when double units are enabled system-wide and at least
        /// one product on the current page uses them. It runs only from RefreshDatagrid, so
        /// changing pages later does not re-check this.
        /// </summary>
        private void SetVisibleForBigUnit()
        {
            try
            {
                bool blnNeedDoubleUnit = false;
                if (Var.gSysParas.EnabledDoubleUnits)
                {
                    for (int i = 0; i < mcolGoodsOfCurPage.Count; i++)
                    {
                        if (mcolGoodsOfCurPage[i].EnabledDoubleUnits)
                        {
                            blnNeedDoubleUnit = true;
                            break;
                        }
                    }
                }
                
                if (Var.gSysParas.EnabledDoubleUnits && blnNeedDoubleUnit)
                {
                    //只要一个产品启用双单位就全部显示出来
                    grdGoods.Columns[11].Visibility = Visibility.Visible;//保利价
                    grdGoods.Columns[12].Visibility = Visibility.Visible;//批发价
                    grdGoods.Columns[13].Visibility = Visibility.Visible;//专属价
                    grdGoods.Columns[14].Visibility = Visibility.Visible;//大单位换算率
                    grdGoods.Columns[15].Visibility = Visibility.Visible;//大单位换算率详细
                }
                else
                {
                    grdGoods.Columns[11].Visibility = Visibility.Collapsed;
                    grdGoods.Columns[12].Visibility = Visibility.Collapsed;
                    grdGoods.Columns[13].Visibility = Visibility.Collapsed;
                    grdGoods.Columns[14].Visibility = Visibility.Collapsed;
                    grdGoods.Columns[15].Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Works out the page count, clamps the requested page, sets the navigation buttons and
        /// copies that page's rows from mcolGoodsChose into mcolGoodsOfCurPage. Example: 23 records
        /// at 10 per page give 3 pages, and page 3 shows records 20 to 22.
        /// </summary>
        public void ShowGoodsForPaging(int intCurPageNo)
        {
            int intStart;
            int intStop;
            int intTotalRecords;
            int intRowsOfEachPage;
            int i;
            MySql.Data.MySqlClient.MySqlDataReader rsGoods = null;

            try
            {
                mintCurPageNo = intCurPageNo;

                // With nothing selected in the rows-per-page combo, 10 rows per page is used.
                if (cboRowsOfEachPage.SelectedValue == null)
                {
                    intRowsOfEachPage = 10;
                }
                else
                {
                    intRowsOfEachPage = int.Parse(cboRowsOfEachPage.SelectedValue.ToString());
                }
                mintRowsOfEachPage = intRowsOfEachPage;

                intTotalRecords = mcolGoodsChose.Count;
                txtTotalRecords.Text = Convert.ToString(intTotalRecords);

                // Ceiling division. 23 / 10 is 2, and the remainder 3 adds a page, giving 3. With
                // 0 records the result is 0 pages.
                mintTotalPageNo = intTotalRecords / intRowsOfEachPage;
                if ((intTotalRecords % intRowsOfEachPage) > 0)
                {
                    mintTotalPageNo++;
                }
                // The lower bound is checked first. With 0 pages, a request for page 1 falls into
                // the second branch and becomes page 0, which is the page number shown when the
                // list is empty.
                if (intCurPageNo < 1)
                {
                    intCurPageNo = 1;
                }
                else if (intCurPageNo > mintTotalPageNo)
                {
                    intCurPageNo = mintTotalPageNo;
                }
                mintCurPageNo = intCurPageNo;

                txtCurPageNo.Text = Convert.ToString(intCurPageNo);

                //控制按钮的可视性, intTotalRecords为记录数;mintTotalPageNo为总页数
                if (mintTotalPageNo <= 1)
                {
                    //只有一页
                    btnFirstPage.Visibility = Visibility.Hidden;
                    btnNextPage.Visibility = Visibility.Hidden;
                    btnPrevPage.Visibility = Visibility.Hidden;
                    btnLastPage.Visibility = Visibility.Hidden;
                }
                else if (intCurPageNo == 1)
                {
                    //首页
                    btnFirstPage.Visibility = Visibility.Hidden;
                    btnPrevPage.Visibility = Visibility.Hidden;
                    btnNextPage.Visibility = Visibility.Visible;
                    btnLastPage.Visibility = Visibility.Visible;
                }
                else if (intCurPageNo > 1 && intCurPageNo < mintTotalPageNo)
                {
                    //中间页
                    btnFirstPage.Visibility = Visibility.Visible;
                    btnPrevPage.Visibility = Visibility.Visible;
                    btnNextPage.Visibility = Visibility.Visible;
                    btnLastPage.Visibility = Visibility.Visible;
                }
                else
                {
                    //末页
                    btnFirstPage.Visibility = Visibility.Visible;
                    btnPrevPage.Visibility = Visibility.Visible;
                    btnNextPage.Visibility = Visibility.Hidden;
                    btnLastPage.Visibility = Visibility.Hidden;
                }

                // Zero-based index of the page's first record. Page 0 (empty list) gives -10 at 10
                // rows per page, which is clamped to 0.
                intStart = intRowsOfEachPage * (intCurPageNo - 1); //参数0(第一记录开始)
                if (intStart < 0)
                {
                    intStart = 0;
                }
                // Last index on the page, capped at the last record. For 23 records on page 3 this
                // is min(29, 22) = 22. With no records it becomes -1, so the copy loop below does
                // not run.
                intStop = intStart + intRowsOfEachPage - 1; //参数1(第一记录加上页记录数)
                if (intStop > intTotalRecords - 1)
                {
                    intStop = intTotalRecords - 1;
                }

                mcolGoodsOfCurPage.Clear();

                for (i = intStart; i <= intStop; i++)
                {
                    mcolGoodsOfCurPage.Add(mcolGoodsChose[i]);
                }

                // Re-setting the same collection is harmless; the grid is already bound to it from
                // InitCtrls.
                grdGoods.ItemsSource = mcolGoodsOfCurPage;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                //关闭Recordset
                if (rsGoods != null)
                {
                    if (!rsGoods.IsClosed)
                    {
                        rsGoods.Close();
                        rsGoods = null;
                    }
                }
            }
        }

        /// <summary>
        /// Moves forward one page. At or past the last page it only re-clamps the counter and does
        /// not redraw.
        /// </summary>
        private void btnNextPage_Click(object sender, RoutedEventArgs e)
        {
            if (mintCurPageNo >= mintTotalPageNo)
            {
                mintCurPageNo = mintTotalPageNo;
                return;
            }
            mintCurPageNo++;

            ShowGoodsForPaging(mintCurPageNo);
        }

        /// <summary>
        /// Any change in page size returns to page 1, because the old page number may not exist
        /// under the new size.
        /// </summary>
        private void cboRowsOfEachPage_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            mintCurPageNo = 1; //恢复到开头
            ShowGoodsForPaging(mintCurPageNo);
        }

        /// <summary>
        /// Reloads customers each time the control is shown, but only when the reload flag has been
        /// set; LoadCustomers clears the flag afterwards.
        /// </summary>
        private void uc_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (Var.NeedRefreshCustomer_ExclusivePrice)
                {
                    LoadCustomers();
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
            ShowGoodsForPaging(mintCurPageNo);
        }

        private void btnLastPage_Click(object sender, RoutedEventArgs e)
        {
            // ShowGoodsForPaging clamps this, so with 0 pages the grid stays on page 0.
            mintCurPageNo = mintTotalPageNo;
            ShowGoodsForPaging(mintCurPageNo);
        }

        /// <summary>
        /// Numbers rows across pages rather than restarting at 1. Example: the fifth row (index 4)
        /// on page 3 at 10 rows per page gets header 4 + 1 + 20 = 25.
        /// </summary>
        private void grdGoods_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            e.Row.Header = e.Row.GetIndex() + 1 + (mintCurPageNo - 1) * mintRowsOfEachPage;
        }

        private void btnAddNewGoods_Click(object sender, RoutedEventArgs e)
        {
            // Asks the hosting main window to open the tab identified by 201.
            OpenTab(sender, e, 201);
        }

        /// <summary>
        /// The clicked image's Tag is passed to ShowBigPic, which opens as a modal dialog owned by
        /// the main window. The cast throws if this control is hosted in any other window type.
        /// </summary>
        private void imgPic_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Image img = (Image)sender;

            seltalor.GoodsFolder.ShowBigPic win = new GoodsFolder.ShowBigPic();
            win.Owner = (MainWindow)Window.GetWindow(this);
            win.PassParameters(img.Tag.ToString());
            win.ShowDialog();
        }

        private void txtKeywords_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter in the keyword box raises the search button's click, so it goes through the
            // same unsaved-changes check and customer check.
            if (e.Key == Key.Return)
            {
                btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));   
            }
        }

        /// <summary>
        /// Loads the newly picked customer. A null selection, which happens while the search box
        /// rebinds the list, is ignored.
        /// </summary>
        private void cboCustomer_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (cboCustomer.SelectedValue == null)
                {
                    return;
                }
                // This check runs while mstrCustomerID still holds the previous customer, so
                // choosing Yes saves the pending edits under the customer they were made for.
                // Cancel returns before the new customer is loaded.
                if (CanBeContinued(true) == false)
                {
                    return;
                }

                mstrCustomerID = (sender as ComboBox).SelectedValue.ToString(); 
                RefreshDatagrid(mstrCustomerID);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Asks once about unsaved edits, when the first flagged row is found. Yes saves, No
        /// discards (the reload that follows replaces the rows), and Cancel returns false so the
        /// caller stops. Without the cancel button the result is always true.
        /// </summary>
        private bool CanBeContinued(bool blnShowCancelButton)
        {
            int i;
            bool blnReturnValue = true;
            
            try
            {
                // The loop exists only to find whether any row is flagged; every path that finds
                // one breaks after the single prompt, so the user is never asked twice.
                for (i = 0; i <= mcolGoodsChose.Count - 1; i++)
                {
                    if (mcolGoodsChose[i].NeedToSave)
                    {
                        string strMsg = "数据还未保存,是否保存?(客户:" + cboCustomer.Text + ")";
                        MessageBoxResult dlgResult;
                        if (blnShowCancelButton)
                        {
                            dlgResult = MessageBox.Show(strMsg, "确认保存", MessageBoxButton.YesNoCancel);
                        }
                        else
                        {
                            dlgResult = MessageBox.Show(strMsg, "确认保存", MessageBoxButton.YesNo);
                        }

                        if (dlgResult == MessageBoxResult.Yes)
                        {
                            // The return value stays true after Yes whatever Save returns; Save
                            // reports its own errors to the user.
                            Save(this.mstrCustomerID);
                            break;
                        }
                        else
                        {
                            if (dlgResult == MessageBoxResult.Cancel)
                            {
                                blnReturnValue = false;
                            }
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnReturnValue;
        }

        /// <summary>
        /// True when at least one row in the master list has NeedToSave set; false for an empty
        /// list.
        /// </summary>
        private bool NeedToSave()
        {
            int i;
            bool blnReturnValue = false;
            
            try
            {
                for (i = 0; i <= mcolGoodsChose.Count - 1; i++)
                {
                    if (mcolGoodsChose[i].NeedToSave)
                    {
                        blnReturnValue = true;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnReturnValue;
        }

        /// <summary>
        /// Runs only after a commit, so that rows written to the database no longer count as
        /// unsaved edits.
        /// </summary>
        private void ClearFlagAfterSave()
        {
            try
            {
                for (int i = 0; i <= mcolGoodsChose.Count - 1; i++)
                {
                    mcolGoodsChose[i].NeedToSave = false;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Saves pending edits for the stored customer, after checking that a customer is selected
        /// in the combo.
        /// </summary>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (cboCustomer.SelectedValue == null || cboCustomer.SelectedValue.ToString().Length <= 0)
                {
                    MessageBox.Show(PblFunction.ReadTextFromLanguage("30034"));
                    return;
                }
                string strCustomerID = mstrCustomerID;
                Save(strCustomerID);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Writes every flagged row's two exclusive prices in one transaction. It returns true only
        /// if every update touched a row; otherwise the finally block rolls the whole batch back.
        /// An empty list or a list with no flagged rows returns false with a message and opens no
        /// transaction.
        /// </summary>
        private bool Save(string strCustomerID)
        {
            int i;
            string strExclusivePriceSmallUnit;
            string strExclusivePriceBigUnit;
            MySql.Data.MySqlClient.MySqlTransaction tra = null;
            bool blnReturnValue = false;
            bool blnNeedRollback = false;

            try
            {
                if (mcolGoodsChose.Count <= 0)
                {
                    MessageBox.Show(PblFunction.ReadTextFromLanguage("30244"));
                    return blnReturnValue;
                }
                if (NeedToSave() == false)
                {
                    MessageBox.Show(PblFunction.ReadTextFromLanguage("30055"));
                    return blnReturnValue;
                }

                Mouse.OverrideCursor = Cursors.Wait;
                btnSave.IsEnabled = false;


                // The connection is closed before a new transaction begins, so a transaction left
                // open by earlier code cannot be reused by mistake.
                MysqlClass.CloseCnn(); //防止之前执行MysqlClass.Connection.BeginTransaction();而没有关闭

                tra = MysqlClass.Connection.BeginTransaction();
                // Set only after BeginTransaction succeeds, so the finally block never commits or
                // rolls back a transaction that was never created.
                blnNeedRollback = true;

                for (i = 0; i <= mcolGoodsChose.Count - 1; i++)
                {
                    if (mcolGoodsChose[i].NeedToSave)
                    {
                        // Blank prices are stored as "0", so an emptied or missing value still
                        // writes a number.
                        strExclusivePriceSmallUnit = mcolGoodsChose[i].ExclusivePriceSmallUnit;
                        if (strExclusivePriceSmallUnit == null || strExclusivePriceSmallUnit.Length <= 0)
                        {
                            strExclusivePriceSmallUnit = "0";
                        }
                        strExclusivePriceBigUnit = mcolGoodsChose[i].ExclusivePriceBigUnit;
                        if (strExclusivePriceBigUnit == null || strExclusivePriceBigUnit.Length <= 0)
                        {
                            strExclusivePriceBigUnit = "0";
                        }
                        MySql.Data.MySqlClient.MySqlCommand cmdUpdate = new MySql.Data.MySqlClient.MySqlCommand(
                            "update customer_exclusive_price set exclusive_price_small_unit=@exclusive_price_small_unit,exclusive_price_big_unit=@exclusive_price_big_unit"
                            + ",modified_by=@modified_by"
                            + ",modified_datetime=@modified_datetime"
                            + " where owner_id = @owner_id and customer_id=@customer_id and goods_id=@goods_id", MysqlClass.Connection, tra);
                        cmdUpdate.Parameters.AddWithValue("@exclusive_price_small_unit", strExclusivePriceSmallUnit);
                        cmdUpdate.Parameters.AddWithValue("@exclusive_price_big_unit", strExclusivePriceBigUnit);
                        cmdUpdate.Parameters.AddWithValue("@modified_by", MyClass.Var.gUser.UserID.ToString());
                        cmdUpdate.Parameters.AddWithValue("@modified_datetime", PblFunction.FormatDateTime(System.DateTime.Now));
                        cmdUpdate.Parameters.AddWithValue("@owner_id", MyClass.Var.gstrOwnerID);
                        cmdUpdate.Parameters.AddWithValue("@customer_id", strCustomerID);
                        cmdUpdate.Parameters.AddWithValue("@goods_id", mcolGoodsChose[i].GoodsID);
                        // An update that matched no row (for example, the row was deleted
                        // elsewhere) returns false straight away. The finally block then rolls
                        // back the updates already run in this batch.
                        if (cmdUpdate.ExecuteNonQuery() <= 0)
                        {
                            return blnReturnValue;
                        }
                    }
                }

                blnReturnValue = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // The cursor and button are restored before the transaction ends, so the UI
                // recovers even when commit or rollback throws.
                Mouse.OverrideCursor = null;
                btnSave.IsEnabled = true;
                
                if (blnNeedRollback)
                {
                    // Commit, flag clearing and the success message happen only when the loop
                    // finished without an early return or exception; every other path rolls back.
                    // The connection is closed in either case.
                    if (blnReturnValue)
                    {
                        tra.Commit();
                        ClearFlagAfterSave();
                        MessageBox.Show(PblFunction.ReadTextFromLanguage("30014"));
                    }
                    else
                    {
                        tra.Rollback();
                    }
                }
                MysqlClass.CloseCnn();
            }
            return blnReturnValue;
        }

        //删除客户俱乐部价格
        private void RemoveGoods(string strGoodsID)
        {
            // Removes a product from both the master list and the current page, so the grid and
            // later saves both stop seeing it.
            try
            {
                for (int i = 0; i <= mcolGoodsChose.Count - 1; i++)
                {
                    if (mcolGoodsChose[i].GoodsID.Equals(strGoodsID))
                    {
                        mcolGoodsChose.RemoveAt(i);
                    }
                }

                for (int i = 0; i <= mcolGoodsOfCurPage.Count - 1; i++)
                {
                    if (mcolGoodsOfCurPage[i].GoodsID.Equals(strGoodsID))
                    {
                        mcolGoodsOfCurPage.RemoveAt(i);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Deletes one product's exclusive price for the current customer after an OK/Cancel
        /// confirmation. The image's Tag holds the goods ID, and the goods code is looked up only
        /// for the prompt.
        /// </summary>
        private void imgDelete_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            
            try
            {
                string strGoodsID = (sender as Image).Tag.ToString();
                string strGoodsCode = GoodsClass.GetGoodsCode(strGoodsID);
                MessageBoxResult x = MessageBox.Show(
                                    PblFunction.ReadTextFromLanguage("30020") + PblFunction.ReadTextFromLanguage("21500") + strGoodsCode,
                                    PblFunction.ReadTextFromLanguage("30021"), 
                                    MessageBoxButton.OKCancel);
                if (x != MessageBoxResult.OK)
                {
                    return;
                }

                MySql.Data.MySqlClient.MySqlCommand cmdDelete = new MySql.Data.MySqlClient.MySqlCommand(
                    "delete from customer_exclusive_price where customer_id=@customer_id and goods_id=@goods_id", MysqlClass.Connection);
                cmdDelete.Parameters.AddWithValue("@customer_id", this.mstrCustomerID);
                cmdDelete.Parameters.AddWithValue("@goods_id", strGoodsID);
                // The local lists change only when the database reports a deleted row, which keeps
                // the screen matching the table.
                int intRet = cmdDelete.ExecuteNonQuery();

                if (intRet > 0)
                {
                    RemoveGoods(strGoodsID);
                    MessageBox.Show(PblFunction.ReadTextFromLanguage("30018"));
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            
        }

        //打开选择产品界面并添加选中的产品
        private void btnAddGoods_Click(object sender, RoutedEventArgs e)
        {
            // Requires a selected customer first, since products picked in the dialog are tied to
            // mstrCustomerID. The dialog gets this control plus the value 3 and runs modally.
            try
            {
                if (cboCustomer.SelectedValue == null || cboCustomer.SelectedValue.ToString().Length <= 0)
                {
                    MessageBox.Show(PblFunction.ReadTextFromLanguage("30034"));
                    return;   
                }

                GoodsFolder.SelectGoodsWindow win = new GoodsFolder.SelectGoodsWindow();
                win.Owner = (MainWindow)Window.GetWindow(this);
                win.ReceiveData(this, 3, null, null);
                win.ShowDialog();

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        //前一页
        private void btnPrevPage_Click(object sender, RoutedEventArgs e)
        {
            // Moves back one page. At page 1 nothing is redrawn; a counter below 1, such as 0 on
            // an empty list, is reset to 1.
            if (mintCurPageNo > 1)
            {
                mintCurPageNo--;
                ShowGoodsForPaging(mintCurPageNo);
            }
            else
            {
                if (mintCurPageNo < 1)
                {
                    mintCurPageNo = 1;
                }
            }
        }

        //小单位的专属价
        private void txtEP_KeyDown(object sender, KeyEventArgs e)
        {
            // The helper's result becomes e.Handled, and a true result stops the key from reaching
            // the text box. The allowed precision follows the system price decimal places.
            e.Handled = PblFunction.AllowTextBoxDecimal(sender, e, MyClass.Var.gSysParas.PriceDecimalPlaces, false);
        }

        /// <summary>
        /// Records an edited small-unit price when the box loses focus. The box's Tag holds the
        /// goods ID, and the row is found in the master list.
        /// </summary>
        private void txtEP_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                string strGoodsID = (sender as TextBox).Tag.ToString();
                string strCurValue = (sender as TextBox).Text.Trim().ToString(); // 新的专属价
                // Blank input is ignored, so clearing the box neither marks the row nor changes
                // its stored price.
                if (strCurValue.Length > 0)
                {
                    for (int i = 0; i <= mcolGoodsChose.Count - 1; i++)
                    {
                        // The comparison is numeric, so retyping "5" over "5.00" does not mark the
                        // row. If the stored price is null or not a number, Decimal.Parse throws,
                        // the catch shows the message, and nothing is marked.
                        if (mcolGoodsChose[i].GoodsID.Equals(strGoodsID) && Decimal.Parse(mcolGoodsChose[i].ExclusivePriceSmallUnit) != Decimal.Parse(strCurValue))
                        {
                            // Only a changed value sets NeedToSave, which is what Save and
                            // CanBeContinued look for.
                            mcolGoodsChose[i].NeedToSave = true;
                            mcolGoodsChose[i].ExclusivePriceSmallUnit = strCurValue;
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        //大单位的专属价
        private void txtEPBitUnit_LostFocus(object sender, RoutedEventArgs e)
        {
            // Works like txtEP_LostFocus but for the big-unit price: blank input is ignored,
            // values are compared as decimals, and only a change marks the row for saving.
            try
            {
                string strGoodsID = (sender as TextBox).Tag.ToString();
                string strCurValue = (sender as TextBox).Text.Trim().ToString(); // 新的专属价
                if (strCurValue.Length > 0)
                {
                    for (int i = 0; i <= mcolGoodsChose.Count - 1; i++)
                    {
                        if (mcolGoodsChose[i].GoodsID.Equals(strGoodsID) && Decimal.Parse(mcolGoodsChose[i].ExclusivePriceBigUnit) != Decimal.Parse(strCurValue))
                        {
                            mcolGoodsChose[i].NeedToSave = true;
                            mcolGoodsChose[i].ExclusivePriceBigUnit = strCurValue;
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void uc_Unloaded(object sender, RoutedEventArgs e)
        {
             
        }

        /// <summary>
        /// Hands the request to the hosting MainWindow with -1 and null for its remaining
        /// arguments; this throws if the control is hosted in another window type.
        /// </summary>
        private void OpenTab(object sender, RoutedEventArgs e, int intMsgID)
        {
            MainWindow win = (MainWindow)Window.GetWindow(this);
            win.OpenTab(sender, e, intMsgID, -1, null, null, null);
        }

        //批量价格调整
        private void btnImport_Click(object sender, RoutedEventArgs e)
        {
            // Imports are blocked when an online trial has expired. Otherwise the import window
            // opens modally.
            try
            {
                if (Var.gblnIsUsingOnlineTrial && Var.gblnHasExpired)
                {
                    MessageBox.Show(PblFunction.ReadTextFromLanguage("30227"));
                    return;
                }
                ExclusivePriceImportWindow win = new ExclusivePriceImportWindow();
                win.Owner = Window.GetWindow(this);
                win.ShowDialog();

                // The import window sets this flag when data changed. Re-running the search
                // reloads the grid, and RefreshDatagrid clears the flag.
                if (Var.NeedRefreshData_ExclusivePrice)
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
        /// Adds one product to the current customer's exclusive prices: it inserts the database row
        /// at once and appends it to mcolGoodsChose. It returns true if the product was already in
        /// the list or the insert succeeded, and false if the product was not found or an error
        /// occurred.
        /// </summary>
        public bool AddToCart(string strGoodsID, bool blnNeedCloseCnn = true, bool blnNeedRefreshData = true)
        {
            string strSmallUnitID = null;
            string strExclusivePriceSmallUnit = null;
            string strBigUnitID = null;
            string strExclusivePriceBigUnit = null;
            int i;
            int intPriceLevelWhenNotSet;
            MySql.Data.MySqlClient.MySqlDataReader rsGoods = null;

            bool blnAddSuccessful = false;

            try
            {
                //已存在该产品则直接返回
                for (i = 0; i <= mcolGoodsChose.Count - 1; i++)
                {
                    if (mcolGoodsChose[i].GoodsID.Equals(strGoodsID))
                    {
                        return true;
                    }
                }

                //价格级别
                intPriceLevelWhenNotSet = int.Parse(MysqlClass.GetOneFieldValue("select price_level_for_not_set from customer_supplier where row_id=" + mstrCustomerID));

                // Unit names come from the product's own small and big unit IDs, and the brand
                // name from its brand; the left joins keep the product even when these are
                // missing.
                MySql.Data.MySqlClient.MySqlCommand cmdGoods = new MySql.Data.MySqlClient.MySqlCommand(
                         "select goods.*, unit_s.unit_id as small_unit_id, unit_s.unit_name as small_unit_name, unit_b.unit_id as big_unit_id,unit_b.unit_name as big_unit_name, brand.brand_name " 
                        + " from  goods " 
                        + " left join unit as unit_s on unit_s.unit_id=goods.small_unit_id "
                        + " left join unit as unit_b on unit_b.unit_id=goods.big_unit_id "
                        + " left join brand on brand.brand_id=goods.brand_id "
                        + " where goods_id=@goods_id", MysqlClass.Connection);
                cmdGoods.Parameters.AddWithValue("@goods_id", strGoodsID);
                rsGoods = cmdGoods.ExecuteReader();
              
                // No matching product means nothing is added and the method returns false.
                if (rsGoods.Read())
                {
                    GoodsChoseClass objGoods = new GoodsChoseClass();
                    objGoods.GoodsID = rsGoods["goods_id"].ToString();
                    objGoods.BrandName = rsGoods["brand_name"].ToString();
                    objGoods.GoodsCode = rsGoods["goods_code"].ToString();
                    objGoods.Barcode = rsGoods["barcode"].ToString();
                    objGoods.GoodsName = rsGoods["goods_name"].ToString();
                    objGoods.Model = rsGoods["model"].ToString();
                    objGoods.Spec = rsGoods["spec"].ToString();
                    objGoods.SmallUnitID = rsGoods["small_unit_id"].ToString();
                    objGoods.SmallUnitName = rsGoods["small_unit_name"].ToString();
         
                    // Products without double units get no big unit, a conversion rate of 1 and a
                    // big-unit exclusive price of "0".
                    if (int.Parse(rsGoods["enabled_double_units"].ToString()) == 0)
                    {
                        objGoods.EnabledDoubleUnits = false;
                        objGoods.BigUnitID = null;
                        objGoods.BigUnitName = null;
                        objGoods.UnitConversionRate = 1M;
                        objGoods.RetailPriceBigUnit = null;
                        objGoods.WholesalesPriceBigUnit = null;
                        objGoods.ExclusivePriceBigUnit = "0";

                    }
                    else
                    {
                        objGoods.EnabledDoubleUnits = true;
                        objGoods.BigUnitID = rsGoods["big_unit_id"].ToString();
                        objGoods.BigUnitName = rsGoods["big_unit_name"].ToString();
                        // Rate and prices are rounded to the system's decimal places for display;
                        // the detail text is built from the raw rate string.
                        objGoods.UnitConversionRate = System.Math.Round(decimal.Parse(rsGoods["unit_conversion_rate"].ToString()), Var.gSysParas.ConversationRateDecimalPlaces);
                        objGoods.UnitConversionRateDetail = GoodsClass.GetConversionRateDetail(objGoods.BigUnitName, objGoods.SmallUnitName, rsGoods["unit_conversion_rate"].ToString());
                        if (PblFunction.IsDecimal(rsGoods["retail_price_big_unit"].ToString()))
                        {
                            objGoods.RetailPriceBigUnit = System.Math.Round(decimal.Parse(rsGoods["retail_price_big_unit"].ToString()), Var.gSysParas.PriceDecimalPlaces).ToString();
                        }
                        else
                        {
                            objGoods.RetailPriceBigUnit = null;
                        }
                        if (PblFunction.IsDecimal(rsGoods["wholesale_price_big_unit"].ToString()))
                        {
                            objGoods.WholesalesPriceBigUnit = System.Math.Round(decimal.Parse(rsGoods["wholesale_price_big_unit"].ToString()), Var.gSysParas.PriceDecimalPlaces).ToString();
                        }
                        else
                        {
                            objGoods.WholesalesPriceBigUnit = null;
                        }
                    }
                    objGoods.SmallUnitID = rsGoods["small_unit_id"].ToString();
                    objGoods.SmallUnitName = rsGoods["small_unit_name"].ToString();

                    if (PblFunction.IsDecimal(rsGoods["retail_price"].ToString()))
                    {
                        objGoods.RetailPrice = System.Math.Round(decimal.Parse(rsGoods["retail_price"].ToString()), Var.gSysParas.PriceDecimalPlaces).ToString();
                    }
                    else
                    {
                        objGoods.RetailPrice = null;
                    }
                    if (PblFunction.IsDecimal(rsGoods["wholesale_price"].ToString()))
                    {
                        objGoods.WholesalesPrice = System.Math.Round(decimal.Parse(rsGoods["wholesale_price"].ToString()), Var.gSysParas.PriceDecimalPlaces).ToString();
                    }
                    else
                    {
                        objGoods.WholesalesPrice = null;
                    }

                    objGoods.IsNewAdded = false;
                    objGoods.IsEnabled = true;
                    objGoods.NeedToSave = false;

                    // The reader is closed before the lookups and insert below run on the same
                    // connection, because MySQL allows only one open reader per connection.
                    if (rsGoods != null && !rsGoods.IsClosed)
                    {
                        rsGoods.Close();
                    }

                    //得到专属价
                    strExclusivePriceSmallUnit = CustomerClass.GetEPWhenNotSet(strGoodsID, intPriceLevelWhenNotSet, true); //客户还未设置专属价时，价格参数有关，一直到设置了再更改量为止
                    if (strExclusivePriceSmallUnit == null || strExclusivePriceSmallUnit.Length <= 0)
                    {
                        strExclusivePriceSmallUnit = "0";
                    }
                    objGoods.ExclusivePriceSmallUnit = strExclusivePriceSmallUnit;

                    strExclusivePriceBigUnit = CustomerClass.GetEPWhenNotSet(strGoodsID, intPriceLevelWhenNotSet, false); //客户还未设置专属价时，价格参数有关，一直到设置了再更改量为止
                    if (strExclusivePriceBigUnit == null || strExclusivePriceBigUnit.Length <= 0)
                    {
                        strExclusivePriceBigUnit = "0";
                    }
                    objGoods.ExclusivePriceBigUnit = strExclusivePriceBigUnit;
                    
                    strSmallUnitID = objGoods.SmallUnitID;
                    strBigUnitID = objGoods.BigUnitID;
                    // A product without a big unit is stored with big unit ID "0".
                    if (strBigUnitID == null || strBigUnitID.Length <= 0)
                    {
                        strBigUnitID = "0";
                    }
                    strExclusivePriceSmallUnit = objGoods.ExclusivePriceSmallUnit;
                    strExclusivePriceBigUnit = objGoods.ExclusivePriceBigUnit; 

                    //产品插入数据库
                    MySql.Data.MySqlClient.MySqlCommand cmdInsert = new MySql.Data.MySqlClient.MySqlCommand(
                            "insert into customer_exclusive_price(owner_id,customer_id,goods_id,small_unit_id,exclusive_price_small_unit,big_unit_id,exclusive_price_big_unit,created_by)" +
                            " values(@owner_id,@customer_id,@goods_id,@small_unit_id,@exclusive_price_small_unit,@big_unit_id,@exclusive_price_big_unit,@created_by)", MysqlClass.Connection);
                    cmdInsert.Parameters.AddWithValue("@owner_id", MyClass.Var.gstrOwnerID);
                    cmdInsert.Parameters.AddWithValue("@customer_id", mstrCustomerID);
                    cmdInsert.Parameters.AddWithValue("@goods_id", strGoodsID);
                    cmdInsert.Parameters.AddWithValue("@small_unit_id", strSmallUnitID);
                    cmdInsert.Parameters.AddWithValue("@exclusive_price_small_unit", strExclusivePriceSmallUnit);
                    cmdInsert.Parameters.AddWithValue("@big_unit_id", strBigUnitID);
                    cmdInsert.Parameters.AddWithValue("@exclusive_price_big_unit", strExclusivePriceBigUnit);
                    cmdInsert.Parameters.AddWithValue("@created_by", MyClass.Var.gUser.UserID.ToString());
                    // The product joins the list only after the insert reports a row. NeedToSave
                    // stays false, because the database already holds these prices.
                    if (cmdInsert.ExecuteNonQuery() > 0)
                    {
                        mcolGoodsChose.Add(objGoods);

                        blnAddSuccessful = true;
                        // Callers adding many products can pass false and redraw once at the end;
                        // otherwise the view jumps to page 1.
                        if (blnNeedRefreshData)
                        {
                            mintCurPageNo = 1;
                            ShowGoodsForPaging(mintCurPageNo);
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
                //关闭Recordset
                if (rsGoods != null)
                {
                    if (!rsGoods.IsClosed)
                    {
                        rsGoods.Close();
                    }
                }
            }
            return blnAddSuccessful;
        }

        /// <summary>
        /// Replaces mcolGoodsChose with the customer's exclusive-price rows that match the keyword
        /// box, ordered by goods code. Each row is numbered from 1 in SN, and edit and delete
        /// rights are applied per row from the current user's permissions.
        /// </summary>
        private void LoadDataFromDB(string strCustomerID)
        {
            int i;
            string strSQL;
            string strKeywords;
            MySql.Data.MySqlClient.MySqlDataReader rsGoods = null;

            try
            {
                // Closes the shared connection before querying, so a transaction left open
                // elsewhere does not carry over into this read.
                MysqlClass.CloseCnn(); //防止之前执行MysqlClass.Connection.BeginTransaction();而没有关闭

                //先加载客户专属价，再加载其他产品
                strSQL = "select customer_exclusive_price.*, goods.goods_code,goods.model,goods.spec,goods.goods_name,goods.barcode, unit_s.unit_name as small_unit_name, unit_b.unit_name as big_unit_name, brand.brand_name,goods.enabled_double_units,goods.unit_conversion_rate, goods.retail_price,goods.wholesale_price, " +
                    " goods.retail_price_big_unit,goods.wholesale_price_big_unit " +
                    " from  customer_exclusive_price inner join goods on customer_exclusive_price.goods_id=goods.goods_id " +
                    " left join unit as unit_s on unit_s.unit_id=customer_exclusive_price.small_unit_id " +
                    " left join unit as unit_b on unit_b.unit_id=customer_exclusive_price.big_unit_id " +
                    " left join brand on brand.brand_id=goods.brand_id " +
                    " where goods.owner_id=" + MyClass.Var.gstrOwnerID + " and customer_exclusive_price.customer_id=@customer_id";
                
                strKeywords = txtKeywords.Text.Trim();
                if (strKeywords.Length > 0)
                {
                    // Each searched field is matched with the same SqlLike pattern, and the fields
                    // are joined with OR; a row matching any one field is kept.
                    strSQL = strSQL + " and (goods.goods_name like " + PblFunction.SqlLike(strKeywords) + " or brand.brand_name like " + PblFunction.SqlLike(strKeywords)
                        + " or goods.goods_code like " + PblFunction.SqlLike(strKeywords)
                        + " or goods.barcode like " + PblFunction.SqlLike(strKeywords)
                        + " or goods.model like "+PblFunction.SqlLike(strKeywords)
                        + " or goods.remark like "+PblFunction.SqlLike(strKeywords) 
                        + " or goods.spec like "+PblFunction.SqlLike(strKeywords) + ")";
                }
                strSQL = strSQL + " order by goods.goods_code asc ";

                MySql.Data.MySqlClient.MySqlCommand cmdGoods = new MySql.Data.MySqlClient.MySqlCommand(strSQL, MysqlClass.Connection);
                cmdGoods.Parameters.AddWithValue("@customer_id", strCustomerID);
                rsGoods = cmdGoods.ExecuteReader();
                i = 0;

                // The list is cleared only after the query has run, so a failing query leaves the
                // previously loaded rows in place.
                mcolGoodsChose.Clear();

                while (rsGoods.Read())
                {
                    //切换为产品
                    GoodsChoseClass objGoods = new GoodsChoseClass();
                    i++;
                    objGoods.SN = i.ToString();

                    objGoods.GoodsID = rsGoods["goods_id"].ToString();
                    objGoods.BrandName = rsGoods["brand_name"].ToString();
                    objGoods.GoodsCode = rsGoods["goods_code"].ToString();
                    objGoods.Barcode = rsGoods["barcode"].ToString();
                    objGoods.GoodsName = rsGoods["goods_name"].ToString();
                    objGoods.Model = rsGoods["model"].ToString();
                    objGoods.Spec = rsGoods["spec"].ToString();
               
                    objGoods.SmallUnitID = rsGoods["small_unit_id"].ToString();
                    objGoods.SmallUnitName = rsGoods["small_unit_name"].ToString();


                    // Same single-unit defaults as AddToCart. For double-unit products the stored
                    // big-unit exclusive price is used, and it becomes null when it is not a
                    // number.
                    if (int.Parse(rsGoods["enabled_double_units"].ToString()) == 0)
                    {
                        objGoods.EnabledDoubleUnits = false;
                        objGoods.BigUnitID = null;
                        objGoods.BigUnitName = null;
                        objGoods.UnitConversionRate = 1M;
                        objGoods.RetailPriceBigUnit = null;
                        objGoods.WholesalesPriceBigUnit = null;
                        objGoods.ExclusivePriceBigUnit = "0";
                    }
                    else
                    {
                        objGoods.EnabledDoubleUnits = true;
                        objGoods.BigUnitID = rsGoods["big_unit_id"].ToString();
                        objGoods.BigUnitName = rsGoods["big_unit_name"].ToString();
                        objGoods.UnitConversionRate = System.Math.Round(decimal.Parse(rsGoods["unit_conversion_rate"].ToString()), Var.gSysParas.ConversationRateDecimalPlaces);
                        objGoods.UnitConversionRateDetail = GoodsClass.GetConversionRateDetail(objGoods.BigUnitName, objGoods.SmallUnitName, rsGoods["unit_conversion_rate"].ToString());
                        if (PblFunction.IsDecimal(rsGoods["retail_price_big_unit"].ToString()))
                        {
                            objGoods.RetailPriceBigUnit = System.Math.Round(decimal.Parse(rsGoods["retail_price_big_unit"].ToString()), Var.gSysParas.PriceDecimalPlaces).ToString();
                        }
                        else
                        {
                            objGoods.RetailPriceBigUnit = null;
                        }
                        if (PblFunction.IsDecimal(rsGoods["wholesale_price_big_unit"].ToString()))
                        {
                            objGoods.WholesalesPriceBigUnit = System.Math.Round(decimal.Parse(rsGoods["wholesale_price_big_unit"].ToString()), Var.gSysParas.PriceDecimalPlaces).ToString();
                        }
                        else
                        {
                            objGoods.WholesalesPriceBigUnit = null;
                        }
                        if (PblFunction.IsDecimal(rsGoods["exclusive_price_big_unit"].ToString()))
                        {
                            objGoods.ExclusivePriceBigUnit = System.Math.Round(decimal.Parse(rsGoods["exclusive_price_big_unit"].ToString()), Var.gSysParas.PriceDecimalPlaces).ToString();   
                        }
                        else
                        {
                            objGoods.ExclusivePriceBigUnit = null;
                        }
                        
                    }

                    objGoods.SmallUnitID = rsGoods["small_unit_id"].ToString();
                    objGoods.SmallUnitName = rsGoods["small_unit_name"].ToString();

                    if (PblFunction.IsDecimal(rsGoods["retail_price"].ToString()))
                    {
                        objGoods.RetailPrice = System.Math.Round(decimal.Parse(rsGoods["retail_price"].ToString()), Var.gSysParas.PriceDecimalPlaces).ToString();
                    }
                    else
                    {
                        objGoods.RetailPrice = null;
                    }
                    if (PblFunction.IsDecimal(rsGoods["wholesale_price"].ToString()))
                    {
                        objGoods.WholesalesPrice = System.Math.Round(decimal.Parse(rsGoods["wholesale_price"].ToString()), Var.gSysParas.PriceDecimalPlaces).ToString();
                    }
                    else
                    {
                        objGoods.WholesalesPrice = null;
                    }
                    // A stored small-unit price that is not a number becomes null, so the edit
                    // handlers' Decimal.Parse fails for that row until it is reloaded with a valid
                    // value.
                    if (PblFunction.IsDecimal(rsGoods["exclusive_price_small_unit"].ToString()))
                    {
                        objGoods.ExclusivePriceSmallUnit = System.Math.Round(decimal.Parse(rsGoods["exclusive_price_small_unit"].ToString()), Var.gSysParas.PriceDecimalPlaces).ToString(); 
                    }
                    else
                    {
                        objGoods.ExclusivePriceSmallUnit = null;
                    }
                    objGoods.IsNewAdded = false;
                    objGoods.NeedToSave = false;
                    // Rows are editable only for users with edit or admin rights, matching the
                    // buttons Permission shows.
                    if (Var.gUser.EPEdit == 1 || Var.gUser.IsAdmin == 1)
                    {
                        objGoods.IsEnabled = true;
                    }
                    else
                    {
                        objGoods.IsEnabled = false;
                    }
                    // CanDelete is an int flag (1 or 0), presumably read by the grid's delete
                    // image; it is set from the delete right or admin rights.
                    if (MyClass.Var.gUser.EPDelete == 1 || MyClass.Var.gUser.IsAdmin == 1)
                    {
                        objGoods.CanDelete = 1;
                    }
                    else
                    {
                        objGoods.CanDelete = 0;
                    }
                    mcolGoodsChose.Add(objGoods);
                }

                //结束读数据
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // The reader and the connection are always closed, even when reading fails
                // halfway; in that case the rows read so far remain in mcolGoodsChose.
                if (rsGoods != null)
                {
                    if (!rsGoods.IsClosed)
                    {
                        rsGoods.Close();
                    }
                    rsGoods = null;
                }
                MysqlClass.CloseCnn(); 
            }

        }
    }
}
