/*
 * Builds a paged, filtered list of sales quotations (the sq table) for a WPF grid and sends row
 * actions to tabs of the main window. LoadDataFromDB turns the filter controls into one SQL query
 * and fills mDataset with every match. ShowDataOfCurPage then copies one page of those rows into a
 * new table, works out per-row edit and delete rights for the current user, and binds that table
 * to grd. The page number, page count and page size fields are shared by the paging buttons, the
 * row-number header and ShowDataOfCurPage. The constructor runs InitCtrls before the first
 * RefreshGrid so that the filters and the page-size box hold values when the query and paging read
 * them, and mblnFirstTimeLoad keeps the filter change handlers from searching meanwhile.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using MySql.Data.MySqlClient;
using seltalor.MyClass;

namespace seltalor.Sale
{
    public partial class SqQuery : UserControl
    {
        /// <summary>
        /// Holds every matching row from the last query in a table named "query". Pages are cut
        /// from Tables[0]. It stays null until the first load, so handlers that page must check it.
        /// </summary>
        private DataSet mDataset = null;
        /// <summary>
        /// One-based page shown in grd. ShowDataOfCurPage clamps it and writes it back, so it
        /// becomes 0 when the result set is empty.
        /// </summary>
        private int mintCurPageNo = 1;
        /// <summary>
        /// Ceiling of total rows divided by page size, recomputed on each ShowDataOfCurPage; it is
        /// 0 when there are no rows.
        /// </summary>
        private int mintTotalPageNo = 0;
        /// <summary>
        /// Page size used to number the row headers. ShowDataOfCurPage overwrites it from
        /// cboRowsOfEachPage, or with 12 when nothing is selected, so this starting 10 applies only
        /// before the first page is shown.
        /// </summary>
        private int mintRowsOfEachPage = 10;
        /// <summary>
        /// True while the constructor runs. The selection-changed handlers return early on it, so
        /// filling the combo boxes and dates in InitCtrls does not start a search. The
        /// constructor's finally block resets it even when loading fails.
        /// </summary>
        private bool mblnFirstTimeLoad = true;
        /// <summary>
        /// Set by grd_SelectionChanged from the selected row's sqid and set back to null when
        /// nothing is selected. Double-click uses this value instead of reading the row again.
        /// </summary>
        private string mstrSQID = null;//销售报价单id

        /// <summary>
        /// Order matters here: the controls are filled first, then the grid is loaded with
        /// RefreshGrid(false). That leaves CloseCnn to this constructor, which calls it before
        /// starting and again in finally. Any exception is shown in a message box instead of
        /// stopping creation of the control.
        /// </summary>
        public SqQuery()
        {
            try
            {
                InitializeComponent();
                mblnFirstTimeLoad = true;
                Var.NeedRefreshCustomer_SqQuery = false;
                MysqlClass.CloseCnn();
                InitCtrls();
                RefreshGrid(false);
                Permission();//权限控制
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                mblnFirstTimeLoad = false;
                MysqlClass.CloseCnn();
            }
        }

        //权限控制
        //此模块名称：销售管理
        private void Permission()
        {
            //报价
            if (Var.gUser.SqAdd == 1 || Var.gUser.IsAdmin == 1)
            {
                // The add button appears only for users with SqAdd or admin rights. Hidden still
                // reserves its layout space, unlike Collapsed.
                this.btnAddNew.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                this.btnAddNew.Visibility = System.Windows.Visibility.Hidden;
            }

            //语言
            if (Var.gintCurLanguageID == 0)
            {
                // Column 10 of the grid is chosen by position and shown only when the current
                // language id is 0. Reordering the grid's columns in XAML would move this rule
                // onto another column.
                this.grd.Columns[10].Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                this.grd.Columns[10].Visibility = System.Windows.Visibility.Hidden;
            }

            //操作
            this.grd.Columns[14].Visibility = System.Windows.Visibility.Hidden;
        }

        /// <summary>
        /// Loads the choice lists of the filter boxes and sets a default date range from one month
        /// back to now. Setting a DatePicker's SelectedDate raises its change event, so this must
        /// run while mblnFirstTimeLoad is still true.
        /// </summary>
        private void InitCtrls()
        {
            try
            {
                MysqlClass.CloseCnn();

                //负责人
                UserClass.cboLoadEmployers(cboSales, true);
                //商品类别
                GoodsClass.cboLoadGoodsCategory(cboGoodsCategory, 1, true);

                //单据开始日期
                dateVoucherFrom.SelectedDate = DateTime.Now.AddMonths(-1);
                //单据结束日期
                dateVoucherTo.SelectedDate = DateTime.Now;

                //每页行数
                SysFunction.cboLoadPaging(cboRowsOfEachPage, 0);

                //状态
                cboStatus.ItemsSource = Var.glstPriceQuoteStatus;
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
        /// Reloads all rows with the current filters, then redraws the page that mintCurPageNo
        /// points at. The user's page is kept when possible; ShowDataOfCurPage clamps it if the new
        /// result has fewer pages. Clearing Var.NeedRefreshSqQuery afterwards stops uc_Loaded from
        /// loading again.
        /// </summary>
        public void RefreshGrid(bool blnNeedCloseCnn = true)
        {
            try
            {
                LoadDataFromDB(blnNeedCloseCnn);
                ShowDataOfCurPage(mintCurPageNo);
                Var.NeedRefreshSqQuery = false;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return;
            }
        }

        /// <summary>
        /// Rebuilds the whole query from the filter controls, fills a new mDataset, then totals the
        /// discounted amount column into txtTotalAmount. With blnNeedCloseCnn true it calls
        /// CloseCnn before and after the query; with false it leaves that to the caller. Errors are
        /// shown and not rethrown, so callers go on with whatever mDataset then holds.
        /// </summary>
        private void LoadDataFromDB(bool blnNeedCloseCnn = true)
        {
            string strSQL = null;
            string strCondition = "";

            try
            {
                if (blnNeedCloseCnn == true)
                {
                    MysqlClass.CloseCnn();
                }

                if (mDataset != null)
                {
                    mDataset = null;
                }

                // A new DataSet on every load, so rows from an earlier search never mix with the
                // new ones.
                mDataset = new DataSet();

                // The inner joins to sq_detail and goods give one row per detail line, so a quote
                // with several lines repeats. Every selected column comes from sq or from joins
                // keyed on sq fields, so distinct folds these back into one row per quote, and
                // quotes with no detail row drop out. status_name maps status_id 0, 1 and any
                // other value to three language texts. is_visible_of_ship_btn is 0 only for status
                // 3. The has_right_* columns start at 0 so ShowDataOfCurPage can fill them.
                strSQL = "select distinct sq.*, DATE_FORMAT(voucher_date,'%Y-%m-%d') as voucher_date_new, sq_status.Color as StatusColor, FORMAT(total_qty," + Var.gSysParas.QtyDecimalPlaces + ") as " +
                   "total_qty_new,  FORMAT(subtotal," + Var.gSysParas.AmountDecimalPlaces + ") as subtotal_new,  FORMAT(tax," + Var.gSysParas.AmountDecimalPlaces + ") as tax_new,  FORMAT(other_fees," + Var.gSysParas.AmountDecimalPlaces +
                   ") as other_fees_new,  FORMAT(total_amount," + Var.gSysParas.AmountDecimalPlaces + ") as total_amount_new,  FORMAT(total_amount_after_discount," + Var.gSysParas.AmountDecimalPlaces +
                   ") as total_amount_after_discount_new, customer_supplier.cs_name as customer_name, sales.fullname as sales_name,prepare_person.fullname as prepared_by_name,modify_person.fullname as modified_by_name, delivery_type.note as delivery_type_note, " +
                   "invoice_type.note as invoice_type_note, (CASE sq.status_id  when 0 then " + PblFunction.SngQuote(PblFunction.ReadTextFromLanguage("10568")) + " when 1 then " + PblFunction.SngQuote(PblFunction.ReadTextFromLanguage("10569")) +
                   " else " + PblFunction.SngQuote(PblFunction.ReadTextFromLanguage("10570")) + " end) as status_name " +
                   ", CONCAT(sq.tax_rate,'%') as tax_rate_note" +
                   ", ( CASE sq.included_tax  when 1 then " + PblFunction.SngQuote(PblFunction.ReadTextFromLanguage("10571")) + " else " + PblFunction.SngQuote(PblFunction.ReadTextFromLanguage("10572")) + " end) as included_tax_note " +
                   ", ( CASE sq.status_id  when 3 then 0  else 1 end) as is_visible_of_ship_btn " +
                   ", 0 as has_right_create_so, 0 as has_right_create_sb, 0 as has_right_ship, 0 as has_right_edit, 0 as has_right_delete " +
                   " from sq " +
                   " inner join sq_detail on sq_detail.sqid =sq.sqid " +
                   "  inner join goods on goods.goods_id=sq_detail.goods_id " +
                   " left join sq_status on sq_status.status_id=sq.status_id " +
                   " left join customer_supplier on customer_supplier.row_id=sq.customer_id " +
                   " left join brand on brand.brand_id=goods.brand_id " +
                   " left join delivery_type on delivery_type.id= sq.delivery_type_id " +
                   " left join invoice_type on invoice_type.id=sq.invoice_type " +
                   " left join user as sales on sales.user_id=sq.sales_id " +
                   " left join user as prepare_person on prepare_person.user_id=sq.created_by " +
                   " left join user as modify_person on modify_person.user_id=sq.modified_by ";

                // Every query is limited to the current owner, so the condition always starts with
                // where and each later filter can just append " and ...".
                strCondition = "  where sq.owner_id = " + Var.gstrOwnerID;

                string strTmp = txtKeywords.Text.Trim();
                // The keyword is matched with LIKE against goods, brand, detail remark, voucher
                // number and description fields, and a match on any one keeps the quote. A
                // customer name match counts only for customer_supplier rows whose type is 1 or 3.
                if (strTmp.Length > 0)
                {
                    strCondition += " and (goods.goods_name like " + PblFunction.SqlLike(strTmp) +
                        " or brand.brand_name like " + PblFunction.SqlLike(strTmp) +
                        " or goods.goods_code like " + PblFunction.SqlLike(strTmp) +
                        " or goods.barcode like " + PblFunction.SqlLike(strTmp) +
                        " or goods.model like " + PblFunction.SqlLike(strTmp) +
                        " or goods.spec like " + PblFunction.SqlLike(strTmp) +
                        " or goods.remark like " + PblFunction.SqlLike(strTmp) +
                        " or sq_detail.remark like " + PblFunction.SqlLike(strTmp) +
                        " or sq.voucher_no like " + PblFunction.SqlLike(strTmp) +
                        " or sq.description like " + PblFunction.SqlLike(strTmp) +
                        " or (customer_supplier.cs_name like " + PblFunction.SqlLike(strTmp) + " and (customer_supplier.type=1 or customer_supplier.type=3)))";
                }

                // GoodsClass.GetAllCategoryID expands the chosen category into an id list used
                // with in. When it returns an empty string the category filter is dropped, so the
                // search does not match nothing.
                if (cboGoodsCategory.SelectedValue != null && cboGoodsCategory.SelectedValue.ToString().Length > 0)
                {
                    string strCategoryIdArray = GoodsClass.GetAllCategoryID(cboGoodsCategory.SelectedValue.ToString(), 1);
                    if (strCategoryIdArray.Length > 0)
                    {
                        strCondition += " and goods.category_id in " + strCategoryIdArray;
                    }
                }

                // A null or empty selection means no salesperson filter; the status box below
                // follows the same rule.
                if (cboSales.SelectedValue != null && cboSales.SelectedValue.ToString().Length > 0)
                {
                    string strSales = cboSales.SelectedValue.ToString();
                    strCondition += " and sq.sales_id=" + strSales;
                }

                if (cboStatus.SelectedValue != null && cboStatus.SelectedValue.ToString().Length > 0)
                {
                    string strStatus = cboStatus.SelectedValue.ToString();
                    strCondition += " and sq.status_id=" + strStatus;
                }
                
                // Both date bounds are inclusive. Each applies only when its picker has a date, so
                // clearing one leaves the range open on that side.
                if (dateVoucherFrom.SelectedDate != null)
                {
                    strCondition += " and sq.voucher_date>=" + PblFunction.SngQuote(PblFunction.FormatDate(dateVoucherFrom.SelectedDate.Value));
                }
                if (dateVoucherTo.SelectedDate != null)
                {
                    strCondition += " and sq.voucher_date<=" + PblFunction.SngQuote(PblFunction.FormatDate(dateVoucherTo.SelectedDate.Value));
                }

                if (strCondition.Length > 0)
                {
                    strSQL += strCondition;
                }

                // Newest voucher date comes first, and sqid descending breaks ties. That keeps the
                // row order the same between loads, so page boundaries do not shift.
                strSQL += " order by sq.voucher_date desc,sq.sqid desc ";

                // The adapter fills a table named "query", which ShowDataOfCurPage reads as
                // Tables[0].
                MySqlDataAdapter mCommand = new MySqlDataAdapter(new MySqlCommand(strSQL, MysqlClass.Connection));
                mCommand.Fill(mDataset, "query");
                // The total is computed from mDataset, which holds every matching row, not only
                // the page on screen.
                SysFunction.SummaryAmount(mDataset, "total_amount_after_discount_new", txtTotalAmount,true);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return;
            }
            finally
            {
                if (blnNeedCloseCnn == true)
                {
                    MysqlClass.CloseCnn();
                }
            }
        }

        /// <summary>
        /// Empties the keyword, salesperson, status and both dates but leaves the goods category
        /// and page size as they are. The next search then runs with no date bounds.
        /// </summary>
        private void ClearCtrls()
        {
            try
            {
                this.txtKeywords.Text = "";
                cboSales.SelectedValue = null;
                cboStatus.SelectedValue = null;
                this.dateVoucherFrom.SelectedDate = null;
                this.dateVoucherTo.SelectedDate = null;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return;
            }
        }

        private void grd_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            // Numbers rows across pages: on page 2 with 10 rows per page, the fourth row (index 3)
            // gets 3 + 1 + 10 = 14.
            e.Row.Header = e.Row.GetIndex() + 1 + (mintCurPageNo - 1) * mintRowsOfEachPage;
        }

        /// <summary>
        /// The image's Tag carries the quote id. Tab kind 1 with mode 3 is the same call
        /// grd_MouseDoubleClick makes when the user may not modify the quote.
        /// </summary>
        private void imgView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                string strID = (sender as Image).Tag.ToString();
                MainWindow mw = (MainWindow)Window.GetWindow(this);
                mw.OpenTab(sender, e, 1, 3, strID, null, null);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return;
            }
        }

        //是否拥有修改此单据的权限
        private bool HasRightModifyVoucher(string strID,bool blnShowMsg=true)
        {
            // Starts false, so a non-admin without SqEdit, or any exception, gives false. Of the
            // refusals, only the one for another user's quote shows the rights message, and only
            // when blnShowMsg is true.
            bool blnHasRight = false;

            try
            {
                //先判断是不是管理员，如果是管理员，则不再需要判断，直接通过
                if (Var.gUser.IsAdmin == 1)
                {
                    blnHasRight = true;//是
                }
                else
                {
                    if (Var.gUser.SqEdit == 1)//具备修改权限
                    {
                        //用户是否具备修改他人单据的权限。如果具备，则直接通过
                        if (Var.gUser.EditOtherVoucher==1)
                        {
                            blnHasRight = true;//是
                        }
                        else//用户不具备修改他人单据的权限，则检查单据创建人是否为当前用户
                        {
                            // Reached only by non-admins who have SqEdit but not EditOtherVoucher.
                            // The creator id is read from the database, not from the grid row, so
                            // it reflects the stored record.
                            int intCreateID = int.Parse(MysqlClass.GetOneFieldValue("select created_by from sq where sqid="+strID));

                            //如果单据创建人就是当前用户，则可以修改
                            if (intCreateID == Var.gUser.UserID)
                            {
                                blnHasRight = true;//是
                            }
                            else//如果单据创建人不是当前用户，则不可以修改
                            {
                                if (blnShowMsg == true)
                                {
                                    MessageBox.Show(PblFunction.ReadTextFromLanguage("30032"));//您不具备修改他人单据的权限，因此不能修改
                                }
                                blnHasRight = false;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return blnHasRight;
        }

        /// <summary>
        /// Modification rights are checked first, so a refused user never reaches the tab. Mode 2
        /// is the one double-click uses when HasRightModifyVoucher passes.
        /// </summary>
        private void imgEdit_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                string strID = (sender as Image).Tag.ToString();

                //判断用户是否拥有修改此单据的权限
                if (HasRightModifyVoucher(strID) == false)
                {
                    return;
                }

                MainWindow mw = (MainWindow)Window.GetWindow(this);
                mw.OpenTab(sender, e, 1, 2, strID, null, null);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return;
            }
        }

        /// <summary>
        /// Rights are checked with the same rule as editing, then the voucher number is read for
        /// the confirmation text. The grid reloads and the success message appears only after OK
        /// and a true result from DeleteClass.DeleteSQ. Cancel or a false result leaves the list as
        /// it is.
        /// </summary>
        private void imgDelete_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                string strID = (sender as Image).Tag.ToString();

                //判断用户是否拥有修改此单据的权限
                if (HasRightModifyVoucher(strID) == false)
                {
                    return;
                }

                MysqlClass.CloseCnn();
                string strVoucherNo = MysqlClass.GetOneFieldValue("select voucher_no from sq where sqid=" + strID);
                if (MessageBox.Show(PblFunction.ReadTextFromLanguage("30020")+"\n" + PblFunction.ReadTextFromLanguage("10405") + strVoucherNo, PblFunction.ReadTextFromLanguage("30021"), MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    if (DeleteClass.DeleteSQ(strID) == true)
                    {
                        // RefreshGrid keeps mintCurPageNo. If the deletion removed the only row of
                        // the final page, ShowDataOfCurPage pulls the page back to the new last
                        // page.
                        RefreshGrid(true);
                        SysFunction.SummaryAmount(mDataset, "total_amount_after_discount_new", txtTotalAmount, true);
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

        /// <summary>
        /// The paging buttons only move mintCurPageNo and redraw from mDataset; they never query
        /// the database again.
        /// </summary>
        private void btnFirstPage_Click(object sender, RoutedEventArgs e)
        {
            mintCurPageNo = 1;
            ShowDataOfCurPage(mintCurPageNo);
        }

        /// <summary>
        /// With no rows mintTotalPageNo is 0, and ShowDataOfCurPage handles that as the empty page.
        /// </summary>
        private void btnLastPage_Click(object sender, RoutedEventArgs e)
        {
            mintCurPageNo = mintTotalPageNo;
            ShowDataOfCurPage(mintCurPageNo);
        }

        /// <summary>
        /// On page 1 nothing happens. The else branch only resets a page number below 1, without
        /// redrawing.
        /// </summary>
        private void btnPrevPage_Click(object sender, RoutedEventArgs e)
        {
            if (mintCurPageNo>1)
            {
                mintCurPageNo--;
                ShowDataOfCurPage(mintCurPageNo);
            }
            else if (mintCurPageNo<1)
            {
                mintCurPageNo = 1;
            }
        }

        /// <summary>
        /// On or past the last page the number is pinned to mintTotalPageNo without redrawing;
        /// otherwise it moves on one page.
        /// </summary>
        private void btnNextPage_Click(object sender, RoutedEventArgs e)
        {
            if (mintCurPageNo>=mintTotalPageNo)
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
        /// Enter in the keyword and customer boxes and the filter change handlers all reach this
        /// handler through RaiseEvent, so it is the single path that runs a new query.
        /// </summary>
        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            RefreshGrid(true);
        }

        /// <summary>
        /// 取得单据状态
        /// </summary>
        /// <param name="strID"></param>
        /// <returns></returns>
        private string GetStatus(string strID)
        {
            string strStatus = null;

            try
            {
                // Returns the status id as text, or null after showing an error; callers parse it.
                strStatus = MysqlClass.GetOneFieldValue("select status_id from  sq where sqid=" + strID);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return strStatus;
        }

        private void imgShip_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                string strID = (sender as Image).Tag.ToString();
                // Quotes with status 3 are refused here with a message, matching
                // is_visible_of_ship_btn in the query, which is 0 only for that status. Otherwise
                // the tab opens with kind 10, mode 5 and the quote id.
                if (int.Parse(GetStatus(strID)) == 3)
                {
                    MessageBox.Show(PblFunction.ReadTextFromLanguage("30249"));
                    return;
                }

                MainWindow mw = (MainWindow)Window.GetWindow(this);
                mw.OpenTab(sender, e, 10, 5, strID, null, null);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return;
            }
        }

        private void txtKeywords_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                this.btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
        }

        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            ClearCtrls();
        }

        /// <summary>
        /// Opens tab kind 1 in mode 1 with no id, whereas the view and edit calls pass the quote
        /// id.
        /// </summary>
        private void btnAddNewOrder_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MainWindow mw = (MainWindow)Window.GetWindow(this);
                mw.OpenTab(sender, e, 1, 1, null, null, null);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return;
            }
        }

        /// <summary>
        /// Uses the id saved from the last selection; with no selection nothing opens.
        /// HasRightModifyVoucher is called with blnShowMsg false, so a user without rights quietly
        /// gets the mode 3 tab instead of mode 2.
        /// </summary>
        private void grd_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (mstrSQID == null)
                {
                    return;
                }

                MainWindow mw = (MainWindow)Window.GetWindow(this);

                if (HasRightModifyVoucher(mstrSQID,false) == true)
                {
                    mw.OpenTab(sender, e, 1, 2, mstrSQID, null, null);
                } 
                else
                {
                    mw.OpenTab(sender, e, 1, 3, mstrSQID, null, null);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return;
            }
        }

        private void grd_MouseLeave(object sender, MouseEventArgs e)
        {
            // Closes the shared tooltip from Var when the pointer leaves the grid, so it does not
            // stay on screen.
            Var.SmallTooltip.IsOpen = false;
        }

        private void cboCustomer_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                this.btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
        }

        /// <summary>
        /// Like the other filter handlers, it is ignored during construction and otherwise searches
        /// at once.
        /// </summary>
        private void cboOrderStatus_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (mblnFirstTimeLoad == true)
            {
                return;
            }
            this.btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }

        private void cboSales_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (mblnFirstTimeLoad == true)
            {
                return;
            }
            this.btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }

        /// <summary>
        /// Searches only when both dates are set and the end is not before the start. An inverted
        /// range waits for the other date to change instead of querying.
        /// </summary>
        private void dateVoucherFrom_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            if (mblnFirstTimeLoad == true)
            {
                return;
            }

            if (dateVoucherFrom.SelectedDate != null && dateVoucherTo.SelectedDate != null)
            {
                if (dateVoucherTo.SelectedDate >= dateVoucherFrom.SelectedDate)
                {
                    this.btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                }
            }
        }

        private void cboGoodsCategory_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (mblnFirstTimeLoad == true)
            {
                return;
            }
            this.btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }

        /// <summary>
        /// RefreshGrid clears Var.NeedRefreshSqQuery. When something sets it to true again, the
        /// next Loaded event of this control reloads the list.
        /// </summary>
        private void uc_Loaded(object sender, RoutedEventArgs e)
        {
            if (Var.NeedRefreshSqQuery == true)
            {
                RefreshGrid(true);
            }
        }

        private void grd_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                Var.SmallTooltip.IsOpen = false;

                // SelectedItem is a DataRowView because grd is bound to a DataTable's DefaultView
                // in ShowDataOfCurPage.
                if (grd.SelectedItem != null)
                {
                    DataRowView drv = (DataRowView)(grd.SelectedItem);
                    mstrSQID = drv.Row["sqid"].ToString();
                }
                else
                {
                    mstrSQID = null;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return;
            }
        }

        private void mnuitemCopyCell_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                e.Handled = true;
                Var.SmallTooltip.IsOpen = false;

                // Copies the text of the current cell. Nothing happens without a current column,
                // for columns at display index 0 or 5, or when the text is empty. The content is
                // cast to TextBlock, so any other content type ends in the error message.
                DataGridCellInfo dgInfo = this.grd.CurrentCell;
                if (dgInfo.Column == null)
                {
                    return;
                }

                DataGridColumn dgCol = dgInfo.Column;
                FrameworkElement element = dgCol.GetCellContent(dgInfo.Item);
                if (dgCol.DisplayIndex == 0 || dgCol.DisplayIndex == 5)
                {
                    return;
                }

                string strTmp = (dgCol.GetCellContent(dgInfo.Item) as TextBlock).Text;
                if (strTmp.Length > 0)
                {
                    SysFunction.CopyAndShowTooltip(strTmp);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return;
            }
        }

        /// <summary>
        /// Guards against selection changes that arrive before the first load, while mDataset is
        /// still null. A new page size always goes back to page 1, because the old page number may
        /// not exist at the new size.
        /// </summary>
        private void cboRowsOfEachPage_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (mDataset == null)
            {
                return;
            }
            mintCurPageNo = 1;
            ShowDataOfCurPage(mintCurPageNo);
        }

        /// <summary>
        /// Cuts one page out of mDataset.Tables[0] and sets the record count, page text and paging
        /// button visibility. It then fills the per-row rights columns and binds the page to grd.
        /// The requested page is clamped into 1..mintTotalPageNo and stored in mintCurPageNo.
        /// Rights are written on a copy, so mDataset keeps the zeros from the query.
        /// </summary>
        private void ShowDataOfCurPage(int intCurPageNo)
        {
            int intRowBegin = 0;
            int intRowEnd = 0;
            int intStatusID = 0;

            try
            {
                int intRowsOfShow;
                if (cboRowsOfEachPage.SelectedItem == null)
                {
                    intRowsOfShow = 12;//默认为12行
                }
                else
                {
                    // Items of the page-size list are DataRowViews whose rows_of_show column holds
                    // the row count.
                    intRowsOfShow = int.Parse((cboRowsOfEachPage.SelectedItem as DataRowView)["rows_of_show"].ToString());
                }
                mintRowsOfEachPage = intRowsOfShow;

                int intTotalRows = mDataset.Tables[0].Rows.Count;
                txtTotalRecords.Text = Convert.ToString(intTotalRows);

                // Ceiling division: 25 rows at 10 per page give 25 / 10 = 2 with remainder 5, so 3
                // pages.
                mintTotalPageNo = intTotalRows / intRowsOfShow;
                if (intTotalRows % intRowsOfShow > 0)
                {
                    mintTotalPageNo++;
                }

                // With no rows mintTotalPageNo is 0, so a request for page 1 passes the first test
                // and is then clamped to 0. The label then reads "0 / 0" and all four paging
                // buttons are hidden.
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

                if (mintTotalPageNo <= 1)//没有上一页，也没有下一页
                {
                    btnFirstPage.Visibility = System.Windows.Visibility.Hidden;
                    btnNextPage.Visibility = System.Windows.Visibility.Hidden;
                    btnPrevPage.Visibility = System.Windows.Visibility.Hidden;
                    btnLastPage.Visibility = System.Windows.Visibility.Hidden;
                }
                else if (intCurPageNo == 1)//第一页
                {
                    btnFirstPage.Visibility = System.Windows.Visibility.Hidden;
                    btnPrevPage.Visibility = System.Windows.Visibility.Hidden;
                    btnNextPage.Visibility = System.Windows.Visibility.Visible;
                    btnLastPage.Visibility = System.Windows.Visibility.Visible;
                }
                else if (intCurPageNo > 1 && intCurPageNo < mintTotalPageNo)//中间页
                {
                    btnFirstPage.Visibility = System.Windows.Visibility.Visible;
                    btnPrevPage.Visibility = System.Windows.Visibility.Visible;
                    btnNextPage.Visibility = System.Windows.Visibility.Visible;
                    btnLastPage.Visibility = System.Windows.Visibility.Visible;
                }
                else //最后一页
                {
                    btnFirstPage.Visibility = System.Windows.Visibility.Visible;
                    btnPrevPage.Visibility = System.Windows.Visibility.Visible;
                    btnNextPage.Visibility = System.Windows.Visibility.Hidden;
                    btnLastPage.Visibility = System.Windows.Visibility.Hidden;
                }

                DataTable dt = new DataTable();
                // Clone copies only the columns, so the page table has the same schema, including
                // the has_right_* columns, but no rows.
                dt = mDataset.Tables[0].Clone();

                // For page 3 of 25 rows at 10 per page, begin is 20 and end is 29, cut to the last
                // index 24, so five rows are copied. In the empty case page 0 gives a negative
                // begin, reset to 0, and an end of -1, so nothing is copied.
                intRowBegin = intRowsOfShow * (intCurPageNo - 1);
                if (intRowBegin < 0) intRowBegin = 0;
                intRowEnd = intRowBegin + intRowsOfShow - 1;
                if (intRowEnd > intTotalRows - 1)
                {
                    intRowEnd = intTotalRows - 1;
                }

                for (int i = intRowBegin; i <= intRowEnd; i++)
                {
                    dt.ImportRow(mDataset.Tables[0].Rows[i]);
                }

                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    int intRightOfSaleShip = 0;//出库权限
                    int intRightOfSqEdit = 0;//修改权限
                    int intRightOfSqDelete = 0;//删除权限
                    // Status and creator are parsed as integers for each row. A row with an empty
                    // value ends in the error message, and grd keeps its previous items.
                    intStatusID = int.Parse(dt.Rows[i]["status_id"].ToString());
                    int intCreatedBy = int.Parse(dt.Rows[i]["created_by"].ToString());

                    //管理员可操作所有
                    if (Var.gUser.IsAdmin == 1)
                    {
                        intRightOfSqEdit = 1;
                        intRightOfSqDelete = 1;
                    }
                    else if (intCreatedBy == Var.gUser.UserID)//自己的单据
                    {
                        if (Var.gUser.SqEdit == 1)
                        {
                            intRightOfSqEdit = 1;
                        }
                        if (Var.gUser.SqDelete == 1)
                        {
                            intRightOfSqDelete = 1;
                        }
                    }
                    else
                    {
                        if (Var.gUser.EditOtherVoucher == 1)
                        {
                            if (Var.gUser.SqEdit == 1)
                            {
                                intRightOfSqEdit = 1;
                            }
                            if (Var.gUser.SqDelete == 1)
                            {
                                intRightOfSqDelete = 1;
                            }
                        }
                    }

                    dt.Rows[i]["has_right_ship"] = intRightOfSaleShip;
                    dt.Rows[i]["has_right_edit"] = intRightOfSqEdit;
                    dt.Rows[i]["has_right_delete"] = intRightOfSqDelete;
                }

                // Row headers for the newly bound rows are numbered by grd_LoadingRow, using the
                // mintCurPageNo and mintRowsOfEachPage set above.
                grd.ItemsSource = dt.DefaultView;
                dt.Dispose();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
