/*
 * Lists each salesperson's total sales for the current owner over a date range, read from the
 * MySQL tables sb and user, in a WPF grid. The constructor sets default dates, shows or hides
 * Export by user rights, then loads the data; Search reloads it with the chosen dates.
 * LoadDataFromDB fills the shared collection mcol, which feeds the grid, the Excel export and the
 * record count and total fields. Selecting a row stores its employee ID for double-click, while
 * clicking a row's image uses that image's Tag instead; both paths open detail tab 12 with the
 * current date range.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MySql.Data.MySqlClient;
using seltalor.MyClass;
using System.Data.SqlClient;

namespace seltalor.Sale
{
    /// <summary>
    /// SalesPerformance.xaml 的交互逻辑
    /// </summary>
    public partial class SalesPerformance : UserControl
    {
        /// <summary>
        /// Set by grd_SelectionChanged from the selected row and reset to null when nothing is
        /// selected; grd_MouseDoubleClick does nothing while it is null.
        /// </summary>
        string mstrEmployeeID;
        /// <summary>
        /// LoadDataFromDB clears and refills this one instance, which stays the grid's ItemsSource
        /// and is what btnExport_Click exports, so the export holds the rows of the last load.
        /// </summary>
        ObservableCollection<SalesPerformanceClass> mcol = new ObservableCollection<SalesPerformanceClass>();
        public SalesPerformance()
        {
            try
            {
                InitializeComponent();
                // InitCtrls must run before LoadDataFromDB, because the first query reads its
                // filter from the date pickers set here.
                InitCtrls();
                Permission();
                LoadDataFromDB(true);

            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }

        /// <summary>
        /// 权限
        /// </summary>
        private void Permission()
        {
            try
            {
                // Export is shown when the user has the export right or is an admin; any other
                // value of both flags collapses the button.
                if (Var.gUser.SalesPerformanceExport == 1 || Var.gUser.IsAdmin == 1)
                {
                    btnExport.Visibility = Visibility.Visible;
                }
                else
                {
                    btnExport.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }
        /// <summary>
        /// 初始化控件
        /// </summary>
        private void InitCtrls()
        {
            try
            {
                // AddDays(1 - Day) moves to the first of the current month. On 20 March that is
                // AddDays(-19), giving 1 March. On 10 March it is AddDays(-9) to 1 March, then
                // AddMonths(-1) to 1 February, so early in a month the range also covers the whole
                // previous month.
                if (DateTime.Now.Day <= 15)
                {
                    dateFrom.SelectedDate = DateTime.Now.AddDays(1 - DateTime.Now.Day).AddMonths(-1);
                    dateTo.SelectedDate = DateTime.Now;
                }
                else
                {
                    dateFrom.SelectedDate = DateTime.Now.AddDays(1 - DateTime.Now.Day);
                    dateTo.SelectedDate = DateTime.Now;
                }

            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }

        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The button stays disabled and the wait cursor stays up during the load; the
                // finally block restores both even when an exception occurs.
                btnSearch.IsEnabled = false;
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                LoadDataFromDB(true);

            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
            finally
            {
                btnSearch.IsEnabled = true;
                System.Windows.Input.Mouse.OverrideCursor = null;
            }
        }

        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            string strFrom = null;
            string strTo = null;
            try
            {
                // An empty result from the last load means nothing to export; the message text is
                // looked up by key "30022".
                if (mcol.Count <= 0)
                {
                    MessageBox.Show(PblFunction.ReadTextFromLanguage("30022"));
                    return;
                }
                btnExport.IsEnabled = false;
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                // A cleared picker is passed as a null string. The dates are read from the pickers
                // now, so they reflect any change made after the last search, while the rows and
                // total text come from the last load.
                if (dateFrom.SelectedDate != null)
                {
                    strFrom = PblFunction.FormatDate(dateFrom.SelectedDate.Value);
                }
                if (dateTo.SelectedDate != null)
                {
                    strTo = PblFunction.FormatDate(dateTo.SelectedDate.Value);
                }

                ExcelHelper.ExportSalesPerformance(mcol, strFrom, strTo, txtTotalAmount.Text);
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
            finally
            {
                btnExport.IsEnabled = true;
                System.Windows.Input.Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// 打开目标控件
        /// </summary>
        /// <param name="sender"></param>
        private void OpenTab(Object sender, RoutedEventArgs e, int intMsgID)
        {
            ((MainWindow)Window.GetWindow(this)).OpenTab(sender, e, intMsgID, -1, null, null, null);
        }

        /// <summary>
        /// Hides the shared small tooltip, which the copy command opens.
        /// </summary>
        private void grd_MouseLeave(object sender, MouseEventArgs e)
        {
            Var.SmallTooltip.IsOpen = false;
        }

        private void grd_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (mstrEmployeeID == null)
                {
                    return;
                }
                ViewDetail(sender, e, mstrEmployeeID);

            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }

        }

        /// <summary>
        /// 从数据库中读取数据
        /// </summary>
        /// <param name="blnNeedCloseCnn"></param>
        private void LoadDataFromDB(bool blnNeedCloseCnn = true)
        {
            string strSQL;
            string strConditionSales = "";
            MySqlDataReader mdr = null;
            int intCount;
            Decimal decTotalAmount;
            decTotalAmount = 0;
            try
            {
                //关闭数据库
                if (blnNeedCloseCnn)
                {
                    // When blnNeedCloseCnn is true the connection is closed both before the query
                    // and in the finally block; the constructor and btnSearch_Click both pass
                    // true.
                    MysqlClass.CloseCnn();
                }

                //清理掉集合
                mcol.Clear();

                // Groups sb rows by sales_id and sums total_amount_after_discount per salesperson,
                // largest total first. The owner filter is always applied.
                strSQL = "SELECT distinct sales_id,user.fullname, sum(total_amount_after_discount) as total_amount  FROM sb " +
                         "inner join user on user.user_id=sb.sales_id " +
                         " where sb.owner_id=@owner_id";

                // Each condition is added only when its picker has a date, and the parameter
                // blocks further down use the same checks. If these two sets of checks differ, the
                // command gets a placeholder without a value or a value without a placeholder.
                // Both bounds on voucher_date are inclusive.
                if (dateFrom.SelectedDate != null)
                {
                    strConditionSales = strConditionSales + " and sb.voucher_date>=@date_from";
                }
                if (dateTo.SelectedDate != null)
                {
                    strConditionSales = strConditionSales + " and sb.voucher_date<=@date_to";
                }


                if (strConditionSales.Length > 0)
                {
                    strSQL = strSQL + strConditionSales;
                }
                strSQL = strSQL + " group by sales_id order by total_amount desc";

                MySqlCommand cmd = new MySqlCommand(strSQL, MysqlClass.Connection);
                cmd.Parameters.AddWithValue("@owner_id", Var.gstrOwnerID);
                if (dateFrom.SelectedDate != null)
                {
                    cmd.Parameters.AddWithValue("@date_from", PblFunction.FormatDate(dateFrom.SelectedDate.Value));
                }
                if (dateTo.SelectedDate != null)
                {
                    cmd.Parameters.AddWithValue("@date_to", PblFunction.FormatDate(dateTo.SelectedDate.Value));
                }
                mdr = cmd.ExecuteReader();
                // SN numbers the rows from 1 in query order, so row 1 has the highest total.
                intCount = 1;
                while (mdr.Read())
                {
                    SalesPerformanceClass mclass = new SalesPerformanceClass();
                    mclass.SN = intCount.ToString();
                    mclass.EmployeeID = mdr["sales_id"].ToString();
                    mclass.EmployeeName = mdr["fullname"].ToString();
                    // Each sum is rounded to AmountDecimalPlaces before it is shown and before it
                    // is added to the total, so the footer is the sum of the rounded values. With
                    // 2 places, 10.005 rounds to 10.00 and 20.004 rounds to 20.00, giving 30.00,
                    // because Math.Round rounds halves to even by default.
                    Decimal decAmount=Math.Round(decimal.Parse(mdr["total_amount"].ToString()), Var.gSysParas.AmountDecimalPlaces);
                    mclass.SalesAmount = PblFunction.DieTausendstel(decAmount, Var.gSysParas.AmountDecimalPlaces);
                    decTotalAmount = decTotalAmount + decAmount;
                    mcol.Add(mclass);
                    intCount = intCount + 1;
                }
                // This is the same collection on every load, so reassigning it keeps the grid
                // bound to the current rows.
                grd.ItemsSource = mcol;
                txtTotalRecords.Text = mcol.Count.ToString();
                txtTotalAmount.Text = PblFunction.DieTausendstel(decTotalAmount, Var.gSysParas.AmountDecimalPlaces);
            }
            catch (Exception exp)
            {
                // Query or parse errors stop the loop. Rows already added stay in mcol, but the
                // count and total fields keep their earlier values.
                MessageBox.Show(exp.Message);
            }
            finally
            {
                if (blnNeedCloseCnn)
                {
                    MysqlClass.CloseCnn();
                }
            }
        }


        /// <summary>
        /// 查看详细
        /// </summary>
        /// <param name="sender"></param>
        private void ViewDetail(Object sender, MouseButtonEventArgs e, string strEmployeeID)
        {
            string strFrom = null;
            string strTo = null;
            try
            {
                // Unset dates are passed as null, as in the export.
                if (dateFrom.SelectedDate != null)
                {
                    strFrom = PblFunction.FormatDate(dateFrom.SelectedDate.Value);
                }
                if (dateTo.SelectedDate != null)
                {
                    strTo = PblFunction.FormatDate(dateTo.SelectedDate.Value);
                }
                ((MainWindow)Window.GetWindow(this)).OpenTab(sender, e, 12, -1, strEmployeeID, strFrom, strTo);
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }

        private void imgView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {

                // The clicked image's Tag is taken as the employee ID; a null Tag does nothing. If
                // the sender is not an Image, the cast gives null and the exception is shown as a
                // message.
                if ((sender as Image).Tag == null)
                {
                    return;
                }
                string strEmployeeID = (sender as Image).Tag.ToString();
                ViewDetail(sender, e, strEmployeeID);
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }

        }

        //拷贝列中单元格数据
        private void mnuitemCopyCell_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Closes any tooltip still open before copying, so a new one can show the copied
                // text.
                e.Handled = true;
                Var.SmallTooltip.IsOpen = false;
                DataGridCellInfo cellInfo = grd.CurrentCell;

                // CurrentCell has no column when no cell is focused, and then nothing is copied.
                if (cellInfo.Column == null)
                {
                    return;
                }
                FrameworkElement cellContent = cellInfo.Column.GetCellContent(cellInfo.Item);
                // The first displayed column is never copied. Other columns are cast to TextBlock,
                // so a column with other cell content throws and the error is shown. Empty text is
                // not copied.
                if (cellInfo.Column.DisplayIndex > 0)
                {
                    string strTemp = ((TextBlock)cellInfo.Column.GetCellContent(cellInfo.Item)).Text;
                    if (strTemp.Length > 0)
                    {
                        SysFunction.CopyAndShowTooltip(strTemp);
                    }

                }


            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }

        }

        private void grd_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                Var.SmallTooltip.IsOpen = false;

                // Only a selected row updates the stored employee ID. Clearing the selection nulls
                // it, which turns off double-click detail.
                if (grd.SelectedItem != null)
                {
                    SalesPerformanceClass mclass = (SalesPerformanceClass)grd.SelectedItem;
                    mstrEmployeeID = mclass.EmployeeID;
                }
                else
                {
                    mstrEmployeeID = null;
                }


            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }
    }
}
