/*
 * Maps a bound inventory value to a bool for the view: true unless the text starts with a number
 * below zero.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows.Data;

namespace seltalor.MyClass
{
    /// <summary>
    /// 库存单元格：数量小于零时返回false，界面以底色标出
    /// </summary>
    public class InventoryVisibleConverter : IValueConverter
    {
        /// <summary>
        /// Null, and any text without a leading figure such as "Pcs" or "", gives true. "-3Box"
        /// gives false, and "0Box" gives true.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool blnResult = true;
            if (value == null)
            {
                return blnResult;
            }
            // An inventory cell reads like "12Pcs" or "-3Box": the leading figure decides.
            Match match = Regex.Match(value.ToString().Trim(), @"^-?[0-9,]*\.?[0-9]+");
            decimal decQty;
            // The pattern allows group commas and needs a digit after any point, so "5.Box"
            // matches only "5". Parsing uses InvariantCulture, so "." is always the decimal point
            // whatever the user's culture, and a match that fails to parse leaves the result true.
            if (match.Success && decimal.TryParse(match.Value, NumberStyles.Number, CultureInfo.InvariantCulture, out decQty))
            {
                blnResult = decQty >= 0;
            }
            return blnResult;
        }

        /// <summary>
        /// One-way only: a binding that writes back gets NotSupportedException.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
