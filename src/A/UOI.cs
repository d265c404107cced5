/*
 * Declares UOIAttribute, an attribute for any target, carrying no data.
 */
namespace A
{
    [global::System.AttributeUsage(global::System.AttributeTargets.All)]
    public sealed class UOIAttribute : global::System.Attribute
    {
    }
}
