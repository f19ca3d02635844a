/*
 * Holds application-wide state as static fields: trial and license state, per-page refresh flags,
 * the current user, owner and language, the config files and lookup lists. The fields are mutable
 * and have no locking, so a reader sees whatever the last writer stored. MysqlClass and
 * WarehouseClass read gblnIsUsingOnlineTrial and gstrOwnerID from here.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Controls;

namespace seltalor.MyClass
{
    class Var
    {
        /// <summary>
        /// Does nothing; every member is static, so an instance carries no state.
        /// </summary>
        public Var()
        {
        }

        /// <summary>
        /// When true, MysqlClass.Connection uses its fixed trial connection string instead of the
        /// ini. The flag is only read while the connection field is null, so a change takes effect
        /// after MysqlClass.CloseCnn.
        /// </summary>
        public static bool gblnIsUsingOnlineTrial = false;
        public static int TrialDaysRemainning = 0;
        public static bool gblnHasExpired = false;
        public static bool gblnIsFromAboutPage = false;
        public static bool gblnAlreadyShowMsgForNoNeedUpgrade = false;
        /// <summary>
        /// The refresh flags are plain booleans with no change notification, so a change is seen
        /// only by code that checks the flag.
        /// </summary>
        public static bool NeedRefreshTitle_MainPage = false;
        public static bool NeedRefreshCategory_Goods = false;
        public static bool NeedRefreshGoods_Goods = false;
        public static bool NeedRefreshSpecType_GoodsEdit = false;
        public static bool NeedRefreshSpec_GoodsEdit = false;
        public static bool NeedRefreshCustomer_SQ = false;
        public static bool NeedRefreshCustomer_SO = false;
        public static bool NeedRefreshCustomer_SB = false;
        public static bool NeedRefreshCustomer_CustomerStatement = false;
        public static bool NeedRefreshCustomer_CustomerDue = false;
        public static bool NeedRefreshCustomer_GrossProfit = false;
        public static bool NeedRefreshCustomer_Receipt = false;
        public static bool NeedRefreshCustomer_SqQuery = false;
        public static bool NeedRefreshCustomer_ExclusivePrice = false;
        public static bool NeedRefreshData_ExclusivePrice = false;
        public static bool NeedRefreshSupplier_PO = false;
        public static bool NeedRefreshSupplier_PI = false;
        public static bool NeedRefreshSupplier_SupplierStatement = false;
        public static bool NeedRefreshSupplier_SupplierDue = false;
        public static bool NeedRefreshSupplier_PaymentBill = false;
        public static bool NeedRefreshSupplierDue = false;
        public static bool NeedRefreshData_CustomerDue = false;
        public static bool NeedRefreshCategory_GoodsCategory = false;

        public static bool NeedRefreshSqQuery = false;
        public static bool NeedRefreshSaleOrderQuery = false;
        public static bool NeedRefreshSaleBillQuery = false;
        public static bool NeedRefreshPurchaseAdvise = false;
        public static bool NeedRefreshPOQuery = false;
        public static bool NeedRefreshPIQuery = false;
        public static bool NeedRefreshInternalStockinQuery = false;
        public static bool NeedRefreshInternalStockoutQuery = false;
        public static bool NeedRefreshWarehouse = false;
        public static bool NeedRefreshGoodsTransferQuery = false;
        public static bool NeedRefreshStockCountQuery = false;
        public static bool NeedRefreshPaymentBillQuery = false;
        public static bool NeedRefreshReceiptQuery = false;
        public static bool NeedRefreshOtherIncomeQuery = false;
        public static bool NeedRefreshOtherExpenseQuery = false;
        public static bool NeedRefreshSA = false;

        public static int gintCurLanguageID = 0;
        public static string CategoryID = null;
        public static string CategoryName = null;
        public static int CategoryLevel = -1;
        public static System.Windows.Controls.ToolTip SmallTooltip = null;
        /// <summary>
        /// This list is separate from the WarehouseSource resource: LoadWarehouseToAppRes fills
        /// that resource and leaves this list untouched.
        /// </summary>
        public static ObservableCollection<WarehouseClass> glstWarehouse = new ObservableCollection<WarehouseClass>();
        public static bool gblnNeedToCancelImportGoods = false;
        public static bool gblnNeedToCancelImportCustomer = false;
        public static bool gblnNeedToCancelImportEP = false;
        public static bool gblnNeedToCancelImportSupplier = false;

        public static IniFile giniConfig = null;
        public static IniFile giniLocalConfig = null;
        public static UserClass gUser = null;
        /// <summary>
        /// Kept as text and passed through SqlNumber before use in SQL. The default "0" gives
        /// owner_id=0, while a non-numeric value becomes owner_id=NULL, which matches no row.
        /// </summary>
        public static string gstrOwnerID = "0";
        public static LicenseClass gLicense = null;
        public static SysPara gSysParas = null;

        /// <summary>
        /// The lookup lists start empty rather than null, so they can be enumerated before they are
        /// filled.
        /// </summary>
        public static List<IDTextClass> glstPriceLevel = new List<IDTextClass>();
        public static List<IDTextClass> glstSalesOrderStatus = new List<IDTextClass>();
        public static List<IDTextClass> glstPriceQuoteStatus = new List<IDTextClass>();
        public static List<IDTextClass> glstPOStatus = new List<IDTextClass>();
    }
}
