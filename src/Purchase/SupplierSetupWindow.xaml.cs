/*
 * Edits one supplier record and its list of contact addresses. ReceiveData chooses add, modify or
 * view mode, fills the fields and grid from the customer_supplier tables, and sets the title and
 * buttons. Save checks the name, opens a transaction on MysqlClass.Connection, resolves or creates
 * the category, and writes the supplier through PurchaseClass.SaveSupplier and then the addresses
 * through SaveAddr. It commits only if both succeed. Deleting a saved address from the grid hits
 * the database at once, outside any transaction. The address rows live in a static collection, so
 * every instance of this window shares them.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Collections.ObjectModel;
using MySql.Data.MySqlClient;

using System.Windows.Controls;

using seltalor.MyClass;

namespace seltalor.Purchase
{
    public partial class SupplierSetupWindow : Window
    {
        /// <summary>
        /// Mode chosen in ReceiveData. It decides whether Save inserts or updates, and whether
        /// loaded address rows show a delete icon.
        /// </summary>
        private int mintOPType;
        /// <summary>
        /// Set only by ReceiveData in modify or view mode. In add mode it keeps any earlier value,
        /// which ExsitedSupplierName ignores because it uses the ID only in modify mode.
        /// </summary>
        private string mstrSupplierID;
        /// <summary>
        /// Static, so it is shared across window instances. InitCtrls, ReceiveData, LoadAddr and
        /// ClearCtrlsAfterSave all clear it before refilling it.
        /// </summary>
        private static ObservableCollection<AddressClasss> mcolAddr = new ObservableCollection<AddressClasss>();

        public SupplierSetupWindow()
        {
            try
            {
                InitializeComponent();
                InitCtrls();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void ShowGrid()
        {
            try
            {
                // Setting the source to null first forces the grid to rebind, even though the same
                // collection instance is assigned again.
                grd.ItemsSource = null;
                grd.ItemsSource = mcolAddr;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// New rows are flagged IsNewAdded. SaveAddr inserts them instead of updating them, and the
        /// delete handler removes them from the list without touching the database.
        /// </summary>
        private void AddNewRow()
        {
            AddressClasss addr = new AddressClasss();
            addr.IsNewAdded = true;
            addr.IsVisibleDeleteBtn = true;
            mcolAddr.Add(addr); 
        }

        /// <summary>
        /// Must be called after construction to put the window into a mode. Modify and view both
        /// load the stored supplier and its addresses, while add starts with one blank address row.
        /// An unknown mode returns early, leaving the title, buttons and grid binding untouched.
        /// </summary>
        public void ReceiveData(int intOPType, string strSupplierID = null)
        {
            try
            {
                string strTitle;
                mintOPType = intOPType;
                mcolAddr.Clear();
                if (intOPType == Mode.OPType.ADD)
                {
                    AddNewRow();
                    strTitle = PblFunction.ReadTextFromLanguage("30306");
                }
                else if (intOPType == Mode.OPType.MODIFY)
                {
                    strTitle = PblFunction.ReadTextFromLanguage("30307");
                    mstrSupplierID = strSupplierID;
               
                    LoadSupplierInfo(strSupplierID);

                    LoadAddr(strSupplierID);
                }
                else if (intOPType == Mode.OPType.VIEW)
                {
                    strTitle = PblFunction.ReadTextFromLanguage("30308");
                    mstrSupplierID = strSupplierID;
                    LoadSupplierInfo(strSupplierID);
                    LoadAddr(strSupplierID);
                }
                else
                {
                    return;
                }
                

                SetCtrlsVisible(intOPType);
                Title = strTitle;
                grd.ItemsSource = mcolAddr;
             }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }


        private void SetCtrlsVisible(int intOPType)
        {
            try
            {
                // The value 3 hides both Add and Save. Every other value shows them, and Save
                // always copies Add's visibility.
                switch (intOPType)
                {
                    case 3:
                        btnAdd.Visibility = Visibility.Hidden;
                        btnSave.Visibility = btnAdd.Visibility;
                        break;
                    default:
                        btnAdd.Visibility = Visibility.Visible;
                        btnSave.Visibility = btnAdd.Visibility;
                        break;
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }


        private void LoadSupplierInfo(string strSupplierID)
        {
            MySqlDataReader msdr = null;
            try
            {
                // The shared connection is closed before the query and again in finally, so a
                // reader never stays attached to it after this method.
                MysqlClass.CloseCnn();
                MySqlCommand mscmd = new MySqlCommand("select * from customer_supplier where row_id=@row_id", MysqlClass.Connection);
                mscmd.Parameters.AddWithValue("@row_id", strSupplierID);
                msdr = mscmd.ExecuteReader();
                if (msdr.Read())
                {
                    txtSupplierName.Text = msdr["cs_name"].ToString();
                    cboCategory.SelectedValue = msdr["supplier_category_id"].ToString();
                    // The initial due is rounded to the configured number of amount decimals. For
                    // example, a stored 12.3456 with 2 places shows as 12.35.
                    txtInitialDue.Text = Math.Round(decimal.Parse(msdr["initial_due"].ToString()), Var.gSysParas.AmountDecimalPlaces).ToString();
                    txtDesc.Text = msdr["description"].ToString();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (msdr != null)
                {
                    if (!msdr.IsClosed)
                    {
                        msdr.Close();
                    }
                    msdr = null;
                }
                MysqlClass.CloseCnn();
            }

        }

        private void LoadAddr(string strSupplierID)
        {
            MySqlDataReader msdr = null;
            try
            {
                MysqlClass.CloseCnn();
                MySqlCommand mscmd = new MySqlCommand("select * from customer_supplier_addr where customer_supplier_id=@customer_supplier_id order by address_id " , MysqlClass.Connection);
                mscmd.Parameters.AddWithValue("@customer_supplier_id", strSupplierID);
                msdr = mscmd.ExecuteReader();
                // The list is cleared again here, so the grid holds only this supplier's
                // addresses, in address_id order.
                mcolAddr.Clear();
                while (msdr.Read())
                {
                    AddressClasss addr = new AddressClasss();
                    addr.IsNewAdded = false;
                    // Loaded rows get a delete icon in every mode except view.
                    addr.IsVisibleDeleteBtn = !(mintOPType == Mode.OPType.VIEW);
                    addr.AddrID = int.Parse(msdr["address_id"].ToString());
                    addr.Contact = msdr["contact"].ToString();
                    addr.Mobile = msdr["mobile"].ToString();
                    addr.Tel = msdr["tel"].ToString();
                    addr.Address = msdr["address"].ToString();
                    addr.Email = msdr["email"].ToString();
                    addr.Wechat = msdr["wechat"].ToString();
                    addr.Remark = msdr["remark"].ToString();
                    mcolAddr.Add(addr); 
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (msdr != null)
                {
                    if (!msdr.IsClosed)
                    {
                        msdr.Close();
                    }
                    msdr = null;
                }
                MysqlClass.CloseCnn();
            }
       }

        private void InitCtrls()
        {
            try
            {
                // Fills the category combo with the current owner's categories, sorted by name.
                string strSQL = "select category_id,category_name from supplier_category where owner_id=" + Var.gstrOwnerID + " order by category_name";
                SysFunction.cboLoadFromDB(cboCategory, strSQL, true);
                mcolAddr.Clear();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            AddNewRow();
        }


        private void imgDelete_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                System.Windows.Controls.Image img = sender as System.Windows.Controls.Image;
                string strAddrID = (img.Tag).ToString();
                // New rows are never assigned an AddrID here, so their Tag holds the type's
                // default value; a new row is matched by the clicked icon's row instead.
                if (strAddrID.Length <= 0) return;
                // Saved rows match on AddrID.
                int i, intAddrID=int.Parse(strAddrID);
                for (i = 0; i < mcolAddr.Count; i++)
                {
                    // New rows are compared by object identity with the clicked row's DataContext.
                    // Saved rows are compared by AddrID.
                    if (mcolAddr[i].IsNewAdded ? mcolAddr[i] == img.DataContext : mcolAddr[i].AddrID == intAddrID)
                    {
                        if(mcolAddr[i].IsNewAdded)
                        {
                            // Cancelling the confirmation leaves the loop, so nothing is removed.
                            if (MessageBox.Show(PblFunction.ReadTextFromLanguage("30020"), PblFunction.ReadTextFromLanguage("30021"), MessageBoxButton.OKCancel) != MessageBoxResult.OK) break;
                            mcolAddr.RemoveAt(i);
                        }
                        else
                        {
                            // A saved address still referenced elsewhere cannot be deleted. The
                            // handler stops with a message before the user is asked to confirm.
                            if (CustomerClass.IsUsingCustomerAddress(strAddrID))
                            {
                                MessageBox.Show(PblFunction.ReadTextFromLanguage("30234"));
                                return;
                            }
                            if (MessageBox.Show(PblFunction.ReadTextFromLanguage("30020"), PblFunction.ReadTextFromLanguage("30021"), MessageBoxButton.OKCancel) != MessageBoxResult.OK) break;
                            // The delete runs immediately, before Save and outside Save's
                            // transaction. The row leaves the grid only if the statement affected
                            // at least one row.
                            if (MysqlClass.ExecuteSQL("delete from customer_supplier_addr where address_id=" + strAddrID) <= 0) break;
                            mcolAddr.RemoveAt(i);
                            Supplier.Feedback(true);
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

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            Save();

        }


        /// <summary>
        /// Returns true when any other supplier of the current owner has the same name.
        /// ExecuteScalar yields the first column of the first matching row, so any match is
        /// non-null. In modify mode the supplier being edited is excluded by row_id, so keeping its
        /// own name is allowed. Database errors are shown and reported as false.
        /// </summary>
        private bool ExsitedSupplierName(int intOPType, string strSupplierName,  string strSupplierID)
        {
            bool blnResult = false;
            try
            {
                string strSQL = "select * from customer_supplier where cs_name=@cs_name and owner_id=@owner_id";
                MySqlCommand mscmd = new MySqlCommand();
                mscmd.Parameters.AddWithValue("@cs_name", strSupplierName);
                mscmd.Parameters.AddWithValue("@owner_id", Var.gstrOwnerID);
                if (intOPType == Mode.OPType.MODIFY)
                {
                    strSQL += " and row_id<>@row_id";
                    mscmd.Parameters.AddWithValue("@row_id", strSupplierID);
                }
                mscmd.CommandText = strSQL;
                mscmd.Connection = MysqlClass.Connection;
                object objValue = mscmd.ExecuteScalar();
                blnResult = (objValue != null && objValue != DBNull.Value);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnResult;
        }

        /// <summary>
        /// Returns the ID of the owner's category with this name, inserting the category first if
        /// none exists. The same command, with both parameters already bound, is reused for the
        /// insert. The new ID is then read back as the highest category_id for the owner. An empty
        /// name returns null, and so does a failed insert.
        /// </summary>
        public static string GetCategoryID(string strCategoryName)
        {
            string strCategoryID = null;
            try
            {
                if (strCategoryName.Length <= 0) return null;
                MySqlCommand mscmd = new MySqlCommand("select category_id from supplier_category where category_name=@category_name and owner_id=@owner_id", MysqlClass.Connection);
                mscmd.Parameters.AddWithValue("@category_name", strCategoryName);
                mscmd.Parameters.AddWithValue("@owner_id", Var.gstrOwnerID);
                object objValue = mscmd.ExecuteScalar();
                strCategoryID = (objValue == null || objValue == DBNull.Value) ? null : objValue.ToString();
                if (strCategoryID == null || strCategoryID.Length <= 0)
                {
                    mscmd.CommandText = "insert into supplier_category(owner_id,category_name) values(@owner_id,@category_name)";
                    if (mscmd.ExecuteNonQuery() > 0)
                    {
                        strCategoryID = MysqlClass.GetOneFieldValue("SELECT max(category_id) as maxid from supplier_category  where owner_id=" + Var.gstrOwnerID);
                    }

                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return strCategoryID;
        }

        private void Save()
        {
            // A strCategoryID of "-1" stands for no category. It is kept when the combo has no
            // selection and no typed text.
            String strSupplierName = null,  strCategoryID="-1", strInitDue=null, strDesc=null;
            MySqlTransaction transaction = null;
            // True once a transaction has been started, not once it has been committed. The
            // finally block uses it to decide between commit or rollback and a plain connection
            // close.
            bool blnCommited = false;
            bool blnFunctionSucced = false;
            try
            {
                // Returns with no change when SysFunction reports the supplier quota as exceeded.
                if (SysFunction.IsOverRestrictedQtyOfOthers("customer_supplier",true)) return;

                strSupplierName = txtSupplierName.Text.Trim();
                if (strSupplierName.Length <= 0)
                {
                    MessageBox.Show(PblFunction.ReadTextFromLanguage("30105"));
                    return;
                }
                // Name checks run before the transaction starts, so an early return here needs no
                // rollback.
                if (ExsitedSupplierName(mintOPType, strSupplierName, mstrSupplierID))
                {
                    MessageBox.Show(PblFunction.ReadTextFromLanguage("30235"));
                    return;
                }

                strInitDue = txtInitialDue.Text;
                // An empty initial due is saved as "0".
                if (strInitDue.Length <= 0) strInitDue = "0";
                strDesc = txtDesc.Text;

                Mouse.OverrideCursor = Cursors.Wait;
                btnSave.IsEnabled = false;
                MysqlClass.CloseCnn();
                transaction = MysqlClass.Connection.BeginTransaction();
                blnCommited = true;

                // A selected category is used directly. Text typed into the combo without a
                // matching selection is looked up or created by GetCategoryID.
                if (cboCategory.SelectedValue != null && cboCategory.SelectedValue.ToString().Length > 0) strCategoryID = cboCategory.SelectedValue.ToString();
                else if (cboCategory.Text.Trim().Length <= 0) strCategoryID = "-1";
                else strCategoryID = GetCategoryID(cboCategory.Text.Trim());

                // Addresses are written only after the supplier row is saved, because SaveAddr
                // needs that row's ID.
                if (PurchaseClass.SaveSupplier(transaction, mintOPType, strSupplierName, strCategoryID, strDesc, strInitDue, mstrSupplierID) > 0) blnFunctionSucced = SaveAddr(transaction, strSupplierName);
                else blnFunctionSucced = false;


                return;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return;
            }
            finally
            {
                Mouse.OverrideCursor = null;
                btnSave.IsEnabled = true;
                // Every return and exception in the try passes through here. A started transaction
                // is committed only when both the supplier and the addresses were saved, and it is
                // rolled back otherwise. After a successful save, add mode clears the form for
                // another entry, while other modes close the window.
                if (blnCommited)
                {
                    if (blnFunctionSucced)
                    {
                        transaction.Commit();
                        SysFunction.SetFlagOfSupplier(true);
                        MessageBox.Show(PblFunction.ReadTextFromLanguage("30014"));
                    }
                    else transaction.Rollback();
                    MysqlClass.CloseCnn();
                    if (blnFunctionSucced)
                    {
                        Supplier.Feedback(true);
                        if (mintOPType == Mode.OPType.ADD)
                        {
                            ClearCtrlsAfterSave();
                        }
                        else
                        {
                            Close();
                        }
                    }
                }
                else
                {
                    MysqlClass.CloseCnn();
                }
            }
        }


        /// <summary>
        /// Writes the address rows inside the caller's transaction and returns false on the first
        /// failed statement or on any exception. The caller then rolls back.
        /// </summary>
        private bool SaveAddr(MySqlTransaction transaction, string strSupplierName)
        {
            int i;
            string strSupplierID=null, strSQL;
            bool blnProcessContact = false, blnResult = false;
            try
            {
                // In add mode the new supplier's ID is read back by owner and name within the same
                // transaction, so the uncommitted insert is visible. Only rows whose type is 2 or
                // 3 match.
                if (mintOPType == Mode.OPType.ADD)
                {
                    strSQL = "select row_id from customer_supplier where owner_id=@owner_id and (type=" + 2.ToString() + " or type=" + 3.ToString() + ") and cs_name=@cs_name";
                    MySqlCommand mscmdID = new MySqlCommand(strSQL, MysqlClass.Connection, transaction);
                    mscmdID.Parameters.AddWithValue("@owner_id", Var.gstrOwnerID);
                    mscmdID.Parameters.AddWithValue("@cs_name", strSupplierName);
                    object objValue = mscmdID.ExecuteScalar();
                    strSupplierID = (objValue == null || objValue == DBNull.Value) ? null : objValue.ToString();
                    if (strSupplierID == null || strSupplierID.Length <= 0)
                    {
                        MessageBox.Show(PblFunction.ReadTextFromLanguage("30236"));
                        return false;
                    }
                }
                else if(mintOPType==Mode.OPType.MODIFY)
                {
                    strSupplierID = mstrSupplierID;
                }
                for (i = 0; i < mcolAddr.Count; i++)
                {

                    // Rows whose fields are all null or empty are skipped, so a blank row left in
                    // the grid is never written.
                    if ((mcolAddr[i].Contact != null && mcolAddr[i].Contact.Length > 0) || (mcolAddr[i].Mobile != null && mcolAddr[i].Mobile.Length > 0) || (mcolAddr[i].Tel != null && mcolAddr[i].Tel.Length > 0) || (mcolAddr[i].Wechat != null && mcolAddr[i].Wechat.Length > 0) || (mcolAddr[i].Email != null && mcolAddr[i].Email.Length > 0) || (mcolAddr[i].Address != null && mcolAddr[i].Address.Length > 0) || (mcolAddr[i].Remark != null && mcolAddr[i].Remark.Length > 0))
                    {
                        MySqlCommand mscmd = new MySqlCommand();
                        // In add mode every row is inserted. In modify mode only rows added in
                        // this session are inserted, and loaded rows are updated by AddrID.
                        if (mintOPType == Mode.OPType.ADD)
                        {
                            blnProcessContact = true;
                        }
                        else if(mintOPType==Mode.OPType.MODIFY)
                        {
                            blnProcessContact = mcolAddr[i].IsNewAdded;
                        }

                        if (blnProcessContact)
                        {
                            //save
                            strSQL = "insert customer_supplier_addr(customer_supplier_id,owner_id,contact,mobile,tel,wechat,email,address,remark) value(@customer_id,@owner_id,@contact,@mobile,@tel,@wechat,@email,@address,@remark)";
                            mscmd.CommandText = strSQL;
                            mscmd.Connection = MysqlClass.Connection;
                            mscmd.Transaction = transaction;
                            mscmd.Parameters.Add("@customer_id", MySqlDbType.Int32);
                            mscmd.Parameters.Add("@owner_id", MySqlDbType.Int32);
                            mscmd.Parameters.Add("@contact", MySqlDbType.VarString);
                            mscmd.Parameters.Add("@mobile", MySqlDbType.VarString);
                            mscmd.Parameters.Add("@tel", MySqlDbType.VarString);
                            mscmd.Parameters.Add("@wechat", MySqlDbType.VarString);
                            mscmd.Parameters.Add("@email", MySqlDbType.VarString);
                            mscmd.Parameters.Add("@address", MySqlDbType.VarString);
                            mscmd.Parameters.Add("@remark", MySqlDbType.VarString);

                            // Values are set by index, so their order must match the order in
                            // which the parameters were added above.
                            mscmd.Parameters[0].Value = strSupplierID;
                            mscmd.Parameters[1].Value = Var.gstrOwnerID;
                            mscmd.Parameters[2].Value = mcolAddr[i].Contact;
                            mscmd.Parameters[3].Value = mcolAddr[i].Mobile;
                            mscmd.Parameters[4].Value = mcolAddr[i].Tel;
                            mscmd.Parameters[5].Value = mcolAddr[i].Wechat;
                            mscmd.Parameters[6].Value = mcolAddr[i].Email;
                            mscmd.Parameters[7].Value = mcolAddr[i].Address;
                            mscmd.Parameters[8].Value = mcolAddr[i].Remark;


                            if (mscmd.ExecuteNonQuery() <= 0)
                            {
                                blnResult = false;
                                return blnResult;
                            }
                        }
                        else
                        {
                            strSQL = "update customer_supplier_addr set  contact=@contact,mobile=@mobile,tel=@tel,wechat=@wechat,email=@email,address=@address,remark=@remark  where address_id = @address_id";
                            mscmd.CommandText = strSQL;
                            mscmd.Connection = MysqlClass.Connection;
                            mscmd.Transaction = transaction;
                            mscmd.Parameters.Add("@contact", MySqlDbType.VarString);
                            mscmd.Parameters.Add("@mobile", MySqlDbType.VarString);
                            mscmd.Parameters.Add("@tel", MySqlDbType.VarString);
                            mscmd.Parameters.Add("@wechat", MySqlDbType.VarString);
                            mscmd.Parameters.Add("@email", MySqlDbType.VarString);
                            mscmd.Parameters.Add("@address", MySqlDbType.VarString);
                            mscmd.Parameters.Add("@remark", MySqlDbType.VarString);
                            mscmd.Parameters.Add("@address_id", MySqlDbType.Int32);


                            mscmd.Parameters[0].Value = mcolAddr[i].Contact;
                            mscmd.Parameters[1].Value = mcolAddr[i].Mobile;
                            mscmd.Parameters[2].Value = mcolAddr[i].Tel;
                            mscmd.Parameters[3].Value = mcolAddr[i].Wechat;
                            mscmd.Parameters[4].Value = mcolAddr[i].Email;
                            mscmd.Parameters[5].Value = mcolAddr[i].Address;
                            mscmd.Parameters[6].Value = mcolAddr[i].Remark;
                            mscmd.Parameters[7].Value = mcolAddr[i].AddrID;

                            // An update that changes zero rows is not a failure, so an address
                            // left unchanged does not abort the save. Only -1 is treated as an
                            // error.
                            if (mscmd.ExecuteNonQuery() == -1)
                            {
                                blnResult = false;
                                return blnResult;
                            }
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
        /// Resets the form for the next entry and leaves one blank address row, as add mode starts
        /// with.
        /// </summary>
        void ClearCtrlsAfterSave()
        {
            try
            {
                txtSupplierName.Text = "";
                cboCategory.SelectedIndex = -1;
                txtInitialDue.Text = "";
                txtDesc.Text = "";
                mcolAddr.Clear();
                AddNewRow();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void imgAdd_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            AddNewRow();
        }

        private void txtInitialDue_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            try
            {
                // Handled set to true discards the key. The initial due then accepts only decimal
                // input, limited to the configured number of amount decimals.
                e.Handled = PblFunction.AllowTextBoxDecimal(sender, e, Var.gSysParas.AmountDecimalPlaces, false);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }

   
    }
}
