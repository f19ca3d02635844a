/*
 * Lets the logged-in user change their password. Save validates the three password boxes locally,
 * then checks the old password by looking for a user row that matches Var.gUser.UserID, the
 * entered password and Var.gstrOwnerID. Only if that row exists is its psw column updated. Each
 * failed check shows a localized message and returns without writing.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using MySql.Data.MySqlClient;
using seltalor.MyClass;

namespace seltalor.Settings
{
    /// <summary>
    /// Interaction logic for ModifyPSWWindow.xaml
    /// </summary>
    public partial class ModifyPSWWindow : Window
    {
        public ModifyPSWWindow()
        {
            try
            {
                InitializeComponent();

                InitCtrls();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void InitCtrls()
        {
            // These texts only show who is changing the password; the database calls below
            // identify the user by Var.gUser.UserID.
            txtUsername.Text = Var.gUser.Username;
            txtFullName.Text = Var.gUser.Fullname;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string strUsername = txtUsername.Text.Trim();
                // All three passwords are trimmed first, so leading or trailing spaces never count
                // toward the length or the comparisons.
                string strOldPsw = pswOldPassword.Password.Trim();
                if(strOldPsw.Length<=0)
                {
                    MessageBox.Show(PblFunction.ReadTextFromLanguage("30259"));
                    return;
                }

                // Each box must hold at least six characters after trimming; an empty box gets its
                // own message before this length check.
                if (strOldPsw.Length < 6)
                {
                    MessageBox.Show(PblFunction.ReadTextFromLanguage("30260"));
                    return;
                }

                string strNewPsw = pswNewPassword.Password.Trim();
                if (strNewPsw.Length <= 0)
                {
                    MessageBox.Show(PblFunction.ReadTextFromLanguage("30259"));
                    return;
                }

                if (strNewPsw.Length < 6)
                {
                    MessageBox.Show(PblFunction.ReadTextFromLanguage("30260"));
                    return;
                }

                string strConfirmPsw = pswConfirmPassword.Password.Trim();
                if (strConfirmPsw.Length <= 0)
                {
                    MessageBox.Show(PblFunction.ReadTextFromLanguage("30259"));
                    return;
                }

                if (strConfirmPsw.Length < 6)
                {
                    MessageBox.Show(PblFunction.ReadTextFromLanguage("30260"));
                    return;
                }

                // The confirmation must match before the new password is compared with the old
                // one, so a mistyped confirmation is reported first.
                if (strNewPsw.Equals(strConfirmPsw) == false)
                {
                    MessageBox.Show(PblFunction.ReadTextFromLanguage("30261"));
                    return;
                }

                if (strNewPsw.Equals(strOldPsw))
                {
                    MessageBox.Show(PblFunction.ReadTextFromLanguage("30262"));
                    return;
                }

                // Resets the shared connection before the lookup; the finally block closes it
                // again afterwards.
                MysqlClass.CloseCnn();
                // No matching row for this user id, old password and owner id means the old
                // password is wrong, and nothing is updated.
                if (!MysqlClass.ExistedData("select * from user where user_id = " + Var.gUser.UserID.ToString() + " and psw=" + PblFunction.SngQuote(strOldPsw) + " and owner_id=" + Var.gstrOwnerID))
                {
                    MessageBox.Show(PblFunction.ReadTextFromLanguage("30263"));
                    return;
                }

                // Success is shown for any non-negative result from ExecuteSQL; a negative result
                // shows nothing.
                if (MysqlClass.ExecuteSQL("update user set psw=" + PblFunction.SngQuote(strNewPsw) + " where user_id=" + Var.gUser.UserID.ToString() + " and owner_id=" + Var.gstrOwnerID) >= 0)
                {
                    MessageBox.Show(PblFunction.ReadTextFromLanguage("30264"));
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                MysqlClass.CloseCnn();
            }
        }
    }
}
