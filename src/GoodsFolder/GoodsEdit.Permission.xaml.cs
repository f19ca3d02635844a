/*
 * Decides which editing controls of the goods edit control are shown or enabled, and reads the
 * MySQL goods table. Permission combines three inputs: the current user's rights in Var.gUser, the
 * operation mode in mintOPType, and global switches in Var.gSysParas for double units, goods
 * custom fields and custom price levels. It also relies on fixed column positions 9 to 21 of
 * grdSpecs and on the row count of mlstSpecSource. CheckSpecType and CheckSpec tick the spec-type
 * or spec checkbox that matches a given ID, and lock it when goods data already uses it. The two
 * GetAllGoodsID methods read distinct goods IDs for a group, or for a spec within a group, over
 * the shared MysqlClass.Connection and return them as one comma-joined string.
 */
#region

using System;
using System.Data.OleDb;
using System.Windows.Controls;
using System.Windows;
using MySql.Data.MySqlClient;
using seltalor.MyClass;
#endregion

namespace seltalor.GoodsFolder
{
    /// <summary>
    /// GoodsEdit.xaml 的交互逻辑
    /// </summary>
    public partial class GoodsEdit : UserControl
    {
        #region 权限
        /// <summary>
        /// Applies the user's rights, the mode and the system switches to the controls, section by
        /// section. It writes grdSpecs.Columns up to index 21, so the grid must have at least 22
        /// columns. With fewer, the indexer throws and the catch below shows the message.
        /// </summary>
        private void Permission()
        {
            // One try covers every section. An exception in an early section skips all later ones,
            // so the controls keep their earlier state.
            try
            {
                #region 商品本身权限
                //如果是商品编辑或增加，且不是查询窗口则开启保存按钮
                if ((Var.gUser.GoodsEdit == 1 || Var.gUser.GoodsAdd == 1 || Var.gUser.IsAdmin == 1) && this.mintOPType != Mode.OPType.VIEW)
                {
                    // Edit buttons appear only if the user has the edit, add or admin right and
                    // the mode is not VIEW. For example, GoodsAdd = 1 in VIEW mode takes the else
                    // branch.
                    this.btnSave.Visibility = Visibility.Visible;
                    this.btnAddSpecType.Visibility = Visibility.Visible;
                    this.btnGenerateSpecComb.IsEnabled = true;
                    this.btnAddSpec1.Visibility = Visibility.Visible;
                    this.btnAddSpec2.Visibility = Visibility.Visible;
                    this.btnAddSpec3.Visibility = Visibility.Visible;
                    this.btnSelectCategory.Visibility = Visibility.Visible;
                    // These two radio buttons may be disabled again by the multi-spec check at the
                    // end, which runs after this and overrides it.
                    this.rdobtnMultiSpec.IsEnabled = true;
                    this.rdobtnSingleSpec.IsEnabled = true;
                    this.btnCaculateBigUnitPrice.Visibility = Visibility.Visible;
                    this.btnCaculateSmallUnitPrice.Visibility = Visibility.Visible;
                }
                else
                {
                    //如果权限不够或是查询窗口，则关闭保存按钮
                    this.btnSave.Visibility = Visibility.Hidden;
                    // Save and add-spec-type use Hidden, which keeps their layout space. The other
                    // buttons use Collapsed, which removes the space.
                    this.btnAddSpecType.Visibility = Visibility.Hidden;
                    this.btnGenerateSpecComb.IsEnabled = false;
                    this.btnAddSpec1.Visibility = Visibility.Collapsed;
                    this.btnAddSpec2.Visibility = Visibility.Collapsed;
                    this.btnAddSpec3.Visibility = Visibility.Collapsed;
                    this.btnSelectCategory.Visibility = Visibility.Collapsed;
                    this.rdobtnMultiSpec.IsEnabled = false;
                    this.rdobtnSingleSpec.IsEnabled = false;
                    this.btnCaculateBigUnitPrice.Visibility = Visibility.Collapsed;
                    this.btnCaculateSmallUnitPrice.Visibility = Visibility.Collapsed;
                }
                #endregion

                #region 其它权限 双单位
                //是否开启双单位 
                if (Var.gSysParas.EnabledDoubleUnits == true)
                {
                    // The double-unit inputs (big unit, conversion rate, small unit) are shown
                    // only while the system switch is on. Their grid columns are left as they are.
                    this.chkEnabledTwoUnits.Visibility = Visibility.Visible;
                    this.cboBigUnit.Visibility = Visibility.Visible;
                    this.txtEqualSign.Visibility = Visibility.Visible;
                    this.txtConversionRate.Visibility = Visibility.Visible;
                    this.txtSmallUnit.Visibility = Visibility.Visible;
                }
                else
                {
                    this.chkEnabledTwoUnits.Visibility = Visibility.Collapsed;
                    this.cboBigUnit.Visibility = Visibility.Collapsed;
                    this.txtEqualSign.Visibility = Visibility.Collapsed;
                    this.txtConversionRate.Visibility = Visibility.Collapsed;
                    this.txtSmallUnit.Visibility = Visibility.Collapsed;
                    // With double units off, columns 14 to 21 are collapsed. The UDF price
                    // sections below only set headers on columns 17 to 21 when a level is enabled,
                    // so these columns stay collapsed.
                    this.grdSpecs.Columns[14].Visibility = Visibility.Collapsed;
                    this.grdSpecs.Columns[15].Visibility = Visibility.Collapsed;
                    this.grdSpecs.Columns[16].Visibility = Visibility.Collapsed;
                    this.grdSpecs.Columns[17].Visibility = Visibility.Collapsed;//大单位UDF 1 价格
                    this.grdSpecs.Columns[18].Visibility = Visibility.Collapsed;//大单位UDF 2 价格
                    this.grdSpecs.Columns[19].Visibility = Visibility.Collapsed;//大单位UDF 3 价格
                    this.grdSpecs.Columns[20].Visibility = Visibility.Collapsed;//大单位UDF 4 价格
                    this.grdSpecs.Columns[21].Visibility = Visibility.Collapsed;//大单位UDF 5 价格
                }
                #endregion

                #region 其它权限 商品自定义列
                //是否开启商品自定义列
                if (Var.gSysParas.EnabledGoodsUDF == true)
                {
                    // spGoodsUDF is the container for the goods custom fields. When the master
                    // switch is on, each of the five fields is shown or collapsed by its own
                    // switch.
                    this.spGoodsUDF.Visibility = Visibility.Visible;

                    if (Var.gSysParas.EnabledGoodsUDF1 == true)
                    {
                        this.spUDF1.Visibility = Visibility.Visible;
                        // The label is the configured field name plus a colon; for example, the
                        // name "产地" gives "产地:".
                        this.txtUDFTitle1.Text = Var.gSysParas.GoodsUDFName1 + ":";
                    }
                    else
                    {
                        this.spUDF1.Visibility = Visibility.Collapsed;
                    }

                    if (Var.gSysParas.EnabledGoodsUDF2 == true)
                    {
                        this.spUDF2.Visibility = Visibility.Visible;
                        this.txtUDFTitle2.Text = Var.gSysParas.GoodsUDFName2 + ":";
                    }
                    else
                    {
                        this.spUDF2.Visibility = Visibility.Collapsed;
                    }

                    if (Var.gSysParas.EnabledGoodsUDF3 == true)
                    {
                        this.spUDF3.Visibility = Visibility.Visible;
                        this.txtUDFTitle3.Text = Var.gSysParas.GoodsUDFName3 + ":";
                    }
                    else
                    {
                        this.spUDF3.Visibility = Visibility.Collapsed;
                    }
                    if (Var.gSysParas.EnabledGoodsUDF4 == true)
                    {
                        this.spUDF4.Visibility = Visibility.Visible;
                        this.txtUDFTitle4.Text = Var.gSysParas.GoodsUDFName4 + ":";
                    }
                    else
                    {
                        this.spUDF4.Visibility = Visibility.Collapsed;
                    }
                    if (Var.gSysParas.EnabledGoodsUDF5 == true)
                    {
                        this.spUDF5.Visibility = Visibility.Visible;
                        this.txtUDFTitle5.Text = Var.gSysParas.GoodsUDFName5 + ":";
                    }
                    else
                    {
                        this.spUDF5.Visibility = Visibility.Collapsed;
                    }
                }
                else
                {
                    // The per-field panels are not touched here. They are out of view because
                    // their container is collapsed.
                    this.spGoodsUDF.Visibility = Visibility.Collapsed;
                }
                #endregion

                #region 其它权限 通用价格

                if (this.mintOPType != Mode.OPType.VIEW)
                {
                    // The "all prices the same" checkboxes depend only on the mode, not on user
                    // rights. A user without edit rights outside VIEW still sees them, unlike
                    // btnSave.
                    this.chkPurchasePriceSame.Visibility = Visibility.Visible;
                    this.chkRetailPriceSame.Visibility = Visibility.Visible;
                    this.chkWholeSalesPriceSame.Visibility = Visibility.Visible;

                }
                else
                {
                    this.chkPurchasePriceSame.Visibility = Visibility.Collapsed;
                    this.chkRetailPriceSame.Visibility = Visibility.Collapsed;
                    this.chkWholeSalesPriceSame.Visibility = Visibility.Collapsed;

                }
                #endregion

                #region 其它权限 价格UDF1
                //如果启用UDF1，则以UDF1作栏位名称
                if (Var.gSysParas.EnabledUDFPriceLevel1 == true)
                {
                    // Price level 1 uses small-unit column 9 and big-unit column 17. Both the text
                    // titles and the grid headers take the configured level name.
                    this.txtUDFPriceTitle1.Text = Var.gSysParas.UDFPriceLevelName1;
                    this.txtUDFPriceTitle1BigUnit.Text = Var.gSysParas.UDFPriceLevelName1;
                    this.grdSpecs.Columns[9].Visibility = Visibility.Visible;
                    this.grdSpecs.Columns[9].Header = Var.gSysParas.UDFPriceLevelName1;
                    // The big-unit header is the level name plus "(大单位)". Its visibility is not
                    // set to Visible, so it stays collapsed if the double-unit section hid it.
                    this.grdSpecs.Columns[17].Header = Var.gSysParas.UDFPriceLevelName1 + "(大单位)";
                    if (this.mintOPType != Mode.OPType.VIEW)
                    {
                        this.chkUDFPrice1Same.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        this.chkUDFPrice1Same.Visibility = Visibility.Collapsed;
                    }
                    // The checkbox text is set even when the checkbox is collapsed in VIEW mode,
                    // so it is correct if the mode later changes and this method runs again.
                    this.chkUDFPrice1Same.Content = "所有" + Var.gSysParas.UDFPriceLevelName1 + "一样";
                }
                else
                {
                    // With the level disabled, both its columns and its "same" checkbox are
                    // collapsed, whatever double-unit setting was applied above.
                    this.grdSpecs.Columns[9].Visibility = Visibility.Collapsed;
                    this.grdSpecs.Columns[17].Visibility = Visibility.Collapsed;
                    this.chkUDFPrice1Same.Visibility = Visibility.Collapsed;
                }
                #endregion

                #region 其它权限 价格UDF2
                //如果启用UDF2，则以UDF2替换零售价作栏位名称
                if (Var.gSysParas.EnabledUDFPriceLevel2 == true)
                {
                    // Price level 2 follows the same pattern using columns 10 (small unit) and 18
                    // (big unit).
                    this.txtUDFPriceTitle2.Text = Var.gSysParas.UDFPriceLevelName2;
                    this.txtUDFPriceTitle2BigUnit.Text = Var.gSysParas.UDFPriceLevelName2;
                    this.grdSpecs.Columns[10].Visibility = Visibility.Visible;
                    this.grdSpecs.Columns[10].Header = Var.gSysParas.UDFPriceLevelName2;
                    this.grdSpecs.Columns[18].Header = Var.gSysParas.UDFPriceLevelName2 + "(大单位)";
                    if (this.mintOPType != Mode.OPType.VIEW)
                    {
                        this.chkUDFPrice2Same.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        this.chkUDFPrice2Same.Visibility = Visibility.Collapsed;
                    }
                    this.chkUDFPrice2Same.Content = "所有" + Var.gSysParas.UDFPriceLevelName2 + "一样";
                }
                else
                {
                    // Disabling level 2 collapses columns 10 and 18 and its checkbox.
                    this.grdSpecs.Columns[10].Visibility = Visibility.Collapsed;
                    this.grdSpecs.Columns[18].Visibility = Visibility.Collapsed;
                    this.chkUDFPrice2Same.Visibility = Visibility.Collapsed;
                }
                #endregion

                #region 其它权限 价格UDF3
                //如果启用UDF3，则以UDF3替换批发价作栏位名称
                if (Var.gSysParas.EnabledUDFPriceLevel3 == true)
                {
                    // Price level 3 follows the same pattern using columns 11 and 19.
                    this.txtUDFPriceTitle3.Text = Var.gSysParas.UDFPriceLevelName3;
                    this.txtUDFPriceTitle3BigUnit.Text = Var.gSysParas.UDFPriceLevelName3;
                    this.grdSpecs.Columns[11].Visibility = Visibility.Visible;
                    this.grdSpecs.Columns[11].Header = Var.gSysParas.UDFPriceLevelName3;

                    this.grdSpecs.Columns[19].Header = Var.gSysParas.UDFPriceLevelName3 + "(大单位)";
                    if (this.mintOPType != Mode.OPType.VIEW)
                    {
                        this.chkUDFPrice3Same.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        this.chkUDFPrice3Same.Visibility = Visibility.Collapsed;
                    }
                    this.chkUDFPrice3Same.Content = "所有" + Var.gSysParas.UDFPriceLevelName3 + "一样";
                }
                else
                {
                    // Disabling level 3 collapses columns 11 and 19 and its checkbox.
                    this.grdSpecs.Columns[11].Visibility = Visibility.Collapsed;
                    this.grdSpecs.Columns[19].Visibility = Visibility.Collapsed;
                    this.chkUDFPrice3Same.Visibility = Visibility.Collapsed;
                }
                #endregion

                #region 其它权限 价格UDF4
                //如果启用UDF4，则以UDF4替换其它4作栏位名称
                if (Var.gSysParas.EnabledUDFPriceLevel4 == true)
                {
                    // Price level 4 follows the same pattern using columns 12 and 20.
                    this.txtUDFPriceTitle4.Text = Var.gSysParas.UDFPriceLevelName4;
                    this.txtUDFPriceTitle4BigUnit.Text = Var.gSysParas.UDFPriceLevelName4;
                    this.grdSpecs.Columns[12].Visibility = Visibility.Visible;
                    this.grdSpecs.Columns[12].Header = Var.gSysParas.UDFPriceLevelName4;

                    this.grdSpecs.Columns[20].Header = Var.gSysParas.UDFPriceLevelName4 + "(大单位)";
                    if (this.mintOPType != Mode.OPType.VIEW)
                    {
                        this.chkUDFPrice4Same.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        this.chkUDFPrice4Same.Visibility = Visibility.Collapsed;
                    }
                    this.chkUDFPrice4Same.Content = "所有" + Var.gSysParas.UDFPriceLevelName4 + "一样";

                }
                else
                {
                    // Disabling level 4 collapses columns 12 and 20 and its checkbox.
                    this.grdSpecs.Columns[12].Visibility = Visibility.Collapsed;
                    this.grdSpecs.Columns[20].Visibility = Visibility.Collapsed;
                    this.chkUDFPrice4Same.Visibility = Visibility.Collapsed;
                }
                #endregion

                #region 其它权限 价格UDF5
                //如果启用UDF5，则以UDF5替换其它5作栏位名称
                if (Var.gSysParas.EnabledUDFPriceLevel5 == true)
                {
                    // Price level 5 follows the same pattern using columns 13 and 21.
                    this.txtUDFPriceTitle5.Text = Var.gSysParas.UDFPriceLevelName5;
                    this.txtUDFPriceTitle5BigUnit.Text = Var.gSysParas.UDFPriceLevelName5;
                    this.grdSpecs.Columns[13].Visibility = Visibility.Visible;
                    this.grdSpecs.Columns[13].Header = Var.gSysParas.UDFPriceLevelName5;

                    this.grdSpecs.Columns[21].Header = Var.gSysParas.UDFPriceLevelName5 + "(大单位)";
                    if (this.mintOPType != Mode.OPType.VIEW)
                    {
                        this.chkUDFPrice5Same.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        this.chkUDFPrice5Same.Visibility = Visibility.Collapsed;
                    }
                    this.chkUDFPrice5Same.Content = "所有" + Var.gSysParas.UDFPriceLevelName5 + "一样";

                }
                else
                {
                    // Disabling level 5 collapses columns 13 and 21 and its checkbox.
                    this.grdSpecs.Columns[13].Visibility = Visibility.Collapsed;
                    this.grdSpecs.Columns[21].Visibility = Visibility.Collapsed;
                    this.chkUDFPrice5Same.Visibility = Visibility.Collapsed;
                }
                #endregion

                #region 其它权限 多规格商品不允许切换规格模式
                // Outside ADD mode, goods with more than one spec row cannot switch spec mode. For
                // example, in edit mode with 3 rows both radio buttons are disabled, even for an
                // admin. A null mlstSpecSource throws here, and the catch reports it.
                if ((this.mintOPType != Mode.OPType.ADD) && (this.mlstSpecSource.Count > 1))
                {
                    this.rdobtnSingleSpec.IsEnabled = false;
                    this.rdobtnMultiSpec.IsEnabled = false;
                }

                #endregion
            }
            catch (Exception ex)
            {
                // Any failure in the sections above is shown to the user and not rethrown, so the
                // caller continues with the controls partly configured.
                MessageBox.Show(ex.Message);
            }
        }

        #endregion

        #region 设置规格/规格组合复选框状态

        /// <summary>
        /// 根据规格类别ID设置规格类别复选框的状态
        /// </summary>
        /// <param name="strSpecTypeID"></param>
        /// <param name="blnIsGoodsUsed"></param>
        private void CheckSpecType(string strSpecTypeID, bool blnIsGoodsUsed)
        {
            // Scans spSpecType's children in order and casts each to CheckBox, so any other child
            // type throws InvalidCastException here. A Tag of null also throws. With no match,
            // nothing changes. A checkbox is never unticked or re-enabled.
            int count = 0;

            for (count = 0; count < this.spSpecType.Children.Count; count++)
            {
                CheckBox chkSpecType;

                chkSpecType = (CheckBox)this.spSpecType.Children[count];

                //通过标签的TAG值与规格类别的编号进行比较，如果相等，那么就是那个选过的规格类别。
                if (string.Compare(strSpecTypeID, chkSpecType.Tag.ToString()) == 0)
                {
                    chkSpecType.IsChecked = true;

                    if (blnIsGoodsUsed == true)
                    {
                        // When goods data already uses this spec type, the box is locked ticked
                        // and a tooltip explains it is in use.
                        chkSpecType.IsEnabled = false;
                        chkSpecType.ToolTip = "相关的商品数据已使用";
                    }
                    // Only the first matching checkbox is changed. Duplicate Tags after it are
                    // left alone.
                    break;
                }
            }
        }

        /// <summary>
        /// 根据规格信息设置规格复选框的状态
        /// </summary>
        /// <param name="oWP"></param>
        /// <param name="strSpecID"></param>
        /// <param name="blnIsGoodsUsed"></param>
        private void CheckSpec(WrapPanel oWP, string strSpecID, bool blnIsGoodsUsed)
        {
            // Same scan as CheckSpecType, but over the WrapPanel passed in. The Tag is a
            // '-'-separated string, and only the part that PblFunction.SeparateStr returns for
            // index 1 is compared with strSpecID.
            int count = 0;


            for (count = 0; count < oWP.Children.Count; count++)
            {
                string strTmp;
                CheckBox chkSpec;

                chkSpec = (CheckBox)oWP.Children[count];
                // A Tag without the expected '-' parts yields whatever SeparateStr returns for a
                // missing part, so such a box does not match a real ID.
                strTmp = PblFunction.SeparateStr(chkSpec.Tag.ToString(), 1, '-');

                if (string.Compare(strSpecID, strTmp) == 0)
                {
                    chkSpec.IsChecked = true;
                    if (blnIsGoodsUsed == true)
                    {
                        // A ticked spec that goods data already uses is disabled, so it cannot be
                        // unticked.
                        chkSpec.IsEnabled = false;
                        chkSpec.ToolTip = "相关的商品数据已使用";
                    }
                    // Stops at the first match, as in CheckSpecType.
                    break;
                }
            }
        }

        #endregion

        #region 获取指定组/规格的所有商品ID

        /// <summary>
        /// 获取指定组所有商品ID，以逗号分离
        /// </summary>
        /// <param name="strGroupID"></param>
        /// <returns></returns>
        private string GetAllGoodsIDByGroupID(string strGroupID)
        {
            // Returns null when the group has no goods, not an empty string, so callers must check
            // for null. For example, rows 5 and 8 give "5,8". It uses the shared connection, which
            // must be open and must have no other reader open on it.
            string strRtn = null;
            MySqlDataReader rstProduct = null;

            try
            {
                // The group ID is bound as a parameter rather than concatenated into the SQL text.
                // DISTINCT means a goods ID appears once even if several rows share it.
                MySqlCommand cmdProduct = new MySqlCommand("select distinct goods_id from goods where group_id=@group_id", MysqlClass.Connection);
                cmdProduct.Parameters.AddWithValue("@group_id", strGroupID);
                rstProduct = cmdProduct.ExecuteReader();

                while (rstProduct.Read())
                {
                    // The first ID is written without a comma, and every later ID is appended
                    // after a comma. This avoids a leading or trailing separator.
                    if (strRtn == null)
                    {
                        strRtn = rstProduct["goods_id"].ToString();
                    }
                    else
                    {
                        strRtn = strRtn + "," + rstProduct["goods_id"].ToString();
                    }
                }
                // The reader is closed before returning, so the shared connection is free for the
                // caller's next command. Setting it to null makes the finally block skip a second
                // close.
                if (rstProduct != null)
                {
                    if (!rstProduct.IsClosed)
                    {
                        rstProduct.Close();
                    }
                    rstProduct = null;
                }
                return (strRtn);
            }
            catch (Exception ex)
            {
                // On a database error, the message is shown and the IDs collected so far are
                // returned. This can be a partial list or null, and callers cannot tell it apart
                // from a normal result.
                MessageBox.Show(ex.Message);
                return (strRtn);
            }
            finally
            {
                // The finally block closes the reader if an exception left it open, so the shared
                // connection is not left holding an open reader.
                if (rstProduct != null)
                {
                    if (!rstProduct.IsClosed)
                    {
                        rstProduct.Close();
                    }
                    rstProduct = null;
                }
            }
        }

        /// <summary>
        /// 获取指定规格所有商品ID，以逗号分离
        /// </summary>
        /// <param name="strGroupID"></param>
        /// <param name="strSpecID"></param>
        /// <returns></returns>
        private string GetAllGoodsIDBySpecID(string strGroupID, string strSpecID)
        {
            // Like GetAllGoodsIDByGroupID, but only goods in the group whose first, second or
            // third spec column equals strSpecID. It also returns null when there are none.
            string strRtn = null;
            MySqlDataReader rstProduct = null;

            try
            {
                // One @spec_id parameter is used for all three spec columns, so goods using the
                // spec in any position match.
                MySqlCommand cmdProduct = new MySqlCommand("select distinct goods_id from goods where group_id=@group_id and (spec_id_1=@spec_id or spec_id_2=@spec_id or spec_id_3=@spec_id)", MysqlClass.Connection);
                cmdProduct.Parameters.AddWithValue("@group_id", strGroupID);
                cmdProduct.Parameters.AddWithValue("@spec_id", strSpecID);
                rstProduct = cmdProduct.ExecuteReader();

                while (rstProduct.Read())
                {
                    // The IDs are joined the same way: the first ID has no comma and later ones
                    // are prefixed by one, so 3, 4 and 9 give "3,4,9".
                    if (strRtn == null)
                    {
                        strRtn = rstProduct["goods_id"].ToString();
                    }
                    else
                    {
                        strRtn = strRtn + "," + rstProduct["goods_id"].ToString();
                    }
                }
                // The early close frees the shared connection before the return, as in the group
                // query.
                if (rstProduct != null)
                {
                    if (!rstProduct.IsClosed)
                    {
                        rstProduct.Close();
                    }
                    rstProduct = null;
                }
                return (strRtn);
            }
            catch (Exception ex)
            {
                // On error, the message is shown and the partial or null result is returned, as in
                // the group query.
                MessageBox.Show(ex.Message);
                return (strRtn);
            }
            finally
            {
                // The finally block closes a reader left open by an exception, so the connection
                // can run its next command.
                if (rstProduct != null)
                {
                    if (!rstProduct.IsClosed)
                    {
                        rstProduct.Close();
                    }
                    rstProduct = null;
                }
            }
        }
        #endregion
    }
}
