/*
 * COM-visible enum of eight members numbered 0 through 7 in declaration order.
 */
using System.Runtime.InteropServices;
namespace A
{
    [ComVisible(true)]
    public enum MPI
    {
        I,
        Z,
        DL,
        LL,
        WL,
        QL,
        BL,
        VL
    }
}
