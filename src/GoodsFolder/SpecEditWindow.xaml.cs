/*
 * Adds a new spec value under a spec type, or renames an existing one, in the goods_spec table.
 * The caller must call PassParameters before showing the dialog. That call fixes the mode, the
 * parent type and, for a rename, the spec id and old name, and it sets the title and prefills the
 * text box. Save trims and checks the name, rejects a name already used within the same type, then
 * runs the insert or update. On success it sets the static refresh flags that the opening windows
 * read after the dialog closes. In add mode the dialog stays open for further entries; a
 * successful rename closes it.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using seltalor.MyClass;
using MySql.Data.MySqlClient;

namespace seltalor.GoodsFolder
{
    /// <summary>
    /// SpecEditWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SpecEditWindow : Window
    {
        #region "变量"
        //操作类型
        //1新增
        //2修改
        private int mintOPType = -1;

        //当前ID
        private string mstrCurTypeID;
        /// <summary>
        /// Set only in modify mode, where it is both the update target and the row excluded from
        /// the duplicate-name check.
        /// </summary>
        private string mstrCurSpecID;

        //旧规格名称
        private string mstrOldstrSpecName;
        #endregion

        public SpecEditWindow()
        {
            try
            {
                this.InitializeComponent();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Must run before ShowDialog. strTypeName is used only in the title, and strSpecID and
        /// strSpecName are read only in modify mode; SpecSettingsWindow passes 1 to add and 2 to
        /// modify.
        /// </summary>
        public void PassParameters(int intOPType, string strTypeID, string strTypeName, string strSpecID = null,string strSpecName=null)
        {
            this.mintOPType = intOPType;
            this.mstrCurTypeID = strTypeID;

            //新增
            if (this.mintOPType == Mode.OPType.ADD)
            {
                this.Title = PblFunction.ReadTextFromLanguage("10064") + " " + strTypeName;
            }//修改
            else if (this.mintOPType == Mode.OPType.MODIFY)
            {
                this.mstrCurSpecID = strSpecID;
                mstrOldstrSpecName = strSpecName;
                this.Title = PblFunction.ReadTextFromLanguage("10041") + " " + strTypeName;

                this.txtName.Text = strSpecName;
               
            }

        }

        #region "取消"
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        #endregion

        #region "保存"
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                string strName = null;

                // The shared connection is closed before the queries and again in finally, so each
                // save starts and ends with it closed.
                MysqlClass.CloseCnn();

                if (mintOPType == Mode.OPType.ADD)
                {
                    strName = this.txtName.Text.Trim().ToString();
                    if (strName.Length <= 0)
                    {
                        MessageBox.Show(PblFunction.ReadTextFromLanguage("30012"));
                        return;
                    }
                    // The duplicate check is scoped to spec_type_id, so the same name may still
                    // exist under a different type.
                    if (MysqlClass.ExistedData("select * from goods_spec where spec_type_id=" + mstrCurTypeID + " and spec_name=" + PblFunction.SngQuote(strName)))
                    {
                        MessageBox.Show(PblFunction.ReadTextFromLanguage("30013"));
                        return;
                    }
                    // The new row is stored with the current owner id, and the refresh flags are
                    // set only if at least one row was inserted.
                    if (MysqlClass.ExecuteSQL("insert into goods_spec(spec_type_id,spec_name,owner_id) values(" + mstrCurTypeID + "," + PblFunction.SngQuote(strName) + "," + Var.gstrOwnerID + ")") > 0)
                    {
                        // SpecSettingsWindow reads this static flag after ShowDialog returns and
                        // reloads its value list.
                        SpecSettingsWindow.mblnNeedRefreshSpec = true;
                        Var.NeedRefreshSpec_GoodsEdit = true;

                        MessageBox.Show(PblFunction.ReadTextFromLanguage("30014"));
                        // The dialog stays open in add mode with the box cleared, so several
                        // values can be entered in one session.
                        txtName.Text = "";
                       
                    }
                }
                else if (mintOPType == Mode.OPType.MODIFY)
                {
                    strName = this.txtName.Text.Trim().ToString();
                    if (strName.Length <= 0)
                    {
                        MessageBox.Show(PblFunction.ReadTextFromLanguage("30012"));
                        return;
                    }
                    // A result of zero means the trimmed entry equals the old name; for example,
                    // with old name "Red", an entry of " Red " trims to "Red" and is refused.
                    if (mstrOldstrSpecName.CompareTo(strName) == 0)
                    {
                        MessageBox.Show(PblFunction.ReadTextFromLanguage("30055"));
                        return;
                    }
                    
                    // The spec_id!= clause keeps the row being renamed from counting as its own
                    // duplicate.
                    if (MysqlClass.ExistedData("select * from goods_spec where spec_type_id=" + mstrCurTypeID + " and spec_name=" + PblFunction.SngQuote(strName) + " and spec_id!=" + mstrCurSpecID))
                    {
                        MessageBox.Show(PblFunction.ReadTextFromLanguage("30013"));
                        return;
                    }
                    // The flags are set and the dialog closes only if the update touched a row;
                    // with zero rows the dialog stays open and shows nothing.
                    if (MysqlClass.ExecuteSQL("update goods_spec set spec_name=" + PblFunction.SngQuote(strName) + " where spec_id=" + mstrCurSpecID) > 0)
                    {
                        SpecSettingsWindow.mblnNeedRefreshSpec = true;
                        Var.NeedRefreshSpec_GoodsEdit = true;


                        MessageBox.Show(PblFunction.ReadTextFromLanguage("30014"));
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
                MysqlClass.CloseCnn();
            }
        }
        #endregion

    }
}
