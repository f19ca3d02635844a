/*
 * Holds one row's SN, description and amount as plain strings, with no change notification.
 */
namespace seltalor.MyClass
{
    /// <summary>
    /// 净利润表的一行
    /// </summary>
    public class NetProfitClass
    {
        public string SN { get; set; }
        public string Desc { get; set; }
        public string Amount { get; set; }
    }
}
