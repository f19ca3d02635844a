/*
 * Edits one user's rights as a panel of checkboxes and writes them back to that user's row in the
 * MySQL user table. ReceiveData has to run first, because it is the only method that sets
 * mstrUserID, and the save and login-toggle handlers build their UPDATE from that id. ReceiveData
 * also fills the checkboxes, the module panels and the login status from the row. Each module has
 * a master checkbox whose Checked and Unchecked handlers show or collapse the panel of finer
 * rights, and saving writes a module's finer rights as 0 whenever its master box is off. The
 * view-cost box also governs the two supplier-statement boxes, both when loading and when it is
 * toggled. The constructor and every method that touches the database catch exceptions and show
 * the message in a MessageBox.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using MySql.Data.MySqlClient;

namespace seltalor.Settings
{
    /// <summary>
    /// UserPermission.xaml 的交互逻辑
    /// </summary>
    public partial class UserPermission : UserControl
    {
        /// <summary>
        /// Id of the user whose rights are on screen. ReceiveData sets it, and btnSave_Click,
        /// btnForbidLogin_Click and btnAllowLogin_Click pass it through long.Parse to build their
        /// UPDATE. It stays null until ReceiveData runs, so clicking any of those buttons first
        /// makes long.Parse throw ArgumentNullException, which their catch blocks show as a
        /// message. A value that isn't an integer fails the same way with FormatException.
        /// </summary>
        private string mstrUserID;

        /// <summary>
        /// Builds the XAML-defined controls. A failure is shown as a message and not rethrown, so
        /// constructing the control never throws from here, though some named controls may then be
        /// unset and later handlers would fail on them.
        /// </summary>
        public UserPermission()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Turns the checkboxes into 0/1 flags and writes all of them to the user row in one
        /// UPDATE. Every flag starts at 0 and is raised only when its box has IsChecked == true, so
        /// a null (indeterminate) state also counts as 0. A module's finer flags are raised only
        /// inside the block for its master box. Example: with chkPurchaseM off and chkViewPO still
        /// checked in the collapsed panel, po_view is written as 0, and the box shows unchecked the
        /// next time ReceiveData loads this user.
        /// </summary>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // Rights that belong to no module. They are written whatever the module boxes say, and
            // view_cost also drives the supplier-statement boxes through chkViewCost_Checked,
            // chkViewCost_Unchecked and ReceiveData.
            int intViewCost = 0;
            int intViewProfit = 0;
            int intEditVoucherCreatedByOthers = 0;

            // Sales-module flags. The enable flag maps to enabled_sales_m. The EP group has only
            // view, edit and delete, while SQ, SO and SB each carry view, add, edit, delete and
            // print, written to the matching ep_*, sq_*, so_* and sb_* columns.
            int intEnabledSalesM = 0;
            int intSQView = 0;
            int intSQAdd = 0;
            int intSQEdit = 0;
            int intSQDelete = 0;
            int intSQPrint = 0;
            int intSOView = 0;
            int intSOAdd = 0;
            int intSOEdit = 0;
            int intSODelete = 0;
            int intSOPrint = 0;
            int intSBView = 0;
            int intSBAdd = 0;
            int intSBEdit = 0;
            int intSBDelete = 0;
            int intSBPrint = 0;
            int intEPView = 0;
            int intEPEdit = 0;
            int intEPDelete = 0;

            // Purchase-module flags: one enable flag plus the PO and PI groups, each with the same
            // five view/add/edit/delete/print rights, written to the po_* and pi_* columns.
            int intEnabledPurchaseM = 0;
            int intPOView = 0;
            int intPOAdd = 0;
            int intPOEdit = 0;
            int intPODelete = 0;
            int intPOPrint = 0;
            int intPIView = 0;
            int intPIAdd = 0;
            int intPIEdit = 0;
            int intPIDelete = 0;
            int intPIPrint = 0;

            // Inventory-module flags. The InventoryTrans values go to the stock_transfer_*
            // columns, Is to internal_stockin_*, OS to internal_stockout_*, and StockViewReport to
            // stock_statistics_view. Stock count is the only group here with import and export in
            // place of print.
            int intEnabledInventoryM = 0;
            int intInventoryTransView = 0;
            int intInventoryTransAdd = 0;
            int intInventoryTransEdit = 0;
            int intInventoryTransDelete = 0;
            int intInventoryTransPrint = 0;
            int intIsView = 0;
            int intIsAdd = 0;
            int intIsEdit = 0;
            int intIsDelete = 0;
            int intIsPrint = 0;
            int intOSView = 0;
            int intOSAdd = 0;
            int intOSEdit = 0;
            int intOSDelete = 0;
            int intOSPrint = 0;
            int intStockCountView = 0;
            int intStockCountAdd = 0;
            int intStockCountEdit = 0;
            int intStockCountDelete = 0;
            int intStockCountImport = 0;
            int intStockCountExport = 0;
            int intStockViewReport = 0;

            // Fund-module flags. Receipt and payment documents have five rights each, the customer
            // and supplier statements and due lists have view/export pairs, income and expense
            // have view/add/edit/delete, and the running account has view/export.
            int intEnabledFundM = 0;
            int intReceiptView = 0;
            int intReceiptAdd = 0;
            int intReceiptEdit = 0;
            int intReceiptDelete = 0;
            int intReceiptPrint = 0;
            int intPaymentView = 0;
            int intPaymentAdd = 0;
            int intPaymentEdit = 0;
            int intPaymentDelete = 0;
            int intPaymentPrint = 0;
            int intCustomerStatementView = 0;
            int intCustomerStatementExport = 0;
            int intSupplierStatementView = 0;
            int intSupplierStatementExport = 0;
            int intCustomerDueView = 0;
            int intCustomerDueExport = 0;
            int intSupplierDueView = 0;
            int intSupplierDueExport = 0;
            int intIncomeView = 0;
            int intIncomeAdd = 0;
            int intIncomeEdit = 0;
            int intIncomeDelete = 0;
            int intExpenseView = 0;
            int intExpenseAdd = 0;
            int intExpenseEdit = 0;
            int intExpenseDelete = 0;
            int intRunningAccountView = 0;
            int intRunningAccountExport = 0;

            // The SSByGoods and SalesPerformance pairs are declared with the base-data flags, but
            // they are raised inside the sales block below and written among the sales columns.
            // chkSalesM, not chkBaseData, therefore decides whether they can be 1.
            int intEnabledBaseDataM = 0;
            int intSSByGoodsView = 0;
            int intSSByGoodsExport = 0;
            int intSalesPerformanceView = 0;
            int intSalesPerformanceExport = 0;
            int intWarehouseView = 0;
            int intWarehouseAdd = 0;
            int intWarehouseEdit = 0;
            int intWarehouseDelete = 0;
            int intGoodsView = 0;
            int intGoodsAdd = 0;
            int intGoodsEdit = 0;
            int intGoodsDelete = 0;
            int intGoodsImport = 0;
            int intGoodsExport = 0;
            int intGoodsCategoryView = 0;
            int intGoodsCategoryAdd = 0;
            int intGoodsCategoryEdit = 0;
            int intGoodsCategoryDelete = 0;
            int intSpecView = 0;
            int intSpecAdd = 0;
            int intSpecEdit = 0;
            int intSpecDelete = 0;
            int intCustomerView = 0;
            int intCustomerAdd = 0;
            int intCustomerEdit = 0;
            int intCustomerDelete = 0;
            int intCustomerImport = 0;
            int intCustomerExport = 0;
            int intSupplierView = 0;
            int intSupplierAdd = 0;
            int intSupplierEdit = 0;
            int intSupplierDelete = 0;
            int intSupplierImport = 0;
            int intSupplierExport = 0;
            // SA flags map to the sa_* columns and have four rights, with no print, import or
            // export.
            int intSAView = 0;
            int intSAAdd = 0;
            int intSAEdit = 0;
            int intSADelete = 0;
            // Category flags for income and expense are kept apart from the fund-module income and
            // expense flags. These go to the income_category_* and expense_category_* columns and
            // are gated by chkBaseData, not chkFundM.
            int intIncomeCategoryView = 0;
            int intIncomeCategoryAdd = 0;
            int intIncomeCategoryEdit = 0;
            int intIncomeCategoryDelete = 0;
            int intExpenseCategoryView = 0;
            int intExpenseCategoryAdd = 0;
            int intExpenseCategoryEdit = 0;
            int intExpenseCategoryDelete = 0;

            // Settings-module flags. Company info, system parameters and voucher start letters
            // each have only a view/edit pair, users have four rights, and print templates have a
            // single edit right.
            int intEnabledSettingsM = 0;
            int intCompanyInfoView = 0;
            int intCompanyInfoEdit = 0;
            int intSysParaView = 0;
            int intSysParaEdit = 0;
            int intVoucherStartLettersView = 0;
            int intVoucherStartLettersEdit = 0;
            int intUserView = 0;
            int intUserAdd = 0;
            int intUserEdit = 0;
            int intUserDelete = 0;
            int intPrintTemplateEdit = 0;

            try
            {
                // CloseCnn is called here and again in the finally block, so the shared connection
                // handling brackets the ExecuteSQL call on both sides whichever path the method
                // takes.
                MyClass.MysqlClass.CloseCnn();

                // These three flags sit outside every module block, so they are saved as checked
                // even when every module box is off.
                if (chkViewCost.IsChecked == true)
                {
                    intViewCost = 1;
                }

                if (chkViewProfit.IsChecked == true)
                {
                    intViewProfit = 1;
                }

                if (chkEditVoucherCreatedByOthers.IsChecked == true)
                {
                    intEditVoucherCreatedByOthers = 1;
                }

                // Sales master box. Only while it is checked are the sales flags below read.
                // Otherwise all of them, including the SSByGoods and SalesPerformance pairs, stay
                // 0 even if their boxes remain checked inside the collapsed spAllSaleM panel.
                if (chkSalesM.IsChecked == true)
                {
                    intEnabledSalesM = 1;

                    // Each check in a module block only raises its own flag, so the order of the
                    // checks has no effect on the statement. What matters is that each one sits
                    // inside its master-box block.
                    if (chkViewEP.IsChecked == true)
                    {
                        intEPView = 1;
                    }

                    if (chkEditEP.IsChecked == true)
                    {
                        intEPEdit = 1;
                    }

                    if (chkDeleteEP.IsChecked == true)
                    {
                        intEPDelete = 1;
                    }

                    // SQ rights, read from five boxes whose names end in Sq.
                    if (chkViewSq.IsChecked == true)
                    {
                        intSQView = 1;
                    }

                    if (chkAddSq.IsChecked == true)
                    {
                        intSQAdd = 1;
                    }

                    if (chkEditSq.IsChecked == true)
                    {
                        intSQEdit = 1;
                    }

                    if (chkDeleteSq.IsChecked == true)
                    {
                        intSQDelete = 1;
                    }

                    if (chkPrintSq.IsChecked == true)
                    {
                        intSQPrint = 1;
                    }

                    // SO rights come from the SalesOrder boxes. The flag names and column prefixes
                    // differ from the control names, so a renamed box has to be matched here and
                    // in ReceiveData.
                    if (chkViewSalesOrder.IsChecked == true)
                    {
                        intSOView = 1;
                    }

                    if (chkAddSalesOrder.IsChecked == true)
                    {
                        intSOAdd = 1;
                    }

                    if (chkEditSalesOrder.IsChecked == true)
                    {
                        intSOEdit = 1;
                    }

                    if (chkDeleteSalesOrder.IsChecked == true)
                    {
                        intSODelete = 1;
                    }

                    if (chkPrintSalesOrder.IsChecked == true)
                    {
                        intSOPrint = 1;
                    }

                    // SB rights come from the SalesBill boxes and go to the sb_* columns.
                    if (chkViewSalesBill.IsChecked == true)
                    {
                        intSBView = 1;
                    }

                    if (chkAddSalesBill.IsChecked == true)
                    {
                        intSBAdd = 1;
                    }

                    if (chkEditSalesBill.IsChecked == true)
                    {
                        intSBEdit = 1;
                    }

                    if (chkDeleteSalesBill.IsChecked == true)
                    {
                        intSBDelete = 1;
                    }

                    if (chkPrintSalesBill.IsChecked == true)
                    {
                        intSBPrint = 1;
                    }

                    // These statistics and performance pairs sit in the sales block, so turning
                    // off chkSalesM zeroes them too. ReceiveData loads them without looking at
                    // enabled_sales_m.
                    if (chkViewSSByGoods.IsChecked == true)
                    {
                        intSSByGoodsView = 1;
                    }

                    if (chkExportSSByGoods.IsChecked == true)
                    {
                        intSSByGoodsExport = 1;
                    }

                    if (chkViewSalesPerformance.IsChecked == true)
                    {
                        intSalesPerformanceView = 1;
                    }

                    if (chkExportSalesPerformance.IsChecked == true)
                    {
                        intSalesPerformanceExport = 1;
                    }
                }

                // Purchase master box. Every PO and PI flag stays 0 unless this is checked,
                // whatever the boxes in spAllPurchase show.
                if (chkPurchaseM.IsChecked == true)
                {
                    intEnabledPurchaseM = 1;

                    if (chkViewPO.IsChecked == true)
                    {
                        intPOView = 1;
                    }

                    if (chkAddPO.IsChecked == true)
                    {
                        intPOAdd = 1;
                    }

                    if (chkEditPO.IsChecked == true)
                    {
                        intPOEdit = 1;
                    }

                    if (chkDeletePO.IsChecked == true)
                    {
                        intPODelete = 1;
                    }

                    if (chkPrintPO.IsChecked == true)
                    {
                        intPOPrint = 1;
                    }

                    // PI rights, read from the five PI boxes.
                    if (chkViewPI.IsChecked == true)
                    {
                        intPIView = 1;
                    }

                    if (chkAddPI.IsChecked == true)
                    {
                        intPIAdd = 1;
                    }

                    if (chkEditPI.IsChecked == true)
                    {
                        intPIEdit = 1;
                    }

                    if (chkDeletePI.IsChecked == true)
                    {
                        intPIDelete = 1;
                    }

                    if (chkPrintPI.IsChecked == true)
                    {
                        intPIPrint = 1;
                    }
                }

                // Inventory master box. The box is chkInventory and the column is
                // enabled_inventory_m. While it is off, every transfer, count, internal stock and
                // report flag is written as 0.
                if (chkInventory.IsChecked == true)
                {
                    intEnabledInventoryM = 1;

                    if (chkViewInventoryTrans.IsChecked == true)
                    {
                        intInventoryTransView = 1;
                    }

                    if (chkAddInventoryTrans.IsChecked == true)
                    {
                        intInventoryTransAdd = 1;
                    }

                    if (chkEditInventoryTrans.IsChecked == true)
                    {
                        intInventoryTransEdit = 1;
                    }

                    if (chkDeleteInventoryTrans.IsChecked == true)
                    {
                        intInventoryTransDelete = 1;
                    }

                    if (chkPrintInventoryTrans.IsChecked == true)
                    {
                        intInventoryTransPrint = 1;
                    }

                    // Stock-count rights have six boxes, including import and export. The import
                    // box name is used exactly as it appears in the XAML.
                    if (chkViewStockCount.IsChecked == true)
                    {
                        intStockCountView = 1;
                    }

                    if (chkAddStockCount.IsChecked == true)
                    {
                        intStockCountAdd = 1;
                    }

                    if (chkEditStockCount.IsChecked == true)
                    {
                        intStockCountEdit = 1;
                    }

                    if (chkDeleteStockCount.IsChecked == true)
                    {
                        intStockCountDelete = 1;
                    }

                    if (chkImprotStockCount.IsChecked == true)
                    {
                        intStockCountImport = 1;
                    }

                    if (chkExportStockCount.IsChecked == true)
                    {
                        intStockCountExport = 1;
                    }

                    // The InternalStockIn boxes set the Is flags, which become the
                    // internal_stockin_* columns.
                    if (chkViewInternalStockIn.IsChecked == true)
                    {
                        intIsView = 1;
                    }

                    if (chkAddInternalStockIn.IsChecked == true)
                    {
                        intIsAdd = 1;
                    }

                    if (chkEditInternalStockIn.IsChecked == true)
                    {
                        intIsEdit = 1;
                    }

                    if (chkDeleteInternalStockIn.IsChecked == true)
                    {
                        intIsDelete = 1;
                    }

                    if (chkPrintInternalStockIn.IsChecked == true)
                    {
                        intIsPrint = 1;
                    }

                    // The InternalStockOut boxes set the OS flags, which become the
                    // internal_stockout_* columns.
                    if (chkViewInternalStockOut.IsChecked == true)
                    {
                        intOSView = 1;
                    }

                    if (chkAddInternalStockOut.IsChecked == true)
                    {
                        intOSAdd = 1;
                    }

                    if (chkEditInternalStockOut.IsChecked == true)
                    {
                        intOSEdit = 1;
                    }

                    if (chkDeleteInternalStockOut.IsChecked == true)
                    {
                        intOSDelete = 1;
                    }

                    if (chkPrintInternalStockOut.IsChecked == true)
                    {
                        intOSPrint = 1;
                    }

                    // The stock report box maps to stock_statistics_view.
                    if (chkViewStockReport.IsChecked == true)
                    {
                        intStockViewReport = 1;
                    }
                }

                // Fund master box. Its panel is spAllFound, and all receipt, payment, statement,
                // due, income, expense and running-account flags depend on it.
                if (chkFundM.IsChecked == true)
                {
                    intEnabledFundM = 1;

                    if (chkViewReceipt.IsChecked == true)
                    {
                        intReceiptView = 1;
                    }

                    if (chkAddReceipt.IsChecked == true)
                    {
                        intReceiptAdd = 1;
                    }

                    if (chkEditReceipt.IsChecked == true)
                    {
                        intReceiptEdit = 1;
                    }

                    if (chkDeleteReceipt.IsChecked == true)
                    {
                        intReceiptDelete = 1;
                    }

                    if (chkPrintReceipt.IsChecked == true)
                    {
                        intReceiptPrint = 1;
                    }

                    // Payment rights come from the PaymentBill boxes and are written to payment_*.
                    if (chkViewPaymentBill.IsChecked == true)
                    {
                        intPaymentView = 1;
                    }

                    if (chkAddPaymentBill.IsChecked == true)
                    {
                        intPaymentAdd = 1;
                    }

                    if (chkEditPaymentBill.IsChecked == true)
                    {
                        intPaymentEdit = 1;
                    }

                    if (chkDeletePaymentBill.IsChecked == true)
                    {
                        intPaymentDelete = 1;
                    }

                    if (chkPrintPaymentBill.IsChecked == true)
                    {
                        intPaymentPrint = 1;
                    }

                    // Statements and due lists have only view and export.
                    if (chkViewCustomerStatement.IsChecked == true)
                    {
                        intCustomerStatementView = 1;
                    }

                    if (chkExportCustomerStatement.IsChecked == true)
                    {
                        intCustomerStatementExport = 1;
                    }

                    if (chkViewCustomerDue.IsChecked == true)
                    {
                        intCustomerDueView = 1;
                    }

                    if (chkExportCustomerDue.IsChecked == true)
                    {
                        intCustomerDueExport = 1;
                    }

                    // The supplier-statement boxes are disabled and cleared by ReceiveData and
                    // chkViewCost_Unchecked whenever view cost is off. This block doesn't test
                    // chkViewCost itself and relies on that state. Example: view cost unchecked
                    // leaves both boxes unchecked, so both flags stay 0 even with chkFundM on.
                    if (chkViewSupplierStatement.IsChecked == true)
                    {
                        intSupplierStatementView = 1;
                    }

                    if (chkExportSupplierStatement.IsChecked == true)
                    {
                        intSupplierStatementExport = 1;
                    }

                    if (chkViewSupplierDue.IsChecked == true)
                    {
                        intSupplierDueView = 1;
                    }

                    if (chkExportSupplierDue.IsChecked == true)
                    {
                        intSupplierDueExport = 1;
                    }

                    // Income and expense document rights have four flags each and no print.
                    if (chkViewIncome.IsChecked == true)
                    {
                        intIncomeView = 1;
                    }

                    if (chkAddIncome.IsChecked == true)
                    {
                        intIncomeAdd = 1;
                    }

                    if (chkEditIncome.IsChecked == true)
                    {
                        intIncomeEdit = 1;
                    }

                    if (chkDeleteIncome.IsChecked == true)
                    {
                        intIncomeDelete = 1;
                    }

                    if (chkViewExpense.IsChecked == true)
                    {
                        intExpenseView = 1;
                    }

                    if (chkAddExpense.IsChecked == true)
                    {
                        intExpenseAdd = 1;
                    }

                    if (chkEditExpense.IsChecked == true)
                    {
                        intExpenseEdit = 1;
                    }

                    if (chkDeleteExpense.IsChecked == true)
                    {
                        intExpenseDelete = 1;
                    }

                    // Running-account view and export close the fund block.
                    if (chkViewRunningAccount.IsChecked == true)
                    {
                        intRunningAccountView = 1;
                    }

                    if (chkExportRunningAccount.IsChecked == true)
                    {
                        intRunningAccountExport = 1;
                    }
                }

                // Base-data master box. Warehouse, goods, category, spec, customer, supplier, SA
                // and income/expense category flags are all read only while it is checked.
                if (chkBaseData.IsChecked == true)
                {
                    intEnabledBaseDataM = 1;

                    if (chkViewWarehouse.IsChecked == true)
                    {
                        intWarehouseView = 1;
                    }

                    if (chkAddWarehouse.IsChecked == true)
                    {
                        intWarehouseAdd = 1;
                    }

                    if (chkEditWarehouse.IsChecked == true)
                    {
                        intWarehouseEdit = 1;
                    }

                    if (chkDeleteWarehouse.IsChecked == true)
                    {
                        intWarehouseDelete = 1;
                    }

                    // Goods have six rights, including import and export.
                    if (chkViewGoods.IsChecked == true)
                    {
                        intGoodsView = 1;
                    }

                    if (chkAddGoods.IsChecked == true)
                    {
                        intGoodsAdd = 1;
                    }

                    if (chkEditGoods.IsChecked == true)
                    {
                        intGoodsEdit = 1;
                    }

                    if (chkDeleteGoods.IsChecked == true)
                    {
                        intGoodsDelete = 1;
                    }

                    if (chkImportGoods.IsChecked == true)
                    {
                        intGoodsImport = 1;
                    }

                    if (chkExportGoods.IsChecked == true)
                    {
                        intGoodsExport = 1;
                    }

                    // Goods-category rights have four flags and no import or export.
                    if (chkViewGoodsCategory.IsChecked == true)
                    {
                        intGoodsCategoryView = 1;
                    }

                    if (chkAddGoodsCategory.IsChecked == true)
                    {
                        intGoodsCategoryAdd = 1;
                    }

                    if (chkEditGoodsCategory.IsChecked == true)
                    {
                        intGoodsCategoryEdit = 1;
                    }

                    if (chkDeleteGoodsCategory.IsChecked == true)
                    {
                        intGoodsCategoryDelete = 1;
                    }

                    // Spec rights go to the spec_* columns.
                    if (chkViewSpec.IsChecked == true)
                    {
                        intSpecView = 1;
                    }

                    if (chkAddSpec.IsChecked == true)
                    {
                        intSpecAdd = 1;
                    }

                    if (chkEditSpec.IsChecked == true)
                    {
                        intSpecEdit = 1;
                    }

                    if (chkDeleteSpec.IsChecked == true)
                    {
                        intSpecDelete = 1;
                    }

                    // Customer boxes are read here for view, add, edit, delete and import.
                    if (chkViewCustomer.IsChecked == true)
                    {
                        intCustomerView = 1;
                    }

                    if (chkAddCustomer.IsChecked == true)
                    {
                        intCustomerAdd = 1;
                    }

                    if (chkEditCustomer.IsChecked == true)
                    {
                        intCustomerEdit = 1;
                    }

                    if (chkDeleteCustomer.IsChecked == true)
                    {
                        intCustomerDelete = 1;
                    }

                    if (chkImportCustomer.IsChecked == true)
                    {
                        intCustomerImport = 1;
                    }

                    // Supplier boxes are read here for view, add, edit, delete and import.
                    if (chkViewSupplier.IsChecked == true)
                    {
                        intSupplierView = 1;
                    }

                    if (chkAddSupplier.IsChecked == true)
                    {
                        intSupplierAdd = 1;
                    }

                    if (chkEditSupplier.IsChecked == true)
                    {
                        intSupplierEdit = 1;
                    }

                    if (chkDeleteSupplier.IsChecked == true)
                    {
                        intSupplierDelete = 1;
                    }

                    if (chkImportSupplier.IsChecked == true)
                    {
                        intSupplierImport = 1;
                    }

                    // SA rights, read from the four SA boxes.
                    if (chkViewSA.IsChecked == true)
                    {
                        intSAView = 1;
                    }

                    if (chkAddSA.IsChecked == true)
                    {
                        intSAAdd = 1;
                    }

                    if (chkEditSA.IsChecked == true)
                    {
                        intSAEdit = 1;
                    }

                    if (chkDeleteSA.IsChecked == true)
                    {
                        intSADelete = 1;
                    }

                    // Income-category and then expense-category rights, four each.
                    if (chkViewIncomeCategory.IsChecked == true)
                    {
                        intIncomeCategoryView = 1;
                    }

                    if (chkAddIncomeCategory.IsChecked == true)
                    {
                        intIncomeCategoryAdd = 1;
                    }

                    if (chkEditIncomeCategory.IsChecked == true)
                    {
                        intIncomeCategoryEdit = 1;
                    }

                    if (chkDeleteIncomeCategory.IsChecked == true)
                    {
                        intIncomeCategoryDelete = 1;
                    }

                    if (chkViewExpenseCategory.IsChecked == true)
                    {
                        intExpenseCategoryView = 1;
                    }

                    if (chkAddExpenseCategory.IsChecked == true)
                    {
                        intExpenseCategoryAdd = 1;
                    }

                    if (chkEditExpenseCategory.IsChecked == true)
                    {
                        intExpenseCategoryEdit = 1;
                    }

                    if (chkDeleteExpenseCategory.IsChecked == true)
                    {
                        intExpenseCategoryDelete = 1;
                    }
                }

                // Settings master box. Its panel is spAllSettings.
                if (chkSettings.IsChecked == true)
                {
                    intEnabledSettingsM = 1;

                    if (chkViewCompanyInfo.IsChecked == true)
                    {
                        intCompanyInfoView = 1;
                    }

                    if (chkEditCompanyInfo.IsChecked == true)
                    {
                        intCompanyInfoEdit = 1;
                    }

                    if (chkViewSysPara.IsChecked == true)
                    {
                        intSysParaView = 1;
                    }

                    if (chkEditSysPara.IsChecked == true)
                    {
                        intSysParaEdit = 1;
                    }

                    if (chkViewStartLetters.IsChecked == true)
                    {
                        intVoucherStartLettersView = 1;
                    }

                    if (chkEditStartLetters.IsChecked == true)
                    {
                        intVoucherStartLettersEdit = 1;
                    }

                    // User-management rights have four flags.
                    if (chkViewUser.IsChecked == true)
                    {
                        intUserView = 1;
                    }

                    if (chkAddUser.IsChecked == true)
                    {
                        intUserAdd = 1;
                    }

                    if (chkEditUser.IsChecked == true)
                    {
                        intUserEdit = 1;
                    }

                    if (chkDeleteUser.IsChecked == true)
                    {
                        intUserDelete = 1;
                    }

                    // Print templates have only an edit right, mapped to print_template_edit.
                    if (chkEditPrintTemplateSettings.IsChecked == true)
                    {
                        intPrintTemplateEdit = 1;
                    }
                }

                // Builds one UPDATE by concatenation. Each flag is an int that is only ever 0 or
                // 1, and the id goes through long.Parse, so apart from the fixed keywords and
                // column names the text contains only digits and commas. Example: for id "42" with
                // only view cost checked, the statement starts "update user set
                // view_cost=1,view_profit=0" and ends " where user_id=42". Column order here
                // differs from the order of the checks above, which has no effect. Any return of 0
                // or more counts as done.
                if (MyClass.MysqlClass.ExecuteSQL("update user set view_cost=" + intViewCost
                    + ",view_profit=" + intViewProfit
                    + ",edit_other_voucher=" + intEditVoucherCreatedByOthers

                    + ",enabled_sales_m=" + intEnabledSalesM

                    + ",ep_view=" + intEPView
                    + ",ep_edit=" + intEPEdit
                    + ",ep_delete=" + intEPDelete

                    + ",sq_view=" + intSQView
                    + ",sq_add=" + intSQAdd
                    + ",sq_edit=" + intSQEdit
                    + ",sq_delete=" + intSQDelete
                    + ",sq_print=" + intSQPrint

                    + ",so_view=" + intSOView
                    + ",so_add=" + intSOAdd
                    + ",so_edit=" + intSOEdit
                    + ",so_delete=" + intSODelete
                    + ",so_print=" + intSOPrint

                    + ",sb_view=" + intSBView
                    + ",sb_add=" + intSBAdd
                    + ",sb_edit=" + intSBEdit
                    + ",sb_delete=" + intSBDelete
                    + ",sb_print=" + intSBPrint

                    + ",sales_statistics_by_goods_view=" + intSSByGoodsView
                    + ",sales_statistics_by_goods_export=" + intSSByGoodsExport

                    + ",sales_performance_view=" + intSalesPerformanceView
                    + ",sales_performance_export=" + intSalesPerformanceExport

                    + ",enabled_purchase_m=" + intEnabledPurchaseM

                    + ",po_view=" + intPOView
                    + ",po_add=" + intPOAdd
                    + ",po_edit=" + intPOEdit
                    + ",po_delete=" + intPODelete
                    + ",po_print=" + intPOPrint

                    + ",pi_view=" + intPIView
                    + ",pi_add=" + intPIAdd
                    + ",pi_edit=" + intPIEdit
                    + ",pi_delete=" + intPIDelete
                    + ",pi_print=" + intPIPrint

                    + ",enabled_inventory_m=" + intEnabledInventoryM

                    + ",stock_transfer_view=" + intInventoryTransView
                    + ",stock_transfer_add=" + intInventoryTransAdd
                    + ",stock_transfer_edit=" + intInventoryTransEdit
                    + ",stock_transfer_delete=" + intInventoryTransDelete
                    + ",stock_transfer_print=" + intInventoryTransPrint

                    + ",internal_stockin_view=" + intIsView
                    + ",internal_stockin_add=" + intIsAdd
                    + ",internal_stockin_edit=" + intIsEdit
                    + ",internal_stockin_delete=" + intIsDelete
                    + ",internal_stockin_print=" + intIsPrint

                    + ",internal_stockout_view=" + intOSView
                    + ",internal_stockout_add=" + intOSAdd
                    + ",internal_stockout_edit=" + intOSEdit
                    + ",internal_stockout_delete=" + intOSDelete
                    + ",internal_stockout_print=" + intOSPrint

                    + ",stock_count_view=" + intStockCountView
                    + ",stock_count_add=" + intStockCountAdd
                    + ",stock_count_edit=" + intStockCountEdit
                    + ",stock_count_delete=" + intStockCountDelete
                    + ",stock_count_import=" + intStockCountImport
                    + ",stock_count_export=" + intStockCountExport
                    + ",stock_statistics_view=" + intStockViewReport

                    + ",enabled_fund_m=" + intEnabledFundM

                    + ",receipt_view=" + intReceiptView
                    + ",receipt_add=" + intReceiptAdd
                    + ",receipt_edit=" + intReceiptEdit
                    + ",receipt_delete=" + intReceiptDelete
                    + ",receipt_print=" + intReceiptPrint

                    + ",payment_view=" + intPaymentView
                    + ",payment_add=" + intPaymentAdd
                    + ",payment_edit=" + intPaymentEdit
                    + ",payment_delete=" + intPaymentDelete
                    + ",payment_print=" + intPaymentPrint

                    + ",customer_statement_view=" + intCustomerStatementView
                    + ",customer_statement_export=" + intCustomerStatementExport

                    + ",supplier_statement_view=" + intSupplierStatementView
                    + ",supplier_statement_export=" + intSupplierStatementExport

                    + ",customer_due_view=" + intCustomerDueView
                    + ",customer_due_export=" + intCustomerDueExport

                    + ",supplier_due_view=" + intSupplierDueView
                    + ",supplier_due_export=" + intSupplierDueExport

                    + ",running_account_view=" + intRunningAccountView
                    + ",running_account_export=" + intRunningAccountExport

                    + ",enabled_base_data_m=" + intEnabledBaseDataM

                    + ",warehouse_view=" + intWarehouseView
                    + ",warehouse_add=" + intWarehouseAdd
                    + ",warehouse_edit=" + intWarehouseEdit
                    + ",warehouse_delete=" + intWarehouseDelete

                    + ",goods_view=" + intGoodsView
                    + ",goods_add=" + intGoodsAdd
                    + ",goods_edit=" + intGoodsEdit
                    + ",goods_delete=" + intGoodsDelete
                    + ",goods_import=" + intGoodsImport
                    + ",goods_export=" + intGoodsExport

                    + ",goods_category_view=" + intGoodsCategoryView
                    + ",goods_category_add=" + intGoodsCategoryAdd
                    + ",goods_category_edit=" + intGoodsCategoryEdit
                    + ",goods_category_delete=" + intGoodsCategoryDelete

                    + ",spec_view=" + intSpecView
                    + ",spec_add=" + intSpecAdd
                    + ",spec_edit=" + intSpecEdit
                    + ",spec_delete=" + intSpecDelete

                    + ",customer_view=" + intCustomerView
                    + ",customer_add=" + intCustomerAdd
                    + ",customer_edit=" + intCustomerEdit
                    + ",customer_delete=" + intCustomerDelete
                    + ",customer_import=" + intCustomerImport
                    + ",customer_export=" + intCustomerExport

                    + ",supplier_view=" + intSupplierView
                    + ",supplier_add=" + intSupplierAdd
                    + ",supplier_edit=" + intSupplierEdit
                    + ",supplier_delete=" + intSupplierDelete
                    + ",supplier_import=" + intSupplierImport
                    + ",supplier_export=" + intSupplierExport

                    + ",sa_view=" + intSAView
                    + ",sa_add=" + intSAAdd
                    + ",sa_edit=" + intSAEdit
                    + ",sa_delete=" + intSADelete

                    + ",income_category_view=" + intIncomeCategoryView
                    + ",income_category_add=" + intIncomeCategoryAdd
                    + ",income_category_edit=" + intIncomeCategoryEdit
                    + ",income_category_delete=" + intIncomeCategoryDelete

                    + ",expense_category_view=" + intExpenseCategoryView
                    + ",expense_category_add=" + intExpenseCategoryAdd
                    + ",expense_category_edit=" + intExpenseCategoryEdit
                    + ",expense_category_delete=" + intExpenseCategoryDelete

                    + ",income_view=" + intIncomeView
                    + ",income_add=" + intIncomeAdd
                    + ",income_edit=" + intIncomeEdit
                    + ",income_delete=" + intIncomeDelete

                    + ",expense_view=" + intExpenseView
                    + ",expense_add=" + intExpenseAdd
                    + ",expense_edit=" + intExpenseEdit
                    + ",expense_delete=" + intExpenseDelete

                    + ",enabled_settings_m=" + intEnabledSettingsM

                    + ",sys_para_view=" + intSysParaView
                    + ",sys_para_edit=" + intSysParaEdit

                    + ",company_info_view=" + intCompanyInfoView
                    + ",company_info_edit=" + intCompanyInfoEdit

                    + ",voucher_start_letters_view=" + intVoucherStartLettersView
                    + ",voucher_start_letters_edit=" + intVoucherStartLettersEdit

                    + ",user_view=" + intUserView
                    + ",user_add=" + intUserAdd
                    + ",user_edit=" + intUserEdit
                    + ",user_delete=" + intUserDelete

                    + ",print_template_edit=" + intPrintTemplateEdit

                    + " where user_id=" + long.Parse(mstrUserID)) >= 0)
                {
                    // This text is shown for a return of 0 as well as for positive counts. The two
                    // login handlers below require a result above 0 before they report anything.
                    MessageBox.Show(MyClass.PblFunction.ReadTextFromLanguage("30014"));
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the id parse, from ExecuteSQL or from reading the controls end
                // here and are shown. The finally block still runs CloseCnn afterwards.
                MessageBox.Show(ex.Message);
            }
            finally
            {
                MyClass.MysqlClass.CloseCnn();
            }
        }

        /// <summary>
        /// Shows the login state and offers the opposite action. A value of 1 means blocked: the
        /// status reads the key-10348 text and only the allow button is visible. Any other value,
        /// such as 0 or 2, is treated as not blocked: the status reads the key-10349 text and only
        /// the forbid button is visible. ReceiveData calls this with the stored forbid_login, and
        /// the two toggle handlers call it after their update, so the buttons follow the last value
        /// read or written.
        /// </summary>
        private void ShowUserStatus(int intForbidLogin)
        {
            if (intForbidLogin == 1)
            {
                txtStatus.Text = MyClass.PblFunction.ReadTextFromLanguage("10348");
                btnForbidLogin.Visibility = Visibility.Collapsed;
                btnAllowLogin.Visibility = Visibility.Visible;
            }
            else
            {
                txtStatus.Text = MyClass.PblFunction.ReadTextFromLanguage("10349");
                btnForbidLogin.Visibility = Visibility.Visible;
                btnAllowLogin.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Loads the user with the given id and copies that row into the form, setting each
        /// checkbox, each module panel's visibility and the login status. The query runs on
        /// MyClass.MysqlClass.Connection as it stands. This method neither opens nor closes that
        /// connection; it closes only its own reader.
        /// </summary>
        public void ReceiveData(string strUserID)
        {
            // Declared outside the try block so the finally block can close the reader whether
            // ExecuteReader or a later parse throws.
            MySqlDataReader rst = null;

            try
            {
                // The id is stored before the query runs, so a failed read still leaves it in
                // place for later saves and login toggles.
                mstrUserID = strUserID;

                // The id is bound as a parameter here, whereas the UPDATE statements in this class
                // splice in a value parsed to long.
                MySqlCommand cmd = new MySqlCommand("select * from user where user_id=@user_id", MyClass.MysqlClass.Connection);
                cmd.Parameters.AddWithValue("@user_id", strUserID);
                // ExecuteReader throws if the shared connection isn't open, and the exception
                // lands in the catch below with nothing on the form changed.
                rst = cmd.ExecuteReader();
                // Reads at most the first row. If no row has this id, no control is touched, and
                // the form keeps whatever it showed for the previous user while mstrUserID already
                // holds the new id.
                if (rst.Read())
                {
                    txtUsername.Text = rst["username"].ToString();
                    txtFullname.Text = rst["fullname"].ToString();

                    // forbid_login goes through int.Parse, so a NULL or non-numeric value throws
                    // here before any checkbox is set.
                    ShowUserStatus(int.Parse(rst["forbid_login"].ToString()));

                    // Every flag column is turned into a checkbox state the same way: only the
                    // integer 1 checks the box, and any other number, such as 0, 2 or -1, unchecks
                    // it. A NULL column or text that isn't an integer makes int.Parse throw. The
                    // catch then shows the error and every later control is left as it was, so the
                    // form can end up half loaded.
                    if (int.Parse(rst["view_cost"].ToString()) == 1)
                    {
                        chkViewCost.IsChecked = true;
                    }
                    else
                    {
                        chkViewCost.IsChecked = false;
                    }

                    if (int.Parse(rst["view_profit"].ToString()) == 1)
                    {
                        chkViewProfit.IsChecked = true;
                    }
                    else
                    {
                        chkViewProfit.IsChecked = false;
                    }

                    if (int.Parse(rst["edit_other_voucher"].ToString()) == 1)
                    {
                        chkEditVoucherCreatedByOthers.IsChecked = true;
                    }
                    else
                    {
                        chkEditVoucherCreatedByOthers.IsChecked = false;
                    }

                    // Module columns set both the master box and its panel's visibility here,
                    // matching what chkSalesM_Checked and chkSalesM_Unchecked do on a click, so
                    // box and panel agree after loading.
                    if (int.Parse(rst["enabled_sales_m"].ToString()) == 1)
                    {
                        chkSalesM.IsChecked = true;
                        spAllSaleM.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        chkSalesM.IsChecked = false;
                        spAllSaleM.Visibility = Visibility.Collapsed;
                    }

                    // Finer sales rights are loaded even when enabled_sales_m is 0. They sit
                    // checked or unchecked inside the collapsed panel, and btnSave_Click writes
                    // them as 0 unless the master box is turned on before saving.
                    if (int.Parse(rst["ep_view"].ToString()) == 1)
                    {
                        chkViewEP.IsChecked = true;
                    }
                    else
                    {
                        chkViewEP.IsChecked = false;
                    }

                    if (int.Parse(rst["ep_edit"].ToString()) == 1)
                    {
                        chkEditEP.IsChecked = true;
                    }
                    else
                    {
                        chkEditEP.IsChecked = false;
                    }

                    if (int.Parse(rst["ep_delete"].ToString()) == 1)
                    {
                        chkDeleteEP.IsChecked = true;
                    }
                    else
                    {
                        chkDeleteEP.IsChecked = false;
                    }

                    // SQ columns fill the boxes ending in Sq.
                    if (int.Parse(rst["sq_view"].ToString()) == 1)
                    {
                        chkViewSq.IsChecked = true;
                    }
                    else
                    {
                        chkViewSq.IsChecked = false;
                    }

                    if (int.Parse(rst["sq_add"].ToString()) == 1)
                    {
                        chkAddSq.IsChecked = true;
                    }
                    else
                    {
                        chkAddSq.IsChecked = false;
                    }

                    if (int.Parse(rst["sq_edit"].ToString()) == 1)
                    {
                        chkEditSq.IsChecked = true;
                    }
                    else
                    {
                        chkEditSq.IsChecked = false;
                    }

                    if (int.Parse(rst["sq_delete"].ToString()) == 1)
                    {
                        chkDeleteSq.IsChecked = true;
                    }
                    else
                    {
                        chkDeleteSq.IsChecked = false;
                    }

                    if (int.Parse(rst["sq_print"].ToString()) == 1)
                    {
                        chkPrintSq.IsChecked = true;
                    }
                    else
                    {
                        chkPrintSq.IsChecked = false;
                    }

                    // SO columns fill the SalesOrder boxes.
                    if (int.Parse(rst["so_view"].ToString()) == 1)
                    {
                        chkViewSalesOrder.IsChecked = true;
                    }
                    else
                    {
                        chkViewSalesOrder.IsChecked = false;
                    }

                    if (int.Parse(rst["so_add"].ToString()) == 1)
                    {
                        chkAddSalesOrder.IsChecked = true;
                    }
                    else
                    {
                        chkAddSalesOrder.IsChecked = false;
                    }

                    if (int.Parse(rst["so_edit"].ToString()) == 1)
                    {
                        chkEditSalesOrder.IsChecked = true;
                    }
                    else
                    {
                        chkEditSalesOrder.IsChecked = false;
                    }

                    if (int.Parse(rst["so_delete"].ToString()) == 1)
                    {
                        chkDeleteSalesOrder.IsChecked = true;
                    }
                    else
                    {
                        chkDeleteSalesOrder.IsChecked = false;
                    }

                    if (int.Parse(rst["so_print"].ToString()) == 1)
                    {
                        chkPrintSalesOrder.IsChecked = true;
                    }
                    else
                    {
                        chkPrintSalesOrder.IsChecked = false;
                    }

                    // SB columns fill the SalesBill boxes.
                    if (int.Parse(rst["sb_view"].ToString()) == 1)
                    {
                        chkViewSalesBill.IsChecked = true;
                    }
                    else
                    {
                        chkViewSalesBill.IsChecked = false;
                    }

                    if (int.Parse(rst["sb_add"].ToString()) == 1)
                    {
                        chkAddSalesBill.IsChecked = true;
                    }
                    else
                    {
                        chkAddSalesBill.IsChecked = false;
                    }

                    if (int.Parse(rst["sb_edit"].ToString()) == 1)
                    {
                        chkEditSalesBill.IsChecked = true;
                    }
                    else
                    {
                        chkEditSalesBill.IsChecked = false;
                    }

                    if (int.Parse(rst["sb_delete"].ToString()) == 1)
                    {
                        chkDeleteSalesBill.IsChecked = true;
                    }
                    else
                    {
                        chkDeleteSalesBill.IsChecked = false;
                    }

                    if (int.Parse(rst["sb_print"].ToString()) == 1)
                    {
                        chkPrintSalesBill.IsChecked = true;
                    }
                    else
                    {
                        chkPrintSalesBill.IsChecked = false;
                    }

                    // Statistics and performance boxes are loaded from their own columns here but
                    // are gated by chkSalesM when saving.
                    if (int.Parse(rst["sales_statistics_by_goods_view"].ToString()) == 1)
                    {
                        chkViewSSByGoods.IsChecked = true;
                    }
                    else
                    {
                        chkViewSSByGoods.IsChecked = false;
                    }

                    if (int.Parse(rst["sales_statistics_by_goods_export"].ToString()) == 1)
                    {
                        chkExportSSByGoods.IsChecked = true;
                    }
                    else
                    {
                        chkExportSSByGoods.IsChecked = false;
                    }

                    if (int.Parse(rst["sales_performance_view"].ToString()) == 1)
                    {
                        chkViewSalesPerformance.IsChecked = true;
                    }
                    else
                    {
                        chkViewSalesPerformance.IsChecked = false;
                    }

                    if (int.Parse(rst["sales_performance_export"].ToString()) == 1)
                    {
                        chkExportSalesPerformance.IsChecked = true;
                    }
                    else
                    {
                        chkExportSalesPerformance.IsChecked = false;
                    }

                    // Purchase module: the master box and spAllPurchase are set together, as
                    // chkPurchaseM_Checked and chkPurchaseM_Unchecked do.
                    if (int.Parse(rst["enabled_purchase_m"].ToString()) == 1)
                    {
                        chkPurchaseM.IsChecked = true;
                        spAllPurchase.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        chkPurchaseM.IsChecked = false;
                        spAllPurchase.Visibility = Visibility.Collapsed;
                    }

                    // PO and PI columns fill the PO and PI boxes.
                    if (int.Parse(rst["po_view"].ToString()) == 1)
                    {
                        chkViewPO.IsChecked = true;
                    }
                    else
                    {
                        chkViewPO.IsChecked = false;
                    }

                    if (int.Parse(rst["po_add"].ToString()) == 1)
                    {
                        chkAddPO.IsChecked = true;
                    }
                    else
                    {
                        chkAddPO.IsChecked = false;
                    }

                    if (int.Parse(rst["po_edit"].ToString()) == 1)
                    {
                        chkEditPO.IsChecked = true;
                    }
                    else
                    {
                        chkEditPO.IsChecked = false;
                    }

                    if (int.Parse(rst["po_delete"].ToString()) == 1)
                    {
                        chkDeletePO.IsChecked = true;
                    }
                    else
                    {
                        chkDeletePO.IsChecked = false;
                    }

                    if (int.Parse(rst["po_print"].ToString()) == 1)
                    {
                        chkPrintPO.IsChecked = true;
                    }
                    else
                    {
                        chkPrintPO.IsChecked = false;
                    }

                    if (int.Parse(rst["pi_view"].ToString()) == 1)
                    {
                        chkViewPI.IsChecked = true;
                    }
                    else
                    {
                        chkViewPI.IsChecked = false;
                    }

                    if (int.Parse(rst["pi_add"].ToString()) == 1)
                    {
                        chkAddPI.IsChecked = true;
                    }
                    else
                    {
                        chkAddPI.IsChecked = false;
                    }

                    if (int.Parse(rst["pi_edit"].ToString()) == 1)
                    {
                        chkEditPI.IsChecked = true;
                    }
                    else
                    {
                        chkEditPI.IsChecked = false;
                    }

                    if (int.Parse(rst["pi_delete"].ToString()) == 1)
                    {
                        chkDeletePI.IsChecked = true;
                    }
                    else
                    {
                        chkDeletePI.IsChecked = false;
                    }

                    if (int.Parse(rst["pi_print"].ToString()) == 1)
                    {
                        chkPrintPI.IsChecked = true;
                    }
                    else
                    {
                        chkPrintPI.IsChecked = false;
                    }

                    // Inventory module: the chkInventory box and spAllInventory are set together
                    // from enabled_inventory_m.
                    if (int.Parse(rst["enabled_inventory_m"].ToString()) == 1)
                    {
                        chkInventory.IsChecked = true;
                        spAllInventory.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        chkInventory.IsChecked = false;
                        spAllInventory.Visibility = Visibility.Collapsed;
                    }

                    // The stock_transfer_* columns fill the InventoryTrans boxes.
                    if (int.Parse(rst["stock_transfer_view"].ToString()) == 1)
                    {
                        chkViewInventoryTrans.IsChecked = true;
                    }
                    else
                    {
                        chkViewInventoryTrans.IsChecked = false;
                    }

                    if (int.Parse(rst["stock_transfer_add"].ToString()) == 1)
                    {
                        chkAddInventoryTrans.IsChecked = true;
                    }
                    else
                    {
                        chkAddInventoryTrans.IsChecked = false;
                    }

                    if (int.Parse(rst["stock_transfer_edit"].ToString()) == 1)
                    {
                        chkEditInventoryTrans.IsChecked = true;
                    }
                    else
                    {
                        chkEditInventoryTrans.IsChecked = false;
                    }

                    if (int.Parse(rst["stock_transfer_delete"].ToString()) == 1)
                    {
                        chkDeleteInventoryTrans.IsChecked = true;
                    }
                    else
                    {
                        chkDeleteInventoryTrans.IsChecked = false;
                    }

                    if (int.Parse(rst["stock_transfer_print"].ToString()) == 1)
                    {
                        chkPrintInventoryTrans.IsChecked = true;
                    }
                    else
                    {
                        chkPrintInventoryTrans.IsChecked = false;
                    }

                    // Stock-count columns, including import and export, fill the StockCount boxes.
                    if (int.Parse(rst["stock_count_view"].ToString()) == 1)
                    {
                        chkViewStockCount.IsChecked = true;
                    }
                    else
                    {
                        chkViewStockCount.IsChecked = false;
                    }

                    if (int.Parse(rst["stock_count_add"].ToString()) == 1)
                    {
                        chkAddStockCount.IsChecked = true;
                    }
                    else
                    {
                        chkAddStockCount.IsChecked = false;
                    }

                    if (int.Parse(rst["stock_count_edit"].ToString()) == 1)
                    {
                        chkEditStockCount.IsChecked = true;
                    }
                    else
                    {
                        chkEditStockCount.IsChecked = false;
                    }

                    if (int.Parse(rst["stock_count_delete"].ToString()) == 1)
                    {
                        chkDeleteStockCount.IsChecked = true;
                    }
                    else
                    {
                        chkDeleteStockCount.IsChecked = false;
                    }

                    if (int.Parse(rst["stock_count_import"].ToString()) == 1)
                    {
                        chkImprotStockCount.IsChecked = true;
                    }
                    else
                    {
                        chkImprotStockCount.IsChecked = false;
                    }

                    if (int.Parse(rst["stock_count_export"].ToString()) == 1)
                    {
                        chkExportStockCount.IsChecked = true;
                    }
                    else
                    {
                        chkExportStockCount.IsChecked = false;
                    }

                    // The internal_stockin_* columns fill the InternalStockIn boxes.
                    if (int.Parse(rst["internal_stockin_view"].ToString()) == 1)
                    {
                        chkViewInternalStockIn.IsChecked = true;
                    }
                    else
                    {
                        chkViewInternalStockIn.IsChecked = false;
                    }

                    if (int.Parse(rst["internal_stockin_add"].ToString()) == 1)
                    {
                        chkAddInternalStockIn.IsChecked = true;
                    }
                    else
                    {
                        chkAddInternalStockIn.IsChecked = false;
                    }

                    if (int.Parse(rst["internal_stockin_edit"].ToString()) == 1)
                    {
                        chkEditInternalStockIn.IsChecked = true;
                    }
                    else
                    {
                        chkEditInternalStockIn.IsChecked = false;
                    }

                    if (int.Parse(rst["internal_stockin_delete"].ToString()) == 1)
                    {
                        chkDeleteInternalStockIn.IsChecked = true;
                    }
                    else
                    {
                        chkDeleteInternalStockIn.IsChecked = false;
                    }

                    if (int.Parse(rst["internal_stockin_print"].ToString()) == 1)
                    {
                        chkPrintInternalStockIn.IsChecked = true;
                    }
                    else
                    {
                        chkPrintInternalStockIn.IsChecked = false;
                    }

                    // The internal_stockout_* columns fill the InternalStockOut boxes.
                    if (int.Parse(rst["internal_stockout_view"].ToString()) == 1)
                    {
                        chkViewInternalStockOut.IsChecked = true;
                    }
                    else
                    {
                        chkViewInternalStockOut.IsChecked = false;
                    }

                    if (int.Parse(rst["internal_stockout_add"].ToString()) == 1)
                    {
                        chkAddInternalStockOut.IsChecked = true;
                    }
                    else
                    {
                        chkAddInternalStockOut.IsChecked = false;
                    }

                    if (int.Parse(rst["internal_stockout_edit"].ToString()) == 1)
                    {
                        chkEditInternalStockOut.IsChecked = true;
                    }
                    else
                    {
                        chkEditInternalStockOut.IsChecked = false;
                    }

                    if (int.Parse(rst["internal_stockout_delete"].ToString()) == 1)
                    {
                        chkDeleteInternalStockOut.IsChecked = true;
                    }
                    else
                    {
                        chkDeleteInternalStockOut.IsChecked = false;
                    }

                    if (int.Parse(rst["internal_stockout_print"].ToString()) == 1)
                    {
                        chkPrintInternalStockOut.IsChecked = true;
                    }
                    else
                    {
                        chkPrintInternalStockOut.IsChecked = false;
                    }

                    // stock_statistics_view fills the stock report box.
                    if (int.Parse(rst["stock_statistics_view"].ToString()) == 1)
                    {
                        chkViewStockReport.IsChecked = true;
                    }
                    else
                    {
                        chkViewStockReport.IsChecked = false;
                    }

                    // Fund module: the master box and spAllFound are set together.
                    if (int.Parse(rst["enabled_fund_m"].ToString()) == 1)
                    {
                        chkFundM.IsChecked = true;
                        spAllFound.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        chkFundM.IsChecked = false;
                        spAllFound.Visibility = Visibility.Collapsed;
                    }

                    // Receipt and payment columns fill the Receipt and PaymentBill boxes.
                    if (int.Parse(rst["receipt_view"].ToString()) == 1)
                    {
                        chkViewReceipt.IsChecked = true;
                    }
                    else
                    {
                        chkViewReceipt.IsChecked = false;
                    }

                    if (int.Parse(rst["receipt_add"].ToString()) == 1)
                    {
                        chkAddReceipt.IsChecked = true;
                    }
                    else
                    {
                        chkAddReceipt.IsChecked = false;
                    }

                    if (int.Parse(rst["receipt_edit"].ToString()) == 1)
                    {
                        chkEditReceipt.IsChecked = true;
                    }
                    else
                    {
                        chkEditReceipt.IsChecked = false;
                    }

                    if (int.Parse(rst["receipt_delete"].ToString()) == 1)
                    {
                        chkDeleteReceipt.IsChecked = true;
                    }
                    else
                    {
                        chkDeleteReceipt.IsChecked = false;
                    }

                    if (int.Parse(rst["receipt_print"].ToString()) == 1)
                    {
                        chkPrintReceipt.IsChecked = true;
                    }
                    else
                    {
                        chkPrintReceipt.IsChecked = false;
                    }

                    if (int.Parse(rst["payment_view"].ToString()) == 1)
                    {
                        chkViewPaymentBill.IsChecked = true;
                    }
                    else
                    {
                        chkViewPaymentBill.IsChecked = false;
                    }

                    if (int.Parse(rst["payment_add"].ToString()) == 1)
                    {
                        chkAddPaymentBill.IsChecked = true;
                    }
                    else
                    {
                        chkAddPaymentBill.IsChecked = false;
                    }

                    if (int.Parse(rst["payment_edit"].ToString()) == 1)
                    {
                        chkEditPaymentBill.IsChecked = true;
                    }
                    else
                    {
                        chkEditPaymentBill.IsChecked = false;
                    }

                    if (int.Parse(rst["payment_delete"].ToString()) == 1)
                    {
                        chkDeletePaymentBill.IsChecked = true;
                    }
                    else
                    {
                        chkDeletePaymentBill.IsChecked = false;
                    }


                    if (int.Parse(rst["payment_print"].ToString()) == 1)
                    {
                        chkPrintPaymentBill.IsChecked = true;
                    }
                    else
                    {
                        chkPrintPaymentBill.IsChecked = false;
                    }

                    // Customer statement and due columns have no extra condition, unlike the
                    // supplier statement below.
                    if (int.Parse(rst["customer_statement_view"].ToString()) == 1)
                    {
                        chkViewCustomerStatement.IsChecked = true;
                    }
                    else
                    {
                        chkViewCustomerStatement.IsChecked = false;
                    }

                    if (int.Parse(rst["customer_statement_export"].ToString()) == 1)
                    {
                        chkExportCustomerStatement.IsChecked = true;
                    }
                    else
                    {
                        chkExportCustomerStatement.IsChecked = false;
                    }

                    if (int.Parse(rst["customer_due_view"].ToString()) == 1)
                    {
                        chkViewCustomerDue.IsChecked = true;
                    }
                    else
                    {
                        chkViewCustomerDue.IsChecked = false;
                    }

                    if (int.Parse(rst["customer_due_export"].ToString()) == 1)
                    {
                        chkExportCustomerDue.IsChecked = true;
                    }
                    else
                    {
                        chkExportCustomerDue.IsChecked = false;
                    }

                    // The supplier-statement boxes depend on view_cost from the same row. With
                    // view_cost 1 they are enabled, drawn red and loaded from their columns. With
                    // any other value they are disabled, drawn gray and unchecked regardless of
                    // what is stored. Example: view_cost 0 with supplier_statement_view 1 loads an
                    // unchecked, disabled box, so the next save writes supplier_statement_view=0.
                    if (int.Parse(rst["view_cost"].ToString()) == 1)
                    {
                        chkViewSupplierStatement.IsEnabled = true;
                        chkExportSupplierStatement.IsEnabled = true;
                        chkViewSupplierStatement.Foreground = Brushes.Red;
                        chkExportSupplierStatement.Foreground = Brushes.Red;
                        if (int.Parse(rst["supplier_statement_view"].ToString()) == 1)
                        {
                            chkViewSupplierStatement.IsChecked = true;
                        }
                        else
                        {
                            chkViewSupplierStatement.IsChecked = false;
                        }

                        if (int.Parse(rst["supplier_statement_export"].ToString()) == 1)
                        {
                            chkExportSupplierStatement.IsChecked = true;
                        }
                        else
                        {
                            chkExportSupplierStatement.IsChecked = false;
                        }
                    }
                    else
                    {
                        // Same gray, disabled and cleared state that chkViewCost_Unchecked sets on
                        // a click.
                        chkViewSupplierStatement.Foreground = Brushes.Gray;
                        chkExportSupplierStatement.Foreground = Brushes.Gray;
                        chkViewSupplierStatement.IsEnabled = false;
                        chkExportSupplierStatement.IsEnabled = false;

                        chkViewSupplierStatement.IsChecked = false;
                        chkExportSupplierStatement.IsChecked = false;
                    }

                    // Supplier due lists are not tied to view_cost; only the supplier statements
                    // are.
                    if (int.Parse(rst["supplier_due_view"].ToString()) == 1)
                    {
                        chkViewSupplierDue.IsChecked = true;
                    }
                    else
                    {
                        chkViewSupplierDue.IsChecked = false;
                    }

                    if (int.Parse(rst["supplier_due_export"].ToString()) == 1)
                    {
                        chkExportSupplierDue.IsChecked = true;
                    }
                    else
                    {
                        chkExportSupplierDue.IsChecked = false;
                    }

                    // SA columns are loaded here, between the fund and income/expense columns. The
                    // load order only decides which fields stay unset if a parse throws partway
                    // through.
                    if (int.Parse(rst["sa_view"].ToString()) == 1)
                    {
                        chkViewSA.IsChecked = true;
                    }
                    else
                    {
                        chkViewSA.IsChecked = false;
                    }

                    if (int.Parse(rst["sa_add"].ToString()) == 1)
                    {
                        chkAddSA.IsChecked = true;
                    }
                    else
                    {
                        chkAddSA.IsChecked = false;
                    }

                    if (int.Parse(rst["sa_edit"].ToString()) == 1)
                    {
                        chkEditSA.IsChecked = true;
                    }
                    else
                    {
                        chkEditSA.IsChecked = false;
                    }

                    if (int.Parse(rst["sa_delete"].ToString()) == 1)
                    {
                        chkDeleteSA.IsChecked = true;
                    }
                    else
                    {
                        chkDeleteSA.IsChecked = false;
                    }

                    // Income, expense and running-account columns fill the rest of the fund panel.
                    if (int.Parse(rst["income_view"].ToString()) == 1)
                    {
                        chkViewIncome.IsChecked = true;
                    }
                    else
                    {
                        chkViewIncome.IsChecked = false;
                    }

                    if (int.Parse(rst["income_add"].ToString()) == 1)
                    {
                        chkAddIncome.IsChecked = true;
                    }
                    else
                    {
                        chkAddIncome.IsChecked = false;
                    }

                    if (int.Parse(rst["income_edit"].ToString()) == 1)
                    {
                        chkEditIncome.IsChecked = true;
                    }
                    else
                    {
                        chkEditIncome.IsChecked = false;
                    }

                    if (int.Parse(rst["income_delete"].ToString()) == 1)
                    {
                        chkDeleteIncome.IsChecked = true;
                    }
                    else
                    {
                        chkDeleteIncome.IsChecked = false;
                    }

                    if (int.Parse(rst["expense_view"].ToString()) == 1)
                    {
                        chkViewExpense.IsChecked = true;
                    }
                    else
                    {
                        chkViewExpense.IsChecked = false;
                    }

                    if (int.Parse(rst["expense_add"].ToString()) == 1)
                    {
                        chkAddExpense.IsChecked = true;
                    }
                    else
                    {
                        chkAddExpense.IsChecked = false;
                    }

                    if (int.Parse(rst["expense_edit"].ToString()) == 1)
                    {
                        chkEditExpense.IsChecked = true;
                    }
                    else
                    {
                        chkEditExpense.IsChecked = false;
                    }

                    if (int.Parse(rst["expense_delete"].ToString()) == 1)
                    {
                        chkDeleteExpense.IsChecked = true;
                    }
                    else
                    {
                        chkDeleteExpense.IsChecked = false;
                    }

                    if (int.Parse(rst["running_account_view"].ToString()) == 1)
                    {
                        chkViewRunningAccount.IsChecked = true;
                    }
                    else
                    {
                        chkViewRunningAccount.IsChecked = false;
                    }

                    if (int.Parse(rst["running_account_export"].ToString()) == 1)
                    {
                        chkExportRunningAccount.IsChecked = true;
                    }
                    else
                    {
                        chkExportRunningAccount.IsChecked = false;
                    }

                    // Base-data module: the master box and spAllBaseData are set together.
                    if (int.Parse(rst["enabled_base_data_m"].ToString()) == 1)
                    {
                        chkBaseData.IsChecked = true;
                        spAllBaseData.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        chkBaseData.IsChecked = false;
                        spAllBaseData.Visibility = Visibility.Collapsed;
                    }


                    // Warehouse columns fill the four Warehouse boxes.
                    if (int.Parse(rst["warehouse_view"].ToString()) == 1)
                    {
                        chkViewWarehouse.IsChecked = true;
                    }
                    else
                    {
                        chkViewWarehouse.IsChecked = false;
                    }

                    if (int.Parse(rst["warehouse_add"].ToString()) == 1)
                    {
                        chkAddWarehouse.IsChecked = true;
                    }
                    else
                    {
                        chkAddWarehouse.IsChecked = false;
                    }

                    if (int.Parse(rst["warehouse_edit"].ToString()) == 1)
                    {
                        chkEditWarehouse.IsChecked = true;
                    }
                    else
                    {
                        chkEditWarehouse.IsChecked = false;
                    }

                    if (int.Parse(rst["warehouse_delete"].ToString()) == 1)
                    {
                        chkDeleteWarehouse.IsChecked = true;
                    }
                    else
                    {
                        chkDeleteWarehouse.IsChecked = false;
                    }


                    // Goods columns, including import and export, fill the Goods boxes.
                    if (int.Parse(rst["goods_view"].ToString()) == 1)
                    {
                        chkViewGoods.IsChecked = true;
                    }
                    else
                    {
                        chkViewGoods.IsChecked = false;
                    }

                    if (int.Parse(rst["goods_add"].ToString()) == 1)
                    {
                        chkAddGoods.IsChecked = true;
                    }
                    else
                    {
                        chkAddGoods.IsChecked = false;
                    }

                    if (int.Parse(rst["goods_edit"].ToString()) == 1)
                    {
                        chkEditGoods.IsChecked = true;
                    }
                    else
                    {
                        chkEditGoods.IsChecked = false;
                    }

                    if (int.Parse(rst["goods_delete"].ToString()) == 1)
                    {
                        chkDeleteGoods.IsChecked = true;
                    }
                    else
                    {
                        chkDeleteGoods.IsChecked = false;
                    }

                    if (int.Parse(rst["goods_import"].ToString()) == 1)
                    {
                        chkImportGoods.IsChecked = true;
                    }
                    else
                    {
                        chkImportGoods.IsChecked = false;
                    }

                    if (int.Parse(rst["goods_export"].ToString()) == 1)
                    {
                        chkExportGoods.IsChecked = true;
                    }
                    else
                    {
                        chkExportGoods.IsChecked = false;
                    }

                    // Goods-category and spec columns fill four boxes each.
                    if (int.Parse(rst["goods_category_view"].ToString()) == 1)
                    {
                        chkViewGoodsCategory.IsChecked = true;
                    }
                    else
                    {
                        chkViewGoodsCategory.IsChecked = false;
                    }

                    if (int.Parse(rst["goods_category_add"].ToString()) == 1)
                    {
                        chkAddGoodsCategory.IsChecked = true;
                    }
                    else
                    {
                        chkAddGoodsCategory.IsChecked = false;
                    }

                    if (int.Parse(rst["goods_category_edit"].ToString()) == 1)
                    {
                        chkEditGoodsCategory.IsChecked = true;
                    }
                    else
                    {
                        chkEditGoodsCategory.IsChecked = false;
                    }

                    if (int.Parse(rst["goods_category_delete"].ToString()) == 1)
                    {
                        chkDeleteGoodsCategory.IsChecked = true;
                    }
                    else
                    {
                        chkDeleteGoodsCategory.IsChecked = false;
                    }

                    if (int.Parse(rst["spec_view"].ToString()) == 1)
                    {
                        chkViewSpec.IsChecked = true;
                    }
                    else
                    {
                        chkViewSpec.IsChecked = false;
                    }

                    if (int.Parse(rst["spec_add"].ToString()) == 1)
                    {
                        chkAddSpec.IsChecked = true;
                    }
                    else
                    {
                        chkAddSpec.IsChecked = false;
                    }

                    if (int.Parse(rst["spec_edit"].ToString()) == 1)
                    {
                        chkEditSpec.IsChecked = true;
                    }
                    else
                    {
                        chkEditSpec.IsChecked = false;
                    }

                    if (int.Parse(rst["spec_delete"].ToString()) == 1)
                    {
                        chkDeleteSpec.IsChecked = true;
                    }
                    else
                    {
                        chkDeleteSpec.IsChecked = false;
                    }

                    // Customer columns fill the view, add, edit, delete and import boxes.
                    if (int.Parse(rst["customer_view"].ToString()) == 1)
                    {
                        chkViewCustomer.IsChecked = true;
                    }
                    else
                    {
                        chkViewCustomer.IsChecked = false;
                    }

                    if (int.Parse(rst["customer_add"].ToString()) == 1)
                    {
                        chkAddCustomer.IsChecked = true;
                    }
                    else
                    {
                        chkAddCustomer.IsChecked = false;
                    }

                    if (int.Parse(rst["customer_edit"].ToString()) == 1)
                    {
                        chkEditCustomer.IsChecked = true;
                    }
                    else
                    {
                        chkEditCustomer.IsChecked = false;
                    }

                    if (int.Parse(rst["customer_delete"].ToString()) == 1)
                    {
                        chkDeleteCustomer.IsChecked = true;
                    }
                    else
                    {
                        chkDeleteCustomer.IsChecked = false;
                    }

                    if (int.Parse(rst["customer_import"].ToString()) == 1)
                    {
                        chkImportCustomer.IsChecked = true;
                    }
                    else
                    {
                        chkImportCustomer.IsChecked = false;
                    }

                    // Supplier columns fill the view, add, edit, delete and import boxes.
                    if (int.Parse(rst["supplier_view"].ToString()) == 1)
                    {
                        chkViewSupplier.IsChecked = true;
                    }
                    else
                    {
                        chkViewSupplier.IsChecked = false;
                    }

                    if (int.Parse(rst["supplier_add"].ToString()) == 1)
                    {
                        chkAddSupplier.IsChecked = true;
                    }
                    else
                    {
                        chkAddSupplier.IsChecked = false;
                    }

                    if (int.Parse(rst["supplier_edit"].ToString()) == 1)
                    {
                        chkEditSupplier.IsChecked = true;
                    }
                    else
                    {
                        chkEditSupplier.IsChecked = false;
                    }

                    if (int.Parse(rst["supplier_delete"].ToString()) == 1)
                    {
                        chkDeleteSupplier.IsChecked = true;
                    }
                    else
                    {
                        chkDeleteSupplier.IsChecked = false;
                    }

                    if (int.Parse(rst["supplier_import"].ToString()) == 1)
                    {
                        chkImportSupplier.IsChecked = true;
                    }
                    else
                    {
                        chkImportSupplier.IsChecked = false;
                    }

                    // Income- and expense-category columns fill their four boxes each.
                    if (int.Parse(rst["income_category_view"].ToString()) == 1)
                    {
                        chkViewIncomeCategory.IsChecked = true;
                    }
                    else
                    {
                        chkViewIncomeCategory.IsChecked = false;
                    }


                    if (int.Parse(rst["income_category_add"].ToString()) == 1)
                    {
                        chkAddIncomeCategory.IsChecked = true;
                    }
                    else
                    {
                        chkAddIncomeCategory.IsChecked = false;
                    }

                    if (int.Parse(rst["income_category_edit"].ToString()) == 1)
                    {
                        chkEditIncomeCategory.IsChecked = true;
                    }
                    else
                    {
                        chkEditIncomeCategory.IsChecked = false;
                    }

                    if (int.Parse(rst["income_category_delete"].ToString()) == 1)
                    {
                        chkDeleteIncomeCategory.IsChecked = true;
                    }
                    else
                    {
                        chkDeleteIncomeCategory.IsChecked = false;
                    }


                    if (int.Parse(rst["expense_category_view"].ToString()) == 1)
                    {
                        chkViewExpenseCategory.IsChecked = true;
                    }
                    else
                    {
                        chkViewExpenseCategory.IsChecked = false;
                    }


                    if (int.Parse(rst["expense_category_add"].ToString()) == 1)
                    {
                        chkAddExpenseCategory.IsChecked = true;
                    }
                    else
                    {
                        chkAddExpenseCategory.IsChecked = false;
                    }

                    if (int.Parse(rst["expense_category_edit"].ToString()) == 1)
                    {
                        chkEditExpenseCategory.IsChecked = true;
                    }
                    else
                    {
                        chkEditExpenseCategory.IsChecked = false;
                    }

                    if (int.Parse(rst["expense_category_delete"].ToString()) == 1)
                    {
                        chkDeleteExpenseCategory.IsChecked = true;
                    }
                    else
                    {
                        chkDeleteExpenseCategory.IsChecked = false;
                    }

                    // Settings module: the master box and spAllSettings are set together.
                    if (int.Parse(rst["enabled_settings_m"].ToString()) == 1)
                    {
                        chkSettings.IsChecked = true;
                        spAllSettings.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        chkSettings.IsChecked = false;
                        spAllSettings.Visibility = Visibility.Collapsed;
                    }


                    // Company info, system parameter and voucher start letter columns fill
                    // view/edit pairs.
                    if (int.Parse(rst["company_info_view"].ToString()) == 1)
                    {
                        chkViewCompanyInfo.IsChecked = true;
                    }
                    else
                    {
                        chkViewCompanyInfo.IsChecked = false;
                    }

                    if (int.Parse(rst["company_info_edit"].ToString()) == 1)
                    {
                        chkEditCompanyInfo.IsChecked = true;
                    }
                    else
                    {
                        chkEditCompanyInfo.IsChecked = false;
                    }


                    if (int.Parse(rst["sys_para_view"].ToString()) == 1)
                    {
                        chkViewSysPara.IsChecked = true;
                    }
                    else
                    {
                        chkViewSysPara.IsChecked = false;
                    }

                    if (int.Parse(rst["sys_para_edit"].ToString()) == 1)
                    {
                        chkEditSysPara.IsChecked = true;
                    }
                    else
                    {
                        chkEditSysPara.IsChecked = false;
                    }

                    if (int.Parse(rst["voucher_start_letters_view"].ToString()) == 1)
                    {
                        chkViewStartLetters.IsChecked = true;
                    }
                    else
                    {
                        chkViewStartLetters.IsChecked = false;
                    }

                    if (int.Parse(rst["voucher_start_letters_edit"].ToString()) == 1)
                    {
                        chkEditStartLetters.IsChecked = true;
                    }
                    else
                    {
                        chkEditStartLetters.IsChecked = false;
                    }

                    // User-management and print-template columns are the last ones loaded.
                    if (int.Parse(rst["user_view"].ToString()) == 1)
                    {
                        chkViewUser.IsChecked = true;
                    }
                    else
                    {
                        chkViewUser.IsChecked = false;
                    }

                    if (int.Parse(rst["user_add"].ToString()) == 1)
                    {
                        chkAddUser.IsChecked = true;
                    }
                    else
                    {
                        chkAddUser.IsChecked = false;
                    }

                    if (int.Parse(rst["user_edit"].ToString()) == 1)
                    {
                        chkEditUser.IsChecked = true;
                    }
                    else
                    {
                        chkEditUser.IsChecked = false;
                    }

                    if (int.Parse(rst["user_delete"].ToString()) == 1)
                    {
                        chkDeleteUser.IsChecked = true;
                    }
                    else
                    {
                        chkDeleteUser.IsChecked = false;
                    }

                    if (int.Parse(rst["print_template_edit"].ToString()) == 1)
                    {
                        chkEditPrintTemplateSettings.IsChecked = true;
                    }
                    else
                    {
                        chkEditPrintTemplateSettings.IsChecked = false;
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches query errors and parse failures alike. The message is shown and the
                // method returns with whatever fields were set up to that point.
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // Closes the reader if one was opened, because the shared connection can't run
                // another command while a reader on it is still open. This matters most after a
                // parse failure midway through the row.
                if (rst != null)
                {
                    if (!rst.IsClosed)
                    {
                        rst.Close();
                    }
                    rst = null;
                }
            }
        }

        /// <summary>
        /// Blocks login for the stored user after an OK/Cancel confirmation whose text joins two
        /// language-table entries with the full name from txtFullname. Cancel does nothing. Only
        /// when the update reports more than 0 rows does it show the key-30315 text, call
        /// UserSettings.Feedback(true) and switch the status display, so a missing row leaves the
        /// display unchanged.
        /// </summary>
        private void btnForbidLogin_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (MessageBox.Show(MyClass.PblFunction.ReadTextFromLanguage("30281") + "\n"
                    + MyClass.PblFunction.ReadTextFromLanguage("10292") + txtFullname.Text, MyClass.PblFunction.ReadTextFromLanguage("30021"),
                    MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    // The id is parsed to long before it is spliced into the SQL. A null
                    // mstrUserID, because ReceiveData has not run yet, throws here and the catch
                    // shows it.
                    if (MyClass.MysqlClass.ExecuteSQL("update user set forbid_login=1 where user_id=" + long.Parse(mstrUserID)) > 0)
                    {
                        MessageBox.Show(MyClass.PblFunction.ReadTextFromLanguage("30315"));
                        UserSettings.Feedback(true);
                        // Status is redrawn only after the stored value has changed, so the
                        // visible buttons follow the database.
                        ShowUserStatus(1);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Unblocks login for the stored user without asking for confirmation, unlike
        /// btnForbidLogin_Click. It parses the id, sets forbid_login to 0, and only on a positive
        /// count shows the key-30316 text, calls UserSettings.Feedback(true) and redraws the status
        /// as not blocked.
        /// </summary>
        private void btnAllowLogin_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (MyClass.MysqlClass.ExecuteSQL("update user set forbid_login=0 where user_id=" + long.Parse(mstrUserID)) > 0)
                {
                    MessageBox.Show(MyClass.PblFunction.ReadTextFromLanguage("30316"));
                    UserSettings.Feedback(true);
                    ShowUserStatus(0);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Module panel handlers come in pairs: each shows its panel of finer rights when the
        /// master box is checked and collapses it when unchecked. Collapsing only hides the boxes
        /// and keeps their checked state, and btnSave_Click ignores that state while the master box
        /// is off.
        /// </summary>
        private void chkSalesM_Checked(object sender, RoutedEventArgs e)
        {
            spAllSaleM.Visibility = Visibility.Visible;
        }

        private void chkSalesM_Unchecked(object sender, RoutedEventArgs e)
        {
            spAllSaleM.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Purchase panel pair; the collapsed spAllPurchase keeps its boxes' states.
        /// </summary>
        private void chkPurchaseM_Unchecked(object sender, RoutedEventArgs e)
        {
            spAllPurchase.Visibility = Visibility.Collapsed;
        }

        private void chkPurchaseM_Checked(object sender, RoutedEventArgs e)
        {
            spAllPurchase.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Inventory panel pair for spAllInventory.
        /// </summary>
        private void chkInventory_Checked(object sender, RoutedEventArgs e)
        {
            spAllInventory.Visibility = Visibility.Visible;
        }

        private void chkInventory_Unchecked(object sender, RoutedEventArgs e)
        {
            spAllInventory.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// The fund module's panel is spAllFound.
        /// </summary>
        private void chkFundM_Unchecked(object sender, RoutedEventArgs e)
        {
            spAllFound.Visibility = Visibility.Collapsed;
        }

        private void chkFundM_Checked(object sender, RoutedEventArgs e)
        {
            spAllFound.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Base-data panel pair for spAllBaseData.
        /// </summary>
        private void chkBaseData_Checked(object sender, RoutedEventArgs e)
        {
            spAllBaseData.Visibility = Visibility.Visible;
        }

        private void chkBaseData_Unchecked(object sender, RoutedEventArgs e)
        {
            spAllBaseData.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Settings panel pair for spAllSettings.
        /// </summary>
        private void chkSettings_Unchecked(object sender, RoutedEventArgs e)
        {
            spAllSettings.Visibility = Visibility.Collapsed;
        }

        private void chkSettings_Checked(object sender, RoutedEventArgs e)
        {
            spAllSettings.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Granting view cost makes the two supplier-statement boxes usable and marks them red. It
        /// doesn't check them, so after an earlier uncheck they come back unchecked until ticked
        /// again.
        /// </summary>
        private void chkViewCost_Checked(object sender, RoutedEventArgs e)
        {
            chkViewSupplierStatement.IsEnabled = true;
            chkExportSupplierStatement.IsEnabled = true;
            chkViewSupplierStatement.Foreground = Brushes.Red;
            chkExportSupplierStatement.Foreground = Brushes.Red;
        }

        /// <summary>
        /// Removing view cost disables the supplier-statement boxes, grays them and clears both, so
        /// a later save writes 0 to supplier_statement_view and supplier_statement_export.
        /// ReceiveData sets the same state when the row's view_cost isn't 1.
        /// </summary>
        private void chkViewCost_Unchecked(object sender, RoutedEventArgs e)
        {
            chkViewSupplierStatement.IsEnabled = false;
            chkExportSupplierStatement.IsEnabled = false;
            chkViewSupplierStatement.Foreground = Brushes.Gray;
            chkExportSupplierStatement.Foreground = Brushes.Gray;
            chkViewSupplierStatement.IsChecked = false;
            chkExportSupplierStatement.IsChecked = false;
        }
    }
}
