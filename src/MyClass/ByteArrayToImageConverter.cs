using System;
using System.Globalization;
using System.IO;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace seltalor.MyClass
{
    /// <summary>
    /// 图片字节转为图片
    /// </summary>
    public class ByteArrayToImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            byte[] bytPhoto = value as byte[];
            // Anything that is not a byte array, and an empty array, gives no image instead of an
            // exception.
            if (bytPhoto == null || bytPhoto.Length == 0)
            {
                return null;
            }
            BitmapImage bi = new BitmapImage();
            using (MemoryStream ms = new MemoryStream(bytPhoto))
            {
                bi.BeginInit();
                // OnLoad decodes the whole image inside EndInit, which is why the stream can be
                // disposed right after.
                bi.CacheOption = BitmapCacheOption.OnLoad;
                bi.StreamSource = ms;
                bi.EndInit();
            }
            // A frozen image is read-only and can be used from any thread.
            bi.Freeze();
            return bi;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
