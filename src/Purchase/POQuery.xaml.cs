/*
 * Shows purchase orders in a paged grid, filtered by keywords, goods category, buyer, status and
 * voucher and ship date ranges, and offers view, edit, receive and delete actions on each row.
 * RefreshGrid runs LoadDataFromDB, which fills one DataSet with every matching order in a single
 * query. ShowDataOfCurPage then copies one page of that set into a new table, works out each row's
 * right flags and binds it to the grid, so changing page never queries the database again. The row
 * actions read the order id from the clicked image's Tag and either open a tab through
 * MainWindow.OpenTab or delete through DeleteClass. The paging fields and the DataSet are static,
 * and Var.NeedRefreshPOQuery tells the control to reload when it is next loaded.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Linq;
using System.Data;
using MySql.Data.MySqlClient;
using System.Collections.ObjectModel;
using System.Windows.Input;
using System.Windows.Threading;
using seltalor.MyClass;

namespace seltalor.Purchase
{
    /// <summary>
    /// POQuery.xaml 的互動邏輯
    /// </summary>
    public partial class POQuery : UserControl
    {
        /// <summary>
        /// The paging state is static, so every POQuery instance shares it. mintCurPageNo is
        /// 1-based and is clamped by ShowDataOfCurPage, which also recomputes mintTotalPageNo from
        /// the row count on each call.
        /// </summary>
        private static int mintCurPageNo = 1;
        private static int mintTotalPageNo = 0;
        /// <summary>
        /// ShowDataOfCurPage overwrites this with the rows-per-page choice on every call.
        /// grd_LoadingRow uses it to number rows across pages.
        /// </summary>
        private static int mintRowsOfEachPage = 10;

        /// <summary>
        /// Holds every row of the last query, as table "query" at index 0. Paging, the
        /// rows-per-page change and the totals all read it without going back to the database.
        /// </summary>
        private static DataSet mDataSetOrders = null;

        /// <summary>
        /// Holds the poid of the selected grid row, set by grd_SelectionChanged, or null when no
        /// row is selected. A double-click with null does nothing.
        /// </summary>
        private string mstrPOID;

        /// <summary>
        /// Stays true while the constructor runs, so that when InitCtrls fills the combos and sets
        /// the default dates, the filter-change handlers return early instead of starting extra
        /// searches. The finally block clears it even if construction fails.
        /// </summary>
        private Boolean mblnFirstTimeLoad = true;

        /// <summary>
        /// The order of steps matters. InitCtrls sets the default filters before RefreshGrid runs,
        /// because the query reads those controls. RefreshGrid(false) leaves the connection open
        /// during the load, and this constructor's finally block closes it once at the end.
        /// </summary>
        public POQuery()
        {
            try
            {
                InitializeComponent();

                MysqlClass.CloseCnn();

                mblnFirstTimeLoad = true;

                // Cleared before the first load so that uc_Loaded does not load the same data
                // again.
                Var.NeedRefreshPOQuery = false;

                InitCtrls();

                RefreshGrid(false);

                Permission();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                mblnFirstTimeLoad = false;

                MysqlClass.CloseCnn();
            }
        }
        /// <summary>
        /// The add button appears only with the PoAdd right or admin. The ViewCost right or admin
        /// shows the total amount and grid columns 9 and 10. These columns are picked by position,
        /// so reordering the grid's columns changes which ones this hides.
        /// </summary>
        private void Permission()
        {
            if (Var.gUser.PoAdd == 1
                || Var.gUser.IsAdmin == 1)
            {
                btnAddNewOrder.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                btnAddNewOrder.Visibility = System.Windows.Visibility.Collapsed;
            }
            if (Var.gUser.ViewCost == 1
                || Var.gUser.IsAdmin == 1)
            {
                txtTotalAmount.Visibility = System.Windows.Visibility.Visible;
                txtTotalAmountTitle.Visibility = System.Windows.Visibility.Visible;

                grd.Columns[9].Visibility = System.Windows.Visibility.Visible;
                grd.Columns[10].Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                txtTotalAmount.Visibility = System.Windows.Visibility.Collapsed;
                txtTotalAmountTitle.Visibility = System.Windows.Visibility.Collapsed;

                grd.Columns[9].Visibility = System.Windows.Visibility.Collapsed;
                grd.Columns[10].Visibility = System.Windows.Visibility.Collapsed;
            }
        }
        private void InitCtrls()
        {
            try
            {
                GoodsClass.cboLoadGoodsCategory(cboGoodsCategory, 1, true);
                UserClass.cboLoadEmployers(cboBuyer, true);

                // AddMonths moves by the configured month offset, and AddDays(1 - Day) then steps
                // back to the first day of that month. For example, with a setting of -2 and today
                // the 15th of May, AddMonths gives 15 March and AddDays(-14) gives 1 March.
                dateVoucherFrom.SelectedDate = System.DateTime.Now.AddMonths(Var.gSysParas.DefaultShowRecentMonthsForQuery).AddDays(1 - System.DateTime.Now.Day);
                dateVoucherTo.SelectedDate = System.DateTime.Now;

                // The selected value is later parsed as an int by LoadDataFromDB. The value 2 is
                // treated there as a combined choice.
                cboOrderStatus.ItemsSource = Var.glstPOStatus;

                // The selected item is read by ShowDataOfCurPage as a DataRowView through its
                // "rows_of_show" column. If nothing is selected, 12 rows per page are used.
                SysFunction.cboLoadPaging(cboRowsOfEachPage, 0);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Reloads the rows from the database with the current filters, then shows the current page
        /// number. ShowDataOfCurPage clamps that number to the new page count, so a delete that
        /// empties the last page moves the view to the new last page. LoadDataFromDB reports its
        /// own errors, so the refresh flag is cleared even after a failed load.
        /// </summary>
        public void RefreshGrid(Boolean blnNeedCloseCnn=true)
        {
            try
            {
                LoadDataFromDB(blnNeedCloseCnn);
                ShowDataOfCurPage(mintCurPageNo);

                Var.NeedRefreshPOQuery = false;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Builds one SELECT from a fixed base plus a filter for each filled-in control. It runs
        /// the SELECT into a fresh DataSet, then updates the total amount. When blnNeedCloseCnn is
        /// true, it closes the connection before and after the query.
        /// </summary>
        private void LoadDataFromDB(Boolean blnNeedCloseCnn)
        {
            string strSql;
            string strWhere="";
            List<MySqlParameter> lstParas = new List<MySqlParameter>();

            try
            {
                if (blnNeedCloseCnn)
                {
                    MysqlClass.CloseCnn();
                }

                if (mDataSetOrders != null)
                {
                    mDataSetOrders = null;
                }
                // A new DataSet is made on every load. If the fill below throws, this set has no
                // table, so ShowDataOfCurPage fails on Tables[0] and reports the error through its
                // own catch.
                mDataSetOrders = new DataSet();

                // The joins to po_detail, goods and brand give one row per order line, and
                // DISTINCT folds them back to one row per order. The *_new columns are MySQL
                // FORMAT strings with the configured number of decimals: with 2 places, 1234.5
                // becomes '1,234.50'. not_rec_qty_new falls to 0 when more was received than
                // ordered. Status 3 maps to Green, status 1 to Blue and any other status to Red.
                // is_related_so_note and the has_right_* columns are placeholders that
                // ShowDataOfCurPage fills in for each page.
                strSql = "select distinct po.*, '' as is_related_so_note, DATE_FORMAT(voucher_date,'%Y-%m-%d') as voucher_date_new, DATE_FORMAT(ship_date,'%Y-%m-%d') as ship_date_new, FORMAT(total_qty," + Var.gSysParas.QtyDecimalPlaces.ToString() + ") as total_qty_new, "
                                + " FORMAT(total_rec_qty," + Var.gSysParas.QtyDecimalPlaces.ToString() + ") as total_rec_qty_new, "
                                + " if ((total_qty-total_rec_qty)>=0,FORMAT(total_qty-total_rec_qty," + Var.gSysParas.QtyDecimalPlaces.ToString() + "),0)  as not_rec_qty_new, "
                                + " FORMAT(total_amount_after_discount," + Var.gSysParas.AmountDecimalPlaces.ToString() + ") as total_amount_after_discount_new, "
                                + " FORMAT(deposit," + Var.gSysParas.AmountDecimalPlaces.ToString() + ") as deposit_new, "
                                + " customer_supplier.cs_name as supplier_name, buyer_table.fullname as buyer_name,prepare_person.fullname as prepared_by_name,modify_person.fullname as modified_by_name, "
                                + " (CASE po.status_id " 
                                + " when " + 3.ToString() + " then 'Green' " 
                                + " when " + 1.ToString() + " then 'Blue' " 
                                + " else 'Red' end) as StatusColor, "
                                + " (CASE po.status_id " 
                                + " when " + 3.ToString() + " then 0 " 
                                + " else 1 end) as is_visible_of_ship_btn, "
                                + " (CASE po.status_id " 
                                + " when " + 3.ToString() + " then " + PblFunction.SngQuote(PblFunction.ReadTextFromLanguage("10576")) 
                                + " when " + 1.ToString() + " then " + PblFunction.SngQuote(PblFunction.ReadTextFromLanguage("10574")) 
                                + " else " + PblFunction.SngQuote(PblFunction.ReadTextFromLanguage("10573")) + " end) as status_name, "
                                + " 0 as has_right_rec_goods,0 as has_right_edit,0 as has_right_delete "
                                + " from po "
                                + " left join po_status on po_status.status_id=po.status_id"
                                + " left join customer_supplier on customer_supplier.row_id=po.supplier_id "
                                + " left join po_detail on po_detail.poid =po.poid "
                                + " left join goods on goods.goods_id=po_detail.goods_id "
                                + " left join brand on brand.brand_id=goods.brand_id "
                                + " left join user as buyer_table on buyer_table.user_id=po.buyer_id "
                                + " left join user as prepare_person on prepare_person.user_id=po.created_by "
                                + " left join user as modify_person on modify_person.user_id=po.modified_by "
                                + " where po.owner_id=" + Var.gstrOwnerID;


                // The keywords are trimmed, and an empty box adds no filter. The value is wrapped
                // in % for a substring LIKE match. Because goods are joined for each order line,
                // an order matches when any one of its lines matches.
                string strKeywords = txtKeywords.Text.Trim();
                if (strKeywords.Length > 0)
                {
                    // This uses "=" rather than "+=", so the keyword clause must stay the first
                    // filter added to strWhere.
                    strWhere = " and (goods.goods_name like @keywords"
                               + " or brand.brand_name like @keywords"
                               + " or goods.goods_code like @keywords"
                               + " or goods.barcode like @keywords"
                               + " or goods.model like @keywords"
                               + " or goods.spec like @keywords"
                               + " or goods.remark like @keywords"
                               + " or po.voucher_no like @keywords"
                               + " or po.description like @keywords"
                               + " or customer_supplier.cs_name like @keywords)";
                    lstParas.Add(new MySqlParameter("@keywords", "%" + strKeywords + "%"));
                }

                // GetAllCategoryID returns text that is appended straight after "in", so it has to
                // be a parenthesised list. An empty result adds no category filter.
                if (cboGoodsCategory.SelectedValue != null && cboGoodsCategory.SelectedValue.ToString().Length > 0)
                {
                    string strCategoryID = GoodsClass.GetAllCategoryID(cboGoodsCategory.SelectedValue.ToString(), 1);
                    if (strCategoryID.Length > 0)
                    {
                        strWhere += " and goods.category_id in " + strCategoryID;
                    }
                }

                if (cboBuyer.SelectedValue != null && cboBuyer.SelectedValue.ToString().Length > 0)
                {
                    string strID = cboBuyer.SelectedValue.ToString();
                    strWhere += " and po.buyer_id=@buyer_id";
                    lstParas.Add(new MySqlParameter("@buyer_id", strID));
                }


                // The status value 2 adds "(po.status_id=0 or po.status_id=1)", and any other
                // value must match exactly. A value that is not a number makes int.Parse throw,
                // and the catch below shows the message without filling any rows.
                if (cboOrderStatus.SelectedValue != null)
                {
                    string strStatus = cboOrderStatus.SelectedValue.ToString();
                    if (int.Parse(strStatus) == 2)
                    {
                        strWhere += " and (po.status_id=" + 0.ToString() + " or po.status_id=" + 1.ToString() + ")";
                    }
                    else
                    {
                        strWhere += " and po.status_id=@status_id";
                        lstParas.Add(new MySqlParameter("@status_id", strStatus));
                    }
                }

                // Each date bound is inclusive and applies on its own. A cleared picker, which
                // returns null, simply drops that bound.
                if (dateVoucherFrom.SelectedDate != null)
                {
                    strWhere += " and po.voucher_date>=@voucher_date_from";
                    lstParas.Add(new MySqlParameter("@voucher_date_from", PblFunction.FormatDate(dateVoucherFrom.SelectedDate.Value)));
                }
                if (dateVoucherTo.SelectedDate != null)
                {
                    strWhere += " and po.voucher_date<=@voucher_date_to";
                    lstParas.Add(new MySqlParameter("@voucher_date_to", PblFunction.FormatDate(dateVoucherTo.SelectedDate.Value)));
                }

                if (dateShipFrom.SelectedDate != null)
                {
                    strWhere += " and po.ship_date>=@ship_date_from";
                    lstParas.Add(new MySqlParameter("@ship_date_from", PblFunction.FormatDate(dateShipFrom.SelectedDate.Value)));
                }
                if (dateShipTo.SelectedDate != null)
                {
                    strWhere += " and po.ship_date<=@ship_date_to";
                    lstParas.Add(new MySqlParameter("@ship_date_to", PblFunction.FormatDate(dateShipTo.SelectedDate.Value)));
                }

                if (strWhere.Length > 0)
                {
                    strSql += strWhere;
                }

                // Newest voucher dates come first, and ties are broken by poid from highest to
                // lowest, so page 1 always holds the most recent orders.
                strSql = strSql + " order by po.voucher_date desc,po.poid desc ";

                MySqlCommand cmdQuery = new MySqlCommand(strSql, MysqlClass.Connection);
                cmdQuery.Parameters.AddRange(lstParas.ToArray());
                MySqlDataAdapter adapCategory = new MySqlDataAdapter(cmdQuery);
                // The filled table is Tables[0], which ShowDataOfCurPage and the rows-per-page
                // handler rely on.
                adapCategory.Fill(mDataSetOrders, "query");

                // The total is taken over the whole result set, not only the page being shown.
                ShowTotalAmount();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // The connection is closed only when the caller asked for it. The constructor's
                // path leaves it open for the constructor's own finally block.
                if (blnNeedCloseCnn)
                {
                    MysqlClass.CloseCnn();
                }
            }
        }
        /// <summary>
        /// Does nothing without the ViewCost right or admin, so txtTotalAmount keeps its old text.
        /// Permission hides that text in the same case.
        /// </summary>
        private void ShowTotalAmount()
        {
            if (Var.gUser.ViewCost == 1
                || Var.gUser.IsAdmin == 1)
            {
                SysFunction.SummaryAmount(mDataSetOrders, "total_amount_after_discount_new", txtTotalAmount, true); 
            }
        }
        /// <summary>
        /// Resets the keyword, buyer, status and all four date bounds. It leaves the goods category
        /// and rows-per-page choices as they are, and it does not reload the grid itself.
        /// </summary>
        private void ClearCtrls()
        {
            try
            {
                txtKeywords.Text = "";
                cboBuyer.SelectedItem = null;
                cboOrderStatus.SelectedItem = null;
                dateVoucherFrom.SelectedDate = null;
                dateVoucherTo.SelectedDate = null;
                dateShipFrom.SelectedDate = null;
                dateShipTo.SelectedDate = null;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void grd_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            // Numbers rows across pages rather than within the page. For example, on page 3 with
            // 10 rows per page, the first row gets 0 + 1 + 2 × 10 = 21.
            e.Row.Header = e.Row.GetIndex() + 1 +(mintCurPageNo-1)*mintRowsOfEachPage;
        }
        private void imgView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The image's Tag carries the row's poid. The MainWindow cast throws if the
                // control is hosted in any other window type, and that error is shown by the
                // catch.
                string strPOID = (sender as Image).Tag.ToString();
                MainWindow OpenNewTab = (MainWindow)Window.GetWindow(this);
                OpenNewTab.OpenTab(sender, e, Mode.HandlerMsgID.MSG_OPEN_TAB_PO, Mode.OPType.VIEW, strPOID);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        private void imgEdit_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Opens the same PO tab as the view action, but in MODIFY mode, for the poid in
                // the image's Tag.
                string strPOID = (sender as Image).Tag.ToString();
                MainWindow OpenNewTab = (MainWindow)Window.GetWindow(this);
                OpenNewTab.OpenTab(sender, e, Mode.HandlerMsgID.MSG_OPEN_TAB_PO, Mode.OPType.MODIFY, strPOID);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Reads the lines of one order in entry order with absolute quantities, rounded to
        /// QtyDecimalPlaces. Errors are shown here and not rethrown, and the caller then gets null.
        /// </summary>
        private ObservableCollection<GoodsChoseClass> LoadPODetailForSO(string strPOID, Boolean blnNeedCloseCnn = true)
        {
            string strQty;

            MySqlDataReader drdLocal = null;

            // On error this becomes null, so the caller can tell a failure apart from an order
            // with no lines, which returns an empty collection.
            ObservableCollection<GoodsChoseClass> oclDetail = new ObservableCollection<GoodsChoseClass>();

            try
            {
                if (blnNeedCloseCnn)
                {
                    MysqlClass.CloseCnn();
                }

                // The inner join keeps only goods that have a line in this order, and
                // goods.owner_id limits the result to the current owner. Ordering by
                // po_detail.row_id gives the lines in the order they were entered.
                MySqlCommand cmdDetail = new MySqlCommand("select po_detail.*, goods.goods_code,goods.model,goods.spec,goods.goods_name, goods.udf1 as goods_udf1,goods.udf2 as goods_udf2,goods.udf3 as goods_udf3,goods.udf4 as goods_udf4,goods.udf5 as goods_udf5, "
                                                  + " unit_s.unit_id as small_unit_id, unit_s.unit_name as small_unit_name, unit_b.unit_id as big_unit_id,unit_b.unit_name as big_unit_name, "
                                                  + " brand.brand_name,goods.enabled_double_units,goods.unit_conversion_rate,  po_detail.warehouse_id,  abs(qty) as abs_qty "
                                                  + " from goods "
                                                  + " left join unit as unit_s on unit_s.unit_id=goods.small_unit_id "
                                                  + " left join unit as unit_b on unit_b.unit_id=goods.big_unit_id "
                                                  + " left join brand on brand.brand_id=goods.brand_id "
                                                  + " inner join po_detail on po_detail.goods_id=goods.goods_id "
                                                  + " where po_detail.poid=@poid"
                                                  + " and goods.owner_id = @owner_id"
                                                  + " order by po_detail.row_id", MysqlClass.Connection);
                cmdDetail.Parameters.AddWithValue("@poid", strPOID);
                cmdDetail.Parameters.AddWithValue("@owner_id", Var.gstrOwnerID);
                drdLocal = cmdDetail.ExecuteReader();
                while (drdLocal.Read())
                {
                    GoodsChoseClass oGoodsChose = new GoodsChoseClass();

                    oGoodsChose.RowIDOfSODetail = drdLocal["row_id_of_so_detail"].ToString();
                    oGoodsChose.DetailID = drdLocal["row_id"].ToString();

                    oGoodsChose.GoodsID = drdLocal["goods_id"].ToString();

                    oGoodsChose.SmallUnitID = drdLocal["small_unit_id"].ToString();
                    oGoodsChose.SmallUnitName = drdLocal["small_unit_name"].ToString();
                    // Goods with a single unit get no big unit and a conversion rate of 1. Goods
                    // with two units get a rate rounded to ConversationRateDecimalPlaces.
                    if (int.Parse(drdLocal["enabled_double_units"].ToString()) == 0)
                    {
                        oGoodsChose.EnabledDoubleUnits = false;
                        oGoodsChose.BigUnitID = null;
                        oGoodsChose.BigUnitName = null;
                        oGoodsChose.UnitConversionRate = 1;
                    }
                    else
                    {
                        oGoodsChose.EnabledDoubleUnits = true;
                        oGoodsChose.BigUnitID = drdLocal["big_unit_id"].ToString();
                        oGoodsChose.BigUnitName = drdLocal["big_unit_name"].ToString();
                        oGoodsChose.UnitConversionRate = Math.Round(decimal.Parse(drdLocal["unit_conversion_rate"].ToString()), Var.gSysParas.ConversationRateDecimalPlaces);
                    }
                    oGoodsChose.UnitID = drdLocal["unit_id"].ToString();
                    // When the line's unit matches the small unit, the small unit is used. In
                    // every other case the big unit name is used, which is null for single-unit
                    // goods.
                    if (oGoodsChose.UnitID.Equals(oGoodsChose.SmallUnitID))
                    {
                        oGoodsChose.UnitName = oGoodsChose.SmallUnitName;
                        oGoodsChose.UnsingSmallUnit = true;
                    }
                    else
                    {
                        oGoodsChose.UnitName = oGoodsChose.BigUnitName;
                        oGoodsChose.UnsingSmallUnit = false;
                    }

                    // For example, a stored qty of -12.3456 gives abs_qty 12.3456, which rounds to
                    // 12.35 with two decimal places. ToString then uses the current culture's
                    // decimal separator.
                    strQty = Math.Round(decimal.Parse(drdLocal["abs_qty"].ToString()), Var.gSysParas.QtyDecimalPlaces).ToString();

                    oGoodsChose.QTY = strQty;

                    oclDetail.Add(oGoodsChose);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                oclDetail = null;
            }
            finally
            {
                // The reader is closed before the connection, because a MySQL connection allows
                // only one open reader at a time.
                if (drdLocal != null)
                {
                    if (!drdLocal.IsClosed)
                    {
                        drdLocal.Close();
                    }
                    drdLocal = null;
                }

                if (blnNeedCloseCnn)
                {
                    MysqlClass.CloseCnn();
                }
            }

            return oclDetail;
        }

        /// <summary>
        /// Deletes one order only when its status is 0. It first reads the voucher number for the
        /// confirmation text, and reads is_from_so to decide whether the order lines must be passed
        /// to DeleteClass.DeletePO. After a successful delete it refreshes the grid.
        /// </summary>
        private void imgDelete_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            string strPOID, strVoucherNo = null;
            int intIsFromSO = 0;

            MySqlDataReader drdPO = null;

            try
            {
                MysqlClass.CloseCnn();

                strPOID = (sender as Image).Tag.ToString();

                // GetOrderStatus returns null on error, so int.Parse throws here and the catch
                // below reports it. No deletion happens in that case.
                if (int.Parse(GetOrderStatus(strPOID)) != 0)
                {
                    MessageBox.Show(PblFunction.ReadTextFromLanguage("30230"));
                    //You can only delete order whose status is received goods none. So delete it fail
                    return;
                }


                MySqlCommand cmdPO = new MySqlCommand("select voucher_no,is_from_so from po where poid=@poid", MysqlClass.Connection);
                cmdPO.Parameters.AddWithValue("@poid", strPOID);
                drdPO = cmdPO.ExecuteReader();
                // If no row is found, strVoucherNo stays null and intIsFromSO stays 0, so the
                // order is treated as not coming from a sales order.
                if (drdPO.Read())
                {
                    strVoucherNo = drdPO["voucher_no"].ToString();
                    intIsFromSO = int.Parse(drdPO["is_from_so"].ToString());
                }
                // The reader is closed here, before the confirmation dialog and before
                // LoadPODetailForSO runs a query on the same connection. The finally block repeats
                // this close for the case where an exception is thrown first.
                if (drdPO != null)
                {
                    if (!drdPO.IsClosed)
                    {
                        drdPO.Close();
                    }
                    drdPO = null;
                }


                if (MessageBox.Show(PblFunction.ReadTextFromLanguage("30020") + "\n" + PblFunction.ReadTextFromLanguage("10405") + strVoucherNo,
                                    PblFunction.ReadTextFromLanguage("30021"),
                                    MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    ObservableCollection<GoodsChoseClass> oclDetail = null;

                    // Order lines are loaded only for orders marked as coming from a sales order.
                    // A null result means loading failed and was already reported, so the deletion
                    // stops.
                    if (intIsFromSO != 0)
                    {   //its detail info will be restored into sales order.
                        oclDetail = LoadPODetailForSO(strPOID);
                        if (oclDetail == null)
                        {
                            return;
                        }
                    }

                    // When DeletePO returns false, the grid is not refreshed and no success
                    // message is shown here.
                    if (DeleteClass.DeletePO(strPOID, intIsFromSO, oclDetail))
                    {
                        RefreshGrid();

                        ShowTotalAmount();

                        if (intIsFromSO != 0)
                        {
                            // Flags another view to reload on its next use, because this order was
                            // linked to a sales order.
                            Var.NeedRefreshPurchaseAdvise = true;       //because the order is from sales order
                        }

                        MessageBox.Show(PblFunction.ReadTextFromLanguage("30018"));
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (drdPO != null)
                {
                    if (!drdPO.IsClosed)
                    {
                        drdPO.Close();
                    }
                    drdPO = null;
                }
                MysqlClass.CloseCnn();
            }
        }

        #region "Pager Code"

        private void btnFirstPage_Click(object sender, RoutedEventArgs e)
        {
            mintCurPageNo = 1;
            ShowDataOfCurPage(mintCurPageNo);
        }
        private void btnLastPage_Click(object sender, RoutedEventArgs e)
        {
            // With no rows, mintTotalPageNo is 0. ShowDataOfCurPage then clamps the page number
            // and shows an empty grid.
            mintCurPageNo = mintTotalPageNo;
            ShowDataOfCurPage(mintCurPageNo);
        }
        private void btnPrevPage_Click(object sender, RoutedEventArgs e)
        {
            // Moves back only from a page above 1. A page number below 1, which is left after an
            // empty result, is reset to 1 without redrawing the grid.
            if (mintCurPageNo > 1)
            {
                mintCurPageNo = mintCurPageNo - 1;
                ShowDataOfCurPage(mintCurPageNo);
            }
            else if (mintCurPageNo < 1)
            {
                mintCurPageNo = 1;
            }
        }
        private void btnNextPage_Click(object sender, RoutedEventArgs e)
        {
            // At or past the last page, the page number is clamped and the grid is not redrawn.
            if (mintCurPageNo >= mintTotalPageNo)
            {
                mintCurPageNo = mintTotalPageNo;
            }
            else
            {
                mintCurPageNo = mintCurPageNo + 1;
                ShowDataOfCurPage(mintCurPageNo);
            }
        }
        #endregion

        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            // Reloads from the database with the current filters. It keeps the current page
            // number, which is clamped to the new page count.
            RefreshGrid();
        }

        /// <summary>
        /// Returns the order's status_id as text, or null after showing the error. The id is placed
        /// into the SQL text directly, so it must be the numeric poid taken from a grid row.
        /// </summary>
        private string GetOrderStatus(string strOrderID)
        {
            string strStatus = null;

            try
            {
                strStatus = MysqlClass.GetOneFieldValue("select status_id from po where poid=" + strOrderID);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return strStatus;
        }

        private void imgReceiveGoods_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                string strPOID;

                strPOID = (sender as Image).Tag.ToString();

                // Status 3 blocks receiving. Any other status opens the receiving tab in
                // FROM_ORDER mode with this poid.
                if (int.Parse(GetOrderStatus(strPOID)) == 3)
                {
                    MessageBox.Show(PblFunction.ReadTextFromLanguage("30229"));
                    //The order has been received all goods. So can't receive goods now
                    return;
                }

                MainWindow OpenNewTab = (MainWindow)Window.GetWindow(this);
                OpenNewTab.OpenTab(sender, e, Mode.HandlerMsgID.MSG_OPEN_TAB_PI, Mode.OPType.FROM_ORDER, strPOID);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void txtKeywords_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Raising the button's Click event sends Enter through the same path as clicking
                // Search.
                btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
        }

        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            ClearCtrls();
        }

        private void btnAddNewOrder_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MainWindow OpenNewTab = (MainWindow)Window.GetWindow(this);
                // No poid is passed, because ADD mode starts a new order.
                OpenNewTab.OpenTab(sender, e, Mode.HandlerMsgID.MSG_OPEN_TAB_PO, Mode.OPType.ADD);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Returns true for admins. A user with PoEdit gets true when they also have
        /// EditOtherVoucher, or otherwise only when created_by equals their own user id. Without
        /// PoEdit the result is false. On any error the result stays false after the message is
        /// shown, and blnShowMsg controls only the message about someone else's voucher.
        /// </summary>
        private bool HasRightModifyVoucher(string strID, Boolean blnShowMsg = true)
        {
            Boolean blnIsAdmin = false;

            try
            {
                if (Var.gUser.IsAdmin == 1)
                {
                    blnIsAdmin = true;
                }
                else if (Var.gUser.PoEdit == 1)
                {
                    if (Var.gUser.EditOtherVoucher == 1)
                    {
                        blnIsAdmin = true;
                    }
                    else
                    {   //check the voucher was created by the current user
                        // A missing order gives GetOneFieldValue no value, so int.Parse throws.
                        // The catch below shows the error and the method returns false.
                        if (int.Parse(MysqlClass.GetOneFieldValue("select created_by from po where poid=" + strID)) != Var.gUser.UserID)
                        {
                            if (blnShowMsg)
                            {
                                MessageBox.Show(PblFunction.ReadTextFromLanguage("30032"));
                                //You have no right to modify this voucher, because this voucher belongs to others.
                            }
                            blnIsAdmin = false;
                        }
                        else
                        {
                            blnIsAdmin = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return blnIsAdmin;
        }

        /// <summary>
        /// Relies on mstrPOID, which the selection handler has already set. The PO opens for
        /// editing when HasRightModifyVoucher allows it, and otherwise opens read-only without a
        /// message.
        /// </summary>
        private void grd_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (mstrPOID == null)
                {
                    return;
                }

                MainWindow OpenNewTab = (MainWindow)Window.GetWindow(this);
                if (HasRightModifyVoucher(mstrPOID, false))
                {
                    OpenNewTab.OpenTab(sender, e, Mode.HandlerMsgID.MSG_OPEN_TAB_PO, Mode.OPType.MODIFY, mstrPOID);
                }
                else
                {
                    OpenNewTab.OpenTab(sender, e, Mode.HandlerMsgID.MSG_OPEN_TAB_PO, Mode.OPType.VIEW, mstrPOID);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void grd_MouseLeave(object sender, MouseEventArgs e)
        {
            // Hides the shared tooltip that mnuitemCopyCell_Click shows after copying a cell.
            Var.SmallTooltip.IsOpen = false;
        }

        #region "Key user input to refresh grid"

        private void cboGoodsCategory_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Each filter combo runs a search as soon as it changes, except while the constructor
            // is still setting the defaults.
            if (mblnFirstTimeLoad)
            {
                return;
            }

            btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }

        private void cboBuyer_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (mblnFirstTimeLoad)
            {
                return;
            }

            btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }

        private void cboOrderStatus_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (mblnFirstTimeLoad)
            {
                return;
            }

            btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }

        private void dateVoucherFrom_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            if (mblnFirstTimeLoad)
            {
                return;
            }

            // Searches only when both bounds are set and To is not earlier than From. For example,
            // From on the 10th and To on the 5th starts no search, and the filter waits for the
            // next search.
            if (dateVoucherFrom.SelectedDate != null 
                && dateVoucherTo.SelectedDate != null)
            {
                if (dateVoucherTo.SelectedDate >= dateVoucherFrom.SelectedDate)
                {
                    btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                }
            }
        }

        private void dateShipFrom_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            if (mblnFirstTimeLoad)
            {
                return;
            }

            // The ship-date range follows the same rule: no search until both bounds are set and
            // form a valid range.
            if (dateShipFrom.SelectedDate != null
                && dateShipTo.SelectedDate != null)
            {
                if (dateShipTo.SelectedDate >= dateShipFrom.SelectedDate)
                {
                    btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                }
            }
        }
        #endregion

        private void uc_Loaded(object sender, RoutedEventArgs e)
        {
            // Reloads only when Var.NeedRefreshPOQuery is true. RefreshGrid clears the flag again
            // afterwards.
            if (Var.NeedRefreshPOQuery)
            {
                RefreshGrid();
            }
        }

        private void grd_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                Var.SmallTooltip.IsOpen = false;

                if (grd.SelectedItem != null)
                {
                    // The grid's items are rows of the per-page table built by ShowDataOfCurPage,
                    // so the cast to DataRowView holds.
                    DataRowView dvRow = (DataRowView)grd.SelectedItem;
                    mstrPOID = dvRow.Row["poid"].ToString();
                }
                else
                {
                    mstrPOID = null;
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void mnuitemCopyCell_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Marking the event handled stops the routed click from going any further.
                e.Handled = true;
                Var.SmallTooltip.IsOpen = false;

                DataGridCellInfo dgCell;
                dgCell = grd.CurrentCell;
                if (dgCell.Column == null)
                {
                    return;
                }
                DataGridColumn col;
                col = dgCell.Column;
                col.GetCellContent(dgCell.Item);
                // Cells at display positions 0 and 5 are not copied. The cast assumes the other
                // cells show a TextBlock, and any other content throws, which the catch below
                // reports. Empty text is not copied.
                if (dgCell.Column.DisplayIndex != 0 && dgCell.Column.DisplayIndex != 5)
                {
                    var ob = ((TextBlock)col.GetCellContent(dgCell.Item)).Text;
                    if (ob.Length > 0)
                    {
                        SysFunction.CopyAndShowTooltip(ob);
                    }

                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void cboRowsOfEachPage_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Before the first load there is nothing to page. After a load, a new rows-per-page
            // choice returns to page 1 and re-slices the cached rows without a database query.
            if (mDataSetOrders == null)
            {
                return;
            }

            if (mDataSetOrders.Tables.Count <= 0)
            {
                return;
            }

            mintCurPageNo = 1;
            ShowDataOfCurPage(mintCurPageNo);
        }
        /// <summary>
        /// Slices one page out of the cached result set, updates the page counters and the pager
        /// buttons, and fills the per-row note and right flags before binding the page to the grid.
        /// Errors are shown, and the grid keeps its previous source.
        /// </summary>
        private void ShowDataOfCurPage(int intCurPageNo)
        {
            int intBeginIndex, intEndIndex, intRows, intTotalRows, intLoop;

            string strIsFromSO = null;

            try
            {
                if (cboRowsOfEachPage.SelectedItem == null)
                {
                    intRows = 12;
                }
                else
                {
                    intRows=int.Parse((cboRowsOfEachPage.SelectedItem as DataRowView)["rows_of_show"].ToString());
                }
                mintRowsOfEachPage = intRows;

                intTotalRows = mDataSetOrders.Tables[0].Rows.Count;

                //set the number of records
                txtTotalRecords.Text = Convert.ToString(intTotalRows);

                //get the total number of pages
                mintTotalPageNo = intTotalRows / intRows;
                // The page count rounds up. For example, 25 rows at 10 per page gives 25 / 10 = 2
                // with a remainder, so 3 pages. With 0 rows the count is 0, the current page is
                // clamped to 0, and the pager shows "0 / 0".
                if (intTotalRows % intRows > 0)
                    mintTotalPageNo++;

                //fix intCurPageNo
                if (intCurPageNo < 1)
                    intCurPageNo = 1;
                else if (intCurPageNo > mintTotalPageNo)
                    intCurPageNo = mintTotalPageNo;
                mintCurPageNo = intCurPageNo;

                txtCurPageNo.Text = intCurPageNo.ToString() + " / " + mintTotalPageNo.ToString();

                //Visibility of buttons  for the first/next/previous/last page  
                //should be changed depending on intCurPageNo and mintTotalPageNo
                if (mintTotalPageNo <= 1)
                {
                    btnFirstPage.Visibility = Visibility.Hidden;
                    btnNextPage.Visibility = Visibility.Hidden;
                    btnPrevPage.Visibility = Visibility.Hidden;
                    btnLastPage.Visibility = Visibility.Hidden;
                }
                else if (intCurPageNo == 1)
                {       //the first page            
                    btnFirstPage.Visibility = Visibility.Hidden;
                    btnPrevPage.Visibility = Visibility.Hidden;

                    btnNextPage.Visibility = Visibility.Visible;
                    btnLastPage.Visibility = Visibility.Visible;
                }
                else if (intCurPageNo > 1 && intCurPageNo < mintTotalPageNo)
                {       //the middle page      
                    btnFirstPage.Visibility = Visibility.Visible;
                    btnPrevPage.Visibility = Visibility.Visible;
                    btnNextPage.Visibility = Visibility.Visible;
                    btnLastPage.Visibility = Visibility.Visible;
                }
                else
                {       //the last page
                    btnFirstPage.Visibility = Visibility.Visible;
                    btnPrevPage.Visibility = Visibility.Visible;
                    btnNextPage.Visibility = Visibility.Hidden;
                    btnLastPage.Visibility = Visibility.Hidden;
                }

                //create a new DataTable object by copying the structure of the orders table
                DataTable dtblCurPage = new DataTable();
                // Clone copies only the columns, so the loop below imports just this page's rows.
                dtblCurPage = mDataSetOrders.Tables[0].Clone();

                // For example, on page 3 of 25 rows at 10 per page, the start is 20 and the end is
                // min(29, 24) = 24, so 5 rows are shown. With 0 rows the start goes negative and
                // is reset to 0, and the end is -1, so the loop imports nothing.
                intBeginIndex = intRows * (intCurPageNo - 1);
                if (intBeginIndex < 0)
                    intBeginIndex = 0;

                intEndIndex = intBeginIndex + intRows - 1;
                if (intEndIndex > intTotalRows - 1)
                    intEndIndex = intTotalRows - 1;

                //Import the rows that belong to the current page
                for (intLoop = intBeginIndex; intLoop <= intEndIndex; intLoop++)
                {
                    dtblCurPage.ImportRow(mDataSetOrders.Tables[0].Rows[intLoop]);
                }

                for (intLoop = 0; intLoop < dtblCurPage.Rows.Count; intLoop++)
                {
                    int intEditForbiddenDueToPermission = 0;
                    int intDeleteForbiddenDueToPermission = 0;
                    int intReceiveForbiddenDueToPermission = 0;

                    int intStatusID = int.Parse(dtblCurPage.Rows[intLoop]["status_id"].ToString());
                    int intRecordCreatedBy = int.Parse(dtblCurPage.Rows[intLoop]["created_by"].ToString());

                    // Only an is_from_so value of exactly 1 gets the first language text. Every
                    // other value gets the second one.
                    if (int.Parse(dtblCurPage.Rows[intLoop]["is_from_so"].ToString()) == 1)
                    {
                        strIsFromSO = PblFunction.ReadTextFromLanguage("30322");
                    }
                    else
                    {
                        strIsFromSO = PblFunction.ReadTextFromLanguage("30323");
                    }
                    dtblCurPage.Rows[intLoop]["is_related_so_note"] = strIsFromSO;

                    // Edit and delete are granted to admins, to the creator when they hold PoEdit
                    // or PoDelete, and to other users only when they also hold EditOtherVoucher.
                    // Each grant stores 1 in has_right_edit or has_right_delete. Receiving needs
                    // admin or PiAdd and a status other than 3.
                    if (Var.gUser.IsAdmin == 1)
                    {
                        intEditForbiddenDueToPermission = 1;
                        intDeleteForbiddenDueToPermission = 1;
                    }
                    else if (intRecordCreatedBy == Var.gUser.UserID)
                    {
                        if (Var.gUser.PoEdit == 1)
                        {
                            intEditForbiddenDueToPermission = 1;
                        }
                        if (Var.gUser.PoDelete == 1)
                        {
                            intDeleteForbiddenDueToPermission = 1;
                        }
                    }
                    else
                    {
                        if (Var.gUser.EditOtherVoucher == 1)
                        {
                            if (Var.gUser.PoEdit == 1)
                            {
                                intEditForbiddenDueToPermission = 1;
                            }
                            if (Var.gUser.PoDelete == 1)
                            {
                                intDeleteForbiddenDueToPermission = 1;
                            }
                        }
                    }

                    if (Var.gUser.IsAdmin == 1 || Var.gUser.PiAdd == 1)
                    {
                        if (intStatusID != 3)
                        {
                            intReceiveForbiddenDueToPermission = 1;
                        }
                    }

                    dtblCurPage.Rows[intLoop]["has_right_rec_goods"] = intReceiveForbiddenDueToPermission;
                    dtblCurPage.Rows[intLoop]["has_right_edit"] = intEditForbiddenDueToPermission;
                    dtblCurPage.Rows[intLoop]["has_right_delete"] = intDeleteForbiddenDueToPermission;
                }

                // The grid is bound to the view of this per-page table, not to the cached DataSet,
                // so editing grid rows does not change the cached result.
                grd.ItemsSource = dtblCurPage.DefaultView;

                dtblCurPage.Dispose();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
