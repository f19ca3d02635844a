namespace seltalor.MyClass
{
    /// <summary>
    /// 客户收货地址(customer_supplier_addr表的一行)，用于客户资料窗口的地址列表
    /// </summary>
    public class AddressClasss
    {
        /// <summary>
        /// 地址ID
        /// </summary>
        public int AddrID { get; set; }

        /// <summary>
        /// 联系人
        /// </summary>
        public string Contact { get; set; }

        /// <summary>
        /// 手机
        /// </summary>
        public string Mobile { get; set; }

        /// <summary>
        /// 电话
        /// </summary>
        public string Tel { get; set; }

        /// <summary>
        /// 地址
        /// </summary>
        public string Address { get; set; }

        /// <summary>
        /// 电子邮件
        /// </summary>
        public string Email { get; set; }

        /// <summary>
        /// 微信
        /// </summary>
        public string Wechat { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string Remark { get; set; }

        /// <summary>
        /// 新增的地址(尚未保存)
        /// </summary>
        public bool IsNewAdded { get; set; }

        /// <summary>
        /// 是否显示删除按钮
        /// </summary>
        public bool IsVisibleDeleteBtn { get; set; }
    }
}
