/*
 * Holds the bindable data objects used when editing goods: per-warehouse opening-stock rows
 * (InitialClass), goods rows with up to three spec slots, prices, opening stock and pictures
 * (SpecSourceClass), distinct spec values published to WPF application resources (MultiSpecClass),
 * and purchase-advice rows tied to sales-order details (PurchaseAdviserClass). Most setters store
 * the value and then raise PropertyChanged with the property name, so WPF bindings refresh. Plain
 * auto-properties do not notify. SpecSourceClass owns a collection of InitialClass rows, and both
 * classes are serializable, so a whole collection can be deep-copied through serialization. The
 * static loaders rebuild shared resource collections from a list of SpecSourceClass rows, and
 * UpdatePurchaedQtyForSO recalculates purchased quantities on sales-order details from
 * purchase-order details in MySQL.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Collections.ObjectModel;
using MySql.Data.MySqlClient;

namespace seltalor.MyClass
{
    /// <summary>
    /// 用于记录每个产品的初期库存，共有门店、仓库、数量、单价、金额等5个字段
    /// 启用序列化
    /// </summary>
    [Serializable]
    public class InitialClass : INotifyPropertyChanged, ICloneable
    {
        /// <summary>
        /// The attribute targets the delegate field the compiler generates behind the event.
        /// Serializing a row therefore does not try to serialize its subscribers, such as bound UI
        /// objects, and a deserialized copy starts with no handlers.
        /// </summary>
        [field: NonSerialized]
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Kept as a string, like the cost and the amount, so a bound text box can hold whatever is
        /// typed. Converting it to a number is left to the callers.
        /// </summary>
        private string mstrInitialQty;  //初期数量

        /// <summary>
        /// 初期数量
        /// </summary>
        public string InitialQty
        {
            get { return mstrInitialQty; }
            // Every notifying setter in this file follows this pattern: store the backing field
            // first, then raise PropertyChanged with the exact property name, because bindings
            // read the new value when the event fires. A misspelled name string would leave the
            // bound control stale. There is no equality check, so assigning the same value still
            // raises the event.
            set
            {
                mstrInitialQty = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("InitialQty"));
            }
        }

        private string mstrUnitCost;    //初期单位成本

        /// <summary>
        /// 初期单位成本
        /// </summary>
        public string UnitCost
        {
            get { return mstrUnitCost; }
            set
            {
                mstrUnitCost = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("UnitCost"));
            }
        }


        /// <summary>
        /// Nothing in this class keeps Amount consistent with InitialQty and UnitCost. All three
        /// are set independently, so code that edits one must update the others itself.
        /// </summary>
        private string mstrAmount;  //初期金额

        /// <summary>
        /// 初期金额
        /// </summary>
        public string Amount
        {
            get { return mstrAmount; }
            set
            {
                mstrAmount = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("Amount"));
            }
        }

        /// <summary>
        /// 序列号，比如"001"，当创建新记录时需要设置该变量
        /// </summary>
        public int SN{ get; set; }

        private string mstrUnitName;

        /// <summary>
        /// 初期单位名称
        /// </summary>
        public string UnitName
        {
            get { return mstrUnitName; }
            set
            {
                mstrUnitName = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("UnitName"));
            }
        }

        /// <summary>
        /// 是否需要删除，是否需要删除仅适用于修改情况，该属性在保存过程不使用。
        /// 但是检验具体内容是否相同时需要考虑该属性，因为有的子项可能被修改为“需要删除”
        /// 当选择门店+仓库之后该属性永远设置为“不需要删除”
        /// </summary>
        public bool NeedToRemove { get; set; }
        /// <summary>
        /// WarehouseID, WarehouseName, SN, NeedToRemove and GoodsID are plain auto-properties and
        /// raise no PropertyChanged. A control bound to them does not refresh when code changes
        /// them.
        /// </summary>
        public string WarehouseID { get; set; }
        public string WarehouseName { get; set; }
        /// <summary>
        /// 货品ID，当利用指定数量的货品创建初期库存时需要设置该变量
        /// </summary>
        public string GoodsID { get; set; }

        /// <summary>
        /// 需要实现ICloneable接口才能使用
        /// </summary>
        /// <returns></returns>
        public object Clone()
        {
            // Builds a new row and copies each property by hand. All of them are strings, ints or
            // bools, so the copy shares no mutable state with the source. The new object has no
            // subscribers yet, so the notifying setters fire into a null event and nothing is
            // raised. A property added to the class must also be copied here, or clones will lack
            // it without any error.
            InitialClass objClone = new InitialClass();
            objClone.InitialQty = InitialQty;
            objClone.UnitCost = UnitCost;
            objClone.Amount = Amount;
            objClone.SN = SN;
            objClone.UnitName = UnitName;
            objClone.NeedToRemove = NeedToRemove;
            objClone.WarehouseID = WarehouseID;
            objClone.WarehouseName = WarehouseName;
            objClone.GoodsID = GoodsID;
            // Returned as object to satisfy ICloneable, so callers must cast the result back to
            // InitialClass.
            return objClone;
        }
    }

    /// <summary>
    /// 设置/保存 货品的规格信息，启用序列化是为了深度拷贝对象
    /// </summary>
    [Serializable]  //为 ObservableCollection 深拷贝所必须，否则 SpecSourceClass 对象无法支持序列化和反序列化
    public class SpecSourceClass : INotifyPropertyChanged
    {
        /// <summary>
        /// As in InitialClass, the event's backing field is excluded from serialization. A deep
        /// copy made this way carries data only, not the handlers the view attached.
        /// </summary>
        [field: NonSerialized]
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// 序列号：1、2、3
        /// </summary>
        private int mintSN;
        /// <summary>
        /// SN and Index are separate notifying integers. This class does not keep them in step, so
        /// renumbering rows means setting each one explicitly.
        /// </summary>
        public int SN
        {
            get { return mintSN; }
            set
            {
                mintSN = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("SN"));
            }
        }

        private int mintIndex;
        public int Index
        {
            get { return mintIndex; }
            set
            {
                mintIndex = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("Index"));
            }
        }

        //bool 在 MYSQL 中被保存为 tinyint（1）
        private int mintCanEdit;
        /// <summary>
        /// An int rather than a bool, so it maps directly onto the tinyint(1) column mentioned
        /// above. Code reading it works with a number, not true or false.
        /// </summary>
        public int CanEdit
        {
            get { return mintCanEdit; }
            set
            {
                mintCanEdit = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("CanEdit"));
            }
        }

        /// <summary>
        /// The three spec slots (type ID, type name, spec ID and value for slots 1 to 3) are plain
        /// auto-properties without change notification. LoadSpecNToAppRes reads SpecIDN and
        /// SpecValueN and treats a null SpecIDN as an empty slot.
        /// </summary>
        public string SpecTypeID1 { get; set; }

        public string SpecTypeName1 { get; set; }

        public string SpecID1 { get; set; }

        public string SpecValue1 { get; set; }

        public string SpecTypeID2 { get; set; }

        public string SpecTypeName2 { get; set; }

        public string SpecID2 { get; set; }

        public string SpecValue2 { get; set; }

        public string SpecTypeID3 { get; set; }

        public string SpecTypeName3 { get; set; }

        public string SpecID3 { get; set; }

        public string SpecValue3 { get; set; }

        private string mstrGoodsID;
        /// <summary>
        /// The InitialClass rows in colInitial carry their own GoodsID. Setting this property does
        /// not update them.
        /// </summary>
        public string GoodsID
        {
            get { return mstrGoodsID; }
            set
            {
                mstrGoodsID = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("GoodsID"));
            }
        }

        private string mstrBarcode;
        public string Barcode
        {
            get { return mstrBarcode; }
            set
            {
                mstrBarcode = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("Barcode"));
            }
        }

        private string mstrGoodsCode;
        public string GoodsCode
        {
            get { return mstrGoodsCode; }
            set
            {
                mstrGoodsCode = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("GoodsCode"));
            }
        }
        private string mstrPurchasePrice;
        /// <summary>
        /// Every price is held as a string, including the five UDF prices and the big-unit versions
        /// below. Parsing and validation happen wherever the values are saved or compared.
        /// </summary>
        public string PurchasePrice
        {
            get { return mstrPurchasePrice; }
            set
            {
                mstrPurchasePrice = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("PurchasePrice"));
            }
        }
        private string mstrRetailPrice;
        public string RetailPrice
        {
            get { return mstrRetailPrice; }
            set
            {
                mstrRetailPrice = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("RetailPrice"));
            }
        }
        private string mstrWholeSalePrice;
        public string WholeSalePrice
        {
            get { return mstrWholeSalePrice; }
            set
            {
                mstrWholeSalePrice = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("WholeSalePrice"));
            }
        }
        private string mstrUDFPrice1;
        public string UDFPrice1
        {
            get { return mstrUDFPrice1; }
            set
            {
                mstrUDFPrice1 = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("UDFPrice1"));
            }
        }
        private string mstrUDFPrice2;
        public string UDFPrice2
        {
            get { return mstrUDFPrice2; }
            set
            {
                mstrUDFPrice2 = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("UDFPrice2"));
            }
        }
        private string mstrUDFPrice3;
        public string UDFPrice3
        {
            get { return mstrUDFPrice3; }
            set
            {
                mstrUDFPrice3 = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("UDFPrice3"));
            }
        }
        private string mstrUDFPrice4;
        public string UDFPrice4
        {
            get { return mstrUDFPrice4; }
            set
            {
                mstrUDFPrice4 = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("UDFPrice4"));
            }
        }
        private string mstrUDFPrice5;
        public string UDFPrice5
        {
            get { return mstrUDFPrice5; }
            set
            {
                mstrUDFPrice5 = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("UDFPrice5"));
            }
        }

        /// <summary>
        /// The BigUnit prices sit beside the small-unit prices, and this class converts nothing
        /// between the two sets. Changing one price leaves its counterpart unchanged.
        /// </summary>
        private string mstrPurchasePriceBigUnit;
        public string PurchasePriceBigUnit
        {
            get { return mstrPurchasePriceBigUnit; }
            set
            {
                mstrPurchasePriceBigUnit = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("PurchasePriceBigUnit"));
            }
        }
        private string mstrRetailPriceBigUnit;
        public string RetailPriceBigUnit
        {
            get { return mstrRetailPriceBigUnit; }
            set
            {
                mstrRetailPriceBigUnit = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("RetailPriceBigUnit"));
            }
        }
        private string mstrWholeSalePriceBigUnit;
        public string WholeSalePriceBigUnit
        {
            get { return mstrWholeSalePriceBigUnit; }
            set
            {
                mstrWholeSalePriceBigUnit = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("WholeSalePriceBigUnit"));
            }
        }
        private string mstrUDFPrice1BigUnit;
        public string UDFPrice1BigUnit
        {
            get { return mstrUDFPrice1BigUnit; }
            set
            {
                mstrUDFPrice1BigUnit = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("UDFPrice1BigUnit"));
            }
        }
        private string mstrUDFPrice2BigUnit;
        public string UDFPrice2BigUnit
        {
            get { return mstrUDFPrice2BigUnit; }
            set
            {
                mstrUDFPrice2BigUnit = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("UDFPrice2BigUnit"));
            }
        }
        private string mstrUDFPrice3BigUnit;
        public string UDFPrice3BigUnit
        {
            get { return mstrUDFPrice3BigUnit; }
            set
            {
                mstrUDFPrice3BigUnit = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("UDFPrice3BigUnit"));
            }
        }
        private string mstrUDFPrice4BigUnit;
        public string UDFPrice4BigUnit
        {
            get { return mstrUDFPrice4BigUnit; }
            set
            {
                mstrUDFPrice4BigUnit = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("UDFPrice4BigUnit"));
            }
        }
        private string mstrUDFPrice5BigUnit;
        public string UDFPrice5BigUnit
        {
            get { return mstrUDFPrice5BigUnit; }
            set
            {
                mstrUDFPrice5BigUnit = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("UDFPrice5BigUnit"));
            }
        }

        private string mstrSmallUnitName;
        public string SmallUnitName
        {
            get { return mstrSmallUnitName; }
            set
            {
                mstrSmallUnitName = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("SmallUnitName"));
            }
        }

        /// <summary>
        /// 备注
        /// </summary>
        private string mstrRemark;
        /// <summary>
        /// 备注
        /// </summary>
        public string Remark
        {
            get { return mstrRemark; }
            set
            {
                mstrRemark = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("Remark"));
            }
        }

        #region 初期库存与图片
        /// <summary>
        /// 初期库存之和 ，不是 colInitial.Count
        /// </summary>
        private string mstrInitialTotalQty;
        /// <summary>
        /// 初期库存之和 ，不是 colInitial.Count
        /// </summary>
        public string InitialTotalQty
        {
            // Stored as given rather than computed from colInitial. It stays stale until whoever
            // edits the opening-stock rows writes a new total back.
            get { return mstrInitialTotalQty; }
            set
            {
                mstrInitialTotalQty = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("InitialTotalQty"));
            }
        }

        private string mstrAvgUnitCost;
        /// <summary>
        /// 所有初期单位成本的平均值
        /// </summary>
        public string AvgUnitCost
        {
            // Also a stored string. The average over colInitial is not computed anywhere in this
            // class.
            get { return mstrAvgUnitCost; }
            set
            {
                mstrAvgUnitCost = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("AvgUnitCost"));
            }
        }

        /// <summary>
        /// Initialised to an empty collection, so a new row never exposes a null colInitial and the
        /// default record can be added straight to it. Because InitialClass is serializable, a
        /// serialization-based deep copy of SpecSourceClass copies every opening-stock row instead
        /// of sharing them.
        /// </summary>
        private ObservableCollection<InitialClass> mcolInitial = new ObservableCollection<InitialClass>();
        /// <summary>
        /// 用于记录每个产品初期库存的集合，集合中的每个元素是 InitialClass，
        /// 创建新品时默认增加一条记录(不需要从数据库获取)，
        /// 修改产品信息时根据从数据库获取的初期库存进行赋值(时间较慢).
        /// 为了增加性能，该成员变量不会对货品添加规格时进行绑定，只有打开“初期库存”对话框时  frmGoodsSpec 时才进行绑定
        /// </summary>
        public ObservableCollection<InitialClass> colInitial
        {
            get { return mcolInitial; }
            set
            {
                // Replacing the whole collection raises PropertyChanged for colInitial, so
                // bindings switch to the new instance. Adding or removing rows inside the
                // collection is reported by ObservableCollection's own CollectionChanged event
                // instead.
                mcolInitial = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("colInitial"));
            }
        }

        private byte[] mbytesPicSmall;
        /// <summary>
        /// 在保存时用于记录小图，小图可以直接修改，不需要裁切。
        /// 在打开时再转换为 Base64，传给 WebServer 的目的是为了保存的安全性
        /// </summary>
        public byte[] bytesPicSmall
        {
            get { return mbytesPicSmall; }
            set
            {
                // Stores the array reference, not a copy. Later changes to the same array are
                // therefore visible through this property.
                mbytesPicSmall = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("bytesPicSmall"));
            }
        }

        /// <summary>
        /// Same reference semantics as bytesPicSmall. Both arrays are included when the object is
        /// serialized, so a deep copy duplicates the image bytes.
        /// </summary>
        private byte[] mbytesPicBig;
        /// <summary>
        /// 在保存时用于记录大图。
        /// 在打开时再转换为 Base64，传给 WebServer 的目的是为了保存的安全性
        /// </summary>
        public byte[] bytesPicBig
        {
            get { return mbytesPicBig; }
            set
            {
                mbytesPicBig = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("bytesPicBig"));
            }
        }

        /// <summary>
        /// A plain int with no range check. A value outside the listed cases is stored as given.
        /// </summary>
        private int mintExistedPic;
        /// <summary>
        /// 当打开某个产品进行修改时需要用到
        /// 1:大图和小图图片都存在
        /// 2:有大图无小图
        /// 3:无大图有小图
        /// 0:无大图无小图
        /// -1:新增的产品
        /// </summary>
        public int ExistedPic
        {
            get { return mintExistedPic; }
            set
            {
                mintExistedPic = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("ExistedPic"));
            }
        }

        /// <summary>
        /// 是否需要保存图片
        /// 注：图片只能打开和保存过程单独处理。
        /// 图片的打开稍微复杂：
        /// ①获取图片的本地地址TempPath
        /// ②前提是服务器存在大图或小图：检查本地是否存在1个或2个图片
        /// ③如果1个都不存在到服务器下载（至少1个）
        /// ④如果2个都存在那么再去检查服务器是否有效
        /// ⑤如果有效放弃下载，无效则到服务器重新下载
        /// ⑥如果只有1个到服务器重新下载
        /// 此外为了提高速度：如果图片存在而且本地位置正确则不再重新赋值
        /// 是否需要保存图片用于辅助保存
        /// </summary>
        public bool NeedToSavePic { get; set; }
        #endregion


    }

    /// <summary>
    /// Holds one distinct spec as an ID and a display value. Its static loaders fill three shared
    /// collections in application resources from SpecSourceClass rows. Unlike the two classes
    /// above, it is not marked Serializable.
    /// </summary>
    public class MultiSpecClass : INotifyPropertyChanged
    {
        private string mstrSpecID;

        public string SpecID
        {
            get { return mstrSpecID; }
            set
            {
                mstrSpecID = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("SpecID"));
            }
        }

        private string mstrSpecValue;
        public string SpecValue
        {
            get { return mstrSpecValue; }
            set
            {
                mstrSpecValue = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("SpecValue"));
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// 加载第1类规格到资源文件
        /// </summary>
        /// <param name="lstSpecSource"></param>
        public static void LoadSpec1ToAppRes(ObservableCollection<SpecSourceClass> lstSpecSource)
        {
            // Rebuilds the KeyMultiSpec1Collection resource in place. The collection is cleared
            // first. Each source row with a non-null SpecID1 then adds an entry, unless an entry
            // with the same SpecID is already present, so the first row's SpecValue1 wins.
            // Example: rows with SpecID1 A (value Red), B, null and A (value Crimson) give two
            // entries, A/Red then B, in source order. The inner scan is linear, so the work grows
            // with rows times distinct specs.
            int i, j;
            bool blnIsExist = false;
            try
            {
                MultiSpec1Collection colMultiSpec1Collection;
                colMultiSpec1Collection = System.Windows.Application.Current.Resources["KeyMultiSpec1Collection"] as MultiSpec1Collection;
                // Clearing the shared instance rather than creating a new one keeps any control
                // that already holds this instance pointed at the refreshed contents.
                colMultiSpec1Collection.Clear();
                for (i = 0; i < lstSpecSource.Count; i++)
                {
                    // Reset for each source row. Otherwise a match found for an earlier row would
                    // block later specs from being added.
                    blnIsExist = false;
                    //如果规格1存在
                    if (lstSpecSource[i].SpecID1 != null)
                    {

                        // string.Equals on the stored SpecID is an ordinal, case-sensitive
                        // comparison. Entries added here always have a non-null SpecID because of
                        // the null check above.
                        for (j = 0; j < colMultiSpec1Collection.Count; j++)
                        {
                            //检查是否已在资源文件中创建
                            if (colMultiSpec1Collection[j].SpecID.Equals(lstSpecSource[i].SpecID1))
                                blnIsExist = true;
                        }
                        // Only a spec not yet present gets a new entry, and it takes both its ID
                        // and its display value from the same slot of the same row.
                        if (blnIsExist == false)
                        {
                            MultiSpecClass objMultiSpecClassTemp = new MultiSpecClass();
                            objMultiSpecClassTemp.SpecID = lstSpecSource[i].SpecID1;
                            objMultiSpecClassTemp.SpecValue = lstSpecSource[i].SpecValue1;
                            colMultiSpec1Collection.Add(objMultiSpecClassTemp);
                        }
                    }
                }

                // Writes the same instance, modified above, back under the same key.
                System.Windows.Application.Current.Resources["KeyMultiSpec1Collection"] = colMultiSpec1Collection;
            }
            catch (Exception obj)
            {
                // Any exception is shown in a message box and swallowed. The method returns
                // normally, so the caller cannot tell whether the collection was fully rebuilt.
                System.Windows.MessageBox.Show(obj.Message);
            }

        }
        /// <summary>
        /// 加载第2类规格到资源文件
        /// </summary>
        /// <param name="lstSpecSource"></param>
        public static void LoadSpec2ToAppRes(ObservableCollection<SpecSourceClass> lstSpecSource)
        {
            // Same algorithm as LoadSpec1ToAppRes, applied to SpecID2/SpecValue2 and the
            // KeyMultiSpec2Collection resource. A change to the deduplication logic must be
            // repeated in all three loaders.
            int i, j;
            bool blnIsExist = false;
            try
            {
                MultiSpec2Collection colMultiSpec2Collection;
                colMultiSpec2Collection = System.Windows.Application.Current.Resources["KeyMultiSpec2Collection"] as MultiSpec2Collection;
                colMultiSpec2Collection.Clear();
                for (i = 0; i < lstSpecSource.Count; i++)
                {
                    blnIsExist = false;
                    //如果规格2存在
                    if (lstSpecSource[i].SpecID2 != null)
                    {

                        for (j = 0; j < colMultiSpec2Collection.Count; j++)
                        {
                            //检查是否已在资源文件中创建
                            if (colMultiSpec2Collection[j].SpecID.Equals(lstSpecSource[i].SpecID2))
                                blnIsExist = true;
                        }
                        if (blnIsExist == false)
                        {
                            MultiSpecClass objMultiSpecClassTemp = new MultiSpecClass();
                            objMultiSpecClassTemp.SpecID = lstSpecSource[i].SpecID2;
                            objMultiSpecClassTemp.SpecValue = lstSpecSource[i].SpecValue2;
                            colMultiSpec2Collection.Add(objMultiSpecClassTemp);
                        }
                    }
                }

                System.Windows.Application.Current.Resources["KeyMultiSpec2Collection"] = colMultiSpec2Collection;
            }
            catch (Exception obj)
            {
                // Same handling as the first loader: the error is shown and swallowed, and the
                // caller receives no signal.
                System.Windows.MessageBox.Show(obj.Message);
            }

        }
        /// <summary>
        /// 加载第3类规格到资源文件
        /// </summary>
        /// <param name="lstSpecSource"></param>
        public static void LoadSpec3ToAppRes(ObservableCollection<SpecSourceClass> lstSpecSource)
        {
            // Same algorithm again, applied to SpecID3/SpecValue3 and the KeyMultiSpec3Collection
            // resource.
            int i, j;
            bool blnIsExist = false;
            try
            {
                MultiSpec3Collection colMultiSpec3Collection;
                colMultiSpec3Collection = System.Windows.Application.Current.Resources["KeyMultiSpec3Collection"] as MultiSpec3Collection;
                colMultiSpec3Collection.Clear();
                for (i = 0; i < lstSpecSource.Count; i++)
                {
                    blnIsExist = false;
                    //如果规格3存在
                    if (lstSpecSource[i].SpecID3 != null)
                    {

                        for (j = 0; j < colMultiSpec3Collection.Count; j++)
                        {
                            //检查是否已在资源文件中创建
                            if (colMultiSpec3Collection[j].SpecID.Equals(lstSpecSource[i].SpecID3))
                                blnIsExist = true;
                        }
                        if (blnIsExist == false)
                        {
                            MultiSpecClass objMultiSpecClassTemp = new MultiSpecClass();
                            objMultiSpecClassTemp.SpecID = lstSpecSource[i].SpecID3;
                            objMultiSpecClassTemp.SpecValue = lstSpecSource[i].SpecValue3;
                            colMultiSpec3Collection.Add(objMultiSpecClassTemp);
                        }
                    }
                }

                System.Windows.Application.Current.Resources["KeyMultiSpec3Collection"] = colMultiSpec3Collection;
            }
            catch (Exception obj)
            {
                System.Windows.MessageBox.Show(obj.Message);
            }

        }
    }


    /// <summary>
    /// 采购建议-现有商品
    /// </summary>
    public class PurchaseAdviserClass : INotifyPropertyChanged
    {
        /// <summary>
        /// Only UnpurchasedQty, ThisTimePurchaseQTY, VisibleOfBtnUseInventory, UseInventoryQTY and
        /// IsChecked raise this event. The other properties are plain auto-properties, so a grid
        /// showing them refreshes only when the row is re-bound.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// 明细 ID
        /// </summary>
        public string RowIDOfSODetail { get; set; }
        /// <summary>
        /// 序列号
        /// </summary>
        public string SN { get; set; }
        /// <summary>
        /// 货号
        /// </summary>
        public string GoodsID { get; set; }
        /// <summary>
        /// 本地货号
        /// </summary>
        public string GoodsCode { get; set; }
        public string Barcode { get; set; }
        /// <summary>
        /// 品牌
        /// </summary>
        public string BrandName { get; set; }
        /// <summary>
        /// 类别
        /// </summary>
        public string Category { get; set; }
        /// <summary>
        /// 品名
        /// </summary>
        public string GoodsName { get; set; }
        /// <summary>
        /// 型号
        /// </summary>
        public string Model { get; set; }
        /// <summary>
        /// 规格 2 规格 3
        /// </summary>
        public string Spec { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string Remark { get; set; }
        /// <summary>
        /// 备用字段
        /// </summary>
        public string UDF1 { get; set; }
        /// <summary>
        /// 备用字段
        /// </summary>
        public string UDF2 { get; set; }
        /// <summary>
        /// 备用字段
        /// </summary>
        public string UDF3 { get; set; }
        /// <summary>
        /// 备用字段
        /// </summary>
        public string UDF4 { get; set; }
        /// <summary>
        /// 备用字段
        /// </summary>
        public string UDF5 { get; set; }

        #region 单位、换算率、单价等
        /// <summary>
        /// 单位 ID
        /// </summary>
        public string UnitID { get; set; }
        /// <summary>
        /// 单位
        /// </summary>
        public string UnitName { get; set; }
        /// <summary>
        /// 是否使用了小单位
        /// </summary>
        public bool IsSmallUnit { get; set; }
        /// <summary>
        /// 小单位 ID
        /// </summary>
        public string SmallUnitID { get; set; }
        /// <summary>
        /// 小单位名称
        /// </summary>
        public string SmallUnitName { get; set; }
        /// <summary>
        /// 1:已经启用
        /// 2:未启用
        /// </summary>
        public int EnabledDoubleUnits { get; set; }
        /// <summary>
        /// 大单位 ID
        /// </summary>
        public string BigUnitID { get; set; }
        /// <summary>
        /// 大单位名称
        /// </summary>
        public string BigUnitName { get; set; }
        /// <summary>
        /// 换算率
        /// </summary>
        public decimal ConversionRate { get; set; }
        #endregion

        /// <summary>
        /// 货品备注，不是订单 ERP_GOODS.GOODS_REMARK
        /// </summary>
        public string GoodsRemark { get; set; }

        /// <summary>
        /// 目前订单处于的操作状态 ID，以颜色和文字表示
        /// 1=开立  2=已审核  3=转采购  4=转仓库  5=已提货 6=作废
        /// </summary>
        public int PurchaseStatusID { get; set; }
        /// <summary>
        /// 目前订单处于的操作状态
        /// </summary>
        public string PurchaseStatusNote { get; set; }
        /// <summary>
        /// 状态颜色
        /// </summary>
        public string StatusColor { get; set; }
        /// <summary>
        /// OrderQty, PurchasedQty, PurchasePrice and ConversionRate are decimals, while Inventory
        /// and ThisTimePurchaseQTY are strings. Arithmetic that mixes them needs an explicit parse.
        /// </summary>
        public decimal OrderQty { get; set; }
        /// <summary>
        /// 系统计算的当前库存
        /// </summary>
        public string Inventory { get; set; }
        /// <summary>
        /// 已采购数量
        /// </summary>
        public decimal PurchasedQty { get; set; }
        /// <summary>
        /// 采购单价
        /// </summary>
        public decimal PurchasePrice { get; set; }
        /// <summary>
        /// 大单价，因为双单位商品直接存入大单位
        /// </summary>
        public decimal PurchasePriceBigUnit { get; set; }
        /// <summary>
        /// 未采购数量
        /// </summary>
        private decimal mdecUnpurchasedQty;

        /// <summary>
        /// 未采购数量
        /// </summary>
        public decimal UnpurchasedQty
        {
            get
            {
                return mdecUnpurchasedQty;
            }
            set
            {
                // Holds whatever was assigned. It is not derived here from OrderQty minus
                // PurchasedQty, so code that changes either of those must update this value too.
                mdecUnpurchasedQty = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("UnpurchasedQty"));
            }
        }
        /// <summary>
        /// 销售订单的标识
        /// </summary>
        public string SOVoucherNo { get; set; }
        /// <summary>
        /// 送货日期
        /// </summary>
        public string ShipDate { get; set; }
        /// <summary>
        /// 来往客户或门店的名称（进货通常为来往客户，销售、盘点、调拨通常为门店）
        /// </summary>
        public string CustomerName { get; set; }

        /// <summary>
        /// 数量
        /// </summary>
        private string mstrThisTimePurchaseQTY;

        /// <summary>
        /// 本次采购数量
        /// </summary>
        public string ThisTimePurchaseQTY
        {
            get
            {
                return mstrThisTimePurchaseQTY;
            }
            set
            {
                // Kept as text so a partly typed or empty entry can be held. It must be parsed
                // before it is used as a quantity.
                mstrThisTimePurchaseQTY = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("ThisTimePurchaseQTY"));
            }
        }

        /// <summary>
        /// "使用库存"按钮是否可见
        /// </summary>
        private int mintVisibleOfBtnUseInventory;

        /// <summary>
        /// "使用库存"按钮是否可见
        /// </summary>
        public int VisibleOfBtnUseInventory
        {
            get
            {
                return mintVisibleOfBtnUseInventory;
            }
            set
            {
                mintVisibleOfBtnUseInventory = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("VisibleOfBtnUseInventory"));
            }
        }

        /// <summary>
        /// 使用库存数量
        /// </summary>
        private decimal mdecUseInventoryQTY;

        /// <summary>
        /// 使用库存数量 利用库存采购
        /// </summary>
        public decimal UseInventoryQTY
        {
            get
            {
                return mdecUseInventoryQTY;
            }
            set
            {
                mdecUseInventoryQTY = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("UseInventoryQTY"));
            }
        }

        /// <summary>
        /// 是否选中
        /// </summary>
        private bool mblnIsChecked;

        /// <summary>
        /// 是否选中
        /// </summary>
        public bool IsChecked
        {
            get
            {
                return mblnIsChecked;
            }
            set
            {
                mblnIsChecked = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("IsChecked"));
            }
        }
        
        /// <summary>
        /// 根据进货订单重新计算销售订单明细的已采购数量
        /// </summary>
        /// <param name="mcolGoodsChose"></param>
        /// <returns>-1:Error!  1:OK</returns>
        public static int UpdatePurchaedQtyForSO(ObservableCollection<GoodsChoseClass> mcolGoodsChose)
        {
            // For each chosen goods row tied to a sales-order detail, re-sums the quantities on
            // purchase-order details that reference that detail and writes the result into
            // so_detail.purchased_qty. Rows whose RowIDOfSODetail is null or parses to -1 are
            // skipped. Double-unit goods sum small-unit and big-unit quantities separately, then
            // convert them into the unit the sales-order detail uses. Single-unit goods take one
            // plain sum. The first failing update stops the loop, and details updated before it
            // stay updated.
            int i;
            // Starts at 1, so input with no qualifying rows reports success. After that it holds
            // the last ExecuteSQL result, which is what a successful run returns.
            int intReturn = 1;
            try
            {
                //将该订单中所有明细的“已采购数量”根据进货订单重新输入
                for (i = 0; i < mcolGoodsChose.Count; i++)
                {

                    // int.Parse throws on a non-numeric ID. The exception is caught below, and the
                    // method returns -1 after showing the message.
                    if (mcolGoodsChose[i].RowIDOfSODetail != null && int.Parse(mcolGoodsChose[i].RowIDOfSODetail) != -1)
                    {
                        // Parsed again into a local. It is used as a plain integer in every query
                        // and in the update below.
                        int intRowIDOfSODetail = int.Parse(mcolGoodsChose[i].RowIDOfSODetail);
                        string decBigTemp, decSmallTemp;
                        // EnabledDoubleUnits on the chosen goods row is a bool, whereas
                        // PurchaseAdviserClass stores its own flag as an int.
                        if (mcolGoodsChose[i].EnabledDoubleUnits)
                        {
                            // Summing per unit ID keeps small and big quantities apart, because
                            // they cannot be added before conversion. The unit IDs are escaped and
                            // quoted by QuoteSqlValue. The row ID is an int, so it is concatenated
                            // directly.
                            decSmallTemp = MysqlClass.GetOneFieldValue("select sum(qty) as total from po_detail  where row_id_of_so_detail="
                                + intRowIDOfSODetail + " and unit_id=" + QuoteSqlValue(mcolGoodsChose[i].SmallUnitID));
                            // An absent or empty result is replaced by "0", as is the big-unit sum
                            // below, so the decimal.Parse calls that follow succeed.
                            if (decSmallTemp == null || decSmallTemp.Length <= 0) decSmallTemp = "0";
                            decBigTemp = MysqlClass.GetOneFieldValue("select sum(qty) as total from po_detail  where row_id_of_so_detail="
                                + intRowIDOfSODetail + " and unit_id=" + QuoteSqlValue(mcolGoodsChose[i].BigUnitID));
                            if (decBigTemp == null || decBigTemp.Length <= 0) decBigTemp = "0";
                            // The total has to be expressed in the unit recorded on the
                            // sales-order detail itself. The branch below reads so_detail.unit_id
                            // and compares it with the small unit ID.
                            string decTotal;
                            //查看该订单明细中使用的单位
                            if (MysqlClass.GetOneFieldValue("select unit_id from so_detail where row_id="
                                + intRowIDOfSODetail).Equals(mcolGoodsChose[i].SmallUnitID))
                            {
                                // Small-unit detail: the big quantity is multiplied by the
                                // conversion rate, the small quantity is added, and the result is
                                // rounded to the system's quantity decimal places. Example: rate
                                // 12, big sum 2 and small sum 5 give 2 × 12 + 5 = 29.
                                decTotal = (Math.Round(decimal.Parse(decBigTemp) * mcolGoodsChose[i].UnitConversionRate
                                    + decimal.Parse(decSmallTemp), Var.gSysParas.QtyDecimalPlaces)).ToString();
                            }
                            else
                            {
                                // Otherwise the total is expressed in big units: the small
                                // quantity is divided by the conversion rate and added to the big
                                // sum. Example: rate 12, big sum 2 and small sum 6 give 2 + 6 / 12
                                // = 2.5. Math.Round on decimal uses banker's rounding by default,
                                // so with zero decimal places 2.5 becomes 2 and 3.5 becomes 4.
                                decimal decTemp;
                                if (mcolGoodsChose[i].UnitConversionRate != 0)
                                {
                                    decTemp = (Math.Round(decimal.Parse(decBigTemp) +
                                        decimal.Parse(decSmallTemp) / mcolGoodsChose[i].UnitConversionRate, Var.gSysParas.QtyDecimalPlaces));
                                }
                                else
                                {
                                    decTemp = (Math.Round(decimal.Parse(decBigTemp) +
                                        decimal.Parse(decSmallTemp) / mcolGoodsChose[i].UnitConversionRate, Var.gSysParas.QtyDecimalPlaces));
                                }
                                //强制转换为 string 类型并保存到数据库，从而避免出现浮点误差。
                                decTotal = decTemp.ToString();
                            }
                            // Updates the one so_detail row. A negative result from ExecuteSQL is
                            // returned at once, so later rows are not processed and earlier
                            // updates are not undone here.
                            intReturn = MysqlClass.ExecuteSQL("update so_detail set purchased_qty=" + decTotal + " where row_id=" + intRowIDOfSODetail);
                            if (intReturn < 0)
                                return intReturn;
                        }
                        else
                        {
                            // Single-unit goods: every purchase line for this detail is summed
                            // regardless of unit_id. The sum text is written back as returned,
                            // without rounding.
                            decBigTemp = MysqlClass.GetOneFieldValue("select sum(qty) as total from po_detail  where row_id_of_so_detail=" + intRowIDOfSODetail);
                            if (decBigTemp == null || decBigTemp.Length <= 0) decBigTemp = "0";
                            intReturn = MysqlClass.ExecuteSQL("update so_detail set purchased_qty=" + decBigTemp + " where row_id=" + intRowIDOfSODetail);
                            if (intReturn < 0)
                                return intReturn;
                        }



                    }
                }

            }
            catch (Exception obj)
            {
                // Any exception, including a parse failure, ends the whole run. The message is
                // shown and -1 is returned, and updates made before the failure remain in place.
                intReturn = -1;
                System.Windows.MessageBox.Show(obj.Message);

            }
            return intReturn;
        }

        /// <summary>
        /// Turns a value into a quoted SQL string literal. Convert.ToString gives its text,
        /// MySqlHelper.EscapeString escapes quotes and other special characters, and the result is
        /// wrapped in single quotes, so it can be concatenated straight after "=" in a query.
        /// </summary>
        private static string QuoteSqlValue(object value)
        {
            return "'" + MySqlHelper.EscapeString(Convert.ToString(value)) + "'";
        }
    }
}
