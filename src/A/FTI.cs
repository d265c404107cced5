/*
 * Shared static untyped ArrayList slot whose items come back as object and must be cast by
 * readers.
 */
using System.Collections;
namespace A
{
    internal sealed class FTI
    {
        internal static ArrayList I;
    }
}
