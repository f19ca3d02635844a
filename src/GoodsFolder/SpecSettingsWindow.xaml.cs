/*
 * Manages spec types and their spec values in two lists: lsvName holds the types and lsvValue the
 * values of the selected type. Both lists bind to static observable collections that every load
 * clears and refills from the database. Each row also gets a 1-based SN and edit/delete flags
 * worked out from the current user's rights. Selecting a type stores its id and name and loads its
 * values. The add and edit actions clear a static refresh flag, open SpecTypeEditWindow or
 * SpecEditWindow modally, and reload only if the dialog set that flag. Deleting a type or value
 * first checks that nothing uses it and asks for confirmation.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using seltalor.MyClass;


namespace seltalor.GoodsFolder
{
    /// <summary>
    /// SpecSettingsWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SpecSettingsWindow : Window
    {  
        #region "自定义类"

        /// <summary>
        /// Row model for the type list. Only the id and name raise PropertyChanged; SN and the
        /// right flags are plain properties, filled in before the item is added to the collection.
        /// </summary>
        public class SepcTypeClass : INotifyPropertyChanged
        {
            private string mstrSpecTypeID;
            private string mstrSpecTypeName;
            
            public event PropertyChangedEventHandler PropertyChanged; //相应的事件

            public int has_right_edit { get; set; }
            public int has_right_delete { get; set; }
            /// <summary>
            /// Holds the row's position counted from 1 in load order. The image handlers subtract
            /// one from the clicked image's Tag to index the collection, which lines up with SN as
            /// SN = index + 1.
            /// </summary>
            public int SN { get; set; }

            public string SpecTypeID
            {
                get { return mstrSpecTypeID; }
                set
                {
                    mstrSpecTypeID = value;
                    if (PropertyChanged != null)
                    {
                        PropertyChanged(this, new PropertyChangedEventArgs("SpecTypeID"));
                    }
                }
            }
            public string SpecTypeName
            {
                get { return mstrSpecTypeName; }
                set
                {
                    mstrSpecTypeName = value;
                    if (PropertyChanged != null)
                    {
                        PropertyChanged(this, new PropertyChangedEventArgs("SpecTypeName"));
                    }
                }
            }
           
        }

        /// <summary>
        /// Row model for the value list. It is built the same way as the type row and also carries
        /// the spec id and its parent type id.
        /// </summary>
        public class SepcClass : INotifyPropertyChanged
        {
            private string mstrSpecTypeID;
            private string mstrSpecName;
            private string mstrSpecID;

            public event PropertyChangedEventHandler PropertyChanged; //相应的事件

            public int SN { get; set; }
            public int has_right_edit { get; set; }
            public int has_right_delete { get; set; }
            public string SpecTypeID
            {
                get { return mstrSpecTypeID; }
                set
                {
                    mstrSpecTypeID = value;
                    if (PropertyChanged != null)
                    {
                        PropertyChanged(this, new PropertyChangedEventArgs("SpecTypeID"));
                    }
                }
            }
            public string SpecID
            {
                get { return mstrSpecID; }
                set
                {
                    mstrSpecID = value;
                    if (PropertyChanged != null)
                    {
                        PropertyChanged(this, new PropertyChangedEventArgs("SpecID"));
                    }
                }
            }
            public string SpecName
            {
                get { return mstrSpecName; }
                set
                {
                    mstrSpecName = value;
                    if (PropertyChanged != null)
                    {
                        PropertyChanged(this, new PropertyChangedEventArgs("SpecName"));
                    }
                }
            }
        }

        #endregion

        #region "定义变量"

        /// <summary>
        /// Id and name of the type selected in lsvName; they remain null until a type is selected.
        /// They are passed as the parent to the value dialogs and used to reload the value list.
        /// </summary>
        private string mstrSpecTypeID;
        private string mstrSpecTypeName;
        /// <summary>
        /// Id and name of the value selected in lsvValue; lsvValue_SelectionChanged resets them to
        /// null whenever nothing is selected.
        /// </summary>
        private string mstrSpecID;
        private string mstrSpecName;

        /// <summary>
        /// Being static, these collections are shared by every instance of the window and outlive
        /// it; each load clears them before refilling.
        /// </summary>
        private static ObservableCollection<SepcTypeClass> mCollectionSpecType = new ObservableCollection<SepcTypeClass>();
        private static ObservableCollection<SepcClass> mCollectionSpec = new ObservableCollection<SepcClass>();

        /// <summary>
        /// Static refresh flags that the edit dialogs can set; SpecEditWindow sets
        /// mblnNeedRefreshSpec after a save. Callers reset a flag to false before ShowDialog and
        /// reload only if it is true afterwards.
        /// </summary>
        public static bool mblnNeedRefreshSpecType = false;
        public static bool mblnNeedRefreshSpec = false;
        #endregion

        #region "初始化"
        /// <summary>
        /// Loading the types ends by selecting the first row, which is how the value list gets
        /// filled when the window opens.
        /// </summary>
        public SpecSettingsWindow()
        {
            try
            {
                this.InitializeComponent();
                LoadSpecTypeFromDB();
                Permission();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// The add buttons show for admins or users with SpecAdd. Hidden keeps their layout space,
        /// unlike Collapsed.
        /// </summary>
        private void Permission()
        {
            try
            {
                if (Var.gUser.IsAdmin == 1 || Var.gUser.SpecAdd == 1)
                {
                    btnAddSpecType.Visibility = Visibility.Visible;
                    btnAddSpec.Visibility = Visibility.Visible;
                }
                else
                {
                    btnAddSpecType.Visibility = Visibility.Hidden;
                    btnAddSpec.Visibility = Visibility.Hidden;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        #endregion

        #region "读取规格类型数据库"
        private void LoadSpecTypeFromDB()
        {
            int intSN = 0;
            try
            {
                MysqlClass.CloseCnn();

                mCollectionSpecType.Clear();

                DataTable dt = new DataTable();
                // Only types of the current owner are read, sorted by name, so SN follows
                // alphabetical order.
                dt = MysqlClass.GetDataTable("select * from goods_spec_type where owner_id=" + Var.gstrOwnerID + " order by spec_type_name asc ");
                if (dt.Rows.Count > 0)
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        SepcTypeClass obj = new SepcTypeClass();
                        obj.SpecTypeID = dr["spec_type_id"].ToString();
                        obj.SpecTypeName = dr["spec_type_name"].ToString();

                        //权限
                        intSN = intSN + 1;
                        obj.SN = intSN;
                        //修改权限
                        if (Var.gUser.IsAdmin == 1 || Var.gUser.SpecEdit == 1)
                        {
                            obj.has_right_edit = 1;
                        }
                        else
                        {
                            obj.has_right_edit = 0;
                        }
                        //删除权限
                        if (Var.gUser.IsAdmin == 1 || Var.gUser.SpecDelete == 1)
                        {
                            obj.has_right_delete = 1;
                        }
                        else
                        {
                            obj.has_right_delete = 0;
                        }

                        mCollectionSpecType.Add(obj);
                    }

                }
                // With no rows the total shows 0 and the list is bound to an empty collection.
                txtTotal.Text = mCollectionSpecType.Count.ToString();

                // The list is set to null and then back to the same collection, which makes the
                // ListView rebind.
                lsvName.ItemsSource = null;
                lsvName.ItemsSource = mCollectionSpecType;
                if (mblnNeedRefreshSpecType)
                {
                    mblnNeedRefreshSpecType = false;
                }
                // After every reload, including one that follows an edit or delete, the first type
                // is selected and its values are loaded in place of whatever was shown.
                lsvName.SelectedIndex = 0;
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

        #region "读取规格数据库"
        private void LoadSpecFromDB(string strSpecTypeID)
        {
            int intSN = 0;
            try
            {
                MysqlClass.CloseCnn();

                mCollectionSpec.Clear();

                DataTable dt = new DataTable();
                // Values are read for one type only, with no owner filter, sorted by name.
                dt = MysqlClass.GetDataTable("select * from goods_spec where spec_type_id=" + strSpecTypeID + " order by spec_name asc ");
                if (dt.Rows.Count > 0)
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        SepcClass obj = new SepcClass();
                        obj.SpecTypeID = strSpecTypeID;
                        obj.SpecID = dr["spec_id"].ToString();
                        obj.SpecName = dr["spec_name"].ToString();

                        //权限
                        intSN = intSN + 1;
                        obj.SN = intSN;
                        //修改权限
                        if (Var.gUser.IsAdmin == 1 || Var.gUser.SpecEdit == 1)
                        {
                            obj.has_right_edit = 1;
                        }
                        else
                        {
                            obj.has_right_edit = 0;
                        }
                        //删除权限
                        if (Var.gUser.IsAdmin == 1 || Var.gUser.SpecDelete == 1)
                        {
                            obj.has_right_delete = 1;
                        }
                        else
                        {
                            obj.has_right_delete = 0;
                        }

                        mCollectionSpec.Add(obj);
                    }

                }
                // The row count used here equals the collection count, since every row becomes one
                // item.
                txtTotalSpec.Text = dt.Rows.Count.ToString();

                lsvValue.ItemsSource = null;
                lsvValue.ItemsSource = mCollectionSpec;
                if (mblnNeedRefreshSpec)
                {
                    mblnNeedRefreshSpec = false;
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

        #region "修改规格类型操作"

        /// <summary>
        /// This handler passes the PackIcon's Tag straight through as the type id with no name. The
        /// Image handlers below, by contrast, treat their Tag as a 1-based row number.
        /// </summary>
        private void iconEdit_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {

                mblnNeedRefreshSpecType = false;

                string strID = (sender as MaterialDesignThemes.Wpf.PackIcon).Tag.ToString();
                SpecTypeEditWindow win = new SpecTypeEditWindow();
                win.Owner=Window.GetWindow(this); 
                win.PassParameters(2, strID, null);                
                win.ShowDialog();

                if (mblnNeedRefreshSpecType)
                {
                    LoadSpecTypeFromDB();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        #endregion
    
        #region "添加规格类型操作"
        private void btnAddSpecType_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                mblnNeedRefreshSpecType = false;

                SpecTypeEditWindow win = new SpecTypeEditWindow();
                win.Owner = Window.GetWindow(this); 
                win.PassParameters(1,null,null);
                win.ShowDialog();

                if (mblnNeedRefreshSpecType)
                {
                    LoadSpecTypeFromDB();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        #endregion

        #region "选择规格类型"

        private void lsvName_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                lsvNameSelected(sender, e);
                
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// A null selection, such as while the collection is being cleared, leaves the stored type
        /// and the shown values unchanged.
        /// </summary>
        private void lsvNameSelected(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if ((sender as ListView).SelectedItem == null)
                {
                    return;
                }
                SepcTypeClass obj = (sender as ListView).SelectedItem as SepcTypeClass;
                if (obj != null)
                {
                    mstrSpecTypeID = obj.SpecTypeID;
                    mstrSpecTypeName = obj.SpecTypeName;
                    LoadSpecFromDB(mstrSpecTypeID);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        #endregion

        #region "修改规格类型"
        /// <summary>
        /// Opens the type dialog in modify mode (2) and reloads the type list only if the dialog
        /// reports a change.
        /// </summary>
        private void ShowEditSpecType(String strSpecType, string strSpecName)
        {
            try
            {
                mblnNeedRefreshSpecType = false;

                SpecTypeEditWindow win = new SpecTypeEditWindow();
                win.Owner = Window.GetWindow(this);
                win.PassParameters(2, strSpecType, strSpecName);
                win.ShowDialog();

                if (mblnNeedRefreshSpecType)
                {
                    LoadSpecTypeFromDB();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Tag "3" gives index 2, the third type. An empty Tag is ignored, and a non-numeric or
        /// out-of-range Tag throws and is caught by the handler, which shows the message.
        /// </summary>
        private void imgEditSpecType_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                string strIdx = (sender as Image).Tag.ToString();
                if (strIdx.Length <= 0)
                {
                    return;
                }
                int intIdx = int.Parse(strIdx) - 1;
                string strSpecType = mCollectionSpecType[intIdx].SpecTypeID;
                string strTypeName = mCollectionSpecType[intIdx].SpecTypeName;

                ShowEditSpecType(strSpecType, strTypeName);
            }
            catch (Exception ex)
            {
                 MessageBox.Show(ex.Message);
            }
        }

        #endregion

        #region "修改规格"
        /// <summary>
        /// The value dialog gets the currently selected type id and name, and a reload refreshes
        /// only that type's values.
        /// </summary>
        private void ShowEditSpec(String strSpecID, string strSpecName)
        {
            try
            {
                mblnNeedRefreshSpec = false;

                SpecEditWindow win = new SpecEditWindow();
                win.Owner = Window.GetWindow(this); 
                win.PassParameters(2, mstrSpecTypeID, mstrSpecTypeName, strSpecID, strSpecName);
                win.ShowDialog();

                if (mblnNeedRefreshSpec)
                {
                    LoadSpecFromDB(mstrSpecTypeID);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void imgEditSpec_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                string strIdx = (sender as Image).Tag.ToString();
                if (strIdx.Length <= 0)
                {
                    return;
                }
                int intIdx = int.Parse(strIdx) - 1;
                string strSpecID = mCollectionSpec[intIdx].SpecID;
                string strSpecName = mCollectionSpec[intIdx].SpecName;
                // A row with an empty id or name is refused with a localized message before any
                // dialog opens.
                if (strSpecID.Length <= 0 || strSpecName.Length <= 0)
                {
                    MessageBox.Show(PblFunction.ReadTextFromLanguage("30038"));
                    return;
                }

                ShowEditSpec(strSpecID, strSpecName);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        //添加规格
        private void btnAddSpec_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                mblnNeedRefreshSpec = false;

                SpecEditWindow win = new SpecEditWindow();
                win.Owner = Window.GetWindow(this); 
                win.PassParameters(1, mstrSpecTypeID, mstrSpecTypeName,null,null);
                win.ShowDialog();

                if (mblnNeedRefreshSpec)
                {
                    LoadSpecFromDB(mstrSpecTypeID);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Applies the same rule as has_right_edit: admin or SpecEdit. If reading the user throws,
        /// the message is shown and false is returned.
        /// </summary>
        private bool HasRightModifySpec()
        {
            bool blnReturn = false;
            try
            {
                if (Var.gUser.IsAdmin == 1 || Var.gUser.SpecEdit == 1)
                {
                    blnReturn = true;
                }
                else
                {
                    blnReturn = false;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnReturn;
        }
        #endregion

        #region "双击事件"

        /// <summary>
        /// Double-clicking the type list edits the selected type, but only after one has been
        /// selected and the user has the edit right.
        /// </summary>
        private void lsvName_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (mstrSpecTypeID == null)
                {
                    return;
                }
                if (!(HasRightModifySpec()))
                {
                    return;
                }
                ShowEditSpecType(mstrSpecTypeID, mstrSpecTypeName);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// This relies on mstrSpecID, which lsvValue_SelectionChanged keeps in step with the
        /// selection, so a double-click with no value selected does nothing.
        /// </summary>
        private void lsvValue_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (mstrSpecID == null)
                {
                    return;
                }
                if (!(HasRightModifySpec()))
                {
                    return;
                }

                ShowEditSpec(mstrSpecID, mstrSpecName);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        #endregion

        #region "value改变"
        /// <summary>
        /// An item that is not a SepcClass is treated like no selection, so the stored id and name
        /// never point at a stale row.
        /// </summary>
        private void lsvValue_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if ((sender as ListView).SelectedItem == null)
                {
                    mstrSpecID = null;
                    mstrSpecName = null;
                    return;
                }
                SepcClass obj = (sender as ListView).SelectedItem as SepcClass;
                if (obj != null)
                {
                    mstrSpecID = obj.SpecID;
                    mstrSpecName = obj.SpecName;
                }
                else
                {
                    mstrSpecID = null;
                    mstrSpecName = null;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        #endregion

        #region "删除规格类型"
        /// <summary>
        /// Finds the type from the image's Tag row number, refuses empty rows and types still in
        /// use, then asks for confirmation before deleting.
        /// </summary>
        private void imgDeleteSpecType_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                string strIdx = (sender as Image).Tag.ToString();
                if (strIdx.Length <= 0)
                {
                    return;
                }
                int intIdx = int.Parse(strIdx) - 1;
                string strSpecType = mCollectionSpecType[intIdx].SpecTypeID;
                string strTypeName = mCollectionSpecType[intIdx].SpecTypeName;
                if (strSpecType.Length <= 0 || strTypeName.Length <= 0)
                {
                    MessageBox.Show(PblFunction.ReadTextFromLanguage("30038"));
                    return;
                }
                // DeleteClass decides whether the type is still referenced; if it is, a message is
                // shown and nothing is deleted.
                if (DeleteClass.SpecTypeIsUsed(strSpecType))
                {
                    MessageBox.Show(PblFunction.ReadTextFromLanguage("30051"));
                    return;
                }

                if (MessageBox.Show(PblFunction.ReadTextFromLanguage("30020") + "(" + PblFunction.SngQuote(strTypeName) + ")", "", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    if (DeleteClass.DeleteSpecType(strSpecType))
                    {
                        // After the reload the first type is selected again.
                        // Var.NeedRefreshSpecType_GoodsEdit is then raised so the goods edit
                        // screen rereads its types.
                        LoadSpecTypeFromDB();
                        MessageBox.Show(PblFunction.ReadTextFromLanguage("30018"));

                        Var.NeedRefreshSpecType_GoodsEdit = true;
                    }
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        #endregion

        #region "删除规格"
        private void imgDeleteSpec_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                string strIdx = (sender as Image).Tag.ToString();
                if (strIdx.Length <= 0)
                {
                    return;
                }
                int intIdx = int.Parse(strIdx) - 1;
                string strSpecID = mCollectionSpec[intIdx].SpecID;
                string strSpecName = mCollectionSpec[intIdx].SpecName;
                if (strSpecID.Length <= 0 || strSpecName.Length <= 0)
                {
                    MessageBox.Show(PblFunction.ReadTextFromLanguage("30038"));
                    return;
                }
                // A value counts as in use if any goods row refers to it in any of spec_id_1,
                // spec_id_2 or spec_id_3.
                if (MysqlClass.ExistedData("select * from goods where spec_id_1=" + strSpecID + " or spec_id_2=" + strSpecID + " or spec_id_3=" + strSpecID))
                {
                    MessageBox.Show(PblFunction.ReadTextFromLanguage("30051"));
                    return;
                }

                if (MessageBox.Show(PblFunction.ReadTextFromLanguage("30020") + "(" + PblFunction.SngQuote(strSpecName) + ")", "", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {

                    // The value list is reloaded for the current type and the message shown only
                    // if a row was actually deleted.
                    if (MysqlClass.ExecuteSQL("delete from goods_spec where spec_id=" + strSpecID) > 0)
                    {
                        LoadSpecFromDB(mstrSpecTypeID);
                        MessageBox.Show(PblFunction.ReadTextFromLanguage("30018"));
                    }

                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        #endregion
    }
}
