/*
 * Holds one goods row of a document as a bindable object. Every property pairs a private field
 * with a setter that stores the value and then raises PropertyChanged under the property's own
 * name, so a bound view refreshes just that cell. Quantities, prices and dates are kept as the
 * strings given. No setter parses, checks or derives anything from another field. There is no
 * constructor, so strings start null, bools false and the numeric fields zero until a caller fills
 * them.
 */
using System.ComponentModel;

namespace seltalor.MyClass
{
    /// <summary>
    /// 单据中选中的一行商品（报价、订单、销售、采购、调拨、盘点、出入库、专属价格）
    /// </summary>
    public class GoodsChoseClass : INotifyPropertyChanged
    {
        /// <summary>
        /// Stays null while nothing listens, and OnPropertyChanged tests for that before raising.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Every setter calls this. The name passed must match the property name exactly, because a
        /// listener such as a binding compares it, and a misspelt name leaves that cell stale
        /// without any error.
        /// </summary>
        private void OnPropertyChanged(string strPropertyName)
        {
            // Invoking the event with no subscribers would throw NullReferenceException, hence the
            // null test.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(strPropertyName));
        }

        private string mstrSN;
        /// <summary>
        /// Setters raise the event on every assignment, including when the new value equals the old
        /// one, so listeners re-read the value even if nothing changed.
        /// </summary>
        public string SN { get { return mstrSN; } set { mstrSN = value; OnPropertyChanged("SN"); } }

        private string mstrSNAndGoodsID;
        /// <summary>
        /// Set on its own, apart from SN and GoodsID. Nothing here combines those two, so a caller
        /// changing either one must set this property as well.
        /// </summary>
        public string SNAndGoodsID { get { return mstrSNAndGoodsID; } set { mstrSNAndGoodsID = value; OnPropertyChanged("SNAndGoodsID"); } }

        private string mstrRowNo;
        public string RowNo { get { return mstrRowNo; } set { mstrRowNo = value; OnPropertyChanged("RowNo"); } }

        private string mstrDetailID;
        public string DetailID { get { return mstrDetailID; } set { mstrDetailID = value; OnPropertyChanged("DetailID"); } }

        private string mstrGoodsID;
        public string GoodsID { get { return mstrGoodsID; } set { mstrGoodsID = value; OnPropertyChanged("GoodsID"); } }

        private string mstrGoodsCode;
        public string GoodsCode { get { return mstrGoodsCode; } set { mstrGoodsCode = value; OnPropertyChanged("GoodsCode"); } }

        private string mstrBarcode;
        public string Barcode { get { return mstrBarcode; } set { mstrBarcode = value; OnPropertyChanged("Barcode"); } }

        private string mstrBrandName;
        public string BrandName { get { return mstrBrandName; } set { mstrBrandName = value; OnPropertyChanged("BrandName"); } }

        private string mstrGoodsName;
        public string GoodsName { get { return mstrGoodsName; } set { mstrGoodsName = value; OnPropertyChanged("GoodsName"); } }

        private string mstrModel;
        public string Model { get { return mstrModel; } set { mstrModel = value; OnPropertyChanged("Model"); } }

        private string mstrSpec;
        public string Spec { get { return mstrSpec; } set { mstrSpec = value; OnPropertyChanged("Spec"); } }

        private string mstrUDF1;
        /// <summary>
        /// UDF1 to UDF5 are five independent strings handled identically, and this class reads none
        /// of them.
        /// </summary>
        public string UDF1 { get { return mstrUDF1; } set { mstrUDF1 = value; OnPropertyChanged("UDF1"); } }

        private string mstrUDF2;
        public string UDF2 { get { return mstrUDF2; } set { mstrUDF2 = value; OnPropertyChanged("UDF2"); } }

        private string mstrUDF3;
        public string UDF3 { get { return mstrUDF3; } set { mstrUDF3 = value; OnPropertyChanged("UDF3"); } }

        private string mstrUDF4;
        public string UDF4 { get { return mstrUDF4; } set { mstrUDF4 = value; OnPropertyChanged("UDF4"); } }

        private string mstrUDF5;
        public string UDF5 { get { return mstrUDF5; } set { mstrUDF5 = value; OnPropertyChanged("UDF5"); } }

        private string mstrRemark;
        public string Remark { get { return mstrRemark; } set { mstrRemark = value; OnPropertyChanged("Remark"); } }

        private bool mblnEnabledDoubleUnits;
        /// <summary>
        /// EnabledDoubleUnits and the unit fields below are independent values. The class never
        /// fills UnitID or UnitName from the small or big unit, and never sets
        /// IsVisibleForSwitchUnitIcon from EnabledDoubleUnits, so a caller switching units must set
        /// each affected field itself.
        /// </summary>
        public bool EnabledDoubleUnits { get { return mblnEnabledDoubleUnits; } set { mblnEnabledDoubleUnits = value; OnPropertyChanged("EnabledDoubleUnits"); } }

        private string mstrSmallUnitID;
        public string SmallUnitID { get { return mstrSmallUnitID; } set { mstrSmallUnitID = value; OnPropertyChanged("SmallUnitID"); } }

        private string mstrSmallUnitName;
        public string SmallUnitName { get { return mstrSmallUnitName; } set { mstrSmallUnitName = value; OnPropertyChanged("SmallUnitName"); } }

        private string mstrBigUnitID;
        public string BigUnitID { get { return mstrBigUnitID; } set { mstrBigUnitID = value; OnPropertyChanged("BigUnitID"); } }

        private string mstrBigUnitName;
        public string BigUnitName { get { return mstrBigUnitName; } set { mstrBigUnitName = value; OnPropertyChanged("BigUnitName"); } }

        private decimal mdecUnitConversionRate;
        /// <summary>
        /// Stored as a decimal, unlike the string quantities and prices, and it stays zero until
        /// set, so a caller dividing by it has to handle that zero.
        /// </summary>
        public decimal UnitConversionRate { get { return mdecUnitConversionRate; } set { mdecUnitConversionRate = value; OnPropertyChanged("UnitConversionRate"); } }

        private string mstrUnitConversionRateDetail;
        /// <summary>
        /// Not built from UnitConversionRate here, so changing the rate leaves this text as it was
        /// until it is set too.
        /// </summary>
        public string UnitConversionRateDetail { get { return mstrUnitConversionRateDetail; } set { mstrUnitConversionRateDetail = value; OnPropertyChanged("UnitConversionRateDetail"); } }

        private string mstrUnitID;
        public string UnitID { get { return mstrUnitID; } set { mstrUnitID = value; OnPropertyChanged("UnitID"); } }

        private string mstrUnitName;
        public string UnitName { get { return mstrUnitName; } set { mstrUnitName = value; OnPropertyChanged("UnitName"); } }

        private bool mblnUnsingSmallUnit;
        /// <summary>
        /// Kept under its spelling UnsingSmallUnit, and the string passed to OnPropertyChanged must
        /// match it, so renaming the property means changing both.
        /// </summary>
        public bool UnsingSmallUnit { get { return mblnUnsingSmallUnit; } set { mblnUnsingSmallUnit = value; OnPropertyChanged("UnsingSmallUnit"); } }

        private bool mblnIsVisibleForSwitchUnitIcon;
        public bool IsVisibleForSwitchUnitIcon { get { return mblnIsVisibleForSwitchUnitIcon; } set { mblnIsVisibleForSwitchUnitIcon = value; OnPropertyChanged("IsVisibleForSwitchUnitIcon"); } }

        private string mstrWarehouseID;
        public string WarehouseID { get { return mstrWarehouseID; } set { mstrWarehouseID = value; OnPropertyChanged("WarehouseID"); } }

        private string mstrWarehouseName;
        public string WarehouseName { get { return mstrWarehouseName; } set { mstrWarehouseName = value; OnPropertyChanged("WarehouseName"); } }

        private string mstrGoodsLocation;
        public string GoodsLocation { get { return mstrGoodsLocation; } set { mstrGoodsLocation = value; OnPropertyChanged("GoodsLocation"); } }

        private string mstrQTY;
        /// <summary>
        /// Quantities are strings, so a caller doing arithmetic must parse them and be ready for
        /// null, empty or unparsable text, since no setter checks the format.
        /// </summary>
        public string QTY { get { return mstrQTY; } set { mstrQTY = value; OnPropertyChanged("QTY"); } }

        private string mstrQTYInStock;
        public string QTYInStock { get { return mstrQTYInStock; } set { mstrQTYInStock = value; OnPropertyChanged("QTYInStock"); } }

        private string mstrQTYStockCount;
        public string QTYStockCount { get { return mstrQTYStockCount; } set { mstrQTYStockCount = value; OnPropertyChanged("QTYStockCount"); } }

        private string mstrInventoryWarehouseFrom;
        public string InventoryWarehouseFrom { get { return mstrInventoryWarehouseFrom; } set { mstrInventoryWarehouseFrom = value; OnPropertyChanged("InventoryWarehouseFrom"); } }

        private string mstrInventoryWarehouseTo;
        public string InventoryWarehouseTo { get { return mstrInventoryWarehouseTo; } set { mstrInventoryWarehouseTo = value; OnPropertyChanged("InventoryWarehouseTo"); } }

        private string mstrOrderQTY;
        public string OrderQTY { get { return mstrOrderQTY; } set { mstrOrderQTY = value; OnPropertyChanged("OrderQTY"); } }

        private string mstrShippedQTY;
        public string ShippedQTY { get { return mstrShippedQTY; } set { mstrShippedQTY = value; OnPropertyChanged("ShippedQTY"); } }

        private string mstrUnShippedQTY;
        /// <summary>
        /// Not computed from OrderQTY and ShippedQTY, so updating either of those leaves this value
        /// unchanged until it is set explicitly.
        /// </summary>
        public string UnShippedQTY { get { return mstrUnShippedQTY; } set { mstrUnShippedQTY = value; OnPropertyChanged("UnShippedQTY"); } }

        private string mstrUnitPrice;
        public string UnitPrice { get { return mstrUnitPrice; } set { mstrUnitPrice = value; OnPropertyChanged("UnitPrice"); } }

        private string mstrDiscountRate;
        public string DiscountRate { get { return mstrDiscountRate; } set { mstrDiscountRate = value; OnPropertyChanged("DiscountRate"); } }

        private string mstrPriceAfterDiscount;
        /// <summary>
        /// PriceAfterDiscount and Amount have no link to UnitPrice, DiscountRate or QTY here.
        /// Whoever edits one of them must recompute and set the others, and each set raises its own
        /// notification.
        /// </summary>
        public string PriceAfterDiscount { get { return mstrPriceAfterDiscount; } set { mstrPriceAfterDiscount = value; OnPropertyChanged("PriceAfterDiscount"); } }

        private string mstrAmount;
        public string Amount { get { return mstrAmount; } set { mstrAmount = value; OnPropertyChanged("Amount"); } }

        private string mstrLatestPurchasePrice;
        public string LatestPurchasePrice { get { return mstrLatestPurchasePrice; } set { mstrLatestPurchasePrice = value; OnPropertyChanged("LatestPurchasePrice"); } }

        private string mstrRetailPrice;
        public string RetailPrice { get { return mstrRetailPrice; } set { mstrRetailPrice = value; OnPropertyChanged("RetailPrice"); } }

        private string mstrRetailPriceBigUnit;
        /// <summary>
        /// The big-unit prices are stored beside the small-unit ones and are not derived from them
        /// through UnitConversionRate.
        /// </summary>
        public string RetailPriceBigUnit { get { return mstrRetailPriceBigUnit; } set { mstrRetailPriceBigUnit = value; OnPropertyChanged("RetailPriceBigUnit"); } }

        private string mstrWholesalesPrice;
        public string WholesalesPrice { get { return mstrWholesalesPrice; } set { mstrWholesalesPrice = value; OnPropertyChanged("WholesalesPrice"); } }

        private string mstrWholesalesPriceBigUnit;
        public string WholesalesPriceBigUnit { get { return mstrWholesalesPriceBigUnit; } set { mstrWholesalesPriceBigUnit = value; OnPropertyChanged("WholesalesPriceBigUnit"); } }

        private string mstrExclusivePriceSmallUnit;
        public string ExclusivePriceSmallUnit { get { return mstrExclusivePriceSmallUnit; } set { mstrExclusivePriceSmallUnit = value; OnPropertyChanged("ExclusivePriceSmallUnit"); } }

        private string mstrExclusivePriceBigUnit;
        public string ExclusivePriceBigUnit { get { return mstrExclusivePriceBigUnit; } set { mstrExclusivePriceBigUnit = value; OnPropertyChanged("ExclusivePriceBigUnit"); } }

        private string mstrShipDate;
        /// <summary>
        /// Held as text, so no date parsing or culture formatting happens in this class.
        /// </summary>
        public string ShipDate { get { return mstrShipDate; } set { mstrShipDate = value; OnPropertyChanged("ShipDate"); } }

        private string mstrSOVoucherNo;
        public string SOVoucherNo { get { return mstrSOVoucherNo; } set { mstrSOVoucherNo = value; OnPropertyChanged("SOVoucherNo"); } }

        private string mstrRowIDOfSODetail;
        /// <summary>
        /// Independent of SOVoucherNo, and nothing here checks that the two agree.
        /// </summary>
        public string RowIDOfSODetail { get { return mstrRowIDOfSODetail; } set { mstrRowIDOfSODetail = value; OnPropertyChanged("RowIDOfSODetail"); } }

        private bool mblnIsEnabled;
        public bool IsEnabled { get { return mblnIsEnabled; } set { mblnIsEnabled = value; OnPropertyChanged("IsEnabled"); } }

        private bool mblnIsNewAdded;
        /// <summary>
        /// IsNewAdded and NeedToSave start false on a new object and change only when a caller
        /// assigns them.
        /// </summary>
        public bool IsNewAdded { get { return mblnIsNewAdded; } set { mblnIsNewAdded = value; OnPropertyChanged("IsNewAdded"); } }

        private bool mblnNeedToSave;
        public bool NeedToSave { get { return mblnNeedToSave; } set { mblnNeedToSave = value; OnPropertyChanged("NeedToSave"); } }

        private int mintCanDelete;
        /// <summary>
        /// An int rather than a bool, and this class gives its values no meaning. It starts at
        /// zero.
        /// </summary>
        public int CanDelete { get { return mintCanDelete; } set { mintCanDelete = value; OnPropertyChanged("CanDelete"); } }
    }
}
