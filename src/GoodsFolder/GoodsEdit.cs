/*
 * Handles part of the goods-editing control: converting prices between the small and big unit,
 * setting pictures in the spec grid, opening the spec and spec-type dialogs, and preparing the
 * form for a mode. Conversions multiply by the conversion rate going small to big and divide going
 * big to small. They work either on the eight single-spec price text boxes or on every row of
 * mlstSpecSource, rounding to Var.gSysParas.PriceDecimalPlaces. Grid image handlers read the row
 * index from the clicked Image's Tag and change that row's picture bytes, ExistedPic and
 * NeedToSavePic flags. ReceiveData must run first, because it stores mintOPType, which the picture
 * handlers check to refuse edits in VIEW mode. The dialogs report back through flags in Var that
 * are cleared before and after each dialog.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Web.Script.Serialization;
using seltalor.MyClass;

namespace seltalor.GoodsFolder
{
    /// <summary>
    /// GoodsEdit.xaml 的交互逻辑
    /// </summary>
    public partial class GoodsEdit : UserControl
    {
        /// <summary>
        /// Copies the combo's current text, typed or selected, into txtSmallUnit when focus leaves,
        /// so the two controls hold the same unit name.
        /// </summary>
        private void cboSmallUnit_LostFocus(object sender, RoutedEventArgs e)
        {
            txtSmallUnit.Text = cboSmallUnit.Text.ToString();
        }

        /// <summary>
        /// Empty handler: typed characters are neither filtered nor handled here.
        /// </summary>
        private void cboSmallUnit_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
        }

        /// <summary>
        /// true multiplies each of the eight small-unit prices by the rate into its big-unit box;
        /// false divides each big-unit price by the rate into its small-unit box. Example: retail
        /// 2.50, rate 12, 2 places gives 30.00; big-unit 10, rate 3, 2 places gives 3.333… rounded
        /// to 3.33. Math.Round on decimal rounds a midpoint to even, so 0.125 at 2 places becomes
        /// 0.12.
        /// </summary>
        private void AutoSetPrice(bool blnAutoSetBigPrice)
        {
            string strConversionRate = null;
            string strThisData = null;
            try
            {
                strConversionRate = txtConversionRate.Text.Trim().ToString();
                // An empty rate returns silently and leaves every box unchanged; the button
                // handlers check this first so the user sees a message instead.
                if (strConversionRate.Length <= 0)
                {
                    return;
                }

                if (blnAutoSetBigPrice)
                {
                    //SMALL UNIT =》BIG UNIT

                    strThisData = txtRetailPrice.Text.Trim().ToString();
                    // An empty source box is skipped, so its target keeps whatever it held. Text
                    // that is not a number makes decimal.Parse throw. Boxes already written in
                    // this call keep their new values, and the remaining boxes are left untouched.
                    if (strThisData.Length > 0)
                    {
                        // The rate text is parsed again for every field rather than once.
                        decimal thisData = decimal.Parse(strThisData) * decimal.Parse(strConversionRate);
                        txtRetailPriceBigUnit.Text = Math.Round(thisData, Var.gSysParas.PriceDecimalPlaces).ToString();
                    }

                    strThisData = txtWholesalePrice.Text.Trim().ToString();
                    if (strThisData.Length > 0)
                    {
                        decimal thisData = decimal.Parse(strThisData) * decimal.Parse(strConversionRate);
                        txtWholesalePriceBigUnit.Text = Math.Round(thisData, Var.gSysParas.PriceDecimalPlaces).ToString();
                    }

                    strThisData = txtPurchasePrice.Text.Trim().ToString();
                    if (strThisData.Length > 0)
                    {
                        decimal thisData = decimal.Parse(strThisData) * decimal.Parse(strConversionRate);
                        txtPurchasePriceBigUnit.Text = Math.Round(thisData, Var.gSysParas.PriceDecimalPlaces).ToString();
                    }

                    strThisData = txtUDFPrice1.Text.Trim().ToString();
                    if (strThisData.Length > 0)
                    {
                        decimal thisData = decimal.Parse(strThisData) * decimal.Parse(strConversionRate);
                        txtUDFPrice1BigUnit.Text = Math.Round(thisData, Var.gSysParas.PriceDecimalPlaces).ToString();
                    }

                    strThisData = txtUDFPrice2.Text.Trim().ToString();
                    if (strThisData.Length > 0)
                    {
                        decimal thisData = decimal.Parse(strThisData) * decimal.Parse(strConversionRate);
                        txtUDFPrice2BigUnit.Text = Math.Round(thisData, Var.gSysParas.PriceDecimalPlaces).ToString();
                    }

                    strThisData = txtUDFPrice3.Text.Trim().ToString();
                    if (strThisData.Length > 0)
                    {
                        decimal thisData = decimal.Parse(strThisData) * decimal.Parse(strConversionRate);
                        txtUDFPrice3BigUnit.Text = Math.Round(thisData, Var.gSysParas.PriceDecimalPlaces).ToString();
                    }

                    strThisData = txtUDFPrice4.Text.Trim().ToString();
                    if (strThisData.Length > 0)
                    {
                        decimal thisData = decimal.Parse(strThisData) * decimal.Parse(strConversionRate);
                        txtUDFPrice4BigUnit.Text = Math.Round(thisData, Var.gSysParas.PriceDecimalPlaces).ToString();
                    }

                    strThisData = txtUDFPrice5.Text.Trim().ToString();
                    if (strThisData.Length > 0)
                    {
                        decimal thisData = decimal.Parse(strThisData) * decimal.Parse(strConversionRate);
                        txtUDFPrice5BigUnit.Text = Math.Round(thisData, Var.gSysParas.PriceDecimalPlaces).ToString();
                    }
                }
                else
                {
                    //BIG UNIT =》SMALL UNIT

                    strThisData = txtRetailPriceBigUnit.Text.Trim().ToString();
                    // The reverse direction mirrors the fields above one for one; each small-unit
                    // box is overwritten only when its big-unit partner is non-empty.
                    if (strThisData.Length > 0)
                    {
                        // A rate of 0 makes this division throw DivideByZeroException, which the
                        // catch below reports. In the multiply branch a zero rate simply yields 0
                        // prices.
                        decimal thisData = decimal.Parse(strThisData) / decimal.Parse(strConversionRate);
                        txtRetailPrice.Text = Math.Round(thisData, Var.gSysParas.PriceDecimalPlaces).ToString();
                    }

                    strThisData = txtWholesalePriceBigUnit.Text.Trim().ToString();
                    if (strThisData.Length > 0)
                    {
                        decimal thisData = decimal.Parse(strThisData) / decimal.Parse(strConversionRate);
                        txtWholesalePrice.Text = Math.Round(thisData, Var.gSysParas.PriceDecimalPlaces).ToString();
                    }

                    strThisData = txtPurchasePriceBigUnit.Text.Trim().ToString();
                    if (strThisData.Length > 0)
                    {
                        decimal thisData = decimal.Parse(strThisData) / decimal.Parse(strConversionRate);
                        txtPurchasePrice.Text = Math.Round(thisData, Var.gSysParas.PriceDecimalPlaces).ToString();
                    }

                    strThisData = txtUDFPrice1BigUnit.Text.Trim().ToString();
                    if (strThisData.Length > 0)
                    {
                        decimal thisData = decimal.Parse(strThisData) / decimal.Parse(strConversionRate);
                        txtUDFPrice1.Text = Math.Round(thisData, Var.gSysParas.PriceDecimalPlaces).ToString();
                    }

                    strThisData = txtUDFPrice2BigUnit.Text.Trim().ToString();
                    if (strThisData.Length > 0)
                    {
                        decimal thisData = decimal.Parse(strThisData) / decimal.Parse(strConversionRate);
                        txtUDFPrice2.Text = Math.Round(thisData, Var.gSysParas.PriceDecimalPlaces).ToString();
                    }

                    strThisData = txtUDFPrice3BigUnit.Text.Trim().ToString();
                    if (strThisData.Length > 0)
                    {
                        decimal thisData = decimal.Parse(strThisData) / decimal.Parse(strConversionRate);
                        txtUDFPrice3.Text = Math.Round(thisData, Var.gSysParas.PriceDecimalPlaces).ToString();
                    }

                    strThisData = txtUDFPrice4BigUnit.Text.Trim().ToString();
                    if (strThisData.Length > 0)
                    {
                        decimal thisData = decimal.Parse(strThisData) / decimal.Parse(strConversionRate);
                        txtUDFPrice4.Text = Math.Round(thisData, Var.gSysParas.PriceDecimalPlaces).ToString();
                    }

                    strThisData = txtUDFPrice5BigUnit.Text.Trim().ToString();
                    if (strThisData.Length > 0)
                    {
                        decimal thisData = decimal.Parse(strThisData) / decimal.Parse(strConversionRate);
                        txtUDFPrice5.Text = Math.Round(thisData, Var.gSysParas.PriceDecimalPlaces).ToString();
                    }                
                }
            }
            catch (Exception ex)
            {
                // Every parse or divide failure ends up here as a message box; there is no
                // rollback of boxes already updated.
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Recomputes big-unit prices from small-unit prices in the single-spec boxes.
        /// </summary>
        private void btnCaculatePriceBigUnit_Click(object sender, RoutedEventArgs e)
        {
            //多计量单位开启了，才计算；不然不计算
            if (chkEnabledTwoUnits.IsChecked == false)
            {
                return;
            }

            if (txtConversionRate.Text.Trim().ToString().Length <= 0)
            {
                // The message text is looked up by language key, and focus moves to the rate box
                // so the user can fill it in.
                MessageBox.Show(PblFunction.ReadTextFromLanguage("30035"));
                txtConversionRate.Focus();
                return;
            }

            AutoSetPrice(true);
        }

        /// <summary>
        /// Same guards as the big-unit button, but converts the other way, dividing big-unit prices
        /// into small-unit ones.
        /// </summary>
        private void btnCaculatePriceSmallUnit_Click(object sender, RoutedEventArgs e)
        {
            //多计量单位开启了，才计算；不然不计算
            if (chkEnabledTwoUnits.IsChecked == false)
            {
                return;
            }

            if (txtConversionRate.Text.Trim().ToString().Length <= 0)
            {
                MessageBox.Show(PblFunction.ReadTextFromLanguage("30035"));
                txtConversionRate.Focus();
                return;
            }

            AutoSetPrice(false);
        }

        /// <summary>
        /// Applies the small-to-big conversion to every row of mlstSpecSource. Unlike the
        /// single-spec buttons, it runs whether or not chkEnabledTwoUnits is checked.
        /// </summary>
        private void btnCaculateBigUnitPrice_MultiSpecs_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string strConvertionRate = txtConversionRate.Text.Trim().ToString();
                if (strConvertionRate.Length <= 0)
                {
                    MessageBox.Show(PblFunction.ReadTextFromLanguage("30049"));
                    txtConversionRate.Focus();
                    return;
                }

                // The rate is parsed once, before the loop. Non-numeric text throws here, before
                // any row is changed.
                decimal dcConvertionRate = decimal.Parse(strConvertionRate);

                for (int i = 0; i < mlstSpecSource.Count; i++)
                {
                    // Null or empty small-unit prices are skipped, so that row's big-unit value
                    // stays as it was. A non-numeric price throws, ending the loop; earlier rows
                    // keep their new values.
                    if (mlstSpecSource[i].PurchasePrice != null && mlstSpecSource[i].PurchasePrice.Length > 0)
                    {
                        // Example: purchase price "3.5", rate 10, 2 places gives
                        // PurchasePriceBigUnit "35.0". The rounding does not pad the decimal's
                        // existing scale.
                        mlstSpecSource[i].PurchasePriceBigUnit = Math.Round(decimal.Parse(mlstSpecSource[i].PurchasePrice) * dcConvertionRate, Var.gSysParas.PriceDecimalPlaces).ToString();
                    }

                    if (mlstSpecSource[i].RetailPrice != null && mlstSpecSource[i].RetailPrice.Length > 0)
                    {
                        mlstSpecSource[i].RetailPriceBigUnit = Math.Round(decimal.Parse(mlstSpecSource[i].RetailPrice) * dcConvertionRate, Var.gSysParas.PriceDecimalPlaces).ToString();
                    }

                    if (mlstSpecSource[i].WholeSalePrice != null && mlstSpecSource[i].WholeSalePrice.Length > 0)
                    {
                        mlstSpecSource[i].WholeSalePriceBigUnit = Math.Round(decimal.Parse(mlstSpecSource[i].WholeSalePrice) * dcConvertionRate, Var.gSysParas.PriceDecimalPlaces).ToString();
                    }

                    if (mlstSpecSource[i].UDFPrice1 != null && mlstSpecSource[i].UDFPrice1.Length > 0)
                    {
                        mlstSpecSource[i].UDFPrice1BigUnit = Math.Round(decimal.Parse(mlstSpecSource[i].UDFPrice1) * dcConvertionRate, Var.gSysParas.PriceDecimalPlaces).ToString();
                    }

                    if (mlstSpecSource[i].UDFPrice2 != null && mlstSpecSource[i].UDFPrice2.Length > 0)
                    {
                        mlstSpecSource[i].UDFPrice2BigUnit = Math.Round(decimal.Parse(mlstSpecSource[i].UDFPrice2) * dcConvertionRate, Var.gSysParas.PriceDecimalPlaces).ToString();
                    }

                    if (mlstSpecSource[i].UDFPrice3 != null && mlstSpecSource[i].UDFPrice3.Length > 0)
                    {
                        mlstSpecSource[i].UDFPrice3BigUnit = Math.Round(decimal.Parse(mlstSpecSource[i].UDFPrice3) * dcConvertionRate, Var.gSysParas.PriceDecimalPlaces).ToString();
                    }

                    if (mlstSpecSource[i].UDFPrice4 != null && mlstSpecSource[i].UDFPrice4.Length > 0)
                    {
                        mlstSpecSource[i].UDFPrice4BigUnit = Math.Round(decimal.Parse(mlstSpecSource[i].UDFPrice4) * dcConvertionRate, Var.gSysParas.PriceDecimalPlaces).ToString();
                    }

                    if (mlstSpecSource[i].UDFPrice5 != null && mlstSpecSource[i].UDFPrice5.Length > 0)
                    {
                        mlstSpecSource[i].UDFPrice5BigUnit = Math.Round(decimal.Parse(mlstSpecSource[i].UDFPrice5) * dcConvertionRate, Var.gSysParas.PriceDecimalPlaces).ToString();
                    }
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Reverse of the method above: each row's big-unit prices are divided by the rate into the
        /// small-unit fields.
        /// </summary>
        private void btnCaculateSmallUnitPrice_MultiSpecs_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string strConvertionRate = txtConversionRate.Text.Trim().ToString();
                if (strConvertionRate.Length <= 0)
                {
                    MessageBox.Show(PblFunction.ReadTextFromLanguage("30049"));
                    txtConversionRate.Focus();
                    return;
                }

                // A rate of "0" parses fine and then throws DivideByZeroException at the first
                // non-empty big-unit price. The catch below reports it.
                decimal dcConvertionRate = decimal.Parse(strConvertionRate);

                for (int i = 0; i < mlstSpecSource.Count; i++)
                {
                    if (mlstSpecSource[i].PurchasePriceBigUnit != null && mlstSpecSource[i].PurchasePriceBigUnit.Length > 0)
                    {
                        // Example: PurchasePriceBigUnit "24", rate 12, 2 places gives
                        // PurchasePrice "2".
                        mlstSpecSource[i].PurchasePrice = Math.Round(decimal.Parse(mlstSpecSource[i].PurchasePriceBigUnit) / dcConvertionRate, Var.gSysParas.PriceDecimalPlaces).ToString();
                    }

                    if (mlstSpecSource[i].RetailPriceBigUnit != null && mlstSpecSource[i].RetailPriceBigUnit.Length > 0)
                    {
                        mlstSpecSource[i].RetailPrice = Math.Round(decimal.Parse(mlstSpecSource[i].RetailPriceBigUnit) / dcConvertionRate, Var.gSysParas.PriceDecimalPlaces).ToString();
                    }

                    if (mlstSpecSource[i].WholeSalePriceBigUnit != null && mlstSpecSource[i].WholeSalePriceBigUnit.Length > 0)
                    {
                        mlstSpecSource[i].WholeSalePrice = Math.Round(decimal.Parse(mlstSpecSource[i].WholeSalePriceBigUnit) / dcConvertionRate, Var.gSysParas.PriceDecimalPlaces).ToString();
                    }

                    if (mlstSpecSource[i].UDFPrice1BigUnit != null && mlstSpecSource[i].UDFPrice1BigUnit.Length > 0)
                    {
                        mlstSpecSource[i].UDFPrice1 = Math.Round(decimal.Parse(mlstSpecSource[i].UDFPrice1BigUnit) / dcConvertionRate, Var.gSysParas.PriceDecimalPlaces).ToString();
                    }

                    if (mlstSpecSource[i].UDFPrice2BigUnit != null && mlstSpecSource[i].UDFPrice2BigUnit.Length > 0)
                    {
                        mlstSpecSource[i].UDFPrice2 = Math.Round(decimal.Parse(mlstSpecSource[i].UDFPrice2BigUnit) / dcConvertionRate, Var.gSysParas.PriceDecimalPlaces).ToString();
                    }

                    if (mlstSpecSource[i].UDFPrice3BigUnit != null && mlstSpecSource[i].UDFPrice3BigUnit.Length > 0)
                    {
                        mlstSpecSource[i].UDFPrice3 = Math.Round(decimal.Parse(mlstSpecSource[i].UDFPrice3BigUnit) / dcConvertionRate, Var.gSysParas.PriceDecimalPlaces).ToString();
                    }

                    if (mlstSpecSource[i].UDFPrice4BigUnit != null && mlstSpecSource[i].UDFPrice4BigUnit.Length > 0)
                    {
                        mlstSpecSource[i].UDFPrice4 = Math.Round(decimal.Parse(mlstSpecSource[i].UDFPrice4BigUnit) / dcConvertionRate, Var.gSysParas.PriceDecimalPlaces).ToString();
                    }

                    if (mlstSpecSource[i].UDFPrice5BigUnit != null && mlstSpecSource[i].UDFPrice5BigUnit.Length > 0)
                    {
                        mlstSpecSource[i].UDFPrice5 = Math.Round(decimal.Parse(mlstSpecSource[i].UDFPrice5BigUnit) / dcConvertionRate, Var.gSysParas.PriceDecimalPlaces).ToString();
                    }
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Left-clicking a grid row's image lets the user pick a jpg/jpeg/png file. The file is
        /// shown as a thumbnail and also encoded into the row's small and big picture bytes.
        /// </summary>
        private void imgPicDatagrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            System.Drawing.Image img = null;

            try
            {
                // In VIEW mode the click is ignored, so pictures cannot be changed.
                if (mintOPType == Mode.OPType.VIEW) { return; }

                string strImageFile;

                Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();

                dlg.Filter = "图片|*.jpg;*.jpeg;*.png";

                if (dlg.ShowDialog() == true)
                {
                    strImageFile = dlg.FileName;

                    //显示图片到Image
                    BitmapImage bp = new BitmapImage();
                    bp.BeginInit();
                    bp.UriSource = new Uri(strImageFile);
                    // Decoding at 60 pixels wide keeps the thumbnail small in memory; with only
                    // the width set, WPF scales the height to keep the aspect ratio.
                    bp.DecodePixelWidth = 60;
                    bp.EndInit();

                    // The sender must be the grid's Image; its Tag holds the row's zero-based
                    // index as text.
                    Image thisImg = (Image)sender;
                    thisImg.Source = bp;

                    //保存Image到数据库
                    img = System.Drawing.Image.FromFile(strImageFile);

                    // A Tag that is not a number, or an index outside mlstSpecSource, throws; the
                    // catch reports it, and the thumbnail already shown stays on screen.
                    int intCurIndex = int.Parse(thisImg.Tag.ToString());

                    mlstSpecSource[intCurIndex].bytesPicSmall = GetPicData(img, strImageFile, false);
                    mlstSpecSource[intCurIndex].bytesPicBig = GetPicData(img, strImageFile, true);
                    // Marks the row so its picture is written on save, and flags that it now has a
                    // picture.
                    mlstSpecSource[intCurIndex].NeedToSavePic = true;
                    mlstSpecSource[intCurIndex].ExistedPic = 1;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                //释放资源
                if (img!=null)
                {
                    // Disposing in finally releases the image even after a failure;
                    // System.Drawing.Image.FromFile keeps the file locked until then.
                    img.Dispose();
                    img = null;
                }
            }
        }

        /// <summary>
        /// Clears NeedToSavePic on every spec row so already-saved pictures are not written again.
        /// A null list is skipped.
        /// </summary>
        private void ResetAfterSave() 
        {
            try
            {
                if (mlstSpecSource != null)
                {
                    SpecSourceClass thisRow;
                    for (int i = 0; i < mlstSpecSource.Count; i++)
                    {
                        thisRow = mlstSpecSource[i];
                        thisRow.NeedToSavePic = false;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Right-clicking a row's image copies the picture of the row above into this row.
        /// </summary>
        private void imgPicDatagrid_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (mintOPType == Mode.OPType.VIEW) { return; }

                Image thisImg = (Image)sender;
                int intCurIndex = int.Parse(thisImg.Tag.ToString());

                // Row 0 has no row above, so nothing happens.
                if (intCurIndex - 1 < 0)
                {
                    return;
                }

                // If the previous row has no bytes or is flagged as having no picture, nothing is
                // copied.
                if (mlstSpecSource[intCurIndex - 1].bytesPicSmall == null) { return; }                
                if (mlstSpecSource[intCurIndex - 1].ExistedPic == 0) { return; }

                // The arrays are assigned by reference, so both rows now share the same byte
                // arrays.
                mlstSpecSource[intCurIndex].bytesPicSmall = mlstSpecSource[intCurIndex-1].bytesPicSmall;
                mlstSpecSource[intCurIndex].bytesPicBig = mlstSpecSource[intCurIndex - 1].bytesPicBig;
                mlstSpecSource[intCurIndex].NeedToSavePic = true;
                mlstSpecSource[intCurIndex].ExistedPic = 1;

                //显示图片到thisImg
                PblFunction.ShowPicFromByteArray(thisImg, mlstSpecSource[intCurIndex].bytesPicSmall);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Removes a row's picture. The grid cell is reset to the placeholder first, and the row's
        /// data is cleared only if that reset succeeded.
        /// </summary>
        private void imgRemovePicDatagrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (mintOPType == Mode.OPType.VIEW) { return; }

                Image thisImg = (Image)sender;
                int intCurIndex = int.Parse(thisImg.Tag.ToString());

                bool blnSuccess = false;

                // Only negative indexes are filtered here. An index past the end fails inside
                // InitPicOnGrid, which returns false, so the row is left unchanged.
                if (intCurIndex<0)
                {
                    return;
                }

                blnSuccess = InitPicOnGrid(intCurIndex);

                if (blnSuccess)
                {
                    // ExistedPic 0 with NeedToSavePic true marks the picture for removal on save,
                    // while the null bytes drop the old data.
                    mlstSpecSource[intCurIndex].ExistedPic = 0;
                    mlstSpecSource[intCurIndex].NeedToSavePic = true;
                    mlstSpecSource[intCurIndex].bytesPicSmall = null;
                    mlstSpecSource[intCurIndex].bytesPicBig = null;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Finds the "imgPicDatagrid" element in column 0's cell template for the row at intIndex
        /// and shows the "AddPic" resource in it. Returns true only if every step succeeded; any
        /// exception is shown and false is returned.
        /// </summary>
        private bool InitPicOnGrid(int intIndex)
        {
            bool blnSuccess = false;
            try
            {
                // Column 0 must be a DataGridTemplateColumn; otherwise col is null, the FindName
                // call below throws, and the method returns false.
                DataGridTemplateColumn col = grdSpecs.Columns[0] as DataGridTemplateColumn;

                FrameworkElement elementToBind = grdSpecs.Columns[0].GetCellContent(grdSpecs.Items[intIndex]);

                Image thisImg = col.CellTemplate.FindName("imgPicDatagrid", elementToBind) as Image;

                // The placeholder is looked up in this control's own Resources.
                thisImg.Source = (ImageSource)Resources["AddPic"];
                thisImg.Visibility = System.Windows.Visibility.Visible;

                blnSuccess = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return blnSuccess;
        }

        private void btnAddSpec1_Click(object sender, RoutedEventArgs e)
        {
            // Each add button passes its group number so AddSpec knows which checkbox panel to
            // refresh.
            AddSpec(sender, 1);
        }

        /// <summary>
        /// Opens the spec editor modally for the spec type named in the button's Tag. If the dialog
        /// sets Var.NeedRefreshSpec_GoodsEdit, it then reloads the checkbox panel for that button's
        /// group.
        /// </summary>
        private void AddSpec(object sender, int intButtonNo)
        {
            try
            {
                string strCheckBoxText = (sender as Button).Tag.ToString();
                // The Tag is read as two '-' separated parts: the value at index 0 becomes the
                // flag and the value at index 1 the type ID.
                string strValueFlag = PblFunction.SeparateStr(strCheckBoxText, 0, '-');
                string strTypeID = PblFunction.SeparateStr(strCheckBoxText, 1, '-');

                // 如果是切换不同的子界面，返回在不同的子界面需要刷新的信息
                Var.NeedRefreshSpec_GoodsEdit = false;

                // The cast throws if the control is not hosted in a MainWindow; the catch below
                // reports it.
                MainWindow mw = (MainWindow)Window.GetWindow(this);

                SpecEditWindow wSpecEdit = new SpecEditWindow();
                wSpecEdit.Owner = mw;
                wSpecEdit.PassParameters(1, strValueFlag, strTypeID, null, null);
                // ShowDialog blocks until the editor closes, so the flag is read only after it has
                // had its chance to set it.
                wSpecEdit.ShowDialog();

                //要刷新
                if (Var.NeedRefreshSpec_GoodsEdit == true)
                {
                    switch (intButtonNo)
                    {
                        case 1:
                            RefreshSpec(wpCheckBoxGroup1, strValueFlag, strTypeID);
                            break;
                        case 2:
                            RefreshSpec(wpCheckBoxGroup2, strValueFlag, strTypeID);
                            break;
                        case 3:
                            RefreshSpec(wpCheckBoxGroup3, strValueFlag, strTypeID);
                            break;
                        // An unknown button number returns before the flag is cleared; only 1, 2
                        // and 3 are wired up.
                        default:
                            return;
                    }

                    // Reset after the refresh so the next dialog starts clean.
                    Var.NeedRefreshSpec_GoodsEdit = false;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void btnAddSpec2_Click(object sender, RoutedEventArgs e)
        {
            AddSpec(sender, 2);
        }

        private void btnAddSpec3_Click(object sender, RoutedEventArgs e)
        {
            AddSpec(sender, 3);
        }

        // 添加类型
        private void btnAddSpecType_Click(object sender, RoutedEventArgs e)
        {
            // Follows the same flag pattern as AddSpec. Var.NeedRefreshSpecType_GoodsEdit is
            // cleared, the spec-type dialog is shown modally, and the spec types are reloaded only
            // if the dialog set the flag.
            try
            {
                // 如果是切换不同的子界面，返回在不同的子界面需要刷新的信息
                Var.NeedRefreshSpecType_GoodsEdit = false;

                MainWindow mw = (MainWindow)Window.GetWindow(this);

                SpecTypeEditWindow wSpecTypeEdit = new SpecTypeEditWindow();
                wSpecTypeEdit.Owner = mw;
                wSpecTypeEdit.PassParameters(1, null, null);
                wSpecTypeEdit.ShowDialog();

                //要刷新
                if (Var.NeedRefreshSpecType_GoodsEdit == true)
                {
                    // Reloads the spec types with true, then clears the flag so the next dialog
                    // starts clean.
                    LoadSpecTypeFromDB(true);
                    Var.NeedRefreshSpecType_GoodsEdit = false;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// In VIEW mode this also hides the picture-remove image. In every mode it collapses
        /// txtSameUnitCost and its button.
        /// </summary>
        private void SetVisible(int intOPType)
        {
            try
            {
                if (intOPType==Mode.OPType.VIEW)
                {
                    imgRemovePic.Visibility = System.Windows.Visibility.Collapsed;
                    txtSameUnitCost.Visibility = System.Windows.Visibility.Collapsed;
                    btnSameUnitCost_MultiSpecs.Visibility = System.Windows.Visibility.Collapsed;
                }
                else
                {
                    txtSameUnitCost.Visibility = System.Windows.Visibility.Collapsed;
                    btnSameUnitCost_MultiSpecs.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);                
            }
        }

        /// <summary>
        /// Entry point that prepares the form for a mode. It sets the save button text, closes the
        /// connection, and applies visibility and warehouses. MODIFY and VIEW load the goods and
        /// then its multi-spec or single-spec data; any other mode is treated as a new goods.
        /// </summary>
        public void ReceiveData(int intOPType, string strGoodsID = null)
        {
            try
            {
                // Stored first, because the grid picture handlers test mintOPType to block edits
                // in VIEW mode.
                mintOPType = intOPType;
                SysFunction.SetSaveButtonContent(btnSave, intOPType);
                MysqlClass.CloseCnn();

                SetVisible(intOPType);
                LoadWarehouse(intOPType, false);

                if (mintOPType == Mode.OPType.MODIFY || mintOPType == Mode.OPType.VIEW)
                {
                    //编辑或查看
                    mstrCurGoodsID = strGoodsID;
                    LoadGoodsInfoFromDB(strGoodsID, false);
                    SetVisibleForSpecAndUnit();

                    // mstrCurGroupID is tested only after the goods load above, so a non-empty
                    // group ID found there selects the multi-spec path.
                    if (mstrCurGroupID != null && mstrCurGroupID.Length > 0)
                    {//是多规格
                        // The multi-spec rows are loaded from the database first, then the initial
                        // data for the same group and unit.
                        LoadMultiSpecsForEditFromDB(mstrCurGroupID, cboSmallUnit.Text, false);
                        LoadInitialDataMultiSpec(intOPType, mstrCurGroupID, cboSmallUnit.Text);
                    }
                    else
                    {//是单规格
                        LoadInitialDataSingleSpec(intOPType, strGoodsID, cboSmallUnit.Text);
                    }
                }
                else
                {
                    //新增
                    SetVisibleForSpecAndUnit();
                    // A new goods always starts on the single-spec path, with no goods ID.
                    LoadInitialDataSingleSpec(intOPType, null, cboSmallUnit.Text);
                }

                // Permission runs last, after all loading.
                Permission();                
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // Runs even after an error: it clears the single-spec picture flag so nothing set
                // during loading is treated as a pending picture change, and it closes the
                // connection again.
                mblnNeedToSavePicSingleSpec = false;
                MysqlClass.CloseCnn();
            }
        }
    }
}
