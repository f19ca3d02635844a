/*
 * Support panel with two click actions that each read a target from the global ini configuration
 * and pass it to the operating system through Process.Start. Any error from either step is shown
 * in a message box.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using seltalor.MyClass;

namespace seltalor.Settings
{
    /// <summary>
    /// TechSupport.xaml 的交互逻辑
    /// </summary>
    public partial class TechSupport : UserControl
    {
        public TechSupport()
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

        private void spQQ_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Reads key qq1 in section qq, falling back to the built-in default, and builds a
                // link in the custom URI scheme shown; Windows hands it to whatever handler is
                // registered for that scheme.
                string strQQ = Var.giniConfig.ReadString("qq", "qq1", "100000001");

                System.Diagnostics.Process.Start("tencent://message/?uin=" + strQQ);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void btnDownloadBaiWoBa_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string strWeixinURL = Var.giniConfig.ReadString("url", "baiwoba", "https://www.bangwo8.com/get_newest_userclient.php");
                // An empty configured value shows a localized message instead of starting a
                // process; when the key is absent, the built-in default address is used.
                if (strWeixinURL.Length <= 0)
                {
                    MessageBox.Show(PblFunction.ReadTextFromLanguage("30272"));
                    return;
                }

                System.Diagnostics.Process.Start(strWeixinURL);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
