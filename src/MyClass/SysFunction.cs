/*
 * Static helpers that the WPF screens share. They fill combo boxes, collections and grid columns
 * from MySQL, read the owner's system parameters, build voucher numbers, look up purchase prices,
 * check trial limits and drive the update check. Shared state lives in Var: the owner id, the
 * SysPara settings object, the warehouse list, the tooltip and the refresh flags. Database access
 * goes through MysqlClass and its single Connection. LoadSysParameters must run before anything
 * that reads the decimal places or UDF flags in Var.gSysParas, InitSmallTooltip before the tooltip
 * helpers, and LoadWarehouseFromDB before GetWarehouseID. Each method catches its own exceptions
 * and shows the message in a MessageBox instead of throwing to the caller.
 */
using System;
using System.Windows;
using System.Collections.ObjectModel;
using System.Windows.Controls;

namespace seltalor.MyClass
{
    /// <summary>
    /// Holds no instance state; every member is static, and all data it reads or writes sits in
    /// Var, MysqlClass or the controls passed in.
    /// </summary>
    class SysFunction
    {
        /// <summary>
        /// Sets the AutoUpdater.NET options, optionally hooks the result handler, then starts a
        /// check against one of three feeds chosen by the language id.
        /// </summary>
        public static void AutoUpdate(bool blnNeedSetMandatory, bool blnIsMandatory, bool blnShowSkipButton, bool blnShowRemindLaterButton, int intLanguageID)
        {
            string strURL = null;

            try
            {
                // Mandatory is only assigned when asked, so otherwise the static value from an
                // earlier call or the library default stays in force.
                if (blnNeedSetMandatory)
                {
                    AutoUpdaterDotNET.AutoUpdater.Mandatory = blnIsMandatory;
                }

                AutoUpdaterDotNET.AutoUpdater.ShowSkipButton = blnShowSkipButton;
                AutoUpdaterDotNET.AutoUpdater.ShowRemindLaterButton = blnShowRemindLaterButton;

                // Only response event when it's not from about page
                if (!Var.gblnIsFromAboutPage)
                {
                    // With a CheckForUpdateEvent handler attached, AutoUpdater.NET leaves showing
                    // the result to that handler, which is why AutoUpdaterOnCheckForUpdateEvent
                    // calls ShowUpdateForm itself.
                    AutoUpdaterDotNET.AutoUpdater.CheckForUpdateEvent += AutoUpdaterOnCheckForUpdateEvent;
                }

                // Ids 777 and 0 each have their own feed; any other id, including negative ones,
                // falls through to the default feed.
                switch (intLanguageID)
                {
                    case 777:
                        strURL = "https://updates.example/upgrade/biz/upgrade_traditional.xml";
                        break;

                    case 0:
                        strURL = "https://updates.example/upgrade/biz/upgrade.xml";
                        break;

                    default:
                        strURL = "https://updates.example/upgrade/biz/upgrade_english.xml";
                        break;
                }

                AutoUpdaterDotNET.AutoUpdater.Start(strURL);

            }
            catch (Exception ex)
            {
                // Only errors raised while setting up or starting the check land here; results of
                // the check itself arrive through the event handler.
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Receives the outcome of the update check. It opens the update form when a newer version
        /// exists, or shows one localized message for "no update" or for a failure.
        /// </summary>
        public static void AutoUpdaterOnCheckForUpdateEvent(AutoUpdaterDotNET.UpdateInfoEventArgs args)
        {
            try
            {
                // A null Error means the feed was read, so only then is IsUpdateAvailable
                // meaningful.
                if (args.Error == null)
                {
                    if (args.IsUpdateAvailable)
                    {
                        // Calling ShowUpdateForm is needed here because the handler took over
                        // display from the library.
                        AutoUpdaterDotNET.AutoUpdater.ShowUpdateForm(args);
                    }
                    else
                    {
                        // The "no update needed" message only appears for checks started from the
                        // about page, and only once while gblnAlreadyShowMsgForNoNeedUpgrade stays
                        // false; the flag is set before the box opens.
                        if (Var.gblnIsFromAboutPage && Var.gblnAlreadyShowMsgForNoNeedUpgrade == false)
                        {
                            Var.gblnAlreadyShowMsgForNoNeedUpgrade = true;
                            MessageBox.Show(PblFunction.ReadTextFromLanguage("30205"));
                        }
                    }

                }
                else
                {
                    // Errors share the same once-only flag, so after any message from this
                    // handler, whether "no update" or an error, no further error message is shown
                    // until something resets the flag.
                    if (Var.gblnAlreadyShowMsgForNoNeedUpgrade == false)
                    {
                        Var.gblnAlreadyShowMsgForNoNeedUpgrade = true;
                        // Network failures get a localized text; any other error type shows its
                        // raw Message.
                        if (args.Error is System.Net.WebException)
                        {
                            MessageBox.Show(PblFunction.ReadTextFromLanguage("30206"));
                        }
                        else
                        {
                            MessageBox.Show(args.Error.Message);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Reloads the customer combo from customer_supplier through cboLoadFromDB and keeps the
        /// previous selection when it can. Optional filters hide reserved customers, restrict to
        /// price level 3 or match a name keyword.
        /// </summary>
        public static void cboLoadCustomer(ComboBox cbo,bool blnShowReservedCustomer,bool blnOnlyForExclusivePrice=false, bool blnAddEmptyItem = true,string strKeyword = null)
        {
            string strSql;
            string strID = null;

            try
            {
                // The current value is captured before ItemsSource is replaced, because reloading
                // clears the selection.
                if (cbo.SelectedValue != null)
                {
                    strID = cbo.SelectedValue.ToString();
                }

                // Rows of type 1 or 3 with status_id 1 count as customers; type 3 also appears in
                // LoadSupplierToCol, so those rows show in both lists.
                strSql = "select row_id as customer_id,cs_name as customer_name  from customer_supplier where owner_id=" +Var.gstrOwnerID + " and (type=" + 1.ToString() + " or type=" + 3.ToString() + ") and status_id=1 ";

                // Reserved customers are included unless the caller passes false.
                if (!blnShowReservedCustomer)
                {
                    strSql += " and is_reserved=0 ";
                }
                if (blnOnlyForExclusivePrice)
                {
                    strSql = strSql + " and price_level_id=" + 3.ToString();
                }
                // A null or empty keyword adds no name condition; PblFunction.SqlLike supplies the
                // comparison text appended after cs_name.
                if (strKeyword != null && strKeyword.Length>0)
                {
                    strSql = strSql + " and cs_name " + PblFunction.SqlLike(strKeyword);
                }

                // Rows with a nonzero is_reserved sort ahead of those with 0, then alphabetically
                // by name.
                strSql += " order by is_reserved desc,cs_name asc ";

                // Passes false for the default-selection flag so no index is forced; the saved
                // value is restored just below instead.
                cboLoadFromDB(cbo, strSql, blnAddEmptyItem, false);

                // A null strID means nothing was selected before, so the new list is left without
                // a selection.
                if (strID != null)
                {
                    cbo.SelectedValue = strID;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }


        /// <summary>
        /// Fills a caller-owned ObservableCollection of CustomerClass with the same customer filter
        /// as cboLoadCustomer, but without the keyword option. It then binds the collection to the
        /// combo and restores the prior selection.
        /// </summary>
        public static void LoadCustomerToCol(ObservableCollection<CustomerClass> col, ComboBox cbo,bool blnShowReserved, bool blnOnlyForExclusivePrice=false, bool blnAddEmptyItem = true)
        {
            string strSql;
            string strID = null;
            MySql.Data.MySqlClient.MySqlDataReader rsData = null;

            try
            {
                if (cbo.SelectedValue != null)
                {
                    strID = cbo.SelectedValue.ToString();
                }

                // The collection is cleared and rebuilt in place, so any other control bound to
                // the same collection sees the new contents too.
                col.Clear();

                // The placeholder entry has null id and name and always sits at index 0 when
                // requested.
                if (blnAddEmptyItem)
                {
                    CustomerClass ooc = new CustomerClass();
                    ooc.customer_id = null;
                    ooc.customer_name = null;
                    col.Add(ooc);
                }

                // Any open connection is closed before a reader is opened on
                // MysqlClass.Connection.
                MysqlClass.CloseCnn();
                // Same conditions as cboLoadCustomer plus distinct, so repeated id and name pairs
                // collapse into one item.
                strSql = "select distinct row_id as customer_id,cs_name as customer_name  from customer_supplier where owner_id=" + Var.gstrOwnerID + " and (type=" + 1.ToString() + " or type=" + 3.ToString() + ") and status_id=1 ";

                if (!blnShowReserved)
                {
                    strSql += " and is_reserved=0 ";
                }
                if (blnOnlyForExclusivePrice)
                {
                    strSql = strSql + " and price_level_id=" + 3.ToString();
                }

                strSql += " order by is_reserved desc,cs_name asc ";

                // Each reader row becomes one CustomerClass with id and name taken as strings.
                rsData = new MySql.Data.MySqlClient.MySqlCommand(strSql, MysqlClass.Connection).ExecuteReader();
                while (rsData.Read())
                {
                    CustomerClass ooc = new CustomerClass();
                    ooc.customer_id = rsData["customer_id"].ToString();
                    ooc.customer_name = rsData["customer_name"].ToString();
                    col.Add(ooc);
                }

                // ItemsSource is set after the collection is filled; the selection is restored by
                // string value afterwards.
                cbo.ItemsSource = col;
                if (strID != null)
                {
                    cbo.SelectedValue = strID;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            { 
                // The reader is closed here on every path, including failures, so the shared
                // connection is free for the next command.
                if (rsData !=null)
                {
                    if (!rsData.IsClosed)
                    {
                        rsData.Close();
                    }
                    rsData = null;
                }
            }
        }


        /// <summary>
        /// Same pattern as LoadCustomerToCol, for suppliers: it rebuilds the given collection,
        /// optionally with a null placeholder first, binds it and restores the selection.
        /// </summary>
        public static void LoadSupplierToCol(ObservableCollection<SupplierClass> col, ComboBox cbo, bool blnAddEmptyItem = true)
        {
            string strSql;
            string strID = null;
            MySql.Data.MySqlClient.MySqlDataReader rsData = null;

            try
            {
                if (cbo.SelectedValue != null)
                {
                    strID = cbo.SelectedValue.ToString();
                }

                col.Clear();

                if (blnAddEmptyItem)
                {
                    SupplierClass oos = new SupplierClass();
                    oos.supplier_id = null;
                    oos.supplier_name = null;
                    col.Add(oos);
                }
                MysqlClass.CloseCnn();
                // Suppliers are rows of type 2 or 3 with status_id 1; there is no reserved or
                // price-level filter, and the list is ordered by name only.
                strSql = "select distinct row_id as supplier_id,cs_name as supplier_name  from customer_supplier where owner_id=" + Var.gstrOwnerID + " and (type=" + 2.ToString() + " or type=" + 3.ToString() + ") and status_id=1 ";
                strSql=strSql+" order by cs_name asc ";

                rsData = new MySql.Data.MySqlClient.MySqlCommand(strSql, MysqlClass.Connection).ExecuteReader();
                while (rsData.Read())
                {
                    SupplierClass oos = new SupplierClass();
                    oos.supplier_id = rsData["supplier_id"].ToString();
                    oos.supplier_name = rsData["supplier_name"].ToString();
                    col.Add(oos);
                }

                cbo.ItemsSource = col;
                if (strID != null)
                {
                    cbo.SelectedValue = strID;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (rsData != null)
                {
                    if (!rsData.IsClosed)
                    {
                        rsData.Close();
                    }
                    rsData = null;
                }
            }
        }


        /// <summary>
        /// Sets the same refresh value on all five supplier-related flags in Var, which other
        /// screens read to decide whether to reload their supplier lists.
        /// </summary>
        public static void SetFlagOfSupplier(bool blnNeedRefresh)
        {
            try
            {
                Var.NeedRefreshSupplier_PO = blnNeedRefresh;
                Var.NeedRefreshSupplier_PI = blnNeedRefresh;
                Var.NeedRefreshSupplier_SupplierStatement = blnNeedRefresh;
                Var.NeedRefreshSupplier_SupplierDue = blnNeedRefresh;
                Var.NeedRefreshSupplier_PaymentBill = blnNeedRefresh;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }


        /// <summary>
        /// Sets the same refresh value on all seven customer-related flags in Var, so every screen
        /// that caches customers sees the change.
        /// </summary>
        public static void SetFlagOfCustomer(bool blnNeedRefresh)
        {
            try
            {
                Var.NeedRefreshCustomer_SO = blnNeedRefresh;
                Var.NeedRefreshCustomer_SB = blnNeedRefresh;
                Var.NeedRefreshCustomer_CustomerStatement = blnNeedRefresh;
                Var.NeedRefreshCustomer_CustomerDue = blnNeedRefresh;
                Var.NeedRefreshCustomer_GrossProfit = blnNeedRefresh;
                Var.NeedRefreshCustomer_Receipt = blnNeedRefresh;
                Var.NeedRefreshCustomer_ExclusivePrice = blnNeedRefresh;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }


        /// <summary>
        /// Returns the purchase price for a goods item in the requested unit, rounded to
        /// PriceDecimalPlaces, or null when no nonzero price is found. The goods record is tried
        /// first, then the newest stock_io row with voucher type 12, the type GetNewVoucherNo maps
        /// to the pi column.
        /// </summary>
        public static string GetLatestPurchasePrice(string strGoodsID,string strUnitID,bool blnIsSmallUnit)
        {
            string strPrice=null;
            decimal decPrice = 0;
            MySql.Data.MySqlClient.MySqlDataReader rsData=null;
            bool blnNeedReadFromPI = false;
            try
            {
                // strGoodsID goes straight into the SQL text, and at most one goods row is read.
                rsData = new MySql.Data.MySqlClient.MySqlCommand("select purchase_price,purchase_price_big_unit,unit_conversion_rate from goods where goods_id=" + strGoodsID, MysqlClass.Connection).ExecuteReader();
                if (rsData.Read())
                {
                    // The small unit uses purchase_price directly.
                    if (blnIsSmallUnit)
                    {
                        strPrice = Math.Round(decimal.Parse(rsData["purchase_price"].ToString()), Var.gSysParas.PriceDecimalPlaces).ToString() ;
                    }
                    else
                    {
                        // The big unit uses its own stored price first.
                        strPrice = Math.Round(decimal.Parse(rsData["purchase_price_big_unit"].ToString()), Var.gSysParas.PriceDecimalPlaces).ToString();
                        // If big-unit price = 0 , will base on conversion-rate to calculate
                        if (strPrice == null || strPrice.Length == 0 || decimal.Parse(strPrice) == 0)
                        {
                            // Fallback for a zero big-unit price: conversion rate times small
                            // price. For example, a rate of 12 and a small price of 2.50 give
                            // 30.00 with two price decimals.
                            decimal decConRate = Math.Round(decimal.Parse(rsData["unit_conversion_rate"].ToString()), Var.gSysParas.ConversationRateDecimalPlaces);
                            decimal decSmallPrice = Math.Round(decimal.Parse(rsData["purchase_price"].ToString()), Var.gSysParas.PriceDecimalPlaces);
                            strPrice = Math.Round(decConRate * decSmallPrice, Var.gSysParas.PriceDecimalPlaces).ToString() ;
                        }
                    }
                }

                // The reader is closed before GetOneFieldValue runs below, since MySql.Data allows
                // only one open reader on a connection.
                if (rsData != null)
                {
                    if (!rsData.IsClosed)
                    {
                        rsData.Close();
                    }
                    rsData = null;
                }
                // A missing goods row leaves strPrice null, and a zero price counts the same, so
                // both fall back to the stock_io history.
                if (strPrice == null || strPrice.Length == 0)
                {
                    blnNeedReadFromPI = true;
                }
                else
                {
                    decPrice = Math.Round(decimal.Parse(strPrice), Var.gSysParas.PriceDecimalPlaces);
                    if (decPrice == 0)
                    {
                        blnNeedReadFromPI = true;
                    }
                }


                if (blnNeedReadFromPI)
                {
                    // Takes price_after_discount from the newest stock_io row by voucher_date for
                    // this goods, unit and voucher type 12; the unit id must match exactly, unlike
                    // the goods-table path.
                    strPrice = MysqlClass.GetOneFieldValue("select price_after_discount from stock_io where goods_id=" + strGoodsID + " and unit_id=" + strUnitID + " and voucher_type_id=" + 12.ToString() + " order by voucher_date desc  limit 0,1 ");
                    if (strPrice == null || strPrice.Length == 0)
                    {
                        decPrice = 0;
                    }
                    else
                    {
                        decPrice = Math.Round(decimal.Parse(strPrice), Var.gSysParas.PriceDecimalPlaces);
                    }
                }
                
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (rsData != null)
                {
                    if (!rsData.IsClosed)
                    {
                        rsData.Close();
                    }
                    rsData = null;
                }

                // Every exit passes through here: a zero decPrice, including one left at 0 after
                // an exception, becomes null, and any other value is returned as its decimal
                // string.
                if (decPrice == 0)
                {
                    strPrice = null;
                }
                else
                {
                    strPrice = decPrice.ToString();
                }
            }

            return strPrice;
        }


        /// <summary>
        /// Shows or hides the five goods UDF columns of a grid, which must sit consecutively
        /// starting at intStartIndex, and gives visible ones their configured names. For example, a
        /// start index of 6 covers columns 6 to 10.
        /// </summary>
        public static void UpdateUDFTitle(DataGrid grd, int intStartIndex)
        {
            try
            {
                // The header is only replaced when the UDF is enabled; a hidden column keeps
                // whatever header it had.
                if (Var.gSysParas.EnabledGoodsUDF1)
                {
                    grd.Columns[intStartIndex].Visibility = Visibility.Visible;
                    grd.Columns[intStartIndex].Header = Var.gSysParas.GoodsUDFName1;
                }
                else
                {
                    grd.Columns[intStartIndex].Visibility = Visibility.Collapsed;
                }
                // The index moves on after each UDF, whether shown or hidden, so column positions
                // never depend on which UDFs are enabled.
                intStartIndex++;

                if (Var.gSysParas.EnabledGoodsUDF2)
                {
                    grd.Columns[intStartIndex].Visibility = Visibility.Visible;
                    grd.Columns[intStartIndex].Header = Var.gSysParas.GoodsUDFName2;
                }
                else
                {
                    grd.Columns[intStartIndex].Visibility = Visibility.Collapsed;
                }
                intStartIndex++;

                if (Var.gSysParas.EnabledGoodsUDF3)
                {
                    grd.Columns[intStartIndex].Visibility = Visibility.Visible;
                    grd.Columns[intStartIndex].Header = Var.gSysParas.GoodsUDFName3;
                }
                else
                {
                    grd.Columns[intStartIndex].Visibility = Visibility.Collapsed;
                }
                intStartIndex++;

                if (Var.gSysParas.EnabledGoodsUDF4)
                {
                    grd.Columns[intStartIndex].Visibility = Visibility.Visible;
                    grd.Columns[intStartIndex].Header = Var.gSysParas.GoodsUDFName4;
                }
                else
                {
                    grd.Columns[intStartIndex].Visibility = Visibility.Collapsed;
                }
                intStartIndex++;

                if (Var.gSysParas.EnabledGoodsUDF5)
                {
                    grd.Columns[intStartIndex].Visibility = Visibility.Visible;
                    grd.Columns[intStartIndex].Header = Var.gSysParas.GoodsUDFName5;
                }
                else
                {
                    grd.Columns[intStartIndex].Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }


        /// <summary>
        /// Sets the save button text: one localized text in ADD mode, a second for any other
        /// operation type.
        /// </summary>
        public static void SetSaveButtonContent(Button obtn,int intOPType)
        {
            try
            {
                if (intOPType == Mode.OPType.ADD)
                {
                    obtn.Content = PblFunction.ReadTextFromLanguage("10276");
                }
                else
                {
                    obtn.Content = PblFunction.ReadTextFromLanguage("10066");
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Adds up one column of the first table in the DataSet and writes the total into a
        /// TextBlock. The total is rounded and formatted with the amount or quantity decimal places
        /// from gSysParas.
        /// </summary>
        public static void SummaryAmount(System.Data.DataSet ds, string strFiledName, TextBlock txt, bool blnIsAmount = true)
        {
            decimal decAmount = 0;

            try
            {
                string strValue;
                int intDecimalPlacesToShow;
                // Each cell is parsed as a decimal, so an empty or DBNull cell makes decimal.Parse
                // throw; the TextBlock then keeps its old text. An empty table gives 0.
                for (int intNo = 0; intNo < ds.Tables[0].Rows.Count; intNo++)
                {
                    strValue = ds.Tables[0].Rows[intNo][strFiledName].ToString();
                    decAmount = decAmount + decimal.Parse(strValue);
                }

                if (blnIsAmount)
                {
                    intDecimalPlacesToShow = Var.gSysParas.AmountDecimalPlaces;
                }
                else
                {
                    intDecimalPlacesToShow = Var.gSysParas.QtyDecimalPlaces;
                }

                // Math.Round on decimal rounds halves to even by default. For example, a sum of
                // 12.005 with two amount decimals becomes 12.00, while 12.015 becomes 12.02.
                decAmount = Math.Round(decAmount, intDecimalPlacesToShow);
                // The N format adds group separators and the given number of decimals, so 1234.5
                // with two places shows as 1,234.50 under a culture using comma grouping.
                txt.Text = string.Format("{0:N" + intDecimalPlacesToShow + "}", decAmount);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }


        /// <summary>
        /// Loads the owner's brands by name with a blank first item and no forced selection,
        /// through cboLoadFromDB.
        /// </summary>
        public static void cboLoadBrand(ComboBox cbo)
        {
            string strsql;
            try
            {
                strsql = "select brand_id,brand_name from brand where owner_id=" +Var.gstrOwnerID+ " order by brand_name ";

                cboLoadFromDB(cbo, strsql, true, false);

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }


        /// <summary>
        /// Appends year strings from the current year down to intYearStart inclusive, newest first.
        /// A start after the current year adds nothing.
        /// </summary>
        public static void cboLoadYear(ComboBox cbo,int intYearStart =2010)
        {
            try
            {
                // Items are appended without clearing, so the combo should be empty before the
                // call.
                for (int intYear = DateTime.Now.Year; intYear >= intYearStart; intYear--)
                {
                    cbo.Items.Add(intYear.ToString());
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }


        /// <summary>
        /// Appends the month numbers 1 to 12 as strings without zero padding and without clearing
        /// existing items.
        /// </summary>
        public static void cboLoadMoth(ComboBox cbo)
        {
            try
            {
                for (int intMonth = 1; intMonth <= 12; intMonth++)
                {
                    cbo.Items.Add(intMonth.ToString());
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }


        /// <summary>
        /// Replaces the items with three localized status texts and selects intDefaultIndex, the
        /// second entry by default.
        /// </summary>
        public static void cboLoadGoodsStatus(ComboBox cbo,int intDefaultIndex=1)
        {
            try
            {
                cbo.Items.Clear();
                cbo.Items.Add( PblFunction.ReadTextFromLanguage("10058"));
                cbo.Items.Add(PblFunction.ReadTextFromLanguage("10059"));
                cbo.Items.Add(PblFunction.ReadTextFromLanguage("10060"));
                cbo.SelectedIndex = intDefaultIndex;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Loads the page-size choices from rows_each_page in ascending order, with no blank item,
        /// and selects one entry.
        /// </summary>
        public static void cboLoadPaging(ComboBox cbo, int intDefaultIndex = 0)
        {
            string strsql;

            try
            {
                strsql = "select rows_of_show from rows_each_page order by rows_of_show ";

                // If intDefaultIndex is not below the item count, cboLoadFromDB falls back to
                // index 0.
                cboLoadFromDB(cbo, strsql, false, true, intDefaultIndex);

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }



        /// <summary>
        /// Reads whether voucher numbers should include the time, as used by GetNewVoucherNo. The
        /// flag controls whether the connection is closed both before and after, so
        /// LoadSysParameters can call this with false and reuse the connection.
        /// </summary>
        public static void LoadVoucherSettings(bool blnNeedCloseCnn)
        {
            MySql.Data.MySqlClient.MySqlDataReader rsData = null;

            try
            {
                // Callers outside LoadSysParameters pass true so a reader left open on the shared
                // connection does not block this query.
                if (blnNeedCloseCnn)
                {
                    MysqlClass.CloseCnn();
                }

                // Reset first, so a missing row or a failed query leaves the flag false rather
                // than stale.
                Var.gSysParas.VoucherNoIncludeTime = false;
                rsData = new MySql.Data.MySqlClient.MySqlCommand("select is_included_time from voucher_no_start_letter where owner_id=" + Var.gstrOwnerID, MysqlClass.Connection).ExecuteReader();
                if (rsData.Read())
                {
                    // Only the value 1 turns the time part on; 0 or any other number leaves it
                    // off.
                    if (int.Parse(rsData["is_included_time"].ToString()) == 1)
                    {
                        Var.gSysParas.VoucherNoIncludeTime = true;
                    }
                    else
                    {
                        Var.gSysParas.VoucherNoIncludeTime = false;
                    }

                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (rsData != null)
                {
                    if (!rsData.IsClosed)
                    {
                        rsData.Close();
                    }
                    rsData = null;
                }
                // Closing again afterwards is tied to the same flag, so a caller that passed false
                // keeps control of the connection.
                if (blnNeedCloseCnn)
                {
                    MysqlClass.CloseCnn();
                }
            }
        }


        /// <summary>
        /// Rebuilds Var.gSysParas from the owner's sys_para row, then the enabled custom price
        /// levels, then the voucher settings, in that order on the shared connection. Each reader
        /// is closed before the next query opens.
        /// </summary>
        public static void LoadSysParameters()
        {
            MySql.Data.MySqlClient.MySqlDataReader rsData = null;
            int intTempValue,intCount;
            string strName=null;

            try
            {
                // A fresh SysPara replaces the old one, so a missing row or a failure part way
                // through leaves later settings at whatever a new SysPara holds.
                Var.gSysParas = new SysPara();

                rsData = new MySql.Data.MySqlClient.MySqlCommand("select * from sys_para where owner_id="+Var.gstrOwnerID+" limit 0,1", MysqlClass.Connection).ExecuteReader();
                if (rsData.Read())
                {
                    // Every integer switch in sys_para follows this rule: 0 means false and any
                    // other value means true.
                    if (int.Parse(rsData["enabled_double_units"].ToString()) == 0)
                    {
                        Var.gSysParas.EnabledDoubleUnits = false;
                    }
                    else
                    {
                        Var.gSysParas.EnabledDoubleUnits = true;
                    }

                    if (int.Parse(rsData["default_full_payment_for_sales_bill"].ToString()) == 0)
                    {
                        Var.gSysParas.DefaultFullPaymentForSaleBill = false;
                    }
                    else
                    {
                        Var.gSysParas.DefaultFullPaymentForSaleBill = true;
                    }

                    if (int.Parse(rsData["enabled_single_row_discount"].ToString()) == 0)
                    {
                        Var.gSysParas.EnabledSingleRowDiscount = false;
                    }
                    else
                    {
                        Var.gSysParas.EnabledSingleRowDiscount = true;
                    }

                    if (int.Parse(rsData["enabled_whole_discount"].ToString()) == 0)
                    {
                        Var.gSysParas.EnabledWholeDiscount = false;
                    }
                    else
                    {
                        Var.gSysParas.EnabledWholeDiscount = true;
                    }

                    if (int.Parse(rsData["allow_negative_inventory"].ToString()) == 0)
                    {
                        Var.gSysParas.AllowNegativeInventory = false;
                    }
                    else
                    {
                        Var.gSysParas.AllowNegativeInventory = true;
                    }

                    if (int.Parse(rsData["enabled_barcode"].ToString()) == 0)
                    {
                        Var.gSysParas.EnabledBarcode = false;
                    }
                    else
                    {
                        Var.gSysParas.EnabledBarcode = true;
                    }

                    if (int.Parse(rsData["enabled_goods_location"].ToString()) == 0)
                    {
                        Var.gSysParas.EnabledGoodsLocation = false;
                    }
                    else
                    {
                        Var.gSysParas.EnabledGoodsLocation = true;
                    }

                    // These decimal places drive the rounding in GetLatestPurchasePrice and
                    // SummaryAmount and the formats used elsewhere.
                    Var.gSysParas.QtyDecimalPlaces = int.Parse(rsData["qty_decimal_places"].ToString());
                    Var.gSysParas.ConversationRateDecimalPlaces = int.Parse(rsData["conversation_rate_decimal_places"].ToString());
                    Var.gSysParas.UnitCostDecimalPlaces = int.Parse(rsData["unitcost_decimal_places"].ToString());
                    Var.gSysParas.PriceDecimalPlaces = int.Parse(rsData["price_decimal_places"].ToString());
                    Var.gSysParas.AmountDecimalPlaces = int.Parse(rsData["amount_decimal_places"].ToString());
                    Var.gSysParas.DefaultShowRecentMonthsForQuery = int.Parse(rsData["default_show_recent_months_for_query"].ToString());
                    // A stored 0 is replaced by -3.
                    if (Var.gSysParas.DefaultShowRecentMonthsForQuery == 0)
                    {
                        Var.gSysParas.DefaultShowRecentMonthsForQuery = -3;
                    }

                    if (int.Parse(rsData["so_separate_ship_date"].ToString()) == 0)
                    {
                        Var.gSysParas.SeparateShipDateSO = false;
                    }
                    else
                    {
                        Var.gSysParas.SeparateShipDateSO = true;
                    }

                    // begin: udf
                    intCount = 0;

                    // A UDF name is only copied when the UDF is enabled; a disabled one keeps the
                    // name a new SysPara starts with.
                    if (int.Parse(rsData["enabled_goods_udf1"].ToString()) == 0)
                    {
                        Var.gSysParas.EnabledGoodsUDF1 = false;
                    }
                    else
                    {
                        Var.gSysParas.EnabledGoodsUDF1 = true;
                        Var.gSysParas.GoodsUDFName1 = rsData["goods_udf_name1"].ToString();
                        intCount++;
                    }

                    if (int.Parse(rsData["enabled_goods_udf2"].ToString()) == 0)
                    {
                        Var.gSysParas.EnabledGoodsUDF2 = false;
                    }
                    else
                    {
                        Var.gSysParas.EnabledGoodsUDF2 = true;
                        Var.gSysParas.GoodsUDFName2 = rsData["goods_udf_name2"].ToString();
                        intCount++;
                    }

                    if (int.Parse(rsData["enabled_goods_udf3"].ToString()) == 0)
                    {
                        Var.gSysParas.EnabledGoodsUDF3 = false;
                    }
                    else
                    {
                        Var.gSysParas.EnabledGoodsUDF3 = true;
                        Var.gSysParas.GoodsUDFName3 = rsData["goods_udf_name3"].ToString();
                        intCount++;
                    }

                    if (int.Parse(rsData["enabled_goods_udf4"].ToString()) == 0)
                    {
                        Var.gSysParas.EnabledGoodsUDF4 = false;
                    }
                    else
                    {
                        Var.gSysParas.EnabledGoodsUDF4 = true;
                        Var.gSysParas.GoodsUDFName4 = rsData["goods_udf_name4"].ToString();
                        intCount++;
                    }

                    if (int.Parse(rsData["enabled_goods_udf5"].ToString()) == 0)
                    {
                        Var.gSysParas.EnabledGoodsUDF5 = false;
                    }
                    else
                    {
                        Var.gSysParas.EnabledGoodsUDF5 = true;
                        Var.gSysParas.GoodsUDFName5 = rsData["goods_udf_name5"].ToString();
                        intCount++;
                    }

                    // EnabledGoodsUDF is true when at least one of the five is on. For example,
                    // UDF2 and UDF5 enabled give a count of 2, so it is true.
                    if (intCount > 0)
                    {
                        Var.gSysParas.EnabledGoodsUDF = true;
                    }
                    else
                    {
                        Var.gSysParas.EnabledGoodsUDF = false;
                    }

                }

                // The sys_para reader is closed here, before the price-level query reuses the
                // connection.
                if (rsData != null)
                {
                    if (!rsData.IsClosed)
                    {
                        rsData.Close();
                    }
                    rsData = null;
                }

                // price level UDF
                // customer
                Var.gSysParas.EnabledUDFPriceLevel1 = false;
                // All five custom price levels start disabled, so levels with no enabled row stay
                // off.
                Var.gSysParas.EnabledUDFPriceLevel2 = false;
                Var.gSysParas.EnabledUDFPriceLevel3 = false;
                Var.gSysParas.EnabledUDFPriceLevel4 = false;
                Var.gSysParas.EnabledUDFPriceLevel5 = false;
                
                // Only enabled levels with id 4 or higher are read, in ascending order.
                rsData = new MySql.Data.MySqlClient.MySqlCommand("select * from customer_price_level where owner_id=" + Var.gstrOwnerID + " and is_enabled=1  and price_level_id>=" + 4.ToString() + " order by price_level_id asc ", MysqlClass.Connection).ExecuteReader();
                while (rsData.Read())
                {
                    intTempValue = int.Parse(rsData["price_level_id"].ToString());
                    strName = rsData["price_level_name"].ToString();

                    // Level ids 4 to 8 map to custom slots 1 to 5. Any id above 8 matches no case
                    // and is ignored.
                    switch (intTempValue)
                    {
                        case 4:
                            Var.gSysParas.EnabledUDFPriceLevel1 = true ;
                            Var.gSysParas.UDFPriceLevelName1 = strName ;
                            break;

                        case 5:
                            Var.gSysParas.EnabledUDFPriceLevel2 = true ;
                            Var.gSysParas.UDFPriceLevelName2 = strName;
                            break;
                        case 6:
                            Var.gSysParas.EnabledUDFPriceLevel3 = true;
                            Var.gSysParas.UDFPriceLevelName3 = strName;
                            break;
                        case 7:
                            Var.gSysParas.EnabledUDFPriceLevel4 = true;
                            Var.gSysParas.UDFPriceLevelName4 = strName;
                            break;
                        case 8:
                            Var.gSysParas.EnabledUDFPriceLevel5 = true;
                            Var.gSysParas.UDFPriceLevelName5 = strName;
                            break;
                    }
                }

                // The price-level reader is closed before the voucher settings load on the same
                // connection; false is passed there so the connection stays open.
                if (rsData != null)
                {
                    if (!rsData.IsClosed)
                    {
                        rsData.Close();
                    }
                    rsData = null;
                }


                // end: udf

                LoadVoucherSettings(false);

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // Closes a reader still open after an exception thrown by either query.
                if (rsData !=null)
                {
                    if (!rsData.IsClosed)
                    {
                        rsData.Close();
                    }
                    rsData = null;
                }
            }
        }

        /// <summary>
        /// Shows text in the shared tooltip. It needs InitSmallTooltip to have run, because
        /// Var.SmallTooltip is used without a null check.
        /// </summary>
        public static void ShowTooltip(string strMsg)
        {
            try
            {
                // Closing first makes the following IsOpen = true open the popup afresh at the
                // current mouse point with the new content.
                Var.SmallTooltip.IsOpen = false;
                Var.SmallTooltip.Content = strMsg;
                Var.SmallTooltip.IsOpen = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Puts the text on the clipboard and shows a localized confirmation that includes the
        /// copied text in single quotes.
        /// </summary>
        public static void CopyAndShowTooltip(string strText)
        {
            try
            {
                // An empty string does nothing; a null one throws on Length and ends in the
                // MessageBox.
                if (strText.Length > 0)
                {
                    Var.SmallTooltip.IsOpen = false;
                    Clipboard.SetDataObject(strText);
                    ShowTooltip( PblFunction.ReadTextFromLanguage("30324") + " " + PblFunction.SngQuote(strText));
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }


        /// <summary>
        /// Creates the shared tooltip once and leaves it closed. Later calls keep the existing
        /// instance and its settings.
        /// </summary>
        public static void InitSmallTooltip()
        {
            try
            {
                // Must use InitSmallTooltip before use it.
                if (Var.SmallTooltip == null)
                {
                    Var.SmallTooltip = new ToolTip();
                    // MousePoint placement with a zero rectangle puts the tooltip 20 px right of
                    // and 30 px below the pointer.
                    Var.SmallTooltip.Placement = System.Windows.Controls.Primitives.PlacementMode.MousePoint;
                    Var.SmallTooltip.PlacementRectangle = new Rect(0, 0, 0, 0);
                    Var.SmallTooltip.HorizontalOffset = 20;
                    Var.SmallTooltip.VerticalOffset = 30;
                    Var.SmallTooltip.MinWidth = 100;
                    Var.SmallTooltip.IsOpen = false;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }


        // Important helper function , used to load data to Combobox
        public static void cboLoadFromDB(ComboBox cbo, string strSql, bool blnAddVoidItem = true,bool blnNeedShowDefaultValue=false,int intShowingIndex=0)
        {
            try
            {
                // The connection is closed before and after loading, so this helper never leaves a
                // reader or connection open for the caller.
                MysqlClass.CloseCnn();
                System.Data.DataTable dt = new System.Data.DataTable();
                dt = MysqlClass.GetDataTable(strSql);

                // The blank row is inserted at position 0 with every column DBNull, giving an
                // empty first choice.
                if (blnAddVoidItem)
                {
                    System.Data.DataRow dr = dt.NewRow();
                    dt.Rows.InsertAt(dr, 0);
                }

                // Binding to the DefaultView shows rows through the view; display and value paths
                // come from the combo's own settings.
                cbo.ItemsSource = dt.DefaultView;

                // A selection is only forced when asked; otherwise the combo keeps whatever the
                // new ItemsSource gives it.
                if (blnNeedShowDefaultValue)
                {
                    // An index at or beyond the item count, or an empty list, falls back to index
                    // 0.
                    if (cbo.Items.Count > 0 && intShowingIndex < cbo.Items.Count)
                    {
                        cbo.SelectedIndex = intShowingIndex;
                    }
                    else
                    {
                        cbo.SelectedIndex = 0;
                    }
                }


            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // Runs even after a failure, so the shared connection is released on every path.
                MysqlClass.CloseCnn();
            }
        }


        /// <summary>
        /// Counts warehouses with is_valid = 1 and returns 0 when the query fails or the result
        /// does not parse.
        /// </summary>
        public static int GetTotalWarehouse()
        {
            int intTotal = 0;

            try
            {
                intTotal = int.Parse(MysqlClass.GetOneFieldValue("select count(*) as total from warehouse where is_valid=1 "));
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return intTotal;
        }


        /// <summary>
        /// Rebuilds the shared Var.glstWarehouse list with the owner's warehouses in warehouse_id
        /// order. It must run before GetWarehouseID.
        /// </summary>
        public static void LoadWarehouseFromDB()
        {
            MySql.Data.MySqlClient.MySqlDataReader rs = null;

            try
            {

                // The list is emptied first, so repeated loads do not stack duplicates.
                if (Var.glstWarehouse.Count > 0)
                {
                    Var.glstWarehouse.Clear();
                }

                rs = new MySql.Data.MySqlClient.MySqlCommand("select * from warehouse where owner_id=" + Var.gstrOwnerID + " order by warehouse_id", MysqlClass.Connection).ExecuteReader();
                while (rs.Read())
                {
                    WarehouseClass aMethod;
                    aMethod = new WarehouseClass();
                    aMethod.WarehouseID = rs["warehouse_id"].ToString();
                    aMethod.WarehouseName = rs["warehouse_name"].ToString();
                    Var.glstWarehouse.Add(aMethod);
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (rs != null)
                {
                    if (rs.IsClosed == false)
                    {
                        rs.Close();
                        rs = null;
                    }
                }
            }

        }


        /// <summary>
        /// Finds a warehouse id by exact, case-sensitive name in Var.glstWarehouse; the first match
        /// wins, and null means no match.
        /// </summary>
        public static string GetWarehouseID(string strWarehouseName)
        {
            int i;
            string strValue = null;

            try
            {
                for (i = 0; i < Var.glstWarehouse.Count; i++)
                {
                    // string.Compare with no options compares by the current culture and treats
                    // case as different.
                    if (string.Compare(strWarehouseName, Var.glstWarehouse[i].WarehouseName) == 0)
                    {
                        strValue = Var.glstWarehouse[i].WarehouseID;
                        break;
                    }
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return strValue;
        }


        /// <summary>
        /// Creates the two IniFile objects once, relative to the application base directory. Later
        /// calls keep the existing ones.
        /// </summary>
        public static void InitINIFile()
        {
            try
            {
                if (Var.giniConfig == null)
                {
                    // AppDomain BaseDirectory ends with a path separator, so the relative path is
                    // appended directly.
                    Var.giniConfig = new IniFile(AppDomain.CurrentDomain.BaseDirectory.ToString() + "Resources\\Config\\config.ini");
                }
                if (Var.giniLocalConfig == null)
                {
                    Var.giniLocalConfig = new IniFile(AppDomain.CurrentDomain.BaseDirectory.ToString() + "Local\\local_config.ini");
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }


        /// <summary>
        /// Builds the next voucher number for a voucher type as the owner's prefix, then the date
        /// part, a dot and a running count. When asked, it also records the count so the next call
        /// gets a higher one. Returns "" for an unknown type and null after a failure.
        /// </summary>
        public static string GetNewVoucherNo(int intVoucherType, bool blnNeedUpdateMaxNoOnDB = true, bool blnIsReturn = false)
        {
            string strVoucherNo = null;
            string strChar;
            string strTimePart;
            string strCountDB;
            string strCount = "-1";
            string strTodaySql;

            try
            {
                // Each voucher type maps to a column of voucher_no_start_letter; types 3 and 12
                // pick a separate column when blnIsReturn is set.
                switch (intVoucherType)
                {
                    case 5:
                        strChar = "sq";
                        break;
                    case 3:
                        if (blnIsReturn)
                        {
                            strChar = "sale_bill_return";
                        }
                        else
                        {
                            strChar = "sale_bill";
                        }
                        break;
                    case 2:
                        strChar = "sale_order";
                        break;
                    case 20:
                        strChar = "receipt";
                        break;
                    case 21:
                        strChar = "payment_bill";
                        break;
                    case 12:
                        if (blnIsReturn)
                        {
                            strChar = "pi_return";
                        }
                        else
                        {
                            strChar = "pi";
                        }
                        break;

                    case 10:
                        strChar = "po";
                        break;
                    case 24:
                        strChar = "expense";
                        break;
                    case 25:
                        strChar = "income";
                        break;
                    case 30:
                        strChar = "goods_transfer";
                        break;
                    case 31:
                        strChar = "stock_count";
                        break;
                    case 14:
                        strChar = "internal_stockin";
                        break;
                    case 15:
                        strChar = "internal_stockout";
                        break;
                    // An unlisted type returns "" directly, before any query runs.
                    default:
                        return "";
                }

                // The prefix is the value in the selected column of the owner's first
                // voucher_no_start_letter row.
                strTodaySql = MysqlClass.GetOneFieldValue("select " + strChar + " from voucher_no_start_letter where owner_id=" + Var.gstrOwnerID + "  limit 0,1");
                // The date part is year, then two-digit month, then two-digit day, so month 3 and
                // day 7 become 03 and 07.
                strTimePart = DateTime.Now.Year.ToString() + string.Format("{0:D2}", int.Parse(DateTime.Now.Month.ToString())) + string.Format("{0:D2}", int.Parse(DateTime.Now.Day.ToString()));

                if (Var.gSysParas.VoucherNoIncludeTime)
                {
                    // With VoucherNoIncludeTime, two-digit hour (24-hour) and minute are appended.
                    strTimePart = strTimePart + string.Format("{0:D2}", int.Parse(DateTime.Now.Hour.ToString())) + string.Format("{0:D2}", int.Parse(DateTime.Now.Minute.ToString()));
                }

                // The count is the highest max_no stored for this type, owner and current year, so
                // numbering starts again at 1 each calendar year.
                strCountDB = MysqlClass.GetOneFieldValue("select max(max_no) as max_value from voucher_no where voucher_type_id=" + intVoucherType.ToString() + " and owner_id=" + Var.gstrOwnerID + " and year_of_voucher=" + DateTime.Now.Year.ToString());
                if (strCountDB == null || strCountDB.Length == 0)
                {
                    strCountDB = "1";
                }
                else
                {
                    strCountDB = (int.Parse(strCountDB) + 1).ToString();
                }

                // Without the insert, the number is only a preview; the next call returns the same
                // count until one is recorded.
                if (blnNeedUpdateMaxNoOnDB)
                {
                    // With no logged-in user, -1 is stored as the user id.
                    if (Var.gUser != null)
                    {
                        strCount = Var.gUser.UserID.ToString();
                    }

                    MysqlClass.ExecuteSQL("insert into voucher_no(voucher_type_id,owner_id,year_of_voucher,max_no,user_id) values(" + intVoucherType.ToString() + "," + Var.gstrOwnerID + "," + DateTime.Now.Year.ToString() + "," + strCountDB + "," + strCount + ")");
                }


                // For example, a prefix P, a date part of eight digits and a stored maximum of 41
                // give P, then those digits, then ".42".
                strVoucherNo = strTodaySql + strTimePart + "." + strCountDB;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return strVoucherNo;
        }


        /// <summary>
        /// Reports whether an expired online trial has reached its daily voucher limit for the
        /// given table. It counts the owner's rows created today and compares the count with
        /// owner.restricted_qty_of_voucher. It is always false outside that state.
        /// </summary>
        public static bool IsOverRestrictedQtyOfVoucher(string strTableName, bool blnShowMsg = true)
        {
            string strTotal;
            string strMaxValue;
            bool blnValue = false;

            try
            {
                // Both flags must be set; otherwise the limit does not apply.
                if (Var.gblnIsUsingOnlineTrial && Var.gblnHasExpired)
                {
                    // Rows are matched by the day of created_datetime, using the date text from
                    // PblFunction.FormatDate for today.
                    strTotal = MysqlClass.GetOneFieldValue("select count(*) as total from " + strTableName + " where owner_id=" + Var.gstrOwnerID + " and DATE_FORMAT(created_datetime,'%Y-%m-%d') =" + PblFunction.SngQuote(PblFunction.FormatDate(DateTime.Now)));
                    if (strTotal != null && strTotal.Length > 0)
                    {
                        strMaxValue = MysqlClass.GetOneFieldValue("select restricted_qty_of_voucher from owner  where owner_id=" + Var.gstrOwnerID);                        
                        // The limit is reached at equality. For example, with a limit of 5, the
                        // fifth voucher of the day already makes this true.
                        if (int.Parse(strTotal) >= int.Parse(strMaxValue))
                        {
                            blnValue = true;
                            if (blnShowMsg)
                            {
                                // The "?" in the localized message is replaced with the limit.
                                MessageBox.Show(PblFunction.ReadTextFromLanguage("30207").Replace("?", strMaxValue));
                            }
                        }
                    }
                }
                else
                {
                    return blnValue;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return blnValue;
        }


        /// <summary>
        /// Same check as IsOverRestrictedQtyOfVoucher, but it counts all of the owner's rows in the
        /// table regardless of date, against owner.restricted_qty_of_others.
        /// </summary>
        public static bool IsOverRestrictedQtyOfOthers(string strTableName, bool blnShowMsg = true)
        {
            string strTotal;
            string strSql;
            string strMaxValue;
            bool blnValue = false;

            try
            {
                if (Var.gblnIsUsingOnlineTrial && Var.gblnHasExpired)
                {
                    strSql = "select count(*) as total from  " + strTableName + " where owner_id=" + Var.gstrOwnerID + "";
                   
                    // For goods, only rows with is_valid = 1 count towards the limit.
                    if (strTableName.Equals("goods") )
                    {
                        strSql = strSql + " and is_valid=1 ";
                    }

                    strTotal = MysqlClass.GetOneFieldValue(strSql);
                    if (strTotal != null && strTotal.Length > 0)
                    {
                        strSql = "select restricted_qty_of_others from owner  where owner_id=" + Var.gstrOwnerID;
                       
                        strMaxValue = MysqlClass.GetOneFieldValue(strSql);
                        // As with vouchers, reaching the limit exactly returns true.
                        if (int.Parse(strTotal) >= int.Parse(strMaxValue))
                        {
                            blnValue = true;

                            if (blnShowMsg)
                            {
                                MessageBox.Show(PblFunction.ReadTextFromLanguage("30207").Replace("?", strMaxValue));
                            }
                        }
                    }

                }
                else
                {
                    return blnValue;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return blnValue;
        }

        /// <summary>
        /// Scrolls a grid so the row at intIndex comes into view. It does nothing when a row
        /// container already exists for that index.
        /// </summary>
        public static void DatagridScrollIntoRow(DataGrid grd, int intIndex)
        {
            try
            {
                // This will update the layout, but sometimes doesn't adjust to right position
                if (grd.ItemContainerGenerator.ContainerFromIndex(intIndex) == null)
                {
                   // Updating the layout first lets ScrollIntoView work with current measurements;
                   // an index outside Items throws and ends in the MessageBox.
                   grd.UpdateLayout();
                   grd.ScrollIntoView(grd.Items[intIndex]);               
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }


        /// <summary>
        /// Picks a top offset in pixels from the primary screen height: 100 for 1080 or more, 7%
        /// for 900 to 1079 and 5% below that.
        /// </summary>
        public static double GetTopForLayout()
        {
            double dblTop = 100 ;

            try
            {
                double dblState=SystemParameters.PrimaryScreenHeight;
                // For example, a height of 900 gives 63, and 768 gives 38.4, rounded to 38.
                if (dblState >= 1080)
                {
                    dblTop = 100;
                }
                else if (dblState >= 900)
                {
                    dblTop = Math.Round(dblState * 0.07, 0);
                }
                else
                {
                    dblTop = Math.Round(dblState * 0.05, 0);
                }
                
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return dblTop;

        }


        /// <summary>
        /// Reports whether any money_io row references the given settlement account id; one match
        /// is enough.
        /// </summary>
        public static bool IsUsedSA(string strID)
        {
            bool blnValue = false;

            try
            {
                // limit 0,1 stops the query after the first matching row, since only existence
                // matters.
                if (MysqlClass.ExistedData("select * from money_io where settlement_account_id= " + strID + "  limit 0,1"))
                {
                    blnValue = true;
                    return blnValue;
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return blnValue;
        }

    }
}
