/*
 * Lists the current owner's warehouses in a grid, optionally including disabled ones, and opens
 * WarehouseEditWindow to add or edit them. LoadDataFromDB runs the query, then fills per-row
 * has_right_edit and has_right_delete columns from Var.gUser and each row's is_reserved value.
 * Dialogs report that the list needs reloading through the shared Var.NeedRefreshWarehouse flag,
 * which is reset before each dialog and checked after it closes. The grid selection is kept in
 * mstrWarehouseID for the double-click path, and the show-disabled choice is remembered in the
 * local ini file.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using System.Data;
using MySql.Data.MySqlClient;
using seltalor.MyClass;


namespace seltalor.Warehouse
{
    /// <summary>
    /// Interaction logic for WarehouseWindow.xaml
    /// </summary>
    public partial class WarehouseWindow : Window
    {
        /// <summary>
        /// Id of the selected grid row, or null when nothing is selected; set only by
        /// grd_SelectionChanged and read by grd_MouseDoubleClick.
        /// </summary>
        string mstrWarehouseID = null;

        public WarehouseWindow()
        {
            try
            {
                InitializeComponent();

                // InitCtrls must run before LoadDataFromDB, because the query reads the checkbox
                // to decide whether disabled warehouses are included.
                InitCtrls();

                LoadDataFromDB();

                Permission();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }


        private void InitCtrls()
        {
            try
            {
                // A missing setting defaults to 1, so disabled warehouses are shown unless the
                // user turned them off.
                if (Var.giniLocalConfig.ReadInt("remember", "show_disabled_warehouse", 1) == 1)
                {
                    chkShowInValidWarehouses.IsChecked = true;
                }
                else
                {
                    chkShowInValidWarehouses.IsChecked = false;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void Permission()
        {
            try
            {
                // Hidden rather than Collapsed keeps the button's space in the layout.
                if ((Var.gUser.IsAdmin == 1) || (Var.gUser.WarehouseAdd == 1))
                {
                    btnAddNew.Visibility = Visibility.Visible;
                }
                else
                {
                    btnAddNew.Visibility = Visibility.Hidden;
                }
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

                string strSQL;
                DataSet ds = new DataSet();
                // The status text is chosen in SQL from two localized strings. The two permission
                // columns start as 0 placeholders so the loop below can overwrite them per row.
                strSQL = "select warehouse.*,  if (is_valid=1,@valid_text,@invalid_text)  as status_name, 0 as has_right_edit, 0 as has_right_delete  from warehouse " +
                    " left join status_def on warehouse.is_valid=status_def.status_id " +
                    " where warehouse.owner_id=@owner_id";

                // IsChecked is a bool?, so only an explicit false filters; a null state also shows
                // disabled rows.
                if (chkShowInValidWarehouses.IsChecked == false)
                {
                    strSQL += " and is_valid= 1 ";
                }

                // Reserved warehouses sort first, then by name.
                strSQL += " order by is_reserved desc,warehouse_name asc";

                MySqlCommand cmd = new MySqlCommand(strSQL, MysqlClass.Connection);
                cmd.Parameters.AddWithValue("@valid_text", PblFunction.ReadTextFromLanguage("10059"));
                cmd.Parameters.AddWithValue("@invalid_text", PblFunction.ReadTextFromLanguage("10060"));
                cmd.Parameters.AddWithValue("@owner_id", Var.gstrOwnerID);

                MySqlDataAdapter adapter = new MySqlDataAdapter(cmd);
                adapter.Fill(ds, "ds");

                for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                {
                    int intHasRightEdit = 0;
                    int intHasRightDelete = 0;

                    // is_reserved is parsed from its string form, so a null value throws and the
                    // whole load ends in the catch.
                    int mintIsReserved = int.Parse(ds.Tables[0].Rows[i]["is_reserved"].ToString());

                    // Example: an admin gets edit on every row and delete only where is_reserved
                    // is 0. A non-admin with WarehouseEdit 1 and WarehouseDelete 1 gets the same.
                    // Reserved rows are never deletable.
                    if (Var.gUser.IsAdmin == 1)
                    {
                        intHasRightEdit = 1;

                        if (mintIsReserved == 0)
                        {
                            intHasRightDelete = 1;
                        }
                    }
                    else
                    {
                        if (Var.gUser.WarehouseEdit == 1)
                        {
                            intHasRightEdit = 1;
                        }

                        if ((Var.gUser.WarehouseDelete == 1) && (mintIsReserved == 0))
                        {
                            intHasRightDelete = 1;
                        }
                    }


                    ds.Tables[0].Rows[i]["has_right_edit"] = intHasRightEdit;
                    ds.Tables[0].Rows[i]["has_right_delete"] = intHasRightDelete;
                }


                // Binding the DefaultView lets the grid see the permission values written above.
                grd.ItemsSource = ds.Tables[0].DefaultView;


                // The total counts rows after the filter, so it drops when disabled warehouses are
                // hidden.
                this.txtTotal.Text = ds.Tables[0].Rows.Count.ToString();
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

        private void ShowEdit(string strID)
        {
            // Reset before opening so only a change made inside this dialog triggers the reload
            // afterwards.
            Var.NeedRefreshWarehouse = false;

            try
            {
                WarehouseEditWindow wnd = new WarehouseEditWindow();
                wnd.Owner = Window.GetWindow(this);

                // Passes 2 with the row id here, while btnAddNew_Click passes 1 with null; the
                // first argument separates editing from adding.
                wnd.PassParameters(2, strID);
                wnd.ShowDialog();

                if (Var.NeedRefreshWarehouse)
                {
                    LoadDataFromDB();
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void imgEdit_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The image's Tag holds its row's warehouse id.
            string strID = (sender as System.Windows.Controls.Image).Tag.ToString();

            ShowEdit(strID);
        }

        private void imgDelete_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                MysqlClass.CloseCnn();

                string strID = (sender as System.Windows.Controls.Image).Tag.ToString();

                // Deletion is refused in three stages: a reserved warehouse, a warehouse that
                // WarehouseClass reports as in use, then the user's confirmation.
                if (MysqlClass.ExistedData("select * from warehouse where warehouse_id=" + strID + " and is_reserved=1 "))
                {
                    MessageBox.Show(PblFunction.ReadTextFromLanguage("30302"));
                    return;
                }


                if (WarehouseClass.WarehouseIsUsed(strID))
                {
                    MessageBox.Show(PblFunction.ReadTextFromLanguage("30303"));
                    return;
                }

                if (MessageBox.Show(PblFunction.ReadTextFromLanguage("30020"), PblFunction.ReadTextFromLanguage("30021"), MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    // The list reloads and success is shown only when DeleteWarehouse returns
                    // true.
                    if (DeleteClass.DeleteWarehouse(strID))
                    {
                        LoadDataFromDB();

                        MessageBox.Show(PblFunction.ReadTextFromLanguage("30018"));
                    }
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


        private void btnAddNew_Click(object sender, RoutedEventArgs e)
        {
            Var.NeedRefreshWarehouse = false;

            WarehouseEditWindow wnd = new WarehouseEditWindow();
            wnd.Owner = Window.GetWindow(this);

            wnd.PassParameters(1, null);
            wnd.ShowDialog();

            if (Var.NeedRefreshWarehouse)
            {
                LoadDataFromDB();
            }
        }

        private void chkShowInValidWarehouses_Checked(object sender, RoutedEventArgs e)
        {
            // Skips the reload when the event fires while the grid is not yet assigned.
            if (grd == null)
            {
                return;
            }

            LoadDataFromDB();

            // Stores 1 so the next window opens with disabled warehouses shown.
            Var.giniLocalConfig.WriteInt("remember", "show_disabled_warehouse", 1);
        }

        private void chkShowInValidWarehouses_Unchecked(object sender, RoutedEventArgs e)
        {
            if (grd == null)
            {
                return;
            }

            LoadDataFromDB();

            Var.giniLocalConfig.WriteInt("remember", "show_disabled_warehouse", 0);
        }

        private bool HasRightModify(string strID, bool blnShowMsg = true)
        {
            bool blnHasRight = false;

            try
            {
                // Edit is granted to admins or to users with WarehouseEdit; otherwise the
                // double-click returns silently.
                if ((Var.gUser.IsAdmin == 1) || (Var.gUser.WarehouseEdit == 1))
                {
                    blnHasRight = true;
                }
                else
                {
                    blnHasRight = false;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return blnHasRight;
        }

        private void grd_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (mstrWarehouseID == null)
                {
                    return;
                }

                if (!HasRightModify(mstrWarehouseID))
                {
                    return;
                }

                ShowEdit(mstrWarehouseID);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void grd_MouseLeave(object sender, MouseEventArgs e)
        {
            // Closes the shared tooltip when the pointer leaves the grid, since the copy action
            // may have opened it.
            Var.SmallTooltip.IsOpen = false;
        }

        private void grd_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try
            {
                Var.SmallTooltip.IsOpen = false;

                if (grd.SelectedItem != null)
                {
                    System.Data.DataRowView myDRV = (System.Data.DataRowView)grd.SelectedItem;

                    // Reads the id from the DataRow behind the selected view row.
                    mstrWarehouseID = myDRV.Row["warehouse_id"].ToString();
                }
                else
                {
                    mstrWarehouseID = null;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void mnuitemCopyCell_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Marks the click handled so it does not route further.
                e.Handled = true;

                Var.SmallTooltip.IsOpen = false;

                DataGridCellInfo ci = grd.CurrentCell;
                if (ci.Column == null)
                {
                    return;
                }

                var bc = ci.Column.GetCellContent(ci.Item);
                // The first column (DisplayIndex 0) is skipped. Other cells are cast to TextBlock,
                // and any other content throws into the catch.
                if (ci.Column.DisplayIndex <= 0)
                {
                    return;
                }

                string strContent = ((TextBlock)ci.Column.GetCellContent(ci.Item)).Text;
                if (strContent.Length > 0)
                {
                    // Empty cells are not copied.
                    SysFunction.CopyAndShowTooltip(strContent);
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
