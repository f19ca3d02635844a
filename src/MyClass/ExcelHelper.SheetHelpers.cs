/*
 * Supports Excel-based import and printing by inserting customer or supplier contact rows,
 * preparing a timestamped temporary copy of a print template, finding a grid's header row in a
 * worksheet, renaming user-defined-field titles and adjusting row heights. Each method catches its
 * own exceptions and shows the message in a MessageBox rather than throwing.
 * SaveCustomerSupplierAddr and GetStartRowNoOfDataGrid report failure by returning -1, and
 * GetNewTempalteFile by returning null, so callers must check the result. Template files move from
 * Resources\Template to Local and then to Resources\Template\Temp, where the copy the caller works
 * on is made.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Excel = Microsoft.Office.Interop.Excel;
using MySql.Data.MySqlClient;

namespace seltalor.MyClass
{
    partial class ExcelHelper
    {
        /// <summary>
        /// 保存往来单位信息
        /// </summary>
        /// <returns></returns>
        private static int SaveCustomerSupplierAddr(MySqlTransaction transaction,
            string strCustomerSupplierID, string strContact, string strMobile,
            string strTel, string strWechat, string strEmail, string strAddr, string strRemark)
        {
            // Stays -1 if the insert throws; otherwise it takes the affected-row count from
            // ExecuteNonQuery, which is 1 for this single-row insert.
            int intRow = -1;
            try
            {
                MySqlCommand mySqlCommand = new MySqlCommand();
                string strSql = null;
                strSql = "insert customer_supplier_addr(customer_supplier_id,owner_id,contact,mobile,tel,wechat,email,address,remark) value(@customer_supplier_id,@owner_id,@contact,@mobile,@tel,@wechat,@email,@address,@remark)";

                mySqlCommand.CommandText = strSql;
                // Runs on the shared MysqlClass.Connection and the caller's transaction, so the
                // transaction must belong to that connection; this method never commits or rolls
                // back, which is left to the caller.
                mySqlCommand.Connection = MysqlClass.Connection;
                mySqlCommand.Transaction = transaction;

                mySqlCommand.Parameters.Add("@customer_supplier_id", MySqlDbType.Int32);
                mySqlCommand.Parameters.Add("@owner_id", MySqlDbType.Int32);
                mySqlCommand.Parameters.Add("@contact", MySqlDbType.String);
                mySqlCommand.Parameters.Add("@mobile", MySqlDbType.String);
                mySqlCommand.Parameters.Add("@tel", MySqlDbType.String);
                mySqlCommand.Parameters.Add("@wechat", MySqlDbType.String);
                mySqlCommand.Parameters.Add("@email", MySqlDbType.String);
                mySqlCommand.Parameters.Add("@address", MySqlDbType.String);
                mySqlCommand.Parameters.Add("@remark", MySqlDbType.String);

                // Values are assigned by index, so their order must match the Add calls above; the
                // owner ID always comes from Var.gstrOwnerID, not from the caller.
                mySqlCommand.Parameters[0].Value = strCustomerSupplierID;
                mySqlCommand.Parameters[1].Value = Var.gstrOwnerID;
                mySqlCommand.Parameters[2].Value = strContact;
                mySqlCommand.Parameters[3].Value = strMobile;
                mySqlCommand.Parameters[4].Value = strTel;
                mySqlCommand.Parameters[5].Value = strWechat;
                mySqlCommand.Parameters[6].Value = strEmail;
                mySqlCommand.Parameters[7].Value = strAddr;
                mySqlCommand.Parameters[8].Value = strRemark;


                intRow = mySqlCommand.ExecuteNonQuery();


            }
            catch (Exception ex)
            {
                // The error is swallowed after the message, and the caller sees -1 with its
                // transaction still open, so it decides whether to roll back.
                MessageBox.Show(ex.Message);
            }
            return intRow;
        }

        /// <summary>
        /// 获取新建的打印模板文件目录名
        /// </summary>
        /// <param name="strPrintTemplateFileName"></param>
        /// <returns></returns>
        private static string GetNewTempalteFile (string strPrintTemplateFileName)
        {
            string strCurPath;
            string strNewPath = null;
            string strSrcFileNamePath, strDesFileNamePath;
            string strNew = null;
            try
            {
                //有时需要对模板进行编辑，当前临时目录文件有可能被进程占用不允许复制文件，所以可以把文件重命名为含时间后
                //再复制以免被占用，返回临时目录的文件目录，使其运行成功.
                strCurPath = AppDomain.CurrentDomain.BaseDirectory.ToString()
                    + @"Resources\Template\Temp\";
                if (Directory.Exists(strCurPath) == false)
                {
                    Directory.CreateDirectory(strCurPath);
                }
                string strNewFileName = null;
                string strExc;
                // Appends a time string before the extension so each call yields a distinct temp
                // file, e.g. "Invoice.xls" becomes "Invoice" + time string + ".xls"; a name
                // without a dot makes Substring throw, and the method returns null.
                strNewFileName = strPrintTemplateFileName.Substring(0, strPrintTemplateFileName.LastIndexOf("."))
                    + PblFunction.GetCurTimeStr(true);
                strExc = PblFunction.SeparateStr(strPrintTemplateFileName, 1, '.');
                strNew = strNewFileName + "." + strExc;
                strNewPath = strCurPath + strNew;
                //源文件目录和文件名
                strSrcFileNamePath = AppDomain.CurrentDomain.BaseDirectory.ToString()
                    + "Local\\" + GetPrintTemplateFolderName() + "\\" + strPrintTemplateFileName;
                //如果当前local目录下没有文件，就拷贝一个文件到local目录下
                if (File.Exists(strSrcFileNamePath) == false)
                {
                    //Resources目录下有文件，可以拷贝一个文件到local目录下.
                    strDesFileNamePath = AppDomain.CurrentDomain.BaseDirectory.ToString()
                    + "Resources\\Template\\" +
                    GetPrintTemplateFolderName() + "\\" + strPrintTemplateFileName;
                    // The template is missing from both Local and Resources, so the user is told
                    // which file and nothing is copied.
                    if (File.Exists(strDesFileNamePath) == false)
                    {
                        MessageBox.Show(PblFunction.ReadTextFromLanguage("30104") + "\n" + strPrintTemplateFileName);
                        return null;
                    }
                    // Seeds Local from the bundled Resources copy, overwriting if needed;
                    // File.Copy throws if the Local template folder does not exist, which ends in
                    // the catch below.
                    File.Copy(strDesFileNamePath, strSrcFileNamePath, true);

                }
                //把local文件复制到临时目录.
                File.Copy(strSrcFileNamePath, strNewPath, true);
                // The caller gets the temp copy, so it can open or edit that file while the Local
                // file stays free to be copied again.
                return strNewPath;



            }
            catch (Exception erro)
            {
                MessageBox.Show(erro.Message);
            }
            return null;
        }




        /// <summary>
        /// 获取datagrid开始行位置
        /// </summary>
        /// <param name="oSheet"></param>
        /// <param name="intRowCount"></param>
        /// <param name="intColCount"></param>
        /// <param name="strFieldNameToFind"></param>
        /// <returns></returns>
        public static int GetStartRowNoOfDataGrid(Excel.Worksheet oSheet,
            int intRowCount, int intColCount, string strFieldNameToFind)
        {

            // Excel indices are 1-based. Rows are scanned top to bottom and columns left to right,
            // so the first match wins; e.g. if the field name sits in C5 and nowhere earlier, the
            // result is 5.
            int intRowNo = -1;
            int i, j;
            string strColNo;
            string strCellValue;
            object oMissingObject = System.Reflection.Missing.Value;
            try
            {
                //找到要查找的字段位置即datagrid开始的行，则返回退出.
                for (i = 1; i <= intRowCount; i++)
                {
                    for (j = 1; j <= intColCount; j++)
                    {
                        strColNo = NumberToExcelColLetter(j);
                        // Cells in hidden columns are skipped even when they hold the field name,
                        // so a header placed only in a hidden column is never found.
                        if (oSheet.get_Range(strColNo + ":" + strColNo, oMissingObject).EntireColumn.Hidden == false)
                        {
                            if (oSheet.Cells[i, j].Value2 != null)
                            {
                                strCellValue = oSheet.Cells[i, j].Value2.ToString().Trim();
                            }
                            else
                            {
                                strCellValue = null;
                            }

                            // Only the cell text is trimmed, and the match is exact and
                            // case-sensitive, so the search string must already be trimmed;
                            // numeric cells are compared through their ToString text.
                            if (strCellValue != null && strCellValue.Length > 0 && strCellValue.Equals(strFieldNameToFind))
                            {
                                intRowNo = i;
                                return intRowNo;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            // -1 means the name was not found in the given rows and columns, or that the scan
            // failed.
            return intRowNo;

        }



        /// <summary>
        /// 如果系统设置启用UDF，那么更新UDF标题
        /// </summary>
        /// <param name="oSheet"></param>

        private static void UpdateUDFTitle(Excel.Worksheet oSheet)
        {
            try
            {
                // The global switch must be on before any of the five per-field switches is
                // checked; each enabled field has its title placeholder replaced across the sheet
                // with its configured name.
                if (Var.gSysParas.EnabledGoodsUDF)
                {
                    if (Var.gSysParas.EnabledGoodsUDF1)
                    {
                        RepalceAllStrOnExcel(oSheet, FIELD_UDF1_TITLE, Var.gSysParas.GoodsUDFName1, false);
                    }
                    if (Var.gSysParas.EnabledGoodsUDF2)
                    {
                        RepalceAllStrOnExcel(oSheet, FIELD_UDF2_TITLE, Var.gSysParas.GoodsUDFName2, false);
                    }
                    if (Var.gSysParas.EnabledGoodsUDF3)
                    {
                        RepalceAllStrOnExcel(oSheet, FIELD_UDF3_TITLE, Var.gSysParas.GoodsUDFName3, false);
                    }
                    if (Var.gSysParas.EnabledGoodsUDF4)
                    {
                        RepalceAllStrOnExcel(oSheet, FIELD_UDF4_TITLE, Var.gSysParas.GoodsUDFName4, false);
                    }
                    if (Var.gSysParas.EnabledGoodsUDF5)
                    {
                        RepalceAllStrOnExcel(oSheet, FIELD_UDF5_TITLE, Var.gSysParas.GoodsUDFName5, false);
                    }
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// 设置自动行高
        /// </summary>
        /// <param name="oSheet"></param>
        /// <param name="intRow"></param>
        private static void SetAutoRowHeight(Excel.Worksheet oSheet, int intRow)
        {
            try
            {
                // AutoFit acts on the entire row even though the range is written as A to AZ.
                oSheet.get_Range("A" + intRow.ToString() + ":AZ" + intRow.ToString(), Type.Missing).EntireRow.AutoFit();
                // The height is read after AutoFit and one point is added, e.g. an autofit height
                // of 15 becomes 16, giving the text a little extra room.
                oSheet.get_Range("A" + intRow.ToString() + ":AZ" + intRow.ToString(), Type.Missing).RowHeight = oSheet.get_Range("A" + intRow.ToString() + ":AZ" + intRow.ToString(), Type.Missing).RowHeight + 1;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }
    }
}
