using System;
using System.Windows.Controls;
using System.Windows;
using MySql.Data.MySqlClient;

namespace seltalor.MyClass
{
    /// <summary>
    /// 用户
    /// </summary>
    class UserClass
    {
        #region "属性"
        /// <summary>
        /// 是否管理员
        /// </summary>
        public int IsAdmin { get; set; }
        /// <summary>
        /// 用户ID
        /// </summary>
        public int UserID { get; set; }

        /// <summary>
        /// 登录名
        /// </summary>
        public string Username { get; set; }

        /// <summary>
        /// 姓名
        /// </summary>
        public string Fullname { get; set; }

        /// <summary>
        /// 是否查看成本价权限
        /// </summary>
        public int ViewCost { get; set; }
        /// <summary>
        /// 是否查看利润权限
        /// </summary>
        public int ViewProfit { get; set; }
        /// <summary>
        /// 是否编辑他人制单的单据
        /// </summary>
        public int EditOtherVoucher { get; set; }
        /// <summary>
        /// 启用销售管理
        /// </summary>
        public int EnabledSalesManagement { get; set; }
        /// <summary>
        /// 报价单查看权限
        /// </summary>
        public int EPView { get; set; }
        /// <summary>
        /// 报价单编辑权限
        /// </summary>
        public int EPEdit { get; set; }
        /// <summary>
        /// 报价单删除权限
        /// </summary>
        public int EPDelete { get; set; }
        /// <summary>
        /// 报价单导出权限
        /// </summary>
        public int EPExport { get; set; }
        /// <summary>
        /// 销售订单查看权限
        /// </summary>
        public int SqView { get; set; }
        /// <summary>
        /// 销售订单添加权限
        /// </summary>
        public int SqAdd { get; set; }
        /// <summary>
        /// 销售订单编辑权限
        /// </summary>
        public int SqEdit { get; set; }
        /// <summary>
        /// 销售订单删除权限
        /// </summary>
        public int SqDelete { get; set; }
        /// <summary>
        /// 销售订单打印权限
        /// </summary>
        public int SqPrint { get; set; }
        /// <summary>
        /// 销售发货单查看权限
        /// </summary>
        public int SoView { get; set; }
        /// <summary>
        /// 销售发货单添加权限
        /// </summary>
        public int SoAdd { get; set; }
        /// <summary>
        /// 销售发货单编辑权限
        /// </summary>
        public int SoEdit { get; set; }
        /// <summary>
        /// 销售发货单删除权限
        /// </summary>
        public int SoDelete { get; set; }
        /// <summary>
        /// 销售发货单打印权限
        /// </summary>
        public int SoPrint { get; set; }
        /// <summary>
        /// 销售结算单查看权限
        /// </summary>
        public int SbView { get; set; }
        /// <summary>
        /// 销售结算单添加权限
        /// </summary>
        public int SbAdd { get; set; }
        /// <summary>
        /// 销售结算单编辑权限
        /// </summary>
        public int SbEdit { get; set; }
        /// <summary>
        /// 销售结算单删除权限
        /// </summary>
        public int SbDelete { get; set; }
        /// <summary>
        /// 销售结算单打印权限
        /// </summary>
        public int SbPrint { get; set; }
        /// <summary>
        /// 销售统计按商品查看权限
        /// </summary>
        public int SSByGoodsView { get; set; }
        /// <summary>
        /// 销售统计按商品导出权限
        /// </summary>
        public int SSByGoodsExport { get; set; }
        /// <summary>
        /// 销售统计按员工查看权限
        /// </summary>
        public int SalesPerformanceView { get; set; }
        /// <summary>
        /// 销售统计按员工导出权限
        /// </summary>
        public int SalesPerformanceExport { get; set; }
        /// <summary>
        /// 启用采购管理
        /// </summary>
        public int EnabledPurchaseManagement { get; set; }
        /// <summary>
        /// 采购建议查看权限
        /// </summary>
        public int PurchaseAdviserView { get; set; }
        /// <summary>
        /// 采购建议编辑权限
        /// </summary>
        public int PurchaseAdviserEdit { get; set; }
        /// <summary>
        /// 采购订单查看权限
        /// </summary>
        public int PoView { get; set; }
        /// <summary>
        /// 采购订单添加权限
        /// </summary>
        public int PoAdd { get; set; }
        /// <summary>
        /// 采购订单编辑权限
        /// </summary>
        public int PoEdit { get; set; }
        /// <summary>
        /// 采购订单删除权限
        /// </summary>
        public int PoDelete { get; set; }
        /// <summary>
        /// 采购订单打印权限
        /// </summary>
        public int PoPrint { get; set; }
        /// <summary>
        /// 采购入库单查看权限
        /// </summary>
        public int PiView { get; set; }
        /// <summary>
        /// 采购入库单添加权限
        /// </summary>
        public int PiAdd { get; set; }
        /// <summary>
        /// 采购入库单编辑权限
        /// </summary>
        public int PiEdit { get; set; }
        /// <summary>
        /// 采购入库单删除权限
        /// </summary>
        public int PiDelete { get; set; }
        /// <summary>
        /// 采购入库单打印权限
        /// </summary>
        public int PiPrint { get; set; }
        /// <summary>
        /// 启用库存管理
        /// </summary>
        public int EnabledInventoryManagement { get; set; }
        /// <summary>
        /// 调拨单查看权限
        /// </summary>
        public int GoodsTransferView { get; set; }
        /// <summary>
        /// 调拨单添加权限
        /// </summary>
        public int GoodsTransferAdd { get; set; }
        /// <summary>
        /// 调拨单编辑权限
        /// </summary>
        public int GoodsTransferEdit { get; set; }
        /// <summary>
        /// 调拨单删除权限
        /// </summary>
        public int GoodsTransferDelete { get; set; }
        /// <summary>
        /// 调拨单打印权限
        /// </summary>
        public int GoodsTransferPrint { get; set; }
        /// <summary>
        /// 盘点单查看权限
        /// </summary>
        public int StockCountView { get; set; }
        /// <summary>
        /// 盘点单添加权限
        /// </summary>
        public int StockCountAdd { get; set; }
        /// <summary>
        /// 盘点单编辑权限
        /// </summary>
        public int StockCountEdit { get; set; }
        /// <summary>
        /// 盘点单删除权限
        /// </summary>
        public int StockCountDelete { get; set; }
        /// <summary>
        /// 盘点单导入权限
        /// </summary>
        public int StockCountImport { get; set; }
        /// <summary>
        /// 盘点单导出权限
        /// </summary>
        public int StockCountExport { get; set; }
        /// <summary>
        /// 内部入库单查看权限
        /// </summary>
        public int InternalStockInView { get; set; }
        /// <summary>
        /// 内部入库单添加权限
        /// </summary>
        public int InternalStockInAdd { get; set; }
        /// <summary>
        /// 内部入库单编辑权限
        /// </summary>
        public int InternalStockInEdit { get; set; }
        /// <summary>
        /// 内部入库单删除权限
        /// </summary>
        public int InternalStockInDelete { get; set; }
        /// <summary>
        /// 内部入库单打印权限
        /// </summary>
        public int InternalStockInPrint { get; set; }
        /// <summary>
        /// 内部出库单查看权限
        /// </summary>
        public int InternalStockOutView { get; set; }
        /// <summary>
        /// 内部出库单添加权限
        /// </summary>
        public int InternalStockOutAdd { get; set; }
        /// <summary>
        /// 内部出库单编辑权限
        /// </summary>
        public int InternalStockOutEdit { get; set; }
        /// <summary>
        /// 内部出库单删除权限
        /// </summary>
        public int InternalStockOutDelete { get; set; }
        /// <summary>
        /// 内部出库单打印权限
        /// </summary>
        public int InternalStockOutPrint { get; set; }
        /// <summary>
        /// 库存统计查看权限
        /// </summary>
        public int StockStatisticsView { get; set; }
        /// <summary>
        /// 启用财务管理
        /// </summary>
        public int EnabledFundManagement { get; set; }
        /// <summary>
        /// 收款单查看权限
        /// </summary>
        public int ReceiptView { get; set; }
        /// <summary>
        /// 收款单添加权限
        /// </summary>
        public int ReceiptAdd { get; set; }
        /// <summary>
        /// 收款单编辑权限
        /// </summary>
        public int ReceiptEdit { get; set; }
        /// <summary>
        /// 收款单删除权限
        /// </summary>
        public int ReceiptDelete { get; set; }
        /// <summary>
        /// 收款单打印权限
        /// </summary>
        public int ReceiptPrint { get; set; }
        /// <summary>
        /// 付款单查看权限
        /// </summary>
        public int PaymentView { get; set; }
        /// <summary>
        /// 付款单添加权限
        /// </summary>
        public int PaymentAdd { get; set; }
        /// <summary>
        /// 付款单编辑权限
        /// </summary>
        public int PaymentEdit { get; set; }
        /// <summary>
        /// 付款单删除权限
        /// </summary>
        public int PaymentDelete { get; set; }
        /// <summary>
        /// 付款单打印权限
        /// </summary>
        public int PaymentPrint { get; set; }
        /// <summary>
        /// 其他收入单查看权限
        /// </summary>
        public int IncomeView { get; set; }
        /// <summary>
        /// 其他收入单添加权限
        /// </summary>
        public int IncomeAdd { get; set; }
        /// <summary>
        /// 其他收入单编辑权限
        /// </summary>
        public int IncomeEdit { get; set; }
        /// <summary>
        /// 其他收入单删除权限
        /// </summary>
        public int IncomeDelete { get; set; }
        /// <summary>
        /// 其他支出单查看权限
        /// </summary>
        public int ExpenseView { get; set; }
        /// <summary>
        /// 其他支出单添加权限
        /// </summary>
        public int ExpenseAdd { get; set; }
        /// <summary>
        /// 其他支出单编辑权限
        /// </summary>
        public int ExpenseEdit { get; set; }
        /// <summary>
        /// 其他支出单删除权限
        /// </summary>
        public int ExpenseDelete { get; set; }
        /// <summary>
        /// 客户账单查看权限
        /// </summary>
        public int CustomerStatementView { get; set; }
        /// <summary>
        /// 客户账单导出权限
        /// </summary>
        public int CustomerStatementExport { get; set; }
        /// <summary>
        /// 客户应收一览查看权限
        /// </summary>
        public int CustomerDueView { get; set; }
        /// <summary>
        /// 客户应收一览导出权限
        /// </summary>
        public int CustomerDueExport { get; set; }
        /// <summary>
        /// 供应商账单查看权限
        /// </summary>
        public int SupplierStatementView { get; set; }
        /// <summary>
        /// 供应商账单导出权限
        /// </summary>
        public int SupplierStatementExport { get; set; }
        /// <summary>
        /// 供应商应付一览查看权限
        /// </summary>
        public int SupplierDueView { get; set; }
        /// <summary>
        /// 供应商应付一览导出权限
        /// </summary>
        public int SupplierDueExport { get; set; }
        /// <summary>
        /// 流水账查看权限
        /// </summary>
        public int RunningAccountView { get; set; }
        /// <summary>
        /// 流水账导出权限
        /// </summary>
        public int RunningAccountExport { get; set; }
        /// <summary>
        /// 启用基础资料
        /// </summary>
        public int EnabledBaseDataManagement { get; set; }
        /// <summary>
        /// 仓库查看权限
        /// </summary>
        public int WarehouseView { get; set; }
        /// <summary>
        /// 仓库添加权限
        /// </summary>
        public int WarehouseAdd { get; set; }
        /// <summary>
        /// 仓库编辑权限
        /// </summary>
        public int WarehouseEdit { get; set; }
        /// <summary>
        /// 仓库删除权限
        /// </summary>
        public int WarehouseDelete { get; set; }
        /// <summary>
        /// 商品查看权限
        /// </summary>
        public int GoodsView { get; set; }
        /// <summary>
        /// 商品添加权限
        /// </summary>
        public int GoodsAdd { get; set; }
        /// <summary>
        /// 商品编辑权限
        /// </summary>
        public int GoodsEdit { get; set; }
        /// <summary>
        /// 商品删除权限
        /// </summary>
        public int GoodsDelete { get; set; }
        /// <summary>
        /// 商品导入权限
        /// </summary>
        public int GoodsImport { get; set; }
        /// <summary>
        /// 商品导出权限
        /// </summary>
        public int GoodsExport { get; set; }
        /// <summary>
        /// 商品类别查看权限
        /// </summary>
        public int GoodsCategoryView { get; set; }
        /// <summary>
        /// 商品类别添加权限
        /// </summary>
        public int GoodsCategoryAdd { get; set; }
        /// <summary>
        /// 商品类别编辑权限
        /// </summary>
        public int GoodsCategoryEdit { get; set; }
        /// <summary>
        /// 商品类别删除权限
        /// </summary>
        public int GoodsCategoryDelete { get; set; }
        /// <summary>
        /// 规格查看权限
        /// </summary>
        public int SpecView { get; set; }
        /// <summary>
        /// 规格添加权限
        /// </summary>
        public int SpecAdd { get; set; }
        /// <summary>
        /// 规格编辑权限
        /// </summary>
        public int SpecEdit { get; set; }
        /// <summary>
        /// 规格删除权限
        /// </summary>
        public int SpecDelete { get; set; }
        /// <summary>
        /// 客户资料查看权限
        /// </summary>
        public int CustomerView { get; set; }
        /// <summary>
        /// 客户资料添加权限
        /// </summary>
        public int CustomerAdd { get; set; }
        /// <summary>
        /// 客户资料编辑权限
        /// </summary>
        public int CustomerEdit { get; set; }
        /// <summary>
        /// 客户资料删除权限
        /// </summary>
        public int CustomerDelete { get; set; }
        /// <summary>
        /// 客户资料导入权限
        /// </summary>
        public int CustomerImport { get; set; }
        /// <summary>
        /// 客户资料导出权限
        /// </summary>
        public int CustomerExport { get; set; }
        /// <summary>
        /// 供应商资料查看权限
        /// </summary>
        public int SupplierView { get; set; }
        /// <summary>
        /// 供应商资料添加权限
        /// </summary>
        public int SupplierAdd { get; set; }
        /// <summary>
        /// 供应商资料编辑权限
        /// </summary>
        public int SupplierEdit { get; set; }
        /// <summary>
        /// 供应商资料删除权限
        /// </summary>
        public int SupplierDelete { get; set; }
        /// <summary>
        /// 供应商资料导入权限
        /// </summary>
        public int SupplierImport { get; set; }
        /// <summary>
        /// 供应商资料导出权限
        /// </summary>
        public int SupplierExport { get; set; }
        /// <summary>
        /// 结算账户查看权限
        /// </summary>
        public int SAView { get; set; }
        /// <summary>
        /// 结算账户添加权限
        /// </summary>
        public int SAAdd { get; set; }
        /// <summary>
        /// 结算账户编辑权限
        /// </summary>
        public int SAEdit { get; set; }
        /// <summary>
        /// 结算账户删除权限
        /// </summary>
        public int SADelete { get; set; }
        /// <summary>
        /// 其他收入类别查看权限
        /// </summary>
        public int IncomeCategoryView { get; set; }
        /// <summary>
        /// 其他收入类别添加权限
        /// </summary>
        public int IncomeCategoryAdd { get; set; }
        /// <summary>
        /// 其他收入类别编辑权限
        /// </summary>
        public int IncomeCategoryEdit { get; set; }
        /// <summary>
        /// 其他收入类别删除权限
        /// </summary>
        public int IncomeCategoryDelete { get; set; }
        /// <summary>
        /// 其他支出类别查看权限
        /// </summary>
        public int ExpenseCategoryView { get; set; }
        /// <summary>
        /// 其他支出类别添加权限
        /// </summary>
        public int ExpenseCategoryAdd { get; set; }
        /// <summary>
        /// 其他支出类别编辑权限
        /// </summary>
        public int ExpenseCategoryEdit { get; set; }
        /// <summary>
        /// 其他支出类别删除权限
        /// </summary>
        public int ExpenseCategoryDelete { get; set; }
        /// <summary>
        /// 启用系统设置
        /// </summary>
        public int EnabledSettingsManagement { get; set; }
        /// <summary>
        /// 公司资料查看权限
        /// </summary>
        public int CompanyInfoView { get; set; }
        /// <summary>
        /// 公司资料编辑权限
        /// </summary>
        public int CompanyInfoEdit { get; set; }
        /// <summary>
        /// 系统参数查看权限
        /// </summary>
        public int SysParaView { get; set; }
        /// <summary>
        /// 系统参数编辑权限
        /// </summary>
        public int SysParaEdit { get; set; }
        /// <summary>
        /// 单据名称、编码起始字母查看权限
        /// </summary>
        public int VoucherStartLettlersView { get; set; }
        /// <summary>
        /// 单据名称、编码起始字母编辑权限
        /// </summary>
        public int VoucherStartLettlersEdit { get; set; }
        /// <summary>
        /// 用户设置查看权限
        /// </summary>
        public int UserView { get; set; }
        /// <summary>
        /// 用户设置添加权限
        /// </summary>
        public int UserAdd { get; set; }
        /// <summary>
        /// 用户设置编辑权限
        /// </summary>
        public int UserEdit { get; set; }
        /// <summary>
        /// 用户设置删除权限
        /// </summary>
        public int UserDelete { get; set; }
        /// <summary>
        /// 打印模板设置权限
        /// </summary>
        public int PrintTemplateEdit { get; set; }
        #endregion
        #region "方法"
        /// <summary>
        /// 加载业务组员工(采购员、销售员)
        /// </summary>
        /// <param name="cbo"></param>
        /// <param name="blnOnlyForAllowLogin">仅仅是允许登录用户</param>
        /// <param name="blnAddVoidItem">添加空白项目</param>
        public static void cboLoadUsers(ComboBox cbo, bool blnOnlyForAllowLogin = false, bool blnAddVoidItem = true)
        {
            // Any exception from building the query or filling the list is shown in a message box
            // and swallowed, so callers get no signal that the list was not loaded.
            try
            {
                // Only users with on_job=1 that belong to the current owner are listed.
                // Var.gstrOwnerID is spliced in without quotes, so it has to hold a bare number;
                // "3" gives "owner_id=3".
                string sSQL = "select user_id,username from user where on_job=1  and owner_id=" + Var.gstrOwnerID;
                // When set, users whose forbid_login is anything other than 0 are left out as
                // well.
                if (blnOnlyForAllowLogin)
                {
                    // The leading space keeps this clause apart from the owner id that ends the
                    // text before it.
                    sSQL = sSQL + " and forbid_login=0 ";
                }
                // The order by clause has to come after every where condition, so any new filter
                // must be appended before this line. Rows are sorted by fullname even though
                // username is the text column selected here, so the names shown need not appear in
                // alphabetical order.
                sSQL = sSQL + " order by fullname";
                // With both optional flags left at their defaults, every on-job user of the owner
                // is loaded and blnAddVoidItem is passed on as true.
                SysFunction.cboLoadFromDB(cbo, sSQL, blnAddVoidItem);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// 加载员工
        /// </summary>
        /// <param name="cbo"></param>
        /// <param name="blnAddVoidItem">增加空白项目</param>
        public static void cboLoadEmployers(ComboBox cbo, bool blnAddVoidItem = true)
        {
            // Errors are shown and swallowed the same way as in cboLoadUsers.
            try
            {
                // Same owner and on-job filter as cboLoadUsers, but fullname is the second column
                // and there is no forbid_login condition, so staff who may not log in still
                // appear.
                string sSQL = "select user_id,fullname from user where on_job=1  and owner_id=" + Var.gstrOwnerID;
                sSQL = sSQL + " order by fullname";
                SysFunction.cboLoadFromDB(cbo, sSQL, blnAddVoidItem);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// 获取用户名称
        /// </summary>
        /// <param name="strUserID"></param>
        /// <returns></returns>
        public static string GetUserName(string strUserID)
        {
            // There is no try/catch here, unlike the other methods, so an exception from
            // GetOneFieldValue reaches the caller.
            int nUserID;
            // A failed parse leaves nUserID at 0, so null, empty or non-numeric input looks up
            // user_id=0. Surrounding white space is allowed, so " 12 " parses to 12.
            int.TryParse(strUserID, out nUserID);
            // Only the parsed integer reaches the SQL text, never the caller's string.
            return MysqlClass.GetOneFieldValue("select username from user where user_id=" + nUserID.ToString());
        }
        /// <summary>
        /// 指定用户ID是否被其他单据使用
        /// </summary>
        /// <returns></returns>
        public static bool IsUsing(string strUserID)
        {
            // Stays false unless a query finds a row.
            bool blnIsUsing = false;
            try
            {
                int nUserID;
                int.TryParse(strUserID, out nUserID);
                // The id is rewritten to its parsed form before it is concatenated: "abc" becomes
                // "0" and "007" becomes "7", so only an integer's text reaches the queries below.
                strUserID = nUserID.ToString();
                // limit 0,1 lets MySQL stop at the first matching row, since only existence
                // matters. In sb a match on sales_id, created_by, modified_by or approved_by
                // counts.
                blnIsUsing = MysqlClass.ExistedData("select * from sb where sales_id=" + strUserID + " or created_by=" + strUserID + " or modified_by=" + strUserID + " or approved_by=" + strUserID + " limit 0,1 ");
                // The first table with a match ends the search. The order of the tables changes
                // only how many queries run, not the result.
                if (blnIsUsing)
                    return blnIsUsing;
                // so is matched on the same four columns as sb.
                blnIsUsing = MysqlClass.ExistedData("select * from so where sales_id=" + strUserID + " or created_by=" + strUserID + " or modified_by=" + strUserID + " or approved_by=" + strUserID + " limit 0,1 ");
                if (blnIsUsing)
                    return blnIsUsing;
                // For pi the columns are buyer_id, created_by and modified_by; approved_by is not
                // part of this query.
                blnIsUsing = MysqlClass.ExistedData("select * from pi where buyer_id=" + strUserID + " or created_by=" + strUserID + " or modified_by=" + strUserID + " limit 0,1 ");
                if (blnIsUsing)
                    return blnIsUsing;
                // po is matched on buyer_id plus created_by, modified_by and approved_by.
                blnIsUsing = MysqlClass.ExistedData("select * from po where buyer_id=" + strUserID + " or created_by=" + strUserID + " or modified_by=" + strUserID + " or approved_by=" + strUserID + " limit 0,1 ");
                if (blnIsUsing)
                    return blnIsUsing;
                // receipt is matched on payee_id, created_by and modified_by.
                blnIsUsing = MysqlClass.ExistedData("select * from receipt where payee_id=" + strUserID + " or created_by=" + strUserID + " or modified_by=" + strUserID + " limit 0,1 ");
                if (blnIsUsing)
                    return blnIsUsing;
                // payment_bill is matched on payer_id, created_by and modified_by. Any other table
                // that stores user ids needs its own query in this chain before it counts toward
                // IsUsing.
                blnIsUsing = MysqlClass.ExistedData("select * from payment_bill where payer_id=" + strUserID + " or created_by=" + strUserID + " or modified_by=" + strUserID + " limit 0,1 ");
                if (blnIsUsing)
                    return blnIsUsing;
            }
            catch (Exception ex)
            {
                // Every true result has already returned, so when a query throws, the method ends
                // with false after the message box.
                MessageBox.Show(ex.Message);
            }
            // Reached only when no table matched or a query threw.
            return blnIsUsing;
        }
        #endregion
    }
}
