/*
 * Lets a user create, edit or view a purchase voucher or a purchase return, or build a new voucher
 * from the open lines of a purchase order. ReceiveData picks the mode and loads the header, the
 * rows and the totals from MySQL. The rows live in mcolGoodsChose, which is bound to grd, and
 * handlers find a row by its SN. Edit handlers, gated by per-box focus flags, keep each row's
 * quantity, price and amount in step with the voucher totals. Save writes the header, the money
 * record, the stock rows and, for a linked order, the received quantities in one transaction, and
 * commits only when every step succeeds.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MySql.Data.MySqlClient;
using System.Media;
using Microsoft.Win32;
using System.Collections.ObjectModel;

namespace seltalor.Purchase
{
    /// <summary>
    /// 采购单UC
    /// </summary>
    public partial class PI : UserControl
    {
        
        /// <summary>
        /// Index of the barcode column in grd. InitCtrls shows or collapses this column together
        /// with txtKeywords according to EnabledBarcode. It has to follow the column order of the
        /// grid's XAML definition, and so do the literal column indexes used in UpdateUDFTitle,
        /// Permission and SetCtrlsVisible.
        /// </summary>
        private const int GRID_INDEX_BARCODE = 3;

        /// <summary>
        /// ReceiveData writes these four statics: the Return pair when blnIsReturn is true, the
        /// plain pair otherwise. Because they are static, they hold the last mode and id passed to
        /// any PI instance, not to this one in particular.
        /// </summary>
        public static int gintOPType = -1;
        public static int gintOPTypeReturn = -1;
        public static string gstrPIID = null;
        public static string gstrPIIDReturn = null;

        /// <summary>
        /// Rows of the voucher on screen, bound to grd in InitCtrls. LoadDetail clears and refills
        /// it, LoadDetailByOrderID adds to it without clearing first, UpdateTotalQtyAmount sums it,
        /// and SavePIDetail writes each element to stock_io. Handlers locate a row by its SN string
        /// rather than by position, because RowNo is renumbered after removals while SN stays
        /// fixed.
        /// </summary>
        private ObservableCollection<MyClass.GoodsChoseClass> mcolGoodsChose = new ObservableCollection<seltalor.MyClass.GoodsChoseClass>();
        /// <summary>
        /// Rows removed from a saved voucher in MODIFY mode that still have a stock_io record.
        /// SavePIDetail deletes each one by DetailID before it writes the remaining rows. The list
        /// is cleared whenever details are reloaded and after a successful MODIFY save, so each
        /// removal is applied once.
        /// </summary>
        private ObservableCollection<MyClass.GoodsChoseClass> mcolGoodsRemove = new ObservableCollection<seltalor.MyClass.GoodsChoseClass>();//需要删除的商品集合
        /// <summary>
        /// Full supplier list filled by LoadSuppliers. While text is typed, cboSupplier_KeyUp binds
        /// the combo box to a filtered copy, and it binds this list again once the search text is
        /// empty, so the filter does not alter this collection.
        /// </summary>
        private ObservableCollection<MyClass.SupplierClass> mcolSuppliers = new ObservableCollection<seltalor.MyClass.SupplierClass>();

        /// <summary>
        /// AddToCart sets this after adding a row. When its modal dialog closes, SelectGoods checks
        /// the flag, recomputes the totals once and clears it, instead of the totals being summed
        /// after each row added from the dialog.
        /// </summary>
        private bool mblnNeedToRefreshTotalQTY = false;
        /// <summary>
        /// True when the voucher is a purchase return. It makes new and loaded quantities negative.
        /// It selects voucher type 13 instead of 12 in SaveMoneyInAndOutData and SavePIDetail. It
        /// also makes the quantity and amount LostFocus handlers add a missing minus sign.
        /// </summary>
        private bool mblnIsReturn = false;

        /// <summary>
        /// Focus flags. Each is set by the GotFocus handler of its box and cleared by the LostFocus
        /// handler, and the matching TextChanged handler returns at once while its flag is false.
        /// So only typing into the focused box starts a recalculation. Text that code writes into
        /// another box, such as the rate set by txtTotalAmountAfterDiscount_TextChanged, does not
        /// start a second round.
        /// </summary>
        private bool mblnGotFocusQty = false;
        private bool mblnGotFocusDisPrice = false;
        private bool mblnGotFocusAmount = false;
        private bool mblnGotFocusTotalDisAmount = false;
        private bool mblnGotFocusRateForWhole = false;

        /// <summary>
        /// Last SN handed out. AddToCart and the loaders increment it for each row, and the
        /// loaders, InitCtrls and ClearData reset it to 0. Removing a row does not decrement it, so
        /// SNs stay unique until the next reset. Example: with SNs 1, 2 and 3, removing SN 2 and
        /// then adding a row gives SNs 1, 3 and 4, while RowNo shows 1, 2 and 3.
        /// </summary>
        private int mintSN = 0;
        
        /// <summary>
        /// 用于选择供应商后显示该供应商的欠款
        /// </summary>
        private string mstrSupplierID = null;

        /// <summary>
        /// 1-新建;2-编辑;3-查看;5-由采购订单进货
        /// </summary>
        private int mintOPType = -1;

        //采购单ID
        private string mstrPIID = null;
        /// <summary>
        /// Purchase order id when the voucher is built from, or linked to, a purchase order. In
        /// FROM_ORDER mode ReceiveData sets it from the order; in MODIFY and VIEW mode it comes
        /// from GetPOIDByPIID and may be overwritten by pi.poid in LoadBaseInfo. SavePI stores it
        /// in a new header, and Save updates the order's received quantities whenever it is
        /// non-empty.
        /// </summary>
        private string mstrPOID = null;

        //用于检测用户未保存误退出的情况
        private string mstrOldFlagForNeedSave = null;
        /// <summary>
        /// Hash from the latest NeedSave call. NeedSave compares it with mstrOldFlagForNeedSave,
        /// which ReceiveData takes after loading in MODIFY mode. After a successful MODIFY save,
        /// Save copies this value into the old flag, so the saved state becomes the new baseline.
        /// </summary>
        private string mstrNewFlagForNeedSave = null;

        /// <summary>
        /// The order of setup matters. InitCtrls binds grd to the empty row list first.
        /// SupplierDue(null) hides the debt fields until a supplier is chosen. The parameterless
        /// Permission runs last, so its visibility settings override InitCtrls hiding the
        /// settlement account. Mode-specific loading waits for ReceiveData. An exception in any
        /// step is shown in a message box and the later steps are skipped.
        /// </summary>
        public PI()
        {
            try
            {
                InitializeComponent();

                InitCtrls();
                LoadSuppliers();

                UpdateUDFTitle();

                InitVar();

                SupplierDue(null);

                // The warehouse names of loaded and added rows are looked up in the collection
                // this call fills, so it has to run before ReceiveData loads any rows.
                MyClass.WarehouseClass.LoadWarehouseToAppRes();

                Permission();
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
        }

        /// <summary>
        /// Columns 18 to 22 of grd hold the five user-defined goods fields in order. Each one is
        /// shown, with its configured name as header, when it is enabled in the system parameters,
        /// and collapsed otherwise. i is advanced after each field, so adding a column before them
        /// in the XAML shifts all five.
        /// </summary>
        private void UpdateUDFTitle()
        {
            try
            {
                int i = 18;

                if (MyClass.Var.gSysParas.EnabledGoodsUDF1)
                {
                    grd.Columns[i].Visibility = Visibility.Visible;
                    grd.Columns[i].Header = MyClass.Var.gSysParas.GoodsUDFName1;
                }
                else
                {
                    grd.Columns[i].Visibility = Visibility.Collapsed;
                }
                

                i += 1;
                if (MyClass.Var.gSysParas.EnabledGoodsUDF2)
                {
                    grd.Columns[i].Visibility = Visibility.Visible;
                    grd.Columns[i].Header = MyClass.Var.gSysParas.GoodsUDFName2;
                }
                else
                {
                    grd.Columns[i].Visibility = Visibility.Collapsed;
                }

                i += 1;
                if (MyClass.Var.gSysParas.EnabledGoodsUDF3)
                {
                    grd.Columns[i].Visibility = Visibility.Visible;
                    grd.Columns[i].Header = MyClass.Var.gSysParas.GoodsUDFName3;
                }
                else
                {
                    grd.Columns[i].Visibility = Visibility.Collapsed;
                }


                i += 1;
                if (MyClass.Var.gSysParas.EnabledGoodsUDF4)
                {
                    grd.Columns[i].Visibility = Visibility.Visible;
                    grd.Columns[i].Header = MyClass.Var.gSysParas.GoodsUDFName4;
                }
                else
                {
                    grd.Columns[i].Visibility = Visibility.Collapsed;
                }

                i += 1;
                if (MyClass.Var.gSysParas.EnabledGoodsUDF5)
                {
                    grd.Columns[i].Visibility = Visibility.Visible;
                    grd.Columns[i].Header = MyClass.Var.gSysParas.GoodsUDFName5;
                }
                else
                {
                    grd.Columns[i].Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
        }

        /// <summary>
        /// Parameterless overload, called once from the constructor. A single ViewCost-or-IsAdmin
        /// test decides whether grid columns 15 and 16, the total and after-discount totals, the
        /// whole-voucher discount rate, and the payment and settlement account controls are visible
        /// or collapsed. spDiscount depends only on the current language id being 0.
        /// </summary>
        private void Permission()
        {
            if (MyClass.Var.gUser.ViewCost == 1 || MyClass.Var.gUser.IsAdmin == 1)
            {
                grd.Columns[15].Visibility = Visibility.Visible;
                grd.Columns[16].Visibility = Visibility.Visible;

                txtTotalAmountTitle.Visibility = Visibility.Visible;
                txtTotalAmount.Visibility = Visibility.Visible;
                txtTotalAmountAfterDiscountTitle.Visibility = Visibility.Visible;
                txtTotalAmountAfterDiscount.Visibility = Visibility.Visible;
                txtDiscountRateWholeTitle.Visibility = Visibility.Visible;
                txtDiscountRateWhole.Visibility = Visibility.Visible;
                txtPencentage.Visibility = Visibility.Visible;
                btnThisPayment.Visibility = Visibility.Visible;
                txtThisPayment.Visibility = Visibility.Visible;
                txtSA.Visibility = Visibility.Visible;
                cboSettlementAccount.Visibility = Visibility.Visible;
            }
            else
            {
                grd.Columns[15].Visibility = Visibility.Collapsed;
                grd.Columns[16].Visibility = Visibility.Collapsed;

                txtTotalAmountTitle.Visibility = Visibility.Collapsed;
                txtTotalAmount.Visibility = Visibility.Collapsed;
                txtTotalAmountAfterDiscountTitle.Visibility = Visibility.Collapsed;
                txtTotalAmountAfterDiscount.Visibility = Visibility.Collapsed;
                txtDiscountRateWholeTitle.Visibility = Visibility.Collapsed;
                txtDiscountRateWhole.Visibility = Visibility.Collapsed;
                txtPencentage.Visibility = Visibility.Collapsed;
                btnThisPayment.Visibility = Visibility.Collapsed;
                txtThisPayment.Visibility = Visibility.Collapsed;
                txtSA.Visibility = Visibility.Collapsed;
                cboSettlementAccount.Visibility = Visibility.Collapsed;
            }

            if (MyClass.Var.gintCurLanguageID == 0)
            {
                spDiscount.Visibility = Visibility.Visible;
            }
            else
            {
                spDiscount.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Only clears mstrPOID; ReceiveData clears it again before it loads anything.
        /// </summary>
        private void InitVar()
        {            
            mstrPOID = null;
        }


        /// <summary>
        /// Edit right for the current user. The add right, the edit right or admin is enough in any
        /// mode except VIEW, where the result is false whatever the rights. Example: a user with
        /// PiAdd 1 and PiEdit 0 gets true in MODIFY mode as well.
        /// </summary>
        private bool CanAddEdit(int intOPType)
        {
            if (MyClass.Var.gUser.PiAdd == 1 || MyClass.Var.gUser.PiEdit == 1 || MyClass.Var.gUser.IsAdmin == 1)
            {
                if (intOPType != Mode.OPType.VIEW)
                {
                    return true;
                }
            }

            return false;
        }


        /// <summary>
        /// Mode-dependent overload, called by ReceiveData after the data is loaded. CanAddEdit
        /// decides whether the discount and payment inputs are enabled, and whether goods entry,
        /// save and the two sync check boxes are shown; the keyword box also needs EnabledBarcode.
        /// Hidden keeps the layout space, Collapsed frees it. Print, preview and printer settings
        /// depend only on PiPrint or admin, not on the mode, so a VIEW voucher can still be
        /// printed.
        /// </summary>
        private void Permission(int intOPType)
        {
            try
            {
                bool blnCanAddEdit = CanAddEdit(intOPType);

                txtTotalAmountAfterDiscount.IsEnabled = blnCanAddEdit;
                txtDiscountRateWhole.IsEnabled = blnCanAddEdit;
                txtThisPayment.IsEnabled = blnCanAddEdit;

                cboSettlementAccount.IsEnabled = blnCanAddEdit;

                if (blnCanAddEdit)
                {
                    if (MyClass.Var.gSysParas.EnabledBarcode)
                    {
                        txtKeywords.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        txtKeywords.Visibility = Visibility.Hidden;
                    }
                    btnSelectGoods.Visibility = Visibility.Visible;

                    btnSave.Visibility = Visibility.Visible;

                    chkSynWarehouse.Visibility = Visibility.Visible;
                    chkSynQTY.Visibility = Visibility.Visible;
                }
                else
                {
                    txtKeywords.Visibility = Visibility.Hidden;
                    btnSelectGoods.Visibility = Visibility.Hidden;

                    btnSave.Visibility = Visibility.Hidden;

                    chkSynWarehouse.Visibility= Visibility.Collapsed;
                    chkSynQTY.Visibility = Visibility.Collapsed;
                }

                if (MyClass.Var.gUser.PiPrint == 1 || MyClass.Var.gUser.IsAdmin == 1)
                {
                    btnPreview.Visibility = Visibility.Visible;
                    btnPrint.Visibility = Visibility.Visible;
                    btnPrinterSettings.Visibility = Visibility.Visible;
                }
                else
                {
                    btnPreview.Visibility = Visibility.Collapsed;
                    btnPrint.Visibility = Visibility.Collapsed;
                    btnPrinterSettings.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
        }


        /// <summary>
        /// Fills mcolSuppliers and the supplier combo box through the shared helper, then clears
        /// NeedRefreshSupplier_PI. After that, uc_Loaded reloads only when some other code has set
        /// the flag to true again.
        /// </summary>
        private void LoadSuppliers()
        {
            try
            {
                MyClass.SysFunction.LoadSupplierToCol(mcolSuppliers, cboSupplier, true);
                MyClass.Var.NeedRefreshSupplier_PI = false;
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
        }

        /// <summary>
        /// Resets the row list and the SN counter, and sets up the barcode column, the buyer list,
        /// the voucher date and the settlement accounts. When the buyer list holds exactly two
        /// items, the one at index 1 is preselected. The settlement account combo box starts
        /// hidden; txtThisPayment_TextChanged shows it once a payment other than 0 is entered.
        /// </summary>
        private void InitCtrls()
        {
            try
            {
                mintSN = 0;
                mcolGoodsChose.Clear();
                               
                if (MyClass.Var.gSysParas.EnabledBarcode)
                {
                    txtKeywords.Visibility = Visibility.Visible;
                    grd.Columns[GRID_INDEX_BARCODE].Visibility = Visibility.Visible;
                }
                else
                {
                    txtKeywords.Visibility = Visibility.Hidden;
                    grd.Columns[GRID_INDEX_BARCODE].Visibility = Visibility.Collapsed;
                }

                MyClass.UserClass.cboLoadEmployers(cboBuyer, true);
                if (cboBuyer.Items.Count == 2)
                {
                    cboBuyer.SelectedIndex = 1;
                }


                dateVoucher.SelectedDate = DateTime.Now;
                MyClass.SettlementAccountClass.cboLoadData(cboSettlementAccount ,true);
                cboSettlementAccount.Visibility = Visibility.Hidden;

                // Setting ItemsSource to null first makes grd drop any earlier binding before it
                // is bound to mcolGoodsChose. After that, changes reach the grid through the
                // collection's change notifications.
                grd.ItemsSource = null;
                grd.ItemsSource = mcolGoodsChose;
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
        }

        /// <summary>
        /// 加载采购单明细
        /// </summary>
        /// <param name="strPIID"></param>
        private void LoadDetail(string strPIID, bool blnNeedCloseCnn = true)
        {
            // Declared outside the try so that the finally block can close it even when a read or
            // parse throws part way through. Rows read before such a failure stay in
            // mcolGoodsChose.
            MySqlDataReader Reader = null;

            try
            {
                // blnNeedCloseCnn only controls the close before the query. The finally block
                // below closes the shared connection whatever its value, so a caller cannot keep
                // the connection open across this call.
                if (blnNeedCloseCnn == true)
                {
                    MyClass.MysqlClass.CloseCnn();
                }
                
                mcolGoodsChose.Clear();
                mcolGoodsRemove.Clear();

                string strQTY;

                // Joins each goods row with its small and big units, its brand and the voucher's
                // stock_io rows of type 12 or 13, limited to the current owner and sorted by
                // row_id, so rows come back in saved order. The quantity is read as abs(qty) and
                // its sign is reapplied below from mblnIsReturn. strPIID is concatenated into the
                // SQL text, so it has to be a plain numeric id.
                Reader = new MySqlCommand("select stock_io.*, " +
                    "goods.goods_code,goods.model,goods.spec,goods.goods_name, goods.udf1 as goods_udf1,goods.udf2 as goods_udf2,goods.udf3 as goods_udf3,goods.udf4 as goods_udf4,goods.udf5 as goods_udf5, " +
                    "unit_s.unit_id as small_unit_id, unit_s.unit_name as small_unit_name, unit_b.unit_id as big_unit_id,unit_b.unit_name as big_unit_name, " +
                    "brand.brand_name,goods.enabled_double_units,goods.unit_conversion_rate,  stock_io.warehouse_id,  abs(qty) as abs_qty " +
                    " from  goods " +
                    " left join unit as unit_s on unit_s.unit_id=goods.small_unit_id " +
                    " left join unit as unit_b on unit_b.unit_id=goods.big_unit_id " +
                    " left join brand on brand.brand_id=goods.brand_id " +
                    " inner join stock_io on stock_io.goods_id=goods.goods_id " +
                    " where stock_io.voucher_id=" + strPIID +
                    " and  (voucher_type_id=" + 12 + " or  voucher_type_id=" + 13.ToString() + ")" +
                    " and goods.owner_id = " + MyClass.Var.gstrOwnerID + 
                    " order by stock_io.row_id", MyClass.MysqlClass.Connection).ExecuteReader();
                // SNs restart at 1 for each load. SNAndGoodsID has the form SN-GoodsID, for
                // example 3-57, and the image handlers split it on '-' to find the row and the
                // goods.
                mintSN = 0;
                while (Reader.Read())
                {
                    MyClass.GoodsChoseClass mcClass = new MyClass.GoodsChoseClass();

                    mintSN += 1;
                    mcClass.DetailID = Reader["row_id"].ToString();

                    mcClass.SN = mintSN.ToString();

                    mcClass.GoodsID = Reader["goods_id"].ToString();
                    mcClass.SNAndGoodsID = mintSN.ToString() + "-" + mcClass.GoodsID;

                    mcClass.BrandName = Reader["brand_name"].ToString();
                    mcClass.GoodsCode = Reader["goods_code"].ToString();
                    mcClass.GoodsName = Reader["goods_name"].ToString();
                    mcClass.Model = Reader["model"].ToString();
                    mcClass.Spec = Reader["spec"].ToString();

                    // A NULL user field leaves the property at its default instead of turning it
                    // into an empty string; the same holds for the other four fields.
                    if ((Reader["goods_udf1"] is DBNull) == false)
                    {
                        mcClass.UDF1 = Reader["goods_udf1"].ToString();
                    }

                    if ((Reader["goods_udf2"] is DBNull) == false)
                    {
                        mcClass.UDF2 = Reader["goods_udf2"].ToString();
                    }

                    if ((Reader["goods_udf3"] is DBNull) == false)
                    {
                        mcClass.UDF3 = Reader["goods_udf3"].ToString();
                    }

                    if ((Reader["goods_udf4"] is DBNull) == false)
                    {
                        mcClass.UDF4 = Reader["goods_udf4"].ToString();
                    }

                    if ((Reader["goods_udf5"] is DBNull) == false)
                    {
                        mcClass.UDF5 = Reader["goods_udf5"].ToString();
                    }


                    mcClass.SmallUnitID = Reader["small_unit_id"].ToString();
                    mcClass.SmallUnitName = Reader["small_unit_name"].ToString();
                    // A single-unit goods item gets no big unit and a conversion rate of 1. A
                    // double-unit item takes its big unit and a rate rounded to
                    // ConversationRateDecimalPlaces, which SavePIDetail later uses to convert
                    // big-unit quantities into small units.
                    if (int.Parse(Reader["enabled_double_units"].ToString()) == 0)
                    {
                        mcClass.EnabledDoubleUnits = false;
                        mcClass.BigUnitID = null;
                        mcClass.BigUnitName = null;
                        mcClass.UnitConversionRate = 1;
                    }
                    else
                    {
                        mcClass.EnabledDoubleUnits = true;
                        mcClass.BigUnitID = Reader["big_unit_id"].ToString();
                        mcClass.BigUnitName = Reader["big_unit_name"].ToString();
                        mcClass.UnitConversionRate = Math.Round(decimal.Parse(Reader["unit_conversion_rate"].ToString()), MyClass.Var.gSysParas.ConversationRateDecimalPlaces);
                    }

                    mcClass.UnitID = Reader["unit_id"].ToString();
                    // The row's unit is compared with the goods' small unit. A match marks the row
                    // as small unit, and any other id is shown with the big unit name. Example:
                    // small unit 4, big unit 9 and stored unit 9 give UnsingSmallUnit false and
                    // the big unit's name.
                    if (mcClass.UnitID.Equals(mcClass.SmallUnitID))
                    {
                        mcClass.UnitName = mcClass.SmallUnitName;
                        mcClass.UnsingSmallUnit = true;
                    }
                    else
                    {
                        mcClass.UnitName = mcClass.BigUnitName;
                        mcClass.UnsingSmallUnit = false;
                    }

                    // Example: abs_qty 2.5000 with QtyDecimalPlaces 2 gives 2.50, shown as -2.50
                    // on a return voucher, because abs() in the query dropped the stored sign.
                    strQTY = Math.Round(decimal.Parse(Reader["abs_qty"].ToString()), MyClass.Var.gSysParas.QtyDecimalPlaces).ToString();

                    if (mblnIsReturn == true)
                    {
                        mcClass.QTY = "-" + strQTY;
                    }
                    else
                    {
                        mcClass.QTY = strQTY;
                    }

                    mcClass.PriceAfterDiscount = Math.Round(decimal.Parse(Reader["price_after_discount"].ToString()), MyClass.Var.gSysParas.PriceDecimalPlaces).ToString();

                    mcClass.Amount = Math.Round(decimal.Parse(Reader["amount"].ToString()), MyClass.Var.gSysParas.AmountDecimalPlaces).ToString();

                    mcClass.Remark = Reader["remark"].ToString();

                    // Rows are read-only in VIEW mode. IsNewAdded false tells SavePIDetail to
                    // update the existing stock_io record by DetailID instead of inserting a new
                    // one.
                    if (mintOPType == Mode.OPType.VIEW)
                    {
                        mcClass.IsEnabled = false;
                    }
                    else
                    {
                        mcClass.IsEnabled = true;
                    }
                    mcClass.IsNewAdded = false;

                    // The unit switch icon appears only on editable rows of double-unit goods.
                    if (mcClass.EnabledDoubleUnits == true && mcClass.IsEnabled == true)
                    {
                        mcClass.IsVisibleForSwitchUnitIcon = true;
                    }
                    else
                    {
                        mcClass.IsVisibleForSwitchUnitIcon = false;
                    }

                    mcClass.WarehouseID = Reader["warehouse_id"].ToString();
                    // The name comes from the warehouse collection loaded by LoadWarehouseToAppRes
                    // in the constructor; the stock_io row stores only the id.
                    mcClass.WarehouseName = MyClass.WarehouseClass.GetWarehouseNameFromCollection(mcClass.WarehouseID);


                    mcolGoodsChose.Add(mcClass);
                }

                UpdateAllRowNo();
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
            finally
            {
                if (Reader != null)
                {
                    if (Reader.IsClosed == false)
                    {
                        Reader.Close();
                    }
                    Reader = null;
                }
                MyClass.MysqlClass.CloseCnn();
            }
        }

        /// <summary>
        /// Builds rows for a new voucher from a purchase order. Only order lines with rec_qty below
        /// qty are read, and each row's quantity defaults to what is still outstanding. Example: 10
        /// ordered and 4 received give UnShippedQTY 6 and QTY 6; with unit price 12.5 the amount is
        /// 75.00. Rows are marked IsNewAdded, and DetailID holds the po_detail row_id.
        /// </summary>
        private void LoadDetailByOrderID(string strPOID, bool blnNeedCloseCnn = true)
        {
            MySqlDataReader Reader = null;

            try
            {
                if (blnNeedCloseCnn == true)
                {
                    MyClass.MysqlClass.CloseCnn();
                }

                Reader = new MySqlCommand("select po_detail.*, " +
                    "goods.goods_code,goods.model,goods.spec,goods.goods_name, goods.udf1 as goods_udf1,goods.udf2 as goods_udf2,goods.udf3 as goods_udf3,goods.udf4 as goods_udf4,goods.udf5 as goods_udf5, " +
                    "unit_s.unit_id as small_unit_id, unit_s.unit_name as small_unit_name, unit_b.unit_id as big_unit_id,unit_b.unit_name as big_unit_name, " +
                    "brand.brand_name,goods.enabled_double_units,goods.unit_conversion_rate,  po_detail.warehouse_id,  abs(qty) as abs_qty " +
                    " from  goods " +
                    " left join unit as unit_s on unit_s.unit_id=goods.small_unit_id " +
                    " left join unit as unit_b on unit_b.unit_id=goods.big_unit_id " +
                    " left join brand on brand.brand_id=goods.brand_id " +
                    " inner join po_detail on po_detail.goods_id=goods.goods_id " +
                    " where po_detail.poid=" + strPOID + 
                    " and goods.owner_id = " + MyClass.Var.gstrOwnerID+
                    " and rec_qty<qty" +
                    " order by po_detail.row_id", MyClass.MysqlClass.Connection).ExecuteReader();
                mintSN = 0;
                while (Reader.Read())
                {
                    MyClass.GoodsChoseClass mcClass = new MyClass.GoodsChoseClass();

                    mintSN += 1;
                    mcClass.DetailID = Reader["row_id"].ToString();

                    mcClass.SN = mintSN.ToString();

                    mcClass.GoodsID = Reader["goods_id"].ToString();
                    mcClass.SNAndGoodsID = mintSN.ToString() + "-" + mcClass.GoodsID;

                    mcClass.BrandName = Reader["brand_name"].ToString();
                    mcClass.GoodsCode = Reader["goods_code"].ToString();
                    mcClass.GoodsName = Reader["goods_name"].ToString();
                    mcClass.Model = Reader["model"].ToString();
                    mcClass.Spec = Reader["spec"].ToString();


                    if ((Reader["goods_udf1"] is DBNull) == false)
                    {
                        mcClass.UDF1 = Reader["goods_udf1"].ToString();
                    }

                    if ((Reader["goods_udf2"] is DBNull) == false)
                    {
                        mcClass.UDF2 = Reader["goods_udf2"].ToString();
                    }

                    if ((Reader["goods_udf3"] is DBNull) == false)
                    {
                        mcClass.UDF3 = Reader["goods_udf3"].ToString();
                    }

                    if ((Reader["goods_udf4"] is DBNull) == false)
                    {
                        mcClass.UDF4 = Reader["goods_udf4"].ToString();
                    }

                    if ((Reader["goods_udf5"] is DBNull) == false)
                    {
                        mcClass.UDF5 = Reader["goods_udf5"].ToString();
                    }
                                        

                    mcClass.SmallUnitID = Reader["small_unit_id"].ToString();
                    mcClass.SmallUnitName = Reader["small_unit_name"].ToString();
                    if (int.Parse(Reader["enabled_double_units"].ToString()) == 0)
                    {
                        mcClass.EnabledDoubleUnits = false;
                        mcClass.BigUnitID = null;
                        mcClass.BigUnitName = null;
                        mcClass.UnitConversionRate = 1;
                    }
                    else
                    {
                        mcClass.EnabledDoubleUnits = true;
                        mcClass.BigUnitID = Reader["big_unit_id"].ToString();
                        mcClass.BigUnitName = Reader["big_unit_name"].ToString();
                        mcClass.UnitConversionRate = Math.Round(decimal.Parse(Reader["unit_conversion_rate"].ToString()), MyClass.Var.gSysParas.ConversationRateDecimalPlaces);
                    }

                    mcClass.UnitID = Reader["unit_id"].ToString();
                    if (mcClass.UnitID.Equals(mcClass.SmallUnitID))
                    {
                        mcClass.UnitName = mcClass.SmallUnitName;
                        mcClass.UnsingSmallUnit = true;
                    }
                    else
                    {
                        mcClass.UnitName = mcClass.BigUnitName;
                        mcClass.UnsingSmallUnit = false;
                    }


                    mcClass.OrderQTY = Math.Round(decimal.Parse(Reader["qty"].ToString()), MyClass.Var.gSysParas.QtyDecimalPlaces).ToString();
                    mcClass.ShippedQTY = Math.Round(decimal.Parse(Reader["rec_qty"].ToString()), MyClass.Var.gSysParas.QtyDecimalPlaces).ToString();
                    mcClass.UnShippedQTY = Math.Round(decimal.Parse(Reader["qty"].ToString()) - decimal.Parse(Reader["rec_qty"].ToString()), MyClass.Var.gSysParas.QtyDecimalPlaces).ToString();
                    mcClass.QTY = mcClass.UnShippedQTY;
                    mcClass.PriceAfterDiscount = Math.Round(decimal.Parse(Reader["unit_price"].ToString()), MyClass.Var.gSysParas.PriceDecimalPlaces).ToString();
                    mcClass.Amount = Math.Round(decimal.Parse(mcClass.QTY) * decimal.Parse(mcClass.PriceAfterDiscount), MyClass.Var.gSysParas.AmountDecimalPlaces).ToString();

                    mcClass.Remark = Reader["remark"].ToString();

                    if (mintOPType == Mode.OPType.VIEW)
                    {
                        mcClass.IsEnabled = false;
                    }
                    else
                    {
                        mcClass.IsEnabled = true;
                    }
                    mcClass.IsNewAdded = true;

                    // In FROM_ORDER mode the switch icon stays hidden, so order rows keep the unit
                    // of their order line.
                    if (mcClass.EnabledDoubleUnits == true && mcClass.IsEnabled == true && mintOPType != Mode.OPType.FROM_ORDER)
                    {
                        mcClass.IsVisibleForSwitchUnitIcon = true;
                    }
                    else
                    {
                        mcClass.IsVisibleForSwitchUnitIcon = false;
                    }

                    //默认仓库
                    mcClass.WarehouseID = Reader["warehouse_id"].ToString();
                    mcClass.WarehouseName = MyClass.WarehouseClass.GetWarehouseNameFromCollection(mcClass.WarehouseID);

                    mcolGoodsChose.Add(mcClass);
                }

                UpdateAllRowNo();

                // A voucher built from an order starts with nothing queued for deletion.
                mcolGoodsRemove.Clear();
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
            finally
            {
                if (Reader != null)
                {
                    if (Reader.IsClosed == false)
                    {
                        Reader.Close();
                    }
                    Reader = null;
                }
                if (blnNeedCloseCnn == true)
                {
                    MyClass.MysqlClass.CloseCnn();
                }
            }
        }


        /// <summary>
        /// 加载采购单的基本信息
        /// </summary>
        /// <param name="strPIID"></param>
        private void LoadBaseInfo(string strPIID, bool blnNeedCloseCnn = true)
        {
            string strSupplierID = null;
            string strBuyerID = null;

            string strOrderVoucherNo;
            MySqlDataReader Reader = null;
            try
            {
                if (blnNeedCloseCnn == true)
                {
                    MyClass.MysqlClass.CloseCnn();
                }

                Reader = new MySqlCommand("select pi.*, " +
                    "po.voucher_no as order_voucher_no " +
                    " from pi " +
                    " left join po on po.poid=pi.poid " +
                    " where pi.piid=" + strPIID, MyClass.MysqlClass.Connection).ExecuteReader();

                if (Reader.Read())
                {
                    txtVoucherNo.Text = Reader["voucher_no"].ToString();
                    strSupplierID = Reader["supplier_id"].ToString();
                    strBuyerID = Reader["buyer_id"].ToString();
                    dateVoucher.SelectedDate = Convert.ToDateTime(Reader["voucher_date"]);
                    txtDesc.Text = Reader["description"].ToString();

                    strOrderVoucherNo = Reader["order_voucher_no"].ToString();
                    // The order voucher number comes from a left join and reads as an empty string
                    // for a voucher not made from an order; it decides whether the order number
                    // panel is shown.
                    if (strOrderVoucherNo != null && strOrderVoucherNo.Length > 0)
                    {
                        //由采购订单单转换而来
                        spOrderVoucherNo.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        spOrderVoucherNo.Visibility = Visibility.Collapsed;
                    }


                    // poid is copied only when it is not NULL; otherwise mstrPOID keeps the value
                    // ReceiveData got from GetPOIDByPIID.
                    if ((Reader["poid"] is DBNull) == false)
                    {
                        mstrPOID = Reader["poid"].ToString();
                    }
                }


                // The reader is closed before the combo boxes are set. Setting
                // cboSupplier.SelectedValue raises cboSupplier_SelectionChanged, which calls
                // SupplierDue and GetTotalDue, and this keeps that handler from running while this
                // reader is still open on the shared connection. The finally block repeats the
                // close for the case where an exception skips this part.
                if (Reader != null)
                {
                    if (Reader.IsClosed == false)
                    {
                        Reader.Close();
                    }
                    Reader = null;
                }

                cboSupplier.SelectedValue = strSupplierID;
                cboBuyer.SelectedValue = strBuyerID;
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
            finally
            {
                if (Reader != null)
                {
                    if (Reader.IsClosed == false)
                    {
                        Reader.Close();
                    }
                    Reader = null;
                }
                if (blnNeedCloseCnn == true)
                {
                    MyClass.MysqlClass.CloseCnn();
                }
            }
        }

        /// <summary>
        /// Fills the header from the purchase order. The order's voucher number goes into
        /// txtOrderVoucherNo, and its supplier, buyer and description become those of the new
        /// purchase voucher. As in LoadBaseInfo, the reader is closed before the combo boxes are
        /// set, because the supplier selection runs a handler of its own.
        /// </summary>
        private void LoadBaseInfoByOrderID(string strPOID, bool blnNeedCloseCnn = true)
        {
            string strSupplierID = null;
            string strBuyerID = null;

            MySqlDataReader Reader = null;
            try
            {
                if (blnNeedCloseCnn == true)
                {
                    MyClass.MysqlClass.CloseCnn();
                }

                Reader = new MySqlCommand("select po.*" +
                    " from po " +
                    " left join customer_supplier on po.supplier_id=customer_supplier.row_id" +
                    " where po.poid=" + strPOID, MyClass.MysqlClass.Connection).ExecuteReader();

                if (Reader.Read())
                {
                    txtOrderVoucherNo.Text = Reader["voucher_no"].ToString();
                    strSupplierID = Reader["supplier_id"].ToString();
                    txtDesc.Text = Reader["description"].ToString();
                    strBuyerID = Reader["buyer_id"].ToString();
                }


                if (Reader != null)
                {
                    if (Reader.IsClosed == false)
                    {
                        Reader.Close();
                    }
                    Reader = null;
                }

                cboSupplier.SelectedValue = strSupplierID;
                cboBuyer.SelectedValue = strBuyerID;
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
            finally
            {
                if (Reader != null)
                {
                    if (Reader.IsClosed == false)
                    {
                        Reader.Close();
                    }
                    Reader = null;
                }
                if (blnNeedCloseCnn == true)
                {
                    MyClass.MysqlClass.CloseCnn();
                }
            }
        }



        /// <summary>
        /// Reads the totals stored on the pi header instead of summing the rows, so a MODIFY or
        /// VIEW voucher shows what was saved. The discount rate is rounded to 2 places and the
        /// amounts to the configured places. The TextChanged handlers of these boxes ignore the new
        /// text because the boxes lack focus, except txtThisPayment_TextChanged, which shows the
        /// settlement account for a payment other than 0.
        /// </summary>
        private void LoadAmount(string strPIID, bool blnNeedCloseCnn = true)
        {
            MySqlDataReader Reader = null;
            try
            {
                if (blnNeedCloseCnn == true)
                {
                    MyClass.MysqlClass.CloseCnn();
                }
                Reader = new MySqlCommand("select * from pi " +
                    " where piid=" + strPIID,
                    
                    MyClass.MysqlClass.Connection).ExecuteReader();
                if (Reader.Read())
                {
                    txtTotalQty.Text = Math.Round(decimal.Parse(Reader["total_qty"].ToString()), MyClass.Var.gSysParas.QtyDecimalPlaces).ToString();
                    txtTotalAmount.Text = Math.Round(decimal.Parse(Reader["total_amount"].ToString()), MyClass.Var.gSysParas.AmountDecimalPlaces).ToString();
                    txtDiscountRateWhole.Text = Math.Round(decimal.Parse(Reader["discount_rate_for_whole"].ToString()), 2).ToString();
                    txtTotalAmountAfterDiscount.Text = Math.Round(decimal.Parse(Reader["total_amount_after_discount"].ToString()), MyClass.Var.gSysParas.AmountDecimalPlaces).ToString();
                    txtThisPayment.Text = Math.Round(decimal.Parse(Reader["this_payment"].ToString()), MyClass.Var.gSysParas.AmountDecimalPlaces).ToString();
                    cboSettlementAccount.SelectedValue = Reader["settlement_account_id"].ToString();
                }
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
            finally
            {
                if (Reader != null)
                {
                    if (Reader.IsClosed == false)
                    {
                        Reader.Close();
                    }
                    Reader = null;
                }
                if (blnNeedCloseCnn == true)
                {
                    MyClass.MysqlClass.CloseCnn();
                }
            }
        }

        /// <summary>
        /// Copies only the order's whole-voucher discount rate. ReceiveData calls it after
        /// UpdateTotalQtyAmount, which has already summed the order rows into the totals.
        /// </summary>
        private void LoadAmountByOrderID(string strPOID, bool blnNeedCloseCnn = true)
        {
            MySqlDataReader Reader = null;
            try
            {
                if (blnNeedCloseCnn == true)
                {
                    MyClass.MysqlClass.CloseCnn();
                }

                Reader = new MySqlCommand("select * from po " +
                    " where  poid=" + strPOID, MyClass.MysqlClass.Connection).ExecuteReader();
                if (Reader.Read())
                {
                    txtDiscountRateWhole.Text = Math.Round(decimal.Parse(Reader["discount_rate_for_whole"].ToString()), 2).ToString();
                }
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
            finally
            {
                if (Reader != null)
                {
                    if (Reader.IsClosed == false)
                    {
                        Reader.Close();
                    }
                    Reader = null;
                }
                if (blnNeedCloseCnn == true)
                {
                    MyClass.MysqlClass.CloseCnn();
                }
            }
        }

        /// <summary>
        /// 返回值为: 【true:添加成功】【false:添加失败】
        /// </summary>
        /// <param name="strGoodsID"></param>
        public bool AddToCart(string strGoodsID)
        {
            string strQTY;
            string strUnitPrice;

            MySqlDataReader Reader = null;
            bool blnSuccess = false;
            try
            {
                // Duplicate check by goods id. The Yes/No prompt shows the goods code and name.
                // Any answer other than No breaks out of the loop and adds the goods as a further
                // row; No returns false without adding anything.
                for (int i = 0; i < mcolGoodsChose.Count; i++)
                {
                    if (mcolGoodsChose[i].GoodsID.Equals(strGoodsID))
                    {
                        if (MessageBox.Show(MyClass.PblFunction.ReadTextFromLanguage("30212")
                            + "\n"
                            + MyClass.PblFunction.ReadTextFromLanguage("30213")
                            + mcolGoodsChose[i].GoodsCode + "\n"
                            + MyClass.PblFunction.ReadTextFromLanguage("10072")
                            + mcolGoodsChose[i].GoodsName,
                            
                            MyClass.PblFunction.ReadTextFromLanguage("30021"),
                            MessageBoxButton.YesNo)
                            != MessageBoxResult.No)
                        {
                            break;
                        }

                        return false;
                    }
                }

                MyClass.MysqlClass.CloseCnn();
             
                Reader = new MySqlCommand("select goods.*, " +
                    "unit_s.unit_id as small_unit_id, unit_s.unit_name as small_unit_name, unit_b.unit_id as big_unit_id,unit_b.unit_name as big_unit_name, brand.brand_name " +
                    " from  goods " +
                    " left join unit as unit_s on unit_s.unit_id=goods.small_unit_id " +
                    " left join unit as unit_b on unit_b.unit_id=goods.big_unit_id " +
                    " left join brand on brand.brand_id=goods.brand_id " +
                    " where goods_id=" + strGoodsID, MyClass.MysqlClass.Connection).ExecuteReader();
                // When no goods row matches strGoodsID, nothing is added, yet the refresh flag is
                // still set and the method returns true.
                if (Reader.Read())
                {
                    MyClass.GoodsChoseClass mgClass = new MyClass.GoodsChoseClass();

                    // A new row gets the next SN and a null DetailID. The null DetailID keeps
                    // imgRemove from queuing it for deletion, and IsNewAdded makes SavePIDetail
                    // insert it.
                    mintSN += 1;
                    mgClass.DetailID = null;

                    mgClass.SN = mintSN.ToString();

                    mgClass.GoodsID = strGoodsID;
                    mgClass.SNAndGoodsID = mintSN.ToString() + "-" + strGoodsID;

                    mgClass.BrandName = Reader["brand_name"].ToString();
                    mgClass.Barcode = Reader["barcode"].ToString();
                    mgClass.GoodsCode = Reader["goods_code"].ToString();
                    mgClass.GoodsName = Reader["goods_name"].ToString();
                    mgClass.Model = Reader["model"].ToString();
                    mgClass.Spec = Reader["spec"].ToString();

                    mgClass.Remark = Reader["remark"].ToString();


                    if ((Reader["udf1"] is DBNull) == false)
                    {
                        mgClass.UDF1 = Reader["udf1"].ToString();
                    }

                    if ((Reader["udf2"] is DBNull) == false)
                    {
                        mgClass.UDF2 = Reader["udf2"].ToString();
                    }

                    if ((Reader["udf3"] is DBNull) == false)
                    {
                        mgClass.UDF3 = Reader["udf3"].ToString();
                    }

                    if ((Reader["udf4"] is DBNull) == false)
                    {
                        mgClass.UDF4 = Reader["udf4"].ToString();
                    }

                    if ((Reader["udf5"] is DBNull) == false)
                    {
                        mgClass.UDF5 = Reader["udf5"].ToString();
                    }


                    mgClass.SmallUnitID = Reader["small_unit_id"].ToString();
                    mgClass.SmallUnitName = Reader["small_unit_name"].ToString();

                    if (int.Parse(Reader["enabled_double_units"].ToString()) == 0)
                    {
                        mgClass.EnabledDoubleUnits = false;
                        mgClass.BigUnitID = null;
                        mgClass.BigUnitName = null;
                        mgClass.UnitConversionRate = 1;
                    }
                    else
                    {
                        mgClass.EnabledDoubleUnits = true;
                        mgClass.BigUnitID = Reader["big_unit_id"].ToString();
                        mgClass.BigUnitName = Reader["big_unit_name"].ToString();
                        mgClass.UnitConversionRate = Math.Round(decimal.Parse(Reader["unit_conversion_rate"].ToString()), MyClass.Var.gSysParas.ConversationRateDecimalPlaces);
                    }

                    // New rows start in the small unit whatever the goods' double-unit setting;
                    // imgSwitchUnit can change that afterwards.
                    mgClass.UnitID = mgClass.SmallUnitID;
                    mgClass.UnitName = mgClass.SmallUnitName;
                    mgClass.UnsingSmallUnit = true;

                    // The default quantity is 1, or -1 on a return, rounded to the configured
                    // places: with QtyDecimalPlaces 2 it becomes 1.00 or -1.00.
                    if (mblnIsReturn == true)
                    {
                        strQTY = "-1.000000";
                    }
                    else
                    {
                        strQTY = "1.000000";
                    }


                    mgClass.QTY = Math.Round(decimal.Parse(strQTY), MyClass.Var.gSysParas.QtyDecimalPlaces).ToString(); ;
                    // ShippedQTY starts at 0 for a row added by hand, rounded like the quantity.
                    mgClass.ShippedQTY = Math.Round(decimal.Parse("0.000000"), MyClass.Var.gSysParas.QtyDecimalPlaces).ToString(); ;

                    mgClass.IsEnabled = true;
                    mgClass.IsNewAdded = true;

                    if (mgClass.EnabledDoubleUnits == true && mgClass.IsEnabled == true)
                    {
                        mgClass.IsVisibleForSwitchUnitIcon = true;
                    }
                    else
                    {
                        mgClass.IsVisibleForSwitchUnitIcon = false;
                    }

                    // A missing or empty purchase price counts as 0. Example: price 12.5 and
                    // quantity -1 on a return give an amount of -12.50 with two amount places.
                    if ((Reader["purchase_price"] is DBNull) == true || Reader["purchase_price"].ToString().Length <= 0)
                    {
                        strUnitPrice = "0";
                    }
                    else
                    {
                        strUnitPrice = Reader["purchase_price"].ToString();
                    }

                    mgClass.PriceAfterDiscount = Math.Round(decimal.Parse(strUnitPrice), MyClass.Var.gSysParas.PriceDecimalPlaces).ToString(); ;
                    mgClass.Amount = Math.Round(decimal.Parse(mgClass.PriceAfterDiscount) * decimal.Parse(mgClass.QTY), MyClass.Var.gSysParas.AmountDecimalPlaces).ToString();

                    //默认仓库
                    mgClass.WarehouseID = GetDefaultWarehouseID().ToString();
                    // GetDefaultWarehouseID returns -1 when none of its sources has a warehouse,
                    // and the row then carries the id -1.
                    mgClass.WarehouseName = MyClass.WarehouseClass.GetWarehouseNameFromCollection(mgClass.WarehouseID);

                    mcolGoodsChose.Add(mgClass);

                    // Only the row count is refreshed here. The quantity and amount totals are
                    // left to the caller: SelectGoods handles them through
                    // mblnNeedToRefreshTotalQTY, and txtKeywords_KeyDown calls
                    // UpdateTotalQtyAmount directly.
                    txtTotalRows.Text = mcolGoodsChose.Count.ToString();
                    UpdateAllRowNo();
                }
                mblnNeedToRefreshTotalQTY = true;

                blnSuccess = true;
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
            finally
            {
                if (Reader != null)
                {
                    if (Reader.IsClosed == false)
                    {
                        Reader.Close();
                    }
                    Reader = null;
                }
                // Runs even after a failure, scrolling the grid to its last row.
                MyClass.SysFunction.DatagridScrollIntoRow(grd, mcolGoodsChose.Count - 1);
                
                MyClass.MysqlClass.CloseCnn();
            }

            return blnSuccess;
        }

        /// <summary>
        /// Picks the warehouse for a new row in three steps: the first row that has a warehouse id,
        /// then the per-user value in the local ini that cboWarehouseGrd_SelectionChanged keeps up
        /// to date, then the reserved warehouse. Example: with an empty grid and 7 in the ini, the
        /// result is 7. A first row whose id is -1 also falls through to the later steps.
        /// </summary>
        private int GetDefaultWarehouseID()
        {
            int intWarehouseID = -1;

            try
            {
                for (int i = 0; i < mcolGoodsChose.Count; i++)
                {
                    if (mcolGoodsChose[i].WarehouseID != null)
                    {
                        intWarehouseID = int.Parse(mcolGoodsChose[i].WarehouseID);
                        break;
                    }
                }

                if (intWarehouseID == -1)
                {                    
                    // The stored default is kept per user: the user id goes with the key
                    // default_warehouse_id_for_pi, and -1 means nothing is stored.
                    intWarehouseID = MyClass.Var.giniLocalConfig.ReadInt("default_warehouse_id_for_pi", MyClass.Var.gUser.UserID.ToString(), -1);

                    if (intWarehouseID == -1)
                    {
                        string strWarehouseID = MyClass.WarehouseClass.GetReservedWarehouseID();
                        if (strWarehouseID != null)
                        {
                            intWarehouseID = int.Parse(strWarehouseID);
                        }
                    }
                }
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }

            return intWarehouseID;
        }

        /// <summary>
        /// 完成后的sn为1，2，3...
        /// </summary>
        private void UpdateAllRowNo()
        {
            try
            {
                // RowNo is only the displayed position, counting from 1. SN, which the handlers
                // use to find rows, is not touched.
                for (int i = 0; i < mcolGoodsChose.Count; i++)
                {
                    mcolGoodsChose[i].RowNo = (i + 1).ToString();
                }
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
        }

        /// <summary>
        /// Save with its defaults shows the success message and resets the cursor.
        /// </summary>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            Save(sender, e);
        }

        /// <summary>
        /// Called after a successful ADD save. It empties the rows and resets the totals, the
        /// payment, the settlement account, the description and the SN counter, but leaves the
        /// supplier, buyer, date, voucher number and discount rate as they are.
        /// </summary>
        private void ClearData()
        {
            try
            {
                mcolGoodsChose.Clear();
                txtTotalQty.Text = "0";
                txtTotalAmount.Text = "0";
                txtTotalAmountAfterDiscount.Text = "0";
                txtThisPayment.Text = "0";
                cboSettlementAccount.SelectedIndex = -1;
                txtDesc.Text = "";

                spOrderVoucherNo.Visibility = Visibility.Collapsed;

                mintSN = 0;
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
        }

        /// <summary>
        /// Recomputes the totals from the row strings each time. A row whose QTY or Amount can't be
        /// parsed throws, and the boxes stay as they were before the call. On a return the row
        /// values are negative, and so are the totals.
        /// </summary>
        private void UpdateTotalQtyAmount()
        {
            decimal decTotalQty = 0;
            decimal decTotalAmount = 0;

            decimal decDiscountRate = 0;
            decimal decTotalAmountAfterDisRateWhole = 0;

            try
            {
                for (int i = 0; i < mcolGoodsChose.Count; i++)
                {
                    decTotalQty += decimal.Parse(mcolGoodsChose[i].QTY);
                    decTotalAmount += decimal.Parse(mcolGoodsChose[i].Amount);
                }

                txtTotalRows.Text = mcolGoodsChose.Count.ToString();
                txtTotalQty.Text = Math.Round(decTotalQty, MyClass.Var.gSysParas.QtyDecimalPlaces).ToString();
                txtTotalAmount.Text = Math.Round(decTotalAmount, MyClass.Var.gSysParas.AmountDecimalPlaces).ToString();

                // An empty rate is taken as 100, a factor of 1, and written back into the box.
                if (txtDiscountRateWhole.Text.Length <= 0)
                {
                    txtDiscountRateWhole.Text = "100.00";
                }

                // The percentage becomes a factor. Example: "90" gives 0.90, and a total of 1000
                // becomes 900; "95.5" gives 0.955.
                decDiscountRate = decimal.Parse(txtDiscountRateWhole.Text) / 100;
                decTotalAmountAfterDisRateWhole = decTotalAmount * decDiscountRate;

                txtTotalAmountAfterDiscount.Text = Math.Round(decTotalAmountAfterDisRateWhole, MyClass.Var.gSysParas.AmountDecimalPlaces).ToString();
                // Any recomputation of the totals resets this payment to 0, so a payment entered
                // earlier has to be entered again after the rows change.
                txtThisPayment.Text = "0";
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
        }

        /// <summary>
        /// Handles the warehouse combo box inside a grid row. The chosen warehouse is first stored
        /// as the user's default, and only when it differs from the stored value. The combo box's
        /// Tag holds SN-GoodsID; without a Tag the handler stops after storing the default.
        /// </summary>
        private void cboWarehouseGrd_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string strSelectedWarehouseID;
            string strSelectedWarehouseName;

            string strOperateSN = null;
            string strOperateGoodsID = null;
         
            try
            {
                if ((sender as ComboBox).SelectedItem == null)
                {
                    return;
                }
                strSelectedWarehouseID = ((MyClass.WarehouseClass)(sender as ComboBox).SelectedItem).WarehouseID;
                strSelectedWarehouseName = ((MyClass.WarehouseClass)(sender as ComboBox).SelectedItem).WarehouseName;

                //最近一次选择的仓库，作为下次开仓库的默认值
                int intDefaultWarehouseID = MyClass.Var.giniLocalConfig.ReadInt("default_warehouse_id_for_pi", MyClass.Var.gUser.UserID.ToString(), -1);
                if (int.Parse(strSelectedWarehouseID) != intDefaultWarehouseID)
                {
                    MyClass.Var.giniLocalConfig.WriteInt("default_warehouse_id_for_pi", MyClass.Var.gUser.UserID.ToString(), int.Parse(strSelectedWarehouseID));
                }


                if ((sender as ComboBox).Tag != null)
                {
                    string strOperateKey = (sender as ComboBox).Tag.ToString();
                    strOperateSN = MyClass.PblFunction.SeparateStr(strOperateKey, 0, '-');
                    strOperateGoodsID = MyClass.PblFunction.SeparateStr(strOperateKey, 1, '-');
                }
                else
                {
                    return;
                }

                // The operated row's stock figure is looked up again for the newly chosen
                // warehouse.
                ShowInventory(strSelectedWarehouseID, strOperateSN, strOperateGoodsID);

                if (chkSynWarehouse.IsChecked == true)
                {
                    for (int i = 0; i < mcolGoodsChose.Count; i++)
                    {
                        // With chkSynWarehouse checked, the other enabled rows take the chosen id
                        // and name; disabled rows and the operated row itself are skipped.
                        if (mcolGoodsChose[i].IsEnabled == true && mcolGoodsChose[i].SN.Equals(strOperateSN) == false)
                        {
                            mcolGoodsChose[i].WarehouseID = strSelectedWarehouseID;
                            mcolGoodsChose[i].WarehouseName = strSelectedWarehouseName;
                        }
                    }
                }

               

            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
        }


        /// <summary>
        /// Opens the goods selection dialog modally, passing this control and the typed keywords.
        /// The totals are recomputed afterwards only if mblnNeedToRefreshTotalQTY was set, which in
        /// this file only AddToCart does.
        /// </summary>
        private void SelectGoods(string strKeywords = null)
        {
            try
            {
                GoodsFolder.SelectGoodsWindow sgWindow = new GoodsFolder.SelectGoodsWindow();
                sgWindow.Owner = Window.GetWindow(this) as MainWindow;
                sgWindow.ReceiveData(this, 4, strKeywords);
                sgWindow.ShowDialog();

                if (mblnNeedToRefreshTotalQTY == true)
                {
                    UpdateTotalQtyAmount();
                    mblnNeedToRefreshTotalQTY = false;
                }

            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
        }

        private void btnSelectGoods_Click(object sender, RoutedEventArgs e)
        {
            SelectGoods();
        }

        /// <summary>
        /// For a non-empty id, shows the supplier's outstanding amount from
        /// PurchaseClass.GetTotalDue. A null or empty id hides both debt fields, which is how the
        /// constructor starts.
        /// </summary>
        private void SupplierDue(string strSupplierID)
        {
            try
            {
                if (strSupplierID != null && strSupplierID.Length > 0)
                {
                    txtDebtTitle.Visibility = Visibility.Visible;
                    txtDebt.Visibility = Visibility.Visible;
                    txtDebt.Text = MyClass.PurchaseClass.GetTotalDue(strSupplierID);
                }
                else
                {
                    txtDebtTitle.Visibility = Visibility.Hidden;
                    txtDebt.Visibility = Visibility.Hidden;
                }
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
        }

        /// <summary>
        /// A null SelectedValue, as after cboSupplier_KeyUp sets SelectedIndex to -1, is ignored,
        /// so mstrSupplierID keeps the supplier chosen before.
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
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
        }

        /// <summary>
        /// With chkSynQTY checked, every enabled row other than the edited one gets the new
        /// quantity, and each enabled row's amount becomes the new quantity times its own price.
        /// Unchecked, only the edited row's amount is recomputed. Example: prices 10 and 4 and a
        /// typed quantity of 3 with sync on give amounts 30 and 12. The edited row's QTY is not
        /// assigned here.
        /// </summary>
        private void UpdateQty(string strSN, decimal decNewQTY)
        {
            try
            {
                for (int i = 0; i < mcolGoodsChose.Count; i++)
                {
                    if (chkSynQTY.IsChecked == true)
                    {
                        if (mcolGoodsChose[i].IsEnabled == true)
                        {
                            if (mcolGoodsChose[i].SN.Equals(strSN) == false)
                            {
                                mcolGoodsChose[i].QTY = decNewQTY.ToString();
                            }

                            mcolGoodsChose[i].Amount = Math.Round(decNewQTY * decimal.Parse(mcolGoodsChose[i].PriceAfterDiscount), MyClass.Var.gSysParas.AmountDecimalPlaces).ToString();
                        }
                    }
                    else
                    {
                        if (mcolGoodsChose[i].SN.Equals(strSN))
                        {
                            mcolGoodsChose[i].Amount = Math.Round(decNewQTY * decimal.Parse(mcolGoodsChose[i].PriceAfterDiscount), MyClass.Var.gSysParas.AmountDecimalPlaces).ToString();
                            break;
                        }
                    }
                }

                UpdateTotalQtyAmount();
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
        }

        /// <summary>
        /// Runs only while the quantity box has focus. An empty box or a lone minus sign is
        /// skipped, since neither parses as a number while a negative value is being typed. Tag
        /// carries the row's SN, and the rounded quantity goes on to UpdateQty.
        /// </summary>
        private void txtQTY_TextChanged(object sender, TextChangedEventArgs e)
        {
            string strNewQTY;
            decimal decNewQTY;
            try
            {
                if (mblnGotFocusQty == false)
                {
                    return;
                }

                TextBox tb = sender as TextBox;
                strNewQTY = tb.Text.Trim().ToString();
                if (strNewQTY.Length <= 0)
                {
                    return;
                }
                else if (strNewQTY.Equals("-"))
                {
                    return;
                }

                string strSN = tb.Tag.ToString();
                decNewQTY = Math.Round(decimal.Parse(strNewQTY), MyClass.Var.gSysParas.QtyDecimalPlaces);
                UpdateQty(strSN, decNewQTY);

            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
        }

        

        /// <summary>
        /// Recomputes the amount of the row with this SN from its quantity and the new price, then
        /// the totals. Example: quantity 4 and price 2.5 give 10.00 with two amount places. The
        /// price itself is not rounded here.
        /// </summary>
        private void txtUnitPriceAfterDiscount_TextChanged(object sender, TextChangedEventArgs e)
        {
            int intRow;
            decimal decNewUnitPrice, decNewQTY;
            try
            {
                if (mblnGotFocusDisPrice == false)
                {
                    return;
                }

                TextBox tb = sender as TextBox;
                string strNewPrice = tb.Text.Trim().ToString();
                if (strNewPrice.Length <= 0)
                {
                    return;
                }
                decNewUnitPrice = decimal.Parse(strNewPrice);

                string strSN = tb.Tag.ToString();

                for (intRow = 0; intRow < mcolGoodsChose.Count; intRow++)
                {
                    if (mcolGoodsChose[intRow].SN.Equals(strSN))
                    {
                        decNewQTY = decimal.Parse(mcolGoodsChose[intRow].QTY);
                        mcolGoodsChose[intRow].Amount = Math.Round(decNewQTY * decNewUnitPrice, MyClass.Var.gSysParas.AmountDecimalPlaces).ToString();

                        break;
                    }
                }


                UpdateTotalQtyAmount();
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
        }


        /// <summary>
        /// Reverse calculation: the price becomes the amount divided by the quantity, rounded to
        /// PriceDecimalPlaces, while the typed amount is kept. Example: amount 100 and quantity 3
        /// give a price of 33.33 with two places, and the amount stays 100. A quantity of 0 returns
        /// at once, with no price or totals update.
        /// </summary>
        private void UpdateAmount(string strSN, decimal decAmount)
        {
            int intRow;
            decimal decNewPrice, decQTY;
            try
            {
                decNewPrice = 0;

                for (intRow = 0; intRow < mcolGoodsChose.Count; intRow++)
                {
                    if (mcolGoodsChose[intRow].SN.Equals(strSN))
                    {
                        decQTY = decimal.Parse(mcolGoodsChose[intRow].QTY);
                        if (decQTY == 0)
                        {
                            return;
                        }
                        decNewPrice = Math.Round(decAmount / decQTY, MyClass.Var.gSysParas.PriceDecimalPlaces);
                        mcolGoodsChose[intRow].PriceAfterDiscount = decNewPrice.ToString();

                        break;
                    }
                }


                UpdateTotalQtyAmount();
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
        }

        /// <summary>
        /// Same gating as txtQTY_TextChanged, applied to the amount box; the rounded amount goes on
        /// to UpdateAmount.
        /// </summary>
        private void txtAmount_TextChanged(object sender, TextChangedEventArgs e)
        {
            string strNewAmount;
            decimal decNewAmount;
            try
            {
                if (mblnGotFocusAmount == false)
                {
                    return;
                }

                TextBox tb = sender as TextBox;
                strNewAmount = tb.Text.Trim().ToString();
                if (strNewAmount.Length <= 0)
                {
                    return;
                }
                else if (strNewAmount.Equals("-"))
                {
                    return;
                }

                string strSN = tb.Tag.ToString();
                decNewAmount = Math.Round(decimal.Parse(strNewAmount), MyClass.Var.gSysParas.AmountDecimalPlaces);
                UpdateAmount(strSN, decNewAmount);

            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
        }
        

        /// <summary>
        /// Recomputes the after-discount total while the rate is typed: the rate divided by 100,
        /// times txtTotalAmount. Example: total 1200 and rate 85 give 1020.00. This payment is
        /// reset to 0.
        /// </summary>
        private void txtDiscountRateWhole_TextChanged(object sender, TextChangedEventArgs e)
        {
            decimal decDiscountRate = 0;
            decimal decTotalAmount = 0;
            try
            {

                if (mblnGotFocusRateForWhole == false)
                {
                    return;
                }


                string strDiscountRate = txtDiscountRateWhole.Text.Trim().ToString(); ;

                if (strDiscountRate.Length <= 0)
                {
                    return;
                }

                

                decDiscountRate = decimal.Parse(strDiscountRate) / 100;
                decTotalAmount = decimal.Parse(txtTotalAmount.Text);

                txtTotalAmountAfterDiscount.Text = Math.Round(decTotalAmount * decDiscountRate, MyClass.Var.gSysParas.AmountDecimalPlaces).ToString();

                if (txtThisPayment != null)
                {
                    txtThisPayment.Text = "0";
                }
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
        }

        /// <summary>
        /// Reverse calculation: the typed after-discount total gives the rate as a percentage of
        /// txtTotalAmount, rounded to two places. Example: total 800 and 760 typed give 95.00. A
        /// typed 0 is ignored. When the total is not positive, as on a return, the rate stays
        /// unchanged but this payment is still reset to 0.
        /// </summary>
        private void txtTotalAmountAfterDiscount_TextChanged(object sender, TextChangedEventArgs e)
        {
            decimal decDiscountRate = 0;
            decimal decTotalAmountAfterDiscount = 0;
            decimal decTotalAmount = 0;

            try
            {

                if (mblnGotFocusTotalDisAmount == false)
                {
                    return;
                }

                if (txtDiscountRateWhole == null)
                {
                    return;
                }

                string strTotalAmountAfterDiscount = (sender as TextBox).Text.Trim().ToString();

                if (strTotalAmountAfterDiscount.Length <= 0)
                {
                    return;
                }
                else if (strTotalAmountAfterDiscount.Equals("-"))
                {
                    return;
                }

                decTotalAmountAfterDiscount = Math.Round(decimal.Parse(strTotalAmountAfterDiscount), MyClass.Var.gSysParas.AmountDecimalPlaces);
                if (decTotalAmountAfterDiscount == 0)
                {
                    return;
                }

                decTotalAmount = Math.Round(decimal.Parse(txtTotalAmount.Text), MyClass.Var.gSysParas.AmountDecimalPlaces);
                if (decTotalAmount > 0)
                {
                    txtDiscountRateWhole.Text = Math.Round(decTotalAmountAfterDiscount / decTotalAmount * 100, 2).ToString();
                }

                txtThisPayment.Text = "0";
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
        }

        /// <summary>
        /// Updates the stock figure of the row with this SN for the given warehouse, in the unit
        /// the row currently uses.
        /// </summary>
        private void ShowInventory(string strWarehouseID, string strSN, string strGoodsID)
        {
            try
            {
                for (int i = 0; i < mcolGoodsChose.Count; i++)
                {
                    if (mcolGoodsChose[i].SN.Equals(strSN))
                    {
                        mcolGoodsChose[i].QTYInStock = MyClass.GoodsClass.GetInventory(strGoodsID, mcolGoodsChose[i].UnsingSmallUnit, true, false, strWarehouseID);
                        break;                        
                    }
                }
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
        }

        /// <summary>
        /// Toggles a row between its small and big unit. The price is replaced by the latest
        /// purchase price for the new unit and the amount is recomputed, but the quantity number
        /// stays the same: 2 in the small unit becomes 2 in the big unit. The totals, and with them
        /// the payment reset, and the stock figure for the row's warehouse follow.
        /// </summary>
        private void imgSwitchUnit_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            int i;
            string strSmallUnitID, strSmallUnitName, strBigUnitID, strBigUnitName;
            string strGoodsID;

            try
            {
                MyClass.MysqlClass.CloseCnn();

                string strOperateKey = (sender as Image).Tag.ToString();
                string strSaleTypeID;
                string strSaleTypeName;
                string strSN;
                strSN = MyClass.PblFunction.SeparateStr(strOperateKey, 0, '-');
                strGoodsID = MyClass.PblFunction.SeparateStr(strOperateKey, 1, '-');

                for (i = 0; i < mcolGoodsChose.Count; i++)
                {
                    if (mcolGoodsChose[i].SN.Equals(strSN))
                    {
                        strSaleTypeID = mcolGoodsChose[i].UnitID;
                        strSaleTypeName = mcolGoodsChose[i].UnitName;

                        strSmallUnitID = mcolGoodsChose[i].SmallUnitID;
                        strSmallUnitName = mcolGoodsChose[i].SmallUnitName;
                        strBigUnitID = mcolGoodsChose[i].BigUnitID;
                        strBigUnitName = mcolGoodsChose[i].BigUnitName;


                        // Example: a row in its small unit moves to the big unit and
                        // UnsingSmallUnit becomes false. A row whose unit id is anything other
                        // than the small unit moves back to the small unit.
                        if (strSaleTypeID.Equals(strSmallUnitID))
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

                        // SysFunction.GetLatestPurchasePrice supplies the new price for the goods
                        // in the new unit, replacing any price that was typed.
                        mcolGoodsChose[i].PriceAfterDiscount = MyClass.SysFunction.GetLatestPurchasePrice(strGoodsID, mcolGoodsChose[i].UnitID, mcolGoodsChose[i].UnsingSmallUnit);
                        mcolGoodsChose[i].Amount = Math.Round(decimal.Parse(mcolGoodsChose[i].PriceAfterDiscount) * decimal.Parse(mcolGoodsChose[i].QTY), MyClass.Var.gSysParas.AmountDecimalPlaces).ToString();

                        UpdateTotalQtyAmount();


                        mcolGoodsChose[i].QTYInStock = MyClass.GoodsClass.GetInventory(strGoodsID, mcolGoodsChose[i].UnsingSmallUnit, true, false, mcolGoodsChose[i].WarehouseID);

                        break;
                    }
                }
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
            finally
            {
                MyClass.MysqlClass.CloseCnn();
            }
        }

        /// <summary>
        /// Removes the row with this SN. In edit mode a saved row is also queued in mcolGoodsRemove,
        /// so SavePIDetail deletes its stock_io record. Rows added in this session have no record
        /// and are not queued.
        /// </summary>
        private void imgRemove_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                string strOperateKey = (sender as Image).Tag.ToString();
                string strSN = MyClass.PblFunction.SeparateStr(strOperateKey, 0, '-');

                for (int i = 0; i < mcolGoodsChose.Count; i++)
                {
                    if (mcolGoodsChose[i].SN.Equals(strSN))
                    {
                        if (mintOPType == Mode.OPType.MODIFY && mcolGoodsChose[i].DetailID != null)
                        {
                            mcolGoodsRemove.Add(mcolGoodsChose[i]);
                        }



                        // After the optional queuing, the row is dropped and the totals are
                        // recomputed, which also resets this payment to 0.
                        mcolGoodsChose.RemoveAt(i);
                        UpdateAllRowNo();
                        UpdateTotalQtyAmount();

                        break;
                    }
                }
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
        }

        /// <summary>
        /// Returns the highest piid created by the current user for the current owner. HandlePrint
        /// calls it right after saving a new voucher and takes that voucher as the newest one.
        /// </summary>
        private string GetPIIDAfterAdd()
        {
            string strPIID = null;
            try
            {   //pi should can be seen by all users who own the owner_id.
                strPIID = MyClass.MysqlClass.GetOneFieldValue("select max(piid) as max_id from pi " +
                    " where owner_id=" + MyClass.Var.gstrOwnerID+
                    " and created_by=" + MyClass.Var.gUser.UserID.ToString());
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }

            return strPIID;
        }

        /// <summary>
        /// The voucher-number panels follow the intOPType argument, but the column block tests the
        /// field mintOPType; ReceiveData assigns the field before calling, so the two agree there.
        /// Columns 11 to 13 are visible only in FROM_ORDER mode, and the header of column 14
        /// switches between two language texts.
        /// </summary>
        private void SetCtrlsVisible(int intOPType)
        {
            try
            {
                switch (intOPType)
                {
                    case Mode.OPType.ADD:
                        spSaleVoucherNo.Visibility = Visibility.Collapsed;
                        spOrderVoucherNo.Visibility = Visibility.Collapsed;

                        break;

                    case Mode.OPType.MODIFY:
                    case Mode.OPType.VIEW:
                        spSaleVoucherNo.Visibility = Visibility.Visible;
                        spOrderVoucherNo.Visibility = Visibility.Collapsed;
                        break;

                    case Mode.OPType.FROM_ORDER:
                        spSaleVoucherNo.Visibility = Visibility.Collapsed;
                        spOrderVoucherNo.Visibility = Visibility.Visible;
                        break;

                    default:
                        break;
                }

                if (mintOPType == Mode.OPType.FROM_ORDER)
                {
                    grd.Columns[11].Visibility = Visibility.Visible;
                    grd.Columns[12].Visibility = Visibility.Visible;
                    grd.Columns[13].Visibility = Visibility.Visible;

                    grd.Columns[14].Header = MyClass.PblFunction.ReadTextFromLanguage("10580");
                }
                else
                {
                    grd.Columns[11].Visibility = Visibility.Collapsed;
                    grd.Columns[12].Visibility = Visibility.Collapsed;
                    grd.Columns[13].Visibility = Visibility.Collapsed;

                    grd.Columns[14].Header = MyClass.PblFunction.ReadTextFromLanguage("10100");
                }
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
        }

        /// <summary>
        /// Entry point after construction. It records the mode, the return flag and the voucher or
        /// order id, loads data for that mode and then applies the mode-dependent visibility and
        /// permissions. Because loading runs first, SetCtrlsVisible and Permission(int) override
        /// anything the loaders set on the controls those two touch.
        /// </summary>
        public void ReceiveData(int intOPType, string strID, bool blnIsReturn = false)
        {
            try
            {
                if (blnIsReturn == true)
                {
                    gintOPTypeReturn = intOPType;
                    gstrPIIDReturn = strID;
                }
                else
                {
                    gintOPType = intOPType;
                    gstrPIID = strID;
                }

                
                mintOPType = intOPType;
                mblnIsReturn = blnIsReturn;

                // Cleared on every call so an earlier order link does not carry over; MODIFY, VIEW
                // and FROM_ORDER set it again below.
                mstrPOID = null;  

                MyClass.SysFunction.SetSaveButtonContent(btnSave, intOPType);

                // A new voucher starts with the settlement account hidden; it appears once a
                // payment other than 0 is entered.
                if (mintOPType == Mode.OPType.ADD)
                {
                    txtSA.Visibility = Visibility.Hidden;
                    cboSettlementAccount.Visibility = Visibility.Hidden;
                }
                else if (mintOPType == Mode.OPType.MODIFY || mintOPType == Mode.OPType.VIEW)
                {
                    // The connection is closed once here, and the three loaders are called with
                    // false so they don't close it again before their query.
                    MyClass.MysqlClass.CloseCnn();

                    mstrPIID = strID;
                    // LoadBaseInfo may replace this order id with pi.poid when that column is not
                    // NULL.
                    mstrPOID = MyClass.PurchaseClass.GetPOIDByPIID(strID);


                    LoadBaseInfo(mstrPIID, false);
                    LoadDetail(mstrPIID, false);
                    LoadAmount(mstrPIID, false);

                    if (mintOPType == Mode.OPType.MODIFY)
                    {                        
                        // The baseline hash is taken after the header, rows and totals are loaded,
                        // so NeedSave reports a change only for later edits. It is taken only in
                        // MODIFY mode.
                        mstrOldFlagForNeedSave = GetFlagForNeedSave();
                    }
                }
                else if (mintOPType == Mode.OPType.FROM_ORDER)
                {
                    txtSA.Visibility = Visibility.Hidden;
                    cboSettlementAccount.Visibility = Visibility.Hidden;
                    MyClass.MysqlClass.CloseCnn();

                    mstrPOID = strID;

                    // For an order, UpdateTotalQtyAmount sums the rows before LoadAmountByOrderID
                    // sets the discount rate.
                    LoadBaseInfoByOrderID(mstrPOID, false);
                    LoadDetailByOrderID(mstrPOID, false);
                    UpdateTotalQtyAmount();
                    LoadAmountByOrderID(mstrPOID, false);
                }

                SetCtrlsVisible(intOPType);

                Permission(intOPType);

                txtTotalRows.Text = mcolGoodsChose.Count.ToString();
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
            finally
            {
                MyClass.MysqlClass.CloseCnn();
            }
        }


                

        /// <summary>
        /// Writes the pi header inside the transaction. ADD and FROM_ORDER insert a new row marked
        /// valid, with the creator, the order id and the return flag; any other mode updates the
        /// row with id mstrPIID. Returns the affected row count, or -1 after an error or when no id
        /// is set for an update. Parameters are filled by index, so each value must match the order
        /// of the Add calls.
        /// </summary>
        private int SavePI(MySqlTransaction transaction, string strSupplierID, string strBuyerID, string strVoucherDate, string strDesc,
            string strThisPayment, string strAccountID, string strVoucherNo, string strDeduceDeposit)
        {
            MySqlCommand command;

            int intRes = 0;
            string strSQL = null;

            string strIsReturn = "0";
            try
            {
                if (mblnIsReturn == true)
                {
                    strIsReturn = "1";
                }
                else
                {
                    strIsReturn = "0";
                }
                command = new MySqlCommand();
                command.Connection = MyClass.MysqlClass.Connection;
                //新建进货单
                if (mintOPType == Mode.OPType.ADD || mintOPType == Mode.OPType.FROM_ORDER)
                {
                    // The insert leaves modified_by and modified_datetime unset; the update branch
                    // sets both from the current user and the current time.
                    strSQL = "insert pi(owner_id,supplier_id,is_valid,voucher_no,voucher_date,description,this_payment,settlement_account_id,total_qty,total_amount,total_amount_after_discount,discount_rate_for_whole,created_by,poid,is_return,buyer_id)" +
                    "value(@owner_id,@supplier_id,@is_valid,@voucher_no,@voucher_date,@description,@this_payment,@settlement_account_id,@total_qty,@total_amount,@total_amount_after_discount,@discount_rate_for_whole,@created_by,@poid,@is_return,@buyer_id)";
                    command.Parameters.Add("@owner_id", MySqlDbType.Int32);
                    command.Parameters.Add("@supplier_id", MySqlDbType.Int32);
                    command.Parameters.Add("@is_valid", MySqlDbType.Int32);
                    command.Parameters.Add("@voucher_no", MySqlDbType.VarChar);

                    command.Parameters.Add("@voucher_date", MySqlDbType.VarChar);
                    command.Parameters.Add("@description", MySqlDbType.VarChar);
                    command.Parameters.Add("@this_payment", MySqlDbType.Decimal);
                    command.Parameters.Add("@settlement_account_id", MySqlDbType.Int32);
                    command.Parameters.Add("@total_qty", MySqlDbType.Decimal);

                    command.Parameters.Add("@total_amount", MySqlDbType.Decimal);
                    command.Parameters.Add("@total_amount_after_discount", MySqlDbType.Decimal);
                    command.Parameters.Add("@discount_rate_for_whole", MySqlDbType.Decimal);
                    command.Parameters.Add("@created_by", MySqlDbType.Int32);
                    command.Parameters.Add("@poid", MySqlDbType.Int32);
                    command.Parameters.Add("@is_return", MySqlDbType.Int32);

                    command.Parameters.Add("@buyer_id", MySqlDbType.Int32);

                    command.Parameters[0].Value = MyClass.Var.gstrOwnerID;
                    command.Parameters[1].Value = strSupplierID;
                    command.Parameters[2].Value = 1;
                    command.Parameters[3].Value = strVoucherNo;

                    command.Parameters[4].Value = strVoucherDate;
                    command.Parameters[5].Value = strDesc;
                    command.Parameters[6].Value = strThisPayment;
                    command.Parameters[7].Value = strAccountID;
                    // The totals come from the text boxes as shown, with their rounding, and are
                    // not recomputed from the rows.
                    command.Parameters[8].Value = txtTotalQty.Text;

                    command.Parameters[9].Value = txtTotalAmount.Text;
                    command.Parameters[10].Value = txtTotalAmountAfterDiscount.Text;
                    command.Parameters[11].Value = txtDiscountRateWhole.Text;
                    command.Parameters[12].Value = MyClass.Var.gUser.UserID;
                    command.Parameters[13].Value = mstrPOID;
                    command.Parameters[14].Value = strIsReturn;

                    command.Parameters[15].Value = strBuyerID;
                }
                else//编辑进货单
                {
                    // An update without a voucher id shows a message and returns -1, and Save then
                    // rolls back before anything else has been written.
                    if (mstrPIID == null || mstrPIID.Length <= 0)
                    {
                        intRes = -1;
                        MessageBox.Show(MyClass.PblFunction.ReadTextFromLanguage("30214"));
                        return intRes;
                    }

                    strSQL = "update pi set " +
                        " supplier_id=@supplier_id,voucher_date=@voucher_date,description=@description, this_payment=@this_payment,settlement_account_id=@settlement_account_id," +
                        "total_qty=@total_qty,total_amount=@total_amount,total_amount_after_discount=@total_amount_after_discount,discount_rate_for_whole=@discount_rate_for_whole," +
                        "modified_by=@modified_by,modified_datetime=@modified_datetime,buyer_id=@buyer_id " +
                        " where piid = @piid";
                    command.Parameters.Add("@supplier_id", MySqlDbType.Int32);
                    command.Parameters.Add("@voucher_date", MySqlDbType.VarChar);
                    command.Parameters.Add("@description", MySqlDbType.VarChar);
                    command.Parameters.Add("@this_payment", MySqlDbType.Decimal);
                    command.Parameters.Add("@settlement_account_id", MySqlDbType.Decimal);

                    command.Parameters.Add("@total_qty", MySqlDbType.Decimal);
                    command.Parameters.Add("@total_amount", MySqlDbType.Decimal);
                    command.Parameters.Add("@total_amount_after_discount", MySqlDbType.Decimal);
                    command.Parameters.Add("@discount_rate_for_whole", MySqlDbType.Decimal);
                    command.Parameters.Add("@modified_by", MySqlDbType.Int32);
                    command.Parameters.Add("@modified_datetime", MySqlDbType.VarChar);
                    command.Parameters.Add("@buyer_id", MySqlDbType.Int32);

                    command.Parameters.Add("@piid", MySqlDbType.Int32);

                    command.Parameters[0].Value = strSupplierID;
                    command.Parameters[1].Value = strVoucherDate;
                    command.Parameters[2].Value = strDesc;
                    command.Parameters[3].Value = strThisPayment;
                    command.Parameters[4].Value = strAccountID;

                    command.Parameters[5].Value = txtTotalQty.Text;
                    command.Parameters[6].Value = txtTotalAmount.Text;
                    command.Parameters[7].Value = txtTotalAmountAfterDiscount.Text;
                    command.Parameters[8].Value = txtDiscountRateWhole.Text;
                    command.Parameters[9].Value = MyClass.Var.gUser.UserID;
                    command.Parameters[10].Value = MyClass.PblFunction.FormatDateTime(DateTime.Now);
                    command.Parameters[11].Value = strBuyerID;

                    command.Parameters[12].Value = mstrPIID;
                }
                command.CommandText = strSQL;
                command.Transaction = transaction;
                intRes = command.ExecuteNonQuery();

            }
            catch (Exception err)
            {
                intRes = -1;
                MessageBox.Show(err.Message);
            }

            return intRes;
        }

        /// <summary>
        /// Writes the money record of this voucher: type 13 with a return brief on a return,
        /// otherwise type 12. due_added is the after-discount total minus this payment. As in
        /// SavePI, ADD and FROM_ORDER insert, and the other modes update the existing record.
        /// </summary>
        private int SaveMoneyInAndOutData(MySqlTransaction transaction, string strSupplierID, string strPIID, string strVoucherDate, string strAmount,
            string strThisPayment, string strAccountID)
        {
            MySqlCommand command;

            int intRes = 0;
            int intVoucherType;
            string strSQL = null;
            string strBrief = null;

            try
            {
                if (mblnIsReturn == true)
                {
                    intVoucherType = 13;
                    strBrief = "采购退货退款";
                }
                else
                {
                    intVoucherType = 12;
                    strBrief = "采购支出";
                }

                string strDueAdded;
                if (mblnIsReturn == true)
                {
                    // On a return both values are taken as absolute values. Example: amount -500
                    // and payment -200 give 300, stored as -300. On a purchase, 500 and 200 give
                    // 300 directly.
                    decimal decDueAdded = Math.Round(Math.Abs(decimal.Parse(strAmount)) - Math.Abs(decimal.Parse(strThisPayment)), MyClass.Var.gSysParas.AmountDecimalPlaces);
                    strDueAdded = decDueAdded.ToString();
                    // The minus sign is added only to a difference other than 0, so a fully
                    // settled return stores 0 rather than -0.
                    if (decDueAdded != 0)
                    {
                        strDueAdded = "-" + decDueAdded.ToString(); ;
                    }
                }
                else
                {
                    strDueAdded = Math.Round(decimal.Parse(strAmount) - decimal.Parse(strThisPayment), MyClass.Var.gSysParas.AmountDecimalPlaces).ToString();
                }

       
                command = new MySqlCommand();
                command.Connection = MyClass.MysqlClass.Connection;

                //新建进货单
                if (mintOPType == Mode.OPType.ADD || mintOPType == Mode.OPType.FROM_ORDER)
                {

                    // The record is tied to the voucher by voucher_id and voucher_type_id, the
                    // same pair the update branch below uses to find it.
                    strSQL = "insert money_io(owner_id,customer_supplier_id,voucher_type_id,voucher_id,voucher_date,amount,paid,settlement_account_id,due_added,created_by,brief)" +
                                 "value(@owner_id,@customer_supplier_id,@voucher_type_id,@voucher_id,@voucher_date,@amount,@paid,@settlement_account_id,@due_added,@created_by,@brief)";
                    command.Parameters.Add("@owner_id", MySqlDbType.Int32);
                    command.Parameters.Add("@customer_supplier_id", MySqlDbType.Int32);
                    command.Parameters.Add("@voucher_type_id", MySqlDbType.Int32);
                    command.Parameters.Add("@voucher_id", MySqlDbType.VarChar);
                    command.Parameters.Add("@voucher_date", MySqlDbType.VarChar);
                    command.Parameters.Add("@amount", MySqlDbType.VarChar);
                    command.Parameters.Add("@paid", MySqlDbType.Decimal);
                    command.Parameters.Add("@settlement_account_id", MySqlDbType.Int32);
                    command.Parameters.Add("@due_added", MySqlDbType.Decimal);
                    command.Parameters.Add("@created_by", MySqlDbType.Int32);
                    command.Parameters.Add("@brief", MySqlDbType.VarChar);


                    command.Parameters[0].Value = MyClass.Var.gstrOwnerID;
                    command.Parameters[1].Value = strSupplierID;
                    command.Parameters[2].Value = intVoucherType;
                    command.Parameters[3].Value = strPIID;
                    command.Parameters[4].Value = strVoucherDate;
                    command.Parameters[5].Value = strAmount;
                    command.Parameters[6].Value = strThisPayment;
                    command.Parameters[7].Value = strAccountID;
                    command.Parameters[8].Value = strDueAdded;

                    command.Parameters[9].Value = MyClass.Var.gUser.UserID;
                    command.Parameters[10].Value = strBrief;

                }
                else//编辑进货单
                {
                    strSQL = "update money_io set " +
                        " customer_supplier_id=@customer_supplier_id,voucher_date=@voucher_date,amount=@amount,paid=@paid,settlement_account_id=@settlement_account_id," +
                        "due_added=@due_added,modified_by=@modified_by,modified_datetime=@modified_datetime, brief=@brief" +
                        " where voucher_id = @voucher_id and voucher_type_id=@voucher_type_id";
                    command.Parameters.Add("@customer_supplier_id", MySqlDbType.Int32);
                    command.Parameters.Add("@voucher_date", MySqlDbType.VarChar);
                    command.Parameters.Add("@amount", MySqlDbType.Decimal);
                    command.Parameters.Add("@paid", MySqlDbType.Decimal);
                    command.Parameters.Add("@settlement_account_id", MySqlDbType.Int32);

                    command.Parameters.Add("@due_added", MySqlDbType.Decimal);

                    command.Parameters.Add("@modified_by", MySqlDbType.Int32);
                    command.Parameters.Add("@modified_datetime", MySqlDbType.VarChar);
                    command.Parameters.Add("@brief", MySqlDbType.VarChar);

                    command.Parameters.Add("@voucher_id", MySqlDbType.Int32);
                    command.Parameters.Add("@voucher_type_id", MySqlDbType.Int32);

                    command.Parameters[0].Value = strSupplierID;
                    command.Parameters[1].Value = strVoucherDate;
                    command.Parameters[2].Value = strAmount;
                    command.Parameters[3].Value = strThisPayment;
                    command.Parameters[4].Value = strAccountID;

                    command.Parameters[5].Value = strDueAdded;

                    command.Parameters[6].Value = MyClass.Var.gUser.UserID;
                    command.Parameters[7].Value = MyClass.PblFunction.FormatDateTime(DateTime.Now);
                    command.Parameters[8].Value = strBrief;

                    command.Parameters[9].Value = strPIID;
                    command.Parameters[10].Value = intVoucherType;

                }
                command.CommandText = strSQL;
                command.Transaction = transaction;
                intRes = command.ExecuteNonQuery();

            }
            catch (Exception err)
            {
                intRes = -1;
                MessageBox.Show(err.Message);
            }

            return intRes;
        }

        /// <summary>
        /// Writes the rows to stock_io. For ADD and FROM_ORDER it first finds the new header; for
        /// MODIFY it deletes the queued removed rows. Each row is then inserted when new and
        /// updated by DetailID otherwise. Returns the result of the last command, or -1 when a step
        /// fails.
        /// </summary>
        private int SavePIDetail(MySqlTransaction transaction, string strSupplierID, string strVoucherNo)
        {
            int i;
            int intRes = -1;
            int intVoucherType;
            string strPIID = null;
            string strSQL;

            string strDoQTY, strDiscountRate;
            bool blnSave = false;

            try
            {
                //获取进货类型
                if (mblnIsReturn == true)
                {
                    intVoucherType = 13;
                }
                else
                {
                    intVoucherType = 12;
                }

                if (mintOPType == Mode.OPType.ADD || mintOPType == Mode.OPType.FROM_ORDER)
                {
                    // Finds the header SavePI has just inserted by owner, supplier and new voucher
                    // number; an empty result stops with a message and -1.
                    strSQL = "select piid from pi where owner_id= " + MyClass.Var.gstrOwnerID + " and supplier_id=" + strSupplierID + " and voucher_no=" + MyClass.PblFunction.SngQuote(strVoucherNo);
                    strPIID = MyClass.MysqlClass.GetOneFieldValue(strSQL);
                    if (strPIID.Length <= 0)
                    {
                        MessageBox.Show(MyClass.PblFunction.ReadTextFromLanguage("30214"));
                        return intRes;
                    }
                }
                else if (mintOPType == Mode.OPType.MODIFY)
                {
                    strPIID = mstrPIID;

                    // Deletions come first, each through MysqlClass.ExecuteSQL, and a -1 result
                    // stops the save.
                    for (i = 0; i < mcolGoodsRemove.Count; i++)
                    {
                        strSQL = "delete from stock_io where row_id=" + mcolGoodsRemove[i].DetailID;
                        intRes = MyClass.MysqlClass.ExecuteSQL(strSQL);
                        if (intRes == -1)
                        {
                            return intRes;
                        }
                    }
                }


                for (i = 0; i < mcolGoodsChose.Count; i++)
                {
                    MySqlCommand command = new MySqlCommand();

                    // ADD and FROM_ORDER insert every row; MODIFY inserts only rows added in this
                    // session and updates the rest.
                    if (mintOPType == Mode.OPType.ADD || mintOPType == Mode.OPType.FROM_ORDER)
                    {
                        blnSave = true;
                    }
                    else if (mintOPType == Mode.OPType.MODIFY)
                    {
                        if (mcolGoodsChose[i].IsNewAdded == true)
                        { 
                            blnSave = true;
                        }
                        else
                        {
                            blnSave = false;
                        }
                    }

                    if (blnSave == true)
                    {
                        strSQL = "insert stock_io(owner_id,voucher_type_id,voucher_id,voucher_date,warehouse_id,goods_id,unit_id,qty,qty_small_unit,is_small_unit,unit_price,discount_rate,price_after_discount,amount,remark)" +
                        "value(@owner_id,@voucher_type_id,@voucher_id,@voucher_date,@warehouse_id,@goods_id,@unit_id,@qty,@qty_small_unit,@is_small_unit,@unit_price,@discount_rate,@price_after_discount,@amount,@remark)";
                        // Every insert shares the owner, the voucher type, the voucher id and the
                        // voucher date; the date comes from dateVoucher, so all rows carry the
                        // header date.
                        command.CommandText = strSQL;
                        command.Connection = MyClass.MysqlClass.Connection;
                        command.Transaction = transaction;

                        command.Parameters.Add("@owner_id", MySqlDbType.Int32);
                        command.Parameters.Add("@voucher_type_id", MySqlDbType.Int32);
                        command.Parameters.Add("@voucher_id", MySqlDbType.Int32);
                        command.Parameters.Add("@voucher_date", MySqlDbType.VarChar);
                        command.Parameters.Add("@warehouse_id", MySqlDbType.Int32);
                        command.Parameters.Add("@goods_id", MySqlDbType.Int32);
                        command.Parameters.Add("@unit_id", MySqlDbType.Int32);
                        command.Parameters.Add("@qty", MySqlDbType.Decimal);
                        command.Parameters.Add("@qty_small_unit", MySqlDbType.Decimal);
                        command.Parameters.Add("@is_small_unit", MySqlDbType.Int32);
                        command.Parameters.Add("@unit_price", MySqlDbType.Decimal);
                        command.Parameters.Add("@discount_rate", MySqlDbType.Decimal);
                        command.Parameters.Add("@price_after_discount", MySqlDbType.Decimal);
                        command.Parameters.Add("@amount", MySqlDbType.Decimal);
                        command.Parameters.Add("@remark", MySqlDbType.VarChar);


                        command.Parameters[0].Value = MyClass.Var.gstrOwnerID;
                        command.Parameters[1].Value = intVoucherType;
                        command.Parameters[2].Value = strPIID;
                        command.Parameters[3].Value = MyClass.PblFunction.FormatDate( dateVoucher.SelectedDate.Value);
                        command.Parameters[4].Value = mcolGoodsChose[i].WarehouseID;

                        command.Parameters[5].Value = mcolGoodsChose[i].GoodsID;
                        command.Parameters[6].Value = mcolGoodsChose[i].UnitID;

                        // The stored sign comes from mblnIsReturn, not from the typed text: the
                        // absolute quantity is taken and a minus sign is added on a return.
                        // Example: 3 typed on a return is stored as -3.
                        strDoQTY = Math.Abs(decimal.Parse(mcolGoodsChose[i].QTY)).ToString();
                        if (mblnIsReturn == true)
                        {
                            strDoQTY = "-" + strDoQTY;
                        }

                        command.Parameters[7].Value = strDoQTY;

                        // Small-unit rows store the quantity again as qty_small_unit, with
                        // is_small_unit 1. Big-unit rows convert by UnitConversionRate: 2 at a
                        // rate of 12 stores 24, or -24 on a return, with is_small_unit 0, and a
                        // rate of 0 stores 0. The is_small_unit value is held in strDiscountRate.
                        if (mcolGoodsChose[i].UnsingSmallUnit == true)
                        {
                            command.Parameters[8].Value = command.Parameters[7].Value;
                            strDiscountRate = "1";
                            command.Parameters[9].Value = strDiscountRate;
                        }
                        else
                        {
                            strDiscountRate = "0";
                            if (mcolGoodsChose[i].UnitConversionRate != 0)
                            {

                                strDoQTY = Math.Abs(decimal.Parse(mcolGoodsChose[i].QTY) * mcolGoodsChose[i].UnitConversionRate).ToString();
                                if (mblnIsReturn == true)
                                {
                                    strDoQTY = "-" + strDoQTY;
                                }

                                command.Parameters[8].Value = strDoQTY;
                            }
                            else
                            {
                                command.Parameters[8].Value = "0";
                            }

                            command.Parameters[9].Value = strDiscountRate;
                        }

                        // unit_price and price_after_discount both receive the row's price, and
                        // discount_rate is stored as a fixed 100.
                        command.Parameters[10].Value = mcolGoodsChose[i].PriceAfterDiscount;

                        command.Parameters[11].Value = 100;
                        command.Parameters[12].Value = mcolGoodsChose[i].PriceAfterDiscount;


                        command.Parameters[13].Value = mcolGoodsChose[i].Amount;
                        command.Parameters[14].Value = mcolGoodsChose[i].Remark;


                        intRes = command.ExecuteNonQuery();
                        // An insert must affect at least one row; a result of 0 or less returns
                        // -1, and Save then rolls back.
                        if (intRes <= 0)
                        {
                            return -1;
                        }

                        
                    }
                    else//修改与更新
                    {
                        // Existing rows are updated by their stock_io row_id, and the owner,
                        // voucher type and voucher id are not rewritten. Sign and unit conversion
                        // follow the insert branch.
                        strSQL = "update stock_io set " +
                        " voucher_date=@voucher_date,warehouse_id=@warehouse_id,goods_id=@goods_id,unit_id=@unit_id,qty=@qty,qty_small_unit=@qty_small_unit,is_small_unit=@is_small_unit," +
                        "unit_price=@unit_price,discount_rate=@discount_rate,price_after_discount=@price_after_discount,amount=@amount,remark=@remark" +
                        " where row_id = @row_id";
                        command.CommandText = strSQL;
                        command.Connection = MyClass.MysqlClass.Connection;
                        command.Transaction = transaction;


                        command.Parameters.Add("@voucher_date", MySqlDbType.VarChar);
                        command.Parameters.Add("@warehouse_id", MySqlDbType.VarChar);
                        command.Parameters.Add("@goods_id", MySqlDbType.VarChar);
                        command.Parameters.Add("@unit_id", MySqlDbType.VarChar);
                        command.Parameters.Add("@qty", MySqlDbType.VarChar);
                        command.Parameters.Add("@qty_small_unit", MySqlDbType.VarChar);
                        command.Parameters.Add("@is_small_unit", MySqlDbType.VarChar);
                        command.Parameters.Add("@unit_price", MySqlDbType.VarChar);
                        command.Parameters.Add("@discount_rate", MySqlDbType.VarChar);
                        command.Parameters.Add("@price_after_discount", MySqlDbType.VarChar);
                        command.Parameters.Add("@amount", MySqlDbType.VarChar);
                        command.Parameters.Add("@remark", MySqlDbType.VarChar);
                        command.Parameters.Add("@row_id", MySqlDbType.VarChar);

                        command.Parameters[0].Value = MyClass.PblFunction.FormatDate(dateVoucher.SelectedDate.Value);
                        command.Parameters[1].Value = mcolGoodsChose[i].WarehouseID;
                        command.Parameters[2].Value = mcolGoodsChose[i].GoodsID;
                        command.Parameters[3].Value = mcolGoodsChose[i].UnitID;

                        strDoQTY = Math.Abs(decimal.Parse(mcolGoodsChose[i].QTY)).ToString();
                        if (mblnIsReturn == true)
                        {
                            strDoQTY = "-" + strDoQTY;
                        }

                        command.Parameters[4].Value = strDoQTY;
                        if (mcolGoodsChose[i].UnsingSmallUnit == true)
                        {
                            command.Parameters[5].Value = strDoQTY;
                            command.Parameters[6].Value = "1";
                        }
                        else
                        {
                            strDoQTY = Math.Abs(decimal.Parse(mcolGoodsChose[i].QTY) * mcolGoodsChose[i].UnitConversionRate).ToString();
                            if (mblnIsReturn == true)
                            {
                                strDoQTY = "-" + strDoQTY;
                            }

                            command.Parameters[5].Value = strDoQTY;
                            command.Parameters[6].Value = "0";
                        }

                        command.Parameters[7].Value = mcolGoodsChose[i].PriceAfterDiscount;

                        command.Parameters[8].Value = 100;                        
                        command.Parameters[9].Value = mcolGoodsChose[i].PriceAfterDiscount;

                        command.Parameters[10].Value = mcolGoodsChose[i].Amount;
                        command.Parameters[11].Value = mcolGoodsChose[i].Remark;

                        command.Parameters[12].Value = mcolGoodsChose[i].DetailID;
                        
                        intRes = command.ExecuteNonQuery();
                        if (intRes == -1)
                        {
                            return -1;
                        }
                    }
                }


            }
            catch (Exception err)
            {
                intRes = -1;
                MessageBox.Show(err.Message);
            }

            return intRes;
        }

        /// <summary>
        /// On Enter, the trimmed text is looked up first as a barcode and then as a goods code of
        /// the current owner. A match adds the goods, recomputes the totals, then clears and
        /// refocuses the box. No match opens the selection dialog with the text as its keywords.
        /// </summary>
        private void txtKeywords_KeyDown(object sender, KeyEventArgs e)
        {
            string strInputtedKeywords;

            bool blnIsSuccess = false;
            try
            {
                if (e.Key == Key.Return)
                {
                    strInputtedKeywords = txtKeywords.Text.Trim();
                    if (strInputtedKeywords.Length <= 0)
                    {
                        return;
                    }

                    string strGoodsID;
                    // Because the barcode lookup comes first, a text that is one item's barcode
                    // and another item's goods code selects the barcode match.
                    strGoodsID = MyClass.MysqlClass.GetOneFieldValue("select goods_id from goods " +
                        " where barcode=" + MyClass.PblFunction.SngQuote(strInputtedKeywords) +
                        " and owner_id=" + MyClass.Var.gstrOwnerID);
                    if (strGoodsID != null)
                    {
                        blnIsSuccess = true;
                    }
                    else
                    {
                        strGoodsID = MyClass.MysqlClass.GetOneFieldValue("select goods_id from goods " +
                        " where goods_code=" + MyClass.PblFunction.SngQuote(strInputtedKeywords) +
                        " and owner_id=" + MyClass.Var.gstrOwnerID);
                        if (strGoodsID != null)
                        {
                            blnIsSuccess = true;
                        }
                    }

                    if (blnIsSuccess == true)
                    {
                        AddToCart(strGoodsID);
                        UpdateTotalQtyAmount();

                        txtKeywords.Text = "";
                        txtKeywords.Focus();
                    }
                    else
                    {
                        SelectGoods(strInputtedKeywords);
                    }
                }
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
        }

        /// <summary>
        /// Shows the settlement account only for a payment other than 0. Save requires an account
        /// only while the combo box is visible, so a zero payment is saved with account 0. The null
        /// check skips the handler while cboSettlementAccount is not yet assigned, and a lone minus
        /// sign is left as typed.
        /// </summary>
        private void txtThisPayment_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (cboSettlementAccount != null)
            {
                string strAmount = (sender as TextBox).Text.Trim().ToString();
                if (strAmount.Equals("-"))
                {
                    return;
                }

                // The value is compared numerically, so 0.00 hides the account just as an empty
                // box does.
                if (strAmount.Length > 0 && double.Parse(strAmount) != 0)
                {
                    txtSA.Visibility = Visibility.Visible;
                    cboSettlementAccount.Visibility = Visibility.Visible;
                }
                else
                {
                    txtSA.Visibility = Visibility.Hidden;
                    cboSettlementAccount.Visibility = Visibility.Hidden;
                }
            }
        }

        /// <summary>
        /// Fills this payment with the after-discount total; in FROM_ORDER mode the total is parsed
        /// and rounded to the amount places first. The new text shows the settlement account
        /// through txtThisPayment_TextChanged when it is not 0.
        /// </summary>
        private void btnThisPayment_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (mintOPType == Mode.OPType.FROM_ORDER)
                {
                    decimal decOrderThisPayment = decimal.Parse(txtTotalAmountAfterDiscount.Text);
                    txtThisPayment.Text = Math.Round(decOrderThisPayment, MyClass.Var.gSysParas.AmountDecimalPlaces).ToString();
                }
                else
                {
                    txtThisPayment.Text = txtTotalAmountAfterDiscount.Text;
                }

            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
        }

        /// <summary>
        /// 获取用于判断用户数据是否修改过的字符串
        /// </summary>
        /// <returns></returns>
        private string GetFlagForNeedSave()
        {
            string strFlag = null;
            // Concatenates the supplier, buyer, date, totals, payment, description and each row's
            // warehouse, unit, quantities, price, amount and remark, then hashes the text with
            // GetMd5. Two states give the same flag only when these strings match. Null values are
            // skipped, not marked.
            string strMix = "";

            try
            {
                if (cboSupplier.SelectedValue != null)
                {
                    strMix = cboSupplier.SelectedValue.ToString();
                }

                if (cboBuyer.SelectedValue != null)
                {
                    strMix += cboBuyer.SelectedValue.ToString();
                }

                if (dateVoucher.SelectedDate.HasValue == true)
                {
                    strMix += MyClass.PblFunction.FormatDate(dateVoucher.SelectedDate.Value);
                }
               
                strMix += txtTotalQty.Text.ToString().Trim();
                strMix += txtTotalAmount.Text.ToString().Trim();
                strMix += txtTotalAmountAfterDiscount.Text.ToString().Trim();
                strMix += txtThisPayment.Text.ToString().Trim();

                // The settlement account joins the flag only while its combo box is visible, so a
                // hidden account with a leftover selection does not count as a change.
                if (cboSettlementAccount.Visibility == Visibility.Visible)
                {
                    if (cboSettlementAccount.SelectedValue != null)
                    {
                        strMix += cboSettlementAccount.SelectedValue.ToString();
                    }
                }
                
                strMix += txtDesc.Text.ToString().Trim();

                // Row fields are appended in row order, so removing a row or changing any listed
                // field of a row changes the flag.
                for (int i = 0; i < mcolGoodsChose.Count; i++)
                {
                    if (mcolGoodsChose[i].WarehouseID != null)
                    {
                        strMix += mcolGoodsChose[i].WarehouseID;
                    }
                    if (mcolGoodsChose[i].UnitID != null)
                    {
                        strMix += mcolGoodsChose[i].UnitID;
                    }
                    if (mcolGoodsChose[i].OrderQTY != null)
                    {
                        strMix += mcolGoodsChose[i].OrderQTY;
                    }
                    if (mcolGoodsChose[i].QTY != null)
                    {
                        strMix += mcolGoodsChose[i].QTY;
                    }
                    if (mcolGoodsChose[i].PriceAfterDiscount != null)
                    {
                        strMix += mcolGoodsChose[i].PriceAfterDiscount;
                    }
                    if (mcolGoodsChose[i].Amount != null)
                    {
                        strMix += mcolGoodsChose[i].Amount;
                    }
                    if (mcolGoodsChose[i].Remark != null)
                    {
                        strMix += mcolGoodsChose[i].Remark;
                    }
                }


                strFlag = MyClass.EncryptClass.GetMd5(strMix, 32);
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }

            return strFlag;
        }


        /// <summary>
        /// 保存前的判断，防止用户有数据修改没有保存的情况下就关闭了tab
        /// </summary>
        /// <returns></returns>
        private bool NeedSave()
        {
            // Compares a fresh flag with the baseline. When no baseline was taken it is null, and
            // the result is true. If GetFlagForNeedSave failed and returned null, Equals throws,
            // the message is shown and the result is false.
            bool blnNeedSave = false;
            try
            {
                mstrNewFlagForNeedSave = GetFlagForNeedSave();

                if (mstrNewFlagForNeedSave.Equals(mstrOldFlagForNeedSave))
                {
                    blnNeedSave = false;
                }
                else
                {
                    blnNeedSave = true;
                }
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
            return blnNeedSave;
        }

        /// <summary>
        /// Prints or previews the stored voucher, saving first where needed. ADD and FROM_ORDER
        /// vouchers are saved without a success message and with the wait cursor kept; without the
        /// add right nothing is printed. In MODIFY mode unsaved changes are saved only if the user
        /// agrees, and otherwise the stored version is printed. Printing, unlike preview, needs an
        /// existing configured printer.
        /// </summary>
        private void HandlePrint(object sender, RoutedEventArgs e, bool blnIsPreview)
        {
            bool needRestorePrintButton = false;

            try
            {
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

                btnPrint.IsEnabled = false;
                btnPreview.IsEnabled = true;

                switch (mintOPType)
                {
                    case Mode.OPType.ADD:
                    case Mode.OPType.FROM_ORDER:
                        if (MyClass.Var.gUser.PiAdd == 1 || MyClass.Var.gUser.IsAdmin == 1)
                        {
                            if (Save(sender, e, false, false) == false)
                            {
                                return;
                            }

                            // In ADD mode Save clears the screen in its finally block, so the id
                            // is read back from the database instead of being taken from the grid.
                            mstrPIID = GetPIIDAfterAdd();
                            if (mstrPIID != null)
                            {
                                break;
                            }
                            MessageBox.Show(MyClass.PblFunction.ReadTextFromLanguage("30214"));
                        }
                        return;

                    case Mode.OPType.MODIFY:
                        if (MyClass.Var.gUser.PiEdit == 1 || MyClass.Var.gUser.IsAdmin == 1)
                        {
                            if (NeedSave() == true)
                            {
                                if (MessageBox.Show(MyClass.PblFunction.ReadTextFromLanguage("30215"), MyClass.PblFunction.ReadTextFromLanguage("30021"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                                {
                                    if (Save(sender, e, false, true) == false)
                                    {
                                        return;
                                    }
                                }
                            }
                        }
                        break;

                    default:
                        break;
                };

                if (blnIsPreview == false)
                {
                    // The printer name comes from the local ini under active_printer and pi. An
                    // empty name or a printer that no longer exists sets needRestorePrintButton,
                    // and the finally block then opens the printer settings.
                    string strPrinterName = MyClass.Var.giniLocalConfig.ReadString("active_printer", "pi", "");
                    if (strPrinterName.Length <= 0)
                    {
                        needRestorePrintButton = true;                        
                        MessageBox.Show(MyClass.PblFunction.ReadTextFromLanguage("30030"));
                        return;
                    }

                    if (MyClass.PrinterClass.ExistedPrinterName(strPrinterName) == false)
                    {
                        needRestorePrintButton = true;                        
                        MessageBox.Show(MyClass.PblFunction.ReadTextFromLanguage("30031"));
                        return;
                    }
                }


                MyClass.ExcelHelper.PrintPI(mstrPIID, blnIsPreview, mblnIsReturn);
            }

            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
            finally
            {
                btnPrint.IsEnabled = true;
                btnPreview.IsEnabled = true;
                System.Windows.Input.Mouse.OverrideCursor = null;

                if (needRestorePrintButton == true)//用于强制系统自动出来
                {
                    // Raising Click on btnPrinterSettings runs btnPrinterSettings_Click, which
                    // opens the printer setup dialog after the buttons and the cursor have been
                    // restored.
                    btnPrint.Dispatcher.Invoke(new Action(() =>
                    {
                        btnPrinterSettings.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                    }));
                }
            }
        }

        private void btnPreview_Click(object sender, RoutedEventArgs e)
        {
            HandlePrint(sender, e, true);
        }
        
        /// <summary>
        /// Filters typed text: digits with at most one decimal point pass, and a point is refused
        /// when the box already holds one. Minus signs and letters are refused. The number of
        /// decimal places is not limited here.
        /// </summary>
        private void textBoxAllow2DP_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Regex rEx = new Regex(@"^[.][0-9]+$|^[0-9]*[.]{0,1}[0-9]*$");
            if (rEx.IsMatch(e.Text))
            {
                if (e.Text == "." && (sender as TextBox).Text.Contains(e.Text))
                {
                    e.Handled = true;
                }
                else
                {
                    e.Handled = false;
                }
            }
            else
                e.Handled = true;
        }

        /// <summary>
        /// Clears the focus flag first, so the text written below does not go through
        /// txtQTY_TextChanged again. On a return, a quantity typed without a minus sign gets one,
        /// and the rows are recomputed with it: 3 becomes -3.
        /// </summary>
        private void txtQTY_LostFocus(object sender, RoutedEventArgs e)
        {
            string strNewQTY;

            decimal decNewQTY;
            try
            {
                mblnGotFocusQty = false;

                if (mblnIsReturn == true)
                { 
                    strNewQTY = (sender as TextBox).Text.Trim();
                    if (strNewQTY.Length <= 0)
                    {
                        return;
                    }
                    else if (strNewQTY.Equals("-"))
                    {
                        return;
                    }

                    // A text that already contains a minus sign anywhere is left as typed.
                    if (strNewQTY.Contains("-") == false)
                    {
                        strNewQTY = "-" + strNewQTY;
                        (sender as TextBox).Text = strNewQTY;

                        string strSN = (sender as TextBox).Tag.ToString();
                        decNewQTY = Math.Round(decimal.Parse(strNewQTY), MyClass.Var.gSysParas.QtyDecimalPlaces);
                        UpdateQty(strSN, decNewQTY);
                    }
                }
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
        }

        private void txtUnitPriceAfterDiscount_LostFocus(object sender, RoutedEventArgs e)
        {
            mblnGotFocusDisPrice = false;
        }

        /// <summary>
        /// Works like txtQTY_LostFocus for the amount box: on a return 50 becomes -50, and
        /// UpdateAmount derives the price from it, for example 25 with a quantity of -2.
        /// </summary>
        private void txtAmount_LostFocus(object sender, RoutedEventArgs e)
        {
            string strNewAmount;

            decimal decNewAmount;
            try
            {
                mblnGotFocusAmount = false;

                if (mblnIsReturn == true)
                {
                    strNewAmount = (sender as TextBox).Text.Trim();
                    if (strNewAmount.Length <= 0)
                    {
                        return;
                    }
                    else if (strNewAmount.Equals("-"))
                    {
                        return;
                    }

                    if (strNewAmount.Contains("-") == false)
                    {
                        strNewAmount = "-" + strNewAmount;
                        (sender as TextBox).Text = strNewAmount;

                        string strSN = (sender as TextBox).Tag.ToString();
                        decNewAmount = Math.Round(decimal.Parse(strNewAmount), MyClass.Var.gSysParas.AmountDecimalPlaces);
                        UpdateAmount(strSN, decNewAmount);
                    }
                }
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
        }

        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                HandlePrint(sender, e, false);
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
        }

        

        /// <summary>
        /// An emptied payment box is reset to 0, which also hides the settlement account through
        /// txtThisPayment_TextChanged.
        /// </summary>
        private void txtThisPayment_LostFocus(object sender, RoutedEventArgs e)
        {
            if ((sender as TextBox).Text.Trim().Length <= 0)
            {
                (sender as TextBox).Text = "0";
            }
        }

        private void txtQTY_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {

        }

        private void txtDiscountRateWhole_GotFocus(object sender, RoutedEventArgs e)
        {
            mblnGotFocusRateForWhole = true;
        }

        private void txtDiscountRateWhole_LostFocus(object sender, RoutedEventArgs e)
        {
            mblnGotFocusRateForWhole = false;
        }

        private void txtTotalAmountAfterDiscount_GotFocus(object sender, RoutedEventArgs e)
        {
            mblnGotFocusTotalDisAmount = true;
        }

        private void txtTotalAmountAfterDiscount_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                mblnGotFocusTotalDisAmount = false;
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
        }

        /// <summary>
        /// Applies the discount rate without needing focus, using the same formula as
        /// txtDiscountRateWhole_TextChanged. Example: total 240 and rate 75 give 180.00. An empty
        /// rate shows a message and changes nothing.
        /// </summary>
        private void btnConfirmDis_Click(object sender, RoutedEventArgs e)
        {
            decimal decDiscountRate = 0;
            decimal decTotalAmount = 0;

            try
            {
                string strDiscountRate = txtDiscountRateWhole.Text.Trim().ToString();
                if (strDiscountRate.Length <= 0)
                {
                    MessageBox.Show(MyClass.PblFunction.ReadTextFromLanguage("30216"));
                    return;
                }


                decDiscountRate = decimal.Parse(strDiscountRate) / 100;
                decTotalAmount = decimal.Parse(txtTotalAmount.Text);

                txtTotalAmountAfterDiscount.Text = Math.Round(decTotalAmount * decDiscountRate, MyClass.Var.gSysParas.AmountDecimalPlaces).ToString();

                if (txtThisPayment != null)
                {
                    txtThisPayment.Text = "0";
                }
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
        }

        private void txtQTY_GotFocus(object sender, RoutedEventArgs e)
        {
            mblnGotFocusQty = true;
        }

        private void txtUnitPriceAfterDiscount_GotFocus(object sender, RoutedEventArgs e)
        {
            mblnGotFocusDisPrice = true;
        }

        /// <summary>
        /// The rate boxes allow two decimal places, the same precision the rates are rounded to
        /// elsewhere in this file.
        /// </summary>
        private void txtDiscountRate_KeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = MyClass.PblFunction.AllowTextBoxDecimal(sender, e, 2);
        }

        private void txtUnitPriceAfterDiscount_KeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = MyClass.PblFunction.AllowTextBoxDecimal(sender, e, MyClass.Var.gSysParas.PriceDecimalPlaces);
        }

        private void txtAmount_KeyDown(object sender, KeyEventArgs e)
        {
            // The amount-like boxes and the quantity box also pass mblnIsReturn to
            // AllowTextBoxDecimal; the price and rate boxes don't.
            e.Handled = MyClass.PblFunction.AllowTextBoxDecimal(sender, e, MyClass.Var.gSysParas.AmountDecimalPlaces, mblnIsReturn);
        }

        private void txtTotalAmountAfterDiscount_KeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = MyClass.PblFunction.AllowTextBoxDecimal(sender, e, MyClass.Var.gSysParas.AmountDecimalPlaces, mblnIsReturn);
        }

        private void txtDiscountRateWhole_KeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = MyClass.PblFunction.AllowTextBoxDecimal(sender, e, 2);
        }

        private void txtThisPayment_KeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = MyClass.PblFunction.AllowTextBoxDecimal(sender, e, MyClass.Var.gSysParas.AmountDecimalPlaces, mblnIsReturn);
        }

        /// <summary>
        /// Filters the supplier list as the user types. Matching tries the text as typed, in lower
        /// case and in upper case, so Abc finds xAbc, xabc and xABC but not xaBc. The filtered list
        /// replaces ItemsSource, the selection is cleared, which cboSupplier_SelectionChanged
        /// ignores, and the drop-down opens.
        /// </summary>
        private void cboSupplier_KeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                string strSearch = cboSupplier.Text.Trim();

                if (strSearch == null || strSearch.Length <= 0)
                {
                    // The full list is bound again only when the item count differs, so an empty
                    // box over an unfiltered list keeps the current binding and selection.
                    if (cboSupplier.Items.Count != mcolSuppliers.Count)
                    {
                        cboSupplier.ItemsSource = null;
                        cboSupplier.ItemsSource = mcolSuppliers;
                    }
                }
                else
                {
                    ObservableCollection<MyClass.SupplierClass> colFilterSuppliers = new ObservableCollection<MyClass.SupplierClass>();

                    colFilterSuppliers.Clear();

                    foreach (MyClass.SupplierClass item in mcolSuppliers)
                    {
                        if (item != null)
                        {
                            if (item.supplier_name != null)
                            {
                                if (item.supplier_name.Contains(strSearch) || 
                                    item.supplier_name.Contains(strSearch.ToLower()) ||
                                    item.supplier_name.Contains(strSearch.ToUpper()))
                                {
                                    colFilterSuppliers.Add(item);
                                }
                            }
                        }
                    }

                    cboSupplier.ItemsSource = null;
                    cboSupplier.ItemsSource = colFilterSuppliers;
                    cboSupplier.SelectedIndex = -1;
                    cboSupplier.IsDropDownOpen = true;

                }
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
        }

        /// <summary>
        /// Loaded can fire again each time the control is put back into the visual tree, so the
        /// supplier list is reloaded here whenever other code has set NeedRefreshSupplier_PI.
        /// </summary>
        private void uc_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if(MyClass.Var.NeedRefreshSupplier_PI == true)
                {
                    LoadSuppliers();
                }
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
        }

        /// <summary>
        /// Copies the after-discount total into this payment and stores the per-user choice 1 in
        /// the local ini; the Unchecked handler below stores 0.
        /// </summary>
        private void chkFullPay_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                txtThisPayment.Text = txtTotalAmountAfterDiscount.Text;
                if (MyClass.Var.giniLocalConfig != null)
                {
                    MyClass.Var.giniLocalConfig.WriteInt("default_pay_full_payment", MyClass.Var.gUser.UserID.ToString(), 1);
                }
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
        }

        private void chkFullPay_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (MyClass.Var.giniLocalConfig != null)
                {
                    MyClass.Var.giniLocalConfig.WriteInt("default_pay_full_payment", MyClass.Var.gUser.UserID.ToString(), 0);
                }
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
        }

        private void txtDeposit_KeyDown(object sender, KeyEventArgs e)
        {

        }

        /// <summary>
        /// Asks the hosting MainWindow to open the purchase query tab.
        /// </summary>
        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            MainWindow mw = Window.GetWindow(this) as MainWindow;
            mw.OpenTab(sender, e, Mode.HandlerMsgID.MSG_OPEN_TAB_PI_QUERY);
        }

        /// <summary>
        /// Opens the printer setup dialog modally; HandlePrint also opens it when no usable printer
        /// is set.
        /// </summary>
        private void btnPrinterSettings_Click(object sender, RoutedEventArgs e)
        {
            seltalor.Settings.PrinterSetupWindow psWindow = new seltalor.Settings.PrinterSetupWindow();
            psWindow.Owner = Window.GetWindow(this) as MainWindow;
            psWindow.ReceiverData(12);
            psWindow.ShowDialog();
        }

        private void txtQTY_KeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = MyClass.PblFunction.AllowTextBoxDecimal(sender, e, MyClass.Var.gSysParas.QtyDecimalPlaces, mblnIsReturn);
        }

        private void txtAmount_GotFocus(object sender, RoutedEventArgs e)
        {
            mblnGotFocusAmount = true;
        }

        

        /// <summary>
        /// Saves the whole voucher in one transaction: SavePI, then SaveMoneyInAndOutData,
        /// SavePIDetail and, for a linked order, UpdateRecQty. A failing step returns false with
        /// blnSuccess still false, and the finally block rolls back. Only after Commit does it set
        /// the refresh flags, reset or reload the screen and return true. The two flags let
        /// HandlePrint suppress the message and keep the wait cursor.
        /// </summary>
        private bool Save(object sender, RoutedEventArgs e, bool blnShowMsgOfSuccess = true, bool blnSetCursorToBeNull = true)
        {
            string strSupplierID;
            string strBuyerID;

            string strDateVoucher;

            string strThisPayment = null, strDesc = null;

            string strPIID;
            string strVoucherNo = "";
            string strAccountID = "0";

            string strAmountAfterDiscount;

            string strDeduceDeposit = "0";

            MySqlTransaction transaction = null;

            bool blnSuccess = false;
            bool transactionBegan = false;
            bool blnDataReloaded = false;
            try
            {
                // The voucher-count restriction check comes before any other validation and stops
                // the save when it reports true.
                if (MyClass.SysFunction.IsOverRestrictedQtyOfVoucher("pi", true) == true)
                {
                    return false;
                }

                // A supplier must be chosen; the buyer is optional.
                if (cboSupplier.SelectedValue == null)
                {
                    MessageBox.Show(MyClass.PblFunction.ReadTextFromLanguage("30039"));
                    return false;
                }
                strSupplierID = cboSupplier.SelectedValue.ToString();

                if (cboBuyer.SelectedValue != null && cboBuyer.SelectedValue.ToString().Length > 0)
                {
                    strBuyerID = cboBuyer.SelectedValue.ToString();
                }
                else
                {
                    // With no buyer chosen, -1 is stored as buyer_id.
                    strBuyerID = "-1";
                }

                // A voucher without rows is refused before the transaction starts.
                if (mcolGoodsChose.Count <= 0)
                {
                    MessageBox.Show(MyClass.PblFunction.ReadTextFromLanguage("30218"));
                    return false;
                }

                // A blank payment is written back as 0. That hides the settlement account through
                // txtThisPayment_TextChanged before the visibility check below reads it, so the
                // account falls back to 0.
                strThisPayment = txtThisPayment.Text.Trim();
                if (strThisPayment.Length <= 0)
                {
                    txtThisPayment.Text = "0";
                    strThisPayment = txtThisPayment.Text;
                }

                // The account is required only while its combo box is visible, which
                // txtThisPayment_TextChanged ties to a payment other than 0; otherwise account 0
                // is saved.
                if (cboSettlementAccount.Visibility == Visibility.Visible)
                {
                    if (cboSettlementAccount.SelectedValue == null || cboSettlementAccount.SelectedValue.ToString().Length <= 0)
                    {
                        MessageBox.Show(MyClass.PblFunction.ReadTextFromLanguage("30024"));
                        return false;
                    }
                    strAccountID = cboSettlementAccount.SelectedValue.ToString();

                }

                // dateVoucher must hold a date: SelectedDate.Value throws otherwise, and the catch
                // shows the message before any transaction exists.
                strDateVoucher = MyClass.PblFunction.FormatDate(dateVoucher.SelectedDate.Value);
                strDesc = txtDesc.Text.Trim();

                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                btnSave.IsEnabled = false;

                MyClass.MysqlClass.CloseCnn();
                // SavePI, SaveMoneyInAndOutData and the insert and update commands of SavePIDetail
                // set their Transaction to this one, and UpdateRecQty receives it as well.
                // transactionBegan tells the finally block whether there is anything to commit or
                // roll back.
                transaction = MyClass.MysqlClass.Connection.BeginTransaction();
                transactionBegan = true;

                if (mintOPType == Mode.OPType.ADD || mintOPType == Mode.OPType.FROM_ORDER)
                {
                    // A new voucher number is drawn only for new vouchers; edits keep their
                    // number, and strVoucherNo stays empty.
                    strVoucherNo = MyClass.SysFunction.GetNewVoucherNo(12, true, mblnIsReturn);
                }


                if (SavePI(transaction, strSupplierID, strBuyerID, strDateVoucher, strDesc,
                    strThisPayment, strAccountID, strVoucherNo, strDeduceDeposit) < 0)
                {
                    return false;
                }

                // The money record uses the after-discount total as shown, not a sum recomputed
                // from the rows.
                strAmountAfterDiscount = txtTotalAmountAfterDiscount.Text.Trim();
                if (mintOPType == Mode.OPType.ADD || mintOPType == Mode.OPType.FROM_ORDER)
                {
                    // The new header's id is looked up by voucher number and supplier, newest
                    // first, and becomes the voucher id of the money record.
                    strPIID = MyClass.MysqlClass.GetOneFieldValue("select piid from pi where voucher_no=" +
                        MyClass.PblFunction.SngQuote(strVoucherNo) + " and supplier_id=" +
                        strSupplierID + " order by piid desc");
                }
                else
                {
                    strPIID = mstrPIID;
                }


                if (SaveMoneyInAndOutData(transaction, strSupplierID, strPIID, strDateVoucher, strAmountAfterDiscount,
                    strThisPayment, strAccountID) < 0)
                {
                    return false;
                }


                if (SavePIDetail(transaction, strSupplierID, strVoucherNo) < 0)
                {
                    return false;
                }



                // Runs for vouchers built from an order and for edited vouchers linked to one,
                // inside the same transaction.
                if (mstrPOID != null && mstrPOID.Length > 0)
                {
                    if (MyClass.PurchaseClass.UpdateRecQty(transaction, mstrPOID) == false)
                    {
                        return false;
                    }
                }

                blnSuccess = true;
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
            finally
            {
                // HandlePrint passes false here, so the wait cursor stays until its own finally
                // block resets it.
                if (blnSetCursorToBeNull == true)
                {
                    System.Windows.Input.Mouse.OverrideCursor = null;
                }

                btnSave.IsEnabled = true;

                if (transactionBegan == true)
                {
                    if (blnSuccess == true)
                    {
                        // The refresh flags mark the purchase query and goods data as out of date
                        // for other views; NeedRefreshPOQuery is added below for order-linked
                        // vouchers.
                        transaction.Commit();
                        //reset the flag for query.
                        MyClass.Var.NeedRefreshPIQuery = true;
                        MyClass.Var.NeedRefreshGoods_Goods = true;

                        blnDataReloaded = true;

                        // ADD clears the screen. MODIFY reloads the rows, so newly inserted ones
                        // get their DetailID and IsNewAdded false, and makes the hash from the
                        // last NeedSave call the new baseline.
                        if (mintOPType == Mode.OPType.ADD)
                        {
                            ClearData();
                        }
                        else if (mintOPType == Mode.OPType.MODIFY)
                        {
                            mcolGoodsRemove.Clear();

                            LoadDetail(mstrPIID, true);
                            mstrOldFlagForNeedSave = mstrNewFlagForNeedSave;
                        }
                        // The supplier's debt display is refreshed only together with the success
                        // message, so it stays unchanged after a save started by printing.
                        if (blnShowMsgOfSuccess == true)
                        {
                            MessageBox.Show(MyClass.PblFunction.ReadTextFromLanguage("30014"));
                            SupplierDue(mstrSupplierID);
                        }

                        if (mstrPOID != null && mstrPOID.Length > 0)
                        {
                            MyClass.Var.NeedRefreshPOQuery = true;
                        }

                        // After saving from an order, the main window closes the tab with id 105
                        // and, if the tab with id 102 is open, opens it again.
                        if (mintOPType == Mode.OPType.FROM_ORDER)
                        {
                            //进货关闭订单tab
                            MainWindow mw = Window.GetWindow(this) as MainWindow;

                            mw.CloseSpecifyTab(105);

                            if (mw.TabIsOpened(102) != null)
                            {
                                mw.OpenTab(sender, e, 102);
                            }
                        }
                    }
                    else
                    {
                        transaction.Rollback();
                    }
                }
                MyClass.MysqlClass.CloseCnn();
            }

            // True only after a commit; HandlePrint treats false as a failed save and prints
            // nothing.
            return blnDataReloaded;
        }
    }
}
