/*
 * Lists the current owner's money movements (money_io rows) between two picked dates, with income,
 * expense and balance totals, and offers export and a jump to a related bill. The constructor sets
 * default dates, applies the export permission and loads once. After that, the search button, the
 * combo box and the Enter key all reload through the same click path. LoadDataFromDB builds one
 * RunningAccountClass per row into mcol, sorting each row into income or expense by voucher type.
 * UpdateVoucherInfo then fills each row's counterpart and voucher number, after which the grid is
 * bound and the totals written. Export reads mcol and the shown totals, so it reflects the last
 * load.
 */
using System;
using System.Collections.ObjectModel;
using System.Data.Common;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using seltalor.MyClass;
using MySql.Data.MySqlClient;

namespace seltalor.Funds
{
    public partial class RunningAccount : UserControl
    {
        /// <summary>
        /// Rows of the last load. LoadDataFromDB clears and refills this one instance, and the
        /// grid, UpdateVoucherInfo and the export all read it.
        /// </summary>
        ObservableCollection<RunningAccountClass> mcol = new ObservableCollection<RunningAccountClass>();
        

        /// <summary>
        /// InitCtrls must run before LoadDataFromDB, because the query filters on the two date
        /// pickers it fills. An exception in any step is shown in a message box and the control is
        /// still created.
        /// </summary>
        public RunningAccount()
        {
            try
            {
                InitializeComponent();
                InitCtrls();
                Permission();
                LoadDataFromDB(true);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void Permission()
        {
            try
            {
                // Export is shown when either the user's RunningAccountExport flag or IsAdmin
                // equals 1. Hidden, not Collapsed, keeps the button's space in the layout.
                if (Var.gUser.RunningAccountExport == 1 || Var.gUser.IsAdmin == 1) { btnExport.Visibility = System.Windows.Visibility.Visible; } else { btnExport.Visibility = System.Windows.Visibility.Hidden; }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void InitCtrls()
        {
            // The start date becomes the first day of the previous month. On 15 March, AddDays(1 -
            // 15) gives 1 March, and AddMonths(-1) then gives 1 February. The end date is today.
            try
            {
                //初始化
                dateFrom.SelectedDate = DateTime.Now.AddDays(1 - DateTime.Now.Day).AddMonths(-1);
                dateTo.SelectedDate = DateTime.Now;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        #region Event
        /// <summary>
        /// The button is disabled and the wait cursor shown while the query runs. The finally block
        /// restores both even when loading fails. LoadDataFromDB uses its default, so the shared
        /// connection is closed before and after.
        /// </summary>
        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                btnSearch.IsEnabled = false;
                Mouse.OverrideCursor = Cursors.Wait; 
                LoadDataFromDB();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                btnSearch.IsEnabled = true;
                Mouse.OverrideCursor = null; 
            }
        }

        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            string strFromDate=null;
            string strToDate=null;
            try
            {
                // With no loaded rows the export stops here. The return still passes through
                // finally, which re-enables the button and clears the cursor.
                if (mcol.Count <= 0) { MessageBox.Show(PblFunction.ReadTextFromLanguage("30022"));return; }
                btnExport.IsEnabled = false;
                Mouse.OverrideCursor = Cursors.Wait; 

                // An empty picker is passed as null. The totals are passed as the formatted text
                // shown on screen, so the export repeats exactly those figures.
                if (dateFrom.SelectedDate != null) { strFromDate = PblFunction.FormatDate((DateTime)dateFrom.SelectedDate); }
                if (dateTo.SelectedDate != null) { strToDate = PblFunction.FormatDate((DateTime)dateTo.SelectedDate); }
                ExcelHelper.ExportRunningAccount(mcol, strFromDate, strToDate, txtTotalIncome.Text, txtTotalExpense.Text, txtTotalBalance.Text);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                btnExport.IsEnabled = true;
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Requires the control to sit inside a MainWindow. Tab id and -1 are passed on with no
        /// bill number or dates.
        /// </summary>
        private void OpenTab(object sender, RoutedEventArgs e, int intMsgID)
        {
            MainWindow mw = (MainWindow)Window.GetWindow(this);
            mw.OpenTab(sender, e, intMsgID, -1, null, null, null);
        }

        private void grd_MouseLeave(object sender, MouseEventArgs e)
        {
            // Closes the shared small tooltip, which the copy-cell menu item may have left open.
            Var.SmallTooltip.IsOpen = false;
        }

        private void grd_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// When blnNeedCloseCnn is true, the shared MysqlClass connection is closed both before the
        /// query and in finally.
        /// </summary>
        private void LoadDataFromDB(bool blnNeedCloseCnn = true)
        {
            string strsql;
            string sqlSearch = "";
            string strVoucherName = null; 
            MySqlDataReader mdr = null;
            decimal income = 0;
            decimal expense = 0;
            try
            {
                if (blnNeedCloseCnn) { MysqlClass.CloseCnn(); }
                // After the first load the grid is already bound to this same collection, so
                // clearing it empties the grid at once. If the query then fails, the grid stays
                // empty while the total fields keep their old text.
                mcol.Clear();

                // Both category tables are left-joined on the same income_expense_category_id
                // column. voucher_date is also returned as yyyy-mm-dd text for display, and rows
                // are always limited to the current owner.
                strsql = "SELECT money_io.*,DATE_FORMAT(voucher_date,'%Y-%m-%d') as voucher_date_new, "
                    + "settlement_account.account_name,"
                    + "expense_category.category_name as expense_category_name, " 
                    + " income_category.category_name as income_category_name " 
                    + " from money_io " 
                    + " left join settlement_account on settlement_account.account_id=money_io.settlement_account_id " 
                    + " left join expense_category on expense_category.category_id=money_io.income_expense_category_id" 
                    + " left join income_category on income_category.category_id=money_io.income_expense_category_id" 
                    + " where money_io.owner_id=@owner_id";

                // A date condition is added only when its picker has a value. The parameters are
                // added under the same tests further down, and the two must stay in step or a
                // placeholder will have no value.
                if(dateFrom.SelectedDate != null){ sqlSearch = sqlSearch + " and voucher_date>=@date_from";}
                if(dateTo.SelectedDate != null){ sqlSearch = sqlSearch + " and voucher_date<=@date_to";}
               

                if (sqlSearch.Length > 0) { strsql += sqlSearch; }
                // row_id breaks ties, so rows on the same day keep a fixed order between loads.
                strsql += " order by voucher_date asc,money_io.row_id asc";

                MySqlCommand cmd = new MySqlCommand(strsql, MysqlClass.Connection);
                cmd.Parameters.AddWithValue("@owner_id", Var.gstrOwnerID);
                if (dateFrom.SelectedDate != null) { cmd.Parameters.AddWithValue("@date_from", PblFunction.FormatDate((DateTime)dateFrom.SelectedDate)); }
                if (dateTo.SelectedDate != null) { cmd.Parameters.AddWithValue("@date_to", PblFunction.FormatDate((DateTime)dateTo.SelectedDate)); }
                // This reader holds the shared connection. MySqlConnection allows only one open
                // reader, so it is closed before UpdateVoucherInfo opens its own.
                mdr = cmd.ExecuteReader();
                int i = 1;
                while (mdr.Read())
                {
                    RunningAccountClass ac = new RunningAccountClass();
                    ac.RowID = mdr["row_id"].ToString() ;
                    ac.VoucherDate = mdr["voucher_date_new"].ToString();
                    ac.AccountName = mdr["account_name"].ToString();
                    // A NULL column turns into an empty string and int.Parse throws. The catch
                    // below then abandons the whole load.
                    int intVoucherType = int.Parse(mdr["voucher_type_id"].ToString());
                    ac.VoucherType = intVoucherType;
                    ac.VoucherID = int.Parse(mdr["voucher_id"].ToString());
                    // Amounts are rounded to the system's decimal places. Math.Round on decimal
                    // rounds a midpoint to even, so 2.345 with 2 places gives 2.34.
                    ac.DueAdded = Math.Round(decimal.Parse(mdr["due_added"].ToString()), Var.gSysParas.AmountDecimalPlaces);
                    // Types 3, 13, 20, 23 and 25 count as income using the absolute paid amount,
                    // so paid -12.34 adds 12.34 to income. Every other type is an expense. Expense
                    // keeps the sign, while the expense total and the shown text use the absolute
                    // value.
                    switch (intVoucherType)
                    {
                        case 3:
                        case 13:
                        case 20:
                        case 23:
                        case 25:
                            decimal d1 = Math.Abs(Math.Round(decimal.Parse(mdr["paid"].ToString()), Var.gSysParas.AmountDecimalPlaces));
                            income += d1;
                            ac.Income = d1;
                            ac.IncomeShow = d1.ToString();
                            break;

                        default:
                            decimal d2 = Math.Round(decimal.Parse(mdr["paid"].ToString()), Var.gSysParas.AmountDecimalPlaces);
                            ac.Expense = d2;
                            expense += Math.Abs(d2);
                            ac.ExpenseShow = Math.Abs(d2).ToString();
                            break;
                    }
                    // strVoucherName is declared outside the loop and reset for each row. Types 11,
                    // 22, 23 and any unlisted type leave it null.
                    strVoucherName = null;
                    // Types 2 and 10 share the same text key.
                    switch (intVoucherType)
                    {
                        case 25:
                            strVoucherName = PblFunction.ReadTextFromLanguage("20704");
                            break;
                        case 24:
                            strVoucherName = PblFunction.ReadTextFromLanguage("20706");
                            break;
                        case 2:
                            strVoucherName = PblFunction.ReadTextFromLanguage("10152");
                            break;
                        case 3:
                            strVoucherName = PblFunction.ReadTextFromLanguage("20414");
                            break;
                        case 4:
                            strVoucherName = PblFunction.ReadTextFromLanguage("20416");
                            break;
                        case 10:
                            strVoucherName = PblFunction.ReadTextFromLanguage("10152");
                            break;
                        case 12:
                            strVoucherName = PblFunction.ReadTextFromLanguage("20506");
                            break;
                        case 13:
                            strVoucherName = PblFunction.ReadTextFromLanguage("20508");
                            break;
                        case 20:
                            strVoucherName = PblFunction.ReadTextFromLanguage("20700");
                            break;
                        case 21:
                            strVoucherName = PblFunction.ReadTextFromLanguage("20702");
                            break;
                        case 11:
                            break;
                        case 22:
                            break;
                        case 23:
                            break;
                    }

                    ac.Brief = strVoucherName;
                    mcol.Add(ac);
                    i++;
                }
                // Closed here, before UpdateVoucherInfo, so the per-row queries can use the
                // connection.
                if (mdr != null) { if (!mdr.IsClosed) { mdr.Close(); } mdr = null; }
                // Runs after every row is built and fills RelatedUnit and VoucherNo with one extra
                // query per row.
                UpdateVoucherInfo();
                grd.ItemsSource = mcol;
                txtTotalRecords.Text = mcol.Count.ToString();
                // Each total is formatted through PblFunction.DieTausendstel with the system's
                // decimal places. The balance is income minus expense: income 300 and expense
                // 120.50 give 179.50.
                txtTotalIncome.Text = PblFunction.DieTausendstel(income, Var.gSysParas.AmountDecimalPlaces);
                txtTotalExpense.Text = PblFunction.DieTausendstel(expense, Var.gSysParas.AmountDecimalPlaces);
                decimal amout = income - expense;
                txtTotalBalance.Text = PblFunction.DieTausendstel(amout, Var.gSysParas.AmountDecimalPlaces);
                
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // Runs even after an error, so the connection is not left open when this method
                // opened it.
                if (blnNeedCloseCnn) { MysqlClass.CloseCnn(); }
            }
        }

        private MySqlDataReader ReadVoucher(string strsql, int voucherID)
        {
            MySqlCommand cmd = new MySqlCommand(strsql, MysqlClass.Connection);
            cmd.Parameters.AddWithValue("@voucher_id", voucherID);
            cmd.Parameters.AddWithValue("@owner_id", Var.gstrOwnerID);
            return cmd.ExecuteReader();
        }

        /// <summary>
        /// Picks the source table by voucher type: 3 and 4 use sb, 23 so, 20 receipt, 25 income, 22
        /// po, 12 and 13 pi, 24 expense, and 21 payment_bill. Other types, such as 2, 10 and 11,
        /// keep empty counterpart fields. With the inner joins, a bill whose customer or supplier
        /// row is missing returns nothing, and that row also stays empty.
        /// </summary>
        private void UpdateVoucherInfo()
        {
            int i;
            int voucherType;
            int voucherID;
            MySqlDataReader mdr=null;
            try
            {
                for (i = 0; i < mcol.Count; i++)
                {
                    voucherType = mcol[i].VoucherType;
                    voucherID = mcol[i].VoucherID;
                    switch (voucherType)
                    {
                        case 3:
                        case 4:
                            mdr = ReadVoucher("select sb.*,customer_supplier.cs_name from sb " +
                                " inner join customer_supplier on customer_supplier.row_id=sb.customer_id " +
                                " where sb.sbid=@voucher_id and sb.owner_id=@owner_id", voucherID);
                            if (mdr.Read())
                            {
                                mcol[i].RelatedUnit = mdr["cs_name"].ToString();
                                mcol[i].VoucherNo = mdr["voucher_no"].ToString();
                            }
                            break;
                        case 23:
                            mdr = ReadVoucher("select so.*,customer_supplier.cs_name from so " +
                                " inner join customer_supplier on customer_supplier.row_id=so.customer_id " +
                                " where so.soid=@voucher_id and so.owner_id=@owner_id", voucherID);
                            if (mdr.Read())
                            {
                                mcol[i].RelatedUnit = mdr["cs_name"].ToString();
                                mcol[i].VoucherNo = mdr["voucher_no"].ToString();
                            }
                            break;
                        case 20:
                            mdr = ReadVoucher("select receipt.*,customer_supplier.cs_name from receipt " +
                                " inner join customer_supplier on customer_supplier.row_id=receipt.customer_id " +
                                " where receipt.receipt_id=@voucher_id and receipt.owner_id=@owner_id", voucherID);
                            if (mdr.Read())
                            {
                                mcol[i].RelatedUnit = mdr["cs_name"].ToString();
                                mcol[i].VoucherNo = mdr["voucher_no"].ToString();
                            }
                            break;

                        case 25:
                            mdr = ReadVoucher("select income.* from income " +
                            " where income.income_id=@voucher_id and income.owner_id=@owner_id", voucherID);
                            if (mdr.Read())
                            {
                                // Income vouchers have no counterpart, so only the voucher number
                                // is filled.
                                mcol[i].RelatedUnit = null;
                                mcol[i].VoucherNo = mdr["voucher_no"].ToString();
                            }
                            break;

                        case 22:
                            mdr = ReadVoucher("select po.*,customer_supplier.cs_name from po " +
                                " inner join customer_supplier on customer_supplier.row_id=po.supplier_id " +
                                " where po.poid=@voucher_id and po.owner_id=@owner_id", voucherID);
                            if (mdr.Read())
                            {
                                mcol[i].RelatedUnit = mdr["cs_name"].ToString();
                                mcol[i].VoucherNo = mdr["voucher_no"].ToString();
                            }
                            break;
                        case 12:
                        case 13:
                            mdr = ReadVoucher("select pi.*,customer_supplier.cs_name from pi " +
                                " inner join customer_supplier on customer_supplier.row_id=pi.supplier_id " +
                                " where pi.piid=@voucher_id and pi.owner_id=@owner_id", voucherID);
                            if (mdr.Read())
                            {
                                mcol[i].RelatedUnit = mdr["cs_name"].ToString();
                                mcol[i].VoucherNo = mdr["voucher_no"].ToString();
                            }
                            break;
                        case 24:
                            mdr = ReadVoucher("select * from expense " +
                                " where expense_id=@voucher_id and owner_id=@owner_id", voucherID);
                            if (mdr.Read())
                            {
                                // Expense vouchers also carry no counterpart.
                                mcol[i].RelatedUnit = null;
                                mcol[i].VoucherNo = mdr["voucher_no"].ToString();
                            }
                            break;
                        case 21:
                            mdr = ReadVoucher("select payment_bill.*,customer_supplier.cs_name from payment_bill " +
                                " inner join customer_supplier on customer_supplier.row_id=payment_bill.supplier_id " +
                                " where payment_bill.payment_id=@voucher_id and payment_bill.owner_id=@owner_id", voucherID);
                            if (mdr.Read())
                            {
                                mcol[i].RelatedUnit = mdr["cs_name"].ToString();
                                mcol[i].VoucherNo = mdr["voucher_no"].ToString();
                            }
                            break;
                    }
                    // Closing after each row frees the connection for the next ReadVoucher. For
                    // types with no query, mdr is still null and nothing happens.
                    if (mdr != null) { if (!mdr.IsClosed) { mdr.Close(); } mdr = null; }
                }
            }
            catch (Exception ex)
            {
                // An exception ends the loop, so rows after the failing one keep empty fields. The
                // error is swallowed here, and LoadDataFromDB still binds the grid and writes the
                // totals.
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // Closes a reader left open when an exception left the loop before the in-loop
                // close.
                if (mdr != null) { if (!mdr.IsClosed) { mdr.Close(); } mdr = null; }
            }
        }
        #endregion

        /// <summary>
        /// The clicked image's Tag carries the bill number. It opens tab 12 with that number and
        /// the current date range, and a null Tag throws into the message box.
        /// </summary>
        private void imgView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            string strBillNo = null;
            string strFromDate = null;
            string strToDate = null;
            try
            {
                strBillNo = ((Image)sender).Tag.ToString();
                if (dateFrom.SelectedDate != null) { strFromDate = PblFunction.FormatDate((DateTime)dateFrom.SelectedDate); }
                if (dateTo.SelectedDate != null) { strToDate = PblFunction.FormatDate((DateTime)dateTo.SelectedDate); }
                MainWindow mw = (MainWindow)Window.GetWindow(this);
                mw.OpenTab(sender, e, 12, -1, strBillNo, strFromDate, strToDate);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Raising the button's Click event reruns the search through btnSearch_Click, with the
        /// same disabled button and wait cursor.
        /// </summary>
        private void cboGoodsCategory_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }
        /// <summary>
        /// Only the Return key starts a search, and other keys pass through untouched.
        /// </summary>
        private void txtKeywords_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                this.btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
        }
        /// <summary>
        /// GetIndex is zero-based, hence the +1. LoadingRow fires again when a virtualized row
        /// container is reused, so the numbers stay in line after scrolling.
        /// </summary>
        private void grd_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            e.Row.Header = e.Row.GetIndex() + 1;
        }

        /// <summary>
        /// Marks the event handled so it does not bubble further. Columns at display index 0 are
        /// skipped. A cell whose content is not a TextBlock throws on the cast and ends in the
        /// message box, and empty text is not copied.
        /// </summary>
        private void mnuitemCopyCell_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                e.Handled = true;
                Var.SmallTooltip.IsOpen = false;
                var cellInfo = grd.CurrentCell;
                if (cellInfo.Column == null) { return; }
                var dummy = cellInfo.Column.GetCellContent(cellInfo.Item);
                if (cellInfo.Column.DisplayIndex > 0)
                {
                    TextBlock lbl = (TextBlock)cellInfo.Column.GetCellContent(cellInfo.Item);
                    if (lbl.Text.Length > 0) { SysFunction.CopyAndShowTooltip(lbl.Text); }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
