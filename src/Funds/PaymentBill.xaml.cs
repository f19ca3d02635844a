/*
 * Lets a user enter, edit or view a supplier payment bill: a header (supplier, payer, date,
 * description) plus a grid of rows, each pairing a settlement account with an amount paid.
 * ReceiveData sets the static mode and, for edit or view, loads the header from payment_bill and
 * the rows from money_io into mcolSA, which the grid is bound to. UpdateTotalAmount re-sums those
 * rows into txtTotalAmount as amounts change. Save validates the form, then writes the
 * payment_bill row through SavePaymentBill and the money_io rows through SaveMoneyInOut inside one
 * MySQL transaction, committing only when both report success. Rows removed while editing wait in
 * mcolSARemove and are deleted in the next save, and printing hands the bill's ID to the print
 * helper, saving first when mblnNeedToSave is set.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using seltalor.MyClass;
using MySql.Data.MySqlClient;
using System.Windows.Input;
using System.Collections.ObjectModel;

namespace seltalor.Funds
{
    /// <summary>
    /// PaymentBill.xaml 的交互逻辑
    /// </summary>
    public partial class PaymentBill: UserControl
    {
        /// <summary>
        /// Static, so every instance of this control shares it. Holds the payment_id of the bill
        /// being edited or viewed; ReceiveData sets it, HandlePrint sets it after an add, and the
        /// update path of SavePaymentBill, SaveMoneyInOut and the post-save reload all key on it.
        /// </summary>
        public static string gstrID = null;//付款单ID
        /// <summary>
        /// Static and shared like gstrID; compared against Mode.OPType.ADD, MODIFY and VIEW, and -1
        /// until ReceiveData runs. LoadDetail, SavePaymentBill, SaveMoneyInOut, Save and
        /// HandlePrint all branch on it, so it must be set before any of them runs.
        /// </summary>
        public static int gintOPType = -1;//操作类型 1：添加 2:编辑 3:查看
        /// <summary>
        /// Rows shown in the grid. For rows read from money_io, SN holds the database row_id, which
        /// later keys updates and deletes; for rows added here, SN comes from mintSN and IsNewAdded
        /// is true.
        /// </summary>
        private ObservableCollection<SettlementAccountClass> mcolSA = new ObservableCollection<SettlementAccountClass>();
        /// <summary>
        /// Loaded rows that the user removed in MODIFY mode; SaveMoneyInOut deletes their money_io
        /// records by row_id. Cleared whenever details are reloaded and after a committed save.
        /// </summary>
        private ObservableCollection<SettlementAccountClass> mcolSARemove = new ObservableCollection<SettlementAccountClass>();
        /// <summary>
        /// Full supplier list; cboSupplier_KeyUp filters from it and rebinds it when the search
        /// text is empty.
        /// </summary>
        private ObservableCollection<SupplierClass> mcolSuppliers = new ObservableCollection<SupplierClass>();
        /// <summary>
        /// Last SN handed out. AddNewRow increments it before use, and LoadDetail sets it to the
        /// last loaded row_id, so after loading rows 40 and 41 the next added row gets SN 42.
        /// </summary>
        private int mintSN=0;//当前表格中的序号
        /// <summary>
        /// Read only by HandlePrint, where it decides whether printing saves the bill first.
        /// </summary>
        private bool mblnNeedToSave = false;
        
        /// <summary>
        /// The supplier list is loaded before InitCtrls binds the grid, settlement accounts are
        /// loaded for the account picker, and SupplierDebt(null) hides the debt fields until a
        /// supplier is chosen. An exception shows its message and leaves the later steps undone.
        /// </summary>
        public PaymentBill()
        {
            try
            {
                InitializeComponent();
                LoadSuppliers();
                InitCtrls();
                SettlementAccountClass.LoadSettlementAccountToApp();
                SupplierDebt(null);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Resets the row counter and rows, fills the payer box with employees, defaults the
        /// voucher date to today and binds the grid to mcolSA.
        /// </summary>
        private void InitCtrls()
        { 
            try
            {
                mintSN = 0;
                mcolSA.Clear();
                UserClass.cboLoadEmployers(cboPayer, true);
                dateVoucher.SelectedDate = DateTime.Now;
                // Setting ItemsSource to null first makes the grid drop and rebuild its binding
                // even when the same collection is assigned again.
                grd.ItemsSource = null;
                grd.ItemsSource = mcolSA;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// 加载供应商
        /// </summary>
        private void LoadSuppliers()
        {
            try
            {
                 
                 // Fills mcolSuppliers and cboSupplier together, then clears the refresh flag so
                 // uc_Loaded skips reloading until other code sets it again.
                 SysFunction.LoadSupplierToCol(mcolSuppliers, cboSupplier, true);
                 Var.NeedRefreshSupplier_PaymentBill = false;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// 更新合计数
        /// </summary>
        private void UpdateTotalAmount()
        {
            // Sums the AmountPaid text of every row, skipping null or empty ones, and rounds to
            // the configured decimal places. With rows "12.5" and "3.456" and two places, 15.956
            // is shown as 15.96; Math.Round on a decimal rounds midpoints to even, so 0.125 shows
            // as 0.12.
            int i;
            decimal decTotalAmount = 0;
            try
            {
                
                for (i = 0; i < mcolSA.Count; i++)
                {
                    if (mcolSA[i].AmountPaid != null && mcolSA[i].AmountPaid.Length > 0)
                    {
                        // Text that is not a number makes decimal.Parse throw; the catch shows the
                        // message and txtTotalAmount keeps its old value.
                        decTotalAmount += decimal.Parse(mcolSA[i].AmountPaid);
                    }
                }
                txtTotalAmount.Text = Math.Round(decTotalAmount, Var.gSysParas.AmountDecimalPlaces).ToString();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Reads the money_io rows of one voucher, limited to the current owner and voucher type 21
        /// and ordered by row_id, into mcolSA. With blnNeedCloseCnn true it calls
        /// MysqlClass.CloseCnn before and after; ReceiveData passes false so its header and detail
        /// loads run back to back without those calls.
        /// </summary>
        private void LoadDetail(string strVoucherID, bool blnNeedCloseCnn = true)
        {
            MySqlDataReader read = null;
            try
            {
                if (blnNeedCloseCnn)
                {
                    MysqlClass.CloseCnn();
                }
                mcolSA.Clear();
                MySqlCommand cmd = new MySqlCommand("select money_io.*,settlement_account.account_name "
                    + " from money_io "
                    + " left join settlement_account on settlement_account.account_id=money_io.settlement_account_id "
                    + " where voucher_id=@voucher_id and money_io.owner_id = @owner_id"
                    + " and voucher_type_id=@voucher_type_id order by row_id asc"
                     , MysqlClass.Connection);
                cmd.Parameters.AddWithValue("@voucher_id", strVoucherID);
                cmd.Parameters.AddWithValue("@owner_id", Var.gstrOwnerID);
                cmd.Parameters.AddWithValue("@voucher_type_id", 21.ToString());
                read = cmd.ExecuteReader();
                mintSN = 0;//当前表格中的序号
                mcolSA.Clear();
                mcolSARemove.Clear();
                while (read.Read())
                {
                    SettlementAccountClass sAccount = new SettlementAccountClass();
                    // row_id becomes SN, which SaveMoneyInOut uses as the key for updating or
                    // deleting this row.
                    sAccount.SN = read["row_id"].ToString();
                    sAccount.SettlementAccountID = read["settlement_account_id"].ToString();
                    sAccount.SettlementAccountName = read["account_name"].ToString();
                    // The paid column is parsed and rounded to the configured decimal places so it
                    // matches how the total is shown.
                    sAccount.AmountPaid = Math.Round(decimal.Parse(read["paid"].ToString()), Var.gSysParas.AmountDecimalPlaces).ToString();
                    // Rows are editable except in VIEW mode, which is why gintOPType has to be set
                    // before this load.
                    sAccount.IsEnabled = (gintOPType != Mode.OPType.VIEW);
                    
                    // Marks the row as already stored, so SaveMoneyInOut updates it instead of
                    // inserting it in MODIFY mode.
                    sAccount.IsNewAdded = false;
                    mcolSA.Add(sAccount);
                }
                if (mcolSA.Count > 0)
                {
                    // Rows come back in ascending row_id order, so the last one holds the largest
                    // row_id, and new rows continue numbering after it.
                    mintSN = Int32.Parse(mcolSA[mcolSA.Count - 1].SN);
                }
                else
                {
                    mintSN = 0;
                }
                UpdateTotalAmount();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (read != null)
                {
                    if (!read.IsClosed)
                    {
                        read.Close();
                    }
                    read = null;
                }
                if (blnNeedCloseCnn)
                {
                    MysqlClass.CloseCnn();
                }
            }
        }
        /// <summary>
        /// Reads the payment_bill header by payment_id into the voucher number, payer, date and
        /// description controls; when no row matches, those controls keep their previous values.
        /// </summary>
        private void LoadVoucherInfo(string strVoucherID,bool blnNeedCloseCnn = true)
        {
            string strSupplierID = null;         
            MySqlDataReader read = null;
            try
            {
                if (blnNeedCloseCnn)
                {
                    MysqlClass.CloseCnn();
                }
                 
                MySqlCommand cmd = new MySqlCommand("select * from payment_bill "
                    +" where payment_id=@payment_id",MysqlClass.Connection);
                cmd.Parameters.AddWithValue("@payment_id", strVoucherID);
                read = cmd.ExecuteReader();
                // If no row matches, strSupplierID stays null, so setting SelectedValue below
                // clears the supplier selection.
                if(read.Read())
                {
                    txtVoucherNo.Text = read["voucher_no"].ToString();
                    strSupplierID = read["supplier_id"].ToString();
                    cboPayer.SelectedValue = read["payer_id"].ToString();
                    dateVoucher.SelectedDate = Convert.ToDateTime(read["voucher_date"]);
                    txtDesc.Text = read["description"].ToString();                    
                }
                if (read != null)
                {
                    if (!read.IsClosed)
                    {
                        read.Close();
                    }
                    read = null;
                }
                // The supplier is selected only after the reader is closed; selecting it raises
                // cboSupplier_SelectionChanged, which looks up the supplier's debt through
                // PurchaseClass.GetTotalDue while this method is still running.
                cboSupplier.SelectedValue = strSupplierID;
            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (read != null)
                {
                    if (!read.IsClosed)
                    {
                        read.Close();
                    }
                    read = null;
                }
                if (blnNeedCloseCnn)
                {
                    MysqlClass.CloseCnn();
                }
            }
        }
        /// <summary>
        /// 只保存，不打印
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // Save reports its own errors and success, so its result is not needed here.
            Save();
        }
        /// <summary>
        /// Used after a successful add: restarts numbering, leaves one blank row so the grid is
        /// ready for the next bill, and clears the total and description. Supplier, payer and date
        /// are kept.
        /// </summary>
        private void ClearData()
        {
            try
            {
                mintSN = 0;
                mcolSA.Clear();
                AddNewRow();
                txtTotalAmount.Text ="";
                txtDesc.Text = "";
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }       

        private void cboSettlementAccount_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }
        /// <summary>
        /// 供应商选择更换后，获取供应商欠款金额
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cboSupplier_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            
            try
            {
                // SelectedValue is null when the selection is cleared, including when
                // cboSupplier_KeyUp resets the index to -1; returning early leaves the previous
                // debt display as it was.
                if ((sender as ComboBox).SelectedValue == null)
                {
                    return;
                }
                string strSupplierID = (sender as ComboBox).SelectedValue.ToString();
                SupplierDebt(strSupplierID);
                
                 
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Filters the supplier drop-down as the user types, matching names that contain the
        /// trimmed text as typed, lower-cased or upper-cased. Typing "abc" matches a name
        /// containing "abc" or "ABC" but not "Abc".
        /// </summary>
        private void cboSupplier_KeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                string strTextToSearch = cboSupplier.Text.Trim();
                if (strTextToSearch == null || strTextToSearch.Length<=0)
                {
                    // An empty search restores the full list, rebinding only when the box does not
                    // already show every supplier.
                    if (cboSupplier.Items.Count != mcolSuppliers.Count)
                    {
                        cboSupplier.ItemsSource = null;
                        cboSupplier.ItemsSource = mcolSuppliers;
                    }
                    return;
                }
                ObservableCollection<SupplierClass> colFilteData = new ObservableCollection<SupplierClass>();
                colFilteData.Clear();
                foreach (SupplierClass supClass in mcolSuppliers)
                {
                    if (supClass != null && supClass.supplier_name  != null)
                    {
                        if (supClass.supplier_name.Contains(strTextToSearch)
                            || supClass.supplier_name.Contains(strTextToSearch.ToLower())
                            || supClass.supplier_name.Contains(strTextToSearch.ToUpper()))
                        {
                            colFilteData.Add(supClass);
                        }
                    }
                }

                // Binding the filtered copy leaves mcolSuppliers intact for later searches.
                // Clearing the selection makes SelectionChanged fire with a null value, which that
                // handler ignores, and opening the drop-down shows the matches.
                cboSupplier.ItemsSource = null;
                cboSupplier.ItemsSource = colFilteData;
                cboSupplier.SelectedIndex = -1;
                cboSupplier.IsDropDownOpen = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }        
        }
        /// <summary>
        /// Shows the supplier's outstanding amount from PurchaseClass.GetTotalDue for a non-empty
        /// ID and hides both fields otherwise. Hidden keeps their layout space, so the form does
        /// not shift.
        /// </summary>
        private void SupplierDebt(string strSupplierID)
        {
            try
            {
                if (strSupplierID != null && strSupplierID.Length>0)
                {
                    txtDebtTitle.Visibility = Visibility.Visible;
                    txtDebt.Visibility = Visibility.Visible;
                    txtDebt.Text = PurchaseClass.GetTotalDue(strSupplierID);
                }
                else
                {

                    txtDebtTitle.Visibility = Visibility.Hidden;
                    txtDebt.Visibility = Visibility.Hidden;
                }
                
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void txtAmount_TextChanged(object sender, TextChangedEventArgs e)
        { 
            //当录入金额后，计算合计数
            try
            {
                // An emptied amount box skips the total here; txtAmount_LostFocus and Save
                // recompute it later.
                if ((sender as TextBox).Text.Trim().ToString().Length <= 0)
                {
                    return;
                }
                
                UpdateTotalAmount();

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Deletes the grid row whose SN matches the clicked image's Tag, after an OK/Cancel
        /// confirmation. At least one row must remain, so a bill with one row refuses with a
        /// message.
        /// </summary>
        private void imgRemove_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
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
                        {
                            break;
                        }
                        // Only rows that exist in the database and are removed while editing are
                        // queued for deletion; rows added in this session, and all rows in ADD
                        // mode, are simply dropped.
                        if (gintOPType == Mode.OPType.MODIFY && mcolSA[i].IsNewAdded == false)
                        {
                            mcolSARemove.Add(mcolSA[i]);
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
        /// Appends a blank row flagged IsNewAdded, so SaveMoneyInOut inserts it, with the next SN
        /// from mintSN.
        /// </summary>
        private void AddNewRow()
        {
            try
            {

                SettlementAccountClass sAccountClass = new SettlementAccountClass();
                mintSN++;
                sAccountClass.SN = mintSN.ToString();
                sAccountClass.IsNewAdded = true;
                sAccountClass.IsEnabled = true;
                mcolSA.Add(sAccountClass);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// 由外部调用，接收数据以进行处理
        /// </summary>
        /// <param name="intOPType"></param>
        /// <param name="strVoucherID"></param>
        public void ReceiveData(int intOPType, string strVoucherID = null)
        {
        
            // Entry point after construction. The static mode is set first because LoadDetail and
            // PermissionControl read it. ADD hides the voucher number, which is assigned only when
            // saving, and starts one blank row; MODIFY and VIEW remember the bill ID and load the
            // header and then the rows. Any other mode only updates the save button and
            // permissions.
            try
            {
                gintOPType = intOPType;
                // SysFunction.SetSaveButtonContent receives the mode together with the save
                // button.
                SysFunction.SetSaveButtonContent(btnSave, intOPType);
                if (gintOPType == Mode.OPType.ADD)
                {
                    txtVoucherNo.Visibility = Visibility.Hidden;
                    txtVoucherNoTitle.Visibility = Visibility.Hidden;
                    mintSN = 0;
                    AddNewRow();
                    
                }
                else if (gintOPType == Mode.OPType.MODIFY || gintOPType == Mode.OPType.VIEW)
                {
                    gstrID = strVoucherID;
                    txtVoucherNo.Visibility = Visibility.Visible; ;
                    txtVoucherNoTitle.Visibility = Visibility.Visible;
                    LoadVoucherInfo(strVoucherID,false);
                    LoadDetail(strVoucherID,false);
                }
                // Runs after every branch so the save button matches the mode just set.
                PermissionControl();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// 根据调用权限控制按扭
        /// </summary>
        private void PermissionControl()
        {
            try
            {
                // VIEW hides the save button; any other mode shows it.
                if (gintOPType == Mode.OPType.VIEW)//查看
                {
                    btnSave.Visibility = Visibility.Hidden;
                }
                else
                {
                    btnSave.Visibility = Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Writes the payment_bill header inside the caller's transaction and returns the affected
        /// row count, which Save needs to be above zero. An exception shows its message and returns
        /// 0, so Save rolls back.
        /// </summary>
        private int SavePaymentBill(MySqlTransaction transaction,
            string strSupplierID, string strPayerID,string strVoucherDate,string strAccountPeriod,
             string strDesc, string strVoucherNo
            )
        { 
            MySqlCommand cmd = null;
            int intAffected = 0;//返回影响的行数
            string strSQL = null;
            try
            {
                cmd = new MySqlCommand();
                cmd.Connection = MysqlClass.Connection;
                // Any mode other than ADD takes the update branch, which keys on gstrID and leaves
                // voucher_no unchanged.
                if (gintOPType == Mode.OPType.ADD)
                {
                    strSQL = "insert payment_bill(owner_id,supplier_id," +
                        "payer_id,voucher_no,voucher_date,description,total_amount,created_by,account_period)" +
                        "value(@owner_id,@supplier_id,@payer_id,@voucher_no,@voucher_date,@description,@total_amount," +
                        "@created_by,@account_period)";
                    cmd.Parameters.Add("@owner_id", MySqlDbType.Int32);
                    cmd.Parameters.Add("@supplier_id", MySqlDbType.Int32);
                   
                    cmd.Parameters.Add("@payer_id", MySqlDbType.Int32);
                    cmd.Parameters.Add("@voucher_no", MySqlDbType.VarChar);
                    cmd.Parameters.Add("@voucher_date", MySqlDbType.VarChar);
                    cmd.Parameters.Add("@description", MySqlDbType.VarChar);
                    cmd.Parameters.Add("@total_amount", MySqlDbType.Decimal);
                    cmd.Parameters.Add("@created_by", MySqlDbType.Int32);
                    cmd.Parameters.Add("@account_period", MySqlDbType.VarChar);
                    // Values are assigned by index, so their order must match the order of the Add
                    // calls above.
                    cmd.Parameters[0].Value = Var.gstrOwnerID;
                    cmd.Parameters[1].Value = strSupplierID;

                    cmd.Parameters[2].Value = strPayerID;
                    cmd.Parameters[3].Value = strVoucherNo;
                    cmd.Parameters[4].Value = strVoucherDate;
                    cmd.Parameters[5].Value = strDesc;
                    // The total comes from the text box; Save refreshes it with UpdateTotalAmount
                    // just before calling this.
                    cmd.Parameters[6].Value = txtTotalAmount.Text;
                    cmd.Parameters[7].Value = Var.gUser.UserID;
                    cmd.Parameters[8].Value = strAccountPeriod;

                }
                else
                {
                    strSQL = "update payment_bill set  supplier_id=@supplier_id," +
                        "payer_id=@payer_id,voucher_date=@voucher_date,description=@description," +
                        "total_amount=@total_amount,modified_by=@modified_by,modified_datetime=@modified_datetime," +
                        "account_period=@account_period "
                        + " where payment_id = @payment_id";
                    cmd.Parameters.Add("@supplier_id", MySqlDbType.Int32);

                    cmd.Parameters.Add("@payer_id", MySqlDbType.Int32);
                    cmd.Parameters.Add("@voucher_date", MySqlDbType.VarChar);
                    cmd.Parameters.Add("@description", MySqlDbType.VarChar);
                    cmd.Parameters.Add("@total_amount", MySqlDbType.Decimal);
                    cmd.Parameters.Add("@modified_by", MySqlDbType.Int32);
                    cmd.Parameters.Add("@modified_datetime", MySqlDbType.VarChar);
                    cmd.Parameters.Add("@account_period", MySqlDbType.VarChar);
                    cmd.Parameters.Add("@payment_id", MySqlDbType.Int32);
                    
                    cmd.Parameters[0].Value = strSupplierID;
                    cmd.Parameters[1].Value = strPayerID;
                    cmd.Parameters[2].Value = strVoucherDate;
                    cmd.Parameters[3].Value = strDesc;
                    cmd.Parameters[4].Value = txtTotalAmount.Text;
                    cmd.Parameters[5].Value = Var.gUser.UserID;
                    // Stamps the modifying user and the current time, formatted by
                    // PblFunction.FormatDateTime.
                    cmd.Parameters[6].Value = PblFunction.FormatDateTime(DateTime.Now);
                    cmd.Parameters[7].Value = strAccountPeriod;
                    cmd.Parameters[8].Value = gstrID;
                }
                cmd.CommandText = strSQL;
                cmd.Transaction = transaction;
                intAffected = cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return intAffected;
        }
        /// <summary>
        /// 保存资金进出
        /// </summary>
        /// <param name="transaction"></param>
        /// <param name="strSupplierID"></param>
        /// <param name="strVoucherNo"></param>
        /// <param name="strAccountPeriod"></param>
        private bool SaveMoneyInOut(MySqlTransaction transaction,string strSupplierID,
            string strVoucherNo, string strAccountPeriod
            )
        {
            // Writes one money_io row per grid row and returns true only after all of them
            // succeed; any false makes Save roll back. In ADD mode every row is inserted; in
            // MODIFY mode removed rows are deleted first, new rows are inserted and loaded rows
            // are updated by row_id.
            int i;
            string strSQL;
            string strVoucherID = null;
            bool blnSuccess = false;
            bool blnSaveHeadInfo = false;
            try
            {
                if (gintOPType == Mode.OPType.ADD)
                {
                    // In ADD mode the new header's payment_id is looked up by owner, supplier and
                    // the newly generated voucher number, since the insert in SavePaymentBill does
                    // not return it.
                    strSQL = "select payment_id from payment_bill where owner_id= "
                        + Var.gstrOwnerID + " and supplier_id="
                        + strSupplierID + " and voucher_no="+PblFunction.SngQuote(strVoucherNo);
                    
                    strVoucherID = MysqlClass.GetOneFieldValue(strSQL);
                    // Without a matching header the rows would have no voucher to point to, so
                    // this shows a message and fails the save.
                    if (strVoucherID.Length <= 0)
                    {
                        MessageBox.Show(PblFunction.ReadTextFromLanguage("30025"));
                        return false;
                    }                    
                }
                else if (gintOPType == Mode.OPType.MODIFY)
                {
                    strVoucherID = gstrID;
                    for (i = 0; i < mcolSARemove.Count; i++)
                    {
                        // Each queued row is deleted by its row_id, and a -1 from
                        // MysqlClass.ExecuteSQL fails the save.
                        strSQL = "delete from money_io where row_id=" + mcolSARemove[i].SN;
                        if (MysqlClass.ExecuteSQL(strSQL) == -1)
                        {
                            return false;
                        }
                    }
                }
                
                for (i = 0; i < mcolSA.Count; i++)
                {
                    MySqlCommand cmd = new MySqlCommand();
                    // blnSaveHeadInfo true means insert a new money_io row; in MODIFY it follows
                    // the row's IsNewAdded flag.
                    if (gintOPType == Mode.OPType.ADD)
                    {
                        blnSaveHeadInfo = true;
                    }
                    else if (gintOPType == Mode.OPType.MODIFY)
                    {
                        if (mcolSA[i].IsNewAdded)
                        {
                            blnSaveHeadInfo = true;
                        }
                        else
                        {
                            blnSaveHeadInfo = false;
                        }
                    }
                    if (blnSaveHeadInfo)
                    { 
                        //新添加
                        strSQL = "insert money_io(owner_id,customer_supplier_id,voucher_type_id,voucher_id," +
                            "voucher_date,amount,paid,due_added,settlement_account_id,created_by,brief)" +
                            "value(@owner_id,@customer_supplier_id,@voucher_type_id,@voucher_id," +
                            "@voucher_date,@amount,@paid,@due_added,@settlement_account_id,@created_by,@brief)";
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
                        cmd.Parameters[1].Value = strSupplierID;
                        // Voucher type 21 is the same value LoadDetail filters on, so these rows
                        // are found again when the bill is reloaded.
                        cmd.Parameters[2].Value = 21;
                        cmd.Parameters[3].Value = strVoucherID;
                        // The voucher_date column receives strAccountPeriod, which Save sets to
                        // the same formatted voucher date.
                        cmd.Parameters[4].Value = strAccountPeriod;
                        cmd.Parameters[5].Value = "0";
                        cmd.Parameters[6].Value = mcolSA[i].AmountPaid;
                        // amount is 0, paid is the row's amount and due_added is that amount with
                        // a minus prefix, so a row paying 150.00 stores paid 150.00 and due_added
                        // -150.00.
                        cmd.Parameters[7].Value = "-"+mcolSA[i].AmountPaid;
                        cmd.Parameters[8].Value = mcolSA[i].SettlementAccountID;
                        cmd.Parameters[9].Value = Var.gUser.UserID;
                        cmd.Parameters[10].Value = "供应商付款";
                        // An insert must affect at least one row; the update below fails only on
                        // -1, so an update that matches no row does not stop the save.
                        if (cmd.ExecuteNonQuery() <= 0)
                        {
                            blnSuccess = false;
                            return false;
                        }
                        continue;
                    }
                    else
                    {
                        //修改资金流入流出
                        strSQL = "update money_io set  customer_supplier_id=@customer_supplier_id,voucher_date=@voucher_date," +
                        "amount=@amount,paid=@paid,due_added=@due_added, settlement_account_id=@settlement_account_id,modified_by=@modified_by," +
                        "modified_datetime=@modified_datetime, brief=@brief where row_id = @row_id";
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
                        cmd.Parameters[0].Value = strSupplierID;
                        cmd.Parameters[1].Value = strAccountPeriod;
                        cmd.Parameters[2].Value = "0";
                        cmd.Parameters[3].Value = mcolSA[i].AmountPaid;
                        cmd.Parameters[4].Value = "-" + mcolSA[i].AmountPaid;
                        
                        cmd.Parameters[5].Value = mcolSA[i].SettlementAccountID;
                        cmd.Parameters[6].Value = Var.gUser.UserID;
                        cmd.Parameters[7].Value = PblFunction.FormatDateTime(DateTime.Now);
                        cmd.Parameters[8].Value = "供应商付款";
                        // SN holds the row_id read by LoadDetail, which identifies the record to
                        // update.
                        cmd.Parameters[9].Value = mcolSA[i].SN;
                        if (cmd.ExecuteNonQuery() == -1)
                        {
                            blnSuccess = false;
                            return false;
                        }
                    }                     
                }
                blnSuccess = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnSuccess;
        }
        /// <summary>
        /// 保存付款单
        /// </summary>
        /// <returns></returns>
        bool Save()
        {

            // Checks run in this order: the voucher quantity limit, a selected supplier, an
            // optional payer, a voucher date, and an account and amount on every row. Only then is
            // a transaction begun, the header and rows written, and the transaction committed or
            // rolled back in finally.
            int i;
            string strSupplierID, strPayerID,strVoucherNo,strVoucherDate,strAccountPeriod,strDesc;

            string strNewVoucherNo =""; ;//新的单号
            MySqlTransaction transaction = null;
            bool blnSuccess = false;
            bool blnAddToDB = false;
            try
            {
                
                // When SysFunction.IsOverRestrictedQtyOfVoucher reports the limit for payment_bill
                // as exceeded, the save stops before anything is written.
                if(SysFunction.IsOverRestrictedQtyOfVoucher("payment_bill",true))
                {
                    return false;                
                }

                if (cboSupplier.SelectedValue == null)
                {
                    MessageBox.Show(PblFunction.ReadTextFromLanguage("30039"));
                    return blnSuccess;
                }
                
                strSupplierID = cboSupplier.SelectedValue.ToString();
                if (cboPayer.SelectedValue == null || cboPayer.SelectedValue.ToString().Length <= 0)
                {
                    // With no payer chosen, -1 is stored as payer_id.
                    strPayerID = "-1";
                }
                else
                {
                    strPayerID = cboPayer.SelectedValue.ToString();
                }
                if (dateVoucher.SelectedDate == null)
                {
                    MessageBox.Show(PblFunction.ReadTextFromLanguage("30026"));
                    return blnSuccess;
                }
                else
                {
                     
                    strVoucherDate = PblFunction.FormatDate(dateVoucher.SelectedDate.Value);
                }
                // The accounting period is the same formatted date string as the voucher date.
                strAccountPeriod = strVoucherDate; //会计期间
                // With no rows this loop passes and only the header is written, since
                // SaveMoneyInOut then has nothing to loop over.
                for (i = 0; i < mcolSA.Count; i++)
                {
                    if (mcolSA[i].SettlementAccountID == null || mcolSA[i].SettlementAccountID.Length <= 0)
                    {
                        MessageBox.Show(PblFunction.ReadTextFromLanguage("30024"));
                        return blnSuccess;
                    }
                    if (mcolSA[i].AmountPaid == null || mcolSA[i].AmountPaid.Length <= 0)
                    {
                        MessageBox.Show(PblFunction.ReadTextFromLanguage("30029"));
                        return blnSuccess;
                    }
                    
                }
                
                strDesc = txtDesc.Text.Trim();
                // The wait cursor and disabled save button are restored in finally, whichever way
                // this method exits.
                Mouse.OverrideCursor = Cursors.Wait;

                btnSave.IsEnabled = false;
                MysqlClass.CloseCnn();
                transaction = MysqlClass.Connection.BeginTransaction();
                // Marks that a transaction exists, so finally only commits or rolls back after
                // BeginTransaction has succeeded.
                blnAddToDB = true;
                

                // Recomputes the total so the stored header total matches the rows even when an
                // emptied box skipped the recalculation in txtAmount_TextChanged.
                UpdateTotalAmount();
                 
                
                if (gintOPType == Mode.OPType.ADD)
                {
                    // A new voucher number is generated only when adding; when editing,
                    // strNewVoucherNo stays empty and the update leaves voucher_no untouched.
                    strNewVoucherNo = SysFunction.GetNewVoucherNo(21,true,false);
                }         
                  
                

                if (SavePaymentBill(transaction, strSupplierID, strPayerID, 
                    strVoucherDate, strAccountPeriod, strDesc, strNewVoucherNo) > 0)
                {
                    // The money rows are written only after the header affected a row, and only
                    // their result decides the commit.
                    blnSuccess = SaveMoneyInOut(transaction,strSupplierID,strNewVoucherNo,strAccountPeriod);
                }   
                else
                {
                    blnSuccess = false;
                }             
            }
            catch (Exception ex)
            {
                // An exception leaves blnSuccess false, so finally rolls back if the transaction
                // was begun.
                MessageBox.Show(ex.Message);
            }
            finally
            {
                Mouse.OverrideCursor = null;
                btnSave.IsEnabled = true;
                if (blnAddToDB)
                {
                    if (blnSuccess == true)
                    {
                        // After commit, ADD clears the grid for the next bill, while MODIFY
                        // empties the deletion queue and reloads the rows.
                        transaction.Commit();
                        if (gintOPType == Mode.OPType.ADD)
                        {
                            ClearData();
                        }
                        else if (gintOPType == Mode.OPType.MODIFY)
                        {
                            mcolSARemove.Clear();
                            // Reload so rows just inserted carry their row_id and are updated, not
                            // inserted, on the next save.
                            LoadDetail(gstrID);
                        }
                        // The supplier's debt is refreshed because this payment changes it.
                        if (cboSupplier.SelectedValue != null)
                        {
                            SupplierDebt(cboSupplier.SelectedValue.ToString());
                        }
                        
                        // Sets the flag so the payment bill query view knows its data has changed.
                        Var.NeedRefreshPaymentBillQuery = true;
                        MessageBox.Show((PblFunction.ReadTextFromLanguage("30014")));                        
                    }
                    else
                    {
                        transaction.Rollback();
                    }
                }
                // Closes the shared connection after commit or rollback.
                MysqlClass.CloseCnn();
            }
            
            return blnSuccess;
        }
        /// <summary>
        /// Recomputes the total when an amount box loses focus, including the emptied-box case that
        /// txtAmount_TextChanged skips.
        /// </summary>
        private void txtAmount_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                UpdateTotalAmount();

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// 打印之前必看先保存，则需获取保存后的付款单ID
        /// </summary>
        /// <returns></returns>
        private string GetLatestIDAfterAddNew()
        {
            // Returns the largest payment_id created by the current user for this owner, which
            // HandlePrint takes as the bill just added; strID stays null if the query throws.
            string strID = null;            
            try
            {
                
                strID = MysqlClass.GetOneFieldValue("select max(payment_id	) as max_id from payment_bill "
                    +" where owner_id=" + Var.gstrOwnerID + " and created_by=" + Var.gUser.UserID.ToString());
                
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return strID;
        }
        /// <summary>
        /// 处理打印
        /// </summary>
        /// <param name="blnIsPreview">是否是预览 true:预览 false:实际打印</param>
        private void HandlePrint(bool blnIsPreview)
        {
            // Decides which bill to print, checks the printer for real printing, then calls
            // ExcelHelper.PrintSaleOrder with the bill ID. If mblnNeedToSave is false in ADD mode
            // there is no stored bill to print, so it returns.
            bool goToPrinterSettings = false;
            try
            {

                Mouse.OverrideCursor = Cursors.Wait;
                btnPrint.IsEnabled = false;
                btnPreview.IsEnabled = true;

                if (mblnNeedToSave)
                {                    
                    if (gintOPType != Mode.OPType.VIEW)
                    {
                        // When a save is needed outside VIEW mode, a failed Save stops printing so
                        // an unsaved bill is not printed.
                        if (Save() == false)
                        {
                            return;
                        }

                    }
                }
                else
                {
                    if (gintOPType == Mode.OPType.ADD)
                    {
                        return;//新添加时无数据
                    }
                }
                if (gintOPType == Mode.OPType.ADD)
                {
                    // After an add the bill ID is not in gstrID yet, so it is fetched from the
                    // database.
                    gstrID = GetLatestIDAfterAddNew();
                    if (gstrID == null)
                    {
                        MessageBox.Show(PblFunction.ReadTextFromLanguage("30025"));
                        return;
                    }
                }
                if (!blnIsPreview)
                {
                    // Real printing needs an active printer in the local config; the empty default
                    // means none is configured.
                    string strPrinterName = Var.giniLocalConfig.ReadString("active_printer", "so", "");
                    if (strPrinterName.Length <= 0)
                    {
                        goToPrinterSettings = true;
                        MessageBox.Show(PblFunction.ReadTextFromLanguage("30030"));
                        return;
                    }
                    // A configured printer must also exist on this machine.
                    if (!PrinterClass.ExistedPrinterName(strPrinterName))
                    {
                        goToPrinterSettings = true;
                        MessageBox.Show(PblFunction.ReadTextFromLanguage("30031"));
                        return;
                    }
                }
                
                ExcelHelper.PrintSaleOrder(gstrID,blnIsPreview);
                
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return;
            }
            finally
            {
                // Runs on every return path, restoring both buttons and the normal cursor.
                btnPrint.IsEnabled = true;
                btnPreview.IsEnabled = true;
                Mouse.OverrideCursor = null;
                if (goToPrinterSettings)
                {
                    //跳转到打印设置菜单
                    btnPrint.Dispatcher.Invoke(new Action(delegate
                    {
                        btnPrinterSettings.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                    }));
                    

                }
            }
        }
        /// <summary>
        /// 预览打印
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnPreview_Click(object sender, RoutedEventArgs e)
        {
            HandlePrint(true);//true表示预览，而不是实际打印
        }
        /// <summary>
        /// 打印按钮事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            HandlePrint(false);//false表示实际打印而不是预览
        }
        /// <summary>
        /// 打印机设置
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnPrinterSettings_Click(object sender, RoutedEventArgs e)
        {

            
            // Shows the printer setup dialog modally, owned by the main window and given voucher
            // type 21 as elsewhere in this control.
            Settings.PrinterSetupWindow prtSetup = new Settings.PrinterSetupWindow();
            prtSetup.Owner = (MainWindow)Window.GetWindow(this);
            prtSetup.ReceiverData(21);
            prtSetup.ShowDialog();            
        }
        /// <summary>
        /// 查询或返回上一界面
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            // Asks the main window to open a tab with the MSG_OPEN_TAB_STOCKOUT_QUERY message ID
            // and -1.
            MainWindow mainWindow = (MainWindow)Window.GetWindow(this);
            mainWindow.OpenTab(sender, e, Mode.HandlerMsgID.MSG_OPEN_TAB_STOCKOUT_QUERY,-1);
        }
        private void txtAmount_KeyDown(object sender, KeyEventArgs e)
        {
            // Setting e.Handled to the helper's result blocks the key, keeping amount input
            // decimal with at most the configured number of decimal places.
            e.Handled = PblFunction.AllowTextBoxDecimal(sender, e,
                Var.gSysParas.AmountDecimalPlaces, true);
        }
        private void imgAdd_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Adds a blank row, numbered after the current highest SN.
            AddNewRow();
        }

        /// <summary>
        /// Loaded fires each time the control enters the visual tree, so the supplier list is
        /// reloaded only when another part of the program has set the refresh flag; LoadSuppliers
        /// clears it again.
        /// </summary>
        private void uc_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (Var.NeedRefreshSupplier_PaymentBill==true)
                {
                    LoadSuppliers();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
