using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Microsoft.Win32;

namespace Syromex.AppFramework.Common
{
    /// <summary>
    /// Wraps one RegistryKey as a store node, the registry twin of XmlProductStore: values are
    /// registry values, and children are subkeys. Close or Dispose closes the key.
    /// </summary>
    class RegistryProductStore : IProductionStoreNode, IDisposable
    {
        private RegistryKey key;

        public RegistryProductStore(RegistryKey key)
        {
            this.key = key;
        }

        /// <summary>
        /// The last part of the key path, e.g. "Prod" for HKEY_LOCAL_MACHINE\Software\Prod.
        /// </summary>
        public string Name
        {
            get { return key.Name.Substring(key.Name.LastIndexOf('\\') + 1); }
        }

        /// <summary>
        /// The key's default (unnamed) value.
        /// </summary>
        public object Value
        {
            get { return key.GetValue(string.Empty); }
        }

        public object GetValue(string valueName, object defaultValue)
        {
            return key.GetValue(valueName, defaultValue);
        }

        public string GetValue(string valueName, string defaultValue)
        {
            return Convert.ToString(key.GetValue(valueName, defaultValue), CultureInfo.InvariantCulture);
        }

        public int GetValue(string valueName, int defaultValue)
        {
            try
            {
                return Convert.ToInt32(key.GetValue(valueName, defaultValue), CultureInfo.InvariantCulture);
            }
            catch (FormatException)
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Ints are written as DWORD, everything else as its invariant string; null writes "".
        /// </summary>
        public void SetValue(string valueName, object value)
        {
            if (value is int)
            {
                SetValue(valueName, (int)value);
            }
            else
            {
                SetValue(valueName, Convert.ToString(value, CultureInfo.InvariantCulture));
            }
        }

        public void SetValue(string valueName, int value)
        {
            key.SetValue(valueName, value, RegistryValueKind.DWord);
        }

        public void SetValue(string valueName, string value)
        {
            key.SetValue(valueName, value ?? string.Empty, RegistryValueKind.String);
        }

        public void DeleteValue(string valueName)
        {
            key.DeleteValue(valueName, false);
        }

        public void DeleteChildren(string keyName)
        {
            key.DeleteSubKeyTree(keyName, false);
        }

        public bool ValueExists(string keyName)
        {
            return key.GetValue(keyName) != null;
        }

        /// <summary>
        /// Opens an existing subkey for reading, or gives null.
        /// </summary>
        public IProductionStoreNode OpenChild(string name)
        {
            RegistryKey child = key.OpenSubKey(name, false);
            return child != null ? new RegistryProductStore(child) : null;
        }

        /// <summary>
        /// Creates the subkey, or opens it for writing when it exists.
        /// </summary>
        public IProductionStoreNode CreateChild(string name)
        {
            return new RegistryProductStore(key.CreateSubKey(name));
        }

        public void Close()
        {
            key.Close();
        }

        public string[] GetChildren()
        {
            return key.GetSubKeyNames();
        }

        /// <summary>
        /// Each subkey, opened for reading.
        /// </summary>
        public IEnumerable Childrens
        {
            get
            {
                List<IProductionStoreNode> children = new List<IProductionStoreNode>();
                foreach (string name in key.GetSubKeyNames())
                {
                    IProductionStoreNode child = OpenChild(name);
                    if (child != null)
                    {
                        children.Add(child);
                    }
                }
                return children;
            }
        }

        public void Dispose()
        {
            Close();
        }
    }
}
