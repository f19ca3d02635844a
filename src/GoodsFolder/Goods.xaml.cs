/*
 * Shows the goods list as a WPF user control: a category tree filters a MySQL query, the full
 * result is cached in mDataSetGoods, and the grid shows one page of it at a time. The constructor
 * fills the combo boxes, the category tree and a first unfiltered result, then hides grid columns
 * by system settings and user rights. The first Loaded pass selects the first tree node, which
 * raises the search button and reloads page 1 with that node's filter. Searching reruns the query,
 * while paging, page-size and warehouse changes only re-slice the cached rows and recompute stock
 * and location for the visible page. Enabling, disabling and deleting goods patch the cached rows,
 * and modal dialogs ask for reloads through the shared NeedRefresh flags in MyClass.Var.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using MySql.Data.MySqlClient;
using seltalor.MyClass;
using System.Windows.Media.Effects;
using System.Windows.Media;


namespace seltalor.GoodsFolder
{
    public partial class Goods : System.Windows.Controls.UserControl
    {
        #region Grid Column Index
        /// <summary>
        /// Fixed positions in grd's column list that SetVisibleGrdColumns indexes into. They must
        /// match the grid's column order, so inserting a column shifts every index here and the
        /// literal ones used below (19, 31 and 33 to 36).
        /// </summary>
        private const int GRID_INDEX_BARCODE = 5;
        private const int GRID_INDEX_DEFINE_PRICE1 = 14;
        /// <summary>
        /// Start of the big-unit block: 21 to 25 are its base columns, 26 to 30 the five big-unit
        /// custom prices, and 31 the column that the view-cost rule also gates.
        /// </summary>
        private const int GRID_INDEX_BIG_UNIT_BEGIN= 21;
        private const int GRID_INDEX_UDF1 = 32;
        private const int GRID_INDEX_GOODS_LOCATION = 38;
        #endregion

        //dset放出当前条件的所有数据,datagrid只现实某页的
        System.Data.DataSet mDataSetGoods = new System.Data.DataSet();
        /// <summary>
        /// Category rows behind trvCategory, filled by GoodsClass.LoadGoodsCategoryFromDB; tree
        /// item headers are read as DataRowView with category_id, category_name and id_level_issys
        /// columns.
        /// </summary>
        System.Data.DataSet mDatasetCategory = new System.Data.DataSet();

        /// <summary>
        /// Paging state. mintCurPageNo is the 1-based page shown and is reset to 1 by a new search;
        /// mintTotalPageNo and mintRowsOfEachPage are rewritten by every ShowGoodsForPaging call.
        /// mintCurLevelID is the selected category's level and stays -1 until a node is picked,
        /// which keeps LoadGoodsFromDB from filtering by category.
        /// </summary>
        int mintTotalPageNo, mintCurPageNo=1, mintRowsOfEachPage = 10,mintCurLevelID=-1;
        /// <summary>
        /// The two IdLevelSysFlag strings hold a node's id_level_issys text, split on '-' into id,
        /// level and system flag; for example "12-2-0" gives category 12 at level 2 with flag 0.
        /// mstrCurCategoryID is the first part of the selected node's value.
        /// </summary>
        string mstrSelectedCategoryName, mstrSelectedIDLevelSysFlag, mstrCurCategoryID, mstrParentIDLevelSysFlag;
        /// <summary>
        /// True from construction until the first Loaded pass, so page-size and warehouse selection
        /// changes raised while the combo boxes are filled don't redraw the grid.
        /// </summary>
        bool mblnFirstTimeLoad = true;

        /// <summary>
        /// Goods id of the grid's selected row, kept by grd_SelectionChanged and null when nothing
        /// is selected; the double-click handler opens a tab for this id.
        /// </summary>
        string mstrGoodsID;

        public Goods()
        {
            try
            {
                InitializeComponent();


                // Set again here so the guard holds while the combo boxes below are filled.
                mblnFirstTimeLoad = true;

                // Starts from a closed shared connection. LoadCategory and RefreshDatagrid are
                // called with false below, so the connection is closed once in the finally block
                // instead of after each load.
                MyClass.MysqlClass.CloseCnn();

                InitCtrls();
                // Filling cboRowsOfEachPage and cboWarehouse can raise their SelectionChanged
                // handlers; mblnFirstTimeLoad is still true, so those handlers return without
                // paging.
                MyClass.SysFunction.cboLoadPaging(cboRowsOfEachPage, 0);

                MyClass.WarehouseClass.cboLoadWarehouseWithTextAll(cboWarehouse);

                // The tree loads before the goods. At this point no node is selected, so
                // RefreshDatagrid queries all goods without a category filter; the Loaded handler
                // narrows this to the first node later.
                LoadCategory(false);
                RefreshDatagrid(false);

                // Runs once here; it only sets visibility and headers of columns by index and
                // doesn't depend on the loaded rows.
                SetVisibleGrdColumns();

                // Shows or collapses the add, import and export buttons from the current user's
                // rights.
                Permission();
            
            }
            catch (Exception ex)
            { MessageBox.Show(ex.Message); }
            finally
            { 
                // Cleared even when a load failed, so a later Loaded pass doesn't reload the tree
                // for this flag; the first Loaded pass takes the mblnFirstTimeLoad branch in any
                // case.
                MyClass.Var.NeedRefreshCategory_Goods = false; 
                MyClass.MysqlClass.CloseCnn(); 
            }
        }

        /// <summary>
        /// Reloads trvCategory and mDatasetCategory and passes blnNeedCloseCnn through to
        /// GoodsClass. The refresh flag is cleared only when loading returns without throwing,
        /// because an exception skips straight to the catch and leaves the flag set.
        /// </summary>
        private void LoadCategory(bool blnNeedCloseCnn=true)
        {
            try
            {
                GoodsClass.LoadGoodsCategoryFromDB(trvCategory, mDatasetCategory, blnNeedCloseCnn);
                MyClass.Var.NeedRefreshCategory_Goods = false;
            }
            catch (Exception ex)
            { MessageBox.Show(ex.Message); }
        }



        /// <summary>
        /// 通过依赖项层叠查找到指定ID的item
        /// </summary>
        private TreeViewItem FindTreeViewItem(TreeViewItem oContainer, string strID)
        {
            // Depth-first search: the container's own category_id is compared with strID, then
            // each child container is searched recursively. ContainerFromIndex returns null for
            // children whose containers WPF has not generated yet, such as those under a
            // never-expanded node, so those branches are skipped and their items can't be found.
            TreeViewItem resultContainer = null;
            try
            {
                 if (oContainer == null) return null;

                // Headers are expected to be DataRowView rows; a header of another type leaves drv
                // null, the indexer throws, and the catch shows the message and returns null.
                System.Data.DataRowView drv = oContainer.Header as System.Data.DataRowView;
                if (drv["category_id"].ToString().Equals(strID))
                {
                    return oContainer;
                }
                else
                {
                    // Walks the child containers rather than the data items, because selection is
                    // set on the TreeViewItem container.
                    for (int i = 0; i < oContainer.Items.Count; i++)
                    {
                        resultContainer = (TreeViewItem)oContainer.ItemContainerGenerator.ContainerFromIndex(i);
                        if (resultContainer != null)
                        {
                                TreeViewItem resultContainer1 = FindTreeViewItem(resultContainer, strID);
                                if (resultContainer1 != null)
                                {
                                    return resultContainer1;
                                }
                        }
                    }                    
                }           
            }
            catch (Exception ex) { MessageBox.Show(ex.Message); }

            // Reached when no descendant matched, or after an error was shown.
            return null;
        }

        private void SelectTreeViewByID(string strID)
        {
            try
            {
                // The search always starts at the first top-level item, so only its subtree is
                // searched. An empty tree throws on Items[0], and the catch reports it.
                TreeViewItem tvItemRoot = this.trvCategory.ItemContainerGenerator.ContainerFromItem(this.trvCategory.Items[0]) as TreeViewItem;

                TreeViewItem tvItem = FindTreeViewItem(tvItemRoot, strID);
                // Setting IsSelected raises trvCategory_Selected, which updates the selection
                // fields and reruns the goods search for that node.
                if (tvItem != null) { tvItem.IsSelected = true; }
            }
            catch (Exception ex) { MessageBox.Show(ex.Message); }
        }
        #region Initialize Ctrls

        private void InitCtrls()
        {
            try
            {
                // Fills the status filter. LoadGoodsFromDB reads its SelectedIndex: 1 keeps goods
                // with is_valid 1, 2 keeps is_valid 0, and any other index adds no status filter.
                MyClass.SysFunction.cboLoadGoodsStatus(cboStatus, 1);
            }
            catch (Exception ex)
            { MessageBox.Show(ex.Message); }
        }

        private void Permission()
        {
            try
            {
                #region  商品操作按钮
                // Each goods button is shown when the user is admin or has the matching right flag
                // set to 1, and is collapsed otherwise.
                if(MyClass.Var.gUser.IsAdmin == 1 || MyClass.Var.gUser.GoodsAdd == 1)
                { btnAddNewGoods.Visibility = Visibility.Visible; }
                else
                { btnAddNewGoods.Visibility = Visibility.Collapsed; }

                
                if (MyClass.Var.gUser.IsAdmin == 1 || MyClass.Var.gUser.GoodsImport == 1)
                { btnImportGoods.Visibility = Visibility.Visible; }
                else
                { btnImportGoods.Visibility = Visibility.Collapsed; }

                
                // No export handler exists for this button, so it stays hidden for everyone.
                if ( MyClass.Var.gUser.IsAdmin == 1 || MyClass.Var.gUser.GoodsExport == 1)
                { btnExportGoods.Visibility = Visibility.Collapsed; }
                else
                { btnExportGoods.Visibility = Visibility.Collapsed; }
                #endregion
            }
            catch (Exception ex)
            { MessageBox.Show(ex.Message); }
        }
        private void SetVisibleGrdColumns()
        {
            try
            {
                

                // Each switch below sets Visible or Collapsed explicitly, so the result doesn't
                // depend on the column's default visibility.
                if (MyClass.Var.gSysParas.EnabledBarcode)
                {
                    grd.Columns[GRID_INDEX_BARCODE].Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    grd.Columns[GRID_INDEX_BARCODE].Visibility = System.Windows.Visibility.Collapsed;                    
                }

                // Location values come from GoodsClass.GetGoodsLocation per visible row in
                // ShowGoodsForPaging; this only decides whether the column shows.
                if (MyClass.Var.gSysParas.EnabledGoodsLocation)
                {
                    grd.Columns[GRID_INDEX_GOODS_LOCATION].Visibility = System.Windows.Visibility.Visible;                   
                }
                else
                {
                    grd.Columns[GRID_INDEX_GOODS_LOCATION].Visibility = System.Windows.Visibility.Collapsed;                    
                }


                // The same view-cost rule hides these two columns for users without the right.
                // Column 31 is also gated on double units being enabled.
                if (MyClass.Var.gUser.IsAdmin == 1 || MyClass.Var.gUser.ViewCost == 1)
                {
                    grd.Columns[19].Visibility = System.Windows.Visibility.Visible;
                    if (MyClass.Var.gSysParas.EnabledDoubleUnits)
                    {
                        grd.Columns[31].Visibility = System.Windows.Visibility.Visible;
                    }
                    else
                    {
                        grd.Columns[31].Visibility = System.Windows.Visibility.Collapsed;
                    }
                }
                else
                {
                    // Without the view-cost right both columns are hidden, regardless of the
                    // double-units setting.
                    grd.Columns[19].Visibility = System.Windows.Visibility.Collapsed;
                    grd.Columns[31].Visibility = System.Windows.Visibility.Collapsed;
                }


                //自定义价格
                int intStartIndex = GRID_INDEX_DEFINE_PRICE1;
                // Columns 14 to 18 are the five small-unit custom prices, reached by stepping
                // intStartIndex one at a time. An enabled level also takes its header from the
                // configured name. For example, level 3 is column 16 here and column 28 in the
                // big-unit block.
                if (MyClass.Var.gSysParas.EnabledUDFPriceLevel1)
                {
                    grd.Columns[intStartIndex].Visibility = System.Windows.Visibility.Visible;
                    grd.Columns[intStartIndex].Header = MyClass.Var.gSysParas.UDFPriceLevelName1;
                }
                else
                { grd.Columns[intStartIndex].Visibility = System.Windows.Visibility.Collapsed; }

                intStartIndex++;
                // Same pattern for level 2 at column 15; the order of these blocks must follow the
                // column order.
                if (MyClass.Var.gSysParas.EnabledUDFPriceLevel2)
                {
                    grd.Columns[intStartIndex].Visibility = System.Windows.Visibility.Visible;
                    grd.Columns[intStartIndex].Header = MyClass.Var.gSysParas.UDFPriceLevelName2;
                }
                else
                { grd.Columns[intStartIndex].Visibility = System.Windows.Visibility.Collapsed; }

                intStartIndex++;
                if (MyClass.Var.gSysParas.EnabledUDFPriceLevel3)
                {
                    grd.Columns[intStartIndex].Visibility = System.Windows.Visibility.Visible;
                    grd.Columns[intStartIndex].Header = MyClass.Var.gSysParas.UDFPriceLevelName3;
                }
                else
                { grd.Columns[intStartIndex].Visibility = System.Windows.Visibility.Collapsed; }

                intStartIndex++;
                if (MyClass.Var.gSysParas.EnabledUDFPriceLevel4)
                {
                    grd.Columns[intStartIndex].Visibility = System.Windows.Visibility.Visible;
                    grd.Columns[intStartIndex].Header = MyClass.Var.gSysParas.UDFPriceLevelName4;
                }
                else
                { grd.Columns[intStartIndex].Visibility = System.Windows.Visibility.Collapsed; }

                intStartIndex++;
                if (MyClass.Var.gSysParas.EnabledUDFPriceLevel5)
                {
                    grd.Columns[intStartIndex].Visibility = System.Windows.Visibility.Visible;
                    grd.Columns[intStartIndex].Header = MyClass.Var.gSysParas.UDFPriceLevelName5;
                }
                else
                { grd.Columns[intStartIndex].Visibility = System.Windows.Visibility.Collapsed; }
                //自定义价格
               

                if (MyClass.Var.gSysParas.EnabledDoubleUnits)
                {
                    // With double units on, columns 21 to 25 are always shown. The five
                    // big-unit custom prices at 26 to 30 follow the same per-level switches as the
                    // small-unit ones.
                    int intDoubleUnitColumnStart = GRID_INDEX_BIG_UNIT_BEGIN;
                    // These five columns have no setting of their own beyond the double-units
                    // switch.
                    grd.Columns[intDoubleUnitColumnStart].Visibility = System.Windows.Visibility.Visible;
                    grd.Columns[intDoubleUnitColumnStart+1 ].Visibility = System.Windows.Visibility.Visible;
                    grd.Columns[intDoubleUnitColumnStart + 2].Visibility = System.Windows.Visibility.Visible;
                    grd.Columns[intDoubleUnitColumnStart + 3].Visibility = System.Windows.Visibility.Visible;
                    grd.Columns[intDoubleUnitColumnStart + 4].Visibility = System.Windows.Visibility.Visible;

                    //大单位自定义价格
                    intStartIndex = intDoubleUnitColumnStart+ 5;
                    // Big-unit price headers reuse the small-unit level names, so the two blocks
                    // show matching captions for the same level.
                    if (MyClass.Var.gSysParas.EnabledUDFPriceLevel1)
                    { 
                        grd.Columns[intStartIndex].Visibility = System.Windows.Visibility.Visible;
                        grd.Columns[intStartIndex].Header = MyClass.Var.gSysParas.UDFPriceLevelName1;
                    }
                    else
                    {
                        grd.Columns[intStartIndex].Visibility = System.Windows.Visibility.Collapsed;
                        grd.Columns[intStartIndex].Visibility = System.Windows.Visibility.Collapsed;
                    }

                    intStartIndex++;
                    if (MyClass.Var.gSysParas.EnabledUDFPriceLevel2)
                    {
                        grd.Columns[intStartIndex].Visibility = System.Windows.Visibility.Visible;
                        grd.Columns[intStartIndex].Header = MyClass.Var.gSysParas.UDFPriceLevelName2;
                    }
                    else
                    { grd.Columns[intStartIndex].Visibility = System.Windows.Visibility.Collapsed; }
    
                    intStartIndex++;
                    if (MyClass.Var.gSysParas.EnabledUDFPriceLevel3)
                    {
                        grd.Columns[intStartIndex].Visibility = System.Windows.Visibility.Visible;
                        grd.Columns[intStartIndex].Header = MyClass.Var.gSysParas.UDFPriceLevelName3;
                    }
                    else
                    { grd.Columns[intStartIndex].Visibility = System.Windows.Visibility.Collapsed; }

                    intStartIndex++;
                    if (MyClass.Var.gSysParas.EnabledUDFPriceLevel4)
                    {
                        grd.Columns[intStartIndex].Visibility = System.Windows.Visibility.Visible;
                        grd.Columns[intStartIndex].Header = MyClass.Var.gSysParas.UDFPriceLevelName4;
                    }
                    else
                    { grd.Columns[intStartIndex].Visibility = System.Windows.Visibility.Collapsed; }

                    intStartIndex++;
                    if (MyClass.Var.gSysParas.EnabledUDFPriceLevel5)
                    {
                        grd.Columns[intStartIndex].Visibility = System.Windows.Visibility.Visible;
                        grd.Columns[intStartIndex].Header = MyClass.Var.gSysParas.UDFPriceLevelName5;
                    }
                    else
                    { grd.Columns[intStartIndex].Visibility = System.Windows.Visibility.Collapsed; }
                }
                else
                {
                    int intDoubleUnitColumnStart = GRID_INDEX_BIG_UNIT_BEGIN;

                    // With double units off, every big-unit column from 21 through 30 is hidden,
                    // whatever the custom-price switches say.
                    grd.Columns[intDoubleUnitColumnStart].Visibility = System.Windows.Visibility.Collapsed;
                    grd.Columns[intDoubleUnitColumnStart + 1].Visibility = System.Windows.Visibility.Collapsed;
                    grd.Columns[intDoubleUnitColumnStart + 2].Visibility = System.Windows.Visibility.Collapsed;
                    grd.Columns[intDoubleUnitColumnStart + 3].Visibility = System.Windows.Visibility.Collapsed;
                    grd.Columns[intDoubleUnitColumnStart + 4].Visibility = System.Windows.Visibility.Collapsed;

                    //大单位自定义价格
                    intStartIndex = intDoubleUnitColumnStart+5;                 
                    grd.Columns[intStartIndex].Visibility = System.Windows.Visibility.Collapsed;
                    grd.Columns[intStartIndex].Visibility = System.Windows.Visibility.Collapsed;
                    intStartIndex++;                  
                    grd.Columns[intStartIndex].Visibility = System.Windows.Visibility.Collapsed; ;
                    intStartIndex++;                  
                    grd.Columns[intStartIndex].Visibility = System.Windows.Visibility.Collapsed;
                    intStartIndex++;                  
                    grd.Columns[intStartIndex].Visibility = System.Windows.Visibility.Collapsed;
                    intStartIndex++;                   
                    grd.Columns[intStartIndex].Visibility = System.Windows.Visibility.Collapsed;

                    // 21 + 10 is column 31, the column the view-cost rule shows only with double
                    // units on. Hiding it here keeps it collapsed for every user while double
                    // units are off.
                    grd.Columns[intDoubleUnitColumnStart + 10].Visibility = System.Windows.Visibility.Collapsed;
                }

                // Columns 32 to 36 are the five goods user-defined fields. Each one is shown only
                // when its switch is on, and then takes its caption from the matching GoodsUDFName
                // setting.
                if (MyClass.Var.gSysParas.EnabledGoodsUDF1)
                { 
                    grd.Columns[GRID_INDEX_UDF1].Visibility = System.Windows.Visibility.Visible;
                    grd.Columns[GRID_INDEX_UDF1].Header = MyClass.Var.gSysParas.GoodsUDFName1;
                }
                else
                { grd.Columns[GRID_INDEX_UDF1].Visibility = System.Windows.Visibility.Collapsed; }

                if (MyClass.Var.gSysParas.EnabledGoodsUDF2)
                {
                    grd.Columns[33].Visibility = System.Windows.Visibility.Visible;
                    grd.Columns[33].Header = MyClass.Var.gSysParas.GoodsUDFName2;
                }
                else
                {
                    grd.Columns[33].Visibility = System.Windows.Visibility.Collapsed;
                }

                if (MyClass.Var.gSysParas.EnabledGoodsUDF3)
                {
                    grd.Columns[34].Visibility = System.Windows.Visibility.Visible;
                    grd.Columns[34].Header = MyClass.Var.gSysParas.GoodsUDFName3;
                }
                else
                {
                    grd.Columns[34].Visibility = System.Windows.Visibility.Collapsed;
                }

                if (MyClass.Var.gSysParas.EnabledGoodsUDF4)
                {
                    grd.Columns[35].Visibility = System.Windows.Visibility.Visible;
                    grd.Columns[35].Header = MyClass.Var.gSysParas.GoodsUDFName4;
                }
                else
                {
                    grd.Columns[35].Visibility = System.Windows.Visibility.Collapsed;
                }

                if (MyClass.Var.gSysParas.EnabledGoodsUDF5)
                {
                    grd.Columns[36].Visibility = System.Windows.Visibility.Visible;
                    grd.Columns[36].Header = MyClass.Var.gSysParas.GoodsUDFName5;
                }
                else
                {
                    grd.Columns[36].Visibility = System.Windows.Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            { MessageBox.Show(ex.Message); }
        }
        #endregion

        #region Refresh Datagrid

        /// <summary>
        /// Full reload: reruns the query into mDataSetGoods, then draws page mintCurPageNo, which
        /// ShowGoodsForPaging clamps if the new result has fewer pages. Both callees catch their
        /// own errors, so NeedRefreshGoods_Goods is normally cleared even when loading failed,
        /// telling UserControl_Loaded that no reload is pending.
        /// </summary>
        public void RefreshDatagrid(bool blnNeedCloseCnn=true)
        {
            try
            {
                LoadGoodsFromDB(blnNeedCloseCnn);
               ShowGoodsForPaging(mintCurPageNo);
               MyClass.Var.NeedRefreshGoods_Goods = false;
            }
            catch (Exception ex)
            { MessageBox.Show(ex.Message); }
            finally
            {                
                // Resets any override cursor a caller set, including after an error.
                Mouse.OverrideCursor = null;
            }
        }
        

        #endregion
        #region Search
        private void btnSearchGoods_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A new search always starts at page 1; the paging buttons only re-slice the
                // cached result.
                mintCurPageNo = 1;
                RefreshDatagrid(true);
            }
            catch (Exception ex)
            { MessageBox.Show(ex.Message); }
        }

        private void LoadGoodsFromDB(bool blnNeedCloseCnn = true)
        {
            string strSQL;
            string strKeywords,strWhere=null;
            try
            {
                // When blnNeedCloseCnn is true, the shared connection is closed before and after
                // the query. The constructor passes false and closes the connection itself.
                if (blnNeedCloseCnn)
                { MyClass.MysqlClass.CloseCnn(); }


                // Clear removes the rows but keeps the table and its columns, so the Fill below
                // reuses the same table, which ShowGoodsForPaging reads as Tables[0].
                mDataSetGoods.Clear();

                // The query returns every matching goods row at once, and ShowGoodsForPaging
                // slices it into pages. stock_qty_small_unit, stock_qty_big_unit, goods_location,
                // has_right_edit and has_right_delete are placeholders filled later for each
                // visible row. The FORMAT columns are display strings rounded to the decimal
                // places set in gSysParas. new_unit_conversion_rate is null when double units are
                // off; otherwise it joins '1', the big unit name, '=', the formatted rate and the
                // small unit name with no separator, so a rate of 12 with 2 decimals reads 1, big
                // unit, =12.00, small unit.
                strSQL = "select goods.*,brand.brand_name, "
                + "DATE_FORMAT(goods.created_datetime,'%Y-%m-%d %H:%i:%s') as created_datetime_new,"
                + "goods_category.category_name,"
                + "customer_supplier.cs_name as supplier_name, "
                + "'' as stock_qty_small_unit,"
                + "0 as updated_qty_small_unit, "
                +"'' as stock_qty_big_unit,"
                +"'' as goods_location,"
                + "if (goods.is_valid=0,"+PblFunction.SngQuote(PblFunction.ReadTextFromLanguage("10060"))+
                ","+PblFunction.SngQuote(PblFunction.ReadTextFromLanguage("10059"))+")  as goods_status_note, "
                + "(CASE goods.is_valid  when 1 then 'Black'  else 'Red' end) as status_color, "
                +"goods_pic.small_pic as small_pic_new,"
                +"goods_pic.big_pic as big_pic_new,"
                +"if(enabled_double_units=0,1,0) as updated_qty_big_unit,"
                + "if(enabled_double_units=0,null,CONCAT_WS('','1',tblbig_unit.unit_name,'=',"
                +" FORMAT(unit_conversion_rate,"+ MyClass.Var.gSysParas.ConversationRateDecimalPlaces.ToString()+"),tblsmall_unit.unit_name)) as new_unit_conversion_rate,"

                + "production_place.name as place_name,"
                + "goods_grade.grade_name,"
                + "tblsmall_unit.unit_name as small_unit_name,"
                + "tblbig_unit.unit_name as big_unit_name,"
                + "purchase_price_big_unit,"
                + "retail_price_big_unit,"
                + "wholesale_price_big_unit, "
                + " FORMAT(retail_price,"+MyClass.Var.gSysParas.PriceDecimalPlaces+") as retail_price_new, "
                + " FORMAT(wholesale_price," + MyClass.Var.gSysParas.PriceDecimalPlaces + ") as wholesale_price_new, "
                + " FORMAT(purchase_price," + MyClass.Var.gSysParas.PriceDecimalPlaces + ") as purchase_price_new, "
                + " FORMAT(udf_price1," + MyClass.Var.gSysParas.PriceDecimalPlaces + ") as udf_price1_new, "
                + " FORMAT(udf_price2," + MyClass.Var.gSysParas.PriceDecimalPlaces + ") as udf_price2_new, "
                + " FORMAT(udf_price3," + MyClass.Var.gSysParas.PriceDecimalPlaces + ") as udf_price3_new, "
                + " FORMAT(udf_price4," + MyClass.Var.gSysParas.PriceDecimalPlaces + ") as udf_price4_new, "
                + " FORMAT(udf_price5," + MyClass.Var.gSysParas.PriceDecimalPlaces + ") as udf_price5_new, "
                + " FORMAT(retail_price_big_unit," + MyClass.Var.gSysParas.PriceDecimalPlaces + ") as retail_price_big_unit_new, "
                + " FORMAT(wholesale_price_big_unit," + MyClass.Var.gSysParas.PriceDecimalPlaces + ") as wholesale_price_big_unit_new, "
                + " FORMAT(purchase_price_big_unit," + MyClass.Var.gSysParas.PriceDecimalPlaces + ") as purchase_price_big_unit_new, "
                + " FORMAT(udf_price1_big_unit," + MyClass.Var.gSysParas.PriceDecimalPlaces + ") as udf_price1_big_unit_new, "
                + " FORMAT(udf_price2_big_unit," + MyClass.Var.gSysParas.PriceDecimalPlaces + ") as udf_price2_big_unit_new, "
                + " FORMAT(udf_price3_big_unit," + MyClass.Var.gSysParas.PriceDecimalPlaces + ") as udf_price3_big_unit_new, "
                + " FORMAT(udf_price4_big_unit," + MyClass.Var.gSysParas.PriceDecimalPlaces + ") as udf_price4_big_unit_new, "
                + " FORMAT(udf_price5_big_unit," + MyClass.Var.gSysParas.PriceDecimalPlaces + ") as udf_price5_big_unit_new, "
                + " FORMAT(initial_qty," + MyClass.Var.gSysParas.QtyDecimalPlaces + ") as initial_qty_new, "
                + " FORMAT(initial_unit_cost," + MyClass.Var.gSysParas.PriceDecimalPlaces + ") as initial_unit_cost_new, "
                + " FORMAT(initial_amount," + MyClass.Var.gSysParas.AmountDecimalPlaces + ") as initial_amount_new, "

                + " 0 as has_right_edit, 0 as has_right_delete "

                + " from goods "

                + " left join goods_category on goods.category_id=goods_category.category_id "
                + " left join brand on goods.brand_id=brand.brand_id "
                + " left join customer_supplier on goods.supplier_id=customer_supplier.row_id "

                + " left join unit as tblsmall_unit on goods.small_unit_id=tblsmall_unit.unit_id "
                + " left join unit as tblbig_unit on goods.big_unit_id=tblbig_unit.unit_id "
                + " left join production_place on goods.production_place_id=production_place.id "
                + " left join goods_grade on goods.grade_id=goods_grade.grade_id " 
                +" left join goods_pic on goods.goods_id=goods_pic.goods_id " 
                +" where goods.owner_id=" + MyClass.Var.gstrOwnerID;


            // Only the keyword text at load time counts; editing txtKeywords changes nothing until
            // the next search.
            strKeywords = txtKeywords.Text.Trim();
            if (strKeywords.Length>0)
            { 
                   // All the LIKE tests share one @keywords parameter, bound below as %keywords%,
                   // so the keyword tea matches a row where any of these columns contains tea
                   // anywhere.
                   strSQL += " and (goods.goods_name like @keywords"
                    + " or brand.brand_name like @keywords"
                    + " or goods.goods_code like @keywords"
                    + " or goods.barcode like @keywords"
                    + " or goods.model like @keywords"
                    + " or goods.remark like @keywords"
                    + " or goods.spec like @keywords"
                    + " or goods_category.category_name like @keywords"
                    + " or production_place.name like @keywords"
                    + " or goods_grade.grade_name like @keywords"
                    +" or customer_supplier.cs_name like @keywords"
                    + " or goods.other  like @keywords"
                    + " or goods.udf1 like @keywords"
                    + " or goods.udf2 like @keywords"
                    + " or goods.udf3 like @keywords"
                    + " or goods.udf4 like @keywords"
                    + " or goods.udf5 like @keywords)";
            }



                // Index 0 adds no status filter, so both valid and invalid goods load.
                if (cboStatus.SelectedIndex == 1)
                {
                    strSQL += " and goods.is_valid =1 ";
                }
                else if (cboStatus.SelectedIndex == 2)
                {
                    strSQL += " and goods.is_valid =0 ";
                }


                // Level 0 and the initial -1 add no category filter. For a deeper node,
                // GetAllCategoryID supplies the text placed after "in", which therefore has to be
                // a parenthesised list; an empty string leaves the query unfiltered.
                if (mstrCurCategoryID != null && mintCurLevelID > 0)
                {
                    strWhere = GoodsClass.GetAllCategoryID(mstrCurCategoryID, mintCurLevelID);
                    if (strWhere.Length > 0) { strSQL += " and goods.category_id in " + strWhere; }
                }                
              
                // Sorting by goods_code fixes the row order that paging and row numbering depend
                // on.
                strSQL += " order by goods.goods_code asc";


                MySqlCommand myCommand = new MySqlCommand(strSQL, MyClass.MysqlClass.Connection);
                // The parameter is added only when the SQL text contains @keywords, so the two
                // stay in step.
                if (strKeywords.Length > 0) { myCommand.Parameters.AddWithValue("@keywords", "%" + strKeywords + "%"); }
                MySqlDataAdapter myadapter = new MySqlDataAdapter(myCommand);
                // Fill writes into the GoodsForSearching table, the one later read as Tables[0].
                myadapter.Fill(mDataSetGoods, "GoodsForSearching");
            }
            catch (Exception ex)
            { MessageBox.Show(ex.Message); }
            finally
            { if (blnNeedCloseCnn) { MyClass.MysqlClass.CloseCnn(); } }
        }

        private void ShowGoodsForPaging(int intCurPageNo)
        {
            int intRows,intStartRow,intEndRow,intTotalRows,i;
            string strGoodsID;
            bool blnHasWarehouse;
            string strWarehouseID = null;
            MySqlDataReader myData = null;
            int intHasRightEdit = 0, intHasRightDelete = 0;
            try
            {
                // Closes the shared connection first, and again in finally, whatever the caller
                // passed, around the stock and location queries for each row below.
                MyClass.MysqlClass.CloseCnn();

                // Page size comes from the rows_of_show column of the selected item, or 10 when
                // nothing is selected. It is stored so grd_LoadingRow numbers rows with the same
                // size.
                if (cboRowsOfEachPage.SelectedItem == null) { intRows = 10; }
                else { intRows = int.Parse((cboRowsOfEachPage.SelectedItem as DataRowView)["rows_of_show"].ToString()); }
                mintRowsOfEachPage = intRows;

                intTotalRows = mDataSetGoods.Tables[0].Rows.Count;
                txtTotalRecords.Text = Convert.ToString(intTotalRows);

                // Ceiling division: 23 rows at 10 per page gives 23 / 10 = 2, plus one for the
                // remainder 3, so 3 pages. 20 rows give exactly 2, and 0 rows give 0.
                mintTotalPageNo = intTotalRows / intRows;
                if ((intTotalRows % intRows) > 0) { mintTotalPageNo++; }

                // The page number is clamped and stored back, so mintCurPageNo stays in range.
                if (intCurPageNo < 1) { intCurPageNo = 1; }
                else if (intCurPageNo > mintTotalPageNo) { intCurPageNo = mintTotalPageNo; }
                // With no rows the total is 0: a requested page 1 falls into the upper clamp and
                // becomes 0, while a requested page 0 is raised to 1. Either way the slice below
                // copies nothing.
                mintCurPageNo = intCurPageNo;

                // Shows current over total, for example 2 / 3.
                txtCurPageNo.Text = intCurPageNo.ToString() + " / " + mintTotalPageNo.ToString();

                // The buttons are Hidden rather than Collapsed, so the pager keeps its layout when
                // they disappear. One page or none hides all four buttons, the first page hides
                // only back navigation, and the last page hides only forward navigation.
                if (mintTotalPageNo <= 1)
                {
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
                else if ((intCurPageNo > 1) && (intCurPageNo < mintTotalPageNo))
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


                // Clone copies only the schema, so the page is a separate table. The stock,
                // location and rights values written into it below don't touch the cached rows.
                System.Data.DataTable myDt = new System.Data.DataTable();
                myDt = mDataSetGoods.Tables[0].Clone();


                // For page 3 at 10 rows per page, the start is 20 and the end is 29, cut to 22
                // when there are 23 rows. Page 0 gives a start of -10, reset to 0, and with no
                // rows the end is -1, so the loop doesn't run.
                intStartRow = intRows * (intCurPageNo - 1);
                if (intStartRow < 0) { intStartRow = 0; }

                intEndRow = intStartRow + intRows - 1;
                if (intEndRow > intTotalRows - 1) { intEndRow = intTotalRows - 1; }

                for (i = intStartRow; i <= intEndRow; i++)
                {
                    // ImportRow copies the row's values into the page table.
                    myDt.ImportRow(mDataSetGoods.Tables[0].Rows[i]);
                }

                //下面开始逐行添加当前库存
                if (cboWarehouse.SelectedValue == null)
                {
                    // No selected warehouse and a value of 0 both mean all warehouses: the stock
                    // is then queried without a warehouse id.
                    blnHasWarehouse = false;
                    strWarehouseID = null;
                }
                else if (int.Parse(cboWarehouse.SelectedValue.ToString()) == 0)
                {
                    blnHasWarehouse = false;
                    strWarehouseID = null;
                }
                else
                {
                    blnHasWarehouse = true;
                    strWarehouseID = cboWarehouse.SelectedValue.ToString();
                }

                // Stock and location are computed only for the rows on this page. Each row costs
                // one GetInventory call, a second for double-unit goods, and one GetGoodsLocation
                // call, so larger page sizes mean more queries per redraw.
                for (i = 0; i < myDt.Rows.Count; i++)
                {
                    strGoodsID = myDt.Rows[i]["goods_id"].ToString();

                    // The second argument differs between the two stock calls: true here fills the
                    // small-unit column, and false below fills the big-unit column.
                    myDt.Rows[i]["stock_qty_small_unit"] = GoodsClass.GetInventory(strGoodsID,true, false, blnHasWarehouse, strWarehouseID, false, null, null);

                    // The big-unit stock is filled only for goods with enabled_double_units 1;
                    // other rows keep the empty string from the query.
                    if (Int32.Parse(myDt.Rows[i]["enabled_double_units"].ToString()) == 1)
                    {
                        myDt.Rows[i]["stock_qty_big_unit"] = GoodsClass.GetInventory(strGoodsID, false, false, blnHasWarehouse, strWarehouseID, false, null, null);
                    }

                    myDt.Rows[i]["goods_location"] = GoodsClass.GetGoodsLocation(strGoodsID, strWarehouseID);

                    //操作权限
                    intHasRightEdit = 0;
                    intHasRightDelete = 0;

                    // The rights depend only on the current user, so every row on the page carries
                    // the same 0 or 1 pair; HasRightModify uses the same edit test.
                    if (MyClass.Var.gUser.IsAdmin == 1 || MyClass.Var.gUser.GoodsEdit == 1)
                    {
                        intHasRightEdit = 1;
                    }

                    if (MyClass.Var.gUser.IsAdmin == 1 || MyClass.Var.gUser.GoodsDelete == 1)
                    {
                        intHasRightDelete = 1;
                    }

                    myDt.Rows[i]["has_right_edit"] = intHasRightEdit;
                    myDt.Rows[i]["has_right_delete"] = intHasRightDelete;
                }


                // The grid shows the page table, not the cached DataSet, so edits to grid rows
                // don't reach mDataSetGoods.
                grd.ItemsSource = myDt.DefaultView;

                myDt.Dispose();
            }
            catch (Exception ex)
            { MessageBox.Show(ex.Message); }
            finally
            {
                if (myData != null)
                {
                    if (!myData.IsClosed)
                    {
                        myData.Close();
                        myData = null;
                    }
                }

                MyClass.MysqlClass.CloseCnn();
            }
        }

         /// <summary>
        /// 查找父级从Elem自身往上搜索
        /// </summary>
        private static DependencyObject VisualUpwardSearch<T>(DependencyObject source)
        {
            // Walks visual parents upward from source and returns the first element whose runtime
            // type equals T exactly, so derived types don't match. It returns null when the root
            // is passed without a match.
            while (source != null && source.GetType() != typeof(T))
                source = System.Windows.Media.VisualTreeHelper.GetParent(source);

            return source;
        }

        

        #endregion

        #region 不同事件处理的代码
        private void trvCategory_Selected(object sender, RoutedEventArgs e)
        {
            try
            {
                // Selected bubbles up from the TreeViewItem that was selected, so OriginalSource,
                // not sender, identifies the node.
                TreeViewItem tvi = e.OriginalSource as TreeViewItem;
                System.Data.DataRowView drv = (System.Data.DataRowView)tvi.Header;
                mstrSelectedCategoryName = drv["category_name"].ToString();
                txtSelectedItem.Text = mstrSelectedCategoryName;

                mstrSelectedIDLevelSysFlag = drv["id_level_issys"].ToString();
                // With id_level_issys "12-2-0", the category becomes 12 and the level 2. A level
                // that isn't numeric makes int.Parse throw, and the catch reports it before any
                // search runs.
                mstrCurCategoryID = PblFunction.SeparateStr(mstrSelectedIDLevelSysFlag, 0, '-');
                mintCurLevelID = int.Parse(PblFunction.SeparateStr(mstrSelectedIDLevelSysFlag, 1, '-'));


                //查找父节点
                TreeViewItem tviParent = PblFunction.GetParentTreeViewItem(tvi);
                // A top-level node has no parent item, so mstrParentIDLevelSysFlag becomes null.
                // mnuitemEditCategory_Click takes the parent id and level from this value.
                if (tviParent != null)
                {
                    System.Data.DataRowView drvP = tviParent.Header as DataRowView;
                    mstrParentIDLevelSysFlag = drvP["id_level_issys"].ToString();
                }
                else                
                {
                    mstrParentIDLevelSysFlag = null;
                }

                // Raising the click runs btnSearchGoods_Click, so picking a category resets to
                // page 1 and requeries with the new filter.
                btnSearchGoods.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
            catch (Exception ex)
            { MessageBox.Show(ex.Message); }
  
        }

        #region  编辑、删除、下一页
        private void imgEdit_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The image's Tag carries the goods id. It is passed to MainWindow.OpenTab with
                // message id 202, the same id the double-click uses for users with the edit right.
                Image c = (sender as System.Windows.Controls.Image);
                MainWindow mw = (MainWindow)Window.GetWindow(this);

                mw.OpenTab(sender, e, 202, -1, c.Tag.ToString());
            }
            catch (Exception ex)
            { MessageBox.Show(ex.Message); }
        }
        private void imgDelete_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            string strID, strCode;
            int i;
            Image c = (sender as System.Windows.Controls.Image);
            try
            {
                
                strID = c.Tag.ToString();

                // The goods code is read only for the confirmation text.
                strCode = MyClass.MysqlClass.GetOneFieldValue("select goods_code from goods where goods_id=" + strID);

                //Check whether it is used by order
                bool flag = MyClass.DeleteClass.GoodsIsUsed(strID);
                // Goods that DeleteClass.GoodsIsUsed reports as in use stop here with a message,
                // and nothing is deleted.
                if (flag)
                {
                    MessageBox.Show(PblFunction.ReadTextFromLanguage("30057"));
                    return;
                }

                // The deletion waits for OK in the confirmation box; Cancel leaves everything
                // unchanged.
                if (MessageBox.Show(MyClass.PblFunction.ReadTextFromLanguage("30020") + "\n" + MyClass.PblFunction.ReadTextFromLanguage("21500") + strCode, "", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    // On success the row is removed from the cache instead of requerying. Only the
                    // first row with this goods_id is removed.
                    if (MyClass.DeleteClass.DeleteGoods(true,strID))
                    {
                        for (i = 0; i < mDataSetGoods.Tables[0].Rows.Count; i++)
                        {
                            if (mDataSetGoods.Tables[0].Rows[i]["goods_id"].ToString().CompareTo(strID) == 0)
                            {
                                mDataSetGoods.Tables[0].Rows.RemoveAt(i);
                                break;
                            }
                        }

                        // The redraw re-clamps the page: deleting the only row on page 3 of 21
                        // rows leaves 20 rows, and page 2 is shown.
                        ShowGoodsForPaging(mintCurPageNo);
                        MessageBox.Show(PblFunction.ReadTextFromLanguage("30018"));
                    }
                }
            }
            catch (Exception ex)
            { MessageBox.Show(ex.Message); }
        }
        private void btnNextPage_Click(object sender, RoutedEventArgs e)
        {
            // On the last page this only syncs the number and doesn't redraw; otherwise it moves
            // forward one page and redraws from the cache.
            if (mintCurPageNo >= mintTotalPageNo)
            {
                mintCurPageNo = mintTotalPageNo;
            }
            else
            {
                mintCurPageNo++;
                ShowGoodsForPaging(mintCurPageNo);
            }
        }
        private void cboRowsOfEachPage_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Ignored until the first Loaded pass, so filling the combo box in the constructor
            // doesn't trigger paging.
            if (mblnFirstTimeLoad)
            { return; }

            if (mDataSetGoods != null)
            {
                 // A new page size re-slices the cached rows from page 1 without a new query.
                 mintCurPageNo = 1;
                ShowGoodsForPaging(mintCurPageNo);
            }
        }


        private void SelectFirstTreeViewItem()
        {
            try
            {
                // ContainerFromItem returns null when the first item's container hasn't been
                // generated, and then nothing is selected. When it exists, selecting it raises
                // trvCategory_Selected and a new search.
                TreeViewItem tvItem = this.trvCategory.ItemContainerGenerator.ContainerFromItem(this.trvCategory.Items[0]) as TreeViewItem;
                if (tvItem != null) { tvItem.IsSelected = true; }
            }
            catch (Exception ex) { MessageBox.Show(ex.Message + "SelectFirstTreeViewItem()"); }
        }

      

        #endregion
        #endregion

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Loaded can fire again each time the control re-enters the visual tree. The first
                // pass selects the first tree node, which reloads page 1 through
                // trvCategory_Selected. Later passes reload only when another screen set a
                // NeedRefresh flag. A category refresh also reselects the first node, which
                // requeries the goods, so the goods flag isn't checked in that case.
                if (mblnFirstTimeLoad==true)
                {
                    SelectFirstTreeViewItem();
                    // From here on, page-size and warehouse changes redraw the grid.
                    mblnFirstTimeLoad = false;
                }
                else if (MyClass.Var.NeedRefreshCategory_Goods)
                {
                    LoadCategory(true);
                    SelectFirstTreeViewItem();
                }
                else if (MyClass.Var.NeedRefreshGoods_Goods)
                {
                    RefreshDatagrid(true);
                }                
            }
            catch (Exception ex) { MessageBox.Show(ex.Message); }
        }

        private void btnFirstPage_Click(object sender, RoutedEventArgs e)
        {
            // Redraws page 1 from the cached rows without requerying.
            mintCurPageNo = 1;
            ShowGoodsForPaging(mintCurPageNo);
        }

        private void btnLastPage_Click(object sender, RoutedEventArgs e)
        {
            // With no rows mintTotalPageNo is 0; ShowGoodsForPaging raises the request to page 1
            // and shows an empty grid.
            mintCurPageNo = mintTotalPageNo;
            ShowGoodsForPaging(mintCurPageNo);
        }

        /// <summary>
        /// 这个跟sequence有关
        /// </summary>
        private void grd_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            // Row headers count across pages: the fifth row (index 4) on page 3 at 10 rows per
            // page is numbered 4 + 1 + 20 = 25. This relies on mintCurPageNo and
            // mintRowsOfEachPage having been set by ShowGoodsForPaging before the rows load.
            e.Row.Header = e.Row.GetIndex() + 1+(mintCurPageNo-1)*mintRowsOfEachPage; 
        }

        private void btnAddNewGoods_Click(object sender, RoutedEventArgs e)
        {
            // Forwards message id 201 to MainWindow.OpenTab through the local helper, with no
            // goods id.
            OpenTab(sender, e, 201);
        }

        private void txtKeywords_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter in the keyword box runs the same search as the button, starting from page 1.
            if (e.Key == Key.Enter) { btnSearchGoods.RaiseEvent(new RoutedEventArgs(Button.ClickEvent)); }
        }

        private void btnImportGoods_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Online-trial users whose trial has expired get a message, and no import window
                // opens.
                if (MyClass.Var.gblnIsUsingOnlineTrial)
                {
                    if (MyClass.Var.gblnHasExpired)
                    { 
                        MessageBox.Show(PblFunction.ReadTextFromLanguage("30058"));
                        return;
                    }
                }

                // The goods flag is cleared before the modal dialog, so only a change made inside
                // it causes the reload below; ShowDialog blocks until the window closes.
                MyClass.Var.NeedRefreshGoods_Goods = false;
                GoodsImportWindow myGoodsImportWindow = new GoodsImportWindow();
                MainWindow mw = (MainWindow)Window.GetWindow(this);

                myGoodsImportWindow.Owner = mw;
                myGoodsImportWindow.ShowDialog();

                // The category and goods reloads are checked separately. RefreshDatagrid keeps the
                // current page, which is clamped if the result shrank.
                if (MyClass.Var.NeedRefreshCategory_Goods)
                {
                    LoadCategory(true);
                }

                if (MyClass.Var.NeedRefreshGoods_Goods)
                {
                    RefreshDatagrid();
                }
            }
            catch (Exception ex)
            { MessageBox.Show(ex.Message); }
        }

        private void btnGoodsCategorySettings_Click(object sender, RoutedEventArgs e)
        {
            // Cleared first for the same reason as the import dialog: a flag that is set after
            // ShowDialog means the category window changed something.
            MyClass.Var.NeedRefreshCategory_Goods = false;
            CategoryWindow myCategoryWindow = new CategoryWindow();
            MainWindow mw = (MainWindow)Window.GetWindow(this);

            myCategoryWindow.Owner = mw;
            myCategoryWindow.ReceiveData(0);
            myCategoryWindow.ShowDialog();

            if (MyClass.Var.NeedRefreshCategory_Goods)
            {
                // Only the tree is reloaded here; the goods grid keeps its rows until the next
                // search or selection.
                LoadCategory(true);
            }
        }

        private void imgView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Image c = (sender as System.Windows.Controls.Image);
                MainWindow mw = (MainWindow)Window.GetWindow(this);

                // Opens message id 203 for the goods id in the image's Tag, the id the
                // double-click uses when the user lacks the edit right.
                mw.OpenTab(sender, e, 203, -1, c.Tag.ToString());
            }
            catch (Exception ex)
            { MessageBox.Show(ex.Message); }
        }

        private void imgInitialData_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Image c = (sender as System.Windows.Controls.Image);

                string strID = c.Tag.ToString();
                // Nothing opens for an empty id.
                if (strID == null || strID.Length <= 0) { return; }

                // As with import, the flag is cleared before the modal dialog and checked
                // afterwards to decide whether to requery.
                MyClass.Var.NeedRefreshGoods_Goods = false;
                GoodsInitialWindow myGoodsInitialWindow = new GoodsInitialWindow();
                MainWindow mw = (MainWindow)Window.GetWindow(this);

                myGoodsInitialWindow.Owner = mw;
                myGoodsInitialWindow.ReceiveData(strID);
                myGoodsInitialWindow.ShowDialog();

                if (MyClass.Var.NeedRefreshGoods_Goods)
                {
                    RefreshDatagrid();
                }
            }
            catch (Exception ex)
            { MessageBox.Show(ex.Message); }
        }

        private void imgPic_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
                System.Windows.Controls.Image s1 = (System.Windows.Controls.Image)sender;

                ShowBigPic myshow = new ShowBigPic();
                MainWindow mw = (MainWindow)Window.GetWindow(this);

                myshow.Owner = mw;
                // The Tag text is passed unchanged to the picture window, which is shown modally
                // over the main window.
                myshow.PassParameters(s1.Tag.ToString());
                myshow.ShowDialog();
        }

        private void imgViewGoodsLocation_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Image c = (sender as System.Windows.Controls.Image);

                string strID = c.Tag.ToString();
                if (strID == null || strID.Length <= 0) { return; }

                // This handler and btnGoodsLocation_Click follow the same flow: a location window
                // for the Tag id, and a requery only if the dialog set NeedRefreshGoods_Goods.
                MyClass.Var.NeedRefreshGoods_Goods = false;
                GoodsLocationWindow myGoodsLocationWindow = new GoodsLocationWindow();
                MainWindow mw = (MainWindow)Window.GetWindow(this);

                myGoodsLocationWindow.Owner = mw;
                myGoodsLocationWindow.ReceiveData(strID);
                myGoodsLocationWindow.ShowDialog();

                if (MyClass.Var.NeedRefreshGoods_Goods)
                {
                    RefreshDatagrid();
                }
            }
            catch (Exception ex)
            { MessageBox.Show(ex.Message); }
        }
        private bool HasRightModify(string strID, bool blnShowMsg = true)
        {
            // The result depends only on the current user's admin and goods-edit flags, the same
            // test ShowGoodsForPaging uses for has_right_edit; strID and blnShowMsg don't change
            // it.
            bool blnHasRight = false;

            try
            {
                if (MyClass.Var.gUser.IsAdmin == 1 || MyClass.Var.gUser.GoodsEdit == 1) //有admin用户不需要授权
                {
                    blnHasRight = true;
                }
                else
                {
                    blnHasRight = false;
                }
            }
            catch (Exception ex) { MessageBox.Show(ex.Message); }

            return blnHasRight;
        }

        private void grd_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // mstrGoodsID comes from grd_SelectionChanged; with no row selected, the
                // double-click does nothing.
                if (mstrGoodsID == null) { return; }
                MainWindow mw = (MainWindow)Window.GetWindow(this);

                // Users with the edit right get message 202 and others get 203, both with the
                // selected goods id; the second argument passed differs too, 2 or 3.
                if (HasRightModify(mstrGoodsID, false))
                {
                    mw.OpenTab(sender, e, 202, 2,mstrGoodsID);
                }
                else
                {
                    mw.OpenTab(sender, e, 203, 3,mstrGoodsID);
                }
            }
            catch (Exception ex)
            { MessageBox.Show(ex.Message); }
        }

        private void grd_MouseLeave(object sender, MouseEventArgs e)
        {
            // Closes the shared small tooltip when the pointer leaves the grid.
            MyClass.Var.SmallTooltip.IsOpen = false;
        }

        private void cboWarehouse_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            // Ignored until the first Loaded pass, like the page-size combo box.
            if (mblnFirstTimeLoad == true)
            { return; }

                // A warehouse change only affects the per-page stock and location, so the current
                // page is redrawn from the cache without a new query.
                ShowGoodsForPaging(mintCurPageNo); 
        }

        private void btnGoodsLocation_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Button c = (sender as System.Windows.Controls.Button);

                string strID = c.Tag.ToString();
                if (strID == null || strID.Length <= 0) { return; }

                // The flag is cleared before the dialog so that only a change made in the location
                // window triggers RefreshDatagrid.
                MyClass.Var.NeedRefreshGoods_Goods = false;
                GoodsLocationWindow myGoodsLocationWindow = new GoodsLocationWindow();
                MainWindow mw = (MainWindow)Window.GetWindow(this);

                myGoodsLocationWindow.Owner = mw;
                myGoodsLocationWindow.ReceiveData(strID);
                myGoodsLocationWindow.ShowDialog();

                if (MyClass.Var.NeedRefreshGoods_Goods)
                {
                    RefreshDatagrid();
                }
            }
            catch (Exception ex)
            { MessageBox.Show(ex.Message); }
        }

        private void imgEnabled_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Image c = (sender as System.Windows.Controls.Image);
                string strID = c.Tag.ToString();

                // The Tag holds the goods id. EnableGoods sets is_valid to 1 here and to 0 in the
                // disable handler below.
                EnableGoods(strID, 1);
            }
            catch (Exception ex) { MessageBox.Show(ex.Message); }
        }

        private void imgDisabled_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Image c = (sender as System.Windows.Controls.Image);
                string strID = c.Tag.ToString();

                EnableGoods(strID, 0);
            }
            catch (Exception ex){MessageBox.Show(ex.Message);}
        }

        private void EnableGoods(string strGoodsID,int intIsEnable)
        {
            try
            {
                // Any non-negative result from ExecuteSQL counts as success, including 0 rows
                // changed; the cached rows are then patched instead of requeried.
                if (MyClass.MysqlClass.ExecuteSQL("update goods set is_valid=" + intIsEnable.ToString() + " where goods_id=" + strGoodsID) >= 0)
                {
                    for (int i = 0; i < mDataSetGoods.Tables[0].Rows.Count; i++)
                    {
                        if (mDataSetGoods.Tables[0].Rows[i]["goods_id"].ToString().Equals(strGoodsID))
                        {
                            //如果是全部的状态，就不要删除记录
                            if (cboStatus.SelectedIndex == 0)              
                            {
                                // With no status filter the row stays, and its is_valid, note text
                                // and color are set the way the query derives them: 1 gives text
                                // key 10059 and Black, 0 gives 10060 and Red.
                                mDataSetGoods.Tables[0].Rows[i]["is_valid"] = intIsEnable.ToString();

                                string strNote, strColor;
                                if (intIsEnable == 1) 
                                {
                                    strNote = PblFunction.ReadTextFromLanguage("10059");
                                    strColor = "Black";
                                }
                                else 
                                {
                                    strNote = PblFunction.ReadTextFromLanguage("10060");
                                    strColor = "Red";
                                }

                                mDataSetGoods.Tables[0].Rows[i]["goods_status_note"] = strNote;
                                mDataSetGoods.Tables[0].Rows[i]["status_color"]=strColor;
                            }
                            else if(cboStatus.SelectedIndex==1)//只显示有效的
                            { 
                                // Under a status filter the row is removed only when its new state
                                // no longer matches: disabling under the valid-only filter, or
                                // enabling under the invalid-only filter.
                                if(intIsEnable==0)
                                { mDataSetGoods.Tables[0].Rows.RemoveAt(i); }
                            }
                            else//只显示无效的
                            {
                                if(intIsEnable==1)
                                { mDataSetGoods.Tables[0].Rows.RemoveAt(i); }
                            }
                            
                            // The redraw runs only when the goods id was found in the cache, and
                            // it re-clamps the page if a removal emptied the last one.
                            ShowGoodsForPaging(mintCurPageNo);

                            break;
                        }
                    } 


                }
            }
            catch (Exception ex){MessageBox.Show(ex.Message);}
        }

        private void cboStatus_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Unlike the search button, this reloads with the current page number, which
            // ShowGoodsForPaging clamps to the new page count.
            RefreshDatagrid();
        }

        private void imgAddCategory_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void imgDeleteCategory_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

        }

        private void imgEditCategory_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

        }

        private void mnuitemAddCategory_Click(object sender, RoutedEventArgs e)
        {
            //不能选择全部商品作为父节点
            try
            {
                // With nothing selected yet, selecting the first node runs trvCategory_Selected
                // and fills mstrSelectedIDLevelSysFlag before it is split below.
                if (mstrSelectedIDLevelSysFlag == null)
                {
                    SelectFirstTreeViewItem();
                }

                string strPID = PblFunction.SeparateStr(mstrSelectedIDLevelSysFlag, 0, '-');
                string strLevel = PblFunction.SeparateStr(mstrSelectedIDLevelSysFlag, 1, '-');
                // A node with system flag 1 at level 1 can't be a parent, and nodes at level 4 or
                // deeper can't take children. For example, "7-4-0" is refused by the second test,
                // while "7-3-0" opens the dialog.
                if (int.Parse(PblFunction.SeparateStr(mstrSelectedIDLevelSysFlag, 2, '-')) == 1 && int.Parse(strLevel) == 1)
                {
                    MessageBox.Show(PblFunction.ReadTextFromLanguage("30059"));// "[ALL]can't be parent category !");
                    return;
                }
                if (int.Parse(strLevel) >= 4)
                {
                    MessageBox.Show(PblFunction.ReadTextFromLanguage("30047"));// "Sorry, but category can't be added  !");
                    return;
                }

                CategoryEditWindow myCategoryEditWindow = new CategoryEditWindow();
                // Mode 1 is given the parent id, name and level, with the last two arguments null.
                myCategoryEditWindow.PassParameters(1, strPID,
                    mstrSelectedCategoryName, strLevel, null, null);
                myCategoryEditWindow.Owner = (MainWindow)Window.GetWindow(this);
                myCategoryEditWindow.ShowDialog();

                //刷新一下栏目
                if (MyClass.Var.NeedRefreshCategory_Goods)
                {
                    LoadCategory(true);
                    // After the tree reloads, the parent node is reselected by id, which reruns
                    // the goods search for it; FindTreeViewItem reaches only generated containers.
                    SelectTreeViewByID(strPID);
                }
            }
            catch (Exception ex)
            { MessageBox.Show(ex.Message); }
        }

        private void mnuitemEditCategory_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // With no node selected, nothing happens.
                if (mstrSelectedIDLevelSysFlag == null) { return; }

                string strID = PblFunction.SeparateStr(mstrSelectedIDLevelSysFlag, 0, '-');
                string strLevel = PblFunction.SeparateStr(mstrSelectedIDLevelSysFlag, 1, '-');
                string strIsSys=PblFunction.SeparateStr(mstrSelectedIDLevelSysFlag,2,'-');

                // Level 0 nodes and nodes with system flag 1 can't be edited and stop with a
                // message.
                if (int.Parse(strLevel) == 0)
                {
                    MessageBox.Show(PblFunction.ReadTextFromLanguage("30036"));// "[ALL]can't be edited!");
                    return;
                }

                if (int.Parse(strIsSys) == 1)
                {
                    MessageBox.Show(PblFunction.ReadTextFromLanguage("30045"));// "The leaf node is repealed.");
                    return;
                }

                // The parent id and level come from mstrParentIDLevelSysFlag, stored when the node
                // was selected.
                string strParentID = PblFunction.SeparateStr(mstrParentIDLevelSysFlag, 0, '-');
                string strParentLevel = PblFunction.SeparateStr(mstrParentIDLevelSysFlag, 1, '-');
                //strCID,strWhere,strName,strLevel,strEditID,strEditName
                CategoryEditWindow myCategoryEditWindow = new CategoryEditWindow();
                myCategoryEditWindow.PassParameters(2,strParentID, null, strParentLevel,strID, mstrSelectedCategoryName);
                myCategoryEditWindow.Owner = (MainWindow)Window.GetWindow(this);
                myCategoryEditWindow.ShowDialog();

                if (MyClass.Var.NeedRefreshCategory_Goods)
                {
                    LoadCategory(true);
                    // Reselects the edited node, not its parent, after the tree reloads.
                    SelectTreeViewByID(strID);
                }
            }
            catch (Exception ex)
            { MessageBox.Show(ex.Message); }
        }

        private void btnAddCategory_Click(object sender, RoutedEventArgs e)
        {
            // The toolbar button reuses the context-menu handler by raising its Click event.
            mnuitemAddCategory.RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));
        }

        private void mnuitemDeleteCategory_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (mstrSelectedIDLevelSysFlag == null) { return; }

                string strID = PblFunction.SeparateStr(mstrSelectedIDLevelSysFlag, 0, '-');
                string strLevelID = PblFunction.SeparateStr(mstrSelectedIDLevelSysFlag, 1, '-');
                string strIsSys = PblFunction.SeparateStr(mstrSelectedIDLevelSysFlag, 2, '-');
                int intLevelID = int.Parse(strLevelID);

                // Level 0 and system-flag categories are refused before any query runs.
                if (intLevelID == 0)
                {
                    MessageBox.Show(PblFunction.ReadTextFromLanguage("30037"));// "[ALL]can't be deleted!");
                    return;
                }

                if (int.Parse(strIsSys) == 1)
                {
                    MessageBox.Show(PblFunction.ReadTextFromLanguage("30046"));// "repealed category can't be deleted.");
                    return;
                }

                MyClass.MysqlClass.CloseCnn();

                // GetAllCategoryID builds the id list for this category at its level, the same
                // helper the goods filter uses. Deletion is refused if any goods row has a
                // category in that list.
                string strAllCategoryID = GoodsClass.GetAllCategoryID(strID,intLevelID);

                if (MyClass.MysqlClass.ExistedData("select * from goods where category_id in " + strAllCategoryID + " limit 0,1"))
                {
                    MessageBox.Show(PblFunction.ReadTextFromLanguage("30060"));// "There is at least one item data under this category!");
                    return;
                }
                // The delete uses the same list, so every category in it is removed in one
                // statement.
                string strSQL = "delete from  goods_category where category_id in " + strAllCategoryID;

                if (MessageBox.Show(MyClass.PblFunction.ReadTextFromLanguage("30020")+"\n"
                    +mstrSelectedCategoryName, "", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {

                    // Only a positive row count counts as success. The tree is then reloaded and
                    // the first node selected, which requeries the goods; the category flag is
                    // cleared because this handler has already reloaded the tree.
                    if (MyClass.MysqlClass.ExecuteSQL(strSQL) > 0)
                    {
                        MyClass.Var.NeedRefreshCategory_Goods = false;
                        MessageBox.Show(PblFunction.ReadTextFromLanguage("30018"));
                        LoadCategory(true);
                        SelectFirstTreeViewItem();
                    }
                }
            }
            catch (Exception ex)
            { MessageBox.Show(ex.Message); 
            }
            finally
            { MyClass.MysqlClass.CloseCnn(); }
        }

        private void mnuitemCopyCell_Click(object sender, RoutedEventArgs e)
        {
            //实际上就是将文字复制到剪贴板里面
            try
            {
                // Marks the click handled so the routed Click doesn't reach outer handlers.
                e.Handled = true;
                MyClass.Var.SmallTooltip.IsOpen = false;


                // Copies the text of the current cell, not of the selected row.
                DataGridCellInfo cell = grd.CurrentCell;
                if (cell.Column != null)
                {
                    cell.Column.GetCellContent(cell.Item);

                    //第1、2列是按钮和选择框
                    if (cell.Column.DisplayIndex > 1 && cell.Column.DisplayIndex != 30 && cell.Column.DisplayIndex != 3)
                    {
                        // Only cells whose display position is above 1 and isn't 3 or 30 are
                        // copied, and only when their content is a TextBlock with text. These are
                        // display positions, so reordering columns changes which columns are
                        // skipped.
                        if (cell.Column.GetCellContent(cell.Item) == null) return;
                        string strShow = (cell.Column.GetCellContent(cell.Item) as TextBlock).Text;
                        if (strShow.Length > 0)
                        {

                            // Copying and showing the tooltip are left to
                            // SysFunction.CopyAndShowTooltip; grd_MouseLeave and
                            // grd_SelectionChanged close the shared tooltip again.
                            SysFunction.CopyAndShowTooltip(strShow);
                        }



                    }
                }
            }
            catch(Exception ex)
            { MessageBox.Show(ex.Message); }
        }

        /// <summary>
        /// 所有选择功能捕获到该事件后，将提示关闭
        /// </summary>
        private void grd_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                MyClass.Var.SmallTooltip.IsOpen = false;

                if (grd.SelectedItem != null)
                {
                    DataRowView drv = (DataRowView)grd.SelectedItem;
                    // The goods_id kept here is the one grd_MouseDoubleClick opens; it is cleared
                    // when the selection empties.
                    mstrGoodsID = drv.Row["goods_id"].ToString();
                }
                else
                {
                    mstrGoodsID = null;
                }
            }
            catch (Exception ex)
            { MessageBox.Show(ex.Message); }
        }

        private void chkSelect_Checked(object sender, RoutedEventArgs e)
        {
        }

        private void chkSelect_Unchecked(object sender, RoutedEventArgs e)
        {
        }
        #region  下一页 调用按钮事件
       

        private void btnPrevPage_Click(object sender, RoutedEventArgs e)
        {
            // Going back redraws from the cached rows. On page 1 nothing happens, and a page
            // number below 1 is only corrected to 1 without a redraw.
            if (mintCurPageNo > 1)
            {
                mintCurPageNo--;
                ShowGoodsForPaging(mintCurPageNo);
            }
            else if (mintCurPageNo < 1) { mintCurPageNo = 1; }
        }
        #endregion




        /// <summary>
        /// 单击这些菜单按钮时，打开标签项
        /// </summary>
        private void OpenTab(object sender, RoutedEventArgs e, int intMsgID)
        {
            // Overload that passes only the message id, used by buttons that have no goods id to
            // open.
            MainWindow mw = (MainWindow)Window.GetWindow(this);
            mw.OpenTab(sender, e, intMsgID);
        }

    }
}
