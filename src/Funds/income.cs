/*
 * Edits one income voucher: a header row in the income table plus a grid of detail lines stored in
 * money_io under voucher type 25. The caller must call ReceiveData after construction to set the
 * mode. ADD starts with one blank line, while MODIFY and VIEW fill the header and grid through
 * LoadVoucherInfo and LoadDetail. The grid is bound to mcol, whose rows are keyed by SN, and
 * stored rows removed in MODIFY mode wait in mcolRemove until saving. Save checks the rows, then
 * writes the header with SaveIncome and the lines with SaveMoneyInOut inside one transaction,
 * committing only when both succeed. Printing can save first, then passes the voucher id to the
 * Excel print helper.
 */
using MySql.Data.MySqlClient;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace seltalor.Funds
{
    /// <summary>
    /// Income.xaml 的交互逻辑
    /// </summary>
    public partial class Income : UserControl
    {
        /// <summary>
        /// Highest SN handed out so far. AddNewRow increments it before use, and LoadDetail sets it
        /// to the last loaded row_id, so a voucher loaded with rows 40 and 41 gives its next new
        /// row the SN "42".
        /// </summary>
        private int mintSN;
        /// <summary>
        /// Static, so every Income instance shares it. It holds the income_id being edited or
        /// viewed, is set by ReceiveData for MODIFY and VIEW and by HandlePrint after an ADD save,
        /// and is the key for header updates, reloads and printing.
        /// </summary>
        public static string mstrVoucherID = null;
        /// <summary>
        /// Current mode as a Mode.OPType value, also static and shared across instances. Loading,
        /// saving and the remove handler all branch on it, so ReceiveData must set it before any of
        /// them run.
        /// </summary>
        public static int mintOPType = -1;
        /// <summary>
        /// Read only by HandlePrint, where it decides whether Save runs before printing.
        /// </summary>
        private bool mblnNeedToSave = false;

        /// <summary>
        /// Rows shown in the grid, each holding its values as strings. For rows read from the
        /// database, SN is the money_io row_id.
        /// </summary>
        private ObservableCollection<MyClass.IncomeClass> mcol = new ObservableCollection<MyClass.IncomeClass>();
        /// <summary>
        /// Stored rows removed from the grid in MODIFY mode. SaveMoneyInOut deletes them by row_id,
        /// and they are cleared after a successful save or a reload.
        /// </summary>
        private ObservableCollection<MyClass.IncomeClass> mcolRemove = new ObservableCollection<MyClass.IncomeClass>();

        /// <summary>
        /// Builds the control, resets the grid and reloads the lists it needs. Every step sits
        /// inside one try, so a failure is shown in a message box and not thrown to the caller.
        /// </summary>
        public Income()
        {
            try
            {
                InitializeComponent();
                MyClass.MysqlClass.CloseCnn();
                InitCtrls();
                // Settlement accounts and income categories are reloaded through their shared
                // loaders each time the control is built.
                MyClass.SettlementAccountClass.LoadSettlementAccountToApp();
                MyClass.IncomeClass.LoadIncomeCategoryToApp();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Resets the row counter and the rows, sets the voucher date to today and binds the grid
        /// to mcol.
        /// </summary>
        private void InitCtrls()
        {
            try
            {
                mintSN = 0;
                mcol.Clear();

                dateVoucher.SelectedDate = DateTime.Now;

                // Clearing ItemsSource first makes the grid rebind to mcol even if it already
                // pointed at that collection.
                grd.ItemsSource = null;
                grd.ItemsSource = mcol;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// 更新总金额
        /// </summary>
        private void UpdateTotalAmount()
        {
            int intRow;
            decimal decAmount = 0;

            try
            {
                // Sums every row whose Amount text is non-empty, so blank rows count as zero. Text
                // that decimal.Parse cannot read throws, and the catch shows the message and
                // leaves the total box unchanged.
                for (intRow = 0; intRow < mcol.Count; intRow++)
                {
                    if (mcol[intRow].Amount != null && mcol[intRow].Amount.Length > 0)
                    {
                        decAmount += decimal.Parse(mcol[intRow].Amount);
                    }
                }

                // Example with two amount decimal places: "12.5", "" and "3.456" sum to 15.956,
                // which is shown as 15.96.
                this.txtTotalAmount.Text = Math.Round(decAmount, MyClass.Var.gSysParas.AmountDecimalPlaces).ToString();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// 加载明细资料
        /// </summary>
        private void LoadDetail(string strVoucherID, bool blnNeedCloseCnn = true)
        {
            MySqlDataReader myData = null;

            try
            {
                // When blnNeedCloseCnn is true, the shared connection is closed before the query
                // and again in finally. ReceiveData passes false so the header and detail loads
                // run back to back without those calls.
                if (blnNeedCloseCnn == true)
                {
                    MyClass.MysqlClass.CloseCnn();
                }

                mcol.Clear();


                // Left joins keep a line even when its account or category row is missing, and its
                // name is then empty. Only lines of this owner and voucher type 25 are read,
                // ordered by row_id. The category name comes from expense_category.
                MySqlCommand cmd = new MySqlCommand("select money_io.*,settlement_account.account_name,expense_category.category_name " +
                    " from money_io " +
                    " left join settlement_account on settlement_account.account_id=money_io.settlement_account_id " +
                    " left join expense_category on expense_category.category_id=money_io.income_expense_category_id " +
                    " where money_io.voucher_id=@voucher_id" +
                    " and money_io.owner_id = @owner_id" +
                    " and money_io.voucher_type_id=" + 25.ToString() +
                    " order by money_io.row_id asc", MyClass.MysqlClass.Connection);
                cmd.Parameters.AddWithValue("@voucher_id", strVoucherID);
                cmd.Parameters.AddWithValue("@owner_id", MyClass.Var.gstrOwnerID);
                myData = cmd.ExecuteReader();

                // Pending removals are dropped as well, because the grid is rebuilt from the
                // stored rows.
                mintSN = 0;
                mcol.Clear();
                mcolRemove.Clear();
                while (myData.Read())
                {
                    MyClass.IncomeClass mcs = new MyClass.IncomeClass();

                    // SN takes the stored row_id, which SaveMoneyInOut later uses as the key for
                    // updates and deletes.
                    mcs.SN = myData["row_id"].ToString();

                    mcs.CategoryID = myData["income_expense_category_id"].ToString();
                    mcs.CategoryName = myData["category_name"].ToString();

                    mcs.SettlementAccountID = myData["settlement_account_id"].ToString();
                    mcs.SettlementAccountName = myData["account_name"].ToString();
                    // The grid amount comes from the paid column. SaveMoneyInOut writes the line
                    // amount into paid and 0 into amount.
                    mcs.Amount = Math.Round(decimal.Parse(myData["paid"].ToString()), MyClass.Var.gSysParas.AmountDecimalPlaces).ToString();
                    mcs.Remark = myData["remark"].ToString();
                    // Rows are read-only in VIEW mode. IsNewAdded false makes the next save update
                    // these rows rather than insert them.
                    mcs.IsEnabled = !(Funds.Income.mintOPType == Mode.OPType.VIEW);
                    mcs.IsNewAdded = false;

                    mcol.Add(mcs);
                }

                // Rows are ordered by row_id ascending, so the last SN is the highest and
                // AddNewRow numbers new rows above every stored id. With no rows, numbering
                // restarts at 0.
                if (mcol.Count > 0)
                {
                    mintSN = int.Parse(mcol[mcol.Count - 1].SN);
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
                // Closes the reader even when reading failed, because the shared connection can
                // carry only one open reader for the next command.
                if (myData != null)
                {
                    if (!myData.IsClosed)
                    {
                        myData.Close();
                    }
                    myData = null;
                }
                if (blnNeedCloseCnn == true)
                {
                    MyClass.MysqlClass.CloseCnn();
                }
            }
        }
        /// <summary>
        /// 加载主表资料
        /// </summary>
        private void LoadVoucherInfo(string strVoucherID, bool blnNeedCloseCnn = true)
        {
            MySqlDataReader mySqlData = null;

            try
            {
                if (blnNeedCloseCnn == true)
                {
                    MyClass.MysqlClass.CloseCnn();
                }

                // Reads the header by income_id and uses only the first row. If no row matches,
                // the voucher number, date and description keep their current values.
                MySqlCommand cmd = new MySqlCommand("select * from income " +
                    " where income_id=@income_id", MyClass.MysqlClass.Connection);
                cmd.Parameters.AddWithValue("@income_id", strVoucherID);
                mySqlData = cmd.ExecuteReader();
                if (mySqlData.Read())
                {
                    txtVoucherNo.Text = mySqlData["voucher_no"].ToString();
                    dateVoucher.SelectedDate = Convert.ToDateTime(mySqlData["voucher_date"]);
                    txtDesc.Text = mySqlData["description"].ToString();
                }

                // The reader is closed here on the normal path. The same check in finally covers a
                // failure between opening the reader and this point.
                if (mySqlData != null)
                {
                    if (!mySqlData.IsClosed)
                    {
                        mySqlData.Close();
                    }
                    mySqlData = null;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (mySqlData != null)
                {
                    if (!mySqlData.IsClosed)
                    {
                        mySqlData.Close();
                    }
                    mySqlData = null;
                }
                if (blnNeedCloseCnn == true)
                {
                    MyClass.MysqlClass.CloseCnn();
                }
            }
        }

        /// <summary>
        /// Save's result is ignored here; Save shows its own messages for every outcome.
        /// </summary>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            Save();
        }

        /// <summary>
        /// 清除资料
        /// </summary>
        private void ClearData()
        {
            try
            {
                // Resets to a single blank row numbered 1, because AddNewRow increments the
                // counter from 0. The voucher date and mcolRemove are left as they are.
                mintSN = 0;
                mcol.Clear();
                AddNewRow();

                this.txtTotalAmount.Text = "";
                this.txtDesc.Text = "";
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void cboSettlementAccount_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        private void txtAmount_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // An emptied amount box returns without recalculating. The total keeps the earlier
                // sum until txtAmount_LostFocus runs UpdateTotalAmount again.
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

        private void imgRemove_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // At least one line must remain. With one row or fewer, a localized message is
                // shown and nothing is removed.
                if (mcol.Count <= 1)
                {
                    MessageBox.Show(MyClass.PblFunction.ReadTextFromLanguage("30027"));
                    return;
                }

                // The remove image's Tag carries its row's SN, and that SN identifies the row to
                // drop.
                string strSN = (sender as Image).Tag.ToString();
                for (int intRow = 0; intRow < mcol.Count; intRow++)
                {
                    if (mcol[intRow].SN.Equals(strSN))
                    {
                        // The loop stops at the first row with a matching SN, whether or not the
                        // user confirms.
                        if (MessageBox.Show(MyClass.PblFunction.ReadTextFromLanguage("30028"), "", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                        {
                            // Only stored rows in MODIFY mode need a database delete. Rows added
                            // in this session were never written, so they are just dropped.
                            if (mintOPType == Mode.OPType.MODIFY && mcol[intRow].IsNewAdded == false)
                            {
                                mcolRemove.Add(mcol[intRow]);
                            }

                            mcol.RemoveAt(intRow);
                            UpdateTotalAmount();
                        }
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
        /// 新增一行
        /// </summary>
        private void AddNewRow()
        {
            try
            {
                MyClass.IncomeClass mcs = new MyClass.IncomeClass();
                // Increments before assigning, so after a reset to 0 the first new row gets SN
                // "1". IsNewAdded true makes SaveMoneyInOut insert the row.
                mintSN++;
                mcs.SN = mintSN.ToString();
                mcs.IsNewAdded = true;
                mcs.IsEnabled = true;

                mcol.Add(mcs);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Entry point the caller uses to set the mode, and in MODIFY or VIEW the voucher to load.
        /// It must run before the user can save, print or remove rows.
        /// </summary>
        public void ReceiveData(int intOPType, string strVoucherID = null)
        {
            try
            {
                // The mode is stored first because every load, save and remove path reads
                // mintOPType.
                mintOPType = intOPType;
                MyClass.SysFunction.SetSaveButtonContent(btnSave, intOPType);

                //新增
                if (mintOPType == Mode.OPType.ADD)
                {
                    // The voucher number stays hidden in ADD mode; Save gets a new one from
                    // GetNewVoucherNo when the voucher is first written.
                    txtVoucherNo.Visibility = Visibility.Hidden;
                    txtVoucherNoTitle.Visibility = Visibility.Hidden;

                    mintSN = 0;
                    AddNewRow();
                }
                //修改、查看
                else if (mintOPType == Mode.OPType.MODIFY || mintOPType == Mode.OPType.VIEW)
                {
                    mstrVoucherID = strVoucherID;
                    txtVoucherNo.Visibility = Visibility.Visible;
                    txtVoucherNoTitle.Visibility = Visibility.Visible;

                    // The header loads before the details, and both pass false so neither closes
                    // the shared connection between them.
                    LoadVoucherInfo(strVoucherID, false);
                    LoadDetail(strVoucherID, false);
                }

                // Runs after loading so the save button matches the mode that was just set.
                PermissionControl();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// The mode controls only the save button here: hidden in VIEW, shown in every other mode.
        /// </summary>
        private void PermissionControl()
        {
            try
            {
                //查看
                if (mintOPType == Mode.OPType.VIEW)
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
        /// 保存income主表
        /// </summary>
        private int SaveIncome(MySqlTransaction transaction, string strVoucherDate, string strDesc, string strVoucherNo)
        {
            MySqlCommand cmd;
            // Returns the number of rows ExecuteNonQuery affected. It stays 0 if any step throws,
            // and Save treats anything not above 0 as failure.
            int intReadCnt = 0;
            string strSQL = null;

            try
            {
                cmd = new MySqlCommand();
                cmd.Connection = MyClass.MysqlClass.Connection;
                //新增
                if (mintOPType == Mode.OPType.ADD)
                {
                    strSQL = "insert income(owner_id,voucher_no,voucher_date,description,total_amount,created_by)" +
                    "value(@owner_id,@voucher_no,@voucher_date,@description,@total_amount,@created_by)";
                    // Parameters are filled by index, so the Value lines must follow the same
                    // order as the Add calls.
                    cmd.Parameters.Add("@owner_id", MySqlDbType.Int32);
                    cmd.Parameters.Add("@voucher_no", MySqlDbType.VarChar);
                    cmd.Parameters.Add("@voucher_date", MySqlDbType.VarChar);
                    cmd.Parameters.Add("@description", MySqlDbType.VarChar);
                    cmd.Parameters.Add("@total_amount", MySqlDbType.Decimal);
                    cmd.Parameters.Add("@created_by", MySqlDbType.Int32);

                    cmd.Parameters[0].Value = MyClass.Var.gstrOwnerID;
                    cmd.Parameters[1].Value = strVoucherNo;
                    cmd.Parameters[2].Value = strVoucherDate;
                    cmd.Parameters[3].Value = strDesc;
                    // The total comes from the text box, which Save refreshes with
                    // UpdateTotalAmount just before calling this method.
                    cmd.Parameters[4].Value = txtTotalAmount.Text;
                    cmd.Parameters[5].Value = MyClass.Var.gUser.UserID;
                }
                //修改
                else
                {
                    // The update uses mstrVoucherID as its key and leaves owner_id, voucher_no and
                    // created_by unchanged. It sets modified_by and modified_datetime instead.
                    strSQL = "update income set  voucher_date=@voucher_date,description=@description,total_amount=@total_amount, modified_by=@modified_by,modified_datetime=@modified_datetime where income_id = @income_id";
                    cmd.Parameters.Add("@voucher_date", MySqlDbType.VarChar);
                    cmd.Parameters.Add("@description", MySqlDbType.VarChar);
                    cmd.Parameters.Add("@total_amount", MySqlDbType.Decimal);
                    cmd.Parameters.Add("@modified_by", MySqlDbType.Int32);
                    cmd.Parameters.Add("@modified_datetime", MySqlDbType.VarChar);
                    cmd.Parameters.Add("@income_id", MySqlDbType.Int32);


                    cmd.Parameters[0].Value = strVoucherDate;
                    cmd.Parameters[1].Value = strDesc;
                    cmd.Parameters[2].Value = txtTotalAmount.Text;
                    cmd.Parameters[3].Value = MyClass.Var.gUser.UserID;
                    cmd.Parameters[4].Value = MyClass.PblFunction.FormatDateTime(DateTime.Now);
                    cmd.Parameters[5].Value = mstrVoucherID;
                }

                cmd.CommandText = strSQL;
                // The command joins the caller's transaction, so Save can roll this write back if
                // the detail lines fail.
                cmd.Transaction = transaction;
                intReadCnt = cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return intReadCnt;
        }

        /// <summary>
        /// 保存money_io 表
        /// </summary>
        private bool SaveMoneyInOut(MySqlTransaction transaction, string strVoucherNo, string strVoucherDate)
        {
            int intRow;
            string strSQL;
            string strVoucherID = null;
            bool blnSuccess = false;
            bool insert = false;

            try
            {
                //新增
                if (mintOPType == Mode.OPType.ADD)
                {
                    // In ADD mode the header id was not read back after the insert, so it is
                    // looked up by owner and the generated voucher number. An empty result shows a
                    // message and fails the save.
                    strSQL = "select income_id from income where owner_id= " + MyClass.Var.gstrOwnerID +
                        " and voucher_no=" + MyClass.PblFunction.SngQuote(strVoucherNo);
                    strVoucherID = MyClass.MysqlClass.GetOneFieldValue(strSQL);
                    if (strVoucherID.Length <= 0)
                    {
                        MessageBox.Show(MyClass.PblFunction.ReadTextFromLanguage("30025"));
                        return false;
                    }
                }
                else if (mintOPType == Mode.OPType.MODIFY)
                {
                    // In MODIFY mode the queued removals are deleted first, by row_id. If
                    // ExecuteSQL returns -1, the method stops and returns false.
                    strVoucherID = mstrVoucherID;
                    //刪除修改時要被刪除的row
                    for (intRow = 0; intRow < mcolRemove.Count; intRow++)
                    {
                        strSQL = "delete from money_io where row_id=" + mcolRemove[intRow].SN;
                        if (MyClass.MysqlClass.ExecuteSQL(strSQL) == -1)
                        {
                            return false;
                        }
                    }
                }

                //插入明细中需录入的资料
                for (intRow = 0; intRow < mcol.Count; intRow++)
                {
                    MySqlCommand mySqlCommand = new MySqlCommand();
                    //新增时有数据的情况下才录入
                    if (mintOPType == Mode.OPType.ADD)
                    {
                        insert = true;
                    }
                    else if (mintOPType == Mode.OPType.MODIFY)
                    {
                        insert = mcol[intRow].IsNewAdded ? true : false;
                    }

                    if (insert)
                    {
                        strSQL = "insert money_io(owner_id,income_expense_category_id,voucher_type_id,voucher_id,voucher_date,amount,paid,due_added,settlement_account_id,created_by,brief,remark,customer_supplier_id)" +
                            "value(@owner_id,@income_expense_category_id,@voucher_type_id,@voucher_id,@voucher_date,@amount,@paid,@due_added,@settlement_account_id,@created_by,@brief,@remark,@customer_supplier_id)";

                        mySqlCommand.CommandText = strSQL;
                        mySqlCommand.Connection = MyClass.MysqlClass.Connection;
                        mySqlCommand.Transaction = transaction;

                        // Parameters are again matched by index, so the Value lines below must
                        // keep the order of these Add calls.
                        mySqlCommand.Parameters.Add("@owner_id", MySqlDbType.Int32);
                        mySqlCommand.Parameters.Add("@income_expense_category_id", MySqlDbType.Int32);
                        mySqlCommand.Parameters.Add("@voucher_type_id", MySqlDbType.Int32);
                        mySqlCommand.Parameters.Add("@voucher_id", MySqlDbType.Int32);
                        mySqlCommand.Parameters.Add("@voucher_date", MySqlDbType.VarChar);
                        mySqlCommand.Parameters.Add("@amount", MySqlDbType.Decimal);
                        mySqlCommand.Parameters.Add("@paid", MySqlDbType.Decimal);
                        mySqlCommand.Parameters.Add("@due_added", MySqlDbType.Decimal);
                        mySqlCommand.Parameters.Add("@settlement_account_id", MySqlDbType.Int32);
                        mySqlCommand.Parameters.Add("@created_by", MySqlDbType.Int32);
                        mySqlCommand.Parameters.Add("@brief", MySqlDbType.VarChar);
                        mySqlCommand.Parameters.Add("@remark", MySqlDbType.VarChar);
                        mySqlCommand.Parameters.Add("@customer_supplier_id", MySqlDbType.Int32);


                        mySqlCommand.Parameters[0].Value = MyClass.Var.gstrOwnerID;
                        mySqlCommand.Parameters[1].Value = mcol[intRow].CategoryID;
                        // Voucher type 25 matches the filter in LoadDetail and the value passed to
                        // GetNewVoucherNo, so lines written here load back under the same voucher.
                        mySqlCommand.Parameters[2].Value = 25;
                        mySqlCommand.Parameters[3].Value = strVoucherID;
                        mySqlCommand.Parameters[4].Value = strVoucherDate;
                        // amount is always written as 0, while paid and due_added both take the
                        // line amount. LoadDetail reads the amount back from paid.
                        mySqlCommand.Parameters[5].Value = "0";
                        mySqlCommand.Parameters[6].Value = mcol[intRow].Amount;
                        mySqlCommand.Parameters[7].Value = mcol[intRow].Amount;
                        mySqlCommand.Parameters[8].Value = mcol[intRow].SettlementAccountID;
                        mySqlCommand.Parameters[9].Value = MyClass.Var.gUser.UserID;
                        // brief always gets the same fixed text, and customer_supplier_id is
                        // always -1 for these lines.
                        mySqlCommand.Parameters[10].Value = "其他收入";
                        mySqlCommand.Parameters[11].Value = mcol[intRow].Remark;
                        mySqlCommand.Parameters[12].Value = -1;

                        // An insert that affects no rows returns false, and Save then rolls back
                        // the header write too.
                        if (mySqlCommand.ExecuteNonQuery() <= 0)
                        {
                            blnSuccess = false;
                            return false;
                        }
                    }
                    else//修改
                    {
                        strSQL = "update money_io set  income_expense_category_id=@income_expense_category_id,voucher_date=@voucher_date,amount=@amount,paid=@paid,due_added=@due_added, settlement_account_id=@settlement_account_id,modified_by=@modified_by,modified_datetime=@modified_datetime,remark=@remark  where row_id = @row_id";

                        mySqlCommand.CommandText = strSQL;
                        mySqlCommand.Connection = MyClass.MysqlClass.Connection;
                        mySqlCommand.Transaction = transaction;

                        mySqlCommand.Parameters.Add("@income_expense_category_id", MySqlDbType.Int32);
                        mySqlCommand.Parameters.Add("@voucher_date", MySqlDbType.VarChar);
                        mySqlCommand.Parameters.Add("@amount", MySqlDbType.Decimal);
                        mySqlCommand.Parameters.Add("@paid", MySqlDbType.Decimal);
                        mySqlCommand.Parameters.Add("@due_added", MySqlDbType.Decimal);
                        mySqlCommand.Parameters.Add("@settlement_account_id", MySqlDbType.Int32);
                        mySqlCommand.Parameters.Add("@modified_by", MySqlDbType.Int32);
                        mySqlCommand.Parameters.Add("@modified_datetime", MySqlDbType.VarChar);
                        mySqlCommand.Parameters.Add("@remark", MySqlDbType.VarChar);
                        mySqlCommand.Parameters.Add("@row_id", MySqlDbType.Int32);

                        mySqlCommand.Parameters[0].Value = mcol[intRow].CategoryID;
                        mySqlCommand.Parameters[1].Value = strVoucherDate;
                        mySqlCommand.Parameters[2].Value = "0";
                        mySqlCommand.Parameters[3].Value = mcol[intRow].Amount;
                        mySqlCommand.Parameters[4].Value = mcol[intRow].Amount;
                        mySqlCommand.Parameters[5].Value = mcol[intRow].SettlementAccountID;
                        mySqlCommand.Parameters[6].Value = MyClass.Var.gUser.UserID;
                        mySqlCommand.Parameters[7].Value = MyClass.PblFunction.FormatDateTime(DateTime.Now);
                        mySqlCommand.Parameters[8].Value = mcol[intRow].Remark;
                        // SN holds the stored row_id here, because only rows loaded by LoadDetail
                        // take this branch.
                        mySqlCommand.Parameters[9].Value = mcol[intRow].SN;

                        // An update fails only when ExecuteNonQuery returns -1, so an update that
                        // matches no row still lets the save go on.
                        if (mySqlCommand.ExecuteNonQuery() == -1)
                        {
                            blnSuccess = false;
                            return blnSuccess;
                        }
                    }
                }

                // Reached only when every delete, insert and update passed. An exception skips
                // this line, so blnSuccess stays false after its message is shown.
                blnSuccess = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return blnSuccess;
        }


        private bool Save()
        {
            int intRow;
            string strVoucherDate;
            string strDesc;
            string strVoucherNo = "";
            MySqlTransaction transaction = null;
            bool blnSuccess = false;
            bool transStarted = false;

            // Each check below returns false before any write. The finally block still runs, but
            // transStarted is false, so no transaction is touched.
            try
            {
                //检测是否超出今日开单限制，true=超出
                if (MyClass.SysFunction.IsOverRestrictedQtyOfVoucher("income", true))
                {
                    return false;
                }

                // A voucher date is required. It is formatted once here and reused for the header
                // and every line.
                if (!this.dateVoucher.SelectedDate.HasValue)
                {
                    MessageBox.Show(MyClass.PblFunction.ReadTextFromLanguage("30026"));
                    return blnSuccess;
                }
                strVoucherDate = MyClass.PblFunction.FormatDate(this.dateVoucher.SelectedDate.Value);

                // Every row needs a settlement account and an amount. The category is not checked
                // here.
                for (intRow = 0; intRow < mcol.Count; intRow++)
                {
                    if (mcol[intRow].SettlementAccountID == null || mcol[intRow].SettlementAccountID.Length <= 0)
                    {
                        MessageBox.Show(MyClass.PblFunction.ReadTextFromLanguage("30024"));
                        return blnSuccess;
                    }

                    if (mcol[intRow].Amount == null || mcol[intRow].Amount.Length <= 0)
                    {
                        MessageBox.Show(MyClass.PblFunction.ReadTextFromLanguage("30033"));
                        return blnSuccess;
                    }
                }

                strDesc = this.txtDesc.Text.Trim();


                // The wait cursor and the disabled save button cover the whole write; finally
                // restores both on every path.
                Mouse.OverrideCursor = Cursors.Wait;
                this.btnSave.IsEnabled = false;
                MyClass.MysqlClass.CloseCnn();


                // The transaction is begun on the shared connection, and SaveIncome and
                // SaveMoneyInOut attach their commands to it.
                transaction = MyClass.MysqlClass.Connection.BeginTransaction();
                transStarted = true;

                // Recomputes the total so the header's total_amount matches the rows being
                // written.
                UpdateTotalAmount();

                if (mintOPType == Mode.OPType.ADD)
                {
                    // Only new vouchers get a number. In MODIFY mode the empty strVoucherNo is
                    // passed on, but the update in SaveIncome does not use it.
                    strVoucherNo = MyClass.SysFunction.GetNewVoucherNo(25, true, false);
                }

                // Detail lines are written only after the header insert or update affected at
                // least one row.
                if (SaveIncome(transaction, strVoucherDate, strDesc, strVoucherNo) > 0)
                {
                    blnSuccess = SaveMoneyInOut(transaction, strVoucherNo, strVoucherDate);
                }
                else
                {
                    blnSuccess = false;
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                Mouse.OverrideCursor = null;
                this.btnSave.IsEnabled = true;

                // An exception after BeginTransaction leaves blnSuccess false, so that path also
                // reaches Rollback here.
                if (transStarted)
                {
                    if (blnSuccess)
                    {
                        transaction.Commit();

                        if (mintOPType == Mode.OPType.ADD)
                        {
                            // After an ADD, the form resets to one blank line for the next
                            // voucher.
                            ClearData();
                        }
                        else if (mintOPType == Mode.OPType.MODIFY)
                        {
                            mcolRemove.Clear();
                            // Reload so rows just inserted carry their row_id and are updated, not
                            // inserted, on the next save.
                            LoadDetail(mstrVoucherID);
                        }
                        // Runs only after a commit in either mode: it sets the shared
                        // NeedRefreshOtherIncomeQuery flag, then shows the success message.
                        MyClass.Var.NeedRefreshOtherIncomeQuery = true;
                        MessageBox.Show(MyClass.PblFunction.ReadTextFromLanguage("30014"));
                    }
                    else
                    {
                        transaction.Rollback();
                    }
                }

                // The shared connection is closed on every path, including the early returns from
                // validation.
                MyClass.MysqlClass.CloseCnn();
            }

            return blnSuccess;
        }

        /// <summary>
        /// Recalculates the total whenever an amount box loses focus, which also covers boxes the
        /// TextChanged handler skipped because they were empty.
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

        private string GetLatestIDAfterAddNew()
        {
            string strVoucherID = null;
            string strSQL;

            try
            {
                // Takes the highest income_id created by the current user for this owner as the
                // voucher just saved. Returns null if the query throws.
                strSQL = "select max(income_id) as max_id from income " +
                    " where owner_id=" + MyClass.Var.gstrOwnerID +
                    " and created_by=" + MyClass.Var.gUser.UserID.ToString();
                strVoucherID = MyClass.MysqlClass.GetOneFieldValue(strSQL);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return strVoucherID;
        }

        /// <summary>
        /// 处理打印
        /// </summary>
        /// <param name="blnIsPreview">是否为预览模式</param>
        private void HandlePrint(bool blnIsPreview)
        {
            // When set, finally opens the printer settings dialog after the print buttons are
            // re-enabled.
            bool needShowVoucher = false;

            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                this.btnPrint.IsEnabled = false;
                this.btnPreview.IsEnabled = true;

                // With mblnNeedToSave set, a failed Save stops printing, and VIEW mode never saves
                // here. Without it, ADD mode returns without printing.
                if (mblnNeedToSave == true)
                {
                    //如果保存失败，则不进行打印操作
                    if (mintOPType != Mode.OPType.VIEW && Save() == false)
                    {
                        return;
                    }
                }
                else
                {
                    //如果是单据新增,且不需要保存，则直接退出
                    if (mintOPType == Mode.OPType.ADD)
                    {
                        return;
                    }
                }

                //单据新增完成，刷新页面，然后打印
                if (mintOPType == Mode.OPType.ADD)
                {
                    // In ADD mode Save clears the form and does not record the new id, so it is
                    // looked up here before printing.
                    mstrVoucherID = GetLatestIDAfterAddNew();
                    if (mstrVoucherID == null)
                    {
                        MessageBox.Show(MyClass.PblFunction.ReadTextFromLanguage("30025"));
                        return;
                    }
                }

                // A real print needs a printer named in the active_printer/so setting that still
                // exists. If either check fails, needShowVoucher opens printer settings. Preview
                // skips both checks.
                if (blnIsPreview == false)
                {
                    string strSONormalPrinter = MyClass.Var.giniLocalConfig.ReadString("active_printer", "so", "");

                    if (strSONormalPrinter.Length <= 0)
                    {
                        needShowVoucher = true;
                        MessageBox.Show(MyClass.PblFunction.ReadTextFromLanguage("30030"));
                        return;
                    }

                    if (!MyClass.PrinterClass.ExistedPrinterName(strSONormalPrinter))
                    {
                        needShowVoucher = true;
                        MessageBox.Show(MyClass.PblFunction.ReadTextFromLanguage("30031"));
                        return;
                    }
                }


                // Preview and print use the same helper, and blnIsPreview selects between them.
                MyClass.ExcelHelper.PrintSaleOrder(mstrVoucherID, blnIsPreview);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                this.btnPrint.IsEnabled = true;
                this.btnPreview.IsEnabled = true;
                Mouse.OverrideCursor = null;

                if (needShowVoucher)
                {
                    // Raising the Click event runs btnPrinterSettings_Click, which shows the setup
                    // dialog modally on the UI thread.
                    this.btnPrint.Dispatcher.Invoke((Action)delegate
                    {
                        this.btnPrinterSettings.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                    });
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

        private void btnPrinterSettings_Click(object sender, RoutedEventArgs e)
        {
            // Opens printer setup as a modal dialog owned by the main window.
            Settings.PrinterSetupWindow psw = new Settings.PrinterSetupWindow();
            psw.Owner = (MainWindow)Window.GetWindow(this);
            psw.ReceiverData(2);
            psw.ShowDialog();
        }

        /// <summary>
        /// Asks the main window to open the income query tab.
        /// </summary>
        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            ((MainWindow)Window.GetWindow(this)).OpenTab(sender, e, Mode.HandlerMsgID.MSG_OPEN_TAB_INCOME_QUERY);
        }

        private void txtAmount_KeyDown(object sender, KeyEventArgs e)
        {
            // Handled is set to the helper's result, so the keystroke is dropped whenever the
            // helper returns true. The helper is given the configured number of amount decimal
            // places.
            e.Handled = MyClass.PblFunction.AllowTextBoxDecimal(sender, e, MyClass.Var.gSysParas.AmountDecimalPlaces, true);
        }

        private void imgAdd_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Adds a blank line with the next SN.
            AddNewRow();
        }

        //收入類別資料設置
        private void imgCategorySettings_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            BaseDataFolder.IncomeCategoryWindow frmExpenseCategory = new BaseDataFolder.IncomeCategoryWindow();
            frmExpenseCategory.Owner = Window.GetWindow(this);
            frmExpenseCategory.ShowDialog();

            // After the category dialog closes, the income categories are reloaded so changes made
            // there reach this form.
            MyClass.IncomeClass.LoadIncomeCategoryToApp();
        }

        private void cboCategory_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }
    }
}
