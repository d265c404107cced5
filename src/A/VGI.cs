/*
 * Returns an array's length as a UIntPtr; a length can never be negative, so the checked
 * conversion cannot overflow, but a null array throws.
 */
using System;
namespace A
{
    internal sealed class VGI
    {
        internal static UIntPtr I(string[] values)
        {
            return checked ((UIntPtr)values.Length);
        }
    }
}
