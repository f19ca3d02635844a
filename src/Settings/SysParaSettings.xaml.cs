/*
 * Shows and saves the current owner's system parameters: on/off switches, decimal places for
 * quantity, price, amount and conversion rate, and five goods user-defined fields. The constructor
 * fills the lists, loads the sys_para row for Var.gstrOwnerID into the controls, then applies the
 * user's rights and the language. Saving checks the industry choice and the user-defined field
 * names, updates the owner's field_id, then writes every control back to the same sys_para row.
 * Each database step brackets its work with MysqlClass.CloseCnn calls on the shared connection.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using seltalor.MyClass;
using MySql.Data.MySqlClient;
namespace seltalor.Settings
{
    public partial class SysParaSettings : UserControl
    {
        /// <summary>
        /// Steps run in order: the decimal-place lists must hold their "0" to "6" items before
        /// LoadData selects stored values in them, and Permition runs last. InitCtrls and LoadData
        /// each catch their own errors, so a failure in one still lets the later steps run.
        /// </summary>
        public SysParaSettings()
        {
            try
            {
                InitializeComponent();
                InitCtrls();
                LoadData();
                Permition();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// The Save button appears only when the user has SysParaEdit or IsAdmin equal to 1;
        /// otherwise the form stays read-only in effect. The single-row discount box appears only
        /// when the current language id is 0.
        /// </summary>
        private void Permition()
        {
            try
            {
                // Either flag at 1 is enough; any other value, such as 0 or 2, hides the button.
                if (Var.gUser.SysParaEdit == 1 || Var.gUser.IsAdmin == 1)
                {
                    btnSave.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    btnSave.Visibility = System.Windows.Visibility.Collapsed;
                }
                // When the box is collapsed it still keeps the loaded value, and btnSave_Click
                // writes that value back unchanged.
                if (Var.gintCurLanguageID == 0)
                {
                    chkSingleRowDiscount.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    chkSingleRowDiscount.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        
        }
        /// <summary>
        /// Resets the controls that LoadData later fills: hides the user-defined name boxes,
        /// rebuilds the decimal-place lists, and loads the industry list with the owner's current
        /// choice.
        /// </summary>
        private void InitCtrls()
        {
            try
            {
                // The name boxes start hidden and are shown again by the chkEnabledUDFn_Checked
                // handlers when a box becomes checked, as LoadData's assignments can do.
                txtUDFName1.Visibility = Visibility.Hidden;
                txtUDFName2.Visibility = Visibility.Hidden;
                txtUDFName3.Visibility = Visibility.Hidden;
                txtUDFName4.Visibility = Visibility.Hidden;
                txtUDFName5.Visibility = Visibility.Hidden;
		        // The lists are cleared first so calling this again does not add duplicate items.
		        cboDPOfQty.Items.Clear();
		        cboDPOfPrice.Items.Clear();
		        cboDPOfAmount.Items.Clear();
		        cboDPOfConversationRate.Items.Clear();
                // The loop adds the strings "0" through "6", seven items per list. LoadData
                // selects by the stored text, so a stored value of 3 selects "3", while a value
                // outside this range, such as 7, selects nothing.
                for (int i= 0; i<=6; i++)
		        {
			        cboDPOfQty.Items.Add(i.ToString());
			        cboDPOfPrice.Items.Add(i.ToString());
			        cboDPOfAmount.Items.Add(i.ToString());
			        cboDPOfConversationRate.Items.Add(i.ToString());
		        }
               // The field list is sorted by sort_id and filled through SysFunction.cboLoadFromDB;
               // the owner's current field_id is then read with a second query.
               string strSQL = "select field_id,field_name from field order by sort_id";
                SysFunction.cboLoadFromDB(cboField, strSQL, false, false, 0);
               strSQL = "select field_id from owner where owner_id=" + Var.gstrOwnerID;
                // If the stored id matches no entry, nothing is selected, and where the row is
                // shown saving is blocked until the user picks an industry.
                cboField.SelectedValue = MysqlClass.GetOneFieldValue(strSQL);
                // The industry row is shown only for language id 0; btnSave_Click checks this
                // visibility to decide whether a choice is required.
                if (Var.gintCurLanguageID == 0)
                {
                    spIndustry.Visibility = Visibility.Visible;
                }
                else
                {
                    spIndustry.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception Ex)
            {
                MessageBox.Show(Ex.Message);
            }
        }
        /// <summary>
        /// Returns false, after showing message text "30309", at the first enabled user-defined
        /// field whose name is empty. Fields are checked in order 1 to 5, so only one message is
        /// shown even when several names are missing.
        /// </summary>
        private bool IsValidUDF()
        {
            string mywords="";
            try
            {
                // The message text is read once and reused by all five checks.
                mywords = PblFunction.ReadTextFromLanguage("30309");
                // Trim makes a name of only spaces count as empty: with UDF2 checked and "   "
                // typed, the check fails at field 2.
                if (chkEnabledUDF1.IsChecked == true && txtUDFName1.Text.Trim().Length <= 0)
                {
                    MessageBox.Show(mywords);
                    return false;
                }
                if (chkEnabledUDF2.IsChecked == true && txtUDFName2.Text.Trim().Length <= 0)
                {
                    MessageBox.Show(mywords);
                    return false;
                }
                if (chkEnabledUDF3.IsChecked == true && txtUDFName3.Text.Trim().Length <= 0)
                {
                    MessageBox.Show(mywords);
                    return false;
                }
                if (chkEnabledUDF4.IsChecked == true && txtUDFName4.Text.Trim().Length <= 0)
                {
                    MessageBox.Show(mywords);
                    return false;
                }
                if (chkEnabledUDF5.IsChecked == true && txtUDFName5.Text.Trim().Length <= 0)
                {
                    MessageBox.Show(mywords);
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return true;
        }
        /// <summary>
        /// Validates the input, updates the owner's industry when one is chosen, then writes all
        /// settings to the owner's sys_para row in one parameterised update. On success it calls
        /// SysFunction.LoadSysParameters and shows a confirmation.
        /// </summary>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            string  strFieldID = "";
            string strSQL = "";
            // Each flag starts at "0" and is set from its control below; the stored values are the
            // strings "1" or "0".
            string strSingleRowDiscount = "0";
            string strDefaultReceiveAllPayment = "0";
            string strAllowNegativeInventory = "0";
            string strDblUnit = "0";
            string strSeparateShipData = "0";
            string strDPOfQty = "0";
            string strDPOfPrice="0";
            string strDPOfAmount = "0";
            string strDPOfConversationRate = "0";
            string strBarcode = "0";
            string strGoodsLocation = "0";
            // The user-defined field flags are ints, set to 1 only for checked boxes and left at 0
            // otherwise.
            int intEnabledUDF1 = 0;
            int intEnabledUDF2 = 0;
            int intEnabledUDF3 = 0;
            int intEnabledUDF4 = 0;
            int intEnabledUDF5 = 0;
            try
            {
                // Where the industry row is shown, saving is refused until an industry is chosen,
                // because its id goes straight into the owner update.
                if (spIndustry.Visibility == Visibility.Visible && cboField.SelectedValue == null)
                {
                    MessageBox.Show(PblFunction.ReadTextFromLanguage("30257"));
                    return;
                }
                if (IsValidUDF() == false)
                {
                    return;
                }
	            // Empty when the row is hidden and no industry is chosen; the owner's industry is
	            // then left as it is.
	            strFieldID= Convert.ToString(cboField.SelectedValue);
                // The connection is closed before the owner update and closed again in finally,
                // the same bracketing LoadData uses.
                MysqlClass.CloseCnn();
                // IsChecked is a nullable bool, so only true gives "1"; false or null gives "0".
                if (chkSingleRowDiscount.IsChecked == true)
                {
                    strSingleRowDiscount = "1";
                }
                else
                {
                    strSingleRowDiscount = "0";
                }
                if (chkDefaultReceiveAllPayment.IsChecked == true)
                {
                    strDefaultReceiveAllPayment = "1";
                }
                else
                {
                    strDefaultReceiveAllPayment = "0";
                }
                if (chkAllowNegativeInventory.IsChecked == true)
                {
                    strAllowNegativeInventory = "1";
                }
                else
                {
                    strAllowNegativeInventory = "0";
                }
                if (chkBarcode.IsChecked == true)
                {
                    strBarcode = "1";
                }
                else
                {
                    strBarcode = "0";
                }
                if (chkGoodsLocation.IsChecked == true)
                {
                    strGoodsLocation = "1";
                }
                else
                {
                    strGoodsLocation = "0";
                }
                if (chkDblUnit.IsChecked == true)
                {
                    strDblUnit = "1";
                }
                else
                {
                    strDblUnit = "0";
                }
                // Only the separate-ship-date radio button is read; with the same-date button
                // chosen it is unchecked and "0" is stored.
                if (rdobtnSOSeperateShipData.IsChecked == true)
                {
                    strSeparateShipData = "1";
                }
                else
                {
                    strSeparateShipData = "0";
                }
                // A field's name text is saved whether or not its box is checked, so turning a
                // field off keeps its name for later.
                if (chkEnabledUDF1.IsChecked == true)
                {
                    intEnabledUDF1 = 1;
                }
                if (chkEnabledUDF2.IsChecked == true)
                {
                    intEnabledUDF2 =1;
                }
                if (chkEnabledUDF3.IsChecked == true)
                {
                    intEnabledUDF3 = 1;
                }
                if (chkEnabledUDF4.IsChecked == true)
                {
                    intEnabledUDF4 = 1;
                }
                if (chkEnabledUDF5.IsChecked == true)
                {
                    intEnabledUDF5 = 1;
                }

                // Text gives the chosen item, one of "0" to "6"; with no item selected it is the
                // combo's text.
                strDPOfQty = cboDPOfQty.Text;
                strDPOfPrice = cboDPOfPrice.Text;
                strDPOfAmount = cboDPOfAmount.Text;
                strDPOfConversationRate = cboDPOfConversationRate.Text;

                // The owner update runs before the sys_para update; if ExecuteSQL returns a
                // negative value the method returns, and the sys_para row is not written.
                strSQL = "update owner set field_id=" + strFieldID + " where owner_id=" + Var.gstrOwnerID ;
			    if (strFieldID.Length > 0 && MysqlClass.ExecuteSQL(strSQL)<0) 
			        {return;} 
                
               // Every listed column is overwritten, including values whose controls are hidden,
               // so hidden settings are written back as they were loaded.
               strSQL = "update sys_para set enabled_single_row_discount=@enabled_single_row_discount" +
                                                ",default_full_payment_for_sales_bill=@default_full_payment_for_sales_bill" +
                                                ",allow_negative_inventory=@allow_negative_inventory" +
                                                ",enabled_double_units=@enabled_double_units" +
                                                ",enabled_barcode=@enabled_barcode" +
                                                ",enabled_goods_location=@enabled_goods_location" +
                                                ",so_separate_ship_date=@so_separate_ship_date" +
                                                ",qty_decimal_places=@qty_decimal_places" +
                                                ",price_decimal_places=@price_decimal_places" +
                                                ",amount_decimal_places=@amount_decimal_places" +
                                                ",conversation_rate_decimal_places=@conversation_rate_decimal_places" +
                                                ",enabled_goods_udf1=@enabled_goods_udf1" +
                                                ",enabled_goods_udf2=@enabled_goods_udf2" +
                                                ",enabled_goods_udf3=@enabled_goods_udf3" +
                                                ",enabled_goods_udf4=@enabled_goods_udf4" +
                                                ",enabled_goods_udf5=@enabled_goods_udf5" +
                                                ",goods_udf_name1=@goods_udf_name1" +
                                                ",goods_udf_name2=@goods_udf_name2" +
                                                ",goods_udf_name3=@goods_udf_name3" +
                                                ",goods_udf_name4=@goods_udf_name4" +
                                                ",goods_udf_name5=@goods_udf_name5" +
                                                " where owner_id=@owner_id";
                // The command uses MysqlClass.Connection, the same shared connection that CloseCnn
                // closes in finally.
                MySqlCommand Cmd = new MySqlCommand(strSQL, MysqlClass.Connection);
                Cmd.Parameters.AddWithValue("@enabled_single_row_discount", strSingleRowDiscount);
                Cmd.Parameters.AddWithValue("@default_full_payment_for_sales_bill", strDefaultReceiveAllPayment);
                Cmd.Parameters.AddWithValue("@allow_negative_inventory", strAllowNegativeInventory);
                Cmd.Parameters.AddWithValue("@enabled_double_units", strDblUnit);
                Cmd.Parameters.AddWithValue("@enabled_barcode", strBarcode);
                Cmd.Parameters.AddWithValue("@enabled_goods_location", strGoodsLocation);
                Cmd.Parameters.AddWithValue("@so_separate_ship_date", strSeparateShipData);
                Cmd.Parameters.AddWithValue("@qty_decimal_places", strDPOfQty);
                Cmd.Parameters.AddWithValue("@price_decimal_places", strDPOfPrice);
                Cmd.Parameters.AddWithValue("@amount_decimal_places", strDPOfAmount);
                Cmd.Parameters.AddWithValue("@conversation_rate_decimal_places", strDPOfConversationRate);
                Cmd.Parameters.AddWithValue("@enabled_goods_udf1", intEnabledUDF1);
                Cmd.Parameters.AddWithValue("@enabled_goods_udf2", intEnabledUDF2);
                Cmd.Parameters.AddWithValue("@enabled_goods_udf3", intEnabledUDF3);
                Cmd.Parameters.AddWithValue("@enabled_goods_udf4", intEnabledUDF4);
                Cmd.Parameters.AddWithValue("@enabled_goods_udf5", intEnabledUDF5);
                // Names are stored as typed, without the Trim used in the check.
                Cmd.Parameters.AddWithValue("@goods_udf_name1", txtUDFName1.Text);
                Cmd.Parameters.AddWithValue("@goods_udf_name2", txtUDFName2.Text);
                Cmd.Parameters.AddWithValue("@goods_udf_name3", txtUDFName3.Text);
                Cmd.Parameters.AddWithValue("@goods_udf_name4", txtUDFName4.Text);
                Cmd.Parameters.AddWithValue("@goods_udf_name5", txtUDFName5.Text);
                Cmd.Parameters.AddWithValue("@owner_id", Var.gstrOwnerID);
                // Any result of zero or more counts as success, including zero rows changed when
                // no sys_para row exists for the owner.
                if (Cmd.ExecuteNonQuery() >= 0)
                {
                    SysFunction.LoadSysParameters();
                    MessageBox.Show(PblFunction.ReadTextFromLanguage("30014") + "\n" + PblFunction.ReadTextFromLanguage("30273"));
                    
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // Runs after success, early return or error alike.
                MysqlClass.CloseCnn();
            }
        }
        /// <summary>
        /// Reads the single sys_para row of the current owner and copies each column into its
        /// control. When no row exists, the controls keep the state InitCtrls left them in.
        /// </summary>
        public void LoadData()
        {
            MySqlDataReader rs = null;
            try
            {
                // The connection is closed first so the reader starts from a freshly used shared
                // connection.
                MysqlClass.CloseCnn();
                string strSQL = "select * from sys_para where owner_id=" + Var.gstrOwnerID;
                MySqlCommand Cmd = new MySqlCommand( strSQL ,MysqlClass.Connection );
                rs = Cmd.ExecuteReader();
                // Only the first matching row is read.
                if (rs.Read())
                {
                    // int.Parse fails on an empty or non-numeric value; the catch then shows the
                    // message, and the controls after that column keep their earlier state.
                    if (int.Parse(rs["enabled_single_row_discount"].ToString()) == 1)
                    {
                        chkSingleRowDiscount.IsChecked = true;
                    }
                    else
                    {
                        chkSingleRowDiscount.IsChecked = false;
                    }
                    int intDefaultReceiveAllPayment;
                    // This column uses TryParse, so an empty or non-numeric value leaves the box
                    // unchecked instead of stopping the load.
                    if (int.TryParse(rs["default_full_payment_for_sales_bill"].ToString(), out intDefaultReceiveAllPayment) && intDefaultReceiveAllPayment == 1)
                    {
                        chkDefaultReceiveAllPayment.IsChecked = true;
                    }
                    else
                    {
                        chkDefaultReceiveAllPayment.IsChecked = false;
                    }
                    if (int.Parse(rs["allow_negative_inventory"].ToString()) == 1)
                    {
                        chkAllowNegativeInventory.IsChecked = true;
                    }
                    else
                    {
                        chkAllowNegativeInventory.IsChecked = false;
                    }
                    if (int.Parse(rs["enabled_barcode"].ToString()) == 1)
                    {
                        chkBarcode.IsChecked = true;
                    }
                    else
                    {
                        chkBarcode.IsChecked = false;
                    }
                    if (int.Parse(rs["enabled_goods_location"].ToString()) == 1)
                    {
                        chkGoodsLocation.IsChecked = true;
                    }
                    else
                    {
                        chkGoodsLocation.IsChecked = false;
                    }
                    if (int.Parse(rs["enabled_double_units"].ToString()) == 1)
                    {
                        chkDblUnit.IsChecked = true;
                    }
                    else
                    {
                        chkDblUnit.IsChecked = false;
                    }
                    
                    // Zero selects the same-ship-date button; any other number selects separate
                    // ship dates.
                    if (int.Parse(rs["so_separate_ship_date"].ToString())==0)
                    {
                        rdobtnSOSeperateShipData.IsChecked = false;
                        rdobtnSOSameShipDate.IsChecked = true;
                    }
                    else 
                    {
                        rdobtnSOSeperateShipData.IsChecked = true;
                        rdobtnSOSameShipDate.IsChecked = false;
                    }
                    // The items are plain strings, so SelectedValue matches the stored text
                    // directly, for example "2" selects the third item.
                    cboDPOfQty.SelectedValue = rs["qty_decimal_places"].ToString();
                    cboDPOfPrice.SelectedValue = rs["price_decimal_places"].ToString();
                    cboDPOfAmount.SelectedValue = rs["amount_decimal_places"].ToString();
                    cboDPOfConversationRate.SelectedValue = rs["conversation_rate_decimal_places"].ToString();
                    // Setting IsChecked here can raise the Checked or Unchecked handlers below,
                    // which show or hide the matching name box.
                    if (int.Parse(rs["enabled_goods_udf1"].ToString()) == 1)
                    {
                        chkEnabledUDF1.IsChecked = true;
                    }
                    else
                    {
                        chkEnabledUDF1.IsChecked = false;
                    }
                    // Each name is loaded even when its field is disabled, so the text is kept and
                    // saved back.
                    txtUDFName1.Text = rs["goods_udf_name1"].ToString();
                    if (int.Parse(rs["enabled_goods_udf2"].ToString()) == 1)
                    {
                        chkEnabledUDF2.IsChecked = true;
                    }
                    else
                    {
                        chkEnabledUDF2.IsChecked = false;
                    }
                    txtUDFName2.Text = rs["goods_udf_name2"].ToString();
                    if (int.Parse(rs["enabled_goods_udf3"].ToString()) == 1)
                    {
                        chkEnabledUDF3.IsChecked = true;
                    }
                    else
                    {
                        chkEnabledUDF3.IsChecked = false;
                    }
                    txtUDFName3.Text = rs["goods_udf_name3"].ToString();
                    if (int.Parse(rs["enabled_goods_udf4"].ToString()) == 1)
                    {
                        chkEnabledUDF4.IsChecked = true;
                    }
                    else
                    {
                        chkEnabledUDF4.IsChecked = false;
                    }
                    txtUDFName4.Text = rs["goods_udf_name4"].ToString();
                    if (int.Parse(rs["enabled_goods_udf5"].ToString()) == 1)
                    {
                        chkEnabledUDF5.IsChecked = true;
                    }
                    else
                    {
                        chkEnabledUDF5.IsChecked = false;
                    }
                    txtUDFName5.Text = rs["goods_udf_name5"].ToString();


                    // Called after chkDblUnit is set so the conversion-rate row matches the loaded
                    // double-unit value.
                    SetCtrlsVisible();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);


            }
            finally
            {
                // The reader is closed before the connection, and only if it was opened; an error
                // in the query leaves rs null.
                if (rs != null)
                {
                    if (!rs.IsClosed) { rs.Close(); }
                    rs = null;
                }
                MysqlClass.CloseCnn();
            }
        }



        /// <summary>
        /// Checking or unchecking the double-unit box reapplies the conversion-rate row's
        /// visibility.
        /// </summary>
        private void chkDblUnit_Checked(object sender, RoutedEventArgs e)
        {
            SetCtrlsVisible();
        }
        /// <summary>
        /// Shows the conversion-rate decimal-places label and list only while double units are
        /// checked. When collapsed, the list still keeps its value and btnSave_Click still saves
        /// it.
        /// </summary>
        private void SetCtrlsVisible()
        {
            // A null IsChecked counts as unchecked here.
            if (chkDblUnit.IsChecked == true)
            {
                cboTitleDPOfConversationRate.Visibility = Visibility.Visible;
                cboDPOfConversationRate.Visibility = Visibility.Visible;
            }
            else
            {
                cboTitleDPOfConversationRate.Visibility = Visibility.Collapsed;
                cboDPOfConversationRate.Visibility = Visibility.Collapsed;
            }
            
        }

        private void chkDblUnit_Unchecked(object sender, RoutedEventArgs e)
        {
            SetCtrlsVisible();
        }

        private void cboField_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        /// <summary>
        /// The name box is hidden with Hidden rather than Collapsed, so the layout keeps its space
        /// while the field is off.
        /// </summary>
        private void chkEnabledUDF1_Checked(object sender, RoutedEventArgs e)
        {
            txtUDFName1.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Hiding the box does not clear its text, and that text is still saved.
        /// </summary>
        private void chkEnabledUDF1_Unchecked(object sender, RoutedEventArgs e)
        {
            txtUDFName1.Visibility = Visibility.Hidden;
        }

        private void chkEnabledUDF2_Unchecked(object sender, RoutedEventArgs e)
        {
            txtUDFName2.Visibility = Visibility.Hidden;
        }

        private void chkEnabledUDF2_Checked(object sender, RoutedEventArgs e)
        {
            txtUDFName2.Visibility = Visibility.Visible;
        }

        private void chkEnabledUDF3_Unchecked(object sender, RoutedEventArgs e)
        {
            txtUDFName3.Visibility = Visibility.Hidden;
        }

        private void chkEnabledUDF3_Checked(object sender, RoutedEventArgs e)
        {
            txtUDFName3.Visibility = Visibility.Visible;
        }

        private void chkEnabledUDF4_Unchecked(object sender, RoutedEventArgs e)
        {
            txtUDFName4.Visibility = Visibility.Hidden;
        }

        private void chkEnabledUDF4_Checked(object sender, RoutedEventArgs e)
        {
            txtUDFName4.Visibility = Visibility.Visible;
        }

        private void chkEnabledUDF5_Unchecked(object sender, RoutedEventArgs e)
        {
            txtUDFName5.Visibility = Visibility.Hidden;
        }

        private void chkEnabledUDF5_Checked(object sender, RoutedEventArgs e)
        {
            txtUDFName5.Visibility = Visibility.Visible;
        }
    }
}
