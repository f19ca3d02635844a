/*
 * Shows a stock movement ledger for one goods item: an opening-balance row, then each valid
 * stock_io entry in a date range, with a running balance in small units and, when double units
 * apply, a big-unit rendering. A caller passes the goods id and end date to ReceiveData.
 * ReceiveData loads the goods header and unit state, sets big-unit column visibility, then runs
 * RefreshData; the search button reruns RefreshData with the current filters. RefreshData clears
 * the shared row collection, adds the opening row through LoadInitialData, and hands each stock_io
 * row to a per-voucher-type Add method that looks up the voucher header and appends the row.
 * UpdateBalance then walks the collection in order to fill running balances and the total. Every
 * query runs on MyClass.MysqlClass.Connection, and each reader is closed in a finally block before
 * the next query.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MySql.Data.MySqlClient;

namespace seltalor.Warehouse
{
    /// <summary>
    /// Interaction logic for InventoryDetailReport.xaml
    /// </summary>
    public partial class InventoryDetailReport : UserControl
    {
        /// <summary>
        /// Running row number for the ledger. RefreshData resets it to 0, and it is incremented
        /// only when a row is actually appended (the opening row or a found voucher), so numbers
        /// stay contiguous.
        /// </summary>
        private int mintSN = 0;
        /// <summary>
        /// Rows bound to the grid. RefreshData clears and refills it, and UpdateBalance depends on
        /// the order: opening row first, then vouchers by date and row id.
        /// </summary>
        private ObservableCollection<MyClass.InventoryIOClass> mcolIO = new ObservableCollection<MyClass.InventoryIOClass>();
        /// <summary>
        /// Goods whose ledger is shown. It stays null until ReceiveData runs, and every ledger
        /// query filters on it.
        /// </summary>
        private string mstrGoodsID = null;
        /// <summary>
        /// Small-unit id and name are read from the goods record by LoadGoodsInfo and copied onto
        /// every row.
        /// </summary>
        private string mstrSmallUnitID = null;
        private string mstrSmallUnitName = null;
        /// <summary>
        /// Big-unit id and name are set only when double units apply; otherwise they are null.
        /// </summary>
        private string mstrBigUnitID = null;
        private string mstrBigUnitName = null;
        /// <summary>
        /// True only when both the goods record and the system parameters enable double units. It
        /// gates the big-unit columns and every big-unit conversion.
        /// </summary>
        private bool mblnEnabledDoubleUnits = false;
        /// <summary>
        /// Small units per big unit, rounded to the configured decimal places. It is 0 when double
        /// units are off.
        /// </summary>
        private decimal mdecConvertionRate = new decimal();
        
        /// <summary>
        /// Any failure in InitCtrls is shown in a message box rather than thrown, so the control is
        /// still created.
        /// </summary>
        public InventoryDetailReport()
        {
            try
            {
                InitializeComponent();
                InitCtrls();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Copies the double-clicked cell's text and shows it in the shared small tooltip. Marking
        /// the event handled keeps it from routing further.
        /// </summary>
        private void grd_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                e.Handled = true;

                // Closes any tooltip left over from an earlier copy before a new one can be shown.
                MyClass.Var.SmallTooltip.IsOpen = false;

                DataGridCellInfo di = this.grd.CurrentCell;
                // With no current column there is nothing to copy.
                if (di.Column ==null)
                {
                    return;
                }
                //render cell into FrameworkElement
                di.Column.GetCellContent(di.Item);

                if (di.Column.DisplayIndex >= 0)
                {
                    // The cast assumes the cell shows a TextBlock; other content throws and ends
                    // in the catch. Empty text is skipped, so a blank cell copies nothing.
                    string strTemp = ((TextBlock)di.Column.GetCellContent(di.Item)).Text;
                    if (strTemp.Length >0)
                    {
                        MyClass.SysFunction.CopyAndShowTooltip(strTemp);
                    }
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Hides the copy tooltip once the pointer leaves the grid.
        /// </summary>
        private void grd_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            MyClass.Var.SmallTooltip.IsOpen = false;
        }

        /// <summary>
        /// Columns 9 to 11 are shown only when double units apply. The indices are positional, so
        /// they must follow any change to the grid's column order.
        /// </summary>
        private void SetVisible()
        {
            try
            {
                if (mblnEnabledDoubleUnits == true)//double units are enabled
                {
                    grd.Columns[9].Visibility = System.Windows.Visibility.Visible;
                    grd.Columns[10].Visibility = System.Windows.Visibility.Visible;
                    grd.Columns[11].Visibility = System.Windows.Visibility.Visible;
                }
                else
                {

                    grd.Columns[9].Visibility = System.Windows.Visibility.Collapsed;
                    grd.Columns[10].Visibility = System.Windows.Visibility.Collapsed;
                    grd.Columns[11].Visibility = System.Windows.Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Resets the ledger and sets default filters. No data is loaded until ReceiveData or the
        /// search button runs RefreshData.
        /// </summary>
        private void InitCtrls()
        {
            try
            {
                mcolIO.Clear();

                // RefreshData and LoadInitialData treat a selected warehouse id of 0 as no
                // warehouse filter.
                MyClass.WarehouseClass.cboLoadWarehouseWithTextAll(cboWarehouse);
                cboWarehouse.SelectedIndex = 0;

                // The start date is today shifted by the configured month count, then moved to the
                // first of that month: on the 17th, AddDays(1 - 17) subtracts 16 days.
                DateTime dtFrom = DateTime.Now.AddMonths(MyClass.Var.gSysParas.DefaultShowRecentMonthsForQuery);
                dateFrom.SelectedDate = dtFrom.AddDays(1 - dtFrom.Day);
                dateTo.SelectedDate = DateTime.Now;

                // Clearing ItemsSource first makes the grid rebind to the collection.
                grd.ItemsSource = null;
                grd.ItemsSource = mcolIO;
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// strDateTo must parse as a date; otherwise Convert.ToDateTime throws, the message box
        /// shows and nothing loads. LoadGoodsInfo must run first because it sets the unit state
        /// that SetVisible and RefreshData read.
        /// </summary>
        public void ReceiveData(string strGoodsID, string strDateTo)
        {
            try
            {
                mstrGoodsID = strGoodsID;
                // Same start-date rule as InitCtrls, but counted from the given end date instead
                // of today.
                DateTime dtFrom = Convert.ToDateTime(strDateTo).AddMonths(MyClass.Var.gSysParas.DefaultShowRecentMonthsForQuery);
                dateFrom.SelectedDate = dtFrom.AddDays(1 - dtFrom.Day);
                dateTo.SelectedDate = Convert.ToDateTime(strDateTo);

                LoadGoodsInfo(strGoodsID);
                SetVisible();


                RefreshData();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Fills the header text boxes and unit state from one goods row. If no row matches, the
        /// fields and unit state keep their previous values.
        /// </summary>
        private void LoadGoodsInfo(string strGoodsID)
        {
            string strGoodsName = "";
            MySqlDataReader reader = null;
            try
            {
                // Left joins keep the goods row even when its brand or unit rows are missing;
                // those columns then come back null.
                string strCommandText = "select goods.*, brand.brand_name, tblSmallUnit.unit_name as SmallUnitName, tblBigUnit.unit_name as BigUnitName " +
                                    " from goods " +
                                    " left join brand on brand.brand_id=goods.brand_id" +
                                    " left join unit as tblSmallUnit on tblSmallUnit.unit_id=goods.small_unit_id" +
                                    " left join unit as tblBigUnit on tblBigUnit.unit_id=goods.big_unit_id" +
                                  " where goods_id=@goods_id";
                MySqlCommand cmd = new MySqlCommand(strCommandText, MyClass.MysqlClass.Connection);
                cmd.Parameters.AddWithValue("@goods_id", strGoodsID);
                reader = cmd.ExecuteReader();
                if (reader.Read())
                {
                    txtGoodsCode.Text= reader["goods_code"].ToString();
                    // The display name joins brand, name, model and spec with spaces and skips
                    // null parts. With no brand the text starts with a space: name "Tea" and model
                    // "A1" give " Tea A1".
                    if (reader["brand_name"] != System.DBNull.Value)
                    {
                        strGoodsName = reader["brand_name"].ToString();
                    }
                    strGoodsName = strGoodsName + " " + reader["goods_name"].ToString();
                    if (reader["model"] != System.DBNull.Value)
                    {
                        strGoodsName = strGoodsName + " " + reader["model"].ToString();
                    }
                    if (reader["spec"] != System.DBNull.Value)
                    {
                        strGoodsName = strGoodsName + " " + reader["spec"].ToString();
                    }

                    txtGoodsInfo.Text= strGoodsName;

                    mstrSmallUnitID= reader["small_unit_id"].ToString();
                    mstrSmallUnitName = reader["SmallUnitName"].ToString();
                    txtSmallUnit.Text = mstrSmallUnitName;

                    // enabled_double_units must parse as an integer. Double units apply only when
                    // this goods flag is 1 and the global setting is on.
                    if (int.Parse(reader["enabled_double_units"].ToString()) == 1 && MyClass.Var.gSysParas.EnabledDoubleUnits == true)//double units are enabled
                    {
                        mblnEnabledDoubleUnits = true;
                        mstrBigUnitID = reader["big_unit_id"].ToString();
                        mstrBigUnitName = reader["BigUnitName"].ToString();
                        // The conversion rate is rounded to ConversationRateDecimalPlaces, and
                        // GetQtyBigUnit divides by it.
                        mdecConvertionRate = Math.Round(decimal.Parse(reader["unit_conversion_rate"].ToString()), MyClass.Var.gSysParas.ConversationRateDecimalPlaces);
                    }
                    else
                    {
                        // Clearing the big-unit state stops an item without double units from
                        // inheriting the settings of the item shown before it.
                        mblnEnabledDoubleUnits = false;
                        mstrBigUnitID = null;
                        mstrBigUnitName = null;
                        mdecConvertionRate = 0;
                    }


                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            finally
            {
                // The reader is closed here so the shared connection is free for the next query.
                if (reader != null)
                {
                    if (!reader.IsClosed)
                    {
                        reader.Close();
                    }
                    reader = null;
                }
            }
        }

        /// <summary>
        /// Builds the opening-balance row. Its quantity is the sum of initial quantities plus the
        /// sum of valid movements dated before the start date.
        /// </summary>
        private bool LoadInitialData(string strGoodsID, string strWarehouseID, string strDateFrom)//加载期初数量
        {
            bool blnCancel = false;
            bool blnIsFiltered = false;
            try
            {
                string strCommandText = "select sum(initial_qty) as total_initial_qty from goods_initial " +
                           " where goods_id=@goods_id";
                // Warehouse id 0 adds no warehouse clause, so all warehouses are summed. A
                // non-numeric id throws from int.Parse.
                if (int.Parse(strWarehouseID) != 0)
                {
                    blnIsFiltered = true;
                    strCommandText = strCommandText + " and warehouse_id=@warehouse_id";
                }

                MySqlCommand cmdInitial = new MySqlCommand(strCommandText, MyClass.MysqlClass.Connection);
                cmdInitial.Parameters.AddWithValue("@goods_id", strGoodsID);
                if (blnIsFiltered == true)
                {
                    cmdInitial.Parameters.AddWithValue("@warehouse_id", strWarehouseID);
                }
                // SUM over no matching rows returns NULL, which GetScalarText turns into null and
                // this method treats as 0.
                string strTotalInitialQty = GetScalarText(cmdInitial);
                if (strTotalInitialQty == null || strTotalInitialQty.Length <=0)
                {
                    strTotalInitialQty = "0";
                }

                //查询出入库的合计
                strCommandText = "select sum(qty_small_unit) from stock_io ";
                strCommandText = strCommandText + " where goods_id=@goods_id and is_valid=1";
                if (blnIsFiltered == true)
                {
                    strCommandText = strCommandText + " and warehouse_id=@warehouse_id";
                }
                // Strictly before the start date, while RefreshData's list includes the start
                // date. Each movement is therefore counted once, either here or as a listed row.
                strCommandText = strCommandText + " and voucher_date<@date_from";

                MySqlCommand cmdIO = new MySqlCommand(strCommandText, MyClass.MysqlClass.Connection);
                cmdIO.Parameters.AddWithValue("@goods_id", strGoodsID);
                if (blnIsFiltered == true)
                {
                    cmdIO.Parameters.AddWithValue("@warehouse_id", strWarehouseID);
                }
                cmdIO.Parameters.AddWithValue("@date_from", strDateFrom);
                string strIO = GetScalarText(cmdIO);
                if (strIO == null || strIO.Length <= 0)
                {
                    strIO="0";
                }

                // Initial "50" plus earlier movements "-20" gives an opening quantity of 30,
                // rounded to QtyDecimalPlaces.
                decimal decQty = Math.Round(decimal.Parse(strTotalInitialQty) + decimal.Parse(strIO), MyClass.Var.gSysParas.QtyDecimalPlaces);

                // RefreshData resets the counter just before calling this method, so the opening
                // row takes SN 1.
                mintSN = mintSN + 1;
                MyClass.InventoryIOClass oVoucher = new MyClass.InventoryIOClass();
                oVoucher.SN = mintSN.ToString();
                // The date column holds a localized label rather than a date, and the type id is
                // fixed at 1.
                oVoucher.VoucherDate = MyClass.PblFunction.ReadTextFromLanguage("10616"); ;
                oVoucher.VoucherTypeID = 1.ToString();
                oVoucher.VoucherTypeName = null;
                oVoucher.VoucherNo = null;
                oVoucher.SmallUnitID = mstrSmallUnitID;
                oVoucher.SmallUnitName = mstrSmallUnitName;
                oVoucher.WarehouseID = strWarehouseID;
                oVoucher.WarehouseName = cboWarehouse.Text;

                // Added quantity and balance both start at the opening quantity. UpdateBalance
                // later recomputes the balance starting from this row.
                oVoucher.AddedQtySmallUnit = decQty.ToString();
                oVoucher.BalanceSmallUnit = decQty.ToString();

                if (MyClass.Var.gSysParas.EnabledDoubleUnits == true && mblnEnabledDoubleUnits == true)
                {
                    oVoucher.BigUnitID = mstrBigUnitID;
                    oVoucher.BigUnitName = mstrBigUnitName;
                    // Only the added quantity is converted here; UpdateBalance fills the big-unit
                    // balance.
                    oVoucher.AddedQtyBigUnit = GetQtyBigUnit(oVoucher.AddedQtySmallUnit, oVoucher.SmallUnitName, oVoucher.BigUnitName, mdecConvertionRate, true);
                }

                mcolIO.Add(oVoucher);

            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }

            return blnCancel;
        }

        /// <summary>
        /// Maps both "no result" (null) and SQL NULL (DBNull) to null, so callers check a single
        /// case.
        /// </summary>
        private string GetScalarText(MySqlCommand cmd)
        {
            object objValue = cmd.ExecuteScalar();
            if (objValue == null || objValue == System.DBNull.Value)
            {
                return null;
            }
            return objValue.ToString();
        }

        /// <summary>
        /// Looks up the sales header for a sale voucher. When found, it numbers the row, fills the
        /// voucher number and customer name, appends the row and returns true. Not found returns
        /// false, and RefreshData then stops processing. Because of the inner join, a sale whose
        /// customer row is missing also counts as not found.
        /// </summary>
        private bool AddSB(MyClass.InventoryIOClass oVoucher, string strSBID)//销售出库
        {
            bool blnIsFound = false;
            MySqlDataReader reader = null;

            try
            {
                string strCommandText = "select sb.*,customer_supplier.cs_name from sb inner join customer_supplier on sb.customer_id=customer_supplier.row_id "+
                                              " where sbid=@id";

                MySqlCommand cmd = new MySqlCommand(strCommandText, MyClass.MysqlClass.Connection);
                cmd.Parameters.AddWithValue("@id", strSBID);
                reader = cmd.ExecuteReader();
                if (reader.Read())
                {
                    mintSN = mintSN + 1;
                    oVoucher.SN = mintSN.ToString();
                    oVoucher.VoucherNo = reader["voucher_no"].ToString();
                    oVoucher.CustomerOrSupplier = reader["cs_name"].ToString();

                    mcolIO.Add(oVoucher);
                    blnIsFound = true;

                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            finally
            {
                if (reader != null)
                {
                    if (!reader.IsClosed)
                    {
                        reader.Close();
                    }
                    reader = null;
                }
            }

            return blnIsFound;
        }

        /// <summary>
        /// Same pattern as AddSB, for purchase headers: the counterpart is the supplier name,
        /// joined through supplier_id.
        /// </summary>
        private bool AddPI(MyClass.InventoryIOClass oVoucher, string strID)//采购入库
        {
            bool blnIsFound = false;
            MySqlDataReader reader = null;

            try
            {
                string strCommandText = "select pi.*,customer_supplier.cs_name from pi inner join customer_supplier on pi.supplier_id=customer_supplier.row_id " +
                                              " where piid=@id";

                MySqlCommand cmd = new MySqlCommand(strCommandText, MyClass.MysqlClass.Connection);
                cmd.Parameters.AddWithValue("@id", strID);
                reader = cmd.ExecuteReader();
                if (reader.Read())
                {
                    mintSN = mintSN + 1;
                    oVoucher.SN = mintSN.ToString();
                    oVoucher.VoucherNo = reader["voucher_no"].ToString();
                    oVoucher.CustomerOrSupplier = reader["cs_name"].ToString();

                    mcolIO.Add(oVoucher);
                    blnIsFound = true;

                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            finally
            {
                if (reader != null)
                {
                    if (!reader.IsClosed)
                    {
                        reader.Close();
                    }
                    reader = null;
                }
            }

            return blnIsFound;
        }

        /// <summary>
        /// Hands the current rows and header values to the export helper. An empty ledger shows a
        /// message and exports nothing.
        /// </summary>
        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            string strDateFrom = null;
            string strDateTo = null;
            string strWarehouseName = null;

            try
            {
                if (mcolIO.Count <= 0)
                {
                    System.Windows.MessageBox.Show(MyClass.PblFunction.ReadTextFromLanguage("30022"));
                    return;
                }

                // The button is disabled and the wait cursor shown during export. The finally
                // block restores both, which also runs after the empty-ledger return, where they
                // were never changed.
                this.btnExport.IsEnabled = false;
                Mouse.OverrideCursor = Cursors.Wait;

                // Warehouse name and dates are passed as null when nothing is selected.
                if (cboWarehouse.SelectedValue != null)
                {
                    strWarehouseName = cboWarehouse.Text.ToString();
                }

                if (dateFrom.SelectedDate.HasValue == true)
                {
                    strDateFrom = MyClass.PblFunction.FormatDate(dateFrom.SelectedDate.Value);
                }

                if (dateTo.SelectedDate.HasValue == true)
                {
                    strDateTo = MyClass.PblFunction.FormatDate(dateTo.SelectedDate.Value);
                }

                MyClass.ExcelHelper.ExportInventoryReportDetail(mcolIO,
                                                    txtGoodsCode.Text,
                                                    txtGoodsInfo.Text,
                                                    strWarehouseName,
                                                    strDateFrom,
                                                    strDateTo,
                                                    txtTotalQty.Text,
                                                    txtSmallUnit.Text);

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
        /// Rebuilds the ledger with the dates and warehouse currently selected.
        /// </summary>
        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            RefreshData();
        }

        private void uc_Loaded(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// This handler has no body, so a new start date takes effect only at the next search.
        /// </summary>
        private void dateFrom_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        /// <summary>
        /// For a transfer row, the counterpart column shows the other warehouse. An outgoing
        /// movement (blnIsWarehouseFrom) joins on warehouse_id_to to show the destination; an
        /// incoming one joins on warehouse_id_from to show the source.
        /// </summary>
        private bool AddGoodsTransfer(MyClass.InventoryIOClass oVoucher, string strID,bool blnIsWarehouseFrom)//调拨单
        {
            string strCommandText;
            bool blnIsFound = false;
            MySqlDataReader reader = null;

            try
            {

                if (blnIsWarehouseFrom == true)
                {
                    strCommandText = "select distinct goods_transfer.*,warehouse.warehouse_name  "+
                                               " from goods_transfer  inner join warehouse on warehouse.warehouse_id=goods_transfer.warehouse_id_to";
                }
                else
                {
                    strCommandText = "select distinct goods_transfer.*,warehouse.warehouse_name  "+
                                               " from goods_transfer  inner join warehouse on warehouse.warehouse_id=goods_transfer.warehouse_id_from";
                }

                strCommandText = strCommandText + " where goods_transfer.row_id=@id";

                MySqlCommand cmd = new MySqlCommand(strCommandText, MyClass.MysqlClass.Connection);
                cmd.Parameters.AddWithValue("@id", strID);
                reader = cmd.ExecuteReader();
                if (reader.Read())
                {
                    mintSN = mintSN + 1;
                    oVoucher.SN = mintSN.ToString();
                    oVoucher.VoucherNo = reader["voucher_no"].ToString();
                    oVoucher.CustomerOrSupplier = reader["warehouse_name"].ToString();
                    mcolIO.Add(oVoucher);
                    blnIsFound = true;

                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            finally
            {
                if (reader != null)
                {
                    if (!reader.IsClosed)
                    {
                        reader.Close();
                    }
                    reader = null;
                }
            }

            return blnIsFound;
        }

        /// <summary>
        /// Stock-count rows have no counterpart; only the voucher number is read. Because of the
        /// inner join, a count whose warehouse row is missing counts as not found.
        /// </summary>
        private bool AddStockCount(MyClass.InventoryIOClass oVoucher, string strID)//盘点单
        {
            bool blnIsFound = false;
            MySqlDataReader reader = null;

            try
            {
                string strCommandText = "select distinct stock_count.*,warehouse.warehouse_name  "+
                                               " from stock_count  inner join warehouse on warehouse.warehouse_id=stock_count.warehouse_id"+
                                               " where stock_count.row_id=@id";

                MySqlCommand cmd = new MySqlCommand(strCommandText, MyClass.MysqlClass.Connection);
                cmd.Parameters.AddWithValue("@id", strID);
                reader = cmd.ExecuteReader();
                if (reader.Read())
                {
                    mintSN = mintSN + 1;
                    oVoucher.SN = mintSN.ToString();
                    oVoucher.VoucherNo = reader["voucher_no"].ToString();
                    oVoucher.CustomerOrSupplier = null;
                    mcolIO.Add(oVoucher);
                    blnIsFound = true;

                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            finally
            {
                if (reader != null)
                {
                    if (!reader.IsClosed)
                    {
                        reader.Close();
                    }
                    reader = null;
                }
            }

            return blnIsFound;
        }

        /// <summary>
        /// The counterpart is the handling user's full name. The left join keeps the row when the
        /// user is missing; DBNull then gives empty text instead of "not found".
        /// </summary>
        private bool AddInternalStockIn(MyClass.InventoryIOClass oVoucher, string strID)//内部入库单
        {
            bool blnIsFound = false;
            MySqlDataReader reader = null;

            try
            {
                string strCommandText = "select distinct internal_stockin.*,user.fullname as handled_by_name "+
                                              " from internal_stockin left join user on user.user_id=internal_stockin.handled_by " +
                                              " where internal_stockin.row_id=@id";

                MySqlCommand cmd = new MySqlCommand(strCommandText, MyClass.MysqlClass.Connection);
                cmd.Parameters.AddWithValue("@id", strID);
                reader = cmd.ExecuteReader();
                if (reader.Read())
                {
                    mintSN = mintSN + 1;
                    oVoucher.SN = mintSN.ToString();
                    oVoucher.VoucherNo = reader["voucher_no"].ToString();
                    oVoucher.CustomerOrSupplier = reader["handled_by_name"].ToString(); ;
                    mcolIO.Add(oVoucher);
                    blnIsFound = true;

                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            finally
            {
                if (reader != null)
                {
                    if (!reader.IsClosed)
                    {
                        reader.Close();
                    }
                    reader = null;
                }
            }

            return blnIsFound;
        }

        /// <summary>
        /// Same pattern as AddInternalStockIn, for internal stock-out headers.
        /// </summary>
        private bool AddInternalStockOut(MyClass.InventoryIOClass oVoucher, string strID)
        {
            bool blnIsFound = false;
            MySqlDataReader reader = null;
            try
            {
                string strCommandText = "select distinct internal_stockout.*,user.fullname as handled_by_name "+
                                              " from internal_stockout  left join user on user.user_id=internal_stockout.handled_by " +
                                              " where internal_stockout.row_id=@id";

                MySqlCommand cmd = new MySqlCommand(strCommandText, MyClass.MysqlClass.Connection);
                cmd.Parameters.AddWithValue("@id", strID);
                reader = cmd.ExecuteReader();
                if (reader.Read())
                {
                    mintSN = mintSN + 1;
                    oVoucher.SN = mintSN.ToString();
                    oVoucher.VoucherNo = reader["voucher_no"].ToString();
                    oVoucher.CustomerOrSupplier = reader["handled_by_name"].ToString(); ;
                    mcolIO.Add(oVoucher);
                    blnIsFound = true;

                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            finally
            {
                if (reader != null)
                {
                    if (!reader.IsClosed)
                    {
                        reader.Close();
                    }
                    reader = null;
                }
            }

            return blnIsFound;
        }

        /// <summary>
        /// Splits a small-unit quantity into whole big units plus a small-unit remainder. With a
        /// rate of 12, "27" gives 2 and 3, shown as "2", the big unit name, "3", then the small
        /// unit name; "24" gives "2" followed by the big unit name when blnReturnWithUnit is true.
        /// A zero rate throws, the message shows and null is returned.
        /// </summary>
        private string GetQtyBigUnit(string strQtySmallUnit, string strSmallUnit, string strBigUnit, decimal decConvertionRate, bool blnReturnWithUnit)//返回大单位的数值，比如3箱3只
        {
            string strReturn = null;
            try
            {
                // The cast to int truncates toward zero, and decimal % takes the sign of the
                // dividend, so "-27" gives -2 and a remainder of -3.
                int intTemp = (int)(decimal.Parse(strQtySmallUnit) / decConvertionRate);
                decimal decRemainder = decimal.Parse(strQtySmallUnit) % decConvertionRate;
                if (decRemainder != 0)
                {
                    // When there is a remainder, both unit names are always appended, whatever
                    // blnReturnWithUnit says.
                    strReturn = intTemp.ToString() + strBigUnit + Math.Round(decRemainder, MyClass.Var.gSysParas.QtyDecimalPlaces) + strSmallUnit;
                }
                else
                {
                    strReturn = intTemp.ToString();
                    if (blnReturnWithUnit == true)
                    {
                        strReturn = strReturn + strBigUnit;
                    }
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            return strReturn;
        }

        /// <summary>
        /// Rebuilds the whole ledger: validates the dates, adds the opening row, adds one row per
        /// supported movement in the range, then computes balances.
        /// </summary>
        private void RefreshData()
        {
            MySqlDataReader reader = null;
            DataTable tblTemp = null;
            try
            {
                // Resets the counter so row numbering restarts at 1.
                mintSN = 0;

                //必须选择操作日期
                if (dateFrom.SelectedDate.HasValue == false)
                {//请选择操作日期从
                    System.Windows.MessageBox.Show(MyClass.PblFunction.ReadTextFromLanguage("30016"));
                    return;
                }
                string strDateFrom = MyClass.PblFunction.FormatDate(dateFrom.SelectedDate.Value);

                if (dateTo.SelectedDate.HasValue == false)
                {//请选择操作日期到
                    System.Windows.MessageBox.Show(MyClass.PblFunction.ReadTextFromLanguage("30017"));
                    return;
                }
                string strDateTo = MyClass.PblFunction.FormatDate(dateTo.SelectedDate.Value);

                // A warehouse must be selected; a null SelectedValue throws here and ends in the
                // catch.
                string strWarehouseID = cboWarehouse.SelectedValue.ToString();

                MyClass.MysqlClass.CloseCnn();

                // Clearing before LoadInitialData keeps the opening row first in the collection.
                mcolIO.Clear();

                LoadInitialData(mstrGoodsID, strWarehouseID,strDateFrom);

                // voucher_date_new gives date-only text for the grid's date column.
                string strCommandText = "select stock_io.* ,goods.enabled_double_units, warehouse.warehouse_name, DATE_FORMAT(stock_io.voucher_date,'%Y-%m-%d') as voucher_date_new " +
                                      " from  stock_io  left join goods on goods.goods_id=stock_io.goods_id "+
                                      " left join warehouse on stock_io.warehouse_id=warehouse.warehouse_id " +
                                      " where stock_io.owner_id=@owner_id and stock_io.is_valid=1 " +
                                      " and stock_io.goods_id=@goods_id";
                if (dateFrom.SelectedDate.HasValue == true)
                {
                    // Both bounds compare year-month-day text and include their end dates.
                    // FormatDate must produce the same zero-padded form so that text order matches
                    // date order.
                    strCommandText = strCommandText + " and DATE_FORMAT(voucher_date,'%Y-%m-%d')>=" + MyClass.PblFunction.SngQuote(MyClass.PblFunction.FormatDate(dateFrom.SelectedDate.Value));
                }
                if (dateTo.SelectedDate.HasValue == true)
                {
                    strCommandText = strCommandText + " and DATE_FORMAT(voucher_date,'%Y-%m-%d')<=" + MyClass.PblFunction.SngQuote(MyClass.PblFunction.FormatDate(dateTo.SelectedDate.Value));
                }
                if (int.Parse(strWarehouseID) != 0)
                {
                    strCommandText = strCommandText + " and stock_io.warehouse_id=@warehouse_id";
                }

                //出入库顺序：期初、出入库单据（按日期和流水号正序）
                strCommandText = strCommandText + " order by voucher_date asc,row_id asc ";

                MySqlCommand cmdList = new MySqlCommand(strCommandText, MyClass.MysqlClass.Connection);
                cmdList.Parameters.AddWithValue("@owner_id", MyClass.Var.gstrOwnerID);
                cmdList.Parameters.AddWithValue("@goods_id", mstrGoodsID);
                if (int.Parse(strWarehouseID) != 0)
                {
                    cmdList.Parameters.AddWithValue("@warehouse_id", strWarehouseID);
                }
                tblTemp = new DataTable();
                MySqlDataAdapter adapter = new MySqlDataAdapter(cmdList);
                adapter.Fill(tblTemp);

                for (int i = 0; i < tblTemp.Rows.Count; i++)
                {
                    MyClass.InventoryIOClass oVoucher = new MyClass.InventoryIOClass();

                    // voucher_id points into the header table that voucher_type_id selects in the
                    // switch below.
                    string strVoucherID = tblTemp.Rows[i]["voucher_id"].ToString();
                    oVoucher.VoucherDate = tblTemp.Rows[i]["voucher_date_new"].ToString();
                    oVoucher.WarehouseID = tblTemp.Rows[i]["warehouse_id"].ToString();
                    oVoucher.WarehouseName = tblTemp.Rows[i]["warehouse_name"].ToString();

                    string strVoucherTypeID = tblTemp.Rows[i]["voucher_type_id"].ToString();
                    int intVoucherTypeID = int.Parse(strVoucherTypeID);
                    oVoucher.VoucherTypeID = strVoucherTypeID;
                    oVoucher.SmallUnitID = mstrSmallUnitID;
                    oVoucher.SmallUnitName = mstrSmallUnitName;
                    // qty_small_unit is added as-is to the running balance, the same way
                    // LoadInitialData sums it.
                    oVoucher.AddedQtySmallUnit = Math.Round(decimal.Parse(tblTemp.Rows[i]["qty_small_unit"].ToString()), MyClass.Var.gSysParas.QtyDecimalPlaces).ToString();

                    if (MyClass.Var.gSysParas.EnabledDoubleUnits == true && mblnEnabledDoubleUnits == true)
                    {
                        oVoucher.BigUnitID = mstrBigUnitID;
                        oVoucher.BigUnitName = mstrBigUnitName;
                        oVoucher.AddedQtyBigUnit = GetQtyBigUnit(oVoucher.AddedQtySmallUnit, oVoucher.SmallUnitName, oVoucher.BigUnitName, mdecConvertionRate, true);
                    }

                    // Only the listed types produce a row. Other types hit the default branch and
                    // are dropped, so their quantities are missing from the balances and the
                    // total.
                    switch (intVoucherTypeID)
                    {
                        case 3:
                        case 4://输入销售出库　或者　电脑销售出库（来自前台收银）
                            string strTemp;
                            if (intVoucherTypeID == 3)
                            {
                                strTemp = MyClass.PblFunction.ReadTextFromLanguage("20414");
                            }
                            else
                            {
                                strTemp = MyClass.PblFunction.ReadTextFromLanguage("20416");
                            }
                            oVoucher.VoucherTypeName = strTemp;

                            // A missing header ends the whole refresh here: later rows are skipped
                            // and UpdateBalance does not run, so rows already added have no
                            // balances. The finally block still closes the connection.
                            if (AddSB(oVoucher, strVoucherID) == false)
                            {
                                return;
                            }
                            break;
                        case 12:
                        case 13://电脑采购入库　或者　输入采购入库
                            if (intVoucherTypeID == 12)
                            {
                                strTemp = MyClass.PblFunction.ReadTextFromLanguage("20506");
                            }
                            else
                            {
                                strTemp = MyClass.PblFunction.ReadTextFromLanguage("20508");
                            }
                            oVoucher.VoucherTypeName = strTemp;

                            if (AddPI(oVoucher, strVoucherID) == false)
                            {
                                return;
                            }

                            break;
                        case 30://调拨
                            strTemp = MyClass.PblFunction.ReadTextFromLanguage("20607");
                            oVoucher.VoucherTypeName = strTemp;

                            bool blnIsWarehouseFrom;
                            // Direction comes from the sign of stock_io.qty: a negative value
                            // means goods leaving this warehouse.
                            if (decimal.Parse(tblTemp.Rows[i]["qty"].ToString()) < 0)//总仓出库
                            {
                                blnIsWarehouseFrom = true;
                            }
                            else//总仓入库
                            {
                                blnIsWarehouseFrom = false;
                            }

                            if (AddGoodsTransfer(oVoucher, strVoucherID,blnIsWarehouseFrom) == false)
                            {
                                return;
                            }
                            break;
                        case 31://盘点
                            strTemp = MyClass.PblFunction.ReadTextFromLanguage("20605");
                            oVoucher.VoucherTypeName = strTemp;

                            if (AddStockCount(oVoucher, strVoucherID) == false)
                            {
                                return;
                            }
                            break;
                        case 14://内部入库
                            strTemp = MyClass.PblFunction.ReadTextFromLanguage("20601");
                            oVoucher.VoucherTypeName = strTemp;

                            if (AddInternalStockIn(oVoucher, strVoucherID) == false)
                            {
                                return;
                            }
                            break;
                        case 15://内部出库
                            strTemp = MyClass.PblFunction.ReadTextFromLanguage("20603");
                            oVoucher.VoucherTypeName = strTemp;

                            if (AddInternalStockOut(oVoucher, strVoucherID) == false)
                            {
                                return;
                            }
                            break;
                        default:
                            break;
                    }

                }

                // Balances are computed only after every row is appended, because each one depends
                // on all rows before it.
                UpdateBalance();

                grd.ItemsSource = mcolIO;
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            finally
            {
                if (reader != null)
                {
                    if (!reader.IsClosed)
                    {
                        reader.Close();
                    }
                    reader = null;
                }
                MyClass.MysqlClass.CloseCnn();
            }
        }

        /// <summary>
        /// Each row's balance is the sum of AddedQtySmallUnit from the first row through that row.
        /// Opening 30, then +10 and -5, gives 30, 40 and 35, and txtTotalQty shows 35. An empty
        /// collection shows 0.
        /// </summary>
        private void UpdateBalance()
        {
            decimal decBalanceSmallUnit = 0;

            try
            {
                for (int i = 0; i < mcolIO.Count; i++)
                {
                    // Each quantity is rounded before it is added, so the balance matches the
                    // displayed quantities.
                    decBalanceSmallUnit = decBalanceSmallUnit + Math.Round(decimal.Parse(mcolIO[i].AddedQtySmallUnit), MyClass.Var.gSysParas.QtyDecimalPlaces);
                    mcolIO[i].BalanceSmallUnit = decBalanceSmallUnit.ToString();

                    if (MyClass.Var.gSysParas.EnabledDoubleUnits == true && mblnEnabledDoubleUnits == true)
                    {
                        // Uses the row's own unit names, which LoadInitialData and RefreshData
                        // copy from the goods unit state.
                        mcolIO[i].BalanceBigUnit = GetQtyBigUnit(mcolIO[i].BalanceSmallUnit, mcolIO[i].SmallUnitName, mcolIO[i].BigUnitName, mdecConvertionRate, true);
                    }
                }

                txtTotalQty.Text = Math.Round(decBalanceSmallUnit, MyClass.Var.gSysParas.QtyDecimalPlaces).ToString();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// This handler has no body, so a warehouse change takes effect only at the next search.
        /// </summary>
        private void cboWarehouse_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

    }
}
