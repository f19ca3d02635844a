/*
 * Offers clickable panels that each open one print template, plus a help link. Every panel handler
 * passes a fixed number to MyClass.ExcelHelper.GetPrintTemplateName and hands the returned file
 * name to OpenTemplateFile. OpenTemplateFile wraps MyClass.ExcelHelper.OpenPrintTemplate with a
 * wait cursor and a disabled panel. Both help handlers share OpenHelpURL, which launches a URL
 * read from the configuration.
 */
using System;
 
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
 

namespace seltalor.Settings
{
    /// <summary>
    /// PrintTemplate.xaml 的交互逻辑
    /// </summary>
    public partial class PrintTemplate : UserControl
    {
        //constructor method-----------------
        public PrintTemplate()
        {
            try
            {
                 
                InitializeComponent();
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }

    
        //-----------------------------------

 
        private void spSalesOrder_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Each panel passes a different number to GetPrintTemplateName. The numbers are only
            // keys for that helper and are not interpreted here.
            OpenTemplateFile(sender, MyClass.ExcelHelper.GetPrintTemplateName(3));
        }

        private void spSalesBill_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            OpenTemplateFile(sender,MyClass.ExcelHelper.GetPrintTemplateName(10));
        }

        private void spPO_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
          OpenTemplateFile(sender,MyClass.ExcelHelper.GetPrintTemplateName(101));
        }

        private void spPI_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
         OpenTemplateFile(sender,MyClass.ExcelHelper.GetPrintTemplateName(105));
        }

        private void spCustomerStatement_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
             OpenTemplateFile(sender, MyClass.ExcelHelper.GetPrintTemplateName(53));
        }

        private void spSupplierStatement_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            OpenTemplateFile(sender, MyClass.ExcelHelper.GetPrintTemplateName(120));
        }
        private void OpenTemplateFile(object sender, string strTemplateFileName)
        {
            try
            {
                // The wait cursor and the disabled clicked panel are set before the open and
                // undone in finally, so both are restored whether opening succeeds or throws.
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

                (sender as StackPanel).IsEnabled = false;

                // Any exception from the helper is caught below and shown as a message, so a
                // failed open does not leave this control in a broken state.
                MyClass.ExcelHelper.OpenPrintTemplate(strTemplateFileName);
               
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
            finally
            {
                Mouse.OverrideCursor = null;
                (sender as StackPanel).IsEnabled = true;
            }
        }

        private void spHelp_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            OpenHelpURL();
        }

 

        private void btnHelp_Click(object sender, RoutedEventArgs e)
        {
            OpenHelpURL();
        }

        private void OpenHelpURL()
        {
            try
            {
                // Reads key help_print_tempalte from section url with an empty default, so a
                // missing key ends in the empty check below and shows a message instead of
                // starting anything.
                string strHelpURL = MyClass.Var.giniConfig.ReadString("url", "help_print_tempalte", "");

                if (strHelpURL.Length == 0)
                {
                    MessageBox.Show(MyClass.PblFunction.ReadTextFromLanguage("30272")); return;
                }
                // A non-empty value is passed straight to Process.Start, and any failure from it
                // is shown as a message.
                System.Diagnostics.Process.Start(strHelpURL);
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }

        private void spSq_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            OpenTemplateFile(sender, MyClass.ExcelHelper.GetPrintTemplateName(1));
        }

    
    }
}
