/*
 * Three-member enum numbered 0 to 2 in declaration order.
 */
namespace A
{
    public enum XRI
    {
        I,
        Z,
        DL
    }
}
