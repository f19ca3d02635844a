/*
 * Holds settings for five user-defined goods fields, each slot pairing an integer enable value
 * with a display name. It has only auto-properties, so nothing here checks or stores them.
 */
using System.Windows;
using System.Windows.Controls;
using MySql.Data.MySqlClient;

namespace seltalor.MyClass
{
    class GoodsUDF
    {
        public int EnabledUDF1 { get; set; }
        public int EnabledUDF2 { get; set; }
        public int EnabledUDF3 { get; set; }
        public int EnabledUDF4 { get; set; }
        public int EnabledUDF5 { get; set; }
        public string UDFName1 { get; set; }
        public string UDFName2 { get; set; }
        public string UDFName3 { get; set; }
        public string UDFName4 { get; set; }
        public string UDFName5 { get; set; }
    }
}
