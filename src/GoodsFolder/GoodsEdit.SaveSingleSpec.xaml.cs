/*
 * Resolves lookup IDs from combo boxes and writes a single-spec goods row, its pictures and its
 * per-warehouse opening stock to MySQL. The three ID helpers return a combo's selected value or,
 * for free-typed text, resolve that text against tables scoped to the current owner; they take no
 * transaction. The Save methods receive the caller's MySqlTransaction, run their commands on the
 * shared MysqlClass connection and never commit or roll back themselves. GetParamValue turns form
 * text into parameter values. Every method except GetParamValue catches its exceptions, shows the
 * message box and returns whatever result it holds at that point, so callers see null, "" or false
 * instead of an exception.
 */
namespace seltalor.GoodsFolder {
    /// <summary>
    /// Interaction logic for GoodsEdit.xaml
    /// </summary>
    public partial class GoodsEdit : System.Windows.Controls.UserControl {
        /// <summary>
        /// 获取生产地ID
        /// </summary>
        /// <param name="cbo"></param>
        /// <returns></returns>
        private string GetProductionPlaceID(System.Windows.Controls.ComboBox cbo) {
            // Stays null for blank text, for a lookup that finds nothing and then fails to insert,
            // and after any exception.
            string strID = null;
            try {
                // Trimming means text made only of spaces counts as blank and returns null before
                // any database access.
                string strText = cbo.Text.Trim().ToString();
                if (strText.Length <= 0) {
                    return null;
                }
                // A selected item wins over typed text; when the user types a name that matches no
                // item, SelectedValue is null and the database path below runs.
                if (cbo.SelectedValue != null) {
                    strID = cbo.SelectedValue.ToString();
                }
                else {
                    // Exact name match within the current owner; the text goes through SngQuote
                    // before being placed in the SQL, and the null check below treats a null
                    // result as no match.
                    strID = seltalor.MyClass.MysqlClass.GetOneFieldValue("select id from production_place where name=" + seltalor.MyClass.PblFunction.SngQuote(strText) + " and owner_id=" + seltalor.MyClass.Var.gstrOwnerID);
                    // The && short-circuits, so the insert runs only when the lookup found
                    // nothing, and the id is read back only when the insert reports at least one
                    // affected row.
                    if ((strID == null)
                                && (seltalor.MyClass.MysqlClass.ExecuteSQL("insert into production_place(owner_id,name) values(" + seltalor.MyClass.Var.gstrOwnerID + "," + seltalor.MyClass.PblFunction.SngQuote(strText) + ")") > 0)) {
                        // Takes the highest production_place id for this owner as the id of the
                        // row just inserted.
                        strID = seltalor.MyClass.MysqlClass.GetOneFieldValue("SELECT max(id) as maxid from production_place where owner_id=" + seltalor.MyClass.Var.gstrOwnerID);
                    }
                }
            }
            catch (System.Exception ex) {
                // The exception is swallowed after the message; the caller receives strID as it
                // stood, normally null.
                System.Windows.MessageBox.Show(ex.Message);
            }
            return strID;
        }
        /// <summary>
        /// 获取品牌ID
        /// </summary>
        /// <param name="cbo"></param>
        /// <returns></returns>
        private string GetBrandID(System.Windows.Controls.ComboBox cbo) {
            // Same flow as GetProductionPlaceID except that free text is handed to
            // GoodsClass.GetBrandID in one call instead of a select/insert pair written here.
            string strID = null;
            try {
                string strText = cbo.Text.Trim().ToString();
                if (strText.Length <= 0) {
                    return null;
                }
                // A selected brand item short-circuits the lookup; only typed text that matches no
                // item reaches GoodsClass.GetBrandID.
                if (cbo.SelectedValue != null) {
                    strID = cbo.SelectedValue.ToString();
                }
                else {
                    strID = seltalor.MyClass.GoodsClass.GetBrandID(strText);
                }
            }
            catch (System.Exception ex) {
                System.Windows.MessageBox.Show(ex.Message);
            }
            return strID;
        }
        /// <summary>
        /// 获取等级ID
        /// </summary>
        /// <param name="cbo"></param>
        /// <returns></returns>
        private string GetGradeID(System.Windows.Controls.ComboBox cbo) {
            // Mirrors GetProductionPlaceID against goods_grade, where the key column is grade_id
            // and the text column is grade_name.
            string strID = null;
            try {
                string strText = cbo.Text.Trim().ToString();
                if (strText.Length <= 0) {
                    return null;
                }
                if (cbo.SelectedValue != null) {
                    strID = cbo.SelectedValue.ToString();
                }
                else {
                    // Looks up the typed grade name for the current owner; null means no such
                    // grade yet.
                    strID = seltalor.MyClass.MysqlClass.GetOneFieldValue("select grade_id from goods_grade where grade_name=" + seltalor.MyClass.PblFunction.SngQuote(strText) + " and owner_id=" + seltalor.MyClass.Var.gstrOwnerID);
                    // Insert only on a missed lookup; a positive row count is required before
                    // reading back the new id.
                    if ((strID == null)
                                && (seltalor.MyClass.MysqlClass.ExecuteSQL("insert into goods_grade(owner_id,grade_name) values(" + seltalor.MyClass.Var.gstrOwnerID + "," + seltalor.MyClass.PblFunction.SngQuote(strText) + ")") > 0)) {
                        // The highest grade_id for this owner is taken as the id of the grade just
                        // created.
                        strID = seltalor.MyClass.MysqlClass.GetOneFieldValue("SELECT max(grade_id) as maxid from goods_grade  where owner_id=" + seltalor.MyClass.Var.gstrOwnerID);
                    }
                }
            }
            catch (System.Exception ex) {
                System.Windows.MessageBox.Show(ex.Message);
            }
            return strID;
        }
        /// <summary>
        /// 获取多规格规格组合
        /// </summary>
        /// <param name="intIndex"></param>
        /// <returns></returns>
        private string GetMultiSpecText(int intIndex) {
            // Joins the values of the spec slots that have an ID, in slot order, with "/".
            // Example: slot 1 "Red", slot 2 without ID, slot 3 "XL" gives "Red/XL"; no slot with
            // an ID gives "". An index outside mlstSpecSource is caught and yields "".
            string strText = "";
            try {
                // 设置规格值
                if (mlstSpecSource[intIndex].SpecID1 != null) {
                    strText = mlstSpecSource[intIndex].SpecValue1;
                }
                if (mlstSpecSource[intIndex].SpecID2 != null) {
                    // The separator is added only after some text exists, so a skipped slot never
                    // leaves a leading or doubled slash.
                    if (strText.Length > 0) {
                        strText += "/";
                    }
                    strText += mlstSpecSource[intIndex].SpecValue2;
                }
                if (mlstSpecSource[intIndex].SpecID3 != null) {
                    if (strText.Length > 0) {
                        strText += "/";
                    }
                    strText += mlstSpecSource[intIndex].SpecValue3;
                }
            }
            catch (System.Exception ex) {
                System.Windows.MessageBox.Show(ex.Message);
            }
            return strText;
        }
        /// <summary>
        /// 保存图片
        /// </summary>
        /// <param name="transaction"></param>
        /// <param name="intOPType"></param>
        /// <param name="strGoodsID"></param>
        /// <param name="byteArraySmallPic"></param>
        /// <param name="byteArrayBigPic"></param>
        /// <returns></returns>
        private bool SavePic(MySql.Data.MySqlClient.MySqlTransaction transaction, int intOPType, string strGoodsID, byte[] byteArraySmallPic, byte[] byteArrayBigPic) {
            // Writes the small and big picture blobs for one goods id inside the caller's
            // transaction, inserting or updating the goods_pic row depending on the operation type
            // and on whether a row already exists.
            bool bln = false;
            try {
                bool blnIsAdd;
                string strSQL;
                string strSQL1 = "insert goods_pic(goods_id,owner_id,small_pic,big_pic) values(@goods_id,@owner_id,@small_pic,@big_pic)";
                string strSQL2 = "update goods_pic set  small_pic = @small_pic,  big_pic=@big_pic  where goods_id=@goods_id";
                // ADD always inserts; MODIFY updates an existing picture row or inserts one when
                // the goods had none; any other operation type returns false without touching the
                // database.
                if (intOPType == Mode.OPType.ADD) {
                    strSQL = strSQL1;
                    blnIsAdd = true;
                }
                else {
                    if (intOPType == Mode.OPType.MODIFY) {
                        // The goods id is placed directly into this existence check, so it has to
                        // be plain numeric text.
                        strSQL = "select goods_id from goods_pic where goods_id=" + strGoodsID;
                        if (seltalor.MyClass.MysqlClass.ExistedData(strSQL)) {
                            strSQL = strSQL2;
                            blnIsAdd = false;
                        }
                        else {
                            strSQL = strSQL1;
                            blnIsAdd = true;
                        }
                    }
                    else {
                        return false;
                    }
                }
                MySql.Data.MySqlClient.MySqlCommand command = new MySql.Data.MySqlClient.MySqlCommand();
                command.Connection = seltalor.MyClass.MysqlClass.Connection;
                command.Transaction = transaction;
                command.CommandText = strSQL;
                // Values are assigned by index, so each Value line has to follow the order of the
                // Add calls right above it; the insert and update branches add their parameters in
                // different orders.
                if (blnIsAdd) {
                    command.Parameters.Add("@goods_id", MySql.Data.MySqlClient.MySqlDbType.Int32);
                    command.Parameters.Add("@owner_id", MySql.Data.MySqlClient.MySqlDbType.Int32);
                    command.Parameters.Add("@small_pic", MySql.Data.MySqlClient.MySqlDbType.MediumBlob);
                    command.Parameters.Add("@big_pic", MySql.Data.MySqlClient.MySqlDbType.MediumBlob);
                    // The insert also records the current owner id next to the goods id.
                    command.Parameters[0].Value = strGoodsID;
                    command.Parameters[1].Value = seltalor.MyClass.Var.gstrOwnerID;
                    command.Parameters[2].Value = byteArraySmallPic;
                    command.Parameters[3].Value = byteArrayBigPic;
                }
                else {
                    command.Parameters.Add("@small_pic", MySql.Data.MySqlClient.MySqlDbType.MediumBlob);
                    command.Parameters.Add("@big_pic", MySql.Data.MySqlClient.MySqlDbType.MediumBlob);
                    command.Parameters.Add("@goods_id", MySql.Data.MySqlClient.MySqlDbType.Int32);
                    command.Parameters[0].Value = byteArraySmallPic;
                    command.Parameters[1].Value = byteArrayBigPic;
                    command.Parameters[2].Value = strGoodsID;
                }
                // ExecuteNonQuery returns the affected row count; only a negative count is treated
                // as failure, so an update that matches no row still returns true.
                if (command.ExecuteNonQuery() < 0) {
                    return false;
                }
                bln = true;
            }
            catch (System.Exception ex) {
                // The message is shown and false returned; the transaction is left to the caller.
                System.Windows.MessageBox.Show(ex.Message);
            }
            return bln;
        }
        /// <summary>
        /// 保存单规格期初值
        /// </summary>
        /// <param name="transaction"></param>
        /// <param name="strGoodsID"></param>
        /// <returns></returns>
        private bool SaveInitialDataSingleSpec(MySql.Data.MySqlClient.MySqlTransaction transaction, string strGoodsID) {
            // Writes one goods_initial row per warehouse entry in mlstInitial, then stores the
            // summed quantity, summed amount and derived unit cost on the goods row, all inside
            // the caller's transaction.
            string strSQL, strRowID;
            int intIndex;
            decimal decInitialQty = 0;
            decimal decInitialAmount = 0;
            decimal decInitialUnitCost;
            bool bln = false;
            try {
                // 在同一个仓库中保存多次数据
                // 保留每个仓库的数据记录一条就行
                for (intIndex = 0; intIndex < mlstInitial.Count; intIndex++) {
                    // Looks for an existing opening-stock row for this goods and warehouse so a
                    // repeated save updates it rather than adding a second row.
                    strSQL = "select row_id from goods_initial where goods_id=" + strGoodsID + " and warehouse_id=" + mlstInitial[intIndex].WarehouseID;
                    strRowID = seltalor.MyClass.MysqlClass.GetOneFieldValue(strSQL);
                    // A found row_id switches to an update keyed by row_id; otherwise a new row is
                    // inserted with owner, goods and warehouse ids placed directly in the SQL.
                    if (strRowID != null && strRowID.Length > 0) {
                        // The single @initial_qty parameter feeds both initial_qty and
                        // initial_qty_small_unit, so the two columns always get the same value
                        // here.
                        strSQL = "update goods_initial set initial_qty=@initial_qty,initial_qty_small_unit=@initial_qty,initial_unit_cost=@initial_unit_cost,initial_amount=@initial_amount where row_id=" + strRowID;
                    }
                    else {
                        strSQL = "insert into goods_initial(owner_id,goods_id,warehouse_id,initial_qty,initial_qty_small_unit,initial_unit_cost,initial_amount) values(" + seltalor.MyClass.Var.gstrOwnerID + "," + strGoodsID + "," + mlstInitial[intIndex].WarehouseID + ",@initial_qty,@initial_qty,@initial_unit_cost,@initial_amount)";
                    }
                    MySql.Data.MySqlClient.MySqlCommand command = new MySql.Data.MySqlClient.MySqlCommand();
                    command.Connection = seltalor.MyClass.MysqlClass.Connection;
                    command.Transaction = transaction;
                    command.CommandText = strSQL;
                    // Each value goes through GetParamValue, so the text "null" in any case
                    // becomes a database NULL.
                    command.Parameters.AddWithValue("@initial_qty", GetParamValue(mlstInitial[intIndex].InitialQty));
                    command.Parameters.AddWithValue("@initial_unit_cost", GetParamValue(mlstInitial[intIndex].UnitCost));
                    command.Parameters.AddWithValue("@initial_amount", GetParamValue(mlstInitial[intIndex].Amount));
                    // A negative count stops the loop and returns false; rows already written for
                    // earlier warehouses stay in the transaction.
                    if (command.ExecuteNonQuery() < 0) {
                        return false;
                    }
                    // Decimal.Parse needs numeric text here, even where the parameter above
                    // accepted null or "null"; unparseable text throws after the row was written,
                    // and the catch returns false.
                    decInitialQty += System.Decimal.Parse(mlstInitial[intIndex].InitialQty);
                    decInitialAmount += System.Decimal.Parse(mlstInitial[intIndex].Amount);
                }
                // Unit cost is total amount over total quantity. Example: warehouse A qty 10
                // amount 50 and warehouse B qty 5 amount 40 give qty 15, amount 90, unit cost 6. A
                // total qty of zero, such as 5 and -5, gives cost 0 instead of a
                // DivideByZeroException.
                if (decInitialQty != 0) {
                    decInitialUnitCost = decInitialAmount / decInitialQty;
                }
                else {
                    decInitialUnitCost = 0;
                }
                // The totals are written as text into the SQL; with an empty mlstInitial the loop
                // never runs and all three goods columns are set to 0. The tab is only whitespace
                // inside the statement.
                strSQL = "update goods set " +
                                    "\tinitial_qty=" + decInitialQty.ToString() + "," +
                                    "initial_unit_cost=" + decInitialUnitCost.ToString() + "," +
                                    "initial_amount=" + decInitialAmount.ToString() +
                                    " where goods_id=" + strGoodsID;
                MySql.Data.MySqlClient.MySqlCommand command1 = new MySql.Data.MySqlClient.MySqlCommand();
                command1.Connection = seltalor.MyClass.MysqlClass.Connection;
                command1.Transaction = transaction;
                command1.CommandText = strSQL;
                if (command1.ExecuteNonQuery() < 0) {
                    return false;
                }
                bln = true;
            }
            catch (System.Exception ex) {
                System.Windows.MessageBox.Show(ex.Message);
            }
            return bln;
        }
        /// <summary>
        /// 保存单规格
        /// </summary>
        /// <param name="transaction"></param>
        /// <param name="strBrandID"></param>
        /// <param name="strGoodsName"></param>
        /// <param name="strGoodsCode"></param>
        /// <param name="strBarcode"></param>
        /// <param name="strModel"></param>
        /// <param name="strProductionPalceID"></param>
        /// <param name="strGradeID"></param>
        /// <param name="strPurchasePrice"></param>
        /// <param name="strRetailPrice"></param>
        /// <param name="strWholesalePrice"></param>
        /// <param name="strSmallUnitID"></param>
        /// <param name="strBigUnitID"></param>
        /// <param name="strConversionRate"></param>
        /// <param name="strMinStock"></param>
        /// <param name="strMaxStock"></param>
        /// <param name="strRemark"></param>
        /// <param name="strSupplierID"></param>
        /// <param name="strOther"></param>
        /// <param name="strUDF1"></param>
        /// <param name="strUDF2"></param>
        /// <param name="strUDF3"></param>
        /// <param name="strUDF4"></param>
        /// <param name="strUDF5"></param>
        /// <param name="strIsMultiSpec"></param>
        /// <param name="strSpec"></param>
        /// <param name="strEanbledDoubleUnits"></param>
        /// <param name="strPurchasePriceBigUnit"></param>
        /// <param name="strRetailPriceBigUnit"></param>
        /// <param name="strWholesalePriceBigUnit"></param>
        /// <param name="byteArraySmallPic"></param>
        /// <param name="byteArrayBigPic"></param>
        /// <param name="strUDFPrice1"></param>
        /// <param name="strUDFPrice2"></param>
        /// <param name="strUDFPrice3"></param>
        /// <param name="strUDFPrice4"></param>
        /// <param name="strUDFPrice5"></param>
        /// <param name="strUDFPrice1BigUnit"></param>
        /// <param name="strUDFPrice2BigUnit"></param>
        /// <param name="strUDFPrice3BigUnit"></param>
        /// <param name="strUDFPrice4BigUnit"></param>
        /// <param name="strUDFPrice5BigUnit"></param>
        /// <returns></returns>
        private bool SaveSingleSpec(MySql.Data.MySqlClient.MySqlTransaction transaction, string strBrandID, string strGoodsName, string strGoodsCode, string strBarcode, string strModel, string strProductionPalceID, string strGradeID, string strPurchasePrice, string strRetailPrice, string strWholesalePrice, string strSmallUnitID, string strBigUnitID, string strConversionRate, string strMinStock, string strMaxStock, string strRemark, string strSupplierID, string strOther, string strUDF1, string strUDF2, string strUDF3, string strUDF4, string strUDF5, string strIsMultiSpec, string strSpec, string strEanbledDoubleUnits, string strPurchasePriceBigUnit, string strRetailPriceBigUnit, string strWholesalePriceBigUnit, byte[] byteArraySmallPic, byte[] byteArrayBigPic, string strUDFPrice1, string strUDFPrice2, string strUDFPrice3, string strUDFPrice4, string strUDFPrice5, string strUDFPrice1BigUnit, string strUDFPrice2BigUnit, string strUDFPrice3BigUnit, string strUDFPrice4BigUnit, string strUDFPrice5BigUnit) {
            // Inserts or updates the goods row for the current operation in the caller's
            // transaction, binding every field as a named parameter. Numeric and id fields pass
            // through GetParamValue; free text fields are bound as given.
            string strSQL;
            bool bln = false;
            try {
                // A goods row without a category falls back to the owner's other category, and the
                // result is stored in the field so later saves reuse it.
                if (mstrCurCategoryID.Length <= 0) {
                    mstrCurCategoryID = seltalor.MyClass.GoodsClass.GetOtherCategoryID(seltalor.MyClass.Var.gstrOwnerID);
                }
                // ADD builds an insert; every other operation type builds an update, unlike
                // SavePic, which rejects types other than ADD and MODIFY.
                if (mintOPType == Mode.OPType.ADD) {
                    // MySQL accepts INSERT without INTO and VALUE as a synonym of VALUES; the
                    // column and placeholder lists must stay in the same order.
                    strSQL = "insert goods(goods_name,goods_code,barcode,model,category_id,production_place_id,grade_id,purchase_price,retail_price,wholesale_price,small_unit_id,big_unit_id,unit_conversion_rate,min_stock,max_stock,remark,supplier_id,other,udf1,udf2,udf3,udf4,udf5,is_multi_spec,spec,enabled_double_units,purchase_price_big_unit,retail_price_big_unit,wholesale_price_big_unit,brand_id,udf_price1,udf_price2,udf_price3,udf_price4,udf_price5,udf_price1_big_unit,udf_price2_big_unit,udf_price3_big_unit,udf_price4_big_unit,udf_price5_big_unit,owner_id)" +
                                "value(@goods_name,@goods_code,@barcode,@model,@category_id,@production_place_id,@grade_id,@purchase_price,@retail_price,@wholesale_price,@small_unit_id,@big_unit_id,@unit_conversion_rate,@min_stock,@max_stock,@remark,@supplier_id,@other,@udf1,@udf2,@udf3,@udf4,@udf5,@is_multi_spec,@spec,@enabled_double_units,@purchase_price_big_unit,@retail_price_big_unit,@wholesale_price_big_unit,@brand_id,@udf_price1,@udf_price2,@udf_price3,@udf_price4,@udf_price5,@udf_price1_big_unit,@udf_price2_big_unit,@udf_price3_big_unit,@udf_price4_big_unit,@udf_price5_big_unit,@owner_id)";
                }
                else {
                    // The update matches on both goods_id and owner_id, so it leaves goods
                    // belonging to another owner unchanged.
                    strSQL = "update goods set " +
                                        " goods_name=@goods_name" +
                                        ", goods_code =@goods_code" +
                                        ", barcode =@barcode" +
                                        ", model=@model" +
                                        ", category_id=@category_id" +
                                        ", production_place_id=@production_place_id" +
                                        ", grade_id=@grade_id" +
                                        ", purchase_price =@purchase_price" +
                                        ", retail_price =@retail_price" +
                                        ", wholesale_price=@wholesale_price" +
                                        ", small_unit_id=@small_unit_id" +
                                        ", big_unit_id=@big_unit_id" +
                                        ", unit_conversion_rate =@unit_conversion_rate" +
                                        ", min_stock =@min_stock" +
                                        ", max_stock=@max_stock" +
                                        ", remark=@remark" +
                                        ", supplier_id=@supplier_id" +
                                        ", other=@other" +
                                        ", udf1=@udf1" +
                                        ", udf2=@udf2" +
                                        ", udf3=@udf3" +
                                        ", udf4=@udf4" +
                                        ", udf5=@udf5" +
                                        ", is_multi_spec=@is_multi_spec" +
                                        ", spec=@spec" +
                                        ", enabled_double_units=@enabled_double_units" +
                                        ", purchase_price_big_unit=@purchase_price_big_unit" +
                                        ", retail_price_big_unit=@retail_price_big_unit" +
                                        ", wholesale_price_big_unit=@wholesale_price_big_unit,brand_id=@brand_id" +
                                        ",udf_price1=@udf_price1" +
                                        ",udf_price2=@udf_price2" +
                                        ",udf_price3=@udf_price3" +
                                        ",udf_price4=@udf_price4" +
                                        ",udf_price5=@udf_price5" +
                                        ",udf_price1_big_unit=@udf_price1_big_unit" +
                                        ",udf_price2_big_unit=@udf_price2_big_unit" +
                                        ",udf_price3_big_unit=@udf_price3_big_unit" +
                                        ",udf_price4_big_unit=@udf_price4_big_unit" +
                                        ",udf_price5_big_unit=@udf_price5_big_unit" +
                                        " where goods_id=@goods_id and owner_id=@owner_id";
                }
                MySql.Data.MySqlClient.MySqlCommand command1 = new MySql.Data.MySqlClient.MySqlCommand();
                command1.Connection = seltalor.MyClass.MysqlClass.Connection;
                command1.Transaction = transaction;
                command1.CommandText = strSQL;
                // Name, code, barcode, model, remark, other, udf1 to udf5 and spec are bound
                // untrimmed and without the "null" mapping that the numeric fields get.
                command1.Parameters.AddWithValue("@goods_name", strGoodsName);
                command1.Parameters.AddWithValue("@goods_code", strGoodsCode);
                command1.Parameters.AddWithValue("@barcode", strBarcode);
                command1.Parameters.AddWithValue("@model", strModel);
                command1.Parameters.AddWithValue("@category_id", GetParamValue(mstrCurCategoryID));
                command1.Parameters.AddWithValue("@production_place_id", GetParamValue(strProductionPalceID));
                command1.Parameters.AddWithValue("@grade_id", GetParamValue(strGradeID));
                command1.Parameters.AddWithValue("@purchase_price", GetParamValue(strPurchasePrice));
                command1.Parameters.AddWithValue("@retail_price", GetParamValue(strRetailPrice));
                command1.Parameters.AddWithValue("@wholesale_price", GetParamValue(strWholesalePrice));
                command1.Parameters.AddWithValue("@small_unit_id", GetParamValue(strSmallUnitID));
                command1.Parameters.AddWithValue("@big_unit_id", GetParamValue(strBigUnitID));
                command1.Parameters.AddWithValue("@unit_conversion_rate", GetParamValue(strConversionRate));
                command1.Parameters.AddWithValue("@min_stock", GetParamValue(strMinStock));
                command1.Parameters.AddWithValue("@max_stock", GetParamValue(strMaxStock));
                command1.Parameters.AddWithValue("@remark", strRemark);
                command1.Parameters.AddWithValue("@supplier_id", GetParamValue(strSupplierID));
                command1.Parameters.AddWithValue("@other", strOther);
                command1.Parameters.AddWithValue("@udf1", strUDF1);
                command1.Parameters.AddWithValue("@udf2", strUDF2);
                command1.Parameters.AddWithValue("@udf3", strUDF3);
                command1.Parameters.AddWithValue("@udf4", strUDF4);
                command1.Parameters.AddWithValue("@udf5", strUDF5);
                command1.Parameters.AddWithValue("@is_multi_spec", GetParamValue(strIsMultiSpec));
                command1.Parameters.AddWithValue("@spec", strSpec);
                command1.Parameters.AddWithValue("@enabled_double_units", GetParamValue(strEanbledDoubleUnits));
                command1.Parameters.AddWithValue("@purchase_price_big_unit", GetParamValue(strPurchasePriceBigUnit));
                command1.Parameters.AddWithValue("@retail_price_big_unit", GetParamValue(strRetailPriceBigUnit));
                command1.Parameters.AddWithValue("@wholesale_price_big_unit", GetParamValue(strWholesalePriceBigUnit));
                command1.Parameters.AddWithValue("@brand_id", GetParamValue(strBrandID));
                command1.Parameters.AddWithValue("@udf_price1", GetParamValue(strUDFPrice1));
                command1.Parameters.AddWithValue("@udf_price2", GetParamValue(strUDFPrice2));
                command1.Parameters.AddWithValue("@udf_price3", GetParamValue(strUDFPrice3));
                command1.Parameters.AddWithValue("@udf_price4", GetParamValue(strUDFPrice4));
                command1.Parameters.AddWithValue("@udf_price5", GetParamValue(strUDFPrice5));
                command1.Parameters.AddWithValue("@udf_price1_big_unit", GetParamValue(strUDFPrice1BigUnit));
                command1.Parameters.AddWithValue("@udf_price2_big_unit", GetParamValue(strUDFPrice2BigUnit));
                command1.Parameters.AddWithValue("@udf_price3_big_unit", GetParamValue(strUDFPrice3BigUnit));
                command1.Parameters.AddWithValue("@udf_price4_big_unit", GetParamValue(strUDFPrice4BigUnit));
                command1.Parameters.AddWithValue("@udf_price5_big_unit", GetParamValue(strUDFPrice5BigUnit));
                // owner_id is bound in both modes: the insert stores it and the update uses it in
                // the where clause.
                command1.Parameters.AddWithValue("@owner_id", seltalor.MyClass.Var.gstrOwnerID);
                // @goods_id appears only in the update SQL, so it is bound only when not adding;
                // the new row's id is not read back here.
                if (mintOPType != Mode.OPType.ADD) {
                    command1.Parameters.AddWithValue("@goods_id", GetParamValue(mstrCurGoodsID));
                }
                // Only a negative count fails; an update that matches no row still returns true.
                if (command1.ExecuteNonQuery() < 0) {
                    return false;
                }
                bln = true;
            }
            catch (System.Exception ex) {
                // The exception is shown and false returned with the transaction left to the
                // caller.
                System.Windows.MessageBox.Show(ex.Message);
            }
            return bln;
        }
        /// <summary>
        /// 数值参数值（空或null文本作为NULL）
        /// </summary>
        /// <param name="strValue"></param>
        /// <returns></returns>
        private static object GetParamValue(string strValue) {
            // Only a null reference or the word null, trimmed and in any case, becomes DBNull.
            // Example: " NULL " gives DBNull.Value, " 12.5 " gives "12.5", and blank text gives an
            // empty string rather than DBNull.
            if (strValue == null || string.Equals(strValue.Trim(), "null", System.StringComparison.OrdinalIgnoreCase)) {
                return System.DBNull.Value;
            }
            return strValue.Trim();
        }
        /// <summary>
        /// 创建分组ID
        /// </summary>
        /// <param name="strGoodsName"></param>
        /// <param name="strModel"></param>
        /// <returns></returns>
        private string CreateGroupID(string strGoodsName, string strModel) {
            // Inserts a goods_group row whose remark is the goods name and model joined by a
            // space, for example "Tea" and "500g" give "Tea 500g", and returns the highest
            // group_id for the owner as the new id.
            string strGroupID = null;
            try {
                string strSQL;
                strSQL = "insert goods_group(owner_id,remark) value(" + seltalor.MyClass.Var.gstrOwnerID + "," + seltalor.MyClass.PblFunction.SngQuote(strGoodsName + " " + strModel) + ")";
                // A zero row count returns null at once; an exception also leaves null after the
                // message box.
                if (seltalor.MyClass.MysqlClass.ExecuteSQL(strSQL) > 0) {
                    strGroupID = seltalor.MyClass.MysqlClass.GetOneFieldValue("select max(group_id) as max_id from goods_group  where owner_id=" + seltalor.MyClass.Var.gstrOwnerID);
                }
                else {
                    return null;
                }
            }
            catch (System.Exception ex) {
                System.Windows.MessageBox.Show(ex.Message);
            }
            return strGroupID;
        }
    }
}
