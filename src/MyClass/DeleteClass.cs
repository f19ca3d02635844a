/*
 * Deletes business records such as goods, sales and purchase documents, partners, warehouses and
 * categories from MySQL tables, along with the child, stock and money rows tied to them, and
 * checks whether goods or spec types are still referenced. Most delete methods follow one pattern:
 * they call MysqlClass.CloseCnn, begin a transaction on MysqlClass.Connection, run their DELETE
 * statements in a fixed order, and set blnResult only after the last step succeeds. The finally
 * block then commits on success, rolls back on any early return or exception, and calls CloseCnn
 * again. Errors are shown in a MessageBox and reported to the caller as false rather than
 * rethrown. After a sales bill is removed, UpdateSalesShippedQty recalculates the shipped
 * quantities and status of its sales order from the stock rows that remain. Ids arrive as strings
 * and are placed directly into the SQL text, so each must already be a valid SQL value such as a
 * number.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using TextBox = System.Windows.Controls.TextBox;
using CheckBox = System.Windows.Controls.CheckBox;
using ComboBox = System.Windows.Controls.ComboBox;
using Button = System.Windows.Controls.Button;
using MySql.Data.MySqlClient;
using System.Collections.ObjectModel;


namespace seltalor.MyClass
{
    /// <summary>
    /// All members are static and the class holds no fields; connection state lives in MysqlClass
    /// and the current owner id comes from Var.gstrOwnerID.
    /// </summary>
    class DeleteClass
    {
        /// <summary>
        /// 删除之前先判断是否已经被使用过
        /// </summary>
        /// <param name="strAllGoodsID"></param>
        public static bool GoodsIsUsed(string strAllGoodsID)
        {
            // strAllGoodsID is placed inside an IN (...) list, so it must hold one or more
            // comma-separated goods ids. For example, "5,9" is true if either id 5 or id 9 appears
            // in any of the three detail tables checked below.
            bool blnResult = false;
            try
            {
                //检查是否被销售单、出入库或PO单使用了
                blnResult = MysqlClass.ExistedData("select * from so_detail where goods_id in (" + strAllGoodsID + ") limit 0,1");
                if(blnResult)
                {
                    return blnResult;
                }
                blnResult = MysqlClass.ExistedData("select * from stock_io where goods_id in (" + strAllGoodsID + ") limit 0,1");
                if (blnResult)
                {
                    return blnResult;
                }
                blnResult = MysqlClass.ExistedData("select * from po_detail where goods_id in (" + strAllGoodsID + ") limit 0,1");
                if (blnResult)
                {
                    return blnResult;
                }
            }
            catch (Exception err)
            {
                // If a query throws, the message is shown and the method falls through to return
                // blnResult. That value is still false, because any earlier check that had found a
                // row would already have returned.
                MessageBox.Show(err.Message);
            }
            return blnResult;
        }

         /// <summary>
         /// Reports whether any goods row refers to strSpecType in any of its three spec type
         /// columns. For example, a goods row with spec_type_id_2 = 7 makes SpecTypeIsUsed("7")
         /// return true, even if the other two columns hold different ids.
         /// </summary>
         public static bool SpecTypeIsUsed(string strSpecType)
        {
            bool blnResult=false;
            try
            {
                // CloseCnn is called before the query and again in finally, so it runs on every
                // exit path, including the return inside try.
                MysqlClass.CloseCnn();
                //规格种类下级
                blnResult = MysqlClass.ExistedData("select * from goods where spec_type_id_1=" + strSpecType + " or spec_type_id_2=" + strSpecType + " or spec_type_id_3=" + strSpecType);
                return blnResult;
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
            finally
            {
                MysqlClass.CloseCnn();
            }
            // Reached only after an exception, with blnResult still false.
            return blnResult;
        }

        /// <summary>
        /// Deletes a spec type and then its spec values in one transaction. The goods_spec_type
        /// delete must remove at least one row, so an unknown id rolls back and returns false. Zero
        /// matching goods_spec rows is accepted.
        /// </summary>
        public static bool DeleteSpecType(string strSpecType)
        {
            bool blnResult = false;
            MySqlTransaction transaction = null;
            try
            {
                MysqlClass.CloseCnn();
                transaction = MysqlClass.Connection.BeginTransaction();

                if (MysqlClass.ExecuteSQL("delete from  goods_spec_type where spec_type_id=" + strSpecType)<=0)
                {
                    // Returning here still runs the finally block, where blnResult is false and
                    // the transaction is rolled back.
                    return false;
                }
              
                 if (MysqlClass.ExecuteSQL("delete from goods_spec where spec_type_id=" + strSpecType) < 0)
                {
                    return false;
                }
                 // Set only after both deletes, so the finally block commits only when every step
                 // passed.
                 blnResult = true;
                
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
            finally
            {
                // Commit or rollback is chosen from blnResult alone. Any path that leaves it
                // false, whether an early return or a caught exception, undoes every delete this
                // method ran.
                if (blnResult)
                {
                    transaction.Commit();
                }
                else
                {
                   transaction.Rollback();
                }
                MysqlClass.CloseCnn();
                
            }
            return blnResult;
        }

        /// <summary>
        /// blnNeedCloseCnn decides whether this method owns the connection and transaction. When
        /// true, it calls CloseCnn, begins a transaction, and commits or rolls back in finally.
        /// When false, it runs the same deletes but does not begin, commit, roll back or close
        /// anything, leaving that to the caller.
        /// </summary>
        public static bool DeleteGoods(bool blnNeedCloseCnn, string strGoodsID)
        {
            bool blnResult = false;
            MySqlTransaction transaction = null;
            try
            {
                if (blnNeedCloseCnn)
                {
                    MysqlClass.CloseCnn();
                    transaction = MysqlClass.Connection.BeginTransaction();
                }

                //初始数量子表
                if(MysqlClass.ExecuteSQL("delete from  goods_initial where goods_id=" + strGoodsID)<0)
                {
                    // A negative ExecuteSQL result counts as failure here and in the child-table
                    // steps below. A result of zero rows deleted is accepted, so a goods item with
                    // no rows in a given child table still proceeds.
                    return false;
                }

                 //货品分仓库子表
                if(MysqlClass.ExecuteSQL("delete from  goods_location where goods_id=" + strGoodsID)<0)
                {
                    return false;
                }

                //分组
                string strGroupID = MysqlClass.GetOneFieldValue("select group_id from goods where goods_id=" + strGoodsID);
                // The group id is read from the goods row before that row is deleted at the end,
                // because afterwards it could no longer be looked up. A null or empty value skips
                // the group delete entirely.
                if (strGroupID != null && strGroupID.Length > 0)
                {
                    // Deletes every goods_group row carrying this group_id, not only a row tied to
                    // this goods item.
                    if (MysqlClass.ExecuteSQL("delete from  goods_group where group_id=" + strGroupID) < 0)
                    {
                        return false;
                    }
                }
               
                //订购单子表
                if (MysqlClass.ExecuteSQL("delete from  po_detail where goods_id=" + strGoodsID) < 0)
                {
                    // Purchase, sales and stock detail rows for the goods item are removed before
                    // the main goods row, so no detail row is left pointing to a deleted goods id.
                    return false;
                }
           
                //销售单子表
                if (MysqlClass.ExecuteSQL("delete from  so_detail where goods_id=" + strGoodsID) < 0)
                {
                    return false;
                }

                //出入库单子表
                if (MysqlClass.ExecuteSQL("delete from  stock_io where goods_id=" + strGoodsID) < 0)
                {
                    return false;
                }

                //主表
                if (MysqlClass.ExecuteSQL("delete from  goods where goods_id=" + strGoodsID)<=0)
                {
                    // The main goods row is deleted last and must affect at least one row. An id
                    // with no goods row returns false; when this method owns the transaction, that
                    // rolls back every child delete above.
                    return false;
                }
                blnResult = true;


            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
            finally
            {
                // With blnNeedCloseCnn false there is no local transaction, so the fate of these
                // deletes depends entirely on what the caller does next.
                if (blnNeedCloseCnn)
                {
                    if (blnResult)
                    {
                        transaction.Commit();
                    }
                    else
                    {
                        transaction.Rollback();
                    }
                    MysqlClass.CloseCnn();
                }

            }
            return blnResult;
        }

        /// <summary>
        /// 在删除或修改销售单之后更新销售量
        /// </summary>
        public static bool UpdateSalesShippedQty(MySqlTransaction transaction,string strOrderID)
        {
            // Recomputes the shipped figures of one sales order in three passes. First it writes
            // the per-goods-and-unit shipped_qty into so_detail, then the order total into
            // so.total_shiped_qty, and finally so.status_id, based on whether every detail row is
            // fully shipped. The data comes from stock_io rows of voucher types 3 and 4 whose bill
            // in sb points to this order.
            bool blnResult = false;
            string strBillQty, strReceivedQty, strGoodsID, strStatusID,strUnitID;
            MySqlDataReader myReader = null;
            int i, intTotalRow, intTotalRecRow;
            try
            {
                
                 // A null or empty order id means there is no order to refresh, so the method
                 // reports success without touching any table.
                 if(strOrderID==null || strOrderID.Length<=0)
                {
                    return true;
                }
                strStatusID = "";
               //已经发货的记录清空
                if (MysqlClass.ExecuteSQL("update so_detail set shipped_qty=0 where soid=" + strOrderID + " and owner_id="+Var.gstrOwnerID) < 0)
                {
                    return false;
                }
                // Zeroing all shipped_qty values first matters, because the loop below only
                // updates goods and unit pairs that still have stock rows. Without the reset, a
                // detail row whose stock rows were all deleted would keep its old quantity.
                ObservableCollection<ShippedQtyClass> myData = new ObservableCollection<ShippedQtyClass>();
                myData.Clear();
                 //更新销售订单中的每种商品以及数量的发货数量
                myReader = new MySqlCommand(

               "SELECT stock_io.goods_id,abs(sum(stock_io.qty)) as total_shipped, stock_io.unit_id,"
               + "goods.enabled_double_units,goods.unit_conversion_rate, goods.small_unit_id,goods.big_unit_id "
               + " FROM stock_io "
               + " inner join sb on sb.sbid = stock_io.voucher_id "
                + " inner join goods on goods.goods_id = stock_io.goods_id "
               + " where sb.soid = " + strOrderID
               + " and (stock_io.voucher_type_id = " + 3.ToString()
               + " or stock_io.voucher_type_id = " + 4.ToString() + ")"
               + " group by stock_io.goods_id,stock_io.unit_id "
               + " order by stock_io.goods_id ", MysqlClass.Connection).ExecuteReader();

                // Each result row is one goods and unit pair shipped against this order;
                // abs(sum(qty)) makes the total positive. For example, stock rows of -4 and -6 for
                // the same pair give 10. Rows are buffered in myData so the reader can be closed
                // before any update runs.
                while (myReader.Read())
                {
                    strGoodsID = myReader["goods_id"].ToString();
                    strReceivedQty = myReader["total_shipped"].ToString();
                    strUnitID = myReader["unit_id"].ToString();
                    ShippedQtyClass objUpdateShip = new ShippedQtyClass();
                    objUpdateShip.GoodsID = strGoodsID;
                    objUpdateShip.UnitID = strUnitID;
                    objUpdateShip.ShippedQty = strReceivedQty;
                    myData.Add(objUpdateShip);
                }
                 // Closed here, before the updates begin. The finally block repeats the same check
                 // in case an exception skips this point.
                 if (myReader != null)
                {
                    if (!myReader.IsClosed)
                    {
                        myReader.Close();
                    }
                    myReader = null;
                }

                if(myData.Count>0)
                {
                    for(i=0;i<myData.Count;i++)
                    {
                        // The update matches goods, unit, order and owner together. A goods item
                        // shipped in two different units therefore writes each unit's total only
                        // to the detail row with that unit_id.
                        if (MysqlClass.ExecuteSQL("update so_detail set shipped_qty=" + myData[i].ShippedQty + " where goods_id=" + myData[i].GoodsID + " and soid=" + strOrderID + " and unit_id=" + myData[i].UnitID + " and owner_id=" + Var.gstrOwnerID) < 0)
                        {
                            return false;
                        }
                       
                    }
                }
                

                //已发货的总数量
                strBillQty = MysqlClass.GetOneFieldValue("SELECT abs(sum(stock_io.qty)) as total_shipped "
                        + " FROM stock_io "
                        + " inner join sb on sb.sbid = stock_io.voucher_id "
                        + " where sb.soid = " + strOrderID
                        + " and (stock_io.voucher_type_id = " + 3.ToString()
               + " or  stock_io.voucher_type_id = " + 4.ToString() + ")");
                // An empty or null total becomes "0", so both the so update and the Decimal.Parse
                // below receive a number.
                if (strBillQty == null || strBillQty.Length <= 0)
                {
                    strBillQty = "0";
                }
                // This total sums qty across all goods and units without conversion. For example,
                // 2 of one unit and 24 of another give 26.
                if (MysqlClass.ExecuteSQL("Update so set " //所发的总量
                       + " total_shiped_qty=" + strBillQty
                       + " where soid=" + strOrderID) < 0)
                {
                    return false;
                }
                
                

                //判断是否根据数量自动改变了发货状态
                if (Decimal.Parse(strBillQty) <= 0)
                {
                    // With nothing shipped, the status is set to 0 and the detail rows are not
                    // read.
                    strStatusID = "" + 0.ToString() + "";
                }
                else
                {
                    // The detail rows are read after the shipped_qty updates above, so each
                    // comparison sees the refreshed value. A row counts as satisfied when its
                    // shipped_qty is at least its order_qty.
                    myReader = new MySqlCommand("SELECT * FROM so_detail "//需发货的总量
                          + " where soid = " + strOrderID + " order by row_id ", MysqlClass.Connection).ExecuteReader();
                    intTotalRow = 0;
                    intTotalRecRow = 0;//满足发货数量的记录总数
                    while (myReader.Read())
                    {
                        intTotalRow++;
                        // strBillQty is reused here for each row's order_qty; the order total it
                        // held earlier has already been written and is not read again.
                        strBillQty = myReader["order_qty"].ToString();
                        strReceivedQty = myReader["shipped_qty"].ToString();
                        if (Decimal.Parse(strReceivedQty) >= Decimal.Parse(strBillQty))
                        {
                            intTotalRecRow++;
                        }
                    }
                    if (myReader != null)
                    {
                        if (!myReader.IsClosed)
                        {
                            myReader.Close();
                        }
                        myReader = null;
                    }
                   
                    // Status 3 requires every row to be satisfied; anything less gives 1. For 3
                    // detail rows with 2 satisfied, 2 >= 3 fails and the status is 1. An order
                    // with no detail rows passes 0 >= 0 and gets 3.
                    if (intTotalRecRow >= intTotalRow)
                    {
                        strStatusID = "" + 3.ToString() + ""; //已发货
                    }
                    else
                    {
                        strStatusID = "" + 1.ToString() + ""; //不完全

                    }

                }
                //更新状态

                if (MysqlClass.ExecuteSQL("update so set "
                        + " status_id=" + strStatusID
                        + " where soid=" + strOrderID) < 0)
                {
                    return false;
                }
                // Set only after the status update, the last write of the method.
                blnResult = true;
                return blnResult;

            }
            catch (Exception err)
            {
                // Any exception, including a Decimal.Parse failure on a non-numeric quantity, is
                // shown and returns false. This method never commits or rolls back, so that choice
                // stays with the caller that began the transaction.
                MessageBox.Show(err.Message);
            }
            finally
            {
                // Closes a reader left open when an exception interrupted either read loop.
                if (myReader != null)
                {
                    if (!myReader.IsClosed)
                    {
                        myReader.Close();
                    }
                    myReader = null;
                }
               
               
            }
            return blnResult;
        }

        /// <summary>
        /// Deletes a sales bill together with its stock_io and money_io rows of voucher types 3 and
        /// 4 for the current owner, then refreshes the linked sales order, all inside one
        /// transaction. The order id is read from the sb row first, because once that row is
        /// deleted it could not be found.
        /// </summary>
        public static bool DeleteSalesBill(string strBillID)
        {
            bool blnResult = false;
            MySqlTransaction transaction = null;
            try
            {
                MysqlClass.CloseCnn();
                transaction = MysqlClass.Connection.BeginTransaction();
                //删除之前先获得对应销售订单的id
                string strOrderID = MysqlClass.GetOneFieldValue("select soid from sb where sbid=" + strBillID);
               

                //删除单据
                if (MysqlClass.ExecuteSQL("delete from sb where sbid=" + strBillID) < 0)
                {
                    return false;
                }

                //删除出入库
                if (MysqlClass.ExecuteSQL("delete from stock_io where voucher_id=" + strBillID + " and (voucher_type_id=" + 3.ToString() + " or voucher_type_id=" + 4.ToString() + ") and owner_id=" + Var.gstrOwnerID) < 0)
                {
                    return false;
                }

                //删除财务流水
                if (MysqlClass.ExecuteSQL("delete from money_io  where voucher_id=" + strBillID + " and (voucher_type_id=" + 3.ToString() + " or voucher_type_id=" + 4.ToString() + ") and owner_id=" + Var.gstrOwnerID) < 0)
                {
                    return false;
                }
               
                //更新状态未发货数量
                if ((strOrderID != null && strOrderID.Length>0)&&(!UpdateSalesShippedQty(transaction, strOrderID)))
                {
                    // The recount runs after the bill's stock rows are gone, so their quantities
                    // no longer count as shipped. A false result from it rolls back the whole
                    // deletion. An empty order id skips the recount.
                    return false;
                }
              
                // Reached only when the recount succeeded or was skipped.
                blnResult = true;

            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
            finally
            {
                if (blnResult)
                {
                    transaction.Commit();
                }
                else
                {
                    transaction.Rollback();
                }
                MysqlClass.CloseCnn();
            }
            return blnResult;
        }

        /// <summary>
        /// Deletes a sales order's detail rows, then its money_io rows of voucher type 23 for the
        /// current owner, and finally the so header. Every step accepts zero affected rows, so an
        /// id that matches nothing still commits and returns true.
        /// </summary>
        public static bool DeleteSalesOrder(string strOrderID)
        {
            bool blnResult = false;
            MySqlTransaction transaction = null;
            try
            {
                MysqlClass.CloseCnn();
                transaction = MysqlClass.Connection.BeginTransaction();

                //删除子表
                if (MysqlClass.ExecuteSQL("delete from so_detail where soid=" + strOrderID) < 0)
                {
                    return false;
                }

                //删除多余的费用
               
                if (MysqlClass.ExecuteSQL("delete from money_io where voucher_id=" + strOrderID + " and voucher_type_id=" + 23.ToString() + " and owner_id=" + Var.gstrOwnerID) < 0)
                {
                    return false;
                }

                 //删除主表
                if (MysqlClass.ExecuteSQL("delete from so where soid=" + strOrderID) < 0)
                {
                    return false;
                }
                blnResult = true;

            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
            finally
            {
                if (blnResult)
                {
                    transaction.Commit();
                }
                else
                {
                    transaction.Rollback();
                }
                MysqlClass.CloseCnn();
            }
            return blnResult;
        }

        /// <summary>
        /// Removes sq_detail rows before the sq header, in one transaction. Neither step needs a
        /// matching row, so an unknown id still returns true.
        /// </summary>
        public static bool DeleteSQ(string strID)
        {
            bool blnResult = false;
            MySqlTransaction transaction = null;
            try
            {
                MysqlClass.CloseCnn();
                transaction = MysqlClass.Connection.BeginTransaction();

                //删除子表
                if (MysqlClass.ExecuteSQL("delete from sq_detail where sqid=" + strID) < 0)
                {
                    return false;
                }
                 //删除主表
                if (MysqlClass.ExecuteSQL("delete from sq where sqid=" + strID) < 0)
                {
                    return false;
                }
                blnResult = true;

            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
            finally
            {
                if (blnResult)
                {
                    transaction.Commit();
                }
                else
                {
                    transaction.Rollback();
                }
                MysqlClass.CloseCnn();
            }
            return blnResult;
        }

        /// <summary>
        /// Removes the partner's addresses and then its customer_supplier row. Both steps accept
        /// zero affected rows. DeleteCustomer works on the same two tables.
        /// </summary>
        public static bool DeleteSupplier(string strSupplierID)
        {
            bool blnResult = false;
            MySqlTransaction transaction = null;
            try
            {
                MysqlClass.CloseCnn();
                transaction = MysqlClass.Connection.BeginTransaction();
                //收货地址
                 if (MysqlClass.ExecuteSQL("delete from customer_supplier_addr where customer_supplier_id=" + strSupplierID) < 0)
                {
                    return false;
                }
               
               
                if (MysqlClass.ExecuteSQL("delete from customer_supplier where row_id=" + strSupplierID) < 0)
                {
                    return false;
                }
                blnResult = true;

            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
            finally
            {
                if (blnResult)
                {
                    transaction.Commit();
                }
                else
                {
                    transaction.Rollback();
                }
                MysqlClass.CloseCnn();
            }
            return blnResult;
        }

        /// <summary>
        /// Follows the same steps as DeleteSupplier, with a customer_exclusive_price delete between
        /// the address and partner deletes. All three steps accept zero affected rows.
        /// </summary>
        public static bool DeleteCustomer(string strCustomerID)
        {
            bool blnResult = false;
            MySqlTransaction transaction = null;
            try
            {
                MysqlClass.CloseCnn();
                transaction = MysqlClass.Connection.BeginTransaction();
                //收货地址
                
                if (MysqlClass.ExecuteSQL("delete from customer_supplier_addr where customer_supplier_id=" + strCustomerID) < 0)
                {
                    return false;
                }
                //个性化价格
                
                if (MysqlClass.ExecuteSQL("delete from customer_exclusive_price where customer_id=" + strCustomerID) < 0)
                {
                    return false;
                }

                if (MysqlClass.ExecuteSQL("delete from customer_supplier where row_id=" + strCustomerID) < 0)
                {
                    return false;
                }
                blnResult = true;

            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
            finally
            {
                if (blnResult)
                {
                    transaction.Commit();
                }
                else
                {
                    transaction.Rollback();
                }
                MysqlClass.CloseCnn();
            }
            return blnResult;
        }

        /// <summary>
        /// Deletes a pi row and its stock_io and money_io rows of voucher types 12 and 13 for the
        /// current owner. When strPOID is supplied, PurchaseClass.UpdateRecQty runs last, and its
        /// result alone decides commit or rollback.
        /// </summary>
        public static bool DeletePI(string strPIID,string strPOID=null)
        {
            bool blnResult = false;
            MySqlTransaction transaction = null;
            try
            {
                MysqlClass.CloseCnn();
                transaction = MysqlClass.Connection.BeginTransaction();

               

                 //删除主表
                if (MysqlClass.ExecuteSQL("delete from pi where piid=" + strPIID) < 0)
                {
                    return false;
                }

                //删除出入库
                if (MysqlClass.ExecuteSQL("delete from stock_io where voucher_id=" + strPIID + " and (voucher_type_id=" + 12.ToString() + " or  voucher_type_id=" + 13.ToString() + ") and owner_id=" + Var.gstrOwnerID) < 0)
                {
                    return false;
                }

                 //删除财务流水
                if (MysqlClass.ExecuteSQL("delete from money_io where voucher_id=" + strPIID + " and (voucher_type_id=" + 12.ToString() + " or  voucher_type_id=" + 13.ToString() + ") and owner_id=" + Var.gstrOwnerID) < 0)
                {
                    return false;
                }

                //更新已收货数量
                if (strPOID != null && strPOID.Length>0)
                {
                    // UpdateRecQty receives the same transaction and runs after the stock rows are
                    // removed. If it returns false, all three deletes above are rolled back.
                    blnResult = PurchaseClass.UpdateRecQty(transaction, strPOID);
                }
                else
                {
                    // Without a PO id there is nothing to recount, so success follows directly
                    // from the three deletes.
                    blnResult = true;
                }

            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
            finally
            {
                if (blnResult)
                {
                    transaction.Commit();
                }
                else
                {
                    transaction.Rollback();
                }
                MysqlClass.CloseCnn();
            }
            return blnResult;
        }

        /// <summary>
        /// Deletes one goods_transfer row and the stock_io rows of voucher type 30 that share its
        /// id, limited to the current owner. Both steps accept zero affected rows.
        /// </summary>
        public static bool DeleteGoodsTransfer(string strID)
        {
            bool blnResult = false;
            MySqlTransaction transaction = null;
            try
            {
                MysqlClass.CloseCnn();
                transaction = MysqlClass.Connection.BeginTransaction();


                //删除子表
                if (MysqlClass.ExecuteSQL("delete from goods_transfer where row_id=" + strID) < 0)
                {
                    return false;
                }
                //删除出入库调库

                if (MysqlClass.ExecuteSQL("delete from stock_io where voucher_id=" + strID + " and voucher_type_id=" + 30.ToString() + " and owner_id=" + Var.gstrOwnerID) < 0)
                {
                    return false;
                }

               

                blnResult = true;

            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
            finally
            {
                if (blnResult)
                {
                    transaction.Commit();
                }
                else
                {
                    transaction.Rollback();
                }
                MysqlClass.CloseCnn();
            }
            return blnResult;
        }

        /// <summary>
        /// Same shape as DeleteGoodsTransfer, applied to stock_count and stock_io rows of voucher
        /// type 31.
        /// </summary>
        public static bool DeleteStockCount(string strID)
        {
            bool blnResult = false;
            MySqlTransaction transaction = null;
            try
            {
                MysqlClass.CloseCnn();
                transaction = MysqlClass.Connection.BeginTransaction();


               
                //删除盘点调整

                if (MysqlClass.ExecuteSQL("delete from stock_count where row_id=" + strID) < 0)
                {
                    return false;
                }

                if (MysqlClass.ExecuteSQL("delete from stock_io where voucher_id=" + strID + " and voucher_type_id=" + 31.ToString() + " and owner_id=" + Var.gstrOwnerID) < 0)
                {
                    return false;
                }



                blnResult = true;

            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
            finally
            {
                if (blnResult)
                {
                    transaction.Commit();
                }
                else
                {
                    transaction.Rollback();
                }
                MysqlClass.CloseCnn();
            }
            return blnResult;
        }

        /// <summary>
        /// Same shape as DeleteGoodsTransfer, applied to internal_stockin and stock_io rows of
        /// voucher type 14.
        /// </summary>
        public static bool DeleteInternalStockIn(string strID)
        {
            bool blnResult = false;
            MySqlTransaction transaction = null;
            try
            {
                MysqlClass.CloseCnn();
                transaction = MysqlClass.Connection.BeginTransaction();


                //删除子表
                if (MysqlClass.ExecuteSQL("delete from internal_stockin where row_id=" + strID) < 0)
                {
                    return false;
                }
                

                if (MysqlClass.ExecuteSQL("delete from stock_io where voucher_id=" + strID + " and voucher_type_id=" + 14.ToString() + " and owner_id=" + Var.gstrOwnerID) < 0)
                {
                    return false;
                }

             

                blnResult = true;

            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
            finally
            {
                if (blnResult)
                {
                    transaction.Commit();
                }
                else
                {
                    transaction.Rollback();
                }
                MysqlClass.CloseCnn();
            }
            return blnResult;
        }

        /// <summary>
        /// Same shape as DeleteGoodsTransfer, applied to internal_stockout and stock_io rows of
        /// voucher type 15.
        /// </summary>
        public static bool DeleteInternalStockOut(string strID)
        {
            bool blnResult = false;
            MySqlTransaction transaction = null;
            try
            {
                MysqlClass.CloseCnn();
                transaction = MysqlClass.Connection.BeginTransaction();


                //删除子表
                if (MysqlClass.ExecuteSQL("delete from internal_stockout where row_id=" + strID) < 0)
                {
                    return false;
                }


                if (MysqlClass.ExecuteSQL("delete from stock_io where voucher_id=" + strID + " and voucher_type_id=" + 15.ToString() + " and owner_id=" + Var.gstrOwnerID) < 0)
                {
                    return false;
                }



                blnResult = true;

            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
            finally
            {
                if (blnResult)
                {
                    transaction.Commit();
                }
                else
                {
                    transaction.Rollback();
                }
                MysqlClass.CloseCnn();
            }
            return blnResult;
        }

        /// <summary>
        /// Deletes the purchase order's po_detail rows, then its money_io rows of voucher type 22
        /// for the current owner, then the po header. When intIsFromSO is nonzero,
        /// PurchaseAdviserClass.UpdatePurchaedQtyForSO(colGoodsChose) runs between the detail and
        /// money deletes. colGoodsChose is read only in that branch.
        /// </summary>
        public static bool DeletePO(string strOrderID,int intIsFromSO=0,ObservableCollection<GoodsChoseClass> colGoodsChose=null)
        {
            bool blnResult = false;
            MySqlTransaction transaction = null;
            try
            {
                MysqlClass.CloseCnn();
                transaction = MysqlClass.Connection.BeginTransaction();
                //删除子表
                if (MysqlClass.ExecuteSQL("delete from po_detail where poid=" + strOrderID) < 0)
                {
                    return false;
                }


                if (intIsFromSO != 0) //销售补货
                {
                    //更新已经补货数量
                    if (PurchaseAdviserClass.UpdatePurchaedQtyForSO(colGoodsChose) < 0)
                    {
                        // A negative result from UpdatePurchaedQtyForSO is treated as failure, the
                        // same way as a negative ExecuteSQL result, and rolls everything back.
                        return false;
                    }
                    
                }


                //删除多余的费用

                if (MysqlClass.ExecuteSQL("delete from money_io where voucher_id=" + strOrderID + " and voucher_type_id=" + 22.ToString() + " and owner_id=" + Var.gstrOwnerID) < 0)
                {
                    return false;
                }

                //删除主表
                if (MysqlClass.ExecuteSQL("delete from po where poid=" + strOrderID) < 0)
                {
                    return false;
                }
                blnResult = true;

            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
            finally
            {
                if (blnResult)
                {
                    transaction.Commit();
                }
                else
                {
                    transaction.Rollback();
                }
                MysqlClass.CloseCnn();
            }
            return blnResult;
        }

        /// <summary>
        /// Removes the money_io rows of voucher type 20 before the receipt row itself. Both deletes
        /// are limited to the current owner and accept zero affected rows.
        /// </summary>
        public static bool DeleteReceipt(string strID)
        {
            bool blnResult = false;
            MySqlTransaction transaction = null;
            try
            {

                MysqlClass.CloseCnn();
                transaction = MysqlClass.Connection.BeginTransaction();

                //删除多余的费用

                if (MysqlClass.ExecuteSQL("delete from money_io where voucher_id=" + strID + " and voucher_type_id=" + 20.ToString() + " and owner_id=" + Var.gstrOwnerID) < 0)
                {
                    return false;
                }

                if (MysqlClass.ExecuteSQL("delete from receipt where receipt_id=" + strID + " and owner_id="+Var.gstrOwnerID) < 0)
                {
                    return false;
                }

                blnResult = true;

            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
            finally
            {
                if (blnResult)
                {
                    transaction.Commit();
                }
                else
                {
                    transaction.Rollback();
                }
                MysqlClass.CloseCnn();
            }
            return blnResult;
        }

        /// <summary>
        /// Removes the money_io rows of voucher type 21 before the payment_bill row. Both deletes
        /// are limited to the current owner and accept zero affected rows.
        /// </summary>
        public static bool DeletePaymentBill(string strID)
        {
            bool blnResult = false;
            MySqlTransaction transaction = null;
            try
            {

                MysqlClass.CloseCnn();
                transaction = MysqlClass.Connection.BeginTransaction();

                //删除多余的费用

                if (MysqlClass.ExecuteSQL("delete from money_io where voucher_id=" + strID + " and voucher_type_id=" + 21.ToString() + " and owner_id=" + Var.gstrOwnerID) < 0)
                {
                    return false;
                }

                // The tab inside the SQL text is whitespace to MySQL, so the condition reads as
                // payment_id = id.
                if (MysqlClass.ExecuteSQL("delete from payment_bill where payment_id\t=" + strID + " and owner_id=" + Var.gstrOwnerID) < 0)
                {
                    return false;
                }           
                              

                blnResult = true;

            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
            finally
            {
                if (blnResult)
                {
                    transaction.Commit();
                }
                else
                {
                    transaction.Rollback();
                }
                MysqlClass.CloseCnn();
            }
            return blnResult;
        }

        /// <summary>
        /// Removes the money_io rows of voucher type 24 before the expense row. Both deletes are
        /// limited to the current owner and accept zero affected rows.
        /// </summary>
        public static bool DeleteExpense(string strID)
        {
            bool blnResult = false;
            MySqlTransaction transaction = null;
            try
            {

                MysqlClass.CloseCnn();
                transaction = MysqlClass.Connection.BeginTransaction();

                //删除多余的费用

                if (MysqlClass.ExecuteSQL("delete from money_io where voucher_id=" + strID + " and voucher_type_id=" + 24.ToString() + " and owner_id=" + Var.gstrOwnerID) < 0)
                {
                    return false;
                }

                if (MysqlClass.ExecuteSQL("delete from expense where expense_id\t=" + strID + " and owner_id=" + Var.gstrOwnerID) < 0)
                {
                    return false;
                }

                blnResult = true;

            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
            finally
            {
                if (blnResult)
                {
                    transaction.Commit();
                }
                else
                {
                    transaction.Rollback();
                }
                MysqlClass.CloseCnn();
            }
            return blnResult;
        }

        /// <summary>
        /// Removes the money_io rows of voucher type 25 before the income row. Both deletes are
        /// limited to the current owner and accept zero affected rows.
        /// </summary>
        public static bool DeleteIncome(string strID)
        {
            bool blnResult = false;
            MySqlTransaction transaction = null;
            try
            {

                MysqlClass.CloseCnn();
                transaction = MysqlClass.Connection.BeginTransaction();

                //删除多余的费用

                if (MysqlClass.ExecuteSQL("delete from money_io where voucher_id=" + strID + " and voucher_type_id=" + 25.ToString() + " and owner_id=" + Var.gstrOwnerID) < 0)
                {
                    return false;
                }

                if (MysqlClass.ExecuteSQL("delete from income where income_id\t=" + strID + " and owner_id=" + Var.gstrOwnerID) < 0)
                {
                    return false;
                }

                blnResult = true;

            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
            finally
            {
                if (blnResult)
                {
                    transaction.Commit();
                }
                else
                {
                    transaction.Rollback();
                }
                MysqlClass.CloseCnn();
            }
            return blnResult;
        }

        /// <summary>
        /// Runs a single delete without a transaction, calling CloseCnn before it and again in
        /// finally. Zero affected rows still returns true.
        /// </summary>
        public static bool DeleteUser(string strUserID)
        {
            bool blnResult = false;
            try
            {
                MysqlClass.CloseCnn();
                //删除user
                if (MysqlClass.ExecuteSQL("delete from user where user_id=" + strUserID) <0)
                {
                    return false;
                }
                blnResult = true;
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
            finally
            {
                MysqlClass.CloseCnn();
            }
            return blnResult;
        }

        /// <summary>
        /// Unlike the document deletes, this one requires at least one removed row. An unknown
        /// warehouse id gives 0, which rolls back and returns false. No other table is touched.
        /// </summary>
        public static bool DeleteWarehouse(string strWarehouseID)
        {
            bool blnResult = false;
            MySqlTransaction transaction = null;
            try
            {
                MysqlClass.CloseCnn();
                transaction = MysqlClass.Connection.BeginTransaction();
                //主表
                if (MysqlClass.ExecuteSQL("delete from  warehouse where warehouse_id=" + strWarehouseID)<=0)
                {
                    return false;
                }
                blnResult = true;
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
            finally
            {
                if (blnResult)
                {
                    transaction.Commit();
                }
                else
                {
                    transaction.Rollback();
                }
                MysqlClass.CloseCnn();
            }
            return blnResult;
        }

        /// <summary>
        /// Requires at least one settlement_account row to be removed; a result of 0 rolls back and
        /// returns false.
        /// </summary>
        public static bool DeleteSA(string strID)
        {
            bool blnResult = false;
            MySqlTransaction transaction = null;
            try
            {
                MysqlClass.CloseCnn();
                transaction = MysqlClass.Connection.BeginTransaction();
                //删除结算账户
                if (MysqlClass.ExecuteSQL("delete from  settlement_account where account_id=" + strID) <= 0)
                {
                    return false;
                }
                blnResult = true;
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
            finally
            {
                if (blnResult)
                {
                    transaction.Commit();
                }
                else
                {
                    transaction.Rollback();
                }
                MysqlClass.CloseCnn();
            }
            return blnResult;
        }

       

        /// <summary>
        /// Requires at least one expense_category row to be removed; a result of 0 rolls back and
        /// returns false.
        /// </summary>
        public static bool DeleteExpenseCategory(string strID)
        {
            bool blnResult = false;
            MySqlTransaction transaction = null;
            try
            {
                MysqlClass.CloseCnn();
                transaction = MysqlClass.Connection.BeginTransaction();
                //删除
                if (MysqlClass.ExecuteSQL("delete from  expense_category where category_id=" + strID) <= 0)
                {
                    return false;
                }
                blnResult = true;
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
            finally
            {
                if (blnResult)
                {
                    transaction.Commit();
                }
                else
                {
                    transaction.Rollback();
                }
                MysqlClass.CloseCnn();
            }
            return blnResult;
        }

        /// <summary>
        /// Requires at least one income_category row to be removed; a result of 0 rolls back and
        /// returns false.
        /// </summary>
        public static bool DeleteIncomeCategory(string strID)
        {
            bool blnResult = false;
            MySqlTransaction transaction = null;
            try
            {
                MysqlClass.CloseCnn();
                transaction = MysqlClass.Connection.BeginTransaction();
                //删除
                if (MysqlClass.ExecuteSQL("delete from  income_category where category_id=" + strID) <= 0)
                {
                    return false;
                }
                blnResult = true;
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
            finally
            {
                if (blnResult)
                {
                    transaction.Commit();
                }
                else
                {
                    transaction.Rollback();
                }
                MysqlClass.CloseCnn();
            }
            return blnResult;
        }

       
    }
}
