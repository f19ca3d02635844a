/*
 * Builds the funds menu as a WPF user control. The constructor loads the XAML, then shows or
 * collapses each menu panel from the permission flags of the global user `MyClass.Var.gUser`, then
 * moves each panel's top margin to one shared value. Clicking a panel finds the hosting
 * `MainWindow` and calls its `OpenTab` with a fixed numeric code. Entry panels (receipt, payment
 * bill, income, expense) also pass a trailing 1; the query and report panels do not.
 * `InitializeComponent` must run before the other two steps, because they write to the named
 * panels it creates.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace seltalor.Funds
{
    /// <summary>
    /// Interaction logic for FundsMain.xaml
    /// </summary>
    public partial class FundsMain : UserControl
    {
        /// <summary>
        /// Runs three steps in a fixed order: build the element tree, apply permissions, then
        /// adjust margins. `Permission` and `Layout` touch different properties (`Visibility`
        /// versus `Margin`), so swapping them would change nothing visible, but both must come
        /// after `InitializeComponent`.
        /// </summary>
        public FundsMain()
        {
            // An exception from any step is shown in a message box instead of escaping the
            // constructor. The control is still created, but the steps after the failing one are
            // skipped.
            try
            {

                // Creates the named elements such as `spReceipt` and `lblHint`. Before this call
                // those fields are null, so `Permission` or `Layout` would throw.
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
        /// Replaces only the Top part of each panel's margin with the shared value and keeps Left,
        /// Right and Bottom as set in XAML. For example, a margin of (10,5,10,0) with a top of 40
        /// becomes (10,40,10,0). A new `Thickness` is built each time because `Thickness` is a
        /// struct: changing `.Top` on the copy returned by the `Margin` property would not compile.
        /// </summary>
        private void Layout()
        {
            try
            {
                Thickness margin;
                // Read once so every panel, including the hint label, gets the same top offset.
                double top = MyClass.SysFunction.GetTopForLayout();
                margin = new Thickness(spReceipt.Margin.Left, top, spReceipt.Margin.Right, spReceipt.Margin.Bottom);
                spReceipt.Margin = margin;
                margin = new Thickness(spPaymentBill.Margin.Left, top, spPaymentBill.Margin.Right, spPaymentBill.Margin.Bottom);
                spPaymentBill.Margin = margin;
                margin = new Thickness(spIncome.Margin.Left, top, spIncome.Margin.Right, spIncome.Margin.Bottom);
                spIncome.Margin = margin;
                margin = new Thickness(spExpense.Margin.Left, top, spExpense.Margin.Right, spExpense.Margin.Bottom);
                spExpense.Margin = margin;
                margin = new Thickness(lblHint.Margin.Left, top, lblHint.Margin.Right, lblHint.Margin.Bottom);
                lblHint.Margin = margin;

                // The query and report panels get the same offset as the entry panels above.
                // Collapsed panels are adjusted as well, so a panel that becomes visible later
                // still lines up.
                margin = new Thickness(spReceiptQuery.Margin.Left, top, spReceiptQuery.Margin.Right, spReceiptQuery.Margin.Bottom);
                spReceiptQuery.Margin = margin;
                margin = new Thickness(spPaymentBillQuery.Margin.Left, top, spPaymentBillQuery.Margin.Right, spPaymentBillQuery.Margin.Bottom);
                spPaymentBillQuery.Margin = margin;
                margin = new Thickness(spIncomeQuery.Margin.Left, top, spIncomeQuery.Margin.Right, spIncomeQuery.Margin.Bottom);
                spIncomeQuery.Margin = margin;
                margin = new Thickness(spExpenseQuery.Margin.Left, top, spExpenseQuery.Margin.Right, spExpenseQuery.Margin.Bottom);
                spExpenseQuery.Margin = margin;
                margin = new Thickness(spRunningAccount.Margin.Left, top, spRunningAccount.Margin.Right, spRunningAccount.Margin.Bottom);
                spRunningAccount.Margin = margin;
                margin = new Thickness(spCustomerStatement.Margin.Left, top, spCustomerStatement.Margin.Right, spCustomerStatement.Margin.Bottom);
                spCustomerStatement.Margin = margin;
                margin = new Thickness(spCustomerDue.Margin.Left, top, spCustomerDue.Margin.Right, spCustomerDue.Margin.Bottom);
                spCustomerDue.Margin = margin;
                margin = new Thickness(spSupplierStatement.Margin.Left, top, spSupplierStatement.Margin.Right, spSupplierStatement.Margin.Bottom);
                spSupplierStatement.Margin = margin;
                margin = new Thickness(spSupplierDue.Margin.Left, top, spSupplierDue.Margin.Right, spSupplierDue.Margin.Bottom);
                spSupplierDue.Margin = margin;
                margin = new Thickness(spNetProfit.Margin.Left, top, spNetProfit.Margin.Right, spNetProfit.Margin.Bottom);
                spNetProfit.Margin = margin;

            }
            catch (Exception ex)
            {
                // If an assignment throws, the panels after it keep their XAML margins.
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Decides each panel's visibility from an integer flag on the current user. A panel is
        /// visible when its flag equals exactly 1 or when `IsAdmin` equals 1. Any other value, such
        /// as 0 or 2, collapses it. Collapsed panels take no layout space, so the visible ones
        /// close the gap.
        /// </summary>
        private void Permission()
        {
            try
            {
                // "Add" flags control the entry panels and "View" flags control the matching query
                // panels. A user can therefore see a query panel without its entry panel, or the
                // reverse.
                if (MyClass.Var.gUser.ReceiptAdd == 1 || MyClass.Var.gUser.IsAdmin == 1)
                {
                    spReceipt.Visibility = Visibility.Visible;
                }
                else
                {
                    spReceipt.Visibility = Visibility.Collapsed;
                }

                if (MyClass.Var.gUser.ReceiptView == 1 || MyClass.Var.gUser.IsAdmin == 1)
                {
                    spReceiptQuery.Visibility = Visibility.Visible;
                }
                else
                {
                    spReceiptQuery.Visibility = Visibility.Collapsed;
                }
                if (MyClass.Var.gUser.PaymentAdd == 1 || MyClass.Var.gUser.IsAdmin == 1)
                {
                    spPaymentBill.Visibility = Visibility.Visible;
                }
                else
                {
                    spPaymentBill.Visibility = Visibility.Collapsed;
                }

                if (MyClass.Var.gUser.PaymentView == 1 || MyClass.Var.gUser.IsAdmin == 1)
                {
                    spPaymentBillQuery.Visibility = Visibility.Visible;
                }
                else
                {
                    spPaymentBillQuery.Visibility = Visibility.Collapsed;
                }

                if (MyClass.Var.gUser.IncomeView == 1 || MyClass.Var.gUser.IsAdmin == 1)
                {
                    spIncomeQuery.Visibility = Visibility.Visible;
                }
                else
                {
                    spIncomeQuery.Visibility = Visibility.Collapsed;
                }
                if (MyClass.Var.gUser.IncomeAdd == 1 || MyClass.Var.gUser.IsAdmin == 1)
                {
                    spIncome.Visibility = Visibility.Visible;
                }
                else
                {
                    spIncome.Visibility = Visibility.Collapsed;
                }
                
                if (MyClass.Var.gUser.ExpenseView == 1 || MyClass.Var.gUser.IsAdmin == 1)
                {
                    spExpenseQuery.Visibility = Visibility.Visible;
                }
                else
                {
                    spExpenseQuery.Visibility = Visibility.Collapsed;
                }
                if (MyClass.Var.gUser.ExpenseAdd == 1 || MyClass.Var.gUser.IsAdmin == 1)
                {
                    spExpense.Visibility = Visibility.Visible;
                }
                else
                {
                    spExpense.Visibility = Visibility.Collapsed;
                }
                if (MyClass.Var.gUser.RunningAccountView == 1 || MyClass.Var.gUser.IsAdmin == 1)
                {
                    spRunningAccount.Visibility = Visibility.Visible;
                }
                else
                {
                    spRunningAccount.Visibility = Visibility.Collapsed;
                }
                if (MyClass.Var.gUser.CustomerStatementView == 1 || MyClass.Var.gUser.IsAdmin == 1)
                {
                    spCustomerStatement.Visibility = Visibility.Visible;
                }
                else
                {
                    spCustomerStatement.Visibility = Visibility.Collapsed;
                }
                if (MyClass.Var.gUser.CustomerDueView == 1 || MyClass.Var.gUser.IsAdmin == 1)
                {
                    spCustomerDue.Visibility = Visibility.Visible;
                }
                else
                {
                    spCustomerDue.Visibility = Visibility.Collapsed;
                }
                // Unlike the other panels, the supplier statement needs two flags:
                // `SupplierStatementView` and `ViewCost` must both be 1. For example,
                // `SupplierStatementView` 1 with `ViewCost` 0 collapses it for a non-admin, while
                // `IsAdmin` 1 shows it regardless.
                if ((MyClass.Var.gUser.SupplierStatementView == 1 && MyClass.Var.gUser.ViewCost == 1) || MyClass.Var.gUser.IsAdmin == 1)
                {
                    spSupplierStatement.Visibility = Visibility.Visible;
                }
                else
                {
                    spSupplierStatement.Visibility = Visibility.Collapsed;
                }
                if (MyClass.Var.gUser.SupplierDueView == 1 || MyClass.Var.gUser.IsAdmin == 1)
                {
                    spSupplierDue.Visibility = Visibility.Visible;
                }
                else
                {
                    spSupplierDue.Visibility = Visibility.Collapsed;
                }
                // Net profit depends only on `ViewProfit` (or admin), not on a dedicated view
                // flag.
                if ((MyClass.Var.gUser.ViewProfit == 1) || MyClass.Var.gUser.IsAdmin == 1)
                {
                    spNetProfit.Visibility = Visibility.Visible;
                   
                }
                else
                {
                    spNetProfit.Visibility = Visibility.Collapsed;
                }

            }
            catch (Exception ex)
            {
                // If reading the user throws partway through, the panels not yet reached keep the
                // visibility given in XAML.
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Each click handler follows the same pattern. `Window.GetWindow` finds the window hosting
        /// this control, the cast assumes it is a `MainWindow`, and `OpenTab` receives the event
        /// arguments plus a code. These handlers have no try/catch, so a failing cast or a null
        /// window surfaces as an unhandled exception. The trailing 1 here is passed only by the
        /// four entry panels.
        /// </summary>
        private void spReceipt_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            MainWindow parentWindow = (MainWindow)Window.GetWindow(this);
            parentWindow.OpenTab(sender, e, 250, 1);
        }

        private void spCustomerStatement_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            MainWindow parentWindow = (MainWindow)Window.GetWindow(this);
            // The two-argument form without the trailing value is used by every query and report
            // panel.
            parentWindow.OpenTab(sender, e, 53);
        }

        private void spReceiptQuery_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            MainWindow parentWindow = (MainWindow)Window.GetWindow(this);
            // Query for receipts; its code is one above the receipt entry code used earlier.
            parentWindow.OpenTab(sender, e, 251);
        }

        private void spSupplierStatement_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            MainWindow parentWindow = (MainWindow)Window.GetWindow(this);
            // Reachable only when `Permission` showed the panel, which for non-admins needs both
            // the statement and cost flags.
            parentWindow.OpenTab(sender, e, 120);
        }

        private void spPaymentBillQuery_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            MainWindow parentWindow = (MainWindow)Window.GetWindow(this);
            parentWindow.OpenTab(sender, e, 253);
        }

        private void spPaymentBill_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            MainWindow parentWindow = (MainWindow)Window.GetWindow(this);
            // The payment entry passes the trailing 1 like the other entry panels.
            parentWindow.OpenTab(sender, e, 252, 1);
        }

        private void spExpense_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            MainWindow parentWindow = (MainWindow)Window.GetWindow(this);
            // The expense entry code and the expense query code below differ by one.
            parentWindow.OpenTab(sender, e, 258, 1);
        }

        private void spIncome_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            MainWindow parentWindow = (MainWindow)Window.GetWindow(this);
            // The income entry code and the income query code below differ by one.
            parentWindow.OpenTab(sender, e, 260, 1);
        }

        private void spExpenseQuery_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            MainWindow parentWindow = (MainWindow)Window.GetWindow(this);
            parentWindow.OpenTab(sender, e, 259);
        }

        private void spIncomeQuery_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            MainWindow parentWindow = (MainWindow)Window.GetWindow(this);
            parentWindow.OpenTab(sender, e, 261);
        }

        private void spNetProfit_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            MainWindow parentWindow = (MainWindow)Window.GetWindow(this);
            // Visible only to users with `ViewProfit` equal to 1 or admins.
            parentWindow.OpenTab(sender, e, 262);
        }

        /// <summary>
        /// Neither `Layout` nor `Permission` touches a gross profit panel, so whatever element
        /// raises this event keeps the margin and visibility set in XAML.
        /// </summary>
        private void spGrossProfit_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            MainWindow parentWindow = (MainWindow)Window.GetWindow(this);
            parentWindow.OpenTab(sender, e, 54);
        }

        private void spCustomerDue_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            MainWindow parentWindow = (MainWindow)Window.GetWindow(this);
            // Customer dues, shown when `CustomerDueView` or `IsAdmin` is 1.
            parentWindow.OpenTab(sender, e, 55);
        }

        private void spSupplierDue_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            MainWindow parentWindow = (MainWindow)Window.GetWindow(this);
            // Supplier dues need only `SupplierDueView`, unlike the supplier statement, which also
            // needs `ViewCost`.
            parentWindow.OpenTab(sender, e, 57);
        }

        private void spRunningAccount_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            MainWindow parentWindow = (MainWindow)Window.GetWindow(this);
            // Running account, shown when `RunningAccountView` or `IsAdmin` is 1. This is the last
            // of the handlers, all of which pass their code without the trailing 1.
            parentWindow.OpenTab(sender, e, 59);
        }
    }

}
