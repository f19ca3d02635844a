using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Windows;
using System.Windows.Threading;
using System.Runtime.InteropServices;
using DataTable = System.Data.DataTable;

namespace seltalor.MyClass
{
    partial class ExcelHelper
    {
        //货品导入
        public const string COLUMN_SINGLE_SPEC_GOODS_IMPORT = "G:G";       //普通货品导入
        public const string COLUMN_MULTI_SPEC_GOODS_IMPORT = "H:J";        //多规格货品导入

        /// <summary>
        /// The per-spec ranges split "H:J" into its three columns, and each must agree with the
        /// matching letter constant further down.
        /// </summary>
        public const string COLUMN_MULTI_SPEC1_RANGE_GOODS_IMPORT = "H:H";        //多规格货品导入，规格1范围
        public const string COLUMN_MULTI_SPEC2_RANGE_GOODS_IMPORT = "I:I";        //多规格货品导入，规格2范围
        public const string COLUMN_MULTI_SPEC3_RANGE_GOODS_IMPORT = "J:J";        //多规格货品导入，规格3范围

        /// <summary>
        /// Bare column letters for single-cell addressing, as opposed to the "X:X" whole-column
        /// ranges; the goods code in A sits left of the barcode in B.
        /// </summary>
        public const string COLUMN_GOODS_CODE_GOODS_IMPORT = "A";   //货品编号列
        public const string COLUMN_BARCODE_RANGE_GOODS_IMPORT = "B:B";   //货品条码列范围
        public const string COLUMN_BARCODE_GOODS_IMPORT = "B";   //货品条码列
        public const string COLUMN_CATEGORY_GOODS_IMPORT = "C";     //货品类别列
        public const string COLUMN_BRAND_NAME_GOODS_IMPORT = "D";   //品牌名列
        public const string COLUMN_GOODS_NAME_GOODS_IMPORT = "E";   //品名列
        public const string COLUMN_MODEL_GOODS_IMPORT = "F";        //型号列
        public const string COLUMN_SPEC_GOODS_IMPORT = "G";         //单规格列
        public const string COLUMN_MULTI_SPEC1_GOODS_IMPORT = "H";         //多规格列1
        public const string COLUMN_MULTI_SPEC2_GOODS_IMPORT = "I";         //多规格列2
        public const string COLUMN_MULTI_SPEC3_GOODS_IMPORT = "J";         //多规格列3
        /// <summary>
        /// Production place, grade and remark sit in T to V, to the right of the big-unit price
        /// columns Q to S, even though they are declared before the unit and price columns.
        /// </summary>
        public const string COLUMN_PRODUCTION_PLACE_GOODS_IMPORT = "T";  //产地列
        public const string COLUMN_GRADE_GOODS_IMPORT = "U";  //等级列
        public const string COLUMN_REMARK_GOODS_IMPORT = "V";  //备注列
        public const string COLUMN_SMALL_UNIT_GOODS_IMPORT = "K";   //小单位列
        public const string COLUMN_BIG_UNIT_GOODS_IMPORT = "L";     //大单位列
        public const string COLUMN_CONVERSION_RATE_GOODS_IMPORT = "M"; //转化率列
        public const string COLUMN_PURCHASING_PRICE_GOODS_IMPORT = "N";    //采购价列
        public const string COLUMN_RETAIL_PRICE_GOODS_IMPORT = "O";    //零售价列
        public const string COLUMN_WHOLESALE_PRICE_GOODS_IMPORT = "P"; //批发价列
        public const string COLUMN_PURCHASING_PRICE_BIG_UNIT_GOODS_IMPORT = "Q";    //大单位采购价列
        public const string COLUMN_RETAIL_PRICE_BIG_UNIT_GOODS_IMPORT = "R";    //大单位零售价列
        public const string COLUMN_WHOLESALE_PRICE_BIG_UNIT_GOODS_IMPORT = "S"; //大单位批发价列

        /// <summary>
        /// Column 28 is "AB", the first column past the last custom-field column AA (column 27);
        /// NumberToExcelColLetter(28) traces 27 to 'B', then carries 1, which becomes 'A', giving
        /// "AB".
        /// </summary>
        public const int COLUMN_START_NO_INITIAL_DATA_GOODS_IMPORT = 28;  //导入模板起始列

        /// <summary>
        /// Covers the big unit in L and the conversion rate in M, the pair that defines how a big
        /// unit relates to the small unit in K.
        /// </summary>
        public const string COLUMN_RANGE_BIG_UNIT_GOODS_IMPORT = "L:M";    //大单位范围
        /// <summary>
        /// The three big-unit prices in Q, R and S mirror the small-unit purchasing, retail and
        /// wholesale prices in N, O and P, in the same order.
        /// </summary>
        public const string COLUMN_RANGE_PRICE_OF_BIG_UNIT_GOODS_IMPORT = "Q:S";   //大单位的价格范围（模板中的“Q:S”列）

        /// <summary>
        /// The header row is row 4, counted from 1 as spreadsheet rows are.
        /// </summary>
        public const int ROW_NO_TITLE_GOODS_IMPORT = 4;    //数据标题所在行号

        //自定义字段 导入对应列
        public const string COLUMN_RANGE_UDF_GOODS_IMPORT = "W:AA";
        /// <summary>
        /// The five per-field ranges split "W:AA" one column each; the fifth runs past Z, so its
        /// column needs two letters.
        /// </summary>
        public const string COLUMN_RANGE_UDF1_GOODS_IMPORT = "W:W";
        public const string COLUMN_RANGE_UDF2_GOODS_IMPORT = "X:X";
        public const string COLUMN_RANGE_UDF3_GOODS_IMPORT = "Y:Y";
        public const string COLUMN_RANGE_UDF4_GOODS_IMPORT = "Z:Z";
        public const string COLUMN_RANGE_UDF5_GOODS_IMPORT = "AA:AA";

        public const string COLUMN_UDF1_GOODS_IMPORT = "W";   //自定义字段1 
        public const string COLUMN_UDF2_GOODS_IMPORT = "X";   //自定义字段2 
        public const string COLUMN_UDF3_GOODS_IMPORT = "Y";   //自定义字段3 
        public const string COLUMN_UDF4_GOODS_IMPORT = "Z";   //自定义字段4 
        /// <summary>
        /// Two letters rather than one, so code that treats these as column addresses must not
        /// assume a single character.
        /// </summary>
        public const string COLUMN_UDF5_GOODS_IMPORT = "AA";   //自定义字段5 

        //打印模板字段
        private const string FIELD_COMPANY_NAME = "[company_name]";
        /// <summary>
        /// Print placeholder tokens are lower_snake names wrapped in square brackets; being
        /// private, only members of this partial class can refer to them.
        /// </summary>
        private const string FIELD_COMPANY_ADDRESS = "[company_address]";
        private const string FIELD_COMPANY_MOBILE = "[company_mobile]";
        private const string FIELD_COMPANY_TEL = "[company_tel]";
        private const string FIELD_CUSTOMER_NAME = "[customer_name]";
        private const string FIELD_CUSTOMER_CONTACT = "[customer_contact]";
        private const string FIELD_CUSTOMER_TEL = "[customer_tel]";
        private const string FIELD_CUSTOMER_MOBILE = "[customer_mobile]";
        private const string FIELD_CUSTOMER_ADDRESS = "[customer_address]";
        private const string FIELD_CUSTOMER_EMAIL = "[customer_email]";
        private const string FIELD_VOUCHER_NO = "[voucher_no]";
        private const string FIELD_TOTAL_VOUCHER = "[total_voucher]";
        private const string FIELD_VOUCHER_NO_OF_SALES_ORDER = "[voucher_no_of_sales_order]";
        private const string FIELD_VOUCHER_DATE = "[voucher_date]";
        private const string FIELD_VOUCHER_DATE_RANGE = "[voucher_date_range]";
        private const string FIELD_VOUCHER_TYPE = "[voucher_type]";
        private const string FIELD_SALESMAN = "[salesman]";
        private const string FIELD_SALES_MOBILE = "[sales_mobile]";
        private const string FIELD_SALES_EMAIL = "[sales_email]";
        private const string FIELD_INCLUDED_TAX = "[included_tax]";
        private const string FIELD_TAX_RATE = "[tax_rate]";
        private const string FIELD_TAX = "[tax]";
        private const string FIELD_INVOICE_TYPE = "[invoice_type]";
        private const string FIELD_DELIVERY_TYPE = "[delivery_type]";
        private const string FIELD_DELIVERY_DATE = "[delivery_date]";
        private const string FIELD_SN = "[sn]";
        private const string FIELD_BRAND = "[brand]";
        private const string FIELD_GOODS_CODE = "[goods_code]";
        private const string FIELD_GOODS_INFO = "[goods_info]";
        private const string FIELD_BARCODE = "[barcode]";
        private const string FIELD_GOODS_NAME = "[goods_name]";
        private const string FIELD_MODEL = "[model]";
        private const string FIELD_SPEC = "[spec]";
        private const string FIELD_CATEGORY = "[category]";
        private const string FIELD_WAREHOUSE = "[warehouse]";
        private const string FIELD_CURRENT_WAREHOUSE = "[current_warehouse]";
        private const string FIELD_WAREHOUSE_FROM = "[warehouse_from]";
        private const string FIELD_WAREHOUSE_TO = "[warehouse_to]";
        private const string FIELD_UNIT = "[unit]";
        private const string FIELD_QTY = "[qty]";
        private const string FIELD_UNIT_PRICE = "[unit_price]";
        private const string FIELD_AMOUNT = "[amount]";
        private const string FIELD_AMOUNT_DIS = "[amount_dis]";
        private const string FIELD_BIG_UNIT = "[big_unit]";
        private const string FIELD_CONVERSION_RATE = "[conversion_rate]";
        private const string FIELD_QTY_FOR_BIG_UNIT = "[qty_for_big_unit]";
        private const string FIELD_BRIEF = "[brief]";
        private const string FIELD_RELATED_UNIT = "[related_unit]";
        private const string FIELD_ACCOUNT = "[account]";
        private const string FIELD_INCOME = "[income]";
        private const string FIELD_EXPENSE = "[expense]";
        private const string FIELD_TOTAL_INCOME = "[total_income]";
        private const string FIELD_TOTAL_EXPENSE = "[total_expense]";
        private const string FIELD_TOTAL_BALANCE = "[total_balance]";
        private const string FIELD_UNIT_COST = "[unit_cost]";
        private const string FIELD_COST_AMOUNT = "[cost_amount]";
        private const string FIELD_GROSS_PROFIT = "[gross_profit]";
        private const string FIELD_GROSS_PROFIT_RATE = "[gross_profit_rate]";
        private const string FIELD_TOTAL_COST = "[total_cost]";
        private const string FIELD_TOTAL_GROSS_PROFIT = "[total_gross_profit]";
        private const string FIELD_TOTAL_GROSS_PROFIT_RATE = "[total_gross_profit_rate]";
        private const string FIELD_TOTAL_NET_PROFIT = "[total_net_profit]";
        private const string FIELD_GOODS_LOCATION = "[goods_location]";
        private const string FIELD_REMARK = "[remark]";
        private const string FIELD_UDF1 = "[udf1]";
        private const string FIELD_UDF2 = "[udf2]";
        private const string FIELD_UDF3 = "[udf3]";
        private const string FIELD_UDF4 = "[udf4]";
        private const string FIELD_UDF5 = "[udf5]";
        /// <summary>
        /// Unlike the bracketed tokens, these five are plain captions, one for each of the custom
        /// fields udf1 to udf5 above.
        /// </summary>
        private const string FIELD_UDF1_TITLE = "自定义1";
        private const string FIELD_UDF2_TITLE = "自定义2";
        private const string FIELD_UDF3_TITLE = "自定义3";
        private const string FIELD_UDF4_TITLE = "自定义4";
        private const string FIELD_UDF5_TITLE = "自定义5";
        private const string FIELD_TOTAL_QTY = "[total_qty]";
        private const string FIELD_DISCOUNT_RATE = "[discount_rate]";
        private const string FIELD_SUBTOTAL = "[subtotal]";
        private const string FIELD_OTHER_FEES = "[other_fees]";
        private const string FIELD_TOTAL_AMOUNT_DIS = "[total_amount_dis]";
        private const string FIELD_TOTAL_AMOUNT = "[total_amount]";
        private const string FIELD_AMOUNT_IN_WORDS = "[amount_in_words]";
        private const string FIELD_THIS_COLLECTION = "[this_collection]";
        private const string FIELD_THIS_PAYMENT = "[this_payment]";
        private const string FIELD_DUE_ADDED = "[due_added]";
        private const string FIELD_DUE_INITIAL = "[due_initial]";
        private const string FIELD_DUE_END = "[due_end]";
        private const string FIELD_TOTAL_DUE = "[total_due]";
        private const string FIELD_DEPOSIT = "[deposit]";
        private const string FIELD_THIS_DEBT = "[this_debt]";
        private const string FIELD_TOTAL_DEBT = "[total_debt]";
        private const string FIELD_DESC = "[desc]";
        private const string FIELD_LENGTH = "[length]";
        private const string FIELD_WIDTH = "[width]";
        private const string FIELD_HEIGHT = "[height]";
        private const string FIELD_CREATED_BY = "[created_by]";
        private const string FIELD_HANDLED_BY = "[handled_by]";
        private const string FIELD_MODIFIED_BY = "[modified_by]";
        private const string FIELD_STATEMENT_DATE = "[statement_date]";
        private const string FIELD_SUPPLIER_NAME = "[supplier_name]";
        private const string FIELD_SUPPLIER_CONTACT = "[supplier_contact]";
        private const string FIELD_SUPPLIER_TEL = "[supplier_tel]";
        private const string FIELD_SUPPLIER_MOBILE = "[supplier_mobile]";
        private const string FIELD_SUPPLIER_ADDRESS = "[supplier_address]";
        private const string FIELD_SHIP_DATE = "[ship_date]";
        private const string FIELD_BUYER = "[buyer]";
        private const string FIELD_TOTAL_RECORDS = "[total_records]";
        private const string FIELD_TOTAL_INVENTORY = "[total_inventory]";
        private const string FIELD_TOTAL_INVENTORY_OF_BIG_UNIT = "[total_inventory_of_big_unit]";
        private const string FIELD_INVENTORY1 = "[inventory1]";
        private const string FIELD_INVENTORY2 = "[inventory2]";
        private const string FIELD_INVENTORY3 = "[inventory3]";
        private const string FIELD_INVENTORY4 = "[inventory4]";
        private const string FIELD_INVENTORY5 = "[inventory5]";
        private const string FIELD_CORRESPONDING_UNIT = "[corresponding_unit]";
        private const string FIELD_INCREASED_QTY = "[increased_qty]";
        private const string FIELD_BALANCE = "[balance]";

        /// <summary>
        /// The Win32 function returns the identifier of the thread that created the window and
        /// writes the identifier of the owning process into PID.
        /// </summary>
        [DllImport("User32.dll", CharSet = CharSet.Auto)]
        public static extern int GetWindowThreadProcessId(IntPtr Hwnd, out int PID);

        /// <summary>
        /// Converts a 1-based column number to letters in bijective base 26, where A to Z stand for
        /// 1 to 26 and there is no zero digit: 1 gives "A", 26 gives "Z", 27 gives "AA", 52 gives
        /// "AZ".
        /// </summary>
        public static string NumberToExcelColLetter(int intColNumber)
        {
            // Letters are produced least significant first, so each one is inserted at the front
            // to build the name left to right.
            List<string> lstress = new List<string>();
            try
            {
                // Shifts to 0-based so the lowest digit maps straight onto 'A' (0 + 65); for 26
                // this gives 25, which yields 'Z' and leaves 0, so the loop stops after one
                // letter.
                --intColNumber;
                do
                {
                    // Every digit after the first is decremented again because bijective base 26
                    // has no zero digit; for 27, the first pass on 26 yields 'A' and carries 1,
                    // and this decrement turns the carry into 0, so the second letter is 'A' and
                    // the result is "AA".
                    if (lstress.Count > 0) --intColNumber;
                    // 65 is the character code of 'A', so remainders 0 to 25 map onto 'A' to 'Z'.
                    lstress.Insert(0, ((char)(intColNumber % 26 + 65)).ToString());
                    // Subtracting the remainder before dividing gives the same result as integer
                    // division for non-negative values; for 51, (51 - 25) / 26 = 1, which the next
                    // pass turns into 'A' for "AZ".
                    intColNumber = (intColNumber - intColNumber % 26) / 26;
                } while (intColNumber > 0);
            }
            catch (Exception ex)
            {
                // The exception is only shown in a message box, and execution falls through to
                // return whatever letters were collected before the failure.
                MessageBox.Show(ex.Message);
            }

            // Joins the collected letters, already in most-significant-first order, into the
            // column name.
            return string.Join(string.Empty, lstress.ToArray());
        }
    }
}
