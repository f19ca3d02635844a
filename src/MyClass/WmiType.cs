namespace seltalor.MyClass
{
    /// <summary>
    /// MacClass 预先查询的 WMI 类，每个名称即 "SELECT * FROM 名称" 中的类名
    /// </summary>
    enum WmiType
    {
        Win32_Processor
    }
}
