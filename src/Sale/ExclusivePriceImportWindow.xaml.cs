/*
 * Runs an exclusive-price import from an Excel file picked by the user, with a template download,
 * a file chooser and a progress bar. btnImport_Click sets mblnIsImportingData, calls
 * ExcelHelper.ImportExclusivePrice synchronously and clears the flag in its finally block.
 * Window_Closing reads that flag, and on confirmation sets the shared
 * Var.gblnNeedToCancelImportEP. ShowProgressBar depends on mDelegateProgressBar, which
 * btnImport_Click creates before its first call.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MySql.Data.MySqlClient;
using seltalor.MyClass;

namespace seltalor.Sale
{
    /// <summary>
    /// ExclusivePriceImportWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ExclusivePriceImportWindow : Window
    {
        public ExclusivePriceImportWindow()
        {
            try
            {
                InitializeComponent();

                mblnIsImportingData = false;
                // Both flags are static or shared, so they are cleared on every open and a value
                // left by an earlier window cannot carry over.
                Var.gblnNeedToCancelImportEP = false;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }


        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }


        private void btnDownload_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ExcelHelper.DownloadExcelTemplate(3); //专用价模板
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
                string strExcelPath = ExcelHelper.OpenExcelDialog();
                // The text box changes only on a non-null result, so the earlier path stays
                // otherwise.
                if (strExcelPath != null)
                {
                    this.txtFilePath.Text = strExcelPath;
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
                // An empty path stops here, before the cursor or button are touched, so nothing
                // needs restoring.
                if (strExcelPath.Length <= 0)
                {
                    MessageBox.Show(PblFunction.ReadTextFromLanguage("30077"));
                    return;
                }

                Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

                btnImport.IsEnabled = false;

                mblnIsImportingData = true;

                // Wraps progressBar.SetValue so ShowProgressBar can set the bar's Value through
                // the Dispatcher.
                mDelegateProgressBar = new UpdateProgressBarDelegate(this.progressBar.SetValue);
                this.ShowProgressBar(1);

                // On true the bar goes to 100 and the exclusive-price refresh flag is raised; on
                // false the bar drops back to 0.
                if (ExcelHelper.ImportExclusivePrice(strExcelPath) == true)
                {
                    this.ShowProgressBar(100);

                    Var.NeedRefreshData_ExclusivePrice = true;
                }
                else
                {
                    this.ShowProgressBar(0);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // Restores the button, cursor and import flag whether the import succeeded, failed
                // or threw.
                btnImport.IsEnabled = true;
                Mouse.OverrideCursor = null;
                mblnIsImportingData = false;
            }

        }

        private delegate void UpdateProgressBarDelegate(System.Windows.DependencyProperty dp, Object value);
        private static ExclusivePriceImportWindow.UpdateProgressBarDelegate mDelegateProgressBar;

        public void ShowProgressBar(int intProgress)
        {
            // Runs at Background priority; the percentage becomes a double because
            // ProgressBar.Value is one, e.g. 100 becomes 100.0.
            this.Dispatcher.Invoke(
                   mDelegateProgressBar,
                   System.Windows.Threading.DispatcherPriority.Background,
                   new object[] { ProgressBar.ValueProperty, Convert.ToDouble(intProgress) });
        }

        private static bool mblnIsImportingData = false;
        /// <summary>
        /// 窗体关闭前的处理
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Only during an import does closing ask: Yes closes and raises the cancel flag, No
            // keeps the window open.
            if (mblnIsImportingData == true)
            {
                if (MessageBox.Show(PblFunction.ReadTextFromLanguage("30082"), "", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    e.Cancel = false;

                    Var.gblnNeedToCancelImportEP = true;
                }
                else
                {
                    e.Cancel = true;
                }

            }

        }
    }
}
