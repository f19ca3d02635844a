/*
 * Shows a gross-profit report for sales bills in a WPF grid. The bill headers that match the
 * search filters are read from MySQL, and each is followed by its goods lines. Every line gets a
 * unit cost, cost amount, profit and rate, and then each header totals its own lines. The
 * constructor fills the filter controls and column headers, then runs a first load without the
 * empty-result message; the search button and Enter in the keyword box rerun the same load. All
 * rows live in one shared collection, and the show-goods checkbox only changes which columns are
 * visible and whether the grid binds to that collection or to a header-only copy.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MySql.Data.MySqlClient;
using System.Collections.ObjectModel;
using System.Windows.Threading;

namespace seltalor.Sale
{
    /// <summary>
    /// GrossProfit.xaml 的交互逻辑
    /// </summary>
    public partial class GrossProfit : UserControl
    {
        /// <summary>
        /// Serial number given to header rows only; it is reset to zero at the start of each load
        /// and incremented once per bill, so detail rows carry no SN.
        /// </summary>
        int mintSN;
        /// <summary>
        /// Report rows in display order: each bill header row (IsVoucherInfo true) is followed
        /// directly by its goods rows (IsVoucherInfo false), which share the header's VoucherID.
        /// The later totalling passes match rows by that VoucherID, not by position.
        /// </summary>
        private ObservableCollection<MyClass.GrossProfitClass> mcolGrossProfit = new ObservableCollection<MyClass.GrossProfitClass>();
        /// <summary>
        /// Header-only list that ShowGrid rebuilds and binds to the grid whenever goods are hidden.
        /// </summary>
        private ObservableCollection<MyClass.GrossProfitClass> mcolGrossProfitWithoutGoods = new ObservableCollection<MyClass.GrossProfitClass>();  //Only for export purpose

        public GrossProfit()
        {
            try
            {
                InitializeComponent();

                // InitCtrls must run before the load because the load reads the date pickers and
                // combo boxes that it fills; the default date range gives the first search its
                // bounds.
                InitCtrls();
                UpdateUDFTitle();
                // Passing false suppresses the no-record message, so opening the control on an
                // empty period stays silent; errors are still shown.
                LoadDataFromDB(false);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void UpdateUDFTitle()
        {
            try
            {
                // Grid columns 11 to 15 hold goods UDF1 to UDF5 in that order. This index and the
                // indices hard-coded in ShowGrid must match the column order in the XAML, or the
                // wrong columns get renamed or hidden.
                int intColIndex = 11;
                if (MyClass.Var.gSysParas.EnabledGoodsUDF1)
                {
                    // Enabled fields get their configured header. ShowGrid re-shows a UDF column
                    // only when its flag is set, so a field collapsed here stays hidden when goods
                    // are shown.
                    grd.Columns[intColIndex].Visibility = Visibility.Visible;
                    grd.Columns[intColIndex].Header = MyClass.Var.gSysParas.GoodsUDFName1;
                }
                else
                {
                    grd.Columns[intColIndex].Visibility = Visibility.Collapsed;
                }

                intColIndex++;
                if (MyClass.Var.gSysParas.EnabledGoodsUDF2)
                {
                    grd.Columns[intColIndex].Visibility = Visibility.Visible;
                    grd.Columns[intColIndex].Header = MyClass.Var.gSysParas.GoodsUDFName2;
                }
                else
                {
                    grd.Columns[intColIndex].Visibility = Visibility.Collapsed;
                }

                intColIndex++;
                if (MyClass.Var.gSysParas.EnabledGoodsUDF3)
                {
                    grd.Columns[intColIndex].Visibility = Visibility.Visible;
                    grd.Columns[intColIndex].Header = MyClass.Var.gSysParas.GoodsUDFName3;
                }
                else
                {
                    grd.Columns[intColIndex].Visibility = Visibility.Collapsed;
                }

                intColIndex++;
                if (MyClass.Var.gSysParas.EnabledGoodsUDF4)
                {
                    grd.Columns[intColIndex].Visibility = Visibility.Visible;
                    grd.Columns[intColIndex].Header = MyClass.Var.gSysParas.GoodsUDFName4;
                }
                else
                {
                    grd.Columns[intColIndex].Visibility = Visibility.Collapsed;
                }

                intColIndex++;
                if (MyClass.Var.gSysParas.EnabledGoodsUDF5)
                {
                    grd.Columns[intColIndex].Visibility = Visibility.Visible;
                    grd.Columns[intColIndex].Header = MyClass.Var.gSysParas.GoodsUDFName5;
                }
                else
                {
                    grd.Columns[intColIndex].Visibility = Visibility.Collapsed;
                }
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
                // The start date goes back one month, then back by today's day number minus one.
                // On 15 March, AddMonths(-1) gives 15 February and AddDays(1 - 15) gives 1
                // February. The time of day is kept from DateTime.Now.
                dateFrom.SelectedDate = DateTime.Now.AddMonths(-1).AddDays(1 - DateTime.Now.Day);
                dateTo.SelectedDate = DateTime.Now;

                MyClass.SysFunction.cboLoadCustomer(cboCustomer, false, false, true);
                // The same employee list fills both the salesperson and the creator filters; their
                // selected values are later appended to the SQL as user ids.
                MyClass.UserClass.cboLoadEmployers(cboSales);
                MyClass.UserClass.cboLoadEmployers(cboCreatedBy);
 
                // Clearing and rebinding puts the grid on the main collection before any load;
                // ShowGrid may switch it to the header-only copy later.
                mcolGrossProfit.Clear();
                grd.ItemsSource = null;
                grd.ItemsSource = mcolGrossProfit;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Disabling the button stops a second click from starting another load while this
                // one runs on the UI thread. The finally block restores the button and the cursor
                // even when the load throws.
                btnSearch.IsEnabled = false;
                Mouse.OverrideCursor = Cursors.Wait;

                // Called with the default true, so an empty result shows the no-record message.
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

        private void cboCustomer_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }



        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Checks the main collection, which also holds detail rows, so export behaves the
                // same whether goods are shown or hidden.
                if (mcolGrossProfit.Count <= 0)
                {
                    MessageBox.Show(MyClass.PblFunction.ReadTextFromLanguage("30022")); //"No data to export!"
                    return;
                }

                btnExport.IsEnabled = false;
                Mouse.OverrideCursor = Cursors.Wait;

                string strDateFrom, strDateTo;
                // SelectedDate.Value throws if either picker was cleared; the catch below shows
                // that error and nothing is exported.
                strDateFrom = MyClass.PblFunction.FormatDate(dateFrom.SelectedDate.Value);
                strDateTo = MyClass.PblFunction.FormatDate(dateTo.SelectedDate.Value);
                // Passes every row, both headers and goods lines, together with the footer texts
                // exactly as displayed, so the exported totals match the on-screen formatting.
                MyClass.ExcelHelper.ExportGrossProfit(mcolGrossProfit, strDateFrom, strDateTo, txtTotalAmount.Text, txtTotalCost.Text,txtTotalGrossProfit.Text ,txtGrossProfitRate.Text);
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

        private void OpenTab(object sender, RoutedEventArgs e, int intMsgID)
        {
            // Requires the control to sit inside a MainWindow. Any other host window makes the
            // cast throw, and no window at all makes the next call throw on null.
            MainWindow mainWindow = (MainWindow)Window.GetWindow(this);
            mainWindow.OpenTab(sender, e, intMsgID);
        }



        /// <summary>
        /// Get the sales bill detail of given sales bill id.
        /// </summary>
        /// <param name="strVoucherID"></param>
        /// <param name="strVoucherDate"></param>
        /// <returns></returns>
        private bool AddSalesBillDetail(string strVoucherID,string strVoucherDate)
        {
            // Appends one detail row per goods line of the given bill to the shared collection,
            // directly after the header the caller has just added. The bill date is stored in
            // VoucherDate2 so the costing pass can price each line as of that date. Returns true
            // once every line is read, or false after showing the error if reading fails.
            MySqlDataReader dr = null;
            bool blnRtn = false;
            try
            {
                // Reads only valid stock lines of voucher types 3 and 4 for this bill and owner,
                // in row_id order so lines appear as entered. Quantity is read as an absolute
                // value, and its sign is set below from the voucher type. Unit, brand and category
                // are left-joined, so a missing lookup yields DBNull, which ToString turns into an
                // empty string.
                MySqlCommand cmd = new MySqlCommand("select goods.*, unit.unit_name,brand.brand_name, goods_category.category_name, goods.udf1 as goods_udf1,goods.udf2 as goods_udf2,goods.udf3 as goods_udf3,goods.udf4 as goods_udf4,goods.udf5 as goods_udf5, abs(stock_io.qty) qty_abs,stock_io.price_after_discount, stock_io.amount,stock_io.voucher_type_id "
                    + " from stock_io inner join goods on goods.goods_id=stock_io.goods_id "
                    + " left join unit on unit.unit_id=stock_io.unit_id "
                    + " left join brand on brand.brand_id =goods.brand_id  "
                    + " left join goods_category on goods_category.category_id=goods.category_id "
                    + " where stock_io.voucher_id=@voucher_id and stock_io.owner_id=@owner_id and (stock_io.voucher_type_id="+3.ToString("d")+" or stock_io.voucher_type_id="+4.ToString("d")+") and stock_io.is_valid=1 "
                    + " order by stock_io.row_id asc", MyClass.MysqlClass.Connection);
                // The bill id and owner go in as parameters, while the two voucher types are fixed
                // in the command text.
                cmd.Parameters.AddWithValue("@voucher_id", strVoucherID);
                cmd.Parameters.AddWithValue("@owner_id", MyClass.Var.gstrOwnerID);
                dr = cmd.ExecuteReader();

                while (dr.Read())
                {
                    MyClass.GrossProfitClass objGrossProfit = new MyClass.GrossProfitClass();
                    objGrossProfit.IsVoucherInfo = false;
                    objGrossProfit.VoucherID = strVoucherID;
                    objGrossProfit.VoucherDate2 = strVoucherDate;
                    objGrossProfit.Category = dr["category_name"].ToString();
                    objGrossProfit.GoodsID = dr["goods_id"].ToString();
                    objGrossProfit.GoodsCode = dr["goods_code"].ToString();
                    objGrossProfit.BrandName = dr["brand_name"].ToString();
                    objGrossProfit.GoodsName = dr["goods_name"].ToString();
                    objGrossProfit.Model = dr["model"].ToString();
                    objGrossProfit.Spec = dr["spec"].ToString();
                    // A NULL UDF leaves the property at its default instead of setting it to an
                    // empty string.
                    if (!(dr["goods_udf1"] is DBNull))
                    {
                        objGrossProfit.UDF1 = dr["goods_udf1"].ToString();
                    }
                    if (!(dr["goods_udf2"] is DBNull))
                    {
                        objGrossProfit.UDF2 = dr["goods_udf2"].ToString();
                    }
                    if (!(dr["goods_udf3"] is DBNull))
                    {
                        objGrossProfit.UDF3 = dr["goods_udf3"].ToString();
                    }
                    if (!(dr["goods_udf4"] is DBNull))
                    {
                        objGrossProfit.UDF4 = dr["goods_udf4"].ToString();
                    }
                    if (!(dr["goods_udf5"] is DBNull))
                    {
                        objGrossProfit.UDF5 = dr["goods_udf5"].ToString();
                    }



                    objGrossProfit.UnitName = dr["unit_name"].ToString();
                    // Rounded to the configured quantity places; for example, 2.456 with 2 places
                    // becomes 2.46. Math.Round on decimal uses banker's rounding, so a midpoint
                    // such as 2.445 becomes 2.44.
                    objGrossProfit.Qty = Math.Round(decimal.Parse(dr["qty_abs"].ToString()), MyClass.Var.gSysParas.QtyDecimalPlaces).ToString();
                    // Voucher type 4 lines get a leading minus on the absolute quantity, so a
                    // stored quantity of 3 or -3 both show as -3. The amount is not negated here
                    // and keeps the sign stored in stock_io. The negative quantity later makes
                    // that line's cost amount negative.
                    if(int.Parse(dr["voucher_type_id"].ToString() )==4)
                    {
                        objGrossProfit.Qty = "-" + objGrossProfit.Qty;
                    }
                    objGrossProfit.VoucherTypeID = dr["voucher_type_id"].ToString();
                    objGrossProfit.UnitPrice = Math.Round(decimal.Parse(dr["price_after_discount"].ToString()), MyClass.Var.gSysParas.PriceDecimalPlaces).ToString();
                    objGrossProfit.Amount = Math.Round(decimal.Parse(dr["amount"].ToString()), MyClass.Var.gSysParas.AmountDecimalPlaces).ToString();

                    mcolGrossProfit.Add(objGrossProfit);
                }

                // Closing the reader before returning frees the shared connection for the caller's
                // next query, because MySql.Data allows only one open reader per connection. The
                // finally block repeats this for the error path.
                if (dr != null)
                {
                    if (!dr.IsClosed)
                    {
                        dr.Close();
                    }
                    dr = null;
                }
                blnRtn = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (dr != null)
                {
                    if (!dr.IsClosed)
                    {
                        dr.Close();
                    }
                    dr = null;
                }
            }

            return blnRtn;
        }

        /// <summary>
        /// Load gross profit data from database.
        /// </summary>
        private void LoadDataFromDB(bool blnShowMsg = true)
        {
            MySqlDataReader dr = null;
            DataTable dt = null;
            string strSql, strWhere = "", strKeywords;
            int i;
            try
            {
                // Serial numbers restart for every load.
                mintSN = 0;

                //Make sure both date from and date to are not empty
                if (dateFrom.SelectedDate != null && dateTo.SelectedDate != null)
                {
                    // A reversed range shows the message and returns before the collection is
                    // cleared, so the previous results stay on screen. The finally block still
                    // closes the connection.
                    if (dateFrom.SelectedDate > dateTo.SelectedDate)
                    {
                        MessageBox.Show(MyClass.PblFunction.ReadTextFromLanguage("30023"));    //"Invalid date setting!
                        return;
                    }
                }

                MyClass.MysqlClass.CloseCnn();

                mcolGrossProfit.Clear();

                // Reads every valid sales bill of the current owner together with the customer,
                // salesperson and creator names. The sales order is joined only so that keywords
                // can match its number. MySQL FORMAT rounds the totals to the configured places
                // and returns them as text, which the header rows display.
                strSql = "select distinct sb.*,DATE_FORMAT(sb.voucher_date,'%Y-%m-%d') as voucher_date_new,customer_supplier.cs_name as customer_name, sales.fullname as sales_name, prepare_person.fullname as created_by_name, "
                    + " FORMAT(sb.total_qty," + MyClass.Var.gSysParas.QtyDecimalPlaces.ToString() + ") as total_qty_new,  FORMAT(sb.total_amount," + MyClass.Var.gSysParas.AmountDecimalPlaces.ToString() + ") as total_amount_new,  "
                    + "FORMAT(sb.total_amount_after_discount," + MyClass.Var.gSysParas.AmountDecimalPlaces.ToString() + ") as total_amount_after_discount_new "
                    + " from sb  left join customer_supplier on customer_supplier.row_id=sb.customer_id"
                    + " left join user as sales on sales.user_id=sb.sales_id"
                    + " left join user as prepare_person on prepare_person.user_id=sb.created_by "
                    + " left join so on so.soid=sb.soid"
                    + " where sb.owner_id=" + MyClass.Var.gstrOwnerID + " and sb.is_valid=1 ";
                strWhere = "";

                //Search keywords
                strKeywords = txtKeywords.Text.Trim();
                if (strKeywords.Length > 0)
                {
                    // Keywords match either the bill number or the linked sales order number. The
                    // left join keeps bills that have no order, and those can then match only on
                    // their own number.
                    strWhere = strWhere + " and (sb.voucher_no like " + MyClass.PblFunction.SqlLike(strKeywords) + " or so.voucher_no like " + MyClass.PblFunction.SqlLike(strKeywords) + ")";
                }

                //Sales
                if (cboSales.SelectedValue != null && cboSales.SelectedValue.ToString().Length > 0)
                {
                    // The selected value is appended as an id; a null or empty selection adds no
                    // filter.
                    strWhere = strWhere + " and sb.sales_id=" + cboSales.SelectedValue.ToString();
                }

                //Report by
                if (cboCreatedBy.SelectedValue != null && cboCreatedBy.SelectedValue.ToString().Length > 0)
                {
                    strWhere = strWhere + " and sb.created_by=" + cboCreatedBy.SelectedValue.ToString();
                }



                //Customer
                if (cboCustomer.SelectedValue != null && cboCustomer.SelectedValue.ToString().Length > 0)
                {
                    // A customer picked from the list filters by id. Otherwise, typed text that
                    // matches no list item is passed through SqlLike as a name pattern, so users
                    // can search without choosing an entry.
                    strWhere = strWhere + " and  sb.customer_id= " + cboCustomer.SelectedValue.ToString();
                }
                else if (cboCustomer.Text.Trim().Length > 0)
                {
                    strWhere = strWhere + " and customer_supplier.cs_name like " + MyClass.PblFunction.SqlLike(cboCustomer.Text.Trim());
                }

                // Each bound is added only when its picker has a date, so clearing a picker
                // removes that side of the range.
                if (dateFrom.SelectedDate != null)
                {        strWhere = strWhere + " and sb.voucher_date>=" + MyClass.PblFunction.SngQuote(MyClass.PblFunction.FormatDate(dateFrom.SelectedDate.Value));
                }
                if (dateTo.SelectedDate != null)
                {         strWhere = strWhere + " and sb.voucher_date<=" + MyClass.PblFunction.SngQuote(MyClass.PblFunction.FormatDate(dateTo.SelectedDate.Value));
                }

                //-----
                if (strWhere.Length > 0)
                {
                    strSql = strSql + strWhere;
                }

                // Bills are listed oldest first.
                strSql = strSql + " order by sb.voucher_date asc ";

                dt = MyClass.MysqlClass.GetDataTable(strSql);
                for(i=0;i<dt.Rows.Count;i++)
                {

                    // Each header row is added and its lines are appended straight away, so the
                    // collection runs header, its lines, next header, and so on.
                    mintSN = mintSN + 1;

                    MyClass.GrossProfitClass objGrossProfit = new MyClass.GrossProfitClass();
                    objGrossProfit.SN = mintSN.ToString();
                    objGrossProfit.IsVoucherInfo = true;
                    objGrossProfit.VoucherID = dt.Rows[i]["sbid"].ToString();
                    objGrossProfit.VoucherDate = dt.Rows[i]["voucher_date_new"].ToString();
                    objGrossProfit.VoucherNo = dt.Rows[i]["voucher_no"].ToString(); ;
                    objGrossProfit.Customer = dt.Rows[i]["customer_name"].ToString();
                    objGrossProfit.Sales = dt.Rows[i]["sales_name"].ToString();
                    objGrossProfit.CreatedBy = dt.Rows[i]["created_by_name"].ToString();
                    objGrossProfit.Qty = dt.Rows[i]["total_qty_new"].ToString();
                    objGrossProfit.Amount = dt.Rows[i]["total_amount_after_discount_new"].ToString();
                    // Adding the header before reading its lines keeps each bill's goods rows
                    // directly under it in the grid.
                    mcolGrossProfit.Add(objGrossProfit);

                    //Get sales bill detail using SBID
                    AddSalesBillDetail(objGrossProfit.VoucherID, objGrossProfit.VoucherDate);
                }
                
                //Calculate all goods which do not have goods id
                string strVoucherID;
                string strVoucherDate;
                strVoucherID = null;
                strVoucherDate = null;
                decimal decCostUnitPrice, decQty, decCostAmount, decAmount;
                // First pass, over goods rows only. Each line is priced by GetUnitCost with its
                // bill id, the bill date from VoucherDate2 and the goods id. Cost amount is unit
                // cost × quantity, and profit is amount − cost, both rounded to the amount places.
                // Example: a unit cost of 12.5, a quantity of 4 and an amount of 60 give a cost of
                // 50, a profit of 10 and a rate of round(10 / 60 × 100, 2) = 16.67%.
                for (i = 0; i < mcolGrossProfit.Count; i++)
                {
                    if (mcolGrossProfit[i].IsVoucherInfo == false)
                    {
                        strVoucherID = mcolGrossProfit[i].VoucherID;
                        strVoucherDate = mcolGrossProfit[i].VoucherDate2;

                        decCostUnitPrice = MyClass.GoodsClass.GetUnitCost(strVoucherID, strVoucherDate, mcolGrossProfit[i].GoodsID, true);
                        mcolGrossProfit[i].UnitCost = decCostUnitPrice.ToString();
                        // Quantity is parsed back from its display string, including the minus
                        // added for type 4 lines, so a line with a quantity of -2 and a unit cost
                        // of 10 gets a cost of -20.
                        decQty =  decimal.Parse(mcolGrossProfit[i].Qty);
                        decCostAmount = decCostUnitPrice * decQty;

                        mcolGrossProfit[i].CostAmount = Math.Round(decCostAmount, MyClass.Var.gSysParas.AmountDecimalPlaces).ToString();
                        decAmount = decimal.Parse(mcolGrossProfit[i].Amount);
                        mcolGrossProfit[i].GrossProfit = Math.Round((decAmount - decCostAmount), MyClass.Var.gSysParas.AmountDecimalPlaces).ToString();

                        // A zero amount gives "0.00%" instead of dividing, because decimal
                        // division by zero throws DivideByZeroException.
                        if (decAmount == decimal.Zero)
                        {
                            mcolGrossProfit[i].GrossProfitRate = "0.00%";
                        }
                        else
                        {
                            mcolGrossProfit[i].GrossProfitRate = (Math.Round(((decAmount - decCostAmount) / decAmount) * 100, 2)).ToString() + "%";
                        }
                        

                    }
                }

                //Calculate all sales bill info
                decimal decTotalAmount;
                decimal decTotalCostAmount;
                decimal decTotalGrossProfit;
                decimal decGrossProfitRate;
                decTotalAmount = decimal.Zero;
                decTotalCostAmount = decimal.Zero;
                for (i = 0; i < mcolGrossProfit.Count; i++)
                {
                    // Second pass, over header rows. A header's cost is the sum of the already
                    // rounded cost amounts of goods rows with the same VoucherID, found by
                    // scanning the whole collection for every header. Profit uses the header's own
                    // after-discount total rather than the sum of line amounts. Example: lines
                    // costing 30 and 45.5 under a bill total of 100 give a cost of 75.5, a profit
                    // of 24.5 and a rate of 24.5%.
                    if (mcolGrossProfit[i].IsVoucherInfo == true)
                    {
                        strVoucherID = mcolGrossProfit[i].VoucherID;

                        decCostAmount = decimal.Zero;
                        int j;
                        for (j = 0; j < mcolGrossProfit.Count; j++)
                        {
                            if (mcolGrossProfit[j].IsVoucherInfo == false)
                            {
                                if (strVoucherID.Equals(mcolGrossProfit[j].VoucherID))
                                {
                                    decCostAmount = decCostAmount + decimal.Parse(mcolGrossProfit[j].CostAmount);
                                }
                            }
                        }

                        decAmount = decimal.Parse(mcolGrossProfit[i].Amount);
                        decCostAmount = Math.Round(decCostAmount, MyClass.Var.gSysParas.AmountDecimalPlaces);
                        decTotalGrossProfit = decAmount - decCostAmount;

                        //Update sales bill cost amount and gross profit
                        mcolGrossProfit[i].CostAmount = decCostAmount.ToString();
                        mcolGrossProfit[i].GrossProfit = decTotalGrossProfit.ToString();
                        if (decAmount == decimal.Zero)
                        {
                            decGrossProfitRate = decimal.Parse("0.00");
                        }
                        else
                        {
                            decGrossProfitRate = Math.Round((decTotalGrossProfit / decAmount) * 100, 2);
                        }
                        mcolGrossProfit[i].GrossProfitRate = decGrossProfitRate.ToString() + "%";

                        // Footer totals add up header rows only, so goods lines are not counted
                        // twice.
                        decTotalAmount = decTotalAmount + decAmount;
                        decTotalCostAmount = decTotalCostAmount + decCostAmount;
                    }
                }

                // ShowGrid runs after every figure is filled in, so the header-only list it may
                // build holds finished rows.
                ShowGrid();   //Show or hide qty,unit,unit_price,udf1~5,goods_category
              
                //Calculate footer                
                txtTotalAmount.Text = string.Format("{0:N" + MyClass.Var.gSysParas.AmountDecimalPlaces.ToString() + "}", decTotalAmount);
                txtTotalCost.Text = string.Format("{0:N" + MyClass.Var.gSysParas.AmountDecimalPlaces.ToString() + "}", decTotalCostAmount);
                txtTotalGrossProfit.Text= string.Format("{0:N" + MyClass.Var.gSysParas.AmountDecimalPlaces.ToString() + "}", decTotalAmount - decTotalCostAmount);

                // The footer rate is overall profit divided by overall sales, not an average of
                // bill rates. Bills of 100 with a profit of 25 and 300 with a profit of 30 give 55
                // / 400 = 13.75%, whereas averaging 25% and 10% would give 17.5%. Zero sales gives
                // 0.
                if (decTotalAmount != decimal.Zero)
                {
                    decGrossProfitRate = Math.Round(((decTotalAmount - decTotalCostAmount) / decTotalAmount) * 100, 2);
                }
                else
                {
                    decGrossProfitRate = decimal.Zero;
                }
                txtGrossProfitRate.Text = decGrossProfitRate.ToString() + "%";

                // The collection is empty only when no bill matched, because every header row is
                // added before its lines.
                if (mcolGrossProfit.Count <= 0)
                {
                    if (blnShowMsg)
                    {
                        MessageBox.Show(MyClass.PblFunction.ReadTextFromLanguage("30239"));   //"No record found!"
                    }
                    
                }

            }
            catch (Exception ex)
            {
                // Any failure, such as a number that cannot be parsed or a database error, shows
                // its message and leaves in the grid whatever rows were added so far.
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (dr != null)
                {
                    if (!dr.IsClosed)
                    {
                        dr.Close();
                    }
                    dr = null;
                }

                MyClass.MysqlClass.CloseCnn();
            }

        }


        private void ShowGrid()
        {
            // The show-goods box switches between two views. Unchecked hides the goods columns and
            // binds the grid to a header-only copy; checked re-shows them and binds the full
            // collection. Columns 17 and 19 are not touched, so they stay visible in both views.
            try
            {
                // grd is still null if this runs during InitializeComponent before the grid field
                // is assigned, for example when a checkbox event fires while the XAML loads.
                if (grd == null) { return; }

                int i;
                if (chkShowGoods.IsChecked == false)
                {
                    grd.Columns[6].Visibility = Visibility.Collapsed;   //Qnty
                    grd.Columns[7].Visibility = Visibility.Collapsed;   //Unit
                    grd.Columns[8].Visibility = Visibility.Collapsed;   //Unit price
                    grd.Columns[9].Visibility = Visibility.Collapsed;   //Goods category
                    grd.Columns[10].Visibility = Visibility.Collapsed;   //Brand
                    grd.Columns[11].Visibility = Visibility.Collapsed;   //UDF1
                    grd.Columns[12].Visibility = Visibility.Collapsed;   //UDF2
                    grd.Columns[13].Visibility = Visibility.Collapsed;   //UDF3
                    grd.Columns[14].Visibility = Visibility.Collapsed;   //UDF4
                    grd.Columns[15].Visibility = Visibility.Collapsed;   //UDF5
                    grd.Columns[16].Visibility = Visibility.Collapsed;   //Model
                    grd.Columns[18].Visibility = Visibility.Collapsed;   //Specification
                    grd.Columns[20].Visibility = Visibility.Collapsed;   //Gross profit rate

                    // The copy is rebuilt from scratch on each call, so it always reflects the
                    // latest load.
                    mcolGrossProfitWithoutGoods.Clear();
                    for (i = 0; i < mcolGrossProfit.Count; i++)
                    {
                        if (mcolGrossProfit[i].IsVoucherInfo == true)
                        {
                            mcolGrossProfitWithoutGoods.Add(mcolGrossProfit[i]);
                        }
                    }

                    grd.ItemsSource = mcolGrossProfitWithoutGoods;
                }
                else
                {
                    grd.Columns[6].Visibility = Visibility.Visible;   //Qnty
                    grd.Columns[7].Visibility = Visibility.Visible;   //Unit
                    grd.Columns[8].Visibility = Visibility.Visible;   //Unit price
                    grd.Columns[9].Visibility = Visibility.Visible;   //Goods category
                    grd.Columns[10].Visibility = Visibility.Visible;   //Brand
                    // UDF columns reappear only when enabled, so the columns UpdateUDFTitle
                    // collapsed stay hidden.
                    if (MyClass.Var.gSysParas.EnabledGoodsUDF1)
                    {
                        grd.Columns[11].Visibility = Visibility.Visible;   //UDF1
                    }
                    if (MyClass.Var.gSysParas.EnabledGoodsUDF2)
                    { 
                        grd.Columns[12].Visibility = Visibility.Visible;   //UDF2
                    }
                    if (MyClass.Var.gSysParas.EnabledGoodsUDF3)
                    { 
                        grd.Columns[13].Visibility = Visibility.Visible;   //UDF3
                    }
                    if (MyClass.Var.gSysParas.EnabledGoodsUDF4)
                    { 
                        grd.Columns[14].Visibility = Visibility.Visible;   //UDF4
                    }
                    if (MyClass.Var.gSysParas.EnabledGoodsUDF5)
                    { 
                        grd.Columns[15].Visibility = Visibility.Visible;   //UDF5
                    }
                    grd.Columns[16].Visibility = Visibility.Visible;   //Model
                    grd.Columns[18].Visibility = Visibility.Visible;   //Specification
                    grd.Columns[20].Visibility = Visibility.Visible;   //Gross profit rate
                    grd.ItemsSource = mcolGrossProfit;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void cboSales_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        private void txtKeywords_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Enter in the keyword box raises the search button's Click event, so a keyword
                // search runs the same handler, with its disabled button and wait cursor. Invoke
                // on the UI dispatcher runs the action synchronously.
                cboCustomer.Dispatcher.Invoke((Action)(() =>
                {
                    btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                }));
            }
        }

        private void cboCreatedBy_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        private void dateFrom_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {

        }


        /// <summary>
        /// For other module to refresh customer combobox.
        /// </summary>
        private void LoadCustomers()
        {
            try
            {
                MyClass.SysFunction.cboLoadCustomer(cboCustomer, false, false, true);
                // Clearing the flag after the reload means the next Loaded event skips the reload
                // until another module sets the flag again.
                MyClass.Var.NeedRefreshCustomer_GrossProfit = false;

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void uc_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded fires each time the control is loaded into the visual tree, so the customer
            // list is refreshed then, and only when the flag is set.
            try
            {
                //Check whether other module had update customer
                if (MyClass.Var.NeedRefreshCustomer_GrossProfit)
                {
                    LoadCustomers();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void chkShowGoods_Checked(object sender, RoutedEventArgs e)
        {
            // Both checkbox events call ShowGrid, which reads IsChecked itself to choose the view.
            ShowGrid();
        }

        private void chkShowGoods_Unchecked(object sender, RoutedEventArgs e)
        {
            ShowGrid();
        }

        private void grd_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Marking the event as handled stops the double-click from bubbling further, and
                // any previous tooltip is closed before a new one may open.
                e.Handled = true;
                MyClass.Var.SmallTooltip.IsOpen = false;

                DataGridCellInfo TheCurrentCell = grd.CurrentCell;
                if (TheCurrentCell.Column == null)
                {
                    return;
                }
                TheCurrentCell.Column.GetCellContent(TheCurrentCell.Item);

                // Only display positions 2 and 3 copy their text. The check uses DisplayIndex, so
                // it follows each column's current on-screen position. The cast requires a
                // TextBlock cell; any other content throws, and the catch reports it.
                if (TheCurrentCell.Column.DisplayIndex >= 2 && TheCurrentCell.Column.DisplayIndex <= 3)    //Voucher no or customer
                {
                    string strValue = ((TextBlock)TheCurrentCell.Column.GetCellContent(TheCurrentCell.Item)).Text;
                    if (strValue.Length > 0)
                    {
                        MyClass.SysFunction.CopyAndShowTooltip(strValue);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void grd_MouseLeave(object sender, MouseEventArgs e)
        {
            //Hide tool tip
            MyClass.Var.SmallTooltip.IsOpen = false;
        }

    }
}
