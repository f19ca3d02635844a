namespace seltalor.MyClass
{
    /// <summary>
    /// 客户或供应商的一个联系地址（customer_supplier_addr）
    /// </summary>
    public class AddressClasss
    {
        public int AddrID { get; set; }
        public string Contact { get; set; }
        public string Mobile { get; set; }
        public string Tel { get; set; }
        public string Wechat { get; set; }
        public string Email { get; set; }
        public string Address { get; set; }
        public string Remark { get; set; }
        /// <summary>
        /// Both flags are kept only on this object. Nothing in the class ties them to AddrID or to
        /// each other.
        /// </summary>
        public bool IsNewAdded { get; set; }
        public bool IsVisibleDeleteBtn { get; set; }
    }
}
