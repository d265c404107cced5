/*
 * Declares MMI, a class with no members of its own.
 */
namespace A
{
    public class MMI
    {
    }
}
