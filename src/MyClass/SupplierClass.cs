/*
 * Plain data holder pairing a supplier id with a supplier name, both strings.
 */
namespace seltalor.MyClass
{
    class SupplierClass
    {
        public string supplier_id { get; set; }
        public string supplier_name { get; set; }
    }
}
