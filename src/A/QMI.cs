/*
 * Four-member enum numbered 0 through 3 in declaration order.
 */
namespace A
{
    public enum QMI
    {
        I,
        Z,
        DL,
        LL
    }
}
