/*
 * Builds the purchase menu panel: after the XAML loads, each menu entry is shown or collapsed
 * according to the permission flags of the current user in MyClass.Var.gUser, then every entry is
 * moved down to a shared top offset. Permission runs before Layout, and each of them catches its
 * own exceptions and shows the message, so a failure in one does not stop the other. Clicking an
 * entry asks the hosting MainWindow to open a tab, identified by a numeric code and a second
 * argument of 1 or -1, with the remaining three arguments left null.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace seltalor.Purchase
{
    /// <summary>
    /// PurchaseMain.xaml の相互作用ロジック
    /// </summary>
    public partial class PurchaseMain : UserControl
    {
        /// <summary>
        /// An exception from InitializeComponent lands in the catch below and skips Permission and
        /// Layout, so the control keeps its XAML defaults; exceptions inside those two methods are
        /// handled within them.
        /// </summary>
        public PurchaseMain()
        {
            try
            {
                InitializeComponent();

                // Visibility is set before margins are adjusted, and both steps read named
                // elements, so both must follow InitializeComponent.
                Permission();

                Layout();
            }
            catch (System.Exception ex)
            {
                _ = System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Replaces only the top margin of each menu entry and of the hint label with the value
        /// from GetTopForLayout, keeping the left, right and bottom margins defined in XAML.
        /// </summary>
        private void Layout()
        {
            try
            {
                var top = MyClass.SysFunction.GetTopForLayout();

                Thickness margin;
                // Thickness is a struct, so a new value is built and assigned back; for example, a
                // XAML margin of (10,0,10,5) with a top of 40 becomes (10,40,10,5).
                margin = new Thickness(spSupplier.Margin.Left, top, spSupplier.Margin.Right, spSupplier.Margin.Bottom);
                spSupplier.Margin = margin;

                margin = new Thickness(spPurchaseAdviser.Margin.Left, top, spPurchaseAdviser.Margin.Right, spPurchaseAdviser.Margin.Bottom);
                spPurchaseAdviser.Margin = margin;

                margin = new Thickness(spPO.Margin.Left, top, spPO.Margin.Right, spPO.Margin.Bottom);
                spPO.Margin = margin;

                margin = new Thickness(spPI.Margin.Left, top, spPI.Margin.Right, spPI.Margin.Bottom);
                spPI.Margin = margin;

                margin = new Thickness(spPurchaseReturn.Margin.Left, top, spPurchaseReturn.Margin.Right, spPurchaseReturn.Margin.Bottom);
                spPurchaseReturn.Margin = margin;

                // The hint label gets the same offset, although Permission never changes its
                // visibility.
                margin = new Thickness(lblHint.Margin.Left, top, lblHint.Margin.Right, lblHint.Margin.Bottom);
                lblHint.Margin = margin;

                margin = new Thickness(spPOQuery.Margin.Left, top, spPOQuery.Margin.Right, spPOQuery.Margin.Bottom);
                spPOQuery.Margin = margin;

                margin = new Thickness(spPIQuery.Margin.Left, top, spPIQuery.Margin.Right, spPIQuery.Margin.Bottom);
                spPIQuery.Margin = margin;

                margin = new Thickness(spSupplierStatement.Margin.Left, top, spSupplierStatement.Margin.Right, spSupplierStatement.Margin.Bottom);
                spSupplierStatement.Margin = margin;

                margin = new Thickness(spSupplierDue.Margin.Left, top, spSupplierDue.Margin.Right, spSupplierDue.Margin.Bottom);
                spSupplierDue.Margin = margin;
            }
            catch (System.Exception ex)
            {
                // If an exception occurs partway through, entries already handled keep their new
                // margin and the rest keep their XAML margin.
                _ = MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Each entry is visible when its own flag equals exactly 1 or IsAdmin equals 1; any other
        /// value, such as 0 or 2, collapses it so that it takes no layout space.
        /// </summary>
        private void Permission()
        {
            try
            {
                if (MyClass.Var.gUser.SupplierView == 1 || MyClass.Var.gUser.IsAdmin == 1)
                {
                    spSupplier.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    spSupplier.Visibility = System.Windows.Visibility.Collapsed;
                }

                if (MyClass.Var.gUser.PurchaseAdviserView == 1 || MyClass.Var.gUser.IsAdmin == 1)
                {
                    spPurchaseAdviser.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    spPurchaseAdviser.Visibility = System.Windows.Visibility.Collapsed;
                }

                if (MyClass.Var.gUser.PoAdd == 1 || MyClass.Var.gUser.IsAdmin == 1)
                {
                    spPO.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    spPO.Visibility = System.Windows.Visibility.Collapsed;
                }


                if (MyClass.Var.gUser.PoView == 1 || MyClass.Var.gUser.IsAdmin == 1)
                {
                    spPOQuery.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    spPOQuery.Visibility = System.Windows.Visibility.Collapsed;
                }


                // A single flag, PiAdd, controls two entries, so spPI and spPurchaseReturn are
                // always shown or hidden together.
                if (MyClass.Var.gUser.PiAdd == 1 || MyClass.Var.gUser.IsAdmin == 1)
                {
                    spPI.Visibility = System.Windows.Visibility.Visible;
                    spPurchaseReturn.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    spPI.Visibility = System.Windows.Visibility.Collapsed;
                    spPurchaseReturn.Visibility = System.Windows.Visibility.Collapsed;
                }


                if (MyClass.Var.gUser.PiView == 1 || MyClass.Var.gUser.IsAdmin == 1)
                {
                    spPIQuery.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    spPIQuery.Visibility = System.Windows.Visibility.Collapsed;
                }


                // This is the only entry that needs two flags: SupplierStatementView and ViewCost
                // must both be 1 unless the user is an admin, so SupplierStatementView 1 with
                // ViewCost 0 collapses it.
                if ((MyClass.Var.gUser.SupplierStatementView == 1 && MyClass.Var.gUser.ViewCost == 1) || MyClass.Var.gUser.IsAdmin == 1)
                {
                    spSupplierStatement.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    spSupplierStatement.Visibility = System.Windows.Visibility.Collapsed;
                }


                if (MyClass.Var.gUser.SupplierDueView == 1 || MyClass.Var.gUser.IsAdmin == 1)
                {
                    spSupplierDue.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    spSupplierDue.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
            catch (System.Exception ex)
            {
                // An exception here leaves the entries not yet reached at their XAML visibility.
                _ = System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Every click handler follows this pattern: it finds the window hosting this control,
        /// casts it to MainWindow and forwards the event together with a tab code.
        /// </summary>
        private void spSupplier_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Window.GetWindow returns the containing window, and the cast requires that window to
            // be a MainWindow.
            var mainWindow = (MainWindow)Window.GetWindow(this);
            // Passes code 100 with -1 as the second argument.
            mainWindow.OpenTab(sender, e, 100, -1, null, null, null);
        }

        private void spPI_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var mainWindow = (MainWindow)Window.GetWindow(this);
            // The entries for adding a PO or PI and for purchase returns pass 1 as the second
            // argument, while the query, supplier and report entries pass -1.
            mainWindow.OpenTab(sender, e, 105, 1, null, null, null);
        }

        private void spPIQuery_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var mainWindow = (MainWindow)Window.GetWindow(this);
            mainWindow.OpenTab(sender, e, 107, -1, null, null, null);
        }

        private void spPO_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var mainWindow = (MainWindow)Window.GetWindow(this);
            mainWindow.OpenTab(sender, e, 101, 1, null, null, null);
        }

        private void spPOQuery_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var mainWindow = (MainWindow)Window.GetWindow(this);
            mainWindow.OpenTab(sender, e, 102, -1, null, null, null);
        }

        private void spPurchaseReturn_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var mainWindow = (MainWindow)Window.GetWindow(this);
            mainWindow.OpenTab(sender, e, 106, 1, null, null, null);
        }

        private void spSupplierStatement_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var mainWindow = (MainWindow)Window.GetWindow(this);
            mainWindow.OpenTab(sender, e, 120, -1, null, null, null);
        }

        private void spSupplierDue_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var mainWindow = (MainWindow)Window.GetWindow(this);
            // Code 57 lies outside the 100–120 range used by the other entries in this control.
            mainWindow.OpenTab(sender, e, 57, -1, null, null, null);
        }

        private void spPurchaseAdviser_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var mainWindow = (MainWindow)Window.GetWindow(this);
            mainWindow.OpenTab(sender, e, 103, -1, null, null, null);
        }
    }
}
