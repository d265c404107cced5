/*
 * Declares ZRI, an event-argument type with no members of its own.
 */
namespace A
{
    public class ZRI : global::System.EventArgs
    {
    }
}
