/*
 * Lists the current owner's income categories in the grid with a total count, and lets the user
 * add, edit, delete and copy cell text. Add and edit open IncomeCategoryEditWindow modally. Before
 * that, the static mblnNeedRefersh flag is cleared; the edit window sets it through Feedback after
 * a successful save, and the list reloads only if it was set. Per-row edit and delete rights come
 * from the current user's flags and are written into extra columns of the loaded table. Deletion
 * is refused while money_io still references the category.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MySql.Data.MySqlClient;
using System.Data;

namespace seltalor.BaseDataFolder
{
    /// <summary>
    /// IncomeCategoryWindow.xaml 的交互逻辑
    /// </summary>
    public partial class IncomeCategoryWindow : Window
    {
        /// <summary>
        /// Static, so it is shared by every instance of this window. Each clear, ShowDialog, check
        /// sequence stays paired with its own dialog because ShowDialog blocks until that dialog
        /// closes.
        /// </summary>
        private static bool mblnNeedRefersh;
        /// <summary>
        /// Holds the category_id of the selected grid row, or null when nothing is selected. It is
        /// set in grd_SelectionChanged and read on double-click.
        /// </summary>
        private string mstrRowID;

        /// <summary>
        /// The grid is filled before Permission decides whether the add button shows.
        /// </summary>
        public IncomeCategoryWindow()
        {
            try
            {
                InitializeComponent();
                LoadDataFromDB();
                Permission();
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
                // Uses Hidden rather than Collapsed, so the button's layout space is kept when it
                // is not shown.
                if (MyClass.Var.gUser.IsAdmin == 1 || MyClass.Var.gUser.IncomeCategoryAdd == 1)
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
                MyClass.MysqlClass.CloseCnn();
                DataSet ds = new DataSet();
                // The two constant-0 columns give the DataTable has_right_edit and
                // has_right_delete columns that the loop below overwrites row by row.
                MySqlCommand cmd = new MySqlCommand("select *" +
                                                                                       ",  0 as has_right_edit" +
                                                                                       ", 0 as has_right_delete " +
                                                           " from income_category" +
                                                           " where owner_id=@owner_id" +
                                                           " order by category_name ", MyClass.MysqlClass.Connection);
                cmd.Parameters.AddWithValue("@owner_id", MyClass.Var.gstrOwnerID);
                MySqlDataAdapter msda = new MySqlDataAdapter(cmd);
                msda.Fill(ds, "ds");

                // Every row gets the same values, since they depend only on the current user. An
                // admin gets 1 and 1; otherwise each flag is 1 only when the matching
                // IncomeCategoryEdit or IncomeCategoryDelete right is 1. For example, a non-admin
                // with edit right 1 and delete right 0 ends each row with has_right_edit 1 and
                // has_right_delete 0.
                for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                {
                    int intEdit = 0;
                    int intDelete = 0;
                    if (MyClass.Var.gUser.IsAdmin == 1)
                    {
                        intEdit = 1;
                        intDelete = 1;
                    }
                    else
                    {
                        if (MyClass.Var.gUser.IncomeCategoryEdit == 1)
                        {
                            intEdit = 1;
                        }
                        if (MyClass.Var.gUser.IncomeCategoryDelete == 1)
                        {
                            intDelete = 1;
                        }
                    }
                    ds.Tables[0].Rows[i]["has_right_edit"] = intEdit;
                    ds.Tables[0].Rows[i]["has_right_delete"] = intDelete;
                }

                // The grid shows the rows in the query's name order. txtTotal shows the row count,
                // which is 0 when the owner has no categories.
                grd.ItemsSource = ds.Tables[0].DefaultView;
                txtTotal.Text = ds.Tables[0].Rows.Count.ToString();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                MyClass.MysqlClass.CloseCnn();
            }
        }
        /// <summary>
        /// Passes 2 as the operation type, the value the edit window's mode comment gives for
        /// modify. The list reloads only if that window reported a successful save.
        /// </summary>
        private void ShowEdit(string strID)
        {
            try
            {
                mblnNeedRefersh = false;
                IncomeCategoryEditWindow w = new IncomeCategoryEditWindow();
                w.Owner = Window.GetWindow(this);

                w.PassParameters(2, strID);
                w.ShowDialog();

                if (mblnNeedRefersh)
                {
                    this.LoadDataFromDB();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        private void imgEdit_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Reads the clicked image's Tag as the category ID. If the sender is not an Image,
                // the as-cast gives null and the resulting exception is shown in a message box.
                string strID = (sender as Image).Tag.ToString();
                ShowEdit(strID);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Called by IncomeCategoryEditWindow after a successful insert or update.
        /// </summary>
        public static void Feedback(bool blnNeedRefersh)
        {
            mblnNeedRefersh = blnNeedRefersh;
        }

        /// <summary>
        /// Looks for any money_io row of the current owner with voucher_type_id 25 that points at
        /// this category. If the query throws, the error is shown and false is returned, so the
        /// caller goes on to the confirmation prompt.
        /// </summary>
        private bool IsUsed(string strID)
        {
            bool isUsed = false;
            try
            {
                MySqlCommand cmd = new MySqlCommand("select row_id from money_io where income_expense_category_id=@category_id and voucher_type_id=25 and owner_id=@owner_id limit 0,1", MyClass.MysqlClass.Connection);
                cmd.Parameters.AddWithValue("@category_id", strID);
                cmd.Parameters.AddWithValue("@owner_id", MyClass.Var.gstrOwnerID);
                if (cmd.ExecuteScalar() != null)
                {
                    isUsed = true;
                    return isUsed;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return isUsed;
        }
    
        /// <summary>
        /// The reference check runs before the confirmation prompt. The list reloads and the
        /// success message shows only when DeleteIncomeCategory returns true; a false result leaves
        /// the list unchanged with no message.
        /// </summary>
        private void imgDelete_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                MyClass.MysqlClass.CloseCnn();
                string strID = (sender as Image).Tag.ToString();
                if (IsUsed(strID))
                {
                    MessageBox.Show(MyClass.PblFunction.ReadTextFromLanguage("30015"));//不能删除，该数据已被引用
                    return;
                }

                if (MessageBox.Show(MyClass.PblFunction.ReadTextFromLanguage("30020"), MyClass.PblFunction.ReadTextFromLanguage("30021"), MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    if (MyClass.DeleteClass.DeleteIncomeCategory(strID))
                    {
                        LoadDataFromDB();
                        MessageBox.Show(MyClass.PblFunction.ReadTextFromLanguage("30018"));
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                MyClass.MysqlClass.CloseCnn();
            }
        }

        /// <summary>
        /// Passes mode 1, the value the edit window's mode comment gives for add. It uses the same
        /// clear, ShowDialog, check sequence as ShowEdit, but without a try/catch.
        /// </summary>
        private void btnAddNew_Click(object sender, RoutedEventArgs e)
        {
            mblnNeedRefersh = false;
            IncomeCategoryEditWindow w = new IncomeCategoryEditWindow();
            w.Owner = Window.GetWindow(this);

            w.PassParameters(1);
            w.ShowDialog();

            if (mblnNeedRefersh)
            {
                this.LoadDataFromDB();
            }
        }

        /// <summary>
        /// Checking or unchecking the box simply reloads the list from the database.
        /// </summary>
        private void chkShowInValidWarehouses_Checked(object sender, RoutedEventArgs e)
        {
            LoadDataFromDB();
        }

        private void chkShowInValidWarehouses_Unchecked(object sender, RoutedEventArgs e)
        {
            LoadDataFromDB();
        }

        /// <summary>
        /// Opens the editor only when a row is selected and the user is an admin or holds the edit
        /// right; otherwise the double-click does nothing.
        /// </summary>
        private void grd_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (mstrRowID == null)
                {
                    return;
                }
                if (MyClass.Var.gUser.IsAdmin == 1 || MyClass.Var.gUser.IncomeCategoryEdit == 1)
                {
                    ShowEdit(mstrRowID);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        private void grd_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            MyClass.Var.SmallTooltip.IsOpen = false;
        }

        /// <summary>
        /// Closes the shared copy tooltip and records the selected row's category_id, or null when
        /// the selection is cleared.
        /// </summary>
        private void grd_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                MyClass.Var.SmallTooltip.IsOpen = false;
                if (grd.SelectedItem != null)
                {
                    DataRowView dv = (DataRowView)grd.SelectedItem;
                    mstrRowID = dv.Row["category_id"].ToString();
                }
                else
                {
                    mstrRowID = null;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Handled is set first so the menu click is not routed further. The text is copied only
        /// when a column is current, its display index is above 0, and the text is not empty, so
        /// the first displayed column is never copied. The content is cast to TextBlock, so a cell
        /// with other content throws and the error is shown.
        /// </summary>
        private void mnuitemCopyCell_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                e.Handled = true;
                MyClass.Var.SmallTooltip.IsOpen = false;
                System.Windows.Controls.DataGridCellInfo dgci = grd.CurrentCell;
                if (dgci.Column == null)
                {
                    return;
                }
                FrameworkElement feContent = dgci.Column.GetCellContent(dgci.Item);
                if (dgci.Column.DisplayIndex > 0)
                {
                    string strContent = ((TextBlock)dgci.Column.GetCellContent(dgci.Item)).Text;
                    if (strContent.Length > 0)
                    {
                        MyClass.SysFunction.CopyAndShowTooltip(strContent);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
