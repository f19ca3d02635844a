/*
 * A WPF dialog that adds a settlement account for the current owner, or renames an existing one,
 * in the settlement_account MySQL table. The caller must call PassParameters first: it sets the
 * mode, and in modify mode it loads the account's current name into txtName. btnSave_Click trims
 * and checks the name, rejects a name that the same owner already uses, then runs an insert or an
 * update. After any write that affects at least one row, it sets MyClass.Var.NeedRefreshSA so that
 * other views can reload their account lists.
 */
using MySql.Data.MySqlClient;
using System;
using System.Windows;

namespace seltalor.BaseDataFolder
{
    /// <summary>
    /// SettlementAccountSetupWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SettlementAccountSetupWindow : Window
    {
        /// <summary>
        /// The mode chosen in PassParameters; btnSave_Click branches on it, and the field keeps its
        /// starting value of -1 until PassParameters runs.
        /// </summary>
        private int mintOPType = -1;
        /// <summary>
        /// Filled only in modify mode; it is the key used in the update's where clause.
        /// </summary>
        private string mstrID;
        /// <summary>
        /// The name as stored when the window opened, so that saving an unchanged name can skip the
        /// duplicate check.
        /// </summary>
        private string mstrName;
        public SettlementAccountSetupWindow()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception EX)
            {
                MessageBox.Show(EX.Message);
            }
        }

        /// <summary>
        /// Escapes the text with MySqlHelper.EscapeString and wraps it in single quotes, so that a
        /// quote inside the value cannot end the SQL literal early; null becomes the empty literal
        /// ''.
        /// </summary>
        private static string SqlValue(string strValue)
        {
            return "'" + MySqlHelper.EscapeString(strValue ?? "") + "'";
        }

        /// <summary>
        /// intOPType: 1-add;2-update
        /// </summary>
        /// <param name="intOPType"></param>
        /// <param name="strID"></param>
        public void PassParameters(int intOPType, string strID = null)
        {
            mintOPType = intOPType;

            // The title text comes from the language table, looked up by key; add mode changes
            // nothing else.
            if (mintOPType == Mode.OPType.ADD)
            {
                Title = MyClass.PblFunction.ReadTextFromLanguage("30331");
            }
            else if (mintOPType == Mode.OPType.MODIFY)
            {
                Title = MyClass.PblFunction.ReadTextFromLanguage("30332");
                mstrID = strID;
                //query account display name
                String strSQL = "select account_name from settlement_account where account_id=" + SqlValue(strID);
                // Remembered both for display and for the "name unchanged" test in btnSave_Click.
                mstrName = MyClass.MysqlClass.GetOneFieldValue(strSQL);
                txtName.Text = mstrName;
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MyClass.MysqlClass.CloseCnn();
                String strName = txtName.Text.Trim().ToString();
                
                // The name is trimmed first, so a name made only of spaces counts as empty and is
                // rejected here.
                if (strName.Length <= 0)
                {
                    MessageBox.Show(MyClass.PblFunction.ReadTextFromLanguage("30334"));
                    return;
                }

                #region insert
                if (mintOPType==Mode.OPType.ADD)
                {
                    // The uniqueness check covers only rows with the same owner_id, so two owners
                    // may use the same account name.
                    if (MyClass.MysqlClass.ExistedData("select * from settlement_account where owner_id=" + SqlValue(MyClass.Var.gstrOwnerID) +" and account_name="+MyClass.PblFunction.SngQuote(strName)))
                    {
                        MessageBox.Show(MyClass.PblFunction.ReadTextFromLanguage("30335"));
                        return;
                    }

                    String strSQL = "insert into settlement_account(owner_id,account_name) values(" + SqlValue(MyClass.Var.gstrOwnerID) + "," + MyClass.PblFunction.SngQuote(strName) + ")";
                    int intResult = MyClass.MysqlClass.ExecuteSQL(strSQL);

                    // The textbox is cleared and the window stays open, so the user can add
                    // several accounts in a row; the modify branch closes the window instead.
                    if (intResult > 0)
                    {
                        MyClass.Var.NeedRefreshSA = true;
                        MessageBox.Show(MyClass.PblFunction.ReadTextFromLanguage("30014"));
                        txtName.Text = "";
                    }
                }
                #endregion
                #region update
                else if (mintOPType==Mode.OPType.MODIFY)
                {
                    // The check is skipped when the trimmed name equals the stored one, because
                    // that row would otherwise count as a duplicate of itself; the comparison is
                    // ordinal, so a change of letter case alone still runs the check.
                    if (!strName.Equals(mstrName) && MyClass.MysqlClass.ExistedData("select * from settlement_account where owner_id=" + SqlValue(MyClass.Var.gstrOwnerID) + " and account_name=" + MyClass.PblFunction.SngQuote(strName)))
                    {
                        MessageBox.Show(MyClass.PblFunction.ReadTextFromLanguage("30335"));
                        return;
                    }
                    String strSQL = "update settlement_account set account_name=" + MyClass.PblFunction.SngQuote(strName) + " where account_id=" + SqlValue(mstrID);
                    int intResult = MyClass.MysqlClass.ExecuteSQL(strSQL);

                    if (intResult > 0)
                    {
                        MyClass.Var.NeedRefreshSA = true;
                        MessageBox.Show(MyClass.PblFunction.ReadTextFromLanguage("30014"));
                        this.Close();
                    }
                }
                #endregion
            }
            catch (Exception EX)
            {
                // Any failure in the checks or the writes ends up here; the finally block still
                // runs CloseCnn.
                MessageBox.Show(EX.Message);
            }
            finally
            {
                MyClass.MysqlClass.CloseCnn();
            }
        }
    }
}
