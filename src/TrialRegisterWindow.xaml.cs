/*
 * Registers a trial account. btnRegister_Click checks company, contact, mobile, password and the
 * agreement box, then rejects a company name already in the owner table or a mobile already in the
 * user table. If TrialClass.BuildDataWhenRegisterTrial returns true, the new owner_id is read back
 * by company name. That ID and the name go into the INI "trial" section and Var.gstrOwnerID, and
 * the login window replaces this one. The database connection is closed before the lookups and
 * again in finally, whatever the outcome.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using seltalor.MyClass;

namespace seltalor
{
    public partial class TrialRegisterWindow : Window
    {
        public TrialRegisterWindow()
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

        private void InitCtrls()
        {

        }

        private void GoToLogin()
        {
            LoginWindow loginWindow = new LoginWindow();
            loginWindow.Show();
            this.Close();
        }

        private void btnRegister_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string strCompanyName = txtCompanyName.Text.Trim();

                if (strCompanyName.Length <= 0)
                {
                    MessageBox.Show(PblFunction.ReadTextFromLanguage("20108"));
                    return;
                }

                string strContact = txtContactName.Text.Trim();
                if (strContact.Length <= 0)
                {
                    MessageBox.Show(PblFunction.ReadTextFromLanguage("20109"));
                    return;                
                }

                string strMobile = txtMobile.Text.Trim();
                if (strMobile.Length <= 0)
                {
                    MessageBox.Show(PblFunction.ReadTextFromLanguage("20110"));
                    return;
                }

                string strPSW = txtPSW.Text.Trim();
                if (strPSW.Length <= 0)
                {
                    MessageBox.Show(PblFunction.ReadTextFromLanguage("20111"));
                    return;
                }

                // The empty case is caught first with its own message. Here "abc12" (length 5) is
                // rejected, while "abc123" passes.
                if (strPSW.Length < 6)
                {
                    MessageBox.Show(PblFunction.ReadTextFromLanguage("20112"));
                    return;
                }

                // IsChecked is a nullable bool, so only an explicit false stops registration here.
                if (chkAgreement.IsChecked == false)
                {
                    MessageBox.Show(PblFunction.ReadTextFromLanguage("20113"));
                    return;
                }

                MysqlClass.CloseCnn();

                // Any row whose owner_name equals the quoted company name blocks registration.
                if (MysqlClass.ExistedData("select * from owner where owner_name=" + PblFunction.SngQuote(strCompanyName) ))
                {
                    MessageBox.Show(PblFunction.ReadTextFromLanguage("20114"));
                    return;
                }

                // The mobile number serves as the username, so it is checked against the user
                // table.
                if (MysqlClass.ExistedData("select * from user where username=" + PblFunction.SngQuote(strMobile)))
                {
                    MessageBox.Show(PblFunction.ReadTextFromLanguage("20115"));
                    return;
                }


                if (TrialClass.BuildDataWhenRegisterTrial(strCompanyName, strContact, strMobile, strPSW) == true)
                {
                    // The ID is looked up by company name, which the earlier owner check kept from
                    // matching an existing row before registration.
                    String strOwnerID = MysqlClass.GetOneFieldValue("select owner_id from owner where owner_name=" + PblFunction.SngQuote(strCompanyName));

                    // A non-empty company_id under "trial" is what TrialWindow's btnTrial_Click
                    // reads to skip this window and go straight to login.
                    Var.giniLocalConfig.WriteString("trial", "company_name", strCompanyName);
                    Var.giniLocalConfig.WriteString("trial", "company_id", strOwnerID);
                    Var.gstrOwnerID = strOwnerID;
                    GoToLogin();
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

        private void txtMobile_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Keystrokes in the mobile box are filtered through the shared
            // PblFunction.PreviewTextInput handler.
            PblFunction.PreviewTextInput(sender, e);
        }

        private void btnLogin_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Going to login needs only the agreement box checked. No fields are checked.
                if (chkAgreement.IsChecked == false)
                {
                    MessageBox.Show(PblFunction.ReadTextFromLanguage("20113"));
                    return;
                }

                GoToLogin();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void btnAgreement_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Any failure to open the agreement page is reported in a message box.
                System.Diagnostics.Process.Start("http://www.vendor-site.example/agreement/license.html");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void btnSwitchLanguage_Click(object sender, RoutedEventArgs e)
        {
            // ShowDialog blocks until the language window closes; that window is owned by the
            // window containing this one.
            new Settings.LanguageSettingsWindow { Owner = Window.GetWindow(this) }.ShowDialog();
        }
    }
}
