using seltalor.MyClass;
using MySql.Data.MySqlClient;
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace seltalor.Sale
{
    public partial class CustomerStatement : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector
    {
        private ObservableCollection<StatementClass> mcolStatement = new ObservableCollection<StatementClass>();
        private ObservableCollection<CustomerClass> mcolCustomers = new ObservableCollection<CustomerClass>();

        private int mintSN = 0;
        /// <summary>
        /// Customer and date range of the rows now in the list, used by export.
        /// </summary>
        private string mstrShownCustomerID;
        private string mstrShownCustomerName;
        private string mstrShownFromDate;
        private string mstrShownToDate;

        public CustomerStatement()
        {
            try
            {
                InitializeComponent();
                InitCtrls();

                LoadCustomers();

                UpdateUDFTitle();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally { }
        }
        private void UpdateUDFTitle()
        {
            try
            {
                int index = 9;
                if (Var.gSysParas.EnabledGoodsUDF1)
                {
                    this.grd.Columns[index].Visibility = System.Windows.Visibility.Visible;
                    this.grd.Columns[index].Header = Var.gSysParas.GoodsUDFName1;
                }
                else
                {
                    this.grd.Columns[index].Visibility = System.Windows.Visibility.Collapsed;
                }
                index += 1;
                if (Var.gSysParas.EnabledGoodsUDF2)
                {
                    this.grd.Columns[index].Visibility = System.Windows.Visibility.Visible;
                    this.grd.Columns[index].Header = Var.gSysParas.GoodsUDFName2;
                }
                else
                {
                    this.grd.Columns[index].Visibility = System.Windows.Visibility.Collapsed;
                }
                index += 1;
                if (Var.gSysParas.EnabledGoodsUDF3)
                {
                    this.grd.Columns[index].Visibility = System.Windows.Visibility.Visible;
                    this.grd.Columns[index].Header = Var.gSysParas.GoodsUDFName3;
                }
                else
                {
                    this.grd.Columns[index].Visibility = System.Windows.Visibility.Collapsed;
                }
                index += 1;
                if (Var.gSysParas.EnabledGoodsUDF4)
                {
                    this.grd.Columns[index].Visibility = System.Windows.Visibility.Visible;
                    this.grd.Columns[index].Header = Var.gSysParas.GoodsUDFName4;
                }
                else
                {
                    this.grd.Columns[index].Visibility = System.Windows.Visibility.Collapsed;
                }
                index += 1;
                if (Var.gSysParas.EnabledGoodsUDF5)
                {
                    this.grd.Columns[index].Visibility = System.Windows.Visibility.Visible;
                    this.grd.Columns[index].Header = Var.gSysParas.GoodsUDFName5;
                }
                else
                {
                    this.grd.Columns[index].Visibility = System.Windows.Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            finally { }
        }
        private void InitCtrls()
        {
            try
            {
                this.dateFrom.SelectedDate = DateTime.Now.AddDays(1 - DateTime.Now.Day).AddMonths(-1);
                this.dateTo.SelectedDate = DateTime.Now;

                this.mcolStatement.Clear();
                this.grd.ItemsSource = null;
                this.grd.ItemsSource = this.mcolStatement;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally { }
        }
        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.btnSearch.IsEnabled = false;
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

                LoadDataFromDB();

                return;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return;
            }
            finally
            {
                this.btnSearch.IsEnabled = true;
                Mouse.OverrideCursor = null;
            }
        }

        #region 客户 下拉框
        private void cboCustomer_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }
        private void cboCustomer_KeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                string strKeyWord = this.cboCustomer.Text.Trim();

                if (string.IsNullOrEmpty(strKeyWord))
                {
                    if (this.cboCustomer.Items.Count != this.mcolCustomers.Count)
                    {
                        this.cboCustomer.ItemsSource = null;
                        this.cboCustomer.ItemsSource = this.mcolCustomers;
                    }
                }
                else
                {
                    ObservableCollection<CustomerClass> oCol = new ObservableCollection<CustomerClass>();
                    oCol.Clear();

                    foreach (CustomerClass oRow in this.mcolCustomers)
                    {
                        if (oRow != null && oRow.customer_name != null)
                        {
                            if (oRow.customer_name.Contains(strKeyWord) || oRow.customer_name.Contains(strKeyWord.ToLower()) || oRow.customer_name.Contains(strKeyWord.ToUpper()))
                            {
                                oCol.Add(oRow);
                            }
                        }
                    }

                    this.cboCustomer.ItemsSource = null;
                    this.cboCustomer.ItemsSource = oCol;
                    this.cboCustomer.SelectedIndex = -1;
                    this.cboCustomer.IsDropDownOpen = true;

                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally { }
        }
        #endregion

        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.mcolStatement.Count <= 0)
                {
                    MessageBox.Show(PblFunction.ReadTextFromLanguage("30022"));
                    return;
                }
                else
                {
                    this.btnExport.IsEnabled = false;
                    Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

                    string strCustomerID = string.Empty;
                    string strCustomerName = this.mstrShownCustomerName;
                    strCustomerID = this.mstrShownCustomerID;
                    string strDateFrom = this.mstrShownFromDate;
                    string strDateTo = this.mstrShownToDate;

                    ExcelHelper.ExportCustomerStatement(this.mcolStatement, strCustomerID, strCustomerName, strDateFrom, strDateTo);

                    return;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return;
            }
            finally
            {
                this.btnExport.IsEnabled = true;
                Mouse.OverrideCursor = null;
            }
        }

        private void OpenTab(object sender, RoutedEventArgs e, int intMsgID)
        {
            MainWindow oMainWindow = (MainWindow)Window.GetWindow(this);

            oMainWindow.OpenTab(sender, e, intMsgID);
        }

        #region 载入数据
        private bool AddSalesBillInfo(StatementClass oVoucher, string strSalesBillID)
        {
            MySqlDataReader oReader = null;

            bool blnResult = false;

            try
            {
                string strSQL = "select *,(total_amount_after_discount-this_collection) as due_added from sb where sbid=@sbid";
                MySqlCommand myCommand = new MySqlCommand(strSQL, MysqlClass.Connection);
                myCommand.Parameters.AddWithValue("@sbid", strSalesBillID);

                oReader = myCommand.ExecuteReader();
                if (oReader.Read())
                {
                    this.mintSN += 1;
                    oVoucher.SN = this.mintSN.ToString();
                    oVoucher.VoucherNo = oReader["voucher_no"].ToString();
                    oVoucher.Amount = decimal.Round(decimal.Parse(oReader["total_amount_after_discount"].ToString()), Var.gSysParas.AmountDecimalPlaces).ToString();
                    oVoucher.ThisCollection = decimal.Round(decimal.Parse(oReader["this_collection"].ToString()), Var.gSysParas.AmountDecimalPlaces).ToString();
                    oVoucher.DueAdded = decimal.Round(decimal.Parse(oReader["due_added"].ToString()), Var.gSysParas.AmountDecimalPlaces).ToString();

                    this.mcolStatement.Add(oVoucher);

                    blnResult = true;
                }

                return blnResult;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (oReader != null)
                {
                    if (!oReader.IsClosed)
                    {
                        oReader.Close();
                    }
                    oReader = null;
                }
            }

            return blnResult;
        }
        private bool AddSalesBillDetail(string strVoucherTypeID, string strSalesBillID)
        {
            MySqlDataReader oReader = null;

            bool blnResult = false;

            try
            {
                string strSQL = "select goods.*, unit.unit_name,brand.brand_name,  goods.udf1 as goods_udf1,goods.udf2 as goods_udf2,goods.udf3 as goods_udf3,goods.udf4 as goods_udf4,goods.udf5 as goods_udf5, abs(stock_io.qty) qty_abs,stock_io.price_after_discount, stock_io.amount,stock_io.remark as bill_remark  from stock_io inner join goods on goods.goods_id=stock_io.goods_id  left join unit on unit.unit_id=stock_io.unit_id  left join brand on brand.brand_id =goods.brand_id   where stock_io.voucher_id=@voucher_id and stock_io.owner_id=@owner_id and stock_io.voucher_type_id=@voucher_type_id and stock_io.is_valid=1  order by stock_io.row_id asc";

                MySqlCommand myCommand = new MySqlCommand(strSQL, MysqlClass.Connection);
                myCommand.Parameters.AddWithValue("@voucher_id", strSalesBillID);
                myCommand.Parameters.AddWithValue("@owner_id", Var.gstrOwnerID);
                myCommand.Parameters.AddWithValue("@voucher_type_id", strVoucherTypeID);
                oReader = myCommand.ExecuteReader();

                while (oReader.Read())
                {
                    StatementClass oVoucher = new StatementClass();

                    oVoucher.GoodsCode = oReader["goods_code"].ToString();
                    oVoucher.BrandName = oReader["brand_name"].ToString();
                    oVoucher.GoodsName = oReader["goods_name"].ToString();
                    oVoucher.Model = oReader["model"].ToString();
                    oVoucher.Spec = oReader["spec"].ToString();
                    oVoucher.Remark = oReader["bill_remark"].ToString();

                    if ((!(oReader["goods_udf1"] is DBNull)))
                    {
                        oVoucher.UDF1 = oReader["goods_udf1"].ToString();
                    }
                    if (!(oReader["goods_udf2"] is DBNull))
                    {
                        oVoucher.UDF2 = oReader["goods_udf2"].ToString();
                    }
                    if (!(oReader["goods_udf3"] is DBNull))
                    {
                        oVoucher.UDF3 = oReader["goods_udf3"].ToString();
                    }
                    if (!(oReader["goods_udf4"] is DBNull))
                    {
                        oVoucher.UDF4 = oReader["goods_udf4"].ToString();
                    }
                    if (!(oReader["goods_udf5"] is DBNull))
                    {
                        oVoucher.UDF5 = oReader["goods_udf5"].ToString();
                    }
                    oVoucher.UnitName = oReader["unit_name"].ToString();
                    oVoucher.Qty = decimal.Round(decimal.Parse(oReader["qty_abs"].ToString()), Var.gSysParas.QtyDecimalPlaces).ToString();
                    if (int.Parse(strVoucherTypeID) == 4)
                    {
                        oVoucher.Qty = "-" + oVoucher.Qty;
                    }

                    oVoucher.UnitPrice = decimal.Round(decimal.Parse(oReader["price_after_discount"].ToString()), Var.gSysParas.PriceDecimalPlaces).ToString();
                    oVoucher.Amount = decimal.Round(decimal.Parse(oReader["amount"].ToString()), Var.gSysParas.AmountDecimalPlaces).ToString();

                    this.mcolStatement.Add(oVoucher);
                }
                blnResult = true;

                return blnResult;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (oReader != null)
                {
                    if (!oReader.IsClosed)
                    {
                        oReader.Close();
                    }
                    oReader = null;
                }
            }

            return blnResult;
        }
        private bool AddReceipt(StatementClass oVoucher, string strReceiptID)
        {
            MySqlDataReader oReader = null;

            bool blnResult = false;

            try
            {
                string strSQL = "select * from receipt where receipt_id=@receipt_id";
                MySqlCommand myCommand = new MySqlCommand(strSQL, MysqlClass.Connection);
                myCommand.Parameters.AddWithValue("@receipt_id", strReceiptID);

                oReader = myCommand.ExecuteReader();
                if (oReader.Read())
                {
                    this.mintSN += 1;
                    oVoucher.SN = this.mintSN.ToString();
                    oVoucher.VoucherNo = oReader["voucher_no"].ToString();
                    oVoucher.Amount = decimal.Round(decimal.Parse("0.000000"), Var.gSysParas.AmountDecimalPlaces).ToString();//没有单价和金额
                    oVoucher.ThisCollection = decimal.Round(decimal.Parse(oReader["total_amount"].ToString()), Var.gSysParas.AmountDecimalPlaces).ToString();
                    oVoucher.DueAdded = "-" + decimal.Round(decimal.Parse(oReader["total_amount"].ToString()), Var.gSysParas.AmountDecimalPlaces).ToString();

                    this.mcolStatement.Add(oVoucher);

                    blnResult = true;
                }

                return blnResult;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (oReader != null)
                {
                    if (!oReader.IsClosed)
                    {
                        oReader.Close();
                    }
                    oReader = null;
                }
            }

            return blnResult;
        }
        #endregion

        #region 刷新合计数
        private void UpdateTotalAmount()
        {
            int intRow = 0;

            decimal decTotalAmount = 0.0m;
            decimal decTotalDue = 0.0m;

            try
            {
                for (intRow = 0; intRow < this.mcolStatement.Count; intRow++)
                {
                    if (this.mcolStatement[intRow].Amount != null && this.mcolStatement[intRow].VoucherDate != null)
                    {
                        decTotalAmount += decimal.Round(decimal.Parse(this.mcolStatement[intRow].Amount), Var.gSysParas.AmountDecimalPlaces);
                    }
                    if (this.mcolStatement[intRow].DueAdded != null)
                    {
                        decTotalDue += decimal.Round(decimal.Parse(this.mcolStatement[intRow].DueAdded), Var.gSysParas.AmountDecimalPlaces);
                    }
                }

                this.txtTotalAmount.Text = decTotalAmount.ToString();
                this.txtTotalDue.Text = decTotalDue.ToString();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally { }
        }
        #endregion

        private void LoadDataFromDB()
        {
            int intRow;
            string strSQL;

            string strVoucherID, strVoucherDate;
            string strVoucherTypeID;
            int intVoucherTypeID;
            string strVoucherTypeName;

            DataTable oTable = null;
            MySqlDataReader oReader = null;

            string strDateFrom = null;
            string strDateTo = null;

            try
            {
                this.mintSN = 0;

                string strCustomerID = string.Empty;
                if (this.cboCustomer.SelectedValue == null || this.cboCustomer.SelectedValue.ToString().Length <= 0)
                {
                    MessageBox.Show(PblFunction.ReadTextFromLanguage("30034"));
                    return;
                }
                else
                {
                    strCustomerID = this.cboCustomer.SelectedValue.ToString();
                }

                if (this.dateFrom.SelectedDate != null && this.dateTo.SelectedDate != null)
                {
                    if (this.dateFrom.SelectedDate > this.dateTo.SelectedDate)
                    {
                        MessageBox.Show(PblFunction.ReadTextFromLanguage("30023"));
                        return;
                    }
                }

                if (this.dateFrom.SelectedDate != null)
                {
                    strDateFrom = PblFunction.FormatDate((DateTime)(this.dateFrom.SelectedDate));
                }
                if (this.dateTo.SelectedDate != null)
                {
                    strDateTo = PblFunction.FormatDate((DateTime)(this.dateTo.SelectedDate));
                }
                MysqlClass.CloseCnn();

                if (this.chkShowInitialData.IsChecked == true)
                {
                    if (this.dateFrom.SelectedDate == null)
                    {
                        MessageBox.Show(PblFunction.ReadTextFromLanguage("30237"));
                        return;
                    }
                    this.mcolStatement.Clear();
                    string initBalance = CustomerClass.GetStatementInitialBalance(strCustomerID, strDateFrom);
                    StatementClass oVoucher = new StatementClass();
                    mintSN += 1;
                    oVoucher.SN = this.mintSN.ToString();
                    oVoucher.DueAdded = decimal.Round(decimal.Parse(initBalance), Var.gSysParas.AmountDecimalPlaces).ToString();
                    oVoucher.VoucherDate = strDateFrom;
                    oVoucher.VoucherTypeID = "1";
                    oVoucher.VoucherTypeName = PblFunction.ReadTextFromLanguage("10545"); ;
                    this.mcolStatement.Add(oVoucher);
                }
                else
                {
                    this.mcolStatement.Clear();
                }
                this.mstrShownCustomerID = strCustomerID;
                this.mstrShownCustomerName = this.cboCustomer.Text;
                this.mstrShownFromDate = strDateFrom;
                this.mstrShownToDate = strDateTo;
                strSQL = "select * ,DATE_FORMAT(voucher_date,'%Y-%m-%d') as voucher_date_new  " +
                         "from  money_io " +
                         "  where owner_id=" + Var.gstrOwnerID + " and customer_supplier_id=" + strCustomerID + " and is_valid=1  " +
                         "and voucher_type_id in " + CustomerClass.GetAllVoucherTypeForCustomerStatement();
                if (this.dateFrom.SelectedDate != null)
                {
                    strSQL = strSQL + " and voucher_date>=" + PblFunction.SngQuote(strDateFrom);
                }
                if (this.dateTo.SelectedDate != null)
                {
                    strSQL = strSQL + " and voucher_date<=" + PblFunction.SngQuote(strDateTo);
                }
                strSQL += " order by voucher_date asc ";

                oTable = MysqlClass.GetDataTable(strSQL);

                for (intRow = 0; intRow < oTable.Rows.Count; intRow++)
                {
                    StatementClass oVoucher = new StatementClass();

                    strVoucherID = oTable.Rows[intRow]["voucher_id"].ToString();
                    strVoucherDate = oTable.Rows[intRow]["voucher_date_new"].ToString();
                    strVoucherTypeID = oTable.Rows[intRow]["voucher_type_id"].ToString();
                    intVoucherTypeID = int.Parse(strVoucherTypeID);

                    oVoucher.VoucherDate = strVoucherDate;

                    if (intVoucherTypeID == 3 || intVoucherTypeID == 4)
                    {
                        if (intVoucherTypeID == 3)
                        {
                            strVoucherTypeName = PblFunction.ReadTextFromLanguage("20414");
                        }
                        else
                        {
                            strVoucherTypeName = PblFunction.ReadTextFromLanguage("20416");
                        }
                        oVoucher.VoucherTypeName = strVoucherTypeName;

                        if (!AddSalesBillInfo(oVoucher, strVoucherID))
                        {
                            return;
                        }

                        if (!AddSalesBillDetail(strVoucherTypeID, strVoucherID))
                        {
                            return;
                        }
                    }
                    else if (intVoucherTypeID == 20)
                    {
                        strVoucherTypeName = PblFunction.ReadTextFromLanguage("20700");
                        oVoucher.VoucherTypeName = strVoucherTypeName;

                        AddReceipt(oVoucher, strVoucherID);
                    }
                    else if (intVoucherTypeID == 23)
                    {
                        if (decimal.Parse(oTable.Rows[intRow]["paid"].ToString()) != 0)
                        {
                            strVoucherTypeName = PblFunction.ReadTextFromLanguage("10546");
                            oVoucher.VoucherTypeName = strVoucherTypeName;
                            this.mintSN += 1;
                            oVoucher.SN = this.mintSN.ToString();
                            strSQL = "select voucher_no from so where soid=" + strVoucherID;
                            oVoucher.VoucherNo = MysqlClass.GetOneFieldValue(strSQL);
                            oVoucher.Amount = null;
                            oVoucher.ThisPayment = Math.Abs(decimal.Round(decimal.Parse(oTable.Rows[intRow]["paid"].ToString()), Var.gSysParas.AmountDecimalPlaces)).ToString();
                            oVoucher.DueAdded = decimal.Round(decimal.Parse(oTable.Rows[intRow]["due_added"].ToString()), Var.gSysParas.AmountDecimalPlaces).ToString();

                            this.mcolStatement.Add(oVoucher);
                        }
                    }
                    else
                    {
                        System.Windows.MessageBox.Show(PblFunction.ReadTextFromLanguage("30238") + "\nID:" + strVoucherTypeID);
                        return;
                    }
                }

                UpdateTotalAmount();

                this.grd.ItemsSource = this.mcolStatement;

                if (this.mcolStatement.Count <= 0)
                {
                    MessageBox.Show(PblFunction.ReadTextFromLanguage("30239"));
                }


            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return;
            }
            finally
            {
                if (oReader != null)
                {
                    if (!oReader.IsClosed)
                    {
                        oReader.Close();
                    }
                    oReader = null;
                }

                MysqlClass.CloseCnn();
            }
        }

        private void LoadCustomers()
        {
            try
            {
                SysFunction.LoadCustomerToCol(this.mcolCustomers, this.cboCustomer, false, false, true);
                Var.NeedRefreshCustomer_CustomerStatement = false;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally { }
        }

        #region 控制界面随模块属性更新
        private void uc_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (Var.NeedRefreshCustomer_CustomerStatement)//客户下拉框更新
                {
                    LoadCustomers();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return;
            }
            finally { }

        }
        #endregion
    }
}
