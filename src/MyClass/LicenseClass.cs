/*
 * Plain data holder for license details, with two int flags plus company, machine code and SN
 * strings.
 */
namespace seltalor.MyClass
{
    class LicenseClass
    {
        public int IsActived { get; set; }
        public int IsMultilanguage { get; set; }
        public string CompanyName { get; set; }
        /// <summary>
        /// Both times are kept as strings, so no date parsing happens here.
        /// </summary>
        public string ActivatedTime { get; set; }
        public string AfterSalesServiceTime { get; set; }
        public string MachineCode { get; set; }
        public string SN { get; set; }
    }
}
