/*
 * Overwrites the caller's STATSTG in place with default values, leaving a null name and zero
 * sizes.
 */
using System.Runtime.InteropServices.ComTypes;
namespace A
{
    internal sealed class StatstgInitializer
    {
        internal static void Reset(ref STATSTG statistics)
        {
            statistics = default(STATSTG);
        }
    }
}
