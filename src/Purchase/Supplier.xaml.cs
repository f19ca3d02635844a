/*
 * Shows a paged, filterable list of the current owner's suppliers and opens dialogs to add, edit,
 * view, import or delete them. RefreshGrid reloads every matching row into mDataSet through
 * LoadDataFromDB. ShowDataOfCurPage then copies only the current page's rows into a new table,
 * fills the due, address and permission columns for those rows, and binds that table to the grid.
 * The paging buttons only move mintCurPageNo and redraw from the cached set. Dialogs call the
 * static Feedback method to set a shared flag, and the handler reloads the grid after ShowDialog
 * returns if that flag is true.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MySql.Data.MySqlClient;
using seltalor.MyClass;

namespace seltalor.Purchase
{
    /// <summary>
    /// Supplier.xaml 的交互逻辑
    /// </summary>
    public partial class Supplier : UserControl
    {
        /// <summary>
        /// Holds the full filtered result as table "Query" and is replaced on every load. It stays
        /// null until the first load, and the page-size handler uses that to skip paging before any
        /// data exists.
        /// </summary>
        private DataSet mDataSet = null;
        /// <summary>
        /// 1-based page number. ShowDataOfCurPage writes the clamped value back here, so it can
        /// become 0 when the result is empty.
        /// </summary>
        private int mintCurPageNo = 1;
        private int mintTotalPageNo = 0;
        /// <summary>
        /// Starts at 10, but ShowDataOfCurPage overwrites it with the combo's value, or with 12
        /// when nothing is selected. grd_LoadingRow uses it to number rows across pages.
        /// </summary>
        private int mintRowsOfEachPage = 10;
        /// <summary>
        /// Static, so every instance of this control shares it. Feedback sets it, and the add,
        /// edit, view and import handlers read it after their dialog closes.
        /// </summary>
        private static bool mblnNeedRefreshData = false;
        /// <summary>
        /// These two fields hold the selected row's id and its has_right_edit value.
        /// grd_SelectionChanged keeps them current and the double-click handler reads them.
        /// </summary>
        private string mstrSupplierID=null;
        private int mintHasRightEdit = 0;
        public Supplier()
        {
            // The order matters: InitCtrls fills the category and page-size combos before
            // RefreshGrid reads them to build the query and the page size.
            try
            {
                InitializeComponent();
                InitCtrls();
                RefreshGrid();
                Permission();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        //权限控制
        private void Permission()
        {
            // Admin rights alone are enough to show each button. Collapsed also removes the button
            // from the layout rather than just hiding it.
            if (Var.gUser.SupplierAdd == 1 || Var.gUser.IsAdmin==1)
            {
                btnAddNew.Visibility = Visibility.Visible;
            }
            else
            {
                btnAddNew.Visibility = Visibility.Collapsed;
            }
            if (Var.gUser.SupplierImport == 1 || Var.gUser.IsAdmin == 1)
            {
                btnImport.Visibility = Visibility.Visible;
            }
            else
            {
                btnImport.Visibility = Visibility.Collapsed;
            }
        }
        /// <summary>
        /// 初始控件
        /// </summary>
        private void InitCtrls()
        {
            try
            {
                MysqlClass.CloseCnn();
                // Categories are limited to the current owner and sorted by name, matching the
                // owner filter used for the suppliers themselves.
                string strSql=" select category_id,category_name from supplier_category where owner_id="+ Var.gstrOwnerID + " order by category_name ";
                SysFunction.cboLoadFromDB(cboCategory, strSql, true, false, 0);

                SysFunction.cboLoadPaging(cboRowsOfEachPage, 0);
                // Hides the third grid column (index 2) from the start.
                this.grd.Columns[2].Visibility = Visibility.Collapsed;
            }
            catch (Exception ex)
            {MessageBox.Show(ex.Message);}
            finally { MysqlClass.CloseCnn(); }
        }
        /// <summary>
        /// 刷新表格
        /// </summary>
        public void RefreshGrid()
        {
            try
            {
                // The current page number is kept across reloads. For example, on page 5 a new
                // search returning 23 rows at 10 per page gives 3 pages, so page 3 is shown.
                LoadDataFromDB();
                ShowDataOfCurPage(mintCurPageNo);
                // Clearing the flag after a reload keeps a stale true from causing another reload
                // when a later dialog closes without calling Feedback.
                if (mblnNeedRefreshData == true)
                {
                    mblnNeedRefreshData = false;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// 从数据库载入数据
        /// </summary>
        private void LoadDataFromDB()
        {
            string strSql;
            string strWhere="";
            try
            {
                MysqlClass.CloseCnn();

                if (mDataSet != null)
                {
                    mDataSet = null;
                }
                // A new DataSet per load drops the previous rows, so each page is cut from the
                // latest query only.
                mDataSet = new DataSet();
                // The due_new, addr_new, has_right_edit and has_right_delete columns are
                // placeholders here; ShowDataOfCurPage fills them, but only for the rows on the
                // visible page. The left joins keep suppliers that have no category or status, and
                // only rows of type 2 or 3 are included.
                strSql="select distinct customer_supplier.*,'' as due_new,'' as addr_new, status_def.status_name,supplier_category.category_name, 0 as has_right_edit,0 as has_right_delete  from customer_supplier "; 
                                strSql += " left join supplier_category on supplier_category.category_id=customer_supplier.supplier_category_id "
                                + " left join status_def on status_def.status_id=customer_supplier.status_id  "
                                + " where customer_supplier.owner_id=@owner_id  and (type=2 or type=3)";
                // Keywords are trimmed, so input made only of spaces adds no name filter.
                string strKeywords = txtKeywords.Text.Trim();
                if (strKeywords.Length > 0)
                {
                    strWhere += " and customer_supplier.cs_name like @keywords";
                }
                // A null or blank SelectedValue means no category filter. The same test decides below
                // whether @category_id is added, so the clause and the parameter must change
                // together.
                if (cboCategory.SelectedValue != null && cboCategory.SelectedValue.ToString().Length > 0)
                {
                    strWhere += " and customer_supplier.supplier_category_id=@category_id";
                }
                if (strWhere.Length > 0)
                {
                    strSql += strWhere;
                }
                strSql += " order by customer_supplier.cs_name asc ";
               
                // Values reach the SQL only as parameters, and each one is added under the same
                // test that added its clause above.
                MySqlCommand objCmd = new MySqlCommand(strSql, MysqlClass.Connection);
                objCmd.Parameters.AddWithValue("@owner_id", Var.gstrOwnerID);
                if (strKeywords.Length > 0)
                {
                    // The keywords are wrapped in % so they match anywhere in cs_name; for
                    // example, "acme" becomes "%acme%".
                    objCmd.Parameters.AddWithValue("@keywords", "%" + strKeywords + "%");
                }
                if (cboCategory.SelectedValue != null && cboCategory.SelectedValue.ToString().Length > 0)
                {
                    objCmd.Parameters.AddWithValue("@category_id", cboCategory.SelectedValue.ToString());
                }
                MySqlDataAdapter sqlda = new MySqlDataAdapter(objCmd);
                // If the query fails, mDataSet keeps no table, and ShowDataOfCurPage then reports
                // its own error when it reads Tables[0].
                sqlda.Fill(mDataSet, "Query");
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
        private void cboCustomerCategory_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Raising the Search button's Click sends a category change through the same reload
            // path as clicking Search.
            btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }

        private void btnFirstPage_Click(object sender, RoutedEventArgs e)
        {
            mintCurPageNo = 1;
            ShowDataOfCurPage(mintCurPageNo);
        }

        private void btnLastPage_Click(object sender, RoutedEventArgs e)
        {
            // Paging buttons redraw from the cached mDataSet without querying again.
            // ShowDataOfCurPage clamps the page number it is given.
            mintCurPageNo = mintTotalPageNo;
            ShowDataOfCurPage(mintCurPageNo);
        }

        private void btnPrevPage_Click(object sender, RoutedEventArgs e)
        {
            // Only steps back above page 1. The else branch just repairs a value below 1 and does
            // not redraw.
            if (mintCurPageNo > 1)
            {
                mintCurPageNo--;
                ShowDataOfCurPage(mintCurPageNo);
            }
            else
            {
                if (mintCurPageNo < 1)
                {
                    mintCurPageNo = 1;
                }
            }
           
        }

        private void btnNextPage_Click(object sender, RoutedEventArgs e)
        {
            // Steps forward only while another page exists. Otherwise the number is pinned to the
            // last page without a redraw.
            if (mintCurPageNo < mintTotalPageNo)
            {
                mintCurPageNo++;
                ShowDataOfCurPage(mintCurPageNo);
            }
            else
            {
                mintCurPageNo = mintTotalPageNo;
            }
           
        }

        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            RefreshGrid();
        }

        private void txtKeywords_KeyDown(object sender, KeyEventArgs e)
        {
            // Pressing Enter in the keyword box runs the same search as the Search button.
            if (e.Key == Key.Enter)
            {
                btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
        }

        /// <summary>
        /// 选中行改变
        /// </summary>
        private void cboRowsOfEachPage_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Nothing is loaded yet, so there is nothing to page.
            if (mDataSet == null)
            {
                return;
            }
            // A new page size changes the page count, so the view restarts at page 1.
            mintCurPageNo = 1;
            ShowDataOfCurPage(mintCurPageNo);

        }
        /// <summary>
        /// 删除
        /// </summary>
        private void imgDelete_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The clicked image's Tag holds the supplier's row_id.
                string strRowID = (sender as Image).Tag.ToString();
                //strRowID 为supplier的ID
                if (PurchaseClass.IsUsingSupplier(strRowID) == true)
                {
                    MessageBox.Show(PblFunction.ReadTextFromLanguage("30233"));
                    return;
                }
                MysqlClass.CloseCnn();
                // The supplier name is read only to show it in the confirmation text.
                string strName = MysqlClass.GetOneFieldValue("select cs_name from customer_supplier where row_id=" + strRowID);
                if (MessageBox.Show(PblFunction.ReadTextFromLanguage("30020") + "(" + strName + ")", PblFunction.ReadTextFromLanguage("30021"), MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    if (DeleteClass.DeleteSupplier(strRowID) == true)
                    {
                        SysFunction.SetFlagOfSupplier(true);//刷新Purchase.xaml供应商Grid
                        // The reload and the success message happen only when DeleteSupplier
                        // returns true.
                        RefreshGrid();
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

        private void grd_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            // Numbering continues across pages. For example, on page 3 with 10 rows per page, the
            // first row gets 0 + 1 + 2*10 = 21.
            e.Row.Header = e.Row.GetIndex() + 1 + (mintCurPageNo - 1) * mintRowsOfEachPage;
        }

        private void btnAddNew_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Clearing the flag first means only a Feedback(true) raised during this dialog
                // triggers the reload.
                mblnNeedRefreshData = false;
                SupplierSetupWindow objWindow = new SupplierSetupWindow() { Owner = Window.GetWindow(this) };
                objWindow.ReceiveData(1, null);//1是新增
                objWindow.ShowDialog();
                if (mblnNeedRefreshData == true)
                {
                    RefreshGrid();
                }
            }
            catch (Exception ex)
            {MessageBox.Show(ex.Message);}
        }

        private void imgEdit_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                string strRowID = (sender as Image).Tag.ToString();
                // An empty Tag means there is no row to open.
                if (strRowID.Length <= 0)
                {
                    return;
                }
                ShowEdit(strRowID);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        private void ShowEdit(string strSupplierID)
        {
            try
            {
                SupplierSetupWindow objWindow = new SupplierSetupWindow() { Owner = Window.GetWindow(this) };
                objWindow.ReceiveData(2, strSupplierID);//2是编辑
                objWindow.ShowDialog();
                // Unlike the add handler, the flag is not cleared before the dialog opens; it
                // relies on the previous reload having left it false.
                if (mblnNeedRefreshData == true)
                {
                    RefreshGrid();
                }
            }
            catch (Exception ex)
            {MessageBox.Show(ex.Message);}
        }
        private void btnImport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // An expired online trial blocks the import before its window opens.
                if (Var.gblnIsUsingOnlineTrial == true && Var.gblnHasExpired == true)
                {
                    MessageBox.Show(PblFunction.ReadTextFromLanguage("30227"));
                    return;
                }
                SupplierImportWindow frm = new SupplierImportWindow() { Owner = Window.GetWindow(this) };
                frm.ShowDialog();
                if (mblnNeedRefreshData == true)
                {
                    RefreshGrid();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void imgView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                string strRowID = (sender as Image).Tag.ToString();
                if (strRowID.Length <= 0)
                {
                    return;
                }
                SupplierSetupWindow objWindow = new SupplierSetupWindow() { Owner = Window.GetWindow(this) };
                objWindow.ReceiveData(3, strRowID);//3是查看
                objWindow.ShowDialog();
                if (mblnNeedRefreshData == true)
                {
                    RefreshGrid();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            txtKeywords.Text = "";
            // A null category means LoadDataFromDB adds no category clause.
            cboCategory.SelectedValue = null;
        }

        private void grd_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Nothing happens when no row is selected.
                if (mstrSupplierID == null)
                {
                    return;
                }
                // Editing by double-click needs both the user's SupplierEdit flag and a
                // has_right_edit of 1 on the selected row, as set in ShowDataOfCurPage.
                if (Var.gUser.SupplierEdit == 1 && mintHasRightEdit == 1)
                {
                    ShowEdit(mstrSupplierID);
                }
            }
            catch (Exception ex)
            {MessageBox.Show(ex.Message);}
        }

        private void grd_MouseLeave(object sender, MouseEventArgs e)
        {
            // The tooltip shown after copying a cell is closed when the pointer leaves the grid.
            Var.SmallTooltip.IsOpen = false;
        }

        private void grd_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                Var.SmallTooltip.IsOpen = false;
                if (grd.SelectedItem != null)
                {
                    // Each item is a DataRowView because the grid's ItemsSource is a DataView.
                    DataRowView objCurRow = (DataRowView)grd.SelectedItem;
                    mstrSupplierID = objCurRow.Row["row_id"].ToString();
                    // has_right_edit is always 0 or 1 on bound rows, because ShowDataOfCurPage
                    // sets it for every row on the page.
                    mintHasRightEdit = int.Parse(objCurRow.Row["has_right_edit"].ToString());
                }
                else
                {
                    mstrSupplierID = null;
                    mintHasRightEdit = 0;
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
                // Marking the event handled stops it from bubbling further.
                e.Handled = true;
                Var.SmallTooltip.IsOpen = false; 
                var objCurCell = grd.CurrentCell;
                if (objCurCell.Column == null)
                {
                    return;
                }
                var value = objCurCell.Column.GetCellContent(objCurCell.Item);//这是最重要的
                if (objCurCell.Column.DisplayIndex > 0)//不复制序号列
                {
                    // The cast expects a TextBlock cell. Any other cell content throws, and the
                    // catch below shows the message.
                    string strValue = ((TextBlock)objCurCell.Column.GetCellContent(objCurCell.Item)).Text;
                    if (strValue.Length > 0)
                    {
                        SysFunction.CopyAndShowTooltip(strValue);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        //反馈，内部调用
        public static void Feedback( bool blnNeedRefershData)
        {
            // Static, so a dialog can report back without a reference to this control. The value
            // it sets is shared by every instance.
            mblnNeedRefreshData = blnNeedRefershData;
        }
        /// <summary>
        /// 显示当前页的数据
        /// </summary>
        private void ShowDataOfCurPage(int intCurPageNo)
        {
            try
            {
                int intRowsOfEachPage;
                // With no page size selected, 12 rows per page are used.
                if (cboRowsOfEachPage.SelectedItem == null)
                {
                    intRowsOfEachPage = 12;
                }
                else
                {
                    intRowsOfEachPage = int.Parse((cboRowsOfEachPage.SelectedItem as DataRowView)["rows_of_show"].ToString());
                }
                mintRowsOfEachPage = intRowsOfEachPage;

                // The whole page count comes from the cached row count, so paging never queries
                // the database.
                int intTotalRecords = mDataSet.Tables[0].Rows.Count;

                txtTotalRecords.Text = Convert.ToString(intTotalRecords);
                //最大页码
                mintTotalPageNo = intTotalRecords / intRowsOfEachPage;
                // Rounds the page count up. For example, 23 rows at 10 per page gives 23 / 10 = 2
                // with remainder 3, so there are 3 pages.
                if (intTotalRecords % intRowsOfEachPage > 0)
                {
                    mintTotalPageNo++;
                }

                // The page number is clamped to 1..mintTotalPageNo. With no records the total is
                // 0, so the page becomes 0.
                if (intCurPageNo < 1)
                {
                    intCurPageNo = 1;
                }
                else
                {
                    if (intCurPageNo > mintTotalPageNo)
                    {
                        intCurPageNo = mintTotalPageNo;
                    }
                }
                mintCurPageNo = intCurPageNo;
                txtCurPageNo.Text = Convert.ToString(intCurPageNo);

                // Hidden keeps the buttons' space in the layout, so the bar does not shift when
                // they appear or disappear.
                if (mintTotalPageNo <= 1)
                {
                    btnFirstPage.Visibility = Visibility.Hidden;
                    btnNextPage.Visibility = Visibility.Hidden;
                    btnPrevPage.Visibility = Visibility.Hidden;
                    btnLastPage.Visibility = Visibility.Hidden;
                }
                else if (intCurPageNo == 1)
                {
                    btnFirstPage.Visibility = Visibility.Hidden;
                    btnPrevPage.Visibility = Visibility.Hidden;
                    btnNextPage.Visibility = Visibility.Visible;
                    btnLastPage.Visibility = Visibility.Visible;
                }
                else if (intCurPageNo > 1 && intCurPageNo < mintTotalPageNo)
                {
                    btnFirstPage.Visibility = Visibility.Visible;
                    btnPrevPage.Visibility = Visibility.Visible;
                    btnNextPage.Visibility = Visibility.Visible;
                    btnLastPage.Visibility = Visibility.Visible;
                }
                else
                {
                    btnFirstPage.Visibility = Visibility.Visible;
                    btnPrevPage.Visibility = Visibility.Visible;
                    btnNextPage.Visibility = Visibility.Hidden;
                    btnLastPage.Visibility = Visibility.Hidden;
                }

                //插入要显示行
                DataTable dtData = new DataTable();
                // Clone copies only the schema, so the page table has the same columns and no
                // rows.
                dtData = mDataSet.Tables[0].Clone();
                // For example, page 3 at 10 rows per page gives begin 20 and end 29, and end is
                // cut to 22 when there are 23 rows. With no records the page is 0, so begin -10
                // becomes 0 and end becomes -1, and the loop copies nothing.
                int intBegin = intRowsOfEachPage * (intCurPageNo - 1);
                if (intBegin < 0)
                {
                    intBegin = 0;
                }
                int intEnd = intBegin + intRowsOfEachPage - 1;
                if (intEnd > intTotalRecords - 1)
                {
                    intEnd = intTotalRecords - 1;
                }
                for (int intI = intBegin; intI <= intEnd; intI++)
                {
                    // ImportRow copies the row, so the due, address and rights values written
                    // below do not change the cached set.
                    dtData.ImportRow(mDataSet.Tables[0].Rows[intI]);
                }
                string strSupplierID;
                string strTempDue;
                for (int intI = 0; intI < dtData.Rows.Count; intI++)
                {
                    strSupplierID = dtData.Rows[intI]["row_id"].ToString();
                    // The per-row due and address lookups run only for the rows on the visible
                    // page, so their cost grows with the page size, not with the total result.
                    strTempDue=PurchaseClass.GetTotalDue(strSupplierID, null, null);
                    dtData.Rows[intI]["due_new"] = strTempDue;
                    dtData.Rows[intI]["addr_new"] = CustomerClass.GetAllAddress(strSupplierID,false);
                    int intHasRightEdit=0;
                    int intHasRightDelete=0;
                    // The rights depend only on the current user, so every row on the page gets
                    // the same values.
                    if (Var.gUser.IsAdmin == 1 || Var.gUser.SupplierEdit == 1)
                    { intHasRightEdit = 1; }
                    if (Var.gUser.IsAdmin == 1 || Var.gUser.SupplierDelete == 1)
                    { intHasRightDelete = 1; }
                    dtData.Rows[intI]["has_right_edit"] = intHasRightEdit;
                    dtData.Rows[intI]["has_right_delete"] = intHasRightDelete;
                }
                // The grid binds to the page table's DefaultView, which is also why selected items
                // arrive as DataRowView.
                grd.ItemsSource = dtData.DefaultView;
                dtData.Dispose();
                if (mblnNeedRefreshData == true)
                {
                    // The flag is cleared again so that redrawing a page also leaves no pending
                    // reload.
                    mblnNeedRefreshData = false;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

    }
}
