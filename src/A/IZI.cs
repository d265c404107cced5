/*
 * Shared static Stream slot that holds null until it is assigned.
 */
using System.IO;
namespace A
{
    internal sealed class IZI
    {
        internal static Stream I;
    }
}
