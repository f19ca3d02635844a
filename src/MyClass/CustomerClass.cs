/*
 * Customer lookups, balances, address text and sale prices, each read through the shared
 * connection in MysqlClass. Each method except FormatID catches its own exceptions, shows the
 * message in a MessageBox and returns its default value (an empty string, null, false or -1), so
 * callers cannot tell an error from a genuine empty result. Methods that open a MySqlDataReader
 * close it before running another command, because MySQL Connector/NET allows only one open reader
 * per connection. Customer and address IDs pass through FormatID before being concatenated into
 * SQL, while names go through PblFunction.SngQuote.
 */
using System;
using MySql.Data.MySqlClient;
using seltalor;
using System.Windows;
using System.Windows.Controls;
using seltalor.MyClass;


namespace seltalor.MyClass
{
    class CustomerClass
    {
        public string customer_id { get; set; }
        public string customer_name { get; set; }

        /// <summary>
        /// Joins every address row of one customer or supplier into one display string, in
        /// address_id order. Rows are separated by ";\n". Each row is the contact, then the mobile,
        /// then the text from PblFunction.ReadTextFromLanguage for "10615" followed by the tel,
        /// then the address. The address goes on a new line when blnNewLineForAddr is true and
        /// after a space otherwise. Empty fields are left out along with their separator. No rows,
        /// or any error, gives "".
        /// </summary>
        public static string GetAllAddress(string strCustomerID, bool blnNewLineForAddr = true)
        {
            string strRet = "";
            MySqlDataReader reader = null;

            try
            {
                MySqlCommand command = new MySqlCommand("select * from customer_supplier_addr where customer_supplier_id=@customer_supplier_id order by address_id", MysqlClass.Connection);
                command.Parameters.AddWithValue("@customer_supplier_id", strCustomerID);
                reader = command.ExecuteReader();

                while (reader.Read())
                {
                    // The separator goes in only after the first row, so the string never starts
                    // with ";\n". For two rows it looks like "A 139...;\nB 021...".
                    if (strRet.Length > 0)
                    {
                        strRet += ";\n";
                    }

                    strRet += reader["contact"].ToString();

                    if (reader["mobile"].ToString().Length > 0)
                    {
                        strRet = strRet + " " + reader["mobile"].ToString();
                    }

                    if (reader["tel"].ToString().Length > 0)
                    {
                        // The label has no space between it and the tel value, so it is written
                        // directly in front of the number.
                        strRet = strRet + " " + PblFunction.ReadTextFromLanguage("10615") + reader["tel"].ToString();
                    }

                    if (reader["address"].ToString().Length > 0)
                    {
                        if (blnNewLineForAddr)
                        {
                            strRet += "\n";
                        }
                        else
                        {
                            strRet += " ";
                        }

                        strRet += reader["address"].ToString();
                    }
                }
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // The reader is closed here so that the next command on the shared connection can
                // open its own reader.
                if (reader != null)
                {
                    if (reader.IsClosed == false)
                    {
                        reader.Close();
                    }

                    reader = null;
                }
            }

            return strRet;
        }
        /// <summary>
        /// Opening balance for a statement: the customer's initial_due plus the sum of due_added
        /// over valid money_io rows dated strictly before the statement start date. On any error it
        /// returns "" rather than "0".
        /// </summary>
        public static string GetStatementInitialBalance(string strCustomerID, string strSatementDateFrom)
        {
            string strSql;
            string strValue = "";
            string strRet = "";

            try
            {
                //客户期初余额
                strSql = "select initial_due from customer_supplier where row_id=" + FormatID(strCustomerID);
                strValue = MysqlClass.GetOneFieldValue(strSql);

                // A missing or empty initial_due counts as zero, so a customer with no opening
                // value still gets a balance.
                if (strValue == null || strValue.Length <= 0)
                {
                    strValue = "0";
                }

                //单据余额
                strSql = "select sum(due_added) as total from money_io where is_valid=1 and customer_supplier_id=" + FormatID(strCustomerID);
                // The comparison is strictly less than, so documents dated on the start date
                // itself fall inside the statement period and not in the opening balance.
                strSql = strSql + " and voucher_date<" + PblFunction.SngQuote(strSatementDateFrom);
                string strTranValue = MysqlClass.GetOneFieldValue(strSql);

                if (strTranValue == null || strTranValue.Length <= 0)
                {
                    strTranValue = "0";
                }

                // The sum is rounded to the configured amount decimals. For example, initial_due
                // 100 and transactions -30.456 with 2 decimal places give 69.544, which rounds to
                // "69.54".
                strRet = System.Math.Round(decimal.Parse(strValue) + decimal.Parse(strTranValue), Var.gSysParas.AmountDecimalPlaces).ToString();
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return strRet;
        }
        /// <summary>
        /// Total due for a customer: initial_due plus the sum of due_added over valid money_io
        /// rows, optionally limited to a date range. Both bounds are inclusive. Passing null for a
        /// bound leaves that side open, so calling the method with only the ID covers every
        /// transaction.
        /// </summary>
        public static string GetTotalDue(string strCustomerID, string strBeginDate = null, string strEndDate = null)
        {
            string strSql;
            string strValue = "0";
            string strRet = "";

            try
            {
                // MysqlClass.CloseCnn runs here on entry and again in the finally block, so it is
                // called on exit as well, including after an exception.
                MysqlClass.CloseCnn();

                //客户期初余额
                strSql = "select initial_due from customer_supplier where row_id=" + FormatID(strCustomerID);
                strValue = MysqlClass.GetOneFieldValue(strSql);

                if (strValue == null || strValue.Length <= 0)
                {
                    strValue = "0";
                }

                //单据余额
                strSql = "select sum(due_added) as total from money_io where is_valid=1 and customer_supplier_id=" + FormatID(strCustomerID);

                // A null bound adds no condition. An empty string is not null, so it would add a
                // comparison against a quoted empty value.
                if (strBeginDate != null)
                {
                    strSql = strSql + " and voucher_date>=" + PblFunction.SngQuote(strBeginDate);
                }

                if (strEndDate != null)
                {
                    strSql = strSql + " and voucher_date<=" + PblFunction.SngQuote(strEndDate);
                }

                string strTranValue = MysqlClass.GetOneFieldValue(strSql);

                if (strTranValue == null || strTranValue.Length <= 0)
                {
                    strTranValue = "0";
                }

                // initial_due is always added, even when strBeginDate limits the transactions, so
                // a ranged call still includes the opening due.
                strRet = System.Math.Round(decimal.Parse(strValue) + decimal.Parse(strTranValue), Var.gSysParas.AmountDecimalPlaces).ToString();
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                MysqlClass.CloseCnn();
            }

            return strRet;
        }
        /// <summary>
        /// Fills a combo box with the customer's addresses, with the default address first because
        /// of "order by is_default desc". When blnShowFirstItem is set and the box has items,
        /// SelectedIndex is set to 1.
        /// </summary>
        public static void cboLoadCustomerAddr(ComboBox cbo, string strCustomerID, bool blnShowFirstItem = true)
        {
            try
            {
                string sql;

                // concat_ws joins with spaces and skips NULL parts. The phone part is the mobile
                // when its trimmed length is above zero, and the tel otherwise. For example,
                // contact "Li", mobile "", tel "123" and address "Rd 5" give "Li 123 Rd 5".
                sql = "select address_id,concat_ws(' ',contact, if(LENGTH(trim(mobile))>0, mobile, tel),address) as address_detail " +
                    " from customer_supplier_addr where customer_supplier_id=" + FormatID(strCustomerID) + " order by is_default desc ";

                SysFunction.cboLoadFromDB(cbo, sql, true, false, 0);

                if (blnShowFirstItem && cbo.Items.Count > 0)
                {
                    cbo.SelectedIndex = 1;
                }
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Reports whether any so row, or any valid sb row, refers to the address. The so table is
        /// checked first and its hit returns at once. "limit 0,1" makes each query stop at the
        /// first matching row.
        /// </summary>
        public static bool IsUsingCustomerAddress(string strAddressID)
        {
            bool blnRet = false;

            try
            {
                blnRet = MysqlClass.ExistedData("select * from so where customer_address_id=" + FormatID(strAddressID) + " limit 0,1 ");

                if (blnRet)
                {
                    return blnRet;
                }

                // Only rows with is_valid=1 in sb count, so invalid documents do not block the
                // address. Rows in so are counted without that filter.
                blnRet = MysqlClass.ExistedData("select * from sb where is_valid=1 and custeomer_address_id=" + FormatID(strAddressID) + " limit 0,1 ");
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return blnRet;
        }
        /// <summary>
        /// Reports whether the customer appears in so, in valid sb rows, or in receipt, checked in
        /// that order and stopping at the first hit. When blnShowMsg is true, the MessageBox states
        /// that the customer already has business and cannot be deleted, followed by the kind of
        /// document found: sales order, sales delivery note or receipt.
        /// </summary>
        public static bool IsUsingCustomer(string strCustomerID, bool blnShowMsg)
        {
            bool blnRet = false;
            string strMsg;

            try
            {
                strMsg = "这个客户已发生业务，不能删除";

                // Only the first table that matches is named in the message. A customer with both
                // orders and receipts is reported under the sales order.
                blnRet = MysqlClass.ExistedData("select * from so where customer_id=" + FormatID(strCustomerID) + " limit 0,1 ");

                if (blnRet)
                {
                    if (blnShowMsg)
                    {
                        MessageBox.Show(strMsg + "\n销售订单");
                    }

                    return blnRet;
                }

                blnRet = MysqlClass.ExistedData("select * from sb where is_valid=1 and customer_id=" + FormatID(strCustomerID) + " limit 0,1 ");

                if (blnRet)
                {
                    if (blnShowMsg)
                    {
                        MessageBox.Show(strMsg + "\n销售出货单");
                    }

                    return blnRet;
                }

                blnRet = MysqlClass.ExistedData("select * from receipt where customer_id=" + FormatID(strCustomerID) + " limit 0,1 ");

                if (blnRet)
                {
                    if (blnShowMsg)
                    {
                        MessageBox.Show(strMsg + "\n收款单");
                    }

                    return blnRet;
                }
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return blnRet;
        }
        /// <summary>
        /// True when a customer_supplier row with exactly this cs_name exists for the current owner
        /// (Var.gstrOwnerID). Rows of other owners are ignored, so the same name can exist under
        /// different owners.
        /// </summary>
        public static bool ExistedCustomerName(string strCustomerName)
        {
            bool blnRet = false;

            try
            {
                blnRet = MysqlClass.ExistedData("select * from customer_supplier  where cs_name=" + PblFunction.SngQuote(strCustomerName) + " and owner_id="
                    + Var.gstrOwnerID + " limit 0,1 ");

                if (blnRet)
                {
                    return blnRet;
                }
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return blnRet;
        }
        /// <summary>
        /// True when a customer_category row with this category_name exists for the current owner.
        /// False on error as well.
        /// </summary>
        public static bool ExistedCustomerCategory(string strCategoryName)
        {
            bool blnRet = false;

            try
            {
                blnRet = MysqlClass.ExistedData("select * from customer_category where category_name=" + PblFunction.SngQuote(strCategoryName) + " and owner_id=" +
                    Var.gstrOwnerID + " limit 0,1 ");

                if (blnRet)
                {
                    return blnRet;
                }
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return blnRet;
        }
        /// <summary>
        /// Looks up the category_id for a category name within the current owner. It returns null
        /// if the query throws. What it returns when no row matches depends on
        /// MysqlClass.GetOneFieldValue.
        /// </summary>
        public static string GetCustomerCategoryID(string strCategoryName)
        {
            string strRet = null;

            try
            {
                strRet = MysqlClass.GetOneFieldValue("select category_id from customer_category where category_name=" + PblFunction.SngQuote(strCategoryName) +
                    " and owner_id=" + Var.gstrOwnerID);
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return strRet;
        }
        /// <summary>
        /// Linear search over the cached Var.glstPriceLevel list for the first entry whose text
        /// equals strName exactly, using an ordinal, case-sensitive match. It returns that entry's
        /// id as a string, or null when nothing matches. Entries with null text are skipped.
        /// </summary>
        public static string GetPriceLevelID(string strName)
        {
            string strRet = null;

            try
            {
                for (int i = 0; i < Var.glstPriceLevel.Count; i++)
                {
                    if (Var.glstPriceLevel[i].text != null && Var.glstPriceLevel[i].text.Equals(strName))
                    {
                        strRet = Var.glstPriceLevel[i].id.ToString();
                        break;
                    }
                }
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return strRet;
        }
        /// <summary>
        /// Goods price for a given price level without any customer discount, for the small unit or
        /// the big unit. It returns null when the goods row is missing or the level is not one of
        /// 1, 2 and 4 to 8. A non-empty price is rounded to the configured price decimals.
        /// </summary>
        public static string GetEPWhenNotSet(string strGoodsID, int intPriceLevelForNotSet, bool blnIsSmallUnit)
        {
            string strRet = null;
            MySqlDataReader reader = null;

            try
            {
                MySqlCommand command = new MySqlCommand("select * from goods where goods_id=@goods_id", MysqlClass.Connection);
                command.Parameters.AddWithValue("@goods_id", strGoodsID);
                reader = command.ExecuteReader();

                if (reader.Read())
                {
                    // The level numbers map to columns as the inline comments show: 1 retail, 2
                    // wholesale, 4 to 8 the five user-defined prices. Each has a separate column
                    // for the big unit. Level 3 has no column here.
                    switch (intPriceLevelForNotSet)
                    {
                        case 1: //零售
                            if (blnIsSmallUnit)
                            {
                                strRet = reader["retail_price"].ToString();
                            }
                            else
                            {
                                strRet = reader["retail_price_big_unit"].ToString();
                            }

                            break;
                        case 2: //批发
                            if (blnIsSmallUnit)
                            {
                                strRet = reader["wholesale_price"].ToString();
                            }
                            else
                            {
                                strRet = reader["wholesale_price_big_unit"].ToString();
                            }

                            break;
                        case 4: //自定义1
                            if (blnIsSmallUnit)
                            {
                                strRet = reader["udf_price1"].ToString();
                            }
                            else
                            {
                                strRet = reader["udf_price1_big_unit"].ToString();
                            }

                            break;
                        case 5: //自定义2
                            if (blnIsSmallUnit)
                            {
                                strRet = reader["udf_price2"].ToString();
                            }
                            else
                            {
                                strRet = reader["udf_price2_big_unit"].ToString();
                            }

                            break;
                        case 6: //自定义3
                            if (blnIsSmallUnit)
                            {
                                strRet = reader["udf_price3"].ToString();
                            }
                            else
                            {
                                strRet = reader["udf_price3_big_unit"].ToString();
                            }

                            break;
                        case 7: //自定义4
                            if (blnIsSmallUnit)
                            {
                                strRet = reader["udf_price4"].ToString();
                            }
                            else
                            {
                                strRet = reader["udf_price4_big_unit"].ToString();
                            }

                            break;
                        case 8: //自定义5
                            if (blnIsSmallUnit)
                            {
                                strRet = reader["udf_price5"].ToString();
                            }
                            else
                            {
                                strRet = reader["udf_price5_big_unit"].ToString();
                            }

                            break;
                        // Unlisted levels, including 3, give null. Callers must handle null, which
                        // is not the same as "0".
                        default:
                            strRet = null;
                            break;
                    }

                    // Rounding uses decimal Math.Round, which rounds halfway values to even. With
                    // 2 price decimals, "12.345" becomes "12.34" and "12.355" becomes "12.36". An
                    // empty column is returned unchanged as "".
                    if (strRet != null && strRet.Length > 0)
                    {
                        strRet = System.Math.Round(decimal.Parse(strRet), Var.gSysParas.PriceDecimalPlaces).ToString();
                    }
                }
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (reader != null)
                {
                    if (reader.IsClosed == false)
                    {
                        reader.Close();
                    }

                    reader = null;
                }
            }

            return strRet;
        }
        /// <summary>
        /// True when the customer row has price_level_id 3, the level that GetSalePrice treats as
        /// exclusive pricing.
        /// </summary>
        public static bool IsExclusivePrice(string strCustomerID)
        {
            bool blnRet = false;

            try
            {
                blnRet = MysqlClass.ExistedData("select cs_name from customer_supplier where row_id=" + FormatID(strCustomerID) + " and price_level_id=" + 3.ToString());
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return blnRet;
        }
        /// <summary>
        /// True when the customer row has a non-zero is_reserved. A null or empty ID returns false
        /// without querying, and it never reaches FormatID.
        /// </summary>
        public static bool IsReservedCustomer(string strCustomerID)
        {
            bool blnRet = false;

            try
            {
                if (strCustomerID != null && strCustomerID.Length > 0)
                {
                    blnRet = MysqlClass.ExistedData("select cs_name from customer_supplier where row_id=" + FormatID(strCustomerID) + " and is_reserved!=0 ");
                }
            }
            catch (System.Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }

            return blnRet;
        }
        /// <summary>
        /// Finds the row_id for a name within the current owner, limited to rows of type 1 or 3.
        /// Type 1 is the value SaveCustomer writes for a customer.
        /// </summary>
        public static string GetCustomerID(string strCustomerName)
        {
            string strRet = null;

            try
            {
                strRet = MysqlClass.GetOneFieldValue("select row_id from customer_supplier where cs_name=" + PblFunction.SngQuote(strCustomerName) + " and owner_id=" + Var.gstrOwnerID + " and (type=" + 1.ToString() + " or type=" + 3.ToString() + ")");
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return strRet;
        }
        /// <summary>
        /// Inserts a new customer when intOPType equals Mode.OPType.ADD and updates the row with
        /// strCustomerID otherwise. It runs on the caller's transaction and does not commit it, so
        /// the caller commits or rolls back. It returns the affected row count, or -1 when an
        /// exception was caught. Numeric fields arrive as strings and are assigned to typed
        /// parameters.
        /// </summary>
        public static int SaveCustomer(MySqlTransaction transaction, int intOPType, string strCustomerName, string strCategoryID, string strPriceLevelID, string strPriceLevelForNotSetExclusive, string strDiscountRatePercentage,
                    string strRemark, string strInitialDue,
                    string strInvoiceTitle, string strInvoiceTaxNo, string strInvoiceAddrTel, string strInvoiceBank, string strCustomerID
            )
        {
            MySqlCommand Command;
            int intRecordCount = -1;
            string strSql = null;

            try
            {
                Command = new MySqlCommand();
                Command.Connection = MysqlClass.Connection;

                // Any intOPType other than ADD takes the update branch, so a wrong mode value
                // edits an existing row instead of failing.
                if (intOPType == Mode.OPType.ADD)
                {
                    strSql = "insert customer_supplier(owner_id,cs_name,status_id,type,category_id,price_level_id,price_level_for_not_set,discount_rate_percentage" +
                        ",description,initial_due" +
                        ",invoice_company_name,invoice_tax_no,invoice_addr_tel,invoice_bank" +
                        ",created_by)" +
                        "value(@owner_id,@cs_name,@status_id,@type,@category_id,@price_level_id,@price_level_for_not_set,@discount_rate_percentage" +
                        ",@description,@initial_due" +
                        ",@invoice_company_name,@invoice_tax_no,@invoice_addr_tel,@invoice_bank" +
                        ",@created_by)";

                    Command.Parameters.Add("@owner_id", MySqlDbType.Int32);
                    Command.Parameters.Add("@cs_name", MySqlDbType.VarChar);
                    Command.Parameters.Add("@status_id", MySqlDbType.Int32);
                    Command.Parameters.Add("@type", MySqlDbType.Int32);
                    Command.Parameters.Add("@category_id", MySqlDbType.Int32);
                    Command.Parameters.Add("@price_level_id", MySqlDbType.Int32);
                    Command.Parameters.Add("@price_level_for_not_set", MySqlDbType.Int32);
                    Command.Parameters.Add("@discount_rate_percentage", MySqlDbType.Decimal);

                    Command.Parameters.Add("@description", MySqlDbType.VarChar);
                    Command.Parameters.Add("@initial_due", MySqlDbType.Decimal);

                    Command.Parameters.Add("@invoice_company_name", MySqlDbType.VarChar);
                    Command.Parameters.Add("@invoice_tax_no", MySqlDbType.VarChar);
                    Command.Parameters.Add("@invoice_addr_tel", MySqlDbType.VarChar);
                    Command.Parameters.Add("@invoice_bank", MySqlDbType.VarChar);

                    Command.Parameters.Add("@created_by", MySqlDbType.Int32);

                    // Values are set by position and must follow the order of the Add calls above.
                    // Adding or removing a parameter in the middle shifts every later index.
                    Command.Parameters[0].Value = Var.gstrOwnerID;
                    Command.Parameters[1].Value = strCustomerName;
                    Command.Parameters[2].Value = 1;                    //Active
                    Command.Parameters[3].Value = 1;                    //Customer
                    Command.Parameters[4].Value = strCategoryID;
                    Command.Parameters[5].Value = strPriceLevelID;
                    Command.Parameters[6].Value = strPriceLevelForNotSetExclusive;
                    Command.Parameters[7].Value = strDiscountRatePercentage;

                    Command.Parameters[8].Value = strRemark;
                    Command.Parameters[9].Value = strInitialDue;

                    Command.Parameters[10].Value = strInvoiceTitle;
                    Command.Parameters[11].Value = strInvoiceTaxNo;
                    Command.Parameters[12].Value = strInvoiceAddrTel;
                    Command.Parameters[13].Value = strInvoiceBank;

                    Command.Parameters[14].Value = Var.gUser.UserID;
                }
                else
                {
                    // The update leaves owner_id, status_id, type and created_by as they are. It
                    // stamps modified_by and modified_datetime instead. Its parameter indices are
                    // numbered separately from the insert branch.
                    strSql = "update customer_supplier set " +
                        " category_id=@category_id,price_level_id=@price_level_id,price_level_for_not_set=@price_level_for_not_set,discount_rate_percentage=@discount_rate_percentage," +
                        "description=@description,initial_due=@initial_due," +
                        "invoice_company_name=@invoice_company_name,invoice_tax_no=@invoice_tax_no,invoice_addr_tel=@invoice_addr_tel,invoice_bank=@invoice_bank," +
                        "modified_by=@modified_by,modified_datetime=@modified_datetime" +
                        ",cs_name=@cs_name " +
                        " where row_id = @row_id";

                    Command.Parameters.Add("@category_id", MySqlDbType.Int32);
                    Command.Parameters.Add("@price_level_id", MySqlDbType.Int32);
                    Command.Parameters.Add("@price_level_for_not_set", MySqlDbType.Int32);
                    Command.Parameters.Add("@discount_rate_percentage", MySqlDbType.Decimal);

                    Command.Parameters.Add("@description", MySqlDbType.VarChar);
                    Command.Parameters.Add("@initial_due", MySqlDbType.Decimal);

                    Command.Parameters.Add("@invoice_company_name", MySqlDbType.VarChar);
                    Command.Parameters.Add("@invoice_tax_no", MySqlDbType.VarChar);
                    Command.Parameters.Add("@invoice_addr_tel", MySqlDbType.VarChar);
                    Command.Parameters.Add("@invoice_bank", MySqlDbType.VarChar);

                    Command.Parameters.Add("@modified_by", MySqlDbType.Int32);
                    Command.Parameters.Add("@modified_datetime", MySqlDbType.VarChar);

                    Command.Parameters.Add("@cs_name", MySqlDbType.VarChar);
                    Command.Parameters.Add("@row_id", MySqlDbType.Int32);

                    Command.Parameters[0].Value = strCategoryID;
                    Command.Parameters[1].Value = strPriceLevelID;
                    Command.Parameters[2].Value = strPriceLevelForNotSetExclusive;
                    Command.Parameters[3].Value = strDiscountRatePercentage;

                    Command.Parameters[4].Value = strRemark;
                    Command.Parameters[5].Value = strInitialDue;

                    Command.Parameters[6].Value = strInvoiceTitle;
                    Command.Parameters[7].Value = strInvoiceTaxNo;
                    Command.Parameters[8].Value = strInvoiceAddrTel;
                    Command.Parameters[9].Value = strInvoiceBank;

                    Command.Parameters[10].Value = Var.gUser.UserID;
                    // The timestamp is a string from PblFunction.FormatDateTime bound as VarChar,
                    // not a DateTime parameter.
                    Command.Parameters[11].Value = PblFunction.FormatDateTime(System.DateTime.Now);

                    Command.Parameters[12].Value = strCustomerName;
                    Command.Parameters[13].Value = strCustomerID;
                }

                Command.CommandText = strSql;
                // The transaction is attached just before execution. Its connection is expected to
                // be MysqlClass.Connection, set above.
                Command.Transaction = transaction;
                intRecordCount = Command.ExecuteNonQuery();
            }
            catch (System.Exception ex)
            {
               MessageBox.Show(ex.Message);
            }
            
            return intRecordCount;
        }
        /// <summary>
        /// Sale price of one goods item for a customer and unit. Without a customer it uses the
        /// retail price. With a customer it uses the customer's exclusive price when level 3 has
        /// one, and otherwise the customer's price level with the customer's discount applied. The
        /// result is rounded to the price decimals. strUnitID is not read.
        /// </summary>
        public static string GetSalePrice(string strCustomerID, string strGoodsID, string strUnitID, bool blnIsSmallUnit)
        {
            string strRet = null;
            MySqlDataReader reader = null;
            MySqlCommand command;
            int intPriceLevelID = 0;
            int intPriceLevelForNotSet = 0;
            decimal decDiscountRate = 1;

            try
            {
                // No customer means retail price with no discount. When the big-unit retail price
                // is empty, the small-unit price is scaled by the conversion rate.
                if (strCustomerID == null || strCustomerID.Length <= 0) //没有选择客户
                {
                    command = new MySqlCommand("select retail_price,retail_price_big_unit,unit_conversion_rate from goods where goods_id=@goods_id", MysqlClass.Connection);
                    command.Parameters.AddWithValue("@goods_id", strGoodsID);
                    reader = command.ExecuteReader();

                    if (reader.Read())
                    {
                        //零售价
                        if (blnIsSmallUnit)
                        {
                            strRet = reader["retail_price"].ToString();
                        }
                        else
                        {
                            strRet = reader["retail_price_big_unit"].ToString();
                            // For example, a conversion rate of 12 and a retail price of 2.50 give
                            // 30.00, which is rounded to the price decimals at the end.
                            if (strRet == null || strRet.Length <= 0) //大单位的价格为空
                            {
                                decimal d01 = System.Math.Round(decimal.Parse(reader["unit_conversion_rate"].ToString()), Var.gSysParas.ConversationRateDecimalPlaces);
                                decimal d02 = decimal.Parse(reader["retail_price"].ToString());

                                strRet = (d01 * d02).ToString();
                            }
                        }
                    }

                    // The reader is closed here rather than only in finally. The rounding below
                    // does not need it, and this keeps the connection free.
                    if (reader != null)
                    {
                        if (reader.IsClosed == false)
                        {
                            reader.Close();
                        }

                        reader = null;
                    }

                    // A missing goods row leaves strRet null, so the parse throws and the method
                    // shows the message and returns null.
                    strRet = System.Math.Round(decimal.Parse(strRet), Var.gSysParas.PriceDecimalPlaces).ToString();
                }
                else //选用了客户的情况
                {
                    // Reads the customer's price level, the fallback level for goods without an
                    // exclusive price, and the discount. If no row is found, the level stays 0 and
                    // the discount stays 1, and GetPrice then returns "0".
                    command = new MySqlCommand("select * from customer_supplier where row_id=@row_id", MysqlClass.Connection);
                    command.Parameters.AddWithValue("@row_id", strCustomerID);
                    reader = command.ExecuteReader();

                    if (reader.Read())
                    {
                        intPriceLevelID = int.Parse(reader["price_level_id"].ToString());
                        intPriceLevelForNotSet = int.Parse(reader["price_level_for_not_set"].ToString());
                        // The percentage becomes a multiplier rounded to 2 places. For example, 95
                        // gives 0.95 and 87.5 gives 0.88.
                        decDiscountRate = System.Math.Round(decimal.Parse(reader["discount_rate_percentage"].ToString()) / 100, 2);
                    }

                    // This reader must be closed before the next command opens a reader on the
                    // same connection.
                    if (reader != null)
                    {
                        if (reader.IsClosed == false)
                        {
                            reader.Close();
                        }

                        reader = null;
                    }

                    // An exclusive price is used as stored, with no discount applied.
                    if (intPriceLevelID == 3) //独享价
                    {
                        command = new MySqlCommand("select * from customer_exclusive_price "
                            + " where customer_id=@customer_id and goods_id=@goods_id", MysqlClass.Connection);
                        command.Parameters.AddWithValue("@customer_id", strCustomerID);
                        command.Parameters.AddWithValue("@goods_id", strGoodsID);
                        reader = command.ExecuteReader();

                        if (reader.Read())
                        {
                            if (blnIsSmallUnit)
                            {
                                strRet = reader["exclusive_price_small_unit"].ToString();
                            }
                            else
                            {
                                strRet = reader["exclusive_price_big_unit"].ToString();
                            }
                        }
                        // No exclusive price row, or none for this unit, takes the level for goods
                        // without one.
                        if (strRet == null || strRet.Length <= 0) //没有设置独享价
                        {
                            if (reader != null)
                            {
                                if (reader.IsClosed == false)
                                {
                                    reader.Close();
                                }

                                reader = null;
                            }

                            // The fallback level goes through GetPrice, which does apply the
                            // customer's discount, unlike an exclusive price.
                            strRet = GetPrice(intPriceLevelForNotSet, decDiscountRate, strGoodsID, blnIsSmallUnit);
                        }
                    }
                    else
                    {
                        // GetPrice opens its own reader on the shared connection. That works only
                        // because the customer reader was closed above.
                        strRet = GetPrice(intPriceLevelID, decDiscountRate, strGoodsID, blnIsSmallUnit);
                    }

                    strRet = System.Math.Round(decimal.Parse(strRet), Var.gSysParas.PriceDecimalPlaces).ToString();
                }
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (reader != null)
                {
                    if (reader.IsClosed == false)
                    {
                        reader.Close();
                    }

                    reader = null;
                }
            }

            return strRet;
        }
        /// <summary>
        /// Reads the goods row, picks the price column for the level and unit, multiplies it by the
        /// discount multiplier and rounds it to the price decimals. Unknown levels return "0"
        /// straight away, before any discount, while the finally block still closes the reader.
        /// </summary>
        private static string GetPrice(int intPriceLevelID, decimal decDiscountRate, string strGoodsID, bool blnIsSmallUnit)
        {
            string strRet = null;
            MySqlDataReader reader = null;

            try
            {
                MySqlCommand command = new MySqlCommand("select * from goods where goods_id=@goods_id", MysqlClass.Connection);
                command.Parameters.AddWithValue("@goods_id", strGoodsID);
                reader = command.ExecuteReader();

                if (reader.Read())
                {
                    // Same level-to-column mapping as GetEPWhenNotSet, but here an unknown level
                    // gives "0" instead of null.
                    switch (intPriceLevelID)
                    {
                        case 1: //1零售
                            if (blnIsSmallUnit)
                            {
                                strRet = reader["retail_price"].ToString();
                            }
                            else
                            {
                                strRet = reader["retail_price_big_unit"].ToString();
                            }

                            break;
                        case 2: //2批发
                            if (blnIsSmallUnit)
                            {
                                strRet = reader["wholesale_price"].ToString();
                            }
                            else
                            {
                                strRet = reader["wholesale_price_big_unit"].ToString();
                            }

                            break;
                        case 4: //4自定义1
                            if (blnIsSmallUnit)
                            {
                                strRet = reader["udf_price1"].ToString();
                            }
                            else
                            {
                                strRet = reader["udf_price1_big_unit"].ToString();
                            }

                            break;
                        case 5: //5自定义2
                            if (blnIsSmallUnit)
                            {
                                strRet = reader["udf_price2"].ToString();
                            }
                            else
                            {
                                strRet = reader["udf_price2_big_unit"].ToString();
                            }

                            break;
                        case 6: //6自定义3
                            if (blnIsSmallUnit)
                            {
                                strRet = reader["udf_price3"].ToString();
                            }
                            else
                            {
                                strRet = reader["udf_price3_big_unit"].ToString();
                            }

                            break;
                        case 7: //7自定义4
                            if (blnIsSmallUnit)
                            {
                                strRet = reader["udf_price4"].ToString();
                            }
                            else
                            {
                                strRet = reader["udf_price4_big_unit"].ToString();
                            }

                            break;
                        case 8: //8自定义5
                            if (blnIsSmallUnit)
                            {
                                strRet = reader["udf_price5"].ToString();
                            }
                            else
                            {
                                strRet = reader["udf_price5_big_unit"].ToString();
                            }

                            break;
                        default:
                            // Returning inside try still runs the finally block, so the reader is
                            // closed on this path too.
                            return "0";
                    }
                }

                // For example, a wholesale price of 10.00 with a discount of 0.95 gives 9.50. A
                // missing goods row or an empty price column makes the parse throw, and the method
                // then shows the message and returns null or "".
                strRet = System.Math.Round(decimal.Parse(strRet) * decDiscountRate, Var.gSysParas.PriceDecimalPlaces).ToString();
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (reader != null)
                {
                    if (reader.IsClosed == false)
                    {
                        reader.Close();
                    }

                    reader = null;
                }
            }

            return strRet;
        }
        /// <summary>
        /// Returns the fixed list "(3,4,23,20)" in SQL IN-list form, for use in a "voucher_type in
        /// ..." style condition.
        /// </summary>
        public static string GetAllVoucherTypeForCustomerStatement()
        {
            string strRet = null;

            try
            {
                strRet = "(" + 3.ToString()
                    + "," + 4.ToString()
                    + "," + 23.ToString()
                    + "," + 20.ToString()
                    + ")";
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return strRet;
        }
        /// <summary>
        /// Parses the ID as a 64-bit integer with invariant culture and writes it back out, so only
        /// a plain integer reaches the concatenated SQL. For example, " 42 " becomes "42". A null,
        /// non-numeric or out-of-range ID throws, and the calling method catches and shows it.
        /// </summary>
        private static string FormatID(string strID)
        {
            return long.Parse(strID, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture)
                .ToString(System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
