/*
 * Backs a WPF window for adding, changing or viewing one customer record and its list of contact
 * addresses, all stored in MySQL. A caller constructs the window and then calls ReceiveData with a
 * mode and, except when adding, a customer id. ReceiveData loads the customer row and its address
 * rows into the controls and into the shared observable address list that the grid shows. Save
 * checks the input and writes the customer and every non-empty address row inside one transaction,
 * then commits or rolls back. Deleting a saved address is different: it goes to the database at
 * once.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace seltalor.Sale
{
    /// <summary>
    /// CustomerSetupWindow.xaml 的交互逻辑
    /// </summary>
    public partial class CustomerSetupWindow : Window
    {
        /// <summary>
        /// Set by ReceiveData and read later by LoadAddr, Save and SaveAddr, so ReceiveData must
        /// run before the user saves or the address rows are built.
        /// </summary>
        int mintOPType;//1:new 2:modify 3:view
        /// <summary>
        /// Row id of the customer being changed or viewed; it stays null in add mode, where Save
        /// passes it to SaveCustomer unchanged.
        /// </summary>
        string mstrCustomerID;
        /// <summary>
        /// InitCtrls fills the combo boxes here, so they already hold their choices when
        /// ReceiveData later selects stored values in them; any error is shown in a message box and
        /// the window is still created.
        /// </summary>
        public CustomerSetupWindow()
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

        /// <summary>
        /// Setting ItemsSource to null first makes the grid drop its binding, so assigning the same
        /// collection again forces it to rebuild its rows.
        /// </summary>
        private void ShowGrid()
        {
            try
            {
                grd.ItemsSource = null;
                grd.ItemsSource = mcolAddr;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);

            }
        }

        /// <summary>
        /// A blank row flagged as new: SaveAddr inserts such rows, and the delete handler removes
        /// them from the list only, without touching the database.
        /// </summary>
        private void AddNewRow()
        {
            MyClass.AddressClasss AddressClasss = new MyClass.AddressClasss();
            AddressClasss.IsNewAdded = true;
            AddressClasss.IsVisibleDeleteBtn = true;
            mcolAddr.Add(AddressClasss);
        }

        /// <summary>
        /// Entry point after construction: it prepares the window for one mode and the given
        /// customer id. An unknown mode returns before the title, the button visibility or the grid
        /// binding are set; strCustomerID is ignored in add mode.
        /// </summary>
        public void ReceiveData(int intOPType, string strCustomerID = null)
        {
            string strTitle;
            try
            {
                // Must be stored before LoadAddr runs, because LoadAddr reads it to decide whether
                // each loaded row shows its delete button.
                this.mintOPType = intOPType;
                // The list is static and shared by every instance of this window, so rows from an
                // earlier use are cleared before this mode fills it.
                mcolAddr.Clear();
                if (intOPType == Mode.OPType.ADD)//new
                {
                    AddNewRow();
                    strTitle = MyClass.PblFunction.ReadTextFromLanguage("30318");
                }
                else if (intOPType == Mode.OPType.MODIFY)
                {
                    strTitle = MyClass.PblFunction.ReadTextFromLanguage("30319");
                    this.mstrCustomerID = strCustomerID;
                    // In modify and view modes the header fields are filled first, then the
                    // address rows; both read by the same customer id.
                    LoadCustomerInfo(strCustomerID);
                    LoadAddr(strCustomerID);
                }
                else if (intOPType == Mode.OPType.VIEW)//view
                {
                    strTitle = MyClass.PblFunction.ReadTextFromLanguage("30320");
                    this.mstrCustomerID = strCustomerID;
                    LoadCustomerInfo(strCustomerID);
                    LoadAddr(strCustomerID);
                }
                else
                {
                    return;
                }
                // Add and Save buttons follow the mode; only view mode hides them.
                SetCtrlsVisible(intOPType);
                this.Title = strTitle;
                grd.ItemsSource = mcolAddr;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Visibility.Hidden keeps the buttons' layout space in view mode, so the window layout
        /// does not shift between modes.
        /// </summary>
        private void SetCtrlsVisible(int intOPType)
        {
            try
            {
                if (intOPType == Mode.OPType.VIEW)//view
                {
                    btnAdd.Visibility = System.Windows.Visibility.Hidden;
                    btnSave.Visibility = btnAdd.Visibility;
                }
                else
                {
                    btnAdd.Visibility = System.Windows.Visibility.Visible;
                    btnSave.Visibility = btnAdd.Visibility;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Reads one customer_supplier row by row_id through a parameterized query and copies its
        /// fields into the controls; when no row matches, the controls keep their current values.
        /// It calls CloseCnn before using MysqlClass.Connection and again in finally.
        /// </summary>
        private void LoadCustomerInfo(string strCustomerID)
        {
            MySql.Data.MySqlClient.MySqlDataReader MyDR = null;
            try
            {
                MyClass.MysqlClass.CloseCnn();
                MySql.Data.MySqlClient.MySqlCommand MyCmd = new MySql.Data.MySqlClient.MySqlCommand("select * from customer_supplier where row_id=@row_id", MyClass.MysqlClass.Connection);
                MyCmd.Parameters.AddWithValue("@row_id", strCustomerID);
                MyDR = MyCmd.ExecuteReader();
                if (MyDR.Read())
                {
                    txtCustomerName.Text = MyDR["cs_name"].ToString();

                    // A NULL category leaves the combo box at whatever it already shows.
                    if (MyDR["category_id"] is System.DBNull == false)
                    {
                        cboCategory.SelectedValue = MyDR["category_id"].ToString();
                    }

                    // Rounded to the system's amount decimal places, e.g. 12.3456 with 2 places
                    // shows 12.35. A NULL or empty value makes decimal.Parse throw, and the catch
                    // shows the error, so the fields after this one stay unfilled.
                    txtInitialDue.Text = Math.Round(decimal.Parse(MyDR["initial_due"].ToString()), MyClass.Var.gSysParas.AmountDecimalPlaces).ToString();
                    cboPriceLevel.SelectedValue = MyDR["price_level_id"].ToString();
                    // Called directly so the price-level-dependent controls are shown or hidden
                    // before the code below fills one of them; the SelectionChanged handler would
                    // also call it.
                    SetVisiblity();
                    // Price level id 3 stores its value in price_level_for_not_set; every other
                    // level uses discount_rate_percentage, matching which control SetVisiblity has
                    // just made visible.
                    if (int.Parse(MyDR["price_level_id"].ToString()) == 3)
                    {
                        cboPriceLevelForNotSet.SelectedValue = MyDR["price_level_for_not_set"].ToString();
                    }
                    else
                    {
                        txtDiscount.Text = MyDR["discount_rate_percentage"].ToString();
                    }
                    txtDesc.Text = MyDR["description"].ToString();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // The reader is closed even when reading failed, before the connection is
                // released.
                if (MyDR != null)
                {
                    if (!MyDR.IsClosed)
                    {
                        MyDR.Close();

                    }
                    MyDR = null;
                }
                MyClass.MysqlClass.CloseCnn();
            }
        }

        /// <summary>
        /// Replaces the address list with every stored address of the customer, ordered by
        /// address_id. Each row is marked as not new, so SaveAddr updates it by AddrID instead of
        /// inserting it.
        /// </summary>
        private void LoadAddr(string strCustomerID)
        {
            MySql.Data.MySqlClient.MySqlDataReader MyDR = null;
            try
            {
                MyClass.MysqlClass.CloseCnn();
                MySql.Data.MySqlClient.MySqlCommand MyCmd = new MySql.Data.MySqlClient.MySqlCommand("select * from customer_supplier_addr where customer_supplier_id=@customer_id order by address_id ", MyClass.MysqlClass.Connection);
                MyCmd.Parameters.AddWithValue("@customer_id", strCustomerID);
                MyDR = MyCmd.ExecuteReader();
                // Cleared only after the query has run, so a failing query leaves the list as
                // ReceiveData already cleared it.
                mcolAddr.Clear();
                while (MyDR.Read())
                {
                    MyClass.AddressClasss AddressClasss = new MyClass.AddressClasss();
                    AddressClasss.IsNewAdded = false;
                    // In view mode no row offers a delete button, matching the hidden Add and Save
                    // buttons.
                    AddressClasss.IsVisibleDeleteBtn = mintOPType == Mode.OPType.VIEW ? false : true;
                    // AddrID is the key that the delete handler and the update statement in
                    // SaveAddr use to find this row.
                    AddressClasss.AddrID = int.Parse(MyDR["address_id"].ToString());
                    AddressClasss.Contact = MyDR["contact"].ToString();
                    AddressClasss.Mobile = MyDR["mobile"].ToString();
                    AddressClasss.Tel = MyDR["tel"].ToString();
                    AddressClasss.Address = MyDR["address"].ToString();
                    AddressClasss.Email = MyDR["email"].ToString();
                    AddressClasss.Wechat = MyDR["wechat"].ToString();
                    AddressClasss.Remark = MyDR["remark"].ToString();
                    mcolAddr.Add(AddressClasss);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (MyDR != null)
                {
                    if (!MyDR.IsClosed)
                    {
                        MyDR.Close();

                    }
                    MyDR = null;
                }
                MyClass.MysqlClass.CloseCnn();
            }
        }

        /// <summary>
        /// Fills the category combo with the owner's categories sorted by name, and binds the price
        /// level combo to the global price level list with its first entry selected. It also builds
        /// a second price level list for cboPriceLevelForNotSet.
        /// </summary>
        private void InitCtrls()
        {
            try
            {
                MyClass.MysqlClass.CloseCnn();
                string strSql;
                strSql = "select category_id,category_name from customer_category where owner_id=" + MyClass.Var.gstrOwnerID + " order by category_name";
                MyClass.SysFunction.cboLoadFromDB(cboCategory, strSql, true, false, 0);

                cboPriceLevel.ItemsSource = MyClass.Var.glstPriceLevel;
                cboPriceLevel.SelectedIndex = 0;

                // This second list copies every price level except id 3 and skips entries whose id
                // is null; a non-numeric id makes int.Parse throw, and the catch shows the error.
                System.Collections.Generic.List<MyClass.IDTextClass> lstTemp = new System.Collections.Generic.List<MyClass.IDTextClass>();
                for (int i = 0; i < MyClass.Var.glstPriceLevel.Count; i++)
                {
                    if (MyClass.Var.glstPriceLevel[i].id != null && (int.Parse(MyClass.Var.glstPriceLevel[i].id) != 3))
                    {
                        lstTemp.Add(MyClass.Var.glstPriceLevel[i]);
                    }

                }
                cboPriceLevelForNotSet.ItemsSource = lstTemp;
                // Preselects value 2. Save reads this combo only while it is visible, that is,
                // while price level 3 is chosen.
                cboPriceLevelForNotSet.SelectedValue = 2;

                // Clears the shared static address list so a newly built window starts with no
                // rows until ReceiveData fills it.
                mcolAddr.Clear();

                // The discount panel is shown only when gintCurLanguageID is 0; otherwise it is
                // collapsed and takes no space.
                if (MyClass.Var.gintCurLanguageID == 0)
                {
                    spDiscount.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    spDiscount.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                MyClass.MysqlClass.CloseCnn();

            }
        }

        /// <summary>
        /// Empty Loaded handler; all setup happens in the constructor and in ReceiveData.
        /// </summary>
        private void uc_Loaded(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Appends a blank new address row; the grid shows it at once because the list is an
        /// ObservableCollection.
        /// </summary>
        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            AddNewRow();
        }
        /// <summary>
        /// Static, so every instance of this window shares this single list; ReceiveData, InitCtrls
        /// and ClearCtrlsAfterSave clear it.
        /// </summary>
        private static System.Collections.ObjectModel.ObservableCollection<MyClass.AddressClasss> mcolAddr = new System.Collections.ObjectModel.ObservableCollection<MyClass.AddressClasss>();

        /// <summary>
        /// Handles the delete icon in an address row; the icon's Tag holds the address id. A new
        /// row is removed from the list after confirmation. For a saved row the handler refuses
        /// while the address is in use, asks for confirmation, and then deletes the database row at
        /// once, independent of Save.
        /// </summary>
        private void imgDelete_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                string strTag;
                int i;
                int intID;
                strTag = (sender as Image).Tag.ToString();
                // An empty Tag means there is no id to act on, so nothing happens.
                if (strTag.Length <= 0)
                {
                    return;
                }
                // A non-numeric Tag makes int.Parse throw; the catch shows the error and the list
                // is unchanged.
                intID = int.Parse(strTag);
                MyClass.MysqlClass.CloseCnn();
                for (i = 0; i < mcolAddr.Count; i++)
                {
                    // A new row is the one whose icon was clicked; saved rows match by id.
                    if (mcolAddr[i].IsNewAdded ? mcolAddr[i] == (sender as Image).DataContext : mcolAddr[i].AddrID == intID)
                    {
                        // Unsaved rows exist only in the list, so removing them needs no database
                        // call; Cancel keeps the row.
                        if (mcolAddr[i].IsNewAdded == true)
                        {
                            if (MessageBox.Show(MyClass.PblFunction.ReadTextFromLanguage("30020"), MyClass.PblFunction.ReadTextFromLanguage("30021"), System.Windows.MessageBoxButton.OKCancel) == System.Windows.MessageBoxResult.OK)
                            {
                                mcolAddr.RemoveAt(i);
                            }
                            break;
                        }
                        // An address that IsUsingCustomerAddress reports as in use is kept; the
                        // handler shows a message and stops before asking for confirmation.
                        if (MyClass.CustomerClass.IsUsingCustomerAddress(strTag) == true)
                        {
                            MessageBox.Show(MyClass.PblFunction.ReadTextFromLanguage("30234"));
                            return;
                        }
                        if (MessageBox.Show(MyClass.PblFunction.ReadTextFromLanguage("30020"), MyClass.PblFunction.ReadTextFromLanguage("30021"), System.Windows.MessageBoxButton.OKCancel) != System.Windows.MessageBoxResult.OK)
                        {
                            break;
                        }
                        // If the delete affects no rows, the loop stops and the row stays in the
                        // list, so the list never drops a row the database still holds.
                        if (MyClass.MysqlClass.ExecuteSQL("delete from customer_supplier_addr where address_id=" + strTag) <= 0)
                        {
                            break;
                        }
                        mcolAddr.RemoveAt(i);

                        // Calls Sale.Customer.Feedback(true) only after a stored address is really
                        // deleted, not when an unsaved row is removed.
                        seltalor.Sale.Customer.Feedback(true);
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                MyClass.MysqlClass.CloseCnn();
            }
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            Save();

        }

        /// <summary>
        /// Reports whether another customer of the same owner already uses this name. In modify
        /// mode the customer's own row is excluded, so saving without renaming is not a duplicate.
        /// If the query throws, the result stays false and Save goes on.
        /// </summary>
        private bool ExsitedCustomerName(int intOPType, string strCustomerName, string strCustomerID)
        {
            bool blnRtn = false;
            try
            {
                string strSql;

                strSql = "select * from customer_supplier where cs_name=" + MyClass.PblFunction.SngQuote(strCustomerName) + " and owner_id=" + MyClass.Var.gstrOwnerID;

                if (intOPType == Mode.OPType.MODIFY)//modify
                {
                    strSql = strSql + " and row_id<>" + strCustomerID;
                }
                blnRtn = MyClass.MysqlClass.ExistedData(strSql);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnRtn;
        }

        /// <summary>
        /// 获取分类ID，如果不存在就增加分类
        /// </summary>
        /// <param name="strCategoryName"></param>
        /// <returns></returns>
        public static string  GetCategoryID(string strCategoryName)
        {
            // Finds the category by name for the current owner and, when none exists, inserts it
            // and reads back the owner's highest category_id as its id. An empty name returns
            // null; if the insert adds no row, the empty lookup result is returned.
            string strID = null;
            try
            {
                if(strCategoryName.Length<=0)
                {
                    return null;
                }
                strID = MyClass.MysqlClass.GetOneFieldValue("select category_id from customer_category where category_name=" + MyClass.PblFunction.SngQuote(strCategoryName) + " and owner_id=" + MyClass.Var.gstrOwnerID);
                if(strID==null || strID.Length<=0)
                {
                    if(MyClass.MysqlClass.ExecuteSQL("insert into customer_category(owner_id,category_name) values(" + MyClass.Var.gstrOwnerID  + "," + MyClass.PblFunction.SngQuote(strCategoryName) + ")")>0)
                    {
                        // Takes the highest category_id of this owner as the id of the row just
                        // inserted.
                        strID = MyClass.MysqlClass.GetOneFieldValue("SELECT max(category_id) as maxid from customer_category  where owner_id=" + MyClass.Var.gstrOwnerID );
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return strID;
        }

        /// <summary>
        /// Checks the input in a fixed order before anything is written: the quantity limit from
        /// IsOverRestrictedQtyOfOthers, a non-empty name, a unique name, then a chosen price level.
        /// Each failed check returns with no transaction started. After that, one transaction
        /// covers the customer row and all address rows, and the finally block commits or rolls it
        /// back.
        /// </summary>
        private void Save()
        {
            string strCustomerName;
            string strCategoryID = null;
            string strPriceLevelID = null;
            // Stays "0" unless cboPriceLevelForNotSet is visible, that is, unless price level 3 is
            // chosen.
            string strPriceLevelForNotSet = "0";
            string strDiscount;
            string strInitialDue;
            string strDesc;
            string strBankAcctNo;
            string strBankName;
            string strBankAcctName;
            string strId;
            MySql.Data.MySqlClient.MySqlTransaction MyTrans = null;
            bool blnErr = false;
            bool blnStartTrans = false;
            try
            {
                if (MyClass.SysFunction.IsOverRestrictedQtyOfOthers("customer_supplier", true))
                {
                    return;
                }
                strCustomerName = txtCustomerName.Text.Trim();
                if (strCustomerName.Length <= 0)
                {
                    MessageBox.Show(MyClass.PblFunction.ReadTextFromLanguage("30240"));
                    return;
                }
                if (ExsitedCustomerName(mintOPType, strCustomerName, mstrCustomerID) == true)
                {
                    MessageBox.Show(MyClass.PblFunction.ReadTextFromLanguage("30241"));
                    return;
                }
                if (cboPriceLevel.SelectedValue == null || cboPriceLevel.SelectedValue.ToString().Length <= 0)
                {
                    MessageBox.Show(MyClass.PblFunction.ReadTextFromLanguage("30242"));
                    return;
                }
                MyClass.MysqlClass.CloseCnn();

                if (cboPriceLevel.SelectedValue != null)
                {
                    strPriceLevelID = cboPriceLevel.SelectedValue.ToString();
                }
                // The discount defaults to "100.00" when its box is hidden or left blank.
                strDiscount = "100.00";
                if (txtDiscount.Visibility == System.Windows.Visibility.Visible)
                {
                    strDiscount = txtDiscount.Text;
                    if (strDiscount.Length <= 0)
                    {
                        strDiscount = "100.00";
                    }
                }
                if (cboPriceLevelForNotSet.Visibility == System.Windows.Visibility.Visible)
                {
                    // A null selection here throws before the transaction starts; the catch shows
                    // the error and finally only releases the connection.
                    strPriceLevelForNotSet = cboPriceLevelForNotSet.SelectedValue.ToString();
                }


                // A blank initial due is saved as "0".
                strInitialDue = txtInitialDue.Text;
                if (strInitialDue.Length <= 0)
                {
                    strInitialDue = "0";
                }
                strDesc = txtDesc.Text;
                strBankAcctNo = null;
                strBankName = null;
                strBankAcctName = null;
                strId = null;
                // Wait cursor and disabled Save button block double submission; finally restores
                // both on every path.
                Mouse.OverrideCursor = Cursors.Wait;
                btnSave.IsEnabled = false;
                // blnStartTrans tells finally that this transaction exists and must be committed
                // or rolled back.
                MyTrans = MyClass.MysqlClass.Connection.BeginTransaction();
                blnStartTrans = true;

                //保存客户分类
                if(cboCategory.SelectedValue!=null && cboCategory.SelectedValue.ToString().Length > 0)
                {
                    strCategoryID = cboCategory.SelectedValue.ToString();
                }
                else if(cboCategory.Text.Trim().Length<=0)
                {
                    strCategoryID = null;
                }
                else
                {
                    strCategoryID = GetCategoryID(cboCategory.Text.Trim());
                }
                
                // blnErr becomes true only on success: SaveCustomer reported at least one affected
                // row and either SaveAddr returned true or there were no address rows. An
                // exception leaves it false, which leads to a rollback.
                if (MyClass.CustomerClass.SaveCustomer(MyTrans, mintOPType, strCustomerName, strCategoryID, strPriceLevelID, strPriceLevelForNotSet, strDiscount,
                                strDesc, strInitialDue, strBankAcctNo, strBankName, strBankAcctName, strId, mstrCustomerID) > 0)
                {
                    if (mcolAddr.Count > 0)
                    {
                        blnErr = SaveAddr(MyTrans, strCustomerName);
                    }
                    else
                    {
                        blnErr = true;
                    }
                }
                else
                {
                    blnErr = false;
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
                if (blnStartTrans == true)
                {
                    // Commit happens only when blnErr is true; any other outcome rolls back both
                    // the customer row and the address rows.
                    if (blnErr == true)
                    {
                        MyTrans.Commit();
                        seltalor.MyClass.SysFunction.SetFlagOfCustomer(true);
                        MessageBox.Show(MyClass.PblFunction.ReadTextFromLanguage("30014"));
                    }
                    else
                    {
                        MyTrans.Rollback();
                    }
                    MyClass.MysqlClass.CloseCnn();
                    if (blnErr == true)
                    {
                        Sale.Customer.Feedback(true);
                        // After a successful add, the window is cleared for the next new customer.
                        // After a successful modify it closes, since its loaded state is now
                        // saved.
                        if (mintOPType == Mode.OPType.ADD)
                        {
                            ClearCtrlsAfterSave();
                        }
                        else
                        {
                            this.Close();
                        }
                    }
                }
                else
                {
                    MyClass.MysqlClass.CloseCnn();
                }

            }
        }

        /// <summary>
        /// Writes the address rows for the saved customer within the caller's transaction and
        /// returns true only if all writes succeed; an exception returns false. In add mode the new
        /// customer's row_id is looked up by owner, type 1 and name; in modify mode mstrCustomerID
        /// is used. strAddressID holds this customer id.
        /// </summary>
        private bool SaveAddr(MySql.Data.MySqlClient.MySqlTransaction transaction, string strCustomerName)
        {
            int i;
            string strSql;
            string strAddressID = null;
            bool blnRtn = false;
            bool blnNew = false;
            try
            {

                if (mintOPType == Mode.OPType.ADD)
                {
                    strSql = "select row_id from customer_supplier where owner_id= " + MyClass.Var.gstrOwnerID + " and type=" + 1.ToString() + " and cs_name=" + MyClass.PblFunction.SngQuote(strCustomerName);
                    strAddressID = MyClass.MysqlClass.GetOneFieldValue(strSql);
                    // A null lookup result makes .Length throw; the catch then returns false, and
                    // Save rolls back.
                    if (strAddressID.Length <= 0)
                    {
                        MessageBox.Show(MyClass.PblFunction.ReadTextFromLanguage("30243"));
                        return false;
                    }
                }
                else if (mintOPType == Mode.OPType.MODIFY)
                {
                    strAddressID = mstrCustomerID;
                }
                for (i = 0; i < mcolAddr.Count; i++)
                {
                    // A row is written only if at least one of its seven fields is non-empty; a
                    // blank row, such as the one AddNewRow adds, is skipped.
                    if ((mcolAddr[i].Contact != null && mcolAddr[i].Contact.Length > 0) ||
                        (mcolAddr[i].Mobile != null && mcolAddr[i].Mobile.Length > 0) ||
                        (mcolAddr[i].Tel != null && mcolAddr[i].Tel.Length > 0) ||
                         (mcolAddr[i].Wechat != null && mcolAddr[i].Wechat.Length > 0) ||
                          (mcolAddr[i].Email != null && mcolAddr[i].Email.Length > 0) ||
                           (mcolAddr[i].Address != null && mcolAddr[i].Address.Length > 0) ||
                        (mcolAddr[i].Remark != null && mcolAddr[i].Remark.Length > 0)
                        )
                    {
                        MySql.Data.MySqlClient.MySqlCommand MyCmd = new MySql.Data.MySqlClient.MySqlCommand();
                        if (mintOPType == Mode.OPType.ADD)
                        {
                            // In add mode every row is inserted; in modify mode only rows flagged
                            // IsNewAdded are inserted and the others are updated by AddrID.
                            blnNew = true;//因为添加的时候录入的客户地址是新的
                        }
                        else if (mintOPType == Mode.OPType.MODIFY)
                        {
                            blnNew = mcolAddr[i].IsNewAdded;
                        }
                        if (blnNew == true)
                        {
                            strSql = "insert customer_supplier_addr(customer_supplier_id,owner_id,contact,mobile,tel,wechat,email,address,remark)" +
                                    " value(@customer_id,@owner_id,@contact,@mobile,@tel,@wechat,@email,@address,@remark)";
                            MyCmd.CommandText = strSql;
                            MyCmd.Connection = MyClass.MysqlClass.Connection;
                            MyCmd.Transaction = transaction;
                            MyCmd.Parameters.Add("@customer_id", MySql.Data.MySqlClient.MySqlDbType.Int32);
                            MyCmd.Parameters.Add("@owner_id", MySql.Data.MySqlClient.MySqlDbType.Int32);
                            MyCmd.Parameters.Add("@contact", MySql.Data.MySqlClient.MySqlDbType.VarString);
                            MyCmd.Parameters.Add("@mobile", MySql.Data.MySqlClient.MySqlDbType.VarString);
                            MyCmd.Parameters.Add("@tel", MySql.Data.MySqlClient.MySqlDbType.VarString);
                            MyCmd.Parameters.Add("@wechat", MySql.Data.MySqlClient.MySqlDbType.VarString);
                            MyCmd.Parameters.Add("@email", MySql.Data.MySqlClient.MySqlDbType.VarString);
                            MyCmd.Parameters.Add("@address", MySql.Data.MySqlClient.MySqlDbType.VarString);
                            MyCmd.Parameters.Add("@remark", MySql.Data.MySqlClient.MySqlDbType.VarString);
                            // Values are set by index, so their order must match the order in
                            // which the parameters were added above.
                            MyCmd.Parameters[0].Value = strAddressID;
                            MyCmd.Parameters[1].Value = MyClass.Var.gstrOwnerID;
                            MyCmd.Parameters[2].Value = mcolAddr[i].Contact;
                            MyCmd.Parameters[3].Value = mcolAddr[i].Mobile;
                            MyCmd.Parameters[4].Value = mcolAddr[i].Tel;
                            MyCmd.Parameters[5].Value = mcolAddr[i].Wechat;
                            MyCmd.Parameters[6].Value = mcolAddr[i].Email;
                            MyCmd.Parameters[7].Value = mcolAddr[i].Address;
                            MyCmd.Parameters[8].Value = mcolAddr[i].Remark;
                            // An insert that affects no row fails the whole save.
                            if (MyCmd.ExecuteNonQuery() <= 0)
                            {
                                blnRtn = false;
                                return false;
                            }
                            continue;
                        }
                        strSql = "update customer_supplier_addr set  contact=@contact,mobile=@mobile,tel=@tel,wechat=@wechat,email=@email,address=@address,remark=@remark " +
                             " where address_id = @address_id";
                        MyCmd.CommandText = strSql;
                        MyCmd.Connection = MyClass.MysqlClass.Connection;
                        MyCmd.Transaction = transaction;
                        MyCmd.Parameters.Add("@contact", MySql.Data.MySqlClient.MySqlDbType.VarString);
                        MyCmd.Parameters.Add("@mobile", MySql.Data.MySqlClient.MySqlDbType.VarString);
                        MyCmd.Parameters.Add("@tel", MySql.Data.MySqlClient.MySqlDbType.VarString);
                        MyCmd.Parameters.Add("@wechat", MySql.Data.MySqlClient.MySqlDbType.VarString);
                        MyCmd.Parameters.Add("@email", MySql.Data.MySqlClient.MySqlDbType.VarString);
                        MyCmd.Parameters.Add("@address", MySql.Data.MySqlClient.MySqlDbType.VarString);
                        MyCmd.Parameters.Add("@remark", MySql.Data.MySqlClient.MySqlDbType.VarString);
                        MyCmd.Parameters.Add("@address_id", MySql.Data.MySqlClient.MySqlDbType.Int32);
                        MyCmd.Parameters[0].Value = mcolAddr[i].Contact;
                        MyCmd.Parameters[1].Value = mcolAddr[i].Mobile;
                        MyCmd.Parameters[2].Value = mcolAddr[i].Tel;
                        MyCmd.Parameters[3].Value = mcolAddr[i].Wechat;
                        MyCmd.Parameters[4].Value = mcolAddr[i].Email;
                        MyCmd.Parameters[5].Value = mcolAddr[i].Address;
                        MyCmd.Parameters[6].Value = mcolAddr[i].Remark;
                        MyCmd.Parameters[7].Value = mcolAddr[i].AddrID;
                        // Only -1 counts as failure here, so an update that matches no row (0)
                        // still lets the save go on.
                        if (MyCmd.ExecuteNonQuery() == -1)
                        {
                            blnRtn = false;
                            return false;
                        }

                    }
                }
                blnRtn = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnRtn;
        }
        /// <summary>
        /// Resets the fields for entering another customer and leaves one blank address row. The
        /// price level, the discount choice for level 3 and the description keep their values.
        /// </summary>
        private void ClearCtrlsAfterSave()
        {
            try
            {
                txtCustomerName.Text = "";
                cboCategory.SelectedIndex = -1;
                txtInitialDue.Text = "";
                txtDiscount.Text = "100.00";
                mcolAddr.Clear();
                AddNewRow();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Same as the Add button: appends a blank new address row.
        /// </summary>
        private void imgAdd_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            AddNewRow();
        }

        /// <summary>
        /// Price level id 3 shows cboPriceLevelForNotSet and hides the discount box and its label;
        /// any other level does the opposite. With no selection nothing changes, and a non-numeric
        /// value makes int.Parse throw, which the catch shows.
        /// </summary>
        private void SetVisiblity()
        {
            try
            {
                if (cboPriceLevel.SelectedValue != null)
                {
                    if (int.Parse(cboPriceLevel.SelectedValue.ToString()) == 3)
                    {
                        cboPriceLevelForNotSet.Visibility = System.Windows.Visibility.Visible;
                        txtDiscountPercentage.Visibility = System.Windows.Visibility.Collapsed;
                        txtDiscount.Visibility = System.Windows.Visibility.Collapsed;
                    }
                    else
                    {
                        cboPriceLevelForNotSet.Visibility = System.Windows.Visibility.Collapsed;
                        txtDiscountPercentage.Visibility = System.Windows.Visibility.Visible;
                        txtDiscount.Visibility = System.Windows.Visibility.Visible;
                    }
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void cboPriceLevel_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SetVisiblity();
        }

        /// <summary>
        /// AllowTextBoxDecimal's result becomes e.Handled, so a true result suppresses the key; the
        /// discount is limited to 2 decimal places.
        /// </summary>
        private void txtDiscount_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                e.Handled = MyClass.PblFunction.AllowTextBoxDecimal(sender, e, 2, false);
            }
            catch (Exception ex)
            {

                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Limited to AmountDecimalPlaces, the same precision LoadCustomerInfo uses when it rounds
        /// the stored initial due.
        /// </summary>
        private void txtInitialDue_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                e.Handled = MyClass.PblFunction.AllowTextBoxDecimal(sender, e, MyClass.Var.gSysParas.AmountDecimalPlaces, false);
            }
            catch (Exception ex)
            {

                MessageBox.Show(ex.Message);
            }

        }
    }
}
