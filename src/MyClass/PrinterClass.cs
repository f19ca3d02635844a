/*
 * Reads the installed printer names from PrinterSettings.InstalledPrinters, either to fill a WPF
 * ComboBox or to test whether one name is among them. Both methods read the list afresh on each
 * call and show any exception in a message box instead of rethrowing.
 */
using System;
using System.Drawing.Printing;
using System.Windows;
using System.Windows.Controls;

namespace seltalor.MyClass
{
    class PrinterClass
    {
        /// <summary>
        /// 加载已安装打印机名称到指定的下拉列表框
        /// </summary>
        /// <param name="cbo"></param>
        public static void cboLoadInstalledPrinters(ComboBox cbo)
        {
            try
            {
                // Clearing first makes a repeated load replace the list rather than append to it.
                cbo.Items.Clear();
                //遍历添加安装的打印机
                for (int i = 0; i < PrinterSettings.InstalledPrinters.Count; ++i)
                {
                    string sPrint = PrinterSettings.InstalledPrinters[i];
                    cbo.Items.Add((String)sPrint);
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// 判断指定打印机名称是否安装
        /// </summary>
        /// <param name="strPrinterName"></param>
        /// <returns></returns>
        public static bool ExistedPrinterName(string strPrinterName)
        {
            bool blnFrom = false;
            try
            {
                //遍历已安装的打印机
                for (int i = 0; i < PrinterSettings.InstalledPrinters.Count; ++i)
                {
                    string sPrint = PrinterSettings.InstalledPrinters[i];
                    // The match is exact and case-sensitive; a null name throws here, is caught,
                    // and yields false.
                    if (strPrinterName.Equals(sPrint))
                    {
                        blnFrom = true;
                        break;
                    }
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnFrom;
        }

    }
}
