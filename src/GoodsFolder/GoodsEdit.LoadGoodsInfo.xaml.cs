/*
 * Fills the goods editing control with one goods record read from MySQL by its ID. A single
 * parameterized query left-joins goods with its category, brand, supplier, small and big unit,
 * production place, grade and picture rows, and the first returned row is copied into the form's
 * boxes, combos, radio buttons and image. Single-spec goods get their spec, codes and every small-
 * and big-unit price, rounded to the configured price decimals. Multi-spec goods only record their
 * group ID. The category ID, name and level are kept in fields and turned into a full category
 * path once the reader is closed.
 */
using MySql.Data.MySqlClient;
using System;
using System.Linq;
using System.Windows.Controls;
using seltalor.MyClass;
using System.Windows;

namespace seltalor.GoodsFolder
{
    /// <summary>
    /// GoodsEdit.xaml 的交互逻辑
    /// </summary>
    public partial class GoodsEdit : UserControl
    {
        #region 窗体加载事件

        #region 读取商品信息

        #region 根据商品ID从数据库中读取此商品的所有信息并显示在窗体上
        /// <summary>
        /// 根据商品ID从数据库中读取此商品的所有信息并显示在窗体上
        /// </summary>
        /// <param name="strGoodsID">商品ID</param>
        /// <param name="blnNeedCloseCnn">是否需要在此方法中关闭数据库连接</param>
        void LoadGoodsInfoFromDB(string strGoodsID, Boolean blnNeedCloseCnn = true)
        {
            // Declared outside the try so the finally block can still close the reader when an
            // exception is thrown partway through reading.
            MySqlDataReader msdrGoodsInfo = null;
            try
            {
                // When blnNeedCloseCnn is true (the default), MysqlClass.CloseCnn is called both
                // before the query and again in the finally block. A caller passing false leaves
                // the connection handling to itself.
                if (blnNeedCloseCnn)
                {
                    MysqlClass.CloseCnn();
                }

                // Every join is a left join, so a goods row missing a brand, unit, supplier, grade
                // or picture is still returned, with DBNull in those columns. The aliases keep the
                // twice-joined unit table apart and are the names the reader uses below. Several
                // goods_pic rows for one goods would give several result rows, and only the first
                // is read.
                MySqlCommand mscGoodsInfo = new MySqlCommand("select goods.*,brand.brand_name,"
                    + "goods_category.level as category_level,goods_category.category_name, "
                    + " unit.unit_name,big_unit.unit_name as big_unit_name,customer_supplier.cs_name as supplier_name, "
                    + " production_place.name as production_place_name,goods_grade.grade_name,  goods_pic.small_pic as small_pic_new  "
                    + " from goods  left join goods_category on goods_category.category_id=goods.category_id"
                    + " left join brand on goods.brand_id=brand.brand_id "
                    + " left join customer_supplier on goods.supplier_id=customer_supplier.row_id "
                    + " left join unit on goods.small_unit_id=unit.unit_id "
                    + " left join unit as big_unit on goods.big_unit_id=big_unit.unit_id "
                    + " left join production_place on goods.production_place_id=production_place.id "
                    + " left join goods_grade on goods.grade_id=goods_grade.grade_id "
                    + " left join goods_pic on goods_pic.goods_id=goods.goods_id "
                    + " where goods.goods_id= @goods_id", MysqlClass.Connection);
                // The ID is bound as a parameter, so its text is never spliced into the SQL
                // string.
                mscGoodsInfo.Parameters.AddWithValue("@goods_id", strGoodsID);

                // Runs on the shared MysqlClass.Connection; the reader must be closed before
                // another command can use that connection.
                msdrGoodsInfo = mscGoodsInfo.ExecuteReader();
                // If no row matches the ID, no field on the form changes. The category path below
                // is still built from whatever mstrCurCategoryID, mstrCurCategoryName and
                // mintCurCategoryLevel already hold.
                if (msdrGoodsInfo.Read())
                {
                    //显示在界面上
                    cboBrand.Text = msdrGoodsInfo["brand_name"].ToString();
                    // Brand, units, production place and grade are shown by setting the combo text
                    // to the joined name, not by selecting an ID. A DBNull name becomes an empty
                    // string through ToString.
                    txtGoodsName.Text = msdrGoodsInfo["goods_name"].ToString();
                    txtModel.Text = msdrGoodsInfo["model"].ToString();

                    // Kept in fields rather than shown at once because the full path is built only
                    // after the reader has been closed.
                    mstrCurCategoryID = msdrGoodsInfo["category_id"].ToString();
                    mstrCurCategoryName = msdrGoodsInfo["category_name"].ToString();
                    // A goods row whose category_id has no match in goods_category returns DBNull
                    // for the level; it is not parsed but taken as -1 (no category path, rather
                    // than the level left in the shared static), so the remaining fields are still
                    // filled.
                    mintCurCategoryLevel = (msdrGoodsInfo["category_level"] is DBNull) ? -1 : int.Parse(msdrGoodsInfo["category_level"].ToString());

                    // Only 0 counts as single spec; any other value takes the multi-spec branch. A
                    // DBNull here makes int.Parse throw, which ends the load in the catch below.
                    if (int.Parse(msdrGoodsInfo["is_multi_spec"].ToString()) == 0)
                    {

                        //显示规格
                        rdobtnSingleSpec.IsChecked = true;
                        // Spec, goods code and barcode are filled only for single-spec goods.
                        txtSingleSpec.Text = msdrGoodsInfo["spec"].ToString();
                        txtGoodsCode.Text = msdrGoodsInfo["goods_code"].ToString();
                        txtBarcode.Text = msdrGoodsInfo["barcode"].ToString();

                        //读取各种价格
                        if (msdrGoodsInfo["purchase_price"] is DBNull)
                        {
                            // A DBNull price is shown as an empty box rather than 0, so a missing
                            // price stays distinguishable from a zero price.
                            txtPurchasePrice.Text = "";
                        }
                        else
                        {
                            // Math.Round on a decimal uses banker's rounding by default. With
                            // PriceDecimalPlaces 2, a stored 2.345 shows as "2.34" and 2.355 as
                            // "2.36".
                            txtPurchasePrice.Text = Math.Round(decimal.Parse(msdrGoodsInfo["purchase_price"].ToString()), Var.gSysParas.PriceDecimalPlaces).ToString();
                        }
                        if (msdrGoodsInfo["retail_price"] is DBNull)
                        {
                            txtRetailPrice.Text = "";
                        }
                        else
                        {
                            txtRetailPrice.Text = Math.Round(decimal.Parse(msdrGoodsInfo["retail_price"].ToString()), Var.gSysParas.PriceDecimalPlaces).ToString();
                        }
                        if (msdrGoodsInfo["wholesale_price"] is DBNull)
                        {
                            txtWholesalePrice.Text = "";
                        }
                        else
                        {
                            txtWholesalePrice.Text = Math.Round(decimal.Parse(msdrGoodsInfo["wholesale_price"].ToString()), Var.gSysParas.PriceDecimalPlaces).ToString();
                        }
                        if (msdrGoodsInfo["udf_price1"] is DBNull)
                        {
                            txtUDFPrice1.Text = "";
                        }
                        else
                        {
                            txtUDFPrice1.Text = Math.Round(decimal.Parse(msdrGoodsInfo["udf_price1"].ToString()), Var.gSysParas.PriceDecimalPlaces).ToString();
                        }
                        if (msdrGoodsInfo["udf_price2"] is DBNull)
                        {
                            txtUDFPrice2.Text = "";
                        }
                        else
                        {
                            txtUDFPrice2.Text = Math.Round(decimal.Parse(msdrGoodsInfo["udf_price2"].ToString()), Var.gSysParas.PriceDecimalPlaces).ToString();
                        }
                        if (msdrGoodsInfo["udf_price3"] is DBNull)
                        {
                            txtUDFPrice3.Text = "";
                        }
                        else
                        {
                            txtUDFPrice3.Text = Math.Round(decimal.Parse(msdrGoodsInfo["udf_price3"].ToString()), Var.gSysParas.PriceDecimalPlaces).ToString();
                        }
                        if (msdrGoodsInfo["udf_price4"] is DBNull)
                        {
                            txtUDFPrice4.Text = "";
                        }
                        else
                        {
                            txtUDFPrice4.Text = Math.Round(decimal.Parse(msdrGoodsInfo["udf_price4"].ToString()), Var.gSysParas.PriceDecimalPlaces).ToString();
                        }
                        if (msdrGoodsInfo["udf_price5"] is DBNull)
                        {
                            txtUDFPrice5.Text = "";
                        }
                        else
                        {
                            txtUDFPrice5.Text = Math.Round(decimal.Parse(msdrGoodsInfo["udf_price5"].ToString()), Var.gSysParas.PriceDecimalPlaces).ToString();
                        }

                        // Big-unit prices follow the same empty-or-rounded rule. They are filled
                        // even when double units are disabled for this goods.
                        if (msdrGoodsInfo["purchase_price_big_unit"] is DBNull)
                        {
                            txtPurchasePriceBigUnit.Text = "";
                        }
                        else
                        {
                            txtPurchasePriceBigUnit.Text = Math.Round(decimal.Parse(msdrGoodsInfo["purchase_price_big_unit"].ToString()), Var.gSysParas.PriceDecimalPlaces).ToString();
                        }
                        if (msdrGoodsInfo["retail_price_big_unit"] is DBNull)
                        {
                            txtRetailPriceBigUnit.Text = "";
                        }
                        else
                        {
                            txtRetailPriceBigUnit.Text = Math.Round(decimal.Parse(msdrGoodsInfo["retail_price_big_unit"].ToString()), Var.gSysParas.PriceDecimalPlaces).ToString();
                        }
                        if (msdrGoodsInfo["wholesale_price_big_unit"] is DBNull)
                        {
                            txtWholesalePriceBigUnit.Text = "";
                        }
                        else
                        {
                            txtWholesalePriceBigUnit.Text = Math.Round(decimal.Parse(msdrGoodsInfo["wholesale_price_big_unit"].ToString()), Var.gSysParas.PriceDecimalPlaces).ToString();
                        }
                        if (msdrGoodsInfo["udf_price1_big_unit"] is DBNull)
                        {
                            txtUDFPrice1BigUnit.Text = "";
                        }
                        else
                        {
                            txtUDFPrice1BigUnit.Text = Math.Round(decimal.Parse(msdrGoodsInfo["udf_price1_big_unit"].ToString()), Var.gSysParas.PriceDecimalPlaces).ToString();
                        }
                        if (msdrGoodsInfo["udf_price2_big_unit"] is DBNull)
                        {
                            txtUDFPrice2BigUnit.Text = "";
                        }
                        else
                        {
                            txtUDFPrice2BigUnit.Text = Math.Round(decimal.Parse(msdrGoodsInfo["udf_price2_big_unit"].ToString()), Var.gSysParas.PriceDecimalPlaces).ToString();
                        }
                        if (msdrGoodsInfo["udf_price3_big_unit"] is DBNull)
                        {
                            txtUDFPrice3BigUnit.Text = "";
                        }
                        else
                        {
                            txtUDFPrice3BigUnit.Text = Math.Round(decimal.Parse(msdrGoodsInfo["udf_price3_big_unit"].ToString()), Var.gSysParas.PriceDecimalPlaces).ToString();
                        }
                        if (msdrGoodsInfo["udf_price4_big_unit"] is DBNull)
                        {
                            txtUDFPrice4BigUnit.Text = "";
                        }
                        else
                        {
                            txtUDFPrice4BigUnit.Text = Math.Round(decimal.Parse(msdrGoodsInfo["udf_price4_big_unit"].ToString()), Var.gSysParas.PriceDecimalPlaces).ToString();
                        }
                        if (msdrGoodsInfo["udf_price5_big_unit"] is DBNull)
                        {
                            txtUDFPrice5BigUnit.Text = "";
                        }
                        else
                        {
                            txtUDFPrice5BigUnit.Text = Math.Round(decimal.Parse(msdrGoodsInfo["udf_price5_big_unit"].ToString()), Var.gSysParas.PriceDecimalPlaces).ToString();
                        }
                    }
                    else
                    {
                        //显示规格
                        rdobtnMultiSpec.IsChecked = true;
                        // In this branch the spec, code, barcode and price boxes are left as they
                        // were; only the group ID is stored.
                        mstrCurGroupID = msdrGoodsInfo["group_id"].ToString();  //多规格商品的group_id字段值相同
                    }


                    string strUnitName = msdrGoodsInfo["unit_name"].ToString();
                    // Uses the name from the joined unit table, so a missing unit row leaves the
                    // combo text empty.
                    cboSmallUnit.Text=strUnitName;

                    // Only 0 means one unit. In that case the big-unit combo and conversion-rate
                    // box are not touched.
                    if (int.Parse(msdrGoodsInfo["enabled_double_units"].ToString()) == 0)
                    {
                        //显示单位
                        chkEnabledTwoUnits.IsChecked = false;
                        
                    }
                    else
                    {
                        //显示辅助单位
                        chkEnabledTwoUnits.IsChecked = true;
                        cboBigUnit.Text = msdrGoodsInfo["big_unit_name"].ToString();
                        // The rate is rounded to ConversationRateDecimalPlaces. A DBNull rate
                        // becomes an empty string that decimal.Parse rejects, so the load stops in
                        // the catch and every later field stays unset.
                        txtConversionRate.Text = Math.Round(decimal.Parse(msdrGoodsInfo["unit_conversion_rate"].ToString()), Var.gSysParas.ConversationRateDecimalPlaces).ToString();
                    }

                    // small_pic_new is goods_pic.small_pic under its alias. It is DBNull when the
                    // goods has no picture row.
                    if (!(msdrGoodsInfo["small_pic_new"] is DBNull))
                    {
                        Byte[] byteSmallPic = (Byte[])msdrGoodsInfo["small_pic_new"];
                        if (byteSmallPic != null) //有图片数据
                        {
                            // The remove-picture icon appears in every mode except VIEW, so a
                            // viewed goods' picture cannot be removed.
                            if (mintOPType != Mode.OPType.VIEW)
                            {
                                imgRemovePic.Visibility = Visibility.Visible;  //删除图片
                            }
                            else
                            {
                                imgRemovePic.Visibility = Visibility.Hidden;  //不可删除
                            }
                            // When there is no picture, neither imgPic nor imgRemovePic is changed
                            // here.
                            PblFunction.ShowPicFromByteArray(imgPic, byteSmallPic);
                        }
                    }

                    cboProductionPlace.Text = msdrGoodsInfo["production_place_name"].ToString();
                    cboGrade.Text = msdrGoodsInfo["grade_name"].ToString();

                    if (msdrGoodsInfo["min_stock"] is DBNull)
                    {
                        txtMinStock.Text = "";
                    }
                    else
                    {
                        // Stock limits are rounded to QtyDecimalPlaces, e.g. 3 places turns
                        // 10.12345 into "10.123". Empty stays empty.
                        txtMinStock.Text = Math.Round(decimal.Parse(msdrGoodsInfo["min_stock"].ToString()), Var.gSysParas.QtyDecimalPlaces).ToString();
                    }
                    if (msdrGoodsInfo["max_stock"] is DBNull)
                    {
                        txtMaxStock.Text = "";
                    }
                    else
                    {
                        txtMaxStock.Text = Math.Round(decimal.Parse(msdrGoodsInfo["max_stock"].ToString()), Var.gSysParas.QtyDecimalPlaces).ToString();
                    }


                    // Remark and the five user-defined fields are copied as text; DBNull becomes
                    // "".
                    txtRemark.Text = msdrGoodsInfo["remark"].ToString();

                    txtUDF1.Text = msdrGoodsInfo["udf1"].ToString();
                    txtUDF2.Text = msdrGoodsInfo["udf2"].ToString();
                    txtUDF3.Text = msdrGoodsInfo["udf3"].ToString();
                    txtUDF4.Text = msdrGoodsInfo["udf4"].ToString();
                    txtUDF5.Text = msdrGoodsInfo["udf5"].ToString();
                }
                if (msdrGoodsInfo != null)//因为后面要执行新的查询语句，所以先将该读取关闭
                {
                    if (!msdrGoodsInfo.IsClosed)
                    {
                        msdrGoodsInfo.Close();
                    }
                    // Setting the reader to null lets the finally block skip it, so it is never
                    // closed twice.
                    msdrGoodsInfo = null;
                }

                //将商品类别显示到窗口上
                txtCategory.Text = MyClass.GoodsClass.GetCategoryFullPath(mstrCurCategoryID, mstrCurCategoryName, mintCurCategoryLevel);
                // Shown even when no row was found, in which case it shows the path built from the
                // earlier field values.
                txtCategory.Visibility = Visibility.Visible;
            }
            catch (Exception ex)
            {
                // Any failure is reported in a message box and not rethrown, so the caller cannot
                // tell a failed load from a successful one. Fields filled before the failure stay
                // on the form.
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // Reached when an exception left the reader open. On the normal path it was
                // already closed and set to null above.
                if (msdrGoodsInfo != null)
                {
                    if (!msdrGoodsInfo.IsClosed)
                    {
                        msdrGoodsInfo.Close();
                    }
                    msdrGoodsInfo = null;
                }
                // Sits in finally so the connection is closed on both success and error whenever
                // this method was asked to manage it.
                if (blnNeedCloseCnn)
                {
                    MysqlClass.CloseCnn();
                }
            }
        }
        #endregion
        #endregion

        #endregion
    }
}
