/*
 * Describes a warehouse and holds static helpers that read warehouses from MySQL through
 * MysqlClass. LoadWarehouseToAppRes fills the WarehouseCollection stored in the application
 * resources under WarehouseSource. GetReservedWarehouseID and GetWarehouseNameFromCollection only
 * search that cache, so they find warehouses only after it has been loaded, while the other
 * lookups query the database. Every ID put into SQL here passes through SqlNumber first, and
 * errors are shown in a message box rather than thrown.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Data;
using MySql.Data.MySqlClient;
using System.Collections.ObjectModel;

namespace seltalor.MyClass
{
    public class WarehouseClass
    {
        public string WarehouseID { get; set; }
        public string WarehouseName { get; set; }
        public Boolean IsReserved { get; set; }
        public string Key { get; set; }

        //只允许数字ID拼入SQL
        private static string SqlNumber(string strValue)
        {
            // Parses the trimmed text as a long and writes it back, so " 12 " becomes 12 and "007"
            // becomes 7. Null or text such as "abc" becomes NULL, and warehouse_id= NULL matches
            // no row.
            long lngValue;
            if (strValue != null && long.TryParse(strValue.Trim(), out lngValue)) return lngValue.ToString();
            return "NULL";
        }

        /// <summary>
        /// Checks five tables in turn and returns true at the first reference found. Initial stock
        /// counts only with an amount above zero, and stock_io rows only when is_valid=1.
        /// ExistedData returns false on a query error, so a failing check counts as not used.
        /// </summary>
        public static Boolean WarehouseIsUsed(string strWarehouseID)
        {
            Boolean blnResult = false;
            try
            {
                //检查初始库存
                if (MysqlClass.ExistedData("select * from goods_initial where initial_amount>0 and warehouse_id= " + SqlNumber(strWarehouseID) + "  limit 0,1"))
                {
                    blnResult = true;
                    return blnResult;
                }
                if (MysqlClass.ExistedData("select * from goods_location where warehouse_id= " + SqlNumber(strWarehouseID) + " limit 0,1"))
                {
                    blnResult = true;
                    return blnResult;
                }
                if (MysqlClass.ExistedData("select * from po_detail where warehouse_id= " + SqlNumber(strWarehouseID) + " limit 0,1"))
                {
                    blnResult = true;
                    return blnResult;
                }
                if (MysqlClass.ExistedData("select * from so_detail where warehouse_id= " + SqlNumber(strWarehouseID) + " limit 0,1"))
                {
                    blnResult = true;
                    return blnResult;
                }         
                if (MysqlClass.ExistedData("select * from stock_io where warehouse_id= " + SqlNumber(strWarehouseID) + " and is_valid=1 limit 0,1"))
                {
                    blnResult = true;
                    return blnResult;
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }

            return blnResult;
        }

        /// <summary>
        /// Clears the cached collection and refills it in place, so anything bound to that same
        /// instance sees the new items. A missing resource makes Clear throw on null, and the catch
        /// reports it.
        /// </summary>
        public static void LoadWarehouseToAppRes()
        {
            MySqlDataReader dr = null;

            try
            {
                // Dropping the shared connection first gives this load a fresh one; the finally
                // block drops it again once the reader is closed.
                MysqlClass.CloseCnn();
                WarehouseCollection myItemCollection = Application.Current.Resources["WarehouseSource"] as WarehouseCollection;
                myItemCollection.Clear();

                dr = new MySqlCommand("select * from warehouse where is_valid=1 and owner_id=" + SqlNumber(Var.gstrOwnerID) + " order by warehouse_name ", MysqlClass.Connection).ExecuteReader();
                while (dr.Read())
                {
                    WarehouseClass warehouseNew = new WarehouseClass();
                    warehouseNew.WarehouseID = dr["warehouse_id"].ToString();
                    warehouseNew.WarehouseName = dr["warehouse_name"].ToString();
                    // 0 gives false and any other integer gives true. A non-numeric value throws,
                    // leaving only the items read so far.
                    if (int.Parse(dr["is_reserved"].ToString()) == 0)
                    {
                        warehouseNew.IsReserved = false;
                    }
                    else warehouseNew.IsReserved = true;
                    myItemCollection.Add(warehouseNew);
                }

                Application.Current.Resources["WarehouseSource"] = myItemCollection;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
            finally
            {
                if (dr != null && !dr.IsClosed) dr.Close();

                MysqlClass.CloseCnn();
            }
        }

        /// <summary>
        /// Loads the owner's valid warehouses, ordered by name, through SysFunction.cboLoadFromDB,
        /// passing blnAddVoidItem on unchanged.
        /// </summary>
        public static void cboLoadWarehouse(ComboBox cbo, Boolean blnAddVoidItem = true)
        {
            try
            {
                string strSql = "select warehouse_id,warehouse_name from warehouse where is_valid=1 and owner_id=" + SqlNumber(Var.gstrOwnerID) + " order by warehouse_name ";
                SysFunction.cboLoadFromDB(cbo, strSql, blnAddVoidItem, false, 0);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        public static void cboLoadWarehouseWithTextAll(ComboBox cbo)
        {
            try
            {
                string strSql = "select warehouse_id,warehouse_name from warehouse where is_valid=1 and owner_id=" + SqlNumber(Var.gstrOwnerID) + " order by warehouse_name ";
                DataTable dt = new DataTable();
                // If the query yields no table, GetDataTable returns null and NewRow throws, which
                // the catch reports.
                dt = MysqlClass.GetDataTable(strSql);

                //添加“全部”item
                DataRow newRow = dt.NewRow();
                // The extra row has ID 0 and the language text 10061. It is inserted at index 0,
                // so selecting index 0 picks it.
                newRow["warehouse_id"] = 0;
                newRow["warehouse_name"] = PblFunction.ReadTextFromLanguage("10061");
                dt.Rows.InsertAt(newRow, 0);

                cbo.ItemsSource = dt.DefaultView;
                cbo.SelectedIndex = 0;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// Returns the first reserved warehouse in the cache, which is in name order. Returns null
        /// when none is reserved or the resource is missing.
        /// </summary>
        public static string GetReservedWarehouseID()
        {
            int i = 0;
            string strReservedWarehouseID = null;
            try
            {
                WarehouseCollection myItemCollection = Application.Current.Resources["WarehouseSource"] as WarehouseCollection;
                for (i = 0; i < myItemCollection.Count; i++)
                {
                    if (myItemCollection[i].IsReserved)
                    {
                        strReservedWarehouseID = myItemCollection[i].WarehouseID;
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }

            return strReservedWarehouseID;
        }

        /// <summary>
        /// Matches the ID as an exact string, so "5" and " 5" differ; returns null when nothing
        /// matches.
        /// </summary>
        public static string GetWarehouseNameFromCollection(string strWarehouseID)
        {
            int i = 0;
            string strWarehouseName = null;
            try
            {
                WarehouseCollection myItemCollection = Application.Current.Resources["WarehouseSource"] as WarehouseCollection;
                for (i = 0; i < myItemCollection.Count; i++)
                {
                    if (myItemCollection[i].WarehouseID.Equals(strWarehouseID))
                    {
                        strWarehouseName = myItemCollection[i].WarehouseName;
                        break;
                    }
                }                
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }

            return strWarehouseName;
        }

        /// <summary>
        /// Queries with no is_valid or owner filter, so it can name warehouses that are missing
        /// from the cache.
        /// </summary>
        public static string GetWarehouseNameFromDB(string strWarehouseID)
        {
            string strWarehouseName = null;
            try
            {                
                strWarehouseName =  MysqlClass.GetOneFieldValue("select warehouse_name from warehouse where warehouse_id=" + SqlNumber(strWarehouseID));
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }

            return strWarehouseName;
        }

        //判断仓库是否仅存在一个
        public static Boolean IsOnlyOneWarehouse(int intOPType)
        {
            string strSql;
            Boolean blnResult = false;
            try
            {
                // ADD mode counts only valid warehouses; other modes count all of the owner's
                // rows. Example: with two warehouses, one of them invalid, ADD counts 1 and
                // returns true, while other modes count 2 and return false.
                strSql = "select count(*) from warehouse where owner_id=" + SqlNumber(Var.gstrOwnerID);
                if (intOPType == Mode.OPType.ADD) strSql = strSql + " and is_valid=1 ";

                // A null from GetOneFieldValue makes int.Parse throw, so the method returns false.
                if (int.Parse(MysqlClass.GetOneFieldValue(strSql)) <= 1)
                {
                    blnResult = true;
                }
                else blnResult = false;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }

            return blnResult;
        }
    }

    public class SettlementAccountCollection : ObservableCollection<SettlementAccountClass>
    {
        //自定义一个集合类
    }

    /// <summary>
    /// The WarehouseSource resource must hold this type, because the as casts above yield null for
    /// any other type.
    /// </summary>
    public class WarehouseCollection : ObservableCollection<WarehouseClass>
    {
        //自定义一个集合类
    }
}
