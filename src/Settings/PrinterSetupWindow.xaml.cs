/*
 * Edits printer settings kept per voucher type in the local config: the active printer name, the
 * number of goods rows per page and a row auto-fit flag. The constructor fills cboPrinter with the
 * installed printers and applies the permission check. The caller must then call ReceiverData with
 * a voucher type code, which maps it to a config section and loads that section's values.
 * btnSave_Click maps the stored type to a section the same way and writes the values back, so a
 * window used without ReceiverData, or with an unmapped code, saves nothing.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using seltalor.MyClass;

namespace seltalor.Settings
{
    /// <summary>
    /// Interaction logic for PrinterSetupWindow.xaml
    /// </summary>
    public partial class PrinterSetupWindow : Window
    {
        /// <summary>
        /// Set by ReceiverData and read by btnSave_Click. It stays 0 until ReceiverData runs, and 0
        /// falls to the default branch of the save switch.
        /// </summary>
        int mintVoucherType;    //which voucher does printer to print

        public PrinterSetupWindow()
        {
            try
            {
                InitializeComponent();
                InitCtrls();
                Permission();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Get right of employee
        /// </summary>
        private void Permission()
        {
            // txtRows' visibility doubles as the permission flag, because btnSave_Click only
            // validates and saves the rows value when the box is Visible. Hidden keeps its layout
            // space.
            if (Var.gUser.PrintTemplateEdit == 1 || Var.gUser.IsAdmin==1)
            {
                txtRows.Visibility = Visibility.Visible;
            }
            else
            {
                txtRows.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Get data from Sales voucher
        /// </summary>
        /// <param name="intVoucherType"></param>
        public void ReceiverData(int intVoucherType)
        {
            string strKeyName;          //key in config.ini
            string strSection;              //[ ] in config.ini
            int intRowsPerPage =9;           //row of printer paper 

            try
            {
                mintVoucherType = intVoucherType;
                // Each code picks a config section, and 2 and 21 share "so". An unlisted code
                // returns before anything is loaded, which leaves the controls as the constructor
                // set them.
                switch (mintVoucherType)
                {
                    case 5:
                        strSection = "sq";
                        break;
                    case 2:
                    case 21:
                        strSection = "so";
                        break;
                    case 3:
                        strSection = "sb";
                        break;
                    case 10:
                        strSection = "po";
                        break;
                    case 12:
                        strSection = "pi";
                        break;
                    case 30:
                        strSection = "goods_tranfer";
                        break;
                    case 14:
                        strSection = "internal_stockin";
                        break;
                    case 15:
                        strSection = "internal_stockout";
                        break;
                    default:
                        return;
                }


                //Load printer
                strKeyName = "active_printer";
                string strTemp = Var.giniLocalConfig.ReadString(strKeyName, strSection, "");
                // When the key is absent this is the empty default, which btnSave_Click rejects if
                // the user leaves it unchanged.
                cboPrinter.Text = strTemp;

                //Load rows of goods for printer,one page
                strKeyName = "print_rows_of_goods_each_page";
                // 9 is passed as the fallback when the key is missing.
                intRowsPerPage = Var.giniLocalConfig.ReadInt(strKeyName, strSection, 9);
                txtRows.Text = intRowsPerPage.ToString();

                strKeyName = "row_auto_fit";
                int intTemp = Var.giniLocalConfig.ReadInt(strKeyName, strSection, 1);
                // Only a stored 0 clears the box; any other value checks it, including the
                // fallback 1 when the key is absent.
                if (intTemp == 0)
                {
                    chkRowAutoFit.IsChecked = false;
                }
                else
                {
                    chkRowAutoFit.IsChecked = true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void InitCtrls()
        {
            try
            {
                //Load all of installed printer
                PrinterClass.cboLoadInstalledPrinters(cboPrinter);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        // ------------------- control click --------------
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            string strParentKey;                      //[] in config.ini
            bool blnRowsOfGoods = false;
            int intTemp = 9;
            int intActive;

            try
            {

                //get printer's name
                string strPrinter = cboPrinter.Text;

                // An empty printer name stops here with a localized message, before any config
                // write.
                if (strPrinter.Length <= 0)
                {
                    MessageBox.Show(PblFunction.ReadTextFromLanguage("30270"));
                    return;
                }

                if (txtRows.Visibility == Visibility.Visible)
                {
                    blnRowsOfGoods = true;
                    // int.Parse throws on empty or non-numeric text; the exception is caught below
                    // and shown, and nothing is written. Values below 1, such as 0, are rejected
                    // with their own message.
                    intTemp = int.Parse(txtRows.Text.Trim());

                    if (intTemp < 1)
                    {
                        MessageBox.Show(PblFunction.ReadTextFromLanguage("30271"));
                        return;
                    }
                }

                // This switch must mirror the one in ReceiverData so the values go back to the
                // section they were read from. A code added to one switch and not the other would
                // read from one section and write to another.
                switch (mintVoucherType)
                {
                    case 5:
                        strParentKey = "sq";
                        break;
                    case 2:
                    case 21:
                        strParentKey = "so";
                        break;
                    case 3:
                        strParentKey = "sb";
                        break;
                    case 12:
                        strParentKey = "pi";
                        break;
                    case 10:
                        strParentKey = "po";
                        break;
                    case 30:
                        strParentKey = "goods_tranfer";
                        break;
                    case 14:
                        strParentKey = "internal_stockin";
                        break;
                    case 15:
                        strParentKey = "internal_stockout";
                        break;
                    default:
                        return;
                }

                //Save printer
                Var.giniLocalConfig.WriteString("active_printer", strParentKey, strPrinter);

                //save rows for goods
                if (blnRowsOfGoods)
                {
                    //save rows for goods
                    Var.giniLocalConfig.WriteInt("print_rows_of_goods_each_page", strParentKey, intTemp);
                }

                // When txtRows is hidden, the section's previous rows setting stays untouched. The
                // auto-fit flag is always written as 1 or 0, and an indeterminate checkbox (null)
                // is saved as 0.
                if (chkRowAutoFit.IsChecked == true)
                {
                    intActive = 1;
                }
                else
                {
                    intActive = 0;
                }
                Var.giniLocalConfig.WriteInt("row_auto_fit", strParentKey, intActive);

                MessageBox.Show(PblFunction.ReadTextFromLanguage("30014"));
                // The window closes only after every write has succeeded; any exception keeps it
                // open and shows the message.
                this.Close();

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        //-------------------------support ---------------
        
        private void txtRows_KeyDown(object sender, KeyEventArgs e)
        {
            // Handled is set from PblFunction.AllowTextBoxDecimal's result, so keys it rejects
            // never reach txtRows. Paste does not raise KeyDown, so the parse in btnSave_Click
            // still sees whatever text the box holds.
            e.Handled = PblFunction.AllowTextBoxDecimal(sender, e, 0, false);
        }
    }//end of class
}
