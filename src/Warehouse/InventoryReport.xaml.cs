/*
 * Shows each goods item's inventory as of a chosen date in a paged WPF grid, with optional columns
 * for each warehouse, and lets the user filter, page, copy cells, export and open a detail tab.
 * The constructor sets up the grid columns, loads the warehouses, fills the category tree and then
 * calls RefreshGrid. RefreshGrid runs SetVisible, then LoadDataFromDB, which builds one
 * ExpandoObject per goods row in mExpandoItems, then ShowGoodsForPaging. ShowGoodsForPaging copies
 * one page into mExpandoItemsPaging, fills that page's inventory figures through
 * GoodsClass.GetInventory and binds it to the grid. The warehouse keys held in mdicWarehouses and
 * mcolWarehouses must be loaded before any rows are built, because every row gets one property per
 * key and the added columns bind to those property names.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Data;
using seltalor.MyClass;
using System.Collections.ObjectModel;
using MySql.Data.MySqlClient;
namespace seltalor.Warehouse
{
    /// <summary>
    /// InventoryReport.xaml 的互動邏輯
    /// </summary>
    public partial class InventoryReport : UserControl
    {


        /// <summary>
        /// Position of the barcode column in the grid's XAML column order; InitCtrls shows or
        /// collapses this column.
        /// </summary>
        private const int GRID_INDEX_BARCODE = 5;
        /// <summary>
        /// Passed to GoodsClass.LoadGoodsCategoryFromDB together with trvCategory. Each tree item's
        /// Header is a DataRowView that trvCategory_Selected reads.
        /// </summary>
        private DataSet mDataSetCategory = new DataSet();
        /// <summary>
        /// Warehouses in the order the warehouse query returns them. Each entry supplies the row
        /// property key and the warehouse id used for the per-warehouse lookups, and the list is
        /// passed to the export.
        /// </summary>
        private ObservableCollection<WarehouseClass> mcolWarehouses = new ObservableCollection<WarehouseClass>();
        /// <summary>
        /// Maps the same keys as mcolWarehouses to an empty string. LoadDataFromDB copies these
        /// pairs into every row so that each warehouse column's binding path exists before any
        /// value is computed.
        /// </summary>
        private IDictionary<string, object> mdicWarehouses = new Dictionary<string, object>();

        /// <summary>
        /// Full result of the last query. Inventory values are filled only for rows that have been
        /// on a displayed page; other rows keep the empty strings set at load.
        /// </summary>
        public ObservableCollection<ExpandoObject> mExpandoItems = new ObservableCollection<ExpandoObject>();
        /// <summary>
        /// Rows of the current page. These are the same objects as in mExpandoItems, so inventory
        /// written here also appears in the full list.
        /// </summary>
        public ObservableCollection<ExpandoObject> mExpandoItemsPaging = new ObservableCollection<ExpandoObject>();

        /// <summary>
        /// One-based. ShowGoodsForPaging clamps it to the valid range and stores the clamped value
        /// back here.
        /// </summary>
        private int mintCurPageNo = 1; //current page no
        /// <summary>
        /// Copied from the page-size combo on each paging call; grd_LoadingRow uses it to number
        /// rows across pages.
        /// </summary>
        private int mintRowsOfEachPage = 10;
        /// <summary>
        /// Rounded-up page count. It is 0 when the query returned no rows.
        /// </summary>
        private int mintTotalPageNo;
        private string mstrCurCategoryID;
        /// <summary>
        /// Stays -1 until a tree node is picked. The category filter applies only when this is
        /// above 0.
        /// </summary>
        private int mintCurLevelID = -1;
        /// <summary>
        /// Id of the row selected in the grid, or null when nothing is selected; double-click opens
        /// the detail tab for it.
        /// </summary>
        private string mstrGoodsID;
        /// <summary>
        /// True while the constructor runs, so selection-changed events on the status and page-size
        /// combos do not start a refresh before the warehouses and rows exist.
        /// </summary>
        private bool mblnIsFirstTimeLoad = true;
        /// <summary>
        /// True when the owner has more than one warehouse; only then are per-warehouse columns
        /// appended.
        /// </summary>
        private bool mblnNeedToAddCol;


        public InventoryReport()
        {
            try
            {
                InitializeComponent();
                MysqlClass.CloseCnn();
                mblnIsFirstTimeLoad = true;

                // The column setup uses fixed XAML indexes, so it runs before LoadWarehouseFromDB
                // appends more columns to the end of the grid.
                InitCtrls();
                UpdateUDFTitle();
                // Must run before RefreshGrid, because LoadDataFromDB copies the warehouse keys
                // into every row.
                LoadWarehouseFromDB();
                GoodsClass.LoadGoodsCategoryFromDB(trvCategory, mDataSetCategory, true);

                RefreshGrid();


            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // Reset in finally, so the combo handlers start working even if construction
                // failed.
                mblnIsFirstTimeLoad = false;
                MysqlClass.CloseCnn();
            }
        }

        /// <summary>
        /// Columns 9 to 13 hold the five goods user-defined fields. Each one is shown with the
        /// configured header when its flag is on, or collapsed otherwise. An index outside the
        /// column count throws, and the error is shown in a message box.
        /// </summary>
        private void UpdateUDFTitle()
        {
            try
            {
                //update UDF Header
                int intCurIndex = 9; //goods.udf1

                if (Var.gSysParas.EnabledGoodsUDF1)
                {
                    grd.Columns[intCurIndex].Visibility = Visibility.Visible;
                    grd.Columns[intCurIndex].Header = Var.gSysParas.GoodsUDFName1;

                }
                else
                {
                    grd.Columns[intCurIndex].Visibility = Visibility.Collapsed;
                }

                intCurIndex += 1; //goods.udf2
                if (Var.gSysParas.EnabledGoodsUDF2)
                {
                    grd.Columns[intCurIndex].Visibility = Visibility.Visible;
                    grd.Columns[intCurIndex].Header = Var.gSysParas.GoodsUDFName2;

                }
                else
                {
                    grd.Columns[intCurIndex].Visibility = Visibility.Collapsed;
                }

                intCurIndex += 1; //goods.udf3
                if (Var.gSysParas.EnabledGoodsUDF3)
                {
                    grd.Columns[intCurIndex].Visibility = Visibility.Visible;
                    grd.Columns[intCurIndex].Header = Var.gSysParas.GoodsUDFName3;

                }
                else
                {
                    grd.Columns[intCurIndex].Visibility = Visibility.Collapsed;
                }

                intCurIndex += 1; //goods.udf4
                if (Var.gSysParas.EnabledGoodsUDF4)
                {
                    grd.Columns[intCurIndex].Visibility = Visibility.Visible;
                    grd.Columns[intCurIndex].Header = Var.gSysParas.GoodsUDFName4;

                }
                else
                {
                    grd.Columns[intCurIndex].Visibility = Visibility.Collapsed;
                }

                intCurIndex += 1; //goods.udf5
                if (Var.gSysParas.EnabledGoodsUDF5)
                {
                    grd.Columns[intCurIndex].Visibility = Visibility.Visible;
                    grd.Columns[intCurIndex].Header = Var.gSysParas.GoodsUDFName5;

                }
                else
                {
                    grd.Columns[intCurIndex].Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }

        private void SetVisible()
        {
            try
            {
                if (Var.gSysParas.EnabledDoubleUnits)
                {
                    // Indexes 17, 18 and 19 are the unit-conversion rate and the two total
                    // inventory columns in XAML order; the per-warehouse columns appended at
                    // runtime come after them and are not touched here.
                    grd.Columns[18].Visibility = Visibility.Visible; //total_inventory_s
                    grd.Columns[19].Visibility = Visibility.Visible; //total_inventory_b
                    grd.Columns[17].Visibility = Visibility.Visible; //unit_conversion_rate                              
                }
                else
                {
                    // In single-unit mode only the small-unit total stays visible.
                    grd.Columns[18].Visibility = Visibility.Visible; //total_inventory_s
                    grd.Columns[19].Visibility = Visibility.Collapsed; //total_inventory_b
                    grd.Columns[17].Visibility = Visibility.Collapsed; //unit_conversion_rate

                }


            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Re-runs the query and then shows the stored page number. If the new result has fewer
        /// pages, ShowGoodsForPaging clamps that number down.
        /// </summary>
        public void RefreshGrid()
        {
            try
            {

                SetVisible();
                LoadDataFromDB();

                ShowGoodsForPaging(mintCurPageNo);

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void InitCtrls()
        {
            try
            {
                if (Var.gSysParas.EnabledBarcode)
                {
                    //enabled barcode
                    grd.Columns[GRID_INDEX_BARCODE].Visibility = Visibility.Visible;
                }
                else
                {
                    //do not enabled barcode
                    grd.Columns[GRID_INDEX_BARCODE].Visibility = Visibility.Collapsed;
                }

                // Defaults the report date to today; the date is passed to every inventory lookup.
                dateInventory.SelectedDate = Convert.ToDateTime(DateTime.Now);



                SysFunction.cboLoadPaging(cboRowsOfEachPage, 0);
                SysFunction.cboLoadGoodsStatus(cboStatus, 1);

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The reload runs synchronously, so the button is disabled and the wait cursor is
                // shown. The finally block restores both even when the reload throws.
                btnSearch.IsEnabled = false;
                Mouse.OverrideCursor = Cursors.Wait;

                RefreshGrid();

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                btnSearch.IsEnabled = true;
                Mouse.OverrideCursor = null;
            }
        }

        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Nothing is exported when the last query returned no rows.
                if (mExpandoItems.Count <= 0)
                {
                    MessageBox.Show(PblFunction.ReadTextFromLanguage("30022")); //no data
                    return;
                }

                btnExport.IsEnabled = false;
                Mouse.OverrideCursor = Cursors.Wait;

                //export to file
                String strQueryDate = PblFunction.FormatDate(dateInventory.SelectedDate.Value);

                ExcelHelper.ExportInventoryReport(mExpandoItems, strQueryDate, mcolWarehouses);

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                btnExport.IsEnabled = true;
                Mouse.OverrideCursor = null;
            }
        }


        private void OpenTab(object sender, RoutedEventArgs e, int intMsgID)
        {
            // Assumes the control sits inside MainWindow. Any other host window makes the cast
            // throw.
            MainWindow mw = (MainWindow)Window.GetWindow(this);
            mw.OpenTab(sender, e, intMsgID, -1, null, null, null);
        }

        private void trvCategory_Selected(object sender, RoutedEventArgs e)
        {
            try
            {
                // Get tag from selected item
                String strIdLevelIsSys = ((e.OriginalSource as TreeViewItem).Header as DataRowView)["id_level_issys"].ToString();
                mstrCurCategoryID = PblFunction.SeparateStr(strIdLevelIsSys, 0, '-');
                mintCurLevelID = Int32.Parse(PblFunction.SeparateStr(strIdLevelIsSys, 1, '-'));

                // Raising Click runs the same path as the Search button, so the new category
                // filter takes effect at once.
                btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void LoadWarehouseFromDB()
        {
            MySqlDataReader rst = null;
            try
            {
                mdicWarehouses.Clear();
                mcolWarehouses.Clear();

                // The count decides whether warehouse columns are added; with one warehouse or
                // none, the grid shows totals only.
                if (Int32.Parse(MysqlClass.GetOneFieldValue("select count(*) as total from warehouse where owner_id=" + Var.gstrOwnerID)) > 1)
                {
                    mblnNeedToAddCol = true;
                }
                else
                {
                    mblnNeedToAddCol = false;
                }

                // This ordering sets both the order of the added columns and the order of the
                // per-warehouse lookups for each row.
                String strSQL = "select * from warehouse where owner_id=" + Var.gstrOwnerID + " order by is_reserved desc,is_valid desc,warehouse_name asc";
                MySqlCommand cmdSQL = new MySqlCommand(strSQL, MysqlClass.Connection);
                rst = cmdSQL.ExecuteReader();

                while (rst.Read())
                {
                    WarehouseClass warehouseClass = new WarehouseClass();

                    // Warehouse id 7 gives the key "warehouse_id7". That key is the row property
                    // name, the column binding path and the dictionary key. A repeated id would
                    // make the dictionary Add throw.
                    warehouseClass.Key = "warehouse_id" + rst["warehouse_id"].ToString();
                    warehouseClass.WarehouseID = rst["warehouse_id"].ToString();
                    warehouseClass.WarehouseName = rst["warehouse_name"].ToString();

                    mcolWarehouses.Add(warehouseClass);
                    mdicWarehouses.Add(warehouseClass.Key, "");

                    // With a single warehouse the key is still recorded, so each row still gets a
                    // value for it even though no column is shown.
                    if (mblnNeedToAddCol)
                    {
                        //Add warehouse column
                        DataGridTextColumn col = new DataGridTextColumn();
                        col.Header = warehouseClass.WarehouseName;
                        col.Binding = new Binding(warehouseClass.Key);
                        grd.Columns.Add(col);

                    }
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // Only the reader is closed here; the constructor's finally block closes the
                // connection.
                if (rst != null)
                {
                    if (!rst.IsClosed)
                    {
                        rst.Close();
                    }
                }
            }
        }


        private void LoadDataFromDB(bool blnShowMsg = true)
        {
            String strSQL;
            MySqlDataReader rst = null;
            String strCondition = "";

            try
            {
                MysqlClass.CloseCnn();


                //query variable
                strSQL = "select goods.*, brand.brand_name, goods_category.category_name "
                        + ", tblSmallUnit.unit_name as small_unit_name, tblBigUnit.unit_name as big_unit_name "
                        + ",if (goods.is_valid=0," + PblFunction.SngQuote(PblFunction.ReadTextFromLanguage("10045"))
                        + "," + PblFunction.SngQuote(PblFunction.ReadTextFromLanguage("10059"))
                        + ")  as goods_status_note "
                        + ", (CASE goods.is_valid  when 1 then 'Black'  else 'Red' end) as status_color"
                        + ",'' as total_inventory_s,'' as total_inventory_b "
                        + " from goods "
                        + " left join goods_category on goods.category_id=goods_category.category_id "
                        + " left join brand on goods.brand_id=brand.brand_id "
                        + " left join unit as tblSmallUnit on goods.small_unit_id=tblSmallUnit.unit_id "
                        + " left join unit as tblBigUnit on goods.big_unit_id=tblBigUnit.unit_id "
                        + " where goods.owner_id=" + Var.gstrOwnerID;

                String strKeywords = txtKeywords.Text.Trim();
                // One keyword is matched against every listed text column. The ORs are grouped in
                // parentheses so the whole group is ANDed with the owner and status filters.
                if (strKeywords.Length > 0)
                {
                    //overall seach
                    strCondition = " and (goods.goods_name like " + PblFunction.SqlLike(strKeywords)
                        + " or brand.brand_name like " + PblFunction.SqlLike(strKeywords)
                        + " or goods.goods_code like " + PblFunction.SqlLike(strKeywords)
                        + " or goods.barcode like " + PblFunction.SqlLike(strKeywords)
                        + " or goods.model like " + PblFunction.SqlLike(strKeywords)
                        + " or goods.remark like " + PblFunction.SqlLike(strKeywords)
                        + " or goods.spec like " + PblFunction.SqlLike(strKeywords)
                        + " or goods_category.category_name like " + PblFunction.SqlLike(strKeywords)
                        + " or goods.other  like " + PblFunction.SqlLike(strKeywords)
                        + " or goods.udf1 like " + PblFunction.SqlLike(strKeywords)
                        + " or goods.udf2 like " + PblFunction.SqlLike(strKeywords)
                        + " or goods.udf3 like " + PblFunction.SqlLike(strKeywords)
                        + " or goods.udf4 like " + PblFunction.SqlLike(strKeywords)
                        + " or goods.udf5 like " + PblFunction.SqlLike(strKeywords)
                        + ")";

                }

                // GoodsClass.GetAllCategoryID supplies the text placed after "in". An empty result
                // adds no category filter.
                if (mstrCurCategoryID != null && mintCurLevelID > 0)
                {
                    //category id not empty

                    String strGoodsCategoryAll = GoodsClass.GetAllCategoryID(mstrCurCategoryID, mintCurLevelID);
                    if (strGoodsCategoryAll.Length > 0)
                    {
                        strCondition = strCondition + " and goods.category_id in " + strGoodsCategoryAll;
                    }
                }

                //status search
                if (cboStatus.SelectedIndex == 1)
                {
                    strSQL += " and goods.is_valid =1 ";
                }
                else if (cboStatus.SelectedIndex == 2)
                {
                    strSQL += " and goods.is_valid =0 ";
                }

                if (strCondition.Length > 0)
                {
                    strSQL += strCondition;
                }

                // Pages follow goods-code order.
                strSQL += " order by goods.goods_code asc ";

                MySqlCommand cmdSQL = new MySqlCommand(strSQL, MysqlClass.Connection); ;
                rst = cmdSQL.ExecuteReader();

                // Cleared only after the reader opens. If the query fails, the previous result
                // list stays in place.
                mExpandoItems.Clear();


                while (rst.Read())
                {

                    dynamic expando = new ExpandoObject();

                    expando.GoodsID = rst["goods_id"].ToString();
                    expando.StatusNote = rst["goods_status_note"].ToString();
                    expando.StatusColor = rst["status_color"].ToString();

                    expando.CategoryName = rst["category_name"].ToString();
                    expando.BrandName = rst["brand_name"].ToString();
                    expando.GoodsCode = rst["goods_code"].ToString();
                    expando.Barcode = rst["barcode"].ToString();
                    expando.GoodsName = rst["goods_name"].ToString();
                    expando.Model = rst["model"].ToString();
                    expando.Spec = rst["spec"].ToString();
                    expando.UDF1 = rst["udf1"].ToString();
                    expando.UDF2 = rst["udf2"].ToString();
                    expando.UDF3 = rst["udf3"].ToString();
                    expando.UDF4 = rst["udf4"].ToString();
                    expando.UDF5 = rst["udf5"].ToString();


                    expando.SmallUnitID = rst["small_unit_id"].ToString();
                    expando.SmallUnitName = rst["small_unit_name"].ToString();


                    // Double units apply only when both the goods row and the system settings
                    // enable them.
                    if (Int32.Parse(rst["enabled_double_units"].ToString()) == 1 && Var.gSysParas.EnabledDoubleUnits)
                    {
                        //double uint
                        expando.EnabledDoubleUnits = true;                       
                        expando.BigUnitID = rst["big_unit_id"].ToString();
                        expando.BigUnitName = rst["big_unit_name"].ToString();
                        // A big unit "box", a small unit "pcs" and a rate of 12.000 with 0 decimal
                        // places give "1box=12pcs". Math.Round on a decimal rounds halves to even,
                        // so 2.5 becomes 2.
                        expando.UnitConversionRate = "1" + expando.BigUnitName + "=" + Math.Round(decimal.Parse(rst["unit_conversion_rate"].ToString()), Var.gSysParas.ConversationRateDecimalPlaces) + expando.SmallUnitName;

                    }
                    else
                    {
                        //single unit
                        expando.EnabledDoubleUnits = false;
                        expando.BigUnitName = null;
                        expando.UnitConversionRate = null;                        

                    }
                    // Filled for the displayed page only, in ShowGoodsForPaging.
                    expando.TotalInventorySmallUnit = "";
                    expando.TotalInventoryBigUnit = "";

                    // Every row gets a property per warehouse key, starting as an empty string, so
                    // the added columns bind without errors before values are set.
                    foreach (KeyValuePair<string, object> item in mdicWarehouses)
                    {
                        (expando as IDictionary<string, Object>).Add(item.Key, item.Value);
                    }

                    mExpandoItems.Add(expando);


                }//while (rst.Read())



            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (rst != null)
                {
                    if (!rst.IsClosed)
                    {
                        rst.Close();
                    }

                    rst = null;
                }

                MysqlClass.CloseCnn();
            }
        }


        private void ShowGoodsForPaging(int intCurPageNo)
        {

            int i;
            int intRowsOfEachPage, n;
            int intPageNoTotal;
            int intStartIndex;
            int intEndIndex;
            int intJ;

            MySqlDataReader rst = null;
            String strInventory;
            String v;

            String strGoodsID, strQueryDate;
            Boolean blnEnabledDoubleUnits = false;

            try
            {
                //first get record
                if (cboRowsOfEachPage.SelectedValue == null)
                {
                    // A page size of 10 is used when the combo has no selection.
                    intRowsOfEachPage = 10;
                }
                else
                {
                    intRowsOfEachPage = Int32.Parse(cboRowsOfEachPage.SelectedValue.ToString());
                }

                mintRowsOfEachPage = intRowsOfEachPage;


                //get total count
                n = mExpandoItems.Count;
                txtTotalRecords.Text = Convert.ToString(n);


                // Rounds up: 25 rows at 10 per page give 2 full pages plus 5 rows, so 3 pages. No
                // rows give 0 pages.
                mintTotalPageNo = n / intRowsOfEachPage;
                if ((n % intRowsOfEachPage) > 0)
                {
                    mintTotalPageNo = mintTotalPageNo + 1;
                }

                intPageNoTotal = mintTotalPageNo;

                //make sure CurPageNo is right
                if (intCurPageNo < 1)
                {
                    intCurPageNo = 1;

                }
                else if (intCurPageNo > intPageNoTotal)
                {
                    intCurPageNo = intPageNoTotal;

                }
                mintCurPageNo = intCurPageNo;

                //display current page number
                txtCurPageNo.Text = intCurPageNo.ToString() + " / " + intPageNoTotal.ToString();

                //Set the button visibility
                if (intPageNoTotal <= 1)
                {
                    //only 1 pages
                    btnFirstPage.Visibility = Visibility.Hidden;
                    btnNextPage.Visibility = Visibility.Hidden;
                    btnPrevPage.Visibility = Visibility.Hidden;
                    btnLastPage.Visibility = Visibility.Hidden;
                }
                else if (intCurPageNo == 1)
                {
                    btnFirstPage.Visibility = Visibility.Hidden;
                    btnPrevPage.Visibility = Visibility.Hidden;

                    btnNextPage.Visibility = Visibility.Visible;
                    btnLastPage.Visibility = Visibility.Visible;

                }
                else if (intCurPageNo > 1 && intCurPageNo < intPageNoTotal)
                {
                    btnFirstPage.Visibility = Visibility.Visible;
                    btnPrevPage.Visibility = Visibility.Visible;
                    btnNextPage.Visibility = Visibility.Visible;
                    btnLastPage.Visibility = Visibility.Visible;
                }
                else
                {
                    btnFirstPage.Visibility = Visibility.Visible;
                    btnPrevPage.Visibility = Visibility.Visible;

                    btnNextPage.Visibility = Visibility.Hidden;
                    btnLastPage.Visibility = Visibility.Hidden;

                }

                //list body
                intStartIndex = (intCurPageNo - 1) * intRowsOfEachPage;
                if (intStartIndex < 0)
                {
                    intStartIndex = 0;
                }
                intEndIndex = intStartIndex + intRowsOfEachPage - 1;
                if (intEndIndex > (n - 1))
                {
                    intEndIndex = (n - 1);
                }

                mExpandoItemsPaging.Clear();

                for (i = intStartIndex; i <= intEndIndex; i++)
                {
                    mExpandoItemsPaging.Add(mExpandoItems[i]);
                }


                // If the user cleared the date, today is used, so the lookups always have a date.
                if (!dateInventory.SelectedDate.HasValue)
                {
                    dateInventory.SelectedDate = Convert.ToDateTime(DateTime.Now);

                }

                strQueryDate = PblFunction.FormatDate(dateInventory.SelectedDate.Value);

                // Inventory is computed only for the rows on this page, one goods item at a time.
                // This makes one total lookup per item, a second for the big-unit total when
                // double units apply, and then one or two lookups for each warehouse.
                for (i = 0; i < mExpandoItemsPaging.Count; i++)
                {
                    dynamic expando = mExpandoItemsPaging[i];
                    strGoodsID = expando.GoodsID;

                    //List Total Inventory
                    strInventory = GoodsClass.GetInventory(strGoodsID, true, false, false, null, true, strQueryDate);
                    expando.TotalInventorySmallUnit = strInventory;

                    if (Var.gSysParas.EnabledDoubleUnits && expando.EnabledDoubleUnits == true)
                    {
                        blnEnabledDoubleUnits = true;
                    }
                    else
                    {
                        blnEnabledDoubleUnits = false;
                    }

                    if (blnEnabledDoubleUnits == true)
                    {
                        strInventory = GoodsClass.GetInventory(strGoodsID, false, true, false, null, true, strQueryDate);
                        expando.TotalInventoryBigUnit = strInventory;
                    }

                    for (intJ = 0; intJ < mcolWarehouses.Count; intJ++)
                    {
                        String strKey = mcolWarehouses[intJ].Key;
                        String strWarehouseID = mcolWarehouses[intJ].WarehouseID;


                        if (Var.gSysParas.EnabledDoubleUnits && expando.EnabledDoubleUnits == true)
                        {
                            blnEnabledDoubleUnits = true;
                        }
                        else
                        {
                            blnEnabledDoubleUnits = false;
                        }

                        //List inventory of each warehouse
                        strInventory = GoodsClass.GetInventory(strGoodsID, true, blnEnabledDoubleUnits, true, strWarehouseID, true, strQueryDate);

                        // In double-unit mode the warehouse cell gets the result of a second
                        // lookup for that warehouse; otherwise it gets the text from the first
                        // lookup.
                        if (Var.gSysParas.EnabledDoubleUnits && expando.EnabledDoubleUnits == true)
                        {
                            v = GoodsClass.GetInventory(strGoodsID, false, true, true, strWarehouseID, true, strQueryDate);
                        }
                        else
                        {
                            v = strInventory;
                        }

                        (expando as IDictionary<string, Object>)[strKey] = v;

                    }

                }


                // Bound after the values are filled. Later paging refills the same collection,
                // which ObservableCollection reports to the grid.
                grd.ItemsSource = mExpandoItemsPaging;




            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (rst != null)
                {
                    if (!rst.IsClosed)
                    {
                        rst.Close();
                        rst = null;
                    }
                }

            }
        }

        private void txtKeywords_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Enter runs the Search button's path, including the disabled button and wait
                // cursor.
                btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
        }

        private void cboCreatedBy_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        private void dateFrom_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        private void uc_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void grd_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            //double click an item

            try
            {
                // mstrGoodsID is set by grd_SelectionChanged; double-clicking with no selected row
                // does nothing.
                if (mstrGoodsID == null)
                {
                    return;
                }

                ShowDetail(sender, e, mstrGoodsID);

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void grd_MouseLeave(object sender, MouseEventArgs e)
        {
            // Var.SmallTooltip is shared and is also closed on selection change and before a cell
            // copy.
            Var.SmallTooltip.IsOpen = false;
        }

        private void cboGoodsCategory_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        private void cboWarehouse_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        private void btnFirstPage_Click(object sender, RoutedEventArgs e)
        {
            mintCurPageNo = 1;
            ShowGoodsForPaging(mintCurPageNo);
        }

        private void btnLastPage_Click(object sender, RoutedEventArgs e)
        {
            // Jumps to the stored page count. With no rows this is 0, and ShowGoodsForPaging
            // handles that case.
            mintCurPageNo = mintTotalPageNo;
            ShowGoodsForPaging(mintCurPageNo);
        }

        private void btnPrevPage_Click(object sender, RoutedEventArgs e)
        {
            // On page 1 the button does nothing, apart from raising a value below 1 back to 1.
            if (mintCurPageNo > 1)
            {
                mintCurPageNo = mintCurPageNo - 1;
                ShowGoodsForPaging(mintCurPageNo);
            }
            else
            {
                if (mintCurPageNo < 1)
                {
                    mintCurPageNo = 1;
                }

            }
        }
        private void grd_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            // Converts the page-relative index to a number across the whole result: index 4 on
            // page 3 with 10 per page gives 4 + 1 + 20 = 25.
            e.Row.Header = e.Row.GetIndex() + 1 + (mintCurPageNo - 1) * mintRowsOfEachPage;
        }

        private void ShowDetail(Object sender, MouseButtonEventArgs e, String strGoodsID)
        {
            //show goods detail window
            try
            {
                // The detail tab needs a report date, so no tab opens without one.
                if (!dateInventory.SelectedDate.HasValue)
                {
                    MessageBox.Show(PblFunction.ReadTextFromLanguage("30296")); //Please select a date
                    return;
                }

                string strQueryDate = PblFunction.FormatDate(dateInventory.SelectedDate.Value);
                MainWindow mw = (MainWindow)Window.GetWindow(this);
                // Opens tab 355 with the goods id and the formatted date, so the detail matches
                // the date this report uses.
                mw.OpenTab(sender, e, 355, -1, strGoodsID,strQueryDate, null);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void imgView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The goods id comes from the image's Tag, so clicking the image works even when its
            // row is not selected.
            String strGoodsID = (sender as Image).Tag.ToString();

            ShowDetail(sender, e, strGoodsID);
        }

        private void cboStatus_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A status change re-runs the query and keeps the current page, clamped if the new
            // result is shorter.
            if (!mblnIsFirstTimeLoad)
            {
                RefreshGrid();
            }
        }

        private void grd_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                Var.SmallTooltip.IsOpen = false;
                if (grd.SelectedItem != null)
                {
                    // Rows are ExpandoObjects, so GoodsID is read through dynamic dispatch.
                    dynamic item = grd.SelectedItem;
                    mstrGoodsID = item.GoodsID;

                }
                else
                {
                    mstrGoodsID = null;
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void mnuitemCopyCell_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                e.Handled = true;
                Var.SmallTooltip.IsOpen = false;

                DataGridCellInfo cellInfo = grd.CurrentCell;

                if (cellInfo.Column == null)
                {
                    return;
                }


                cellInfo.Column.GetCellContent(cellInfo.Item);


                // Columns at display index 0 and 2 are skipped. Any other column whose content is
                // not a TextBlock makes the cast throw, and the error is shown.
                if (cellInfo.Column.DisplayIndex > 0 && cellInfo.Column.DisplayIndex != 2)
                {
                    //text cell, not grid lines and not photo
                    String strText = ((TextBlock)cellInfo.Column.GetCellContent(cellInfo.Item)).Text;
                    if (strText.Length > 0)
                    {
                        SysFunction.CopyAndShowTooltip(strText);
                    }

                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }

        private void btnNextPage_Click(object sender, RoutedEventArgs e)
        {
            // On the last page the button does nothing, apart from resetting the stored page to
            // the page count.
            if (mintCurPageNo >= mintTotalPageNo)
            {
                mintCurPageNo = mintTotalPageNo;

                return;
            }
            else
            {

                mintCurPageNo = mintCurPageNo + 1;
                ShowGoodsForPaging(mintCurPageNo);
            }
        }

        private void cboRowsOfEachPage_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!mblnIsFirstTimeLoad)
            {
                // Goes back to page 1 because the old page number may not exist at the new page
                // size. The rows are only re-sliced from mExpandoItems and not re-queried.
                mintCurPageNo = 1;
                ShowGoodsForPaging(mintCurPageNo);
            }

        }

    }
}
