/*
 * Declares the row types used by report lists, plus the trial-account logic. GrossProfitClass
 * holds both bill header rows and line rows for the gross-profit list, told apart by
 * IsVoucherInfo. InventoryIOClass and DueClass are row shapes that keep their values as strings,
 * and two empty collection types name lists of IncomeClass and ExpenseClass. TrialClass seeds a
 * newly registered owner with base data under a transaction it starts on MysqlClass.Connection. It
 * also checks whether the trial has run past its allowed days by comparing the trial start date
 * with the latest login.
 */
using MySql.Data.MySqlClient;
using System;
using System.Collections.ObjectModel;
using System.Windows;

namespace seltalor.MyClass
{
    /// <summary>
    /// An empty subclass that only gives a named type to a list of IncomeClass items.
    /// </summary>
    public class IncomeCollection : ObservableCollection<IncomeClass>
    {
    }

    /// <summary>
    /// One row of the gross-profit list. A header row has IsVoucherInfo true and fills the bill
    /// fields; a line row has it false and fills goods, quantity, price and cost fields. Numbers
    /// are kept as formatted strings, so any arithmetic must parse them back, as LoadDataFromDB
    /// does with Qty and Amount.
    /// </summary>
    class GrossProfitClass
    {
        private string _SN, _VoucherID, _VoucherDate, _VoucherDate2, _VoucherTypeID, _VoucherTypeName, _VoucherNo;
        private string _Sales, _Customer, _CreatedBy;
        private bool _IsVoucherInfo;
        private string _GoodsID, _GoodsCode, _Barcode, _BrandName, _GoodsName, _Model, _Spec, _UDF1, _UDF2, _UDF3, _UDF4, _UDF5, _Category, _UnitID, _UnitName;
        private int _IsSmallUnit;
        private string _Qty, _UnitPrice, _Amount;
        //毛利需要考虑成本，就有成本的参数了，也区成本单价，和成本合计
        private string _UnitCost, _CostAmount, _GrossProfit, _GrossProfitRate;

        public string SN
        {
            get { return _SN; }
            set { _SN = value; }
        }

        public string VoucherID
        {
            get { return _VoucherID; }
            set { _VoucherID = value; }
        }

        public string VoucherDate
        {
            get { return _VoucherDate; }
            set { _VoucherDate = value; }
        }

        /// <summary>
        /// Holds the bill date on line rows, so VoucherDate stays empty there while the cost lookup
        /// still gets a date.
        /// </summary>
        public string VoucherDate2
        {
            get { return _VoucherDate2; }
            set { _VoucherDate2 = value; }
        }


        public string VoucherTypeID
        {
            get { return _VoucherTypeID; }
            set { _VoucherTypeID = value; }
        }

        public string VoucherTypeName
        {
            get { return _VoucherTypeName; }
            set { _VoucherTypeName = value; }
        }

        public string VoucherNo
        {
            get { return _VoucherNo; }
            set { _VoucherNo = value; }
        }
        public string Sales
        {
            get { return _Sales; }
            set { _Sales = value; }
        }
        public string Customer
        {
            get { return _Customer; }
            set { _Customer = value; }
        }
        public string CreatedBy
        {
            get { return _CreatedBy; }
            set { _CreatedBy = value; }
        }

        /// <summary>
        /// True for bill header rows and false for line rows. GrossProfitFunction computes cost and
        /// profit only where this is false.
        /// </summary>
        public bool IsVoucherInfo
        {
            get { return _IsVoucherInfo; }
            set { _IsVoucherInfo = value; }
        }

        public string GoodsID
        {
            get { return _GoodsID; }
            set { _GoodsID = value; }
        }
        public string GoodsCode
        {
            get { return _GoodsCode; }
            set { _GoodsCode = value; }
        }
        public string Barcode
        {
            get { return _Barcode; }
            set { _Barcode = value; }
        }
        public string BrandName
        {
            get { return _BrandName; }
            set { _BrandName = value; }
        }
        public string GoodsName
        {
            get { return _GoodsName; }
            set { _GoodsName = value; }
        }
        public string Model
        {
            get { return _Model; }
            set { _Model = value; }
        }
        public string Spec
        {
            get { return _Spec; }
            set { _Spec = value; }
        }
        public string UDF1
        {
            get { return _UDF1; }
            set { _UDF1 = value; }
        }
        public string UDF2
        {
            get { return _UDF2; }
            set { _UDF2 = value; }
        }
        public string UDF3
        {
            get { return _UDF3; }
            set { _UDF3 = value; }
        }
        public string UDF4
        {
            get { return _UDF4; }
            set { _UDF4 = value; }
        }
        public string UDF5
        {
            get { return _UDF5; }
            set { _UDF5 = value; }
        }

        public string Category
        {
            get { return _Category; }
            set { _Category = value; }
        }

        public string UnitID
        {
            get { return _UnitID; }
            set { _UnitID = value; }
        }

        public int IsSmallUnit
        {
            get { return _IsSmallUnit; }
            set { _IsSmallUnit = value; }
        }

        public string UnitName
        {
            get { return _UnitName; }
            set { _UnitName = value; }
        }
        /// <summary>
        /// On line rows this may start with "-" for voucher type 4. decimal.Parse accepts that sign
        /// in the profit pass.
        /// </summary>
        public string Qty
        {
            get { return _Qty; }
            set { _Qty = value; }
        }

        //销售单价或采购单价
        public string UnitPrice
        {
            get { return _UnitPrice; }
            set { _UnitPrice = value; }
        }


        /// <summary>
        /// Filled during the profit pass from GoodsClass.GetUnitCost and written without rounding,
        /// unlike CostAmount.
        /// </summary>
        public string UnitCost
        {
            get { return _UnitCost; }
            set { _UnitCost = value; }
        }

        /// <summary>
        /// On header rows this is the discounted bill total as text formatted by SQL. On line rows
        /// it is the stored line amount rounded to amount places, and it is the value parsed as the
        /// sales amount.
        /// </summary>
        public string Amount
        {
            get { return _Amount; }
            set { _Amount = value; }
        }
        public string CostAmount
        {
            get { return _CostAmount; }
            set { _CostAmount = value; }
        }
        public string GrossProfit
        {
            get { return _GrossProfit; }
            set { _GrossProfit = value; }
        }

        /// <summary>
        /// Percentage text with a trailing "%", such as "66.67%", or the fixed "0.00%" when the
        /// amount is zero.
        /// </summary>
        public string GrossProfitRate
        {
            get { return _GrossProfitRate; }
            set { _GrossProfitRate = value; }
        }

    }//end of class

    /// <summary>
    /// An empty subclass that only gives a named type to a list of ExpenseClass items.
    /// </summary>
    public class ExpenseCollection : ObservableCollection<ExpenseClass>
    {
    }

    /// <summary>
    /// A plain row holder for stock movement per voucher, with added quantity and balance as text
    /// in a small unit and, when EnabledDoubleUnits is set, also in a big unit. Nothing here
    /// converts between the two units; ConversionRate is just stored for whoever fills the row.
    /// </summary>
    class InventoryIOClass //库存出入变化
    {
        private string _SN, _VoucherID, _VoucherDate, _VoucherTypeID, _VoucherTypeName, _VoucherNo;
        private string _CustomerOrSupplier;
        private string _WarehouseID, _WarehouseName;
        private string _SmallUnitID, _SmallUnitName;
        private string _AddedQtySmallUnit, _BalanceSmallUnit;
        //有独立辅助单位时才会有大数量和大数量余额
        private bool _EnabledDoubleUnits;
        private string _BigUnitID, _BigUnitName;
        private decimal _ConversionRate;
        private string _AddedQtyBigUnit, _BalanceBigUnit;

        public string SN
        {
            get { return _SN; }
            set { _SN = value; }
        }

        public string VoucherID
        {
            get { return _VoucherID; }
            set { _VoucherID = value; }
        }

        public string VoucherDate
        {
            get { return _VoucherDate; }
            set { _VoucherDate = value; }
        }


        public string VoucherTypeID
        {
            get { return _VoucherTypeID; }
            set { _VoucherTypeID = value; }
        }

        public string VoucherTypeName
        {
            get { return _VoucherTypeName; }
            set { _VoucherTypeName = value; }
        }

        public string VoucherNo
        {
            get { return _VoucherNo; }
            set { _VoucherNo = value; }
        }

        public string CustomerOrSupplier
        {
            get { return _CustomerOrSupplier; }
            set { _CustomerOrSupplier = value; }
        }

        public string WarehouseID
        {
            get { return _WarehouseID; }
            set { _WarehouseID = value; }
        }

        public string WarehouseName
        {
            get { return _WarehouseName; }
            set { _WarehouseName = value; }
        }

        //小单位

        public string SmallUnitID
        {
            get { return _SmallUnitID; }
            set { _SmallUnitID = value; }
        }

        public string SmallUnitName
        {
            get { return _SmallUnitName; }
            set { _SmallUnitName = value; }
        }

        public string AddedQtySmallUnit
        {
            get { return _AddedQtySmallUnit; }
            set { _AddedQtySmallUnit = value; }
        }

        public string BalanceSmallUnit
        {
            get { return _BalanceSmallUnit; }
            set { _BalanceSmallUnit = value; }
        }

        //大单位

        public bool EnabledDoubleUnits
        {
            get { return _EnabledDoubleUnits; }
            set { _EnabledDoubleUnits = value; }
        }

        public string BigUnitID
        {
            get { return _BigUnitID; }
            set { _BigUnitID = value; }
        }

        public string BigUnitName
        {
            get { return _BigUnitName; }
            set { _BigUnitName = value; }
        }

        public decimal ConversionRate
        {
            get { return _ConversionRate; }
            set { _ConversionRate = value; }
        }

        public string AddedQtyBigUnit
        {
            get { return _AddedQtyBigUnit; }
            set { _AddedQtyBigUnit = value; }
        }

        public string BalanceBigUnit
        {
            get { return _BalanceBigUnit; }
            set { _BalanceBigUnit = value; }
        }
    }//end of class

    /// <summary>
    /// A row holder for one customer's or supplier's due amounts (initial, added and end), all as
    /// text. No arithmetic links the three here.
    /// </summary>
    class DueClass //客户或供应商应收款
    {
        private string _SN, _CustomerSupplierID, _CustomerSupplierName;
        private string _DueInitial, _DueAdded, _DueEnd;

        public string SN
        {
            get { return _SN; }
            set { _SN = value; }
        }

        public string CustomerSupplierID
        {
            get { return _CustomerSupplierID; }
            set { _CustomerSupplierID = value; }
        }

        public string CustomerSupplierName
        {
            get { return _CustomerSupplierName; }
            set { _CustomerSupplierName = value; }
        }

        public string DueInitial
        {
            get { return _DueInitial; }
            set { _DueInitial = value; }
        }

        public string DueAdded
        {
            get { return _DueAdded; }
            set { _DueAdded = value; }
        }

        public string DueEnd
        {
            get { return _DueEnd; }
            set { _DueEnd = value; }
        }
    }//end of class

    /// <summary>
    /// Holds static trial-account routines. Both report exceptions through a message box and return
    /// false in that case.
    /// </summary>
    class TrialClass
    {
        //初始化bos50数据
        //首先实例化数据库里的owner,创建主账号。
        public static bool BuildDataWhenRegisterTrial(string strCompanyName, string strContact, string strMobile, string strPSW)
        {
            // Seeds a new owner in a fixed order: owner, admin user, two customers/suppliers, a
            // root category then its child, settlement accounts, system parameters, units, voucher
            // prefixes, a warehouse, price levels and expense categories. Each insert must report
            // at least one affected row; the first that does not makes the method return false.
            string strSQL;
            string strCategoryID = null, strOwnerID = null;
            MySqlTransaction myTrans = null;
            bool blnTransOK = false;
            bool blnRtn = false;
            try
            {
                // The finally block runs on every early return as well, so any return false, or an
                // exception, leads to Rollback. Commit happens only when blnTransOK was reached.
                myTrans = MysqlClass.Connection.BeginTransaction();
                //添加公司
                strSQL = "insert into owner(owner_name,contact,mobile) values ( " +
                    PblFunction.SngQuote(strCompanyName) + "," + PblFunction.SngQuote(strContact) + "," + PblFunction.SngQuote(strMobile) + ")";
                if (MysqlClass.ExecuteSQL(strSQL) > 0)
                {
                    // The new owner_id is read back by company name and then spliced into every
                    // later statement, so all seeded rows belong to it.
                    strSQL = "select owner_id from owner where owner_name=" + PblFunction.SngQuote(strCompanyName);
                    strOwnerID = MysqlClass.GetOneFieldValue(strSQL);
                }
                else
                {
                    return false;
                }
                //添加主账号
                strSQL = "INSERT INTO user (owner_id, username, fullname,psw,on_job,forbid_login,is_admin,mobile) VALUES (" +
                    strOwnerID + "," + PblFunction.SngQuote(strMobile) + "," + PblFunction.SngQuote(strContact) + ","
                    + PblFunction.SngQuote(strPSW) + ",1,0,1," + PblFunction.SngQuote(strMobile) + ")";
                // Both the username and the mobile column take strMobile. The account is set with
                // on_job 1, forbid_login 0 and is_admin 1.
                if (MysqlClass.ExecuteSQL(strSQL) <= 0)
                {
                    return false;
                }

                //添加账套查数据，客户/供应商
                string str1 = PblFunction.ReadTextFromLanguage("10518");
                string str2 = PblFunction.ReadTextFromLanguage("10519");
                // Both rows have type 1 but differ in price_level_id (1 and 2) and is_reserved (2
                // and 1). Those price level IDs match rows given explicit IDs in
                // customer_price_level further down.
                strSQL = "INSERT INTO customer_supplier (owner_id, cs_name,type,price_level_id,is_reserved) VALUES (" +
                    strOwnerID + "," + PblFunction.SngQuote(str1) + ", 1,1,2), (" +
                    strOwnerID + "," + PblFunction.SngQuote(str2) + ", 1,2,1)";
                if (MysqlClass.ExecuteSQL(strSQL) <= 0)
                {
                    return false;
                }

                //添加账套查数据，货品类别
                string str3 = PblFunction.ReadTextFromLanguage("10062");
                strSQL = "INSERT INTO goods_category (owner_id, category_name,level,parent_category_id,	is_sys) VALUES (" +
                    strOwnerID + "," + PblFunction.SngQuote(str3) + ", 0,0,1)";
                if (MysqlClass.ExecuteSQL(strSQL) <= 0)
                {
                    return false;
                }

                //获取父ID，子类别才能用
                strSQL = "select category_id from goods_category where owner_id=" + strOwnerID + " and is_sys=1 order by category_id desc limit 0,1 ";
                // Reads back the root category just inserted, as this owner's highest is_sys
                // category ID. The child inserted next uses it as parent_category_id at level 1,
                // so this read must come after the root insert.
                strCategoryID = MysqlClass.GetOneFieldValue(strSQL);

                string str4 = PblFunction.ReadTextFromLanguage("10063");
                strSQL = "INSERT INTO goods_category (owner_id, category_name,level,parent_category_id,	is_sys) VALUES (" +
                    strOwnerID + "," + PblFunction.SngQuote(str4) + ", 1," + strCategoryID + ",1)";
                if (MysqlClass.ExecuteSQL(strSQL) <= 0)
                {
                    return false;
                }
                //添加账套查数据，结算账户
                string str5 = PblFunction.ReadTextFromLanguage("10520");
                string str6 = PblFunction.ReadTextFromLanguage("10521");
                string str7 = PblFunction.ReadTextFromLanguage("10522");
                string str8 = PblFunction.ReadTextFromLanguage("10523");
                string str9 = PblFunction.ReadTextFromLanguage("10524");
                string str10 = PblFunction.ReadTextFromLanguage("10525");
                // Six settlement accounts, all valid; only the first is marked reserved.
                strSQL = "INSERT INTO settlement_account (owner_id, account_name,is_reserved,is_valid) VALUES (" +
                    strOwnerID + "," + PblFunction.SngQuote(str5) + ", 1,1),(" +
                    strOwnerID + ", " + PblFunction.SngQuote(str6) + ", 0,1)," +
                    "(" + strOwnerID + ", " + PblFunction.SngQuote(str7) + ", 0,1)," +
                    "(" + strOwnerID + ", " + PblFunction.SngQuote(str8) + ", 0,1)," +
                    "(" + strOwnerID + ", " + PblFunction.SngQuote(str9) + ", 0,1)," +
                    "(" + strOwnerID + ", " + PblFunction.SngQuote(str10) + ", 0,1)";
                if (MysqlClass.ExecuteSQL(strSQL) <= 0)
                {
                    return false;
                }

                //添加账套查数据，系统参数
                strSQL = "INSERT INTO sys_para (owner_id) VALUES (" + strOwnerID + ")";
                if (MysqlClass.ExecuteSQL(strSQL) <= 0)
                {
                    return false;
                }

                //添加账套查数据，单位
                string str11 = PblFunction.ReadTextFromLanguage("10526");
                // Language 0 gets a fixed list of eight unit names. Any other language gets a
                // single unit whose name comes from the language text.
                if (Var.gintCurLanguageID == 0)
                {
                    strSQL = "INSERT INTO unit (owner_id, unit_name) VALUES (" +
                    strOwnerID + ",'个'),(" +
                    strOwnerID + ", '件'),(" +
                    strOwnerID + ", '台'),(" +
                    strOwnerID + ",'箱'),(" +
                    strOwnerID + ",'包'),(" +
                    strOwnerID + ",'瓶'),(" +
                    strOwnerID + ", '斤'),(" +
                    strOwnerID + ", '袋')";
                }
                else
                {
                    strSQL = "INSERT INTO unit (owner_id, unit_name) VALUES (" + strOwnerID + "," + PblFunction.SngQuote(str11) + ")";
                }
                if (MysqlClass.ExecuteSQL(strSQL) <= 0)
                { return false; }

                //添加账套查数据，单号首字母
                strSQL = "INSERT INTO voucher_no_start_letter (owner_id) VALUES (" + strOwnerID + ")";
                if (MysqlClass.ExecuteSQL(strSQL) <= 0)
                { return false; }

                // For language 0 the prefix row keeps its column defaults. Other languages
                // overwrite every prefix column with fixed letter codes, for this owner only.
                if (Var.gintCurLanguageID != 0)
                {
                    //账套查数据中的单据缩写将根据语言来使用
                    strSQL = "update voucher_no_start_letter set sale_bill=" + PblFunction.SngQuote("BOS")
                        + ",sale_bill_return=" + PblFunction.SngQuote("SR")
                        + ",sq=" + PblFunction.SngQuote("PQ")
                        + ",sale_order=" + PblFunction.SngQuote("SO")
                        + ",po=" + PblFunction.SngQuote("PO")
                        + ",pi=" + PblFunction.SngQuote("WR")
                        + ",pi_return=" + PblFunction.SngQuote("PR")
                        + ",receipt=" + PblFunction.SngQuote("RV")
                        + ",payment_bill=" + PblFunction.SngQuote("PV")
                        + ",expense=" + PblFunction.SngQuote("OE")
                        + ",income=" + PblFunction.SngQuote("OI")
                        + ",goods_transfer=" + PblFunction.SngQuote("TR")
                        + ",stock_count=" + PblFunction.SngQuote("IC")
                        + ",internal_stockin=" + PblFunction.SngQuote("ERG")
                        + ",internal_stockout=" + PblFunction.SngQuote("GR")
                        + " where owner_id =" + strOwnerID;
                    // This update must follow the insert above, since it changes that row by
                    // owner_id.
                    if (MysqlClass.ExecuteSQL(strSQL) <= 0)
                    { return false; }
                }

                //添加账套查数据，仓库
                string str12 = PblFunction.ReadTextFromLanguage("10527");
                // One warehouse, marked valid and reserved.
                strSQL = "INSERT INTO warehouse (owner_id, warehouse_name,is_valid,is_reserved) VALUES (" +
                    strOwnerID + "," + PblFunction.SngQuote(str12) + ",1,1)";
                if (MysqlClass.ExecuteSQL(strSQL) <= 0)
                { return false; }

                //添加账套查数据，客户价格等级
                strSQL = "INSERT INTO customer_price_level " +
                        "(price_level_id, price_level_name, owner_id, is_enabled,is_reserved) VALUES " +
                        " (1, " + PblFunction.SngQuote(PblFunction.ReadTextFromLanguage("10017")) + "," + strOwnerID + ",1,1), " +
                        " (2, " + PblFunction.SngQuote(PblFunction.ReadTextFromLanguage("10018")) + "," + strOwnerID + ",1,1), " +
                        " (3, " + PblFunction.SngQuote(PblFunction.ReadTextFromLanguage("20418")) + "," + strOwnerID + ",1,1), " +

                        " (4, " + PblFunction.SngQuote(PblFunction.ReadTextFromLanguage("10535")) + "," + strOwnerID + ",0,0), " +
                        " (5, " + PblFunction.SngQuote(PblFunction.ReadTextFromLanguage("10536")) + "," + strOwnerID + ",0,0), " +
                        " (6, " + PblFunction.SngQuote(PblFunction.ReadTextFromLanguage("10537")) + "," + strOwnerID + ",0,0), " +
                        " (7, " + PblFunction.SngQuote(PblFunction.ReadTextFromLanguage("10538")) + "," + strOwnerID + ",0,0), " +
                        " (8, " + PblFunction.SngQuote(PblFunction.ReadTextFromLanguage("10539")) + "," + strOwnerID + ",0,0);";
                if (MysqlClass.ExecuteSQL(strSQL) <= 0)
                { return false; }

                //添加账套查数据，费用类别
                strSQL = "INSERT INTO expense_category (category_name, owner_id) VALUES " +
                    " (" + PblFunction.SngQuote(PblFunction.ReadTextFromLanguage("10528")) + ", " + strOwnerID + "), " +
                    " (" + PblFunction.SngQuote(PblFunction.ReadTextFromLanguage("10529")) + ", " + strOwnerID + "), " +
                    " (" + PblFunction.SngQuote(PblFunction.ReadTextFromLanguage("10530")) + ", " + strOwnerID + ")";
                if (MysqlClass.ExecuteSQL(strSQL) <= 0)
                { return false; }

                // Reached only after every step above has succeeded. This flag alone decides
                // between Commit and Rollback.
                blnTransOK = true;
            }
            catch (Exception myErr)
            {
                // After the message, the finally block rolls back and the method returns false.
                MessageBox.Show(myErr.Message);
            }
            finally
            {
                if (blnTransOK)
                {
                    myTrans.Commit();
                    blnRtn = true;
                }
                else
                {
                    myTrans.Rollback();
                }
            }
            return blnRtn;
        }

        /// <summary>
        /// Returns false without any check when the owner has no login rows yet or no owner row.
        /// Otherwise it compares whole days from trial_begin_date to the latest login_datetime
        /// against trial_max_days. It returns true past that limit, or stores the days left in
        /// Var.TrialDaysRemainning.
        /// </summary>
        public static bool TrialExpired(string strOwnerID, bool blnShowMsg = true)
        {
            string strSQL, strBeginDate;
            bool blnRtn = false;
            // The 7 is replaced by the owner's trial_max_days before it is used.
            int intDays, intTrialMaxDays = 7;
            MySqlDataReader myreader = null;
            try
            {
                if (MysqlClass.ExistedData("select login_datetime from log_login " +
                    " where owner_id=" + strOwnerID + " limit 0,1"))
                {
                    strSQL = "select *,DATE_FORMAT(trial_begin_date,'%Y-%m-%d') as trial_begin_date_new from owner " +
                            " where owner_id=" + strOwnerID;
                    myreader = new MySqlCommand(strSQL, MysqlClass.Connection).ExecuteReader();
                    if (myreader.Read())
                    {
                        strBeginDate = myreader["trial_begin_date_new"].ToString();
                        intTrialMaxDays = int.Parse(myreader["trial_max_days"].ToString());
                    }
                    else
                    {
                        // This return still passes through finally, which closes the reader.
                        return blnRtn;
                    }

                    if (myreader != null)
                    {
                        if (!myreader.IsClosed)
                        {
                            myreader.Close();
                        }
                        myreader = null;
                    }

                    DateTime strDate = PblFunction.StrToDate(strBeginDate);

                    DateTime strMaxDate = MysqlClass.GetDateTimeFromDB("select max(login_datetime) as max_datetime from log_login " +
                        " where owner_id=" + strOwnerID);

                    // ts.Days counts whole days only. Example: with trial_max_days 7, a latest
                    // login 7 days and some hours after the start gives 7, which is not over the
                    // limit and leaves 0 days remaining. At 8 days, 8 > 7 and the trial counts as
                    // expired.
                    TimeSpan ts = strMaxDate.Subtract(strDate);
                    intDays = ts.Days;
                    if (intDays > intTrialMaxDays)
                    {
                        blnRtn = true;
                        // blnShowMsg lets callers check expiry quietly; the result is the same
                        // either way.
                        if (blnShowMsg)
                        {
                            MessageBox.Show(PblFunction.ReadTextFromLanguage("30208"));
                        }
                    }
                    else
                    {
                        Var.TrialDaysRemainning = intTrialMaxDays - intDays;
                    }
                }
            }
            catch (Exception myerror)
            {
                // On an exception the method returns the current blnRtn, which is still false
                // unless expiry was already decided.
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
