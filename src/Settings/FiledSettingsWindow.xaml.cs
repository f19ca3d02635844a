/*
 * Lets the user pick one field entry for the current owner. On open it fills cboField from the
 * field table and preselects the owner's stored field_id, and Save writes the chosen id back to
 * the owner row. Each database step closes the shared MysqlClass connection both before and after
 * its work. Errors are shown in a message box instead of propagating.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using seltalor.MyClass;

namespace seltalor.Settings
{
    /// <summary>
    /// Interaction logic for FiledSettingsWindow.xaml
    /// </summary>
    public partial class FiledSettingsWindow : Window
    {
        public FiledSettingsWindow()
        {
            try
            {
                InitializeComponent();
                LoadDataFromDB();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void LoadDataFromDB()
        {
            

            try
            {
                MysqlClass.CloseCnn();

                //1st Load field names from DB
                string strSQL = "select field_id,field_name from field order by sort_id";
                // The list must be filled before SelectedValue is set below, otherwise the stored
                // id has no item to match and nothing is preselected.
                SysFunction.cboLoadFromDB(cboField, strSQL, false, false, 0);

                //Load selected field
                strSQL = "select field_id from owner where owner_id=" + Var.gstrOwnerID;
                cboField.SelectedValue = MysqlClass.GetOneFieldValue(strSQL);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                MysqlClass.CloseCnn();
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // With nothing selected, for instance when the owner's stored id matched no item,
                // a localized message is shown and no update runs.
                if (cboField.SelectedValue == null)
                {
                    MessageBox.Show(PblFunction.ReadTextFromLanguage("30257"));
                    return;
                }

                string strID = cboField.SelectedValue.ToString();


                MysqlClass.CloseCnn();
                // Any ExecuteSQL result of 0 or more shows the success message, including an
                // update that touched no row; a negative result shows nothing.
                if (MysqlClass.ExecuteSQL("update owner set field_id=" + strID + " where owner_id=" + Var.gstrOwnerID) >= 0)
                {
                    MessageBox.Show(PblFunction.ReadTextFromLanguage("30014"));
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                MysqlClass.CloseCnn();
            }
        }

        private void cboField_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }
    }
}
