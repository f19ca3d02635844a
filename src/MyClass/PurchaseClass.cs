/*
 * Supplier-side helpers for purchasing that build SQL text, run it through MysqlClass, and report
 * any exception in a message box before returning a fallback value. Supplier rows are
 * customer_supplier rows of type 2 or 3, and most queries are scoped to Var.gstrOwnerID.
 * GetTotalDue adds a supplier's initial due to its valid money_io postings. IsUsingSupplier checks
 * whether related rows exist before a supplier is treated as unused. UpdateRecQty rebuilds a
 * purchase order's received quantities and status from stock_io. SaveSupplier inserts or updates a
 * supplier with a parameterized command on the caller's transaction.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using MySql.Data.MySqlClient;
using System.Collections.ObjectModel;


namespace seltalor.MyClass
{
    class PurchaseClass
    {
        /// <summary>
        /// Returns the supplier's balance as a string rounded to Var.gSysParas.AmountDecimalPlaces.
        /// For example, initial_due 100.5 plus postings summing to 20.255 with 2 places gives
        /// "120.26" under banker's rounding, since Math.Round on decimal rounds to even. On any
        /// exception it returns "".
        /// </summary>
        static public string GetTotalDue(string strSupplierID, string strBeginDate = null, string strEndDate = null)
        {
            string sqlstr;
            string rtn = "";

            try
            {
                // The connection is closed before the lookups and again in finally, so the method
                // leaves MysqlClass with no open connection whichever path it takes.
                MysqlClass.CloseCnn(); // close opened cnn

                sqlstr = "select initial_due from customer_supplier where row_id=" + strSupplierID;
                string s1 = MysqlClass.GetOneFieldValue(sqlstr);
                // An empty or null result, such as a missing supplier, counts as zero so
                // decimal.Parse does not fail.
                if (s1 == null || s1.Length <= 0)
                {
                    s1 = "0";
                }

                sqlstr = "select sum(due_added) as total from money_io where is_valid=1 and customer_supplier_id=" + strSupplierID;
                // Each date bound is added only when supplied, and both bounds are inclusive; with
                // neither bound, all valid postings are summed.
                if (strBeginDate != null )
                {
                    sqlstr += " and voucher_date>="+PblFunction.SngQuote(strBeginDate);
                }
                if (strEndDate != null)
                {
                    sqlstr += " and voucher_date<=" + PblFunction.SngQuote(strEndDate);
                }
                
                string s2 = MysqlClass.GetOneFieldValue(sqlstr);
                if (s2 == null || s2.Length <= 0)
                {
                    s2 = "0";
                }

                // A non-numeric value from either query makes decimal.Parse throw, which lands in
                // the catch and returns "".
                rtn = Math.Round(decimal.Parse(s1) + decimal.Parse(s2), Var.gSysParas.AmountDecimalPlaces).ToString();

                return rtn;
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
                return rtn;
            }
            finally
            {
                MysqlClass.CloseCnn();  // close cnn
            }
        }
   
        /// <summary>
        /// Fills the combo with active (status_id=1) suppliers of type 2 or 3 for the current
        /// owner, sorted by name. Whether an empty first item is added is passed straight through
        /// to SysFunction.cboLoadFromDB.
        /// </summary>
        static public void cboLoadSupplier(ComboBox cbo, bool blnAddEmptyItem=true)
        {
            try
            {
                string sqlstr;
                sqlstr = "select row_id as supplier_id,cs_name as supplier_name  from customer_supplier where owner_id=" + Var.gstrOwnerID
                        + " and (type=" + 2.ToString() + " or type=" + 3.ToString() + ") and status_id=1 ";
                sqlstr += " order by cs_name";

                SysFunction.cboLoadFromDB(cbo, sqlstr, blnAddEmptyItem);
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
        }
        /// <summary>
        /// Checks po, valid pi, payment_bill and then money_io in that order and returns true at
        /// the first table holding a row for the supplier. Only pi is filtered on is_valid, so any
        /// money_io row counts here, even one that GetTotalDue ignores. It returns false when
        /// nothing is found or on an exception.
        /// </summary>
        static public bool IsUsingSupplier(string strSupplierID)
        {
            bool rtn = false;
            try
            {
                if (MysqlClass.ExistedData("select * from po where supplier_id=" + strSupplierID + " limit 0,1 "))
                {
                    rtn = true;
                    return rtn;
                }
                if (MysqlClass.ExistedData("select * from pi where is_valid=1 and supplier_id=" + strSupplierID + " limit 0,1 "))
                {
                    rtn = true;
                    return rtn;
                }
                if (MysqlClass.ExistedData("select * from payment_bill where supplier_id=" + strSupplierID + " limit 0,1 "))
                {
                    rtn = true;
                    return rtn;
                }
                if (MysqlClass.ExistedData("select * from money_io where customer_supplier_id=" + strSupplierID + " limit 0,1 "))
                {
                    rtn = true;
                    return rtn;
                }
                return rtn;
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
                return rtn;
            }
        }

        static public bool ExistedSupplierName(string strSupplierName)
        {
            bool rtn = false;
            try
            {
                // The name match is not limited by owner or type, unlike GetSupplierID, so a
                // customer row or another owner's row with the same name also counts.
                rtn = MysqlClass.ExistedData("select * from customer_supplier where cs_name=" + PblFunction.SngQuote(strSupplierName) + " limit 0,1 ");
                if (rtn)
                {
                    return rtn;
                }
                return rtn;
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
                return rtn;
            }
        }
        static public string GetSupplierID(string strSupplierName)
        {
            string result = null;
            try
            {
                // Returns the row_id of a type 2 or 3 row with that exact name for the current
                // owner; on an exception it returns null.
                result = MysqlClass.GetOneFieldValue("select row_id from customer_supplier where cs_name=" + PblFunction.SngQuote(strSupplierName)
                                            + " and owner_id=" + Var.gstrOwnerID + " and (type=" + 2.ToString() + " or type=" + 3.ToString() + ")"); ;
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }

            return result;
        }
        static public string GetSupplierCategoryID(string strCategoryName)
        {
            string result = null;
            try
            {
                result = MysqlClass.GetOneFieldValue("select category_id from supplier_category where category_name=" + PblFunction.SngQuote(strCategoryName) + " and owner_id=" + Var.gstrOwnerID);
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }

            return result;
        }
        static public string GetPOIDByPIID(string strPIID)
        {
            string result = null;
            try
            {
                result = MysqlClass.GetOneFieldValue("select poid from pi where piid=" + strPIID + " and owner_id=" + Var.gstrOwnerID ); 
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }

            return result;
        }
        /// <summary>
        /// Builds the SQL IN-list text "(12,13,21,22)"; the inner (21 + "," + 22) is string
        /// concatenation giving "21,22".
        /// </summary>
        static public string GetAllVoucherTypeForSupplierStatement()
        {
            string result = null;
            try
            {
                result = "(" + 12.ToString() + "," + 13.ToString()
                        + "," + (21 + "," + 22).ToString() + ")";
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }

            return result;
        }

        /// <summary>
        /// Rebuilds received quantities for one PO. It zeroes po_detail.rec_qty, writes per goods
        /// and unit totals taken from stock_io rows of voucher type 12 whose pi belongs to the PO,
        /// stores the overall total in po.total_rec_qty and then sets po.status_id. It returns
        /// false as soon as an ExecuteSQL call reports a negative result, or on an exception, and
        /// true only after the status update.
        /// </summary>
        static public bool UpdateRecQty(MySqlTransaction transaction, string strPOID)
        {
            string strQty;
            string strShippedQty;
            string strGoodsID;
            string strUnitID;
            MySqlDataReader reader = null;
            bool rtn = false;
            int iStatus = 0;
            int iCount = 0;
            int iCount2 = 0;
            MySqlCommand cmd;

            //1.read from database --> ObseverableCollection
            //2.loop ObseverableCollection --> update to database
            ObservableCollection<ShippedQtyClass> itemset = new ObservableCollection<ShippedQtyClass>();
            try
            {
                itemset.Clear();

                //set all unit qty to 0,first
                if (MysqlClass.ExecuteSQL("update po_detail set rec_qty=0 where poid=" + strPOID + " and owner_id=" + Var.gstrOwnerID) < 0)
                {
                    return false;
                }

                //1.retrive data from pi_detail records corresponding to the po-unit
                cmd = new MySqlCommand("SELECT stock_io.goods_id,abs(sum(stock_io.qty)) as total_shipped, stock_io.unit_id,goods.enabled_double_units,goods.unit_conversion_rate, goods.small_unit_id,goods.big_unit_id " +
                                                " FROM stock_io " +
                                                " inner join pi on pi.piid = stock_io.voucher_id " +
                                                " inner join goods on goods.goods_id = stock_io.goods_id " +
                                                " where pi.poid = " + strPOID
                                                + " and stock_io.voucher_type_id = " + 12.ToString()
                                                + " group by stock_io.goods_id,stock_io.unit_id "
                                                + " order by stock_io.goods_id ",
                                                MysqlClass.Connection);
                // Totals are grouped by goods and unit, and abs of the sum makes them
                // non-negative; for example, rows -5 and -3 for one goods and unit give
                // total_shipped 8.
                reader = cmd.ExecuteReader();
                itemset.Clear();
                while (reader.Read())
                {
                    strGoodsID = reader["goods_id"].ToString();
                    strShippedQty = reader["total_shipped"].ToString();
                    strUnitID = reader["unit_id"].ToString();
                    ShippedQtyClass anItem = new ShippedQtyClass();
                    anItem.GoodsID = strGoodsID;
                    anItem.UnitID = strUnitID;
                    anItem.ShippedQty = strShippedQty;
                    itemset.Add(anItem);
                }
                // A MySqlConnection allows only one open data reader, so the reader is closed
                // before any further command runs.
                if (reader != null)
                {
                    if (!reader.IsClosed) reader.Close();
                    reader = null;
                }

                //2. update one by one
                if (itemset.Count > 0)
                {
                    for (int i = 0; i < itemset.Count; i++)
                    {
                        // A line is matched on goods, PO, unit and owner, so stock received in a
                        // unit that differs from the ordered unit updates no po_detail row.
                        if (MysqlClass.ExecuteSQL("update po_detail set rec_qty=" + itemset[i].ShippedQty + " where goods_id=" + itemset[i].GoodsID + " and  poid=" + strPOID + " and unit_id=" + itemset[i].UnitID
                                             + " and owner_id=" + Var.gstrOwnerID
                                                ) < 0)
                        {

                            return false;
                        }
                    }
                }

                //3.update po status
                strQty = MysqlClass.GetOneFieldValue("SELECT abs(sum(stock_io.qty)) as total_shipped " +
                                                " FROM stock_io " +
                                                " inner join pi on pi.piid = stock_io.voucher_id " +
                                                " where pi.poid = " + strPOID
                                                + " and stock_io.voucher_type_id = " + 12.ToString()
                                                );
                // No matching stock rows give an empty value, which is treated as 0 so the status
                // becomes 0 below.
                if (strQty == null || strQty.Length <= 0)
                {
                    strQty = "0";
                }

                if (MysqlClass.ExecuteSQL("Update po set  total_rec_qty=" + strQty + " where  poid=" + strPOID) < 0)
                {
                    return false;
                }
                
                // Status 0 means the total received is at most zero. Otherwise, status 3 is set
                // when every po_detail line has rec_qty >= qty, and status 1 is set when only some
                // do. For example, quantities 10/5/2 with received 10/5/1 give iCount 3 and
                // iCount2 2, so the status is 1.
                if (decimal.Parse(strQty) <= decimal.Zero)
                {
                    iStatus = 0;
                }
                else // total rec > 0
                {
                    //update po status
                    cmd = new MySqlCommand("SELECT * FROM po_detail  where  poid = " + strPOID  + " order by row_id ",
                                                                MysqlClass.Connection);
                    // Every po_detail line of the PO is read here, and this query is not filtered
                    // by owner.
                    reader = cmd.ExecuteReader();
                    iCount = 0;
                    iCount2 = 0;
                    while (reader.Read()) { 
                        iCount++;
                        strQty = reader["qty"].ToString();
                        strShippedQty = reader["rec_qty"].ToString();
                        if (decimal.Parse(strShippedQty) >= decimal.Parse(strQty))
                        {
                            iCount2++;
                        }
                    }
                    if (reader != null)
                    {
                        if (!reader.IsClosed) reader.Close();
                        reader = null;
                    }
                    if (iCount2 >= iCount)
                    {
                        iStatus = 3;
                    }
                    else
                    {
                        iStatus = 1;
                    }
                }

                if (MysqlClass.ExecuteSQL("Update po set  status_id=" + iStatus.ToString() + " where poid=" + strPOID) < 0)
                {
                    return false;
                }
                rtn = true;
                return rtn;
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
                return rtn;
            }
            finally
            {
                // This catches a reader left open by an exception between ExecuteReader and the
                // explicit close calls above.
                if (reader != null)
                {
                    if (!reader.IsClosed) reader.Close();
                    reader = null;
                }
            }
        }
        /// <summary>
        /// An intOPType equal to Mode.OPType.ADD inserts a supplier, and any other value updates
        /// the row whose row_id is strSupplierID. The method returns ExecuteNonQuery's affected-row
        /// count, or -1 if building or running the command throws.
        /// </summary>
        static public int SaveSupplier(MySqlTransaction transaction,
                                        int intOPType, //1-> Insert 2->Update
                                        string strSupplierName, string strCategoryID,
                                        string strDesc, string strInitialDue, string strSupplierID)
        {
            MySqlCommand cmd;
            int intOutput = -1;
            string strSql = null;  //store sql string

            try
            {
                cmd = new MySqlCommand();
                cmd.Connection = MysqlClass.Connection;

                if (intOPType == Mode.OPType.ADD) //Insert
                {
                    strSql = "insert customer_supplier(owner_id,cs_name,status_id,type,supplier_category_id,description,initial_due,created_by)"
                        + "value(@owner_id,@cs_name,@status_id,@type,@supplier_category_id,@description,@initial_due,@created_by)";

                    // Values are assigned by index below, so the Add order here must match the
                    // value order.
                    cmd.Parameters.Add("@owner_id", MySqlDbType.Int32);
                    cmd.Parameters.Add("@cs_name", MySqlDbType.VarChar);
                    cmd.Parameters.Add("@status_id", MySqlDbType.Int32);
                    cmd.Parameters.Add("@type", MySqlDbType.Int32);
                    cmd.Parameters.Add("@supplier_category_id", MySqlDbType.Int32);
                    cmd.Parameters.Add("@description", MySqlDbType.VarChar);
                    cmd.Parameters.Add("@initial_due", MySqlDbType.Decimal);
                    cmd.Parameters.Add("@created_by", MySqlDbType.Int32);

                    cmd.Parameters[0].Value = Var.gstrOwnerID;
                    cmd.Parameters[1].Value = strSupplierName;
                    // New suppliers get status 1 and type 2, which meets the status and type
                    // filters used by cboLoadSupplier and GetSupplierID.
                    cmd.Parameters[2].Value = 1;
                    cmd.Parameters[3].Value = 2;
                    cmd.Parameters[4].Value = strCategoryID;
                    cmd.Parameters[5].Value = strDesc;
                    cmd.Parameters[6].Value = strInitialDue;
                    cmd.Parameters[7].Value = Var.gUser.UserID;
                }
                else //Update
                {
                    // Update leaves owner, status and type unchanged and records who modified the
                    // row and when.
                    strSql = "update customer_supplier set supplier_category_id=@supplier_category_id,description=@description,initial_due=@initial_due"
                                + ",modified_by=@modified_by,modified_datetime=@modified_datetime,cs_name=@cs_name where row_id = @row_id";


                    cmd.Parameters.Add("@supplier_category_id", MySqlDbType.Int32);
                    cmd.Parameters.Add("@description", MySqlDbType.VarChar);
                    cmd.Parameters.Add("@initial_due", MySqlDbType.Decimal);
                    cmd.Parameters.Add("@modified_by", MySqlDbType.Int32);
                    cmd.Parameters.Add("@modified_datetime", MySqlDbType.VarChar);

                    cmd.Parameters.Add("@cs_name", MySqlDbType.VarChar);
                    cmd.Parameters.Add("@row_id", MySqlDbType.Int32);

                    cmd.Parameters[0].Value = strCategoryID;
                    cmd.Parameters[1].Value = strDesc;
                    cmd.Parameters[2].Value = strInitialDue;
                    cmd.Parameters[3].Value = Var.gUser.UserID;
                    // The timestamp is sent as text in the form PblFunction.FormatDateTime gives,
                    // matching the VarChar parameter type.
                    cmd.Parameters[4].Value = PblFunction.FormatDateTime(DateTime.Now);

                    cmd.Parameters[5].Value = strSupplierName;
                    cmd.Parameters[6].Value = strSupplierID;
                }

                // run sql
                cmd.CommandText = strSql;
                // The command runs on MysqlClass.Connection inside the caller's transaction, so
                // committing or rolling back is left to the caller.
                cmd.Transaction = transaction;
                intOutput = cmd.ExecuteNonQuery();
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }

            return intOutput;

        }

    }

}
