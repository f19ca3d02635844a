/*
 * Adds or edits one user record in a dialog whose mode is set after construction through
 * ReceiveData. In add mode it shows a password box, checks that the username is free and inserts a
 * row under the global owner id. In modify mode it loads the row by id, arranges the on-job and
 * forbid-login boxes by whether the user is an admin, and updates the name and flags. A separate
 * button overwrites a modify-mode user's password with a fixed value. Successful saves call
 * UserSettings.Feedback(true), and the checkbox handlers keep a user who is not on the job blocked
 * from login.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using MySql.Data.MySqlClient;


namespace seltalor.Settings
{
    /// <summary>
    /// UserEditWindow.xaml 的交互逻辑
    /// </summary>
    public partial class UserEditWindow : Window
    {
        //variable--------------------------
        private int mintOPType = -1;
        /// <summary>
        /// Id of the edited user, set only in modify mode; add mode leaves it null. Both the update
        /// and the reset-password commands target this id.
        /// </summary>
        private string mstrUserID;
        //-----------------------------------
        
        
        //constructor method-----------------
        public UserEditWindow()
        {
            try
            {
                // Only builds the controls; the mode and data come later from ReceiveData.
                InitializeComponent();

                
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
         }
        //-----------------------------------

        //public method------------------
        public void ReceiveData(int intOPType, string strUserID = null)
        {
            // Must be called before the window is used. Until then mintOPType stays -1, which
            // matches neither mode, so Save passes validation but runs neither branch.
            mintOPType = intOPType;

            if (mintOPType == Mode.OPType.ADD)
            {
                Title = MyClass.PblFunction.ReadTextFromLanguage("30008");

                // New users start as on the job and not blocked, and both boxes are hidden. The
                // insert below does not write these two columns.
                chkOnJob.IsChecked = true;
                chkFobid.IsChecked = false;

                txtPSW.Visibility = Visibility.Visible;
                btnResetPSW.Visibility = Visibility.Collapsed;

                chkOnJob.Visibility = Visibility.Collapsed;
                chkFobid.Visibility = Visibility.Collapsed;
            }
            else if (mintOPType == Mode.OPType.MODIFY)
            {
                Title = MyClass.PblFunction.ReadTextFromLanguage("30009");
 
                // The id is stored before loading so that later saves and resets target the same
                // row.
                mstrUserID = strUserID;
                LoadUserInfo(strUserID);
            }
        }
        //----------------------------------

        //private method----------------
        private void LoadUserInfo(string strUserID)
        {
            MySqlDataReader mdr = null;

            try
            {
                MyClass.MysqlClass.CloseCnn();

                // Reads the user row by id. int.Parse is applied to the flag columns below, so a
                // value that is not a number throws and is reported by the catch.
                MySqlCommand cmd = new MySqlCommand("select * from user where user_id=@user_id", MyClass.MysqlClass.Connection);
                cmd.Parameters.AddWithValue("@user_id", strUserID);
                mdr = cmd.ExecuteReader();

                // If no row matches, nothing is filled and the checkbox and button visibility
                // stays as set in the markup.
                if (mdr.Read())
                {
                    txtUsername.Text = mdr["username"].ToString();
                    txtFullname.Text = mdr["fullname"].ToString();


                    // Admin rows hide both flag boxes and the reset button, but set them to on the
                    // job and not blocked. A save for an admin therefore writes on_job 1 and
                    // forbid_login 0.
                    if (int.Parse(mdr["is_admin"].ToString()) == 1)
                    {
                        chkOnJob.IsChecked = true;
                        chkFobid.IsChecked = false;

                        chkOnJob.Visibility = Visibility.Collapsed;
                        chkFobid.Visibility = Visibility.Collapsed;

                        txtPSW.Visibility = Visibility.Collapsed;
                        btnResetPSW.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        chkOnJob.Visibility = Visibility.Visible;
                        chkFobid.Visibility = Visibility.Visible;

                        // The password box is hidden in both modify branches, so Save never writes
                        // a password here. A non-admin's password changes only through the reset
                        // button.
                        txtPSW.Visibility = Visibility.Collapsed;
                        btnResetPSW.Visibility = Visibility.Visible;

                        // Each flag column is compared as an integer: 1 checks the box and any
                        // other number clears it.
                        if (int.Parse(mdr["on_job"].ToString()) == 1)
                        {
                            chkOnJob.IsChecked = true;
                        }
                        else
                        {
                            chkOnJob.IsChecked = false;
                        }

                        if (int.Parse(mdr["forbid_login"].ToString()) == 1)
                        {
                            chkFobid.IsChecked = true;
                        }
                        else
                        {
                            chkFobid.IsChecked = false;
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
            finally
            {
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
        //----------------------------------

        //event method---------------
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void ClearCtrls()
        {
            // Only username and full name are cleared after an insert. The window stays open in
            // add mode for the next entry, and the password box keeps its text.
            txtUsername.Text = "";
            txtFullname.Text = ""; 
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            string strUsername, strPSW, strFullname;

            // These defaults describe an active, unblocked user and are rewritten only in the
            // modify branch.
            string strOnJob = "1";
            string strFobid = "0";
            
            try
            {
                strUsername = txtUsername.Text.Trim();
                if (strUsername.Length <= 0)
                { 
                    MessageBox.Show(MyClass.PblFunction.ReadTextFromLanguage("30274")); return;
                }

                strFullname = txtFullname.Text.Trim();
                if (strFullname.Length <= 0)
                {
                    MessageBox.Show(MyClass.PblFunction.ReadTextFromLanguage("30275")); return;
                }
                strPSW = txtPSW.Text.Trim();
                // A password is required only when adding.
                if (mintOPType == Mode.OPType.ADD && strPSW.Length <= 0)
                {
                    MessageBox.Show(MyClass.PblFunction.ReadTextFromLanguage("30276")); return;
                }

                //----------------
                //登记新用户 
                //Register new user

                if (mintOPType == Mode.OPType.ADD)
                {
                    // The uniqueness check counts the username across the whole user table, not
                    // only among the current owner's users.
                    MySqlCommand cmdCheck = new MySqlCommand("select count(*) from user where username=@username", MyClass.MysqlClass.Connection);
                    cmdCheck.Parameters.AddWithValue("@username", strUsername);

                    if (Convert.ToInt32(cmdCheck.ExecuteScalar()) > 0)
                    {
                        MessageBox.Show(MyClass.PblFunction.ReadTextFromLanguage("30277")); return;

                    }

                    MyClass.MysqlClass.CloseCnn();

                    MySqlCommand cmdInsert = new MySqlCommand("insert into user(owner_id,username,psw,fullname) values(@owner_id,@username,@psw,@fullname)", MyClass.MysqlClass.Connection);
                    cmdInsert.Parameters.AddWithValue("@owner_id", MyClass.Var.gstrOwnerID);
                    cmdInsert.Parameters.AddWithValue("@username", strUsername);
                    cmdInsert.Parameters.AddWithValue("@psw", strPSW);
                    cmdInsert.Parameters.AddWithValue("@fullname", strFullname);

                    // On at least one inserted row it confirms, clears the fields and notifies
                    // UserSettings without closing the window.
                    if (cmdInsert.ExecuteNonQuery() > 0)
                    {

                        MessageBox.Show(MyClass.PblFunction.ReadTextFromLanguage("30014"));
                        ClearCtrls();

                        UserSettings.Feedback(true);
                    }
                }
                else if (mintOPType ==Mode.OPType.MODIFY)
                {
                    // Same name check as in add mode, but it excludes the edited user, so keeping
                    // one's own username passes.
                    MySqlCommand cmdCheck = new MySqlCommand("select count(*) from user where username=@username and user_id!=@user_id", MyClass.MysqlClass.Connection);
                    cmdCheck.Parameters.AddWithValue("@username", strUsername);
                    cmdCheck.Parameters.AddWithValue("@user_id", mstrUserID);

                    if (Convert.ToInt32(cmdCheck.ExecuteScalar()) > 0)
                    {
                        MessageBox.Show(MyClass.PblFunction.ReadTextFromLanguage("30277")); return;

                    }

                    // Flag rule: on the job keeps the forbid box's value, while not on the job
                    // always forces forbid_login to 1. Example: on-job unchecked and forbid
                    // unchecked saves on_job 0 and forbid_login 1.
                    if (chkOnJob.IsChecked == true)
                    {
                        strOnJob = "1";

                        if (chkFobid.IsChecked == true)
                        {
                            strFobid = "1";
                        }
                        else
                        {
                            strFobid = "0";
                        }
                    }
                    else
                    {
                        strOnJob = "0";
                        strFobid = "1";
                    }

                    MyClass.MysqlClass.CloseCnn();

                     MySqlCommand cmd = new MySqlCommand();
                    cmd.Connection = MyClass.MysqlClass.Connection;
                    cmd.CommandType = CommandType.Text;
                    cmd.CommandText = "update user set username=@username,fullname=@fullname,on_job=@on_job,forbid_login=@forbid_login where user_id=@user_id";

                   
                    // Parameters are added in a fixed order and filled by index below, so any new
                    // parameter must take the same position in both lists.
                    cmd.Parameters.Add("@username", MySqlDbType.VarChar);
                    cmd.Parameters.Add("@fullname", MySqlDbType.VarChar);
                    cmd.Parameters.Add("@on_job", MySqlDbType.Int32);
                    cmd.Parameters.Add("@forbid_login", MySqlDbType.Int32);
                    cmd.Parameters.Add("@user_id", MySqlDbType.Int32);

                    cmd.Parameters[0].Value = strUsername;
                    cmd.Parameters[1].Value = strFullname;
                    cmd.Parameters[2].Value = strOnJob;
                    cmd.Parameters[3].Value = strFobid;
                    cmd.Parameters[4].Value = mstrUserID;
                    
                    // Closes only when ExecuteNonQuery reports more than zero rows; otherwise the
                    // window stays open with no message.
                    if(cmd.ExecuteNonQuery()>0)
                    {
                        MessageBox.Show(MyClass.PblFunction.ReadTextFromLanguage("30014"));
                        
                        UserSettings.Feedback(true);
                        this.Close();
                    }     
                }  
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
            finally
            {
                MyClass.MysqlClass.CloseCnn();
            }
        }

        private void btnResetPSW_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Asks for confirmation first, and Cancel does nothing. ReceiveData and
                // LoadUserInfo show this button only for non-admin users in modify mode, where
                // mstrUserID has been set.
                if (MessageBox.Show(MyClass.PblFunction.ReadTextFromLanguage("30278"),
                                    MyClass.PblFunction.ReadTextFromLanguage("30279"),
                                    MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    MyClass.MysqlClass.CloseCnn();

                    MySqlCommand cmd = new MySqlCommand("update user set psw=@psw where user_id=@user_id", MyClass.MysqlClass.Connection);
                    // Sets the password to a fixed value, and the message below shows that same
                    // value in place of the '?' placeholder in the language text.
                    cmd.Parameters.AddWithValue("@psw", "123456");
                    cmd.Parameters.AddWithValue("@user_id", mstrUserID);

                    if (cmd.ExecuteNonQuery() >= 0)
                    {
                        MessageBox.Show(MyClass.PblFunction.ReadTextFromLanguage("30280").Replace("?","123456"));
                    }
                }
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
            finally
            {
                MyClass.MysqlClass.CloseCnn();
            }
        }
 

        /// <summary>
        /// Unchecking on-job checks and locks forbid-login, matching the rule Save applies.
        /// </summary>
        private void chkOnJob_Unchecked(object sender, RoutedEventArgs e)
        {
            chkFobid.IsChecked = true;
            chkFobid.IsEnabled = false;
        }

        private void chkOnJob_Checked(object sender, RoutedEventArgs e)
        {
            // Rechecking on-job only unlocks the forbid box; it stays checked until the user
            // clears it.
            chkFobid.IsEnabled = true;
        }    
        //--------------
    }
}
