using System.Collections.ObjectModel;

namespace seltalor.MyClass
{
    /// <summary>
    /// Flat record of one goods. Apart from the three spec type IDs and InitialData, every field is
    /// a string, so quantities, prices and flags such as IsMultiSpec and EnabledDoubleUnits are
    /// held as text and must be parsed where they are used. Prices come in small-unit and big-unit
    /// pairs. InitialData is null until it is assigned.
    /// </summary>
    class GoodsExcel
    {
        /// <summary>
        /// 商品编号
        /// </summary>
        public string GoodsCode { get; set; }

     
        /// <summary>
        /// 条码
        /// </summary>
        public string Barcode { get; set; }

        /// <summary>
        /// 品牌ID
        /// </summary>
        public string BrandID { get; set; }

        /// <summary>
        /// 品牌名称
        /// </summary>
        public string BrandName { get; set; }

        /// <summary>
        /// 商品名称
        /// </summary>
        public string GoodsName { get; set; }

        /// <summary>
        /// 产品分类名称
        /// </summary>
        public string CategoryName { get; set; }

        /// <summary>
        /// 型号
        /// </summary>
        public string Model { get; set; }

        /// <summary>
        /// 规格
        /// </summary>
        public string Spec { get; set; }


        /// <summary>
        /// 是否多规格 非1及0
        /// </summary>
        public string IsMultiSpec { get; set; }

        /// <summary>
        /// 规格类型ID1
        /// </summary>
        public int SpecTypeID1 { get; set; }

        /// <summary>
        /// 规格ID1
        /// </summary>
        public string SpecID1 { get; set; }

        /// <summary>
        /// 规格名称1
        /// </summary>
        public string SpecName1 { get; set; }

        /// <summary>
        /// Type of the second spec, paired with SpecID2 and SpecName2. As an int it reads 0 when
        /// never set, like SpecTypeID1 and SpecTypeID3.
        /// </summary>
        public int SpecTypeID2 { get; set; }

        /// <summary>
        /// 规格ID2
        /// </summary>
        public string SpecID2 { get; set; }

        /// <summary>
        /// 规格名称2
        /// </summary>
        public string SpecName2 { get; set; }

        /// <summary>
        /// 规格类型ID3
        /// </summary>
        public int SpecTypeID3 { get; set; }

        /// <summary>
        /// 规格ID3
        /// </summary>
        public string SpecID3 { get; set; }

        /// <summary>
        /// 规格名称3
        /// </summary>
        public string SpecName3 { get; set; }

        /// <summary>
        /// 款式ID
        /// </summary>
        public string GroupID { get; set; }

        /// <summary>
        /// 生产地区
        /// </summary>
        public string ProductionPlace { get; set; }

        /// <summary>
        /// 级别
        /// </summary>
        public string Grade { get; set; }

        /// <summary>
        /// 其他
        /// </summary>
        public string Other { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string Remark { get; set; }

        /// <summary>
        /// 供应商名称,为了转入Combobox采用名称
        /// </summary>
        public string SupplierName { get; set; }

        /// <summary>
        /// 自定义1
        /// </summary>
        public string UDF1 { get; set; }

        /// <summary>
        /// 自定义2,在这里是采购备注
        /// </summary>
        public string UDF2 { get; set; }

        /// <summary>
        /// 自定义3
        /// </summary>
        public string UDF3 { get; set; }

        /// <summary>
        /// 自定义4
        /// </summary>
        public string UDF4 { get; set; }

        /// <summary>
        /// 自定义5
        /// </summary>
        public string UDF5 { get; set; }

        /// <summary>
        /// 基本单位名称
        /// </summary>
        public string SmallUnitName { get; set; }

        /// <summary>
        /// 启用双单位
        /// </summary>
        public string EnabledDoubleUnits { get; set; }

        /// <summary>
        /// 大单位名称
        /// </summary>
        public string BigUnitName { get; set; }

        /// <summary>
        /// 单位换算率
        /// </summary>
        public string ConversionRate { get; set; }

        /// <summary>
        /// 零售价
        /// </summary>
        public string RetailPrice { get; set; }

        /// <summary>
        /// 批发价
        /// </summary>
        public string WholesalePrice { get; set; }

        /// <summary>
        /// 采购价
        /// </summary>
        public string PurchasingPrice { get; set; }

        /// <summary>
        /// 大单位标签零售价
        /// </summary>
        public string RetailPriceOfBigUnit { get; set; }

        /// <summary>
        /// 大单位标签批发价
        /// </summary>
        public string WholesalePriceOfBigUnit { get; set; }

        /// <summary>
        /// 大单位标签采购价
        /// </summary>
        public string PurchasingPriceOfBigUnit { get; set; }

        /// <summary>
        /// 最小库存
        /// </summary>
        public string MinStock { get; set; }

        /// <summary>
        /// 最大库存
        /// </summary>
        public string MaxStock { get; set; }

        /// <summary>
        /// 期初余额
        /// </summary>
        public  ObservableCollection<InitialData> InitialData { get; set; }

    }//GoodsExcel结束
}
