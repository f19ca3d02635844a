/*
 * Sales order editor control. It keeps the order lines in an observable collection bound to the
 * grid, loads an existing order's header, lines and totals from the so, so_detail and money_io
 * related tables, and recomputes each row's discounted price and amount plus the footer totals as
 * the user types. Save writes the header, the lines and a deposit record inside one MySQL
 * transaction. ReceiveData must be called after construction, because the operation mode it stores
 * decides column visibility, permissions and insert-versus-update behaviour. Per-textbox focus
 * flags gate the TextChanged handlers, and an MD5 of the shown data detects unsaved edits before
 * printing.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Collections.ObjectModel;
using MySql.Data.MySqlClient;
using seltalor.MyClass;
using seltalor.GoodsFolder;
using seltalor.Settings;

namespace seltalor.Sale
{
    /// <summary>
    /// SaleOrder.xaml 的交互逻辑
    /// </summary>
    public partial class SaleOrder : UserControl
    {
        #region "OBJECTS"
        /// <summary>
        /// Rows shown in grd, which InitCtrls binds as its ItemsSource. Each row is found by its SN
        /// string, a running serial that stays fixed while the row lives. RowNo is only the
        /// displayed position. Every handler below locates its row by comparing SN, so two rows
        /// must never share one.
        /// </summary>
        private ObservableCollection<GoodsChoseClass> mcolGoodsChose = new ObservableCollection<GoodsChoseClass>();
        /// <summary>
        /// Rows the user deleted in MODIFY mode that already existed in so_detail, meaning their
        /// DetailID is set. SaveOrderDetail deletes them by row_id before writing the remaining
        /// lines. Newly added rows never enter this list.
        /// </summary>
        private ObservableCollection<GoodsChoseClass> mcolGoodsRemove = new ObservableCollection<GoodsChoseClass>();
        /// <summary>
        /// Full customer list filled by LoadCustomers. cboCustomer_KeyUp filters a fresh copy of it
        /// and never alters this collection itself.
        /// </summary>
        private ObservableCollection<CustomerClass> mcolCustomers = new ObservableCollection<CustomerClass>();

        /// <summary>
        /// Positions in grd.Columns used to show or collapse columns, so they must follow the
        /// column order declared in the XAML. GRID_INDEX_UDF1 is the first of five consecutive
        /// user-defined columns, 19 through 23, handled by UpdateUDFTitle.
        /// </summary>
        private const int GRID_INDEX_BARCODE = 3;
        private const int GRID_INDEX_SHIP_DATE = 12;
        private const int GRID_INDEX_DISCOUNT_RATE = 14;
        private const int GRID_INDEX_DISCOUNTED_PRICE = 15;
        private const int GRID_INDEX_WAREHOUSE = 9;
        private const int GRID_INDEX_SHIPPED_QTY = 18;
        private const int GRID_INDEX_UDF1 = 19;
        #endregion
        #region "VARIABLES"
        /// <summary>
        /// Static, so it is shared by every instance of this control. It holds the soid that Save
        /// updates, that LoadOrderDetail reloads after a save and that HandlePrint prints.
        /// HandlePrint also sets it after adding a new order.
        /// </summary>
        public static string mstrCurOrderID = null;
        /// <summary>
        /// Static operation mode set by ReceiveData and compared against Mode.OPType values
        /// throughout. It is -1 until ReceiveData runs.
        /// </summary>
        public static int mintOPType = -1;
        /// <summary>
        /// Set by AddToCart and read by SelectGoods once the goods dialog closes. Totals are then
        /// recomputed once, however many goods were added.
        /// </summary>
        private bool mblnNeedToRefreshTotalQTY = false;

        /// <summary>
        /// Last serial number given to a row. LoadOrderDetail, InitCtrls and ClearData reset it,
        /// and AddToCart increments it. It does not go back down when a row is removed, so a
        /// removed row's SN is not reused by a later addition.
        /// </summary>
        private int mintSN = 0;
        #endregion

        #region"Gotfocus event, for avoiding invoke textchanged events when programe open frmta window"
        /// <summary>
        /// Each TextChanged handler for an editable cell or footer box returns at once unless its
        /// flag is true. The matching GotFocus handler sets the flag and LostFocus clears it. When
        /// one handler writes another column through binding, for example the unit price handler
        /// updating Amount, the Amount box is not focused, so txtAmount_TextChanged exits instead
        /// of recomputing in a loop.
        /// </summary>
        private bool mblnGotFocusQty = false;
        private bool mblnGotFocusUnitPrice = false;
        private bool mblnGotFocusDicountRate = false;
        private bool mblnGotFocusDisPrice = false;
        private bool mblnGotFocusAmount = false;
        private bool mblnGotFocusTotalDisAmount = false;
        private bool mblnGotFocusRateForWhole = false;
        #endregion "Gotfocus event, for avoiding invoke textchanged events when programe open frmta window"

        //判断是否需要保存
        private string mstrOldFlagForNeedSave = null;
        /// <summary>
        /// Hash from GetFlagForNeedSave. The old value is captured after ReceiveData loads an order
        /// and again after a successful MODIFY save. NeedSave computes the new value and compares
        /// the two.
        /// </summary>
        private string mstrNewFlagForNeedSave = null;

        #region "METHODS"
    /// <summary>
    /// The order matters: controls and columns are set up first, then the UDF headers, then the
    /// shared warehouse list that GetWarehouseName reads during LoadOrderDetail. Any exception is
    /// shown in a message box, and the control is still constructed.
    /// </summary>
    public SaleOrder(){try {
      InitializeComponent();
      InitCtrls();
      UpdateUDFTitle();
      LoadWarehouse();
    } catch(Exception ex){MessageBox.Show(ex.Message);}
  }
    /// <summary>
    /// Walks five consecutive columns starting at GRID_INDEX_UDF1. Each column is shown with its
    /// configured header when its UDF is enabled and collapsed otherwise. Each ColIndex++ moves to
    /// the next column, so UDFn always maps to column 18 + n, for example UDF3 to column 21.
    /// </summary>
    private void UpdateUDFTitle(){try {
      int ColIndex;
      ColIndex = GRID_INDEX_UDF1;
      if(Var.gSysParas.EnabledGoodsUDF1) {
        grd.Columns[ColIndex].Visibility= System.Windows.Visibility.Visible;
        grd.Columns[ColIndex].Header = Var.gSysParas.GoodsUDFName1;
      }else{
        grd.Columns[ColIndex].Visibility= System.Windows.Visibility.Collapsed;
      }
      ColIndex++;
      if(Var.gSysParas.EnabledGoodsUDF2) {
        grd.Columns[ColIndex].Visibility= System.Windows.Visibility.Visible;
        grd.Columns[ColIndex].Header = Var.gSysParas.GoodsUDFName2;
      }else{
        grd.Columns[ColIndex].Visibility= System.Windows.Visibility.Collapsed;
      }

      ColIndex++;
      if(Var.gSysParas.EnabledGoodsUDF3) {
        grd.Columns[ColIndex].Visibility= System.Windows.Visibility.Visible;
        grd.Columns[ColIndex].Header = Var.gSysParas.GoodsUDFName3;
      }else{
       grd.Columns[ColIndex].Visibility= System.Windows.Visibility.Collapsed;
      }

      ColIndex++;
      if(Var.gSysParas.EnabledGoodsUDF4) {
        grd.Columns[ColIndex].Visibility= System.Windows.Visibility.Visible;
        grd.Columns[ColIndex].Header = Var.gSysParas.GoodsUDFName4;
      }else{
       grd.Columns[ColIndex].Visibility= System.Windows.Visibility.Collapsed;
      }

      ColIndex++;
      if(Var.gSysParas.EnabledGoodsUDF5) {
        grd.Columns[ColIndex].Visibility= System.Windows.Visibility.Visible;
        grd.Columns[ColIndex].Header = Var.gSysParas.GoodsUDFName5;
      }else{
       grd.Columns[ColIndex].Visibility= System.Windows.Visibility.Collapsed;
      }

    } catch(Exception ex){MessageBox.Show(ex.Message);}
  }
    /// <summary>
    /// True when the user holds the add right, the edit right or admin, and the mode is not VIEW.
    /// Either right alone is enough in both ADD and MODIFY. For example, a user with only SoAdd = 1
    /// who opens a MODIFY order still gets true.
    /// </summary>
    private bool CanAddEditSo(int intOPType) {
        if(Var.gUser.SoAdd == 1 || Var.gUser.SoEdit == 1 || Var.gUser.IsAdmin == 1) {
            if(intOPType != Mode.OPType.VIEW) {
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// Called at the end of ReceiveData, once the mode is known. When editing is allowed, the
    /// keyword box also needs barcode support enabled. Otherwise the input and save controls and
    /// the three sync checkboxes are hidden. Print, preview and printer-settings buttons are gated
    /// separately by SoPrint or admin.
    /// </summary>
    private void Permission(int intOPType) {try {
      if(CanAddEditSo(intOPType)) {
        if(Var.gSysParas.EnabledBarcode) {
          txtKeywords.Visibility = System.Windows.Visibility.Visible;
        }else{
          txtKeywords.Visibility = System.Windows.Visibility.Hidden;
        }
        btnSelectGoods.Visibility = System.Windows.Visibility.Visible;
        btnSave.Visibility= System.Windows.Visibility.Visible;
      }else{
        txtKeywords.Visibility = System.Windows.Visibility.Hidden;
        btnSelectGoods.Visibility = System.Windows.Visibility.Hidden;
        btnSave.Visibility = System.Windows.Visibility.Hidden;
        chkSynWarehouse.Visibility = System.Windows.Visibility.Collapsed;
        chkSynOrderQTY.Visibility = System.Windows.Visibility.Collapsed;
        chkSynDiscountRate.Visibility = System.Windows.Visibility.Collapsed;
      }

      if(Var.gUser.SoPrint == 1 || Var.gUser.IsAdmin == 1) {
        btnPreview.Visibility = System.Windows.Visibility.Visible;
        btnPrint.Visibility = System.Windows.Visibility.Visible;
        btnPrinterSettings.Visibility= System.Windows.Visibility.Visible;
      }else{
        btnPreview.Visibility = System.Windows.Visibility.Collapsed;
        btnPrint.Visibility = System.Windows.Visibility.Collapsed;
        btnPrinterSettings.Visibility= System.Windows.Visibility.Collapsed;
      }

    } catch(Exception ex){MessageBox.Show(ex.Message);}
  }
    /// <summary>
    /// SysFunction fills both mcolCustomers and the combo. Clearing the global flag stops uc_Loaded
    /// from reloading again until some other screen sets it.
    /// </summary>
    private void LoadCustomers() {try {
      SysFunction.LoadCustomerToCol(mcolCustomers, cboCustomer, false, false);
      Var.NeedRefreshCustomer_SO = false;
    } catch(Exception ex){MessageBox.Show(ex.Message);}
  }
    /// <summary>
    /// Resets the line state and shows or collapses columns according to system parameters and the
    /// language ID. MysqlClass.CloseCnn is called before the customer, employee and account loaders
    /// and again in finally.
    /// </summary>
    private void InitCtrls() {try {
      mintSN = 0;
      mcolGoodsChose.Clear();
      if(Var.gSysParas.EnabledBarcode) {
        txtKeywords.Visibility = System.Windows.Visibility.Visible;
        grd.Columns[GRID_INDEX_BARCODE].Visibility = System.Windows.Visibility.Visible;
      }else{
        txtKeywords.Visibility = System.Windows.Visibility.Hidden;
        grd.Columns[GRID_INDEX_BARCODE].Visibility = System.Windows.Visibility.Collapsed;
      }
      MysqlClass.CloseCnn();

      LoadCustomers();
      UserClass.cboLoadEmployers(cboSales,true);
      // The salesperson defaults to the logged-in user. Both date pickers default to today.
      cboSales.SelectedValue = Var.gUser.UserID;
      dateShip.SelectedDate = DateTime.Now;
      dateVoucher.SelectedDate = DateTime.Now;
      //增加账户
      SettlementAccountClass.cboLoadData(cboSettlementAccount, false);
      // The settlement account label and combo start hidden. UpdateDispositRate shows them only
      // when a non-zero deposit is entered, and Save asks for an account only when the combo is
      // visible.
      txtSA.Visibility = Visibility.Hidden;
      cboSettlementAccount.Visibility = Visibility.Hidden;

      // Per-row discount columns and their sync checkbox appear only when single-row discount is
      // enabled and the language ID is 0. Otherwise all three are collapsed.
      if(Var.gSysParas.EnabledSingleRowDiscount && Var.gintCurLanguageID == 0)
      {
        grd.Columns[GRID_INDEX_DISCOUNT_RATE].Visibility = System.Windows.Visibility.Visible;
        grd.Columns[GRID_INDEX_DISCOUNTED_PRICE].Visibility = System.Windows.Visibility.Visible;
        chkSynDiscountRate.Visibility = System.Windows.Visibility.Visible;
      }
      else
      {
        grd.Columns[GRID_INDEX_DISCOUNT_RATE].Visibility = System.Windows.Visibility.Collapsed;
        grd.Columns[GRID_INDEX_DISCOUNTED_PRICE].Visibility = System.Windows.Visibility.Collapsed;
        chkSynDiscountRate.Visibility = System.Windows.Visibility.Collapsed;
      }
      //日文本版本不管是否启用单行折扣，都不显示
      if (Var.gintCurLanguageID == 0)
      {
        spDiscountForWhole.Visibility = Visibility.Visible;
      }
      else
      {
        spDiscountForWhole.Visibility = Visibility.Collapsed;
      }

      // With SeparateShipDateSO, each row carries its own ship date in the grid and the header
      // picker is hidden. Save then takes the earliest row date, and GetFlagForNeedSave hashes the
      // row dates instead of the header date.
      if(Var.gSysParas.SeparateShipDateSO) {
        grd.Columns[GRID_INDEX_SHIP_DATE].Visibility = System.Windows.Visibility.Visible;
        dateShip.Visibility = System.Windows.Visibility.Collapsed;
        chkSynShipDate.Visibility = System.Windows.Visibility.Visible;
      }else{
        grd.Columns[GRID_INDEX_SHIP_DATE].Visibility = System.Windows.Visibility.Collapsed;
        dateShip.Visibility = System.Windows.Visibility.Visible;
        chkSynShipDate.Visibility = System.Windows.Visibility.Collapsed;
      }

      // ItemsSource is set to null first so the grid drops its old binding before the collection
      // is attached again.
      grd.ItemsSource = null;
      grd.ItemsSource = mcolGoodsChose;
    } catch(Exception ex){MessageBox.Show(ex.Message);}finally{
      MysqlClass.CloseCnn();
    }
  }
    /// <summary>
    /// 加载指定订单的信息
    /// </summary>
    /// <param name="strOrderID"></param>
    private void LoadOrderDetail(string strOrderID, bool blnNeedCloseCnn = true) {
        // Rebuilds mcolGoodsChose from so_detail, ordered by row_id, so SNs 1..n follow the stored
        // row order. Passing blnNeedCloseCnn = false skips both CloseCnn calls, leaving connection
        // handling to the caller; the default closes it before and after.
        MySqlDataReader dr = null;
        try {
            if (blnNeedCloseCnn)
            {
                MysqlClass.CloseCnn();
            }

      // The removal queue is cleared along with the rows, so deletions queued against the previous
      // contents are not replayed on the next save.
      mcolGoodsChose.Clear();
      mcolGoodsRemove.Clear();
      // Goods are inner-joined to so_detail and filtered by owner_id, so a detail whose goods row
      // is missing for this owner produces no grid row. Units and brand are left joins and may
      // come back null.
      MySqlCommand cmd = new MySqlCommand("select so_detail.*, goods.goods_code,goods.model,goods.spec,goods.goods_name, goods.udf1 as goods_udf1,goods.udf2 as goods_udf2,goods.udf3 as goods_udf3,goods.udf4 as goods_udf4,goods.udf5 as goods_udf5, unit_s.unit_id as small_unit_id, unit_s.unit_name as small_unit_name, unit_b.unit_id as big_unit_id,unit_b.unit_name as big_unit_name, brand.brand_name,goods.enabled_double_units,goods.unit_conversion_rate, " +
        " so_detail.warehouse_id " +
        " from  goods " +
        " left join unit as unit_s on unit_s.unit_id=goods.small_unit_id " +
        " left join unit as unit_b on unit_b.unit_id=goods.big_unit_id "+
        " left join brand on brand.brand_id=goods.brand_id "+
        " inner join so_detail on so_detail.goods_id=goods.goods_id "+
        " where so_detail.soid=@soid and goods.owner_id = @owner_id order by so_detail.row_id", MysqlClass.Connection);
      cmd.Parameters.AddWithValue("@soid", strOrderID);
      cmd.Parameters.AddWithValue("@owner_id", Var.gstrOwnerID);
      dr = cmd.ExecuteReader();
      mintSN = 0;
      while (dr.Read()) {
        GoodsChoseClass dw = new GoodsChoseClass();
        mintSN++;
        dw.DetailID = dr["row_id"].ToString();
        dw.SN = mintSN.ToString();
        dw.RowNo = mintSN.ToString();
        dw.GoodsID = dr["goods_id"].ToString();
        // "SN-GoodsID", for example "3-1057". It is bound as the Tag of the warehouse combo, the
        // unit-switch image and the remove image. Their handlers split it on '-' to get back the
        // SN and the goods id.
        dw.SNAndGoodsID = mintSN.ToString() + "-" + dw.GoodsID;
        dw.BrandName = dr["brand_name"].ToString();
        dw.GoodsCode = dr["goods_code"].ToString();
        dw.GoodsName = dr["goods_name"].ToString();
        dw.Model = dr["model"].ToString();
        dw.Spec = dr["spec"].ToString();

        dw.SmallUnitID = dr["small_unit_id"].ToString();
        dw.SmallUnitName = dr["small_unit_name"].ToString();
        // Single-unit goods get a conversion rate of 1 and no big unit. Otherwise the rate is
        // rounded to the configured conversion-rate decimals.
        if (int.Parse(dr["enabled_double_units"].ToString()) == 0)
        {
          dw.EnabledDoubleUnits = false;
          dw.BigUnitID = null;
          dw.BigUnitName = null;
          dw.UnitConversionRate = 1;
        }
        else
        {
          dw.EnabledDoubleUnits = true;
          dw.BigUnitID = dr["big_unit_id"].ToString();
          dw.BigUnitName = dr["big_unit_name"].ToString();
          dw.UnitConversionRate = Math.Round(decimal.Parse(dr["unit_conversion_rate"].ToString()), Var.gSysParas.ConversationRateDecimalPlaces);
        }

        dw.UnitID = dr["unit_id"].ToString();
        // A stored unit equal to the small unit marks the row as using the small unit. Any other
        // unit id is shown with the big unit's name. UnsingSmallUnit is later passed to the
        // inventory and sale-price lookups.
        if (dw.UnitID.Equals(dw.SmallUnitID))
        {
          dw.UnitName = dw.SmallUnitName;
          dw.UnsingSmallUnit = true;
        }
        else
        {
          dw.UnitName = dw.BigUnitName;
          dw.UnsingSmallUnit = false;
        }

        // Numeric cells are stored as strings rounded to the configured decimals. Every
        // recalculation handler parses them back with decimal.Parse, so they must stay parseable.
        dw.QTY = Math.Round(decimal.Parse(dr["order_qty"].ToString()), Var.gSysParas.QtyDecimalPlaces).ToString();

        dw.UnitPrice = Math.Round(decimal.Parse(dr["unit_price"].ToString()), Var.gSysParas.PriceDecimalPlaces).ToString();
        // The discount rate is a percentage with two decimals, where 100 means no discount. The
        // handlers divide it by 100 before multiplying by the price.
        dw.DiscountRate = Math.Round(decimal.Parse(dr["discount_rate"].ToString()), 2).ToString();
        dw.PriceAfterDiscount = Math.Round(decimal.Parse(dr["price_after_discount"].ToString()), Var.gSysParas.PriceDecimalPlaces).ToString();
        dw.Amount = Math.Round(decimal.Parse(dr["amount"].ToString()), Var.gSysParas.AmountDecimalPlaces).ToString();

        dw.Remark = dr["remark"].ToString();

        dw.ShippedQTY = Math.Round(decimal.Parse(dr["shipped_qty"].ToString()), Var.gSysParas.QtyDecimalPlaces).ToString();
        dw.ShipDate = PblFunction.FormatDate(DateTime.Parse(dr["ship_date"].ToString()));
        if (!(dr["goods_udf1"] is DBNull))
        {
          dw.UDF1 = dr["goods_udf1"].ToString();
        }
        if (!(dr["goods_udf2"] is DBNull))
        {
          dw.UDF2 = dr["goods_udf2"].ToString();
        }
        if (!(dr["goods_udf3"] is DBNull))
        {
          dw.UDF3 = dr["goods_udf3"].ToString();
        }
        if (!(dr["goods_udf4"] is DBNull))
        {
          dw.UDF4 = dr["goods_udf4"].ToString();
        }
        if (!(dr["goods_udf5"] is DBNull))
        {
          dw.UDF5 = dr["goods_udf5"].ToString();
        }
        // A row is editable only when nothing has shipped and the mode is not VIEW. For example,
        // shipped 0 gives an editable row, and shipped 1.5 locks it. The sync loops also skip rows
        // where IsEnabled is false.
        dw.IsEnabled = decimal.Parse(dw.ShippedQTY) <= 0 && !(mintOPType == Mode.OPType.VIEW);
        dw.IsNewAdded = false;
        if (dw.EnabledDoubleUnits && dw.IsEnabled)
        {
          // The unit-switch icon appears only on editable double-unit rows.
          dw.IsVisibleForSwitchUnitIcon = true;
        }
        else
        {
          dw.IsVisibleForSwitchUnitIcon = false;
        }
        dw.WarehouseID = dr["warehouse_id"].ToString();
        // Resolved against the WarehouseSource resource that LoadWarehouse fills. The result is
        // null when the id is not in that list.
        dw.WarehouseName = GetWarehouseName(dw.WarehouseID);

        mcolGoodsChose.Add(dw);
      }
    
    } catch(Exception ex){MessageBox.Show(ex.Message);}finally{
            // The reader is closed before the connection, in finally, so it is closed on both
            // success and error.
            if (dr != null) {
                if (!dr.IsClosed) {
                    dr.Close();
                }
        dr = null;
      }
            if (blnNeedCloseCnn)
            {
                MysqlClass.CloseCnn();
            }
        }
    }
    /// <summary>
    /// 加载指定订单的基本信息
    /// </summary>
    /// <param name="strOrderID"></param>

    private void LoadOrderBaseInfo(string strOrderID, bool blnNeedCloseCnn = true) {
        // Fills the header controls for one order. The reader is closed explicitly before the
        // customer and address combos are set, so the lookups those combos trigger run after it.
        string strCustomerID = null;
        string strCustomerAddrID = null;
        MySqlDataReader dr = null;
        try {
            if (blnNeedCloseCnn)
            {
                MysqlClass.CloseCnn();
            }

      MySqlCommand cmd = new MySqlCommand("select so.*,user.fullname as sales_name " +
        " from so " +
        " left join user on user.user_id =so.sales_id " +
        " where so.soid=@soid", MysqlClass.Connection);
      cmd.Parameters.AddWithValue("@soid", strOrderID);
      dr = cmd.ExecuteReader();
      if (dr.Read()) {
        txtVoucherNo.Text = dr["voucher_no"].ToString();
        strCustomerID = dr["customer_id"].ToString();
        strCustomerAddrID = dr["customer_address_id"].ToString();
        // The salesperson is matched by display name through Text, not by user id as
        // cboSales.SelectedValue is elsewhere.
        cboSales.Text = dr["sales_name"].ToString();
        dateVoucher.SelectedDate = Convert.ToDateTime(dr["voucher_date"]);
        dateShip.SelectedDate = Convert.ToDateTime(dr["ship_date"]);
        txtDesc.Text = dr["description"].ToString();
      }
      if (dr != null) {
        if (!dr.IsClosed) {
          dr.Close();
        }
        dr = null;
      }
      cboCustomer.SelectedValue = strCustomerID;
      // The address list is loaded here only when the combo is still empty. Otherwise the
      // addresses already in the combo are used to match strCustomerAddrID.
      if (cboCustomerAddr.Items.Count <= 0)
      {
        CustomerClass.cboLoadCustomerAddr(cboCustomerAddr, strCustomerID, false);
      }
      cboCustomerAddr.SelectedValue = strCustomerAddrID;
    
    } catch(Exception ex){MessageBox.Show(ex.Message);}finally{
            if (dr != null) {
                if (!dr.IsClosed) {
                    dr.Close();
                }
        dr = null;
      }
            if (blnNeedCloseCnn)
            {
                MysqlClass.CloseCnn();
            }
        }
    }

    /// <summary>
    /// Copies the stored totals, whole-order rate, deposit and settlement account name into the
    /// footer. The footer focus flags are false at this point, so the rate and total handlers do
    /// not recompute. txtDiposit_TextChanged has no flag, so setting the deposit runs
    /// UpdateDispositRate and can reveal the account combo.
    /// </summary>
    private void LoadOrderAmount(string strOrderID, bool blnNeedCloseCnn = true)
    {
      MySqlDataReader dr = null;
      try {
        if (blnNeedCloseCnn)
        {
          MysqlClass.CloseCnn();
        }

        MySqlCommand cmd = new MySqlCommand(
          "select so.*,settlement_account.account_name from so " +
          " left join settlement_account on settlement_account.account_id=so.settlement_account_id " +
          " where soid=@soid", MysqlClass.Connection);
        cmd.Parameters.AddWithValue("@soid", strOrderID);
        dr = cmd.ExecuteReader();
        if (dr.Read())
        {
            txtTotalQty.Text = Math.Round(decimal.Parse(dr["total_order_qty"].ToString()), Var.gSysParas.QtyDecimalPlaces).ToString();
            txtTotalAmount.Text = Math.Round(decimal.Parse(dr["total_amount"].ToString()), Var.gSysParas.AmountDecimalPlaces).ToString();

            txtDiscountRateWhole.Text = Math.Round(decimal.Parse(dr["discount_rate_for_whole"].ToString()), 2).ToString();
            txtTotalAmountAfterDiscount.Text = Math.Round(decimal.Parse(dr["total_amount_after_discount"].ToString()), Var.gSysParas.AmountDecimalPlaces).ToString();

            txtDiposit.Text = Math.Round(decimal.Parse(dr["deposit"].ToString()), Var.gSysParas.AmountDecimalPlaces).ToString();
            cboSettlementAccount.Text = dr["account_name"].ToString();
        }
      
      } catch(Exception ex){MessageBox.Show(ex.Message);}finally{
            if (dr != null) {
                if (!dr.IsClosed) {
                    dr.Close();
                }
        dr = null;
      }
            if (blnNeedCloseCnn)
            {
                MysqlClass.CloseCnn();
            }
        }
    }
    /// <summary>
    /// 根据仓库编号和商品ID获取指定仓库此商品的库存
    /// </summary>
    /// <param name="strWarehouseID"></param>
    /// <param name="strGoodsID"></param>
    private void ShowInventory(string strWarehouseID, string strSN, string strGoodsID) {try {
      // Finds the row with the given SN and stores its stock in QTYInStock. The row's unit choice
      // is passed so the figure matches the row's unit. It stops at the first match.
      for (int i = 0; i < mcolGoodsChose.Count; i++) {
        if (mcolGoodsChose[i].SN.Equals(strSN)) {
          mcolGoodsChose[i].QTYInStock = GoodsClass.GetInventory(strGoodsID, mcolGoodsChose[i].UnsingSmallUnit, true, false, strWarehouseID,false);
          break;
        }
      }
    } catch(Exception ex){MessageBox.Show(ex.Message);}
  }
    /// <summary>
    /// 根据商品ID加载该商品的基本信息,添加到购物车
    /// </summary>
    /// <param name="strGoodsID"></param>
    /// <returns></returns>
    public bool AddToCart(string strGoodsID)
    {
      // Builds one new line from the goods row, prices it, picks a warehouse, appends it and shows
      // its stock. Returns false only when the user declines adding a duplicate. On success the
      // totals are recomputed later, either by SelectGoods through mblnNeedToRefreshTotalQTY or
      // directly by txtKeywords_KeyDown.
      string strWhichMaxStock = null, strRetailPrice;
      MySqlDataReader dr = null;
      bool blnResult = false;
      try {
        // When the goods is already on the order, the user is asked to confirm. No returns false,
        // and Yes adds a second row with its own SN.
        for(int i = 0; i < mcolGoodsChose.Count; i++) {
          if(mcolGoodsChose[i].GoodsID.Equals(strGoodsID)) {
            if(MessageBox.Show(PblFunction.ReadTextFromLanguage("30212")
            +"\n" + PblFunction.ReadTextFromLanguage("30213") + mcolGoodsChose[i].GoodsCode
            +"\n" + PblFunction.ReadTextFromLanguage("10072") + mcolGoodsChose[i].GoodsName,PblFunction.ReadTextFromLanguage("30021"),MessageBoxButton.YesNo)==MessageBoxResult.No)
            {
              return false;
            }
            break;
          }
        }
        MysqlClass.CloseCnn();
        MySqlCommand cmd = new MySqlCommand("select goods.*, unit_s.unit_id as small_unit_id, unit_s.unit_name as small_unit_name, unit_b.unit_id as big_unit_id,unit_b.unit_name as big_unit_name, brand.brand_name " +
          " from  goods " +
          " left join unit as unit_s on unit_s.unit_id=goods.small_unit_id " +
          " left join unit as unit_b on unit_b.unit_id=goods.big_unit_id "+
          " left join brand on brand.brand_id=goods.brand_id "+
          " where goods_id=@goods_id", MysqlClass.Connection);
        cmd.Parameters.AddWithValue("@goods_id", strGoodsID);
        dr = cmd.ExecuteReader();
        if (dr.Read()) {
          GoodsChoseClass goodsClass = new GoodsChoseClass();
          // The SN is incremented before use, so a new row continues after the highest serial
          // given so far. A null DetailID marks a row with no so_detail record yet.
          mintSN++;
          goodsClass.DetailID = null;
          goodsClass.SN = mintSN.ToString();
          goodsClass.GoodsID = strGoodsID;
          goodsClass.SNAndGoodsID = mintSN.ToString() + "-" + strGoodsID;

          goodsClass.BrandName = dr["brand_name"].ToString();
          goodsClass.GoodsCode = dr["goods_code"].ToString();
          goodsClass.GoodsName = dr["goods_name"].ToString();
          goodsClass.Model = dr["model"].ToString();
          goodsClass.Spec = dr["spec"].ToString();
          goodsClass.Remark = dr["remark"].ToString();
          goodsClass.SmallUnitID = dr["small_unit_id"].ToString();
          goodsClass.SmallUnitName = dr["small_unit_name"].ToString();
          if (int.Parse(dr["enabled_double_units"].ToString()) == 0)
          {
            goodsClass.EnabledDoubleUnits = false;
            goodsClass.BigUnitID = null;
            goodsClass.BigUnitName = null;
            goodsClass.UnitConversionRate = 1;
          }
          else
          {
            goodsClass.EnabledDoubleUnits = true;
            goodsClass.BigUnitID = dr["big_unit_id"].ToString();
            goodsClass.BigUnitName = dr["big_unit_name"].ToString();
            goodsClass.UnitConversionRate = Math.Round(decimal.Parse(dr["unit_conversion_rate"].ToString()), Var.gSysParas.ConversationRateDecimalPlaces);
          }

          if (!(dr["udf1"] is DBNull)) {
            goodsClass.UDF1 = dr["udf1"].ToString();
          }
          if (!(dr["udf2"] is DBNull)) {
            goodsClass.UDF2 = dr["udf2"].ToString();
          }
          if (!(dr["udf3"] is DBNull)) {
            goodsClass.UDF3 = dr["udf3"].ToString();
          }
          if (!(dr["udf4"] is DBNull)) {
            goodsClass.UDF4 = dr["udf4"].ToString();
          }
          if (!(dr["udf5"] is DBNull)) {
            goodsClass.UDF5 = dr["udf5"].ToString();
          }

          goodsClass.UnitID = goodsClass.SmallUnitID; //默认开券采用第一级单位基础出库
          goodsClass.UnitName = goodsClass.SmallUnitName;
          goodsClass.UnsingSmallUnit = true;


          // New rows start with quantity 1, nothing shipped and today's ship date.
          goodsClass.QTY = Math.Round(decimal.Parse("1.000000"), Var.gSysParas.QtyDecimalPlaces).ToString();
          goodsClass.ShippedQTY = Math.Round(decimal.Parse("0.000000"), Var.gSysParas.QtyDecimalPlaces).ToString();
          goodsClass.ShipDate = PblFunction.FormatDate(DateTime.Now);

          goodsClass.IsEnabled = true;
          goodsClass.IsNewAdded = true;
          if (goodsClass.EnabledDoubleUnits && goodsClass.IsEnabled)
          {
            goodsClass.IsVisibleForSwitchUnitIcon = true;
          }
          else
          {
            goodsClass.IsVisibleForSwitchUnitIcon = false;
          }

          // Without a selected customer, the price is the goods' retail_price, with null or blank
          // read as "0". With a customer, it comes from CustomerClass.GetSalePrice for the small
          // unit. Both branches close the reader before any further query runs.
          if (cboCustomer.SelectedValue == null) {
            if(dr["retail_price"] is DBNull || dr["retail_price"].ToString().Length <= 0) {
              strRetailPrice = "0";
            }else{
              strRetailPrice = dr["retail_price"].ToString();
            }
            goodsClass.UnitPrice = strRetailPrice;
            if (dr != null && !dr.IsClosed) {
              dr.Close();
            }
          } else {
            if (dr != null && !dr.IsClosed) {
              dr.Close();
            }
            goodsClass.UnitPrice = CustomerClass.GetSalePrice(cboCustomer.SelectedValue.ToString(), strGoodsID, goodsClass.UnitID, true);
          }

          // A blank price becomes zero. Any other price is rounded to the configured price
          // decimals before the amount is derived from it.
          if (goodsClass.UnitPrice == null || goodsClass.UnitPrice.Length == 0) {
            goodsClass.UnitPrice = Math.Round(decimal.Parse("0.000000"), Var.gSysParas.PriceDecimalPlaces).ToString();
          }
          else
          {
            goodsClass.UnitPrice = Math.Round(decimal.Parse(goodsClass.UnitPrice), Var.gSysParas.PriceDecimalPlaces).ToString();
          }

          // A rate of 100.00 makes the discounted price equal the unit price. For example, price
          // 12.50 and quantity 1 give an amount of 12.50.
          goodsClass.DiscountRate = "100.00";
          goodsClass.PriceAfterDiscount = goodsClass.UnitPrice;
          goodsClass.Amount = Math.Round(decimal.Parse(goodsClass.PriceAfterDiscount) * decimal.Parse(goodsClass.QTY), Var.gSysParas.AmountDecimalPlaces).ToString();

          // The warehouse with the most stock comes back as one "id-name" string that is split on
          // '-'. When it yields no id, the owner's valid warehouse with the lowest warehouse_id is
          // used instead.
          strWhichMaxStock = GoodsClass.WhichWarehouseHasMaxStock(strGoodsID);
          if (strWhichMaxStock != null) {
            goodsClass.WarehouseID = PblFunction.SeparateStr(strWhichMaxStock, 0, '-');
            goodsClass.WarehouseName = PblFunction.SeparateStr(strWhichMaxStock, 1, '-');
          }
          if (goodsClass.WarehouseID == null) {
            MySqlCommand cmdWarehouse = new MySqlCommand("select warehouse_id,warehouse_name from warehouse " +
              " where is_valid=1 and owner_id=@owner_id " +
              " order by warehouse_id asc limit 0,1", MysqlClass.Connection);
            cmdWarehouse.Parameters.AddWithValue("@owner_id", Var.gstrOwnerID);
            dr = cmdWarehouse.ExecuteReader(); //数据库中默认仓库为总仓库,但编号小的不一定为总仓库
            if (dr.Read()) {
              goodsClass.WarehouseID = dr["warehouse_id"].ToString();
              goodsClass.WarehouseName = dr["warehouse_name"].ToString();
            }
            if (dr != null) {
              if (!dr.IsClosed) {
                dr.Close();
              }
              dr = null;
            }
          }


          

          mcolGoodsChose.Add(goodsClass);
          txtTotalRows.Text=mcolGoodsChose.Count.ToString();
          // Rows are renumbered after the append. The new row's stock is then looked up for the
          // warehouse just chosen.
          UpdateAllRowNo();

          ShowInventory(goodsClass.WarehouseID, goodsClass.SN, goodsClass.GoodsID);
        }
        
        mblnNeedToRefreshTotalQTY = true;
        blnResult = true;
      
      } catch(Exception ex){MessageBox.Show(ex.Message);}finally{
            if (dr != null && !dr.IsClosed) {
                dr.Close();
            }
        // The grid is scrolled to the last row in finally, so it scrolls even when the add was
        // declined or failed.
        SysFunction.DatagridScrollIntoRow(grd, mcolGoodsChose.Count-1);
        MysqlClass.CloseCnn();
      }
      return blnResult;
    }

    /// <summary>
    /// 加载全部仓库
    /// </summary>
    /// <param name="blnNeedCloseCnn"></param>
    private void LoadWarehouse(bool blnNeedCloseCnn = true)
    {
      // Clears and refills the application-wide WarehouseSource collection in place, ordered by
      // name. Every grid warehouse combo bound to that resource sees the new list. The as-cast
      // yields null if the resource holds another type, and the exception that follows is shown in
      // a message box.
      MySqlDataReader dr = null;
      try {
        if (blnNeedCloseCnn)
        {
          MysqlClass.CloseCnn();
        }
        WarehouseCollection li = Application.Current.Resources["WarehouseSource"] as WarehouseCollection;
        li.Clear();
        MySqlCommand cmd = new MySqlCommand("select * from warehouse where is_valid=1 and owner_id=@owner_id order by warehouse_name ", MysqlClass.Connection);
        cmd.Parameters.AddWithValue("@owner_id", Var.gstrOwnerID);
        dr = cmd.ExecuteReader();
        while (dr.Read()) {
          WarehouseClass first = new WarehouseClass();
          first.WarehouseID = dr["warehouse_id"].ToString();
          first.WarehouseName = dr["warehouse_name"].ToString();
          li.Add(first);
        }
        Application.Current.Resources["WarehouseSource"] = li;

      }
      catch (Exception ex) { MessageBox.Show(ex.Message); }
      finally
      {
        if (dr != null && !dr.IsClosed) {
          dr.Close();
        }
        if (blnNeedCloseCnn)
        {
          MysqlClass.CloseCnn();
        }
      }

    }
    /// <summary>
    /// 仓库列表
    /// </summary>
    /// <param name="strWarehouseID"></param>
    /// <returns></returns>
    private string GetWarehouseName(string strWarehouseID)
    {
      // Linear search of WarehouseSource by id. Returns the first match's name, or null.
      int i = 0;
      string strReturn = null;

      try
      {
        WarehouseCollection li = Application.Current.Resources["WarehouseSource"] as WarehouseCollection;  // as 作用是类型转换（是一种显示转换）
        for (i = 0; i < li.Count; i++)
        {
          if (li[i].WarehouseID.Equals(strWarehouseID))
          {
            strReturn = li[i].WarehouseName;
            break;
          }
        }

      }
      catch (Exception ex)
      {
        MessageBox.Show(ex.Message);
      }
      return strReturn;
    }

    /// <summary>
    /// 保存数据
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void btnSave_Click(object sender, RoutedEventArgs e)
    {
      // Save shows its own success message here and clears the wait cursor afterwards, using its
      // default arguments.
      Save();
    }
    /// <summary>
    /// 数据清理
    /// </summary>
    private void ClearData()
    {try {
      // Runs after a successful ADD save. It clears the lines and footer, restores the whole-order
      // rate to 100.00 and resets mintSN, but leaves the customer, salesperson, voucher date and
      // address as chosen. Clearing txtDiposit raises its TextChanged, which hides the settlement
      // account again.
      dateShip.SelectedDate = null;
      mcolGoodsChose.Clear();
      txtTotalQty.Text = "";
      txtTotalAmount.Text = "";

      txtTotalAmountAfterDiscount.Text = "";
      txtDiscountRateWhole.Text = "100.00";
      txtDiposit.Text = "";
      txtDesc.Text = "";
      mintSN = 0;
    } catch(Exception ex){MessageBox.Show(ex.Message);}
  }
    private void txtPrice_PreviewTextInput(object sender, TextCompositionEventArgs e) {

    }

    private void txtRetailPriceBigUnit_LostFocus(object sender, RoutedEventArgs e)
    {

    }

    private void uc_Loaded(object sender, RoutedEventArgs e) {try {
      // Reloads customers only when another screen has set Var.NeedRefreshCustomer_SO since the
      // last load.
      if (Var.NeedRefreshCustomer_SO) {
        LoadCustomers();
      }
    } catch(Exception ex){MessageBox.Show(ex.Message);}
  }
    /// <summary>
    /// 更新合计数量和合计金额
    /// </summary>
    private void UpdateTotalQtyAmount()
    {
      // Sums QTY and Amount over every row, then applies the whole-order rate. For example,
      // amounts 30 and 70 with a rate of 95 give a total of 100 and an after-discount total of 100
      // × 0.95 = 95.00. A blank rate is first reset to 100.00. Quantities are added as they are,
      // regardless of each row's unit.
      int i = 0;
      decimal decTotalQty = 0;
      decimal decTotalAmount = 0;
      decimal decDiscountRateWholeOrder = 0;
      decimal decTotalAmountAfterDiscount = 0;

      try {
        for (i = 0; i < mcolGoodsChose.Count; i++) {
          decTotalQty += decimal.Parse(mcolGoodsChose[i].QTY);
          decTotalAmount += decimal.Parse(mcolGoodsChose[i].Amount);
        }
        txtTotalRows.Text = mcolGoodsChose.Count.ToString();
        txtTotalQty.Text = Math.Round(decTotalQty, Var.gSysParas.QtyDecimalPlaces).ToString();
        txtTotalAmount.Text = Math.Round(decTotalAmount, Var.gSysParas.AmountDecimalPlaces).ToString();
        if(txtDiscountRateWhole.Text.Length <= 0) {
          txtDiscountRateWhole.Text = "100.00";
        }
        decDiscountRateWholeOrder = decimal.Parse(txtDiscountRateWhole.Text) / 100;
        decTotalAmountAfterDiscount = decTotalAmount * decDiscountRateWholeOrder;
        txtTotalAmountAfterDiscount.Text = Math.Round(decTotalAmountAfterDiscount, Var.gSysParas.AmountDecimalPlaces).ToString();

      
      } catch(Exception ex){MessageBox.Show(ex.Message);}
    }
    /// <summary>
    /// 仓库
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void cboWarehouseGrd_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      // The combo's Tag holds "SN-GoodsID". With no selection or no Tag, the handler returns. It
      // refreshes stock for the changed row only. With sync checked, the same warehouse is copied
      // to every other editable row, but their stock figures are left as they were.
      string strWarehouseID, strWarehouseName;
      string strGoodsID = null;

      try {
        if ((sender as ComboBox).SelectedItem == null) {
          return;
        }
        strWarehouseID = ((WarehouseClass)(sender as ComboBox).SelectedItem).WarehouseID;
        strWarehouseName = ((WarehouseClass)(sender as ComboBox).SelectedItem).WarehouseName;
        string strSN;
        if ((sender as ComboBox).Tag!=null) {
          string strSNAndGoodsID = (sender as ComboBox).Tag.ToString();
          strSN = PblFunction.SeparateStr(strSNAndGoodsID, 0, '-');
          strGoodsID = PblFunction.SeparateStr(strSNAndGoodsID, 1, '-');
        }else{
          return;
        }
        ShowInventory(strWarehouseID, strSN, strGoodsID);

        if(chkSynWarehouse.IsChecked == true) { //同步其它的商品,使用和本行相同的仓库
          for(int i = 0; i < mcolGoodsChose.Count; i++) {
            if(mcolGoodsChose[i].IsEnabled) {
              if(!strSN.Equals(mcolGoodsChose[i].SN)) {
                mcolGoodsChose[i].WarehouseID = strWarehouseID;
                mcolGoodsChose[i].WarehouseName = strWarehouseName;
              }
            }
          }
        }
      } catch(Exception ex){MessageBox.Show(ex.Message);}
    }

    /// <summary>
    /// 选择货品
    /// </summary>
    /// <param name="strKeywords"></param>
    
    private void SelectGoods(string strKeywords = null)
    {
         //用于当输入的是简易英文检索词，获取相关候选商品
      try {
        // The dialog receives this control so it can call AddToCart for each chosen goods item.
        // strKeywords pre-fills its search. ShowDialog blocks, so the totals check below runs
        // after the user closes it.
        SelectGoodsWindow oModule = new SelectGoodsWindow();
        oModule.Owner = Window.GetWindow(this) as MainWindow;
        oModule.ReceiveData(this, 1, strKeywords,null);
        oModule.ShowDialog();
        //改心商品列表后，刷新商品金额
        if (mblnNeedToRefreshTotalQTY) {
          UpdateTotalQtyAmount();
          mblnNeedToRefreshTotalQTY = false;
        }
      } catch(Exception ex){MessageBox.Show(ex.Message);}
    }
    private void btnSelectGoods_Click(object sender, RoutedEventArgs e) {
      SelectGoods();
    }

    /// <summary>
    /// 客户
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void cboCustomer_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      try {
        // A null selection returns early. An empty value clears the address combo, and any other
        // customer reloads that customer's addresses.
        if ((sender as ComboBox).SelectedValue == null) {
          return;
        }
        if ((sender as ComboBox).SelectedValue.ToString().Length <= 0) {
          cboCustomerAddr.ItemsSource = null;
          cboCustomerAddr.Items.Clear();
        } else {
          CustomerClass.cboLoadCustomerAddr(cboCustomerAddr,(sender as ComboBox).SelectedValue.ToString(), true);
        }
      } catch(Exception ex){MessageBox.Show(ex.Message);}
    }

    /// <summary>
    /// Tag holds the plain SN here, not "SN-GoodsID". The new unit price reaches the row through
    /// binding, and this handler derives the rest. For example, price 20 at rate 90 with quantity 3
    /// gives a discounted price of 20 × 0.90 = 18.00 and an amount of 54.00. Blank text is ignored
    /// until a number is typed.
    /// </summary>
    private void txtUnitPrice_TextChanged(object sender, TextChangedEventArgs e) {
      int i = 0;
      decimal decQTY = 0, decUnitPrice = 0;
      decimal decDiscountRate = 0, decPriceAfterDiscount = 0;
      decimal decAmount = 0;
      TextBox t;
      string strNewValue, strSN;

      try {
        if (mblnGotFocusUnitPrice == false) {
          return;
        }

        t = sender as TextBox;
        strNewValue = t.Text.Trim().ToString();
        if (strNewValue.Length <= 0) {
          return;
        }
        decUnitPrice = decimal.Parse(strNewValue);
        strSN = t.Tag.ToString();
        for (i = 0; i < mcolGoodsChose.Count; i++) {
          if (mcolGoodsChose[i].SN.Equals(strSN)) {
            decQTY = decimal.Parse(mcolGoodsChose[i].QTY);
            decDiscountRate = decimal.Parse(mcolGoodsChose[i].DiscountRate) / 100;
            decPriceAfterDiscount = Math.Round(decUnitPrice * decDiscountRate, Var.gSysParas.PriceDecimalPlaces);
            decAmount = Math.Round(decQTY * decPriceAfterDiscount, Var.gSysParas.AmountDecimalPlaces);
            mcolGoodsChose[i].PriceAfterDiscount = decPriceAfterDiscount.ToString();
            mcolGoodsChose[i].Amount = decAmount.ToString();
            break;
          }
        }
        UpdateTotalQtyAmount();
      } catch(Exception ex){MessageBox.Show(ex.Message);}
    }
    /// <summary>
    /// Clearing the flag stops later binding-driven changes to this textbox from recomputing the
    /// row.
    /// </summary>
    private void txtUnitPrice_LostFocus(object sender, RoutedEventArgs e) {try {
      mblnGotFocusUnitPrice = false;
    } catch(Exception ex){MessageBox.Show(ex.Message);}
  }
    /// <summary>
    /// With sync checked, every editable row takes the typed quantity, the edited row through
    /// binding, and each row's amount is recomputed with that row's own discounted price. For
    /// example, quantity 5 on rows priced 2 and 3 gives 10 and 15. Without sync, only the edited
    /// row changes.
    /// </summary>
    private void txtOrderQTY_TextChanged(object sender, TextChangedEventArgs e)
    {try {
      int i = 0;
      decimal decOrderQTY;
      string strNewValue;
      string strSN;      
      TextBox t;

      if (mblnGotFocusQty == false) {
        return;
      }

      t = sender as TextBox;      
      strNewValue = t.Text.Trim().ToString();
      if (strNewValue.Length <= 0) {
        return;
      }
      strSN = t.Tag.ToString();

      decOrderQTY = decimal.Parse(strNewValue);

      for (i = 0; i < mcolGoodsChose.Count; i++) {
        if(chkSynOrderQTY.IsChecked == true) {
          if(mcolGoodsChose[i].IsEnabled) {
            if(!mcolGoodsChose[i].SN.Equals(strSN)) {
              mcolGoodsChose[i].QTY = decOrderQTY.ToString();
            }
            mcolGoodsChose[i].Amount = Math.Round(decOrderQTY * decimal.Parse(mcolGoodsChose[i].PriceAfterDiscount), Var.gSysParas.AmountDecimalPlaces).ToString();
          }
        }else{
          if(mcolGoodsChose[i].SN.Equals(strSN)) {
            mcolGoodsChose[i].Amount = Math.Round(decOrderQTY * decimal.Parse(mcolGoodsChose[i].PriceAfterDiscount), Var.gSysParas.AmountDecimalPlaces).ToString();
            break;
          }
        }
      }
      UpdateTotalQtyAmount();
    } catch(Exception ex){MessageBox.Show(ex.Message);}
  }
    /// <summary>
    /// 用于处理当在订单数量框中输入空值时，使其恢复为1
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void txtOrderQTY_LostFocus(object sender, RoutedEventArgs e)
    {
      try {
        if ((sender as TextBox).Text.Trim().ToString().Length <= 0) {
          (sender as TextBox).Text = Math.Round(decimal.Parse("1"), Var.gSysParas.QtyDecimalPlaces).ToString();
        }
        // The flag is cleared only after the empty box is reset to 1. That programmatic value
        // still passes the focus gate, so txtOrderQTY_TextChanged recomputes the row amount for
        // quantity 1.
        mblnGotFocusQty = false;
      } catch(Exception ex){MessageBox.Show(ex.Message);}
    }
    /// <summary>
    /// 单一折扣
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void txtDiscountRate_TextChanged(object sender, TextChangedEventArgs e)
    {
      // The rate is a percentage. Each affected row gets a discounted price of unit price × rate /
      // 100 and an amount of quantity × that price. For example, unit 25 at rate 80 with quantity
      // 2 gives 20.00 and 40.00. With sync checked, every editable row receives the same rate;
      // otherwise only the edited row changes.
      int i = 0;
      decimal decUnitPriceAfterDiscount = 0;
      decimal decAmount = 0;
      decimal decNewValue = 0;
      decimal decUnitPrice = 0;
      decimal decQTY;
      string strSN;
      string strNewValue;
      TextBox t;

      try {
        if (mblnGotFocusDicountRate == false) {
          return;
        }
        t = sender as TextBox;
        strNewValue = t.Text.Trim().ToString();
        if (strNewValue.Length <= 0) {
          return;
        }
        decNewValue = decimal.Parse(strNewValue);
        strSN = t.Tag.ToString();
        for (i = 0; i < mcolGoodsChose.Count; i++) {
          if (chkSynDiscountRate.IsChecked == true) { //该行折扣变化后,更新其它行的折扣
            if (mcolGoodsChose[i].IsEnabled)
            {
              decQTY = decimal.Parse(mcolGoodsChose[i].QTY);
              decUnitPriceAfterDiscount = Math.Round(decimal.Parse(mcolGoodsChose[i].UnitPrice) * (decNewValue / 100), Var.gSysParas.PriceDecimalPlaces);
              decAmount = Math.Round(decQTY * decUnitPriceAfterDiscount, Var.gSysParas.AmountDecimalPlaces);
              if (!mcolGoodsChose[i].SN.Equals(strSN))
              {
                mcolGoodsChose[i].DiscountRate = decNewValue.ToString();
              }
              
              mcolGoodsChose[i].PriceAfterDiscount = decUnitPriceAfterDiscount.ToString();
              mcolGoodsChose[i].Amount = decAmount.ToString();
            }
          } else {
            if (mcolGoodsChose[i].SN.Equals(strSN))
            {
              decQTY = decimal.Parse(mcolGoodsChose[i].QTY);

              decUnitPriceAfterDiscount = Math.Round(decimal.Parse(mcolGoodsChose[i].UnitPrice) * (decNewValue / 100), Var.gSysParas.PriceDecimalPlaces);
              decAmount = Math.Round(decQTY * decUnitPriceAfterDiscount, Var.gSysParas.AmountDecimalPlaces);
              mcolGoodsChose[i].PriceAfterDiscount = decUnitPriceAfterDiscount.ToString();
              mcolGoodsChose[i].Amount = decAmount.ToString();
              break;
            }
          }
        }
        UpdateTotalQtyAmount();
      } catch(Exception ex){MessageBox.Show(ex.Message);}
    }

    /// <summary>
    /// Works backwards from a typed discounted price. The rate becomes new price / unit price ×
    /// 100, rounded to two places, and the amount becomes quantity × new price. For example, unit
    /// 50 and typed 40 give a rate of 80.00. A zero unit price returns before the totals are
    /// refreshed, leaving that row unchanged.
    /// </summary>
    private void txtUnitPriceAfterDiscount_TextChanged(object sender, TextChangedEventArgs e) {
      int i = 0;
      decimal decNewValue = 0, decQTY = 0, decUnitPrice;
      decimal decDiscountRate;
      TextBox t;
      string strNewValue, strSN;

      try {
        if (mblnGotFocusDisPrice == false) {
          return;
        }
        t = sender as TextBox;
        strNewValue = t.Text.Trim().ToString();
        if (strNewValue.Length <= 0) {
          return;
        }
        decNewValue = decimal.Parse(strNewValue);

        strSN = t.Tag.ToString();
        for (i = 0; i < mcolGoodsChose.Count; i++) {
          if (mcolGoodsChose[i].SN.Equals(strSN)) {
            decQTY = decimal.Parse(mcolGoodsChose[i].QTY);
            decUnitPrice = decimal.Parse(mcolGoodsChose[i].UnitPrice);
            if (decUnitPrice == 0) {
              return;
            }
            decDiscountRate = (decNewValue / decUnitPrice) * 100;
            mcolGoodsChose[i].DiscountRate = Math.Round(decDiscountRate, 2).ToString();
            mcolGoodsChose[i].Amount = Math.Round(decQTY * decNewValue, Var.gSysParas.AmountDecimalPlaces).ToString();
            break;
          }
        }
        UpdateTotalQtyAmount();
      } catch(Exception ex){MessageBox.Show(ex.Message);}
    }

    /// <summary>
    /// Works backwards from a typed amount. The discounted price is amount / quantity, and the rate
    /// is that price / unit price × 100. For example, amount 90 with quantity 4 gives 22.50, and
    /// against a unit price of 25 that is 90.00. Zero quantity returns without changes, and a zero
    /// unit price sets the rate to 100.00.
    /// </summary>
    private void txtAmount_TextChanged(object sender, TextChangedEventArgs e) {
      int i = 0;
      decimal decQTY = 0, decUnitPriceAfterDiscount = 0, decDiscountRate, decUnitPrice = 0, decNewValue = 0;
      TextBox t;
      string strNewValue, strSN;

      try {
        if (mblnGotFocusAmount == false) {
          return;
        }

        t = sender as TextBox;
        strNewValue = t.Text.Trim().ToString();
        if (strNewValue.Length <= 0) {
          return;
        }
        decNewValue = Math.Round(decimal.Parse(strNewValue), Var.gSysParas.AmountDecimalPlaces);
        strSN = t.Tag.ToString();

        for (i = 0; i < mcolGoodsChose.Count; i++) {
          if (mcolGoodsChose[i].SN.Equals(strSN)) {
            decQTY = decimal.Parse(mcolGoodsChose[i].QTY);
            if (decQTY == 0) {
              return;
            }
            decUnitPriceAfterDiscount = Math.Round(decNewValue / decQTY, Var.gSysParas.PriceDecimalPlaces);
            decUnitPrice = decimal.Parse(mcolGoodsChose[i].UnitPrice);
            if (decUnitPrice != 0) {
              decDiscountRate = (decUnitPriceAfterDiscount / decUnitPrice) * 100;
            } else {
              decDiscountRate = Math.Round(decimal.Parse("100.00"), 2);
            }

            mcolGoodsChose[i].DiscountRate = Math.Round(decDiscountRate, 2).ToString();
            mcolGoodsChose[i].PriceAfterDiscount = Math.Round(decUnitPriceAfterDiscount, Var.gSysParas.PriceDecimalPlaces).ToString();
            break;
          }
        }
        UpdateTotalQtyAmount();
      } catch(Exception ex){MessageBox.Show(ex.Message);}
    }

    /// <summary>
    /// Shares mblnGotFocusRateForWhole with the txtDiscountRateWhole handlers. It writes total ×
    /// rate / 100 without applying Math.Round, unlike txtDiscountRateWhole_TextChanged. That write
    /// does not trigger the reverse calculation, because the after-discount box is not focused.
    /// </summary>
    private void txtDiscountRateWholeOrder_TextChanged(object sender, TextChangedEventArgs e)
    {
      decimal decDiscountRateWholeOrder = 0;
      decimal decTotalAmount = 0;

      try {
        if (mblnGotFocusRateForWhole == false) {
          return;
        }
        string strRate = (sender as TextBox).Text.Trim().ToString();
        if (strRate.Length <= 0) {
          return;
        }
        decDiscountRateWholeOrder = decimal.Parse(strRate) / 100;
        decTotalAmount = decimal.Parse(txtTotalAmount.Text);
        txtTotalAmountAfterDiscount.Text = (decTotalAmount * decDiscountRateWholeOrder).ToString();
      } catch(Exception ex){MessageBox.Show(ex.Message);}
    }

    /// <summary>
    /// Derives the whole-order rate from a typed after-discount total, as after / total × 100
    /// rounded to two places. For example, 180 against 200 gives 90.00. Nothing happens when either
    /// figure is zero or negative. Writing the rate does not loop back, because the rate box's
    /// focus flag is false while this box has focus.
    /// </summary>
    private void txtTotalAmountAfterDiscount_TextChanged(object sender, TextChangedEventArgs e) {
      decimal decTotalAmountAfterDiscount = 0, decTotalAmount = 0;

      try {
        if (mblnGotFocusTotalDisAmount == false) {
          return;
        }

        string strDiscountTotalAmount = (sender as TextBox).Text.Trim().ToString();
        if (strDiscountTotalAmount.Length <= 0) {
          return;
        }
        decTotalAmountAfterDiscount = Math.Round(decimal.Parse(strDiscountTotalAmount), Var.gSysParas.AmountDecimalPlaces);
        if (decTotalAmountAfterDiscount <= 0) {
          return;
        }
        if (txtDiscountRateWhole == null) {
          return;
        }
        decTotalAmount = Math.Round(decimal.Parse(txtTotalAmount.Text),Var.gSysParas.AmountDecimalPlaces);
        if (decTotalAmount > 0) {
          txtDiscountRateWhole.Text = Math.Round((decTotalAmountAfterDiscount / decTotalAmount) * 100, 2).ToString();
        }
      } catch(Exception ex){MessageBox.Show(ex.Message);}
    }

    /// <summary>
    /// 转换商品交易单位,大小单位转换
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void imgSwitchUnit_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      // Toggles the row between its small and big unit, then re-prices it through
      // CustomerClass.GetSalePrice for the new unit, passing a null customer when none is
      // selected. The quantity number is kept as typed, not converted. The row's rate is
      // reapplied, so a new price of 120 at rate 90 with quantity 2 gives 108 and 216. Stock and
      // totals are refreshed afterwards.
      int i = 0;
      string strSN;
      string strCurUnitID, strCurUnitName;
      string strGoodsID, strSmallUnitID, strSmallUnitName, strBigUnitID, strBigUnitName;

      try
      {
        MysqlClass.CloseCnn();

        string strSNAndGoodsID = (sender as Image).Tag.ToString();

        strSN = PblFunction.SeparateStr(strSNAndGoodsID, 0, '-');
        strGoodsID = PblFunction.SeparateStr(strSNAndGoodsID, 1, '-');
        for (i = 0; i < mcolGoodsChose.Count; i++)
        {
          if (mcolGoodsChose[i].SN.Equals(strSN))
          {
            strCurUnitID = mcolGoodsChose[i].UnitID;
            strCurUnitName = mcolGoodsChose[i].UnitName;
            strSmallUnitID = mcolGoodsChose[i].SmallUnitID;
            strSmallUnitName = mcolGoodsChose[i].SmallUnitName;
            strBigUnitID = mcolGoodsChose[i].BigUnitID;
            strBigUnitName = mcolGoodsChose[i].BigUnitName;
            if (strCurUnitID.Equals(strSmallUnitID))
            {
              mcolGoodsChose[i].UnitID = strBigUnitID;
              mcolGoodsChose[i].UnitName = strBigUnitName;
              mcolGoodsChose[i].UnsingSmallUnit = false;
            }
            else
            {
              mcolGoodsChose[i].UnitID = strSmallUnitID;
              mcolGoodsChose[i].UnitName = strSmallUnitName;
              mcolGoodsChose[i].UnsingSmallUnit = true;
            }
            //改变销售价格
            string strCustomerID;
            if(cboCustomer.SelectedValue != null) {
              strCustomerID = cboCustomer.SelectedValue.ToString();
            }else{
              strCustomerID = null;
            }

            
            // The returned price is parsed right away on the next line, so it must be a numeric
            // string.
            mcolGoodsChose[i].UnitPrice=CustomerClass.GetSalePrice(strCustomerID, strGoodsID, mcolGoodsChose[i].UnitID, mcolGoodsChose[i].UnsingSmallUnit);
           
            
            mcolGoodsChose[i].PriceAfterDiscount = Math.Round(decimal.Parse(mcolGoodsChose[i].UnitPrice) * (decimal.Parse(mcolGoodsChose[i].DiscountRate) / 100), Var.gSysParas.PriceDecimalPlaces).ToString();
            mcolGoodsChose[i].Amount = Math.Round(decimal.Parse(mcolGoodsChose[i].PriceAfterDiscount) * decimal.Parse(mcolGoodsChose[i].QTY), Var.gSysParas.AmountDecimalPlaces).ToString();
      
            ShowInventory(mcolGoodsChose[i].WarehouseID, mcolGoodsChose[i].SN, mcolGoodsChose[i].GoodsID);
            UpdateTotalQtyAmount();
            break;
          }
        }
        
      }
      catch (Exception ex) { MessageBox.Show(ex.Message); }
      finally
      {
        MysqlClass.CloseCnn();
      }
    }

    /// <summary>
    /// 删除行
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void imgRemove_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {try {
      // Only the SN part of the Tag is used. In MODIFY mode, a row that already has a DetailID is
      // queued in mcolGoodsRemove for deletion at save; new rows are just dropped. Remaining rows
      // are renumbered, while their SNs stay unchanged.
      int i;
      string strSNAndGoodsID;
      string strSN;

      strSNAndGoodsID = (sender as Image).Tag.ToString();
      strSN = PblFunction.SeparateStr(strSNAndGoodsID, 0, '-');
      //查找商品的位置
      for (i = 0; i < mcolGoodsChose.Count; i++) {
        if (mcolGoodsChose[i].SN.Equals(strSN)) {
          if(mintOPType == Mode.OPType.MODIFY && mcolGoodsChose[i].DetailID != null) {
            mcolGoodsRemove.Add(mcolGoodsChose[i]);
          }
          mcolGoodsChose.RemoveAt(i);


          UpdateAllRowNo();
          UpdateTotalQtyAmount();
          break;
        }
      }

    } catch(Exception ex){MessageBox.Show(ex.Message);}
  }

    /// <summary>
    /// Has no focus gate, so it also runs when LoadOrderAmount or ClearData sets the deposit text.
    /// </summary>
    private void txtDiposit_TextChanged(object sender, TextChangedEventArgs e) {
      try {
        UpdateDispositRate();
      } catch(Exception ex){MessageBox.Show(ex.Message);}
    }
    /// <summary>
    /// The null check covers calls made before the settlement-account combo field is assigned. The
    /// account controls are shown only when the deposit is non-blank and non-zero. Text that does
    /// not parse as a decimal throws, and the error is shown in a message box.
    /// </summary>
    private void UpdateDispositRate(){try {
      if (cboSettlementAccount == null) {
        return;
      }
      string strDeposit = txtDiposit.Text.Trim().ToString();
      if(strDeposit.Length>0 && decimal.Parse(strDeposit) != 0) {
        txtSA.Visibility = Visibility.Visible;
        cboSettlementAccount.Visibility = Visibility.Visible;
      } else {
        txtSA.Visibility = Visibility.Hidden;
        cboSettlementAccount.Visibility = Visibility.Hidden;
      }
    } catch(Exception ex){MessageBox.Show(ex.Message);}
  }
    private void txtDipositRate_TextChanged(object sender, TextChangedEventArgs e)
    {
      
    }
    /// <summary>
    /// 接收除了销售报价单和批量用户设置价格单以外的其它窗口传送过来的参数
    /// intOPType<==>1:新增订单; 2:编辑订单; 3:查看订单
    /// </summary>
    /// <param name="intOPType"></param>
    /// <param name="strOrderID"></param>
    public void ReceiveData(int intOPType, string strOrderID = null) {try {
      // The mode is stored first because everything after it depends on it. The warehouse column
      // is collapsed when only one warehouse exists. ADD hides the voucher number and
      // shipped-quantity column. MODIFY and VIEW load the header, then the lines, then the
      // amounts, and only then take the unsaved-change snapshot, so the snapshot matches what is
      // displayed.
      mintOPType = intOPType;
        SysFunction.SetSaveButtonContent(btnSave,intOPType);

      if (WarehouseClass.IsOnlyOneWarehouse(intOPType))
      {
        grd.Columns[GRID_INDEX_WAREHOUSE].Visibility = System.Windows.Visibility.Collapsed;
      }
      else
      {
        grd.Columns[GRID_INDEX_WAREHOUSE].Visibility = System.Windows.Visibility.Visible;
      }

      if (mintOPType == Mode.OPType.ADD) {
        spVoucherNo.Visibility = Visibility.Collapsed;
        grd.Columns[GRID_INDEX_SHIPPED_QTY].Visibility = Visibility.Collapsed;

      } else if(mintOPType == Mode.OPType.MODIFY || mintOPType == Mode.OPType.VIEW) {
        grd.Columns[GRID_INDEX_SHIPPED_QTY].Visibility = Visibility.Visible;
        mstrCurOrderID = strOrderID;
        spVoucherNo.Visibility = Visibility.Visible;

        LoadOrderBaseInfo(strOrderID);
        LoadOrderDetail(strOrderID);
        LoadOrderAmount(strOrderID);
        mstrOldFlagForNeedSave = GetFlagForNeedSave();
      }
      Permission(mintOPType);
      txtTotalRows.Text = mcolGoodsChose.Count.ToString();
    } catch(Exception ex){MessageBox.Show(ex.Message);}
  }
    /// <summary>
    /// 保存订单基本信息
    /// </summary>
    /// <param name="transaction"></param>
    /// <param name="strCustomerID"></param>
    /// <param name="strSalesID"></param>
    /// <param name="strShipDate"></param>
    /// <param name="strVoucherDate"></param>
    /// <param name="strAddrID"></param>
    /// <param name="strDesc"></param>
    /// <param name="strDeposit"></param>
    /// <param name="strAccountID"></param>
    /// <param name="strVoucherNo"></param>
    /// <returns></returns>
    private int SaveOrder(MySqlTransaction transaction,
      string strCustomerID, string strSalesID, string strShipDate, string strVoucherDate,
      string strAddrID, string strDesc, string strDeposit, string strAccountID, string strVoucherNo)
    {
      
      // Inserts the header for ADD, or updates the row keyed by mstrCurOrderID for any other mode.
      // The totals and whole-order rate are read from the footer textboxes as text. Returns the
      // number of affected rows. On an exception it shows the message and returns 0, which makes
      // Save roll the transaction back.
      MySqlCommand cmd;
      int intReturn = 0;
      string strSQL = null;

      try {
        cmd = new MySqlCommand();
        cmd.Connection = MysqlClass.Connection;
        if (mintOPType == Mode.OPType.ADD)
        {
          strSQL = "insert so(owner_id,customer_id,customer_address_id,sales_id,voucher_no,voucher_date,ship_date,description,deposit,settlement_account_id,total_order_qty,total_amount,total_amount_after_discount,discount_rate_for_whole,created_by)" +
            "value(@owner_id,@customer_id,@customer_address_id,@sales_id,@voucher_no,@voucher_date,@ship_date,@description,@deposit,@settlement_account_id,@total_order_qty,@total_amount,@total_amount_after_discount,@discount_rate_for_whole,@created_by)";

          cmd.Parameters.Add("@owner_id", MySqlDbType.Int32);
          cmd.Parameters.Add("@customer_id", MySqlDbType.Int32);
          cmd.Parameters.Add("@customer_address_id", MySqlDbType.Int32);
          cmd.Parameters.Add("@sales_id", MySqlDbType.Int32);

          cmd.Parameters.Add("@voucher_no", MySqlDbType.VarChar);
          cmd.Parameters.Add("@voucher_date", MySqlDbType.VarChar);
          cmd.Parameters.Add("@ship_date", MySqlDbType.VarChar);
          cmd.Parameters.Add("@description", MySqlDbType.VarChar);
          cmd.Parameters.Add("@deposit", MySqlDbType.Decimal);
          cmd.Parameters.Add("@settlement_account_id", MySqlDbType.Int32);
          cmd.Parameters.Add("@total_order_qty", MySqlDbType.Decimal);
          cmd.Parameters.Add("@total_amount", MySqlDbType.Decimal);
          cmd.Parameters.Add("@total_amount_after_discount", MySqlDbType.Decimal);
          cmd.Parameters.Add("@discount_rate_for_whole", MySqlDbType.Decimal);

          cmd.Parameters.Add("@created_by", MySqlDbType.Int32);

          // Values are assigned by index, so they must follow the order of the Add calls above.
          cmd.Parameters[0].Value = Var.gstrOwnerID;
          cmd.Parameters[1].Value = strCustomerID;
          cmd.Parameters[2].Value = strAddrID;
          cmd.Parameters[3].Value = strSalesID;
          cmd.Parameters[4].Value = strVoucherNo;
          cmd.Parameters[5].Value = strVoucherDate;
          cmd.Parameters[6].Value = strShipDate;
          cmd.Parameters[7].Value = strDesc;
          cmd.Parameters[8].Value = strDeposit;
          cmd.Parameters[9].Value = strAccountID;
          cmd.Parameters[10].Value = txtTotalQty.Text;
          cmd.Parameters[11].Value = txtTotalAmount.Text;
          cmd.Parameters[12].Value = txtTotalAmountAfterDiscount.Text;
          cmd.Parameters[13].Value = txtDiscountRateWhole.Text;
          cmd.Parameters[14].Value = Var.gUser.UserID;

          cmd.CommandText = strSQL;
          cmd.Transaction = transaction;
          intReturn = cmd.ExecuteNonQuery();
        }
        else //edit
        {
          strSQL = "update so set " +
            " customer_id=@customer_id" +
            ",sales_id=@sales_id" +
            ",ship_date =@ship_date" +
            ",voucher_date =@voucher_date" +
            ",customer_address_id=@customer_address_id" +
            ",deposit=@deposit" +
            ",settlement_account_id =@settlement_account_id" +
            ",description =@description" +
            ",total_order_qty=@total_order_qty" +
            ",total_amount=@total_amount" +
            ",total_amount_after_discount=@total_amount_after_discount" +
            ",discount_rate_for_whole=@discount_rate_for_whole" +
            ",modified_by =@modified_by" +
            ",modified_datetime=@modified_datetime" +
            " where soid = @soid";
          cmd.Parameters.AddWithValue("@customer_id", strCustomerID);
          cmd.Parameters.AddWithValue("@sales_id", strSalesID);
          cmd.Parameters.AddWithValue("@ship_date", strShipDate);
          cmd.Parameters.AddWithValue("@voucher_date", strVoucherDate);
          cmd.Parameters.AddWithValue("@customer_address_id", strAddrID);
          cmd.Parameters.AddWithValue("@deposit", strDeposit);
          cmd.Parameters.AddWithValue("@settlement_account_id", strAccountID);
          cmd.Parameters.AddWithValue("@description", strDesc);
          cmd.Parameters.AddWithValue("@total_order_qty", txtTotalQty.Text);
          cmd.Parameters.AddWithValue("@total_amount", txtTotalAmount.Text);
          cmd.Parameters.AddWithValue("@total_amount_after_discount", txtTotalAmountAfterDiscount.Text);
          cmd.Parameters.AddWithValue("@discount_rate_for_whole", txtDiscountRateWhole.Text);
          cmd.Parameters.AddWithValue("@modified_by", Var.gUser.UserID.ToString());
          cmd.Parameters.AddWithValue("@modified_datetime", PblFunction.FormatDateTime(DateTime.Now));
          cmd.Parameters.AddWithValue("@soid", mstrCurOrderID);
          cmd.CommandText = strSQL;
          cmd.Transaction = transaction;
          intReturn = cmd.ExecuteNonQuery();
        }
      
      } catch(Exception ex){MessageBox.Show(ex.Message);}
      return intReturn;
    }
    /// <summary>
    /// 保存订单详细
    /// </summary>
    /// <param name="transaction"></param>
    /// <param name="strCustomerID"></param>
    /// <param name="strOrderID"></param>
    /// <param name="strVoucherNo"></param>
    /// <returns></returns>
    private bool SaveOrderDetail(MySqlTransaction transaction, string strCustomerID, string strOrderID, string strVoucherNo) {
      // In MODIFY mode, queued removals are deleted first. Then each row is inserted when it is
      // new, which is every row in ADD mode, or updated by row_id otherwise. An insert affecting
      // no rows, or an update returning -1, makes it return false. An exception also leaves the
      // result false, and Save then rolls back.
      int i;
      string strSQL;
      bool blnResult = false;
      bool blnNewIsAdded = false;
      try {
        if (mintOPType == Mode.OPType.ADD) {
        } else if(mintOPType == Mode.OPType.MODIFY) { //edit
          for (i = 0; i < mcolGoodsRemove.Count; i++) {
            strSQL = "delete from so_detail where row_id=" + mcolGoodsRemove[i].DetailID;
            if (MysqlClass.ExecuteSQL(strSQL) == -1) {
              return false;
            }
          }
        }
        for (i = 0; i < mcolGoodsChose.Count; i++) {
          MySqlCommand cmdDetail = new MySqlCommand();
          if(mintOPType == Mode.OPType.ADD) { //add new order
            blnNewIsAdded = true;
          } else if(mintOPType == Mode.OPType.MODIFY) { //edit 
            if(mcolGoodsChose[i].IsNewAdded) {
              blnNewIsAdded = true;
            } else {
              blnNewIsAdded = false;
            }
          }
          if(blnNewIsAdded) {
            strSQL = "insert so_detail(soid,owner_id,goods_id,unit_id,warehouse_id,order_qty,unit_price,discount_rate,price_after_discount,amount,remark,ship_date)" +
            "value(@soid,@owner_id,@goods_id,@unit_id,@warehouse_id,@order_qty,@unit_price,@discount_rate,@price_after_discount,@amount,@remark,@ship_date)";
            cmdDetail.CommandText = strSQL;
            cmdDetail.Connection = MysqlClass.Connection;
            cmdDetail.Transaction = transaction;

            cmdDetail.Parameters.Add("@soid", MySqlDbType.Int32);
            cmdDetail.Parameters.Add("@owner_id", MySqlDbType.Int32);
            cmdDetail.Parameters.Add("@goods_id", MySqlDbType.Int32);
            cmdDetail.Parameters.Add("@unit_id", MySqlDbType.Int32);
            cmdDetail.Parameters.Add("@warehouse_id", MySqlDbType.Int32);
          
            cmdDetail.Parameters.Add("@order_qty", MySqlDbType.Decimal);
            cmdDetail.Parameters.Add("@unit_price", MySqlDbType.Decimal);
            cmdDetail.Parameters.Add("@discount_rate", MySqlDbType.Decimal);
            cmdDetail.Parameters.Add("@price_after_discount", MySqlDbType.Decimal);
            cmdDetail.Parameters.Add("@amount", MySqlDbType.Decimal);
            cmdDetail.Parameters.Add("@remark", MySqlDbType.VarChar);
            cmdDetail.Parameters.Add("@ship_date", MySqlDbType.VarChar);

            cmdDetail.Parameters[0].Value = strOrderID;
            cmdDetail.Parameters[1].Value = Var.gstrOwnerID;
            cmdDetail.Parameters[2].Value = mcolGoodsChose[i].GoodsID;
            cmdDetail.Parameters[3].Value = mcolGoodsChose[i].UnitID;
            cmdDetail.Parameters[4].Value = mcolGoodsChose[i].WarehouseID;

            cmdDetail.Parameters[5].Value = mcolGoodsChose[i].QTY;
            cmdDetail.Parameters[6].Value = mcolGoodsChose[i].UnitPrice;
            cmdDetail.Parameters[7].Value = mcolGoodsChose[i].DiscountRate;
            cmdDetail.Parameters[8].Value = mcolGoodsChose[i].PriceAfterDiscount;
            cmdDetail.Parameters[9].Value = mcolGoodsChose[i].Amount;
            cmdDetail.Parameters[10].Value = mcolGoodsChose[i].Remark;
            // The row's ship date string is parsed and formatted again, so it must be a valid
            // date.
            cmdDetail.Parameters[11].Value = PblFunction.FormatDate(DateTime.Parse(mcolGoodsChose[i].ShipDate));
            if (cmdDetail.ExecuteNonQuery() <= 0) {
              blnResult = false;
              return false;
            }
          } else {
            strSQL = "update so_detail set " +
              " unit_id=@unit_id,warehouse_id=@warehouse_id,order_qty=@order_qty,unit_price=@unit_price,discount_rate=@discount_rate, price_after_discount=@price_after_discount,amount=@amount,remark=@remark, ship_date=@ship_date " +
              " where row_id = @row_id";

            cmdDetail.CommandText = strSQL;
            cmdDetail.Connection = MysqlClass.Connection;
            cmdDetail.Transaction = transaction;
            cmdDetail.Parameters.Add("@unit_id", MySqlDbType.Int32);
            cmdDetail.Parameters.Add("@warehouse_id", MySqlDbType.Int32);

            cmdDetail.Parameters.Add("@order_qty", MySqlDbType.Decimal);
            cmdDetail.Parameters.Add("@unit_price", MySqlDbType.Decimal);
            cmdDetail.Parameters.Add("@discount_rate", MySqlDbType.Decimal);
            cmdDetail.Parameters.Add("@price_after_discount", MySqlDbType.Decimal);
            cmdDetail.Parameters.Add("@amount", MySqlDbType.Decimal);
            cmdDetail.Parameters.Add("@remark", MySqlDbType.VarChar);
            cmdDetail.Parameters.Add("@ship_date", MySqlDbType.VarChar);
            cmdDetail.Parameters.Add("@row_id", MySqlDbType.Int32);

            cmdDetail.Parameters[0].Value = mcolGoodsChose[i].UnitID;
            cmdDetail.Parameters[1].Value = mcolGoodsChose[i].WarehouseID;

            cmdDetail.Parameters[2].Value = mcolGoodsChose[i].QTY;
            cmdDetail.Parameters[3].Value = mcolGoodsChose[i].UnitPrice;
            cmdDetail.Parameters[4].Value = mcolGoodsChose[i].DiscountRate;
            cmdDetail.Parameters[5].Value = mcolGoodsChose[i].PriceAfterDiscount;
            cmdDetail.Parameters[6].Value = mcolGoodsChose[i].Amount;
            cmdDetail.Parameters[7].Value = mcolGoodsChose[i].Remark;
            cmdDetail.Parameters[8].Value = PblFunction.FormatDate(DateTime.Parse(mcolGoodsChose[i].ShipDate));
            cmdDetail.Parameters[9].Value = mcolGoodsChose[i].DetailID;
            if (cmdDetail.ExecuteNonQuery() == -1) {
              blnResult = false;
              return false;
            }
          }
        }
        

        blnResult = true;
      
      } catch(Exception ex){MessageBox.Show(ex.Message);}
      return blnResult;
    }
    /// <summary>
    /// 如果选择了分批出货,把所有行的出货日期中最早的出货日期做为单据出货日期
    /// </summary>
    /// <returns></returns>

    private string GetMinShipDate() {
      // The first loop seeds the minimum with the first row that has a goods id and a valid date,
      // and returns null when no row qualifies. The second loop keeps the earliest such date. The
      // result is formatted with PblFunction.FormatDate.
      int i;
      string strShipDate = null;
      DateTime dt, dtTmp;
      bool blnHaveFound = false;
      try {
        dt = DateTime.Now;
        for (i = 0; i < mcolGoodsChose.Count; i++) {
          if (mcolGoodsChose[i].GoodsID != null && mcolGoodsChose[i].ShipDate != null && PblFunction.IsDate(mcolGoodsChose[i].ShipDate)) {
            blnHaveFound = true;
            dt = DateTime.Parse(mcolGoodsChose[i].ShipDate);
            break;
          }
        }
        if (!blnHaveFound) {
          return null;
        }
        for (i = 0; i < mcolGoodsChose.Count; i++) {
          if (mcolGoodsChose[i].GoodsID != null && mcolGoodsChose[i].ShipDate != null && PblFunction.IsDate(mcolGoodsChose[i].ShipDate)) {
            dtTmp = DateTime.Parse(mcolGoodsChose[i].ShipDate);
            if (dtTmp < dt) {
              dt = dtTmp;
            }
          }
        }
        strShipDate = PblFunction.FormatDate(dt);

      } catch(Exception ex){MessageBox.Show(ex.Message);}
      return strShipDate;
    }

    /// <summary>
    /// Checks run in order: the restricted-quantity limit, then customer, then salesperson, then
    /// ship date, then at least one line, then a settlement account when its combo is visible. An
    /// unselected address is saved as "-1". blnShowMsgAfterSave and blnSetCursorToBeNull let
    /// HandlePrint save silently and keep the wait cursor.
    /// </summary>
    private bool Save(bool blnShowMsgAfterSave = true,bool blnSetCursorToBeNull = true)
    {
      int i;
      string strCustomerID, strAddrID = "-1", strSalesID;
      string strAccountID = "-1";
      string strShipDate;
      string strVoucherDate, strVoucherNo = "", strDesc = null, strDeposit = "0",  strOrderID;
      MySqlTransaction transaction=null;
      bool blnResult = false;
      bool blnNeedCommitTransaction = false;
      try {
        //当经成熟度校验后，禁止出库时提示警告不允许开单。
        if (SysFunction.IsOverRestrictedQtyOfVoucher("so", true)) {
          return false;
        }

        //检查客户，如果没选择客户列表，则提示错误
        if (cboCustomer.SelectedValue == null || cboCustomer.SelectedValue.ToString().Length <= 0) {
          MessageBox.Show(PblFunction.ReadTextFromLanguage("30034"));
          return blnResult;
        }
        strCustomerID = cboCustomer.SelectedValue.ToString();
        //检查客户地址是否选择为空
        if (cboCustomerAddr.SelectedValue != null && cboCustomerAddr.SelectedValue.ToString().Trim().Length > 0) {
          strAddrID = cboCustomerAddr.SelectedValue.ToString().Trim();
        }
        //检查是否选择了业务员
        if (cboSales.SelectedValue == null || cboSales.SelectedValue.ToString().Length <= 0) {
          MessageBox.Show(PblFunction.ReadTextFromLanguage("30223"));
          return blnResult;
        }
        strSalesID = cboSales.SelectedValue.ToString();

        if (!Var.gSysParas.SeparateShipDateSO) {
          if (!dateShip.SelectedDate.HasValue) {
            MessageBox.Show(PblFunction.ReadTextFromLanguage("30221"));
            return blnResult;
          }
          strShipDate = PblFunction.FormatDate(dateShip.SelectedDate.Value);
        } else {
          // With per-row ship dates, any goods row without a date stops the save. The header ship
          // date is then the earliest row date.
          for (i = 0; i < mcolGoodsChose.Count; i++) {
            if (mcolGoodsChose[i].GoodsID != null && mcolGoodsChose[i].ShipDate == null) {
              MessageBox.Show(PblFunction.ReadTextFromLanguage("30221") + "\n商品编码:" + mcolGoodsChose[i].GoodsCode);
              return false;
            }
          }
          strShipDate = GetMinShipDate();
        }

        //检查是否添加了商品
        if (mcolGoodsChose.Count <= 0) {
          MessageBox.Show(PblFunction.ReadTextFromLanguage("30218"));
          return blnResult;
        }
        //检测是否设置了结账帐户
        if (cboSettlementAccount.Visibility == System.Windows.Visibility.Visible) {
          if (cboSettlementAccount.SelectedValue == null || cboSettlementAccount.SelectedValue.ToString().Length <= 0) {
            MessageBox.Show(PblFunction.ReadTextFromLanguage("30024"));
            return blnResult;
          }
          strAccountID = cboSettlementAccount.SelectedValue.ToString();
        }
        strVoucherDate = PblFunction.FormatDate(dateVoucher.SelectedDate.Value);
        strDesc = txtDesc.Text.Trim();
        strDeposit = txtDiposit.Text.Trim();
        if(strDeposit.Length <= 0) {
          strDeposit = "0";
        }

        // The save button is disabled and the cursor set to wait until finally restores both.
        Mouse.OverrideCursor = Cursors.Wait;
        btnSave.IsEnabled = false;
        MysqlClass.CloseCnn(); 
        // From here on, blnNeedCommitTransaction makes finally either commit or roll back. Every
        // early return below leaves blnResult false, so the header insert or update is rolled
        // back.
        transaction = MysqlClass.Connection.BeginTransaction();
        blnNeedCommitTransaction = true;
        if (mintOPType == Mode.OPType.ADD) {
          strVoucherNo = SysFunction.GetNewVoucherNo(2,true);
        }
        if (SaveOrder(transaction, strCustomerID, strSalesID, strShipDate, strVoucherDate, strAddrID, strDesc, strDeposit, strAccountID, strVoucherNo) > 0) {
          string strTempOrderID;
          if (mintOPType == Mode.OPType.ADD)
          {
            // For ADD, the new soid is read back by owner, customer and the voucher number just
            // issued. An empty result stops the save and rolls it back.
            strTempOrderID = MysqlClass.GetOneFieldValue("select soid from so where owner_id= " + Var.gstrOwnerID + " and customer_id=" + strCustomerID + " and voucher_no=" + PblFunction.SngQuote(strVoucherNo));
            if (strTempOrderID.Length <= 0)
            {
              MessageBox.Show(PblFunction.ReadTextFromLanguage("30228"));
              return false;
            }
          }
          else
          {
            strTempOrderID = mstrCurOrderID;
          }
          if (!SaveOrderDetail(transaction, strCustomerID, strTempOrderID, strVoucherNo)) {
            return false;
          }

          if (SaveDeposit(transaction, strTempOrderID,strCustomerID, strVoucherDate, strVoucherNo, strDeposit, strAccountID) < 0)
          {
            return false;
          }

          blnResult = true;
        } else {
          blnResult = false;
        }
      
      } catch(Exception ex){MessageBox.Show(ex.Message);}finally{
        if (blnSetCursorToBeNull)
        {
          Mouse.OverrideCursor = null;
        }
        btnSave.IsEnabled = true;
        // After a commit, the customer-due and order-query screens are flagged to refresh. ADD
        // clears the form. MODIFY clears the removal queue, reloads the lines so new rows get
        // their DetailIDs and stop being treated as new, and adopts the last NeedSave hash as the
        // saved state.
        if (blnNeedCommitTransaction) {
          if (blnResult)
          {
            transaction.Commit();
            Var.NeedRefreshData_CustomerDue = true; // 刷新应付账款
            Var.NeedRefreshSaleOrderQuery = true; // 刷新查询
            if (mintOPType == Mode.OPType.ADD)
            {
              ClearData();
            }
            else if (mintOPType == Mode.OPType.MODIFY)
            {
              mcolGoodsRemove.Clear();
              LoadOrderDetail(mstrCurOrderID, true);
              mstrOldFlagForNeedSave = mstrNewFlagForNeedSave;
            }
            if (blnShowMsgAfterSave)
            {
              MessageBox.Show(PblFunction.ReadTextFromLanguage("30014"));
            }
          }
          else
          {
            transaction.Rollback();
          }
        }
        MysqlClass.CloseCnn();
      }
      return blnResult;
    }

    /// <summary>
    /// 订单存入或者更新预收定金
    /// </summary>
    /// <param name="transaction"></param>
    /// <param name="strSOID"></param>
    /// <param name="strVoucherDate"></param>
    /// <param name="strVoucherNo"></param>
    /// <param name="strDeposit"></param>
    /// <param name="strSAID"></param>
    /// <returns></returns>
    private int SaveDeposit(MySqlTransaction transaction,  string strSOID, string strCustomerID, string strVoucherDate, string strVoucherNo, string strDeposit, string strSAID)
    {
      // A zero deposit deletes the order's existing money_io record, or returns 1 when there is
      // none. A non-zero deposit updates or inserts that record with paid equal to the deposit and
      // due_added equal to its negative; for example, 300 gives -300. Returns the affected count,
      // or -1 on an exception, and Save treats a negative result as failure.
      int intReturn = -1;
      string strSQL = null;
      string strDueAdded;
      bool blnHaveSaved = false;
      bool blnRecordHadBeenDeleted = false;
      try
      {
        if (decimal.Parse(strDeposit) == 0)
        {
          strDueAdded = "0";
          blnRecordHadBeenDeleted = true;
        }
        else
        {
          strDueAdded = "-" + strDeposit;
        }

        strSQL = "select row_id from money_io " +
          " where voucher_id= " + strSOID +
          " and voucher_type_id = " + 23.ToString() +
          " and owner_id=" + Var.gstrOwnerID;
        blnHaveSaved = MysqlClass.ExistedData(strSQL);
        if (blnRecordHadBeenDeleted)
        {
          if (blnHaveSaved)
          {
            strSQL = "delete from money_io " +
              " where voucher_id= " + strSOID +
              " and voucher_type_id = " + 23.ToString() +
              " and owner_id=" + Var.gstrOwnerID;
            intReturn = MysqlClass.ExecuteSQL(strSQL);
          }
          else
          {
            intReturn = 1;
          }
        }
        else
        {
          // A blank account id is stored as -1.
          if (strSAID == null || strSAID.Length <= 0)
          {
            strSAID = "-1";
          }
          if (blnHaveSaved)
          {
            strSQL = "update money_io set paid=" + strDeposit +
              ",due_added=" + strDueAdded +
              ",amount=0" +
              ",settlement_account_id=" + strSAID +
              ",customer_supplier_id=" + strCustomerID +
              ",voucher_date=" + PblFunction.SngQuote(strVoucherDate) +
              ",modified_by=" + Var.gUser.UserID.ToString() +
              ",modified_datetime=" + PblFunction.SngQuote(PblFunction.FormatDateTime(DateTime.Now)) +
              " where voucher_id= " + strSOID +
              " and voucher_type_id = " + 23.ToString() +
              " and owner_id=" + Var.gstrOwnerID;
          }
          else
          {
            strSQL = "insert into money_io(owner_id,customer_supplier_id,voucher_type_id,voucher_id,voucher_date,amount,paid,settlement_account_id,due_added,brief,created_by) values(" + Var.gstrOwnerID + "," + strCustomerID + "," + 23.ToString() + "," + strSOID + "," + PblFunction.SngQuote(strVoucherDate) + ",0," + strDeposit + "," + strSAID + "," + strDueAdded + ","+PblFunction.SngQuote("收到销售订单定金")+"," + Var.gUser.UserID.ToString() + ")";
          }
          intReturn = MysqlClass.ExecuteSQL(strSQL);
        }

      }
      catch (Exception ex) { intReturn = -1; MessageBox.Show(ex.Message); }

      return intReturn;
    }
    /// <summary>
    /// Each GotFocus/LostFocus pair opens and closes the gate for its own TextChanged handler, so
    /// only typing in the focused box triggers recalculation.
    /// </summary>
    private void txtOrderQTY_GotFocus(object sender, RoutedEventArgs e) {
      mblnGotFocusQty = true;
    }
    private void txtUnitPrice_GotFocus(object sender, RoutedEventArgs e) {
      mblnGotFocusUnitPrice = true;
    }
    private void txtDiscountRate_GotFocus(object sender, RoutedEventArgs e) {
      mblnGotFocusDicountRate = true;
    }
    private void txtDiscountRate_LostFocus(object sender, RoutedEventArgs e) {
      mblnGotFocusDicountRate = false;
    }
    private void txtUnitPriceAfterDiscount_GotFocus(object sender, RoutedEventArgs e) {
      mblnGotFocusDisPrice = true;
    }
    private void txtUnitPriceAfterDiscount_LostFocus(object sender, RoutedEventArgs e) {
      mblnGotFocusDisPrice = false;
    }
    private void txtAmount_GotFocus(object sender, RoutedEventArgs e) {
      mblnGotFocusAmount = true;
    }
    private void txtAmount_LostFocus(object sender, RoutedEventArgs e) {
      mblnGotFocusAmount = false;
    }
    private void txtTotalAmountAfterDiscount_GotFocus(object sender, RoutedEventArgs e)
    {
      mblnGotFocusTotalDisAmount = true;
    }

    private void txtTotalAmountAfterDiscount_LostFocus(object sender, RoutedEventArgs e)
    {
      mblnGotFocusTotalDisAmount = false;
    }

    /// <summary>
    /// Both whole-order rate textbox handler pairs set and clear the same flag, so either rate
    /// handler runs only while a rate box holds focus.
    /// </summary>
    private void txtDiscountRateWholeOrder_LostFocus(object sender, RoutedEventArgs e)
    {
      mblnGotFocusRateForWhole = false;
    }

    private void txtDiscountRateWholeOrder_GotFocus(object sender, RoutedEventArgs e)
    {
      mblnGotFocusRateForWhole = true;
    }

    private void txtDiscountRateWhole_GotFocus(object sender, RoutedEventArgs e)
    {
      mblnGotFocusRateForWhole = true;
    }
    private void txtDiscountRateWhole_LostFocus(object sender, RoutedEventArgs e)
    {
      mblnGotFocusRateForWhole = false;
    }

    private void txtDiscountRateWhole_KeyDown(object sender, KeyEventArgs e)
    {
      e.Handled = PblFunction.AllowTextBoxDecimal(sender, e,2); //2位小数，不然会损失特定的好几分钱
    }

    private void txtTotalAmountAfterDiscount_KeyDown(object sender, KeyEventArgs e)
    {
      e.Handled = PblFunction.AllowTextBoxDecimal(sender, e, Var.gSysParas.AmountDecimalPlaces); 

    }

    /// <summary>
    /// Same calculation as txtDiscountRateWholeOrder_TextChanged, but the result is rounded to the
    /// configured amount decimals. For example, a total of 200 at 92.5 gives 185.00.
    /// </summary>
    private void txtDiscountRateWhole_TextChanged(object sender, TextChangedEventArgs e)
    {
      decimal decDiscountRateWholeOrder = 0;
      decimal decTotalAmount = 0;

      try
      {
        if (mblnGotFocusRateForWhole == false)
        {
          return;
        }
        string strRate = txtDiscountRateWhole.Text.Trim().ToString();
        if (strRate.Length <= 0)
        {
          return;
        }
        decDiscountRateWholeOrder = decimal.Parse(strRate) / 100;
        decTotalAmount = decimal.Parse(txtTotalAmount.Text);
        txtTotalAmountAfterDiscount.Text = Math.Round(decTotalAmount * decDiscountRateWholeOrder, Var.gSysParas.AmountDecimalPlaces).ToString();
      }
      catch (Exception ex) { MessageBox.Show(ex.Message); }
    }

    /// <summary>
    /// 取订单的绑定后数字ID
    /// </summary>
    /// <returns></returns>
    private string GetLatestOrderIDAfterAddNew()
    {
      // Returns the highest soid the current user created for this owner. HandlePrint calls it
      // right after a silent ADD save to find the order to print.
      string strReturn = null;
      try
      {
        strReturn = MysqlClass.GetOneFieldValue("select max(soid) as max_id from so " +
          " where owner_id=" + Var.gstrOwnerID +
          " and created_by=" + Var.gUser.UserID.ToString());
      }
      catch (Exception ex)
      {
        MessageBox.Show(ex.Message);
      }
      return strReturn;
    }

    /// <summary>
    /// 用于判断是否需要保存，当此时的MD5和刚显示数据时的MD5不一致时，表示数据已经改变，需要保存
    /// </summary>
    /// <returns></returns>
    private string GetFlagForNeedSave()
    {
      // Concatenates the header ids and dates, the footer totals, the deposit, the account (only
      // while its combo is visible) and the description. For each row it adds the warehouse,
      // quantities, prices, amount, remark and, when ship dates are per row, the row date. It
      // returns a 32-character MD5 of that string. Any change in these values changes the hash.
      string strReturn = null;
      string strInfo = "";
      try
      {
        if (cboCustomer.SelectedValue != null)
        {
          strInfo = cboCustomer.SelectedValue.ToString();
        }
        if (cboSales.SelectedValue != null)
        {
          strInfo = strInfo + cboSales.SelectedValue.ToString();
        }
        if (!Var.gSysParas.SeparateShipDateSO)
        {
          if (dateShip.SelectedDate.HasValue)
          {
            strInfo = strInfo + PblFunction.FormatDate(dateShip.SelectedDate.Value);
          }
        }
        if (dateVoucher.SelectedDate.HasValue)
        {
          strInfo = strInfo + PblFunction.FormatDate(dateVoucher.SelectedDate.Value);
        }
        if (cboCustomerAddr.SelectedValue != null)
        {
          strInfo = strInfo + cboCustomerAddr.SelectedValue.ToString();
        }
        strInfo = strInfo + txtTotalQty.Text.ToString().Trim();
        strInfo = strInfo + txtTotalAmount.Text.ToString().Trim();

        strInfo = strInfo + txtTotalAmountAfterDiscount.Text.ToString().Trim();

        strInfo = strInfo + txtDiposit.Text.ToString().Trim();
        if (cboSettlementAccount.Visibility == System.Windows.Visibility.Visible)
        {
          if (cboSettlementAccount.SelectedValue != null)
          {
            strInfo = strInfo + cboSettlementAccount.SelectedValue.ToString();
          }
        }

        strInfo = strInfo + txtDesc.Text.ToString().Trim();

        for (int i = 0; i < mcolGoodsChose.Count; i++)
        {
          if (mcolGoodsChose[i].WarehouseID != null)
          {
            strInfo += mcolGoodsChose[i].WarehouseID;
          }
          if (mcolGoodsChose[i].OrderQTY != null)
          {
            strInfo += mcolGoodsChose[i].OrderQTY;
          }
          if (mcolGoodsChose[i].QTY != null)
          {
            strInfo += mcolGoodsChose[i].QTY;
          }
          if (mcolGoodsChose[i].UnitPrice != null)
          {
            strInfo += mcolGoodsChose[i].UnitPrice;
          }
          if (mcolGoodsChose[i].PriceAfterDiscount != null)
          {
            strInfo += mcolGoodsChose[i].PriceAfterDiscount;
          }
          if (mcolGoodsChose[i].Amount != null)
          {
            strInfo += mcolGoodsChose[i].Amount;
          }
          if (mcolGoodsChose[i].Remark != null)
          {
            strInfo += mcolGoodsChose[i].Remark;
          }
          if (Var.gSysParas.SeparateShipDateSO)
          {
            if (mcolGoodsChose[i].ShipDate != null)
            {
              strInfo += mcolGoodsChose[i].ShipDate;
            }
          }
        }
        strReturn = EncryptClass.GetMd5(strInfo, 32);
      }
      catch (Exception ex) { MessageBox.Show(ex.Message); }
      return strReturn;
    }

    /// <summary>
    /// 判断是否需要保存,用于判断当用户切换Tab时,是否保存
    /// </summary>
    /// <returns></returns>
    private bool NeedSave()
    {
      // Also stores the fresh hash in mstrNewFlagForNeedSave, which Save adopts as the saved state
      // after a successful MODIFY save.
      bool li = false;
      try
      {
        mstrNewFlagForNeedSave = GetFlagForNeedSave();

        if (mstrNewFlagForNeedSave.Equals(mstrOldFlagForNeedSave))
        {
          li = false;
        }
        else
        {
          li = true;
        }
      }
      catch (Exception ex) { MessageBox.Show(ex.Message); }
      return li;
    }

    /// <summary>
    /// 打印相关功能处理
    /// </summary>
    /// <param name="blnIsPreview"></param>
    private void HandlePrint(bool blnIsPreview)
    {
      // In ADD mode, a user with add rights has the order saved silently first, then
      // mstrCurOrderID is set to the new soid; users without the right stop here. Since that save
      // runs ClearData, printing relies on the stored id, not the form. In edit mode, a changed
      // order prompts for an optional save. Printing needs a configured printer that exists;
      // otherwise finally opens the printer settings.
      bool blnShowPrinterSettingsWhenPrint = false;
      try
      {
        Mouse.OverrideCursor = Cursors.Wait;
        btnPrint.IsEnabled = false;
        btnPreview.IsEnabled = true;

        switch (mintOPType)
        {
          case 1: //新增
            {
              if (Var.gUser.SoAdd == 1 || Var.gUser.IsAdmin == 1)
              {
                if (!Save(false, false))
                {
                  return;
                }
                mstrCurOrderID = GetLatestOrderIDAfterAddNew();
                if (mstrCurOrderID == null)
                {
                  MessageBox.Show(PblFunction.ReadTextFromLanguage("30228"));
                  return;
                }
              }
              else
              {
                return;
              }
              break;
            }
          case 2: //编辑
            {
              if (Var.gUser.SoEdit == 1 || Var.gUser.IsAdmin == 1)
              {
                //因为编辑模式下打印，只给出提示，不强制保存
                if (NeedSave())
                {
                  if (MessageBox.Show(PblFunction.ReadTextFromLanguage("30215"), PblFunction.ReadTextFromLanguage("30021"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                  {
                    if (!Save(false, false))
                    {
                      return;
                    }
                  }
                }
              }
              break;
            }
        }
        #region "打印前设置"
        String strUserDefPrinterName;
        if (!blnIsPreview)
        {
          // The printer name is read from the local ini file, key active_printer in section so. A
          // blank value counts as not configured.
          strUserDefPrinterName = Var.giniLocalConfig.ReadString("active_printer", "so", "");
          if (strUserDefPrinterName.Length <= 0)
          {
            blnShowPrinterSettingsWhenPrint = true;
            MessageBox.Show(PblFunction.ReadTextFromLanguage("30030"));
            return;
          }
          if (!PrinterClass.ExistedPrinterName(strUserDefPrinterName))
          {
            blnShowPrinterSettingsWhenPrint = true;
            MessageBox.Show(PblFunction.ReadTextFromLanguage("30031"));
            return;
          }
        }
        ExcelHelper.PrintSaleOrder(mstrCurOrderID, blnIsPreview);
        #endregion
      }
      catch (Exception ex) { MessageBox.Show(ex.Message); }
      finally
      {
        btnPrint.IsEnabled = true;
        btnPreview.IsEnabled = true;
        Mouse.OverrideCursor = null;
        if (blnShowPrinterSettingsWhenPrint)
        {
          // Raising the click event runs btnPrinterSettings_Click after the cursor and buttons are
          // restored, so the user can choose a printer straight away.
          btnPrint.Dispatcher.Invoke(new Action(() => {
            this.btnPrinterSettings.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
          }));
        }
      }
    }

    private void btnPreview_Click(object sender, RoutedEventArgs e)
    {
      HandlePrint(true);
    }

    private void btnPrint_Click(object sender, RoutedEventArgs e)
    {
      HandlePrint(false);
    }

    private void btnPrinterSettings_Click(object sender, RoutedEventArgs e)
    {
      PrinterSetupWindow oModule = new PrinterSetupWindow();
      oModule.Owner = Window.GetWindow(this) as MainWindow;
      oModule.ReceiverData(2);
      oModule.ShowDialog();
    }
    private void btnQuery_Click(object sender, RoutedEventArgs e) {
      //支持Tab标签
      MainWindow parent = (MainWindow)Window.GetWindow(this);
      // The cast throws if the hosting window is not a MainWindow, and the error propagates.
      parent.OpenTab(sender, e, 4);
    }

    /// <summary>
    /// On Enter, the text is tried as a barcode, then as a goods code. A match adds the goods
    /// straight away, refreshes the totals, then clears and refocuses the box for the next scan.
    /// With no match, the goods dialog opens with the text as its search.
    /// </summary>
    private void txtKeywords_KeyDown(object sender, KeyEventArgs e)
    {
      string strGoodsID;
      string strKeywords;
      bool blnFoundByBarcode = false;
      try
      {
        if (e.Key == Key.Return)
        {
          strKeywords = txtKeywords.Text.Trim();
          if (strKeywords.Length <= 0)
          {
            return;
          }
          strGoodsID = GetGoodsIDByField("barcode", strKeywords);
          if (strGoodsID != null)
          {
            blnFoundByBarcode = true;
          }
          else
          {
            strGoodsID = GetGoodsIDByField("goods_code", strKeywords);
            if (strGoodsID != null)
            {
              blnFoundByBarcode = true;
            }
          }
          if (blnFoundByBarcode)
          {
            AddToCart(strGoodsID);
            UpdateTotalQtyAmount();
            txtKeywords.Text = "";
            txtKeywords.Focus();
          }
          else
          {
            SelectGoods(strKeywords);
          }
        }
      }
      catch (Exception ex) { MessageBox.Show(ex.Message); }
    }
    /// <summary>
    /// 按条码或商品编码查找商品ID
    /// </summary>
    /// <param name="strFieldName">barcode 或 goods_code</param>
    /// <param name="strKeywords"></param>
    /// <returns></returns>
    private string GetGoodsIDByField(string strFieldName, string strKeywords)
    {
      // The column name is joined into the SQL text, and this file passes only "barcode" or
      // "goods_code". ExecuteScalar gives null when no row matches, and the first matching
      // goods_id otherwise.
      MySqlCommand cmd = new MySqlCommand("select goods_id from goods where " + strFieldName + "=@keywords and owner_id=@owner_id", MysqlClass.Connection);
      cmd.Parameters.AddWithValue("@keywords", strKeywords);
      cmd.Parameters.AddWithValue("@owner_id", Var.gstrOwnerID);
      object objGoodsID = cmd.ExecuteScalar();
      if (objGoodsID == null || objGoodsID is DBNull)
      {
        return null;
      }
      return objGoodsID.ToString();
    }
    /// <summary>
    /// The KeyDown filters pass each box's allowed decimal places to
    /// PblFunction.AllowTextBoxDecimal and mark the key handled based on its result.
    /// </summary>
    private void txtDiposit_KeyDown(object sender, KeyEventArgs e) {
      e.Handled = PblFunction.AllowTextBoxDecimal(sender, e, Var.gSysParas.AmountDecimalPlaces);
    }
    private void cboSales_SelectionChanged(object sender, SelectionChangedEventArgs e) { }
    private void dateShip_SelectedDateChanged(object sender, SelectionChangedEventArgs e) {
    }
    private void dateVoucher_SelectedDateChanged(object sender, SelectionChangedEventArgs e) {
    }
    private void cboCustomerAddr_SelectionChanged(object sender, SelectionChangedEventArgs e) { }
    private void cboSettlementAccount_SelectionChanged(object sender, SelectionChangedEventArgs e) { }

    /// <summary>
    /// 更新所有行的序号
    /// </summary>
    private void UpdateAllRowNo() {try {
      for(int i = 0; i < mcolGoodsChose.Count; i++) {
        mcolGoodsChose[i].RowNo = (i + 1).ToString();
      }
    } catch(Exception ex){MessageBox.Show(ex.Message);}
  }

    /// <summary>
    /// 分批出货日期
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void dateShipOnGrid_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
    {
      // The first Tag part, kept in strTmp, is the row's SN, and the sync loop compares it with
      // each row's SN; both parts must be non-empty. The edited row's own date arrives through
      // binding. With sync checked, every other row receives the same date, whether or not it is
      // editable.
      int i;
      string strShipDate,  strSN=null;
      string strTmp;
      try {
        if((sender as DatePicker).SelectedDate == null) {
          return;
        }
        strShipDate = PblFunction.FormatDate(((DatePicker)sender).SelectedDate.Value);
        if((sender as DatePicker).Tag != null) {
          string strSNAndGoodsID = (sender as DatePicker).Tag.ToString();
          strTmp = PblFunction.SeparateStr(strSNAndGoodsID, 0, '-');
          strSN = PblFunction.SeparateStr(strSNAndGoodsID, 1, '-');
          if((strTmp == null || strTmp.Length <= 0) || (strSN == null || strSN.Length <= 0)) {
            return;
          }
        }else{
          return;
        }
        if(chkSynShipDate.IsChecked == true) {
          for(i = 0; i < mcolGoodsChose.Count; i++) {
            if(!mcolGoodsChose[i].SN.Equals(strTmp)) {
              mcolGoodsChose[i].ShipDate = strShipDate;
            }
          }
        }
      } catch(Exception ex){MessageBox.Show(ex.Message);}
    }

    /// <summary>
    /// 在客户下拉列表中输入客户名称中的关键词,列表自动检索,自动下拉
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void cboCustomer_KeyUp(object sender, KeyEventArgs e) {
      // An empty box restores the full list if a filtered list is showing. Otherwise a new list
      // keeps the customers whose names contain the text as typed, in lower case or in upper case,
      // then clears the selection and opens the drop-down. For example, "ab" matches "ab shop" and
      // "AB SHOP" but not "Ab Shop".
      try {
        string strKeywords = cboCustomer.Text.Trim();

        if (strKeywords == null || strKeywords.Length <= 0) {
          if (cboCustomer.Items.Count != mcolCustomers.Count) {
            cboCustomer.ItemsSource = null;
            cboCustomer.ItemsSource = mcolCustomers;
          }
          
        } else {
          ObservableCollection<CustomerClass> li = new ObservableCollection<CustomerClass>();
          li.Clear();
          foreach(CustomerClass value in mcolCustomers) {
            if (value != null && value.customer_name != null){
              if(value.customer_name.Contains(strKeywords) || value.customer_name.Contains(strKeywords.ToLower()) || value.customer_name.Contains(strKeywords.ToUpper())) {
                li.Add(value);
              }
            }
          }

          cboCustomer.ItemsSource = null;
          cboCustomer.ItemsSource = li;
          cboCustomer.SelectedIndex = -1;
          cboCustomer.IsDropDownOpen = true;
        }
      } catch(Exception ex){MessageBox.Show(ex.Message);}
    }

    private void cboWarehouseGrd_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) { }

    private void txtOrderQTY_KeyDown(object sender, KeyEventArgs e) {
      try {
        // Quantity keys allow the configured quantity decimals. Price keys allow price decimals,
        // and amount keys amount decimals.
        e.Handled = PblFunction.AllowTextBoxDecimal(sender, e, Var.gSysParas.QtyDecimalPlaces);
      } catch(Exception ex){MessageBox.Show(ex.Message);}
    }

    private void txtUnitPrice_KeyDown(object sender, KeyEventArgs e)
    {
      e.Handled = PblFunction.AllowTextBoxDecimal(sender, e, Var.gSysParas.PriceDecimalPlaces);
    }

    private void txtDiscountRate_KeyDown(object sender, KeyEventArgs e)
    {
      e.Handled = PblFunction.AllowTextBoxDecimal(sender, e,2); //折扣率没必要弄那么精准
    }

    private void txtUnitPriceAfterDiscount_KeyDown(object sender, KeyEventArgs e) {
      e.Handled = PblFunction.AllowTextBoxDecimal(sender, e, Var.gSysParas.PriceDecimalPlaces);
    }

    private void txtAmount_KeyDown(object sender, KeyEventArgs e) {
      e.Handled = PblFunction.AllowTextBoxDecimal(sender, e, Var.gSysParas.AmountDecimalPlaces);
    }
    #endregion "METHODS"
  }
}
