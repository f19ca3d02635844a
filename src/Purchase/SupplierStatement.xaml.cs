/*
 * A WPF user control that builds a supplier statement from a chosen supplier and an optional date
 * range. The search button calls LoadDataFromDB, which reads the supplier's money_io vouchers in
 * date order. For each voucher it adds a header row to mcolStatement through LoadPI,
 * LoadPaymentBill or inline purchase-order code, and for purchase invoices LoadPIDetail adds the
 * goods lines right after the header. mcolStatement is the grid's source and is rebuilt on every
 * search, mintSN numbers only the header rows, and the search stores the supplier and dates that
 * export later reuses. Typing in the supplier combo filters it from the full mcolSuppliers list.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Data;

using MySql.Data;
using MySql.Data.MySqlClient;
using seltalor.MyClass;

namespace seltalor.Purchase
{
    /// <summary>
    /// SupplierStatement.xaml 的交互逻辑
    /// </summary>
    public partial class SupplierStatement : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Holds header rows and goods-line rows together, in display order, and is the grid's
        /// ItemsSource; each search clears and refills it.
        /// </summary>
        private ObservableCollection<StatementClass> mcolStatement = new ObservableCollection<StatementClass>();
        /// <summary>
        /// Full supplier list loaded once; cboSupplier_KeyUp filters from it and restores it, so it
        /// must stay unfiltered.
        /// </summary>
        private ObservableCollection<SupplierClass> mcolSuppliers = new ObservableCollection<SupplierClass>();
        /// <summary>
        /// Serial number shared by LoadPI, LoadPaymentBill and the purchase-order branch. It is
        /// reset to 0 at the start of each search and raised only for header rows, so goods lines
        /// have no SN.
        /// </summary>
        private int mintSN;
        /// <summary>
        /// Supplier and date range of the rows now in the list, used by export.
        /// </summary>
        private string mstrShownSupplierID;
        private string mstrShownSupplierName;
        /// <summary>
        /// Both dates are held in PblFunction.FormatDate form, or null when the matching picker was
        /// empty at search time.
        /// </summary>
        private string mstrShownFromDate;
        private string mstrShownToDate;

        /// <summary>
        /// InitializeComponent must run first because InitCtrls and UpdateUDFTitle touch dateFrom,
        /// dateTo and grd.Columns. A failure in any step shows its message and leaves the later
        /// steps undone.
        /// </summary>
        public SupplierStatement()
        {
            try
            {
                InitializeComponent();
                InitCtrls();
                LoadSuppliers();
                UpdateUDFTitle();
            }
            catch (Exception err)
            { System.Windows.MessageBox.Show(err.Message); }
        }


            /// <summary>
            /// Maps the five goods user-defined fields onto grid columns 9 to 13 in order. Each
            /// enabled field shows its column with the configured name as header, and each disabled
            /// one collapses it. The mapping relies only on the index, so moving grid columns
            /// changes which column each field controls.
            /// </summary>
            private void UpdateUDFTitle()
            {
                try
                {

                    // Column 9 is the first of the five user-defined field columns; the index is
                    // raised after each field.
                    int intIndex = 9;

                    if (global::seltalor.MyClass.Var.gSysParas.EnabledGoodsUDF1 == true)
                    {
                        this.grd.Columns[intIndex].Visibility = System.Windows.Visibility.Visible;
                        this.grd.Columns[intIndex].Header = global::seltalor.MyClass.Var.gSysParas.GoodsUDFName1;
                    }
                    else
                    {
                        this.grd.Columns[intIndex].Visibility = System.Windows.Visibility.Collapsed;
                    }
                    intIndex++;

                    if (global::seltalor.MyClass.Var.gSysParas.EnabledGoodsUDF2 == true)
                    {
                        this.grd.Columns[intIndex].Visibility = System.Windows.Visibility.Visible;
                        this.grd.Columns[intIndex].Header = global::seltalor.MyClass.Var.gSysParas.GoodsUDFName2;
                    }
                    else
                    {
                        this.grd.Columns[intIndex].Visibility = System.Windows.Visibility.Collapsed;
                    }
                    intIndex++;

                    if (global::seltalor.MyClass.Var.gSysParas.EnabledGoodsUDF3 == true)
                    {
                        this.grd.Columns[intIndex].Visibility = System.Windows.Visibility.Visible;
                        this.grd.Columns[intIndex].Header = global::seltalor.MyClass.Var.gSysParas.GoodsUDFName3;
                    }
                    else
                    {
                        this.grd.Columns[intIndex].Visibility = System.Windows.Visibility.Collapsed;
                    }
                    intIndex++;


                    if (global::seltalor.MyClass.Var.gSysParas.EnabledGoodsUDF4 == true)
                    {
                        this.grd.Columns[intIndex].Visibility = System.Windows.Visibility.Visible;
                        this.grd.Columns[intIndex].Header = global::seltalor.MyClass.Var.gSysParas.GoodsUDFName4;
                    }
                    else
                    {
                        this.grd.Columns[intIndex].Visibility = System.Windows.Visibility.Collapsed;
                    }
                    intIndex++;


                    if (global::seltalor.MyClass.Var.gSysParas.EnabledGoodsUDF5 == true)
                    {
                        this.grd.Columns[intIndex].Visibility = System.Windows.Visibility.Visible;
                        this.grd.Columns[intIndex].Header = global::seltalor.MyClass.Var.gSysParas.GoodsUDFName5;
                    }
                    else
                    {
                        this.grd.Columns[intIndex].Visibility = System.Windows.Visibility.Collapsed;
                    }
                }
                catch (Exception err)
            {
                System.Windows.MessageBox.Show(err.Message);
                }
            }
        #region "方法"

        /// <summary>
        /// 装入供应商名单
        /// </summary>
        private void LoadSuppliers()
        {
            try
            {
                // Fills mcolSuppliers and the supplier combo. The refresh flag is then cleared so
                // uc_Loaded does not reload again until other code sets the flag.
                SysFunction.LoadSupplierToCol(mcolSuppliers, cboSupplier, true);
                global::seltalor.MyClass.Var.NeedRefreshSupplier_SupplierStatement = false;
            }
            catch(Exception err)
            { System.Windows.MessageBox.Show(err.Message); }
        }

        /// <summary>
        /// 初始化控件
        /// </summary>
        private void InitCtrls()
        {
            try
            {
                // Moves to day 1 of the current month, then one month back, keeping the time of
                // day. On the 15th, for example, AddDays(-14) reaches the 1st and AddMonths(-1)
                // gives the 1st of the previous month.
                dateFrom.SelectedDate = DateTime.Now.AddDays(1 - DateTime.Now.Day).AddMonths(-1);
                dateTo.SelectedDate = DateTime.Now;
                mcolStatement.Clear();
                // Setting ItemsSource to null and back forces the grid to rebind to the emptied
                // collection.
                grd.ItemsSource = null;
                grd.ItemsSource = mcolStatement;
            }
            catch (Exception err)
            { System.Windows.MessageBox.Show(err.Message); }
        }

        #endregion

        #region "事件"

        
        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The button is disabled and the wait cursor set for the whole search; the finally
                // block restores both even when LoadDataFromDB returns early or shows an error.
                btnSearch.IsEnabled = false;
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

                LoadDataFromDB();

            }
            catch (Exception err)
            { System.Windows.MessageBox.Show(err.Message); }
            finally
            {
                btnSearch.IsEnabled = true;
                System.Windows.Input.Mouse.OverrideCursor = null;
            }

        }

        private void cboSupplier_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }
        

        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // An empty list means no search has produced rows, so there is nothing to export.
                if (mcolStatement.Count <= 0)
                {
                    System.Windows.MessageBox.Show(PblFunction.ReadTextFromLanguage("30022"));
                    return;
                }
                
                this.btnExport.IsEnabled = false;
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                
                string strSupplierID;
                
                string strCustomerName = mstrShownSupplierName;
                // The supplier and dates are those of the search that built the rows.
                strSupplierID = mstrShownSupplierID;
                string strFromDate = mstrShownFromDate;
                string strToDate = mstrShownToDate;
                // The export receives the full collection, header rows and goods lines alike, in
                // the order shown in the grid.
                ExcelHelper.ExportSupplierStatement(this.mcolStatement, strSupplierID, strCustomerName, strFromDate, strToDate);

                

            }
            catch(Exception err)
            { System.Windows.MessageBox.Show(err.Message); }
            finally
            {
                this.btnExport.IsEnabled = true;
                System.Windows.Input.Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Passes the request to the hosting MainWindow with -1 and three nulls for its remaining
        /// arguments. It throws if the control is not inside a MainWindow.
        /// </summary>
        private void OpenTab(object sender, RoutedEventArgs e,int intMsgID)
        {
            ((MainWindow)Window.GetWindow(this)).OpenTab(sender, e, intMsgID, -1, null, null, null);
        }
        #endregion

        /// <summary>
        /// Fills the passed header row for a purchase voucher from the pi table and appends it to
        /// mcolStatement. due_added is computed in SQL as total after discount minus this payment;
        /// for example, 1000 with 400 paid gives 600. mintSN rises only when a row is found. The
        /// method returns false when no row matches or anything throws, and LoadDataFromDB then
        /// stops the whole search.
        /// </summary>
        private bool LoadPI(StatementClass oVoucher, string strPIID)
        {
            MySqlDataReader mdrPI = null;
            bool blnSuccess = false;
            try
            {
                MySqlCommand objCmd = new MySqlCommand("select *,(total_amount_after_discount-this_payment) as due_added " +
                                                        " from pi " +
                                                        " where piid=@piid", MysqlClass.Connection);
                objCmd.Parameters.AddWithValue("@piid", strPIID);
                mdrPI = objCmd.ExecuteReader();
                if (mdrPI.Read())
                {
                    mintSN = mintSN + 1;
                    oVoucher.SN = mintSN.ToString();

                    oVoucher.VoucherNo = mdrPI["voucher_no"].ToString();
                    // A NULL column turns into an empty string that decimal.Parse rejects. The
                    // exception is caught here, so the method returns false.
                    oVoucher.Amount = Math.Round(decimal.Parse(mdrPI["total_amount_after_discount"].ToString()), global::seltalor.MyClass.Var.gSysParas.AmountDecimalPlaces).ToString();
                    oVoucher.ThisPayment = Math.Round(decimal.Parse(mdrPI["this_payment"].ToString()), global::seltalor.MyClass.Var.gSysParas.AmountDecimalPlaces).ToString();
                    oVoucher.DueAdded = Math.Round(decimal.Parse(mdrPI["due_added"].ToString()), global::seltalor.MyClass.Var.gSysParas.AmountDecimalPlaces).ToString();
                    mcolStatement.Add(oVoucher);


                    blnSuccess = true;
                }
            }
            catch (Exception err)
            { System.Windows.MessageBox.Show(err.Message); }
            finally
            {
                // The reader must be closed before LoadPIDetail runs its own reader on the same
                // MysqlClass.Connection, because a MySQL connection allows only one open reader at
                // a time.
                if (mdrPI != null)
                {
                    if (mdrPI.IsClosed == false)
                    {
                        mdrPI.Close();
                    }
                    mdrPI = null;
                }
            }

            return blnSuccess;
        }

        /// <summary>
        /// Appends one goods-line row per valid stock_io row of the voucher, limited to the current
        /// owner and sorted by row_id so lines keep their entry order. The rows carry no SN or
        /// VoucherDate, which is how UpdateTotalAmount tells them apart from header rows. It
        /// returns true even when no lines exist and false only on an exception.
        /// </summary>
        private bool LoadPIDetail(string strVoucherTypeID, string strPIID)
        {
            MySqlDataReader mdrData = null;
            bool blnSuccess = false;
            try
            {
                string strSQL = "select goods.*, unit.unit_name,brand.brand_name,  goods.udf1 as goods_udf1,goods.udf2 as goods_udf2,goods.udf3 as goods_udf3,goods.udf4 as goods_udf4,goods.udf5 as goods_udf5, abs(stock_io.qty) qty_abs,stock_io.price_after_discount, stock_io.amount,stock_io.remark as voucher_remark " +
                                                        " from stock_io inner join goods on goods.goods_id=stock_io.goods_id " +
                                                        "left join unit on unit.unit_id=stock_io.unit_id " +
                                                            " left join brand on brand.brand_id =goods.brand_id " +
                                                        " where stock_io.voucher_id=@voucher_id and stock_io.voucher_type_id=@voucher_type_id and stock_io.is_valid=1 " +
                                                        " and stock_io.owner_id=@owner_id"
                                                        + " order by stock_io.row_id asc";

                  
                MySqlCommand objCmd = new MySqlCommand(strSQL, MysqlClass.Connection);
                objCmd.Parameters.AddWithValue("@voucher_id", strPIID);
                objCmd.Parameters.AddWithValue("@voucher_type_id", strVoucherTypeID);
                objCmd.Parameters.AddWithValue("@owner_id", global::seltalor.MyClass.Var.gstrOwnerID);
                mdrData = objCmd.ExecuteReader();

                while (mdrData.Read())
                {
                    StatementClass oItem = new StatementClass();
                    oItem.GoodsCode = mdrData["goods_code"].ToString();
                    oItem.BrandName = mdrData["brand_name"].ToString();
                    oItem.GoodsName = mdrData["goods_name"].ToString();
                    oItem.Model = mdrData["model"].ToString();
                    oItem.Spec = mdrData["spec"].ToString();
                    oItem.Remark = mdrData["voucher_remark"].ToString();
                    // A NULL user-defined field leaves the property null rather than an empty
                    // string.
                    if (!(mdrData["goods_udf1"] is System.DBNull))
                    { oItem.UDF1 = (string)mdrData["goods_udf1"].ToString(); }

                    if (!(mdrData["goods_udf2"] is System.DBNull))
                    { oItem.UDF2 = (string)mdrData["goods_udf2"].ToString(); }

                    if (!(mdrData["goods_udf3"] is System.DBNull))
                    { oItem.UDF3 = (string)mdrData["goods_udf3"].ToString(); }

                    if (!(mdrData["goods_udf4"] is System.DBNull))
                    { oItem.UDF4 = (string)mdrData["goods_udf4"].ToString(); }

                    if (!(mdrData["goods_udf5"] is System.DBNull))
                    { oItem.UDF5 = (string)mdrData["goods_udf5"].ToString(); }



                    oItem.UnitName = mdrData["unit_name"].ToString();
                    // The SQL takes the absolute quantity, so the sign is decided only by the
                    // voucher type below.
                    oItem.Qty = Math.Round(decimal.Parse(mdrData["qty_abs"].ToString()), global::seltalor.MyClass.Var.gSysParas.QtyDecimalPlaces).ToString();
                    // For voucher type 13 the quantity is shown negative by prefixing a minus
                    // sign, so qty_abs 5 becomes "-5". Price and amount are copied as stored.
                    if (int.Parse(strVoucherTypeID) == 13)
                    {
                        oItem.Qty = "-" + oItem.Qty;
                    }
                    oItem.UnitPrice = Math.Round(decimal.Parse(mdrData["price_after_discount"].ToString()), global::seltalor.MyClass.Var.gSysParas.PriceDecimalPlaces).ToString();
                    oItem.Amount = Math.Round(decimal.Parse(mdrData["amount"].ToString()), global::seltalor.MyClass.Var.gSysParas.AmountDecimalPlaces).ToString();

                    mcolStatement.Add(oItem);


                }
                blnSuccess = true;
            }
            catch (Exception err)
            { System.Windows.MessageBox.Show(err.Message); }
            finally
            {
                if (mdrData != null)
                {
                    if (mdrData.IsClosed == false)
                    {
                        mdrData.Close();
                    }
                    mdrData = null;
                }
            }
            return blnSuccess;
        }


        /// <summary>
        /// Fills the passed header row for a payment from payment_bill and appends it. Amount is
        /// zero, ThisPayment is total_amount and DueAdded is its negation, so a payment of 300
        /// gives ThisPayment "300" and DueAdded "-300", which lowers the total due. Case 21 does
        /// not check the result, so a missing payment_bill row only leaves that payment out.
        /// </summary>
        private bool LoadPaymentBill(StatementClass oVoucher, string strPaymentID)
        {
            MySqlDataReader mdrPaymentBill = null;
            bool blnSuccess = false;
            try
            {

                MySqlCommand objCmd = new MySqlCommand("select * " +
                                                        " from payment_bill " +
                                                        " where payment_id=@payment_id", MysqlClass.Connection);
                objCmd.Parameters.AddWithValue("@payment_id", strPaymentID);
                mdrPaymentBill = objCmd.ExecuteReader();
                if (mdrPaymentBill.Read())
                {
                    mintSN = mintSN + 1;
                    oVoucher.SN = mintSN.ToString();

                    oVoucher.VoucherNo = mdrPaymentBill["voucher_no"].ToString();
                    // A zero rounded to the configured places, such as "0.00" for 2 places, keeps
                    // the amount column formatted like the other rows.
                    oVoucher.Amount = Math.Round(decimal.Parse("0.000000"), seltalor.MyClass.Var.gSysParas.AmountDecimalPlaces).ToString();
                    oVoucher.ThisPayment = Math.Round(decimal.Parse(mdrPaymentBill["total_amount"].ToString()), seltalor.MyClass.Var.gSysParas.AmountDecimalPlaces).ToString();
                    // The minus sign is added to the text rather than the number;
                    // UpdateTotalAmount parses it back to a negative value.
                    oVoucher.DueAdded = "-" + Math.Round(decimal.Parse(mdrPaymentBill["total_amount"].ToString()), seltalor.MyClass.Var.gSysParas.AmountDecimalPlaces).ToString();
                    mcolStatement.Add(oVoucher);


                    blnSuccess = true;
                }
            

            }
            catch (Exception err)
            { System.Windows.MessageBox.Show(err.Message); }
            finally
            {
                if (mdrPaymentBill != null)
                {
                    if (mdrPaymentBill.IsClosed == false)
                    {
                        mdrPaymentBill.Close();
                    }
                    mdrPaymentBill = null;
                }
            }

            return blnSuccess;
        }

        /// <summary>
        /// Writes two totals into the text boxes. Total amount adds Amount only for rows that have
        /// both Amount and VoucherDate: purchase-invoice headers and the zero amount of payments.
        /// Goods lines are left out so they are not counted twice, and the initial-balance and
        /// purchase-order rows have no Amount. Total due adds every non-null DueAdded. For example,
        /// an opening balance of 100, an invoice due of 600 and a payment of -300 give 400.
        /// </summary>
        private void UpdateTotalAmount()
        {
            int i = 0;
            decimal decTotalAmount = 0;
            decimal decTotalDue = 0;
            try
            {
                for (i = 0; i < mcolStatement.Count; i++)
                {
                    if (mcolStatement[i].Amount != null && mcolStatement[i].VoucherDate != null) //标题行
                    {
                        decTotalAmount = decTotalAmount + Math.Round(decimal.Parse(mcolStatement[i].Amount), seltalor.MyClass.Var.gSysParas.AmountDecimalPlaces);
                    }
                    if (mcolStatement[i].DueAdded != null)
                    {
                        decTotalDue = decTotalDue + Math.Round(decimal.Parse(mcolStatement[i].DueAdded), seltalor.MyClass.Var.gSysParas.AmountDecimalPlaces);
                    }
                }

                this.txtTotalAmount.Text = decTotalAmount.ToString();
                this.txtTotalDue.Text = decTotalDue.ToString();

            }
            catch (Exception err)
            { System.Windows.MessageBox.Show(err.Message); }

        }

        /// <summary>
        /// Runs one search. It validates the supplier and dates, clears the list, and adds an
        /// opening-balance row if that option is checked. It then reads matching money_io vouchers
        /// and turns each into statement rows by voucher type, then updates the totals. Any early
        /// return leaves the rows added so far in the grid and skips the totals.
        /// </summary>
        private void LoadDataFromDB()
        {
            int i = 0;
            string strSQL;
            string strSupplierID;
            DataTable dataTable = null;
            MySqlDataReader mdrData = null;
           
            string strVoucherDate = null;
            string strVoucherDateTo = null;
            try
            {
                // The serial counter restarts here so every search numbers its header rows from 1.
                this.mintSN = 0;
                // Without a supplier the search stops before anything is cleared, so the previous
                // results stay visible.
                if (this.cboSupplier.SelectedValue == null)
                {
                    System.Windows.MessageBox.Show(PblFunction.ReadTextFromLanguage("30039")); //未选择供应商
                    return;
                }
                MysqlClass.CloseCnn();
                strSupplierID = this.cboSupplier.SelectedValue.ToString();

                if (dateFrom.SelectedDate != null && dateTo.SelectedDate != null)
                {
                    // The range check applies only when both dates are set; an open end is allowed
                    // and later just drops that bound from the query.
                    if (dateFrom.SelectedDate > dateTo.SelectedDate)
                    {
                        System.Windows.MessageBox.Show(PblFunction.ReadTextFromLanguage("30023"));
                        return;
                    }
                }

                if (dateFrom.SelectedDate != null)
                {
                    strVoucherDate = PblFunction.FormatDate(dateFrom.SelectedDate.Value);
                }

                if (dateTo.SelectedDate != null)
                {
                    strVoucherDateTo = PblFunction.FormatDate(dateTo.SelectedDate.Value);
                }


                //生成初始行
                if (chkShowInitialData.IsChecked == true )//生成初始行
                {

                    // The opening balance is taken as of the from date, so it cannot be built
                    // without one.
                    if (dateFrom.SelectedDate == null)
                    {
                        System.Windows.MessageBox.Show(PblFunction.ReadTextFromLanguage("30237"));
                        return;
                    }

                    mcolStatement.Clear();             

                    // The balance text from CustomerClass must parse as a decimal. It becomes the
                    // first row, with only SN, DueAdded, date, type "1" and label set, so it adds
                    // to the total due but not to the total amount.
                    string strInitial = CustomerClass.GetStatementInitialBalance(strSupplierID, strVoucherDate);
                    StatementClass oItem = new StatementClass();

                    mintSN = mintSN + 1;
                    oItem.SN = mintSN.ToString();

                    oItem.DueAdded = Math.Round(decimal.Parse(strInitial), seltalor.MyClass.Var.gSysParas.AmountDecimalPlaces).ToString();
                    oItem.VoucherDate = strVoucherDate;
                    oItem.VoucherTypeID = 1.ToString();
                    oItem.VoucherTypeName = PblFunction.ReadTextFromLanguage("10545");

                    mcolStatement.Add(oItem);

                }
                else
                {
                    mcolStatement.Clear();
                }
                // The search parameters are stored before the query runs, so export uses this
                // supplier and these dates even if a later step returns early.
                mstrShownSupplierID = strSupplierID;
                mstrShownSupplierName = this.cboSupplier.Text;
                mstrShownFromDate = strVoucherDate;
                mstrShownToDate = strVoucherDateTo;


                // Selects the supplier's valid money_io rows for the current owner whose voucher
                // type is in the list from PurchaseClass. DATE_FORMAT supplies a yyyy-mm-dd text
                // date that is used as each row's VoucherDate.
                strSQL = "select money_io.* ,DATE_FORMAT(money_io.voucher_date,'%Y-%m-%d') as voucher_date_new " +
                        " from  money_io " +
                        " where owner_id=" + global::seltalor.MyClass.Var.gstrOwnerID + " and customer_supplier_id=" + strSupplierID
                            + " and is_valid=1 " +
                            " and voucher_type_id in "+ PurchaseClass.GetAllVoucherTypeForSupplierStatement();
                if (dateFrom.SelectedDate != null)
                {
                    // Both bounds are inclusive; each is added only when its picker has a date.
                    strSQL = strSQL + " and voucher_date>=" + PblFunction.SngQuote(strVoucherDate);
                }

                if (dateTo.SelectedDate != null)
                {
                    strSQL = strSQL + " and voucher_date<=" + PblFunction.SngQuote(strVoucherDateTo);
                }

                // Sorting by date makes the statement chronological. Rows on the same date have no
                // set order.
                strSQL = strSQL + " order by voucher_date asc ";

                dataTable = MysqlClass.GetDataTable(strSQL);
                string strVoucherID;
                string strVoucherType;
                string strVoucherTypeName;
                int voucher_type_id;
                for (i = 0; i < dataTable.Rows.Count; i++)
                {
                    //插入标题行 
                    StatementClass oItem = new StatementClass();
                    strVoucherID = dataTable.Rows[i]["voucher_id"].ToString();
                    strVoucherDate = dataTable.Rows[i]["voucher_date_new"].ToString();
                    strVoucherType = dataTable.Rows[i]["voucher_type_id"].ToString();
                    voucher_type_id = int.Parse(strVoucherType);

                    oItem.VoucherDate = strVoucherDate;

                    // Types 12 and 13 become an invoice header plus goods lines, 21 a payment, and
                    // 22 a purchase-order payment. Any other type stops the search.
                    switch (voucher_type_id)
                    {

                        case 12:
                        case 13:
                            {

                            if (voucher_type_id == 12)
                            { strVoucherTypeName = PblFunction.ReadTextFromLanguage("20506"); }
                            else
                            { strVoucherTypeName = PblFunction.ReadTextFromLanguage("20508"); }

                                oItem.VoucherTypeName = strVoucherTypeName;
                                // LoadPI must run before LoadPIDetail so the header row is added
                                // above its own goods lines. A false from either method ends the
                                // search without totals.
                                if (LoadPI(oItem, strVoucherID) == false)
                                {
                                    return;
                                }
                                if (LoadPIDetail(strVoucherType, strVoucherID) == false)
                                {
                                    return;
                                }

                                break;
                            }
                        case 21:
                            {
                                strVoucherTypeName = PblFunction.ReadTextFromLanguage("20702");
                                oItem.VoucherDate = dataTable.Rows[i]["voucher_date_new"].ToString();
                                oItem.VoucherTypeName = strVoucherTypeName;
                                LoadPaymentBill(oItem, strVoucherID);

                                break;
                            }

                        case 22: //采购订单也显示      
                            {

                                // A purchase order with nothing paid is skipped entirely and uses
                                // no serial number.
                                if (decimal.Parse(dataTable.Rows[i]["paid"].ToString()) == (decimal)0)
                                {
                                    break;
                                }

                                strVoucherTypeName = PblFunction.ReadTextFromLanguage("20504");
                                oItem.VoucherTypeName = strVoucherTypeName;

                                mintSN = mintSN + 1;
                                oItem.SN = mintSN.ToString();

                                strSQL = "select voucher_no from po where poid=" + strVoucherID;
                                // The order's voucher number is read with a separate query keyed
                                // on poid.
                                oItem.VoucherNo = MysqlClass.GetOneFieldValue(strSQL);

                                oItem.Amount = null;
                                // The paid value is shown as a positive payment whatever its
                                // stored sign. DueAdded comes from the money_io row itself, and
                                // Amount stays null so the order is left out of the total amount.
                                oItem.ThisPayment = Math.Abs( Math.Round(decimal.Parse(dataTable.Rows[i]["paid"].ToString()), seltalor.MyClass.Var.gSysParas.AmountDecimalPlaces)).ToString();
                                oItem.DueAdded = Math.Round(decimal.Parse(dataTable.Rows[i]["due_added"].ToString()), seltalor.MyClass.Var.gSysParas.AmountDecimalPlaces).ToString();
                                mcolStatement.Add(oItem);

                                break;
                            }
                        default:
                            {
                                // The unknown type ID is shown after the message, and the search
                                // stops without updating the totals.
                                System.Windows.MessageBox.Show(PblFunction.ReadTextFromLanguage("30238") + "\nID:" + strVoucherType);                              
                                return;
                            }
                    }
                }

                UpdateTotalAmount();

                // The collection is reassigned to the grid; it is the same instance InitCtrls
                // bound.
                grd.ItemsSource = mcolStatement;
                if (mcolStatement.Count <= 0)
                {
                    System.Windows.MessageBox.Show(PblFunction.ReadTextFromLanguage("30239"));
                }
            }
            catch (Exception err)
            { System.Windows.MessageBox.Show(err.Message); }
            finally
            {
                if (mdrData != null)
                {
                    if (mdrData.IsClosed == false)
                    {
                        mdrData.Close();
                    }
                    mdrData = null;
                }
                // The connection is closed after every search, including early returns and
                // failures.
                MysqlClass.CloseCnn();
            }
        }



        /// <summary>
        /// Reloads the supplier list only when other code has set the refresh flag; LoadSuppliers
        /// clears it again.
        /// </summary>
        private void uc_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (global::seltalor.MyClass.Var.NeedRefreshSupplier_SupplierStatement == true)
                {
                    this.LoadSuppliers();
                }
            }
            catch (Exception err)
            { System.Windows.MessageBox.Show(err.Message); }
        }

        /// <summary>
        /// Filters the supplier combo as the user types. Empty text restores the full list, but
        /// only when the count shows a filtered list is still bound.
        /// </summary>
        private void cboSupplier_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            try
            {
                string strSearch = cboSupplier.Text.Trim();
                if (strSearch == null || strSearch.Length <= 0)
                {
                    //没有有改动
                    if (cboSupplier.Items.Count != mcolSuppliers.Count)
                    {
                        cboSupplier.ItemsSource = null;
                        cboSupplier.ItemsSource = mcolSuppliers;
                    }
                }
                else
                {
                    ObservableCollection<SupplierClass> omSearchedSuppliers = new ObservableCollection<SupplierClass>();
                    omSearchedSuppliers.Clear();

                    foreach (SupplierClass oItem in mcolSuppliers)
                    {
                        if (oItem != null && oItem.supplier_name != null)
                        {
                             // This matches the typed text as entered, all lower-case or all
                             // upper-case, not every mix. So "aBc" finds names containing "aBc",
                             // "abc" or "ABC" but not "Abc".
                             if (oItem.supplier_name.Contains(strSearch) ||  oItem.supplier_name.Contains(strSearch.ToLower()) ||  oItem.supplier_name.Contains(strSearch.ToUpper()))
                            {
                                omSearchedSuppliers.Add(oItem);
                            }
                        }
                    }

                    cboSupplier.ItemsSource = null;
                    cboSupplier.ItemsSource = omSearchedSuppliers;
                    // Clearing the selection means SelectedValue is null until the user picks an
                    // item, so LoadDataFromDB refuses to search. Opening the drop-down then shows
                    // the matches.
                    cboSupplier.SelectedIndex = -1;
                    cboSupplier.IsDropDownOpen = true;
                }
            }
            catch (Exception err)
            { System.Windows.MessageBox.Show(err.Message); }
        }



    }
}
