/*
 * Uses an 'as' cast, so any input that is not an XmlElement, including other XmlNode kinds, yields
 * null instead of throwing.
 */
using System.Xml;
namespace A
{
    internal sealed class WGI
    {
        internal static XmlElement I(object value)
        {
            return value as XmlElement;
        }
    }
}
