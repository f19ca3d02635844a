/*
 * Builds the base-data launcher panel. On construction it hides each entry panel the current user
 * may not view, then moves every entry to a shared top offset. Clicks on the entries either open a
 * tab in the hosting MainWindow or open a modal editing window owned by it. Visibility comes from
 * per-area view flags on MyClass.Var.gUser, and the admin flag overrides each one. The click
 * handlers expect the control to sit inside a MainWindow, since each casts the result of
 * Window.GetWindow(this).
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace seltalor.BaseDataFolder
{
    /// <summary>
    /// BaseDataMain.xaml 的交互逻辑
    /// </summary>
    public partial class BaseDataMain : UserControl
    {
        /// <summary>
        /// Sets up the panel in a fixed order. InitializeComponent must run first because
        /// Permission and Layout touch the named panels it creates. A failure is shown in a message
        /// box instead of stopping construction, so the control can still appear only partly
        /// configured.
        /// </summary>
        public BaseDataMain()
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
        /// Replaces only the top margin of each listed entry panel with the value from
        /// GetTopForLayout and keeps left, right and bottom as declared. For example, a margin of
        /// (10,0,10,5) with an offset of 40 becomes (10,40,10,5).
        /// </summary>
        private void Layout()
        {
            try
            {
                double dblTop = MyClass.SysFunction.GetTopForLayout();
                Thickness tn = new Thickness(spGoods.Margin.Left, dblTop, spGoods.Margin.Right, spGoods.Margin.Bottom);
                spGoods.Margin = tn;

                tn = new Thickness(spWarehouse.Margin.Left, dblTop, spWarehouse.Margin.Right, spWarehouse.Margin.Bottom);
                spWarehouse.Margin = tn;

                tn = new Thickness(spSpecType.Margin.Left, dblTop, spSpecType.Margin.Right, spSpecType.Margin.Bottom);
                spSpecType.Margin = tn;

                tn = new Thickness(spCustomer.Margin.Left, dblTop, spCustomer.Margin.Right, spCustomer.Margin.Bottom);
                spCustomer.Margin = tn;

                tn = new Thickness(spSupplier.Margin.Left, dblTop, spSupplier.Margin.Right, spSupplier.Margin.Bottom);
                spSupplier.Margin = tn;

                tn = new Thickness(spIncomeCategory.Margin.Left, dblTop, spIncomeCategory.Margin.Right, spIncomeCategory.Margin.Bottom);
                spIncomeCategory.Margin = tn;

                tn = new Thickness(spExpenseCategory.Margin.Left, dblTop, spExpenseCategory.Margin.Right, spExpenseCategory.Margin.Bottom);
                spExpenseCategory.Margin = tn;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Applies one rule per entry: a panel is collapsed only when its view flag is 0 and
        /// IsAdmin is also 0, and any other value in either flag shows it. For example, GoodsView 0
        /// with IsAdmin 1 leaves spGoods visible. Collapsed is used rather than Hidden, so a
        /// removed entry takes no layout space.
        /// </summary>
        private void Permission()
        {
            try
            {
                if (MyClass.Var.gUser.WarehouseView == 0 && MyClass.Var.gUser.IsAdmin==0)
                {
                    spWarehouse.Visibility = Visibility.Collapsed;
                }
                else
                {
                    spWarehouse.Visibility = Visibility.Visible;
                }

                if (MyClass.Var.gUser.GoodsView == 0 && MyClass.Var.gUser.IsAdmin==0)
                {
                    spGoods.Visibility = Visibility.Collapsed;

                }
                else
                {
                    spGoods.Visibility = Visibility.Visible;
                }

                if (MyClass.Var.gUser.SpecView == 0 && MyClass.Var.gUser.IsAdmin==0)
                {
                    spSpecType.Visibility = Visibility.Collapsed;

                }
                else
                {
                    spSpecType.Visibility = Visibility.Visible;
                }

                if (MyClass.Var.gUser.CustomerView == 0 && MyClass.Var.gUser.IsAdmin==0)
                {
                    spCustomer.Visibility = Visibility.Collapsed;
                }
                else
                {
                    spCustomer.Visibility = Visibility.Visible;
                }

                if (MyClass.Var.gUser.SupplierView == 0 && MyClass.Var.gUser.IsAdmin==0)
                {
                    spSupplier.Visibility = Visibility.Collapsed;
                }
                else
                {
                    spSupplier.Visibility = Visibility.Visible;
                }

                if (MyClass.Var.gUser.SAView == 0 && MyClass.Var.gUser.IsAdmin==0)
                {
                    spSA.Visibility = Visibility.Collapsed;
                }
                else
                {
                    spSA.Visibility = Visibility.Visible;
                }
                
                 if (MyClass.Var.gUser.IncomeCategoryView == 0 && MyClass.Var.gUser.IsAdmin==0)
                {
                    spIncomeCategory.Visibility = Visibility.Collapsed;
                }
                else
                {
                    spIncomeCategory.Visibility = Visibility.Visible;
                }

                  if (MyClass.Var.gUser.ExpenseCategoryView == 0 && MyClass.Var.gUser.IsAdmin==0)
                {
                    spExpenseCategory.Visibility = Visibility.Collapsed;
                }
                else
                {
                    spExpenseCategory.Visibility = Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Goods, customer and supplier entries open tabs through OpenTab, each passing its own
        /// message ID (200, 30 and 100) on to MainWindow.OpenTab.
        /// </summary>
        private void spGoods_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            OpenTab(sender, e, 200);

        }

        /// <summary>
        /// Forwards the click to the hosting MainWindow's OpenTab with the message ID, -1 and three
        /// nulls. Nothing here catches exceptions, so if the control is not inside a MainWindow,
        /// the cast or the call throws to the event caller.
        /// </summary>
        private void OpenTab(object sender, MouseButtonEventArgs e, int intMsgID)
        {
            MainWindow mw = (MainWindow)Window.GetWindow(this);
            mw.OpenTab(sender, e, intMsgID, -1, null, null, null);
        }

        /// <summary>
        /// ReceiveData(0) must come before ShowDialog, because ShowDialog blocks until the category
        /// window is closed.
        /// </summary>
        private void spCategory_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            MainWindow mWnd = (MainWindow)Window.GetWindow(this);
            GoodsFolder.CategoryWindow cw = new GoodsFolder.CategoryWindow();
            cw.Owner = mWnd;

            cw.ReceiveData(0);
            cw.ShowDialog();
        }

        /// <summary>
        /// Spec type, warehouse, income category, expense category and spSA entries all follow the
        /// same pattern. Each creates its window, sets the MainWindow as Owner so the dialog stays
        /// above it, and blocks in ShowDialog until it closes.
        /// </summary>
        private void spSpecType_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            MainWindow mWnd = (MainWindow)Window.GetWindow(this);
            GoodsFolder.SpecSettingsWindow ssw = new GoodsFolder.SpecSettingsWindow();
            ssw.Owner = mWnd;

            ssw.ShowDialog();
        }

        private void spCustomer_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            OpenTab(sender, e, 30);
        }

        private void spSupplier_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            OpenTab(sender, e, 100);
        }
        private void spWarehouse_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            MainWindow mWnd = (MainWindow)Window.GetWindow(this);
            Warehouse.WarehouseWindow ww = new Warehouse.WarehouseWindow();
            ww.Owner = mWnd;

            ww.ShowDialog();
        }

        /// <summary>
        /// The income category list manages its own reloads through its add and edit dialogs, so
        /// nothing is refreshed here after it closes.
        /// </summary>
        private void spIncomeCategory_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            MainWindow mWnd = (MainWindow)Window.GetWindow(this);
            IncomeCategoryWindow ecw = new IncomeCategoryWindow();
            ecw.Owner = mWnd;
            ecw.ShowDialog();
        }

        private void spExpenseCategory_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            MainWindow mWnd = (MainWindow)Window.GetWindow(this);
            ExpenseCategoryWindow ecw = new ExpenseCategoryWindow();
            ecw.Owner = mWnd;
            ecw.ShowDialog();
        }

        private void spSA_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            MainWindow mWnd = (MainWindow)Window.GetWindow(this);
            SettlementAccountWindow slw = new SettlementAccountWindow();
            slw.Owner = mWnd;

            slw.ShowDialog();
        }
    }
}
