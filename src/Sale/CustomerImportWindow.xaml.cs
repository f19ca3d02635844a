/*
 * Lets the user fetch a template, pick an Excel file and import customers from it, with a progress
 * bar showing 1 at the start, 100 on success and 0 on failure. The import runs inside the click
 * handler on the UI thread. While it runs, a static busy flag is set, the cursor shows wait and
 * the Import button is disabled. While that flag is set, closing the window asks for confirmation.
 * On Yes it sets the shared cancel flag in MyClass.Var, which the import helper can read. Progress
 * updates go through a delegate bound to the bar's SetValue and are run by the dispatcher.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MySql.Data.MySqlClient;

namespace seltalor.Sale
{
    /// <summary>
    /// CustomerImportWindow.xaml 的交互逻辑
    /// </summary>
    public partial class CustomerImportWindow : Window
    {
        private delegate void UpdateProgressBarDelegate(System.Windows.DependencyProperty dp, Object value);
        /// <summary>
        /// Static, so shared by every instance of this window; it is rebound to the current
        /// window's progress bar at each import.
        /// </summary>
        private static UpdateProgressBarDelegate mDelegateProgressBar;
        private static bool mblnIsImportingData;
        
        public CustomerImportWindow()
        {
            try
            {
                InitializeComponent();

                // Both flags are reset on construction so a cancel request left by an earlier
                // window does not carry into this one.
                mblnIsImportingData = false;
                MyClass.Var.gblnNeedToCancelImportCustomer = false;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btnDownload_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // 从模板下载
                MyClass.ExcelHelper.DownloadExcelTemplate(1);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void btnSelectFile_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                //选择Excel文件
                string strSelect = MyClass.ExcelHelper.OpenExcelDialog();
                // A null result leaves the previously entered path in place.
                if (strSelect != null)
                {
                    txtFilePath.Text = strSelect;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void btnImport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string excelPath = txtFilePath.Text;
                // Returning here still runs the finally block, which only re-applies the idle
                // state.
                if (excelPath.Length <= 0)
                {
                    MessageBox.Show(MyClass.PblFunction.ReadTextFromLanguage("30077"));
                    return;
                }

                Mouse.OverrideCursor = Cursors.Wait;
                btnImport.IsEnabled = false;
                mblnIsImportingData = true;


                // 进度条
                mDelegateProgressBar = new UpdateProgressBarDelegate(progressBar.SetValue);
                // The delegate must be bound before this first ShowProgressBar call, because
                // ShowProgressBar invokes it.
                ShowProgressBar(1);

                // 导入
                if (MyClass.ExcelHelper.ImportCustomer(excelPath))
                {
                    ShowProgressBar(100);
                    Customer.Feedback(true);

                }
                else
                {
                    ShowProgressBar(0);
                }
                
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                btnImport.IsEnabled = true;
                Mouse.OverrideCursor = null;
                mblnIsImportingData = false;
            }
        }

        public void ShowProgressBar(int intProgress)
        {
            Dispatcher.Invoke(mDelegateProgressBar, System.Windows.Threading.DispatcherPriority.Background,
                    System.Windows.Controls.Primitives.RangeBase.ValueProperty, Convert.ToDouble(intProgress));
        }

        /// <summary>
        /// When no import is running the close proceeds without asking; during an import, No keeps
        /// the window open and leaves the cancel flag unchanged.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // 如果正在进行
            if (mblnIsImportingData)
            {
                if (MessageBox.Show(MyClass.PblFunction.ReadTextFromLanguage("30082"), "",
                    MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    e.Cancel = false;
                    MyClass.Var.gblnNeedToCancelImportCustomer = true;
                }
                else
                {
                    e.Cancel = true;
                }
            }
        }
    }
}
