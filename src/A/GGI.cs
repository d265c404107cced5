/*
 * Shared static slot for one XMI value, which holds its default until it is assigned.
 */
using System.Security.Cryptography.X509Certificates;
namespace A
{
    internal sealed class GGI
    {
        internal static XMI I;
    }
}
