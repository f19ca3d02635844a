/*
 * Lists the current owner's settlement accounts and routes add, edit and delete the same way as
 * the expense category list. LoadDataFromDB stamps each row with edit and delete flags that
 * combine the user's rights with the row's is_reserved value, so a reserved account never gets the
 * delete flag. Add and edit open SettlementAccountSetupWindow modally after clearing the global
 * Var.NeedRefreshSA flag, and reload only if the flag is true once the dialog closes. Deletion is
 * refused when SysFunction.IsUsedSA reports the account in use; otherwise it needs confirmation
 * before DeleteClass.DeleteSA runs.
 */
using System;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
 
using seltalor.MyClass;
using System.Data;

namespace seltalor.BaseDataFolder
{
    public partial class SettlementAccountWindow : Window
    {
        /// <summary>
        /// account_id of the selected grid row, or null when nothing is selected; double-click
        /// editing reads it.
        /// </summary>
        private string mstrID;

        public SettlementAccountWindow()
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
                if ((Var.gUser.IsAdmin == 1) || (Var.gUser.SAAdd == 1))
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

                // Sorting is_reserved descending puts rows with the higher is_reserved value
                // first; rows with equal values sort by account_name.
                MySql.Data.MySqlClient.MySqlCommand cmd = new MySql.Data.MySqlClient.MySqlCommand("select *,  0 as has_right_edit, 0 as has_right_delete  from settlement_account  where owner_id=@owner_id"
                                                 + " order by is_reserved desc,account_name asc" 
                                                 , MysqlClass.Connection);
                cmd.Parameters.AddWithValue("@owner_id", Var.gstrOwnerID);
                MySql.Data.MySqlClient.MySqlDataAdapter adp = new MySql.Data.MySqlClient.MySqlDataAdapter(cmd);

                adp.Fill(ds, "ds");

                //判断权限
                for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                {

                    int intHasModifyRight = 0;
                    int intHasDeleteRight = 0;

                    // Parsed from its string form. A NULL or non-numeric is_reserved throws
                    // FormatException, which the outer catch reports, and the grid is then left
                    // unbound.
                    int intReserved = Convert.ToInt32(ds.Tables[0].Rows[i]["is_reserved"].ToString());
                    // Examples: an admin gets 0/0 on a reserved row and 1/1 on an unreserved one.
                    // A non-admin with SAEdit 1 and SADelete 1 gets 1/0 on a reserved row, because
                    // for non-admins only deletion looks at is_reserved.
                    if (Var.gUser.IsAdmin == 1)
                    {
                        if (intReserved == 0)
                        {
                            intHasModifyRight = 1;
                            intHasDeleteRight = 1;
                        }
                    }
                    else
                    {
                        if (Var.gUser.SAEdit == 1)
                        {
                            intHasModifyRight = 1;
                        }
                        if ( (Var.gUser.SADelete == 1) && (intReserved == 0))
                        {
                            intHasDeleteRight = 1;
                        }
                    }

                    ds.Tables[0].Rows[i]["has_right_edit"] = intHasModifyRight;
                    ds.Tables[0].Rows[i]["has_right_delete"] = intHasDeleteRight;

                }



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
            // Var.NeedRefreshSA is global rather than a field of this window. It is cleared before
            // the modal dialog and read after ShowDialog returns, and only a true value reloads
            // the list.
            Var.NeedRefreshSA = false;
            try
            {
                SettlementAccountSetupWindow wtlg = new SettlementAccountSetupWindow();
                wtlg.Owner = Window.GetWindow(this);
                // Passes 2 and the account id to the setup window before showing it.
                wtlg.PassParameters(2, strID);
                wtlg.ShowDialog();
                if (Var.NeedRefreshSA == true)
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
            String strID;

            // The Tag of the clicked edit icon holds the account id.
            strID = ((Image)sender).Tag.ToString();
            ShowEdit(strID);

        }

        private void imgDelete_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                MysqlClass.CloseCnn();
                String strID;



                strID = ((Image)sender).Tag.ToString();

                

                // An account in use is refused before any confirmation is asked; this check does
                // not look at is_reserved.
                if (SysFunction.IsUsedSA(strID) == true)
                {
                    MessageBox.Show(PblFunction.ReadTextFromLanguage("30060"));
                    return;
                }

                // Only OK proceeds. If DeleteSA returns false, the grid is not reloaded and no
                // message is shown.
                if (MessageBox.Show(PblFunction.ReadTextFromLanguage("30020"),
                    PblFunction.ReadTextFromLanguage("30021") , MessageBoxButton.OKCancel)
                    == MessageBoxResult.OK)
                {
                    if (DeleteClass.DeleteSA(strID) == true)
                    {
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
            // Cleared first, so only a save made in this dialog can trigger the reload.
            Var.NeedRefreshSA = false;
            SettlementAccountSetupWindow wtlg = new SettlementAccountSetupWindow();
            wtlg.Owner = Window.GetWindow(this);
            wtlg.PassParameters(1);
            wtlg.ShowDialog();
            if (Var.NeedRefreshSA == true)
            {

                LoadDataFromDB();

            }
        }



        //判断用户是否有这个权限
        private bool HasRightModify(string strID, bool blnShowMsg = true)
        {
            bool blnHasAccess = false;


            try
            {
                if ((Var.gUser.IsAdmin == 1) || (Var.gUser.SAEdit == 1))
                {
                    blnHasAccess = true;

                }
                else
                {
                    blnHasAccess = false;
                }



            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }

            return blnHasAccess;
        }



        private void grd_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                if (mstrID == null)
                {
                    return;
                }
                // The as-cast yields null instead of throwing for an item that is not a
                // DataRowView, and Convert.ToInt32 accepts the numeric flag stored by
                // LoadDataFromDB.
                DataRowView drvSelected = grd.SelectedItem as DataRowView;
                if ((drvSelected == null) || (Convert.ToInt32(drvSelected.Row["has_right_edit"]) != 1))
                {
                    return;
                }
                // Opens the editor only when the row's edit flag is set, the same flag that
                // governs the edit icon.
                ShowEdit(mstrID);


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
                // Keeps mstrID in step with the selection; a null value makes double-click editing
                // do nothing.
                if (grd.SelectedItem != null)
                {
                    DataRowView drv = (DataRowView)this.grd.SelectedItem;
                    mstrID = drv.Row["account_id"].ToString();
                }
                else
                {
                    mstrID = null;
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
                sltCell = grd.CurrentCell;
                if (sltCell.Column == null)
                {
                    return;
                }
                string strValue;
                // Column 0 is skipped. Other columns must render a TextBlock, or the cast throws
                // into the catch. Empty text is not copied.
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
