/*
 * Backs a WPF editor for one goods record, which can be single-spec or multi-spec, and loads its
 * warehouses, unit and brand choices, and initial stock from MySQL. The constructor runs
 * InitializeComponent, then InitCtrls, then InitVarialbe, then LoadSpecTypeFromDB. InitCtrls sets
 * default visibility and fills the combo boxes. Single-spec initial stock is built into
 * mlstInitial, one row per warehouse, and bound to grdInitialDataSingleSpec. Multi-spec stock goes
 * into each mlstSpecSource row's own colInitial list, along with a total quantity and an average
 * cost. Queries share MysqlClass.Connection, and most loaders call MysqlClass.CloseCnn around
 * their work.
 */
using seltalor.MyClass;
using MaterialDesignThemes.Wpf;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.Common;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace seltalor.GoodsFolder
{
    public partial class GoodsEdit : UserControl
    {
        //商品档案窗体Save、AddNew所执行的业务类别：新增、修改  
        private int mintOPType;
        private string mstrCurGoodsID;//当前记录的记录ID
        private string mstrCurGroupID;  //多规格商品记录组ID

        /// <summary>
        /// LoadInitialDataMultiSpec reads each row's GoodsID and rewrites its colInitial,
        /// InitialTotalQty and AvgUnitCost. UpdateSmallUnitNameOnInitialDataGrid rewrites each
        /// row's SmallUnitName.
        /// </summary>
        private ObservableCollection<SpecSourceClass> mlstSpecSource = new ObservableCollection<SpecSourceClass>();//DataGrid数据源，规格行队列
        private ObservableCollection<SpecSourceClass> mlstSpecSourceOldData = new ObservableCollection<SpecSourceClass>();//DataGrid数据源，规格行队列,OldData用于编辑数据时保存数据
        private ObservableCollection<SpecSourceClass> mlstSpecSourceForInitialData = new ObservableCollection<SpecSourceClass>();//多规格商品DataGrid数据源，规格行队列

        //专门保存规格类别的队列
        private ObservableCollection<SpecTypeClass> mlstSpecType = new ObservableCollection<SpecTypeClass>();   //规格1、规格2、规格3：规格类别队列
        private ObservableCollection<SpecTypeClass> mlstSpecTypeTmp = new ObservableCollection<SpecTypeClass>(); //暂时保存规格类别的队列

        //规格队列
        private List<SpecClass> mlstSpec = new List<SpecClass>();  //按规格小类保存规格小类到相应的规格类别队列
        private List<SpecClass> mlstSpecChecked = new List<SpecClass>();  //按规格小类保存规格小类到相应的规格类别队列

        /// <summary>
        /// Any exception in the setup chain is shown in a message box and not rethrown. The control
        /// is then still created, with only the steps before the failure done.
        /// </summary>
        public GoodsEdit()
        {
            try
            {
                InitializeComponent();
                // InitCtrls reads named controls and grid columns, so it must run after
                // InitializeComponent.
                InitCtrls();
                InitVarialbe();
                LoadSpecTypeFromDB(false);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        //常量定义
        const int GRID_INDEX_BARCODE = 5; //条码列

        //商品价格类型ID
        const int PRICE_TAG_PURCHASE = 1;
        /// <summary>
        /// Price type IDs 1 to 8 form one block.
        /// </summary>
        const int PRICE_TAG_RETAIL = 2;
        const int PRICE_TAG_WHOLESALE = 3;
        const int PRICE_TAG_UDF_PRICE1 = 4;
        const int PRICE_TAG_UDF_PRICE2 = 5;
        const int PRICE_TAG_UDF_PRICE3 = 6;
        const int PRICE_TAG_UDF_PRICE4 = 7;
        const int PRICE_TAG_UDF_PRICE5 = 8;

        /// <summary>
        /// These IDs 9 to 16 form a second block, each eight above its counterpart in the first
        /// block (9 pairs with 1, 16 with 8).
        /// </summary>
        const int PRICE_TAG_PURCHASE_B = 9;
        const int PRICE_TAG_RETAIL_B = 10;
        const int PRICE_TAG_WHOLESALE_B = 11;
        const int PRICE_TAG_UDF_PRICE1_B = 12;
        const int PRICE_TAG_UDF_PRICE2_B = 13;
        const int PRICE_TAG_UDF_PRICE3_B = 14;
        const int PRICE_TAG_UDF_PRICE4_B = 15;
        const int PRICE_TAG_UDF_PRICE5_B = 16;

        /// <summary>
        /// InitVarialbe resets this flag to false.
        /// </summary>
        private bool mblnNeedToSavePicSingleSpec;//单规格商品新建时，是否需要批存图片

        //radio选择单规格还是多规格时触发
        private void rdobtnSingleSpec_Checked(object sender, RoutedEventArgs e)
        {
            // Both radio handlers call the same method, so the layout follows the radios' current
            // state, not which handler fired.
            SetVisibleForSpecAndUnit();
        }

        private void rdobtnMultiSpec_Checked(object sender, RoutedEventArgs e)
        {
            SetVisibleForSpecAndUnit();
        }

        //重新加载仓库列表
        private void LoadWarehouse(int intOPType, bool blnNeedCloseCnn = true)
        {
            string strSQL = null;
            MySqlDataReader myDataReader = null;
            try
            {
                if (blnNeedCloseCnn)
                {
                    MysqlClass.CloseCnn();
                }

                WarehouseCollection objWarehouseSource;
                // The as cast yields null if the resource is missing or of another type. Clear
                // then throws NullReferenceException, which the catch below shows as a message.
                objWarehouseSource = App.Current.Resources["WarehouseSource"] as WarehouseCollection;
                objWarehouseSource.Clear(); //清空原来的内容

                //根据业务类别选择sql语句
                strSQL = "select * from warehouse where owner_id=@owner_id";
                // When adding only warehouses with is_valid = 1 are offered; in edit and view modes
                // inactive ones are listed too.
                if (intOPType == Mode.OPType.ADD)
                {
                    strSQL += " and is_valid = 1 ";
                }

                strSQL += " order by warehouse_name ";

                MySqlCommand myCommand = new MySqlCommand(strSQL, MysqlClass.Connection);
                // The owner_id parameter limits the list to the current owner's warehouses.
                myCommand.Parameters.AddWithValue("@owner_id", Var.gstrOwnerID);
                myDataReader = myCommand.ExecuteReader();
                while (myDataReader.Read())
                {
                    WarehouseClass addWarehouse = new WarehouseClass();
                    addWarehouse.WarehouseID = myDataReader["warehouse_id"].ToString();
                    addWarehouse.WarehouseName = myDataReader["warehouse_name"].ToString();
                    objWarehouseSource.Add(addWarehouse);
                }

                // The same instance that was just refilled is assigned back to the resource.
                App.Current.Resources["WarehouseSource"] = objWarehouseSource;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                //关闭DataReader
                if (myDataReader != null)
                {
                    // The finally block closes the reader even when the query or a row read
                    // throws.
                    if (!myDataReader.IsClosed)
                    {
                        myDataReader.Close();
                    }
                }

                if (blnNeedCloseCnn)
                {
                    MysqlClass.CloseCnn();
                }
            }
        }

        //更改单位（小单位）时更新mlstInitial的UnitName的内容
        private void UpdateSmallUnitNameOnInitialDataGrid(string strSmallUnitName)
        {
            int i = 0;
            try
            {
                // IsChecked is a nullable bool, so an indeterminate (null) state counts as not
                // checked and takes the multi-spec branch.
                if (rdobtnSingleSpec.IsChecked == true)
                {
                    for (i = 0; i < mlstInitial.Count; i++)
                    {
                        mlstInitial[i].UnitName = strSmallUnitName;
                    }
                }
                else
                {
                    for (i = 0; i < mlstSpecSource.Count; i++)
                    {
                        mlstSpecSource[i].SmallUnitName = strSmallUnitName;
                    }
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }


        /// <summary>
        /// 修改单规格商品记录时加载初始库存数据
        /// </summary>
        /// <param name="intOPType"></param>
        /// <param name="strGoodsID"></param>
        /// <param name="strSmallUnitName"></param>
        private void LoadInitialDataSingleSpec(int intOPType, string strGoodsID, string strSmallUnitName)
        {
            string strSQL;
            string strWarehouseID;
            int iTmp = 0;
            MySqlDataReader myDataReader = null;
            MySqlCommand myCommand;
            try
            {
                MysqlClass.CloseCnn();

                // mlstInitial is reused across calls, so old rows are removed before rebuilding.
                mlstInitial.Clear(); //先将mlstInitial清空

                //取出所有的可用的仓库
                strSQL = "select * from warehouse where owner_id=@owner_id";
                // When adding only warehouses with is_valid = 1 are listed; in edit and view modes
                // inactive ones are listed too, so their stored stock is shown.
                if (intOPType == Mode.OPType.ADD)
                {
                    strSQL += " and is_valid=1 ";
                }
                strSQL += " order by warehouse_name asc ";

                myCommand = new MySqlCommand(strSQL, MysqlClass.Connection);
                myCommand.Parameters.AddWithValue("@owner_id", Var.gstrOwnerID);
                myDataReader = myCommand.ExecuteReader();
                while (myDataReader.Read())
                {
                    InitialClass objInitial = new InitialClass();
                    objInitial.WarehouseID = myDataReader["warehouse_id"].ToString();
                    objInitial.WarehouseName = myDataReader["warehouse_name"].ToString();
                    objInitial.InitialQty = "0"; //默认为0
                    objInitial.UnitCost = "0";  //默认为0
                    objInitial.Amount = "0";  //默认为0
                    mlstInitial.Add(objInitial); //添加到规格行队列中
                }
                // The first reader must be closed before the next command runs on the same
                // connection, because MySql.Data allows one open reader per connection.
                if (myDataReader != null)
                {
                    if (!myDataReader.IsClosed)
                        myDataReader.Close();
                    myDataReader = null;
                }

                //再取出商品初始库存
                if ((intOPType != Mode.OPType.ADD) && (strGoodsID != null))
                {
                    strSQL = "select *" + " from goods_initial " + "  where goods_id=@goods_id" + " order by warehouse_id asc";

                    myCommand = new MySqlCommand(strSQL, MysqlClass.Connection);
                    myCommand.Parameters.AddWithValue("@goods_id", strGoodsID);
                    myDataReader = myCommand.ExecuteReader();
                    while (myDataReader.Read())
                    {
                        strWarehouseID = myDataReader["warehouse_id"].ToString();
                        // Scans the warehouse rows and stops at the first one whose WarehouseID
                        // matches.
                        for (iTmp = 0; iTmp < mlstInitial.Count; iTmp++)
                        {
                            if (string.Compare(mlstInitial[iTmp].WarehouseID, strWarehouseID) == 0)
                            {
                                // Values are rounded to the system's decimal places. Math.Round
                                // rounds a midpoint to the even digit, so with 2 places 12.345
                                // becomes 12.34 and 12.355 becomes 12.36.
                                mlstInitial[iTmp].InitialQty = Math.Round(decimal.Parse(myDataReader["initial_qty"].ToString()), Var.gSysParas.QtyDecimalPlaces).ToString();
                                mlstInitial[iTmp].UnitCost = Math.Round(decimal.Parse(myDataReader["initial_unit_cost"].ToString()), Var.gSysParas.PriceDecimalPlaces).ToString();
                                mlstInitial[iTmp].Amount = Math.Round(decimal.Parse(myDataReader["initial_amount"].ToString()), Var.gSysParas.AmountDecimalPlaces).ToString();
                                // Only rows matched to stored stock get the unit name here.
                                if (strSmallUnitName != null)
                                    mlstInitial[iTmp].UnitName = strSmallUnitName;
                                break;
                            }
                        }
                    }
                }

                if (myDataReader != null)
                {
                    if (!myDataReader.IsClosed)
                        myDataReader.Close();
                    myDataReader = null;
                }

                // Clearing ItemsSource first makes the grid rebind, even though the same
                // collection instance is assigned again.
                grdInitialDataSingleSpec.ItemsSource = null;
                grdInitialDataSingleSpec.ItemsSource = mlstInitial;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (myDataReader != null)
                {
                    if (!myDataReader.IsClosed)
                        myDataReader.Close();
                    myDataReader = null;
                }
                // The shared connection is closed whether or not loading succeeded.
                MysqlClass.CloseCnn();
            }
        }


        /// <summary>
        /// 修改多规格商品记录时加载初始库存数据
        /// </summary>
        /// <param name="strGroupID"></param>
        /// <param name="strSmallUnitName"></param>
        private void LoadInitialDataMultiSpec(int intOPType, string strGroupID, string strSmallUnitName)
        {
            string strGoodsID;
            MySqlDataReader myDataReader = null;
            int iTmp;
            decimal decDoQty = 0;
            decimal decUnitCost = 0;
            decimal decAmount = 0;
            try
            {
                for (iTmp = 0; iTmp < mlstSpecSource.Count; iTmp++)
                {
                    strGoodsID = mlstSpecSource[iTmp].GoodsID;
                    decDoQty = 0;
                    decUnitCost = 0;
                    decAmount = 0;
                    // Clearing first means a spec with no stored rows ends with an empty list and
                    // zero totals.
                    mlstSpecSource[iTmp].colInitial.Clear(); //清空

                    //从DB取初始库存数据
                    MySqlCommand myCommand = new MySqlCommand("select goods_initial.*,warehouse.warehouse_name "
                                + " from goods_initial  "
                                + " left join warehouse on warehouse.warehouse_id=goods_initial.warehouse_id "
                                + " where goods_initial.goods_id=@goods_id" + " order by goods_initial.warehouse_id asc ", MysqlClass.Connection);
                    myCommand.Parameters.AddWithValue("@goods_id", strGoodsID);
                    myDataReader = myCommand.ExecuteReader();

                    while (myDataReader.Read())
                    {
                        InitialClass objCol = new InitialClass();
                        objCol.WarehouseID = myDataReader["warehouse_id"].ToString();
                        objCol.WarehouseName = myDataReader["warehouse_name"].ToString();

                        if (strSmallUnitName != null)
                        {
                            objCol.UnitName = strSmallUnitName;
                        }

                        objCol.InitialQty = Math.Round(decimal.Parse(myDataReader["initial_qty"].ToString()), Var.gSysParas.QtyDecimalPlaces).ToString();
                        objCol.UnitCost = Math.Round(decimal.Parse(myDataReader["initial_unit_cost"].ToString()), Var.gSysParas.PriceDecimalPlaces).ToString();
                        objCol.Amount = Math.Round(decimal.Parse(myDataReader["initial_amount"].ToString()), Var.gSysParas.AmountDecimalPlaces).ToString();

                        // The sums use the already-rounded values, so the total matches the rows
                        // as displayed.
                        decDoQty += decimal.Parse(objCol.InitialQty);
                        decAmount += decimal.Parse(objCol.Amount);

                        mlstSpecSource[iTmp].colInitial.Add(objCol); //添加到规格行队列中
                    }

                    // Each row's reader is closed before the next spec row's query uses the same
                    // connection.
                    if (myDataReader != null)
                    {
                        if (!myDataReader.IsClosed)
                            myDataReader.Close();
                        myDataReader = null;
                    }

                    // Average cost is total amount divided by total quantity. For example, rows of
                    // 10 units costing 50 and 5 units costing 40 give 90 / 15 = 6. The zero check
                    // avoids DivideByZeroException when there are no rows or the quantities sum to
                    // zero.
                    if (decDoQty != decimal.Zero)
                    {
                        decUnitCost = decAmount / decDoQty;
                    }
                    else
                    {
                        decUnitCost = decimal.Zero; //decimal类型的初始值就是0
                    }

                    mlstSpecSource[iTmp].InitialTotalQty = Math.Round(decDoQty, Var.gSysParas.QtyDecimalPlaces).ToString();
                    mlstSpecSource[iTmp].AvgUnitCost = Math.Round(decUnitCost, Var.gSysParas.PriceDecimalPlaces).ToString();
                }
            }
            catch (Exception ex)
            {
                // An exception ends the loop. Earlier spec rows stay updated, later ones keep
                // their old data, and the current row's colInitial may be partly filled.
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (myDataReader != null)
                {
                    if (!myDataReader.IsClosed)
                        myDataReader.Close();
                    myDataReader = null;
                }
            }

        }

        //data initial
        private void InitCtrls()
        {
            string strSQL;
            try
            {
                // The current category ID starts as an empty string and its name as null.
                mstrCurCategoryID = "";
                mstrCurCategoryName = null;

                if (Var.gSysParas.EnabledBarcode)
                {

                    txtBarcode.Visibility = Visibility.Visible;
                    chkAutoGenBarcode.Visibility = Visibility.Visible;
                    ((DataGridTextColumn)(grdSpecs.Columns[GRID_INDEX_BARCODE])).Visibility = Visibility.Visible;
                }
                else
                {
                    txtBarcode.Visibility = Visibility.Collapsed;
                    chkAutoGenBarcode.Visibility = Visibility.Collapsed;
                    ((DataGridTextColumn)(grdSpecs.Columns[GRID_INDEX_BARCODE])).Visibility = Visibility.Collapsed;
                }

                // A new goods code is generated every time the control is set up.
                txtGoodsCode.Text = GoodsClass.GetNewGoodsCode(); //商品编码

                spSepc1.Visibility = Visibility.Collapsed;
                spSepc2.Visibility = Visibility.Collapsed;
                spSepc3.Visibility = Visibility.Collapsed;

                cboBigUnit.Visibility = Visibility.Collapsed;
                txtOne.Visibility = Visibility.Collapsed;
                txtEqualSign.Visibility = Visibility.Collapsed;
                txtConversionRate.Visibility = Visibility.Collapsed;
                txtSmallUnit.Visibility = Visibility.Collapsed;
                spPriceForBigUnit.Visibility = Visibility.Collapsed;

                //价格（小单位）
                txtPriceTitleForSmallUnit.Text = PblFunction.ReadTextFromLanguage("21115");

                grdSpecs.Visibility = Visibility.Collapsed;
                // Columns 1 to 3 of grdSpecs hold the three spec values and start hidden.
                grdSpecs.Columns[1].Visibility = Visibility.Collapsed; //规格1
                grdSpecs.Columns[2].Visibility = Visibility.Collapsed; //规格2
                grdSpecs.Columns[3].Visibility = Visibility.Collapsed; //规格3

                //绑定所有的combobox
                //品牌
                strSQL = "select * from brand"
                        + " where owner_id=" + Var.gstrOwnerID
                        + " order by brand_name";

                SysFunction.cboLoadFromDB(cboBrand, strSQL, true, false);

                //等级
                strSQL = "select * from goods_grade "
                        + " where owner_id=" + Var.gstrOwnerID
                        + " order by grade_id";
                SysFunction.cboLoadFromDB(cboGrade, strSQL, true, false);

                //产地
                strSQL = "select * from production_place "
                        + " where owner_id=" + Var.gstrOwnerID
                        + " order by name";
                SysFunction.cboLoadFromDB(cboProductionPlace, strSQL, true, false);

                //小单位
                strSQL = "select unit_id,unit_name from unit"
                        + " where owner_id=" + Var.gstrOwnerID
                        + " order by unit_name";
                // The small-unit and big-unit combos are filled by the same query, so both offer
                // the same unit list.
                SysFunction.cboLoadFromDB(cboSmallUnit, strSQL, true, false);

                //大单位
                strSQL = "select unit_id,unit_name from unit"
                        + " where owner_id=" + Var.gstrOwnerID
                        + " order by unit_name";
                SysFunction.cboLoadFromDB(cboBigUnit, strSQL, true, false);

                // The remove-picture button starts hidden.
                imgRemovePic.Visibility = Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }

        //分配内存，初始化常规变量
        private void InitVarialbe()
        {
            try
            {
                // The lists are created at declaration, so these null checks only matter if a list
                // field is later set to null.
                if (mlstSpec != null)
                {
                    mlstSpec.Clear();
                }
                if (mlstSpecChecked != null)
                {
                    mlstSpecChecked.Clear();
                }
                if (mlstSpecTypeTmp != null)
                {
                    mlstSpecTypeTmp.Clear();
                }
                mblnNeedToSavePicSingleSpec = false;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }

}
