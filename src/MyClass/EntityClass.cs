/*
 * Holds an entity's integer ID and name as two settable properties.
 */
namespace seltalor.MyClass
{
    class EntityClass 
    {
        public int EntityID { get; set; }
        public string EntityName { get; set; }
    }
}
