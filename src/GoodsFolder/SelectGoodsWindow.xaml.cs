/*
 * A WPF window that searches goods in a MySQL database, pages through the results and hands chosen
 * goods to the screen that opened it. ReceiveData stores the caller and an operation code, then
 * raises the search button's Click. That handler runs RefreshDatagrid, which loads the whole
 * matching set into mDataSetGoods, sets the big-unit columns and calls ShowGoodsForPaging.
 * ShowGoodsForPaging copies one page into a new table, looks up stock for those rows and binds it
 * to the grid. Category, brand and Enter-key handlers reuse the same search path, and AddGoods
 * routes picked goods to the caller by operation code.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using MaterialDesignThemes.Wpf;
using MySql.Data.MySqlClient;
using seltalor.MyClass;

namespace seltalor.GoodsFolder
{
    public partial class SelectGoodsWindow : Window
    {
        /// <summary>
        /// Page count from the last ShowGoodsForPaging run; the next and last page buttons use it
        /// as the upper bound.
        /// </summary>
        private int mintTotalPageNo;
        /// <summary>
        /// Category ID taken from the tree selection; it stays null until a category is picked, and
        /// then no category filter is applied.
        /// </summary>
        private string mstrCurCategoryID;
        /// <summary>
        /// Category ID set built for the last search, or null when that search had no category
        /// filter.
        /// </summary>
        private string mstrAllCategoryID;
        /// <summary>
        /// Operation code passed to ReceiveData; it picks the caller's type in AddGoods and
        /// btnAddSearchResult_Click, and decides whether the add-all button is shown.
        /// </summary>
        private int mintCurOPObject;
        /// <summary>
        /// The control that opened this window and receives added goods; it is set to null on
        /// closing.
        /// </summary>
        private UserControl moFromUC;
        /// <summary>
        /// True from construction until Window_Loaded, so warehouse combo changes made while the
        /// controls are filled do not redraw the grid.
        /// </summary>
        private bool mblnFirstTimeLoad;
        /// <summary>
        /// Holds the full, unpaged search result in table 0; each page is copied out of it, and
        /// stock values are written back into it.
        /// </summary>
        private DataSet mDataSetGoods = new DataSet();
        private DataSet mDataSetCategory = new DataSet();
        /// <summary>
        /// Current page, 1-based; ShowGoodsForPaging clamps it to the valid range.
        /// </summary>
        private int mintCurPageNo = 1;
        /// <summary>
        /// Page size used for the last draw; grd_LoadingRow needs it to number rows across pages.
        /// </summary>
        private int mintRowsOfEachPage = 10;
        /// <summary>
        /// Level of the selected category; -1 means none, and the category filter is applied only
        /// when the level is above zero.
        /// </summary>
        private int mintCurLevelID = -1;
        /// <summary>
        /// ID and code of the grid's selected row, kept by grd_SelectionChanged for the
        /// double-click handler; both are null when nothing is selected.
        /// </summary>
        private string mstrGoodsID;
        private string mstrGoodsCode;
        /// <summary>
        /// Column positions in grd; they must match the column order defined in the XAML.
        /// </summary>
        private const int GRID_INDEX_BARCODE=3;

        /// <summary>
        /// The three big-unit columns are always hidden or shown together by SetVisibleForBigUnit.
        /// </summary>
        private const int GRID_INDEX_BIG_UNIT = 10;
        private const int GRID_INDEX_INVENTORY_OF_BIG_UNIT = 11;
        private const int GRID_INDEX_CONVERATION_RATE = 12;

        /// <summary>
        /// First of five consecutive user-defined property columns; SetVisible steps from here
        /// through the next four indexes.
        /// </summary>
        private const int GRID_INDEX_CUSTOM_GOODS_PROPERTY = 13;
        /// <summary>
        /// The steps run in this order so that mblnFirstTimeLoad is set before InitCtrls fills the
        /// warehouse combo. Any exception is shown in a message box, and the window is still
        /// created.
        /// </summary>
        public SelectGoodsWindow()
        {
            try
            {
                InitializeComponent();
                InitVar();
                InitCtrls();
                SetVisible();
                GoodsClass.LoadGoodsCategoryFromDB(trvCategory, mDataSetCategory, true);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Applies system settings to the grid columns: barcode visibility, then each of the five
        /// user-defined columns in turn.
        /// </summary>
        private void SetVisible()
        {
            try
            {
                if (Var.gSysParas.EnabledBarcode)
                {
                    grd.Columns[GRID_INDEX_BARCODE].Visibility = Visibility.Visible;
                }
                else
                {
                    grd.Columns[GRID_INDEX_BARCODE].Visibility = Visibility.Hidden;
                }

                // intNo starts at the first user-defined column and is incremented before each of
                // the next four checks, covering indexes 13 to 17.
                int intNo = GRID_INDEX_CUSTOM_GOODS_PROPERTY;
                if(Var.gSysParas.EnabledGoodsUDF1)
                {
                    grd.Columns[intNo].Visibility = Visibility.Visible;
                    // The header is replaced with the configured name only when the column is
                    // enabled.
                    grd.Columns[intNo].Header=Var.gSysParas.GoodsUDFName1;
                }
                else
                {
                    grd.Columns[intNo].Visibility = Visibility.Hidden;
                }
                

                intNo++;
                if(Var.gSysParas.EnabledGoodsUDF2)
                {
                    grd.Columns[intNo].Visibility = Visibility.Visible;
                    grd.Columns[intNo].Header = Var.gSysParas.GoodsUDFName2;
                }
                else
                {
                    grd.Columns[intNo].Visibility = Visibility.Hidden;
                }
                

                intNo++;
                if(Var.gSysParas.EnabledGoodsUDF3)
                {
                    grd.Columns[intNo].Visibility = Visibility.Visible;
                    grd.Columns[intNo].Header = Var.gSysParas.GoodsUDFName3;
                }
                else
                {
                    grd.Columns[intNo].Visibility = Visibility.Hidden;
                }
                

                intNo++;
                if(Var.gSysParas.EnabledGoodsUDF4)
                {
                    grd.Columns[intNo].Visibility = Visibility.Visible;
                    grd.Columns[intNo].Header = Var.gSysParas.GoodsUDFName4;
                }
                else
                {
                    grd.Columns[intNo].Visibility = Visibility.Hidden;
                }
                

                intNo++;
                if(Var.gSysParas.EnabledGoodsUDF5)
                {
                    grd.Columns[intNo].Visibility = Visibility.Visible;
                    grd.Columns[intNo].Header = Var.gSysParas.GoodsUDFName5;
                }
                else
                {
                    grd.Columns[intNo].Visibility = Visibility.Hidden;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void InitVar()
        {
            mblnFirstTimeLoad = true;
        }

        /// <summary>
        /// The window is sized to 80% of the primary screen width; a 1920-pixel screen gives a
        /// width of 1536.
        /// </summary>
        private void InitCtrls()
        {
            try
            {
                double dblScreenWidth;

                dblScreenWidth = SystemParameters.PrimaryScreenWidth;
                Width = dblScreenWidth * 0.8;

                LoadRowsOfEachPageFromDB();

                // The warehouse combo includes an "All" entry, which ShowGoodsForPaging treats as
                // no warehouse filter.
                WarehouseClass.cboLoadWarehouseWithTextAll(cboWarehouse);

                SysFunction.cboLoadBrand(cboBrand);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }


        /// <summary>
        /// Reloads the full result, sets the big-unit columns, then redraws the current page. The
        /// finally block clears any wait cursor set by a caller.
        /// </summary>
        public void RefreshDatagrid()
        {
            try
            {
                LoadGoodsFromDB();
                SetVisibleForBigUnit();
                ShowGoodsForPaging(mintCurPageNo);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }


        /// <summary>
        /// This is the single search entry point; the category, brand, keyword and ReceiveData
        /// paths raise its Click event instead of calling the load methods directly.
        /// </summary>
        private void btnSearchGoods_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            // The button stays disabled while the search runs and is always re-enabled in the
            // finally block.
            btn.IsEnabled = false;

            try
            {
                // A new search always starts on page 1.
                mintCurPageNo = 1;
                RefreshDatagrid();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                btn.IsEnabled = true;
                Mouse.OverrideCursor = null;
            }
        }


        /// <summary>
        /// Builds and runs one query for every valid goods row of the current owner that matches
        /// the keyword, category and brand filters. The rows go into mDataSetGoods, which is
        /// cleared first, so a failed query leaves it empty.
        /// </summary>
        private void LoadGoodsFromDB()
        {
            string strSql, strKeywords;
            string strCategoryIDSet = null;
            try
            {

                MysqlClass.CloseCnn();
                mDataSetGoods.Clear();

                // The stock columns start as empty placeholders that ShowGoodsForPaging fills per
                // page. For double-unit goods, new_unit_conversion_rate reads "1", the big unit
                // name, "=", the rate and the small unit name; with two decimal places a rate of
                // 12 shows as 12.00. Single-unit goods get null there and 1 in
                // updated_qty_big_unit.
                strSql = "select goods.*,brand.brand_name,CONCAT_WS('|', goods.goods_id, goods.goods_code) as goods_id_and_code " +
                        " ,goods_category.category_name,goods_pic.small_pic" +

                        ",tblsmall_unit.unit_name as small_unit_name,tblbig_unit.unit_name as big_unit_name" + 


                        " , '' as stock_qty_small_unit"+
                        " ,0 as updated_qty_small_unit" +

                        " , '' as stock_qty_big_unit" +
                        ", if(enabled_double_units=0,1,0) as updated_qty_big_unit" +
                        ", if(enabled_double_units=0,null,CONCAT_WS('','1',tblbig_unit.unit_name,'=',FORMAT(unit_conversion_rate," +
                        Var.gSysParas.ConversationRateDecimalPlaces.ToString() +
                        ")" +


                        ",tblsmall_unit.unit_name)) as new_unit_conversion_rate" +

                        " ,production_place.name as place_name,goods_grade.grade_name" +

                        ",tblsmall_unit.unit_name as small_unit_name,tblbig_unit.unit_name as big_unit_name" + 
                        ",purchase_price_big_unit,\tretail_price_big_unit,wholesale_price_big_unit" +

                        " from goods " +

                        " left join goods_category on goods.category_id=goods_category.category_id " +
                        " left join brand on goods.brand_id=brand.brand_id " +
                        " left join unit as tblsmall_unit on goods.small_unit_id=tblsmall_unit.unit_id " +
                        " left join unit as tblbig_unit on goods.big_unit_id=tblbig_unit.unit_id " +
                        " left join production_place on goods.production_place_id=production_place.id " +
                        " left join goods_grade on goods.grade_id=goods_grade.grade_id " +
                        " left join goods_pic on goods_pic.goods_id=goods.goods_id " +
                        
                        " where goods.owner_id=@owner_id" +
                        " and goods.is_valid=1 ";

                // The trimmed text is matched as a contains pattern against the goods text fields,
                // the brand name, the five user-defined fields and the category name.
                strKeywords = txtKeywords.Text.Trim();
                if (strKeywords.Length > 0)
                {
                    strSql = strSql + " and (goods.goods_name like @keywords" +
                            " or brand.brand_name like @keywords" +
                            " or goods.goods_code like @keywords" +
                            " or goods.barcode like @keywords" +
                           " or goods.model like @keywords" +
                           " or goods.remark like @keywords" +
                           " or goods.spec like @keywords" +
                           " or goods.udf1 like @keywords" +
                            " or goods.udf2 like @keywords" +
                            " or goods.udf3 like @keywords" +
                            " or goods.udf4 like @keywords" +
                            " or goods.udf5 like @keywords" +
                            " or goods_category.category_name like @keywords" +

                           ")";
                }

                // Reset on every search, so an old category set never carries over.
                mstrAllCategoryID = null;
                if (mstrCurCategoryID != null && mintCurLevelID>0)
                {
                    // The returned set is appended directly after "in", so it must already be a
                    // parenthesised list; an empty result adds no filter.
                    strCategoryIDSet = GoodsClass.GetAllCategoryID(mstrCurCategoryID, mintCurLevelID);
                    mstrAllCategoryID = strCategoryIDSet;
                    if (strCategoryIDSet.Length > 0)
                    {
                        strSql = strSql + " and goods.category_id in " + strCategoryIDSet;
                    }
                }

                // This check is repeated when the parameter is added below; the two must stay the
                // same, or the query and its parameters will not match.
                if (cboBrand.SelectedValue != null && cboBrand.SelectedValue.ToString().Length > 0)
                {
                    strSql = strSql + " and goods.brand_id=@brand_id";
                }


                // Sorting by goods code keeps the row order, and so the page contents, stable
                // between searches.
                strSql = strSql + " order by goods.goods_code asc " ;
                MySqlCommand cmd = new MySqlCommand(strSql, MysqlClass.Connection);
                cmd.Parameters.AddWithValue("@owner_id", Var.gstrOwnerID);
                if (strKeywords.Length > 0)
                {
                    cmd.Parameters.AddWithValue("@keywords", "%" + strKeywords + "%");
                }
                if (cboBrand.SelectedValue != null && cboBrand.SelectedValue.ToString().Length > 0)
                {
                    cmd.Parameters.AddWithValue("@brand_id", cboBrand.SelectedValue.ToString());
                }
                MySqlDataAdapter adapter = new MySqlDataAdapter(cmd);

                // The table name only labels the table; ShowGoodsForPaging reads it as Tables[0].
                adapter.Fill(mDataSetGoods, "GoodsForSearching");
                
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // The shared connection is closed before and after the query.
                MysqlClass.CloseCnn();
            }
        }


        /// <summary>
        /// Hides the three big-unit columns, then shows them again only when double units are
        /// enabled in the settings and at least one goods row of this owner uses them. The check
        /// covers all of the owner's goods, not just the search result.
        /// </summary>
        private void SetVisibleForBigUnit()
        {
            try
            {
                grd.Columns[SelectGoodsWindow.GRID_INDEX_BIG_UNIT].Visibility = Visibility.Hidden;
                grd.Columns[SelectGoodsWindow.GRID_INDEX_INVENTORY_OF_BIG_UNIT].Visibility = Visibility.Hidden;
                grd.Columns[SelectGoodsWindow.GRID_INDEX_CONVERATION_RATE].Visibility = Visibility.Hidden;

                if (Var.gSysParas.EnabledDoubleUnits==true)
                {
                    if (MysqlClass.GetOneFieldValue("select goods_id from goods where enabled_double_units=1 " +
                        " and owner_id=" + Var.gstrOwnerID + " limit 0,1 ") != null)
                    {
                        grd.Columns[SelectGoodsWindow.GRID_INDEX_BIG_UNIT].Visibility = Visibility.Visible;
                        grd.Columns[SelectGoodsWindow.GRID_INDEX_INVENTORY_OF_BIG_UNIT].Visibility = Visibility.Visible;
                        grd.Columns[SelectGoodsWindow.GRID_INDEX_CONVERATION_RATE].Visibility = Visibility.Visible;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }


        /// <summary>
        /// Fills the page-size combo; ShowGoodsForPaging reads rows_of_show from its selected row.
        /// </summary>
        private void LoadRowsOfEachPageFromDB()
        {
            try
            {
                SysFunction.cboLoadPaging(cboRowsOfEachPage, 0);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }


        /// <summary>
        /// Works out the page count, clamps the requested page, sets the navigation buttons, copies
        /// that page's rows into a new table, fills in stock for them and binds the table to grid.
        /// </summary>
        private void ShowGoodsForPaging(int intCurPageNo)
        {
            try
            {
                // No table exists before the first search, so there is nothing to show yet.
                if (mDataSetGoods.Tables.Count <= 0)
                {
                    return;
                }
                int intBeginNo, intEndNo, intRowsOfEachPage;
                DataTable dtb = new DataTable();
                bool flag=false;
                string rulePriceSetId = null;
                // The "All" row (id 0) sums the stock of every warehouse.
                if (cboWarehouse.SelectedValue != null && cboWarehouse.SelectedValue.ToString().Length > 0 && cboWarehouse.SelectedValue.ToString() != "0")
                {
                    flag = true;
                    rulePriceSetId = cboWarehouse.SelectedValue.ToString();
                }

                // With no page size selected, the page size falls back to 10, the value of
                // GRID_INDEX_BIG_UNIT.
                if (cboRowsOfEachPage.SelectedItem == null)
                {
                    intRowsOfEachPage = GRID_INDEX_BIG_UNIT;
                }
                else
                {
                    intRowsOfEachPage = int.Parse((cboRowsOfEachPage.SelectedItem as DataRowView)["rows_of_show"].ToString());
                }

                mintRowsOfEachPage = intRowsOfEachPage;

                int intCount = mDataSetGoods.Tables[0].Rows.Count;
                txtTotalRecords.Text = Convert.ToString(intCount);
                // Ceiling division: 23 rows at 10 per page gives 2, and the remainder of 3 raises
                // it to 3 pages.
                mintTotalPageNo = intCount / intRowsOfEachPage;
                if (intCount % intRowsOfEachPage > 0)
                {
                    mintTotalPageNo++;
                }

                // An empty result gives 0 pages, so the page becomes 0. The start index then
                // clamps to 0 and the end to -1, so no rows are copied and the counter shows "0 /
                // 0".
                if (intCurPageNo < 1)
                {
                    intCurPageNo = 1;
                }
                else if (intCurPageNo > mintTotalPageNo)
                {
                    intCurPageNo = mintTotalPageNo;
                }
                mintCurPageNo = intCurPageNo;

                txtCurPageNo.Text = intCurPageNo.ToString() + " / " + mintTotalPageNo.ToString();

                // The first and previous buttons are hidden on page 1, the next and last buttons
                // on the final page, and all four when there is at most one page.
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
                else if (intCurPageNo > 1 && intCurPageNo < mintTotalPageNo)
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

                // Clone copies only the schema, so the page table starts empty but has the same
                // columns.
                dtb = mDataSetGoods.Tables[0].Clone();

                // Page 3 of 23 rows at 10 per page starts at index 20; the end is first 29, then
                // clamped to the last index, 22.
                intBeginNo = intRowsOfEachPage * (intCurPageNo - 1);
                if (intBeginNo < 0)
                {
                    intBeginNo = 0;
                }

                intEndNo = intBeginNo + intRowsOfEachPage - 1;
                if (intEndNo > intCount - 1)
                {
                    intEndNo = intCount - 1;
                }


                for (int i = intBeginNo; i <= intEndNo; i++)
                {
                    dtb.ImportRow(mDataSetGoods.Tables[0].Rows[i]);
                }


                // Stock is looked up only for the visible rows, one call per row plus a second for
                // double-unit goods, using the warehouse chosen above. Each value is also written
                // back to the full set at the same absolute index.
                string strGoodsID;
                for (int i = 0; i < dtb.Rows.Count; i++)
                {
                    strGoodsID = dtb.Rows[i]["goods_id"].ToString();
                    dtb.Rows[i]["stock_qty_small_unit"] = GoodsClass.GetInventory(strGoodsID, true, false, flag, rulePriceSetId, false,null,null);

                    mDataSetGoods.Tables[0].Rows[i + intBeginNo]["stock_qty_small_unit"] = dtb.Rows[i]["stock_qty_small_unit"];

                    if (dtb.Rows[i]["enabled_double_units"].ToString().Equals("1"))
                    {
                        dtb.Rows[i]["stock_qty_big_unit"] = GoodsClass.GetInventory(strGoodsID, false, false, flag, rulePriceSetId, false,null,null);
                        mDataSetGoods.Tables[0].Rows[i + intBeginNo]["stock_qty_big_unit"] = dtb.Rows[i]["stock_qty_big_unit"];

                    }
                }

                grd.ItemsSource = dtb.DefaultView;
                dtb.Dispose();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        
        /// <summary>
        /// Walks up the visual tree until it finds an element whose type is exactly T, not a
        /// subclass, or until it runs out of parents and returns null.
        /// </summary>
        private static DependencyObject VisualUpwardSearch<T>(DependencyObject source)
        {
            while (source != null && source.GetType() != typeof(T))
                source = VisualTreeHelper.GetParent(source);

            return source;
        }


        private void trvCategory_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// The node's id_level_issys value is split on '-': part 0 is the category ID and part 1 is
        /// its level. A search then runs with the new filter.
        /// </summary>
        private void trvCategory_Selected(object sender, RoutedEventArgs e)
        {
            try
            {
                string strIDAndLevel;
                strIDAndLevel = ((e.OriginalSource as TreeViewItem).Header as DataRowView)["id_level_issys"].ToString();
                mstrCurCategoryID = PblFunction.SeparateStr(strIDAndLevel, 0, '-');
                mintCurLevelID = int.Parse(PblFunction.SeparateStr(strIDAndLevel, 1, '-'));
                btnSearchGoods.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        

        /// <summary>
        /// The icon's Tag holds the goods ID. The code is fetched only for the confirmation text.
        /// After a successful delete, the first matching row is removed from the full set and the
        /// current page is redrawn; paging clamps the page if it is now past the end.
        /// </summary>
        private void iconDelete_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                string strGoodsID, strGoodsCode;
                int intNo;
                strGoodsID = (sender as PackIcon).Tag.ToString();
                strGoodsCode = MysqlClass.GetOneFieldValue("select goods_code from goods where goods_id=" + strGoodsID);

                if (MessageBox.Show(PblFunction.ReadTextFromLanguage("30020") + PblFunction.ReadTextFromLanguage("21500") + strGoodsCode, "", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    if (DeleteClass.DeleteGoods(true, strGoodsID) == true)
                    {
                        for (intNo = 0; intNo < mDataSetGoods.Tables[0].Rows.Count; intNo++)
                        {
                            if (mDataSetGoods.Tables[0].Rows[intNo]["goods_id"].ToString().CompareTo(strGoodsID) == 0)
                            {
                                mDataSetGoods.Tables[0].Rows.RemoveAt(intNo);
                                break;
                            }
                        }
                        MessageBox.Show(PblFunction.ReadTextFromLanguage("30018"));
                        ShowGoodsForPaging(mintCurPageNo);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// The page is held at the last page instead of moving past it.
        /// </summary>
        private void btnNextPage_Click(object sender, RoutedEventArgs e)
        {
            if (mintCurPageNo >= mintTotalPageNo)
            {
                mintCurPageNo = mintTotalPageNo;
                return;
            }

            mintCurPageNo++;
            ShowGoodsForPaging(mintCurPageNo);
        }

        /// <summary>
        /// A new page size can change the page count, so the view goes back to page 1.
        /// </summary>
        private void cboRowsOfEachPage_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            mintCurPageNo = 1;
            ShowGoodsForPaging(mintCurPageNo);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)    
        {
            ShowGoodsForPaging(mintCurPageNo);
        }

        private void btnFirstPage_Click(object sender, RoutedEventArgs e)
        {
            mintCurPageNo = 1;
            ShowGoodsForPaging(mintCurPageNo);
        }

        private void btnLastPage_Click(object sender, RoutedEventArgs e)
        {
            mintCurPageNo = mintTotalPageNo;
            ShowGoodsForPaging(mintCurPageNo);
        }

        /// <summary>
        /// Rows are numbered across pages: row index 0 on page 3 with 10 rows per page shows 21.
        /// </summary>
        private void grd_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            e.Row.Header = e.Row.GetIndex() + 1 + (mintCurPageNo - 1) * mintRowsOfEachPage;
        }

        private void imgPic_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Image img = (Image)sender;
            ShowBigPic winac = new ShowBigPic();
            winac.Owner=Window.GetWindow(this);
            // The image's Tag is passed to the picture window unchanged.
            winac.PassParameters(img.Tag.ToString());
            winac.ShowDialog();
        }

        private void txtKeywords_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                btnSearchGoods.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
        }


        /// <summary>
        /// Entry point for the calling screen. Codes 7 and 3 show the add-all button, matching the
        /// only two codes that btnAddSearchResult_Click handles. A warehouse is selected only when
        /// one is given, and then a search is triggered.
        /// </summary>
        public void ReceiveData(UserControl oFromUC,int intOPObject,string strKeywords = null, string strWarehouseID=null)
        {
            try
            {
                mintCurOPObject = intOPObject;
                if (intOPObject == 7 || intOPObject==3)
                {
                    btnAddAll.Visibility = Visibility.Visible;
                }
                else
                {
                    btnAddAll.Visibility = Visibility.Hidden;
                }
                    
                moFromUC = oFromUC;
                txtKeywords.Text = strKeywords;
                if (strWarehouseID != null)
                {
                    cboWarehouse.SelectedValue = strWarehouseID;
                }
                btnSearchGoods.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

                 
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }


        /// <summary>
        /// Sends one goods ID to the caller's AddToCart, chosen by operation code. An unknown code
        /// leaves blnRes false, so nothing is shown. If moFromUC is not of the expected type, the
        /// cast gives null, and the resulting exception is shown in a message box.
        /// </summary>
        private void AddGoods(string strGoodsID, string strGoodsCode)
        {
            bool blnRes=false;
            try
            {
                switch (mintCurOPObject)
                {
                    case 10:
                        blnRes = (moFromUC as Sale.Sq).AddToCart(strGoodsID); break;
                    case 1:
                        blnRes = (moFromUC as Sale.SaleOrder).AddToCart(strGoodsID); break;
                    case 2:
                        blnRes = (moFromUC as Sale.SaleBill).AddToCart(strGoodsID); break;

                    case 3:
                        blnRes = (moFromUC as Sale.ExclusivePrice).AddToCart(strGoodsID,true,true); break;

                    case 4:
                        blnRes = (moFromUC as Purchase.PI).AddToCart(strGoodsID); break;
                    case 5:
                        blnRes = (moFromUC as Purchase.PO).AddToCart(strGoodsID); break;
                    case 6:
                        blnRes = (moFromUC as Warehouse.GoodsTransfer).AddToCart(strGoodsID); break;
                    case 7:
                        blnRes = (moFromUC as Warehouse.StockCount).AddToCart(strGoodsID); break;
                    case 8:
                        blnRes = (moFromUC as Warehouse.InternalStockIn).AddToCart(strGoodsID); break;
                    case 9:
                        blnRes = (moFromUC as Warehouse.InternalStockOut).AddToCart(strGoodsID); break;
                }

                // The confirmation tooltip appears only when the caller accepted the goods.
                if (blnRes == true)
                {
                    SysFunction.ShowTooltip(PblFunction.ReadTextFromLanguage("30328") + "\n" + PblFunction.ReadTextFromLanguage("30213") +
                        strGoodsCode);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// The image's Tag holds the goods_id_and_code column, built with '|' between the ID and
        /// the code, so it is split on that character here.
        /// </summary>
        private void imgAdd_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                string strID;
                strID = (sender as Image).Tag.ToString();
                string strGoodsID, strGoodsCode;
                strGoodsID = PblFunction.SeparateStr(strID, 0, '|');
                strGoodsCode = PblFunction.SeparateStr(strID, 1, '|');

                AddGoods(strGoodsID, strGoodsCode); 
                
                
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            moFromUC = null;
        }

        /// <summary>
        /// During initial setup this returns early. Later, a change only redraws the current page,
        /// because stock depends on the warehouse but the goods list does not.
        /// </summary>
        private void cboWarehouse_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (mblnFirstTimeLoad == true)
            {
                return;
            }

            ShowGoodsForPaging(mintCurPageNo);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            mblnFirstTimeLoad = false;
        }

        /// <summary>
        /// Uses the row stored by grd_SelectionChanged; nothing happens when no row is selected.
        /// </summary>
        private void grd_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (mstrGoodsID != null)
                {
                    AddGoods(mstrGoodsID, mstrGoodsCode);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void cboBrand_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            btnSearchGoods.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }

        /// <summary>
        /// The shared tooltip from AddGoods is closed on every selection change.
        /// </summary>
        private void grd_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                Var.SmallTooltip.IsOpen = false;

                if (grd.SelectedItem != null)
                {
                    DataRowView drv = (DataRowView)grd.SelectedItem;
                    mstrGoodsID = drv.Row["goods_id"].ToString();
                    mstrGoodsCode = drv.Row["goods_code"].ToString();
                }
                else
                {
                    mstrGoodsID = null;
                    mstrGoodsCode = null;
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void grd_MouseLeave(object sender, MouseEventArgs e)
        {
            Var.SmallTooltip.IsOpen = false;
        }

        /// <summary>
        /// Sends every row of the full search result, not just the current page, to the caller
        /// after the user confirms the count. The loop stops at the first goods the caller rejects;
        /// the finally block still runs, but no success message is shown. For operation codes other
        /// than 3 and 7, blnRes stays false and the loop ends after the first row.
        /// </summary>
        private void btnAddSearchResult_Click(object sender, RoutedEventArgs e)
        {
            int intRow;

            int intRowsCount;
            string strGoodsID;
            bool blnRes=false;
            int intOPObject;

            try
            {
                intRowsCount = mDataSetGoods.Tables[0].Rows.Count;
                if (intRowsCount <= 0)
                {
                    MessageBox.Show(PblFunction.ReadTextFromLanguage("30083"));
                    return;
                }

                if (MessageBox.Show(PblFunction.ReadTextFromLanguage("30084") + "\n" + PblFunction.ReadTextFromLanguage("10030") + intRowsCount.ToString(),"", MessageBoxButton.OKCancel) != MessageBoxResult.OK)
                {
                    return;
                }


                (sender as Button).IsEnabled = false;
                Mouse.OverrideCursor = Cursors.Wait;


                MysqlClass.CloseCnn();

                for (intRow = 0; intRow < mDataSetGoods.Tables[0].Rows.Count; intRow++)
                {


                    strGoodsID = mDataSetGoods.Tables[0].Rows[intRow]["goods_id"].ToString();


                    intOPObject = mintCurOPObject;
                    switch (intOPObject)
                    {
                        case 3:
                            blnRes = (moFromUC as Sale.ExclusivePrice).AddToCart(strGoodsID,false,false); break;
                        case 7:
                            blnRes = (moFromUC as Warehouse.StockCount).AddToCart(strGoodsID,false); break;

                    }
                    if (blnRes == false)
                    {
                        return;
                    }


                }
                
                // Reached only when every row was accepted; the finally block uses this flag to
                // decide whether to refresh the caller and report success.
                blnRes = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                (sender as Button).IsEnabled = true;
                Mouse.OverrideCursor = null;

                if (blnRes == true)
                {
                    intOPObject = mintCurOPObject;
                    switch (intOPObject)
                    {
                        // For code 3 the caller's list is redrawn from page 1 to show the added
                        // goods.
                        case 3:
                            (moFromUC as Sale.ExclusivePrice).ShowGoodsForPaging(1); break;

                        case 7:
                            break;
                    }
                    MessageBox.Show(PblFunction.ReadTextFromLanguage("30085"));
                }

                MysqlClass.CloseCnn();

            }
        }

        /// <summary>
        /// Below page 1 this does not redraw; it only resets the page number to 1.
        /// </summary>
        private void btnPrevPage_Click(object sender, RoutedEventArgs e)
        {
            if (mintCurPageNo > 1)
            {
                mintCurPageNo--;
                ShowGoodsForPaging(mintCurPageNo);
                return;
            }

            if (mintCurPageNo < 1)
            {
                mintCurPageNo = 1;
            }
        }

        /// <summary>
        /// Forwards the request to the main window, which must be the window hosting this one.
        /// </summary>
        private void OpenTab(object sender, RoutedEventArgs e, int intMsgID)
        {
            ((MainWindow)Window.GetWindow(this)).OpenTab(sender, e, intMsgID);
        }
    }
}
