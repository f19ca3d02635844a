/*
 * Static helpers for a WPF front end over a MySQL store of goods, categories, brands, warehouses
 * and stock movements, all run on the shared MysqlClass.Connection. The code generators read a
 * per-owner counter table, check the goods table until they find a free candidate, and then write
 * the counter back. Most lookups read a single value through GetScalarText, which turns a missing
 * row or a NULL into null. GetInventory and GetUnitCost work out stock and average cost from
 * opening values plus stock_io rows, and GetProductBaseInfo calls GetInventory, so each data
 * reader is closed before the next command runs on the shared connection. Owner scope and rounding
 * come from Var.gstrOwnerID and Var.gSysParas.
 */
using MySql.Data.MySqlClient;
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace seltalor.MyClass
{
    /// <summary>
    /// Has no fields. Every public method catches its own exceptions, shows ex.Message in a
    /// MessageBox and then returns whatever its result variable held at that point.
    /// </summary>
    class GoodsClass
    {
        /// <summary>
        ///  商品相关操作
        /// </summary>
        /// 
        /// <summary>
        /// 生成商品条码
        /// </summary>
        /// <returns></returns>
        public static string GetNewBarcode()
        {
            // Builds a barcode from the current four-digit year and a nine-digit zero-padded
            // counter, skips any value already used by a goods row of this owner, and then records
            // the counter in max_barcode. Returns null if an exception occurs before the first
            // candidate is built; after that, it returns the last candidate built.
            string strSQL;
            string strTmp;
            string strReturn = null;
            bool blnIsExisted = true;

            try
            {
                // An aggregate over no rows still gives one NULL row, so the null-or-empty check
                // below is what signals that no counter exists yet.
                strSQL = "select max(max_number) as max_number from max_barcode  where owner_id=" + Var.gstrOwnerID;
                strTmp = MysqlClass.GetOneFieldValue(strSQL);
                if (strTmp == null || strTmp.Length <= 0)
                {
                    // Starting from 0 makes the first counter 1. Setting blnIsExisted to false
                    // makes the later write an insert instead of an update.
                    strTmp = "0";
                    blnIsExisted = false;
                }
                // int.Parse throws on a non-numeric stored value; the catch then shows the message
                // and null is returned.
                int intMax = int.Parse(strTmp);
                string strNowYear = System.DateTime.Now.Year.ToString().Substring(0, 4);
                do
                {
                    // The increment comes before the candidate is built, so the stored maximum
                    // itself is never reissued. Example: stored 41 in year 2024 gives
                    // 2024000000042; if a goods row already has that barcode, the loop tries
                    // 2024000000043.
                    intMax++;                  

                    strReturn = strNowYear + intMax.ToString("000000000");
                    strSQL = "select barcode from goods where barcode= " + PblFunction.SngQuote(strReturn) + " and owner_id=" + Var.gstrOwnerID;
                } while (MysqlClass.ExistedData(strSQL));  //检查是否编号被占用

                // With an existing counter row the stored value is raised by one; a new row stores
                // intMax, the counter of the returned barcode.
                if (blnIsExisted)
                {
                    strSQL = "update  max_barcode set max_number=max_number+1 where owner_id=" + Var.gstrOwnerID;
                }
                else
                {
                    strSQL = "insert into  max_barcode(owner_id,max_number) values(" + Var.gstrOwnerID + "," + intMax.ToString() + ")";
                }
                MysqlClass.ExecuteSQL(strSQL);

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return strReturn;
        }

        /// <summary>
        /// 生成新的商品编号
        /// </summary>
        /// <returns></returns>
        public static string GetNewGoodsCode()
        {
            // Returns the first number, starting at the stored max_goods_code value or 1, that is
            // neither an existing goods code nor the leading part of one. The chosen number itself
            // is written back, not the next one, so two calls before a goods row is saved return
            // the same code.
            string strSQL;
            string strTmp;
            string strReturn = null;
            bool blnIsExisted = true;
            try
            {
                strSQL = "select max(max_number) as max_number from max_goods_code  where owner_id=" + Var.gstrOwnerID;
                strTmp = MysqlClass.GetOneFieldValue(strSQL);
                if (strTmp == null || strTmp.Length <= 0)
                {
                    // Without a counter row the search starts at 1, and blnIsExisted set to false
                    // makes any later write an insert.
                    strTmp = "1";
                    blnIsExisted = false;
                }

                int intMax = int.Parse(strTmp);
                //判断新的商品编号是否已存在
                int intCodeLength;
                while (true)
                {
                    strReturn = intMax.ToString();
                    intCodeLength = strReturn.Length;
                    // left(goods_code, n) compares the first n characters of each code with the
                    // n-digit candidate, so a candidate that is the start of an existing code is
                    // also rejected. Example: with 123A stored, candidate 12 matches
                    // left('123A',2)='12', and the loop moves on to 13. limit 0,1 stops at the
                    // first hit because only existence matters.
                    strSQL = "select goods_code from goods where (goods_code= " + PblFunction.SngQuote(strReturn) + " or left(goods_code," + intCodeLength + ")=" + PblFunction.SngQuote(strReturn) + ") and owner_id=" + Var.gstrOwnerID + " limit 0,1 ";
                    if (!MysqlClass.ExistedData(strSQL))
                    {
                        break;
                    }
                    intMax ++ ;
                }


                // The counter is written only when the chosen number differs as text from the
                // value read. Example: stored 5 with code 5 free means no write; stored 5 with 5
                // and 6 taken gives 7, and max_number becomes 7. With no row and 1 free, strTmp is
                // also "1", so nothing is inserted.
                if (strTmp.CompareTo(intMax.ToString()) != 0)
                {
                    if (blnIsExisted)
                    {
                        strSQL = "update  max_goods_code set max_number=" + intMax.ToString() + " where owner_id=" + Var.gstrOwnerID;
                    }
                    else
                    {
                        strSQL = "insert into  max_goods_code(owner_id,max_number) values(" + Var.gstrOwnerID + "," + intMax.ToString() + ")";
                    }
                    MysqlClass.ExecuteSQL(strSQL);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return strReturn;
        }

        /// <summary>
        /// 根据商品ID得到商品编号
        /// </summary>
        /// <param name="strGoodsID"></param>
        /// <returns></returns>
        public static string GetGoodsCode(string strGoodsID)
        {
            string strRetrun = null;
            try
            {
                // Looks up by goods_id alone, with no owner filter. GetScalarText returns null
                // when no row matches.
                MySqlCommand cmd = new MySqlCommand("select goods_code from goods where goods_id=@goods_id", MysqlClass.Connection);
                cmd.Parameters.AddWithValue("@goods_id", strGoodsID);
                strRetrun = GetScalarText(cmd);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return strRetrun;
        }

        /// <summary>
        /// 根据商品编号得到Good_ID
        /// </summary>
        /// <param name="strGoodsCode"></param>
        /// <param name="strOwnerID"></param>
        /// <returns></returns>
        public static string GetGoodsID(string strGoodsCode, string strOwnerID)
        {
            string strRetrun = null;
            try
            {
                // Both code and owner must match, so the same code under another owner is not
                // returned. The result is null when nothing matches or on error.
                MySqlCommand cmd = new MySqlCommand("select goods_id from goods where goods_code=@goods_code and owner_id=@owner_id", MysqlClass.Connection);
                cmd.Parameters.AddWithValue("@goods_code", strGoodsCode);
                cmd.Parameters.AddWithValue("@owner_id", strOwnerID);
                strRetrun = GetScalarText(cmd);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return strRetrun;
        }


        /// <summary>
        /// 得到其他分类的ID
        /// </summary>
        /// <returns></returns>
        public static string GetOtherCategoryID(string strOwnerID)
        {
            string strOtherCategoryID = null;
            try
            {
                // This level-1 row with is_sys=1 is the system category that
                // LoadGoodsCategoryFromDB relabels with language text 10063. If several rows
                // match, only the first column of the first row is returned.
                MySqlCommand cmd = new MySqlCommand("select category_id from goods_category where is_sys=1 and level=1 and owner_id=@owner_id", MysqlClass.Connection);
                cmd.Parameters.AddWithValue("@owner_id", strOwnerID);
                strOtherCategoryID = GetScalarText(cmd);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return strOtherCategoryID;
        }

        /// <summary>
        /// 得出root分类的ID
        /// </summary>
        /// <param name="strOwnerID"></param>
        /// <returns></returns>
        public static string GetRootCategoryID(string strOwnerID)
        {
            string strReturnID = null;
            try
            {
                // Reads the level-0 system category of the owner in Var.gstrOwnerID. Level 0 is
                // the root that LoadGoodsCategoryFromDB binds to the TreeView.
                strReturnID = MysqlClass.GetOneFieldValue("select category_id from goods_category where owner_id=" + Var.gstrOwnerID + " and level=0 and is_sys=1");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return strReturnID;
        }

        /// <summary>
        /// 判断商品编号是否存在
        /// </summary>
        /// <returns></returns>
        public static bool ExistGoodsCode(string strGoodsCode, bool blnIsEdit = false, string strGoodsID = null)
        {
            string strSQL;
            bool blnIsExist = false;
            try
            {
                strSQL = "select goods_code from goods where goods_code=@goods_code and owner_id=" + Var.gstrOwnerID;
                // In edit mode the row being edited is left out, so saving a goods item with its
                // own unchanged code is not reported as a duplicate.
                if (blnIsEdit)
                {
                    strSQL += " and goods_id !=@goods_id";
                }
                strSQL += " limit 0,1";
                MySqlCommand cmd = new MySqlCommand(strSQL, MysqlClass.Connection);
                cmd.Parameters.AddWithValue("@goods_code", strGoodsCode);
                cmd.Parameters.AddWithValue("@goods_id", strGoodsID);
                // Any returned value counts as a hit. On an exception blnIsExist stays false, so a
                // failed check reads as "not existing".
                blnIsExist = GetScalarText(cmd) != null;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnIsExist;
        }

        /// <summary>
        /// 获取商品类别信息，有的子窗口活后面的功能还会再调用，应该在此模块结束的时候关闭数据库连接
        /// </summary>
        /// <returns></returns>
        public static void LoadGoodsCategoryFromDB(TreeView trv, DataSet ds, bool blnNeedCloseCnn = true)
        {
            try
            {
                // The connection is closed here and in finally only when blnNeedCloseCnn is true;
                // with false, the connection state is left untouched on entry and on exit.
                if (blnNeedCloseCnn)
                {
                    MysqlClass.CloseCnn();
                }

                if (ds != null)
                {
                    // Relations are removed before tables because each relation holds columns of
                    // these tables. Clearing both lets the same DataSet be filled again, since
                    // adding RS0to1 and the other relations again under existing names would
                    // throw.
                    ds.Relations.Clear();
                    ds.Tables.Clear();
                }


                // Every level query adds id_level_issys, so one string carries all three values;
                // for example, category 7 at level 2 with is_sys 0 gives "7-2-0". limit 0,1 keeps
                // a single root row.
                MySqlCommand cmd0 = new MySqlCommand("select *,Concat(category_id,'-',level,'-',is_sys) as id_level_issys from goods_category where level=0 and owner_id=" + Var.gstrOwnerID + " limit 0,1", MysqlClass.Connection);
                MySqlDataAdapter da0 = new MySqlDataAdapter(cmd0);
                da0.Fill(ds, "level0");
                // Tables[0] is level0 because it is filled first. If the owner has no level-0 row,
                // Rows[0] throws and the catch shows the message with the method name appended.
                // The new name lives only in the DataSet and is not written back.
                ds.Tables[0].Rows[0]["category_name"] = PblFunction.ReadTextFromLanguage("10062"); //全部=All
                // Sorting by is_sys asc puts ordinary level-1 categories before the system one,
                // then sorts by name.
                MySqlCommand cmd1 = new MySqlCommand("select *,Concat(category_id,'-',level,'-',is_sys) as id_level_issys from goods_category where level=1 and owner_id=" + Var.gstrOwnerID + " order by is_sys asc,category_name asc", MysqlClass.Connection);
                MySqlDataAdapter da1 = new MySqlDataAdapter(cmd1);
                da1.Fill(ds, "level1");
                //系统自带分类，读取后台配置
                for (int i = 0; i < ds.Tables["level1"].Rows.Count; i++)
                {
                    // Only the first level-1 row with is_sys 1 gets the new name; the break leaves
                    // any further system rows unchanged.
                    if (int.Parse(ds.Tables["level1"].Rows[i]["is_sys"].ToString()) == 1)
                    {
                        ds.Tables["level1"].Rows[i]["category_name"] = PblFunction.ReadTextFromLanguage("10063"); //未分类=Un-categorize
                        break;
                    }
                }

                MySqlCommand cmd2 = new MySqlCommand("select *,Concat(category_id,'-',level,'-',is_sys) as id_level_issys from goods_category where level=2 and owner_id=" + Var.gstrOwnerID + " order by category_name ", MysqlClass.Connection);
                MySqlDataAdapter da2 = new MySqlDataAdapter(cmd2);
                da2.Fill(ds, "level2");

                MySqlCommand cmd3 = new MySqlCommand("select * ,Concat(category_id,'-',level,'-',is_sys) as id_level_issys from goods_category where level=3 and owner_id=" + Var.gstrOwnerID + " order by category_name ", MysqlClass.Connection);
                MySqlDataAdapter da3 = new MySqlDataAdapter(cmd3);
                da3.Fill(ds, "level3");

                MySqlCommand cmd4 = new MySqlCommand("select *,Concat(category_id,'-',level,'-',is_sys) as id_level_issys from goods_category where level=4 and owner_id=" + Var.gstrOwnerID + " order by category_name ", MysqlClass.Connection);
                MySqlDataAdapter da4 = new MySqlDataAdapter(cmd4);
                da4.Fill(ds, "level4");

                // Each relation links a level's category_id to parent_category_id one level down,
                // so a row's child rows can be reached by relation name. Because createConstraints
                // is false, no unique or foreign-key constraint is built, so orphan rows do not
                // make Add throw.
                ds.Relations.Add("RS0to1", ds.Tables["level0"].Columns["category_id"], ds.Tables["level1"].Columns["parent_category_id"], false);
                ds.Relations.Add("RS1to2", ds.Tables["level1"].Columns["category_id"], ds.Tables["level2"].Columns["parent_category_id"], false);
                ds.Relations.Add("RS2to3", ds.Tables["level2"].Columns["category_id"], ds.Tables["level3"].Columns["parent_category_id"], false);
                ds.Relations.Add("RS3to4", ds.Tables["level3"].Columns["category_id"], ds.Tables["level4"].Columns["parent_category_id"], false);

                // Only the level0 table becomes the DataContext; the deeper levels stay reachable
                // from it through the relations above.
                trv.DataContext = ds.Tables["level0"];
                trv.UpdateLayout();

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message + "LoadGoodsCategoryFromDB()");
            }
            //在函数结束的时候关闭连接，不方便，会有很多子窗口需要访问数据库连接，等从主界面关闭到关闭COnnection
            finally
            {
                if (blnNeedCloseCnn)
                {
                    MysqlClass.CloseCnn();
                }
            }
        }

        /// <summary>
        /// 得到双单位转换率详细文字
        /// </summary>
        /// <param name="strBigUnitName"></param>
        /// <param name="strSmallUnitName"></param>
        /// <param name="strConversionRate"></param>
        /// <returns></returns>
        public static string GetConversionRateDetail(string strBigUnitName, string strSmallUnitName, string strConversionRate)
        {
            string strReturn = null;
            try
            {
                // Example: big unit box, small unit pc and rate "12" give "1box=12pc", after the
                // rate is rounded to QtyDecimalPlaces. A non-numeric or null rate makes
                // decimal.Parse throw, and null is returned.
                strReturn = "1" + strBigUnitName + "=" + Math.Round(decimal.Parse(strConversionRate), Var.gSysParas.QtyDecimalPlaces).ToString() + strSmallUnitName;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return strReturn;
        }

        /// <summary>
        /// 取得品牌ID。若数据库品牌参数表里没有，则新建，并返品牌ID
        /// </summary>
        /// <param name="strBrandName"></param>
        /// <returns></returns>
        public static string GetBrandID(string strBrandName)
        {
            string strReturn = null;
            try
            {
                // An empty name returns null without a query. A null name throws on Length and
                // also ends with null after the message.
                if (strBrandName.Length <= 0)
                {
                    return null;
                }

                // Names are matched exactly within the owner in Var.gstrOwnerID.
                strReturn = MysqlClass.GetOneFieldValue("select brand_id from brand where brand_name=" + PblFunction.SngQuote(strBrandName) + " and owner_id=" + Var.gstrOwnerID);
                if (strReturn == null)
                {
                    strReturn = MysqlClass.GetOneFieldValue("select brand_id from brand where brand_name=" + PblFunction.SngQuote(strBrandName) + " and owner_id=" + Var.gstrOwnerID);
                    if (strReturn == null || strReturn.Length <= 0)
                    {
                        // A result from ExecuteSQL greater than 0 is taken as a successful insert,
                        // and the new ID is then read as the largest brand_id of the owner.
                        if (MysqlClass.ExecuteSQL("insert into brand(owner_id,brand_name) values(" + Var.gstrOwnerID + "," + PblFunction.SngQuote(strBrandName) + ")") > 0)
                        {
                            strReturn = MysqlClass.GetOneFieldValue("SELECT max(brand_id) as maxid from brand  where owner_id=" + Var.gstrOwnerID);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return strReturn;
        }

        /// <summary>
        /// 得到某个分类下的所有子分类ID，包含自己，不包含父分类，返回字符串格式为（id1,id1,id2,id4）
        /// </summary>
        /// <param name="strCategoryID"></param>
        /// <param name="intLevel"></param>
        /// <returns></returns>
        public static string GetAllCategoryID(string strCategoryID, int intLevel)
        {
            string strReturn = "";
            string strTmp = "";
            MySqlDataReader rdm = null;
            try
            {
                // Level 0 and levels above 4 give an empty string instead of a list; levels 1 to 4
                // descend no further than level 4.
                if (intLevel > 4 || intLevel == 0)
                {
                    return strReturn;
                }
                // The result is a comma-separated list in parentheses, ready for an SQL IN clause.
                // Example: category 5 at level 2, with children 8 and 9 at level 3 and child 12 of
                // 8 at level 4, gives "(5,8,9,12)".
                strReturn = "(" + strCategoryID;
                strTmp = strCategoryID;
                for (int i = intLevel + 1; i <= 4; i++)
                {
                    // strTmp holds the IDs found at the level above, so each pass fetches a whole
                    // level in one query. The reader is closed before the next command because the
                    // connection allows only one open reader.
                    rdm = new MySqlCommand("select * from goods_category where parent_category_id in (" + strTmp + ")", MysqlClass.Connection).ExecuteReader();
                    //重新赋值
                    strTmp = "";
                    while (rdm.Read())
                    {
                        if (strTmp.Length <= 0)
                        {
                            strTmp = rdm.GetString("category_id");
                        }
                        else
                        {
                            strTmp = strTmp + "," + rdm.GetString("category_id");
                        }
                    }
                    rdm.Close();
                    // If a level has no children, no deeper level can have any, so the walk stops
                    // early.
                    if (strTmp.Length <= 0)
                    {
                        break;
                    }
                    else
                    {
                        strReturn = strReturn + "," + strTmp;
                    }
                }
                strReturn += ")";
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return strReturn;
        }


        /// <summary>
        /// 为Combobox加载对应等级的商品分类的名称填充，Currency value为分类ID，Currency displaymemberpath为分类名称，适合combobox显示商品分类
        /// </summary>
        /// <param name="cbo"></param>
        /// <param name="intGoodsLevelID"></param>
        /// <param name="blnAddVoidItem"></param>
        public static void cboLoadGoodsCategory(ComboBox cbo, int intGoodsLevelID, bool blnAddVoidItem = true)
        {
            try
            {
                // Lists one level only, with the system category placed after ordinary ones by
                // is_sys asc. SysFunction.cboLoadFromDB does the filling and receives
                // blnAddVoidItem unchanged.
                string strSQL = "select category_id,category_name from goods_category   where owner_id=" + Var.gstrOwnerID + " and level=" + intGoodsLevelID.ToString() + " order by is_sys asc,category_name asc ";
                SysFunction.cboLoadFromDB(cbo, strSQL, blnAddVoidItem);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// //得到分类的完整名称,如：餐饮->冰箱->三菱
        /// </summary>
        /// <param name="strCategoryName"></param>
        /// <returns></returns>
        public static string GetCategoryFullPath(string strCategoryID, string strCategoryName, int intLevel)
        {
            string strReturn = "";
            string strTmp = "";
            string strTmpName = "";
            MySqlDataReader rdm = null;
            MySqlCommand cmd;
            try
            {
                // Level 0 returns the fixed text 全部, and levels above 4 return an empty string,
                // before any query runs.
                if (intLevel == 0)
                {
                    return "全部";
                }

                if (intLevel > 4)
                {
                    return strReturn;
                }
                // Walks up intLevel-1 parents and puts each parent name in front with '>'.
                // Example: a level-3 category X with parent B and grandparent A takes two passes
                // and returns "A>B>X"; the level-0 root is never added. strCategoryName is used as
                // given, not read again.
                strReturn = strCategoryName;
                strTmp = strCategoryID;
                for (int i = intLevel - 1; i > 0; i--)
                {
                    // The self-join returns the parent row of strTmp. A missing parent leaves
                    // strTmp empty, which stops the walk and keeps the partial path.
                    cmd = new MySqlCommand("SELECT parent.* FROM goods_category as sub inner join goods_category as parent on sub.parent_category_id=parent.category_id where sub.category_id=@category_id", MysqlClass.Connection);
                    cmd.Parameters.AddWithValue("@category_id", strTmp);
                    rdm = cmd.ExecuteReader();
                    //重新赋值
                    strTmp = "";
                    if (rdm.Read())
                    {
                        strTmp = rdm.GetString("category_id");
                        strTmpName = rdm.GetString("category_name");
                    }
                    rdm.Close();
                    if (strTmp.Length <= 0)
                    {
                        break;
                    }
                    else
                    {
                        strReturn = strTmpName + ">" + strReturn;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return strReturn;
        }

        /// <summary>
        /// 得到指定商品的基本信息:品牌名称+商品名称+规格+型号
        /// </summary>
        /// <param name="strGoodsID"></param>
        /// <param name="blnShowStock"></param>
        /// <returns></returns>
        public static string GetProductBaseInfo(string strGoodsID, bool blnShowStock = false)
        {
            string strReturn = "";
            string strStock = "";
            MySqlDataReader rdm = null;
            try
            {
                // Left joins keep the goods row even when it has no unit or brand, leaving those
                // names as DBNull.
                MySqlCommand cmd = new MySqlCommand("SELECT goods.* ,unit.unit_name as small_unit_name,brand.brand_name from goods " +
                " left join unit on goods.small_unit_id=unit.unit_id " +
                " left join brand on brand.brand_id=goods.brand_id " +
                " where goods_id=@goods_id", MysqlClass.Connection);
                cmd.Parameters.AddWithValue("@goods_id", strGoodsID);
                rdm = cmd.ExecuteReader();
                if (rdm.Read())
                {
                    // DBNull.ToString() is empty, so the length checks skip a missing brand, model
                    // or spec. Parts go in the order brand, name, model, spec. Example: brand
                    // Acme, name Kettle, model K1 and an empty spec give "Acme Kettle K1". With no
                    // goods row the text stays empty.
                    strReturn = rdm["goods_name"].ToString();
                    if (rdm["brand_name"] != null && rdm["brand_name"].ToString().Length > 0)
                    {
                        strReturn = rdm["brand_name"]?.ToString() + " " + strReturn;
                    }
                    if (rdm["model"] != null && rdm["model"].ToString().Length > 0)
                    {
                        strReturn += " " + rdm["model"].ToString();
                    }
                    if (rdm["spec"] != null && rdm["spec"].ToString().Length > 0)
                    {
                        strReturn += " " + rdm["spec"].ToString();
                    }
                }
                //必须关闭，一个MySqlConnection对象只能有一个关联的MySqlDataReader
                if (rdm != null)
                {
                    if (!rdm.IsClosed)
                    {
                        rdm.Close();
                    }
                    rdm = null;
                }


                // Closing the reader above first matters, because GetInventory runs its own
                // commands on the same connection. Stock is counted in small units with the unit
                // name attached, for example " (当前总库存: 30pc)".
                if (blnShowStock)
                {
                    strStock = GoodsClass.GetInventory(strGoodsID, true, true);
                    strReturn += " (当前总库存: " + strStock + ")";
                }

                
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (rdm != null)
                {
                    if (!rdm.IsClosed)
                    {
                        rdm.Close();
                    }
                    rdm = null;
                }
            }

            return strReturn;
        }

        /// <summary>
        /// 返回某个商品库存最大的仓库
        /// </summary>
        /// <param name="strGoodsID"></param>
        /// <returns></returns>
        public static string WhichWarehouseHasMaxStock(string strGoodsID)
        {
            //返回某个商品库存最大的仓库
            string strReturn = null;
            string strWarehouseID = null;
            string strWarehouseName = null;
            MySqlDataReader rdm = null;
            try
            {
                // Sums valid stock_io quantities in small units for each warehouse and keeps the
                // largest sum. The inner join drops movements whose warehouse has no warehouse
                // row. Ties have no further order.
                MySqlCommand cmd = new MySqlCommand("select sum(qty_small_unit) as total_qty,stock_io.warehouse_id,warehouse.warehouse_name from stock_io  inner join warehouse on warehouse.warehouse_id=stock_io.warehouse_id  where stock_io.goods_id=@goods_id and  stock_io.is_valid=1 group by stock_io.warehouse_id  order by total_qty desc  limit 0,1", MysqlClass.Connection);
                cmd.Parameters.AddWithValue("@goods_id", strGoodsID);
                rdm = cmd.ExecuteReader();
                if (rdm.Read())
                {
                    strWarehouseID = rdm["warehouse_id"].ToString();
                    strWarehouseName = rdm["warehouse_name"].ToString();
                    // The result is "ID-name", for example "3-Main". It is null when the goods
                    // item has no valid movements or either part is empty.
                    if (strWarehouseID != null && strWarehouseID.Length > 0 && strWarehouseName!=null && strWarehouseName.Length>0)
                    {
                        strReturn = strWarehouseID + "-" + strWarehouseName;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (rdm != null && !rdm.IsClosed)
                {
                    rdm.Close();
                }
            }
            return strReturn;
        }


        /// <summary>
        /// Joins the non-empty location values of a goods item, ordered by warehouse_id, into one
        /// comma-separated string. A null or empty strWarehouseID means all warehouses. Example:
        /// rows "A1", "" and "B2" give "A1,B2". Returns an empty string when nothing matches or on
        /// error.
        /// </summary>
        public static string GetGoodsLocation(string strGoodsID, string strWarehouseID)
        {
            string strReturn = "";
            string strSQL;
            string strLocation = "";
            MySqlDataReader rdm = null;
            try
            {
                strSQL = "select location from goods_location  where goods_id=@goods_id";
                if (strWarehouseID != null && strWarehouseID.Length > 0)
                {
                    strSQL += " and  warehouse_id=@warehouse_id";
                }
                strSQL += " order by warehouse_id asc ";
                MySqlCommand cmd = new MySqlCommand(strSQL, MysqlClass.Connection);
                cmd.Parameters.AddWithValue("@goods_id", strGoodsID);
                cmd.Parameters.AddWithValue("@warehouse_id", strWarehouseID);
                rdm = cmd.ExecuteReader();
                while (rdm.Read())
                {
                    strLocation = rdm["location"].ToString();
                    if (strLocation.Length > 0)
                    {
                        if (strReturn.Length > 0)
                        {
                            strReturn += ",";
                        }
                        strReturn += strLocation;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (rdm != null)
                {
                    if (!rdm.IsClosed)
                    {
                        rdm.Close();
                    }
                    rdm = null;
                }
            }

            return strReturn;

        }


        /// <summary>
        /// 得到某个商品的库存数量
        /// </summary>
        /// <param name="strGoodsID"></param>
        /// <param name="blnIsUsingSmallUnit">是否用小单位计算，否则则用大单位计算</param>
        /// <param name="blnReturnWithUnit">是否带出单位，结果会被处理成字符串</param>
        /// <param name="blnSpecifyWarehouse">是否指定仓库</param>
        /// <param name="strWarehouseID">指定仓库ID</param>
        /// <param name="blnSpecifyEndDate">是否指定结束日期</param>
        /// <param name="strEndDate">指定结束日期字符串</param>
        /// <param name="strExcludeRowID">是否包含某单据</param>
        /// <returns></returns>
        public static string GetInventory(string strGoodsID, bool blnIsUsingSmallUnit, bool blnReturnWithUnit, bool blnSpecifyWarehouse = false, string strWarehouseID = null, bool blnSpecifyEndDate = false, string strEndDate = null, string strExcludeRowID = null)
        {
            string strSQL;
            string strReturn = null;
            string strTmp, strTmp1;
            MySqlDataReader rdm = null;
            decimal decConversionRate = 1;
            decimal decSmallRate = 0;
            int intBigRate = 0;
            decimal decInventory = 0;
            try
            {
                // Stock is the initial quantity from goods_initial plus the sum of valid stock_io
                // qty_small_unit, both in small units. The initial part uses only the warehouse
                // filter; the end date and the excluded row apply to stock_io alone.
                strSQL = "select sum(initial_qty) as total_initial_qty from goods_initial  where goods_id=@goods_id";
                if (blnSpecifyWarehouse)
                {
                    strSQL += " and warehouse_id=@warehouse_id";
                }
                MySqlCommand cmdInitial = new MySqlCommand(strSQL, MysqlClass.Connection);
                cmdInitial.Parameters.AddWithValue("@goods_id", strGoodsID);
                cmdInitial.Parameters.AddWithValue("@warehouse_id", strWarehouseID);
                // SUM over no rows gives NULL, which GetScalarText turns into null, so each part
                // falls back to "0".
                strTmp = GetScalarText(cmdInitial);
                if (strTmp == null || strTmp.Length <= 0)
                {
                    strTmp = "0";
                }

                //计算单据中的历史库存
                strSQL = "select sum(qty_small_unit) from stock_io ";
                strSQL += " where goods_id=@goods_id and is_valid=1";
                if (blnSpecifyWarehouse)
                {
                    strSQL += " and warehouse_id=@warehouse_id";
                }
                if (blnSpecifyEndDate)
                {
                    // DATE_FORMAT gives a yyyy-mm-dd string that is compared as text with
                    // @end_date, so the end date must be passed in that form for the comparison to
                    // order correctly.
                    strSQL += " and DATE_FORMAT(voucher_date,'%Y-%m-%d')<=@end_date";
                }
                if (strExcludeRowID != null && strExcludeRowID.Length > 0)
                {
                    // Leaving out one row gives the stock as it would stand without that stock_io
                    // line.
                    strSQL += " and row_id !=@row_id";
                }

                MySqlCommand cmdStock = new MySqlCommand(strSQL, MysqlClass.Connection);
                cmdStock.Parameters.AddWithValue("@goods_id", strGoodsID);
                cmdStock.Parameters.AddWithValue("@warehouse_id", strWarehouseID);
                cmdStock.Parameters.AddWithValue("@end_date", strEndDate);
                cmdStock.Parameters.AddWithValue("@row_id", strExcludeRowID);
                strTmp1 = GetScalarText(cmdStock);
                if (strTmp1 == null || strTmp1.Length <= 0)
                {
                    strTmp1 = "0";
                }
                decInventory = decimal.Parse(strTmp) + decimal.Parse(strTmp1);
                //小数点后如果为.000000显示为空，则显示为0
                strReturn = Math.Round(decInventory, Var.gSysParas.QtyDecimalPlaces).ToString();


                //入果是使用双单位
                if (!blnIsUsingSmallUnit && decInventory!= decimal.Zero)
                {
                    strSQL = "select enabled_double_units,unit_conversion_rate,unit_s.unit_name as small_unit_name,  unit_b.unit_name as big_unit_name  from goods  left join unit as unit_s on unit_s.unit_id=goods.small_unit_id  left join unit as unit_b on unit_b.unit_id=goods.big_unit_id  where goods_id=@goods_id";
                    MySqlCommand cmd = new MySqlCommand(strSQL, MysqlClass.Connection);
                    cmd.Parameters.AddWithValue("@goods_id", strGoodsID);
                    rdm = cmd.ExecuteReader();
                    if (rdm.Read())
                    {
                        //如果使用双单位
                        if (int.Parse(rdm["enabled_double_units"].ToString()) == 1)
                        {
                            decConversionRate = Math.Round(decimal.Parse(rdm["unit_conversion_rate"].ToString()), Var.gSysParas.ConversationRateDecimalPlaces);
                            if (decConversionRate != decimal.Zero)
                            {
                                // The cast truncates toward zero, and % keeps the sign of the
                                // dividend. Example: 27 at rate 12 gives 2 and 3, so "2箱3个" with
                                // the unit names, while -27 gives -2 and -3. A remainder always
                                // prints both unit names, even when blnReturnWithUnit is false; an
                                // exact 24 gives "2", with the big unit name only when asked.
                                intBigRate = (int)(decInventory / decConversionRate);
                                decSmallRate = decInventory % decConversionRate;
                                if (decSmallRate != decimal.Zero)
                                {
                                    strReturn = intBigRate.ToString() + rdm["big_unit_name"].ToString() + Math.Round(decSmallRate, Var.gSysParas.QtyDecimalPlaces).ToString() + rdm["small_unit_name"].ToString();
                                }
                                else
                                {
                                    strReturn = intBigRate.ToString();
                                    if (blnReturnWithUnit)
                                    {
                                        strReturn += rdm["big_unit_name"].ToString();
                                    }
                                }
                            }
                            else
                            {
                                // A zero rate returns this message text in place of a quantity.
                                strReturn = "换算率不能为0";
                            }
                        }
                    }
                }

                // For small-unit requests the small unit name is appended. For big-unit requests a
                // unit is added here only at zero stock, for example "0箱", since the non-zero case
                // handled its unit above. A null name appends nothing.
                if (blnIsUsingSmallUnit & blnReturnWithUnit)
                {
                    strSQL = "select unit_s.unit_name as small_unit_name  from goods  left join unit as unit_s on unit_s.unit_id=goods.small_unit_id  where goods_id=@goods_id";
                    MySqlCommand cmdSmallUnit = new MySqlCommand(strSQL, MysqlClass.Connection);
                    cmdSmallUnit.Parameters.AddWithValue("@goods_id", strGoodsID);
                    string strSmallUnitName = GetScalarText(cmdSmallUnit);
                    strReturn += strSmallUnitName;
                }
                else if (!blnIsUsingSmallUnit & blnReturnWithUnit && decInventory == decimal.Zero)
                {
                    strSQL = "select tblBigUnit.unit_name as big_unit_name  from goods  left join unit as tblBigUnit on tblBigUnit.unit_id=goods.big_unit_id  where goods_id=@goods_id";
                    MySqlCommand cmdBigUnit = new MySqlCommand(strSQL, MysqlClass.Connection);
                    cmdBigUnit.Parameters.AddWithValue("@goods_id", strGoodsID);
                    string strBigUnitName = GetScalarText(cmdBigUnit);
                    strReturn += strBigUnitName;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (rdm != null && !rdm.IsClosed)
                {
                    rdm.Close();
                    rdm = null;
                }
            }
            return strReturn;
        }


        /// <summary>
        /// 计算单位成本
        /// </summary>
        /// <param name="strVoucherID"></param>
        /// <param name="strVoucherDate"></param>
        /// <param name="strGoodsID"></param>
        /// <param name="blnIsUsingSmallUnit"></param>
        /// <returns></returns>
        public static decimal GetUnitCost(string strVoucherID,string strVoucherDate,string strGoodsID, bool blnIsUsingSmallUnit)
        {
            string strSQL;
            string strTmp;
            MySqlDataReader rdm = null;
            MySqlCommand cmd;
            decimal decInitialUnitCost = 0;
            decimal decInitialQty = 0;
            decimal decInitialAmount = 0;
            decimal decUnitCost = 0;
            int intRowCount = 0;
            decimal decTotalQty = 0;
            decimal decTotalAmount = 0;
            decimal decQty, decAmount, decRowAmount;
            try
            {

                // Replays the goods item's movements up to strVoucherDate as a running weighted
                // average. It starts from the opening quantity, unit cost and amount on the goods
                // row; with no goods row all three stay 0.
                strSQL = "select initial_qty,initial_unit_cost,initial_amount from goods  where goods_id=@goods_id";
                cmd = new MySqlCommand(strSQL, MysqlClass.Connection);
                cmd.Parameters.AddWithValue("@goods_id", strGoodsID);
                rdm = cmd.ExecuteReader();
                if (rdm.Read())
                {
                    decInitialQty = Math.Round(decimal.Parse(rdm["initial_qty"].ToString()), Var.gSysParas.QtyDecimalPlaces);
                    decInitialUnitCost = Math.Round(decimal.Parse(rdm["initial_unit_cost"].ToString()), Var.gSysParas.UnitCostDecimalPlaces);
                    decInitialAmount = Math.Round(decimal.Parse(rdm["initial_amount"].ToString()), Var.gSysParas.AmountDecimalPlaces);
                }
                //一定要关闭连接
                if (rdm != null)
                {
                    if (!rdm.IsClosed)
                    {
                        rdm.Close();
                    }
                    rdm = null;
                }

                //得到进/取产品单据
                strSQL = "select stock_io.*,abs(stock_io.qty) as qty_abs  from stock_io  where goods_id=@goods_id and owner_id=" + Var.gstrOwnerID + " and (voucher_type_id=" + 12.ToString() + " or voucher_type_id=" + 13.ToString() + " or voucher_type_id=" + 31.ToString() + " or voucher_type_id=" + 15.ToString() + ") and DATE_FORMAT(voucher_date,'%Y-%m-%d')<=@voucher_date order by voucher_date asc,voucher_type_id desc";
                cmd = new MySqlCommand(strSQL, MysqlClass.Connection);
                cmd.Parameters.AddWithValue("@goods_id", strGoodsID);
                cmd.Parameters.AddWithValue("@voucher_date", strVoucherDate);
                rdm = cmd.ExecuteReader();
                ObservableCollection<GrossProfitClass> clsList = new ObservableCollection<GrossProfitClass>();
                while (rdm.Read())
                {
                    GrossProfitClass clsTmp = new GrossProfitClass();
                    clsTmp.VoucherDate = rdm["voucher_date"].ToString();
                    clsTmp.VoucherTypeID = rdm["voucher_type_id"].ToString();
                    clsTmp.Qty = Math.Round(decimal.Parse(rdm["qty_small_unit"].ToString()), Var.gSysParas.QtyDecimalPlaces).ToString();
                    clsTmp.UnitCost =null;
                    clsTmp.Amount = null;
                    // intRowCount holds the voucher type here and in the loop below. Only types 12
                    // and 13 bring their own discounted price and amount; the other types are
                    // valued in the second pass.
                    intRowCount = int.Parse(clsTmp.VoucherTypeID);
                    if (intRowCount == 12 || intRowCount == 13)
                    {
                        clsTmp.UnitCost = Math.Round(decimal.Parse(rdm["price_after_discount"].ToString()), Var.gSysParas.UnitCostDecimalPlaces).ToString();
                        clsTmp.Amount = Math.Round(decimal.Parse(rdm["amount"].ToString()), Var.gSysParas.AmountDecimalPlaces).ToString();
                    }
                    //数量一律用小单位（qty_small_unit），计算完单位成本后再转
                    clsTmp.UnitID = rdm["unit_id"].ToString();
                    clsTmp.IsSmallUnit = int.Parse(rdm["is_small_unit"].ToString());
                    clsList.Add(clsTmp);

                    //如果是计算单据的历史库存，那么找到了此单据就停下来
                    if (strVoucherID != null)
                    {
                        // With strVoucherID set, reading stops once the matching type-15 or
                        // type-31 row has been added, so that row is the last one costed.
                        if ((intRowCount==15 || intRowCount==31)
                            && rdm["voucher_id"].ToString().Equals(strVoucherID))
                        {
                            break;
                        }
                    }
                }
                //必须关闭，一个MySqlConnection对象只能有一个关联的MySqlDataReader  
                if (rdm != null)
                {
                    if (!rdm.IsClosed)
                    {
                        rdm.Close();
                    }
                    rdm = null;
                }

                // Example: opening 10 at 5 (amount 50). A type-12 row of 10 costing 70 makes the
                // totals 20 and 120 and the cost 6. A type-15 row of -4 is then valued at 6 × -4 =
                // -24, leaving 16 and 96 with the cost still 6.
                decTotalQty = decInitialQty;
                decTotalAmount = decInitialAmount;
                decUnitCost = decInitialUnitCost;
                for (int i = 0; i < clsList.Count; i++)
                {
                    intRowCount = int.Parse(clsList[i].VoucherTypeID);
                    decQty = decimal.Parse(clsList[i].Qty);
                    if (intRowCount == 15 || intRowCount == 31)
                    {
                        //计算存货成本的分母不能为0
                        if (decTotalQty != decimal.Zero && decTotalAmount != decimal.Zero)
                        {
                            decUnitCost = Math.Round(decTotalAmount / decTotalQty, Var.gSysParas.UnitCostDecimalPlaces);
                        }
                        else
                        {//如果以前没有存货，即上一次盘点的库存金额和库存数量为0，则采用期初商品的成本价
                            decUnitCost = decInitialUnitCost;
                        }
                        clsList[i].UnitCost = decUnitCost.ToString();
                        decAmount = decUnitCost * decQty;
                        clsList[i].Amount = (Math.Round(decAmount, Var.gSysParas.AmountDecimalPlaces)).ToString();
                        //注意防损单的Qty是负数
                        decTotalQty += decQty;
                        decTotalAmount += decAmount;

                    }
                    else if (intRowCount == 12 || intRowCount == 13)
                    {
                        decTotalQty += decQty;
                        decRowAmount = decimal.Parse(clsList[i].Amount);
                        decTotalAmount += decRowAmount;
                        // The average is recomputed only while both totals are non-zero; otherwise
                        // the previous cost stays.
                        if (decTotalQty != decimal.Zero && decTotalAmount != decimal.Zero)
                        {
                            decUnitCost = Math.Round(decTotalAmount / decTotalQty, Var.gSysParas.UnitCostDecimalPlaces);
                        }

                    }
                }

                //如果没有存货，以进价为成本
                if (decUnitCost == decimal.Zero)
                {
                    // A zero result, such as no movements and no opening cost, falls back to the
                    // purchase price column for the requested unit, rounded to PriceDecimalPlaces.
                    // No rate is applied because the big-unit column is read directly. An empty
                    // column leaves 0.
                    if (blnIsUsingSmallUnit)
                    {
                        strSQL = "select purchase_price ";
                    }
                    else
                    {
                        strSQL = "select purchase_price_big_unit ";
                    }

                    strSQL += " from goods where goods_id=@goods_id";
                    cmd = new MySqlCommand(strSQL, MysqlClass.Connection);
                    cmd.Parameters.AddWithValue("@goods_id", strGoodsID);
                    strTmp = GetScalarText(cmd);

                    if (strTmp != null && strTmp.Length > 0)
                    {
                        decUnitCost = Math.Round(decimal.Parse(strTmp), Var.gSysParas.PriceDecimalPlaces);
                    }
                }
                else if (!blnIsUsingSmallUnit)
                {
                    // A non-zero average is per small unit, so for big units it is multiplied by
                    // the rate, but only when double units are enabled. Example: cost 6 at rate 12
                    // gives 72; with double units off, the small-unit cost is returned.
                    strSQL = "select unit_conversion_rate from goods where goods_id=@goods_id and enabled_double_units=1";
                    cmd = new MySqlCommand(strSQL, MysqlClass.Connection);
                    cmd.Parameters.AddWithValue("@goods_id", strGoodsID);
                    strTmp = GetScalarText(cmd);
                    if (strTmp != null && strTmp.Length > 0)
                    {
                        decUnitCost = Math.Round(decUnitCost * decimal.Parse(strTmp), Var.gSysParas.UnitCostDecimalPlaces);
                    }
                }
            }
            catch (Exception ex)
            {
                // Parse failures end up here, and the cost reached so far is returned.
                MessageBox.Show(ex.Message);
            }
            finally
            {
                //一定要关闭连接
                if (rdm != null && !rdm.IsClosed)
                {
                    rdm.Close();
                    rdm = null;
                }
            }
            return decUnitCost;
        }

        /// <summary>
        /// 执行查询并返回第一行第一列的文本，无结果时返回null
        /// </summary>
        /// <param name="cmd"></param>
        /// <returns></returns>
        private static string GetScalarText(MySqlCommand cmd)
        {
            // ExecuteScalar returns null when there is no row and DBNull.Value when the first
            // column is NULL, as SUM over no rows gives; both become null, so callers test one
            // case. Exceptions are not caught here and reach the caller's catch.
            object objValue = cmd.ExecuteScalar();
            if (objValue == null || objValue == DBNull.Value)
            {
                return null;
            }
            return objValue.ToString();
        }
 
    }//GoodsClass结束
}
