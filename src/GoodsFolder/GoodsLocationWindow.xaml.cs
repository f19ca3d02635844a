/*
 * Edits the storage location of one product in each valid warehouse of the owner. ReceiveData
 * fills mdtLocation from a left join of warehouses and goods_location, makes its columns editable
 * and shows Save only to users with admin or goods-edit rights. btnSave_Click then, in one
 * transaction, rewrites each warehouse's goods_location row and copies the same text into
 * goods_initial.location.
 */
using System;
using System.Data;
using System.Windows;
using MySql.Data.MySqlClient;
using seltalor.MyClass;

namespace seltalor.GoodsFolder
{
    /// <summary>
    /// GoodsLocationWindow.xaml 的交互逻辑：商品在各仓库的货位
    /// </summary>
    public partial class GoodsLocationWindow : Window
    {
        private string mstrGoodsID;
        /// <summary>
        /// Grid source; its rows carry warehouse_id, warehouse_name and location, and btnSave_Click
        /// reads them back.
        /// </summary>
        private DataTable mdtLocation = new DataTable();

        public GoodsLocationWindow()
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
                mstrGoodsID = strGoodsID;
                MysqlClass.CloseCnn();
                txtGoodsInfo.Text = GoodsClass.GetProductBaseInfo(strGoodsID);

                //所有有效仓库及此商品在各仓库的货位
                MySqlCommand cmd = new MySqlCommand("select warehouse.warehouse_id,warehouse.warehouse_name,ifnull(goods_location.location,'') as location "
                    + " from warehouse "
                    + " left join goods_location on goods_location.warehouse_id=warehouse.warehouse_id and goods_location.goods_id=@goods_id "
                    + " where warehouse.owner_id=@owner_id and warehouse.is_valid=1 order by warehouse.warehouse_name ", MysqlClass.Connection);
                // ifnull makes location an empty string rather than DBNull for warehouses without
                // a location row.
                cmd.Parameters.AddWithValue("@goods_id", strGoodsID);
                cmd.Parameters.AddWithValue("@owner_id", Var.gstrOwnerID);
                MySqlDataAdapter adapter = new MySqlDataAdapter(cmd);
                // Clear drops rows but keeps columns, so a repeated call fills the same columns
                // again by name.
                mdtLocation.Clear();
                adapter.Fill(mdtLocation);
                // Every column is made writable so edits in the grid can be stored in the
                // DataTable rows.
                foreach (DataColumn col in mdtLocation.Columns)
                {
                    col.ReadOnly = false;
                }

                grdLocation.ItemsSource = mdtLocation.DefaultView;

                // Without admin or goods-edit rights the grid is also disabled, so nothing can be
                // edited or saved.
                if (Var.gUser.IsAdmin == 1 || Var.gUser.GoodsEdit == 1)
                {
                    btnSave.Visibility = Visibility.Visible;
                }
                else
                {
                    btnSave.Visibility = Visibility.Collapsed;
                    grdLocation.IsEnabled = false;
                }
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

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            MySqlTransaction objTrans = null;
            bool blnSaved = false;
            try
            {
                MysqlClass.CloseCnn();
                objTrans = MysqlClass.Connection.BeginTransaction();

                foreach (DataRow dr in mdtLocation.Rows)
                {
                    // The location is trimmed, so text made only of spaces counts as blank.
                    string strLocation = dr["location"].ToString().Trim();

                    // Each warehouse's row is deleted and, when the location is not blank,
                    // inserted again, so clearing the text removes the location; the delete does
                    // not filter by owner.
                    MySqlCommand cmd = new MySqlCommand("delete from goods_location where goods_id=@goods_id and warehouse_id=@warehouse_id",
                        MysqlClass.Connection, objTrans);
                    cmd.Parameters.AddWithValue("@goods_id", mstrGoodsID);
                    cmd.Parameters.AddWithValue("@warehouse_id", dr["warehouse_id"]);
                    if (cmd.ExecuteNonQuery() < 0)
                    {
                        return;
                    }

                    if (strLocation.Length > 0)
                    {
                        cmd = new MySqlCommand("insert into goods_location(owner_id,goods_id,warehouse_id,location) values(@owner_id,@goods_id,@warehouse_id,@location)",
                            MysqlClass.Connection, objTrans);
                        cmd.Parameters.AddWithValue("@owner_id", Var.gstrOwnerID);
                        cmd.Parameters.AddWithValue("@goods_id", mstrGoodsID);
                        cmd.Parameters.AddWithValue("@warehouse_id", dr["warehouse_id"]);
                        cmd.Parameters.AddWithValue("@location", strLocation);
                        // The insert must affect a row; otherwise the early return makes the
                        // finally roll back without a message.
                        if (cmd.ExecuteNonQuery() <= 0)
                        {
                            return;
                        }
                    }

                    //单据打印取goods_initial.location
                    cmd = new MySqlCommand("update goods_initial set location=@location where goods_id=@goods_id and warehouse_id=@warehouse_id",
                        MysqlClass.Connection, objTrans);
                    // A blank location is written as an empty string; finding no matching
                    // goods_initial rows is not a failure, since only a negative count aborts.
                    cmd.Parameters.AddWithValue("@location", strLocation);
                    cmd.Parameters.AddWithValue("@goods_id", mstrGoodsID);
                    cmd.Parameters.AddWithValue("@warehouse_id", dr["warehouse_id"]);
                    if (cmd.ExecuteNonQuery() < 0)
                    {
                        return;
                    }
                }

                blnSaved = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // Commits only when every row got through; an exception or an early return rolls
                // back.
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

                // Only after a commit is the refresh flag raised, message 30014 shown and the
                // window closed.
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
