/*
 * Declares ExcelHelper as an internal class with no members or behavior.
 */
namespace seltalor.MyClass
{
    class ExcelHelper
    {
    }
}
