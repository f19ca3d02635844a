/*
 * Shows the owner's users in a paged, filterable DataGrid with per-row action rights. RefreshGrid
 * runs LoadDataFromDB, which fills mDataSet with every matching row. It then calls
 * ShowDataOfCurPage, which copies one page into a new table, fills its can_delete, can_edit and
 * visible_permission columns from the current user's rights, and binds it. Paging buttons and the
 * page-size combo only re-slice mDataSet. Search, the show-all checkbox and a successful delete
 * reload from the database. After the add or edit dialog closes, the grid reloads only if the
 * static flag set through Feedback asks for it. grd_SelectionChanged caches the selected row's ID
 * and edit right for double-click editing.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using seltalor.MyClass;
using MySql.Data.MySqlClient;
using System.Data;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Effects;

namespace seltalor.Settings
{
    /// <summary>
    /// UserSettings.xaml 的交互逻辑
    /// </summary>
    public partial class UserSettings
    {

        /// <summary>
        /// One-based; ShowDataOfCurPage clamps it into the valid page range and stores the result
        /// back here.
        /// </summary>
        private int mintCurPageNo = 1;
        /// <summary>
        /// Holds the page size last used by ShowDataOfCurPage; grd_LoadingRow uses it to number
        /// rows across pages.
        /// </summary>
        private int mintRowsOfEachPage = 10;

        /// <summary>
        /// Holds all rows matching the current filters in a single table named "Query", read as
        /// Tables[0].
        /// </summary>
        private DataSet mDataSet;
        /// <summary>
        /// Recomputed on each ShowDataOfCurPage; it is 0 before the first display and when the
        /// query returns no rows.
        /// </summary>
        private int mintTotalPageNo = 0;
        private static bool mblnNeedRefreshData; //user form需要訪問本對象的公共成員，以刷新數據

        private string mstrUserID;   //記錄當前選中行的ID
        private int mintCanEdit;  //記錄當前選中行的編輯權限

        #region 構造函數

        public UserSettings()
        {
            try
            {
                InitializeComponent(); //加載xaml生成的代碼

                // InitCtrls fills the page-size combo before the first page is drawn.
                InitCtrls(); //初始化頁面的各個控件

                RefreshGrid(); //刷新數據網格
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }

        #endregion

        #region 公用方法

        public static void Feedback(bool blnNeedToRefresh)
        {
            // Only stores the flag; btnAddNew_Click and ShowEdit read it after ShowDialog returns
            // and reload when it is true.
            mblnNeedRefreshData = blnNeedToRefresh;
        }
        #endregion

        #region 私有方法

        /// <summary>
        /// 初始化界面各控件
        /// </summary>

        private void InitCtrls()
        {
            try
            {
                SysFunction.cboLoadPaging(this.cboRowsOfEachPage, 0);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// 刷新數據網格
        /// </summary>
        public void RefreshGrid()
        {
            try
            {
                LoadDataFromDB(); //將數據從數據庫讀到dataset中 

                ShowDataOfCurPage(mintCurPageNo);

                // Cleared after a reload so the next dialog triggers a reload only if it sets the
                // flag again.
                mblnNeedRefreshData = false; //恢復數據刷新狀態 
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void LoadDataFromDB()
        {
            string strSQL;
            string strWhere = "";

            try
            {
                MysqlClass.CloseCnn();

                if (mDataSet != null)
                {
                    mDataSet = null;
                }
                // A new DataSet is made on each load because Fill adds rows to an existing table,
                // which would mix old and new results.
                mDataSet = new DataSet();

                // The zero columns are placeholders that ShowDataOfCurPage overwrites per page;
                // status_note and forbid_login_note are translated labels picked in SQL from
                // is_admin, on_job and forbid_login. Each later filter starts with " and " so it
                // chains after the owner_id condition.
                strSQL = "select user.*, 0 as can_delete,0 as can_edit,0 as visible_permission,0 as can_resetpsw,0 as visible_forbid, (case when (is_admin = 1) then " + PblFunction.SngQuote(PblFunction.ReadTextFromLanguage("10590")) + " when (is_admin = 0 and on_job = 1) then " + PblFunction.SngQuote(PblFunction.ReadTextFromLanguage("10345")) + " else " + PblFunction.SngQuote(PblFunction.ReadTextFromLanguage("10591")) + " end) as status_note, if (forbid_login=1," + PblFunction.SngQuote(PblFunction.ReadTextFromLanguage("10348")) + "," + PblFunction.SngQuote(PblFunction.ReadTextFromLanguage("10349")) + ")  as forbid_login_note "
                               + " from user  "
                               + " where owner_id=" + Var.gstrOwnerID;

                //增加查詢條件
                string strKeywords = txtKeywords.Text.Trim();
                if (strKeywords.Length > 0)
                {
                    // One keyword is matched against four columns joined by OR, and the whole
                    // group is ANDed with the owner filter.
                    strWhere = strWhere + " and (username like " + PblFunction.SqlLike(strKeywords)
                                         + " or fullname like " + PblFunction.SqlLike(strKeywords)
                                         + " or mobile like " + PblFunction.SqlLike(strKeywords)
                                         + " or email like " + PblFunction.SqlLike(strKeywords) + ")";
                }

                //增加查詢條件：显示已离职用户
                if (chkShowInvalidUser.IsChecked == false)
                {
                    // With the box unchecked only rows with on_job=1 are kept; checked, the on_job
                    // filter is dropped.
                    strWhere += " and on_job=1 ";
                }

                //組合where條件
                if (strWhere.Length > 0)
                {
                    strSQL += strWhere;
                }

                //增加排序字段
                strSQL += " order by is_admin desc,fullname asc ";

                MySqlDataAdapter cmdAdapter = new MySqlDataAdapter(new MySqlCommand(strSQL, MysqlClass.Connection));
                cmdAdapter.Fill(mDataSet, "Query");

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                MysqlClass.CloseCnn(); //在自動連接的情況下，要手動關閉數據庫，防止頻繁地打開關閉鏈接，出現鏈接不上的狀況
            }
        }

        /// <summary>
        /// 頁數按鈕事件
        /// </summary>
        private void btnFirstPage_Click(object sender, RoutedEventArgs e)
        {
            mintCurPageNo = 1;
            ShowDataOfCurPage(mintCurPageNo);
        }

        private void btnLastPage_Click(object sender, RoutedEventArgs e)
        {
            // When there are no rows the total is 0, and ShowDataOfCurPage sets the page to 0.
            mintCurPageNo = mintTotalPageNo;
            ShowDataOfCurPage(mintCurPageNo);
        }

        private void btnPrevPage_Click(object sender, RoutedEventArgs e)
        {
            // Moves back only above page 1; the else branch just repairs a value below 1 without
            // redrawing.
            if (mintCurPageNo > 1)
            {
                mintCurPageNo = mintCurPageNo - 1;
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
            // At or past the last page the number is pinned to the total and nothing is redrawn.
            if (mintCurPageNo >= mintTotalPageNo)
            {
                mintCurPageNo = mintTotalPageNo;
            }
            else
            {
                mintCurPageNo = mintCurPageNo + 1;
                ShowDataOfCurPage(mintCurPageNo);
            }
        }


        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            RefreshGrid();
        }

        private void txtKeywords_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                // Enter raises the search button's Click, so it runs the same reload as a mouse
                // click.
                btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
        }

        /// <summary>
        /// 每頁行數發生修改時
        /// </summary>
        private void cboRowsOfEachPage_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (mDataSet == null)  //未初始化時就發生顯示，直接跳出
            {
                return;
            }
            //設置當前顯示的頁數
            mintCurPageNo = 1;

            // A new page size returns to page 1 and re-slices the loaded rows without querying the
            // database.
            ShowDataOfCurPage(mintCurPageNo);
        }

        private void imgDelete_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                string strUserID = (sender as Image).Tag.ToString();

                // A user that UserClass.IsUsing reports as in use is refused before any
                // confirmation is shown.
                if (UserClass.IsUsing(strUserID))
                {
                    MessageBox.Show(PblFunction.ReadTextFromLanguage("30282"));
                    return;
                }

                MysqlClass.CloseCnn();

                string strUserName = UserClass.GetUserName(strUserID);
                // The prompt shows the user name; only OK deletes, and the grid reloads only when
                // DeleteUser returns true.
                if (MessageBox.Show(PblFunction.ReadTextFromLanguage("30020") + "(" + strUserName + ")", PblFunction.ReadTextFromLanguage("30021"), MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    //刪除用戶數據
                    if (DeleteClass.DeleteUser(strUserID) == true)
                    {
                        MessageBox.Show(PblFunction.ReadTextFromLanguage("30018"));
                        RefreshGrid();
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);

            }
            finally
            {
                MysqlClass.CloseCnn(); //在自動連接的情況下，要手動關閉數據庫，防止頻繁地打開關閉鏈接，出現鏈接不上的狀況
            }
        }

        private void grd_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            // Numbers continue across pages: with 10 rows per page on page 3, the first row is 0 +
            // 1 + 2 * 10 = 21.
            e.Row.Header = e.Row.GetIndex() + 1 + (mintCurPageNo - 1) * mintRowsOfEachPage;
        }

        private void btnAddNew_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                UserEditWindow window = new UserEditWindow();
                window.Owner = Window.GetWindow(this);
                // Mode 1 is passed with no ID; ShowEdit passes 2 and the view handler passes 3.
                window.ReceiveData(1, null); //新增方式
                window.ShowDialog();

                // The flag reflects what was set through Feedback while the dialog was open.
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

        private void ShowEdit(string strUserID)
        {
            try
            {
                UserEditWindow window = new UserEditWindow();
                window.Owner = Window.GetWindow(this);
                window.ReceiveData(2, strUserID); //編輯方式

                window.ShowDialog();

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

        private void imgEdit_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                string strUserID = (sender as Image).Tag.ToString();
                // An empty tag opens nothing.
                if (strUserID == null || strUserID.Length <= 0)
                {
                    return;
                }

                ShowEdit(strUserID);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// 查看用戶
        /// </summary>
        private void imgView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                string strUserID = (sender as Image).Tag.ToString();
                if (strUserID.Length <= 0)
                {
                    return;
                }

                UserEditWindow window = new UserEditWindow();
                window.Owner = Window.GetWindow(this);

                // No refresh check follows the view dialog, unlike the add and edit paths.
                window.ReceiveData(3, strUserID); //查看
                window.ShowDialog();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void imgResetPSW_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void chkShowInvalidUser_Checked(object sender, RoutedEventArgs e)
        {
            // Checking and unchecking both rerun the search so the on_job filter applies at once.
            btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }

        private void chkShowInvalidUser_Unchecked(object sender, RoutedEventArgs e)
        {
            btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }

        private void imgPerssion_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            string strUserID = (sender as Image).Tag.ToString();
            // The cast requires this page to sit inside a MainWindow; the clicked row's user ID is
            // passed on to OpenTab.
            MainWindow mainWindow = (MainWindow)Window.GetWindow(this);

            mainWindow.OpenTab(sender, e, 301, -1, strUserID, null, null);

        }

        private void imgForbid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }
        //雙击显示编辑窗口
        private void grd_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // mstrUserID and mintCanEdit come from grd_SelectionChanged; the edit dialog opens
                // only when the row's computed can_edit is 1.
                if (mstrUserID == null)
                {
                    return;
                }

                if (mintCanEdit == 1)
                {
                    ShowEdit(mstrUserID);
                }


            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void grd_MouseLeave(object sender, MouseEventArgs e)
        {
            // Closes the shared tooltip that the copy action opens.
            Var.SmallTooltip.IsOpen = false;
        }

        private void mnuitemCopyCell_Click(object sender, RoutedEventArgs e)
        {

            try
            {
                e.Handled = true; //阻止事件冒泡

                Var.SmallTooltip.IsOpen = false;

                DataGridCellInfo colIndex = grd.CurrentCell; //获得当前CELL的列号

                if (colIndex.Column == null)
                {
                    return;
                }

                var temp = colIndex.Column.GetCellContent(colIndex.Item);
                // Cells in display column 0 are not copied. Other cells are cast to TextBlock, so
                // a cell of another type throws and the catch below shows the message.
                if (colIndex.Column.DisplayIndex > 0)
                {
                    string strText = ((TextBlock)colIndex.Column.GetCellContent(colIndex.Item)).Text;//获得cell的内容
                    if (strText.Length > 0)
                    {
                        SysFunction.CopyAndShowTooltip(strText); //拷贝到剪贴板，并且再冒泡显示            
                    }
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void grd_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                Var.SmallTooltip.IsOpen = false;

                if (grd.SelectedItem != null)
                {
                    DataRowView selRow = (DataRowView)grd.SelectedItem;
                    mstrUserID = selRow.Row["user_id"].ToString();
                    // This can_edit value comes from the page table that ShowDataOfCurPage filled,
                    // not from the query's placeholder 0.
                    mintCanEdit = int.Parse(selRow.Row["can_edit"].ToString());
                }
                else
                {
                    // With no selection both values are reset, so a double-click does nothing.
                    mstrUserID = null;
                    mintCanEdit = 0;
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            // Only clears the text; the grid keeps its rows until the next search.
            txtKeywords.Text = "";

        }

        /// <summary>
        /// 將當前頁的數據顯示到數據網格上
        /// </summary>
        private void ShowDataOfCurPage(int intCurPageNo)
        {
            int start;
            int last;
            int rows_total;

            try
            {
                //取得每頁需要顯示的行數
                int intRowsOfEachPage;
                if (cboRowsOfEachPage.SelectedItem == null)
                {
                    // Defaults to 12 rows when the combo has no selection; otherwise it uses the
                    // rows_of_show column of the selected item.
                    intRowsOfEachPage = 12;
                }
                else
                {
                    intRowsOfEachPage = (int)int.Parse(((DataRowView)(cboRowsOfEachPage.SelectedItem))["rows_of_show"].ToString());
                }
                mintRowsOfEachPage = intRowsOfEachPage;

                //取得數據集的總行數
                rows_total = (int)(mDataSet.Tables[0].Rows.Count);
                txtTotalRecords.Text = Convert.ToString(rows_total);

                //計算頁數
                mintTotalPageNo = rows_total / intRowsOfEachPage;
                // This rounds the page count up: 25 rows at 10 per page gives 2 full pages with 5
                // rows left over, so 3 pages.
                if (rows_total % intRowsOfEachPage > 0)
                {
                    mintTotalPageNo = mintTotalPageNo + 1;
                }

                //設置當前顯示的頁數
                if (intCurPageNo < 1)
                {
                    // With no rows the total is 0, so a requested page 1 falls to 0 and shows "0 /
                    // 0". start then clamps to 0 and last to -1, so no rows are copied.
                    intCurPageNo = 1;
                }
                else if (intCurPageNo > mintTotalPageNo)
                {
                    intCurPageNo = mintTotalPageNo;
                }
                mintCurPageNo = intCurPageNo;

                //顯示頁數
                txtCurPageNo.Text = intCurPageNo.ToString() + " / " + mintTotalPageNo.ToString();

                //設置頁數按鈕的可用性
                if (mintTotalPageNo <= 1)
                {
                    // One page or fewer hides all four buttons. On the first page only the back
                    // buttons are hidden, and on the last page only the forward buttons.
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
                else if ((intCurPageNo > 1) && (intCurPageNo < mintTotalPageNo))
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

                //************************
                //顯示Grid
                //************************    

                int intCol;
                DataTable tblTemp = new DataTable();

                //copy表結構到新表用于顯示
                tblTemp = mDataSet.Tables[0].Clone();

                //新頁開始行號
                start = intRowsOfEachPage * (intCurPageNo - 1);
                // For example, page 3 at 10 rows gives start 20 and last 29. With 25 rows, last is
                // cut to 24, so rows 20 to 24 are copied.
                if (start < 0)
                {
                    start = 0;
                }

                //新頁結束行號
                last = start + intRowsOfEachPage - 1;
                if (last > rows_total - 1)
                {
                    last = rows_total - 1;
                }

                //注入顯示數據
                for (intCol = start; intCol <= last; intCol++)
                {
                    tblTemp.ImportRow(mDataSet.Tables[0].Rows[intCol]);
                }

                //設置每行的操作權限
                for (intCol = 0; intCol < tblTemp.Rows.Count; intCol++)
                {
                    int intCanDelete = 0;
                    int intCanEdit = 0;
                    int intVisible_permission = 0;

                    
                    string strID = tblTemp.Rows[intCol]["user_id"].ToString();
                    string strUserName = tblTemp.Rows[intCol]["username"].ToString();

                    int intIsAdmin = (int)int.Parse(tblTemp.Rows[intCol]["is_admin"].ToString());
                    int intForbidLogin = (int)int.Parse(tblTemp.Rows[intCol]["forbid_login"].ToString());

                    // Admin rows are never deletable; other rows are deletable when the current
                    // user is admin or holds UserDelete.
                    if (intIsAdmin == 0)  //admin的帳戶不能刪除
                    {
                        if (Var.gUser.IsAdmin == 1 || Var.gUser.UserDelete == 1)
                        {
                            intCanDelete = 1; //能否刪除
                        }

                    }

                    if (Var.gUser.IsAdmin == 1 || Var.gUser.UserEdit == 1)
                    {
                        // During the online trial the "demo" row stays read-only, even for admins.
                        if (Var.gblnIsUsingOnlineTrial == true && strUserName.Equals("demo"))
                        {
                            intCanEdit = 0; //能否編輯
                        }
                        else
                        {
                            intCanEdit = 1; //能否編輯
                        }
                    }

                    // Permission access appears only on non-admin rows whose login is not
                    // forbidden, and only for an admin or a user with UserEdit.
                    if (intIsAdmin == 0 && intForbidLogin == 0)
                    {
                        if (Var.gUser.IsAdmin == 1 || Var.gUser.UserEdit == 1)
                        {
                            intVisible_permission = 1; //能否訪問权限
                        }

                    }

                    // can_resetpsw and visible_forbid are not set here and keep the query's 0.
                    tblTemp.Rows[intCol]["can_delete"] = intCanDelete;
                    tblTemp.Rows[intCol]["can_edit"] = intCanEdit;
                  
                    tblTemp.Rows[intCol]["visible_permission"] = intVisible_permission;
                }

                grd.ItemsSource = tblTemp.DefaultView;
                tblTemp.Dispose();

                // Clears the refresh flag, as RefreshGrid does after a reload.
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
        #endregion
    }
}
