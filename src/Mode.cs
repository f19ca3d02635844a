namespace seltalor
{
    /// <summary>
    /// The operation types and tab message ids that MainWindow.OpenTab switches on.
    /// </summary>
    public static class Mode
    {
        /// <summary>
        /// What a voucher screen's ReceiveData is asked to do: 1 add, 2 edit, 3 view an existing
        /// one, 5 a bill from an order. A purchase order from sales order lines (6) stays literal,
        /// as MainWindow's case writes it.
        /// </summary>
        public static class OPType
        {
            /// <summary>
            /// ReceiveData and OpenTab compare plain ints, so a changed value must also change
            /// every literal number used for the same operation.
            /// </summary>
            public const int ADD = 1;
            public const int MODIFY = 2;
            public const int VIEW = 3;
            public const int FROM_ORDER = 5;
        }

        /// <summary>
        /// One id per tab; the module menus pass the same numbers to OpenTab.
        /// </summary>
        public static class HandlerMsgID
        {
            /// <summary>
            /// Ids come in blocks per module: sales from 1, purchase from 100, goods from 200,
            /// stock from 250, settings from 300 and transfers and counts from 350. Each value must
            /// stay unique, because OpenTab switches on the number alone.
            /// </summary>
            public const int MSG_OPEN_TAB_SQ = 1;
            public const int MSG_OPEN_TAB_SQ_QUERY = 2;
            public const int MSG_OPEN_TAB_SO = 3;
            public const int MSG_OPEN_TAB_SO_QUERY = 4;
            public const int MSG_OPEN_TAB_SO_FOLLOWUP = 5;
            /// <summary>
            /// Sales bills and their returns start at 10, and a new sales id fits below the next
            /// block so it does not collide with purchase ids.
            /// </summary>
            public const int MSG_OPEN_TAB_SB = 10;
            public const int MSG_OPEN_TAB_SBR = 11;
            public const int MSG_OPEN_TAB_SB_QUERY = 12;
            public const int MSG_OPEN_TAB_SI = 20;
            public const int MSG_OPEN_TAB_CUSTOMER = 30;
            public const int MSG_OPEN_TAB_EXCLUSIVEPRICE = 31;
            public const int MSG_OPEN_TAB_SALESSTATISTICSBYGOODS = 50;
            public const int MSG_OPEN_TAB_SALESPERFORMANCE = 52;
            public const int MSG_OPEN_TAB_CUSTOMER_STATEMENT = 53;
            public const int MSG_OPEN_TAB_GROSSPROFIT = 54;
            public const int MSG_OPEN_TAB_CUSTOMERDUE = 55;
            public const int MSG_OPEN_TAB_CUSTOMERDUEDETAIL = 56;
            public const int MSG_OPEN_TAB_SUPPLIERDUE = 57;
            public const int MSG_OPEN_TAB_SUPPLIERDUEDETAIL = 58;
            public const int MSG_OPEN_TAB_RUNNINGACCOUNT = 59;
            public const int MSG_OPEN_TAB_SUPPLIER = 100;
            public const int MSG_OPEN_TAB_PO = 101;
            public const int MSG_OPEN_TAB_PO_QUERY = 102;
            public const int MSG_OPEN_TAB_PURCHASEADVISER = 103;
            public const int MSG_OPEN_TAB_PI = 105;
            public const int MSG_OPEN_TAB_PIRETURN = 106;
            public const int MSG_OPEN_TAB_PI_QUERY = 107;
            public const int MSG_OPEN_TAB_SUPPLIER_STATEMENT = 120;
            public const int MSG_OPEN_TAB_GOODS = 200;
            public const int MSG_OPEN_TAB_GOODS_ADD = 201;
            public const int MSG_OPEN_TAB_GOODS_MODIFY = 202;
            public const int MSG_OPEN_TAB_GOODS_BATCHMODIFYPRICE = 203;
            public const int MSG_OPEN_TAB_STOCKIN = 250;
            public const int MSG_OPEN_TAB_STOCKIN_QUERY = 251;
            public const int MSG_OPEN_TAB_STOCKOUT = 252;
            public const int MSG_OPEN_TAB_STOCKOUT_QUERY = 253;
            /// <summary>
            /// Expense, income and net profit share the 250 block with stock in and out, so the
            /// next free stock id is 263.
            /// </summary>
            public const int MSG_OPEN_TAB_EXPENSE = 258;
            public const int MSG_OPEN_TAB_EXPENSE_QUERY = 259;
            public const int MSG_OPEN_TAB_INCOME = 260;
            public const int MSG_OPEN_TAB_INCOME_QUERY = 261;
            public const int MSG_OPEN_TAB_NETPROFIT = 262;
            public const int MSG_OPEN_TAB_SETTING_MYPARAMETERS = 300;
            public const int MSG_OPEN_TAB_SETTING_USERPERMISSIONSETTINGS = 301;
            public const int MSG_OPEN_TAB_SETTING_SYSPARAMETERSSETTINGS = 302;
            public const int MSG_OPEN_TAB_SETTING_PRINTTEMPLATESETTINGS = 303;
            public const int MSG_OPEN_TAB_SETTING_NUMBERINGRULES = 304;
            /// <summary>
            /// Tech support shares the settings block, so a new setting takes 306 or above.
            /// </summary>
            public const int MSG_OPEN_TAB_TECHSUPPORT = 305;
            public const int MSG_OPEN_TAB_GOODSTRANS = 350;
            public const int MSG_OPEN_TAB_GOODSTRANS_QUERY = 351;
            public const int MSG_OPEN_TAB_STOCKCOUNT = 352;
            public const int MSG_OPEN_TAB_STOCKCOUNT_QUERY = 353;
            public const int MSG_OPEN_TAB_INV = 354;
            public const int MSG_OPEN_TAB_INVDETAIL = 355;
            public const int MSG_OPEN_TAB_STOCKINTERNAL = 356;
            public const int MSG_OPEN_TAB_STOCKINTERNAL_QUERY = 357;
            public const int MSG_OPEN_TAB_STOCKOUTINTERNAL = 358;
            public const int MSG_OPEN_TAB_STOCKOUTINTERNAL_QUERY = 359;
        }
    }
}
