using seltalor.MyClass;
using System;
using System.Windows;

namespace seltalor.Settings
{
    /// <summary>
    /// VersionWindow.xaml 的交互逻辑
    /// </summary>
    public partial class VersionWindow : Window
    {
        public VersionWindow()
        {
            try
            {
                InitializeComponent();

                InitCtrls();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        private void InitCtrls()
        {
            try
            {
                txtSWName.Text = PblFunction.GetSoftwareName();

                // The version is the executing assembly's four-part version, prefixed with "V" and
                // followed by a fixed build suffix.
                txtVersion.Text = "V" 
                    + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString() + " build 2022-2-25" ;

                // All three conditions are needed. A null license, an IsActived other than 1, or a
                // null SN each make all five fields fall back to the placeholder text.
                if (Var.gLicense != null && Var.gLicense.IsActived == 1 && Var.gLicense.SN != null)
                {
                    txtLicensedCompany.Text = Var.gLicense.CompanyName;
                    txtActivatedDate.Text = Var.gLicense.ActivatedTime;
                    txtEndDate.Text = Var.gLicense.AfterSalesServiceTime;
                    txtMachineCode.Text = Var.gLicense.MachineCode;
                    txtSN.Text = Var.gLicense.SN;
                }
                else
                {
                    txtLicensedCompany.Text = PblFunction.ReadTextFromLanguage("10378");
                    txtActivatedDate.Text = PblFunction.ReadTextFromLanguage("10378");
                    txtEndDate.Text = PblFunction.ReadTextFromLanguage("10378");
                    txtMachineCode.Text = PblFunction.ReadTextFromLanguage("10378");
                    txtSN.Text = PblFunction.ReadTextFromLanguage("10378");
                }

                string str;
                if (Var.gintCurLanguageID == 0 || Var.gintCurLanguageID == 777)
                {
                    str = "©示例软件有限公司";
                }
                else
                {
                    str = "©Sampleware Software Co., LTD";
                }

                txtCopyright.Text = str;
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        private void btnWebsite_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start("http://www.sampleware.example");
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        private void btnUpgrade_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Both global flags are set before AutoUpdate is called, and gblnIsFromAboutPage
                // stays true until Window_Closed resets it.
                Var.gblnIsFromAboutPage = true;
                Var.gblnAlreadyShowMsgForNoNeedUpgrade = false;

                SysFunction.AutoUpdate(false, false, false, true, Var.gintCurLanguageID);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            Var.gblnIsFromAboutPage = false;
        }

        private void btnAgreement_Click(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start("http://www.sampleware.example/agreement/license.html");
        }

        private void txtSN_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The serial is copied through SysFunction.CopyAndShowTooltip only when a license with
            // a serial exists. The shared Var.SmallTooltip it uses is closed again on MouseLeave.
            if (Var.gLicense != null && Var.gLicense.SN != null)
            {
                SysFunction.CopyAndShowTooltip(Var.gLicense.SN);
            }
        }

        private void txtSN_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            Var.SmallTooltip.IsOpen = false;
        }
    }
}
