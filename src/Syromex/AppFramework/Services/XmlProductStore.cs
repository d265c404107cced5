/*
 * Wraps one element of an in-memory XML document as a node of a hierarchical store. The static
 * factories parse a stream, file or string into a new XmlDocument and wrap its root element. Named
 * values are read, written and removed through XmlElementHelper against the wrapped element, and
 * the Int32 read converts the result and falls back to the default on bad text. Child nodes are
 * XML child elements: CreateChild and OpenChild encode the name with XmlConvert.EncodeName, and
 * GetChildren decodes it again. Each wrapper holds only an element reference, so many wrappers can
 * point into one document, and nothing here saves the document back to its source.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using System.Xml;
using Syromex.AppFramework.Common;
using System.Globalization;

namespace Syromex.AppFramework.Services
{
    class XmlProductStore : IProductionStoreNode, IDisposable, IEnumerable
    {
        /// <summary>
        /// The element this node stands for; every read, write and child lookup goes through it,
        /// and it is set only in the constructor.
        /// </summary>
        private XmlElement key;

        public static XmlProductStore FromStream(Stream stream)
        {
            XmlDocument Root = new XmlDocument();
            // A null resolver stops Load from fetching external entities or DTDs, so parsing uses
            // only the given input.
            Root.XmlResolver = null;
            Root.Load(stream);
            return new XmlProductStore(Root.DocumentElement);
        }

        public static XmlProductStore FromFile(String fileName)
        {
            XmlDocument Root = new XmlDocument();
            Root.XmlResolver = null;
            Root.Load(fileName);
            return new XmlProductStore(Root.DocumentElement);
        }

        public static XmlProductStore FromText(String text)
        {
            XmlDocument Root = new XmlDocument();
            Root.XmlResolver = null;
            Root.LoadXml(text);
            return new XmlProductStore(Root.DocumentElement);

        }

        public XmlProductStore(XmlElement key)
        {
            this.key = key;
        }

        #region IDataStoreKey 成员
        /// <summary>
        /// A null or empty valueName skips the helper and reads the wrapped element's own Value, so
        /// defaultValue is not used on that path.
        /// </summary>
        public object GetValue(string valueName, object defaultValue)
        {
            if (!String.IsNullOrEmpty(valueName))
            {
                return XmlElementHelper.GetValue(key, valueName, defaultValue);
            }
            // else
            return this.key.Value;
        }

        public String GetValue(String valueName, String defaultValue)
        {
            if (!String.IsNullOrEmpty(valueName))
            {
                return XmlElementHelper.GetValue(key, valueName, defaultValue);
            }
            // else
            return this.key.Value;
        }

        /// <summary>
        /// The boxed default is handed to the object overload, and its result is converted with
        /// invariant culture. For example, "42" gives 42, "4.2" or "abc" give defaultValue via
        /// FormatException, and "3000000000" gives defaultValue via OverflowException. A null
        /// result converts to 0.
        /// </summary>
        public Int32 GetValue(String valueName, Int32 defaultValue)
        {
            try
            {
                return Convert.ToInt32(this.GetValue(valueName, (object)defaultValue)
                    , CultureInfo.InvariantCulture);
            }
            catch (InvalidCastException)
            {
                // Text that is not a number throws FormatException, which the next catch
                // handles.
                return defaultValue;
            }
            catch (FormatException)
            {
                return defaultValue;
            }
            catch (OverflowException)
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// A named value passes the object to the helper unconverted; only the unnamed case turns
        /// it into text here.
        /// </summary>
        public void SetValue(String valueName, object value)
        {
            if (!String.IsNullOrEmpty(valueName))
            {
                XmlElementHelper.SetValue(key, valueName, value);
            }
            else
            {
                // Invariant culture keeps the text the same whatever the thread culture, so 1.5 is
                // written as "1.5".
                this.key.Value = Convert.ToString(value
                    , CultureInfo.InvariantCulture);
            }
        }

        public void SetValue(String valueName, String value)
        {
            if (!String.IsNullOrEmpty(valueName))
            {
                XmlElementHelper.SetValue(key, valueName, value);
            }
            else
            {
                this.key.Value = Convert.ToString(value
                    , CultureInfo.InvariantCulture);
            }
        }

        public void SetValue(String valueName, Int32 value)
        {
            if (!String.IsNullOrEmpty(valueName))
            {
                XmlElementHelper.SetValue(key, valueName, value);
            }
            else
            {
                // With invariant culture, -5 is written as "-5" regardless of the current
                // culture's sign settings.
                this.key.Value = Convert.ToString(value
                    , CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// The name goes to the helper as given, without EncodeName, so for names that encoding
        /// changes, it must be the encoded form.
        /// </summary>
        public void DeleteValue(string valueName)
        {
            XmlElementHelper.RemoveChild(key, valueName);
        }

        public void DeleteChildren(string keyName)
        {
            XmlElementHelper.RemoveChild(key, keyName);
        }

        public bool ValueExists(string valueName)
        {
            return XmlElementHelper.FindChild(key, valueName) != null;
        }

        public IProductionStoreNode OpenChild(string name)
        {
            // EncodeName escapes characters not allowed in XML names, so "my key" becomes
            // "my_x0020_key" and any string can be a child name.
            String encodedName = XmlConvert.EncodeName(name);
            // Returns null rather than throwing when no child matches, so callers must check for
            // null.
            XmlElement child = (XmlElement)XmlElementHelper.FindChild(key, encodedName);
            if (child != null)
                return new XmlProductStore(child);
            return null;
        }

        public IProductionStoreNode CreateChild(string name)
        {
            String encodedName = XmlConvert.EncodeName(name);
            XmlElement child = XmlElementHelper.AddChild(key, encodedName);
            return new XmlProductStore(child);

        }

        /// <summary>
        /// Holds nothing to release; Dispose routes here.
        /// </summary>
        public void Close()
        {
        }

        public string Name
        {
            get { return key.Name; }
        }

        /// <summary>
        /// InnerText joins the text of all descendants, unlike GetValue with an empty name, which
        /// reads Value.
        /// </summary>
        public Object Value
        {
            get { return this.key.InnerText; }
        }
        #endregion

        #region IProductStoreNode 成员

        /// <summary>
        /// Only element children are listed, with names decoded, so "my_x0020_key" comes back as
        /// "my key".
        /// </summary>
        public string[] GetChildren()
        {
            List<String> childs = new List<string>();
            foreach (Object node in this.key.ChildNodes)
            {

                XmlElement element = node as XmlElement;
                if (element != null)
                {
                    String name = XmlConvert.DecodeName(element.Name);
                    childs.Add(name);
                }
            }
            return childs.ToArray();
        }
        /// <summary>
        /// Returns the store itself, so enumerating it walks the child elements through
        /// GetEnumerator.
        /// </summary>
        public IEnumerable Childrens
        {
            get { return this; }
        }

        public IEnumerator GetEnumerator()
        {
            return new TIEnumerator(this.key.ChildNodes.GetEnumerator());
        }

        /// <summary>
        /// GetEnumerator returns this struct boxed as IEnumerator, so the boxed copy keeps its
        /// position across MoveNext calls.
        /// </summary>
        public struct TIEnumerator : IEnumerator<IProductionStoreNode>, IEnumerator
        {
            IEnumerator list;

            internal TIEnumerator(IEnumerator list)
            {
                this.list = list;
            }

            public void Dispose()
            {
            }

            /// <summary>
            /// Skips text, comment and whitespace children until an element is reached; returns
            /// false once the list is exhausted.
            /// </summary>
            public Boolean MoveNext()
            {
                while (this.list.MoveNext())
                {
                    if (this.list.Current is XmlElement)
                        return true;
                }
                return false;
            }

            /// <summary>
            /// Each read builds a new wrapper, so two reads give distinct objects over the same
            /// element.
            /// </summary>
            public IProductionStoreNode Current
            {
                get
                {
                    // The cast assumes every child is an element; MoveNext skips text and comment
                    // children.
                    return new XmlProductStore((XmlElement)this.list.Current);
                }
            }
            
            System.Object IEnumerator.Current
            {
                get
                {
                    return this.Current;
                }
            }

            /// <summary>
            /// After Reset, MoveNext starts again from the first child node.
            /// </summary>
            public void Reset()
            {
                this.list.Reset();
            }
        }


        #endregion

        #region IDisposable 成员

        public void Dispose()
        {
            this.Close();
        }

        #endregion
    }
}
