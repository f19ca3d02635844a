/*
 * Saves a goods record edited in this control inside one MySQL transaction. btnSave_Click reads
 * and checks the form fields, turning empty prices into "0" and empty optional ids and stock
 * limits into "NULL", then opens a transaction on the shared MysqlClass.Connection. A single-spec
 * item goes to SaveSingleSpec, then to SavePic and SaveInitialDataSingleSpec. A multi-spec item
 * goes to SaveMultiSpec, which writes one goods row per entry of mlstSpecSource under a shared
 * group id and calls SaveInitialDataMultiSpec and SavePic for each row. Each step reports failure
 * by returning false, and the finally block of btnSave_Click commits or rolls back from blnResult
 * alone; the remaining handlers reset the form and toggle picture controls.
 */
#pragma warning disable 1591

namespace seltalor.GoodsFolder {
    using MySql.Data.MySqlClient;
    using System;
    using System.IO;
    using System.Printing;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Xaml;
    
    
    /// <summary>
    /// GoodsEdit
    /// </summary>
    public partial class GoodsEdit : System.Windows.Controls.UserControl {
        
        /// <summary>
        /// Writes every entry of mlstSpecSource as its own goods row, inserting rows that did not
        /// exist before and updating those that did, all on the caller's transaction. Form-level
        /// values such as name, brand, units, stock limits and the UDF text fields are shared by
        /// every row. The price, code, barcode, spec and big-unit price parameters are only
        /// starting values, because the loop overwrites them from each row. Returns true only when
        /// every row and its opening stock and picture were saved; on false the caller rolls the
        /// transaction back.
        /// </summary>
        private bool SaveMultiSpec(MySqlTransaction transaction, string strBrandID,
            string strGoodsName, string strGoodsCode, string strBarcode, 
            string strModel, string strProductionPalceID, 
            string strGradeID, string strPurchasePrice, 
            string strRetailPrice, string strWholesalePrice, 
            string strSmallUnitID, string strBigUnitID, 
            string strConversionRate, string strMinStock,
            string strMaxStock, string strSupplierID, string strOther, 
            string strUDF1, string strUDF2, string strUDF3, 
            string strUDF4, string strUDF5, string strIsMultiSpec, 
            string strSpec, string strEanbledDoubleUnits, 
            string strPurchasePriceBigUnit, string strRetailPriceBigUnit, 
            string strWholesalePriceBigUnit)
        {
            string strSQL = null;
            // Stays false unless the loop finishes, so any early return or caught exception yields
            // false.
            bool blnOK = false;
            string strUDFPrice1;
            string strUDFPrice2;
            string strUDFPrice3;
            string strUDFPrice4;
            string strUDFPrice5;
            string strUDFPrice1BigUnit;
            string strUDFPrice2BigUnit;
            string strUDFPrice3BigUnit;
            string strUDFPrice4BigUnit;
            string strUDFPrice5BigUnit;
            // Holds the id of the row being written: the row's GoodsID on update, or the id looked
            // up by goods code after an insert.
            string strGoodsID = null;
            string strRemark = null;

            try
            {
                // A multi-spec item with no spec rows is refused with a message, and no SQL has
                // run yet.
                if (mlstSpecSource.Count <= 0)
                {
                    MessageBox.Show(MyClass.PblFunction.ReadTextFromLanguage("30064"));
                    return false;
                }
                // All rows of one multi-spec item share a group id. ADD always makes a new one
                // from name and model; MODIFY keeps the current group and only makes one when none
                // is set.
                if (mintOPType == Mode.OPType.ADD)
                {
                    mstrCurGroupID = CreateGroupID(strGoodsName, strModel);
                }
                else if (mintOPType == Mode.OPType.MODIFY)
                {
                    // A null group id while modifying gets a new id built the same way as in ADD,
                    // so the rows written below never carry a null group.
                    if (mstrCurGroupID == null)
                    {
                        mstrCurGroupID = CreateGroupID(strGoodsName, strModel);
                    }
                }
                else
                {
                    // Any operation type other than ADD or MODIFY saves nothing.
                    return false;
                }
                // Runs before any row is inserted or updated, and a false result stops the save so
                // the caller can roll back whatever it did.
                if (DeleteGoodsForNoNeedForEdit() == false)
                {
                    return false;
                }
                //对于批量修改时,可能会删除商品的分类ID
                if (mstrCurCategoryID.Length <= 0)
                {
                    // An empty category id is replaced with the id GetOtherCategoryID returns for
                    // the current owner. Every row of this save then uses that category.
                    mstrCurCategoryID = MyClass.GoodsClass.GetOtherCategoryID(MyClass.Var.gstrOwnerID);
                }
                //根据规格数据列表中的数据进行保存
                string strSpecID1;
                string strSpecID2;
                string strSpecID3;
                string strSpecTypeID1;
                string strSpecTypeID2;
                string strSpecTypeID3;
                string strHasSpecID1;
                string strHasSpecID2;
                string strHasSpecID3;
                // True means the row already has a goods record and is updated by its GoodsID.
                // False means a new record is inserted. The value is set again for each row.
                bool blnExistData = false;
                for (int i = 0; i < mlstSpecSource.Count; i++)
                {
                    // The three spec slots are reset to "0" on every pass so values from the
                    // previous row never carry over into a row that has fewer specs.
                    strHasSpecID1 = "0";
                    strHasSpecID2 = "0";
                    strHasSpecID3 = "0";

                    strSpecTypeID1 = "0";
                    strSpecTypeID2 = "0";
                    strSpecTypeID3 = "0";

                    strSpecID1 = "0";
                    strSpecID2 = "0";
                    strSpecID3 = "0";

                    // A null remark becomes an empty string before SngQuote puts it into the SQL
                    // text.
                    strRemark = mlstSpecSource[i].Remark;
                    if (strRemark == null)
                    {
                        strRemark = "";
                    }
                    //判断对某个规格的商品是否在数据库里已经存在了数据
                    blnExistData = false;
                    // Every row must carry its own goods code. One row without a code stops the
                    // whole save, and rows already written in this pass are rolled back by the
                    // caller.
                    if (mlstSpecSource[i].GoodsCode == null || mlstSpecSource[i].GoodsCode.Length <= 0)
                    {
                        MessageBox.Show(MyClass.PblFunction.ReadTextFromLanguage("30065"));
                        return false;
                    }
                    // When adding, a row's code may not match any stored goods code at all. The
                    // message appends the clashing code in parentheses.
                    if (mintOPType == Mode.OPType.ADD)
                    {
                        blnExistData = false;
                        //商品代码不能有相同的
                        if (MyClass.GoodsClass.ExistGoodsCode(mlstSpecSource[i].GoodsCode, false, null))
                        {
                            MessageBox.Show(MyClass.PblFunction.ReadTextFromLanguage("30048") + "(" + mlstSpecSource[i].GoodsCode + ")");
                            return false;
                        }
                    }
                    else if (mintOPType == Mode.OPType.MODIFY)
                    {
                        //批量修改时,如果原来没有规格数据,就不能有问题
                        blnExistData = ExistGoodsDataBefore(i);
                        // A row that already exists is checked with true and its own GoodsID, the
                        // same form btnSave_Click uses with mstrCurGoodsID for a modified
                        // single-spec item. A row new to this edit is checked against every code,
                        // as in ADD.
                        if (blnExistData == true)
                        {
                            //商品代码不能与其它商品相同
                            if (MyClass.GoodsClass.ExistGoodsCode(mlstSpecSource[i].GoodsCode, true, mlstSpecSource[i].GoodsID))
                            {
                                MessageBox.Show(MyClass.PblFunction.ReadTextFromLanguage("30048") + "\n" + mlstSpecSource[i].GoodsCode);
                                return false;
                            }
                        }
                        else
                        {
                            //商品代码不能与其它商品相同
                            if (MyClass.GoodsClass.ExistGoodsCode(mlstSpecSource[i].GoodsCode, false, null))
                            {
                                MessageBox.Show(MyClass.PblFunction.ReadTextFromLanguage("30048") + "\n" + mlstSpecSource[i].GoodsCode);
                                return false;
                            }
                        }
                    }
                    // Prices come from the row, not the form. An empty or null value is stored as
                    // "0", so a row with RetailPrice "" saves retail_price 0.
                    strPurchasePrice = mlstSpecSource[i].PurchasePrice;
                    if (strPurchasePrice == null || strPurchasePrice.Length <= 0)
                    {
                        strPurchasePrice = "0";
                    }
                    strRetailPrice = mlstSpecSource[i].RetailPrice;
                    if (strRetailPrice == null || strRetailPrice.Length <= 0)
                    {
                        strRetailPrice = "0";
                    }
                    strWholesalePrice = mlstSpecSource[i].WholeSalePrice;
                    if (strWholesalePrice == null || strWholesalePrice.Length <= 0)
                    {
                        strWholesalePrice = "0";
                    }
                    // The row's code replaces the strGoodsCode argument, which btnSave_Click
                    // passes as null for multi-spec items. The same code is used to look up the
                    // new goods id after an insert.
                    strGoodsCode = mlstSpecSource[i].GoodsCode;
                    strBarcode = mlstSpecSource[i].Barcode;
                    if (strBarcode == null)
                    {
                        strBarcode = "";
                    }
                    // Model comes from the form and is the same for every row; only null is
                    // replaced, since SngQuote builds it into the SQL text.
                    if (strModel == null)
                    {
                        strModel = "";
                    }
                    // The spec text is rebuilt from row i by GetMultiSpecText, replacing whatever
                    // strSpec held.
                    strSpec = GetMultiSpecText(i);
                    // The flag is "1" only when btnSave_Click found two units enabled, and
                    // int.Parse throws on anything that is not an integer. With the flag at 0, the
                    // passed big-unit prices are kept, and btnSave_Click leaves them at "0" for
                    // multi-spec items.
                    if (int.Parse(strEanbledDoubleUnits) == 1)
                    {
                        strPurchasePriceBigUnit = mlstSpecSource[i].PurchasePriceBigUnit;
                        strRetailPriceBigUnit = mlstSpecSource[i].RetailPriceBigUnit;
                        strWholesalePriceBigUnit = mlstSpecSource[i].WholeSalePriceBigUnit;
                    }
                    if (strPurchasePriceBigUnit == null || strPurchasePriceBigUnit.Length <= 0)
                    {
                        strPurchasePriceBigUnit = "0";
                    }
                    if (strRetailPriceBigUnit == null || strRetailPriceBigUnit.Length <= 0)
                    {
                        strRetailPriceBigUnit = "0";
                    }
                    if (strWholesalePriceBigUnit == null || strWholesalePriceBigUnit.Length <= 0)
                    {
                        strWholesalePriceBigUnit = "0";
                    }
                    // Each of the three slots is used only when its SpecID is not null. A row with
                    // SpecID1 and SpecID2 set and SpecID3 null saves has_spec_id flags 1, 1, 0,
                    // and the third type and id stay "0".
                    if (mlstSpecSource[i].SpecID1 != null)
                    {
                        strHasSpecID1 = "1";
                        strSpecTypeID1 = mlstSpecSource[i].SpecTypeID1;
                        strSpecID1 = mlstSpecSource[i].SpecID1;
                    }
                    if (mlstSpecSource[i].SpecID2 != null)
                    {
                        strHasSpecID2 = "1";
                        strSpecTypeID2 = mlstSpecSource[i].SpecTypeID2;
                        strSpecID2 = mlstSpecSource[i].SpecID2;
                    }
                    if (mlstSpecSource[i].SpecID3 != null)
                    {
                        strHasSpecID3 = "1";
                        strSpecTypeID3 = mlstSpecSource[i].SpecTypeID3;
                        strSpecID3 = mlstSpecSource[i].SpecID3;
                    }
                    // The five UDF prices are never taken from the form for multi-spec items; each
                    // comes from the row and defaults to "0" when empty.
                    strUDFPrice1 = mlstSpecSource[i].UDFPrice1;
                    if (strUDFPrice1 == null || strUDFPrice1.Length <= 0)
                    {
                        strUDFPrice1 = "0";
                    }
                    strUDFPrice2 = mlstSpecSource[i].UDFPrice2;
                    if (strUDFPrice2 == null || strUDFPrice2.Length <= 0)
                    {
                        strUDFPrice2 = "0";
                    }
                    strUDFPrice3 = mlstSpecSource[i].UDFPrice3;
                    if (strUDFPrice3 == null || strUDFPrice3.Length <= 0)
                    {
                        strUDFPrice3 = "0";
                    }
                    strUDFPrice4 = mlstSpecSource[i].UDFPrice4;
                    if (strUDFPrice4 == null || strUDFPrice4.Length <= 0)
                    {
                        strUDFPrice4 = "0";
                    }
                    strUDFPrice5 = mlstSpecSource[i].UDFPrice5;
                    if (strUDFPrice5 == null || strUDFPrice5.Length <= 0)
                    {
                        strUDFPrice5 = "0";
                    }
                    // The big-unit UDF prices are read from the row whatever the double-units flag
                    // is, and default to "0" when empty.
                    strUDFPrice1BigUnit = mlstSpecSource[i].UDFPrice1BigUnit;
                    if (strUDFPrice1BigUnit == null || strUDFPrice1BigUnit.Length <= 0)
                    {
                        strUDFPrice1BigUnit = "0";
                    }
                    strUDFPrice2BigUnit = mlstSpecSource[i].UDFPrice2BigUnit;
                    if (strUDFPrice2BigUnit == null || strUDFPrice2BigUnit.Length <= 0)
                    {
                        strUDFPrice2BigUnit = "0";
                    }
                    strUDFPrice3BigUnit = mlstSpecSource[i].UDFPrice3BigUnit;
                    if (strUDFPrice3BigUnit == null || strUDFPrice3BigUnit.Length <= 0)
                    {
                        strUDFPrice3BigUnit = "0";
                    }
                    strUDFPrice4BigUnit = mlstSpecSource[i].UDFPrice4BigUnit;
                    if (strUDFPrice4BigUnit == null || strUDFPrice4BigUnit.Length <= 0)
                    {
                        strUDFPrice4BigUnit = "0";
                    }
                    strUDFPrice5BigUnit = mlstSpecSource[i].UDFPrice5BigUnit;
                    if (strUDFPrice5BigUnit == null || strUDFPrice5BigUnit.Length <= 0)
                    {
                        strUDFPrice5BigUnit = "0";
                    }

                    // Text columns go into the SQL through SngQuote. These are name, code,
                    // barcode, model, remark, other, udf1 to udf5 and spec. Ids, prices, flags,
                    // group id and owner id are bound as parameters that are added after the
                    // statement is built.
                    if (blnExistData == false)
                    {
                        // The column list and the value list below must stay in the same order,
                        // because the values are matched to columns by position.
                        strSQL = "insert goods(goods_name,goods_code,barcode,model,category_id,production_place_id,grade_id,purchase_price,retail_price,wholesale_price,small_unit_id,big_unit_id,unit_conversion_rate,min_stock,max_stock,remark,supplier_id,other,udf1,udf2,udf3,udf4,udf5,is_multi_spec,spec,enabled_double_units,purchase_price_big_unit,retail_price_big_unit,wholesale_price_big_unit,group_id,has_spec_id_1,spec_type_id_1,spec_id_1,has_spec_id_2,spec_type_id_2,spec_id_2,has_spec_id_3,spec_type_id_3,spec_id_3,brand_id,udf_price1,udf_price2,udf_price3,udf_price4,udf_price5,udf_price1_big_unit,udf_price2_big_unit,udf_price3_big_unit,udf_price4_big_unit,udf_price5_big_unit,owner_id)";
                        // The parameter names here must match the AddWithValue calls below. A name
                        // missing from either side makes the command fail when it runs.
                        strSQL = strSQL + "value(" + MyClass.PblFunction.SngQuote(strGoodsName) + "," + MyClass.PblFunction.SngQuote(strGoodsCode) + "," + MyClass.PblFunction.SngQuote(strBarcode) + "," + MyClass.PblFunction.SngQuote(strModel) + ",@category_id,@production_place_id,@grade_id,@purchase_price,@retail_price,@wholesale_price,@small_unit_id,@big_unit_id,@unit_conversion_rate,@min_stock,@max_stock," + MyClass.PblFunction.SngQuote(strRemark) + ",@supplier_id," + MyClass.PblFunction.SngQuote(strOther) + "," + MyClass.PblFunction.SngQuote(strUDF1) + "," + MyClass.PblFunction.SngQuote(strUDF2) + "," + MyClass.PblFunction.SngQuote(strUDF3) + "," + MyClass.PblFunction.SngQuote(strUDF4) + "," + MyClass.PblFunction.SngQuote(strUDF5) + ",@is_multi_spec," + MyClass.PblFunction.SngQuote(strSpec) + ",@enabled_double_units,@purchase_price_big_unit,@retail_price_big_unit,@wholesale_price_big_unit,@group_id,@has_spec_id_1,@spec_type_id_1,@spec_id_1,@has_spec_id_2,@spec_type_id_2,@spec_id_2,@has_spec_id_3,@spec_type_id_3,@spec_id_3,@brand_id,@udf_price1,@udf_price2,@udf_price3,@udf_price4,@udf_price5,@udf_price1_big_unit,@udf_price2_big_unit,@udf_price3_big_unit,@udf_price4_big_unit,@udf_price5_big_unit,@owner_id)";
                    }
                    else
                    {
                        // Existing rows are updated by their stored GoodsID. group_id is not in
                        // the SET list, so an updated row keeps the group it already had.
                        strGoodsID = mlstSpecSource[i].GoodsID;
                        strSQL = "update goods set ";
                        strSQL = strSQL + " goods_name=" + MyClass.PblFunction.SngQuote(strGoodsName);
                        strSQL = strSQL + ", goods_code =" + MyClass.PblFunction.SngQuote(strGoodsCode);
                        strSQL = strSQL + ", barcode =" + MyClass.PblFunction.SngQuote(strBarcode);
                        strSQL = strSQL + ", model=" + MyClass.PblFunction.SngQuote(strModel);
                        strSQL = strSQL + ", category_id=@category_id";
                        strSQL = strSQL + ", production_place_id=@production_place_id";
                        strSQL = strSQL + ", grade_id=@grade_id";
                        strSQL = strSQL + ", purchase_price =@purchase_price";
                        strSQL = strSQL + ", retail_price =@retail_price";
                        strSQL = strSQL + ", wholesale_price=@wholesale_price";
                        strSQL = strSQL + ", small_unit_id=@small_unit_id";
                        strSQL = strSQL + ", big_unit_id=@big_unit_id";
                        strSQL = strSQL + ", unit_conversion_rate =@unit_conversion_rate";
                        strSQL = strSQL + ", min_stock =@min_stock";
                        strSQL = strSQL + ", max_stock=@max_stock";
                        strSQL = strSQL + ", remark=" + MyClass.PblFunction.SngQuote(strRemark);
                        strSQL = strSQL + ", supplier_id=@supplier_id";
                        strSQL = strSQL + ", other=" + MyClass.PblFunction.SngQuote(strOther);
                        strSQL = strSQL + ", udf1=" + MyClass.PblFunction.SngQuote(strUDF1);
                        strSQL = strSQL + ", udf2=" + MyClass.PblFunction.SngQuote(strUDF2);
                        strSQL = strSQL + ", udf3=" + MyClass.PblFunction.SngQuote(strUDF3);
                        strSQL = strSQL + ", udf4=" + MyClass.PblFunction.SngQuote(strUDF4);
                        strSQL = strSQL + ", udf5=" + MyClass.PblFunction.SngQuote(strUDF5);
                        strSQL = strSQL + ", is_multi_spec=@is_multi_spec";
                        strSQL = strSQL + ", spec=" + MyClass.PblFunction.SngQuote(strSpec);
                        strSQL = strSQL + ",has_spec_id_1 =@has_spec_id_1";
                        strSQL = strSQL + ",spec_type_id_1 = @spec_type_id_1";
                        strSQL = strSQL + ",spec_id_1 = @spec_id_1";
                        strSQL = strSQL + ",has_spec_id_2 =@has_spec_id_2";
                        strSQL = strSQL + ",spec_type_id_2 = @spec_type_id_2";
                        strSQL = strSQL + ",spec_id_2 = @spec_id_2";
                        strSQL = strSQL + ",has_spec_id_3 =@has_spec_id_3";
                        strSQL = strSQL + ",spec_type_id_3 = @spec_type_id_3";
                        strSQL = strSQL + ",spec_id_3 = @spec_id_3";
                        strSQL = strSQL + ", enabled_double_units=@enabled_double_units";
                        strSQL = strSQL + ", purchase_price_big_unit=@purchase_price_big_unit";
                        strSQL = strSQL + ", retail_price_big_unit=@retail_price_big_unit";
                        strSQL = strSQL + ", wholesale_price_big_unit=@wholesale_price_big_unit";
                        strSQL = strSQL + ",brand_id=@brand_id";
                        strSQL = strSQL + ",udf_price1=@udf_price1";
                        strSQL = strSQL + ",udf_price2=@udf_price2";
                        strSQL = strSQL + ",udf_price3=@udf_price3";
                        strSQL = strSQL + ",udf_price4=@udf_price4";
                        strSQL = strSQL + ",udf_price5=@udf_price5";
                        strSQL = strSQL + ",udf_price1_big_unit=@udf_price1_big_unit";
                        strSQL = strSQL + ",udf_price2_big_unit=@udf_price2_big_unit";
                        strSQL = strSQL + ",udf_price3_big_unit=@udf_price3_big_unit";
                        strSQL = strSQL + ",udf_price4_big_unit=@udf_price4_big_unit";
                        strSQL = strSQL + ",udf_price5_big_unit=@udf_price5_big_unit";
                        strSQL = strSQL + ", remark=" + MyClass.PblFunction.SngQuote(strRemark);
                        // The owner filter limits the update to rows of the current owner. A
                        // goods_id of another owner matches nothing and leaves the row unchanged.
                        strSQL = strSQL + " where goods_id=@goods_id and owner_id=@owner_id";
                    }
                    // The command runs on the shared connection and joins the caller's
                    // transaction, so every row written here is committed or rolled back as one
                    // unit.
                    MySqlCommand mCmd = new MySqlCommand();
                    mCmd.Connection = MyClass.MysqlClass.Connection;
                    mCmd.Transaction = transaction;
                    mCmd.CommandText = strSQL;
                    // Both the insert and the update use the same parameter set. The category id
                    // is the one that may have been replaced above.
                    mCmd.Parameters.AddWithValue("@category_id", GetParamValue(mstrCurCategoryID));
                    mCmd.Parameters.AddWithValue("@production_place_id", GetParamValue(strProductionPalceID));
                    mCmd.Parameters.AddWithValue("@grade_id", GetParamValue(strGradeID));
                    mCmd.Parameters.AddWithValue("@purchase_price", GetParamValue(strPurchasePrice));
                    mCmd.Parameters.AddWithValue("@retail_price", GetParamValue(strRetailPrice));
                    mCmd.Parameters.AddWithValue("@wholesale_price", GetParamValue(strWholesalePrice));
                    mCmd.Parameters.AddWithValue("@small_unit_id", GetParamValue(strSmallUnitID));
                    mCmd.Parameters.AddWithValue("@big_unit_id", GetParamValue(strBigUnitID));
                    mCmd.Parameters.AddWithValue("@unit_conversion_rate", GetParamValue(strConversionRate));
                    mCmd.Parameters.AddWithValue("@min_stock", GetParamValue(strMinStock));
                    mCmd.Parameters.AddWithValue("@max_stock", GetParamValue(strMaxStock));
                    mCmd.Parameters.AddWithValue("@supplier_id", GetParamValue(strSupplierID));
                    mCmd.Parameters.AddWithValue("@is_multi_spec", GetParamValue(strIsMultiSpec));
                    mCmd.Parameters.AddWithValue("@enabled_double_units", GetParamValue(strEanbledDoubleUnits));
                    mCmd.Parameters.AddWithValue("@purchase_price_big_unit", GetParamValue(strPurchasePriceBigUnit));
                    mCmd.Parameters.AddWithValue("@retail_price_big_unit", GetParamValue(strRetailPriceBigUnit));
                    mCmd.Parameters.AddWithValue("@wholesale_price_big_unit", GetParamValue(strWholesalePriceBigUnit));
                    // The group id is bound as is, not through GetParamValue, and every row
                    // written in this call gets the same value.
                    mCmd.Parameters.AddWithValue("@group_id", mstrCurGroupID);
                    mCmd.Parameters.AddWithValue("@has_spec_id_1", GetParamValue(strHasSpecID1));
                    mCmd.Parameters.AddWithValue("@spec_type_id_1", GetParamValue(strSpecTypeID1));
                    mCmd.Parameters.AddWithValue("@spec_id_1", GetParamValue(strSpecID1));
                    mCmd.Parameters.AddWithValue("@has_spec_id_2", GetParamValue(strHasSpecID2));
                    mCmd.Parameters.AddWithValue("@spec_type_id_2", GetParamValue(strSpecTypeID2));
                    mCmd.Parameters.AddWithValue("@spec_id_2", GetParamValue(strSpecID2));
                    mCmd.Parameters.AddWithValue("@has_spec_id_3", GetParamValue(strHasSpecID3));
                    mCmd.Parameters.AddWithValue("@spec_type_id_3", GetParamValue(strSpecTypeID3));
                    mCmd.Parameters.AddWithValue("@spec_id_3", GetParamValue(strSpecID3));
                    mCmd.Parameters.AddWithValue("@brand_id", GetParamValue(strBrandID));
                    mCmd.Parameters.AddWithValue("@udf_price1", GetParamValue(strUDFPrice1));
                    mCmd.Parameters.AddWithValue("@udf_price2", GetParamValue(strUDFPrice2));
                    mCmd.Parameters.AddWithValue("@udf_price3", GetParamValue(strUDFPrice3));
                    mCmd.Parameters.AddWithValue("@udf_price4", GetParamValue(strUDFPrice4));
                    mCmd.Parameters.AddWithValue("@udf_price5", GetParamValue(strUDFPrice5));
                    mCmd.Parameters.AddWithValue("@udf_price1_big_unit", GetParamValue(strUDFPrice1BigUnit));
                    mCmd.Parameters.AddWithValue("@udf_price2_big_unit", GetParamValue(strUDFPrice2BigUnit));
                    mCmd.Parameters.AddWithValue("@udf_price3_big_unit", GetParamValue(strUDFPrice3BigUnit));
                    mCmd.Parameters.AddWithValue("@udf_price4_big_unit", GetParamValue(strUDFPrice4BigUnit));
                    mCmd.Parameters.AddWithValue("@udf_price5_big_unit", GetParamValue(strUDFPrice5BigUnit));
                    // The owner id from MyClass.Var is bound raw. It scopes the update and is
                    // stored as a column on insert.
                    mCmd.Parameters.AddWithValue("@owner_id", MyClass.Var.gstrOwnerID);
                    if (blnExistData == true)
                    {
                        // @goods_id is only bound for the update, since the insert text does not
                        // reference it.
                        mCmd.Parameters.AddWithValue("@goods_id", GetParamValue(strGoodsID));
                    }
                    // Only a negative affected-row count counts as failure. An update that matches
                    // no row returns 0 and the loop carries on.
                    if (mCmd.ExecuteNonQuery() < 0)
                    {
                        return false;
                    }
                    // Existing rows keep their GoodsID. New rows are found by code and owner after
                    // the insert, which depends on the code check above keeping codes unique.
                    if (blnExistData == true)
                    {
                        strGoodsID = mlstSpecSource[i].GoodsID;
                    }
                    else
                    {
                        // The lookup runs on the same connection as the uncommitted insert. The id
                        // it returns then keys the opening stock and picture saves for this row.
                        strGoodsID = MyClass.GoodsClass.GetGoodsID(strGoodsCode, MyClass.Var.gstrOwnerID);
                    }
                    //保存期初数据
                    if (SaveInitialDataMultiSpec(transaction, strGoodsID, i) == false)
                    {
                        return false;
                    }

                    //保存图片

                    if (mlstSpecSource[i].NeedToSavePic == true)
                    {
                        // A row's picture is written only when the row is flagged NeedToSavePic.
                        // Its own small and large image bytes are passed, along with the current
                        // operation type.
                        if (SavePic(transaction, mintOPType, strGoodsID, mlstSpecSource[i].bytesPicSmall, mlstSpecSource[i].bytesPicBig) == false)
                        {
                            return false;
                        }
                    }
                }

                // Reached only after every row, with its opening stock and picture, has been
                // saved.
                blnOK = true;
            }
            catch (Exception ss)
            {
                // An exception is shown to the user and swallowed. The method returns false, so
                // the caller's transaction is rolled back.
                MessageBox.Show(ss.Message);
            }
            return blnOK;
        }
        /// <summary>
        /// 保存期初库存数据(为多规格商品时)
        /// </summary>
        /// <param name="transaction"></param>
        /// <param name="strGoodsID"></param>
        /// <returns></returns>
        private bool SaveInitialDataMultiSpec(MySqlTransaction transaction, string strGoodsID, int intIndex)
        {
            //期初库存表
            string strSQL;
            // intOwner is the loop index over colInitial of the spec row at intIndex; each entry
            // is one warehouse's opening stock.
            int intOwner;
            decimal decInitialQty = 0;
            decimal decInitialUnitCost;
            decimal decInitialAmount = 0;
            bool blnOK = false;
            try
            {
                // Existing opening-stock rows for this goods and owner are deleted first, so a
                // save replaces them instead of adding duplicates. For a newly inserted goods this
                // deletes nothing.
                strSQL = "delete from goods_initial where goods_id=@goods_id and owner_id=@owner_id";
                MySqlCommand mCmd = new MySqlCommand();
                mCmd.Connection = MyClass.MysqlClass.Connection;
                mCmd.Transaction = transaction;
                mCmd.CommandText = strSQL;
                mCmd.Parameters.AddWithValue("@goods_id", GetParamValue(strGoodsID));
                mCmd.Parameters.AddWithValue("@owner_id", MyClass.Var.gstrOwnerID);
                if (mCmd.ExecuteNonQuery() < 0)
                {
                    return false;
                }

                // One goods_initial row is inserted per colInitial entry. An empty collection
                // leaves no rows, and the goods totals below are then 0.
                for (intOwner = 0; intOwner < mlstSpecSource[intIndex].colInitial.Count; intOwner++)
                {
                    // location is copied from the first goods_location row matching this goods and
                    // warehouse; when none exists the subquery gives NULL.
                    strSQL = "insert into goods_initial(owner_id,goods_id,warehouse_id,initial_qty,initial_qty_small_unit,initial_unit_cost,initial_amount,location) values(@owner_id,@goods_id,@warehouse_id,@initial_qty,@initial_qty_small_unit,@initial_unit_cost,@initial_amount,(select location from goods_location where goods_id=@goods_id and warehouse_id=@warehouse_id limit 1))";
                    mCmd = new MySqlCommand();
                    mCmd.Connection = MyClass.MysqlClass.Connection;
                    mCmd.Transaction = transaction;
                    mCmd.CommandText = strSQL;
                    mCmd.Parameters.AddWithValue("@owner_id", MyClass.Var.gstrOwnerID);
                    mCmd.Parameters.AddWithValue("@goods_id", GetParamValue(strGoodsID));
                    mCmd.Parameters.AddWithValue("@warehouse_id", mlstSpecSource[intIndex].colInitial[intOwner].WarehouseID);
                    mCmd.Parameters.AddWithValue("@initial_qty", mlstSpecSource[intIndex].colInitial[intOwner].InitialQty);
                    // initial_qty_small_unit is bound to the same InitialQty value as initial_qty.
                    mCmd.Parameters.AddWithValue("@initial_qty_small_unit", mlstSpecSource[intIndex].colInitial[intOwner].InitialQty);
                    mCmd.Parameters.AddWithValue("@initial_unit_cost", mlstSpecSource[intIndex].colInitial[intOwner].UnitCost);
                    mCmd.Parameters.AddWithValue("@initial_amount", mlstSpecSource[intIndex].colInitial[intOwner].Amount);
                    if (mCmd.ExecuteNonQuery() < 0)
                    {
                        return false;
                    }
                    // The quantity and amount strings are parsed for the totals after each insert.
                    // A value that is not a number throws, the catch returns false, and the caller
                    // rolls back.
                    decInitialQty = decInitialQty + decimal.Parse(mlstSpecSource[intIndex].colInitial[intOwner].InitialQty);
                    decInitialAmount = decInitialAmount + decimal.Parse(mlstSpecSource[intIndex].colInitial[intOwner].Amount);
                }

                // The unit cost is the amount-weighted average. Warehouses with quantity 10 and
                // amount 50, and quantity 5 and amount 40, give totals 15 and 90, so the unit cost
                // is 6.
                if (decInitialQty != 0)
                {
                    decInitialUnitCost = decInitialAmount / decInitialQty;
                }
                else
                {
                    // A total quantity of zero, including quantities that cancel out, gives a cost
                    // of 0 instead of dividing by zero.
                    decInitialUnitCost = 0;
                }
                //保存到主表中
                strSQL = "update goods set \t" +
                    "initial_qty=@initial_qty,initial_unit_cost=@initial_unit_cost,initial_amount=@initial_amount where goods_id=@goods_id";
                // The summed quantity, average cost and total amount are written back onto the
                // goods row, matched by goods_id only.
                mCmd = new MySqlCommand();
                mCmd.Connection = MyClass.MysqlClass.Connection;
                mCmd.Transaction = transaction;
                mCmd.CommandText = strSQL;
                mCmd.Parameters.AddWithValue("@initial_qty", decInitialQty);
                mCmd.Parameters.AddWithValue("@initial_unit_cost", decInitialUnitCost);
                mCmd.Parameters.AddWithValue("@initial_amount", decInitialAmount);
                mCmd.Parameters.AddWithValue("@goods_id", GetParamValue(strGoodsID));
                if (mCmd.ExecuteNonQuery() < 0)
                {
                    return false;
                }
                // True only after the delete, every warehouse insert and the totals update have
                // all run.
                blnOK = true;
            }
            catch (Exception ss)
            {
                // Errors are shown to the user and swallowed; false tells SaveMultiSpec to stop.
                MessageBox.Show(ss.Message);
            }
            return blnOK;
        }
        /// <summary>
        /// Save button handler. It checks every form field before opening a transaction, so a
        /// failed check returns with nothing to undo. The data is then written through the
        /// single-spec or multi-spec path. The finally block owns the outcome: it commits when
        /// blnResult is true, otherwise rolls back, and closes the connection in every case.
        /// </summary>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            FileStream filePic = null;
            System.Drawing.Image drawPic = null;
            string strIsMultiSpec = "0";
            string strSpec = "";
            // Optional ids start as the string "NULL" and keep it when their combo box is empty;
            // they are later passed through GetParamValue.
            string strBrandID = "NULL";
            string strGoodsID = null;
            MySqlTransaction mysqlTransaction = null;
            bool blnResult = false;
            bool blnBeginTrans = false;
            try
            {
                // The shared connection is closed at the start; each branch of the finally block
                // closes it again.
                MyClass.MysqlClass.CloseCnn();
                // When IsOverRestrictedQtyOfOthers reports true for "goods", the handler returns
                // silently before any check or write.
                if (MyClass.SysFunction.IsOverRestrictedQtyOfOthers("goods", true))
                {
                    return;
                }
                if (cboBrand.Text.Trim().ToString().Length > 0)
                {
                    //品牌ID
                    strBrandID = GetBrandID(cboBrand);
                }
                //商品名称
                string strGoodsName = txtGoodsName.Text.Trim().ToString();
                // An empty name stops the save. No transaction exists yet, so the finally block
                // only closes the connection.
                if (strGoodsName.Length <= 0)
                {
                    MessageBox.Show(MyClass.PblFunction.ReadTextFromLanguage("30066"));
                    return;
                }
                //商品编号
                string strGoodsCode;
                // For a single-spec item the code comes from the form and must be unique, except
                // that in MODIFY the item's own mstrCurGoodsID is excluded.
                if (rdobtnSingleSpec.IsChecked == true)
                {
                    strGoodsCode = txtGoodsCode.Text.Trim().ToString();
                    if (strGoodsCode.Length <= 0)
                    {
                        MessageBox.Show(MyClass.PblFunction.ReadTextFromLanguage("30065"));
                        return;
                    }
                    //商品代码不能有相同的
                    if (mintOPType == Mode.OPType.ADD)
                    {
                        if (MyClass.GoodsClass.ExistGoodsCode(strGoodsCode, false, null))
                        {
                            MessageBox.Show(MyClass.PblFunction.ReadTextFromLanguage("30044"));
                            return;
                        }
                    }
                    else if (mintOPType == Mode.OPType.MODIFY)
                    {
                        // Modifying checks the code with true and mstrCurGoodsID; the same code
                        // check inside SaveMultiSpec uses each row's own GoodsID.
                        if (MyClass.GoodsClass.ExistGoodsCode(strGoodsCode, true, mstrCurGoodsID))
                        {
                            MessageBox.Show(MyClass.PblFunction.ReadTextFromLanguage("30044"));
                            return;
                        }
                    }
                    strIsMultiSpec = "0";
                    strSpec = txtSingleSpec.Text.Trim().ToString();
                }
                else
                {
                    //复杂规格商品,内容在规格表中
                    strIsMultiSpec = "1";
                    // Multi-spec items have no form-level code; SaveMultiSpec requires and checks
                    // a code on each spec row.
                    strGoodsCode = null;
                }

                //商品条码
                string strBarcode = txtBarcode.Text.Trim().ToString();
                //型号
                string strModel = txtModel.Text.Trim().ToString();

                //产地分类ID
                string strProductionPalceID = "NULL";
                // Production place and grade ids are looked up only when their combo text is not
                // empty; otherwise they stay "NULL".
                if (cboProductionPlace.Text.Trim().ToString().Length > 0)
                {
                    strProductionPalceID = GetProductionPlaceID(cboProductionPlace);
                }

                //级别ID
                string strGradeID = "NULL";
                if (cboGrade.Text.Trim().ToString().Length > 0)
                {
                    strGradeID = GetGradeID(cboGrade);
                }

                //进价
                string strPurchasePrice = txtPurchasePrice.Text.Trim().ToString();
                // Empty prices become "0", unlike the stock limits below, which become "NULL".
                if (strPurchasePrice.Length <= 0)
                {
                    strPurchasePrice = "0";
                }

                //零售价
                string strRetailPrice = txtRetailPrice.Text.Trim().ToString();
                if (strRetailPrice.Length <= 0)
                {
                    strRetailPrice = "0";
                }

                //批发价
                string strWholesalePrice = txtWholesalePrice.Text.Trim().ToString();
                if (strWholesalePrice.Length <= 0)
                {
                    strWholesalePrice = "0";
                }
                //自定义价格1
                string strUDFPrice1 = txtUDFPrice1.Text.Trim().ToString();
                if (strUDFPrice1.Length <= 0)
                {
                    strUDFPrice1 = "0";
                }
                //自定义价格2
                string strUDFPrice2 = txtUDFPrice2.Text.Trim().ToString();
                if (strUDFPrice2.Length <= 0)
                {
                    strUDFPrice2 = "0";
                }
                //自定义价格3
                string strUDFPrice3 = txtUDFPrice3.Text.Trim().ToString();
                if (strUDFPrice3.Length <= 0)
                {
                    strUDFPrice3 = "0";
                }
                //自定义价格4
                string strUDFPrice4 = txtUDFPrice4.Text.Trim().ToString();
                if (strUDFPrice4.Length <= 0)
                {
                    strUDFPrice4 = "0";
                }
                //自定义价格5
                string strUDFPrice5 = txtUDFPrice5.Text.Trim().ToString();
                if (strUDFPrice5.Length <= 0)
                {
                    strUDFPrice5 = "0";
                }

                //小单位ID
                string strSmallUnitID = null;
                // A small unit is required for every item, whether single-spec or multi-spec.
                if (cboSmallUnit.Text.Trim().ToString().Length <= 0)
                {
                    MessageBox.Show(MyClass.PblFunction.ReadTextFromLanguage("30067"));
                    return;
                }
                // The small unit id is taken after the empty check, and is later compared with the
                // big unit id.
                strSmallUnitID = GetUnitID(cboSmallUnit);

                //大单位ID
                string strBigUnitID = "NULL";
                // These defaults are what gets saved when two units are disabled: no big unit, no
                // conversion rate, flag "0" and every big-unit price "0".
                string strConversionRate = "NULL";
                string strEanbledDoubleUnits = "0";
                string strPurchasePriceBigUnit = "0";
                string strRetailPriceBigUnit = "0";
                string strWholesalePriceBigUnit = "0";
                string strUDFPrice1BigUnit = "0";
                string strUDFPrice2BigUnit = "0";
                string strUDFPrice3BigUnit = "0";
                string strUDFPrice4BigUnit = "0";
                string strUDFPrice5BigUnit = "0";
                
                // With two units on, a big unit and a rate are both required. The ids and rate are
                // read first, but the flag only turns to "1" after the rate is shown to be
                // non-zero.
                if ((chkEnabledTwoUnits.IsChecked == true))
                {
                    if (cboBigUnit.Text.Trim().ToString().Length <= 0)
                    {
                        MessageBox.Show(MyClass.PblFunction.ReadTextFromLanguage("30068"));
                        return;
                    }
                    //换算系数
                    if (txtConversionRate.Text.Trim().ToString().Length<=0)
                    {
                        MessageBox.Show(MyClass.PblFunction.ReadTextFromLanguage("30069"));
                        return;
                    }
                    strBigUnitID = GetUnitID(cboBigUnit);
                    strConversionRate = txtConversionRate.Text.Trim().ToString();
                    // decimal.Parse throws on text that is not a number, and the outer catch
                    // reports it. A rate that parses to 0 is refused with a message.
                    if (decimal.Parse(strConversionRate) == 0)
                    {
                        MessageBox.Show(MyClass.PblFunction.ReadTextFromLanguage("30070"));
                        return;
                    }
                    strEanbledDoubleUnits = "1";
                    // The two unit ids are compared as strings, so choosing the same unit for
                    // both, such as small and big id "3", is refused.
                    if (string.Compare(strSmallUnitID, strBigUnitID) == 0)
                    {
                        MessageBox.Show(MyClass.PblFunction.ReadTextFromLanguage("30071"));
                        return;
                    }
                    // Big-unit prices are read from the form only for single-spec items.
                    // Multi-spec rows supply their own in SaveMultiSpec.
                    if (rdobtnMultiSpec.IsChecked == false)
                    {
                        //大单位进价
                        strPurchasePriceBigUnit = txtPurchasePriceBigUnit.Text.Trim().ToString();
                        if (strPurchasePriceBigUnit.Length <= 0)
                        {
                            strPurchasePriceBigUnit = "0";
                        }
                        //大单位零售价
                        strRetailPriceBigUnit = txtRetailPriceBigUnit.Text.Trim().ToString();
                        if (strRetailPriceBigUnit.Length <= 0)
                        {
                            strRetailPriceBigUnit = "0";
                        }
                        //大单位批发价
                        strWholesalePriceBigUnit = txtWholesalePriceBigUnit.Text.Trim().ToString();
                        if (strWholesalePriceBigUnit.Length <= 0)
                        {
                            strWholesalePriceBigUnit = "0";
                        }
                        //自定义价格1
                        strUDFPrice1BigUnit = txtUDFPrice1BigUnit.Text.Trim().ToString();
                        if (strUDFPrice1BigUnit.Length <= 0)
                        {
                            strUDFPrice1BigUnit = "0";
                        }
                        //自定义价格2
                        strUDFPrice2BigUnit = txtUDFPrice2BigUnit.Text.Trim().ToString();
                        if (strUDFPrice2BigUnit.Length <= 0)
                        {
                            strUDFPrice2BigUnit = "0";
                        }
                        //自定义价格3
                        strUDFPrice3BigUnit = txtUDFPrice3BigUnit.Text.Trim().ToString();
                        if (strUDFPrice3BigUnit.Length <= 0)
                        {
                            strUDFPrice3BigUnit = "0";
                        }
                        //自定义价格4
                        strUDFPrice4BigUnit = txtUDFPrice4BigUnit.Text.Trim().ToString();
                        if (strUDFPrice4BigUnit.Length <= 0)
                        {
                            strUDFPrice4BigUnit = "0";
                        }
                        //自定义价格5
                        strUDFPrice5BigUnit = txtUDFPrice5BigUnit.Text.Trim().ToString();
                        if (strUDFPrice5BigUnit.Length <= 0)
                        {
                            strUDFPrice5BigUnit = "0";
                        }
                    }
                }
                
                //最低库存量
                string strMinStock = txtMinStock.Text.Trim().ToString();
                // Empty minimum and maximum stock are sent as "NULL", not as 0.
                if (strMinStock.Length <= 0)
                {
                    strMinStock = "NULL";
                }

                //最高库存量
                string strMaxStock = txtMaxStock.Text.Trim().ToString();
                if (strMaxStock.Length <= 0)
                {
                    strMaxStock = "NULL";
                }

                //备注
                string strRemark = txtRemark.Text.Trim().ToString();

                //供应商
                string strSupplierID = "NULL";
                //决定是否要保存图片(简单商品)
                byte[] bytesPicSmall = null;
                byte[] bytesPicBig = null;
                // Picture bytes are built only for single-spec items. Multi-spec rows carry their
                // own bytes in mlstSpecSource.
                if (rdobtnSingleSpec.IsChecked == true)
                {
                    // imgPic.Tag holds the chosen file path. Both the large (true) and small
                    // (false) byte arrays are made from one loaded image, which the finally block
                    // disposes.
                    if (imgPic.Tag != null && imgPic.Tag.ToString().Length > 0)
                    {
                        string strPicFileName = imgPic.Tag.ToString();
                        drawPic = System.Drawing.Image.FromFile(strPicFileName);
                        bytesPicBig = GetPicData(drawPic, strPicFileName, true);
                        bytesPicSmall = GetPicData(drawPic, strPicFileName, false);
                    }
                }

                //其它
                string strOther = "";

                //自定义项1
                string strUDF1 = txtUDF1.Text.Trim().ToString();


                //自定义项2
                string strUDF2 = txtUDF2.Text.Trim().ToString();

                //自定义项3
                string strUDF3 = txtUDF3.Text.Trim().ToString();


                //自定义项4
                string strUDF4 = txtUDF4.Text.Trim().ToString();


                //自定义项5
                string strUDF5 = txtUDF5.Text.Trim().ToString();

                //开始存储数据
                
                    mysqlTransaction = MyClass.MysqlClass.Connection.BeginTransaction();
                    // Set right after the transaction starts, so the finally block knows there is
                    // a transaction to commit or roll back. Every return after this point goes
                    // through that decision.
                    blnBeginTrans = true;


                    //如果是简单规格的商品
                    if (rdobtnSingleSpec.IsChecked == true)
                    {
                        //保存商品的基本内容
                        blnResult = SaveSingleSpec(mysqlTransaction, strBrandID, strGoodsName, strGoodsCode, strBarcode, strModel, strProductionPalceID, strGradeID, strPurchasePrice, strRetailPrice, strWholesalePrice, strSmallUnitID, strBigUnitID, strConversionRate, strMinStock, strMaxStock, strRemark, strSupplierID, strOther, strUDF1, strUDF2, strUDF3, strUDF4, strUDF5, strIsMultiSpec, strSpec, strEanbledDoubleUnits, strPurchasePriceBigUnit, strRetailPriceBigUnit, strWholesalePriceBigUnit, bytesPicSmall, bytesPicBig, strUDFPrice1, strUDFPrice2, strUDFPrice3, strUDFPrice4, strUDFPrice5, strUDFPrice1BigUnit, strUDFPrice2BigUnit, strUDFPrice3BigUnit, strUDFPrice4BigUnit, strUDFPrice5BigUnit);
                        // Returning with blnResult false makes the finally block roll back.
                        if (blnResult == false)
                        {
                            return;
                        }
                        //保存图片
                        //首先获取商品ID
                        if (mintOPType == Mode.OPType.ADD)
                        {
                            //添加数据
                            strGoodsID = MyClass.GoodsClass.GetGoodsID(strGoodsCode,MyClass.Var.gstrOwnerID);
                        }
                        else if (mintOPType == Mode.OPType.MODIFY)
                        {
                            //修改数据时
                            strGoodsID = mstrCurGoodsID;
                        }
                        else
                        {
                            //查看数据
                            return;
                        }
                        // The goods id comes from a lookup by code after an ADD, or from
                        // mstrCurGoodsID for MODIFY. For any other operation type the handler
                        // returns while blnResult is still true from SaveSingleSpec, so the
                        // finally block commits. The picture is written only when
                        // mblnNeedToSavePicSingleSpec is set, and the flag is cleared after a
                        // commit.
                        if (mblnNeedToSavePicSingleSpec==true)
                        {
                            //需要保存图片
                            blnResult = SavePic(mysqlTransaction,mintOPType,strGoodsID,bytesPicSmall,bytesPicBig);
                            if (blnResult == false)
                            {
                                return;
                            }
                        }

                        //保存期初数据
                        blnResult = SaveInitialDataSingleSpec(mysqlTransaction, strGoodsID);
                        // Opening stock is saved last, and its result decides whether the
                        // single-spec save commits.
                        if (blnResult == false)
                        {
                            return;
                        }
                    }
                    else
                    {
                        //保存商品的基本数据
                        blnResult = SaveMultiSpec(mysqlTransaction, strBrandID, strGoodsName, strGoodsCode, strBarcode, strModel, strProductionPalceID, strGradeID, strPurchasePrice, strRetailPrice, strWholesalePrice, strSmallUnitID, strBigUnitID, strConversionRate, strMinStock, strMaxStock, strSupplierID, strOther, strUDF1, strUDF2, strUDF3, strUDF4, strUDF5, strIsMultiSpec, strSpec, strEanbledDoubleUnits, strPurchasePriceBigUnit, strRetailPriceBigUnit, strWholesalePriceBigUnit);
                        
                    }
                    // The multi-spec outcome is whatever SaveMultiSpec returned; the finally block
                    // commits or rolls back from it.
                    return;
            }
            catch (Exception ss)
            {
                // blnResult keeps the value it had when the exception was thrown, and the finally
                // block acts on that value.
                MessageBox.Show(ss.Message);
            }
            finally 
            {
                // An image loaded with System.Drawing.Image.FromFile keeps its file locked until
                // disposed, so it is released here whether the save worked or not.
                if (drawPic != null)
                {
                    drawPic.Dispose();
                    drawPic = null;
                }
                if (filePic != null)
                {
                    filePic.Close();
                    filePic = null;
                }
                // After a commit the picture flag is cleared, NeedRefreshGoods_Goods is set and
                // ResetAfterSave runs. ADD then clears the form for the next entry, while MODIFY
                // shows the same message and closes tab 202 of the MainWindow.
                if (blnBeginTrans == true)
                {
                    if (blnResult == true)
                    {
                        mysqlTransaction.Commit();
                        MyClass.MysqlClass.CloseCnn();
                        mblnNeedToSavePicSingleSpec = false;
                        MyClass.Var.NeedRefreshGoods_Goods = true;
                        //参照函数内容,重新设置一下相关条件
                        ResetAfterSave();
                        // The success message is shown only for ADD and MODIFY, each after its own
                        // clean-up step.
                        if (mintOPType == Mode.OPType.ADD)
                        {
                            //清空编辑区的内容
                            ClearCtrlsAfterSave();
                            MessageBox.Show(MyClass.PblFunction.ReadTextFromLanguage("30014"));
                        }
                        else if (mintOPType == Mode.OPType.MODIFY)
                        {
                            MessageBox.Show(MyClass.PblFunction.ReadTextFromLanguage("30014"));
                            ((MainWindow)Window.GetWindow(this)).CloseSpecifyTab(202);
                        }
                    }
                    else
                    {
                        // Any false result after the transaction began undoes every statement run
                        // on it, including rows already written by SaveMultiSpec.
                        mysqlTransaction.Rollback();
                        MyClass.MysqlClass.CloseCnn();
                    }
                }
                else
                {
                    // When no transaction was started, for example after a failed check, only the
                    // connection is closed.
                    MyClass.MysqlClass.CloseCnn();
                }
            }
        }
        /// <summary>
        /// Clears the form after a successful add so the next item can be entered. Brand, unit,
        /// category and two-unit settings are not touched, so they carry over to the next item.
        /// </summary>
        private void ClearCtrlsAfterSave()
        {
            txtGoodsName.Text = "";
            txtModel.Text = "";
            txtSingleSpec.Text = "";
            // The code box is refilled with a new code from GetNewGoodsCode instead of being left
            // empty.
            txtGoodsCode.Text = MyClass.GoodsClass.GetNewGoodsCode();
            txtBarcode.Text = "";
            cboProductionPlace.SelectedIndex = -1;
            cboGrade.SelectedIndex = -1;
            txtRemark.Text = "";
            txtUDF1.Text = "";
            txtUDF2.Text = "";
            txtUDF3.Text = "";
            txtUDF4.Text = "";
            txtUDF5.Text = "";
            txtPurchasePrice.Text = "";
            txtRetailPrice.Text = "";
            txtWholesalePrice.Text = "";
            txtUDFPrice1.Text = "";
            txtUDFPrice2.Text = "";
            txtUDFPrice3.Text = "";
            txtUDFPrice4.Text = "";
            txtUDFPrice5.Text = "";
            txtPurchasePriceBigUnit.Text = "";
            txtRetailPriceBigUnit.Text = "";
            txtWholesalePriceBigUnit.Text = "";
            txtUDFPrice1BigUnit.Text = "";
            txtUDFPrice2BigUnit.Text = "";
            txtUDFPrice3BigUnit.Text = "";
            txtUDFPrice4BigUnit.Text = "";
            txtUDFPrice5BigUnit.Text = "";
            // The picture goes back to the AddPic resource. With Tag null, the next save builds no
            // picture bytes.
            imgPic.Source = (ImageSource)(this.Resources["AddPic"]);
            imgPic.Tag = null;
            imgRemovePic.Visibility = Visibility.Collapsed;
            // Both spec lists are emptied, so a multi-spec save right after this fails the
            // empty-list check until rows are added again.
            mlstSpecSource.Clear();
            mlstSpecSourceOldData.Clear();
            // Warehouse entries stay in mlstInitial; only their quantity and unit cost are reset
            // to "0".
            for (int i = 0; i < mlstInitial.Count; i++)
            {
                mlstInitial[i].InitialQty = "0";
                mlstInitial[i].UnitCost = "0";
            }
        }
        /// <summary>
        /// 选定类别后,将ID赋值给商品,并显示类别名称
        /// </summary>
        /// <param name="strCategoryID"></param>
        /// <param name="strCategoryName"></param>
        /// <param name="intLevel"></param>
        public static void FeedbackGoodsCategory(string strCategoryID, string strCategoryName, int intLevel)
        {
            // Static, so a category picker can call it without a GoodsEdit instance. The fields it
            // sets are static too and so shared by all instances; SaveMultiSpec reads
            // mstrCurCategoryID from here.
            mstrCurCategoryID = strCategoryID;
            mstrCurCategoryName = strCategoryName;
            mintCurCategoryLevel = intLevel;
        }
        private void imgRemovePic_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                // Removing the picture clears Tag, so the next single-spec save passes null
                // picture bytes to SavePic.
                imgPic.Source = (ImageSource)(this.Resources["AddPic"]);
                imgPic.Tag = null;
                imgRemovePic.Visibility = Visibility.Collapsed;
                // Setting the flag makes the next save write the removal, since btnSave_Click
                // calls SavePic only when this flag is true.
                if (mblnNeedToSavePicSingleSpec==false)
                {
                    mblnNeedToSavePicSingleSpec = true;
                }
            }
            catch (Exception ss)
            {
                MessageBox.Show(ss.Message);
            }
        }

        /// <summary>
        /// Checking the box hides the per-row picture column and shows the shared picture panel.
        /// colPic is null-checked before use.
        /// </summary>
        private void chkSamePic_Checked(object sender, RoutedEventArgs e)
        {
            if (colPic != null)
            {
                colPic.Visibility = System.Windows.Visibility.Hidden;
            }
            spPic.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// Unchecking does the reverse: the per-row column is shown again and the shared panel is
        /// collapsed.
        /// </summary>
        private void chkSamePic_Unchecked(object sender, RoutedEventArgs e)
        {
            if (colPic!=null)
            {
                colPic.Visibility = System.Windows.Visibility.Visible;
            }
            spPic.Visibility = Visibility.Collapsed;
        }

        private void cboSmallUnit_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The selected item is read as a DataRowView and its unit_name column is copied into
            // txtSmallUnit.
            if (cboSmallUnit.SelectedItem != null)
            {
                System.Data.DataRowView dRow = cboSmallUnit.SelectedItem as System.Data.DataRowView;
                // The same name is pushed to the initial-stock grid so its unit label matches the
                // chosen small unit.
                txtSmallUnit.Text = dRow["unit_name"].ToString();
                UpdateSmallUnitNameOnInitialDataGrid(txtSmallUnit.Text);
            }

        }
    }
}
