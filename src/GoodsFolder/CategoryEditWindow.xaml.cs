/*
 * A dialog that either adds a child category under a given parent or renames an existing category
 * in the goods_category table. The caller must call PassParameters first, because the mode it
 * stores decides which text box is shown and which branch of btnSave_Click runs. Saving trims and
 * validates the name, rejects a name already used by a sibling under the same parent, then inserts
 * or updates through the shared MysqlClass.Connection. On success it sets both category refresh
 * flags in Var, and the finally block closes the connection on every exit path.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using MySql.Data.MySqlClient;
using System.Data;
using seltalor.MyClass;
using System.Printing;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;

namespace seltalor.GoodsFolder
{
    /// <summary>
    /// CategoryEditWindow.xaml 的交互逻辑
    /// </summary>
    public partial class CategoryEditWindow : Window
    {
        private string mstrParentID;
        /// <summary>
        /// Parent level is kept as a string and parsed to int only when a child is added.
        /// </summary>
        private string mstrParentLevel;
        private string mstrCurID;
        /// <summary>
        /// The value -1 matches neither ADD nor MODIFY, so if PassParameters was never called, Save
        /// does nothing except close the connection.
        /// </summary>
        private int mintOPType = -1;
        private string mstrOldCategoryName;

        public CategoryEditWindow()
        {
            // Any failure while loading the XAML is shown in a message box rather than thrown to
            // the caller.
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
        /// The current category id and name are needed only in MODIFY mode, which is why they
        /// default to null.
        /// </summary>
        public void PassParameters(int intOPType, string strParentCategoryID, string strParentCategoryName, string strParentLevel, string strCurCategoryID = null, string strCurCategoryName = null)
        {
            mintOPType = intOPType;
            
            // 新增
            if (mintOPType == Mode.OPType.ADD)
            {
                Title = PblFunction.ReadTextFromLanguage("21008");
                // Add mode shows the parent name and the blank child name box and hides the rename
                // box.
                spParent.Visibility = Visibility.Visible;
                txtSubCategoryName.Visibility = Visibility.Visible;
                txtCurCategoryName.Visibility = Visibility.Collapsed;

                txtParentCategoryName.Text = strParentCategoryName;
                mstrParentID = strParentCategoryID;
                mstrParentLevel = strParentLevel;

                // The parent name is stored as the old name here, but only the MODIFY branch of
                // Save reads it.
                mstrOldCategoryName = strParentCategoryName;


            }
            // 编辑分类
            else if (mintOPType == Mode.OPType.MODIFY)
            {
                Title = PblFunction.ReadTextFromLanguage("21009");
                // Modify mode hides the parent panel and fills the rename box with the current
                // name.
                spParent.Visibility = Visibility.Collapsed;
                txtSubCategoryName.Visibility = Visibility.Collapsed;
                txtCurCategoryName.Visibility = Visibility.Visible;

                mstrParentID = strParentCategoryID;
                mstrParentLevel = strParentLevel;
                mstrCurID = strCurCategoryID;
                mstrOldCategoryName = strCurCategoryName;

                txtCurCategoryName.Text = strCurCategoryName;
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string strCategoryName = null;

                if (mintOPType == Mode.OPType.ADD)
                {
                    // Surrounding whitespace is removed first, so a name of only spaces counts as
                    // empty and is rejected.
                    strCategoryName = txtSubCategoryName.Text.Trim().ToString();
                    if (strCategoryName.Length <= 0)
                    {
                        MessageBox.Show(PblFunction.ReadTextFromLanguage("30050"));
                        return;
                    }

                    MySqlCommand cmdCheck = new MySqlCommand();
                    cmdCheck.Connection = MysqlClass.Connection;
                    cmdCheck.CommandType = System.Data.CommandType.Text;
                    // Duplicates are checked only among categories with the same parent, so the
                    // same name may appear under different parents.
                    cmdCheck.CommandText = "select category_id from goods_category where parent_category_id=@parent_category_id and category_name=@category_name";
                    cmdCheck.Parameters.AddWithValue("@parent_category_id", mstrParentID);
                    cmdCheck.Parameters.AddWithValue("@category_name", strCategoryName);
                    if (cmdCheck.ExecuteScalar() != null)
                    {
                        MessageBox.Show(PblFunction.ReadTextFromLanguage("30054"));
                        return;
                    }

                    // A parent at level 3 gives a child at level 4, which is allowed, while a
                    // parent at level 4 gives 5, which is refused. A non-numeric level makes
                    // int.Parse throw, and the catch block shows that error.
                    int intCurLevel = int.Parse(mstrParentLevel) + 1;
                    if (intCurLevel > 4)
                    {
                        MessageBox.Show(PblFunction.ReadTextFromLanguage("30047"));
                        return;
                    }
                    // The connection is closed after the duplicate check and before the insert
                    // command uses MysqlClass.Connection.
                    MysqlClass.CloseCnn();
                    MySqlCommand cmdInsert = new MySqlCommand();
                    cmdInsert.Connection = MysqlClass.Connection;
                    cmdInsert.CommandType = System.Data.CommandType.Text;
                    cmdInsert.CommandText = "insert into goods_category(category_name,owner_id,level,parent_category_id) values(@category_name,@owner_id,@level,@parent_category_id)";
                    cmdInsert.Parameters.AddWithValue("@category_name", strCategoryName);
                    cmdInsert.Parameters.AddWithValue("@owner_id", Var.gstrOwnerID);
                    cmdInsert.Parameters.AddWithValue("@level", intCurLevel);
                    cmdInsert.Parameters.AddWithValue("@parent_category_id", mstrParentID);
                    // After a successful insert the name box is cleared but the window stays open,
                    // so several siblings can be added in a row.
                    if (cmdInsert.ExecuteNonQuery() > 0)
                    {
                        txtSubCategoryName.Text = "";
                        MessageBox.Show(PblFunction.ReadTextFromLanguage("30014"));

                        Var.NeedRefreshCategory_Goods = true;
                        Var.NeedRefreshCategory_GoodsCategory = true;
                    }
                }
                else if (mintOPType == Mode.OPType.MODIFY)
                {
                    strCategoryName = txtCurCategoryName.Text.Trim().ToString();
                    if (strCategoryName.Length <= 0)
                    {
                        MessageBox.Show(PblFunction.ReadTextFromLanguage("30050"));
                        return;
                    }

                    // If the trimmed name equals the stored old name, there is nothing to update,
                    // so the user is warned and nothing is written.
                    if (mstrOldCategoryName.CompareTo(strCategoryName) == 0)
                    {
                        MessageBox.Show(PblFunction.ReadTextFromLanguage("30055"));
                        return;
                    }

                    MySqlCommand cmdCheck = new MySqlCommand();
                    cmdCheck.Connection = MysqlClass.Connection;
                    cmdCheck.CommandType = System.Data.CommandType.Text;
                    // The current row is excluded, so only a different sibling with the same name
                    // counts as a clash.
                    cmdCheck.CommandText = "select category_id from goods_category where parent_category_id=@parent_category_id and category_name=@category_name and category_id<>@category_id";
                    cmdCheck.Parameters.AddWithValue("@parent_category_id", mstrParentID);
                    cmdCheck.Parameters.AddWithValue("@category_name", strCategoryName);
                    cmdCheck.Parameters.AddWithValue("@category_id", mstrCurID);
                    if (cmdCheck.ExecuteScalar() != null)
                    {
                        MessageBox.Show(PblFunction.ReadTextFromLanguage("30054"));
                        return;
                    }

                    MysqlClass.CloseCnn();
                    MySqlCommand cmd = new MySqlCommand();
                    cmd.Connection = MysqlClass.Connection;
                    cmd.CommandType = System.Data.CommandType.Text;

                    cmd.CommandText = "update goods_category set category_name=@category_name where category_id=@category_id";
                    cmd.Parameters.Add("@category_name", MySqlDbType.VarChar);
                    cmd.Parameters.Add("@category_id", MySqlDbType.Int64);

                    cmd.Parameters[0].Value = strCategoryName;
                    // mstrCurID must be numeric, because int.Parse throws otherwise and the catch
                    // block reports it.
                    cmd.Parameters[1].Value = int.Parse(mstrCurID);

                    if (cmd.ExecuteNonQuery() > 0)
                    {
                        MessageBox.Show(PblFunction.ReadTextFromLanguage("30014"));

                        // 刷新物品类别管理
                        Var.NeedRefreshCategory_Goods = true;
                        Var.NeedRefreshCategory_GoodsCategory = true;

                        // Unlike add mode, a successful rename closes the dialog.
                        Close();
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // This also runs after each early return above, so the shared connection is closed
                // even when validation fails.
                MysqlClass.CloseCnn();
            }
            
            
        }
    }
}
