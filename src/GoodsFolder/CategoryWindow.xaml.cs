/*
 * Shows the goods category tree loaded from the database and lets the user pick a category or,
 * through a context menu, add, rename or delete one. Selecting a node stores its name, its
 * "id_level_issys" key and its parent's key in static fields. The OK and menu handlers split that
 * key on '-' into id, level and system flag, check it against the category rules, then either
 * return the choice, open CategoryEditWindow or delete rows. After an edit dialog closes, the tree
 * reloads if the shared NeedRefreshCategory_GoodsCategory flag is set. Callers set the window's
 * mode with ReceiveData.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Data;
using MySql.Data.MySqlClient;

namespace seltalor.GoodsFolder
{
    public partial class CategoryWindow : Window
    {

        /// <summary>
        /// Passed with trvCategory to the shared loader on every reload; the tree items' headers
        /// are DataRowView rows read by column name in the handlers.
        /// </summary>
        DataSet mDataSet = new DataSet();
        /// <summary>
        /// Being static, these selection fields outlive the window, so a new instance keeps the
        /// previous values until a node is selected.
        /// </summary>
        private static string mstrSelectedCategoryName;
        /// <summary>
        /// Key split by SeparateStr at index 0, 1 and 2 on '-': for example "12-2-0" gives id 12,
        /// level 2 and system flag 0.
        /// </summary>
        private static string mstrSelectedIDLevelIssys;
        /// <summary>
        /// Set to null when the selected node has no parent item.
        /// </summary>
        private static string mstrParentIDLevelIssys;
        /// <summary>
        /// Mode from ReceiveData: 0 is browse only, 1 returns the pick to GoodsEdit, and any other
        /// value returns it through the MyClass.Var category fields.
        /// </summary>
        private static int mintFromPage;

        public CategoryWindow()
        {
            try
            {
                // InitializeComponent must run first, because loading and Permission use the named
                // controls it creates.
                InitializeComponent();
                LoadGoodsCategoryFromDB();
                Permission();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }


        //权限
        private void Permission()
        {
            // Counts hidden menu items; the hint panel is hidden only when all three are hidden.
            int permissionVisibleNum = 0;

            try
            {
                // An admin gets every item whatever the single rights flags say; the same test
                // repeats for edit and delete.
                if ((MyClass.Var.gUser.IsAdmin == 1) || (MyClass.Var.gUser.GoodsCategoryAdd == 1))
                {
                    mnuitemAddCategory.Visibility = Visibility.Visible;
                }
                else
                {
                    mnuitemAddCategory.Visibility = Visibility.Collapsed;
                    permissionVisibleNum++;
                }

                if ((MyClass.Var.gUser.IsAdmin == 1) || (MyClass.Var.gUser.GoodsCategoryEdit == 1))
                {
                    mnuitemEditCategory.Visibility = Visibility.Visible;
                }
                else
                {
                    mnuitemEditCategory.Visibility = Visibility.Collapsed;
                    permissionVisibleNum++;
                }


                if ((MyClass.Var.gUser.IsAdmin == 1) || (MyClass.Var.gUser.GoodsCategoryDelete == 1))
                {
                    mnuitemDeleteCategory.Visibility = Visibility.Visible;
                }
                else
                {
                    mnuitemDeleteCategory.Visibility = Visibility.Collapsed;
                    permissionVisibleNum++;
                }

                if (permissionVisibleNum == 3)
                {
                    spHint.Visibility = Visibility.Collapsed;
                }
                else
                {
                    spHint.Visibility = Visibility.Visible;
                }


            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }



        /// <summary>
        /// Called after construction, because the constructor does not set the mode and the static
        /// field may still hold an older value.
        /// </summary>
        public void ReceiveData(int intFromPage)
        {
            try
            {
                mintFromPage = intFromPage;

                // In browse mode OK and Cancel are hidden, so the window only manages categories.
                if (mintFromPage == 0)
                {
                    this.Title = MyClass.PblFunction.ReadTextFromLanguage("10355");
                    btnOK.Visibility = Visibility.Collapsed;
                    btnCancel.Visibility = Visibility.Collapsed;
                }
                else
                {
                    this.Title = MyClass.PblFunction.ReadTextFromLanguage("10106");
                    btnOK.Visibility = Visibility.Visible;
                    btnCancel.Visibility = Visibility.Visible;
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }


        private void LoadGoodsCategoryFromDB()
        {
            try
            {
                // Clearing the shared flag after each reload means that a check made after a
                // dialog closes sees only changes from that dialog.
                MyClass.GoodsClass.LoadGoodsCategoryFromDB(trvCategory, mDataSet, true);

                if (MyClass.Var.NeedRefreshCategory_GoodsCategory == true)
                {
                    MyClass.Var.NeedRefreshCategory_GoodsCategory = false;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }


        private void trvCategory_Selected(object sender, RoutedEventArgs e)
        {
            // The Selected event bubbles up from the TreeViewItem, so OriginalSource is the node
            // that was selected, not the tree.
            TreeViewItem item = e.OriginalSource as TreeViewItem;
            DataRowView drv = item.Header as DataRowView;
            mstrSelectedCategoryName = drv["category_name"].ToString();
            mstrSelectedIDLevelIssys = drv["id_level_issys"].ToString();
            txtSelectedCategory.Text = mstrSelectedCategoryName;

            // The parent key is kept for rename, which passes the parent's id and level to the
            // editor.
            TreeViewItem abc = MyClass.PblFunction.GetParentTreeViewItem(item);

            if (abc != null)
            {
                DataRowView drv1 = abc.Header as DataRowView;
                mstrParentIDLevelIssys = drv1["id_level_issys"].ToString();
            }
            else
            {
                mstrParentIDLevelIssys = null;
            }
        }


        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }


        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // With nothing selected, OK does nothing and the window stays open.
            if (mstrSelectedIDLevelIssys == null)
            {
                return;
            }
            
            string strSelectedCategoryID = MyClass.PblFunction.SeparateStr(mstrSelectedIDLevelIssys,0, '-');
            string strSelectedCategoryLevel = MyClass.PblFunction.SeparateStr(mstrSelectedIDLevelIssys, 1, '-');


            // Mode 1 hands the id, name and level to GoodsEdit; other non-zero modes leave them in
            // the shared variables for the caller to read after the window closes.
            if (mintFromPage == 1)
            {
                GoodsEdit.FeedbackGoodsCategory(strSelectedCategoryID, mstrSelectedCategoryName, int.Parse(strSelectedCategoryLevel));
            }
            else
            {
                MyClass.Var.CategoryID = strSelectedCategoryID;
                MyClass.Var.CategoryName = mstrSelectedCategoryName;
                MyClass.Var.CategoryLevel = int.Parse(strSelectedCategoryLevel);
            }
            this.Close();
        }


        //增加分类
        private void mnuitemAddCategory_Click(object sender, RoutedEventArgs e)
        {
            if (mstrSelectedIDLevelIssys == null)
            {
                return;
            }

            string strSelectedCategoryID = MyClass.PblFunction.SeparateStr(mstrSelectedIDLevelIssys, 0, '-');
            string strSelectedCategoryLevel = MyClass.PblFunction.SeparateStr(mstrSelectedIDLevelIssys, 1, '-');
            string strSelectedCategoryImmutable = MyClass.PblFunction.SeparateStr(mstrSelectedIDLevelIssys, 2, '-');

            // A level-1 system category cannot take children, and neither can any node at level 4
            // or deeper.
            if ((int.Parse(strSelectedCategoryImmutable) == 1) && (int.Parse(strSelectedCategoryLevel) == 1))
            {
                MessageBox.Show(MyClass.PblFunction.ReadTextFromLanguage("30059"));
                return;
            }


            if (int.Parse(strSelectedCategoryLevel) >= 4)
            {
                MessageBox.Show(MyClass.PblFunction.ReadTextFromLanguage("30047"));
                return;
            }

            CategoryEditWindow editWindow = new CategoryEditWindow();
            // Mode 1 of the editor receives the selected node as the parent of the new category.
            editWindow.PassParameters(1, strSelectedCategoryID, mstrSelectedCategoryName, strSelectedCategoryLevel, null,null);
            editWindow.Owner = this;
            // ShowDialog blocks until the editor closes, so the flag test below sees the result of
            // that dialog.
            editWindow.ShowDialog();

            if (MyClass.Var.NeedRefreshCategory_GoodsCategory == true)
            {
                this.LoadGoodsCategoryFromDB();
            }
        }


        //编辑分类名称
        private void mnuitemEditCategory_Click(object sender, RoutedEventArgs e)
        {
            if (mstrSelectedIDLevelIssys == null)
            {
                return;
            }
            string strSelectedCategoryID = MyClass.PblFunction.SeparateStr(mstrSelectedIDLevelIssys, 0, '-');
            string strSelectedCategoryLevel = MyClass.PblFunction.SeparateStr(mstrSelectedIDLevelIssys, 1, '-');
            string strSelectedCategoryImmutable = MyClass.PblFunction.SeparateStr(mstrSelectedIDLevelIssys, 2, '-');

            // Field 1 is the level and field 2 the system flag. Level 0, [All], cannot be renamed.
            if (int.Parse(strSelectedCategoryLevel) == 0)
            {
                MessageBox.Show(MyClass.PblFunction.ReadTextFromLanguage("30036"));
                return;
            }

            // System categories cannot be renamed.
            if (int.Parse(strSelectedCategoryImmutable) == 1)
            {
                MessageBox.Show(MyClass.PblFunction.ReadTextFromLanguage("30045"));
                return;
            }


            // Rename sends the editor mode 2 with the parent's id and level, plus the selected id
            // and current name.
            string strParentCategoryID = MyClass.PblFunction.SeparateStr(mstrParentIDLevelIssys, 0, '-');
            string strParentCategoryLevel = MyClass.PblFunction.SeparateStr(mstrParentIDLevelIssys, 1, '-');


            CategoryEditWindow editWindow = new CategoryEditWindow();
            editWindow.PassParameters(2, strParentCategoryID, null, strParentCategoryLevel, strSelectedCategoryID, mstrSelectedCategoryName);
            editWindow.Owner = this;
            editWindow.ShowDialog();

            if (MyClass.Var.NeedRefreshCategory_GoodsCategory == true)
            {
                this.LoadGoodsCategoryFromDB();
                // Goods lists are flagged too, so that they pick up the new category name.
                MyClass.Var.NeedRefreshCategory_Goods = true;
            }
        }




        /// <summary>
        /// Walks up the visual tree until it finds an element whose exact type is T; subclasses do
        /// not match, and the result is null if none is found.
        /// </summary>
        private static DependencyObject VisualUpwardSearch<T>(DependencyObject source)
        {
            while (source != null && source.GetType() != typeof(T))

                source = VisualTreeHelper.GetParent(source);

            return source;
        }

        //删除分类
        private void mnuitemDeleteCategory_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (mstrSelectedIDLevelIssys == null)
                {
                    return;
                }

                string strSelectedCategoryID = MyClass.PblFunction.SeparateStr(mstrSelectedIDLevelIssys, 0, '-');
                string strSelectedCategoryLevel = MyClass.PblFunction.SeparateStr(mstrSelectedIDLevelIssys, 1, '-');
                string strSelectedCategoryImmutable = MyClass.PblFunction.SeparateStr(mstrSelectedIDLevelIssys, 2, '-');
                // Same key split as add and rename; level 0 and system categories are refused
                // before anything touches the database.
                int intSelectedCategoryLevel = int.Parse(strSelectedCategoryLevel);

                if (intSelectedCategoryLevel == 0)
                {
                    MessageBox.Show(MyClass.PblFunction.ReadTextFromLanguage("30037"));
                    return;
                }

                if (int.Parse(strSelectedCategoryImmutable) == 1)
                {
                    MessageBox.Show(MyClass.PblFunction.ReadTextFromLanguage("30046"));
                    return;
                }

                // The returned string follows "in" directly in both SQL statements below, so the
                // goods check and the delete cover the same set of category ids.
                string strAllCategoryID = MyClass.GoodsClass.GetAllCategoryID(strSelectedCategoryID, intSelectedCategoryLevel);

                // Deletion stops if any goods row uses one of these categories; "limit 0,1" ends
                // the lookup at the first match.
                if (MyClass.MysqlClass.ExistedData("select * from goods where category_id in " + strAllCategoryID + " limit 0,1") == true)
                {
                    MessageBox.Show(MyClass.PblFunction.ReadTextFromLanguage("30056"));
                    return;
                }

                // Nothing is deleted unless the user answers OK in the confirmation box.
                if (MessageBox.Show(MyClass.PblFunction.ReadTextFromLanguage("30020"),
                                    MyClass.PblFunction.ReadTextFromLanguage("30021"),
                                    MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    // The goods refresh, tree reload and success message happen only when at least
                    // one row was deleted.
                    if (MyClass.MysqlClass.ExecuteSQL("delete from  goods_category where category_id in " + strAllCategoryID) > 0)
                    {
                        MyClass.Var.NeedRefreshCategory_Goods = true;
                        this.LoadGoodsCategoryFromDB();
                        MessageBox.Show(MyClass.PblFunction.ReadTextFromLanguage("30018"));
                    }
                }
            }



            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void trvCategory_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // In picking modes a double-click acts like OK by raising the button's Click event; in
            // browse mode it does nothing.
            if (mintFromPage != 0)
            {
                // Dispatcher.Invoke runs the delegate synchronously on the UI thread, so the OK
                // handler finishes, and may close the window, before this handler returns.
                trvCategory.Dispatcher.Invoke(
                              new Action(
                                  delegate
                                  {
                                      btnOK.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                                  }
                              ), new object[0]);
            }
        }

        private void mnuitemEditCategoryLevel_Click(object sender, RoutedEventArgs e)
        {

        }
        

        private void trvCategory_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Finds the TreeViewItem under the pointer, since OriginalSource is usually an inner
            // element such as the text of the header.
            TreeViewItem treeviewitem = VisualUpwardSearch<TreeViewItem>(e.OriginalSource as DependencyObject) as TreeViewItem;


            if (treeviewitem != null)
            {
                // A TreeViewItem becomes selected when it gets focus, so the context menu commands
                // act on the right-clicked node.
                treeviewitem.Focus();
                e.Handled = true;
                DataRowView drv = treeviewitem.Header as DataRowView;
                String strName = drv["category_name"].ToString();
                String strTag = drv["category_id"].ToString();
                string.Concat(strName, ",Tag:" , strTag);
            }
        }



       


    }

    
}
