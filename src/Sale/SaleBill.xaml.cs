/*
 * Runs a WPF sale bill form that creates, edits, views, prints and exports a sale or a sale
 * return, either from scratch or from the unshipped lines of a sales order. ReceiveData sets the
 * mode and the return flag, then loads the header, lines and amounts from the sb, stock_io and so
 * tables into the controls and into mcolGoodsChose, the collection the grid is bound to. Grid text
 * boxes carry their line's SN in their Tag, and their TextChanged handlers act only while a
 * got-focus flag is set; each recomputes price, discount rate and amount for the line and then
 * calls UpdateTotalQtyAmount. Save validates the input, then writes the bill header, the money_io
 * record, the stock_io lines, the order's shipped quantity and the customer's exclusive prices
 * inside one transaction, which its finally block commits or rolls back. Most methods share the
 * one connection from MysqlClass and close it before and after their queries.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using MySql.Data.MySqlClient;
using seltalor.MyClass;
using System.Windows.Resources;
using System.Collections.ObjectModel;
using System.Drawing.Printing;
using Microsoft.Win32;
using System.Text.RegularExpressions;

namespace seltalor.Sale
{
	//销售开单
	public partial class SaleBill : UserControl
	{
		/// <summary>
		/// Lines shown in the grid; InitCtrls binds it as ItemsSource. Every edit handler finds its
		/// line by SN, and the save methods walk this collection in order.
		/// </summary>
		private ObservableCollection<GoodsChoseClass> mcolGoodsChose = new ObservableCollection<GoodsChoseClass>();
		/// <summary>
		/// Lines the user removed while modifying a saved bill. imgRemove adds to it in modify
		/// mode, and SaveBillDetail deletes the matching stock_io rows by DetailID before it writes
		/// the remaining lines.
		/// </summary>
		private ObservableCollection<GoodsChoseClass> mcolGoodsRemove = new ObservableCollection<GoodsChoseClass>();//will be removed
		/// <summary>
		/// Full customer list filled by LoadCustomers; cboCustomer_KeyUp builds filtered copies
		/// from it and restores it when the search text is cleared.
		/// </summary>
		private ObservableCollection<CustomerClass> mcolCustomers = new ObservableCollection<CustomerClass>();
		/// <summary>
		/// Column positions in grd, so they must track the XAML column order. The barcode column is
		/// shown together with the keyword box when barcodes are enabled.
		/// </summary>
		private const int GRID_INDEX_BARCODE = 3;
		/// <summary>
		/// First of five adjacent user-defined columns; UpdateUDFTitle walks indexes 20 to 24 for
		/// UDF1 to UDF5.
		/// </summary>
		private const int GRID_INDEX_UDF1 = 20;
		private const int GRID_INDEX_GOODS_LOCATION = 25;
		/// <summary>
		/// Set by AddToCart so that SelectGoods, after the picker dialog closes, recalculates the
		/// totals once instead of after every added item.
		/// </summary>
		private bool mblnNeedToRefreshTotalQTY = false;
		/// <summary>
		/// Mode for the current bill. It decides whether loading happens, whether saving inserts or
		/// updates, whether lines are editable and which controls are visible.
		/// </summary>
		private int mintOPType = Mode.OPType.ADD; //1: add; 2:modify; 3; view; 5:from order
		/// <summary>
		/// When true, displayed quantities carry a minus sign, stock_io and money_io use voucher
		/// type 4 instead of 3, stored quantities are positive instead of negative, and exclusive
		/// prices are not updated.
		/// </summary>
		private bool mblnIsReturn = false;//true is return, false is sale
		/// <summary>
		/// Last mode and id passed to ReceiveData, kept apart for sale and return so that each kind
		/// of bill keeps its own value.
		/// </summary>
		public static int gintOPTypeSallBill = -1;
		public static int gintOPTypeSallReturn = -1;
		public static string gstrBillIDSallBill = null;
		public static string gstrBillIDSallReturn = null;

		/// <summary>
		/// Focus flags: each TextChanged handler returns at once unless its box has focus. Values
		/// written by code, such as a recalculated amount, therefore do not trigger another round
		/// of recalculation.
		/// </summary>
		private bool mblnGotFocusQty = false;
		private bool mblnGotFocusUnitPrice = false;
		private bool mblnGotFocusDicountRate = false;
		private bool mblnGotFocusDisPrice = false;
		private bool mblnGotFocusAmount = false;
		private bool mblnGotFocusTotalDisAmount = false;
		private bool mblnGotFocusRateForWhole = false;
		/// <summary>
		/// Running serial for new lines. It only grows until a load, InitCtrls or ClearData resets
		/// it, so removing a line does not free its SN and SNs stay unique while RowNo is
		/// renumbered.
		/// </summary>
		private int mintSN = 0;
		/// <summary>
		/// Sales order linked to this bill. When it is set, Save also updates the order's shipped
		/// quantities inside the same transaction.
		/// </summary>
		private string mstrOrderID = null;

		/// <summary>
		/// sbid of the bill being modified or viewed. HandlePrint also sets it to the newest bill
		/// after saving a new one, because printing needs a stored id.
		/// </summary>
		private string mstrCurBillID = null;//表头
		/// <summary>
		/// MD5 fingerprints of the form content; NeedSave compares the value computed after loading
		/// with a fresh one to detect unsaved edits.
		/// </summary>
		private string mstrOldFlagForNeedSave = null;
		private string mstrNewFlagForNeedSave = null;
		
		public SaleBill()
		{
			try
			{
				// InitCtrls must run first: it sets column visibility and binds the grid.
				// LoadWarehouse fills the shared warehouse list that GetWarehouseName and the
				// grid's warehouse combo boxes read, so it must run before any bill is loaded.
				InitializeComponent();
				InitCtrls();
				LoadCustomers();
				UpdateUDFTitle();
				// Passing null hides the debt label and value until a customer is chosen.
				CustomerDebt(null);
				LoadWarehouse(true);
			}
			catch(Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}
		/// <summary>
		/// Shows or hides each of the five user-defined goods columns from the system settings and
		/// gives visible ones the configured header text. The index is advanced after each column,
		/// so the five columns must stay adjacent starting at GRID_INDEX_UDF1.
		/// </summary>
		private void UpdateUDFTitle()
		{
			try {
				int intMyIndex = GRID_INDEX_UDF1;

				if (Var.gSysParas.EnabledGoodsUDF1) {
					this.grd.Columns[intMyIndex].Visibility = Visibility.Visible;
					this.grd.Columns[intMyIndex].Header = Var.gSysParas.GoodsUDFName1;
				} else
					this.grd.Columns[intMyIndex].Visibility = Visibility.Collapsed;
				intMyIndex = intMyIndex + 1;

				if (Var.gSysParas.EnabledGoodsUDF2) {
					this.grd.Columns[intMyIndex].Visibility = Visibility.Visible;
					this.grd.Columns[intMyIndex].Header = Var.gSysParas.GoodsUDFName2;
				} else
					this.grd.Columns[intMyIndex].Visibility = Visibility.Collapsed;
				intMyIndex = intMyIndex + 1;

				if (Var.gSysParas.EnabledGoodsUDF3) {
					this.grd.Columns[intMyIndex].Visibility = Visibility.Visible;
					this.grd.Columns[intMyIndex].Header = Var.gSysParas.GoodsUDFName3;
				} else
					this.grd.Columns[intMyIndex].Visibility = Visibility.Collapsed;
				intMyIndex = intMyIndex + 1;

				if (Var.gSysParas.EnabledGoodsUDF4) {
					this.grd.Columns[intMyIndex].Visibility = Visibility.Visible;
					this.grd.Columns[intMyIndex].Header = Var.gSysParas.GoodsUDFName4;
				} else
					this.grd.Columns[intMyIndex].Visibility = Visibility.Collapsed;
				intMyIndex = intMyIndex + 1;

				if (Var.gSysParas.EnabledGoodsUDF5) {
					this.grd.Columns[intMyIndex].Visibility = Visibility.Visible;
					this.grd.Columns[intMyIndex].Header = Var.gSysParas.GoodsUDFName5;
				} else
					this.grd.Columns[intMyIndex].Visibility = Visibility.Collapsed;
			}
			catch(Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		/// <summary>
		/// True when the user holds any of add, edit or admin rights and the mode is not view. A
		/// user with only edit rights thus also gets true in add mode, and an administrator gets
		/// false when viewing.
		/// </summary>
		private bool CanAddEdit(int intOPType)
		{
			if(Var.gUser.SbAdd == 1 || Var.gUser.SbEdit == 1 || Var.gUser.IsAdmin == 1) {
				if(intOPType != Mode.OPType.VIEW) {
					return true;
				}
			}
			return false;
		}

		private void Permission(int intOPType)
		{
			try
			{
				// One result drives the enabled state of the totals and collection fields and the
				// visibility of the editing buttons, so view mode and users without rights see a
				// read-only form.
				bool blnEnabled = this.CanAddEdit(intOPType);
				txtTotalAmountAfterDiscount.IsEnabled = blnEnabled;
				txtDiscountRateWhole.IsEnabled = blnEnabled;
				txtThisCollection.IsEnabled = blnEnabled;
				cboSettlementAccount.IsEnabled = blnEnabled;
				if(blnEnabled == true) {
					// The barcode box is shown only when editing is allowed and the barcode
					// setting is on; otherwise it stays hidden.
					if(Var.gSysParas.EnabledBarcode)
						this.txtKeywords.Visibility = Visibility.Visible;
					else
						this.txtKeywords.Visibility = Visibility.Hidden;
					btnSelectGoods.Visibility = Visibility.Visible;
					btnSave.Visibility = Visibility.Visible;
					this.chkSynWarehouse.Visibility = Visibility.Visible;
					this.chkSynQTY.Visibility = Visibility.Visible;
				} else {
					this.txtKeywords.Visibility = Visibility.Hidden;
					btnSelectGoods.Visibility = Visibility.Hidden;
					btnSave.Visibility = Visibility.Hidden;
					this.chkSynWarehouse.Visibility = Visibility.Collapsed;
					this.chkSynQTY.Visibility = Visibility.Collapsed;
				}
				//print
				if(Var.gUser.SbPrint == 1 || Var.gUser.IsAdmin == 1) {
					// Print, preview and printer settings are visible with print rights or admin
					// rights, independent of the mode, so a viewed bill can still be printed.
					btnPreview.Visibility = Visibility.Visible;
					btnPrint.Visibility = Visibility.Visible;
					btnPrinterSettings.Visibility = Visibility.Visible;

				} else {
					btnPreview.Visibility = Visibility.Collapsed;
					btnPrint.Visibility = Visibility.Collapsed;
					btnPrinterSettings.Visibility = Visibility.Collapsed;
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		/// <summary>
		/// Resets the line list and serial, sets column visibility from system settings, fills the
		/// salesman and settlement account combos, selects the current user as salesman and today
		/// as the date, and binds the grid.
		/// </summary>
		private void InitCtrls()
		{
			try
			{
				this.mintSN = 0;
				this.mcolGoodsChose.Clear();

				if (Var.gSysParas.EnabledBarcode) {
					this.txtKeywords.Visibility = Visibility.Visible;
					this.grd.Columns[GRID_INDEX_BARCODE].Visibility = Visibility.Visible;
				}
				else {
					this.txtKeywords.Visibility = Visibility.Hidden;
					this.grd.Columns[GRID_INDEX_BARCODE].Visibility = Visibility.Collapsed;
				}

				if (Var.gSysParas.EnabledGoodsLocation) {
					this.grd.Columns[GRID_INDEX_GOODS_LOCATION].Visibility = Visibility.Visible;
				}
				else {
					this.grd.Columns[GRID_INDEX_GOODS_LOCATION].Visibility = Visibility.Collapsed;
				}

				UserClass.cboLoadEmployers(this.cboSales, true);
				// Defaults the salesman to the logged-in user; LoadBaseInfo later replaces it by
				// name when a stored bill is opened.
				this.cboSales.SelectedValue = Var.gUser.UserID;

				this.dateVoucher.SelectedDate = DateTime.Now;

				SettlementAccountClass.cboLoadData(this.cboSettlementAccount, true);
				// Starts hidden; txtThisCollection_TextChanged shows it as soon as a nonzero
				// collection is typed, and Save demands an account only while it is visible.
				this.cboSettlementAccount.Visibility = Visibility.Hidden;

				// Columns 16 and 17 and the synchronize-discount check box appear only when
				// single-row discount is enabled and the language id is 0; the check box is shown
				// only to users who may edit.
				if(Var.gSysParas.EnabledSingleRowDiscount && Var.gintCurLanguageID == 0) {
					this.grd.Columns[16].Visibility = Visibility.Visible;
					this.grd.Columns[17].Visibility = Visibility.Visible;
					if(CanAddEdit(mintOPType) == true) {
						this.chkSynDiscountRate.Visibility = Visibility.Visible;
					} else {
						this.chkSynDiscountRate.Visibility = Visibility.Collapsed;
					}

				} else {
					this.grd.Columns[16].Visibility = Visibility.Collapsed;
					this.grd.Columns[17].Visibility = Visibility.Collapsed;
					this.chkSynDiscountRate.Visibility = Visibility.Collapsed;
				}

				// The whole-bill discount panel also depends on language id 0.
				if (Var.gintCurLanguageID == 0) {
					this.spDiscountForWhole.Visibility = Visibility.Visible;
				} 
				else {
					this.spDiscountForWhole.Visibility = Visibility.Collapsed;
				}
				// ItemsSource is set to null first so the grid rebinds to the collection even if
				// it was already its source.
				this.grd.ItemsSource = null;
				this.grd.ItemsSource = mcolGoodsChose;
			}
			catch(Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		/// <summary>
		/// Fills mcolGoodsChose with the stored lines of a bill: stock_io rows for this voucher
		/// with voucher type 3 or 4, joined to goods, units and brand, in row_id order.
		/// blnNeedCloseCnn is false when the caller, such as ReceiveData, runs several loads on one
		/// connection and closes it itself.
		/// </summary>
		private void LoadBillDetail(string strBillID, bool blnNeedCloseCnn = true)
		{
			string strQTY;
			MySqlDataReader myDataReader = null;
			try
			{
				if (blnNeedCloseCnn) {
					MysqlClass.CloseCnn();
				}
				// Clearing the removal list too means a reload starts with no pending deletions.
				mcolGoodsChose.Clear();
				mcolGoodsRemove.Clear();

				// abs(qty) is read because stored quantities are signed: SaveBillDetail writes
				// sale lines as negative and return lines as positive. The display sign is then
				// rebuilt from mblnIsReturn.
				string strSQLDetail = "select stock_io.*, goods.goods_code,goods.model,goods.spec,goods.goods_name, "
						+ " goods.udf1 as goods_udf1,goods.udf2 as goods_udf2,goods.udf3 as goods_udf3,goods.udf4 as goods_udf4,goods.udf5 as goods_udf5, "
						+ " unit_s.unit_id as small_unit_id, unit_s.unit_name as small_unit_name, unit_b.unit_id as big_unit_id,unit_b.unit_name as big_unit_name, brand.brand_name,goods.enabled_double_units,goods.unit_conversion_rate,  "
						+ " stock_io.warehouse_id,  "
						+ " abs(qty) as abs_qty "
						+ " from  "
						+ " goods "
						+ " left join unit as unit_s on unit_s.unit_id=goods.small_unit_id "
						+ " left join unit as unit_b on unit_b.unit_id=goods.big_unit_id "
						+ " left join brand on brand.brand_id=goods.brand_id "
						+ " inner join stock_io on stock_io.goods_id=goods.goods_id "
						+ " where stock_io.voucher_id=@voucher_id and "
						+ " (voucher_type_id=3 or voucher_type_id=4)"
						+ " and goods.owner_id = @owner_id order by stock_io.row_id";

				MySqlCommand myCommand = new MySqlCommand(strSQLDetail, MysqlClass.Connection);
				myCommand.Parameters.AddWithValue("@voucher_id", strBillID);
				myCommand.Parameters.AddWithValue("@owner_id", Var.gstrOwnerID);
				myDataReader = myCommand.ExecuteReader();

				// SN numbering restarts at 1 for every load, so the tags built below match only
				// lines of this load.
				this.mintSN = 0;
				GoodsChoseClass aGood;
				while(myDataReader.Read())
				{
					aGood = new GoodsChoseClass();
					this.mintSN = this.mintSN + 1;
					aGood.DetailID = myDataReader["row_id"].ToString();
					aGood.SN = this.mintSN.ToString();
					aGood.GoodsID = myDataReader["goods_id"].ToString();
					// Combined tag such as "3-57" (SN 3, goods 57), split on '-' by the warehouse,
					// switch-unit and remove handlers.
					aGood.SNAndGoodsID = this.mintSN.ToString() + "-" + aGood.GoodsID;
					aGood.BrandName = myDataReader["brand_name"].ToString();
					aGood.GoodsCode = myDataReader["goods_code"].ToString();
					aGood.GoodsName = myDataReader["goods_name"].ToString();
					aGood.Model = myDataReader["model"].ToString();
					aGood.Spec = myDataReader["spec"].ToString();
					aGood.SmallUnitID = myDataReader["small_unit_id"].ToString();
					aGood.SmallUnitName = myDataReader["small_unit_name"].ToString();
					if (!(myDataReader["goods_udf1"] is System.DBNull))
						aGood.UDF1 = myDataReader["goods_udf1"].ToString();
					if (!(myDataReader["goods_udf2"] is System.DBNull))
						aGood.UDF2 = myDataReader["goods_udf2"].ToString();
					if (!(myDataReader["goods_udf3"] is System.DBNull))
						aGood.UDF3 = myDataReader["goods_udf3"].ToString();
					if (!(myDataReader["goods_udf4"] is System.DBNull))
						aGood.UDF4 = myDataReader["goods_udf4"].ToString();
					if (!(myDataReader["goods_udf5"] is System.DBNull))
						aGood.UDF5 = myDataReader["goods_udf5"].ToString();

					// Single-unit goods get no big unit and a conversion rate of 1, so later
					// quantity conversions leave the number unchanged.
					if (Int32.Parse(myDataReader["enabled_double_units"].ToString()) == 0)
					{//if it is single-unit
						aGood.EnabledDoubleUnits = false;
						aGood.BigUnitID = null;
						aGood.BigUnitName = null;
						aGood.UnitConversionRate = 1;
						
					}
					else
					{//if it is double-unit
						aGood.EnabledDoubleUnits = true;
						aGood.BigUnitID = myDataReader["big_unit_id"].ToString();
						aGood.BigUnitName = myDataReader["big_unit_name"].ToString();
						aGood.UnitConversionRate = System.Math.Round(decimal.Parse(myDataReader["unit_conversion_rate"].ToString()), Var.gSysParas.ConversationRateDecimalPlaces);
						
					}
					aGood.UnitID = myDataReader["unit_id"].ToString();
					// A line is in the small unit when its stored unit id equals the goods' small
					// unit id; any other id is treated as the big unit.
					if (aGood.UnitID.Equals(aGood.SmallUnitID) == true)
					{
						aGood.UnitName = aGood.SmallUnitName;
						aGood.UnsingSmallUnit = true;
					}
					else
					{
						aGood.UnitName = aGood.BigUnitName;
						aGood.UnsingSmallUnit = false;
					}
				
					
					// Example: a stored qty of -2.5000 reads as abs_qty 2.5000 and, with 2
					// quantity decimals, becomes "2.50"; a return line then shows "-2.50".
					strQTY = System.Math.Round(decimal.Parse(myDataReader["abs_qty"].ToString())
					                        , Var.gSysParas.QtyDecimalPlaces).ToString();
					if(this.mblnIsReturn == true) {
						aGood.QTY = "-" + strQTY;
					} else {
						aGood.QTY = strQTY;
					}
					
					aGood.UnitPrice = System.Math.Round(decimal.Parse(myDataReader["unit_price"].ToString())
					                                 , Var.gSysParas.PriceDecimalPlaces).ToString();
					// The line discount rate is rounded with the conversion rate's decimal places,
					// while the order loader rounds it to 2 places.
					aGood.DiscountRate = System.Math.Round(decimal.Parse(myDataReader["discount_rate"].ToString())
					                                    , Var.gSysParas.ConversationRateDecimalPlaces).ToString();
					aGood.PriceAfterDiscount = System.Math.Round(decimal.Parse(myDataReader["price_after_discount"].ToString())
					                                          , Var.gSysParas.PriceDecimalPlaces).ToString();
					// Amount is taken as stored, not recomputed from price and quantity, so a
					// saved bill shows exactly what was written.
					aGood.Amount = System.Math.Round(decimal.Parse(myDataReader["amount"].ToString()),Var.gSysParas.AmountDecimalPlaces).ToString();
					aGood.Remark = myDataReader["remark"].ToString();
					
					// View mode locks every line; IsEnabled also decides which lines the
					// synchronize options touch.
					if (this.mintOPType == Mode.OPType.VIEW) {
						aGood.IsEnabled = false;
					} else {
						aGood.IsEnabled = true;
					}
					// Marks the line as already stored, so SaveBillDetail updates its row through
					// DetailID instead of inserting a new one.
					aGood.IsNewAdded = false;
					if(aGood.EnabledDoubleUnits == true && aGood.IsEnabled == true) {
						aGood.IsVisibleForSwitchUnitIcon = true;
					} else {
						aGood.IsVisibleForSwitchUnitIcon = false;
					}
					
					aGood.WarehouseID = myDataReader["warehouse_id"].ToString();
					// Looks the name up in the shared warehouse list, which LoadWarehouse must
					// already have filled; an unknown id leaves the name null.
					aGood.WarehouseName = this.GetWarehouseName(aGood.WarehouseID);
					
					mcolGoodsChose.Add(aGood);
				}
				this.UpdateAllRowNo();
				
			}
			catch(Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
			finally {
				if(myDataReader != null) {
					if (!myDataReader.IsClosed ) {
						myDataReader.Close();
					}
					myDataReader = null;
				}
				if (blnNeedCloseCnn) {
					MysqlClass.CloseCnn();
				}
			}
		}

		/// <summary>
		/// Fills mcolGoodsChose from a sales order's detail rows that are not fully shipped, so a
		/// bill made from an order offers only the remaining quantities. Lines are marked new so
		/// that saving inserts them.
		/// </summary>
		private void LoadDetailByOrderID(string strOrderID, bool blnNeedCloseCnn = true)
		{
			MySqlDataReader myDataReader = null;
			try
			{
				if (blnNeedCloseCnn) {
					MysqlClass.CloseCnn();
				}

				// The shipped_qty < order_qty filter drops finished lines; abs(order_qty) is
				// selected but the loop below reads order_qty and shipped_qty directly.
				string strSQLDetail = "select so_detail.*, goods.goods_code,goods.model,goods.spec,goods.goods_name, "
					+ " goods.udf1 as goods_udf1,goods.udf2 as goods_udf2,goods.udf3 as goods_udf3,goods.udf4 as goods_udf4,goods.udf5 as goods_udf5, "
					+ " unit_s.unit_id as small_unit_id, unit_s.unit_name as small_unit_name, unit_b.unit_id as big_unit_id,unit_b.unit_name as big_unit_name, brand.brand_name,goods.enabled_double_units,goods.unit_conversion_rate,  "
					+ " so_detail.warehouse_id,  "
					+ " abs(order_qty) as abs_qty "
					+ " from  "
					+ " goods "
					+ " left join unit as unit_s on unit_s.unit_id=goods.small_unit_id "
					+ " left join unit as unit_b on unit_b.unit_id=goods.big_unit_id "
					+ " left join brand on brand.brand_id=goods.brand_id "
					+ " inner join so_detail on so_detail.goods_id=goods.goods_id "
					+ " where so_detail.soid=@soid and goods.owner_id = @owner_id"
					+ " and shipped_qty<order_qty order by so_detail.row_id";//detail id

				MySqlCommand myCommand = new MySqlCommand(strSQLDetail, MysqlClass.Connection);
				myCommand.Parameters.AddWithValue("@soid", strOrderID);
				myCommand.Parameters.AddWithValue("@owner_id", Var.gstrOwnerID);
				myDataReader = myCommand.ExecuteReader();

				this.mintSN = 0;
				GoodsChoseClass aGood;
				while(myDataReader.Read())
				{
					aGood = new GoodsChoseClass();
					this.mintSN = this.mintSN + 1;
					aGood.DetailID = myDataReader["row_id"].ToString();
					aGood.SN = this.mintSN.ToString();
					aGood.GoodsID = myDataReader["goods_id"].ToString();
					aGood.SNAndGoodsID = this.mintSN.ToString() + "-" + aGood.GoodsID;
					aGood.BrandName = myDataReader["brand_name"].ToString();
					aGood.GoodsCode = myDataReader["goods_code"].ToString();
					aGood.GoodsName = myDataReader["goods_name"].ToString();
					aGood.Model = myDataReader["model"].ToString();
					aGood.Spec = myDataReader["spec"].ToString();
					aGood.SmallUnitID = myDataReader["small_unit_id"].ToString();
					aGood.SmallUnitName = myDataReader["small_unit_name"].ToString();
					if (Int32.Parse(myDataReader["enabled_double_units"].ToString()) == 0)
					{//if it is single-unit
						aGood.EnabledDoubleUnits = false;
						aGood.BigUnitID = null;
						aGood.BigUnitName = null;
						aGood.UnitConversionRate = 1;
					}
					else
					{//if it is double-unit
						aGood.EnabledDoubleUnits = true;
						aGood.BigUnitID = myDataReader["big_unit_id"].ToString();
						aGood.BigUnitName = myDataReader["big_unit_name"].ToString();
						aGood.UnitConversionRate = System.Math.Round(decimal.Parse(myDataReader["unit_conversion_rate"].ToString()), Var.gSysParas.ConversationRateDecimalPlaces);
					}
					if (!(myDataReader["goods_udf1"] is System.DBNull))
						aGood.UDF1 = myDataReader["goods_udf1"].ToString();
					if (!(myDataReader["goods_udf2"] is System.DBNull))
						aGood.UDF2 = myDataReader["goods_udf2"].ToString();
					if (!(myDataReader["goods_udf3"] is System.DBNull))
						aGood.UDF3 = myDataReader["goods_udf3"].ToString();
					if (!(myDataReader["goods_udf4"] is System.DBNull))
						aGood.UDF4 = myDataReader["goods_udf4"].ToString();
					if (!(myDataReader["goods_udf5"] is System.DBNull))
						aGood.UDF5 = myDataReader["goods_udf5"].ToString();
					aGood.UnitID = myDataReader["unit_id"].ToString();
					if (aGood.UnitID.Equals(aGood.SmallUnitID) == true)
					{
						aGood.UnitName = aGood.SmallUnitName;
						aGood.UnsingSmallUnit = true;
					}
					else
					{
						aGood.UnitName = aGood.BigUnitName;
						aGood.UnsingSmallUnit = false;
					}
					

					aGood.OrderQTY = System.Math.Round(decimal.Parse(myDataReader["order_qty"].ToString())
					                                , Var.gSysParas.QtyDecimalPlaces).ToString();
					aGood.ShippedQTY = System.Math.Round(decimal.Parse(myDataReader["shipped_qty"].ToString())
					                                  , Var.gSysParas.QtyDecimalPlaces).ToString();
					// The proposed quantity is the unshipped remainder. Example: ordered 10.00,
					// shipped 4.00 gives UnShippedQTY and QTY 6.00.
					aGood.UnShippedQTY = System.Math.Round(decimal.Parse(myDataReader["order_qty"].ToString())- decimal.Parse(myDataReader["shipped_qty"].ToString())
					                                    , Var.gSysParas.QtyDecimalPlaces).ToString();
					aGood.QTY = aGood.UnShippedQTY;
					aGood.UnitPrice = System.Math.Round(decimal.Parse(myDataReader["unit_price"].ToString())
					                                 , Var.gSysParas.PriceDecimalPlaces).ToString();
					aGood.DiscountRate = System.Math.Round(decimal.Parse(myDataReader["discount_rate"].ToString())
					                                    , 2).ToString();
					aGood.PriceAfterDiscount = System.Math.Round(decimal.Parse(myDataReader["price_after_discount"].ToString())
					                                          , Var.gSysParas.PriceDecimalPlaces).ToString();
					// Amount is recomputed for the remaining quantity rather than copied from the
					// order. Example: price after discount 12.50 × 6.00 = 75.00.
					aGood.Amount = System.Math.Round(decimal.Parse(aGood.PriceAfterDiscount) * decimal.Parse(aGood.QTY), Var.gSysParas.AmountDecimalPlaces).ToString();
					aGood.Remark = myDataReader["remark"].ToString();
					
					if (this.mintOPType == Mode.OPType.VIEW) {
						aGood.IsEnabled = false;
					} else {
						aGood.IsEnabled = true;
					}
					// New so that SaveBillDetail inserts stock_io rows; the DetailID set above
					// comes from so_detail and is not used for updating.
					aGood.IsNewAdded = true;
					// The switch-unit icon is hidden in from-order mode, so order lines keep the
					// unit they were ordered in.
					if(aGood.EnabledDoubleUnits == true && aGood.IsEnabled == true && this.mintOPType != Mode.OPType.FROM_ORDER) {//mintOPType == Mode.OPType.FROM_ORDER, from order
						aGood.IsVisibleForSwitchUnitIcon = true;
					} else {
						aGood.IsVisibleForSwitchUnitIcon = false;
					}

					aGood.WarehouseID = myDataReader["warehouse_id"].ToString();
					aGood.WarehouseName = this.GetWarehouseName(aGood.WarehouseID);
					
					mcolGoodsChose.Add(aGood);
				}
				this.UpdateAllRowNo();
				// Nothing loaded from an order can be pending deletion.
				this.mcolGoodsRemove.Clear();
				
			}
			catch(Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
			finally {
				if(myDataReader != null) {
					if (!myDataReader.IsClosed ) {
						myDataReader.Close();
					}
					myDataReader = null;
				}
				if (blnNeedCloseCnn) {
					MysqlClass.CloseCnn();
				}
			}
		}

		/// <summary>
		/// Loads the bill header from sb into the form: voucher number, customer, address, salesman
		/// name, date, description and any linked order. The customer and address are applied only
		/// after the reader is closed.
		/// </summary>
		private void LoadBaseInfo(string strBillID, bool blnNeedCloseCnn = true)
		{
			string strCustomerID = null;
			string strAddrID = null;
			string strOrderVoucher = null;
			MySqlDataReader myDataReader = null;
			try
			{
				if (blnNeedCloseCnn) {
					MysqlClass.CloseCnn();
				}
				string strSQLBase = "select sb.*,user.fullname as sales_name, "
					+ " so.voucher_no as order_voucher_no  "
					+ " from sb "//表头
					+ " left join user on user.user_id =sb.sales_id "
					+ " left join so on so.soid=sb.soid "
					+ " where sb.sbid=@sbid";

				MySqlCommand myCommand = new MySqlCommand(strSQLBase, MysqlClass.Connection);
				myCommand.Parameters.AddWithValue("@sbid", strBillID);
				myDataReader = myCommand.ExecuteReader();
				if(myDataReader.Read())
				{
					txtVoucherNo.Text = myDataReader["voucher_no"].ToString();
					strCustomerID = myDataReader["customer_id"].ToString();
					strAddrID = myDataReader["custeomer_address_id"].ToString();
					cboSales.Text = myDataReader["sales_name"].ToString();
					this.dateVoucher.SelectedDate = Convert.ToDateTime(myDataReader["voucher_date"]);
					txtDesc.Text = myDataReader["description"].ToString();

					strOrderVoucher = myDataReader["order_voucher_no"].ToString();
					txtOrderVoucherNo.Text = strOrderVoucher;
					// The order voucher panel is visible only when the bill was made from an
					// order.
					if (strOrderVoucher != null && strOrderVoucher.Length > 0) {
						this.spOrderVoucherNo.Visibility = Visibility.Visible;
					} else {
						this.spOrderVoucherNo.Visibility = Visibility.Collapsed;
					}
					if (!(myDataReader["soid"] is System.DBNull))
						this.mstrOrderID = myDataReader["soid"].ToString();
				}

				// The reader is closed before the combo boxes are set, because setting cboCustomer
				// fires cboCustomer_SelectionChanged, which loads the customer's debt and
				// addresses.
				if (myDataReader != null) {
					if (!myDataReader.IsClosed ) {
						myDataReader.Close();
					}
					myDataReader = null;
				}

				cboCustomer.SelectedValue = strCustomerID;
				
				// The selection-change handler normally loads the addresses already; they are
				// loaded here only if that left the list empty, so the stored address id can be
				// selected.
				if(cboCustomerAddr.Items.Count <= 0) {
					CustomerClass.cboLoadCustomerAddr(cboCustomerAddr, strCustomerID, false);	
				}
				cboCustomerAddr.SelectedValue = strAddrID;
			}
			catch(Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
			finally {
				if(myDataReader != null) {
					if (!myDataReader.IsClosed ) {
						myDataReader.Close();
					}
					myDataReader = null;
				}
				if (blnNeedCloseCnn) {
					MysqlClass.CloseCnn();
				}
			}
		}

		
		/// <summary>
		/// Loads the header of a sales order from so into the form for a new bill. The voucher date
		/// is not taken from the order, so it stays at the date InitCtrls set.
		/// </summary>
		private void LoadBaseInfoByOrderID(string strOrderID, bool blnNeedCloseCnn = true)
		{
			string strCustomerID = null;
			string strAddrID = null;
			MySqlDataReader myDataReader = null;
			try
			{
				if (blnNeedCloseCnn) {
					MysqlClass.CloseCnn();
				}
				string strSQLBase = "select so.*,user.fullname as sales_name "
					+ " from so "
					+ " left join user on user.user_id =so.sales_id "
					+ " where so.soid=@soid";

				MySqlCommand myCommand = new MySqlCommand(strSQLBase, MysqlClass.Connection);
				myCommand.Parameters.AddWithValue("@soid", strOrderID);
				myDataReader = myCommand.ExecuteReader();
				if(myDataReader.Read())
				{
					txtOrderVoucherNo.Text = myDataReader["voucher_no"].ToString();
					strCustomerID = myDataReader["customer_id"].ToString();
					strAddrID = myDataReader["customer_address_id"].ToString();
					cboSales.Text = myDataReader["sales_name"].ToString();
					txtDesc.Text = myDataReader["description"].ToString();
				}
				
				if (myDataReader != null) {
					if (!myDataReader.IsClosed ) {
						myDataReader.Close();
					}
					myDataReader = null;
				}

				cboCustomer.SelectedValue = strCustomerID;
				
				if(cboCustomerAddr.Items.Count <= 0) {
					CustomerClass.cboLoadCustomerAddr(cboCustomerAddr, strCustomerID, false);	
				}
				cboCustomerAddr.SelectedValue = strAddrID;
			}
			catch(Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
			finally {
				if(myDataReader != null) {
					if (!myDataReader.IsClosed ) {
						myDataReader.Close();
					}
					myDataReader = null;
				}
				if (blnNeedCloseCnn) {
					MysqlClass.CloseCnn();
				}
			}
		}

		/// <summary>
		/// Loads the stored totals of a bill into the summary fields, each rounded to its
		/// configured decimals, and shows the settlement account by its name.
		/// </summary>
		private void LoadAmount(string strBillID, bool blnNeedCloseCnn = true)
		{
			MySqlDataReader myDataReader = null;
			try
			{
				if (blnNeedCloseCnn) {
					MysqlClass.CloseCnn();
				}
				string strSQLInOut = "select sb.*,settlement_account.account_name from sb "
				                   + " left join settlement_account on settlement_account.account_id=sb.settlement_account_id "
				                   + " where sbid=@sbid";

				MySqlCommand myCommand = new MySqlCommand(strSQLInOut, MysqlClass.Connection);
				myCommand.Parameters.AddWithValue("@sbid", strBillID);
				myDataReader = myCommand.ExecuteReader();
				if(myDataReader.Read())
				{
					txtTotalQty.Text = System.Math.Round(decimal.Parse(myDataReader["total_qty"].ToString()), Var.gSysParas.QtyDecimalPlaces).ToString();
					txtTotalAmount.Text =System.Math.Round(decimal.Parse(myDataReader["total_amount"].ToString()), Var.gSysParas.AmountDecimalPlaces).ToString();
					// The whole-bill rate is rounded to 2 places, the same as its key handler
					// allows.
					txtDiscountRateWhole.Text = System.Math.Round(decimal.Parse(myDataReader["discount_rate_for_whole"].ToString()),2).ToString();
					txtTotalAmountAfterDiscount.Text = System.Math.Round(decimal.Parse(myDataReader["total_amount_after_discount"].ToString()), Var.gSysParas.AmountDecimalPlaces).ToString();
					txtThisCollection.Text =System.Math.Round(decimal.Parse(myDataReader["this_collection"].ToString()), Var.gSysParas.AmountDecimalPlaces).ToString();
					cboSettlementAccount.Text = myDataReader["account_name"].ToString();
				}
			}
			catch(Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
			finally {
				if(myDataReader != null) {
					if (!myDataReader.IsClosed ) {
						myDataReader.Close();
					}
					myDataReader = null;
				}
				if (blnNeedCloseCnn) {
					MysqlClass.CloseCnn();
				}
			}
		}

		/// <summary>
		/// Copies only the order's whole-bill rate and discounted total. ReceiveData calls it after
		/// UpdateTotalQtyAmount, so these values overwrite the computed discounted total.
		/// </summary>
		private void LoadAmountByOrderID(string strOrderID, bool blnNeedCloseCnn = true)
		{
			MySqlDataReader myDataReader = null;
			try
			{
				if (blnNeedCloseCnn) {
					MysqlClass.CloseCnn();
				}
				string strSQLInOut = "select * from so "
					+ " where soid=@soid";

				MySqlCommand myCommand = new MySqlCommand(strSQLInOut, MysqlClass.Connection);
				myCommand.Parameters.AddWithValue("@soid", strOrderID);
				myDataReader = myCommand.ExecuteReader();
				if(myDataReader.Read())
				{
					txtDiscountRateWhole.Text = System.Math.Round(decimal.Parse(myDataReader["discount_rate_for_whole"].ToString()),2).ToString();
					txtTotalAmountAfterDiscount.Text = System.Math.Round(decimal.Parse(myDataReader["total_amount_after_discount"].ToString()), Var.gSysParas.AmountDecimalPlaces).ToString();
				}
			}
			catch(Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
			finally {
				if(myDataReader != null) {
					if (!myDataReader.IsClosed ) {
						myDataReader.Close();
					}
					myDataReader = null;
				}
				if (blnNeedCloseCnn) {
					MysqlClass.CloseCnn();
				}
			}
		}

		/// <summary>
		/// Adds one line for a goods id with quantity 1 (-1 for a return), priced for the selected
		/// customer and placed in the warehouse that holds most stock. Returns false when the user
		/// declines a duplicate or an exception occurs.
		/// </summary>
		public bool AddToCart(string strGoodsID)
		{
			string strWarehouse;
			string strQTY;
			string strUnitPrice;
			MySqlDataReader myDataReader = null;
			bool blnSuccessful = false;
			try
			{
				// A goods already in the grid prompts the user; No cancels, Yes adds a second line
				// for the same goods.
				for(int i=0; i<this.mcolGoodsChose.Count; i++) {
					if(this.mcolGoodsChose[i].GoodsID.Equals(strGoodsID)) {
						MessageBoxResult boxRet = MessageBox.Show(PblFunction.ReadTextFromLanguage("30212") + "\n" + PblFunction.ReadTextFromLanguage("30213") +
						                this.mcolGoodsChose[i].GoodsCode + "\n" + PblFunction.ReadTextFromLanguage("10072") + this.mcolGoodsChose[i].GoodsName,
						                PblFunction.ReadTextFromLanguage("30021"), MessageBoxButton.YesNo);
						if(boxRet == MessageBoxResult.No) {
							return false;
						} else {
							break;
						}
					}
				}

				MysqlClass.CloseCnn();

				string strSQLDetail = "select goods.*, "
						+ " unit_s.unit_id as small_unit_id, unit_s.unit_name as small_unit_name, unit_b.unit_id as big_unit_id,unit_b.unit_name as big_unit_name, brand.brand_name "
						+ " from  "
						+ " goods "
						+ " left join unit as unit_s on unit_s.unit_id=goods.small_unit_id "
						+ " left join unit as unit_b on unit_b.unit_id=goods.big_unit_id "
						+ " left join brand on brand.brand_id=goods.brand_id "
						+ " where goods_id=@goods_id";

				MySqlCommand myCommand = new MySqlCommand(strSQLDetail, MysqlClass.Connection);
				myCommand.Parameters.AddWithValue("@goods_id", strGoodsID);
				myDataReader = myCommand.ExecuteReader();
				// If the goods id is not found, no line is added but the method still reports
				// success and requests a totals refresh.
				if(myDataReader.Read())
				{
					GoodsChoseClass aGood = new GoodsChoseClass();
					this.mintSN = this.mintSN + 1;
					aGood.DetailID = null;
					aGood.SN = this.mintSN.ToString();
					aGood.GoodsID = strGoodsID;
					aGood.SNAndGoodsID = this.mintSN.ToString() + "-" + strGoodsID;
					aGood.BrandName = myDataReader["brand_name"].ToString();
					aGood.Barcode = myDataReader["barcode"].ToString();
					aGood.GoodsCode = myDataReader["goods_code"].ToString();
					aGood.GoodsName = myDataReader["goods_name"].ToString();
					aGood.Model = myDataReader["model"].ToString();
					aGood.Spec = myDataReader["spec"].ToString();
					aGood.Remark = myDataReader["remark"].ToString();
					aGood.SmallUnitID = myDataReader["small_unit_id"].ToString();
					aGood.SmallUnitName = myDataReader["small_unit_name"].ToString();
					if (Int32.Parse(myDataReader["enabled_double_units"].ToString()) == 0)
					{//if it is single-unit
						aGood.EnabledDoubleUnits = false;
						aGood.BigUnitID = null;
						aGood.BigUnitName = null;
						aGood.UnitConversionRate = 1;

					}
					else
					{//if it is double-unit
						aGood.EnabledDoubleUnits = true;
						aGood.BigUnitID = myDataReader["big_unit_id"].ToString();
						aGood.BigUnitName = myDataReader["big_unit_name"].ToString();
						aGood.UnitConversionRate = System.Math.Round(decimal.Parse(myDataReader["unit_conversion_rate"].ToString()), Var.gSysParas.ConversationRateDecimalPlaces);

					}
					if (!(myDataReader["udf1"] is System.DBNull))
						aGood.UDF1 = myDataReader["udf1"].ToString();
					if (!(myDataReader["udf2"] is System.DBNull))
						aGood.UDF2 = myDataReader["udf2"].ToString();
					if (!(myDataReader["udf3"] is System.DBNull))
						aGood.UDF3 = myDataReader["udf3"].ToString();
					if (!(myDataReader["udf4"] is System.DBNull))
						aGood.UDF4 = myDataReader["udf4"].ToString();
					if (!(myDataReader["udf5"] is System.DBNull))
						aGood.UDF5 = myDataReader["udf5"].ToString();

					// New lines always start in the small unit; the switch-unit icon can change
					// that afterwards.
					aGood.UnitID = aGood.SmallUnitID;
					aGood.UnitName = aGood.SmallUnitName;
					aGood.UnsingSmallUnit = true;
					if(this.mblnIsReturn == true) {
						strQTY = "-1.000000";
					} else {
						strQTY = "1.000000";
					}
					// Example: "-1.000000" with 2 quantity decimals becomes "-1.00".
					aGood.QTY = System.Math.Round(decimal.Parse(strQTY), Var.gSysParas.QtyDecimalPlaces).ToString();
					aGood.ShippedQTY = System.Math.Round(decimal.Parse("0.000000"), Var.gSysParas.QtyDecimalPlaces).ToString();
					aGood.IsEnabled = true;
					aGood.IsNewAdded = true;
					if(aGood.EnabledDoubleUnits == true && aGood.IsEnabled == true) {
						aGood.IsVisibleForSwitchUnitIcon = true;
					} else {
						aGood.IsVisibleForSwitchUnitIcon = false;
					}
					// Without a customer the goods' retail price is used, and an empty or null
					// retail price becomes "0". With a customer the reader is closed first and
					// CustomerClass.GetSalePrice supplies the price for the small unit.
					if(cboCustomer.SelectedValue == null) {
						if (myDataReader["retail_price"] is System.DBNull || myDataReader["retail_price"].ToString().Length <=0) {
							strUnitPrice = "0";
						} else {
							strUnitPrice = myDataReader["retail_price"].ToString();
						}
						aGood.UnitPrice = strUnitPrice;

						if (myDataReader != null && !myDataReader.IsClosed ) {
							myDataReader.Close();
						}
					}
					else {
						if (myDataReader != null && !myDataReader.IsClosed ) {
							myDataReader.Close();
						}
						aGood.UnitPrice = CustomerClass.GetSalePrice(cboCustomer.SelectedValue.ToString(), strGoodsID, aGood.UnitID, true);
					}
					// An empty price is replaced by zero, so the decimal.Parse calls below and in
					// the edit handlers always get a number.
					if (aGood.UnitPrice == null || aGood.UnitPrice.Length == 0)
						aGood.UnitPrice = System.Math.Round(decimal.Parse("0.000000"), Var.gSysParas.PriceDecimalPlaces).ToString();
					else
						aGood.UnitPrice = System.Math.Round(decimal.Parse(aGood.UnitPrice), Var.gSysParas.PriceDecimalPlaces).ToString();
					// A rate of 100.00 makes the price after discount equal the unit price.
					// Example: unit price 12.50 and quantity 1.00 give an amount of 12.50.
					aGood.DiscountRate = "100.00";
					aGood.PriceAfterDiscount = aGood.UnitPrice;
					aGood.Amount = System.Math.Round(decimal.Parse(aGood.PriceAfterDiscount) * decimal.Parse(aGood.QTY), Var.gSysParas.AmountDecimalPlaces).ToString();

					strWarehouse = GoodsClass.WhichWarehouseHasMaxStock(strGoodsID);//the more things in warehouse, the more likely we sell it in the same warehouse
					if(strWarehouse != null) {
						// The returned string has the form "id-name" and is split on the first two
						// '-' separated parts.
						aGood.WarehouseID = PblFunction.SeparateStr(strWarehouse,0,'-');
						aGood.WarehouseName = PblFunction.SeparateStr(strWarehouse,1,'-');
					}
					// Fallback when no warehouse holds stock: the valid warehouse with the lowest
					// id for this owner.
					if(aGood.WarehouseID == null) {
						string strSQLWarehouse = "select warehouse_id,warehouse_name from warehouse "
							+ " where is_valid=1 and owner_id=@owner_id order by warehouse_id asc limit 0,1";
						myCommand = new MySqlCommand(strSQLWarehouse, MysqlClass.Connection);
						myCommand.Parameters.AddWithValue("@owner_id", Var.gstrOwnerID);
						myDataReader = myCommand.ExecuteReader();
						if (myDataReader.Read()) {
							aGood.WarehouseID = myDataReader["warehouse_id"].ToString();
							aGood.WarehouseName = myDataReader["warehouse_name"].ToString();
						}
						if (myDataReader != null) {
							if (!myDataReader.IsClosed ) {
								myDataReader.Close();
							}
							myDataReader = null;
						}
					}
					
					mcolGoodsChose.Add(aGood);
					this.txtTotalRows.Text = this.mcolGoodsChose.Count.ToString();
					this.UpdateAllRowNo();
				}

				// Totals are not recomputed here; callers either call UpdateTotalQtyAmount
				// themselves or rely on this flag in SelectGoods.
				this.mblnNeedToRefreshTotalQTY = true;
				blnSuccessful = true;
			}
			catch(Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
			finally
			{
				if(myDataReader != null && !myDataReader.IsClosed ) {
					myDataReader.Close();
				}
				// Scrolls to the last row even after a failure or a declined duplicate, and the
				// connection is closed in every case.
				SysFunction.DatagridScrollIntoRow(this.grd, this.mcolGoodsChose.Count -1);
				MysqlClass.CloseCnn();
			}
			return blnSuccessful;
		}

		/// <summary>
		/// RowNo is the 1-based position shown in the grid, separate from SN. Example: after
		/// removing the second of three lines, SNs 1 and 3 get RowNo 1 and 2.
		/// </summary>
		private void UpdateAllRowNo()
		{
			try {
				for(int i=0; i < this.mcolGoodsChose.Count; i++) {
					this.mcolGoodsChose[i].RowNo = (i + 1).ToString();
				}
			}
			catch(Exception ex) {
				MessageBox.Show(ex.Message);
			}
		}

		/// <summary>
		/// Refills the application-wide "WarehouseSource" resource in place with the owner's valid
		/// warehouses sorted by name, so every view bound to that collection sees the same list.
		/// </summary>
		private void LoadWarehouse(bool blnNeedCloseCnn = true)
		{			
			MySqlDataReader myDataReader = null;
			try
			{
				if (blnNeedCloseCnn) {
					MysqlClass.CloseCnn();
				}
				//get info
				WarehouseCollection mcolWarehouse = Application.Current.Resources["WarehouseSource"] as WarehouseCollection;
				// The collection is cleared and refilled rather than replaced, so existing
				// bindings to it keep working.
				mcolWarehouse.Clear();

				string strSQLWarehouse = "select * from warehouse where is_valid=1 and owner_id=@owner_id order by warehouse_name ";
				MySqlCommand myCommand = new MySqlCommand(strSQLWarehouse, MysqlClass.Connection);
				myCommand.Parameters.AddWithValue("@owner_id", Var.gstrOwnerID);
				myDataReader = myCommand.ExecuteReader();
				while(myDataReader.Read())
				{
					WarehouseClass aWarehouse = new WarehouseClass();
					aWarehouse.WarehouseID = myDataReader["warehouse_id"].ToString();
					aWarehouse.WarehouseName = myDataReader["warehouse_name"].ToString();
					mcolWarehouse.Add(aWarehouse);
				}
				Application.Current.Resources["WarehouseSource"] = mcolWarehouse;
				
			}
			catch(Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
			finally {
				if(myDataReader != null && !myDataReader.IsClosed ) {
					myDataReader.Close();
				}
				if (blnNeedCloseCnn) {
					MysqlClass.CloseCnn();
				}
			}
		}

		/// <summary>
		/// Linear search of the shared warehouse list by id; returns null when the id is not there.
		/// </summary>
		private string GetWarehouseName(string strWarehouseID)
		{
			int i;
			string strWarehouseName = null;
			
			try
			{
				WarehouseCollection mcolWarehouse = Application.Current.Resources["WarehouseSource"] as WarehouseCollection;
				
				for(i=0; i < mcolWarehouse.Count; i++) {
					if(mcolWarehouse[i].WarehouseID.Equals(strWarehouseID)) {
						strWarehouseName = mcolWarehouse[i].WarehouseName;
						break;
					}
				}
			}
			catch(Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
			
			return strWarehouseName;
		}

		private void btnSave_Click(object sender, RoutedEventArgs e)
		{
			this.Save(sender, e);
		}

		/// <summary>
		/// Empties the lines and resets the totals after a new bill is saved; customer, salesman
		/// and date are kept for the next bill.
		/// </summary>
		private void ClearData()
		{
			try
			{
				this.mcolGoodsChose.Clear();
				this.txtTotalQty.Text = "0";
				this.txtTotalAmount.Text = "0";
				this.txtTotalAmountAfterDiscount.Text = "0";
				// The whole-bill rate returns to 100.00, meaning no discount.
				this.txtDiscountRateWhole.Text = "100.00";
				this.txtThisCollection.Text = "0";
				this.cboSettlementAccount.SelectedIndex = -1;
				this.txtDesc.Text = "";
				this.spOrderVoucherNo.Visibility = Visibility.Collapsed;
				this.mintSN = 0;
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}
		
		private void txtPrice_PreviewTextInput(object sender, TextCompositionEventArgs e)
		{
		}
		
		private void txtRetailPriceBigUnit_LostFocus(object sender, RoutedEventArgs e)
		{
		}
		
		private void LoadCustomers()
		{
			try
			{
				// Var.NeedRefreshCustomer_SB is cleared so uc_Loaded reloads the list only after
				// something sets the flag again.
				SysFunction.LoadCustomerToCol(mcolCustomers, this.cboCustomer, true, false, true);
				Var.NeedRefreshCustomer_SB = false;
				
			}
			catch(Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}
		
		/// <summary>
		/// Each time the control is loaded, it reloads the customers only if the global flag asks
		/// for it.
		/// </summary>
		private void uc_Loaded(object sender, RoutedEventArgs e)
		{
			try
			{
				if(Var.NeedRefreshCustomer_SB == true) {
					this.LoadCustomers();
				}
			}
			catch(Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		/// <summary>
		/// Refreshes the stock and storage location of the line with this SN for the chosen
		/// warehouse, in that line's current unit.
		/// </summary>
		private void ShowGoodsLocationAndInventory(string strWarehouseID, string strSN, string strGoodsID)
		{
			try {
				for(int i=0; i < this.mcolGoodsChose.Count; i++) {
					if (this.mcolGoodsChose[i].SN.Equals(strSN)) {
						this.mcolGoodsChose[i].QTYInStock = GoodsClass.GetInventory(strGoodsID, this.mcolGoodsChose[i].UnsingSmallUnit, false, false, strWarehouseID, false);
						this.mcolGoodsChose[i].GoodsLocation= GoodsClass.GetGoodsLocation(strWarehouseID, strGoodsID);
						break;
					}
				}
			}
			catch(Exception ex) {
				MessageBox.Show(ex.Message);
			}
		}

		/// <summary>
		/// Recomputes the rows, quantity and totals from the lines, then applies the whole-bill
		/// discount. The rate is divided by 100, so 95.5 % gives 0.955 and 200.00 becomes 191.00.
		/// The collected amount is reset to the full total or to 0,
		/// according to the setting, which overwrites any amount the user typed.
		/// </summary>
		private void UpdateTotalQtyAmount()
		{
			int i;
			decimal decQTY = decimal.Zero;
			decimal decTotalAmount = decimal.Zero;
			decimal decTotalAmountAfterDis = decimal.Zero;
			decimal decDiscount = decimal.Zero;
			string strCustomerId = null;
			try
			{
				// Quantities and amounts are signed strings, so return lines sum to negative
				// totals.
				for(i=0; i<this.mcolGoodsChose.Count; i++) {
					decQTY = decQTY + decimal.Parse(this.mcolGoodsChose[i].QTY);
					decTotalAmount = decTotalAmount + decimal.Parse(this.mcolGoodsChose[i].Amount);
				}
				this.txtTotalRows.Text = this.mcolGoodsChose.Count.ToString();
				this.txtTotalQty.Text = System.Math.Round(decQTY, Var.gSysParas.QtyDecimalPlaces).ToString();
				this.txtTotalAmount.Text = System.Math.Round(decTotalAmount, Var.gSysParas.AmountDecimalPlaces).ToString();
				// An empty rate is treated as 100.00, which also keeps the decimal.Parse below
				// from failing.
				if (this.txtDiscountRateWhole.Text.Length <= 0) {
					this.txtDiscountRateWhole.Text = "100.00";
				}
				
				decDiscount = decimal.Parse(this.txtDiscountRateWhole.Text) / 100;
				
				decTotalAmountAfterDis = decTotalAmount * decDiscount;
				this.txtTotalAmountAfterDiscount.Text = System.Math.Round(decTotalAmountAfterDis, Var.gSysParas.AmountDecimalPlaces).ToString();

				if (Var.gSysParas.DefaultFullPaymentForSaleBill) {
					this.txtThisCollection.Text = this.txtTotalAmountAfterDiscount.Text;
				} else {
					this.txtThisCollection.Text = "0";
				}

				if(this.cboCustomer.SelectedValue != null) {
					strCustomerId = this.cboCustomer.SelectedValue.ToString();
				}
				// HandleReservedCustomer runs last because for the walk-in customer it overwrites
				// the collected amount with the discounted total again.
				this.HandleReservedCustomer(strCustomerId);
			}
			catch(Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		/// <summary>
		/// When a line's warehouse changes, refreshes that line's stock and location and, if
		/// synchronize warehouse is checked, copies the warehouse to every other enabled line. The
		/// combo box Tag carries "SN-GoodsID".
		/// </summary>
		private void cboWarehouseGrd_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			string strWarehouseID;
			string strWarehouseName;
			string strSN = null;
			string strGoodsID = null;
			string strTag;
			int i;
			try
			{
				// A null selection or a missing Tag ends the handler, since the line cannot be
				// identified.
				if ((sender as ComboBox).SelectedItem == null) {
					return;
				}

				//update 
				strWarehouseID = ((sender as ComboBox).SelectedItem as WarehouseClass).WarehouseID;
				strWarehouseName = ((sender as ComboBox).SelectedItem as WarehouseClass).WarehouseName;
				if ((sender as ComboBox).Tag != null) {
					strTag = (sender as ComboBox).Tag.ToString();
					strSN = PblFunction.SeparateStr(strTag, 0, '-');
					strGoodsID = PblFunction.SeparateStr(strTag, 1, '-');
				} else {
					return;
				}

				//update goods location and inventory
				this.ShowGoodsLocationAndInventory(strWarehouseID, strSN, strGoodsID);

				// The changed line is skipped because its binding already holds the new value;
				// disabled lines are left as they are. The other lines' stock and location are not
				// refreshed here.
				if(this.chkSynWarehouse.IsChecked == true) {
					for(i=0; i < this.mcolGoodsChose.Count; i++) {
						if(this.mcolGoodsChose[i].IsEnabled == false) {
							continue;
						}
						if ( !this.mcolGoodsChose[i].SN.Equals(strSN) ) {
							this.mcolGoodsChose[i].WarehouseID = strWarehouseID;
							this.mcolGoodsChose[i].WarehouseName = strWarehouseName;
						}
					}
				}
			}
			catch(Exception ex) {
				MessageBox.Show(ex.Message);
			}
		}

		/// <summary>
		/// Opens the goods picker as a modal child of this window and hands it this control and any
		/// keywords; after it closes, totals are recomputed only if AddToCart ran meanwhile.
		/// </summary>
		private void SelectGoods(string strKeywords = null)
		{
			try
			{
				GoodsFolder.SelectGoodsWindow frmChild = new GoodsFolder.SelectGoodsWindow();
				frmChild.Owner = Window.GetWindow(this);//设置父窗体
				frmChild.ReceiveData(this, 2, strKeywords);
				frmChild.ShowDialog();
				if(this.mblnNeedToRefreshTotalQTY == true) {
					this.UpdateTotalQtyAmount();
					this.mblnNeedToRefreshTotalQTY = false;
				}
			}
			catch(Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		private void btnSelectGoods_Click(object sender, RoutedEventArgs e)
		{
			this.SelectGoods();
		}
		
		private void txtQTY_PreviewTextInput(object sender, TextCompositionEventArgs e)
		{
		}

		/// <summary>
		/// Shows the customer's total due next to the customer box, or hides both the label and
		/// value when no customer id is given.
		/// </summary>
		private void CustomerDebt(string strCustomerID)
		{
			try {
				if (strCustomerID != null && strCustomerID.Length > 0) {
					this.txtDebtTitle.Visibility = Visibility.Visible;
					this.txtDebt.Visibility = Visibility.Visible;
					this.txtDebt.Text = CustomerClass.GetTotalDue(strCustomerID);
				}
				else {
					this.txtDebtTitle.Visibility = Visibility.Hidden;
					this.txtDebt.Visibility = Visibility.Hidden;
				}
			}
			catch(Exception ex) {
				MessageBox.Show(ex.Message);
			}
		}

		/// <summary>
		/// For the walk-in customer the address list is hidden and the collected amount is locked
		/// to the discounted total; for other customers the address list is shown and the
		/// collection is editable. An empty or null id hides the address list as well.
		/// </summary>
		private void HandleReservedCustomer(string strCustomerID)
		{
			try {
				if (CustomerClass.IsReservedCustomer(strCustomerID)) {//walk-in customer
					//customer addr
					this.cboCustomerAddr.Visibility = Visibility.Collapsed;

					//collect
					this.txtThisCollection.IsEnabled = false;
					this.txtThisCollection.Text = this.txtTotalAmountAfterDiscount.Text;
				} 
				else {
					//customer addr
					this.cboCustomerAddr.Visibility = Visibility.Visible;

					this.txtThisCollection.IsEnabled = true;
				}
				
				if(strCustomerID == null || strCustomerID.Length <= 0) {
					//customer addr
					this.cboCustomerAddr.Visibility = Visibility.Collapsed;
				}
			}
			catch(Exception ex) {
				MessageBox.Show(ex.Message);
			}
		}

		/// <summary>
		/// Reacts to a customer change: shows the debt, reloads the address list and applies the
		/// walk-in rules. A null selection returns early, so only an empty id clears the addresses.
		/// </summary>
		private void cboCustomer_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			try
			{
				if ((sender as ComboBox).SelectedValue == null) {
					return;
				}
				CustomerDebt((sender as ComboBox).SelectedValue.ToString());
				
				if((sender as ComboBox).SelectedValue == null || (sender as ComboBox).SelectedValue.ToString().Length <= 0) {
					this.cboCustomerAddr.ItemsSource = null;
					this.cboCustomerAddr.Items.Clear();
				} else {
					CustomerClass.cboLoadCustomerAddr(this.cboCustomerAddr, (sender as ComboBox).SelectedValue.ToString(), true);	
				}

				this.HandleReservedCustomer((sender as ComboBox).SelectedValue.ToString());
				
			}
			catch(Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		private void txtUnitPrice_LostFocus(object sender, RoutedEventArgs e) {
			this.mblnGotFocusUnitPrice = false;
		}

		/// <summary>
		/// Recomputes amounts after a quantity edit. Without synchronization only the edited line
		/// changes; with it every enabled line gets the new quantity. Each amount is quantity ×
		/// price after discount, e.g. 3 × 9.90 = 29.70, and the totals follow.
		/// </summary>
		private void UpdateQty(string strSN, decimal decNewQTY)
		{
			try
			{
				for(int i=0; i < this.mcolGoodsChose.Count; i++) {

					if(this.chkSynQTY.IsChecked == true) {//if synchronize
						if(this.mcolGoodsChose[i].IsEnabled == false) {
							continue;
						}
						// The edited line is skipped when copying the quantity because its binding
						// already holds the typed value; its amount is still recomputed.
						if ( !this.mcolGoodsChose[i].SN.Equals(strSN) ) {
							this.mcolGoodsChose[i].QTY = decNewQTY.ToString();
						} 
						this.mcolGoodsChose[i].Amount = System.Math.Round(decNewQTY * decimal.Parse(this.mcolGoodsChose[i].PriceAfterDiscount),Var.gSysParas.AmountDecimalPlaces).ToString();
					}
					else {//if not synchronize
						if(this.mcolGoodsChose[i].SN.Equals(strSN)) {
							this.mcolGoodsChose[i].Amount = System.Math.Round(decNewQTY * decimal.Parse(this.mcolGoodsChose[i].PriceAfterDiscount),Var.gSysParas.AmountDecimalPlaces).ToString();
							break;
						}
					}
				}
				this.UpdateTotalQtyAmount();
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}
		
		/// <summary>
		/// Applies a typed quantity once its box has focus. Empty text and a lone "-" are ignored
		/// so a negative number can be typed one character at a time.
		/// </summary>
		private void txtQTY_TextChanged(object sender, TextChangedEventArgs e)
		{
			string strSN;
			try {
				if(this.mblnGotFocusQty == false) {
					return;
				}
				TextBox objSender = sender as TextBox;
				string strValue = objSender.Text.Trim().ToString();
				if(strValue.Length <= 0) {
					return;
				}
				if (strValue.Equals("-")) {
					return;
				}
				// The text box Tag holds only the SN, unlike the combo and image tags, which also
				// include the goods id.
				strSN = objSender.Tag.ToString();
				decimal decValue = System.Math.Round(decimal.Parse(strValue), Var.gSysParas.QtyDecimalPlaces);
				UpdateQty(strSN, decValue);
			}
			catch(Exception ex) {
				MessageBox.Show(ex.Message);
			}
		}

		/// <summary>
		/// Treats the typed price after discount as the starting point and derives the rate from
		/// it. Example: 8.00 over a unit price of 10.00 gives 80.00, and quantity 3 gives an amount
		/// of 24.00.
		/// </summary>
		private void txtUnitPriceAfterDiscount_TextChanged(object sender, TextChangedEventArgs e)
		{
			int i;
			decimal decUnitPrice = decimal.Zero;
			decimal decDiscount = decimal.Zero;
			decimal decTotalPrice = decimal.Zero;
			decimal decQTY;
			string strSN = null;
			
			try {
				if(this.mblnGotFocusDisPrice == false) {
					return;
				}
				TextBox objSender = sender as TextBox;
				string strTotalPriceAfterDiscount = objSender.Text.Trim().ToString();
				if(strTotalPriceAfterDiscount.Length <= 0) {
					return;
				}
				decTotalPrice = decimal.Parse(strTotalPriceAfterDiscount);

				strSN = objSender.Tag.ToString();
				for(i=0; i < this.mcolGoodsChose.Count; i++) {
					if (this.mcolGoodsChose[i].SN.Equals(strSN)) {
						
						decQTY =  decimal.Parse(this.mcolGoodsChose[i].QTY);
						decUnitPrice = decimal.Parse(this.mcolGoodsChose[i].UnitPrice);
						// A zero unit price would divide by zero, so the handler stops without
						// changing the line or the totals.
						if (decUnitPrice == decimal.Zero) {
							return;
						}
						decDiscount = (decTotalPrice / decUnitPrice) * 100;

						this.mcolGoodsChose[i].DiscountRate = System.Math.Round(decDiscount,2).ToString();
						this.mcolGoodsChose[i].Amount = System.Math.Round(decQTY * decTotalPrice, Var.gSysParas.AmountDecimalPlaces).ToString();
						break;
					}
				}
				this.UpdateTotalQtyAmount();
			}
			catch(Exception ex) {
				MessageBox.Show(ex.Message);
			}
		}
		
		/// <summary>
		/// Works backwards from a typed line amount. Example: amount 45.00 and quantity 3 give
		/// price after discount 15.00; with unit price 20.00 the rate becomes 75.00. A zero
		/// quantity stops the update, and a zero unit price yields a rate of 100.00.
		/// </summary>
		private void UpdateAmount(string strSN, decimal decAmount)
		{
			int i;
			decimal decQTY = decimal.Zero;
			decimal decUnitPriceAfterDis = decimal.Zero;
			decimal decUnitPrice = decimal.Zero;
			decimal decDiscount = decimal.Zero;
			try
			{
				for(i=0; i < this.mcolGoodsChose.Count; i++) {
					if (this.mcolGoodsChose[i].SN.Equals(strSN)) {
						decQTY =  decimal.Parse(this.mcolGoodsChose[i].QTY);
						if (decQTY == decimal.Zero) {
							return;
						}
						decUnitPriceAfterDis = System.Math.Round(decAmount / decQTY, Var.gSysParas.PriceDecimalPlaces);

						decUnitPrice = decimal.Parse(this.mcolGoodsChose[i].UnitPrice);
						if (decUnitPrice != decimal.Zero) {
							decDiscount = (decUnitPriceAfterDis / decUnitPrice) * 100;
						} else {
							decDiscount = System.Math.Round(decimal.Parse("100.00"),2);
						}

						this.mcolGoodsChose[i].DiscountRate = System.Math.Round(decDiscount,2).ToString();
						this.mcolGoodsChose[i].PriceAfterDiscount = System.Math.Round(decUnitPriceAfterDis, Var.gSysParas.PriceDecimalPlaces).ToString();
						break;
					}
				}
				this.UpdateTotalQtyAmount();
			}
			catch(Exception ex) {
				MessageBox.Show(ex.Message);
			}
		}

		/// <summary>
		/// Applies a typed line amount once its box has focus, ignoring empty text and a lone "-"
		/// in the same way as the quantity box.
		/// </summary>
		private void txtAmount_TextChanged(object sender, TextChangedEventArgs e)
		{
			string strSN;
			try {
				if(this.mblnGotFocusAmount == false) {
					return;
				}
				TextBox objSender = sender as TextBox;
				string strValue = objSender.Text.Trim().ToString();
				if(strValue.Length <= 0) {
					return;
				}
				if (strValue.Equals("-")) {
					return;
				}
				strSN = objSender.Tag.ToString();
				decimal decValue = System.Math.Round(decimal.Parse(strValue), Var.gSysParas.AmountDecimalPlaces);
				UpdateAmount(strSN, decValue);
			}
			catch(Exception ex) {
				MessageBox.Show(ex.Message);
			}
		}

		/// <summary>
		/// Typing the whole-bill rate recalculates the discounted total, for example 200.00 × 0.90
		/// = 180.00. The collected amount is reset to 0, or to that total for the walk-in customer.
		/// </summary>
		private void txtDiscountRateWhole_TextChanged(object sender, TextChangedEventArgs e)
		{
			decimal decDiscountRate = decimal.Zero;
			decimal decTotalAmount = decimal.Zero;
			
			try {
				if(this.mblnGotFocusRateForWhole == false) {
					return;
				}
				string strValue = this.txtDiscountRateWhole.Text.Trim().ToString();
				if(strValue.Length <= 0) {
					return;
				}
				decDiscountRate = decimal.Parse(strValue) / 100;

				decTotalAmount = decimal.Parse(this.txtTotalAmount.Text);
				this.txtTotalAmountAfterDiscount.Text = System.Math.Round(decTotalAmount * decDiscountRate, Var.gSysParas.AmountDecimalPlaces).ToString();
				// The collection box is checked for null because text change events can fire while
				// the control is still being built.
				if(this.txtThisCollection != null) {
					this.txtThisCollection.Text = "0";
				}
				this.HandleReservedCustomer(this.cboCustomer.SelectedValue == null ? null : this.cboCustomer.SelectedValue.ToString());
			}
			catch(Exception ex) {
				MessageBox.Show(ex.Message);
			}
		}


		/// <summary>
		/// Works backwards from a typed discounted total to the whole-bill rate. Example: 180.00
		/// over a total of 200.00 gives 90.00. With a zero or negative total the rate is left
		/// unchanged.
		/// </summary>
		private void txtTotalAmountAfterDiscount_TextChanged(object sender, TextChangedEventArgs e)
		{
			decimal decTotalAmount = decimal.Zero;
			decimal decTotalAmountDis = decimal.Zero;
			string strCustomerId = null;
			try {
				if(this.mblnGotFocusTotalDisAmount == false) {
					return;
				}
				if(this.txtDiscountRateWhole == null) {
					return;
				}
				string strValue = (sender as TextBox).Text.Trim().ToString();
				if (strValue.Equals("-")) {
					return;
				}
				if(this.txtTotalAmountAfterDiscount.Text.Trim().Length <= 0) {
					return;
				}

				decTotalAmountDis = System.Math.Round(decimal.Parse(strValue), Var.gSysParas.AmountDecimalPlaces);
				
				decTotalAmount = System.Math.Round(decimal.Parse(this.txtTotalAmount.Text), Var.gSysParas.AmountDecimalPlaces);
				
				if (decTotalAmount > decimal.Zero) {
					// Setting the rate box here does not recompute the total again, because its
					// handler requires its own focus flag.
					this.txtDiscountRateWhole.Text = System.Math.Round(decTotalAmountDis / decTotalAmount * 100, 2).ToString();
				}

				if(this.cboCustomer.SelectedValue == null) {
					strCustomerId = null;
				} else {
					strCustomerId = this.cboCustomer.SelectedValue.ToString();
				}
				if (!CustomerClass.IsReservedCustomer(strCustomerId)) { //0 is walk-in customer
					this.txtThisCollection.Text = "0";
				}

				this.HandleReservedCustomer(strCustomerId);
			}
			catch(Exception ex) {
				MessageBox.Show(ex.Message);
			}
		}
		
		/// <summary>
		/// Toggles a line between its small and big unit, fetches the price for the new unit, keeps
		/// the line's rate and recomputes its price after discount, amount, totals and stock.
		/// Example: big-unit price 120.00 at rate 90 gives 108.00, and quantity 2 gives 216.00.
		/// </summary>
		private void imgSwitchUnit_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			int i = 0;
			string strGoodsID;
			string strSmallUnitID, strSmallUnitName, strBigUnitID, strBigUnitName;
			string strUnitID = null;

			try
			{
				MysqlClass.CloseCnn();
				//find goods id
				string strTag = (sender as Image).Tag.ToString();
				string strSN = PblFunction.SeparateStr(strTag, 0, '-');
				strGoodsID = PblFunction.SeparateStr(strTag, 1, '-');

				i = 0;
				for(i=0; i<this.mcolGoodsChose.Count; i++) {
					if(this.mcolGoodsChose[i].SN.Equals(strSN)) {
						string strCurUnitID = this.mcolGoodsChose[i].UnitID;
						strSmallUnitID = this.mcolGoodsChose[i].SmallUnitID;
						strSmallUnitName = this.mcolGoodsChose[i].SmallUnitName;
						strBigUnitID = this.mcolGoodsChose[i].BigUnitID;
						strBigUnitName = this.mcolGoodsChose[i].BigUnitName;
						// Any unit other than the small unit counts as big, so the click switches
						// back and forth between the two.
						if(strCurUnitID.Equals(strSmallUnitID)) {
							this.mcolGoodsChose[i].UnitID = strBigUnitID;
							this.mcolGoodsChose[i].UnitName = strBigUnitName;
							this.mcolGoodsChose[i].UnsingSmallUnit = false;
						} else {
							this.mcolGoodsChose[i].UnitID = strSmallUnitID;
							this.mcolGoodsChose[i].UnitName = strSmallUnitName;
							this.mcolGoodsChose[i].UnsingSmallUnit = true;
						}

						// strUnitID carries the selected customer id, or null, into GetSalePrice.
						if(cboCustomer.SelectedValue == null) {
							strUnitID = null;
						} else {
							strUnitID = cboCustomer.SelectedValue.ToString();
						}
						this.mcolGoodsChose[i].UnitPrice = CustomerClass.GetSalePrice(strUnitID, strGoodsID, this.mcolGoodsChose[i].UnitID, this.mcolGoodsChose[i].UnsingSmallUnit);
						this.mcolGoodsChose[i].PriceAfterDiscount = System.Math.Round(decimal.Parse(this.mcolGoodsChose[i].UnitPrice) * (decimal.Parse(this.mcolGoodsChose[i].DiscountRate)/100)
						                                                           , Var.gSysParas.PriceDecimalPlaces).ToString();
						this.mcolGoodsChose[i].Amount = System.Math.Round(decimal.Parse(this.mcolGoodsChose[i].PriceAfterDiscount) * decimal.Parse(this.mcolGoodsChose[i].QTY)
						                                               , Var.gSysParas.AmountDecimalPlaces).ToString();
						this.UpdateTotalQtyAmount();


						// Stock is re-read in the new unit so the shown stock matches the line's
						// unit.
						this.mcolGoodsChose[i].QTYInStock = GoodsClass.GetInventory(strGoodsID, this.mcolGoodsChose[i].UnsingSmallUnit, false, false, this.mcolGoodsChose[i].WarehouseID, false);
						break;
					}
				}
			}
			catch(Exception ex) {
				MessageBox.Show(ex.Message);
			}
			finally {
				MysqlClass.CloseCnn();
			}
		}
		
		/// <summary>
		/// Removes the line whose SN is in the image Tag, renumbers rows and refreshes totals. In
		/// modify mode the line is kept in mcolGoodsRemove so that saving deletes its stock_io row.
		/// </summary>
		private void imgRemove_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			int i = 0;
			try
			{
				//find goods id
				string strTag = (sender as Image).Tag.ToString();
				string strSN = PblFunction.SeparateStr(strTag, 0, '-');
				for(i=0; i<this.mcolGoodsChose.Count; i++) {
					if(this.mcolGoodsChose[i].SN.Equals(strSN)) {
						if ( this.mintOPType == Mode.OPType.MODIFY) {
							this.mcolGoodsRemove.Add(this.mcolGoodsChose[i]);
						}
						this.mcolGoodsChose.RemoveAt(i);
						this.UpdateAllRowNo();
						this.UpdateTotalQtyAmount();
						break;
					}
				}
			}
			catch(Exception ex) {
				MessageBox.Show(ex.Message);
			}
		} 
		
		/// <summary>
		/// Returns the highest sbid created by the current user for this owner, taken as the bill
		/// just inserted by this form; null when there is none.
		/// </summary>
		private string GetLatestBillIDAfterAddNew()
		{
			String strBillID = null;
			try {
				string strSQLTableLatestID = "select max(sbid) as max_id from sb "
					+ " where owner_id=@owner_id and created_by=@created_by";
				strBillID = this.GetFieldValue(strSQLTableLatestID
					, new MySqlParameter("@owner_id", Var.gstrOwnerID)
					, new MySqlParameter("@created_by", Var.gUser.UserID.ToString( )));

			}
			catch(Exception ex) {
				MessageBox.Show(ex.Message);
			}
			return strBillID;
		}
		
		/// <summary>
		/// Shows the sale voucher number in cases 2 and 3, the order voucher number in case 5, and
		/// neither in case 1. Grid columns 11 to 13 appear only in from-order mode, and the header
		/// of column 14 switches between two language texts.
		/// </summary>
		private void SetCtrlsVisible(int intOPType)
		{
			try {
				switch(intOPType) {
					case 1: {
						this.spSaleVoucherNo.Visibility = Visibility.Collapsed;
						this.spOrderVoucherNo.Visibility = Visibility.Collapsed;
						break;
					}
					case 2:
					case 3:
					{
						this.spSaleVoucherNo.Visibility = Visibility.Visible; 
						this.spOrderVoucherNo.Visibility = Visibility.Collapsed;
						break;
					}
					case 5: {
						this.spSaleVoucherNo.Visibility = Visibility.Collapsed; 
						this.spOrderVoucherNo.Visibility = Visibility.Visible;
						break;
					}
				}
				if(intOPType == Mode.OPType.FROM_ORDER) {
					this.grd.Columns[11].Visibility = Visibility.Visible;
					this.grd.Columns[12].Visibility = Visibility.Visible;
					this.grd.Columns[13].Visibility = Visibility.Visible;

					this.grd.Columns[14].Header = PblFunction.ReadTextFromLanguage("10531");
				} else {
					this.grd.Columns[11].Visibility = Visibility.Collapsed;
					this.grd.Columns[12].Visibility = Visibility.Collapsed;
					this.grd.Columns[13].Visibility = Visibility.Collapsed;
					this.grd.Columns[14].Header = PblFunction.ReadTextFromLanguage("10100");
				}
			}
			catch(Exception ex) {
				MessageBox.Show(ex.Message);
			}
		}

		/// <summary>
		/// Entry point for opening the form in a mode: it records the mode, resets the lines, loads
		/// a stored bill or an order, then applies visibility and permissions. Add mode loads
		/// nothing and starts from an empty grid.
		/// </summary>
		public void ReceiveData(int intOPType, string strID = null, bool blnIsReturn = false)
		{
			try {
				if(blnIsReturn == true) {
					gintOPTypeSallReturn = intOPType;
					gstrBillIDSallReturn = strID;
				} else {
					gintOPTypeSallBill = intOPType;
					gstrBillIDSallBill = strID;
				}
				
				this.mintOPType = intOPType;
				this.mblnIsReturn = blnIsReturn;
				this.mstrOrderID = null;

				this.mcolGoodsChose.Clear();
				this.mcolGoodsRemove.Clear();
				
				SysFunction.SetSaveButtonContent(btnSave, intOPType);
				
				// The header, lines and amounts are loaded in that order on one connection, with
				// blnNeedCloseCnn false, and the finally block closes it once.
				if (this.mintOPType != Mode.OPType.ADD) {
					if (this.mintOPType == Mode.OPType.MODIFY || this.mintOPType == Mode.OPType.VIEW) {
						MysqlClass.CloseCnn();
						
						this.mstrCurBillID = strID;

						string strSQLGetOrderID = "select soid from sb where sbid=@sbid";
						// The linked order id is read before loading so Save can later update that
						// order's shipped quantities.
						this.mstrOrderID = this.GetFieldValue(strSQLGetOrderID, new MySqlParameter("@sbid", strID));

						this.LoadBaseInfo(this.mstrCurBillID, false);
						this.LoadBillDetail(this.mstrCurBillID, false);
						this.LoadAmount(this.mstrCurBillID, false);

						// The fingerprint is taken after all loading, so NeedSave compares later
						// edits against the bill as loaded.
						this.mstrOldFlagForNeedSave = this.GetFlagForNeedSave();
					} else if (mintOPType == Mode.OPType.FROM_ORDER) {//from order
						MysqlClass.CloseCnn();

						this.mstrOrderID = strID;
						this.LoadBaseInfoByOrderID(this.mstrOrderID, false);
						this.LoadDetailByOrderID(this.mstrOrderID, false);
						// Totals are first computed from the unshipped lines, then
						// LoadAmountByOrderID replaces the rate and discounted total with the
						// order's values.
						this.UpdateTotalQtyAmount();
						this.LoadAmountByOrderID(this.mstrOrderID, false);
					}
				}
				this.SetCtrlsVisible(intOPType);
				Permission(intOPType);
				
				this.txtTotalRows.Text = this.mcolGoodsChose.Count.ToString();
			}
			catch(Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
			finally {
				MysqlClass.CloseCnn();
			}
		}

		//-1 exception
		private int SaveBill(MySqlTransaction transaction, string strCustomerID, string strAddresID, string strSalesID
		                     , string strVoucherDate, string strDesc, string strThisCollection, string strAccountID
		                    ,string strVoucherNo, string strDeduceDeposit)
		{
			// Inserts or updates the sb header row within the given transaction. Returns the
			// affected row count, or -1 on error or when a modify has no bill id. Totals are read
			// from the text boxes, so the stored values are exactly those shown.
			int intRet = 0;
			MySqlCommand myCommand;
			string strSQL = null;
			MySqlDataReader myDataReader = null;
			
			try
			{
				string strReturn = "0";
				if(this.mblnIsReturn == true) {
					strReturn = "1";
				} else {
					strReturn = "0";
				}

				myCommand = new MySqlCommand();
				myCommand.Connection = MysqlClass.Connection;

				// New and from-order bills insert a header with the new voucher number, the order
				// id and the return flag; other modes update the existing row.
				if (mintOPType == Mode.OPType.ADD || this.mintOPType == Mode.OPType.FROM_ORDER)//add
				{
					strSQL = "insert sb(owner_id,customer_id,sales_id,voucher_no,voucher_date,description,this_collection"
						+ ",settlement_account_id,total_qty,total_amount,total_amount_after_discount,discount_rate_for_whole"
						+ ",created_by,custeomer_address_id,soid,deduce_deposit,is_return"
						+ ")value(@owner_id,@customer_id,@sales_id,@voucher_no,@voucher_date,@description,@this_collection"
						+ ",@settlement_account_id,@total_qty,@total_amount,@total_amount_after_discount,@discount_rate_for_whole"
						+ ",@created_by,@custeomer_address_id,@soid,@deduce_deposit,@is_return"
						+ ")";
					myCommand.Parameters.Add("@owner_id", MySqlDbType.Int32);
					myCommand.Parameters.Add("@customer_id", MySqlDbType.Int32);
					myCommand.Parameters.Add("@sales_id", MySqlDbType.Int32);
					myCommand.Parameters.Add("@voucher_no", MySqlDbType.VarChar);
					myCommand.Parameters.Add("@voucher_date", MySqlDbType.VarChar);
					myCommand.Parameters.Add("@description", MySqlDbType.VarChar);
					myCommand.Parameters.Add("@this_collection", MySqlDbType.Decimal);
					myCommand.Parameters.Add("@settlement_account_id", MySqlDbType.Int32);
					myCommand.Parameters.Add("@total_qty", MySqlDbType.Decimal);
					myCommand.Parameters.Add("@total_amount", MySqlDbType.Decimal);
					myCommand.Parameters.Add("@total_amount_after_discount", MySqlDbType.Decimal);
					myCommand.Parameters.Add("@discount_rate_for_whole", MySqlDbType.Decimal);
					myCommand.Parameters.Add("@created_by", MySqlDbType.Int32);
					myCommand.Parameters.Add("@custeomer_address_id", MySqlDbType.Int32);
					myCommand.Parameters.Add("@soid", MySqlDbType.Int32);
					myCommand.Parameters.Add("@deduce_deposit", MySqlDbType.Decimal);
					myCommand.Parameters.Add("@is_return", MySqlDbType.Int32);

					// Values are assigned by position, so the order must match the Parameters.Add
					// calls above.
					myCommand.Parameters[0].Value = Var.gstrOwnerID;
					myCommand.Parameters[1].Value = strCustomerID;
					myCommand.Parameters[2].Value = strSalesID;
					myCommand.Parameters[3].Value = strVoucherNo;
					myCommand.Parameters[4].Value = strVoucherDate;
					myCommand.Parameters[5].Value = strDesc;
					myCommand.Parameters[6].Value = strThisCollection;
					myCommand.Parameters[7].Value = strAccountID;
					myCommand.Parameters[8].Value = this.txtTotalQty.Text;
					myCommand.Parameters[9].Value = this.txtTotalAmount.Text;
					myCommand.Parameters[10].Value = this.txtTotalAmountAfterDiscount.Text;
					myCommand.Parameters[11].Value = this.txtDiscountRateWhole.Text;
					myCommand.Parameters[12].Value = Var.gUser.UserID;
					myCommand.Parameters[13].Value = strAddresID;
					myCommand.Parameters[14].Value = this.mstrOrderID;
					myCommand.Parameters[15].Value = strDeduceDeposit;
					myCommand.Parameters[16].Value = strReturn;

				}
				else//modify
				{
					// An update without a current bill id cannot target a row, so the save stops
					// with -1 and the caller rolls back.
					if(this.mstrCurBillID == null || this.mstrCurBillID.Length <= 0) {
						intRet = -1;
						MessageBox.Show(PblFunction.ReadTextFromLanguage("30226"));
						return intRet;
					}
					strSQL = "update sb set "
						+ " customer_id=@customer_id,sales_id=@sales_id,voucher_date=@voucher_date,description=@description,this_collection=@this_collection"
						+ ",settlement_account_id=@settlement_account_id,total_qty=@total_qty,total_amount=@total_amount,total_amount_after_discount=@total_amount_after_discount,discount_rate_for_whole=@discount_rate_for_whole"
						+ ",modified_by=@modified_by,modified_datetime=@modified_datetime,custeomer_address_id=@custeomer_address_id,deduce_deposit=@deduce_deposit"
						+ " where sbid = @sbid";
					myCommand.Parameters.Add("@customer_id", MySqlDbType.Int32);
					myCommand.Parameters.Add("@sales_id", MySqlDbType.Int32);
					myCommand.Parameters.Add("@voucher_date", MySqlDbType.VarChar);
					myCommand.Parameters.Add("@description", MySqlDbType.VarChar);
					myCommand.Parameters.Add("@this_collection", MySqlDbType.Decimal);
					myCommand.Parameters.Add("@settlement_account_id", MySqlDbType.Decimal);
					myCommand.Parameters.Add("@total_qty", MySqlDbType.Decimal);
					myCommand.Parameters.Add("@total_amount", MySqlDbType.Decimal);
					myCommand.Parameters.Add("@total_amount_after_discount", MySqlDbType.Decimal);
					myCommand.Parameters.Add("@discount_rate_for_whole", MySqlDbType.Decimal);
					myCommand.Parameters.Add("@modified_by", MySqlDbType.Int32);
					myCommand.Parameters.Add("@modified_datetime", MySqlDbType.VarChar);
					myCommand.Parameters.Add("@custeomer_address_id", MySqlDbType.Int32);
					myCommand.Parameters.Add("@deduce_deposit", MySqlDbType.Decimal);
					myCommand.Parameters.Add("@sbid", MySqlDbType.Int32);

					myCommand.Parameters[0].Value = strCustomerID;
					myCommand.Parameters[1].Value = strSalesID;
					myCommand.Parameters[2].Value = strVoucherDate;
					myCommand.Parameters[3].Value = strDesc;
					myCommand.Parameters[4].Value = strThisCollection;
					myCommand.Parameters[5].Value = strAccountID;
					myCommand.Parameters[6].Value = this.txtTotalQty.Text;
					myCommand.Parameters[7].Value = this.txtTotalAmount.Text;
					myCommand.Parameters[8].Value = this.txtTotalAmountAfterDiscount.Text;
					myCommand.Parameters[9].Value = this.txtDiscountRateWhole.Text;
					myCommand.Parameters[10].Value = Var.gUser.UserID;
					myCommand.Parameters[11].Value = PblFunction.FormatDateTime(DateTime.Now);
					myCommand.Parameters[12].Value = strAddresID;
					myCommand.Parameters[13].Value = strDeduceDeposit;

					// The sbid parameter is last; the WHERE clause uses it to pick the row.
					myCommand.Parameters[14].Value = this.mstrCurBillID;
					
				}
				myCommand.CommandText = strSQL;
				myCommand.Transaction = transaction;
				intRet = myCommand.ExecuteNonQuery();
			}
			catch (Exception ex)
			{
				intRet = -1;
				MessageBox.Show(ex.Message);
			}
			finally {
				if(myDataReader != null) {
					if (!myDataReader.IsClosed ) {
						myDataReader.Close();
					}
					myDataReader = null;
				}
			}
			return intRet;
		}

		/// <summary>
		/// Writes the money_io record for the bill: amount, collected amount, account and the
		/// increase in the customer's due. Inserts for new and from-order bills; otherwise updates
		/// the row matching this voucher id and voucher type.
		/// </summary>
		private int SaveMoneyInAndOutData(MySqlTransaction transaction, string strCustomerID, string strBillID, string strVoucherDate
		                               , string strAmount, string strThisCollection, string strAccountID)
		{
			int intRet = 0;
			MySqlCommand myCommand;
			int intVouTypeID;
			string strVouTypeName = null, strSQL = null;
			
			try
			{
				// Sale bills use voucher type 3, returns type 4, the same ids SaveBillDetail uses
				// for stock_io.
				if(mblnIsReturn == false) {
					intVouTypeID = 3;
					strVouTypeName = "销售收入";
				} else {
					intVouTypeID = 4;
					strVouTypeName = "销售退货退款";
				}

				string strDueAdded;
				// For a return the due change is the difference of absolute values made negative.
				// Example: amount -200.00 and collection -150.00 give 200.00 - 150.00 = 50.00,
				// stored as "-50.00"; a zero difference stays unsigned.
				if (mblnIsReturn) {
					decimal decDueAdded = System.Math.Round(System.Math.Abs(decimal.Parse(strAmount)) - System.Math.Abs( decimal.Parse(strThisCollection)), Var.gSysParas.AmountDecimalPlaces);
					strDueAdded = decDueAdded.ToString();
					if (decDueAdded != decimal.Zero) {
						strDueAdded = "-" + decDueAdded.ToString();
					}
				} else {
					// For a sale: amount 200.00 minus collection 150.00 raises the due by 50.00.
					strDueAdded = System.Math.Round(decimal.Parse(strAmount) - decimal.Parse(strThisCollection), Var.gSysParas.AmountDecimalPlaces).ToString();
				}
				

				myCommand = new MySqlCommand();
				myCommand.Connection = MysqlClass.Connection;
				
				if (mintOPType == Mode.OPType.ADD || this.mintOPType == Mode.OPType.FROM_ORDER)
				{
					strSQL = "insert money_io(owner_id,customer_supplier_id,voucher_type_id,voucher_id,voucher_date"
						+ ",amount,paid,"
						+ "settlement_account_id,due_added,created_by,brief"
						+ ")value(@owner_id,@customer_supplier_id,@voucher_type_id,@voucher_id,@voucher_date"
						+ ",@amount,@paid,"
						+ "@settlement_account_id,@due_added,@created_by,@brief"
						+ ")";
					myCommand.Parameters.Add("@owner_id", MySqlDbType.Int32);
					myCommand.Parameters.Add("@customer_supplier_id", MySqlDbType.Int32);
					myCommand.Parameters.Add("@voucher_type_id", MySqlDbType.Int32);
					myCommand.Parameters.Add("@voucher_id", MySqlDbType.VarChar);
					myCommand.Parameters.Add("@voucher_date", MySqlDbType.VarChar);
					myCommand.Parameters.Add("@amount", MySqlDbType.VarChar);
					myCommand.Parameters.Add("@paid", MySqlDbType.Decimal);
					myCommand.Parameters.Add("@settlement_account_id", MySqlDbType.Int32);
					myCommand.Parameters.Add("@due_added", MySqlDbType.Decimal);
					myCommand.Parameters.Add("@created_by", MySqlDbType.Int32);
					myCommand.Parameters.Add("@brief", MySqlDbType.VarChar);
					
					myCommand.Parameters[0].Value = Var.gstrOwnerID;
					myCommand.Parameters[1].Value = strCustomerID;
					myCommand.Parameters[2].Value = intVouTypeID; 
					myCommand.Parameters[3].Value = strBillID; 
					myCommand.Parameters[4].Value = strVoucherDate; 
					myCommand.Parameters[5].Value = strAmount; 
					myCommand.Parameters[6].Value = strThisCollection; 
					myCommand.Parameters[7].Value = strAccountID; 
					myCommand.Parameters[8].Value = strDueAdded; 
					myCommand.Parameters[9].Value = Var.gUser.UserID;
					myCommand.Parameters[10].Value = strVouTypeName;
				}
				else
				{
					strSQL = "update money_io set customer_supplier_id=@customer_supplier_id"
						+ ",voucher_date=@voucher_date,amount=@amount,paid=@paid"
						+ ",settlement_account_id=@settlement_account_id,due_added=@due_added"
						+ ",modified_by=@modified_by,modified_datetime=@modified_datetime"
						+ ",brief=@brief"
						+ " where voucher_id = @voucher_id and voucher_type_id=@voucher_type_id";
					myCommand.Parameters.Add("@customer_supplier_id", MySqlDbType.Int32);
					myCommand.Parameters.Add("@voucher_date", MySqlDbType.VarChar);
					myCommand.Parameters.Add("@amount", MySqlDbType.Decimal);
					myCommand.Parameters.Add("@paid", MySqlDbType.Decimal);
					myCommand.Parameters.Add("@settlement_account_id", MySqlDbType.Int32);
					myCommand.Parameters.Add("@due_added", MySqlDbType.Decimal);
					myCommand.Parameters.Add("@modified_by", MySqlDbType.Int32);
					myCommand.Parameters.Add("@modified_datetime", MySqlDbType.VarChar);
					myCommand.Parameters.Add("@brief", MySqlDbType.VarChar);

					myCommand.Parameters.Add("@voucher_id", MySqlDbType.Int32);
					myCommand.Parameters.Add("@voucher_type_id", MySqlDbType.Int32);
					
					myCommand.Parameters[0].Value = strCustomerID;
					myCommand.Parameters[1].Value = strVoucherDate; 
					myCommand.Parameters[2].Value = strAmount; 
					myCommand.Parameters[3].Value = strThisCollection; 
					myCommand.Parameters[4].Value = strAccountID; 
					myCommand.Parameters[5].Value = strDueAdded; 
					myCommand.Parameters[6].Value = Var.gUser.UserID;
					myCommand.Parameters[7].Value = PblFunction.FormatDateTime(System.DateTime.Now);
					myCommand.Parameters[8].Value = strVouTypeName;

					myCommand.Parameters[9].Value = strBillID;
					myCommand.Parameters[10].Value = intVouTypeID;
				}
				myCommand.CommandText = strSQL;
				myCommand.Transaction = transaction;
				intRet = myCommand.ExecuteNonQuery();
			}
			catch(Exception ex)
			{
				intRet = -1;
				MessageBox.Show(ex.Message);
			}
			return intRet;
		}

		//-1 exception; 0 not save;1 added
		private int SaveBillDetail(MySqlTransaction transaction, string strCustomerID,string strVoucherNo)
		{
			// Writes the stock_io lines within the transaction. Inserts every line for new and
			// from-order bills; in modify mode it first deletes removed rows, then inserts new
			// lines and updates stored ones by DetailID. Returns the last command's result, or -1
			// on failure.
			int i;
			int intRet = -1;
			MySqlCommand myCommand;
			string strBillID = null;
			int intVouTypeID;
			
			string strSQL = null;
			string strMyQTY, strIsSmallUnit;
			bool blnNeedToSave = false;
			try
			{
				if(mblnIsReturn == true) {
					intVouTypeID = 4;
				} else {
					intVouTypeID = 3;
				}

				if (mintOPType == Mode.OPType.ADD || this.mintOPType == Mode.OPType.FROM_ORDER)
				{
					// The header inserted by SaveBill is found again by owner, customer and
					// voucher number, and its id becomes the voucher_id of every line.
					strSQL = "select sbid from sb where owner_id=@owner_id and customer_id=@customer_id and voucher_no=@voucher_no";
					strBillID = this.GetFieldValue(strSQL
						, new MySqlParameter("@owner_id", Var.gstrOwnerID)
						, new MySqlParameter("@customer_id", strCustomerID)
						, new MySqlParameter("@voucher_no", strVoucherNo));
					if(strBillID == null || strBillID.Length <= 0) {//after the save, the bill id is not got
						MessageBox.Show(PblFunction.ReadTextFromLanguage("30225"));
						return intRet;
					}
				}
				else if(mintOPType == Mode.OPType.MODIFY)
				{
					strBillID = this.mstrCurBillID;
					//remove
					for(i = 0; i < mcolGoodsRemove.Count; i ++) {
						string strRemoveDetailID = mcolGoodsRemove[i].DetailID;
						strSQL = "delete from stock_io where row_id=@row_id";
						MySqlCommand myDeleteCommand = new MySqlCommand(strSQL, MysqlClass.Connection);
						myDeleteCommand.Transaction = transaction;
						myDeleteCommand.Parameters.AddWithValue("@row_id", strRemoveDetailID);
						intRet = myDeleteCommand.ExecuteNonQuery();
						if (intRet == -1) {
							return intRet;
						}
					}
				}
				

				
				for(i=0; i<this.mcolGoodsChose.Count; i++)
				{
					myCommand = new MySqlCommand();

					blnNeedToSave = false;
					if(mintOPType == Mode.OPType.ADD || this.mintOPType == Mode.OPType.FROM_ORDER) {
						blnNeedToSave = true;
					} else if(mintOPType == Mode.OPType.MODIFY) {
						if(this.mcolGoodsChose[i].IsNewAdded == true) {
							blnNeedToSave = true;
						} else {
							blnNeedToSave = false;
						}
					}
					if(blnNeedToSave) {
						strSQL = "insert stock_io(owner_id,voucher_type_id,voucher_id,voucher_date"
							+ ",warehouse_id,goods_id,unit_id,qty,qty_small_unit,is_small_unit"
							+ ",unit_price,discount_rate,price_after_discount,amount,remark"
							+ ")value(@owner_id,@voucher_type_id,@voucher_id,@voucher_date"
							+ ",@warehouse_id,@goods_id,@unit_id,@qty,@qty_small_unit,@is_small_unit"
							+ ",@unit_price,@discount_rate,@price_after_discount,@amount,@remark"
							+ ")";
						myCommand.CommandText = strSQL;
						myCommand.Connection = MysqlClass.Connection;
						myCommand.Transaction = transaction;

						myCommand.Parameters.Add("@owner_id", MySqlDbType.Int32);
						myCommand.Parameters.Add("@voucher_type_id", MySqlDbType.Int32);
						myCommand.Parameters.Add("@voucher_id", MySqlDbType.Int32);
						myCommand.Parameters.Add("@voucher_date", MySqlDbType.VarChar);
						myCommand.Parameters.Add("@warehouse_id", MySqlDbType.Int32);
						myCommand.Parameters.Add("@goods_id", MySqlDbType.Int32);
						myCommand.Parameters.Add("@unit_id", MySqlDbType.Int32);
						myCommand.Parameters.Add("@qty", MySqlDbType.Decimal);
						myCommand.Parameters.Add("@qty_small_unit", MySqlDbType.Decimal);
						myCommand.Parameters.Add("@is_small_unit", MySqlDbType.Int32);
						myCommand.Parameters.Add("@unit_price", MySqlDbType.Decimal);
						myCommand.Parameters.Add("@discount_rate", MySqlDbType.Decimal);
						myCommand.Parameters.Add("@price_after_discount", MySqlDbType.Decimal);
						myCommand.Parameters.Add("@amount", MySqlDbType.Decimal);
						myCommand.Parameters.Add("@remark", MySqlDbType.VarChar);
						
						myCommand.Parameters[0].Value = Var.gstrOwnerID;
						myCommand.Parameters[1].Value = intVouTypeID;
						myCommand.Parameters[2].Value = strBillID;
						// The voucher date is copied onto every line.
						myCommand.Parameters[3].Value = PblFunction.FormatDate(this.dateVoucher.SelectedDate.Value);
						myCommand.Parameters[4].Value = this.mcolGoodsChose[i].WarehouseID;
						myCommand.Parameters[5].Value = this.mcolGoodsChose[i].GoodsID;
						myCommand.Parameters[6].Value = this.mcolGoodsChose[i].UnitID;
						// Stock sign: a sale is stored as a negative quantity ("5.00" becomes
						// "-5.00"), a return as its absolute value.
						if(this.mblnIsReturn == true) {
							strMyQTY = System.Math.Abs(decimal.Parse(this.mcolGoodsChose[i].QTY)).ToString();
						} else {
							strMyQTY = "-" + this.mcolGoodsChose[i].QTY;
						}
						myCommand.Parameters[7].Value = strMyQTY;
						// qty_small_unit holds the quantity in small units. Example: a sale of 2
						// boxes at conversion rate 12 stores qty -2 and qty_small_unit -24.
						if(this.mcolGoodsChose[i].UnsingSmallUnit == true) {
							myCommand.Parameters[8].Value = myCommand.Parameters[7].Value;
							strIsSmallUnit = "1";
							myCommand.Parameters[9].Value = strIsSmallUnit;
						} else {
							strIsSmallUnit = "0";
							// A zero conversion rate stores "0" as the small-unit quantity.
							if(this.mcolGoodsChose[i].UnitConversionRate != decimal.Zero) {
								if(this.mblnIsReturn == true) {
									strMyQTY = System.Math.Abs(decimal.Parse(this.mcolGoodsChose[i].QTY)*this.mcolGoodsChose[i].UnitConversionRate).ToString();
								} else {
									strMyQTY = "-" + (decimal.Parse(this.mcolGoodsChose[i].QTY)*this.mcolGoodsChose[i].UnitConversionRate).ToString();
								}
								myCommand.Parameters[8].Value = strMyQTY;
							} else {
								myCommand.Parameters[8].Value = "0";
							}
							myCommand.Parameters[9].Value = strIsSmallUnit;
						}
						myCommand.Parameters[10].Value = this.mcolGoodsChose[i].UnitPrice;
						myCommand.Parameters[11].Value = this.mcolGoodsChose[i].DiscountRate;
						myCommand.Parameters[12].Value = this.mcolGoodsChose[i].PriceAfterDiscount;
						myCommand.Parameters[13].Value = this.mcolGoodsChose[i].Amount;
						myCommand.Parameters[14].Value = this.mcolGoodsChose[i].Remark;

						intRet = myCommand.ExecuteNonQuery();
						// An insert that affects no row counts as failure, so Save rolls back.
						if(intRet <= 0) {
							intRet = -1;
							return intRet;
						}
					}
					else
					{
						// Existing lines are updated in place through DetailID, with the same sign
						// and unit-conversion rules as the insert branch.
						strSQL = "update stock_io set voucher_date=@voucher_date"
						    + ",warehouse_id=@warehouse_id,goods_id=@goods_id,unit_id=@unit_id"
						    + ",qty=@qty,qty_small_unit=@qty_small_unit,is_small_unit=@is_small_unit"
						    + ",unit_price=@unit_price,discount_rate=@discount_rate"
						    + ",price_after_discount=@price_after_discount,amount=@amount,remark=@remark"
						    + " where row_id = @row_id";
						
						myCommand.CommandText = strSQL;
						myCommand.Connection = MysqlClass.Connection;
						myCommand.Transaction = transaction;
						
						myCommand.Parameters.Add("@voucher_date", MySqlDbType.VarChar);
						myCommand.Parameters.Add("@warehouse_id", MySqlDbType.VarChar);
						myCommand.Parameters.Add("@goods_id", MySqlDbType.VarChar);
						myCommand.Parameters.Add("@unit_id", MySqlDbType.VarChar);
						myCommand.Parameters.Add("@qty", MySqlDbType.VarChar);
						myCommand.Parameters.Add("@qty_small_unit", MySqlDbType.VarChar);
						myCommand.Parameters.Add("@is_small_unit", MySqlDbType.VarChar);
						myCommand.Parameters.Add("@unit_price", MySqlDbType.VarChar);
						myCommand.Parameters.Add("@discount_rate", MySqlDbType.VarChar);
						myCommand.Parameters.Add("@price_after_discount", MySqlDbType.VarChar);
						myCommand.Parameters.Add("@amount", MySqlDbType.VarChar);
						myCommand.Parameters.Add("@remark", MySqlDbType.VarChar);
						myCommand.Parameters.Add("@row_id", MySqlDbType.VarChar);

						myCommand.Parameters[0].Value = PblFunction.FormatDate(this.dateVoucher.SelectedDate.Value);
						myCommand.Parameters[1].Value = this.mcolGoodsChose[i].WarehouseID;
						myCommand.Parameters[2].Value = this.mcolGoodsChose[i].GoodsID;
						myCommand.Parameters[3].Value = this.mcolGoodsChose[i].UnitID;

						if(this.mblnIsReturn == true) {
							strMyQTY = System.Math.Abs(decimal.Parse(this.mcolGoodsChose[i].QTY)).ToString();
						} else {
							strMyQTY = "-" + this.mcolGoodsChose[i].QTY;
						}
						myCommand.Parameters[4].Value = strMyQTY;

						if(this.mcolGoodsChose[i].UnsingSmallUnit == true) {
							myCommand.Parameters[5].Value = strMyQTY;
							myCommand.Parameters[6].Value = "1";
						} else {
							if(this.mblnIsReturn == true) {
								strMyQTY = System.Math.Abs(decimal.Parse(this.mcolGoodsChose[i].QTY) * this.mcolGoodsChose[i].UnitConversionRate).ToString();
							} else {
								strMyQTY = "-" + (decimal.Parse(this.mcolGoodsChose[i].QTY) * this.mcolGoodsChose[i].UnitConversionRate).ToString();
							}
							myCommand.Parameters[5].Value = strMyQTY;
							myCommand.Parameters[6].Value = "0";
						}
						myCommand.Parameters[7].Value = this.mcolGoodsChose[i].UnitPrice;
						myCommand.Parameters[8].Value = this.mcolGoodsChose[i].DiscountRate;
						myCommand.Parameters[9].Value = this.mcolGoodsChose[i].PriceAfterDiscount;
						myCommand.Parameters[10].Value = this.mcolGoodsChose[i].Amount;
						myCommand.Parameters[11].Value = this.mcolGoodsChose[i].Remark;
						myCommand.Parameters[12].Value = this.mcolGoodsChose[i].DetailID;
						intRet = myCommand.ExecuteNonQuery();
						if(intRet == -1) {
							return intRet;
						}
					}
				}
			}
			catch(Exception ex)
			{
				intRet = -1;
				MessageBox.Show(ex.Message);
			}
			return intRet;
		}

		//1 success; -1 exception 
		private int UpdateExclusivePrice(MySqlTransaction transaction, string strCustomerID)
		{
			// Keeps the customer's exclusive price table in step with this sale: for each line,
			// the price after discount becomes the stored price for the line's unit, updating an
			// existing row or inserting a new one. Returns 1 at once for customers without
			// exclusive pricing, and 1 after all lines succeed.
			int i;
			int intRet = -1;
			string strSQL = null;
			string strExclusivePriceBigUnit = null;
			string strExclusivePriceSmallUnit = null;
			MySqlDataReader myDataReader = null;
			try {
				if (!CustomerClass.IsExclusivePrice(strCustomerID)) {//销售是零售，非专属价
					return  1;
				}

				// Every line is handled, so a goods listed twice is written twice and the later
				// line's price ends up stored.
				for(i = 0; i < this.mcolGoodsChose.Count; i ++) {
					strSQL = "select * from customer_exclusive_price " 
						+ " where owner_id = @owner_id" 
						+ " and customer_id=@customer_id and goods_id=@goods_id";
					MySqlCommand myCommand = new MySqlCommand(strSQL, MysqlClass.Connection);
					myCommand.Parameters.AddWithValue("@owner_id", Var.gstrOwnerID);
					myCommand.Parameters.AddWithValue("@customer_id", strCustomerID);
					myCommand.Parameters.AddWithValue("@goods_id", this.mcolGoodsChose[i].GoodsID);
					myDataReader = myCommand.ExecuteReader();

					bool blnMatched = false;
					//select
					if(myDataReader.Read()) {
						blnMatched = true;
						if(this.mcolGoodsChose[i].UnsingSmallUnit == true) {//small unit
							strExclusivePriceSmallUnit = myDataReader["exclusive_price_small_unit"].ToString();
						} else {
							strExclusivePriceBigUnit = myDataReader["exclusive_price_big_unit"].ToString();
						}
					}
					if (myDataReader != null) {
						if (!myDataReader.IsClosed ) {
							myDataReader.Close();
						}
						myDataReader = null;
					}

					if(blnMatched == true) {//update
						bool blnNeedToUpdate = false;
						if(this.mcolGoodsChose[i].UnsingSmallUnit == true) {//small unit
							if(decimal.Parse(strExclusivePriceSmallUnit) != decimal.Parse(this.mcolGoodsChose[i].PriceAfterDiscount)) {
								blnNeedToUpdate = true;
							}
						} else {
							if(decimal.Parse(strExclusivePriceBigUnit) != decimal.Parse(this.mcolGoodsChose[i].PriceAfterDiscount)) {
								blnNeedToUpdate = true;
							}
						}
						if(blnNeedToUpdate == false) {
							continue;
						}

						if(this.mcolGoodsChose[i].UnsingSmallUnit == true) {//small unit
							strSQL = " update customer_exclusive_price set exclusive_price_small_unit=@price";
						} else {
							strSQL = " update customer_exclusive_price set exclusive_price_big_unit=@price";
						}
						strSQL = strSQL + ",modified_by=@modified_by,modified_datetime=@modified_datetime"
							+ " where owner_id = @owner_id"
							+ " and customer_id=@customer_id and goods_id=@goods_id";
						MySqlCommand myUpdateCommand = new MySqlCommand(strSQL, MysqlClass.Connection);
						myUpdateCommand.Transaction = transaction;
						myUpdateCommand.Parameters.AddWithValue("@price", this.mcolGoodsChose[i].PriceAfterDiscount);
						myUpdateCommand.Parameters.AddWithValue("@modified_by", Var.gUser.UserID.ToString());
						myUpdateCommand.Parameters.AddWithValue("@modified_datetime", PblFunction.FormatDateTime(System.DateTime.Now));
						myUpdateCommand.Parameters.AddWithValue("@owner_id", Var.gstrOwnerID);
						myUpdateCommand.Parameters.AddWithValue("@customer_id", strCustomerID);
						myUpdateCommand.Parameters.AddWithValue("@goods_id", this.mcolGoodsChose[i].GoodsID);
						intRet = myUpdateCommand.ExecuteNonQuery();
						// Zero affected rows is returned as is; Save treats only negative values
						// as failure.
						if(intRet <= 0) {
							return intRet;
						}
					} else {
						string strUnitID;
						// A new row fills only the column pair for the line's unit, along with
						// that unit's id.
						if(this.mcolGoodsChose[i].UnsingSmallUnit == true) {//small unit
							strSQL = "insert into customer_exclusive_price(owner_id,customer_id,goods_id,small_unit_id,exclusive_price_small_unit,created_by)"
								+ " values(@owner_id,@customer_id,@goods_id,@unit_id,@price,@created_by)";
							strUnitID = this.mcolGoodsChose[i].SmallUnitID;
						} else {
							strSQL = "insert into customer_exclusive_price(owner_id,customer_id,goods_id,big_unit_id,exclusive_price_big_unit,created_by)"
								+ " values(@owner_id,@customer_id,@goods_id,@unit_id,@price,@created_by)";
							strUnitID = this.mcolGoodsChose[i].BigUnitID;

						}
						MySqlCommand myInsertCommand = new MySqlCommand(strSQL, MysqlClass.Connection);
						myInsertCommand.Transaction = transaction;
						myInsertCommand.Parameters.AddWithValue("@owner_id", Var.gstrOwnerID);
						myInsertCommand.Parameters.AddWithValue("@customer_id", strCustomerID);
						myInsertCommand.Parameters.AddWithValue("@goods_id", this.mcolGoodsChose[i].GoodsID);
						myInsertCommand.Parameters.AddWithValue("@unit_id", strUnitID);
						myInsertCommand.Parameters.AddWithValue("@price", this.mcolGoodsChose[i].PriceAfterDiscount);
						myInsertCommand.Parameters.AddWithValue("@created_by", Var.gUser.UserID.ToString());
						intRet = myInsertCommand.ExecuteNonQuery();
						if(intRet <= 0) {
							return intRet;
						}
					}
				}

				intRet = 1;
			}
			catch(Exception ex) {
				intRet = -1;
				MessageBox.Show(ex.Message);
			}
			return intRet;
		}
		
		/// <summary>
		/// On Enter, looks up the text first as a barcode and then as a goods code for this owner.
		/// A match is added to the grid, the totals are refreshed and the box is cleared for the
		/// next scan; otherwise the picker opens with the text as keywords.
		/// </summary>
		private void txtKeywords_KeyDown(object sender, KeyEventArgs e)
		{
			string strGoodsID;
			bool blnFoundGoods = false;
			try {
				if(e.Key == Key.Return) {
					string strKeywords = this.txtKeywords.Text.Trim();
					if(strKeywords.Length <= 0) {
						return;
					}
					//barcode
					strGoodsID = this.GetFieldValue("select goods_id from goods where barcode=@keywords and owner_id=@owner_id"
						                                       , new MySqlParameter("@keywords", strKeywords)
						                                       , new MySqlParameter("@owner_id", Var.gstrOwnerID));
					if(strGoodsID != null) {
						blnFoundGoods = true;
					} else {//code
						strGoodsID = this.GetFieldValue("select goods_id from goods where goods_code=@keywords and owner_id=@owner_id"
						                                       , new MySqlParameter("@keywords", strKeywords)
						                                       , new MySqlParameter("@owner_id", Var.gstrOwnerID));
						if(strGoodsID != null) {
							blnFoundGoods = true;
						}
					}
					if(blnFoundGoods == true) {
						this.AddToCart(strGoodsID);
						this.UpdateTotalQtyAmount();
						this.txtKeywords.Text = "";
						this.txtKeywords.Focus();
					} else {
						this.SelectGoods(strKeywords);
					}
				}
			}
			catch(Exception ex) {
				MessageBox.Show(ex.Message);
			}
		}
		
		/// <summary>
		/// Shows the settlement account only while a nonzero collection is entered. The null check
		/// guards against the handler running before cboSettlementAccount is assigned, and a lone
		/// "-" is left alone while a negative value is being typed.
		/// </summary>
		private void txtThisCollection_TextChanged(object sender, TextChangedEventArgs e)
		{
				if (this.cboSettlementAccount != null) {

					string strValue = (sender as TextBox).Text.Trim().ToString();
					if (strValue.Equals("-")) {
						return;
					}
					
					if(strValue.Length > 0 && double.Parse(strValue) != 0) {
						this.cboSettlementAccount.Visibility = Visibility.Visible;
					} else {
						this.cboSettlementAccount.Visibility = Visibility.Hidden;
					}
					
				}
		}

		
		/// <summary>
		/// Fills the collected amount with the whole discounted total; in from-order mode the total
		/// is parsed and rounded again to the amount decimals first.
		/// </summary>
		private void btnThisCollection_Click(object sender, RoutedEventArgs e)
		{
			try {
				if (this.mintOPType == Mode.OPType.FROM_ORDER) {//因为第一次装载值时，总金额有舍入尾数，这里再舍入一次
					decimal decGatherAmt = decimal.Parse(this.txtTotalAmountAfterDiscount.Text);

					this.txtThisCollection.Text =  System.Math.Round(decGatherAmt, Var.gSysParas.AmountDecimalPlaces).ToString();
				} else {
					this.txtThisCollection.Text = this.txtTotalAmountAfterDiscount.Text;
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}


		/// <summary>
		/// Reports whether the form differs from its state when loaded or last saved, by comparing
		/// a freshly computed fingerprint with the stored one.
		/// </summary>
		private bool NeedSave()
		{
			bool blnNeedSave = false;
			try {
				this.mstrNewFlagForNeedSave = this.GetFlagForNeedSave();
				
				if(this.mstrNewFlagForNeedSave.Equals(this.mstrOldFlagForNeedSave)) {
					blnNeedSave = false;
				} else {
					blnNeedSave = true;
				}
				
			}
			catch(Exception ex) {
				MessageBox.Show(ex.Message);
			}
			return blnNeedSave;
		}
		
		/// <summary>
		/// Builds a change-detection fingerprint by concatenating header choices, totals,
		/// collection, account, description and each line's warehouse, quantities, prices, amount
		/// and remark, then hashing the result with GetMd5 at length 32.
		/// </summary>
		private string GetFlagForNeedSave()
		{
			string strFlag = null;
			string strTmp = "";
			try {
				//0-table
				if(this.cboCustomer.SelectedValue != null) {
					strTmp = this.cboCustomer.SelectedValue.ToString();
				}
				if(this.cboSales.SelectedValue != null) {
					strTmp = strTmp + this.cboSales.SelectedValue.ToString();
				}
				if(this.dateVoucher.SelectedDate != null) {
					strTmp = strTmp + PblFunction.FormatDate(this.dateVoucher.SelectedDate.Value);
				}
				if(this.cboCustomerAddr.SelectedValue != null) {
					strTmp = strTmp + this.cboCustomerAddr.SelectedValue.ToString();
				}

				strTmp = strTmp + this.txtTotalQty.Text.ToString().Trim();
				strTmp = strTmp + this.txtTotalAmount.Text.ToString().Trim();
				strTmp = strTmp + this.txtTotalAmountAfterDiscount.Text.ToString().Trim();
				strTmp = strTmp + this.txtThisCollection.Text.ToString().Trim();
				// The account is included only while its box is visible, matching the case where
				// Save uses it.
				if(this.cboSettlementAccount.Visibility == Visibility.Visible && this.cboSettlementAccount.SelectedValue != null) {
					strTmp = strTmp + this.cboSettlementAccount.SelectedValue.ToString();
				}
				
				strTmp = strTmp + this.txtDesc.Text.ToString().Trim();
				//1-grid
				for(int i=0; i < this.mcolGoodsChose.Count; i++) {
					if(this.mcolGoodsChose[i].WarehouseID != null) {
						strTmp = strTmp + this.mcolGoodsChose[i].WarehouseID;
					}
					if(this.mcolGoodsChose[i].OrderQTY != null) {
						strTmp = strTmp + this.mcolGoodsChose[i].OrderQTY;
					}
					if(this.mcolGoodsChose[i].QTY != null) {
						strTmp = strTmp + this.mcolGoodsChose[i].QTY;
					}
					if(this.mcolGoodsChose[i].UnitPrice != null) {
						strTmp = strTmp + this.mcolGoodsChose[i].UnitPrice;
					}
					if(this.mcolGoodsChose[i].PriceAfterDiscount != null) {
						strTmp = strTmp + this.mcolGoodsChose[i].PriceAfterDiscount;
					}
					if(this.mcolGoodsChose[i].Amount != null) {
						strTmp = strTmp + this.mcolGoodsChose[i].Amount;
					}
					if(this.mcolGoodsChose[i].Remark != null) {
						strTmp = strTmp + this.mcolGoodsChose[i].Remark;
					}

				}
				strFlag = EncryptClass.GetMd5(strTmp, 32);
				
			}
			catch(Exception ex) {
				MessageBox.Show(ex.Message);
			}
			return strFlag;
		}

		/// <summary>
		/// Reads the stored voucher number of a bill, or null when it is not found.
		/// </summary>
		private string GetVoucherNo(string strBillID)
		{
			string strVoucherNo = null;
			try {
				string strSQLVoucherNo = "select voucher_no from sb where sbid=@sbid";
				strVoucherNo = this.GetFieldValue(strSQLVoucherNo, new MySqlParameter("@sbid", strBillID));
			}
			catch(Exception ex) {
				MessageBox.Show(ex.Message);
			}
			return strVoucherNo;
		}

		/// <summary>
		/// Runs a query on the shared connection and returns the first column of the first row as a
		/// string, or null for no row or a database null. It sets no transaction and does not close
		/// the connection.
		/// </summary>
		private string GetFieldValue(string strSQL, params MySqlParameter[] parameters)
		{
			MySqlCommand myCommand = new MySqlCommand(strSQL, MysqlClass.Connection);
			myCommand.Parameters.AddRange(parameters);
			object objValue = myCommand.ExecuteScalar();
			if (objValue == null || objValue is System.DBNull) {
				return null;
			}
			return objValue.ToString();
		}

		/// <summary>
		/// Copies the workbook template to the chosen file. The template is read from
		/// the language's template folder under Local and is first copied there from Resources when it is missing. Returns
		/// null when the user cancels or the copy fails.
		/// </summary>
		private string ExportExcel(string strVoucherNo)
		{

			string strOutFile = null;
			string strFilePath = null;
			string strFilePathTemp = null;
			bool success = false;

			string strFile = "bill_of_sale.xlsx";

			try {

				// The suggested file name joins a language text, the voucher number and the
				// current time.
				string strNewVocherNo = PblFunction.ReadTextFromLanguage("20414") + strVoucherNo + "-" + PblFunction.GetCurTimeStr(false) + ".xlsx";
				SaveFileDialog saveFileDialog = new SaveFileDialog();  
				saveFileDialog.Title = PblFunction.ReadTextFromLanguage("10002");
				saveFileDialog.FileName = strNewVocherNo;  
				saveFileDialog.DefaultExt = ".xlsx";
				saveFileDialog.Filter = "Excel|*.xlsx";
				if (saveFileDialog.ShowDialog() == true) {  
					strOutFile = saveFileDialog.FileName.ToString();
				} else {
					return null;
				}

				strFilePath = AppDomain.CurrentDomain.BaseDirectory.ToString() + "Local\\" + ExcelHelper.GetPrintTemplateFolderName() + "\\" + strFile;

				// When the template is missing under Local it is copied there from the Resources
				// template folder; if that copy is missing too, the user is told and nothing is
				// exported.
				if(System.IO.File.Exists(strFilePath) == false) {
					strFilePathTemp = AppDomain.CurrentDomain.BaseDirectory.ToString() + "Resources\\Template\\" + ExcelHelper.GetPrintTemplateFolderName() + "\\" + strFile;
					if(System.IO.File.Exists(strFilePathTemp) == false) {
						MessageBox.Show(PblFunction.ReadTextFromLanguage("30104") + "\n" + strFile);
						return null;
					} else {
						System.IO.File.Copy(strFilePathTemp, strFilePath, true);
					}
				}
				System.IO.File.Copy(strFilePath, strOutFile, true);
				success = true;
				
			} catch(Exception ex) {
				MessageBox.Show(ex.Message);
			} finally {
				// Any failure after the dialog, including an exception, makes the method return
				// null, so HandlePrint stops.
				if (success == false) {
					strOutFile = null;
				}
			}
			
			return strOutFile;
		}
		
		//intPrintType: 1-print; 2-preview; 3-export
		private void HandlePrint(object sender, RoutedEventArgs e, int intPrintType)
		{
			// Prints, previews or exports the bill. A bill that is not yet stored is saved first,
			// an edited stored bill may be saved after asking, and printing checks the configured
			// printer. Buttons are disabled and a wait cursor shown until it finishes.
			bool blnCheckPrinter = false;
			string strVoucherNo = null;
			string strExcelFile = null;
			try {
				System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
				this.btnPrint.IsEnabled = false;
				this.btnPreview.IsEnabled = false;
				this.btnExport.IsEnabled = false;

				// Cases 1 and 5 require add rights; they save the form, then read back the newest
				// bill id and its voucher number, because the print works from a stored bill. Save
				// clears the grid afterwards, so only the id is used.
				switch(this.mintOPType) {
					case 1:
					case 5: {
						if(Var.gUser.SbAdd == 1 || Var.gUser.IsAdmin == 1) {
							bool blnDataSaved = Save(sender, e, false, true);
							if (blnDataSaved == false) {
								return;
							}
							this.mstrCurBillID = this.GetLatestBillIDAfterAddNew();
							if (this.mstrCurBillID == null ) {
								MessageBox.Show(PblFunction.ReadTextFromLanguage("30226"));
								return;
							}
							strVoucherNo = this.GetVoucherNo(this.mstrCurBillID);
						} else {
							return;
						}
						break;
					}
					// Case 2 offers to save unsaved changes only to users with edit rights;
					// declining still prints the stored version.
					case 2 : {
						if(Var.gUser.SbEdit == 1 || Var.gUser.IsAdmin == 1) {
							if(this.NeedSave()) {
								MessageBoxResult ret = MessageBox.Show(PblFunction.ReadTextFromLanguage("30215"),PblFunction.ReadTextFromLanguage("30021"), MessageBoxButton.YesNo);
								if(ret == MessageBoxResult.Yes) {
									bool blnDataSaved = Save(sender, e, false, true);
									if (blnDataSaved == false) {
										return;
									}
								}
							}
						}
						strVoucherNo = this.txtVoucherNo.Text.Trim();
						break;
					}
					default : {
						strVoucherNo = this.txtVoucherNo.Text.Trim();
						break;
					}
				}

				if(intPrintType == 1) {
					// The printer name comes from the local configuration; an empty or unknown
					// name stops printing and sets blnCheckPrinter.
					string strPrinterName = Var.giniLocalConfig.ReadString("active_printer", "sb", "");
					if (strPrinterName.Length <= 0) {
						blnCheckPrinter = true;
						MessageBox.Show(PblFunction.ReadTextFromLanguage("30030"));
						return;
					}
					if(PrinterClass.ExistedPrinterName(strPrinterName) == false) {
						blnCheckPrinter = true;
						MessageBox.Show(PblFunction.ReadTextFromLanguage("30031"));
						return;
					}
				}
				else if(intPrintType == 3) {
					strExcelFile = this.ExportExcel(strVoucherNo);
					if(strExcelFile == null) {

						return;
					}
				}

				// The bill is handed over by id and return flag, with the exported file path when
				// exporting.
				ExcelHelper.PrintSaleBill(this.mstrCurBillID, intPrintType, this.mblnIsReturn, strExcelFile);
				

			}
			catch(Exception ex) {
				MessageBox.Show(ex.Message);
			}
			finally {
				this.btnPrint.IsEnabled = true;
				this.btnPreview.IsEnabled = true;
				this.btnExport.IsEnabled = true;
				
				System.Windows.Input.Mouse.OverrideCursor = null;

				// After a missing or unknown printer, the printer settings button's click is
				// raised so the user can pick a printer at once.
				if (intPrintType == 1) {
					if (blnCheckPrinter) {
						this.btnPrint.Dispatcher.Invoke(new Action(delegate {
						      this.btnPrinterSettings.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
						     }), new object[0]);
					}
				}
			}
		}
		
		private void btnPreview_Click(object sender, RoutedEventArgs e)
		{
			this.HandlePrint(sender, e, 2);
		}

		private void textBoxAllow2DP_PreviewTextInput(object sender, TextCompositionEventArgs e)
		{
			// The pattern accepts digits with at most one dot in the typed text; a dot is also
			// refused when the box already has one. Example: typing "." into "3.5" is blocked.
			Regex regex = new Regex("^[.][0-9]+$|^[0-9]*[.]{0,1}[0-9]*$");//可以输入非0开头的小数 09.01这样不可以输入。
			
			if (regex.IsMatch(e.Text)) {
				if ((e.Text == ".") && (((TextBox)sender).Text.Contains(e.Text))) {
					e.Handled = true;
				} else {
					e.Handled = false;
				}
			} else {
				e.Handled = true;
			}
		}

		private void txtDiscountRate_LostFocus(object sender, RoutedEventArgs e)
		{
			this.mblnGotFocusDicountRate = false;
		}

		/// <summary>
		/// When a return quantity loses focus without a minus sign, the sign is added and the line
		/// recalculated. Example: "4" becomes "-4". The focus flag is cleared first, so writing the
		/// text does not trigger the TextChanged update; UpdateQty is called directly instead.
		/// </summary>
		private void txtQTY_LostFocus(object sender, RoutedEventArgs e) {
			
			this.mblnGotFocusQty = false;
			try {
				if (this.mblnIsReturn == true) {
					string strValue = (sender as TextBox).Text.Trim();
					if (strValue.Length <= 0) {
						return;
					}
					if (strValue.Equals("-")) {
						return;
					}
					if (strValue.Contains("-") == false) {
						strValue = "-" + strValue;
						
						((TextBox)sender).Text = strValue;
						string strRetailTag = ((TextBox)sender).Tag.ToString();
						decimal decValue = System.Math.Round(decimal.Parse(strValue), Var.gSysParas.QtyDecimalPlaces);
						UpdateQty(strRetailTag, decValue);
					}
				}
			}
			catch (Exception ex) {
				MessageBox.Show(ex.Message);
			}
		}

		private void txtUnitPriceAfterDiscount_LostFocus(object sender, RoutedEventArgs e)
		{
			this.mblnGotFocusDisPrice = false;
		}

		/// <summary>
		/// Same sign rule as the quantity box, applied to a return line's amount, followed by
		/// UpdateAmount.
		/// </summary>
		private void txtAmount_LostFocus(object sender, RoutedEventArgs e)
		{
			this.mblnGotFocusAmount = false;
			try {
				if (this.mblnIsReturn == true) {
					string strValue = (sender as TextBox).Text.Trim();
					if (strValue.Length <= 0) {
						return;
					}
					if (strValue.Equals("-")) {
						return;
					}
					if (strValue.Contains("-") == false) {
						strValue = "-" + strValue;
						
						((TextBox)sender).Text = strValue;
						string strRetailTag = ((TextBox)sender).Tag.ToString();
						decimal decValue = System.Math.Round(decimal.Parse(strValue), Var.gSysParas.AmountDecimalPlaces);
						UpdateAmount(strRetailTag, decValue);
					}
				}
			}
			catch (Exception ex) {
				MessageBox.Show(ex.Message);
			}
		}
		
		private void btnPrint_Click(object sender, RoutedEventArgs e)
		{
			try {
				this.HandlePrint(sender, e, 1);
			}
			catch(Exception ex) {
				MessageBox.Show(ex.Message);
			}
		}

		/// <summary>
		/// An emptied collection box is set back to "0".
		/// </summary>
		private void txtThisCollection_LostFocus(object sender, RoutedEventArgs e)
		{
			if ((sender as TextBox).Text.Trim().Length <= 0) {
				(sender as TextBox).Text = "0";
			}
		}

		private void txtDiscountRateWhole_GotFocus(object sender, RoutedEventArgs e)
		{
			// Together with LostFocus, this limits txtDiscountRateWhole_TextChanged to edits made
			// while the box has focus.
			this.mblnGotFocusRateForWhole = true;
		}

		private void txtDiscountRateWhole_LostFocus(object sender, RoutedEventArgs e)
		{
			this.mblnGotFocusRateForWhole = false;
		}

		private void txtTotalAmountAfterDiscount_GotFocus(object sender, RoutedEventArgs e)
		{
			this.mblnGotFocusTotalDisAmount = true;
		}
		
		private void txtTotalAmountAfterDiscount_LostFocus(object sender, RoutedEventArgs e)
		{
			try {

				this.mblnGotFocusTotalDisAmount = false;
				if (this.txtTotalAmountAfterDiscount.Text.Trim().Length <= 0) {
					this.txtTotalAmountAfterDiscount.Text = "0";
				}
			}
			catch (Exception ex) {
				MessageBox.Show(ex.Message);
			}
		}

		/// <summary>
		/// Applies the whole-bill rate to the total on a button press, regardless of focus flags.
		/// Example: 200.00 at 95 gives 190.00. The collection is reset to 0 and the walk-in rule is
		/// not reapplied here.
		/// </summary>
		private void btnConfirmDis_Click(object sender, RoutedEventArgs e)
		{
			decimal decDiscountRate = decimal.Zero;
			decimal decTotalAmount = decimal.Zero;
			
			try {
				string strValue = this.txtDiscountRateWhole.Text.Trim().ToString();
				if(strValue.Length <= 0) {
					MessageBox.Show(PblFunction.ReadTextFromLanguage("30216"));
					return;
				}
				decDiscountRate = decimal.Parse(strValue) / 100;

				decTotalAmount = decimal.Parse(this.txtTotalAmount.Text);
				this.txtTotalAmountAfterDiscount.Text = System.Math.Round(decTotalAmount * decDiscountRate, Var.gSysParas.AmountDecimalPlaces).ToString();
				if(this.txtThisCollection != null) {
					this.txtThisCollection.Text = "0";
				}
			}
			catch(Exception ex) {
				MessageBox.Show(ex.Message);
			}
		}

		private void txtQTY_GotFocus(object sender, RoutedEventArgs e)
		{
			this.mblnGotFocusQty = true;
		}

		private void txtDiscountRate_GotFocus(object sender, RoutedEventArgs e)
		{
			this.mblnGotFocusDicountRate = true;
		}

		private void txtUnitPriceAfterDiscount_GotFocus(object sender, RoutedEventArgs e)
		{
			this.mblnGotFocusDisPrice = true;
		}

		private void txtAmount_GotFocus(object sender, RoutedEventArgs e)
		{
			this.mblnGotFocusAmount = true;
		}
		
		private void txtUnitPrice_KeyDown(object sender, KeyEventArgs e)
		{
			// The key filters pass each field's decimal places to PblFunction.AllowTextBoxDecimal;
			// quantity, amount, discounted total and collection pass mblnIsReturn as the last
			// argument, while prices and rates pass false.
			e.Handled = PblFunction.AllowTextBoxDecimal(sender, e, Var.gSysParas.PriceDecimalPlaces, false);
		}

		private void txtDiscountRate_KeyDown(object sender, KeyEventArgs e)
		{
			// Discount rates use 2 decimal places.
			e.Handled = PblFunction.AllowTextBoxDecimal(sender, e, 2, false);//for showing %
		}

		private void txtUnitPriceAfterDiscount_KeyDown(object sender, KeyEventArgs e)
		{
			e.Handled = PblFunction.AllowTextBoxDecimal(sender, e, Var.gSysParas.PriceDecimalPlaces, false);
		}
		
		private void txtAmount_KeyDown(object sender, KeyEventArgs e)
		{
			e.Handled = PblFunction.AllowTextBoxDecimal(sender, e, Var.gSysParas.AmountDecimalPlaces, this.mblnIsReturn);
		}

		private void txtTotalAmountAfterDiscount_KeyDown(object sender, KeyEventArgs e)
		{
			e.Handled = PblFunction.AllowTextBoxDecimal(sender, e, Var.gSysParas.AmountDecimalPlaces, this.mblnIsReturn);
		}

		private void txtDiscountRateWhole_KeyDown(object sender, KeyEventArgs e)
		{
			e.Handled = PblFunction.AllowTextBoxDecimal(sender, e, 2, false);
		}

		private void txtThisCollection_KeyDown(object sender, KeyEventArgs e)
		{
			e.Handled = PblFunction.AllowTextBoxDecimal(sender, e, Var.gSysParas.AmountDecimalPlaces, this.mblnIsReturn);
		}

		/// <summary>
		/// Checking full collection copies the discounted total into the collection and stores 1
		/// for the current user under default_collect_full_payment in the local configuration.
		/// </summary>
		private void chkFullCollction_Checked(object sender, RoutedEventArgs e)
		{
			try {
				this.txtThisCollection.Text = this.txtTotalAmountAfterDiscount.Text;

				if (Var.giniLocalConfig != null) {
					Var.giniLocalConfig.WriteInt("default_collect_full_payment", Var.gUser.UserID.ToString(), 1);
				}
			}
			catch(Exception ex) {
				MessageBox.Show(ex.Message);
			}
		}

		/// <summary>
		/// Unchecking stores 0 and leaves the entered collection unchanged.
		/// </summary>
		private void chkFullCollction_Unchecked(object sender, RoutedEventArgs e)
		{
			try {
				if (Var.giniLocalConfig != null) {
					Var.giniLocalConfig.WriteInt("default_collect_full_payment", Var.gUser.UserID.ToString(), 0);
				}
			}
			catch(Exception ex) {
				MessageBox.Show(ex.Message);
			}
		}


		private void txtDeposit_KeyDown(object sender, KeyEventArgs e)
		{
		}

		private void txtDeposit_LostFocus(object sender, RoutedEventArgs e)
		{
		}

		private void txtDeposit_GotFocus(object sender, RoutedEventArgs e)
		{
			
		}

		private void txtDeposit_TextChanged(object sender, TextChangedEventArgs e)
		{
		}
		
		/// <summary>
		/// Asks the main window to open tab 12.
		/// </summary>
		private void btnQuery_Click(object sender, RoutedEventArgs e)
		{
			((MainWindow)System.Windows.Window.GetWindow(this)).OpenTab(sender, e, 12, -1);
		}
		
		private void btnPrinterSettings_Click(object sender, RoutedEventArgs e)
		{
			// The settings dialog is modal and owned by this window; it receives 3 before it is
			// shown.
			Settings.PrinterSetupWindow frmChild = new Settings.PrinterSetupWindow();
			frmChild.Owner = Window.GetWindow(this);//设置父窗体
			frmChild.ReceiverData(3);//sale
			frmChild.ShowDialog();
		}
		
		/// <summary>
		/// Clicking a voucher number copies it and shows the shared small tooltip, which the
		/// matching MouseLeave handler closes.
		/// </summary>
		private void txtOrderVoucherNo_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			SysFunction.CopyAndShowTooltip(this.txtOrderVoucherNo.Text);
		}
		
		private void txtVoucherNo_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			SysFunction.CopyAndShowTooltip(this.txtVoucherNo.Text);
		}

		/// <summary>
		/// Export runs only when ExcelHelper.HasInstalledMsOffice returns true.
		/// </summary>
		private void btnExport_Click(object sender, RoutedEventArgs e)
		{
			try {
				if (!ExcelHelper.HasInstalledMsOffice()) {
					return;
				}
				this.HandlePrint(sender, e, 3);
			}
			catch(Exception ex) {
				MessageBox.Show(ex.Message);
			}
		}

		/// <summary>
		/// Filters the customer list while typing, by substring match on the text as typed, in
		/// lower case or in upper case. Example: "ab" matches names containing "ab" or "AB" but not
		/// "Ab". An empty box restores the full list only when the item count differs.
		/// </summary>
		private void cboCustomer_KeyUp(object sender, KeyEventArgs e)
		{
			try {
				string strText = this.cboCustomer.Text.Trim();
				if (strText == null || strText.Length <= 0) {
					if (this.cboCustomer.Items.Count != mcolCustomers.Count) {
						this.cboCustomer.ItemsSource = null;
						this.cboCustomer.ItemsSource = mcolCustomers;
					}
				} else {
					ObservableCollection<CustomerClass> mcolCustomersFiltered = new ObservableCollection<CustomerClass>();
					mcolCustomersFiltered.Clear();

					foreach(CustomerClass aCustomer in mcolCustomers) {
						if (aCustomer != null && aCustomer.customer_name != null) {
							if (aCustomer.customer_name.Contains(strText) || aCustomer.customer_name.Contains(strText.ToLower()) || aCustomer.customer_name.Contains(strText.ToUpper())) {
								mcolCustomersFiltered.Add(aCustomer);
							}
						}
					}

					this.cboCustomer.ItemsSource = null;
					this.cboCustomer.ItemsSource = mcolCustomersFiltered;

					//refresh display
					this.cboCustomer.SelectedIndex = -1;
					this.cboCustomer.IsDropDownOpen = true;

				}
			}
			catch(Exception ex) {
				MessageBox.Show(ex.Message);
			}
		}

		private void txtVoucherNo_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
		{
			Var.SmallTooltip.IsOpen = false;
		}

		private void txtOrderVoucherNo_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
		{
			Var.SmallTooltip.IsOpen = false;
		}

		private void txtQTY_KeyDown(object sender, KeyEventArgs e)
		{
			e.Handled = PblFunction.AllowTextBoxDecimal(sender, e, Var.gSysParas.QtyDecimalPlaces, this.mblnIsReturn);
		}

		private void txtUnitPrice_GotFocus(object sender, RoutedEventArgs e)
		{
			this.mblnGotFocusUnitPrice = true;
		}
		
		/// <summary>
		/// Recomputes a line after its unit price is typed, keeping its rate. Example: 20.00 at
		/// rate 85 gives 17.00, and quantity 3 gives an amount of 51.00.
		/// </summary>
		private void txtUnitPrice_TextChanged(object sender, TextChangedEventArgs e)
		{
			int i;
			decimal decPriceAfterDiscount;
			decimal decDiscount = decimal.Zero;
			decimal decUnitPrice;
			string strSN;
			
			try {
				if(this.mblnGotFocusUnitPrice == false) {
					return;
				}
				TextBox objSender = sender as TextBox;
				string strValue = objSender.Text.Trim().ToString();
				if(strValue.Length <= 0) {
					return;
				}
				decUnitPrice = System.Math.Round(decimal.Parse(strValue), Var.gSysParas.PriceDecimalPlaces);

				strSN = objSender.Tag.ToString();
				for(i=0; i < this.mcolGoodsChose.Count; i++) {
					if (this.mcolGoodsChose[i].SN.Equals(strSN)) {

						decimal decQTY = decimal.Parse(this.mcolGoodsChose[i].QTY);
						decDiscount = decimal.Parse(this.mcolGoodsChose[i].DiscountRate)/100;
						decPriceAfterDiscount = decUnitPrice * decDiscount;
						
						this.mcolGoodsChose[i].PriceAfterDiscount = System.Math.Round(decPriceAfterDiscount, Var.gSysParas.PriceDecimalPlaces).ToString();
						this.mcolGoodsChose[i].Amount = System.Math.Round(decQTY * decimal.Parse(this.mcolGoodsChose[i].PriceAfterDiscount), Var.gSysParas.AmountDecimalPlaces).ToString();
						break;
					}
				}
				this.UpdateTotalQtyAmount();
			}
			catch(Exception ex) {
				MessageBox.Show(ex.Message);
			}
		}

		/// <summary>
		/// Applies a typed line rate. With synchronize checked, every enabled line gets the rate
		/// and a new price and amount; otherwise only the edited line changes. Example: unit price
		/// 40.00 at 75 gives 30.00, and quantity 2 gives 60.00.
		/// </summary>
		private void txtDiscountRate_TextChanged(object sender, TextChangedEventArgs e)
		{
			int i;
			decimal decTotalPrice = decimal.Zero;
			decimal decAmout;
			decimal decDiscount;
			string strSN;
			try {
				if(this.mblnGotFocusDicountRate == false) {
					return;
				}
				TextBox objSender = sender as TextBox;
				string strValue = objSender.Text.Trim().ToString();
				if(strValue.Length <= 0) {
					return;
				}
				decDiscount = System.Math.Round(decimal.Parse(strValue), 2);

				strSN = objSender.Tag.ToString();
				for(i=0; i < this.mcolGoodsChose.Count; i++) {

					if(this.chkSynDiscountRate.IsChecked == true) {//if synchronize
						if(this.mcolGoodsChose[i].IsEnabled == false) {
							continue;
						}
						decimal decQTY = decimal.Parse(this.mcolGoodsChose[i].QTY);
						decTotalPrice = System.Math.Round(decimal.Parse(this.mcolGoodsChose[i].UnitPrice) * (decDiscount / 100), Var.gSysParas.PriceDecimalPlaces);
						decAmout = System.Math.Round(decQTY * decTotalPrice, Var.gSysParas.AmountDecimalPlaces);
						//set other value
						if ( !this.mcolGoodsChose[i].SN.Equals(strSN) ) {
							this.mcolGoodsChose[i].DiscountRate = decDiscount.ToString();
						} 
						this.mcolGoodsChose[i].PriceAfterDiscount = decTotalPrice.ToString();
						this.mcolGoodsChose[i].Amount = decAmout.ToString();
					}
					else {//if not synchronize
						if(this.mcolGoodsChose[i].SN.Equals(strSN)) {
							decimal decQTY = decimal.Parse(this.mcolGoodsChose[i].QTY);
							decTotalPrice = System.Math.Round(decimal.Parse(this.mcolGoodsChose[i].UnitPrice) * (decDiscount / 100), Var.gSysParas.PriceDecimalPlaces);
							decAmout = System.Math.Round(decQTY * decTotalPrice, Var.gSysParas.AmountDecimalPlaces);
							this.mcolGoodsChose[i].PriceAfterDiscount = decTotalPrice.ToString();
							this.mcolGoodsChose[i].Amount = decAmout.ToString();
							break;
						}
					}
				}
				this.UpdateTotalQtyAmount();
			}
			catch(Exception ex) {
				MessageBox.Show(ex.Message);
			}
		}

		//如果可以，不必退出
		private bool CanContinueIfExceedInventory(bool blnShowMsg = true)
		{
			// Checks each line's quantity against the stock in its warehouse unless negative stock
			// is allowed. A line without a warehouse stops the check with a message.
			bool blnCanContinue = true;
			string strWarehouseID;
			
			try {
				if (Var.gSysParas.AllowNegativeInventory) {
					blnCanContinue = true;
				} else {
					for(int i = 0; i<this.mcolGoodsChose.Count; i++) {
						strWarehouseID = this.mcolGoodsChose[i].WarehouseID;
						if(strWarehouseID == null) {
							MessageBox.Show(PblFunction.ReadTextFromLanguage("30052") + "\n" + PblFunction.ReadTextFromLanguage("30213") + this.mcolGoodsChose[i].GoodsCode);
							return false;
						}
						string strGoodsID = this.mcolGoodsChose[i].GoodsID;
						decimal decQTY = decimal.Parse(this.mcolGoodsChose[i].QTY);
						// In modify mode a saved line's own stock_io row is left out of the stock.
						decimal decInventory = decimal.Parse(GoodsClass.GetInventory(strGoodsID, this.mcolGoodsChose[i].UnsingSmallUnit, false, false, strWarehouseID, false
							, null, (this.mintOPType == Mode.OPType.MODIFY && this.mcolGoodsChose[i].IsNewAdded == false) ? this.mcolGoodsChose[i].DetailID : null));

						// Only positive quantities are compared, so return lines with negative
						// quantities pass. Example: quantity 5 against a stock of 3 stops the
						// save.
						if(decQTY > decimal.Zero && decQTY > decInventory) {//decreases inventory shouldn't greate the inventory
							if (blnShowMsg) {
								MessageBox.Show(PblFunction.ReadTextFromLanguage("30245") + "\n" + PblFunction.ReadTextFromLanguage("30213") +  this.mcolGoodsChose[i].GoodsCode + "\n" + PblFunction.ReadTextFromLanguage("30246"));
							}
							blnCanContinue = false;
							break;
						}
					}
				}
			}
			catch(Exception ex) {
				MessageBox.Show(ex.Message);
			}
			return blnCanContinue;
		}
		
		//if save the result into database successfully, return true; or else return false;
		private bool Save(object sender, RoutedEventArgs e, bool blnShowMsgOfSuccess = true, bool blnSetCursorToBeNull = true)
		{
			int i;
			string strAmout = null;

			string strSalesID;
			string strVoucherDate, strDesc, strThisCollection, strSettlementID, strVoucherNo = "";
			string strCustomerID=null, strAddrID = null;
			string strDeduceDeposit = "0";
			string strID;
			
			MySqlTransaction objMyTran = null;
			bool blnTransactionCreated = false;
			bool blnSuccessful = false;
			bool blnWillCommitAndClear = false; //will commit and clear
			
			try {
                // Validation runs in order: voucher quota, customer, salesman, at least one line,
                // collection, account, stock and warehouses. Each failure shows a message and
                // returns false before any transaction starts.
                if (SysFunction.IsOverRestrictedQtyOfVoucher("sb", true)) {
                    return false;
                }

				//check custommer valid
				if(this.cboCustomer.SelectedValue == null || this.cboCustomer.SelectedValue.ToString().Length <= 0)
				{
					MessageBox.Show(PblFunction.ReadTextFromLanguage("30034"));
					return false;
				}
				strCustomerID = this.cboCustomer.SelectedValue.ToString();
			
				// The address id stays -1 when the address list is hidden or nothing is selected.
				strAddrID = (-1).ToString();//for wal-in customer
				if(this.cboCustomerAddr.Visibility == Visibility.Visible && this.cboCustomerAddr.SelectedValue != null 
				   && this.cboCustomerAddr.SelectedValue.ToString().Trim().Length > 0) {
					strAddrID = this.cboCustomerAddr.SelectedValue.ToString().Trim();
				} 
				
				//check sales valid
				if(this.cboSales.SelectedValue == null || this.cboSales.SelectedValue.ToString().Length <= 0)
				{
					MessageBox.Show(PblFunction.ReadTextFromLanguage("30223"));
					return false;
				}
				strSalesID = this.cboSales.SelectedValue.ToString();
				
				if(this.mcolGoodsChose.Count <= 0)
				{
					MessageBox.Show(PblFunction.ReadTextFromLanguage("30218"));
					return false;
				}
				
				strThisCollection = this.txtThisCollection.Text.Trim();
				// An empty collection is written back as "0" so the stored value and the form
				// agree.
				if(strThisCollection.Length <= 0) {
					txtThisCollection.Text = "0";
					strThisCollection = this.txtThisCollection.Text;
				}
				
				// The account id stays -1 when no collection is entered, since the account box is
				// then hidden.
				strSettlementID = (-1).ToString();
				if(this.cboSettlementAccount.Visibility == Visibility.Visible) {
					if(cboSettlementAccount.SelectedValue == null || cboSettlementAccount.SelectedValue.ToString().Length <= 0) {
						MessageBox.Show(PblFunction.ReadTextFromLanguage("30024"));
						return false;
					}
					strSettlementID = this.cboSettlementAccount.SelectedValue.ToString();
				}

				if(this.CanContinueIfExceedInventory() == false) {
					return false;
				}
				for(i = 0; i<this.mcolGoodsChose.Count; i++) {
					if(this.mcolGoodsChose[i].WarehouseID == null) {
						MessageBox.Show(PblFunction.ReadTextFromLanguage("30052") + "\n" + PblFunction.ReadTextFromLanguage("30213") + this.mcolGoodsChose[i].GoodsCode);
						return false;
					}
				}
				
				//base info                          
				strVoucherDate = PblFunction.FormatDate(this.dateVoucher.SelectedDate.Value);    
				strDesc = txtDesc.Text.Trim();

				System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
				this.btnSave.IsEnabled = false;
				MysqlClass.CloseCnn();
				// From here on, every early return leaves blnWillCommitAndClear false, so the
				// finally block rolls the transaction back.
				objMyTran = MysqlClass.Connection.BeginTransaction(); //开始事务
				blnTransactionCreated = true;

				
				if (mintOPType == Mode.OPType.ADD||mintOPType == Mode.OPType.FROM_ORDER) {
					// Only new and from-order bills get a new voucher number; a modified bill
					// keeps its own.
					strVoucherNo = SysFunction.GetNewVoucherNo(3, true, this.mblnIsReturn);
				}
				
				//update base info
				int intRow = SaveBill(objMyTran, strCustomerID, strAddrID, strSalesID, strVoucherDate, strDesc, strThisCollection, strSettlementID
				                      , strVoucherNo, strDeduceDeposit);
				if ( intRow < 0) {
					return false;
				}
				
				//update d + t
				strAmout = this.txtTotalAmountAfterDiscount.Text.Trim();

				if (mintOPType == Mode.OPType.ADD || mintOPType == Mode.OPType.FROM_ORDER) {
					// The new header is found by voucher number, customer and owner; ordering by
					// sbid descending picks the newest row if several match.
					strID = this.GetFieldValue("select sbid from sb where voucher_no=@voucher_no"
                                + " and customer_id=@customer_id and owner_id=@owner_id order by sbid desc"
                                , new MySqlParameter("@voucher_no", strVoucherNo)
                                , new MySqlParameter("@customer_id", strCustomerID)
                                , new MySqlParameter("@owner_id", Var.gstrOwnerID));
				} else {
					strID = this.mstrCurBillID;
				}
				intRow = SaveMoneyInAndOutData(objMyTran, strCustomerID, strID, strVoucherDate, strAmout
				                               , strThisCollection, strSettlementID);
				if ( intRow < 0) {
					return false;
				}
				
				//save detail data
				intRow = SaveBillDetail(objMyTran, strCustomerID, strVoucherNo);
				if ( intRow < 0) {
					return false;
				}

				if (this.mstrOrderID != null && this.mstrOrderID.Length > 0) {
					// Bills linked to an order recompute that order's shipped quantities inside
					// the same transaction.
					if (DeleteClass.UpdateSalesShippedQty(objMyTran, this.mstrOrderID) == false) {
						return false;
					}
				}

				//if selling, update exclusive price
				if (this.mblnIsReturn == false) {
					intRow = this.UpdateExclusivePrice(objMyTran, strCustomerID);
					if ( intRow < 0) {
						return false;
					}
				}

				// Reaching this point means every step succeeded, so the finally block commits.
				blnWillCommitAndClear = true;
				
			}
			catch(Exception ex) {
				MessageBox.Show(ex.Message);
			}
			finally {
				// Callers that show their own wait cursor can keep it by passing false.
				if (blnSetCursorToBeNull) {
					System.Windows.Input.Mouse.OverrideCursor = null;
				}
				this.btnSave.IsEnabled = true;
				
				if(blnTransactionCreated == true) {
					if (blnWillCommitAndClear == true)//will commit
					{
						// After the commit, flags tell the bill query and goods views to refresh.
						objMyTran.Commit();
						Var.NeedRefreshSaleBillQuery = true;
						Var.NeedRefreshGoods_Goods = true;
						MysqlClass.CloseCnn();
						blnSuccessful = true;
						//clear
						if(this.mintOPType == Mode.OPType.ADD||mintOPType == Mode.OPType.FROM_ORDER) {
					        this.ClearData();
				        }  else if (this.mintOPType == Mode.OPType.MODIFY) {
					        this.mcolGoodsRemove.Clear();
					        this.LoadBillDetail(this.mstrCurBillID);
							// The fingerprint last computed by NeedSave becomes the saved state.
							this.mstrOldFlagForNeedSave = this.mstrNewFlagForNeedSave;
						}
						if(blnShowMsgOfSuccess) {
							MessageBox.Show(PblFunction.ReadTextFromLanguage("30014"));//save ok
							this.CustomerDebt(strCustomerID);
						}
						
						//from order
						if (this.mstrOrderID != null && this.mstrOrderID.Length > 0) {
							Var.NeedRefreshSaleOrderQuery = true;
						}
						// In from-order mode the main window closes tab 10 and, if tab 4 is open,
						// opens it again.
						if (mintOPType == Mode.OPType.FROM_ORDER) {
							MainWindow mdiParent = (MainWindow)System.Windows.Window.GetWindow(this);
							mdiParent.CloseSpecifyTab(10);
							if (mdiParent.TabIsOpened(4) != null) {//view is opened
								mdiParent.OpenTab(sender, e, 4, -1);
							}
						}
					}
					else {
						objMyTran.Rollback();
					}
				}
				MysqlClass.CloseCnn();
			}
			return blnSuccessful;
		}
	}
}
