/*
 * Turns checked spec types and checked spec values into rows of variant data for the goods editor,
 * and provides the helpers those rows and the surrounding form use. The generate handler reads the
 * shared lists mlstSpecType and mlstSpec, builds the cross product of the checked values of up to
 * three checked types into mlstSpecSource, then re-indexes the rows, rebinds grdSpecs and restores
 * each row's initial-stock entries from mlstSpecSourceForInitialData. In ADD mode the row list is
 * rebuilt from scratch. In MODIFY mode existing rows are kept and only combinations not already on
 * the grid are appended. The other handlers copy one price to every row, filter price keystrokes,
 * pick a category, load a picture and shrink it to bytes, and resolve a unit name to its database
 * id.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using seltalor.MyClass;

namespace seltalor.GoodsFolder
{
    /// <summary>
    /// Interaction logic for GoodsEdit.xaml
    /// </summary>
    public partial class GoodsEdit : UserControl
    {
        /// <summary>
        /// Click handler for generating the spec combinations. It branches on how many spec types
        /// are checked (one, two or three), and nests one loop per type over mlstSpec. For example,
        /// two checked colours and three checked sizes give six rows, in the order the values
        /// appear in mlstSpec. If more than three types are checked, none of the branches runs, so
        /// the existing rows are only re-indexed and rebound.
        /// </summary>
        private void btnGenerateSpecComb_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                int i, j, k;
                bool blnSpecExisted = false;


                if (mintOPType == Mode.OPType.MODIFY)
                {
                    // This runs before any of the checks below, so it has already taken effect
                    // even when a validation message later ends the handler early.
                    this.RemoveSpecForEdit();
                }


                //检查选择类型
                List<SpecTypeClass> lstSpecTypeSelected = new List<SpecTypeClass>();
                string strGoodsCode;


                lstSpecTypeSelected.Clear();

                // Collects the checked types in mlstSpecType order. That order decides which
                // selected type drives the outer, middle and inner loops. The column a value is
                // written to comes from ColumnNo instead.
                for (i = 0; i < mlstSpecType.Count; i++)
                {
                    if (mlstSpecType[i].IsChecked)
                    {
                        lstSpecTypeSelected.Add(mlstSpecType[i]);
                    }
                }

                int intTotalSpecTypeSelected = lstSpecTypeSelected.Count;

                // No checked type means there is nothing to combine. The user is told, and the
                // grid is left untouched.
                if (intTotalSpecTypeSelected == 0)
                {
                    MessageBox.Show(PblFunction.ReadTextFromLanguage("30062"));
                    return;
                }

                // Single-type case: each checked value of that type becomes one row. The other two
                // column slots keep their default values.
                if (intTotalSpecTypeSelected == 1)
                {
                    //检查明细内容


                    if (GetTotalCheckedSpec(lstSpecTypeSelected[0].SpecTypeID) == 0)
                    {
                        MessageBox.Show(PblFunction.ReadTextFromLanguage("30063") + lstSpecTypeSelected[0].SpecTypeName);
                        return;
                    }

                    //生成组合
                    if (mintOPType == Mode.OPType.ADD)
                    {
                        // In ADD mode the previous result is discarded, so pressing the button
                        // twice does not duplicate rows. MODIFY mode keeps existing rows and
                        // appends to them.
                        mlstSpecSource.Clear();
                    }

                    BackupInitialDataMultiSpec();

                    for (i = 0; i < mlstSpec.Count; i++)
                    {
                        // Reset for every candidate, so a match found for an earlier value cannot
                        // suppress a later one.
                        blnSpecExisted = false;

                        // string.Compare with no options is case-sensitive and culture-aware. It
                        // returns 0 for equal strings and also when both are null.
                        if (mlstSpec[i].IsChecked && string.Compare(mlstSpec[i].SpecTypeID, lstSpecTypeSelected[0].SpecTypeID) == 0)
                        {
                            SpecSourceClass oSpecSource = new SpecSourceClass();

                            // ColumnNo routes the value into slot set 1, 2 or 3, whatever its
                            // position in the selection. Any other number shows message 30041 and
                            // returns. That return skips the re-indexing and rebinding at the end,
                            // so rows added earlier in this loop are not shown yet.
                            if (lstSpecTypeSelected[0].ColumnNo == 1)
                            {
                                oSpecSource.SpecTypeID1 = mlstSpec[i].SpecTypeID;
                                oSpecSource.SpecTypeName1 = mlstSpec[i].SpecTypeName;
                                oSpecSource.SpecID1 = mlstSpec[i].SpecID;
                                oSpecSource.SpecValue1 = mlstSpec[i].SpecName;
                            }
                            else if (lstSpecTypeSelected[0].ColumnNo == 2)
                            {
                                oSpecSource.SpecTypeID2 = mlstSpec[i].SpecTypeID;
                                oSpecSource.SpecTypeName2 = mlstSpec[i].SpecTypeName;
                                oSpecSource.SpecID2 = mlstSpec[i].SpecID;
                                oSpecSource.SpecValue2 = mlstSpec[i].SpecName;
                            }
                            else if (lstSpecTypeSelected[0].ColumnNo == 3)
                            {
                                oSpecSource.SpecTypeID3 = mlstSpec[i].SpecTypeID;
                                oSpecSource.SpecTypeName3 = mlstSpec[i].SpecTypeName;
                                oSpecSource.SpecID3 = mlstSpec[i].SpecID;
                                oSpecSource.SpecValue3 = mlstSpec[i].SpecName;
                            }
                            else
                            {
                                MessageBox.Show(PblFunction.ReadTextFromLanguage("30041"));
                                return;
                            }

                            if (mintOPType == Mode.OPType.MODIFY)
                            {
                                // The three slot ids identify the combination. Slots this type did
                                // not fill are passed with whatever default they hold, so a
                                // one-type row is matched only on its own slot.
                                blnSpecExisted = ExistedSpecOnDatagrid(oSpecSource.SpecID1, oSpecSource.SpecID2, oSpecSource.SpecID3);
                            }

                            // A row is appended in ADD mode, or in MODIFY mode only when the
                            // combination is not already on the grid.
                            if (mintOPType == Mode.OPType.ADD || (mintOPType == Mode.OPType.MODIFY && blnSpecExisted == false))
                            {
                                if (chkAutoGenBarcode.IsChecked == true)
                                {
                                    // A fresh barcode is requested for each new row when automatic
                                    // barcodes are on. Otherwise Barcode is left for the user to
                                    // fill in.
                                    oSpecSource.Barcode = GoodsClass.GetNewBarcode();
                                }

                                if (chkAutoGenGoodsCode.IsChecked == true)
                                {
                                    if (mintOPType == Mode.OPType.ADD)
                                    {
                                        strGoodsCode = GoodsClass.GetNewGoodsCode();
                                        // The suffix is the 1-based position the row is about to
                                        // take. With two rows already in the list, the new row
                                        // gets the code returned by GetNewGoodsCode followed by
                                        // "-3".
                                        oSpecSource.GoodsCode = strGoodsCode + "-" + (mlstSpecSource.Count + 1).ToString();
                                    }
                                    else if (mintOPType == Mode.OPType.MODIFY)
                                    {
                                        oSpecSource.GoodsCode = GetNewGoodsCodeForEdit();
                                    }


                                }

                                // Count before Add equals the new row's 0-based position.
                                // ResetIndexForMultiSpec renumbers everything afterwards anyway.
                                oSpecSource.Index = mlstSpecSource.Count;
                                oSpecSource.CanEdit = 1;

                                oSpecSource.NeedToSavePic = false;

                                // Gives the row the placeholder picture bytes, so the grid has an
                                // image to show before the user picks one.
                                SetEmptyPic(mintOPType, oSpecSource);

                                mlstSpecSource.Add(oSpecSource);
                            }
                        }
                    }
                }
                else if (intTotalSpecTypeSelected == 2)
                {
                    //检查明细内容

                    for (i = 0; i < lstSpecTypeSelected.Count; i++)
                    {
                        // Every selected type must have at least one checked value. Otherwise the
                        // cross product would be empty. The message names the first type that has
                        // none.
                        if (GetTotalCheckedSpec(lstSpecTypeSelected[i].SpecTypeID) == 0)
                        {
                            MessageBox.Show(PblFunction.ReadTextFromLanguage("30063") + lstSpecTypeSelected[i].SpecTypeName);
                            return;
                        }
                    }

                    // Called here before the ADD-mode clear below.
                    BackupInitialDataMultiSpec();

                    //先清空，防止第二次重新生成
                    if (mintOPType == Mode.OPType.ADD)
                    {
                        mlstSpecSource.Clear();
                    }


                    // Outer loop over checked values of the first selected type, inner loop over
                    // the second. Each matching pair becomes one row, so the row count is the
                    // product of the two checked counts.
                    for (i = 0; i < mlstSpec.Count; i++)
                    {
                        if (mlstSpec[i].IsChecked && string.Compare(lstSpecTypeSelected[0].SpecTypeID, mlstSpec[i].SpecTypeID) == 0)
                        {
                            for (j = 0; j < mlstSpec.Count; j++)
                            {
                                if (mlstSpec[j].IsChecked && string.Compare(lstSpecTypeSelected[1].SpecTypeID, mlstSpec[j].SpecTypeID) == 0)
                                {
                                    SpecSourceClass oSpecSource = new SpecSourceClass();

                                    if (lstSpecTypeSelected[0].ColumnNo == 1)
                                    {
                                        oSpecSource.SpecTypeID1 = mlstSpec[i].SpecTypeID;
                                        oSpecSource.SpecTypeName1 = mlstSpec[i].SpecTypeName;
                                        oSpecSource.SpecID1 = mlstSpec[i].SpecID;
                                        oSpecSource.SpecValue1 = mlstSpec[i].SpecName;
                                    }
                                    else if (lstSpecTypeSelected[0].ColumnNo == 2)
                                    {
                                        oSpecSource.SpecTypeID2 = mlstSpec[i].SpecTypeID;
                                        oSpecSource.SpecTypeName2 = mlstSpec[i].SpecTypeName;
                                        oSpecSource.SpecID2 = mlstSpec[i].SpecID;
                                        oSpecSource.SpecValue2 = mlstSpec[i].SpecName;
                                    }
                                    else if (lstSpecTypeSelected[0].ColumnNo == 3)
                                    {
                                        oSpecSource.SpecTypeID3 = mlstSpec[i].SpecTypeID;
                                        oSpecSource.SpecTypeName3 = mlstSpec[i].SpecTypeName;
                                        oSpecSource.SpecID3 = mlstSpec[i].SpecID;
                                        oSpecSource.SpecValue3 = mlstSpec[i].SpecName;
                                    }
                                    else
                                    {
                                        MessageBox.Show(PblFunction.ReadTextFromLanguage("30041"));
                                        return;
                                    }

                                    // The second type's value is written into its own ColumnNo
                                    // slot. If both selected types shared a ColumnNo, this
                                    // assignment would overwrite the first type's value in that
                                    // slot.
                                    if (lstSpecTypeSelected[1].ColumnNo == 1)
                                    {
                                        oSpecSource.SpecTypeID1 = mlstSpec[j].SpecTypeID;
                                        oSpecSource.SpecTypeName1 = mlstSpec[j].SpecTypeName;
                                        oSpecSource.SpecID1 = mlstSpec[j].SpecID;
                                        oSpecSource.SpecValue1 = mlstSpec[j].SpecName;
                                    }
                                    else if (lstSpecTypeSelected[1].ColumnNo == 2)
                                    {
                                        oSpecSource.SpecTypeID2 = mlstSpec[j].SpecTypeID;
                                        oSpecSource.SpecTypeName2 = mlstSpec[j].SpecTypeName;
                                        oSpecSource.SpecID2 = mlstSpec[j].SpecID;
                                        oSpecSource.SpecValue2 = mlstSpec[j].SpecName;
                                    }
                                    else if (lstSpecTypeSelected[1].ColumnNo == 3)
                                    {
                                        oSpecSource.SpecTypeID3 = mlstSpec[j].SpecTypeID;
                                        oSpecSource.SpecTypeName3 = mlstSpec[j].SpecTypeName;
                                        oSpecSource.SpecID3 = mlstSpec[j].SpecID;
                                        oSpecSource.SpecValue3 = mlstSpec[j].SpecName;
                                    }
                                    else
                                    {
                                        MessageBox.Show(PblFunction.ReadTextFromLanguage("30041"));
                                        return;
                                    }
                                    // Here blnSpecExisted is set explicitly in both modes, so no
                                    // value from the previous pair carries over.
                                    if (mintOPType == Mode.OPType.MODIFY)
                                    {
                                        blnSpecExisted = ExistedSpecOnDatagrid(oSpecSource.SpecID1, oSpecSource.SpecID2, oSpecSource.SpecID3);
                                    }
                                    else
                                    {
                                        blnSpecExisted = false;
                                    }

                                    if (mintOPType == Mode.OPType.ADD || (mintOPType == Mode.OPType.MODIFY && blnSpecExisted == false))
                                    {
                                        if (chkAutoGenBarcode.IsChecked == true)
                                        {
                                            oSpecSource.Barcode = GoodsClass.GetNewBarcode();
                                        }

                                        if (chkAutoGenGoodsCode.IsChecked == true)
                                        {
                                            if (mintOPType == Mode.OPType.ADD)
                                            {
                                                strGoodsCode = GoodsClass.GetNewGoodsCode();
                                                // Same numbering as the single-type case: the suffix
                                                // is the list count plus one at the moment the row
                                                // is created.
                                                oSpecSource.GoodsCode = strGoodsCode + "-" + (mlstSpecSource.Count + 1).ToString();
                                            }
                                            else if (mintOPType == Mode.OPType.MODIFY)
                                            {
                                                oSpecSource.GoodsCode = GetNewGoodsCodeForEdit();
                                            }

                                        }

                                        // The 0-based position before the row is appended.
                                        oSpecSource.Index = mlstSpecSource.Count;
                                        oSpecSource.CanEdit = 1;

                                        SetEmptyPic(mintOPType, oSpecSource);

                                        mlstSpecSource.Add(oSpecSource);
                                    }
                                }
                            }
                        }
                    }
                }
                else if (intTotalSpecTypeSelected == 3)
                {
                    //检查明细内容

                    for (i = 0; i < lstSpecTypeSelected.Count; i++)
                    {
                        // Every one of the three selected types must have at least one checked
                        // value before any row is built.
                        if (GetTotalCheckedSpec(lstSpecTypeSelected[i].SpecTypeID) == 0)
                        {
                            MessageBox.Show(PblFunction.ReadTextFromLanguage("30063") + lstSpecTypeSelected[i].SpecTypeName);
                            return;
                        }
                    }

                    // Called here before the ADD-mode clear below, as in the two-type branch.
                    BackupInitialDataMultiSpec();

                    //先清空，防止第二次重新生成
                    if (mintOPType == Mode.OPType.ADD)
                    {
                        mlstSpecSource.Clear();
                    }

                    // Three nested loops give one row per triple of checked values. For example, 2
                    // × 3 × 4 checked values yield 24 rows.
                    for (i = 0; i < mlstSpec.Count; i++)
                    {
                        if (mlstSpec[i].IsChecked && string.Compare(lstSpecTypeSelected[0].SpecTypeID, mlstSpec[i].SpecTypeID) == 0)
                        {
                            for (j = 0; j < mlstSpec.Count; j++)
                            {
                                if (mlstSpec[j].IsChecked && string.Compare(lstSpecTypeSelected[1].SpecTypeID, mlstSpec[j].SpecTypeID) == 0)
                                {
                                    for (k = 0; k < mlstSpec.Count; k++)
                                    {
                                        if (mlstSpec[k].IsChecked && string.Compare(lstSpecTypeSelected[2].SpecTypeID, mlstSpec[k].SpecTypeID) == 0)
                                        {
                                            SpecSourceClass oSpecSource = new SpecSourceClass();

                                            if (lstSpecTypeSelected[0].ColumnNo == 1)
                                            {
                                                oSpecSource.SpecTypeID1 = mlstSpec[i].SpecTypeID;
                                                oSpecSource.SpecTypeName1 = mlstSpec[i].SpecTypeName;
                                                oSpecSource.SpecID1 = mlstSpec[i].SpecID;
                                                oSpecSource.SpecValue1 = mlstSpec[i].SpecName;
                                            }
                                            else if (lstSpecTypeSelected[0].ColumnNo == 2)
                                            {
                                                oSpecSource.SpecTypeID2 = mlstSpec[i].SpecTypeID;
                                                oSpecSource.SpecTypeName2 = mlstSpec[i].SpecTypeName;
                                                oSpecSource.SpecID2 = mlstSpec[i].SpecID;
                                                oSpecSource.SpecValue2 = mlstSpec[i].SpecName;
                                            }
                                            else if (lstSpecTypeSelected[0].ColumnNo == 3)
                                            {
                                                oSpecSource.SpecTypeID3 = mlstSpec[i].SpecTypeID;
                                                oSpecSource.SpecTypeName3 = mlstSpec[i].SpecTypeName;
                                                oSpecSource.SpecID3 = mlstSpec[i].SpecID;
                                                oSpecSource.SpecValue3 = mlstSpec[i].SpecName;
                                            }
                                            else
                                            {
                                                // An unknown ColumnNo for the first type ends the
                                                // handler here without showing a message. The
                                                // rebinding at the end is skipped as well.
                                                return;
                                            }

                                            if (lstSpecTypeSelected[1].ColumnNo == 1)
                                            {
                                                oSpecSource.SpecTypeID1 = mlstSpec[j].SpecTypeID;
                                                oSpecSource.SpecTypeName1 = mlstSpec[j].SpecTypeName;
                                                oSpecSource.SpecID1 = mlstSpec[j].SpecID;
                                                oSpecSource.SpecValue1 = mlstSpec[j].SpecName;
                                            }
                                            else if (lstSpecTypeSelected[1].ColumnNo == 2)
                                            {
                                                oSpecSource.SpecTypeID2 = mlstSpec[j].SpecTypeID;
                                                oSpecSource.SpecTypeName2 = mlstSpec[j].SpecTypeName;
                                                oSpecSource.SpecID2 = mlstSpec[j].SpecID;
                                                oSpecSource.SpecValue2 = mlstSpec[j].SpecName;
                                            }
                                            else if (lstSpecTypeSelected[1].ColumnNo == 3)
                                            {
                                                oSpecSource.SpecTypeID3 = mlstSpec[j].SpecTypeID;
                                                oSpecSource.SpecTypeName3 = mlstSpec[j].SpecTypeName;
                                                oSpecSource.SpecID3 = mlstSpec[j].SpecID;
                                                oSpecSource.SpecValue3 = mlstSpec[j].SpecName;
                                            }
                                            else
                                            {
                                                MessageBox.Show(PblFunction.ReadTextFromLanguage("30041"));
                                                return;
                                            }

                                            // The third type's value fills its ColumnNo slot. Once
                                            // all three types are placed, a row has up to three
                                            // filled slots.
                                            if (lstSpecTypeSelected[2].ColumnNo == 1)
                                            {
                                                oSpecSource.SpecTypeID1 = mlstSpec[k].SpecTypeID;
                                                oSpecSource.SpecTypeName1 = mlstSpec[k].SpecTypeName;
                                                oSpecSource.SpecID1 = mlstSpec[k].SpecID;
                                                oSpecSource.SpecValue1 = mlstSpec[k].SpecName;
                                            }
                                            else if (lstSpecTypeSelected[2].ColumnNo == 2)
                                            {
                                                oSpecSource.SpecTypeID2 = mlstSpec[k].SpecTypeID;
                                                oSpecSource.SpecTypeName2 = mlstSpec[k].SpecTypeName;
                                                oSpecSource.SpecID2 = mlstSpec[k].SpecID;
                                                oSpecSource.SpecValue2 = mlstSpec[k].SpecName;
                                            }
                                            else if (lstSpecTypeSelected[2].ColumnNo == 3)
                                            {
                                                oSpecSource.SpecTypeID3 = mlstSpec[k].SpecTypeID;
                                                oSpecSource.SpecTypeName3 = mlstSpec[k].SpecTypeName;
                                                oSpecSource.SpecID3 = mlstSpec[k].SpecID;
                                                oSpecSource.SpecValue3 = mlstSpec[k].SpecName;
                                            }
                                            else
                                            {
                                                MessageBox.Show(PblFunction.ReadTextFromLanguage("30041"));
                                                return;
                                            }

                                            if (mintOPType == Mode.OPType.MODIFY)
                                            {
                                                // blnSpecExisted is not reset in this branch. In ADD
                                                // mode it is never read, because the first operand
                                                // of the condition below already decides the
                                                // outcome.
                                                blnSpecExisted = ExistedSpecOnDatagrid(oSpecSource.SpecID1, oSpecSource.SpecID2, oSpecSource.SpecID3);
                                            }

                                            if (mintOPType == Mode.OPType.ADD || (mintOPType == Mode.OPType.MODIFY && blnSpecExisted == false))
                                            {
                                                if (chkAutoGenBarcode.IsChecked == true)
                                                {
                                                    oSpecSource.Barcode = GoodsClass.GetNewBarcode();
                                                }

                                                if (chkAutoGenGoodsCode.IsChecked == true)
                                                {
                                                    if (mintOPType == Mode.OPType.ADD)
                                                    {
                                                        strGoodsCode = GoodsClass.GetNewGoodsCode();
                                                        // The suffix is the list count plus one when this
                                                        // row is created.
                                                        oSpecSource.GoodsCode = strGoodsCode + "-" + (mlstSpecSource.Count + 1).ToString();
                                                    }
                                                    else if (mintOPType == Mode.OPType.MODIFY)
                                                    {
                                                        oSpecSource.GoodsCode = GetNewGoodsCodeForEdit();
                                                    }

                                                }

                                                oSpecSource.Index = mlstSpecSource.Count;
                                                oSpecSource.CanEdit = 1;

                                                SetEmptyPic(mintOPType, oSpecSource);

                                                mlstSpecSource.Add(oSpecSource);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }


                // Makes Index match each row's list position again after removals and appends.
                ResetIndexForMultiSpec();

                // List<T> raises no change notifications, and assigning the same instance to
                // ItemsSource again would not refresh the DataGrid. Clearing it first forces the
                // rows to be rebuilt.
                grdSpecs.ItemsSource = null;
                grdSpecs.ItemsSource = mlstSpecSource;

                // Shows how many combination rows now exist.
                txtTotalRec.Text = mlstSpecSource.Count.ToString();

                // Restoring initial data is skipped when there are no rows to fill.
                if (mlstSpecSource.Count > 0)
                {
                    //跟据原来的记录写初始化数据
                    GenerateInitialDataMultiSpec();
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Renumbers Index to 0..Count-1 in list order. Any exception is reported in a message box
        /// instead of propagating.
        /// </summary>
        private void ResetIndexForMultiSpec()
        {
            try
            {
                for (int i = 0; i < mlstSpecSource.Count; i++)
                {
                    mlstSpecSource[i].Index = i;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// For each row, finds the entry in mlstSpecSourceForInitialData with the same three spec
        /// ids and copies its colInitial items into the row. A row with no match gets "0" for both
        /// quantity and average cost. When the source list is empty, every row is zeroed.
        /// </summary>
        private void GenerateInitialDataMultiSpec()
        {
            try
            {
                if (mlstSpecSourceForInitialData.Count > 0)
                {
                    for (int i = 0; i < mlstSpecSource.Count; i++)
                    {
                        bool blnFound = false;

                        // The three ids are read once per row and compared against every saved
                        // entry in the inner loop.
                        string strSpecID1 = mlstSpecSource[i].SpecID1;
                        string strSpecID2 = mlstSpecSource[i].SpecID2;
                        string strSpecID3 = mlstSpecSource[i].SpecID3;

                        for (int j = 0; j < mlstSpecSourceForInitialData.Count; j++)
                        {
                            bool blnSame1 = false;
                            bool blnSame2 = false;
                            bool blnSame3 = false;

                            // Two nulls count as equal, and a null never equals a non-null id. So
                            // (A, null, null) matches a saved (A, null, null) but not (A, B,
                            // null).
                            if (strSpecID1 == null && mlstSpecSourceForInitialData[j].SpecID1 == null)
                            {
                                blnSame1 = true;
                            }
                            else if (strSpecID1 != null && strSpecID1.Equals(mlstSpecSourceForInitialData[j].SpecID1))
                            {
                                blnSame1 = true;
                            }



                            // The second id is only compared when the first matched, and the third
                            // only when the first two matched. This makes the three flags an
                            // all-or-nothing match.
                            if (blnSame1)
                            {
                                if (strSpecID2 == null && mlstSpecSourceForInitialData[j].SpecID2 == null)
                                {
                                    blnSame2 = true;
                                }
                                else if (strSpecID2 != null && strSpecID2.Equals(mlstSpecSourceForInitialData[j].SpecID2))
                                {
                                    blnSame2 = true;
                                }

                                if (blnSame2)
                                {
                                    if (strSpecID3 == null && mlstSpecSourceForInitialData[j].SpecID3 == null)
                                    {
                                        blnSame3 = true;
                                    }
                                    else if (strSpecID3 != null && strSpecID3.Equals(mlstSpecSourceForInitialData[j].SpecID3))
                                    {
                                        blnSame3 = true;
                                    }
                                }
                            }


                            if (blnSame1 && blnSame2 && blnSame3)
                            {
                                blnFound = true;
                                // The row's own entries are cleared first, so repeated generation
                                // does not pile up duplicate initial entries.
                                mlstSpecSource[i].colInitial.Clear();

                                foreach (InitialClass oInitialClass in mlstSpecSourceForInitialData[j].colInitial)
                                {
                                    mlstSpecSource[i].colInitial.Add(oInitialClass);
                                }

                                // Only the first matching saved entry is used.
                                break;
                            }
                        }

                        // Only colInitial is copied for a match. InitialTotalQty and AvgUnitCost
                        // are set only for rows that found nothing.
                        if (blnFound == false)
                        {
                            mlstSpecSource[i].InitialTotalQty = "0";
                            mlstSpecSource[i].AvgUnitCost = "0";
                        }

                    }
                }
                else
                {
                    // No saved initial data at all: every row starts with zero quantity and zero
                    // average cost.
                    for (int i = 0; i < mlstSpecSource.Count; i++)
                    {
                        mlstSpecSource[i].InitialTotalQty = "0";
                        mlstSpecSource[i].AvgUnitCost = "0";
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Loads the packaged AddPic.png resource and stores its bytes as the row's small picture,
        /// clearing the big picture. If loading or conversion fails, the message is shown and the
        /// row's picture fields are left unchanged.
        /// </summary>
        private void SetEmptyPic(int intOPType, SpecSourceClass oSpecSource)
        {

            Uri uri = null;
            System.Windows.Media.Imaging.BitmapImage bitmapImage = null;
            System.Drawing.Bitmap imgFromFile = null;

            byte[] bytesPicSmall;
            byte[] bytesPicBig;

            try
            {

                // A pack URI pointing at an image compiled into the application assembly, not a
                // file on disk.
                uri = new Uri("pack://application:,,,/Resources/Image/AddPic.png", UriKind.RelativeOrAbsolute);
                bitmapImage = new System.Windows.Media.Imaging.BitmapImage(uri);
                // The WPF bitmap is converted to a System.Drawing bitmap and then to a byte array,
                // the form stored in bytesPicSmall.
                imgFromFile = PblFunction.BitmapImageToBitmap(bitmapImage);
                bytesPicSmall = PblFunction.BitmapToByteArray(imgFromFile);
                // Placeholder rows carry no big picture.
                bytesPicBig = null;

                oSpecSource.bytesPicSmall = bytesPicSmall;
                oSpecSource.bytesPicBig = bytesPicBig;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (uri != null)
                {
                    uri = null;
                }

                if (bitmapImage != null)
                {
                    bitmapImage = null;
                }
            }

        }

        /// <summary>
        /// Counts how many spec types are checked in mlstSpecType. It returns 0 for an empty list.
        /// </summary>
        private int GetTotalCheckedSpecType()
        {
            int i;
            int intCount = 0;
            for (i = 0; i < mlstSpecType.Count; i++)
            {

                if (mlstSpecType[i].IsChecked)
                {
                    intCount++;
                }

            }
            return intCount;
        }

        /// <summary>
        /// Counts checked values belonging to one spec type, using the same string.Compare equality
        /// as the generator. The generator uses a result of 0 to reject a selected type that has no
        /// checked values.
        /// </summary>
        private int GetTotalCheckedSpec(string strSpecTypeID)
        {
            int i;
            int intCount = 0;
            for (i = 0; i < mlstSpec.Count; i++)
            {
                if (string.Compare(mlstSpec[i].SpecTypeID, strSpecTypeID) == 0)
                {
                    if (mlstSpec[i].IsChecked)
                    {
                        intCount++;
                    }
                }
            }
            return intCount;
        }

        private void grdSpecs_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            // GetIndex is 0-based, so the row header shows 1 for the first row.
            e.Row.Header = e.Row.GetIndex() + 1;
        }

        private void txtPurchasePrice_LostFocus(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Copies the trimmed text of the sender TextBox into one price field of every combination
        /// row, but only when the matching "same price" checkbox is set. Tags 9–16 are controlled
        /// by the same checkbox as tags 1–8. An empty box changes nothing. If sender is not a
        /// TextBox, the cast yields null, and the resulting exception is reported in a message box.
        /// </summary>
        private void MultiSpecsSamePrice(object sender, int intPriceTag)
        {
            //intPriceTag:1-Purchase,2-Retail,3-WholeSales,4-UDFPrice1,5-UDFPrice2,6-UDFPrice3,7-UDFPrice4,8-UDFPrice5
            //9-16: the same prices for the big unit
            try
            {
                TextBox txtPrice;
                int i;

                txtPrice = sender as TextBox;

                // The price is kept as a trimmed string. No numeric parsing happens here, so the
                // text is stored exactly as typed, without surrounding spaces.
                string strPrice = txtPrice.Text.Trim().ToString();

                if (strPrice.Length <= 0)
                {
                    return;
                }

                // First switch: the gate. An explicit false on the checkbox stops propagation. A
                // null (indeterminate) IsChecked does not, because null == false is false. An
                // unknown tag also returns.
                switch (intPriceTag)
                {
                    case 1:
                    case 9:
                        if (chkPurchasePriceSame.IsChecked == false)
                        {
                            return;
                        }
                        break;
                    case 2:
                    case 10:
                        if (chkRetailPriceSame.IsChecked == false)
                        {
                            return;
                        }
                        break;
                    case 3:
                    case 11:
                        if (chkWholeSalesPriceSame.IsChecked == false)
                        {
                            return;
                        }
                        break;
                    case 4:
                    case 12:
                        if (chkUDFPrice1Same.IsChecked == false)
                        {
                            return;
                        }
                        break;
                    case 5:
                    case 13:
                        if (chkUDFPrice2Same.IsChecked == false)
                        {
                            return;
                        }
                        break;
                    case 6:
                    case 14:
                        if (chkUDFPrice3Same.IsChecked == false)
                        {
                            return;
                        }
                        break;
                    case 7:
                    case 15:
                        if (chkUDFPrice4Same.IsChecked == false)
                        {
                            return;
                        }
                        break;
                    case 8:
                    case 16:
                        if (chkUDFPrice5Same.IsChecked == false)
                        {
                            return;
                        }
                        break;
                    // Tags outside 1–16 change nothing.
                    default:
                        return;
                }

                // Second switch: writes the value into the chosen field. For example, tag 10 with
                // chkRetailPriceSame checked and the text "12.5" sets RetailPriceBigUnit to "12.5"
                // on every row.
                for (i = 0; i < mlstSpecSource.Count; i++)
                {

                    switch (intPriceTag)
                    {
                        case 1:
                            mlstSpecSource[i].PurchasePrice = strPrice;
                            break;
                        case 2:
                            mlstSpecSource[i].RetailPrice = strPrice;
                            break;
                        case 3:
                            mlstSpecSource[i].WholeSalePrice = strPrice;
                            break;
                        case 4:
                            mlstSpecSource[i].UDFPrice1 = strPrice;
                            break;
                        case 5:
                            mlstSpecSource[i].UDFPrice2 = strPrice;
                            break;
                        case 6:
                            mlstSpecSource[i].UDFPrice3 = strPrice;
                            break;
                        case 7:
                            mlstSpecSource[i].UDFPrice4 = strPrice;
                            break;
                        case 8:
                            mlstSpecSource[i].UDFPrice5 = strPrice;
                            break;
                        case 9:
                            mlstSpecSource[i].PurchasePriceBigUnit = strPrice;
                            break;
                        case 10:
                            mlstSpecSource[i].RetailPriceBigUnit = strPrice;
                            break;
                        case 11:
                            mlstSpecSource[i].WholeSalePriceBigUnit = strPrice;
                            break;
                        case 12:
                            mlstSpecSource[i].UDFPrice1BigUnit = strPrice;
                            break;
                        case 13:
                            mlstSpecSource[i].UDFPrice2BigUnit = strPrice;
                            break;
                        case 14:
                            mlstSpecSource[i].UDFPrice3BigUnit = strPrice;
                            break;
                        case 15:
                            mlstSpecSource[i].UDFPrice4BigUnit = strPrice;
                            break;
                        case 16:
                            mlstSpecSource[i].UDFPrice5BigUnit = strPrice;
                            break;
                        default:
                            return;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void txtWholeSalesPrice_LostFocus(object sender, RoutedEventArgs e)
        {
            // Tag 3 selects the wholesale price, copied to every row when chkWholeSalesPriceSame
            // is checked.
            MultiSpecsSamePrice(sender, 3);
        }

        /// <summary>
        /// Filters typed characters for price boxes. Setting Handled to true drops the keystroke,
        /// and false lets it through.
        /// </summary>
        private void txtPrice_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Accepts text made only of digits with at most one dot, or a dot followed by digits.
            // For a single keystroke this means "5" and "." pass, while "a" or "-" are rejected.
            System.Text.RegularExpressions.Regex re = new System.Text.RegularExpressions.Regex("^[.][0-9]+$|^[0-9]*[.]{0,1}[0-9]*$");//如果是数字
            if (re.IsMatch(e.Text))
            {
                // A second dot is blocked. If the box already holds "3.2", typing "." is dropped.
                if (e.Text == "." && ((TextBox)sender).Text.Contains(e.Text))
                {
                    e.Handled = true;
                }
                else
                {
                    e.Handled = false;
                }
            }
            else
            {
                e.Handled = true;
            }
        }

        private void btnSelectCategory_Click(object sender, RoutedEventArgs e)
        {
            // Only users with the edit or add goods right, or administrators, can open the
            // category picker, and never in VIEW mode.
            if (Var.gUser.GoodsEdit == 1 || Var.gUser.GoodsAdd == 1 || Var.gUser.IsAdmin == 1)
            {
                if (mintOPType != Mode.OPType.VIEW)
                {
                    CategoryWindow oCategoryWindow = new CategoryWindow();
                    // The window hosting this control is cast to MainWindow to serve as the dialog
                    // owner.
                    oCategoryWindow.Owner = (MainWindow)Window.GetWindow(this);
                    oCategoryWindow.ReceiveData(1);
                    // ShowDialog blocks until the picker closes, so the category fields read below
                    // hold their values at that point.
                    oCategoryWindow.ShowDialog();

                    if (mstrCurCategoryName != null)
                    {
                        // The box shows the full path built from the current category id, name and
                        // level. It is made visible in both branches.
                        txtCategory.Text = GoodsClass.GetCategoryFullPath(mstrCurCategoryID, mstrCurCategoryName, mintCurCategoryLevel);
                        txtCategory.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        txtCategory.Visibility = Visibility.Visible;
                    }
                }
            }
        }

        /// <summary>
        /// Lets the user choose a jpg, jpeg or png file, shows a preview and keeps the file path in
        /// imgPic.Tag. It also flags the single-spec picture as needing to be saved. Cancelling the
        /// dialog changes nothing.
        /// </summary>
        private void imgPic_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                System.Windows.Media.Imaging.BitmapImage myBitmapImage;

                string strImgDir;

                Microsoft.Win32.OpenFileDialog openFileDlg = new Microsoft.Win32.OpenFileDialog();

                openFileDlg.Filter = "图片|*.jpg;*.jpeg;*.png";

                if (openFileDlg.ShowDialog() == true)
                {
                    strImgDir = openFileDlg.FileName;


                    myBitmapImage = new System.Windows.Media.Imaging.BitmapImage();
                    myBitmapImage.BeginInit();
                    myBitmapImage.UriSource = new Uri(strImgDir);
                    // With only the width set, the image is decoded at 100 pixels wide and its
                    // aspect ratio is kept. This keeps the preview's memory small.
                    myBitmapImage.DecodePixelWidth = 100;
                    myBitmapImage.EndInit();

                    imgPic.Source = myBitmapImage;

                    // The full file path is kept on the control, since the preview itself holds
                    // only the reduced decode.
                    imgPic.Tag = strImgDir;

                    imgRemovePic.Visibility = Visibility.Visible;

                    // Leaves the flag set to true whichever value it had before.
                    if (mblnNeedToSavePicSingleSpec == false)
                    {
                        mblnNeedToSavePicSingleSpec = true;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Double-clicking the category box raises the Select button's Click event. The same
        /// permission and mode checks therefore apply as for a button press.
        /// </summary>
        private void txtCategory_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Invoke runs the delegate synchronously on the control's dispatcher thread before
            // returning.
            this.txtCategory.Dispatcher.Invoke(
            new Action(delegate
            {
                btnSelectCategory.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }));
        }

        /// <summary>
        /// Returns picture bytes capped at 1024 pixels on the longer side for the big picture, or
        /// 200 for the small one. Oversized images are rescaled and re-encoded as JPEG. Images
        /// within the limit are returned as the original file bytes read from strPicDir, so the
        /// path should be the file oImgFromFile was loaded from. On any error the message is shown
        /// and null is returned.
        /// </summary>
        private byte[] GetPicData(System.Drawing.Image oImgFromFile, string strPicDir, bool blnGetBigPic)
        {
            byte[] btPic = null;
            int intWidthBitmap = 0;
            int intHeightBitmap = 0;
            int intWidthOld;
            int intHeightOld;
            int intSize;

            bool blnWidthBigger = false;
            bool blnHeightBigger = false;

            float scale;

            Bitmap oBitmap = null;
            Graphics oGraphics = null;
            MemoryStream oMemoryStreamTemp = null;
            FileStream oFileStream = null;
            BinaryReader oBinaryReader = null;

            try
            {
                intWidthOld = oImgFromFile.Width;
                intHeightOld = oImgFromFile.Height;

                if (blnGetBigPic)
                {
                    intSize = 1024;
                }
                else
                {
                    intSize = 200;
                }


                // Resizing happens only when one side exceeds the limit. An image of exactly 200 ×
                // 200 is passed through unchanged for the small size.
                if (intWidthOld > intSize || intHeightOld > intSize)
                {
                    // The longer side is scaled to the limit and the other side keeps the ratio,
                    // truncated by the int cast. For example, 3000 × 2000 for the small picture
                    // gives scale 200/3000 and a height of 133. A square image takes the height
                    // branch: 1500 × 1500 becomes 1024 × 1024.
                    if (intWidthOld > intHeightOld)
                    {
                        blnWidthBigger = true;
                        intWidthBitmap = intSize;
                        scale = (float)intSize / (float)(intWidthOld);
                        intHeightBitmap = (int)(intHeightOld * scale);
                    }
                    else
                    {
                        blnHeightBigger = true;
                        intHeightBitmap = intSize;
                        scale = (float)intSize / (float)(intHeightOld);
                        intWidthBitmap = (int)(intWidthOld * scale);
                    }
                }



                if (blnWidthBigger || blnHeightBigger)
                {
                    oBitmap = new Bitmap(intWidthBitmap, intHeightBitmap);
                    oGraphics = Graphics.FromImage(oBitmap);

                    // Bicubic interpolation gives a smoother result when shrinking than the
                    // default mode.
                    oGraphics.InterpolationMode = InterpolationMode.HighQualityBicubic;

                    oGraphics.DrawImage(oImgFromFile, 0, 0, intWidthBitmap, intHeightBitmap);
                    oGraphics.Dispose();
                    oGraphics = null;

                    oMemoryStreamTemp = new MemoryStream();
                    // The resized copy is always JPEG, whatever format the source file had.
                    oBitmap.Save(oMemoryStreamTemp, System.Drawing.Imaging.ImageFormat.Jpeg);
                    btPic = oMemoryStreamTemp.ToArray();
                    oMemoryStreamTemp.Dispose();
                    oMemoryStreamTemp = null;
                    oBitmap.Dispose();
                    oBitmap = null;
                }
                else
                {
                    //以共享方式打开，防止文件被其他程序占用时出错
                    oFileStream = new FileStream(strPicDir, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                    btPic = new byte[oFileStream.Length];
                    oBinaryReader = new BinaryReader(oFileStream);
                    //读取文件内容,赋值到数组
                    btPic = oBinaryReader.ReadBytes(Convert.ToInt32(oFileStream.Length));
                    oFileStream.Close();
                    oFileStream = null;
                    oBinaryReader.Close();
                    oBinaryReader = null;
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // Disposes whatever was still open when an exception interrupted the main path.
                // Objects already released on the success path were set to null, so they are
                // skipped here.
                if(oGraphics != null)
                {
                    oGraphics.Dispose();
                    oGraphics = null;
                }

                if(oMemoryStreamTemp != null)
                {
                    oMemoryStreamTemp.Dispose();
                    oMemoryStreamTemp = null;

                }

                if(oBitmap != null)
                {
                    oBitmap.Dispose();
                    oBitmap = null;
                }

                if (oFileStream != null)
                {
                    oFileStream.Close();
                    oFileStream.Dispose();
                    oFileStream = null;
                }

                if (oBinaryReader != null)
                {
                    oBinaryReader.Close();
                    oBinaryReader.Dispose();
                }

            }
            return btPic;
        }



        /// <summary>
        /// Resolves the unit typed or selected in a combo box to a unit id. An empty box returns
        /// null. A selected item returns its SelectedValue. A typed name is looked up for the
        /// current owner, and if it is not found, a new unit row is inserted and its id returned.
        /// Errors are shown in a message box and return the id found so far, possibly null.
        /// </summary>
        private string GetUnitID(ComboBox cbo)
        {
            string strUnitID = null;

            try
            {
                string strUnitName;

                strUnitName = cbo.Text.Trim().ToString();
                if (strUnitName.Length <= 0)
                {
                    return null;
                }

                // SelectedValue is non-null only when the text matches a list item. Free text
                // falls through to the database lookup.
                if (cbo.SelectedValue != null)
                {
                    strUnitID = cbo.SelectedValue.ToString();

                }
                else
                {
                    // The lookup is scoped to Var.gstrOwnerID. The name goes through
                    // PblFunction.SngQuote before being concatenated into the SQL.
                    strUnitID = MysqlClass.GetOneFieldValue("select unit_id from unit where unit_name=" + PblFunction.SngQuote(strUnitName) + " and owner_id=" + Var.gstrOwnerID);

                    if (strUnitID == null || strUnitID.Length <= 0)
                    {
                        // ExecuteSQL returning more than 0 is treated as a successful insert.
                        // Otherwise strUnitID keeps the empty or null lookup result.
                        if (MysqlClass.ExecuteSQL("insert into unit(owner_id,unit_name) values(" + Var.gstrOwnerID + "," + PblFunction.SngQuote(strUnitName) + ")") > 0)
                        {
                            // The new id is taken as the highest unit_id for this owner. This
                            // relies on ids growing with each insert.
                            strUnitID = MysqlClass.GetOneFieldValue("SELECT max(unit_id) as maxid from unit where owner_id=" + Var.gstrOwnerID);
                        }
                    }
                }



            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return strUnitID;
        }


    }
}
