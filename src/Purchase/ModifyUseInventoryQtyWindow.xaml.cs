/*
 * A WPF dialog that shows one row of a purchase-advice collection and lets the user change how
 * much of that row's order is filled from existing stock. ReceiveData must run first: it keeps the
 * shared collection and index and fills the display boxes. Save checks the entered quantity
 * against inventory and writes it to the matching sales-order detail row. It then updates the same
 * collection item in place, so the caller sees the new quantities. The key handler limits what can
 * be typed into the quantity box.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using seltalor.MyClass;

namespace seltalor.Purchase
{
    public partial class ModifyUseInventoryQtyWindow : Window
    {
        /// <summary>
        /// Stays -1 until ReceiveData runs, so saving before that fails on the indexer and the
        /// error is only shown in a message box.
        /// </summary>
        int mintIndex = -1;
        /// <summary>
        /// Held by reference, so the changes made after a successful save land in the caller's own
        /// item.
        /// </summary>
        ObservableCollection<PurchaseAdviserClass> mcol;


        public ModifyUseInventoryQtyWindow()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception exp)
            { MessageBox.Show(exp.Message); }
        }

        /// <summary>
        /// Any exception here, such as an out-of-range index or a null UnitName, is shown in a
        /// message box and leaves the boxes only partly filled.
        /// </summary>
        public void ReceiveData(ObservableCollection<PurchaseAdviserClass> col, int intIndex)
        {
            try
            {
                mcol = col;
                mintIndex = intIndex;

                txtGoodsCode.Text = col[intIndex].GoodsCode; 
                txtBrand.Text= col[intIndex].BrandName;
                txtGoodsName.Text= col[intIndex].GoodsName;
                txtModel.Text= col[intIndex].Model;
                txtSpec.Text= col[intIndex].Spec;
                txtOrderQty.Text= col[intIndex].OrderQty.ToString();
                txtPurchaedQty.Text= col[intIndex].PurchasedQty.ToString();
                txtUnpurchasedQty.Text= col[intIndex].UnpurchasedQty.ToString();
                txtInventory.Text= col[intIndex].Inventory.ToString();
                txtUnitName.Text = col[intIndex].UnitName.ToString();

                txtUseInventoryQty.Text = col[intIndex].UseInventoryQTY.ToString();
            }
            catch (Exception exp)
            { MessageBox.Show(exp.Message); }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close(); 
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string str = txtUseInventoryQty.Text.Trim();

                if (str.Length <= 0)
                {
                    MessageBox.Show(PblFunction.ReadTextFromLanguage("30209")); 
                    return;
                }

                // Parse throws on text that is not a number, and the catch below reports it. The
                // value is rounded to the configured quantity decimals, so with 2 places "3.456"
                // becomes 3.46.
                decimal decUseInventoryQTY = Math.Round(decimal.Parse(str), Var.gSysParas.QtyDecimalPlaces);

                //判断使用库存数量是否超过库存 
                string strInventory1 = txtInventory.Text; 

                if (PblFunction.IsDecimal(strInventory1))
                { 
                    // This branch compares the unrounded input with the inventory shown on screen,
                    // without applying a conversion rate.
                    if (decimal.Parse(str) > decimal.Parse(strInventory1))
                    {
                        MessageBox.Show(PblFunction.ReadTextFromLanguage("30210")); 
                        return;
                    }
                }
                else
                { 
                    // When the displayed inventory is not a number, stock is read again and the
                    // rounded input is scaled by ConversionRate first; for example, 4 at a rate of
                    // 12 needs 48 in stock.
                    string strInventory2 = GoodsClass.GetInventory(mcol[mintIndex].GoodsID, true, false, false, null, false, null, null);

                    if (decUseInventoryQTY * mcol[mintIndex].ConversionRate > decimal.Parse(strInventory2))
                    {
                        MessageBox.Show(PblFunction.ReadTextFromLanguage("30210")); 
                        return;
                    }
                }

                long lngRowID;
                // The row id must parse as a long, so only a plain integer is put into the SQL
                // text below.
                if (mcol[mintIndex].RowIDOfSODetail == null ||
                    mcol[mintIndex].RowIDOfSODetail.Length <= 0 ||
                    !long.TryParse(mcol[mintIndex].RowIDOfSODetail, NumberStyles.Integer, CultureInfo.InvariantCulture, out lngRowID))
                {
                    MessageBox.Show(PblFunction.ReadTextFromLanguage("30211")); 
                    return;
                }

                MysqlClass.CloseCnn();

                // The item is updated and the window closed only when at least one row changes; if
                // none changes, the window stays open with no message.
                if (MysqlClass.ExecuteSQL("update so_detail set use_inventory_qty=" +
                                                            decUseInventoryQTY.ToString(CultureInfo.InvariantCulture) + " where row_id=" +
                                                            lngRowID.ToString(CultureInfo.InvariantCulture) + " and owner_id=" + Var.gstrOwnerID) > 0)
                {
                    mcol[mintIndex].UseInventoryQTY = decUseInventoryQTY;
                    // For example, an order of 10 with 3 taken from stock and 2 already purchased
                    // leaves 5, which also becomes this time's purchase quantity text.
                    mcol[mintIndex].UnpurchasedQty = Math.Round(mcol[mintIndex].OrderQty - mcol[mintIndex].UseInventoryQTY - mcol[mintIndex].PurchasedQty, Var.gSysParas.QtyDecimalPlaces);
                    mcol[mintIndex].ThisTimePurchaseQTY = mcol[mintIndex].UnpurchasedQty.ToString(); 
                    MessageBox.Show(PblFunction.ReadTextFromLanguage("30014"));
                    Close();
                } 
            }
            catch (Exception exp)
            { MessageBox.Show(exp.Message); }
        }

        private void txtUseInventoryQty_KeyDown(object sender, KeyEventArgs e)
        {
            // Setting Handled to true blocks the key, and AllowTextBoxDecimal decides this using
            // the configured number of quantity decimals.
            e.Handled = PblFunction.AllowTextBoxDecimal(sender, e, Var.gSysParas.QtyDecimalPlaces, false);
        }
    }
}
