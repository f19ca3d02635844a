/*
 * Lets the user download an Excel template, choose a workbook and import suppliers from it,
 * showing a progress bar and asking before closing while an import runs. btnImport_Click binds the
 * progress delegate, then disables the button and sets mblnIsImportingData around
 * ExcelHelper.ImportSupplier. Its finally block restores the button, cursor and flag on every exit
 * path. Window_Closing reads that flag and, once the user confirms, sets
 * Var.gblnNeedToCancelImportSupplier.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Threading;
using System.ComponentModel;

using seltalor.MyClass;

namespace seltalor.Purchase
{
    public partial class SupplierImportWindow : Window
    {
        /// <summary>
        /// Matches the signature of progressBar.SetValue, so the bar can be updated through
        /// Dispatcher.Invoke.
        /// </summary>
        private delegate void UpdateProgressBarDelegate(DependencyProperty dp, Object value);
        /// <summary>
        /// Both fields are static and shared by every instance of this window. The constructor
        /// resets the flag and the global cancel request.
        /// </summary>
        static UpdateProgressBarDelegate mDelegateProgressBar;
        static bool mblnIsImportingData;

        public SupplierImportWindow()
        {
            try
            {
                InitializeComponent();
                mblnIsImportingData = false;
                Var.gblnNeedToCancelImportSupplier = false;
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
                ExcelHelper.DownloadExcelTemplate(2);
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
                string strFileName;
                strFileName = ExcelHelper.OpenExcelDialog();
                if (strFileName != null) txtFilePath.Text = strFileName;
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
                String strFileName;
                strFileName = txtFilePath.Text;
                if (strFileName.Length <= 0)
                {
                    MessageBox.Show(PblFunction.ReadTextFromLanguage("30077"));
                    return;
                }
                // The delegate must be bound before ShowProgressBar runs, because that method
                // invokes it. ShowProgressBar(1) then sets the bar's value to 1.0.
                mDelegateProgressBar = progressBar.SetValue;
                ShowProgressBar(1);
                Mouse.OverrideCursor = Cursors.Wait;
                btnImport.IsEnabled = false;
                mblnIsImportingData = true;
                // Supplier flags and feedback are raised only when the import reports success. A
                // false result skips them, but the finally block still runs.
                if (ExcelHelper.ImportSupplier(strFileName))
                {
                    SysFunction.SetFlagOfSupplier(true);
                    Supplier.Feedback(true);
                }
                return;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return;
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
            // Runs at Background priority on the window's dispatcher and converts the int to the
            // double that ProgressBar.ValueProperty takes.
            this.Dispatcher.Invoke(mDelegateProgressBar, System.Windows.Threading.DispatcherPriority.Background, ProgressBar.ValueProperty, Convert.ToDouble(intProgress));
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // If no import is running, the window closes without a prompt. Otherwise Yes lets it
            // close and requests cancellation, and No keeps it open.
            if (mblnIsImportingData == false) return;
            if (MessageBox.Show(PblFunction.ReadTextFromLanguage("30082"), "", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                e.Cancel = false;
                Var.gblnNeedToCancelImportSupplier = true;
            }
            else e.Cancel = true;
        }
    }
}
