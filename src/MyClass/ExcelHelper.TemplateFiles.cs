/*
 * Prepares Excel import templates and handles the file dialogs around them. DownloadExcelTemplate
 * gets a file name from GetImportTemplateName, opens that template through Excel COM, and lets
 * ModifyTemplateBeforeDownload write price level names from MySQL into it. It then saves a temp
 * copy, asks the user where to save, copies the file there and reopens it in a visible Excel
 * window. KillProcess ends the Excel process when that sequence fails or is cancelled. The other
 * methods replace text in a sheet, check that Excel can be created, and show save or open dialogs.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Runtime.InteropServices;
using Excel =Microsoft.Office.Interop.Excel;
using System.Diagnostics;

using MySql.Data.MySqlClient;
using Microsoft.Win32;

namespace seltalor.MyClass
{
    partial class ExcelHelper
    {
        /// <summary>
        /// 替换excel中的字符串.
        /// </summary>		
        /// <param name="oSheet">Worksheet工作表对象.</param>
        /// <param name="strOld">旧字符串.</param>
        /// <param name="strNew">新字符串.</param>
        private static void RepalceAllStrOnExcel(Excel.Worksheet oSheet, string strOld, string strNew,
            bool blnReplaceAll = false)
        {
            string objOldValue = "";
            try
            {
                object objMiss = System.Reflection.Missing.Value;
                strOld = strOld.Trim();
                // The old text is trimmed first, so an empty or all-space search string returns
                // without touching the sheet; the new text is trimmed as well.
                if (strOld.Length <= 0)return;

                strNew = strNew.Trim(); // 去掉前后空格.
                Excel.Range rg1 = oSheet.Cells.Find(strOld, Type.Missing,
                                             Type.Missing, Type.Missing, Type.Missing, Excel.XlSearchDirection.xlNext,
                                             Type.Missing, Type.Missing, Type.Missing);
                // Without blnReplaceAll only the first match is replaced. FindNext continues from
                // the cell just changed; it comes back to the first cell only when the new text
                // still holds the old one, and then every match has been replaced once.
                int intFirstRow = rg1 == null ? 0 : rg1.Row;
                int intFirstColumn = rg1 == null ? 0 : rg1.Column;
                while (rg1 != null)
                {
                    objOldValue = rg1.Value2.ToString();
                    objOldValue = objOldValue.Replace(strOld, strNew);
                    rg1.Value2 = objOldValue;
                    rg1 = oSheet.Cells.FindNext(rg1); // 继续下一个查找. 
                    if (!blnReplaceAll) break;
                    if (rg1 != null && rg1.Row == intFirstRow && rg1.Column == intFirstColumn) break;
                }
            }
            catch (Exception error)
            {
                // Errors are only shown in a message box and are not rethrown, so the caller
                // cannot tell that a replacement stopped partway.
                MessageBox.Show(error.Message);
            }
        }

        /// <summary>
        /// 关闭Excel的唯一方法，只能按照Process来进行Kill.
        /// </summary>
        public static void KillProcess(Excel.Application oExcel)
        {
            int id = 0;
            // The Excel window handle is the only link used to the process:
            // GetWindowThreadProcessId maps that window to the id of the process that owns it.
            IntPtr t = new IntPtr(oExcel.Hwnd);
            Process p = null;
            try
            {
                GetWindowThreadProcessId(t, out id);
                p = Process.GetProcessById(id);
                if (p != null)
                {
                    // Kill ends the whole Excel process, so every workbook open in that instance
                    // closes without saving.
                    p.Kill();
                    p.Dispose();
                }
            }
            catch (Exception)
            {
                // ignored
            }
        }

        /// <summary>
        /// 修改下载前的模板
        /// </summary>
        private static void ModifyTemplateBeforeDownload(int intTemplateTypeID, Excel.Range oRange, Excel.Worksheet oSheet)
        {
            MySqlDataReader drd = null;
            object objMisValue = System.Reflection.Missing.Value;
            try
            {
                // CloseCnn is called here and again in the finally block, so the connection is
                // handled the same way whichever path the method takes.
                MysqlClass.CloseCnn();

                //客户底部显示价格
                if (intTemplateTypeID == 1)
                {
                    // Only template type 1 is changed; every other type is saved unchanged. Rows
                    // are read in price_level_id order, so the header order follows that id.
                    MySqlCommand cmd = new MySqlCommand("select * from customer_price_level where is_enabled=1 and owner_id=@owner_id order by price_level_id",
                        MysqlClass.Connection);
                    cmd.Parameters.AddWithValue("@owner_id", Var.gstrOwnerID);
                    drd = cmd.ExecuteReader();
                    int intRow = 1;
                    // Column 24 is counted from the left edge of the used range, so it is X only
                    // when the used range starts in column A. Example: three enabled levels go
                    // into X1, Y1 and Z1.
                    int intCol = 24; //X列
                    while (drd.Read())
                    {
                        oRange.Cells[intRow, intCol].Value2 = drd["price_level_name"].ToString();
                        intCol = intCol + 1;
                    }
                    //把X:AF列隐藏起来
                    oSheet.Range["X:AF", objMisValue].EntireColumn.Hidden = true;
                }
            }
            catch (Exception error)
            {
                MessageBox.Show(error.Message);
            }
            finally
            {
                // The reader is closed before the connection is closed again below.
                if (drd != null)
                {
                    if (!drd.IsClosed)
                    {
                        drd.Close();
                    }
                    drd = null;
                }
                MysqlClass.CloseCnn();
            }
        }

        /// <summary>
        /// 判断本机上是否安装了MS OFFICE EXCEL
        /// </summary>
        public static bool HasInstalledMsOffice()
        {
            bool blnIsInstalled = false;
            object oXlApp = null;
            try
            {
                // The ProgID lookup returns null when Excel is not registered on this machine,
                // which the next check reports with message 30200.
                Type objAppType = Type.GetTypeFromProgID("Excel.Application");
                if (objAppType == null)
                {
                    MessageBox.Show(PblFunction.ReadTextFromLanguage("30200"));
                    return false;
                }
                // 创建Excel实例
                oXlApp = Activator.CreateInstance(objAppType);
                if (oXlApp == null)
                {
                    MessageBox.Show(PblFunction.ReadTextFromLanguage("30201"));
                    return false;
                }

                // Version is read by late binding because oXlApp is typed as object. Example:
                // "16.0" becomes 16.0, which passes the 11.0 check below.
                double douExcelVer = Convert.ToDouble(
                    oXlApp.GetType().InvokeMember("Version", 
                    System.Reflection.BindingFlags.GetProperty, null, oXlApp, null).ToString());
                if (douExcelVer == 0)
                {
                    MessageBox.Show(PblFunction.ReadTextFromLanguage("30201"));
                    return false;
                }
                // 判断是否安装了OFFICE
                if (douExcelVer >= 11.0) // OFFICE 2003及以上版本
                {
                    blnIsInstalled = true;
                }
                else // OFFICE 2003以下版本
                {
                    MessageBox.Show(PblFunction.ReadTextFromLanguage("30202"));
                    return false;
                }
            }
            catch (Exception error)
            {
                // If anything throws, blnIsInstalled is still false, so the method returns false
                // after showing the message.
                MessageBox.Show(error.Message);
            }
            finally
            {
                // Dropping the reference and forcing a collection lets the runtime release its COM
                // wrapper for the Excel instance.
                oXlApp = null;
                GC.Collect();
            }
            return blnIsInstalled;
        }

        /// <summary>
        /// 按导入模板的类型获取模板文件名.
        /// </summary>
        public static string GetImportTemplateName(int intTemplateImportTypeID)
        {
            string strFileName = null;
            try
            {
                // Language id 0 selects the Chinese file names; any other id selects the English
                // ones. The names must match the files in the template folder.
                if (Var.gintCurLanguageID == 0) //中文版
                {
                    switch (intTemplateImportTypeID)
                    {
                        case 1: //客户导入模板
                            strFileName = "客户导入模板.xlsx";
                            break;
                        case 2: //供应商导入模板
                            strFileName = "供应商导入模板.xlsx";
                            break;
                        case 3: //客户专属价导入模板
                            strFileName = "客户专属价导入模板.xlsx";
                            break;
                        case 4: //商品资料导入模板
                            strFileName = "商品资料导入模板.xlsx";
                            break;
                        // An unknown type shows message 30203 and returns null, and
                        // DownloadExcelTemplate stops when it gets null.
                        default: //模板类型不知道
                            MessageBox.Show(PblFunction.ReadTextFromLanguage("30203"));
                            return null;
                    }
                }
                else //其它语言版
                {
                    switch (intTemplateImportTypeID)
                    {
                        case 1: //客户导入模板
                            strFileName = "template_customer_import.xlsx";
                            break;
                        case 2: //供应商导入模板
                            strFileName = "template_supplier_import.xlsx";
                            break;
                        case 3: //客户专属价导入模板
                            strFileName = "template_personalised_price_import.xlsx";
                            break;
                        case 4: //商品资料导入模板
                            strFileName = "template_goods_import.xlsx";
                            break;
                        default: //模板类型不知道
                            MessageBox.Show(PblFunction.ReadTextFromLanguage("30203"));
                            return null;
                    }
                }
                
            }
            catch (Exception error)
            {
                MessageBox.Show(error.Message);
            }
            return strFileName;
        }

        /// <summary>
        /// 下载Excel模板
        /// </summary>
        public static void DownloadExcelTemplate(int intTemplateTypeID)
        {
            Excel.Application oExcel = null;
            Excel.Sheets oSheets;
            Excel.Worksheet oSheet;
            Excel.Range oRange = null;
            string strFileName = null;
            string strPath = null;
            var blnIsInitOExcelSucceed = false;
            try
            {
                // The wait cursor is cleared in the finally block, which runs on every return
                // below as well.
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                strFileName = GetImportTemplateName(intTemplateTypeID);
                // Returning here still runs the finally block, but oExcel is null, so no process
                // is killed.
                if (strFileName == null) return;

                // The COM class is created from its CLSID and cast to Excel.Application.
                oExcel = (Excel.Application)Activator.CreateInstance(
                    Type.GetTypeFromCLSID(new Guid("00024500-0000-0000-C000-000000000046")));
                // Turning alerts off stops Excel from asking before SaveCopyAs overwrites an older
                // temp copy with the same name.
                oExcel.Application.DisplayAlerts = false;
                object objMiss = System.Reflection.Missing.Value;
                // The template path is the application base folder, then Resources\Template, then
                // the folder from GetPrintTemplateFolderName, then the file name.
                string path=AppDomain.CurrentDomain.BaseDirectory.ToString() + @"Resources\Template\" + GetPrintTemplateFolderName() + @"\" + strFileName;
                var oBook = (Excel._Workbook)(oExcel.Workbooks.Open(path,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing));
                oSheets = oBook.Worksheets;
                // Only the first worksheet is passed on for changes.
                oSheet = (Excel.Worksheet)oSheets.get_Item(1);
                oRange = oSheet.UsedRange;

                ModifyTemplateBeforeDownload(intTemplateTypeID, oRange, oSheet);

                // The edits are saved into a copy in the temp folder, so the template under
                // Resources stays as shipped. The file given to the user is copied from it, so it
                // carries the price level headers.
                string strTempPath = Path.Combine(Path.GetTempPath(), strFileName);
                oBook.SaveCopyAs(strTempPath);
                // The workbook is closed without saving, so the template file keeps what it
                // held, and Excel no longer holds it open.
                oBook.Close(false, objMiss, objMiss);
                oSheet = null;

                //使用保存文件对话框来确定最终保存的文件
                string strSFFileName = PblFunction.SeparateStr(strFileName, 0, '.') + PblFunction.GetCurTimeStr(false) + ".xlsx";
                SaveFileDialog sfd = new SaveFileDialog();
                sfd.Title = PblFunction.ReadTextFromLanguage("10543");
                sfd.FileName = strSFFileName;
                sfd.DefaultExt = ".xlsx";
                sfd.Filter = "Excel|*.xlsx";
                if (sfd.ShowDialog() == true)
                {
                    strPath = sfd.FileName.ToString(); // 获取文件的完整路径
                }
                else
                {
                    // Cancelling returns with blnIsInitOExcelSucceed still false, so the finally
                    // block kills the hidden Excel. The temp copy is left in place.
                    return;
                }

                // The third argument lets File.Copy replace a file the user chose to overwrite.
                File.Copy(strTempPath, strPath, true);
                // The saved copy is opened, not the temp file, so the user's edits go into the
                // file they chose.
                oExcel.Visible = true;
                oSheets = oExcel.Workbooks.Open(strPath,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                        Type.Missing, Type.Missing, Type.Missing, Type.Missing).Worksheets;
                oSheet = (Excel.Worksheet)oSheets.get_Item(1);
                // The flag is set only after the user's file is open. From then on Excel is left
                // running for the user; before this point, any exception or cancel ends it.
                blnIsInitOExcelSucceed = true;
            }
            catch (Exception error)
            {
                MessageBox.Show(error.Message);
            }
            finally
            {
                if (blnIsInitOExcelSucceed == false)
                {
                    if (oExcel != null)
                    {
                        KillProcess(oExcel);
                    }
                }
                // CloseCnn runs here too because ModifyTemplateBeforeDownload works with the
                // database.
                MysqlClass.CloseCnn();
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// 弹出保存Excel的对话框
        /// </summary>
        public static string SaveAsExcel(string strFileName, string strTitle = null)
        {
            //弹出文件保存对话框，供操作员选择在哪里保存文件.
            SaveFileDialog sfd = new SaveFileDialog();
            // A null title falls back to language text 30317; an empty string is kept as given.
            if (strTitle == null)
            {
                strTitle = PblFunction.ReadTextFromLanguage("30317");
            }
            sfd.Title = strTitle; 
            sfd.FileName = strFileName;
            sfd.DefaultExt = ".xlsx";
            sfd.Filter = "Excel|*.xlsx";
            // Returns the chosen full path, or null when the dialog is cancelled. This method has
            // no try block, so dialog errors reach the caller.
            if (sfd.ShowDialog() == true)
            {
                return sfd.FileName;
            }
            return null;
        }

        /// <summary>
        /// 弹出打开Excel的对话框
        /// </summary>
        public static string OpenExcelDialog()
        {
            string strFilePath = null;
            try
            {
                //弹出文件打开对话框，供操作员选择要打开的文件.
                OpenFileDialog ofd = new OpenFileDialog();
                ofd.Filter = "Excel|*.xlsx";
                // Only .xlsx files are offered, so older .xls workbooks cannot be picked here.
                if (ofd.ShowDialog() == true)
                {
                    strFilePath = ofd.FileName; // 获取文件的完整带有路径的名字
                }
            }
            catch (Exception error)
            {
                MessageBox.Show(error.Message);
            }
            // Null means the user cancelled or the dialog threw; callers cannot tell these two
            // cases apart.
            return strFilePath;
        }
    }
}
