/*
 * Sets up the application's main window and routes all navigation through one TabControl. At
 * construction it applies the current user's module permissions, loads system parameters and
 * lookup lists, sets the title from the licence state and renames old print templates once. The
 * first tab is a module home page that the side-menu handlers swap. Every later tab is keyed by an
 * integer Tag equal to a Mode.HandlerMsgID value. OpenTab is the dispatcher: it looks up a tab by
 * that Tag, decides whether to keep its content or build a fresh user control, and passes the
 * operation type and parameters through ReceiveData. Window_Closing closes the database connection
 * and purges stale temp files.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using seltalor.MyClass;
using seltalor.Funds;
using seltalor.Sale;
using seltalor.Settings;
using seltalor.BaseDataFolder;
using seltalor.Warehouse;
using seltalor.Purchase;
using seltalor.GoodsFolder;
using MySql.Data.MySqlClient;
using System.IO;
using System.Windows.Media.Effects;

namespace seltalor
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window {
        /// <summary>
        /// Holds the message id of the OpenTab call in progress. OpenTab sets it on entry and its
        /// finally block puts it back to -1, so between calls it reads -1. CreatePOFromSO briefly
        /// copies this value into a new tab's Tag before overwriting it with the PO message id.
        /// </summary>
        public static int mintHandlerMsgID = -1;

        /// <summary>
        /// Operation type of the latest OpenTab request. It starts as ADD, but each OpenTab call
        /// overwrites it with intOPType, whose default is -1. The internal stock, transfer and
        /// stock-count cases may rewrite it to ADD. Unlike mintHandlerMsgID it is not reset
        /// afterwards, so it keeps the last request's value.
        /// </summary>
        public static int gintOPType = Mode.OPType.ADD;
        /// <summary>
        /// Free-form parameters of the latest OpenTab request, copied from strPara1 to strPara3 and
        /// left in place after the call. For document tabs gstrPara1 carries the record id used in
        /// the reuse checks. The query and detail tabs forward all three to ReceiveData.
        /// </summary>
        public static String gstrPara1 = null;
        public static String gstrPara2 = null;
        public static String gstrPara3 = null;

        /// <summary>
        /// Runs every startup step inside one try block. An exception in any step shows its message
        /// and skips all later steps, while the finally block still closes the database connection.
        /// InitializeComponent has to come first because Permission, InitCtrls and ShowSoftwareName
        /// write to named controls and to the window title.
        /// </summary>
        public MainWindow() {
            try {
                InitializeComponent();

                // Closes any connection still open before the startup steps query the database;
                // the finally block repeats the call once the steps are done.
                MysqlClass.CloseCnn();

                // Permission runs before the system parameters are loaded. It may switch the
                // language to 0 through PblFunction.LanguageChange when an activated licence lacks
                // multi-language support.
                Permission();

                //加载系统参数
                SysFunction.LoadSysParameters();

                InitCtrls();

                SysFunction.InitINIFile();

                ShowSoftwareName();

                SysFunction.InitSmallTooltip();
                // MaintainExcelTemplates reads and writes a flag in Var.giniLocalConfig.
                // LoadIDText builds its option texts through PblFunction.ReadTextFromLanguage, so
                // it runs after the language-related setup above.
                MaintainExcelTemplates();
                LoadIDText();
            }
            catch (Exception ex) {
                MessageBox.Show(ex.Message);
            }
            finally {
                // The connection is closed again whether the steps above finished or one of them
                // threw.
                MysqlClass.CloseCnn();
            }
        }

        /// <summary>
        /// Refills four shared lists of id/text options: price levels, sales order states, price
        /// quote states and purchase order states. Each list is cleared before it is filled, so a
        /// second call rebuilds it instead of appending duplicates. The ids are stored as strings
        /// of numeric codes, and the texts come from the current language table.
        /// </summary>
        private void LoadIDText()
        {
            try
            {
                //加载价格级别id选项
                Var.glstPriceLevel.Clear();
                // Each list starts with an entry whose id and text are both null, so index 0 is a
                // blank choice and real options begin at index 1. Price levels then map the ids
                // "1", "2" and "3" to their language texts.
                Var.glstPriceLevel.Add(new IDTextClass { id = null, text = null });
                Var.glstPriceLevel.Add(new IDTextClass { id = 1 .ToString(), text = PblFunction.ReadTextFromLanguage("10017") });
                Var.glstPriceLevel.Add(new IDTextClass { id = 2 .ToString(), text = PblFunction.ReadTextFromLanguage("10018") });
                Var.glstPriceLevel.Add(new IDTextClass { id = 3 .ToString(), text = PblFunction.ReadTextFromLanguage("20418") });

                //加载销售订单状态id选项
                Var.glstSalesOrderStatus.Clear();
                Var.glstSalesOrderStatus.Add(new IDTextClass { id = null, text = null });
                // Sales order states use the ids "0" to "3". Because the ids are strings, code
                // that matches an option must compare text, not integers.
                Var.glstSalesOrderStatus.Add(new IDTextClass { id = 0 .ToString(), text = PblFunction.ReadTextFromLanguage("10552") });
                Var.glstSalesOrderStatus.Add(new IDTextClass { id = 1 .ToString(), text = PblFunction.ReadTextFromLanguage("10553") });
                Var.glstSalesOrderStatus.Add(new IDTextClass { id = 2 .ToString(), text = PblFunction.ReadTextFromLanguage("10554") });
                Var.glstSalesOrderStatus.Add(new IDTextClass { id = 3 .ToString(), text = PblFunction.ReadTextFromLanguage("10555") });
                //加载销售报价状态id选项
                Var.glstPriceQuoteStatus.Clear();
                Var.glstPriceQuoteStatus.Add(new IDTextClass { id = null, text = null });
                // Quote states jump from "1" to "10", so there is no id "2" to "9". Position and
                // id do not line up: the entry at index 3 carries id "10", not "3".
                Var.glstPriceQuoteStatus.Add(new IDTextClass { id = 0 .ToString(), text = PblFunction.ReadTextFromLanguage("10568") });
                Var.glstPriceQuoteStatus.Add(new IDTextClass { id = 1 .ToString(), text = PblFunction.ReadTextFromLanguage("10569") });
                Var.glstPriceQuoteStatus.Add(new IDTextClass { id = 10 .ToString(), text = PblFunction.ReadTextFromLanguage("10570") });
                //加载采购订单状态id选项
                Var.glstPOStatus.Clear();
                Var.glstPOStatus.Add(new IDTextClass { id = null, text = null });
                // Purchase order states use the same "0" to "3" string ids as sales orders but
                // take their texts from their own language entries.
                Var.glstPOStatus.Add(new IDTextClass { id = 0 .ToString(), text = PblFunction.ReadTextFromLanguage("10573") });
                Var.glstPOStatus.Add(new IDTextClass { id = 1 .ToString(), text = PblFunction.ReadTextFromLanguage("10574") });
                Var.glstPOStatus.Add(new IDTextClass { id = 2 .ToString(), text = PblFunction.ReadTextFromLanguage("10575") });
                Var.glstPOStatus.Add(new IDTextClass { id = 3 .ToString(), text = PblFunction.ReadTextFromLanguage("10576") });
            }
            catch (Exception ex) {
                // Any exception is shown in a message box and the method stops. Lists filled
                // before the failure keep their entries, and a list that was cleared but not yet
                // refilled stays partly empty.
                MessageBox.Show(ex.Message);
                return;
            }
        }
        /// <summary>
        /// Renames legacy print template files to their new names once, and only when the current
        /// language id is 0. The ini key print_templates/already_rename_v1 records completion. It
        /// is checked first and written as 1 only after all eleven old/new pairs have been
        /// processed, so an exception part-way leaves it unset and the next start repeats the pass.
        /// For any other language nothing runs and the flag is never written.
        /// </summary>
        private void MaintainExcelTemplates()
        {
            try {
                if(Var.gintCurLanguageID == 0)
                {
                    // ReadInt falls back to 0 when the key is missing, so a fresh configuration
                    // goes on to the rename; only a stored 1 skips it.
                    if(Var.giniLocalConfig.ReadInt("print_templates", "already_rename_v1",0)==1)
                    {
                        return;
                    }
                    string strFolderName = ExcelHelper.GetPrintTemplateFolderName();
                    // The folder is Local under the application base directory plus the template
                    // folder name from ExcelHelper, ending in a backslash so file names can be
                    // appended directly. With a folder name X, the first source file is the base
                    // directory followed by Local\X\sales_bill.xlsx.
                    string strPath = AppDomain.CurrentDomain.BaseDirectory.ToString() + "Local\\"+ strFolderName + "\\";
                    string strFileName_over, strFileName_new;
                    // Every pair follows the same rule: the old file is moved only if it exists
                    // and the new name is still free. If both exist, the old file stays where it
                    // is and the file under the new name is not overwritten. A pair that was
                    // already moved is skipped on later runs because the old name no longer
                    // exists.
                    strFileName_over = strPath + "sales_bill.xlsx";
                    if (System.IO.File.Exists(strFileName_over))
                    {
                        strFileName_new = strPath + "bill_of_sale.xlsx";
                        //判断新的文件是否已存在
                        if (!System.IO.File.Exists(strFileName_new))
                        {
                            System.IO.File.Move(strFileName_over, strFileName_new);
                        }
                    }
                    // Second pair: purchase_stock_in.xlsx becomes warehouse_receipt.xlsx under the
                    // same existence checks as the first pair.
                    strFileName_over = strPath + "purchase_stock_in.xlsx";
                    if (System.IO.File.Exists(strFileName_over))
                    {
                        strFileName_new = strPath + "warehouse_receipt.xlsx";
                        //判断新的文件是否已存在
                        if (!System.IO.File.Exists(strFileName_new))
                        {
                            System.IO.File.Move(strFileName_over, strFileName_new);
                        }
                    }
                    // The due and due-detail files for customers and suppliers are renamed to the
                    // receivable and payable names in four separate pairs. Each pair is checked on
                    // its own, so one missing file does not stop the others.
                    strFileName_over = strPath + "customer_due.xlsx";
                    if (System.IO.File.Exists(strFileName_over))
                    {
                        strFileName_new = strPath + "account_receivable.xlsx";
                        //判断新的文件是否已存在
                        if (!System.IO.File.Exists(strFileName_new))
                        {
                            System.IO.File.Move(strFileName_over, strFileName_new);
                        }
                    }
                    strFileName_over = strPath + "customer_due_detail.xlsx";
                    if (System.IO.File.Exists(strFileName_over))
                    {
                        strFileName_new = strPath + "account_receivable_detail.xlsx";
                        //判断新的文件是否已存在
                        if (!System.IO.File.Exists(strFileName_new))
                        {
                            System.IO.File.Move(strFileName_over, strFileName_new);
                        }
                    }
                    strFileName_over = strPath + "supplier_due.xlsx";
                    if (System.IO.File.Exists(strFileName_over))
                    {
                        strFileName_new = strPath + "accounts_payable.xlsx";
                        //判断新的文件是否已存在
                        if (!System.IO.File.Exists(strFileName_new))
                        {
                            System.IO.File.Move(strFileName_over, strFileName_new);
                        }
                    }
                    strFileName_over = strPath + "supplier_due_detail.xlsx";
                    if (System.IO.File.Exists(strFileName_over))
                    {
                        strFileName_new = strPath + "accounts_payable_detail.xlsx";
                        //判断新的文件是否已存在
                        if (!System.IO.File.Exists(strFileName_new))
                        {
                            System.IO.File.Move(strFileName_over, strFileName_new);
                        }
                    }
                    // The transfer, internal stock and query templates follow. Internal stock-in
                    // maps to employee_returns_goods and internal stock-out maps to
                    // goods_requisition.
                    strFileName_over = strPath + "goods_transfer.xlsx";
                    if (System.IO.File.Exists(strFileName_over))
                    {
                        strFileName_new = strPath + "inventory_transfer.xlsx";
                        //判断新的文件是否已存在
                        if (!System.IO.File.Exists(strFileName_new))
                        {
                            System.IO.File.Move(strFileName_over, strFileName_new);
                        }
                    }
                    strFileName_over = strPath + "internal_stock_in.xlsx";
                    if (System.IO.File.Exists(strFileName_over))
                    {
                        strFileName_new = strPath + "employee_returns_goods.xlsx";
                        //判断新的文件是否已存在
                        if (!System.IO.File.Exists(strFileName_new))
                        {
                            System.IO.File.Move(strFileName_over, strFileName_new);
                        }
                    }
                    strFileName_over = strPath + "internal_stock_out.xlsx";
                    if (System.IO.File.Exists(strFileName_over))
                    {
                        strFileName_new = strPath + "goods_requisition.xlsx";
                        //判断新的文件是否已存在
                        if (!System.IO.File.Exists(strFileName_new))
                        {
                            System.IO.File.Move(strFileName_over, strFileName_new);
                        }
                    }
                    strFileName_over = strPath + "sales_bill_query.xlsx";
                    if (System.IO.File.Exists(strFileName_over))
                    {
                        strFileName_new = strPath + "bill_of_sale_history.xlsx";
                        //判断新的文件是否已存在
                        if (!System.IO.File.Exists(strFileName_new))
                        {
                            System.IO.File.Move(strFileName_over, strFileName_new);
                        }
                    }
                    // The last pair is running_account.xlsx becoming journal_account.xlsx; once it
                    // is handled, the flag below is written.
                    strFileName_over = strPath + "running_account.xlsx";
                    if (System.IO.File.Exists(strFileName_over))
                    {
                        strFileName_new = strPath + "journal_account.xlsx";
                        //判断新的文件是否已存在
                        if (!System.IO.File.Exists(strFileName_new))
                        {
                            System.IO.File.Move(strFileName_over, strFileName_new);
                        }
                    }
                    // Written after every pair has been checked, including pairs where nothing was
                    // moved. Later starts then return at the check above without touching the
                    // folder.
                    Var.giniLocalConfig.WriteInt("print_templates", "already_rename_v1",1);
                }
            }
            catch (Exception ex) {
                // A failed move, for example on a locked file, lands here before the flag is
                // written, so the whole pass is attempted again on the next start. Pairs moved
                // before the failure are not moved back.
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Deletes files in Resources\Template\Temp under the base directory whose names do not
        /// contain today's date stamp, so only files stamped with the current day survive.
        /// Window_Closing calls it on exit. If the folder does not exist nothing happens, and any
        /// error is only reported in a message box.
        /// </summary>
        private void DeleteTempFolder() {
            try {
                string strPath = AppDomain.CurrentDomain.BaseDirectory.ToString() + "Resources\\Template\\Temp\\";
                int i;
                string strFileName, strFixedFileName;
                if (Directory.Exists(strPath)) {
                    DateTime t = DateTime.Now;//当前系统时间

                    // The stamp is the four-digit year followed by a two-digit month and a
                    // two-digit day. For example, month 3 and day 5 format as "03" and "05", so
                    // the stamp ends in "0305".
                    string dtYear = t.Year.ToString();
                    string dtMonth = string.Format("{0:D2}", int.Parse(t.Month.ToString()));
                    string dtDay = string.Format("{0:D2}", int.Parse(t.Day.ToString()));
                    strFixedFileName = dtYear + dtMonth + dtDay;

                    for(i = 0; i<Directory.GetFiles(strPath).ToList().Count; i++) {
                        strFileName = Directory.GetFiles(strPath)[i];
                        // Only the file name part is tested, so folder names in the full path
                        // cannot cause a match. The stamp may appear anywhere in the name, not
                        // just at its start.
                        if (!Path.GetFileName(strFileName).Contains(strFixedFileName)) {
                            File.Delete(strFileName);//删除指定文件
                        }
                    }
                }
            }
            catch (Exception ex) {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Shows or collapses each side-menu module according to the current user's flags, then
        /// decides whether the language switcher is offered. A module is visible when its own
        /// Enabled flag is 1 or the user is an administrator; any other value, including 0,
        /// collapses it. The language part runs only outside the online trial, so in the trial the
        /// language controls keep their XAML visibility.
        /// </summary>
        private void Permission() {
            // Stays true unless an activated licence turns out to lack multi-language support.
            // Only that case makes the block below force the language back to 0.
            bool blnTryIsActiveOrNOTActived = true;
            try {
                 // Example: a user with EnabledSalesManagement 0 and IsAdmin 1 still sees the
                 // sales entry, because the administrator flag overrides every module flag.
                 if(Var.gUser.EnabledSalesManagement==1 || Var.gUser.IsAdmin == 1) {
                    this.lsvitemSales.Visibility = Visibility.Visible;
                }
                else {
                    this.lsvitemSales.Visibility = Visibility.Collapsed;
                }

                if (Var.gUser.EnabledPurchaseManagement == 1 || Var.gUser.IsAdmin == 1) {
                    this.lsvitemParchase.Visibility = Visibility.Visible;
                }
                else {
                    this.lsvitemParchase.Visibility = Visibility.Collapsed;
                }

                if (Var.gUser.EnabledInventoryManagement == 1 || Var.gUser.IsAdmin == 1) {
                    this.lsvitemInventory.Visibility = Visibility.Visible;
                }
                else {
                    this.lsvitemInventory.Visibility = Visibility.Collapsed;
                }

                if (Var.gUser.EnabledFundManagement == 1 || Var.gUser.IsAdmin == 1) {
                    this.lsvCashFlow.Visibility = Visibility.Visible;
                }
                else {
                    this.lsvCashFlow.Visibility = Visibility.Collapsed;
                }

                if (Var.gUser.EnabledBaseDataManagement == 1 || Var.gUser.IsAdmin == 1) {
                    this.lsvBaseData.Visibility = Visibility.Visible;
                }
                else {
                    this.lsvBaseData.Visibility = Visibility.Collapsed;
                }

                if (Var.gUser.EnabledSettingsManagement == 1 || Var.gUser.IsAdmin == 1) {
                    this.lsvitemSettings.Visibility = Visibility.Visible;
                }
                else {
                    this.lsvitemSettings.Visibility = Visibility.Collapsed;
                }

                // There are three outcomes. An activated licence with IsMultilanguage 1 shows the
                // language button and its separator. An activated licence with any other
                // IsMultilanguage value hides them and clears the flag. A missing or inactive
                // licence also hides them but leaves the flag true, so no language change is
                // forced.
                if(!Var.gblnIsUsingOnlineTrial) {
                    if (Var.gLicense != null && Var.gLicense.IsActived == 1) {
                        if (Var.gLicense.IsMultilanguage != 1) {
                            btnLanguage.Visibility = Visibility.Collapsed;
                            sptLanguage.Visibility = Visibility.Collapsed;
                            blnTryIsActiveOrNOTActived = false;
                        }
                        else {
                            btnLanguage.Visibility = Visibility.Visible;
                            sptLanguage.Visibility = Visibility.Visible;
                        }

                    }
                    else {//没激活的时候不让设置语言
                        btnLanguage.Visibility = Visibility.Collapsed;
                        sptLanguage.Visibility = Visibility.Collapsed;
                    }
                    //未开通多语言时，显示中文
                    if (!blnTryIsActiveOrNOTActived && Var.giniLocalConfig.ReadInt("ge", "default", -1) != 0) {
                        // Runs only when the ini value under ge/default is not already 0. A
                        // missing key reads as -1 and also triggers it, so an activated
                        // single-language licence with no stored language switches to 0 at
                        // startup.
                        PblFunction.LanguageChange(0);
                    }
                }
            }
            catch (Exception ex) {
                // An exception, for example from a null Var.gUser, is shown in a message box, and
                // the controls not yet handled keep their XAML visibility.
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Looks up the owner name for Var.gstrOwnerID and writes it to txtOwnerName. An id that
        /// does not parse as a long (null, empty or non-numeric) returns quietly and leaves the
        /// field as it was. The query is built from the parsed number, so the SQL text contains
        /// only the formatted integer, never the raw string.
        /// </summary>
        private void SetOwnerName() {
            try {
                long lngOwnerID;
                if (!long.TryParse(Var.gstrOwnerID, out lngOwnerID)) {
                    return;
                }
                String strSQL = "select owner_name from owner where owner_id=" +
                    lngOwnerID.ToString();
                this.txtOwnerName.Text = MysqlClass.GetOneFieldValue(strSQL);
            }
            catch (Exception ex) {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Lets another screen push a new company name into the header text directly, without
        /// re-running the owner query in SetOwnerName.
        /// </summary>
        public void FeedbackCompanySettings(String strCompanyName) {
            this.txtOwnerName.Text = strCompanyName;
        }

        /// <summary>
        /// Builds the window title from the product name plus a licence suffix. An expired online
        /// trial appends text 20400 with no space. An active trial appends a space and text 20401,
        /// with the day count filled in. Outside the trial, text 20402 is appended.
        /// btnLanguage_Click calls this again when Var.NeedRefreshTitle_MainPage comes back true.
        /// </summary>
        private void ShowSoftwareName() {
            try {
                String strSoftwareName = PblFunction.GetSoftwareName();
                if(Var.gblnIsUsingOnlineTrial) {
                    if(Var.gblnHasExpired) {
                        strSoftwareName = strSoftwareName + PblFunction.ReadTextFromLanguage("20400");
                    }
                    else {
                        strSoftwareName = strSoftwareName + " " + PblFunction.ReadTextFromLanguage("20401");
                        // Replace works on the whole title, product name included, and swaps every
                        // "?" for the remaining day count. If the trial text reads "? days", 5
                        // remaining days give "5 days".
                        strSoftwareName = strSoftwareName.Replace("?", Var.TrialDaysRemainning.ToString());
                        if (Var.TrialDaysRemainning <=1) {//如果只剩1天，则是单数day
                            // With 1 or fewer days left, "1 days" becomes "1 day". The replace
                            // looks only for the lowercase English word, so a translation without
                            // it stays unchanged.
                            strSoftwareName = strSoftwareName.Replace("days", "day");
                        }
                    }
                }
                else {
                    strSoftwareName = strSoftwareName + " " + PblFunction.ReadTextFromLanguage("20402");
                }
                // The title is written only at the end, so if a language lookup throws, the window
                // keeps its previous title.
                this.Title = strSoftwareName;
            }
            catch (Exception ex) {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Fills the header with the current user's full name and then the owner name. Var.gUser
        /// must already be set: a null user throws here, the exception is reported, and
        /// SetOwnerName is skipped.
        /// </summary>
        private void InitCtrls() {
            try {
                this.txtFullNameOfCurUser.Text = Var.gUser.Fullname;
                SetOwnerName();
            }
            catch (Exception ex) {
                MessageBox.Show(ex.Message);
            }
        }

        //根据handlerMsgID给出相应的页签
        public void OpenTab(object sender, RoutedEventArgs e, int intHandlerMsgID,
                    int intOPType = -1, String strPara1 = null, String strPara2 = null, String strPara3 = null) {
            // Central dispatcher for every closable tab. It records the request in the static
            // fields and then switches on the message id. Each case follows one of three patterns:
            // a single-instance tab that is created once and afterwards only selected; a document
            // tab whose content is kept when the same operation type and record id are requested
            // again and rebuilt otherwise; or a detail tab rebuilt on every call. A message id
            // with no case does nothing.
            try {
                // These copies are made before the switch, so they already hold the new request
                // while the controls below are built and fed. Only mintHandlerMsgID is cleared
                // again in finally.
                mintHandlerMsgID = intHandlerMsgID;
                gintOPType = intOPType;
                gstrPara1 = strPara1;
                gstrPara2 = strPara2;
                gstrPara3 = strPara3;
                TabItem tab = null;
                string strHeaderText;
                // isParchaseReturn picks the return variant in the SB/SBR and PI/PIRETURN cases.
                // blnNewTab records whether the tab still has to be added to the control, and
                // blnNewPanel whether fresh content must be built for it.
                bool isParchaseReturn = false, blnNewTab = false, blnNewPanel = true;
                switch (intHandlerMsgID) {
                    case Mode.HandlerMsgID.MSG_OPEN_TAB_TECHSUPPORT://技术支持
                        // TabIsOpened searches from index 1 by Tag, so the message id is the key
                        // that keeps this tab single-instance. Every case tags its new tabs with
                        // intHandlerMsgID for the same reason.
                        tab = TabIsOpened(intHandlerMsgID);
                        if (tab == null) {
                            tab = new TabItem();
                            // FindResource throws if the TabItemWithCloseButton style cannot be
                            // found, and the catch below then shows the error with no tab opened.
                            Style style = (Style)this.FindResource("TabItemWithCloseButton");
                            tab.Style = style;
                            tab.Tag = intHandlerMsgID;
                            tab.Header = PblFunction.ReadTextFromLanguage("20409");
                            TechSupport ctrlTechSupport = new TechSupport();
                            tab.Content = ctrlTechSupport;
                            addTab(tab);
                        }
                        else {
                            this.tabControl.SelectedItem = tab;
                        }

                        // Marking the routed event handled stops it from travelling further up the
                        // element tree once the tab is opened or selected.
                        e.Handled = true;
                        break;
                    case Mode.HandlerMsgID.MSG_OPEN_TAB_CUSTOMER://客户档案管理
                        tab = TabIsOpened(intHandlerMsgID);
                        if (tab == null) {
                            tab = new TabItem();
                            Style style = (Style)this.FindResource("TabItemWithCloseButton");
                            tab.Style = style;
                            tab.Tag = intHandlerMsgID;
                            tab.Header = PblFunction.ReadTextFromLanguage("20410");//customer file
                            Customer ctrlCustomer = new Customer();
                            tab.Content = ctrlCustomer;
                            addTab(tab);
                        }
                        else {
                            this.tabControl.SelectedItem = tab;
                        }

                        e.Handled = true;
                        break;
                    case Mode.HandlerMsgID.MSG_OPEN_TAB_EXCLUSIVEPRICE://专用价格
                        tab = TabIsOpened(intHandlerMsgID);
                        if (tab == null) {
                            tab = new TabItem();
                            Style style = (Style)this.FindResource("TabItemWithCloseButton");
                            tab.Style = style;
                            tab.Tag = intHandlerMsgID;
                            tab.Header = PblFunction.ReadTextFromLanguage("20418");
                            ExclusivePrice ctrlExclusivePrice = new ExclusivePrice();
                            // The optional parameter is forwarded only when present and only on
                            // first creation. When the tab already exists it is just selected and
                            // gstrPara1 is ignored.
                            if (gstrPara1 != null) {
                                ctrlExclusivePrice.ReceiveData(gstrPara1);
                            }
                            tab.Content = ctrlExclusivePrice;
                            addTab(tab);
                        }
                        else {
                            this.tabControl.SelectedItem = tab;
                        }

                        e.Handled = true;
                        break;
                    case Mode.HandlerMsgID.MSG_OPEN_TAB_SQ://销售报价单
                        // The Sq tab keeps its panel when Sq.mintOPType equals the requested type
                        // and either the request is ADD or gstrPara1 equals Sq.mstrCurQuotationID.
                        // Example: asking to VIEW record A while A is already shown in VIEW just
                        // selects the tab. Asking for record B, or for A in MODIFY, rebuilds the
                        // content.
                        tab = TabIsOpened(intHandlerMsgID);
                        if (tab == null) {
                            blnNewTab = true;
                            tab = new TabItem();
                            Style style = (Style)this.FindResource("TabItemWithCloseButton");
                            tab.Style = style;
                            tab.Tag = intHandlerMsgID;
                        }
                        else {
                            //如果针对同一笔报价单进行查询则不需刷新页面，保留查询内容。
                            if (Sq.mintOPType == gintOPType) {
                                // The id comparison calls Equals on gstrPara1, so VIEW and MODIFY
                                // requests are expected to carry the record id in strPara1. For
                                // ADD the id is never looked at.
                                if (gintOPType == Mode.OPType.ADD || (gintOPType != Mode.OPType.ADD && gstrPara1.Equals(Sq.mstrCurQuotationID))) {
                                    this.tabControl.SelectedItem = tab;
                                    e.Handled = true;
                                    return;
                                }
                            }
                        }
                        // Only ADD, VIEW and MODIFY are accepted. Any other type returns here
                        // before a control is built: a tab created above is never added, and
                        // e.Handled stays as it was.
                        switch (gintOPType) {
                            case Mode.OPType.ADD:
                                strHeaderText = PblFunction.ReadTextFromLanguage("10466");
                                break;
                            case Mode.OPType.VIEW:
                                strHeaderText = PblFunction.ReadTextFromLanguage("10467");
                                break;
                            case Mode.OPType.MODIFY:
                                strHeaderText = PblFunction.ReadTextFromLanguage("10468");
                                break;
                            default:
                                return;
                        }
                        // The new Sq control takes the old panel's place in the tab. ReceiveData
                        // is called after the control is placed in the tab, and the header is set
                        // from the operation type.
                        Sq ctrlSq = new Sq();
                        tab.Content = ctrlSq;
                        ctrlSq.ReceiveData(gintOPType, gstrPara1);

                        tab.Header = strHeaderText;
                        if (blnNewTab) {
                            addTab(tab);
                        }
                        else {
                            this.tabControl.SelectedItem = tab;
                        }

                        e.Handled = true;
                        break;
                    case Mode.HandlerMsgID.MSG_OPEN_TAB_SO://销售订单
                        // Same keep-or-rebuild rule as the Sq case, checked against
                        // SaleOrder.mintOPType and SaleOrder.mstrCurOrderID. A match selects the
                        // tab and returns with the old panel intact.
                        tab = TabIsOpened(intHandlerMsgID);
                        if (tab == null) {
                            blnNewTab = true;
                            tab = new TabItem();
                            Style style = (Style)this.FindResource("TabItemWithCloseButton");
                            tab.Style = style;
                            tab.Tag = intHandlerMsgID;
                        }
                        else {
                            if (SaleOrder.mintOPType == gintOPType) {
                                if (gintOPType == Mode.OPType.ADD || (gintOPType != Mode.OPType.ADD && gstrPara1.Equals(SaleOrder.mstrCurOrderID))) {
                                    this.tabControl.SelectedItem = tab;
                                    e.Handled = true;
                                    return;
                                }
                            }
                        }
                        switch (gintOPType) {
                            case Mode.OPType.ADD:
                                strHeaderText = PblFunction.ReadTextFromLanguage("10469");
                                break;
                            case Mode.OPType.VIEW:
                                strHeaderText = PblFunction.ReadTextFromLanguage("10470");
                                break;
                            case Mode.OPType.MODIFY:
                                strHeaderText = PblFunction.ReadTextFromLanguage("10471");
                                break;
                            default:
                                return;
                        }
                        SaleOrder ctrlSaleOrder = new SaleOrder();
                        tab.Content = ctrlSaleOrder;
                        ctrlSaleOrder.ReceiveData(gintOPType, gstrPara1);

                        tab.Header = strHeaderText;
                        if (blnNewTab) {
                            addTab(tab);
                        }
                        else {
                            this.tabControl.SelectedItem = tab;
                        }

                        e.Handled = true;
                        break;
                    case Mode.HandlerMsgID.MSG_OPEN_TAB_SO_FOLLOWUP:
                        // The follow-up tab is single-instance with a fixed header. Repeated
                        // requests only bring it to the front, so any filters set in it are kept.
                        tab = TabIsOpened(intHandlerMsgID);
                        if (tab == null) {
                            tab = new TabItem();
                            Style style = (Style)this.FindResource("TabItemWithCloseButton");
                            tab.Style = style;
                            tab.Tag = intHandlerMsgID;
                            tab.Header = PblFunction.ReadTextFromLanguage("10472");
                            SalerOrderFollowUp ctrlFollowUp = new SalerOrderFollowUp();
                            tab.Content = ctrlFollowUp;
                            addTab(tab);
                        }
                        else {
                            this.tabControl.SelectedItem = tab;
                        }

                        e.Handled = true;
                        break;
                    case Mode.HandlerMsgID.MSG_OPEN_TAB_SB://销售开票
                    case Mode.HandlerMsgID.MSG_OPEN_TAB_SBR://销售退回

                        // Sales bill and its return share this branch, and the flag picks the
                        // variant. The two variants still live in separate tabs because each new
                        // tab is tagged with its own incoming message id.
                        blnNewPanel = true;
                        blnNewTab = false;
                        if(intHandlerMsgID== Mode.HandlerMsgID.MSG_OPEN_TAB_SB) {
                            isParchaseReturn = false;
                        }
                        else {
                            isParchaseReturn = true;
                        }
                        tab = TabIsOpened(intHandlerMsgID);
                        if (tab == null) {
                            blnNewTab = true;
                            tab = new TabItem();
                            Style style = (Style)this.FindResource("TabItemWithCloseButton");
                            tab.Style = style;
                            tab.Tag = intHandlerMsgID;
                        }
                        else {
                            //判断原始界面与新界面是否同类型
                            if (isParchaseReturn==false) {
                                // Unlike the Sq and SO cases, a match does not return early. It
                                // only clears blnNewPanel so the current content is kept, while
                                // the header is still rewritten and the tab selected below. Bills
                                // and returns keep their state in separate SaleBill static pairs:
                                // gintOPTypeSallBill with gstrBillIDSallBill, and
                                // gintOPTypeSallReturn with gstrBillIDSallReturn.
                                if (SaleBill.gintOPTypeSallBill == gintOPType) {
                                    if (gintOPType == Mode.OPType.ADD || (gintOPType != Mode.OPType.ADD && gstrPara1.Equals(SaleBill.gstrBillIDSallBill))) {
                                        blnNewTab = false;
                                        blnNewPanel = false;
                                    }
                                }
                            }
                            else {
                                if (SaleBill.gintOPTypeSallReturn == gintOPType) {
                                    if (gintOPType == Mode.OPType.ADD || (gintOPType != Mode.OPType.ADD && gstrPara1.Equals(SaleBill.gstrBillIDSallReturn))) {
                                        blnNewTab = false;
                                        blnNewPanel = false;
                                    }
                                }
                            }
                        }

                        if (isParchaseReturn == false) {
                            switch (gintOPType) {
                                case Mode.OPType.ADD:
                                    strHeaderText = PblFunction.ReadTextFromLanguage("10473");
                                    break;
                                case Mode.OPType.VIEW:
                                    strHeaderText = PblFunction.ReadTextFromLanguage("10474");
                                    break;
                                case Mode.OPType.MODIFY:
                                    strHeaderText = PblFunction.ReadTextFromLanguage("10475");
                                    break;
                                // Type 5 is accepted only for the non-return variant and gets its
                                // own header; for returns it falls through to default.
                                case 5:
                                    strHeaderText = PblFunction.ReadTextFromLanguage("10264");
                                    break;
                                default:
                                    // Here the default path marks the event handled before
                                    // returning. A tab created above for this request is not
                                    // added.
                                    e.Handled = true;
                                    return;
                            }                            
                        }
                        else {//入口参数要能分清销售退回
                            switch (gintOPType) {
                                case Mode.OPType.ADD:
                                    strHeaderText = PblFunction.ReadTextFromLanguage("10476");
                                    break;
                                case Mode.OPType.VIEW:
                                    strHeaderText = PblFunction.ReadTextFromLanguage("10477");
                                    break;
                                case Mode.OPType.MODIFY:
                                    strHeaderText = PblFunction.ReadTextFromLanguage("10478");
                                    break;
                                default:
                                    e.Handled = true;
                                    return;
                            }
                        }
                        // When the panel is kept, the existing SaleBill keeps its state and
                        // ReceiveData is not called again. Otherwise a new one is fed with the
                        // type, id and return flag before it is placed in the tab.
                        if (blnNewPanel) {
                            SaleBill ctrlSaleBill = new SaleBill();
                            ctrlSaleBill.ReceiveData(gintOPType, gstrPara1, isParchaseReturn);
                            tab.Content = ctrlSaleBill;
                        }

                        tab.Header = strHeaderText;
                        if (blnNewTab) {
                            addTab(tab);
                        }
                        else {
                            this.tabControl.SelectedItem = tab;
                        }

                        e.Handled = true;
                        break;

                    case Mode.HandlerMsgID.MSG_OPEN_TAB_SI://开票清单
                        tab = TabIsOpened(intHandlerMsgID);
                        if (tab == null) {
                            tab = new TabItem();
                            Style style = (Style)this.FindResource("TabItemWithCloseButton");
                            tab.Style = style;
                            tab.Tag = intHandlerMsgID;
                            tab.Header = PblFunction.ReadTextFromLanguage("10479");
                            SaleInvoice ctrlSaleInvoice = new SaleInvoice();
                            tab.Content = ctrlSaleInvoice;
                            addTab(tab);
                        }
                        else {
                            this.tabControl.SelectedItem = tab;
                        }

                        e.Handled = true;
                        break;
                    case Mode.HandlerMsgID.MSG_OPEN_TAB_SQ_QUERY://销售报价查询
                        tab = TabIsOpened(intHandlerMsgID);
                        if (tab == null) {
                            tab = new TabItem();
                            Style style = (Style)this.FindResource("TabItemWithCloseButton");
                            tab.Style = style;
                            tab.Tag = intHandlerMsgID;
                            tab.Header = PblFunction.ReadTextFromLanguage("20420");
                            SqQuery ctrlSqQuery = new SqQuery();
                            tab.Content = ctrlSqQuery;
                            addTab(tab);
                        }
                        else {
                            this.tabControl.SelectedItem = tab;
                        }

                        e.Handled = true;
                        break;
                    case Mode.HandlerMsgID.MSG_OPEN_TAB_SO_QUERY://销售订单查询
                        tab = TabIsOpened(intHandlerMsgID);
                        if (tab == null) {
                            tab = new TabItem();
                            Style style = (Style)this.FindResource("TabItemWithCloseButton");
                            tab.Style = style;
                            tab.Tag = intHandlerMsgID;
                            tab.Header = PblFunction.ReadTextFromLanguage("20422");
                            SaleOrderQuery ctrlSaleOrderQuery = new SaleOrderQuery();
                            tab.Content = ctrlSaleOrderQuery;
                            addTab(tab);
                        }
                        else {
                            this.tabControl.SelectedItem = tab;
                        }

                        e.Handled = true;
                        break;
                    case Mode.HandlerMsgID.MSG_OPEN_TAB_SB_QUERY://销售开票查询
                        tab = TabIsOpened(intHandlerMsgID);
                        if (tab == null) {
                            tab = new TabItem();
                            Style style = (Style)this.FindResource("TabItemWithCloseButton");
                            tab.Style = style;
                            tab.Tag = intHandlerMsgID;
                            tab.Header = PblFunction.ReadTextFromLanguage("20424");
                            SaleBillQuery ctrlSaleBillQuery = new SaleBillQuery();
                            // The sales bill query can be opened pre-filtered. On first creation
                            // all three parameters are passed to ReceiveData, even when they are
                            // null.
                            ctrlSaleBillQuery.ReceiveData(gstrPara1, gstrPara2, gstrPara3);
                            tab.Content = ctrlSaleBillQuery;
                            addTab(tab);
                        }
                        else {
                            // An existing query tab is rebuilt only when gstrPara1 is non-null. A
                            // plain request without parameters keeps the current query screen,
                            // while a request that carries a first parameter replaces it with a
                            // freshly fed one.
                            if (gstrPara1 != null) {
                                SaleBillQuery ctrlSaleBillQuery = new SaleBillQuery();
                                ctrlSaleBillQuery.ReceiveData(gstrPara1, gstrPara2, gstrPara3);
                                tab.Content = ctrlSaleBillQuery;
                            }
                            this.tabControl.SelectedItem = tab;                            
                        }

                        e.Handled = true;
                        break;
                    case Mode.HandlerMsgID.MSG_OPEN_TAB_SALESSTATISTICSBYGOODS://销售商品统计                    
                        tab = TabIsOpened(intHandlerMsgID);
                        if (tab == null) {
                            tab = new TabItem();
                            Style style = (Style)this.FindResource("TabItemWithCloseButton");
                            tab.Style = style;
                            tab.Tag = intHandlerMsgID;
                            tab.Header = PblFunction.ReadTextFromLanguage("20426");
                            SalesStatisticsByGoods ctrlSalesStatisticsByGoods = new SalesStatisticsByGoods();
                            tab.Content = ctrlSalesStatisticsByGoods;
                            addTab(tab);
                        }
                        else {
                            tabControl.SelectedItem = tab;
                        }
                        e.Handled = true;
                        break;
                    case Mode.HandlerMsgID.MSG_OPEN_TAB_SALESPERFORMANCE://销售绩效统计
                        tab = TabIsOpened(intHandlerMsgID);
                        if (tab == null) {
                            tab = new TabItem();
                            Style style = (Style)this.FindResource("TabItemWithCloseButton");
                            tab.Style = style;
                            tab.Tag = intHandlerMsgID;
                            tab.Header = PblFunction.ReadTextFromLanguage("20427");
                            SalesPerformance ctrlSalesPerformance = new SalesPerformance();
                            tab.Content = ctrlSalesPerformance;
                            addTab(tab);
                        }
                        else {
                            tabControl.SelectedItem = tab;
                        }
                        e.Handled = true;
                        break;

                    case Mode.HandlerMsgID.MSG_OPEN_TAB_CUSTOMER_STATEMENT://客户对账
                        tab = TabIsOpened(intHandlerMsgID);
                        if (tab == null) {
                            tab = new TabItem();
                            Style style = (Style)this.FindResource("TabItemWithCloseButton");
                            tab.Style = style;
                            tab.Tag = intHandlerMsgID;
                            tab.Header = PblFunction.ReadTextFromLanguage("20428");
                            CustomerStatement ctrlCustomerStatement = new CustomerStatement();
                            tab.Content = ctrlCustomerStatement;
                            addTab(tab);
                        }
                        else {
                            this.tabControl.SelectedItem = tab;
                        }

                        e.Handled = true;
                        break;
                    case Mode.HandlerMsgID.MSG_OPEN_TAB_CUSTOMERDUE://应收款统计
                        tab = TabIsOpened(intHandlerMsgID);
                        if (tab == null) {
                            tab = new TabItem();
                            Style style = (Style)this.FindResource("TabItemWithCloseButton");
                            tab.Style = style;
                            tab.Tag = intHandlerMsgID;
                            tab.Header = PblFunction.ReadTextFromLanguage("20429");
                            CustomerDue ctrlCustomerDue = new CustomerDue();
                            tab.Content = ctrlCustomerDue;
                            addTab(tab);
                        }
                        else {
                            this.tabControl.SelectedItem = tab;
                        }

                        e.Handled = true;
                        break;
                    case Mode.HandlerMsgID.MSG_OPEN_TAB_CUSTOMERDUEDETAIL://应收款统计-明细
                        // Detail tabs always get a new control fed with the three parameters,
                        // whether or not the tab already exists. The header is set only when the
                        // tab is created, and blnNewTab only decides between adding and selecting.
                        tab = TabIsOpened(intHandlerMsgID);
                        if (tab == null) {
                            blnNewTab = true;
                            tab = new TabItem();
                            Style style = (Style)this.FindResource("TabItemWithCloseButton");
                            tab.Style = style;
                            tab.Tag = intHandlerMsgID;
                            tab.Header = PblFunction.ReadTextFromLanguage("10480");
                        }
                        else {
                            blnNewTab = false;
                        }

                        CustomerDueDetail ctrlCustomerDueDetail = new CustomerDueDetail();
                        ctrlCustomerDueDetail.ReceiveData(gstrPara1, gstrPara2, gstrPara3);
                        tab.Content = ctrlCustomerDueDetail;
                        if (blnNewTab) {
                            addTab(tab);
                        }
                        else {
                            this.tabControl.SelectedItem = tab;
                        }

                        e.Handled = true;
                        break;
                    case Mode.HandlerMsgID.MSG_OPEN_TAB_SUPPLIERDUE://应付款统计
                        tab = TabIsOpened(intHandlerMsgID);
                        if (tab == null) {
                            tab = new TabItem();
                            Style style = (Style)this.FindResource("TabItemWithCloseButton");
                            tab.Style = style;
                            tab.Tag = intHandlerMsgID;
                            tab.Header = PblFunction.ReadTextFromLanguage("20516");
                            SupplierDue ctrlSupplierDue = new SupplierDue();
                            tab.Content = ctrlSupplierDue;
                            addTab(tab);
                        }
                        else {
                            this.tabControl.SelectedItem = tab;
                        }

                        e.Handled = true;
                        break;
                    case Mode.HandlerMsgID.MSG_OPEN_TAB_SUPPLIERDUEDETAIL://应付款统计-明细
                        // Same always-rebuild pattern as the customer detail above, using
                        // SupplierDueDetail and header 10481.
                        tab = TabIsOpened(intHandlerMsgID);
                        if (tab == null) {
                            blnNewTab = true;
                            tab = new TabItem();
                            Style style = (Style)this.FindResource("TabItemWithCloseButton");
                            tab.Style = style;
                            tab.Tag = intHandlerMsgID;
                            tab.Header = PblFunction.ReadTextFromLanguage("10481");
                        }
                        else {
                            blnNewTab = false;
                        }

                        SupplierDueDetail ctrlSupplierDueDetail = new SupplierDueDetail();
                        ctrlSupplierDueDetail.ReceiveData(gstrPara1, gstrPara2, gstrPara3);
                        tab.Content = ctrlSupplierDueDetail;
                        if (blnNewTab) {
                            addTab(tab);
                        }
                        else {
                            this.tabControl.SelectedItem = tab;
                        }

                        e.Handled = true;
                        break;
                    case Mode.HandlerMsgID.MSG_OPEN_TAB_GROSSPROFIT://毛利润统计
                        tab = TabIsOpened(intHandlerMsgID);
                        if (tab == null) {
                            tab = new TabItem();
                            Style style = (Style)this.FindResource("TabItemWithCloseButton");
                            tab.Style = style;
                            tab.Tag = intHandlerMsgID;
                            tab.Header = PblFunction.ReadTextFromLanguage("20430");
                            GrossProfit ctrlGProfit = new GrossProfit();
                            tab.Content = ctrlGProfit;
                            addTab(tab);
                        }
                        else {
                            this.tabControl.SelectedItem = tab;
                        }

                        e.Handled = true;
                        break;
                    case Mode.HandlerMsgID.MSG_OPEN_TAB_SUPPLIER://供应商档案管理
                        tab = TabIsOpened(intHandlerMsgID);
                        if (tab == null) {
                            tab = new TabItem();
                            Style style = (Style)this.FindResource("TabItemWithCloseButton");
                            tab.Style = style;
                            tab.Tag = intHandlerMsgID;
                            tab.Header = PblFunction.ReadTextFromLanguage("20500");
                            Supplier ctrlSupplier = new Supplier();
                            tab.Content = ctrlSupplier;
                            addTab(tab);
                        }
                        else {
                            this.tabControl.SelectedItem = tab;
                        }

                        e.Handled = true;
                        break;

                    case Mode.HandlerMsgID.MSG_OPEN_TAB_PURCHASEADVISER://采购顾问
                        tab = TabIsOpened(intHandlerMsgID);
                        if (tab == null) {
                            tab = new TabItem();
                            Style style = (Style)this.FindResource("TabItemWithCloseButton");
                            tab.Style = style;
                            tab.Tag = intHandlerMsgID;
                            tab.Header = PblFunction.ReadTextFromLanguage("20502");
                            PurchaseAdviser ctrlPurchaseAdviser = new PurchaseAdviser();
                            tab.Content = ctrlPurchaseAdviser;
                            addTab(tab);
                        }
                        else {
                            this.tabControl.SelectedItem = tab;
                        }

                        e.Handled = true;
                        break;
                    case Mode.HandlerMsgID.MSG_OPEN_TAB_SUPPLIER_STATEMENT://往来对账_供应商
                        tab = TabIsOpened(intHandlerMsgID);
                        if (tab == null) {
                            tab = new TabItem();
                            Style style = (Style)this.FindResource("TabItemWithCloseButton");
                            tab.Style = style;
                            tab.Tag = intHandlerMsgID;
                            tab.Header = PblFunction.ReadTextFromLanguage("20514");
                            SupplierStatement ctrlSupplierStatement = new SupplierStatement();
                            tab.Content = ctrlSupplierStatement;
                            addTab(tab);
                        }
                        else {
                            this.tabControl.SelectedItem = tab;
                        }

                        e.Handled = true;
                        break;
                    case Mode.HandlerMsgID.MSG_OPEN_TAB_PI://采购入库新增
                    case Mode.HandlerMsgID.MSG_OPEN_TAB_PIRETURN://采购退回新增
                        blnNewPanel = true;
                        blnNewTab = false;
                        // PI and its return variant share this branch with the same
                        // keep-or-rebuild logic as the sales bill case. Normal entries are
                        // compared against PI.gintOPType and PI.gstrPIID, and returns against
                        // PI.gintOPTypeReturn and PI.gstrPIIDReturn.
                        if(intHandlerMsgID== Mode.HandlerMsgID.MSG_OPEN_TAB_PI) {
                            isParchaseReturn = false;
                        }
                        else {
                            isParchaseReturn = true;
                        }
                        tab = TabIsOpened(intHandlerMsgID);
                        if (tab == null) {
                            blnNewTab = true;
                            tab = new TabItem();
                            Style style = (Style)this.FindResource("TabItemWithCloseButton");
                            tab.Style = style;
                            tab.Tag = intHandlerMsgID;
                        }
                        else {
                            //判断原始界面与新界面是否同类型
                            if (isParchaseReturn==false) {
                                if (PI.gintOPType == gintOPType) {
                                    if (gintOPType == Mode.OPType.ADD || (gintOPType != Mode.OPType.ADD && gstrPara1.Equals(PI.gstrPIID))) {
                                        blnNewTab = false;
                                        blnNewPanel = false;
                                    }
                                }
                            }
                            else {
                                if (PI.gintOPTypeReturn == gintOPType) {
                                    if (gintOPType == Mode.OPType.ADD || (gintOPType != Mode.OPType.ADD && gstrPara1.Equals(PI.gstrPIIDReturn))) {
                                        blnNewTab = false;
                                        blnNewPanel = false;
                                    }
                                }
                            }
                        }

                        if (isParchaseReturn==false) {
                            switch (gintOPType) {
                                case Mode.OPType.ADD:
                                    strHeaderText = PblFunction.ReadTextFromLanguage("10482");
                                    break;
                                case Mode.OPType.VIEW:
                                    strHeaderText = PblFunction.ReadTextFromLanguage("10483");
                                    break;
                                case Mode.OPType.MODIFY:
                                    strHeaderText = PblFunction.ReadTextFromLanguage("10484");
                                    break;
                                // As with the sales bill, type 5 is accepted only for the
                                // non-return variant.
                                case 5:
                                    strHeaderText = PblFunction.ReadTextFromLanguage("10147");
                                    break;
                                default:
                                    e.Handled = true;
                                    return;
                            }
                        }
                        else {
                            switch (gintOPType) {
                                case Mode.OPType.ADD:
                                    strHeaderText = PblFunction.ReadTextFromLanguage("10485");
                                    break;
                                case Mode.OPType.VIEW:
                                    strHeaderText = PblFunction.ReadTextFromLanguage("10486");
                                    break;
                                case Mode.OPType.MODIFY:
                                    strHeaderText = PblFunction.ReadTextFromLanguage("10487");
                                    break;
                                default:
                                    e.Handled = true;
                                    return;
                            }
                        }
                        // A kept PI panel retains its content and is only re-titled and selected;
                        // a new one receives the type, id and return flag before it is shown.
                        if (blnNewPanel) {
                            PI ctrlPI = new PI();
                            ctrlPI.ReceiveData(gintOPType, gstrPara1, isParchaseReturn);
                            tab.Content = ctrlPI;
                        }

                        tab.Header = strHeaderText;
                        if (blnNewTab) {
                            addTab(tab);
                        }
                        else {
                            this.tabControl.SelectedItem = tab;
                        }

                        e.Handled = true;
                        break;
                    case Mode.HandlerMsgID.MSG_OPEN_TAB_PI_QUERY://采购查询
                        tab = TabIsOpened(intHandlerMsgID);
                        if (tab == null) {
                            tab = new TabItem();
                            Style style = (Style)this.FindResource("TabItemWithCloseButton");
                            tab.Style = style;
                            tab.Tag = intHandlerMsgID;
                            tab.Header = PblFunction.ReadTextFromLanguage("20512");
                            PIQuery ctrlPIQuery = new PIQuery();
                            tab.Content = ctrlPIQuery;
                            addTab(tab);
                        }
                        else {
                            this.tabControl.SelectedItem = tab;
                        }

                        e.Handled = true;
                        break;

                    case Mode.HandlerMsgID.MSG_OPEN_TAB_PO://采购订单
                        tab = TabIsOpened(intHandlerMsgID);
                        //排除PO和请购业务的同步显示
                        if (tab == null) {
                            blnNewTab = true;
                            tab = new TabItem();
                            Style style = (Style)this.FindResource("TabItemWithCloseButton");
                            tab.Style = style;
                            tab.Tag = intHandlerMsgID;
                        }
                        else {
                            //判断原始界面与新界面是否同类型
                            if (PO.mintOPType == gintOPType) {
                                // Type 6 is treated like ADD: a matching open panel of type 6 is
                                // reused without comparing ids, so a second request of that type
                                // only selects the tab.
                                if (gintOPType == Mode.OPType.ADD || gintOPType == 6 || (gintOPType != Mode.OPType.ADD && gstrPara1.Equals(PO.mstrPOID))) {
                                    this.tabControl.SelectedItem = tab;
                                    e.Handled = true;
                                    return;
                                }
                            }
                        }
                        // Headers exist for ADD, type 6, VIEW and MODIFY. Any other type returns
                        // with nothing changed and a tab created above is not added.
                        switch (gintOPType) {
                            case Mode.OPType.ADD:
                                strHeaderText = PblFunction.ReadTextFromLanguage("10488");
                                break;
                            case 6:
                                strHeaderText = PblFunction.ReadTextFromLanguage("10489");//请购新增
                                break;
                            case Mode.OPType.VIEW:
                                strHeaderText = PblFunction.ReadTextFromLanguage("10490");
                                break;
                            case Mode.OPType.MODIFY:
                                strHeaderText = PblFunction.ReadTextFromLanguage("10491");
                                break;
                            default:
                                return;
                        }
                        PO ctrlPO = new PO();
                        // OpenTab always passes null as the third argument, where CreatePOFromSO
                        // passes its PurchaseAdviserClass collection.
                        ctrlPO.ReceiveData(gintOPType, gstrPara1, null);
                        tab.Content = ctrlPO;

                        tab.Header = strHeaderText;
                        if (blnNewTab) {
                            addTab(tab);
                        }
                        else {
                            this.tabControl.SelectedItem = tab;
                        }

                        e.Handled = true;
                        break;
                    case Mode.HandlerMsgID.MSG_OPEN_TAB_PO_QUERY://采购订单查询
                        tab = TabIsOpened(intHandlerMsgID);
                        if (tab == null) {
                            tab = new TabItem();
                            Style style = (Style)this.FindResource("TabItemWithCloseButton");
                            tab.Style = style;
                            tab.Tag = intHandlerMsgID;
                            tab.Header = PblFunction.ReadTextFromLanguage("20510");
                            POQuery ctrlPOQuery = new POQuery();
                            tab.Content = ctrlPOQuery;
                            addTab(tab);
                        }
                        else {
                            this.tabControl.SelectedItem = tab;
                        }

                        e.Handled = true;
                        break;
                    case Mode.HandlerMsgID.MSG_OPEN_TAB_GOODS://商品档案管理
                        tab = TabIsOpened(intHandlerMsgID);
                        if (tab == null) {
                            tab = new TabItem();
                            Style style = (Style)this.FindResource("TabItemWithCloseButton");
                            tab.Style = style;
                            tab.Tag = intHandlerMsgID;
                            tab.Header = PblFunction.ReadTextFromLanguage("20800");
                            Goods ctrlGoods = new Goods();
                            tab.Content = ctrlGoods;
                            addTab(tab);
                        }
                        else {
                            this.tabControl.SelectedItem = tab;
                        }

                        e.Handled = true;
                        break;
                    case Mode.HandlerMsgID.MSG_OPEN_TAB_GOODS_ADD://商品档案管理：商品档案新增
                        // The add form is single-instance. If it is already open it is only
                        // selected, so its current input is kept rather than reset.
                        tab = TabIsOpened(intHandlerMsgID);
                        if (tab == null) {
                            tab = new TabItem();
                            Style style = (Style)this.FindResource("TabItemWithCloseButton");

                            tab.Style = style;
                            tab.Tag = intHandlerMsgID;
                            tab.Header = PblFunction.ReadTextFromLanguage("10492");
                            GoodsEdit ctrlGoodsAdd = new GoodsEdit();
                            ctrlGoodsAdd.ReceiveData(Mode.OPType.ADD, null);
                            tab.Content = ctrlGoodsAdd;
                            addTab(tab);
                        }
                        else {
                            this.tabControl.SelectedItem = tab;
                        }

                        e.Handled = true;
                        break;
                    case Mode.HandlerMsgID.MSG_OPEN_TAB_GOODS_MODIFY://商品档案管理：商品档案修改
                        // Modify rebuilds the form for the id in gstrPara1 both on creation and
                        // when the tab exists. Editing a different item therefore replaces the
                        // current form in the same tab.
                        tab = TabIsOpened(intHandlerMsgID);
                        if (tab == null) {
                            tab = new TabItem();
                            Style style = (Style)this.FindResource("TabItemWithCloseButton");

                            tab.Style = style;
                            tab.Tag = intHandlerMsgID;
                            tab.Header = PblFunction.ReadTextFromLanguage("10493");
                            GoodsEdit ctrlGoodsModify = new GoodsEdit();
                            ctrlGoodsModify.ReceiveData(Mode.OPType.MODIFY, gstrPara1);
                            tab.Content = ctrlGoodsModify;
                            addTab(tab);
                        }
                        else {
                            GoodsEdit ctrlGoodsModify = new GoodsEdit();
                            ctrlGoodsModify.ReceiveData(Mode.OPType.MODIFY, gstrPara1);
                            tab.Content = ctrlGoodsModify;
                            this.tabControl.SelectedItem = tab;
                        }

                        e.Handled = true;
                        break;
                    case Mode.HandlerMsgID.MSG_OPEN_TAB_GOODS_BATCHMODIFYPRICE://商品档案管理：商品档案批量调价
                        tab = TabIsOpened(intHandlerMsgID);
                        if (tab == null) {
                            tab = new TabItem();
                            Style style = (Style)this.FindResource("TabItemWithCloseButton");

                            tab.Style = style;
                            tab.Tag = intHandlerMsgID;
                            tab.Header = PblFunction.ReadTextFromLanguage("10494");
                            GoodsEdit ctrlGoodsBatchModifyPrice = new GoodsEdit();
                            // Batch price change passes the literal 3 as GoodsEdit's operation
                            // type, with gstrPara1 as the second argument. Like modify, an
                            // existing tab gets a fresh form on every request.
                            ctrlGoodsBatchModifyPrice.ReceiveData(3, gstrPara1);
                            tab.Content = ctrlGoodsBatchModifyPrice;
                            addTab(tab);
                        }
                        else {
                            GoodsEdit ctrlGoodsBatchModifyPrice = new GoodsEdit();
                            ctrlGoodsBatchModifyPrice.ReceiveData(3, gstrPara1);
                            tab.Content = ctrlGoodsBatchModifyPrice;
                            this.tabControl.SelectedItem = tab;
                        }

                        e.Handled = true;
                        break;
                    case Mode.HandlerMsgID.MSG_OPEN_TAB_STOCKIN://收款
                        blnNewTab = false;
                        tab = TabIsOpened(intHandlerMsgID);
                        if (tab == null) {
                            blnNewTab = true;
                            tab = new TabItem();
                            Style style = (Style)this.FindResource("TabItemWithCloseButton");
                            tab.Style = style;
                            tab.Tag = intHandlerMsgID;
                        }
                        else {
                            if (Receipt.gintOPType == gintOPType) {//判断原始界面与新界面是否同类型
                                // A match only selects the tab. Unlike the Sq case there is no
                                // return, so the code goes on and replaces the content with a
                                // fresh Receipt control on every call, with the header taken from
                                // the operation type.
                                if (gintOPType == Mode.OPType.ADD || (gintOPType != Mode.OPType.ADD && gstrPara1.Equals(Receipt.gstrID))) {
                                    this.tabControl.SelectedItem = tab;
                                    blnNewTab = false;
                                }
                            }
                        }
                        switch (gintOPType) {
                            case Mode.OPType.ADD:
                                strHeaderText = PblFunction.ReadTextFromLanguage("10495");
                                break;
                            case Mode.OPType.VIEW:
                                strHeaderText = PblFunction.ReadTextFromLanguage("10496");
                                break;
                            case Mode.OPType.MODIFY:
                                strHeaderText = PblFunction.ReadTextFromLanguage("10497");
                                break;
                            default:
                                // Any type other than ADD, VIEW or MODIFY returns here without
                                // building a Receipt, leaving e.Handled unchanged.
                                return;
                        }
                        Receipt ctrlReceipt = new Receipt();
                        ctrlReceipt.ReceiveData(gintOPType, gstrPara1);

                        tab.Content = ctrlReceipt;

                        tab.Header = strHeaderText;
                        if (blnNewTab) {
                            addTab(tab);
                        }
                        else {
                            this.tabControl.SelectedItem = tab;
                        }

                        e.Handled = true;
                        break;
                    case Mode.HandlerMsgID.MSG_OPEN_TAB_STOCKIN_QUERY://收款查询
                        tab = TabIsOpened(intHandlerMsgID);
                        if (tab == null) {
                            tab = new TabItem();
                            Style style = (Style)this.FindResource("TabItemWithCloseButton");
                            tab.Style = style;
                            tab.Tag = intHandlerMsgID;
                            tab.Header = PblFunction.ReadTextFromLanguage("20708");
                            ReceiptQuery ctrlReceiptQuery = new ReceiptQuery();
                            tab.Content = ctrlReceiptQuery;
                            addTab(tab);
                        }
                        else {
                            this.tabControl.SelectedItem = tab;
                        }

                        e.Handled = true;
                        break;
                    case Mode.HandlerMsgID.MSG_OPEN_TAB_STOCKOUT://付款
                        blnNewTab = false;
                        tab = TabIsOpened(intHandlerMsgID);
                        if (tab == null) {
                            blnNewTab = true;
                            tab = new TabItem();
                            Style style = (Style)this.FindResource("TabItemWithCloseButton");
                            tab.Style = style;
                            tab.Tag = intHandlerMsgID;
                        }
                        else {
                            if (PaymentBill.gintOPType == gintOPType) {//判断原始界面与新界面是否同类型
                                // Same flow as the receipt case, using PaymentBill's static
                                // fields: the tab may be selected early, but the content is
                                // replaced on every call, matched or not.
                                if (gintOPType == Mode.OPType.ADD || (gintOPType != Mode.OPType.ADD && gstrPara1.Equals(PaymentBill.gstrID))) {
                                    this.tabControl.SelectedItem = tab;
                                    blnNewTab = false;
                                }
                            }
                        }
                        switch (gintOPType) {
                            case Mode.OPType.ADD:
                                strHeaderText = PblFunction.ReadTextFromLanguage("10498");
                                break;
                            case Mode.OPType.VIEW:
                                strHeaderText = PblFunction.ReadTextFromLanguage("10499");
                                break;
                            case Mode.OPType.MODIFY:
                                strHeaderText = PblFunction.ReadTextFromLanguage("10500");
                                break;
                            default:
                                return;
                        }
                        PaymentBill ctrlPaymentBill = new PaymentBill();
                        ctrlPaymentBill.ReceiveData(gintOPType, gstrPara1);

                        tab.Content = ctrlPaymentBill;

                        tab.Header = strHeaderText;
                        if (blnNewTab) {
                            addTab(tab);
                        }
                        else {
                            this.tabControl.SelectedItem = tab;
                        }

                        e.Handled = true;
                        break;
                    case Mode.HandlerMsgID.MSG_OPEN_TAB_STOCKOUT_QUERY://付款查询
                        tab = TabIsOpened(intHandlerMsgID);
                        if (tab == null) {
                            tab = new TabItem();
                            Style style = (Style)this.FindResource("TabItemWithCloseButton");
                            tab.Style = style;
                            tab.Tag = intHandlerMsgID;
                            tab.Header = PblFunction.ReadTextFromLanguage("20710");
                            PaymentBillQuery ctrlPaymentBillQuery = new PaymentBillQuery();
                            tab.Content = ctrlPaymentBillQuery;
                            addTab(tab);
                        }
                        else {
                            this.tabControl.SelectedItem = tab;
                        }

                        e.Handled = true;
                        break;

                    case Mode.HandlerMsgID.MSG_OPEN_TAB_EXPENSE://费用支出
                        tab = TabIsOpened(intHandlerMsgID);
                        if (tab == null) {
                            blnNewTab = true;
                            tab = new TabItem();
                            Style style = (Style)this.FindResource("TabItemWithCloseButton");
                            tab.Style = style;
                            tab.Tag = intHandlerMsgID;
                        }
                        else {
                            if (Expense.mintOPType == gintOPType) {//判断原始界面与新界面是否同类型
                                // On a match the tab is selected and the method returns, keeping
                                // the current Expense panel. The id compared is
                                // Expense.mstrVoucherID.
                                if (gintOPType == Mode.OPType.ADD || (gintOPType != Mode.OPType.ADD && gstrPara1.Equals(Expense.mstrVoucherID))) {
                                    this.tabControl.SelectedItem = tab;
                                    e.Handled = true;
                                    return;
                                }
                            }
                        }
                        switch (gintOPType) {
                            case Mode.OPType.ADD:
                                strHeaderText = PblFunction.ReadTextFromLanguage("20705");//费用支出
                                break;
                            case Mode.OPType.VIEW:
                                strHeaderText = PblFunction.ReadTextFromLanguage("10501");
                                break;
                            case Mode.OPType.MODIFY:
                                strHeaderText = PblFunction.ReadTextFromLanguage("10502");
                                break;
                            default:
                                return;
                        }
                        Expense ctrlExpense = new Expense();
                        ctrlExpense.ReceiveData(gintOPType, gstrPara1);

                        tab.Content = ctrlExpense;

                        tab.Header = strHeaderText;
                        if (blnNewTab) {
                            addTab(tab);
                        }
                        else {
                            this.tabControl.SelectedItem = tab;
                        }

                        e.Handled = true;
                        break;
                    case Mode.HandlerMsgID.MSG_OPEN_TAB_EXPENSE_QUERY://费用支出查询
                        tab = TabIsOpened(intHandlerMsgID);
                        if (tab == null) {
                            tab = new TabItem();
                            Style style = (Style)this.FindResource("TabItemWithCloseButton");
                            tab.Style = style;
                            tab.Tag = intHandlerMsgID;
                            tab.Header = PblFunction.ReadTextFromLanguage("20715");
                            ExpenseQuery ctrlExpenseQuery = new ExpenseQuery();
                            tab.Content = ctrlExpenseQuery;
                            addTab(tab);
                        }
                        else {
                            this.tabControl.SelectedItem = tab;
                        }

                        e.Handled = true;
                        break;
                    case Mode.HandlerMsgID.MSG_OPEN_TAB_INCOME://其它收入
                        tab = TabIsOpened(intHandlerMsgID);
                        if (tab == null) {
                            blnNewTab = true;
                            tab = new TabItem();
                            Style style = (Style)this.FindResource("TabItemWithCloseButton");
                            tab.Style = style;
                            tab.Tag = intHandlerMsgID;
                        }
                        else {
                            if (Income.mintOPType == gintOPType) {//判断原始界面与新界面是否同类型
                                // Same early-return reuse rule as Expense, checked against
                                // Income.mintOPType and Income.mstrVoucherID.
                                if (gintOPType == Mode.OPType.ADD || (gintOPType != Mode.OPType.ADD && gstrPara1.Equals(Income.mstrVoucherID))) {
                                    this.tabControl.SelectedItem = tab;
                                    e.Handled = true;
                                    return;
                                }
                            }
                        }
                        switch (gintOPType) {
                            case Mode.OPType.ADD:
                                strHeaderText = PblFunction.ReadTextFromLanguage("20704");//其它收入
                                break;
                            case Mode.OPType.VIEW:
                                // Income reuses the same header texts for VIEW and MODIFY as
                                // Expense does.
                                strHeaderText = PblFunction.ReadTextFromLanguage("10501");
                                break;
                            case Mode.OPType.MODIFY:
                                strHeaderText = PblFunction.ReadTextFromLanguage("10502");
                                break;
                            default:
                                return;
                        }
                        Income ctrlIncome = new Income();
                        ctrlIncome.ReceiveData(gintOPType, gstrPara1);

                        tab.Content = ctrlIncome;

                        tab.Header = strHeaderText;
                        if (blnNewTab) {
                            addTab(tab);
                        }
                        else {
                            this.tabControl.SelectedItem = tab;
                        }

                        e.Handled = true;
                        break;
                    case Mode.HandlerMsgID.MSG_OPEN_TAB_INCOME_QUERY://其它收入查询
                        tab = TabIsOpened(intHandlerMsgID);
                        if (tab == null) {
                            tab = new TabItem();
                            Style style = (Style)this.FindResource("TabItemWithCloseButton");
                            tab.Style = style;
                            tab.Tag = intHandlerMsgID;
                            tab.Header = PblFunction.ReadTextFromLanguage("20713");
                            IncomeQuery ctrlIncomeQuery = new IncomeQuery();
                            tab.Content = ctrlIncomeQuery;
                            addTab(tab);
                        }
                        else {
                            this.tabControl.SelectedItem = tab;
                        }

                        e.Handled = true;
                        break;
                    case Mode.HandlerMsgID.MSG_OPEN_TAB_RUNNINGACCOUNT://流水账
                        // The running-account tab is single-instance and keeps its content once
                        // opened.
                        tab = TabIsOpened(intHandlerMsgID);
                        if (tab == null) {
                            tab = new TabItem();
                            Style style = (Style)this.FindResource("TabItemWithCloseButton");
                            tab.Style = style;
                            tab.Tag = intHandlerMsgID;
                            tab.Header = PblFunction.ReadTextFromLanguage("20717");
                            RunningAccount ctrlRunningAccount = new RunningAccount();
                            tab.Content = ctrlRunningAccount;
                            addTab(tab);
                        }
                        else {
                            this.tabControl.SelectedItem = tab;
                        }
                        e.Handled = true;
                        break;
                    case Mode.HandlerMsgID.MSG_OPEN_TAB_NETPROFIT://净利润统计
                        tab = TabIsOpened(intHandlerMsgID);
                        if (tab == null) {
                            tab = new TabItem();
                            Style style = (Style)this.FindResource("TabItemWithCloseButton");
                            tab.Style = style;
                            tab.Tag = intHandlerMsgID;
                            tab.Header = PblFunction.ReadTextFromLanguage("20719");
                            NetProfit ctrlNetProfit = new NetProfit();
                            tab.Content = ctrlNetProfit;
                            addTab(tab);
                        }
                        else {
                            this.tabControl.SelectedItem = tab;
                        }

                        e.Handled = true;
                        break;
                    case Mode.HandlerMsgID.MSG_OPEN_TAB_STOCKINTERNAL://内部入库单
                        tab = TabIsOpened(intHandlerMsgID);
                        if (tab == null) {
                            blnNewTab = true;
                            tab = new TabItem();
                            Style style = (Style)this.FindResource("TabItemWithCloseButton");
                            tab.Style = style;
                            tab.Tag = intHandlerMsgID;
                        }
                        else {
                            if (InternalStockIn.gintOPType == gintOPType) {
                                if (gintOPType == Mode.OPType.ADD || (gintOPType != Mode.OPType.ADD && gstrPara1.Equals(InternalStockIn.gstrID))) {
                                    this.tabControl.SelectedItem = tab;
                                    e.Handled = true;
                                    return;
                                }
                            }
                        }
                        // VIEW and MODIFY get their own headers, and every other value, including
                        // the default -1, becomes ADD. Example: calling OpenTab with this message
                        // id and no intOPType opens header 10505, passes ADD to ReceiveData and
                        // leaves the static gintOPType at ADD.
                        switch (gintOPType) {
                            case Mode.OPType.VIEW:
                                strHeaderText = PblFunction.ReadTextFromLanguage("10503");
                                break;
                            case Mode.OPType.MODIFY:
                                strHeaderText = PblFunction.ReadTextFromLanguage("10504");//内部退货单编辑
                                break;
                            default:
                                gintOPType = Mode.OPType.ADD;
                                strHeaderText = PblFunction.ReadTextFromLanguage("10505");
                                break;
                        }
                        InternalStockIn ctrlInternalStockIn = new InternalStockIn();
                        // The reuse check above compares the requested type before the switch
                        // rewrote it, while the control is fed the rewritten value.
                        ctrlInternalStockIn.ReceiveData(gintOPType, gstrPara1);

                        tab.Content = ctrlInternalStockIn;

                        tab.Header = strHeaderText;
                        if (blnNewTab) {
                            addTab(tab);
                        }
                        else {
                            this.tabControl.SelectedItem = tab;
                        }

                        e.Handled = true;
                        break;
                    case Mode.HandlerMsgID.MSG_OPEN_TAB_STOCKINTERNAL_QUERY://内部入库查询
                        tab = TabIsOpened(intHandlerMsgID);
                        if (tab == null) {
                            tab = new TabItem();
                            Style style = (Style)this.FindResource("TabItemWithCloseButton");
                            tab.Style = style;
                            tab.Tag = intHandlerMsgID;
                            tab.Header = PblFunction.ReadTextFromLanguage("20609");
                            InternalStockInQuery ctrlInternalStockInQuery = new InternalStockInQuery();
                            tab.Content = ctrlInternalStockInQuery;
                            addTab(tab);
                        }
                        else {
                            this.tabControl.SelectedItem = tab;
                        }

                        e.Handled = true;
                        break;
                    case Mode.HandlerMsgID.MSG_OPEN_TAB_STOCKOUTINTERNAL://内部出库单
                        tab = TabIsOpened(intHandlerMsgID);
                        if (tab == null) {
                            blnNewTab = true;
                            tab = new TabItem();
                            Style style = (Style)this.FindResource("TabItemWithCloseButton");
                            tab.Style = style;
                            tab.Tag = intHandlerMsgID;
                        }
                        else {
                            if (InternalStockOut.gintOPType == gintOPType) {
                                if (gintOPType == Mode.OPType.ADD || (gintOPType != Mode.OPType.ADD && gstrPara1.Equals(InternalStockOut.gstrID))) {
                                    this.tabControl.SelectedItem = tab;
                                    e.Handled = true;
                                    return;
                                }
                            }
                        }
                        switch (gintOPType) {
                            case Mode.OPType.VIEW:
                                strHeaderText = PblFunction.ReadTextFromLanguage("10506");
                                break;
                            case Mode.OPType.MODIFY:
                                strHeaderText = PblFunction.ReadTextFromLanguage("10507");
                                break;
                            default:
                                // Same rule as for internal stock-in: anything other than VIEW
                                // or MODIFY opens as ADD.
                                gintOPType = Mode.OPType.ADD;
                                strHeaderText = PblFunction.ReadTextFromLanguage("10508");
                                break;
                        }
                        // InternalStockOut receives the possibly rewritten type and gstrPara1, and
                        // its content replaces the old panel whenever the reuse check above did
                        // not return.
                        InternalStockOut ctrlInternalStockOut = new InternalStockOut();
                        ctrlInternalStockOut.ReceiveData(gintOPType, gstrPara1);

                        tab.Content = ctrlInternalStockOut;

                        tab.Header = strHeaderText;
                        if (blnNewTab) {
                            addTab(tab);
                        }
                        else {
                            this.tabControl.SelectedItem = tab;
                        }

                        e.Handled = true;
                        break;
                    case Mode.HandlerMsgID.MSG_OPEN_TAB_STOCKOUTINTERNAL_QUERY://内部出库查询
                        tab = TabIsOpened(intHandlerMsgID);
                        if (tab == null) {
                            tab = new TabItem();
                            Style style = (Style)this.FindResource("TabItemWithCloseButton");
                            tab.Style = style;
                            tab.Tag = intHandlerMsgID;
                            tab.Header = PblFunction.ReadTextFromLanguage("20611");
                            InternalStockOutQuery ctrlInternalStockOutQuery = new InternalStockOutQuery();
                            tab.Content = ctrlInternalStockOutQuery;
                            addTab(tab);
                        }
                        else {
                            this.tabControl.SelectedItem = tab;
                        }

                        e.Handled = true;
                        break;
                    case Mode.HandlerMsgID.MSG_OPEN_TAB_GOODSTRANS://调拨结算
                        tab = TabIsOpened(intHandlerMsgID);
                        if (tab == null) {
                            blnNewTab = true;
                            tab = new TabItem();
                            Style style = (Style)this.FindResource("TabItemWithCloseButton");
                            tab.Style = style;
                            tab.Tag = intHandlerMsgID;
                        }
                        else {
                            if (GoodsTransfer.mintOPType == gintOPType) {
                                // Reuse compares against GoodsTransfer.mintOPType and
                                // GoodsTransfer.mstrID; a match selects the tab and returns with
                                // the panel unchanged.
                                if (gintOPType == Mode.OPType.ADD || (gintOPType != Mode.OPType.ADD && gstrPara1.Equals(GoodsTransfer.mstrID))) {
                                    this.tabControl.SelectedItem = tab;
                                    e.Handled = true;
                                    return;
                                }
                            }
                        }
                        switch (gintOPType) {
                            case Mode.OPType.VIEW:
                                strHeaderText = PblFunction.ReadTextFromLanguage("10509");
                                break;
                            case Mode.OPType.MODIFY:
                                strHeaderText = PblFunction.ReadTextFromLanguage("10510");
                                break;
                            default:
                                // As in the internal stock cases, any value other than VIEW or
                                // MODIFY becomes ADD before the control is fed.
                                gintOPType = Mode.OPType.ADD;
                                strHeaderText = PblFunction.ReadTextFromLanguage("10511");
                                break;
                        }
                        GoodsTransfer ctrlGoodsTransfer = new GoodsTransfer();
                        // GoodsTransfer, like StockCount below, is fed with a third argument of
                        // false.
                        ctrlGoodsTransfer.ReceiveData(gintOPType, gstrPara1, false);

                        tab.Content = ctrlGoodsTransfer;

                        tab.Header = strHeaderText;
                        if (blnNewTab) {
                            addTab(tab);
                        }
                        else {
                            this.tabControl.SelectedItem = tab;
                        }

                        e.Handled = true;
                        break;
                    case Mode.HandlerMsgID.MSG_OPEN_TAB_GOODSTRANS_QUERY://调拨结算查询
                        tab = TabIsOpened(intHandlerMsgID);
                        if (tab == null) {
                            tab = new TabItem();
                            Style style = (Style)this.FindResource("TabItemWithCloseButton");
                            tab.Style = style;
                            tab.Tag = intHandlerMsgID;
                            tab.Header = PblFunction.ReadTextFromLanguage("20615");
                            GoodsTransferQuery ctrlGoodsTransferQuery = new GoodsTransferQuery();
                            tab.Content = ctrlGoodsTransferQuery;
                            addTab(tab);
                        }
                        else {
                            this.tabControl.SelectedItem = tab;
                        }

                        e.Handled = true;
                        break;

                    case Mode.HandlerMsgID.MSG_OPEN_TAB_STOCKCOUNT://盘点开单
                        tab = TabIsOpened(intHandlerMsgID);
                        if (tab == null) {
                            blnNewTab = true;
                            tab = new TabItem();
                            Style style = (Style)this.FindResource("TabItemWithCloseButton");
                            tab.Style = style;
                            tab.Tag = intHandlerMsgID;
                        }
                        else {
                            // The reuse check compares the operation type and the id against
                            // StockCount's static fields.
                            if (StockCount.mintOPType == gintOPType) {
                                if (gintOPType == Mode.OPType.ADD || (gintOPType != Mode.OPType.ADD && gstrPara1.Equals(StockCount.mstrID))) {
                                    this.tabControl.SelectedItem = tab;
                                    e.Handled = true;
                                    return;
                                }
                            }
                        }
                        switch (gintOPType) {
                            case Mode.OPType.VIEW:
                                strHeaderText = PblFunction.ReadTextFromLanguage("10512");
                                break;
                            case Mode.OPType.MODIFY:
                                strHeaderText = PblFunction.ReadTextFromLanguage("10513");
                                break;
                            default:
                                // The default again turns any unknown type into ADD, so a
                                // stock-count request without a type opens header 10514.
                                gintOPType = Mode.OPType.ADD;
                                strHeaderText = PblFunction.ReadTextFromLanguage("10514");
                                break;
                        }
                        StockCount ctrlStockCount = new StockCount();
                        ctrlStockCount.ReceiveData(gintOPType, gstrPara1, false);

                        tab.Content = ctrlStockCount;

                        tab.Header = strHeaderText;
                        if (blnNewTab) {
                            addTab(tab);
                        }
                        else {
                            this.tabControl.SelectedItem = tab;
                        }

                        e.Handled = true;
                        break;
                    case Mode.HandlerMsgID.MSG_OPEN_TAB_STOCKCOUNT_QUERY://盘点开单查询
                        tab = TabIsOpened(intHandlerMsgID);
                        if (tab == null) {
                            tab = new TabItem();
                            Style style = (Style)this.FindResource("TabItemWithCloseButton");
                            tab.Style = style;
                            tab.Tag = intHandlerMsgID;
                            tab.Header = PblFunction.ReadTextFromLanguage("20613");
                            StockCountQuery ctrlStockCountQuery = new StockCountQuery();
                            tab.Content = ctrlStockCountQuery;
                            addTab(tab);
                        }
                        else {
                            this.tabControl.SelectedItem = tab;
                        }

                        e.Handled = true;
                        break;
                    case Mode.HandlerMsgID.MSG_OPEN_TAB_INV://库存盘点报表
                        tab = TabIsOpened(intHandlerMsgID);
                        if (tab == null) {
                            tab = new TabItem();
                            Style style = (Style)this.FindResource("TabItemWithCloseButton");
                            tab.Style = style;
                            tab.Tag = intHandlerMsgID;

                            tab.Header = PblFunction.ReadTextFromLanguage("20617");
                            InventoryReport ctrlInventoryReport = new InventoryReport();
                            tab.Content = ctrlInventoryReport;
                            addTab(tab);
                        }
                        else {
                            this.tabControl.SelectedItem = tab;
                        }

                        e.Handled = true;
                        break;
                    case Mode.HandlerMsgID.MSG_OPEN_TAB_INVDETAIL://库存明细表
                        tab = TabIsOpened(intHandlerMsgID);
                        if (tab == null) {
                            // Always-rebuild detail pattern with two parameters: the inventory
                            // detail view is recreated from gstrPara1 and gstrPara2 on every call,
                            // and its header is set only when the tab is created.
                            blnNewTab = true;
                            tab = new TabItem();
                            Style style = (Style)this.FindResource("TabItemWithCloseButton");
                            tab.Style = style;
                            tab.Tag = intHandlerMsgID;
                            tab.Header = PblFunction.ReadTextFromLanguage("10515");
                        }
                        else {
                            blnNewTab = false;
                        }

                        InventoryDetailReport ctrlInventoryDetailReportk = new InventoryDetailReport();
                        ctrlInventoryDetailReportk.ReceiveData(gstrPara1, gstrPara2);
                        tab.Content = ctrlInventoryDetailReportk;
                        if (blnNewTab) {
                            addTab(tab);
                        }
                        else {
                            this.tabControl.SelectedItem = tab;
                        }

                        e.Handled = true;
                        break;

                    case Mode.HandlerMsgID.MSG_OPEN_TAB_SETTING_MYPARAMETERS://我的设置
                        tab = TabIsOpened(intHandlerMsgID);
                        if (tab == null) {
                            tab = new TabItem();
                            Style style = (Style)this.FindResource("TabItemWithCloseButton");
                            tab.Style = style;
                            tab.Tag = intHandlerMsgID;
                            tab.Header = PblFunction.ReadTextFromLanguage("20908");
                            UserSettings ctrlUserSettings = new UserSettings();
                            tab.Content = ctrlUserSettings;
                            addTab(tab);
                        }
                        else {
                            this.tabControl.SelectedItem = tab;
                        }

                        e.Handled = true;
                        break;
                    case Mode.HandlerMsgID.MSG_OPEN_TAB_SETTING_NUMBERINGRULES://编码规则设置
                        tab = TabIsOpened(intHandlerMsgID);
                        if (tab == null) {
                            tab = new TabItem();
                            Style style = (Style)this.FindResource("TabItemWithCloseButton");
                            tab.Style = style;
                            tab.Tag = intHandlerMsgID;
                            tab.Header = PblFunction.ReadTextFromLanguage("20906");
                            VoucherStartLetters ctrlVoucherStartLetters = new VoucherStartLetters();
                            tab.Content = ctrlVoucherStartLetters;
                            addTab(tab);
                        }
                        else {
                            this.tabControl.SelectedItem = tab;
                        }

                        e.Handled = true;
                        break;
                    case Mode.HandlerMsgID.MSG_OPEN_TAB_SETTING_USERPERMISSIONSETTINGS://授权管理
                        tab = TabIsOpened(intHandlerMsgID);
                        // A single tab whose content is rebuilt with gstrPara1 on every request,
                        // so a request with a different parameter reuses the tab but shows fresh
                        // data.
                        if (tab == null) {
                            tab = new TabItem();
                            Style style = (Style)this.FindResource("TabItemWithCloseButton");
                            tab.Style = style;
                            tab.Tag = intHandlerMsgID;
                            tab.Header = PblFunction.ReadTextFromLanguage("10360");
                            UserPermission ctrlUserPermission = new UserPermission();
                            ctrlUserPermission.ReceiveData(gstrPara1);
                            tab.Content = ctrlUserPermission;
                            addTab(tab);
                        }
                        else {
                            UserPermission ctrlUserPermission = new UserPermission();
                            ctrlUserPermission.ReceiveData(gstrPara1);
                            tab.Content = ctrlUserPermission;
                            this.tabControl.SelectedItem = tab;
                        }

                        e.Handled = true;
                        break;
                    case Mode.HandlerMsgID.MSG_OPEN_TAB_SETTING_SYSPARAMETERSSETTINGS://系统参数设置
                        // The remaining settings tabs are single-instance: created once with a
                        // fixed header and afterwards only selected.
                        tab = TabIsOpened(intHandlerMsgID);
                        if (tab == null) {
                            tab = new TabItem();
                            Style style = (Style)this.FindResource("TabItemWithCloseButton");
                            tab.Style = style;
                            tab.Tag = intHandlerMsgID;
                            tab.Header = PblFunction.ReadTextFromLanguage("20902");
                            SysParaSettings ctrlSysParaSettings = new SysParaSettings();
                            tab.Content = ctrlSysParaSettings;
                            addTab(tab);
                        }
                        else {
                            this.tabControl.SelectedItem = tab;
                        }

                        e.Handled = true;
                        break;
                    case Mode.HandlerMsgID.MSG_OPEN_TAB_SETTING_PRINTTEMPLATESETTINGS://打印模板设置
                        tab = TabIsOpened(intHandlerMsgID);
                        if (tab == null) {
                            tab = new TabItem();
                            Style style = (Style)this.FindResource("TabItemWithCloseButton");
                            tab.Style = style;
                            tab.Tag = intHandlerMsgID;
                            tab.Header = PblFunction.ReadTextFromLanguage("20904");
                            PrintTemplate ctrlPrintTemplate = new PrintTemplate();
                            tab.Content = ctrlPrintTemplate;
                            addTab(tab);
                        }
                        else {
                            this.tabControl.SelectedItem = tab;
                        }

                        e.Handled = true;
                        break;
                }
            }
            catch (Exception ex) {
                // Any exception from a case is shown as a message: a missing style, a failing
                // ReceiveData or a null id in a reuse check. Tabs already added by then stay open.
                MessageBox.Show(ex.Message);
            }
            finally {
                // Runs on every exit path, including the early returns inside the cases, so
                // mintHandlerMsgID reads -1 between calls.
                mintHandlerMsgID = -1;
            }

        }
        
        /// <summary>
        /// Opens the PO tab pre-filled from a PurchaseAdviserClass collection, reusing the open PO
        /// tab if there is one. The content is always replaced with a new PO control given
        /// intOPType, a null id and the collection. The header is fixed to text 10489 whatever
        /// intOPType is.
        /// </summary>
        public void CreatePOFromSO(ObservableCollection<PurchaseAdviserClass> col,int intOPType) {
            bool blnNewTab = false;
            try {
                TabItem tab = TabIsOpened(Mode.HandlerMsgID.MSG_OPEN_TAB_PO);
                //排除PO和请购业务的同步显示
                if (tab == null) {
                    blnNewTab = true;
                    tab = new TabItem();
                    Style style = (Style)this.FindResource("TabItemWithCloseButton");
                    tab.Style = style;
                    // When this runs outside OpenTab, mintHandlerMsgID is -1, so the new tab
                    // briefly carries -1. The Tag is set to the PO message id below before the tab
                    // is added, so later OpenTab and TabIsOpened calls find it.
                    tab.Tag = mintHandlerMsgID;
                }
                else {
                    //判断原始界面与新界面是否同类型
                    if (PO.mintOPType == intOPType) {
                        blnNewTab = false;
                    }
                }

                PO ctrlPO = new PO();
                ctrlPO.ReceiveData(intOPType, null, col);
                tab.Content = ctrlPO;

                // Setting the Tag here also covers a reused tab, so the PO tab keeps the PO
                // message id.
                tab.Tag = Mode.HandlerMsgID.MSG_OPEN_TAB_PO;
                tab.Header = PblFunction.ReadTextFromLanguage("10489");//请购新增
                if (blnNewTab) {
                    addTab(tab);
                }
                else {
                    this.tabControl.SelectedItem = tab;
                }
            }
            catch (Exception ex) {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Command handler for closing one tab. The command's original source is the TabItem
        /// itself, which is removed together with its content.
        /// </summary>
        private void TabClose(object sender, ExecutedRoutedEventArgs e) {
            TabItem tab = (TabItem)e.OriginalSource;
            tabControl.Items.Remove(tab);
        }
        private void TabCloseAll(object sender, ExecutedRoutedEventArgs e) {
            tabControl.Items.Clear();
        }
        /// <summary>
        /// Walks backwards so RemoveAt never shifts an index still to be visited. Only the tab that
        /// raised the command is kept.
        /// </summary>
        private void TabCloseAllOthers(object sender, ExecutedRoutedEventArgs e) {
            TabItem tab = (TabItem)e.OriginalSource;
            for (int i = tabControl.Items.Count - 1; i >= 0; i--) {
                if (tabControl.Items[i] != tab) {
                    tabControl.Items.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Closes the first tab whose Tag equals the id, starting at index 1 so the home tab is
        /// never matched. At most one tab is removed, and nothing happens if none matches.
        /// </summary>
        public void CloseSpecifyTab(int intHandlerMsgID) {
            try {
                for (int i = 1; i <= tabControl.Items.Count - 1; i++) {
                    if ((int)((TabItem)tabControl.Items[i]).Tag == intHandlerMsgID) {
                        tabControl.Items.RemoveAt(i);
                        break;
                    }
                }
            }
            catch (Exception ex) {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Finds the first tab tagged with the id and asks its Goods control to reload the grid. If
        /// that tab's content is not a Goods control, the cast throws and the message box shows the
        /// error.
        /// </summary>
        public void RefreshDatagridInGoods(int intHandlerMsgID) {
            TabItem tab = null;
            try {
                for (int i = 1; i <= tabControl.Items.Count - 1; i++) {
                    tab = (TabItem)tabControl.Items[i];
                    if ((int)tab.Tag == intHandlerMsgID) {
                        ((Goods)tab.Content).RefreshDatagrid(true);
                        break;
                    }
                }
            }
            catch (Exception ex) {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Adds a tab holding a new WarehouseMain with a fixed Chinese header instead of a language
        /// text, gives it no Tag, and selects it.
        /// </summary>
        private void TabNewButton_Click(object sender, RoutedEventArgs e) {
            TabItem tab = new TabItem();
            tab.Header = "销售订单管理";
            seltalor.Warehouse.WarehouseMain tmpWarehouseMain = new seltalor.Warehouse.WarehouseMain();
            tab.Content = tmpWarehouseMain;
            tabControl.Items.Add(tab);
            tabControl.SelectedItem = tab;
        }
        //增加新页签，并选中
        public void addTab(TabItem oTabItem) {
            // Appending and then selecting makes the new tab current. OpenTab and CreatePOFromSO
            // add their tabs through here.
            tabControl.Items.Add(oTabItem);
            tabControl.SelectedItem = oTabItem;
        }

        private void tabControl_SelectionChanged(object sender, SelectionChangedEventArgs e) {
        }

        private void btnExitSys_Click(object sender, RoutedEventArgs e) {
            // Ends the whole application, not only this window.
            Application.Current.Shutdown();
        }

        private void ButtonOpenMenu_Click(object sender, RoutedEventArgs e) {
            // The open and close menu buttons swap visibility so only one of the pair shows at a
            // time.
            ButtonOpenMenu.Visibility = Visibility.Collapsed;
            ButtonCloseMenu.Visibility = Visibility.Visible;
        }

        private void ButtonCloseMenu_Click(object sender, RoutedEventArgs e) {
            ButtonOpenMenu.Visibility = Visibility.Visible;
            ButtonCloseMenu.Visibility = Visibility.Collapsed;
        }

        private void GridTitle_MouseDown(object sender, MouseButtonEventArgs e) {
        }

        private void GridMenu_SizeChanged(object sender, SizeChangedEventArgs e) {
            // Sets the main area's left margin to the menu's new width, so the tabs start right
            // beside the menu as it grows or shrinks. The top margin stays fixed at 80.
            this.gridMain.Margin = new Thickness(e.NewSize.Width, 80, 0, 0);
        }

        private void lsvitemSales_Selected(object sender, RoutedEventArgs e) {
            // Each module menu item reuses the tab at index 0 as that module's home page: it
            // clears the content, places a newly built main page, sets the localized header and
            // selects the tab. A new main page is built on every selection, so nothing from an
            // earlier visit to the module is kept.
            TabItem tab = (TabItem)this.tabControl.Items[0];
            tab.Content = null;
            seltalor.Sale.SaleMain tmpSaleMain = new seltalor.Sale.SaleMain();
            tab.Content = tmpSaleMain;
            tab.Header = PblFunction.ReadTextFromLanguage("20404");
            this.tabControl.SelectedItem = tab;
        }

        private void lsvitemParchase_Selected(object sender, RoutedEventArgs e) {
            // Same home-tab swap as the sales item, using the purchase main page and header 20405.
            TabItem tab = (TabItem)this.tabControl.Items[0];
            tab.Content = null;
            seltalor.Purchase.PurchaseMain tmpPurchaseMain = new seltalor.Purchase.PurchaseMain();
            tab.Content = tmpPurchaseMain;
            tab.Header = PblFunction.ReadTextFromLanguage("20405");
            this.tabControl.SelectedItem = tab;
        }

        private void lsvitemDataBoard_Selected(object sender, RoutedEventArgs e) {
        }

        private void lsvitemInventory_Selected(object sender, RoutedEventArgs e) {
            // Same home-tab swap, using the warehouse main page and header 20406.
            TabItem tab = (TabItem)this.tabControl.Items[0];
            tab.Content = null;
            seltalor.Warehouse.WarehouseMain tmpWarehouseMain = new seltalor.Warehouse.WarehouseMain();
            tab.Content = tmpWarehouseMain;
            tab.Header = PblFunction.ReadTextFromLanguage("20406");
            this.tabControl.SelectedItem = tab;
        }

        private void lsvitemSettings_Selected(object sender, RoutedEventArgs e) {
            // Same home-tab swap, using the settings main page and header 20433.
            TabItem tab = (TabItem)this.tabControl.Items[0];
            tab.Content = null;
            seltalor.Settings.SettingsMain tmpSettingsMain = new seltalor.Settings.SettingsMain();
            tab.Content = tmpSettingsMain;
            tab.Header = PblFunction.ReadTextFromLanguage("20433");
            this.tabControl.SelectedItem = tab;
        }
        /// <summary>
        /// Returns the first tab from index 1 onward whose integer Tag equals intTag, or null when
        /// none does. Index 0 is skipped because it is the home tab the menu handlers swap. The Tag
        /// is cast straight to int, so every tab past index 0 is expected to carry an int Tag.
        /// </summary>
        public TabItem TabIsOpened(int intTag) {
            TabItem tab = null;
            TabItem tabCur = null;
            for (int i = 1; i <= tabControl.Items.Count - 1; i++) {
                tab = (TabItem)tabControl.Items[i];
                if ((int)tab.Tag == intTag) {
                    tabCur = tab;
                    break;
                }
            }
            return tabCur;
        }

        private void lsvCashFlow_Selected(object sender, RoutedEventArgs e) {
            // Same home-tab swap, using the funds main page and header 20407.
            TabItem tab = (TabItem)this.tabControl.Items[0];
            tab.Content = null;
            seltalor.Funds.FundsMain tmpFundsMain = new seltalor.Funds.FundsMain();
            tab.Content = tmpFundsMain;
            tab.Header = PblFunction.ReadTextFromLanguage("20407");
            this.tabControl.SelectedItem = tab;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e) {
            // Raises the Selected event on the sales menu item once the window has loaded. This
            // runs lsvitemSales_Selected and fills the home tab with the sales main page.
            this.lsvitemSales.Dispatcher.Invoke(new Action(() => {
                this.lsvitemSales.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.ListBoxItem.SelectedEvent));
            }));
        }

        private void lsvBaseData_Selected(object sender, RoutedEventArgs e) {
            // Same home-tab swap, using the base data main page and header 20408.
            TabItem tab = (TabItem)this.tabControl.Items[0];
            tab.Content = null;
            seltalor.BaseDataFolder.BaseDataMain tmpBaseDataMain = new seltalor.BaseDataFolder.BaseDataMain();
            tab.Content = tmpBaseDataMain;
            tab.Header = PblFunction.ReadTextFromLanguage("20408");
            this.tabControl.SelectedItem = tab;
        }

        private void spCurShop_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {

        }

        private void lsvitemHome_Selected(object sender, RoutedEventArgs e) {

        }

        private void btnModifyPSW_Click(object sender, RoutedEventArgs e) {
            // Opens the password dialog modally, owned by this window, so the main window is
            // blocked until it closes.
            ModifyPSWWindow ctrlChPsw = new ModifyPSWWindow();
            ctrlChPsw.Owner = Window.GetWindow(this);
            ctrlChPsw.ShowDialog();
        }

        private void imgSupport_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            try {
                // Window.GetWindow(this) returns this window itself, so this opens the technical
                // support tab through the same dispatcher. The mouse event arguments are passed as
                // the routed arguments and are marked handled there.
                MainWindow mtmpMainWindow = (MainWindow)Window.GetWindow(this);
                mtmpMainWindow.OpenTab(sender, e, Mode.HandlerMsgID.MSG_OPEN_TAB_TECHSUPPORT);
            }
            catch (Exception ex) {
                MessageBox.Show(ex.Message);
            }
        }

        private void btnBuy_Click(object sender, RoutedEventArgs e) {
            try {
                // Asks the shell to open the product's purchase page in the default browser. A
                // failure, such as no handler for web addresses, is only reported as a message.
                Process.Start("http://www.vendor.example/index.php?option=com_k2&view=item&layout=item&id=12&Itemid=625");
            }
            catch (Exception ex) {
                MessageBox.Show(ex.Message);
            }
        }

        private void btnLanguageChange_Click(object sender, RoutedEventArgs e) {
            try {
                //读取当前语言设置
                int intCurLanguageID = Var.giniLocalConfig.ReadInt("ge", "default", -1);
                if(intCurLanguageID == 0) {
                    intCurLanguageID = 888;
                }
                else {
                    intCurLanguageID = 0;
                }
                PblFunction.LanguageChange(intCurLanguageID);

            }
            catch (Exception ex) {
                MessageBox.Show(ex.Message);
            }
        }

        private void btnLanguage_Click(object sender, RoutedEventArgs e) {
            try {
                // The flag is cleared before the modal language dialog opens. ShowDialog blocks
                // until the dialog closes, and the title is rebuilt only if the flag is true
                // afterwards.
                Var.NeedRefreshTitle_MainPage = false;
                LanguageSettingsWindow ctrlLanguageSettingsWindow = new LanguageSettingsWindow();
                ctrlLanguageSettingsWindow.Owner = System.Windows.Window.GetWindow(this);
                ctrlLanguageSettingsWindow.ShowDialog();


                if (Var.NeedRefreshTitle_MainPage) {
                    ShowSoftwareName();
                }
            }
            catch (Exception ex) {
                MessageBox.Show(ex.Message);
            }
        }

        private void btnSwithUser_Click(object sender, RoutedEventArgs e) {
            // Closes the database connection, asks the application to shut down and starts a new
            // process from the same assembly path. Shutdown returns to its caller, so
            // Process.Start still runs and the new instance starts while this one exits.
            MysqlClass.CloseCnn();
            Application.Current.Shutdown();
            Process.Start(Application.ResourceAssembly.Location);
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                // Closes the connection first and then cleans the temp folder. Errors are only
                // reported and e.Cancel is never set, so the window always goes on to close.
                MysqlClass.CloseCnn();
                DeleteTempFolder();
            }
            catch (Exception ex) {
                MessageBox.Show(ex.Message);
            }
        }

        private void btnAbout_Click(object sender, RoutedEventArgs e) {
            // Shows the version window modally, owned by this window.
            Window ctrlAbout = new VersionWindow();
            ctrlAbout.Owner = Window.GetWindow(this);
            ctrlAbout.ShowDialog();
        }
    }
}
