/*
 * Holds one expense row (category, settlement account, amount, remark) for WPF data binding. Only
 * the category ID, settlement account ID and amount raise PropertyChanged; the other properties
 * change silently. Two static helpers read the current owner's expense categories sorted by name:
 * cboLoadData hands a query to SysFunction.cboLoadFromDB to fill a ComboBox, and LoadExpenseToApp
 * refills the ExpenseCollection kept in application resources under "KeyExpenseCategory". Both
 * filter on Var.gstrOwnerID, so it must be set before either runs, and both show any exception in
 * a MessageBox instead of rethrowing it.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace seltalor.MyClass
{
    public class ExpenseClass : System.ComponentModel.INotifyPropertyChanged
    {
        #region INotifyPropertyChanged 成员
        /// <summary>
        /// Raised by the three notifying setters below; each checks for null first, so nothing is
        /// raised when no handler is subscribed.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        #endregion

        public bool IsNewAdded { get; set; }
        public bool IsEnabled { get; set; }

        public string SN { get; set; }
        public string Remark { get; set; }

        private string mstrExpenseCategoryID;
        /// <summary>
        /// The setter raises PropertyChanged even when the new value equals the old one, so bound
        /// controls refresh on every assignment.
        /// </summary>
        public string ExpenseCategoryID
        {
            get
            {
                return mstrExpenseCategoryID;
            }
            set
            {
                mstrExpenseCategoryID = value;

                //notify UI of property update
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("ExpenseCategoryID"));
                }
            }
        }
        /// <summary>
        /// Plain auto-property: changing only the name sends no notification, so a view bound to it
        /// will not update on its own.
        /// </summary>
        public string ExpenseCategoryName { get; set; }
        private string mstrSettlementAccountID;
        public string SettlementAccountID
        {
            get
            {
                return mstrSettlementAccountID;
            }
            set
            {
                mstrSettlementAccountID = value;

                //notify UI of property update
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("SettlementAccountID"));
                }
            }
        }
        public string SettlementAccountName { get; set; }
        private string mstrAmount;
        /// <summary>
        /// Amount is kept as text; nothing here parses or validates it as a number.
        /// </summary>
        public string Amount
        {
            get
            {
                return mstrAmount;
            }
            set
            {
                mstrAmount = value;

                //notify UI of property update
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("Amount"));
                }
            }
        }
        /// <summary>
        /// blnAddEmptyItem is passed unchanged to SysFunction.cboLoadFromDB, and the owner filter
        /// is built into the query text from Var.gstrOwnerID.
        /// </summary>
        public static void cboLoadData(ComboBox cbo, bool blnAddEmptyItem = true)
        {
            //add expense categories to the combo box

            try
            {
                string s = "select category_id,category_name from expense_category " +
                   " where owner_id=" + Var.gstrOwnerID +
                   " order by category_name ";
                SysFunction.cboLoadFromDB(cbo, s, blnAddEmptyItem);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return;
        }

        /// <summary>
        /// The collection is cleared and filled in place rather than replaced, so controls already
        /// bound to that same instance see the new rows; the last assignment stores the same
        /// instance back.
        /// </summary>
        public static void LoadExpenseToApp()
        {
            //load the expense category to application resource

            MySql.Data.MySqlClient.MySqlDataReader objDR = null;
            try
            {
                ExpenseCollection col = Application.Current.Resources["KeyExpenseCategory"] as ExpenseCollection;
                // Because clearing comes first, a query that throws leaves the collection empty or
                // partly filled, since the catch only shows the message.
                col.Clear();

                var cmd = new MySql.Data.MySqlClient.MySqlCommand(
                     "select * from expense_category where owner_id=@owner_id order by category_name "
                    , MysqlClass.Connection);
                cmd.Parameters.AddWithValue("@owner_id", Var.gstrOwnerID);
                objDR = cmd.ExecuteReader();
                while (objDR.Read())
                {
                    // Only the ID and name are filled; the other properties keep their defaults
                    // (null strings, false flags).
                    var c = new ExpenseClass();
                    c.ExpenseCategoryID = objDR["category_id"].ToString();
                    c.ExpenseCategoryName = objDR["category_name"].ToString();
                    col.Add(c);
                }
                Application.Current.Resources["KeyExpenseCategory"] = col;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
            finally
            {
                // Closing the reader in finally frees MysqlClass.Connection for later commands
                // even after a read error; the IsClosed check avoids a second close.
                if (objDR != null && objDR.IsClosed == false)
                {
                    objDR.Close();
                }
            }
        }
    }
}
