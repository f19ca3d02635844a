/*
 * Holds the shared state and row types for the goods editor. Static fields keep the current
 * category selection and an initial list across every GoodsEdit instance. SpecClass and
 * SpecTypeClass model specification rows, and SpecTypeClass raises change notifications so WPF
 * bindings see updates to its ID, name and checked state.
 */
using MySql.Data.MySqlClient;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using seltalor.MyClass;
using Microsoft.Win32;

namespace seltalor.GoodsFolder
{
    /// <summary>
    /// GoodsEdit.xaml 的交互逻辑
    /// </summary>
    public partial class GoodsEdit : UserControl
    {
        /// <summary>
        /// Being static, this one collection is shared by all GoodsEdit instances rather than
        /// created per control.
        /// </summary>
        static ObservableCollection<InitialClass> mlstInitial = new ObservableCollection<InitialClass>();
        static string mstrCurCategoryID = "";
        static string mstrCurCategoryName = null;
        /// <summary>
        /// Static like the fields above, so a change here affects every open editor.
        /// </summary>
        static int mintCurCategoryLevel = -1;
        /// <summary>
        /// Plain data holder with no change notification, so edits to its properties after binding
        /// are not pushed to the UI.
        /// </summary>
        public class SpecClass
        {
            public string SpecTypeID { get; set; }    // 规格类型ID
            public string SpecTypeName { get; set; }    // 规格类型名称
            public string SpecID { get; set; }          // 规格ID
            public string SpecName { get; set; }        // 规格名称
            public int SN { get; set; }                 // 序号
            public bool IsChecked { get; set; }
        }
        public class SpecTypeClass : System.ComponentModel.INotifyPropertyChanged
        {
            public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
            private string mstrSpecTypeID;
            public string SpecTypeID
            {
                get => mstrSpecTypeID;
                set
                {
                    mstrSpecTypeID = value;
                    // The null check skips raising the event when nothing has subscribed yet.
                    if (PropertyChanged != null)
                        PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("SpecTypeID"));
                }
            }
            private string mstrSpecTypeNmae;
            public string SpecTypeName
            {
                get => mstrSpecTypeNmae;
                set
                {
                    mstrSpecTypeNmae = value;
                    if (PropertyChanged != null)
                        PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("SpecTypeName"));
                }
            }
            /// <summary>
            /// Unlike the other three properties, ColumnNo raises no PropertyChanged, so a bound
            /// view won't see later changes to it.
            /// </summary>
            public int ColumnNo { get; set; }
            private bool mblnIsChecked;
            public bool IsChecked
            {
                get => mblnIsChecked;
                set
                {
                    mblnIsChecked = value;
                    if (PropertyChanged != null)
                        PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("IsChecked"));
                }
            }
        }
    }
}
