/*
 * Six-member enum numbered 0 through 5 in declaration order.
 */
namespace A
{
    public enum RMI
    {
        I,
        Z,
        DL,
        LL,
        WL,
        QL
    }
}
