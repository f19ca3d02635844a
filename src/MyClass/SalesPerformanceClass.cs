/*
 * A plain data row per employee, where SalesAmount is held as a string rather than a number.
 */
namespace seltalor.MyClass
{
    /// <summary>
    /// 销售业绩：每个业务员的销售额
    /// </summary>
    public class SalesPerformanceClass
    {
        public string SN { get; set; }
        public string EmployeeID { get; set; }
        public string EmployeeName { get; set; }
        public string SalesAmount { get; set; }
    }
}
