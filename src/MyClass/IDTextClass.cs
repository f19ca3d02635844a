/*
 * Plain data holder that pairs an id string with a text string.
 */
namespace seltalor.MyClass
{
    class IDTextClass
    {
        public string id { get; set; }
        public string text { get; set; }
    }
}
