/*
 * Sale-module dashboard that shows one clickable element per sales function and opens the matching
 * tab in the hosting MainWindow. The constructor first hides the elements the current user may not
 * use, then moves the listed ones to a common top offset. Each click handler finds the host window
 * and calls MainWindow.OpenTab with a numeric id. Some handlers pass extra arguments inline;
 * others go through a private helper that passes the id alone. Every step catches its own
 * exceptions and shows their message in a message box instead of letting them escape.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using seltalor.MyClass;

namespace seltalor.Sale
{
    /// <summary>
    /// SaleMain.xaml 的交互逻辑
    /// </summary>
    public partial class SaleMain : UserControl
    {
        /// <summary>
        /// Permission and Layout each catch their own errors, so a failure in one does not stop the
        /// other; only an exception from InitializeComponent skips both.
        /// </summary>
        public SaleMain()
        {
            try
            {
                InitializeComponent();
                Permission();
                Layout();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Replaces just the top margin of each listed element with one shared value, keeping left,
        /// right and bottom from the markup. Thickness is a struct, so a new one is built and
        /// assigned rather than edited in place. For example, a margin of (10, 0, 10, 5) with a top
        /// of 40 becomes (10, 40, 10, 5). spSaleOrderFollowUp and spSaleInvoice are not in this
        /// list and keep their markup margins.
        /// </summary>
        private void Layout()
        {
            try
            {
                // Read once so that every element gets the same offset.
                double top = SysFunction.GetTopForLayout();

                Thickness thick;
                thick = new Thickness(spCustomer.Margin.Left, top, spCustomer.Margin.Right, spCustomer.Margin.Bottom);
                spCustomer.Margin = thick;

                thick = new Thickness(spEP.Margin.Left, top, spEP.Margin.Right, spEP.Margin.Bottom);
                spEP.Margin = thick;

                thick = new Thickness(spSq.Margin.Left, top, spSq.Margin.Right, spSq.Margin.Bottom);
                spSq.Margin = thick;

                thick = new Thickness(spSaleOrder.Margin.Left, top, spSaleOrder.Margin.Right, spSaleOrder.Margin.Bottom);
                spSaleOrder.Margin = thick;

                thick = new Thickness(spSaleBill.Margin.Left, top, spSaleBill.Margin.Right, spSaleBill.Margin.Bottom);
                spSaleBill.Margin = thick;

                thick = new Thickness(spSaleReturn.Margin.Left, top, spSaleReturn.Margin.Right, spSaleReturn.Margin.Bottom);
                spSaleReturn.Margin = thick;

                // lblHint gets the same top offset as the clickable elements.
                thick = new Thickness(lblHint.Margin.Left, top, lblHint.Margin.Right, lblHint.Margin.Bottom);
                lblHint.Margin = thick;

                thick = new Thickness(spSqQuery.Margin.Left, top, spSqQuery.Margin.Right, spSqQuery.Margin.Bottom);
                spSqQuery.Margin = thick;

                thick = new Thickness(spSaleOrderQuery.Margin.Left, top, spSaleOrderQuery.Margin.Right, spSaleOrderQuery.Margin.Bottom);
                spSaleOrderQuery.Margin = thick;

                thick = new Thickness(spSaleBillQuery.Margin.Left, top, spSaleBillQuery.Margin.Right, spSaleBillQuery.Margin.Bottom);
                spSaleBillQuery.Margin = thick;

                thick = new Thickness(spSaleStatisticsByGoods.Margin.Left, top, spSaleStatisticsByGoods.Margin.Right, spSaleStatisticsByGoods.Margin.Bottom);
                spSaleStatisticsByGoods.Margin = thick;

                thick = new Thickness(spEmployeePerformance.Margin.Left, top, spEmployeePerformance.Margin.Right, spEmployeePerformance.Margin.Bottom);
                spEmployeePerformance.Margin = thick;
                
                thick = new Thickness(spCustomerStatement.Margin.Left, top, spCustomerStatement.Margin.Right, spCustomerStatement.Margin.Bottom);
                spCustomerStatement.Margin = thick;

                thick = new Thickness(spCustomerDue.Margin.Left, top, spCustomerDue.Margin.Right, spCustomerDue.Margin.Bottom);
                spCustomerDue.Margin = thick;

                thick = new Thickness(spGrossProfit.Margin.Left, top, spGrossProfit.Margin.Right, spGrossProfit.Margin.Bottom);
                spGrossProfit.Margin = thick;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// Shows an element when its permission field on Var.gUser equals 1 or IsAdmin equals 1;
        /// any other value, such as 0, collapses it. Collapsed means the element takes no space in
        /// layout, not merely that it is invisible. For example, CustomerAdd = 0 with IsAdmin = 0
        /// collapses spCustomer, while IsAdmin = 1 shows it whatever CustomerAdd holds.
        /// </summary>
        private void Permission()
        {
            try
            {
                if (Var.gUser.CustomerAdd == 1 || Var.gUser.IsAdmin == 1)
                {
                    spCustomer.Visibility = Visibility.Visible;
                }
                else
                {
                    spCustomer.Visibility = Visibility.Collapsed;
                }

                if (Var.gUser.EPView == 1 || Var.gUser.IsAdmin == 1)
                {
                    spEP.Visibility = Visibility.Visible;
                }
                else
                {
                    spEP.Visibility = Visibility.Collapsed;
                }


                // Adding and querying use separate flags, SqAdd and SqView, so a user may see one
                // of these elements without the other.
                if (Var.gUser.SqAdd == 1 || Var.gUser.IsAdmin == 1)
                {
                    spSq.Visibility = Visibility.Visible;
                }
                else
                {
                    spSq.Visibility = Visibility.Collapsed;
                }

                if (Var.gUser.SqView == 1 || Var.gUser.IsAdmin == 1)
                {
                    spSqQuery.Visibility = Visibility.Visible;
                }
                else
                {
                    spSqQuery.Visibility = Visibility.Collapsed;
                }

                if (Var.gUser.SoAdd == 1 || Var.gUser.IsAdmin == 1)
                {
                    spSaleOrder.Visibility = Visibility.Visible;
                }
                else
                {
                    spSaleOrder.Visibility = Visibility.Collapsed;
                }

                // One flag, SoView, controls both the sale order query and the follow-up element.
                if (Var.gUser.SoView == 1 || Var.gUser.IsAdmin == 1)
                {
                    spSaleOrderQuery.Visibility = Visibility.Visible;
                    spSaleOrderFollowUp.Visibility = Visibility.Visible;
                }
                else
                {
                    spSaleOrderQuery.Visibility = Visibility.Collapsed;
                    spSaleOrderFollowUp.Visibility = Visibility.Collapsed;
                }

                // SbView governs both the sale bill query and spSaleInvoice.
                if (Var.gUser.SbView == 1 || Var.gUser.IsAdmin == 1)
                {
                    spSaleBillQuery.Visibility = Visibility.Visible;
                    spSaleInvoice.Visibility = Visibility.Visible;
                }
                else
                {
                    spSaleBillQuery.Visibility = Visibility.Collapsed;
                    spSaleInvoice.Visibility = Visibility.Collapsed;
                }

                // SbAdd governs both new sale bills and sale returns.
                if (Var.gUser.SbAdd == 1 || Var.gUser.IsAdmin == 1)
                {
                    spSaleBill.Visibility = Visibility.Visible;
                    spSaleReturn.Visibility = Visibility.Visible;
                }
                else
                {
                    spSaleBill.Visibility = Visibility.Collapsed;
                    spSaleReturn.Visibility = Visibility.Collapsed;
                }

                // CustomerStatementView and CustomerDueView are checked separately, so a user may
                // see one of these elements without the other.
                if (Var.gUser.CustomerStatementView == 1 || Var.gUser.IsAdmin == 1)
                {
                    spCustomerStatement.Visibility = Visibility.Visible;
                }
                else
                {
                    spCustomerStatement.Visibility = Visibility.Collapsed;
                }

                if (Var.gUser.CustomerDueView == 1 || Var.gUser.IsAdmin == 1)
                {
                    spCustomerDue.Visibility = Visibility.Visible;
                }
                else
                {
                    spCustomerDue.Visibility = Visibility.Collapsed;
                }

                if (Var.gUser.SSByGoodsView == 1 || Var.gUser.IsAdmin == 1)
                {
                    spSaleStatisticsByGoods.Visibility = Visibility.Visible;
                }
                else
                {
                    spSaleStatisticsByGoods.Visibility = Visibility.Collapsed;
                }

                if (Var.gUser.SalesPerformanceView == 1 || Var.gUser.IsAdmin == 1)
                {
                    spEmployeePerformance.Visibility = Visibility.Visible;
                }
                else
                {
                    spEmployeePerformance.Visibility = Visibility.Collapsed;
                }

                // ViewProfit is the flag that gates the gross profit element.
                if (Var.gUser.ViewProfit == 1 || Var.gUser.IsAdmin == 1)
                {
                    spGrossProfit.Visibility = Visibility.Visible;
                }
                else
                {
                    spGrossProfit.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Window.GetWindow gives the window hosting this control. If that window is not a
        /// MainWindow, the as cast yields null, and the resulting NullReferenceException is caught
        /// and shown like any other error. This handler passes 1 and 1.
        /// </summary>
        private void spSq_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                (Window.GetWindow(this) as MainWindow).OpenTab(sender, e, 1, 1);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Same inline pattern with arguments 3 and 1.
        /// </summary>
        private void spSaleOrder_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                (Window.GetWindow(this) as MainWindow).OpenTab(sender, e, 3, 1);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Same inline pattern with arguments 10 and 1.
        /// </summary>
        private void spSaleBill_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                (Window.GetWindow(this) as MainWindow).OpenTab(sender, e, 10, 1);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Uses the private helper, so only id 20 reaches MainWindow.OpenTab.
        /// </summary>
        private void spSaleInvoice_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The receipt handler has no tile in this control's markup.
            OpenTab(sender, e, 20);
        }

        /// <summary>
        /// Opens id 30 through the helper; its visibility follows CustomerAdd.
        /// </summary>
        private void spCustomer_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            OpenTab(sender, e, 30);
        }

        /// <summary>
        /// Passes 11 and 1 plus two extra arguments, null and the string form of -1, so
        /// MainWindow.OpenTab receives six values here instead of four.
        /// </summary>
        private void spSaleReturn_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                (Window.GetWindow(this) as MainWindow).OpenTab(sender, e, 11, 1, null, (-1).ToString());
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Opens id 5; its visibility follows SoView, the same flag as the order query.
        /// </summary>
        private void spSaleOrderFollowUp_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            OpenTab(sender,e,5);
        }

        /// <summary>
        /// 只传msgID的打开方式，调用此方法
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// <param name="intMsgID"></param>
        private void OpenTab(object sender, MouseButtonEventArgs e, int intMsgID)
        {
            // Single-id form of MainWindow.OpenTab, wrapped in the same catch-and-show pattern
            // that the other handlers write inline.
            try
            {
                (Window.GetWindow(this) as MainWindow).OpenTab(sender, e, intMsgID);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// 收款
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void spReceipt_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Passes 250 for both numeric arguments.
            try
            {
                (Window.GetWindow(this) as MainWindow).OpenTab(sender, e, 250, 250);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            
        }

        private void spSaleOrderQuery_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The order query opens id 4 through the helper, while the bill query calls
            // MainWindow.OpenTab directly with id 12.
            OpenTab(sender, e, 4);
        }

        private void spSaleBillQuery_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                (Window.GetWindow(this) as MainWindow).OpenTab(sender, e, 12);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// The statistics and report elements use ids 50, 52, 53, 54 and 55, each through the
        /// helper.
        /// </summary>
        private void spSaleStatisticsByGoods_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            OpenTab(sender, e, 50);
        }

        private void spEmployeePerformance_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            OpenTab(sender, e, 52);
        }

        private void spCustomerStatement_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            OpenTab(sender, e, 53);
        }

        private void spGrossProfit_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            OpenTab(sender, e, 54);
        }

        private void spCustomerDue_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            OpenTab(sender, e, 55);
        }
        /// <summary>
        /// spSqQuery opens id 2 directly; its visibility follows SqView, while spSq, id 1, follows
        /// SqAdd.
        /// </summary>
        private void spSqQuery_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                (Window.GetWindow(this) as MainWindow).OpenTab(sender, e, 2);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Opens id 31 directly; its visibility follows EPView.
        /// </summary>
        private void spEP_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                (Window.GetWindow(this) as MainWindow).OpenTab(sender, e, 31);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
