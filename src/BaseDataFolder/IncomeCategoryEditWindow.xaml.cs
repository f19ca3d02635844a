/*
 * Adds or renames one income category for the current owner in the income_category table. The
 * caller must call PassParameters before showing the window; it stores the mode, sets the title
 * and, in modify mode, loads the existing name. btnSave_Click validates the trimmed name, rejects
 * duplicates through NameExists and writes the row. It then calls the static
 * IncomeCategoryWindow.Feedback so the list window reloads after this dialog closes.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using MySql.Data.MySqlClient;

namespace seltalor.BaseDataFolder
{
    /// <summary>
    /// IncomeCategoryEditWindow.xaml 的交互逻辑
    /// </summary>
    public partial class IncomeCategoryEditWindow : Window
    {
        /// <summary>
        /// Stays -1 until PassParameters runs. With any value other than the ADD or MODIFY
        /// constants, saving matches neither branch and writes nothing.
        /// </summary>
        private int mintOPType = -1; //1. 新增；2. 修改
        /// <summary>
        /// mstrCurID is the row being modified. mstrCurName is the name as loaded and lets an
        /// unchanged name skip the duplicate check.
        /// </summary>
        private string mstrCurID;
        private string mstrCurName;

        public IncomeCategoryEditWindow()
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
        /// Only modify mode stores and loads the ID; in add mode strCurID is ignored.
        /// </summary>
        public void PassParameters(int intOPType, string strCurID = null)
        {
            mintOPType = intOPType;
            if (mintOPType == Mode.OPType.ADD)
            {
                this.Title = MyClass.PblFunction.ReadTextFromLanguage("30002");//新建收入分类
            }
            else if (mintOPType == Mode.OPType.MODIFY)
            {
                this.Title = MyClass.PblFunction.ReadTextFromLanguage("30003");//修改收入分类
                this.mstrCurID = strCurID;
                LoadDataFromdB(strCurID);
            }
        }
        /// <summary>
        /// Fills both the text box and mstrCurName from the first row matching the ID. If no row
        /// matches, the box stays empty and mstrCurName stays null. The finally block closes the
        /// reader before closing the shared connection.
        /// </summary>
        private void LoadDataFromdB(string strID)
        {
            MySqlDataReader msdr = null;
            try
            {
                MyClass.MysqlClass.CloseCnn();
                MySqlCommand cmd = new MySqlCommand("select * from income_category where category_id=@category_id", MyClass.MysqlClass.Connection);
                cmd.Parameters.AddWithValue("@category_id", strID);
                msdr = cmd.ExecuteReader();
                if (msdr.Read())
                {
                    txtName.Text = msdr["category_name"].ToString();
                    mstrCurName = msdr["category_name"].ToString();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (msdr != null && !msdr.IsClosed)
                {
                    msdr.Close();
                }
                MyClass.MysqlClass.CloseCnn();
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
                MyClass.MysqlClass.CloseCnn();
                string strName = null;

                // After a successful insert, add mode clears the box and keeps the window open, so
                // several categories can be entered in one session. Feedback is sent only when at
                // least one row was inserted.
                if (this.mintOPType == Mode.OPType.ADD)
                {
                    strName = txtName.Text.Trim().ToString();
                    // The name is trimmed first, so input of only spaces counts as empty and is
                    // rejected.
                    if (strName.Length <= 0)
                    {
                        MessageBox.Show(MyClass.PblFunction.ReadTextFromLanguage("30012"));//请输入收入分类名称
                        return;
                    }

                    if (NameExists(strName))
                    {
                        MessageBox.Show(MyClass.PblFunction.ReadTextFromLanguage("30013"));//该收入分类已存在
                        return;
                    }

                    MySqlCommand cmdInsert = new MySqlCommand("insert into income_category(owner_id,category_name) values(@owner_id,@category_name)", MyClass.MysqlClass.Connection);
                    cmdInsert.Parameters.AddWithValue("@owner_id", MyClass.Var.gstrOwnerID);
                    cmdInsert.Parameters.AddWithValue("@category_name", strName);
                    if (cmdInsert.ExecuteNonQuery() > 0)
                    {
                        IncomeCategoryWindow.Feedback(true);
                        MessageBox.Show(MyClass.PblFunction.ReadTextFromLanguage("30014"));//保存成功
                        txtName.Text = "";
                    }
                }
                else if (this.mintOPType == Mode.OPType.MODIFY)
                {
                    strName = txtName.Text.Trim().ToString();
                    if (strName.Length <= 0)
                    {
                        MessageBox.Show(MyClass.PblFunction.ReadTextFromLanguage("30012"));//请输入收入分类名称
                        return;
                    }
                    // The duplicate check runs only when the name differs from the loaded one, so
                    // re-saving "Sales" unchanged does not clash with its own row. The C# Equals
                    // is case-sensitive, so changing it to "sales" still runs the check. If the
                    // load found no row, mstrCurName is null, Equals returns false and the check
                    // always runs.
                    if (!strName.Equals(this.mstrCurName) && NameExists(strName))
                    {
                        MessageBox.Show(MyClass.PblFunction.ReadTextFromLanguage("30013"));//该收入分类已存在
                        return;
                    }

                    MySqlCommand cmdUpdate = new MySqlCommand("update income_category set category_name=@category_name where category_id=@category_id", MyClass.MysqlClass.Connection);
                    cmdUpdate.Parameters.AddWithValue("@category_name", strName);
                    cmdUpdate.Parameters.AddWithValue("@category_id", this.mstrCurID);
                    // In modify mode the window closes only after an update that reports at least
                    // one affected row; otherwise it stays open with no message.
                    if (cmdUpdate.ExecuteNonQuery() > 0)
                    {
                        IncomeCategoryWindow.Feedback(true);
                        MessageBox.Show(MyClass.PblFunction.ReadTextFromLanguage("30014"));//保存成功
                        this.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                MyClass.MysqlClass.CloseCnn();
            }
        }

        /// <summary>
        /// Returns true when a category of the current owner already has this name. ExecuteScalar
        /// yields null when the query returns no row, which gives false.
        /// </summary>
        private bool NameExists(string strName)
        {
            MySqlCommand cmd = new MySqlCommand("select 1 from income_category where owner_id=@owner_id and category_name=@category_name limit 0,1", MyClass.MysqlClass.Connection);
            cmd.Parameters.AddWithValue("@owner_id", MyClass.Var.gstrOwnerID);
            cmd.Parameters.AddWithValue("@category_name", strName);
            return cmd.ExecuteScalar() != null;
        }

    }
}
