/*
 * Lists the current owner's expense categories in a grid and routes add, edit and delete actions.
 * LoadDataFromDB fills the grid and stamps each row with edit and delete flags taken from the
 * logged-in user's rights, and Permission shows or hides the add button. Add and edit open
 * ExpenseCategoryEditWindow modally after clearing the static refresh flag that the editor sets
 * through Feedback. The list reloads only if that flag came back true. Deletion first checks
 * money_io for use of the category, then asks for confirmation and hands off to DeleteClass, while
 * grid selection caches the row id used by double-click editing.
 */
using System;
using System.Data;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
 
using seltalor.MyClass;

namespace seltalor.BaseDataFolder
{
    public partial class ExpenseCategoryWindow : Window
    {
        /// <summary>
        /// Static, so every instance of this window shares it and the editor can set it without
        /// holding a reference to the list. Each dialog launch clears it first, so a value left
        /// from an earlier dialog cannot trigger a reload.
        /// </summary>
        private static bool mblnNeedRefersh = false;
        /// <summary>
        /// category_id of the selected grid row, or null when nothing is selected; double-click
        /// editing does nothing while it is null.
        /// </summary>
        private string mstrRowID;

        public ExpenseCategoryWindow()
        {
            try
            {
                InitializeComponent();
                LoadDataFromDB();
                Permission();
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
        }

        private void Permission()
        {
            try
            {

                    //管理权限
                    if ((Var.gUser.IsAdmin == 1) || (Var.gUser.ExpenseCategoryAdd == 1))
                    {
                        btnAddNew.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        // Hidden keeps the button's layout space while making it invisible and
                        // unclickable.
                        btnAddNew.Visibility = Visibility.Hidden;
                    }
          

            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
        }

        private void LoadDataFromDB()
        {
            try
            {
                MysqlClass.CloseCnn();
                DataSet ds = new DataSet();

                // The two zero columns are placeholders, so the DataTable has has_right_edit and
                // has_right_delete columns for the loop below to overwrite.
                MySql.Data.MySqlClient.MySqlCommand cmd = new MySql.Data.MySqlClient.MySqlCommand("select *,  0 as has_right_edit, 0 as has_right_delete  from expense_category  where owner_id=@owner_id"
                                                 + " order by category_name "
                                                 , MysqlClass.Connection);
                cmd.Parameters.AddWithValue("@owner_id", Var.gstrOwnerID);
                MySql.Data.MySqlClient.MySqlDataAdapter adp = new MySql.Data.MySqlClient.MySqlDataAdapter(cmd);

                adp.Fill(ds, "ds");

                //判断权限
                for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                {

                        int intHasModifyRight = 0;
                        int intHasDeleteRight = 0;
                        // Rights depend only on the user here, so every row gets the same pair.
                        // For example, a non-admin with ExpenseCategoryEdit 1 and
                        // ExpenseCategoryDelete 0 gets edit 1 and delete 0 on each row.
                        if(Var.gUser.IsAdmin == 1)
                        {
                            intHasModifyRight = 1;
                            intHasDeleteRight = 1;
                        }
                        else
                        {
                            if (Var.gUser.ExpenseCategoryEdit == 1)
                            {
                                intHasModifyRight = 1;
                            }
                            if (Var.gUser.ExpenseCategoryDelete == 1)
                            {
                                intHasDeleteRight = 1;
                            }
                        }

                        ds.Tables[0].Rows[i]["has_right_edit"] = intHasModifyRight;
                        ds.Tables[0].Rows[i]["has_right_delete"] = intHasDeleteRight;
                  
                }



                // Binding the DataView lets the grid read each row's columns, including the two
                // flags. txtTotal shows the row count, which is 0 for an owner with no categories.
                grd.ItemsSource = ds.Tables[0].DefaultView;
                txtTotal.Text = ds.Tables[0].Rows.Count.ToString();
               
            }
            catch (Exception err)
            {
                System.Windows.MessageBox.Show(err.Message);
            }
            finally
            {
                MysqlClass.CloseCnn();
            }

        }

        private void ShowEdit(string strID)
        {
            try
            {
                // Cleared before the modal dialog. ShowDialog blocks until the dialog closes, so
                // the check below sees whatever Feedback set in the meantime.
                mblnNeedRefersh = false;
                ExpenseCategoryEditWindow wtlg = new ExpenseCategoryEditWindow();
                wtlg.Owner = Window.GetWindow(this);
                // Passes 2 and the id; the editor compares the number with Mode.OPType constants
                // to decide whether to load that row.
                wtlg.PassParameters(2, strID);
                wtlg.ShowDialog();
                if (mblnNeedRefersh)
                {
                    LoadDataFromDB();
                }

            }
            catch (Exception err)
            {
                System.Windows.MessageBox.Show(err.Message);
            }
            finally
            {
            }
        }

        private void imgEdit_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                string strID;
                // Each edit icon carries its category id in Tag. A missing Tag makes ToString
                // throw, and the catch reports it.
                strID = ((Image)sender).Tag.ToString();
                ShowEdit(strID);
            }
            catch (Exception err)
            {

                System.Windows.MessageBox.Show(err.Message);
            }
        }

        public static void Feedback(bool blnNeedRefersh)
        {
            mblnNeedRefersh = blnNeedRefersh;
        }

        private bool IsUsed(string strID)
        {
            bool blnUsed = false;
            try
            {
                // Any money_io row of this owner with this category and voucher_type_id 24 counts
                // as use; limit 0,1 stops at the first match.
                MySql.Data.MySqlClient.MySqlCommand cmd = new MySql.Data.MySqlClient.MySqlCommand("select row_id from money_io where income_expense_category_id=@category_id"
                    + " and voucher_type_id=" +
                    24.ToString()
                    + " and owner_id=@owner_id  limit 0,1", MysqlClass.Connection);
                cmd.Parameters.AddWithValue("@category_id", strID);
                cmd.Parameters.AddWithValue("@owner_id", Var.gstrOwnerID);
                object objFound = cmd.ExecuteScalar();
                if (objFound != null && objFound != DBNull.Value)
                {
                    blnUsed = true;
                    return blnUsed;
                }
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }

            return blnUsed;
        }


        private void imgDelete_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                MysqlClass.CloseCnn();
                String strID;


                string m;

                strID = ((Image)sender).Tag.ToString();


                // A category that is still referenced is kept and the user is told why, before any
                // confirmation is asked.
                if (IsUsed(strID))
                {
                    MessageBox.Show(PblFunction.ReadTextFromLanguage("30015"));
                    return;
                }


                m = PblFunction.ReadTextFromLanguage("30020");
                // Only OK deletes; Cancel or closing the box leaves the row in place.
                if (MessageBox.Show(m, PblFunction.ReadTextFromLanguage("30021"), MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    if (DeleteClass.DeleteExpenseCategory(strID) == true)
                    {
                        // The reload comes before the success message, so the grid no longer shows
                        // the row by the time the message appears. A false result shows nothing.
                        LoadDataFromDB();
                        System.Windows.MessageBox.Show(PblFunction.ReadTextFromLanguage("30018"));
                    }

                }





            }
            catch (Exception err)
            {

                System.Windows.MessageBox.Show(err.Message);
            }
            finally
            {
                MysqlClass.CloseCnn();
            }
        }

        private void btnAddNew_Click(object sender, RoutedEventArgs e)
        {
            // If the editor saves several times before it closes, the flag is simply true and the
            // list reloads once.
            mblnNeedRefersh = false;
            ExpenseCategoryEditWindow wtlg = new ExpenseCategoryEditWindow();
            wtlg.Owner = Window.GetWindow(this);
            wtlg.PassParameters(1);
            wtlg.ShowDialog();
            if (mblnNeedRefersh)
            {
                LoadDataFromDB();
            }
        }



 



        private void chkShowInValidWarehouses_Checked(object sender, RoutedEventArgs e)
        {
            // Both check states rerun the same owner-filtered query.
            LoadDataFromDB();
        }

        private void chkShowInValidWarehouses_Unchecked(object sender, RoutedEventArgs e)
        {
            LoadDataFromDB();
        }

        private void grd_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                if (mstrRowID == null)
                {
                    return;
                }

                // This is the same rule that sets has_right_edit in LoadDataFromDB, so
                // double-click opens the editor exactly when that row's edit flag would be 1.
                if ((Var.gUser.IsAdmin == 1) || (Var.gUser.ExpenseCategoryEdit == 1))
                {
                    ShowEdit(mstrRowID);
                }

            }
            catch (Exception err)
            {
                System.Windows.MessageBox.Show(err.Message);

            }
        }

        private void grd_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            Var.SmallTooltip.IsOpen = false;
        }

        private void grd_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try
            {

                Var.SmallTooltip.IsOpen = false;
                if (grd.SelectedItem != null)
                {
                    // The cast relies on the grid being bound to the DataView set in
                    // LoadDataFromDB.
                    DataRowView drv = (DataRowView)this.grd.SelectedItem;
                    mstrRowID = drv.Row["category_id"].ToString();
                }
                else
                {
                    mstrRowID = null;
                }
            }
            catch (Exception err)
            {
                System.Windows.MessageBox.Show(err.Message);

            }
        }

        private void mnuitemCopyCell_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                e.Handled = true;
                Var.SmallTooltip.IsOpen = false;

                DataGridCellInfo sltCell;
                sltCell = this.grd.CurrentCell;
                // CurrentCell has no column when no cell is current, so there is nothing to copy.
                if (sltCell.Column == null)
                {
                    return;
                }
                string strValue;
                // Column 0 is never copied. Other columns must render a TextBlock, otherwise the
                // cast throws and the catch reports it. Empty text is not copied.
                if (sltCell.Column.DisplayIndex > 0)
                {
                    strValue = ((TextBlock)sltCell.Column.GetCellContent(sltCell.Item)).Text;
                    if (strValue.Length > 0)
                    {
                        SysFunction.CopyAndShowTooltip(strValue);


                    }

                }
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
        }
    }
}
