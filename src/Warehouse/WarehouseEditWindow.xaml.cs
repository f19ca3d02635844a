/*
 * Shows a modal form for creating a warehouse or editing an existing one, and writes the result to
 * the warehouse table through the shared MysqlClass.Connection. The caller must call
 * PassParameters after construction to choose the mode; in edit mode that call reads the current
 * row into the text boxes and records its ID and name in the fields. btnSave_Click then validates
 * the trimmed name and rejects a name already used under Var.gstrOwnerID through
 * WarehouseNameExists. It then runs an INSERT or an UPDATE. On success it sets
 * Var.NeedRefreshWarehouse and shows the same localized message in both modes.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using seltalor.MyClass;
using MySql.Data.MySqlClient;

namespace seltalor.Warehouse
{
    /// <summary>
    /// WarehouseEditWindow.xaml 的交互逻辑
    /// </summary>
    /// <param name="OpType:1-Add,2-Edit"></param>
    public partial class WarehouseEditWindow : Window
    {
        /// <summary>
        /// Stays -1 until PassParameters runs; at -1 neither save branch matches, so clicking save
        /// only opens and closes the connection.
        /// </summary>
        private int mintOPType = -1;
        /// <summary>
        /// Both values are set only in edit mode; the ID keys the UPDATE and the name decides
        /// whether the duplicate check is needed.
        /// </summary>
        private string mstrCurWarehouseID;
        private string mstrCurWarehouseName;

        public WarehouseEditWindow()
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

        /// <summary>
        /// Must run before the window is shown; strCurWarehouseID is only read in edit mode and may
        /// be omitted for add.
        /// </summary>
        public void PassParameters(int intOPType,
            string strCurWarehouseID = null)
        {
            mintOPType = intOPType;
            if (mintOPType == Mode.OPType.ADD)
            {
                Title = PblFunction.ReadTextFromLanguage("30010"); //添加仓库
                // The INSERT in btnSave_Click never writes is_valid, so the invalid checkbox has
                // no meaning when adding.
                chkInvalid.Visibility = Visibility.Hidden;
            }
            else if (mintOPType == Mode.OPType.MODIFY)
            {
                Title = PblFunction.ReadTextFromLanguage("30011"); //修改仓库
                mstrCurWarehouseID = strCurWarehouseID;
                LoadCurWarehouseInfo(strCurWarehouseID);
            }
        }

        /// <summary>
        /// Fills the form from the row whose warehouse_id matches; if no row matches, the controls
        /// keep their XAML values and mstrCurWarehouseName stays null.
        /// </summary>
        private void LoadCurWarehouseInfo(string strWarehouseID)
        {
            MySqlDataReader MyData = null;

            try
            {
                // The shared connection is closed first and again in finally, so each database
                // action here starts and ends with the same CloseCnn call.
                MysqlClass.CloseCnn();

                string mySql = "select * from warehouse where warehouse_id=@warehouse_id";
                MySqlCommand cmd = new MySqlCommand(mySql, MysqlClass.Connection);
                cmd.Parameters.AddWithValue("@warehouse_id", strWarehouseID);
                MyData = cmd.ExecuteReader();
                // Only the first row is read; warehouse_id is used as a unique key.
                if (MyData.Read())
                {
                    // A reserved warehouse cannot be marked invalid, so the checkbox is unchecked
                    // and hidden, and a save then always writes is_valid=1.
                    if (int.Parse(MyData["is_reserved"].ToString()) == 1)
                    {
                        chkInvalid.IsChecked = false;
                        chkInvalid.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        chkInvalid.Visibility = Visibility.Visible;
                        // The checkbox shows the inverse of is_valid: is_valid 1 leaves it
                        // unchecked, any other number checks it.
                        if (int.Parse(MyData["is_valid"].ToString()) == 1)
                        {
                            chkInvalid.IsChecked = false;
                        }
                        else
                        {
                            chkInvalid.IsChecked = true;
                        }
                    }
                    txtName.Text = MyData["warehouse_name"].ToString();
                    // Kept untrimmed as read, so the save can skip the duplicate check when the
                    // name is unchanged.
                    mstrCurWarehouseName = MyData["warehouse_name"].ToString();
                    txtContact.Text = MyData["contact"].ToString();
                    txtTel.Text = MyData["tel"].ToString();
                    txtAddr.Text = MyData["address"].ToString();
                    txtRemark.Text = MyData["remark"].ToString();
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // Closes the reader before the connection, also when a read or parse failed part
                // way through.
                if (MyData != null && !MyData.IsClosed)
                {
                    MyData.Close();
                }
                MysqlClass.CloseCnn();
            }
        }
        
        /// <summary>
        /// Returns true when at least one row for the current owner has exactly this name; it opens
        /// a reader on the shared connection and closes it through using. Callers handle
        /// exceptions.
        /// </summary>
        private bool WarehouseNameExists(string strWarehouseName)
        {
            MySqlCommand cmd = new MySqlCommand("select * from warehouse where owner_id=@owner_id and warehouse_name=@warehouse_name", MysqlClass.Connection);
            cmd.Parameters.AddWithValue("@owner_id", Var.gstrOwnerID);
            cmd.Parameters.AddWithValue("@warehouse_name", strWarehouseName);
            using (MySqlDataReader reader = cmd.ExecuteReader())
            {
                return reader.Read();
            }
        }

        #region 窗口事件

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }


        /// <summary>
        /// Any exception from validation, the lookup or the write is shown in a message box, and
        /// the connection is closed in finally either way.
        /// </summary>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MysqlClass.CloseCnn();

                string strInvalid;
                string strWarehouseName = null;
                string strContact = txtContact.Text.Trim().ToString();
                string strTel = txtTel.Text.Trim().ToString();
                string strWHAddress = txtAddr.Text.Trim().ToString();
                string strRemark = txtRemark.Text.Trim().ToString();

                // Both branches trim the name first, so a name of only spaces counts as empty and
                // is rejected.
                if(mintOPType == Mode.OPType.ADD)
                {
                    strWarehouseName = txtName.Text.Trim().ToString();
                    if (strWarehouseName.Length <= 0)
                    {
                        MessageBox.Show(PblFunction.ReadTextFromLanguage("30012")); //请输入仓库名称
                        return;
                    }
                    
                    //Check the same Name
                    if (WarehouseNameExists(strWarehouseName))
                    {
                        MessageBox.Show(PblFunction.ReadTextFromLanguage("30300"));//指定的仓库名称已存在
                        return;
                    }

                    // warehouse_id is not supplied and is_valid is not written, so both come from
                    // the table definition.
                    string mySql = "insert into warehouse(owner_id,warehouse_name,contact,tel,address,remark) values(@owner_id,@warehouse_name,@contact,@tel,@address,@remark)";
                    MySqlCommand cmd = new MySqlCommand(mySql, MysqlClass.Connection);
                    cmd.Parameters.AddWithValue("@owner_id", Var.gstrOwnerID);
                    cmd.Parameters.AddWithValue("@warehouse_name", strWarehouseName);
                    cmd.Parameters.AddWithValue("@contact", strContact);
                    cmd.Parameters.AddWithValue("@tel", strTel);
                    cmd.Parameters.AddWithValue("@address", strWHAddress);
                    cmd.Parameters.AddWithValue("@remark", strRemark);

                    // After a successful add, the form is cleared and stays open so another
                    // warehouse can be entered at once.
                    if (cmd.ExecuteNonQuery() > 0)
                    {
                        // Set only after at least one row was written; other views read this flag
                        // to know the warehouse list changed.
                        Var.NeedRefreshWarehouse = true;
                        MessageBox.Show(PblFunction.ReadTextFromLanguage("30014"));
                        txtName.Text = "";
                        txtContact.Text = "";
                        txtTel.Text = "";
                        txtAddr.Text = "";
                        txtRemark.Text = "";
                    }
                }
                else if(mintOPType == Mode.OPType.MODIFY)
                {
                    strWarehouseName = txtName.Text.Trim().ToString();
                    if (strWarehouseName.Length <= 0)
                    {
                        MessageBox.Show(PblFunction.ReadTextFromLanguage("30301"));//请输入仓库名称
                        return;
                    }

                    // Ordinal, case-sensitive comparison: loaded "Main" with typed " Main " trims
                    // to "Main", so no lookup runs, but "main" differs and is checked.
                    if (!strWarehouseName.Equals(mstrCurWarehouseName))
                    {
                        //Check the same Name
                        if (WarehouseNameExists(strWarehouseName))
                        {
                            MessageBox.Show(PblFunction.ReadTextFromLanguage("30300"));//指定的仓库名称已存在
                            return;
                        }
                    }

                    // IsChecked is a nullable bool; only false gives is_valid=1, while true or
                    // null (indeterminate) give 0.
                    if (chkInvalid.IsChecked == false)
                    {
                        strInvalid = "1";
                    }
                    else
                    {
                        strInvalid = "0";
                    }

                    // strInvalid can only be the literal "1" or "0" set just above, so it is
                    // joined directly into the text.
                    string mySql = "update warehouse set warehouse_name=@warehouse_name" +
                                   ",contact=@contact" +
                                   ",tel=@tel" +
                                   ",address=@address" +
                                   ",remark=@remark" +
                                   ",is_valid=" + strInvalid +
                                   " where warehouse_id=@warehouse_id";
                    MySqlCommand cmd = new MySqlCommand(mySql, MysqlClass.Connection);
                    cmd.Parameters.AddWithValue("@warehouse_name", strWarehouseName);
                    cmd.Parameters.AddWithValue("@contact", strContact);
                    cmd.Parameters.AddWithValue("@tel", strTel);
                    cmd.Parameters.AddWithValue("@address", strWHAddress);
                    cmd.Parameters.AddWithValue("@remark", strRemark);
                    cmd.Parameters.AddWithValue("@warehouse_id", mstrCurWarehouseID);

                    // When no row is updated, no message is shown and the window stays open.
                    if (cmd.ExecuteNonQuery() > 0)
                    {
                        Var.NeedRefreshWarehouse = true;
                        MessageBox.Show(PblFunction.ReadTextFromLanguage("30014"));
                        this.Close();
                    }
                }
               
            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                MysqlClass.CloseCnn();
            }

        }

        #endregion
        
    }
}
