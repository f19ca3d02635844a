using System;
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using MySql.Data.MySqlClient;
using seltalor.MyClass;
using Excel = Microsoft.Office.Interop.Excel;

namespace seltalor.GoodsFolder
{
    /// <summary>
    /// GoodsImportWindow.xaml 的交互逻辑
    /// </summary>
    public partial class GoodsImportWindow : Window
    {
        private delegate void UpdateProgressBarDelegate(System.Windows.DependencyProperty dp, Object value);
        private static UpdateProgressBarDelegate mDelegateProgressBar;
        private static bool mblnIsImportingData;

        //商品资料导入模板的列，同 ExcelHelper 的 COLUMN_*_GOODS_IMPORT（A=1；数据从标题行 ROW_NO_TITLE_GOODS_IMPORT 的下一行开始）
        const int COL_GOODS_CODE = 1;           //A
        const int COL_BARCODE = 2;              //B
        const int COL_CATEGORY = 3;             //C
        const int COL_BRAND = 4;                //D
        const int COL_GOODS_NAME = 5;           //E
        const int COL_MODEL = 6;                //F
        const int COL_SPEC = 7;                 //G
        const int COL_SMALL_UNIT = 11;          //K
        const int COL_BIG_UNIT = 12;            //L
        const int COL_CONVERSION_RATE = 13;     //M
        const int COL_PURCHASE_PRICE = 14;      //N
        const int COL_RETAIL_PRICE = 15;        //O
        const int COL_WHOLESALE_PRICE = 16;     //P
        const int COL_PURCHASE_PRICE_BIG_UNIT = 17;     //Q
        const int COL_RETAIL_PRICE_BIG_UNIT = 18;       //R
        const int COL_WHOLESALE_PRICE_BIG_UNIT = 19;    //S
        const int COL_PRODUCTION_PLACE = 20;    //T
        const int COL_GRADE = 21;               //U
        const int COL_REMARK = 22;              //V
        const int COL_UDF1 = 23;                //W
        const int COL_UDF2 = 24;
        const int COL_UDF3 = 25;
        const int COL_UDF4 = 26;
        const int COL_UDF5 = 27;                //AA
        const int COL_WAREHOUSE = ExcelHelper.COLUMN_START_NO_INITIAL_DATA_GOODS_IMPORT;  //AB: 期初仓库、数量、单位成本
        const int COL_INITIAL_QTY = COL_WAREHOUSE + 1;
        const int COL_INITIAL_UNIT_COST = COL_WAREHOUSE + 2;
        const int FIRST_DATA_ROW = ExcelHelper.ROW_NO_TITLE_GOODS_IMPORT + 1;

        public GoodsImportWindow()
        {
            try
            {
                InitializeComponent();

                mblnIsImportingData = false;
                Var.gblnNeedToCancelImportGoods = false;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btnDownload_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // 从模板下载（4：商品资料导入模板）
                ExcelHelper.DownloadExcelTemplate(4);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void btnSelectFile_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string strSelect = ExcelHelper.OpenExcelDialog();
                if (strSelect != null)
                {
                    txtFilePath.Text = strSelect;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void btnImport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string strExcelPath = txtFilePath.Text;
                if (strExcelPath.Length <= 0)
                {
                    MessageBox.Show(PblFunction.ReadTextFromLanguage("30077"));
                    return;
                }

                Mouse.OverrideCursor = Cursors.Wait;
                btnImport.IsEnabled = false;
                mblnIsImportingData = true;

                mDelegateProgressBar = new UpdateProgressBarDelegate(progressBar.SetValue);
                ShowProgressBar(1);

                if (ImportGoods(strExcelPath))
                {
                    ShowProgressBar(100);
                    Var.NeedRefreshGoods_Goods = true;
                }
                else
                {
                    ShowProgressBar(0);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                btnImport.IsEnabled = true;
                Mouse.OverrideCursor = null;
                mblnIsImportingData = false;
            }
        }

        public void ShowProgressBar(int intProgress)
        {
            Dispatcher.Invoke(mDelegateProgressBar, System.Windows.Threading.DispatcherPriority.Background,
                    System.Windows.Controls.Primitives.RangeBase.ValueProperty, Convert.ToDouble(intProgress));
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (mblnIsImportingData)
            {
                if (MessageBox.Show(PblFunction.ReadTextFromLanguage("30082"), "",
                    MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    e.Cancel = false;
                    Var.gblnNeedToCancelImportGoods = true;
                }
                else
                {
                    e.Cancel = true;
                }
            }
        }

        /// <summary>
        /// 读取单元格文字，空单元格返回null
        /// </summary>
        private static string GetCellText(Excel.Range objRange, int intRow, int intCol)
        {
            if (objRange.Cells[intRow, intCol].Value2 == null)
            {
                return null;
            }
            string strText = objRange.Cells[intRow, intCol].Value2.ToString().Trim();
            if (strText.Length <= 0)
            {
                return null;
            }
            return strText;
        }

        /// <summary>
        /// 按名称取得ID，没有则新增（品牌、产地、等级、单位）
        /// </summary>
        private static string GetIDByName(MySqlTransaction objTrans, string strSelectSQL, string strInsertSQL, string strName)
        {
            if (strName == null)
            {
                return null;
            }

            MySqlCommand cmd = new MySqlCommand(strSelectSQL, MysqlClass.Connection, objTrans);
            cmd.Parameters.AddWithValue("@name", strName);
            cmd.Parameters.AddWithValue("@owner_id", Var.gstrOwnerID);
            object objID = cmd.ExecuteScalar();
            if (objID != null && objID != DBNull.Value)
            {
                return objID.ToString();
            }

            cmd.CommandText = strInsertSQL;
            if (cmd.ExecuteNonQuery() <= 0)
            {
                return null;
            }
            return cmd.LastInsertedId.ToString();
        }

        /// <summary>
        /// 按名称取得商品分类ID，没有则在根分类下新增一级分类；名称为空则归入"其他"分类
        /// </summary>
        private static string GetCategoryID(MySqlTransaction objTrans, string strCategoryName)
        {
            if (strCategoryName == null)
            {
                return GoodsClass.GetOtherCategoryID(Var.gstrOwnerID);
            }

            MySqlCommand cmd = new MySqlCommand("select category_id from goods_category where category_name=@category_name and owner_id=@owner_id order by level limit 0,1",
                MysqlClass.Connection, objTrans);
            cmd.Parameters.AddWithValue("@category_name", strCategoryName);
            cmd.Parameters.AddWithValue("@owner_id", Var.gstrOwnerID);
            object objID = cmd.ExecuteScalar();
            if (objID != null && objID != DBNull.Value)
            {
                return objID.ToString();
            }

            cmd.CommandText = "insert into goods_category(category_name,owner_id,level,parent_category_id) values(@category_name,@owner_id,1,@parent_category_id)";
            cmd.Parameters.AddWithValue("@parent_category_id", GoodsClass.GetRootCategoryID(Var.gstrOwnerID));
            if (cmd.ExecuteNonQuery() <= 0)
            {
                return null;
            }
            Var.NeedRefreshCategory_Goods = true;
            return cmd.LastInsertedId.ToString();
        }

        private static object GetDecimalValue(string strValue)
        {
            if (strValue == null)
            {
                return 0m;
            }
            return decimal.Parse(strValue);
        }

        private static object GetNullableDecimalValue(string strValue)
        {
            if (strValue == null)
            {
                return DBNull.Value;
            }
            return decimal.Parse(strValue);
        }

        /// <summary>
        /// 从商品资料导入模板的第一个工作表导入商品（单规格），整批在一个事务内保存；
        /// 已存在的商品编码跳过。
        /// </summary>
        private bool ImportGoods(string strExcelFilePath)
        {
            Excel.Application objExcel = null;
            Excel.Workbook objWorkBook = null;
            Excel.Worksheet objWorkSheet = null;
            Excel.Range objRange = null;

            object objMissing = System.Reflection.Missing.Value;

            bool blnSaved = false;
            bool blnBeginTransferred = false;
            bool blnRecordExisted;

            int intRecordCount = 0;
            int intLastRow;
            int intRow;
            int intCol;

            string strRowNo;
            decimal decRate;
            decimal decQty;
            decimal decUnitCost;

            MySqlTransaction objTrans = null;

            try
            {
                MysqlClass.CloseCnn();

                objExcel = new Excel.Application();
                objWorkBook = objExcel.Workbooks.Open(strExcelFilePath, Type.Missing,
                Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);

                objWorkSheet = (Excel.Worksheet)objWorkBook.Sheets[1];
                objRange = objWorkSheet.UsedRange;
                intLastRow = objRange.Rows.Count;

                objTrans = MysqlClass.Connection.BeginTransaction();
                blnBeginTransferred = true;

                for (intRow = FIRST_DATA_ROW; intRow <= intLastRow; intRow++)
                {
                    blnRecordExisted = false;
                    for (intCol = COL_GOODS_CODE; intCol <= COL_INITIAL_UNIT_COST; intCol++)
                    {
                        if (GetCellText(objRange, intRow, intCol) != null)
                        {
                            blnRecordExisted = true;
                            break;
                        }
                    }
                    if (!blnRecordExisted)
                    {
                        continue;
                    }

                    if (Var.gblnNeedToCancelImportGoods) return false;

                    strRowNo = "\n" + PblFunction.ReadTextFromLanguage("30106") + intRow.ToString();

                    GoodsExcel objGoods = new GoodsExcel();
                    objGoods.GoodsCode = GetCellText(objRange, intRow, COL_GOODS_CODE);
                    objGoods.Barcode = GetCellText(objRange, intRow, COL_BARCODE);
                    objGoods.BrandName = GetCellText(objRange, intRow, COL_BRAND);
                    objGoods.GoodsName = GetCellText(objRange, intRow, COL_GOODS_NAME);
                    objGoods.CategoryName = GetCellText(objRange, intRow, COL_CATEGORY);
                    objGoods.Model = GetCellText(objRange, intRow, COL_MODEL);
                    objGoods.Spec = GetCellText(objRange, intRow, COL_SPEC);
                    objGoods.ProductionPlace = GetCellText(objRange, intRow, COL_PRODUCTION_PLACE);
                    objGoods.Grade = GetCellText(objRange, intRow, COL_GRADE);
                    objGoods.SmallUnitName = GetCellText(objRange, intRow, COL_SMALL_UNIT);
                    objGoods.EnabledDoubleUnits = GetCellText(objRange, intRow, COL_BIG_UNIT) != null ? "1" : "0";
                    objGoods.BigUnitName = GetCellText(objRange, intRow, COL_BIG_UNIT);
                    objGoods.ConversionRate = GetCellText(objRange, intRow, COL_CONVERSION_RATE);
                    objGoods.RetailPrice = GetCellText(objRange, intRow, COL_RETAIL_PRICE);
                    objGoods.WholesalePrice = GetCellText(objRange, intRow, COL_WHOLESALE_PRICE);
                    objGoods.PurchasingPrice = GetCellText(objRange, intRow, COL_PURCHASE_PRICE);
                    objGoods.RetailPriceOfBigUnit = GetCellText(objRange, intRow, COL_RETAIL_PRICE_BIG_UNIT);
                    objGoods.WholesalePriceOfBigUnit = GetCellText(objRange, intRow, COL_WHOLESALE_PRICE_BIG_UNIT);
                    objGoods.PurchasingPriceOfBigUnit = GetCellText(objRange, intRow, COL_PURCHASE_PRICE_BIG_UNIT);
                    objGoods.Remark = GetCellText(objRange, intRow, COL_REMARK);
                    objGoods.UDF1 = GetCellText(objRange, intRow, COL_UDF1);
                    objGoods.UDF2 = GetCellText(objRange, intRow, COL_UDF2);
                    objGoods.UDF3 = GetCellText(objRange, intRow, COL_UDF3);
                    objGoods.UDF4 = GetCellText(objRange, intRow, COL_UDF4);
                    objGoods.UDF5 = GetCellText(objRange, intRow, COL_UDF5);
                    objGoods.InitialData = new ObservableCollection<InitialData>();
                    if (GetCellText(objRange, intRow, COL_WAREHOUSE) != null || GetCellText(objRange, intRow, COL_INITIAL_QTY) != null)
                    {
                        InitialData objInitial = new InitialData();
                        objInitial.WarehouseName = GetCellText(objRange, intRow, COL_WAREHOUSE);
                        objInitial.InitialQTY = GetCellText(objRange, intRow, COL_INITIAL_QTY);
                        objInitial.InitialCost = GetCellText(objRange, intRow, COL_INITIAL_UNIT_COST);
                        objGoods.InitialData.Add(objInitial);
                    }

                    #region 验证必输项
                    if (objGoods.GoodsName == null)
                    {
                        MessageBox.Show(PblFunction.ReadTextFromLanguage("30066") + strRowNo);
                        return false;
                    }
                    if (objGoods.SmallUnitName == null)
                    {
                        MessageBox.Show(PblFunction.ReadTextFromLanguage("30067") + strRowNo);
                        return false;
                    }
                    if (objGoods.EnabledDoubleUnits == "1")
                    {
                        if (objGoods.BigUnitName == null)
                        {
                            MessageBox.Show(PblFunction.ReadTextFromLanguage("30068") + strRowNo);
                            return false;
                        }
                        if (objGoods.ConversionRate == null)
                        {
                            MessageBox.Show(PblFunction.ReadTextFromLanguage("30069") + strRowNo);
                            return false;
                        }
                        if (!PblFunction.IsDecimal(objGoods.ConversionRate) || decimal.Parse(objGoods.ConversionRate) == 0)
                        {
                            MessageBox.Show(PblFunction.ReadTextFromLanguage("30070") + strRowNo);
                            return false;
                        }
                        if (string.Compare(objGoods.SmallUnitName, objGoods.BigUnitName) == 0)
                        {
                            MessageBox.Show(PblFunction.ReadTextFromLanguage("30071") + strRowNo);
                            return false;
                        }
                    }
                    else
                    {
                        objGoods.EnabledDoubleUnits = "0";
                    }
                    foreach (string strValue in new string[] { objGoods.RetailPrice, objGoods.WholesalePrice, objGoods.PurchasingPrice,
                        objGoods.RetailPriceOfBigUnit, objGoods.WholesalePriceOfBigUnit, objGoods.PurchasingPriceOfBigUnit })
                    {
                        if (strValue != null && !PblFunction.IsDecimal(strValue))
                        {
                            MessageBox.Show(PblFunction.ReadTextFromLanguage("30311") + strRowNo);
                            return false;
                        }
                    }
                    #endregion

                    #region 跳过已存在的商品编码
                    if (objGoods.GoodsCode == null)
                    {
                        objGoods.GoodsCode = GoodsClass.GetNewGoodsCode();
                    }
                    else if (GoodsClass.ExistGoodsCode(objGoods.GoodsCode, false, null))
                    {
                        continue;
                    }
                    #endregion

                    #region 取得各ID（有则取出，无则新增）
                    objGoods.BrandID = GetIDByName(objTrans,
                        "select brand_id from brand where brand_name=@name and owner_id=@owner_id limit 0,1",
                        "insert into brand(owner_id,brand_name) values(@owner_id,@name)", objGoods.BrandName);
                    string strProductionPlaceID = GetIDByName(objTrans,
                        "select id from production_place where name=@name and owner_id=@owner_id limit 0,1",
                        "insert into production_place(owner_id,name) values(@owner_id,@name)", objGoods.ProductionPlace);
                    string strGradeID = GetIDByName(objTrans,
                        "select grade_id from goods_grade where grade_name=@name and owner_id=@owner_id limit 0,1",
                        "insert into goods_grade(owner_id,grade_name) values(@owner_id,@name)", objGoods.Grade);
                    string strSmallUnitID = GetIDByName(objTrans,
                        "select unit_id from unit where unit_name=@name and owner_id=@owner_id limit 0,1",
                        "insert into unit(owner_id,unit_name) values(@owner_id,@name)", objGoods.SmallUnitName);
                    string strBigUnitID = null;
                    if (objGoods.EnabledDoubleUnits == "1")
                    {
                        strBigUnitID = GetIDByName(objTrans,
                            "select unit_id from unit where unit_name=@name and owner_id=@owner_id limit 0,1",
                            "insert into unit(owner_id,unit_name) values(@owner_id,@name)", objGoods.BigUnitName);
                    }
                    string strCategoryID = GetCategoryID(objTrans, objGoods.CategoryName);

                    foreach (InitialData objInitial in objGoods.InitialData)
                    {
                        MySqlCommand cmdWarehouse = new MySqlCommand("select warehouse_id from warehouse where warehouse_name=@warehouse_name and owner_id=@owner_id limit 0,1",
                            MysqlClass.Connection, objTrans);
                        cmdWarehouse.Parameters.AddWithValue("@warehouse_name", objInitial.WarehouseName);
                        cmdWarehouse.Parameters.AddWithValue("@owner_id", Var.gstrOwnerID);
                        object objWarehouseID = cmdWarehouse.ExecuteScalar();
                        if (objInitial.WarehouseName == null || objWarehouseID == null || objWarehouseID == DBNull.Value)
                        {
                            MessageBox.Show(PblFunction.ReadTextFromLanguage("30310") + strRowNo);
                            return false;
                        }
                        objInitial.WarehouseID = objWarehouseID.ToString();
                        if ((objInitial.InitialQTY != null && !PblFunction.IsDecimal(objInitial.InitialQTY))
                            || (objInitial.InitialCost != null && !PblFunction.IsDecimal(objInitial.InitialCost)))
                        {
                            MessageBox.Show(PblFunction.ReadTextFromLanguage("30311") + strRowNo);
                            return false;
                        }
                    }
                    #endregion

                    #region 保存商品
                    MySqlCommand cmd = new MySqlCommand("insert into goods(goods_name,goods_code,barcode,model,category_id,production_place_id,grade_id,purchase_price,retail_price,wholesale_price,small_unit_id,big_unit_id,unit_conversion_rate,min_stock,max_stock,remark,supplier_id,other,udf1,udf2,udf3,udf4,udf5,is_multi_spec,spec,enabled_double_units,purchase_price_big_unit,retail_price_big_unit,wholesale_price_big_unit,brand_id,udf_price1,udf_price2,udf_price3,udf_price4,udf_price5,udf_price1_big_unit,udf_price2_big_unit,udf_price3_big_unit,udf_price4_big_unit,udf_price5_big_unit,owner_id)"
                        + " values(@goods_name,@goods_code,@barcode,@model,@category_id,@production_place_id,@grade_id,@purchase_price,@retail_price,@wholesale_price,@small_unit_id,@big_unit_id,@unit_conversion_rate,@min_stock,@max_stock,@remark,null,'',@udf1,@udf2,@udf3,@udf4,@udf5,0,@spec,@enabled_double_units,@purchase_price_big_unit,@retail_price_big_unit,@wholesale_price_big_unit,@brand_id,0,0,0,0,0,0,0,0,0,0,@owner_id)",
                        MysqlClass.Connection, objTrans);
                    cmd.Parameters.AddWithValue("@goods_name", objGoods.GoodsName);
                    cmd.Parameters.AddWithValue("@goods_code", objGoods.GoodsCode);
                    cmd.Parameters.AddWithValue("@barcode", objGoods.Barcode ?? "");
                    cmd.Parameters.AddWithValue("@model", objGoods.Model ?? "");
                    cmd.Parameters.AddWithValue("@category_id", (object)strCategoryID ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@production_place_id", (object)strProductionPlaceID ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@grade_id", (object)strGradeID ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@purchase_price", GetDecimalValue(objGoods.PurchasingPrice));
                    cmd.Parameters.AddWithValue("@retail_price", GetDecimalValue(objGoods.RetailPrice));
                    cmd.Parameters.AddWithValue("@wholesale_price", GetDecimalValue(objGoods.WholesalePrice));
                    cmd.Parameters.AddWithValue("@small_unit_id", strSmallUnitID);
                    cmd.Parameters.AddWithValue("@big_unit_id", (object)strBigUnitID ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@unit_conversion_rate", objGoods.EnabledDoubleUnits == "1" ? GetDecimalValue(objGoods.ConversionRate) : DBNull.Value);
                    cmd.Parameters.AddWithValue("@min_stock", GetNullableDecimalValue(objGoods.MinStock));
                    cmd.Parameters.AddWithValue("@max_stock", GetNullableDecimalValue(objGoods.MaxStock));
                    cmd.Parameters.AddWithValue("@remark", objGoods.Remark ?? "");
                    cmd.Parameters.AddWithValue("@udf1", objGoods.UDF1 ?? "");
                    cmd.Parameters.AddWithValue("@udf2", objGoods.UDF2 ?? "");
                    cmd.Parameters.AddWithValue("@udf3", objGoods.UDF3 ?? "");
                    cmd.Parameters.AddWithValue("@udf4", objGoods.UDF4 ?? "");
                    cmd.Parameters.AddWithValue("@udf5", objGoods.UDF5 ?? "");
                    cmd.Parameters.AddWithValue("@spec", objGoods.Spec ?? "");
                    cmd.Parameters.AddWithValue("@enabled_double_units", objGoods.EnabledDoubleUnits);
                    cmd.Parameters.AddWithValue("@purchase_price_big_unit", GetDecimalValue(objGoods.PurchasingPriceOfBigUnit));
                    cmd.Parameters.AddWithValue("@retail_price_big_unit", GetDecimalValue(objGoods.RetailPriceOfBigUnit));
                    cmd.Parameters.AddWithValue("@wholesale_price_big_unit", GetDecimalValue(objGoods.WholesalePriceOfBigUnit));
                    cmd.Parameters.AddWithValue("@brand_id", (object)objGoods.BrandID ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@owner_id", Var.gstrOwnerID);
                    if (cmd.ExecuteNonQuery() <= 0)
                    {
                        return false;
                    }
                    string strGoodsID = cmd.LastInsertedId.ToString();
                    #endregion

                    #region 保存初始库存
                    foreach (InitialData objInitial in objGoods.InitialData)
                    {
                        decQty = (decimal)GetDecimalValue(objInitial.InitialQTY);
                        decUnitCost = (decimal)GetDecimalValue(objInitial.InitialCost);

                        MySqlCommand cmdInitial = new MySqlCommand("insert into goods_initial(owner_id,goods_id,warehouse_id,initial_qty,initial_qty_small_unit,initial_unit_cost,initial_amount) values(@owner_id,@goods_id,@warehouse_id,@initial_qty,@initial_qty,@initial_unit_cost,@initial_amount)",
                            MysqlClass.Connection, objTrans);
                        cmdInitial.Parameters.AddWithValue("@owner_id", Var.gstrOwnerID);
                        cmdInitial.Parameters.AddWithValue("@goods_id", strGoodsID);
                        cmdInitial.Parameters.AddWithValue("@warehouse_id", objInitial.WarehouseID);
                        cmdInitial.Parameters.AddWithValue("@initial_qty", decQty);
                        cmdInitial.Parameters.AddWithValue("@initial_unit_cost", decUnitCost);
                        cmdInitial.Parameters.AddWithValue("@initial_amount", Math.Round(decQty * decUnitCost, Var.gSysParas.AmountDecimalPlaces));
                        if (cmdInitial.ExecuteNonQuery() <= 0)
                        {
                            return false;
                        }

                        cmdInitial = new MySqlCommand("update goods set initial_qty=@initial_qty,initial_unit_cost=@initial_unit_cost,initial_amount=@initial_amount where goods_id=@goods_id",
                            MysqlClass.Connection, objTrans);
                        cmdInitial.Parameters.AddWithValue("@initial_qty", decQty);
                        cmdInitial.Parameters.AddWithValue("@initial_unit_cost", decUnitCost);
                        cmdInitial.Parameters.AddWithValue("@initial_amount", Math.Round(decQty * decUnitCost, Var.gSysParas.AmountDecimalPlaces));
                        cmdInitial.Parameters.AddWithValue("@goods_id", strGoodsID);
                        if (cmdInitial.ExecuteNonQuery() < 0)
                        {
                            return false;
                        }
                    }
                    #endregion

                    intRecordCount += 1;

                    decRate = (decimal)(intRow - FIRST_DATA_ROW + 1) / (intLastRow - FIRST_DATA_ROW + 1);
                    ShowProgressBar((int)(decRate * 100));
                }

                blnSaved = true;
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
            finally
            {
                if (blnBeginTransferred)
                {
                    if (blnSaved)
                    {
                        objTrans.Commit();
                        MessageBox.Show(PblFunction.ReadTextFromLanguage("30312").Replace("?", intRecordCount.ToString()));
                    }
                    else
                    {
                        objTrans.Rollback();
                    }
                }
                MysqlClass.CloseCnn();

                if (objRange != null)
                {
                    Marshal.ReleaseComObject(objRange);
                    objRange = null;
                }
                if (objWorkSheet != null)
                {
                    Marshal.ReleaseComObject(objWorkSheet);
                    objWorkSheet = null;
                }
                if (objWorkBook != null)
                {
                    objWorkBook.Close(objMissing, objMissing, objMissing);
                    Marshal.ReleaseComObject(objWorkBook);
                }
                if (objExcel != null)
                {
                    ExcelHelper.KillProcess(objExcel);
                }
            }
            return blnSaved;
        }
    }
}
