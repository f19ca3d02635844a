/*
 * A plain data row describing one goods item by string fields (codes, names, category, model,
 * spec, remark, unit and five UDF fields) with a decimal Qty and Amount. The class has no
 * behaviour, so any grouping, totalling or formatting is done by the code that fills or reads it.
 */
namespace seltalor.MyClass
{
    /// <summary>
    /// 按商品统计销售：每个商品的数量与金额
    /// </summary>
    public class SSByGoodsClass
    {
        public string SN { get; set; }
        public string GoodsID { get; set; }
        public string GoodsCode { get; set; }
        public string Barcode { get; set; }
        public string BrandName { get; set; }
        public string Category { get; set; }
        public string GoodsName { get; set; }
        public string Model { get; set; }
        public string Spec { get; set; }
        public string Remark { get; set; }
        public string UDF1 { get; set; }
        public string UDF2 { get; set; }
        public string UDF3 { get; set; }
        public string UDF4 { get; set; }
        public string UDF5 { get; set; }
        public string UnitName { get; set; }
        public decimal Qty { get; set; }
        public decimal Amount { get; set; }
    }
}
