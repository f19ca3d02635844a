/*
 * Holds a hard drive's model and physical SN as two plain strings that raise no notifications.
 */
namespace seltalor.MyClass
{
    /// <summary>
    /// 硬盘信息：型号与物理序列号
    /// </summary>
    class HardDriveClass
    {
        public string Model { get; set; }
        public string PhysicalSN { get; set; }
    }
}
