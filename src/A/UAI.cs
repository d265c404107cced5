/*
 * Shared static Exception slot that holds null until it is assigned.
 */
using System;
namespace A
{
    internal sealed class UAI
    {
        internal static Exception I;
    }
}
