namespace seltalor.MyClass
{
    /// <summary>
    /// 系统参数
    /// </summary>
    class SysPara
    {
        /// <summary>
        /// 是否启用双单位
        /// </summary>
        public bool EnabledDoubleUnits { get; set; }
        /// <summary>
        /// 销售结算单默认为全额结算
        /// </summary>
        public bool DefaultFullPaymentForSaleBill { get; set; }
        /// <summary>
        /// 是否允许负库存
        /// </summary>
        public bool AllowNegativeInventory { get; set; }
        /// <summary>
        /// 是否启用单行折扣
        /// </summary>
        public bool EnabledSingleRowDiscount { get; set; }
        /// <summary>
        /// 是否启用整单折扣
        /// </summary>
        public bool EnabledWholeDiscount { get; set; }
        /// <summary>
        /// 是否启用条码
        /// </summary>
        public bool EnabledBarcode { get; set; }
        /// <summary>
        /// 是否启用货位
        /// </summary>
        public bool EnabledGoodsLocation { get; set; }
        /// <summary>
        /// 数量小数位数
        /// </summary>
        public int QtyDecimalPlaces { get; set; }
        /// <summary>
        /// 换算系数小数位数
        /// </summary>
        public int ConversationRateDecimalPlaces { get; set; }
        /// <summary>
        /// 单件成本小数位数
        /// </summary>
        public int UnitCostDecimalPlaces { get; set; }
        /// <summary>
        /// 单价小数位数
        /// </summary>
        public int PriceDecimalPlaces { get; set; }
        /// <summary>
        /// 金额小数位数
        /// </summary>
        public int AmountDecimalPlaces { get; set; }
        /// <summary>
        /// 默认查询最近几个月数据
        /// </summary>
        public int DefaultShowRecentMonthsForQuery { get; set; }
        /// <summary>
        /// 启用预计交货日期（启用后，销售订单中增加预计交货日期栏位）
        /// </summary>
        public bool SeparateShipDateSO { get; set; }
        /// <summary>
        /// 启用价格等级1
        /// </summary>
        public bool EnabledUDFPriceLevel1 { get; set; }
        /// <summary>
        /// 启用价格等级2
        /// </summary>
        public bool EnabledUDFPriceLevel2 { get; set; }
        /// <summary>
        /// 启用价格等级3
        /// </summary>
        public bool EnabledUDFPriceLevel3 { get; set; }
        /// <summary>
        /// 启用价格等级4
        /// </summary>
        public bool EnabledUDFPriceLevel4 { get; set; }
        /// <summary>
        /// 启用价格等级5
        /// </summary>
        public bool EnabledUDFPriceLevel5 { get; set; }
        /// <summary>
        /// 价格等级1
        /// </summary>
        public string UDFPriceLevelName1 { get; set; }
        /// <summary>
        /// 价格等级2
        /// </summary>
        public string UDFPriceLevelName2 { get; set; }
        /// <summary>
        /// 价格等级3
        /// </summary>
        public string UDFPriceLevelName3 { get; set; }
        /// <summary>
        /// 价格等级4
        /// </summary>
        public string UDFPriceLevelName4 { get; set; }
        /// <summary>
        /// 价格等级5
        /// </summary>
        public string UDFPriceLevelName5 { get; set; }
        /// <summary>
        /// 启用商品自定义字段
        /// </summary>
        public bool EnabledGoodsUDF { get; set; }
        /// <summary>
        /// 启用商品自定义字段1
        /// </summary>
        public bool EnabledGoodsUDF1 { get; set; }
        /// <summary>
        /// 启用商品自定义字段2
        /// </summary>
        public bool EnabledGoodsUDF2 { get; set; }
        /// <summary>
        /// 启用商品自定义字段3
        /// </summary>
        public bool EnabledGoodsUDF3 { get; set; }
        /// <summary>
        /// 启用商品自定义字段4
        /// </summary>
        public bool EnabledGoodsUDF4 { get; set; }
        /// <summary>
        /// 启用商品自定义字段5
        /// </summary>
        public bool EnabledGoodsUDF5 { get; set; }
        /// <summary>
        /// 商品自定义字段1
        /// </summary>
        public string GoodsUDFName1 { get; set; }
        /// <summary>
        /// 商品自定义字段2
        /// </summary>
        public string GoodsUDFName2 { get; set; }
        /// <summary>
        /// 商品自定义字段3
        /// </summary>
        public string GoodsUDFName3 { get; set; }
        /// <summary>
        /// 商品自定义字段4
        /// </summary>
        public string GoodsUDFName4 { get; set; }
        /// <summary>
        /// 商品自定义字段5
        /// </summary>
        public string GoodsUDFName5 { get; set; }
        /// <summary>
        /// 单据编号包含时间和日期
        /// </summary>
        public bool VoucherNoIncludeTime { get; set; }
    }
}
