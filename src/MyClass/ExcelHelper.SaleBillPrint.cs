/*
 * Fills a sale-bill Excel template with one bill's data from MySQL, then prints it, shows a print
 * preview, or leaves it open as a saved copy. PrintSaleBill opens the workbook and finds the goods
 * row by its goods-name placeholder. For each stock_io line of the bill, it inserts a copy of that
 * placeholder row and overwrites the copy's placeholder cells with the line's values, then deletes
 * the leftover placeholder row. Owner and bill header placeholders are then replaced anywhere on
 * the sheet, and the workbook is saved before the print type picks the output. One reader variable
 * is reused for three queries on the shared MysqlClass connection, so each reader is closed before
 * the next command is executed.
 */
using System;
using System.Linq;
using MySql.Data.MySqlClient;

using System.Windows.Controls;
using System.Windows;
using System.Runtime.InteropServices;
using Excel = Microsoft.Office.Interop.Excel;
using System.Reflection;

namespace seltalor.MyClass
{
    internal partial class ExcelHelper
    {
      //销售开单 打印单据
        public static bool PrintSaleBill(string strBillID, int intPrintType, bool blnIsReturn, string strSaveFilePath = null) //intPrintType为1,则直接打印；为2则打开window预览对话框
        {
            // The Excel COM objects are declared outside the try so that the finally block can
            // release them whether or not filling the sheet succeeded.
            Excel.Application excel = null;
            Excel.Workbook workbook = null;
            Excel.Worksheet xlWorksheet = null;
            // Passed wherever an optional COM argument is skipped.
            object missing = System.Reflection.Missing.Value;
            // Reused in turn for the goods lines, the owner row and the bill header; it is reset
            // to null after each close so the finally block only closes a reader that is still
            // open.
            MySqlDataReader rdr = null;
            // Counts goods lines written so far; it is 1-based once the loop starts and serves
            // both as the printed serial number and for page-break timing.
            int i = 0;
            int j = 0;
            string strValue = null;
            // This default is replaced by the local config value before it is used.
            int intRows = 10; //打印单据中明细行数，默认为10
            // Only used when printing a return, to locate the title row.
            int intTempRowNo = 3;

            // Set once at least one goods line has been inserted, which means the placeholder row
            // is still below the data and must be removed.
            bool blnNeedDeleteBlankLine = false;
            // True when the bill has more lines than fit on one page; it only gates the manual
            // page breaks inside the loop.
            bool blnIsNeedShowCategory = false;
            string strCustomerID = null;

            string strTemplateFileUrl = null;
            string strColLetter;

            // Per-cell scratch strings, rebuilt for every line so that no value carries over from
            // the previous goods line.
            string strQty = "", strAmount = "", strQtyForBigUnit = "", strConversionRate = "";
            decimal decQtySmallUnit, decConversionRate;
            int intBigUnitQty;
            string strSmallUnitName, strBigUnitName;
            try
            {
                // Round-tripping through long normalises the ID before it is concatenated into the
                // SQL text, e.g. " 0042" becomes "42"; a non-numeric ID throws FormatException,
                // which the catch shows in a message box.
                strBillID = long.Parse(strBillID).ToString();

                // Save-as fills the caller's file in place instead of a fresh template copy.
                if (intPrintType == 3) //打印类型为另存为
                {
                    strTemplateFileUrl = strSaveFilePath;
                }
                else
                {
                    // Direct print and preview work on a new copy of the template, so the template
                    // itself keeps its placeholders.
                    strTemplateFileUrl = GetNewTempalteFile("bill_of_sale.xlsx"); //获取指定模板文件的url
                }

                // If no file can be resolved, the method returns false before any Excel instance
                // is created, so the finally block has nothing to release.
                if (strTemplateFileUrl == null)
                {
                    return false;
                }
                // Each call starts its own Excel instance; for preview and save-as that instance
                // stays open after the method returns.
                excel = new Excel.Application();
                workbook = excel.Workbooks.Open(strTemplateFileUrl, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
                // Sheet indexes are 1-based in the Excel object model, so this is the first sheet.
                xlWorksheet = workbook.Sheets[1];


                i = 0; //记录打印到excel中的数据行数
                // The last used row is the first used row plus the used row count minus one, e.g.
                // a used range starting at row 2 with 20 rows ends at row 21; the last column is
                // derived the same way.
                int intMaxRow = xlWorksheet.UsedRange.Row - 1 + xlWorksheet.UsedRange.Rows.Count;
                int intMaxCol = xlWorksheet.UsedRange.Column - 1 + xlWorksheet.UsedRange.Columns.Count;
                // The goods-name placeholder marks the template row that every inserted goods line
                // is copied from.
                int intStartRow = GetStartRowNoOfDataGrid(xlWorksheet, intMaxRow, intMaxCol, FIELD_GOODS_NAME); //模板中商品列表的开始行

                MysqlClass.CloseCnn();
                // Custom titles are applied before any rows are inserted, while the template
                // layout is still unchanged.
                UpdateUDFTitle(xlWorksheet); //1:更新报表自定义标题

                // Counts the bill's lines with the same filter as the main goods query; the count
                // only decides whether page breaks are needed.
                int intTotal = int.Parse(MysqlClass.GetOneFieldValue("select count(*) as total from stock_io  where voucher_id=" + strBillID + " and (voucher_type_id=3 or voucher_type_id=4) and owner_id=" + Var.gstrOwnerID));
                // Rows per page come from the "sb" section of the local config and default to 9.
                intRows = Var.giniLocalConfig.ReadInt("print_rows_of_goods_each_page", "sb", 9);
                // With 9 rows per page, a 12-line bill gets page breaks, while a bill of exactly 9
                // lines gets none.
                if (intTotal > intRows)
                    blnIsNeedShowCategory = true;
                else
                    blnIsNeedShowCategory = false;
                blnNeedDeleteBlankLine = false;

                //打印商品列表
                rdr = new MySqlCommand("select stock_io.*, ROUND(abs(stock_io.qty)," + Var.gSysParas.QtyDecimalPlaces + ") as qty_abs, "
                    + " ROUND(abs(stock_io.price_after_discount)," + Var.gSysParas.PriceDecimalPlaces + ") as price_after_discount_new, "
                    + " ROUND(abs(stock_io.amount)," + Var.gSysParas.AmountDecimalPlaces + ") as amount_new, "
                    + " unit.unit_name, "
                    + " goods.goods_code,goods.spec,brand.brand_name,goods.model,goods.goods_name, goods.barcode,goods.spec,goods_category.category_name, goods.udf1 as goods_udf1,goods.udf2 as goods_udf2,goods.udf3 as goods_udf3,goods.udf4 as goods_udf4,goods.udf5 as goods_udf5, warehouse.warehouse_name,goods_initial.location, goods.unit_conversion_rate,goods.enabled_double_units,tbl_big_unit.unit_name as big_unit_name "
                    + " from goods inner join stock_io on goods.goods_id=stock_io.goods_id "
                    + " left join unit on unit.unit_id=stock_io.unit_id "
                    + " left join unit as tbl_big_unit on tbl_big_unit.unit_id=goods.big_unit_id "
                    + " left join brand on brand.brand_id=goods.brand_id "
                    + " left join goods_category on goods_category.category_id=goods.category_id "
                    + " left join warehouse on warehouse.warehouse_id=stock_io.warehouse_id"
                    + " left join goods_initial on goods_initial.goods_id=stock_io.goods_id and goods_initial.warehouse_id=stock_io.warehouse_id "
                    + " where stock_io.voucher_id=" + strBillID + " and (stock_io.voucher_type_id=3 or stock_io.voucher_type_id=4) and stock_io.owner_id=" + Var.gstrOwnerID + " order by stock_io.row_id asc ", MysqlClass.Connection).ExecuteReader();
                // Lines arrive in row_id order; quantity, price and amount are already made
                // non-negative and rounded in SQL to the configured decimal places, so a return's
                // sign is added back below as text.
                while (rdr.Read())
                {
                    i++;
                    // The row at intStartRow is always the placeholder: inserting a copy of it
                    // shifts the original down one row, so the copy sits at intStartRow and the
                    // placeholder moves to intStartRow + 1.
                    Excel.Range rg1 = xlWorksheet.get_Range("A" + intStartRow, Missing.Value).EntireRow;
                    rg1.Insert(Excel.XlInsertShiftDirection.xlShiftDown, rg1.Copy(Type.Missing));      //插入新行，下面的行下移
                    // The flag only needs setting once; any inserted line means the placeholder is
                    // left behind.
                    if (!blnNeedDeleteBlankLine)
                        blnNeedDeleteBlankLine = true; //发现有商品，则需要在最后删掉那个Blank占位行


                    // Every used column of the new row is visited, because the template decides
                    // which fields appear and in which column.
                    for (j = 1; j <= intMaxCol; j++)//从头到尾扫描excel有数据的每一列
                    {
                        strColLetter = NumberToExcelColLetter(j);
                        //隐藏的列不处理
                        if (xlWorksheet.get_Range(strColLetter + ":" + strColLetter, missing).EntireColumn.Hidden == false)
                        {
                            // A cell whose text matches none of the field placeholders below keeps
                            // the text copied from the template.
                            if (xlWorksheet.Cells[intStartRow, j] != null && xlWorksheet.Cells[intStartRow, j].Value2 != null)
                            {//且有插入数据库对应字段的模板脚本
                                // Trimmed so that stray spaces around a placeholder in the
                                // template still match.
                                strValue = xlWorksheet.Cells[intStartRow, j].Value2.ToString().Trim();
                                //根据模板excel中的数据库导入字段来加载数据到excel中，
                                if (strValue.Length > 0)
                                {
                                    //begin: 商品信息区域
                                    if (strValue.Equals(FIELD_SN))//单据中的序号
                                        xlWorksheet.Cells[intStartRow, j].Value2 = i.ToString();
                                    else if (strValue.Equals(FIELD_GOODS_CODE))
                                        xlWorksheet.Cells[intStartRow, j].Value2 = rdr["goods_code"].ToString();
                                    else if (strValue.Equals(FIELD_BARCODE))
                                        xlWorksheet.Cells[intStartRow, j].Value2 = rdr["barcode"].ToString();
                                    else if (strValue.Equals(FIELD_BRAND))
                                        xlWorksheet.Cells[intStartRow, j].Value2 = rdr["brand_name"].ToString();
                                    else if (strValue.Equals(FIELD_GOODS_NAME))
                                        xlWorksheet.Cells[intStartRow, j].Value2 = rdr["goods_name"].ToString();
                                    else if (strValue.Equals(FIELD_MODEL))
                                        xlWorksheet.Cells[intStartRow, j].Value2 = rdr["model"].ToString();
                                    else if (strValue.Equals(FIELD_SPEC))
                                        xlWorksheet.Cells[intStartRow, j].Value2 = rdr["spec"].ToString();
                                    else if (strValue.Equals(FIELD_CATEGORY))
                                        xlWorksheet.Cells[intStartRow, j].Value2 = rdr["category_name"].ToString();
                                    else if (strValue.Equals(FIELD_WAREHOUSE))
                                        xlWorksheet.Cells[intStartRow, j].Value2 = rdr["warehouse_name"].ToString();
                                    else if (strValue.Equals(FIELD_UNIT))
                                        xlWorksheet.Cells[intStartRow, j].Value2 = rdr["unit_name"].ToString();
                                    else if (strValue.Equals(FIELD_QTY)) //商品数量
                                    {
                                        // For a return, a minus sign is prefixed to the text, e.g.
                                        // "5.00" becomes "-5.00"; sales keep the positive value.
                                        strQty = rdr["qty_abs"].ToString();
                                        if (blnIsReturn)
                                            strQty= "-" + strQty;
                                        xlWorksheet.Cells[intStartRow, j].Value2 = strQty;
                                    }
                                    else if (strValue.Equals(FIELD_UNIT_PRICE)) //销售单价
                                        xlWorksheet.Cells[intStartRow, j].Value2 = rdr["price_after_discount_new"].ToString();
                                    else if (strValue.Equals(FIELD_AMOUNT)) //销售金额
                                    {
                                        // The amount gets the same return-sign treatment as the
                                        // quantity.
                                        strAmount= rdr["amount_new"].ToString();
                                        if (blnIsReturn)
                                            strAmount = "-" + strAmount;

                                        xlWorksheet.Cells[intStartRow, j].Value2 = strAmount;
                                    }
                                    else if (strValue.Equals(FIELD_GOODS_LOCATION))
                                        xlWorksheet.Cells[intStartRow, j].Value2 = rdr["location"].ToString();
                                    else if (strValue.Equals(FIELD_QTY_FOR_BIG_UNIT)) //大单位数量
                                    {
                                        // Stays empty unless the line is recorded in the small
                                        // unit and the goods item has double units enabled.
                                        strQtyForBigUnit = "";
                                        if (int.Parse(rdr["is_small_unit"].ToString()) == 1 && int.Parse(rdr["enabled_double_units"].ToString()) == 1)
                                        {
                                            // Worked example: a small-unit quantity of 25 with a
                                            // conversion rate of 12 gives 2 big units with 1 left
                                            // over, shown as 2, the big unit name, 1, the small
                                            // unit name.
                                            decQtySmallUnit = Math.Abs(Math.Round(decimal.Parse(rdr["qty_small_unit"].ToString()), Var.gSysParas.QtyDecimalPlaces));
                                            decConversionRate = Math.Round(decimal.Parse(rdr["unit_conversion_rate"].ToString()), Var.gSysParas.ConversationRateDecimalPlaces);
                                            strSmallUnitName = rdr["unit_name"].ToString();
                                            strBigUnitName = rdr["big_unit_name"].ToString();
                                            // A zero rate leaves the cell empty instead of
                                            // dividing by zero.
                                            if (decConversionRate != 0)
                                            {
                                                // The cast truncates toward zero; the quantity is
                                                // non-negative here because of Math.Abs, so this is
                                                // the whole number of big units.
                                                intBigUnitQty = (int)(decQtySmallUnit / decConversionRate);
                                                strQtyForBigUnit = intBigUnitQty.ToString() + strBigUnitName;
                                                // The remainder is appended only when it is
                                                // non-zero, e.g. 24 with a rate of 12 prints just 2
                                                // and the big unit name.
                                                if (decQtySmallUnit % decConversionRate != 0)
                                                    strQtyForBigUnit = strQtyForBigUnit + Math.Round(decQtySmallUnit % decConversionRate, Var.gSysParas.QtyDecimalPlaces).ToString() + strSmallUnitName;
                                            }
                                        }
                                        // The cell is written even when the text is empty, so the
                                        // placeholder text never reaches the printout.
                                        xlWorksheet.Cells[intStartRow, j].Value2 = strQtyForBigUnit;
                                    }
                                    else if (strValue.Equals(FIELD_CONVERSION_RATE)) //换算率
                                    {
                                        // For double-unit goods this produces text such as 1, the
                                        // big unit name, "=", 12, and the line's unit name;
                                        // otherwise the placeholder is cleared with an empty
                                        // string.
                                        strConversionRate = "";
                                        if (int.Parse(rdr["enabled_double_units"].ToString()) == 1)
                                        {
                                            decConversionRate = Math.Round(decimal.Parse(rdr["unit_conversion_rate"].ToString()), Var.gSysParas.ConversationRateDecimalPlaces);
                                            strSmallUnitName = rdr["unit_name"].ToString();
                                            strBigUnitName = rdr["big_unit_name"].ToString();
                                            strConversionRate = "1" + strBigUnitName + "=" + decConversionRate.ToString() + strSmallUnitName;
                                        }
                                        xlWorksheet.Cells[intStartRow, j].Value2 = strConversionRate;
                                    }

                                    else if (strValue.Equals(FIELD_REMARK)) //备注
                                        xlWorksheet.Cells[intStartRow, j].Value2 = rdr["remark"].ToString();
                                    else if (strValue.Equals(FIELD_LENGTH)) //长
                                        xlWorksheet.Cells[intStartRow, j].Value2 = rdr["length"].ToString();
                                    else if (strValue.Equals(FIELD_WIDTH)) //宽
                                        xlWorksheet.Cells[intStartRow, j].Value2 = rdr["width"].ToString();
                                    else if (strValue.Equals(FIELD_HEIGHT)) //高
                                        xlWorksheet.Cells[intStartRow, j].Value2 = rdr["height"].ToString();


                                    else if (strValue.Equals(FIELD_UDF1))
                                        xlWorksheet.Cells[intStartRow, j].Value2 = rdr["goods_udf1"].ToString();
                                    else if (strValue.Equals(FIELD_UDF2))
                                        xlWorksheet.Cells[intStartRow, j].Value2 = rdr["goods_udf2"].ToString();
                                    else if (strValue.Equals(FIELD_UDF3))
                                        xlWorksheet.Cells[intStartRow, j].Value2 = rdr["goods_udf3"].ToString();
                                    else if (strValue.Equals(FIELD_UDF4))
                                        xlWorksheet.Cells[intStartRow, j].Value2 = rdr["goods_udf4"].ToString();
                                    else if (strValue.Equals(FIELD_UDF5))
                                        xlWorksheet.Cells[intStartRow, j].Value2 = rdr["goods_udf5"].ToString();
                                    //end: 商品信息区域
                                }
                            }
                        }
                    }//1: 结束一行
                    // Row height is adjusted only after all cells of the row hold their final
                    // values.
                    SetAutoRowHeight(xlWorksheet, intStartRow);

                    if (blnIsNeedShowCategory && i % intRows == 0)
                    {
                        xlWorksheet.HPageBreaks.Add(xlWorksheet.get_Range("A" + (intStartRow + 1), Type.Missing));
                    }
                    // Moves back onto the placeholder row, which the next insert copies again.
                    intStartRow++;

                }//2: 结束所有行

                // The goods reader has to be closed before the owner query runs on the same
                // connection, because a MySQL connection allows only one open reader at a time.
                if (rdr != null)
                {
                    if (!rdr.IsClosed)
                        rdr.Close();
                    rdr = null;
                }

                //delete the blank line
                if (blnNeedDeleteBlankLine)
                {
                    // After the loop, intStartRow points at the placeholder row. It is deleted
                    // only when lines were inserted, so a bill with no lines keeps the template
                    // placeholder row as it was.
                    xlWorksheet.Rows[intStartRow, missing].Delete(Excel.XlDeleteShiftDirection.xlShiftUp);
                }

                //1：替换公司信息
                rdr = new MySqlCommand("select * from owner where owner_id=" + Var.gstrOwnerID, MysqlClass.Connection).ExecuteReader();
                // If no owner row exists, the company placeholders stay on the sheet unchanged.
                if (rdr.Read())
                {
                    RepalceAllStrOnExcel(xlWorksheet, FIELD_COMPANY_NAME, rdr["owner_name"].ToString(), false);
                    RepalceAllStrOnExcel(xlWorksheet, FIELD_COMPANY_ADDRESS, rdr["address"].ToString(), false);
                    RepalceAllStrOnExcel(xlWorksheet, FIELD_COMPANY_MOBILE, rdr["mobile"].ToString(), false);
                    RepalceAllStrOnExcel(xlWorksheet, FIELD_COMPANY_TEL, rdr["tel"].ToString(), false);
                }
                // Closed for the same reason as before: the header query runs next on the same
                // connection.
                if (rdr != null)
                {
                    if (!rdr.IsClosed)
                        rdr.Close();
                    rdr = null;
                }
                //2: 替换客户信息
                rdr = new MySqlCommand("select sb.*,customer_supplier.cs_name as customer_name,user.fullname as salesman, DATE_FORMAT(sb.voucher_date,'%Y-%m-%d') as voucher_date_new , "
                    + " ROUND(sb.total_qty," + Var.gSysParas.QtyDecimalPlaces + ") as total_qty_new, "
                    + " ROUND(sb.total_amount," + Var.gSysParas.AmountDecimalPlaces + ") as total_amount_new, "
                    + " ROUND(sb.total_amount_after_discount," + Var.gSysParas.AmountDecimalPlaces + ") as total_amount_after_discount_new, "
                    + " ROUND(sb.this_collection," + Var.gSysParas.AmountDecimalPlaces + ") as this_collection_new, "
                    + " ROUND(total_amount_after_discount-this_collection," + Var.gSysParas.AmountDecimalPlaces + ") as this_debt, "
                    + " table_created_by.fullname as name_created_by, customer_supplier_addr.address as addr_new, customer_supplier_addr.contact as contact_new, customer_supplier_addr.mobile as mobile_new, customer_supplier_addr.tel as tel_new "
                    + " from sb "
                    + " left join customer_supplier on customer_supplier.row_id=sb.customer_id "
                    + " left join user on user.user_id=sb.sales_id "
                    + " left join user as table_created_by on table_created_by.user_id=sb.created_by "
                    + " left join customer_supplier_addr on customer_supplier_addr.address_id=sb.custeomer_address_id "
                    + " where sb.sbid=" + strBillID, MysqlClass.Connection).ExecuteReader();
                // Header query for the single bill: the customer address fields come from the
                // bill's chosen address, and this_debt is calculated in SQL as the discounted
                // total minus this collection.
                if (rdr.Read())
                {
                    RepalceAllStrOnExcel(xlWorksheet, FIELD_CUSTOMER_NAME, rdr["customer_name"].ToString(), false);
                    RepalceAllStrOnExcel(xlWorksheet, FIELD_CUSTOMER_ADDRESS, rdr["addr_new"].ToString(), false);
                    RepalceAllStrOnExcel(xlWorksheet, FIELD_CUSTOMER_CONTACT, rdr["contact_new"].ToString(), false);
                    RepalceAllStrOnExcel(xlWorksheet, FIELD_CUSTOMER_MOBILE, rdr["mobile_new"].ToString(), false);
                    RepalceAllStrOnExcel(xlWorksheet, FIELD_CUSTOMER_TEL, rdr["tel_new"].ToString(), false);
                    RepalceAllStrOnExcel(xlWorksheet, FIELD_VOUCHER_NO, rdr["voucher_no"].ToString(), false);
                    RepalceAllStrOnExcel(xlWorksheet, FIELD_VOUCHER_DATE, rdr["voucher_date_new"].ToString(), false);
                    RepalceAllStrOnExcel(xlWorksheet, FIELD_SALESMAN, rdr["salesman"].ToString(), false);
                    RepalceAllStrOnExcel(xlWorksheet, FIELD_TOTAL_QTY, rdr["total_qty_new"].ToString(), false);
                    RepalceAllStrOnExcel(xlWorksheet, FIELD_TOTAL_AMOUNT, rdr["total_amount_new"].ToString(), false);
                    RepalceAllStrOnExcel(xlWorksheet, FIELD_TOTAL_AMOUNT_DIS, rdr["total_amount_after_discount_new"].ToString(), false);
                    // Amount in words uses the discounted total; if that column is NULL, its text
                    // is empty and decimal.Parse throws, which ends filling and goes to the catch.
                    decimal decAmount= Math.Round(decimal.Parse(rdr["total_amount_after_discount_new"].ToString()), Var.gSysParas.AmountDecimalPlaces);
                    RepalceAllStrOnExcel(xlWorksheet, FIELD_AMOUNT_IN_WORDS, PblFunction.AmountInWords(decAmount), false);
                    RepalceAllStrOnExcel(xlWorksheet, FIELD_THIS_COLLECTION, rdr["this_collection_new"].ToString(), false);
                    RepalceAllStrOnExcel(xlWorksheet, FIELD_THIS_DEBT, rdr["this_debt"].ToString(), false);
                    // The customer ID is kept so the total due can be looked up after this reader
                    // is closed; it stays null if no bill header row was found.
                    strCustomerID = rdr["customer_id"].ToString();
                    RepalceAllStrOnExcel(xlWorksheet, FIELD_CREATED_BY, rdr["name_created_by"].ToString().Trim(), false);
                    RepalceAllStrOnExcel(xlWorksheet, FIELD_DESC, rdr["description"].ToString().Trim(), false);
                }
                if (rdr != null)
                {
                    if (!rdr.IsClosed)
                        rdr.Close();
                    rdr = null;
                }

                // Runs only after the header reader is closed, using the customer ID captured
                // above.
                RepalceAllStrOnExcel(xlWorksheet, FIELD_TOTAL_DEBT, CustomerClass.GetTotalDue(strCustomerID, null, null), false);


                // Only return bills change the title; for them, the quantity and amount already
                // carry the minus sign.
                if (blnIsReturn)
                {
                    //替换销售单标题
                    intTempRowNo = Var.giniLocalConfig.ReadInt("print_template_title_row_no", "sb", -1);
                    // A value of -1 means no title row is configured in the "sb" section, so the
                    // template title is kept.
                    if (intTempRowNo != -1)
                    {
                        object objCol1Cell = xlWorksheet.Cells[intTempRowNo, 1].Value2;
                        object objCol11Cell = xlWorksheet.Cells[intTempRowNo, 11].Value2;
                        // The title is replaced only when column A of that row has a value and
                        // column K is empty; otherwise the row is left as it is.
                        if ((objCol1Cell != null) && (objCol11Cell == null))
                        {
                            xlWorksheet.Cells[intTempRowNo, 1].Value2 = "销售退货单";
                        }
                    }
                }

                // Saves to whichever file was opened: the fresh template copy, or the caller's
                // file for save-as.
                workbook.Save(); //生成单据后，保存在脚本文件同目录下

                // A print type other than 1, 2 or 3 saves the file without producing output, and
                // the finally block then releases Excel.
                switch (intPrintType)
                {
                    case 3: //另存为
                        // Making Excel visible leaves the saved file open to the user; the finally
                        // block does not release a visible instance for this print type.
                        excel.Visible = true; //程序结束后，让excel文件保持可见
                        break;
                    case 2: //预览
                        excel.Visible = true;
                        // Print preview needs a visible Excel window; the instance is left open
                        // for the user afterwards.
                        excel.Dialogs[Excel.XlBuiltInDialog.xlDialogPrintPreview].Show(Type.Missing, Type.Missing,
                            Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                            Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                            Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                            Type.Missing, Type.Missing, Type.Missing);
                        break;
                    case 1: //直接打印
                        // The printer name comes from the "sb" config section; an empty value
                        // prints on Excel's default printer.
                        string printerfile = Var.giniLocalConfig.ReadString("active_printer", "sb", "");
                        if (printerfile.Length > 0)
                        {
                            workbook.PrintOut(Missing.Value, Missing.Value, Missing.Value, Missing.Value,
                                printerfile, Missing.Value, Missing.Value, Missing.Value);
                        }
                        else
                        {
                            workbook.PrintOut(Missing.Value, Missing.Value, Missing.Value, Missing.Value,
                                Missing.Value, Missing.Value, Missing.Value, Missing.Value);
                        }
                        break;
                }

            }
            catch (System.Exception ex)
            {
                // Any failure while filling or printing is reported to the user here, and cleanup
                // still runs in the finally block.
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // Covers an exception thrown while one of the readers was still open.
                if (rdr != null)
                {
                    if (!rdr.IsClosed)
                        rdr.Close();
                    rdr = null;
                }
                // Excel is released for direct printing, or when it was never made visible. For
                // preview and save-as, a visible Excel instance and its objects are left open for the user.
                if ((intPrintType != 3 && intPrintType != 2) || (excel != null && !excel.Visible))
                {
                    if (xlWorksheet != null)
                    {
                        // Releasing the worksheet's COM reference before the Excel instance is
                        // ended drops this method's hold on the sheet.
                        Marshal.ReleaseComObject(xlWorksheet);
                        xlWorksheet = null;
                    }
                    if (excel != null)
                    {
                        KillProcess(excel);
                    }
                }
            }
            return true;
        }
    }
}
