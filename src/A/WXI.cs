/*
 * Declares WXI, a class with no members of its own.
 */
namespace A
{
    public class WXI
    {
    }
}
