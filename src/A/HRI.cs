/*
 * Declares HRI, an event-argument type with no members of its own.
 */
namespace A
{
    public class HRI : global::System.EventArgs
    {
    }
}
