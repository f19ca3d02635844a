/*
 * Shows one supplier's payable ledger for a date range: an opening-balance row, then every valid
 * money_io voucher in date order with a running balance, and the closing balance in txtTotalDue. A
 * caller passes the supplier and dates to ReceiveData, which loads the supplier name and calls
 * RefreshData. RefreshData empties mcolIO, lets LoadInitialData add the opening row, then hands
 * each voucher to an Add* method that looks up its voucher number in the matching source table and
 * appends it. Each row's balance is built from the last row already in mcolIO, so rows must be
 * appended in order; mintSN numbers them and mstrSupplierID scopes every query.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Windows.Controls;
using seltalor.MyClass;
using Microsoft.Win32;
using MySql.Data.MySqlClient;
using System.Windows;
using System.Windows.Input;

namespace seltalor.Funds
{
    /// <summary>
    /// Interaction logic for SupplierDueDetail.xaml
    /// </summary>
    public partial class SupplierDueDetail : UserControl
    {
        /// <summary>
        /// Rows bound to grd and passed to the Excel export. After a refresh the first row is the
        /// opening balance and the last row's DueEnd is the closing balance.
        /// </summary>
        ObservableCollection<MoneyIOClass> mcolIO = new ObservableCollection<MoneyIOClass>();
        /// <summary>
        /// Serial number of the last row added. RefreshData resets it to 0, and it is raised only
        /// when a row is really appended, so rows are numbered 1, 2, 3… starting with the opening
        /// row.
        /// </summary>
        int mintSN;
        /// <summary>
        /// Supplier row_id set by ReceiveData and used by every query here. Until ReceiveData runs,
        /// it is null.
        /// </summary>
        string mstrSupplierID;
        /// <summary>
        /// InitializeComponent must run before InitCtrls and Permission, because both touch named
        /// controls. Any failure is shown in a message box and the control is still created.
        /// </summary>
        public SupplierDueDetail()
        {
            try
            {
                InitializeComponent();
                InitCtrls();
                Permission();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        private void Permission()
        {
            try
            {
                // The export button shows if the user has the supplier-due export right or is an
                // admin; in every other case it is collapsed.
                if (Var.gUser.SupplierDueExport == 1 ||Var.gUser.IsAdmin==1)
                {
                    btnExport.Visibility = System.Windows.Visibility.Visible ;
                }
                else
                {
                    btnExport.Visibility = System.Windows.Visibility.Collapsed;
                }

            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        private void InitCtrls()
        {
            try
            {
                mcolIO.Clear();
                // Default start is the first day of the month that is
                // DefaultShowRecentMonthsForQuery months away. For example, on the 15th with a
                // value of -3, AddMonths(-3) keeps day 15 and AddDays(1 - 15) moves it to the 1st
                // of that month.
                dateFrom.SelectedDate = DateTime.Now.AddMonths(Var.gSysParas.DefaultShowRecentMonthsForQuery).AddDays(1 - DateTime.Now.Day);
                dateTo.SelectedDate = DateTime.Now;

                // Clearing ItemsSource first makes the grid rebind even if it already held this
                // same collection.
                grd.ItemsSource = null;
                grd.ItemsSource = mcolIO;
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Entry point for the caller. The date strings are parsed by Convert.ToDateTime with the
        /// current culture, and a string that cannot be parsed ends in the catch before any data
        /// loads.
        /// </summary>
        public void ReceiveData(string strSupplierID, string strDateFrom, string strDateTo)
        {
            try
            {
                mstrSupplierID = strSupplierID;
                dateFrom.SelectedDate = Convert.ToDateTime(strDateFrom);
                dateTo.SelectedDate = Convert.ToDateTime(strDateTo);
                // The name lookup comes before RefreshData so the header already shows the
                // supplier when the ledger rows appear.
                LoadSupplierInfo(strSupplierID);
                RefreshData();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        private void LoadSupplierInfo( string strID )
        {
            try
            {
                string strSql;
                strSql = "select cs_name  from customer_supplier  where row_id=@id";
                // If no supplier matches, ExecuteScalar returns null and the name box is set to an
                // empty string.
                txtSupplierName.Text = QueryOneFieldValue(strSql, strID);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Builds the opening balance at strDateFrom. It adds the supplier's initial_due to the sum
        /// of due_added on all valid vouchers of this owner dated strictly before that date. With a
        /// null date, every voucher is summed.
        /// </summary>
        private bool LoadInitialData(string strSupplierID, string strDateFrom)
        {
            string strSql;
            bool blnResult = false;
            try
            {
                strSql = "select initial_due from customer_supplier  where row_id=@id";
                string strInitialDue = QueryOneFieldValue(strSql, strSupplierID);
                // A missing supplier or a NULL column comes back as an empty string, so "0" is
                // used and Decimal.Parse does not throw.
                if (strInitialDue == null || strInitialDue.Length <= 0)
                {
                    strInitialDue = "0";
                }

                //取供应商模块登记的所有历史应付余额调整
                strSql = "select sum(due_added) as total from money_io ";
                strSql += " where owner_id=@owner_id and customer_supplier_id=@id and is_valid=1";
                if (strDateFrom!=null)
                {
                    // A strict "<" here pairs with ">=" in RefreshData's query. A voucher dated on
                    // the start day therefore appears as a ledger row and is not also counted in
                    // the opening balance.
                    strSql += " and voucher_date<" + PblFunction.SngQuote(strDateFrom);
                }
                string strDueModified = QueryOneFieldValue(strSql, strSupplierID);
                // SUM over no matching rows gives SQL NULL, which reaches here as an empty string,
                // so it is treated as zero.
                if (strDueModified == null || strDueModified.Length <= 0)
                {
                    strDueModified = "0";
                }

                // Example: initial_due 500 and earlier adjustments 120.456, with 2 decimal places,
                // give 620.46.
                decimal dblTotal = Math.Round(Decimal.Parse(strInitialDue) + Decimal.Parse(strDueModified), Var.gSysParas.AmountDecimalPlaces);

                mintSN++;
                MoneyIOClass oIO = new MoneyIOClass();
                oIO.SN = mintSN.ToString();
                oIO.VoucherDate  = PblFunction.ReadTextFromLanguage( "10581");
                // Voucher type "1" marks the opening row. It has no voucher type name or number,
                // and its date column shows a language text instead of a date.
                oIO.VoucherTypeID  = 1.ToString();
                oIO.VoucherTypeName = null;
                oIO.VoucherNo = null;
                oIO.DueAdded = dblTotal.ToString();
                // DueEnd equals DueAdded on the opening row, which seeds the running balance that
                // each later row adds to.
                oIO.DueEnd = oIO .DueAdded;
                mcolIO.Add(oIO);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            return blnResult;
        }

        private static string QueryOneFieldValue(string strSql, string strID)
        {
            MySqlCommand cmd = new MySqlCommand(strSql, MysqlClass.Connection);
            cmd.Parameters.AddWithValue("@id", strID);
            cmd.Parameters.AddWithValue("@owner_id", Var.gstrOwnerID);
            return Convert.ToString(cmd.ExecuteScalar());
        }

        /// <summary>
        /// Completes a purchase-order voucher. Only when the po row exists does it number the row,
        /// take voucher_no and append it to mcolIO. A missing row returns false, and RefreshData
        /// then stops adding rows.
        /// </summary>
        private bool AddPO(MoneyIOClass oVoucher, string strID)
        {
            MySqlDataReader drD = null;
            bool blnResult = false;
            try
            {
                MySqlCommand cmd = new MySqlCommand("select * from po  where poid=@id", MysqlClass.Connection);
                cmd.Parameters.AddWithValue("@id", strID);
                drD = cmd.ExecuteReader();
                 if (drD.Read())
                {
                    mintSN++;
                      oVoucher.SN = mintSN.ToString();
                      oVoucher.VoucherNo = drD["voucher_no"].ToString();
                      mcolIO.Add(oVoucher);
                      blnResult = true;
                }

            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            finally
            {
                // The reader is closed in finally, so an exception or a missing row does not leave
                // it open on the shared connection for the next command.
                if (drD != null)
                {
                    if (!drD.IsClosed)
                    {
                        drD.Close();
                    }
                    drD = null;
                }
            }

            return blnResult;
        }

        /// <summary>
        /// Same pattern as AddPO, but the voucher number comes from payment_bill by payment_id.
        /// </summary>
        private bool AddPayment(MoneyIOClass oVoucher, string strID)
        {
            MySqlDataReader drD = null;
            bool blnResult = false;
            try
            {
                MySqlCommand cmd = new MySqlCommand("select * from payment_bill  where payment_id=@id", MysqlClass.Connection);
                cmd.Parameters.AddWithValue("@id", strID);
                drD = cmd.ExecuteReader();
                if (drD.Read())
                {
                    mintSN++;
                    oVoucher.SN = mintSN.ToString();
                    oVoucher.VoucherNo = drD["voucher_no"].ToString();
                    mcolIO.Add(oVoucher);
                    blnResult = true;
                }

            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            finally
            {
                if (drD != null)
                {
                    if (!drD.IsClosed)
                    {
                        drD.Close();
                    }
                    drD = null;
                }
            }

            return blnResult;
        }

        /// <summary>
        /// Same pattern, with the voucher number read from pi. Because of the inner join, a pi row
        /// whose supplier_id has no customer_supplier row returns nothing, so the method returns
        /// false. cs_name is selected but not read.
        /// </summary>
        private bool AddPI(MoneyIOClass oVoucher, string strID)
        {
            MySqlDataReader drD = null;
            bool blnResult = false;
            try
            {
                MySqlCommand cmd = new MySqlCommand("select pi.*,customer_supplier.cs_name from pi inner join customer_supplier on pi.supplier_id=customer_supplier.row_id  where piid=@id", MysqlClass.Connection);
                cmd.Parameters.AddWithValue("@id", strID);
                drD = cmd.ExecuteReader();
                if (drD.Read())
                {
                    mintSN++;
                    oVoucher.SN = mintSN.ToString();
                    oVoucher.VoucherNo = drD["voucher_no"].ToString();
                    mcolIO.Add(oVoucher);
                    blnResult = true;
                }

            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            finally
            {
                if (drD != null)
                {
                    if (!drD.IsClosed)
                    {
                        drD.Close();
                    }
                    drD = null;
                }
            }

            return blnResult;
        }

        private void btnExport_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // Before any refresh the collection is empty, so there is nothing to export and a
                // message is shown instead. After a refresh the opening row is always there.
                if (mcolIO.Count <= 0)
                {
                    System.Windows.MessageBox.Show(PblFunction.ReadTextFromLanguage("30022"));
                    return;
                }

                // The button is disabled and the wait cursor is set until finally restores both,
                // whether or not the export succeeds.
                this.btnExport.IsEnabled = false;

                Mouse.OverrideCursor = Cursors.Wait;

                string dblFrom = PblFunction.FormatDate (this.dateFrom.SelectedDate.Value);
                string dblEnd = PblFunction.FormatDate(this.dateTo.SelectedDate.Value);

                // The export takes the current grid rows and the displayed total. A date change
                // that has not been searched yet shows the new dates with the old rows.
                ExcelHelper.ExportDueDetail(false, mcolIO, txtSupplierName.Text, dblFrom, dblEnd, txtTotalDue.Text);

            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            finally
            {
                this.btnExport.IsEnabled = true;

                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Reruns the query with the dates now in the pickers and the supplier last passed to
        /// ReceiveData.
        /// </summary>
        private void btnSearch_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            RefreshData();
        }

        private void uc_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            //返回该页面时 重新载入
            if (Var.NeedRefreshSupplierDue)
            {
                // Raising Click goes through btnSearch_Click to RefreshData. RefreshData clears
                // the flag in its finally, so the reload happens once per request.
                this.btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent)); 
            }
        }

        private void dateFrom_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        private void grd_MouseLeave(object sender, MouseEventArgs e)
        {
            // Var.SmallTooltip is shared, so it is closed when the pointer leaves the grid and the
            // copy tooltip does not stay on screen.
            Var.SmallTooltip.IsOpen = false;
        }

        private void grd_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
            
                // The double-click is marked handled so it is not passed on to other handlers.
                e.Handled = true;
                Var.SmallTooltip.IsOpen = false;
                DataGridCellInfo ci = grd.CurrentCell;
                // If no cell is current, for example after a click on a header or empty area,
                // there is nothing to copy.
                if (ci.Column == null) { return; }
                DataGridCell cell = ci.Column.GetCellContent(ci.Item) as DataGridCell;
                if (ci.Column.DisplayIndex >= 0)
                {
                    TextBlock txt = ci.Column.GetCellContent(ci.Item) as TextBlock;

                    string strTxt = txt.Text;
                    // Empty cells are skipped, so only non-empty text is copied and shown in the
                    // tooltip.
                    if (strTxt.Length > 0)
                    {
                        SysFunction.CopyAndShowTooltip(strTxt);
                    }
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Rebuilds the ledger from scratch. It checks both dates, clears the rows, adds the
        /// opening balance, then appends each voucher with a running DueEnd. At the end it shows
        /// the last DueEnd as the total and rebinds the grid. The connection is closed and the
        /// refresh flag reset on every exit path.
        /// </summary>
        private void RefreshData()
        {
            DataTable dtData = null;
            MySqlDataReader drD = null;
            try
            {
                // The serial restarts with each refresh, so numbers do not keep growing across
                // searches.
                mintSN = 0;
                if (!dateFrom.SelectedDate.HasValue)
                {
                    MessageBox.Show(PblFunction.ReadTextFromLanguage("30016"));
                    return;
                }
                string strDateFrom = PblFunction.FormatDate(dateFrom.SelectedDate.Value);

                if (!dateTo.SelectedDate.HasValue)
                {
                    MessageBox.Show(PblFunction.ReadTextFromLanguage("30017"));
                    return;
                }
                string strDateTo = PblFunction.FormatDate(dateTo.SelectedDate.Value);
                //释放所有人的正在查询的数据库链接 因为刷新数据频繁  数据库链接要及时释放
                MysqlClass.CloseCnn();
               
                //初始化
                mcolIO.Clear();
                // The opening row must be in mcolIO before the loop, because the first voucher's
                // DueEnd reads mcolIO[Count - 1].
                LoadInitialData(mstrSupplierID, strDateFrom);

                // voucher_date_new gives a yyyy-mm-dd string for the date column, whatever the
                // time part or type of voucher_date.
                string strSql = "select money_io.* , DATE_FORMAT(money_io.voucher_date,'%Y-%m-%d') as voucher_date_new  from ";
                strSql += " money_io ";
                // The opening balance in LoadInitialData filters by owner_id too, so both are
                // built from the same row sets.
                strSql += " where money_io.owner_id=@owner_id";//这个单据列表只要是发生在当前机构的 调整机构后 可以看到期初调整记录了
                strSql += " and money_io.is_valid=1 ";
                strSql += " and money_io.customer_supplier_id=@supplier_id";
                if (dateFrom.SelectedDate.HasValue)
                {
                    // The period is inclusive at both ends: start ">=" here and end "<=" below.
                    strSql += " and voucher_date>=" + PblFunction.SngQuote(PblFunction.FormatDate(dateFrom.SelectedDate.Value));
                }
                if (dateTo.SelectedDate.HasValue)
                {
                    strSql += " and voucher_date<=" + PblFunction.SngQuote(PblFunction.FormatDate(dateTo.SelectedDate.Value));
                }
                
                // Running balances depend on this order. Vouchers sharing a date keep a stable
                // sequence by row_id, so DueEnd comes out the same on every refresh.
                strSql += " order by voucher_date asc,row_id asc ";

                MySqlCommand cmdData = new MySqlCommand(strSql, MysqlClass.Connection);
                cmdData.Parameters.AddWithValue("@owner_id", Var.gstrOwnerID);
                cmdData.Parameters.AddWithValue("@supplier_id", mstrSupplierID);
                dtData = new DataTable();
                new MySqlDataAdapter(cmdData).Fill(dtData);
                for (int i = 0; i < dtData.Rows.Count; i++)
                {
                    MoneyIOClass oVoucher = new MoneyIOClass();
                    string strVoucherID = dtData.Rows[i]["voucher_id"].ToString();
                    oVoucher.VoucherDate  = dtData.Rows[i]["voucher_date_new"].ToString();

                    string strType = dtData.Rows[i]["voucher_type_id"].ToString();
                    int intType = int.Parse(strType);
                    oVoucher.VoucherTypeID = strType;
                     oVoucher.DueAdded = Math.Round(Decimal.Parse(dtData.Rows[i]["due_added"].ToString()), Var.gSysParas.AmountDecimalPlaces).ToString();
                    // The running balance is the last appended row's DueEnd plus this row's
                    // amount. Example: opening 620.46, then due_added 100 gives 720.46, then
                    // -250.5 gives 469.96.
                    oVoucher.DueEnd = Math.Round(Decimal.Parse(mcolIO [mcolIO .Count - 1].DueEnd) + Decimal.Parse(oVoucher.DueAdded), Var.gSysParas.AmountDecimalPlaces).ToString();
                    switch (intType)
                    {
                        // Types 13 and 12 are both completed from pi through AddPI; they differ
                        // only in the language text for the type name.
                        case 13:
                            string strTypeName = PblFunction.ReadTextFromLanguage("20508");
                            oVoucher.Desc = "";
                            oVoucher.VoucherTypeName = strTypeName;
                            if (AddPI(oVoucher, strVoucherID))
                            {
                                // continue goes to the next row. When an Add* method returns
                                // false, return ends the refresh: rows already appended stay in
                                // the grid, but the total is not updated. finally still runs.
                                continue;
                            }
                            else
                            {
                                return;
                            }
                        case 20:
                            strTypeName = PblFunction.ReadTextFromLanguage("20700");
                            oVoucher.Desc = "";
                            oVoucher.VoucherTypeName = strTypeName;
                            if (AddReceipt(oVoucher, strVoucherID))
                            {
                                continue;
                            }
                            else
                            {
                                return;
                            }
                        case 21:
                            strTypeName = PblFunction.ReadTextFromLanguage("20702");
                            oVoucher.Desc = "";
                            oVoucher.VoucherTypeName = strTypeName;
                            if (AddPayment(oVoucher, strVoucherID))
                            {
                                continue;
                            }
                            else
                            {
                                return;
                            }
                        case 22:
                            strTypeName = PblFunction.ReadTextFromLanguage("20504");
                            oVoucher.VoucherTypeName = strTypeName;
                            // Type 22 is the only case with a fixed description; types 13, 20 and
                            // 21 set an empty description, and type 12 sets none.
                            oVoucher.Desc = "支付采购订单定金";
                            if (AddPO(oVoucher, strVoucherID))
                            {
                                continue;
                            }
                            else
                            {
                                return;
                            }
                        case 12:
                            strTypeName = PblFunction.ReadTextFromLanguage("20506");
                            oVoucher.VoucherTypeName = strTypeName;
                            if (AddPI(oVoucher, strVoucherID))
                            {
                                continue;
                            }
                            else
                            {
                                return;
                            }
                        default:
                            // Other voucher types are never appended. Because balances read the
                            // last appended row, their due_added does not appear in any later
                            // DueEnd or in the total.
                            break;
                    }
                }
                // The total is taken only after the loop has appended every row, so it is the last
                // row's balance.
                UpdateTotalDue();
                grd.ItemsSource = mcolIO;
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            finally
            {
                if (drD != null)
                {
                    if (!drD.IsClosed)
                    {
                        drD.Close();
                    }
                    drD = null;
                }
                // Closing again here releases the connection used by this refresh, whether it
                // succeeded, returned early or failed.
                MysqlClass.CloseCnn();
                Var.NeedRefreshSupplierDue = false;
            }
        }

       

        /// <summary>
        /// Same pattern as the other Add* methods, with the voucher number read from the receipt
        /// table by receipt_id. RefreshData uses it for type 20.
        /// </summary>
        private bool AddReceipt(MoneyIOClass oVoucher, string strID)
        {
            MySqlDataReader drD = null;
            bool blnResult = false;
            try
            {
                MySqlCommand cmd = new MySqlCommand("select * from receipt  where receipt_id=@id", MysqlClass.Connection);
                cmd.Parameters.AddWithValue("@id", strID);
                drD = cmd.ExecuteReader();
                if (drD.Read())
                {
                    mintSN++;
                    oVoucher.SN = mintSN.ToString();
                    oVoucher.VoucherNo = drD["voucher_no"].ToString();
                    mcolIO.Add(oVoucher);
                    blnResult = true;
                }

            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            finally
            {
                if (drD != null)
                {
                    if (!drD.IsClosed)
                    {
                        drD.Close();
                    }
                    drD = null;
                }
            }

            return blnResult;
        }

        private void UpdateTotalDue()
        {
            decimal dblTotal = default(decimal);
            try
            {
                // The closing balance is the last row's DueEnd. If the collection is empty, the
                // index throws, the catch shows the message, and the old total stays.
                dblTotal = decimal.Parse(mcolIO[mcolIO.Count - 1].DueEnd);

                // DueEnd has already been rounded, so rounding here again only sets the display to
                // AmountDecimalPlaces.
                this.txtTotalDue.Text = Math.Round(dblTotal, Var.gSysParas.AmountDecimalPlaces).ToString();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        private void cboWarehouse_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

      
    }
}
