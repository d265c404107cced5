using System;
using System.Globalization;
using System.Xml;

namespace Syromex.AppFramework.Common
{
    /// <summary>
    /// Reads and writes values kept as child elements of an XmlElement: the child's name is the
    /// value name and its inner text is the value.
    /// </summary>
    public static class XmlElementHelper
    {
        /// <summary>
        /// The first child element with the given name, or null.
        /// </summary>
        public static XmlNode FindChild(XmlElement parent, string name)
        {
            if (parent == null)
            {
                return null;
            }
            foreach (XmlNode node in parent.ChildNodes)
            {
                if (node.NodeType == XmlNodeType.Element && node.Name == name)
                {
                    return node;
                }
            }
            return null;
        }

        /// <summary>
        /// Always appends a new child element, even when one with that name exists.
        /// </summary>
        public static XmlElement AddChild(XmlElement parent, string name)
        {
            XmlElement child = parent.OwnerDocument.CreateElement(name);
            parent.AppendChild(child);
            return child;
        }

        /// <summary>
        /// Returns the existing child element with that name, adding it only when missing.
        /// </summary>
        public static XmlElement CheckAddChild(XmlElement parent, string name)
        {
            XmlElement child = FindChild(parent, name) as XmlElement;
            if (child == null)
            {
                child = AddChild(parent, name);
            }
            return child;
        }

        /// <summary>
        /// Removes every child element with that name.
        /// </summary>
        public static void RemoveChild(XmlElement parent, string name)
        {
            XmlNode child;
            while ((child = FindChild(parent, name)) != null)
            {
                parent.RemoveChild(child);
            }
        }

        public static string GetValue(XmlElement parent, string name)
        {
            return GetValue(parent, name, (string)null);
        }

        public static string GetValue(XmlElement parent, string name, string defaultValue)
        {
            XmlNode child = FindChild(parent, name);
            return child != null ? child.InnerText : defaultValue;
        }

        public static object GetValue(XmlElement parent, string name, object defaultValue)
        {
            XmlNode child = FindChild(parent, name);
            return child != null ? child.InnerText : defaultValue;
        }

        /// <summary>
        /// A null value writes an empty element.
        /// </summary>
        public static void SetValue(XmlElement parent, string name, string value)
        {
            CheckAddChild(parent, name).InnerText = value ?? string.Empty;
        }

        /// <summary>
        /// The value is written in the invariant culture, so numbers read back on any locale.
        /// </summary>
        public static void SetValue(XmlElement parent, string name, object value)
        {
            SetValue(parent, name, Convert.ToString(value, CultureInfo.InvariantCulture));
        }
    }
}
