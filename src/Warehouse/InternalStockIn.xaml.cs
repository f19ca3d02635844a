/*
 * A WPF user control for entering, editing, viewing and printing one internal stock-in voucher,
 * stored as a header row in internal_stockin and detail rows in stock_io. The host calls
 * ReceiveData with an operation type and record ID. For MODIFY and VIEW it loads the header and
 * details into mcolGoodsChose, the collection bound to the grid, and then applies visibility and
 * permission rules. Goods enter the list through a barcode or code lookup in txtKeywords, or
 * through the goods selection dialog, and both paths end in AddToCart. Save opens a transaction,
 * writes the header with SaveVoucher and the details with SaveStockDetail, and commits only when
 * both succeed.
 */
using seltalor.MyClass;
using Microsoft.CSharp.RuntimeBinder;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace seltalor.Warehouse
{
    public partial class InternalStockIn : UserControl
    {
        public InternalStockIn()
        {
            // Any failure in the setup steps is shown in a message box instead of being thrown, so
            // the control is still created but may be only partly set up.
            try
            {
                // InitializeComponent must run first, because InitCtrls and UpdateUDFTitle both
                // index into grd.Columns, which the XAML creates.
                this.InitializeComponent();

                InitCtrls();

                UpdateUDFTitle();

                // Loads the warehouse list that WarehouseClass.GetWarehouseNameFromCollection
                // later uses to turn each row's WarehouseID into a name.
                WarehouseClass.LoadWarehouseToAppRes();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Shows or collapses the five goods user-defined columns and gives each visible one its
        /// configured name as header. It relies on those columns sitting at grid indexes 13 to 17
        /// in order. If the grid has fewer columns, the indexer throws and the catch shows the
        /// message.
        /// </summary>
        private void UpdateUDFTitle()
        {
            try
            {
                // This is the first user-defined column, and each block below advances it by one,
                // so UDFn maps to column 12+n. For example, with only UDF1 and UDF3 enabled,
                // columns 13 and 15 are shown with their names, and 14, 16 and 17 are collapsed.
                int intColumnIndex = 13;

                //商品自定义属性
                if (Var.gSysParas.EnabledGoodsUDF1)
                {
                    this.grd.Columns[intColumnIndex].Visibility = Visibility.Visible;
                    this.grd.Columns[intColumnIndex].Header = Var.gSysParas.GoodsUDFName1;
                }
                else
                {
                    this.grd.Columns[intColumnIndex].Visibility = Visibility.Collapsed;
                }
                intColumnIndex++;

                if (Var.gSysParas.EnabledGoodsUDF2)
                {
                    this.grd.Columns[intColumnIndex].Visibility = Visibility.Visible;
                    this.grd.Columns[intColumnIndex].Header = Var.gSysParas.GoodsUDFName2;
                }
                else
                {
                    this.grd.Columns[intColumnIndex].Visibility = Visibility.Collapsed;
                }
                intColumnIndex++;

                if (Var.gSysParas.EnabledGoodsUDF3)
                {
                    this.grd.Columns[intColumnIndex].Visibility = Visibility.Visible;
                    this.grd.Columns[intColumnIndex].Header = Var.gSysParas.GoodsUDFName3;
                }
                else
                {
                    this.grd.Columns[intColumnIndex].Visibility = Visibility.Collapsed;
                }
                intColumnIndex++;

                if (Var.gSysParas.EnabledGoodsUDF4)
                {
                    this.grd.Columns[intColumnIndex].Visibility = Visibility.Visible;
                    this.grd.Columns[intColumnIndex].Header = Var.gSysParas.GoodsUDFName4;
                }
                else
                {
                    this.grd.Columns[intColumnIndex].Visibility = Visibility.Collapsed;
                }
                intColumnIndex++;

                if (Var.gSysParas.EnabledGoodsUDF5)
                {
                    this.grd.Columns[intColumnIndex].Visibility = Visibility.Visible;
                    this.grd.Columns[intColumnIndex].Header = Var.gSysParas.GoodsUDFName5;
                }
                else
                {
                    this.grd.Columns[intColumnIndex].Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Returns true when the user holds add, edit or admin rights and the operation is anything
        /// but VIEW. Any one of the three flags is enough for both ADD and MODIFY, so a user with
        /// only InternalStockInAdd set still gets true when a voucher is opened in MODIFY.
        /// </summary>
        private bool CanAddEdit(int intOPType)
        {
            if (Var.gUser.InternalStockInAdd == 1 || Var.gUser.InternalStockInEdit == 1 || Var.gUser.IsAdmin == 1)
            {
                if (intOPType != Mode.OPType.VIEW)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Applies user rights to the toolbar. Editing controls follow CanAddEdit, and the print,
        /// preview and printer-settings buttons follow the print right or admin. Hidden keeps a
        /// control's layout space while Collapsed removes it, so the keyword box and buttons leave
        /// a gap, but the two sync checkboxes do not.
        /// </summary>
        private void Permission(int intOPType)
        {
            try
            {
                if (CanAddEdit(intOPType))
                {
                    // Even when editing is allowed, the keyword box appears only when barcode
                    // entry is enabled in the system parameters.
                    if (Var.gSysParas.EnabledBarcode)
                    {
                        this.txtKeywords.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        this.txtKeywords.Visibility = Visibility.Hidden;
                    }

                    this.btnSelectGoods.Visibility = Visibility.Visible;
                    this.btnSave.Visibility = Visibility.Visible;
                    this.chkSynWarehouse.Visibility = Visibility.Visible;
                    this.chkSynQTY.Visibility = Visibility.Visible;
                }
                else
                {
                    this.txtKeywords.Visibility = Visibility.Hidden;
                    this.btnSelectGoods.Visibility = Visibility.Hidden;
                    this.btnSave.Visibility = Visibility.Hidden;
                    this.chkSynWarehouse.Visibility = Visibility.Collapsed;
                    this.chkSynQTY.Visibility = Visibility.Collapsed;
                }

                if (Var.gUser.InternalStockInPrint == 1 || Var.gUser.IsAdmin == 1)
                {
                    this.btnPreview.Visibility = Visibility.Visible;
                    this.btnPrint.Visibility = Visibility.Visible;
                    this.btnPrinterSettings.Visibility = Visibility.Visible;
                }
                else
                {
                    this.btnPreview.Visibility = Visibility.Collapsed;
                    this.btnPrint.Visibility = Visibility.Collapsed;
                    this.btnPrinterSettings.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Static, so one value is shared by every instance of this control. It is set in
        /// ReceiveData and read by loading, saving, row removal and printing to pick their branch.
        /// It stays -1 until ReceiveData runs.
        /// </summary>
        public static int gintOPType = -1;
        /// <summary>
        /// The internal_stockin row_id being edited or viewed. It is also static. After a print in
        /// ADD mode, GetDAfterAdd fills it with the row just saved.
        /// </summary>
        public static string gstrID = null;
        /// <summary>
        /// The rows bound to the grid. Each row's SN is its stable key, and RowNo is its display
        /// position.
        /// </summary>
        private ObservableCollection<GoodsChoseClass> mcolGoodsChose = new ObservableCollection<GoodsChoseClass>();
        /// <summary>
        /// Rows removed from the grid while in MODIFY. At save, SaveStockDetail deletes the
        /// stock_io row named by each one's DetailID, and the list is cleared after a commit.
        /// </summary>
        private ObservableCollection<GoodsChoseClass> mcolGoodsRemove = new ObservableCollection<GoodsChoseClass>();
        /// <summary>
        /// The grid column index of the barcode column, shown or collapsed in InitCtrls to match
        /// the barcode setting.
        /// </summary>
        private const int GRID_INDEX_BARCODE = 3;
        /// <summary>
        /// Set by AddToCart so that SelectGoods recalculates the total quantity once after the
        /// selection dialog closes, rather than after every single add.
        /// </summary>
        private bool mblnNeedToRefreshTotalQTY = false;
        /// <summary>
        /// True only between a quantity box's GotFocus and LostFocus. txtQTY_TextChanged ignores
        /// changes while it is false, such as rows filled in by LoadDetail before any quantity box
        /// has been focused.
        /// </summary>
        private bool mblnGotFocusQty = false;
        /// <summary>
        /// A running serial number for rows. It is reset by InitCtrls, LoadDetail and ClearData,
        /// and incremented per row. Unlike RowNo it is not renumbered when a row is removed, so row
        /// handlers can find a row by SN.
        /// </summary>
        private int mintSN = 0;

        /// <summary>
        /// The MD5 fingerprint of the form as loaded in MODIFY mode. NeedSave compares it with a
        /// fresh one to tell whether there are unsaved edits.
        /// </summary>
        private string mstrOldFlagForNeedSave;
        /// <summary>
        /// The fingerprint computed by the most recent NeedSave call. After a successful MODIFY
        /// save it becomes the new baseline.
        /// </summary>
        private string mstrNewFlagForNeedSave;

        /// <summary>
        /// Resets the form to an empty voucher: serial counter, row list, barcode controls, the
        /// handled-by employee list and today's date. It then binds the grid to mcolGoodsChose.
        /// </summary>
        private void InitCtrls()
        {
            try
            {
                mintSN = 0;
                mcolGoodsChose.Clear();

                if (Var.gSysParas.EnabledBarcode == true)
                {
                    this.txtKeywords.Visibility = Visibility.Visible;

                    this.grd.Columns[GRID_INDEX_BARCODE].Visibility = Visibility.Visible;
                }
                else
                {
                    this.txtKeywords.Visibility = Visibility.Hidden;

                    this.grd.Columns[GRID_INDEX_BARCODE].Visibility = Visibility.Collapsed;
                }

                UserClass.cboLoadEmployers(this.cboHandledBy, true);
                dateVoucher.SelectedDate = DateTime.Now;

                // Clearing ItemsSource before assigning the collection again makes the grid rebind
                // even if it was already bound to the same collection.
                this.grd.ItemsSource = null;
                this.grd.ItemsSource = mcolGoodsChose;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Rebuilds mcolGoodsChose from the stock_io rows of a voucher, joined to goods, units and
        /// brand. blnNeedCloseCnn only controls the close before the query. The finally block calls
        /// MysqlClass.CloseCnn in every case. Errors are shown, and whatever rows were read before
        /// the error stay in the list.
        /// </summary>
        private void LoadDetail(string strID, bool blnNeedCloseCnn = true)
        {
            string strQTY;
            MySql.Data.MySqlClient.MySqlDataReader dtr = null;
            try
            {
                if(blnNeedCloseCnn)
                {
                    MysqlClass.CloseCnn();
                }

                // Both lists are cleared, so a reload after a MODIFY save also drops any queued
                // removals.
                mcolGoodsChose.Clear();
                mcolGoodsRemove.Clear();

                // The inner join keeps only detail rows whose goods belong to the current owner.
                // The left joins return null unit and brand columns as DBNull, which ToString
                // turns into an empty string. abs(qty) is shown because quantities are edited and
                // saved as positive numbers, and row_id order keeps the entry order.
                string strSQL = "select stock_io.*, goods.goods_code,goods.model,goods.spec,goods.goods_name," + 
                    " goods.udf1 as goods_udf1,goods.udf2 as goods_udf2,goods.udf3 as goods_udf3,goods.udf4 as goods_udf4,goods.udf5 as goods_udf5, " +
                    " unit_s.unit_id as small_unit_id, unit_s.unit_name as small_unit_name, " +
                    " unit_b.unit_id as big_unit_id,unit_b.unit_name as big_unit_name, " + 
                    " brand.brand_name,goods.enabled_double_units,goods.unit_conversion_rate,  " +
                    " stock_io.warehouse_id,  abs(qty) as abs_qty " + 
                    " from  goods  " + 
                    " left join unit as unit_s on unit_s.unit_id=goods.small_unit_id  " + 
                    " left join unit as unit_b on unit_b.unit_id=goods.big_unit_id  " + 
                    " left join brand on brand.brand_id=goods.brand_id  " +
                    " inner join stock_io on stock_io.goods_id=goods.goods_id " + 
                    " where stock_io.voucher_id=@voucher_id and  voucher_type_id=14" + 
                    " and goods.owner_id = @owner_id order by stock_io.row_id";

                MySql.Data.MySqlClient.MySqlCommand cmd = new MySql.Data.MySqlClient.MySqlCommand(strSQL,
                    MysqlClass.Connection);
                cmd.Parameters.AddWithValue("@voucher_id", strID);
                cmd.Parameters.AddWithValue("@owner_id", Var.gstrOwnerID);

                dtr = cmd.ExecuteReader();

                // Serial numbers restart at 1 for a freshly loaded voucher.
                mintSN = 0;
                while (dtr.Read())
                {
                    GoodsChoseClass model = new GoodsChoseClass();

                    mintSN++;

                    model.DetailID = dtr["row_id"].ToString();

                    model.SN = mintSN.ToString();
                    model.GoodsID = dtr["goods_id"].ToString();
                    // For example, SN 3 with goods 105 gives "3-105". This is the form the
                    // unit-switch and remove icons split on '-' to find the row again.
                    model.SNAndGoodsID = mintSN.ToString()+"-"+model.GoodsID;

                    model.BrandName = dtr["brand_name"].ToString();
                    model.GoodsCode = dtr["goods_code"].ToString();
                    model.GoodsName = dtr["goods_name"].ToString();
                    model.Model = dtr["model"].ToString();
                    model.Spec = dtr["spec"].ToString();

                    // The user-defined fields are assigned only when the column is not NULL.
                    // Otherwise they keep whatever default GoodsChoseClass gives them.
                    if (!(dtr["goods_udf1"] is DBNull))
                    {
                        model.UDF1 = dtr["goods_udf1"].ToString();
                    }
                    if (!(dtr["goods_udf2"] is DBNull))
                    {
                        model.UDF2 = dtr["goods_udf2"].ToString();
                    }
                    if (!(dtr["goods_udf3"] is DBNull))
                    {
                        model.UDF3 = dtr["goods_udf3"].ToString();
                    }
                    if (!(dtr["goods_udf4"] is DBNull))
                    {
                        model.UDF4 = dtr["goods_udf4"].ToString();
                    }
                    if (!(dtr["goods_udf5"] is DBNull))
                    {
                        model.UDF5 = dtr["goods_udf5"].ToString();
                    }

                    model.SmallUnitID = dtr["small_unit_id"].ToString();
                    model.SmallUnitName = dtr["small_unit_name"].ToString();

                    // A goods item with enabled_double_units 0 has only a small unit and a
                    // conversion rate of 1. Otherwise the rate is rounded to
                    // ConversationRateDecimalPlaces. For example, 12.3456 with 2 places becomes
                    // 12.35.
                    if (int.Parse(dtr["enabled_double_units"].ToString()) == 0)//非双单位
                    {
                        model.EnabledDoubleUnits = false;

                        model.BigUnitID = null;
                        model.BigUnitName = null;

                        model.UnitConversionRate = 1;

                    }
                    else
                    {
                        model.EnabledDoubleUnits = true;
                        model.BigUnitID = dtr["big_unit_id"].ToString();
                        model.BigUnitName = dtr["big_unit_name"].ToString();

                        model.UnitConversionRate = Math.Round(decimal.Parse(dtr["unit_conversion_rate"].ToString()),Var.gSysParas.ConversationRateDecimalPlaces);
                    }

                    model.UnitID = dtr["unit_id"].ToString();

                    // A unit_id equal to the small unit is treated as the small unit. Any other
                    // value is taken to be the big unit, so its name comes from BigUnitName.
                    if (model.UnitID.Equals(model.SmallUnitID))
                    {
                        model.UnitName = model.SmallUnitName;
                        model.UnsingSmallUnit = true;
                    }
                    else
                    {
                        model.UnitName = model.BigUnitName;
                        model.UnsingSmallUnit = false;
                    }
                    // Math.Round on decimal rounds half to even by default, so 5.125 with 2
                    // decimal places is shown as 5.12.
                    strQTY = Math.Round(decimal.Parse(dtr["abs_qty"].ToString()), Var.gSysParas.QtyDecimalPlaces).ToString();
                    model.QTY =strQTY;
                   
                    model.Remark = dtr["remark"].ToString();

                    // In VIEW mode rows are read-only. The unit-switch icon appears only for
                    // editable goods that have two units.
                    if (gintOPType == Mode.OPType.VIEW)
                    {
                        model.IsEnabled = false;
                    }
                    else
                    {
                        model.IsEnabled = true;
                    }

                    // Loaded rows are not new, so SaveStockDetail updates them by DetailID instead
                    // of inserting them.
                    model.IsNewAdded = false;

                    if (model.EnabledDoubleUnits && model.IsEnabled)
                    {
                        model.IsVisibleForSwitchUnitIcon = true;
                    }
                    else
                    {
                        model.IsVisibleForSwitchUnitIcon = false;
                    }

                    model.WarehouseID = dtr["warehouse_id"].ToString();
                    model.WarehouseName = WarehouseClass.GetWarehouseNameFromCollection(model.WarehouseID);

                    mcolGoodsChose.Add(model);
                }

                // Numbers the rows 1..n for display after the load.
                UpdateAllRowNo();

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // Closes the reader before the connection is released. A reader left open on the
                // shared connection would block the next command.
                if (dtr != null)
                {
                    if (!dtr.IsClosed)
                    {
                        dtr.Close();
                    }
                    dtr = null;
                }

                MysqlClass.CloseCnn();
            }
        }

        /// <summary>
        /// Fills the header fields from the internal_stockin row with the given row_id. If no row
        /// matches, the text fields keep their old values and the handled-by combo gets a null
        /// selection. The connection is closed in finally only when blnNeedCloseCnn is true.
        /// ReceiveData passes false and closes it itself.
        /// </summary>
        private void LoadBaseInfo(string strID, bool blnNeedCloseCnn = true)
        {
            string strHandledBy = null;
            MySql.Data.MySqlClient.MySqlDataReader dtr = null;
            try
            {
                if(blnNeedCloseCnn)
                {
                    MysqlClass.CloseCnn();
                }

                MySql.Data.MySqlClient.MySqlCommand cmd = new MySql.Data.MySqlClient.MySqlCommand("select *" +
                    " from internal_stockin " +
                    " where row_id=@row_id",
                    MysqlClass.Connection);
                cmd.Parameters.AddWithValue("@row_id", strID);

                dtr = cmd.ExecuteReader();

                if (dtr.Read())
                {
                    txtVoucherNo.Text = dtr["voucher_no"].ToString();
                    strHandledBy = dtr["handled_by"].ToString();
                    dateVoucher.SelectedDate = Convert.ToDateTime(dtr["voucher_date"]);
                  
                    txtDesc.Text = dtr["description"].ToString();
                    txtTotalQty.Text = Math.Round(decimal.Parse(dtr["total_qty"].ToString()), Var.gSysParas.QtyDecimalPlaces).ToString();
                }

                // The reader is closed here, before the combo selection is set. The same check in
                // finally then finds it null and skips it.
                if (dtr != null)
                {
                    if (!dtr.IsClosed)
                    {
                        dtr.Close();
                    }
                    dtr = null;
                }

                // Selecting by value only matches if cboLoadEmployers filled the combo with
                // employee IDs as values.
                this.cboHandledBy.SelectedValue = strHandledBy;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (dtr != null)
                {
                    if (!dtr.IsClosed)
                    {
                        dtr.Close();
                    }
                    dtr = null;
                }

                if (blnNeedCloseCnn)
                {
                    MysqlClass.CloseCnn();
                }
            }
        }

        /// <summary>
        /// Adds one goods row, loaded from the database, to the list, and returns true unless an
        /// exception occurs. It is public so outside code can add rows, and txtKeywords_KeyDown
        /// calls it after a successful lookup. A goods ID that matches no row adds nothing, but
        /// still returns true.
        /// </summary>
        public bool AddToCart(string strGoodsID)
        {
            string strSalePrice;
            MySql.Data.MySqlClient.MySqlDataReader dtr = null;
            bool blnSuccess = false;

            try
            {
                // When the goods item is already in the list, the user is asked once. No cancels
                // the add, and Yes adds a second, separate row for the same goods.
                for (int i = 0; i < mcolGoodsChose.Count; i++)
                {
                    if (mcolGoodsChose[i].GoodsID.Equals(strGoodsID))
                    {
                        if (MessageBox.Show(PblFunction.ReadTextFromLanguage("30212") + "\n" +
                            PblFunction.ReadTextFromLanguage("30213") + mcolGoodsChose[i].GoodsCode + "\n" +
                            PblFunction.ReadTextFromLanguage("10072") + mcolGoodsChose[i].GoodsName,
                            PblFunction.ReadTextFromLanguage("30021"),
                            MessageBoxButton.YesNo) == MessageBoxResult.No)
                        {
                            return false;
                        }
                        else
                        {
                            break;
                        }
                    }
                }

                MysqlClass.CloseCnn();

                string strSQL = "select goods.*, unit_s.unit_id as small_unit_id, unit_s.unit_name as small_unit_name, " +
                   " unit_b.unit_id as big_unit_id,unit_b.unit_name as big_unit_name, " +
                   " brand.brand_name " +
                    " from  goods  left join unit as unit_s on unit_s.unit_id=goods.small_unit_id  " +
                   " left join unit as unit_b on unit_b.unit_id=goods.big_unit_id  " +
                   " left join brand on brand.brand_id=goods.brand_id  " +
                   " where goods_id=@goods_id";

                MySql.Data.MySqlClient.MySqlCommand cmd = new MySql.Data.MySqlClient.MySqlCommand(strSQL, MysqlClass.Connection);
                cmd.Parameters.AddWithValue("@goods_id", strGoodsID);

                dtr = cmd.ExecuteReader();

                if (dtr.Read())
                {

                    GoodsChoseClass model = new GoodsChoseClass();
                    // The serial number keeps counting from the largest one used, so it stays
                    // unique even after earlier rows were removed.
                    mintSN++;
                    // A null DetailID marks a row with no stock_io record yet.
                    model.DetailID = null;

                    model.SN = mintSN.ToString();
                    model.GoodsID = strGoodsID;
                    model.SNAndGoodsID = mintSN.ToString() + "-" + strGoodsID;

                    model.BrandName = dtr["brand_name"].ToString();
                    model.Barcode = dtr["barcode"].ToString();
                    model.GoodsCode = dtr["goods_code"].ToString();
                    model.GoodsName = dtr["goods_name"].ToString();
                    model.Model = dtr["model"].ToString();
                    model.Spec = dtr["spec"].ToString();
                    model.Remark = dtr["remark"].ToString();

                    if (!(dtr["udf1"] is DBNull))
                    {
                        model.UDF1 = dtr["udf1"].ToString();
                    }

                    if (!(dtr["udf2"] is DBNull))
                    {
                        model.UDF2 = dtr["udf2"].ToString();
                    }

                    if (!(dtr["udf3"] is DBNull))
                    {
                        model.UDF3 = dtr["udf3"].ToString();
                    }

                    if (!(dtr["udf4"] is DBNull))
                    {
                        model.UDF4 = dtr["udf4"].ToString();
                    }

                    if (!(dtr["udf5"] is DBNull))
                    {
                        model.UDF5 = dtr["udf5"].ToString();
                    }

                    model.SmallUnitID = dtr["small_unit_id"].ToString();
                    model.SmallUnitName = dtr["small_unit_name"].ToString();

                    if (int.Parse(dtr["enabled_double_units"].ToString()) == 0)//非双单位
                    {
                        model.EnabledDoubleUnits = false;

                        model.BigUnitID = null;
                        model.BigUnitName = null;
                        model.UnitConversionRate = 1;
                    }
                    else
                    {
                        model.EnabledDoubleUnits = true;

                        model.BigUnitID = dtr["big_unit_id"].ToString();
                        model.BigUnitName = dtr["big_unit_name"].ToString();

                        model.UnitConversionRate = Math.Round(decimal.Parse(dtr["unit_conversion_rate"].ToString()), Var.gSysParas.ConversationRateDecimalPlaces);
                    }

                    // New rows always start in the small unit, whatever units the goods item has.
                    model.UnitID = model.SmallUnitID;
                    model.UnitName = model.SmallUnitName;
                    model.UnsingSmallUnit = true;

                    
                    strSalePrice = "1.000000";
                    
                    // New rows default to a quantity of 1. Rounding the six-place string to
                    // QtyDecimalPlaces fixes the scale, so with 2 places the grid shows "1.00".
                    model.QTY =Math.Round(decimal.Parse(strSalePrice), Var.gSysParas.QtyDecimalPlaces).ToString();
                    model.ShippedQTY = Math.Round(decimal.Parse("0.000000"), Var.gSysParas.QtyDecimalPlaces).ToString();
                    
                    model.IsEnabled = true;
                    // IsNewAdded makes SaveStockDetail insert this row even in MODIFY mode.
                    model.IsNewAdded = true;

                    if (model.EnabledDoubleUnits && model.IsEnabled)
                    {
                        model.IsVisibleForSwitchUnitIcon = true;
                    }
                    else
                    {
                        model.IsVisibleForSwitchUnitIcon = false;
                    }

                    // The warehouse is inherited from existing rows or from stored preferences.
                    // See GetDefaultWarehouseID.
                    model.WarehouseID = GetDefaultWarehouseID().ToString();
                    model.WarehouseName = WarehouseClass.GetWarehouseNameFromCollection(model.WarehouseID);

                    mcolGoodsChose.Add(model);

                    // Only the row count is refreshed here. The total quantity is recalculated by
                    // the caller, either directly or through mblnNeedToRefreshTotalQTY.
                    txtTotalRows.Text = mcolGoodsChose.Count.ToString();

                    UpdateAllRowNo();
                }

                // Set even when no goods row was read, which only causes a harmless recalculation.
                mblnNeedToRefreshTotalQTY = true;
                blnSuccess = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (dtr != null)
                {
                    if (!dtr.IsClosed)
                    {
                        dtr.Close();
                    }
                    dtr = null;
                }

                // Runs in finally, so the grid scrolls to the last row even when the add was
                // cancelled by an exception.
                SysFunction.DatagridScrollIntoRow(this.grd, mcolGoodsChose.Count - 1);
                MysqlClass.CloseCnn();
            }

            return blnSuccess;
        }

        /// <summary>
        /// GetDefaultWarehouseID：获取默认的仓库ID
        /// </summary>
        /// <returns></returns>
        private int GetDefaultWarehouseID()
        {
            // Picks the warehouse for a new row, in this order: the first existing row with a
            // WarehouseID; then the per-user value stored under default_warehouse_id_for_pi, which
            // cboWarehouseGrd_SelectionChanged writes; then WarehouseClass.GetReservedWarehouseID.
            // It returns -1 when none of these yields a value. A non-numeric ID makes int.Parse
            // throw, and the value found so far is returned after the message.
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
                    //先按照个人用户喜好调取上次录入时的仓库ID.
                    intWarehouseID = Var.giniLocalConfig.ReadInt("default_warehouse_id_for_pi", Var.gUser.UserID.ToString(), -1);

                    if (intWarehouseID == -1)
                    {
                        string strWarehouseID = WarehouseClass.GetReservedWarehouseID();
                        if (strWarehouseID != null)
                        {
                            intWarehouseID = int.Parse(strWarehouseID);
                        }

                    }

                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return intWarehouseID;
        }

        /// <summary>
        /// Rewrites RowNo as the 1-based display position of each row. It runs after every load,
        /// add and remove, because removal leaves gaps in SN.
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


        /// <summary>
        /// A plain Save with the default arguments, which show the success message and clear the
        /// wait cursor.
        /// </summary>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            Save(sender, e);
        }

        /// <summary>
        /// Resets the form after a committed ADD so the next voucher can be entered. The handled-by
        /// selection and the date are kept, so consecutive vouchers reuse them.
        /// </summary>
        private void ClearData()
        {
            try
            {
                mcolGoodsChose.Clear();

                this.txtTotalQty.Text = "0";
                this.txtDesc.Text = "";
           
                // The voucher number panel is hidden again because the next voucher has no number
                // until it is saved.
                this.spVoucherNo.Visibility = Visibility.Collapsed;
                mintSN = 0;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Sums the QTY strings of all rows and shows the rounded total and the row count. For
        /// example, 1.5 + 2 + 0.25 gives 3.75. An empty or non-numeric QTY makes decimal.Parse
        /// throw, and both totals keep their old text.
        /// </summary>
        private void UpdateTotalQty()
        {
            try
            {
                decimal decTotalQty = decimal.Zero;
                for (int i = 0; i < mcolGoodsChose.Count; i++)
                {
                    decTotalQty += decimal.Parse(mcolGoodsChose[i].QTY);
                }

                this.txtTotalRows.Text = mcolGoodsChose.Count.ToString();
                this.txtTotalQty.Text = Math.Round(decTotalQty, Var.gSysParas.QtyDecimalPlaces).ToString();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Runs when a grid row's warehouse changes. It stores the choice as the user's default
        /// warehouse, refreshes that row's stock figure, and, when chkSynWarehouse is checked,
        /// copies the warehouse to every editable row. The combo's Tag must hold the goods ID.
        /// Without it the handler stops after saving the preference.
        /// </summary>
        private void cboWarehouseGrd_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string strSelectedID;
            string strSelectedName;
            string strGoodsID = null;
            try
            {
                if((sender as ComboBox).SelectedItem == null)
                {
                    return;
                }
                strSelectedID = ((seltalor.MyClass.WarehouseClass)(sender as ComboBox).SelectedItem).WarehouseID;
                strSelectedName = ((seltalor.MyClass.WarehouseClass)(sender as ComboBox).SelectedItem).WarehouseName;

                int intOldWarehouseID = Var.giniLocalConfig.ReadInt("default_warehouse_id_for_pi", Var.gUser.UserID.ToString(), -1);

                // Writes the setting only when it differs from the stored value.
                if (int.Parse(strSelectedID) != intOldWarehouseID)
                {
                    Var.giniLocalConfig.WriteInt("default_warehouse_id_for_pi", Var.gUser.UserID.ToString(), int.Parse(strSelectedID));
                }

                if ((sender as ComboBox).Tag != null)
                {
                    strGoodsID = (sender as ComboBox).Tag.ToString();
                }
                else
                {
                    return;
                }

                ShowInventory(strSelectedID, strGoodsID);

                // Rows disabled for VIEW are skipped when the warehouse is copied across rows.
                if (this.chkSynWarehouse.IsChecked == true)
                {
                    for (int i = 0; i < mcolGoodsChose.Count; i++)
                    {
                        if (mcolGoodsChose[i].IsEnabled)
                        {
                            mcolGoodsChose[i].WarehouseID = strSelectedID;
                            mcolGoodsChose[i].WarehouseName = strSelectedName;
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
        /// Opens the goods selection dialog modally. It passes this control and any keywords, so
        /// the dialog opens pre-filtered when called from a failed barcode or code lookup. Because
        /// ShowDialog blocks, the total refresh below happens once, after all goods picked in the
        /// dialog have been added.
        /// </summary>
        private void SelectGoods(string strKeywords = null)
        {
            try
            {
                GoodsFolder.SelectGoodsWindow win = new GoodsFolder.SelectGoodsWindow();
                win.Owner = Window.GetWindow(this) as MainWindow;
                
                win.ReceiveData(this, 8, strKeywords, null);
                win.ShowDialog();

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
            SelectGoods(strKeywords:null);
        }

        /// <summary>
        /// When chkSynQTY is checked, copies the new quantity to every other editable row. The row
        /// whose SN matches is skipped. The total is recalculated either way. For example, with
        /// three rows and row 2 changed to 4, rows 1 and 3 also become 4.
        /// </summary>
        private void UpdateQty(string strSN, decimal decNewQTY)
        {
            try
            {
                for (int i = 0; i < mcolGoodsChose.Count; i++)
                {
                    if (this.chkSynQTY.IsChecked == true)
                    {
                        if (mcolGoodsChose[i].IsEnabled && !mcolGoodsChose[i].SN.Equals(strSN))
                        {
                            mcolGoodsChose[i].QTY = decNewQTY.ToString();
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

        /// <summary>
        /// Reacts to typing in a row's quantity box. The box's Tag carries the row SN. An empty box
        /// is ignored, and text that decimal.Parse rejects ends in the message box.
        /// </summary>
        private void txtQTY_TextChanged(object sender, TextChangedEventArgs e)
        {
            string strSN;

            try
            {
                if (mblnGotFocusQty == false)
                {
                    //不是“唯一的有效文本框”
                    return;
                }

                System.Windows.Controls.TextBox txt = null;
                txt = (System.Windows.Controls.TextBox)sender;

                string strQTY = txt.Text.Trim().ToString();
                if (strQTY.Length <= 0)
                {
                    return;
                }

                strSN = txt.Tag.ToString();
                // The typed value is rounded before it is copied to the other rows. For example,
                // 2.345 with 2 places becomes 2.34 under half-to-even rounding.
                decimal decQTY = Math.Round(decimal.Parse(strQTY), Var.gSysParas.QtyDecimalPlaces);

                UpdateQty(strSN, decQTY);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Refreshes the on-hand stock shown for a goods item in the given warehouse, using that
        /// row's current unit. Only the first row with that goods ID is updated, even if the goods
        /// item appears in several rows.
        /// </summary>
        private void ShowInventory(string strWarehouseID, string strGoodsID)
        {
            try
            {
                for (int i = 0; i < mcolGoodsChose.Count; i++)
                {
                    if (mcolGoodsChose[i].GoodsID.Equals(strGoodsID))
                    {

                        mcolGoodsChose[i].QTYInStock = GoodsClass.GetInventory(strGoodsID, mcolGoodsChose[i].UnsingSmallUnit, false, blnSpecifyWarehouse: true,
                            strWarehouseID: strWarehouseID);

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
        /// Toggles a double-unit row between its small and big unit, then refreshes the total and
        /// that row's stock figure in the new unit. The icon's Tag holds "SN-GoodsID". The QTY
        /// number is not converted: 5 in the small unit becomes 5 in the big unit. At save, with a
        /// rate of 12, that 5 is written as a small-unit quantity of 60.
        /// </summary>
        private void imgSwitchUnit_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            string strGoodsID;
            string oldUnitID, oldUniitName, smallUnitID, smallUnitName, bigUnitID, bigUnitName;
            int i = 0;
            try
            {
                MysqlClass.CloseCnn();

                string strParam = ((System.Windows.Controls.Image)sender).Tag.ToString();

                string strSN = PblFunction.SeparateStr(strParam, 0, '-');
                strGoodsID = PblFunction.SeparateStr(strParam, 1, '-');
              
                for (i = 0; i < mcolGoodsChose.Count; i++)
                {
                    if (mcolGoodsChose[i].SN.Equals(strSN))
                    {
                        
                        oldUnitID = mcolGoodsChose[i].UnitID;
                        oldUniitName = mcolGoodsChose[i].UnitName;
                        smallUnitID = mcolGoodsChose[i].SmallUnitID;
                        smallUnitName = mcolGoodsChose[i].SmallUnitName;
                        bigUnitID = mcolGoodsChose[i].BigUnitID;
                        bigUnitName = mcolGoodsChose[i].BigUnitName;

                        // If the row currently uses the small unit, it switches to the big unit.
                        // Any other unit switches back to the small unit.
                        if (oldUnitID.Equals(smallUnitID))//目前单位是小单位 ，应该切到大单位
                        {
                            mcolGoodsChose[i].UnitID = bigUnitID;
                            mcolGoodsChose[i].UnitName =  bigUnitName;
                            mcolGoodsChose[i].UnsingSmallUnit = false;

                        }
                        else
                        {
                            mcolGoodsChose[i].UnitID =  smallUnitID;
                            mcolGoodsChose[i].UnitName =  smallUnitName;
                            mcolGoodsChose[i].UnsingSmallUnit = true;
                        }

                        UpdateTotalQty();

                        mcolGoodsChose[i].QTYInStock = GoodsClass.GetInventory(
                                    strGoodsID, mcolGoodsChose[i].UnsingSmallUnit, false,
                                    blnSpecifyWarehouse: true,
                                    strWarehouseID: mcolGoodsChose[i].WarehouseID);
                                    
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
        /// Removes the row whose SN is in the icon's Tag and renumbers the rest. In MODIFY mode the
        /// row is first queued in mcolGoodsRemove so its stock_io record is deleted at save. In ADD
        /// mode it is simply dropped.
        /// </summary>
        private void imgRemove_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                string strSN;
                strSN = ((System.Windows.Controls.Image)sender).Tag.ToString();
                strSN = PblFunction.SeparateStr(strSN, 0, '-');

                for (int i = 0; i < mcolGoodsChose.Count; i++)
                {
                    if (mcolGoodsChose[i].SN.Equals(strSN))
                    {
                        if (gintOPType == Mode.OPType.MODIFY)
                        {
                            mcolGoodsRemove.Add(mcolGoodsChose[i]);
                        }

                        mcolGoodsChose.RemoveAt(i);

                        UpdateAllRowNo();
                        UpdateTotalQty();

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
        /// Returns the highest internal_stockin row_id that the current user created for this
        /// owner, or null on error. HandlePrint uses it to find the voucher just saved in ADD mode,
        /// because that save clears the form.
        /// </summary>
        private string GetDAfterAdd()
        {
            string strID = null;

            try
            {
                strID = MysqlClass.GetOneFieldValue("select max(row_id) as max_id from internal_stockin " +
                    " where owner_id=" + Var.gstrOwnerID + " and created_by=" + Var.gUser.UserID.ToString());
                    
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return strID;
        }

        /// <summary>
        /// The voucher number panel is hidden for ADD, since the number is only generated at save,
        /// and shown for MODIFY and VIEW. Any other value leaves it as it is.
        /// </summary>
        private void SetCtrlsVisible(int intOPType)
        {
            try
            {
                switch (intOPType)
                {
                    case Mode.OPType.ADD:
                        this.spVoucherNo.Visibility = Visibility.Collapsed;
                        break;
                    case Mode.OPType.MODIFY:
                    case Mode.OPType.VIEW:
                        this.spVoucherNo.Visibility = Visibility.Visible;
                        break;
                }

              
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// The entry point that puts the control into a mode. It stores the operation type and ID
        /// in the static fields and labels the save button. For MODIFY and VIEW it loads the header
        /// and details without closing the connection in between, and the finally block closes it.
        /// The baseline fingerprint is taken right after loading, so any later edit counts as
        /// unsaved. Permission runs after loading, so it reflects the final mode.
        /// </summary>
        public void ReceiveData(int intOPType, string strID)
        {
            try
            {
                gintOPType = intOPType;
                gstrID = strID;

                gintOPType = intOPType;

                SysFunction.SetSaveButtonContent(this.btnSave, intOPType);


                if (gintOPType == Mode.OPType.MODIFY || gintOPType == Mode.OPType.VIEW)
                {
                    MysqlClass.CloseCnn();
                    gstrID = strID;

                    LoadBaseInfo(gstrID, false);

                    LoadDetail(gstrID, false);

                    if (gintOPType == Mode.OPType.MODIFY)
                    {
                        // The baseline is taken only in MODIFY, which is the only mode in which
                        // HandlePrint calls NeedSave.
                        mstrOldFlagForNeedSave = GetFlagForNeedSave();
                    }
                }


                SetCtrlsVisible(intOPType);

                Permission(intOPType);

                // In ADD mode the list was already emptied by InitCtrls, so the count shows 0.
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
        /// Inserts (ADD) or updates (other modes) the internal_stockin header inside the caller's
        /// transaction. It returns the affected row count, or -1 when the record ID is missing or
        /// an exception occurs. Parameter values are assigned by position, so each Add call must
        /// stay in the same order as the index assignments below it.
        /// </summary>
        private int SaveVoucher(MySql.Data.MySqlClient.MySqlTransaction transaction, string strHandledBy, string strVoucherDate, string strDesc,  string strVoucherNo)
        {
            MySql.Data.MySqlClient.MySqlCommand cmd;
            MySql.Data.MySqlClient.MySqlDataReader dtr = null;

            int intReturned = 0;
            string strSQL = null;

            try
            {
                cmd = new MySql.Data.MySqlClient.MySqlCommand();
                cmd.Connection = MysqlClass.Connection;

                if (gintOPType == Mode.OPType.ADD)
                {
                    // The voucher number is written only on insert. The update leaves voucher_no
                    // and created_by as they are and records who modified the row and when.
                    strSQL = "insert internal_stockin(owner_id,voucher_no,voucher_date,description,total_qty,handled_by,created_by)value(" +
                            "@owner_id,@voucher_no,@voucher_date,@description,@total_qty,@handled_by,@created_by)";

                    cmd.Parameters.Add("@owner_id", MySql.Data.MySqlClient.MySqlDbType.Int32);
                    cmd.Parameters.Add("@voucher_no", MySql.Data.MySqlClient.MySqlDbType.VarString);


                    cmd.Parameters.Add("@voucher_date", MySql.Data.MySqlClient.MySqlDbType.VarString);

                    cmd.Parameters.Add("@description", MySql.Data.MySqlClient.MySqlDbType.VarString);
                    cmd.Parameters.Add("@total_qty", MySql.Data.MySqlClient.MySqlDbType.Decimal);

                    cmd.Parameters.Add("@handled_by", MySql.Data.MySqlClient.MySqlDbType.Int32);
                    cmd.Parameters.Add("@created_by", MySql.Data.MySqlClient.MySqlDbType.Int32);

                    cmd.Parameters[0].Value = Var.gstrOwnerID;
                    cmd.Parameters[1].Value = strVoucherNo;
                    cmd.Parameters[2].Value = strVoucherDate;
                    cmd.Parameters[3].Value = strDesc;
                    // The total is taken from the on-screen text, which UpdateTotalQty and
                    // LoadBaseInfo keep in step with the rows.
                    cmd.Parameters[4].Value = txtTotalQty.Text;
                    cmd.Parameters[5].Value = strHandledBy;
                    cmd.Parameters[6].Value = Var.gUser.UserID;

                }
                else
                {
                    // Without a record ID, an update would have no target row, so the save is
                    // abandoned with a message and -1.
                    if (gstrID == null || gstrID.Length <= 0)
                    {
                        intReturned = -1;
                        MessageBox.Show(PblFunction.ReadTextFromLanguage("30286"));

                        return intReturned;
                    }

                    strSQL = "update internal_stockin set " +
                          " voucher_date=@voucher_date,description=@description,total_qty=@total_qty,modified_by=@modified_by,modified_datetime=@modified_datetime,handled_by=@handled_by " +
                          " where row_id = @row_id";

                    cmd.Parameters.Add("@voucher_date", MySql.Data.MySqlClient.MySqlDbType.VarString);

                    cmd.Parameters.Add("@description", MySql.Data.MySqlClient.MySqlDbType.VarString);

                    cmd.Parameters.Add("@total_qty", MySql.Data.MySqlClient.MySqlDbType.Decimal);

                    cmd.Parameters.Add("@modified_by", MySql.Data.MySqlClient.MySqlDbType.Int32);
                    cmd.Parameters.Add("@modified_datetime", MySql.Data.MySqlClient.MySqlDbType.VarString);
                    cmd.Parameters.Add("@handled_by", MySql.Data.MySqlClient.MySqlDbType.Int32);
                    cmd.Parameters.Add("@row_id", MySql.Data.MySqlClient.MySqlDbType.Int32);

                    cmd.Parameters[0].Value = strVoucherDate;
                    cmd.Parameters[1].Value = strDesc;
                    cmd.Parameters[2].Value = txtTotalQty.Text;
                    cmd.Parameters[3].Value = Var.gUser.UserID;
                    cmd.Parameters[4].Value = PblFunction.FormatDateTime(DateTime.Now);
                    cmd.Parameters[5].Value = strHandledBy;
                    cmd.Parameters[6].Value = gstrID;
                }

                cmd.CommandText = strSQL;

                // Binding the command to the transaction lets Save roll the header back when
                // detail saving fails.
                cmd.Transaction = transaction;
                intReturned = cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                intReturned = -1;
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (dtr != null)
                {
                    if (!dtr.IsClosed)
                    {
                        dtr.Close();
                    }
                    dtr = null;
                }
            }

            return intReturned;
        }

        /// <summary>
        /// Writes the detail rows for the voucher inside the caller's transaction. It finds the
        /// voucher ID, deletes rows removed in MODIFY, then inserts or updates each grid row. It
        /// returns the result of the last statement, and -1 on any failure. A null voucher ID from
        /// the lookup makes .Length throw, which is also caught and returned as -1.
        /// </summary>
        private int SaveStockDetail(MySql.Data.MySqlClient.MySqlTransaction transaction, string strVoucherNo)
        {
            int i;
            int intReturned = -1;
            int intVoucherTypeID;
            string strSQL;
            string strVoucherID = null;
            string strQTY;
            string newUnitID;
            bool mblnNeedIncInventory = false;
            try
            {
                // The same voucher type value that LoadDetail filters stock_io on, so the rows
                // written here are the ones read back.
                intVoucherTypeID = 14;

                if (gintOPType == Mode.OPType.ADD)
                {
                    // In ADD mode the header was just inserted, so its row_id is looked up by the
                    // voucher number it was given.
                    strSQL = "select row_id from internal_stockin where owner_id= " + Var.gstrOwnerID + " and voucher_no=" + PblFunction.SngQuote(strVoucherNo);
                    strVoucherID = MysqlClass.GetOneFieldValue(strSQL);
                    if (strVoucherID.Length <= 0)
                    {
                        MessageBox.Show(PblFunction.ReadTextFromLanguage("30225"));
                        return intReturned;
                    }
                }
                else if (gintOPType == Mode.OPType.MODIFY)
                {
                    strVoucherID = gstrID;
                    // Each queued removal is deleted by its stock_io row_id. The first delete that
                    // returns -1 stops the save.
                    for (i = 0; i < mcolGoodsRemove.Count; i++)
                    {
                        strSQL = "delete from stock_io where row_id=" + mcolGoodsRemove[i].DetailID;
                        intReturned = MysqlClass.ExecuteSQL(strSQL);
                        if (intReturned == -1)
                        {
                            return intReturned;
                        }
                    }
                }

                for (i = 0; i < mcolGoodsChose.Count; i++)
                {
                    MySql.Data.MySqlClient.MySqlCommand cmd = new MySql.Data.MySqlClient.MySqlCommand();

                    // ADD inserts every row. MODIFY inserts only rows added in this session and
                    // updates the others by DetailID.
                    if (gintOPType == Mode.OPType.ADD)
                    {
                        mblnNeedIncInventory = true;
                    }
                    else if (gintOPType == Mode.OPType.MODIFY)
                    {
                        if (mcolGoodsChose[i].IsNewAdded)
                        {
                            mblnNeedIncInventory = true;
                        }
                        else
                        {
                            mblnNeedIncInventory = false;
                        }
                    }

                    if (mblnNeedIncInventory)
                    {
                        strSQL = "insert stock_io(" +
                            "owner_id,voucher_type_id,voucher_id,voucher_date,warehouse_id,goods_id,unit_id," +
                            "qty,qty_small_unit,is_small_unit," +
                            "unit_price,discount_rate,price_after_discount,amount," +
                            "remark" +
                            ")value(" +
                            "@owner_id,@voucher_type_id,@voucher_id,@voucher_date,@warehouse_id,@goods_id,@unit_id," +
                            "@qty,@qty_small_unit,@is_small_unit," +
                            "@unit_price,@discount_rate,@price_after_discount,@amount," +
                            "@remark" +
                            ")";

                        cmd.CommandText = strSQL;
                        cmd.Connection = MysqlClass.Connection;
                        cmd.Transaction = transaction;

                        cmd.Parameters.Add("@owner_id", MySql.Data.MySqlClient.MySqlDbType.Int32);
                        cmd.Parameters.Add("@voucher_type_id", MySql.Data.MySqlClient.MySqlDbType.Int32);
                        cmd.Parameters.Add("@voucher_id", MySql.Data.MySqlClient.MySqlDbType.Int32);

                        cmd.Parameters.Add("@voucher_date", MySql.Data.MySqlClient.MySqlDbType.VarString);


                        cmd.Parameters.Add("@warehouse_id", MySql.Data.MySqlClient.MySqlDbType.Int32);

                        cmd.Parameters.Add("@goods_id", MySql.Data.MySqlClient.MySqlDbType.Int32);
                        cmd.Parameters.Add("@unit_id", MySql.Data.MySqlClient.MySqlDbType.Int32);
                        cmd.Parameters.Add("@qty", MySql.Data.MySqlClient.MySqlDbType.Decimal);

                        cmd.Parameters.Add("@qty_small_unit", MySql.Data.MySqlClient.MySqlDbType.Decimal);
                        cmd.Parameters.Add("@is_small_unit", MySql.Data.MySqlClient.MySqlDbType.Int32);
                        

                        cmd.Parameters.Add("@unit_price", MySql.Data.MySqlClient.MySqlDbType.Decimal);
                        cmd.Parameters.Add("@discount_rate", MySql.Data.MySqlClient.MySqlDbType.Decimal);
                        cmd.Parameters.Add("@price_after_discount", MySql.Data.MySqlClient.MySqlDbType.Decimal);
                        cmd.Parameters.Add("@amount", MySql.Data.MySqlClient.MySqlDbType.Decimal);

                        cmd.Parameters.Add("@remark", MySql.Data.MySqlClient.MySqlDbType.VarString);

                        cmd.Parameters[0].Value = Var.gstrOwnerID;
                        cmd.Parameters[1].Value = intVoucherTypeID;
                        cmd.Parameters[2].Value = strVoucherID;
                        cmd.Parameters[3].Value = PblFunction.FormatDate(this.dateVoucher.SelectedDate.Value);
                        cmd.Parameters[4].Value = mcolGoodsChose[i].WarehouseID;
                        cmd.Parameters[5].Value = mcolGoodsChose[i].GoodsID;
                        cmd.Parameters[6].Value = mcolGoodsChose[i].UnitID;

                        // Quantities are stored as positive values, matching the abs(qty) that
                        // LoadDetail reads back.
                        strQTY = Math.Abs(decimal.Parse(mcolGoodsChose[i].QTY)).ToString();
                        cmd.Parameters[7].Value = strQTY;

                        // qty_small_unit always holds the quantity in the small unit. A small-unit
                        // row copies qty, and a big-unit row multiplies by the conversion rate, so
                        // 3 with a rate of 12 stores 36. A rate of 0 stores 0. is_small_unit is 1
                        // or 0 to match.
                        if (mcolGoodsChose[i].UnsingSmallUnit)
                        {
                            cmd.Parameters[8].Value = cmd.Parameters[7].Value;
                            newUnitID = "1";
                            cmd.Parameters[9].Value = newUnitID;
                        }
                        else
                        {
                            newUnitID = "0";
                            if (mcolGoodsChose[i].UnitConversionRate != 0)
                            {
                                strQTY = Math.Abs(decimal.Parse(mcolGoodsChose[i].QTY) * mcolGoodsChose[i].UnitConversionRate).ToString();
                                cmd.Parameters[8].Value = strQTY;
                            }
                            else
                            {
                                cmd.Parameters[8].Value ="0";
                            }

                            cmd.Parameters[9].Value = newUnitID;
                        }

                        // This voucher carries no prices: unit price, price after discount and
                        // amount are 0, and the discount rate is 100.
                        cmd.Parameters[10].Value = 0;
                        cmd.Parameters[11].Value = 100.00;
                        cmd.Parameters[12].Value = 0;
                        cmd.Parameters[13].Value = 0;

                        cmd.Parameters[14].Value = mcolGoodsChose[i].Remark;

                        intReturned = cmd.ExecuteNonQuery();

                        // An insert that affects no row counts as a failure.
                        if (intReturned <= 0)
                        {
                            return -1;
                        }
                    }
                    else
                    {
                        // ----  更新

                        strSQL = "update stock_io set " +
                            " voucher_date=@voucher_date,warehouse_id=@warehouse_id,goods_id=@goods_id,unit_id=@unit_id," +
                            " qty=@qty,qty_small_unit=@qty_small_unit,is_small_unit=@is_small_unit,remark=@remark " +
                            " where row_id = @row_id";


                        // The update reuses the same quantity rules as the insert, targets the
                        // existing stock_io row by DetailID, and leaves the price columns alone.
                        cmd.CommandText = strSQL;
                        cmd.Connection = MysqlClass.Connection;

                        cmd.Transaction = transaction;

                        cmd.Parameters.Add("@voucher_date", MySql.Data.MySqlClient.MySqlDbType.VarString);

                        cmd.Parameters.Add("@warehouse_id", MySql.Data.MySqlClient.MySqlDbType.VarString);

                        cmd.Parameters.Add("@goods_id", MySql.Data.MySqlClient.MySqlDbType.VarString);

                        cmd.Parameters.Add("@unit_id", MySql.Data.MySqlClient.MySqlDbType.VarString);

                        cmd.Parameters.Add("@qty", MySql.Data.MySqlClient.MySqlDbType.VarString);

                        cmd.Parameters.Add("@qty_small_unit", MySql.Data.MySqlClient.MySqlDbType.VarString);

                        cmd.Parameters.Add("@is_small_unit", MySql.Data.MySqlClient.MySqlDbType.VarString);

                        cmd.Parameters.Add("@remark", MySql.Data.MySqlClient.MySqlDbType.VarString);

                        cmd.Parameters.Add("@row_id", MySql.Data.MySqlClient.MySqlDbType.VarString);

                        cmd.Parameters[0].Value = PblFunction.FormatDate(this.dateVoucher.SelectedDate.Value);
                        cmd.Parameters[1].Value = mcolGoodsChose[i].WarehouseID;
                        cmd.Parameters[2].Value = mcolGoodsChose[i].GoodsID;
                        cmd.Parameters[3].Value = mcolGoodsChose[i].UnitID;

                        strQTY = Math.Abs(decimal.Parse(mcolGoodsChose[i].QTY)).ToString();
                        cmd.Parameters[4].Value = strQTY;

                        if (mcolGoodsChose[i].UnsingSmallUnit)
                        {
                           
                            cmd.Parameters[5].Value = strQTY; 
                            cmd.Parameters[6].Value = "1";
                            
                        }
                        else
                        {
                           
                            // Unlike the insert branch, a rate of 0 is not special-cased here, so
                            // it yields a small-unit quantity of 0 through the multiplication.
                            strQTY = Math.Abs(decimal.Parse(mcolGoodsChose[i].QTY) * mcolGoodsChose[i].UnitConversionRate).ToString();
                            cmd.Parameters[5].Value =  strQTY; 
                            cmd.Parameters[6].Value = "0";

                      
                        }

                        cmd.Parameters[7].Value = mcolGoodsChose[i].Remark;
                        cmd.Parameters[8].Value = mcolGoodsChose[i].DetailID;

                        intReturned = cmd.ExecuteNonQuery();

                        // Only -1 counts as a failure here, so an update that matches no row lets
                        // the save continue.
                        if (intReturned == -1)
                        {
                            return -1;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                intReturned = -1;
                MessageBox.Show(ex.Message);
            }

            return intReturned;
        }

        /// <summary>
        /// On Enter, looks the keywords up first as a barcode and then as a goods code within the
        /// current owner. A hit is added straight to the list, and the box is cleared and refocused
        /// for the next scan. A miss opens the selection dialog pre-filtered with the keywords. An
        /// empty box does nothing.
        /// </summary>
        private void txtKeywords_KeyDown(object sender, KeyEventArgs e)
        {
            string strKeywords, strGoodsID = null;
            bool blnNeedAdd = false;

            try
            {
                if (e.Key == Key.Return)
                {
                    strKeywords = txtKeywords.Text.Trim();
                    if (strKeywords.Length <= 0)
                    {
                        return;
                    }

                    strGoodsID = GetGoodsIDByKeywords("select goods_id from goods where barcode=@keywords and owner_id=@owner_id", strKeywords);
                    if (strGoodsID != null)
                    {
                        blnNeedAdd = true;
                    }
                    else
                    {
                        strGoodsID = GetGoodsIDByKeywords("select goods_id from goods where goods_code=@keywords and owner_id=@owner_id", strKeywords);
                        if (strGoodsID != null)
                        {
                            blnNeedAdd = true;
                        }
                    }

                    if (blnNeedAdd)
                    {
                        AddToCart(strGoodsID);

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

        /// <summary>
        /// Runs a one-parameter lookup and returns the first column of the first row as a string,
        /// or null when nothing matched. It has no catch, so database errors reach the caller's
        /// handler. The finally block still closes the connection.
        /// </summary>
        private string GetGoodsIDByKeywords(string strSQL, string strKeywords)
        {
            try
            {
                MysqlClass.CloseCnn();

                MySql.Data.MySqlClient.MySqlCommand cmd = new MySql.Data.MySqlClient.MySqlCommand(strSQL, MysqlClass.Connection);
                cmd.Parameters.AddWithValue("@keywords", strKeywords);
                cmd.Parameters.AddWithValue("@owner_id", Var.gstrOwnerID);

                object objResult = cmd.ExecuteScalar();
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

        /// <summary>
        /// Builds a fingerprint of everything a user can edit: handled-by, date, total quantity,
        /// description, and each row's warehouse, unit, quantity and remark. It joins these with no
        /// separators and hashes them with MD5 into 32 characters. Goods identity is not included
        /// directly, but adding or removing rows changes the total and the per-row parts. It
        /// returns null if an exception occurs.
        /// </summary>
        private string GetFlagForNeedSave()
        {
            string strFlag = null;
            string strContentNeedConvertToMD5 = "";
            try
            {

                if (cboHandledBy.SelectedValue != null)
                {
                    strContentNeedConvertToMD5 += cboHandledBy.SelectedValue.ToString();
                }

                if (this.dateVoucher.SelectedDate.HasValue)
                {
                    strContentNeedConvertToMD5 += PblFunction.FormatDate(this.dateVoucher.SelectedDate.Value);
                }

                strContentNeedConvertToMD5 += this.txtTotalQty.Text.ToString().Trim();
                strContentNeedConvertToMD5 += this.txtDesc.Text.ToString().Trim();


                for (int i = 0; i < mcolGoodsChose.Count; i++)
                {
                    if (mcolGoodsChose[i].WarehouseID != null)
                    {
                        strContentNeedConvertToMD5 += mcolGoodsChose[i].WarehouseID;
                    }

                    if (mcolGoodsChose[i].UnitID != null)
                    {
                        strContentNeedConvertToMD5 += mcolGoodsChose[i].UnitID;
                    }

                    if (mcolGoodsChose[i].QTY != null)
                    {
                        strContentNeedConvertToMD5 += mcolGoodsChose[i].QTY;
                    }

                    if (mcolGoodsChose[i].Remark != null)
                    {
                        strContentNeedConvertToMD5 += mcolGoodsChose[i].Remark;
                    }
                }

               strFlag  = EncryptClass.GetMd5(strContentNeedConvertToMD5, 32);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return strFlag;

        }

        /// <summary>
        /// Recomputes the fingerprint and reports whether it differs from the baseline. With no
        /// baseline, as in ADD mode, any fingerprint differs and the result is true. The new value
        /// is kept so Save can adopt it as the baseline after a MODIFY commit.
        /// </summary>
        private bool NeedSave()
        {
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

        /// <summary>
        /// Prints or previews the voucher from the database, making sure it is saved first. ADD
        /// saves silently and then finds the new ID, because that save clears the form. MODIFY
        /// offers to save when the fingerprint shows edits, and answering No prints the stored
        /// version. VIEW prints directly. A real print also needs a configured printer that exists;
        /// otherwise printer settings open afterwards.
        /// </summary>
        private void HandlePrint(object sender, RoutedEventArgs e, bool blnIsPreview)
        {
            bool blnClearConfigForPrinter = false;
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                this.btnPrint.IsEnabled = false;
                this.btnPreview.IsEnabled = true;

                switch (gintOPType)
                {
                    case Mode.OPType.ADD:
                        if (Var.gUser.InternalStockInAdd == 1 || Var.gUser.IsAdmin == 1)
                        {
                            //注意：blnShowSuccessMessage，false
                            if (!Save(sender, e, blnShowSuccessMessage: false, blnSetCursorToBeNull: false))
                            {
                                return;
                            }

                            // Without an ID the print cannot select the voucher, so it stops with
                            // a message.
                            gstrID = GetDAfterAdd();
                            if (gstrID == null)
                            {
                                MessageBox.Show(PblFunction.ReadTextFromLanguage("30294"));
                                return;
                            }
                        }
                        else
                        {
                            // A user without add or admin rights cannot print an unsaved new
                            // voucher, and the method returns without a message.
                            return;
                        }

                        break;
                    case Mode.OPType.MODIFY:
                        if (Var.gUser.InternalStockInEdit == 1 || Var.gUser.IsAdmin == 1)
                        {
                            if (NeedSave() == true)
                            {
                                //注意：blnShowSuccessMessage，false
                                if (MessageBox.Show(PblFunction.ReadTextFromLanguage("30215"), PblFunction.ReadTextFromLanguage("30021"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                                {
                                    if (!Save(sender, e, blnShowSuccessMessage: false, blnSetCursorToBeNull: true))
                                    {
                                        return;
                                    }
                                }
                            }
                        }
                        break;
                }

                if (!blnIsPreview)
                {
                    // The printer name is read from the internal_stockin section of the local
                    // config. Preview skips this check because it needs no printer.
                    string strActivePrinter = Var.giniLocalConfig.ReadString("active_printer", "internal_stockin","");
                    if (strActivePrinter.Length <= 0)
                    {
                        blnClearConfigForPrinter = true;
                        MessageBox.Show(PblFunction.ReadTextFromLanguage("30030"));
                        return;
                    }

                    if (!PrinterClass.ExistedPrinterName(strActivePrinter))
                    {
                        blnClearConfigForPrinter = true;
                        MessageBox.Show(PblFunction.ReadTextFromLanguage("30031"));
                        return;
                    }
                }


                // The printed output is built from the database record named by gstrID, not from
                // the on-screen rows. That is why the save steps above come first.
                ExcelHelper.PrintInternalStockInOut(gstrID, blnIsPreview, blnIsStockIn: true);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                this.btnPrint.IsEnabled = true;
                this.btnPreview.IsEnabled = true;
                Mouse.OverrideCursor = null;

                if (blnClearConfigForPrinter)
                {
                    // The printer settings click is raised from finally, after the buttons are
                    // re-enabled and the cursor is reset. This opens the setup dialog only when
                    // the printer check above failed.
                    this.btnPrint.Dispatcher.Invoke(new Action(() => 
                    this.btnPrinterSettings.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent))
                    ));
                }
            }
        }

        private void btnPreview_Click(object sender, RoutedEventArgs e)
        {
            HandlePrint(sender, e, true);
        }

        /// <summary>
        /// Filters each typed chunk to digits with at most one dot, and rejects a dot when the box
        /// already contains one. "5" is accepted, "a" is rejected, and "." is rejected when the box
        /// holds "1.2". Only the incoming text is tested, not the resulting box content.
        /// </summary>
        private void textBoxAllow2DP_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex(@"^[.][0-9]+$|^[0-9]*[.]{0,1}[0-9]*$");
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

        /// <summary>
        /// Ends the focus window in which quantity edits are propagated by txtQTY_TextChanged.
        /// </summary>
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

        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                HandlePrint(sender, e, false);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Opens the focus window checked by txtQTY_TextChanged, so that only edits made while a
        /// quantity box has focus reach UpdateQty.
        /// </summary>
        private void txtQTY_GotFocus(object sender, RoutedEventArgs e)
        {
            mblnGotFocusQty = true;
        }

        /// <summary>
        /// Asks the main window to open another tab. The numeric arguments are passed through
        /// unchanged.
        /// </summary>
        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            (Window.GetWindow(this) as MainWindow).OpenTab(sender, e, 357, -1);
        }

        private void btnPrinterSettings_Click(object sender, RoutedEventArgs e)
        {
            // Opens the printer setup dialog modally. It passes 14, the same value this control
            // uses as its voucher type.
            Settings.PrinterSetupWindow win = new Settings.PrinterSetupWindow();
            win.Owner = Window.GetWindow(this) as MainWindow;
            win.ReceiverData(14);
            win.ShowDialog();
        }

        private void txtQTY_KeyDown(object sender, KeyEventArgs e)
        {
            // Key filtering is delegated, limited to QtyDecimalPlaces decimal places.
            e.Handled = PblFunction.AllowTextBoxDecimal(sender, e, Var.gSysParas.QtyDecimalPlaces, false);
        }

        private void uc_Loaded(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Validates the form, then writes header and details in one transaction. It returns true
        /// only after a commit. Checks run in this order: voucher limit, handled-by selected, at
        /// least one row. Any check that fails returns before a transaction begins. After a commit,
        /// ADD clears the form for the next voucher, and MODIFY reloads the details and adopts the
        /// new fingerprint. A failed step or exception rolls back.
        /// </summary>
        private bool Save(object sender, RoutedEventArgs e,bool blnShowSuccessMessage = true, bool blnSetCursorToBeNull = true)
        {
            string strHandledBy = "-1";
      
            string strVoucherDate;
            string strDesc;
            string strVoucherNo = "";

            MySql.Data.MySqlClient.MySqlTransaction transaction = null;

            bool blnCanCommit = false;
            bool blnBeganTrans = false;
            bool blnSuccess = false;

            try
            {
                // Stops saving once the voucher limit for internal_stockin is reached.
                if (SysFunction.IsOverRestrictedQtyOfVoucher(strTableName: "internal_stockin", blnShowMsg: true))
                {
                    return false;
                }

                if (this.cboHandledBy.SelectedValue == null || this.cboHandledBy.SelectedValue.ToString().Length <= 0)
                {
                    MessageBox.Show(PblFunction.ReadTextFromLanguage("30295"));
                    return false;
                }

                // Validation ends here with a non-empty employee ID, which SaveVoucher writes as
                // handled_by.
                strHandledBy = this.cboHandledBy.SelectedValue.ToString();


                if (mcolGoodsChose.Count <= 0)
                {
                    MessageBox.Show(PblFunction.ReadTextFromLanguage("30218"));
                    return false;
                }

                // SelectedDate.Value throws if no date is chosen. The catch shows it before any
                // transaction begins, so nothing is rolled back.
                strVoucherDate = PblFunction.FormatDate(this.dateVoucher.SelectedDate.Value);
                strDesc = this.txtDesc.Text.Trim();

                // The wait cursor and disabled button cover the whole transaction. The finally
                // block re-enables the button, and resets the cursor only when
                // blnSetCursorToBeNull is true.
                Mouse.OverrideCursor = Cursors.Wait;
                this.btnSave.IsEnabled = false;

                MysqlClass.CloseCnn();
                // The transaction is started on MysqlClass.Connection right after CloseCnn, and
                // both save helpers bind their commands to it.
                transaction = MysqlClass.Connection.BeginTransaction();
                blnBeganTrans = true;


                if (gintOPType == Mode.OPType.ADD)
                {
                    // Only a new voucher gets a number. A modified voucher keeps the one stored in
                    // its header.
                    strVoucherNo = SysFunction.GetNewVoucherNo(14, true, false);
                }

                //主表保存
                if (SaveVoucher(transaction, strHandledBy, strVoucherDate, strDesc, strVoucherNo) < 0)
                {
                    return false;
                }

                if (gintOPType == Mode.OPType.ADD)
                {
                   
                    MysqlClass.GetOneFieldValue("select row_id from internal_stockin where voucher_no=" + PblFunction.SngQuote(strVoucherNo) + " order by row_id desc");
                }

                //明细表保存（会连同库存一块保存）
                if (SaveStockDetail(transaction, strVoucherNo) < 0)
                {
                    return false;
                }

                // Reached only when both saves succeeded without exceptions. It is the single flag
                // that decides between commit and rollback.
                blnCanCommit = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if(blnSetCursorToBeNull)
                {
                    Mouse.OverrideCursor = null;
                }

                this.btnSave.IsEnabled = true;

                // No transaction exists when validation failed, so there is nothing to commit or
                // roll back.
                if (blnBeganTrans)
                {
                    if (blnCanCommit)
                    {
                        transaction.Commit();
                        // Signals the internal stock-in query view to reload so it shows the saved
                        // voucher.
                        Var.NeedRefreshInternalStockinQuery = true;
                        blnSuccess = true;

                        if (gintOPType == Mode.OPType.ADD)
                        {
                            ClearData();
                        }
                        else if (gintOPType == Mode.OPType.MODIFY)
                        {
                            mcolGoodsRemove.Clear();
                            // Reloading replaces the rows with their stored state, giving new rows
                            // their DetailID and clearing IsNewAdded, so a second save updates
                            // them instead of inserting them again.
                            LoadDetail(gstrID);

                            // Adopts the fingerprint from the last NeedSave call as the new
                            // baseline, so a save made from HandlePrint no longer counts as
                            // pending.
                            mstrOldFlagForNeedSave = mstrNewFlagForNeedSave;
                        }

                        if (blnShowSuccessMessage)
                        {
                            MessageBox.Show(PblFunction.ReadTextFromLanguage("30014"));
                        }

                    }
                    else
                    {
                        transaction.Rollback();
                    }
                }

                // The connection is always released, whether the transaction was committed, rolled
                // back or never started.
                MysqlClass.CloseCnn();
            }

            return blnSuccess;
        }
    }
}
