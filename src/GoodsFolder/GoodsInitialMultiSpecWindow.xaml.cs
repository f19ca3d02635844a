/*
 * Edits the per-warehouse opening stock of one spec row of a multi-spec product without touching
 * the database. ReceiveData builds a working list from the WarehouseSource resource merged with
 * the row's existing colInitial entries. The TextChanged handlers keep each line's Amount equal to
 * quantity times unit cost. btnSave_Click writes the list back into the row, together with its
 * total quantity and average unit cost. The row is found through the caller's collection and
 * index, kept in mlstSpecSource and mintRow, so ReceiveData must run before Save.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using seltalor.MyClass;

namespace seltalor.GoodsFolder
{
    /// <summary>
    /// GoodsInitialMultiSpecWindow.xaml 的交互逻辑：多规格商品某一规格行在各仓库的初始库存，
    /// 确定后写回该行的colInitial，随商品档案一起保存
    /// </summary>
    public partial class GoodsInitialMultiSpecWindow : Window
    {
        private int mintOPType;
        private int mintRow;
        private ObservableCollection<SpecSourceClass> mlstSpecSource;
        private ObservableCollection<InitialClass> mlstInitial = new ObservableCollection<InitialClass>();

        public GoodsInitialMultiSpecWindow()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        public void ReceiveData(int intOPType, ref ObservableCollection<SpecSourceClass> lstSpecSource, int intRow, string strSmallUnitName, string strBrandName, string strGoodsName, string strModel)
        {
            try
            {
                mintOPType = intOPType;
                // The field refers to the caller's collection object, so changes made to the row
                // at mintRow are visible to the caller.
                mlstSpecSource = lstSpecSource;
                mintRow = intRow;

                SpecSourceClass objRow = mlstSpecSource[intRow];

                // Trim only removes outer spaces, so a blank name between brand and model leaves a
                // double space; each non-empty spec value is then appended, e.g. "Shirt" with Red
                // and L gives "Shirt Red L".
                string strInfo = (strBrandName + " " + strGoodsName + " " + strModel).Trim();
                foreach (string strSpec in new string[] { objRow.SpecValue1, objRow.SpecValue2, objRow.SpecValue3 })
                {
                    if (strSpec != null && strSpec.Length > 0)
                    {
                        strInfo += " " + strSpec;
                    }
                }
                txtGoodsInfo.Text = strInfo;

                //仓库列表由商品档案窗体载入到WarehouseSource
                mlstInitial.Clear();
                // If the resource is missing or of another type, no warehouse lines are built and
                // only the row's existing entries are shown.
                WarehouseCollection objWarehouseSource = Application.Current.Resources["WarehouseSource"] as WarehouseCollection;
                if (objWarehouseSource != null)
                {
                    foreach (WarehouseClass objWarehouse in objWarehouseSource)
                    {
                        // Each line is a new object that starts at zero and takes the values of
                        // the first existing entry with the same WarehouseID, so grid edits don't
                        // reach colInitial until Save.
                        InitialClass objInitial = new InitialClass();
                        objInitial.WarehouseID = objWarehouse.WarehouseID;
                        objInitial.WarehouseName = objWarehouse.WarehouseName;
                        objInitial.UnitName = strSmallUnitName;
                        objInitial.InitialQty = "0";
                        objInitial.UnitCost = "0";
                        objInitial.Amount = "0";
                        foreach (InitialClass objOld in objRow.colInitial)
                        {
                            if (string.Compare(objOld.WarehouseID, objWarehouse.WarehouseID) == 0)
                            {
                                objInitial.InitialQty = objOld.InitialQty;
                                objInitial.UnitCost = objOld.UnitCost;
                                objInitial.Amount = objOld.Amount;
                                break;
                            }
                        }
                        mlstInitial.Add(objInitial);
                    }
                }

                //不在仓库列表中的原有数据（如已停用的仓库）照样保留
                foreach (InitialClass objOld in objRow.colInitial)
                {
                    // Existing entries whose warehouse has no line yet are appended as copies with
                    // the current unit name; the search also covers copies already added, so a
                    // second entry with the same WarehouseID is dropped.
                    bool blnFound = false;
                    foreach (InitialClass objInitial in mlstInitial)
                    {
                        if (string.Compare(objOld.WarehouseID, objInitial.WarehouseID) == 0)
                        {
                            blnFound = true;
                            break;
                        }
                    }
                    if (!blnFound)
                    {
                        InitialClass objInitial = (InitialClass)objOld.Clone();
                        objInitial.UnitName = strSmallUnitName;
                        mlstInitial.Add(objInitial);
                    }
                }

                // Clearing ItemsSource first makes the grid rebind even when the same collection
                // is set again.
                grdInitial.ItemsSource = null;
                grdInitial.ItemsSource = mlstInitial;

                //查看时不可修改
                if (mintOPType == Mode.OPType.VIEW)
                {
                    grdInitial.IsReadOnly = true;
                    grdInitial.IsEnabled = false;
                    btnSave.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private static decimal GetDecimal(string strValue)
        {
            // Blank or null counts as 0; other text goes to decimal.Parse, which throws on
            // non-numbers and leaves each caller's catch to show the message.
            if (strValue == null || strValue.Trim().Length <= 0)
            {
                return 0;
            }
            return decimal.Parse(strValue.Trim());
        }

        private void txtInitialQty_KeyDown(object sender, KeyEventArgs e)
        {
            // The result becomes e.Handled; quantity keys are checked against QtyDecimalPlaces and
            // cost keys against PriceDecimalPlaces.
            e.Handled = PblFunction.AllowTextBoxDecimal(sender, e, Var.gSysParas.QtyDecimalPlaces, false);
        }

        private void txtUnitCost_KeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = PblFunction.AllowTextBoxDecimal(sender, e, Var.gSysParas.PriceDecimalPlaces, false);
        }

        private void txtInitialQty_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                TextBox tb = sender as TextBox;
                // The TextBox's Tag holds its grid line, and the new value is read from tb.Text
                // rather than from the line, so the Amount uses the text just typed. E.g. quantity
                // 3 and cost 1.235 with 2 amount places give 3.705, which Math.Round's to-even
                // rule turns into 3.70.
                InitialClass objInitial = tb.Tag as InitialClass;
                if (objInitial == null) return;
                objInitial.Amount = Math.Round(GetDecimal(tb.Text) * GetDecimal(objInitial.UnitCost), Var.gSysParas.AmountDecimalPlaces).ToString();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void txtUnitCost_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                TextBox tb = sender as TextBox;
                // Same as the quantity handler, but the typed cost is multiplied by the line's
                // stored quantity.
                InitialClass objInitial = tb.Tag as InitialClass;
                if (objInitial == null) return;
                objInitial.Amount = Math.Round(GetDecimal(objInitial.InitialQty) * GetDecimal(tb.Text), Var.gSysParas.AmountDecimalPlaces).ToString();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        //写回规格行：各仓库初始库存、总数量及平均单位成本
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            decimal decTotalQty = 0;
            decimal decTotalAmount = 0;
            decimal decAvgUnitCost = 0;
            try
            {
                // colInitial is cleared and refilled with the grid's own line objects, each field
                // first normalised through GetDecimal, so a blank becomes "0" and " 5 " becomes
                // "5".
                SpecSourceClass objRow = mlstSpecSource[mintRow];
                objRow.colInitial.Clear();
                foreach (InitialClass objInitial in mlstInitial)
                {
                    objInitial.InitialQty = GetDecimal(objInitial.InitialQty).ToString();
                    objInitial.UnitCost = GetDecimal(objInitial.UnitCost).ToString();
                    objInitial.Amount = GetDecimal(objInitial.Amount).ToString();
                    objRow.colInitial.Add(objInitial);

                    decTotalQty += GetDecimal(objInitial.InitialQty);
                    decTotalAmount += GetDecimal(objInitial.Amount);
                }

                // The average comes from the stored, already rounded Amounts and is 0 when the
                // total quantity is 0. E.g. lines of 2 units worth 5 and 1 unit worth 3 give 8 / 3
                // = 2.666…, stored as 2.67 with 2 price places; the total amount itself is not
                // kept on the row.
                if (decTotalQty != 0)
                {
                    decAvgUnitCost = decTotalAmount / decTotalQty;
                }

                objRow.InitialTotalQty = Math.Round(decTotalQty, Var.gSysParas.QtyDecimalPlaces).ToString();
                objRow.AvgUnitCost = Math.Round(decAvgUnitCost, Var.gSysParas.PriceDecimalPlaces).ToString();

                // Closes only after a successful write-back; on a parse error the message is shown
                // and the window stays open.
                this.Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
