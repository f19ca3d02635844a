/*
 * Edits a warehouse goods-transfer voucher in a WPF user control. Each voucher is one header row
 * in goods_transfer plus, for every goods line, a pair of stock_io rows of voucher type 30: a
 * negative row for the source warehouse and a positive row for the destination. ReceiveData sets
 * the shared static mode and voucher id. LoadBaseInfo and LoadDetail then fill the header controls
 * and the grid-bound collection mcolGoodsChose from the stored outgoing rows, while
 * LoadAllRowIDOfGoods keeps every row id so each outgoing row can be matched to its incoming
 * partner. Lines are added through the barcode box or the goods selector, then edited, switched
 * between small and big units or removed, and totals and per-warehouse inventory are recomputed
 * after each change. Save validates the form, then writes header and detail rows inside one
 * transaction that its finally block either commits or rolls back.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using seltalor.GoodsFolder;
using seltalor.MyClass;
using MySql.Data.MySqlClient;

namespace seltalor.Warehouse
{
    /// <summary>
    /// GoodsTransfer.xaml 的交互逻辑
    /// </summary>
    public partial class GoodsTransfer : System.Windows.Controls.UserControl
    {
        //UserControl和界面相关问题之处理
        //1、TabShow和TabDelete事件

        public static string mstrID = null;
        /// <summary>
        /// Both of these fields are static, so every GoodsTransfer instance shares the current mode
        /// and voucher id. ReceiveData overwrites them and the constructor resets mstrID, so the
        /// most recent call decides the values seen by all open instances.
        /// </summary>
        public static int mintOPType = Mode.OPType.ADD;

        /// <summary>
        /// Index of the barcode column in grd. InitCtrls shows or collapses this column according
        /// to the barcode setting, so the index must follow any reordering of the grid's columns.
        /// </summary>
        const int GRID_INDEX_BARCODE = 3;
        /// <summary>
        /// Lines shown in the grid; InitCtrls binds this collection as ItemsSource. Each item has
        /// an SN, a counter fixed for the life of the row, and a RowNo, its current 1-based
        /// position. Lookups from row icons and quantity boxes match on SN.
        /// </summary>
        private ObservableCollection<GoodsChoseClass> mcolGoodsChose = new ObservableCollection<GoodsChoseClass>();
        /// <summary>
        /// Rows queued for deletion in modify mode. For each removed stored line this holds its
        /// outgoing stock_io row and, when found, the paired incoming row. SaveDetail deletes them
        /// before writing the remaining lines, and a successful modify save clears the list.
        /// </summary>
        private ObservableCollection<GoodsChoseClass> mcolGoodsRemove = new ObservableCollection<GoodsChoseClass>();
        /// <summary>
        /// Every stock_io row of the loaded voucher, of both signs, in ascending row_id order; only
        /// DetailID, GoodsID and UnitID are filled. GetRowIDStockIn depends on this order to find
        /// the incoming row that follows each outgoing one.
        /// </summary>
        private ObservableCollection<GoodsChoseClass> mcolGoodsAll = new ObservableCollection<GoodsChoseClass>();
        /// <summary>
        /// Set by AddToCart. SelectGoods checks it after the selection dialog closes, recomputes
        /// totals once and then clears it.
        /// </summary>
        private bool mblnNeedToRefreshTotalQTY;
        /// <summary>
        /// True only while a quantity text box has focus. txtQTY_TextChanged ignores changes while
        /// it is false, so text that changes without user focus does not start quantity syncing.
        /// </summary>
        private bool mblnGotFocusQty = false;
        /// <summary>
        /// Last serial number handed out. It is incremented before each new line, so SN values
        /// start at 1. InitCtrls, LoadDetail and ClearData reset it.
        /// </summary>
        private int mintSN=0;
        /// <summary>
        /// Digest of the form state, captured after loading in modify mode and after each
        /// successful modify save. NeedSave compares a fresh digest against it.
        /// </summary>
        private string mstrOldFlagForNeedSave;
        /// <summary>
        /// Digest last computed by NeedSave. After a successful modify save, Save copies it into
        /// the baseline.
        /// </summary>
        private string mstrNewFlagForNeedSave;

       /// <summary>
       /// 初始化
       /// </summary>
        public GoodsTransfer()
        {
            // The order matters here. InitCtrls needs the grid columns and combo boxes that
            // InitializeComponent creates, and UpdateUDFTitle indexes the same columns. Any
            // failure is shown in a message box, and construction continues with whatever was set
            // up before the exception.
            try
            {
                //初始化UserControl关联界面
                InitializeComponent();

                //控件初始化
                InitCtrls();

                //一些固定值变量的初始化
                InitVar();

                //UDF信息
                UpdateUDFTitle();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Applies the system settings for the five user-defined goods fields to the grid's
        /// columns. It is called only from the constructor here, so the headers reflect the
        /// settings at the time the control was built.
        /// </summary>
        private void UpdateUDFTitle()
        {
            try
            {
                // Columns 13 to 17 map to UDF1 to UDF5 in order, and intStart is advanced once per
                // field. Inserting a grid column before index 13 would shift every one of these
                // mappings.
                int intStart = 13;
                if (Var.gSysParas.EnabledGoodsUDF1)
                {
                    grd.Columns[intStart].Visibility = Visibility.Visible;
                    grd.Columns[intStart].Header = Var.gSysParas.GoodsUDFName1;
                }
                else
                {
                    grd.Columns[intStart].Visibility = Visibility.Collapsed;
                }

                intStart++;
                if (Var.gSysParas.EnabledGoodsUDF2)
                {
                    grd.Columns[intStart].Visibility = Visibility.Visible;
                    grd.Columns[intStart].Header = Var.gSysParas.GoodsUDFName2;
                }
                else
                {
                    grd.Columns[intStart].Visibility = Visibility.Collapsed;
                }

                intStart++;
                if (Var.gSysParas.EnabledGoodsUDF3)
                {
                    grd.Columns[intStart].Visibility = Visibility.Visible;
                    grd.Columns[intStart].Header = Var.gSysParas.GoodsUDFName3;
                }
                else
                {
                    grd.Columns[intStart].Visibility = Visibility.Collapsed;
                }

                intStart++;
                if (Var.gSysParas.EnabledGoodsUDF4)
                {
                    grd.Columns[intStart].Visibility = Visibility.Visible;
                    grd.Columns[intStart].Header = Var.gSysParas.GoodsUDFName4;
                }
                else
                {
                    grd.Columns[intStart].Visibility = Visibility.Collapsed;
                }

                intStart++;
                if (Var.gSysParas.EnabledGoodsUDF5)
                {
                    grd.Columns[intStart].Visibility = Visibility.Visible;
                    grd.Columns[intStart].Header = Var.gSysParas.GoodsUDFName5;
                }
                else
                {
                    grd.Columns[intStart].Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

       /// <summary>
       /// 变量初始化
       /// </summary>
        private void InitVar()
        {
            // Clears the shared voucher id so a fresh control does not carry the id left by
            // another instance. ReceiveData sets it again for modify and view.
            mstrID = null;
        }

        /// <summary>
        /// 是否可以添加编辑
        /// </summary>
        private bool CanAddEdit(int intOPType)
        {
            // Any one of the add, edit or admin permissions is enough, but view mode always denies
            // editing. Example: an administrator opening a voucher in VIEW mode gets false.
            if ((Var.gUser.GoodsTransferAdd == 1
                        || Var.gUser.GoodsTransferEdit == 1
                        || Var.gUser.IsAdmin == 1)
                        && intOPType != Mode.OPType.VIEW
                        )
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// 隐藏控件等权限之处理
        /// </summary>
        private void Permission(int intOPType)
        {
            // The editing controls and the print controls are decided independently, so a user may
            // print without edit rights or edit without print rights. The barcode box is shown
            // only when editing is allowed and barcodes are enabled, which overrides the
            // visibility InitCtrls set.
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
                        txtKeywords.Visibility = Visibility.Hidden;
                    }

                    btnSelectGoods.Visibility = Visibility.Visible;
                    btnSave.Visibility = Visibility.Visible;
                    chkSynQTY.Visibility = Visibility.Visible;
                    cboWarehouseFrom.IsEnabled = true;
                    cboWarehouseTo.IsEnabled = true;
                }
                else
                {
                    // Hidden keeps the layout space while Collapsed removes it. The warehouse
                    // combo boxes are disabled rather than hidden, so the selected warehouses stay
                    // readable in view mode.
                    txtKeywords.Visibility = Visibility.Hidden;
                    btnSelectGoods.Visibility = Visibility.Hidden;
                    btnSave.Visibility = Visibility.Hidden;
                    chkSynQTY.Visibility = Visibility.Collapsed;
                    cboWarehouseFrom.IsEnabled = false;
                    cboWarehouseTo.IsEnabled = false;
                }

                // Print, preview and printer settings share a single permission check, and all
                // three are collapsed when it fails.
                if (Var.gUser.GoodsTransferPrint == 1
                    || Var.gUser.IsAdmin == 1)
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
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// 控件初始化
        /// </summary>
        private void InitCtrls()
        {
            try
            {
                // Resets line numbering and empties the bound collection before binding, so the
                // grid starts with no lines.
                mintSN = 0;
                mcolGoodsChose.Clear();

                if (Var.gSysParas.EnabledBarcode)
                {
                    txtKeywords.Visibility = Visibility.Visible;
                    grd.Columns[GRID_INDEX_BARCODE].Visibility = Visibility.Visible;
                }
                else
                {
                    txtKeywords.Visibility = Visibility.Hidden;
                    grd.Columns[GRID_INDEX_BARCODE].Visibility = Visibility.Collapsed;
                }

                // Both warehouse lists and both employee lists are filled through the shared
                // loaders. LoadBaseInfo later selects entries by id, so it must run after this.
                WarehouseClass.cboLoadWarehouse(cboWarehouseFrom, true);
                WarehouseClass.cboLoadWarehouse(cboWarehouseTo, true);
                UserClass.cboLoadEmployers(cboHandleByTo, true);
                UserClass.cboLoadEmployers(cboHandleByFrom, true);

                // A new voucher defaults to the current date and time; LoadBaseInfo replaces this
                // with the stored date.
                dateVoucher.SelectedDate = DateTime.Now;

                // Setting ItemsSource to null before assigning it makes the grid rebind to
                // mcolGoodsChose.
                grd.ItemsSource = null;
                grd.ItemsSource = mcolGoodsChose;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// 读取产品列表
        /// </summary>
        private void LoadDetail(string strID,bool blnNeedCloseCnn)
        {
            // Rebuilds the grid lines of voucher strID. Only outgoing rows (qty < 0) are read, so
            // each transfer line appears once and its DetailID is the id of its outgoing row.
            // abs(qty) turns the stored negative amount back into the positive quantity the user
            // edits.
            MySqlDataReader myReader = null;
            string strQTY;

            try
            {
                // When asked, the connection is closed first. The finally block closes it again in
                // every case, so callers must not expect it to stay open.
                if (blnNeedCloseCnn)
                {
                    MysqlClass.CloseCnn();
                }
                // The removal queue is cleared along with the lines, because queued rows belong to
                // the previous load.
                mcolGoodsChose.Clear();
                mcolGoodsRemove.Clear();

                // goods is the driving table, and units and brand are left joined, so goods
                // without a brand or a big unit still load, with empty names. The user-defined
                // fields are aliased as goods_udf1 to goods_udf5, which are the names read below.
                myReader = new MySqlCommand("select distinct stock_io.*, "
                    + "goods.goods_code,"
                    + "goods.model,goods.spec,"
                    + "goods.goods_name, goods.udf1 as goods_udf1,goods.udf2 as goods_udf2,goods.udf3 as goods_udf3,goods.udf4 as goods_udf4,goods.udf5 as goods_udf5,"
                    + "unit_s.unit_id as small_unit_id, "
                    + "unit_s.unit_name as small_unit_name,"
                    + "unit_b.unit_id as big_unit_id,"
                    + "unit_b.unit_name as big_unit_name,"
                    + "brand.brand_name,"
                    + "goods.enabled_double_units, goods.unit_conversion_rate,"
                    + "stock_io.warehouse_id, "
                    + "abs(stock_io.qty) as abs_qty "
                    + " from "
                    + " goods"
                    + " left join unit as unit_s on unit_s.unit_id=goods.small_unit_id"
                    + " left join unit as unit_b on unit_b.unit_id=goods.big_unit_id"
                    + " left join brand on brand.brand_id=goods.brand_id"
                    + " inner join stock_io on stock_io.goods_id=goods.goods_id"
                    + " where stock_io.voucher_id=" + strID
                    + " and stock_io.voucher_type_id=" + 30.ToString()
                    + " and stock_io.qty<0"
                    + " and goods.owner_id = " + Var.gstrOwnerID
                    + " order by stock_io.row_id asc "
                    , MysqlClass.Connection).ExecuteReader();

                // SN restarts at 1 on each load. SNAndGoodsID joins SN and goods id with '-', the
                // format that the row icon handlers split apart.
                mintSN = 0;
                while (myReader.Read())
                {
                    GoodsChoseClass gc= new GoodsChoseClass();
                    mintSN++;
                    gc.DetailID = myReader["row_id"].ToString();
                    gc.SN = mintSN.ToString();
                    gc.GoodsID = myReader["goods_id"].ToString();
                    gc.SNAndGoodsID = mintSN.ToString() + "-" + gc.GoodsID;

                    gc.BrandName = myReader["brand_name"].ToString();
                    gc.GoodsCode = myReader["goods_code"].ToString();
                    gc.GoodsName = myReader["goods_name"].ToString();
                    gc.Model = myReader["model"].ToString();
                    gc.Spec = myReader["spec"].ToString();
                    // A null user-defined value leaves the matching UDF property untouched instead
                    // of setting it to empty text.
                    if (!(myReader["goods_udf1"] is DBNull))
                    {
                        gc.UDF1 = myReader["goods_udf1"].ToString();
                    }
                    if (!(myReader["goods_udf2"] is DBNull))
                    {
                        gc.UDF2 = myReader["goods_udf2"].ToString();
                    }
                    if (!(myReader["goods_udf3"] is DBNull))
                    {
                        gc.UDF3 = myReader["goods_udf3"].ToString();
                    }
                    if (!(myReader["goods_udf4"] is DBNull))
                    {
                        gc.UDF4 = myReader["goods_udf4"].ToString();
                    }
                    if (!(myReader["goods_udf5"] is DBNull))
                    {
                        gc.UDF5 = myReader["goods_udf5"].ToString();
                    }

                    //小单位相关之处理
                    gc.SmallUnitID = myReader["small_unit_id"].ToString();
                    gc.SmallUnitName = myReader["small_unit_name"].ToString();

                    // enabled_double_units is parsed as an integer. Zero means the goods has only
                    // a small unit, so the big unit is cleared and the rate is fixed at 1. Any
                    // other value reads the big unit and rounds the stored rate to the configured
                    // conversion-rate decimal places.
                    if (int.Parse(myReader["enabled_double_units"].ToString()) == 0)
                    {
                        //不启用双单位
                        gc.EnabledDoubleUnits = false;

                        gc.BigUnitID = null;
                        gc.BigUnitName = null;
                        gc.UnitConversionRate = 1;
                    }
                    else
                    {
                        //启用双单位
                        gc.EnabledDoubleUnits = true;

                        gc.BigUnitID = myReader["big_unit_id"].ToString();
                        gc.BigUnitName = myReader["big_unit_name"].ToString();
                        gc.UnitConversionRate = Math.Round(decimal.Parse(myReader["unit_conversion_rate"].ToString()), Var.gSysParas.ConversationRateDecimalPlaces);
                    }

                    gc.UnitID = myReader["unit_id"].ToString();
                    // The stored unit decides which unit the line uses. An id equal to the small
                    // unit id means the small unit; any other id is taken as the big unit.
                    if (gc.UnitID.Equals(gc.SmallUnitID))
                    {
                        gc.UnitName = gc.SmallUnitName;
                        gc.UnsingSmallUnit = true;
                    }
                    else
                    {
                        gc.UnitName = gc.BigUnitName;
                        gc.UnsingSmallUnit = false;
                    }

                    // The quantity is rounded to QtyDecimalPlaces and kept as text. Math.Round on
                    // decimals rounds midpoints to even by default, so abs_qty 2.345 with two
                    // decimal places becomes 2.34.
                    strQTY = Math.Round(decimal.Parse(myReader["abs_qty"].ToString()), Var.gSysParas.QtyDecimalPlaces).ToString();
                    gc.QTY = strQTY;

                    gc.Remark = myReader["remark"].ToString();

                    // Lines are editable only outside view mode. IsNewAdded false marks them as
                    // already stored, so SaveDetail updates these lines instead of inserting them.
                    gc.IsEnabled = (mintOPType != Mode.OPType.VIEW);

                    gc.IsNewAdded = false;

                    // The unit switch icon is offered only on editable lines whose goods has
                    // double units enabled.
                    if (gc.EnabledDoubleUnits 
                        && gc.IsEnabled)
                    {
                        gc.IsVisibleForSwitchUnitIcon = true;
                    }
                    else
                    {
                        gc.IsVisibleForSwitchUnitIcon = false;
                    }

                    mcolGoodsChose.Add(gc);
                }

                UpdateAllRowNo();

                // The reader is closed before UpdateInventory and LoadAllRowIDOfGoods run their
                // own queries, because MySql.Data allows only one open reader per connection and
                // LoadAllRowIDOfGoods uses the shared connection.
                if (myReader != null)
                {
                    if (!myReader.IsClosed)
                    {
                        myReader.Close();
                    }
                   myReader = null;
                }

                // Inventory is refreshed for every line in both selected warehouses. ReceiveData
                // runs LoadBaseInfo first, so the warehouses are already selected when this runs.
                UpdateInventory(false, null);

                // Passes the caller's close flag on; this loader closes the connection in its own
                // finally block as well.
                LoadAllRowIDOfGoods(strID, blnNeedCloseCnn);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (myReader != null)
                {
                    if (!myReader.IsClosed)
                    {
                        myReader.Close();
                    }
                    myReader = null;
                }
                MysqlClass.CloseCnn();
            }
        }

        private void LoadAllRowIDOfGoods(string strID,bool blnNeedCloseCnn)
        {
            // Fills mcolGoodsAll with every stock_io row of voucher strID for the current owner,
            // outgoing and incoming, in ascending row_id order. It keeps only the ids, which is
            // all that GetRowIDStockIn needs for pairing.
            MySqlDataReader myReader = null;
            try
            {
                if (blnNeedCloseCnn)
                {
                    MysqlClass.CloseCnn();
                }

                mcolGoodsAll.Clear();

                //读取产品列表
                myReader = new MySqlCommand("select distinct *"
                    + " from "
                    + " stock_io"
                    + " where voucher_id=" + strID
                    + " and voucher_type_id=" + 30.ToString()
                    + " and owner_id = " + Var.gstrOwnerID
                    + " order by row_id asc"
                    , MysqlClass.Connection).ExecuteReader();

                while (myReader.Read())
                {
                    GoodsChoseClass gc = new GoodsChoseClass();
                    gc.DetailID = myReader["row_id"].ToString();
                    gc.GoodsID = myReader["goods_id"].ToString();
                    gc.UnitID = myReader["unit_id"].ToString();
                    mcolGoodsAll.Add(gc);
                } 
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (myReader != null)
                {
                    if (!myReader.IsClosed)
                    {
                        myReader.Close();
                    }
                    myReader = null;
                }
                MysqlClass.CloseCnn();
            }
        }

        /// <summary>
        /// Finds the incoming stock_io row paired with an outgoing one. It locates strRowIDStockOut
        /// in mcolGoodsAll and returns the id of the next entry, which relies on SaveDetail writing
        /// each line's outgoing row just before its incoming row. Example: with rows 101 out, 102
        /// in, 103 out, 104 in, asking for 103 returns 104. An id not in the list gives null, and
        /// an exception is shown and also gives null.
        /// </summary>
        private string GetRowIDStockIn(string strRowIDStockOut)
        {
            string strRowIDStockIn = null;

            try
            {
                for (int j = 0; j < mcolGoodsAll.Count; j++)
                {
                    if (mcolGoodsAll[j].DetailID.Equals(strRowIDStockOut))
                    {
                        strRowIDStockIn = mcolGoodsAll[j + 1].DetailID;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return strRowIDStockIn;
        }

        /// <summary>
        /// 读取单据基本信息
        /// </summary>
        private void LoadBaseInfo(string strID, bool blnNeedCloseCnn=true)
        {
            // Reads the goods_transfer header by row_id into the header controls. The warehouse
            // ids are held in locals and applied only after the reader is closed, because
            // selecting a warehouse fires the SelectionChanged handlers, which run
            // UpdateInventory.
            string strWarehouseIDFrom = null;
            string strWarehouseIDTo = null;
            MySqlDataReader myReader = null;

            try
            {
                if (blnNeedCloseCnn)
                {
                    MysqlClass.CloseCnn();
                }

                myReader = new MySqlCommand("select * from goods_transfer "
                    + " where row_id=" + strID
                    , MysqlClass.Connection).ExecuteReader();

                // When no row matches, the controls keep their current values and both warehouse
                // selections are set to null.
                if (myReader.Read())
                {
                    txtVoucherNo.Text = myReader["voucher_no"].ToString();
                    strWarehouseIDFrom = myReader["warehouse_id_from"].ToString();
                    strWarehouseIDTo = myReader["warehouse_id_to"].ToString();
                    cboHandleByFrom.SelectedValue = myReader["handled_by_id_from"].ToString();
                    cboHandleByTo.SelectedValue = myReader["handled_by_id_to"].ToString();

                    dateVoucher.SelectedDate = Convert.ToDateTime(myReader["voucher_date"]);
                    txtDesc.Text = myReader["description"].ToString();
                    // The total shown comes from the stored header, not from a sum of the loaded
                    // lines.
                    txtTotalQty.Text = Math.Round(decimal.Parse(myReader["total_qty"].ToString()), Var.gSysParas.QtyDecimalPlaces).ToString();
                }

                if (myReader != null)
                {
                    if (!myReader.IsClosed)
                    {
                        myReader.Close();
                    }
                    myReader = null;
                }

                // Selecting these values triggers the warehouse SelectionChanged handlers. Because
                // LoadDetail runs after this, those handlers see whatever lines are still in the
                // collection at that moment.
                cboWarehouseFrom.SelectedValue = strWarehouseIDFrom;
                cboWarehouseTo.SelectedValue = strWarehouseIDTo;

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (myReader != null)
                {
                    if (!myReader.IsClosed)
                    {
                        myReader.Close();
                    }
                    myReader = null;
                }
                // Unlike the other loaders, this one closes the connection at the end only when
                // the caller asked for that at the start.
                if (blnNeedCloseCnn)
                {
                    MysqlClass.CloseCnn();
                }
            }
        }

        public bool AddToCart(string strGoodsID)
        {
            // Adds one line for strGoodsID with quantity 1 in the small unit, unless a line for
            // that goods already exists. A duplicate is skipped and still reports true; false
            // comes back only after an exception has been shown. The new line has DetailID null
            // and IsNewAdded true, which tell imgRemove_MouseLeftButtonDown and SaveDetail that no
            // stock_io row exists for it yet.
            bool blnExisted = false;
            MySqlDataReader myReader = null;
            string strQTY;

            bool blnResult = false;

            try
            {
                //检查是否已经添加了
                for (int i = 0; i < mcolGoodsChose.Count; i++)
                {
                    if (mcolGoodsChose[i].GoodsID.Equals(strGoodsID))
                    {
                        blnExisted = true;
                        break;
                    }
                }
                // The connection is closed before the lookup, so the query below starts on a fresh
                // connection state.
                MysqlClass.CloseCnn();
                if (!blnExisted)
                {
                    // This reads the barcode and the goods' own remark, so a new line's remark
                    // starts as the goods remark. LoadDetail, by contrast, reads the remark saved
                    // on the stock_io row.
                    myReader = new MySqlCommand("select goods.*, goods.udf1 as goods_udf1,goods.udf2 as goods_udf2,goods.udf3 as goods_udf3,goods.udf4 as goods_udf4,goods.udf5 as goods_udf5,"
                        + "unit_s.unit_id as small_unit_id, "
                        + "unit_s.unit_name as small_unit_name,"
                        + "unit_b.unit_id as big_unit_id,"
                        + "unit_b.unit_name as big_unit_name,"
                        + "brand.brand_name "
                        + " from "
                        + " goods"
                        + " left join unit as unit_s on unit_s.unit_id=goods.small_unit_id"
                        + " left join unit as unit_b on unit_b.unit_id=goods.big_unit_id"
                        + " left join brand on brand.brand_id=goods.brand_id"
                        + " where goods_id=" + strGoodsID
                        , MysqlClass.Connection).ExecuteReader();

                    if (myReader.Read())
                    {
                        GoodsChoseClass gc = new GoodsChoseClass();

                        //插入到集合
                        mintSN++;
                        gc.DetailID = null;//DO NOT DELETE THIS.
                        gc.SN = mintSN.ToString();
                        gc.GoodsID = strGoodsID;
                        gc.SNAndGoodsID = mintSN.ToString() + "-" + strGoodsID;

                        gc.BrandName = myReader["brand_name"].ToString();
                        gc.Barcode = myReader["barcode"].ToString();
                        gc.GoodsCode = myReader["goods_code"].ToString();
                        gc.GoodsName = myReader["goods_name"].ToString();
                        gc.Model = myReader["model"].ToString();
                        gc.Spec = myReader["spec"].ToString();
                        gc.Remark = myReader["remark"].ToString();

                        //小单位相关之处理
                        gc.SmallUnitID = myReader["small_unit_id"].ToString();
                        gc.SmallUnitName = myReader["small_unit_name"].ToString();

                        if (int.Parse(myReader["enabled_double_units"].ToString()) == 0)
                        {
                            //不启用双单位
                            gc.EnabledDoubleUnits = false;

                            gc.BigUnitID = null;
                            gc.BigUnitName = null;
                            gc.UnitConversionRate = 1;
                        }
                        else
                        {
                            //启用双单位
                            gc.EnabledDoubleUnits = true;

                            gc.BigUnitID = myReader["big_unit_id"].ToString();
                            gc.BigUnitName = myReader["big_unit_name"].ToString();
                            gc.UnitConversionRate = Math.Round(decimal.Parse(myReader["unit_conversion_rate"].ToString()), Var.gSysParas.ConversationRateDecimalPlaces);
                        }

                        // A new line always starts in the small unit, even when the goods has
                        // double units; the user can switch units afterwards with the icon.
                        gc.UnitID = gc.SmallUnitID;
                        gc.UnitName = gc.SmallUnitName;
                        gc.UnsingSmallUnit = true;

                        //默认数量为1
                        strQTY = "1.000000";

                        // The default of 1 is rounded to QtyDecimalPlaces so it displays in the
                        // same form as loaded quantities.
                        gc.QTY = Math.Round(decimal.Parse(strQTY), Var.gSysParas.QtyDecimalPlaces).ToString();

                        gc.IsEnabled = true;
                        gc.IsNewAdded = true;
                        if (gc.EnabledDoubleUnits
                        && gc.IsEnabled)
                        {
                            gc.IsVisibleForSwitchUnitIcon = true;
                        }
                        else
                        {
                            gc.IsVisibleForSwitchUnitIcon = false;
                        }


                        //UDF相关信息
                        if (!(myReader["goods_udf1"] is DBNull))
                        {
                            gc.UDF1 = myReader["goods_udf1"].ToString();
                        }
                        if (!(myReader["goods_udf2"] is DBNull))
                        {
                            gc.UDF2 = myReader["goods_udf2"].ToString();
                        }
                        if (!(myReader["goods_udf3"] is DBNull))
                        {
                            gc.UDF3 = myReader["goods_udf3"].ToString();
                        }
                        if (!(myReader["goods_udf4"] is DBNull))
                        {
                            gc.UDF4 = myReader["goods_udf4"].ToString();
                        }
                        if (!(myReader["goods_udf5"] is DBNull))
                        {
                            gc.UDF5 = myReader["goods_udf5"].ToString();
                        }

                        mcolGoodsChose.Add(gc);

                        txtTotalRows.Text = mcolGoodsChose.Count.ToString();

                        UpdateAllRowNo();

                        // The reader is closed before UpdateInventory runs its inventory lookups.
                        if (myReader != null && !myReader.IsClosed)
                        {
                            myReader.Close();
                        }

                        // Only the new goods' inventory is looked up, in each selected warehouse.
                        UpdateInventory(true, strGoodsID);
                    }
                }
                // This flag is set even when the goods was a duplicate, so SelectGoods still
                // recomputes totals after its dialog closes.
                mblnNeedToRefreshTotalQTY = true;
                blnResult=true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (myReader != null && !myReader.IsClosed)
                {
                    myReader.Close();
                }
                // Runs on every outcome and scrolls the grid to the last line. With an empty list
                // the index passed is -1.
                SysFunction.DatagridScrollIntoRow(grd, mcolGoodsChose.Count - 1);
                MysqlClass.CloseCnn();
            }

            return blnResult;
        }

        /// <summary>
        /// Writes each line's 1-based position into RowNo. SN values do not change: with SN 1, 2,
        /// 3, removing SN 2 leaves RowNo 1 and 2 on SN 1 and 3.
        /// </summary>
        private void UpdateAllRowNo()
        {
            try
            {
                for (int i = 0; i < mcolGoodsChose.Count; i++)
                {
                    mcolGoodsChose[i].RowNo = (i + 1).ToString();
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
        /// Resets the form after a successful add so another voucher can be entered: lines, total,
        /// description and the SN counter are cleared. Warehouses, handlers and date keep their
        /// values. The removal queue is left as it is, because it is only filled in modify mode.
        /// </summary>
        private void ClearData()
        {
            try
            {
                mcolGoodsChose.Clear();
                txtTotalQty.Text = "0";
                txtDesc.Text = "";
                mintSN = 0;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Sums the QTY text of every line as entered, whatever unit each line uses, so 2 big units
        /// plus 5 small units gives 7. The rounded result is what SaveGoodsTransfer later stores as
        /// total_qty.
        /// </summary>
        private void UpdateTotalQty()
        {
            try
            {
                int i;
                decimal decQTY;

                //总数量
                decQTY = 0;
                for (i = 0; i < mcolGoodsChose.Count; i++)
                {
                    // Text that is not a number makes decimal.Parse throw; the catch shows the
                    // message and leaves both labels unchanged.
                    decQTY += decimal.Parse(mcolGoodsChose[i].QTY);
                }
                txtTotalRows.Text = mcolGoodsChose.Count.ToString();
                txtTotalQty.Text = Math.Round(decQTY, Var.gSysParas.QtyDecimalPlaces).ToString();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Opens the goods selection dialog modally, passing this control, optional search keywords
        /// and the source warehouse id (null when none is selected). After the dialog closes,
        /// totals are recomputed once if AddToCart set the refresh flag in the meantime.
        /// </summary>
        private void SelectGoods(string strKeywords=null)
        {
            string strWarehouseID = null;

            try
            {
                SelectGoodsWindow selectGoodsWindow = new SelectGoodsWindow();
                // This cast assumes the control is hosted inside a MainWindow.
                selectGoodsWindow.Owner = (MainWindow)Window.GetWindow(this);
                
                if (cboWarehouseFrom.SelectedValue != null)
                {
                    strWarehouseID = cboWarehouseFrom.SelectedValue.ToString();
                }
                selectGoodsWindow.ReceiveData(this, 6, strKeywords, strWarehouseID);
                selectGoodsWindow.ShowDialog();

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
        }

        private void btnSelectGoods_Click(object sender, RoutedEventArgs e)
        {
            SelectGoods(null);
        }

        /// <summary>
        /// When the sync checkbox is ticked, copies the new quantity to every other editable line,
        /// meaning every line with a different SN. The line being typed in keeps its own text.
        /// Example: with three lines, typing 4 in SN 2 sets SN 1 and SN 3 to 4. Totals are
        /// recomputed in either case.
        /// </summary>
        private void UpdateQty(string strSN,decimal decNewQTY)
        {
            try
            {
                int i;
                if (chkSynQTY.IsChecked == true)
                {
                    for (i = 0; i < mcolGoodsChose.Count; i++)
                    {
                        if (mcolGoodsChose[i].IsEnabled)
                        {
                            if (!mcolGoodsChose[i].SN.Equals(strSN))
                            {
                                mcolGoodsChose[i].QTY = decNewQTY.ToString();
                            }
                        }
                    }
                }

                UpdateTotalQty();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void txtQTY_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // mblnGotFocusQty is true only between txtQTY_GotFocus and txtQTY_LostFocus, so
                // changes made while no quantity box has focus are skipped.
                if (!mblnGotFocusQty)
                {
                    return;
                }

                TextBox txtbox = sender as TextBox;
                string strContent = txtbox.Text.Trim().ToString();

                // Empty text and a lone minus sign are intermediate states while typing, so they
                // are ignored rather than parsed.
                if (strContent.Length <= 0)
                {
                    return;
                }

                if (strContent.Equals("-"))
                {
                    return;
                }

                // The text box Tag carries the line's SN, which is used to exclude that line from
                // syncing.
                string strSN = txtbox.Tag.ToString();
                // Example: with two decimal places, 2.345 becomes 2.34 before it is copied to the
                // other lines.
                decimal decNewQTY = Math.Round(decimal.Parse(strContent), Var.gSysParas.QtyDecimalPlaces);
                UpdateQty(strSN, decNewQTY);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void UpdateInventory(bool blnSpecifyGoods, string strGoodsID = null)
        {
            // Refreshes each line's inventory in the source and destination warehouses, using the
            // unit that line currently uses. With blnSpecifyGoods true, only the first line whose
            // GoodsID equals strGoodsID is updated, and the loop then stops. A warehouse with
            // nothing selected is skipped, and that inventory value keeps its previous content.
            int i;
            string strWarehouseFrom = null;
            string strWarehouseTo = null;

            try
            {
                if (cboWarehouseFrom.SelectedValue != null)
                {
                    strWarehouseFrom = cboWarehouseFrom.SelectedValue.ToString();
                }

                if (cboWarehouseTo.SelectedValue != null)
                {
                    strWarehouseTo = cboWarehouseTo.SelectedValue.ToString();
                }

                for (i = 0; i < mcolGoodsChose.Count; i++)
                {
                    // In specific mode every non-matching line is passed over until the match is
                    // found.
                    if (blnSpecifyGoods)
                    {
                        if (mcolGoodsChose[i].GoodsID.Equals(strGoodsID))
                        {
                            if (strWarehouseFrom != null)
                            {
                                mcolGoodsChose[i].InventoryWarehouseFrom = GoodsClass.GetInventory(strGoodsID, mcolGoodsChose[i].UnsingSmallUnit,false, true, strWarehouseFrom);
                            }

                            if (strWarehouseTo != null)
                            {
                                mcolGoodsChose[i].InventoryWarehouseTo = GoodsClass.GetInventory(strGoodsID, mcolGoodsChose[i].UnsingSmallUnit, false, true, strWarehouseTo);
                            }
                            break;
                        }
                        else
                        {
                            continue;
                        }
                    }
                    else
                    {
                        if (strWarehouseFrom != null)
                        {
                            mcolGoodsChose[i].InventoryWarehouseFrom = GoodsClass.GetInventory(mcolGoodsChose[i].GoodsID, mcolGoodsChose[i].UnsingSmallUnit, false, true, strWarehouseFrom);
                        }

                        if (strWarehouseTo != null)
                        {
                            mcolGoodsChose[i].InventoryWarehouseTo = GoodsClass.GetInventory(mcolGoodsChose[i].GoodsID, mcolGoodsChose[i].UnsingSmallUnit, false, true, strWarehouseTo);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void imgSwitchUnit_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The image Tag has the form SN-GoodsID, as built into SNAndGoodsID, and the two parts
            // are split on '-'. The matching line toggles between its small and big unit. QTY
            // keeps the same number and only the unit and the UnsingSmallUnit flag change.
            int i = 0;

            try
            {
                MysqlClass.CloseCnn();

                string strID = (sender as System.Windows.Controls.Image).Tag.ToString();

                string strSN = null;
                string strSmallUnitID = null;
                string strSmallUnitName = null;
                string strBigUnitID = null;
                string strBigUnitName = null;
                string strGoodsID = null;

                strSN = PblFunction.SeparateStr(strID, 0, '-');
                strGoodsID = PblFunction.SeparateStr(strID, 1, '-');

                i = 0;
                for (; i < mcolGoodsChose.Count; i++)
                {
                    if (mcolGoodsChose[i].SN.Equals(strSN))
                    {
                        string strCurUnitID = mcolGoodsChose[i].UnitID;
                        string strCurUnitName = mcolGoodsChose[i].UnitName;
                        strSmallUnitID = mcolGoodsChose[i].SmallUnitID;
                        strSmallUnitName = mcolGoodsChose[i].SmallUnitName;
                        strBigUnitID = mcolGoodsChose[i].BigUnitID;
                        strBigUnitName = mcolGoodsChose[i].BigUnitName;

                        // A line currently on the small unit moves to the big unit, and any other
                        // unit id moves back to the small unit.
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

                        // Totals are refreshed, and that goods' inventory is looked up again in
                        // the new unit for both warehouses.
                        UpdateTotalQty();
                        UpdateInventory(true, strGoodsID);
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

        private void imgRemove_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Removes the line whose SN matches the icon's tag. In modify mode, a line already
            // stored (non-empty DetailID) is also queued in mcolGoodsRemove together with its
            // paired incoming row, so SaveDetail deletes both stock_io rows. New lines have no
            // DetailID and are simply dropped.
            try
            {
                int i;
                string strID = (sender as System.Windows.Controls.Image).Tag.ToString();
                string strSN = PblFunction.SeparateStr(strID, 0, '-');

                for (i = 0; i < mcolGoodsChose.Count; i++)
                {
                    if (mcolGoodsChose[i].SN.Equals(strSN))
                    {
                        if (mintOPType == Mode.OPType.MODIFY)
                        {
                            string strRowID = mcolGoodsChose[i].DetailID;
                            if (strRowID != null && strRowID.Length > 0)
                            {
                                mcolGoodsRemove.Add(mcolGoodsChose[i]);

                                //必须同时需要删除入库项
                                string strRowIDStockIn;
                                GoodsChoseClass gc = new GoodsChoseClass();
                                strRowIDStockIn = GetRowIDStockIn(strRowID);
                                // When no partner row is found, the user is told and the goods
                                // code is named. The outgoing row stays queued and the line is
                                // still removed from the grid.
                                if (strRowIDStockIn == null)
                                {
                                    MessageBox.Show(PblFunction.ReadTextFromLanguage("30285")+"\n"+PblFunction.ReadTextFromLanguage("30213") + mcolGoodsChose[i].GoodsCode);
                                }
                                else
                                {
                                    gc.DetailID = strRowIDStockIn;
                                    mcolGoodsRemove.Add(gc);
                                }                      
                            }
                        }

                        // Row numbers and totals are recomputed after removal; the remaining lines
                        // keep their SN values.
                        mcolGoodsChose.RemoveAt(i);
                        UpdateAllRowNo();
                        UpdateTotalQty();
                        break;
                    }
                }
            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        
        private string GetIDAfterAdd()
        {
            // Returns the largest goods_transfer row_id created by the current user for the
            // current owner, which is taken as the voucher just saved. HandlePrint calls this
            // right after Save in add mode. On an exception the message is shown and null is
            // returned.
            string strID = null;
            try
            {
                //读取
                strID = MysqlClass.GetOneFieldValue("select max(row_id) as max_id from goods_transfer "
                    + " where owner_id=" + Var.gstrOwnerID
                    + " and created_by=" + Var.gUser.UserID.ToString());
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return strID;
        }

        #region 2016年06月12日编辑的代码
        /// <summary>
        /// 控件显示隐藏和属性设置之处理
        /// </summary>
        /// <param name="intOPType"></param>
        private void SetCtrlsVisible(int intOPType)
        {
            // The voucher number panel is hidden in add mode, where no number exists until
            // SaveGoodsTransfer runs. Modify and view show the stored number that LoadBaseInfo
            // read.
            try
            {
                switch (intOPType)
                {
                    case Mode.OPType.ADD:
                        spSaleVoucherNo.Visibility = Visibility.Collapsed;
                        break;
                    case Mode.OPType.MODIFY:
                    case Mode.OPType.VIEW:
                        spSaleVoucherNo.Visibility = Visibility.Visible;
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// 显示接收到的数据
        /// </summary>
        public void ReceiveData(int intOPType, string strID, bool blnIsReturn=false)
        {
            // Opens the control in a given mode. The mode is set first because LoadDetail and the
            // permission checks read the static mintOPType. In modify and view, the header loads
            // before the lines so the warehouses are selected when line inventory is computed.
            // Only modify captures the baseline digest, and it does so after both loads so the
            // digest reflects the stored state.
            try
            {
                //必须：
                mintOPType = intOPType;
                // mstrID is cleared so add mode never reuses an earlier voucher id.
                mstrID = null;

                //设置保存文字
                SysFunction.SetSaveButtonContent(btnSave, intOPType);

                switch (mintOPType)
                {
                    case Mode.OPType.ADD:
                        break;
                    case Mode.OPType.MODIFY:
                    case Mode.OPType.VIEW:
                        MysqlClass.CloseCnn();
                        mstrID = strID;
                        // false is passed because the connection was just closed above; the
                        // loaders and the finally block close it afterwards.
                        LoadBaseInfo(mstrID, false);
                        LoadDetail(mstrID, false);
                        if (mintOPType == Mode.OPType.MODIFY)
                        {
                            // This baseline is what NeedSave compares against when HandlePrint
                            // asks whether unsaved changes exist.
                            mstrOldFlagForNeedSave = GetFlagForNeedSave();
                        }
                        break;
                    default:
                        break;
                }
                // Visibility and permissions are applied after loading in every mode. The row
                // count label shows whatever lines the collection holds at this point.
                SetCtrlsVisible(intOPType);
                Permission(intOPType);//隐藏控件等权限之处理
                txtTotalRows.Text = mcolGoodsChose.Count.ToString();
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
        /// 保存调拨基本信息
        /// </summary>
        /// <param name="transaction"></param>
        /// <param name="strVoucherNo"></param>
        /// <param name="strVoucherDate"></param>
        /// <param name="strDesc"></param>
        /// <returns></returns>
        private int SaveGoodsTransfer(MySqlTransaction transaction,string strWarehouseIDFrom, string strWarehouseIDTo,string strHandledByOut,string strHandledByIn,
        string strVoucherNo,
        string strVoucherDate,
        string strDesc)
        {
            // Inserts or updates the goods_transfer header inside the caller's transaction. Add
            // mode writes the owner, the creator and the new voucher number. Modify mode leaves
            // those unchanged on row mstrID and stamps modified_by and modified_datetime. The
            // stored total_qty is whatever txtTotalQty shows, so totals must be current before
            // saving.
            MySqlCommand myCommand;
            MySqlDataReader myReader = null;
            int intResult = 0;//数值大于0表示成功，等于0表示无变化，小于0表示有错误

            string strSQL = null;
            try
            {
                myCommand = new MySqlCommand();
                myCommand.Connection = MysqlClass.Connection;

                //插入
                if (mintOPType == Mode.OPType.ADD)
                {
                    strSQL = "insert goods_transfer("
                    + "owner_id,"
                    + "warehouse_id_from,"
                        + "warehouse_id_to,"
                        + "handled_by_id_from,"
                        + "handled_by_id_to,"
                    + "voucher_no,"//单号
                    + "voucher_date,"//单据日期
                    + "description,"//备注
                    + "total_qty,"//总数量
                    + "created_by"
                    + ")value("
                    + "@owner_id,"
                    + "@warehouse_id_from,"
                    + "@warehouse_id_to,"
                        + "@handled_by_id_from,"
                        + "@handled_by_id_to,"
                        + "@voucher_no,"
                    + "@voucher_date,"
                    + "@description,"
                    + "@total_qty,"
                    + "@created_by"//操作员
                    + ")";

                    myCommand.Parameters.Add("@owner_id", MySqlDbType.Int32);
                    myCommand.Parameters.Add("@warehouse_id_from", MySqlDbType.Int32);
                    myCommand.Parameters.Add("@warehouse_id_to", MySqlDbType.Int32);
                    myCommand.Parameters.Add("@handled_by_id_from", MySqlDbType.Int32);
                    myCommand.Parameters.Add("@handled_by_id_to", MySqlDbType.Int32);
                    myCommand.Parameters.Add("@voucher_no", MySqlDbType.VarChar);
                    myCommand.Parameters.Add("@voucher_date", MySqlDbType.VarChar);
                    myCommand.Parameters.Add("@description", MySqlDbType.VarChar);
                    myCommand.Parameters.Add("@total_qty", MySqlDbType.Decimal);
                    myCommand.Parameters.Add("@created_by", MySqlDbType.Int32);

                    // Parameters are filled by position, so indices 0 to 9 must follow the order
                    // of the Add calls above. Inserting a parameter would shift every later index.
                    myCommand.Parameters[0].Value = Var.gstrOwnerID;
                    myCommand.Parameters[1].Value = strWarehouseIDFrom;
                    myCommand.Parameters[2].Value = strWarehouseIDTo;
                    myCommand.Parameters[3].Value = strHandledByOut;
                    myCommand.Parameters[4].Value = strHandledByIn;

                    myCommand.Parameters[5].Value = strVoucherNo;
                    myCommand.Parameters[6].Value = strVoucherDate;
                    myCommand.Parameters[7].Value = strDesc;
                    myCommand.Parameters[8].Value = txtTotalQty.Text;
                    myCommand.Parameters[9].Value = Var.gUser.UserID;
                }
                //编辑
                else
                {
                    // Modify mode without a loaded voucher id is refused with -1 before any SQL
                    // runs.
                    if ((mstrID == null) || (mstrID.Length <= 0))
                    {
                        intResult = -1;
                        MessageBox.Show(PblFunction.ReadTextFromLanguage("30286"));
                        return intResult;
                    }
                    strSQL = "update goods_transfer set " +
                    " warehouse_id_from=@warehouse_id_from," +
                    " warehouse_id_to=@warehouse_id_to," +
                    " handled_by_id_from=@handled_by_id_from," +
                    " handled_by_id_to=@handled_by_id_to," +
                    " voucher_date=@voucher_date," +
                    " description=@description," +
                    " total_qty=@total_qty," +
                    " modified_by=@modified_by," +
                    " modified_datetime=@modified_datetime" +
                    " where row_id = @row_id";

                    myCommand.Parameters.Add("@warehouse_id_from", MySqlDbType.Int32);
                    myCommand.Parameters.Add("@warehouse_id_to", MySqlDbType.Int32);
                    myCommand.Parameters.Add("@handled_by_id_from", MySqlDbType.Int32);
                    myCommand.Parameters.Add("@handled_by_id_to", MySqlDbType.Int32);
                    myCommand.Parameters.Add("@voucher_date", MySqlDbType.VarChar);
                    myCommand.Parameters.Add("@description", MySqlDbType.VarChar);
                    myCommand.Parameters.Add("@total_qty", MySqlDbType.Decimal);
                    myCommand.Parameters.Add("@modified_by", MySqlDbType.Int32);
                    myCommand.Parameters.Add("@modified_datetime", MySqlDbType.VarChar);
                    myCommand.Parameters.Add("@row_id", MySqlDbType.Int32);

                    // The same positional rule applies here; index 9 is the row id used in the
                    // where clause.
                    myCommand.Parameters[0].Value = strWarehouseIDFrom;
                    myCommand.Parameters[1].Value = strWarehouseIDTo;
                    myCommand.Parameters[2].Value = strHandledByOut;
                    myCommand.Parameters[3].Value = strHandledByIn;

                    myCommand.Parameters[4].Value = strVoucherDate;
                    myCommand.Parameters[5].Value = strDesc;
                    myCommand.Parameters[6].Value = txtTotalQty.Text;
                    myCommand.Parameters[7].Value = Var.gUser.UserID;
                    myCommand.Parameters[8].Value = PblFunction.FormatDateTime(DateTime.Now);
                    myCommand.Parameters[9].Value = mstrID;
                }

                myCommand.CommandText = strSQL;
                myCommand.Transaction = transaction;

                // Returns the affected row count. Exceptions become -1, which Save treats as
                // failure and rolls back.
                intResult = myCommand.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                intResult = -1;
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (myReader != null)
                {
                    if (!myReader.IsClosed)
                    {
                        myReader.Close();
                    }
                    myReader = null;
                }
            }

            return intResult;
        }

        /// <summary>
        /// 保存产品列表
        /// </summary>
        /// <param name="transaction"></param>
        /// <param name="strID"></param>
        /// <returns></returns>
        private int SaveDetail(MySqlTransaction transaction, string strWarehouseIDFrom, string strWarehouseIDTo, string strID=null)
        {
            // Writes the stock_io rows for all lines inside the caller's transaction and returns
            // -1 at the first failure. In modify mode, queued removals are deleted first. Each
            // line then produces two rows in fixed order: j = 1 for the source warehouse with a
            // negative quantity, then j = 2 for the destination with a positive one. Lines are
            // inserted in add mode or when IsNewAdded is set; otherwise their two existing rows
            // are updated.
            int i;
            // Starts at -1. Save refuses an empty line list, so at least one statement runs and
            // overwrites this value.
            int intResult = -1;
            int j;
            int intVoucherType;
            string strQty;
            string strID1;
            string strID2;
            string strQtySmallUnit;
            string strIsSmallUnit;
            bool blnNeedInsert = false;
            MySqlCommand myCommand;

            try
            {
                intVoucherType = 30;

                //删除
                if (mintOPType == Mode.OPType.MODIFY)
                {
                    for (i = 0; i < mcolGoodsRemove.Count; i++)
                    {
                        if (mcolGoodsRemove[i].DetailID != null && mcolGoodsRemove[i].DetailID.Length > 0)
                        {
                            // Queued rows are deleted by row id, and a result of -1 from
                            // ExecuteSQL stops the save.
                            intResult = MysqlClass.ExecuteSQL("delete from stock_io where row_id=" + mcolGoodsRemove[i].DetailID);
                            if (intResult == -1)
                            {
                                return intResult;
                            }
                        }
                    }
                }

                //插入和编辑
                for (i = 0; i < mcolGoodsChose.Count; i++)
                {
                    // Add mode inserts every line. Modify mode inserts only lines added since
                    // loading and updates the rest.
                    if (mintOPType == Mode.OPType.ADD)
                    {
                        blnNeedInsert = true;
                    }
                    else if (mintOPType == Mode.OPType.MODIFY)
                    {
                        if (mcolGoodsChose[i].IsNewAdded)
                        {
                            blnNeedInsert = true;
                        }
                        else
                        {
                            blnNeedInsert = false;
                        }
                    }

                    for (j = 1; j <= 2; j++)
                    {
                        // The quantity is taken as an absolute value and signed by direction.
                        // Example: QTY 3 gives -3 for the source row and 3 for the destination
                        // row.
                        strQty = Math.Abs(decimal.Parse(mcolGoodsChose[i].QTY)).ToString();
                        if (j == 1)//调出仓库
                        {
                            strID2 = strWarehouseIDFrom;
                            strQty = "-" + strQty;
                        }
                        else
                        {
                            strID2 = strWarehouseIDTo;
                        }

                        // qty_small_unit holds the amount in small units. It is unchanged for
                        // small-unit lines; otherwise it is QTY times the conversion rate, with
                        // the same sign. Example: 3 big units at rate 12 give -36 and 36, and a
                        // rate of 0 stores 0.
                        if (mcolGoodsChose[i].UnsingSmallUnit)
                        {
                            strQtySmallUnit = strQty;
                            strIsSmallUnit = "1";
                        }
                        else
                        {
                            strIsSmallUnit = "0";
                            if(mcolGoodsChose[i].UnitConversionRate!=0)
                            {
                                strQtySmallUnit = Math.Abs(decimal.Parse(mcolGoodsChose[i].QTY) * mcolGoodsChose[i].UnitConversionRate).ToString();
                                if (j == 1)
                                {
                                    strQtySmallUnit = "-" + strQtySmallUnit;
                                }
                            }
                            else
                            {
                                strQtySmallUnit = "0";
                            }
                        }                                                               

                        // Unit price, discount rate, discounted price and amount are written as
                        // the fixed literals 0, 100.00, 0 and 0. An insert that affects no row
                        // counts as a failure.
                        if (blnNeedInsert)
                        {
                            //插入调拨离开出库单之产品
                            myCommand = new MySqlCommand("insert stock_io(" +
                                    "owner_id," +
                                    "voucher_type_id," +
                                    "voucher_id," +
                                    "voucher_date," +
                                    "warehouse_id," +
                                    "goods_id," +
                                    "unit_id," +
                                    "qty,qty_small_unit,is_small_unit," +
                                    "unit_price," +
                                    "discount_rate," +
                                    "price_after_discount," +
                                    "amount," +
                                    "remark" +
                                    ")value(" +
                                    "@owner_id," +
                                    "@voucher_type_id," +
                                    "@voucher_id," +
                                    "@voucher_date," +
                                    "@warehouse_id," +
                                    "@goods_id," +
                                    "@unit_id," +
                                    "@qty,@qty_small_unit,@is_small_unit," +
                                    "0," +
                                    "100.00," +
                                    "0,0," +
                                    "@remark" +
                                    ")", MysqlClass.Connection);
                            myCommand.Transaction = transaction;
                            myCommand.Parameters.AddWithValue("@owner_id", Var.gstrOwnerID);
                            myCommand.Parameters.AddWithValue("@voucher_type_id", intVoucherType);
                            myCommand.Parameters.AddWithValue("@voucher_id", strID);
                            // Both rows of a line take the voucher date from the date picker,
                            // formatted by PblFunction.FormatDate.
                            myCommand.Parameters.AddWithValue("@voucher_date", PblFunction.FormatDate(dateVoucher.SelectedDate.Value));
                            myCommand.Parameters.AddWithValue("@warehouse_id", strID2);
                            myCommand.Parameters.AddWithValue("@goods_id", mcolGoodsChose[i].GoodsID);
                            myCommand.Parameters.AddWithValue("@unit_id", mcolGoodsChose[i].UnitID);
                            myCommand.Parameters.AddWithValue("@qty", strQty);
                            myCommand.Parameters.AddWithValue("@qty_small_unit", strQtySmallUnit);
                            myCommand.Parameters.AddWithValue("@is_small_unit", strIsSmallUnit);
                            // A null remark is stored as empty text.
                            myCommand.Parameters.AddWithValue("@remark", mcolGoodsChose[i].Remark ?? "");
                            intResult = myCommand.ExecuteNonQuery();

                            if (intResult <= 0)
                            {
                                return -1;
                            }
                        }
                        else
                        {
                            //编辑调拨离开出库单之产品
                            if (j == 1)
                            {
                                // For j = 1 the update targets the line's own outgoing row. For j
                                // = 2 it targets the paired incoming row found through
                                // GetRowIDStockIn, and a missing partner stops the save with -1.
                                strID1 = mcolGoodsChose[i].DetailID;
                            }
                            else
                            {
                                //对于调入之产品ID处理
                                strID1 = GetRowIDStockIn(mcolGoodsChose[i].DetailID);

                                if(strID1 == null)
                                {
                                    MessageBox.Show(PblFunction.ReadTextFromLanguage("30285") + "\n" + PblFunction.ReadTextFromLanguage("30213") + mcolGoodsChose[i].GoodsID);
                                    return -1;
                                }
                            }

                            myCommand = new MySqlCommand("update stock_io set " +
                                    "voucher_date=@voucher_date," +
                                    "warehouse_id=@warehouse_id," +
                                    "unit_id=@unit_id," +
                                    "qty=@qty," +
                                    "qty_small_unit=@qty_small_unit," +
                                    "is_small_unit=@is_small_unit," +
                                    "remark=@remark" +
                                    " where row_id =@row_id"
                                    , MysqlClass.Connection);
                            myCommand.Transaction = transaction;
                            myCommand.Parameters.AddWithValue("@voucher_date", PblFunction.FormatDate(dateVoucher.SelectedDate.Value));
                            myCommand.Parameters.AddWithValue("@warehouse_id", strID2);
                            myCommand.Parameters.AddWithValue("@unit_id", mcolGoodsChose[i].UnitID);
                            myCommand.Parameters.AddWithValue("@qty", strQty);
                            myCommand.Parameters.AddWithValue("@qty_small_unit", strQtySmallUnit);
                            myCommand.Parameters.AddWithValue("@is_small_unit", strIsSmallUnit);
                            myCommand.Parameters.AddWithValue("@remark", mcolGoodsChose[i].Remark ?? "");
                            myCommand.Parameters.AddWithValue("@row_id", strID1);
                            // Only -1 counts as failure here, so an update that matches zero rows
                            // lets the save continue.
                            intResult = myCommand.ExecuteNonQuery();
                            if (intResult == -1)
                            {
                                return -1;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception makes the whole detail save report -1, so Save rolls the
                // transaction back.
                intResult = -1;
                MessageBox.Show(ex.Message);
            }

            return intResult;
        }

        private string GetGoodsIDByKeywords(string strFieldName, string strKeywords)
        {
            // Looks up the goods id whose given column exactly equals the keywords for the current
            // owner, and returns null when nothing matches. The column name becomes part of the
            // statement text, so it must be a column of goods; the callers here pass only barcode
            // and goods_code. There is no catch, so errors reach the caller's handler, and the
            // finally still closes the connection.
            MySqlCommand myCommand;
            object objResult;

            try
            {
                myCommand = new MySqlCommand("select goods_id from goods where " + strFieldName + "=@keywords"
                    + " and owner_id=@owner_id", MysqlClass.Connection);
                myCommand.Parameters.AddWithValue("@keywords", strKeywords);
                myCommand.Parameters.AddWithValue("@owner_id", Var.gstrOwnerID);

                // ExecuteScalar gives the first column of the first row, or null when no row is
                // found.
                objResult = myCommand.ExecuteScalar();
                if (objResult == null || objResult is DBNull)
                {
                    return null;
                }
                return objResult.ToString();
            }
            finally
            {
                MysqlClass.CloseCnn();
            }
        }

        private void txtKeywords_KeyDown(object sender, KeyEventArgs e)
        {
            // On Enter, non-empty text is matched first as a barcode and then as a goods code, so
            // a barcode match wins when both would match. A match adds the goods, refreshes totals
            // and clears the box for the next scan. No match opens the selection dialog pre-filled
            // with the text. Other keys are ignored.
            string strID;
            string strKeywords;
            bool blnDone;

            blnDone = false;

            try
            {
                if (e.Key == Key.Return)
                {
                    strKeywords = txtKeywords.Text.Trim();
                    if (strKeywords.Length <= 0)
                    {
                        return;
                    }

                    // GetGoodsIDByKeywords throws on database errors, and the catch below shows
                    // them.
                    strID = GetGoodsIDByKeywords("barcode", strKeywords);
                    if (strID != null)//匹配条码成功
                    {
                        blnDone = true;
                    }
                    else
                    {
                        strID = GetGoodsIDByKeywords("goods_code", strKeywords);
                        if (strID != null)
                        {
                            blnDone = true;
                        }
                    }

                    if (blnDone)
                    {
                        // UpdateTotalQty is called directly because this path does not go through
                        // SelectGoods' refresh flag.
                        AddToCart(strID);
                        UpdateTotalQty();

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
        #endregion

        #region NeedSave 是否需要保存

        private string GetFlagForNeedSave()
        {
            // Builds one string from the warehouses, date, total, description and, for each line,
            // its non-null unit, quantities, prices, amount and remark. It then hashes that string
            // through EncryptClass.GetMd5. Null values are skipped. On an exception the message is
            // shown and null is returned.
            string strFlag = null;
            string strOneString = "";

            try
            {
                if (cboWarehouseFrom.SelectedValue != null)
                {
                    strOneString = cboWarehouseFrom.SelectedValue.ToString();
                }
                if (cboWarehouseTo.SelectedValue != null)
                {
                    strOneString += cboWarehouseTo.SelectedValue.ToString();
                }
                if (dateVoucher.SelectedDate != null)
                {
                    strOneString += PblFunction.FormatDate(dateVoucher.SelectedDate.Value);
                }

                // The total is included as displayed text, so it reflects the rounding done by
                // UpdateTotalQty.
                strOneString += txtTotalQty.Text.ToString().Trim();
                strOneString += txtDesc.Text.ToString().Trim();

                int i;
                for (i = 0; i < mcolGoodsChose.Count; i++)
                {
                    if (mcolGoodsChose[i].WarehouseID != null)
                    {
                        strOneString += mcolGoodsChose[i].WarehouseID;
                    }
                    if (mcolGoodsChose[i].UnitID != null)
                    {
                        strOneString += mcolGoodsChose[i].UnitID;
                    }
                    if (mcolGoodsChose[i].OrderQTY != null)
                    {
                        strOneString += mcolGoodsChose[i].OrderQTY;
                    }
                    if (mcolGoodsChose[i].QTY != null)
                    {
                        strOneString += mcolGoodsChose[i].QTY;
                    }
                    if (mcolGoodsChose[i].PriceAfterDiscount != null)
                    {
                        strOneString += mcolGoodsChose[i].PriceAfterDiscount;
                    }
                    if (mcolGoodsChose[i].Amount != null)
                    {
                        strOneString += mcolGoodsChose[i].Amount;
                    }
                    if (mcolGoodsChose[i].Remark != null)
                    {
                        strOneString += mcolGoodsChose[i].Remark;
                    }
                }

                // NeedSave only compares this digest for equality with the stored baseline.
                strFlag = EncryptClass.GetMd5(strOneString, 32);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return strFlag;
        }

        private bool NeedSave()
        {
            // Returns true when the current digest differs from the baseline in
            // mstrOldFlagForNeedSave, and keeps the new digest for Save to adopt after a
            // successful modify. If no baseline was captured, the comparison with null is false,
            // so the result is true.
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
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return blnNeedSave;
        }
        #endregion

        #region 打印之处理

        private void HandlePrint(bool blnIsPreview)
        {
            // Prints or previews the voucher through ExcelHelper, first making sure it is stored.
            // Add mode saves silently, keeps the wait cursor and fetches the new id. Modify mode
            // offers to save when NeedSave reports changes. View mode prints what was loaded. A
            // real print also needs a configured printer that exists, while preview skips that
            // check.
            bool blnShowSettingPrinter = false;

            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                btnPrint.IsEnabled = false;
                btnPreview.IsEnabled = true;

                switch(mintOPType)
                {
                    case Mode.OPType.ADD:
                        if (Var.gUser.GoodsTransferAdd == 1 || Var.gUser.IsAdmin == 1)
                        {
                            // On success Save calls ClearData in add mode, so the id is recovered
                            // from the database rather than from the form.
                            if (!Save(false, false))
                            {
                                return;
                            }
                            mstrID = GetIDAfterAdd();
                            if (mstrID == null)
                            {
                                MessageBox.Show(PblFunction.ReadTextFromLanguage("30025"));
                                return;
                            }
                        }
                        else
                        {
                            // Without add or admin permission nothing is saved and printing is
                            // abandoned; the finally block still restores the buttons and the
                            // cursor.
                            return;
                        }
                        break;
                    case Mode.OPType.MODIFY:
                        // In modify mode, without edit permission or when the user answers No,
                        // printing continues with the data already stored.
                        if (Var.gUser.GoodsTransferEdit == 1 || Var.gUser.IsAdmin == 1)
                        {
                            if (NeedSave())
                            {
                                if (MessageBox.Show(PblFunction.ReadTextFromLanguage("30215"), PblFunction.ReadTextFromLanguage("30021"), MessageBoxButton.YesNo) ==
                                MessageBoxResult.Yes)
                                {
                                    if (!Save(false))
                                    {
                                        return;
                                    }
                                }
                            }
                        }
                        break;
                    default:
                        break;
                }

                string strWarehouseIDOut;
                string strWarehouseNameOut;
                string strWarehouseIDIn;
                string strWarehouseNameIn;

                if (!blnIsPreview)
                {
                    string strPrinterName;
                    // The printer name is read from the local configuration with an empty default,
                    // and empty text means no printer has been chosen.
                    strPrinterName = Var.giniLocalConfig.ReadString("active_printer", "goods_tranfer", "");
                    if (strPrinterName.Length <= 0)
                    {
                        blnShowSettingPrinter = true;
                        MessageBox.Show(PblFunction.ReadTextFromLanguage("30030"));
                        return;
                    }

                    if (!PrinterClass.ExistedPrinterName(strPrinterName))
                    {
                        blnShowSettingPrinter = true;
                        MessageBox.Show(PblFunction.ReadTextFromLanguage("30031"));
                        return;
                    }	
                }
                

                // The warehouse names are taken from the combo boxes' display text and passed with
                // their ids to the print routine.
                if(cboWarehouseFrom.SelectedValue==null)
                {
                    MessageBox.Show(PblFunction.ReadTextFromLanguage("30287"));
                    return;
                }
                strWarehouseIDOut = cboWarehouseFrom.SelectedValue.ToString();
                strWarehouseNameOut = cboWarehouseFrom.Text.ToString();

                if (cboWarehouseTo.SelectedValue == null || cboWarehouseTo.SelectedValue.ToString().Length <= 0)
                {
                    MessageBox.Show(PblFunction.ReadTextFromLanguage("30288"));
                    return;
                }
                strWarehouseIDIn = cboWarehouseTo.SelectedValue.ToString();
                strWarehouseNameIn = cboWarehouseTo.Text.ToString();

                ExcelHelper.PrintGoodsTransfer(mstrID, strWarehouseIDOut, strWarehouseNameOut, strWarehouseIDIn, strWarehouseNameIn,blnIsPreview);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                btnPrint.IsEnabled = true;
                btnPreview.IsEnabled = true;
                Mouse.OverrideCursor = null;

                // When the printer was missing or unknown, a Click is raised on the printer
                // settings button through the dispatcher, which opens PrinterSetupWindow for the
                // user.
                if (blnShowSettingPrinter)
                {
                    btnPrint.Dispatcher.Invoke(new Action(() =>
                    {
                        btnPrinterSettings.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent)); // to your target button
                            }));
                }
            }
        }

        private void btnPreview_Click(object sender, RoutedEventArgs e)
        {
            HandlePrint(true);
        }

        private void textBoxAllow2DP_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Accepts input made only of digits with at most one '.', or a '.' followed by digits;
            // anything else is blocked. A '.' is also blocked when the box already contains one.
            // Example: '7' passes, 'a' is blocked, and '.' typed into '1.5' is blocked.
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("^[.][0-9]+$|^[0-9]*[.]{0,1}[0-9]*$");
            if (regex.IsMatch(e.Text))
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
        #endregion

        private void txtQTY_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                // The focus flag is cleared first, so text changes after this point are not synced
                // to other lines.
                mblnGotFocusQty = false;

                string strQTY = (sender as System.Windows.Controls.TextBox).Text.Trim();

                if (strQTY.Length > 0)
                {
                    // A zero quantity is refused with a message and replaced by 1. Text that is
                    // not a number makes decimal.Parse throw, and its message is shown instead.
                    if (decimal.Parse(strQTY) == 0)
                    {
                        MessageBox.Show(PblFunction.ReadTextFromLanguage("30289"));
                        (sender as System.Windows.Controls.TextBox).Text = "1";
                        UpdateTotalQty();
                    }
                }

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

        private void txtThisPayment_LostFocus(object sender, RoutedEventArgs e)
        {
            // Empty text is replaced by 0 when the box loses focus.
            TextBox tb = (sender as TextBox);
            if (tb.Text.Trim().Length <= 0)
            {
                tb.Text = "0";
            }
        }

        private void txtQTY_GotFocus(object sender, RoutedEventArgs e)
        {
            // Enables syncing in txtQTY_TextChanged while the user types in a quantity box.
            mblnGotFocusQty = true;
        }

        private void txtDiscountRate_KeyDown(object sender, KeyEventArgs e)
        {
            // Limits key input to decimals with two places through
            // PblFunction.AllowTextBoxDecimal; setting Handled to true blocks the key.
            e.Handled = PblFunction.AllowTextBoxDecimal(sender, e, 2);
        }

        private void txtUnitPriceAfterDiscount_KeyDown(object sender, KeyEventArgs e)
        {
            // Same rule as above, with the configured price decimal places.
            e.Handled = PblFunction.AllowTextBoxDecimal(sender, e, Var.gSysParas.PriceDecimalPlaces);
        }

        private void cboWarehouseFrom_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // A cleared selection is ignored. Otherwise every line's inventory is refreshed,
                // since UpdateInventory always recomputes both warehouse columns.
                if ((sender as ComboBox).SelectedValue == null)
                {
                    return;
                }

                UpdateInventory(false, null);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void cboWarehouseTo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Same handling as for the source warehouse: a null selection returns, and any
                // other selection refreshes all lines.
                if ((sender as ComboBox).SelectedValue == null)
                {
                    return;
                }

                UpdateInventory(false, null);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Asks the hosting MainWindow to open a tab; the cast assumes this control is hosted in a
        /// MainWindow.
        /// </summary>
        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            ((MainWindow)Window.GetWindow(this)).OpenTab(sender, e, 351, -1, null, null, null);
        }

        private void btnPrinterSettings_Click(object sender, RoutedEventArgs e)
        {
            // Opens the printer setup dialog modally, owned by the main window. HandlePrint also
            // reaches this dialog by raising this button's Click.
            seltalor.Settings.PrinterSetupWindow w = new seltalor.Settings.PrinterSetupWindow();
            w.Owner = (MainWindow)Window.GetWindow(this);
            w.ReceiverData(30);
            w.ShowDialog();
        }

        private void txtQTY_KeyDown(object sender, KeyEventArgs e)
        {
            // Limits quantity key input to the configured quantity decimal places.
            e.Handled = PblFunction.AllowTextBoxDecimal(sender, e, Var.gSysParas.QtyDecimalPlaces);
        }

        private bool CanContinueIfExceedInventory(bool blnShowMsg = true)
        {
            // Checks that no line would take the source warehouse below zero, unless negative
            // inventory is allowed. Lines are checked in order, and the first shortfall stops the
            // loop, optionally with a message naming the goods code. Save validates the source
            // warehouse before calling this, so its SelectedValue is set. An exception is shown
            // and leaves the result true.
            bool blnResult = true;
            string strWarehouseID;
            string strGoodsID;
            decimal decQTY;

            decimal decInventory;
            int i = 0;

            try
            {
                if (Var.gSysParas.AllowNegativeInventory)//允许负库存，视为能通过检查
                {
                    blnResult = true;
                }
                else
                {
                    strWarehouseID = cboWarehouseFrom.SelectedValue.ToString();

                    for (i = 0; i < mcolGoodsChose.Count; i++)
                    {
                        strGoodsID = mcolGoodsChose[i].GoodsID;
                        decQTY = decimal.Parse(mcolGoodsChose[i].QTY);

                        // In modify mode, the amount already saved for this goods comes from its
                        // positive stock_io row (qty_small_unit > 0) and is subtracted before
                        // testing. For small-unit lines it is subtracted directly: entering 10
                        // where 4 were saved tests 6. For big-unit lines the division binds first,
                        // so QTY 5 with 24 saved at rate 12 tests 5 - 2 = 3.
                        if (mintOPType == Mode.OPType.MODIFY)
                        {
                            string strQTYBontEdit = MysqlClass.GetOneFieldValue("select qty_small_unit from stock_io "
                                + " where voucher_id=" + mstrID
                                + " and voucher_type_id=" + 30.ToString()
                                + " and goods_id=" + strGoodsID
                                + " and qty_small_unit>0");
                            decimal decQTYBontEdit = 0;
                            if (strQTYBontEdit != null)
                            {
                                decQTYBontEdit = Math.Round(decimal.Parse(strQTYBontEdit), Var.gSysParas.QtyDecimalPlaces);
                            }
                            if(mcolGoodsChose[i].UnsingSmallUnit)
                            {
                                decQTY -= decQTYBontEdit;
                            }
                            else
                            {
                                decQTY = Math.Round(decQTY-decQTYBontEdit / mcolGoodsChose[i].UnitConversionRate, Var.gSysParas.QtyDecimalPlaces);
                            }
                        }

                        // Inventory is fetched in the line's unit. A difference of zero or less
                        // never fails, so lowering a quantity always passes.
                        decInventory = decimal.Parse(GoodsClass.GetInventory(strGoodsID, mcolGoodsChose[i].UnsingSmallUnit, false, true, strWarehouseID));
                        if (decQTY > 0 && decQTY > decInventory)
                        {
                            if (blnShowMsg)
                            {
                                MessageBox.Show(PblFunction.ReadTextFromLanguage("30290") + "\n" +
                                    PblFunction.ReadTextFromLanguage("30213") + mcolGoodsChose[i].GoodsCode + "\n" +
                                    PblFunction.ReadTextFromLanguage("30246"));
                            }

                            blnResult = false;
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return blnResult;
        }

        /// <summary>
        /// 保存资料
        /// </summary>
        private bool Save(bool blnShowMsgOfSuccess=true, bool blnSetCursorToBeNull = true)
        {
            // Validates the form, then writes the header and lines in one transaction. The checks
            // run in order: voucher quota, both warehouses chosen and different, at least one
            // line, every quantity non-empty and non-zero, and enough inventory. The first failing
            // check returns false before anything is written. Handlers default to -1 when none is
            // chosen, and true is returned only after Commit.
            int i;
            string strQTY;
            string strWarehouseIDFrom = null;
            string strWarehouseIDTo = null;
            string strHandledByOut = "-1";
            string strHandledByIn = "-1";
            string strDate;
            string strResult = null;
            string strDesc = "";

            MySqlTransaction transaction = null;
            bool oKHandleStockIO = false;
            bool blnTransactionBegined = false;
            bool blnResult = false;

            try
            {
                // Stops before any other check when SysFunction.IsOverRestrictedQtyOfVoucher
                // reports true for goods_transfer.
                if (SysFunction.IsOverRestrictedQtyOfVoucher("goods_transfer", true))
                {
                    return false;
                }

                if (cboWarehouseFrom.SelectedValue == null || cboWarehouseFrom.SelectedValue.ToString().Length <= 0)
                {
                    MessageBox.Show(PblFunction.ReadTextFromLanguage("30287"));
                    return false;
                }
                strWarehouseIDFrom = cboWarehouseFrom.SelectedValue.ToString();

                if (cboWarehouseTo.SelectedValue == null || cboWarehouseTo.SelectedValue.ToString().Length <= 0)
                {
                    MessageBox.Show(PblFunction.ReadTextFromLanguage("30288"));
                    return false;
                }
                strWarehouseIDTo = cboWarehouseTo.SelectedValue.ToString();

                // Source and destination are compared by id text, so choosing the same warehouse
                // twice is refused.
                if (strWarehouseIDFrom.Equals(strWarehouseIDTo))
                {
                    MessageBox.Show(PblFunction.ReadTextFromLanguage("30291"));
                    return false;
                }

                if (cboHandleByFrom.SelectedValue != null && cboHandleByFrom.SelectedValue.ToString().Length > 0)
                {
                    strHandledByOut = cboHandleByFrom.SelectedValue.ToString();
                }

                if (cboHandleByTo.SelectedValue != null && cboHandleByTo.SelectedValue.ToString().Length > 0)
                {
                    strHandledByIn = cboHandleByTo.SelectedValue.ToString();
                }

                if (mcolGoodsChose.Count <= 0)
                {
                    MessageBox.Show(PblFunction.ReadTextFromLanguage("30218"));
                    return false;
                }

                for (i = 0; i < mcolGoodsChose.Count; i++)
                {
                    strQTY = mcolGoodsChose[i].QTY;
                    if (strQTY.Length <= 0)
                    {
                        MessageBox.Show(PblFunction.ReadTextFromLanguage("30292"));
                        return false;
                    }

                    if (decimal.Parse(strQTY) == 0)
                    {
                        MessageBox.Show(PblFunction.ReadTextFromLanguage("30289"));
                        return false;
                    }
                }

                if (!CanContinueIfExceedInventory(true))
                {
                    return false;
                }

                // InitCtrls and LoadBaseInfo set a date. If the picker has been cleared, .Value
                // throws, and the catch shows the message without saving.
                strDate = PblFunction.FormatDate(dateVoucher.SelectedDate.Value);

                strDesc = txtDesc.Text.Trim();

                Mouse.OverrideCursor = Cursors.Wait;
                btnSave.IsEnabled = false;

                //开启新连接
                MysqlClass.CloseCnn();

                //开启事务
                transaction = MysqlClass.Connection.BeginTransaction();
                // From here on, any return or exception leaves oKHandleStockIO false, so the
                // finally block rolls the transaction back.
                blnTransactionBegined = true;

                string strVoucherNo="";
                if (mintOPType == Mode.OPType.ADD)
                {
                    // A new voucher number is drawn only in add mode; the modify update leaves
                    // voucher_no unchanged.
                    strVoucherNo = SysFunction.GetNewVoucherNo(30, true);//获取新单号
                }
                //保存调拨基本信息
                if (SaveGoodsTransfer(transaction,
                    strWarehouseIDFrom,
                    strWarehouseIDTo,
                    strHandledByOut,
                    strHandledByIn,
                    strVoucherNo,
                    strDate,
                    strDesc) < 0)
                {
                    return false;
                }

                //保存调拨单中的产品列表
                if (mintOPType == Mode.OPType.ADD)
                {
                    // In add mode, the new header's row_id is found by voucher number and creator,
                    // newest first, and passed to SaveDetail as the voucher_id for the lines.
                    strResult = MysqlClass.GetOneFieldValue("select row_id from goods_transfer "
                        + " where voucher_no=" + PblFunction.SngQuote(strVoucherNo)
                        + " and created_by=" + Var.gUser.UserID.ToString()
                        + " order by row_id desc"
                    );
                }
                else
                {
                    strResult = mstrID;
                }

                if (SaveDetail(transaction,
                    strWarehouseIDFrom,
                    strWarehouseIDTo,
                    strResult) < 0)
                {
                    return false;
                }

                oKHandleStockIO = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // Passing false for blnSetCursorToBeNull lets HandlePrint keep the wait cursor
                // through its own work.
                if (blnSetCursorToBeNull)
                {
                    Mouse.OverrideCursor = null;
                }
                btnSave.IsEnabled = true;

                //检查是否oKHandleStockIO是成功的
                if (blnTransactionBegined)
                {
                    if (oKHandleStockIO)
                    {
                        // After commit, the query list is flagged for refresh. Add mode clears the
                        // form. Modify mode empties the removal queue, reloads the lines (which
                        // also rebuilds mcolGoodsAll and resets IsNewAdded) and adopts the latest
                        // digest as the new baseline.
                        transaction.Commit();
                        blnResult = true;

                        Var.NeedRefreshGoodsTransferQuery = true;

                        if (mintOPType == Mode.OPType.ADD)
                        {
                            ClearData();
                        }
                        else if (mintOPType == Mode.OPType.MODIFY)
                        {
                            mcolGoodsRemove.Clear();
                            LoadDetail(mstrID, false); 
                            mstrOldFlagForNeedSave = mstrNewFlagForNeedSave;
                        }

                        if (blnShowMsgOfSuccess)
                        {
                            MessageBox.Show(PblFunction.ReadTextFromLanguage("30014"));
                        }   
                    }
                    else
                    {
                        transaction.Rollback();
                    }
                }

                // The connection is closed on every path, whether the save succeeded or not.
                MysqlClass.CloseCnn();
            }

            return blnResult;
        }
    }
}
