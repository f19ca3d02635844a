// Stands in for MaterialDesignThemes.Wpf's PackIcon: a control that draws the glyph named by Kind,
// only with the kinds the program's XAML names.
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MaterialDesignThemes.Wpf
{
    /// <summary>
    /// Only fifteen kinds are defined, unlike the real PackIconKind, which has far more. XAML
    /// naming any other kind fails against this stub.
    /// </summary>
    public enum PackIconKind
    {
        ArrowLeft,
        Menu,
        Cart,
        Truck,
        Warehouse,
        Cash,
        Database,
        Settings,
        PageFirst,
        PagePrevious,
        PageNext,
        PageLast,
        FileExportOutline,
        Magnify,
        ContentCopy
    }

    public class PackIcon : Control
    {
        // Path data on a 24 x 24 canvas, filled even-odd.
        private static readonly Dictionary<PackIconKind, string> mdicData = new Dictionary<PackIconKind, string>
        {
            { PackIconKind.ArrowLeft, "M20,11 L7.8,11 L13.4,5.4 L12,4 L4,12 L12,20 L13.4,18.6 L7.8,13 L20,13 Z" },
            { PackIconKind.Menu, "M3,6 H21 V8 H3 Z M3,11 H21 V13 H3 Z M3,16 H21 V18 H3 Z" },
            { PackIconKind.Cart, "M2,3 H5.5 L6.5,6 H22 L19,14 H8 L7.2,17 H20 V19 H4.6 L6.2,13.6 L4,5 H2 Z M7,21.5 A1.5,1.5 0 1 1 10,21.5 A1.5,1.5 0 1 1 7,21.5 Z M16,21.5 A1.5,1.5 0 1 1 19,21.5 A1.5,1.5 0 1 1 16,21.5 Z" },
            { PackIconKind.Truck, "M1,5 H15 V9 H19 L23,13 V16 H1 Z M16.5,10.5 V13 H21 L18.5,10.5 Z M4,18.5 A2,2 0 1 1 8,18.5 A2,2 0 1 1 4,18.5 Z M16,18.5 A2,2 0 1 1 20,18.5 A2,2 0 1 1 16,18.5 Z" },
            { PackIconKind.Warehouse, "M2,21 V8 L12,3 L22,8 V21 H19 V11 H5 V21 Z M6,12 H18 V14 H6 Z M6,15 H18 V17 H6 Z M6,18 H18 V20 H6 Z" },
            { PackIconKind.Cash, "M2,6 H22 V18 H2 Z M4,8 V16 H20 V8 Z M9,12 A3,3 0 1 1 15,12 A3,3 0 1 1 9,12 Z" },
            { PackIconKind.Database, "M4,5 C4,2.3 20,2.3 20,5 V8 C20,10.7 4,10.7 4,8 Z M4,10.5 C4,12.5 20,12.5 20,10.5 V13.5 C20,16.2 4,16.2 4,13.5 Z M4,16 C4,18 20,18 20,16 V19 C20,21.7 4,21.7 4,19 Z" },
            { PackIconKind.Settings, "M19.58,10.18 L22.40,10.52 22.40,13.48 19.58,13.82 18.65,16.08 20.40,18.30 18.30,20.40 16.08,18.65 13.82,19.58 13.48,22.40 10.52,22.40 10.18,19.58 7.92,18.65 5.70,20.40 3.60,18.30 5.35,16.08 4.42,13.82 1.60,13.48 1.60,10.52 4.42,10.18 5.35,7.92 3.60,5.70 5.70,3.60 7.92,5.35 10.18,4.42 10.52,1.60 13.48,1.60 13.82,4.42 16.08,5.35 18.30,3.60 20.40,5.70 18.65,7.92 Z M8.5,12 A3.5,3.5 0 1 1 15.5,12 A3.5,3.5 0 1 1 8.5,12 Z" },
            { PackIconKind.PageFirst, "M18.4,16.6 L13.8,12 L18.4,7.4 L17,6 L11,12 L17,18 Z M6,6 H8 V18 H6 Z" },
            { PackIconKind.PagePrevious, "M15.4,16.6 L10.8,12 L15.4,7.4 L14,6 L8,12 L14,18 Z" },
            { PackIconKind.PageNext, "M8.6,16.6 L13.2,12 L8.6,7.4 L10,6 L16,12 L10,18 Z" },
            { PackIconKind.PageLast, "M5.6,7.4 L10.2,12 L5.6,16.6 L7,18 L13,12 L7,6 Z M16,6 H18 V18 H16 Z" },
            { PackIconKind.FileExportOutline, "M5,2 H14 L20,8 V22 H5 Z M7,4 V20 H18 V9 H13 V4 Z M9,13 H13 V10.5 L17,14 L13,17.5 V15 H9 Z" },
            { PackIconKind.Magnify, "M3.5,9.5 A6.5,6.5 0 1 1 16.5,9.5 A6.5,6.5 0 1 1 3.5,9.5 Z M5.5,9.5 A4.5,4.5 0 1 1 14.5,9.5 A4.5,4.5 0 1 1 5.5,9.5 Z M15,14 L21,20 L20,21 L14,15 Z" },
            { PackIconKind.ContentCopy, "M4,2 H16 V4 H6 V18 H4 Z M8,6 H20 V22 H8 Z M10,8 V20 H18 V8 Z" }
        };

        static PackIcon()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PackIcon), new FrameworkPropertyMetadata(typeof(PackIcon)));
        }

        public PackIcon()
        {
            UpdateData();
        }

        public static readonly DependencyProperty KindProperty = DependencyProperty.Register(
            "Kind", typeof(PackIconKind), typeof(PackIcon), new PropertyMetadata(default(PackIconKind), OnKindChanged));

        public PackIconKind Kind
        {
            get { return (PackIconKind)GetValue(KindProperty); }
            set { SetValue(KindProperty, value); }
        }

        private static readonly DependencyPropertyKey DataPropertyKey = DependencyProperty.RegisterReadOnly(
            "Data", typeof(Geometry), typeof(PackIcon), new PropertyMetadata(null));

        public static readonly DependencyProperty DataProperty = DataPropertyKey.DependencyProperty;

        public Geometry Data
        {
            get { return (Geometry)GetValue(DataProperty); }
        }

        private static void OnKindChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((PackIcon)d).UpdateData();
        }

        private void UpdateData()
        {
            string strData;
            Geometry geo = null;

            // Data is set from this table's path only. Every kind in the enum has an entry, so geo
            // stays null only for a value outside the enum.
            if (mdicData.TryGetValue(Kind, out strData))
            {
                geo = Geometry.Parse(strData);
                geo.Freeze();
            }
            SetValue(DataPropertyKey, geo);
        }
    }
}
