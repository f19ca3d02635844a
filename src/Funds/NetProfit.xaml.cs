/*
 * Builds a net profit statement for a chosen date range and shows it in a grid, with the overall
 * total in a text box. LoadDataFromDB runs when the control is built and on each search. It
 * fetches sales vouchers with their detail rows through GrossProfitFunction and totals sales and
 * cost per voucher. It then appends rows for the stock count total and for expense and income per
 * category, numbering each row through the shared counter mintSN. Export hands the built rows, the
 * dates and the shown total to ExcelHelper, so it depends on an earlier load.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using System.Collections.ObjectModel;
using seltalor.MyClass;

namespace seltalor.Funds
{
    /// <summary>
    /// NetProfit.xaml 的交互逻辑
    /// </summary>
    public partial class NetProfit : UserControl
    {
        /// <summary>
        /// Serial number of the last row added to mcolNetProfit. It is reset to 0 at the start of
        /// each load and raised once per added row, so the SN column runs 1, 2, 3 and so on in
        /// display order.
        /// </summary>
        int mintSN = 0;
        /// <summary>
        /// Not readonly because LoadDataFromDB replaces it with the collection returned by
        /// GrossProfitFunction. That collection holds voucher header rows (IsVoucherInfo true)
        /// mixed with their detail rows.
        /// </summary>
        ObservableCollection<GrossProfitClass> mcolGrossProfit = new ObservableCollection<GrossProfitClass>();
        /// <summary>
        /// Readonly: the same instance is cleared and refilled on each load, and it is what the
        /// grid finally shows and what export writes.
        /// </summary>
        readonly ObservableCollection<NetProfitClass> mcolNetProfit = new ObservableCollection<NetProfitClass>();
        public NetProfit()
        {
            try
            {
                this.InitializeComponent();
                this.InitCtrls();

                // Any error is shown by LoadDataFromDB itself, so a failed database read still
                // leaves a usable, empty control.
                this.LoadDataFromDB(blnShowMsg: false);
            }
            catch (Exception Ex)
            {
                MessageBox.Show(Ex.Message);
            }
        }

        private void InitCtrls()
        {
            try
            {
                // Sets the start to the first day of the current month. On the 17th, for example,
                // AddDays(1 - 17) moves back 16 days to the 1st; the time of day is kept.
                dateFrom.SelectedDate = DateTime.Now.AddDays(1 - DateTime.Now.Day);
                this.dateTo.SelectedDate = Convert.ToDateTime(DateTime.Now);

                mcolGrossProfit.Clear();
                grd.ItemsSource = null;
                // The grid is first bound to the gross profit rows. LoadDataFromDB rebinds it to
                // mcolNetProfit once a load succeeds.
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
                // The button is disabled and a wait cursor is shown during the load. Both are
                // restored in finally, even when an error escapes.
                btnSearch.IsEnabled = false;
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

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
                // A prior load with no rows, or none at all, leaves mcolNetProfit empty. Exporting
                // then only shows message 30022.
                if (mcolNetProfit.Count <= 0)
                {
                    MessageBox.Show(PblFunction.ReadTextFromLanguage(strID: "30022"));
                    return;
                }

                btnExport.IsEnabled = false;
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

                // Both pickers must hold a date here. Reading .Value on an empty picker throws
                // InvalidOperationException, which the catch below shows as a message.
                String strDateFrom = PblFunction.FormatDate(oDT: dateFrom.SelectedDate.Value);
                String strDateTo = PblFunction.FormatDate(oDT: this.dateTo.SelectedDate.Value);

                // The total is taken from the text box as displayed, already formatted with group
                // separators, rather than recomputed.
                ExcelHelper.ExportNetProfit(colNetProfit: mcolNetProfit, strDateFrom: strDateFrom, strDateTo: strDateTo, strTotalNetProfit: txtTotalNetProfit.Text);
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
        /// Requires the control to sit inside a MainWindow. The cast fails on any other host, and
        /// GetWindow gives null when the control is not in a window. The message id is passed on
        /// with operation type -1 and no string parameters.
        /// </summary>
        private void OpenTab(object sender, RoutedEventArgs e, int intMsgID)
        {
            MainWindow win;
            win = (MainWindow)Window.GetWindow(dependencyObject: this);
            win.OpenTab(sender: sender, e: e, intHandlerMsgID: intMsgID, intOPType: -1, strPara1: null, strPara2: null, strPara3: null);
        }

        /// <summary>
        /// Appends one detail row to mcolGrossProfit for each valid stock movement of the given
        /// voucher whose voucher type is 3 or 4, in row_id order. Returns true only if the query
        /// and every row parse succeed. On error it shows the message and returns false, and rows
        /// added before the failure stay in the collection.
        /// </summary>
        private bool AddSalesBillDetail(String strVoucherID, String strVoucherDate)
        {
            MySql.Data.MySqlClient.MySqlDataReader reader = null;
            Boolean blnRet = false;

            try
            {
                MySql.Data.MySqlClient.MySqlCommand cmd = new MySql.Data.MySqlClient.MySqlCommand(cmdText: "select goods.*, unit.unit_name,brand.brand_name, goods_category.category_name, abs(stock_io.qty) qty_abs,stock_io.price_after_discount, stock_io.amount,stock_io.voucher_type_id  " +
                                                                            "from stock_io " +
                                                                            "inner join goods on goods.goods_id=stock_io.goods_id " +
                                                                            "left join unit on unit.unit_id=stock_io.unit_id " +
                                                                            "left join brand on brand.brand_id =goods.brand_id " +
                                                                            "left join goods_category on goods_category.category_id=goods.category_id " +
                                                                            "where stock_io.voucher_id=@voucher_id" +
                                                                            " and stock_io.owner_id=@owner_id" +
                                                                            " and (stock_io.voucher_type_id=" + 3.ToString() + " or stock_io.voucher_type_id=" + 4.ToString() + ")" +
                                                                            " and stock_io.is_valid=1 " +
                                                                            " order by stock_io.row_id asc"
                        , connection: MysqlClass.Connection);
                cmd.Parameters.AddWithValue("@voucher_id", strVoucherID);
                cmd.Parameters.AddWithValue("@owner_id", Var.gstrOwnerID);
                reader = cmd.ExecuteReader();

                while (reader.Read())
                {
                    GrossProfitClass addcls = new GrossProfitClass();
                    addcls.IsVoucherInfo = false;
                    addcls.VoucherID = strVoucherID;
                    addcls.VoucherDate2 = strVoucherDate;
                    addcls.Category = reader["category_name"].ToString();
                    addcls.GoodsID = reader["goods_id"].ToString();
                    addcls.GoodsCode = reader["goods_code"].ToString();
                    addcls.BrandName = reader["brand_name"].ToString();
                    addcls.GoodsName = reader["goods_name"].ToString();
                    addcls.Model = reader["model"].ToString();
                    addcls.Spec = reader["spec"].ToString();
                    addcls.UnitName = reader["unit_name"].ToString();
                    // The absolute quantity is rounded with decimal's default banker's rounding.
                    // With QtyDecimalPlaces 0, for example, 2.5 becomes 2 and 3.5 becomes 4.
                    addcls.Qty = Math.Round(decimal.Parse(s: reader["qty_abs"].ToString()), Var.gSysParas.QtyDecimalPlaces).ToString();
                    // Type 4 rows get a leading minus on the quantity text only; unit price and
                    // amount keep their stored sign.
                    if (int.Parse(s: reader["voucher_type_id"].ToString()) == 4)
                    {
                        addcls.Qty = "-" + addcls.Qty;
                    }
                    addcls.VoucherTypeID = reader["voucher_type_id"].ToString();
                    addcls.UnitPrice = Math.Round(decimal.Parse(s: reader["price_after_discount"].ToString()), Var.gSysParas.PriceDecimalPlaces).ToString();
                    addcls.Amount = Math.Round(decimal.Parse(s: reader["amount"].ToString()), Var.gSysParas.AmountDecimalPlaces).ToString();

                    this.mcolGrossProfit.Add(item: addcls);
                }

                // The reader is closed here and set to null. The finally block then skips it, and
                // closes it only if an exception left it open.
                if (reader != null)
                {
                    if (!reader.IsClosed) reader.Close();
                    reader = null;
                }

                blnRet = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(messageBoxText: ex.Message);
            }
            finally
            {
                if (reader != null)
                {
                    if (!reader.IsClosed) reader.Close();
                    reader = null;
                }
            }

            return blnRet;
        }

        /// <summary>
        /// Rebuilds both collections and the total from the database. The steps run in a fixed
        /// order: date checks, sales and cost, the four summary rows, stock count, expenses, then
        /// income. Each of these adds to mcolNetProfit and raises mintSN. Any exception is shown as
        /// a message, and the rows built up to that point stay in the collection.
        /// </summary>
        private void LoadDataFromDB(Boolean blnShowMsg = true)
        {
            MySql.Data.MySqlClient.MySqlDataReader reader = null;

            String strWhere;

            //Amount of Income
            decimal decAmount = 0;
            decimal decAmountInd = 0;

            //Amount of COGS
            decimal decCOGS = 0;
            decimal decCOGSInd = 0;

            decimal decGrossProfit = 0;

            decimal decGrossProfitRate = 0;

            decimal decTotalIncome = 0;
            decimal decTotalExpense = 0;

            decimal decTotalNetProfit = 0;

            Decimal decStatementsCost = 0;

            String strDateFrom = null;
            String strDateTo = null;


            try
            {
                //Clear Data
                this.mintSN = 0;

                if (dateFrom.SelectedDate != null)
                {
                    if (dateTo.SelectedDate != null)
                    {
                        // The range check applies only when both dates are set. A reversed range
                        // shows message 30023 and returns before anything is cleared, although
                        // finally still runs.
                        if (dateFrom.SelectedDate > dateTo.SelectedDate)
                        {
                            MessageBox.Show(messageBoxText: PblFunction.ReadTextFromLanguage(strID: "30023"));
                            return;
                        }
                    }
                }

                if (dateFrom.SelectedDate != null)
                {
                    strDateFrom = PblFunction.FormatDate(oDT: dateFrom.SelectedDate.Value);
                }

                if (dateTo.SelectedDate != null)
                {
                    strDateTo = PblFunction.FormatDate(oDT: this.dateTo.SelectedDate.Value);
                }

                //进销情况
                MysqlClass.CloseCnn();
                this.mcolGrossProfit.Clear();
                this.mcolNetProfit.Clear();

                // Each fragment starts with " and " and refers to the alias sb. With neither date
                // set the string stays empty, and the sales query gets no date bounds.
                strWhere = "";
                if (dateFrom.SelectedDate != null)
                {
                    strWhere += " and sb.voucher_date>=" + PblFunction.SngQuote(str: strDateFrom);
                }
                if (this.dateTo.SelectedDate != null)
                {
                    strWhere += " and sb.voucher_date<=" + PblFunction.SngQuote(str: strDateTo);
                }

                //Add the Voucher Info and the related Sales Bill Detail
                this.mcolGrossProfit = GrossProfitFunction.LoadDataFromDB(strWhere: strWhere);

                decAmount = 0;
                decCOGS = 0;
                // Only header rows are used for totals. Each header's amount is its sales amount,
                // and its cost is the sum of the CostAmount of every detail row carrying the same
                // VoucherID. The inner loop scans the whole list once per header.
                for (int i = 0; i < this.mcolGrossProfit.Count; i++)
                {
                    if (this.mcolGrossProfit[index: i].IsVoucherInfo)
                    {
                        String strVoucherID = this.mcolGrossProfit[index: i].VoucherID;

                        decCOGSInd = 0;
                        //calculate the Cost of Goods Sold for that specified bill
                        for (int j = 0; j < this.mcolGrossProfit.Count; j++)
                        {
                            if ((!this.mcolGrossProfit[index: j].IsVoucherInfo) && (strVoucherID.Equals(value: this.mcolGrossProfit[index: j].VoucherID)))
                            {
                                decCOGSInd += decimal.Parse(s: this.mcolGrossProfit[index: j].CostAmount);
                            }
                        }

                        decAmountInd = decimal.Parse(s: this.mcolGrossProfit[index: i].Amount);

                        // The voucher cost is rounded before the subtraction. Both the voucher's
                        // gross profit and the running cost total therefore use the rounded value.
                        decCOGSInd = Math.Round(decCOGSInd, Var.gSysParas.AmountDecimalPlaces);

                        decGrossProfit = decAmountInd - decCOGSInd;

                        this.mcolGrossProfit[index: i].CostAmount = decCOGSInd.ToString();
                        this.mcolGrossProfit[index: i].GrossProfit = decGrossProfit.ToString();

                        // A zero sales amount would divide by zero, so the rate is set to 0.00 and
                        // shown as "0.00%".
                        if (decAmountInd == 0)
                        {
                            decGrossProfitRate = decimal.Parse(s: "0.00");
                        }
                        else
                        {
                            // For example, an amount of 200 and a cost of 150 give a profit of 50
                            // and a rate of (50 / 200) * 100 = 25, shown with a trailing percent
                            // sign.
                            decGrossProfitRate = Math.Round(((decGrossProfit / decAmountInd) * 100), 2);
                        }
                        this.mcolGrossProfit[index: i].GrossProfitRate = decGrossProfitRate.ToString() + "%";

                        decAmount += decAmountInd;
                        decCOGS += decCOGSInd;
                    }
                }

                // Four fixed rows come first: a heading with a blank amount (10610), sales
                // (10611), cost of goods sold (10612) and their difference (10613). The two detail
                // rows are indented by eight spaces.
                for (int i = 1; i <= 4; i++)
                {
                    NetProfitClass addcls = new NetProfitClass();

                    this.mintSN += 1;

                    addcls.SN = this.mintSN.ToString();

                    switch (i)
                    {
                        case 1:
                            addcls.Desc = PblFunction.ReadTextFromLanguage(strID: "10610");
                            addcls.Amount = "";
                            break;
                        case 2:
                            addcls.Desc = "        " + PblFunction.ReadTextFromLanguage(strID: "10611");
                            // N format with AmountDecimalPlaces adds group separators. With 2
                            // places, 1234.5 becomes "1,234.50" under a culture that uses commas.
                            addcls.Amount = string.Format("{0:N" + Var.gSysParas.AmountDecimalPlaces.ToString() + "}", decAmount);
                            break;
                        case 3:
                            addcls.Desc = "        " + PblFunction.ReadTextFromLanguage(strID: "10612");
                            addcls.Amount = string.Format("{0:N" + Var.gSysParas.AmountDecimalPlaces.ToString() + "}", decCOGS);
                            break;
                        case 4:
                            addcls.Desc = PblFunction.ReadTextFromLanguage(strID: "10613");
                            addcls.Amount = string.Format("{0:N" + Var.gSysParas.AmountDecimalPlaces.ToString() + "}", decAmount - decCOGS);
                            break;
                    }

                    this.mcolNetProfit.Add(item: addcls);
                }

                decStatementsCost = 0;

                //Read Total SS Amount & Add the Statements to output   
                NetProfitClass addcls0 = new NetProfitClass();
                this.mintSN += 1;
                addcls0.SN = this.mintSN.ToString();
                addcls0.Desc = PblFunction.ReadTextFromLanguage(strID: "10614");

                String strSSCost;
                // Like the sales filter, the stock-count, expense and income filters skip the bound
                // of an empty picker.
                strSSCost = MysqlClass.GetOneFieldValue(strSql:
                    "select sum(total_amount) as sum_amount " +
                            " from stock_count " +
                            " where owner_id=" + Var.gstrOwnerID +
                            (strDateFrom == null ? "" : " and DATE_FORMAT(voucher_date,'%Y-%m-%d')>=" + PblFunction.SngQuote(str: strDateFrom)) +
                            (strDateTo == null ? "" : " and DATE_FORMAT(voucher_date,'%Y-%m-%d')<=" + PblFunction.SngQuote(str: strDateTo)));
                // A null or empty result leaves the stock count total at 0. This covers a range
                // with no stock count rows, where SUM yields NULL.
                if (strSSCost != null)
                {
                    if (strSSCost.Length > 0)
                    {
                        decStatementsCost = decimal.Parse(s: strSSCost);
                    }
                }

                addcls0.Amount = string.Format("{0:N" + Var.gSysParas.AmountDecimalPlaces.ToString() + "}", decStatementsCost);
                this.mcolNetProfit.Add(item: addcls0);

                //Add Tital Amount about Expense related Voucher and some detail
                decTotalExpense = 0;
                NetProfitClass addcls2 = new NetProfitClass();
                this.mintSN += 1;
                addcls2.SN = this.mintSN.ToString();
                addcls2.Desc = PblFunction.ReadTextFromLanguage(strID: "20706");
                // Heading rows have a null amount so the grid leaves that cell blank. The
                // per-category rows that follow are indented under it.
                addcls2.Amount = null;
                this.mcolNetProfit.Add(item: addcls2);

                // Sums paid per expense category for money_io rows of voucher type 24 and this
                // owner, within the date bounds that are set. There is one result row per category
                // id, ordered by that id.
                reader = new MySql.Data.MySqlClient.MySqlCommand(cmdText: "select distinct expense_category.category_name,sum(paid) as total_paid " +
                                                        " from money_io " +
                                                        " inner join expense_category on expense_category.category_id =money_io.income_expense_category_id " +
                                                        " where money_io.voucher_type_id=" + 24.ToString() +
                                                        " and money_io.owner_id=" + Var.gstrOwnerID +
                                                        (strDateFrom == null ? "" : " and money_io.voucher_date>=" + PblFunction.SngQuote(str: strDateFrom)) +
                                                        (strDateTo == null ? "" : " and money_io.voucher_date<=" + PblFunction.SngQuote(str: strDateTo)) +
                                                        " group by money_io.income_expense_category_id " +
                                                        " order by expense_category.category_id"
                    , connection: MysqlClass.Connection).ExecuteReader();

                while (reader.Read())
                {
                    NetProfitClass addcls = new NetProfitClass();

                    this.mintSN += 1;

                    addcls.SN = this.mintSN.ToString();

                    addcls.Desc = "        " + reader["category_name"].ToString();

                    addcls.Amount = string.Format("{0:N" + Var.gSysParas.AmountDecimalPlaces.ToString() + "}", decimal.Parse(s: reader["total_paid"].ToString()));

                    this.mcolNetProfit.Add(item: addcls);

                    // Each category's paid sum is added to the expense total unrounded, while its
                    // row shows the formatted value.
                    decTotalExpense += decimal.Parse(s: reader["total_paid"].ToString());
                }

                // This reader must be closed before the next ExecuteReader runs on the same
                // connection, because a MySQL connection allows only one open reader at a time.
                if (reader != null)
                {
                    if (!reader.IsClosed) reader.Close();
                    reader = null;
                }



                decTotalIncome = 0;
                NetProfitClass addcls1 = new NetProfitClass();
                this.mintSN += 1;
                addcls1.SN = this.mintSN.ToString();
                addcls1.Desc = PblFunction.ReadTextFromLanguage(strID: "20704");
                addcls1.Amount = null;
                this.mcolNetProfit.Add(item: addcls1);

                // Built like the expense query, but for voucher type 25, joined to income
                // categories.
                reader = new MySql.Data.MySqlClient.MySqlCommand(cmdText: "select distinct income_category.category_name,sum(paid) as total_paid " +
                                                        " from money_io " +
                                                        " inner join income_category on income_category.category_id =money_io.income_expense_category_id " +
                                                        " where money_io.voucher_type_id=" + 25.ToString() +
                                                        " and money_io.owner_id=" + Var.gstrOwnerID +
                                                        (strDateFrom == null ? "" : " and money_io.voucher_date>=" + PblFunction.SngQuote(str: strDateFrom)) +
                                                        (strDateTo == null ? "" : " and money_io.voucher_date<=" + PblFunction.SngQuote(str: strDateTo)) +
                                                        " group by money_io.income_expense_category_id " +
                                                        " order by income_category.category_id"
                    , connection: MysqlClass.Connection).ExecuteReader();

                while (reader.Read())
                {
                    NetProfitClass addcls = new NetProfitClass();

                    this.mintSN += 1;

                    addcls.SN = this.mintSN.ToString();

                    addcls.Desc = "        " + reader["category_name"].ToString();

                    addcls.Amount = string.Format("{0:N" + Var.gSysParas.AmountDecimalPlaces.ToString() + "}", decimal.Parse(s: reader["total_paid"].ToString()));

                    this.mcolNetProfit.Add(item: addcls);

                    decTotalIncome += decimal.Parse(s: reader["total_paid"].ToString());
                }

                if (reader != null)
                {
                    if (!reader.IsClosed) reader.Close();
                    reader = null;
                }

               
                //Read Total Net Profit
                decTotalNetProfit = decAmount - decCOGS + decStatementsCost + decTotalIncome - decTotalExpense;

                txtTotalNetProfit.Text = string.Format("{0:N" + Var.gSysParas.AmountDecimalPlaces.ToString() + "}", decTotalNetProfit);

                // The grid is switched to the net profit rows only after every query has
                // succeeded.
                grd.ItemsSource = mcolNetProfit;
            }
            catch (Exception ex)
            {
                MessageBox.Show(messageBoxText: ex.Message);
            }
            finally
            {
                // Closes a reader left open by an exception, so the next search starts with no
                // open reader.
                if (reader != null)
                {
                    if (!reader.IsClosed) reader.Close();
                    reader = null;
                }
                MysqlClass.CloseCnn();
            }
        }

        private void uc_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void dateFrom_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {

        }

    }
}
