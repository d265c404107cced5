/*
 * Shared static ICryptoTransform slot that holds null until it is assigned.
 */
using System.Security.Cryptography;
namespace A
{
    internal sealed class YTI
    {
        internal static ICryptoTransform I;
    }
}
