// Stands in for MaterialDesignThemes.Wpf's HintAssist: the attached Hint, drawn in grey over a
// TextBox, ComboBox or DatePicker while it is empty.
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;

namespace MaterialDesignThemes.Wpf
{
    public static class HintAssist
    {
        public static readonly DependencyProperty HintProperty = DependencyProperty.RegisterAttached(
            "Hint", typeof(object), typeof(HintAssist), new PropertyMetadata(null, OnHintChanged));

        public static void SetHint(DependencyObject element, object value)
        {
            element.SetValue(HintProperty, value);
        }

        public static object GetHint(DependencyObject element)
        {
            return element.GetValue(HintProperty);
        }

        private static readonly DependencyProperty HintAdornerProperty = DependencyProperty.RegisterAttached(
            "HintAdorner", typeof(HintAdorner), typeof(HintAssist), new PropertyMetadata(null));

        /// <summary>
        /// The stub draws the hint itself, with an adorner and control event handlers. The real
        /// HintAssist only stores the value and leaves its display to the library's control styles.
        /// </summary>
        private static void OnHintChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Control ctl = d as Control;
            if (ctl == null)
            {
                return;
            }

            if (e.OldValue == null)
            {
                ctl.Loaded += Control_Loaded;
                ctl.IsVisibleChanged += Control_IsVisibleChanged;
                ctl.AddHandler(TextBoxBase.TextChangedEvent, new TextChangedEventHandler(Control_Changed), true);
                if (ctl is ComboBox)
                {
                    ((ComboBox)ctl).SelectionChanged += Control_Changed;
                }
                if (ctl is DatePicker)
                {
                    ((DatePicker)ctl).SelectedDateChanged += Control_Changed;
                }
            }

            if (ctl.IsLoaded)
            {
                Attach(ctl);
            }
        }

        private static void Control_Loaded(object sender, RoutedEventArgs e)
        {
            Attach((Control)sender);
        }

        private static void Control_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            Refresh((Control)sender);
        }

        private static void Control_Changed(object sender, RoutedEventArgs e)
        {
            Refresh((Control)sender);
        }

        private static void Refresh(Control ctl)
        {
            HintAdorner adorner = (HintAdorner)ctl.GetValue(HintAdornerProperty);
            if (adorner != null)
            {
                adorner.InvalidateVisual();
            }
        }

        private static void Attach(Control ctl)
        {
            DatePicker dp = ctl as DatePicker;
            if (dp != null)
            {
                // The DatePicker's own "Select a date" text gives way to the hint.
                dp.ApplyTemplate();
                DatePickerTextBox txt = dp.Template.FindName("PART_TextBox", dp) as DatePickerTextBox;
                if (txt != null)
                {
                    txt.ApplyTemplate();
                    UIElement watermark = txt.Template.FindName("PART_Watermark", txt) as UIElement;
                    if (watermark != null)
                    {
                        // The stub hides the DatePicker's built-in watermark. With the real
                        // library, the date picker's style handles the hint instead.
                        watermark.Visibility = Visibility.Collapsed;
                    }
                }
            }

            AdornerLayer layer = AdornerLayer.GetAdornerLayer(ctl);
            if (layer == null)
            {
                return;
            }

            HintAdorner adorner = (HintAdorner)ctl.GetValue(HintAdornerProperty);
            if (adorner != null && adorner.Parent == layer)
            {
                adorner.InvalidateVisual();
                return;
            }
            if (adorner != null && adorner.Parent is AdornerLayer)
            {
                ((AdornerLayer)adorner.Parent).Remove(adorner);
            }

            adorner = new HintAdorner(ctl);
            layer.Add(adorner);
            ctl.SetValue(HintAdornerProperty, adorner);
        }

        internal static bool IsEmpty(Control ctl)
        {
            if (ctl is TextBox)
            {
                return string.IsNullOrEmpty(((TextBox)ctl).Text);
            }
            if (ctl is ComboBox)
            {
                ComboBox cbo = (ComboBox)ctl;
                return cbo.SelectedItem == null && string.IsNullOrEmpty(cbo.Text);
            }
            if (ctl is DatePicker)
            {
                DatePicker dp = (DatePicker)ctl;
                return dp.SelectedDate == null && string.IsNullOrEmpty(dp.Text);
            }
            // Only TextBox, ComboBox and DatePicker can show a hint in this stub; any other
            // control reports not empty and gets none.
            return false;
        }
    }

    internal class HintAdorner : Adorner
    {
        public HintAdorner(Control ctl) : base(ctl)
        {
            IsHitTestVisible = false;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            Control ctl = (Control)AdornedElement;
            object objHint = HintAssist.GetHint(ctl);

            if (objHint == null || !ctl.IsVisible || !HintAssist.IsEmpty(ctl))
            {
                return;
            }

            double dblLeft = ctl.BorderThickness.Left + ctl.Padding.Left + 3;
            FormattedText text = new FormattedText(objHint.ToString(), CultureInfo.CurrentUICulture, ctl.FlowDirection,
                new Typeface(ctl.FontFamily, ctl.FontStyle, ctl.FontWeight, ctl.FontStretch), ctl.FontSize, Brushes.Gray,
                VisualTreeHelper.GetDpi(this).PixelsPerDip);
            text.MaxLineCount = 1;
            text.Trimming = TextTrimming.CharacterEllipsis;
            text.MaxTextWidth = System.Math.Max(1, ctl.ActualWidth - dblLeft - (ctl is TextBox ? 3 : 22));

            drawingContext.PushClip(new RectangleGeometry(new Rect(ctl.RenderSize)));
            drawingContext.DrawText(text, new Point(dblLeft, (ctl.ActualHeight - text.Height) / 2));
            drawingContext.Pop();
        }
    }
}
