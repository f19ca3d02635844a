/*
 * Lists customer receivables for a date range. LoadDataFromDB fetches the matching customer rows
 * and gives each an opening balance up to the day before the start date, plus the dues recorded
 * within the range. It puts every row in mcolDue, and UpdateTotalAmount sums them. ShowCurPage
 * then copies one page slice into mcolDuePaging, which becomes the grid's source; the paging
 * buttons only change the page number and call ShowCurPage again on the already loaded rows. Grid
 * selection stores a customer id, which double-click uses to open a detail tab with the current
 * dates. Refresh flags in Var decide on Loaded whether the customer list or the data are reloaded.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using seltalor.MyClass;
using MySql.Data.MySqlClient;
using System.Collections.ObjectModel;
using System.Data;
using System.Windows.Controls.Primitives;
using Microsoft.Win32;
using System.Windows.Threading;
using MySqlX.XDevAPI.Relational;

namespace seltalor.Funds
{
    /// <summary>
    /// CustomerDue.xaml 的交互逻辑
    /// </summary>
    public partial class CustomerDue : UserControl
    {
        /// <summary>
        /// Holds every row of the last successful load. The total, the export and the paging all
        /// read from here, never from the visible page.
        /// </summary>
        ObservableCollection<DueClass> mcolDue = new ObservableCollection<DueClass>();
        /// <summary>
        /// Holds only the rows of the current page. ShowCurPage clears and refills it on every call
        /// and binds the grid to it.
        /// </summary>
        ObservableCollection<DueClass> mcolDuePaging = new ObservableCollection<DueClass>();

        /// <summary>
        /// 1-based page number, clamped by ShowCurPage to 1..mintTotalPageNo. It becomes 0 when no
        /// rows are loaded, because the page count is then 0.
        /// </summary>
        private int mintCurPageNo = 1;
        /// <summary>
        /// Overwritten from the page-size combo on each ShowCurPage call; 10 is only the fallback.
        /// </summary>
        private int mintRowsOfEachPage = 10;
        /// <summary>
        /// Ceiling of row count divided by page size, recomputed in ShowCurPage.
        /// </summary>
        private int mintTotalPageNo;
        /// <summary>
        /// Customer id of the selected grid row, or null when nothing is selected. Set by
        /// grd_SelectionChanged and read by the double-click handler.
        /// </summary>
        private string mstrCustomerID;

        #region Function
        /// <summary>
        /// 构造函数
        /// </summary>
        public CustomerDue()
        {
            // Any exception from setup or from the first query is shown in a message box instead
            // of leaving the constructor, so the control is still created.
            try
            {
                InitializeComponent();

                // Must run before LoadDataFromDB, because it fills the date pickers and the
                // page-size combo that the query and the paging read.
                InitCtrls();

                Permission();

                LoadDataFromDB();
             

            }
            catch (Exception er)
            {
                MessageBox.Show(er.Message);
            }

        }

        /// <summary>
        /// 权限
        /// </summary>
        private void Permission()
        {
            try
            {
                //导出
                if (Var.gUser.CustomerDueExport == 1 || Var.gUser.IsAdmin ==1)
                {
                    // The export button is shown when either the export flag or the admin flag
                    // equals 1; any other value hides it.
                    this.btnExport.Visibility = Visibility.Visible;
                }
                else
                {
                    this.btnExport.Visibility = Visibility.Collapsed;
                }

            }
            catch (Exception er)
            {
                MessageBox.Show(er.Message);
            }
        }



        /// <summary>
        /// 初始化控件
        /// </summary>
        private void InitCtrls()
        {
            try
            {
                //装载分页
                SysFunction.cboLoadPaging(this.cboRowsOfEachPage, 0);

                //开始日期                
                dateFrom.SelectedDate = DateTime.Now.AddDays(1 - DateTime.Now.Day).AddMonths(-1);//设置为上个月月初
                // The start date is day 1 of the previous month, keeping the current time of day.
                // For example, on day 15, AddDays(-14) reaches day 1 of this month, and
                // AddMonths(-1) then moves it back one month. The end date is now.
                dateTo.SelectedDate = DateTime.Now;


                //客户
                LoadCustomers();

                // Binds the grid to an empty full collection before the first load; ShowCurPage
                // later replaces the source with the page collection.
                mcolDue.Clear();
                grd.ItemsSource = null;
                grd.ItemsSource = mcolDue;

            }
            catch (Exception er)
            {
                MessageBox.Show(er.Message);
            }
        }

        #endregion

        #region Events
        /// <summary>
        /// 查询
        /// </summary>
        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The load runs synchronously on the UI thread, so the button is disabled and the
                // wait cursor set until the finally block restores both.
                btnSearch.IsEnabled = false;

                Mouse.OverrideCursor = Cursors.Wait;
                LoadDataFromDB();



            }
            catch (Exception er)
            {
                MessageBox.Show(er.Message);
            }
            finally
            {
                // Clearing the flag in finally means uc_Loaded won't re-run the search, even when
                // this load failed.
                Var.NeedRefreshData_CustomerDue = false;
                btnSearch.IsEnabled = true;
                Mouse.OverrideCursor = null;
            }
        }


        private void cboCustomer_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {


        }

        /// <summary>
        /// 导出Excel
        /// </summary>
        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Checks the full collection, so the export covers all loaded rows, not just the
                // visible page.
                if (mcolDue.Count <= 0)
                {
                    //没有数据 退出
                    MessageBox.Show(PblFunction.ReadTextFromLanguage("30022"));
                    return;
                }

                btnExport.IsEnabled = false;
                Mouse.OverrideCursor = Cursors.Wait;

                string _dateStart = PblFunction.FormatDate(dateFrom.SelectedDate.Value);
                string _dateEnd = PblFunction.FormatDate(dateTo.SelectedDate.Value);
                // The total passed is the text UpdateTotalAmount last wrote for the loaded rows.
                ExcelHelper.ExportDue(true, mcolDue, _dateStart, _dateEnd, this.txtTotalDue.Text);


            }
            catch (Exception er)
            {
                MessageBox.Show(er.Message);
            }
            finally
            {
                btnExport.IsEnabled = true;
                Mouse.OverrideCursor = null;
            }
        }


        private void OpenTab(object sender, RoutedEventArgs e, int intMsgID)
        {
            // The cast assumes the control is hosted in a MainWindow; the tab id is forwarded
            // unchanged.
            MainWindow _w = (MainWindow)Window.GetWindow(this);
            _w.OpenTab(sender, e, intMsgID);
        }


        //更新合计应收         
        private void UpdateTotalAmount()
        {
            int i;
            decimal _dclTotal;
            try
            {

                _dclTotal = 0;

                // Each row's DueEnd string is parsed and rounded again before summing. For
                // example, "12.50" and "7.25" with 2 decimal places give 19.75. A non-numeric
                // DueEnd throws before the text is assigned, so the previous total stays on
                // screen.
                for (i = 0; i < mcolDue.Count; i++)
                {
                    _dclTotal += Math.Round(decimal.Parse(mcolDue[i].DueEnd), Var.gSysParas.AmountDecimalPlaces);
                }
                this.txtTotalDue.Text = _dclTotal.ToString();

            }
            catch (Exception er)
            {
                MessageBox.Show(er.Message);
            }
        }




        private void grd_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Closes the shared tooltip that the copy-cell command opens, so it does not linger
            // after the pointer leaves the grid.
            Var.SmallTooltip.IsOpen = false;
        }

        private void grd_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // A null id means no row is selected, so a double-click on an empty area does
                // nothing.
                if (mstrCustomerID == null)
                {
                    return;
                }

                ViewDetail(sender, e, mstrCustomerID);
            }
            catch (Exception er)
            {
                MessageBox.Show(er.Message);
            }
        }
        #endregion


        #region Methods
        private void LoadDataFromDB()
        {

            int i;
            string _strSql;
            string _dateStart = null;
            string _dateEnd = null;
            string _dateLastDayOfMonth = null;
            DataTable _tbl = null;
            MySqlDataReader _dr = null;

            // Each missing date shows a message and returns before any query runs, leaving the
            // previous rows and paging untouched.
            try
            {

                //开始日期
                if (dateFrom.SelectedDate != null)
                {
                    _dateStart = PblFunction.FormatDate((DateTime)dateFrom.SelectedDate);
                }
                else
                {
                    MessageBox.Show(PblFunction.ReadTextFromLanguage("30016"));
                    return;
                }

                // 结束日期
                if (dateTo.SelectedDate != null)
                {
                    _dateEnd = PblFunction.FormatDate((DateTime)dateTo.SelectedDate);
                }
                else
                {
                    MessageBox.Show(PblFunction.ReadTextFromLanguage("30017"));
                    return;
                }

                //日期先后顺序
                if (dateFrom.SelectedDate != null && dateTo.SelectedDate != null)
                {
                    // An inverted range is rejected; equal dates are allowed and give a one-day
                    // range.
                    if (dateFrom.SelectedDate > dateTo.SelectedDate)
                    {
                        MessageBox.Show(PblFunction.ReadTextFromLanguage("30023"));
                        return;
                    }
                }



                // The collection is cleared only after validation passes, so a rejected search
                // keeps the old results.
                mcolDue.Clear();
                MysqlClass.CloseCnn();

                // The base filter keeps non-reserved rows of the current owner whose type is 1 or
                // 3.
                _strSql = "select *  from customer_supplier  where owner_id=" + Var.gstrOwnerID
                    + " and is_reserved=0 and (type=" + 1.ToString() + " or type=" +
                    3.ToString() + ")";

                //指定客户条件

                if (cboCustomer.SelectedValue != null && cboCustomer.SelectedValue.ToString().Length > 0)
                {
                    // A customer picked from the list narrows the query to its row_id. Otherwise
                    // typed text becomes a name LIKE filter through PblFunction.SqlLike, and empty
                    // text keeps all customers.
                    _strSql += " and row_id=" + cboCustomer.SelectedValue.ToString();
                }
                else
                {
                    if (cboCustomer.Text.Trim().Length > 0)
                    {
                        _strSql += " and cs_name like " + PblFunction.SqlLike(cboCustomer.Text.Trim());
                    }
                }


                // The name ordering fixes the SN numbering below and the page contents.
                _strSql += " order by cs_name asc ";
                _tbl = MysqlClass.GetDataTable(_strSql);


                // Each row triggers two more queries, one for the opening balance and one for the
                // added dues, so load time grows with the number of customers.
                for (i = 0; i < _tbl.Rows.Count; i++)
                {
                    DueClass _c = new DueClass();
                    // SN is the 1-based position in the full sorted result, so the numbering
                    // continues across pages.
                    _c.SN = (i + 1).ToString();
                    _c.CustomerSupplierID = _tbl.Rows[i]["row_id"].ToString();
                    _c.CustomerSupplierName = _tbl.Rows[i]["cs_name"].ToString();

                    //月初应收
                    //月初时间
                    DateTime _dateBegin = Convert.ToDateTime(_dateStart);
                    // The opening balance covers dues up to the day before the start date. A start
                    // on day 1 of a month therefore ends the balance on the last day of the
                    // previous month, hence the variable name.
                    _dateBegin = _dateBegin.AddDays(-1);

                    _dateLastDayOfMonth = PblFunction.FormatDate(_dateBegin);
                    _c.DueInitial = CustomerClass.GetTotalDue(_c.CustomerSupplierID, null, _dateLastDayOfMonth);

                    //新增应收
                    _c.DueAdded = GetDueAdd(_c.CustomerSupplierID, _dateStart, _dateEnd);

                    //应收合计
                    _c.DueEnd = Math.Round((decimal.Parse(_c.DueInitial) + decimal.Parse(_c.DueAdded)), Var.gSysParas.AmountDecimalPlaces).ToString();


                    // DueEnd, computed just above, is the opening balance plus the added dues,
                    // rounded with Math.Round's default to-even rule. For example, 100.005 + 20
                    // with 2 places gives 120.00, not 120.01.
                    mcolDue.Add(_c);

                }

                // The total is summed over all rows before the first page is shown, so every new
                // search starts at page 1 with a complete total.
                UpdateTotalAmount();

                ShowCurPage(1);

            }
            catch (Exception er)
            {
                MessageBox.Show(er.Message);
            }
            finally
            {
                if (_dr != null)
                {
                    if (!_dr.IsClosed)
                    {
                        _dr.Close();
                    }
                    _dr = null;
                }
                MysqlClass.CloseCnn();
            }
        }


        //获取增加的应收
        private string GetDueAdd(string strCustomerSupplierID, string strBeginDate = null, string strEndDate = null)
        {
            string _str;
            // If building or running the query throws, the message is shown and this initial "0"
            // is returned.
            string _strTotalBeginEnd = "0";
            try
            {

                // Sums due_added over the customer's valid money_io rows. A null or empty result
                // is mapped to "0" below, for example when no row matches.
                _str = "select sum(due_added) as total from money_io where is_valid=1 and customer_supplier_id=" + strCustomerSupplierID;

                // Both bounds are inclusive, and a null bound is left out, so a call with only the
                // id sums over all dates.
                if (strBeginDate != null)
                {
                    _str += " and voucher_date>=" + PblFunction.SngQuote(strBeginDate);
                }
                if (strEndDate != null)
                {
                    _str += " and voucher_date<=" + PblFunction.SngQuote(strEndDate);
                }


                _strTotalBeginEnd = MysqlClass.GetOneFieldValue(_str);
                if (_strTotalBeginEnd == null || _strTotalBeginEnd.Length <= 0)
                {
                    // The result is rounded to the configured amount precision, matching the
                    // rounding used for DueEnd and the total.
                    _strTotalBeginEnd = "0";
                }

                //按金额小数位数取整
                _strTotalBeginEnd = Math.Round(decimal.Parse(_strTotalBeginEnd), Var.gSysParas.AmountDecimalPlaces).ToString();

            }
            catch (Exception er)
            {
                MessageBox.Show(er.Message);
            }
            return _strTotalBeginEnd;
        }

        //查看详细资料
        void ViewDetail(object sender, MouseButtonEventArgs e, string strCustomerSupplierID)
        {
            try
            {

                // The same checks as the search are repeated, because the detail tab receives the
                // pickers' current dates, not the dates of the last load.
                if (dateFrom.SelectedDate == null)
                {
                    MessageBox.Show(PblFunction.ReadTextFromLanguage("30016"));
                    return;
                }
                string _dateFrom = PblFunction.FormatDate(dateFrom.SelectedDate.Value);

                if (dateTo.SelectedDate == null)
                {
                    MessageBox.Show(PblFunction.ReadTextFromLanguage("30017"));
                    return;
                }
                string _dateTo = PblFunction.FormatDate(dateTo.SelectedDate.Value);

                MainWindow _w = (MainWindow)Window.GetWindow(this);
                // Opens the detail tab through the hosting MainWindow, passing the customer id and
                // the formatted date range.
                _w.OpenTab(sender, e, 56, -1, strCustomerSupplierID, _dateFrom, _dateTo);

            }
            catch (Exception er)
            {
                MessageBox.Show(er.Message);
            }
        }


        //查看
        private void imgView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The row's image carries the customer id in its Tag, so the detail opens without the
            // row being selected first.
            string _strID = ((System.Windows.Controls.Image)sender).Tag.ToString();

            ViewDetail(sender, e, _strID);
        }






        private void cboCustomer_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter raises the search button's Click, so the same handler runs with its cursor and
            // button handling.
            if (e.Key == Key.Return)
            {
                this.btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
        }

        //跳转到第1页
        private void btnFirstPage_Click(object sender, RoutedEventArgs e)
        {
            mintCurPageNo = 1;
            ShowCurPage(mintCurPageNo);
        }
        //跳转到最后一页
        private void btnLastPage_Click(object sender, RoutedEventArgs e)
        {
            // Jumps straight to the last page count from the latest ShowCurPage call.
            mintCurPageNo = mintTotalPageNo;
            ShowCurPage(mintCurPageNo);
        }
        //跳转到上一页
        private void btnPrevPage_Click(object sender, RoutedEventArgs e)
        {
            // On page 1 nothing is redrawn; a value below 1 is only corrected back to 1.
            if (mintCurPageNo > 1)
            {
                mintCurPageNo = mintCurPageNo - 1;
                ShowCurPage(mintCurPageNo);
            }
            else
            {
                if (mintCurPageNo < 1)
                {
                    mintCurPageNo = 1;
                }
                return;
            }
        }
        //跳转到下一页
        private void btnNextPage_Click(object sender, RoutedEventArgs e)
        {
            // Past the last page the number is pinned to the total and no redraw happens.
            if (mintCurPageNo >= mintTotalPageNo)
            {
                mintCurPageNo = mintTotalPageNo;
                return;
            }
            else
            {
                mintCurPageNo = mintCurPageNo + 1;
                ShowCurPage(mintCurPageNo);
            }
        }



        private void LoadCustomers()
        {
            try
            {
                // After filling the combo the flag is cleared, so uc_Loaded won't refill it until
                // something sets the flag again.
                SysFunction.cboLoadCustomer(cboCustomer, false, false, true);

                Var.NeedRefreshCustomer_CustomerDue = false;
            }
            catch (Exception er)
            {
                MessageBox.Show(er.Message);
            }
        }

        private void uc_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded fires each time the control re-enters the visual tree, so flags set elsewhere
            // in the program trigger a reload here.
            try
            {
                //客户
                if (Var.NeedRefreshCustomer_CustomerDue)
                {
                    LoadCustomers();
                }

                //数据
                if (Var.NeedRefreshData_CustomerDue)
                {
                    // Going through the button's Click runs btnSearch_Click, which also clears the
                    // data flag.
                    this.btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                }

            }
            catch (Exception er)
            {
                MessageBox.Show(er.Message);
            }
        }


        private void mnuitemCopyCell_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Marks the event handled so it doesn't travel further up the element tree.
                e.Handled = true;

                Var.SmallTooltip.IsOpen = false;

                var _cellInfo = grd.CurrentCell;
                if (_cellInfo.Column == null)
                {
                    return;
                }
                var _a = _cellInfo.Column.GetCellContent(_cellInfo.Item);

                // The column displayed first is never copied; only later columns are.
                if (_cellInfo.Column.DisplayIndex <= 0)
                {
                    return;
                }


                // The cell content is read as a TextBlock; a cell of any other type throws and
                // ends in the catch, and an empty text copies nothing.
                string _str = ((TextBlock)_cellInfo.Column.GetCellContent(_cellInfo.Item)).Text;
                if (_str.Length <= 0)
                {
                    return;
                }
                SysFunction.CopyAndShowTooltip(_str);

            }
            catch (Exception er)
            {
                MessageBox.Show(er.Message);
            }
        }

        private void grd_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                Var.SmallTooltip.IsOpen = false;

                // The selected item is cast to DueClass because the grid is only ever bound to
                // DueClass collections.
                if (this.grd.SelectedItem != null)
                {
                    DueClass _c = (DueClass)this.grd.SelectedItem;
                    mstrCustomerID = _c.CustomerSupplierID;
                }
                else
                {
                    mstrCustomerID = null;
                }


            }
            catch (Exception er)
            {
                MessageBox.Show(er.Message);
            }
        }

        private void cboRowsOfEachPage_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A new page size always resets the view to page 1, because the old page number may
            // not exist under the new size.
            mintCurPageNo = 1;
            ShowCurPage(mintCurPageNo);
        }

        //显示当前页码
        private void ShowCurPage(int intCurPageNo)
        {

            int _intBeginIndex, _intEndIndex, intRows, i, _intTotalRows;
            MySqlDataReader _dr = null;

            try
            {
                //使用分页
                if (this.cboRowsOfEachPage.SelectedValue == null)
                {
                    // With no page size selected, 10 rows per page is used.
                    intRows = 10;
                }
                else
                {
                    intRows = int.Parse(this.cboRowsOfEachPage.SelectedValue.ToString());
                }

                mintRowsOfEachPage = intRows;

                _intTotalRows = mcolDue.Count;

                this.txtTotalRecords.Text = Convert.ToString(_intTotalRows);//记录总数

                // The page count is the ceiling of rows over page size. For example, 23 rows at 10
                // per page give 2 pages plus 1 for the remainder, 3 in all.
                mintTotalPageNo = _intTotalRows / intRows;//总页数

                if (_intTotalRows % intRows > 0)
                {
                    mintTotalPageNo += 1;
                }

                // With zero rows the page count is 0, so the page becomes 0. The begin index then
                // clamps to 0, the end index becomes -1, and no rows are copied.
                if (intCurPageNo < 1)
                {
                    intCurPageNo = 1;
                }
                else
                {
                    if (intCurPageNo > mintTotalPageNo)
                    {
                        intCurPageNo = mintTotalPageNo;
                    }
                }

                mintCurPageNo = intCurPageNo;

                this.txtCurPageNo.Text = intCurPageNo.ToString() + " / " + mintTotalPageNo.ToString();


                //当只有一页的时候，不显示跳转控件
                if (mintTotalPageNo <= 1)
                {
                    // A count of 0 or 1 page hides all four paging buttons.
                    this.btnFirstPage.Visibility = Visibility.Hidden;
                    this.btnNextPage.Visibility = Visibility.Hidden;
                    this.btnPrevPage.Visibility = Visibility.Hidden;
                    this.btnLastPage.Visibility = Visibility.Hidden;
                }
                else if (intCurPageNo == 1)
                {
                    // On the first page only the forward buttons are shown.
                    this.btnFirstPage.Visibility = Visibility.Hidden;
                    this.btnPrevPage.Visibility = Visibility.Hidden;
                    this.btnNextPage.Visibility = Visibility.Visible;//隐藏可能会导致混乱
                    this.btnLastPage.Visibility = Visibility.Visible;
                }
                else if (intCurPageNo > 1 && intCurPageNo < mintTotalPageNo)
                {
                    this.btnFirstPage.Visibility = Visibility.Visible;
                    this.btnPrevPage.Visibility = Visibility.Visible;
                    this.btnNextPage.Visibility = Visibility.Visible;
                    this.btnLastPage.Visibility = Visibility.Visible;
                }
                else
                {//intCurPageNo ==mintTotalPageNo
                    // This branch is reached only on the last page of two or more pages.
                    this.btnFirstPage.Visibility = Visibility.Visible;
                    this.btnPrevPage.Visibility = Visibility.Visible;
                    this.btnNextPage.Visibility = Visibility.Hidden;
                    this.btnLastPage.Visibility = Visibility.Hidden;
                }

                //开始索引
                _intBeginIndex = intRows * (intCurPageNo - 1);
                // The start offset is the page size times the page number minus one. Page 3 at 10
                // per page starts at 20; page 0 would give a negative value, so it is raised to 0.
                if (_intBeginIndex < 0)
                {
                    _intBeginIndex = 0;
                }

                //结束索引                            
                _intEndIndex = _intBeginIndex + intRows - 1;
                // The end index is clipped to the last row. With 23 rows, page 3 covers indexes 20
                // to 22.
                if (_intEndIndex > _intTotalRows - 1)
                {
                    _intEndIndex = _intTotalRows - 1;
                }

                mcolDuePaging.Clear();
                for (i = _intBeginIndex; i <= _intEndIndex; i++)
                {

                    mcolDuePaging.Add(mcolDue[i]);
                }

                // The page collection is rebound on every call, even when the grid already uses
                // it, so the grid always shows the freshly filled slice.
                this.grd.ItemsSource = mcolDuePaging;

            }
            catch (Exception er)
            {
                MessageBox.Show(er.Message);
            }
            finally
            {
                if (_dr != null && !_dr.IsClosed)
                {
                    _dr.Close();
                    _dr = null;
                }
            }

        }
        #endregion


    }
}
