/*
 * Provides an editor for customer receipts: a header (customer, payee, date, description) plus a
 * grid of settlement-account rows, each with an amount paid. ReceiveData picks the mode (add,
 * modify or view), loads any existing voucher and shows or hides the save button; the grid edits
 * only the in-memory collections mcolSA and mcolSARemove. Save validates the form and then, in one
 * MySQL transaction, writes the receipt header with SaveReceipt and the rows with SaveMoneyInOut.
 * It commits only when both succeed and otherwise rolls back. HandlePrint may save first and then
 * previews or prints the voucher, opening the printer setup when no usable printer is configured.
 */
using seltalor.MyClass;
using seltalor.Settings;
using MySql.Data.MySqlClient;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace seltalor.Funds
{
	/// <summary>
	/// Receipt.xaml 的互動邏輯
	/// </summary>
	public partial class Receipt : UserControl
	{
        /// <summary>
        /// Id of the receipt being modified or viewed, set by ReceiveData and used by SaveReceipt's
        /// update, LoadDetail after a save and printing. Being static, it is shared by every
        /// Receipt control in the process.
        /// </summary>
        public static string gstrID = null;
        /// <summary>
        /// Current mode, compared against Mode.OPType.ADD, MODIFY and VIEW throughout; it stays at
        /// -1 until ReceiveData runs, and, being static, all Receipt instances share it.
        /// </summary>
        public static int gintOPType = -1;

        /// <summary>
        /// Rows bound to the grid. SN is the row key: for loaded rows it is the database row_id,
        /// and for new rows it is the next mintSN value.
        /// </summary>
        private ObservableCollection<SettlementAccountClass> mcolSA = new ObservableCollection<SettlementAccountClass>();
        /// <summary>
        /// Loaded rows the user removed in modify mode; SaveMoneyInOut deletes them by row_id
        /// before it writes the remaining rows.
        /// </summary>
        private ObservableCollection<SettlementAccountClass> mcolSARemove = new ObservableCollection<SettlementAccountClass>();
        /// <summary>
        /// Last SN handed out. AddNewRow increments it before use, and LoadDetail sets it to the
        /// highest loaded row_id, so new rows never reuse a loaded row's SN.
        /// </summary>
        private int mintSN;
        /// <summary>
        /// Full customer list behind cboCustomer; cboCustomer_KeyUp filters it into a temporary
        /// list and restores it when the text is cleared.
        /// </summary>
        private ObservableCollection<CustomerClass> mcolCustomers = new ObservableCollection<CustomerClass>();
        /// <summary>
        /// Checked only by HandlePrint to decide whether to save before printing.
        /// </summary>
        private bool mblnNeedToSave = false;

        public Receipt()
		{
            try
            {
                this.InitializeComponent();

                // Cleared here and set to true after each committed save, so the flag reports
                // whether a receipt has been saved since this control was built.
                Var.NeedRefreshReceiptQuery = false;
                InitCtrls();

                // The grid's account combo boxes bind to the DynamicResource KeySettlementAccount.
                // Because the binding is dynamic, they pick up the list even though it is loaded
                // after InitCtrls.
                SettlementAccountClass.LoadSettlementAccountToApp();
                // With a null id the debt caption and value start collapsed until a customer is
                // chosen.
                CustomerDebt(null);
            }

            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);            
            }

        }

        /// <summary>
        /// Resets the grid to an empty, freshly bound collection, loads the customer and payee
        /// combo boxes and defaults the voucher date to today. Rows are added later by ReceiveData
        /// or ClearData.
        /// </summary>
        private void InitCtrls()
        {
            try
            {
                mintSN = 0;
                mcolSA.Clear();
                LoadCustomers();

                UserClass.cboLoadEmployers(cboPayee, true);
                this.dateVoucher.SelectedDate = DateTime.Now;

                // Setting ItemsSource to null first forces the grid to rebind even when the same
                // collection instance is assigned again.
                this.grd.ItemsSource = null;
                this.grd.ItemsSource = this.mcolSA;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);            
            }
       
        }

        /// <summary>
        /// 总金额
        /// </summary>
        private void UpdateTotalAmount()
        {
            int i;
            decimal decTotal = 0;
            try
            {
                // Sums every row's AmountPaid text, skipping null or empty ones, and rounds the
                // sum to the configured decimal places. For example, "12.5" and "7.255" with 2
                // places give 19.755, which Math.Round's default banker's rounding turns into
                // 19.76. A text that does not parse raises an exception, which is reported, and
                // the total box keeps its old value.
                for (i = 0; i < mcolSA.Count; i++)
                {
                    if (mcolSA[i].AmountPaid != null && mcolSA[i].AmountPaid.Length > 0)
                        decTotal = decTotal + decimal.Parse(mcolSA[i].AmountPaid);
                }

                // SaveReceipt reads this text box as total_amount, so the box must be current
                // before a save; Save calls this method for that reason.
                txtTotalAmount.Text = Math.Round(decTotal, Var.gSysParas.AmountDecimalPlaces).ToString();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);            
            }

        }


        /// <summary>
        /// Loads the lines of receipt strVoucherID from money_io (voucher type 20, current owner,
        /// ordered by row_id) into mcolSA, resets mcolSARemove and recalculates the total. When
        /// blnNeedCloseCnn is true, MysqlClass.CloseCnn is called both before the query and in
        /// finally.
        /// </summary>
        private void LoadDetail(string strVoucherID, bool blnNeedCloseCnn = true)
        {
            MySqlDataReader cmdReader = null;

            try
            {
                if (blnNeedCloseCnn)
                    MysqlClass.CloseCnn();

                this.mcolSA.Clear();

                // The left join keeps a line even when its settlement account row is missing;
                // account_name is then null and becomes an empty string through ToString.
                var cmd = new MySqlCommand("select money_io.*,settlement_account.account_name " + 
                                               " from money_io " + 
                                               " left join settlement_account on settlement_account.account_id=money_io.settlement_account_id " + 
                                               " where voucher_id=@voucher_id" + 
                                               " and money_io.owner_id = @owner_id" + 
                                               " and voucher_type_id=" + 20.ToString() + 
                                               " order by row_id asc", MysqlClass.Connection);
                cmd.Parameters.AddWithValue("@voucher_id", strVoucherID);
                cmd.Parameters.AddWithValue("@owner_id", Var.gstrOwnerID);
                cmdReader = cmd.ExecuteReader();

                // mintSN is reset here and set again below from the last row read.
                mintSN = 0;
                mcolSA.Clear();
                this.mcolSARemove.Clear();

                while (cmdReader.Read())
                {
                    var imp = new SettlementAccountClass();
                    imp.SN = cmdReader["row_id"].ToString();
                    imp.SettlementAccountID = cmdReader["settlement_account_id"].ToString();
                    imp.SettlementAccountName = cmdReader["account_name"].ToString();
                    // paid is rounded to the configured decimal places when loaded, so the grid
                    // and the total use the same precision as UpdateTotalAmount.
                    imp.AmountPaid = Math.Round(decimal.Parse(cmdReader["paid"].ToString()), Var.gSysParas.AmountDecimalPlaces).ToString();
                    // In view mode every loaded row is disabled for editing. In any other mode it
                    // stays editable.
                    imp.IsEnabled = (gintOPType == Mode.OPType.VIEW) ? false : true;
                    imp.IsNewAdded = false;
                    mcolSA.Add(imp);
                }

                // Rows come in ascending row_id order, so the last SN is the largest. With row_ids
                // 55, 56 and 57, mintSN becomes 57 and the next AddNewRow produces SN 58. When
                // there are no rows, numbering restarts at 1.
                if (mcolSA.Count > 0)
                    mintSN = int.Parse(mcolSA[mcolSA.Count - 1].SN);
                else
                    mintSN = 0;

                UpdateTotalAmount();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);            
            }
            finally
            {
                if (cmdReader != null)
                {
                    if (!cmdReader.IsClosed)
                        cmdReader.Close();
                    cmdReader = null;
                }

                if (blnNeedCloseCnn)
                    MysqlClass.CloseCnn();
            }

        }

        /// <summary>
        /// Fills the header controls (voucher number, payee, date, description) from the receipt
        /// row whose id is strVoucherID and then selects its customer. If no row matches, the
        /// controls keep their values and the customer selection becomes null.
        /// </summary>
        private void LoadVoucherInfo(string strVoucherID, bool blnNeedCloseCnn = true)
        {
            string strCustomerID = null;
            MySqlDataReader cmdReader = null;
            try
            {
                if (blnNeedCloseCnn)
                    MysqlClass.CloseCnn();

                var cmd = new MySqlCommand("select * from receipt " + 
                                               " where receipt_id=@receipt_id", MysqlClass.Connection);
                cmd.Parameters.AddWithValue("@receipt_id", strVoucherID);
                cmdReader = cmd.ExecuteReader();

                if (cmdReader.Read())
                {
                    this.txtVoucherNo.Text = cmdReader["voucher_no"].ToString();
                    strCustomerID = cmdReader["customer_id"].ToString();
                    this.cboPayee.SelectedValue = cmdReader["payee_id"].ToString();
                    this.dateVoucher.SelectedDate = Convert.ToDateTime(cmdReader["voucher_date"]);
                    this.txtDesc.Text = cmdReader["description"].ToString();
                }

                // The reader is closed here, ahead of finally, so it is no longer open on the
                // shared MysqlClass.Connection when the customer selection below fires its
                // handlers.
                if (cmdReader != null)
                {
                    if (!cmdReader.IsClosed)
                        cmdReader.Close();
                    cmdReader = null;
                }

                // Setting SelectedValue raises cboCustomer_SelectionChanged, which calls
                // CustomerDebt and CustomerClass.GetTotalDue for this customer.
                this.cboCustomer.SelectedValue = strCustomerID;
            }

            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);            
            }
            finally
            {
                if (cmdReader != null)
                {
                    if (!cmdReader.IsClosed)
                        cmdReader.Close();
                    cmdReader = null;
                }

                if (blnNeedCloseCnn)
                    MysqlClass.CloseCnn();
            }

        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            Save();
        }

        /// <summary>
        /// Prepares the form for the next receipt after a committed add. The grid drops to one new
        /// empty row numbered 1, and the total and description are blanked. Customer, payee and
        /// date keep their values.
        /// </summary>
        private void ClearData()
        {
            try
            {
                this.mintSN = 0;
                this.mcolSA.Clear();
                AddNewRow();
                txtTotalAmount.Text = "";
                txtDesc.Text = "";
            }

            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);            
            }

        }

        private void cboSettlementAccount_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                ComboBox cbo = sender as ComboBox;
                object objA = cbo.SelectedItem;

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);            
            }

        }

        /// <summary>
        /// Refreshes the debt display for the newly chosen customer. A null SelectedValue returns
        /// early, which covers the SelectedIndex = -1 set while the list is filtered by typing.
        /// </summary>
        private void cboCustomer_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                ComboBox cbo = sender as ComboBox;
                if (cbo.SelectedValue == null)                
                    return;
                                
                string strVendorID = cbo.SelectedValue.ToString();               
                CustomerDebt(strVendorID);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);            
            }

        }


        /// <summary>
        /// Shows the caption and value of CustomerClass.GetTotalDue for a non-empty customer id;
        /// for a null or empty id both controls are collapsed.
        /// </summary>
        private void CustomerDebt(string strCustomerID)
        {
            try
            {
                if (strCustomerID != null && strCustomerID.Length > 0)
                {
                    this.txtDebtTitle.Visibility = Visibility.Visible;
                    this.txtDebt.Visibility = Visibility.Visible;
                    this.txtDebt.Text = CustomerClass.GetTotalDue(strCustomerID, null, null);
                }
                else
                {
                    this.txtDebtTitle.Visibility = Visibility.Collapsed;
                    this.txtDebt.Visibility = Visibility.Collapsed;
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);            
            }

        }


        /// <summary>
        /// Recomputes the total on every edit of an amount box, except when the box is blank; a
        /// cleared box is counted when txtAmount_LostFocus runs.
        /// </summary>
        private void txtAmount_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                string strTemp = (sender as TextBox).Text.Trim().ToString();
                if (strTemp.Length <= 0)
                    return;

                UpdateTotalAmount();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);            
            }

        }


        /// <summary>
        /// Removes the grid row whose SN matches the clicked image's Tag, after an OK/Cancel
        /// confirmation, and updates the total.
        /// </summary>
        private void imgRemove_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // At least one row must remain, so removal is refused when the grid has one row or
                // none.
                if (mcolSA.Count <= 1)
                {
                    MessageBox.Show(PblFunction.ReadTextFromLanguage("30027"));
                    return;
                }

                int i;
                string strSN = (sender as Image).Tag.ToString();
                for (i = 0; i < mcolSA.Count; i++)
                {
                    if (mcolSA[i].SN.Equals(strSN))
                    {
                        if (MessageBox.Show(PblFunction.ReadTextFromLanguage("30028"), "", MessageBoxButton.OKCancel) != MessageBoxResult.OK)
                            break;

                        // Only rows that exist in the database are queued for deletion: in modify
                        // mode, rows not marked IsNewAdded. New rows were never stored, so
                        // dropping them from mcolSA is enough.
                        if (gintOPType == Mode.OPType.MODIFY && !mcolSA[i].IsNewAdded)
                        {
                            this.mcolSARemove.Add(mcolSA[i]);
                        }

                        mcolSA.RemoveAt(i);
                        UpdateTotalAmount();
                        break;
                    }
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);            
            }

        }


        /// <summary>
        /// Appends an editable row with the next SN, marked IsNewAdded so SaveMoneyInOut inserts it
        /// instead of updating it.
        /// </summary>
        private void AddNewRow()
        {
            try
            {
                var imp = new SettlementAccountClass();
                mintSN = mintSN + 1;
                imp.SN = mintSN.ToString();
                imp.IsNewAdded = true;
                imp.IsEnabled = true;
                mcolSA.Add(imp);

            }

            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);            
            }

        }

        /// <summary>
        /// Sets the control's mode and loads its data. In add mode it starts one empty row and
        /// hides the voucher number, which Save assigns later. In modify or view mode it stores the
        /// id and loads the header and then the lines. In every mode it then applies
        /// PermissionControl.
        /// </summary>
        public void ReceiveData(int intOPType, string strVoucherID = null)
        {
            try
            {
                gintOPType = intOPType;
                SysFunction.SetSaveButtonContent(btnSave, intOPType);

                if (gintOPType == Mode.OPType.ADD)
                {
                    this.txtVoucherNo.Visibility = Visibility.Collapsed;
                    this.txtVoucherNoTitle.Visibility = Visibility.Collapsed;
                    this.mintSN = 0;
                    AddNewRow();
                }
                else if (gintOPType == Mode.OPType.MODIFY || gintOPType == Mode.OPType.VIEW)
                {
                    gstrID = strVoucherID;
                    this.txtVoucherNo.Visibility = Visibility.Visible;
                    this.txtVoucherNoTitle.Visibility = Visibility.Visible;
                    // The header load passes false, so only LoadDetail calls MysqlClass.CloseCnn,
                    // before and after its own query.
                    LoadVoucherInfo(strVoucherID, false);
                    LoadDetail(strVoucherID);
                }

                PermissionControl();

            }

            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);            
            }

        }

        /// <summary>
        /// In view mode the save button is hidden, which keeps Save from being reached through it;
        /// every other mode shows it.
        /// </summary>
        private void PermissionControl()
        {
            try
            {
                if (gintOPType == Mode.OPType.VIEW)
                {
                    this.btnSave.Visibility = Visibility.Collapsed;
                }
                else
                    this.btnSave.Visibility = Visibility.Visible;

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);            
            }
        }

        /// <summary>
        /// Inserts (add mode) or updates (any other mode) the receipt header inside the given
        /// transaction. It returns the affected row count, and 0 when an exception is caught. Save
        /// treats any count that is not positive as a failure and rolls back.
        /// </summary>
        private int SaveReceipt(MySqlTransaction transaction, string strCustomerID, string strPayeeID, string strVoucherDate, 
                                  string strAccountPeriod, string strDesc, string strVoucherNo)
        {
            MySqlCommand cmd;
            int intAffectedRows = 0;
            string strSQL = null;

            try
            {
                cmd = new MySqlCommand();
                cmd.Connection = MysqlClass.Connection;

                // Parameters are filled by index below, so each Parameters[n] must stay in the
                // same order as the Add calls. For example, index 6 is @total_amount here, and in
                // the update branch it is @account_period at index 7.
                if (gintOPType == Mode.OPType.ADD)
                {
                    strSQL = "insert receipt(owner_id,customer_id,payee_id,voucher_no,voucher_date,description,total_amount,created_by,account_period)" + 
                             "value(@owner_id,@customer_id,@payee_id,@voucher_no,@voucher_date,@description,@total_amount,@created_by,@account_period)";
                    cmd.Parameters.Add("@owner_id", MySqlDbType.Int32);
                    cmd.Parameters.Add("@customer_id", MySqlDbType.Int32);
                    cmd.Parameters.Add("@payee_id", MySqlDbType.Int32);
                    cmd.Parameters.Add("@voucher_no", MySqlDbType.VarChar);
                    cmd.Parameters.Add("@voucher_date", MySqlDbType.VarChar);
                    cmd.Parameters.Add("@description", MySqlDbType.VarChar);
                    cmd.Parameters.Add("@total_amount", MySqlDbType.Decimal);
                    cmd.Parameters.Add("@created_by", MySqlDbType.Int32);
                    cmd.Parameters.Add("@account_period", MySqlDbType.VarChar);

                    // total_amount comes from txtTotalAmount.Text, not from the rows directly;
                    // Save refreshes it just before this call.
                    cmd.Parameters[0].Value = Var.gstrOwnerID;
                    cmd.Parameters[1].Value = strCustomerID;
                    cmd.Parameters[2].Value = strPayeeID;
                    cmd.Parameters[3].Value = strVoucherNo;
                    cmd.Parameters[4].Value = strVoucherDate;
                    cmd.Parameters[5].Value = strDesc;
                    cmd.Parameters[6].Value = txtTotalAmount.Text;
                    cmd.Parameters[7].Value = Var.gUser.UserID;
                    cmd.Parameters[8].Value = strAccountPeriod;
                }
                else
                {
                    // The update targets gstrID and leaves voucher_no unchanged, so strVoucherNo
                    // is not used in this branch.
                    strSQL = "update receipt set  customer_id=@customer_id,payee_id=@payee_id,voucher_date=@voucher_date,description=@description,total_amount=@total_amount,modified_by=@modified_by,modified_datetime=@modified_datetime,account_period=@account_period " + 
                             " where receipt_id = @receipt_id";
                    cmd.Parameters.Add("@customer_id", MySqlDbType.Int32);
                    cmd.Parameters.Add("@payee_id", MySqlDbType.Int32);                    
                    cmd.Parameters.Add("@voucher_date", MySqlDbType.VarChar);
                    cmd.Parameters.Add("@description", MySqlDbType.VarChar);
                    cmd.Parameters.Add("@total_amount", MySqlDbType.Decimal);
                    cmd.Parameters.Add("@modified_by", MySqlDbType.Int32);
                    cmd.Parameters.Add("@modified_datetime", MySqlDbType.VarChar);
                    cmd.Parameters.Add("@account_period", MySqlDbType.VarChar);
                    cmd.Parameters.Add("@receipt_id", MySqlDbType.Int32);

                    cmd.Parameters[0].Value = strCustomerID;
                    cmd.Parameters[1].Value = strPayeeID;
                    cmd.Parameters[2].Value = strVoucherDate;
                    cmd.Parameters[3].Value = strDesc;
                    cmd.Parameters[4].Value = txtTotalAmount.Text;
                    cmd.Parameters[5].Value = Var.gUser.UserID;
                    cmd.Parameters[6].Value = PblFunction.FormatDateTime(DateTime.Now);
                    cmd.Parameters[7].Value = strAccountPeriod;
                    cmd.Parameters[8].Value = gstrID;
                }

                cmd.CommandText = strSQL;
                cmd.Transaction = transaction;
                intAffectedRows = cmd.ExecuteNonQuery();
            }

            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);            
            }
            
            return intAffectedRows;

        }


        /// <summary>
        /// Writes the receipt lines to money_io within the transaction: it finds the voucher id,
        /// deletes removed lines in modify mode, then inserts new lines and updates existing ones.
        /// It returns true only when every step gets past its check. Any failure or caught
        /// exception returns false, which makes Save roll back.
        /// </summary>
        private bool SaveMoneyInOut(MySqlTransaction transaction, string strCustomerID, string strVoucherNo, string strAccountPeriod)
        {
            int i;
            string strSQL;
            string strVoucherID = null;
            bool blnResult = false;
            bool blnIsInsert = false;
            
            try
            {
                if (gintOPType == Mode.OPType.ADD)
                {
                    // In add mode the receipt was just inserted by SaveReceipt, so its id is
                    // looked up by owner, customer and the new voucher number.
                    strSQL = "select receipt_id from receipt where owner_id= " + Var.gstrOwnerID + " and customer_id=" + strCustomerID + " and voucher_no=" + PblFunction.SngQuote(strVoucherNo);
                    strVoucherID = MysqlClass.GetOneFieldValue(strSQL);
                    // An empty result means the header could not be found, and the lines are not
                    // written.
                    if (strVoucherID.Length <= 0)
                    {
                        MessageBox.Show(PblFunction.ReadTextFromLanguage("30025"));
                        return false;
                    }
                }
                else if (gintOPType == Mode.OPType.MODIFY)
                {
                    // In modify mode the id comes from gstrID, and each queued removal is deleted
                    // by its row_id, which is its SN. A -1 from MysqlClass.ExecuteSQL stops the
                    // save.
                    strVoucherID = gstrID;
                    for (i = 0; i < this.mcolSARemove.Count; i++)
                    {
                        strSQL = "delete from money_io where row_id=" + this.mcolSARemove[i].SN;
                        if (MysqlClass.ExecuteSQL(strSQL) == -1)
                            return false;
                    }

                }

                // In add mode every row is inserted. In modify mode only rows marked IsNewAdded
                // are inserted, and the rest are updated by row_id.
                for (i = 0; i < this.mcolSA.Count; i++)
                {
                    var cmd = new MySqlCommand();
                    if (gintOPType == Mode.OPType.ADD)
                    {
                        blnIsInsert = true;
                    }
                    else if (gintOPType == Mode.OPType.MODIFY)
                    {
                        if (mcolSA[i].IsNewAdded)
                            blnIsInsert = true;
                        else
                            blnIsInsert = false;
                    }


                    if (blnIsInsert)
                    {
                        strSQL = "insert money_io(owner_id,customer_supplier_id,voucher_type_id,voucher_id,voucher_date,amount,paid,due_added,settlement_account_id,created_by,brief)" + 
                                 "value(@owner_id,@customer_supplier_id,@voucher_type_id,@voucher_id,@voucher_date,@amount,@paid,@due_added,@settlement_account_id,@created_by,@brief)";
                        cmd.CommandText = strSQL;
                        cmd.Connection = MysqlClass.Connection;
                        cmd.Transaction = transaction;
                        cmd.Parameters.Add("@owner_id", MySqlDbType.Int32);
                        cmd.Parameters.Add("@customer_supplier_id", MySqlDbType.Int32);
                        cmd.Parameters.Add("@voucher_type_id", MySqlDbType.Int32);
                        cmd.Parameters.Add("@voucher_id", MySqlDbType.Int32);
                        cmd.Parameters.Add("@voucher_date", MySqlDbType.VarChar);
                        cmd.Parameters.Add("@amount", MySqlDbType.Decimal);
                        cmd.Parameters.Add("@paid", MySqlDbType.Decimal);
                        cmd.Parameters.Add("@due_added", MySqlDbType.Decimal);
                        cmd.Parameters.Add("@settlement_account_id", MySqlDbType.Int32);
                        cmd.Parameters.Add("@created_by", MySqlDbType.Int32);
                        cmd.Parameters.Add("@brief", MySqlDbType.VarChar);

                        cmd.Parameters[0].Value = Var.gstrOwnerID;
                        cmd.Parameters[1].Value = strCustomerID;
                        cmd.Parameters[2].Value = 20;
                        cmd.Parameters[3].Value = strVoucherID;
                        // The voucher_date column receives strAccountPeriod, which Save sets to
                        // the same formatted date text as strVoucherDate.
                        cmd.Parameters[4].Value = strAccountPeriod;
                        cmd.Parameters[5].Value = "0";
                        cmd.Parameters[6].Value = mcolSA[i].AmountPaid;
                        // amount is stored as 0, paid as the row amount and due_added as its
                        // negation, built as text. For example, "150.00" gives due_added
                        // "-150.00", so the row lowers the customer's due by the amount paid.
                        cmd.Parameters[7].Value = "-" + mcolSA[i].AmountPaid;
                        cmd.Parameters[8].Value = mcolSA[i].SettlementAccountID;
                        cmd.Parameters[9].Value = Var.gUser.UserID;
                        cmd.Parameters[10].Value = "客户收款";

                        // An insert that affects no row counts as a failure.
                        if (cmd.ExecuteNonQuery() <= 0)
                        {
                            blnResult = false;
                            return false;
                        }

                    }
                    else
                    {
                        strSQL = "update money_io set " + 
                                 " customer_supplier_id=@customer_supplier_id, " + 
                                 " voucher_date=@voucher_date, " +  
                                 " amount=@amount, " + 
                                 " paid=@paid, " + 
                                 " due_added=@due_added, " +
                                 " settlement_account_id=@settlement_account_id, " +  
                                 " modified_by=@modified_by," + 
                                 " modified_datetime=@modified_datetime, " + 
                                 " brief=@brief " + 
                                 " where row_id = @row_id";
                        cmd.CommandText = strSQL;
                        cmd.Connection = MysqlClass.Connection;
                        cmd.Transaction = transaction;
                        cmd.Parameters.Add("@customer_supplier_id", MySqlDbType.Int32);
                        cmd.Parameters.Add("@voucher_date", MySqlDbType.VarChar);
                        cmd.Parameters.Add("@amount", MySqlDbType.Decimal);
                        cmd.Parameters.Add("@paid", MySqlDbType.Decimal);
                        cmd.Parameters.Add("@due_added", MySqlDbType.Decimal);
                        cmd.Parameters.Add("@settlement_account_id", MySqlDbType.Int32);
                        cmd.Parameters.Add("@modified_by", MySqlDbType.Int32);
                        cmd.Parameters.Add("@modified_datetime", MySqlDbType.VarChar);
                        cmd.Parameters.Add("@brief", MySqlDbType.VarChar);
                        cmd.Parameters.Add("@row_id", MySqlDbType.Int32);

                        cmd.Parameters[0].Value = strCustomerID;
                        cmd.Parameters[1].Value = strAccountPeriod;
                        cmd.Parameters[2].Value = "0";
                        cmd.Parameters[3].Value = mcolSA[i].AmountPaid;
                        cmd.Parameters[4].Value = "-" + mcolSA[i].AmountPaid;
                        cmd.Parameters[5].Value = mcolSA[i].SettlementAccountID;
                        cmd.Parameters[6].Value = Var.gUser.UserID;
                        cmd.Parameters[7].Value = PblFunction.FormatDateTime(DateTime.Now);
                        cmd.Parameters[8].Value = "客户收款";
                        cmd.Parameters[9].Value = mcolSA[i].SN;
                        // An update is rejected only on -1, so an update that matches no row still
                        // counts as success.
                        if (cmd.ExecuteNonQuery() == -1)
                        {
                            blnResult = false;
                            return false;
                        }

                    }

                }

                blnResult = true;

            }

            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);            
            }

            return blnResult;

        }


        /// <summary>
        /// Validates the form and writes the receipt and its lines in one transaction, returning
        /// true only after a commit. Checks run in this order: the voucher quota, a chosen
        /// customer, a voucher date, and then an account and an amount on each row. The first
        /// failure shows a message and returns false before any transaction starts.
        /// </summary>
        private bool Save()
        {
            int i;
            string strCustomerID, strPayeeID, strVoucherDate,  strDesc, strAccountPeriod;
            string strVoucherNo = "";

            var transaction = default(MySqlTransaction);
            bool blnSaveResult = false;
            bool blnStartTran = false;
            
            try
            {
                // When SysFunction.IsOverRestrictedQtyOfVoucher reports true for "receipt", the
                // method returns false without a message of its own.
                if (SysFunction.IsOverRestrictedQtyOfVoucher("receipt", true))
                    return false;

                if (this.cboCustomer.SelectedValue == null)
                {
                    MessageBox.Show(PblFunction.ReadTextFromLanguage("30034"));
                    return blnSaveResult;
                }
                strCustomerID = this.cboCustomer.SelectedValue.ToString();

                // The payee is optional; with none selected, "-1" is stored as payee_id.
                if (cboPayee.SelectedValue == null || cboPayee.SelectedValue.ToString().Length <= 0)
                {
                    strPayeeID = "-1";
                }
                else
                    strPayeeID = this.cboPayee.SelectedValue.ToString();

                if (!dateVoucher.SelectedDate.HasValue)
                {
                    MessageBox.Show(PblFunction.ReadTextFromLanguage("30026"));
                    return blnSaveResult;
                }
                // The account period is the same formatted text as the voucher date.
                strVoucherDate = PblFunction.FormatDate(dateVoucher.SelectedDate.Value);
                strAccountPeriod = strVoucherDate;

                // Only presence is checked here. An amount that is not a number fails later, in
                // UpdateTotalAmount or in the database, and leads to a rollback.
                for (i = 0; i < this.mcolSA.Count; i++)
                {
                    if (mcolSA[i].SettlementAccountID == null || mcolSA[i].SettlementAccountID.Length <= 0)
                    {
                        MessageBox.Show(PblFunction.ReadTextFromLanguage("30024"));
                        return blnSaveResult;
                    }
                    
                    if (mcolSA[i].AmountPaid == null || mcolSA[i].AmountPaid.Length <= 0)
                    {
                        MessageBox.Show(PblFunction.ReadTextFromLanguage("30033"));
                        return blnSaveResult;
                    }

                }

                strDesc = txtDesc.Text.Trim();

                // The wait cursor and disabled save button are restored in finally on every path
                // from here on.
                Mouse.OverrideCursor = Cursors.Wait;
                btnSave.IsEnabled = false;                

                // blnStartTran is set only after BeginTransaction returns. If it throws, finally
                // neither commits nor rolls back.
                MysqlClass.CloseCnn();
                transaction = MysqlClass.Connection.BeginTransaction();
                
                blnStartTran = true;


                // Recomputed inside the transaction so that the total_amount SaveReceipt reads
                // matches the rows being written.
                UpdateTotalAmount();

                // Only new receipts get a voucher number. In modify mode strVoucherNo stays empty
                // and SaveReceipt's update does not use it.
                if (gintOPType == Mode.OPType.ADD)
                {
                    strVoucherNo = SysFunction.GetNewVoucherNo(20, true, false);
                }

                // Lines are written only when the header write affected at least one row;
                // otherwise blnSaveResult stays false and the transaction is rolled back.
                if (SaveReceipt(transaction, strCustomerID, strPayeeID, strVoucherDate, strAccountPeriod, strDesc, strVoucherNo) > 0)
                {
                    blnSaveResult = SaveMoneyInOut(transaction, strCustomerID, strVoucherNo, strAccountPeriod);
                }
                else
                {
                    blnSaveResult = false;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);            
            }
            finally
            {
                Mouse.OverrideCursor = null;
                btnSave.IsEnabled = true;

                // The commit and the UI refresh run only when both writes reported success. Any
                // other outcome, including an exception after the transaction began, rolls back,
                // and no rows from mcolSA or mcolSARemove are cleared.
                if (blnStartTran)
                {
                    if (blnSaveResult)
                    {
                        transaction.Commit();
                        // After a successful add, the form is reset to a single empty row for the
                        // next receipt. After an edit, the pending delete list is cleared so the
                        // same rows are not deleted again, and the rows are reloaded so rows just
                        // inserted carry their row_id and are not inserted again.
                        if (gintOPType == Mode.OPType.ADD)
                            ClearData();
                        else if (gintOPType == Mode.OPType.MODIFY)
                        {
                            this.mcolSARemove.Clear();
                            LoadDetail(gstrID);
                        }

                        // The debt is recalculated after the commit so that it includes the
                        // amounts just saved.
                        if (this.cboCustomer.SelectedValue != null)
                        {
                            CustomerDebt(this.cboCustomer.SelectedValue.ToString());
                        }

                        // Raised so that other code reading Var.NeedRefreshReceiptQuery can see
                        // that a receipt changed.
                        Var.NeedRefreshReceiptQuery = true;
                        MessageBox.Show(PblFunction.ReadTextFromLanguage("30014"));
                    }
                    else
                        transaction.Rollback();
                }
                MysqlClass.CloseCnn();

            }

            return blnSaveResult;

        }


        /// <summary>
        /// Recomputes the total whenever an amount box loses focus, including when it is blank,
        /// which txtAmount_TextChanged skips.
        /// </summary>
        private void txtAmount_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                string strTemp = (sender as TextBox).Text.Trim().ToString();

                UpdateTotalAmount();
            }

            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);            
            }

        }

        /// <summary>
        /// Returns the highest receipt_id created by the current user for the current owner.
        /// HandlePrint uses it as the id of the receipt just added. It returns null when an
        /// exception is caught.
        /// </summary>
        private string GetLatestIDAfterAddNew()
        {
            string strResult = null;
            try
            {
                strResult = MysqlClass.GetOneFieldValue("select max(receipt_id	" + ") as max_id from receipt " + 
                                                           " where owner_id=" + Var.gstrOwnerID + " and created_by=" + Var.gUser.UserID);
            }

            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);            
            }

            return strResult;

        }

        /// <summary>
        /// Shared by the preview and print buttons. The form may be saved first, the receipt id is
        /// resolved, and for real printing the configured printer must exist before
        /// ExcelHelper.PrintSaleOrder runs. Each early return still passes through finally, which
        /// re-enables the buttons and clears the wait cursor.
        /// </summary>
        private void HandlePrint(bool blnIsPreview)
        {

            bool blnNeedConfigPrinter = false;
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;

                this.btnPrint.IsEnabled = false;
                this.btnPreview.IsEnabled = true;


                // When mblnNeedToSave is set and the form is not in view mode, a failed Save stops
                // the print. When mblnNeedToSave is clear, an add-mode form returns here without
                // printing.
                if (mblnNeedToSave)
                {
                    if (gintOPType != Mode.OPType.VIEW && !Save())
                        return;
                }
                else
                {
                    if (gintOPType == Mode.OPType.ADD)
                        return;
                }


                // In add mode gstrID has not been set by ReceiveData, so it is taken from the
                // newest receipt of this user.
                if (gintOPType == Mode.OPType.ADD)
                {
                    gstrID = GetLatestIDAfterAddNew();
                    if (gstrID == null)
                    {
                        MessageBox.Show(PblFunction.ReadTextFromLanguage("30025"));
                        return;
                    }
                }

                // Preview does not need a printer. Printing reads "active_printer" and "so" from
                // the local configuration and requires that the named printer exists.
                if (!blnIsPreview)
                {
                    string str = Var.giniLocalConfig.ReadString("active_printer", "so", "");
                    if (str.Length <= 0)
                    {
                        blnNeedConfigPrinter = true;
                        MessageBox.Show(PblFunction.ReadTextFromLanguage("30030"));
                        return;
                    }

                    if (!PrinterClass.ExistedPrinterName(str))
                    {
                        blnNeedConfigPrinter = true;
                        MessageBox.Show(PblFunction.ReadTextFromLanguage("30031"));
                        return;
                    }

                }


                ExcelHelper.PrintSaleOrder(gstrID, blnIsPreview);
            }

            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);            
            }
            finally
            {
                btnPrint.IsEnabled = true;
                btnPreview.IsEnabled = true;
                Mouse.OverrideCursor = null;
                // Setting the flag before each return makes finally open the printer setup dialog,
                // by raising a click on btnPrinterSettings through the dispatcher, after the
                // message box is closed.
                if (blnNeedConfigPrinter)
                {
                    btnPrint.Dispatcher.Invoke(new System.Action(() =>
					{ 
                   this.btnPrinterSettings.RaiseEvent(new System.Windows.RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
					 }));
                }
            }
        }

        private void btnPreview_Click(object sender, RoutedEventArgs e)
        {
            HandlePrint(true);
        }

        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            HandlePrint(false);
        }

        /// <summary>
        /// Opens PrinterSetupWindow as a modal dialog owned by the main window, passing 2 to its
        /// ReceiverData.
        /// </summary>
        private void btnPrinterSettings_Click(object sender, RoutedEventArgs e)
        {
            PrinterSetupWindow s = new PrinterSetupWindow();                       
            s.Owner = (MainWindow)Window.GetWindow(this);
            s.ReceiverData(2);
            s.ShowDialog();
        }

        /// <summary>
        /// Asks the main window to open the tab identified by
        /// Mode.HandlerMsgID.MSG_OPEN_TAB_STOCKIN_QUERY.
        /// </summary>
        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            MainWindow main = (MainWindow)Window.GetWindow(this);

            main.OpenTab(sender, e, Mode.HandlerMsgID.MSG_OPEN_TAB_STOCKIN_QUERY, -1, null, null, null);
        }


        /// <summary>
        /// The result of PblFunction.AllowTextBoxDecimal becomes e.Handled; in WPF, true stops the
        /// key from reaching the text box.
        /// </summary>
        private void txtAmount_KeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = PblFunction.AllowTextBoxDecimal(sender, e, Var.gSysParas.AmountDecimalPlaces, true);
        }

        private void imgAdd_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            AddNewRow();
        }

        /// <summary>
        /// 加载客户到combobox
        /// </summary>
        private void LoadCustomers()
        {
            try
            {
                // Fills mcolCustomers and cboCustomer, then clears Var.NeedRefreshCustomer_Receipt
                // so uc_Loaded does not reload until that flag is set again.
                SysFunction.LoadCustomerToCol(this.mcolCustomers, cboCustomer, false, false, true);
                Var.NeedRefreshCustomer_Receipt = false;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Reloads customers each time the control is loaded while Var.NeedRefreshCustomer_Receipt
        /// is set, which lets a changed customer list reach an already built form.
        /// </summary>
        private void uc_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (Var.NeedRefreshCustomer_Receipt)
                {
                    LoadCustomers();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Filters the customer drop-down by the typed text on each key release. A blank text
        /// restores the full list, and only when the displayed item count differs from
        /// mcolCustomers.
        /// </summary>
        private void cboCustomer_KeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                string strText = cboCustomer.Text.Trim();
                // After Trim the text is never null, so only the length test decides this branch.
                if (strText == null || strText.Length <= 0)
                {
                    if (cboCustomer.Items.Count != this.mcolCustomers.Count)
                    {
                        cboCustomer.ItemsSource = null;
                        cboCustomer.ItemsSource = this.mcolCustomers;
                    }
                }
                else
                {
                    var mcolTemp = new ObservableCollection<CustomerClass>();
                    mcolTemp.Clear();
                    foreach (var v in this.mcolCustomers)
                    {
                        if (v == null || v.customer_name == null)
                            continue;

                        // Contains is case-sensitive, so the text is tried as typed, in lower case
                        // and in upper case. For example, "Ab" matches names containing "Ab", "ab"
                        // or "AB", but not "aB".
                        if (v.customer_name.Contains(strText) || v.customer_name.Contains(strText.ToLower()) || v.customer_name.Contains(strText.ToUpper()))
                        {
                            mcolTemp.Add(v);
                        }
                    }

                    cboCustomer.ItemsSource = null;
                    cboCustomer.ItemsSource = mcolTemp;

                    // Clearing the selection stops an earlier customer from staying selected
                    // against the filtered list; the SelectionChanged handler returns early for
                    // the null value, and the open drop-down shows the matches.
                    cboCustomer.SelectedIndex = -1;
                    cboCustomer.IsDropDownOpen = true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }


    }
}
