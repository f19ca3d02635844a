/*
 * Seeds customer_price_level with eight price levels for the current owner, Var.gstrOwnerID, but
 * only when that owner has none yet. The one static method checks for existing rows, then runs a
 * single multi-row INSERT through MysqlClass and returns whether it succeeded.
 */
using System;
using System.Windows;

namespace seltalor.MyClass
{
    /// <summary>
    /// 期初数据
    /// </summary>
    class InitialData
    {
        /// <summary>
        /// 期初数量
        /// </summary>
        public string InitialQTY { get; set; }
        /// <summary>
        /// 期初成本
        /// </summary>
        public string InitialCost { get; set; }
        /// <summary>
        /// 仓库ID
        /// </summary>
        public string WarehouseID { get; set; }
        /// <summary>
        /// 仓库名称
        /// </summary>
        public string WarehouseName { get; set; }
        /// <summary>
        /// 如果没有数据则创建
        /// </summary>
        /// <returns></returns>
        public static bool CreateDataIfMissing()
        {
            bool blnSuccess = false;
            try
            {
                // Any existing row for this owner skips the whole insert, so repeat calls add no
                // duplicates.
                if (!MysqlClass.ExistedData("select * from customer_price_level where owner_id="+Var.gstrOwnerID))
                {
                    // Ids 1–3 are inserted as enabled (1) and ids 4–8 as disabled (0); success
                    // needs a positive affected-row count.
                    if (MysqlClass.ExecuteSQL("INSERT INTO customer_price_level (price_level_id, price_level_name, owner_id, is_enabled) VALUES  "
              + "(1, '零售价', " + Var.gstrOwnerID + ",1), "
              + "(2, '批发价'," + Var.gstrOwnerID + ",1),"
              + "(3, '专属价', " + Var.gstrOwnerID + ",1),"
              + "(4, '自定义价格等级1'," + Var.gstrOwnerID + ",0),"
              + "(5, '自定义价格等级2'," + Var.gstrOwnerID + ",0),"
              + "(6, '自定义价格等级3'," + Var.gstrOwnerID + ",0),"
              + "(7, '自定义价格等级4'," + Var.gstrOwnerID + ",0),"
              + "(8, '自定义价格等级5'," + Var.gstrOwnerID + ",0);") > 0)
                    {
                        blnSuccess = true;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            // False here means the rows already existed, nothing was inserted, or an exception was
            // shown.
            return blnSuccess;
        }
    }
}
