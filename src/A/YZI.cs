/*
 * Compares two Guids by value and returns true only when all 16 bytes match.
 */
using System;
namespace A
{
    internal sealed class YZI
    {
        internal static bool I(Guid left, Guid right)
        {
            return left == right;
        }
    }
}
