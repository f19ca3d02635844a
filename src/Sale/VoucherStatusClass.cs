namespace seltalor.Sale
{
    /// <summary>
    /// 销售订单状态(so.status_id)，随发货数量而变：未发货、部分发货、已全部发货(关闭)
    /// </summary>
    public static class VoucherStatusClass
    {
        public const int SO_STATUS_DRAFT = 0;
        public const int SO_STATUS_CONFIRMED = 1;
        public const int SO_STATUS_CLOSED = 3;
    }
}
