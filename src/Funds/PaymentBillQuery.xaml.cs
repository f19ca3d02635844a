/*
 * Lists payment bills for the current owner from MySQL, filtered by keyword, payer and voucher
 * date range, and pages them on the client. LoadDataFromDB runs a single query and keeps the full
 * result in a static DataSet. ShowDataOfCurPage copies one page of it into a new table, fills the
 * per-row edit and delete flags from the current user's permission fields, and binds that table to
 * the grid. Search, Enter in the keyword box, payer or date changes, and a shared refresh flag all
 * lead to the same reload through the search button's Click event. The view, edit, add and
 * double-click actions open tabs in MainWindow with the selected payment_id.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Data;
using System.Windows.Input;
using MySql.Data.MySqlClient;
namespace seltalor.Funds
{
    /// <summary>
    /// Interaction logic for PaymentBillQuery.xaml
    /// </summary>
    public partial class PaymentBillQuery : UserControl
    {
        /// <summary>
        /// Full result of the last query; every page is sliced from it. It is static, so all
        /// instances of this control share it.
        /// </summary>
        private static DataSet mDataSet = null;
        /// <summary>
        /// One-based page number, clamped by ShowDataOfCurPage to the range the current data
        /// allows; static and shared like the DataSet.
        /// </summary>
        private static int mintCurPageNo = 1;
        /// <summary>
        /// Page count derived from the row count and page size; it is 0 when the query returns no
        /// rows.
        /// </summary>
        private static int mintTotalPageNo = 0;       
        /// <summary>
        /// Page size last applied by ShowDataOfCurPage; grd_LoadingRow uses it to number rows
        /// across pages.
        /// </summary>
        private static int mintRowsOfEachPage = 10;
        /// <summary>
        /// payment_id of the selected grid row, or null when nothing is selected;
        /// grd_SelectionChanged writes it and the double-click handler reads it.
        /// </summary>
        private string mstrRowID;
        /// <summary>
        /// Stays true while the constructor runs, so the change handlers fired when InitCtrls sets
        /// default values do not start a search of their own.
        /// </summary>
        bool mblnFirstTimeLoad = true;

        public PaymentBillQuery()
        {
            try
            {
                InitializeComponent();

                mblnFirstTimeLoad = true;
                // Cleared here because the initial RefreshGrid below already loads fresh data.
                MyClass.Var.NeedRefreshPaymentBillQuery = false;

                MyClass.MysqlClass.CloseCnn();

                InitCtrls();
                // Passing false stops LoadDataFromDB from closing the connection itself; the
                // finally block below closes it once, after all initialisation.
                RefreshGrid(false);
                Permission();
               



            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // Reset in finally, so user changes to the filters trigger searches even when
                // initialisation threw.
                mblnFirstTimeLoad = false;
                MyClass.MysqlClass.CloseCnn();
            }

        }




        private void Permission()
        {
            // The Add button is shown only when PaymentAdd or IsAdmin equals 1; any other value
            // collapses it, so it also gives up its layout space.
            if (MyClass.Var.gUser.PaymentAdd == 1 || MyClass.Var.gUser.IsAdmin == 1)
            {
                btnAddNew.Visibility = Visibility.Visible;
            }
            else
            {
                btnAddNew.Visibility = Visibility.Collapsed;
            }

        }



        /// <summary>
        /// 初始化界面控件
        /// </summary>
        private void InitCtrls()
        {
            try
            {
                MyClass.UserClass.cboLoadEmployers(cboPayer, true);

                // AddMonths shifts by the configured month count, then AddDays(1 - Day) moves back
                // to the first of that month. For example, with a setting of -2 on the 20th, the
                // result is the 1st of the month two months earlier.
                dateVoucherFrom.SelectedDate = DateTime.Now.AddMonths(MyClass.Var.gSysParas.DefaultShowRecentMonthsForQuery).AddDays(1 - DateTime.Now.Day);
                dateVoucherTo.SelectedDate = DateTime.Now;

                MyClass.SysFunction.cboLoadPaging(cboRowsOfEachPage, 0);

                


            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
            }

        }







        /// <summary>
        /// 刷新单据列表
        /// </summary>
        /// <param name="blnNeedCloseCnn"></param>
        public void RefreshGrid(bool blnNeedCloseCnn = true)
        {
            // Reloads everything from the database, then redisplays the remembered page number;
            // ShowDataOfCurPage clamps that number if the new result has fewer pages.
            try
            {

                LoadDataFromDB(blnNeedCloseCnn);
                ShowDataOfCurPage(mintCurPageNo);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }




        /// <summary>
        /// 从数据库中加载单据数据（不包括明细项目）
        /// </summary>
        /// <param name="blnNeedCloseCnn"></param>
        private void LoadDataFromDB(bool blnNeedCloseCnn = true)
        {

            string strSql;
            string strWhere = "";

            try
            {
                // When true, this method owns the connection and closes it before and after the
                // query; when false, the caller is responsible for closing it.
                if (blnNeedCloseCnn)
                {
                    MyClass.MysqlClass.CloseCnn();
                }


                if (mDataSet != null)
                {
                    mDataSet = null;
                }
                // A new DataSet on every call, so Fill never adds rows to an earlier result.
                mDataSet = new System.Data.DataSet();

                string strKeywords = txtKeywords.Text.Trim();

                // The date and amount are formatted in SQL, the amount to the configured number of
                // decimal places. has_right_edit and has_right_delete are placeholders set to 0
                // here and filled per page by ShowDataOfCurPage. The left joins keep bills whose
                // supplier or user rows are missing, with null names. The owner filter is always
                // applied.
                strSql = @"select payment_bill.*,
                        DATE_FORMAT(voucher_date,'%Y-%m-%d') as voucher_date_new,
                        FORMAT(total_amount," + MyClass.Var.gSysParas.AmountDecimalPlaces.ToString() + @") as total_amount_new, 
                        customer_supplier.cs_name as customer_name,
                        0 as has_right_edit,0 as has_right_delete, 
                        payer.fullname as payee_name,
                        prepare_person.fullname as prepared_by_name,
                        modify_person.fullname as modified_by_name 
                        from payment_bill 
                        left join customer_supplier on customer_supplier.row_id=payment_bill.supplier_id 
                        left join user as payer on payer.user_id=payment_bill.payer_id 
                        left join user as prepare_person on prepare_person.user_id=payment_bill.created_by 
                        left join user as modify_person on modify_person.user_id=payment_bill.modified_by  
                        where payment_bill.owner_id=" + MyClass.Var.gstrOwnerID;
               




                //   如果有输入了关键字
                if (strKeywords.Length > 0)
                {
                    // One @keywords parameter is matched against the voucher number, the supplier
                    // name and the description, combined with OR inside parentheses.
                    strWhere = " and (payment_bill.voucher_no like @keywords" +
                            " or  customer_supplier.cs_name like @keywords" +
                            " or  payment_bill.description like @keywords)";
                }


                //  选中了付款人的情况下
                if (cboPayer.SelectedValue != null && cboPayer.SelectedValue.ToString().Length > 0)
                {
                    // A null or empty selected value leaves the payer unfiltered.
                    string strColleagueID = cboPayer.SelectedValue.ToString();
                    strWhere = strWhere + " and payment_bill.payer_id=" + strColleagueID;
                }


                //  设置了开始单据日期
                if (dateVoucherFrom.SelectedDate != null)
                {
                    // The lower bound is inclusive; the date is formatted and wrapped in single
                    // quotes before it is appended.
                    strWhere = strWhere + " and payment_bill.voucher_date>=" + MyClass.PblFunction.SngQuote(MyClass.PblFunction.FormatDate(dateVoucherFrom.SelectedDate.Value));
                }



                //  设置了终止单据日期
                if (dateVoucherTo.SelectedDate != null)
                {
                    // The upper bound is also inclusive. A date picker left empty leaves that side
                    // of the range open.
                    strWhere = strWhere + " and payment_bill.voucher_date<=" + MyClass.PblFunction.SngQuote(MyClass.PblFunction.FormatDate(dateVoucherTo.SelectedDate.Value));
                }



               
                // strWhere is empty when no filter is set, and then only the owner condition
                // applies.
                if (strWhere.Length > 0)
                {
                    strSql = strSql + strWhere;
                }


                // Newest vouchers come first, and payment_id breaks ties within a day, so the row
                // order and therefore the pages stay stable between reloads.
                strSql = strSql + " order by payment_bill.voucher_date desc,payment_bill.payment_id desc ";

     
                // Uses the shared connection; if it is closed, the adapter's Fill opens it and
                // closes it again afterwards.
                MySqlCommand Mycommand = new MySqlCommand(strSql, MyClass.MysqlClass.Connection);

                if (strKeywords.Length > 0)
                {
                    // Backslashes are doubled first, so the escapes added for % and _ are not
                    // doubled again; % and _ then match literally under MySQL's default LIKE
                    // escape. For example, 10%_a becomes 10\%\_a and is bound as %10\%\_a%, a
                    // contains match.
                    string strEscaped = strKeywords.Replace("\\", "\\\\").Replace("%", "\\%").Replace("_", "\\_");
                    Mycommand.Parameters.AddWithValue("@keywords", "%" + strEscaped + "%");
                }

                MySqlDataAdapter MyAda = new MySqlDataAdapter(Mycommand);
                // The result goes into a table named Query, which is Tables[0] when
                // ShowDataOfCurPage reads it.
                MyAda.Fill(mDataSet, "Query");

              

                

             

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (blnNeedCloseCnn)
                {
                    MyClass.MysqlClass.CloseCnn();
                }
            }
        }




        /// <summary>
        /// 清除所有控件的值。
        /// </summary>
        private void ClearCtrls()
        {
            try
            {
                // Only the keyword and the dates are cleared; the payer selection stays. No search
                // runs here, because the date handler searches only when both dates are set.
                txtKeywords.Text = "";
                dateVoucherFrom.SelectedDate = null;
                dateVoucherTo.SelectedDate = null;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }


        }




        private void grd_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            // Gives a running number across pages. For example, on page 3 with 10 rows per page,
            // the first row (index 0) gets 0 + 1 + 20 = 21.
            e.Row.Header = e.Row.GetIndex() + 1 + (mintCurPageNo - 1) * mintRowsOfEachPage;
        }










        /// <summary>
        /// 按键－浏览
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void imgView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                string strEditID;

                // The image's Tag carries the bill's payment_id from the row.
                strEditID = (sender as Image).Tag.ToString();

             
                MainWindow MyMainWindow = (MainWindow)Window.GetWindow(this);
                // Throws if the hosting window is not a MainWindow; the catch below shows the
                // message.
                MyMainWindow.OpenTab(sender, e, 252, 3, strEditID);

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }





        /// <summary>
        /// 按键－编辑
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void imgEdit_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                string strEditID;

                strEditID = (sender as Image).Tag.ToString();


                MainWindow MyMainWindow = (MainWindow)Window.GetWindow(this);
                MyMainWindow.OpenTab(sender, e, 252, 2, strEditID);

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }





        /// <summary>
        /// 按键－删除
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void imgDelete_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                string strDeleteID;
                string strVocNo;

                strDeleteID = (sender as Image).Tag.ToString();

                // The voucher number is read only so that the confirmation text can name the bill.
                strVocNo = MyClass.MysqlClass.GetOneFieldValue("select voucher_no from payment_bill where payment_id=" + strDeleteID);

                if (MessageBox.Show(MyClass.PblFunction.ReadTextFromLanguage("30042") + "\n"+MyClass.PblFunction.ReadTextFromLanguage("10405") + strVocNo, MyClass.PblFunction.ReadTextFromLanguage("30021"), MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {

                    // Refreshes and confirms only when the delete reports success. RefreshGrid
                    // keeps the current page, and it is clamped if the last page becomes empty.
                    if(MyClass.DeleteClass.DeletePaymentBill(strDeleteID))
                    {
                        RefreshGrid();
                        MessageBox.Show(MyClass.PblFunction.ReadTextFromLanguage("30018"));
                    }

                    

                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }





        /// <summary>
        /// 首页
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnFirstPage_Click(object sender, RoutedEventArgs e)
        {
            mintCurPageNo = 1;
            ShowDataOfCurPage(mintCurPageNo);
        }




        /// <summary>
        /// 末页
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnLastPage_Click(object sender, RoutedEventArgs e)
        {
            // With no rows mintTotalPageNo is 0, and ShowDataOfCurPage then turns page 0 into page
            // 1.
            mintCurPageNo = mintTotalPageNo;
            ShowDataOfCurPage(mintCurPageNo);
        }




        /// <summary>
        /// 上一页
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnPrevPage_Click(object sender, RoutedEventArgs e)
        {
            // Moves back only from page 2 or later. Otherwise it only repairs a value below 1,
            // without redisplaying.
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




        /// <summary>
        /// 下一页
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnNextPage_Click(object sender, RoutedEventArgs e)
        {
            // On or past the last page, the number is pinned to the last page and nothing is
            // redrawn.
            if (mintCurPageNo >= mintTotalPageNo)
            {
                mintCurPageNo = mintTotalPageNo;

            }
            else
            {
                mintCurPageNo++;
                ShowDataOfCurPage(mintCurPageNo);
            }

        }



        /// <summary>
        /// 按键 － 搜索
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            // The default argument means the connection is closed before and after the reload.
            RefreshGrid();
        }



        /// <summary>
        /// 按键 － 清空搜索条件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            // Clearing does not search; the user searches again to see the effect.
            ClearCtrls();
        }


        /// <summary>
        /// 按键 － 新增
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnAddNew_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                MainWindow MyMainWindow = (MainWindow)Window.GetWindow(this);
                // A null id, together with mode 1 instead of the 2 and 3 the edit and view
                // handlers pass, opens the tab for a new bill.
                MyMainWindow.OpenTab(sender, e, 252, 1, null);
            }
            catch (Exception ex)
            {
               MessageBox.Show(ex.Message);
            }
        }


        private void txtKeywords_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Raising Click runs btnSearch_Click, so Enter follows the same path as pressing
                // the button.
                btnSearch.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
            }
        }


        /// <summary>
        /// 根据单据ID（strID）和权限设置来决定用户是否有权限修改指定的付款单
        /// </summary>
        /// <param name="strID"></param>
        /// <param name="blnShowMsg"></param>
        /// <returns></returns>
        bool HasRightModifyVoucher(string strID, bool blnShowMsg = true)//查看该付款单id是否有编辑权限
        {
            // Starts as false, so a non-admin user without PaymentEdit is refused without any
            // message.
            bool hasRight = false;
            try
            {
                if (MyClass.Var.gUser.IsAdmin == 1)
                {
                    hasRight = true;
                }
                else if (MyClass.Var.gUser.PaymentEdit == 1)
                {
                    // With EditOtherVoucher, any bill may be edited; without it, the bill's
                    // creator must be the current user.
                    if (MyClass.Var.gUser.EditOtherVoucher == 1)
                    {
                        hasRight = true;
                    }
                    else
                    {
                        // If the query returns no usable number, for example for an unknown id,
                        // int.Parse throws; the catch shows the message and false is returned.
                        int val_created_by = int.Parse(MyClass.MysqlClass.GetOneFieldValue("select created_by from payment_bill where payment_id=" + strID));
                        if (val_created_by != MyClass.Var.gUser.UserID)
                        {
                            if (blnShowMsg)
                                MessageBox.Show(MyClass.PblFunction.ReadTextFromLanguage("30032"));
                            hasRight = false;
                        }
                        else
                        {
                            hasRight = true;
                        }
                    }
                }
               
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return hasRight;
            
        }





        private void grd_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Nothing happens when no row is selected.
                if (mstrRowID == null)
                {
                    return;
                }

                MainWindow MyMainWindow = (MainWindow)Window.GetWindow(this);
                // The check runs without a message. Users allowed to edit get the same tab mode as
                // the edit icon (2); everyone else gets the view icon's mode (3).
                if (HasRightModifyVoucher(mstrRowID, false))//如果有修改权限，则进入编辑，否则进入浏览
                {
                    MyMainWindow.OpenTab(sender, e, 252, 2, mstrRowID);
                }
                else
                {
                    MyMainWindow.OpenTab(sender, e, 252, 3, mstrRowID);
                }




            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }





        private void grd_MouseLeave(object sender, MouseEventArgs e)
        {
            // Hides the shared tooltip that mnuitemCopyCell_Click may have shown.
            MyClass.Var.SmallTooltip.IsOpen = false;
        }



        private void dateVoucherFrom_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            // Skipped while the constructor sets the default dates.
            if (mblnFirstTimeLoad)
            {
                return;
            }

            // A search runs only when both dates are set and To is not before From, so an inverted
            // or half-cleared range does not reload.
            if (dateVoucherFrom.SelectedDate != null && dateVoucherTo.SelectedDate != null
                && dateVoucherTo.SelectedDate >= dateVoucherFrom.SelectedDate)
            {
                btnSearch.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
                
            }




        }





        private void cboPayer_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            // Skipped during construction, when InitCtrls fills the payer list and may change its
            // selection.
            if (mblnFirstTimeLoad)
            {
                return;
            }

            btnSearch.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
          
        }





        private void uc_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Loaded can fire again each time the control is shown. A search runs only when
                // the shared flag has been set, and ShowDataOfCurPage resets it afterwards.
                if (MyClass.Var.NeedRefreshPaymentBillQuery)
                {
                    btnSearch.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
                   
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
                // Closed on every selection change, so a copy tooltip does not stay over a
                // different row.
                MyClass.Var.SmallTooltip.IsOpen = false;

                if (grd.SelectedItem != null)
                {
                    // The item is a DataRowView because ItemsSource is a DataTable's DefaultView.
                    DataRowView MyRowView = (DataRowView)grd.SelectedItem;
                    mstrRowID = MyRowView.Row["payment_id"].ToString();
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




        private void mnuitemCopyCell_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Marked handled so the menu click does not bubble further.
                e.Handled = true;
                MyClass.Var.SmallTooltip.IsOpen = false;



                DataGridCellInfo MyDataGridCellInfo = grd.CurrentCell;

                // With no current cell, there is nothing to copy.
                if (MyDataGridCellInfo.Column == null)
                {
                    return;
                }

                var Content = MyDataGridCellInfo.Column.GetCellContent(MyDataGridCellInfo.Item);

                //如果不是选择列，则把内容复制到剪贴板
                if (MyDataGridCellInfo.Column.DisplayIndex != 0)
                {
                    // Columns other than the first are cast to TextBlock; a column with other
                    // content throws, and the catch shows the message.
                    string strData = ((TextBlock)MyDataGridCellInfo.Column.GetCellContent(MyDataGridCellInfo.Item)).Text;

                    // Empty cells are not copied.
                    if (strData.Length > 0)
                    {
                        MyClass.SysFunction.CopyAndShowTooltip(strData);
                    }

                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }





       
        private void cboRowsOfEachPage_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            // The combo can change before any query has run, for example while InitCtrls loads it,
            // and there is no data to page then.
            if (mDataSet == null)
            {
                return;
            }

            //  刷新dataGrid中显示的数据
            mintCurPageNo = 1;
            // Goes back to page 1, because the old page number may not exist at the new page size.
            ShowDataOfCurPage(mintCurPageNo);


        }





        /// <summary>
        /// 显示指定页面的数据
        /// </summary>
        /// <param name="intCurPageNo"></param>
        private void ShowDataOfCurPage(int intCurPageNo)
        {
            try
            {

      

                int intStart;
                int intEnd;
                int intRowsOfEachPage;

                if (cboRowsOfEachPage.SelectedItem == null)
                {
                    // With no page size selected, 12 rows per page is used.
                    intRowsOfEachPage = 12;
                }
                else
                {
                    // The combo items are DataRowViews, and their rows_of_show column holds the
                    // page size.
                    intRowsOfEachPage = Int32.Parse((cboRowsOfEachPage.SelectedItem as DataRowView)["rows_of_show"].ToString());
                }

                mintRowsOfEachPage = intRowsOfEachPage;

                int intTotalRecords = mDataSet.Tables[0].Rows.Count;

                txtTotalRecords.Text = System.Convert.ToString(intTotalRecords);           //  显示总记录


                // Ceiling division: 25 rows at 10 per page give 2 with a remainder of 5, so 3
                // pages; 0 rows give 0 pages.
                mintTotalPageNo = intTotalRecords / intRowsOfEachPage;

                if ((intTotalRecords % intRowsOfEachPage) > 0)
                {
                    mintTotalPageNo = mintTotalPageNo + 1;
                }


                //  设置清单必要的按钮状态
                if (intCurPageNo < 1)
                {
                    // With no rows, a request for page 1 fails the first test and is clamped to
                    // mintTotalPageNo, which is 0.
                    intCurPageNo = 1;
                }
                else if (intCurPageNo > mintTotalPageNo)
                {
                    intCurPageNo = mintTotalPageNo;
                }

                mintCurPageNo = intCurPageNo;

                // Shown as current / total, for example 3 / 5, or 0 / 0 when there is no data.
                txtCurPageNo.Text = intCurPageNo.ToString() + " / " + mintTotalPageNo.ToString();  //  显示当前页／总页数


                // Hidden, unlike Collapsed, keeps the buttons' layout space, so the pager does not
                // shift.
                if (mintTotalPageNo <= 1)  //  如果只有一页或是没有数据
                {
                    btnFirstPage.Visibility = Visibility.Hidden;
                    btnNextPage.Visibility = Visibility.Hidden;
                    btnPrevPage.Visibility = Visibility.Hidden;
                    btnLastPage.Visibility = Visibility.Hidden;

                }
                else
                {
                    // On the first page only forward navigation is shown, in the middle all four
                    // buttons are shown, and on the last page only backward navigation is shown.
                    if (intCurPageNo == 1)  //  如果是第一页
                    {
                        btnFirstPage.Visibility = Visibility.Hidden;
                        btnPrevPage.Visibility = Visibility.Hidden;

                        btnNextPage.Visibility = Visibility.Visible;
                        btnLastPage.Visibility = Visibility.Visible;

                    }
                    else if (intCurPageNo > 1 && intCurPageNo < mintTotalPageNo)  //  如果是中间页
                    {
                        btnFirstPage.Visibility = Visibility.Visible;
                        btnPrevPage.Visibility = Visibility.Visible;
                        btnNextPage.Visibility = Visibility.Visible;
                        btnLastPage.Visibility = Visibility.Visible;


                    }
                    else   //  如果是末页
                    {
                        btnFirstPage.Visibility = Visibility.Visible;
                        btnPrevPage.Visibility = Visibility.Visible;
                        btnNextPage.Visibility = Visibility.Hidden;
                        btnLastPage.Visibility = Visibility.Hidden;
                    }

                }



                // 显示数据在grid中
                int i;
                DataTable dtNewTable = new DataTable();
                // Clone copies the columns but no rows, so the page table has the same schema,
                // including the permission placeholder columns.
                dtNewTable = mDataSet.Tables[0].Clone();

                intStart = intRowsOfEachPage * (intCurPageNo - 1);
                // Page 0 from the empty case gives 10 * -1 = -10, so the start is raised to 0.
                if (intStart < 0)
                {
                    intStart = 0;
                }
                // For page 3 at 10 per page the range is 20..29; with 25 rows it is cut to 20..24,
                // and with 0 rows the end is -1 and the loop below does not run.
                intEnd = intStart + intRowsOfEachPage - 1;
                if (intEnd > intTotalRecords - 1)
                {
                    intEnd = intTotalRecords - 1;
                }

                for (i = intStart; i <= intEnd; i++)
                {
                    // ImportRow copies the row into the page table, so the flags written below
                    // leave the cached rows in mDataSet unchanged.
                    dtNewTable.ImportRow(mDataSet.Tables[0].Rows[i]);
                }

                //按照权限设置重新设置has_right_edit的列的值
                for (i = 0; i < dtNewTable.Rows.Count; i++)
                {
                    
                    int intHasRightEdit=0;
                    int intHasRightDelete = 0;
                    int intcreated_by = Int32.Parse(dtNewTable.Rows[i]["created_by"].ToString());

                    // Admins get both rights. Others get edit or delete on their own bills through
                    // PaymentEdit or PaymentDelete; on other users' bills they need
                    // EditOtherVoucher as well.
                    if (MyClass.Var.gUser.IsAdmin == 1)
                    {
                        intHasRightEdit = 1;
                        intHasRightDelete = 1;
                    }
                    else
                    {
                        if (intcreated_by == MyClass.Var.gUser.UserID)//如果创建者是自己
                        {
                            if (MyClass.Var.gUser.PaymentEdit == 1)
                            {
                                intHasRightEdit = 1;
                            }
                            if (MyClass.Var.gUser.PaymentDelete == 1)
                            {
                                intHasRightDelete = 1;
                            }
                        }
                        else
                        {
                            if (MyClass.Var.gUser.EditOtherVoucher == 1)
                            {
                                if (MyClass.Var.gUser.PaymentEdit == 1)
                                {
                                    intHasRightEdit = 1;
                                }
                                if (MyClass.Var.gUser.PaymentDelete == 1)
                                {
                                    intHasRightDelete = 1;
                                }
                            }
                        }

                    }

                    // These values overwrite the 0 placeholders from the query, for this page
                    // only.
                    dtNewTable.Rows[i]["has_right_edit"] = intHasRightEdit;
                    dtNewTable.Rows[i]["has_right_delete"] = intHasRightDelete;
                }

                // The grid binds to the page table's view; grd_SelectionChanged reads payment_id
                // back through it.
                grd.ItemsSource = dtNewTable.DefaultView;
                dtNewTable.Dispose();

             

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {   
                // Cleared even when display fails, so uc_Loaded does not search again until the
                // flag is set once more.
                MyClass.Var.NeedRefreshPaymentBillQuery = false;
            }
        }



       
    }
}
