/*
 * Declares FXI, an event-argument type with no members of its own.
 */
namespace A
{
    public class FXI : global::System.EventArgs
    {
    }
}
