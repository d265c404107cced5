/*
 * COM-visible enum numbered 0, 1 and 2 in declaration order.
 */
using System.Runtime.InteropServices;
namespace A
{
    [ComVisible(true)]
    public enum YNI
    {
        I,
        Z,
        DL
    }
}
