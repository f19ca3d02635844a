/*
 * Represents settlement accounts for the current owner and loads them from MySQL into WPF. Both
 * static loaders read only valid accounts for Var.gstrOwnerID, with reserved accounts first and
 * then names in ascending order. One fills a ComboBox through SysFunction; the other refills a
 * shared collection held in the application resources. Errors in either are shown in a message box
 * rather than thrown.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace seltalor.MyClass
{
    /// <summary>
    /// Only SettlementAccountID and AmountPaid raise PropertyChanged, so bound views refresh for
    /// those two alone.
    /// </summary>
    public class SettlementAccountClass:INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public bool IsNewAdded { get; set; }
        public bool IsEnabled { get; set; }
        public string SN { get; set; }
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
                if (this.PropertyChanged != null)
                    this.PropertyChanged(this, new PropertyChangedEventArgs("SettlementAccountID"));
            }
        }
        public string SettlementAccountName { get; set; }
        private string mstrAmountPaid;
        public string AmountPaid
        {
            get
            {
                return mstrAmountPaid;
            }
            set
            {
                mstrAmountPaid = value;
                if (this.PropertyChanged != null)
                    this.PropertyChanged(this, new PropertyChangedEventArgs("AmountPaid"));
            }
        }
        /// <summary>
        /// Leaves filling the ComboBox, including the optional empty first item, to
        /// SysFunction.cboLoadFromDB.
        /// </summary>
        public static void cboLoadData(ComboBox cbo,bool blnAddEmptyItem=true)
        {
            try
            {
                string strSQL = "select account_id,account_name from settlement_account " +
                                " where owner_id=" + Var.gstrOwnerID + " and is_valid =1 order by is_reserved desc, account_name asc ";

                SysFunction.cboLoadFromDB(cbo, strSQL, blnAddEmptyItem);
            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Expects a SettlementAccountCollection under "KeySettlementAccount". If it is missing,
        /// the as-cast yields null, Clear throws, and the message box shows the error.
        /// </summary>
        public static void LoadSettlementAccountToApp()
        {
            MySql.Data.MySqlClient.MySqlDataReader myData = null;
            try
            {
                //add obj to Application Resources
                SettlementAccountCollection coll = Application.Current.Resources["KeySettlementAccount"] as SettlementAccountCollection;
                // Clearing first makes a reload replace the entries instead of appending
                // duplicates.
                coll.Clear();

                string strSQL = "select * from settlement_account where is_valid=1 and owner_id=@owner_id" +
                                " order by is_reserved desc, account_name asc ";

                MySql.Data.MySqlClient.MySqlCommand cmd = new MySql.Data.MySqlClient.MySqlCommand(strSQL, MysqlClass.Connection);
                cmd.Parameters.AddWithValue("@owner_id", Var.gstrOwnerID);
                myData = cmd.ExecuteReader();
                while (myData.Read())
                {
                    // Only the ID and name are filled; AmountPaid, SN and the flags keep their
                    // defaults.
                    SettlementAccountClass obj = new SettlementAccountClass();
                    obj.SettlementAccountID = myData["account_id"].ToString();
                    obj.SettlementAccountName = myData["account_name"].ToString();

                    coll.Add(obj);
                }

                Application.Current.Resources["KeySettlementAccount"] = coll;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // The reader is closed even after an error, since the shared connection cannot run
                // another command while it stays open.
                if (myData != null)
                    if (!myData.IsClosed)
                        myData.Close();
            }
        }
    }
}
