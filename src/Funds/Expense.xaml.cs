/*
 * Lets the user enter, edit or view an expense voucher, which is stored as one header row in the
 * expense table plus one money_io row per grid line. ReceiveData sets the mode in the static
 * mintOPType: add mode starts one blank line, while modify and view modes fill the header fields
 * and the grid from the database. The grid is bound to mcol, and lines removed in modify mode wait
 * in mcolRemove until the next save. Save checks the lines and opens a transaction on the shared
 * MysqlClass connection. It writes the header through SaveExpense, then the lines through
 * SaveMoneyInOut, and commits only when both succeed. HandlePrint works out which voucher ID to
 * use and then hands it to the print helper for printing or preview.
 */
using seltalor.BaseDataFolder;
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
    /// Expense.xaml 的交互逻辑
    /// </summary>
    public partial class Expense : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Static, so every instance of this control shares it. It holds the expense_id of the
        /// voucher being modified or viewed. In add mode HandlePrint sets it after a save.
        /// SaveExpense, SaveMoneyInOut and the reload after a save all key on it.
        /// </summary>
        public static string mstrVoucherID = null;
        /// <summary>
        /// Static and shared like mstrVoucherID. It stays -1 until ReceiveData stores the mode.
        /// Every mode-dependent branch in this class compares it with the Mode.OPType values.
        /// </summary>
        public static int mintOPType = -1;
        /// <summary>
        /// Rows bound to the grid. For rows loaded from the database, SN is the money_io row_id.
        /// For rows added here, SN comes from the mintSN counter.
        /// </summary>
        private ObservableCollection<ExpenseClass> mcol = new ObservableCollection<ExpenseClass>();
        /// <summary>
        /// Rows that were loaded from the database and then removed in modify mode. SaveMoneyInOut
        /// deletes them by row_id, and they are cleared only after a committed save.
        /// </summary>
        private ObservableCollection<ExpenseClass> mcolRemove = new ObservableCollection<ExpenseClass>();

        /// <summary>
        /// Voucher type ID passed to the printer setup window.
        /// </summary>
        private const int PrinterVoucherTypeID = 21;
        private const int OtherExpenseQueryTabID = 259;

        /// <summary>
        /// Counter behind the SN of new rows. AddNewRow increments it before use. After LoadDetail
        /// it equals the highest loaded row_id: with rows 7 and 9 loaded it is 9, so the next new
        /// row gets SN "10" and the Tag lookup in imgRemove stays unambiguous.
        /// </summary>
        private int mintSN;
        /// <summary>
        /// When true, HandlePrint saves the voucher before printing, except in view mode.
        /// </summary>
        private bool mblnNeedToSave = false;

        public Expense()
        {
            try
            {

                InitializeComponent();

                // Closes the shared connection so the loads that follow start from a known state.
                MysqlClass.CloseCnn();

                InitCtrls();


                // Runs after InitCtrls. An exception here or in the next call is shown in a
                // message box and the control is still constructed.
                SettlementAccountClass.LoadSettlementAccountToApp();
                ExpenseClass.LoadExpenseToApp();
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
        }



        private void InitCtrls()
        {
            try
            {
                // Resets the row counter and the rows, and defaults the voucher date to today.
                mintSN = 0;
                mcol.Clear();

                dateVoucher.SelectedDate = DateTime.Now;

                // Make the initial binding
                grd.ItemsSource = null;
                grd.ItemsSource = mcol;
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
        }




        private void UpdateTotalAmount()
        {
            int i;
            decimal dcmTotalAmount;

            // Blank amounts are skipped. An amount that cannot be parsed throws, the message box
            // shows it, and the displayed total stays as it was.
            dcmTotalAmount = 0;

            try
            {
                for (i = 0; i < mcol.Count; i++)
                {
                    if (mcol[i].Amount != null && mcol[i].Amount.Length > 0)
                    {
                        dcmTotalAmount += decimal.Parse(mcol[i].Amount);
                    }
                }

                // Math.Round with no mode rounds halves to even. For example, "12.5" plus "3.255"
                // with two decimal places gives 15.755, which displays as 15.76.
                txtTotalAmount.Text = Math.Round(dcmTotalAmount, Var.gSysParas.AmountDecimalPlaces).ToString();
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
        }






        /// <summary>
        /// Fills mcol with the money_io lines of one voucher and resets the removal queue. When
        /// blnNeedCloseCnn is true it closes the shared connection before and after the read.
        /// ReceiveData passes false so that this load and LoadVoucherInfo run without closing the
        /// connection in between.
        /// </summary>
        private void LoadDetail(string strVoucherID, bool blnNeedCloseCnn = true)
        {
            MySqlDataReader drMain = null;

            try
            {
                if (blnNeedCloseCnn)
                {
                    MysqlClass.CloseCnn();
                }

                mcol.Clear();

                // Left joins keep a line whose account or category row is missing, with an empty
                // name. The owner and voucher type filters match the values SaveMoneyInOut writes
                // into each inserted line.
                MySqlCommand cmdDetail = new MySqlCommand("select money_io.*,settlement_account.account_name,expense_category.category_name " +
                    " from money_io " +
                    " left join settlement_account on settlement_account.account_id=money_io.settlement_account_id " +
                    " left join expense_category on expense_category.category_id=money_io.income_expense_category_id " +
                    " where money_io.voucher_id=@voucher_id" +
                                       " and money_io.owner_id = " + Var.gstrOwnerID +
                    " and money_io.voucher_type_id=" + 24.ToString() +
                    " order by money_io.row_id asc",
                        MysqlClass.Connection);
                cmdDetail.Parameters.AddWithValue("@voucher_id", strVoucherID);

                drMain = cmdDetail.ExecuteReader();

                mintSN = 0;

                mcol.Clear();
                mcolRemove.Clear();


                while (drMain.Read())
                {
                    ExpenseClass dcTemp = new ExpenseClass();

                    // Keeping row_id in SN lets the update and delete statements in SaveMoneyInOut
                    // target this exact row.
                    dcTemp.SN = drMain["row_id"].ToString();
                    dcTemp.ExpenseCategoryID = drMain["income_expense_category_id"].ToString();
                    dcTemp.ExpenseCategoryName = drMain["category_name"].ToString();
                    dcTemp.SettlementAccountID = drMain["settlement_account_id"].ToString();
                    dcTemp.SettlementAccountName = drMain["account_name"].ToString();
                    // The line amount is read from paid, because SaveMoneyInOut writes the amount
                    // column as "0" and the line amount into paid.
                    dcTemp.Amount = Math.Round(decimal.Parse(drMain["paid"].ToString()), Var.gSysParas.AmountDecimalPlaces).ToString();
                    dcTemp.Remark = drMain["remark"].ToString();
                    // In view mode every loaded row is read-only, because the grid cells bind
                    // IsEnabled.
                    dcTemp.IsEnabled = (mintOPType == Mode.OPType.VIEW) ? false : true;
                    // Marks the row as existing, so a save updates it instead of inserting a new
                    // one.
                    dcTemp.IsNewAdded = false;

                    mcol.Add(dcTemp);
                }

                // The query orders by row_id ascending, so the last row holds the highest ID and
                // new SNs continue above it.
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
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
            finally
            {
                // Closes the reader on every path, including after an exception, before the
                // connection can be closed.
                if (drMain != null)
                {
                    if (drMain.IsClosed == false)
                    {
                        drMain.Close();
                    }
                    drMain = null;
                }

                if (blnNeedCloseCnn)
                {
                    MysqlClass.CloseCnn();
                }
            }
        }

        /// <summary>
        /// Copies the voucher number, date and description from the expense header row. If no row
        /// matches, the fields keep their current values.
        /// </summary>
        private void LoadVoucherInfo(string strVoucherID, bool blnNeedCloseCnn = true)
        {
            MySqlDataReader drMain = null;

            try
            {
                if (blnNeedCloseCnn)
                {
                    MysqlClass.CloseCnn();
                }


                MySqlCommand cmdVoucher = new MySqlCommand("select * from expense " +
                    " where expense_id=@expense_id", MysqlClass.Connection);
                cmdVoucher.Parameters.AddWithValue("@expense_id", strVoucherID);

                drMain = cmdVoucher.ExecuteReader();

                if (drMain.Read())
                {
                    txtVoucherNo.Text = drMain["voucher_no"].ToString();
                    dateVoucher.SelectedDate = Convert.ToDateTime(drMain["voucher_date"]);
                    txtDesc.Text = drMain["description"].ToString();

                }

                // Setting drMain to null here makes the finally block skip a second close on the
                // normal path.
                if (drMain != null)
                {
                    if (drMain.IsClosed == false)
                    {
                        drMain.Close();
                    }
                    drMain = null;
                }

            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
            finally
            {
                if (drMain != null)
                {
                    if (drMain.IsClosed == false)
                    {
                        drMain.Close();
                    }
                    drMain = null;
                }

                if (blnNeedCloseCnn)
                {
                    MysqlClass.CloseCnn();
                }
            }
        }


        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // The result is ignored here because Save shows its own messages.
            Save();
        }

        /// <summary>
        /// Used after a committed add. It starts the counter again and leaves exactly one blank
        /// row, so the grid is never empty for the next entry. The voucher date is kept.
        /// </summary>
        private void ClearData()
        {
            try
            {
                mintSN = 0;
                mcol.Clear();
                AddNewRow();
                txtTotalAmount.Text = "";
                txtDesc.Text = "";
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
        }


        private void cboSettlementAccount_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }



        private void txtAmount_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                string strText = ((System.Windows.Controls.TextBox)sender).Text.Trim().ToString();

                // Empty text skips the recalculation, and the LostFocus handler recomputes the
                // total once the box loses focus.
                if (strText.Length <= 0)
                {
                    return;
                }

                UpdateTotalAmount();
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
        }

        /// <summary>
        /// Removes the grid row whose SN matches the clicked image's Tag, after the user confirms.
        /// </summary>
        private void imgRemove_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                // At least one row must always remain, so the last row cannot be removed.
                if (mcol.Count <= 1)
                {
                    MessageBox.Show(PblFunction.ReadTextFromLanguage("30027"));
                    return;
                }

                int i;
                string strSN = ((Image)sender).Tag.ToString();
                for (i = 0; i < mcol.Count; i++)
                {
                    if (mcol[i].SN.Equals(strSN))
                    {
                        if (MessageBox.Show(PblFunction.ReadTextFromLanguage("30028"), "", MessageBoxButton.OKCancel) != MessageBoxResult.OK)
                        {
                            // Cancelling the prompt leaves the row in place and stops the search.
                            break;
                        }

                        // Only rows that already exist in the database are queued for deletion.
                        // Rows added in this session are simply dropped, because nothing was
                        // stored for them.
                        if (mintOPType == Mode.OPType.MODIFY)
                        {
                            if (!mcol[i].IsNewAdded)
                            {
                                mcolRemove.Add(mcol[i]);
                            }
                        }

                        mcol.RemoveAt(i);

                        // Keeps the displayed total in step with the remaining rows.
                        UpdateTotalAmount();
                        break;
                    }
                }
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
        }

        private void AddNewRow()
        {
            try
            {
                ExpenseClass dc = new ExpenseClass();

                // Incremented before use, so the first row after a reset gets SN "1".
                mintSN++;

                dc.SN = mintSN.ToString();
                // New rows are inserted on save, and in add and modify modes they can be edited.
                dc.IsNewAdded = true;
                dc.IsEnabled = true;

                mcol.Add(dc);
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
        }


        /// <summary>
        /// Entry point that the host calls to set the mode. Add mode hides the voucher number and
        /// starts with one blank row. Modify and view modes load the stored voucher. Both loads
        /// pass false so they do not close the shared connection in between.
        /// </summary>
        public void ReceiveData(int intOPType, string strVoucherID = null)
        {
            try
            {
                mintOPType = intOPType;

                // Save button content follows the mode.
                SysFunction.SetSaveButtonContent(btnSave, intOPType);

                if (mintOPType == Mode.OPType.ADD)
                {
                    txtVoucherNo.Visibility = Visibility.Hidden;
                    txtVoucherNoTitle.Visibility = Visibility.Hidden;
                    // Resets the counter so the single starting row gets SN "1".
                    mintSN = 0;
                    AddNewRow();
                }
                else if (mintOPType == Mode.OPType.MODIFY || mintOPType == Mode.OPType.VIEW)
                {
                    // Stored in the static field so that save, the reload after saving and
                    // printing all use this ID.
                    mstrVoucherID = strVoucherID;

                    txtVoucherNo.Visibility = Visibility.Visible;
                    txtVoucherNoTitle.Visibility = Visibility.Visible;

                    LoadVoucherInfo(strVoucherID, false);
                    LoadDetail(strVoucherID, false);
                }

                // Runs after the mode is stored, so the save button matches the current mode.
                PermissionControl();
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
        }


        /// <summary>
        /// The save button is hidden in view mode and shown in every other mode.
        /// </summary>
        private void PermissionControl()
        {
            try
            {
                if (mintOPType == Mode.OPType.VIEW)
                {
                    btnSave.Visibility = Visibility.Hidden;
                }
                else
                {
                    btnSave.Visibility = Visibility.Visible;
                }

            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
        }


        /// <summary>
        /// Writes the expense header inside the caller's transaction. Add mode inserts it and every
        /// other mode updates the row keyed by mstrVoucherID. It returns the number of affected
        /// rows, or 0 after an exception it has already shown, and Save treats 0 as failure and
        /// rolls back.
        /// </summary>
        private int SaveExpense(MySqlTransaction transaction, string strVoucherDate, string strDesc, string strVoucherNo)
        {
            MySqlCommand cmd;
            int intEffectedRowCount = 0;

            string strSQL = null;

            try
            {
                cmd = new MySqlCommand();
                cmd.Connection = MysqlClass.Connection;

                if (mintOPType == Mode.OPType.ADD)
                {
                    strSQL = "insert expense(owner_id,voucher_no,voucher_date,description,total_amount,created_by)" +
                   "value(@owner_id,@voucher_no,@voucher_date,@description,@total_amount,@created_by)";

                    cmd.Parameters.Add("@owner_id", MySqlDbType.Int32);
                    cmd.Parameters.Add("@voucher_no", MySqlDbType.VarChar);
                    cmd.Parameters.Add("@voucher_date", MySqlDbType.VarChar);
                    cmd.Parameters.Add("@description", MySqlDbType.VarChar);
                    cmd.Parameters.Add("@total_amount", MySqlDbType.Decimal);
                    cmd.Parameters.Add("@created_by", MySqlDbType.Int32);




                    // Parameters are filled by position, so these assignments must follow the
                    // order of the Add calls above.
                    cmd.Parameters[0].Value = Var.gstrOwnerID;
                    cmd.Parameters[1].Value = strVoucherNo;
                    cmd.Parameters[2].Value = strVoucherDate;
                    cmd.Parameters[3].Value = strDesc;

                    // The total comes from the text box, which Save refreshes through
                    // UpdateTotalAmount just before calling this method.
                    cmd.Parameters[4].Value = txtTotalAmount.Text;
                    cmd.Parameters[5].Value = Var.gUser.UserID;

                }



                else
                {
                    // The update leaves voucher_no and created_by unchanged, and it records who
                    // changed the row and when.
                    strSQL = "update expense set " +
                        " voucher_date=@voucher_date,description=@description,total_amount=@total_amount," +
                        " modified_by=@modified_by,modified_datetime=@modified_datetime " +
                        " where expense_id = @expense_id";


                    cmd.Parameters.Add("@voucher_date", MySqlDbType.VarChar);
                    cmd.Parameters.Add("@description", MySqlDbType.VarChar);
                    cmd.Parameters.Add("@total_amount", MySqlDbType.Decimal);
                    cmd.Parameters.Add("@modified_by", MySqlDbType.Int32);
                    cmd.Parameters.Add("@modified_datetime", MySqlDbType.VarChar);
                    cmd.Parameters.Add("@expense_id", MySqlDbType.Int32);

                    cmd.Parameters[0].Value = strVoucherDate;
                    cmd.Parameters[1].Value = strDesc;

                    cmd.Parameters[2].Value = txtTotalAmount.Text;
                    cmd.Parameters[3].Value = Var.gUser.UserID;
                    cmd.Parameters[4].Value = PblFunction.FormatDateTime(DateTime.Now);
                    cmd.Parameters[5].Value = mstrVoucherID;
                }


                cmd.CommandText = strSQL;
                cmd.Transaction = transaction;

                intEffectedRowCount = cmd.ExecuteNonQuery();
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }

            return intEffectedRowCount;
        }

        /// <summary>
        /// Writes the grid lines for the voucher inside the caller's transaction. It returns true
        /// only when every statement succeeds, and any false result makes Save roll back.
        /// </summary>
        private bool SaveMoneyInOut(MySqlTransaction transaction,
                                    string strVoucherNo, string strVoucherDate)
        {
            int i;
            string strSQL;
            string strVoucherID = null;

            bool blnAddNewRow;

            bool blnRet = false;

            try
            {
                if (mintOPType == Mode.OPType.ADD)
                {
                    // In add mode the header was just inserted with this owner and voucher number,
                    // so this lookup finds its new expense_id for the lines.
                    strSQL = "select expense_id from expense where owner_id= " + Var.gstrOwnerID + " and voucher_no=" + PblFunction.SngQuote(strVoucherNo);

                    strVoucherID = MysqlClass.GetOneFieldValue(strSQL);

                    // An empty result means no header was found, so no line is written.
                    if (strVoucherID.Length <= 0)
                    {
                        MessageBox.Show(PblFunction.ReadTextFromLanguage("30025"));
                        return false;
                    }
                }
                else if (mintOPType == Mode.OPType.MODIFY)
                {
                    strVoucherID = mstrVoucherID;

                    //删除已经清除掉的行
                    for (i = 0; i < mcolRemove.Count; i++)
                    {
                        // For loaded rows SN is the money_io row_id, and ExecuteSQL returning -1
                        // counts as failure.
                        strSQL = "delete from money_io where row_id=" + mcolRemove[i].SN;
                        if (MysqlClass.ExecuteSQL(strSQL) == -1)
                        {
                            return false;
                        }
                    }

                }

                for (i = 0; i < mcol.Count; i++)
                {
                    MySqlCommand mycmdIO = new MySqlCommand();

                    // Add mode inserts every row. Modify mode inserts only rows created in this
                    // session and updates the rest. Any other mode updates.
                    if (mintOPType == Mode.OPType.ADD)
                    {
                        blnAddNewRow = true;
                    }
                    else if (mintOPType == Mode.OPType.MODIFY)
                    {
                        if (mcol[i].IsNewAdded)
                        {
                            blnAddNewRow = true;
                        }
                        else
                        {
                            blnAddNewRow = false;
                        }
                    }
                    else
                    {
                        blnAddNewRow = false;
                    }

                    if (blnAddNewRow)
                    {
                        strSQL = "insert money_io(owner_id,income_expense_category_id,voucher_type_id,voucher_id,voucher_date,amount,paid,due_added,settlement_account_id,created_by,brief,remark,customer_supplier_id)" +
                                    "value(@owner_id,@income_expense_category_id,@voucher_type_id,@voucher_id,@voucher_date,@amount,@paid,@due_added,@settlement_account_id,@created_by,@brief,@remark,@customer_supplier_id)";

                        mycmdIO.CommandText = strSQL;
                        mycmdIO.Connection = MysqlClass.Connection;

                        mycmdIO.Transaction = transaction;


                        mycmdIO.Parameters.Add("@owner_id", MySqlDbType.Int32);
                        mycmdIO.Parameters.Add("@income_expense_category_id", MySqlDbType.Int32);
                        mycmdIO.Parameters.Add("@voucher_type_id", MySqlDbType.Int32);
                        mycmdIO.Parameters.Add("@voucher_id", MySqlDbType.Int32);
                        mycmdIO.Parameters.Add("@voucher_date", MySqlDbType.VarChar);
                        mycmdIO.Parameters.Add("@amount", MySqlDbType.Decimal);
                        mycmdIO.Parameters.Add("@paid", MySqlDbType.Decimal);
                        mycmdIO.Parameters.Add("@due_added", MySqlDbType.Decimal);
                        mycmdIO.Parameters.Add("@settlement_account_id", MySqlDbType.Int32);
                        mycmdIO.Parameters.Add("@created_by", MySqlDbType.Int32);
                        mycmdIO.Parameters.Add("@brief", MySqlDbType.VarChar);
                        mycmdIO.Parameters.Add("@remark", MySqlDbType.VarChar);
                        mycmdIO.Parameters.Add("@customer_supplier_id", MySqlDbType.Int32);

                        // Positional assignment, so the order must match the Add calls above.
                        mycmdIO.Parameters[0].Value = Var.gstrOwnerID;
                        mycmdIO.Parameters[1].Value = mcol[i].ExpenseCategoryID;
                        // The same voucher type that LoadDetail filters on, so these lines are
                        // found again when the voucher is reopened.
                        mycmdIO.Parameters[2].Value = 24;
                        mycmdIO.Parameters[3].Value = strVoucherID;
                        mycmdIO.Parameters[4].Value = strVoucherDate;
                        // amount is stored as "0", paid holds the line amount, and due_added holds
                        // its negation built by prefixing "-". For example, Amount "15.50" gives
                        // paid 15.50 and due_added "-15.50".
                        mycmdIO.Parameters[5].Value = "0";
                        mycmdIO.Parameters[6].Value = mcol[i].Amount;
                        mycmdIO.Parameters[7].Value = "-" + mcol[i].Amount;
                        mycmdIO.Parameters[8].Value = mcol[i].SettlementAccountID;
                        mycmdIO.Parameters[9].Value = Var.gUser.UserID;
                        mycmdIO.Parameters[10].Value = "其他支出";
                        mycmdIO.Parameters[11].Value = mcol[i].Remark;
                        mycmdIO.Parameters[12].Value = -1;

                        // An insert that affects no row fails the whole save.
                        if (mycmdIO.ExecuteNonQuery() <= 0)
                        {
                            blnRet = false;
                            return false;
                        }
                    }

                    else
                    {
                        strSQL = "update money_io set " +
                            " income_expense_category_id=@income_expense_category_id,voucher_date=@voucher_date,amount=@amount,paid=@paid,due_added=@due_added," +
                            " settlement_account_id=@settlement_account_id,modified_by=@modified_by,modified_datetime=@modified_datetime,remark=@remark " +
                            " where row_id = @row_id";


                        mycmdIO.CommandText = strSQL;
                        mycmdIO.Connection = MysqlClass.Connection;

                        mycmdIO.Transaction = transaction;


                        mycmdIO.Parameters.Add("@income_expense_category_id", MySqlDbType.Int32);
                        mycmdIO.Parameters.Add("@voucher_date", MySqlDbType.VarChar);
                        mycmdIO.Parameters.Add("@amount", MySqlDbType.Decimal);
                        mycmdIO.Parameters.Add("@paid", MySqlDbType.Decimal);
                        mycmdIO.Parameters.Add("@due_added", MySqlDbType.Decimal);
                        mycmdIO.Parameters.Add("@settlement_account_id", MySqlDbType.Int32);
                        mycmdIO.Parameters.Add("@modified_by", MySqlDbType.Int32);
                        mycmdIO.Parameters.Add("@modified_datetime", MySqlDbType.VarChar);
                        mycmdIO.Parameters.Add("@remark", MySqlDbType.VarChar);
                        mycmdIO.Parameters.Add("@row_id", MySqlDbType.Int32);

                        // Same amount, paid and due_added scheme as the insert branch. The row is
                        // located by the row_id kept in SN.
                        mycmdIO.Parameters[0].Value = mcol[i].ExpenseCategoryID;
                        mycmdIO.Parameters[1].Value = strVoucherDate;
                        mycmdIO.Parameters[2].Value = "0";
                        mycmdIO.Parameters[3].Value = mcol[i].Amount;
                        mycmdIO.Parameters[4].Value = "-" + mcol[i].Amount;
                        mycmdIO.Parameters[5].Value = mcol[i].SettlementAccountID;
                        mycmdIO.Parameters[6].Value = Var.gUser.UserID;
                        mycmdIO.Parameters[7].Value = PblFunction.FormatDateTime(DateTime.Now);
                        mycmdIO.Parameters[8].Value = mcol[i].Remark;
                        mycmdIO.Parameters[9].Value = mcol[i].SN;

                        // An update fails the save only when the result is -1, so zero affected
                        // rows is accepted.
                        if (mycmdIO.ExecuteNonQuery() == -1)
                        {
                            blnRet = false;
                            return false;
                        }
                    }
                }

                // Reached only after every delete, insert and update above has passed.
                blnRet = true;
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }

            // End ------------------------------------------------------
            return blnRet;
        }

        /// <summary>
        /// Checks run in a fixed order: the voucher count limit, the date, then each row. Only
        /// after all of them pass does it open a transaction, write the header and then the lines.
        /// It commits and returns true only if both writes succeed, and otherwise it rolls back.
        /// </summary>
        private bool Save()
        {
            int i;

            string strVoucherDate;
            string strDesc;
            string strVoucherNo = "";

            MySqlTransaction tra = null;

            bool blnRet = false, blnNeedCommit = false;

            try
            {
                // When SysFunction reports the expense voucher limit as reached, nothing is saved.
                if (SysFunction.IsOverRestrictedQtyOfVoucher("expense", true))
                {
                    return false;
                }

                // Begin ------------------------------------------------------
                if (dateVoucher.SelectedDate.HasValue == false)
                {
                    MessageBox.Show(PblFunction.ReadTextFromLanguage("30026"));
                    return blnRet;
                }


                // One formatted date string is passed to both the header and the line statements.
                strVoucherDate = PblFunction.FormatDate(dateVoucher.SelectedDate.Value);

                // Check input at first
                for (i = 0; i < mcol.Count; i++)
                {

                    // Every row needs a settlement account and an amount, and the first row
                    // missing either stops the save with a message. The category is not checked
                    // here.
                    if (mcol[i].SettlementAccountID == null || mcol[i].SettlementAccountID.Length <= 0)
                    {
                        MessageBox.Show(PblFunction.ReadTextFromLanguage("30024"));
                        return blnRet;
                    }

                    if (mcol[i].Amount == null || mcol[i].Amount.Length <= 0)
                    {
                        MessageBox.Show(PblFunction.ReadTextFromLanguage("30029"));
                        return blnRet;
                    }
                }


                strDesc = txtDesc.Text.Trim();


                // Shows the wait cursor and disables the button while saving. The finally block
                // restores both on every path.
                Mouse.OverrideCursor = Cursors.Wait;
                btnSave.IsEnabled = false;

                MysqlClass.CloseCnn();
                // blnNeedCommit is set only after BeginTransaction succeeds, so the finally block
                // ends a transaction only when one is open.
                tra = MysqlClass.Connection.BeginTransaction();
                blnNeedCommit = true;

                // Refreshes the total so SaveExpense writes the current sum of the lines.
                UpdateTotalAmount();

                if (mintOPType == Mode.OPType.ADD)
                {
                    // A new voucher number is generated only in add mode. In modify mode the
                    // update does not touch voucher_no.
                    strVoucherNo = SysFunction.GetNewVoucherNo(24, true, false);
                }


                // Lines are written only if the header statement affected a row.
                if (SaveExpense(tra, strVoucherDate, strDesc, strVoucherNo) > 0)
                {
                    blnRet = SaveMoneyInOut(tra, strVoucherNo, strVoucherDate);
                }
                else
                {
                    blnRet = false;
                }
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
            finally
            {
                Mouse.OverrideCursor = null;
                btnSave.IsEnabled = true;

                // A failure before the transaction opened leaves nothing to commit or roll back.
                if (blnNeedCommit)
                {
                    if (blnRet)
                    {
                        tra.Commit();

                        // After a committed add, the form resets to one blank row for the next
                        // entry. After a committed modify, the queued deletions have been applied
                        // and the queue is cleared; the rows are reloaded so rows just inserted
                        // carry their row_id and are updated, not inserted, on the next save.
                        if (mintOPType == Mode.OPType.ADD)
                        {
                            ClearData();
                        }
                        else if (mintOPType == Mode.OPType.MODIFY)
                        {
                            mcolRemove.Clear();
                            LoadDetail(mstrVoucherID);
                        }

                        // Signals that the other-expense query view needs refreshing.
                        Var.NeedRefreshOtherExpenseQuery = true;

                        MessageBox.Show(PblFunction.ReadTextFromLanguage("30014"));
                    }
                    else
                    {
                        // Any false result or exception after the transaction opened discards the
                        // header and all line changes together.
                        tra.Rollback();
                    }
                }

                // Closes the shared connection after every save attempt.
                MysqlClass.CloseCnn();
            }

            return blnRet;
        }

        private void txtAmount_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                string strText = ((System.Windows.Controls.TextBox)sender).Text.Trim().ToString();

             

                // Recomputes the total whatever the text is, which covers the empty case that
                // TextChanged skips.
                UpdateTotalAmount();
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
        }

        /// <summary>
        /// Returns the highest expense_id that the current user created for this owner, taken as
        /// the voucher just saved. It returns null after an exception it has shown.
        /// </summary>
        private string GetLatestIDAfterAddNew()
        {
            string strRet = null;

            try
            {
                strRet = MysqlClass.GetOneFieldValue("select max(expense_id) as max_id from expense " +
                    " where owner_id=" + Var.gstrOwnerID +
                    " and created_by=" + Var.gUser.UserID.ToString());
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }

            return strRet;
        }

        /// <summary>
        /// Works out the voucher ID, checks the printer for a real print, and hands off to
        /// ExcelHelper. If the printer check fails, the printer settings dialog opens once the
        /// buttons are re-enabled.
        /// </summary>
        private void HandlePrint(bool blnIsPreview)
        {
            bool blnShowPrinterSettingWindow = false;

            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                btnPrint.IsEnabled = false;
                btnPreview.IsEnabled = true;

                // When a save is pending, anything but view mode saves first, and a failed save
                // stops printing. In add mode with no pending save, the method returns without
                // printing.
                if (mblnNeedToSave)
                {
                    if (mintOPType != Mode.OPType.VIEW)
                    {
                        if (!Save())
                        {
                            return;
                        }
                    }
                }
                else if (mintOPType == Mode.OPType.ADD)
                {
                    return;
                }

                // In add mode the ID is not known yet, so it is taken as the latest expense
                // created by this user.
                if (mintOPType == Mode.OPType.ADD)
                {
                    mstrVoucherID = GetLatestIDAfterAddNew();

                    if (mstrVoucherID == null)
                    {
                        MessageBox.Show(PblFunction.ReadTextFromLanguage("30025"));
                        return;
                    }
                }

                // Preview skips both printer checks.
                if (!blnIsPreview)
                {
                    // The active printer name comes from the local config, with an empty default.
                    string strPrinterName = Var.giniLocalConfig.ReadString("active_printer", "so", "");

                    if (strPrinterName.Length <= 0)
                    {
                        // Flags the settings dialog to open in the finally block after the message
                        // is shown.
                        blnShowPrinterSettingWindow = true;
                        MessageBox.Show(PblFunction.ReadTextFromLanguage("30030"));
                        return;
                    }

                    if (!PrinterClass.ExistedPrinterName(strPrinterName))
                    {
                        blnShowPrinterSettingWindow = true;
                        MessageBox.Show(PblFunction.ReadTextFromLanguage("30031"));
                        return;
                    }
                }

                // Receives the voucher ID resolved above and the preview flag.
                ExcelHelper.PrintSaleOrder(mstrVoucherID, blnIsPreview);

            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
            finally
            {
                // Runs on every path, including the early returns, so the buttons and cursor are
                // always restored.
                btnPrint.IsEnabled = true;
                btnPreview.IsEnabled = true;

                Mouse.OverrideCursor = null;

                if (blnShowPrinterSettingWindow)
                {
                    // Raising Click on the settings button runs btnPrinterSettings_Click, which
                    // opens the printer setup dialog.
                    btnPrint.Dispatcher.Invoke(new Action(() => { btnPrinterSettings.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent)); }));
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
            PrinterSetupWindow dlgPrintSetting = new PrinterSetupWindow();

            // The dialog is modal and owned by the main window, and it is set up for this form's
            // printer voucher type.
            dlgPrintSetting.Owner = Window.GetWindow(this) as MainWindow;
            dlgPrintSetting.ReceiverData(PrinterVoucherTypeID);
            dlgPrintSetting.ShowDialog();

        }

        /// <summary>
        /// Asks the hosting main window to open the other-expense query tab.
        /// </summary>
        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            (Window.GetWindow(this) as MainWindow).OpenTab(sender, e, OtherExpenseQueryTabID);
        }

        private void txtAmount_KeyDown(object sender, KeyEventArgs e)
        {
            // Setting Handled to true blocks the key, so amounts accept only decimal input within
            // the configured number of decimal places.
            e.Handled = PblFunction.AllowTextBoxDecimal(sender, e, Var.gSysParas.AmountDecimalPlaces, true);
        }

        private void imgAdd_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Appends a blank, editable row marked new, which is inserted on the next save.
            AddNewRow();
        }

        private void imgCategorySettings_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ExpenseCategoryWindow dlgExpenseCategory = new ExpenseCategoryWindow();
            dlgExpenseCategory.Owner = Window.GetWindow(this);
            dlgExpenseCategory.ShowDialog();

            // Reloads the expense categories after the dialog closes, so any changes made there
            // show in the grid.
            ExpenseClass.LoadExpenseToApp();
        }

        private void cboCategory_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }
    }
}
