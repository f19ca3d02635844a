/*
 * Income counterpart of the expense model: one income row whose CategoryID, SettlementAccountID
 * and Amount setters raise PropertyChanged while the other properties do not. cboLoadData fills a
 * ComboBox with the owner's income categories through SysFunction.cboLoadFromDB, and
 * LoadIncomeCategoryToApp refills the IncomeCollection stored under "KeyIncomeCategory" in
 * application resources. Both filter on Var.gstrOwnerID and sort by category name, and both show
 * exceptions in a MessageBox instead of passing them to the caller.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace seltalor.MyClass
{
    public class IncomeClass : System.ComponentModel.INotifyPropertyChanged
    {
        #region INotifyPropertyChanged 成员
        /// <summary>
        /// Raised only by the CategoryID, SettlementAccountID and Amount setters, and only when a
        /// handler is attached.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        #endregion

        public bool IsNewAdded { get; set; }
        public bool IsEnabled { get; set; }

        public string SN { get; set; }
        public string Remark { get; set; }

        private string mstrCategoryID;
        /// <summary>
        /// Notifies on every assignment, even when the value does not change.
        /// </summary>
        public string CategoryID
        {
            get
            {
                return mstrCategoryID;
            }
            set
            {
                mstrCategoryID = value;

                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("CategoryID"));
                }
            }
        }
        /// <summary>
        /// No notification here, so changing only the name will not refresh bound controls.
        /// </summary>
        public string CategoryName { get; set; }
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

                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("SettlementAccountID"));
                }
            }
        }
        public string SettlementAccountName { get; set; }
        private string mstrAmount;
        /// <summary>
        /// Stored as a string; no numeric conversion or range check happens in this class.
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
        /// The query text carries Var.gstrOwnerID directly, and blnAddEmptyItem is forwarded
        /// unchanged to SysFunction.cboLoadFromDB.
        /// </summary>
        public static void cboLoadData(ComboBox cbo, bool blnAddEmptyItem = true)
        {
            //add income categories to the combo box
            try
            {
                string s = "select category_id,category_name from income_category " +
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
        /// Refills the existing resource collection in place, so bindings to that instance stay
        /// attached; the reassignment at the end stores the same object back.
        /// </summary>
        public static void LoadIncomeCategoryToApp()
        {
            //load the income category to application resource

            MySql.Data.MySqlClient.MySqlDataReader objDR = null;
            try
            {
                IncomeCollection col = Application.Current.Resources["KeyIncomeCategory"] as IncomeCollection;
                // If the query then fails, the collection stays empty or partly filled, because
                // the catch block only shows the error.
                col.Clear();

                var cmd = new MySql.Data.MySqlClient.MySqlCommand(
                     "select * from income_category where owner_id=@owner_id order by category_name "
                    , MysqlClass.Connection);
                cmd.Parameters.AddWithValue("@owner_id", Var.gstrOwnerID);
                objDR = cmd.ExecuteReader();
                while (objDR.Read())
                {
                    // Only the category ID and name are set from the row; amount, account and
                    // flags stay at their defaults.
                    var c = new IncomeClass();
                    c.CategoryID = objDR["category_id"].ToString();
                    c.CategoryName = objDR["category_name"].ToString();
                    col.Add(c);
                }
                Application.Current.Resources["KeyIncomeCategory"] = col;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
            finally
            {
                // Closing in finally frees the shared connection even when reading throws, and the
                // IsClosed test prevents closing an already closed reader.
                if (objDR != null && objDR.IsClosed == false)
                {
                    objDR.Close();
                }
            }
        }
    }

}
