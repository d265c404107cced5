/*
 * Holds one shared static list of QPI items, which stays null until some code assigns it.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices.ComTypes;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
namespace A
{
    internal sealed class AHI
    {
        internal static List<QPI> I;
    }
}
