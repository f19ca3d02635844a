/*
 * Carries one row of a receivable or payable detail list as plain auto-properties, with amounts
 * kept as strings. Nothing raises change notification, so changing a property after binding does
 * not refresh the view.
 */
namespace seltalor.MyClass
{
    /// <summary>
    /// 应收应付明细的一行：单据及其增加的欠款与结余
    /// </summary>
    public class MoneyIOClass
    {
        public string SN { get; set; }
        public string VoucherDate { get; set; }
        public string VoucherTypeID { get; set; }
        public string VoucherTypeName { get; set; }
        public string VoucherNo { get; set; }
        public string CustomerOrSupplier { get; set; }
        public string Desc { get; set; }
        public string DueAdded { get; set; }
        public string DueEnd { get; set; }
    }
}
