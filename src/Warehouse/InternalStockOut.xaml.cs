/*
 * Lets a user build, edit, view and print an internal stock-out voucher: one header row in
 * internal_stockout plus one stock_io line per goods row, read and written over MySQL. ReceiveData
 * stores the mode and voucher id in static fields and, for modify or view, loads header and lines
 * before applying visibility and rights. Rows enter the grid's collection through AddToCart, from
 * the barcode box or with this control handed to the goods-selection window, and are then edited
 * in place with the total recomputed. Save begins a transaction, writes the header and then the
 * lines, and commits only if neither step returns a negative result; HandlePrint may save first,
 * then prints by voucher id.
 */
using MySql.Data.MySqlClient;
using System;
using System.Collections.ObjectModel;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using seltalor.MyClass;
using seltalor.GoodsFolder;
using seltalor.Settings;

namespace seltalor.Warehouse
{
    /// <summary>
    /// InternalStockOut.xaml 的交互逻辑
    /// </summary>
    public partial class InternalStockOut : UserControl
    {
        //打开编辑窗口时optype 为2， displayoptype为3, 为添加时为1 
        public static int gintOPType = -1;

        /// <summary>
        /// Row id of the voucher header being edited, viewed or printed. Being static, it and
        /// gintOPType are shared by all instances of this control. ReceiveData sets both, and after
        /// an add HandlePrint replaces the id with the value from GetDAfterAdd so the voucher just
        /// saved can be printed.
        /// </summary>
        public static string gstrID = null;

        /// <summary>
        /// Backing collection of grd, one entry per goods line. SN is a serial fixed when the row
        /// is created, and the quantity box, unit icon and remove icon carry it in their tags to
        /// find the row; RowNo is only the displayed position.
        /// </summary>
        private ObservableCollection<GoodsChoseClass> mcolGoodsChose
            = new ObservableCollection<GoodsChoseClass>();

        /// <summary>
        /// Rows the user removed while modifying. SaveStockDetail deletes their stock_io records by
        /// DetailID before writing the remaining rows. LoadDetail empties it on reload, and a
        /// committed modify save clears it too. In add mode removals are not tracked here.
        /// </summary>
        private ObservableCollection<GoodsChoseClass> mcolGoodsRemove
            = new ObservableCollection<GoodsChoseClass>();

        /// <summary>
        /// Set by AddToCart and checked by SelectGoods once the modal selection window has closed;
        /// SelectGoods then recalculates the totals a single time and resets the flag.
        /// </summary>
        private bool mblnNeedToRefreshTotalQTY = false;

        /// <summary>
        /// Position of the barcode column in grd. InitCtrls shows or collapses this column together
        /// with the barcode keyword box, depending on whether barcodes are enabled.
        /// </summary>
        private const int GRID_INDEX_BARCODE = 3;

        /// <summary>
        /// Builds the control in a fixed order: InitializeComponent must create grd, the combo
        /// boxes and buttons before InitCtrls and UpdateUDFTitle use them. Any exception is shown
        /// in a message box, and the control stays as far as it got.
        /// </summary>
        public InternalStockOut()
        {
            try
            {
                InitializeComponent();
                InitCtrls();

                UpdateUDFTitle();
                // The warehouse list is loaded into application resources only after the controls
                // exist.
                WarehouseClass.LoadWarehouseToAppRes();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Columns 13 to 17 of grd hold the five user-defined goods fields in order, so each block
        /// advances the index by one. An enabled field gets its configured caption as header, and a
        /// disabled one is collapsed. Example: with only UDF2 and UDF5 enabled, columns 14 and 17
        /// show and columns 13, 15 and 16 collapse. If grd has fewer columns, the indexer throws
        /// and the message is shown.
        /// </summary>
        private void UpdateUDFTitle()
        {
            try
            {
                int intColumnIndex = 13;
                if (Var.gSysParas.EnabledGoodsUDF1)
                {
                    grd.Columns[intColumnIndex].Visibility = System.Windows.Visibility.Visible;
                    grd.Columns[intColumnIndex].Header = Var.gSysParas.GoodsUDFName1;
                }
                else
                {
                    grd.Columns[intColumnIndex].Visibility = System.Windows.Visibility.Collapsed;
                }

                intColumnIndex += 1;
                if (Var.gSysParas.EnabledGoodsUDF2)
                {
                    grd.Columns[intColumnIndex].Visibility = System.Windows.Visibility.Visible;
                    grd.Columns[intColumnIndex].Header = Var.gSysParas.GoodsUDFName2;
                }
                else
                {
                    grd.Columns[intColumnIndex].Visibility = System.Windows.Visibility.Collapsed;
                }

                intColumnIndex += 1;
                if (Var.gSysParas.EnabledGoodsUDF3)
                {
                    grd.Columns[intColumnIndex].Visibility = System.Windows.Visibility.Visible;
                    grd.Columns[intColumnIndex].Header = Var.gSysParas.GoodsUDFName3;
                }
                else
                {
                    grd.Columns[intColumnIndex].Visibility = System.Windows.Visibility.Collapsed;
                }

                intColumnIndex += 1;
                if (Var.gSysParas.EnabledGoodsUDF4)
                {
                    grd.Columns[intColumnIndex].Visibility = System.Windows.Visibility.Visible;
                    grd.Columns[intColumnIndex].Header = Var.gSysParas.GoodsUDFName4;
                }
                else
                {
                    grd.Columns[intColumnIndex].Visibility = System.Windows.Visibility.Collapsed;
                }

                intColumnIndex += 1;
                if (Var.gSysParas.EnabledGoodsUDF5)
                {
                    grd.Columns[intColumnIndex].Visibility = System.Windows.Visibility.Visible;
                    grd.Columns[intColumnIndex].Header = Var.gSysParas.GoodsUDFName5;
                }
                else
                {
                    grd.Columns[intColumnIndex].Visibility = System.Windows.Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// True only when the mode is not view and the user has any of the add, edit or admin
        /// rights. The same test serves add and modify mode, so either right alone opens editing in
        /// both.
        /// </summary>
        private bool CanAddEdit(int intOPType)
        {
            if ((Var.gUser.InternalStockOutAdd == 1 || Var.gUser.InternalStockOutEdit == 1 || Var.gUser.IsAdmin == 1) && intOPType != Mode.OPType.VIEW)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Applies rights once the mode is known; ReceiveData calls it last, after the data is
        /// loaded. Editing controls and the print group are decided independently. A user with
        /// print rights but no edit rights therefore still sees preview and print, while save and
        /// goods selection are hidden.
        /// </summary>
        private void Permission(int intOPType)
        {
            try
            {
                if (CanAddEdit(intOPType))
                {
                    // The keyword box also needs barcodes enabled. Hidden keeps its place in the
                    // layout, whereas the two sync check boxes are collapsed when editing is not
                    // allowed.
                    if (Var.gSysParas.EnabledBarcode)
                    {
                        txtKeywords.Visibility = System.Windows.Visibility.Visible;
                    }
                    else
                    {
                        txtKeywords.Visibility = System.Windows.Visibility.Hidden;
                    }

                    btnSelectGoods.Visibility = System.Windows.Visibility.Visible;
                    btnSave.Visibility = System.Windows.Visibility.Visible;
                    chkSynWarehouse.Visibility = System.Windows.Visibility.Visible;
                    chkSynQTY.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    txtKeywords.Visibility = System.Windows.Visibility.Hidden;
                    btnSelectGoods.Visibility = System.Windows.Visibility.Hidden;
                    btnSave.Visibility = System.Windows.Visibility.Hidden;
                    chkSynWarehouse.Visibility = System.Windows.Visibility.Collapsed;
                    chkSynQTY.Visibility = System.Windows.Visibility.Collapsed;
                }

                // Print, preview and printer settings depend only on the print right or admin, not
                // on the mode, so a voucher opened for viewing can still be printed.
                if (Var.gUser.InternalStockOutPrint == 1 || Var.gUser.IsAdmin == 1)
                {
                    btnPreview.Visibility = System.Windows.Visibility.Visible;
                    btnPrint.Visibility = System.Windows.Visibility.Visible;
                    btnPrinterSettings.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    btnPreview.Visibility = System.Windows.Visibility.Collapsed;
                    btnPrint.Visibility = System.Windows.Visibility.Collapsed;
                    btnPrinterSettings.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Serial source for SN. It only grows while rows are added and is not decremented on
        /// removal, so SN values stay unique within the grid; InitCtrls, LoadDetail and ClearData
        /// reset it to zero. Example: after adding three rows and removing the second, the next row
        /// gets SN 4, while RowNo reads 1, 2, 3.
        /// </summary>
        private int mintSN = 0;
        /// <summary>
        /// Resets the control to an empty new voucher. It clears the rows, sets today's date and
        /// loads the employee list into cboHandledBy. The barcode box and column are shown only
        /// when barcodes are enabled. The grid is bound to mcolGoodsChose here, so later changes to
        /// that observable collection appear without rebinding.
        /// </summary>
        private void InitCtrls()
        {
            try
            {
                mintSN = 0;
                mcolGoodsChose.Clear();

                if (Var.gSysParas.EnabledBarcode)
                {
                    txtKeywords.Visibility = System.Windows.Visibility.Visible;
                    grd.Columns[GRID_INDEX_BARCODE].Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    txtKeywords.Visibility = System.Windows.Visibility.Hidden;
                    grd.Columns[GRID_INDEX_BARCODE].Visibility = System.Windows.Visibility.Collapsed;
                }

                UserClass.cboLoadEmployers(cboHandledBy, true);

                dateVoucher.SelectedDate = System.DateTime.Now;

                // ItemsSource is cleared before being set to the same collection again, so the
                // grid rebinds even if it already held that collection.
                grd.ItemsSource = null;
                grd.ItemsSource = mcolGoodsChose;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Hash strings from GetFlagForNeedSave. The old one is taken after a modify load or a
        /// committed modify save, and the new one in NeedSave. Unequal strings mean the header or
        /// rows were edited in between.
        /// </summary>
        private string mstrOldFlagForNeedSave = null;
        private string mstrNewFlagForNeedSave = null;
        /// <summary>
        /// Fills the grid from the stored lines of one voucher. It reads stock_io rows with the
        /// given voucher_id and voucher type 15, joined to goods, both units and brand, limited to
        /// the current owner and ordered by stock_io.row_id. With blnNeedCloseCnn false the
        /// caller's connection state is kept at the start; the finally block closes the connection
        /// in every case.
        /// </summary>
        private void LoadDetail(string strID, bool blnNeedCloseCnn = true)
        {
            string strQty = null;
            MySql.Data.MySqlClient.MySqlDataReader dr = null;
            try
            {
                if (blnNeedCloseCnn)
                {
                    MysqlClass.CloseCnn();
                }

                // Both lists are emptied, so any pending removals are dropped along with the
                // current rows.
                mcolGoodsChose.Clear();
                mcolGoodsRemove.Clear();
                MySql.Data.MySqlClient.MySqlCommand command = new MySql.Data.MySqlClient.MySqlCommand(
                          "select stock_io.*, goods.goods_code,goods.model,goods.spec,goods.goods_name, " +
                          "goods.udf1 as goods_udf1,goods.udf2 as goods_udf2,goods.udf3 as goods_udf3,goods.udf4 as goods_udf4,goods.udf5 as goods_udf5, " +
                          "unit_s.unit_id as small_unit_id, unit_s.unit_name as small_unit_name," +
                          "unit_b.unit_id as big_unit_id,unit_b.unit_name as big_unit_name, " +
                          "brand.brand_name,goods.enabled_double_units,goods.unit_conversion_rate, " +
                          "stock_io.warehouse_id,  abs(qty) as abs_qty " +
                          " from " +
                          " goods " +
                          " left join unit as unit_s on unit_s.unit_id=goods.small_unit_id " +
                          " left join unit as unit_b on unit_b.unit_id=goods.big_unit_id " +
                          " left join brand on brand.brand_id=goods.brand_id " +
                          " inner join stock_io on stock_io.goods_id=goods.goods_id " +
                          " where stock_io.voucher_id=@voucher_id" +
                          " and  voucher_type_id=" + (15).ToString() +
                          " and goods.owner_id = @owner_id order by stock_io.row_id",
                           MysqlClass.Connection);
                command.Parameters.AddWithValue("@voucher_id", strID);
                command.Parameters.AddWithValue("@owner_id", Var.gstrOwnerID);
                dr = command.ExecuteReader();

                // SN restarts at 1 on each load, so after a reload a row may carry a different SN
                // than before.
                mintSN = 0;
                while (dr.Read())
                {
                    GoodsChoseClass goodsChoseClass = new GoodsChoseClass();

                    mintSN = mintSN + 1;
                    // DetailID keeps the stock_io row_id; SaveStockDetail uses it to update or
                    // delete this exact line.
                    goodsChoseClass.DetailID = dr["row_id"].ToString();
                    goodsChoseClass.SN = mintSN.ToString();
                    goodsChoseClass.GoodsID = dr["goods_id"].ToString();
                    // Composite tag value read by the unit-switch and remove icons, which split it
                    // on '-'. Example: SN 3 and goods id 120 give "3-120"; part 0 is the SN and
                    // part 1 the goods id.
                    goodsChoseClass.SNAndGoodsID = mintSN.ToString() + "-" + goodsChoseClass.GoodsID;

                    goodsChoseClass.BrandName = dr["brand_name"].ToString();
                    goodsChoseClass.GoodsCode = dr["goods_code"].ToString();
                    goodsChoseClass.GoodsName = dr["goods_name"].ToString();
                    goodsChoseClass.Model = dr["model"].ToString();
                    goodsChoseClass.Spec = dr["spec"].ToString();
                    // A user-defined field keeps its default when the column is NULL instead of
                    // becoming an empty string.
                    if ((dr["goods_udf1"] is DBNull) == false)
                    {
                        goodsChoseClass.UDF1 = dr["goods_udf1"].ToString();
                    }
                    if ((dr["goods_udf2"] is DBNull) == false)
                    {
                        goodsChoseClass.UDF2 = dr["goods_udf2"].ToString();
                    }
                    if ((dr["goods_udf3"] is DBNull) == false)
                    {
                        goodsChoseClass.UDF3 = dr["goods_udf3"].ToString();
                    }
                    if ((dr["goods_udf4"] is DBNull) == false)
                    {
                        goodsChoseClass.UDF4 = dr["goods_udf4"].ToString();
                    }
                    if ((dr["goods_udf5"] is DBNull) == false)
                    {
                        goodsChoseClass.UDF5 = dr["goods_udf5"].ToString();
                    }

                    goodsChoseClass.SmallUnitID = dr["small_unit_id"].ToString();
                    goodsChoseClass.SmallUnitName = dr["small_unit_name"].ToString();

                    // A goods item without double units gets no big unit and a conversion rate of
                    // 1, so its small-unit quantity equals its quantity.
                    if (int.Parse(dr["enabled_double_units"].ToString()) == 0)
                    {
                        goodsChoseClass.EnabledDoubleUnits = false;
                        goodsChoseClass.BigUnitID = null;
                        goodsChoseClass.BigUnitName = null;
                        goodsChoseClass.UnitConversionRate = 1;
                    }
                    else
                    {
                        goodsChoseClass.EnabledDoubleUnits = true;
                        goodsChoseClass.BigUnitID = dr["big_unit_id"].ToString();
                        goodsChoseClass.BigUnitName = dr["big_unit_name"].ToString();
                        // The rate is parsed and rounded to ConversationRateDecimalPlaces. If the
                        // stored rate does not parse, decimal.Parse throws, the remaining rows are
                        // not loaded and the message is shown.
                        goodsChoseClass.UnitConversionRate = System.Math.Round(decimal.Parse(dr["unit_conversion_rate"].ToString()), Var.gSysParas.ConversationRateDecimalPlaces);
                    }

                    goodsChoseClass.UnitID = dr["unit_id"].ToString();

                    // The stored unit decides which unit the row shows. A unit_id equal to the
                    // goods' small unit means the small unit, and any other id is treated as the
                    // big unit. Example: small unit 5 and stored unit 8 give the big unit name and
                    // UnsingSmallUnit false.
                    if (goodsChoseClass.UnitID.Equals(goodsChoseClass.SmallUnitID))
                    {
                        goodsChoseClass.UnitName = goodsChoseClass.SmallUnitName;
                        goodsChoseClass.UnsingSmallUnit = true;
                    }
                    else
                    {
                        goodsChoseClass.UnitName = goodsChoseClass.BigUnitName;
                        goodsChoseClass.UnsingSmallUnit = false;
                    }

                    // Lines are written with negative quantities. The query therefore returns
                    // abs(qty), and the grid shows a positive figure rounded to QtyDecimalPlaces,
                    // so a stored -3 appears as 3.
                    strQty = System.Math.Round(decimal.Parse(dr["abs_qty"].ToString()), Var.gSysParas.QtyDecimalPlaces).ToString();
                    goodsChoseClass.QTY = strQty;

                    goodsChoseClass.Remark = dr["remark"].ToString();
                    goodsChoseClass.IsEnabled = true;
                    // In view mode each row is disabled. IsEnabled also keeps the row out of the
                    // warehouse and quantity sync and hides its unit switch icon.
                    if (gintOPType == Mode.OPType.VIEW)
                    {
                        goodsChoseClass.IsEnabled = false;
                    }
                    // Rows read from the database are not new, so SaveStockDetail updates them by
                    // DetailID instead of inserting them.
                    goodsChoseClass.IsNewAdded = false;

                    if (goodsChoseClass.EnabledDoubleUnits && goodsChoseClass.IsEnabled)
                    {
                        goodsChoseClass.IsVisibleForSwitchUnitIcon = true;
                    }
                    else
                    {
                        goodsChoseClass.IsVisibleForSwitchUnitIcon = false;
                    }

                    // The warehouse name is looked up by id rather than joined in the query.
                    goodsChoseClass.WarehouseID = dr["warehouse_id"].ToString();
                    goodsChoseClass.WarehouseName = WarehouseClass.GetWarehouseNameFromCollection(goodsChoseClass.WarehouseID);

                    mcolGoodsChose.Add(goodsChoseClass);
                }

                // Only row numbers are refreshed here. The total on screen comes from the header
                // via LoadBaseInfo, not from summing these rows.
                UpdateAllRowNo();
            }
            catch (System.Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            finally
            {
                if (dr != null)
                {
                    if (!dr.IsClosed)
                    {
                        dr.Close();
                    }
                    dr = null;
                }

                // The connection is closed here whatever blnNeedCloseCnn was.
                MysqlClass.CloseCnn();
            }
        }

        /// <summary>
        /// Reads the header row by row_id and fills the voucher number, date, description, total
        /// and handled-by selection. If no row matches, the text boxes keep their earlier content
        /// and the handled-by selection is set to null. When blnNeedCloseCnn is false, the
        /// connection is neither reset before nor closed after, so ReceiveData can run LoadDetail
        /// next on the same connection.
        /// </summary>
        private void LoadBaseInfo(string strID, bool blnNeedCloseCnn = true)
        {
            string strHandledByID = null;

            MySqlDataReader dr = null;
            try
            {
                if (blnNeedCloseCnn)
                {
                    MysqlClass.CloseCnn();
                }

                MySqlCommand command = new MySqlCommand("select *  from internal_stockout  where row_id=@row_id", MysqlClass.Connection);
                command.Parameters.AddWithValue("@row_id", strID);
                dr = command.ExecuteReader();
                if (dr.Read())
                {
                    txtVoucherNo.Text = dr["voucher_no"].ToString();
                    strHandledByID = dr["handled_by"].ToString();
                    // Convert.ToDateTime throws on a NULL voucher_date. That ends the load with a
                    // message before the handled-by value is applied.
                    dateVoucher.SelectedDate = System.Convert.ToDateTime(dr["voucher_date"]);
                    txtDesc.Text = dr["description"].ToString();
                    txtTotalQty.Text = System.Math.Round(decimal.Parse(dr["total_qty"].ToString()), Var.gSysParas.QtyDecimalPlaces).ToString();
                }

                // The reader is closed as soon as the row has been read, before the combo
                // selection changes. The finally block repeats the check only for the path where
                // an exception skipped this one.
                if (dr != null)
                {
                    if (!dr.IsClosed)
                    {
                        dr.Close();
                    }
                    dr = null;
                }


                cboHandledBy.SelectedValue = strHandledByID;
            }
            catch (System.Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            finally
            {
                if (dr != null)
                {
                    if (!dr.IsClosed)
                    {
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
        /// 添加选中的货品
        /// </summary>
        /// <param name="strGoodsID"></param>
        /// <returns></returns>
        public bool AddToCart(string strGoodsID)
        {
            // Adds one grid row for the given goods id, read from goods with its units and brand.
            // Returns false when the user answers No to the duplicate prompt or an exception
            // occurs, and true otherwise. That includes the case where no goods row matches:
            // nothing is added, but the total refresh flag is still set.
            string strDefaultQTY;
            MySql.Data.MySqlClient.MySqlDataReader dr = null;
            bool blnSul = false;

            try
            {
                //查重
                int i;
                // Only the first row with the same goods id triggers the Yes/No prompt. Yes leaves
                // the loop and adds another line for the same goods; No returns false without
                // touching the grid.
                for (i = 0; i < mcolGoodsChose.Count; i++)
                {
                    if (mcolGoodsChose[i].GoodsID.Equals(strGoodsID))
                    {
                        MessageBoxResult Result =
                        MessageBox.Show(PblFunction.ReadTextFromLanguage("30212") + "\n"
                                        + PblFunction.ReadTextFromLanguage("30213") + mcolGoodsChose[i].GoodsCode + "\n"
                                        + PblFunction.ReadTextFromLanguage("10072") + mcolGoodsChose[i].GoodsName,
                                        PblFunction.ReadTextFromLanguage("30021"),
                                        System.Windows.MessageBoxButton.YesNo
                            );

                        if (Result != MessageBoxResult.No)
                        {
                            break;
                        }
                        else
                        {
                            return false;
                        }

                    }
                }

                // The shared connection is reset before the reader is opened, and the finally
                // block closes it again on every exit.
                MysqlClass.CloseCnn();
                MySql.Data.MySqlClient.MySqlCommand command = new MySql.Data.MySqlClient.MySqlCommand(
                           "select goods.*, unit_s.unit_id as small_unit_id, unit_s.unit_name as small_unit_name," +
                           "unit_b.unit_id as big_unit_id,unit_b.unit_name as big_unit_name, brand.brand_name" +
                           " from " +
                           " goods " +
                           " left join unit as unit_s on unit_s.unit_id=goods.small_unit_id " +
                           " left join unit as unit_b on unit_b.unit_id=goods.big_unit_id " +
                           " left join brand on brand.brand_id=goods.brand_id " +
                           " where goods_id=@goods_id",
                           MysqlClass.Connection);
                command.Parameters.AddWithValue("@goods_id", strGoodsID);
                dr = command.ExecuteReader();


                if (dr.Read())
                {
                    GoodsChoseClass goodsChoseClass = new GoodsChoseClass();

                    // New rows continue the serial from mintSN, so their SN never collides with a
                    // row still in the grid.
                    mintSN = mintSN + 1;
                    // There is no DetailID yet, since the row has no stock_io record until it is
                    // inserted on save.
                    goodsChoseClass.DetailID = null;
                    goodsChoseClass.SN = mintSN.ToString();
                    goodsChoseClass.GoodsID = strGoodsID;
                    goodsChoseClass.SNAndGoodsID = mintSN.ToString() + "-" + strGoodsID;

                    goodsChoseClass.BrandName = dr["brand_name"].ToString();
                    goodsChoseClass.Barcode = dr["barcode"].ToString();
                    goodsChoseClass.GoodsCode = dr["goods_code"].ToString();
                    goodsChoseClass.GoodsName = dr["goods_name"].ToString();
                    goodsChoseClass.Model = dr["model"].ToString();
                    goodsChoseClass.Spec = dr["spec"].ToString();
                    // The line remark starts as the goods' own remark.
                    goodsChoseClass.Remark = dr["remark"].ToString();
                    if ((dr["udf1"] is DBNull) == false)
                    {
                        goodsChoseClass.UDF1 = dr["udf1"].ToString();
                    }
                    if ((dr["udf2"] is DBNull) == false)
                    {
                        goodsChoseClass.UDF2 = dr["udf2"].ToString();
                    }
                    if ((dr["udf3"] is DBNull) == false)
                    {
                        goodsChoseClass.UDF3 = dr["udf3"].ToString();
                    }
                    if ((dr["udf4"] is DBNull) == false)
                    {
                        goodsChoseClass.UDF4 = dr["udf4"].ToString();
                    }
                    if ((dr["udf5"] is DBNull) == false)
                    {
                        goodsChoseClass.UDF5 = dr["udf5"].ToString();
                    }

                    goodsChoseClass.SmallUnitID = dr["small_unit_id"].ToString();
                    goodsChoseClass.SmallUnitName = dr["small_unit_name"].ToString();

                    if (int.Parse(dr["enabled_double_units"].ToString()) == 0)
                    {
                        goodsChoseClass.EnabledDoubleUnits = false;
                        goodsChoseClass.BigUnitID = null;
                        goodsChoseClass.BigUnitName = null;
                        goodsChoseClass.UnitConversionRate = 1;
                    }
                    else
                    {
                        goodsChoseClass.EnabledDoubleUnits = true;
                        goodsChoseClass.BigUnitID = dr["big_unit_id"].ToString();
                        goodsChoseClass.BigUnitName = dr["big_unit_name"].ToString();
                        goodsChoseClass.UnitConversionRate = System.Math.Round(decimal.Parse(dr["unit_conversion_rate"].ToString()), Var.gSysParas.ConversationRateDecimalPlaces);
                    }

                    // New rows start in the small unit with quantity 1 rounded to
                    // QtyDecimalPlaces, so with 2 places QTY is "1.00".
                    goodsChoseClass.UnitID = goodsChoseClass.SmallUnitID;
                    goodsChoseClass.UnitName = goodsChoseClass.SmallUnitName;
                    goodsChoseClass.UnsingSmallUnit = true;
                    strDefaultQTY = "1.000000";
                    goodsChoseClass.QTY = System.Math.Round(decimal.Parse(strDefaultQTY), Var.gSysParas.QtyDecimalPlaces).ToString();

                    goodsChoseClass.IsEnabled = true;
                    goodsChoseClass.IsNewAdded = true;

                    if (goodsChoseClass.EnabledDoubleUnits && goodsChoseClass.IsEnabled)
                    {
                        goodsChoseClass.IsVisibleForSwitchUnitIcon = true;
                    }
                    else
                    {
                        goodsChoseClass.IsVisibleForSwitchUnitIcon = false;
                    }

                    // The warehouse comes from GetDefaultWarehouseID; when that finds none, the
                    // row gets the string "-1".
                    goodsChoseClass.WarehouseID = GetDefaultWarehouseID().ToString();
                    goodsChoseClass.WarehouseName = WarehouseClass.GetWarehouseNameFromCollection(goodsChoseClass.WarehouseID);

                    mcolGoodsChose.Add(goodsChoseClass);

                    // Only the row count is updated here. The quantity total is left to the
                    // caller, through UpdateTotalQty directly or through
                    // mblnNeedToRefreshTotalQTY.
                    txtTotalRows.Text = mcolGoodsChose.Count.ToString();
                    UpdateAllRowNo();
                }

                // Reached even when no goods row was found, so the method still returns true in
                // that case.
                mblnNeedToRefreshTotalQTY = true;
                blnSul = true;
            }
            catch (System.Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            finally
            {
                if (dr != null)
                {
                    if (!dr.IsClosed)
                    {
                        dr.Close();
                    }
                }

                // Runs on every exit, including the No answer to the duplicate prompt, and scrolls
                // the grid to its last row.
                SysFunction.DatagridScrollIntoRow(grd, mcolGoodsChose.Count - 1);

                MysqlClass.CloseCnn();
            }

            return blnSul;
        }

        /// <summary>
        /// 获取缺省值
        /// </summary>
        /// <returns></returns>
        private int GetDefaultWarehouseID()
        {
            // Chooses a warehouse for a new row. It takes the first existing row that has one,
            // else the per-user value saved under default_warehouse_id_for_pi in the local
            // configuration, else the reserved warehouse id from WarehouseClass, else -1. Example:
            // with an empty grid and a saved value of 4, the result is 4. A stored id that does
            // not parse throws; the message is shown and the value found before the failure is
            // returned.
            int intWarehouseId = -1;

            try
            {
                //取第一条有仓库的行数据来附值
                for (int i = 0; i < mcolGoodsChose.Count; i++)
                {
                    if (mcolGoodsChose[i].WarehouseID != null)
                    {
                        intWarehouseId = int.Parse(mcolGoodsChose[i].WarehouseID);
                        break;
                    }
                }

                if (intWarehouseId == -1)
                {
                    // The same key is written by cboWarehouseGrd_SelectionChanged whenever the
                    // user picks a different warehouse, so the last choice carries over to new
                    // rows and later vouchers.
                    intWarehouseId = Var.giniLocalConfig.ReadInt("default_warehouse_id_for_pi", Var.gUser.UserID.ToString(), -1);
                    if (intWarehouseId == -1)
                    {
                        string strWarehouseId = WarehouseClass.GetReservedWarehouseID();
                        if (strWarehouseId != null)
                        {
                            intWarehouseId = int.Parse(strWarehouseId);
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return intWarehouseId;
        }

        /// <summary>
        /// 更新行号
        /// </summary>
        private void UpdateAllRowNo()
        {
            // RowNo is the 1-based display position, recomputed over the whole list, while SN is
            // left as is. Example: removing the middle of three rows with SN 1, 2, 3 leaves SN 1
            // and 3 showing RowNo 1 and 2.
            int i;

            try
            {
                for (i = 0; i < mcolGoodsChose.Count; i++)
                {
                    mcolGoodsChose[i].RowNo = (i + 1).ToString();
                }
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // Saves with the default options, so the success message is shown and the wait cursor
            // is reset.
            Save(sender, e);
        }

        /// <summary>
        /// Readies the control for another new voucher after a committed add. Rows, total and
        /// description are cleared and the voucher number panel is hidden. The handled-by
        /// selection, date and mode are kept, so the next voucher starts with the same employee and
        /// date.
        /// </summary>
        private void ClearData()
        {
            try
            {
                mcolGoodsChose.Clear();
                txtTotalQty.Text = "0";
                txtDesc.Text = "";
                spVoucherNo.Visibility = System.Windows.Visibility.Collapsed;
                mintSN = 0;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// 更新每种单位对总数量的影响
        /// </summary>
        private void UpdateTotalQty()
        {
            // Sums the QTY strings of all rows as displayed, whatever unit each row uses, then
            // shows the row count and the total rounded to QtyDecimalPlaces. Example: 2 in a big
            // unit with rate 12 plus 3 in a small unit gives 5. A QTY that does not parse throws
            // and leaves both boxes unchanged.
            int i;
            decimal decTotalQty;

            decTotalQty = 0;
            try
            {
                for (i = 0; i < mcolGoodsChose.Count; i++)
                {
                    decTotalQty = decTotalQty + decimal.Parse(mcolGoodsChose[i].QTY);
                }

                txtTotalRows.Text = mcolGoodsChose.Count.ToString();
                txtTotalQty.Text = System.Math.Round(decTotalQty, Var.gSysParas.QtyDecimalPlaces).ToString();
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Handles a warehouse pick in a row's combo box. The chosen id becomes the user's saved
        /// default when it differs. Then, if the combo's Tag holds a goods id, stock on hand is
        /// refreshed for that goods in the new warehouse. With chkSynWarehouse checked, every
        /// enabled row, the changed one included, takes the same warehouse.
        /// </summary>
        private void cboWarehouseGrd_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string strWarehouseID;
            string strWarehouseName;
            string strGoodsID = null;
            try
            {
                //如果是复制下面的，则未改变前为null,然后变成值，也触发selectchanged
                if ((sender as ComboBox).SelectedItem == null)
                {
                    return;
                }

                strWarehouseID = ((WarehouseClass)((sender as ComboBox).SelectedItem)).WarehouseID;
                strWarehouseName = ((WarehouseClass)((sender as ComboBox).SelectedItem)).WarehouseName;

                int intDefaultWarehouseId = Var.giniLocalConfig.ReadInt("default_warehouse_id_for_pi", Var.gUser.UserID.ToString(), -1);
                // int.Parse requires a numeric warehouse id; a non-numeric one throws, is
                // reported, and the rest of the handler is skipped.
                if (int.Parse(strWarehouseID) != intDefaultWarehouseId)
                {
                    Var.giniLocalConfig.WriteInt("default_warehouse_id_for_pi", Var.gUser.UserID.ToString(), int.Parse(strWarehouseID));
                }

                // Without a Tag the default is still saved, but the stock display and sync are
                // skipped.
                if ((sender as ComboBox).Tag != null)
                {
                    strGoodsID = (sender as ComboBox).Tag.ToString();
                }
                else
                {
                    return;
                }

                ShowInventory(strWarehouseID, strGoodsID);

                int i;
                if (chkSynWarehouse.IsChecked == true)
                {
                    for (i = 0; i < mcolGoodsChose.Count; i++)
                    {
                        if (mcolGoodsChose[i].IsEnabled)
                        {
                            mcolGoodsChose[i].WarehouseID = strWarehouseID;
                            mcolGoodsChose[i].WarehouseName = strWarehouseName;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBoxResult Result = MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Opens the goods selection window modally, handing it this control, the value 9 and the
        /// optional keywords from the barcode box. Because ShowDialog blocks, the total refresh
        /// below runs only after the window closes. It runs once, if mblnNeedToRefreshTotalQTY was
        /// set in the meantime.
        /// </summary>
        private void SelectGoods(string strKeywords = null)
        {
            try
            {
                SelectGoodsWindow w = new SelectGoodsWindow();
                w.Owner = Window.GetWindow(this) as MainWindow;
                w.ReceiveData(this, 9, strKeywords);
                w.ShowDialog();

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
            SelectGoods();
        }

        /// <summary>
        /// 固定数量
        /// </summary>
        /// <param name="strSN"></param>
        /// <param name="decNewQTY"></param>
        private void UpdateQty(string strSN, decimal decNewQTY)
        {
            // When chkSynQTY is checked, copies the new quantity to every other enabled row,
            // skipping the edited row found by its SN. The total is recomputed whether or not sync
            // is on. Example: with sync on and rows SN 1, 2 and 3, typing 4 into row 2 sets rows 1
            // and 3 to "4".
            int i;

            try
            {
                for (i = 0; i < mcolGoodsChose.Count; i++)
                {
                    if (chkSynQTY.IsChecked == true && mcolGoodsChose[i].IsEnabled && !mcolGoodsChose[i].SN.Equals(strSN))
                    {
                        mcolGoodsChose[i].QTY = decNewQTY.ToString();
                    }
                }

                UpdateTotalQty();
            }
            catch (System.Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// True only between GotFocus and LostFocus of a quantity box, so quantity text changes
        /// made while no quantity box has focus do not start the sync.
        /// </summary>
        private bool mblnGotFocusQty = false;
        private void txtQTY_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (mblnGotFocusQty == false)
                {
                    return;
                }


                string strSN;
                string strNewQTY;

                TextBox txt = sender as TextBox;

                // Empty input is ignored so that clearing the box does not raise a parse error.
                // Otherwise the text is parsed and rounded to QtyDecimalPlaces, so with 2 places
                // "4.567" becomes 4.57.
                strNewQTY = txt.Text.Trim().ToString();
                if (strNewQTY.Length <= 0)
                {
                    return;
                }

                // The box's Tag holds the row's SN.
                strSN = txt.Tag.ToString();

                decimal decNewQTY = System.Math.Round(decimal.Parse(strNewQTY), Var.gSysParas.QtyDecimalPlaces);

                UpdateQty(strSN, decNewQTY);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Refreshes QTYInStock for the first row whose goods id matches. If the same goods appears
        /// in several rows, only the first one is updated.
        /// </summary>
        private void ShowInventory(string strWarehouseID, string strGoodsID)
        {
            try
            {
                for (int i = 0; i < mcolGoodsChose.Count; i++)
                {
                    if (mcolGoodsChose[i].GoodsID.Equals(strGoodsID))
                    {
                        // Stock on hand is shown in the row's current unit, for this warehouse.
                        mcolGoodsChose[i].QTYInStock = GoodsClass.GetInventory(strGoodsID, mcolGoodsChose[i].UnsingSmallUnit, blnReturnWithUnit: false, blnSpecifyWarehouse: true,
                            strWarehouseID: strWarehouseID,
                            blnSpecifyEndDate: false, strEndDate: null, strExcludeRowID: null);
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
        /// 切换双单位
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void imgSwitchUnit_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Toggles a double-unit row between its small and big unit; the Tag holds "SN-goodsId"
            // and the row is found by SN. Only the unit changes and the quantity number stays, so
            // 3 in the small unit becomes 3 in the big unit. Stock on hand is then re-read in the
            // new unit for the row's warehouse.
            int i = 0;
            try
            {
                MysqlClass.CloseCnn();

                string strID = (sender as Image).Tag.ToString();

                string strSN = PblFunction.SeparateStr(strID, 0, '-');
                string strGoodsID = PblFunction.SeparateStr(strID, 1, '-');

                string strCurrentUnitID;
                string strCurrentUnitName;
                string strSmallUnitID;
                string strSmallUnitName;
                string strBigUnitID;
                string strBigUnitName;

                for (i = 0; i < mcolGoodsChose.Count; i++)
                {
                    if (mcolGoodsChose[i].SN.Equals(strSN))
                    {
                        strCurrentUnitID = mcolGoodsChose[i].UnitID;
                        strCurrentUnitName = mcolGoodsChose[i].UnitName;
                        strSmallUnitID = mcolGoodsChose[i].SmallUnitID;
                        strSmallUnitName = mcolGoodsChose[i].SmallUnitName;
                        strBigUnitID = mcolGoodsChose[i].BigUnitID;
                        strBigUnitName = mcolGoodsChose[i].BigUnitName;

                        // Any current unit other than the small unit switches back to small, so
                        // the toggle alternates between the two units.
                        if (strCurrentUnitID.Equals(strSmallUnitID))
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
                        UpdateTotalQty();

                        mcolGoodsChose[i].QTYInStock = GoodsClass.GetInventory(strGoodsID, mcolGoodsChose[i].UnsingSmallUnit, blnReturnWithUnit: false, blnSpecifyWarehouse: true,
                            strWarehouseID: mcolGoodsChose[i].WarehouseID,
                            blnSpecifyEndDate: false, strEndDate: null, strExcludeRowID: null);

                        break;
                    }
                }
            }
            catch (System.Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            finally
            {
                MysqlClass.CloseCnn();
            }
        }

        /// <summary>
        /// Removes the row whose SN is in the icon's Tag, then renumbers the rows and recomputes
        /// the total. In modify mode the row is first remembered in mcolGoodsRemove, so that the
        /// save deletes its stored line.
        /// </summary>
        private void imgRemove_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                int i;
                string strSN = PblFunction.SeparateStr((sender as Image).Tag.ToString(), 0, '-');

                for (i = 0; i < mcolGoodsChose.Count; i++)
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
            catch (System.Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Returns the highest internal_stockout row_id created by the current user for the current
        /// owner, taken as the voucher just saved. HandlePrint calls it right after an add and
        /// treats null as not found.
        /// </summary>
        private string GetDAfterAdd()
        {
            string strMaxId = null;

            try
            {
                strMaxId = MysqlClass.GetOneFieldValue("select max(row_id) as max_id from internal_stockout " +
                                                " where owner_id=" + Var.gstrOwnerID + " and " +
                                                " created_by=" + Var.gUser.UserID.ToString());
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return strMaxId;
        }

        /// <summary>
        /// 根据操作类型设置控件显示情况
        /// </summary>
        /// <param name="intOPType"></param>
        private void SetCtrlsVisible(int intOPType)
        {
            // The voucher number is assigned only at save, so its panel is hidden in add mode and
            // shown when an existing voucher is modified or viewed. Any other mode leaves the
            // panel as it is.
            try
            {
                switch (intOPType)
                {
                    case Mode.OPType.ADD:
                        spVoucherNo.Visibility = System.Windows.Visibility.Collapsed;
                        break;
                    case Mode.OPType.MODIFY:
                    case Mode.OPType.VIEW:
                        spVoucherNo.Visibility = System.Windows.Visibility.Visible;
                        break;
                }
            }
            catch (System.Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Entry point that sets the mode and voucher id after the control is built. For modify and
        /// view it resets the connection, then loads the header and the lines on that connection.
        /// In modify mode only, it takes the baseline hash after both loads, so the hash reflects
        /// the unedited voucher. Visibility and rights are applied last, and the connection is
        /// closed on every exit.
        /// </summary>
        public void ReceiveData(int intOPType, string strID)
        {
            try
            {

                gintOPType = intOPType;
                gstrID = strID;

                gintOPType = intOPType;
                // The save button's text follows the mode.
                SysFunction.SetSaveButtonContent(btnSave, intOPType);

                switch (intOPType)
                {
                    case Mode.OPType.ADD:
                        break;
                    case Mode.OPType.MODIFY:
                    case Mode.OPType.VIEW:
                        MysqlClass.CloseCnn();
                        gstrID = strID;

                        LoadBaseInfo(gstrID, blnNeedCloseCnn: false);
                        LoadDetail(gstrID, false);
                        if (intOPType == Mode.OPType.MODIFY)
                        {
                            mstrOldFlagForNeedSave = GetFlagForNeedSave();
                        }
                        break;
                }
                SetCtrlsVisible(intOPType);
                Permission(intOPType);

                txtTotalRows.Text = mcolGoodsChose.Count.ToString();
            }
            catch (System.Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            finally
            {
                MysqlClass.CloseCnn();
            }
        }

        /// <summary>
        /// 保存内部领用单
        /// </summary>
        /// <returns></returns>
        private int SaveVoucher(MySql.Data.MySqlClient.MySqlTransaction transaction, string strHandledBy, string strVoucherDate, string strDesc, string strVoucherNo)
        {
            // Writes the header inside the caller's transaction: an insert in add mode, otherwise
            // an update by gstrID. Returns the affected row count, or -1 after showing a message.
            // The total is taken from txtTotalQty as displayed, so it must be current before
            // saving. Parameters are set by index, so each Value line must stay in the same order
            // as the Add calls above it.
            int intResult = 0;
            MySql.Data.MySqlClient.MySqlCommand command;
            string strCmdText = null;

            MySql.Data.MySqlClient.MySqlDataReader dr = null;

            try
            {
                command = new MySql.Data.MySqlClient.MySqlCommand();
                command.Connection = MysqlClass.Connection;

                if (gintOPType == Mode.OPType.ADD)
                {
                    strCmdText = "insert internal_stockout(owner_id,voucher_no,voucher_date,description,total_qty,handled_by,created_by)" +
                        "value(@owner_id,@voucher_no,@voucher_date,@description,@total_qty,@handled_by,@created_by)";

                    command.Parameters.Add("@owner_id", MySql.Data.MySqlClient.MySqlDbType.Int32);
                    command.Parameters.Add("@voucher_no", MySql.Data.MySqlClient.MySqlDbType.VarChar);
                    command.Parameters.Add("@voucher_date", MySql.Data.MySqlClient.MySqlDbType.VarChar);
                    command.Parameters.Add("@description", MySql.Data.MySqlClient.MySqlDbType.VarChar);
                    command.Parameters.Add("@total_qty", MySql.Data.MySqlClient.MySqlDbType.Decimal);
                    command.Parameters.Add("@handled_by", MySql.Data.MySqlClient.MySqlDbType.Int32);
                    command.Parameters.Add("@created_by", MySql.Data.MySqlClient.MySqlDbType.Int32);

                    // Index 0 is owner_id, 1 is voucher_no, and so on, following the Add order.
                    command.Parameters[0].Value = Var.gstrOwnerID;
                    command.Parameters[1].Value = strVoucherNo;
                    command.Parameters[2].Value = strVoucherDate;
                    command.Parameters[3].Value = strDesc;
                    command.Parameters[4].Value = txtTotalQty.Text;
                    command.Parameters[5].Value = strHandledBy;
                    command.Parameters[6].Value = Var.gUser.UserID;
                }
                else
                {
                    // An update needs a header id. Without one the method stops with -1, which
                    // makes Save roll back.
                    if (gstrID == null || gstrID.Length <= 0)
                    {
                        intResult = -1;
                        MessageBox.Show(PblFunction.ReadTextFromLanguage("30286"));
                        return intResult;
                    }

                    // The update leaves voucher_no and created_by untouched and stamps modified_by
                    // and modified_datetime instead.
                    strCmdText = "update internal_stockout set  voucher_date=@voucher_date,description=@description,total_qty=@total_qty," +
                        "modified_by=@modified_by,modified_datetime=@modified_datetime,handled_by=@handled_by " +
                        " where row_id = @row_id";

                    command.Parameters.Add("@voucher_date", MySql.Data.MySqlClient.MySqlDbType.VarChar);
                    command.Parameters.Add("@description", MySql.Data.MySqlClient.MySqlDbType.VarChar);
                    command.Parameters.Add("@total_qty", MySql.Data.MySqlClient.MySqlDbType.Decimal);
                    command.Parameters.Add("@modified_by", MySql.Data.MySqlClient.MySqlDbType.Int32);
                    command.Parameters.Add("@modified_datetime", MySql.Data.MySqlClient.MySqlDbType.VarChar);
                    command.Parameters.Add("@handled_by", MySql.Data.MySqlClient.MySqlDbType.Int32);
                    command.Parameters.Add("@row_id", MySql.Data.MySqlClient.MySqlDbType.Int32);

                    command.Parameters[0].Value = strVoucherDate;
                    command.Parameters[1].Value = strDesc;
                    command.Parameters[2].Value = txtTotalQty.Text;
                    command.Parameters[3].Value = Var.gUser.UserID;
                    // The modification time is formatted as text by PblFunction.FormatDateTime,
                    // matching the VarChar parameter type.
                    command.Parameters[4].Value = PblFunction.FormatDateTime(System.DateTime.Now);
                    command.Parameters[5].Value = strHandledBy;
                    command.Parameters[6].Value = gstrID;
                }

                command.CommandText = strCmdText;
                command.Transaction = transaction;
                intResult = command.ExecuteNonQuery();

            }
            catch (System.Exception ex)
            {
                intResult = -1;
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (dr != null)
                {
                    if (!dr.IsClosed)
                    {
                        dr.Close();
                    }
                    dr = null;
                }
            }
            return intResult;
        }


        /// <summary>
        /// 保存库存流水
        /// </summary>
        /// <param name="transaction"></param>
        /// <param name="strVoucherNo"></param>
        /// <returns></returns>
        private int SaveStockDetail(MySql.Data.MySqlClient.MySqlTransaction transaction, string strVoucherNo)
        {
            // Writes the voucher's lines to stock_io under voucher type 15. In add mode the new
            // header's row_id is looked up by owner and voucher number; in modify mode removed
            // rows are deleted first by DetailID. Each row is then inserted when new and updated
            // by DetailID otherwise. Returns the last command result, or -1 as soon as a step
            // fails, which makes Save roll back.
            int i;
            int intResult = -1;
            int intVoucherType;
            string strCmdText;
            string strVoucherID = null;

            string strQty = null;

            string strUnsingSmallUnit;
            bool blnIsNewAdd = false;
            try
            {
                intVoucherType = 15;

                if (gintOPType == Mode.OPType.ADD)
                {
                    strCmdText = "select row_id from internal_stockout where " +
                        " owner_id= " + Var.gstrOwnerID + " and voucher_no=" +
                        PblFunction.SngQuote(strVoucherNo);

                    strVoucherID = MysqlClass.GetOneFieldValue(strCmdText);
                    // An empty id means the header just inserted was not found, and no lines are
                    // written.
                    if (strVoucherID.Length <= 0)
                    {
                        MessageBox.Show(PblFunction.ReadTextFromLanguage("30225"));
                        return intResult;
                    }
                }
                else if (gintOPType == Mode.OPType.MODIFY)
                {
                    strVoucherID = gstrID;

                    // Deletions run before the remaining rows are written. The first failing
                    // delete stops the whole method with -1.
                    for (i = 0; i < mcolGoodsRemove.Count; i++)
                    {
                        strCmdText = "delete from stock_io where row_id=" + mcolGoodsRemove[i].DetailID;

                        intResult = MysqlClass.ExecuteSQL(strCmdText);

                        if (intResult == -1)
                        {
                            return intResult;
                        }
                    }
                }

                for (i = 0; i < mcolGoodsChose.Count; i++)
                {
                    MySql.Data.MySqlClient.MySqlCommand command = new MySql.Data.MySqlClient.MySqlCommand();

                    blnIsNewAdd = false;
                    // In add mode every row is new. In modify mode IsNewAdded, which AddToCart
                    // sets and LoadDetail clears, decides between insert and update.
                    if (gintOPType == Mode.OPType.ADD)
                    {
                        blnIsNewAdd = true;
                    }
                    else if (gintOPType == Mode.OPType.MODIFY)
                    {
                        if (mcolGoodsChose[i].IsNewAdded)
                        {
                            blnIsNewAdd = true;
                        }
                        else
                        {
                            blnIsNewAdd = false;
                        }
                    }

                    if (blnIsNewAdd)
                    {
                        strCmdText = "insert stock_io(owner_id,voucher_type_id,voucher_id,voucher_date,warehouse_id,goods_id,unit_id,qty,qty_small_unit,is_small_unit,unit_price,discount_rate,price_after_discount,amount,remark)value" +
                                                    "(@owner_id,@voucher_type_id,@voucher_id,@voucher_date,@warehouse_id,@goods_id,@unit_id,@qty,@qty_small_unit,@is_small_unit,@unit_price,@discount_rate,@price_after_discount,@amount,@remark)";

                        command.CommandText = strCmdText;
                        command.Connection = MysqlClass.Connection;
                        command.Transaction = transaction;

                        command.Parameters.Add("@owner_id", MySql.Data.MySqlClient.MySqlDbType.Int32);
                        command.Parameters.Add("@voucher_type_id", MySql.Data.MySqlClient.MySqlDbType.Int32);
                        command.Parameters.Add("@voucher_id", MySql.Data.MySqlClient.MySqlDbType.Int32);
                        command.Parameters.Add("@voucher_date", MySql.Data.MySqlClient.MySqlDbType.VarChar);
                        command.Parameters.Add("@warehouse_id", MySql.Data.MySqlClient.MySqlDbType.Int32);
                        command.Parameters.Add("@goods_id", MySql.Data.MySqlClient.MySqlDbType.Int32);
                        command.Parameters.Add("@unit_id", MySql.Data.MySqlClient.MySqlDbType.Int32);
                        command.Parameters.Add("@qty", MySql.Data.MySqlClient.MySqlDbType.Decimal);
                        command.Parameters.Add("@qty_small_unit", MySql.Data.MySqlClient.MySqlDbType.Decimal);
                        command.Parameters.Add("@is_small_unit", MySql.Data.MySqlClient.MySqlDbType.Int32);
                        command.Parameters.Add("@unit_price", MySql.Data.MySqlClient.MySqlDbType.Decimal);
                        command.Parameters.Add("@discount_rate", MySql.Data.MySqlClient.MySqlDbType.Decimal);
                        command.Parameters.Add("@price_after_discount", MySql.Data.MySqlClient.MySqlDbType.Decimal);
                        command.Parameters.Add("@amount", MySql.Data.MySqlClient.MySqlDbType.Decimal);
                        command.Parameters.Add("@remark", MySql.Data.MySqlClient.MySqlDbType.VarChar);

                        command.Parameters[0].Value = Var.gstrOwnerID;
                        command.Parameters[1].Value = intVoucherType;
                        command.Parameters[2].Value = strVoucherID;
                        command.Parameters[3].Value = PblFunction.FormatDate((System.DateTime)this.dateVoucher.SelectedDate);
                        command.Parameters[4].Value = mcolGoodsChose[i].WarehouseID;
                        command.Parameters[5].Value = mcolGoodsChose[i].GoodsID;
                        command.Parameters[6].Value = mcolGoodsChose[i].UnitID;
                        // Stock-out lines are stored as negative quantities whatever sign the grid
                        // holds, so QTY "2.5" is written as "-2.5".
                        strQty = "-" + System.Math.Abs(decimal.Parse(mcolGoodsChose[i].QTY)).ToString();
                        command.Parameters[7].Value = strQty;

                        // qty_small_unit stores the quantity converted to the small unit. A
                        // small-unit row uses the same figure, and a big-unit row uses qty times
                        // the conversion rate. Example: 2 boxes at rate 12 store qty -2 and
                        // qty_small_unit -24. With a rate of 0, the insert stores 0.
                        if (mcolGoodsChose[i].UnsingSmallUnit)
                        {
                            command.Parameters[8].Value = command.Parameters[7].Value;

                            strUnsingSmallUnit = "1";
                            command.Parameters[9].Value = strUnsingSmallUnit;
                        }
                        else
                        {
                            strUnsingSmallUnit = "0";
                            if (mcolGoodsChose[i].UnitConversionRate != 0)
                            {

                                strQty = "-" + System.Math.Abs(decimal.Parse(mcolGoodsChose[i].QTY) * (mcolGoodsChose[i].UnitConversionRate)).ToString();
                                command.Parameters[8].Value = strQty;
                            }
                            else
                            {
                                command.Parameters[8].Value = "0";
                            }

                            command.Parameters[9].Value = strUnsingSmallUnit;
                        }
                        // This voucher carries no prices: unit price, discounted price and amount
                        // are 0, and the discount rate is 100.
                        command.Parameters[10].Value = 0;
                        command.Parameters[11].Value = 100f;
                        command.Parameters[12].Value = 0;
                        command.Parameters[13].Value = 0;
                        command.Parameters[14].Value = mcolGoodsChose[i].Remark;

                        intResult = command.ExecuteNonQuery();

                        // An insert that affects no row counts as a failure.
                        if (!(intResult > 0))
                        {
                            return -1;
                        }

                    }
                    else
                    {
                        // Updates rewrite date, warehouse, goods, unit, both quantities and remark
                        // by DetailID, using the same sign and conversion rules as the insert.
                        strCmdText = "update stock_io set voucher_date=@voucher_date,warehouse_id=@warehouse_id,goods_id=@goods_id," +
                                                "unit_id=@unit_id," +
                                                "qty=@qty,qty_small_unit=@qty_small_unit,is_small_unit=@is_small_unit," +
                                                "remark=@remark " +
                                                " where row_id = @row_id";
                        command.CommandText = strCmdText;
                        command.Connection = MysqlClass.Connection;
                        command.Transaction = transaction;

                        // These parameters are declared as VarChar and receive string values,
                        // including the ids.
                        command.Parameters.Add("@voucher_date", MySql.Data.MySqlClient.MySqlDbType.VarChar);
                        command.Parameters.Add("@warehouse_id", MySql.Data.MySqlClient.MySqlDbType.VarChar);
                        command.Parameters.Add("@goods_id", MySql.Data.MySqlClient.MySqlDbType.VarChar);
                        command.Parameters.Add("@unit_id", MySql.Data.MySqlClient.MySqlDbType.VarChar);
                        command.Parameters.Add("@qty", MySql.Data.MySqlClient.MySqlDbType.VarChar);
                        command.Parameters.Add("@qty_small_unit", MySql.Data.MySqlClient.MySqlDbType.VarChar);
                        command.Parameters.Add("@is_small_unit", MySql.Data.MySqlClient.MySqlDbType.VarChar);
                        command.Parameters.Add("@remark", MySql.Data.MySqlClient.MySqlDbType.VarChar);
                        command.Parameters.Add("@row_id", MySql.Data.MySqlClient.MySqlDbType.VarChar);

                        command.Parameters[0].Value = PblFunction.FormatDate(this.dateVoucher.SelectedDate.Value);
                        command.Parameters[1].Value = mcolGoodsChose[i].WarehouseID;
                        command.Parameters[2].Value = mcolGoodsChose[i].GoodsID;
                        command.Parameters[3].Value = mcolGoodsChose[i].UnitID;
                        strQty = "-" + System.Math.Abs(decimal.Parse(mcolGoodsChose[i].QTY)).ToString();
                        command.Parameters[4].Value = strQty;

                        if (mcolGoodsChose[i].UnsingSmallUnit)
                        {
                            command.Parameters[5].Value = strQty;
                            command.Parameters[6].Value = "1";
                        }
                        else
                        {
                            strQty = "-" + System.Math.Abs(decimal.Parse(mcolGoodsChose[i].QTY) * mcolGoodsChose[i].UnitConversionRate).ToString();
                            command.Parameters[5].Value = strQty;
                            command.Parameters[6].Value = "0";
                        }

                        command.Parameters[7].Value = mcolGoodsChose[i].Remark;
                        command.Parameters[8].Value = mcolGoodsChose[i].DetailID;

                        intResult = command.ExecuteNonQuery();

                        // For updates only -1 is treated as failure, so an update that matches no
                        // row lets the save continue.
                        if (intResult == -1)
                        {
                            return -1;
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                intResult = -1;
                System.Windows.MessageBox.Show(ex.Message);
            }
            return intResult;
        }

        private void txtKeywords_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // On Enter, looks up the trimmed text first as an exact barcode and then as an exact
            // goods code, both within the current owner. A hit adds that goods directly, refreshes
            // the total and clears the box for the next scan. A miss opens the selection window
            // with the text as keywords. Other keys and empty text are ignored.
            string strGoodsID;
            string strKeywords;

            bool blnIsFoundSingle = false;

            try
            {
                if (e.Key == System.Windows.Input.Key.Return)
                {
                    strKeywords = this.txtKeywords.Text.Trim();

                    if (strKeywords.Length <= 0)
                    {
                        return;
                    }

                    strGoodsID = MysqlClass.GetOneFieldValue("select goods_id from goods where barcode=" +
                         PblFunction.SngQuote(strKeywords) + " and owner_id=" + Var.gstrOwnerID);
                    if (strGoodsID != null)
                    {
                        blnIsFoundSingle = true;
                    }
                    else
                    {
                        strGoodsID = MysqlClass.GetOneFieldValue("select goods_id from goods where goods_code=" +
                            PblFunction.SngQuote(strKeywords) + " and owner_id=" + Var.gstrOwnerID);
                        if (strGoodsID != null)
                        {
                            blnIsFoundSingle = true;
                        }
                    }

                    if (blnIsFoundSingle)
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
            catch (System.Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// 供判断是否需要保存
        /// </summary>
        /// <returns></returns>
        private string GetFlagForNeedSave()
        {
            // Builds a fingerprint of the editable state and passes it through
            // EncryptClass.GetMd5. The fingerprint joins the handled-by id, voucher date, total
            // and description, then each row's warehouse, unit, quantity and remark. Null row
            // fields are skipped. Returns null if anything throws.
            string mstrResult = null;
            string strSource = "";

            try
            {
                //这个为空的匹配不起来，详见用户列表的初始值
                if (cboHandledBy.SelectedValue != null)
                {
                    strSource = strSource + cboHandledBy.SelectedValue.ToString();
                }

                if (this.dateVoucher.SelectedDate.HasValue)
                {
                    strSource = strSource + PblFunction.FormatDate(this.dateVoucher.SelectedDate.Value);
                }

                strSource = strSource + txtTotalQty.Text.ToString().Trim();
                strSource = strSource + txtDesc.Text.ToString().Trim();

                // Rows are appended in grid order, so the same rows in another order give a
                // different string.
                for (int i = 0; i < mcolGoodsChose.Count; i++)
                {
                    if (mcolGoodsChose[i].WarehouseID != null)
                    {
                        strSource = strSource + mcolGoodsChose[i].WarehouseID;
                    }

                    if (mcolGoodsChose[i].UnitID != null)
                    {
                        strSource = strSource + mcolGoodsChose[i].UnitID;
                    }

                    if (mcolGoodsChose[i].QTY != null)
                    {
                        strSource = strSource + mcolGoodsChose[i].QTY;
                    }

                    if (mcolGoodsChose[i].Remark != null)
                    {
                        strSource = strSource + mcolGoodsChose[i].Remark;
                    }
                }

                mstrResult = EncryptClass.GetMd5(strSource, 32);

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return mstrResult;
        }

        /// <summary>
        /// Returns true when the current fingerprint differs from the one taken after the last load
        /// or modify save. The new fingerprint is kept so that a successful Save can adopt it as
        /// the baseline. If hashing failed, calling Equals on null throws and the method returns
        /// false.
        /// </summary>
        private bool NeedSave()
        {
            bool blnResult = false;
            try
            {
                mstrNewFlagForNeedSave = GetFlagForNeedSave();
                if (mstrNewFlagForNeedSave.Equals(mstrOldFlagForNeedSave))
                {
                    blnResult = false;
                }
                else
                {
                    blnResult = true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }


            return blnResult;
        }

        private void HandlePrint(object sender, RoutedEventArgs e, bool blnIsPreview)
        {
            // Prints or previews the voucher identified by gstrID. In add mode the voucher is
            // saved first, which needs the add or admin right, and its id is fetched with
            // GetDAfterAdd; without that right nothing happens. In modify mode, a user with the
            // edit right and unsaved changes is asked whether to save first, and answering No
            // prints the stored version. In other modes printing goes straight ahead.
            bool blnNeedReleasePrintButton = false;
            try
            {
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

                btnPrint.IsEnabled = false;
                btnPreview.IsEnabled = true;
                switch (gintOPType)
                {
                    case Mode.OPType.ADD:
                        if (Var.gUser.InternalStockOutAdd == 1 || Var.gUser.IsAdmin == 1)
                        {
                            // The cursor stays as the wait cursor here, and the finally block
                            // below resets it.
                            if (!Save(sender, e, blnShowMsgOfSuccess: false, blnSetCursorToBeNull: false))
                            {
                                return;
                            }
                            // After the add, ClearData has emptied the grid, so printing depends
                            // on the id found here.
                            gstrID = GetDAfterAdd();

                            if (gstrID == null)
                            {
                                MessageBox.Show(PblFunction.ReadTextFromLanguage("30294"));
                                return;
                            }
                        }
                        else
                        {
                            return;
                        }
                        break;
                    case Mode.OPType.MODIFY:
                        if (Var.gUser.InternalStockOutEdit == 1 || Var.gUser.IsAdmin == 1)
                        {
                            // A user without the edit right skips this check and prints what is
                            // stored.
                            if (NeedSave())
                            {
                                if (MessageBox.Show(PblFunction.ReadTextFromLanguage("30215"),
                                    PblFunction.ReadTextFromLanguage("30021"),
                                    System.Windows.MessageBoxButton.YesNo) == System.Windows.MessageBoxResult.Yes)//向用户确认保存
                                {
                                    if (!Save(sender, e, blnShowMsgOfSuccess: false, blnSetCursorToBeNull: true))
                                    {
                                        return;
                                    }
                                }
                            }
                        }
                        break;
                }

                // Only real printing needs a printer: the active_printer entry under
                // internal_stockout in the local configuration must be set and must name an
                // installed printer. Preview skips both checks.
                if (!blnIsPreview)
                {
                    string active_printer = Var.giniLocalConfig.ReadString("active_printer", "internal_stockout", "");

                    if ((active_printer == "") | (active_printer == null))
                    {
                        blnNeedReleasePrintButton = true;
                        MessageBox.Show(PblFunction.ReadTextFromLanguage("30030"));
                        return;
                    }

                    if (!PrinterClass.ExistedPrinterName(active_printer))
                    {
                        blnNeedReleasePrintButton = true;
                        MessageBox.Show(PblFunction.ReadTextFromLanguage("30031"));
                        return;
                    }
                }
                // Only the voucher id and the preview flag are passed on.
                ExcelHelper.PrintInternalStockInOut(gstrID, blnIsPreview, false);
            }
            catch (System.Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            finally
            {
                // Runs on every exit, including the early returns, so the buttons and cursor are
                // always restored.
                btnPrint.IsEnabled = true;
                btnPreview.IsEnabled = true;
                System.Windows.Input.Mouse.OverrideCursor = null;
                if (blnNeedReleasePrintButton)
                {
                    // After a missing or unknown printer, a Click is raised on the printer
                    // settings button. That runs btnPrinterSettings_Click and opens the setup
                    // window so a printer can be chosen.
                    btnPrint.Dispatcher.Invoke(
                        new System.Action(
                            () => { btnPrinterSettings.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent)); }
                            ));
                }
            }
        }
        private void btnPreview_Click(object sender, RoutedEventArgs e)
        {
            HandlePrint(sender, e, true);
        }


        /// <summary>
        /// Checks only the text being typed, not the whole box. Digits and a point pass and
        /// anything else is blocked; a point is also blocked when the box already contains one.
        /// Example: typing "5" passes, "a" is blocked, and "." into "1.2" is blocked.
        /// </summary>
        private void textBoxAllow2DP_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            Regex re = new Regex(@"^[.][0-9]+$|^[0-9]*[.]{0,1}[0-9]*$");  //^[.][0-9]+$|^[0-9]*[.]{0,1}[0-9]*$， 仅允许输入小数
            if (re.IsMatch(e.Text))
            {
                if (e.Text == ".")
                {
                    string strOld = ((System.Windows.Controls.TextBox)(sender)).Text;
                    if (strOld.Contains(e.Text))
                    {
                        e.Handled = true;
                        return;
                    }
                }

                e.Handled = false;
            }
            else
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Ends the window in which txtQTY_TextChanged acts.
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

        /// <summary>
        /// Print path: unlike preview, it requires a configured and installed printer.
        /// </summary>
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
        /// Starts the window in which txtQTY_TextChanged syncs quantities.
        /// </summary>
        private void txtQTY_GotFocus(object sender, RoutedEventArgs e)
        {
            mblnGotFocusQty = true;
        }

        /// <summary>
        /// Asks the hosting MainWindow to open another tab, passing the fixed id 359 and -1. This
        /// assumes the control sits inside a MainWindow.
        /// </summary>
        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            ((MainWindow)System.Windows.Window.GetWindow(this)).OpenTab(sender, e, 359, -1, null, null, null);
        }

        /// <summary>
        /// Opens the printer setup dialog modally for the value 15, the same value this control
        /// uses as its voucher type for stock_io rows and voucher numbers.
        /// </summary>
        private void btnPrinterSettings_Click(object sender, RoutedEventArgs e)
        {
            PrinterSetupWindow w = new PrinterSetupWindow();
            w.Owner = Window.GetWindow(this) as MainWindow;
            w.ReceiverData(15);
            w.ShowDialog();
        }

        /// <summary>
        /// A true result from AllowTextBoxDecimal marks the key handled, which blocks it. The limit
        /// on decimal places comes from QtyDecimalPlaces.
        /// </summary>
        private void txtQTY_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            e.Handled = PblFunction.AllowTextBoxDecimal(sender, e, Var.gSysParas.QtyDecimalPlaces);
        }

        private void uc_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// 保存内部领用单及库存流水
        /// </summary>
        /// <returns></returns>
        private bool Save(object sender, RoutedEventArgs e, bool blnShowMsgOfSuccess = true, bool blnSetCursorToBeNull = true)
        {
            // Saves the header and then the lines after beginning a transaction. Validation comes
            // first and returns false without touching the database: the voucher quantity
            // restriction for internal_stockout, a selected handled-by employee, and at least one
            // row. Then the connection is reset, a transaction begins, and in add mode a new
            // voucher number is fetched. The finally block commits only when both writes
            // succeeded, otherwise rolls back, and closes the connection on every exit.
            string strHandledBy = "-1";
            string strVoucherDate;
            string strDesc = null;
            string strVoucherNo = "";
            string strVoucherID;
            MySql.Data.MySqlClient.MySqlTransaction transaction = null;
            bool blnSaved = false;
            bool blnTransactionBegun = false;
            bool blnResult = false;

            try
            {
                if (SysFunction.IsOverRestrictedQtyOfVoucher("internal_stockout", true))
                {
                    return false;
                }

                if (cboHandledBy.SelectedValue == null || cboHandledBy.SelectedValue.ToString().Length <= 0)
                {
                    MessageBox.Show(PblFunction.ReadTextFromLanguage("30305"));
                    return false;
                }
                strHandledBy = cboHandledBy.SelectedValue.ToString();

                if (mcolGoodsChose.Count <= 0)
                {
                    MessageBox.Show(PblFunction.ReadTextFromLanguage("30218"));
                    return false;
                }

                // SelectedDate.Value throws when no date is chosen. The exception is reported, and
                // since no transaction has begun yet, nothing is rolled back.
                strVoucherDate = PblFunction.FormatDate(this.dateVoucher.SelectedDate.Value);
                strDesc = txtDesc.Text.Trim();

                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                btnSave.IsEnabled = false;

                MysqlClass.CloseCnn();
                transaction = MysqlClass.Connection.BeginTransaction();
                blnTransactionBegun = true;

                if (gintOPType == Mode.OPType.ADD)
                {
                    // The number is generated before the insert, so SaveVoucher and
                    // SaveStockDetail work with the same voucher number.
                    strVoucherNo = SysFunction.GetNewVoucherNo(15, true, false);
                }

                // A negative result leaves blnSaved false, so the return passes through the
                // finally block, which rolls back.
                if (SaveVoucher(transaction, strHandledBy, strVoucherDate, strDesc, strVoucherNo) < 0)
                {
                    return false;
                }

                if (gintOPType == Mode.OPType.ADD)
                {
                    strVoucherID = MysqlClass.GetOneFieldValue("select row_id from internal_stockout where voucher_no=" +
                        PblFunction.SngQuote(strVoucherNo) + " order by row_id desc");
                }
                else
                {
                    strVoucherID = gstrID;
                }

                if (SaveStockDetail(transaction, strVoucherNo) < 0)
                {
                    return false;
                }

                blnSaved = true;
            }
            catch (System.Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            finally
            {
                // HandlePrint passes false in add mode so the wait cursor stays while it goes on
                // to print.
                if (blnSetCursorToBeNull)
                {
                    System.Windows.Input.Mouse.OverrideCursor = null;
                }
                // Re-enabled on every exit, including validation failures that happen before it
                // was disabled.
                btnSave.IsEnabled = true;

                if (blnTransactionBegun)
                {
                    if (blnSaved)
                    {
                        transaction.Commit();
                        // Only a committed save raises this shared refresh flag.
                        Var.NeedRefreshInternalStockoutQuery = true;
                        blnResult = true;

                        // After an add, the control is emptied for the next voucher. After a
                        // modify, the lines are reloaded so newly inserted rows get their DetailID
                        // and IsNewAdded false, and a second save updates them instead of
                        // inserting them again.
                        if (gintOPType == Mode.OPType.ADD)
                        {
                            ClearData();
                        }
                        else if (gintOPType == Mode.OPType.MODIFY)
                        {
                            mcolGoodsRemove.Clear();
                            LoadDetail(gstrID, true);
                            // The fingerprint last computed by NeedSave becomes the new baseline.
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

                MysqlClass.CloseCnn();
            }

            return blnResult;
        }
    }
}
