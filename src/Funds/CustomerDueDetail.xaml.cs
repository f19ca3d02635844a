/*
 * Shows a running ledger for one customer or supplier: an opening-balance row, then each valid
 * money_io voucher in the chosen date range, each with its change and closing balance, and a total
 * at the end. ReceiveData takes the id and dates from the calling page, loads the name and runs
 * RefreshData. The Search button, and the Loaded handler when a global flag asks for it, also run
 * RefreshData. RefreshData clears the observable collection bound to the grid and lets
 * LoadInitialData add the opening row. For each voucher row it then calls the type-specific Add
 * method, which fetches the voucher number, numbers the row and appends it. Row order matters,
 * because each row's balance is built from the last item already in the collection; export and
 * double-click copy read that same collection and grid.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MySql.Data.MySqlClient;
using System.Data;
using seltalor.MyClass;

namespace seltalor.Funds
{
    /// <summary>
    /// CustomerDueDetail.xaml 的交互逻辑
    /// </summary>

    public partial class CustomerDueDetail : UserControl
    {
        /// <summary>
        /// mintSN is the row number for the next appended row; RefreshData resets it to 0 and it is
        /// incremented only when a row is actually added, so numbers run 1, 2, 3 without gaps.
        /// mcolIO is the single collection the grid shows and the export writes; its last item
        /// holds the current closing balance that the next row builds on.
        /// </summary>
        int mintSN; ObservableCollection<MoneyIOClass> mcolIO = new ObservableCollection<MoneyIOClass>(); 
        /// <summary>
        /// Set only by ReceiveData; while it is null, the SQL strings built from it end in
        /// "row_id=" and fail, and the catch of the method that ran the query shows the error.
        /// </summary>
        String mstrCustomerID;
        public CustomerDueDetail()
        {
            // InitializeComponent must run first because InitCtrls and Permission use controls it
            // creates; an error in any step is shown in a message box instead of escaping the
            // constructor.
            try
            {
                this.InitializeComponent();
                InitCtrls();
                Permission();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        //权限调整
        void Permission()
        {
            try
            {
                // The export button is shown when either the export flag or the admin flag equals
                // 1; any other value collapses it, so it also takes no layout space.
                if (Var.gUser.CustomerDueExport == 1 || Var.gUser.IsAdmin == 1)
                    btnExport.Visibility = Visibility.Visible;
                else
                    btnExport.Visibility = Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        void SetVisible()
        {
        }
      
        #region Initial Control
        void InitCtrls()
        {
            try
            {
                mcolIO.Clear();

                // Starts the range on the first day of a month shifted from the current one by the
                // configured month count: AddDays(1 - Day) moves back Day - 1 days, so on the 15th
                // it subtracts 14 days, and with a count of 0 the start is the 1st of the current
                // month.
                dateFrom.SelectedDate = DateTime.Now.AddMonths(Var.gSysParas.DefaultShowRecentMonthsForQuery).AddDays(1 - DateTime.Now.Day);
                dateTo.SelectedDate = DateTime.Now;

                // Setting ItemsSource to null and then back to the collection makes the grid
                // rebind to it.
                grd.ItemsSource = null;
                grd.ItemsSource = mcolIO;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        #endregion

        #region Receive Data From Previous Page 
        /// <summary>
        /// Entry point for the page that opens this control: it stores the id, replaces the default
        /// dates with the given ones and runs the query. The date strings go through
        /// Convert.ToDateTime, so they must parse under the current culture; on a failure the
        /// message is shown and no later step runs.
        /// </summary>
        public void ReceiveData(String strCustomerSupplierID,string strDateFrom,string strDateTo)
        {
            try
            {
                mstrCustomerID = strCustomerSupplierID;
                dateFrom.SelectedDate = Convert.ToDateTime(strDateFrom);
                dateTo.SelectedDate = Convert.ToDateTime(strDateTo);
                LoadCustomerSupplierInfo(strCustomerSupplierID);
                SetVisible();
                RefreshData();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            
        }

        void LoadCustomerSupplierInfo(string strID)
        {
            try
            {
                // The id is placed into the SQL text directly, so it must be a plain numeric row
                // id for the statement to be valid.
                string strSql = "select cs_name  from customer_supplier  where row_id="+strID;
                txtCustomerSupplierName.Text = MysqlClass.GetOneFieldValue(strSql);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Builds the opening row from the customer's initial_due plus the sum of due_added over
        /// valid money_io vouchers dated strictly before the start date. For example, an initial
        /// 200.00 and 50.00 added earlier give an opening of 250.00, stored in both DueAdded and
        /// DueEnd.
        /// </summary>
        bool LoadInitialData(string strCustomerSupplierID, string strDateFrom)
        {
            string strSql; bool blnSuccess = false;
            try
            {
                strSql = "select initial_due from customer_supplier  where row_id=" + strCustomerSupplierID;
                string strInitialDue = MysqlClass.GetOneFieldValue(strSql);
                // An empty result, whether no stored value or SUM over no rows, is treated as 0 so
                // that decimal.Parse below does not throw.
                if (strInitialDue == null || strInitialDue.Length <= 0)
                    strInitialDue = "0";

                strSql = "select sum(due_added) as total from money_io ";
                strSql += " where owner_id=" + Var.gstrOwnerID + " and customer_supplier_id=" + strCustomerSupplierID+" and is_valid=1";
                // The strict "<" here pairs with ">=" in RefreshData's range query, so a voucher
                // dated on the start day counts as a range row and not in the opening balance.
                if (strDateFrom != null)
                    strSql += " and voucher_date<" + PblFunction.SngQuote(strDateFrom);
                string strDueAdded = MysqlClass.GetOneFieldValue(strSql);
                if (strDueAdded == null || strDueAdded.Length <= 0)
                    strDueAdded = "0";
                // Rounding uses the configured decimal places, the same rounding applied to every
                // later row, so the running sums stay at that precision.
                decimal decTotal = Math.Round(decimal.Parse(strInitialDue) + decimal.Parse(strDueAdded), Var.gSysParas.AmountDecimalPlaces);
                 
                mintSN++;
                // The opening row carries a localized label in the date column and has no type
                // name or voucher number; its DueEnd seeds the first running balance in
                // RefreshData.
                MoneyIOClass oVoucher = new MoneyIOClass
                    {
                        SN = mintSN.ToString(),
                        VoucherDate = PblFunction.ReadTextFromLanguage("10547"),
                        VoucherTypeID = 1.ToString(),
                        VoucherTypeName = null,
                        VoucherNo = null,
                        DueAdded = decTotal.ToString(),
                        DueEnd=decTotal.ToString()
                    };
                mcolIO.Add(oVoucher);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnSuccess;
        }
        /// <summary>
        /// Every Add method follows one pattern: look up the source document by id with a
        /// parameterized query and, only if a row is found, number the voucher, copy its voucher_no
        /// and append it. Returning false makes RefreshData stop the whole load. This one reads sb
        /// joined to customer_supplier.
        /// </summary>
        bool AddSB(MoneyIOClass oVoucher, string strSBID)
        {
           
            bool blnSuccess = false;
            MySqlDataReader r = null;
            try
            {
                String strSql = "select sb.*,customer_supplier.cs_name from sb inner join customer_supplier on sb.customer_id=customer_supplier.row_id "
                   + " where sbid=@id";
                MySqlCommand myCommand = new MySqlCommand(strSql, MysqlClass.Connection);
                myCommand.Parameters.AddWithValue("@id", strSBID);
                r = myCommand.ExecuteReader();
                if (r.Read())
                {
                    mintSN++;
                    oVoucher.SN = mintSN.ToString();
                    oVoucher.VoucherNo = r["voucher_no"].ToString();
                    // Appending here is what lets the next RefreshData iteration read this row's
                    // DueEnd as the previous balance.
                    mcolIO.Add(oVoucher);
                    blnSuccess = true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // The reader must be closed before the next command runs on the shared
                // MySqlConnection, because the connector allows only one open reader per
                // connection; the finally block closes it even after an exception.
                if (r != null)
                {
                    if (!r.IsClosed)
                        r.Close();
                    r = null;
                }
            }
            return blnSuccess;
        }
        /// <summary>
        /// Same pattern as AddSB, looking up the receipt table by receipt_id.
        /// </summary>
        bool AddReceipt(MoneyIOClass oVoucher, string strID)
        {

            bool blnSuccess = false;
            MySqlDataReader r = null;
            try
            {
                String strSql = "select * from receipt  where receipt_id=@id";
                MySqlCommand myCommand = new MySqlCommand(strSql, MysqlClass.Connection);
                myCommand.Parameters.AddWithValue("@id", strID);
                r = myCommand.ExecuteReader();
                if (r.Read())
                {
                    mintSN++;
                    oVoucher.SN = mintSN.ToString();
                    oVoucher.VoucherNo = r["voucher_no"].ToString();
                    mcolIO.Add(oVoucher);
                    blnSuccess = true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (r != null)
                {
                    if (!r.IsClosed)
                        r.Close();
                    r = null;
                }
            }
            return blnSuccess;
        }
        /// <summary>
        /// Same pattern as AddSB, looking up the so table by soid.
        /// </summary>
        bool AddSO(MoneyIOClass oVoucher, string strID)
        {

            bool blnSuccess = false;
            MySqlDataReader r = null;
            try
            {
                String strSql = "select * from so  where soid=@id";
                MySqlCommand myCommand = new MySqlCommand(strSql, MysqlClass.Connection);
                myCommand.Parameters.AddWithValue("@id", strID);
                r = myCommand.ExecuteReader();
                if (r.Read())
                {
                    mintSN++;
                    oVoucher.SN = mintSN.ToString();
                    oVoucher.VoucherNo = r["voucher_no"].ToString();
                    mcolIO.Add(oVoucher);
                    blnSuccess = true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (r != null)
                {
                    if (!r.IsClosed)
                        r.Close();
                    r = null;
                }
            }
            return blnSuccess;
        }
        /// <summary>
        /// Same pattern as AddSB, looking up the payment_bill table by payment_id.
        /// </summary>
        bool AddPayment(MoneyIOClass oVoucher, string strID)
        {

            bool blnSuccess = false;
            MySqlDataReader r = null;
            try
            {
                String strSql = "select * from payment_bill  where payment_id=@id";
                MySqlCommand myCommand = new MySqlCommand(strSql, MysqlClass.Connection);
                myCommand.Parameters.AddWithValue("@id", strID);
                r = myCommand.ExecuteReader();
                if (r.Read())
                {
                    mintSN++;
                    oVoucher.SN = mintSN.ToString();
                    oVoucher.VoucherNo = r["voucher_no"].ToString();
                    mcolIO.Add(oVoucher);
                    blnSuccess = true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (r != null)
                {
                    if (!r.IsClosed)
                        r.Close();
                    r = null;
                }
            }
            return blnSuccess;
        }
        /// <summary>
        /// Same pattern as AddSB, looking up pi joined to customer_supplier through supplier_id,
        /// keyed by piid.
        /// </summary>
        bool AddPI(MoneyIOClass oVoucher, string strID)
        {

            bool blnSuccess = false;
            MySqlDataReader r = null;
            try
            {
                String strSql = "select pi.*,customer_supplier.cs_name from pi inner join customer_supplier on pi.supplier_id=customer_supplier.row_id  where piid=@id";
                MySqlCommand myCommand = new MySqlCommand(strSql, MysqlClass.Connection);
                myCommand.Parameters.AddWithValue("@id", strID);
                r = myCommand.ExecuteReader();
                if (r.Read())
                {
                    mintSN++;
                    oVoucher.SN = mintSN.ToString();
                    oVoucher.VoucherNo = r["voucher_no"].ToString();
                    mcolIO.Add(oVoucher);
                    blnSuccess = true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (r != null)
                {
                    if (!r.IsClosed)
                        r.Close();
                    r = null;
                }
            }
            return blnSuccess;
        }
        #endregion Receive Data From Previous Page

        #region Export
        void btnExport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // An empty list has nothing to export, so a localized message is shown and the
                // method returns; the finally block still runs and resets the button and cursor.
                if (mcolIO.Count <= 0)
                {
                    MessageBox.Show(PblFunction.ReadTextFromLanguage("30022"));
                    return;
                }
                // The button is disabled and the wait cursor set while the export runs; the
                // finally block restores both even if the export throws.
                btnExport.IsEnabled = false;
                System.Windows.Input.Mouse.OverrideCursor =System.Windows.Input.Cursors.Wait;
                
                // The cast throws if a date picker is empty, and the catch shows the message. The
                // header values passed are the name and total text as currently displayed, not
                // recomputed.
                String strDateFrom = PblFunction.FormatDate((DateTime)dateFrom.SelectedDate);
                String strDateTo = PblFunction.FormatDate((DateTime)dateTo.SelectedDate);
                ExcelHelper.ExportDueDetail(true, mcolIO, txtCustomerSupplierName.Text, strDateFrom, strDateTo, txtTotalDue.Text);
                
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                this.btnExport.IsEnabled = true;
                System.Windows.Input.Mouse.OverrideCursor = null;
            }


        }
        #endregion

        #region Search
        void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            RefreshData();  
        }
        #endregion  

        /// <summary>
        /// 加载时如需刷新则重新查询
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void uc_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // RefreshData clears this flag in its finally block, so a later Loaded event does not
            // query again until something sets the flag again.
            if (Var.NeedRefreshData_CustomerDue)
            {
                // Raising the Click event goes through btnSearch_Click, so the reload follows the
                // same path as a user click.
                this.btnSearch.RaiseEvent(new System.Windows.RoutedEventArgs(System.Windows.Controls.Button.ClickEvent));
            }
        }
        void dateFrom_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// Works like the other Add methods but also fills CustomerOrSupplier with a warehouse
        /// name. When blnIsWarehouseFrom is true the join uses warehouse_id_to, which gives the
        /// warehouse on the other side of the transfer; otherwise it uses warehouse_id_from.
        /// </summary>
        bool AddGoodsTransfer(MoneyIOClass oVoucher, string strID,bool blnIsWarehouseFrom)
        {
            string strSql;
            bool blnSuccess = false;
            MySqlDataReader r = null;
            try
            {
                if(blnIsWarehouseFrom)
                    strSql = "select distinct goods_transfer.*,warehouse.warehouse_name   from goods_transfer inner join warehouse on warehouse.warehouse_id=goods_transfer.warehouse_id_to";
                else
                    strSql = "select distinct goods_transfer.*,warehouse.warehouse_name   from goods_transfer inner join warehouse on warehouse.warehouse_id=goods_transfer.warehouse_id_from";

                strSql = strSql + " where goods_transfer.row_id=@id";
                MySqlCommand myCommand = new MySqlCommand(strSql, MysqlClass.Connection);
                myCommand.Parameters.AddWithValue("@id", strID);
                r = myCommand.ExecuteReader();
                if (r.Read())
                {
                    mintSN++;
                    oVoucher.SN = mintSN.ToString();
                    oVoucher.VoucherNo = r["voucher_no"].ToString();
                    oVoucher.CustomerOrSupplier = r["warehouse_name"].ToString();
                    mcolIO.Add(oVoucher);
                    blnSuccess = true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (r != null)
                {
                    if (!r.IsClosed)
                        r.Close();
                    r = null;
                }
            }
            return blnSuccess;
        }

        private void grd_MouseLeave(object sender, MouseEventArgs e)
        {
            // Closes the shared tooltip opened by the double-click copy once the pointer leaves
            // the grid.
            Var.SmallTooltip.IsOpen = false;
        }
         
        private void grd_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Marking the event handled stops the double-click from reaching handlers higher
                // up the tree.
                e.Handled = true;
                Var.SmallTooltip.IsOpen = false;//关闭Tooltip
                DataGridCellInfo oInfo = grd.CurrentCell;
                // A double-click outside any cell leaves Column null, so nothing is copied.
                if (oInfo.Column == null)
                    return;
                oInfo.Column.GetCellContent(oInfo.Item);

                if (oInfo.Column.DisplayIndex >= 0)
                {
                    // The cell content is expected to be a TextBlock; any other element makes the
                    // "as" cast yield null, the .Text access throws, and the catch reports it.
                    // Empty text is not copied.
                    String strCellText = (oInfo.Column.GetCellContent(oInfo.Item) as TextBlock).Text;
                    if (strCellText.Length > 0)
                        SysFunction.CopyAndShowTooltip(strCellText);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
           

        }
        /// <summary>
        /// Reloads the ledger: it checks both dates, clears the list and adds the opening row. It
        /// then walks the range rows in date and row_id order, appending one row each with a
        /// running balance, and finally sets the total.
        /// </summary>
        void RefreshData()
        {
            int intRows; string strSql; string strRecord;
            DataTable dt = null;
           
            MySqlDataReader r = null;
            try
            {
                // This is reset before the date checks, so numbering restarts at 1 on every
                // reload.
                mintSN = 0;
                if (!dateFrom.SelectedDate.HasValue)
                {
                    MessageBox.Show(PblFunction.ReadTextFromLanguage("30016"));
                    return;
                }
                string strDateFrom = PblFunction.FormatDate((DateTime)dateFrom.SelectedDate);
                if (!dateTo.SelectedDate.HasValue)
                {
                    MessageBox.Show(PblFunction.ReadTextFromLanguage("30017"));
                    return;
                }
                string strDateTo = PblFunction.FormatDate((DateTime)dateTo.SelectedDate);
                // Closes the shared connection before querying; the finally block closes it again
                // whatever the outcome.
                MysqlClass.CloseCnn();
                mcolIO.Clear();
                // This must run before the loop, because the first row's balance reads
                // mcolIO[mcolIO.Count - 1], which is the opening row added here. If it caught an
                // error and added nothing, that index is -1, the access throws, and the catch
                // shows the error.
                LoadInitialData(mstrCustomerID, strDateFrom);
                // This query and the opening-balance sum in LoadInitialData both filter on
                // owner_id, so the two are built from the same row sets.
                strSql = "select money_io.* , DATE_FORMAT(money_io.voucher_date,'%Y-%m-%d') as voucher_date_new  from  money_io  where money_io.owner_id=" + Var.gstrOwnerID + " and money_io.is_valid=1  and money_io.customer_supplier_id=" + mstrCustomerID;
                if (dateFrom.SelectedDate.HasValue)
                    strSql += " and voucher_date>=" + PblFunction.SngQuote(strDateFrom);
                if (dateTo.SelectedDate.HasValue)
                    strSql += " and voucher_date<=" + PblFunction.SngQuote(strDateTo);

                // Ordering by date and then row_id fixes the sequence within a day, which decides
                // every intermediate DueEnd.
                strSql += " order by voucher_date asc,row_id asc ";

                dt = MysqlClass.GetDataTable(strSql);

                for (intRows = 0; intRows < dt.Rows.Count; intRows++)
                {
                    MoneyIOClass oVoucher = new MoneyIOClass();
                    string strID = dt.Rows[intRows]["voucher_id"].ToString();

                    oVoucher.VoucherDate = dt.Rows[intRows]["voucher_date_new"].ToString();
                    String strVoucherTypeID = dt.Rows[intRows]["voucher_type_id"].ToString();
                    // Int32.Parse throws on an empty or non-numeric type id, which ends the load
                    // through the catch.
                    int intIOTypeID = Int32.Parse(strVoucherTypeID);
                    oVoucher.VoucherTypeID = strVoucherTypeID;
                    oVoucher.DueAdded = Math.Round(decimal.Parse(dt.Rows[intRows]["due_added"].ToString()), Var.gSysParas.AmountDecimalPlaces).ToString();
                    // The running balance is the previous last row's DueEnd plus this row's
                    // rounded change. For example, an opening of 250.00 followed by rows of
                    // +100.00 and -30.00 gives 350.00 and then 320.00.
                    oVoucher.DueEnd = Math.Round(decimal.Parse(mcolIO[mcolIO.Count-1].DueEnd) + decimal.Parse(oVoucher.DueAdded), Var.gSysParas.AmountDecimalPlaces).ToString();
                    // Each listed type id sets a localized type name and hands the voucher to the
                    // method for its source table: 3 and 4 go to AddSB, 12 and 13 to AddPI, 20 to
                    // AddReceipt, 21 to AddPayment and 23 to AddSO.
                    switch (intIOTypeID)
                    {
                        case 3:
                            strRecord = PblFunction.ReadTextFromLanguage("20414");
                            oVoucher.VoucherTypeName = strRecord;
                            // If the source document is not found, the method returns at once.
                            // Rows already added stay in the grid and UpdateTotalDue is skipped,
                            // while the finally block still closes the connection and clears the
                            // refresh flag.
                            if (AddSB(oVoucher, strID) == false)
                                return;
                            break;
                        case 4:
                            oVoucher.Desc = "";
                            strRecord = PblFunction.ReadTextFromLanguage("20416");
                            oVoucher.VoucherTypeName = strRecord;
                            if (AddSB(oVoucher, strID) == false)
                                return;
                            break;
                        case 12:
                            strRecord = PblFunction.ReadTextFromLanguage("20506");
                            oVoucher.VoucherTypeName = strRecord;
                            if (AddPI(oVoucher,strID) == false)
                                return;
                            break;
                        case 13:
                            strRecord = PblFunction.ReadTextFromLanguage("20508");
                            oVoucher.VoucherTypeName = strRecord;
                            oVoucher.Desc = "";
                            if (AddPI(oVoucher,strID) == false)
                                return;
                            break;
                        case 20:
                            strRecord = PblFunction.ReadTextFromLanguage("20700");
                            oVoucher.Desc = "";
                            oVoucher.VoucherTypeName = strRecord;
                            if (AddReceipt(oVoucher, strID) == false)
                                return;
                            break;
                        case 21:
                            strRecord = PblFunction.ReadTextFromLanguage("20702");
                            oVoucher.Desc = "";
                            oVoucher.VoucherTypeName = strRecord;
                            if (AddPayment(oVoucher, strID) == false)
                                return;
                            break;
                        case 23:
                            strRecord = PblFunction.ReadTextFromLanguage("20412");
                            oVoucher.VoucherTypeName = strRecord;
                            oVoucher.Desc = PblFunction.ReadTextFromLanguage("10152");
                            if (AddSO(oVoucher, strID) == false)
                                return;
                            break;
                       
                        // A type id not listed here is not appended, so its due_added does not
                        // enter the running balance of later rows, while the opening sum in
                        // LoadInitialData covers every type.
                        default: break; 
                    }
                }
                
                // The total is read from the last row after the loop, so it equals the final
                // running balance.
                UpdateTotalDue();
                grd.ItemsSource = mcolIO;
            }

            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (r != null)
                {
                    if (!r.IsClosed)
                        r.Close();
                    r = null;
                }
                MysqlClass.CloseCnn();
                Var.NeedRefreshData_CustomerDue = false;
            }
        }
        void UpdateTotalDue()
        {
            decimal decAmount = 0;
            try
            {
                // The last item's DueEnd is the closing balance. An empty list makes the index -1,
                // and the exception is shown instead of the text being updated.
                decAmount = decimal.Parse(mcolIO[mcolIO.Count - 1].DueEnd);
                txtTotalDue.Text = Math.Round(decAmount, Var.gSysParas.AmountDecimalPlaces).ToString();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            
        }

        void cboWarehouse_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }  
    }
}
