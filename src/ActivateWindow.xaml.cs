/*
 * Takes a 16-character serial number plus company name, contact and mobile, checks that each is
 * present, and sends them to HttpHelper.RegPC. When that call returns 1, it clears the stored
 * database server, shows a message, closes the connection and restarts the program from its own
 * assembly path. Any exception during construction or registration is shown in a message box.
 */
using System;
using System.Windows;
using seltalor.MyClass;

namespace seltalor
{
    public partial class ActivateWindow : Window
    {
        public ActivateWindow()
        {
            try
            {
                InitializeComponent();
                // The owner ID is reset before the INI settings are loaded.
                InitVar();

                SysFunction.InitINIFile();

                InitCtrls();
            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void InitVar()
        {
            Var.gstrOwnerID = null;
        }

        private void InitCtrls()
        {
            // This matches the exact-length check in btnR_Click, so the box cannot hold more than
            // a valid serial.
            txtS.MaxLength = 16;
        }

        /// <summary>
        /// Shows the login window first. When asked, it also opens the MySQL settings window with
        /// the login window as its owner. This window closes last.
        /// </summary>
        private void GoToWindows(Boolean blnOpenSqlSetingsWindow)
        {
            LoginWindow LoginWindow = new LoginWindow();
            LoginWindow.Show();
            if (blnOpenSqlSetingsWindow == true)
            {
                new Settings.MysqlSettingsWindow { Owner = LoginWindow }.Show();
            }
            this.Close();
        }

        private void btnR_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string strSerialNo = txtS.Text.Trim();
                // Each field is trimmed first, so input made only of spaces counts as empty. The
                // checks stop at the first field that fails.
                if (strSerialNo.Length <= 0)
                {
                    MessageBox.Show(PblFunction.ReadTextFromLanguage("20304"));
                    return;
                }

                if (strSerialNo.Length != 16)
                {
                    MessageBox.Show(PblFunction.ReadTextFromLanguage("20305"));
                    return;
                }

                string strCompanyName = txtCompanyName.Text.Trim();
                if (strCompanyName.Length <= 0)
                {
                    MessageBox.Show(PblFunction.ReadTextFromLanguage("20108"));
                    return;
                }

                string strContact = txtContact.Text.Trim();
                if (strContact.Length <= 0)
                {
                    MessageBox.Show(PblFunction.ReadTextFromLanguage("20109"));
                    return;
                }

                string strMobile = txtMobile.Text.Trim();
                if (strMobile.Length <= 0)
                {
                    MessageBox.Show(PblFunction.ReadTextFromLanguage("20306"));
                    return;
                }

                // Any result other than 1 leaves the window open with no message.
                if (HttpHelper.RegPC(strSerialNo, strCompanyName, strContact, strMobile,true) == 1)
                {
                    MysqlClass.DBSever = null;

                    MessageBox.Show(PblFunction.ReadTextFromLanguage("20307"));
                    MysqlClass.CloseCnn();

                    // Shutdown is requested first, and then a new process is started from the same
                    // executable path.
                    Application.Current.Shutdown();
                    System.Diagnostics.Process.Start(Application.ResourceAssembly.Location);
                 
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
