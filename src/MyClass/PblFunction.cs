/*
 * Static helpers for a WPF desktop app: switching and reading the UI language through the
 * application's merged resource dictionaries, formatting numbers and dates, spelling a money
 * amount in Chinese capital numerals, quoting strings for MySQL text, converting images between
 * byte arrays, WPF BitmapImage and GDI+ Bitmap, filling hour and minute combo boxes, and filtering
 * keyboard and text input for TextBoxes. LanguageChange writes the chosen language ID to the local
 * config under the "ge"/"default" key, and GetSoftwareName reads that same key.
 * ShowPicFromByteArray leaves its MemoryStream as the image's StreamSource, which
 * BitmapImageToByteArray later reads back. Many methods catch any exception, show its message in a
 * MessageBox and return null, false or the default.
 */
using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using MySql.Data.MySqlClient;
using System.IO;
using System.Windows.Media.Imaging;
using System.Globalization;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Xps;
using System.Drawing;
using System.Drawing.Printing;
using Drawing = System.Drawing;
using System.Drawing.Imaging;

namespace seltalor.MyClass
{
    /// <summary>
    /// Has only static members and keeps no state of its own, so it is always called through the
    /// class name.
    /// </summary>
    class PblFunction
    {
        /// <summary>
        /// 读取语言翻译
        /// </summary>
        public static string ReadTextFromLanguage(string strID)
        {
            string strValue = null;
            try
            {
                // The indexer also searches merged dictionaries, the last-merged first. A missing
                // key yields null. A non-string resource throws InvalidCastException, which is
                // caught, shown and turns into a null result.
                strValue = (string)Application.Current.Resources[strID];
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return strValue;
        }

        /// <summary>
        /// 获取软件名称
        /// </summary>
        public static string GetSoftwareName()
        {
            string strResult = null;
            try
            {
                // 0 and 777 select the two Chinese names. Any other value, including the 888
                // passed as the third argument, lands in the default branch. These are the same
                // IDs that LanguageChange maps to dictionaries.
                switch (Var.giniLocalConfig.ReadInt("ge", "default", 888))
                {
                    case 0:
                        strResult = "星辰进销存";
                        break;
                    case 777:
                        strResult = "星辰進銷存";
                        break;
                    default:
                        strResult = "jalleTia System";
                        break;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return strResult;
        }

        /// <summary>
        /// 更换语言
        /// </summary>
        public static bool LanguageChange(int intLanguageID)
        {

            string requestedCulture;
            bool blnResult = false;

            try
            {
                // The dictionaries are copied to a list so that the search below does not run over
                // the live collection that is changed right after it.
                List<ResourceDictionary> dictionaryList = new List<ResourceDictionary>();
                foreach (ResourceDictionary dictionary in Application.Current.Resources.MergedDictionaries)
                {
                    dictionaryList.Add(dictionary);
                }
                // 0 maps to the Simplified-Chinese dictionary, 777 to Traditional-Chinese and
                // anything else to English. The path must equal the dictionary's
                // Source.OriginalString exactly, because string.Equals is an ordinal,
                // case-sensitive comparison.
                switch (intLanguageID)
                {
                    case 0:
                        requestedCulture = "/seltalor;component/Resources/Language/Simplified-Chinese.xaml";
                        break;
                    case 777:
                        requestedCulture = "/seltalor;component/Resources/Language/Traditional-Chinese.xaml";
                        break;
                    default:
                        requestedCulture = "/seltalor;component/Resources/Language/English.xaml";
                        break;
                }
                ResourceDictionary resourceDictionary = dictionaryList.FirstOrDefault(
                    d => d.Source.OriginalString.Equals(requestedCulture));
                // Removing and re-adding moves the dictionary to the end of MergedDictionaries.
                // WPF looks up merged dictionaries from last to first, so its strings now override
                // the same keys in the other language dictionaries. Only a dictionary that is
                // already merged can be chosen; none is loaded here.
                Application.Current.Resources.MergedDictionaries.Remove(resourceDictionary);
                Application.Current.Resources.MergedDictionaries.Add(resourceDictionary);

                // Saving under "ge"/"default" is what GetSoftwareName reads, so the software name
                // follows the language chosen here.
                Var.gintCurLanguageID = intLanguageID;
                Var.giniLocalConfig.WriteInt("ge", "default", intLanguageID);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnResult;
        }

        /// <summary>
        /// 字符串三位变成一位，千位符显示
        /// </summary>
        public static string DieTausendstel(decimal decValue, int intDP)
        {
            string strResult = null;
            try
            {
                // Builds a format such as "{0:N2}" for intDP 2. Math.Round on a decimal rounds
                // half to even, so 1234.565 becomes 1234.56 and shows as "1,234.56" with the
                // current culture's group separator. A negative intDP or one above 28 throws,
                // which is caught and gives null.
                strResult = string.Format("{0:N" + intDP.ToString() + "}", Math.Round(decValue, intDP));
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return strResult;
        }
        /// <summary>
        /// 格式化日期返回yyyy-MM-dd类型的字符串
        /// </summary>
        /// <param name="oDT">日期值</param>
        public static string FormatDate(DateTime oDT)
        {
            string strResult = null;
            try
            {
                // '-' is a literal in custom formats, so the separators stay fixed whatever the
                // current culture is.
                strResult = string.Format("{0:yyyy-MM-dd}", oDT);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return strResult;
        }

        /// <summary>
        /// 格式化日期返回yyyy-MM-dd HH:mm:ss类型的字符串
        /// </summary>
        /// <param name="oDT">日期值</param>
        public static string FormatDateTime(DateTime oDT)
        {
            string strResult = null;
            try
            {
                // HH is the 24-hour clock. Each ':' is the current culture's time separator, not a
                // fixed colon.
                strResult = string.Format("{0:yyyy-MM-dd HH:mm:ss}", oDT);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return strResult;
        }

        /// <summary>
        /// 判断字符串是否为日期格式
        /// </summary>
        /// <returns>返回ture表示是日期类型，反之为不是日期类型</returns>
        public static bool IsDate(string strDate)
        {
            try
            {
                // Parses with the current culture and discards the value. Null, empty or
                // unparseable text gives false.
                DateTime.Parse(strDate);
                return true;
            }
            catch
            {
                return false;
            }
        }

        #region 自定义字符串转换成日期格式

        public static DateTime StrToDate(string str)
        {
            // A newly constructed DateTimeFormatInfo is culture-independent, so parsing does not
            // depend on the machine's settings. There is no catch here: unparseable text throws
            // FormatException to the caller, while a null string gives DateTime.MinValue.
            DateTimeFormatInfo format = new DateTimeFormatInfo();
            format.ShortDatePattern = "yyyy-MM-dd";
            return Convert.ToDateTime(str, format);
        }

        #endregion

        #region 当前日期时间，返回字符串
        /// <summary>
        /// 当前日期时间，返回字符串
        /// </summary>
        /// <returns>字符串</returns>
        public static string GetCurTimeStr(bool blnIncludedMS = true)
        {
            string strResult = null;
            try
            {
                // The result is a 4-digit year followed by two-digit month, day, hour (24-hour),
                // minute and second, which makes 14 characters.
                string strYear = DateTime.Now.Year.ToString();
                string strMonth = string.Format("{0:D2}", int.Parse(DateTime.Now.Month.ToString()));
                string strDay = string.Format("{0:D2}", int.Parse(DateTime.Now.Day.ToString()));
                string strHour = string.Format("{0:D2}", int.Parse(DateTime.Now.Hour.ToString()));
                string strMinute = string.Format("{0:D2}", int.Parse(DateTime.Now.Minute.ToString()));
                string strSecond = string.Format("{0:D2}", int.Parse(DateTime.Now.Second.ToString()));
                // D2 pads only to at least two digits, so 7 ms gives "07" but 345 ms gives "345".
                // With milliseconds included, the result is 16 or 17 characters long.
                string strMillisecond = string.Format("{0:D2}", int.Parse(DateTime.Now.Millisecond.ToString()));
                strResult = strYear + strMonth + strDay + strHour + strMinute + strSecond;
                if (blnIncludedMS)
                {
                    strResult = strResult + strMillisecond;
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return strResult;
        }
        #endregion

        #region 金额转大写

        /// <summary>
        /// 金额转成大写
        /// </summary>
        /// <param name="s">金额</param>
        /// <returns>大写金额字符串</returns>
        public static string AmountInWords(decimal s)
        {
            // Rounds half to even, so 0.125 becomes 0.12. Any amount that rounds to zero returns
            // "零元整".
            s = Math.Round(s, 2);
            bool isnag = false;
            if (s < 0)
                isnag = true;
            if (s == 0)
                return "零元整";
            else
            {
                string[] capUnit = new string[] { "零", "壹", "贰", "叁", "肆", "伍", "陆", "柒", "捌", "玖" };//汉字的数字
                // Indexed by scale, which starts at 1: index 1 is the cent unit, 2 the tenth unit,
                // 3 元, and 4 to 11 run through the higher places up to 亿. Index 0 is never
                // reached.
                string[] capDigit = new string[] { "", "分", "角", "元", "拾", "佰", "仟", "万", "拾", "佰", "仟", "亿" };//对应整数部分扩展单位
                // ls and lstr are parallel lists: each pattern in ls is replaced by the entry at
                // the same index in lstr. Order matters, because the cleanup loop always applies
                // the first pattern in ls that still occurs.
                List<string> ls = new List<string> { "零拾", "零佰", "零仟", "零万", "零亿", "亿万", "零元", "零零", "零角", "零分" };
                List<string> lstr = new List<string> { "零", "零", "零", "万", "亿", "亿", "元", "零", "", "" };
                // "整" is appended only when the rounded amount has no fractional part.
                string str = s % 1 == 0 ? "整" : "";
                string cny = "";
                // The amount is turned into a count of cents, so 100.50 becomes 10050. An amount
                // whose cent count exceeds the long range throws OverflowException here, and it is
                // not caught.
                long integer = (long)(Math.Abs(s) * 100);
                int scale = 1;
                while (integer != 0)
                {
                    // Digits are taken from the least significant end, each with its unit. 10050
                    // builds "壹佰零拾零元伍角零分".
                    cny = capUnit[integer % 10] + capDigit[scale] + cny;

                    integer = integer / 10;
                    // After 亿 (index 11), scale wraps to 4, so larger numbers reuse 拾 佰 仟 万 拾 佰 仟
                    // 亿.
                    scale = scale < capDigit.Length - 1 ? scale + 1 : 4;
                }
                // Every replacement is shorter than its pattern, so the loop ends. Trace: "零拾"→"零"
                // gives "壹佰零零元伍角零分"; "零元"→"元" applied twice gives "壹佰元伍角零分"; "零分" is removed,
                // leaving "壹佰元伍角".
                string tb = ls.Where(f => cny.Contains(f)).FirstOrDefault();
                while (tb != null)
                {

                    int findex = ls.IndexOf(tb);
                    cny = cny.Replace(ls[findex], lstr[findex]);
                    tb = ls.Where(f => cny.Contains(f)).FirstOrDefault();
                }
                // For 12, the loop turns "壹拾贰元零角零分" into "壹拾贰元", and adding "整" gives "壹拾贰元整".
                cny = cny == "" ? "" : cny + str;
                // The sign is added last, because the digits were built from Math.Abs.
                if (isnag)
                    cny = "负" + cny;
                return cny;
            }
        }
        #endregion

        #region 字符串分割
        /// <summary>
        /// 字符串分割
        /// </summary>
        /// <param name="strOriginal">原始字符串</param>
        /// <param name="intIndexOfStr">具体是以后第几个</param>
        /// <param name="charSeparator">以什么符号来分是，默认为"-"</param>
        public static string SeparateStr(string strOriginal, int intIndexOfStr, char charSeparator = '-')
        {
            string strResult = null;
            if (strOriginal == null)
            {
                return strResult;
            }
            string[] strReturn;

            // Split keeps empty segments. For "A-B-C", index 1 gives "B"; for "A--C", index 1
            // gives "". An index past the end gives null, and a negative index throws
            // IndexOutOfRangeException.
            strReturn = strOriginal.Split(charSeparator);
            if (intIndexOfStr > strReturn.Length - 1)
            {
                return null;
            }
            strResult = (strReturn[intIndexOfStr].ToString());
            return strResult;
        }
        #endregion

        #region 为SQL语句处理用

        public static string SngQuote(string str)
        {
            // Null is treated as empty and becomes ''. Otherwise the text is passed through
            // MySqlHelper.EscapeString and wrapped in single quotes for concatenation into SQL
            // text.
            return "'" + MySqlHelper.EscapeString(str ?? "") + "'";
        }
        public static string SqlLike(string str)
        {
            // Same as SngQuote, but the value is wrapped in % wildcards so a LIKE comparison
            // matches it anywhere in the column.
            return "'%" + MySqlHelper.EscapeString(str ?? "") + "%'";
        }

        #endregion

        #region 获取TreeView子项父节点项

        public static TreeViewItem GetParentTreeViewItem(TreeViewItem oSelectedItem)
        {
            // Walks item → items-host panel → ItemsPresenter → owning TreeViewItem. For a
            // top-level item, the last TemplatedParent is the TreeView, so the result is null. If
            // the panel is not a VirtualizingStackPanel, the first cast gives null and the member
            // access throws.
            return ((VisualTreeHelper.GetParent(oSelectedItem) as VirtualizingStackPanel)
                    .TemplatedParent as ItemsPresenter).TemplatedParent as TreeViewItem;
        }
        #endregion


        #region 把图片从二进制数据显示到image控件
        /// <summary>
        /// 把图片从二进制数据显示到image控件
        /// </summary>
        /// <param name="oImg">image控件</param>
        /// <param name="byteArray">图片的二进制数据</param>
        public static void ShowPicFromByteArray(System.Windows.Controls.Image oImg, byte[] byteArray)
        {
            MemoryStream mStream = null;
            BitmapImage bi = null;

            try
            {
                // The stream is not closed and stays as StreamSource. That is what lets
                // BitmapImageToByteArray read the bytes back later. A null array throws, which is
                // caught and shown, and the control keeps its old image.
                mStream = new MemoryStream(byteArray);
                bi = new BitmapImage();
                bi.BeginInit();
                bi.StreamSource = mStream;
                bi.EndInit();

                oImg.Source = bi;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        #endregion

        #region bitmapImage 转 Bmp
        /// <summary>
        /// bitmapImage 转 Bmp
        /// </summary>
        public static Drawing.Bitmap BitmapImageToBitmap(BitmapImage bitmapImage)
        {
            using (MemoryStream outStream = new MemoryStream())
            {
                // The WPF image is re-encoded as BMP into memory so that GDI+ can construct a
                // Bitmap from that stream.
                BmpBitmapEncoder enc = new BmpBitmapEncoder();
                enc.Frames.Add(BitmapFrame.Create(bitmapImage));
                enc.Save(outStream);
                Drawing.Bitmap bitmap = new System.Drawing.Bitmap(outStream);

                // A GDI+ Bitmap needs its source stream open for its lifetime. Copying it into a
                // new Bitmap before the using block disposes outStream keeps the returned image
                // independent of the stream.
                return new Drawing.Bitmap(bitmap);
            }
        }
        #endregion                  

        #region 把整幅BitmapImage图片转换成二进制数据

        /// <summary>
        /// 把整幅BitmapImage图片转换成二进制数据
        /// </summary>
        /// <param name="oBmpImg">BitmapImage图片</param>
        /// <returns>返回二进制数据</returns>
        public static byte[] BitmapImageToByteArray(BitmapImage oBmpImg)
        {
            byte[] strResult = null;
            try
            {
                // Only images built from a stream, such as those from ShowPicFromByteArray, yield
                // bytes. An image loaded through UriSource has no StreamSource, so the result is
                // null. The bytes are the original encoded file, not decoded pixels.
                Stream oStreamTemp = oBmpImg.StreamSource;
                if (oStreamTemp != null && oStreamTemp.Length > 0)
                {
                    // The stream is rewound because decoding may have left its position at the
                    // end.
                    oStreamTemp.Position = 0;
                    // The BinaryReader leaves the underlying stream open, so the image's
                    // StreamSource can be read again later.
                    using (BinaryReader binaryReader = new BinaryReader(oStreamTemp, System.Text.Encoding.UTF8, true))
                    {
                        strResult = binaryReader.ReadBytes((Int32)oStreamTemp.Length);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return strResult;
        }
        #endregion

        #region 把整幅图片由bitmap转换成二进制数据

        /// <summary>
        /// 把整幅图片由bitmap转换成二进制数据
        /// </summary>
        /// <param name="oBitmap">Bitmap图片</param>
        /// <returns>返回二进制数据</returns>
        public static Byte[] BitmapToByteArray(Bitmap oBitmap)
        {
            byte[] strResult = null;
            try
            {
                MemoryStream ms = new MemoryStream();
                // The output is always JPEG, whatever the source format was, so the bytes are a
                // lossy re-encoding.
                oBitmap.Save(ms, System.Drawing.Imaging.ImageFormat.Jpeg);
                strResult = ms.ToArray();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return strResult;
        }
        #endregion

        #region 判断是否为整型数据

        /// <summary>
        /// 判断是否为整型数据
        /// </summary>
        /// <returns>返回true表示是整型数据，反正是不是</returns>
        public static bool IsInt(string str)
        {
            bool blnResult = false;
            try
            {
                if (str != null)
                {
                    str = str.Trim();
                }
                // "\d*" also matches an empty string, so "" or text of only spaces gives true.
                // Signs and points are not accepted, so "-5" and "1.0" give false. Null makes
                // IsMatch throw, which is caught, shown and gives false.
                string strReg = "^\\d*$";
                blnResult = Regex.IsMatch(str, strReg);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnResult;
        }

        #endregion

        #region 判断输入框是否允许输入小数

        /// <summary>
        /// 判断输入框是否允许输入小数
        /// </summary>
        /// <param name="intDP">小数点位数，如1,2,3,4,5……</param>
        /// <param name="blnAllowMinus">是否支持负数，默认为false</param>
        /// <returns>返回true继续运行，反之返回false</returns>
        public static bool AllowTextBoxDecimal(object sender, KeyEventArgs e, int intDP, bool blnAllowMinus = false)
        {
            // Returns true for keys it rejects: a point when intDP is 0, a second point or minus,
            // a digit that would exceed intDP decimals, and any other key. Returns false for Tab,
            // accepted digits, a first point and a first minus.
            bool blnResult = false;
            try
            {
                if (e.Key == Key.Tab)
                {
                    return false;
                }

                #region 相关变量初始化
                if (e.Key == Key.Decimal || e.Key == Key.OemPeriod)
                {
                    if (intDP == 0)
                    {
                        blnResult = true;
                        return blnResult;
                    }
                }
                #endregion

                #region 添加对键盘的支持
                if (blnAllowMinus)
                {
                    // With blnAllowMinus, a minus is accepted only while the text has no "-". Its
                    // position is not checked. Without blnAllowMinus, the minus key falls to the
                    // final else branch and is rejected.
                    if (e.Key == Key.OemMinus || e.Key == Key.Subtract)
                    {
                        if (((TextBox)sender).Text.Contains("-"))
                        {
                            if (e.Key == Key.OemMinus || e.Key == Key.Subtract)
                            {
                                blnResult = true;
                                return blnResult;
                            }
                        }
                        else
                        {
                            blnResult = false;
                            return blnResult;
                        }
                    }
                }
                #endregion

                // Takes the last character of the key name, so D7 gives "7" and NumPad3 gives "3".
                // It is only used for digit keys.
                string strKey = e.Key.ToString().Substring(e.Key.ToString().Length - 1, e.Key.ToString().Length - (e.Key.ToString().Length - 1));
                if ((e.Key >= Key.D0 && e.Key <= Key.D9) || (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9) || e.Key == Key.Decimal || e.Key == Key.OemPeriod)
                {
                    if ((e.Key >= Key.D0 && e.Key <= Key.D9) || (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9))
                    {
                        TextBox txt = sender as TextBox;
                        int sta = txt.SelectionStart;
                        int end = txt.SelectionStart + txt.SelectionLength;
                        // Builds the text as it would be after the digit replaces the selection.
                        // With intDP 2, text "3.14", the caret at the end and D5 pressed, this
                        // gives "3.145". The fraction "145" is longer than 2, so the method
                        // returns true.
                        string strTemp = (txt.Text.Substring(0, sta) + strKey + txt.Text.Substring(end));
                        string[] strArray = strTemp.Split('.');
                        if (strArray.Length > 1)
                        {
                            if (strArray[1].Length > intDP)
                            {
                                blnResult = true;
                                return blnResult;
                            }
                        }

                        if (strArray.Length > 2)
                        {
                            blnResult = true;
                            return blnResult;
                        }
                    }

                    // A point key is rejected once the text already contains a point.
                    if (((TextBox)sender).Text.Contains(".") && (e.Key == Key.Decimal || e.Key == Key.OemPeriod))
                    {
                        blnResult = true;
                        return blnResult;
                    }
                }
                else
                {
                    // Letters, space and every other non-digit, non-point key are rejected here.
                    blnResult = true;
                    return blnResult;
                }

                if ((e.Key >= Key.A && e.Key <= Key.Z) || e.Key == Key.Space)
                {
                    e.Handled = true;
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnResult;
        }

        #endregion

        #region 输入框只支持英文字母

        /// <summary>
        /// 判断输入框只支持英文字母
        /// </summary>
        /// <returns>返回true继续运行，反之返回false</returns>
        public static bool AllowTextBoxLettersOnly(object sender, KeyEventArgs e)
        {
            bool blnResult = false;
            try
            {
                if (e.Key == Key.Tab)
                {
                    return false;
                }

                // Tab and A–Z give false. Everything else gives true, including digits, space and
                // modifier keys.
                if (e.Key >= Key.A && e.Key <= Key.Z)
                {
                    blnResult = false;
                }
                else
                {
                    blnResult = true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnResult;
        }



        #endregion



        #region 重载时间下拉列表，可选择现有时间的时分秒

        /// <summary>
        /// 重载时间下拉列表
        /// </summary>
        /// <param name="cbo">下拉组合框</param>
        /// <param name="blnShowCurHour">是否选择现有时间的小时，默认为true</param>
        public static void cboLoadHour(ComboBox cbo, bool blnShowCurHour = true)
        {
            try
            {
                cbo.Items.Clear();
                for (int i = 0; i <= 23; i++)
                {
                    // Adds the strings "00" to "23", so items are text, not numbers.
                    cbo.Items.Add(string.Format("{0:D2}", i));
                }
                if (blnShowCurHour)
                {
                    // The current hour is formatted the same way, so 9 o'clock is matched against
                    // the item "09".
                    cbo.SelectedValue = string.Format("{0:D2}", int.Parse(DateTime.Now.Hour.ToString()));
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// 重载时间下拉列表
        /// </summary>
        /// <param name="cbo">下拉组合框</param>
        /// <param name="blnShowCurMinute">是否选择现有时间的分钟，默认为true</param>
        public static void cboLoadMinute(ComboBox cbo, bool blnShowCurMinute = true)
        {
            try
            {
                cbo.Items.Clear();
                for (int i = 0; i <= 59; i++)
                {
                    cbo.Items.Add(string.Format("{0:D2}", i));
                }
                if (blnShowCurMinute)
                {
                    // Formatted like the items above, so minute 5 is matched against "05".
                    cbo.SelectedValue = string.Format("{0:D2}", int.Parse(DateTime.Now.Minute.ToString()));
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        #endregion

        #region 判断是否为decimal类型

        /// <summary>
        /// 判断是否为decimal类型
        /// </summary>
        public static bool IsDecimal(string str)
        {
            bool blnResult = false;
            try
            {
                // Uses the current culture's number rules: a sign, group separators and
                // surrounding whitespace are allowed, so "1,234.5" passes under en-US. Null, empty
                // or overflowing text gives false.
                decimal dec = decimal.Parse(str);
                blnResult = true;
            }
            catch
            {
                blnResult = false;
            }
            return blnResult;
        }
        #endregion

        #region 只支持在文本框输入数字

        //只支持在文本框输入数字
        public static void PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            TextBox txt = sender as TextBox;
            // Accepts digits with at most one point, including an empty string and a lone ".".
            Regex regex = new Regex(@"^[.][0-9]+$|^[0-9]*[.]{0,1}[0-9]*$");
            // The typed text is inserted at the caret without removing any selection. For "1.2"
            // with the caret after the point, typing "." gives "1..2", which fails, so the input
            // is blocked.
            e.Handled = !regex.IsMatch((txt.Text).Insert(txt.SelectionStart, e.Text));
            txt.Text = (txt.Text).Trim();
        }

        public static void TextBoxFloatOnly(object sender, TextCompositionEventArgs e)
        {
            try
            {                
                Regex regex = new Regex(@"^[.][0-9]+$|^[0-9]*[.]{0,1}[0-9]*$");
                // Only the typed fragment is tested, not the resulting text. "5" passes, "-" is
                // blocked, and "." is blocked when the box already contains a point.
                if (regex.IsMatch(e.Text) && !(e.Text == "." && ((TextBox)sender).Text.Contains(e.Text)))
                {
                    e.Handled = false;
                }
                else
                {
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }            
        }
        #endregion
    }
}
