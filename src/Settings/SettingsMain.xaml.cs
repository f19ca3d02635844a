/*
 * Builds the settings landing page. On construction it shows or collapses each settings panel
 * according to the permission flags of the logged-in user in Var.gUser, then gives the panels a
 * shared top margin. Clicking a panel either opens a tab in the hosting MainWindow by a numeric
 * tab id or opens a modal settings dialog owned by the host window.
 */
using seltalor.MyClass;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace seltalor.Settings
{
    /// <summary>
    /// SettingsMain.xaml 的交互逻辑
    /// </summary>
    public partial class SettingsMain : UserControl
    {
        public SettingsMain()
        {
            try
            {
                InitializeComponent();
                // If either step throws, the message is shown, the rest is skipped, and the
                // control is still constructed.
                Permission();
                Layout();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        private void Layout()
        {
            try
            {
                Thickness NewThickness;
                // One top value from SysFunction.GetTopForLayout is applied to all five panels,
                // and each panel keeps its own left, right and bottom margins.
                double dblTop = SysFunction.GetTopForLayout();

                NewThickness = new Thickness(spCompanySettings.Margin.Left, dblTop, spCompanySettings.Margin.Right, spCompanySettings.Margin.Bottom);
                spCompanySettings.Margin = NewThickness;

                NewThickness = new Thickness(spSysParaSettings.Margin.Left, dblTop, spSysParaSettings.Margin.Right, spSysParaSettings.Margin.Bottom);
                spSysParaSettings.Margin = NewThickness;

                NewThickness = new Thickness(spPrintTemplate.Margin.Left, dblTop, spPrintTemplate.Margin.Right, spPrintTemplate.Margin.Bottom);
                spPrintTemplate.Margin = NewThickness;

                NewThickness = new Thickness(spUser.Margin.Left, dblTop, spUser.Margin.Right, spUser.Margin.Bottom);
                spUser.Margin = NewThickness;

                NewThickness = new Thickness(spStartLetters.Margin.Left, dblTop, spStartLetters.Margin.Right, spStartLetters.Margin.Bottom);
                spStartLetters.Margin = NewThickness;
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        private void Permission()
        {
            try
            {
                // A flag grants access only when it equals 1, and any other value collapses the
                // panel. An IsAdmin of 1 overrides every check in this method.
                if (Var.gUser.CompanyInfoView == 1 || Var.gUser.IsAdmin == 1)
                {
                    spCompanySettings.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    spCompanySettings.Visibility = System.Windows.Visibility.Collapsed;
                }

                if (Var.gUser.SysParaView == 1 || Var.gUser.IsAdmin == 1)
                {
                    spSysParaSettings.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    spSysParaSettings.Visibility = System.Windows.Visibility.Collapsed;
                }

                if (Var.gUser.VoucherStartLettlersView == 1 || Var.gUser.IsAdmin == 1)
                {
                    spStartLetters.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    spStartLetters.Visibility = System.Windows.Visibility.Collapsed;
                }

                if (Var.gUser.UserView == 1 || Var.gUser.IsAdmin == 1)
                {
                    spUser.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    spUser.Visibility = System.Windows.Visibility.Collapsed;
                }

                // The print template panel is gated by an edit flag, while the other panels use
                // view flags.
                if (Var.gUser.PrintTemplateEdit == 1 || Var.gUser.IsAdmin == 1)
                {
                    spPrintTemplate.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    spPrintTemplate.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
            catch (Exception e)
            {
                System.Windows.MessageBox.Show(e.Message);
            }

        }


        private void spUser_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The cast requires this control to be hosted in a MainWindow. OpenTab receives the
            // sender, the event and a tab id, with the remaining arguments fixed at -1 and null.
            MainWindow MainWindow = ((MainWindow)Window.GetWindow(this));
            MainWindow.OpenTab(sender, e, 300, -1, null, null, null);
        }

        private void spSysParaSettings_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            MainWindow MainWindow = ((MainWindow)Window.GetWindow(this));
            MainWindow.OpenTab(sender, e, 302, -1, null, null, null);
        }

        private void spCompanySettings_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // ShowDialog blocks until the dialog closes, and Owner keeps the dialog tied to the
            // host window.
            new CompanySettingsWindow { Owner = Window.GetWindow(this) }.ShowDialog();
        }

        private void spBizFiled_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
             // Permission never changes this panel's visibility, so it is reachable whatever the
             // user's flags.
             new FiledSettingsWindow { Owner = Window.GetWindow(this) }.ShowDialog();
        }

        private void spPrintTemplate_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            MainWindow MainWindow = ((MainWindow)Window.GetWindow(this));
            // Uses the same MainWindow hand-off as the other tab panels, differing only in the tab
            // id.
            MainWindow.OpenTab(sender, e, 303, -1, null, null, null);
        }

        private void spStartLetters_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            MainWindow MainWindow = ((MainWindow)Window.GetWindow(this));
            MainWindow.OpenTab(sender, e, 304, -1, null, null, null);
        }
        
        private void spLanguage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

        }
    }
}
