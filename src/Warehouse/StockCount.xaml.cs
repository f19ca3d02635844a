/*
 * Drives a WPF screen for entering, editing and viewing a warehouse stock count, reading the
 * header from stock_count and the lines from stock_io and writing both back in one MySQL
 * transaction. After construction the caller sets the mode through ReceiveData, and the static
 * mintOPType and mstrID then steer loading, editing and saving. Rows live in mcolGoodsChose, which
 * is bound to the grid, while removed persisted rows wait in mcolGoodsRemove until the save
 * deletes them. Edits run UpdateInventory, UpdateQty, UpdateCost and UpdateTotalQty in that order,
 * each step reading what the previous one wrote.
 */
using seltalor.GoodsFolder;
using seltalor.MyClass;
using seltalor.Settings;
using MySql.Data.MySqlClient;
using System;
using System.Collections.ObjectModel;
using System.Data.Common;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace seltalor.Warehouse
{
    /// <summary>
    /// StockCount.xaml 的交互逻辑
    /// </summary>
    public partial class StockCount : UserControl
    {
        /// <summary>
        /// Grid column index of the barcode column, which InitCtrls shows or collapses together
        /// with the keyword box according to the barcode system setting.
        /// </summary>
        private const int GRID_INDEX_BARCODE = 3;
        /// <summary>
        /// Row id of the stock_count record being edited or viewed; ReceiveData sets it for modify
        /// and view, and HandlePrint fills it after an add-mode save. Because it is static, every
        /// instance of this control shares one value, and constructing a new instance resets it
        /// through InitVar.
        /// </summary>
        public static string mstrID = null;
        /// <summary>
        /// Static, so the mode is shared by all instances; UpdateQty, UpdateInventory and
        /// UpdateCost return at once when it equals Mode.OPType.VIEW, and SaveStockout and
        /// SaveStockInOut pick insert or update from it.
        /// </summary>
        public static int mintOPType = -1;           //-1为未定义状态,1添加，2修改，3查看
        /// <summary>
        /// Detail rows shown in the grid (InitCtrls makes it the ItemsSource), so any Add, RemoveAt
        /// or Clear shows up on screen straight away. AddToCart refuses a goods id that is already
        /// present, and the single-goods recalculation paths match a row by goods id and stop at
        /// the first match.
        /// </summary>
        private ObservableCollection<GoodsChoseClass> mcolGoodsChose = new ObservableCollection<GoodsChoseClass>();            //此处使用了线程
        /// <summary>
        /// Rows that had a database DetailID and were removed in modify mode; SaveStockInOut
        /// deletes their stock_io records inside the save transaction, and the queue is cleared
        /// after a commit and whenever LoadDetail reloads.
        /// </summary>
        private ObservableCollection<GoodsChoseClass> mcolGoodsRemove = new ObservableCollection<GoodsChoseClass>();
        /// <summary>
        /// Warehouse id and name that get stamped onto each row; LoadBaseInfo sets them from the
        /// header and cboWarehouse_SelectionChanged updates them when the user picks a different
        /// warehouse.
        /// </summary>
        private string mstrWarehouseID;
        private string mstrWarehouseName;
        /// <summary>
        /// Set by AddToCart so that SelectGoods, once the modal selection window closes, recomputes
        /// the totals a single time however many goods were added during the dialog.
        /// </summary>
        private bool mblnNeedToRefreshTotalQTY = false;     //是否需要刷新汇总数量
        /// <summary>
        /// Keeps dateVoucher_SelectedDateChanged from querying stock while the constructor sets the
        /// date; uc_Loaded clears it.
        /// </summary>
        private bool mblnFirstTimeLoad=true;          //是否初次加载
        /// <summary>
        /// Lets txtQTYStockCount_TextChanged tell user typing apart from text set by data binding:
        /// only while a counted-quantity box has focus does a text change trigger recalculation.
        /// </summary>
        private bool mblnGotFocusQty = false;       //是否获得了数量框焦点
        /// <summary>
        /// Running sequence used for each row's SN. Removing a row does not reset it, so SN stays
        /// unique within the session and can be used to find a row from an image Tag, while RowNo
        /// is renumbered for display.
        /// </summary>
        private int mintSN;                          //序号变量
        /// <summary>
        /// MD5 of the form state taken right after a voucher is loaded in modify mode; NeedSave
        /// compares a fresh hash against it to decide whether printing must offer a save first.
        /// </summary>
        private string mstrOldFlagForNeedSave;
        /// <summary>
        /// Hash last computed by NeedSave; after a successful modify save it becomes the new
        /// baseline.
        /// </summary>
        private string mstrNewFlagForNeedSave;
        /// <summary>
        /// Construction order matters: InitCtrls binds the grid and fills the combos before the UDF
        /// columns and cost permissions adjust grid columns. Any exception is shown in a message
        /// box and construction continues, so the control can end up only partly set up.
        /// </summary>
        public StockCount()
        {
            try
            {
                this.InitializeComponent();

                InitCtrls();       //initialize controls

                UpdateUDFTitle();       //更新商品自定义栏位名称
                InitVar();      //initialize variables
                Permission();       //权限
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// 更新商品自定义栏位名称
        /// </summary>
        private void UpdateUDFTitle()
        {
            try
            {
                // Five grid columns starting at index 16 are matched to goods UDF1 to UDF5 in
                // order. For example, with only UDF2 enabled, column 17 becomes visible under
                // GoodsUDFName2 and columns 16, 18, 19 and 20 are collapsed. The grid needs at
                // least 21 columns, or the index error lands in the catch below.
                int intGridColumnIndex;
                intGridColumnIndex = 16; //表格栏位,从对应的第16个栏位开始为自定义栏位
                if (Var.gSysParas.EnabledGoodsUDF1)
                {
                    grd.Columns[intGridColumnIndex].Visibility = Visibility.Visible;
                    grd.Columns[intGridColumnIndex].Header = Var.gSysParas.GoodsUDFName1;
                }
                else grd.Columns[intGridColumnIndex].Visibility = Visibility.Collapsed;

                intGridColumnIndex++;   //index于17开始
                if (Var.gSysParas.EnabledGoodsUDF2)
                {
                    grd.Columns[intGridColumnIndex].Visibility = Visibility.Visible;
                    grd.Columns[intGridColumnIndex].Header = Var.gSysParas.GoodsUDFName2;
                }
                else grd.Columns[intGridColumnIndex].Visibility = Visibility.Collapsed;

                intGridColumnIndex++; //index于18开始
                if (Var.gSysParas.EnabledGoodsUDF3)
                {
                    grd.Columns[intGridColumnIndex].Visibility = Visibility.Visible;
                    grd.Columns[intGridColumnIndex].Header = Var.gSysParas.GoodsUDFName3;
                }
                else grd.Columns[intGridColumnIndex].Visibility = Visibility.Collapsed;

                intGridColumnIndex++; //index于19开始
                if (Var.gSysParas.EnabledGoodsUDF4)
                {
                    grd.Columns[intGridColumnIndex].Visibility = Visibility.Visible;
                    grd.Columns[intGridColumnIndex].Header = Var.gSysParas.GoodsUDFName4;
                }
                else grd.Columns[intGridColumnIndex].Visibility = Visibility.Collapsed;

                intGridColumnIndex++; //index于20开始
                if (Var.gSysParas.EnabledGoodsUDF5)
                {
                    grd.Columns[intGridColumnIndex].Visibility = Visibility.Visible;
                    grd.Columns[intGridColumnIndex].Header = Var.gSysParas.GoodsUDFName5;
                }
                else grd.Columns[intGridColumnIndex].Visibility = Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }
        #region Permission
        /// <summary>
        /// 权限
        /// </summary>
        private void Permission()
        {
            try
            {
                // Grid columns 13 and 14 follow the same rule as the total amount caption and
                // value: visible for users with cost-viewing permission or admins, collapsed for
                // everyone else.
                if (Var.gUser.ViewCost == 1       //14.Permission, ViewCost
                    || Var.gUser.IsAdmin == 1)
                {
                    grd.Columns[13].Visibility = Visibility.Visible;
                    grd.Columns[14].Visibility = Visibility.Visible;
                    txtTotalAmountTitle.Visibility = Visibility.Visible;
                    txtTotalAmount.Visibility = Visibility.Visible;
                }
                else
                {
                    grd.Columns[13].Visibility = Visibility.Collapsed;
                    grd.Columns[14].Visibility = Visibility.Collapsed;
                    txtTotalAmountTitle.Visibility = Visibility.Collapsed;
                    txtTotalAmount.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        #endregion
        /// <summary>
        /// 初始化变量
        /// </summary>
        private void InitVar()
        {
            // Clearing the static id here stops a new instance from inheriting the voucher id left
            // behind by another instance before ReceiveData sets the mode.
            mstrID = null;
            mblnFirstTimeLoad = true;
        }
        /// <summary>
        /// 根据下面的权限设置控件是否可用，注意：此处不检查修改权限，修改权限在加载时检查
        /// 另有一个检查权限的过程，此处只是为了提高程序反应速度用的
        /// 综合考虑之后，对未保存的单据采用这样的策略：如果今年审核该单据权限，则允许修改，因为审核人知道此时的限制日期
        /// 保存成功之后，再检查修改权限，不荀同了，手工单据允许有一定宽度的修改
        /// </summary>
        /// <returns></returns>
        private bool CanAddEdit(int intOPType)
        {
            // Any one of add permission, edit permission or admin is enough, and the mode then
            // decides: true for add and modify, false for view. Add and edit permission are not
            // told apart here, so a user with only add permission also gets editable controls in
            // modify mode.
            if (Var.gUser.StockCountAdd == 1       //添加权限
                || Var.gUser.StockCountEdit == 1       //修改权限
                || Var.gUser.IsAdmin == 1)                      //系统管理员账号
            {
                if (intOPType != Mode.OPType.VIEW) //已审核的单据只能查看
                {
                    return true;
                }
                else return false;
            }
            else return false;
        }
        /// <summary>
        /// 15.Permission
        /// </summary>
        /// <param name="intOPType"></param>
        private void Permission(int intOPType)
        {
            try
            {
                // With editing allowed, the keyword box follows the barcode setting while the
                // selection and save buttons appear and the header inputs are enabled. Otherwise
                // everything is hidden and disabled. Hidden, not Collapsed, keeps the layout from
                // shifting.
                if (CanAddEdit(intOPType))
                {
                    if (Var.gSysParas.EnabledBarcode)
                    {
                        txtKeywords.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        txtKeywords.Visibility = Visibility.Hidden;
                    }
                    btnSelectGoods.Visibility = Visibility.Visible;
                    btnSave.Visibility = Visibility.Visible;
                    //控制编辑状态
                    cboWarehouse.IsEnabled = true;
                    dateVoucher.IsEnabled = true;
                    cboHour.IsEnabled = true;
                    cboMinute.IsEnabled = true;
                }
                else
                {
                    txtKeywords.Visibility = Visibility.Hidden;  //此为编辑权限，不能 visibile
                    btnSelectGoods.Visibility = Visibility.Hidden;   //此为编辑权限，不能 visibile
                    btnSave.Visibility = Visibility.Hidden;  //此为编辑权限，不能 visibile
                    //控制编辑状态
                    cboWarehouse.IsEnabled = false;
                    dateVoucher.IsEnabled = false;
                    cboHour.IsEnabled = false;
                    cboMinute.IsEnabled = false;
                }

                // Export is collapsed when the user has neither export permission nor admin
                // rights; this method never makes it visible again, so it keeps whatever state it
                // had before.
                if (Var.gUser.StockCountExport != 1       //导出权限
                    && Var.gUser.IsAdmin != 1)                      //系统管理员账号)
                {
                    btnExport.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        #region InitCtrls
        /// <summary>
        /// initialize controls
        /// </summary>
        private void InitCtrls()
        {
            try
            {
                // Restarts SN numbering at 1 and empties the row collection before the grid is
                // bound to it.
                mintSN = 0;
                mcolGoodsChose.Clear();

                if (Var.gSysParas.EnabledBarcode)
                {
                    txtKeywords.Visibility = Visibility.Visible;
                    grd.Columns[GRID_INDEX_BARCODE].Visibility = Visibility.Visible;  //3	Barcode
                }
                else
                {
                    txtKeywords.Visibility = Visibility.Hidden;
                    grd.Columns[GRID_INDEX_BARCODE].Visibility = Visibility.Collapsed;  //3	Barcode
                }
                // New vouchers default to the current date; the hour and minute combos are filled
                // separately and together make up the time part built by GetVoucherDateTime.
                dateVoucher.SelectedDate = DateTime.Now;
                //初始化小区块
                PblFunction.cboLoadHour(cboHour, true);
                PblFunction.cboLoadMinute(cboMinute, true);
                //初始化ComboBox
                WarehouseClass.cboLoadWarehouse(cboWarehouse, true);

                // Setting ItemsSource to null first and then to the collection forces the grid to
                // rebind even when the same collection is assigned again.
                grd.ItemsSource = null;
                grd.ItemsSource = mcolGoodsChose;   //显示记录
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        #endregion

        #region LoadDetail
        /// <summary>
        /// 加载单据详细内容
        /// </summary>
        /// <param name="strID"></param>
        private void LoadDetail(string strID, bool blnNeedCloseCnn)
        {
            string strQty;
            MySqlDataReader myData = null;
            //此处使用了线程
            try
            {
                // The flag only controls this opening close; the finally block below closes the
                // connection whether or not it was set.
                if (blnNeedCloseCnn)
                {
                    MysqlClass.CloseCnn();//此处加上这句话，已解决，关闭数据库时大概率出现的错误
                }
                mcolGoodsChose.Clear();          //此处使用了线程
                mcolGoodsRemove.Clear();
                // Loads one stock_io row per detail line of voucher strID with voucher type 31 for
                // the current owner, joined with the goods, its small and big units and its brand,
                // in stock_io.row_id order. Goods of another owner are left out by the inner
                // join's owner filter.
                MySqlCommand myComDetail = new MySqlCommand("select distinct stock_io.*, goods.goods_code,goods.model,goods.spec,goods.goods_name, goods.udf1 as goods_udf1,goods.udf2 as goods_udf2,goods.udf3 as goods_udf3,goods.udf4 as goods_udf4,goods.udf5 as goods_udf5, unit_s.unit_id as small_unit_id, unit_s.unit_name as small_unit_name, unit_b.unit_id as big_unit_id,unit_b.unit_name as big_unit_name, brand.brand_name,goods.enabled_double_units,goods.unit_conversion_rate,  stock_io.warehouse_id  from  goods  left join unit as unit_s on unit_s.unit_id=goods.small_unit_id  left join unit as unit_b on unit_b.unit_id=goods.big_unit_id  left join brand on brand.brand_id=goods.brand_id  inner join stock_io on stock_io.goods_id=goods.goods_id  where stock_io.voucher_id=@voucher_id and stock_io.voucher_type_id=" + 31.ToString() + " and goods.owner_id = @owner_id order by stock_io.row_id asc ", MysqlClass.Connection);
                myComDetail.Parameters.AddWithValue("@voucher_id", strID);
                myComDetail.Parameters.AddWithValue("@owner_id", Var.gstrOwnerID);
                myData = myComDetail.ExecuteReader();  //此处使用了线程
                // SN numbering restarts at 1 for the reloaded rows, so after loading, SNs run 1..n
                // in row_id order.
                mintSN = 0;
                while (myData.Read())
                {
                    GoodsChoseClass cart;
                    cart = new GoodsChoseClass();
                    mintSN += 1;
                    cart.DetailID = myData["row_id"].ToString();        //记录编号
                    cart.SN = mintSN.ToString();
                    cart.GoodsID = myData["goods_id"].ToString();
                    // The warehouse comes from the fields LoadBaseInfo sets, not from the query,
                    // which is why ReceiveData loads the header before the details.
                    cart.WarehouseID = mstrWarehouseID;
                    cart.WarehouseName = mstrWarehouseName;
                    // Builds the "SN-GoodsID" key, for example "3-1024" for the third row holding
                    // goods 1024; the image handlers split it on '-' to find the row by SN.
                    cart.SNAndGoodsID = mintSN.ToString() + "-" + cart.GoodsID;
                    cart.BrandName = myData["brand_name"].ToString();
                    cart.GoodsCode = myData["goods_code"].ToString();
                    cart.GoodsName = myData["goods_name"].ToString();
                    cart.Model = myData["model"].ToString();
                    cart.Spec = myData["spec"].ToString();
                    // A NULL UDF column leaves the row's UDF value unset instead of turning it
                    // into a string.
                    if (!(myData["goods_udf1"] is System.DBNull)) { cart.UDF1 = myData["goods_udf1"].ToString(); }
                    if (!(myData["goods_udf2"] is System.DBNull)) { cart.UDF2 = myData["goods_udf2"].ToString(); }
                    if (!(myData["goods_udf3"] is System.DBNull)) { cart.UDF3 = myData["goods_udf3"].ToString(); }
                    if (!(myData["goods_udf4"] is System.DBNull)) { cart.UDF4 = myData["goods_udf4"].ToString(); }
                    if (!(myData["goods_udf5"] is System.DBNull)) { cart.UDF5 = myData["goods_udf5"].ToString(); }
                    cart.SmallUnitID = myData["small_unit_id"].ToString();
                    cart.SmallUnitName = myData["small_unit_name"].ToString();
                    //单位设置
                    if (int.Parse(myData["enabled_double_units"].ToString()) == 0)
                    {
                        // Single-unit goods keep a conversion rate of 1 and no big unit, so any
                        // quantity on the row is already in the small unit.
                        cart.EnabledDoubleUnits = false;
                        cart.BigUnitID = null;                              //此处不能为String.empty，否则单双位启用时同一个商品切换单双位仍然会显示小单位的进价
                        cart.BigUnitName = null;
                        cart.UnitConversionRate = 1;
                    }
                    else
                    {
                        // Double-unit goods carry both units and the conversion rate, rounded to
                        // ConversationRateDecimalPlaces; SaveStockInOut multiplies a big-unit
                        // quantity by this rate.
                        cart.EnabledDoubleUnits = true;
                        cart.BigUnitID = myData["big_unit_id"].ToString();
                        cart.BigUnitName = myData["big_unit_name"].ToString();
                        cart.UnitConversionRate = Math.Round(decimal.Parse(myData["unit_conversion_rate"].ToString()), Var.gSysParas.ConversationRateDecimalPlaces);
                    }
                    // The stored unit decides which unit the row shows: when it equals the goods'
                    // small unit the row uses the small unit, otherwise the big unit's name is
                    // shown and UnsingSmallUnit is false.
                    cart.UnitID = myData["unit_id"].ToString();
                    if (cart.UnitID.Equals(cart.SmallUnitID))
                    {
                        cart.UnitName = cart.SmallUnitName;
                        cart.UnsingSmallUnit = true;
                    }
                    else
                    {
                        cart.UnitName = cart.BigUnitName;
                        cart.UnsingSmallUnit = false;
                    }

                    // Stock, counted and difference quantities are rounded to QtyDecimalPlaces and
                    // kept as strings; QTY holds the stored difference, not the counted amount.
                    strQty = Math.Round(decimal.Parse(myData["qty"].ToString()), Var.gSysParas.QtyDecimalPlaces).ToString();
                    cart.QTYInStock = Math.Round(decimal.Parse(myData["qty_inventory"].ToString()), Var.gSysParas.QtyDecimalPlaces).ToString();
                    cart.QTYStockCount = Math.Round(decimal.Parse(myData["qty_stock_count"].ToString()), Var.gSysParas.QtyDecimalPlaces).ToString();
                    cart.QTY = strQty;
                    cart.UnitPrice = Math.Round(decimal.Parse(myData["unit_price"].ToString()), Var.gSysParas.PriceDecimalPlaces).ToString();
                    // Stock counts have no discount, so the rate is fixed at 100 and the price
                    // after discount equals the unit cost, the same values SaveStockInOut writes
                    // on insert.
                    cart.DiscountRate = "100.00";
                    cart.PriceAfterDiscount = cart.UnitPrice;
                    cart.Amount = Math.Round(decimal.Parse(myData["amount"].ToString()), Var.gSysParas.AmountDecimalPlaces).ToString();
                    cart.Remark = myData["remark"].ToString();
                    // Rows are read-only in view mode and editable in add or modify mode.
                    if (mintOPType == Mode.OPType.VIEW)
                    {
                        cart.IsEnabled = false;
                    }
                    else
                    {
                        cart.IsEnabled = true;
                    }
                    // Marks the row as already in the database, so in modify mode SaveStockInOut
                    // updates it by DetailID instead of inserting it.
                    cart.IsNewAdded = false;
                    // The unit switch icon appears only on editable rows whose goods use two
                    // units.
                    if (cart.EnabledDoubleUnits && cart.IsEnabled)
                    {
                        cart.IsVisibleForSwitchUnitIcon = true;
                    }
                    else
                    {
                        cart.IsVisibleForSwitchUnitIcon = false;
                    }
                    mcolGoodsChose.Add(cart);       //此处使用了线程
                }
                // Display numbers 1..n are set once after all rows are read.
                UpdateAllRowNo();
                // The reader is closed before the recalculation because MySQL Connector/NET allows
                // only one open reader per connection, and the stock lookups that follow may use
                // that connection.
                if (myData != null)
                {
                    if (!myData.IsClosed)
                    {
                        myData.Close();
                    }
                    myData = null;
                }

                // In modify mode, stock as of the voucher date is looked up again and the
                // difference recomputed from it, then totals refreshed. UpdateCost is not called,
                // so the stored unit prices and amounts stay as loaded.
                if (mintOPType == Mode.OPType.MODIFY)        //编辑单据，需要更新存货
                {
                    UpdateInventory(false);
                    UpdateQty(false);
                    UpdateTotalQty();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return;
            }
            finally
            {
                // Cleanup repeats the close in case an exception left the reader open.
                if (myData != null)
                {
                    if (!myData.IsClosed)
                    {
                        myData.Close();
                    }
                    myData = null;
                }
                // Closed whatever blnNeedCloseCnn said, unlike LoadBaseInfo, which only closes
                // when asked to.
                MysqlClass.CloseCnn();//此处加上这句话，已解决，关闭数据库时大概率出现的错误
            }
        }
        /// <summary>
        /// 加载基本信息
        /// </summary>
        /// <param name="strID"></param>
        private void LoadBaseInfo(string strID, bool blnNeedCloseCnn = true)
        {
            string strWarehouseID = null;
            string strWarehouseName = null;
            MySqlDataReader myData = null;
            try
            {
                if (blnNeedCloseCnn)
                {
                    MysqlClass.CloseCnn();//此处加上这句话，已解决，关闭数据库时大概率出现的错误
                }
                // Reads the single stock_count header by row_id, joined with the warehouse name.
                MySqlCommand myComBase = new MySqlCommand("select stock_count.*,warehouse.warehouse_name  from stock_count  left join warehouse on warehouse.warehouse_id=stock_count.warehouse_id  where row_id=@row_id", MysqlClass.Connection);
                myComBase.Parameters.AddWithValue("@row_id", strID);
                myData = myComBase.ExecuteReader();
                // When no header matches, the text fields keep their contents and the warehouse id
                // and name both end up null.
                if (myData.Read())
                {
                    txtVoucherNo.Text = myData["voucher_no"].ToString();
                    strWarehouseID = myData["warehouse_id"].ToString();
                    strWarehouseName = myData["warehouse_name"].ToString();
                    DateTime dateVoucherDate = System.Convert.ToDateTime(myData["voucher_date"]);
                    dateVoucher.SelectedDate = dateVoucherDate;
                    // Hour and minute are padded to two digits so the text matches the combo
                    // entries; 9:05 becomes "09" and "05".
                    cboHour.Text = String.Format("{0:D2}", int.Parse(dateVoucherDate.Hour.ToString()));
                    cboMinute.Text = String.Format("{0:D2}", int.Parse(dateVoucherDate.Minute.ToString()));
                    txtDesc.Text = myData["description"].ToString();
                    // The stored total_qty is the header's difference total, shown in the same box
                    // that SaveStockout later reads back.
                    txtTotalDifQty.Text = Math.Round(decimal.Parse(myData["total_qty"].ToString()), Var.gSysParas.QtyDecimalPlaces).ToString();
                }
                // The reader is closed before the warehouse is selected, because that selection
                // starts handlers that do further lookups.
                if (myData != null)
                {
                    if (!myData.IsClosed)
                    {
                        myData.Close();
                    }
                    myData = null;
                }
                // Setting SelectedValue raises cboWarehouse_SelectionChanged, which also sets the
                // warehouse fields and recalculates the rows present at that moment; the next two
                // lines then set the same fields directly.
                cboWarehouse.SelectedValue = strWarehouseID;
                mstrWarehouseID = strWarehouseID;
                mstrWarehouseName = strWarehouseName;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return;
            }
            finally
            {
                if (myData != null)
                {
                    if (!myData.IsClosed)
                    {
                        myData.Close();
                    }
                    myData = null;
                }
                // With blnNeedCloseCnn false the caller keeps control of the connection, as
                // ReceiveData does when it loads header and details one after the other.
                if (blnNeedCloseCnn)
                {
                    MysqlClass.CloseCnn();//此处加上这句话，已解决，关闭数据库时大概率出现的错误
                }
            }
        }
        #endregion

        #region AddToCart
        /// <summary>
        /// 添加到商品
        /// </summary>
        /// <param name="strGoodsID"></param>
        public bool AddToCart(string strGoodsID, bool blnNeedCloseCnn = true)
        {
            int i;
            bool blnAdded = false;
            MySqlDataReader myData = null;
            bool blnSuccess = false;
            try
            {
                // Returns true on success and also when the goods is already in the list; false
                // only when an exception was caught.
                if (blnNeedCloseCnn)
                {
                    MysqlClass.CloseCnn();//此处加上这句话，已解决，关闭数据库时大概率出现的错误
                }
                // Linear scan so that a goods id appears at most once among the rows added through
                // this method.
                for (i = 0; i < mcolGoodsChose.Count; i++)      //此处使用了线程
                {
                    if (mcolGoodsChose[i].GoodsID.Equals(strGoodsID))
                    {
                        blnAdded = true;
                        break;
                    }
                }
                // A duplicate skips the lookup entirely but still falls through to set the refresh
                // flag and return true.
                if (!blnAdded)
                {
                    MySqlCommand myComGoods = new MySqlCommand("select goods.*, goods.udf1 as goods_udf1,goods.udf2 as goods_udf2,goods.udf3 as goods_udf3,goods.udf4 as goods_udf4,goods.udf5 as goods_udf5, unit_s.unit_id as small_unit_id, unit_s.unit_name as small_unit_name, unit_b.unit_id as big_unit_id,unit_b.unit_name as big_unit_name, brand.brand_name  from  goods  left join unit as unit_s on unit_s.unit_id=goods.small_unit_id  left join unit as unit_b on unit_b.unit_id=goods.big_unit_id  left join brand on brand.brand_id=goods.brand_id  where goods_id=@goods_id", MysqlClass.Connection);
                    myComGoods.Parameters.AddWithValue("@goods_id", strGoodsID);
                    myData = myComGoods.ExecuteReader();
                    if (myData.Read())
                    {
                        GoodsChoseClass cart;

                        cart = new GoodsChoseClass();
                        // The sequence continues from the highest SN handed out, so SNs of removed
                        // rows are not reused.
                        mintSN += 1;
                        cart.DetailID = null;               //新添加的记录，detailID为空
                        cart.SN = mintSN.ToString();
                        // New rows take the currently selected warehouse from the fields kept in
                        // sync by the selection handler.
                        cart.WarehouseID = mstrWarehouseID;
                        cart.WarehouseName = mstrWarehouseName;
                        cart.GoodsID = strGoodsID;
                        cart.SNAndGoodsID = mintSN.ToString() + "-" + strGoodsID;

                        cart.BrandName = myData["brand_name"].ToString();
                        cart.Barcode = myData["barcode"].ToString();
                        cart.GoodsCode = myData["goods_code"].ToString();
                        cart.GoodsName = myData["goods_name"].ToString();
                        cart.Model = myData["model"].ToString();
                        cart.Spec = myData["spec"].ToString();
                        cart.Remark = myData["remark"].ToString();
                        if (!(myData["goods_udf1"] is System.DBNull)) { cart.UDF1 = myData["goods_udf1"].ToString(); }
                        if (!(myData["goods_udf2"] is System.DBNull)) { cart.UDF2 = myData["goods_udf2"].ToString(); }
                        if (!(myData["goods_udf3"] is System.DBNull)) { cart.UDF3 = myData["goods_udf3"].ToString(); }
                        if (!(myData["goods_udf4"] is System.DBNull)) { cart.UDF4 = myData["goods_udf4"].ToString(); }
                        if (!(myData["goods_udf5"] is System.DBNull)) { cart.UDF5 = myData["goods_udf5"].ToString(); }
                        cart.SmallUnitID = myData["small_unit_id"].ToString();
                        cart.SmallUnitName = myData["small_unit_name"].ToString();

                        //单位设置
                        if (int.Parse(myData["enabled_double_units"].ToString()) == 0)
                        {
                            cart.EnabledDoubleUnits = false;
                            cart.BigUnitID = null;                              //此处不能为String.empty，否则单双位启用时同一个商品切换单双位仍然会显示小单位的进价
                            cart.BigUnitName = null;
                            cart.UnitConversionRate = 1;
                        }
                        else
                        {
                            cart.EnabledDoubleUnits = true;
                            cart.BigUnitID = myData["big_unit_id"].ToString();
                            cart.BigUnitName = myData["big_unit_name"].ToString();
                            cart.UnitConversionRate = Math.Round(decimal.Parse(myData["unit_conversion_rate"].ToString()), Var.gSysParas.ConversationRateDecimalPlaces);
                        }
                        // New rows start in the small unit; the user can switch afterwards with
                        // the unit icon.
                        cart.UnitID = cart.SmallUnitID;
                        cart.UnitName = cart.SmallUnitName;
                        cart.UnsingSmallUnit = true;

                        cart.QTY = null;        //数量为空让用户自己输入
                        cart.IsEnabled = true;
                        // IsNewAdded makes SaveStockInOut insert this row even in modify mode.
                        cart.IsNewAdded = true;

                        if (cart.EnabledDoubleUnits && cart.IsEnabled)
                        {
                            cart.IsVisibleForSwitchUnitIcon = true;
                        }
                        else
                        {
                            cart.IsVisibleForSwitchUnitIcon = false;
                        }
                        
                        mcolGoodsChose.Add(cart);       //此处使用了线程
                        // The row count shown is updated straight away; the quantity totals wait
                        // for the caller or for SelectGoods.
                        txtTotalRows.Text = mcolGoodsChose.Count.ToString();        //总行数
                        UpdateAllRowNo();
                        // The goods reader must be closed before UpdateInventory queries stock for
                        // the new row.
                        if (myData != null)
                        {
                            if (!myData.IsClosed)
                            {
                                myData.Close();
                            }
                        }
                        // Fetches the stock figure for this goods only; the counted quantity is
                        // still empty, so no difference can be computed yet.
                        UpdateInventory(true, strGoodsID);
                    }
                }
                // Set even for a duplicate, so SelectGoods recomputes totals after its dialog
                // whenever any call got this far.
                mblnNeedToRefreshTotalQTY = true;
                blnSuccess = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return blnSuccess;
            }
            finally
            {
                if (myData != null)
                {
                    if (!myData.IsClosed)
                    {
                        myData.Close();
                    }
                }
                // Runs even after a failure, scrolling the grid to the last row; with an empty
                // list it receives -1.
                SysFunction.DatagridScrollIntoRow(grd, mcolGoodsChose.Count - 1);       //自动向下滚动
                if (blnNeedCloseCnn)
                {
                    MysqlClass.CloseCnn();//此处加上这句话，已解决，关闭数据库时大概率出现的错误
                }
            }
            return blnSuccess;
        }
        /// <summary>
        /// 更新所有行的序号
        /// </summary>
        private void UpdateAllRowNo()
        {
            try
            {

                // RowNo is display numbering and is rewritten for all rows so it stays 1..n after
                // a removal; SN is left as is.
                for (int i = 0; i < mcolGoodsChose.Count; i++)
                {
                    mcolGoodsChose[i].RowNo = (i + 1).ToString();       //此处使用了线程
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return;
            }
        }
        #endregion

        #region btnSave_Click
        /// <summary>
        /// 保存数据
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            Save();
        }
        #endregion
        #region ClearData
        /// <summary>
        /// 清除输入内容
        /// </summary>
        private void ClearData()
        {
            try
            {
                // Used after a successful add-mode save: rows, difference total and description
                // are cleared and SN restarts, while warehouse and date stay so the next count can
                // start at once.
                mcolGoodsChose.Clear();         //此处使用了线程
                txtTotalDifQty.Text = "0";
                txtDesc.Text = "";
                mintSN = 0;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        #endregion
        #region UpdateTotalQty
        /// <summary>
        /// 更新合计数量,货品总行数、合计数量
        /// </summary>
        private void UpdateTotalQty()
        {
            int i;
            decimal decTotalQty = 0;
            decimal decTotalQtyOfRealCount = 0;
            decimal decTotalAmount = 0;
            try
            {
                // Sums counted quantities, differences and amounts over all rows, skipping null
                // values. For two rows counted 10 and 5 against stock 8 and 7, the differences 2
                // and -2 give a difference total of 0 and a counted total of 15. A non-numeric
                // value throws and the totals are left unchanged.
                for (i = 0; i < mcolGoodsChose.Count; i++)
                {
                    if (mcolGoodsChose[i].QTYStockCount != null)
                    {
                        decTotalQtyOfRealCount += decimal.Parse(mcolGoodsChose[i].QTYStockCount);
                    }

                    if (mcolGoodsChose[i].QTY != null)
                    {
                        decTotalQty += decimal.Parse(mcolGoodsChose[i].QTY);
                    }

                    if (mcolGoodsChose[i].Amount != null)
                    {
                        decTotalAmount += decimal.Parse(mcolGoodsChose[i].Amount);
                    }
                }
                txtTotalRows.Text = mcolGoodsChose.Count.ToString();        //总行数
                txtTotalRealQty.Text = Math.Round(decTotalQtyOfRealCount, Var.gSysParas.QtyDecimalPlaces).ToString();
                // This box is more than a display: SaveStockout writes its text as total_qty, so
                // totals must be current before saving.
                txtTotalDifQty.Text = Math.Round(decTotalQty, Var.gSysParas.QtyDecimalPlaces).ToString();
                txtTotalAmount.Text = Math.Round(decTotalAmount, Var.gSysParas.AmountDecimalPlaces).ToString();     //合计金额
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }
        #endregion

        #region SelectGoods
        /// <summary>
        /// 选择货品
        /// </summary>
        /// <param name="strKeywords"></param>
        private void SelectGoods(string strKeywords = null)
        {
            string strWarehouse = null;
            try
            {
                // The button stays disabled while the modal window is open so a second click
                // cannot open another; finally enables it again.
                btnSelectGoods.IsEnabled = false;
                SelectGoodsWindow selectGoodsWindow = new SelectGoodsWindow();
                selectGoodsWindow.Owner = Window.GetWindow(this) as MainWindow;

                if (cboWarehouse.SelectedValue != null)
                {
                    strWarehouse = cboWarehouse.SelectedValue.ToString();
                }
                // Hands this control to the window, along with any search text and the selected
                // warehouse id, which is null when nothing is selected.
                selectGoodsWindow.ReceiveData(this, 7, strKeywords, strWarehouse);       //7:盘点单选择商品
                selectGoodsWindow.ShowDialog();
                // Refreshes totals once after the dialog closes if AddToCart set the flag
                // meanwhile, then clears it for the next dialog.
                if (mblnNeedToRefreshTotalQTY)
                {
                    UpdateTotalQty();
                    mblnNeedToRefreshTotalQTY = false;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                btnSelectGoods.IsEnabled = true;
            }
        }
        private void btnSelectGoods_Click(object sender, RoutedEventArgs e)
        {
            SelectGoods(null);
        }
        #endregion

        #region UpdateQty
        /// <summary>
        /// 刷新差异数量
        /// </summary>
        /// <param name="blnSpecifyGoods"></param>
        /// <param name="strGoodsID"></param>
        private void UpdateQty(bool blnSpecifyGoods, string strGoodsID = null)
        {
            try
            {
                // View mode leaves the stored differences alone.
                if (mintOPType == Mode.OPType.VIEW)
                {
                    return;
                }
                for (int i = 0; i < mcolGoodsChose.Count; i++)
                {
                    string strQtyInStock;
                    string strQtyStockCount;
                    decimal decQty;
                    // With blnSpecifyGoods only the first row with that goods id is handled;
                    // otherwise every row is.
                    if (blnSpecifyGoods)
                    {
                        if (mcolGoodsChose[i].GoodsID.Equals(strGoodsID))
                        {
                            mcolGoodsChose[i].WarehouseID = mstrWarehouseID;
                            mcolGoodsChose[i].WarehouseName = mstrWarehouseName;
                            strQtyInStock = mcolGoodsChose[i].QTYInStock;
                            strQtyStockCount = mcolGoodsChose[i].QTYStockCount;
                            // A row with a missing or non-numeric stock or counted quantity keeps
                            // its previous QTY, which is null for a freshly added row.
                            if (strQtyInStock != null && strQtyStockCount != null && PblFunction.IsDecimal(strQtyInStock) && PblFunction.IsDecimal(strQtyStockCount))
                            {
                                // Difference is counted minus stock, rounded to QtyDecimalPlaces:
                                // counting 12.5 against stock 10 gives 2.5, counting 3 against
                                // stock 5 gives -2.
                                decQty = Math.Round(decimal.Parse(strQtyStockCount) - decimal.Parse(strQtyInStock), Var.gSysParas.QtyDecimalPlaces);
                                mcolGoodsChose[i].QTY = decQty.ToString();
                            }
                            // The break happens even when the difference could not be computed, so
                            // later rows with the same goods id are not looked at.
                            break;
                        }
                    }
                    else
                    {
                        mcolGoodsChose[i].WarehouseID = mstrWarehouseID;
                        mcolGoodsChose[i].WarehouseName = mstrWarehouseName;
                        strQtyInStock = mcolGoodsChose[i].QTYInStock;
                        strQtyStockCount = mcolGoodsChose[i].QTYStockCount;
                        if (strQtyInStock != null && strQtyStockCount != null && PblFunction.IsDecimal(strQtyInStock) && PblFunction.IsDecimal(strQtyStockCount))
                        {
                            decQty = Math.Round(decimal.Parse(strQtyStockCount) - decimal.Parse(strQtyInStock), Var.gSysParas.QtyDecimalPlaces);
                            mcolGoodsChose[i].QTY = decQty.ToString();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        private void txtQTYStockCount_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Without focus the change comes from binding or loading, and recalculating then
                // would overwrite loaded values.
                if (!mblnGotFocusQty)
                {
                    return;
                }
                TextBox txt = sender as TextBox;
                string strTemp = txt.Text.Trim().ToString();
                // An empty box is ignored so the previous difference stays until a number is
                // typed.
                if(strTemp.Length<=0)
                {
                    return;
                }
                // A lone minus sign is the start of a negative entry and cannot be parsed yet.
                if (strTemp.Equals("-"))
                {
                    return;
                }
                // The text box Tag holds the row's goods id, which the single-goods updates match
                // against.
                string strIndex = txt.Tag.ToString();
                // Order matters: the difference must be computed before UpdateCost multiplies it
                // by the unit cost, and totals come last.
                UpdateQty(true, strIndex);

                UpdateCost(true, strIndex);
                UpdateTotalQty();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        #endregion

        #region UpdateInventory
        /// <summary>
        /// 刷新库存数量
        /// </summary>
        /// <param name="blnSpecifyGoods"></param>
        /// <param name="strGoodsID"></param>
        private void UpdateInventory(bool blnSpecifyGoods, string strGoodsID = null)
        {
            int i;
            string strWarehouseID = null;
            string strVoucherDate = null;
            string strDetailID = null;
            try
            {
                // View mode leaves the stored stock figures alone.
                if (mintOPType == Mode.OPType.VIEW)
                {
                    return;
                }
                // Without a warehouse no stock is fetched and rows keep their current stock
                // figures.
                if (cboWarehouse.SelectedValue != null)
                {
                    strWarehouseID = cboWarehouse.SelectedValue.ToString();
                }
                // Voucher date and time are needed for the lookup; without a date the user gets a
                // message and nothing is fetched.
                if (dateVoucher.SelectedDate.HasValue)
                {
                    strVoucherDate = GetVoucherDateTime();
                }
                else
                {
                    MessageBox.Show(PblFunction.ReadTextFromLanguage("30297"));
                    return;
                }
                for (i = 0; i < mcolGoodsChose.Count; i++)
                {
                    // In modify mode the row's DetailID goes to the inventory lookup; in add mode
                    // null is passed instead.
                    strDetailID = mintOPType == Mode.OPType.MODIFY ? mcolGoodsChose[i].DetailID : null;
                    if (blnSpecifyGoods)
                    {
                        if (mcolGoodsChose[i].GoodsID.Equals(strGoodsID))
                        {
                            // In the single-goods path a missing warehouse ends the loop without a
                            // lookup.
                            if (strWarehouseID == null)
                            {
                                break;
                            }
                            mcolGoodsChose[i].QTYInStock = GoodsClass.GetInventory(strGoodsID, mcolGoodsChose[i].UnsingSmallUnit, false, true, strWarehouseID, true, strVoucherDate, strDetailID);
                            break;
                        }
                    }
                    else
                    {
                        // The all-rows path requests each row's stock in that row's current unit,
                        // for the selected warehouse and the voucher date.
                        if (strWarehouseID != null)
                        {
                            mcolGoodsChose[i].QTYInStock = GoodsClass.GetInventory(mcolGoodsChose[i].GoodsID, mcolGoodsChose[i].UnsingSmallUnit, false, true, strWarehouseID, true, strVoucherDate, strDetailID);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        #endregion

        #region UpdateCost
        /// <summary>
        /// 刷新成本
        /// </summary>
        /// <param name="blnSpecifyGoods"></param>
        /// <param name="strGoodsID"></param>
        private void UpdateCost(bool blnSpecifyGoods, string strGoodsID = null)
        {
            int i;
            string strDatetime = null;
            try
            {
                if (mintOPType == Mode.OPType.VIEW)
                {
                    return;
                }

                // Unlike UpdateInventory, a missing date returns silently.
                if (dateVoucher.SelectedDate == null)
                {
                    return;
                }
                strDatetime = GetVoucherDateTime();
                decimal decAmount;
                for (i = 0; i < mcolGoodsChose.Count; i++)
                {
                    if (blnSpecifyGoods)
                    {
                        if (mcolGoodsChose[i].GoodsID.Equals(strGoodsID))
                        {
                            // For a single goods the unit cost is always fetched again for the
                            // row's current unit, so a unit switch also changes the price.
                            mcolGoodsChose[i].UnitPrice = GoodsClass.GetUnitCost(null, strDatetime, strGoodsID, mcolGoodsChose[i].UnsingSmallUnit).ToString();
                            // Without a difference quantity there is nothing to price, so the
                            // amount is left as it was.
                            if (mcolGoodsChose[i].QTY == null)
                            {
                                break;
                            }
                            // Amount is unit cost times difference, rounded to
                            // AmountDecimalPlaces: 4.50 times -2 gives -9.00, so a shortfall
                            // produces a negative amount.
                            decAmount = Math.Round(decimal.Parse(mcolGoodsChose[i].UnitPrice) * decimal.Parse(mcolGoodsChose[i].QTY), Var.gSysParas.AmountDecimalPlaces);
                            mcolGoodsChose[i].Amount = decAmount.ToString();
                            break;
                        }
                    }
                    else
                    {
                        // In the all-rows path an existing unit price is kept and a cost is
                        // fetched only for rows that have none, so loaded prices survive a
                        // warehouse change.
                        if (mcolGoodsChose[i].UnitPrice == null)
                        {
                            mcolGoodsChose[i].UnitPrice = GoodsClass.GetUnitCost(null, strDatetime, mcolGoodsChose[i].GoodsID, mcolGoodsChose[i].UnsingSmallUnit).ToString();
                        }
                        if (mcolGoodsChose[i].QTY != null)
                        {
                            // Rows with a null difference get no amount.
                            decAmount = Math.Round(decimal.Parse(mcolGoodsChose[i].UnitPrice) * decimal.Parse(mcolGoodsChose[i].QTY), Var.gSysParas.AmountDecimalPlaces);
                            mcolGoodsChose[i].Amount = decAmount.ToString();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        #endregion
        #region imgSwitchUnit_MouseLeftButtonDown
        /// <summary>
        /// 切换计量单位
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void imgSwitchUnit_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            int i = 0;
            try
            {
                // The connection is closed before and after the lookups this handler starts.
                MysqlClass.CloseCnn();
                // The image Tag holds the "SN-GoodsID" key built when the row was created.
                string strSN_GoodsID = (sender as System.Windows.Controls.Image).Tag.ToString();  //取得对象保存的序号及商品ID
                string strSN;
                string strGoodsID;
                string strCurrUnitID;
                string strCurrUnitName;
                string strSmallUnitID;
                string strSmallUnitName;
                string strBigUnitID;
                string strBigUnitName;
                // Part 0 is the SN and part 1 the goods id, for example "3" and "1024" from
                // "3-1024".
                strSN = PblFunction.SeparateStr(strSN_GoodsID, 0, '-');
                strGoodsID = PblFunction.SeparateStr(strSN_GoodsID, 1, '-');

                for (i = 0; i < mcolGoodsChose.Count; i++)      //此处使用了线程
                {
                    // The row is found by SN, because the same goods id could appear on rows
                    // loaded from the database.
                    if (mcolGoodsChose[i].SN.Equals(strSN))
                    {
                        strCurrUnitID = mcolGoodsChose[i].UnitID;
                        strCurrUnitName = mcolGoodsChose[i].UnitName;
                        strSmallUnitID = mcolGoodsChose[i].SmallUnitID;
                        strSmallUnitName = mcolGoodsChose[i].SmallUnitName;
                        strBigUnitID = mcolGoodsChose[i].BigUnitID;
                        strBigUnitName = mcolGoodsChose[i].BigUnitName;

                        // Toggles between the two units: a row on the small unit moves to the big
                        // one, any other row moves back to the small one.
                        if (strCurrUnitID.Equals(strSmallUnitID))
                        {
                            //更改为大单位
                            mcolGoodsChose[i].UnitID = strBigUnitID;
                            mcolGoodsChose[i].UnitName = strBigUnitName;
                            mcolGoodsChose[i].UnsingSmallUnit = false;
                        }
                        else
                        {
                            //更改为小单位
                            mcolGoodsChose[i].UnitID = strSmallUnitID;
                            mcolGoodsChose[i].UnitName = strSmallUnitName;
                            mcolGoodsChose[i].UnsingSmallUnit = true;
                        }
                        // The counted quantity keeps its number; stock, difference, unit cost and
                        // amount are fetched or computed again for the new unit flag, then totals
                        // are refreshed.
                        UpdateInventory(true, strGoodsID);
                        UpdateQty(true, strGoodsID);
                        UpdateCost(true, strGoodsID);
                        UpdateTotalQty();
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return;
            }
            finally
            {
                MysqlClass.CloseCnn();
            }
        }
        #endregion

        #region imgRemove_MouseLeftButtonDown
        /// <summary>
        /// 移除选择的货品
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void imgRemove_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                int i;
                // Only the SN part of the Tag is needed to find the row.
                string strSN = PblFunction.SeparateStr((sender as System.Windows.Controls.Image).Tag.ToString(), 0, '-');  //取得对象保存的序号
                for (i = 0; i < mcolGoodsChose.Count; i++)      //此处使用了线程
                {
                    if (mcolGoodsChose[i].SN.Equals(strSN))
                    {
                        // In modify mode a row that already has a DetailID is queued so the save
                        // can delete its stock_io record; new rows just disappear.
                        if (mintOPType == Mode.OPType.MODIFY)
                        {
                            if (mcolGoodsChose[i].DetailID != null && mcolGoodsChose[i].DetailID.Length > 0)
                            {
                                mcolGoodsRemove.Add(mcolGoodsChose[i]);       //被移除的商品加入被移除商品集合
                            }
                        }
                        // Rows after the removed one are renumbered for display and the totals
                        // recomputed; the loop stops after the first match.
                        mcolGoodsChose.RemoveAt(i);       //此处使用了线程
                        UpdateAllRowNo();       //重新更新行号
                        UpdateTotalQty(); //更改总数量
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        #endregion

        #region GetIDAfterAdd
        /// <summary>
        /// 添加后得到此数据记录的编号
        /// </summary>
        /// <returns></returns>
        private string GetIDAfterAdd()
        {
            string strID = null;
            try
            {
                // Takes the highest stock_count row_id created by the current user for the current
                // owner, which after a save just made by this user is the voucher that save
                // inserted.
                strID = MysqlClass.GetOneFieldValue("select max(row_id) as max_id from stock_count " +
                    " where owner_id=" + Var.gstrOwnerID +
                     " and created_by=" + Var.gUser.UserID.ToString());
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return strID;
        }
        #endregion
        #region SetCtrlsVisible
        /// <summary>
        /// 设置控件是否可见
        /// </summary>
        /// <param name="intOPType"></param>
        private void SetCtrlsVisible(int intOPType)
        {
            try
            {
                // The voucher number panel is hidden for new vouchers because the number is only
                // generated at save time; other mode values leave it as it is.
                switch (intOPType)
                {
                    case Mode.OPType.ADD:       //新增
                        spSaleVoucherNo.Visibility = Visibility.Collapsed;      //单据编号,新增时不可见
                        break;
                    case Mode.OPType.MODIFY:      //Edit
                    case Mode.OPType.VIEW:      //View
                        spSaleVoucherNo.Visibility = Visibility.Visible;      //单据编号,编辑或查看时可见
                        break;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        #endregion
        /// <summary>
        /// 接收调用的参数
        /// </summary>
        /// <param name="intOPType">操作类别代号</param>
        /// <param name="blnIsReturn">是否是销售退货</param>
        public void ReceiveData(int intOPType, string strID, bool blnIsReturn = false)
        {
            try
            {
                //功能类别,-1为未定义状态,1添加，2修改，3查看
                mintOPType = intOPType;
                // The id is cleared first so add mode starts without one and modify or view
                // replace it with strID.
                mstrID = null;
                // The save button's content is set from the mode.
                SysFunction.SetSaveButtonContent(btnSave, intOPType);       //根据操作类型设置保存按钮的内容
                switch (intOPType)
                {
                    case Mode.OPType.ADD:       //新增
                        break;
                    case Mode.OPType.MODIFY:      //Edit
                    case Mode.OPType.VIEW:      //View
                        // The connection is closed up front so the two loads below can run with
                        // blnNeedCloseCnn false.
                        MysqlClass.CloseCnn();//此处加上这句话，已解决，关闭数据库时大概率出现的错误
                        mstrID = strID;
                        // Header first: LoadDetail stamps the warehouse id and name that
                        // LoadBaseInfo sets onto each row.
                        LoadBaseInfo(mstrID, false);
                        LoadDetail(mstrID, false);
                        // The baseline hash is taken after LoadDetail has recomputed stock and
                        // differences, so those recomputed values count as unchanged.
                        if (mintOPType == Mode.OPType.MODIFY)
                        {
                            mstrOldFlagForNeedSave = GetFlagForNeedSave();
                        }
                        break;
                }
                // Visibility and permissions are applied after loading so they act on the final
                // mode.
                SetCtrlsVisible(intOPType);
                Permission(intOPType);
                txtTotalRows.Text = mcolGoodsChose.Count.ToString();        //总行数
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                MysqlClass.CloseCnn();//此处加上这句话，已解决，关闭数据库时大概率出现的错误
            }
        }
        #region SaveSale
        /// <summary>
        /// 保存盘点单
        /// </summary>
        /// <param name="transaction"></param>
        /// <param name="strWarehouseID"></param>
        /// <param name="strVoucherNo"></param>
        /// <param name="strVoucherDateTime"></param>
        /// <param name="strDesc"></param>
        /// <returns></returns>
        private int SaveStockout(MySqlTransaction transaction,
                                    string strWarehouseID,
                                    string strVoucherNo, string strVoucherDateTime,
                                    string strDesc)
        {
            MySqlCommand myCom;
            MySqlDataReader myData = null;
            int intTemp=0;
            string strSQL=null;

            try
            {
                myCom = new MySqlCommand();
                myCom.Connection = MysqlClass.Connection;
                // Add mode inserts a new header; any other mode updates the header with id mstrID.
                if (mintOPType == Mode.OPType.ADD)      //Add
                {
                    strSQL = "insert stock_count(owner_id" +
                                                        ",warehouse_id" +
                                                        ",voucher_no" +
                                                        ",voucher_date" +
                                                        ",description" +
                                                        ",total_qty" +
                                                        ",total_amount" +
                                                        ",created_by" +
                                                        ")value(" +
                                                        "@owner_id" +
                                                        ",@warehouse_id" +
                                                        ",@voucher_no" +
                                                        ",@voucher_date" +
                                                        ",@description" +
                                                        ",@total_qty" +
                                                        ",@total_amount" +
                                                        ",@created_by)";
                    myCom.Parameters.Add("@owner_id", MySqlDbType.Int32);
                    myCom.Parameters.Add("@warehouse_id", MySqlDbType.Int32);
                    myCom.Parameters.Add("@voucher_no", MySqlDbType.VarString);
                    myCom.Parameters.Add("@voucher_date", MySqlDbType.VarString);
                    myCom.Parameters.Add("@description", MySqlDbType.VarString);
                    myCom.Parameters.Add("@total_qty", MySqlDbType.Decimal);
                    myCom.Parameters.Add("@total_amount", MySqlDbType.Decimal);
                    myCom.Parameters.Add("@created_by", MySqlDbType.Int32);

                    // Parameters are filled by position, so their order must match the Add calls
                    // above.
                    myCom.Parameters[0].Value = Var.gstrOwnerID;
                    myCom.Parameters[1].Value = strWarehouseID;
                    myCom.Parameters[2].Value = strVoucherNo;
                    myCom.Parameters[3].Value = strVoucherDateTime;
                    myCom.Parameters[4].Value = strDesc;
                    // Totals are read from the text boxes, so they must have been refreshed by
                    // UpdateTotalQty before saving.
                    myCom.Parameters[5].Value = txtTotalDifQty.Text;
                    myCom.Parameters[6].Value = txtTotalAmount.Text;
                    myCom.Parameters[7].Value = Var.gUser.UserID;
                }
                else        //Edit
                {
                    // Without a loaded voucher id there is nothing to update; -1 makes Save stop
                    // and roll back.
                    if (mstrID == null || mstrID.Length <= 0)
                    {
                        intTemp = -1;
                        MessageBox.Show(PblFunction.ReadTextFromLanguage("30286"));      //30286	请先选择一张例仓盘点单
                        return intTemp;
                    }
                    // The update keeps voucher_no, owner and creator and records the modifying
                    // user and the current time.
                    strSQL = "update stock_count set " +
                        " warehouse_id=@warehouse_id" +
                        ", voucher_date=@voucher_date" +
                        ", description=@description" +
                        ", total_qty=@total_qty" +
                        ", total_amount=@total_amount" +
                        ", modified_by=@modified_by" +
                        ", modified_datetime=@modified_datetime " +
                        " where row_id = @row_id";
                    myCom.Parameters.Add("@warehouse_id", MySqlDbType.Int32);
                    myCom.Parameters.Add("@voucher_date", MySqlDbType.VarString);
                    myCom.Parameters.Add("@description", MySqlDbType.VarString);
                    myCom.Parameters.Add("@total_qty", MySqlDbType.Decimal);
                    myCom.Parameters.Add("@total_amount", MySqlDbType.Decimal);
                    myCom.Parameters.Add("@modified_by", MySqlDbType.Int32);
                    myCom.Parameters.Add("@modified_datetime", MySqlDbType.VarString);
                    myCom.Parameters.Add("@row_id", MySqlDbType.Int32);

                    myCom.Parameters[0].Value = strWarehouseID;
                    myCom.Parameters[1].Value = strVoucherDateTime;
                    myCom.Parameters[2].Value = strDesc;
                    myCom.Parameters[3].Value = txtTotalDifQty.Text;
                    myCom.Parameters[4].Value = txtTotalAmount.Text;
                    myCom.Parameters[5].Value = Var.gUser.UserID;
                    myCom.Parameters[6].Value = PblFunction.FormatDateTime(DateTime.Now);
                    myCom.Parameters[7].Value = mstrID;
                }

                // The command joins the caller's transaction so header and lines commit or roll
                // back together.
                myCom.CommandText = strSQL;
                myCom.Transaction = transaction;
                // Returns the number of affected rows; a caught exception yields -1, which Save
                // treats as failure.
                intTemp = myCom.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                intTemp = -1;
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (myData != null)
                {
                    if (!myData.IsClosed)
                    {
                        myData.Close();
                    }
                    myData = null;
                }
            }
            return intTemp;
        }
        #endregion
        #region SaveStockInOut
        /// <summary>
        /// 记入存货表
        /// </summary>
        /// <param name="transaction"></param>
        /// <param name="strWarehouseID"></param>
        /// <param name="strID"></param>
        /// <returns></returns>
        private int SaveStockInOut(MySqlTransaction transaction, 
                                    string strWarehouseID, string strDatetime, string strID = null)
        {
            int i;
            int intTemp = -1;
            int intVoucherTypeID;
            string strQtyOld;
            string strQtySmallUnitOld;
            string strIsSmallUnit;
            string strDetialID;
            bool blnAdd = false;
            MySqlCommand myCom;
            try
            {
                // Voucher type 31 is the value LoadDetail filters stock_io on, so lines written
                // here are the ones that load back with this voucher.
                intVoucherTypeID = 31;     //盘点单
                // Queued removals are deleted first, inside the same transaction.
                if (mintOPType == Mode.OPType.MODIFY)
                { 
                    for (i = 0; i < mcolGoodsRemove.Count; i++)
                    {
                        if (mcolGoodsRemove[i].DetailID != null && mcolGoodsRemove[i].DetailID.Length > 0)
                        {
                            myCom = new MySqlCommand("delete from stock_io where row_id=@row_id", MysqlClass.Connection, transaction);
                            myCom.Parameters.Add("@row_id", MySqlDbType.Int32).Value = mcolGoodsRemove[i].DetailID;
                            intTemp = myCom.ExecuteNonQuery();
                            // ExecuteNonQuery returns a row count, so a delete that matches
                            // nothing (0) does not stop the save.
                            if (intTemp == -1) return intTemp;
                        } 
                    }
                }
                for (i = 0; i < mcolGoodsChose.Count; i++)
                {
                    // Add mode inserts every row; modify mode inserts only rows marked IsNewAdded
                    // and updates the rest by DetailID.
                    if (mintOPType == Mode.OPType.ADD)
                    {
                        blnAdd = true;
                    }
                    else if (mintOPType == Mode.OPType.MODIFY)
                    {
                        if (mcolGoodsChose[i].IsNewAdded)
                        {
                            blnAdd = true;
                        }
                        else blnAdd = false;
                    }
                    // A row without a difference quantity stops the whole save with a message;
                    // Save then rolls back everything written so far.
                    if (mcolGoodsChose[i].QTY == null || mcolGoodsChose[i].QTY.Length <= 0)
                    {
                        MessageBox.Show(PblFunction.ReadTextFromLanguage("30299"));       //数量不能为空
                        return -1;
                    }
                    // Parsing and printing again normalizes the number text, and a non-numeric
                    // value throws into the catch below.
                    strQtyOld = decimal.Parse(mcolGoodsChose[i].QTY).ToString();
                    //此处判断单位
                    if (mcolGoodsChose[i].UnsingSmallUnit == true)
                    {
                        // A small-unit quantity is already the small-unit quantity.
                        strQtySmallUnitOld = strQtyOld;
                        strIsSmallUnit = "1";
                    }
                    else
                    {
                        strIsSmallUnit = "0";
                        // Big-unit quantities are converted with the goods' rate: 3 big units at a
                        // rate of 12 become 36 small units; a rate of 0 stores 0.
                        if (mcolGoodsChose[i].UnitConversionRate != 0)
                        {
                            strQtySmallUnitOld = (decimal.Parse(mcolGoodsChose[i].QTY) * mcolGoodsChose[i].UnitConversionRate).ToString();
                        }
                        else
                        {
                            strQtySmallUnitOld = "0";
                        }
                    }
                    // Inserts carry the fixed discount of 100 and use the unit cost both as
                    // unit_price and price_after_discount.
                    if (blnAdd)         //新記錄使用insert添加
                    {
                        myCom = new MySqlCommand("insert stock_io(owner_id,voucher_type_id,voucher_id" +
                            ",voucher_date" +
                            ",warehouse_id" +
                            ",goods_id" +
                            ",unit_id" +
                            ",qty_inventory" +
                            ",qty_stock_count" +
                            ",qty" +
                            ",qty_small_unit" +
                            ",is_small_unit" +
                            ",unit_price" +
                            ",discount_rate" +
                            ",price_after_discount" +
                            ",amount" +
                            ",remark)" +
                            "value(@owner_id" +
                            ",@voucher_type_id" +
                            ",@voucher_id" +
                            ",@voucher_date" +
                            ",@warehouse_id" +
                            ",@goods_id" +
                            ",@unit_id" +
                            ",@qty_inventory" +
                            ",@qty_stock_count" +
                            ",@qty" +
                            ",@qty_small_unit" +
                            ",@is_small_unit" +    //是否是小单位1是0否
                            ",@unit_price" +
                            ",100.00" +
                            ",@unit_price" +
                            ",@amount" +
                            ",@remark)",
                            MysqlClass.Connection, transaction);
                        myCom.Parameters.Add("@owner_id", MySqlDbType.Int32).Value = Var.gstrOwnerID;
                        myCom.Parameters.Add("@voucher_type_id", MySqlDbType.Int32).Value = intVoucherTypeID;
                        myCom.Parameters.Add("@voucher_id", MySqlDbType.Int32).Value = strID;
                        myCom.Parameters.Add("@voucher_date", MySqlDbType.VarString).Value = strDatetime;
                        myCom.Parameters.Add("@warehouse_id", MySqlDbType.Int32).Value = strWarehouseID;
                        myCom.Parameters.Add("@goods_id", MySqlDbType.Int32).Value = mcolGoodsChose[i].GoodsID;
                        myCom.Parameters.Add("@unit_id", MySqlDbType.Int32).Value = mcolGoodsChose[i].UnitID;
                        myCom.Parameters.Add("@qty_inventory", MySqlDbType.Decimal).Value = mcolGoodsChose[i].QTYInStock;
                        myCom.Parameters.Add("@qty_stock_count", MySqlDbType.Decimal).Value = mcolGoodsChose[i].QTYStockCount;
                        myCom.Parameters.Add("@qty", MySqlDbType.Decimal).Value = strQtyOld;
                        myCom.Parameters.Add("@qty_small_unit", MySqlDbType.Decimal).Value = strQtySmallUnitOld;
                        myCom.Parameters.Add("@is_small_unit", MySqlDbType.Int32).Value = strIsSmallUnit;
                        myCom.Parameters.Add("@unit_price", MySqlDbType.Decimal).Value = mcolGoodsChose[i].UnitPrice;
                        myCom.Parameters.Add("@amount", MySqlDbType.Decimal).Value = mcolGoodsChose[i].Amount;
                        myCom.Parameters.Add("@remark", MySqlDbType.VarString).Value = mcolGoodsChose[i].Remark;
                        // An insert that affects no row is treated as a failure.
                        intTemp = myCom.ExecuteNonQuery();
                        if (intTemp <= 0)
                        {
                            return -1;
                        }
                        // Skips the update path below for inserted rows.
                        continue;
                    }
                    // Existing rows are updated by their stock_io row_id.
                    strDetialID = mcolGoodsChose[i].DetailID;
                    // The update leaves unit_price and amount as stored, so a cost changed on an
                    // existing row is not written back.
                    myCom = new MySqlCommand("update stock_io set " +
                                                    " voucher_date=@voucher_date" +
                                                    ", warehouse_id=@warehouse_id" +
                                                    ", unit_id=@unit_id" +
                                                    ", qty_inventory=@qty_inventory" +
                                                    ", qty_stock_count=@qty_stock_count" +
                                                    ", qty=@qty" +
                                                    ", qty_small_unit=@qty_small_unit" +
                                                    ", is_small_unit=@is_small_unit" +    //是否是小单位1是0否
                                                    ", remark=@remark" +
                                                    " where row_id =@row_id",
                                MysqlClass.Connection, transaction);
                    myCom.Parameters.Add("@voucher_date", MySqlDbType.VarString).Value = strDatetime;
                    myCom.Parameters.Add("@warehouse_id", MySqlDbType.Int32).Value = strWarehouseID;
                    myCom.Parameters.Add("@unit_id", MySqlDbType.Int32).Value = mcolGoodsChose[i].UnitID;
                    myCom.Parameters.Add("@qty_inventory", MySqlDbType.Decimal).Value = mcolGoodsChose[i].QTYInStock;
                    myCom.Parameters.Add("@qty_stock_count", MySqlDbType.Decimal).Value = mcolGoodsChose[i].QTYStockCount;
                    myCom.Parameters.Add("@qty", MySqlDbType.Decimal).Value = strQtyOld;
                    myCom.Parameters.Add("@qty_small_unit", MySqlDbType.Decimal).Value = strQtySmallUnitOld;
                    myCom.Parameters.Add("@is_small_unit", MySqlDbType.Int32).Value = strIsSmallUnit;
                    myCom.Parameters.Add("@remark", MySqlDbType.VarString).Value = mcolGoodsChose[i].Remark;
                    myCom.Parameters.Add("@row_id", MySqlDbType.Int32).Value = strDetialID;
                    intTemp = myCom.ExecuteNonQuery();
                    // A return of -1 stops the save; an update matching no row gives 0 and the
                    // loop goes on.
                    if (intTemp == -1)
                    {
                        return -1;
                    }
                }
            }
            catch (Exception ex )
            {
                intTemp = -1;
                MessageBox.Show(ex.Message);
            }
            return intTemp;
        }
        #endregion
        #region txtKeywords_KeyDown
        /// <summary>
        /// 关键字扫描处理,在此处处理是为了解决扫描后会有回车的问题,否则会直接弹出一个窗口处理过关键字
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txtKeywords_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            string strGoodsID;      //用户输入的条形码或商品编号
            string strKeywords;     //用户输入的条形码或商品编号
            bool blnFind=false;
            try
            {
                // Only Enter is handled, since a scanner finishes its input with Enter.
                if (e.Key == Key.Return)
                {
                    strKeywords = txtKeywords.Text.Trim();
                    if (strKeywords.Length <= 0)
                    {
                        return;
                    }
                    // Barcode is tried first within the current owner; a null result means not
                    // found.
                    strGoodsID = MysqlClass.GetOneFieldValue("select goods_id from goods where barcode=" + PblFunction.SngQuote(strKeywords) + " and owner_id=" + Var.gstrOwnerID);      //按条形码查找
                    if (strGoodsID != null)
                    {
                        blnFind = true;
                    }
                    else    //按商品编号查找
                    {
                        // If no barcode matches, the same text is tried as a goods code.
                        strGoodsID = MysqlClass.GetOneFieldValue("select goods_id from goods where goods_code=" + PblFunction.SngQuote(strKeywords) + " and owner_id=" + Var.gstrOwnerID);      //按商品编号查找
                        if (strGoodsID != null)
                        {
                            blnFind = true;
                        }
                    }
                    if (blnFind)
                    {
                        // Adds the goods, refreshes totals and clears the box with focus kept, so
                        // the next scan can follow straight away.
                        AddToCart(strGoodsID,true);
                        UpdateTotalQty();
                        txtKeywords.Text = "";
                        txtKeywords.Focus();
                    }
                    else//没据条形码或商品编号找到则根据关键字自动弹出一个窗口处理
                    {
                        // With no exact match the selection window opens with the text as search
                        // keywords.
                        SelectGoods(strKeywords);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        #endregion

        #region GetFlagForNeedSave
        /// <summary>
        /// 返回用于判断是否需要存盘标志
        /// </summary>
        /// <returns>不足32位时在左边补“0”</returns>
        private string GetFlagForNeedSave()
        {
            string strMd5=null;
            string strAll="";
            try
            {
                // Builds one string from the header fields and selected row fields and hashes it;
                // any change to these values changes the hash.
                if (cboWarehouse.SelectedValue != null)
                {
                    strAll = cboWarehouse.SelectedValue.ToString();
                }
                if (dateVoucher.SelectedDate != null)
                {
                    strAll += PblFunction.FormatDate((DateTime)dateVoucher.SelectedDate);
                }
                // The hour and minute text are part of the fingerprint, so changing only the time
                // counts as a change.
                strAll = strAll + cboHour.Text + cboMinute.Text;
                strAll += txtTotalRealQty.Text.ToString().Trim();
                strAll += txtTotalDifQty.Text.ToString().Trim();
                strAll += txtDesc.Text.ToString().Trim();
                //根据当前的数据状态，判断是否数据有改变，如有改变则需要存盘,如单据ID变了,明细记录数变了,订单数量及单价等发生了变化
                for (int i = 0; i < mcolGoodsChose.Count; i++)
                {
                    // Per row: warehouse, unit, order quantity, difference, price after discount,
                    // amount and remark; counted quantities enter only through the counted total
                    // above.
                    if (mcolGoodsChose[i].WarehouseID != null)
                    {
                        strAll += mcolGoodsChose[i].WarehouseID;
                    }
                    if (mcolGoodsChose[i].UnitID != null)
                    {
                        strAll += mcolGoodsChose[i].UnitID;
                    }
                    if (mcolGoodsChose[i].OrderQTY != null)
                    {
                        strAll += mcolGoodsChose[i].OrderQTY;
                    }
                    if (mcolGoodsChose[i].QTY != null)
                    {
                        strAll += mcolGoodsChose[i].QTY;
                    }
                    if (mcolGoodsChose[i].PriceAfterDiscount != null)
                    {
                        strAll += mcolGoodsChose[i].PriceAfterDiscount;
                    }
                    if (mcolGoodsChose[i].Amount != null)
                    {
                        strAll += mcolGoodsChose[i].Amount;
                    }
                    if (mcolGoodsChose[i].Remark != null)
                    {
                        strAll += mcolGoodsChose[i].Remark;
                    }
                }
                // Returns a 32-character MD5 of the combined string, or null when an exception was
                // caught.
                strMd5 = EncryptClass.GetMd5(strAll, 32);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return strMd5;
        }
        /// <summary>
        /// 判断是否需要存盘
        /// </summary>
        /// <returns></returns>
        private bool NeedSave() {
            bool blnNeedSave = false;
            try
            {
                //判断是否需要存盘,如果数据没有变化则不需要存盘
                mstrNewFlagForNeedSave = GetFlagForNeedSave();
                // Any difference from the baseline counts as needing a save; when no baseline was
                // taken, as in add mode, the comparison with null gives true.
                if (mstrNewFlagForNeedSave.Equals(mstrOldFlagForNeedSave))
                {
                    blnNeedSave = false;
                }
                else
                {
                    blnNeedSave = true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnNeedSave;
        }
        #endregion
        #region HandlePrint
        /// <summary>
        /// 处理打印相关
        /// </summary>
        /// <param name="blnIsPreview">是否是预览</param>
        private void HandlePrint(bool blnIsPreview)
        {
            string strWarehouseID;
            try
            {
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                btnExport.IsEnabled = false;
                // Both printing and export first make sure the voucher is stored.
                switch (mintOPType)
                {
                    case Mode.OPType.ADD:       //新增，新增打印预览前需要保存

                        // In add mode, users without add permission or admin rights leave here,
                        // before anything is saved.
                        if (Var.gUser.StockCountAdd != 1       //添加权限
                            && Var.gUser.IsAdmin != 1)                      //系统管理员账号)
                        {
                            return;
                        }
                        // A new voucher is saved silently and keeps the wait cursor, since the
                        // finally block below restores it.
                        if (!Save(false, false)) return;
                        // Save clears the form rather than setting mstrID, so the new id is
                        // fetched from the database.
                        mstrID = GetIDAfterAdd();
                        if (mstrID == null)
                        {
                            MessageBox.Show(PblFunction.ReadTextFromLanguage("30025"));
                            return;
                        }
                        break;
                    case Mode.OPType.MODIFY:      //Edit，编辑打印预览前需要判断单据是否需要保存，如果单据没做变动，则没必要保存
                        if (Var.gUser.StockCountEdit == 1       //修改权限
                            || Var.gUser.IsAdmin == 1)                      //系统管理员账号
                        {
                            // In modify mode with edit rights, the user is only asked about saving
                            // when the form differs from the loaded baseline; declining carries on
                            // with the stored data.
                            if (NeedSave())         //判断是否需要存盘
                            {
                                if (MessageBox.Show(PblFunction.ReadTextFromLanguage("30215"), PblFunction.ReadTextFromLanguage("30021"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                                {
                                    if (!Save(false, true)) return;
                                }
                            }
                        }
                        break;
                }
                // A warehouse must be selected before going on.
                if (cboWarehouse.SelectedValue == null || cboWarehouse.SelectedValue.ToString().Length <= 0)
                {
                    MessageBox.Show(PblFunction.ReadTextFromLanguage("30052"));
                    return;
                }
                strWarehouseID = cboWarehouse.SelectedValue.ToString();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                btnExport.IsEnabled = true;
                System.Windows.Input.Mouse.OverrideCursor = null;
            }
        }
        #endregion

        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            HandlePrint(true);
        }
        /// <summary>
        ///只允许在textbox中输入小数
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void textBoxAllow2DP_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Accepts input made only of digits with at most one decimal point, such as "5", ".25"
            // or "12."; letters and the minus sign are rejected.
            System.Text.RegularExpressions.Regex re = new System.Text.RegularExpressions.Regex("^[.][0-9]+$|^[0-9]*[.]{0,1}[0-9]*$");   //将e.Text转换为正则表达式
            // A dot is still refused when the box already contains one, so "1.2" cannot become
            // "1.2.".
            if (re.IsMatch(e.Text))     //如果e.Text符合该正则表达式，则状态为假
            {
                //此处在可输入小数的同时，不允许输入两个小数点,2013.01.14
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

        private void txtQTYStockCount_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                // Losing focus stops text changes from triggering recalculation until a
                // counted-quantity box gets focus again.
                mblnGotFocusQty = false;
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
                HandlePrint(false);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void txtQTYStockCount_GotFocus(object sender, RoutedEventArgs e)
        {
            // From now on text changes in this box are treated as user entry.
            mblnGotFocusQty = true;
        }
        /// <summary>
        /// 使TextBox只可输入数值和小数
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txtUnitPriceAfterDiscount_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // The key is suppressed when the shared check, given the price decimal places, returns
            // true.
            e.Handled = PblFunction.AllowTextBoxDecimal(sender, e, Var.gSysParas.PriceDecimalPlaces, false);
        }

        private void cboWarehouse_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // A selection cleared to null does nothing.
                if ((sender as ComboBox).SelectedValue == null)
                {
                    return;
                }
                if (cboWarehouse.SelectedValue != null)
                {
                    mstrWarehouseID = cboWarehouse.SelectedValue.ToString();
                    mstrWarehouseName = WarehouseClass.GetWarehouseNameFromDB(cboWarehouse.SelectedValue.ToString());
                }
                else
                {
                    mstrWarehouseID = null;
                    mstrWarehouseName = null;
                }
                // A new warehouse changes stock, then difference, then amounts for rows lacking a
                // price, then totals; later steps read what earlier ones wrote.
                UpdateInventory(false);
                UpdateQty(false);
                UpdateCost(false);
                UpdateTotalQty();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            MainWindow mw = Window.GetWindow(this) as MainWindow;
            // Asks the main window to open a tab, passing this button's event.
            mw.OpenTab(sender, e, 353, -1, null,null,null);
        }
        /// <summary>
        /// 打印机设置
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnPrinterSettings_Click(object sender, RoutedEventArgs e)
        {
            PrinterSetupWindow printerSetup = new PrinterSetupWindow();
            printerSetup.Owner = Window.GetWindow(this) as MainWindow;
            // Opens printer settings for voucher type 31 as a modal dialog.
            printerSetup.ReceiverData(31);      //31:盘点单
            printerSetup.ShowDialog();
        }

        private void dateVoucher_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            // Changes made before the control is loaded are ignored.
            if (mblnFirstTimeLoad)
            {
                return;
            }
            // Only the stock figures are refreshed here; differences and amounts follow on the
            // next edit that recalculates them.
            UpdateInventory(false);
        }

        private void uc_Loaded(object sender, RoutedEventArgs e)
        {
            // From here on date changes trigger a stock lookup.
            mblnFirstTimeLoad = false;
        }
        /// <summary>
        /// 使TextBox只可输入数值和小数
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txtQTYStockCount_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Same check as for prices, with the quantity decimal places.
            e.Handled = PblFunction.AllowTextBoxDecimal(sender, e, Var.gSysParas.QtyDecimalPlaces, false);
        }

        private void btnClearAllGoods_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Nothing to do on an empty list, and nothing is cleared unless the user confirms.
                if (mcolGoodsChose.Count <= 0)
                {
                    return;
                }
                if (MessageBox.Show(PblFunction.ReadTextFromLanguage("30298"), "", MessageBoxButton.OKCancel) != MessageBoxResult.OK)
                {
                    return;
                }
                // In modify mode, persisted rows are queued so the next save deletes their
                // stock_io records.
                if (mintOPType == Mode.OPType.MODIFY)
                {
                    for (int i = 0; i < mcolGoodsChose.Count; i++)
                    {
                        if (mcolGoodsChose[i].DetailID != null && mcolGoodsChose[i].DetailID.Length > 0)
                        {
                            mcolGoodsRemove.Add(mcolGoodsChose[i]);       //被移除的商品加入被移除商品集合
                        }
                    }
                }
                // SN numbering is not reset here, so rows added later continue the sequence.
                mcolGoodsChose.Clear();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        private string GetVoucherDateTime()
        {
            string strVoucherDatetime = null;
            try
            {
                // Joins the formatted date with the combo hour and minute and zero seconds, for
                // example the date followed by " 09:05:00". With no date the cast throws, a
                // message is shown and null is returned.
                strVoucherDatetime = PblFunction.FormatDate((DateTime)dateVoucher.SelectedDate)
                    + " " + cboHour.Text + ":" + cboMinute.Text + ":00";
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return strVoucherDatetime;
        }
        #region Save
        /// <summary>
        /// 2016.09.26 - 摘自 saleReturn save
        /// </summary>
        /// <returns></returns>
        private bool Save(bool blnShowMsgOfSuccess = true, bool blnSetCursorToBeNull = true)
        {
            string strIDAfterAdded = null;
            string strWarehouseID;
            string strVoucherDate;
            string strVoucherNo = null;
            string strDesc = "";
            MySqlTransaction transaction = null;
            bool blnTransactionCreated = false;
            bool blnRollback = false;
            bool blnSuccess = false;
            try
            {
                // A shared check on the stock_count voucher quantity can stop the save before
                // anything happens.
                if (SysFunction.IsOverRestrictedQtyOfVoucher("stock_count", true))
                {
                    return false;
                }

                // A warehouse and at least one row are required before a transaction is opened.
                if (cboWarehouse.SelectedValue == null || cboWarehouse.SelectedValue.ToString().Length <= 0)
                {
                    MessageBox.Show(PblFunction.ReadTextFromLanguage("30052"));
                    return false;
                }
                strWarehouseID = cboWarehouse.SelectedValue.ToString();

                //检查单据无货品
                if (mcolGoodsChose.Count <= 0)
                {
                    MessageBox.Show(PblFunction.ReadTextFromLanguage("30218"));
                    return false;
                }

                //获取单据日期
                strVoucherDate = GetVoucherDateTime();
                strDesc = txtDesc.Text.Trim();
                // Wait cursor and disabled save button guard against a second save while this one
                // runs; finally resets both, the cursor only when blnSetCursorToBeNull is true.
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                btnSave.IsEnabled = false;
                // The connection is closed before the transaction starts on MysqlClass.Connection,
                // the connection the save commands also use.
                MysqlClass.CloseCnn();//此处加上这句话，已解决，关闭数据库时大概率出现的错误
                transaction = MysqlClass.Connection.BeginTransaction();
                blnTransactionCreated = true;

                if (mintOPType == Mode.OPType.ADD)      //编辑界面不能更改单据编号
                {
                    // A new voucher number is generated only for new vouchers; edits keep theirs.
                    strVoucherNo = SysFunction.GetNewVoucherNo(31, true, false);
                }
                // SaveStockout shows its own message on failure, and returning here leaves the
                // flag false so finally rolls back.
                if (SaveStockout(transaction, strWarehouseID, strVoucherNo, strVoucherDate, strDesc) < 0)
                {
                    return false;
                }
                if (mintOPType == Mode.OPType.ADD)
                {
                    // The new header's id is looked up by its voucher number and creator, newest
                    // first, to link the lines to it.
                    strIDAfterAdded = MysqlClass.GetOneFieldValue("select row_id from stock_count where voucher_no=" + PblFunction.SngQuote(strVoucherNo) + " and created_by=" + Var.gUser.UserID.ToString() + " order by row_id desc");
                }
                else
                {
                    strIDAfterAdded = mstrID;
                }
                // Lines are written against the header id; in modify mode this is the loaded
                // mstrID.
                if (SaveStockInOut(transaction, strWarehouseID, strVoucherDate, strIDAfterAdded) < 0)
                {
                    return false;
                }
                // Reached only when header and lines all succeeded; finally commits when this flag
                // is true and rolls back when it is false, including after an early return or an
                // exception.
                blnRollback = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (blnSetCursorToBeNull)
                {
                    System.Windows.Input.Mouse.OverrideCursor = null;
                }
                btnSave.IsEnabled = true;
                // Commit or rollback happens only if BeginTransaction succeeded.
                if (blnTransactionCreated)
                {
                    if (blnRollback)
                    {
                        // After commit, flags ask other screens to refresh the stock count query
                        // and the goods stock.
                        transaction.Commit();
                        blnSuccess = true;
                        Var.NeedRefreshStockCountQuery = true;
                        //以下加在此处是由于存货是互动的，再戒备单据动了之后要刷新库存
                        Var.NeedRefreshGoods_Goods = true;
                        // After saving a new voucher the form is cleared for the next one; after
                        // an edit the details are reloaded from the database.
                        switch (mintOPType)
                        {
                            case Mode.OPType.ADD:       //Add
                                ClearData();
                                break;
                            case Mode.OPType.MODIFY:      //Edit
                                // The removal queue is emptied because those deletes are now
                                // committed.
                                mcolGoodsRemove.Clear();
                                LoadDetail(mstrID, false);
                                // mstrNewFlagForNeedSave is only set by NeedSave, so the new
                                // baseline is the hash from the last NeedSave call.
                                mstrOldFlagForNeedSave = mstrNewFlagForNeedSave;
                                break;
                        }
                        if (blnShowMsgOfSuccess)
                        {
                            MessageBox.Show(PblFunction.ReadTextFromLanguage("30014"));       //保存成功
                        }
                    }
                    else
                    {
                        // Anything written in this save is undone when any step failed.
                        transaction.Rollback();
                    }
                }
                // The connection is closed however the save ended.
                MysqlClass.CloseCnn();//此处加上这句话，已解决，关闭数据库时大概率出现的错误
            }
            return blnSuccess;
        }
        #endregion
    }
}
