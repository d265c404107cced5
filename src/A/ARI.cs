/*
 * Declares ARI, an event-argument type with no members of its own.
 */
namespace A
{
    public class ARI : global::System.EventArgs
    {
    }
}
