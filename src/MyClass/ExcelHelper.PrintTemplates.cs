/*
 * Chooses and opens Excel print templates for the current UI language. GetPrintTemplateFolderName
 * maps the language ID to a template folder name. GetPrintTemplateName maps a document message ID
 * to a template file name. OpenPrintTemplate uses a file name such as one from
 * GetPrintTemplateName, copies that template to a timestamped backup, then opens the template
 * itself in a visible Excel instance. That Excel instance is left open for the user, and no handle
 * to it is returned.
 */
using Microsoft.Office.Interop.Excel;
using MySql.Data.MySqlClient;
using System;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace seltalor.MyClass
{
    partial class ExcelHelper
    {

        public static string GetPrintTemplateFolderName()
        {
            string strResult = null;
            try
            {
                // Language 0 and 777 get their own folders; every other ID falls through to the
                // English folder, so the result is one of three names unless the catch block runs,
                // in which case null is returned.
                if (Var.gintCurLanguageID == 0) //Chinese
                {
                    strResult = "PrintTemplate";
                }
                else if (Var.gintCurLanguageID == 777) //Traditional Chinese
                {
                    strResult = "PrintTemplateTraditionalChinese";
                }
                else  //Others
                {
                    strResult = "PrintTemplateEnglish";
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return strResult;
        }

        public static string GetPrintTemplateName(int intMsgID)
        {
            string strResult = null;
            try
            {
                // Only the seven listed IDs are mapped; any other ID leaves strResult null, so
                // callers must check for null before building a path. For example, 53 gives
                // "customer_statement.xlsx".
                switch (intMsgID)
                {
                    case 1: //Quotation
                        strResult = "price_quote.xlsx";
                        break;
                    case 10: //Sales
                        strResult = "bill_of_sale.xlsx";
                        break;
                    case 3: //Sales Order
                        strResult = "sales_order.xlsx";
                        break;
                    case 101: //Purchase Order
                        strResult = "purchase_order.xlsx";
                        break;
                    case 105: //Warehouse Receipt
                        strResult = "warehouse_receipt.xlsx";
                        break;
                    case 53: //Customer Statement
                        strResult = "customer_statement.xlsx";
                        break;
                    case 120: //Supplier Statement
                        strResult = "supplier_statement.xlsx";
                        break;
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return strResult;
        }

        public static bool OpenPrintTemplate(string strTemplateFileName)
        {
            Microsoft.Office.Interop.Excel.Application excelApp = null; //模板应用
            bool blnResult = false;

            try
            {                
                string strTemplateFilePath,strTemplateFolderName;
                // Templates live under <base directory>\Local\<language folder>\, and backups go
                // in its Backup subfolder.
                string strCurPath = AppDomain.CurrentDomain.BaseDirectory.ToString() + "Local\\";

                //设置模板的存放目录名
                if (Var.gintCurLanguageID == 0) //Chinese
                {
                    strTemplateFolderName = "PrintTemplate";
                }
                else if (Var.gintCurLanguageID == 777) //Traditional Chinese
                {
                    strTemplateFolderName = "PrintTemplateTraditionalChinese";
                }
                else  //Others
                {
                    strTemplateFolderName = "PrintTemplateEnglish";
                }

                strCurPath = strCurPath + strTemplateFolderName + "\\Backup\\"; //创建备份的路径

                // The backup folder is created on demand, so the File.Copy below does not fail on
                // first use.
                if (!Directory.Exists(strCurPath))
                {
                    Directory.CreateDirectory(strCurPath);
                }

                //模板的全路径
                strTemplateFilePath = AppDomain.CurrentDomain.BaseDirectory.ToString() + "Local\\" + strTemplateFolderName + "\\" + strTemplateFileName;

                if (!File.Exists(strTemplateFilePath))
                {
                    MessageBox.Show(PblFunction.ReadTextFromLanguage("30104") + "\n" + strTemplateFileName);
                    return false;
                }

                string strTmpName = PblFunction.GetCurTimeStr(true);
                //为每次输出备份一次Excel，文件名附加当前时间
                string strFileName = strTemplateFileName.Substring(0, strTemplateFileName.LastIndexOf(".")) + strTmpName + ".xlsx";
                string strBackupFileName = AppDomain.CurrentDomain.BaseDirectory.ToString() + "Local\\" + strTemplateFolderName + "\\Backup\\" + strFileName;
                // Passing true lets a copy with the same timestamp overwrite an earlier one
                // instead of throwing.
                File.Copy(strTemplateFilePath, strBackupFileName, true);

                excelApp = new Microsoft.Office.Interop.Excel.Application();
                // Turning off alerts suppresses Excel's prompt dialogs for this instance.
                excelApp.Application.DisplayAlerts = false;
                Object Nothing = System.Reflection.Missing.Value;

                // The template file is opened, not the backup copy.
                excelApp.Workbooks.Open(strTemplateFilePath, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                   Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                   Type.Missing, Type.Missing, Type.Missing);
                excelApp.Visible = true;
                blnResult = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                //如果异常则关闭 EXCEL
                if ((!blnResult) && (excelApp != null))
                {
                    ExcelHelper.KillProcess(excelApp);
                }
            }

            return blnResult;
        }

    }
}
