/*
 * Adds a new specification type for the current owner, or renames an existing one, in the
 * goods_spec_type table. The caller must call PassParameters after construction to pick the mode,
 * because the save button does nothing while the mode is still -1. After a successful save, two
 * refresh flags are raised so other windows reload their spec type lists. Add mode then clears the
 * box for another entry, while modify mode closes the window.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using MySql.Data.MySqlClient;
using seltalor.MyClass;

namespace seltalor.GoodsFolder
{
    /// <summary>
    /// Interaction logic for SpecTypeEditWindow.xaml
    /// </summary>
    public partial class SpecTypeEditWindow : Window
    {
        /// <summary>
        /// Stays -1 until PassParameters runs, and is compared against Mode.OPType.ADD and
        /// Mode.OPType.MODIFY.
        /// </summary>
        private int mintOPType = -1; // 1 = register; 2=modify;
        private string mstrCurID;
        private string mstrOldName;

        public SpecTypeEditWindow()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
        }

        /// <summary>
        /// strID and strName are stored only in modify mode. The old name is later used to detect
        /// an unchanged name, and the ID is used both to exclude this row from the duplicate check
        /// and to target the update.
        /// </summary>
        public void PassParameters(int intOPType, string strID = null, string strName = null)
        {
            mintOPType = intOPType;

            if (mintOPType == Mode.OPType.ADD)
            {
                this.Title = PblFunction.ReadTextFromLanguage("30006");
            }
            else if (mintOPType == Mode.OPType.MODIFY)
            {
                mstrCurID = strID;
                mstrOldName = strName;
                this.Title = PblFunction.ReadTextFromLanguage("30007");
                txtName.Text = strName;
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Wraps the escaped value in single quotes so user text can be placed inside the SQL
        /// string literals built below.
        /// </summary>
        private static string QuoteText(string value)
        {
            return "'" + MySqlHelper.EscapeString(value) + "'";
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string str = null;
                // Closes any open connection before the checks run, and the finally block closes
                // it again whether the save succeeds, returns early or throws.
                MyClass.MysqlClass.CloseCnn();

                if (mintOPType == Mode.OPType.ADD)
                {
                    str = txtName.Text.Trim().ToString();
                    if (str.Length <= 0)
                    {
                        MessageBox.Show(PblFunction.ReadTextFromLanguage("30086"));
                        return;
                    }

                    // Duplicate names are rejected only within the same owner_id, so the same name
                    // may exist under another owner.
                    if (MyClass.MysqlClass.ExistedData("select * from goods_spec_type where spec_type_name=" + QuoteText(str) + " and owner_id = " + Var.gstrOwnerID))
                    {
                        MessageBox.Show(PblFunction.ReadTextFromLanguage("30087"));
                        return;
                    }

                    // Only when at least one row is affected are the refresh flags set and the box
                    // cleared, letting the user enter the next name without reopening the window.
                    if ((MyClass.MysqlClass.ExecuteSQL("insert into goods_spec_type(spec_type_name,owner_id) values(" + QuoteText(str) + "," + Var.gstrOwnerID + ")") > 0))
                    {
                        SpecSettingsWindow.mblnNeedRefreshSpecType = true;
                        Var.NeedRefreshSpecType_GoodsEdit = true;
                        MessageBox.Show(PblFunction.ReadTextFromLanguage("30014"));
                        txtName.Text = "";
                    }
                }
                else if (mintOPType == Mode.OPType.MODIFY)
                {
                    str = txtName.Text.Trim().ToString();
                    if (str.Length <= 0)
                    {
                        MessageBox.Show(PblFunction.ReadTextFromLanguage("30086"));
                        return;
                    }

                    // Saving the same text as before is refused with a message instead of running
                    // an update.
                    if (mstrOldName.CompareTo(str) == 0)
                    {
                        MessageBox.Show(PblFunction.ReadTextFromLanguage("30055"));
                        return;

                    }
                    // The spec_type_id<> condition keeps the row being renamed from matching
                    // itself. For example, renaming ID 5 only checks the owner's other rows.
                    if (MyClass.MysqlClass.ExistedData("select * from goods_spec_type where spec_type_name =" + QuoteText(str) + " and owner_id=" + Var.gstrOwnerID + " and spec_type_id<>" + mstrCurID))
                    {
                        MessageBox.Show(PblFunction.ReadTextFromLanguage("30087"));
                        return;
                    }
                    if (MyClass.MysqlClass.ExecuteSQL("update goods_spec_type set spec_type_name=" + QuoteText(str) + " where spec_type_id=" + mstrCurID) > 0)
                    {
                        MessageBox.Show(PblFunction.ReadTextFromLanguage("30014"));

                        //通知商品编辑里的规格名称需要刷新
                        Var.NeedRefreshSpecType_GoodsEdit = true;
                        SpecSettingsWindow.mblnNeedRefreshSpecType = true;

                        this.Close();
                    }
                }

            }
            catch (Exception err)
            {
                // Any error, including a database failure, is shown as its raw message.
                MessageBox.Show(err.Message);
            }
            finally
            {
                MyClass.MysqlClass.CloseCnn();
            }
        }

    }
}
