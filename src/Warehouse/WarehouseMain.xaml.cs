/*
 * Builds the warehouse start page: a set of clickable panels that open document-entry and query
 * tabs in the hosting MainWindow, or modal settings dialogs. The constructor first applies the
 * current user's permissions to each panel's visibility. It then aligns every panel to a common
 * top margin. Each MouseLeftButtonDown handler calls MainWindow.OpenTab with a fixed message ID.
 * Entry panels pass 1 as the fourth argument, and query panels and the shared OpenTab helper pass
 * -1. Every handler casts Window.GetWindow(this) to MainWindow, so the control only works while
 * hosted in that window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using seltalor.MyClass;
using System.Windows.Input;
using System.Windows.Media.Animation;
using seltalor.GoodsFolder;

namespace seltalor.Warehouse
{
    /// <summary>
    /// WarehouseMain.xaml 的交互逻辑
    /// </summary>
    public partial class WarehouseMain : UserControl
    {
        /// <summary>
        /// Permission runs before Layout; both catch their own exceptions, so one failing does not
        /// stop the other.
        /// </summary>
        public WarehouseMain()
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
        /// Changes only the top edge of each listed panel and keeps its left, right and bottom
        /// margins from XAML, so all of them line up on one row height.
        /// </summary>
        private void Layout()
        {
            try
            {
                Thickness margin;
                // Read once and reused for every panel, so all panels get the same top offset.
                double margintop = SysFunction.GetTopForLayout();
                // PI
                margin = new Thickness(spPI.Margin.Left, margintop, spPI.Margin.Right, spPI.Margin.Bottom);
                spPI.Margin = margin;
                // PI-Return
                margin = new Thickness(spPurchaseReturn.Margin.Left, margintop, spPurchaseReturn.Margin.Right, spPurchaseReturn.Margin.Bottom);
                spPurchaseReturn.Margin = margin;
                //SB
                margin = new Thickness(spSaleBill.Margin.Left, margintop, spSaleBill.Margin.Right, spSaleBill.Margin.Bottom);
                spSaleBill.Margin = margin;
                //SB-Return
                margin = new Thickness(spSaleReturn.Margin.Left, margintop, spSaleReturn.Margin.Right, spSaleReturn.Margin.Bottom);
                spSaleReturn.Margin = margin;
                //Stock Count
                margin = new Thickness(spStockCount.Margin.Left, margintop, spStockCount.Margin.Right, spStockCount.Margin.Bottom);
                spStockCount.Margin = margin;
                //Goods Transfer
                margin = new Thickness(spGoodsTransfer.Margin.Left, margintop, spGoodsTransfer.Margin.Right, spGoodsTransfer.Margin.Bottom);
                spGoodsTransfer.Margin = margin;
                //Internal Stock In
                margin = new Thickness(spInternalStockIn.Margin.Left, margintop, spInternalStockIn.Margin.Right, spInternalStockIn.Margin.Bottom);
                spInternalStockIn.Margin = margin;
                //Internal Stock Out
                margin = new Thickness(spInternalStockOut.Margin.Left, margintop, spInternalStockOut.Margin.Right, spInternalStockOut.Margin.Bottom);
                spInternalStockOut.Margin = margin;
                //Hint
                margin = new Thickness(lblHint.Margin.Left, margintop, lblHint.Margin.Right, lblHint.Margin.Bottom);
                // The hint label is aligned like the panels, but Permission never changes its
                // visibility.
                lblHint.Margin = margin;
                // PIQuery
                margin = new Thickness(spPIQuery.Margin.Left, margintop, spPIQuery.Margin.Right, spPIQuery.Margin.Bottom);
                spPIQuery.Margin = margin;
                //SBQuery
                margin = new Thickness(spSaleBillQuery.Margin.Left, margintop, spSaleBillQuery.Margin.Right, spSaleBillQuery.Margin.Bottom);
                spSaleBillQuery.Margin = margin;
                //Stock Count Query
                margin = new Thickness(spStockCountQuery.Margin.Left, margintop, spStockCountQuery.Margin.Right, spStockCountQuery.Margin.Bottom);
                spStockCountQuery.Margin = margin;
                //Goods Transfer Query
                margin = new Thickness(spGoodsTransferQuery.Margin.Left, margintop, spGoodsTransferQuery.Margin.Right, spGoodsTransferQuery.Margin.Bottom);
                spGoodsTransferQuery.Margin = margin;
                //Internal Stock In Query
                margin = new Thickness(spInternalStockInQuery.Margin.Left, margintop, spInternalStockInQuery.Margin.Right, spInternalStockInQuery.Margin.Bottom);
                spInternalStockInQuery.Margin = margin;
                //Internal Stock Out Query
                margin = new Thickness(spInternalStockOutQuery.Margin.Left, margintop, spInternalStockOutQuery.Margin.Right, spInternalStockOutQuery.Margin.Bottom);
                spInternalStockOutQuery.Margin = margin;
                //Inventory Report
                margin = new Thickness(spInventoryReport.Margin.Left, margintop, spInventoryReport.Margin.Right, spInventoryReport.Margin.Bottom);
                spInventoryReport.Margin = margin;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Each panel is shown when the user's own flag equals 1 or when IsAdmin equals 1; any
        /// other value hides it. Panels not listed here, such as the goods, spec and category
        /// panels, keep their XAML visibility.
        /// </summary>
        private void Permission()
        {
            try 
            {
            
                //入库单
                if (Var.gUser.PiAdd == 1 || Var.gUser.IsAdmin ==1)
                {
                    // One flag, PiAdd, governs both the stock-in panel and the purchase-return
                    // panel.
                    spPI.Visibility = Visibility.Visible;
                    spPurchaseReturn.Visibility = Visibility.Visible;
                }
                else
                {
                    // Hidden, not Collapsed, so the panel still takes its layout space and the
                    // other panels do not shift.
                    spPI.Visibility = Visibility.Hidden;
                    spPurchaseReturn.Visibility = Visibility.Hidden;
                }

                //入库单查询
                if (Var.gUser.PiView == 1 || Var.gUser.IsAdmin == 1)
                {
                    spPIQuery.Visibility = Visibility.Visible;
                }
                else
                {
                    spPIQuery.Visibility = Visibility.Hidden;
                }

                //出库单查询
                if (Var.gUser.SbView == 1 || Var.gUser.IsAdmin == 1)
                {
                    spSaleBillQuery.Visibility = Visibility.Visible;
                }
                else
                {
                    spSaleBillQuery.Visibility = Visibility.Hidden;
                }

                //出库单
                if (Var.gUser.SbAdd == 1 || Var.gUser.IsAdmin == 1)
                {
                    // SbAdd likewise governs both the sale-bill panel and the sale-return panel.
                    spSaleBill.Visibility = Visibility.Visible;
                    spSaleReturn.Visibility = Visibility.Visible;
                }
                else
                {
                    spSaleBill.Visibility = Visibility.Hidden;
                    spSaleReturn.Visibility = Visibility.Hidden;
                }

                //Goods Transfer
                if (Var.gUser.GoodsTransferAdd == 1 || Var.gUser.IsAdmin == 1)
                {
                    spGoodsTransfer.Visibility = Visibility.Visible;
                }
                else
                {
                    spGoodsTransfer.Visibility = Visibility.Hidden;
                }

                //Goods Transfer View
                if (Var.gUser.GoodsTransferView == 1 || Var.gUser.IsAdmin == 1)
                {
                    spGoodsTransferQuery.Visibility = Visibility.Visible;
                }
                else
                {
                    spGoodsTransferQuery.Visibility = Visibility.Hidden;
                }

                //Stock Count Add
                if (Var.gUser.StockCountAdd == 1 || Var.gUser.IsAdmin == 1)
                {
                    spStockCount.Visibility = Visibility.Visible;
                }
                else
                {
                    spStockCount.Visibility = Visibility.Hidden;
                }

                //Stock Count Query
                if (Var.gUser.StockCountView == 1 || Var.gUser.IsAdmin == 1)
                {
                    spStockCountQuery.Visibility = Visibility.Visible;
                }
                else
                {
                    spStockCountQuery.Visibility = Visibility.Hidden;
                }

                //Internal Stock In Add
                if (Var.gUser.InternalStockInAdd == 1 || Var.gUser.IsAdmin == 1)
                {
                    spInternalStockIn.Visibility = Visibility.Visible;
                }
                else
                {
                    spInternalStockIn.Visibility = Visibility.Hidden;
                }

                //Internal Stock In Query
                if (Var.gUser.InternalStockInView == 1 || Var.gUser.IsAdmin == 1)
                {
                    spInternalStockInQuery.Visibility = Visibility.Visible;
                }
                else
                {
                    spInternalStockInQuery.Visibility = Visibility.Hidden;
                }

                //Internal Stock Out Add
                if (Var.gUser.InternalStockOutAdd == 1 || Var.gUser.IsAdmin == 1)
                {
                    spInternalStockOut.Visibility = Visibility.Visible;
                }
                else
                {
                    spInternalStockOut.Visibility = Visibility.Hidden;
                }

                //Internal Stock Out Query
                if (Var.gUser.InternalStockOutView == 1 || Var.gUser.IsAdmin == 1)
                {
                    spInternalStockOutQuery.Visibility = Visibility.Visible;
                }
                else
                {
                    spInternalStockOutQuery.Visibility = Visibility.Hidden;
                }

                //Stock Statistics View
                if (Var.gUser.StockStatisticsView == 1 || Var.gUser.IsAdmin == 1)
                {
                    // The inventory report panel depends only on the statistics view flag and
                    // IsAdmin.
                    spInventoryReport.Visibility = Visibility.Visible;
                }
                else
                {
                    spInventoryReport.Visibility = Visibility.Hidden;
                }
                
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        #region 窗口事件
        /// <summary>
        /// Goes through the local OpenTab helper, which always passes -1 as the last argument.
        /// </summary>
        private void spGoods_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            OpenTab(sender, e,200);
        }

        /// <summary>
        /// Shared shortcut for handlers that need only a message ID; it adds no exception handling
        /// of its own.
        /// </summary>
        private void OpenTab(object sender, MouseButtonEventArgs e, int intMsgID)
        {
            // 打开页签
            MainWindow parent = (MainWindow)Window.GetWindow(this);
            // The cast requires the host window to be a MainWindow.
            parent.OpenTab(sender, e, intMsgID, -1);
        }

        /// <summary>
        /// Opens the spec settings dialog modally; this handler waits until the dialog closes.
        /// </summary>
        private void spSepc_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            SpecSettingsWindow mSpecSettingsWindow = new SpecSettingsWindow();
            // Setting Owner keeps the dialog above the main window and tied to it.
            mSpecSettingsWindow.Owner = (MainWindow)Window.GetWindow(this);
            mSpecSettingsWindow.ShowDialog(); 
        }

        /// <summary>
        /// Same modal pattern as the spec dialog, for categories.
        /// </summary>
        private void spCategory_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            CategoryWindow mCategoryWindow = new CategoryWindow();
            mCategoryWindow.Owner = (MainWindow)Window.GetWindow(this);
            mCategoryWindow.ShowDialog();
        }

        /// <summary>
        /// Calls MainWindow directly instead of the helper because the entry tab needs 1 as the
        /// fourth argument.
        /// </summary>
        private void spGoodsTransfer_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            MainWindow parent = (MainWindow)Window.GetWindow(this);
            parent.OpenTab(sender, e, 350, 1);
        }

        /// <summary>
        /// Query tab, so the helper's -1 is enough.
        /// </summary>
        private void spGoodsTransferQuery_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            OpenTab(sender, e, 351);
        }


        /// <summary>
        /// Report tab, opened with the helper's -1.
        /// </summary>
        private void spInventoryReport_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            OpenTab(sender, e, 354);
        }
        /// <summary>
        /// Entry tab for stock counts, opened with 1.
        /// </summary>
        private void spStockCount_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            MainWindow parent = (MainWindow)Window.GetWindow(this);
            parent.OpenTab(sender, e, 352, 1);
        }

        /// <summary>
        /// Passes -1 directly, the same value the helper would pass.
        /// </summary>
        private void spStockCountQuery_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            MainWindow parent = (MainWindow)Window.GetWindow(this);
            parent.OpenTab(sender, e, 353, -1);
        }
        /// <summary>
        /// Internal stock-in entry tab, opened with 1.
        /// </summary>
        private void spInternalStockIn_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            MainWindow parent = (MainWindow)Window.GetWindow(this);
            parent.OpenTab(sender, e, 356, 1);
        }

        /// <summary>
        /// Internal stock-out entry tab, opened with 1.
        /// </summary>
        private void spInternalStockOut_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            MainWindow parent = (MainWindow)Window.GetWindow(this);
            parent.OpenTab(sender, e, 358, 1);
        }

        /// <summary>
        /// Query tab, opened with -1.
        /// </summary>
        private void spInternalStockInQuery_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            MainWindow parent = (MainWindow)Window.GetWindow(this);
            parent.OpenTab(sender, e, 357, -1);
        }

        /// <summary>
        /// Query tab, opened with -1.
        /// </summary>
        private void spInternalStockOutQuery_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            MainWindow parent = (MainWindow)Window.GetWindow(this);
            parent.OpenTab(sender, e, 359, -1);
        }

        // 入库单
        private void spPI_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Purchase stock-in entry tab, opened with 1; this handler has no try/catch.
            MainWindow parent = (MainWindow)Window.GetWindow(this);
            parent.OpenTab(sender, e, 105, 1);
        }

        //装货入库单
        private void spPurchaseReturn_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Same call shape as the stock-in panel, with its own message ID.
            MainWindow parent = (MainWindow)Window.GetWindow(this);
            parent.OpenTab(sender, e, 106, 1);
        }

        // 出库单
        private void spSaleBill_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // In this file, only the sale-bill, sale-return and sale-bill query handlers catch
            // exceptions from the tab call and show them in a message box.
            try
            {
                MainWindow parent = (MainWindow)Window.GetWindow(this);
                parent.OpenTab(sender, e, 10, 1);

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }

        //装货出库单
        private void spSaleReturn_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                MainWindow parent = (MainWindow)Window.GetWindow(this);
                // The only call that passes the two extra arguments: null, and the string "-1"
                // built from the integer -1.
                parent.OpenTab(sender, e, 11, 1, null, (-1).ToString());

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }

        //入库单查询
        private void spPIQuery_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Query tab for stock-in documents, opened with -1 and without a try/catch.
            MainWindow parent = (MainWindow)Window.GetWindow(this);
            parent.OpenTab(sender, e, 107,-1);
        }

        // 出库单查询
        private void spSaleBillQuery_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                MainWindow parent = (MainWindow)Window.GetWindow(this);
                // Query tab for sale bills, opened with -1; errors are shown in a message box.
                parent.OpenTab(sender, e, 12,-1);

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }
        #endregion
    }
}
