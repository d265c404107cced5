/*
 * Shared static CryptoStream slot that holds null until it is assigned.
 */
using System.Security.Cryptography;
namespace A
{
    internal sealed class TGI
    {
        internal static CryptoStream I;
    }
}
