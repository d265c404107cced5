/*
 * Resets a STATSTG passed by reference to its default value, which zeroes every numeric field and
 * nulls the name.
 */
using System.Runtime.InteropServices.ComTypes;
namespace A
{
    internal sealed class TZI
    {
        internal static void I(ref STATSTG statistics)
        {
            statistics = default(STATSTG);
        }
    }
}
