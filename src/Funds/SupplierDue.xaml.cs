/*
 * Builds a per-supplier report of dues for a chosen date range and shows it in a grid one page at
 * a time. LoadDataFromDB checks the two date pickers and queries the customer_supplier rows that
 * match the supplier combo. For each row it computes an opening due (everything up to the day
 * before the start), the due added inside the range, and their rounded sum, and it fills mcolDue.
 * UpdateTotalAmount then totals mcolDue, and ShowCurPage copies one slice of it into
 * mcolDuePaging, which becomes the grid source. The paging controls only move mintCurPageNo and
 * call ShowCurPage again; export and the detail tab work from the full list or the selected
 * supplier ID.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using seltalor.MyClass;

namespace seltalor.Funds
{
    public partial class SupplierDue : UserControl
    {
        /// <summary>
        /// Full result of the last successful search, one item per supplier row in name order. The
        /// export and the total read this list, not the visible page.
        /// </summary>
        private ObservableCollection<seltalor.MyClass.DueClass> mcolDue = new ObservableCollection<seltalor.MyClass.DueClass>();
        /// <summary>
        /// Rows of the current page only; ShowCurPage clears and refills it and binds it to the
        /// grid.
        /// </summary>
        private ObservableCollection<seltalor.MyClass.DueClass> mcolDuePaging = new ObservableCollection<seltalor.MyClass.DueClass>();
        /// <summary>
        /// One-based page number as last stored by ShowCurPage after clamping; it becomes 0 when
        /// there are no rows, because the page count is then 0.
        /// </summary>
        private int mintCurPageNo = 1;
        /// <summary>
        /// ShowCurPage overwrites this from the rows-per-page combo each time, falling back to 10
        /// when nothing is selected.
        /// </summary>
        private int mintRowsOfEachPage = 10;
        /// <summary>
        /// Ceiling of record count divided by rows per page; for example 23 records at 10 rows give
        /// 2 with remainder 3, so 3 pages.
        /// </summary>
        private int mintTotalPageNo;
        /// <summary>
        /// Supplier ID of the selected grid row, or null when nothing is selected;
        /// grd_SelectionChanged keeps it in step with the selection.
        /// </summary>
        private string mstrSupplierID;

        /// <summary>
        /// The order matters: InitCtrls fills the date pickers and combos that LoadDataFromDB
        /// reads. A single try means a failure in any step skips the steps after it and only shows
        /// the message.
        /// </summary>
        public SupplierDue()
        {
            try
            {
                this.InitializeComponent();
                this.InitCtrls();
                this.Permission();
                this.LoadDataFromDB();
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message);
            }
        }

        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Checks the full result list, so export works from any page and is refused only
                // when the last search found nothing.
                if (this.mcolDue.Count <= 0)
                {
                    MessageBox.Show(PblFunction.ReadTextFromLanguage("30022"));
                }
                else
                {
                    this.btnExport.IsEnabled = false;
                    Mouse.OverrideCursor = Cursors.Wait;
                    string strStartDate = PblFunction.FormatDate(this.dateFrom.SelectedDate.Value);
                    string strEndDate = PblFunction.FormatDate(this.dateTo.SelectedDate.Value);
                    // The whole list is exported, together with the range currently in the pickers
                    // and the total text shown on screen.
                    ExcelHelper.ExportDue(false, this.mcolDue, strStartDate, strEndDate, this.txtTotalDue.Text);
                }
            }
            catch (Exception exception1)
            {
                MessageBox.Show(exception1.Message);
            }
            finally
            {
                // Runs on every path, including the empty-list message and any exception, so the
                // button and cursor always come back.
                this.btnExport.IsEnabled = true;
                Mouse.OverrideCursor = null;
            }
        }

        private void btnFirstPage_Click(object sender, RoutedEventArgs e)
        {
            this.mintCurPageNo = 1;
            this.ShowCurPage(this.mintCurPageNo);
        }

        private void btnLastPage_Click(object sender, RoutedEventArgs e)
        {
            this.mintCurPageNo = this.mintTotalPageNo;
            this.ShowCurPage(this.mintCurPageNo);
        }

        private void btnNextPage_Click(object sender, RoutedEventArgs e)
        {
            // On the last page the number is only clamped again and nothing is redrawn.
            if (this.mintCurPageNo >= this.mintTotalPageNo)
            {
                this.mintCurPageNo = this.mintTotalPageNo;
            }
            else
            {
                this.mintCurPageNo++;
                this.ShowCurPage(this.mintCurPageNo);
            }
        }

        private void btnPrevPage_Click(object sender, RoutedEventArgs e)
        {
            // Below page 1 the number is only reset, without a redraw. This happens when a search
            // found nothing and ShowCurPage stored page 0.
            if (this.mintCurPageNo > 1)
            {
                this.mintCurPageNo--;
                this.ShowCurPage(this.mintCurPageNo);
            }
            else if (this.mintCurPageNo < 1)
            {
                this.mintCurPageNo = 1;
            }
        }

        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.btnSearch.IsEnabled = false;
                Mouse.OverrideCursor = Cursors.Wait;
                this.LoadDataFromDB();
            }
            catch (Exception exception1)
            {
                MessageBox.Show(exception1.Message);
            }
            finally
            {
                this.btnSearch.IsEnabled = true;
                Mouse.OverrideCursor = null;
            }
        }

        private void cboCustomer_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Enter raises the button's Click event instead of calling LoadDataFromDB
                // directly, so the wait cursor and button handling in btnSearch_Click also apply.
                this.btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
        }

        private void cboCustomer_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void cboRowsOfEachPage_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Goes back to page 1 because the old page number may exceed the page count under the
            // new page size.
            this.mintCurPageNo = 1;
            this.ShowCurPage(this.mintCurPageNo);
        }

        private void grd_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // A double-click with no selected row does nothing.
                if (this.mstrSupplierID != null)
                {
                    this.ShowDetail(sender, e, this.mstrSupplierID);
                }
            }
            catch (Exception exception1)
            {
                MessageBox.Show(exception1.Message);
            }
        }

        private void grd_MouseLeave(object sender, MouseEventArgs e)
        {
            // The tooltip is a shared object in Var, so it is closed here as the pointer leaves
            // the grid.
            Var.SmallTooltip.IsOpen = false;
        }

        private void grd_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                Var.SmallTooltip.IsOpen = false;
                if (this.grd.SelectedItem != null)
                {
                    seltalor.MyClass.DueClass selectedItem = (seltalor.MyClass.DueClass) this.grd.SelectedItem;
                    this.mstrSupplierID = selectedItem.CustomerSupplierID;
                }
                else
                {
                    this.mstrSupplierID = null;
                }
            }
            catch (Exception exception1)
            {
                MessageBox.Show(exception1.Message);
            }
        }

        /// <summary>
        /// Returns the rounded sum of due_added over valid money_io rows for one supplier, as a
        /// string. A null date leaves that side of the range open, and both bounds are inclusive.
        /// Errors show a message box and the caller still gets a string back.
        /// </summary>
        private string GetDueAdd(string strSupplierID, string strBeginDate = null, string strEndDate = null)
        {
            string strSQL;
            string strTotal = "0";
            try
            {
                strSQL = "select sum(due_added) as total from money_io where is_valid=1 and customer_supplier_id=" + strSupplierID;
                if (strBeginDate != null)
                {
                    strSQL = strSQL + " and voucher_date>=" + PblFunction.SngQuote(strBeginDate);
                }
                if (strEndDate != null)
                {
                    strSQL = strSQL + " and voucher_date<=" + PblFunction.SngQuote(strEndDate);
                }
                strTotal = MysqlClass.GetOneFieldValue(strSQL);
                // SUM over no matching rows gives an empty or null value; turning it into "0" lets
                // decimal.Parse succeed.
                if ((strTotal == null) || (strTotal.Length <= 0))
                {
                    strTotal = "0";
                }
                // Math.Round on a decimal rounds halves to even, so with 2 places 12.345 becomes
                // 12.34 and 12.355 becomes 12.36.
                strTotal = Math.Round(decimal.Parse(strTotal), Var.gSysParas.AmountDecimalPlaces).ToString();
            }
            catch (Exception exception1)
            {
                MessageBox.Show(exception1.Message);
            }
            return strTotal;
        }

        private void imgView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The image's Tag is taken as the supplier ID for the detail tab.
            string tag = (sender as Image).Tag.ToString();
            this.ShowDetail(sender, e, tag);
        }

        private void InitCtrls()
        {
            try
            {
                SysFunction.cboLoadPaging(this.cboRowsOfEachPage, 0);
                // AddDays(1 - Day) moves to day 1 of the current month and AddMonths(-1) moves
                // back a month. On day 15, for example, it subtracts 14 days and then one month,
                // giving day 1 of the previous month.
                this.dateFrom.SelectedDate = new DateTime?(DateTime.Now.AddDays(1 - DateTime.Now.Day).AddMonths(-1));
                this.dateTo.SelectedDate = new DateTime?(DateTime.Now);
                PurchaseClass.cboLoadSupplier(this.cboSupplier, true);
                this.mcolDue.Clear();
                this.grd.ItemsSource = null;
                // The grid starts bound to the full list; ShowCurPage later replaces this source
                // with the paging list.
                this.grd.ItemsSource = this.mcolDue;
            }
            catch (Exception exception1)
            {
                MessageBox.Show(exception1.Message);
            }
        }

        private void LoadDataFromDB()
        {
            string strBeginDate = null;
            string strEndDate = null;
            string strThatDayBefore = null;
            DataTable itemC = null;
            try
            {
                // Each failed check shows a message and returns before mcolDue is cleared, so the
                // previous results stay on screen.
                DateTime? selectedDate = this.dateFrom.SelectedDate;
                if (selectedDate.HasValue)
                {
                    selectedDate = this.dateFrom.SelectedDate;
                    strBeginDate = PblFunction.FormatDate(selectedDate.Value);
                }
                else
                {
                    MessageBox.Show(PblFunction.ReadTextFromLanguage("30016"));
                    return;
                }
                selectedDate = this.dateTo.SelectedDate;
                if (selectedDate.HasValue)
                {
                    selectedDate = this.dateTo.SelectedDate;
                    strEndDate = PblFunction.FormatDate(selectedDate.Value);
                }
                else
                {
                    MessageBox.Show(PblFunction.ReadTextFromLanguage("30017"));
                    return;
                }
                selectedDate = this.dateFrom.SelectedDate;
                if (selectedDate.HasValue)
                {
                    selectedDate = this.dateTo.SelectedDate;
                    if (selectedDate.HasValue)
                    {
                        selectedDate = this.dateFrom.SelectedDate;
                        DateTime? nullable2 = this.dateTo.SelectedDate;
                        // Rejects a range whose start is after its end; equal dates pass, which
                        // gives a one-day range.
                        if ((selectedDate.HasValue & nullable2.HasValue) && (selectedDate.GetValueOrDefault() > nullable2.GetValueOrDefault()))
                        {
                            MessageBox.Show(PblFunction.ReadTextFromLanguage("30023"));
                            return;
                        }
                    }
                }
                // Clearing happens only after all date checks pass.
                this.mcolDue.Clear();
                MysqlClass.CloseCnn();
                string strSQL = "select *  from customer_supplier  where owner_id=" + Var.gstrOwnerID + " and is_reserved=0 and (type=" + 2.ToString() + " or type=" + 3.ToString() + ")";
                // A selected combo value wins and filters on the exact row_id. Otherwise typed
                // text filters by name with LIKE, and an empty combo lists every row matching the
                // base filter.
                if (this.cboSupplier.SelectedValue != null && this.cboSupplier.SelectedValue.ToString().Length > 0)
                {
                    strSQL = strSQL + " and row_id=" + this.cboSupplier.SelectedValue.ToString();
                }
                else if (this.cboSupplier.Text.Trim().Length > 0)
                {
                    strSQL = strSQL + " and cs_name like " + PblFunction.SqlLike(this.cboSupplier.Text.Trim());
                }
                strSQL = strSQL + " order by cs_name asc ";
                itemC = MysqlClass.GetDataTable(strSQL);
                for (int i = 0; i < itemC.Rows.Count; i++)
                {
                    seltalor.MyClass.DueClass item = new seltalor.MyClass.DueClass();
                    // SN numbers rows from 1 across the full list, so the numbering carries on
                    // across pages.
                    item.SN = (i + 1).ToString();
                    item.CustomerSupplierID = itemC.Rows[i]["row_id"].ToString();
                    item.CustomerSupplierName = itemC.Rows[i]["cs_name"].ToString();
                    DateTime time = Convert.ToDateTime(strBeginDate);
                    time = time.AddDays(-1.0);
                    // The opening due ends on the day before the start date. With a start on day 1
                    // of a month, it runs up to the last day of the previous month, so the two
                    // periods do not overlap.
                    strThatDayBefore = PblFunction.FormatDate(time);
                    // A null start date makes the opening due cover every earlier voucher.
                    item.DueInitial = PurchaseClass.GetTotalDue(item.CustomerSupplierID, null, strThatDayBefore);
                    item.DueAdded = this.GetDueAdd(item.CustomerSupplierID, strBeginDate, strEndDate);
                    // Both parts are decimal strings. For example an opening due of 100.50 plus an
                    // added 20.25 gives a closing due of 120.75, rounded to the configured places.
                    item.DueEnd = Math.Round(decimal.Parse(item.DueInitial) + decimal.Parse(item.DueAdded), Var.gSysParas.AmountDecimalPlaces).ToString();
                    this.mcolDue.Add(item);
                }
                this.UpdateTotalAmount();
                // The total is computed from the full list before the view jumps to page 1.
                this.ShowCurPage(1);
            }
            catch (Exception exception1)
            {
                MessageBox.Show(exception1.Message);
            }
            finally
            {
                MysqlClass.CloseCnn();
                // An early return inside try still runs this finally, so the refresh flag is
                // cleared even after a failed date check.
                Var.NeedRefreshSupplierDue = false;
            }
        }

        private void mnuitemCopyCell_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Marking the event handled keeps it from routing further up the tree.
                e.Handled = true;
                Var.SmallTooltip.IsOpen = false;
                DataGridCellInfo currentCell = this.grd.CurrentCell;
                if (currentCell.Column != null)
                {
                    // Cells in the column at display index 0 are never copied.
                    if (currentCell.Column.DisplayIndex > 0)
                    {
                        // The cell content is cast to TextBlock; any other content type throws and
                        // is reported by the catch.
                        TextBlock cellContent = (TextBlock) currentCell.Column.GetCellContent(currentCell.Item);
                        string strCopied = cellContent.Text;
                        // Empty cells copy nothing, so no tooltip appears.
                        if (strCopied.Length > 0)
                        {
                            SysFunction.CopyAndShowTooltip(strCopied);
                        }
                    }
                }
            }
            catch (Exception exception1)
            {
                MessageBox.Show(exception1.Message);
            }
        }

        private void OpenTab(object sender, RoutedEventArgs e, int intMsgID)
        {
            MainWindow window = (MainWindow) Window.GetWindow(this);
            // Passes -1 and nulls, so the tab opens without a supplier ID or date range, unlike
            // ShowDetail.
            window.OpenTab(sender, e, intMsgID, -1, null, null, null);
        }

        private void Permission()
        {
            try
            {
                // The export button is shown to users with the supplier-due export right or to
                // admins; everyone else gets it collapsed, so it takes no layout space.
                if ((Var.gUser.SupplierDueExport == 1) || (Var.gUser.IsAdmin == 1))
                {
                    this.btnExport.Visibility = Visibility.Visible;
                }
                else
                {
                    this.btnExport.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception exception1)
            {
                MessageBox.Show(exception1.Message);
            }
        }

        private void ShowCurPage(int intCurPageNo)
        {
            try
            {
                int intRowsOfPage;
                if (this.cboRowsOfEachPage.SelectedValue == null)
                {
                    intRowsOfPage = 10;
                }
                else
                {
                    // The combo value must be numeric text; anything else throws and is caught
                    // below.
                    intRowsOfPage = int.Parse(this.cboRowsOfEachPage.SelectedValue.ToString());
                }
                this.mintRowsOfEachPage = intRowsOfPage;
                int intTotalOfRecords = this.mcolDue.Count;
                this.txtTotalRecords.Text = Convert.ToString(intTotalOfRecords);
                // A page count of 0 happens only when there are no records.
                this.mintTotalPageNo = intTotalOfRecords / intRowsOfPage;
                if ((intTotalOfRecords % intRowsOfPage) > 0)
                {
                    this.mintTotalPageNo++;
                }
                // The checks are exclusive, so an input of 0 becomes 1 and is never compared with
                // the page count. LoadDataFromDB passes 1, which is clamped down to 0 when there
                // are no pages.
                if (intCurPageNo < 1)
                {
                    intCurPageNo = 1;
                }
                else if (intCurPageNo > this.mintTotalPageNo)
                {
                    intCurPageNo = this.mintTotalPageNo;
                }
                this.mintCurPageNo = intCurPageNo;
                this.txtCurPageNo.Text = intCurPageNo.ToString() + " / " + this.mintTotalPageNo.ToString();
                // One page or none hides all navigation. Page 1 hides only first and previous, a
                // middle page shows all four, and the last page hides next and last.
                if (this.mintTotalPageNo <= 1)
                {
                    this.btnFirstPage.Visibility = Visibility.Hidden;
                    this.btnNextPage.Visibility = Visibility.Hidden;
                    this.btnPrevPage.Visibility = Visibility.Hidden;
                    this.btnLastPage.Visibility = Visibility.Hidden;
                }
                else if (intCurPageNo == 1)
                {
                    this.btnFirstPage.Visibility = Visibility.Hidden;
                    this.btnPrevPage.Visibility = Visibility.Hidden;
                    this.btnNextPage.Visibility = Visibility.Visible;
                    this.btnLastPage.Visibility = Visibility.Visible;
                }
                else if ((intCurPageNo > 1) && (intCurPageNo < this.mintTotalPageNo))
                {
                    this.btnFirstPage.Visibility = Visibility.Visible;
                    this.btnPrevPage.Visibility = Visibility.Visible;
                    this.btnNextPage.Visibility = Visibility.Visible;
                    this.btnLastPage.Visibility = Visibility.Visible;
                }
                else
                {
                    this.btnFirstPage.Visibility = Visibility.Visible;
                    this.btnPrevPage.Visibility = Visibility.Visible;
                    this.btnNextPage.Visibility = Visibility.Hidden;
                    this.btnLastPage.Visibility = Visibility.Hidden;
                }
                // With page 0 this gives a negative start, which is reset to 0 below.
                int intStartOfPage = intRowsOfPage * (intCurPageNo - 1);
                if (intStartOfPage < 0)
                {
                    intStartOfPage = 0;
                }
                // The end index is clamped to the last record. For example, page 3 of 23 records
                // at 10 rows runs from index 20 to 22, and with no records the end is -1, so the
                // loop adds nothing.
                int intEndOfPage = (intStartOfPage + intRowsOfPage) - 1;
                if (intEndOfPage > (intTotalOfRecords - 1))
                {
                    intEndOfPage = intTotalOfRecords - 1;
                }
                this.mcolDuePaging.Clear();
                for (int i = intStartOfPage; i <= intEndOfPage; i++)
                {
                    this.mcolDuePaging.Add(this.mcolDue[i]);
                }
                // The grid shows only the page slice; edits made in it still reach the same item
                // objects held in mcolDue.
                this.grd.ItemsSource = this.mcolDuePaging;
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message);
            }
        }

        /// <summary>
        /// Opens a tab in the main window for one supplier over the current picker range, refusing
        /// with a message when either date is missing.
        /// </summary>
        private void ShowDetail(object sender, MouseButtonEventArgs e, string strSupplierID)
        {
            try
            {
                DateTime? selectedDate = this.dateFrom.SelectedDate;
                if (!selectedDate.HasValue)
                {
                    MessageBox.Show(PblFunction.ReadTextFromLanguage("30016"));
                }
                else
                {
                    string strBeginDate = PblFunction.FormatDate(this.dateFrom.SelectedDate.Value);
                    selectedDate = this.dateTo.SelectedDate;
                    if (!selectedDate.HasValue)
                    {
                        MessageBox.Show(PblFunction.ReadTextFromLanguage("30017"));
                    }
                    else
                    {
                        string strEndDate = PblFunction.FormatDate(this.dateTo.SelectedDate.Value);
                        MainWindow window = (MainWindow) Window.GetWindow(this);
                        // MainWindow.OpenTab receives message ID 58 together with the supplier ID
                        // and the two formatted dates.
                        window.OpenTab(sender, e, 58, -1, strSupplierID, strBeginDate, strEndDate);
                    }
                }
            }
            catch (Exception exception1)
            {
                MessageBox.Show(exception1.Message);
            }
        }

        private void uc_Loaded(object sender, RoutedEventArgs e)
        {
            // Reloads on Loaded only when another part of the program has set the flag;
            // LoadDataFromDB clears it again in its finally.
            if (Var.NeedRefreshSupplierDue)
            {
                this.btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
        }

        private void UpdateTotalAmount()
        {
            int i = 0;
            decimal totalAmount = 0M;
            try
            {
                for (i = 0; i < this.mcolDue.Count; i++)
                {
                    // Each closing due is rounded again before it is added. The sum covers every
                    // supplier in mcolDue, not just the current page.
                    totalAmount += Math.Round(decimal.Parse(this.mcolDue[i].DueEnd), Var.gSysParas.AmountDecimalPlaces);
                }
                this.txtTotalDue.Text = totalAmount.ToString();
            }
            catch (Exception exception1)
            {
                MessageBox.Show(exception1.Message);
            }
        }
    }
}
