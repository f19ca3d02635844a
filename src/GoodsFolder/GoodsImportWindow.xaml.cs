/*
 * Lets the user download an import template, choose a workbook path and pass it to
 * ExcelHelper.ImportGoods, with a progress bar, a wait cursor and a disabled Import button during
 * the run. The static mblnIsImportingData is true only from the start of an import until its
 * finally block. Window_Closing reads that flag to ask before closing and, on Yes, raises
 * Var.gblnNeedToCancelImportGoods. ShowProgressBar needs mDelegateProgressBar, which
 * btnImport_Click creates before its first call.
 */
using System;
using System.Windows;
using System.Windows.Input;
using seltalor.MyClass;

namespace seltalor.GoodsFolder
{
    /// <summary>
    /// GoodsImportWindow.xaml 的交互逻辑
    /// </summary>
    public partial class GoodsImportWindow : Window
    {
        /// <summary>
        /// Matches DependencyObject.SetValue(dp, value), so an instance bound to
        /// progressBar.SetValue can be passed to Dispatcher.Invoke.
        /// </summary>
        private delegate void UpdateProgressBarDelegate(System.Windows.DependencyProperty dp, Object value);
        private static UpdateProgressBarDelegate mDelegateProgressBar;
        private static bool mblnIsImportingData;

        public GoodsImportWindow()
        {
            try
            {
                InitializeComponent();

                // Both flags are static or global and outlive a closed window, so each new window
                // starts with no import running and no cancel request.
                mblnIsImportingData = false;
                Var.gblnNeedToCancelImportGoods = false;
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
                // 从模板下载（4：商品资料导入模板）
                ExcelHelper.DownloadExcelTemplate(4);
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
                string strSelect = ExcelHelper.OpenExcelDialog();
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
                string strExcelPath = txtFilePath.Text;
                // An empty path stops here; the return still passes through finally, which only
                // restores the button, the cursor and the flag.
                if (strExcelPath.Length <= 0)
                {
                    MessageBox.Show(PblFunction.ReadTextFromLanguage("30077"));
                    return;
                }

                Mouse.OverrideCursor = Cursors.Wait;
                btnImport.IsEnabled = false;
                mblnIsImportingData = true;

                mDelegateProgressBar = new UpdateProgressBarDelegate(progressBar.SetValue);
                ShowProgressBar(1);

                // ImportGoods runs on this thread; true fills the bar and raises
                // Var.NeedRefreshGoods_Goods, while false resets the bar to 0.
                if (ExcelHelper.ImportGoods(strExcelPath))
                {
                    ShowProgressBar(100);
                    Var.NeedRefreshGoods_Goods = true;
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
            // Invoking at Background priority from the UI thread lets queued work of higher
            // priority, such as rendering, run first, so the bar can repaint while the import
            // keeps this thread busy.
            Dispatcher.Invoke(mDelegateProgressBar, System.Windows.Threading.DispatcherPriority.Background,
                    System.Windows.Controls.Primitives.RangeBase.ValueProperty, Convert.ToDouble(intProgress));
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (mblnIsImportingData)
            {
                // Yes lets the window close and sets the global cancel flag; No cancels the close.
                if (MessageBox.Show(PblFunction.ReadTextFromLanguage("30082"), "",
                    MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    e.Cancel = false;
                    Var.gblnNeedToCancelImportGoods = true;
                }
                else
                {
                    e.Cancel = true;
                }
            }
        }
    }
}
