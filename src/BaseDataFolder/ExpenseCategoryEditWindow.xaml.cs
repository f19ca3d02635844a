/*
 * Adds or renames one expense category row for the current owner, as a modal dialog opened by the
 * category list. The caller must call PassParameters right after construction. That call stores
 * the mode and, when modifying, loads the current name into txtName and keeps a copy in
 * mstrCurName. Saving trims the name, rejects an empty one, and checks for a duplicate under the
 * same owner_id before the insert or update runs. A successful save calls
 * ExpenseCategoryWindow.Feedback(true), so the list reloads after this dialog closes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using seltalor.MyClass;

namespace seltalor.BaseDataFolder
{
    public partial class ExpenseCategoryEditWindow : Window
    {
        /// <summary>
        /// Holds the mode given to PassParameters and stays -1 until then; btnSave_Click acts only
        /// when it equals Mode.OPType.ADD or MODIFY.
        /// </summary>
        private int mintOPType = -1;
        private string mstrCurID;
        /// <summary>
        /// The name as loaded from the database, so Save can skip the duplicate check when the user
        /// leaves the name unchanged.
        /// </summary>
        private string mstrCurName;

        public ExpenseCategoryEditWindow()
        {
            try
            {
                InitializeComponent();
                
            }

            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
        }

        /// <summary>
        /// Sets the title from language text. For MODIFY it also remembers the id and fills the
        /// form; for ADD, strCurID is ignored and the field stays empty.
        /// </summary>
        public void PassParameters(int intOPType, string strCurID = null)
        {
            mintOPType = intOPType;
            if (mintOPType == Mode.OPType.ADD)
            {
                this.Title = PblFunction.ReadTextFromLanguage("30000");
            }
            else if (mintOPType == Mode.OPType.MODIFY)
            {
                this.Title = PblFunction.ReadTextFromLanguage("30001");
                mstrCurID = strCurID;
                LoadDataFromdB(strCurID);

            }
        }

        private void LoadDataFromdB(string strID)
        {
            MySql.Data.MySqlClient.MySqlDataReader dr = null;
            try
            {
                MysqlClass.CloseCnn();

                MySql.Data.MySqlClient.MySqlCommand cmd = new MySql.Data.MySqlClient.MySqlCommand("select * from expense_category where category_id=@category_id", MysqlClass.Connection);
                cmd.Parameters.AddWithValue("@category_id", strID);
                dr = cmd.ExecuteReader();
                // Only the first matching row is read. If no row matches, txtName is left as it
                // was and mstrCurName stays null.
                if (dr.Read() == true)
                {
                    txtName.Text = dr["category_name"].ToString() ;
                    mstrCurName = dr["category_name"].ToString();

                  
                }

            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);

            }
            finally
            {
                // The reader is closed before the connection call, and only if it was created and
                // is still open.
                if (dr != null)
                {
                    if (dr.IsClosed == false)
                    {
                        dr.Close();
                    }
                }
                MysqlClass.CloseCnn();
            }

        }

        /// <summary>
        /// Has no catch of its own, so a query error surfaces in btnSave_Click's handler. Any row
        /// with this owner_id and category_name counts as a duplicate. ExecuteScalar gives null
        /// when no row is found and DBNull for a NULL category_id, and both are treated as not
        /// found.
        /// </summary>
        private bool NameExists(string strName)
        {
            MySql.Data.MySqlClient.MySqlCommand cmd = new MySql.Data.MySqlClient.MySqlCommand("select category_id from expense_category where owner_id=@owner_id and category_name=@category_name limit 0,1", MysqlClass.Connection);
            cmd.Parameters.AddWithValue("@owner_id", Var.gstrOwnerID);
            cmd.Parameters.AddWithValue("@category_name", strName);
            object objFound = cmd.ExecuteScalar();
            return objFound != null && objFound != DBNull.Value;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MysqlClass.CloseCnn();
                string strName = null;


                if (mintOPType == Mode.OPType.ADD)
                {

                    // Example: '  Rent ' becomes 'Rent', while input made only of spaces becomes
                    // empty and is rejected below.
                    strName = txtName.Text.Trim().ToString();
                    if (strName.Length <= 0)
                    {
                        MessageBox.Show(PblFunction.ReadTextFromLanguage("30012"));
                        return;
                    }

                    if (NameExists(strName) == true)
                    {
                        MessageBox.Show(PblFunction.ReadTextFromLanguage("30013"));
                        return;
                    }


                    MySql.Data.MySqlClient.MySqlCommand cmdInsert = new MySql.Data.MySqlClient.MySqlCommand("insert into expense_category(owner_id,category_name) values(@owner_id,@category_name)", MysqlClass.Connection);
                    cmdInsert.Parameters.AddWithValue("@owner_id", Var.gstrOwnerID);
                    cmdInsert.Parameters.AddWithValue("@category_name", strName);
                    // On success the dialog stays open and the box is cleared, so several
                    // categories can be added in one session. The list reloads only once this
                    // dialog closes.
                    if (cmdInsert.ExecuteNonQuery() > 0)
                    {
                        ExpenseCategoryWindow.Feedback(true);
                        MessageBox.Show(PblFunction.ReadTextFromLanguage("30014"));
                        txtName.Text = "";
                    }


                }
                else if (mintOPType == Mode.OPType.MODIFY)
                {
                    strName = txtName.Text.Trim().ToString();
                    if (strName.Length <= 0)
                    {
                        MessageBox.Show(PblFunction.ReadTextFromLanguage("30012"));
                        return;
                    }

                    // Equals is an ordinal, case-sensitive compare. Renaming 'Food' to 'Food '
                    // trims back to 'Food' and skips the check, while 'food' runs it. Without this
                    // skip, NameExists would find the row's own name and block saving it
                    // unchanged.
                    if (strName.Equals(mstrCurName) == false)
                    {
                        if (NameExists(strName) == true)
                        {
                            MessageBox.Show(PblFunction.ReadTextFromLanguage("30013"));
                            return;
                        }
                    }

                    MySql.Data.MySqlClient.MySqlCommand cmdUpdate = new MySql.Data.MySqlClient.MySqlCommand("update expense_category set category_name=@category_name where category_id=@category_id", MysqlClass.Connection);
                    cmdUpdate.Parameters.AddWithValue("@category_name", strName);
                    cmdUpdate.Parameters.AddWithValue("@category_id", mstrCurID);
                    // Closes only when at least one row is reported changed; a result of zero
                    // leaves the dialog open with no message.
                    if (cmdUpdate.ExecuteNonQuery() > 0)
                    {
                        ExpenseCategoryWindow.Feedback(true);
                        MessageBox.Show(PblFunction.ReadTextFromLanguage("30014"));
                        this.Close();


                    }
                }

            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);

            }
            finally
            {
                MysqlClass.CloseCnn();
            }
        }

 
    }
}
