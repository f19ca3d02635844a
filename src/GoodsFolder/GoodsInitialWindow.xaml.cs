/*
 * Shows and saves one product's opening stock per warehouse directly in MySQL. ReceiveData fills
 * the info line and calls LoadInitialData, which reads the small unit name and then a left join of
 * the owner's warehouses with their goods_initial rows into mlstInitial. The grid edits those
 * lines, and the TextChanged handlers keep each Amount equal to quantity times cost. btnSave_Click
 * replaces the product's goods_initial rows and its totals on goods in one transaction. The shared
 * MysqlClass connection is closed before and after each database step.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MySql.Data.MySqlClient;
using seltalor.MyClass;

namespace seltalor.GoodsFolder
{
    /// <summary>
    /// GoodsInitialWindow.xaml 的交互逻辑：一个商品在各仓库的初始库存
    /// </summary>
    public partial class GoodsInitialWindow : Window
    {
        private string mstrGoodsID;
        private ObservableCollection<InitialClass> mlstInitial = new ObservableCollection<InitialClass>();

        public GoodsInitialWindow()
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

        public void ReceiveData(string strGoodsID)
        {
            try
            {
                // Kept for LoadInitialData and btnSave_Click, which both filter by it.
                mstrGoodsID = strGoodsID;
                MysqlClass.CloseCnn();
                txtGoodsInfo.Text = GoodsClass.GetProductBaseInfo(strGoodsID);
                // LoadInitialData catches its own errors, so this catch only sees failures of the
                // info lookup.
                LoadInitialData();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                MysqlClass.CloseCnn();
            }
        }

        //取出所有仓库及此商品在各仓库的初始库存
        private void LoadInitialData()
        {
            MySqlDataReader myDataReader = null;
            try
            {
                MysqlClass.CloseCnn();
                mlstInitial.Clear();

                // A product without a small unit, or no matching product, gives null or DBNull,
                // and the unit column then shows an empty string.
                MySqlCommand myCommand = new MySqlCommand("select unit.unit_name from goods left join unit on unit.unit_id=goods.small_unit_id where goods.goods_id=@goods_id", MysqlClass.Connection);
                myCommand.Parameters.AddWithValue("@goods_id", mstrGoodsID);
                object objUnitName = myCommand.ExecuteScalar();
                string strUnitName = (objUnitName == null || objUnitName is DBNull) ? "" : objUnitName.ToString();

                // There is no is_valid condition, so every warehouse of the owner is listed,
                // ordered by name; the left join yields DBNull stock columns where the product has
                // no row for that warehouse.
                myCommand = new MySqlCommand("select warehouse.warehouse_id,warehouse.warehouse_name,goods_initial.initial_qty,goods_initial.initial_unit_cost,goods_initial.initial_amount "
                    + " from warehouse "
                    + " left join goods_initial on goods_initial.warehouse_id=warehouse.warehouse_id and goods_initial.goods_id=@goods_id "
                    + " where warehouse.owner_id=@owner_id order by warehouse.warehouse_name ", MysqlClass.Connection);
                myCommand.Parameters.AddWithValue("@goods_id", mstrGoodsID);
                myCommand.Parameters.AddWithValue("@owner_id", Var.gstrOwnerID);
                myDataReader = myCommand.ExecuteReader();
                while (myDataReader.Read())
                {
                    InitialClass objInitial = new InitialClass();
                    objInitial.GoodsID = mstrGoodsID;
                    objInitial.WarehouseID = myDataReader["warehouse_id"].ToString();
                    objInitial.WarehouseName = myDataReader["warehouse_name"].ToString();
                    objInitial.UnitName = strUnitName;
                    // Only initial_qty is tested; a missing row shows as zeros, and stored values
                    // are rounded to the system's quantity, price and amount decimal places for
                    // display.
                    if (myDataReader["initial_qty"] is DBNull)
                    {
                        objInitial.InitialQty = "0";
                        objInitial.UnitCost = "0";
                        objInitial.Amount = "0";
                    }
                    else
                    {
                        objInitial.InitialQty = Math.Round(decimal.Parse(myDataReader["initial_qty"].ToString()), Var.gSysParas.QtyDecimalPlaces).ToString();
                        objInitial.UnitCost = Math.Round(decimal.Parse(myDataReader["initial_unit_cost"].ToString()), Var.gSysParas.PriceDecimalPlaces).ToString();
                        objInitial.Amount = Math.Round(decimal.Parse(myDataReader["initial_amount"].ToString()), Var.gSysParas.AmountDecimalPlaces).ToString();
                    }
                    mlstInitial.Add(objInitial);
                }

                grdInitial.ItemsSource = null;
                grdInitial.ItemsSource = mlstInitial;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // The reader is closed before CloseCnn in this finally, whether loading succeeded
                // or not.
                if (myDataReader != null)
                {
                    if (!myDataReader.IsClosed)
                        myDataReader.Close();
                    myDataReader = null;
                }
                MysqlClass.CloseCnn();
            }
        }

        private static decimal GetDecimal(string strValue)
        {
            // Blank or null is 0; other text is parsed and throws on non-numbers, which the
            // callers' catch blocks show.
            if (strValue == null || strValue.Trim().Length <= 0)
            {
                return 0;
            }
            return decimal.Parse(strValue.Trim());
        }

        private void txtInitialQty_KeyDown(object sender, KeyEventArgs e)
        {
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
                // Tag links the box to its line; the typed text is multiplied by the line's stored
                // cost and rounded to AmountDecimalPlaces with Math.Round's to-even rule, e.g. 3 ×
                // 1.235 = 3.705 becomes 3.70.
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
                // Mirror of the quantity handler: the typed cost times the line's stored quantity.
                TextBox tb = sender as TextBox;
                InitialClass objInitial = tb.Tag as InitialClass;
                if (objInitial == null) return;
                objInitial.Amount = Math.Round(GetDecimal(objInitial.InitialQty) * GetDecimal(tb.Text), Var.gSysParas.AmountDecimalPlaces).ToString();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            MySqlTransaction objTrans = null;
            bool blnSaved = false;
            decimal decQty;
            decimal decUnitCost;
            decimal decTotalQty = 0;
            decimal decTotalAmount = 0;
            decimal decAvgUnitCost = 0;
            try
            {
                MysqlClass.CloseCnn();
                // All writes below share this transaction; the finally commits it only when
                // blnSaved was reached and rolls back otherwise, including after any early return,
                // which shows no message.
                objTrans = MysqlClass.Connection.BeginTransaction();

                // Every existing opening-stock row of this product and owner is removed first, so
                // the inserts below rebuild the set from the grid; deleting zero rows is not a
                // failure.
                MySqlCommand cmd = new MySqlCommand("delete from goods_initial where goods_id=@goods_id and owner_id=@owner_id", MysqlClass.Connection, objTrans);
                cmd.Parameters.AddWithValue("@goods_id", mstrGoodsID);
                cmd.Parameters.AddWithValue("@owner_id", Var.gstrOwnerID);
                if (cmd.ExecuteNonQuery() < 0)
                {
                    return;
                }

                // Every grid line is inserted, zero-quantity lines included, so each listed
                // warehouse ends up with a row; an insert that affects no rows aborts the save.
                foreach (InitialClass objInitial in mlstInitial)
                {
                    decQty = GetDecimal(objInitial.InitialQty);
                    decUnitCost = GetDecimal(objInitial.UnitCost);

                    // @initial_qty fills both initial_qty and initial_qty_small_unit, and location
                    // is copied from the first goods_location row for this product and warehouse,
                    // or is NULL when there is none.
                    cmd = new MySqlCommand("insert into goods_initial(owner_id,goods_id,warehouse_id,initial_qty,initial_qty_small_unit,initial_unit_cost,initial_amount,location) values(@owner_id,@goods_id,@warehouse_id,@initial_qty,@initial_qty,@initial_unit_cost,@initial_amount,(select location from goods_location where goods_id=@goods_id and warehouse_id=@warehouse_id limit 1))",
                        MysqlClass.Connection, objTrans);
                    cmd.Parameters.AddWithValue("@owner_id", Var.gstrOwnerID);
                    cmd.Parameters.AddWithValue("@goods_id", mstrGoodsID);
                    cmd.Parameters.AddWithValue("@warehouse_id", objInitial.WarehouseID);
                    cmd.Parameters.AddWithValue("@initial_qty", decQty);
                    cmd.Parameters.AddWithValue("@initial_unit_cost", decUnitCost);
                    cmd.Parameters.AddWithValue("@initial_amount", GetDecimal(objInitial.Amount));
                    if (cmd.ExecuteNonQuery() <= 0)
                    {
                        return;
                    }

                    // Totals use the parsed values, with the line's Amount as entered rather than
                    // recomputed from quantity and cost.
                    decTotalQty += decQty;
                    decTotalAmount += GetDecimal(objInitial.Amount);
                }

                // E.g. 10 units worth 25 and 5 units worth 20 give a total of 15 units worth 45
                // and an average of 3. A zero total quantity leaves the average at 0 and avoids
                // division by zero. Unlike the displayed values, these are written unrounded.
                if (decTotalQty != 0)
                {
                    decAvgUnitCost = decTotalAmount / decTotalQty;
                }

                // The product header keeps the totals across all warehouses.
                cmd = new MySqlCommand("update goods set initial_qty=@initial_qty,initial_unit_cost=@initial_unit_cost,initial_amount=@initial_amount where goods_id=@goods_id and owner_id=@owner_id",
                    MysqlClass.Connection, objTrans);
                cmd.Parameters.AddWithValue("@initial_qty", decTotalQty);
                cmd.Parameters.AddWithValue("@initial_unit_cost", decAvgUnitCost);
                cmd.Parameters.AddWithValue("@initial_amount", decTotalAmount);
                cmd.Parameters.AddWithValue("@goods_id", mstrGoodsID);
                cmd.Parameters.AddWithValue("@owner_id", Var.gstrOwnerID);
                if (cmd.ExecuteNonQuery() < 0)
                {
                    return;
                }

                blnSaved = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (objTrans != null)
                {
                    if (blnSaved)
                    {
                        objTrans.Commit();
                    }
                    else
                    {
                        objTrans.Rollback();
                    }
                }
                MysqlClass.CloseCnn();

                // Only a committed save raises the refresh flag, shows message 30014 and closes;
                // after a failure the window stays open with the user's edits.
                if (blnSaved)
                {
                    Var.NeedRefreshGoods_Goods = true;
                    MessageBox.Show(PblFunction.ReadTextFromLanguage("30014"));
                    this.Close();
                }
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
