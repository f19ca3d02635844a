/*
 * Runs the login window. On construction it sets the buttons for trial or normal mode, prepares
 * the INI config and, when MysqlClass.Connection is available, updates the database structure and
 * fills the username list. A login, started by the button or by Enter, checks the username and
 * password against the user table and the on_job and forbid_login columns. It then copies the row
 * into the global Var.gUser object, records the last user and company id in the INI, writes a
 * log_login row and, in trial mode, checks expiry. Remembered passwords are stored per user id,
 * with a 0/1 flag in the "remember_psw" section and the protected password in the "kk" section.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Text;
using MySql.Data.MySqlClient;

using seltalor.MyClass;
using seltalor.Settings;
using System.Data.Common;

using Microsoft.Win32;


namespace seltalor
{
    /// <summary>
    /// Interaction logic for LoginWindow.xaml
    /// </summary>
    public partial class LoginWindow : Window
    {

        /// <summary>
        /// The setup steps run in a fixed order: buttons, INI, remembered password, then database
        /// work. The connection is closed both before and after the database work, so none stays
        /// open while the window waits for input.
        /// </summary>
        public LoginWindow()
        {
            // An exception from any setup step is shown in a message box. The finally block still
            // runs, so the connection is closed and the auto-update call is made even when setup
            // fails.
            try
            {
                InitializeComponent();

                //在登陆界面，强制断开数据库连接
                MysqlClass.CloseCnn();

                // Button visibility depends only on Var.gblnIsUsingOnlineTrial, so it is set
                // before any database access.
                SetVisible();
                // Runs before InitRememberPSW and InitCtrls, which both read Var.giniLocalConfig.
                SysFunction.InitINIFile();

                // If the username combo has no selection yet, this call does nothing. InitCtrls
                // calls it again after loading the users.
                InitRememberPSW();

                // The structure update and the user list only run when MysqlClass.Connection
                // returns a non-null value. Otherwise the window opens without loading users.
                if (MysqlClass.Connection != null)
                {
                    //根据当前版本，更新数据结构            
                    DBClass.UpdateDBStructure();

                    InitCtrls();
                }

                // The title comes from PblFunction.GetSoftwareName, so it is set even when no
                // connection was available.
                this.Title = PblFunction.GetSoftwareName();

            }
            catch (Exception err)
            {

                // Only the exception message is shown. Construction then continues into the
                // finally block.
                System.Windows.MessageBox.Show(err.Message);

            }
            finally
            {
                //在登陆界面，强制断开数据库连接
                MysqlClass.CloseCnn();

                // Var.gblnIsFromAboutPage is reset every time this window is built. The
                // auto-update call that follows passes the current language id.
                Var.gblnIsFromAboutPage = false;

                //自动更新
                SysFunction.AutoUpdate(false, false, false, true, Var.gintCurLanguageID);
            }
        }



        /// <summary>
        /// Exactly one group is visible at a time. In trial mode the settings button is hidden and
        /// the buy and activate buttons are shown; in normal mode it is the reverse.
        /// </summary>
        private void SetVisible()
        {
            if (Var.gblnIsUsingOnlineTrial)
            {
                btnSettings.Visibility = Visibility.Hidden;
                btnBuy.Visibility = Visibility.Visible;
                btnActivate.Visibility = Visibility.Visible;
            }
            else
            {
                btnSettings.Visibility = Visibility.Visible;
                btnBuy.Visibility = Visibility.Hidden;
                btnActivate.Visibility = Visibility.Hidden;
            }
        }


        //初始化记住密码选项
        private void InitRememberPSW()
        {
            // The password box is cleared before reading. ReadPSWFromINI returns early for an
            // empty id without touching the box, so without this step the previous user's password
            // could stay visible.
            try
            {
                if (cboUsername.SelectedValue != null)
                {
                    string strUserID = cboUsername.SelectedValue.ToString();
                    pswPassword.Password = "";
                    ReadPSWFromINI(strUserID);
                }

            }
            catch (Exception err)
            {

                System.Windows.MessageBox.Show(err.Message);

            }
        }



        //初始化控件
        private void InitCtrls()
        {
            // The owner id is resolved first because the user list is loaded only once
            // Var.gstrOwnerID is set.
            try
            {

                //从ini中尝试读取 company_id
                if (Var.gstrOwnerID == null)
                {
                    // The INI is consulted only when no owner id is known yet. A value set by an
                    // earlier login in this process is kept as is.
                    string strCompanyIDFromINI = "";
                    // Trial and official modes keep separate company ids, in the "trial" and
                    // "official" sections. These are the same keys that btnLogin_Click writes
                    // after a successful login.
                    if (Var.gblnIsUsingOnlineTrial)
                    {
                        strCompanyIDFromINI = Var.giniLocalConfig.ReadString("trial", "company_id", "");
                    }
                    else
                    {
                        strCompanyIDFromINI = Var.giniLocalConfig.ReadString("official", "company_id", "");
                    }

                    // The INI value is accepted only if it is non-empty, an integer and has an
                    // owner row. For example, "12" passes IsInt and runs "select * from owner
                    // where owner_id=12"; it is adopted only if that returns a row. "abc" fails
                    // IsInt, so no query runs and the user list is not loaded.
                    if (strCompanyIDFromINI.Length > 0 && PblFunction.IsInt(strCompanyIDFromINI) && MysqlClass.ExistedData("select * from owner where owner_id=" + strCompanyIDFromINI))
                    {
                        Var.gstrOwnerID = strCompanyIDFromINI;
                    }
                }

                // The user list is only loaded when an owner id was found, either earlier or from
                // the INI just now.
                if (Var.gstrOwnerID != null)
                {

                    UserClass.cboLoadUsers(cboUsername, true, false);

                    // A single user is preselected. With two or more users, the last logged-in id
                    // stored by btnLogin_Click is chosen. When that key is missing, 0 is used,
                    // which selects nothing unless an item has that value.
                    if (cboUsername.Items.Count == 1)
                    {
                        cboUsername.SelectedIndex = 0;
                    }
                    else if (cboUsername.Items.Count >= 2)
                    {
                        cboUsername.SelectedValue = Var.giniLocalConfig.ReadInt("login", "user_id_last_login", 0);
                    }



                    // Fills the remember checkbox and password for whichever user ended up
                    // selected. Selecting an item above may already have raised
                    // cboUsername_SelectionChanged, which reads the same INI values.
                    InitRememberPSW();
                }

            }
            catch (Exception err)
            {

                System.Windows.MessageBox.Show(err.Message);

            }
            finally { }
        }

        //从ini中读取密码
        private string GetPSWFromINI(string strUserID)
        {
            // Returns "" for a blank user id or a missing "kk" entry. Otherwise it returns the
            // stored value decoded by UnprotectPSW.
            string strRet = "";
            try
            {
                // strUserID must not be null, because Trim is called on it. ReadPSWFromINI filters
                // out null before calling.
                if (strUserID.Trim().Length <= 0)
                {
                    return "";
                }

                strRet = Var.giniLocalConfig.ReadString("kk", strUserID, "");
                if (strRet.Length <= 0)
                {
                    return "";
                }
                // Decoding goes through UnprotectPSW, which also accepts values in the
                // EncryptClass.DESDecrypt format.
                return UnprotectPSW(strRet);

            }
            catch (Exception err)
            {

                System.Windows.MessageBox.Show(err.Message);

            }
            return strRet;
        }

        /// <summary>
        /// The UTF-8 bytes are protected with Windows DPAPI in CurrentUser scope with no extra
        /// entropy. The result is Base64-encoded so it fits in an INI string. Only the same Windows
        /// user account can unprotect it.
        /// </summary>
        private static string ProtectPSW(string strPSW)
        {
            byte[] bytes = ProtectedData.Protect(Encoding.UTF8.GetBytes(strPSW), null, DataProtectionScope.CurrentUser);
            return Convert.ToBase64String(bytes);
        }

        /// <summary>
        /// Reverses ProtectPSW: Base64 to bytes, DPAPI unprotect, then UTF-8 to text.
        /// </summary>
        private static string UnprotectPSW(string strStored)
        {
            try
            {
                byte[] bytes = ProtectedData.Unprotect(Convert.FromBase64String(strStored), null, DataProtectionScope.CurrentUser);
                return Encoding.UTF8.GetString(bytes);
            }
            catch (CryptographicException)
            {
                // If DPAPI rejects the bytes, the stored string is passed to
                // EncryptClass.DESDecrypt with fixed key and IV strings instead.
                return EncryptClass.DESDecrypt(strStored, "DESKEY__", "DESIV___");
            }
            catch (FormatException)
            {
                // If the value is not valid Base64, the same DESDecrypt path is used. Any other
                // exception type propagates to GetPSWFromINI, which shows it.
                return EncryptClass.DESDecrypt(strStored, "DESKEY__", "DESIV___");
            }
        }


        //保存密码到ini
        private void SavePSWToINI(string strUserID, string strPSW)
        {
            // Called only after a successful password check, so rejected logins leave the INI
            // unchanged.
            try
            {
                // A missing flag reads as 0, the same as "not remembered".
                int intRememberPSW_Old = Var.giniLocalConfig.ReadInt("remember_psw", strUserID, 0);

                int intRememberPSW_New = (chkRememberPSW.IsChecked == true) ? 1 : 0;

                // The flag is written only when it differs from the stored one. The "kk" entry
                // below is rewritten on every call.
                if (intRememberPSW_New != intRememberPSW_Old)
                {
                    Var.giniLocalConfig.WriteInt("remember_psw", strUserID, intRememberPSW_New);
                }


                // When checked, the protected password replaces any earlier entry. When unchecked,
                // the entry is overwritten with "", so a stored password is removed at the next
                // successful login.
                if (chkRememberPSW.IsChecked == true)
                {
                    string strPSW_Encrypted = ProtectPSW(strPSW);
                    Var.giniLocalConfig.WriteString("kk", strUserID, strPSW_Encrypted);
                }
                else
                {
                    Var.giniLocalConfig.WriteString("kk", strUserID, "");
                }


            }
            catch (Exception err)
            {

                System.Windows.MessageBox.Show(err.Message);

            }
        }



        //从ini中取密码，并填入密码框
        private void ReadPSWFromINI(string strUserID)
        {

            // Keeps the checkbox and the password box in step with the per-user flag in the INI.
            try
            {
                // An empty or null id leaves both controls unchanged.
                if (strUserID == null || strUserID.Length <= 0)
                {
                    return;
                }


                // Any non-zero flag counts as remembered. A missing key reads as 0.
                int intIsRememberPSW = Var.giniLocalConfig.ReadInt("remember_psw", strUserID, 0);
                if (intIsRememberPSW == 0)
                {
                    // Changing IsChecked from true to false raises chkRememberPSW_Unchecked, which
                    // writes 0 for the selected user. Here the stored flag is already 0.
                    chkRememberPSW.IsChecked = false;

                    pswPassword.Password = "";
                }
                else
                {

                    chkRememberPSW.IsChecked = true;



                    // The "kk" entry is read only when the flag is set. A stale entry left behind
                    // by chkRememberPSW_Unchecked is therefore never shown.
                    pswPassword.Password = GetPSWFromINI(strUserID);
                }

            }
            catch (Exception err)
            {

                System.Windows.MessageBox.Show(err.Message);

            }
        }






        //插入登陆日志
        private bool InsertLog(string strUserID, string strOwnerID)
        {

            // Returns true only when the insert affects at least one row. An exception is shown
            // and the method returns false.
            bool rslt = false;
            try
            {

                string strInterval;
                //如果是在线试用版的话，只存储最近360天的登录记录。否则只存储最近60天的记录

                if (Var.gblnIsUsingOnlineTrial)
                {
                    // Trial mode keeps 360 days of login history; the normal mode keeps 60.
                    strInterval = "360";
                }
                else
                {
                    strInterval = "60";
                }
                // Old rows are pruned on every login before the new row is added. With "60", rows
                // whose login_datetime is earlier than NOW() - INTERVAL 60 DAY are deleted.
                MysqlClass.ExecuteSQL("DELETE FROM log_login WHERE login_datetime < NOW() - INTERVAL " + strInterval + " DAY ");

                // The owner and user ids are placed into the statement as numeric literals. Both
                // come from database values read during the login.
                if (MysqlClass.ExecuteSQL("insert into log_login(owner_id,user_id) values(" + strOwnerID + "," + strUserID + ")") > 0)
                {
                    rslt = true;
                }
                else
                {
                    rslt = false;

                }

            }
            catch (Exception err)
            {

                System.Windows.MessageBox.Show(err.Message);

            }
            finally { }

            // The result only gates the trial expiry check in btnLogin_Click. A false value does
            // not cancel the login.
            return rslt;


        }









        /// <summary>
        /// Two queries are used so that an unknown username (message 20209) is reported separately
        /// from a wrong password (message 20208).
        /// </summary>
        private void btnLogin_Click(object sender, RoutedEventArgs e)
        {

            // Declared outside the try so the finally block can close the reader on every exit
            // path.
            MySqlDataReader mdr = null;
            // Set true only after the user row passes all checks and has been copied. The main
            // window is opened after the finally block, once the connection is closed.
            bool blnIsLogin = false;

            try
            {

                // Disabled while the handler runs and re-enabled in finally, which also runs on
                // each early return.
                btnLogin.IsEnabled = false;

                // The combo's Text is used, not its selected value, so a typed name that is not in
                // the list can still log in.
                String strUsername = cboUsername.Text;

                // Every early return below still passes through finally, so the button is
                // re-enabled.
                if (strUsername.Length <= 0)
                {

                    System.Windows.MessageBox.Show(PblFunction.ReadTextFromLanguage("20201"));

                    return;
                }

                // The trimmed password is used both for the database check and for saving to the
                // INI.
                String strPSW = pswPassword.Password.Trim();

                if (strPSW.Length <= 0)
                {
                    System.Windows.MessageBox.Show(PblFunction.ReadTextFromLanguage("20207"));
                    return;
                }


                // The connection is closed first, and the attempt continues only if
                // MysqlClass.Connection then returns a non-null value. Otherwise it returns
                // without a message.
                MysqlClass.CloseCnn();

                if (MysqlClass.Connection == null)
                {
                    return;
                }

                // The username is sent as a parameter.
                MySqlCommand cmdUserID = new MySqlCommand("select user_id from user where username=@username", MysqlClass.Connection);
                cmdUserID.Parameters.Add(new MySqlParameter("username", strUsername));
                object objUserID = cmdUserID.ExecuteScalar();
                // ExecuteScalar gives null when no row matches. A DBNull becomes "" through
                // ToString. Both cases fail the length check below.
                string strUserID = objUserID == null ? null : objUserID.ToString();

                if (strUserID == null || strUserID.Length <= 0)
                {
                    System.Windows.MessageBox.Show(PblFunction.ReadTextFromLanguage("20209"));
                    return;
                }

                // Cleared on every attempt so an expiry result from an earlier login does not
                // carry over.
                Var.gblnHasExpired = false;


                //验证用户
                string sql = "select * from user where username=@username and psw=@psw ";
                // Username and password are both matched through parameters. Only the first
                // matching row is read.
                MySqlCommand command = new MySqlCommand(sql, MysqlClass.Connection);
                command.Parameters.Add(new MySqlParameter("username", strUsername));
                command.Parameters.Add(new MySqlParameter("psw", strPSW));

                mdr = command.ExecuteReader();
                if (mdr.Read())
                {

                    // The on_job check comes before forbid_login. A row with on_job 0 gets message
                    // 20210 whatever forbid_login holds. A NULL in either column turns into "" and
                    // makes int.Parse throw, which ends in the catch block.
                    if (int.Parse(mdr["on_job"].ToString()) == 0)
                    {
                        System.Windows.MessageBox.Show(PblFunction.ReadTextFromLanguage("20210"));
                    }
                    else if (int.Parse(mdr["forbid_login"].ToString()) == 1)
                    {
                        System.Windows.MessageBox.Show(PblFunction.ReadTextFromLanguage("20211"));
                    }
                    else
                    {

                        // The password is saved before the row is copied. A parse failure further
                        // down still leaves the INI updated, while blnIsLogin stays false.
                        SavePSWToINI(strUserID, strPSW);


                        // The owner id from the user row overrides any id taken from the INI by
                        // InitCtrls.
                        Var.gstrOwnerID = mdr["owner_id"].ToString();

                        //记录用户登陆信息
                        Var.gUser = new UserClass();
                        // Each column is read with int.Parse. A NULL or non-integer value throws,
                        // skips the rest of the copy and leaves blnIsLogin false, with Var.gUser
                        // only partly filled.
                        Var.gUser.UserID = int.Parse(mdr["user_id"].ToString());
                        Var.gUser.Username = mdr["username"].ToString();
                        Var.gUser.Fullname = mdr["fullname"].ToString();
                        Var.gUser.IsAdmin = int.Parse(mdr["is_admin"].ToString());
                        Var.gUser.ViewCost = int.Parse(mdr["view_cost"].ToString());
                        Var.gUser.ViewProfit = int.Parse(mdr["view_profit"].ToString());
                        Var.gUser.EditOtherVoucher = int.Parse(mdr["edit_other_voucher"].ToString());
                        Var.gUser.EPView = int.Parse(mdr["ep_view"].ToString());
                        Var.gUser.EPEdit = int.Parse(mdr["ep_edit"].ToString());
                        Var.gUser.EPDelete = int.Parse(mdr["ep_delete"].ToString());
                        Var.gUser.EPExport = int.Parse(mdr["ep_export"].ToString());

                        // Sales permissions: the enabled flag, then the view/add/edit/delete/print
                        // values for the sq_, so_ and sb_ column groups.
                        Var.gUser.EnabledSalesManagement = int.Parse(mdr["enabled_sales_m"].ToString());
                        Var.gUser.SqView = int.Parse(mdr["sq_view"].ToString());
                        Var.gUser.SqAdd = int.Parse(mdr["sq_add"].ToString());
                        Var.gUser.SqEdit = int.Parse(mdr["sq_edit"].ToString());
                        Var.gUser.SqDelete = int.Parse(mdr["sq_delete"].ToString());
                        Var.gUser.SqPrint = int.Parse(mdr["sq_print"].ToString());
                        Var.gUser.SoView = int.Parse(mdr["so_view"].ToString());
                        Var.gUser.SoAdd = int.Parse(mdr["so_add"].ToString());
                        Var.gUser.SoEdit = int.Parse(mdr["so_edit"].ToString());
                        Var.gUser.SoDelete = int.Parse(mdr["so_delete"].ToString());
                        Var.gUser.SoPrint = int.Parse(mdr["so_print"].ToString());
                        Var.gUser.SbView = int.Parse(mdr["sb_view"].ToString());
                        Var.gUser.SbAdd = int.Parse(mdr["sb_add"].ToString());
                        Var.gUser.SbEdit = int.Parse(mdr["sb_edit"].ToString());
                        Var.gUser.SbDelete = int.Parse(mdr["sb_delete"].ToString());
                        Var.gUser.SbPrint = int.Parse(mdr["sb_print"].ToString());

                        Var.gUser.SSByGoodsView = int.Parse(mdr["sales_statistics_by_goods_view"].ToString());
                        Var.gUser.SSByGoodsExport = int.Parse(mdr["sales_statistics_by_goods_export"].ToString());

                        Var.gUser.SalesPerformanceView = int.Parse(mdr["sales_performance_view"].ToString());
                        Var.gUser.SalesPerformanceExport = int.Parse(mdr["sales_performance_export"].ToString());

                        // Purchase permissions follow the same pattern for the purchase_adviser_,
                        // po_ and pi_ column groups.
                        Var.gUser.EnabledPurchaseManagement = int.Parse(mdr["enabled_purchase_m"].ToString());
                        Var.gUser.PurchaseAdviserView = int.Parse(mdr["purchase_adviser_view"].ToString());
                        Var.gUser.PurchaseAdviserEdit = int.Parse(mdr["purchase_adviser_edit"].ToString());
                        Var.gUser.PoView = int.Parse(mdr["po_view"].ToString());
                        Var.gUser.PoAdd = int.Parse(mdr["po_add"].ToString());
                        Var.gUser.PoEdit = int.Parse(mdr["po_edit"].ToString());
                        Var.gUser.PoDelete = int.Parse(mdr["po_delete"].ToString());
                        Var.gUser.PoPrint = int.Parse(mdr["po_print"].ToString());
                        Var.gUser.PiView = int.Parse(mdr["pi_view"].ToString());
                        Var.gUser.PiAdd = int.Parse(mdr["pi_add"].ToString());
                        Var.gUser.PiEdit = int.Parse(mdr["pi_edit"].ToString());
                        Var.gUser.PiDelete = int.Parse(mdr["pi_delete"].ToString());
                        Var.gUser.PiPrint = int.Parse(mdr["pi_print"].ToString());

                        Var.gUser.EnabledInventoryManagement = int.Parse(mdr["enabled_inventory_m"].ToString());
                        // The GoodsTransfer properties are filled from the stock_transfer_
                        // columns. Property and column names differ here, so a search by one name
                        // will not find the other.
                        Var.gUser.GoodsTransferView = int.Parse(mdr["stock_transfer_view"].ToString());
                        Var.gUser.GoodsTransferAdd = int.Parse(mdr["stock_transfer_add"].ToString());
                        Var.gUser.GoodsTransferEdit = int.Parse(mdr["stock_transfer_edit"].ToString());
                        Var.gUser.GoodsTransferDelete = int.Parse(mdr["stock_transfer_delete"].ToString());
                        Var.gUser.GoodsTransferPrint = int.Parse(mdr["stock_transfer_print"].ToString());
                        Var.gUser.StockCountView = int.Parse(mdr["stock_count_view"].ToString());
                        Var.gUser.StockCountAdd = int.Parse(mdr["stock_count_add"].ToString());
                        Var.gUser.StockCountEdit = int.Parse(mdr["stock_count_edit"].ToString());
                        Var.gUser.StockCountDelete = int.Parse(mdr["stock_count_delete"].ToString());
                        Var.gUser.StockCountImport = int.Parse(mdr["stock_count_import"].ToString());
                        Var.gUser.StockCountExport = int.Parse(mdr["stock_count_export"].ToString());
                        Var.gUser.InternalStockInView = int.Parse(mdr["internal_stockin_view"].ToString());
                        Var.gUser.InternalStockInAdd = int.Parse(mdr["internal_stockin_add"].ToString());
                        Var.gUser.InternalStockInEdit = int.Parse(mdr["internal_stockin_edit"].ToString());
                        Var.gUser.InternalStockInDelete = int.Parse(mdr["internal_stockin_delete"].ToString());
                        Var.gUser.InternalStockInPrint = int.Parse(mdr["internal_stockin_print"].ToString());
                        Var.gUser.InternalStockOutView = int.Parse(mdr["internal_stockout_view"].ToString());
                        Var.gUser.InternalStockOutAdd = int.Parse(mdr["internal_stockout_add"].ToString());
                        Var.gUser.InternalStockOutEdit = int.Parse(mdr["internal_stockout_edit"].ToString());
                        Var.gUser.InternalStockOutDelete = int.Parse(mdr["internal_stockout_delete"].ToString());
                        Var.gUser.InternalStockOutPrint = int.Parse(mdr["internal_stockout_print"].ToString());
                        Var.gUser.StockStatisticsView = int.Parse(mdr["stock_statistics_view"].ToString());

                        // Fund permissions cover receipts, payments, statements, dues, income,
                        // expense and the running account.
                        Var.gUser.EnabledFundManagement = int.Parse(mdr["enabled_fund_m"].ToString());
                        Var.gUser.ReceiptView = int.Parse(mdr["receipt_view"].ToString());
                        Var.gUser.ReceiptAdd = int.Parse(mdr["receipt_add"].ToString());
                        Var.gUser.ReceiptEdit = int.Parse(mdr["receipt_edit"].ToString());
                        Var.gUser.ReceiptDelete = int.Parse(mdr["receipt_delete"].ToString());
                        Var.gUser.ReceiptPrint = int.Parse(mdr["receipt_print"].ToString());
                        Var.gUser.PaymentView = int.Parse(mdr["payment_view"].ToString());
                        Var.gUser.PaymentAdd = int.Parse(mdr["payment_add"].ToString());
                        Var.gUser.PaymentEdit = int.Parse(mdr["payment_edit"].ToString());
                        Var.gUser.PaymentDelete = int.Parse(mdr["payment_delete"].ToString());
                        Var.gUser.PaymentPrint = int.Parse(mdr["payment_print"].ToString());
                        Var.gUser.CustomerStatementView = int.Parse(mdr["customer_statement_view"].ToString());
                        Var.gUser.CustomerStatementExport = int.Parse(mdr["customer_statement_export"].ToString());
                        Var.gUser.CustomerDueView = int.Parse(mdr["customer_due_view"].ToString());
                        Var.gUser.CustomerDueExport = int.Parse(mdr["customer_due_export"].ToString());
                        Var.gUser.SupplierStatementView = int.Parse(mdr["supplier_statement_view"].ToString());
                        Var.gUser.SupplierStatementExport = int.Parse(mdr["supplier_statement_export"].ToString());
                        Var.gUser.SupplierDueView = int.Parse(mdr["supplier_due_view"].ToString());
                        Var.gUser.SupplierDueExport = int.Parse(mdr["supplier_due_export"].ToString());
                        Var.gUser.IncomeView = int.Parse(mdr["income_view"].ToString());
                        Var.gUser.IncomeAdd = int.Parse(mdr["income_add"].ToString());
                        Var.gUser.IncomeEdit = int.Parse(mdr["income_edit"].ToString());
                        Var.gUser.IncomeDelete = int.Parse(mdr["income_delete"].ToString());
                        Var.gUser.ExpenseView = int.Parse(mdr["expense_view"].ToString());
                        Var.gUser.ExpenseAdd = int.Parse(mdr["expense_add"].ToString());
                        Var.gUser.ExpenseEdit = int.Parse(mdr["expense_edit"].ToString());
                        Var.gUser.ExpenseDelete = int.Parse(mdr["expense_delete"].ToString());
                        Var.gUser.RunningAccountView = int.Parse(mdr["running_account_view"].ToString());
                        Var.gUser.RunningAccountExport = int.Parse(mdr["running_account_export"].ToString());

                        // Base data permissions cover warehouses, goods, categories, specs,
                        // customers, suppliers, the sa_ group and the income and expense
                        // categories.
                        Var.gUser.EnabledBaseDataManagement = int.Parse(mdr["enabled_base_data_m"].ToString());
                        Var.gUser.WarehouseView = int.Parse(mdr["warehouse_view"].ToString());
                        Var.gUser.WarehouseAdd = int.Parse(mdr["warehouse_add"].ToString());
                        Var.gUser.WarehouseEdit = int.Parse(mdr["warehouse_edit"].ToString());
                        Var.gUser.WarehouseDelete = int.Parse(mdr["warehouse_delete"].ToString());
                        Var.gUser.GoodsView = int.Parse(mdr["goods_view"].ToString());
                        Var.gUser.GoodsAdd = int.Parse(mdr["goods_add"].ToString());
                        Var.gUser.GoodsEdit = int.Parse(mdr["goods_edit"].ToString());
                        Var.gUser.GoodsDelete = int.Parse(mdr["goods_delete"].ToString());
                        Var.gUser.GoodsImport = int.Parse(mdr["goods_import"].ToString());
                        Var.gUser.GoodsExport = int.Parse(mdr["goods_export"].ToString());
                        Var.gUser.GoodsCategoryView = int.Parse(mdr["goods_category_view"].ToString());
                        Var.gUser.GoodsCategoryAdd = int.Parse(mdr["goods_category_add"].ToString());
                        Var.gUser.GoodsCategoryEdit = int.Parse(mdr["goods_category_edit"].ToString());
                        Var.gUser.GoodsCategoryDelete = int.Parse(mdr["goods_category_delete"].ToString());

                        Var.gUser.SpecView = int.Parse(mdr["spec_view"].ToString());
                        Var.gUser.SpecAdd = int.Parse(mdr["spec_add"].ToString());
                        Var.gUser.SpecEdit = int.Parse(mdr["spec_edit"].ToString());
                        Var.gUser.SpecDelete = int.Parse(mdr["spec_delete"].ToString());

                        Var.gUser.CustomerView = int.Parse(mdr["customer_view"].ToString());
                        Var.gUser.CustomerAdd = int.Parse(mdr["customer_add"].ToString());
                        Var.gUser.CustomerEdit = int.Parse(mdr["customer_edit"].ToString());
                        Var.gUser.CustomerDelete = int.Parse(mdr["customer_delete"].ToString());
                        Var.gUser.CustomerImport = int.Parse(mdr["customer_import"].ToString());
                        Var.gUser.CustomerExport = int.Parse(mdr["customer_export"].ToString());

                        Var.gUser.SupplierView = int.Parse(mdr["supplier_view"].ToString());
                        Var.gUser.SupplierAdd = int.Parse(mdr["supplier_add"].ToString());
                        Var.gUser.SupplierEdit = int.Parse(mdr["supplier_edit"].ToString());
                        Var.gUser.SupplierDelete = int.Parse(mdr["supplier_delete"].ToString());
                        Var.gUser.SupplierImport = int.Parse(mdr["supplier_import"].ToString());
                        Var.gUser.SupplierExport = int.Parse(mdr["supplier_export"].ToString());

                        Var.gUser.SAView = int.Parse(mdr["sa_view"].ToString());
                        Var.gUser.SAAdd = int.Parse(mdr["sa_add"].ToString());
                        Var.gUser.SAEdit = int.Parse(mdr["sa_edit"].ToString());
                        Var.gUser.SADelete = int.Parse(mdr["sa_delete"].ToString());

                        Var.gUser.IncomeCategoryView = int.Parse(mdr["income_category_view"].ToString());
                        Var.gUser.IncomeCategoryAdd = int.Parse(mdr["income_category_add"].ToString());
                        Var.gUser.IncomeCategoryEdit = int.Parse(mdr["income_category_edit"].ToString());
                        Var.gUser.IncomeCategoryDelete = int.Parse(mdr["income_category_delete"].ToString());
                        Var.gUser.ExpenseCategoryView = int.Parse(mdr["expense_category_view"].ToString());
                        Var.gUser.ExpenseCategoryAdd = int.Parse(mdr["expense_category_add"].ToString());
                        Var.gUser.ExpenseCategoryEdit = int.Parse(mdr["expense_category_edit"].ToString());
                        Var.gUser.ExpenseCategoryDelete = int.Parse(mdr["expense_category_delete"].ToString());

                        Var.gUser.EnabledSettingsManagement = int.Parse(mdr["enabled_settings_m"].ToString());
                        Var.gUser.CompanyInfoView = int.Parse(mdr["company_info_view"].ToString());
                        Var.gUser.CompanyInfoEdit = int.Parse(mdr["company_info_edit"].ToString());
                        Var.gUser.SysParaView = int.Parse(mdr["sys_para_view"].ToString());
                        Var.gUser.SysParaEdit = int.Parse(mdr["sys_para_edit"].ToString());
                        // The VoucherStartLettlers properties are filled from the
                        // voucher_start_letters_ columns, as they stand.
                        Var.gUser.VoucherStartLettlersView = int.Parse(mdr["voucher_start_letters_view"].ToString());
                        Var.gUser.VoucherStartLettlersEdit = int.Parse(mdr["voucher_start_letters_edit"].ToString());
                        Var.gUser.UserView = int.Parse(mdr["user_view"].ToString());
                        Var.gUser.UserAdd = int.Parse(mdr["user_add"].ToString());
                        Var.gUser.UserEdit = int.Parse(mdr["user_edit"].ToString());
                        Var.gUser.UserDelete = int.Parse(mdr["user_delete"].ToString());
                        Var.gUser.PrintTemplateEdit = int.Parse(mdr["print_template_edit"].ToString());


                        //写入ini
                        Var.giniLocalConfig.WriteInt("login", "user_id_last_login", int.Parse(mdr["user_id"].ToString()));

                        // The owner id is stored under the section for the current mode. Together
                        // with user_id_last_login, it is what InitCtrls reads at the next start to
                        // fill and preselect the user list.
                        if (Var.gblnIsUsingOnlineTrial)
                        {
                            Var.giniLocalConfig.WriteString("trial", "company_id", Var.gstrOwnerID);
                        }
                        else
                        {
                            Var.giniLocalConfig.WriteString("official", "company_id", Var.gstrOwnerID);
                        }


                        // Reached only when every column above parsed, so Var.gUser is complete
                        // whenever blnIsLogin is true.
                        blnIsLogin = true;


                    }//if (int.Parse(mdr["on_job"].ToString()) == 0)


                }//验证成功
                else
                {

                    // A known username with a non-matching password ends here.
                    System.Windows.MessageBox.Show(PblFunction.ReadTextFromLanguage("20208"));
                }

                // The reader is closed before InsertLog and the expiry check run further commands.
                // The finally block repeats this check for paths that leave earlier.
                if (mdr != null)
                {
                    if (!mdr.IsClosed)
                    {
                        mdr.Close();
                    }
                    mdr = null;
                }

                // Short-circuit order matters. The log row is written only for a successful login,
                // and the expiry check runs only in trial mode after the log insert returned true.
                if (blnIsLogin && InsertLog(strUserID, Var.gstrOwnerID) && Var.gblnIsUsingOnlineTrial)
                {
                    //检查试用是否过期

                    int intNeedShowBuyNow = Var.giniLocalConfig.ReadInt("need_show_buy_now", Var.gUser.UserID.ToString(), 1);


                    // need_show_buy_now defaults to 1. With 1, TrialExpired gets false for its
                    // second argument; after the user has declined the prompt, the stored 0 makes
                    // it get true.
                    bool blnExpiredDataNeedDownload = true;
                    if (intNeedShowBuyNow == 1)
                    {
                        blnExpiredDataNeedDownload = false;
                    }

                    Var.gblnHasExpired = TrialClass.TrialExpired(Var.gstrOwnerID, blnExpiredDataNeedDownload);

                    // The purchase prompt appears only when the trial has expired and the flag is
                    // still 1.
                    if (Var.gblnHasExpired && intNeedShowBuyNow == 1)
                    {
                        if (System.Windows.MessageBox.Show(PblFunction.ReadTextFromLanguage("20212"), PblFunction.ReadTextFromLanguage("20213"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                        {
                            // Yes runs btnBuy_Click through a raised Click event, just as if the
                            // hidden-or-visible buy button had been clicked.
                            btnBuy.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
                        }
                        else
                        {
                            // No stores 0 for this user id, so the prompt is not shown again for
                            // that user.
                            Var.giniLocalConfig.WriteInt("need_show_buy_now", Var.gUser.UserID.ToString(), 0);
                        }
                    }

                }//if (blnIsLogin)

            }
            catch (Exception err)
            {
                // Any exception, including a parse failure while copying columns, is shown here.
                // blnIsLogin keeps its value and decides whether the main window opens.
                System.Windows.MessageBox.Show(err.Message);
            }
            finally
            {


                // Closes the reader when an early return or exception left it open.
                if (mdr != null)
                {
                    if (!mdr.IsClosed)
                    {
                        mdr.Close();
                    }
                    mdr = null;
                }

                //关闭登陆线程中的数据库连接
                MysqlClass.CloseCnn();
                // Re-enabled on every path, so a failed attempt can be retried.
                btnLogin.IsEnabled = true;
            }//finally

            // Runs after finally, so the connection is already closed when MainWindow is created.
            // The main window is shown before this window closes.
            if (blnIsLogin)
            {
                MainWindow objWindow = new MainWindow();

                objWindow.Show();
                this.Close();
            }


        }




        #region "快捷方法"
        /// <summary>
        /// Enter in the password box raises btnLogin's Click event, taking the same path as a mouse
        /// click.
        /// </summary>
        private void pswPassword_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            try
            {

                if (e.Key == Key.Enter)
                {
                    btnLogin.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
                }
            }
            catch (Exception err)
            {

                System.Windows.MessageBox.Show(err.Message);

            }
        }

        /// <summary>
        /// Enter in the username box moves focus to an empty password box. If a password is already
        /// filled in, for example a remembered one, it logs in straight away.
        /// </summary>
        private void cboUsername_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            try
            {

                if (e.Key == Key.Enter)
                {
                    if (pswPassword.Password.Trim().Length <= 0)
                    {
                        pswPassword.Focus();
                    }
                    else
                    {
                        btnLogin.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
                    }
                }
            }
            catch (Exception err)
            {

                System.Windows.MessageBox.Show(err.Message);

            }
        }
        #endregion

        /// <summary>
        /// Refreshes the remember checkbox and password whenever another user is selected.
        /// ReadPSWFromINI sets the password box in both of its branches.
        /// </summary>
        private void cboUsername_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (cboUsername.SelectedValue != null)
                {
                    string strUserID = cboUsername.SelectedValue.ToString();

                    ReadPSWFromINI(strUserID);
                }

            }
            catch (Exception err)
            {

                System.Windows.MessageBox.Show(err.Message);

            }
        }

        /// <summary>
        /// The flag is written at once, without waiting for a login. The "kk" entry stays until the
        /// next successful login overwrites it with "", but it is not read while the flag is 0.
        /// </summary>
        private void chkRememberPSW_Unchecked(object sender, RoutedEventArgs e)
        {
            if (cboUsername.SelectedValue != null)
            {
                Var.giniLocalConfig.WriteInt("remember_psw", cboUsername.SelectedValue.ToString(), 0);
            }
        }

        /// <summary>
        /// Opens the database settings dialog modally, owned by the window that hosts this one.
        /// </summary>
        private void btnSettings_Click(object sender, RoutedEventArgs e)
        {
            new MysqlSettingsWindow() { Owner = System.Windows.Window.GetWindow(this) }.ShowDialog();
        }

        /// <summary>
        /// Opens the purchase web page through Process.Start. It is also reached from the trial
        /// expiry prompt in btnLogin_Click.
        /// </summary>
        private void btnBuy_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Process.Start("http://www.jalletia.com/index.php?option=com_k2&view=item&layout=item&id=12&Itemid=625");
            }
            catch (Exception err)
            {

                System.Windows.MessageBox.Show(err.Message);

            }

        }

        /// <summary>
        /// Opens the activation dialog modally, owned by this window.
        /// </summary>
        private void btnActivate_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                new ActivateWindow() { Owner = this }.ShowDialog();
            }
            catch (Exception err)
            {

                System.Windows.MessageBox.Show(err.Message);

            }




        }

    }
}
