/*
 * Lists sales-order detail lines whose goods may still need to be purchased, filtered by ship-date
 * range, keywords, goods category, brand and whether fully covered lines are shown. The
 * constructor prepares the filter controls, shows or hides the five user-defined goods columns,
 * applies the create-purchase-order permission and runs a first load. LoadDataFromDB builds a
 * parameterized query, fills mcol with one PurchaseAdviserClass per row, works out the unpurchased
 * quantity and status, and then fills inventory and the selected count. Checked rows are copied
 * into mcolChose and handed to the main window to build a purchase order. Inventory use is edited
 * in a modal window that receives the whole collection and a row index. The shared flag
 * Var.NeedRefreshPurchaseAdvise is cleared at start-up and after each search, and triggers a new
 * search on Loaded when it is set.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Web;
using MySql.Data.MySqlClient;

using seltalor.MyClass;

namespace seltalor.Purchase
{
    /// <summary>
    /// PurchaseAdviser.xaml 的交互逻辑
    /// </summary>
    public partial class PurchaseAdviser : UserControl
    {
        /// <summary>
        /// Rows currently shown in grd, rebuilt on every load; each row's SN is its 1-based
        /// position, and the per-row buttons use it to find the row again.
        /// </summary>
        ObservableCollection<PurchaseAdviserClass> mcol = new ObservableCollection<PurchaseAdviserClass>();
        /// <summary>
        /// Checked subset built by GetChoseItem; it holds the same row objects as mcol and is
        /// passed to the main window to create a purchase order.
        /// </summary>
        ObservableCollection<PurchaseAdviserClass> mcolChose = new ObservableCollection<PurchaseAdviserClass>();

        /// <summary>
        /// Index of the first of five adjacent user-defined columns in grd; columns 7 to 11 must be
        /// UDF1 to UDF5 in that order.
        /// </summary>
        private const int GRID_INDEX_UDF1 = 7;
        
        /// <summary>
        /// InitCtrls must run before LoadDataFromDB because the query reads the date pickers and
        /// combo boxes filled there; an exception at any step is shown in a message box and the
        /// control is still created.
        /// </summary>
        public PurchaseAdviser()
        {
            try
            {
                // Required to initialize variables
                InitializeComponent();
                
                InitCtrls();
                UpdateUDFTitle();
                Permission();

                LoadDataFromDB();
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
        }

        /// <summary>
        /// For each of the five goods UDF flags in the system parameters, shows the matching column
        /// with its configured header or collapses it; i starts at GRID_INDEX_UDF1 and steps by
        /// one, so UDF3, for example, is column 9.
        /// </summary>
        private void UpdateUDFTitle()
        {
            try
            {
                int i = GRID_INDEX_UDF1;
                if (Var.gSysParas.EnabledGoodsUDF1)
                {
                    grd.Columns[i].Visibility = Visibility.Visible;
                    grd.Columns[i].Header = Var.gSysParas.GoodsUDFName1;
                }
                else
                {
                    grd.Columns[i].Visibility = Visibility.Collapsed;
                }

                i++;
                if (Var.gSysParas.EnabledGoodsUDF2)
                {
                    grd.Columns[i].Visibility = Visibility.Visible;
                    grd.Columns[i].Header = Var.gSysParas.GoodsUDFName2;
                }
                else
                {
                    grd.Columns[i].Visibility = Visibility.Collapsed;
                }

                i++;
                if (Var.gSysParas.EnabledGoodsUDF3)
                {
                    grd.Columns[i].Visibility = Visibility.Visible;
                    grd.Columns[i].Header = Var.gSysParas.GoodsUDFName3;
                }
                else
                {
                    grd.Columns[i].Visibility = Visibility.Collapsed;
                }

                i++;
                if (Var.gSysParas.EnabledGoodsUDF4)
                {
                    grd.Columns[i].Visibility = Visibility.Visible;
                    grd.Columns[i].Header = Var.gSysParas.GoodsUDFName4;
                }
                else
                {
                    grd.Columns[i].Visibility = Visibility.Collapsed;
                }

                i++;
                if (Var.gSysParas.EnabledGoodsUDF5)
                {
                    grd.Columns[i].Visibility = Visibility.Visible;
                    grd.Columns[i].Header = Var.gSysParas.GoodsUDFName5;
                }
                else
                {
                    grd.Columns[i].Visibility = Visibility.Collapsed;
                }
            }
            catch (System.Exception err)
            {
                MessageBox.Show(err.Message);
            }
        }

        private void InitCtrls()
        {
            try
            {
                // Cleared here so the Loaded handler does not repeat the load the constructor
                // already performs, unless something sets the flag again in between.
                Var.NeedRefreshPurchaseAdvise = false;

                seltalor.MyClass.GoodsClass.cboLoadGoodsCategory(this.cboGoodsCategory, 1, true);
                seltalor.MyClass.SysFunction.cboLoadBrand(this.cboBrand);
                // First day of the current month: on the 17th, AddDays(1 - 17) moves back 16 days
                // to the 1st.
                this.dateShipFrom.SelectedDate = DateTime.Now.AddDays(1 - DateTime.Now.Day);
                // The default range ends six months after the current time.
                this.dateShipTo.SelectedDate = DateTime.Now.AddMonths(6);
                
            }
            catch (System.Exception err)
            {
                MessageBox.Show(err.Message);
            }
        }

        private void Permission()
        {
            try
            {
                ///创建采购单的权限
                if (Var.gUser.PoAdd == 1 || Var.gUser.IsAdmin == 1)
                {
                    btnCreatePO.Visibility = Visibility.Visible;
                }
                else
                {
                    btnCreatePO.Visibility = Visibility.Collapsed;
                }
            }
            catch (System.Exception err)
            {
                MessageBox.Show(err.Message);
            }
        }

        /// <summary>
        /// The button is disabled and a wait cursor is shown while loading; the finally block
        /// restores both and clears the refresh flag even when the load fails.
        /// </summary>
        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.btnSearch.IsEnabled = false;
                Mouse.OverrideCursor = Cursors.Wait;
                LoadDataFromDB();
            }
            catch (System.Exception err)
            {
                MessageBox.Show(err.Message);
            }
            finally
            {
                Var.NeedRefreshPurchaseAdvise = false;
                this.btnSearch.IsEnabled = true;
                Mouse.OverrideCursor = null;
            }
        }

       
        
        /// <summary>
        /// Needs at least one loaded row, a selected count above zero and a valid selection from
        /// GetChoseItem before passing mcolChose to the main window with the value 6.
        /// </summary>
        private void btnCreatePO_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (mcol.Count <= 0)
                {
                    MessageBox.Show(PblFunction.ReadTextFromLanguage("30231"));
                    return;
                }

                // Relies on txtTotalSelected being kept current by UpdateTotalSelected and
                // SelectAll; text that is not an integer throws and ends up in the catch below.
                if (int.Parse(this.txtTotalSelected.Text) <= 0)
                {
                    MessageBox.Show(PblFunction.ReadTextFromLanguage("30218"));
                    return;
                }

                if (!GetChoseItem())
                {
                    return;
                }
                
                // Assumes the control is hosted in MainWindow; another window type throws
                // InvalidCastException, and no window gives a null whose call throws, both caught
                // below.
                MainWindow mainWindow = (MainWindow)System.Windows.Window.GetWindow(this);
                mainWindow.CreatePOFromSO(mcolChose, 6);
            }
            catch (System.Exception err)
            {
                MessageBox.Show(err.Message);
            }
        }
        
        private void grd_MouseLeave(object sender, MouseEventArgs e)
        {
            // Closes the shared small tooltip when the pointer leaves the grid.
            MyClass.Var.SmallTooltip.IsOpen = false;
        }
        
        private void grd_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
        }
        
        /// <summary>
        /// When blnNeedCloseCnn is true, MysqlClass.CloseCnn is called both before the query and in
        /// the finally block; callers in this file always use the default of true.
        /// </summary>
        private void LoadDataFromDB(bool blnNeedCloseCnn = true)
        {
            string strSql;
            string strCond = "";
            MySqlDataReader mdr = null;
            List<MySqlParameter> sqlParams = new List<MySqlParameter>();

            try
            {
                if (blnNeedCloseCnn)
                {
                    MysqlClass.CloseCnn();
                }

                // After the first load grd is bound to this same collection, so clearing it
                // empties the grid at once, and a failure part-way through leaves only the rows
                // read so far.
                mcol.Clear();

                // One row per so_detail line joined to its goods, units, sales order and customer,
                // restricted to the current owner; so_detail.* supplies row_id, goods_id, unit_id,
                // order_qty, purchased_qty, use_inventory_qty and ship_date read below.
                strSql = "SELECT distinct  so.voucher_no as so_voucher_no, customer_supplier.cs_name as customer_name, goods.goods_code,goods.barcode,brand.brand_name,goods.goods_name,goods.purchase_price,goods.purchase_price_big_unit, goods.model,goods.spec,goods.udf1,goods.udf2,goods.udf3,goods.udf4,goods.udf5, unit_s.unit_id as small_unit_id, unit_s.unit_name as small_unit_name, goods.enabled_double_units,unit_b.unit_id as big_unit_id,unit_b.unit_name as big_unit_name,goods.unit_conversion_rate, unit_using.unit_name, so_detail.*,goods.remark as goods_remark "
                        + "  from goods "
                        + " inner join so_detail on goods.goods_id=so_detail.goods_id "
                        + " left join brand on brand.brand_id=goods.brand_id "
                        + " left join unit as unit_s on unit_s.unit_id=goods.small_unit_id "
                        + " left join unit as unit_b on unit_b.unit_id=goods.big_unit_id "
                        + " left join unit as unit_using on unit_using.unit_id=so_detail.unit_id "
                        + " left join so on so.soid=so_detail.soid "
                        + " left join customer_supplier on customer_supplier.row_id = so.customer_id " 
                        + " where so_detail.owner_id=@ownerId";
                sqlParams.Add(new MySqlParameter("@ownerId", Var.gstrOwnerID));

                // Each filter adds an AND clause to strCond, and every value except the category
                // list is passed as a parameter.
                if (this.dateShipFrom.SelectedDate != null)
                {
                    strCond += " and so_detail.ship_date>=@shipFrom";
                    sqlParams.Add(new MySqlParameter("@shipFrom", PblFunction.FormatDate(this.dateShipFrom.SelectedDate.Value)));
                }
                if (this.dateShipTo.SelectedDate != null)
                {
                    strCond += " and so_detail.ship_date<=@shipTo";
                    sqlParams.Add(new MySqlParameter("@shipTo", PblFunction.FormatDate(this.dateShipTo.SelectedDate.Value)));
                }
                string keywords = this.txtKeywords.Text.Trim();
                if (keywords.Length > 0)
                {
                    strCond += " and (goods.goods_name like @keywords or brand.brand_name like @keywords"
                                    + " or goods.goods_code like @keywords"
                                    + " or goods.barcode like @keywords"
                                    + " or goods.model like @keywords"
                                    + " or goods.spec like @keywords"
                                    + " or goods.remark like @keywords"
                                    + " or so.voucher_no like @keywords"
                                    + ")";
                    // The keywords are wrapped in % for substring matching, and the one parameter
                    // is reused by all eight LIKE clauses.
                    sqlParams.Add(new MySqlParameter("@keywords", "%" + keywords + "%"));
                }
                if (this.cboGoodsCategory.SelectedValue != null && this.cboGoodsCategory.SelectedValue.ToString().Length > 0)
                {
                    // The result is appended directly after "in", so it must already be a
                    // parenthesized list of IDs; an empty string skips the category filter.
                    string strSelectCategoryIDs = seltalor.MyClass.GoodsClass.GetAllCategoryID(this.cboGoodsCategory.SelectedValue.ToString(), 1);
                    if (strSelectCategoryIDs.Length > 0)
                    {
                        strCond = strCond + " and goods.category_id in " + strSelectCategoryIDs;
                    }
                }
                if (this.cboBrand.SelectedValue != null && this.cboBrand.SelectedValue.ToString().Length > 0)
                {
                    strCond = strCond + " and goods.brand_id=@brandId";
                    sqlParams.Add(new MySqlParameter("@brandId", this.cboBrand.SelectedValue.ToString()));
                }
                // Only an explicit false hides covered lines, so an indeterminate checkbox shows
                // everything; with order 10, purchased 4 and inventory used 6, 10 < 10 fails and
                // the line is hidden.
                if (this.chkShowPurchaseFinshedGoods.IsChecked == false)
                {
                    ///不显示已满足的商品
                    strCond += " and (purchased_qty+use_inventory_qty)<order_qty ";
                }
                

                if (strCond.Length > 0)
                {
                    strSql += strCond;
                }
                
                // Sorting by goods code, then ship date, keeps the lines for the same goods
                // together in delivery order.
                strSql += " order by goods.goods_code asc,so_detail.ship_date asc ";
                MySqlCommand mCmd = new MySqlCommand(strSql, MysqlClass.Connection);
                mCmd.Parameters.AddRange(sqlParams.ToArray());
                mdr = mCmd.ExecuteReader();
                // Sequence number for SN, starting at 1 and rising by one per row, so SN is unique
                // within mcol.
                int x = 1;
                while (mdr.Read())
                {
                    PurchaseAdviserClass mPurchaseAdviserClass = new PurchaseAdviserClass();
                    mPurchaseAdviserClass.SN = x.ToString();
                    mPurchaseAdviserClass.RowIDOfSODetail = mdr["row_id"].ToString();
                    mPurchaseAdviserClass.GoodsID = mdr["goods_id"].ToString();
                    mPurchaseAdviserClass.GoodsCode = mdr["goods_code"].ToString();
                    mPurchaseAdviserClass.Barcode = mdr["barcode"].ToString();
                    mPurchaseAdviserClass.BrandName = mdr["brand_name"].ToString();
                    mPurchaseAdviserClass.GoodsName = mdr["goods_name"].ToString();
                    mPurchaseAdviserClass.Model = mdr["model"].ToString();
                    mPurchaseAdviserClass.Spec = mdr["spec"].ToString();
                    mPurchaseAdviserClass.UDF1 = mdr["udf1"].ToString();
                    mPurchaseAdviserClass.UDF2 = mdr["udf2"].ToString();
                    mPurchaseAdviserClass.UDF3 = mdr["udf3"].ToString();
                    mPurchaseAdviserClass.UDF4 = mdr["udf4"].ToString();
                    mPurchaseAdviserClass.UDF5 = mdr["udf5"].ToString();
                    // A null remark becomes an empty string; DBNull.ToString also yields an empty
                    // string for the other text columns.
                    if (mdr["goods_remark"] is System.DBNull)
                    {
                        mPurchaseAdviserClass.Remark = "";
                    }
                    else
                    {
                        mPurchaseAdviserClass.Remark = mdr["goods_remark"].ToString();
                    }

                    mPurchaseAdviserClass.UnitID = mdr["unit_id"].ToString();
                    mPurchaseAdviserClass.UnitName = mdr["unit_name"].ToString();
                    mPurchaseAdviserClass.SmallUnitID = mdr["small_unit_id"].ToString();
                    mPurchaseAdviserClass.SmallUnitName = mdr["small_unit_name"].ToString();
                    // A null or non-integer enabled_double_units makes int.Parse throw, which ends
                    // the whole load with a message.
                    mPurchaseAdviserClass.EnabledDoubleUnits = int.Parse(mdr["enabled_double_units"].ToString());
                    // Goods without double units always count in the small unit, and their
                    // big-unit fields stay unset.
                    if (int.Parse(mdr["enabled_double_units"].ToString()) == 0)
                    {
                        mPurchaseAdviserClass.IsSmallUnit = true;
                    }
                    else
                    {
                        mPurchaseAdviserClass.BigUnitID = mdr["big_unit_id"].ToString();
                        mPurchaseAdviserClass.BigUnitName = mdr["big_unit_name"].ToString();
                        mPurchaseAdviserClass.ConversionRate = Math.Round(decimal.Parse(mdr["unit_conversion_rate"].ToString()), Var.gSysParas.ConversationRateDecimalPlaces);
                        // The line is in the big unit only when its unit_id equals the goods' big
                        // unit; IsSmallUnit then chooses the unit used for inventory in
                        // UpdateInventory.
                        if (mPurchaseAdviserClass.UnitID.Equals(mdr["big_unit_id"].ToString()))
                        {
                            mPurchaseAdviserClass.IsSmallUnit = false;
                        }
                        else
                        {
                            mPurchaseAdviserClass.IsSmallUnit = true;
                        }
                    }
                    
                    mPurchaseAdviserClass.PurchasePrice = Math.Round(decimal.Parse(mdr["purchase_price"].ToString()), Var.gSysParas.PriceDecimalPlaces);
                    mPurchaseAdviserClass.PurchasePriceBigUnit = Math.Round(decimal.Parse(mdr["purchase_price_big_unit"].ToString()), Var.gSysParas.PriceDecimalPlaces);
                    
                    mPurchaseAdviserClass.OrderQty = Math.Round(decimal.Parse(mdr["order_qty"].ToString()), Var.gSysParas.QtyDecimalPlaces);
                    mPurchaseAdviserClass.PurchasedQty = Math.Round(decimal.Parse(mdr["purchased_qty"].ToString()), Var.gSysParas.QtyDecimalPlaces);
                    mPurchaseAdviserClass.UseInventoryQTY = Math.Round(decimal.Parse(mdr["use_inventory_qty"].ToString()), Var.gSysParas.QtyDecimalPlaces);
                    // Unpurchased equals ordered minus inventory used minus already purchased, for
                    // example 10 - 3 - 2 = 5; it can be negative when the line is over-covered.
                    mPurchaseAdviserClass.UnpurchasedQty = Math.Round(mPurchaseAdviserClass.OrderQty - mPurchaseAdviserClass.UseInventoryQTY - mPurchaseAdviserClass.PurchasedQty, Var.gSysParas.QtyDecimalPlaces);
                    // The quantity to buy this time starts as the unpurchased amount in text form
                    // and can be edited in the grid.
                    mPurchaseAdviserClass.ThisTimePurchaseQTY = mPurchaseAdviserClass.UnpurchasedQty.ToString();

                    // Nothing purchased gives status 0 (red) even when inventory covers the line,
                    // for example order 5, inventory used 5, purchased 0; otherwise nothing left
                    // gives 3 (green) and a remainder gives 1 (blue).
                    if (mPurchaseAdviserClass.PurchasedQty == 0)
                    {
                        mPurchaseAdviserClass.PurchaseStatusID = 0;
                        mPurchaseAdviserClass.PurchaseStatusNote = PblFunction.ReadTextFromLanguage("10577") ;
                        mPurchaseAdviserClass.StatusColor = "Red";
                    }
                    else if (mPurchaseAdviserClass.UnpurchasedQty <= 0)
                    {
                        mPurchaseAdviserClass.PurchaseStatusID = 3;
                        mPurchaseAdviserClass.PurchaseStatusNote = PblFunction.ReadTextFromLanguage("10579");
                        mPurchaseAdviserClass.StatusColor = "Green";
                    }
                    else
                    {
                        mPurchaseAdviserClass.PurchaseStatusID = 1;
                        mPurchaseAdviserClass.PurchaseStatusNote = PblFunction.ReadTextFromLanguage("10578"); 
                        mPurchaseAdviserClass.StatusColor = "Blue";
                    }

                    // New rows take their checked state from the select-all checkbox, so a reload
                    // keeps the select-all choice.
                    if (this.chkSelectAll.IsChecked == true)
                    {
                        mPurchaseAdviserClass.IsChecked = true;
                    }
                    else
                    {
                        mPurchaseAdviserClass.IsChecked = false;
                    }

                    mPurchaseAdviserClass.SOVoucherNo = mdr["so_voucher_no"].ToString();
                    mPurchaseAdviserClass.ShipDate = PblFunction.FormatDate(DateTime.Parse(mdr["ship_date"].ToString()));

                    mPurchaseAdviserClass.CustomerName = mdr["customer_name"].ToString();

                    mcol.Add(mPurchaseAdviserClass);
                    x++;
                }
                // Closed and nulled here so the finally block does not close it twice; this also
                // happens before the per-row inventory lookups.
                mdr.Close();
                mdr = null;

                // Inventory and button visibility are filled before binding, then the record count
                // and selected count are refreshed.
                UpdateInventory();
                grd.ItemsSource = mcol;
                this.txtTotalRecords.Text = mcol.Count.ToString();
                UpdateTotalSelected();
            }
            catch (System.Exception err)
            {
                MessageBox.Show(err.Message);
            }
            finally
            {
                // Closes a reader left open when an exception interrupts the read loop.
                if (mdr != null)
                {
                    if (!mdr.IsClosed)
                    {
                        mdr.Close();
                    }
                    mdr = null;
                }
                if (blnNeedCloseCnn)
                {
                    MysqlClass.CloseCnn();
                }
            }
        }
        
        /// <summary>
        /// Rebuilds mcolChose from the checked rows of mcol. It returns false after a message if a
        /// checked row has an empty ThisTimePurchaseQTY, naming that row's goods code, and it also
        /// returns false when nothing is checked or an exception occurs. Only emptiness is checked
        /// here; the quantity text is not parsed.
        /// </summary>
        private bool GetChoseItem()
        {
            int i, n;
            bool blnSuccess = false;
            try
            {
                mcolChose.Clear();

                for (i = 0; i < mcol.Count; i++)
                {
                    if (mcol[i].IsChecked)
                    {
                        if (mcol[i].ThisTimePurchaseQTY == null || mcol[i].ThisTimePurchaseQTY.Length <= 0)
                        {
                            MessageBox.Show(PblFunction.ReadTextFromLanguage("30232") + "\n" + PblFunction.ReadTextFromLanguage("30213") + mcol[i].GoodsCode);
                            // Stops at the first bad row, leaving mcolChose holding only the rows
                            // before it.
                            return false;
                        }
                        
                        PurchaseAdviserClass rec;
                        rec = mcol[i];
                        mcolChose.Add(rec);
                    }
                }

                if (mcolChose.Count > 0)
                {
                    blnSuccess = true;
                }
            }
            catch (System.Exception err)
            {
                MessageBox.Show(err.Message);
            }
            return blnSuccess;
        }

        /// <summary>
        /// Counts the checked rows in mcol and shows the total; it is called after each load and by
        /// both row checkbox handlers.
        /// </summary>
        private void UpdateTotalSelected()
        {
            int i;
            int total = 0;

            try
            {
                for (i = 0; i < mcol.Count; i++)
                {
                    if (mcol[i].IsChecked)
                    {
                        total++;
                    }
                }

                this.txtTotalSelected.Text = total.ToString();
            }
            catch (System.Exception err)
            {
                MessageBox.Show(err.Message);
            }
        }

        /// <summary>
        /// Sets every row's IsChecked. The total equals the row count when selecting (12 rows show
        /// "12") and stays 0 when clearing.
        /// </summary>
        private void SelectAll(bool blnSelectAll)
        {
            int i;
            int total = 0;
            try
            {
                for (i = 0; i < mcol.Count; i++)
                {
                    if (blnSelectAll)
                    {
                        total++;
                        mcol[i].IsChecked = true;
                    }
                    else
                    {
                        mcol[i].IsChecked = false;
                    }
                }

                this.txtTotalSelected.Text = total.ToString();
            }
            catch (System.Exception err)
            {
                MessageBox.Show(err.Message);
            }
        }

        /// <summary>
        /// For each row, fetches inventory in the row's unit and sets VisibleOfBtnUseInventory to 1
        /// only when the user has the PurchaseAdviserEdit right or is an administrator and stock is
        /// positive. An exception ends the loop, leaving later rows with their defaults.
        /// </summary>
        private void UpdateInventory()
        {
            try
            {
                for (int i = 0; i < mcol.Count; i++)
                {
                    mcol[i].Inventory = GoodsClass.GetInventory(mcol[i].GoodsID, mcol[i].IsSmallUnit, false);
                    mcol[i].VisibleOfBtnUseInventory = 0;
                    if (Var.gUser.PurchaseAdviserEdit == 1 || Var.gUser.IsAdmin==1)
                    {
                        if (PblFunction.IsDecimal(mcol[i].Inventory))
                        {
                            if (decimal.Parse(mcol[i].Inventory) > 0)
                            {
                                mcol[i].VisibleOfBtnUseInventory = 1;
                            }
                        }
                        else
                        {
                            // When the unit-specific inventory is not a decimal, the small-unit
                            // inventory decides instead; a non-numeric result here throws.
                            if (decimal.Parse(GoodsClass.GetInventory(mcol[i].GoodsID, true, false)) > 0)
                            {
                                mcol[i].VisibleOfBtnUseInventory = 1;
                            }
                        }
                    }
                }
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
        }

        private void imgView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            string dateFrom = null, dateTo = null;
            try
            {
                // The image's Tag holds the goods code; the main window opens tab 12 for it with
                // the current ship dates, which stay null when a date picker is empty.
                string goods_code = (sender as Image).Tag.ToString();

                if (this.dateShipFrom.SelectedDate != null)
                {
                    dateFrom = PblFunction.FormatDate(this.dateShipFrom.SelectedDate.Value);
                }
                if (this.dateShipTo.SelectedDate != null)
                {
                    dateTo = PblFunction.FormatDate(this.dateShipTo.SelectedDate.Value);
                }
                
                MainWindow mainWindow = (MainWindow)System.Windows.Window.GetWindow(this);
                mainWindow.OpenTab(sender, e, 12, -1, goods_code, dateFrom, dateTo);
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
        }
        
        private void txtKeywords_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter in the keyword box raises the search button's Click, so it follows the same
            // path as a mouse click.
            if (e.Key == Key.Return)
            {
                this.btnSearch.RaiseEvent(new System.Windows.RoutedEventArgs(System.Windows.Controls.Button.ClickEvent));
            }
        }

        /// <summary>
        /// Row checkbox changes recount the selection so txtTotalSelected matches what
        /// btnCreatePO_Click reads.
        /// </summary>
        private void chkSelect_Checked(object sender, RoutedEventArgs e)
        {
            UpdateTotalSelected();
        }

        private void chkSelect_Unchecked(object sender, RoutedEventArgs e)
        {
            UpdateTotalSelected();
        }

        /// <summary>
        /// The header checkbox checks or clears every row through SelectAll.
        /// </summary>
        private void chkSelectAll_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                SelectAll(true);
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
        }

        private void chkSelectAll_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                SelectAll(false);
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
        }
        
        /// <summary>
        /// Reloads only when another part of the program has set the refresh flag; the raised Click
        /// runs btnSearch_Click, which clears the flag again.
        /// </summary>
        private void uc_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (Var.NeedRefreshPurchaseAdvise)
                {
                    this.btnSearch.RaiseEvent(new System.Windows.RoutedEventArgs(System.Windows.Controls.Button.ClickEvent));
                }
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
        }

        private void txtThisTimePurchaseQTY_KeyDown(object sender, KeyEventArgs e)
        {
            // The helper's result becomes Handled, so true suppresses the key; input is limited to
            // decimals with the configured number of quantity places.
            e.Handled = PblFunction.AllowTextBoxDecimal(sender, e, Var.gSysParas.QtyDecimalPlaces);
        }

        private void txtThisTimePurchaseQTY_LostFocus(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Finds the row whose SN matches the button's Tag and passes the whole collection with
        /// that index to a modal dialog. ShowDialog blocks until the dialog closes, and a missing
        /// match shows a message instead.
        /// </summary>
        private void btnUseInventoryQty_Click(object sender, RoutedEventArgs e)
        {
            int gridRowIndex = -1;

            try
            {
                string sn = (sender as Button).Tag.ToString();
                for (int i = 0; i < mcol.Count; i++)
                {
                    if (sn.Equals(mcol[i].SN))
                    {
                        gridRowIndex = i;
                        break;
                    }
                }

                if (gridRowIndex == -1)
                {
                    MessageBox.Show(PblFunction.ReadTextFromLanguage("30222") );
                    return;
                }

                ModifyUseInventoryQtyWindow win = new ModifyUseInventoryQtyWindow();
                win.Owner = (MainWindow)System.Windows.Window.GetWindow(this);
                win.ReceiveData(mcol, gridRowIndex);
                win.ShowDialog();
            }
            catch (System.Exception err)
            {
                MessageBox.Show(err.Message);
            }
        }

        /// <summary>
        /// Same row lookup and dialog as btnUseInventoryQty_Click, started from the edit image,
        /// whose Tag also holds the row's SN.
        /// </summary>
        private void imgEditUseInventoryQty_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            int gridRowIndex = -1;

            try
            {
                string sn = (sender as Image).Tag.ToString();
                for (int i = 0; i < mcol.Count; i++)
                {
                    if (sn.Equals(mcol[i].SN))
                    {
                        gridRowIndex = i;
                        break;
                    }
                }

                if (gridRowIndex == -1)
                {
                    MessageBox.Show(PblFunction.ReadTextFromLanguage("30222"));
                    return;
                }

                ModifyUseInventoryQtyWindow win = new ModifyUseInventoryQtyWindow();
                win.Owner = (MainWindow)System.Windows.Window.GetWindow(this);
                win.ReceiveData(mcol, gridRowIndex);
                win.ShowDialog();
            }
            catch (System.Exception err)
            {
                MessageBox.Show(err.Message);
            }
        }
    }
}
