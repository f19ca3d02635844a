/*
 * A WPF control that creates, edits, views, prints and exports a price quotation kept in the sq
 * and sq_detail tables. The host calls ReceiveData with a mode. For an existing quotation it loads
 * the header, rows and stored totals, then fingerprints the form so NeedSave can spot later edits.
 * Rows in mcolGoodsChose are found by SN: AddToCart appends goods, and focus-gated TextChanged
 * handlers recompute the matching row before UpdateTotalQtyAmount refreshes the footer. Save
 * writes header and rows in one transaction, committing or rolling back in its finally block.
 * HandlePrint saves when needed before passing the id to ExcelHelper.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections.ObjectModel;
using MySql.Data.MySqlClient;
using System.Windows.Media.Animation;
using seltalor.MyClass;
using System.Windows.Resources;
using System.IO;

namespace seltalor.Sale
{
    /// <summary>
    /// Interaction logic for sq.xaml
    /// </summary>
    public partial class Sq : UserControl
    {
        /// <summary>
        /// Both fields are static, so every Sq instance shares the current quotation id and the
        /// operation mode. ReceiveData sets mstrCurQuotationID for MODIFY and VIEW, and HandlePrint
        /// sets it after a new quotation is saved. SaveSQ's update, the reload after a save and the
        /// print call all read it.
        /// </summary>
        public static string mstrCurQuotationID = null;
        /// <summary>
        /// Operation mode from Mode.OPType (ADD, MODIFY or VIEW), set only by ReceiveData and -1
        /// until then. Save, SaveSQ, SaveDetail, row removal, LoadDetail's row locking and
        /// HandlePrint all branch on it.
        /// </summary>
        public static int mintOPType = -1;
        /// <summary>
        /// Full customer list filled by LoadCustomers. cboCustomer_KeyUp builds filtered copies
        /// from it and rebinds to it again when the search text is cleared.
        /// </summary>
        ObservableCollection<CustomerClass> mcolCustomers = new ObservableCollection<CustomerClass>();
        /// <summary>
        /// Rows bound to grd. Handlers find a row by its SN, which only grows between resets. RowNo
        /// is the displayed position and is renumbered 1..n after adds and removals, so the two
        /// differ once a row has been removed.
        /// </summary>
        ObservableCollection<GoodsChoseClass> mcolGoodsChose = new ObservableCollection<GoodsChoseClass>();
        /// <summary>
        /// Rows removed in MODIFY that already exist in sq_detail (DetailID set). SaveDetail
        /// deletes them by row_id. The list is emptied when LoadDetail reloads and after a
        /// successful save.
        /// </summary>
        ObservableCollection<GoodsChoseClass> mcolGoodsRemove = new ObservableCollection<GoodsChoseClass>();

        /// <summary>
        /// Positions in grd.Columns used to show or hide columns by index, so they must match the
        /// grid's column order. The discounted price column is the one right after the discount
        /// rate column (11 + 1 = 12).
        /// </summary>
        private const int GRID_INDEX_PURCHASE_PRICE = 9;
        private const int GRID_INDEX_DISCOUNT_RATE = 11;
        private const int GRID_INDEX_DISCOUNTED_PRICE = GRID_INDEX_DISCOUNT_RATE + 1;
        private const int GRID_INDEX_UDF1 = 15;

        /// <summary>
        /// Set by AddToCart and read by SelectGoods after the goods dialog closes. This lets totals
        /// be recomputed once for the whole selection instead of once per added goods.
        /// </summary>
        private bool mblnNeedToRefreshTotalQTY = false;
        /// <summary>
        /// Last SN handed out. InitCtrls, LoadDetail and ClearData reset it to 0, and each loaded
        /// or added row increments it. SNs therefore restart at 1 after every reset and never
        /// repeat between resets.
        /// </summary>
        private int mintSN = 0;

        /// <summary>
        /// Focus guards for the TextChanged handlers. Each handler returns at once unless its flag
        /// is true, so only text typed while the matching box is focused drives recalculation.
        /// Values written from code into the other boxes of a row don't start another round of
        /// recalculation. The GotFocus handlers set these flags and the LostFocus handlers clear
        /// them.
        /// </summary>
        private bool mblnGotFocusQty = false;
        private bool mblnGotFocusUnitPrice = false;
        private bool mblnGotFocusDicountRate = false;
        private bool mblnGotFocusDisPrice = false;
        private bool mblnGotFocusAmount = false;
        private bool mblnGotFocusTotalDisAmount = false;
        private bool mblnGotFocusRateForWhole = false;
        
        /// <summary>
        /// Fingerprints from GetFlagForNeedSave. The old one is taken right after a quotation is
        /// loaded or saved. NeedSave computes a new one and compares the two, so any change in a
        /// hashed field counts as unsaved.
        /// </summary>
        private string mstrOldFlagForNeedSave = null;
        private string mstrNewFlagForNeedSave = null;

        /// <summary>
        /// Builds the XAML tree, then fills the combo boxes and binds the grid, loads customers,
        /// and updates the UDF column titles starting at GRID_INDEX_UDF1. The form has no mode
        /// until the host calls ReceiveData. Any exception is shown in a message box instead of
        /// being thrown to the caller.
        /// </summary>
        public Sq()
        {
            try
            {
                InitializeComponent();

                InitCtrls();
                LoadCustomers();
                SysFunction.UpdateUDFTitle(grd, GRID_INDEX_UDF1);
            }
            catch (Exception er)
            {
                MessageBox.Show(er.Message);
            }
        }

        /// <summary>
        /// True only when the user has quotation add, edit or admin rights and the mode isn't VIEW.
        /// Example: a user with SqEdit = 1 who opens a quotation in VIEW gets false, so the editing
        /// buttons are hidden.
        /// </summary>
        private bool CanAddEdit(int intOPType)
        {
            if (Var.gUser.SqAdd == 1 || Var.gUser.SqEdit == 1 || Var.gUser.IsAdmin == 1)
            {
                if (intOPType != Mode.OPType.VIEW)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Shows or hides controls by user rights and mode. ReceiveData calls it after setting
        /// mintOPType. Without edit rights, the goods and save buttons are Hidden, which keeps
        /// their layout space, while the discount sync checkbox is collapsed. Print, preview,
        /// printer settings and export are collapsed unless the user has SqPrint or admin rights.
        /// </summary>
        private void Permission(int intOPType)
        {
            try
            {
                if (CanAddEdit(intOPType))
                {
                    btnSelectGoods.Visibility = Visibility.Visible;
                    btnSave.Visibility = Visibility.Visible;
                }
                else
                {
                    btnSelectGoods.Visibility = Visibility.Hidden;
                    btnSave.Visibility = Visibility.Hidden;
                    chkSynDiscountRate.Visibility = Visibility.Collapsed; 
                }

                if (Var.gUser.SqPrint == 1 || Var.gUser.IsAdmin == 1)
                {
                    btnPreview.Visibility = Visibility.Visible;
                    btnPrint.Visibility = Visibility.Visible;
                    btnPrinterSettings.Visibility = Visibility.Visible;
                    btnExport.Visibility = Visibility.Visible;
                }
                else
                {
                    btnPreview.Visibility = Visibility.Collapsed;
                    btnPrint.Visibility = Visibility.Collapsed;
                    btnPrinterSettings.Visibility = Visibility.Collapsed;
                    btnExport.Visibility = Visibility.Collapsed;
                }

                if (Var.gUser.ViewCost == 1 || Var.gUser.IsAdmin == 1)
                {
                    grd.Columns[GRID_INDEX_PURCHASE_PRICE].Visibility = Visibility.Collapsed;
                }
                else
                {
                    grd.Columns[GRID_INDEX_PURCHASE_PRICE].Visibility = Visibility.Collapsed;
                }

                // The invoice type panel is shown only when the current language id is 0. Save
                // asks for an invoice type only while this panel is visible and stores -1
                // otherwise.
                if (Var.gintCurLanguageID == 0)
                {
                    spInvoiceType.Visibility = Visibility.Visible;
                }
                else
                {
                    spInvoiceType.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception er)
            {
                MessageBox.Show(er.Message);
            }
        }

        /// <summary>
        /// Fills mcolCustomers and cboCustomer through SysFunction, then clears
        /// Var.NeedRefreshCustomer_SQ. uc_Loaded reloads the list whenever that flag has been set
        /// again.
        /// </summary>
        private void LoadCustomers()
        {
            try
            {
                SysFunction.LoadCustomerToCol(mcolCustomers, cboCustomer, false , false, true);

                Var.NeedRefreshCustomer_SQ = false;
            }
            catch (Exception er)
            {
                MessageBox.Show(er.Message);
            }            
        }

        /// <summary>
        /// Resets the form to a blank quotation. It clears the rows and SN, loads delivery and
        /// invoice types from their tables, and restores this user's last delivery type and tax
        /// rate from the local config, with defaults of 1 and "13". Save writes both values back
        /// after a commit. Setting the grid's ItemsSource to null and then to mcolGoodsChose
        /// rebinds the grid to the emptied list.
        /// </summary>
        private void InitCtrls()
        {
            string strSQL = null;

            try
            {
                this.mintSN = 0;
                this.mcolGoodsChose.Clear();

                this.spIncludeTax.Visibility = Visibility.Collapsed;

                // CloseCnn runs before the combo loads and again in finally. This is the same
                // bracketing that the other database methods in this class use.
                MysqlClass.CloseCnn();

                strSQL = "select id,note from delivery_type order by id";
                SysFunction.cboLoadFromDB(this.cboDeliveryType, strSQL, true);

                strSQL = "select id,note from invoice_type order by id";
                SysFunction.cboLoadFromDB(this.cboInvoiceType, strSQL, true);

                // Status is bound to Var.glstPriceQuoteStatus. Save reads the selected status only
                // outside ADD, and ReceiveData hides the combo in ADD.
                this.cboStatus.ItemsSource = Var.glstPriceQuoteStatus;

                this.cboDeliveryType.SelectedValue = Var.giniLocalConfig.ReadInt("delivery_type", Var.gUser.UserID.ToString(), 1);
                this.txtTaxRate.Text = Var.giniLocalConfig.ReadString("tax_rate", Var.gUser.UserID.ToString(), "13");

                UserClass.cboLoadEmployers(this.cboSales, true);
                // The current user is preselected as salesperson, and the voucher date defaults to
                // now. LoadSP overwrites both when an existing quotation is opened.
                this.cboSales.SelectedValue = Var.gUser.UserID;                
                this.dateVoucher.SelectedDate = DateTime.Now;

                // The per-row discount columns and the sync checkbox appear only when the
                // EnabledSingleRowDiscount setting is on. The row handlers use DiscountRate either
                // way, and AddToCart starts it at 100, so with the columns hidden the prices stay
                // undiscounted.
                if (Var.gSysParas.EnabledSingleRowDiscount == true)
                {
                    this.grd.Columns[GRID_INDEX_DISCOUNT_RATE].Visibility = Visibility.Visible;
                    this.grd.Columns[GRID_INDEX_DISCOUNTED_PRICE].Visibility = Visibility.Visible;
                    this.chkSynDiscountRate.Visibility = Visibility.Visible; 
                }
                else
                {
                    this.grd.Columns[GRID_INDEX_DISCOUNT_RATE].Visibility = Visibility.Collapsed;
                    this.grd.Columns[GRID_INDEX_DISCOUNTED_PRICE].Visibility = Visibility.Collapsed;
                    this.chkSynDiscountRate.Visibility = Visibility.Collapsed; 
                }

                this.grd.ItemsSource = null;
                this.grd.ItemsSource = this.mcolGoodsChose;  
            }
            catch (Exception er)
            {
                MessageBox.Show(er.Message);
            }
            finally
            {
                MysqlClass.CloseCnn();
            }
        }

        /// <summary>
        /// Replaces the grid rows with the sq_detail rows of quotation strID, in row_id order.
        /// blnNeedCloseCnn lets a caller skip the CloseCnn calls before and after. Each row gets a
        /// fresh SN from 1, DetailID from row_id and IsNewAdded false, so SaveDetail later updates
        /// these rows instead of inserting them.
        /// </summary>
        private void LoadDetail(string strID, bool blnNeedCloseCnn = true)
        {
            MySqlDataReader mysqlDataReader = null;
            GoodsChoseClass goodsChoseClass = null;

            try
            {
                if (blnNeedCloseCnn == true)
                {
                    MysqlClass.CloseCnn();
                }

                // Both lists are emptied, so a reload after a save starts with no pending
                // removals.
                this.mcolGoodsChose.Clear();
                this.mcolGoodsRemove.Clear();

                // The goods.owner_id filter keeps only goods of the current owner. The inner join
                // drops detail rows whose goods record is missing. The goods UDF columns are read
                // under the goods_udf1..5 aliases.
                MySqlCommand mysqlCommand = new MySqlCommand("select sq_detail.*, goods.goods_code,goods.model,goods.spec,goods.goods_name, goods.udf1 as goods_udf1,goods.udf2 as goods_udf2,goods.udf3 as goods_udf3,goods.udf4 as goods_udf4,goods.udf5 as goods_udf5, unit_s.unit_id as small_unit_id, unit_s.unit_name as small_unit_name, unit_b.unit_id as big_unit_id,unit_b.unit_name as big_unit_name, brand.brand_name,goods.enabled_double_units,goods.unit_conversion_rate  from  goods  left join unit as unit_s on unit_s.unit_id=goods.small_unit_id  left join unit as unit_b on unit_b.unit_id=goods.big_unit_id  left join brand on brand.brand_id=goods.brand_id  inner join sq_detail on sq_detail.goods_id=goods.goods_id  where sq_detail.sqid=@sqid and goods.owner_id = @owner_id order by sq_detail.row_id", MysqlClass.Connection);
                mysqlCommand.Parameters.AddWithValue("@sqid", strID);
                mysqlCommand.Parameters.AddWithValue("@owner_id", Var.gstrOwnerID);
                mysqlDataReader = mysqlCommand.ExecuteReader();
                this.mintSN = 0;
                while (mysqlDataReader.Read())
                {
                    goodsChoseClass = new GoodsChoseClass();
                    this.mintSN++;

                    goodsChoseClass.DetailID = mysqlDataReader["row_id"].ToString();
                    goodsChoseClass.SN = this.mintSN.ToString();
                    goodsChoseClass.RowNo = this.mintSN.ToString();

                    goodsChoseClass.GoodsID = mysqlDataReader["goods_id"].ToString();
                    // SNAndGoodsID joins SN and goods id with '-'; for example SN 3 and goods 105
                    // give "3-105". imgSwitchUnit_MouseLeftButtonDown splits it back at the '-'.
                    goodsChoseClass.SNAndGoodsID = this.mintSN.ToString() + "-" + goodsChoseClass.GoodsID;

                    goodsChoseClass.BrandName = mysqlDataReader["brand_name"].ToString();
                    goodsChoseClass.GoodsCode = mysqlDataReader["goods_code"].ToString();
                    goodsChoseClass.GoodsName = mysqlDataReader["goods_name"].ToString();
                    goodsChoseClass.Model = mysqlDataReader["model"].ToString();
                    goodsChoseClass.Spec = mysqlDataReader["spec"].ToString();

                    goodsChoseClass.SmallUnitID = mysqlDataReader["small_unit_id"].ToString();
                    goodsChoseClass.SmallUnitName = mysqlDataReader["small_unit_name"].ToString();
                    // Goods without double units get no big unit and a conversion rate of 1.
                    // Otherwise the stored rate is rounded to ConversationRateDecimalPlaces.
                    if (int.Parse(mysqlDataReader["enabled_double_units"].ToString()) == 0)
                    {
                        goodsChoseClass.EnabledDoubleUnits = false;
                        goodsChoseClass.BigUnitID = null;
                        goodsChoseClass.BigUnitName = null;
                        goodsChoseClass.UnitConversionRate = 1;
                    }
                    else
                    {
                        goodsChoseClass.EnabledDoubleUnits = true;

                        goodsChoseClass.BigUnitID = mysqlDataReader["big_unit_id"].ToString();
                        goodsChoseClass.BigUnitName = mysqlDataReader["big_unit_name"].ToString();
                        goodsChoseClass.UnitConversionRate = Math.Round(decimal.Parse(mysqlDataReader["unit_conversion_rate"].ToString()), Var.gSysParas.ConversationRateDecimalPlaces);
                    }

                    // The stored unit decides which unit the row shows. A unit id equal to the
                    // small unit means small, and any other id is treated as the big unit.
                    // UnsingSmallUnit is passed on later to the purchase and sale price lookups.
                    goodsChoseClass.UnitID = mysqlDataReader["unit_id"].ToString();
                    if (goodsChoseClass.UnitID.Equals(goodsChoseClass.SmallUnitID))
                    {
                        goodsChoseClass.UnitName = goodsChoseClass.SmallUnitName;
                        goodsChoseClass.UnsingSmallUnit = true;
                    }
                    else
                    {
                        goodsChoseClass.UnitName = goodsChoseClass.BigUnitName;
                        goodsChoseClass.UnsingSmallUnit = false;
                    }                    

                    // Stored numbers are rounded to the configured decimal places and kept as
                    // strings, and the edit handlers parse these strings back, so they must stay
                    // parseable. The discount rate always uses 2 places. Example: a stored qty of
                    // 2.5000 with QtyDecimalPlaces 2 becomes "2.50".
                    goodsChoseClass.QTY = Math.Round(decimal.Parse(mysqlDataReader["qty"].ToString()), Var.gSysParas.QtyDecimalPlaces).ToString();
                    goodsChoseClass.UnitPrice = Math.Round(decimal.Parse(mysqlDataReader["unit_price"].ToString()), Var.gSysParas.PriceDecimalPlaces).ToString();
                    goodsChoseClass.DiscountRate = Math.Round(decimal.Parse(mysqlDataReader["discount_rate"].ToString()), 2).ToString();
                    goodsChoseClass.PriceAfterDiscount = Math.Round(decimal.Parse(mysqlDataReader["price_after_discount"].ToString()), Var.gSysParas.PriceDecimalPlaces).ToString();
                    goodsChoseClass.Amount = Math.Round(decimal.Parse(mysqlDataReader["amount"].ToString()), Var.gSysParas.AmountDecimalPlaces).ToString();

                    goodsChoseClass.Remark = mysqlDataReader["remark"].ToString();

                    // A null UDF value leaves the row's UDF property untouched instead of setting
                    // it to an empty string.
                    if ((mysqlDataReader["goods_udf1"] is DBNull) == false)
                    {
                        goodsChoseClass.UDF1 = mysqlDataReader["goods_udf1"].ToString();
                    }
                    if ((mysqlDataReader["goods_udf2"] is DBNull) == false)
                    {
                        goodsChoseClass.UDF2 = mysqlDataReader["goods_udf2"].ToString();
                    }
                    if ((mysqlDataReader["goods_udf3"] is DBNull) == false)
                    {
                        goodsChoseClass.UDF3 = mysqlDataReader["goods_udf3"].ToString();
                    }
                    if ((mysqlDataReader["goods_udf4"] is DBNull) == false)
                    {
                        goodsChoseClass.UDF4 = mysqlDataReader["goods_udf4"].ToString();
                    }
                    if ((mysqlDataReader["goods_udf5"] is DBNull) == false)
                    {
                        goodsChoseClass.UDF5 = mysqlDataReader["goods_udf5"].ToString();
                    }

                    // Rows are read-only in VIEW. The unit switch icon is shown only on editable
                    // rows whose goods have double units.
                    goodsChoseClass.IsEnabled = !(mintOPType == (Mode.OPType.VIEW));
                    goodsChoseClass.IsNewAdded = false;

                    if (goodsChoseClass.EnabledDoubleUnits == true && goodsChoseClass.IsEnabled == true)
                    {
                        goodsChoseClass.IsVisibleForSwitchUnitIcon = true;
                    }
                    else
                    {
                        goodsChoseClass.IsVisibleForSwitchUnitIcon = false;
                    }

                    this.mcolGoodsChose.Add(goodsChoseClass);
                }

                // The reader is closed here, before UpdateLatestPurchasePrice runs, because a
                // MySqlConnection allows only one open data reader at a time. The finally block
                // repeats the same check for the error path.
                if (mysqlDataReader != null)
                {
                    if (mysqlDataReader.IsClosed == false)
                    {
                        mysqlDataReader.Close();
                    }
                    mysqlDataReader = null;
                }

                UpdateLatestPurchasePrice();
            }
            catch (Exception er)
            {
                MessageBox.Show(er.Message);
            }
            finally
            {
                if (mysqlDataReader != null)
                {
                    if (mysqlDataReader.IsClosed == false)
                    {
                        mysqlDataReader.Close();
                    }
                    mysqlDataReader = null;
                }

                if (blnNeedCloseCnn == true)
                {
                    MysqlClass.CloseCnn();
                }
            }
        }

        /// <summary>
        /// Sets LatestPurchasePrice on every row from the goods id, the current unit and the
        /// small-unit flag. AddToCart sets the same value for a single new row, and switching units
        /// does not refresh it.
        /// </summary>
        private void UpdateLatestPurchasePrice()
        {
            int i = 0;

            try
            {
                for (i = 0; i < this.mcolGoodsChose.Count; i++)
                {
                    this.mcolGoodsChose[i].LatestPurchasePrice = SysFunction.GetLatestPurchasePrice(this.mcolGoodsChose[i].GoodsID,
                        this.mcolGoodsChose[i].UnitID, this.mcolGoodsChose[i].UnsingSmallUnit);
                }
            }
            catch (Exception er)
            {
                MessageBox.Show(er.Message);
            }
        }

        /// <summary>
        /// Loads the quotation header into the form controls. Tax rate and invoice type are read
        /// only when included_tax is 1; otherwise the checkbox is cleared and those controls keep
        /// their current values. When no sq row matches, the customer and address ids stay null.
        /// </summary>
        private void LoadSP(string strID, bool blnNeedCloseCnn = true)
        {
            string strCustomerID = null;
            string strAddrID = null;
            MySqlDataReader mysqlDataReader = null;

            try
            {
                if (blnNeedCloseCnn == true)
                {
                    MysqlClass.CloseCnn();
                }

                MySqlCommand mysqlCommand = new MySqlCommand("select *  from sq  where sqid=@sqid", MysqlClass.Connection);
                mysqlCommand.Parameters.AddWithValue("@sqid", strID);
                mysqlDataReader = mysqlCommand.ExecuteReader();
                if (mysqlDataReader.Read())
                {
                    this.txtVoucherNo.Text = mysqlDataReader["voucher_no"].ToString();
                    strCustomerID = mysqlDataReader["customer_id"].ToString();
                    strAddrID = mysqlDataReader["customer_address_id"].ToString();

                    this.cboSales.SelectedValue = mysqlDataReader["sales_id"].ToString();
                    this.cboDeliveryType.SelectedValue = mysqlDataReader["delivery_type_id"].ToString();
                    this.cboStatus.SelectedValue= mysqlDataReader["status_id"].ToString();

                    this.dateVoucher.SelectedDate = Convert.ToDateTime(mysqlDataReader["voucher_date"]);

                    this.txtDesc.Text = mysqlDataReader["description"].ToString();

                    if (int.Parse(mysqlDataReader["included_tax"].ToString()) == 1)
                    {
                        this.chkIncludeTax.IsChecked = true;
                        this.txtTaxRate.Text = mysqlDataReader["tax_rate"].ToString();
                        this.cboInvoiceType.SelectedValue = mysqlDataReader["invoice_type"].ToString();
                    }
                    else
                    {
                        this.chkIncludeTax.IsChecked = false;
                    }
                }

                if (mysqlDataReader != null)
                {
                    if (mysqlDataReader.IsClosed == false)
                    {
                        mysqlDataReader.Close();
                    }
                    mysqlDataReader = null;
                }

                // Customer and address are applied only after the reader is closed. The address id
                // is set after cboLoadCustomerAddr has filled the list, because SelectedValue can
                // only select an item that already exists.
                this.cboCustomer.SelectedValue = strCustomerID;
                CustomerClass.cboLoadCustomerAddr(this.cboCustomerAddr, strCustomerID, false);
                this.cboCustomerAddr.SelectedValue = strAddrID;
            }
            catch (Exception er)
            {
                MessageBox.Show(er.Message);
            }
            finally
            {
                if (mysqlDataReader != null)
                {
                    if (mysqlDataReader.IsClosed == false)
                    {
                        mysqlDataReader.Close();
                    }
                    mysqlDataReader = null;
                }

                if (blnNeedCloseCnn == true)
                {
                    MysqlClass.CloseCnn();
                }
            }
        }

        /// <summary>
        /// Copies the stored totals of quotation strID into the footer boxes, each rounded to its
        /// configured decimal places. ReceiveData calls it after the header and rows have been
        /// loaded. The tax fees box is not filled here.
        /// </summary>
        private void LoadAmount(string strID, bool blnNeedCloseCnn = true)
        {
            MySqlDataReader mysqlDataReader = null;

            try
            {
                if (blnNeedCloseCnn == true)
                {
                    MysqlClass.CloseCnn();
                }

                MySqlCommand mysqlCommand = new MySqlCommand("select * from sq  where sqid=@sqid", MysqlClass.Connection);
                mysqlCommand.Parameters.AddWithValue("@sqid", strID);
                mysqlDataReader = mysqlCommand.ExecuteReader();
                if (mysqlDataReader.Read())
                {
                    this.txtTotalQty.Text = Math.Round(decimal.Parse(mysqlDataReader["total_qty"].ToString()), Var.gSysParas.QtyDecimalPlaces).ToString();
                    this.txtSubtotal.Text = Math.Round(decimal.Parse(mysqlDataReader["subtotal"].ToString()), Var.gSysParas.AmountDecimalPlaces).ToString();
                    this.txtOtherFees.Text = Math.Round(decimal.Parse(mysqlDataReader["other_fees"].ToString()), Var.gSysParas.AmountDecimalPlaces).ToString();
                    this.txtTotalAmount.Text = Math.Round(decimal.Parse(mysqlDataReader["total_amount"].ToString()), Var.gSysParas.AmountDecimalPlaces).ToString();
                    this.txtTotalAmountAfterDiscount.Text = Math.Round(decimal.Parse(mysqlDataReader["total_amount_after_discount"].ToString()), Var.gSysParas.AmountDecimalPlaces).ToString(); 
                }
            }
            catch (Exception er)
            {
                MessageBox.Show(er.Message);
            }
            finally
            {
                if (mysqlDataReader != null)
                {
                    if (mysqlDataReader.IsClosed == false)
                    {
                        mysqlDataReader.Close();
                    }
                    mysqlDataReader = null;
                }

                if (blnNeedCloseCnn == true)
                {
                    MysqlClass.CloseCnn();
                }
            }
        }

        /// <summary>
        /// Appends one row for strGoodsID. It returns false when the user declines a duplicate or
        /// an exception is caught. A new row starts in the small unit with quantity 1 and discount
        /// rate 100. Its price is the customer's sale price, or the goods' retail price when no
        /// customer is selected. Totals are not recomputed here; the flag set at the end makes
        /// SelectGoods do it once the dialog closes.
        /// </summary>
        public bool AddToCart(string strGoodsID)
        {
            bool bln = false;
            MySqlDataReader mysqlDataReader = null;
            GoodsChoseClass goodsChoseClass = null;
            string strUnitPrice = null;

            try
            {
                // A goods id already in the grid asks for confirmation. No cancels the add. Yes
                // stops the search, and a second row for the same goods is added.
                for (int i = 0; i < this.mcolGoodsChose.Count; i++)
                {
                    if (this.mcolGoodsChose[i].GoodsID.Equals(strGoodsID) == true)
                    {
                        if (MessageBox.Show(PblFunction.ReadTextFromLanguage("30212") + "\n" + PblFunction.ReadTextFromLanguage("30213")
                            + this.mcolGoodsChose[i].GoodsCode + "\n" + PblFunction.ReadTextFromLanguage("10072") + this.mcolGoodsChose[i].GoodsName, PblFunction.ReadTextFromLanguage("30021"), MessageBoxButton.YesNo) == MessageBoxResult.No)
                        {
                            return false;
                        }

                        break;
                    }
                }

                MysqlClass.CloseCnn();

                // Unlike LoadDetail, this query has no owner filter and reads the goods UDF
                // columns under their own names, udf1..5.
                MySqlCommand mysqlCommand = new MySqlCommand("select goods.*, unit_s.unit_id as small_unit_id, unit_s.unit_name as small_unit_name, unit_b.unit_id as big_unit_id,unit_b.unit_name as big_unit_name, brand.brand_name  from  goods  left join unit as unit_s on unit_s.unit_id=goods.small_unit_id  left join unit as unit_b on unit_b.unit_id=goods.big_unit_id  left join brand on brand.brand_id=goods.brand_id  where goods_id=@goods_id", MysqlClass.Connection);
                mysqlCommand.Parameters.AddWithValue("@goods_id", strGoodsID);
                mysqlDataReader = mysqlCommand.ExecuteReader();
                if (mysqlDataReader.Read())
                {
                    goodsChoseClass = new GoodsChoseClass();
                    // A fresh SN is taken for every added row, so SNs stay unique among rows
                    // created since the last reset. DetailID null together with IsNewAdded true
                    // makes SaveDetail insert the row.
                    this.mintSN++;

                    goodsChoseClass.DetailID = null;
                    goodsChoseClass.SN = this.mintSN.ToString();
                    goodsChoseClass.GoodsID = strGoodsID;
                    goodsChoseClass.SNAndGoodsID = this.mintSN.ToString() + "-" + strGoodsID;

                    goodsChoseClass.BrandName = mysqlDataReader["brand_name"].ToString();
                    goodsChoseClass.GoodsCode = mysqlDataReader["goods_code"].ToString();
                    goodsChoseClass.GoodsName = mysqlDataReader["goods_name"].ToString();
                    goodsChoseClass.Model = mysqlDataReader["model"].ToString();
                    goodsChoseClass.Spec = mysqlDataReader["spec"].ToString();
                    goodsChoseClass.Remark = mysqlDataReader["remark"].ToString();
                    goodsChoseClass.SmallUnitID = mysqlDataReader["small_unit_id"].ToString();
                    goodsChoseClass.SmallUnitName = mysqlDataReader["small_unit_name"].ToString();
                    if (int.Parse(mysqlDataReader["enabled_double_units"].ToString()) == 0)
                    {
                        goodsChoseClass.EnabledDoubleUnits = false;
                        goodsChoseClass.BigUnitID = null;
                        goodsChoseClass.BigUnitName = null;
                        goodsChoseClass.UnitConversionRate = 1;
                    }
                    else
                    {
                        goodsChoseClass.EnabledDoubleUnits = true;

                        goodsChoseClass.BigUnitID = mysqlDataReader["big_unit_id"].ToString();
                        goodsChoseClass.BigUnitName = mysqlDataReader["big_unit_name"].ToString();
                        goodsChoseClass.UnitConversionRate = Math.Round(decimal.Parse(mysqlDataReader["unit_conversion_rate"].ToString()), Var.gSysParas.ConversationRateDecimalPlaces);
                    }

                    if ((mysqlDataReader["udf1"] is DBNull) == false)
                    {
                        goodsChoseClass.UDF1 = mysqlDataReader["udf1"].ToString();
                    }
                    if ((mysqlDataReader["udf2"] is DBNull) == false)
                    {
                        goodsChoseClass.UDF2 = mysqlDataReader["udf2"].ToString();
                    }
                    if ((mysqlDataReader["udf3"] is DBNull) == false)
                    {
                        goodsChoseClass.UDF3 = mysqlDataReader["udf3"].ToString();
                    }
                    if ((mysqlDataReader["udf4"] is DBNull) == false)
                    {
                        goodsChoseClass.UDF4 = mysqlDataReader["udf4"].ToString();
                    }
                    if ((mysqlDataReader["udf5"] is DBNull) == false)
                    {
                        goodsChoseClass.UDF5 = mysqlDataReader["udf5"].ToString();
                    }

                    goodsChoseClass.UnitID = goodsChoseClass.SmallUnitID;
                    goodsChoseClass.UnitName = goodsChoseClass.SmallUnitName;
                    goodsChoseClass.UnsingSmallUnit = true;
                    // Quantity starts at 1, rounded to QtyDecimalPlaces; with two places this
                    // gives "1.00".
                    goodsChoseClass.QTY = Math.Round(decimal.Parse("1.000000"), Var.gSysParas.QtyDecimalPlaces).ToString();

                    goodsChoseClass.IsEnabled = true;
                    goodsChoseClass.IsNewAdded = true;

                    if (goodsChoseClass.EnabledDoubleUnits == true && goodsChoseClass.IsEnabled == true)
                    {
                        goodsChoseClass.IsVisibleForSwitchUnitIcon = true;
                    }
                    else
                    {
                        goodsChoseClass.IsVisibleForSwitchUnitIcon = false;
                    }

                    // With no customer selected, the retail price is used, falling back to "0"
                    // when it is null or empty. In both branches the reader is closed before
                    // GetSalePrice and GetLatestPurchasePrice run, since the connection allows
                    // only one open reader.
                    if (this.cboCustomer.SelectedValue == null)
                    {
                        if ((mysqlDataReader["retail_price"] is DBNull) == true || mysqlDataReader["retail_price"].ToString().Length <= 0)
                        {
                            strUnitPrice = "0";
                        }
                        else
                        {
                            strUnitPrice = mysqlDataReader["retail_price"].ToString();
                        }

                        goodsChoseClass.UnitPrice = strUnitPrice;

                        if (mysqlDataReader != null && mysqlDataReader.IsClosed == false)
                        {
                            mysqlDataReader.Close();
                        }
                    }
                    else
                    {
                        if (mysqlDataReader != null && mysqlDataReader.IsClosed == false)
                        {
                            mysqlDataReader.Close();
                        }

                        goodsChoseClass.UnitPrice = CustomerClass.GetSalePrice(this.cboCustomer.SelectedValue.ToString(), strGoodsID, goodsChoseClass.UnitID, true);
                    }
                    // An empty price becomes zero at PriceDecimalPlaces. Any other price is parsed
                    // and rounded, so a non-numeric price throws, the goods is not added, and the
                    // catch shows the message.
                    if (goodsChoseClass.UnitPrice == null || goodsChoseClass.UnitPrice.Length == 0)
                    {
                        goodsChoseClass.UnitPrice = Math.Round(decimal.Parse("0.000000"), Var.gSysParas.PriceDecimalPlaces).ToString();
                    }
                    else
                    {
                        goodsChoseClass.UnitPrice = Math.Round(decimal.Parse(goodsChoseClass.UnitPrice), Var.gSysParas.PriceDecimalPlaces).ToString();
                    }
                    // New rows start undiscounted: a rate of "100.00" makes the discounted price
                    // equal the unit price. Example: price 12.50 and qty 1 give an amount of 12.50
                    // at two amount places.
                    goodsChoseClass.DiscountRate = "100.00";
                    goodsChoseClass.PriceAfterDiscount = goodsChoseClass.UnitPrice;
                    goodsChoseClass.Amount = Math.Round(decimal.Parse(goodsChoseClass.PriceAfterDiscount) * decimal.Parse(goodsChoseClass.QTY), Var.gSysParas.AmountDecimalPlaces).ToString();
                    goodsChoseClass.LatestPurchasePrice = SysFunction.GetLatestPurchasePrice(goodsChoseClass.GoodsID, goodsChoseClass.UnitID, goodsChoseClass.UnsingSmallUnit);

                    this.mcolGoodsChose.Add(goodsChoseClass);
                    // The row count box is updated at once, and RowNo is renumbered so the new row
                    // shows as row n even after earlier removals.
                    this.txtTotalRows.Text = this.mcolGoodsChose.Count.ToString();

                    UpdateAllRowNo();
                }

                this.mblnNeedToRefreshTotalQTY = true;
                bln = true;
            }
            catch (Exception er)
            {
                MessageBox.Show(er.Message);
            }
            finally
            {
                if (mysqlDataReader != null && mysqlDataReader.IsClosed == false)
                {
                    mysqlDataReader.Close();
                }
                // Scrolls the grid to the last row whatever the outcome, then closes the
                // connection.
                SysFunction.DatagridScrollIntoRow(grd, this.mcolGoodsChose.Count - 1);
                MysqlClass.CloseCnn();
            }

            return bln;
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            Save(true);
        }

        /// <summary>
        /// Empties the rows and clears the total qty, subtotal, total after discount and
        /// description boxes after a new quotation is saved, then restarts SN at 0. Header
        /// selections, other fees and txtTotalAmount keep their values.
        /// </summary>
        private void ClearData()
        {
            try
            {
                this.mcolGoodsChose.Clear();

                this.txtTotalQty.Text = "";
                this.txtSubtotal.Text = "";
                this.txtTotalAmountAfterDiscount.Text = "";

                this.txtDesc.Text = "";

                this.mintSN = 0;
            }
            catch (Exception er)
            {
                MessageBox.Show(er.Message);
            }
        }

        /// <summary>
        /// Reloads customers whenever the control is loaded if Var.NeedRefreshCustomer_SQ has been
        /// set since the last load.
        /// </summary>
        private void uc_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (Var.NeedRefreshCustomer_SQ == true)
                {
                    LoadCustomers();
                }
            }
            catch (Exception er)
            {
                MessageBox.Show(er.Message);
            }
        }

        /// <summary>
        /// Recomputes the footer from the rows. Total qty and subtotal are sums over all rows. Tax
        /// is added when chkIncludeTax is checked, then other fees are added. Example: row amounts
        /// 120 and 80 give a subtotal of 200; with tax 26 and other fees 10 the total is 236.
        /// </summary>
        private void UpdateTotalQtyAmount()
        {
            int i = 0;
            decimal decTotalQty = 0;
            decimal decSubTotal = 0;
            decimal decSubtotalAfterTax = 0;
            decimal decOtherFees = 0;
            decimal decTotalAmount = 0;
            decimal decTaxFees = 0;
            decimal decDiscountRate = 0;

            try
            {
                // Returns early while txtTotalAmount is still null. This can happen when a handler
                // calls this method during InitializeComponent, before that element has been
                // created.
                if (this.txtTotalAmount == null)
                {
                    return;
                }

                // Every row's QTY and Amount must parse. One bad value throws before any footer
                // box is changed, and the catch shows the message.
                for (i = 0; i < this.mcolGoodsChose.Count; i++)
                {
                    decTotalQty = decTotalQty + decimal.Parse(this.mcolGoodsChose[i].QTY);
                    decSubTotal = decSubTotal + decimal.Parse(this.mcolGoodsChose[i].Amount);
                } 

                this.txtTotalRows.Text = this.mcolGoodsChose.Count.ToString(); 
                this.txtTotalQty.Text = Math.Round(decTotalQty, Var.gSysParas.QtyDecimalPlaces).ToString();
                this.txtSubtotal.Text = Math.Round(decSubTotal, Var.gSysParas.AmountDecimalPlaces).ToString();


                decSubtotalAfterTax = decSubTotal;
                if (this.chkIncludeTax.IsChecked == true)
                {
                    // The tax rate is used as typed, so 13.5 is taken as 13.5, as it is saved.
                    decDiscountRate = decimal.Parse(this.txtTaxRate.Text);
                    // Tax is the subtotal times the rate over 100, rounded to amount places; 200 ×
                    // 13 / 100 gives 26.00, which is shown and then added to the subtotal.
                    decTaxFees = Math.Round(decSubTotal * (decDiscountRate / 100), Var.gSysParas.AmountDecimalPlaces);
                    this.txtTaxFees.Text = decTaxFees.ToString();

                    decSubtotalAfterTax = Math.Round(decSubTotal + decTaxFees, Var.gSysParas.AmountDecimalPlaces);
                }

                // txtOtherFees must hold a number. When it is empty, Parse throws after the row
                // totals and tax have already been shown, and the two total boxes keep their old
                // values.
                decOtherFees = Math.Round(decimal.Parse(this.txtOtherFees.Text), Var.gSysParas.AmountDecimalPlaces);
                decSubtotalAfterTax = decSubtotalAfterTax + decOtherFees;
                this.txtTotalAmount.Text = Math.Round(decSubtotalAfterTax, Var.gSysParas.AmountDecimalPlaces).ToString();

                decTotalAmount = decSubtotalAfterTax;
                // No whole-order discount is applied here: total after discount is set to the same
                // figure as the total amount.
                this.txtTotalAmountAfterDiscount.Text = Math.Round(decTotalAmount, Var.gSysParas.AmountDecimalPlaces).ToString();
            }
            catch (Exception er)
            {
                MessageBox.Show(er.Message);
            }
        }

        /// <summary>
        /// Opens the goods selection window modally, handing it this control and an optional
        /// keyword. After the window closes, totals are refreshed once if the AddToCart flag is
        /// set, and the flag is cleared.
        /// </summary>
        private void SelectGoods(string strKeywords = null)
        {
            try
            {
                GoodsFolder.SelectGoodsWindow win = new GoodsFolder.SelectGoodsWindow();
                win.Owner = (MainWindow)(Window.GetWindow(this));
                win.ReceiveData(this, 10, strKeywords);
                win.ShowDialog();

                if (this.mblnNeedToRefreshTotalQTY == true)
                {
                    UpdateTotalQtyAmount();
                    this.mblnNeedToRefreshTotalQTY = false;
                }
            }
            catch (Exception er)
            {
                MessageBox.Show(er.Message);
            }
        }

        private void btnSelectGoods_Click(object sender, RoutedEventArgs e)
        {
            SelectGoods();
        }

        /// <summary>
        /// Loads the address list for the chosen customer. A null value is ignored, for example
        /// after cboCustomer_KeyUp sets SelectedIndex to -1. An empty value clears the list.
        /// ItemsSource is set to null before Items.Clear because WPF does not let Items change
        /// while ItemsSource is in use.
        /// </summary>
        private void cboCustomer_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if ((sender as ComboBox).SelectedValue == null)
                {
                    return;
                }
                if ((sender as ComboBox).SelectedValue.ToString().Length <= 0)
                {
                    this.cboCustomerAddr.ItemsSource = null;
                    this.cboCustomerAddr.Items.Clear();
                }
                else
                {
                    CustomerClass.cboLoadCustomerAddr(cboCustomerAddr, (sender as ComboBox).SelectedValue.ToString(), true);
                }
            }
            catch (Exception er)
            {
                MessageBox.Show(er.Message);
            }
        }

        /// <summary>
        /// Recomputes the discounted price and amount of the row whose SN equals the box's Tag,
        /// keeping that row's discount rate. Example: price 50, rate 90 and qty 3 give 50 × 0.90 =
        /// 45 and an amount of 135. Only the first matching row changes; then the totals are
        /// refreshed.
        /// </summary>
        private void txtUnitPrice_TextChanged(object sender, TextChangedEventArgs e)
        {
            int i = 0;
            string strSN = null;
            decimal decUnitPrice = 0;
            decimal decQty = 0;
            decimal decDiscountRate = 0;

            try
            {
                if (this.mblnGotFocusUnitPrice == false)
                {
                    return;
                }

                TextBox txt = (sender as TextBox);
                string strPrice = txt.Text.Trim().ToString();
                // An empty box is ignored, so the row keeps its last figures while the user clears
                // the field to retype.
                if (strPrice.Length <= 0)
                {
                    return;
                }

                decUnitPrice = decimal.Parse(strPrice);
                strSN = txt.Tag.ToString();
                for (i = 0; i < this.mcolGoodsChose.Count; i++)
                {
                    if (this.mcolGoodsChose[i].SN.Equals(strSN))
                    {
                        decQty = decimal.Parse(this.mcolGoodsChose[i].QTY);
                        decDiscountRate = decimal.Parse(this.mcolGoodsChose[i].DiscountRate) / 100;
                        this.mcolGoodsChose[i].PriceAfterDiscount = Math.Round(decUnitPrice * decDiscountRate, Var.gSysParas.PriceDecimalPlaces).ToString();
                        this.mcolGoodsChose[i].Amount = Math.Round(decQty * decimal.Parse(this.mcolGoodsChose[i].PriceAfterDiscount), Var.gSysParas.AmountDecimalPlaces).ToString();
                        break;
                    }
                }

                UpdateTotalQtyAmount();
            }
            catch (Exception er)
            {
                MessageBox.Show(er.Message); 
            }
        }

        /// <summary>
        /// Recomputes the amount of the row whose SN matches the box's Tag from the typed quantity
        /// and that row's current discounted price. Example: qty 4 at 45 gives 180. Price and rate
        /// are left as they are.
        /// </summary>
        private void txtQTY_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (this.mblnGotFocusQty == false)
                {
                    return;
                }

                int i = 0;
                TextBox txt = (sender as TextBox);
                string strQty = txt.Text.Trim().ToString();
                if (strQty.Length <= 0)
                {
                    return;
                }
                string strSN = txt.Tag.ToString();
                decimal decQty = decimal.Parse(strQty);
                for (i = 0; i < this.mcolGoodsChose.Count; i++)
                {
                    if (this.mcolGoodsChose[i].SN.Equals(strSN))
                    {
                        this.mcolGoodsChose[i].Amount = Math.Round(decQty * decimal.Parse(this.mcolGoodsChose[i].PriceAfterDiscount), Var.gSysParas.AmountDecimalPlaces).ToString();
                        break;
                    }
                }

                UpdateTotalQtyAmount();
            }
            catch (Exception er)
            {
                MessageBox.Show(er.Message);
            }
        }

        /// <summary>
        /// An emptied quantity box is refilled with 1 at QtyDecimalPlaces when focus leaves. The
        /// text is set before the flag is cleared, so the quantity change handler, which checks
        /// that flag, still recomputes the amount from the 1.
        /// </summary>
        private void txtQTY_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                if ((sender as TextBox).Text.Trim().ToString().Length <= 0)
                {
                    (sender as TextBox).Text = Math.Round(decimal.Parse("1"), Var.gSysParas.QtyDecimalPlaces).ToString();
                }

                this.mblnGotFocusQty = false;
            }
            catch (Exception er)
            {
                MessageBox.Show(er.Message);
            }
        }

        /// <summary>
        /// Applies a typed discount rate. With chkSynDiscountRate checked, every editable row gets
        /// the rate, and its discounted price and amount are recomputed from its own unit price and
        /// qty; read-only rows are skipped. Otherwise only the row matching the box's Tag changes.
        /// Example: rate 80 on a row priced 50 with qty 2 gives 40.00 and 80.00.
        /// </summary>
        private void txtDiscountRate_TextChanged(object sender, TextChangedEventArgs e)
        {
            int i = 0;
            string strSN = null;
            decimal decDiscountRate = 0;
            decimal decPriceAfterDiscount = 0;
            decimal decQty = 0;
            decimal decAmount = 0;

            try
            {
                if (this.mblnGotFocusDicountRate == false)
                {
                    return;
                }

                TextBox txt = (sender as TextBox);
                string strRate = txt.Text.Trim().ToString();
                if (strRate.Length <= 0)
                {
                    return;
                }
                decDiscountRate = decimal.Parse(strRate);
                strSN = txt.Tag.ToString();
                for (i = 0; i < this.mcolGoodsChose.Count; i++)
                {
                    if (this.chkSynDiscountRate.IsChecked == true)
                    {
                        if (this.mcolGoodsChose[i].IsEnabled == false)
                        {
                            continue;
                        }

                        decQty = decimal.Parse(this.mcolGoodsChose[i].QTY);

                        decPriceAfterDiscount = Math.Round(decimal.Parse(this.mcolGoodsChose[i].UnitPrice) * (decDiscountRate / 100), Var.gSysParas.PriceDecimalPlaces);
                        decAmount = Math.Round(decQty * decPriceAfterDiscount, Var.gSysParas.AmountDecimalPlaces); 

                        // The edited row is left out when the rate is copied, so the box being
                        // typed in is not rewritten.
                        if (this.mcolGoodsChose[i].SN.Equals(strSN) == false)
                        {
                            this.mcolGoodsChose[i].DiscountRate = decDiscountRate.ToString();
                        }

                        this.mcolGoodsChose[i].PriceAfterDiscount = decPriceAfterDiscount.ToString();
                        this.mcolGoodsChose[i].Amount = decAmount.ToString(); 
                    }
                    else
                    {
                        if (this.mcolGoodsChose[i].SN.Equals(strSN))
                        {
                            decQty = decimal.Parse(this.mcolGoodsChose[i].QTY);
                            decPriceAfterDiscount = Math.Round(decimal.Parse(this.mcolGoodsChose[i].UnitPrice) * (decDiscountRate / 100), Var.gSysParas.PriceDecimalPlaces);
                            decAmount = Math.Round(decQty * decPriceAfterDiscount, Var.gSysParas.AmountDecimalPlaces);

                            this.mcolGoodsChose[i].PriceAfterDiscount = decPriceAfterDiscount.ToString();
                            this.mcolGoodsChose[i].Amount = decAmount.ToString();
                            break;
                        }
                    } 
                }

                UpdateTotalQtyAmount();
            }
            catch (Exception er)
            {
                MessageBox.Show(er.Message);
            }
        }

        /// <summary>
        /// Back-computes the discount rate from a typed discounted price and updates the amount.
        /// Example: unit price 50 and discounted price 45 give (45 / 50) × 100 = 90.00, and qty 3
        /// gives an amount of 135. A zero unit price returns before any change and without a totals
        /// refresh, so no division by zero occurs.
        /// </summary>
        private void txtUnitPriceAfterDiscount_TextChanged(object sender, TextChangedEventArgs e)
        {
            int i = 0;
            string strSN = null;
            decimal decPriceAfterDiscount = 0;
            decimal decQty = 0;
            decimal decUnitPrice = 0;
            decimal decDiscountRate = 0;

            try
            {
                if (this.mblnGotFocusDisPrice == false)
                {
                    return;
                }

                TextBox txt = (sender as TextBox);
                string strPrice = txt.Text.Trim().ToString();
                if (strPrice.Length <= 0)
                {
                    return;
                }
                decPriceAfterDiscount = decimal.Parse(strPrice);
                strSN = txt.Tag.ToString();
                for (i = 0; i < this.mcolGoodsChose.Count; i++)
                {
                    if (this.mcolGoodsChose[i].SN.Equals(strSN))
                    {
                        decQty = decimal.Parse(this.mcolGoodsChose[i].QTY);

                        decUnitPrice = decimal.Parse(this.mcolGoodsChose[i].UnitPrice);
                        if (decUnitPrice == 0)
                        {
                            return;
                        }
                        decDiscountRate = (decPriceAfterDiscount / decUnitPrice) * 100;
                        this.mcolGoodsChose[i].DiscountRate = Math.Round(decDiscountRate, 2).ToString();

                        this.mcolGoodsChose[i].Amount = Math.Round(decQty * decPriceAfterDiscount, Var.gSysParas.AmountDecimalPlaces).ToString();
                        break;
                    }
                }

                UpdateTotalQtyAmount();
            }
            catch (Exception er)
            {
                MessageBox.Show(er.Message);
            }
        }

        /// <summary>
        /// Back-computes the discounted price and rate from a typed amount. Example: amount 135 and
        /// qty 3 give 45.00, and with unit price 50 the rate is 90.00. A zero quantity returns
        /// without any change. A zero unit price sets the rate to 100.00 instead of dividing.
        /// </summary>
        private void txtAmount_TextChanged(object sender, TextChangedEventArgs e)
        {
            int i = 0;
            string strSN = null;
            decimal decUnitPriceAfterDiscount = 0;
            decimal decAmount = 0;
            decimal decQty = 0;
            decimal decDiscountRate = 0;
            decimal decUnitPrice = 0;

            try
            {
                if (this.mblnGotFocusAmount == false)
                {
                    return;
                }

                TextBox txt = (sender as TextBox);
                string strPrice = txt.Text.Trim().ToString();
                if (strPrice.Length <= 0)
                {
                    return;
                }
                decAmount = Math.Round(decimal.Parse(strPrice), Var.gSysParas.AmountDecimalPlaces);
                strSN = txt.Tag.ToString();
                for (i = 0; i < this.mcolGoodsChose.Count; i++)
                {
                    if (this.mcolGoodsChose[i].SN.Equals(strSN))
                    {
                        decQty = decimal.Parse(this.mcolGoodsChose[i].QTY);
                        if (decQty == 0)
                        {
                            return;
                        }
                        decUnitPriceAfterDiscount = Math.Round(decAmount / decQty, Var.gSysParas.PriceDecimalPlaces);

                        decUnitPrice = decimal.Parse(this.mcolGoodsChose[i].UnitPrice);
                        if (decUnitPrice != 0)
                        {
                            decDiscountRate = (decUnitPriceAfterDiscount / decUnitPrice) * 100;
                        }
                        else
                        {
                            decDiscountRate = Math.Round(decimal.Parse("100.00"), 2);
                        }
                        this.mcolGoodsChose[i].DiscountRate = Math.Round(decDiscountRate, 2).ToString();

                        this.mcolGoodsChose[i].PriceAfterDiscount = Math.Round(decUnitPriceAfterDiscount, Var.gSysParas.PriceDecimalPlaces).ToString();

                        break;
                    }
                }

                UpdateTotalQtyAmount();
            }
            catch (Exception er)
            {
                MessageBox.Show(er.Message);
            }
        }

        /// <summary>
        /// Shows subtotal × rate / 100 in txtTotalAmountAfterDiscount; for example, rate 80 on a
        /// subtotal of 200 gives 160. The product is shown unrounded and no row figures change.
        /// UpdateTotalQtyAmount sets this box to the total amount whenever it runs, replacing this
        /// value.
        /// </summary>
        private void txtDiscountRateWholeOrder_TextChanged(object sender, TextChangedEventArgs e)
        {
            decimal decDiscountRate = 0;
            decimal decSubTotal = 0;

            try
            {
                if (this.mblnGotFocusRateForWhole == false)
                {
                    return;
                }

                string strRate = (sender as TextBox).Text.Trim().ToString();
                if (strRate.Length <= 0)
                {
                    return;
                }
                decDiscountRate = decimal.Parse(strRate) / 100;
                decSubTotal = decimal.Parse(this.txtSubtotal.Text);
                this.txtTotalAmountAfterDiscount.Text = (decSubTotal * decDiscountRate).ToString();
            }
            catch (Exception er)
            {
                MessageBox.Show(er.Message);
            }
        }

        private void txtTotalAmountAfterDiscount_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (this.mblnGotFocusTotalDisAmount == false)
                {
                    return;
                }

                string strRate = (sender as TextBox).Text.Trim().ToString();
                if (strRate.Length <= 0)
                {
                    return;
                }
                decimal decTotalDisAmount = Math.Round(decimal.Parse(strRate), Var.gSysParas.AmountDecimalPlaces);
                if (decTotalDisAmount <= 0)
                {
                    return;
                }

                decimal decSubTotal = Math.Round(decimal.Parse(this.txtSubtotal.Text), Var.gSysParas.AmountDecimalPlaces);
            }
            catch (Exception er)
            {
                MessageBox.Show(er.Message);
            }
        }

        /// <summary>
        /// Toggles the clicked row between its small and big unit and reprices it. The new unit
        /// price comes from CustomerClass.GetSalePrice for the selected customer, or with a null
        /// customer id when none is chosen. The row's discount rate is kept, so the discounted
        /// price and amount follow. Example: a new price of 120 at rate 90 and qty 2 gives 108 and
        /// 216.
        /// </summary>
        private void imgSwitchUnit_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            int i = 0;
            string strSmallUnitID = null;
            string strSmallUnitName = null;
            string strBigUnitID = null;
            string strBigUnitName = null;
            string strTMPUnitID = null;
            string strSN = null;
            string strGoodsID = null;
            string strCustomerID = null;

            try
            {
                MysqlClass.CloseCnn();

                // The image Tag is split at '-' into SN and goods id, which matches the form
                // SNAndGoodsID is built in.
                string strSNAndGoodsID = (sender as Image).Tag.ToString();
                strSN = PblFunction.SeparateStr(strSNAndGoodsID, 0, '-');
                strGoodsID = PblFunction.SeparateStr(strSNAndGoodsID, 1, '-');

                for (i = 0; i < this.mcolGoodsChose.Count; i++)
                {
                    if (this.mcolGoodsChose[i].SN.Equals(strSN))
                    {
                        strTMPUnitID = this.mcolGoodsChose[i].UnitID;

                        strSmallUnitID = this.mcolGoodsChose[i].SmallUnitID;
                        strSmallUnitName = this.mcolGoodsChose[i].SmallUnitName;
                        strBigUnitID = this.mcolGoodsChose[i].BigUnitID;
                        strBigUnitName = this.mcolGoodsChose[i].BigUnitName;

                        // Any unit other than the small unit counts as big, so every click
                        // switches small to big or big to small.
                        if (strTMPUnitID.Equals(strSmallUnitID))
                        {
                            this.mcolGoodsChose[i].UnitID = strBigUnitID;
                            this.mcolGoodsChose[i].UnitName = strBigUnitName;
                            this.mcolGoodsChose[i].UnsingSmallUnit = false;
                        }
                        else
                        {
                            this.mcolGoodsChose[i].UnitID = strSmallUnitID;
                            this.mcolGoodsChose[i].UnitName = strSmallUnitName;
                            this.mcolGoodsChose[i].UnsingSmallUnit = true;
                        }

                        if (this.cboCustomer.SelectedValue != null)
                        {
                            strCustomerID = this.cboCustomer.SelectedValue.ToString();
                        }

                        this.mcolGoodsChose[i].UnitPrice = CustomerClass.GetSalePrice(strCustomerID, strGoodsID, this.mcolGoodsChose[i].UnitID, this.mcolGoodsChose[i].UnsingSmallUnit);
                        this.mcolGoodsChose[i].PriceAfterDiscount = Math.Round(decimal.Parse(this.mcolGoodsChose[i].UnitPrice) * (decimal.Parse(this.mcolGoodsChose[i].DiscountRate) / 100), Var.gSysParas.PriceDecimalPlaces).ToString();
                        this.mcolGoodsChose[i].Amount = Math.Round(decimal.Parse(this.mcolGoodsChose[i].PriceAfterDiscount) * decimal.Parse(this.mcolGoodsChose[i].QTY), Var.gSysParas.AmountDecimalPlaces).ToString();

                        UpdateTotalQtyAmount();

                        break;
                    }
                }
            }
            catch (Exception er)
            {
                MessageBox.Show(er.Message);
            }
            finally
            {
                MysqlClass.CloseCnn();
            }            
        }

        /// <summary>
        /// Removes the row whose SN matches the image Tag. In MODIFY, a row that came from the
        /// database (DetailID set) is queued in mcolGoodsRemove so SaveDetail deletes it. Rows
        /// added since loading simply disappear. RowNo is renumbered and totals are refreshed,
        /// while the remaining rows keep their SNs.
        /// </summary>
        private void imgRemove_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                int i = 0;
                string strSN = PblFunction.SeparateStr((sender as Image).Tag.ToString(), 0, '-');
                for (i = 0; i < this.mcolGoodsChose.Count; i++)
                {
                    if (this.mcolGoodsChose[i].SN.Equals(strSN))
                    {
                        if (mintOPType == (Mode.OPType.MODIFY) && this.mcolGoodsChose[i].DetailID != null)
                        {
                            this.mcolGoodsRemove.Add(this.mcolGoodsChose[i]);
                        }

                        // RemoveAt runs inside the loop, and the break right after it keeps the
                        // loop from going on with shifted indexes.
                        this.mcolGoodsChose.RemoveAt(i);
                        
                        UpdateAllRowNo();
                        UpdateTotalQtyAmount();
                        break;
                    }
                }
            }
            catch (Exception er)
            {
                MessageBox.Show(er.Message);
            }
        }

        /// <summary>
        /// Entry point the host calls after construction to set the mode. ADD hides the voucher
        /// number and status. MODIFY and VIEW remember the id and load header, rows and stored
        /// totals, in that order. Permissions are applied last, after the mode is known.
        /// </summary>
        public void ReceiveData(int intOPType, string strID = null)
        {
            try
            {
                mintOPType = intOPType;

                SysFunction.SetSaveButtonContent(btnSave, intOPType);

                if (mintOPType == (Mode.OPType.ADD))
                {
                    spVoucherNo.Visibility = Visibility.Collapsed;
                    cboStatus.Visibility = Visibility.Collapsed;
                }
                else if (mintOPType == (Mode.OPType.MODIFY) || mintOPType == (Mode.OPType.VIEW))
                {
                    mstrCurQuotationID = strID;
                    spVoucherNo.Visibility = Visibility.Visible;
                    cboStatus.Visibility = Visibility.Visible;

                    LoadSP(strID);
                    LoadDetail(strID);
                    LoadAmount(strID);

                    // The fingerprint is taken after all three loads so it describes the loaded
                    // form. Both old and new start equal, so NeedSave reports nothing until
                    // something changes.
                    mstrOldFlagForNeedSave = GetFlagForNeedSave();
                    mstrNewFlagForNeedSave = mstrOldFlagForNeedSave;
                }

                Permission(mintOPType);
                this.txtTotalRows.Text = this.mcolGoodsChose.Count.ToString();
            }
            catch (Exception er)
            {
                MessageBox.Show(er.Message);
            }
        }

        /// <summary>
        /// Inserts (ADD) or updates (any other mode) the sq header inside the given transaction and
        /// returns the affected row count. It returns 0 after any exception, which Save treats as a
        /// failure. Footer figures come from the text boxes. Tax is the tax fees box when tax is
        /// included, else "0".
        /// </summary>
        private int SaveSQ(MySqlTransaction transaction, string strCustomerID, string strSalesID, string strVoucherDate, string strAddrID, string strDesc, string strVoucherNo, int intDeliveryTypeID, int intIncludedTax, decimal decTaxRate, int intInvoiceType, string strStatusID)
        {
            MySqlCommand mysqlCommand = null;
            string strSQL = null;
            int intCnt = 0;
            string strTax = "0";
            
            try
            {
                mysqlCommand = new MySqlCommand();
                mysqlCommand.Connection = MysqlClass.Connection;

                if (this.chkIncludeTax.IsChecked == true)
                {
                    strTax = this.txtTaxFees.Text;
                }
                else
                {
                    strTax = "0";
                }

                if (mintOPType == (Mode.OPType.ADD))
                {
                    // The insert binds parameters by position, so the order of the Parameters.Add
                    // calls must match the Value assignments below index by index.
                    // discount_rate_for_whole is stored as 100, and created_by is the current
                    // user.
                    strSQL = "insert sq(owner_id,customer_id,customer_address_id,sales_id,voucher_no,voucher_date,description,total_qty,total_amount,total_amount_after_discount,subtotal,other_fees,tax, discount_rate_for_whole,created_by,delivery_type_id,included_tax,tax_rate,invoice_type)value(@owner_id,@customer_id,@customer_address_id,@sales_id,@voucher_no,@voucher_date,@description,@total_qty,@total_amount,@total_amount_after_discount,@subtotal,@other_fees,@tax,@discount_rate_for_whole,@created_by,@delivery_type_id,@included_tax,@tax_rate,@invoice_type)";

                    mysqlCommand.Parameters.Add("@owner_id", MySqlDbType.Int32);
                    mysqlCommand.Parameters.Add("@customer_id", MySqlDbType.Int32);
                    mysqlCommand.Parameters.Add("@customer_address_id", MySqlDbType.Int32);
                    mysqlCommand.Parameters.Add("@sales_id", MySqlDbType.Int32);
                    mysqlCommand.Parameters.Add("@voucher_no", MySqlDbType.VarChar);
                    mysqlCommand.Parameters.Add("@voucher_date", MySqlDbType.VarChar);
                    mysqlCommand.Parameters.Add("@description", MySqlDbType.VarChar);
                    mysqlCommand.Parameters.Add("@total_qty", MySqlDbType.Decimal);
                    mysqlCommand.Parameters.Add("@total_amount", MySqlDbType.Decimal);
                    mysqlCommand.Parameters.Add("@total_amount_after_discount", MySqlDbType.Decimal);
                    mysqlCommand.Parameters.Add("@subtotal", MySqlDbType.Decimal);
                    mysqlCommand.Parameters.Add("@other_fees", MySqlDbType.Decimal);
                    mysqlCommand.Parameters.Add("@tax", MySqlDbType.Decimal);
                    mysqlCommand.Parameters.Add("@discount_rate_for_whole", MySqlDbType.Decimal);
                    mysqlCommand.Parameters.Add("@created_by", MySqlDbType.Int32);
                    mysqlCommand.Parameters.Add("@delivery_type_id", MySqlDbType.Int32);
                    mysqlCommand.Parameters.Add("@included_tax", MySqlDbType.Int32);
                    mysqlCommand.Parameters.Add("@tax_rate", MySqlDbType.Decimal);
                    mysqlCommand.Parameters.Add("@invoice_type", MySqlDbType.Int32);

                    mysqlCommand.Parameters[0].Value = Var.gstrOwnerID;
                    mysqlCommand.Parameters[1].Value = strCustomerID;
                    mysqlCommand.Parameters[2].Value = strAddrID;
                    mysqlCommand.Parameters[3].Value = strSalesID;
                    mysqlCommand.Parameters[4].Value = strVoucherNo;                    
                    mysqlCommand.Parameters[5].Value = strVoucherDate;
                    mysqlCommand.Parameters[6].Value = strDesc;
                    mysqlCommand.Parameters[7].Value = this.txtTotalQty.Text;
                    mysqlCommand.Parameters[8].Value = this.txtTotalAmount.Text;
                    mysqlCommand.Parameters[9].Value = this.txtTotalAmountAfterDiscount.Text;
                    mysqlCommand.Parameters[10].Value = this.txtSubtotal.Text;
                    mysqlCommand.Parameters[11].Value = this.txtOtherFees.Text;
                    mysqlCommand.Parameters[12].Value = strTax;
                    mysqlCommand.Parameters[13].Value = 100;
                    mysqlCommand.Parameters[14].Value = Var.gUser.UserID;
                    mysqlCommand.Parameters[15].Value = intDeliveryTypeID;
                    mysqlCommand.Parameters[16].Value = intIncludedTax;
                    mysqlCommand.Parameters[17].Value = decTaxRate;
                    mysqlCommand.Parameters[18].Value = intInvoiceType;
                }
                else
                {
                    // The update is keyed by mstrCurQuotationID and records modified_by and
                    // modified_datetime. Owner and voucher_no are not changed.
                    strSQL = "update sq set " +
                                " customer_id=@customer_id" +
                                ",sales_id =@sales_id" +
                                ",voucher_date=@voucher_date" +
                                ",customer_address_id=@customer_address_id" +
                                ",description=@description" +
                                ",total_qty=@total_qty" +
                                ",subtotal=@subtotal" +
                                ",other_fees=@other_fees" +
                                ",total_amount=@total_amount" +
                                ",total_amount_after_discount=@total_amount_after_discount" +
                                ",modified_by=@modified_by" +
                                ",modified_datetime=@modified_datetime" +
                                ",delivery_type_id=@delivery_type_id" +
                                ",included_tax=@included_tax" +
                                ",tax_rate=@tax_rate" +
                                ",tax=@tax" +
                                ",invoice_type=@invoice_type" +
                                ",status_id=@status_id" +
                                " where sqid = @sqid";

                    mysqlCommand.Parameters.AddWithValue("@customer_id", strCustomerID);
                    mysqlCommand.Parameters.AddWithValue("@sales_id", strSalesID);
                    mysqlCommand.Parameters.AddWithValue("@voucher_date", strVoucherDate);
                    mysqlCommand.Parameters.AddWithValue("@customer_address_id", strAddrID);
                    mysqlCommand.Parameters.AddWithValue("@description", strDesc);
                    mysqlCommand.Parameters.AddWithValue("@total_qty", this.txtTotalQty.Text);
                    mysqlCommand.Parameters.AddWithValue("@subtotal", this.txtSubtotal.Text);
                    mysqlCommand.Parameters.AddWithValue("@other_fees", this.txtOtherFees.Text);
                    mysqlCommand.Parameters.AddWithValue("@total_amount", this.txtTotalAmount.Text);
                    mysqlCommand.Parameters.AddWithValue("@total_amount_after_discount", this.txtTotalAmountAfterDiscount.Text);
                    mysqlCommand.Parameters.AddWithValue("@modified_by", Var.gUser.UserID);
                    mysqlCommand.Parameters.AddWithValue("@modified_datetime", PblFunction.FormatDateTime(DateTime.Now));
                    mysqlCommand.Parameters.AddWithValue("@delivery_type_id", intDeliveryTypeID);
                    mysqlCommand.Parameters.AddWithValue("@included_tax", intIncludedTax);
                    mysqlCommand.Parameters.AddWithValue("@tax_rate", decTaxRate);
                    mysqlCommand.Parameters.AddWithValue("@tax", strTax);
                    mysqlCommand.Parameters.AddWithValue("@invoice_type", intInvoiceType);
                    mysqlCommand.Parameters.AddWithValue("@status_id", strStatusID);
                    mysqlCommand.Parameters.AddWithValue("@sqid", mstrCurQuotationID);
                }

                mysqlCommand.CommandText = strSQL;
                mysqlCommand.Transaction = transaction;
                intCnt = mysqlCommand.ExecuteNonQuery();
            }
            catch (Exception er)
            {
                MessageBox.Show(er.Message);
            }

            return intCnt;
        }

        /// <summary>
        /// Writes the rows of quotation strID. In MODIFY, queued removals are deleted first by
        /// row_id, returning false when ExecuteSQL returns -1. Then each row is inserted in ADD or
        /// when IsNewAdded is set, and updated by DetailID otherwise. Returns true only when every
        /// step passes; an exception returns false.
        /// </summary>
        private bool SaveDetail(MySqlTransaction transaction, string strCustomerID, string strID, string strVoucherNo)
        {
            int i = 0;
            string strSQL = null;
            bool bln = false;
            bool blnGoodsNewAdded = false;

            try
            {
                if (mintOPType == (Mode.OPType.MODIFY))
                {
                    for (i = 0; i < this.mcolGoodsRemove.Count; i++)
                    {
                        strSQL = "delete from sq_detail where row_id=" + this.mcolGoodsRemove[i].DetailID;
                        if (MysqlClass.ExecuteSQL(strSQL) == -1)
                        {
                            return false;
                        }
                    }
                }

                for (i = 0; i < this.mcolGoodsChose.Count; i++)
                {
                    MySqlCommand mysqlCommand = new MySqlCommand();

                    if (mintOPType == (Mode.OPType.ADD))
                    {
                        blnGoodsNewAdded = true;
                    }
                    else if (mintOPType == (Mode.OPType.MODIFY))
                    {
                        if (this.mcolGoodsChose[i].IsNewAdded == true)
                        {
                            blnGoodsNewAdded = true;
                        }
                        else
                        {
                            blnGoodsNewAdded = false;
                        }
                    }

                    if (blnGoodsNewAdded == true)
                    {
                        strSQL = "insert sq_detail(sqid,owner_id,goods_id,unit_id,qty,unit_price,discount_rate,price_after_discount,amount,remark)value(@sqid,@owner_id,@goods_id,@unit_id,@qty,@unit_price,@discount_rate,@price_after_discount,@amount,@remark)";
                        mysqlCommand.CommandText = strSQL;
                        mysqlCommand.Connection = MysqlClass.Connection;
                        mysqlCommand.Transaction = transaction;
                        mysqlCommand.Parameters.Add("@sqid", MySqlDbType.Int32);
                        mysqlCommand.Parameters.Add("@owner_id", MySqlDbType.Int32);
                        mysqlCommand.Parameters.Add("@goods_id", MySqlDbType.Int32);
                        mysqlCommand.Parameters.Add("@unit_id", MySqlDbType.Int32);
                        mysqlCommand.Parameters.Add("@qty", MySqlDbType.Decimal);
                        mysqlCommand.Parameters.Add("@unit_price", MySqlDbType.Decimal);
                        mysqlCommand.Parameters.Add("@discount_rate", MySqlDbType.Decimal);
                        mysqlCommand.Parameters.Add("@price_after_discount", MySqlDbType.Decimal);
                        mysqlCommand.Parameters.Add("@amount", MySqlDbType.Decimal);
                        mysqlCommand.Parameters.Add("@remark", MySqlDbType.VarChar);

                        mysqlCommand.Parameters[0].Value = strID;
                        mysqlCommand.Parameters[1].Value = Var.gstrOwnerID;
                        mysqlCommand.Parameters[2].Value = this.mcolGoodsChose[i].GoodsID;
                        mysqlCommand.Parameters[3].Value = this.mcolGoodsChose[i].UnitID;
                        mysqlCommand.Parameters[4].Value = this.mcolGoodsChose[i].QTY;
                        mysqlCommand.Parameters[5].Value = this.mcolGoodsChose[i].UnitPrice;
                        mysqlCommand.Parameters[6].Value = this.mcolGoodsChose[i].DiscountRate;
                        mysqlCommand.Parameters[7].Value = this.mcolGoodsChose[i].PriceAfterDiscount;
                        mysqlCommand.Parameters[8].Value = this.mcolGoodsChose[i].Amount;
                        mysqlCommand.Parameters[9].Value = this.mcolGoodsChose[i].Remark;

                        // An insert must affect at least one row. An update fails only on -1, so
                        // an update that matches no row still counts as success.
                        if (mysqlCommand.ExecuteNonQuery() <= 0)
                        {
                            bln = false;
                            return false;
                        }
                    }
                    else
                    {
                        // Only the unit, quantity, prices, amount and remark of an existing row
                        // are written; its goods and quotation stay as first inserted.
                        strSQL = "update sq_detail set " +
                                     " unit_id=@unit_id" +
                                     ",qty=@qty" +
                                     ",unit_price=@unit_price" +
                                     ",discount_rate=@discount_rate" +
                                     ", price_after_discount=@price_after_discount" +
                                     ",amount=@amount" +
                                     ",remark=@remark" +
                                     "  where row_id = @row_id";
                        mysqlCommand.CommandText = strSQL;
                        mysqlCommand.Connection = MysqlClass.Connection;
                        mysqlCommand.Transaction = transaction;
                        mysqlCommand.Parameters.Add("@unit_id", MySqlDbType.Int32);
                        mysqlCommand.Parameters.Add("@qty", MySqlDbType.Decimal);
                        mysqlCommand.Parameters.Add("@unit_price", MySqlDbType.Decimal);
                        mysqlCommand.Parameters.Add("@discount_rate", MySqlDbType.Decimal);
                        mysqlCommand.Parameters.Add("@price_after_discount", MySqlDbType.Decimal);
                        mysqlCommand.Parameters.Add("@amount", MySqlDbType.Decimal);
                        mysqlCommand.Parameters.Add("@remark", MySqlDbType.VarChar);
                        mysqlCommand.Parameters.Add("@row_id", MySqlDbType.VarChar);

                        mysqlCommand.Parameters[0].Value = this.mcolGoodsChose[i].UnitID;
                        mysqlCommand.Parameters[1].Value = this.mcolGoodsChose[i].QTY;
                        mysqlCommand.Parameters[2].Value = this.mcolGoodsChose[i].UnitPrice;
                        mysqlCommand.Parameters[3].Value = this.mcolGoodsChose[i].DiscountRate;
                        mysqlCommand.Parameters[4].Value = this.mcolGoodsChose[i].PriceAfterDiscount;
                        mysqlCommand.Parameters[5].Value = this.mcolGoodsChose[i].Amount;
                        mysqlCommand.Parameters[6].Value = this.mcolGoodsChose[i].Remark;
                        mysqlCommand.Parameters[7].Value = this.mcolGoodsChose[i].DetailID;
                        if (mysqlCommand.ExecuteNonQuery() == -1)
                        {
                            bln = false;
                            return false;
                        }
                    }
                }

                bln = true;
            }
            catch (Exception er)
            {
                MessageBox.Show(er.Message);
            }

            return bln;
        }
        
        /// <summary>
        /// Returns the earliest parseable ShipDate among rows that have a goods id, formatted with
        /// PblFunction.FormatDate, or null when no row has one. The first loop only seeds the
        /// minimum with the first valid date, so DateTime.Now is never returned. The second loop
        /// then finds the minimum.
        /// </summary>
        private string GetMinShipDate()
        {
            int i = 0;
            string strMinShipDate = null;
            DateTime dateMinShipDate;
            DateTime dateCompareTo;
            bool blnOneShipDateIsSet = false;

            try
            {
                dateMinShipDate = DateTime.Now;

                for(i = 0;i < this.mcolGoodsChose.Count;i++)
                {
                    if (this.mcolGoodsChose[i].GoodsID != null && this.mcolGoodsChose[i].ShipDate != null && PblFunction.IsDate(this.mcolGoodsChose[i].ShipDate))
                    {
                        blnOneShipDateIsSet = true;
                        dateMinShipDate = DateTime.Parse(this.mcolGoodsChose[i].ShipDate);
                        break;
                    }     
                }

                if (blnOneShipDateIsSet == false)
                {
                    return null;
                }

                for (i = 0; i < this.mcolGoodsChose.Count; i++)
                {
                    if (this.mcolGoodsChose[i].GoodsID != null && this.mcolGoodsChose[i].ShipDate != null && PblFunction.IsDate(this.mcolGoodsChose[i].ShipDate))
                    {
                        dateCompareTo = DateTime.Parse(this.mcolGoodsChose[i].ShipDate);
                        if (dateCompareTo < dateMinShipDate)
                        {
                            dateMinShipDate = dateCompareTo;
                        }
                    }
                }

                strMinShipDate = PblFunction.FormatDate(dateMinShipDate);
            }
            catch (Exception er)
            {
                MessageBox.Show(er.Message);
            }

            return strMinShipDate;
        }

        /// <summary>
        /// Validates the form, then saves header and rows in one transaction. The checks run in
        /// order: the voucher limit, a customer, a salesperson, at least one row, and, with tax
        /// included, a tax rate and an invoice type when its panel is visible. Returns true only
        /// after a commit. Passing false for blnSetCursorToBeNull keeps the wait cursor on for a
        /// caller such as HandlePrint.
        /// </summary>
        private bool Save(bool blnShowMsgAfterSave, bool blnSetCursorToBeNull = true)
        {
            bool bln = false;
            int intDeliveryTypeID = -1;
            string strCustomerID = null;
            string strAddrID = (-1).ToString();
            string strSalesID = null;
            string strDesc = null;
            string strNewVoucherNo = "";
            string strID = null;
            string strVoucherDate = null;
            MySqlTransaction transaction = null;
            bool blnSuccess = false;
            bool blnTransNeedToBeFinished = false;
            decimal decTaxRate = 0;
            int intIncludedTax = 0;
            int intInvoiceType = -1;
            string strStatusID = "0";

            try
            {
                if (SysFunction.IsOverRestrictedQtyOfVoucher("sq", true) == true)
                {
                    return bln;
                }

                if (this.cboCustomer.SelectedValue == null || this.cboCustomer.SelectedValue.ToString().Length <= 0)
                {
                    MessageBox.Show(PblFunction.ReadTextFromLanguage("30034"));
                    return bln;
                }
                strCustomerID = this.cboCustomer.SelectedValue.ToString();

                // The address is optional; without one, -1 is saved as customer_address_id.
                strAddrID = (-1).ToString();
                if (this.cboCustomerAddr.SelectedValue != null && this.cboCustomerAddr.SelectedValue.ToString().Trim().Length > 0)
                {
                    strAddrID = this.cboCustomerAddr.SelectedValue.ToString().Trim();
                }

                if (this.cboSales.SelectedValue == null || this.cboSales.SelectedValue.ToString().Length <= 0)
                {
                    MessageBox.Show(PblFunction.ReadTextFromLanguage("30223"));
                    return bln;
                }
                strSalesID = this.cboSales.SelectedValue.ToString();

                if (this.mcolGoodsChose.Count <= 0)
                {
                    MessageBox.Show(PblFunction.ReadTextFromLanguage("30218"));
                    return bln;
                }

                // The delivery type stays -1 when none is chosen. That value is also what gets
                // written back to the local config after a commit.
                if (this.cboDeliveryType.SelectedValue != null && this.cboDeliveryType.SelectedValue.ToString().Length > 0)
                {
                    intDeliveryTypeID = int.Parse(this.cboDeliveryType.SelectedValue.ToString());
                }

                if (this.chkIncludeTax.IsChecked == true)
                {
                    intIncludedTax = 1;

                    if (this.txtTaxRate.Text.Trim().Length <= 0)
                    {
                        MessageBox.Show(PblFunction.ReadTextFromLanguage("30250"));
                        return bln;
                    }

                    // The tax rate must parse. A non-numeric value throws, the catch shows it, and
                    // nothing is saved because no transaction has begun yet.
                    decTaxRate = decimal.Parse(this.txtTaxRate.Text.Trim());

                    if (spInvoiceType.Visibility == Visibility.Visible)
                    {
                        if (this.cboInvoiceType.SelectedValue == null || this.cboInvoiceType.SelectedValue.ToString().Length <= 0)
                        {
                            MessageBox.Show(PblFunction.ReadTextFromLanguage("30251"));
                            return bln;
                        }
                        intInvoiceType = int.Parse(this.cboInvoiceType.SelectedValue.ToString());
                    }
                    else
                    {
                        intInvoiceType = -1;
                    }
                }

                // dateVoucher must have a date here, because SelectedDate.Value throws when it is
                // null; the catch then shows the message before any transaction starts.
                strVoucherDate = PblFunction.FormatDate(this.dateVoucher.SelectedDate.Value);
                strDesc = this.txtDesc.Text.Trim();

                // From here the save button is disabled and the wait cursor shown. The finally
                // block always re-enables the button, and it clears the cursor unless
                // blnSetCursorToBeNull is false.
                Mouse.OverrideCursor = Cursors.Wait;
                this.btnSave.IsEnabled = false;

                MysqlClass.CloseCnn();

                // Once the transaction has begun, blnTransNeedToBeFinished makes the finally block
                // either commit, when blnSuccess is true, or roll back. The early returns below
                // therefore roll back too.
                transaction = MysqlClass.Connection.BeginTransaction();
                blnTransNeedToBeFinished = true;

                if (mintOPType == (Mode.OPType.ADD))
                {
                    strStatusID = 0.ToString();
                    // New quotations get a generated voucher number and status 0. Edits keep their
                    // voucher number and take the status from cboStatus, defaulting to "0" when
                    // nothing is selected.
                    strNewVoucherNo = SysFunction.GetNewVoucherNo(5, true, false);
                }
                else
                {
                    if (this.cboStatus.SelectedValue != null && this.cboStatus.SelectedValue.ToString().Length > 0)
                    {
                        strStatusID = this.cboStatus.SelectedValue.ToString();
                    }
                }

                // The header is written first because the rows need its sqid. SaveDetail runs only
                // when SaveSQ affected at least one row.
                int intTmpCnt = SaveSQ(transaction, strCustomerID, strSalesID, strVoucherDate, strAddrID, strDesc, strNewVoucherNo, intDeliveryTypeID, intIncludedTax, decTaxRate, intInvoiceType, strStatusID);
                if (intTmpCnt > 0)
                {
                    if (mintOPType == (Mode.OPType.ADD))
                    {
                        // The new sqid is looked up by owner, customer and the new voucher number,
                        // since SaveSQ returns only a row count. An empty result aborts the save,
                        // and the finally block rolls it back.
                        string strCurID = MysqlClass.GetOneFieldValue("select sqid from sq where owner_id= " + Var.gstrOwnerID + " and customer_id=" + strCustomerID + " and voucher_no=" + PblFunction.SngQuote(strNewVoucherNo));
                        if (strCurID.Length <= 0)
                        {
                            MessageBox.Show(PblFunction.ReadTextFromLanguage("30252"));
                            return false;
                        }
                        strID = strCurID;
                    }
                    else
                    {
                        strID = mstrCurQuotationID;
                    }

                    if (SaveDetail(transaction, strCustomerID, strID, strNewVoucherNo) == false)
                    {
                        return false;
                    }
                    else
                    {
                        blnSuccess = true;
                    }
                }
                else
                {
                    blnSuccess = false;
                }
            }
            catch (Exception er)
            {
                MessageBox.Show(er.Message);
            }
            finally
            {
                if (blnSetCursorToBeNull == true)
                {
                    Mouse.OverrideCursor = null;
                }
				this.btnSave.IsEnabled = true;

                if (blnTransNeedToBeFinished == true)
                {
                    if (blnSuccess == true)
                    {
                        // After a commit, the tax rate and delivery type are stored for this user
                        // so InitCtrls can restore them, and Var.NeedRefreshSqQuery is set. ADD
                        // then clears the rows for the next quotation. MODIFY drops the pending
                        // removals, reloads the rows so added ones get their DetailID and
                        // IsNewAdded false, and takes a fresh fingerprint.
                        transaction.Commit();

                        Var.NeedRefreshSqQuery = true;

                        Var.giniLocalConfig.WriteString("tax_rate", Var.gUser.UserID.ToString(), decTaxRate.ToString());
                        Var.giniLocalConfig.WriteInt("delivery_type", Var.gUser.UserID.ToString(), intDeliveryTypeID);

                        if (mintOPType == (Mode.OPType.ADD))
                        {
                            ClearData();
                        }
                        else if (mintOPType == (Mode.OPType.MODIFY))
                        {
                            this.mcolGoodsRemove.Clear();

                            LoadDetail(mstrCurQuotationID);

                            mstrOldFlagForNeedSave = GetFlagForNeedSave();
                            mstrNewFlagForNeedSave = mstrOldFlagForNeedSave;
                        }

                        if (blnShowMsgAfterSave == true)
                        {
                            MessageBox.Show(PblFunction.ReadTextFromLanguage("30014"));
                        }
                    }
                    else
                    {
                        transaction.Rollback();
                    }
                }

                MysqlClass.CloseCnn();
            }

            return blnSuccess;
        }

        /// <summary>
        /// This GotFocus/LostFocus handler and the pairs below it only set and clear the focus
        /// flags that gate the matching TextChanged handlers.
        /// </summary>
        private void txtQTY_GotFocus(object sender, RoutedEventArgs e)
        {
            this.mblnGotFocusQty = true;
        }

        private void txtUnitPrice_GotFocus(object sender, RoutedEventArgs e)
        {
            this.mblnGotFocusUnitPrice = true;
        }

        private void txtDiscountRate_GotFocus(object sender, RoutedEventArgs e)
        {
            this.mblnGotFocusDicountRate = true;
        }

        private void txtDiscountRate_LostFocus(object sender, RoutedEventArgs e)
        {
            this.mblnGotFocusDicountRate = false;
        }

        private void txtUnitPriceAfterDiscount_GotFocus(object sender, RoutedEventArgs e)
        {
            this.mblnGotFocusDisPrice = true; 
        }

        private void txtUnitPriceAfterDiscount_LostFocus(object sender, RoutedEventArgs e)
        {
            this.mblnGotFocusDisPrice = false;
        }

        private void txtAmount_GotFocus(object sender, RoutedEventArgs e)
        {
            this.mblnGotFocusAmount = true;
        }

        private void txtAmount_LostFocus(object sender, RoutedEventArgs e)
        {
            this.mblnGotFocusAmount = false;
        }

        private void txtTotalAmountAfterDiscount_GotFocus(object sender, RoutedEventArgs e)
        {
            this.mblnGotFocusTotalDisAmount = true;
        }

        private void txtTotalAmountAfterDiscount_LostFocus(object sender, RoutedEventArgs e)
        {
            this.mblnGotFocusTotalDisAmount = false;
        }

        private void txtDiscountRateWholeOrder_LostFocus(object sender, RoutedEventArgs e)
        {
            this.mblnGotFocusRateForWhole = false;
        }

        private void txtDiscountRateWholeOrder_GotFocus(object sender, RoutedEventArgs e)
        {
            this.mblnGotFocusRateForWhole = true;
        }

        /// <summary>
        /// This pair and the WholeOrder pair above set and clear the same mblnGotFocusRateForWhole
        /// flag.
        /// </summary>
        private void txtDiscountRateWhole_GotFocus(object sender, RoutedEventArgs e)
        {
            this.mblnGotFocusRateForWhole = true; 
        }

        private void txtDiscountRateWhole_LostFocus(object sender, RoutedEventArgs e)
        {
            this.mblnGotFocusRateForWhole = false;
        }

        /// <summary>
        /// The KeyDown handlers pass the allowed decimal places to PblFunction.AllowTextBoxDecimal
        /// and mark the key handled according to its result: 2 places for rates, and the configured
        /// places for quantities, prices and amounts.
        /// </summary>
        private void txtDiscountRateWhole_KeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = PblFunction.AllowTextBoxDecimal(sender, e, 2, false);
        }

        private void txtTotalAmountAfterDiscount_KeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = PblFunction.AllowTextBoxDecimal(sender, e, Var.gSysParas.AmountDecimalPlaces, false);
        }

        /// <summary>
        /// Returns the highest sqid created by the current user for this owner. HandlePrint reads
        /// it right after saving a new quotation to find the id to print.
        /// </summary>
        private string GetLatestIDAfterAddNew()
        {
            string strSQL = null;
            string strLatestID = null;

            try
            {
                strSQL = "select max(sqid) as max_id from sq " +
                " where owner_id=" + Var.gstrOwnerID +
                " and created_by=" + Var.gUser.UserID.ToString();

                strLatestID = MysqlClass.GetOneFieldValue(strSQL);
            }
            catch (Exception er)
            {
                MessageBox.Show(er.Message);
            }

            return strLatestID;
        }

        /// <summary>
        /// Builds a fingerprint of the editable state. It concatenates customer, sales, date,
        /// address, subtotal, a tax flag with rate and tax fees, other fees, total after discount
        /// and description. Then come each row's qty, prices, amount, remark and, when
        /// SeparateShipDateSO is on, its ship date. The result is hashed with EncryptClass.GetMd5.
        /// Null values are skipped, and null is returned if anything throws.
        /// </summary>
        private string GetFlagForNeedSave()
        {
            string strFlag = null;
            string strTotal = "";

            try
            {
                if (this.cboCustomer.SelectedValue != null)
                {
                    strTotal = this.cboCustomer.SelectedValue.ToString();
                }

                if (this.cboSales.SelectedValue != null)
                {
                    strTotal = strTotal + this.cboSales.SelectedValue.ToString();
                }

                if (this.dateVoucher.SelectedDate != null)
                {
                    strTotal = strTotal + PblFunction.FormatDate(this.dateVoucher.SelectedDate.Value);
                }

                if (this.cboCustomerAddr.SelectedValue != null)
                {
                    strTotal = strTotal + this.cboCustomerAddr.SelectedValue.ToString();
                }

                strTotal = strTotal + this.txtSubtotal.Text.ToString().Trim();

                if (this.chkIncludeTax.IsChecked == true)
                {
                    strTotal = strTotal + "1";
                    strTotal = strTotal + this.txtTaxRate.Text.Trim();
                    strTotal = strTotal + this.txtTaxFees.Text.Trim();
                }
                else
                {
                    strTotal = strTotal + "0";
                }

                strTotal = strTotal + this.txtOtherFees.Text.Trim();

                strTotal = strTotal + this.txtTotalAmountAfterDiscount.Text.ToString().Trim();

                strTotal = strTotal + this.txtDesc.Text.ToString().Trim();

                for (var i = 0; i < this.mcolGoodsChose.Count; i++)
                {
                    if (this.mcolGoodsChose[i].QTY != null)
                    {
                        strTotal = strTotal + this.mcolGoodsChose[i].QTY;
                    }
                    if (this.mcolGoodsChose[i].UnitPrice != null)
                    {
                        strTotal = strTotal + this.mcolGoodsChose[i].UnitPrice;
                    }
                    if (this.mcolGoodsChose[i].PriceAfterDiscount != null)
                    {
                        strTotal = strTotal + this.mcolGoodsChose[i].PriceAfterDiscount;
                    }
                    if (this.mcolGoodsChose[i].Amount != null)
                    {
                        strTotal = strTotal + this.mcolGoodsChose[i].Amount;
                    }
                    if (this.mcolGoodsChose[i].Remark != null)
                    {
                        strTotal = strTotal + this.mcolGoodsChose[i].Remark;
                    }
                    if (Var.gSysParas.SeparateShipDateSO == true && this.mcolGoodsChose[i].ShipDate != null)
                    {
                        strTotal = strTotal + this.mcolGoodsChose[i].ShipDate;
                    }
                }

                strFlag = EncryptClass.GetMd5(strTotal, 32);
            }
            catch (Exception er)
            {
                MessageBox.Show(er.Message);
            }

            return strFlag;
        }

        /// <summary>
        /// True when the current fingerprint differs from mstrOldFlagForNeedSave; the new
        /// fingerprint is also kept in mstrNewFlagForNeedSave. Returns false when an exception is
        /// caught.
        /// </summary>
        private bool NeedSave()
        {
            bool blnNeed = false;

            try
            {
                mstrNewFlagForNeedSave = GetFlagForNeedSave();
                if (mstrNewFlagForNeedSave.Equals(this.mstrOldFlagForNeedSave) == true)
                {
                    blnNeed = false;
                }
                else
                {
                    blnNeed = true;
                }
            }
            catch (Exception er)
            {
                MessageBox.Show(er.Message);
            }

            return blnNeed;
        }

        /// <summary>
        /// Reads voucher_no for a quotation id. HandlePrint uses it after saving a new quotation,
        /// because by then the form has been cleared.
        /// </summary>
        private string GetVoucherNo(string strID)
        {
            string strSQL = null;
            string strVoucherNo = null;

            try
            {
                strSQL = "select voucher_no from sq where sqid=" + strID;

                strVoucherNo = MysqlClass.GetOneFieldValue(strSQL);
            }
            catch (Exception er)
            {
                MessageBox.Show(er.Message);
            }

            return strVoucherNo;
        }

        /// <summary>
        /// Shared by print (type 1), preview (type 2) and export (type 3). It first makes sure the
        /// quotation is in the database: ADD saves and looks up the new id, MODIFY offers to save
        /// unsaved changes, and VIEW uses the loaded voucher number. Print then needs a usable
        /// printer, and export needs a target file. ExcelHelper.PrintQuotation gets the id, the
        /// type and the file path, which is null unless exporting.
        /// </summary>
        private void HandlePrint(object sender, RoutedEventArgs e, int intPrintType)
        {
            bool blnFormatPrinter = false;
            string strFullPath = null;
            string strVoucherNo = null; 

            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                this.btnPrint.IsEnabled = false;
                this.btnPreview.IsEnabled = true;

                switch (mintOPType)
                {
                    // In ADD, Save clears the form after committing, so the new id is looked up
                    // afterwards and the voucher number is read from the database. Without add
                    // rights nothing is printed.
                    case (Mode.OPType.ADD):
                        if (Var.gUser.SqAdd == 1 || Var.gUser.IsAdmin == 1)
                        {
                            if (Save(false, false) == false)
                            {
                                return;
                            }

                            mstrCurQuotationID = GetLatestIDAfterAddNew();
                            if (mstrCurQuotationID == null)
                            {
                                MessageBox.Show(PblFunction.ReadTextFromLanguage("30252"));
                                return;
                            }
                            strVoucherNo = GetVoucherNo(mstrCurQuotationID);
                        }
                        else
                        {
                            return;
                        }

                        break;

                    // In MODIFY, declining to save still prints, using the last saved data under
                    // mstrCurQuotationID. Users without edit rights get no prompt at all.
                    case (Mode.OPType.MODIFY):
                        if (Var.gUser.SqEdit == 1 || Var.gUser.IsAdmin == 1)
                        {
                            if (NeedSave() == true)
                            {
                                if (MessageBox.Show(PblFunction.ReadTextFromLanguage("30215"), PblFunction.ReadTextFromLanguage("30021"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                                {
                                    if (Save(false, false) == false)
                                    {
                                        return;
                                    }
                                }
                            }
                        }

                        strVoucherNo = this.txtVoucherNo.Text;
                        break;

                    default:
                        strVoucherNo = this.txtVoucherNo.Text;
                        break;
                }

                switch (intPrintType)
                {
                    // Print needs the printer stored under active_printer for sq. When that is
                    // empty or the printer no longer exists, blnFormatPrinter makes the finally
                    // block open printer settings.
                    case 1:
                        string strName = Var.giniLocalConfig.ReadString("active_printer", "sq", "");
                        if (strName.Length <= 0)
                        {
                            blnFormatPrinter = true;
                            MessageBox.Show(PblFunction.ReadTextFromLanguage("30030"));
                            return;
                        }

                        if (PrinterClass.ExistedPrinterName(strName) == false)
                        {
                            blnFormatPrinter = true;
                            MessageBox.Show(PblFunction.ReadTextFromLanguage("30031"));
                            return;
                        }
                        break;
                    case 3:
                        strFullPath = ExportExcel(strVoucherNo);
                        if (strFullPath == null)
                        {
                            return;
                        }
                        break;
                    default:
                        break;
                }

                ExcelHelper.PrintQuotation(mstrCurQuotationID, intPrintType, strFullPath);
            }
            catch (Exception er)
            {
                MessageBox.Show(er.Message);
            }
            finally
            {
                this.btnPrint.IsEnabled = true;
                this.btnPreview.IsEnabled = true;

                Mouse.OverrideCursor = null;

                if (blnFormatPrinter == true)
                {
                    // Raising Click on btnPrinterSettings runs btnPrinterSettings_Click after the
                    // buttons are re-enabled and the wait cursor is cleared.
                    this.btnPrint.Dispatcher.Invoke(new Action(() => this.btnPrinterSettings.RaiseEvent(new RoutedEventArgs(Button.ClickEvent))));
                }
            }
        }
        
        /// <summary>
        /// Asks where to save and copies the price_quote.xlsx template there. It returns the target
        /// path, or null when the dialog is cancelled, the template is missing or a step throws.
        /// HandlePrint passes the returned path on to ExcelHelper.PrintQuotation.
        /// </summary>
        private string ExportExcel(string strVoucherNo)
        {
            string strFullDesPath = null;
            string strFullTemplatePath = null;
            string strFullTemplatePath_Resources = null;
            bool blnSuccess = false;
            string strFileName = "price_quote.xlsx";

            try
            {
                // The suggested file name joins a localized prefix, the voucher number, a dash and
                // the current time string from PblFunction.GetCurTimeStr.
                string strFileNameForSave = PblFunction.ReadTextFromLanguage("20411") + strVoucherNo + "-" + PblFunction.GetCurTimeStr(false) + ".xlsx";

                Microsoft.Win32.SaveFileDialog SaveFileDialog = new Microsoft.Win32.SaveFileDialog();
                SaveFileDialog.Title = PblFunction.ReadTextFromLanguage("10002");
                SaveFileDialog.FileName = strFileNameForSave;
                SaveFileDialog.DefaultExt = ".xlsx";
                SaveFileDialog.Filter = "Excel|*.xlsx";

                bool? result = SaveFileDialog.ShowDialog();
                if (result == true)
                {
                    strFullDesPath = SaveFileDialog.FileName.ToString();
                }
                else
                {
                    return null;
                }

                // The template is taken from Local under the template folder. When it is missing
                // there, it is first copied in from Resources\Template, so later exports find it
                // in Local. Both copies overwrite an existing file.
                strFullTemplatePath = AppDomain.CurrentDomain.BaseDirectory.ToString() + @"Local\" + ExcelHelper.GetPrintTemplateFolderName() + @"\" + strFileName;
                if (File.Exists(strFullTemplatePath) == false)
                {
                    strFullTemplatePath_Resources = AppDomain.CurrentDomain.BaseDirectory.ToString() + @"Resources\" + @"Template\" + ExcelHelper.GetPrintTemplateFolderName() + @"\" + strFileName;
                    if (File.Exists(strFullTemplatePath_Resources) == false)
                    {
                        MessageBox.Show(PblFunction.ReadTextFromLanguage("30104") + "\n" + strFileName);
                        return null;
                    }
                    File.Copy(strFullTemplatePath_Resources, strFullTemplatePath, true);
                }
                File.Copy(strFullTemplatePath, strFullDesPath, true);

                blnSuccess = true;
            }
            catch (Exception er)
            {
                MessageBox.Show(er.Message);
            }
            finally
            {
                // Any failure after the dialog nulls the path, so HandlePrint stops without
                // calling PrintQuotation.
                if (blnSuccess == false)
                {
                    strFullDesPath = null;
                }
            }

            return strFullDesPath;
        }

        /// <summary>
        /// Preview is print type 2 and Print is type 1. Both go through HandlePrint, which may save
        /// first.
        /// </summary>
        private void btnPreview_Click(object sender, RoutedEventArgs e)
        {
            HandlePrint(sender, e, 2);
        }

        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            HandlePrint(sender, e, 1);
        }

        /// <summary>
        /// Opens printer setup modally, owned by the main window. HandlePrint raises this button's
        /// click when no usable printer is configured.
        /// </summary>
        private void btnPrinterSettings_Click(object sender, RoutedEventArgs e)
        {
            Settings.PrinterSetupWindow win = new Settings.PrinterSetupWindow();
            win.Owner = (MainWindow)(Window.GetWindow(this));
            win.ReceiverData(5);
            win.ShowDialog();
        }

        /// <summary>
        /// Calls OpenTab on the main window with this click's arguments and index 2.
        /// </summary>
        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            MainWindow mainWin = (MainWindow)(Window.GetWindow(this));
            mainWin.OpenTab(sender, e, 2);
        }

        private void txtTaxRate_KeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = PblFunction.AllowTextBoxDecimal(sender, e, 2, false);
        }

        /// <summary>
        /// Showing the tax panel also recomputes totals, so the tax is added at once. Unchecking
        /// below hides the panel and recomputes the totals without it.
        /// </summary>
        private void chkIncludeTax_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                this.spIncludeTax.Visibility = Visibility.Visible;
                UpdateTotalQtyAmount();
            }
            catch (Exception er)
            {
                MessageBox.Show(er.Message);
            }
        }

        private void chkIncludeTax_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                this.spIncludeTax.Visibility = Visibility.Collapsed;
                UpdateTotalQtyAmount();
            }
            catch (Exception er)
            {
                MessageBox.Show(er.Message);
            }
        }

        /// <summary>
        /// Recomputes totals as the tax rate changes while tax is included. When no invoice type is
        /// selected yet, one is picked from the rate: 6 or more selects "2", 3 or less selects "1",
        /// and a rate between 3 and 6 leaves it unselected. Example: 13 selects "2". The
        /// cboInvoiceType null check covers calls made during InitializeComponent.
        /// </summary>
        private void txtTaxRate_TextChanged(object sender, TextChangedEventArgs e)
        {
            decimal decTaxRate;

            try
            {
                if (this.chkIncludeTax.IsChecked == false)
                {
                    return;
                }

                if (this.txtTaxRate.Text.Trim().Length <= 0)
                {
                    return;
                }

                if(this.cboInvoiceType == null)
                {
                    return;
                }    

                if (this.cboInvoiceType.SelectedValue == null)
                {
                    string strTaxRate = (sender as TextBox).Text.Trim();
                    if (strTaxRate.Length <= 0)
                    {
                        return;
                    }
                    decTaxRate = decimal.Parse(strTaxRate);

                    if (decTaxRate >= 6)
                    {
                        this.cboInvoiceType.SelectedValue = 2.ToString();
                    }
                    else if (decTaxRate <= 3)
                    {
                        this.cboInvoiceType.SelectedValue = 1.ToString();
                    }
                }

                UpdateTotalQtyAmount();
            }
            catch (Exception er)
            {
                MessageBox.Show(er.Message);
            }
        }

        /// <summary>
        /// Export runs only when ExcelHelper.HasInstalledMsOffice returns true; otherwise the click
        /// does nothing and shows no message.
        /// </summary>
        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (ExcelHelper.HasInstalledMsOffice() == false)
                {
                    return;
                }

                HandlePrint(sender, e, 3);
            }
            catch (Exception er)
            {
                MessageBox.Show(er.Message);
            }
        }

        /// <summary>
        /// Filters customers by name as the user types. A name matches when it contains the keyword
        /// as typed, in lower case or in upper case; for example "ab" matches names containing "ab"
        /// or "AB". The combo is rebound to the matches, its selection cleared and its drop-down
        /// opened. An empty keyword restores the full list when the combo is not already showing
        /// all of it.
        /// </summary>
        private void cboCustomer_KeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                string strKeywords = this.cboCustomer.Text.Trim();

                if (strKeywords == null || strKeywords.Length <= 0)
                {
                    if (this.cboCustomer.Items.Count != this.mcolCustomers.Count)
                    {
                        this.cboCustomer.ItemsSource = null;
                        this.cboCustomer.ItemsSource = this.mcolCustomers;
                    }
                }
                else
                {
                    ObservableCollection<CustomerClass> mcolCustomersTmp = new ObservableCollection<CustomerClass>();
                    mcolCustomersTmp.Clear();

                    foreach (CustomerClass myCustomerClass in this.mcolCustomers)
                    {
                        if (myCustomerClass != null && myCustomerClass.customer_name != null)
                        {
                            if ((myCustomerClass.customer_name.Contains(strKeywords) == true) ||
                            (myCustomerClass.customer_name.Contains(strKeywords.ToLower()) == true) ||
                            (myCustomerClass.customer_name.Contains(strKeywords.ToUpper()) == true))
                            {
                                mcolCustomersTmp.Add(myCustomerClass);
                            }
                        }
                    }

                    this.cboCustomer.ItemsSource = null;
                    this.cboCustomer.ItemsSource = mcolCustomersTmp;
                    this.cboCustomer.SelectedIndex = -1;
                    this.cboCustomer.IsDropDownOpen = true;
                }
            }
            catch (Exception er)
            {
                MessageBox.Show(er.Message);
            }
        }

        /// <summary>
        /// Any change to other fees recomputes the totals. This handler has no focus guard, so text
        /// set from code triggers it as well.
        /// </summary>
        private void txtOtherFees_TextChanged(object sender, TextChangedEventArgs e)
        {
            UpdateTotalQtyAmount();
        }

        /// <summary>
        /// Renumbers RowNo 1..n in list order. SN is left alone, because the handlers find rows by
        /// it.
        /// </summary>
        private void UpdateAllRowNo()
        {
            try
            {
                for (int i = 0; i < this.mcolGoodsChose.Count; i++)
                {
                    this.mcolGoodsChose[i].RowNo = (i + 1).ToString();
                }
            }
            catch (Exception er)
            {
                MessageBox.Show(er.Message);
            }
        }

        /// <summary>
        /// Quantity keys are limited to QtyDecimalPlaces. The price, discount and amount handlers
        /// below use the same helper with their own decimal places.
        /// </summary>
        private void txtQTY_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {              
                e.Handled = PblFunction.AllowTextBoxDecimal(sender, e, Var.gSysParas.QtyDecimalPlaces, false);
            }
            catch (Exception er)
            {
                MessageBox.Show(er.Message);
            }
        }

        private void txtUnitPrice_KeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = PblFunction.AllowTextBoxDecimal(sender, e, Var.gSysParas.PriceDecimalPlaces, false);
        }

        private void txtDiscountRate_KeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = PblFunction.AllowTextBoxDecimal(sender, e, 2, false);
        }

        private void txtUnitPriceAfterDiscount_KeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = PblFunction.AllowTextBoxDecimal(sender, e, Var.gSysParas.PriceDecimalPlaces, false);
        }

        private void txtAmount_KeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = PblFunction.AllowTextBoxDecimal(sender, e, Var.gSysParas.AmountDecimalPlaces, false);
        }
    }
}
