/*
 * Drives a WPF purchase order editor that adds, views and modifies a po header together with its
 * po_detail rows. It also keeps a merged po_detail_merge copy and a money_io deposit row when
 * those apply. ReceiveData sets the operation type, then fills the grid from a purchase adviser
 * collection or from the database for an existing order, or leaves it empty for a new one; the
 * rows live in mcolGoodsChose, which is bound to the grid. Cell edits pass through focus-gated
 * TextChanged handlers into per-row amounts and then into the totals boxes via
 * UpdateTotalQtyAmount. Save validates the form, opens a transaction, writes header, details,
 * merged rows and deposit, then commits or rolls back and resets the control by operation type. A
 * hash of the form decides whether printing should first offer to save, and HandlePrint passes the
 * saved order id to ExcelHelper for printing, preview or export.
 */
using seltalor.MyClass;
using MySql.Data.MySqlClient;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections.ObjectModel;
using System.IO;
using System.Text.RegularExpressions;
using seltalor.GoodsFolder;
using System.Windows.Controls.Primitives;

namespace seltalor.Purchase
{
    public partial class PO : UserControl
    {
        /// <summary>
        /// Static, so this operation type is shared by every PO instance. ReceiveData sets it,
        /// ResetAfterSaveSO switches it to MODIFY, and SavePO, SavePODetail, HandlePrint and both
        /// row loaders branch on it. The value 6 takes the insert path like ADD, but it also loads
        /// its rows from a purchase adviser collection and stores is_from_so as 1.
        /// </summary>
        public static int mintOPType = -1;
        /// <summary>
        /// Static id of the order being edited. ReceiveData sets it for MODIFY and VIEW,
        /// HandlePrint sets it after a silent insert, and ResetAfterSaveSO sets it after a type 6
        /// save. It is the key for header updates and for printing.
        /// </summary>
        public static string mstrPOID = null;
        /// <summary>
        /// Grid column of the barcode, shown only when the barcode option is on (see InitCtrls).
        /// </summary>
        private const int GRID_INDEX_BARCODE = 3;
        /// <summary>
        /// UDF1 through UDF5 must sit in this column and the four after it, because UpdateUDFTitle
        /// reaches them by incrementing the index.
        /// </summary>
        private const int GRID_INDEX_UDF1 = 15; //修改了界面表格列, 要注意检查
        /// <summary>
        /// Columns 20 to 22 carry the SO voucher, order quantity and ship date.
        /// SetGridColumnsVisile shows them only for operation type 6 or for a stored order whose
        /// is_from_so is 1.
        /// </summary>
        private const int GRID_INDEX_SO_VOUCHER = 20;
        private const int GRID_INDEX_SO_ORDER_QTY = 21;
        private const int GRID_INDEX_SO_SHIP_DATE = 22;

        /// <summary>
        /// Rows bound to the grid; InitCtrls sets this collection as ItemsSource. Each row is found
        /// by its SN string, which stays fixed while RowNo is renumbered.
        /// </summary>
        private ObservableCollection<GoodsChoseClass> mcolGoodsChose = new ObservableCollection<GoodsChoseClass>();
        /// <summary>
        /// Rows deleted from the grid during MODIFY. SavePODetail deletes their po_detail rows by
        /// DetailID and, for orders from SO, passes them to UpdatePurchaedQtyForSO. The list is
        /// cleared whenever rows are reloaded.
        /// </summary>
        private ObservableCollection<GoodsChoseClass> mcolGoodsRemove = new ObservableCollection<GoodsChoseClass>();
         
        private ObservableCollection<UpdateShipQtyClass> mcolUpdateShipQty = new ObservableCollection<UpdateShipQtyClass>();
        /// <summary>
        /// Scratch list rebuilt by MargeSameItem with one entry per distinct goods id and unit
        /// pair; SavePODetailMerge writes it to po_detail_merge.
        /// </summary>
        private ObservableCollection<GoodsChoseClass> mcolGoodsChoseMerge = new ObservableCollection<GoodsChoseClass>();
        /// <summary>
        /// Full supplier list. cboSupplier_KeyUp filters it into a new collection for the combo box
        /// and restores it when the text is cleared.
        /// </summary>
        private ObservableCollection<SupplierClass> mcolSuppliers = new ObservableCollection<SupplierClass>();
        /// <summary>
        /// Set by AddToCart so that SelectGoods recomputes the totals once, after its modal window
        /// closes.
        /// </summary>
        private bool mblnNeedToRefreshTotalQTY = false;
        /// <summary>
        /// These five GotFocus flags gate the matching TextChanged handlers, so only typing in a
        /// focused box triggers a recalculation. Text set by loading or by other handlers is
        /// ignored while the flag is off. Each flag is shared by all text boxes of that column
        /// across rows.
        /// </summary>
        private bool mblnGotFocusQty = false;
        private bool mblnGotFocusDisPrice = false;
        private bool mblnGotFocusAmount = false;
        private bool mblnGotFocusTotalDisAmount = false;
        private bool mblnGotFocusRateForWhole = false;
        /// <summary>
        /// Last serial number handed to a row; each new row takes the next value. InitCtrls,
        /// LoadDetail and ClearData reset it to 0, so SN values are unique within the current grid.
        /// </summary>
        private int mintSN = 0;
        /// <summary>
        /// Supplier id last picked in cboSupplier; Save uses it to refresh the due amount after a
        /// successful save.
        /// </summary>
        private string mstrSupplierID = null;
        /// <summary>
        /// Hash snapshot of the form, taken after a load or a save. NeedSave compares it with a
        /// fresh hash kept in mstrNewFlagForNeedSave.
        /// </summary>
        private string mstrOldFlagForNeedSave = null;
        private string mstrNewFlagForNeedSave = null;
        /// <summary>
        /// True when the order came from SO. LoadBaseInfo sets it from is_from_so, and type 6 sets
        /// it on open. It turns on merged rows, SO quantity updates and the merge check box.
        /// </summary>
        private bool mblnIsFromSO = false;

        private class UpdateShipQtyClass
        {
            public string GoodsID { get; set; }
            public string ShippedQty { get; set; }
            public string UnitID { get; set; }
        }    

        /// <summary>
        /// Builds the control in a fixed order. SupplierDue(null) hides the debt fields until a
        /// supplier is picked. Permission() applies cost visibility last, after InitCtrls has
        /// collapsed the settlement account fields. Any exception is shown in a message box instead
        /// of being thrown.
        /// </summary>
        public PO()
        {
            try
            {
                // Must run first, since every later step touches named controls from the XAML.
                InitializeComponent();
                InitCtrls();
                LoadSuppliers();
                UpdateUDFTitle();
                SupplierDue(null);
                WarehouseClass.LoadWarehouseToAppRes();
                Permission();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        //操作类型为添加时，是无需判断是否为 SO 转过来的
        private void SetGridColumnsVisile(int intOPType, string strPOID)
        {
            // Stays 0 when there is no order id or is_from_so comes back empty, so a new order
            // shows the SO columns only for type 6.
            int intIsFromSO = 0;
            try
            {
                if (strPOID != null && strPOID.Length > 0)
                {
                    // Reads the flag straight from the po row, so MODIFY or VIEW of an order that
                    // came from SO also shows the columns.
                    string strIsFromSO = MysqlClass.GetOneFieldValue("select is_from_so from po where poid=" + strPOID);
                    if (strIsFromSO != null && strIsFromSO.Length > 0)
                    {
                        intIsFromSO = int.Parse(strIsFromSO);
                    }
                }

                if (intOPType == 6 || intIsFromSO == 1)
                {
                    grd.Columns[GRID_INDEX_SO_VOUCHER].Visibility = System.Windows.Visibility.Visible;
                    grd.Columns[GRID_INDEX_SO_ORDER_QTY].Visibility = System.Windows.Visibility.Visible;
                    grd.Columns[GRID_INDEX_SO_SHIP_DATE].Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    grd.Columns[GRID_INDEX_SO_VOUCHER].Visibility = System.Windows.Visibility.Hidden;
                    grd.Columns[GRID_INDEX_SO_ORDER_QTY].Visibility = System.Windows.Visibility.Hidden;
                    grd.Columns[GRID_INDEX_SO_SHIP_DATE].Visibility = System.Windows.Visibility.Hidden;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Shows or hides grid columns 15 to 19 according to the five UDF switches, and labels each
        /// shown column with its configured name. A hidden column keeps whatever header it already
        /// had.
        /// </summary>
        private void UpdateUDFTitle()
        {
            try
            {
                int intIndex = GRID_INDEX_UDF1;

                if (Var.gSysParas.EnabledGoodsUDF1)
                {
                    grd.Columns[intIndex].Visibility = Visibility.Visible;
                    grd.Columns[intIndex].Header = Var.gSysParas.GoodsUDFName1;
                }
                else
                {
                    grd.Columns[intIndex].Visibility = Visibility.Hidden;
                }

                // Each increment moves to the next UDF column, which is why the five columns must
                // stay adjacent in the grid.
                intIndex++;

                if (Var.gSysParas.EnabledGoodsUDF2)
                {
                    grd.Columns[intIndex].Visibility = Visibility.Visible;
                    grd.Columns[intIndex].Header = Var.gSysParas.GoodsUDFName2;
                }
                else
                {
                    grd.Columns[intIndex].Visibility = Visibility.Hidden;
                }

                intIndex++;

                if (Var.gSysParas.EnabledGoodsUDF3)
                {
                    grd.Columns[intIndex].Visibility = Visibility.Visible;
                    grd.Columns[intIndex].Header = Var.gSysParas.GoodsUDFName3;
                }
                else
                {
                    grd.Columns[intIndex].Visibility = Visibility.Hidden;
                }

                intIndex++;

                if (Var.gSysParas.EnabledGoodsUDF4)
                {
                    grd.Columns[intIndex].Visibility = Visibility.Visible;
                    grd.Columns[intIndex].Header = Var.gSysParas.GoodsUDFName4;
                }
                else
                {
                    grd.Columns[intIndex].Visibility = Visibility.Hidden;
                }

                intIndex++;

                if (Var.gSysParas.EnabledGoodsUDF5)
                {
                    grd.Columns[intIndex].Visibility = Visibility.Visible;
                    grd.Columns[intIndex].Header = Var.gSysParas.GoodsUDFName5;
                }
                else
                {
                    grd.Columns[intIndex].Visibility = Visibility.Hidden;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Grid columns 12 and 13 are shown only to users with ViewCost equal to 1 or to admins;
        /// others get them hidden. The same rule covers the total, discount, deposit and settlement
        /// account fields.
        /// </summary>
        private void Permission()
        {
            if (Var.gUser.ViewCost == 1 || Var.gUser.IsAdmin == 1)
            {
                grd.Columns[12].Visibility = Visibility.Visible;
                grd.Columns[13].Visibility = Visibility.Visible;
                txtTotalAmountTitle.Visibility = Visibility.Visible;
                txtTotalAmount.Visibility = Visibility.Visible;
                txtTotalAmountAfterDiscountTitle.Visibility = Visibility.Visible;
                txtTotalAmountAfterDiscount.Visibility = Visibility.Visible;
                txtDiscountRateWholeTitle.Visibility = Visibility.Visible;
                txtDiscountRateWhole.Visibility = Visibility.Visible;
                txtPencentage.Visibility = Visibility.Visible;
                txtDepositTitle.Visibility = Visibility.Visible;
                txtDeposit.Visibility = Visibility.Visible;
                txtSA.Visibility = Visibility.Visible;
                cboSettlementAccount.Visibility = Visibility.Visible;
            }
            else
            {
                grd.Columns[12].Visibility = Visibility.Hidden;
                grd.Columns[13].Visibility = Visibility.Hidden;
                txtTotalAmountTitle.Visibility = Visibility.Hidden;
                txtTotalAmount.Visibility = Visibility.Hidden;
                txtTotalAmountAfterDiscountTitle.Visibility = Visibility.Hidden;
                txtTotalAmountAfterDiscount.Visibility = Visibility.Hidden;
                txtDiscountRateWholeTitle.Visibility = Visibility.Hidden;
                txtDiscountRateWhole.Visibility = Visibility.Hidden;
                txtPencentage.Visibility = Visibility.Hidden;
                txtDepositTitle.Visibility = Visibility.Hidden;
                txtDeposit.Visibility = Visibility.Hidden;
                txtSA.Visibility = Visibility.Hidden;
                cboSettlementAccount.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Editing is allowed when the user has any one of PoAdd, PoEdit or IsAdmin, whatever the
        /// operation, and never in VIEW. For example, a user with only PoAdd set still gets true
        /// for MODIFY.
        /// </summary>
        private bool CanAddEdit(int intOPType)
        {
            if (Var.gUser.PoAdd==1 || Var.gUser.PoEdit == 1 || Var.gUser.IsAdmin == 1)
            {
                if (intOPType == Mode.OPType.VIEW)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// When editing is allowed, the keyword box follows the barcode option and the select, save
        /// and sync controls appear; otherwise they are collapsed or hidden. Print, preview and
        /// printer settings need PoPrint or admin, independent of the edit rule.
        /// </summary>
        private void Permission(int intOPType)
        {
            try
            {
                if (CanAddEdit(intOPType))
                {
                    if (Var.gSysParas.EnabledBarcode)
                    {
                        txtKeywords.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        txtKeywords.Visibility = Visibility.Collapsed;
                    }

                    btnSelectGoods.Visibility = System.Windows.Visibility.Visible;
                    btnSave.Visibility = System.Windows.Visibility.Visible;
                    chkSynWarehouse.Visibility = System.Windows.Visibility.Visible;
                    chkSynQTY.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    txtKeywords.Visibility = Visibility.Collapsed;
                    btnSelectGoods.Visibility = System.Windows.Visibility.Collapsed;
                    btnSave.Visibility = System.Windows.Visibility.Collapsed;
                    chkSynWarehouse.Visibility = System.Windows.Visibility.Hidden;
                    chkSynQTY.Visibility = System.Windows.Visibility.Hidden;
                }

                if (Var.gUser.PoPrint == 1 || Var.gUser.IsAdmin == 1)
                {
                    btnPreview.Visibility = System.Windows.Visibility.Visible;
                    btnPrint.Visibility = System.Windows.Visibility.Visible;
                    btnPrinterSettings.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    btnPreview.Visibility = Visibility.Hidden;
                    btnPrint.Visibility = Visibility.Hidden;
                    btnPrinterSettings.Visibility = Visibility.Hidden;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Fills mcolSuppliers and binds cboSupplier in one call. uc_Loaded calls it again whenever
        /// Var.NeedRefreshSupplier_PO is set.
        /// </summary>
        private void LoadSuppliers()
        {
            try
            {
                //显示所有供应商，不然添加供应商自动引用会找不到对应行
                SysFunction.LoadSupplierToCol(mcolSuppliers, cboSupplier, true);

                //复位为：不需重新加载供应商
                Var.NeedRefreshSupplier_PO = false;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Resets the rows and the serial counter and applies the barcode and language options. It
        /// also fills the buyer and settlement account pickers, defaults the buyer to the current
        /// user and both dates to today, and rebinds the grid.
        /// </summary>
        private void InitCtrls()
        {
            try
            {
                mintSN = 0;
                mcolGoodsChose.Clear(); 

                if (Var.gSysParas.EnabledBarcode)
                {
                    txtKeywords.Visibility = Visibility.Visible;
                    grd.Columns[GRID_INDEX_BARCODE].Visibility = Visibility.Visible;
                }
                else
                {
                    txtKeywords.Visibility = Visibility.Collapsed;
                    grd.Columns[GRID_INDEX_BARCODE].Visibility = Visibility.Hidden;
                }

                // Only language id 0 shows the discount panel.
                if (Var.gintCurLanguageID == 0)
                {
                    spDiscount.Visibility = Visibility.Visible;
                }
                else
                {
                    spDiscount.Visibility = Visibility.Hidden;
                }

                UserClass.cboLoadEmployers(cboBuyer, true);
                cboBuyer.SelectedValue = Var.gUser.UserID;

                SettlementAccountClass.cboLoadData(cboSettlementAccount, true);

                // The account picker starts collapsed; UpdateDispositRate shows it once the
                // deposit becomes nonzero.
                txtSA.Visibility = Visibility.Collapsed;
                cboSettlementAccount.Visibility = Visibility.Collapsed;

                dateVoucher.SelectedDate = DateTime.Now;
                dateShip.SelectedDate = DateTime.Now;

                // Setting null first makes the next assignment a real change even if the same
                // collection was already bound.
                grd.ItemsSource = null;
                grd.ItemsSource = mcolGoodsChose;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Replaces the grid rows with one new row per purchase adviser entry. Quantity comes from
        /// ThisTimePurchaseQTY, and order quantity, price and SO references come from the entry. No
        /// row gets a DetailID and every row is marked IsNewAdded, so SavePODetail inserts them
        /// all.
        /// </summary>
        private void LoadDataFromSO(ObservableCollection<PurchaseAdviserClass> colPurchaseAdviser)
        {
            string strQty;
            try
            {
                mcolGoodsChose.Clear();
                mcolGoodsRemove.Clear();
                for (int intIndex = 0; intIndex < colPurchaseAdviser.Count; intIndex++)
                {
                    GoodsChoseClass objGoods = new GoodsChoseClass();

                    // mintSN is not reset here, so serials continue from the current counter.
                    mintSN++;
                    objGoods.DetailID = null;
                    objGoods.SN = mintSN.ToString();
                    objGoods.GoodsID = colPurchaseAdviser[intIndex].GoodsID;
                    objGoods.SNAndGoodsID = mintSN.ToString() + "-" + objGoods.GoodsID;
                    objGoods.BrandName = colPurchaseAdviser[intIndex].BrandName;
                    objGoods.GoodsCode = colPurchaseAdviser[intIndex].GoodsCode;
                    objGoods.GoodsName = colPurchaseAdviser[intIndex].GoodsName;
                    objGoods.Model = colPurchaseAdviser[intIndex].Model;
                    objGoods.Spec = colPurchaseAdviser[intIndex].Spec;

                    objGoods.UDF1 = colPurchaseAdviser[intIndex].UDF1;
                    objGoods.UDF2 = colPurchaseAdviser[intIndex].UDF2;
                    objGoods.UDF3 = colPurchaseAdviser[intIndex].UDF3;
                    objGoods.UDF4 = colPurchaseAdviser[intIndex].UDF4;
                    objGoods.UDF5 = colPurchaseAdviser[intIndex].UDF5;

                    objGoods.SmallUnitID = colPurchaseAdviser[intIndex].SmallUnitID;
                    objGoods.SmallUnitName = colPurchaseAdviser[intIndex].SmallUnitName;
                    // Goods without double units get no big unit and a conversion rate of 1;
                    // otherwise the rate is rounded to the configured conversion decimals.
                    if (colPurchaseAdviser[intIndex].EnabledDoubleUnits == 0)
                    {
                        objGoods.EnabledDoubleUnits = false;
                        objGoods.BigUnitID = null;
                        objGoods.BigUnitName = null;
                        objGoods.UnitConversionRate = 1;
                    }
                    else
                    {
                        objGoods.EnabledDoubleUnits = true;
                        objGoods.BigUnitID = colPurchaseAdviser[intIndex].BigUnitID;
                        objGoods.BigUnitName = colPurchaseAdviser[intIndex].BigUnitName;
                        objGoods.UnitConversionRate = Math.Round(colPurchaseAdviser[intIndex].ConversionRate, Var.gSysParas.ConversationRateDecimalPlaces);
                    }

                    objGoods.UnitID = colPurchaseAdviser[intIndex].UnitID;
                    // The row uses the small unit when its UnitID equals the small unit id, and
                    // any other id is treated as the big unit. UnitID must be set, or Equals
                    // throws and the load ends in the catch.
                    if (objGoods.UnitID.Equals(objGoods.SmallUnitID))
                    {
                        objGoods.UnitName = objGoods.SmallUnitName;
                        objGoods.UnsingSmallUnit = true;
                    }
                    else
                    {
                        objGoods.UnitName = objGoods.BigUnitName;
                        objGoods.UnsingSmallUnit = false;
                    }

                    // Quantity and price are rounded first, and the amount is computed from the
                    // rounded strings. For example, price 12.50 and quantity 4 give 50.00 with two
                    // amount decimals.
                    strQty = Math.Round(decimal.Parse(colPurchaseAdviser[intIndex].ThisTimePurchaseQTY), Var.gSysParas.QtyDecimalPlaces).ToString();
                    objGoods.QTY = strQty;

                    objGoods.OrderQTY = Math.Round(colPurchaseAdviser[intIndex].OrderQty, Var.gSysParas.QtyDecimalPlaces).ToString();                    

                    objGoods.UnitPrice = Math.Round(colPurchaseAdviser[intIndex].PurchasePrice, Var.gSysParas.PriceDecimalPlaces).ToString();
                    // Rows start at a discount rate of 100.00, so the discounted price equals the
                    // unit price.
                    objGoods.DiscountRate = "100.00";
                    objGoods.PriceAfterDiscount = objGoods.UnitPrice;
                    objGoods.Amount = Math.Round(decimal.Parse(objGoods.UnitPrice) * decimal.Parse(objGoods.QTY), Var.gSysParas.AmountDecimalPlaces).ToString();
                    objGoods.Remark = colPurchaseAdviser[intIndex].Remark;
                    // Rows are read-only in VIEW. ReceiveData sets mintOPType before calling this
                    // loader, which this check depends on.
                    objGoods.IsEnabled = (mintOPType == Mode.OPType.VIEW ? false : true);
                    objGoods.IsNewAdded = true;
                    // The unit switch icon appears only on editable rows of goods with double
                    // units.
                    if (objGoods.EnabledDoubleUnits && objGoods.IsEnabled)
                    {
                        objGoods.IsVisibleForSwitchUnitIcon = true;
                    }
                    else
                    {
                        objGoods.IsVisibleForSwitchUnitIcon = false;
                    }
                    // GetDefaultWarehouseID returns the warehouse of the first row that has one.
                    // So the first row gets the remembered or reserved warehouse, and every later
                    // row inherits it.
                    objGoods.WarehouseID = GetDefaultWarehouseID().ToString();
                    objGoods.WarehouseName = WarehouseClass.GetWarehouseNameFromCollection(objGoods.WarehouseID);

                    objGoods.SOVoucherNo = colPurchaseAdviser[intIndex].SOVoucherNo;                    
                    objGoods.ShipDate = colPurchaseAdviser[intIndex].ShipDate;
                    objGoods.RowIDOfSODetail = colPurchaseAdviser[intIndex].RowIDOfSODetail;
                    

                    mcolGoodsChose.Add(objGoods);
                }

                // Numbers the rows 1..n for display.
                UpdateAllRowNo();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Rebuilds the grid from one order's po_detail rows, joined with goods, units, brand and
        /// the linked SO detail and SO. Rows arrive in row_id order, so SN follows the saved order.
        /// When blnNeedCloseCnn is true it closes the shared connection before and after;
        /// ReceiveData passes false so its three loads run back to back.
        /// </summary>
        private void LoadDetail(string strPOID, bool blnNeedCloseCnn=true)
        {
            string strQty;
            MySqlDataReader dataReader = null;

            try
            {
                if (blnNeedCloseCnn)
                {
                    MysqlClass.CloseCnn();
                }

                mcolGoodsChose.Clear();

                mcolGoodsRemove.Clear();

                // The inner join on po_detail keeps only goods on this order, and the owner filter
                // limits them to the current owner. abs(qty) is selected so the shown quantity is
                // never negative.
                dataReader = new MySqlCommand("select po_detail.*, so.voucher_no as so_voucher_no,so_detail.ship_date as so_ship_date, goods.goods_code,goods.model,goods.spec,goods.goods_name, goods.udf1 as goods_udf1,goods.udf2 as goods_udf2,goods.udf3 as goods_udf3,goods.udf4 as goods_udf4,goods.udf5 as goods_udf5, unit_s.unit_id as small_unit_id, unit_s.unit_name as small_unit_name, unit_b.unit_id as big_unit_id,unit_b.unit_name as big_unit_name, brand.brand_name,goods.enabled_double_units,goods.unit_conversion_rate,  po_detail.warehouse_id,  abs(qty) as abs_qty  from  goods  left join unit as unit_s on unit_s.unit_id=goods.small_unit_id  left join unit as unit_b on unit_b.unit_id=goods.big_unit_id  left join brand on brand.brand_id=goods.brand_id  inner join po_detail on po_detail.goods_id=goods.goods_id  left join so_detail on so_detail.row_id=po_detail.row_id_of_so_detail  left join so on so.soid=so_detail.soid  where po_detail.poid=" + strPOID + " and goods.owner_id = " + Var.gstrOwnerID + " order by po_detail.row_id", MysqlClass.Connection).ExecuteReader();

                // Serials restart from 1 for the reloaded rows.
                mintSN = 0;
                while (dataReader.Read())
                {
                    GoodsChoseClass objGoods = new GoodsChoseClass();

                    mintSN++;
                    // DetailID holds po_detail.row_id, which SavePODetail uses to update or delete
                    // the stored row.
                    objGoods.DetailID = dataReader["row_id"].ToString();
                    objGoods.RowIDOfSODetail = dataReader["row_id_of_so_detail"].ToString();
                    objGoods.SN = mintSN.ToString();
                    objGoods.GoodsID = dataReader["goods_id"].ToString();
                    objGoods.SNAndGoodsID = mintSN.ToString() + "-" + objGoods.GoodsID;
                    objGoods.BrandName = dataReader["brand_name"].ToString();
                    objGoods.GoodsCode = dataReader["goods_code"].ToString();
                    objGoods.GoodsName = dataReader["goods_name"].ToString();
                    objGoods.Model = dataReader["model"].ToString();
                    objGoods.Spec = dataReader["spec"].ToString();
                    // Null UDF columns leave the row's UDF properties untouched instead of writing
                    // empty text.
                    if (!(dataReader["goods_udf1"] is DBNull))
                    {
                        objGoods.UDF1 = dataReader["goods_udf1"].ToString();
                    }
                    if (!(dataReader["goods_udf2"] is DBNull))
                    {
                        objGoods.UDF2 = dataReader["goods_udf2"].ToString();
                    }
                    if (!(dataReader["goods_udf3"] is DBNull))
                    {
                        objGoods.UDF3 = dataReader["goods_udf3"].ToString();
                    }
                    if (!(dataReader["goods_udf4"] is DBNull))
                    {
                        objGoods.UDF4 = dataReader["goods_udf4"].ToString();
                    }
                    if (!(dataReader["goods_udf5"] is DBNull))
                    {
                        objGoods.UDF5 = dataReader["goods_udf5"].ToString();
                    }
                    objGoods.SmallUnitID = dataReader["small_unit_id"].ToString();
                    objGoods.SmallUnitName = dataReader["small_unit_name"].ToString();
                    // enabled_double_units must parse as an integer; 0 selects the single-unit
                    // branch.
                    if (int.Parse(dataReader["enabled_double_units"].ToString()) == 0)
                    {
                        objGoods.EnabledDoubleUnits = false;
                        objGoods.BigUnitID = null;
                        objGoods.BigUnitName = null;
                        objGoods.UnitConversionRate = 1;
                    }
                    else
                    {
                        objGoods.EnabledDoubleUnits = true;
                        objGoods.BigUnitID =dataReader["big_unit_id"].ToString();
                        objGoods.BigUnitName = dataReader["big_unit_name"].ToString();
                        objGoods.UnitConversionRate = Math.Round(decimal.Parse(dataReader["unit_conversion_rate"].ToString()), Var.gSysParas.ConversationRateDecimalPlaces);
                    }

                    objGoods.UnitID = dataReader["unit_id"].ToString();
                    if (objGoods.UnitID.Equals(objGoods.SmallUnitID))
                    {
                        objGoods.UnitName = objGoods.SmallUnitName;
                        objGoods.UnsingSmallUnit = true;
                    }
                    else
                    {
                        objGoods.UnitName = objGoods.BigUnitName;
                        objGoods.UnsingSmallUnit = false;
                    }

                    strQty = Math.Round(decimal.Parse(dataReader["abs_qty"].ToString()), Var.gSysParas.QtyDecimalPlaces).ToString();
                    objGoods.QTY = strQty;

                    // The stored unit_price is the discounted price, since SavePODetail writes
                    // PriceAfterDiscount there. The row therefore reloads at rate 100.00 with both
                    // prices equal. For example, a row saved at 10.00 with rate 90 reloads as 9.00
                    // at 100.00.
                    objGoods.UnitPrice = Math.Round(decimal.Parse(dataReader["unit_price"].ToString()), Var.gSysParas.PriceDecimalPlaces).ToString();
                    objGoods.DiscountRate = "100.00";
                    objGoods.PriceAfterDiscount = objGoods.UnitPrice;
                    // Amount is read as stored, not recomputed from price and quantity.
                    objGoods.Amount = Math.Round(decimal.Parse(dataReader["amount"].ToString()), Var.gSysParas.AmountDecimalPlaces).ToString();
                    objGoods.Remark = dataReader["remark"].ToString();
                    objGoods.IsEnabled = (mintOPType == Mode.OPType.VIEW ? false : true);
                    // IsNewAdded false makes SavePODetail update this row by DetailID instead of
                    // inserting it.
                    objGoods.IsNewAdded = false;
                    if (objGoods.EnabledDoubleUnits && objGoods.IsEnabled)
                    {
                        objGoods.IsVisibleForSwitchUnitIcon = true;
                    }
                    else
                    {
                        objGoods.IsVisibleForSwitchUnitIcon = false;
                    }
                    objGoods.WarehouseID = dataReader["warehouse_id"].ToString();
                    objGoods.WarehouseName = WarehouseClass.GetWarehouseNameFromCollection(objGoods.WarehouseID);
                    if (!(dataReader["so_voucher_no"] is DBNull))
                    {
                        objGoods.SOVoucherNo = dataReader["so_voucher_no"].ToString();
                    }
                    if (!(dataReader["so_ship_date"] is DBNull))
                    {
                        // The SO ship date is parsed and reformatted through
                        // PblFunction.FormatDate before display.
                        objGoods.ShipDate = PblFunction.FormatDate(DateTime.Parse(dataReader["so_ship_date"].ToString()));
                    }

                    mcolGoodsChose.Add(objGoods);
                }

                UpdateAllRowNo();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // The reader is closed even when loading fails, so the shared connection can serve
                // the next command.
                if (dataReader != null)
                {
                    if (!dataReader.IsClosed)
                    {
                        dataReader.Close();
                    }
                    dataReader = null;
                }

                if (blnNeedCloseCnn)
                {
                    MysqlClass.CloseCnn();
                }
            }
        }

        /// <summary>
        /// Fills voucher number, dates, description and mblnIsFromSO from the po row, then selects
        /// supplier and buyer. When no row matches, both combo boxes receive null.
        /// </summary>
        private void LoadBaseInfo(string strPOID, bool blnNeedCloseCnn= true)
        {
            string strSupplierID = null;
            string strBuyerID = null;
            MySqlDataReader dataReader = null;

            try
            {

                if (blnNeedCloseCnn)
                {
                    MysqlClass.CloseCnn();
                }

                dataReader = new MySqlCommand("select * from po  where poid=" + strPOID, MysqlClass.Connection).ExecuteReader();
                if (dataReader.Read())
                {
                   txtVoucherNo.Text = dataReader["voucher_no"].ToString();
                   strSupplierID = dataReader["supplier_id"].ToString();
                   strBuyerID= dataReader["buyer_id"].ToString();
                   dateVoucher.SelectedDate = Convert.ToDateTime(dataReader["voucher_date"]);
                   dateShip.SelectedDate = Convert.ToDateTime(dataReader["ship_date"]);
                   txtDesc.Text = dataReader["description"].ToString();

                    //是否为 SO 转过来
                    if (int.Parse(dataReader["is_from_so"].ToString()) == 0)
                    {
                        mblnIsFromSO = false;
                    }
                    else
                    {
                        mblnIsFromSO = true;
                    }
                }
                // The reader is closed before the combo boxes are set. Setting the supplier fires
                // cboSupplier_SelectionChanged and SupplierDue, which fetches the due amount.
                if (dataReader != null)
                {
                    if (!dataReader.IsClosed)
                    {
                        dataReader.Close();
                    }
                    dataReader = null;
                }

                cboSupplier.SelectedValue = strSupplierID;
                cboBuyer.SelectedValue = strBuyerID;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (dataReader != null)
                {
                    if (!dataReader.IsClosed)
                    {
                        dataReader.Close();
                    }
                    dataReader = null;
                }

                if (blnNeedCloseCnn)
                {
                    MysqlClass.CloseCnn();
                }
            }
        }

        /// <summary>
        /// Copies the stored totals, whole-order discount rate, deposit and settlement account into
        /// their boxes. The total and rate TextChanged handlers are gated by focus flags, so these
        /// assignments do not trigger a recalculation.
        /// </summary>
        private void LoadAmount(string strPOID, bool blnNeedCloseCnn = true)
        {
            MySqlDataReader dataReader = null;

            try
            {

                if (blnNeedCloseCnn)
                {
                    MysqlClass.CloseCnn();
                }

                dataReader = new MySqlCommand("select * from po  where poid=" + strPOID, MysqlClass.Connection).ExecuteReader();
                if (dataReader.Read())
                {
                    txtTotalQty.Text = Math.Round(decimal.Parse(dataReader["total_qty"].ToString()), Var.gSysParas.QtyDecimalPlaces).ToString();
                    txtTotalAmount.Text = Math.Round(decimal.Parse(dataReader["total_amount"].ToString()), Var.gSysParas.AmountDecimalPlaces).ToString();
                    txtDiscountRateWhole.Text = Math.Round(decimal.Parse(dataReader["discount_rate_for_whole"].ToString()), 2).ToString();
                    txtTotalAmountAfterDiscount.Text = Math.Round(decimal.Parse(dataReader["total_amount_after_discount"].ToString()), Var.gSysParas.AmountDecimalPlaces).ToString();
                    // txtDeposit_TextChanged is not gated, so a nonzero stored deposit makes the
                    // account picker visible here.
                    txtDeposit.Text = Math.Round(decimal.Parse(dataReader["deposit"].ToString()), Var.gSysParas.AmountDecimalPlaces).ToString();
                    cboSettlementAccount.SelectedValue = dataReader["settlement_account_id"].ToString();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (dataReader != null)
                {
                    if (!dataReader.IsClosed)
                    {
                        dataReader.Close();
                    }
                    dataReader = null;
                }

                if (blnNeedCloseCnn)
                {
                    MysqlClass.CloseCnn();
                }
            }
        }

        /// <summary>
        /// Appends one goods item as a new row with quantity 1, the small unit and the goods
        /// purchase price. If the goods id is already on the grid, it asks for confirmation first.
        /// Returns false only when the user declines or an exception occurs; a goods id with no
        /// database row returns true without adding anything.
        /// </summary>
        public bool AddToCart(string strGoodsID)
        {
            string strQTY;
            string strPrice;
            MySqlDataReader dataReader = null;
            bool blnFlag = false;

            try
            {                
                for (int intIndex = 0; intIndex < mcolGoodsChose.Count; intIndex++)
                {
                    // Only the first matching row triggers the prompt, and answering Yes adds a
                    // second row for the same goods.
                    if (mcolGoodsChose[intIndex].GoodsID.Equals(strGoodsID) == true)
                    {
                        if (MessageBox.Show(PblFunction.ReadTextFromLanguage("30212") + "\n" + PblFunction.ReadTextFromLanguage("30213") + mcolGoodsChose[intIndex].GoodsCode + "\n" + PblFunction.ReadTextFromLanguage("10072") + mcolGoodsChose[intIndex].GoodsName, PblFunction.ReadTextFromLanguage("30021"), MessageBoxButton.YesNo) == MessageBoxResult.No)
                        {
                            return false;
                        }
                        break;
                    }
                }

                MysqlClass.CloseCnn();
                dataReader =new MySqlCommand ("select goods.*, unit_s.unit_id as small_unit_id, unit_s.unit_name as small_unit_name, unit_b.unit_id as big_unit_id,unit_b.unit_name as big_unit_name, brand.brand_name  from  goods  left join unit as unit_s on unit_s.unit_id=goods.small_unit_id  left join unit as unit_b on unit_b.unit_id=goods.big_unit_id  left join brand on brand.brand_id=goods.brand_id  where goods_id="+strGoodsID, MysqlClass.Connection).ExecuteReader();
                if (dataReader.Read())
                {
                    GoodsChoseClass objGoods = new GoodsChoseClass();

                    mintSN++;
                    objGoods.DetailID = null;
                    // A manually added row gets "-1" as RowIDOfSODetail, which SavePODetail stores
                    // in row_id_of_so_detail.
                    objGoods.RowIDOfSODetail = (-1).ToString();
                    objGoods.SN = mintSN.ToString();
                    objGoods.GoodsID = strGoodsID;
                    objGoods.SNAndGoodsID = mintSN.ToString() + "-" + strGoodsID;
                    objGoods.BrandName = dataReader["brand_name"].ToString();
                    objGoods.Barcode = dataReader["barcode"].ToString();
                    objGoods.GoodsCode = dataReader["goods_code"].ToString();
                    objGoods.GoodsName = dataReader["goods_name"].ToString();
                    objGoods.Model = dataReader["model"].ToString();
                    objGoods.Spec = dataReader["spec"].ToString();
                    objGoods.Remark = dataReader["remark"].ToString();
                    objGoods.SmallUnitID = dataReader["small_unit_id"].ToString();
                    objGoods.SmallUnitName = dataReader["small_unit_name"].ToString();
                    if (!(dataReader["udf1"] is DBNull))
                    {
                        objGoods.UDF1 = dataReader["udf1"].ToString();
                    }
                    if (!(dataReader["udf2"] is DBNull))
                    {
                        objGoods.UDF2 = dataReader["udf2"].ToString();
                    }
                    if (!(dataReader["udf3"] is DBNull))
                    {
                        objGoods.UDF3 = dataReader["udf3"].ToString();
                    }
                    if (!(dataReader["udf4"] is DBNull))
                    {
                        objGoods.UDF4 = dataReader["udf4"].ToString();
                    }
                    if (!(dataReader["udf5"] is DBNull))
                    {
                        objGoods.UDF5 = dataReader["udf5"].ToString();
                    }
                    if (int.Parse(dataReader["enabled_double_units"].ToString()) == 0)
                    {
                        objGoods.EnabledDoubleUnits = false;
                        objGoods.BigUnitID = null;
                        objGoods.BigUnitName = null;
                        objGoods.UnitConversionRate = 1;
                    }
                    else
                    {
                        objGoods.EnabledDoubleUnits = true;
                        objGoods.BigUnitID = dataReader["big_unit_id"].ToString();
                        objGoods.BigUnitName = dataReader["big_unit_name"].ToString();
                        objGoods.UnitConversionRate = Math.Round(decimal.Parse(dataReader["unit_conversion_rate"].ToString()), Var.gSysParas.ConversationRateDecimalPlaces);
                    }

                    objGoods.UnitID = objGoods.SmallUnitID;
                    objGoods.UnitName = objGoods.SmallUnitName;
                    objGoods.UnsingSmallUnit = true;
                    // Quantity starts at 1 and the shipped quantity at 0, both rounded to the
                    // quantity decimals, e.g. 1.00 with two places.
                    strQTY = "1.000000";
                    objGoods.QTY = Math.Round(decimal.Parse(strQTY), Var.gSysParas.QtyDecimalPlaces).ToString();

                    objGoods.ShippedQTY = Math.Round(decimal.Parse("0.000000"), Var.gSysParas.QtyDecimalPlaces).ToString();

                    objGoods.IsEnabled = true;
                    objGoods.IsNewAdded = true;
                    if (objGoods.EnabledDoubleUnits && objGoods.IsEnabled)
                    {
                        objGoods.IsVisibleForSwitchUnitIcon = true;
                    }
                    else
                    {
                        objGoods.IsVisibleForSwitchUnitIcon = false;
                    }
                    // A null or empty purchase price becomes 0, so the row starts with amount 0.
                    if (dataReader["purchase_price"] is DBNull || dataReader["purchase_price"].ToString().Length<=0)
                    {
                        strPrice = "0";
                    }
                    else
                    {
                        strPrice = dataReader["purchase_price"].ToString();
                    }
                    
                    objGoods.UnitPrice = Math.Round(decimal.Parse(strPrice), Var.gSysParas.PriceDecimalPlaces).ToString();
                    objGoods.DiscountRate = "100.00";
                    objGoods.PriceAfterDiscount = objGoods.UnitPrice;
                    // At rate 100.00 the amount is the price times 1; for example, a purchase
                    // price of 8.5 gives 8.50 with two amount decimals.
                    objGoods.Amount = Math.Round(decimal.Parse(objGoods.PriceAfterDiscount) * decimal.Parse(objGoods.QTY), Var.gSysParas.AmountDecimalPlaces).ToString();
                    objGoods.WarehouseID = GetDefaultWarehouseID().ToString();
                    objGoods.WarehouseName = WarehouseClass.GetWarehouseNameFromCollection(objGoods.WarehouseID);
                    mcolGoodsChose.Add(objGoods);
                    txtTotalRows.Text = mcolGoodsChose.Count.ToString();
                    // RowNo is refreshed here but totals are not. txtKeywords_KeyDown refreshes
                    // them directly, and SelectGoods does so through mblnNeedToRefreshTotalQTY.
                    UpdateAllRowNo();
                }
                mblnNeedToRefreshTotalQTY = true;
                blnFlag = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (dataReader != null)
                {
                    if (!dataReader.IsClosed)
                    {
                        dataReader.Close();
                    }
                }
                MysqlClass.CloseCnn();

                // Scrolls to the last row even when nothing was added.
                SysFunction.DatagridScrollIntoRow(grd, mcolGoodsChose.Count - 1);
            }

            return blnFlag;
        }

        /// <summary>
        /// Chooses the warehouse for a new row in this order: the warehouse of the first grid row
        /// that has one, then the per-user warehouse that Save remembers in the local config, then
        /// the reserved warehouse from the settings. Returns -1 when none is found, and callers
        /// then store the string "-1".
        /// </summary>
        private int GetDefaultWarehouseID()
        {
            int intLastWarehouseID = -1;

            try
            {
                for (int intIndex = 0; intIndex < mcolGoodsChose.Count; intIndex++)
                {
                    if (mcolGoodsChose[intIndex].WarehouseID != null)
                    {
                        // break stops at the first row with a warehouse, not the last one.
                        intLastWarehouseID = int.Parse(mcolGoodsChose[intIndex].WarehouseID);
                        break;
                    }
                }
                if (intLastWarehouseID == -1)
                {
                    //取采购单记忆仓库
                    intLastWarehouseID = Var.giniLocalConfig.ReadInt("default_warehouse_id_for_po", Var.gUser.UserID.ToString(), -1);

                    if (intLastWarehouseID == -1)
                    {
                        //没有记忆仓库，则取系统保留的仓库(参数设置的选项)
                        string strReservedWarehouseID;
                        strReservedWarehouseID = WarehouseClass.GetReservedWarehouseID();
                        if (strReservedWarehouseID != null)
                        {
                            intLastWarehouseID = int.Parse(strReservedWarehouseID);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return intLastWarehouseID;
        }

        /// <summary>
        /// Rewrites RowNo as 1..n after any add, load or removal, leaving SN untouched. For
        /// example, removing SN 2 from SN 1, 2 and 3 leaves SN 1 and 3 with RowNo 1 and 2.
        /// </summary>
        private void UpdateAllRowNo()
        {
            try
            {
                for (int intIndex = 0; intIndex < mcolGoodsChose.Count; intIndex++)
                {
                    mcolGoodsChose[intIndex].RowNo = (intIndex + 1).ToString();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            Save();
        }

        /// <summary>
        /// Resets rows, totals, discount rate, deposit, description and the serial counter after a
        /// successful ADD. Supplier, buyer and dates are kept for the next order.
        /// </summary>
        private void ClearData()
        {
            try
            {
                mcolGoodsChose.Clear();

                txtTotalQty.Text = "0";
                txtTotalAmount.Text = "0";
                txtTotalAmountAfterDiscount.Text = "0";
                txtDiscountRateWhole.Text = "100.00";
                txtDeposit.Text = "0";
                txtDesc.Text = "";
                mintSN = 0;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Sums QTY and Amount over all rows and derives the discounted total from the whole-order
        /// rate. For example, rows of quantity 2 at 30.00 and 3 at 45.00 with rate 90 give total
        /// quantity 5, total 75.00 and 67.50 after discount. An empty rate box is first reset to
        /// 100.00.
        /// </summary>
        private void UpdateTotalQtyAmount()
        {
            int intIndex;
            decimal decTotalQTY = 0;
            decimal decTotalAmount = 0;
            try
            {
                for (intIndex = 0; intIndex < mcolGoodsChose.Count; intIndex++)
                {
                    // A row whose QTY or Amount does not parse throws here, which leaves the
                    // totals boxes as they were.
                    decTotalQTY = decTotalQTY + decimal.Parse(mcolGoodsChose[intIndex].QTY);
                    decTotalAmount = decTotalAmount + decimal.Parse(mcolGoodsChose[intIndex].Amount);
                }

                txtTotalRows.Text = mcolGoodsChose.Count.ToString();
                txtTotalQty.Text = Math.Round(decTotalQTY, Var.gSysParas.QtyDecimalPlaces).ToString();
                txtTotalAmount.Text = Math.Round(decTotalAmount, Var.gSysParas.AmountDecimalPlaces).ToString();

                if (txtDiscountRateWhole.Text.Length <= 0)
                {
                    txtDiscountRateWhole.Text = "100.00";
                }

                decimal decDiscountRate = decimal.Parse(txtDiscountRateWhole.Text) / 100;
                decimal decTotalAmountAfterDiscount = decTotalAmount * decDiscountRate;
                txtTotalAmountAfterDiscount.Text = Math.Round(decTotalAmountAfterDiscount, Var.gSysParas.AmountDecimalPlaces).ToString();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Refreshes the stock of the row whose warehouse changed. When the sync box is checked, it
        /// also copies that warehouse to every other editable row.
        /// </summary>
        private void cboWarehouseGrd_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string strWarehouseID;
            string strWarehouseName;
            string strSN = null;
            string strGoodsID = null;

            try
            {
                if ((sender as ComboBox).SelectedItem == null)
                {
                    return;
                }
                
                strWarehouseID = ((WarehouseClass)(sender as ComboBox).SelectedItem).WarehouseID;
                strWarehouseName = ((WarehouseClass)(sender as ComboBox).SelectedItem).WarehouseName;

                // The combo box Tag carries the row SN as part 0 and the goods id as part 1.
                // Without a Tag nothing is updated.
                if ((sender as ComboBox).Tag != null)
                {
                    string strTag = (sender as ComboBox).Tag.ToString();
                    strSN = PblFunction.SeparateStr(strTag, 0);
                    strGoodsID = PblFunction.SeparateStr(strTag, 1);
                }
                else
                {
                    return;
                }

                ShowInventory(strWarehouseID, strSN, strGoodsID);

                if (chkSynWarehouse.IsChecked == true)
                {
                    for (int intIndex = 0; intIndex < mcolGoodsChose.Count; intIndex++)
                    {
                        // Other rows receive only the warehouse id and name; their stock figure is
                        // not refreshed here.
                        if (mcolGoodsChose[intIndex].IsEnabled && !mcolGoodsChose[intIndex].SN.Equals(strSN))
                        {
                            mcolGoodsChose[intIndex].WarehouseID = strWarehouseID;
                            mcolGoodsChose[intIndex].WarehouseName = strWarehouseName;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Opens the goods selection window modally, passing this control and the optional keyword.
        /// After it closes, the totals are recomputed once if AddToCart has raised its flag in the
        /// meantime.
        /// </summary>
        private void SelectGoods(string strKeywords=null)
        {
            try
            {
                SelectGoodsWindow wndSelectGoods = new SelectGoodsWindow();
                wndSelectGoods.Owner = MainWindow.GetWindow(this);
                wndSelectGoods.ReceiveData(this, 5, strKeywords, null);
                wndSelectGoods.ShowDialog();

                if (mblnNeedToRefreshTotalQTY)
                {
                    UpdateTotalQtyAmount();
                    mblnNeedToRefreshTotalQTY = false;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void btnSelectGoods_Click(object sender, RoutedEventArgs e)
        {
            SelectGoods();
        }

        /// <summary>
        /// Shows the supplier's total due from PurchaseClass.GetTotalDue, or collapses both debt
        /// fields when no supplier id is given.
        /// </summary>
        private void SupplierDue(string strSupplierID)
        {
            try
            {
                if (strSupplierID != null && strSupplierID.Length>0)
                {
                    txtDebtTitle.Visibility = System.Windows.Visibility.Visible;
                    txtDebt.Visibility = System.Windows.Visibility.Visible;
                    txtDebt.Text = PurchaseClass.GetTotalDue(strSupplierID, null, null);
                }
                else
                {
                    txtDebtTitle.Visibility = System.Windows.Visibility.Collapsed;
                    txtDebt.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// A null SelectedValue, as happens when cboSupplier_KeyUp clears the selection, leaves
        /// mstrSupplierID and the due amount unchanged.
        /// </summary>
        private void cboSupplier_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {            
            try
            {
                if ((sender as ComboBox).SelectedValue == null)
                {
                    return;
                }

                mstrSupplierID = (sender as ComboBox).SelectedValue.ToString();

                SupplierDue(mstrSupplierID);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Applies a new quantity typed on row strSN. With sync checked, every editable row takes
        /// that quantity and has its Amount recomputed from its own discounted price; otherwise
        /// only row strSN's Amount changes. For example, quantity 3 at 12.50 gives 37.50. Totals
        /// are refreshed afterwards.
        /// </summary>
        private void UpdateQty(string strSN, decimal decNewQTY)
        {
            try
            {
                for (int intIndex = 0; intIndex < mcolGoodsChose.Count; intIndex++)
                {
                    if (chkSynQTY.IsChecked == true)
                    {
                        if (mcolGoodsChose[intIndex].IsEnabled)
                        {
                            // The edited row already shows the new text, so only the other rows
                            // have QTY written.
                            if (!mcolGoodsChose[intIndex].SN.Equals(strSN))
                            {
                                mcolGoodsChose[intIndex].QTY = decNewQTY.ToString();
                            }
                            mcolGoodsChose[intIndex].Amount = Math.Round(decNewQTY * decimal.Parse(mcolGoodsChose[intIndex].PriceAfterDiscount), Var.gSysParas.AmountDecimalPlaces).ToString();
                        }
                    }
                    else
                    {
                        if (mcolGoodsChose[intIndex].SN.Equals(strSN))
                        {
                            mcolGoodsChose[intIndex].Amount = Math.Round(decNewQTY * decimal.Parse(mcolGoodsChose[intIndex].PriceAfterDiscount), Var.gSysParas.AmountDecimalPlaces).ToString();
                            break;
                        }
                    }
                }
                UpdateTotalQtyAmount();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        //数量的变动引发右边总数量和总金额的变动
        private void txtQTY_TextChanged(object sender, TextChangedEventArgs e)
        {
            string strQTY;
            string strSN;
            decimal decQTY;

            try
            {
                // Skips text changes made while the quantity box is not focused, so values set by
                // loading or by code are not reprocessed.
                if (mblnGotFocusQty==false)
                {
                    return;
                }

                TextBox objTB = (sender as TextBox); 
                strQTY = objTB.Text.Trim().ToString();

                // An empty box or a lone minus sign is an unfinished entry and is skipped until a
                // number is typed.
                if (strQTY.Length<=0)
                {
                    return;
                }

                if (strQTY.Equals("-"))
                {
                    return;
                }

                // The Tag of a quantity box holds the row SN directly, unlike the icons, whose Tag
                // is split.
                strSN = objTB.Tag.ToString();
                // Text that is not a number throws here and is reported by the catch.
                decQTY = Math.Round(decimal.Parse(strQTY), Var.gSysParas.QtyDecimalPlaces);

                UpdateQty(strSN, decQTY);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        //当改变金额时，同步修改折后价格，也相应改变右边总数量和总金额
        private void UpdateAmount(string strSN, decimal decAmount)
        {
            int intIndex;
            decimal decQty;
            decimal decDiscountRate;

            try
            {
                for (intIndex = 0; intIndex < mcolGoodsChose.Count; intIndex++)
                {
                    if (mcolGoodsChose[intIndex].SN.Equals(strSN))
                    {
                        decQty = decimal.Parse(mcolGoodsChose[intIndex].QTY);
                        // A zero quantity leaves the row unchanged, which avoids dividing by zero
                        // below.
                        if (decQty == 0)
                        {
                            return;
                        }
                        // The discounted price is back-computed from the typed amount, and the
                        // rate is reset to 100.00. For example, amount 50.00 over quantity 4 gives
                        // 12.50. UnitPrice itself is left unchanged.
                        decimal decNewPrice = Math.Round(decAmount / decQty, Var.gSysParas.PriceDecimalPlaces);
                        decDiscountRate = Math.Round(decimal.Parse("100.00"), 2);
                        mcolGoodsChose[intIndex].DiscountRate = Math.Round(decDiscountRate, 2).ToString();
                        mcolGoodsChose[intIndex].PriceAfterDiscount = Math.Round(decNewPrice, Var.gSysParas.PriceDecimalPlaces).ToString();
                        break;
                    }
                }
                UpdateTotalQtyAmount();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        //金额变化时（联动），同步修改折后第一价格和总金额；
        private void txtAmount_TextChanged(object sender, TextChangedEventArgs e)
        {
            string strSN;
            decimal decAmount;
            string strAmount;

            try
            {
                // Same focus gate as the quantity box: only typing in a focused amount box is
                // processed.
                if (mblnGotFocusAmount == false)
                {
                    return;
                }

                TextBox objTB = (sender as TextBox);
                strAmount = objTB.Text.Trim().ToString();

                if (strAmount.Length <= 0)
                {
                    return;
                }

                if (strAmount.Equals("-"))
                {
                    return;
                }

                strSN = objTB.Tag.ToString();
                // The amount is rounded to the amount decimals before the price is derived from
                // it.
                decAmount = Math.Round(decimal.Parse(strAmount), Var.gSysParas.AmountDecimalPlaces);
                UpdateAmount(strSN, decAmount);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        //更新库存时，更新可用量等
        private void ShowInventory(string strWarehouseID, string strSN, string strGoodsID)
        {
            try
            {
                for (int intIndex = 0; intIndex < mcolGoodsChose.Count; intIndex++)
                {
                    if (mcolGoodsChose[intIndex].SN.Equals(strSN))
                    {
                        // Stock is read in the row's current unit, small or big, for the given
                        // warehouse.
                        mcolGoodsChose[intIndex].QTYInStock = GoodsClass.GetInventory(strGoodsID, mcolGoodsChose[intIndex].UnsingSmallUnit, false, false, strWarehouseID);
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        //交换大小单位切换
        private void imgSwitchUnit_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            int intIndex = 0;

            try
            {
                string strSN;
                string strGoodsID;
                string strCurUnitID;
                string strCurUnitName;
                string strSmallUnitID;
                string strSmallUnitName;
                string strBigUnitID;
                string strBigUnitName;

                MysqlClass.CloseCnn();

                strSN = PblFunction.SeparateStr((sender as Image).Tag.ToString(), 0);
                strGoodsID = PblFunction.SeparateStr((sender as Image).Tag.ToString(), 1);

                for (intIndex = 0; intIndex < mcolGoodsChose.Count; intIndex++)
                {
                    if (mcolGoodsChose[intIndex].SN.Equals(strSN))
                    {
                        strCurUnitID = mcolGoodsChose[intIndex].UnitID;
                        strCurUnitName = mcolGoodsChose[intIndex].UnitName;

                        strSmallUnitID = mcolGoodsChose[intIndex].SmallUnitID;
                        strSmallUnitName = mcolGoodsChose[intIndex].SmallUnitName;

                        strBigUnitID = mcolGoodsChose[intIndex].BigUnitID;
                        strBigUnitName = mcolGoodsChose[intIndex].BigUnitName;

                        // Toggles between the two units: a row on the small unit moves to the big
                        // unit, and any other unit goes back to the small one. The icon is only
                        // visible for goods with double units, so a big unit exists.
                        if (strCurUnitID.Equals(strSmallUnitID))
                        {
                            mcolGoodsChose[intIndex].UnitID = strBigUnitID;
                            mcolGoodsChose[intIndex].UnitName = strBigUnitName;
                            mcolGoodsChose[intIndex].UnsingSmallUnit = false;
                        }
                        else
                        {
                            mcolGoodsChose[intIndex].UnitID = strSmallUnitID;
                            mcolGoodsChose[intIndex].UnitName = strSmallUnitName;
                            mcolGoodsChose[intIndex].UnsingSmallUnit = true;
                        }


                        //1 数量不变
                        //2 切换采购单位后的最新购货价格
                        string s = SysFunction.GetLatestPurchasePrice(strGoodsID, mcolGoodsChose[intIndex].UnitID, mcolGoodsChose[intIndex].UnsingSmallUnit);
                        mcolGoodsChose[intIndex].UnitPrice = s;

                        //3 计算出折扣后售价
                        decimal decDiscountRate = decimal.Parse(mcolGoodsChose[intIndex].DiscountRate) / 100;
                        // The row's existing discount rate is applied to the new unit price. For
                        // example, a latest price of 20.00 at rate 90 gives 18.00, and quantity 5
                        // then gives an amount of 90.00.
                        mcolGoodsChose[intIndex].PriceAfterDiscount = Math.Round(decimal.Parse(mcolGoodsChose[intIndex].UnitPrice) * decDiscountRate, Var.gSysParas.PriceDecimalPlaces).ToString();


                        //4 再计算金额
                        mcolGoodsChose[intIndex].Amount = Math.Round(decimal.Parse(mcolGoodsChose[intIndex].PriceAfterDiscount) * decimal.Parse(mcolGoodsChose[intIndex].QTY), Var.gSysParas.AmountDecimalPlaces).ToString();

                        //5 重算右边总数量和总金额
                        UpdateTotalQtyAmount();

                        //6 更新当前行的库存
                        mcolGoodsChose[intIndex].QTYInStock = GoodsClass.GetInventory(strGoodsID, mcolGoodsChose[intIndex].UnsingSmallUnit, false, false, mcolGoodsChose[intIndex].WarehouseID);

                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                MysqlClass.CloseCnn();
            }
        }

        /// <summary>
        /// Removes the row whose SN is part 0 of the icon Tag. In MODIFY, the row is kept in
        /// mcolGoodsRemove so Save can delete its po_detail row; in other modes it is simply
        /// dropped.
        /// </summary>
        private void imgRemove_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                int intIndex;
                string strSN = PblFunction.SeparateStr((sender as Image).Tag.ToString(), 0);
                for (intIndex = 0; intIndex < mcolGoodsChose.Count; intIndex++)
                {
                    if (mcolGoodsChose[intIndex].SN.Equals(strSN))
                    {
                        if (mintOPType == Mode.OPType.MODIFY)
                        {
                            mcolGoodsRemove.Add(mcolGoodsChose[intIndex]);
                        }
                        // RemoveAt shifts the later rows, so RowNo is renumbered and the totals
                        // recomputed straight after.
                        mcolGoodsChose.RemoveAt(intIndex);
                        UpdateAllRowNo();
                        UpdateTotalQtyAmount();
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Returns the highest poid created by the current user for this owner; HandlePrint reads
        /// it right after a silent insert. HandlePrint treats a null result as failure.
        /// </summary>
        private string GetIDAfterAdd()
        {
            string strPOID = null;
            try
            {
                strPOID = MysqlClass.GetOneFieldValue("select max(poid) as max_id from po  where owner_id=" + Var.gstrOwnerID + " and created_by=" + Var.gUser.UserID.ToString());
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return strPOID;
        }

        /// <summary>
        /// Hides the voucher number for ADD and type 6, where Save assigns a new number, and shows
        /// it for MODIFY and VIEW.
        /// </summary>
        private void SetCtrlsVisible(int intOPType)
        {
            try
            {
                switch (intOPType)
                {
                    case Mode.OPType.ADD:
                    case 6:
                        {
                            spVoucherNo.Visibility = System.Windows.Visibility.Hidden;
                            break;
                        }
                    case Mode.OPType.MODIFY:
                    case Mode.OPType.VIEW:
                        {
                            spVoucherNo.Visibility = System.Windows.Visibility.Visible;
                            break;
                        }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Sets the control up for an operation. ADD starts empty, type 6 loads rows from
        /// colPurchaseAdviser, and MODIFY and VIEW load the header, rows and amounts of strPOID.
        /// For type 6 and MODIFY the save snapshot is taken after loading. Column visibility,
        /// permissions, the row count and the merge check box are applied last.
        /// </summary>
        public void ReceiveData(int intOPType, string strPOID = null, ObservableCollection<PurchaseAdviserClass> colPurchaseAdviser = null)
        {
            try
            {
                // Set before any loading, because the row loaders read mintOPType to decide
                // whether rows are editable.
                mintOPType = intOPType;
                // Cleared first; type 6 or LoadBaseInfo sets it again.
                mblnIsFromSO = false;

                SysFunction.SetSaveButtonContent(btnSave, intOPType);
                SetCtrlsVisible(intOPType);

                if (mintOPType == Mode.OPType.ADD)
                {
                    // ADD and type 6 hide the account picker even when Permission() showed it.
                    // UpdateDispositRate brings it back once a deposit is typed.
                    txtSA.Visibility = Visibility.Hidden;
                    cboSettlementAccount.Visibility = Visibility.Hidden;
                }
                else if (intOPType == 6)
                {
                    mblnIsFromSO = true;

                    txtSA.Visibility = Visibility.Hidden;
                    cboSettlementAccount.Visibility = Visibility.Hidden;

                    LoadDataFromSO(colPurchaseAdviser);
                    UpdateTotalQtyAmount();
                    mstrOldFlagForNeedSave = GetFlagForNeedSave();
                }
                else if (mintOPType == Mode.OPType.MODIFY || mintOPType == Mode.OPType.VIEW)
                {
                    // One close up front; the three loads then run with blnNeedCloseCnn false, so
                    // none of them closes the connection in between.
                    MysqlClass.CloseCnn();
                    mstrPOID = strPOID;
                    LoadBaseInfo(strPOID, false);
                    LoadDetail(strPOID, false);
                    LoadAmount(strPOID, false);

                    // VIEW takes no snapshot, because the save button is hidden there.
                    if (mintOPType == Mode.OPType.MODIFY)
                    {
                        mstrOldFlagForNeedSave = GetFlagForNeedSave();
                    }
                }

                SetGridColumnsVisile(intOPType, strPOID);
                Permission(intOPType);

                txtTotalRows.Text = mcolGoodsChose.Count.ToString();

                //将同款商品合并的选项设为checkbox类型
                if (mblnIsFromSO == true)
                {
                    // The merge check box is offered only for orders from SO. Its initial state is
                    // the per-user value that chkMergeSameItem_Checked and
                    // chkMergeSameItem_Unchecked store.
                    chkMergeSameItem.Visibility = System.Windows.Visibility.Visible;

                    if (Var.giniLocalConfig.ReadInt("marge_output_po", Var.gUser.UserID.ToString(), 0) == 0)
                    {
                        chkMergeSameItem.IsChecked = false;
                    }
                    else
                    {
                        chkMergeSameItem.IsChecked = true;
                    }
                }
                else
                {
                    chkMergeSameItem.Visibility = System.Windows.Visibility.Hidden;
                    chkMergeSameItem.IsChecked = false;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
         
        /// <summary>
        /// Inserts a new po row for ADD and type 6; otherwise updates the row of mstrPOID. Totals
        /// and the discount rate are taken straight from the form's text boxes. Returns the
        /// affected row count, or -1 when the order id is missing or an exception occurs. Values
        /// are assigned by parameter index, so their order must match the Add calls above them.
        /// </summary>
        private int SavePO(MySqlTransaction transaction, string strSupplierID, string strVoucherDate,string strShipDate, string strDesc, string strVoucherNo, string strBuyerID, string strDeposit, string strAccountID)
        {
            MySqlCommand objCmd;
            MySqlDataReader dataReader = null;
            int intFlag=0;
            string strSQL = null;
            string strIsReturn = "0";
            string strIsFromSO = "0";

            try
            {
                strIsReturn = "0";
                // Only type 6 stores is_from_so as 1; the update statement leaves is_from_so and
                // is_return untouched.
                if (mintOPType == 6)
                {
                    strIsFromSO = "1";
                }
                else
                {
                    strIsFromSO = "0";
                }

                objCmd = new MySqlCommand();
                objCmd.Connection = MysqlClass.Connection;
                if (mintOPType == Mode.OPType.ADD || mintOPType == 6)
                {
                    strSQL = "insert po(owner_id,supplier_id,voucher_no,voucher_date,ship_date,description,total_qty,total_rec_qty,total_amount,status_id,created_by,is_return,buyer_id,total_amount_after_discount,discount_rate_for_whole,deposit,settlement_account_id,is_from_so)value(@owner_id,@supplier_id,@voucher_no,@voucher_date,@ship_date,@description,@total_qty,@total_rec_qty,@total_amount,@status_id,@created_by,@is_return,@buyer_id,@total_amount_after_discount,@discount_rate_for_whole,@deposit,@settlement_account_id,@is_from_so)";
                    objCmd.Parameters.Add("@owner_id", MySqlDbType.Int32);
                    objCmd.Parameters.Add("@supplier_id", MySqlDbType.Int32);
                    objCmd.Parameters.Add("@voucher_no", MySqlDbType.VarChar);
                    objCmd.Parameters.Add("@voucher_date", MySqlDbType.VarChar);
                    objCmd.Parameters.Add("@ship_date", MySqlDbType.VarChar);
                    objCmd.Parameters.Add("@description", MySqlDbType.VarChar);
                    objCmd.Parameters.Add("@total_qty", MySqlDbType.Decimal);
                    objCmd.Parameters.Add("@total_rec_qty", MySqlDbType.Decimal);
                    objCmd.Parameters.Add("@total_amount", MySqlDbType.Decimal);
                    objCmd.Parameters.Add("@status_id", MySqlDbType.Int32);
                    objCmd.Parameters.Add("@created_by", MySqlDbType.Int32);
                    objCmd.Parameters.Add("@is_return", MySqlDbType.Int32);
                    objCmd.Parameters.Add("@buyer_id", MySqlDbType.Int32);
                    objCmd.Parameters.Add("@total_amount_after_discount", MySqlDbType.Decimal);
                    objCmd.Parameters.Add("@discount_rate_for_whole", MySqlDbType.Decimal);
                    objCmd.Parameters.Add("@deposit", MySqlDbType.Decimal);
                    objCmd.Parameters.Add("@settlement_account_id", MySqlDbType.Int32);
                    objCmd.Parameters.Add("@is_from_so", MySqlDbType.Int32);

                    objCmd.Parameters[0].Value = Var.gstrOwnerID;
                    objCmd.Parameters[1].Value = strSupplierID;
                    objCmd.Parameters[2].Value = strVoucherNo;
                    objCmd.Parameters[3].Value = strVoucherDate;
                    objCmd.Parameters[4].Value = strShipDate;
                    objCmd.Parameters[5].Value = strDesc;
                    objCmd.Parameters[6].Value = txtTotalQty.Text;
                    // A new order starts with total_rec_qty 0 and status_id 0.
                    objCmd.Parameters[7].Value = 0;
                    objCmd.Parameters[8].Value = txtTotalAmount.Text;
                    objCmd.Parameters[9].Value = 0;
                    objCmd.Parameters[10].Value = Var.gUser.UserID;
                    objCmd.Parameters[11].Value = strIsReturn;
                    objCmd.Parameters[12].Value = strBuyerID;
                    objCmd.Parameters[13].Value = txtTotalAmountAfterDiscount.Text;
                    objCmd.Parameters[14].Value = txtDiscountRateWhole.Text;
                    objCmd.Parameters[15].Value = strDeposit;
                    objCmd.Parameters[16].Value = strAccountID;
                    objCmd.Parameters[17].Value = strIsFromSO;
                }
                else
                {
                    // An update without an order id stops before any SQL runs.
                    if (mstrPOID == null || mstrPOID.Length<=0)
                    {
                        intFlag = -1;
                        MessageBox.Show(PblFunction.ReadTextFromLanguage("30220"));
                        return intFlag;
                    }
                    strSQL = "update po set supplier_id=@supplier_id,buyer_id=@buyer_id,voucher_date=@voucher_date,ship_date=@ship_date,description=@description,total_qty=@total_qty,total_amount=@total_amount,modified_by=@modified_by,modified_datetime=@modified_datetime,total_amount_after_discount=@total_amount_after_discount,discount_rate_for_whole=@discount_rate_for_whole,deposit=@deposit,settlement_account_id=@settlement_account_id  where poid = @poid";
                    objCmd.Parameters.Add("@supplier_id", MySqlDbType.Int32);
                    objCmd.Parameters.Add("@buyer_id", MySqlDbType.Int32);
                    objCmd.Parameters.Add("@voucher_date", MySqlDbType.VarChar);
                    objCmd.Parameters.Add("@ship_date", MySqlDbType.VarChar);
                    objCmd.Parameters.Add("@description", MySqlDbType.VarChar);
                    objCmd.Parameters.Add("@total_qty", MySqlDbType.Decimal);
                    objCmd.Parameters.Add("@total_amount", MySqlDbType.Decimal);
                    objCmd.Parameters.Add("@modified_by", MySqlDbType.Int32);
                    objCmd.Parameters.Add("@modified_datetime", MySqlDbType.VarChar);
                    objCmd.Parameters.Add("@total_amount_after_discount", MySqlDbType.Decimal);
                    objCmd.Parameters.Add("@discount_rate_for_whole", MySqlDbType.Decimal);
                    objCmd.Parameters.Add("@deposit", MySqlDbType.Decimal);
                    objCmd.Parameters.Add("@settlement_account_id", MySqlDbType.Int32);
                    objCmd.Parameters.Add("@poid", MySqlDbType.Int32);

                    objCmd.Parameters[0].Value = strSupplierID;
                    objCmd.Parameters[1].Value = strBuyerID;
                    objCmd.Parameters[2].Value = strVoucherDate;
                    objCmd.Parameters[3].Value = strShipDate;
                    objCmd.Parameters[4].Value = strDesc;
                    objCmd.Parameters[5].Value = txtTotalQty.Text;
                    objCmd.Parameters[6].Value = txtTotalAmount.Text;
                    objCmd.Parameters[7].Value = Var.gUser.UserID;
                    // modified_datetime comes from the local clock through
                    // PblFunction.FormatDateTime.
                    objCmd.Parameters[8].Value = PblFunction.FormatDateTime(DateTime.Now);
                    objCmd.Parameters[9].Value = txtTotalAmountAfterDiscount.Text;
                    objCmd.Parameters[10].Value = txtDiscountRateWhole.Text;
                    objCmd.Parameters[11].Value = strDeposit;
                    objCmd.Parameters[12].Value = strAccountID;
                    objCmd.Parameters[13].Value = mstrPOID;
                }

                // The command joins the caller's transaction, so the insert or update is undone if
                // Save rolls back.
                objCmd.CommandText = strSQL;
                objCmd.Transaction = transaction;
                intFlag = objCmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                intFlag = -1;
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (dataReader != null)
                {
                    if (!dataReader.IsClosed)
                    {
                        dataReader.Close();
                    }
                    dataReader = null;
                }
            }
            return intFlag;
        }

        /// <summary>
        /// Tells whether mcolGoodsChoseMerge already holds an entry for this goods id and unit
        /// pair, using a linear scan.
        /// </summary>
        private bool ExistedGoodsOnMarge(string strGoodsID, string strUnitID)
        {
            int intIndex;
            bool blnFlag = false;
            try
            {
                for (intIndex = 0; intIndex < mcolGoodsChoseMerge.Count; intIndex++)
                {
                    if (mcolGoodsChoseMerge[intIndex].GoodsID.Equals(strGoodsID) && mcolGoodsChoseMerge[intIndex].UnitID.Equals(strUnitID))
                    {
                        blnFlag = true;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnFlag;
        }
    
        /// <summary>
        /// Rebuilds mcolGoodsChoseMerge with one entry per goods id and unit. The first row of each
        /// pair supplies ids, prices, warehouse and remark, while quantity and amount are summed
        /// over all rows of that pair. For example, goods A in unit 1 with quantities 2 and 3 and
        /// amounts 20 and 30, plus goods A in unit 2 with quantity 1, give two entries: 5 at 50 and
        /// 1 at its own amount.
        /// </summary>
        private void MargeSameItem()
        {
            int intIndex;
            int intIndex2;
            string strGoodsID;
            string strUnitID;
            decimal decQty;
            decimal decAmount;
            try
            {
                mcolGoodsChoseMerge.Clear();
                for (intIndex=0;intIndex <mcolGoodsChose.Count ;intIndex++)
                {
                    strGoodsID = mcolGoodsChose[intIndex].GoodsID;
                    strUnitID = mcolGoodsChose[intIndex].UnitID;
                    if (ExistedGoodsOnMarge(strGoodsID, strUnitID) == false)
                    {
                        decQty = 0;
                        decAmount = 0;
                        for (intIndex2=0;intIndex2 <mcolGoodsChose.Count ;intIndex2++)
                        {
                            if (mcolGoodsChose[intIndex2].GoodsID.Equals(strGoodsID) && mcolGoodsChose[intIndex2].UnitID.Equals(strUnitID))
                            {
                                // Each quantity is rounded before it is added; amounts are summed
                                // as stored.
                                decQty = decQty + Math.Round(decimal.Parse(mcolGoodsChose[intIndex2].QTY), Var.gSysParas.QtyDecimalPlaces);
                                decAmount = decAmount + decimal.Parse(mcolGoodsChose[intIndex2].Amount);
                            }
                        }

                        GoodsChoseClass objSource = mcolGoodsChose[intIndex];
                        GoodsChoseClass objChose = new GoodsChoseClass();
                        objChose.DetailID = objSource.DetailID;
                        objChose.RowIDOfSODetail = objSource.RowIDOfSODetail;
                        objChose.SN = objSource.SN;
                        objChose.GoodsID = objSource.GoodsID;
                        objChose.SNAndGoodsID = objSource.SNAndGoodsID;
                        objChose.GoodsCode = objSource.GoodsCode;
                        objChose.GoodsName = objSource.GoodsName;
                        objChose.Model = objSource.Model;
                        objChose.Spec = objSource.Spec;
                        objChose.UnitID = objSource.UnitID;
                        objChose.UnitName = objSource.UnitName;
                        objChose.WarehouseID = objSource.WarehouseID;
                        objChose.WarehouseName = objSource.WarehouseName;
                        objChose.UnitPrice = objSource.UnitPrice;
                        objChose.DiscountRate = objSource.DiscountRate;
                        objChose.PriceAfterDiscount = objSource.PriceAfterDiscount;
                        objChose.Amount = decAmount.ToString();
                        objChose.Remark = objSource.Remark;

                        objChose.QTY = decQty.ToString();

                        mcolGoodsChoseMerge.Add(objChose);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Replaces the po_detail_merge rows of strPOID with the merged grid rows; orders not from
        /// SO skip this and report 1. Each insert joins the transaction and must affect a row,
        /// otherwise -1 is returned. On success the result is the count of the last insert; Save
        /// guarantees at least one grid row, so at least one insert runs.
        /// </summary>
        private int SavePODetailMerge(MySqlTransaction transaction, string strPOID)
        {
            int intIndex;
            int intFlag = -1;
            try
            {
                if (mblnIsFromSO == false)
                {
                    return 1;
                }

                string strSQL;                

                // The old merged rows are removed first, so a repeated save does not duplicate
                // them.
                strSQL = "delete from po_detail_merge where poid=" + strPOID + " and owner_id=" + Var.gstrOwnerID;
                if (MysqlClass.ExecuteSQL(strSQL) < 0)
                {
                    return -1;
                }

                MargeSameItem();
                
                string strQty;
                for (intIndex=0;intIndex <mcolGoodsChoseMerge.Count ;intIndex++)
                {
                    MySqlCommand objCmd = new MySqlCommand();
                    strSQL = "insert po_detail_merge(owner_id,poid,warehouse_id,goods_id,unit_id,qty,unit_price,amount,remark)value(@owner_id,@poid,@warehouse_id,@goods_id,@unit_id,@qty,@unit_price,@amount,@remark)";
                    objCmd.CommandText = strSQL;
                    objCmd.Connection = MysqlClass.Connection;
                    objCmd.Transaction = transaction;
                    objCmd.Parameters.Add("@owner_id", MySqlDbType.Int32);
                    objCmd.Parameters.Add("@poid", MySqlDbType.Int32);
                    objCmd.Parameters.Add("@warehouse_id", MySqlDbType.Int32);
                    objCmd.Parameters.Add("@goods_id", MySqlDbType.Int32);
                    objCmd.Parameters.Add("@unit_id", MySqlDbType.Int32);
                    objCmd.Parameters.Add("@qty", MySqlDbType.Decimal);
                    objCmd.Parameters.Add("@unit_price", MySqlDbType.Decimal);
                    objCmd.Parameters.Add("@amount", MySqlDbType.Decimal);
                    objCmd.Parameters.Add("@remark", MySqlDbType.VarChar);
                    objCmd.Parameters[0].Value = Var.gstrOwnerID;
                    objCmd.Parameters[1].Value = strPOID;
                    objCmd.Parameters[2].Value = mcolGoodsChoseMerge[intIndex].WarehouseID;
                    objCmd.Parameters[3].Value = mcolGoodsChoseMerge[intIndex].GoodsID;
                    objCmd.Parameters[4].Value = mcolGoodsChoseMerge[intIndex].UnitID;
                    // The quantity is stored as its absolute value, and unit_price receives the
                    // discounted price.
                    strQty = (Math.Abs(decimal.Parse(mcolGoodsChoseMerge[intIndex].QTY))).ToString();
                    objCmd.Parameters[5].Value = strQty;
                    objCmd.Parameters[6].Value = mcolGoodsChoseMerge[intIndex].PriceAfterDiscount;
                    objCmd.Parameters[7].Value = mcolGoodsChoseMerge[intIndex].Amount;
                    objCmd.Parameters[8].Value = mcolGoodsChoseMerge[intIndex].Remark;

                    intFlag = objCmd.ExecuteNonQuery();
                    if (intFlag <= 0)
                    {
                        return -1;
                    }
                }
            }
            catch (Exception ex)
            {
                intFlag = -1;
                MessageBox.Show(ex.Message);
            }

            return intFlag;
        }

        //SO 转单时，strVoucherNo 是必须的
        private int SavePODetail(MySqlTransaction transaction, string strSupplierID, String strVoucherNo=null)
        {
            // Writes the grid rows to po_detail. ADD and type 6 find the new poid by owner,
            // supplier and strVoucherNo, then insert every row. MODIFY first deletes removed rows,
            // then inserts rows marked IsNewAdded and updates the rest by DetailID. Returns the
            // last statement's result, or -1 at the first failure.
            int intIndex;
            int intFlag = -1;
            string strSQL;
            string strPOID = null;
            string strQty;
            bool blnNeedToInsertDetail=false;

            try
            {
                if (mintOPType == Mode.OPType.ADD || mintOPType == 6)
                {
                    strSQL = "select poid from po where owner_id= " + Var.gstrOwnerID + " and supplier_id=" + strSupplierID + " and voucher_no=" + PblFunction.SngQuote(strVoucherNo);
                    strPOID = MysqlClass.GetOneFieldValue(strSQL);
                    if (strPOID.Length <= 0)
                    {
                        MessageBox.Show(PblFunction.ReadTextFromLanguage("30220"));
                        return intFlag;
                    }
                }
                else if (mintOPType == Mode.OPType.MODIFY)
                {
                    strPOID = mstrPOID;
                    //删除po_detail的记录 
                    for (intIndex = 0; intIndex < mcolGoodsRemove.Count; intIndex++)
                    {
                        // A removed row without DetailID was never saved, so there is nothing to
                        // delete for it.
                        if (mcolGoodsRemove[intIndex].DetailID != null)
                        {
                            strSQL = "delete from po_detail where row_id=" + mcolGoodsRemove[intIndex].DetailID;
                            intFlag = MysqlClass.ExecuteSQL(strSQL);
                            if (intFlag == -1)
                            {
                                return intFlag;
                            }
                        }
                    }

                    //列表中移除的商品如果是 SO 转过来的，将更新其 po_detail 表中此商品数量
                    if (mblnIsFromSO && mcolGoodsRemove.Count > 0)
                    {
                        intFlag = PurchaseAdviserClass.UpdatePurchaedQtyForSO(mcolGoodsRemove);
                        if (intFlag < 0)
                        {
                            return intFlag;
                        }
                    }
                }

                for (intIndex = 0; intIndex < mcolGoodsChose.Count; intIndex++)
                {
                    MySqlCommand objCmd = new MySqlCommand();

                    if (mintOPType == Mode.OPType.ADD || mintOPType == 6)
                    {
                        blnNeedToInsertDetail = true;
                    }
                    else if (mintOPType == Mode.OPType.MODIFY)
                    {
                        if (mcolGoodsChose[intIndex].IsNewAdded)
                        {
                            //新增的商品
                            blnNeedToInsertDetail = true;
                        }
                        else
                        {
                            //已有的商品
                            blnNeedToInsertDetail = false;
                        }
                    }

                    if (blnNeedToInsertDetail)
                    {
                        strSQL = "insert po_detail(owner_id,poid,warehouse_id,goods_id,unit_id,qty,unit_price,amount,remark,row_id_of_so_detail)value(@owner_id,@poid,@warehouse_id,@goods_id,@unit_id,@qty,@unit_price,@amount,@remark,@row_id_of_so_detail)";
                        objCmd.CommandText = strSQL;
                        objCmd.Connection = MysqlClass.Connection;
                        objCmd.Transaction = transaction;
                        objCmd.Parameters.Add("@owner_id", MySqlDbType.Int32);
                        objCmd.Parameters.Add("@poid", MySqlDbType.Int32);
                        objCmd.Parameters.Add("@warehouse_id", MySqlDbType.Int32);
                        objCmd.Parameters.Add("@goods_id", MySqlDbType.Int32);
                        objCmd.Parameters.Add("@unit_id", MySqlDbType.Int32);
                        objCmd.Parameters.Add("@qty", MySqlDbType.Decimal);
                        objCmd.Parameters.Add("@unit_price", MySqlDbType.Decimal);
                        objCmd.Parameters.Add("@amount", MySqlDbType.Decimal);
                        objCmd.Parameters.Add("@remark", MySqlDbType.VarChar);
                        objCmd.Parameters.Add("@row_id_of_so_detail", MySqlDbType.VarChar);
                        objCmd.Parameters[0].Value = Var.gstrOwnerID;
                        objCmd.Parameters[1].Value = strPOID;
                        objCmd.Parameters[2].Value = mcolGoodsChose[intIndex].WarehouseID;
                        objCmd.Parameters[3].Value = mcolGoodsChose[intIndex].GoodsID;
                        objCmd.Parameters[4].Value = mcolGoodsChose[intIndex].UnitID;
                        // The quantity is stored as its absolute value, and unit_price receives
                        // PriceAfterDiscount, which is why LoadDetail reloads rows at rate 100.00.
                        strQty = (Math.Abs(decimal.Parse(mcolGoodsChose[intIndex].QTY))).ToString();
                        objCmd.Parameters[5].Value = strQty;
                        objCmd.Parameters[6].Value = mcolGoodsChose[intIndex].PriceAfterDiscount;
                        objCmd.Parameters[7].Value = mcolGoodsChose[intIndex].Amount;
                        objCmd.Parameters[8].Value = mcolGoodsChose[intIndex].Remark;
                        objCmd.Parameters[9].Value = mcolGoodsChose[intIndex].RowIDOfSODetail;
                        intFlag = objCmd.ExecuteNonQuery();
                        // An insert that affects no row aborts the whole detail save with -1.
                        if (intFlag <= 0)
                        {
                            return -1;
                        }
                    }
                    else
                    {
                        strSQL = "update po_detail set warehouse_id=@warehouse_id,goods_id=@goods_id,unit_id=@unit_id,qty=@qty,unit_price=@unit_price,amount=@amount,remark=@remark where row_id = @row_id";
                        objCmd.CommandText = strSQL;
                        objCmd.Connection = MysqlClass.Connection;
                        objCmd.Transaction = transaction;
                        objCmd.Parameters.Add("@warehouse_id", MySqlDbType.Int32);
                        objCmd.Parameters.Add("@goods_id", MySqlDbType.Int32);
                        objCmd.Parameters.Add("@unit_id", MySqlDbType.Int32);
                        objCmd.Parameters.Add("@qty", MySqlDbType.Decimal);
                        objCmd.Parameters.Add("@unit_price", MySqlDbType.Decimal);
                        objCmd.Parameters.Add("@amount", MySqlDbType.Decimal);
                        objCmd.Parameters.Add("@remark", MySqlDbType.VarChar);
                        objCmd.Parameters.Add("@row_id", MySqlDbType.Int32);
                        objCmd.Parameters[0].Value = mcolGoodsChose[intIndex].WarehouseID;
                        objCmd.Parameters[1].Value = mcolGoodsChose[intIndex].GoodsID;
                        objCmd.Parameters[2].Value = mcolGoodsChose[intIndex].UnitID;
                        strQty = (Math.Abs(decimal.Parse(mcolGoodsChose[intIndex].QTY))).ToString();
                        objCmd.Parameters[3].Value = strQty;
                        objCmd.Parameters[4].Value = mcolGoodsChose[intIndex].PriceAfterDiscount;
                        objCmd.Parameters[5].Value = mcolGoodsChose[intIndex].Amount;
                        objCmd.Parameters[6].Value = mcolGoodsChose[intIndex].Remark;
                        objCmd.Parameters[7].Value = mcolGoodsChose[intIndex].DetailID;

                        intFlag = objCmd.ExecuteNonQuery();
                        // Only -1 counts as failure here, so an update that reports 0 affected
                        // rows still lets the loop continue.
                        if (intFlag == -1)
                        {
                            return -1;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                intFlag = -1;
                MessageBox.Show(ex.Message);
            }

            return intFlag;
        }

        /// <summary>
        /// Keeps one money_io row per order for its deposit. A zero deposit removes any existing
        /// row, and a nonzero deposit updates the existing row or inserts one. The amount column is
        /// always 0.
        /// </summary>
        private int SavePODeposit(MySqlTransaction transaction, string strPOID, string strSupplierID, string strVoucherDate, string strVoucherNo, string strDeposit, string strSAID)
        {
            int intFlag = -1;
            string strSQL = null;
            decimal decDue;
            bool blnExisted;
            bool blnNeedToAdd = false;

            try
            {
                if (decimal.Parse(strDeposit) == 0)
                {
                    decDue = 0;
                    blnNeedToAdd = true;
                }
                else
                {
                    // paid and due_added both receive the negated deposit; for example, a deposit
                    // of 500 is written as -500.
                    decDue = -decimal.Parse(strDeposit);
                }

                // Every money_io statement in this method filters or writes voucher_type_id 22, so
                // lookup, update and insert all address the same rows.
                strSQL = "select row_id from money_io  where voucher_id= " + strPOID + " and voucher_type_id = " + "22" + " and owner_id=" + Var.gstrOwnerID;
                blnExisted = MysqlClass.ExistedData(strSQL);

                if (blnNeedToAdd)
                {
                    if (blnExisted)
                    {
                        strSQL = "delete from money_io  where voucher_id= " + strPOID + " and voucher_type_id = " + "22" + " and owner_id=" + Var.gstrOwnerID;
                        intFlag = MysqlClass.ExecuteSQL(strSQL);
                    }
                    else
                    {
                        intFlag = 1;
                    }

                    intFlag = MysqlClass.ExecuteSQL(strSQL);
                }
                else
                {
                    MySqlCommand objCmd = new MySqlCommand();
                    objCmd.Connection = MysqlClass.Connection;
                    objCmd.Transaction = transaction;

                    if (blnExisted)
                    {
                        // An update records who modified the row and when; an insert records the
                        // creator instead.
                        strSQL = "update money_io set paid=@paid,due_added=@due_added,amount=0,settlement_account_id=@settlement_account_id,customer_supplier_id=@customer_supplier_id,voucher_date=@voucher_date,modified_by=@modified_by,brief=@brief,modified_datetime=@modified_datetime where voucher_id=@voucher_id and voucher_type_id = 22 and owner_id=@owner_id";
                        objCmd.Parameters.Add("@modified_by", MySqlDbType.Int32).Value = Var.gUser.UserID;
                        objCmd.Parameters.Add("@modified_datetime", MySqlDbType.VarChar).Value = PblFunction.FormatDateTime(DateTime.Now);
                    }
                    else
                    {
                        strSQL = "insert into money_io(owner_id,customer_supplier_id,voucher_type_id,voucher_id,voucher_date,amount,paid,settlement_account_id,due_added,brief,created_by) values(@owner_id,@customer_supplier_id,22,@voucher_id,@voucher_date,0,@paid,@settlement_account_id,@due_added,@brief,@created_by)";
                        objCmd.Parameters.Add("@created_by", MySqlDbType.Int32).Value = Var.gUser.UserID;
                    }

                    objCmd.Parameters.Add("@owner_id", MySqlDbType.Int32).Value = Var.gstrOwnerID;
                    objCmd.Parameters.Add("@customer_supplier_id", MySqlDbType.Int32).Value = strSupplierID;
                    objCmd.Parameters.Add("@voucher_id", MySqlDbType.Int32).Value = strPOID;
                    objCmd.Parameters.Add("@voucher_date", MySqlDbType.VarChar).Value = strVoucherDate;
                    objCmd.Parameters.Add("@paid", MySqlDbType.Decimal).Value = decDue;
                    objCmd.Parameters.Add("@settlement_account_id", MySqlDbType.Int32).Value = strSAID;
                    objCmd.Parameters.Add("@due_added", MySqlDbType.Decimal).Value = decDue;
                    objCmd.Parameters.Add("@brief", MySqlDbType.VarChar).Value = "支付采购订单定金";

                    objCmd.CommandText = strSQL;
                    intFlag = objCmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                intFlag = -1;
                MessageBox.Show(ex.Message);
            }

            return intFlag;
        }

        /// <summary>
        /// On Enter, looks the keyword up first as a barcode, then as a goods code, for the current
        /// owner. A hit is added straight to the grid and the box is cleared for the next scan; a
        /// miss opens the selection window with the keyword.
        /// </summary>
        private void txtKeywords_KeyDown(object sender, KeyEventArgs e)
        {
            string strGoodsID;
            string strKeywords;
            bool blnFound = false;

            try
            {
                if (e.Key == Key.Return)
                {
                    strKeywords = txtKeywords.Text.Trim();
                    if (strKeywords.Length <= 0)
                    {
                        return;
                    }

                    strGoodsID = MysqlClass.GetOneFieldValue("select goods_id from goods where barcode=" + PblFunction.SngQuote(strKeywords) + " and owner_id=" + Var.gstrOwnerID);

                    // A null result means no match, and the goods code lookup runs only when the
                    // barcode lookup found nothing.
                    if (strGoodsID != null)
                    {
                        blnFound = true;
                    }
                    else
                    {
                        strGoodsID = MysqlClass.GetOneFieldValue("select goods_id from goods where goods_code=" + PblFunction.SngQuote(strKeywords) + " and owner_id=" + Var.gstrOwnerID);
                        if (strGoodsID != null)
                        {
                            blnFound = true;
                        }
                    }

                    if (blnFound)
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
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Builds a fingerprint of the editable state and hashes it with EncryptClass.GetMd5. It
        /// concatenates, with no separators, supplier, buyer, both dates, totals, deposit, the
        /// account when its picker is visible, description and, for each row, warehouse, unit,
        /// quantity, prices, amount and remark.
        /// </summary>
        private string GetFlagForNeedSave()
        {
            string strFlag = null;
            string strTemp = "";
            try
            {
                if (cboSupplier.SelectedValue != null)
                {
                    strTemp = cboSupplier.SelectedValue.ToString();
                }

                if (cboBuyer.SelectedValue != null)
                {
                    strTemp = strTemp + cboBuyer.SelectedValue.ToString();
                }

                if (dateShip.SelectedDate.HasValue)
                {
                    strTemp = strTemp + PblFunction.FormatDate(dateShip.SelectedDate.Value);
                }

                if (dateVoucher.SelectedDate.HasValue)
                {
                    strTemp = strTemp + PblFunction.FormatDate(dateVoucher.SelectedDate.Value);
                }

                strTemp = strTemp + txtTotalQty.Text.ToString().Trim();
                strTemp = strTemp + txtTotalAmount.Text.ToString().Trim();
                strTemp = strTemp + txtTotalAmountAfterDiscount.Text.ToString().Trim();
                strTemp = strTemp + txtDeposit.Text.ToString().Trim();

                // The account counts only while its picker is visible, so a selection in a hidden
                // picker does not mark the form as changed.
                if (cboSettlementAccount.Visibility == System.Windows.Visibility.Visible)
                {
                    if (cboSettlementAccount.SelectedValue != null)
                    {
                        strTemp = strTemp + cboSettlementAccount.SelectedValue.ToString();
                    }
                }
                
                strTemp = strTemp + txtDesc.Text.ToString().Trim();
                for (int intIndex = 0; intIndex < mcolGoodsChose.Count; intIndex++)
                {
                    if (mcolGoodsChose[intIndex].WarehouseID != null)
                    {
                        strTemp = strTemp + mcolGoodsChose[intIndex].WarehouseID;
                    }

                    if (mcolGoodsChose[intIndex].UnitID != null)
                    {
                        strTemp = strTemp + mcolGoodsChose[intIndex].UnitID;
                    }

                    if (mcolGoodsChose[intIndex].QTY != null)
                    {
                        strTemp = strTemp + mcolGoodsChose[intIndex].QTY;
                    }

                    if (mcolGoodsChose[intIndex].UnitPrice != null)
                    {
                        strTemp = strTemp + mcolGoodsChose[intIndex].UnitPrice;
                    }
                    
                    if (mcolGoodsChose[intIndex].PriceAfterDiscount != null)
                    {
                        strTemp = strTemp + mcolGoodsChose[intIndex].PriceAfterDiscount;
                    }

                    if (mcolGoodsChose[intIndex].Amount != null)
                    {
                        strTemp = strTemp + mcolGoodsChose[intIndex].Amount;
                    }

                    if (mcolGoodsChose[intIndex].Remark != null)
                    {
                        strTemp = strTemp + mcolGoodsChose[intIndex].Remark;
                    }
                }

                strFlag = EncryptClass.GetMd5(strTemp, 32);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return strFlag;
        }

        /// <summary>
        /// Compares a fresh fingerprint with the snapshot from the last load or save; true means
        /// the form differs and should be saved first.
        /// </summary>
        private bool NeedSave()
        {
            bool blnFlag = false;

            try
            {
                mstrNewFlagForNeedSave = GetFlagForNeedSave();

                if (mstrNewFlagForNeedSave.Equals(mstrOldFlagForNeedSave))
                {
                    blnFlag = false;
                }
                else
                {
                    blnFlag = true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return blnFlag;
        }

        /// <summary>
        /// Reads the stored voucher number of a saved order; HandlePrint uses it after a silent
        /// insert.
        /// </summary>
        private string GetVoucherNo(string strPOID)
        {
            string strVoucherNo=null;
            try
            {
                strVoucherNo = MysqlClass.GetOneFieldValue("select voucher_no from po where poid=" + strPOID);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return strVoucherNo;
        }

        //printType={1打印;2预览,3导出}
        private void HandlePrint(int intPrintType)
        {
            // Runs one of the three print types named above. For ADD and type 6 the form is saved
            // first without a success message and the new poid is fetched. For MODIFY, users who
            // may edit are asked to save pending changes. The buttons stay disabled and the wait
            // cursor is set for the whole run, and both are restored in finally.
            bool blnNeedForSetting = false;
            bool blnIfMerge;
            string strVoucherNo = null;
            string strDestFile = null;
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                btnPrint.IsEnabled = false;
                btnPreview.IsEnabled = false;
                btnExport.IsEnabled = false;

                if (mintOPType == Mode.OPType.ADD || mintOPType == 6)
                {
                    // Users without PoAdd or admin cannot print an unsaved order, and the method
                    // returns without a message.
                    if (Var.gUser.PoAdd != 1 && Var.gUser.IsAdmin != 1)
                    {                        
                        return;
                    }

                    // Save(false, false) suppresses the success message and keeps the wait cursor;
                    // this method clears the cursor in finally.
                    if (false == Save(false, false))
                    {
                        return;
                    }
                    // After an ADD save the grid is cleared, so the order to print is found again
                    // in the database through GetIDAfterAdd.
                    mstrPOID = GetIDAfterAdd();
                    if (mstrPOID == null)
                    {
                        MessageBox.Show(PblFunction.ReadTextFromLanguage("30220"));
                        return;
                    }
                    strVoucherNo = GetVoucherNo(mstrPOID);
                }
                else if (mintOPType == Mode.OPType.MODIFY)
                {
                    if (Var.gUser.PoEdit == 1 || Var.gUser.IsAdmin == 1)
                    {
                        // If the user declines the prompt, the order is printed as last saved,
                        // without the unsaved edits.
                        if (NeedSave() == true)
                        {
                            if (MessageBox.Show(PblFunction.ReadTextFromLanguage("30215"), PblFunction.ReadTextFromLanguage("30021"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                            {
                                if (false == Save(false, false))
                                {                                
                                    return;
                                }
                            }
                        }
                    }

                    strVoucherNo = txtVoucherNo.Text.Trim();
                }

                string strPrinterName;

                switch (intPrintType)
                {
                    // Printing needs a configured printer that still exists; otherwise
                    // blnNeedForSetting opens the printer settings in finally.
                    case 1:
                        //打印
                        strPrinterName = Var.giniLocalConfig.ReadString("active_printer", "po", "");
                        if (strPrinterName.Length <= 0)
                        {
                            blnNeedForSetting = true;
                            MessageBox.Show(PblFunction.ReadTextFromLanguage("30030"));
                            return;
                        }
                        if (PrinterClass.ExistedPrinterName(strPrinterName) == false)
                        {
                            blnNeedForSetting = true;
                            MessageBox.Show(PblFunction.ReadTextFromLanguage("30031"));
                            return;
                        }
                        break;
                    // Export first copies the template to the chosen file; a cancelled dialog or a
                    // failed copy ends the run.
                    case 3:
                        //导出
                        strDestFile = ExportExcel(strVoucherNo);
                        if (strDestFile == null)
                        {                            
                            return;
                        }
                        break;
                }

                if (chkMergeSameItem.IsChecked == true)
                {
                    blnIfMerge = true;
                }
                else
                {
                    blnIfMerge = false;
                }

                // PrintPO receives only the order id, the print type, the merge choice and the
                // export path, not the grid rows, so it works from the saved order.
                ExcelHelper.PrintPO(mstrPOID, intPrintType, blnIfMerge, strDestFile);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                btnPrint.IsEnabled = true;
                btnPreview.IsEnabled = true;

                btnExport.IsEnabled = true;
                Mouse.OverrideCursor = null;

                if (blnNeedForSetting)
                {
                    // The settings button click is raised at the very end of finally, after the
                    // buttons and the cursor have been restored.
                    btnPrint.Dispatcher.Invoke(new Action(delegate
                    {
                        btnPrinterSettings.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                    }), null);
                }
            }
        }

        /// <summary>
        /// Asks for a destination file and makes sure the template exists under Local, copying it
        /// from Resources\Template when missing. It then copies the template to the destination.
        /// Returns the destination path, or null when the dialog is cancelled, no template is found
        /// or a copy fails.
        /// </summary>
        private string ExportExcel(string strVoucherNo)
        {
            string strDestFile = null;
            string strSrcFilePath=null;
            string strSrcFilePath2 = null;
            string strTemplateFile = null;
            bool blnCopyed = false;

            try
            {
                strTemplateFile = "purchase_order.xlsx";

                // The suggested file name is a localized prefix, the voucher number, a dash and
                // the current time string.
                string strDefaultFileName = PblFunction.ReadTextFromLanguage("20504") + strVoucherNo + "-" + PblFunction.GetCurTimeStr(false) + ".xlsx";
                Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
                dlg.Title = PblFunction.ReadTextFromLanguage("10002");
                dlg.FileName = strDefaultFileName;
                dlg.DefaultExt = ".xlsx";
                dlg.Filter = "Excel|*.xlsx";
                if (dlg.ShowDialog() == true)
                {
                    strDestFile = dlg.FileName.ToString();
                }
                else
                {
                    return null;
                }

                strSrcFilePath = AppDomain.CurrentDomain.BaseDirectory.ToString() + @"Local\" + ExcelHelper.GetPrintTemplateFolderName() + @"\" + strTemplateFile;
                if (!File.Exists(strSrcFilePath))
                {
                    strSrcFilePath2 = AppDomain.CurrentDomain.BaseDirectory.ToString() + @"Resources\Template\" + ExcelHelper.GetPrintTemplateFolderName() + @"\" + strTemplateFile;
                    if (!File.Exists(strSrcFilePath2))
                    {
                        MessageBox.Show(PblFunction.ReadTextFromLanguage("30104") + "\n" + strTemplateFile);
                        return null;
                    }
                    else
                    {
                        // The bundled template is copied into Local, so later exports find it
                        // there directly.
                        File.Copy(strSrcFilePath2, strSrcFilePath, true);
                    }  
                }

                File.Copy(strSrcFilePath, strDestFile, true);
            
                blnCopyed = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (blnCopyed == false)
                {
                    strDestFile = null;
                }
            }

            return strDestFile;
        }

        private void btnPreview_Click(object sender, RoutedEventArgs e)
        {
            HandlePrint(2);
        }

        /// <summary>
        /// Accepts an input chunk only if it is digits with at most one dot, and rejects a dot when
        /// the box already contains one. For example, "5" and "." are accepted, "a" is rejected,
        /// and a second "." is rejected.
        /// </summary>
        private void textBoxAllow2DP_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            //满足下列情况才能输入
            //(1)能匹配任意位数的小数、任意个整数
            //(2)下列情况没有进入，(小数点前一位)或者(输入小数点后，在从未输入“.”的情况下输入“.”),这两个if是拒绝输入的条件
            Regex re = new Regex("^[.][0-9]+$|^[0-9]*[.]{0,1}[0-9]*$");
            if (re.IsMatch(e.Text))
            {
                if (e.Text == "." && ((TextBox)sender).Text.Contains(e.Text))
                {
                    e.Handled = true;
                }
                else
                {
                    e.Handled = false;
                }
            }
            else
            {
                e.Handled = true;
            }
        }

        private void txtQTY_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                mblnGotFocusQty = false;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void txtAmount_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                mblnGotFocusAmount = false;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                //状态={1打印,2预览,3导出}
                HandlePrint(1);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Puts 0 back when the box is left empty, so later parsing never sees empty text.
        /// </summary>
        private void txtThisPayment_LostFocus(object sender, RoutedEventArgs e)
        {
            if ((sender as TextBox).Text.Trim().Length <= 0)
            {
                (sender as TextBox).Text = "0";
            }
        }

        private void txtQTY_GotFocus(object sender, RoutedEventArgs e)
        {
            mblnGotFocusQty = true;
        }

        private void txtUnitPrice_KeyDown(object sender, KeyEventArgs e)
        {
            // Each of these KeyDown handlers passes the key to PblFunction.AllowTextBoxDecimal
            // with its field's decimal places. Prices, amounts and quantities use the system
            // settings, and discount rates use 2.
            e.Handled = PblFunction.AllowTextBoxDecimal(sender, e, Var.gSysParas.PriceDecimalPlaces);
        }

        private void txtDiscountRate_KeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = PblFunction.AllowTextBoxDecimal(sender, e, 2);
        }

        private void txtUnitPriceAfterDiscount_KeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = PblFunction.AllowTextBoxDecimal(sender, e, Var.gSysParas.PriceDecimalPlaces);
        }

        private void txtAmount_KeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = PblFunction.AllowTextBoxDecimal(sender, e, Var.gSysParas.AmountDecimalPlaces);
        }

        private void txtTotalAmountAfterDiscount_KeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = PblFunction.AllowTextBoxDecimal(sender, e, Var.gSysParas.AmountDecimalPlaces);
        }

        private void txtDiscountRateWhole_KeyDown(object sender, KeyEventArgs e)
        {

            e.Handled = PblFunction.AllowTextBoxDecimal(sender, e, 2);
        }

        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            MainWindow wnd = (MainWindow)(MainWindow.GetWindow(this));
            wnd.OpenTab(sender, e, 102, -1);
        }

        private void btnPrinterSettings_Click(object sender, RoutedEventArgs e)
        {
            Settings.PrinterSetupWindow wndSetting = new Settings.PrinterSetupWindow();
            wndSetting.Owner = MainWindow.GetWindow(this);
            wndSetting.ReceiverData(10);
            wndSetting.ShowDialog();
        }

        private void cboBuyer_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        private void txtQTY_KeyDown(object sender, KeyEventArgs e)
        {

            e.Handled = PblFunction.AllowTextBoxDecimal(sender, e, Var.gSysParas.QtyDecimalPlaces);
        }

        private void txtAmount_GotFocus(object sender, RoutedEventArgs e)
        {
            mblnGotFocusAmount = true;
        }

        /// <summary>
        /// When the discounted price is typed, recomputes that row's Amount as quantity times price
        /// and refreshes the totals. For example, quantity 4 at 2.50 gives 10.00. UnitPrice and the
        /// discount rate are left as they were.
        /// </summary>
        private void txtUnitPriceAfterDiscount_TextChanged(object sender, TextChangedEventArgs e)
        {
            int intIndex;
            string strSN;
            string strAmount;
            decimal decPriceAfterDiscount=0;
            decimal decQTY;

            try
            {
                if (mblnGotFocusDisPrice == false)
                {
                    return;
                }

                TextBox objTB = (sender as TextBox);
                strAmount = objTB.Text.Trim().ToString();
                if (strAmount.Length <= 0)
                {
                    return;
                }

                // The typed price is not rounded; only the resulting amount is.
                decPriceAfterDiscount = decimal.Parse(strAmount);

                strSN = objTB.Tag.ToString();

                for (intIndex = 0; intIndex < mcolGoodsChose.Count; intIndex++)
                {
                    if (mcolGoodsChose[intIndex].SN.Equals(strSN))
                    {
                        decQTY = decimal.Parse(mcolGoodsChose[intIndex].QTY);
                        mcolGoodsChose[intIndex].Amount = Math.Round(decQTY * decPriceAfterDiscount, Var.gSysParas.AmountDecimalPlaces).ToString();                        
                        break;
                    }
                }

                UpdateTotalQtyAmount();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void txtUnitPriceAfterDiscount_LostFocus(object sender, RoutedEventArgs e)
        {
            mblnGotFocusDisPrice = false;
        }

        private void txtTotalAmountAfterDiscount_GotFocus(object sender, RoutedEventArgs e)
        {
            mblnGotFocusTotalDisAmount = true;
        }

        private void txtTotalAmountAfterDiscount_LostFocus(object sender, RoutedEventArgs e)
        {
            mblnGotFocusTotalDisAmount = false;
        }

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

        /// <summary>
        /// When the discounted total is typed, back-computes the whole-order rate. For example,
        /// 150.00 typed against a total of 200.00 gives 75.00. Zero or negative input, or a total
        /// that is not positive, leaves the rate unchanged.
        /// </summary>
        private void txtTotalAmountAfterDiscount_TextChanged(object sender, TextChangedEventArgs e)
        {
            decimal decTotalAmount;
            decimal decTotalAmountAfterDiscount;

            try
            {
                if (mblnGotFocusTotalDisAmount == false)
                {
                    return;
                }

                TextBox objTB = (sender as TextBox);
                string strTotalAmountAfterDis = objTB.Text.Trim().ToString();
                if (strTotalAmountAfterDis.Length <= 0)
                {
                    return;
                }

                decTotalAmountAfterDiscount = Math.Round(decimal.Parse(strTotalAmountAfterDis), Var.gSysParas.AmountDecimalPlaces);
                if (decTotalAmountAfterDiscount <= 0)
                {
                    return;
                }

                if (txtDiscountRateWhole == null)
                {
                    return;
                }

                decTotalAmount = Math.Round(decimal.Parse(txtTotalAmount.Text), Var.gSysParas.AmountDecimalPlaces);
                if (decTotalAmount > 0)
                {
                    // The rate box's own TextChanged handler does nothing here, because its focus
                    // flag is off while this box has focus.
                    txtDiscountRateWhole.Text = Math.Round(decTotalAmountAfterDiscount / decTotalAmount * 100, 2).ToString();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void txtDiscountRateWhole_LostFocus(object sender, RoutedEventArgs e)
        {
            mblnGotFocusRateForWhole = false;
        }

        /// <summary>
        /// Not gated by a focus flag, so loading or clearing the deposit also updates the account
        /// picker.
        /// </summary>
        private void txtDeposit_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                UpdateDispositRate();
                
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void txtUnitPriceAfterDiscount_GotFocus(object sender, RoutedEventArgs e)
        {
            mblnGotFocusDisPrice = true;
        }

        /// <summary>
        /// Shows the settlement account label and picker while the deposit is a nonzero number, and
        /// collapses them otherwise. This is why Save asks for an account only when a deposit is
        /// entered. The null check covers the handler running before the picker field is assigned.
        /// </summary>
        private void UpdateDispositRate()
        {
            try
            {
                if (cboSettlementAccount == null)
                {
                    return;
                }

                string strDeposit = txtDeposit.Text.Trim().ToString();
                if (strDeposit.Length > 0 && decimal.Parse(strDeposit) != 0)
                {
                    txtSA.Visibility = System.Windows.Visibility.Visible;
                    cboSettlementAccount.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    txtSA.Visibility = System.Windows.Visibility.Collapsed;
                    cboSettlementAccount.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void txtVoucherNo_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Clicking the voucher number copies it and shows the shared small tooltip, which
            // MouseLeave closes.
            SysFunction.CopyAndShowTooltip(txtVoucherNo.Text);
        }

        private void txtVoucherNo_MouseLeave(object sender, MouseEventArgs e)
        {
            Var.SmallTooltip.IsOpen = false;
        }

        private void chkMergeSameItem_Checked(object sender, RoutedEventArgs e)
        {
            // Stores the merge choice per user in the local config, under the key ReceiveData
            // reads.
            Var.giniLocalConfig.WriteInt("marge_output_po", Var.gUser.UserID.ToString(), 1);
        }

        private void chkMergeSameItem_Unchecked(object sender, RoutedEventArgs e)
        {
            Var.giniLocalConfig.WriteInt("marge_output_po", Var.gUser.UserID.ToString(), 0);
        }

        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            //状态={1打印,2预览,3导出}
            try
            {
                // Export runs only when ExcelHelper.HasInstalledMsOffice reports true.
                if (!ExcelHelper.HasInstalledMsOffice())
                {
                    return;
                }

                HandlePrint(3);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Filters suppliers as the user types, keeping names that contain the text as typed, in
        /// lower case or in upper case. So "abc" finds "xabcx" and "ABC Co" but not "Abc Co".
        /// Clearing the text restores the full list, but only when the shown count differs, which
        /// avoids a rebind on every key.
        /// </summary>
        private void cboSupplier_KeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                string strKeywords = cboSupplier.Text.Trim();
                if (strKeywords == null || strKeywords.Length <= 0)
                {
                    if (cboSupplier.Items.Count != mcolSuppliers.Count)
                    {
                        cboSupplier.ItemsSource = null;
                        cboSupplier.ItemsSource = mcolSuppliers;
                    }
                }
                else
                {
                    ObservableCollection<SupplierClass> colResult = new ObservableCollection<SupplierClass>();
                    foreach (SupplierClass objSupplier in mcolSuppliers)
                    {
                        if (objSupplier != null && objSupplier.supplier_name != null)
                        {
                            if (objSupplier.supplier_name.Contains(strKeywords) || objSupplier.supplier_name.Contains(strKeywords.ToLower()) || objSupplier.supplier_name.Contains(strKeywords.ToUpper()))
                            {
                                colResult.Add(objSupplier);
                            }
                        }
                    }

                    cboSupplier.ItemsSource = null;
                    cboSupplier.ItemsSource = colResult;
                    // The selection is cleared and the drop-down opened, so the filtered list
                    // shows while the user types.
                    cboSupplier.SelectedIndex = -1;
                    cboSupplier.IsDropDownOpen = true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Reloads suppliers each time the control is loaded while Var.NeedRefreshSupplier_PO is
        /// set.
        /// </summary>
        private void uc_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (Var.NeedRefreshSupplier_PO)
                {
                    LoadSuppliers();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void txtDeposit_KeyDown(object sender, KeyEventArgs e)
        {            
            e.Handled = PblFunction.AllowTextBoxDecimal(sender, e, Var.gSysParas.AmountDecimalPlaces);
        }

        /// <summary>
        /// When the whole-order rate is typed, recomputes the discounted total from the current
        /// total; for example, rate 85 on 200.00 gives 170.00.
        /// </summary>
        private void txtDiscountRateWhole_TextChanged(object sender, TextChangedEventArgs e)
        {
            decimal decRate;
            decimal decTotalAmount;
            string strDiscountRateWhole;
            decimal decDiscountRateWhole;
            try
            {
                if (mblnGotFocusRateForWhole == false)
                {
                    return;
                }

                strDiscountRateWhole = txtDiscountRateWhole.Text.Trim().ToString();
                if (strDiscountRateWhole.Length <= 0)
                {
                    return;
                }

                decDiscountRateWhole= decimal.Parse(strDiscountRateWhole);
                decRate = decDiscountRateWhole / 100;
                decTotalAmount = decimal.Parse(txtTotalAmount.Text);
                txtTotalAmountAfterDiscount.Text = Math.Round(decTotalAmount * decRate, Var.gSysParas.AmountDecimalPlaces).ToString();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        //其他模块调用更新PO状态
        public static bool UpdatePOStatus(MySqlTransaction transaction,string strPOID)
        {
            // Recomputes an order's status_id from its po_detail rows. It sets 0 when nothing has
            // been received, 3 when every row's rec_qty reaches its qty, and 1 otherwise. For
            // example, rows of qty 10 and 5 with 10 and 2 received give 1, and receiving 5 on the
            // second row gives 3. Returns true once the update has run.
            string strQty;
            string strRecQty;
            MySqlDataReader dataReader = null;
            bool blnFlag = false;
            int intStatusID = 0;
            int intItemCount = 0;
            int intRecCount = 0;
            decimal decTotalRecQTY = 0;

            try
            {
                dataReader = new MySqlCommand("SELECT * FROM po_detail  where  poid = " + strPOID + " order by row_id ", MysqlClass.Connection).ExecuteReader();
                intItemCount = 0;
                intRecCount = 0;
                while (dataReader.Read())
                {
                    intItemCount++;
                    strQty = dataReader["qty"].ToString();
                    strRecQty = dataReader["rec_qty"].ToString();
                    // Received quantities are rounded before summing, while the per-row comparison
                    // uses the unrounded values.
                    decTotalRecQTY = decTotalRecQTY + Math.Round(decimal.Parse(strRecQty), Var.gSysParas.QtyDecimalPlaces);
                    if (decimal.Parse(strRecQty) >= decimal.Parse(strQty))
                    {
                        intRecCount++;
                    }
                }
                if (dataReader != null)
                {
                    if (!dataReader.IsClosed)
                    {
                        dataReader.Close();
                    }
                    dataReader = null;
                }

                // A zero received total is checked before the per-row count, so an order with no
                // rows also gets 0.
                if (decTotalRecQTY <= 0)
                {
                    intStatusID = 0;
                }
                else if (intRecCount >= intItemCount)
                {
                    intStatusID = 3;
                }
                else
                {
                    intStatusID = 1;
                }

                if (MysqlClass.ExecuteSQL("Update po set  status_id=" + intStatusID.ToString() + " where poid=" + strPOID) < 0)
                {
                    return blnFlag;
                }

                blnFlag = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (dataReader != null)
                {
                    if (!dataReader.IsClosed)
                    {
                        dataReader.Close();
                    }
                    dataReader = null;
                }
            }

            return blnFlag;
        }

        /// <summary>
        /// Validates the form, then within one transaction saves the header, details, merged rows
        /// for orders from SO, deposit, status and SO purchased quantities. It then commits or
        /// rolls back and resets the form by operation type. The two flags let HandlePrint save
        /// silently and keep the wait cursor. Returns true only after a commit.
        /// </summary>
        private bool Save(bool blnShowMsgOfSuccess=true, bool blnSetCursorToBeNull = true)
        {
            string strPOID = null;
            string strSupplierID;
            string strVoucherDate;
            string strShipDate;
            string strBuyerID;
            string strDesc = null;
            string strVoucherNo="";
            string strDeposit = "0";
            string strSET="-1";
            MySqlTransaction transaction = null;
            bool blnHaveData = false;
            bool blnSuccessful = false;
            bool blnResult = false;

            try
            {
                // Stops before any other check when SysFunction.IsOverRestrictedQtyOfVoucher
                // reports true for po.
                if (SysFunction.IsOverRestrictedQtyOfVoucher("po"))
                {
                    return false;
                }

                if (cboSupplier.SelectedValue == null)
                {
                    MessageBox.Show(PblFunction.ReadTextFromLanguage("30039"));
                    return false;
                }
                else
                {
                    strSupplierID = cboSupplier.SelectedValue.ToString();
                }

                // Supplier, buyer, both dates and at least one row are required, each checked with
                // its own message.
                if (cboBuyer.SelectedValue == null || cboBuyer.SelectedValue.ToString().Length <= 0)
                {
                    MessageBox.Show(PblFunction.ReadTextFromLanguage("30217"));
                    return false;
                }
                else
                {
                    strBuyerID = cboBuyer.SelectedValue.ToString();
                }

                if (!dateShip.SelectedDate.HasValue)
                {
                    MessageBox.Show(PblFunction.ReadTextFromLanguage("30221"));
                    return false;
                }
                strShipDate = PblFunction.FormatDate(dateShip.SelectedDate.Value);

                if (!dateVoucher.SelectedDate.HasValue)
                {
                    MessageBox.Show(PblFunction.ReadTextFromLanguage("30224"));
                    return false;
                }
                strVoucherDate =  PblFunction.FormatDate(dateVoucher.SelectedDate.Value);

                if (mcolGoodsChose.Count <= 0)
                {
                    MessageBox.Show(PblFunction.ReadTextFromLanguage("30218"));
                    return false;
                }

                strDesc = txtDesc.Text.Trim();
                strDeposit = txtDeposit.Text.Trim();
                // An empty deposit is written back as 0, so the fingerprint and SavePODeposit both
                // see a number.
                if (strDeposit.Length <= 0)
                {
                    txtDeposit.Text = "0";
                    strDeposit = "0";
                }
                // An account is required only when its picker is visible and the deposit is
                // nonzero; otherwise strSET stays "-1" and is passed on as the account id.
                if (cboSettlementAccount.Visibility == System.Windows.Visibility.Visible && decimal.Parse(strDeposit) != 0)
                {
                    if (cboSettlementAccount.SelectedValue == null || cboSettlementAccount.SelectedValue.ToString().Length <= 0)
                    {
                        MessageBox.Show(PblFunction.ReadTextFromLanguage("30024"));
                        return false;
                    }
                    strSET = cboSettlementAccount.SelectedValue.ToString();
                }

                Mouse.OverrideCursor = Cursors.Wait;
                btnSave.IsEnabled = false;

                MysqlClass.CloseCnn();

                // blnSuccessful records that a transaction exists, so finally knows it has to
                // commit or roll back.
                transaction = MysqlClass.Connection.BeginTransaction();
                blnSuccessful = true;

                // The first row's warehouse is remembered per user, and GetDefaultWarehouseID
                // offers it for the next order.
                Var.giniLocalConfig.WriteInt("default_warehouse_id_for_po", Var.gUser.UserID.ToString(), int.Parse(mcolGoodsChose[0].WarehouseID));

                if (mintOPType == Mode.OPType.ADD || mintOPType == 6)
                {
                    // A new voucher number is drawn only for inserts; MODIFY passes an empty
                    // string and keeps the stored number.
                    strVoucherNo = SysFunction.GetNewVoucherNo(10, true);
                }

                if (SavePO(transaction, strSupplierID, strVoucherDate, strShipDate, strDesc, strVoucherNo, strBuyerID, strDeposit, strSET) >= 0)
                {
                    if (mintOPType == Mode.OPType.ADD || mintOPType == 6)
                    {
                        // The new poid is looked up by voucher number and supplier, taking the
                        // newest match.
                        strPOID = MysqlClass.GetOneFieldValue("select poid from po where voucher_no=" + PblFunction.SngQuote(strVoucherNo) + " and supplier_id=" + strSupplierID + " order by poid desc limit 0,1 ");
                    }
                    else
                    {
                        strPOID = mstrPOID;
                    }

                    if (SavePODetail(transaction, strSupplierID, strVoucherNo) >= 0)
                    {
                        blnHaveData = true;
                    }

                    if (mblnIsFromSO)
                    {
                        if (SavePODetailMerge(transaction, strPOID) >= 0)
                        {
                            blnHaveData = true;
                        }
                    }

                    if (SavePODeposit(transaction, strPOID, strSupplierID, strVoucherDate, strVoucherNo, strDeposit, strSET) >= 0)
                    {
                        blnHaveData = true;
                    }

                    if (mintOPType == Mode.OPType.MODIFY)
                    {
                        //修改后的状态：可能会跟编辑之前的 完全不同收/未收任意组合
                        string strTemp = MysqlClass.GetOneFieldValue("select status_id from po where poid=" + strPOID);
                        // Status is recomputed only when the stored status is nonzero, so an order
                        // with nothing received keeps 0.
                        if (strTemp != null && strTemp.Length > 0 && int.Parse(strTemp)!=0)
                        {
                            if (UpdatePOStatus(transaction, strPOID))
                            {
                                blnHaveData=true;
                            }
                            else
                            {
                                blnHaveData=false;
                            } 
                        }
                    }

                    //每次都直接更新采购商品数量
                    if (mblnIsFromSO)
                    {
                        // For orders from SO, the full row list is passed on every save.
                        if (PurchaseAdviserClass.UpdatePurchaedQtyForSO(mcolGoodsChose) >= 0)
                        {
                            blnHaveData = true;
                        }
                        else
                        {
                            blnHaveData = false;
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (blnSetCursorToBeNull)
                {
                    Mouse.OverrideCursor = null;
                }
                btnSave.IsEnabled = true;

                if (blnSuccessful)
                {
                    if (blnHaveData)
                    {
                        transaction.Commit();
                        //通知PO查询窗口需要刷新
                        Var.NeedRefreshPOQuery = true;
                        //通知供应商应付款需要刷新
                        Var.NeedRefreshSupplierDue = true;

                        blnResult = true;

                        if (mblnIsFromSO)
                        {
                            //新增销售建议单需要刷新
                            Var.NeedRefreshPurchaseAdvise = true;
                        }

                        // After the commit, ADD clears the form for the next order, and type 6
                        // turns the control into MODIFY on the saved order. MODIFY reloads the
                        // rows so that new rows get their DetailID. The snapshot is retaken after
                        // each reload.
                        if (mintOPType == Mode.OPType.ADD)
                        {
                            ClearData();
                        }
                        else if (mintOPType == 6)
                        {
                            ResetAfterSaveSO(strPOID, strVoucherNo);
                        }
                        else if (mintOPType == Mode.OPType.MODIFY)
                        {
                            LoadDetail(mstrPOID);
                            mstrOldFlagForNeedSave = GetFlagForNeedSave();
                        }

                        if (blnShowMsgOfSuccess)
                        {
                            MessageBox.Show(PblFunction.ReadTextFromLanguage("30014"));
                            SupplierDue(mstrSupplierID);
                        }
                    }
                    else
                    {
                        // Rolls back when blnHaveData is false at this point.
                        transaction.Rollback();
                    }
                }
                MysqlClass.CloseCnn();
            }

            return blnResult;
        }

        /// <summary>
        /// Turns the control into MODIFY on the order just saved from SO, so a second save updates
        /// that order instead of inserting another. It also shows the voucher number and reloads
        /// the rows with their new DetailID values.
        /// </summary>
        private void ResetAfterSaveSO(string strPOID, string strVoucherNo)
        {
            try
            {
                mblnIsFromSO = true;
                mintOPType = Mode.OPType.MODIFY;
                mstrPOID = strPOID;

                mcolGoodsRemove.Clear();

                txtVoucherNo.Text = strVoucherNo;
                spVoucherNo.Visibility = System.Windows.Visibility.Visible;

                LoadDetail(strPOID);
                mstrOldFlagForNeedSave = GetFlagForNeedSave();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
