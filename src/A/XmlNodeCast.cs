/*
 * Casts an object to XmlNode; null passes through and other types throw InvalidCastException.
 */
using System.Xml;
namespace A
{
    internal sealed class XmlNodeCast
    {
        internal static XmlNode Cast(object value)
        {
            return (XmlNode)value;
        }
    }
}
