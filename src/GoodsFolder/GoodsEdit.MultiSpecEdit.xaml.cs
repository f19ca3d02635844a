/*
 * Loads the goods rows that make up one multi-spec group from MySQL into mlstSpecSource, which the
 * grid shows, and ticks the spec checkboxes for the spec types and specs the group uses. It passes
 * each checkbox whether the related goods are already in use. After loading, it copies the rows
 * into mlstSpecSourceOldData, and DeleteGoodsForNoNeedForEdit and ExistGoodsDataBefore match that
 * list against the edited list by the three spec IDs, so the load must run first. The other
 * handlers limit price and quantity typing to the configured decimal places and recompute
 * initial-stock amounts and average unit cost from quantity times unit cost.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
using MySql.Data.MySqlClient;
using seltalor.MyClass;
using MaterialDesignThemes.Wpf;
using System.Windows.Threading;


namespace seltalor.GoodsFolder
{
    /// <summary>
    /// GoodsEdit.xaml 的互動邏輯
    /// </summary>
    public partial class GoodsEdit : UserControl
    {
        /// <summary>
        /// Builds one SpecSourceClass per goods row of the group for the current owner, then finds
        /// the spec types and specs the group uses and checks them in the UI. When blnNeedCloseCnn
        /// is true, the connection is closed before the work and again in finally. When it is
        /// false, the caller's connection is left as it is. Errors are shown in a message box and
        /// not rethrown, so a caller cannot tell a failed load from an empty one.
        /// </summary>
        private void LoadMultiSpecsForEditFromDB(string strGroupID,string strSmallUnitName,bool blnNeedCloseCnn=true)
        {
            //讀取多重規格明細
            MySqlDataReader dtrRecord=null;

            // intIndex is reused three times: as the zero-based row position while reading goods,
            // as the spec slot number 1 to 3, and as the position in mlstSpecChecked.
            int intIndex;
            // This value is copied onto every loaded row as CanEdit: 0 in VIEW mode and 1 in every
            // other mode.
            int intCanEdit;

            // These hold the spec type ID of slots 1 to 3 for the group. A slot that stays null
            // gets no CheckSpecType call and no spec query below.
            string strSpecTypeID1 = null;
            string strSpecTypeID2 = null;
            string strSpecTypeID3 = null;
            string strSpecTypeID;
            decimal decNum;
            bool blnUsing;
            string strSQL;
            try
            {
                // This close pairs with the close in finally, which is also guarded by
                // blnNeedCloseCnn.
                if (blnNeedCloseCnn) MysqlClass.CloseCnn(); //有需求邊連邊更新, 先關掉原來的連線
                //複製也是一種修改
                if (mintOPType == Mode.OPType.VIEW)
                {
                    // Only VIEW makes the rows read-only. MODIFY, copy and any other mode get
                    // CanEdit = 1.
                    intCanEdit = 0;
                }
                else
                {
                    intCanEdit = 1;
                }
               

                //讀取多重規格明細
                this.mlstSpecSource.Clear();

               // Returns one row per goods in the group, ordered by goods_id, so Index and list
               // order follow goods_id. Left joins keep goods whose spec slots or picture row have
               // no match; those columns then come back as NULL. The spec type names and spec
               // names are aliased with the suffixes _1 to _3 so each slot can be read separately.
               strSQL= "select goods.*,spec_type1.spec_type_name as  spec_type_name_1,spec_type2.spec_type_name as spec_type_name_2,spec_type3.spec_type_name as spec_type_name_3, " +
                  "spec1.spec_name as spec_name_1,spec2.spec_name as spec_name_2,spec3.spec_name as spec_name_3 ," +
                  "goods_pic.small_pic as small_pic_new,goods_pic.big_pic as big_pic_new " +
                  "from goods " +
                  "left join goods_spec_type as spec_type1 on spec_type1.spec_type_id=goods.spec_type_id_1 " +
                  "left join goods_spec_type as spec_type2 on spec_type2.spec_type_id=goods.spec_type_id_2 " +
                  "left join goods_spec_type as spec_type3 on spec_type3.spec_type_id=goods.spec_type_id_3 " +
                  "left join goods_spec as spec1 on spec1.spec_id=goods.spec_id_1 " +
                  "left join goods_spec as spec2 on spec2.spec_id=goods.spec_id_2 " +
                  "left join goods_spec as spec3 on spec3.spec_id=goods.spec_id_3 " +
                  "left join goods_pic on goods_pic.goods_id =goods.goods_id " +
                  "where goods.group_id= @group_id and goods.owner_id=@owner_id order by goods.goods_id ";

                MySqlCommand cmdRecord = new MySqlCommand(strSQL, MysqlClass.Connection);
                // Group and owner are bound as parameters. The owner filter comes from
                // Var.gstrOwnerID.
                cmdRecord.Parameters.AddWithValue("@group_id", strGroupID);
                cmdRecord.Parameters.AddWithValue("@owner_id", Var.gstrOwnerID);
                // The reader stays open until the loop ends and must be closed before any other
                // command runs on this connection.
                dtrRecord = (MySqlDataReader)cmdRecord.ExecuteReader();


                intIndex = 0;

                while (dtrRecord.Read())
                {

                    SpecSourceClass pSpecSource = new SpecSourceClass();

                    pSpecSource.CanEdit = intCanEdit;

                    // A has_spec_id_n value of 1 marks slot n as used. For any other value, the
                    // four slot fields keep their SpecSourceClass defaults. A NULL flag turns into
                    // an empty string, int.Parse then throws, and the catch block ends the whole
                    // load.
                    if (int.Parse(dtrRecord["has_spec_id_1"].ToString()) == 1)
                    {
                        pSpecSource.SpecTypeID1 = dtrRecord["spec_type_id_1"].ToString();
                        pSpecSource.SpecTypeName1 = dtrRecord["spec_type_name_1"].ToString();
                        pSpecSource.SpecID1 = dtrRecord["spec_id_1"].ToString();
                        pSpecSource.SpecValue1 = dtrRecord["spec_name_1"].ToString(); ;
                    }
                    if (int.Parse(dtrRecord["has_spec_id_2"].ToString()) == 1)
                    {
                        pSpecSource.SpecTypeID2 = dtrRecord["spec_type_id_2"].ToString();
                        pSpecSource.SpecTypeName2 = dtrRecord["spec_type_name_2"].ToString();
                        pSpecSource.SpecID2 = dtrRecord["spec_id_2"].ToString();
                        pSpecSource.SpecValue2 = dtrRecord["spec_name_2"].ToString(); ;

                    }
                    if (int.Parse(dtrRecord["has_spec_id_3"].ToString()) == 1)
                    {
                        pSpecSource.SpecTypeID3 = dtrRecord["spec_type_id_3"].ToString();
                        pSpecSource.SpecTypeName3 = dtrRecord["spec_type_name_3"].ToString();
                        pSpecSource.SpecID3 = dtrRecord["spec_id_3"].ToString();
                        pSpecSource.SpecValue3 = dtrRecord["spec_name_3"].ToString(); ;
                    }

                    //已有的图片
                    pSpecSource.ExistedPic = 0;

                    // The DBNull test must come before the cast, because casting DBNull to byte[]
                    // throws.
                    if (!(dtrRecord["small_pic_new"] is System.DBNull))
                    {
                        pSpecSource.bytesPicSmall = (byte[])(dtrRecord["small_pic_new"]);
                        //複製是一種新增
                        if (mintOPType!=Mode.OPType.VIEW)
                            pSpecSource.ExistedPic = 1;


                    }
                    else
                    {
                        //複製是一種新增
                        if (mintOPType!=Mode.OPType.VIEW)
                            SetEmptyPic(mintOPType, pSpecSource);
                    }

                    // The big picture is loaded in every mode. There is no else branch, so
                    // bytesPicBig keeps its default when the column is NULL.
                    if (!(dtrRecord["big_pic_new"] is System.DBNull))
                    {
                            pSpecSource.bytesPicBig = (byte[])(dtrRecord["big_pic_new"]);
                    }


                    pSpecSource.GoodsID = dtrRecord["goods_id"].ToString();
                    pSpecSource.GoodsCode = dtrRecord["goods_code"].ToString(); ;
                    pSpecSource.Barcode = dtrRecord["barcode"].ToString(); ;
                    pSpecSource.Remark = dtrRecord["remark"].ToString(); ;

                    // Every row gets the same small-unit name from the caller. It does not come
                    // from the row.
                    pSpecSource.SmallUnitName = strSmallUnitName;

                    string strNum;

                    // Each price column follows this pattern: NULL becomes an empty string, and
                    // any other value is parsed, rounded to PriceDecimalPlaces and stored as text.
                    // Math.Round on a decimal rounds half to even by default, so with 2 places
                    // 12.3456 becomes 12.35 and 2.125 becomes 2.12.
                    if (dtrRecord["purchase_price"] is System.DBNull)
                    {
                        strNum = "";
                    }
                    else
                    {
                        decNum = Math.Round(decimal.Parse(dtrRecord["purchase_price"].ToString()), Var.gSysParas.PriceDecimalPlaces);
                        strNum = decNum.ToString();
                    }
                    pSpecSource.PurchasePrice = strNum;

                    if (dtrRecord["retail_price"] is System.DBNull)
                    {
                        strNum = "";
                    }
                    else
                    {
                        decNum = Math.Round(decimal.Parse(dtrRecord["retail_price"].ToString()), Var.gSysParas.PriceDecimalPlaces);
                        strNum = decNum.ToString();
                    }
                    pSpecSource.RetailPrice = strNum;

                    if (dtrRecord["wholesale_price"] is System.DBNull)
                    {
                        strNum = "";
                    }
                    else
                    {
                        decNum = Math.Round(decimal.Parse(dtrRecord["wholesale_price"].ToString()), Var.gSysParas.PriceDecimalPlaces);
                        strNum = decNum.ToString();
                    }
                    pSpecSource.WholeSalePrice = strNum;

                    // The five user-defined prices for the small unit use the same rule: NULL
                    // gives an empty string, otherwise the value is rounded to PriceDecimalPlaces.
                    if (dtrRecord["udf_price1"] is System.DBNull)
                    {
                        strNum = "";
                    }
                    else
                    {
                        decNum = Math.Round(decimal.Parse(dtrRecord["udf_price1"].ToString()), Var.gSysParas.PriceDecimalPlaces);
                        strNum = decNum.ToString();
                    }
                    pSpecSource.UDFPrice1 = strNum;

                    if (dtrRecord["udf_price2"] is System.DBNull)
                    {
                        strNum = "";
                    }
                    else
                    {
                        decNum = Math.Round(decimal.Parse(dtrRecord["udf_price2"].ToString()), Var.gSysParas.PriceDecimalPlaces);
                        strNum = decNum.ToString();
                    }
                    pSpecSource.UDFPrice2 = strNum;

                    if (dtrRecord["udf_price3"] is System.DBNull)
                    {
                        strNum = "";
                    }
                    else
                    {
                        decNum = Math.Round(decimal.Parse(dtrRecord["udf_price3"].ToString()), Var.gSysParas.PriceDecimalPlaces);
                        strNum = decNum.ToString();
                    }
                    pSpecSource.UDFPrice3 = strNum;

                    if (dtrRecord["udf_price4"] is System.DBNull)
                    {
                        strNum = "";
                    }
                    else
                    {
                        decNum = Math.Round(decimal.Parse(dtrRecord["udf_price4"].ToString()), Var.gSysParas.PriceDecimalPlaces);
                        strNum = decNum.ToString();
                    }
                    pSpecSource.UDFPrice4 = strNum;

                    if (dtrRecord["udf_price5"] is System.DBNull)
                    {
                        strNum = "";
                    }
                    else
                    {
                        decNum = Math.Round(decimal.Parse(dtrRecord["udf_price5"].ToString()), Var.gSysParas.PriceDecimalPlaces);
                        strNum = decNum.ToString();
                    }
                    pSpecSource.UDFPrice5 = strNum;

                    // The big-unit prices repeat the small-unit pattern column by column, with the
                    // same rounding and the same empty string for NULL.
                    if (dtrRecord["purchase_price_big_unit"] is System.DBNull)
                    {
                        strNum = "";
                    }
                    else
                    {
                        decNum = Math.Round(decimal.Parse(dtrRecord["purchase_price_big_unit"].ToString()), Var.gSysParas.PriceDecimalPlaces);
                        strNum = decNum.ToString();
                    }
                    pSpecSource.PurchasePriceBigUnit = strNum;

                    if (dtrRecord["retail_price_big_unit"] is System.DBNull)
                    {
                        strNum = "";
                    }
                    else
                    {
                        decNum = Math.Round(decimal.Parse(dtrRecord["retail_price_big_unit"].ToString()), Var.gSysParas.PriceDecimalPlaces);
                        strNum = decNum.ToString();
                    }
                    pSpecSource.RetailPriceBigUnit = strNum;

                    if (dtrRecord["wholesale_price_big_unit"] is System.DBNull)
                    {
                        strNum = "";
                    }
                    else
                    {
                        decNum = Math.Round(decimal.Parse(dtrRecord["wholesale_price_big_unit"].ToString()), Var.gSysParas.PriceDecimalPlaces);
                        strNum = decNum.ToString();
                    }
                    pSpecSource.WholeSalePriceBigUnit = strNum;

                    if (dtrRecord["udf_price1_big_unit"] is System.DBNull)
                    {
                        strNum = "";
                    }
                    else
                    {
                        decNum = Math.Round(decimal.Parse(dtrRecord["udf_price1_big_unit"].ToString()), Var.gSysParas.PriceDecimalPlaces);
                        strNum = decNum.ToString();
                    }
                    pSpecSource.UDFPrice1BigUnit = strNum;

                    if (dtrRecord["udf_price2_big_unit"] is System.DBNull)
                    {
                        strNum = "";
                    }
                    else
                    {
                        decNum = Math.Round(decimal.Parse(dtrRecord["udf_price2_big_unit"].ToString()), Var.gSysParas.PriceDecimalPlaces);
                        strNum = decNum.ToString();
                    }
                    pSpecSource.UDFPrice2BigUnit = strNum;

                    if (dtrRecord["udf_price3_big_unit"] is System.DBNull)
                    {
                        strNum = "";
                    }
                    else
                    {
                        decNum = Math.Round(decimal.Parse(dtrRecord["udf_price3_big_unit"].ToString()), Var.gSysParas.PriceDecimalPlaces);
                        strNum = decNum.ToString();
                    }
                    pSpecSource.UDFPrice3BigUnit = strNum;

                    if (dtrRecord["udf_price4_big_unit"] is System.DBNull)
                    {
                        strNum = "";
                    }
                    else
                    {
                        decNum = Math.Round(decimal.Parse(dtrRecord["udf_price4_big_unit"].ToString()), Var.gSysParas.PriceDecimalPlaces);
                        strNum = decNum.ToString();
                    }
                    pSpecSource.UDFPrice4BigUnit = strNum;

                    if (dtrRecord["udf_price5_big_unit"] is System.DBNull)
                    {
                        strNum = "";
                    }
                    else
                    {
                        decNum = Math.Round(decimal.Parse(dtrRecord["udf_price5_big_unit"].ToString()), Var.gSysParas.PriceDecimalPlaces);
                        strNum = decNum.ToString();
                    }
                    pSpecSource.UDFPrice5BigUnit = strNum;

                    // Index is the zero-based load position, so it equals the row's position in
                    // mlstSpecSource right after loading.
                    pSpecSource.Index = intIndex;


                    // Pictures just read from the database are marked as not needing to be saved.
                    pSpecSource.NeedToSavePic = false;




                    this.mlstSpecSource.Add(pSpecSource);

                    intIndex = intIndex + 1;

                }

                // The first reader is closed here because the next command runs on the same MySQL
                // connection, which allows only one open reader at a time.
                if (dtrRecord != null)
                {
                    if (!dtrRecord.IsClosed)
                    {
                        dtrRecord.Close();
                    }
                    dtrRecord = null;
                }

                //讀取規格類別與規格名稱
                //先從已被使用的商品取得 合併多規格組合的商品
               


               blnUsing=DeleteClass.GoodsIsUsed(GetAllGoodsIDByGroupID(strGroupID));

                // Before this query, blnUsing records whether any goods in the group is in use.
                // The query lists the distinct flag and type combinations among goods that use at
                // least one spec slot. Only the first row in has_spec_id order is read below, so
                // that row alone sets the slot type IDs.
                MySqlCommand cmdSpecType = new MySqlCommand("select distinct " +
                   " has_spec_id_1,spec_type_id_1,has_spec_id_2,spec_type_id_2,has_spec_id_3,spec_type_id_3 " +
                   " from goods  where group_id= @group_id" +
                    " and (has_spec_id_1=1 or has_spec_id_2=1 or has_spec_id_3=1 ) order by has_spec_id_1,has_spec_id_2,has_spec_id_3 ", MysqlClass.Connection);
                cmdSpecType.Parameters.AddWithValue("@group_id", strGroupID);
                dtrRecord = (MySqlDataReader)cmdSpecType.ExecuteReader();


                // When no goods in the group uses a spec slot, this read fails and all three type
                // IDs stay null.
                if (dtrRecord.Read())
                {
                    if (int.Parse(dtrRecord["has_spec_id_1"].ToString()) == 1) strSpecTypeID1 = dtrRecord["spec_type_id_1"].ToString();
                    if (int.Parse(dtrRecord["has_spec_id_2"].ToString()) == 1) strSpecTypeID2 = dtrRecord["spec_type_id_2"].ToString();
                    if (int.Parse(dtrRecord["has_spec_id_3"].ToString()) == 1) strSpecTypeID3 = dtrRecord["spec_type_id_3"].ToString();

                }

                if (dtrRecord != null)
                {
                    if (!dtrRecord.IsClosed)
                    {
                        dtrRecord.Close();
                    }
                    dtrRecord = null;
                }

                // Each used spec type is checked in the UI. The same group-wide blnUsing value is
                // passed for all three slots.
                if (strSpecTypeID1 != null) { CheckSpecType(strSpecTypeID1, blnUsing); }
                if (strSpecTypeID2 != null) { CheckSpecType(strSpecTypeID2, blnUsing); }
                if (strSpecTypeID3 != null) { CheckSpecType(strSpecTypeID3, blnUsing); }



                // mlstSpecChecked is rebuilt from scratch. It gets one entry per distinct spec ID
                // in each used slot, tagged with its slot number.
                mlstSpecChecked.Clear();
                // The counter 1 to 3 picks slot 1, 2 or 3's type ID in turn.
                for (intIndex = 1; intIndex <= 3; intIndex++)
                {
                    if (intIndex == 1)
                    {
                        strSpecTypeID = strSpecTypeID1;
                    }
                    else if (intIndex == 2)
                    {
                        strSpecTypeID = strSpecTypeID2;
                    }
                    else
                    {
                        strSpecTypeID = strSpecTypeID3;
                    }

                    if (strSpecTypeID != null)
                    {
                        // The UNION searches all three spec columns for specs of this type, so a
                        // spec is found whichever column stores it. UNION also removes duplicates,
                        // so each spec ID appears once per slot.
                        MySqlCommand cmdSpec = new MySqlCommand("select spec_id_1 as spec_id from goods where group_id=@group_id and spec_type_id_1 = @spec_type_id" +
                            " union " +
                            " select spec_id_2 as spec_id from goods where group_id=@group_id and spec_type_id_2 = @spec_type_id" +
                            " union " +
                            " select spec_id_3 as spec_id from goods where group_id=@group_id and spec_type_id_3 = @spec_type_id", MysqlClass.Connection);
                        cmdSpec.Parameters.AddWithValue("@group_id", strGroupID);
                        cmdSpec.Parameters.AddWithValue("@spec_type_id", strSpecTypeID);
                        dtrRecord = (MySqlDataReader)cmdSpec.ExecuteReader();

                        while (dtrRecord.Read())
                        {
                            SpecClass pSpecClass = new SpecClass();
                            pSpecClass.SpecID = dtrRecord["spec_id"].ToString();
                            // SN holds the slot number 1 to 3, which later selects the checkbox
                            // group.
                            pSpecClass.SN = intIndex;

                            mlstSpecChecked.Add(pSpecClass);
                        }

                        if (dtrRecord != null)
                        {
                            if (!dtrRecord.IsClosed)
                            {
                                dtrRecord.Close();
                            }
                            dtrRecord = null;
                        }
                    }

                }

                // Here strSpecTypeID2 holds a spec ID, not a type ID, because its slot-2 value is
                // no longer needed. The in-use check is done again per spec, so a spec counts as
                // used only when goods carrying that spec are used.
                for (intIndex = 0; intIndex < mlstSpecChecked.Count; intIndex++)
                {
                    strSpecTypeID2 = mlstSpecChecked[intIndex].SpecID;
                    blnUsing = DeleteClass.GoodsIsUsed(GetAllGoodsIDBySpecID(strGroupID, strSpecTypeID2));

                    // SN 1 and 2 go to their own checkbox groups, and any other value goes to
                    // group 3.
                    if (mlstSpecChecked[intIndex].SN == 1)
                    {
                        CheckSpec(wpCheckBoxGroup1, strSpecTypeID2, blnUsing);
                    }
                    else if (mlstSpecChecked[intIndex].SN == 2)
                    {
                        CheckSpec(wpCheckBoxGroup2, strSpecTypeID2, blnUsing);
                    }
                    else
                    {
                        CheckSpec(wpCheckBoxGroup3, strSpecTypeID2, blnUsing);
                    }
                }

                //處理舊資料的外觀
                CloneSpecSource();

                // CloneSpecSource, called just above, fills the snapshot list that later edits are
                // compared against. Setting ItemsSource to null first makes the grid rebind, even
                // though the same list instance is assigned again.
                grdSpecs.ItemsSource = null;
                grdSpecs.ItemsSource = mlstSpecSource;


                // The record count shown is the number of goods rows loaded for the group.
                txtTotalRec.Text = mlstSpecSource.Count.ToString();



            }
            catch (Exception ex)
            {
                // Only the message is shown. The grid and checkboxes may keep whatever state was
                // reached before the exception.
                MessageBox.Show(ex.Message);

            }
            finally
            {

                // If an exception left a reader open, it is closed here so that later commands on
                // the connection can run.
                if (dtrRecord != null)
                {
                    if (!dtrRecord.IsClosed)
                    {
                        dtrRecord.Close();
                    }
                    dtrRecord = null;
                }
                // The connection is closed only when this method also closed it on entry.
                if (blnNeedCloseCnn) MysqlClass.CloseCnn();
               
            }





        }

        /// <summary>
        /// Appends every element of mlstSpecSource to mlstSpecSourceOldData, in order. The target
        /// is not cleared first, so each call adds to what is already there.
        /// </summary>
        private void CloneSpecSource()
        {
            foreach (SpecSourceClass ssc in mlstSpecSource)
            {
                mlstSpecSourceOldData.Add(ssc);
            }
        }

        /// <summary>
        /// Runs only in MODIFY mode; every other mode returns true right away. For each snapshot
        /// row whose spec ID triple matches no current row, its goods is deleted unless it is in
        /// use. The result is false only when an exception is caught. Deletions made before that
        /// exception are not undone.
        /// </summary>
        private Boolean DeleteGoodsForNoNeedForEdit()
        {
            int intIndexOld;
            int intIndexNew;

            string strSpecID1;
            string strSpecID2;
            string strSpecID3;

            string strSpecIDNew1;
            string strSpecIDNew2;
            string strSpecIDNew3;

            bool blnFind = false;

            string strGoodsID;

            Boolean rtn = true;

            try
            {
                //複製是一種新增
                if (mintOPType != Mode.OPType.MODIFY) return true;

                //比較新舊規格，看哪個舊規格組合不再需要了，就直接刪除
                for (intIndexOld = 0; intIndexOld < mlstSpecSourceOldData.Count; intIndexOld++)
                {
                    // A combination is identified only by its three spec IDs. Prices, codes and
                    // pictures are not part of the match.
                    strSpecID1 = mlstSpecSourceOldData[intIndexOld].SpecID1;
                    strSpecID2 = mlstSpecSourceOldData[intIndexOld].SpecID2;
                    strSpecID3 = mlstSpecSourceOldData[intIndexOld].SpecID3;

                    blnFind = false;
                    for (intIndexNew = 0; intIndexNew < mlstSpecSource.Count; intIndexNew++)
                    {
                        strSpecIDNew1 = mlstSpecSource[intIndexNew].SpecID1;
                        strSpecIDNew2 = mlstSpecSource[intIndexNew].SpecID2;
                        strSpecIDNew3 = mlstSpecSource[intIndexNew].SpecID3;

                        // string.Compare treats two nulls as equal and null against text as
                        // unequal. So old (A, B, null) matches new (A, B, null), while old (A, C,
                        // null) with no such new row is removed.
                        if (string.Compare(strSpecID1, strSpecIDNew1) == 0 && string.Compare(strSpecID2, strSpecIDNew2) == 0 && string.Compare(strSpecID3, strSpecIDNew3) == 0)
                        {
                            blnFind = true;
                            break;
                        }

                    }

                    if (!blnFind)
                    {

                        // The goods ID comes from the snapshot row, which is the goods stored when
                        // the group was loaded.
                        strGoodsID = mlstSpecSourceOldData[intIndexOld].GoodsID;


                        // GoodsIsUsed takes a parenthesised ID list, so the single ID is wrapped
                        // in parentheses.
                        string strGoodsIDs = "(" + strGoodsID + ")";

                        // A goods that is already in use is kept even though its spec combination
                        // was removed.
                        if (!DeleteClass.GoodsIsUsed(strGoodsIDs))
                        {
                            //刪除商品
                            DeleteClass.DeleteGoods(false, strGoodsID); //這裡不用先關和再開
                        }
                    }

                }



            }
            catch (Exception ex)
            {
                // False tells the caller that deletion stopped partway through.
                rtn = false;
                MessageBox.Show(ex.Message);

            }
            finally
            {




            }

            return rtn;


        }

        /// <summary>
        /// The helper's result becomes e.Handled, so it decides whether the key is swallowed. Typed
        /// decimals are limited to PriceDecimalPlaces.
        /// </summary>
        private void txtRetailPrice_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            e.Handled = PblFunction.AllowTextBoxDecimal(sender, e, Var.gSysParas.PriceDecimalPlaces, false);
        }

        /// <summary>
        /// Conversion-rate input is limited to ConversationRateDecimalPlaces.
        /// </summary>
        private void txtConversionRate_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            e.Handled = PblFunction.AllowTextBoxDecimal(sender, e, Var.gSysParas.ConversationRateDecimalPlaces, false);
        }

        private void txtPurchasePrice_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            e.Handled = PblFunction.AllowTextBoxDecimal(sender, e, Var.gSysParas.PriceDecimalPlaces, false);
        }

        /// <summary>
        /// The TextBox Tag holds the row index as text. A null Tag skips the update, and a
        /// non-numeric Tag makes int.Parse throw here.
        /// </summary>
        private void txtPurchasePrice_TextChanged(object sender, TextChangedEventArgs e)
        {
            {
                if ((sender as TextBox).Tag != null)
                {
                    int intIndex = int.Parse((sender as TextBox).Tag.ToString());

                    MultiSpecsSamePrice(sender, intIndex);
                }


            }
        }

       

        /// <summary>
        /// Handler with no body. Unloading the control triggers no cleanup here.
        /// </summary>
        private void uc_Unloaded(object sender, RoutedEventArgs e)
        {

        }


        /// <summary>
        /// Minimum stock uses the quantity precision, QtyDecimalPlaces.
        /// </summary>
        private void txtMinStock_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            e.Handled = PblFunction.AllowTextBoxDecimal(sender, e, Var.gSysParas.QtyDecimalPlaces, false);
        }

        /// <summary>
        /// Same quantity limit as minimum stock. Any exception from the helper is shown instead of
        /// being thrown further.
        /// </summary>
        private void txtInitialQty_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            try
            {
                e.Handled = PblFunction.AllowTextBoxDecimal(sender, e, Var.gSysParas.QtyDecimalPlaces,false);
            }
            catch (Exception ex)
            {

                MessageBox.Show(ex.Message);
            }
           
        }

        /// <summary>
        /// Recomputes Amount for the warehouse whose WarehouseID equals the TextBox Tag, as
        /// quantity times that row's UnitCost rounded to AmountDecimalPlaces. Blank text returns
        /// without any change. Non-numeric text, or a blank UnitCost, throws and shows a message.
        /// With a quantity of 3, a cost of 2.505 and 2 places, 7.515 rounds half to even to 7.52.
        /// </summary>
        private void txtInitialQty_TextChanged(object sender, TextChangedEventArgs e)
        {
            int intIndex = 0;

            try
            {
                decimal decQty;
                decimal decUnitCost;
                decimal decAmount;

                string strValue =(sender as TextBox).Text.Trim().ToString();
                if (strValue.Length <= 0) return;
                decQty = decimal.Parse(strValue);

                string strWarehouseID = (sender as TextBox).Tag.ToString();
                intIndex = 0;
                // Only the first matching warehouse row is updated, because the loop breaks on the
                // first match.
                for (; intIndex < mlstInitial.Count; intIndex++)
                {

                    if (string.Compare(strWarehouseID, mlstInitial[intIndex].WarehouseID) == 0)
                    {
                        decUnitCost = decimal.Parse(mlstInitial[intIndex].UnitCost);

                        decAmount = decQty * decUnitCost;
                        mlstInitial[intIndex].Amount = Math.Round(decAmount, Var.gSysParas.AmountDecimalPlaces).ToString();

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
        /// Blank quantity is replaced with 0, so the quantity is never left empty and later
        /// decimal.Parse calls on it succeed.
        /// </summary>
        private void txtInitialQty_LostFocus(object sender, RoutedEventArgs e)
        {
            if ((sender as TextBox).Text.Trim().ToString().Length <= 0) (sender as TextBox).Text = "0";
        }

        /// <summary>
        /// When chkSameCostSingleSpec is checked, the new cost is written to every warehouse row
        /// and each Amount is recomputed. Otherwise only the row whose WarehouseID matches the Tag
        /// has its Amount recomputed, and its UnitCost is not written here.
        /// </summary>
        private void txtInitialUnitCost_TextChanged(object sender, TextChangedEventArgs e)
        {
            int intIndex = 0;

            try
            {
                decimal decQty;
                decimal decUnitCost;
                decimal decAmount;

                 TextBox tb= (sender as TextBox );
                string strValue =tb.Text.Trim().ToString();
                if (strValue.Length <= 0) return;
                decUnitCost = decimal.Parse(strValue);

                string strWarehouseID = tb.Tag.ToString();
                intIndex = 0;
                for (; intIndex < mlstInitial.Count; intIndex++)
                {

                    // The checkbox is read on every pass, so all rows use the same branch unless
                    // its state changes during the loop.
                    if (chkSameCostSingleSpec.IsChecked == true)
                    {
                        // InitialQty must parse as a decimal. A blank value throws and stops the
                        // update for the remaining rows.
                        decQty = decimal.Parse(mlstInitial[intIndex].InitialQty);

                        decAmount = decQty * decUnitCost;

                        mlstInitial[intIndex].UnitCost=decUnitCost.ToString();
                        mlstInitial[intIndex].Amount = Math.Round(decAmount, Var.gSysParas.AmountDecimalPlaces).ToString();

                       
                    }
                    else
                    {
                        if (string.Compare(strWarehouseID, mlstInitial[intIndex].WarehouseID) == 0)
                        {
                            decQty = decimal.Parse(mlstInitial[intIndex].InitialQty);

                            decAmount = decQty * decUnitCost;
                            mlstInitial[intIndex].Amount = Math.Round(decAmount, Var.gSysParas.AmountDecimalPlaces).ToString();

                            break;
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
        /// Unit cost uses PriceDecimalPlaces, like the other price fields.
        /// </summary>
        private void txtInitialUnitCost_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            try
            {
                e.Handled = PblFunction.AllowTextBoxDecimal(sender, e, Var.gSysParas.PriceDecimalPlaces, false);
            }
            catch (Exception ex)
            {

                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// The button Tag holds the grid row index. An empty Tag shows message 30072 and stops. The
        /// window receives mlstSpecSource by ref, the row index and the current unit, brand, name
        /// and model texts, and ShowDialog blocks until it closes.
        /// </summary>
        private void btnModifyInitialMultiSpec_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string strTemp = (sender as Button).Tag.ToString();
                if (strTemp == null || strTemp.Length <= 0)
                {
                    MessageBox.Show(PblFunction.ReadTextFromLanguage("30072")); //"无多重规格资料，请返回修改多重规格"
                    return;
                }
                int intRow = int.Parse(strTemp);
                GoodsInitialMultiSpecWindow pWin = new GoodsInitialMultiSpecWindow();
                pWin.ReceiveData(mintOPType, ref this.mlstSpecSource, intRow, cboSmallUnit.Text.Trim(), cboBrand.Text, txtGoodsName.Text, txtModel.Text);
                pWin.ShowDialog();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }








        /// <summary>
        /// Opens the initial-stock window modally without calling ReceiveData, so no rows or header
        /// fields are passed to it.
        /// </summary>
        private void imgModifyInitialMultiSpec_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            GoodsInitialMultiSpecWindow pWin = new GoodsInitialMultiSpecWindow();
            pWin.ShowDialog();
        }

        /// <summary>
        /// Applies one unit cost, rounded to PriceDecimalPlaces, to every warehouse of every spec
        /// combination. For each warehouse, Amount is the cost times InitialQty, rounded to
        /// AmountDecimalPlaces. AvgUnitCost is the summed amount divided by the summed quantity, or
        /// 0 when the total quantity is 0. With 3 price places, 2 amount places, a cost of 1.333
        /// and quantities 1 and 2, the amounts are 1.33 and 2.67, and the average is 4.00/3, which
        /// is left unrounded.
        /// </summary>
        private void btnSameUnitCost_MultiSpecs_Click(object sender, RoutedEventArgs e)
        {
            int intIndex = 0;
            int intIndex2;

             decimal decQty;
            decimal decUnitCost ;
            decimal decAmount;
            decimal decQtyTotal = 0;
            decimal decValue;
            decimal decAmountTotal = 0;

            try
            {
                // An empty uniform cost shows message 30073 and changes nothing.
                if (txtSameUnitCost.Text.Trim().Length <= 0)
                {
                    MessageBox.Show(PblFunction.ReadTextFromLanguage("30073")); //请输入统一单位成本
                    return;
                }

                decUnitCost = Math.Round(decimal.Parse(txtSameUnitCost.Text.Trim()),Var.gSysParas.PriceDecimalPlaces);

                for (intIndex = 0; intIndex < mlstSpecSource.Count; intIndex++)
                {
                    // The totals are reset for each combination, so each average covers only that
                    // combination's warehouses.
                    decQtyTotal = 0;
                    decAmountTotal = 0;

                    //每個單位的單位成本都要更新
                    for (intIndex2 = 0; intIndex2<mlstSpecSource[intIndex].colInitial.Count; intIndex2++)
                    {
                        mlstSpecSource[intIndex].colInitial[intIndex2].UnitCost = decUnitCost.ToString();

                         // InitialQty is parsed per warehouse. A blank or non-numeric value
                         // throws, and rows already updated keep their new values.
                         decQty = decimal.Parse(mlstSpecSource[intIndex].colInitial[intIndex2].InitialQty);

                        decAmount=Math.Round(decUnitCost *  decQty, Var.gSysParas.AmountDecimalPlaces);
                        mlstSpecSource[intIndex].colInitial[intIndex2].Amount = decAmount.ToString();


                        decQtyTotal = decQtyTotal + decQty;
                        decAmountTotal = decAmountTotal + decAmount;

                        

                    }
                    // The zero test avoids dividing by zero when every quantity is 0 or the
                    // quantities cancel out.
                    if (decQtyTotal != 0)
                    {
                        decValue = decAmountTotal / decQtyTotal;
                    }
                    else
                    {
                        decValue = 0;
                    }

                    mlstSpecSource[intIndex].AvgUnitCost = decValue.ToString();
                }

                
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Returns true when the combination at intIndexNewData has the same spec ID triple as any
        /// snapshot row, using the same null-aware comparison as DeleteGoodsForNoNeedForEdit. An
        /// index out of range throws inside the try, a message is shown and the method returns
        /// false.
        /// </summary>
        private bool ExistGoodsDataBefore(int intIndexNewData)
        {

            int intIndexOld;

            string strSpecIDOld1;
            string strSpecIDOld2;
            string strSpecIDOld3;
            
            string strSpecIDNew1;
            string strSpecIDNew2;
            string strSpecIDNew3;
            
            bool blnFind = false;

            try
            {

                strSpecIDNew1 = mlstSpecSource[intIndexNewData].SpecID1;
                strSpecIDNew2 = mlstSpecSource[intIndexNewData].SpecID2;
                strSpecIDNew3 = mlstSpecSource[intIndexNewData].SpecID3;

                for (intIndexOld = 0; intIndexOld < mlstSpecSourceOldData.Count; intIndexOld++)
                {
                    strSpecIDOld1 = mlstSpecSourceOldData[intIndexOld].SpecID1;
                    strSpecIDOld2 = mlstSpecSourceOldData[intIndexOld].SpecID2;
                    strSpecIDOld3 = mlstSpecSourceOldData[intIndexOld].SpecID3;

                    // Slots unused in both rows are null in both and compare as equal, so only the
                    // used slots decide the match.
                    if (string.Compare(strSpecIDOld1, strSpecIDNew1) == 0 && string.Compare(strSpecIDOld2, strSpecIDNew2) == 0 && string.Compare(strSpecIDOld3, strSpecIDNew3) == 0)
                    {
                        blnFind = true;
                        break;
                    }

                }

            }
            catch (Exception ex)
            {

                MessageBox.Show(ex.Message);
            }

            return blnFind;



        }
    }
}
