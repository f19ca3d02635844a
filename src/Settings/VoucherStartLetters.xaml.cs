/*
 * Edits the prefix letters used to build voucher numbers for the current owner, with one text box
 * per voucher kind plus an include-time checkbox. The constructor resets the duplicate list and
 * the sample number, loads the owner's row from voucher_no_start_letter into the boxes, then hides
 * Save for users without the edit right. Save first runs IsValid, which walks all fourteen boxes
 * in a fixed order and uses Add to reject empty or repeated prefixes. Only then does it write
 * every prefix, uppercased, in a single update. The input handlers limit typing to letters and
 * block copy, cut and paste.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Collections.ObjectModel;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using seltalor.MyClass;

namespace seltalor.Settings
{
    public partial class VoucherStartLetters : UserControl
    {
        /// <summary>
        /// Prefixes accepted so far in the current IsValid pass. IsValid clears it first, so
        /// entries never carry over between saves.
        /// </summary>
        ObservableCollection<string> mcolStartLetters = new ObservableCollection<string>();

        public VoucherStartLetters()
        {
            try
            {
                this.InitializeComponent();

                InitCtrls();
                LoadData();
                Permition();

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void InitCtrls()
        {
            mcolStartLetters.Clear();
            // Sets the sample number shown beside the boxes: language 0 gets one sample and every
            // other language gets the other.
            if (Var.gintCurLanguageID == 0)
            {
                txtExampleNumber.Text = "XSD20210301.1";
            }
            else
            {
                //English text box 
                txtExampleNumber.Text = "SO20210301.1";
            }
        }

        
        /// <summary>
        /// Set specific control visiable or hidden
        /// </summary>
        void Permition()
        {
            try
            {
                // Collapsed, unlike Hidden, also gives up the button's layout space. Any
                // exception, for instance from an unset Var.gUser, is shown instead of being
                // thrown out of the constructor.
                if (Var.gUser.VoucherStartLettlersEdit == 1 || Var.gUser.IsAdmin ==1)
                {
                    btnSave.Visibility = Visibility.Visible;
                }
                else
                {
                    btnSave.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        

        //Add starting letter of voucher to valid check collection
        bool Add(string strStartLetters)
        {
            // Returns true and records the prefix when no earlier entry matches it. On a match it
            // shows the localized duplicate message followed by the offending prefix and returns
            // false. An exception also yields false.
            int I;
            bool Find = false;
            bool blnReturn =false;

            try
            {
                for (I = 0; I < mcolStartLetters.Count; I++)
                {
                    // Comparison ignores case, since the save uppercases every prefix, so "so"
                    // and "SO" count as the same value.
                    if (mcolStartLetters[I].ToUpper().Equals(strStartLetters.ToUpper()))
                    {
                        Find = true;
                        break;
                    }
                }

                if (Find)
                {
                    MessageBox.Show(PblFunction.ReadTextFromLanguage("30283") + "\n" + strStartLetters);
                }
                else
                {
                    mcolStartLetters.Add(strStartLetters);
                    blnReturn = true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return blnReturn;
        }

        /// <summary>
        /// Returns true only when all fourteen boxes are non-empty after trimming and no two of
        /// them match ignoring case. It stops at the first failure with a single message, so the
        /// user sees one problem per save attempt. Example: "so" in Sales Order and " SO " in Sales
        /// Bill both pass the empty check, but the second Add finds "SO" equal to "SO", shows the
        /// duplicate message with "SO" and returns false.
        /// </summary>
        bool IsValid()
        {
            string str,strStartLetters;
            bool blnReturn = false;

            try
            {
                // Cleared on each call so that prefixes from an earlier failed attempt don't count
                // as duplicates now.
                mcolStartLetters.Clear();
                // One shared localized message is shown for an empty box, whichever box it is.
                str = PblFunction.ReadTextFromLanguage("30284");

                //check sales order voucher
                strStartLetters = txtSalesOrder.Text.Trim();
                // Trim runs first, so a box holding only spaces counts as empty. Boxes are checked
                // in this order, which differs from the order used when loading and in the update;
                // only membership matters for duplicates, but this order decides which empty box
                // is reported.
                if (strStartLetters.Length <=0)
                {
                    MessageBox.Show( str);
                    return false;
                }
                else
                {
                    if (!Add(strStartLetters))
                    {
                        return false;
                    }
                }

                //check sale bill voucher
                strStartLetters = txtSalesBill.Text.Trim();
                if (strStartLetters.Length <= 0)
                {
                    MessageBox.Show( str);
                    return false;
                }
                else
                {
                    if (!Add(strStartLetters))
                    {
                        return false;
                    }
                }

                //check sales return voucher
                strStartLetters = txtSalesReturn.Text.Trim();
                if (strStartLetters.Length <= 0)
                {
                    MessageBox.Show( str);
                    return false;
                }
                else
                {
                    if (!Add(strStartLetters))
                    {
                        return false;
                    }
                }

                //check purchase order voucher
                strStartLetters = txtPO.Text.Trim();
                if (strStartLetters.Length <= 0)
                {
                    MessageBox.Show( str);
                    return false;
                }
                else
                {
                    if (!Add(strStartLetters))
                    {
                        return false;
                    }
                }

                //check purchase invoice voucher
                strStartLetters = txtPI.Text.Trim();
                if (strStartLetters.Length <= 0)
                {
                    MessageBox.Show( str);
                    return false;
                }
                else
                {
                    if (!Add(strStartLetters))
                    {
                        return false;
                    }
                }

                //check purchase return voucher
                strStartLetters = txtPIReturn.Text.Trim();
                if (strStartLetters.Length <= 0)
                {
                    MessageBox.Show( str);
                    return false;
                }
                else
                {
                    if (!Add(strStartLetters))
                    {
                        return false;
                    }
                }

                //check goods transfer voucher
                strStartLetters = txtGoodsTransfer.Text.Trim();
                if (strStartLetters.Length <= 0)
                {
                    MessageBox.Show( str);
                    return false;
                }
                else
                {
                    if (!Add(strStartLetters))
                    {
                        return false;
                    }
                }

                //check stock count voucher
                strStartLetters = txtStockCount.Text.Trim();
                if (strStartLetters.Length <= 0)
                {
                    MessageBox.Show( str);
                    return false;
                }
                else
                {
                    if (!Add(strStartLetters))
                    {
                        return false;
                    }
                }

                //check internal stock in voucher
                strStartLetters = txtInternalStockIn.Text.Trim();
                if (strStartLetters.Length <= 0)
                {
                    MessageBox.Show( str);
                    return false;
                }
                else
                {
                    if (!Add(strStartLetters))
                    {
                        return false;
                    }
                }

                //check internal stock out voucher
                strStartLetters = txtInternalStockOut.Text.Trim();
                if (strStartLetters.Length <= 0)
                {
                    MessageBox.Show( str);
                    return false;
                }
                else
                {
                    if (!Add(strStartLetters))
                    {
                        return false;
                    }
                }

                //check receipt voucher
                strStartLetters = txtReceipt.Text.Trim();
                if (strStartLetters.Length <= 0)
                {
                    MessageBox.Show( str);
                    return false;
                }
                else
                {
                    if (!Add(strStartLetters))
                    {
                        return false;
                    }
                }

                //check payment voucher
                strStartLetters = txtPayment.Text.Trim();
                if (strStartLetters.Length <= 0)
                {
                    MessageBox.Show( str);
                    return false;
                }
                else
                {
                    if (!Add(strStartLetters))
                    {
                        return false;
                    }
                }

                //check other income voucher
                strStartLetters = txtOtherIncome.Text.Trim();
                if (strStartLetters.Length <= 0)
                {
                    MessageBox.Show( str);
                    return false;
                }
                else
                {
                    if (!Add(strStartLetters))
                    {
                        return false;
                    }
                }

                //check other expense voucher
                strStartLetters = txtOtherExpense.Text.Trim();
                if (strStartLetters.Length <= 0)
                {
                    MessageBox.Show( str);
                    return false;
                }
                else
                {
                    if (!Add(strStartLetters))
                    {
                        return false;
                    }
                }

                // Reached only when every box passed; an exception at any step leaves the result
                // false.
                blnReturn = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return blnReturn;
        }

        // ---------------------------General button click ---------------------

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // Holds the literal "1" or "0", which is appended unquoted to the SQL for
            // is_included_time.
            string blnIncluding="0";

            try
            {
                // Validation runs before any database work, so a rejected prefix leaves the table
                // and the connection untouched.
                if (!IsValid())
                {
                    return;
                }

                MysqlClass.CloseCnn();
                // An unchecked or indeterminate checkbox stores 0.
                if (chkIncludeTime.IsChecked == true)
                {
                    blnIncluding = "1";
                }
                else
                {
                    blnIncluding = "0";
                }

                // Each prefix is trimmed and uppercased before PblFunction.SngQuote, so the stored
                // values are uppercase even when the boxes show lowercase, and the
                // case-insensitive check in Add agrees with what reaches the table. Only the row
                // for Var.gstrOwnerID is updated; an UPDATE inserts nothing if that row is
                // missing.
                if (MysqlClass.ExecuteSQL("update voucher_no_start_letter set sale_order=" + PblFunction.SngQuote(txtSalesOrder.Text.Trim().ToUpper()) +
                    ",sale_bill=" + PblFunction.SngQuote(txtSalesBill.Text.Trim().ToUpper()) +
                    ",sale_bill_return=" + PblFunction.SngQuote(txtSalesReturn.Text.Trim().ToUpper()) +
                    ",po=" + PblFunction.SngQuote(txtPO.Text.Trim().ToUpper()) +
                    ",pi=" + PblFunction.SngQuote(txtPI.Text.Trim().ToUpper()) +
                     ",pi_return=" + PblFunction.SngQuote(txtPIReturn.Text.Trim().ToUpper()) +
                     ",receipt=" + PblFunction.SngQuote(txtReceipt.Text.Trim().ToUpper()) +
                     ",payment_bill=" + PblFunction.SngQuote(txtPayment.Text.Trim().ToUpper()) +
                     ",expense=" + PblFunction.SngQuote(txtOtherExpense.Text.Trim().ToUpper()) +
                     ",income=" + PblFunction.SngQuote(txtOtherIncome.Text.Trim().ToUpper()) +
                     ",goods_transfer=" + PblFunction.SngQuote(txtGoodsTransfer.Text.Trim().ToUpper()) +
                     ",stock_count=" + PblFunction.SngQuote(txtStockCount.Text.Trim().ToUpper()) +
                     ",internal_stockin=" + PblFunction.SngQuote(txtInternalStockIn.Text.Trim().ToUpper()) +
                     ",internal_stockout=" + PblFunction.SngQuote(txtInternalStockOut.Text.Trim().ToUpper()) +
                     ",is_included_time="+ blnIncluding+
                    " where owner_id=" + Var.gstrOwnerID) >= 0)
                {
                    // SysFunction.LoadVoucherSettings(false) runs only on a non-negative result,
                    // so a failed update neither reloads nor reports success.
                    SysFunction.LoadVoucherSettings(false);
                    MessageBox.Show(PblFunction.ReadTextFromLanguage("30014"));
                }
                   
                      

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                MysqlClass.CloseCnn();
            }
        }
        
        /// <summary>
        /// Public, so callers can refresh the boxes from the database. If the owner has no row, the
        /// boxes keep their current text.
        /// </summary>
        public void  LoadData()
        {
            MySql.Data.MySqlClient.MySqlDataReader rstTemp = null;

            try
            {
                MysqlClass.CloseCnn();
                rstTemp = new MySql.Data.MySqlClient.MySqlCommand("select * from voucher_no_start_letter where owner_id=" + Var.gstrOwnerID, MysqlClass.Connection).ExecuteReader();

                // Only the first row returned is read; any further rows for the same owner are
                // ignored.
                if (rstTemp.Read())
                {
                    txtSalesOrder.Text = rstTemp["sale_order"].ToString();
                    txtSalesBill.Text = rstTemp["sale_bill"].ToString();
                    txtSalesReturn.Text = rstTemp["sale_bill_return"].ToString();

                    txtPO.Text = rstTemp["po"].ToString();
                    txtPI.Text=rstTemp["pi"].ToString();
                    txtPIReturn.Text = rstTemp["pi_return"].ToString();

                    txtReceipt.Text = rstTemp["receipt"].ToString();
                    txtPayment.Text = rstTemp["payment_bill"].ToString();

                    txtOtherExpense.Text = rstTemp["expense"].ToString();
                    txtOtherIncome.Text=rstTemp["income"].ToString();

                    txtGoodsTransfer.Text=rstTemp["goods_transfer"].ToString();
                    txtStockCount.Text = rstTemp["stock_count"].ToString();
                    txtInternalStockIn.Text = rstTemp["internal_stockin"].ToString();
                    txtInternalStockOut.Text = rstTemp["internal_stockout"].ToString();
                    // is_included_time must parse as an integer: 1 checks the box and any other
                    // number clears it. A null or non-numeric value throws into the catch, after
                    // all text boxes are already filled.
                    if (int.Parse(rstTemp["is_included_time"].ToString()) == 1)
                    {
                        chkIncludeTime.IsChecked = true;
                    }
                    else
                    {
                        chkIncludeTime.IsChecked = false;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // The reader is closed before the finally block closes the connection. The null
                // test covers a failure before ExecuteReader returned.
                if (rstTemp != null)
                {
                    if (!rstTemp.IsClosed)
                        rstTemp.Close();

                    rstTemp = null;
                }

                MysqlClass.CloseCnn();
            }
        }

        //disable copy, cut and paste for textbox
        private void textBox_PreviewExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Paste inserts text without raising PreviewTextInput, so blocking it stops pasted
            // text from bypassing txt_PreviewTextInput; copy and cut are blocked as well.
            if (e.Command == ApplicationCommands.Copy ||
                e.Command == ApplicationCommands.Cut ||
                e.Command == ApplicationCommands.Paste)
            {
                e.Handled = true;
            }
        }

        private void txt_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // The pattern tests only the first character of e.Text and accepts the ASCII letters A
            // to Z in either case; digits, spaces, punctuation and other letters are dropped. A
            // multi-character composition passes whole when its first character is a letter.
            Regex regex = new Regex("^[a-zA-Z]");

                if (!regex.IsMatch(e.Text))
                {
                    e.Handled = true;
                }
        }
    }
}
