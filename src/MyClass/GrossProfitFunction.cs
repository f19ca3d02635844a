/*
 * Builds the gross-profit report as one flat list. LoadDataFromDB reads every valid sales-bill
 * header for the current owner, optionally narrowed by extra SQL. After each header it calls
 * AddSalesBillDetail to append that bill's line rows straight beneath it. A second pass over the
 * finished list fills unit cost, cost amount, gross profit and rate on line rows only. Both
 * methods share the static mcolGrossProfit, which LoadDataFromDB clears first and returns itself.
 * Errors in either method are shown in a message box rather than thrown.
 */
using MySql.Data.MySqlClient;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Data;

namespace seltalor.MyClass
{
    class GrossProfitFunction
    {
        /// <summary>
        /// Header rows and line rows sit together here in insertion order. The same instance is
        /// returned by every load, so a caller holding an earlier result sees it cleared and
        /// refilled.
        /// </summary>
        private static System.Collections.ObjectModel.ObservableCollection<GrossProfitClass> mcolGrossProfit = new System.Collections.ObjectModel.ObservableCollection<GrossProfitClass>();

        /// <summary>
        /// 步骤如下：
        /// 1.插入销售功能，关联取出单据列表，单价，成本单价，成本总金额，毛利，毛利率；
        /// 2.按照单据列表，每个单据ID，查询货品列表，产品类型，货品明细数量，成本单价，销售单价，成本总价，销售总价，毛利，毛利率，插入一行数据；
        /// 3.统计。
        /// </summary>
        /// <returns></returns>
        public static ObservableCollection<GrossProfitClass> LoadDataFromDB(string strWhere)
        {
            int i;
            int intCounter = 0;
            string strSQL, strVoucherDate;
            MySqlDataReader myreader = null;
            DataTable dt = null;
            decimal decUnitCost, decCostAmount, decSalesAmount;
            decCostAmount = 0;
            try
            {
                intCounter = 0;
                MysqlClass.CloseCnn();
                // Clearing here stops rows from a previous load from mixing in. AddSalesBillDetail
                // only appends to this list and never clears it.
                mcolGrossProfit.Clear();
                //获取单据基本信息列表
                strSQL = "select distinct sb.*,DATE_FORMAT(sb.voucher_date,'%Y-%m-%d') as voucher_date_new," +
                    "customer_supplier.cs_name as customer_name, sales.fullname as sales_name, prepare_person.fullname as created_by_name, " +
                    "FORMAT(sb.total_qty," + Var.gSysParas.QtyDecimalPlaces + ") as total_qty_new, " +
                    " FORMAT(sb.total_amount," + Var.gSysParas.AmountDecimalPlaces + ") as total_amount_new, " +
                    " FORMAT(sb.total_amount_after_discount," + Var.gSysParas.AmountDecimalPlaces + ") as total_amount_after_discount_new " +
                    " from sb " +
                    " left join customer_supplier on customer_supplier.row_id=sb.customer_id " +
                    " left join user as sales on sales.user_id=sb.sales_id " +
                    " left join user as prepare_person on prepare_person.user_id=sb.created_by " +
                    " left join so on so.soid=sb.soid " +
                    " where sb.owner_id=" + Var.gstrOwnerID + " and sb.is_valid=1 ";
                // strWhere is appended after "is_valid=1 " with nothing in between, so it must
                // bring its own connector, such as " and ...". An empty string leaves only the
                // owner and validity filter. A null makes .Length throw and ends in the message
                // box.
                if (strWhere.Length > 0)
                {
                    strSQL = strSQL + strWhere;
                }
                dt = MysqlClass.GetDataTable(strSQL);
                for (i = 0; i < dt.Rows.Count; i++)
                {
                    // SN numbers header rows only (1, 2, 3 ...); line rows keep a null SN.
                    intCounter = intCounter + 1;
                    GrossProfitClass tempCollection = new GrossProfitClass();
                    tempCollection.SN = intCounter.ToString();
                    tempCollection.IsVoucherInfo = true;
                    tempCollection.VoucherID = dt.Rows[i]["sbid"].ToString();
                    tempCollection.VoucherDate = dt.Rows[i]["voucher_date_new"].ToString();
                    tempCollection.VoucherNo = dt.Rows[i]["voucher_no"].ToString();
                    tempCollection.Customer = dt.Rows[i]["customer_name"].ToString();
                    tempCollection.Sales = dt.Rows[i]["sales_name"].ToString();
                    tempCollection.CreatedBy = dt.Rows[i]["created_by_name"].ToString();
                    tempCollection.Qty = dt.Rows[i]["total_qty_new"].ToString();
                    // The header shows the discounted total, already formatted by SQL FORMAT, so
                    // it can contain separators. It is never parsed, because the second pass skips
                    // header rows.
                    tempCollection.Amount = dt.Rows[i]["total_amount_after_discount_new"].ToString();
                    mcolGrossProfit.Add(tempCollection);
                    // Called right after adding the header, so this bill's lines land directly
                    // beneath it in the list.
                    AddSalesBillDetail(tempCollection.VoucherID, tempCollection.VoucherDate);
                }
                strVoucherDate = null;
                // Runs only after all bills and lines are in the list; it walks every entry but
                // changes line rows only.
                for (i = 0; i < mcolGrossProfit.Count; i++)
                {
                    if (!mcolGrossProfit[i].IsVoucherInfo)
                    {
                        string str = mcolGrossProfit[i].VoucherID;
                        strVoucherDate = mcolGrossProfit[i].VoucherDate2;
                        // Unit cost comes from GoodsClass.GetUnitCost, given the bill ID, the
                        // bill's formatted date (carried in VoucherDate2) and the goods ID.
                        decUnitCost = GoodsClass.GetUnitCost(str, strVoucherDate, mcolGrossProfit[i].GoodsID, true);
                        mcolGrossProfit[i].UnitCost = decUnitCost.ToString();
                        // Qty carries a leading minus on voucher type 4 lines, so cost and profit
                        // follow that sign. Example: unit cost 2.5 and qty "-4" give a cost amount
                        // of -10.
                        decimal decQty = decimal.Parse(mcolGrossProfit[i].Qty);
                        decCostAmount = decUnitCost * decQty;
                        mcolGrossProfit[i].CostAmount = Math.Round(decCostAmount, Var.gSysParas.AmountDecimalPlaces).ToString();
                        decSalesAmount = decimal.Parse(mcolGrossProfit[i].Amount);
                        // Profit is the line amount minus the unrounded cost, rounded to the
                        // configured amount places. Example: amount 30, qty 4, unit cost 2.5 give
                        // cost 10 and profit 20.
                        mcolGrossProfit[i].GrossProfit = Math.Round((decSalesAmount - decCostAmount), Var.gSysParas.AmountDecimalPlaces).ToString();
                        // A zero amount would divide by zero, so the rate is set to fixed text
                        // instead.
                        if (decSalesAmount == 0)
                        {
                            mcolGrossProfit[i].GrossProfitRate = "0.00%";
                        }
                        else
                        {
                            // Continuing the example: (30 - 10) / 30 * 100 = 66.666..., which
                            // rounds to 2 places and reads "66.67%".
                            mcolGrossProfit[i].GrossProfitRate = (Math.Round(((decSalesAmount - decCostAmount) / decSalesAmount) * 100, 2)).ToString() + "%";
                        }
                    }
                }
            }
            catch (Exception myerror)
            {
                // The error is only shown. The method still returns the list with whatever rows
                // were added before the failure.
                MessageBox.Show(myerror.Message);
            }
            finally
            {
                if (myreader != null)
                {
                    if (!myreader.IsClosed)
                    {
                        myreader.Close();
                    }
                    myreader = null;
                }
                MysqlClass.CloseCnn();
            }
            return mcolGrossProfit;
        }

        /// <summary>
        /// Appends the stock_io lines of one bill to mcolGrossProfit, so it relies on
        /// LoadDataFromDB having cleared the list and added the header first. It returns true once
        /// all rows are read, or false after showing an error; the caller ignores this value.
        /// </summary>
        private static bool AddSalesBillDetail(string strVoucherID, string strVoucherDate)
        {
            MySqlDataReader myreader = null;
            bool blnRtn = false;
            try
            {
                // Takes only valid rows of voucher types 3 and 4 for the current owner, ordered by
                // row_id so lines keep their entry order. The goods record must exist because of
                // the inner join. Unit, brand and category may be missing, and then read as empty
                // text.
                string strSQL = @"select goods.*, unit.unit_name,brand.brand_name, goods_category.category_name, 
abs(stock_io.qty) qty_abs,stock_io.price_after_discount, stock_io.amount,stock_io.voucher_type_id 
 from stock_io inner join goods on goods.goods_id=stock_io.goods_id 
 left join unit on unit.unit_id=stock_io.unit_id 
 left join brand on brand.brand_id =goods.brand_id  
 left join goods_category on goods_category.category_id=goods.category_id 
 where stock_io.voucher_id=" + strVoucherID +
    " and stock_io.owner_id=" + Var.gstrOwnerID +
    " and (stock_io.voucher_type_id=" + 3.ToString() +
    " or stock_io.voucher_type_id=" + 4.ToString() +
    @") and stock_io.is_valid=1 " +
    " order by stock_io.row_id asc";
                myreader = new MySqlCommand(strSQL, MysqlClass.Connection).ExecuteReader();
                while (myreader.Read())
                {
                    GrossProfitClass tempCollection = new GrossProfitClass();
                    tempCollection.IsVoucherInfo = false;
                    tempCollection.VoucherID = strVoucherID;
                    // The date is stored in VoucherDate2, not VoucherDate. VoucherDate stays empty
                    // on line rows, yet the cost lookup still has a date.
                    tempCollection.VoucherDate2 = strVoucherDate;
                    tempCollection.Category = myreader["category_name"].ToString();
                    tempCollection.GoodsID = myreader["goods_id"].ToString();
                    tempCollection.GoodsCode = myreader["goods_code"].ToString();
                    tempCollection.BrandName = myreader["brand_name"].ToString();
                    tempCollection.GoodsName = myreader["goods_name"].ToString();
                    tempCollection.Model = myreader["model"].ToString();
                    tempCollection.Spec = myreader["spec"].ToString();
                    tempCollection.UnitName = myreader["unit_name"].ToString();
                    // qty_abs drops the stored sign, so the sign shown depends only on the voucher
                    // type check below. Example: -3.456 at 2 quantity places becomes "3.46", then
                    // "-3.46" for type 4.
                    tempCollection.Qty = Math.Round(decimal.Parse(myreader["qty_abs"].ToString()), Var.gSysParas.QtyDecimalPlaces).ToString();
                    if (int.Parse(myreader["voucher_type_id"].ToString()) == 4)
                    {
                        tempCollection.Qty = "-" + tempCollection.Qty;
                    }
                    tempCollection.VoucherTypeID = myreader["voucher_type_id"].ToString();
                    tempCollection.UnitPrice = Math.Round(decimal.Parse(myreader["price_after_discount"].ToString()), Var.gSysParas.PriceDecimalPlaces).ToString();
                    // Amount keeps its stored sign; only Qty gets the minus prefix.
                    tempCollection.Amount = Math.Round(decimal.Parse(myreader["amount"].ToString()), Var.gSysParas.AmountDecimalPlaces).ToString();
                    mcolGrossProfit.Add(tempCollection);
                }

                // Closes the reader on the normal path. The finally block repeats the check for
                // the exception path.
                if (myreader != null)
                {
                    if (!myreader.IsClosed)
                    {
                        myreader.Close();
                    }
                    myreader = null;
                }

                blnRtn = true;
            }
            catch (Exception myerror)
            {
                MessageBox.Show(myerror.Message);
            }
            finally
            {
                if (myreader != null)
                {
                    if (!myreader.IsClosed)
                    {
                        myreader.Close();
                    }
                    myreader = null;
                }
            }
            return blnRtn;
        }

    }//end of class
}
