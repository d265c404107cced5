/*
 * Shared static Hashtable slot whose keys and values are untyped objects.
 */
using System.Collections;
namespace A
{
    internal sealed class KGI
    {
        internal static Hashtable I;
    }
}
