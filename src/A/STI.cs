/*
 * Shared static XmlResolver slot that holds null until it is assigned.
 */
using System.Xml;
using System.Xml.Schema;
namespace A
{
    internal sealed class STI
    {
        internal static XmlResolver I;
    }
}
