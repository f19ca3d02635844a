/*
 * Shows and edits the current owner's company record in a window. On construction it uses the
 * global user's rights to decide whether Save and Cancel are visible, then fills the text boxes
 * from the owner row that matches the global owner id. Save validates the required fields and,
 * when the online-trial flag is set, checks that the name is not already taken. It then updates
 * that same row, passes the new name back to the owning MainWindow and closes. Each database step
 * calls MyClass.MysqlClass.CloseCnn before it starts and again in its finally block.
 */
using MySql.Data.MySqlClient;

using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;



namespace seltalor.Settings
{
    /// <summary>
    /// CompanySettingsWindow.xaml 的交互逻辑
    /// </summary>
    public partial class CompanySettingsWindow : Window
    {
        //constructor method-----------------
        public CompanySettingsWindow()
        {
            try
            {
                // InitializeComponent must run first, because Permission and LoadDataFromDB both
                // touch named controls. Any exception is only shown in a message box, so the
                // window can still open half filled.
                InitializeComponent();

                Permission();
                LoadDataFromDB();
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }
        private void Permission()
        {
            try
            {
                // Save and Cancel are shown when the user has the company-edit flag or is an
                // admin, each compared to 1. Otherwise both are collapsed, so the fields stay
                // visible but nothing can be stored.
                if (MyClass.Var.gUser.CompanyInfoEdit == 1 || MyClass.Var.gUser.IsAdmin ==1 )
                {
                    btnSave.Visibility = Visibility.Visible;
                    btnCancel.Visibility = Visibility.Visible;
                }
                else
                {
                    btnSave.Visibility = Visibility.Collapsed;
                    btnCancel.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }
        //-----------------------------------


        //private method--------------------
        private void LoadDataFromDB()
        {
            MySqlDataReader mdr = null;

            try
            {
                MyClass.MysqlClass.CloseCnn();

                // Selects the owner row for the global owner id. If no row matches, Read returns
                // false and every box keeps its initial text.
                MySqlCommand cmd = new MySqlCommand("select * from owner where owner_id=@owner_id", MyClass.MysqlClass.Connection);
                cmd.Parameters.AddWithValue("@owner_id", MyClass.Var.gstrOwnerID);
                mdr = cmd.ExecuteReader();

                if (mdr.Read())
                {
                    // owner_name is read without a DBNull check. The four optional columns are
                    // copied only when they are not NULL, so a NULL leaves that box as it was.
                    txtCompanyName.Text = mdr["owner_name"].ToString();

                    if (!(mdr["contact"] is DBNull))
                    {
                        txtContact.Text = mdr["contact"].ToString();
                    }
                    if (!(mdr["tel"] is DBNull))
                    {
                        txtTel.Text = mdr["tel"].ToString();
                    }
                    if (!(mdr["mobile"] is DBNull))
                    {
                        txtMobile.Text = mdr["mobile"].ToString();
                    }
                    if (!(mdr["address"] is DBNull))
                    {
                        txtAddress.Text = mdr["address"].ToString();
                    }
                }
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
            finally
            {
                // Closes the reader whether or not the query failed, before the closing CloseCnn
                // call.
                if (mdr != null)
                {
                    if (!mdr.IsClosed)
                    {
                        mdr.Close();
                    }
                    mdr = null;
                }

                MyClass.MysqlClass.CloseCnn();
            }
        }
        
        
        //event method----------------------
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            string strCompanyName;
            string strContact;
            string strTel;
            string strMobile;
            string strAddress;

            bool blnIsSaved = false;
            
            try
            {
                // Company name, contact and address are required and are checked in that order.
                // The first one that is empty after trimming shows its message and returns. The
                // finally block still runs, but the window stays open because blnIsSaved is false.
                strCompanyName = txtCompanyName.Text.Trim().ToString();
                if (strCompanyName.Length <= 0)
                {
                    MessageBox.Show(MyClass.PblFunction.ReadTextFromLanguage("30253")); 
                    return;
                }
                
                strContact = txtContact.Text.Trim().ToString();
                if (strContact.Length <= 0)
                {
                    MessageBox.Show(MyClass.PblFunction.ReadTextFromLanguage("30254"));
                    return;
                }
                
                strAddress = txtAddress.Text.Trim().ToString();
                if (strAddress.Length <= 0)
                {
                    MessageBox.Show(MyClass.PblFunction.ReadTextFromLanguage("30255"));
                    return;
                }


                MyClass.MysqlClass.CloseCnn();

                //如果是在线试用，不能使用已经被注册的公司名。
                //If it is online trial, we cannot use the company name which is registered.
                if (MyClass.Var.gblnIsUsingOnlineTrial)
                {
                    // Counts other owners already using this name, and any count above zero
                    // rejects the save. The current owner's id is excluded, so keeping its own
                    // name passes, while a name held by another owner does not.
                    MySqlCommand cmdCheck = new MySqlCommand("select count(*) from owner where owner_id!=@owner_id and owner_name=@owner_name", MyClass.MysqlClass.Connection);
                    cmdCheck.Parameters.AddWithValue("@owner_id", MyClass.Var.gstrOwnerID);
                    cmdCheck.Parameters.AddWithValue("@owner_name", strCompanyName);

                    if (Convert.ToInt32(cmdCheck.ExecuteScalar()) > 0)
                    {
                        MessageBox.Show(MyClass.PblFunction.ReadTextFromLanguage("30256"));
                        return;
                    }
                }


                // Telephone and mobile are optional and are stored trimmed, possibly empty.
                strTel = txtTel.Text.Trim().ToString(); 
                strMobile = txtMobile.Text.Trim().ToString();

                MySqlCommand cmd = new MySqlCommand("update owner set owner_name=@owner_name,contact=@contact,mobile=@mobile,tel=@tel,address=@address where owner_id=@owner_id", MyClass.MysqlClass.Connection);
                cmd.Parameters.AddWithValue("@owner_name", strCompanyName);
                cmd.Parameters.AddWithValue("@contact", strContact);
                cmd.Parameters.AddWithValue("@mobile", strMobile);
                cmd.Parameters.AddWithValue("@tel", strTel);
                cmd.Parameters.AddWithValue("@address", strAddress);
                cmd.Parameters.AddWithValue("@owner_id", MyClass.Var.gstrOwnerID);

                // On success the window's Owner is cast to MainWindow and receives the new name
                // through FeedbackCompanySettings, before the saved flag is set and the
                // confirmation is shown.
                if (cmd.ExecuteNonQuery() >= 0)
                {
                    (Owner as MainWindow).FeedbackCompanySettings(strCompanyName);

                    blnIsSaved = true;

                    MessageBox.Show(MyClass.PblFunction.ReadTextFromLanguage("30014"));
                }
            }
            catch (Exception exp)
            {  
                MessageBox.Show(exp.Message);
            }
            finally
            {
                MyClass.MysqlClass.CloseCnn();

                // Closing waits until finally so it happens after CloseCnn. It happens only when
                // the update path finished; validation returns and exceptions leave the window
                // open.
                if (blnIsSaved == true)
                {
                    this.Close();
                }
            }
        }
        //-----------------------------------
    
    
    }
}
