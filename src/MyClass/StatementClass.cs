namespace seltalor.MyClass
{
    /// <summary>
    /// One line of a statement, combining voucher fields, goods fields, and the collection, payment
    /// and added due for that voucher. Every member is a string, including SN, Qty, UnitPrice and
    /// Amount, so sums need parsing first. Sorting on the text puts SN 10 before 9.
    /// </summary>
    class StatementClass
    {
        /// <summary>
        /// 序号
        /// </summary>
        public string SN { get; set; }

        /// <summary>
        /// 单据ID
        /// </summary>
        public string VoucherID { get; set; }

        /// <summary>
        /// 单据日期
        /// </summary>
        public string VoucherDate { get; set; }

        /// <summary>
        /// 单据类型ID
        /// </summary>
        public string VoucherTypeID { get; set; }

        /// <summary>
        /// 单据类型名称
        /// </summary>
        public string VoucherTypeName { get; set; }

        /// <summary>
        /// 单据编号
        /// </summary>
        public string VoucherNo { get; set; }

        /// <summary>
        /// 商品ID
        /// </summary>
        public string GoodsID { get; set; }

        /// <summary>
        /// 商品编号
        /// </summary>
        public string GoodsCode { get; set; }

        /// <summary>
        /// 商品条码
        /// </summary>
        public string Barcode { get; set; }

        /// <summary>
        /// 品牌名称
        /// </summary>
        public string BrandName { get; set; }

        /// <summary>
        /// 商品名称
        /// </summary>
        public string GoodsName { get; set; }

        /// <summary>
        /// 规格
        /// </summary>
        public string Model { get; set; }

        /// <summary>
        /// 商品自定义规格
        /// </summary>
        public string Spec { get; set; }

        /// <summary>
        /// 单据备注
        /// </summary>
        public string Remark { get; set; }

        /// <summary>
        /// 自定义1
        /// </summary>
        public string UDF1 { get; set; }

        /// <summary>
        /// 自定义2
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
        /// 商品类别名称
        /// </summary>
        public string Category { get; set; }

        /// <summary>
        /// 单位ID
        /// </summary>
        public string UnitID { get; set; }

        /// <summary>
        /// 单位名称
        /// </summary>
        public string UnitName { get; set; }

        /// <summary>
        /// 数量
        /// </summary>
        public string Qty { get; set; }

        /// <summary>
        /// 单价
        /// </summary>
        public string UnitPrice { get; set; }

        /// <summary>
        /// 金额
        /// </summary>
        public string Amount { get; set; }

        /// <summary>
        /// 收款
        /// </summary>
        public string ThisCollection { get; set; }

        /// <summary>
        /// 付款
        /// </summary>
        public string ThisPayment { get; set; }

        /// <summary>
        /// 本次欠款
        /// </summary>
        public string DueAdded { get; set; }

    }
}
