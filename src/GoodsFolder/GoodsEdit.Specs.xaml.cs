/*
 * Drives the spec and unit part of the goods editor. It switches panels and grid columns between
 * the single-spec and multi-spec layouts, builds spec-type and spec checkboxes from
 * goods_spec_type and goods_spec, and keeps mlstSpecType and mlstSpec in step with those boxes by
 * ID. A spec-type box claims or reuses one of three slots, each paired with grid column 1 to 3,
 * and that slot loads the type's spec boxes. In modify mode, RemoveSpecForEdit, the existence
 * checks and GetNewGoodsCodeForEdit work over mlstSpecSource, the rows of spec combinations, and
 * BackupInitialDataMultiSpec keeps a deep copy of those rows.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Data;
using System.Collections.ObjectModel;
using MySql.Data.MySqlClient;
using System.Management;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.IO;
using System.Runtime.Serialization;

namespace seltalor.GoodsFolder
{
    /// <summary>
    /// GoodsEdit.xaml 的交互逻辑
    /// </summary>
    public partial class GoodsEdit : UserControl
    {
        /// <summary>
        /// Sets which single-spec or multi-spec controls are shown. It reads the spec radio button,
        /// the two-units checkbox, the system's double-unit switch and the five UDF price-level
        /// switches. It runs again from the load and two-units handlers so the layout follows each
        /// change, and errors are shown in a message box rather than thrown.
        /// </summary>
        private void SetVisibleForSpecAndUnit()
        {
            try
            {
                // Returns early while either named panel is still null, as happens if a handler
                // calls this before those elements have been created.
                if (spBarcode == null)
                    return;

                if (spMultiSpec == null)
                    return;

                // IsChecked is a nullable bool, so only an explicit true selects the single-spec
                // layout; false or null falls through to the multi-spec layout.
                if (rdobtnSingleSpec.IsChecked == true)
                {
                    spPic.Visibility = Visibility.Visible;
                    spBarcode.Visibility = Visibility.Visible;
                    txtSingleSpec.Visibility = Visibility.Visible;
                    txtRemark.Visibility = Visibility.Visible;
                    spInitialDataSingleSpec.Visibility = Visibility.Visible;

                    spMultiSpec.Visibility = Visibility.Collapsed;
                    // Each UDF price level shows or hides its small-unit and big-unit price panels
                    // together, so the two rows stay paired per level.
                    if (MyClass.Var.gSysParas.EnabledUDFPriceLevel1)
                    {
                        spUDFPrice1.Visibility = Visibility.Visible;
                        spUDFPrice1BigUnit.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        spUDFPrice1.Visibility = Visibility.Collapsed;
                        spUDFPrice1BigUnit.Visibility = Visibility.Collapsed;
                    }

                    if (MyClass.Var.gSysParas.EnabledUDFPriceLevel2)
                    {
                        spUDFPrice2.Visibility = Visibility.Visible;
                        spUDFPrice2BigUnit.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        spUDFPrice2.Visibility = Visibility.Collapsed;
                        spUDFPrice2BigUnit.Visibility = Visibility.Collapsed;
                    }

                    if (MyClass.Var.gSysParas.EnabledUDFPriceLevel3)
                    {
                        spUDFPrice3.Visibility = Visibility.Visible;
                        spUDFPrice3BigUnit.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        spUDFPrice3.Visibility = Visibility.Collapsed;
                        spUDFPrice3BigUnit.Visibility = Visibility.Collapsed;
                    }

                    if (MyClass.Var.gSysParas.EnabledUDFPriceLevel4)
                    {
                        spUDFPrice4.Visibility = Visibility.Visible;
                        spUDFPrice4BigUnit.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        spUDFPrice4.Visibility = Visibility.Collapsed;
                        spUDFPrice4BigUnit.Visibility = Visibility.Collapsed;
                    }

                    if (MyClass.Var.gSysParas.EnabledUDFPriceLevel5)
                    {
                        spUDFPrice5.Visibility = Visibility.Visible;
                        spUDFPrice5BigUnit.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        spUDFPrice5.Visibility = Visibility.Collapsed;
                        spUDFPrice5BigUnit.Visibility = Visibility.Collapsed;
                    }

                    // Two units count only when the box is checked and the system parameter also
                    // allows double units; if either is off, the single-unit layout is used.
                    if (chkEnabledTwoUnits.IsChecked == true && MyClass.Var.gSysParas.EnabledDoubleUnits)
                    {
                        txtOne.Visibility = Visibility.Visible;
                        cboBigUnit.Visibility = Visibility.Visible;
                        txtConversionRate.Visibility = Visibility.Visible;
                        txtEqualSign.Visibility = Visibility.Visible;
                        txtSmallUnit.Visibility = Visibility.Visible;

                        txtPriceTitleForSmallUnit.Text = MyClass.PblFunction.ReadTextFromLanguage("21115");

                        spPriceForSmallUnit.Visibility = Visibility.Visible;
                        spPriceForBigUnit.Visibility = Visibility.Visible;

                        // The calculate buttons appear only for a user with goods edit rights or
                        // an admin, and never in view mode. If that test fails, this branch leaves
                        // the buttons' visibility as it was.
                        if ((MyClass.Var.gUser.GoodsEdit == 1 || MyClass.Var.gUser.IsAdmin == 1) && mintOPType != Mode.OPType.VIEW)
                        {
                            btnCaculateSmallUnitPrice.Visibility = Visibility.Visible;
                            btnCaculateBigUnitPrice.Visibility = Visibility.Visible;
                        }
                    }
                    else
                    {
                        // Hidden, unlike Collapsed, keeps the layout space of these unit controls,
                        // so the surrounding row does not shift when two units are switched off.
                        txtOne.Visibility = Visibility.Hidden;
                        cboBigUnit.Visibility = Visibility.Hidden;
                        txtConversionRate.Visibility = Visibility.Hidden;
                        txtEqualSign.Visibility = Visibility.Hidden;
                        txtSmallUnit.Visibility = Visibility.Hidden;

                        spPriceForSmallUnit.Visibility = Visibility.Visible;
                        spPriceForBigUnit.Visibility = Visibility.Collapsed;

                        txtPriceTitleForSmallUnit.Text = MyClass.PblFunction.ReadTextFromLanguage("21115");

                        btnCaculateSmallUnitPrice.Visibility = Visibility.Collapsed;
                        btnCaculateBigUnitPrice.Visibility = Visibility.Collapsed;
                    }

                }
                else
                {
                    // In multi-spec mode the barcode, remark, initial-data and picture panels of
                    // the single-spec layout are collapsed, and the spec panel takes their place.
                    spBarcode.Visibility = Visibility.Collapsed;
                    txtSingleSpec.Visibility = Visibility.Collapsed;
                    txtRemark.Visibility = Visibility.Collapsed;
                    spInitialDataSingleSpec.Visibility = Visibility.Collapsed;

                    spMultiSpec.Visibility = Visibility.Visible;
                    spPic.Visibility = Visibility.Collapsed;

                    if (chkEnabledTwoUnits.IsChecked == true && MyClass.Var.gSysParas.EnabledDoubleUnits)
                    {
                        cboBigUnit.Visibility = Visibility.Visible;
                        txtConversionRate.Visibility = Visibility.Visible;
                        txtEqualSign.Visibility = Visibility.Visible;
                        txtSmallUnit.Visibility = Visibility.Visible;
                        txtPriceTitleForSmallUnit.Text = MyClass.PblFunction.ReadTextFromLanguage("21115");

                        // Both price panels are collapsed here too; per-row prices are handled
                        // through the grid columns set below.
                        spPriceForSmallUnit.Visibility = Visibility.Collapsed;
                        spPriceForBigUnit.Visibility = Visibility.Collapsed;

                        // The big-unit price columns for UDF levels 3 to 5 depend only on the
                        // two-units switch, while columns 17 to 21 below follow UDF price levels 1
                        // to 5 one to one.
                        grdSpecs.Columns[PRICE_TAG_UDF_PRICE3_B].Visibility = System.Windows.Visibility.Visible;
                        grdSpecs.Columns[PRICE_TAG_UDF_PRICE4_B].Visibility = System.Windows.Visibility.Visible;
                        grdSpecs.Columns[PRICE_TAG_UDF_PRICE5_B].Visibility = System.Windows.Visibility.Visible;

                        if (MyClass.Var.gSysParas.EnabledUDFPriceLevel1)
                        {
                            grdSpecs.Columns[17].Visibility = System.Windows.Visibility.Visible;
                        }
                        else
                        {
                            grdSpecs.Columns[17].Visibility = System.Windows.Visibility.Collapsed;
                        }
                        if (MyClass.Var.gSysParas.EnabledUDFPriceLevel2)
                        {
                            grdSpecs.Columns[18].Visibility = System.Windows.Visibility.Visible;
                        }
                        else
                        {
                            grdSpecs.Columns[18].Visibility = System.Windows.Visibility.Collapsed;
                        }
                        if (MyClass.Var.gSysParas.EnabledUDFPriceLevel3)
                        {
                            grdSpecs.Columns[19].Visibility = System.Windows.Visibility.Visible;
                        }
                        else
                        {
                            grdSpecs.Columns[19].Visibility = System.Windows.Visibility.Collapsed;
                        }
                        if (MyClass.Var.gSysParas.EnabledUDFPriceLevel4)
                        {
                            grdSpecs.Columns[20].Visibility = System.Windows.Visibility.Visible;
                        }
                        else
                        {
                            grdSpecs.Columns[20].Visibility = System.Windows.Visibility.Collapsed;
                        }
                        if (MyClass.Var.gSysParas.EnabledUDFPriceLevel5)
                        {
                            grdSpecs.Columns[21].Visibility = System.Windows.Visibility.Visible;
                        }
                        else
                        {
                            grdSpecs.Columns[21].Visibility = System.Windows.Visibility.Collapsed;
                        }

                        btnCaculateBigUnitPrice_MultiSpecs.Visibility = Visibility.Visible;
                        btnCaculateSmallUnitPrice_MultiSpecs.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        cboBigUnit.Visibility = Visibility.Hidden;
                        txtConversionRate.Visibility = Visibility.Hidden;
                        txtEqualSign.Visibility = Visibility.Hidden;
                        txtSmallUnit.Visibility = Visibility.Hidden;

                        spPriceForSmallUnit.Visibility = Visibility.Collapsed;
                        spPriceForBigUnit.Visibility = Visibility.Collapsed;

                        grdSpecs.Columns[PRICE_TAG_UDF_PRICE3_B].Visibility = System.Windows.Visibility.Collapsed;
                        grdSpecs.Columns[PRICE_TAG_UDF_PRICE4_B].Visibility = System.Windows.Visibility.Collapsed;
                        grdSpecs.Columns[PRICE_TAG_UDF_PRICE5_B].Visibility = System.Windows.Visibility.Collapsed;

                        // With one unit, every column from 17 to 21 is collapsed, whatever the
                        // price-level switches say.
                        grdSpecs.Columns[17].Visibility = System.Windows.Visibility.Collapsed;
                        grdSpecs.Columns[18].Visibility = System.Windows.Visibility.Collapsed;
                        grdSpecs.Columns[19].Visibility = System.Windows.Visibility.Collapsed;
                        grdSpecs.Columns[20].Visibility = System.Windows.Visibility.Collapsed;
                        grdSpecs.Columns[21].Visibility = System.Windows.Visibility.Collapsed;

                        btnCaculateBigUnitPrice_MultiSpecs.Visibility = Visibility.Collapsed;
                        btnCaculateSmallUnitPrice_MultiSpecs.Visibility = Visibility.Collapsed;
                    }
                }
            }
            catch (Exception error)
            {
                MessageBox.Show(error.Message);
            }
        }

        /// <summary>
        /// Expects the event source to be a TreeViewItem whose Header is a DataRowView with
        /// category_name and category_id columns. Any other source makes the as-cast yield null,
        /// and the member access then throws.
        /// </summary>
        private void trvCategory_Selected(object sender, RoutedEventArgs e)
        {
            var item = (e.OriginalSource as TreeViewItem).Header as DataRowView;

            string strCategoryName = item["category_name"].ToString();
            string strCategoryID = item["category_id"].ToString();
        }

        /// <summary>
        /// Both handlers only rerun the layout, so checking and unchecking reach the same code.
        /// </summary>
        private void chkEnabled2Units_Checked(object sender, RoutedEventArgs e)
        {
            SetVisibleForSpecAndUnit();
        }

        private void chkEnabled2Units_Unchecked(object sender, RoutedEventArgs e)
        {
            SetVisibleForSpecAndUnit();
        }

        /// <summary>
        /// Scans the list in order and returns IsChecked of the first entry whose SpecTypeID equals
        /// strID by string.Compare. An empty list or no match gives false. For example, with
        /// entries (1, checked) and (2, unchecked), strID "2" gives false, and "5" also gives
        /// false.
        /// </summary>
        private bool IsCheckedSpecType(ObservableCollection<SpecTypeClass> lstSpecType, string strID)
        {
            bool blnRetVal = false;

            for (int i = 0; i < lstSpecType.Count; i++)
            {
                if (string.Compare(lstSpecType[i].SpecTypeID, strID) == 0)
                {
                    blnRetVal = lstSpecType[i].IsChecked;
                    break;
                }
            }

            return blnRetVal;
        }

        /// <summary>
        /// Snapshots mlstSpecType into mlstSpecTypeTmp as new objects holding the ID, name and
        /// checked state, so later changes to the original entries do not reach the snapshot.
        /// ColumnNo is not copied.
        /// </summary>
        private void CopyAllSpecType()
        {
            mlstSpecTypeTmp.Clear();

            for (int i = 0; i < mlstSpecType.Count; i++)
            {
                SpecTypeClass objData = new SpecTypeClass();
                objData.SpecTypeID = mlstSpecType[i].SpecTypeID;
                objData.SpecTypeName = mlstSpecType[i].SpecTypeName;
                objData.IsChecked = mlstSpecType[i].IsChecked;

                mlstSpecTypeTmp.Add(objData);
            }
        }

        /// <summary>
        /// This rebuilds the spec type checkboxes for the current owner. With blnNeedKeepOldCheck
        /// set, each type's checked state is carried over by ID; ColumnNo is set again by
        /// chkSpecType_Checked from the slot that still holds the type.
        /// </summary>
        private void LoadSpecTypeFromDB(bool blnNeedKeepOldCheck = false)
        {
            try
            {
                DataTable dt = new DataTable();
                // The owner ID goes through MySqlHelper.EscapeString before it is placed inside
                // the quoted SQL literal. Rows come back ordered by spec_type_id, which sets the
                // order of the checkboxes.
                dt = MyClass.MysqlClass.GetDataTable("select * from goods_spec_type where owner_id='" + MySqlHelper.EscapeString(MyClass.Var.gstrOwnerID) + "' order by spec_type_id");

                spSpecType.Children.Clear();

                // The snapshot has to be taken before mlstSpecType is cleared below; otherwise it
                // would be empty and every restored box would come out unchecked.
                if (blnNeedKeepOldCheck)
                {
                    CopyAllSpecType();
                }

                mlstSpecType.Clear();

                if (dt.Rows.Count > 0)
                {
                    foreach (DataRow r in dt.Rows)
                    {
                        CheckBox objCheckBox = new CheckBox();

                        // Handlers are attached before IsChecked is set, so restoring a checked
                        // state below raises chkSpecType_Checked for that box.
                        objCheckBox.Checked += new RoutedEventHandler(chkSpecType_Checked);
                        objCheckBox.Unchecked += new RoutedEventHandler(chkSpecType_Unchecked);

                        // The tag holds the bare spec type ID. chkSpecType_Unchecked parses it
                        // with int.Parse, so these IDs have to be integer strings.
                        objCheckBox.Tag = r["spec_type_id"].ToString();
                        objCheckBox.Content = r["spec_type_name"].ToString();
                        objCheckBox.FontSize = 15;
                        objCheckBox.Margin = new Thickness(10, 0, 0, 0);

                        SpecTypeClass objData = new SpecTypeClass();
                        objData.SpecTypeID = r["spec_type_id"].ToString();
                        objData.SpecTypeName = r["spec_type_name"].ToString();

                        // The entry is added before IsChecked is set, so when a restored check
                        // raises chkSpecType_Checked, UpdateDataCheckSpecType can already find
                        // this entry by ID.
                        mlstSpecType.Add(objData);

                        if (blnNeedKeepOldCheck)
                        {
                            objCheckBox.IsChecked = IsCheckedSpecType(mlstSpecTypeTmp, r["spec_type_id"].ToString());
                        }
                        else
                        {
                            objCheckBox.IsChecked = false;
                        }

                        spSpecType.Children.Add(objCheckBox);

                        // The stored state is read back from the box after any Checked handler has
                        // run, so a box that the handler unchecked again is recorded as false.
                        objData.IsChecked = objCheckBox.IsChecked.Value;
                    }
                }

            }
            catch (Exception error)
            {

                MessageBox.Show(error.Message);
            }
        }

        /// <summary>
        /// Rebuilds one type's spec checkboxes in the given wrap panel from goods_spec. For each
        /// row it also adds a matching unchecked SpecClass to mlstSpec.
        /// </summary>
        private void LoadSpecFromDB(WrapPanel wpCheckBoxGroup, string strSpecTypeID, string strSpecTypeName)
        {
            try
            {
                DataTable dt = new DataTable();
                dt = MyClass.MysqlClass.GetDataTable("select * from goods_spec where spec_type_id='" + MySqlHelper.EscapeString(strSpecTypeID) + "'  order by spec_id");

                // The boxes are cleared, and entries already in mlstSpec for this type are
                // removed, so reloading the same type does not append duplicates.
                wpCheckBoxGroup.Children.Clear();

                // Walks backwards so that RemoveAt does not shift entries that are still to be
                // visited.
                for (int i = mlstSpec.Count - 1; i >= 0; i--)
                {
                    if (string.Compare(mlstSpec[i].SpecTypeID, strSpecTypeID) == 0)
                        mlstSpec.RemoveAt(i);
                }

                if (dt.Rows.Count > 0)
                {
                    foreach (DataRow r in dt.Rows)
                    {
                        string strType_id = r["spec_id"].ToString();

                        CheckBox objCheckBox = new CheckBox();

                        objCheckBox.Checked += new RoutedEventHandler(chkSpec_Checked);
                        objCheckBox.Unchecked += new RoutedEventHandler(chkSpec_Unchecked);

                        // The tag joins the type ID and the spec ID with '-', and the chkSpec
                        // handlers split on '-' and take the second part, so neither ID may
                        // contain '-'. For example, type 3 and spec 12 give "3-12".
                        objCheckBox.Tag = strSpecTypeID + "-" + r["spec_id"].ToString();
                        objCheckBox.Content = r["spec_name"].ToString();
                        objCheckBox.FontSize = 15;
                        objCheckBox.Margin = new Thickness(20, 0, 0, 0);

                        wpCheckBoxGroup.Children.Add(objCheckBox);

                        SpecClass objData = new SpecClass();
                        objData.SpecTypeID = strSpecTypeID;
                        objData.SpecTypeName = strSpecTypeName;
                        objData.SpecID = r["spec_id"].ToString();
                        objData.SpecName = r["spec_name"].ToString();
                        // Boxes start unchecked and so do their entries, so mlstSpec and the boxes
                        // agree until the user clicks.
                        objData.IsChecked = false;

                        mlstSpec.Add(objData);
                    }
                }
            }
            catch (Exception error)
            {
                MessageBox.Show(error.Message);
            }
        }

        /// <summary>
        /// Unlike LoadSpecFromDB, nothing is cleared here. Boxes and mlstSpec entries already
        /// present keep their checked state, and only specs of this type that are new in the table
        /// get an unchecked box appended.
        /// </summary>
        private void RefreshSpec(WrapPanel wpCheckBoxGroup, string strSpecTypeID, string strSpecTypeName)
        {
            try
            {
                DataTable dt = new DataTable();
                dt = MyClass.MysqlClass.GetDataTable("select * from goods_spec where spec_type_id='" + MySqlHelper.EscapeString(strSpecTypeID) + "'  order by spec_id");

                string strSpecID;

                if (dt.Rows.Count > 0)
                {
                    foreach (DataRow r in dt.Rows)
                    {
                        strSpecID = r["spec_id"].ToString();

                        // ExistSpec matches on spec ID alone over all of mlstSpec, whatever the
                        // type, so an ID already listed under any type is skipped.
                        if (!ExistSpec(strSpecID))
                        {
                            CheckBox objCheckBox = new CheckBox();

                            objCheckBox.Checked += new RoutedEventHandler(chkSpec_Checked);
                            objCheckBox.Unchecked += new RoutedEventHandler(chkSpec_Unchecked);

                            objCheckBox.Tag = strSpecTypeID + "-" + r["spec_id"].ToString();
                            objCheckBox.Content = r["spec_name"].ToString();
                            objCheckBox.FontSize = 15;
                            objCheckBox.Margin = new Thickness(20, 0, 0, 0);

                            wpCheckBoxGroup.Children.Add(objCheckBox);

                            SpecClass objData = new SpecClass();
                            objData.SpecTypeID = strSpecTypeID;
                            objData.SpecTypeName = strSpecTypeName;
                            objData.SpecID = r["spec_id"].ToString();
                            objData.SpecName = r["spec_name"].ToString();
                            objData.IsChecked = false;

                            mlstSpec.Add(objData);
                        }
                    }
                }
            }
            catch (Exception error)
            {
                MessageBox.Show(error.Message);
            }
        }

        /// <summary>
        /// Linear search of mlstSpec for an equal SpecID; an empty list gives false.
        /// </summary>
        private bool ExistSpec(string strSpecID)
        {
            bool blnRetVal = false;

            try
            {
                for (int i = 0; i < mlstSpec.Count; i++)
                {
                    if (string.Compare(mlstSpec[i].SpecID, strSpecID) == 0)
                    {
                        blnRetVal = true;
                        break;
                    }
                }
            }
            catch (Exception error)
            {
                MessageBox.Show(error.Message);
            }

            return blnRetVal;
        }

        /// <summary>
        /// Handles a spec type box being checked. It picks one of three slots, each paired with
        /// grid column 1 to 3, loads the type's specs into that slot when needed, and records the
        /// slot number as the type's ColumnNo.
        /// </summary>
        private void chkSpecType_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                int intColumnNo = 0;

                CheckBox curCheckBox = (sender as CheckBox);

                // When GetTotalCheckedSpecType reports three or more, the box is unchecked again
                // and nothing else changes. That uncheck also raises chkSpecType_Unchecked.
                if (GetTotalCheckedSpecType() >= 3)
                {
                    MessageBox.Show(MyClass.PblFunction.ReadTextFromLanguage("30061"));
                    curCheckBox.IsChecked = false;
                    return;
                }

                // The shared connection is closed before the loads below and again in finally,
                // whether they succeed or fail.
                MyClass.MysqlClass.CloseCnn();

                StackPanel objStackPanel = null;

                grdSpecs.Visibility = Visibility.Visible;

                // A slot whose tag holds this spec type is reused as is, whether it is still shown
                // (the types were reloaded) or was hidden by an uncheck. Its loaded spec boxes are
                // then kept rather than reloaded.
                if (spSepc1.Tag != null && String.Compare(spSepc1.Tag.ToString(), curCheckBox.Tag.ToString()) == 0)
                {
                    objStackPanel = spSepc1;

                    grdSpecs.Columns[1].Visibility = System.Windows.Visibility.Visible;
                    grdSpecs.Columns[1].Header = txtSepcTitle1.Text;
                    intColumnNo = 1;
                }
                else if (spSepc2.Tag != null && String.Compare(spSepc2.Tag.ToString(), curCheckBox.Tag.ToString()) == 0)
                {
                    objStackPanel = spSepc2;

                    grdSpecs.Columns[2].Visibility = System.Windows.Visibility.Visible;
                    grdSpecs.Columns[2].Header = txtSepcTitle2.Text;
                    intColumnNo = 2;
                }
                else if (spSepc3.Tag != null && String.Compare(spSepc3.Tag.ToString(), curCheckBox.Tag.ToString()) == 0)
                {
                    objStackPanel = spSepc3;
                    grdSpecs.Columns[3].Visibility = System.Windows.Visibility.Visible;
                    grdSpecs.Columns[3].Header = txtSepcTitle3.Text;
                    intColumnNo = 3;
                }

                if (objStackPanel != null)
                {
                    objStackPanel.Visibility = Visibility.Visible;
                }
                else
                {
                    // With no slot holding the type, the first slot that is not visible is taken,
                    // tried in the order 1, 2, 3. For example, with slot 1 showing one type and
                    // slot 2 hidden, the new type goes to slot 2.
                    if (spSepc1.Visibility != Visibility.Visible)
                    {
                        spSepc1.Visibility = Visibility.Visible;

                        // This compares object references. Tags that are equal as strings were
                        // already handled above, so this test holds whenever the box has a tag,
                        // and the slot takes over the new type's tag, title, spec boxes and grid
                        // column header.
                        if (spSepc1.Tag != curCheckBox.Tag)
                        {
                            spSepc1.Tag = curCheckBox.Tag;
                            txtSepcTitle1.Text = curCheckBox.Content.ToString();

                            // The add button's tag stores the type ID and the type name joined
                            // with '-', for example "3-Color".
                            btnAddSpec1.Tag = curCheckBox.Tag + "-" + curCheckBox.Content.ToString();

                            LoadSpecFromDB(wpCheckBoxGroup1, curCheckBox.Tag.ToString(), curCheckBox.Content.ToString());

                            grdSpecs.Columns[1].Visibility = System.Windows.Visibility.Visible;
                            grdSpecs.Columns[1].Header = txtSepcTitle1.Text;
                        }
                        intColumnNo = 1;
                    }
                    else if (spSepc2.Visibility != Visibility.Visible)
                    {
                        spSepc2.Visibility = Visibility.Visible;

                        if (spSepc2.Tag != curCheckBox.Tag)
                        {
                            spSepc2.Tag = curCheckBox.Tag;
                            txtSepcTitle2.Text = curCheckBox.Content.ToString();

                            btnAddSpec2.Tag = curCheckBox.Tag + "-" + curCheckBox.Content.ToString();

                            LoadSpecFromDB(wpCheckBoxGroup2, curCheckBox.Tag.ToString(), curCheckBox.Content.ToString());

                            grdSpecs.Columns[2].Visibility = System.Windows.Visibility.Visible;
                            grdSpecs.Columns[2].Header = txtSepcTitle2.Text;
                        }
                        intColumnNo = 2;
                    }
                    else if (spSepc3.Visibility != Visibility.Visible)
                    {
                        spSepc3.Visibility = Visibility.Visible;

                        if (spSepc3.Tag != curCheckBox.Tag)
                        {
                            spSepc3.Tag = curCheckBox.Tag;
                            txtSepcTitle3.Text = curCheckBox.Content.ToString();

                            btnAddSpec3.Tag = curCheckBox.Tag + "-" + curCheckBox.Content.ToString();

                            LoadSpecFromDB(wpCheckBoxGroup3, curCheckBox.Tag.ToString(), curCheckBox.Content.ToString());

                            grdSpecs.Columns[3].Visibility = System.Windows.Visibility.Visible;
                            grdSpecs.Columns[3].Header = txtSepcTitle3.Text;
                        }
                        intColumnNo = 3;
                    }
                    else
                    {
                        // All three slots are visible with other types, so the type is not
                        // recorded in mlstSpecType and its box stays checked.
                        return;
                    }
                }

                // Every path that reaches this call has set intColumnNo to the slot now showing
                // the type, so the recorded ColumnNo matches that slot whether it was reused or
                // newly claimed.
                UpdateDataCheckSpecType(curCheckBox.Tag.ToString(), true, intColumnNo);
            }
            catch (Exception error)
            {
                MessageBox.Show(error.Message);
            }
            finally
            {
                MyClass.MysqlClass.CloseCnn();
            }
        }

        /// <summary>
        /// Sets IsChecked on the first entry with this type ID; a missing ID changes nothing.
        /// ColumnNo is written only when checking, so an uncheck leaves the old column number in
        /// place.
        /// </summary>
        private void UpdateDataCheckSpecType(string strSpecTypeID, bool blnIsChecked = true, int intColumnNo = 0)
        {
            for (int i = 0; i < mlstSpecType.Count; i++)
            {
                if (string.Compare(mlstSpecType[i].SpecTypeID, strSpecTypeID) == 0)
                {
                    mlstSpecType[i].IsChecked = blnIsChecked;

                    if (!blnIsChecked)
                    {
                        break;
                    }

                    mlstSpecType[i].ColumnNo = intColumnNo;
                    break;
                }
            }
        }

        /// <summary>
        /// Sets IsChecked on the first mlstSpec entry with this spec ID, matching on spec ID only.
        /// </summary>
        private void UpdateDataCheckSpec(string strSpecID, bool blnIsChecked = true)
        {
            for (int i = 0; i < mlstSpec.Count; i++)
            {
                if (string.Compare(mlstSpec[i].SpecID, strSpecID) == 0)
                {
                    mlstSpec[i].IsChecked = blnIsChecked;
                    break;
                }
            }
        }

        /// <summary>
        /// Handles a spec type box being cleared. The visible slot holding the type is collapsed
        /// along with its grid column, but its tag, title and spec boxes are kept, so checking the
        /// type again reuses them through the tag match in chkSpecType_Checked.
        /// </summary>
        private void chkSpecType_Unchecked(object sender, RoutedEventArgs e)
        {
            CheckBox curCheckBox = (sender as CheckBox);
            // This runs outside any try block, so a non-integer tag makes int.Parse throw out of
            // the handler. IDs are compared as integers, so "07" and "7" match.
            int intSpecID = int.Parse(curCheckBox.Tag.ToString());

            // Visibility is tested first and && stops before int.Parse, so the tag of a hidden
            // slot, which may be null, is never parsed.
            if (spSepc1.Visibility == Visibility.Visible && int.Parse(spSepc1.Tag.ToString()) == intSpecID)
            {
                spSepc1.Visibility = Visibility.Collapsed;
                grdSpecs.Columns[1].Visibility = System.Windows.Visibility.Collapsed;
            }
            else if (spSepc2.Visibility == Visibility.Visible && int.Parse(spSepc2.Tag.ToString()) == intSpecID)
            {
                spSepc2.Visibility = Visibility.Collapsed;
                grdSpecs.Columns[2].Visibility = System.Windows.Visibility.Collapsed;
            }
            else if (spSepc3.Visibility == Visibility.Visible && int.Parse(spSepc3.Tag.ToString()) == intSpecID)
            {
                spSepc3.Visibility = Visibility.Collapsed;
                grdSpecs.Columns[3].Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                // When no visible slot shows the type, as when the three-type limit unchecks a box
                // that never got a slot, the list is left unchanged.
                return;
            }

            UpdateDataCheckSpecType(curCheckBox.Tag.ToString(), false);
        }

        /// <summary>
        /// A tag of "3-12" splits into "3" and "12", and spec ID "12" is marked checked in
        /// mlstSpec.
        /// </summary>
        private void chkSpec_Checked(object sender, RoutedEventArgs e)
        {
            CheckBox curCheckBox = (sender as CheckBox);
            string[] arrItem = curCheckBox.Tag.ToString().Split('-');

            string strSpecTypeID = arrItem[0].ToString();
            string strSpecID = arrItem[1].ToString();

            UpdateDataCheckSpec(strSpecID, true);
        }

        /// <summary>
        /// Uses the same split as chkSpec_Checked and marks the spec unchecked.
        /// </summary>
        private void chkSpec_Unchecked(object sender, RoutedEventArgs e)
        {
            CheckBox curCheckBox = (sender as CheckBox);

            string[] arrItem = curCheckBox.Tag.ToString().Split('-');

            string strSpecTypeID = arrItem[0].ToString();
            string strSpecID = arrItem[1].ToString();

            UpdateDataCheckSpec(strSpecID, false);
        }

        /// <summary>
        /// Applies the layout once the control has loaded and all its named elements exist.
        /// </summary>
        private void uc_Loaded(object sender, RoutedEventArgs e)
        {
            SetVisibleForSpecAndUnit();
        }

        /// <summary>
        /// In modify mode, drops every row of mlstSpecSource that uses a spec left unchecked in
        /// mlstSpec. Rows are gathered first and removed in a second pass, so the list is not
        /// changed while it is walked by index.
        /// </summary>
        private void RemoveSpecForEdit()
        {
            try
            {
                if (mintOPType == Mode.OPType.MODIFY)
                {
                    ObservableCollection<MyClass.SpecSourceClass> lstSpecSourceToDelete = new ObservableCollection<MyClass.SpecSourceClass>();

                    int i, j;
                    string strSpecIDForDataGrid1, strSpecIDForDataGrid2, strSpecIDForDataGrid3;

                    string strSpecIDForSelection;

                    for (i = 0; i < mlstSpecSource.Count; i++)
                    {
                        strSpecIDForDataGrid1 = mlstSpecSource[i].SpecID1;
                        strSpecIDForDataGrid2 = mlstSpecSource[i].SpecID2;
                        strSpecIDForDataGrid3 = mlstSpecSource[i].SpecID3;

                        for (j = 0; j < mlstSpec.Count; j++)
                        {
                            // Only specs that are listed in mlstSpec and unchecked count here; a
                            // row whose specs were never loaded into mlstSpec is kept.
                            if (mlstSpec[j].IsChecked == false)
                            {
                                strSpecIDForSelection = mlstSpec[j].SpecID;

                                // A row is gathered if any of its three spec IDs equals the
                                // unchecked one, and break stops after the first match so each row
                                // is gathered once. For example, with spec 12 unchecked, rows
                                // (12,5,null) and (4,12,null) are gathered and (4,5,null) stays.
                                if (string.Compare(strSpecIDForDataGrid1, strSpecIDForSelection) == 0 || string.Compare(strSpecIDForDataGrid2, strSpecIDForSelection) == 0 || string.Compare(strSpecIDForDataGrid3, strSpecIDForSelection) == 0)
                                {
                                    MyClass.SpecSourceClass objData = new MyClass.SpecSourceClass();

                                    objData.SpecID1 = strSpecIDForDataGrid1;
                                    objData.SpecID2 = strSpecIDForDataGrid2;
                                    objData.SpecID3 = strSpecIDForDataGrid3;
                                    lstSpecSourceToDelete.Add(objData);

                                    break;
                                }

                            }
                        }
                    }

                    for (i = 0; i < lstSpecSourceToDelete.Count; i++)
                    {
                        string strSpecID1ForDataGrid, strSpecID2ForDataGrid, strSpecID3ForDataGrid;

                        strSpecID1ForDataGrid = lstSpecSourceToDelete[i].SpecID1;
                        strSpecID2ForDataGrid = lstSpecSourceToDelete[i].SpecID2;
                        strSpecID3ForDataGrid = lstSpecSourceToDelete[i].SpecID3;

                        for (j = 0; j < mlstSpecSource.Count; j++)
                        {
                            strSpecIDForDataGrid1 = mlstSpecSource[j].SpecID1;
                            strSpecIDForDataGrid2 = mlstSpecSource[j].SpecID2;
                            strSpecIDForDataGrid3 = mlstSpecSource[j].SpecID3;

                            // A row is removed only when all three IDs match. string.Compare
                            // treats two nulls as equal, so rows with a null second or third ID
                            // still match. At most one row is removed for each gathered entry.
                            if (String.Compare(strSpecID1ForDataGrid, strSpecIDForDataGrid1) == 0 && String.Compare(strSpecID2ForDataGrid, strSpecIDForDataGrid2) == 0
                                                                                                     && String.Compare(strSpecID3ForDataGrid, strSpecIDForDataGrid3) == 0)
                            {
                                mlstSpecSource.RemoveAt(j);
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception error)
            {
                MessageBox.Show(error.Message);
            }
        }

        /// <summary>
        /// True when some row has exactly these three spec IDs in the same positions, with null
        /// matching null. For example, (3,7,null) matches a row 3,7,null but not 7,3,null.
        /// </summary>
        private bool ExistedSpecOnDatagrid(string strNewSpec1, string strNewSpec2, string strNewSpec3)
        {
            bool blnRetVal = false;

            try
            {
                for (int i = 0; i < mlstSpecSource.Count; i++)
                {
                    string strSpec1 = mlstSpecSource[i].SpecID1;
                    string strSpec2 = mlstSpecSource[i].SpecID2;
                    string strSpec3 = mlstSpecSource[i].SpecID3;

                    if (string.Compare(strSpec1, strNewSpec1) == 0 && string.Compare(strSpec2, strNewSpec2) == 0 && string.Compare(strSpec3, strNewSpec3) == 0)
                    {
                        blnRetVal = true;
                        break;
                    }
                }

            }
            catch (Exception error)
            {
                MessageBox.Show(error.Message);
            }

            return blnRetVal;
        }

        /// <summary>
        /// Linear search of mlstSpecSource for a row whose GoodsCode equals the given code; an
        /// empty list gives false.
        /// </summary>
        private bool ExistGoodsCodeForEdit(string strCurGoodsCode)
        {
            int i;

            bool blnRetVal = false;
            try
            {
                for (i = 0; i < mlstSpecSource.Count; i++)
                {
                    if (String.Compare(mlstSpecSource[i].GoodsCode, strCurGoodsCode) == 0)
                    {
                        blnRetVal = true;
                        break;
                    }
                }
            }
            catch (Exception error)
            {
                MessageBox.Show(error.Message);
            }

            return blnRetVal;
        }

        /// <summary>
        /// Builds a goods code that no row uses. It takes part 0 of a sample code split on '-',
        /// then appends '-' and a number that starts at the row count plus one. The number is
        /// raised until ExistGoodsCodeForEdit finds no row with that code.
        /// </summary>
        private String GetNewGoodsCodeForEdit()
        {
            int i, j;
            string strRetVal = "";
            string strFirstGoodsCode = null;

            try
            {
                // Stops at the first code containing '-'; if none does, the loop ends holding the
                // last row's code, which may be null. An empty list leaves null, and the result is
                // then "".
                for (i = 0; i < mlstSpecSource.Count; i++)
                {
                    strFirstGoodsCode = mlstSpecSource[i].GoodsCode;

                    if (strFirstGoodsCode != null)
                    {
                        if (strFirstGoodsCode.Contains("-"))
                            break;
                    }
                }

                if (strFirstGoodsCode != null)
                {
                    string strTmp;

                    string strNoddleGoodsCode;
                    strNoddleGoodsCode = MyClass.PblFunction.SeparateStr(strFirstGoodsCode, 0, '-');
                    strTmp = MyClass.PblFunction.SeparateStr(strFirstGoodsCode, 1, '-');

                    // Example: with three rows coded A100-1 to A100-3, and if SeparateStr returns
                    // "A100" for part 0, the first try is A100-4; if that code is already used,
                    // A100-5 is tried next.
                    j = mlstSpecSource.Count + 1;
                    strRetVal = strNoddleGoodsCode + "-" + j.ToString();

                    while (ExistGoodsCodeForEdit(strRetVal))
                    {
                        j = j + 1;
                        strRetVal = strNoddleGoodsCode + "-" + j.ToString();
                    }
                }
            }
            catch (Exception error)
            {

                MessageBox.Show(error.Message);
            }
            return strRetVal;
        }

        /// <summary>
        /// Keeps a deep copy of mlstSpecSource in mlstSpecSourceForInitialData by writing it
        /// through DataContractSerializer and reading it back. Later edits to the live rows
        /// therefore do not reach the copy.
        /// </summary>
        private void BackupInitialDataMultiSpec()
        {
            try
            {
                // With no rows, the previous backup is left as it is, neither cleared nor
                // replaced.
                if (mlstSpecSource.Count > 0)
                {
                    // The old collection is emptied before serializing, so if serialization then
                    // throws, the message box is shown and the backup stays empty. Anything else
                    // still holding the old collection sees it empty, because the read below
                    // assigns a new one.
                    mlstSpecSourceForInitialData.Clear();

                    using (MemoryStream ms = new MemoryStream())
                    {
                        // Requires SpecSourceClass to be serializable by DataContractSerializer;
                        // the rows read back are new objects.
                        DataContractSerializer serializer = new DataContractSerializer(typeof(ObservableCollection<MyClass.SpecSourceClass>));

                        //序列化对象
                        serializer.WriteObject(ms, mlstSpecSource);

                        //将流的位置设为0，起始点
                        ms.Position = 0;

                        //反序列化
                        mlstSpecSourceForInitialData = (ObservableCollection<MyClass.SpecSourceClass>)serializer.ReadObject(ms);
                    }
                }
            }
            catch (Exception error)
            {
                MessageBox.Show(error.Message);
            }
        }
    }

}
